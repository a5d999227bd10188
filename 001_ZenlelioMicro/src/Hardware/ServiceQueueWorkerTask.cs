/*
 * Runs the task's PerformCore and catches any exception, logging it through the ServiceManager
 * instance and returning false, so failures never escape Perform.
 */
using System;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Hardware
{
    public abstract class ServiceQueueWorkerTask : QueueWorkerTask
    {
        public override bool Perform()
        {
            try
            {
                return PerformCore();
            }
            catch (Exception ex)
            {
                ServiceManager.Instance.LogException(ex, null);
                return false;
            }
        }
    }
}
