// Stand-in for the service's camera component (of the absent component assembly): a hardware component over a camera of the camera library (such as the test camera). It hands the parameters it is sent to the camera, snaps single images and runs live and continuous acquisition into a camera image stream, and reports each image, the start, the end and errors to the event sink.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Zenlelio.Micro.Cameras;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.Components.Cameras
{
    public class CameraComponent : HardwareComponent, ICameraComponent
    {
        private static readonly string[] EventKeys =
        {
            CameraEvents.ImageAvailableEventKey, CameraEvents.TaskStartedEventKey, CameraEvents.TaskFinishedEventKey, CameraEvents.ErrorEventKey
        };

        private readonly Camera camera;
        private readonly object sync = new object();

        /// <summary>
        /// The running acquisitions by their description (continuous acquisitions, live, pending snaps).
        /// </summary>
        private readonly Dictionary<string, Acquisition> acquisitions = new Dictionary<string, Acquisition>();

        public CameraComponent(string componentId, Camera camera, SubHardwareManager manager)
            : base(componentId, manager)
        {
            this.camera = camera;
        }

        public IHardwareComponent CameraAdapter { get; set; }

        public FillImageAcquisitionDataAfterSnapDelegate FillImageAcquisitionDataAfterSnap { get; set; }

        public object Camera
        {
            get { return camera; }
        }

        /// <summary>
        /// The magnification between specimen and camera: the camera adapter's, if it has one.
        /// </summary>
        public double TotalMagnification
        {
            get
            {
                Parameter magnification = CameraAdapter == null ? null : CameraAdapter.GetParameter("Magnification");
                return magnification == null ? 1.0 : magnification.ToDoubleValue(1.0);
            }
        }

        public string AcquisitionMode
        {
            get { return "Camera"; }
        }

        public override void Initialize()
        {
            base.Initialize();
            camera.WaitForInitializationFinished();
            UpdateParameters(ParameterStatus.Valid);
        }

        public override void Uninitialize()
        {
            lock (sync)
            {
                foreach (string description in acquisitions.Keys.ToList())
                {
                    StopAcquisition(description);
                }
            }
        }

        /// <summary>
        /// Takes the camera's parameter values as this component's parameters.
        /// </summary>
        public override void UpdateParameters(ParameterStatus status)
        {
            foreach (object name in camera.ParameterNames)
            {
                string key = name.ToString();
                Parameter parameter = GetParameter(key) ?? AddParameter(key);
                string value = camera.GetParameterValue(key);
                if (parameter.Value != value)
                {
                    parameter.SetValue(value);
                }

                parameter.Status = status;
            }
        }

        /// <summary>
        /// Hands the parameters of this component in the request to the camera.
        /// </summary>
        public override bool PerformAsync(RequestBase request)
        {
            ResetWaitHandle();
            try
            {
                ApplyParameterCollectionsAsyncRequest applyRequest = request as ApplyParameterCollectionsAsyncRequest;
                // A command (such as StopByExperiment when a run is stopped) carries no parameters.
                ParameterCollectionGroup group = applyRequest != null ? applyRequest.ParameterGroup : request is HardwareCommandRequest ? null : request.GetData<ParameterCollectionGroup>();
                ParameterCollection parameters = group == null ? null : group.Find(Zenlelio.Micro.ComponentId.FromString(ComponentId));
                if (parameters != null)
                {
                    SetParameters(parameters, null, null, "PerformAsync");
                    UpdateClient(request);
                }

                return true;
            }
            finally
            {
                SetWaitHandle();
            }
        }

        public override bool Perform(RequestBase request)
        {
            return PerformAsync(request) && WaitHandle.WaitOne(Timeout);
        }

        public override void FillConfiguration()
        {
        }

        /// <summary>
        /// Sets the camera's parameters that it has from the collection and tells the event sink (if any) the camera's parameters now.
        /// </summary>
        public void SetParameters(ParameterCollection parameters, ICameraComponentEventSink eventSink, object userData, string description)
        {
            if (parameters != null)
            {
                foreach (Parameter parameter in parameters.ToList())
                {
                    if (camera.HasParameter(parameter.Name))
                    {
                        camera.SetParameterValue(parameter.Name, parameter.Value);
                    }
                }
            }

            UpdateParameters(ParameterStatus.Valid);
            if (eventSink != null)
            {
                eventSink.Update(Parameters, userData);
            }
        }

        /// <summary>
        /// Every parameter the camera has (its pixel type, frame and pixel distances among them),
        /// with the collection's value where the collection has one and the camera's otherwise.
        /// </summary>
        public void ValidateParameters(ParameterCollection parameters, out ParameterCollection parametersAfterValidation)
        {
            parametersAfterValidation = new ParameterCollection();
            foreach (object name in camera.ParameterNames)
            {
                string key = name.ToString();
                Parameter given = parameters.Find(key);
                Parameter validated = new Parameter(key, given != null && given.Value != null ? given.Value : camera.GetParameterValue(key));
                validated.Status = ParameterStatus.Valid;
                parametersAfterValidation.Add(validated);
            }
        }

        public bool IsStreamingModeSupported(ParameterCollection parameters)
        {
            return camera.IsContinuousAcquisitionAvailable(parameters);
        }

        public void StartContinuousAcquisition(ParameterCollection deviceParameters, ICameraComponentEventSink eventSink, object userData, string description)
        {
            Start(CameraCommands.PerformContinuousAcquisitionCommandKey, deviceParameters, eventSink, userData, description, false);
        }

        public void Stop(string description)
        {
            lock (sync)
            {
                StopAcquisition(description);
            }
        }

        /// <summary>
        /// Snaps one image; the event sink hears of it with the request id as its user data.
        /// </summary>
        public void AcquireImageAsync(string requestId, ParameterCollection deviceParameters, ICameraComponentEventSink eventSink)
        {
            // Waiters on the wait handle (the acquisition's pixel source) are released when the
            // sink hears that the snap finished or failed.
            ResetWaitHandle();
            Start(CameraCommands.GetSnapImageCommandKey, deviceParameters, eventSink, requestId, requestId, true);
        }

        public bool StartLiveSync(ParameterCollection deviceParameters, ICameraComponentEventSink eventSink, object userData, out string error)
        {
            try
            {
                Start(CameraCommands.StartLiveCommandKey, deviceParameters, eventSink, userData, CameraCommands.StartLiveCommandKey, false);
                error = string.Empty;
                return true;
            }
            catch (Exception exception)
            {
                error = exception.Message;
                return false;
            }
        }

        public bool StopLiveSync(out string error)
        {
            error = string.Empty;
            lock (sync)
            {
                return StopAcquisition(CameraCommands.StartLiveCommandKey);
            }
        }

        private void Start(string command, ParameterCollection deviceParameters, ICameraComponentEventSink eventSink, object userData, string description, bool once)
        {
            SetParameters(deviceParameters, null, null, description);
            lock (sync)
            {
                StopAcquisition(description);
                Acquisition acquisition = new Acquisition(this, eventSink, userData, description, once);
                CameraParameterCollection parameters = camera.GetParameters();
                parameters.CameraImageStreamId = acquisition.StreamId;
                acquisitions[description] = acquisition;
                foreach (string key in EventKeys)
                {
                    camera.AddEventListener(key, acquisition);
                }

                acquisition.TaskId = camera.QueueCommand(command, parameters, userData);
                camera.StartTask(acquisition.TaskId);
            }
        }

        private bool StopAcquisition(string description, bool stopTask = true)
        {
            Acquisition acquisition;
            if (description == null || !acquisitions.TryGetValue(description, out acquisition))
            {
                return false;
            }

            acquisitions.Remove(description);
            if (stopTask)
            {
                camera.StopTask(acquisition.TaskId);
            }

            foreach (string key in EventKeys)
            {
                camera.RemoveEventListener(key, acquisition);
            }

            CameraImageStreamPool.Instance.ReleaseStream(acquisition.StreamId);
            if (acquisition.EventSink != null)
            {
                acquisition.EventSink.Finished(acquisition.UserData);
            }

            return true;
        }

        /// <summary>
        /// One acquisition: its image stream, its camera task and the sink it reports to.
        /// </summary>
        private sealed class Acquisition : ICameraEventListener
        {
            private readonly CameraComponent owner;
            private readonly bool once;

            public Acquisition(CameraComponent owner, ICameraComponentEventSink eventSink, object userData, string description, bool once)
            {
                this.owner = owner;
                this.once = once;
                EventSink = eventSink;
                UserData = userData;
                Description = description;
                StreamId = CameraImageStreamPool.Instance.AllocateStream(0);
            }

            public ICameraComponentEventSink EventSink { get; private set; }

            public object UserData { get; private set; }

            public string Description { get; private set; }

            public int StreamId { get; private set; }

            public int TaskId { get; set; }

            public void OnCameraEvent(object sender, CameraEventArgs args)
            {
                if (EventSink == null)
                {
                    return;
                }

                switch (args.EventName)
                {
                    case CameraEvents.TaskStartedEventKey:
                        EventSink.CameraReady(CameraEvents.CameraReadyMessage, UserData);
                        break;
                    case CameraEvents.ImageAvailableEventKey:
                        EventSink.NotifyImageAvailable(StreamId, UserData);
                        if (once)
                        {
                            // A snap's task is the one raising this event and ends by itself. The
                            // acquisition ends apart from the camera's event dispatch: stopping the
                            // task from here would wait on itself, and the dispatch holds the
                            // listener lists.
                            ThreadPool.QueueUserWorkItem(state =>
                            {
                                lock (owner.sync)
                                {
                                    owner.StopAcquisition(Description, false);
                                }
                            });
                        }

                        break;
                    case CameraEvents.ErrorEventKey:
                        EventSink.Error(args.EventName, Convert.ToString(args.EventData), UserData);
                        break;
                }
            }
        }
    }
}
