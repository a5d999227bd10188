/*
 * Finds and connects the hardware the calibration wizard works with. Initialize checks the
 * microscope for each required device in a fixed order, creates and connects it, and returns an
 * abortion result at the first one that is missing; stage and focus are optional and only set
 * their availability flags. Light sources are picked by walking each emitter's reflected light
 * path back toward the VivaTome unit, and the first match becomes the selected source.
 * ShowCalibrationPattern and HideCalibrationPattern switch the VivaTome between pattern and
 * shutter states, so they need a successful Initialize first.
 */
#region Using Directives

using System.Collections.Generic;

using Zenlelio.Micro.Acquisition.Controls;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Devices.Compounds;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Devices.VivaTome;
using Zenlelio.Micro.Reflection;

#endregion

namespace Zenlelio.Micro.Acquisition.Wizards
{
    /// <summary>
    /// The device setup for the VivaTome Wizard.
    /// </summary>
    public class VivaTomeWizardDevices : BindableObject
    {
        #region Fields

        /// <summary>
        /// Set only at the very end of a fully successful Initialize, so an early abort leaves it
        /// false and another call runs the device search again.
        /// </summary>
        private bool isInitialized = false;
        /// <summary>
        /// These two flags stay false when the microscope lacks the device; Stage and Focus are
        /// then null.
        /// </summary>
        private bool isStageAvailable = false;
        private bool isFocusAvailable = false;


        private VivaTomeHardware vivaTome;

        private LightPathDevice lightSource;
        /// <summary>
        /// Filled by Initialize with each emitter whose reflected light path leads back to the
        /// VivaTome; LightSource starts as its first entry.
        /// </summary>
        private List<LightPathDevice> lightSources = new List<LightPathDevice>();

        private Camera camera;
        private List<Camera> cameras = new List<Camera>();

        private ObjectiveChanger objectiveChanger;

        private ReflectorChanger reflectorChanger;

        private Stage stage;
        private Focus focus;

        private VivaTomeFilterChanger vivaTomeFilterChanger;
        private VivaTomeGridChanger vivaTomeGridChanger;
        #endregion

        #region Constructor

        public VivaTomeWizardDevices()
        {
        }

        #endregion

        #region Properties

        public bool IsInitialized
        {
            get { return isInitialized; }
        }

        public bool IsStageAvailable
        {
            get { return isStageAvailable; }
        }

        public bool IsFocusAvailable
        {
            get { return isFocusAvailable; }
        }
        
        public List<LightPathDevice> LightSources
        {
            get { return lightSources; }
        }

        public List<Camera> Cameras
        {
            get { return cameras; }
        }

        public VivaTomeHardware VivaTome
        {
            get { return vivaTome; }
        }

        /// <summary>
        /// Settable so another entry of LightSources can be chosen; PropertyChanged is raised only
        /// on a real change.
        /// </summary>
        public LightPathDevice LightSource
        {
            get { return lightSource; }
            set
            {
                if (lightSource != value)
                {
                    lightSource = value;
                    OnPropertyChanged("LightSource");
                }
            }
        }

        /// <summary>
        /// The wizard reads this camera's live image document and frame rectangle.
        /// </summary>
        public Camera Camera
        {
            get { return camera; }
            set
            {
                if (camera != value)
                {
                    camera = value;
                    OnPropertyChanged("Camera");
                }
            }
        }

        public ObjectiveChanger ObjectiveChanger
        {
            get { return objectiveChanger; }
        }

        public ReflectorChanger ReflectorChanger
        {
            get { return reflectorChanger; }
        }

        public Stage Stage
        {
            get { return stage; }
        }

        public Focus Focus
        {
            get { return focus; }
        }

        public VivaTomeFilterChanger VivaTomeFilterChanger
        {
            get { return vivaTomeFilterChanger; }
        }

        public VivaTomeGridChanger VivaTomeGridChanger
        {
            get { return vivaTomeGridChanger; }
        }

        #endregion

