/*
 * Base class for a unit of work whose run state, tokens, progress and last error live in a private
 * JobControlHelper. Every Execute and ExecuteAsync overload wraps the instance in a new
 * WorkerJobExecutiveAdapter and hands it to that helper; the adapter maps PreExecute to
 * PreExecuteOverride, Execute to InternalExecute, and PostExecute to PostExecuteOverride followed
 * by the Completed event. InternalExecute runs the subclass's ExecuteCore and stores any exception
 * in JobControl.LastError instead of letting it escape. Subclasses report progress through
 * SetProgress or ExecuteSite and can run nested functions with RunSubFunction, which passes on
 * this instance's cancellation and pause tokens.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.Micro.Jobs;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro
{
    public abstract class FunctionBase2 : IDisposable, INotifyPropertyChanged, IGetProgressInfo, IGetJobHandles
    {
        /// <summary>
        /// Built once in the constructor with this instance as owner and exposed to subclasses
        /// through ExecuteSite.
        /// </summary>
        private readonly FunctionExecuteSiteProvider executeSite;        
        /// <summary>
        /// Only handed out by GetSyncObject; nothing in this class locks on it, so how it is used
        /// is up to subclasses.
        /// </summary>
        private readonly object progressSyncObject = new object();
        /// <summary>
        /// One helper per function instance; most obsolete properties below just forward to it.
        /// </summary>
        private readonly JobControlHelper jobControl = new JobControlHelper();

        private FunctionMetadataDictionary metadataCollection;
        /// <summary>
        /// Non-null only while RunSubFunction is running a child, and reported through
        /// GetActiveChildCore.
        /// </summary>
        private IWorkerJob activeSubFunction;
        private string name;

        protected FunctionBase2()
        {
            this.executeSite = new FunctionExecuteSiteProvider(this);
        }

        public event EventHandler<FunctionCompletedEventArgs> Completed;
        public event PropertyChangedEventHandler PropertyChanged;
        
        [Obsolete("This event has been deprecated. Use polling or a function watcher component")]
        public event UpdateProgressChangedEventHandler ProgressChanged;

       
        public JobControl JobControl { get { return this.jobControl; } }

        public String Key
        {
            get
            {
                // GetCustomAttributes(false) ignores attributes declared on base classes, so a
                // subclass without its own FunctionAttribute falls back to its short type name,
                // such as "MyFunction". The reflection lookup runs on every read.
                var val = GetType().GetCustomAttributes(false).OfType<FunctionAttribute>().FirstOrDefault();
                if (val != null)
                    return val.Key;
                return GetType().Name;
            }
        }

        [Obsolete("Use JobControl!")]
        public Boolean IsRunning { get { return this.jobControl.IsRunning; } }

        [Obsolete("Use JobControl!")]
        public bool CancellationPending { get { return this.jobControl.IsCancellationRequested; } }

        [Obsolete("Use JobControl!")]
        public Boolean IsPauseRequested { get { return this.jobControl.IsPauseRequested; } }

        public FunctionMetadataDictionary Metadata
        {
            // Created on the first read through the overridable factory and cached for later
            // reads.
            get { return this.metadataCollection ?? (this.metadataCollection = this.CreateMetadataOverride()); }
        }

        /// <summary>
        /// When an override returns true, InternalExecute returns at once: ExecuteCore is skipped
        /// and LastError is left untouched.
        /// </summary>
        internal virtual bool CanReuseLastResult()
        {
            return false;
        }

        [Obsolete("Use JobControl!")]
        public DateTime StartTime { get { return this.jobControl.StartTimeUtc; } }

        [Obsolete("Use JobControl!")]
        public TimeSpan Elapsed { get { return this.jobControl.ElapsedTime; } }

        [Obsolete("Use JobControl!")]
        public bool RunsAsync { get { return this.jobControl.RunsAsync; } }

        [Obsolete("Use JobControl!")]
        public CompletionStatus CompletionStatus { get { return this.jobControl.CompletionStatus; } }

        public bool IsDisposed { get; private set; }

        public ProgressJob ProgressJob
        {
            get;
            set;
        }

        public String Name
        {
            // The first read localizes Key and stores it through the setter; assigning null makes
            // the next read localize Key again.
            get { return name ?? (Name = Key.LocalizeFunctionName()); }
            set { name = value; }
        }
        
        [Obsolete("Check usage!")]
        public bool IsJobmanagerVisible
        {
            get;
            set;
        }

        [Obsolete("UseJobControl.CheckCancel()")]
        public void CheckCancel()
        {
            this.jobControl.CheckCancel();
        }

        [Obsolete("Use JobControl.GetProgressInfo")]
        public int ProgressPercentage
        {
            get { return (int)this.jobControl.ProgressPercentage;  }
            protected set { this.jobControl.SetProgress(value); }
        }

        [Obsolete("Use JobControl")]
        public bool IsProgressIndeterminate
        {
            get { return this.jobControl.IsProgressIndeterminate;  }
            set { this.jobControl.IsProgressIndeterminate = value; }
        }

        [Obsolete("Use JobControl")]
        public Exception LastError { get; protected set; }

        [NotNull]
        protected IFunctionExecuteSite ExecuteSite
        {
            get { return this.executeSite; }
        }

        [Obsolete("Use JobControl.ProgressInfo")]
        protected String ProgressMessage
        {
            get
            {
                return this.jobControl.ProgressMessage;
            }
            set
            {
                // A null value is ignored, so the previous message stays in place.
                if (value != null)
                    this.jobControl.SetProgressMessage(value);
            }
        }

        protected object GetSyncObject()
        {
            return this.progressSyncObject;
        }

        public void Execute()
        {
            // The Execute overloads differ only in the tokens they pass; each wraps this instance
            // in a fresh adapter.
            this.jobControl.Execute(new WorkerJobExecutiveAdapter(this));
        }

        public void Execute(JobControlToken jobControlToken)
        {
            this.jobControl.Execute(new WorkerJobExecutiveAdapter(this), jobControlToken);
        }

        public void Execute(CancellationToken cancellationToken, PauseToken pauseToken)
        {
            this.jobControl.Execute(new WorkerJobExecutiveAdapter(this), cancellationToken, pauseToken);
        }

        public void Execute(CancellationToken cancellationToken)
        {
            // PauseToken.None is passed, so a run started this way gets no pause token from the
            // caller.
            this.jobControl.Execute(new WorkerJobExecutiveAdapter(this), cancellationToken, PauseToken.None);
        }

        [Obsolete("Please check if this overload is really required")]
        public Task ExecuteAsync(bool runProloqueAsync)
        {
            // The flag is ignored and the plain asynchronous run is started.
            return ExecuteAsync();
        }

        public Task ExecuteAsync()
        {
            return  this.jobControl.ExecuteAsync(new WorkerJobExecutiveAdapter(this));
        }

        public Task ExecuteAsync(JobControlToken jobControlToken)
        {
            return this.jobControl.ExecuteAsync(new WorkerJobExecutiveAdapter(this), jobControlToken);
        }

        public Task ExecuteAsync(CancellationToken cancellationToken, PauseToken pauseToken)
        {
            return this.jobControl.ExecuteAsync(new WorkerJobExecutiveAdapter(this), cancellationToken, pauseToken);
        }

        public Task ExecuteAsync(CancellationToken cancellationToken)
        {
            return this.jobControl.ExecuteAsync(new WorkerJobExecutiveAdapter(this), cancellationToken, PauseToken.None);
        }
        
        public void Cancel()
        {
            this.jobControl.Cancel();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void SetProgress(double current, double maximum, string message)
        {
            // Goes through the virtual SetProgressCore so subclasses can change how the values are
            // scaled.
            SetProgressCore(current, maximum, message);
        }

        public void Reset()
        {
            this.jobControl.Reset();
        }

        [Obsolete("Avoid using property changed listeners in this model")]
        protected void StartListening(INotifyPropertyChanged source)
        {
            if (source != null)
            {
                // Removing the handler before adding it keeps a second call for the same source
                // from subscribing twice.
                source.PropertyChanged -= OnObservedObjectPropertyChanged;
                source.PropertyChanged += OnObservedObjectPropertyChanged;
            }
        }

        [Obsolete("Avoid using property changed listeners in this model")]
        protected void StopListening(object other)
        { }

        protected virtual void OnObservedObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {}

        #region Job lifecycle

        //ExecuteCore executed in the thread context of the Job.        
        protected abstract void ExecuteCore();

        protected virtual void PreExecuteOverride()
        {}

        protected virtual void PostExecuteOverride()
        {}

        protected virtual IWorkerJob GetActiveChildCore()
        {
            return this.activeSubFunction;
        }

        /// <summary>
        /// Returning null makes GetProgressInfo fall back to the helper's ProgressInfo; the
        /// adapter's GetProgressInfo returns this value as is, with no fallback.
        /// </summary>
        protected virtual ProgressInfo GetProgressInfoCore()
        {
            return null;
        }

        /// <summary>
        /// Reports Idle regardless of whether a run is in progress, unless overridden; the
        /// adapter's Status reads it.
        /// </summary>
        protected virtual JobStatus GetStatusCore()
        {
            return JobStatus.Idle;

        }

        /// <summary>
        /// Defaults to refusing both cancel and pause; the adapter's CanCancel and CanPause read
        /// these two hooks.
        /// </summary>
        protected virtual bool CanCancelCore()
        {
            return false;
        }

        protected virtual bool CanPauseCore()
        {
            return false;
        }

        #endregion

        protected virtual void Dispose(bool disposing)
        {

            // IsDisposed is set only on the disposing path, and no resources are released here;
            // overrides that own resources release them and call this base method.
            if (!IsDisposed)
            {
                if (disposing)
                {
                    IsDisposed = true;
                }
            }
        }

        protected virtual void OnCompleted(FunctionCompletedEventArgs e)
        {
            // Copying the delegate first keeps an unsubscribe between the check and the call from
            // leaving a null handler.
            var handler = Completed;
            if (null != handler)
                handler.InvokeAll(this, e);
        }

        protected virtual void SetProgressCore(double current, double maximum, string message)
        {
            // Converts to a percentage: current 25 of maximum 200 gives 12.5. With maximum 0 the
            // double division yields infinity, or NaN when current is also 0.
            this.jobControl.SetProgress(100.0 * current / maximum, 1, message);
        }
      
        /// <summary>
        /// Internal, so only types in this assembly can supply their own metadata dictionary.
        /// </summary>
        internal virtual FunctionMetadataDictionary CreateMetadataOverride()
        {
            return new FunctionMetadataDictionary(this);
        }

        public virtual ProgressInfo GetProgressInfo()
        {
            return GetProgressInfoCore()?? this.jobControl.ProgressInfo;
        }

        protected void RunSubFunction(FunctionBase2 subFunction, Action<Exception> errorHandler )
        {
            // The child gets its own new adapter, and it runs synchronously on this thread with
            // this function's cancellation and pause tokens, so cancelling the parent also cancels
            // the child.
            this.activeSubFunction = new WorkerJobExecutiveAdapter(subFunction);
            try
            {
                subFunction.Execute(this.jobControl.CancellationToken, this.JobControl.PauseToken);
            }
            finally
            {
                // Clearing the child in finally keeps GetActiveChildCore from reporting a finished
                // child even when the child's Execute throws.
                this.activeSubFunction = null;

                //propagate error if parent had no own yet.
                if (subFunction.JobControl.LastError != null && this.JobControl.LastError == null)
                    errorHandler(subFunction.JobControl.LastError);
            }
        }

        [Obsolete("Use OnPropertyChanged")]
        protected void RaisePropertyChanged(string name)
        {
            OnPropertyChanged(name);
        }

        [Obsolete("Review this functionality, prefer RunSubFunction which will also share the tokens")]
        public void ConnectExecuteSiteTo(FunctionBase2 other)
        {
            // Called on other with this function's JobControl as the argument; RunSubFunction is
            // the listed alternative.
            other.JobControl.ShareTokens(this.JobControl);
        }

        protected void OnPropertyChanged(string name)
        {
            var handler = PropertyChanged;
            if (null != handler)
                handler(this, new PropertyChangedEventArgs(name));
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            var handler = PropertyChanged;
            if (null != handler)
                handler(this, e);
        }

        /// <summary>
        /// Extra in-assembly hook between InternalExecute and ExecuteCore, so derived types here
        /// can wrap the subclass's work.
        /// </summary>
        internal virtual void InternalExecuteCore()
        {            
            ExecuteCore();
        }

        private void InternalExecute()  
        {
            if (this.CanReuseLastResult())
                return;

            // A cancel requested before the start skips ExecuteCore entirely and replaces any
            // earlier LastError with an OperationCanceledException.
            if (!this.jobControl.IsCancellationRequested)
            {
                Exception error = null;
                try
                {
                    InternalExecuteCore();
                }                
                catch (Exception e)
                {
                    // The exception is recorded, not rethrown, so callers learn of failures
                    // through JobControl.LastError or the Completed event args.
                    error = e;
                }
                finally
                {
                    // An error already set during the run, for example by a RunSubFunction error
                    // handler, wins over the thrown exception; with no exception this leaves
                    // LastError unchanged.
                    if (this.JobControl.LastError == null)
                        this.JobControl.LastError = error;
                }
            }
            else
            {
                this.JobControl.LastError = new OperationCanceledException("Operation canceled by user.");
            }
        }

        private void InternalExecuteEpilogue(SynchronizationContext ctx)
        {
            // With no subscribers no event args are built and nothing is posted.
            if (this.Completed != null)
            {
                // Posting is asynchronous, and the args are built when the posted callback runs,
                // so they carry LastError and the cancel flag as they stand at that moment.
                if (ctx != null)
                    ctx.Post(t => OnCompleted(new FunctionCompletedEventArgs(this,this.jobControl.LastError, this.jobControl.IsCancellationRequested, null)), null);
                else
                    OnCompleted(new FunctionCompletedEventArgs(this, this.jobControl.LastError, this.jobControl.IsCancellationRequested, null));
            }
        }

        private void RaiseProgressChangedEvent(int newProgressPercentage, int oldProgressPercentage)
        {
            // Raised on the calling thread, and only when the adapter's RaiseProgressChangedEvent
            // is called.
            if (this.ProgressChanged != null)
                this.ProgressChanged(this, new UpdateProgressChangedEventArgs(newProgressPercentage, oldProgressPercentage, null));
        }
        #region IGetJobHandles

        EventWaitHandle IGetJobHandles.GetIsStartedHandle()
        {
            return this.jobControl.StartedHandle;
        }

        EventWaitHandle IGetJobHandles.GetIsCompleteHandle()
        {
            return this.jobControl.CompletedHandle;
        }

        EventWaitHandle IGetJobHandles.GetIsUnpausedHandle()
        {
            // The as-cast yields null when the token's wait handle is not an EventWaitHandle; the
            // cancel handle below follows the same rule.
            return this.jobControl.PauseToken.WaitHandle as EventWaitHandle;
        }

        EventWaitHandle IGetJobHandles.GetCancelHandle()
        {
            return this.jobControl.CancellationToken.WaitHandle as EventWaitHandle;
        }

        #endregion

        #region FunctionExecuteSiteProvider

        /// <summary>
        /// Gives subclasses a narrow view of the owner; SetProgress goes through the owner's public
        /// SetProgress, so an overridden SetProgressCore still applies.
        /// </summary>
        private class FunctionExecuteSiteProvider : IFunctionExecuteSite
        {
            private readonly FunctionBase2 owner;

            internal FunctionExecuteSiteProvider(FunctionBase2 owner)
            {
                this.owner = owner;
            }

            public bool CancellationPending { get { return this.owner.jobControl.IsCancellationRequested; } }

            public void SetProgress(double current, double maximum, string message)
            {
                this.owner.SetProgress(current,maximum,message);
            }

            public void Cancel()
            {
                this.owner.jobControl.Cancel();
            }
        }
        #endregion

        /// <summary>
        /// Being nested, it can call the owner's private and protected members, which lets the job
        /// helper drive the lifecycle hooks. It holds only the owner reference, so every instance
        /// made for the same owner acts the same.
        /// </summary>
        private class WorkerJobExecutiveAdapter : IWorkerJobExecutive, IWorkerJob
        {
            private readonly FunctionBase2 owner;

            internal WorkerJobExecutiveAdapter(FunctionBase2 owner)
            {
                this.owner = owner;
            }

            public string Name
            {
                get { return this.owner.Name; }
            }

            public JobStatus Status
            {
                get { return this.owner.GetStatusCore(); }
            }

            public bool CanCancel
            {
                get { return this.owner.CanCancelCore(); }
            }

            public bool CanPause
            {
                get { return this.owner.CanPauseCore(); }
            }

            public void Execute()
            {
                this.owner.InternalExecute();
            }

            public void PreExecute()
            {
                this.owner.PreExecuteOverride();
            }

            public void PostExecute( SynchronizationContext ctx )
            {
                // The subclass's post-run work finishes before Completed is raised or posted.
                this.owner.PostExecuteOverride();
                this.owner.InternalExecuteEpilogue(ctx);
            }

            public IWorkerJob GetActiveChild()
            {
                return this.owner.GetActiveChildCore();
            }

            public ProgressInfo GetProgressInfo()
            {
                return this.owner.GetProgressInfoCore();
            }

            public void RaiseProgressChangedEvent(int newProgressPercentage, int oldProgressPercentage)
            {
                this.owner.RaiseProgressChangedEvent( newProgressPercentage, oldProgressPercentage);
            }
        }

    }
}
