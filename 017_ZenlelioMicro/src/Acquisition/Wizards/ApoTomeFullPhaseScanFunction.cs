/*
 * Scans a series of phase differences. It builds a list of grating positions around 2047 in which
 * neighbours differ by startDelta, then startDelta + stepDelta, and so on, with alternating
 * direction, and then walks the list once. At each position it applies the hardware setting,
 * starts the sniffer and waits. The sniffer's deltaPhase and brightnessValue reach the loop
 * through shared fields and an AutoResetEvent. Every position after the first yields one
 * BrightnessValueAvailable event. The function completes after the last position, on cancellation
 * or on a timeout.
 */
using System;
using System.Threading;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    public class ApoTomeFullPhaseScanFunction : FunctionBase
    {
        #region private fields

        /// <summary>
        /// Maximum wait in milliseconds for a sniffer event before the scan stops.
        /// </summary>
        private const int _TIMEOUT = 5000; // 5s
        // GratingOprimization
        private const int _NEUTRAL = 2047;
        private const int _MINIMUM = 1;
        private const int _MAXIMUM = 4096;
        /// <summary>
        /// Upper bound that endDelta is checked against.
        /// </summary>
        private const int _MAXRANGE = 4095;

        private ApoTomeWizardDevices devices;
        private ApoTomeFullPhaseSniffer sniffer;
        private int deltaPhase;
        /// <summary>
        /// Filled by Sniffer_BrightnessValueAvailable and read by the loop after the wait returns.
        /// </summary>
        private double brightnessValue;

        private AutoResetEvent hardwareEvent = new AutoResetEvent(false);
        private AutoResetEvent snifferLiveImageEvent = new AutoResetEvent(false);
        private AutoResetEvent snifferBrightnessValueEvent = new AutoResetEvent(false);

        // Startwert
        private int startDelta;
        // Endwert
        private int endDelta;
        // Schrittweite
        private int stepDelta;

        #endregion

        public ApoTomeFullPhaseScanFunction(ApoTomeWizardDevices devices, ApoTomeFullPhaseSniffer sniffer,
                                            int startDelta, int endDelta, int stepDelta)
        {
            this.devices = devices;
            this.sniffer = sniffer;
            this.startDelta = startDelta;
            this.endDelta = endDelta;
            this.stepDelta = stepDelta;
            this.DoMeasure = true;
        }

        public event EventHandler<ApoTomeFullPhaseEventArgs> BrightnessValueAvailable;
        public int FullPhase { get; private set; }
        public bool DoMeasure { get; set; }

        protected override void ExecuteCore()
        {
            // Drops signals left from an earlier run, so the first wait cannot succeed on stale
            // data.
            this.hardwareEvent.Reset();
            this.snifferLiveImageEvent.Reset();
            this.snifferBrightnessValueEvent.Reset();

            // Just to be, sure stop sniffing.
            this.sniffer.Stop();

            int[] positions;
            int i;
            // Anzahl der Messungen in diesem Durchlauf.
            int iRuns;

            // Accepts only 0 <= startDelta <= endDelta <= 4095 with a positive step; any other
            // input completes at once without moving the grating.
            if (startDelta >= 0 &
                endDelta <= _MAXRANGE & startDelta <= endDelta &
                stepDelta > 0)
            {
                int deltaValue;

                // delta1 ^= startDelta, also von der Mitte absolute weit weg.
                deltaValue = startDelta;

                // Number of positions including the reference: start 100, end 120 and step 10 give
                // 3; end 130 gives 4.
                iRuns = (endDelta - startDelta) / stepDelta + 1;
                int delta1; // first measure point, "1. Vollphase"
                // Pulls delta1 below 2047 by half a difference so that the positions straddle the
                // centre; for an even count, half of startDelta + stepDelta is used. With 3 runs
                // delta1 is 2047 - 50 = 1997; with 4 runs it is 2047 - 55 = 1992.
                if (iRuns % 2 == 0)
                {
                    delta1 = _NEUTRAL - (deltaValue + stepDelta) / 2;
                }
                else
                {
                    delta1 = _NEUTRAL - deltaValue / 2;
                }
                // Folgende Positionen im Wechsel. Z.B. 1 = +50, 2 = -50, 3 = +55, ...
                positions = new int[iRuns];
                // Trace for 4 runs: 1992, 2092, 1982, 2102. Neighbours differ by 100, 110 and 120
                // with alternating sign.
                positions[0] = delta1;
                if (iRuns > 1)
                    positions[1] = delta1 + deltaValue; // vorher einfach delta2
                int sign = -1; // für alle weiteren Signaturen
                for (i = 2; i < iRuns; i++)
                {
                    // Steps alternately down and up by stepDelta from the position two places
                    // back, so each consecutive difference grows by stepDelta.
                    positions[i] = positions[i - 2] + sign * stepDelta;
                    sign = -sign;
                }


            } else
            {
                OnCompleted(new FunctionCompletedEventArgs(this, this.LastError, this.CancellationPending, null));
                return;
            }

            // Ab hier mit Saugvorrichtung erstmal wörtlich von ApoTomeFullPhaseFunction übernehmen.
            bool hasSendLastValue = false;
            // Same wait-and-report cycle as the two-position function, walking the computed list
            // once.
            i = 0;
            while (true)
            {
                if (this.CancellationPending)
                    break;

                int phasePosition = positions[i];
                this.devices.ApoTomeHardware.PhasePosition = phasePosition;

                var applyParameterFunction = this.devices.ApoTomeHardware.GetApplyParametersFunction(false);
                applyParameterFunction.Execute();

                DateTime testDate = DateTime.Now;
                if (this.CancellationPending)
                    break;

                // Reset values
                this.brightnessValue = -1;
                this.deltaPhase = -1;

                bool wasSignaled;
                // The first position only waits for a fresh live image and reports nothing.
                if (i == 0)
                {
                    // start the sniffer and wait for the image event
                    this.sniffer.LiveImageAvailable += Sniffer_LiveImageAvailable;
                    this.sniffer.Start(testDate, phasePosition); // new image
                    // 2014-05-22 hard to say where it happens, but suddenly the app freezes, when this task was
                    // not signaled within a timeout, so timeout value 5s
                    wasSignaled = snifferLiveImageEvent.WaitOne(_TIMEOUT);
                    // Handlers are attached only around each wait, so sniffer events outside it do
                    // not set this function's handles.
                    this.sniffer.LiveImageAvailable -= Sniffer_LiveImageAvailable;
                }
                else
                {
                    // start the sniffer and wait for the brightness value event
                    // Here the start is differen, because we are not expecting a new image (only position is new!)
                    sniffer.BrightnessValueAvailable += Sniffer_BrightnessValueAvailable;
                    sniffer.Start(testDate, phasePosition);
                    // The handler fills deltaPhase and brightnessValue before setting this handle,
                    // so they are valid once WaitOne returns true.
                    wasSignaled = this.snifferBrightnessValueEvent.WaitOne(_TIMEOUT);
                    sniffer.BrightnessValueAvailable -= Sniffer_BrightnessValueAvailable;
                }

                // A timeout stops the scan just as cancellation does.
                if (!wasSignaled || this.CancellationPending)
                    break;

                // Each position after the first reports the difference and brightness the sniffer
                // delivered for it.
                if (!hasSendLastValue)
                {
                    // first values so far
                    if (i > 0 && this.DoMeasure && this.BrightnessValueAvailable != null)
                        this.BrightnessValueAvailable(this, new ApoTomeFullPhaseEventArgs(this.deltaPhase, this.brightnessValue));
                }

                i++;
                // Reaching the end of the list on the first pass breaks out of the loop, so each
                // position is visited once.
                if (i >= iRuns)
                {
                    if (!hasSendLastValue)
                    {
                        hasSendLastValue = true;
                        break;
                    }

                    i = iRuns - 2;
                }
            }

            // Reached on normal end, cancellation and timeout alike; only cancellation is passed
            // on to listeners.
            this.OnCompleted(new FunctionCompletedEventArgs(this, this.LastError, this.CancellationPending, null));
        }

        private void Sniffer_LiveImageAvailable(object sender, EventArgs e)
        {
            this.snifferLiveImageEvent.Set();
        }

        private void Sniffer_BrightnessValueAvailable(object sender, ApoTomeFullPhaseEventArgs e)
        {
            // Copies the payload before Set, so the waiting loop never reads a half-written pair.
            this.deltaPhase = e.DeltaPhase;
            this.brightnessValue = e.BrightnessValue;

            this.snifferBrightnessValueEvent.Set();
        }

    }
}
