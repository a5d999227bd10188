/*
 * Runs a two-block experiment in an application domain of its own and checks both what the service
 * reports and what it writes to disk. The test creates a TwoBlockRun in the new domain. Its Run
 * call initializes the service, builds and sends the experiment, and gathers the ExperimentState
 * responses until a Finalized one arrives. The lists and the announced id that Run fills are then
 * read back through the proxy. Afterwards the written image is opened to read each subblock's
 * channel start. The domain is unloaded and the image file deleted in finally, however the run
 * ends.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using CyriTix;
using CyriTix.Codecs;
using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Hardware;
using Zenlelio.Micro.LM;
using Zenlelio.Micro.Service;

namespace Tests.Service
{
    /// <summary>
    /// A two-block experiment sent as the tray's "Start Experiment ..." sends it: its states reach the
    /// tray's record (kept under the command's ExperimentId, looked up by the state's SenderId), and
    /// each block's image carries that block's channel index. In an application domain of its own,
    /// as ExperimentRunTests.
    /// </summary>
    public class MultiBlockExperimentTests
    {
        [Fact]
        public void ATwoBlockExperimentReportsToItsSenderAndWritesEachBlockAtItsOwnChannel()
        {
            // A fresh GUID in the name keeps repeated or parallel runs from writing to the same
            // file in the temp directory.
            string imageName = Path.Combine(Path.GetTempPath(), "MultiBlockExperimentTests-" + Guid.NewGuid().ToString("N") + ".czi");
            // With ApplicationBase set to this domain's base directory, the new domain loads the
            // test and library assemblies from the same folder.
            AppDomain domain = AppDomain.CreateDomain("MultiBlockExperimentTests", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
            try
            {
                // Because TwoBlockRun derives from MarshalByRefObject, this returns a proxy: Run
                // executes inside the other domain, and its properties are read across the
                // boundary.
                var run = (TwoBlockRun)domain.CreateInstanceAndUnwrap(typeof(TwoBlockRun).Assembly.FullName, typeof(TwoBlockRun).FullName);
                string[] states = run.Run(imageName);

                // Run stops collecting once a Finalized state arrives, so that state comes last
                // only when finalization was reached; a timeout leaves some other state last.
                Assert.StartsWith("Finalized", states[states.Length - 1]);
                // Each state response must carry the id seen in the Start command's
                // ExperimentChanged event. The request is sent under that same id below.
                Assert.All(run.StateSenderIds, id => Assert.Equal(run.AnnouncedExperimentId, id));
                // BlockIndexCurrent values as reported; finding 2 among them shows the run got
                // past the first block.
                Assert.Contains(2, run.StateBlocks);

                // The file is opened only after the domain's service has been uninitialized inside
                // Run.
                var file = new ZisRawFileSet();
                file.Open(imageName);
                var channels = new List<int>();
                foreach (var handle in file.GetSubBlockHandles())
                {
                    var block = new ImageSubBlock();
                    file.InitializeSubBlock(handle, block);
                    channels.Add(block.Bounds.StartC);
                }

                file.Close();
                // Exactly two subblocks are expected. Each block has a single channel, so each
                // one's StartC is 0: its index within its own block.
                Assert.Equal(new[] { 0, 0 }, channels);
            }
            finally
            {
                // Unloading discards the service singletons initialized inside the domain, so they
                // never reach other tests.
                AppDomain.Unload(domain);
                File.Delete(imageName);
            }
        }

        /// <summary>
        /// Lives in the second application domain; the test reads its results only through the
        /// proxy.
        /// </summary>
        public sealed class TwoBlockRun : MarshalByRefObject
        {
            /// <summary>
            /// Stays null until an ExperimentChanged event with a Start command arrives.
            /// </summary>
            public string AnnouncedExperimentId { get; private set; }

            public List<string> StateSenderIds { get; } = new List<string>();

            public List<int> StateBlocks { get; } = new List<int>();

            public string[] Run(string imageName)
            {
                var states = new List<string>();
                // A blocking queue lets Run wait, with a timeout, for responses that the service
                // raises through its event.
                var responses = new BlockingCollection<ServiceResponse>();
                ZenServiceApplication.Instance.Initialize(typeof(ServiceManager).Assembly, "ZEN", () => { });
                ServiceManager.Instance.ServiceResponseAvailable += (s, e) => responses.Add(e.Response);
                // The tray keeps its record of a started experiment under this id.
                ServiceManager.Instance.ExperimentChanged += (s, e) =>
                {
                    // Only a Start command sets the id, so later commands such as a stop do not
                    // overwrite it.
                    if (e.ExperimentRequest.Command.CommandMode == ExperimentCommand.CommandModeType.Start)
                    {
                        AnnouncedExperimentId = e.ExperimentRequest.Command.ExperimentId;
                    }
                };
                try
                {
                    // Shares the queue with the wait below, so responses consumed while waiting
                    // for the stand are not seen again.
                    ExperimentRunTests.InitializeServiceAndWaitForTheStand(responses);

                    var experiment = new HardwareExperiment { ImageName = imageName };
                    // Both passes add the same block: one activated transmitted-light channel on
                    // "TestCam" at exposure 10. Each pass appends i, so BlockExecutionOrder ends
                    // as [1, 2].
                    for (int i = 1; i <= 2; i++)
                    {
                        var contrast = new ChannelContrastObject("TL", "TL", IlluminationType.Transmitted, ContrastManagerContrastMethods.TransmittedLightBrightfield, ContrastTypes.Unknown);
                        var channel = new ChannelSetup { IsActivated = true, IsSelected = true, Name = "TL", SelectedChannelContrastObject = contrast, DataGrabberSetup = new CameraFrameSetup { SelectedImagingDevice = new ComponentId("TestCam"), ExposureTime = 10 } };
                        var track = new TrackSetup { IsActivated = true, IsSelected = true };
                        track.Channels.Add(channel);
                        var tracks = new MultiTrackSetup();
                        tracks.Tracks.Add(track);
                        var block = new AcquisitionBlock();
                        block.HelperSetups.Add(new FocusSetup());
                        block.HelperSetups.Add(new BleachingSetup());
                        block.SubDimensionSetups.Add(tracks);
                        experiment.ExperimentBlocks.Add(block);
                        experiment.BlockExecutionOrder.Add(i);
                    }

                    // As SystemTrayHelper.StartExperiment_Click sends it.
                    var command = new ExperimentCommand(ExperimentManager.ControllerId, experiment);
                    // The command's ExperimentId is the request's sender, so state responses
                    // should come back with that SenderId. CloneViaXml sends a copy that has been
                    // through XML serialization.
                    ServiceManager.Instance.TakeServiceRequest(new ServiceRequest(command.ExperimentId, "ExecuteExperiment", command).CloneViaXml());

                    // The loop ends on the first Finalized state, after three minutes in all, or
                    // after 30 seconds without any response.
                    DateTime runEnd = DateTime.UtcNow.AddMinutes(3);
                    while (!states.Exists(state => state.StartsWith("Finalized")) && DateTime.UtcNow < runEnd && responses.TryTake(out ServiceResponse response, 30000))
                    {
                        // Responses with any other id are taken off the queue and ignored.
                        if (response.Id == "ExperimentState")
                        {
                            var data = response.GetPayload<ExperimentStateData>();
                            states.Add(data.ExperimentState.ToString());
                            StateSenderIds.Add(response.SenderId);
                            StateBlocks.Add(data.BlockIndexCurrent);
                        }
                    }
                }
                finally
                {
                    // Uninitialize runs in finally, so a failed run still shuts the service down
                    // before the domain is unloaded.
                    ServiceManager.Instance.Uninitialize();
                }

                return states.ToArray();
            }
        }
    }
}
