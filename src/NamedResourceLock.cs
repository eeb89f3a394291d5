/*
 * Wraps a ReaderWriterResourceLock created for a named resource so callers can take it for reading
 * or writing, then release it through ExitLock or by disposing, which suits a using block. Each
 * public call first writes a Trace information line tagged with the resource name, then delegates
 * to the inner lock. Release asks the inner lock which mode is held instead of tracking it here.
 */
using ADCRLib;
using EllaVanLib;
using System;
using System.Diagnostics;
using System.DirectoryServices;
using System.Management;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

internal sealed class NamedResourceLock: IDisposable
    {
        /// <summary>
        /// Every method delegates to this lock and reads its ResourceName for tracing.
        /// </summary>
        private readonly ReaderWriterResourceLock resourceLock;

        private bool disposed;

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="resName">
        /// The name of resource protecting by lock.
        /// </param>
        public NamedResourceLock(string resName)
        {
            Trace.TraceInformation("{0}(IDisposable)::AutoResourceLock(string resourceName)", new object[]
            {
                resName
            });
            this.resourceLock = new ReaderWriterResourceLock(resName);
        }

        /// <summary>
        /// Lock resource for read.
        /// </summary>
        public void EnterRead()
        {
            Trace.TraceInformation("{0}(IDisposable)::LockReader()", new object[]
            {
                this.resourceLock.ResourceName
            });
            this.resourceLock.EnterReadLock();
        }

        /// <summary>
        /// Lock resource for write.
        /// </summary>
        public void EnterWrite()
        {
            Trace.TraceInformation("{0}(IDisposable)::LockWriter()", new object[]
            {
                this.resourceLock.ResourceName
            });
            this.resourceLock.EnterWriteLock();
        }

        /// <summary>
        /// Release lock resource.
        /// </summary>
        public void ExitLock()
        {
            Trace.TraceInformation("{0}(IDisposable)::ReleaseLock()", new object[]
            {
                this.resourceLock.ResourceName
            });
            // Read mode is checked first, so if both flags were true only the read lock would be
            // released, because of the early return.
            if (this.resourceLock.IsReadLock)
            {
                this.resourceLock.ExitReadLock();
                return;
            }
            if (this.resourceLock.IsWriteLock)
            {
                this.resourceLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Release resources and destroy object.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// The disposed flag makes repeated Dispose calls do nothing, so this path releases the
        /// lock at most once.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposing || this.disposed)
            {
                return;
            }
            this.ExitLock();
            this.disposed = true;
        }
    }
