/*
 * Holds a list of IContextEntry objects and runs their lifecycle together: Initialize and
 * Uninitialize call every entry in the order added, and the first Dispose disposes each non-null
 * entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.Micro.AcquisitionEngine
{
    public class Context : IDisposable
    {
        private readonly List<IContextEntry> entries = new List<IContextEntry>();

        private bool disposed;

        public Context()
        {
        }

        public void Add(IContextEntry entry)
        {
            this.entries.Add(entry);
        }

        public T Get<T>()
             where T : IContextEntry
        {
            // Returns the first entry added that is a T, so a later entry of the same type is
            // never returned; with no match the result is null for a reference-type T.
            return (T)this.entries.FirstOrDefault(entry => entry is T);
        }

        public virtual void Initialize()
        {
            this.entries.ForEach(entry => entry.Initialize());
        }

        public virtual void Uninitialize()
        {
            this.entries.ForEach(entry => entry.Uninitialize());
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.entries.ForEach(
                        delegate(IContextEntry entry)
                        {
                            if (entry != null)
                            {
                                entry.Dispose();
                            }
                        });
                }

                this.disposed = true;
            }
        }
    }
}
