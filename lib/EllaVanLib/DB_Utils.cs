using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using ADCRLib.EllaVanRegistry;

namespace EllaVanLib
{
	/// <summary>
	/// The database settings of a report (SQL server, database, how to log on, export enabled),
	/// kept in the registry under the connect name (the report's folder and the encoded domain)
	/// and the database name; ConfigureDB edits them in a dialog.
	/// </summary>
	public static class DB_Utils
	{
		public const string SQLServerValue = "SQLServer";
		public const string SQLDatabaseValue = "SQLDatabase";
		public const string IntegratedSecurityValue = "IntegratedSecurity";
		public const string UserNameValue = "UserName";
		public const string PasswordValue = "Password";
		public const string AREnabledValue = "AREnabled";
		public const string ProductIdValue = "ProductId";
		public const string DBVersionValue = "DBVersion";

		/// <summary>The registry key path of a report's database settings.</summary>
		public static string GetSettingsKeyPath(string dbName, string connectName)
		{
			return RegistryMethods.GetKeyPath(@"Database\" + connectName, dbName);
		}

		/// <summary>Edits the database settings in the dialog; true when they were saved.</summary>
		public static bool ConfigureDB(string dbName, string connectName, bool topmost, int productId, int dbVersion, IWin32Window owner, bool enabledByDefault)
		{
			using (DBSettingsForm form = new DBSettingsForm(dbName, connectName, productId, dbVersion, enabledByDefault))
			{
				form.TopMost = topmost;
				return form.ShowDialog(owner) == DialogResult.OK;
			}
		}

		public static bool ConfigureDB(string dbName, string connectName, bool topmost, int productId, int dbVersion, IWin32Window owner)
		{
			return ConfigureDB(dbName, connectName, topmost, productId, dbVersion, owner, false);
		}

		/// <summary>The same settings in the wizard's frame: a window of its own in the task bar, for a topmost caller.</summary>
		public static bool ConfigureDB_Wizard(string dbName, string connectName, bool topmost, int productId, int dbVersion, IWin32Window owner, bool enabledByDefault)
		{
			using (DBSettingsForm form = new DBSettingsForm(dbName, connectName, productId, dbVersion, enabledByDefault))
			{
				form.TopMost = topmost;
				form.ShowInTaskbar = true;
				form.StartPosition = FormStartPosition.CenterScreen;
				return form.ShowDialog(owner) == DialogResult.OK;
			}
		}

		/// <summary>A database setting; null when it is not set.</summary>
		public static object GetRegistryDBSetting(string dbName, string connectName, string settingName)
		{
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(GetSettingsKeyPath(dbName, connectName)))
			{
				return key == null ? null : key.GetValue(settingName);
			}
		}

		public static void SetRegistryDBSetting(string dbName, string connectName, string settingName, object value)
		{
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(GetSettingsKeyPath(dbName, connectName)))
			{
				key.SetValue(settingName, value == null ? string.Empty : value.ToString());
			}
		}

		/// <summary>Moves a report's database settings to another connect name (the domain was renamed).</summary>
		public static void MoveSettings(string dbName, string oldConnectName, string newConnectName)
		{
			using (RegistryKey oldKey = Registry.CurrentUser.OpenSubKey(GetSettingsKeyPath(dbName, oldConnectName)))
			{
				if (oldKey == null)
					return;
				foreach (string name in oldKey.GetValueNames())
					SetRegistryDBSetting(dbName, newConnectName, name, oldKey.GetValue(name));
			}
			Registry.CurrentUser.DeleteSubKeyTree(GetSettingsKeyPath(dbName, oldConnectName), false);
		}

		/// <summary>The dialog of a report's database settings.</summary>
		private sealed class DBSettingsForm : Form
		{
			private readonly string dbName;
			private readonly string connectName;
			private readonly int productId;
			private readonly int dbVersion;
			private readonly CheckBox chkEnabled = new CheckBox();
			private readonly TextBox txtServer = new TextBox();
			private readonly TextBox txtDatabase = new TextBox();
			private readonly CheckBox chkIntegrated = new CheckBox();
			private readonly TextBox txtUser = new TextBox();
			private readonly TextBox txtPassword = new TextBox();

