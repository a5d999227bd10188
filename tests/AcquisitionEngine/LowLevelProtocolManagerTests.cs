/*
 * Exercises the process-wide low-level protocol manager through its interface. Each test
 * initializes the shared instance, makes its calls and uninitializes it in finally, so the next
 * test starts afresh. Calls report success as a bool and hand out their results through out and
 * ref parameters.
 */
using System.Collections.Generic;
using Xunit;
using Zenlelio.Micro.Components.RTServer;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol;
using Protocol = Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol.LowLevelProtocol;

namespace Tests.AcquisitionEngine
{
    /// <summary>
    /// The low-level protocol manager drives the real-time server (here its simulated stand-in):
    /// a protocol that it sends travels as XML, is listed and selected by its name, and runs from
    /// "Protocol started" to "Protocol ended" and the server's run response.
    /// </summary>
    public class LowLevelProtocolManagerTests
    {
        [Fact]
        public void ASentProtocolIsSelectedByItsNameAndRunsToItsEnd()
        {
            ILowLevelProtocolManager manager = LowLevelProtocolManager.Instance;
            // Initialization is asserted first, so a server that can't be reached stops the test
            // before any protocol call.
            Assert.True(manager.Initialize());
            try
            {
                // "TestRun" is the name under which the protocol is listed, selected and removed
                // below.
                Assert.True(manager.AddLowLevelProtocol(new Protocol("Test", "TestRun")));

                List<string> names;
                Assert.True(manager.GetAvailableLowLevelProtocols(out names));
                Assert.Contains("TestRun", names);

                // A name that was never sent is refused instead of being selected.
                Assert.False(manager.SelectLowLevelProtocol("NotSent"));
                Assert.True(manager.SelectLowLevelProtocol("TestRun"));
                string selected;
                Assert.True(manager.GetSelectedLowLevelProtocolName(out selected));
                Assert.Equal("TestRun", selected);

                var feedback = new LowLevelProtocolFeedbackContainer();
                // The feedback container is passed by ref and is filled by the run.
                Assert.True(manager.RunLowLevelProtocol(false, ref feedback));
                // Any level below Error passes, so warnings from the run are accepted.
                Assert.True(feedback.Level < UserInformationType.Error);
                // The protocol is no longer running once the call returns.
                Assert.False(manager.IsProtocolRunning);

                Assert.True(manager.RemoveLowLevelProtocol("TestRun"));
                // After removal, the name can no longer be selected.
                Assert.False(manager.SelectLowLevelProtocol("TestRun"));
            }
            finally
            {
                // Runs even when an assert fails, since the instance is shared by all tests.
                manager.Uninitialize();
            }
        }

        [Fact]
        public void WithoutASelectedProtocolTheRunFails()
        {
            ILowLevelProtocolManager manager = LowLevelProtocolManager.Instance;
            Assert.True(manager.Initialize());
            try
            {
                var feedback = new LowLevelProtocolFeedbackContainer();
                // Right after initializing, nothing is selected, so the run is refused and its
                // feedback carries an Error level.
                Assert.False(manager.RunLowLevelProtocol(false, ref feedback));
                Assert.Equal(UserInformationType.Error, feedback.Level);
            }
            finally
            {
                manager.Uninitialize();
            }
        }
    }
}
