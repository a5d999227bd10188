// Stand-in for the service's autofocus compound component: it runs the autofocus device of the microscope stand-in with the parameters and the camera it was given and answers with the run's result (whether the focus was found, where the focus stands, the message of a failed run).
using Zenlelio.Micro.Components.Mtb;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Compounds;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.Components.Compounds
{
    public class Autofocus : MtbComponent
    {
        private AutofocusParameters autofocusParameters;
        private HardwareAutofocusParameters hardwareAutofocusParameters;
        private SoftwareAutofocusParameters softwareAutofocusParameters;

        public Autofocus(string componentId, Zenlelio.Micro.Devices.Compounds.Autofocus autofocus, SubHardwareManager manager)
            : base(componentId, autofocus, manager)
        {
        }

        private Zenlelio.Micro.Devices.Compounds.Autofocus AutofocusDevice
        {
            get { return (Zenlelio.Micro.Devices.Compounds.Autofocus)Device; }
        }

        public bool IsControllable
        {
            get { return Device.IsAlive; }
        }

        public bool IsHardwareAutofocusControllable
        {
            get { return AutofocusDevice.IsHardwareAutofocusAlive; }
        }

        public bool IsSoftwareAutofocusControllable
        {
            get { return AutofocusDevice.IsSoftwareAutofocusAlive; }
        }

        /// <summary>
        /// The camera parameters the software autofocus takes its images with.
        /// </summary>
        public ParameterCollection CameraParameters { get; private set; }

        public void SetAutofocusParameters(AutofocusParameters autofocusParameters, HardwareAutofocusParameters hardwareAutofocusParameters, SoftwareAutofocusParameters softwareAutofocusParameters)
        {
            this.autofocusParameters = autofocusParameters;
            this.hardwareAutofocusParameters = hardwareAutofocusParameters;
            this.softwareAutofocusParameters = softwareAutofocusParameters;
        }

        public void SetCamera(string cameraId, ParameterCollection cameraParameters)
        {
            AutofocusDevice.ActiveCamera = string.IsNullOrEmpty(cameraId) ? null : Zenlelio.Micro.ComponentId.FromString(cameraId);
            CameraParameters = cameraParameters;
        }

        /// <summary>
        /// Runs the autofocus and waits for its end.
        /// </summary>
        public AutofocusResponse Start()
        {
            AutofocusFinishedEventArgs finished = null;
            System.EventHandler<AutofocusFinishedEventArgs> handler = (sender, e) => finished = e;
            AutofocusDevice.Completed += handler;
            try
            {
                AutofocusDevice.Start(autofocusParameters, hardwareAutofocusParameters, softwareAutofocusParameters);
            }
            finally
            {
                AutofocusDevice.Completed -= handler;
            }

            AutofocusResponse response = finished != null && finished.AutofocusResponse != null ? finished.AutofocusResponse : new AutofocusResponse(null);
            response.FocusFound = finished != null && finished.FocusFound;
            response.FocusResultMessage = finished == null ? "The autofocus did not end." : finished.Error ?? string.Empty;
            Zenlelio.Micro.Devices.Mtb.Focus focus = Microscope.Instance.GetDeviceById(ComponentIds.Focus) as Zenlelio.Micro.Devices.Mtb.Focus;
            if (focus != null)
            {
                response.FocusPosition = focus.ActualPosition;
            }

            return response;
        }
    }
}
