using System;
using System.Diagnostics;
using ADCRLib.EllaVanRegistry;

namespace EllaVanLib
{
	/// <summary>Settings shared by the group policy snapshots.</summary>
	public static class GPSnap_Shared
	{
		public const string EnabledValue = "EnableGPO";

		/// <summary>Records whether group policy changes are tracked (the GPCR provider's EnableGPO setting, 1 or 0, that GPSnapshot.EnableGPO reads).</summary>
		public static void CheckGPOEnabled(bool enabled)
		{
			string productCode = sessioninterfaces.Shared_Methods.GetProviderProductCode(sessioninterfaces.eSessionProvider.spGpcr);
			RegistryMethods.SetRegistryKey(null, productCode, EnabledValue, enabled ? "1" : "0");
			Trace.TraceInformation("Group policy change tracking: {0}", enabled);
		}
	}
}