        /// <summary>
        /// A second call returns NoAbortionRequired straight away, so a caller goes on with the
        /// devices already connected.
        /// </summary>
        public InitializeWizardResult Initialize()
        {
            if (isInitialized)
            {
                return new InitializeWizardResult(WizardCallerHint.NoAbortionRequired, "The VivaTome wizard devices have already been initialized");
            }

            // Shared format string; the placeholder receives the name of the missing device.
            string oneDeviceMissingMessage = "The {0} device could not be obtained from the microscope";

            Microscope microscope = Microscope.Instance;
            bool vivaTomeInstalled = microscope.HasDevice("VivaTome");
            if (!vivaTomeInstalled)
            {
                return new InitializeWizardResult(WizardCallerHint.AbortionRequired, string.Format(oneDeviceMissingMessage, "VivaTome"));
            }
            // Creates the VivaTome component through the factory and connects it; the other
            // devices below follow the same create-then-ConnectComplete pattern.
            this.vivaTome = DeviceFactory.CreateInstance(ComponentIds.VivaTome) as VivaTomeHardware;
            this.vivaTome.ConnectComplete();
            this.lightSources.Clear();
            this.cameras.Clear();
            // Each device id's primary location is looked up. Only emitters with a reflected-light
            // predecessor whose chain leads back to the VivaTome are kept.
            foreach (ComponentId componentId in Microscope.Instance.DeviceIds)
            {
                LightPathDevice lightPathDevice = Microscope.Instance.GetDeviceByLocation(componentId.Primary) as LightPathDevice;
                // The predecessor check runs before the recursive walk, so an emitter with no
                // reflected-light predecessor is rejected without walking.
                if (lightPathDevice != null 
                    && lightPathDevice.Configuration.IsEmitter 
                    && lightPathDevice.ReflectedLightPath.Predecessor != null 
                    && IsDeviceConnectedToVivaTome(lightPathDevice, LightPathType.Reflected))
                {
                    object lightSourceObject = DeviceFactory.CreateInstance(lightPathDevice.ComponentId);
                    this.lightSources.Add(lightPathDevice);
                }
            }
            if (lightSources.Count == 0)
            {
                return new InitializeWizardResult(WizardCallerHint.AbortionRequired, "No VivaTome light source was found in the reflected light path");
            }
            // The first match becomes the default source, so the choice follows the order of
            // DeviceIds.
            lightSource = lightSources[0];

            // Only the camera at this one location is used and added to Cameras.
            bool cameraInstalled = microscope.HasDevice("MTBCamera_MTBElnerioSD62");
            if (!cameraInstalled)
            {
                return new InitializeWizardResult(WizardCallerHint.AbortionRequired, string.Format(oneDeviceMissingMessage, "MTBCamera_MTBElnerioSD62"));
            }
            Device cameraDevice = microscope.GetDeviceByLocation("MTBCamera_MTBElnerioSD62");
            Camera newCamera = DeviceFactory.CreateInstance(cameraDevice.ComponentId) as Camera;
            newCamera.ConnectComplete();
            cameras.Add(newCamera);

            if (cameras.Count == 0)
            {
                return new InitializeWizardResult(WizardCallerHint.AbortionRequired, "No camera was found in the observation path");
            }
            camera = cameras[0];

            // The reflector and objective changers are required; a missing one aborts with the
            // shared message.
            bool reflectorChangerInstalled = microscope.HasDevice("MTBReflectorChanger");
            if (!reflectorChangerInstalled)
            {
                return new InitializeWizardResult(WizardCallerHint.AbortionRequired, string.Format(oneDeviceMissingMessage, "MTBReflectorChanger"));
            }
            this.reflectorChanger = DeviceFactory.CreateInstance(ComponentIds.ReflectorChanger) as ReflectorChanger;
            this.reflectorChanger.ConnectComplete();

            bool objectiveChangerInstalled = microscope.HasDevice("MTBObjectiveChanger");
            if (!objectiveChangerInstalled)
            {
                return new InitializeWizardResult(WizardCallerHint.AbortionRequired, string.Format(oneDeviceMissingMessage, "MTBObjectiveChanger"));
            }
            this.objectiveChanger = DeviceFactory.CreateInstance(ComponentIds.ObjectiveChanger) as ObjectiveChanger;
            this.objectiveChanger.ConnectComplete();

            // Stage and focus are optional: when absent, their fields stay null, the flags stay
            // false and initialization continues.
            if (microscope.HasDevice("MTBStage"))
            {
                this.stage = DeviceFactory.CreateInstance(ComponentIds.Stage) as Stage;
                this.stage.ConnectComplete();
                isStageAvailable = true;
            }

            if (microscope.HasDevice("MTBFocus"))
            {
                this.focus = DeviceFactory.CreateInstance(ComponentIds.Focus) as Focus;
                this.focus.ConnectComplete();
                isFocusAvailable = true;
            }

            // The filter and grid changers are checked after the optional devices, so when either
            // is missing, stage and focus are already connected.
            bool filterChangerInstalled = microscope.HasDevice("MTBElnerioSD62FilterChanger");
            if (!filterChangerInstalled)
            {
                return new InitializeWizardResult(WizardCallerHint.AbortionRequired, string.Format(oneDeviceMissingMessage, "MTBElnerioSD62FilterChanger"));
            }
            this.vivaTomeFilterChanger = DeviceFactory.CreateInstance(ComponentIds.VivaTomeFilterChanger) as VivaTomeFilterChanger;
            this.vivaTomeFilterChanger.ConnectComplete();

            bool gridChangerInstalled = microscope.HasDevice("MTBElnerioSD62GridChanger");
            if (!gridChangerInstalled)
            {
                return new InitializeWizardResult(WizardCallerHint.AbortionRequired, string.Format(oneDeviceMissingMessage, "MTBElnerioSD62GridChanger"));
            }
            this.vivaTomeGridChanger = DeviceFactory.CreateInstance(ComponentIds.VivaTomeGridChanger) as VivaTomeGridChanger;
            this.vivaTomeGridChanger.ConnectComplete();

            this.isInitialized = true;
            return new InitializeWizardResult();
        }

        /// <summary>
        /// Closes the shutter and turns the calibration pattern on, then sends both in one Apply
        /// call. HideCalibrationPattern reverses both settings.
        /// </summary>
        public void ShowCalibrationPattern()
        {
            this.VivaTome.IsShutterClosed = true;
            this.VivaTome.IsCalibrationPatternOff = false;
            this.VivaTome.Apply();
        }

        public void HideCalibrationPattern()
        {
            this.VivaTome.IsCalibrationPatternOff = true;
            this.VivaTome.IsShutterClosed = false;
            this.VivaTome.Apply();
        }

        /// <summary>
        /// Follows predecessors along the given light path. For emitter, then an intermediate
        /// device, then the VivaTome, it returns true on the third call; reaching a device with no
        /// predecessor returns false. A VivaTome passed in directly counts as connected.
        /// </summary>
        private static bool IsDeviceConnectedToVivaTome(LightPathDevice device, LightPathType type)
        {
            if (device is VivaTomeHardware)
            {
                return true;
            }
            LightPathDevice predecessor = device.GetLightPath(type).Predecessor;
            if (predecessor == null)
            {
                return false;
            }
            return IsDeviceConnectedToVivaTome(predecessor, type);
        }
    }
}
