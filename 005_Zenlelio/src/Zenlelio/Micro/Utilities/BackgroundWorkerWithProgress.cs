/*
 * Runs background work while a ProgressJob named after ProgressJobName is registered with
 * ApplicationJobManager for the duration of the work. DoWork event handlers run first, then the
 * doWork delegate; completeWork runs after any RunWorkerCompleted handlers.
 */
using System;
using System.ComponentModel;

namespace Zenlelio.Micro.Utilities
{
  public class BackgroundWorkerWithProgress : BackgroundWorker
  {
    public BackgroundWorkerWithProgress() : base()
    {
      WorkerReportsProgress = true;
      WorkerSupportsCancellation = true;
    }

    /// <summary>
    /// Chains to the default constructor, then replaces its cancellation setting with
    /// supportCancellation; any of the three delegates may be null and is then skipped.
    /// </summary>
    public BackgroundWorkerWithProgress( string progressJobName, bool supportCancellation, Action<DoWorkEventArgs, BackgroundWorker> doWork,
      Action<RunWorkerCompletedEventArgs> completeWork, Action<Exception> exceptionHandler) : this()
    {
      this.progressJobName = progressJobName;

      this.doWork = doWork;
      this.completeWork = completeWork;
      this.exceptionHandler = exceptionHandler;

      WorkerReportsProgress = true;
      WorkerSupportsCancellation = supportCancellation;
    }

    public string ProgressJobName
    {
      get { return progressJobName; }
      set { progressJobName = value; }
    }

    protected override void OnDoWork(DoWorkEventArgs e)
    {
      try
      {
        progressJob = ProgressJob.Create(this);
        progressJob.Name = progressJobName;
        progressJob.Message = progressJobName;

        ApplicationJobManager.Instance.Add( progressJob);

        base.OnDoWork(e);

        if ( doWork != null)
          doWork.Invoke( e, this);
      }
      catch( Exception exception)
      {
        if ( exceptionHandler != null)
          exceptionHandler.Invoke( exception);
        // Rethrown after the handler runs, so BackgroundWorker still reports the exception through
        // RunWorkerCompletedEventArgs.Error.
        throw;
      }
      finally
      {
        ApplicationJobManager.Instance.Remove( progressJob);
      }
    }

    protected override void OnRunWorkerCompleted(RunWorkerCompletedEventArgs e)
    {
      base.OnRunWorkerCompleted(e);

      if ( completeWork != null)
        completeWork.Invoke( e);

      // The job is removed again after completion and the reference is cleared, so each run
      // creates a fresh one.
      ApplicationJobManager.Instance.Remove( progressJob);
      progressJob = null;
    }

    private readonly Action<DoWorkEventArgs, BackgroundWorker> doWork;
    private readonly Action<RunWorkerCompletedEventArgs> completeWork;
    private readonly Action<Exception> exceptionHandler;
    private ProgressJob progressJob;
    private string progressJobName = "BackgroundWorker";
  }
}
