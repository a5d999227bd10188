// Stand-in for the device host's autofocus compound (software autofocus on the camera image, hardware autofocus when the stand has one): keeps the parameters it is sent; a run on the simulated stand finds the focus at the current focus position at once.
using System;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Devices.Mtb;

namespace Zenlelio.Micro.Devices.Compounds
{
    public class Autofocus : LightPathDevice
    {
        private AutofocusParameters autofocusParameters = new AutofocusParameters();
        private HardwareAutofocusParameters hardwareAutofocusParameters = new HardwareAutofocusParameters();
        private SoftwareAutofocusParameters softwareAutofocusParameters = new SoftwareAutofocusParameters();

        public Autofocus()
            : this(ComponentIds.Autofocus)
        {
        }

        public Autofocus(ComponentId componentId)
            : base(componentId)
        {
        }

        /// <summary>
        /// Raised when a run ends: focus found, canceled by Stop, or failed.
        /// </summary>
        public event EventHandler<AutofocusFinishedEventArgs> Completed;

        public AutofocusParameters AutofocusParameters
        {
            get { return autofocusParameters; }
        }

        public HardwareAutofocusParameters HardwareAutofocusParameters
        {
            get { return hardwareAutofocusParameters; }
        }

        public SoftwareAutofocusParameters SoftwareAutofocusParameters
        {
            get { return softwareAutofocusParameters; }
        }

        /// <summary>
        /// The camera whose images the software autofocus rates.
        /// </summary>
        public ComponentId ActiveCamera { get; set; }

        /// <summary>
        /// The software autofocus needs only the focus drive and a camera: it is there while the device is.
        /// </summary>
        public bool IsSoftwareAutofocusAlive
        {
            get { return IsAlive; }
        }

        /// <summary>
        /// The hardware autofocus is there when the stand has a live hardware autofocus device.
        /// </summary>
        public bool IsHardwareAutofocusAlive
        {
            get
            {
                Device hardwareAutofocus = Microscope.Instance.GetDeviceById(ComponentIds.HardwareAutofocus);
                return IsAlive && hardwareAutofocus != null && hardwareAutofocus.IsAlive;
            }
        }

        /// <summary>
        /// A run ends within Start on the simulated stand, so none is running between calls.
        /// </summary>
        public bool ActualIsRunning
        {
            get { return false; }
        }

        public bool ActualIsSoftwareAutofocusRunning
        {
            get { return false; }
        }

        public bool ActualIsHardwareAutofocusRunning
        {
            get { return false; }
        }

        /// <summary>
        /// Starts a run with the parameters last set.
        /// </summary>
        public void Start()
        {
            Start(autofocusParameters, hardwareAutofocusParameters, softwareAutofocusParameters);
        }

        /// <summary>
        /// Starts a run with the given parameters (kept as the device's parameters). The simulated
        /// stand has no defocus, so the run ends at once with the focus found where it is.
        /// </summary>
        public void Start(AutofocusParameters autofocusParameters, HardwareAutofocusParameters hardwareAutofocusParameters, SoftwareAutofocusParameters softwareAutofocusParameters)
        {
            this.autofocusParameters = autofocusParameters ?? this.autofocusParameters;
            this.hardwareAutofocusParameters = hardwareAutofocusParameters ?? this.hardwareAutofocusParameters;
            this.softwareAutofocusParameters = softwareAutofocusParameters ?? this.softwareAutofocusParameters;
            if (!IsAlive)
            {
                RaiseCompleted(new AutofocusFinishedEventArgs(false, false, "Autofocus not available"));
                return;
            }

            RaiseCompleted(new AutofocusFinishedEventArgs(true, false, string.Empty));
        }

        /// <summary>
        /// Cancels a running run: none runs between calls on the simulated stand.
        /// </summary>
        public void Stop()
        {
        }

        /// <summary>
        /// Back to fresh parameters.
        /// </summary>
        public new void ResetParameters()
        {
            base.ResetParameters();
            autofocusParameters = new AutofocusParameters();
            hardwareAutofocusParameters = new HardwareAutofocusParameters();
            softwareAutofocusParameters = new SoftwareAutofocusParameters();
        }

        private void RaiseCompleted(AutofocusFinishedEventArgs e)
        {
            Completed?.Invoke(this, e);
        }
    }
}