			public DBSettingsForm(string dbName, string connectName, int productId, int dbVersion, bool enabledByDefault)
			{
				this.dbName = dbName;
				this.connectName = connectName;
				this.productId = productId;
				this.dbVersion = dbVersion;
				Text = "Database settings: " + connectName;
				FormBorderStyle = FormBorderStyle.FixedDialog;
				MaximizeBox = MinimizeBox = ShowInTaskbar = false;
				StartPosition = FormStartPosition.CenterParent;
				ClientSize = new Size(360, 210);

				chkEnabled.Text = "Export the changes to the database";
				chkEnabled.SetBounds(12, 10, 330, 20);
				AddRow("SQL server:", txtServer, 40);
				AddRow("Database:", txtDatabase, 68);
				chkIntegrated.Text = "Log on with the task's account";
				chkIntegrated.SetBounds(12, 96, 330, 20);
				chkIntegrated.CheckedChanged += delegate { txtUser.Enabled = txtPassword.Enabled = !chkIntegrated.Checked; };
				AddRow("User:", txtUser, 122);
				AddRow("Password:", txtPassword, 150);
				txtPassword.UseSystemPasswordChar = true;
				Button ok = new Button { Text = ResourceEx.STR_BTN_OK };
				ok.SetBounds(192, 180, 75, 23);
				ok.Click += new EventHandler(OnOK);
				Button cancel = new Button { Text = ResourceEx.STR_BTN_CANCEL, DialogResult = DialogResult.Cancel };
				cancel.SetBounds(273, 180, 75, 23);
				Controls.AddRange(new Control[] { chkEnabled, chkIntegrated, ok, cancel });
				AcceptButton = ok;
				CancelButton = cancel;

				object enabled = GetRegistryDBSetting(dbName, connectName, AREnabledValue);
				chkEnabled.Checked = enabled == null ? enabledByDefault : enabled.ToString() == "1";
				txtServer.Text = Setting(SQLServerValue, string.Empty);
				txtDatabase.Text = Setting(SQLDatabaseValue, dbName);
				chkIntegrated.Checked = Setting(IntegratedSecurityValue, "1") == "1";
				txtUser.Text = Setting(UserNameValue, string.Empty);
				txtPassword.Text = AD_Utils.DecodeString(Setting(PasswordValue, string.Empty));
				txtUser.Enabled = txtPassword.Enabled = !chkIntegrated.Checked;
			}

			private string Setting(string name, string defaultValue)
			{
				object value = GetRegistryDBSetting(dbName, connectName, name);
				return value == null ? defaultValue : value.ToString();
			}

			private void AddRow(string label, TextBox box, int top)
			{
				Label text = new Label { Text = label };
				text.SetBounds(12, top + 3, 90, 20);
				box.SetBounds(106, top, 242, 20);
				Controls.Add(text);
				Controls.Add(box);
			}

			private void OnOK(object sender, EventArgs e)
			{
				// An enabled export needs a server and a database; with SQL logon also a user.
				TextBox missing = null;
				if (chkEnabled.Checked)
				{
					if (txtServer.Text.Trim().Length == 0)
						missing = txtServer;
					else if (txtDatabase.Text.Trim().Length == 0)
						missing = txtDatabase;
					else if (!chkIntegrated.Checked && txtUser.Text.Trim().Length == 0)
						missing = txtUser;
				}
				if (missing != null)
				{
					MessageBox.Show(this, MessageText.GetStr_DBSettingMissing(), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
					missing.Focus();
					return;
				}
				SetRegistryDBSetting(dbName, connectName, AREnabledValue, chkEnabled.Checked ? 1 : 0);
				SetRegistryDBSetting(dbName, connectName, SQLServerValue, txtServer.Text.Trim());
				SetRegistryDBSetting(dbName, connectName, SQLDatabaseValue, txtDatabase.Text.Trim());
				SetRegistryDBSetting(dbName, connectName, IntegratedSecurityValue, chkIntegrated.Checked ? 1 : 0);
				SetRegistryDBSetting(dbName, connectName, UserNameValue, txtUser.Text.Trim());
				SetRegistryDBSetting(dbName, connectName, PasswordValue, Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(txtPassword.Text)));
				SetRegistryDBSetting(dbName, connectName, ProductIdValue, productId);
				SetRegistryDBSetting(dbName, connectName, DBVersionValue, dbVersion);
				DialogResult = DialogResult.OK;
				Close();
			}
		}
	

