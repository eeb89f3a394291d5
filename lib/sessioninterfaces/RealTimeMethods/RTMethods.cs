namespace sessioninterfaces.RealTimeMethods
{
	public static class RTMethods
	{
		/// <summary>Folder of the real-time alert rules of a provider for a managed object (encoded domain).</summary>
		public static string GetRuleStorageFolder(eSessionProvider provider, string encodedManagedObject)
		{
			return System.IO.Path.Combine(Shared_Methods.GetEllaVanFileFolder(provider, EllaVanFolders.ManagedObject, encodedManagedObject, string.Empty), "Rules");
		}
	}
}
