using System;
using System.Collections.Generic;
using System.Threading;

namespace EllaVanLib
{
	/// <summary>
	/// A reader/writer lock shared by name: every instance made with the same resource name (case
	/// ignored) in this process guards the same resource. The held-lock questions answer for the
	/// calling thread.
	/// </summary>
	public sealed class ReaderWriterResourceLock
	{
		private static readonly Dictionary<string, ReaderWriterLockSlim> locks = new Dictionary<string, ReaderWriterLockSlim>(StringComparer.OrdinalIgnoreCase);

		private readonly ReaderWriterLockSlim rwLock;
		private readonly string resourceName;

		public ReaderWriterResourceLock(string resourceName)
		{
			this.resourceName = resourceName ?? string.Empty;
			lock (locks)
			{
				if (!locks.TryGetValue(this.resourceName, out this.rwLock))
				{
					this.rwLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
					locks.Add(this.resourceName, this.rwLock);
				}
			}
		}

		public string ResourceName
		{
			get { return this.resourceName; }
		}

		public bool IsReadLock
		{
			get { return this.rwLock.IsReadLockHeld; }
		}

		public bool IsWriteLock
		{
			get { return this.rwLock.IsWriteLockHeld; }
		}

		public void EnterReadLock()
		{
			this.rwLock.EnterReadLock();
		}

		public void EnterWriteLock()
		{
			this.rwLock.EnterWriteLock();
		}

		public void ExitReadLock()
		{
			this.rwLock.ExitReadLock();
		}

		public void ExitWriteLock()
		{
			this.rwLock.ExitWriteLock();
		}
	}
}
