/*
 * Base for units of work that QueueWorker dequeues and runs; Perform wraps PerformCore so that an
 * exception is logged by its message and reported as false instead of propagating.
 */
using System;

using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Utilities
{
  public abstract class QueueWorkerTask
  {
    protected QueueWorkerTask()
    {
    }

    protected static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(QueueWorkerTask));

    #region Class methods

    public abstract bool PerformCore();

    /// <summary>
    /// Set by QueueWorker.Add and cleared by ClearQueue.
    /// </summary>
    public QueueWorker Queue { get; set; }

    public virtual bool Perform()
    {
      try
      {
        return PerformCore();
      }
      catch (Exception e)
      {
        Log.ErrorFormat( "QueueWorkerTask.Perform(), caught exception: {0}", e.Message);
        return false;
      }
    }

    #endregion
  }
}
