namespace sessioninterfaces.Common
{
	/// <summary>One shared instance of T per process, made on first use.</summary>
	public static class Singleton<T> where T : class, new()
	{
		private static readonly object sync = new object();
		private static T instance;

		public static T Instance
		{
			get
			{
				lock (sync)
				{
					if (instance == null)
						instance = new T();
					return instance;
				}
			}
		}
	}
}
