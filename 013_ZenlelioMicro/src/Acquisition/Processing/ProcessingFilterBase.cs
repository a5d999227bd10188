/*
 * Common part of the filters of a processing graph. It keeps the name, the active flag and the
 * state, and runs the start and stop cycle: PrepareStart (Stopped to Starting), Start (to
 * Started), PrepareStop (to Stopping) and Stop (to Stopped) each call their ...Core hook, which the
 * derived filters override. RequestUpdate keeps new settings until the filter applies them in
 * Update. LoadFromXml and SaveToXml store the active flag and call the ...Core hooks for the
 * filter's own settings.
 */
using System;

namespace Zenlelio.Micro.Acquisition.Processing
{
    public abstract class ProcessingFilterBase : IProcessingFilter
    {
        private readonly object stateLock = new object();

        private readonly object updateLock = new object();

        private IXStorage pendingUpdate;

        protected ProcessingFilterBase(string filterName)
        {
            this.Name = filterName ?? string.Empty;
            this.State = ProcessingFilterState.Stopped;
        }

        public event EventHandler<EventArgs> ActionTriggered;

        public string Name { get; private set; }

        public bool IsActive { get; set; }

        public ProcessingFilterState State { get; protected set; }

        /// <summary>
        /// True while the filter can't keep up with its input; the base never is.
        /// </summary>
        public virtual bool IsOverLoaded
        {
            get { return false; }
        }

        public void PrepareStart()
        {
            lock (this.stateLock)
            {
                this.State = ProcessingFilterState.Starting;
                this.PrepareStartCore();
            }
        }

        public void Start()
        {
            lock (this.stateLock)
            {
                this.StartCore();
                this.State = ProcessingFilterState.Started;
            }
        }

        public void PrepareStop()
        {
            lock (this.stateLock)
            {
                this.State = ProcessingFilterState.Stopping;
                this.PrepareStopCore();
            }
        }

        public void Stop(bool cancelPending)
        {
            lock (this.stateLock)
            {
                this.StopCore(cancelPending);
                this.State = ProcessingFilterState.Stopped;
            }
        }

        /// <summary>
        /// Keeps the settings until the filter applies them in <see cref="Update"/>.
        /// </summary>
        public void RequestUpdate(IXStorage storage)
        {
            lock (this.updateLock)
            {
                this.pendingUpdate = storage;
            }
        }

        public void LoadFromXml(IXStorage st)
        {
            this.LoadFromXmlCore(st);
        }

        public void SaveToXml(IXStorage st)
        {
            this.SaveToXmlCore(st);
        }

        public override string ToString()
        {
            return string.Format("{0} '{1}'", this.GetType().Name, this.Name);
        }

        protected virtual void PrepareStartCore()
        {
        }

        protected virtual void StartCore()
        {
        }

        protected virtual void PrepareStopCore()
        {
        }

        protected virtual void StopCore(bool cancelPending)
        {
        }

        /// <summary>
        /// Applies the settings of the last <see cref="RequestUpdate"/>, if any.
        /// </summary>
        protected virtual void Update()
        {
            IXStorage storage;
            lock (this.updateLock)
            {
                storage = this.pendingUpdate;
                this.pendingUpdate = null;
            }

            if (storage != null)
            {
                this.LoadFromXmlCore(storage);
            }
        }

        protected virtual void LoadFromXmlCore(IXStorage st)
        {
            this.IsActive = st.GetAttributeValue("IsActive", this.IsActive);
        }

        protected virtual void SaveToXmlCore(IXStorage st)
        {
            st.SetAttributeValue("IsActive", this.IsActive);
        }

        protected void RaiseActionTriggeredEvent(EventArgs e)
        {
            var handler = this.ActionTriggered;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
