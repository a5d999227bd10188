/*
 * Adds two slow tasks to a queue that was initialized, paused and initialized again, waits for
 * both, and checks the highest number of tasks seen running at once.
 */
using System.Threading;
using Xunit;
using Zenlelio.Micro.Utilities;

namespace Tests.Core005
{
    /// <summary>
    /// A queue resumed through Initialize, as its pause documentation advises, still performs one
    /// task at a time.
    /// </summary>
    public class QueueWorkerTests
    {
        private sealed class SlowTask : QueueWorkerTask
        {
            /// <summary>
            /// Shared by all SlowTask instances: Running counts calls in progress, and MaxRunning
            /// keeps the highest count seen.
            /// </summary>
            internal static int Running, MaxRunning;
            internal static readonly CountdownEvent Done = new CountdownEvent(2);

            public override bool PerformCore()
            {
                int now = Interlocked.Increment(ref Running);
                if (now > MaxRunning) MaxRunning = now;
                // The 200 ms sleep outlasts the 50 ms gap between the two Adds, so two tasks
                // running together would push MaxRunning to 2.
                Thread.Sleep(200);
                Interlocked.Decrement(ref Running);
                Done.Signal();
                return true;
            }
        }

        [Fact]
        public void ResumedQueuePerformsOneTaskAtATime()
        {
            var worker = new QueueWorker();
            worker.Initialize();
            worker.IsPaused = true;
            worker.Initialize();

            worker.Add(new SlowTask());
            Thread.Sleep(50);
            worker.Add(new SlowTask());

            // The event is set only after both tasks have signalled, and the 5 second limit keeps
            // a stalled queue from hanging the test.
            Assert.True(SlowTask.Done.Wait(5000));
            worker.Uninitialize();
            Assert.Equal(1, SlowTask.MaxRunning);
        }
    }
}
