namespace sessioninterfaces.License
{
	/// <summary>The report modules a licence grants. Each needs a valid licence (the stand-in never is one).</summary>
	public class ADCR_License
	{
		private readonly EllaVanLib.LicenseHelper license;

		public ADCR_License(EllaVanLib.LicenseHelper license)
		{
			this.license = license;
		}

		public bool IsADCREnabled()
		{
			return license != null && license.IsValid;
		}

		public bool IsGPCREnabled()
		{
			return license != null && license.IsValid;
		}

		public bool IsECREnabled()
		{
			return license != null && license.IsValid;
		}
	}
}
