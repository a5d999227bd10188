/*
 * Bundles a cancellation source and a pause source so that one object can cancel, pause and resume
 * a job. It can also forward job notifications to a callback. Callers hand the job Token, a
 * JobControlToken wrapping this source. The job can check IsCancellationRequested, wait on
 * ResumeHandle while it is paused, and call Notify.
 */
using System;
using System.Threading;
namespace Zenlelio.Micro.Jobs
{
  public class JobControlTokenSource
  {
    /// <summary>
    /// Optional callback. It is null when the parameterless constructor is used, and then Notify
    /// does nothing.
    /// </summary>
    private readonly Action<object, int, object> notify;
    private readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
    private readonly PauseTokenSource pauseTokenSource = new PauseTokenSource();
    public JobControlTokenSource()
    {
    }
    public JobControlTokenSource(Action<object, int, object> notify)
    {
      this.notify = notify;
    }
    public void Cancel()
    {
      this.cancellationTokenSource.Cancel();
      // Releases a pending pause after cancelling, so a job blocked on ResumeHandle can wake and
      // observe the cancellation instead of staying paused.
      if (this.pauseTokenSource.IsPauseRequested)
        this.pauseTokenSource.Continue();
    }
    public void Pause()
    {
      this.pauseTokenSource.Pause();
    }
    public bool IsCancellationRequested
    {
      get
      {
        return this.cancellationTokenSource.IsCancellationRequested;
      }
    }
    public WaitHandle ResumeHandle
    {
      get
      {
        return this.pauseTokenSource.Token.WaitHandle;
      }
    }
    public bool IsPauseRequested
    {
      get
      {
        return this.pauseTokenSource.IsPauseRequested;
      }
    }
    /// <summary>
    /// Each read creates a new JobControlToken over this same source, so every token shares its
    /// cancel and pause state.
    /// </summary>
    public JobControlToken Token
    {
      get
      {
        return new JobControlToken(this);
      }
    }
    public CancellationTokenSource CancellationTokenSource
    {
      get
      {
        return this.cancellationTokenSource;
      }
    }
    public PauseTokenSource PauseTokenSource
    {
      get
      {
        return this.pauseTokenSource;
      }
    }
    public CancellationToken CancellationToken
    {
      get
      {
        return this.cancellationTokenSource.Token;
      }
    }
    public PauseToken PauseToken
    {
      get
      {
        return this.pauseTokenSource.Token;
      }
    }
    public void Resume()
    {
      this.pauseTokenSource.Continue();
    }
    internal void Notify(object sender, int code, object parameter)
    {
      if (this.notify == null)
        return;
      this.notify(sender, code, parameter);
    }
  }
}
