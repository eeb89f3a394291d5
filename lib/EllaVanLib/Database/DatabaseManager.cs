using System;
using System.Collections.Generic;

namespace EllaVanLib.Database
{
	/// <summary>A report kept in the database: its id and name.</summary>
	public class ProductDatabaseInfo
	{
		public int ProductId;
		public string ProductName;

		public ProductDatabaseInfo(int productId, string productName)
		{
			ProductId = productId;
			ProductName = productName;
		}
	}
}

namespace EllaVanLib
{
	public static class DatabaseManager
	{
		/// <summary>
		/// Makes the database ready for the reports: a database of an older version is upgraded to
		/// version (and the reports registered in its Products table); a newer one is refused (its
		/// reason kept in DB_Utils.UncompatibleDB) with an exception.
		/// </summary>
		public static void CheckAndUpgradeDatabase(string server, string database, bool integratedSecurity, string userName, string password, int version, List<Database.ProductDatabaseInfo> products, string scriptPath)
		{
			string folder = Database.SqlStore.GetDatabaseFolder(server, database);
			int current = Database.SqlStore.GetVersion(folder);
			if (current > version)
			{
				DB_Utils.UncompatibleDB = "The database " + database + " on " + server + " has version " + current + "; this program uses version " + version + ".";
				throw new InvalidOperationException(DB_Utils.UncompatibleDB);
			}
			DB_Utils.UncompatibleDB = string.Empty;
			if (current == version)
				return;
			List<string> known = new List<string>();
			foreach (string[] row in Database.SqlStore.Read(folder, "Products"))
				known.Add(row[0]);
			List<string[]> added = new List<string[]>();
			foreach (Database.ProductDatabaseInfo product in products)
			{
				if (!known.Contains(product.ProductId.ToString()))
					added.Add(new string[] { product.ProductId.ToString(), product.ProductName });
			}
			Database.SqlStore.Append(folder, "Products", added);
			Database.SqlStore.SetVersion(folder, version);
		}
	}
}
