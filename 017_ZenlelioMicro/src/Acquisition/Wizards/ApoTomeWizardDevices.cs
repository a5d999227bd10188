/*
 * Finds, creates and connects the devices the optical-sectioning wizard needs, then exposes them
 * and whether each was found through read-only properties. Initialize does all the work in one
 * pass. It stops at the first missing required device or failed check, returning a StopWizard
 * result with a localized message, and only a full pass sets IsInitialized. Light sources and
 * shutters come from scanning the microscope's device IDs, while cameras come from matching the
 * processing device's eligible list against the acquisition device manager. Optional devices stay
 * null unless found, so callers should test the matching Is…Available property before using one.
 */
using Zenlelio.Micro.Processing;
using Zenlelio.Micro;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.ApoTome;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Utilities;
using System.Collections.Generic;
using System.Threading;
using ApoTomeProcessing = Zenlelio.Micro.Devices.ApoTome.ApoTomeProcessing;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    /// <summary>
    /// Holds the devices used by the ApoTome wizard.
    /// </summary>
    public class ApoTomeWizardDevices : BindableObject
    {
        /// <summary>
        /// Set only at the end of a fully successful Initialize; while it is true, further calls
        /// return at once with WizardCallerHint.None and change nothing.
        /// </summary>
        private bool isInitialized;

        /// <summary>
        /// Availability flags, each set to true only when Initialize found and connected the
        /// matching optional device; they stay false if Initialize stopped before reaching that
        /// device.
        /// </summary>
        private bool isStageAvailable;
        private bool isFocusAvailable;
        private bool isZoomAvailable;
        private bool isColibriAvailable;
        private bool isExternalFilterAvailable;
        private bool isFilter1Available;
        private bool isFilter2Available;
        private bool isSutterLambdaDGAvailable;
        private bool isOptovarAvailable;

        /// <summary>
        /// Filled by Initialize and returned directly by the properties below, so callers see and
        /// can change these same list instances.
        /// </summary>
        private readonly List<LightPathDevice> lightSources = new List<LightPathDevice>();
        private readonly List<Shutter> shutters = new List<Shutter>();
        private readonly List<Camera> cameras = new List<Camera>();

        /// <summary>
        /// Created and connected first in Initialize; apoTomeProcessing also supplies the eligible
        /// camera list and the active camera ID used to choose camera.
        /// </summary>
        private ApoTomeHardware apoTomeHardware;
        private ApoTomeProcessing apoTomeProcessing;

        // these will always be available
        private LightPathDevice lightSource;
        /// <summary>
        /// Chosen by Initialize as the matched camera whose component ID equals the processing
        /// device's active camera ID.
        /// </summary>
        private Camera camera;
        private ObjectiveChanger objectiveChanger;
        private ReflectorChanger reflectorChanger;

        // these might not be available
        private Stage stage;
        private Focus focus;
        private Zoom zoom;
        private Colibri colibri;
        private ReflectedLightExternalFilterChanger externalFilterChanger;
        private ReflectedLightFilterChanger1 filterChanger1;
        private ReflectedLightFilterChanger2 filterChanger2;
        private SutterLambdaDG sutterLambdaDG;
        private Optovar optovar;

        #region Constructors

        /// <summary>
        /// ApoTomeWizardDevices Constructor
        /// </summary>
        public ApoTomeWizardDevices()
        {
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// IsInitialized Property
        /// </summary>
        public bool IsInitialized
        {
            get { return isInitialized; }
        }


        /// <summary>
        /// IsStageAvailable Property
        /// </summary>
        public bool IsStageAvailable
        {
            get { return isStageAvailable; }
        }

        /// <summary>
        /// IsFocusAvailable Property
        /// </summary>
        public bool IsFocusAvailable
        {
            get { return isFocusAvailable; }
        }

        /// <summary>
        /// IsZoomAvailable Property
        /// </summary>
        public bool IsZoomAvailable
        {
            get { return isZoomAvailable; }
        }

        /// <summary>
        /// IsColibriAvailable Property
        /// </summary>
        public bool IsColibriAvailable
        {
            get { return isColibriAvailable; }
        }

        /// <summary>
        /// IsExternalFilterAvailable Property
        /// </summary>
        public bool IsExternalFilterAvailable
        {
            get { return isExternalFilterAvailable; }
        }

        /// <summary>
        /// IsFilter1Available Property
        /// </summary>
        public bool IsFilter1Available
        {
            get { return isFilter1Available; }
        }

        /// <summary>
        /// IsFilter2Available Property
        /// </summary>
        public bool IsFilter2Available
        {
            get { return isFilter2Available; }
        }

        /// <summary>
        /// IsSutterLambdaDGAvailable Property
        /// </summary>
        public bool IsSutterLambdaDGAvailable
        {
            get { return isSutterLambdaDGAvailable; }
        }

        /// <summary>
        /// IsOptovarAvailable Property
        /// </summary>
        public bool IsOptovarAvailable
        {
            get { return isOptovarAvailable; }
        }

        /// <summary>
        /// LightSources property.
        /// </summary>
        public List<LightPathDevice> LightSources
        {
            get { return lightSources; }
        }

        /// <summary>
        /// Shutters property.
        /// </summary>
        public List<Shutter> Shutters
        {
            get { return shutters; }
        }

        /// <summary>
        /// Cameras property.
        /// </summary>
        public List<Camera> Cameras
        {
            get { return cameras; }
        }

        /// <summary>
        /// ApoTomeHardware property.
        /// </summary>
        public ApoTomeHardware ApoTomeHardware
        {
            get { return this.apoTomeHardware; }
        }

        /// <summary>
        /// ApoTomeProcessing property.
        /// </summary>
        public ApoTomeProcessing ApoTomeProcessing
        {
            get { return this.apoTomeProcessing; }
        }

        /// <summary>
        /// LightSource property.
        /// </summary>
        public LightPathDevice LightSource
        {
            get { return lightSource; }

            set
            {
                // Reference comparison means assigning the same object raises no change
                // notification; only a different instance, including null in place of a device,
                // does.
                if (! object.ReferenceEquals(lightSource, value))
                {
                    lightSource = value;
                    OnPropertyChanged("LightSource");
                }
            }
        }

        /// <summary>
        /// Camera property.
        /// </summary>
        public Camera Camera
        {
            get { return camera; }

            set
            {
                // Same rule as LightSource: the Camera change notification is raised only when a
                // different instance is assigned.
                if (! object.ReferenceEquals(camera, value))
                {
                    camera = value;
                    OnPropertyChanged("Camera");
                }
            }
        }

        /// <summary>
        /// ObjectiveChanger property.
        /// </summary>
        public ObjectiveChanger ObjectiveChanger
        {
            get { return this.objectiveChanger; }
        }

        /// <summary>
        /// ReflectorChanger property.
        /// </summary>
        public ReflectorChanger ReflectorChanger
        {
            get { return this.reflectorChanger; }
        }

        /// <summary>
        /// Stage property.
        /// </summary>
        public Stage Stage
        {
            get { return this.stage; }
        }

        /// <summary>
        /// Focus property.
        /// </summary>
        public Focus Focus
        {
            get { return this.focus; }
        }

        /// <summary>
        /// Zoom property.
        /// </summary>
        public Zoom Zoom
        {
            get { return this.zoom; }
        }

        /// <summary>
        /// Colibri property.
        /// </summary>
        public Colibri Colibri
        {
            get { return this.colibri; }
        }

        /// <summary>
        /// ExternalFilterChanger property.
        /// </summary>
        public ReflectedLightExternalFilterChanger ExternalFilterChanger
        {
            get { return this.externalFilterChanger; }
        }

        /// <summary>
        /// FilterChanger1 property.
        /// </summary>
        public ReflectedLightFilterChanger1 FilterChanger1
        {
            get { return this.filterChanger1; }
        }

        /// <summary>
        /// FilterChanger2 property.
        /// </summary>
        public ReflectedLightFilterChanger2 FilterChanger2
        {
            get { return this.filterChanger2; }
        }

        /// <summary>
        /// SutterLambdaDG property.
        /// </summary>
        public SutterLambdaDG SutterLambdaDG
        {
            get { return this.sutterLambdaDG; }
        }

        /// <summary>
        /// Optovar property.
        /// </summary>
        public Optovar Optovar
        {
            get { return this.optovar; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Runs discovery in a fixed order: the sectioning hardware and processing devices, then
        /// light sources, shutters, cameras and the active camera, then the required reflector and
        /// objective changers, then the optional devices, and finally the hardware status check.
        /// Each required step returns a StopWizard result on failure, and the default result comes
        /// back only after every step passed.
        /// </summary>
        public InitializeWizardResult Initialize()
        {
            if (isInitialized)
            {
                return new InitializeWizardResult(WizardCallerHint.None, "The ApoTome wizard devices have already been initialized");
            }

            // Prefix for missing-device messages; the device ID that was looked up is appended to
            // it as it stands.
            var devicesLocalized = Localizer.Instance.GetString("ApoTomeWizard_ErrorMissingDevice", "The following device could not be found: ");
            var microscope = Microscope.Instance;
            this.lightSources.Clear();
            this.shutters.Clear();
            this.cameras.Clear();

            if (!microscope.HasDevice("ApoTome"))
            {
                return new InitializeWizardResult(WizardCallerHint.StopWizard, devicesLocalized + "ApoTome");
            }

            // The hardware object has to exist from here on because its ActualStatus decides the
            // final check of this method.
            this.apoTomeHardware = new ApoTomeHardware();
            this.apoTomeHardware.ConnectComplete();

            if (!microscope.HasDevice("ApoTomeProcessing"))
            {
                return new InitializeWizardResult(WizardCallerHint.StopWizard, devicesLocalized + "ApoTomeProcessing");
            }

            // Must be connected before the camera steps, which read its eligible camera list and
            // active camera and apply its parameters.
            this.apoTomeProcessing = new ApoTomeProcessing();
            this.apoTomeProcessing.ConnectComplete();

            // light source device
            foreach (var serial in Zenlelio.Micro.Devices.Microscope.Instance.DeviceIds)
            {
                // The as cast yields null for devices that are not light-path devices, and the
                // null test below skips them.
                var dev = Zenlelio.Micro.Devices.Microscope.Instance.GetDeviceByLocation(serial.Primary) as LightPathDevice;

                // A light source must be an emitter and have a predecessor in the reflected light
                // path; other devices are left out.
                if (dev != null &&
                    dev.Configuration.IsEmitter &&
                    dev.ReflectedLightPath.Predecessor != null)
                {
                    this.lightSources.Add(dev);
                }
            }

            if (lightSources.Count == 0)
            {
                return new InitializeWizardResult(
                    WizardCallerHint.StopWizard,
                    Localizer.Instance.GetString("ApoTomeWizard_ErrorNoLightSources", "No light sources found in the reflected light path."));
            }

            // The first light source found becomes the default selection; later changes go through
            // the LightSource setter.
            this.lightSource = lightSources[0];

            // shutter device
            foreach (var serial in Zenlelio.Micro.Devices.Microscope.Instance.DeviceIds)
            {
                var dev = Zenlelio.Micro.Devices.Microscope.Instance.GetDeviceByLocation(serial.Primary) as LightPathDevice;

                // Same scan as above, but it keeps shutters that have a reflected-light
                // predecessor; finding none is allowed and does not stop the wizard.
                if (dev != null &&
                    dev is Shutter &&
                    dev.ReflectedLightPath.Predecessor != null)
                {
                    this.shutters.Add(dev as Shutter);
                }
            }

            // camera devices
            var eligibleCameraList = this.apoTomeProcessing.ActualGenericCameraList;

            // A null list stops the wizard here; an empty list passes this test and stops later,
            // when no camera matches.
            if (null == eligibleCameraList)
            {
                return new InitializeWizardResult(
                    WizardCallerHint.StopWizard,
                    Localizer.Instance.GetString("ApoTomeWizard_ErrorEmptyGenericCameraList", "No cameras available that can be used by ApoTome."));
            }

            var encodedComponentIdList = new List<string>();
            // The list is read in pairs and only the first entry of each pair is kept: with 6
            // entries arraySize is 3 and entries 0, 2 and 4 are taken; with 5 entries only 0 and 2
            // are taken and the last one is dropped.
            var arraySize = eligibleCameraList.Count / 2;
            var position = 0;

            for (var index = 0; index < arraySize; index++)
            {
                encodedComponentIdList.Add(eligibleCameraList[position++]);
                position++;
            }

            var iad = AcquisitionDeviceManager.Instance.ImagingDevices;

            if (iad == null)
            {
                return new InitializeWizardResult(
                    WizardCallerHint.StopWizard,
                    Localizer.Instance.GetString("ApoTomeWizard_ErrorNoCamerasAvailable", "No cameras available"));
            }

            // An imaging device is kept when its component ID equals one of the extracted IDs, so
            // the order of cameras follows the imaging devices, not the eligible list.
            foreach (Camera cam in iad)
            {
                for (var index = 0; index < encodedComponentIdList.Count; index++)
                {
                    if (encodedComponentIdList[index] == cam.ComponentId.Id)
                    {
                        cameras.Add(cam);
                    }
                }
            }

            if (this.cameras.Count == 0)
            {
                return new InitializeWizardResult(
                    WizardCallerHint.StopWizard,
                    Localizer.Instance.GetString("ApoTomeWizard_ErrorEmptyGenericCameraList", "No cameras available that can be used by ApoTome."));
            }
 
            // An empty ID means the processing device has no active camera yet, so one is chosen
            // and applied below.
            var activeCamID = this.apoTomeProcessing.ActualGenericCamera;

            // If not set already, initialize with this the last used camera or pick the first from the list.
            // Usually, this device property is not used directly, but is nonetheless initialized in order
            // to make the ApoTome engine work in the proper configuration. Since the user is not really aware
            // of this property, we take the best shot at it, to choose for the user and in some cases the
            // result might even not make much sense.
            if (string.IsNullOrEmpty(activeCamID))
            {
                // The saved camera ID is preferred over the first matched camera; a saved ID that
                // is not among the matched cameras is still applied here but fails the lookup
                // further down.
                var camId = this.apoTomeProcessing.ActualSavedGenericCamera;

                if (string.IsNullOrEmpty(camId))
                {
                    camId = this.cameras[0].ComponentId.Id;
                }

                this.apoTomeProcessing.GenericCamera = camId;
                // The apply command runs asynchronously, so the new active camera is not readable
                // straight away.
                var comamnd = ApoTomeProcessing.GetApplyParametersFunction(false);
                comamnd.ExecuteAsync();
                activeCamID = string.Empty;

                // Polls up to 10 times, calling DispatcherHelper.DoEvents around a 100 ms sleep,
                // and stops as soon as an active ID appears, so the wait is about one second at
                // most plus event handling.
                for (var kick = 0; kick < 10; kick++)
                {
                    DispatcherHelper.DoEvents();
                    Thread.Sleep(100);
                    DispatcherHelper.DoEvents();
                    activeCamID = this.apoTomeProcessing.ActualGenericCamera;

                    if (!string.IsNullOrEmpty(activeCamID))
                    {
                        break;
                    }
                }
            }

            // Read again on every path, so an ID that was already set and one produced by the
            // polling loop go through the same checks.
            activeCamID = this.apoTomeProcessing.ActualGenericCamera;

            if (string.IsNullOrEmpty(activeCamID))
            {
                return new InitializeWizardResult(
                    WizardCallerHint.StopWizard,
                    Localizer.Instance.GetString("ApoTomeWizard_ErrorGenericCameraNotSelected", "Please select a camera for the ApoTome to work with and then restart the wizard."));
            }

            // The active ID must belong to one of the matched cameras; otherwise camera stays null
            // and the check below stops the wizard.
            foreach (var cam in this.cameras)
            {
                if (activeCamID == cam.ComponentId.Id)
                {
                    this.camera = cam;
                    break;
                }
            }

            if (null == this.camera)
            {
                return new InitializeWizardResult(
                    WizardCallerHint.StopWizard,
                    Localizer.Instance.GetString("ApoTomeWizard_ErrorGenericCameraNotSelected", "Please select a camera for the ApoTome to work with and then restart the wizard."));
            }

            // Reflector and objective changers are required; each is checked before it is created,
            // so a missing one stops the wizard with its device ID in the message.
            if (!microscope.HasDevice("MTBReflectorChanger"))
            {
                return new InitializeWizardResult(WizardCallerHint.StopWizard, devicesLocalized + "MTBReflectorChanger");
            }

            this.reflectorChanger = DeviceFactory.CreateInstance(ComponentIds.ReflectorChanger) as ReflectorChanger;
            this.reflectorChanger.ConnectComplete();

            if (!microscope.HasDevice("MTBObjectiveChanger"))
            {
                return new InitializeWizardResult(WizardCallerHint.StopWizard, devicesLocalized + "MTBObjectiveChanger");
            }

            this.objectiveChanger = new ObjectiveChanger();
            this.objectiveChanger.ConnectComplete();

            // Optional devices: each is created and connected only when present, and its
            // availability flag is set after ConnectComplete returns.
            if (microscope.HasDevice("MTBStage"))
            {
                this.stage = new Stage();
                this.stage.ConnectComplete();
                this.isStageAvailable = true;
            }

            if (microscope.HasDevice("MTBFocus"))
            {
                this.focus = new Focus();
                this.focus.ConnectComplete();
                this.isFocusAvailable = true;
            }

            if (microscope.HasDevice("MTBZoom"))
            {
                this.zoom = new Zoom();
                this.zoom.ConnectComplete();
                this.isZoomAvailable = true;
            }

            if (microscope.HasDevice("MTBFLLEDController"))
            {
                this.colibri = new Colibri();
                this.colibri.ConnectComplete();
                this.isColibriAvailable = true;
            }

            if (microscope.HasDevice("MTBRLSutterLambdaDGController"))
            {
                this.sutterLambdaDG = new SutterLambdaDG();
                this.sutterLambdaDG.ConnectComplete();
                this.isSutterLambdaDGAvailable = true;
            }

            // The filter changers are created through DeviceFactory by component ID, not through
            // their constructors.
            if (microscope.HasDevice("MTBRLExtFilterChanger"))
            {
                this.externalFilterChanger = DeviceFactory.CreateInstance(ComponentIds.RLExtFilterChanger) as ReflectedLightExternalFilterChanger;
                this.externalFilterChanger.ConnectComplete();
                this.isExternalFilterAvailable = true;
            }

            if (microscope.HasDevice("MTBRLFilterChanger1"))
            {
                this.filterChanger1 = DeviceFactory.CreateInstance(ComponentIds.RLFilterChanger1) as ReflectedLightFilterChanger1;
                this.filterChanger1.ConnectComplete();
                this.isFilter1Available = true;
            }

            if (microscope.HasDevice("MTBRLFilterChanger2"))
            {
                this.filterChanger2 = DeviceFactory.CreateInstance(ComponentIds.RLFilterChanger2) as ReflectedLightFilterChanger2;
                this.filterChanger2.ConnectComplete();
                this.isFilter2Available = true;
            }

            if (microscope.HasDevice("MTBOptovarChanger"))
            {
                this.optovar = new Optovar();
                this.optovar.ConnectComplete();
                this.isOptovarAvailable = true;
            }

            // The hardware status is checked last, after every device is connected; the three
            // unsupported states each stop the wizard with their own message, and any other status
            // counts as success.
            switch (this.apoTomeHardware.ActualStatus)
            {
                case Zenlelio.Micro.ApoTomeStatus.UnsupportedCameraAdapter:
                    return new InitializeWizardResult(
                        WizardCallerHint.StopWizard, 
                        Localizer.Instance.GetString("ApoTomeWizard_ErrorUnsupportedCameraAdapter", "Use a camera mounted to a 1.0x adapter and then restart the wizard."));
                case Zenlelio.Micro.ApoTomeStatus.ObjectiveUnsupported:
                    return new InitializeWizardResult(
                        WizardCallerHint.StopWizard, 
                        Localizer.Instance.GetString("ApoTomeWizard_ErrorUnsupportedObjective", "Please select a supported objective and then restart the wizard."));
                case Zenlelio.Micro.ApoTomeStatus.UnsupportedOptovar:
                    return new InitializeWizardResult(
                        WizardCallerHint.StopWizard, 
                        Localizer.Instance.GetString("ApoTomeWizard_ErrorUnsupportedOptovar", "Please select an optovar magnification of 1.0 and then restart the wizard."));
                default:
                    // The only place isInitialized becomes true, so a true IsInitialized means
                    // every step above passed.
                    this.isInitialized = true;
                    return new InitializeWizardResult();
            }
        }
        #endregion Methods
    }
}
