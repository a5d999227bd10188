/*
 * The states of a processing filter and of a processing graph. A filter goes from Stopped through
 * PrepareStart (Starting, or Pending for filters that keep their own state) and Start (Started) to
 * PrepareStop (Stopping) and Stop (Stopped). A graph is Ready after PrepareStart and Working after
 * Start. Stop is the name some filters read for Stopped.
 */
namespace Zenlelio.Micro.Acquisition.Processing
{
    public enum ProcessingFilterState
    {
        Stopped = 0,
        Pending,
        Starting,
        Ready,
        Started,
        Running,
        Working,
        Stopping,
        WasStartedAndNowStopped
    }
}
