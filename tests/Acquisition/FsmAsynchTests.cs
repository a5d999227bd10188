using System.Diagnostics;
using System.Threading;
using Xunit;
using Zenlelio.Micro.Acquisition;

namespace Tests.Acquisition
{
    /// <summary>
    /// The asynchronous state machine runs its transitions on one worker thread; a state that is
    /// entered again starts its child machines again.
    /// </summary>
    public class FsmAsynchTests
    {
        [Fact]
        public void StartingARunningMachineAgainKeepsItsWorkerAndItsTransitions()
        {
            var next = new FsmEvent("next");
            var fsm = new FsmAsynch<FsmData>(new FsmData("Restarted"));
            fsm.AddTransition(FsmSynch<FsmData>.StartState, next, null, "Next");
            try
            {
                fsm.Start(null);
                fsm.Start(null);
                fsm.Trigger(next, null);

                var watch = Stopwatch.StartNew();
                while (fsm.CurrentState != "Next" && watch.ElapsedMilliseconds < 5000)
                {
                    Thread.Sleep(10);
                }

                Assert.Equal("Next", fsm.CurrentState);
            }
            finally
            {
                fsm.Shutdown();
            }
        }
    }
}
