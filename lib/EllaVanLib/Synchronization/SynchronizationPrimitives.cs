using System.Threading;

namespace EllaVanLib.Synchronization
{
	/// <summary>Named primitives that serialise work across the program's processes.</summary>
	public static class SynchronizationPrimitives
	{
		/// <summary>The machine-wide mutex of this name, created when missing; not owned by the caller.</summary>
		public static Mutex CreateMutex(string name)
		{
			return new Mutex(false, name.Replace('\\', '_').Replace('/', '_'));
		}
	}
}
