/*
 * A base for entries bound to one AcquisitionBlockContext, which is passed in at construction and
 * exposed through Context. Initialize and Uninitialize do nothing until overridden, and Dispose
 * acts only once, tracked by a Disposed flag that subclasses may also set.
 */
using System;

namespace Zenlelio.Micro.AcquisitionEngine
{
    public class AcquisitionBlockContextEntry : IContextEntry
    {
        private readonly AcquisitionBlockContext context;
        private bool disposed;

        public AcquisitionBlockContextEntry(AcquisitionBlockContext context)
        {
            this.context = context;
        }

        public AcquisitionBlockContext Context
        {
            get { return this.context; }
        }

        public bool Disposed
        {
            get { return this.disposed; }
            protected set { this.disposed = value; }
        }

        public virtual void Initialize()
        {
        }

        public virtual void Uninitialize()
        {
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.Disposed)
            {
                if (disposing)
                {
                }

                this.Disposed = true;
            }
        }
    }
}
