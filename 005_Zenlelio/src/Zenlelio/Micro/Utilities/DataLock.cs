using System;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Utilities
{
    /// <summary>
    /// Keeps the memory of one or more owners accessible for the lifetime of the lock: the
    /// constructor acquires each owner's pointer, Dispose releases them again in reverse order.
    /// </summary>
    public unsafe class DataLock : IDisposable
    {
        private ISupportsUnsafeAccess[] owners;
        private int acquired;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataLock"/> class. A null array or null
        /// entries lock nothing. If acquiring one owner fails, the owners acquired before it are
        /// released again.
        /// </summary>
        /// <param name="owners">The owners whose memory is locked.</param>
        public DataLock(params ISupportsUnsafeAccess[] owners)
        {
            this.owners = owners ?? new ISupportsUnsafeAccess[0];
            try
            {
                for (; this.acquired < this.owners.Length; this.acquired++)
                {
                    if (this.owners[this.acquired] != null)
                    {
                        byte* ptr = null;
                        this.owners[this.acquired].AcquirePointer(ref ptr);
                    }
                }
            }
            catch
            {
                this.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Releases the owners' memory; a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (this.owners == null)
            {
                return;
            }

            for (int i = this.acquired - 1; i >= 0; i--)
            {
                if (this.owners[i] != null)
                {
                    this.owners[i].ReleasePointer();
                }
            }

            this.owners = null;
            this.acquired = 0;
        }
    }
}
