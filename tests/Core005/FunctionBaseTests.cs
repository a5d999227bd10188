/*
 * Defines a minimal function whose core and prologue each test can steer, then checks three
 * behaviours. Cancelling a connected function while the core runs leaves an
 * OperationCanceledException as LastError. A prologue failure on an asynchronous run skips the
 * core and keeps its exception. An execute site's CanPause and CanResume follow its pause token.
 */
using System;
using Xunit;
using Zenlelio.Micro;

namespace Tests.Core005
{
    /// <summary>
    /// Cancellation and prologue failures decide whether a function's core runs and what error it reports.
    /// </summary>
    public class FunctionBaseTests
    {
        /// <summary>
        /// Core lets a test inject work into ExecuteCore, Ran records whether the core was reached,
        /// and FailPrologue makes PreExecuteOverride throw.
        /// </summary>
        private class Work : FunctionBase
        {
            public Action Core = () => { };
            public bool FailPrologue;
            public bool Ran;

            protected override void PreExecuteOverride()
            {
                if (this.FailPrologue)
                    throw new InvalidOperationException("prologue");
            }

            protected override void ExecuteCore()
            {
                this.Ran = true;
                this.Core();
            }
        }

        [Fact]
        public void CancelOfTheConnectedFunctionDuringTheCoreIsReported()
        {
            var other = new Work();
            var function = new Work { Core = () => other.Cancel() };
            function.ConnectExecuteSiteTo(other);

            function.Execute();

            Assert.IsType<OperationCanceledException>(function.LastError);
        }

        [Fact]
        public void CoreIsSkippedWhenThePrologueOnTheWorkerFails()
        {
            var function = new Work { FailPrologue = true };

            Assert.True(function.ExecuteAsync(true));
            // Waits up to ten seconds on the completion handle, so the asserts run only after the
            // worker has finished.
            Assert.True(((IGetJobHandles)function).GetIsCompleteHandle().WaitOne(10000));

            Assert.False(function.Ran);
            Assert.IsType<InvalidOperationException>(function.LastError);
        }

        [Fact]
        public void ExecuteSiteCanPauseWhileRunningAndResumeWhilePaused()
        {
            var pause = new PauseTokenSource();
            var site = new FunctionExecuteSite(System.Threading.CancellationToken.None, pause.Token);
            Assert.True(site.CanPause && !site.CanResume);

            pause.Pause();

            Assert.True(site.CanResume && !site.CanPause);
        }
    }
}
