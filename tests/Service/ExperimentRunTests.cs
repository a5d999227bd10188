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
    /// The tray's "Start Experiment ...": the service, initialised as the program does, runs the
    /// experiment through its experiment controller against the microscope stand-in and writes the
    /// acquired image. It runs in an application domain of its own: the plug-in registry and the
    /// service are set up once a process, and other tests set them up without the program's folders.
    /// </summary>
    public class ExperimentRunTests
    {
        [Fact]
        public void AStartedExperimentRunsToItsEndAndWritesTheAcquiredImage()
        {
            string imageName = Path.Combine(Path.GetTempPath(), "ExperimentRunTests-" + Guid.NewGuid().ToString("N") + ".czi");
            AppDomain domain = AppDomain.CreateDomain("ExperimentRunTests", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
            try
            {
                var run = (ServiceRun)domain.CreateInstanceAndUnwrap(typeof(ServiceRun).Assembly.FullName, typeof(ServiceRun).FullName);
                string[] states = run.RunExperiment(imageName, 0, false);

                Assert.Equal("Started", states[0]);
                Assert.Equal("Finalized", states[states.Length - 1]);
                // The tray adds its experiment rows (Stop, Pause, Resume, Jump to) on a Start change.
                Assert.True(run.StartAnnounced);
                // The stand's ready state reports the versions of the loaded sub-hardware managers.
                Assert.Contains("Microscope stand-in", run.HardwareVersion);

                var file = new ZisRawFileSet();
                file.Open(imageName);
                var block = new ImageSubBlock();
                file.InitializeSubBlock(Assert.Single(file.GetSubBlockHandles()), block);
                file.Close();
                Assert.Equal(run.FrameSize[0], block.Bounds.SizeX);
                Assert.Equal(run.FrameSize[1], block.Bounds.SizeY);
            }
            finally
            {
                AppDomain.Unload(domain);
                File.Delete(imageName);
            }
        }

        /// <summary>
        /// The tray's "Pause Experiment", "Resume Experiment" and "Stop Experiment" reach a running
        /// time series: it reports Paused, Resumed, and ends before its last time point.
        /// </summary>
        [Fact]
        public void ARunningTimeSeriesPausesResumesAndStopsEarly()
        {
            string imageName = Path.Combine(Path.GetTempPath(), "ExperimentRunTests-" + Guid.NewGuid().ToString("N") + ".czi");
            AppDomain domain = AppDomain.CreateDomain("ExperimentRunTests", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
            try
            {
                var run = (ServiceRun)domain.CreateInstanceAndUnwrap(typeof(ServiceRun).Assembly.FullName, typeof(ServiceRun).FullName);
                string[] states = run.RunExperiment(imageName, 30, true);

                Assert.Contains("Paused", states);
                Assert.Contains("Resumed", states);
                Assert.True(Array.IndexOf(states, "Paused") < Array.IndexOf(states, "Resumed"));
                Assert.StartsWith("Finalized", states[states.Length - 1]);

                var file = new ZisRawFileSet();
                file.Open(imageName);
                int images = new List<object>(file.GetSubBlockHandles()).Count;
                file.Close();
                Assert.InRange(images, 1, 29);
            }
            finally
            {
                AppDomain.Unload(domain);
                File.Delete(imageName);
            }
        }

        /// <summary>
        /// The service side of a run, in its own application domain: Program.Main's initialisation,
        /// the tray's "Initialize Service ..." and "Start Experiment ..." requests; the experiment
        /// states it reports until the run is finalized.
        /// </summary>
        /// <summary>
        /// Sends Initialize Service as the tray does and waits for the stand (the microscope stand-in) to report;
        /// responses that keep coming without it end the wait after a minute. Returns the stand's state (null without one).
        /// </summary>
        internal static ServiceRequestState InitializeServiceAndWaitForTheStand(BlockingCollection<ServiceResponse> responses)
        {
            var initData = new InitializeServiceData { LanguageId = "en-US", SubHardwareManagers = string.Empty };
            ServiceManager.Instance.TakeServiceRequest(new ServiceRequest("ZENService", "InitializeService", initData));
            ServiceResponse response;
            DateTime waitEnd = DateTime.UtcNow.AddMinutes(1);
            while (DateTime.UtcNow < waitEnd && responses.TryTake(out response, 30000))
            {
                if (response.Id == "ServiceRequestState" && response.GetPayload<ServiceRequestState>().ComponentId == "Microscope")
                {
                    return response.GetPayload<ServiceRequestState>();
                }
            }

            return null;
        }

        public sealed class ServiceRun : MarshalByRefObject
        {
            /// <summary>The width and height of the test camera's frame, as set when the run ended.</summary>
            public int[] FrameSize { get; private set; }

            public bool StartAnnounced { get; private set; }

            /// <summary>The hardware version that the stand's ready state reported.</summary>
            public string HardwareVersion { get; private set; }

            /// <summary>
            /// Runs one block with one channel on the test camera; with timePoints above 0 inside a
            /// time series of that many points 200 ms apart, which the tray's Pause, Resume and Stop
            /// interrupt when interrupt is set (each sent as the tray sends it, on the state before).
            /// </summary>
            public string[] RunExperiment(string imageName, int timePoints, bool interrupt)
            {
                var states = new List<string>();
                var responses = new BlockingCollection<ServiceResponse>();
                ZenServiceApplication.Instance.Initialize(typeof(ServiceManager).Assembly, "ZEN", () => { });
                ServiceManager.Instance.ServiceResponseAvailable += (s, e) => responses.Add(e.Response);
                ServiceManager.Instance.ExperimentChanged += (s, e) => StartAnnounced |= e.ExperimentRequest.Command.CommandMode == ExperimentCommand.CommandModeType.Start;
                try
                {
                    HardwareVersion = InitializeServiceAndWaitForTheStand(responses)?.Information?.HardwareVersion;

                    // One block, one track, one channel: a single image from the test camera.
                    var contrast = new ChannelContrastObject("TL", "TL", IlluminationType.Transmitted, ContrastManagerContrastMethods.TransmittedLightBrightfield, ContrastTypes.Unknown);
                    var channel = new ChannelSetup { IsActivated = true, IsSelected = true, Name = "TL", SelectedChannelContrastObject = contrast, DataGrabberSetup = new CameraFrameSetup { SelectedImagingDevice = new ComponentId("TestCam"), ExposureTime = 10 } };
                    var track = new TrackSetup { IsActivated = true, IsSelected = true };
                    track.Channels.Add(channel);
                    var tracks = new MultiTrackSetup();
                    tracks.Tracks.Add(track);
                    var block = new AcquisitionBlock();
                    block.HelperSetups.Add(new FocusSetup());
                    block.HelperSetups.Add(new BleachingSetup());
                    if (timePoints > 0)
                    {
                        var timeSeries = new TimeSeriesSetup { IsActivated = true, Duration = timePoints, DurationUnit = TimeUnitExtended.Cycles, Interval = 200, IntervalUnit = TimeUnit.ms };
                        timeSeries.SubDimensionSetups.Add(tracks);
                        block.SubDimensionSetups.Add(timeSeries);
                    }
                    else
                    {
                        block.SubDimensionSetups.Add(tracks);
                    }

                    var experiment = new HardwareExperiment { ImageName = imageName };
                    experiment.ExperimentBlocks.Add(block);
                    experiment.BlockExecutionOrder.Add(1);
                    var command = new ExperimentCommand(ExperimentManager.ControllerId, experiment);
                    ServiceManager.Instance.TakeServiceRequest(new ServiceRequest(string.Empty, "ExecuteExperiment", command).CloneViaXml());

                    DateTime runEnd = DateTime.UtcNow.AddMinutes(3);
                    while (!states.Exists(state => state.StartsWith("Finalized")) && DateTime.UtcNow < runEnd && responses.TryTake(out ServiceResponse response, 30000))
                    {
                        if (response.Id == "ExperimentState")
                        {
                            string state = response.GetPayload<ExperimentStateData>().ExperimentState.ToString();
                            states.Add(state);
                            if (interrupt)
                            {
                                Interrupt(states, state);
                            }
                        }
                    }

                    var camera = (Zenlelio.Micro.Cameras.Camera)((ICameraComponent)HardwareManager.Instance.HardwareComponentById("TestCam")).Camera;
                    var frame = camera.GetParameters().Frame;
                    FrameSize = new[] { (int)frame.Width, (int)frame.Height };
                }
                finally
                {
                    ServiceManager.Instance.Uninitialize();
                }

                return states.ToArray();
            }

            private readonly List<ExperimentCommand.InterruptionModeType> sent = new List<ExperimentCommand.InterruptionModeType>();

            private void Interrupt(List<string> states, string state)
            {
                ExperimentCommand.InterruptionModeType? mode = null;
                if (state == "Progression" && sent.Count == 0)
                {
                    mode = ExperimentCommand.InterruptionModeType.Pause;
                }
                else if (state == "Paused" && sent.Count == 1)
                {
                    mode = ExperimentCommand.InterruptionModeType.Resume;
                }
                else if (state == "Resumed" && sent.Count == 2)
                {
                    System.Threading.Thread.Sleep(500);
                    mode = ExperimentCommand.InterruptionModeType.Stop;
                }

                if (mode != null)
                {
                    sent.Add(mode.Value);
                    var command = new ExperimentCommand(string.Empty, string.Empty, mode.Value);
                    ServiceManager.Instance.TakeServiceRequest(new ServiceRequest("ExecuteExperiment", command));
                }
            }
        }
    }
}
