/*
 * Moves the grid focus to one position and reads back a sharpness value for it. ExecuteCore sends
 * an ApplyParameterCollectionsSync request for the ApoTome focus component and blocks until the
 * hardware reports completion. It then listens to the sniffer and blocks until the second
 * sharpness value arrives. Both waits are woken by event handlers that set AutoResetEvents. Every
 * outcome raises Completed; a timeout is signalled only by Sharpness being -1.
 */
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Diagnostics;
using System;
using System.Threading;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    /// <summary>
    /// This function makes the ApoTome set up the sharpness measurement.
    /// </summary>
    public class ApoTomeGridFocusFunction : FunctionBase
    {
        #region Private Constants

        /// <summary>
        /// Milliseconds allowed for each of the two waits, so one run can block for up to about 10
        /// seconds.
        /// </summary>
        private const int _TIMEOUT = 5000;
        /// <summary>
        /// Sharpness values counted after positioning; only the second one is kept.
        /// </summary>
        private const int _GRABCOUNT = 2;

        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(ApoTomeGridFocusFunction));

        #endregion Private Constants

        #region Private Fields

        /// <summary>
        /// Set by HardwareFunction_Completed when the focus move finishes.
        /// </summary>
        private AutoResetEvent positionEvent = new AutoResetEvent(false);
        /// <summary>
        /// Set by Sniffer_SharpnessValueAvailable once enough sharpness values have arrived.
        /// </summary>
        private AutoResetEvent sharpnessEvent = new AutoResetEvent(false);
        private int grabCounter;
        private DateTime positionSettledTime;

        #endregion Private Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the ApoTomeGridFocusFunction class.
        /// </summary>
        /// <param name="position">Focus scanner position</param>
        /// <param name="sniffer">Live image sniffer to use</param>
        public ApoTomeGridFocusFunction(Int32 position, ApoTomeGridFocusSniffer sniffer)
        {
            this.Position = position;
            this.Sniffer = sniffer;
            // Defaults to true; when false, the sharpness wait still happens but the result is
            // replaced by -1.
            this.ExecuteMeasure = true;
        }

        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// Gets or sets if the measure is executed after setPosition
        /// </summary>
        public Boolean ExecuteMeasure { get; set; }

        /// <summary>
        /// Gets or sets the grid focus scanner position.
        /// </summary>
        public Int32 Position { get; set; }

        /// <summary>
        /// Gets the sharpness value.
        /// </summary>
        public Double Sharpness { get; set; }

        /// <summary>
        /// Gets or sets the live image sniffer to use.
        /// </summary>
        public ApoTomeGridFocusSniffer Sniffer { get; set; }

        #endregion Public Properties

        #region Protected Methods

        /// <summary>
        /// Execute focus function
        /// </summary>
        protected override void ExecuteCore()
        {
            // reset events
            this.positionEvent.Reset();
            // Clears signals left over from an earlier run so the waits below only react to this
            // run.
            this.sharpnessEvent.Reset();

            // define lambda parameters
            Parameter lambdaParameter = new Parameter("Position", this.Position);
            ParameterCollection parameterCollectionCurrent =
                new ParameterCollection(ComponentIds.ApoTomeFocus, lambdaParameter);
            ParameterCollectionGroup lambdaParameterCollectionGroup =
                new ParameterCollectionGroup(parameterCollectionCurrent);

            // execute lambda change
            ServiceRequest request = new ServiceRequest(typeof(ApoTomeGridFocusFunction).Name, "ApplyParameterCollectionsSync", lambdaParameterCollectionGroup);
            HardwareFunction setFunction = new HardwareFunction(request);
            // Subscribing before ExecuteAsync ensures an immediate completion still sets
            // positionEvent.
            setFunction.Completed += this.HardwareFunction_Completed;
            setFunction.ExecuteAsync();

            // wait for hardware to settle
            bool signalOK = this.positionEvent.WaitOne(ApoTomeGridFocusFunction._TIMEOUT);
            // Detach after the wait on both paths, so a late completion cannot signal a later run.
            setFunction.Completed -= this.HardwareFunction_Completed;

            // check for timeout
            if (!signalOK)
            {
                // On a positioning timeout the move is cancelled and Sharpness becomes -1;
                // Completed is still raised so a waiting caller continues.
                setFunction.Cancel();
                this.positionEvent.Reset();
                this.sharpnessEvent.Reset();
                this.Sharpness = -1;
                log.DebugFormat("[Apot] ApoTomeGridFocusFunction: TIMEOUT WHEN SETTING THE GRIDFOCUS POSITION: Position={0}, Sharpness={1}", this.Position, this.Sharpness);
                this.OnCompleted(new Zenlelio.Micro.FunctionCompletedEventArgs(this, null, false, null));
                return;
            }

            // record settle time
            this.positionSettledTime = System.DateTime.Now;

            // initialize grab counter
            this.grabCounter = _GRABCOUNT;

            // attach sniffer
            this.Sniffer.SharpnessValueAvailable += this.Sniffer_SharpnessValueAvailable;

            // wait for live image calculation
            bool acquisitionOK = this.sharpnessEvent.WaitOne(ApoTomeGridFocusFunction._TIMEOUT);

            // detach sniffer
            this.Sniffer.SharpnessValueAvailable -= this.Sniffer_SharpnessValueAvailable;

            // check for timeout
            if (!acquisitionOK)
            {
                // Timeout while waiting for sharpness: same -1 result and completion as a
                // positioning timeout, without cancelling anything.
                this.positionEvent.Reset();
                this.sharpnessEvent.Reset();
                this.Sharpness = -1;
                log.DebugFormat("[Apot] ApoTomeGridFocusFunction: TIMEOUT WHEN WAITING FOR A VALID LIVE IMAGE: Position={0}, Sharpness={1}", this.Position, this.Sharpness);
                this.OnCompleted(new Zenlelio.Micro.FunctionCompletedEventArgs(this, null, false, null));
                return;
            }

            // The measured value is discarded here after the wait, not skipped.
            if (this.ExecuteMeasure == false)
            {
                this.Sharpness = -1;
            }

            // Completed is raised before the final resets; the resets clear signals that arrived
            // after the waits ended.
            this.OnCompleted(new Zenlelio.Micro.FunctionCompletedEventArgs(this, null, false, null));

            // reset events to avoid unlock and block
            this.positionEvent.Reset();
            this.sharpnessEvent.Reset();
        }

        /// <summary>
        /// HardwareFunction completed
        /// </summary>
        private void HardwareFunction_Completed(object sender, FunctionCompletedEventArgs e)
        {
            this.positionEvent.Set();
        }

        /// <summary>
        /// grabCounter is set before this handler is attached. With _GRABCOUNT 2, the first value
        /// lowers it to 1 and is ignored; the second lowers it to 0, stores Sharpness and signals.
        /// Further values arriving before detaching keep the counter at 0, overwrite Sharpness and
        /// set the signal again.
        /// </summary>
        private void Sniffer_SharpnessValueAvailable(object sender, ApoTomeGridFocusEventArgs e)
        {
            this.grabCounter--;
            if (grabCounter <= 0)
            {
                this.grabCounter = 0;
                this.Sharpness = e.Sharpness;
                this.sharpnessEvent.Set();
            }
        }

        #endregion Protected Methods
    }
}
