/*
 * Starts a background job as soon as it is constructed. doWork receives initWorkArg and the
 * underlying BackgroundWorker while a ProgressJob is registered, and postWork receives initWorkArg
 * and whether the run was cancelled. Exceptions from doWork are passed to exceptionHandler and not
 * rethrown, so completion still runs normally.
 */
using System;
using System.ComponentModel;

namespace Zenlelio.Micro.Utilities
{
  public class GeneralBackgroundWorker
  {
    public GeneralBackgroundWorker( string progressJobName, object initWorkArg, Action<object, object> doWork, Action<object, bool> postWork, Action exceptionHandler)
    {
      this.progressJobName = progressJobName;
      this.initWorkArg = initWorkArg;
      this.doWork = doWork;
      this.postWork = postWork;
      this.exceptionHandler = exceptionHandler;

      backgroundWorker = new BackgroundWorker();
      backgroundWorker.WorkerSupportsCancellation = true;
      backgroundWorker.WorkerReportsProgress = true;
      backgroundWorker.DoWork += OnDoWork;
      backgroundWorker.RunWorkerCompleted += OnRunWorkerCompleted;

      // calls DoWork
      backgroundWorker.RunWorkerAsync();
    }

    public bool IsBusy { get { return backgroundWorker != null && backgroundWorker.IsBusy; } }

    public void CancelBackgroundWork()
    {
      if (backgroundWorker != null)
        backgroundWorker.CancelAsync();
    }

    private void OnDoWork(object sender, DoWorkEventArgs e)
    {
      // sender is the BackgroundWorker created in the constructor, so the cast yields it.
      progressJob = ProgressJob.Create( sender as BackgroundWorker);
      progressJob.Name = progressJobName;
      ApplicationJobManager.Instance.Add( progressJob);

      try
      {
        if (doWork != null)
          doWork.Invoke(initWorkArg, sender);
        // Copies a pending CancelBackgroundWork request into e.Cancel so that postWork sees true;
        // when doWork throws, this step is skipped and postWork gets false.
        e.Cancel = backgroundWorker.CancellationPending;
      }
      catch ( Exception)
      {
        if ( exceptionHandler != null)
          exceptionHandler.Invoke();
      }
    }

    private void OnRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      // The job registered in OnDoWork is removed here on completion, not inside OnDoWork.
      ApplicationJobManager.Instance.Remove( progressJob);
      progressJob = null;

      if ( postWork != null)
        postWork.Invoke(initWorkArg, e.Cancelled);
    }

    private readonly BackgroundWorker backgroundWorker;
    private readonly string progressJobName;
    private readonly Action<object, object> doWork;
    private readonly Action<object, bool> postWork;
    private readonly Action exceptionHandler;
    private readonly object initWorkArg;
    private ProgressJob progressJob;
  }
}