		/// <summary>Why the configured database cannot be used by this version; empty while it can.</summary>
		public static string UncompatibleDB = string.Empty;

		private static string GetTextSetting(string dbName, string connectName, string settingName)
		{
			object value = GetRegistryDBSetting(dbName, connectName, settingName);
			return value == null ? string.Empty : value.ToString();
		}

		private static bool GetFlagSetting(string dbName, string connectName, string settingName)
		{
			string value = GetTextSetting(dbName, connectName, settingName);
			return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>The report's changes are exported to the database.</summary>
		public static bool GetAREnabled(string dbName, string connectName)
		{
			return GetFlagSetting(dbName, connectName, AREnabledValue);
		}

		public static string GetSQLServer(string dbName, string connectName)
		{
			return GetTextSetting(dbName, connectName, SQLServerValue);
		}

		public static string GetSQLDatabase(string dbName, string connectName)
		{
			return GetTextSetting(dbName, connectName, SQLDatabaseValue);
		}

		public static bool GetDBIntegratedSecurity(string dbName, string connectName)
		{
			return GetFlagSetting(dbName, connectName, IntegratedSecurityValue);
		}

		public static string GetDBUserName(string dbName, string connectName)
		{
			return GetTextSetting(dbName, connectName, UserNameValue);
		}

		public static string GetDBPassword(string dbName, string connectName)
		{
			return GetTextSetting(dbName, connectName, PasswordValue);
		}

		/// <summary>The connection string of the report's database settings.</summary>
		public static string GetDBConnectString(string dbName, string connectName)
		{
			string text = "Data Source=" + GetSQLServer(dbName, connectName) + ";Initial Catalog=" + GetSQLDatabase(dbName, connectName) + ";";
			if (GetDBIntegratedSecurity(dbName, connectName))
				return text + "Integrated Security=SSPI;";
			return text + "User ID=" + GetDBUserName(dbName, connectName) + ";Password=" + AD_Utils.DecodeString(GetDBPassword(dbName, connectName)) + ";";
		}

		/// <summary>
		/// Where the reports of a domain are read: in the full edition the report server's folder of
		/// the product and task; in the free edition the text telling that they need the full edition.
		/// </summary>
		public static string GetReportsInfo2(bool fullVersion, string taskPath, string hiddenText, string productName, string domainName)
		{
			if (!fullVersion)
				return hiddenText;
			return "<p>" + System.Net.WebUtility.HtmlEncode(productName + " reports of " + domainName + ": " + taskPath) + "</p>";
		}

		/// <summary>
		/// Whether a product's changes may be saved to the configured database: yes while the
		/// export is off or the database was set up for this program's database version; else
		/// UncompatibleDB tells why, in a warning too.
		/// </summary>
		public static bool CheckDBVersionBeforeSaveProductChanges(string dbName, string connectName, int productId)
		{
			UncompatibleDB = string.Empty;
			if (!GetAREnabled(dbName, connectName))
				return true;
			int version;
			int.TryParse(GetTextSetting(dbName, connectName, DBVersionValue), out version);
			if (version == Program.DatabaseVersion)
				return true;
			UncompatibleDB = string.Format(MessageText.GetStr_DBVersionMismatch(), GetSQLDatabase(dbName, connectName), version, Program.DatabaseVersion);
			System.Diagnostics.Trace.TraceWarning("Product {0}: {1}", productId, UncompatibleDB);
			MessageBox.Show(UncompatibleDB, MessageText.GetStr_Warning_Title(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
			return false;
		}
	}
}
