using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

namespace Zenlelio.Micro
{
    /// <para>This type provides information about the running function to the function itself.</para>
    public class FunctionExecuteSite : IFunctionExecuteSite
    {
        /// <summary>The cancellation token.</summary>
        public CancellationToken cancellationToken;
        /// <summary>The pause token.</summary>
        public PauseToken pauseToken;
        /// <summary>The progress method.</summary>
        private Action<double, double, string> setProgress;
        /// <summary>The cancel method.</summary>
        private Action cancel;

        // ReSharper disable SuggestBaseTypeForParameter

        /// <summary>Initializes a new instance.</summary>
        [DebuggerStepThrough]
        internal FunctionExecuteSite(Action<double, double, string> setProgress, Action cancel)
        {
            // The tokens stay at their defaults here: this site is never cancelled or paused
            // through them, and only the callbacks act.
            this.setProgress = setProgress;
            this.cancel = cancel;
        }

        /// <summary>Initializes a new instance.</summary>
        /// <param name="cancellationToken">The cancellation token to use.</param>
        [DebuggerStepThrough]
        public FunctionExecuteSite(CancellationToken cancellationToken)
        {
            // The pause token stays default, so IsPauseRequested is always false and WaitForResume
            // returns at once on the signalled not-pausable source.
            this.cancellationToken = cancellationToken;
        }

        // ReSharper restore SuggestBaseTypeForParameter

        /// <summary>Initializes a new instance.</summary>
        /// <param name="cancellationToken">The cancellation token to use.</param>
        /// <param name="pauseToken">The pause token to use.</param>
        [DebuggerStepThrough]
        public FunctionExecuteSite(CancellationToken cancellationToken, PauseToken pauseToken)
        {
            this.cancellationToken = cancellationToken;
            this.pauseToken = pauseToken;
        }

        /// <summary>Resets the instance to the original state.</summary>
        /// <param name="cancellationToken">The cancellation token to use.</param>
        /// <param name="pauseToken">The pause token to use.</param>
        [DebuggerStepThrough]
        public void Reset(CancellationToken cancellationToken, PauseToken pauseToken)
        {
            // Only the tokens are replaced. The progress and cancel callbacks stay as they were.
            this.cancellationToken = cancellationToken;
            this.pauseToken = pauseToken;
        }

        /// <summary>Copies the job control handles from another instance.</summary>
        [DebuggerStepThrough]
        public void CopyJobControlHandlesFrom(FunctionExecuteSite other)
        {
            // A null source leaves both tokens unchanged. Callbacks are never copied.
            if (other != null)
            {
                this.pauseToken = other.pauseToken;
                this.cancellationToken = other.cancellationToken;
            }
        }

        /// <summary>The token that is set when cancellation is requested.</summary>
        public CancellationToken CancellationToken
        {
            [DebuggerStepThrough]
            get { return cancellationToken; }
        }

        /// <inheritdoc />
        public bool IsCancellationRequested
        {
            [DebuggerStepThrough]
            get { return cancellationToken.IsCancellationRequested; }
        }

        /// <inheritdoc />
        [Obsolete("Use IsCancellationRequested instead.")]
        public bool CancellationPending
        {
            [DebuggerStepThrough]
            get { return cancellationToken.IsCancellationRequested; }
        }

        /// <inheritdoc />
        public bool IsPauseRequested
        {
            [DebuggerStepThrough]
            get { return pauseToken.IsPauseRequested; }
        }

        /// <inheritdoc />
        public PauseToken PauseToken
        {
            [DebuggerStepThrough]
            get { return pauseToken; }
        }

        /// <inheritdoc />
        [DebuggerStepThrough]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "The operation does not create any objects.")]
        public void SetProgress(double current, double maximum, string message)
        {
            // Sites built from tokens alone have no progress callback, so the report is dropped.
            if (setProgress != null)
            {
                setProgress(current, maximum, message);
            }
        }

        /// <inheritdoc />
        [DebuggerStepThrough]
        public void WaitForResume(TimeSpan timeout)
        {
            // Returns when the pause is lifted, when cancellation is requested, or when the
            // timeout runs out. The result is discarded, so callers must check the state again.
            var handles = new WaitHandle[] { pauseToken.WaitHandle, cancellationToken.WaitHandle };
            WaitHandle.WaitAny(handles, timeout);
        }

        /// <inheritdoc />
        public virtual bool CanCancel
        {
            [DebuggerStepThrough]
            get { return true; }
        }

        /// <inheritdoc />
        public virtual bool CanPause
        {
            [DebuggerStepThrough]
            get { return !pauseToken.IsPauseRequested; }
        }

        /// <inheritdoc />
        public virtual bool CanResume
        {
            [DebuggerStepThrough]
            get { return pauseToken.IsPauseRequested; }
        }

        /// <inheritdoc />
        [DebuggerStepThrough]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        public void Cancel()
        {
            // Without a cancel callback this does nothing. It never cancels cancellationToken
            // itself.
            if (cancel != null)
            {
                cancel();
            }
        }
    }
}
