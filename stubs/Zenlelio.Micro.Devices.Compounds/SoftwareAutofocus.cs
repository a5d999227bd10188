// Stand-in for the device host's software (image based) autofocus device: keeps the parameters it is sent; a run on the simulated stand finds the focus at the current focus position at once.
using System;

namespace Zenlelio.Micro.Devices.Compounds
{
    public class SoftwareAutofocus : LightPathDevice
    {
        private SoftwareAutofocusParameters autofocusParameters = new SoftwareAutofocusParameters();

        public SoftwareAutofocus()
            : this(ComponentIds.SoftwareAutofocus)
        {
        }

        public SoftwareAutofocus(ComponentId componentId)
            : base(componentId)
        {
        }

        /// <summary>
        /// Raised when a run begins.
        /// </summary>
        public event EventHandler Started;

        /// <summary>
        /// Raised when a run ends: focus found, or failed.
        /// </summary>
        public event EventHandler<AutofocusFinishedEventArgs> Completed;

        public SoftwareAutofocusParameters AutofocusParameters
        {
            get { return autofocusParameters; }
        }

        /// <summary>
        /// A run ends within StartAutofocus on the simulated stand, so none is running between calls.
        /// </summary>
        public bool ActualIsRunning
        {
            get { return false; }
        }

        /// <summary>
        /// Starts a run with the parameters last set.
        /// </summary>
        public void StartAutofocus()
        {
            StartAutofocus(autofocusParameters);
        }

        /// <summary>
        /// Starts a run with the given parameters (kept as the device's parameters). The simulated
        /// stand has no defocus, so the run ends at once with the focus found where it is.
        /// </summary>
        public void StartAutofocus(SoftwareAutofocusParameters parameters)
        {
            autofocusParameters = parameters ?? autofocusParameters;
            Started?.Invoke(this, EventArgs.Empty);
            AutofocusFinishedEventArgs e = IsAlive
                ? new AutofocusFinishedEventArgs(true, false, string.Empty)
                : new AutofocusFinishedEventArgs(false, false, "Autofocus not available");
            Completed?.Invoke(this, e);
        }

        /// <summary>
        /// Cancels a running run: none runs between calls on the simulated stand.
        /// </summary>
        public void StopAutofocus()
        {
        }

        /// <summary>
        /// Back to fresh parameters.
        /// </summary>
        public new void ResetParameters()
        {
            base.ResetParameters();
            autofocusParameters = new SoftwareAutofocusParameters();
        }
    }
}
