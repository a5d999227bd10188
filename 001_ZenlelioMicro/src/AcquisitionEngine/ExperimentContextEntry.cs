/*
 * A minimal context entry bound to one ExperimentContext. Its empty Initialize and Uninitialize
 * hooks can be overridden by subclasses, and its standard dispose pattern only records that
 * disposal happened.
 */
using System;

namespace Zenlelio.Micro.AcquisitionEngine
{
    /// <summary>
    /// A dummy class which allows only an <see cref="ExperimentContext"/>-based entry
    /// </summary>
    public class ExperimentContextEntry : IContextEntry, IDisposable
    {
        private readonly ExperimentContext context;

        public ExperimentContextEntry(ExperimentContext context)
        {
            this.context = context;
        }

        public ExperimentContext Context
        {
            get
            {
                return context;
            }
        }

        public bool Disposed { get; protected set; }

        public virtual void Initialize()
        {
        }

        public virtual void Uninitialize()
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs once: later calls see Disposed and return. The disposing branch is empty, so both
        /// paths only set the flag.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!Disposed)
            {
                if (disposing)
                {
                }

                Disposed = true;
            }
        }
    }
}
