using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using CyriTix;
using CyriTix.Codecs;
using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Components.Mtb;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Hardware;
using Zenlelio.Micro.LM;
using Zenlelio.Micro.LM.AcquisitionEngine;
using Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol;
using Zenlelio.Micro.Service;

namespace Tests.Service
{
    /// <summary>
    /// Moves through the service as a client sends them (the hardware actions of actions.xml), and
    /// what the run's CZI says. Each runs in an application domain of its own,
    /// as in ExperimentRunTests.
    /// </summary>
    public class HardwareMoveTests
    {
        [Fact]
        public void AppliedPositionsAndAZStackRunMoveStageFocusAndObjective()
        {
            string imageName = Path.Combine(Path.GetTempPath(), "HardwareMoveTests-" + Guid.NewGuid().ToString("N") + ".czi");
            AppDomain domain = AppDomain.CreateDomain("HardwareMoveTests", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
            try
            {
                var service = (ServiceSide)domain.CreateInstanceAndUnwrap(typeof(ServiceSide).Assembly.FullName, typeof(ServiceSide).FullName);
                double[] reached = service.ApplyAndRunZStack(imageName);

                // ApplyParameterCollectionsSync: X, Y, Z and the objective's position.
                Assert.Equal(new[] { 1500.0, -250.0, 120.5, 3.0 }, reached.Take(4));
                // The stack's three slices, 2 µm apart around the focus, one after the other.
                Assert.Equal(new[] { 118.5, 120.5, 122.5 }, reached.Skip(4).Take(3));
            }
            finally
            {
                AppDomain.Unload(domain);
                File.Delete(imageName);
            }
        }

        [Fact]
        public void ARunsFileSaysWhatItHolds()
        {
            string imageName = Path.Combine(Path.GetTempPath(), "HardwareMoveTests-" + Guid.NewGuid().ToString("N") + ".czi");
            AppDomain domain = AppDomain.CreateDomain("HardwareMoveTests", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
            try
            {
                var service = (ServiceSide)domain.CreateInstanceAndUnwrap(typeof(ServiceSide).Assembly.FullName, typeof(ServiceSide).FullName);
                service.RunOneChannel(imageName);

                var file = new ZisRawFileSet();
                file.Open(imageName);
                XElement metadata = XElement.Parse(file.ReadMetadata());
                var block = new ImageSubBlock();
                file.InitializeSubBlock(file.GetSubBlockHandles()[0], block);
                file.Close();

                XElement image = metadata.Descendants("Information").Single().Element("Image");
                Assert.Equal("1", (string)image.Element("SizeC"));
                Assert.Equal(block.PixelType.ToString(), (string)image.Element("PixelType"));
                // The test camera's pixel distance over the magnification, in metres.
                double scalingX = (double)metadata.Descendants("Distance").First(d => (string)d.Attribute("Id") == "X").Element("Value");
                Assert.True(scalingX > 0);
            }
            finally
            {
                AppDomain.Unload(domain);
                File.Delete(imageName);
            }
        }

        /// <summary>
        /// Two channels (TestCam, TestCam_2) at three time points: the states sent after images
        /// (per image, for a block whose run mode asks for them) and the Finalized one count them.
        /// </summary>
        [Fact]
        public void ARunsStatesCountTheImagesAcquired()
        {
            string imageName = Path.Combine(Path.GetTempPath(), "HardwareMoveTests-" + Guid.NewGuid().ToString("N") + ".czi");
            AppDomain domain = AppDomain.CreateDomain("HardwareMoveTests", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
            try
            {
                var service = (ServiceSide)domain.CreateInstanceAndUnwrap(typeof(ServiceSide).Assembly.FullName, typeof(ServiceSide).FullName);
                string[] states = service.RunTwoChannelsThreeTimePoints(imageName);
                Assert.Contains(states, state => state.StartsWith("Progression:") && state != "Progression:0");
                Assert.Equal("Finalized:6", states[states.Length - 1]);
            }
            finally
            {
                AppDomain.Unload(domain);
                File.Delete(imageName);
            }
        }

        /// <summary>
        /// The protocol templates ship with the service: the changer's executer loads Changer.xml,
        /// builds a step's task list from it and refuses a position the changer doesn't have.
        /// </summary>
        [Fact]
        public void AChangersExecuterBuildsItsTasksFromItsTemplateAndChecksThePosition()
        {
            AppDomain domain = AppDomain.CreateDomain("HardwareMoveTests", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
            try
            {
                var service = (ServiceSide)domain.CreateInstanceAndUnwrap(typeof(ServiceSide).Assembly.FullName, typeof(ServiceSide).FullName);
                Assert.Equal(new[] { "MTBObjectiveChanger:StartAction", "refused" }, service.ChangerTaskLists());
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// The service, initialised as the program does, and the requests a client sends it.
        /// </summary>
        public sealed class ServiceSide : MarshalByRefObject
        {
            private readonly BlockingCollection<ServiceResponse> responses = new BlockingCollection<ServiceResponse>();

            /// <summary>
            /// Sends X 1500, Y −250, Z 120.5 and objective 3 as ApplyParameterCollectionsSync, then
            /// runs a 3-slice Z-stack 2 µm apart around that focus; answers the positions reached, then the focus
            /// positions reached while the stack ran.
            /// </summary>
            public double[] ApplyAndRunZStack(string imageName)
            {
                var result = new List<double>();
                Initialize();
                try
                {
                    var group = new ParameterCollectionGroup();
                    group.Add(ComponentIds.StageAxisX, new Parameter("Position", 1500.0));
                    group.Add(ComponentIds.StageAxisY, new Parameter("Position", -250.0));
                    group.Add(ComponentIds.Focus, new Parameter("Position", 120.5));
                    group.Add(ComponentIds.ObjectiveChanger, new Parameter("Position", 3));
                    var request = new ServiceRequest("ZENService", "ApplyParameterCollectionsSync", group);
                    ServiceManager.Instance.TakeServiceRequest(request);
                    ServiceResponse response;
                    DateTime waitEnd = DateTime.UtcNow.AddMinutes(1);
                    while (DateTime.UtcNow < waitEnd && responses.TryTake(out response, 30000) && !(response.Id == "ServiceRequestState" && response.RequestId == request.RequestId))
                    {
                    }

                    var stage = (Stage)Microscope.Instance.GetDeviceById(ComponentIds.Stage);
                    result.Add(stage.ActualPositionX);
                    result.Add(stage.ActualPositionY);
                    var focus = (MtbFocus)HardwareManager.Instance.HardwareComponentById(ComponentIds.Focus.Id);
                    result.Add(focus.GetPosition());
                    result.Add(((Changer)Microscope.Instance.GetDeviceById(ComponentIds.ObjectiveChanger)).Position);

                    // The focus positions the stand reaches while the stack runs.
                    Device focusDrive = Microscope.Instance.GetDeviceById(ComponentIds.Focus);
                    focusDrive.ActualPositionSettled += (s, e) => result.Add(focus.GetPosition());
                    var stack = new ZStackSetup { IsActivated = true, First = 118.5, Last = 122.5, Interval = 2 };
                    stack.SubDimensionSetups.Add(Tracks(1));
                    Run(imageName, stack, state => { });
                }
                finally
                {
                    ServiceManager.Instance.Uninitialize();
                }

                return result.ToArray();
            }

            /// <summary>
            /// Runs one channel on the test camera, one image.
            /// </summary>
            public void RunOneChannel(string imageName)
            {
                Initialize();
                try
                {
                    Run(imageName, Tracks(1), state => { });
                }
                finally
                {
                    ServiceManager.Instance.Uninitialize();
                }
            }

            /// <summary>
            /// Runs two channels (two tracks) over a time series of three points, in a block whose
            /// run mode turns the per-image state updates on (LaserOn); answers each experiment
            /// state the service reports with its count of images acquired.
            /// </summary>
            public string[] RunTwoChannelsThreeTimePoints(string imageName)
            {
                var states = new List<string>();
                Initialize();
                try
                {
                    var timeSeries = new TimeSeriesSetup { IsActivated = true, Duration = 3, DurationUnit = TimeUnitExtended.Cycles, Interval = 200, IntervalUnit = TimeUnit.ms };
                    timeSeries.SubDimensionSetups.Add(Tracks(2));
                    Run(imageName, timeSeries, state => states.Add(state.ExperimentState + ":" + state.TotalImagesAcquired), AcquisitionBlockRunMode.LaserOn);
                }
                finally
                {
                    ServiceManager.Instance.Uninitialize();
                }

                return states.ToArray();
            }

            /// <summary>
            /// The objective changer's low-level protocol executer, as the service makes it, set up
            /// untriggered: the task list its template (Changer.xml) gives for a step to position 3,
            /// and whether it refuses position 7 (the turret has 6).
            /// </summary>
            public string[] ChangerTaskLists()
            {
                Initialize();
                try
                {
                    IHardwareComponent changer = HardwareManager.Instance.HardwareComponentById(ComponentIds.ObjectiveChanger.Id);
                    var executer = (MtbChangerLowLevelProtocolExecuter)LowLevelProtocolDispatcher.GetExecuter(changer);
                    var block = new AcquisitionBlockData();
                    block.Context.Add(new HighLevelProtocolDescription(block.Context));
                    var context = new ExperimentContext();
                    typeof(ExperimentContext).GetProperty("ExperimentBlock").SetValue(context, block);
                    executer.BeginSetup(ExperimentTriggerMode.NoTrigger);
                    return new[] { 3, 7 }.Select(position =>
                    {
                        var parameters = new ParameterCollection(ComponentIds.ObjectiveChanger);
                        parameters.Add(new Parameter("Position", position));
                        LowLevelProtocolTaskList tasks = executer.CreateTasks(new HighLevelProtocolApplyParameters(context, changer, parameters));
                        return tasks == null ? "refused" : tasks.Owner + ":" + tasks.Tasks.Single().TaskType;
                    }).ToArray();
                }
                finally
                {
                    ServiceManager.Instance.Uninitialize();
                }
            }

            /// <summary>
            /// Initialises the service; answers the names of the camera managers the program picks,
            /// and the service's camera components.
            /// </summary>
            public string[] CameraManagersAndComponents()
            {
                Initialize();
                try
                {
                    var managers = Zenlelio.Micro.Cameras.CameraManagerCollection.Instance.GetCameraManagers().Select(m => m.Name);
                    var cameras = HardwareManager.Instance.HardwareComponentIds.Where(id => HardwareManager.Instance.HardwareComponentById(id) is ICameraComponent);
                    return managers.Concat(cameras).ToArray();
                }
                finally
                {
                    ServiceManager.Instance.Uninitialize();
                }
            }

            private void Initialize()
            {
                ZenServiceApplication.Instance.Initialize(typeof(ServiceManager).Assembly, "ZEN", () => { });
                ServiceManager.Instance.ServiceResponseAvailable += (s, e) => responses.Add(e.Response);
                ExperimentRunTests.InitializeServiceAndWaitForTheStand(responses);
            }

            /// <summary>
            /// One channel a track, each track on a camera of its own (TestCam, TestCam_2…): a
            /// track with two channels on one camera is refused.
            /// </summary>
            private static MultiTrackSetup Tracks(int channels)
            {
                var tracks = new MultiTrackSetup();
                for (int c = 0; c < channels; c++)
                {
                    var track = new TrackSetup { IsActivated = true, IsSelected = true };
                    var contrast = new ChannelContrastObject("TL", "TL", IlluminationType.Transmitted, ContrastManagerContrastMethods.TransmittedLightBrightfield, ContrastTypes.Unknown);
                    string camera = c == 0 ? "TestCam" : "TestCam_" + (c + 1);
                    track.Channels.Add(new ChannelSetup { IsActivated = true, IsSelected = true, Name = "TL" + c, SelectedChannelContrastObject = contrast, DataGrabberSetup = new CameraFrameSetup { SelectedImagingDevice = new ComponentId(camera), ExposureTime = 10 } });
                    tracks.Tracks.Add(track);
                }

                return tracks;
            }

            /// <summary>
            /// Runs one block of the dimension through ExecuteExperiment, handing each experiment
            /// state the service reports on, until the run is finalized.
            /// </summary>
            private void Run(string imageName, DimensionSetup dimension, Action<ExperimentStateData> experimentState, AcquisitionBlockRunMode runMode = AcquisitionBlockRunMode.None)
            {
                var block = new AcquisitionBlock { RunMode = runMode };
                block.HelperSetups.Add(new FocusSetup());
                block.HelperSetups.Add(new BleachingSetup());
                block.SubDimensionSetups.Add(dimension);
                var experiment = new HardwareExperiment { ImageName = imageName };
                experiment.ExperimentBlocks.Add(block);
                experiment.BlockExecutionOrder.Add(1);
                var command = new ExperimentCommand(ExperimentManager.ControllerId, experiment);
                ServiceManager.Instance.TakeServiceRequest(new ServiceRequest(string.Empty, "ExecuteExperiment", command).CloneViaXml());

                ServiceResponse response;
                while (responses.TryTake(out response, 30000))
                {
                    if (response.Id == "ExperimentState")
                    {
                        ExperimentStateData state = response.GetPayload<ExperimentStateData>();
                        experimentState(state);
                        if (state.ExperimentState.ToString().StartsWith("Finalized"))
                        {
                            break;
                        }
                    }
                }
            }
        }
    }
}
