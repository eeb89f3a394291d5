// Stand-in for the licence store. No licence key is installed on these machines and none can be
// installed here: every licence read from this store refuses, so the free edition runs.
using System;

namespace EllaVanLib
{
	/// <summary>The licence of a product as the licence store gives it. The stand-in store holds no key.</summary>
	public class LicenseHelper
	{
		private readonly string productName;

		public LicenseHelper() : this(string.Empty)
		{
		}

		public LicenseHelper(string productName)
		{
			this.productName = productName ?? string.Empty;
		}

		public string ProductName
		{
			get { return productName; }
		}

		/// <summary>A licence key is installed and allows the full edition: never in the stand-in store.</summary>
		public bool IsValid
		{
			get { return false; }
		}

		/// <summary>No valid licence stands: counted as expired.</summary>
		public bool IsLicenseExpired
		{
			get { return !IsValid; }
		}

		public bool isCommercial
		{
			get { return IsValid; }
		}

		public bool isEnterprise
		{
			get { return IsValid; }
		}

		public bool IsOldLicenseGeneration
		{
			get { return false; }
		}

		public bool licenseSupportExpired
		{
			get { return !IsValid; }
		}

		public bool IsEval()
		{
			return false;
		}

		/// <summary>Days the licence has left: none without a licence.</summary>
		public int GetDaysLeft()
		{
			return 0;
		}
	

		/// <summary>When the support of the licence ends, for the reports; nothing without a licence.</summary>
		public string GenSupportExpireInfo(string productTitle)
		{
			return IsValid ? productTitle + ": support for " + ProductName + " is licensed." : string.Empty;
		}

		/// <summary>The text telling that a licence of an older generation is installed for product.</summary>
		public static string GetOldLicenseGenerationText(bool html, string product, bool supportExpired)
		{
			string text = "The licence of " + product + " is of an older generation" + (supportExpired ? " and its support has ended." : ".");
			return html ? System.Net.WebUtility.HtmlEncode(text) : text;
		}

		/// <summary>Items (enabled accounts) the licence covers: none without a licence.</summary>
		public int LicensedItemsCount
		{
			get { return 0; }
		}
	}
}
