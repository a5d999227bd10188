// Stand-in for the device host's hardware autofocus: keeps its parameters; a run finds the focus at once on the simulated stand, with full signal quality.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class HardwareAutofocus : LightPathDevice
    {
        private HardwareAutofocusParameters autofocusParameters;

        public HardwareAutofocus()
        {
        }

        public HardwareAutofocus(ComponentId componentId)
            : base(componentId)
        {
        }

        /// <summary>
        /// The autofocus parameters, written as target parameters of the device.
        /// </summary>
        public HardwareAutofocusParameters AutofocusParameters
        {
            get
            {
                if (autofocusParameters == null)
                {
                    autofocusParameters = new HardwareAutofocusParameters(
                        name => GetParameterValue(TargetParameters, name, GetParameterValue(ActualParameters, name, null)),
                        (name, value) => SetParameterValue(TargetParameters, name, value));
                }

                return autofocusParameters;
            }
        }

        public AutofocusStatus ActualStatus
        {
            get
            {
                AutofocusStatus status;
                string text = GetParameterValue(ActualParameters, "Status", null);
                return text != null && System.Enum.TryParse(text, out status) ? status : AutofocusStatus.Standby;
            }
        }

        /// <summary>
        /// Signal quality of the last run in percent.
        /// </summary>
        public double ActualSignalQuality
        {
            get { return ActualStatus == AutofocusStatus.Finished ? 100.0 : 0.0; }
        }

        public bool ActualIsPeriodicallyRunning
        {
            get { return GetParameterValue(ActualParameters, "IsPeriodicallyRunning", false); }
        }

        public void StartAutofocus()
        {
            SetParameterValue(TargetParameters, "Status", AutofocusStatus.Finished.ToString());
            Apply();
        }

        public void StopAutofocus()
        {
            SetParameterValue(TargetParameters, "Status", AutofocusStatus.Standby.ToString());
            Apply();
        }

        public void StartAutofocusPeriodically()
        {
            SetParameterValue(TargetParameters, "IsPeriodicallyRunning", true);
            Apply();
        }

        public void StopAutofocusPeriodically()
        {
            SetParameterValue(TargetParameters, "IsPeriodicallyRunning", false);
            Apply();
        }
    }
}
