/*
 * Runs one live preview at a time from the GUI thread. Each request cancels the previous one and
 * prepares a preview function on a pool thread, reusing the last one when possible. Back on the
 * GUI thread it swaps that function in and queues its execution after any earlier preview task.
 * Every request gets a fresh CancellationTokenSource, and previewFunction and previewTask change
 * only on the GUI thread, so Cancel and ClearCaches must be called there too.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Zenlelio.Micro.Diagnostics;
using CyriTix;
using CyriTix.ViewModels;
using Zenlelio.Micro.Processing.Reflection;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.ViewModels
{
  using WaitFunc = Func<bool>;

  /// <summary>
  /// Manages an optional preview task and facilitates canceling and
  /// re-launching the preview task. Only usable from the GUI thread.
  /// </summary>
  internal sealed class PreviewTaskManager : DispatcherObject
  {
    static readonly ILog2 logger = Log4NetWrapper.GetLogger(typeof(PreviewTaskManager));

    /// <summary>
    /// Milliseconds that TryToRecycleFunction waits for a running old function to stop before
    /// giving up, so that a new one is cloned instead.
    /// </summary>
    const int FunctionRecyclingTimeout = 5000;

    /// <summary>
    /// Belongs to the current request only; CalculatePreviewAsync replaces it on every call and
    /// Cancel sets it to null.
    /// </summary>
    CancellationTokenSource cancellation;
    /// <summary>
    /// Last function handed to a preview; it is the candidate for reuse and the source of outputs
    /// copied into the next one.
    /// </summary>
    FunctionBase previewFunction;
    /// <summary>
    /// Tail of the chain of preview executions; each new preview is appended to it, so executions
    /// never overlap.
    /// </summary>
    Task previewTask;

    public void CalculatePreviewAsync(FunctionBase activeFunction,
                                      SubsetBounds roiBounds,
                                      Image2dViewModel targetImage2dView,
                                      bool hasLivePrimaryInputImage)
    {
      // Cancels the previous request before its token source is replaced, so that request's
      // pending continuation and delayed execution see the cancellation.
      Cancel();

      cancellation = new CancellationTokenSource();
      var token = cancellation.Token;

      // With a live primary input no reuse is attempted, so a fresh clone is made every time.
      var recycleFunction = hasLivePrimaryInputImage ? null : previewFunction;

      // Preparing the function can block for up to FunctionRecyclingTimeout, so it runs on a pool
      // thread and not on the GUI thread.
      Task<FunctionBase> genFuncTask = Task<FunctionBase>.Factory.StartNew(() => GetPreviewFunction(activeFunction, recycleFunction, token));
      AddErrorHandler(genFuncTask);
      // Runs on the captured synchronization context, which is the GUI thread that called this
      // method, so the fields can be updated without locks; OnlyOnRanToCompletion and the token
      // skip it when preparation faulted or the request was cancelled before it started.
      Task cont = genFuncTask.ContinueWith(t =>
      {
        // The token may be cancelled after the continuation was scheduled; the result may then be
        // null and must not replace previewFunction.
        if (token.IsCancellationRequested)
        {
          return;
        }

        var newGenFunc = t.Result;
        var oldGenFunc = previewFunction;
        CopyOutputs(oldGenFunc, newGenFunc);
        previewFunction = newGenFunc;

        var preview = Preview.Create(newGenFunc, roiBounds.Clone(), hasLivePrimaryInputImage, targetImage2dView, token);

        // AddErrorHandler must follow StartNewPreviewTask, because it attaches to the task that
        // this call has just stored in previewTask.
        StartNewPreviewTask(preview, token);
        AddErrorHandler(previewTask);
      },
                                                               token,
                                                               TaskContinuationOptions.OnlyOnRanToCompletion,
                                                               TaskScheduler.FromCurrentSynchronizationContext());
      AddErrorHandler(cont);
    }

    static void CopyOutputs(FunctionBase oldPreviewFunction, FunctionBase newPreviewFunction)
    {
      // Skips the copy when there is no previous function, when the function was recycled (the
      // same instance), or when the types differ, e.g. after switching to another function.
      if (oldPreviewFunction != null && !ReferenceEquals(oldPreviewFunction, newPreviewFunction)
          && newPreviewFunction.GetType() == oldPreviewFunction.GetType())
      {
        FunctionCopyHelper.CopyOutputs(oldPreviewFunction, newPreviewFunction);
      }
    }

    public bool HasActiveTask
    {
      // False when no preview was ever started, or when the last chained execution has finished,
      // faulted or been cancelled.
      get { return (previewTask != null) && (!previewTask.IsCompleted); }
    }

    public void Cancel()
    {
      // Throws when called from any thread other than the GUI thread that owns this object.
      VerifyAccess();
      if (cancellation != null)
      {
        cancellation.Cancel();
      }

      // After this, a second Cancel no longer touches a token source, but it still cancels the
      // function below.
      cancellation = null;

      var func = previewFunction;
      // necessary in order to prevent the recycling of a function that has not entered the
      // "running" state yet (which would screw up the PreviewRoi status of the preview image).
      if (func != null)
      {
        var task = previewTask;
        // now an issue: if the cancellation process has already started, do not create a cancellation-
        // issue of our own (and also potentially delay the UI thread in an unexpected fashion).
        if (task != null && !task.IsCompleted && !previewFunction.IsRunning)
        {
          // Waits, with no timeout, until the function has started running or the queued task has
          // finished, so func.Cancel below reaches a running function and not one that would start
          // afterwards.
          WaitFunc spinWaiter = () => func.IsRunning || task.IsCompleted;
          SpinWait.SpinUntil(spinWaiter);
        }
        func.Cancel();
      }
    }

    public void ClearCaches()
    {
      VerifyAccess();

      // Dropping the function forces the next preview to clone a new one instead of recycling.
      previewFunction = null;
      // A task that is still running is kept, so the next preview is chained after it instead of
      // overlapping it.
      if (previewTask != null && previewTask.IsCompleted)
      {
        previewTask = null;
      }
    }

    static void AddErrorHandler([NotNull] Task task)
    {
      // Logging in an OnlyOnFaulted continuation also reads Task.Exception, which marks the fault
      // as observed.
      task.ContinueWith(HandleErrors, TaskContinuationOptions.OnlyOnFaulted);
    }

    static void HandleErrors([NotNull] Task faultedTask)
    {
      logger.ErrorFormat("Error in Task {0}: {1}", faultedTask, faultedTask.Exception);
    }

    [CanBeNull]
    static FunctionBase GetPreviewFunction([NotNull] FunctionBase activeFunction,
                                           [CanBeNull] FunctionBase oldPreviewFunction,
                                           CancellationToken token)
    {
      // currently, only image processing functions are recyclable...
      var activeImageProcessingFunc = activeFunction as ImageProcessingFunction;
      // Example: an old preview of type A and an active image processing function of type A can be
      // recycled; a change of type or a function that is not an image processing function always
      // gets a fresh clone.
      var recyclable = activeImageProcessingFunc != null && oldPreviewFunction != null &&
                       activeFunction.GetType() == oldPreviewFunction.GetType();

      var recycledFunction = recyclable ? TryToRecycleFunction(oldPreviewFunction, token) : null;

      // Checked again after the possible blocking wait, so a cancelled request does no further
      // work and returns null.
      if (token.IsCancellationRequested)
      {
        return null;
      }
      if (recycledFunction != null)
      {
        // Copies the active function's parameters onto the reused instance so it computes with the
        // current settings.
        activeImageProcessingFunc.CloneParameters(((ImageProcessingFunction) recycledFunction), true, false);
        logger.DebugFormat("Recycling preview function " + recycledFunction);
      }
      else
      {
        recycledFunction = FunctionCopyHelper.CloneFunction(activeFunction, true, false);
        logger.DebugFormat("Created new preview function " + recycledFunction);
      }

      if (token.IsCancellationRequested)
      {
        return null;
      }

      // Metadata is copied for both recycled and newly cloned functions.
      FunctionCopyHelper.CopyMetadata(activeFunction.Metadata, recycledFunction.Metadata);

      return recycledFunction;
    }

    [CanBeNull]
    static FunctionBase TryToRecycleFunction([NotNull] FunctionBase oldPreviewFunction, CancellationToken token)
    {
      // An idle function can be reused at once, without any waiting.
      if (!oldPreviewFunction.IsRunning)
      {
        return oldPreviewFunction;
      }

      // cancel it
      oldPreviewFunction.Cancel();

      var handles = new [] {
                    token.WaitHandle,
                    ((IGetJobHandles) oldPreviewFunction).GetIsCompleteHandle()};
      // WaitAny reports the lowest signalled index, so if the request was cancelled and the old
      // function has also finished, index 0 wins and nothing is reused.
      int index = WaitHandle.WaitAny(handles, FunctionRecyclingTimeout);

      FunctionBase recycledFunction = null;
      switch (index)
      {
        case 0:
          break;
        case 1:
          recycledFunction = oldPreviewFunction;
          break;
        case WaitHandle.WaitTimeout: // 258
          logger.WarnFormat("Old preview function {0} could not be terminated within {1} milliseconds. Creating a new one...",
                                  oldPreviewFunction, FunctionRecyclingTimeout);
          break;
      }

      // Even when the old function finished, a cancellation that arrived during the wait yields
      // null.
      return token.IsCancellationRequested ? null : recycledFunction;
    }

    void StartNewPreviewTask(GeneralizedFunction preview, CancellationToken token)
    {
      // First preview, or ClearCaches has dropped a completed task: a new chain is started.
      if (previewTask == null)
      {
        previewTask = Task.Factory.StartNew(
            () => DelayedExecute(preview,
                                 token),
            token,
            TaskCreationOptions.None,
            TaskScheduler.Default);
      }
      else
      {
        // Runs after the previous execution however it ended; if the token is cancelled before
        // this continuation starts, DelayedExecute returns without executing.
        previewTask = previewTask.ContinueWith(
            oldTask => DelayedExecute(preview, token),
            CancellationToken.None,
            TaskContinuationOptions.None,
            TaskScheduler.Default);
      }
    }

    static void DelayedExecute(GeneralizedFunction preview, CancellationToken token)
    {
      // delay it a little, in order to avoid unnecessary re-calculations that may
      // occur when changing several values one after another (e.g. when moving a slider).
      WaitFunc waitFunc = () => token.IsCancellationRequested;
      // Waits up to 10 ms but returns at once on cancellation, so a request that is quickly
      // superseded never calls Execute.
      SpinWait.SpinUntil(waitFunc, 10);
      if (!token.IsCancellationRequested)
      {
        preview.Execute();
      }
    }
  }
}
