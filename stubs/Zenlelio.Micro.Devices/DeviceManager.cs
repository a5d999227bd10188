// Stand-in for the application's device manager (the client of the ZEN service): it hands requests to the service over the WCF duplex contract, raises the service's responses, keeps the actual parameters and the microscope configuration that the service reports, and finds devices in the microscope stand-in.
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;
using Zenlelio.Micro.Service;

namespace Zenlelio.Micro.Devices
{
    public sealed class DeviceManager : IDeviceManager
    {
        /// <summary>
        /// The address of the service's endpoint (006_ZENService/App.config).
        /// </summary>
        public const string DefaultServiceAddress = "net.tcp://localhost:8733/ZenService";

        private static readonly Lazy<DeviceManager> LazyInstance = new Lazy<DeviceManager>(() => new DeviceManager());

        private readonly object channelLock = new object();
        private readonly object queueLock = new object();
        private readonly ParameterCollectionGroup actualParameterGroup = new ParameterCollectionGroup();
        private Task queueTail = Task.FromResult(0);
        private DuplexChannelFactory<IServiceDuplex> factory;
        private IServiceDuplex channel;
        private string mergedConfigurationXml = string.Empty;
        private bool isMicroscopeInitialized;
        private ServiceCommunicationHandler communicationHandler;

        private DeviceManager()
        {
            ServiceAddress = DefaultServiceAddress;
        }

        public event EventHandler<ServiceResponseAvailableEventArgs> ServiceResponseAvailable;

        public event EventHandler<EventArgs<bool>> MicroscopeInitializationStateChanged;

        public static DeviceManager Instance
        {
            get { return LazyInstance.Value; }
        }

        public string ServiceAddress { get; set; }

        /// <summary>
        /// The state of the connection to the service.
        /// </summary>
        public ServiceCommunicationHandler CommunicationHandler
        {
            get { return communicationHandler ?? (communicationHandler = new ServiceCommunicationHandler(this)); }
        }

        /// <summary>
        /// True from the service's microscope configuration on, false again when the service
        /// uninitializes.
        /// </summary>
        public bool IsMicroscopeInitialized
        {
            get { return isMicroscopeInitialized; }
            private set
            {
                if (isMicroscopeInitialized != value)
                {
                    isMicroscopeInitialized = value;
                    MicroscopeInitializationStateChanged?.Invoke(this, new EventArgs<bool>(value));
                }
            }
        }

        public void SendServiceRequest(ServiceRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            IServiceDuplex service = GetChannel();
            try
            {
                service.TakeRequest(new ServiceRequestPackage(request));
            }
            catch (CommunicationException)
            {
                DropChannel();
                throw;
            }
        }

        /// <summary>
        /// Applies the hardware setting and the camera setting stored in the given files; an empty
        /// path applies none of that kind. The camera setting goes to the active camera.
        /// </summary>
        public void ApplySettings(string hardwareSettingFileName, string cameraSettingFileName)
        {
            if (!string.IsNullOrEmpty(hardwareSettingFileName))
            {
                var hardwareSetting = new HardwareSetting();
                hardwareSetting.Open(hardwareSettingFileName, true);
                hardwareSetting.ApplyToService();
            }

            var camera = AcquisitionDeviceManager.Instance.ActiveImagingDevice as Zenlelio.Micro.Devices.Cameras.Camera;
            if (!string.IsNullOrEmpty(cameraSettingFileName) && camera != null)
            {
                var cameraSetting = new Zenlelio.Micro.Devices.Cameras.CameraSetting { CameraDevice = camera };
                cameraSetting.Open(cameraSettingFileName, true);
                cameraSetting.Apply();
            }
        }

        /// <summary>
        /// Sends the request after those enqueued before it, without waiting.
        /// </summary>
        public void EnqueueServiceRequest(ServiceRequest request)
        {
            lock (queueLock)
            {
                queueTail = queueTail.ContinueWith(t => SendServiceRequest(request), TaskScheduler.Default);
            }
        }

        public Device FindDevice(ComponentId componentId)
        {
            return Microscope.Instance.FindDevice(componentId);
        }

        public IEnumerable<Device> FindDevices(ComponentId componentId)
        {
            Device device = FindDevice(componentId);
            return device == null ? new Device[0] : new[] { device };
        }

        public ParameterCollectionGroup GetActualParameterGroup()
        {
            lock (actualParameterGroup)
            {
                return actualParameterGroup.CloneViaXml();
            }
        }

        /// <summary>
        /// A copy of the actual parameters the service has reported.
        /// </summary>
        public ParameterCollectionGroup ActualParameterGroup
        {
            get { return GetActualParameterGroup(); }
        }

        public string GetActualParameterGroupXml()
        {
            lock (actualParameterGroup)
            {
                return actualParameterGroup.GetXmlString("ParameterCollectionGroup");
            }
        }

        /// <summary>
        /// The pending target values of every device of the microscope, as one group.
        /// </summary>
        public string GetTargetParameterGroupXml()
        {
            var targets = new ParameterCollectionGroup();
            foreach (ComponentId id in Microscope.Instance.DeviceIds)
            {
                Device device = Microscope.Instance.GetDeviceById(id);
                if (device != null)
                {
                    targets.Merge(device.TargetParameterGroup);
                }
            }

            return targets.GetXmlString("ParameterCollectionGroup");
        }

        public string GetMergedConfigurationXml()
        {
            return mergedConfigurationXml;
        }

        private IServiceDuplex GetChannel()
        {
            lock (channelLock)
            {
                if (channel == null)
                {
                    var binding = new NetTcpBinding(SecurityMode.None);
                    factory = new DuplexChannelFactory<IServiceDuplex>(new InstanceContext(new Callback(this)), binding, new EndpointAddress(ServiceAddress));
                    channel = factory.CreateChannel();
                    channel.TakeLogOn();
                }

                return channel;
            }
        }

        private void DropChannel()
        {
            lock (channelLock)
            {
                if (factory != null)
                {
                    factory.Abort();
                }

                factory = null;
                channel = null;
            }
        }

        private void OnResponse(ServiceResponse response)
        {
            if (response == null)
            {
                return;
            }

            switch (response.Id)
            {
                case "ParameterCollections":
                    var parameters = response.GetPayload<ParameterCollectionGroup>();
                    lock (actualParameterGroup)
                    {
                        actualParameterGroup.Merge(parameters);
                    }
                    break;
                case "MicroscopeConfiguration":
                    mergedConfigurationXml = response.GetPayload<XStorageResponseData>().GetXmlString("MicroscopeConfiguration");
                    IsMicroscopeInitialized = true;
                    break;
                case "UninitializingService":
                    IsMicroscopeInitialized = false;
                    break;
            }

            ServiceResponseAvailable?.Invoke(this, new ServiceResponseAvailableEventArgs(response));
        }

        [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
        private sealed class Callback : IServiceDuplexCallback
        {
            private readonly DeviceManager owner;

            public Callback(DeviceManager owner)
            {
                this.owner = owner;
            }

            public void TakeResponse(ServiceResponsePackage response)
            {
                owner.OnResponse(response == null ? null : response.ServiceResponse);
            }
        }
    }
}
