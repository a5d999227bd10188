/*
 * Moves the grating back and forth between two phase positions that are one full phase apart and
 * centred on position 2047, and reports the brightness the sniffer measures after each move to the
 * second position. ExecuteCore sets the hardware position, starts the sniffer and blocks on an
 * AutoResetEvent that the sniffer's event handler sets. The handler and the loop share the
 * deltaPhase and brightnessValue fields. The loop keeps alternating until it is cancelled or a
 * wait times out. Only the first pair raises BrightnessValueAvailable, after which LastValueSent
 * marks that the value has been delivered.
 */
using System;
using System.Threading;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    public class ApoTomeFullPhaseFunction : FunctionBase
    {
        /// <summary>
        /// Maximum wait in milliseconds for a sniffer event; when it expires the loop ends instead
        /// of blocking for good.
        /// </summary>
        private const int _TIMEOUT = 5000; // 5s

        private ApoTomeWizardDevices devices;
        private ApoTomeFullPhaseSniffer sniffer;
        /// <summary>
        /// Distance between the two positions in hardware steps, fixed by the constructor.
        /// </summary>
        private int fullPhase;
        private int deltaPhase;
        /// <summary>
        /// Written by Sniffer_BrightnessValueAvailable and read by ExecuteCore once the wait
        /// returns, so the wait handle orders this handoff.
        /// </summary>
        private double brightnessValue;

        private AutoResetEvent hardwareEvent = new AutoResetEvent(false);
        private AutoResetEvent snifferLiveImageEvent = new AutoResetEvent(false);
        private AutoResetEvent snifferBrightnessValueEvent = new AutoResetEvent(false);

        public ApoTomeFullPhaseFunction(ApoTomeWizardDevices devices, ApoTomeFullPhaseSniffer sniffer, int fullPhase)
        {
            this.devices = devices;
            this.sniffer = sniffer;
            this.fullPhase = fullPhase;
            this.DoMeasure = true;
        }

        public event EventHandler<ApoTomeFullPhaseEventArgs> BrightnessValueAvailable;

        /// <summary>
        /// This event is use to signal that the last value has been available
        /// so it can be collected and displayed
        /// </summary>
        public event EventHandler LastValueSent;

        public bool DoMeasure { get; set; }

        protected override void ExecuteCore()
        {
            // Clears any signal left over from an earlier run, such as a handler that fired after
            // a previous wait had timed out, so the first WaitOne cannot return at once.
            hardwareEvent.Reset();
            snifferLiveImageEvent.Reset();
            snifferBrightnessValueEvent.Reset();

            // Just to be, sure stop sniffing.
            this.sniffer.Stop();
            // Centres the pair on 2047: a fullPhase of 400 gives delta1 1847 and delta2 2247. A
            // fullPhase of 4094 or more would put delta1 below 1, so it is clamped to 1.
            int delta1 = 2047 - this.fullPhase / 2;
            if (delta1 < 1)
                delta1 = 1;

            int delta2 = delta1 + this.fullPhase;

            // Both positions must lie in 1..4096; fullPhase 5000 gives 1 and 5001, so the function
            // completes without moving the grating.
            if (delta1 < 1 ||
                delta1 > 4096 ||
                delta2 < 1 ||
                delta2 > 4096)
            {
                OnCompleted(new FunctionCompletedEventArgs(this, this.LastError, this.CancellationPending, null));
                return;
            }

            int[] positions = new int[] {
                delta1,
                delta2,
            };

            // Index into positions: 0 is the reference position and 1 the shifted one.
            int i = 0;
            int maxSteps = 2;
            // Set once the first pair has been measured; after that the grating keeps moving but
            // no further values are reported.
            bool hasSendLastValue = false;
            i = 0;
            while (true)
            {
                if (this.CancellationPending)
                    break;

                int phasePosition = positions[i];
                this.devices.ApoTomeHardware.PhasePosition = phasePosition;

                var applyParameterFunction = this.devices.ApoTomeHardware.GetApplyParametersFunction(false);
                applyParameterFunction.Execute();

                // The timestamp is taken after the parameters have been applied and is handed to
                // the sniffer together with the position.
                DateTime testDate = DateTime.Now;



                if (this.CancellationPending)
                    break;

                // Reset values
                this.brightnessValue = -1;
                // -1 marks that no value has arrived yet for this step.
                this.deltaPhase = -1;

                bool wasSignaled;
                // At the reference position only a fresh live image is awaited, and no value is
                // reported for it.
                if (i == 0)
                {
                    // start the sniffer and wait for the image event
                    this.sniffer.LiveImageAvailable += Sniffer_LiveImageAvailable;
                    this.sniffer.Start(testDate, phasePosition); // new image
                    // 2014-05-22 hard to say where it happens, but suddenly the app freezes, when this task was
                    // not signaled within a timeout, so timeout value 5s
                    wasSignaled = snifferLiveImageEvent.WaitOne(_TIMEOUT);
                    // Subscribing before Start means an event raised right away is not missed.
                    // Unsubscribing after the wait keeps later sniffer events from setting this
                    // function's handle.
                    this.sniffer.LiveImageAvailable -= Sniffer_LiveImageAvailable;
                }
                else
                {
                    // start the sniffer and wait for the brightness value event
                    // Here the start is differen, because we are not expecting a new image (only position is new!)
                    sniffer.BrightnessValueAvailable += Sniffer_BrightnessValueAvailable;
                    sniffer.Start(testDate, phasePosition);
                    // The handler copies deltaPhase and brightnessValue before it sets this
                    // handle, so both are filled once WaitOne returns true.
                    wasSignaled = snifferBrightnessValueEvent.WaitOne(_TIMEOUT);
                    sniffer.BrightnessValueAvailable -= Sniffer_BrightnessValueAvailable;
                }
                // A timeout ends the loop just as cancellation does, so a missing sniffer event
                // cannot hang the function.
                if (!wasSignaled || this.CancellationPending)
                    break;

                // Values are reported only on the first pass and only for the shifted position, i
                // > 0.
                if (!hasSendLastValue)
                {
                    // first values so far
                    if (i > 0 && this.DoMeasure && this.BrightnessValueAvailable != null)
                        this.BrightnessValueAvailable(this, new ApoTomeFullPhaseEventArgs(this.deltaPhase, this.brightnessValue));
                }

                i++;
                if (i >= maxSteps)
                {
                    if (!hasSendLastValue)
                    {
                        hasSendLastValue = true;

                        // the last value is collected, so send this event, to signal that the last value has been transported
                        if (this.LastValueSent != null)
                            this.LastValueSent(this, EventArgs.Empty);
                    }

                    // Wraps back to index 0, so the grating keeps alternating between the two
                    // positions until cancellation or a timeout.
                    i = maxSteps - 2;
                }
            }
            // the last chance to signal that the last value has been send
            if (!hasSendLastValue && this.LastValueSent != null)
                this.LastValueSent(this, EventArgs.Empty);
        }

        private void Sniffer_LiveImageAvailable(object sender, EventArgs e)
        {
            snifferLiveImageEvent.Set();
        }

        private void Sniffer_BrightnessValueAvailable(object sender, ApoTomeFullPhaseEventArgs e)
        {
            // Stores the payload before Set, so the waiting loop reads complete values.
            this.deltaPhase = e.DeltaPhase;
            this.brightnessValue = e.BrightnessValue;

            snifferBrightnessValueEvent.Set();
        }

    }
}
