using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Zenlelio.Micro.Jobs
{
    #region Class JobControlHelper

    /// <summary>
    /// Provides useful helper methods and properties for <see cref="JobControl"/>
    /// </summary>
    public class JobControlHelper : JobControl
    {
        #region Execute

        /// <summary>
        /// Executes the job in the current <see cref="SynchronizationContext"/> (synchronously)
        /// </summary>
        /// <param name="job">The job to execute.</param>
        public void Execute(IWorkerJobExecutive job)
        {
            WorkerJob = job;

            JobControlTokenSource = new JobControlTokenSource();

            CancellationTokenSource = JobControlTokenSource.CancellationTokenSource;
            PauseTokenSource = JobControlTokenSource.PauseTokenSource;

            Execute(CancellationTokenSource.Token, PauseTokenSource.Token, false);
        }

        /// <summary>
        /// Executes the job in a background thread within the <see cref="SynchronizationContext"/> (asynchronously)
        /// </summary>
        /// <param name="job">The job to execute.</param>
        /// <returns></returns>
        public Task ExecuteAsync(IWorkerJobExecutive job)
        {
            WorkerJob = job;

            JobControlTokenSource = new JobControlTokenSource();

            CancellationTokenSource = JobControlTokenSource.CancellationTokenSource;
            PauseTokenSource = JobControlTokenSource.PauseTokenSource;

            return Execute(CancellationTokenSource.Token, PauseTokenSource.Token, true);
        }

        #endregion

        #region Execute -> IWorkerJobExecutive

        /// <summary>
        /// Executes the specified job using the specified <see cref="JobControlToken"/> on the current <see cref="SynchronizationContext"/> (synchronously)
        /// </summary>
        /// <param name="job">The job to execute.</param>
        /// <param name="jobControlToken">The job control token.</param>
        /// <returns></returns>
        public Task Execute(IWorkerJobExecutive job, JobControlToken jobControlToken)
        {
            WorkerJob = job;

            return Execute(jobControlToken.CancellationToken, jobControlToken.PauseToken, false);
        }

        /// <summary>
        /// Executes the job.
        /// </summary>
        /// <param name="job">The job.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="pauseToken">The pause token.</param>
        public void Execute(IWorkerJobExecutive job, CancellationToken cancellationToken, PauseToken pauseToken)
        {
            WorkerJob = job;

            Execute(cancellationToken, pauseToken, false);
        }

        /// <summary>
        /// Executes the specified job using the specified <see cref="JobControlToken"/> on the current <see cref="SynchronizationContext"/> (asynchronously)
        /// </summary>
        /// <param name="job">The job to execute.</param>
        /// <param name="jobControlToken">The job control token.</param>
        /// <returns></returns>
        public Task ExecuteAsync(IWorkerJobExecutive job, JobControlToken jobControlToken)
        {
            WorkerJob = job;

            return Execute(jobControlToken.CancellationToken, jobControlToken.PauseToken, true);
        }

        /// <summary>
        /// Executes the job.
        /// </summary>
        /// <param name="job">The job.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="pauseToken">The pause token.</param>
        public Task ExecuteAsync(IWorkerJobExecutive job, CancellationToken cancellationToken, PauseToken pauseToken)
        {
            WorkerJob = job;

            return Execute(cancellationToken, pauseToken, true);
        }

        #endregion

        #region AttachTo

        /// <summary>
        /// Attaches to the specified job. The token source is stored in the <see cref="JobControlTokenSource"/> property.
        /// </summary>
        /// <param name="job">The job.</param>
        /// <param name="tokenSource">The token source.</param>
        public void AttachTo(IWorkerJob job, JobControlTokenSource tokenSource)
        {
            WorkerJob = job;

            JobControlTokenSource = tokenSource;

            CancellationTokenSource = JobControlTokenSource.CancellationTokenSource;
            PauseTokenSource = JobControlTokenSource.PauseTokenSource;

            CancellationToken = CancellationTokenSource.Token;
            PauseToken = PauseTokenSource.Token;
        }

        /// <summary>
        /// Attaches to the specified job.
        /// </summary>
        /// <param name="job">The job.</param>
        /// <param name="cancellationTokenSource">The cancellation token source.</param>
        /// <param name="pauseTokenSource">The pause token source.</param>
        public void AttachTo(IWorkerJob job, CancellationTokenSource cancellationTokenSource, PauseTokenSource pauseTokenSource)
        {
            WorkerJob = job;

            JobControlTokenSource = null;

            CancellationTokenSource = cancellationTokenSource;
            PauseTokenSource = pauseTokenSource;

            CancellationToken = CancellationTokenSource.Token;
            PauseToken = PauseTokenSource.Token;
        }

        /// <summary>
        /// Attaches to the specified job using the specified <see cref="CancellationToken"/> and <see cref="PauseToken"/>.
        /// </summary>
        /// <param name="job">The job.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="pauseToken">The pause token.</param>
        public void AttachTo(IWorkerJob job, CancellationToken cancellationToken, PauseToken pauseToken)
        {
            WorkerJob = job;

            JobControlTokenSource = null;

            CancellationTokenSource = null;
            PauseTokenSource = null;

            CancellationToken = cancellationToken;
            PauseToken = pauseToken;
        }

        #endregion

        #region SetLastError

        /// <summary>
        /// Sets the last error.
        /// </summary>
        /// <param name="ex">The exception.</param>
        public void SetLastError(Exception ex)
        {
            LastError = ex;
        }

        #endregion

        #region SetProgress

        /// <summary>
        /// Sets the progress.
        /// </summary>
        /// <param name="percentage">The percentage.</param>
        /// <param name="step">The step.</param>
        /// <param name="message">The message.</param>
        public void SetProgress(double percentage, double step, string message)
        {
            // ProgressPercentage only from 0 ... 100
            percentage = Math.Max(0, percentage);
            percentage = Math.Min(100, percentage);

            int oldValue = (int)ProgressPercentage;

            ProgressPercentage = percentage;

            ProgressStep = step;
            ProgressMessage = message;

            int threshold = (int)ProgressPercentage;

            if (threshold != oldValue)
            {
                var executive = WorkerJob as IWorkerJobExecutive;
                if (executive != null)
                {
                    executive.RaiseProgressChangedEvent(threshold, oldValue);
                }
            }
        }

        /// <summary>
        /// Sets the progress in percent.
        /// </summary>
        /// <param name="percentage">The percentage.</param>
        public void SetProgress(double percentage)
        {
            SetProgress(percentage, ProgressStep, ProgressMessage);
        }

        /// <summary>
        /// Sets the progress message.
        /// </summary>
        /// <param name="message">The message.</param>
        public void SetProgressMessage(string message)
        {
            ProgressMessage = message;
        }

        #endregion

        #region Reset

        /// <summary>
        /// Sets a job control in the state before starting the job.
        /// </summary>
        public void Reset()
        {
            InternalReset();
        }

        #endregion

        #region Internal: Execute

        /// <summary>
        /// Executes the job <see paramref="async"/>.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="pauseToken">The pause token.</param>
        /// <param name="async">if set to <c>true</c> asynchronously.</param>
        /// <returns></returns>
        private Task Execute(CancellationToken cancellationToken, PauseToken pauseToken, bool async)
        {
            if (IsRunning) return null;
            IsRunning = true;

            CancellationToken = cancellationToken;
            PauseToken = pauseToken;

            RunsAsync = async;

            LastError = null;

            UseLocalStatus = true;
            LocalJobStatus = JobStatus.Running;

            StartTimer();

            var executive = WorkerJob as IWorkerJobExecutive;
            if (executive == null)
            {
                throw new ArgumentException("To use Execute, the user of this class must be derived from IWorkerJobExecutive");
            }

            executive.PreExecute();

            if (async)
            {
                var task = new Task(InternalExecute, SynchronizationContext.Current);

                task.Start();

                return task;
            }

            // Run the job in the calling thread
            InternalExecute(null);

            return null;
        }

        /// <summary>
        /// Executes the job.
        /// </summary>
        /// <param name="state">The state.</param>
        private void InternalExecute(object state)
        {
            SetStartedHandle();

            var executive = WorkerJob as IWorkerJobExecutive;

            if (executive != null)
            {
                try
                {
                    executive.Execute();
                    IsProgressIndeterminate = false;

                    StopTimer();

                    SetCompleteHandle();

                    var synchronizationContext = state as SynchronizationContext;
                    executive.PostExecute(synchronizationContext);
                }
                catch (Exception ex)
                {
                    StopTimer();

                    LastError = ex;

                    SetProgress(100, 0, "Cancelled");

                    SetCompleteHandle();
                }
            }

            IsRunning = false;
            LocalJobStatus = JobStatus.Completed;
        }

        #endregion
    }

    #endregion
}
