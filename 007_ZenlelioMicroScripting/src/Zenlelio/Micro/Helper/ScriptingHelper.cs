/*
 * Blocks a script until a device signals completion by polling a manual reset event every 10 ms,
 * calling the dispatcher helper between polls. It gives up on timeout, on the shared Cancel flag,
 * or when the optional predicate turns true, and returns false on timeout or failure.
 */
using System;
using System.Threading;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Helper
{
  internal static class ScriptingHelper
  {
    /// <summary>
    /// Shared by every wait and read on each poll. Once true, each later call returns false at
    /// once, and nothing in this class sets it back.
    /// </summary>
    public static volatile bool Cancel;
    private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(ScriptingHelper));
    /// <summary>
    /// Used when the caller passes no event. Nothing here sets it, so such a wait ends only by
    /// timeout, Cancel or the predicate.
    /// </summary>
    private static ManualResetEvent forEver = new ManualResetEvent(false);

    /// <summary>
    ///   Waits the amount of time until the given manual reset event is triggered.
    /// </summary>
    /// <param name="timeoutSeconds"> The time to wait in seconds; values of zero or less wait 60 seconds. </param>
    /// <param name="finished"> The manual reset event. </param>
    /// <param name="predicate">Aborts the wait operation before the manual reset event exceeds time out when the function goes to true.</param>
    /// <returns> Returns true when the operation successfully finished before time out. </returns>
    private static bool WaitOnFinished(int timeoutSeconds, ManualResetEvent finished, Func<bool> predicate = null)
    {
      Zenlelio.Micro.Utilities.DispatcherHelper.SafeDoEvents();

      if (Cancel)
      {
        // Tell console that the operation has been cancelled.
        log.Warn("Futile try to move a device after canceling");
        return false;
      }

      //Prevent an null-reference exception in Constructor or whenever needed via calling manual reset event for 'forever'.
      if (finished == null)
        finished = forEver;

      int timeOut;
      // Example: 0 or -5 gives 60000 ms, and 5 gives 5000 ms.
      if (timeoutSeconds <= 0)
      {
        timeOut = 60 * 1000;
      }
      else
      {
        timeOut = timeoutSeconds * 1000;
      }
      var start = DateTime.UtcNow;
      TimeSpan ellapsed = new TimeSpan();
      try
      {
        while (finished != null && !finished.WaitOne(10))
        {
          ellapsed = DateTime.UtcNow - start;
          if (ellapsed.TotalMilliseconds >= timeOut)
            break;

          Zenlelio.Micro.Utilities.DispatcherHelper.SafeDoEvents();

          if (Cancel)
          {
            log.Info("Device movement canceled");
            return false;
          }

          if (predicate != null && predicate())
          {
            break;
          }
        }
      }
      catch (Exception)
      {
        // With the limit at -1, any elapsed time, even zero, exceeds it, so an exception always
        // yields false.
        timeOut = -1;
      }
      finally
      {
        finished = null;
      }
      if (ellapsed.TotalMilliseconds > timeOut)
      {
        log.Error("Timeout: A device didn't reach its destination in time");
        return false;
      }
      return true;
    }
  }
}
