/*
 * Scans the grid focus from MinPosition to MaxPosition in StepSize increments, measuring sharpness
 * at each position. For every position it runs an ApoTomeGridFocusFunction and blocks until that
 * function completes. The first measurement does not advance the position, so MinPosition is
 * measured twice and only the second result is reported. Each reported result raises
 * SharpnessAvailable. Cancellation stores an OperationCanceledException in LastError and ends the
 * scan.
 */
using System;
using System.Threading;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    /// <summary>
    /// This function measures the sharpness value for a range of grid focus positions.
    /// </summary>
    public class ApoTomeGridFocusScanFunction : FunctionBase
    {
        #region Private Fields

        /// <summary>
        /// Set by GridFocusFunction_Completed when the function for the current position finishes.
        /// </summary>
        private AutoResetEvent positionEvent = new AutoResetEvent(false);

        #endregion Private Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the ApoTomeGridFocusScanFunction class.
        /// </summary>
        /// <param name="minPosition">Minimum grid focus value</param>
        /// <param name="maxPosition">Maximum grid focus value</param>
        /// <param name="stepSize">Grid focus position step size</param>
        /// <param name="sniffer">Live image sniffer</param>
        public ApoTomeGridFocusScanFunction(Int32 minPosition, Int32 maxPosition, Int32 stepSize, ApoTomeGridFocusSniffer sniffer)
        {
            this.MinPosition = minPosition;
            this.MaxPosition = maxPosition;
            this.StepSize = stepSize;
            this.Sniffer = sniffer;
        }

        #endregion Constructors

        #region Public Events

        /// <summary>
        /// Fires when the sharpness measurement at the given focus position is completed.
        /// </summary>
        public event EventHandler<ApoTomeGridFocusEventArgs> SharpnessAvailable;

        #endregion Public Events

        #region Public Properties

        /// <summary>
        /// Gets or sets the grid focus minimum value.
        /// </summary>
        public Int32 MinPosition { get; set; }

        /// <summary>
        /// Gets or sets the grid focus maximum value.
        /// </summary>
        public Int32 MaxPosition { get; set; }

        /// <summary>
        /// Gets or sets the grid focus position step size.
        /// </summary>
        public Int32 StepSize { get; set; }

        /// <summary>
        /// Gets or sets the live image sniffer to use.
        /// </summary>
        public ApoTomeGridFocusSniffer Sniffer { get; set; }

        #endregion Public Properties

        #region Protected Methods

        /// <summary>
        /// Execute focus function.
        /// </summary>
        protected override void ExecuteCore()
        {
            // to skip the first measurement after the apo focus was set
            System.Boolean firstMeasurement = true;

            // Clears a signal left from an earlier scan.
            this.positionEvent.Reset();

            // loop through all positions
            int position = this.MinPosition;
            // Example: Min 0, Max 10, Step 5 measures 0 (discarded), 0, 5 and 10, giving three
            // events. With StepSize 0 or less the position never passes MaxPosition, so only
            // cancellation ends the loop.
            while (position <= this.MaxPosition)
            {
                // cancel pending
                if (this.CancellationPending)
                {
                    // Checked once per position, so cancellation takes effect before the next move
                    // starts.
                    this.LastError = new OperationCanceledException();
                    return;
                }

                // function for positioning and measuring
                ApoTomeGridFocusFunction func = new ApoTomeGridFocusFunction(position, this.Sniffer);

                // wait for completion
                func.Completed += this.GridFocusFunction_Completed;
                // The Completed handler is attached before starting, so a fast completion is not
                // missed.
                func.ExecuteAsync();
                // The wait is unbounded because ApoTomeGridFocusFunction always completes after
                // its own two 5000 ms waits.
                this.positionEvent.WaitOne();
                func.Completed -= this.GridFocusFunction_Completed;

                // ignore first measurement succeeding a grid focus step
                if (firstMeasurement == true)
                {
                    // The position stays unchanged, so the next iteration repeats the same
                    // position.
                    firstMeasurement = false;
                }
                else
                {
                    // raise event to client
                    if (this.SharpnessAvailable != null)
                    {
                        // The reported sharpness is -1 when the inner function timed out or
                        // skipped measuring.
                        this.SharpnessAvailable(this, new ApoTomeGridFocusEventArgs(position, func.Sharpness, null));
                    }

                    // Advance only after a reported measurement.
                    position += this.StepSize;
                }
            }
        }

        /// <summary>
        /// Wakes the scan loop waiting in ExecuteCore.
        /// </summary>
        private void GridFocusFunction_Completed(object sender, FunctionCompletedEventArgs e)
        {
            this.positionEvent.Set();
        }

        #endregion Protected Methods
    }
}
