// Stand-in for the service's MTB sub hardware manager: on initialization it makes one hardware component for each device of the microscope stand-in (the stage as its X and Y axes; the component of the device's kind where there is one), and describes the stand for the microscope configuration.
using System.Collections.Generic;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.Components.Mtb
{
    [SubHardwareManager(0)]
    public sealed class MtbSubHardwareManager : SubHardwareManager
    {
        private static readonly MtbSubHardwareManager SharedInstance = new MtbSubHardwareManager();

        private bool isInitialized;

        private MtbSubHardwareManager()
        {
            Version = "Microscope stand-in";
            ClientId = System.Guid.NewGuid().ToString();
        }

        /// <summary>
        /// The id under which this service is known to the device host (real-time modes and focus maps are owned by a client).
        /// </summary>
        public string ClientId { get; private set; }

        public static MtbSubHardwareManager Instance
        {
            get { return SharedInstance; }
        }

        public override bool IsInitialized
        {
            get { return isInitialized; }
        }

        public override bool Initialize(InitializeServiceData initializeServiceData)
        {
            if (isInitialized)
            {
                return true;
            }

            Microscope microscope = Microscope.Instance;
            foreach (ComponentId deviceId in microscope.DeviceIds)
            {
                foreach (MtbComponent component in CreateComponents(microscope.GetDeviceById(deviceId)))
                {
                    component.Initialize();
                    ComponentsDictionary[component.ComponentId] = component;
                }
            }

            isInitialized = true;
            return true;
        }

        public override bool Uninitialize()
        {
            foreach (IHardwareComponent component in Components)
            {
                component.Uninitialize();
            }

            ComponentsDictionary.Clear();
            isInitialized = false;
            IsInitializedFinal = false;
            return true;
        }

        /// <summary>
        /// Describes the stand, its beam paths and its devices.
        /// </summary>
        public override void FillMicroscopeConfiguration(ref MicroscopeConfiguration configuration)
        {
            MicroscopeConfiguration stand = Microscope.Instance.Configuration;
            configuration.Name = stand.Name;
            configuration.UniqueName = stand.UniqueName;
            configuration.Model = stand.Model;
            configuration.Stand = stand.Stand;
            foreach (KeyValuePair<string, BeamPathNode> path in stand.BeamPaths)
            {
                configuration.BeamPaths[path.Key] = path.Value;
            }

            configuration.Devices = stand.Devices;
        }

        private IEnumerable<MtbComponent> CreateComponents(Device device)
        {
            string id = device.ComponentId.Id;
            if (device is DefiniteFocus)
            {
                yield return new MtbFocusStabilizer(id, (DefiniteFocus)device, Microscope.Instance.GetDeviceById(ComponentIds.Focus) as Focus, this);
            }
            else if (device is ApoTomePhase)
            {
                yield return new MtbApoTomePhase(id, (ApoTomePhase)device, this);
            }
            else if (device is AOTF)
            {
                yield return new MtbMultiChannelAOTF(id, (AOTF)device, new MtbLaserLine[0], this);
            }
            else if (device is MicroscopeManager)
            {
                yield return new MtbMicroscopeManager(id, (MicroscopeManager)device, this);
            }
            else if (device is Eyepiece)
            {
                yield return new MtbEyepiece(id, (Eyepiece)device, this);
            }
            else if (device is HardwareAutofocus)
            {
                yield return new MtbAutoFocus(id, (HardwareAutofocus)device, this);
            }
            else if (device is CameraAdapter)
            {
                yield return new MtbCameraAdapter(id, device, this);
            }
            else if (device is SutterLambdaDG)
            {
                yield return new MtbSutterLambdaDGController(id, device, this);
            }
            else if (device is Zenlelio.Micro.Devices.Compounds.Autofocus)
            {
                yield return new Zenlelio.Micro.Components.Compounds.Autofocus(id, (Zenlelio.Micro.Devices.Compounds.Autofocus)device, this);
            }
            else if (device is Zenlelio.Micro.Devices.MtbRt.IOCard)
            {
                yield return new Zenlelio.Micro.Components.MtbRt.IOCard(id, (Zenlelio.Micro.Devices.MtbRt.IOCard)device, this);
            }
            else if (device is Stage)
            {
                yield return new MtbAxis(CoreComponentDefinitions.StageAxisXId.Id, (Stage)device, "X", this);
                yield return new MtbAxis(CoreComponentDefinitions.StageAxisYId.Id, (Stage)device, "Y", this);
            }
            else if (device is Focus)
            {
                yield return new MtbFocus(id, (Focus)device, this);
            }
            else if (device is Shutter)
            {
                yield return new MtbShutter(id, (Shutter)device, this);
            }
            else if (device is Servo)
            {
                yield return new MtbServo(id, (Servo)device, this);
            }
            else if (device is Lamp)
            {
                yield return new MtbLamp(id, (Lamp)device, this);
            }
            else if (device is FluorescenceLamp)
            {
                yield return new MtbFluorescenceLamp(id, (FluorescenceLamp)device, this);
            }
            else if (device is TIRFSlider)
            {
                yield return new MtbTirfAngularAdjust(id, (TIRFSlider)device, this);
            }
            else if (device is Changer)
            {
                yield return new MtbChanger(id, (Changer)device, this);
            }
            else
            {
                yield return new MtbComponent(id, device, this);
            }
        }
    }
}
