/*
 * Repeatedly runs each hardware component's background work under the hardware manager's lock,
 * then puts itself back on its queue so the work recurs.
 */
using System.Threading;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Hardware
{
  internal class BackgroundTask : ServiceQueueWorkerTask
  {
    public override bool PerformCore()
    {
      var lockTaken = false;
      var lockObject = HardwareManager.Instance.Lock;
      try
      {
        Monitor.Enter(lockObject, ref lockTaken);

        HardwareManager.Instance.HardwareComponents.ForEach(component => component.PerformBackground());
      }
      finally
      {
        if (lockTaken)
          Monitor.Exit(lockObject);
      }

      Queue.Add(this);
      return true;
    }
  }
}
