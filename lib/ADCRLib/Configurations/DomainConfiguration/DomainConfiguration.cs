using System;
using System.Collections.Generic;
using EllaVanLib;

namespace ADCRLib.Configurations.DomainConfiguration
{
	/// <summary>The forest each domain belongs to, read from the domain's controllers once and kept.</summary>
	public class DomainConfiguration
	{
		private readonly Dictionary<string, string> forests = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// The DNS name of the forest root of domainName (the root domain its controller names, else
		/// the domain's own name); empty for an empty domain name.
		/// </summary>
		public string InitializeForest(string domainName)
		{
			if (string.IsNullOrEmpty(domainName))
			{
				return string.Empty;
			}
			lock (this.forests)
			{
				string forest;
				if (!this.forests.TryGetValue(domainName, out forest))
				{
					forest = ADChangeSecure.GetRootDomainCName(domainName).ToLower();
					this.forests[domainName] = forest;
				}
				return forest;
			}
		}
	}
}
