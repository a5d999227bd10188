/*
 * Runs one unit of work either synchronously, on a background delegate, or nested under another
 * function's cancel and pause handles. Every run goes through the same steps: Reset, a prologue,
 * an execute step and an epilogue. The prologue starts timing, registers a progress job and calls
 * PreExecuteOverride. The execute step calls ExecuteCore unless cancellation is already signalled.
 * The epilogue calls PostExecuteOverride, finalises progress, removes the job and raises
 * Completed. Threads share state through ManualResetEvents for started, completed, cancelled and
 * not-paused, and one lock guards progress fields and handle swaps. Failures and cancellation are
 * stored in LastError rather than thrown to the caller.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;

using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Reflection;

using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro {
    public abstract class FunctionBase : BindableObject, IFunctionExecuteSite, IGetProgressInfo, IGetJobHandles,
                                         IJobControl, IDisposable {
        /// <summary>
        /// Pause stops this watch and Resume restarts it, so Elapsed and the remaining-time
        /// estimate exclude paused time.
        /// </summary>
        private readonly Stopwatch stopWatch = new Stopwatch();
        /// <summary>
        /// Stored once so every asynchronous run posts the same delegate, which runs the epilogue
        /// on the context captured when ExecuteAsync began.
        /// </summary>
        private readonly SendOrPostCallback onCompletedDelegate;
        /// <summary>
        /// The single lock for progress fields, Reset, Dispose and the swapping of the active
        /// handles; subclasses reach it through GetSyncObject.
        /// </summary>
        private readonly object progressSyncObject = new object();
        /// <summary>
        /// Owned handles, active whenever no parent handles are in use; a nested run restores them
        /// when it ends, and Dispose releases them.
        /// </summary>
        private readonly ManualResetEvent originalCancelHandle = new ManualResetEvent(false);
        private readonly ManualResetEvent originalNotPausedHandle = new ManualResetEvent(true);
        /// <summary>
        /// Set by the epilogue and cleared by Reset.
        /// </summary>
        private readonly ManualResetEvent completionHandle = new ManualResetEvent(false);
        /// <summary>
        /// Signalled from the start of a run until the epilogue; IsRunning reads it.
        /// </summary>
        private readonly ManualResetEvent isStartedHandle = new ManualResetEvent(false);

        /// <summary>
        /// A cancel handle adopted from another function by ConnectExecuteSiteTo; when set, either
        /// function's Cancel signals it.
        /// </summary>
        private ManualResetEvent sharedCancelHandle;
        /// <summary>
        /// The active handles: the owned ones normally, or the parent's handles during
        /// Execute(parentCancelHandle, parentNotPausedHandle).
        /// </summary>
        private ManualResetEvent cancelHandle;
        private ManualResetEvent notPausedHandle;
        private string name;
        private int progressPercentage;
        private string progressMessage = string.Empty;
        private DateTime startTime = DateTime.UtcNow;
        /// <summary>
        /// Stays null until progress rises above zero.
        /// </summary>
        private TimeSpan? expectedRemainingTime;
        private FunctionMetadataDictionary metadataCollection;

        protected FunctionBase() {
            cancelHandle = originalCancelHandle;
            notPausedHandle = originalNotPausedHandle;
            IsJobmanagerVisible = true;

            // Method group converted to a delegate once and kept for PostOperationCompleted.
            onCompletedDelegate = RunCompleted;

            if (ObjectObserver.Instance.TrackFunctions) {
                ObjectObserver.Instance.Register(this);
            }
        }

        // ReSharper disable EventNeverSubscribedTo.Global
        public event EventHandler<FunctionCompletedEventArgs> Completed;

        public event UpdateProgressChangedEventHandler ProgressChanged;

        /// <summary>
        /// Hides the base event but forwards add and remove to it, so handlers still land on the
        /// same base event.
        /// </summary>
        [Obsolete("Use a View model!")]
        public new event PropertyChangedEventHandler PropertyChanged {
            add => base.PropertyChanged += value;

            remove => base.PropertyChanged -= value;
        }

        // ReSharper restore EventNeverSubscribedTo.Global

        [NotNull]
        public string Key {
            // Reads the FunctionAttribute declared on the concrete type itself, without inherited
            // attributes, on every call; falls back to the type name.
            get {
                FunctionAttribute attr = GetType().GetCustomAttributes(false).OfType<FunctionAttribute>().FirstOrDefault();

                if (attr != null) {
                    return attr.Key;
                }

                return GetType().Name;
            }
        }

        /// <summary>
        /// WaitOne(0) tests the signalled state without blocking.
        /// </summary>
        public bool IsRunning => isStartedHandle.WaitOne(0);

        public bool CancellationPending {
            get {
                bool returnValue = cancelHandle.WaitOne(0);

                // Copied once so the null check and the wait use the same reference even if
                // ConnectExecuteSiteTo runs concurrently.
                ManualResetEvent s = sharedCancelHandle;

                if (s != null) {
                    returnValue |= s.WaitOne(0);
                }

                return returnValue;
            }
        }

        /// <summary>
        /// A pause is requested while the not-paused handle is reset.
        /// </summary>
        public bool IsPauseRequested => !notPausedHandle.WaitOne(0);

        [NotNull]
        public FunctionMetadataDictionary Metadata {
            get {
                // Lazily built through the virtual CreateMetadataOverride, outside the lock.
                if (metadataCollection == null) {
                    metadataCollection = CreateMetadataOverride();
                }
                return metadataCollection;
            }
        }

        public DateTime StartTime => startTime;

        public TimeSpan Elapsed => stopWatch.Elapsed;

        public bool RunsAsync { get; private set; }

        public CompletionStatus CompletionStatus {
            get {
                // Unknown while running; otherwise the outcome follows LastError, and a function
                // that has never run reports Normal.
                if (IsRunning) {
                    return CompletionStatus.Unknown;
                }
                if (LastError != null) {
                    OperationCanceledException ex = LastError as OperationCanceledException;

                    return ex == null ? CompletionStatus.ErrorOccurred : CompletionStatus.Cancelled;
                }
                return CompletionStatus.Normal;
            }
        }

        public bool IsDisposed { get; private set; }

        [CanBeNull]
        public ProgressJob ProgressJob { get; private set; }

        [NotNull]
        [LocalizationRequired(true)]
        public string Name {
            // Localizes once and caches the result; assigning null makes the next read localize
            // again.
            get => name ?? (Name = LocalizerExtensions.LocalizeFunctionName(Key));
            set => name = value;
        }

        public bool IsJobmanagerVisible { get; set; }

        public int ProgressPercentage {
            get { return progressPercentage; }
            protected set {
                // Clamped to 0..100, so 150 becomes 100 and -5 becomes 0.
                value = Math.Max(0, value);
                value = Math.Min(100, value);

                if (progressPercentage != value) {
                    int oldValue = progressPercentage;
                    progressPercentage = value;
                    if (value > 0) {
                        // Linear extrapolation: at 25% after 10 s, 10 s × (100/25 − 1) gives 30 s
                        // remaining.
                        expectedRemainingTime = TimeSpan.FromMilliseconds(Elapsed.TotalMilliseconds * (100.0 / value - 1.0));
                    }
                    // Raised only on a real change, on the thread that sets progress and inside
                    // any lock that thread holds, such as the one in SetProgressCore.
                    if (ProgressChanged != null) {
                        ProgressChanged(this, new UpdateProgressChangedEventArgs(progressPercentage, oldValue, null));
                    }
                }
            }
        }

        public bool IsProgressIndeterminate { get; protected set; }

        [CanBeNull]
        public Exception LastError { get; protected set; }

        bool IJobControl.CanCancel => true;

        /// <summary>
        /// Pausing needs a subclass to opt in through CanPauseCore, and a run in progress.
        /// </summary>
        bool IJobControl.CanPause => CanPauseCore && IsRunning;

        bool IJobControl.CanResume => true;

        [NotNull]
        protected IFunctionExecuteSite ExecuteSite => this;

        protected virtual bool CanPauseCore => false;

        [NotNull]
        protected string ProgressMessage {
            get => progressMessage;
            set {
                // Null assignments are ignored, so the message is never null.
                if (value != null) {
                    progressMessage = value;
                }
            }
        }

        /// <summary>
        /// Called from InternalExecute; any exception is caught into LastError, and a pending
        /// cancellation after it returns is recorded as OperationCanceledException.
        /// </summary>
        protected abstract void ExecuteCore();

        /// <summary>
        /// Takes a consistent snapshot under the lock. Percentage is NaN when indeterminate, and
        /// remaining time is null when indeterminate or at 0%.
        /// </summary>
        public virtual ProgressInfo GetProgressInfo() {
            int progress;
            ProgressInfo pi;

            //++ Thread safe. function may be executed in background thread.
            lock (progressSyncObject) {
                progress = ProgressPercentage;
                double percentage = IsProgressIndeterminate ? double.NaN : progress;
                string message = ProgressMessage;
                DateTime? startTime = this.startTime;
                TimeSpan? remainingTime = (IsProgressIndeterminate || progress == 0) ? null : expectedRemainingTime;
                pi = new ProgressInfo(percentage, message, startTime, remainingTime, LastError);
            }
            //-- Thread safe
            return pi;
        }

        public virtual void Cancel() {
            // LastError is set before the handles, so a run that notices the signal already sees
            // the cancellation error; Cancel does not wait for the run to stop.
            LastError = new OperationCanceledException();
            if (sharedCancelHandle != null) {
                sharedCancelHandle.Set();
            }
            cancelHandle.Set();
        }

        /// <summary>
        /// Synchronous run on the caller's thread; unlike ExecuteAsync, a second start while
        /// running makes Reset throw InvalidOperationException.
        /// </summary>
        public void Execute() {
            //++ Thread safe. function may be executed in background thread.
            lock (progressSyncObject) {
                Reset();
                isStartedHandle.Set();
            }
            //-- Thread safe.
            RunsAsync = false;
            InternalExecutePrologue();

            // A failure in PreExecuteOverride skips the work, but the epilogue still runs and
            // reports it.
            if (LastError == null) {
                InternalExecute();
            }
            InternalExecuteEpilogue(new FunctionCompletedEventArgs(this, LastError, ExecuteSite.CancellationPending, null));
        }

        public bool ExecuteAsync() {
            return ExecuteAsync(false);
        }

        /// <summary>
        /// Returns false instead of throwing when already running, and otherwise returns true at
        /// once. The prologue runs on the caller's thread unless runPrologueAsync is true; the rest
        /// runs through BeginInvoke on a thread-pool thread.
        /// </summary>
        public bool ExecuteAsync(bool runPrologueAsync) {
            AsyncOperation asyncOp;
            bool rv;

            //++ Thread safe. function may be executed in background thread.
            lock (progressSyncObject) {
                if (IsRunning) {
                    return false;
                }

                Reset();
                isStartedHandle.Set();
            }
            //-- Thread safe.
            RunsAsync = true;

            if (!runPrologueAsync) {
                InternalExecutePrologue();
            }

            // Captures the current SynchronizationContext, which later decides where RunCompleted
            // and Completed run; the user state is null.
            asyncOp = AsyncOperationManager.CreateOperation(null);
            WorkerEventHandler workerDelegate = ExecuteAsyncWorker;
            workerDelegate.BeginInvoke(asyncOp, runPrologueAsync, null, null);
            rv = true;
            return rv;
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void SetProgress(double current, double maximum, string message) {
            SetProgressCore(current, maximum, message);
        }

        /// <summary>
        /// Progress is 100·current/maximum, truncated by the int cast and then clamped, so current
        /// 1 of maximum 3 gives 33; a null message keeps the previous one.
        /// </summary>
        protected virtual void SetProgressCore(double current, double maximum, string message) {
            //++ Thread safe. function may be executed in background thread.
            lock (progressSyncObject) {
                ProgressPercentage = (int) (100d * current / maximum);

                if (message != null) {
                    ProgressMessage = message;
                }
            }
            //-- Thread safe
        }

        /// <summary>
        /// The public Reset also clears cancellation and pause, unlike the nested path.
        /// </summary>
        public void Reset() {
            Reset(true);
        }

        /// <summary>
        /// Stops the clock and resets the not-paused handle so IsPauseRequested turns true; it does
        /// nothing when CanPause is false.
        /// </summary>
        void IJobControl.Pause() {
            IJobControl thisAsIJobControl = this;
            //++ Thread safe. function may be executed in background thread.
            lock (progressSyncObject) {
                if (thisAsIJobControl.CanPause) {
                    stopWatch.Stop();
                    notPausedHandle.Reset();
                }
            }
            //-- Thread safe
        }

        void IJobControl.Resume() {
            //++ Thread safe. function may be executed in background thread.
            lock (progressSyncObject) {
                // Acts only while running and actually paused.
                if (IsRunning && !notPausedHandle.WaitOne(0)) {
                    stopWatch.Start();
                    notPausedHandle.Set();
                }
            }
            //-- Thread safe
        }

        [NotNull]
        EventWaitHandle IGetJobHandles.GetIsStartedHandle() {
            return isStartedHandle;
        }

        [NotNull]
        EventWaitHandle IGetJobHandles.GetIsCompleteHandle() {
            return completionHandle;
        }

        [CanBeNull]
        EventWaitHandle IGetJobHandles.GetIsUnpausedHandle() {
            return notPausedHandle;
        }

        [NotNull]
        EventWaitHandle IGetJobHandles.GetCancelHandle() {
            // When connected, waiters observe the shared handle rather than the local one.
            return sharedCancelHandle ?? cancelHandle;
        }

        internal virtual void InternalExecuteCore() {
            ExecuteCore();
        }

        /// <summary>
        /// When a subclass returns true, the prologue, the execute step and PostExecuteOverride are
        /// skipped, but the epilogue bookkeeping and Completed still happen.
        /// </summary>
        internal virtual bool CanReuseLastResult() {
            return false;
        }

        internal virtual FunctionMetadataDictionary CreateMetadataOverride() {
            return new FunctionMetadataDictionary(this);
        }

        public void ConnectExecuteSiteTo(FunctionBase other) {
            // Adopts the other function's root handle, so chains of connections collapse onto one
            // handle. Afterwards, this function's Reset(true) also clears that shared handle.
            sharedCancelHandle = other.sharedCancelHandle ?? other.cancelHandle;
        }

        public void Execute(ManualResetEvent parentCancelHandle) {
            Execute(parentCancelHandle, null);
        }

        public void Execute(ManualResetEvent parentCancelHandle, ManualResetEvent parentNotPausedHandle) {
            // With no parent handles this is a plain Execute.
            if (parentCancelHandle == null && parentNotPausedHandle == null) {
                Execute();
                return; //++
            }
            //++ Thread safe. function may be executed in background thread.
            lock (progressSyncObject) {
                if (IsDisposed) {
                    throw new ObjectDisposedException(Name);
                }
                // A swapped cancel handle means a nested run already holds this function.
                if (!ReferenceEquals(cancelHandle, originalCancelHandle) || IsRunning) {
                    throw new InvalidOperationException("You may not start a function that is still running.");
                }

                // The parent's handles become active, so the parent's Cancel and Pause reach this
                // run.
                cancelHandle = parentCancelHandle;
                notPausedHandle = parentNotPausedHandle ?? originalNotPausedHandle;

                try {
                    // The parent's handles are not cleared, so an already signalled parent cancel
                    // makes InternalExecute record cancellation without calling ExecuteCore.
                    Reset(false);
                    isStartedHandle.Set();
                } catch {
                    // Restores the owned handles on failure; when disposed they no longer exist,
                    // so null is stored.
                    cancelHandle = IsDisposed ? null : originalCancelHandle;
                    notPausedHandle = IsDisposed ? null : originalNotPausedHandle;
                    throw;
                }
            }
            // -- Thread safe
            try {
                RunsAsync = false;
                InternalExecutePrologue();

                if (LastError == null) {
                    InternalExecute();
                }

                InternalExecuteEpilogue(new FunctionCompletedEventArgs(this, LastError, ExecuteSite.CancellationPending, null));
            } finally {
                //++ Thread safe. function may be executed in background thread.
                lock (progressSyncObject) {
                    // Runs even if the epilogue or a Completed handler throws, so the parent's
                    // handles never stay attached.
                    cancelHandle = IsDisposed ? null : originalCancelHandle;
                    notPausedHandle = IsDisposed ? null : originalNotPausedHandle;
                }
                //-- Thread safe.
            }
        }

        protected virtual void PreExecuteOverride() {
            // do nothing by default
        }

        protected virtual void PostExecuteOverride() {
            // do nothing by default
        }

        /// <summary>
        /// Releases only the owned handles and only once; parent and shared handles belong to
        /// others.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            //++ Thread safe. function may be executed in background thread.
            lock (progressSyncObject) {
                if (disposing && !IsDisposed) {
                    IsDisposed = true;
                    isStartedHandle.Dispose();
                    originalCancelHandle.Dispose();
                    completionHandle.Dispose();
                    originalNotPausedHandle.Dispose();
                }
            }
            //-- Thread safe.
        }

        protected virtual void OnCompleted(FunctionCompletedEventArgs e) {
            // ... So, first get the delegate, then call the delegate.
            EventHandler<FunctionCompletedEventArgs> handler = Completed;
            if (handler != null) {
                handler.InvokeAll(this, e);
            }
        }

        /// <summary>
        /// Hides the sub-function from the job manager and runs it synchronously under this
        /// function's active handles, so cancelling or pausing this run also reaches it.
        /// errorHandler sees the sub-function's error only while this function has no error of its
        /// own.
        /// </summary>
        protected void RunSubFunction(FunctionBase subFunction, Action<Exception> errorHandler) {
            subFunction.IsJobmanagerVisible = false;
            subFunction.Execute(cancelHandle, notPausedHandle);
            if (subFunction.LastError != null && LastError == null) {
                errorHandler(subFunction.LastError);
            }
        }

        protected object GetSyncObject() {
            return progressSyncObject;
        }

        /// <summary>
        /// Runs on the background thread. LastError is checked first because a prologue on the
        /// caller's thread may already have failed. Completion is then posted to the captured
        /// context, where RunCompleted runs the epilogue.
        /// </summary>
        private void ExecuteAsyncWorker(AsyncOperation asyncOp, bool runPrologueAsync) {
            if (LastError == null) {
                if (runPrologueAsync) {
                    InternalExecutePrologue();
                }
                if (LastError == null) {
                    InternalExecute();
                }
            }
            FunctionCompletedEventArgs e = new FunctionCompletedEventArgs(this, LastError, ExecuteSite.CancellationPending, asyncOp.UserSuppliedState);
            asyncOp.PostOperationCompleted(onCompletedDelegate, e);
        }

        private void RunCompleted(object state) {
            // Yields null if the posted state is not a FunctionCompletedEventArgs.
            FunctionCompletedEventArgs e = state as FunctionCompletedEventArgs;

            InternalExecuteEpilogue(e);
        }

        private void InternalExecutePrologue() {
            // Nothing is restarted or registered when the last result is reused.
            if (CanReuseLastResult()) {
                return;
            }
            startTime = DateTime.UtcNow;
            stopWatch.Restart();

            if (string.IsNullOrEmpty(ProgressMessage)) {
                // A default "Name..." message is set only when the subclass has not already set
                // one.
                ProgressMessage = Name + "...";
            }

            var progressJob = ProgressJob.Create(this, this, this);
            progressJob.Name = Name;
            ProgressJob = progressJob;

            if (IsJobmanagerVisible) {
                // Hidden functions, such as sub-functions run through RunSubFunction, get a
                // progress job but are not added to the job manager.
                ApplicationJobManager.Instance.Add(ProgressJob);
            }
            if (CompletionStatus != CompletionStatus.Unknown) {
                OnPropertyChanged(nameof(CompletionStatus));
            }
            try {
                // Exceptions here replace any earlier LastError and prevent the execute step.
                PreExecuteOverride();
            } catch (Exception ex) {
                LastError = ex;
            }
        }

        private void InternalExecute() {
            if (CanReuseLastResult()) {
                return;
            }
            // Uses the shared handle when connected, otherwise the active one.
            EventWaitHandle cancelHandleTemp = ((IGetJobHandles) (ExecuteSite)).GetCancelHandle();

            if (!cancelHandleTemp.WaitOne(0)) {
                Exception exception = null;

                try {
                    InternalExecuteCore();

                    // Work that returns normally after a cancel request still counts as cancelled.
                    if (CancellationPending) {
                        exception = new OperationCanceledException();
                    }
                } catch (Exception ex) {
                    exception = ex;
                } finally {
                    // Keeps an earlier error, such as the one Cancel stored, instead of
                    // overwriting it.
                    if (LastError == null) {
                        LastError = exception;
                    }
                }
            } else {
                LastError = new OperationCanceledException("Operation canceled by user.");
            }
        }

        private void InternalExecuteEpilogue(FunctionCompletedEventArgs e) {
            try {
                if (!CanReuseLastResult()) {
                    // A PostExecuteOverride failure is recorded only if no earlier error exists.
                    PostExecuteOverride();
                }
            } catch (Exception ex) {
                if (LastError == null) {
                    LastError = ex;
                }
            }
            try {
                stopWatch.Stop();
                //++ Thread safe. function may be executed in background thread.
                lock (progressSyncObject) {
                    // The field is written directly, so finishing at 100% raises no
                    // ProgressChanged and leaves the remaining-time estimate as it was.
                    IsProgressIndeterminate = false;
                    isStartedHandle.Reset();
                    completionHandle.Set();
                    progressPercentage = 100;
                    ProgressMessage = Localizer.Instance.GetString(nameof(FunctionBase) + "_ProgressMessageCompleted.", "Done.");
                }
                //-- Thread safe
                OnPropertyChanged(nameof(CompletionStatus));
            } finally {
                // Without a job of its own, as after a reused result, the manager is told to drop
                // completed jobs instead.
                if (ProgressJob != null) {
                    ApplicationJobManager.Instance.Remove(ProgressJob);
                    ProgressJob = null;
                } else {
                    ApplicationJobManager.Instance.RemoveCompleted();
                }
                // The arguments are rebuilt when LastError changed after they were made, for
                // example when PostExecuteOverride threw; the cancel flag then comes from the
                // error type and UserState is kept.
                try {
                    //++
                    FunctionCompletedEventArgs args = (e.Error == LastError)
                                                          ? e
                                                          : new FunctionCompletedEventArgs(this, LastError, LastError is OperationCanceledException, e.UserState);
                    OnCompleted(args);
                } finally {
                    //++ Thread safe.  function may be executed in background thread.
                    lock (progressSyncObject) {
                        // Clears the started flag again once handlers have run, unless disposal
                        // has already released the handle.
                        if (!IsDisposed) {
                            isStartedHandle.Reset();
                        }
                    }
                    //-- Thread safe
                }
            }
        }

        private void Reset(bool clearCancelledAndPaused) {
            //++ Thread safe. function may be executed in background thread.
            lock (progressSyncObject) {
                if (IsDisposed) {
                    throw new ObjectDisposedException(Name);
                }
                if (IsRunning) {
                    throw new InvalidOperationException("You may not reset a function that is still running.");
                }
                if (clearCancelledAndPaused) {
                    // Clears both the active handle and the one GetCancelHandle returns, which is
                    // the shared handle when connected.
                    cancelHandle.Reset();
                    ((IGetJobHandles) this).GetCancelHandle().Reset();
                    notPausedHandle.Set();
                }
                completionHandle.Reset();
                progressPercentage = 0;
                expectedRemainingTime = null;
                ProgressMessage = string.Empty;
                IsProgressIndeterminate = false;
                LastError = null;
            }
            //-- Thread safe
        }

        private delegate void WorkerEventHandler(AsyncOperation asyncOp, bool runPrologueAsync);
    }
}
