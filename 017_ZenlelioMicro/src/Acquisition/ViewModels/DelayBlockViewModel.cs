/*
 * Presents a delay block in the designer's block list and passes its duration and time unit
 * straight through to the block. The view model itself keeps no copy of these values. With no
 * block assigned, the getters return 0 and the setters do nothing. A value equal to the current
 * one is not written, so the block sees only real changes.
 */
namespace Zenlelio.Micro.Acquisition.ViewModels
{
    /// <summary>
    /// VIewModel for a delay block item shown in the list box of the ExperimentSetupControl.
    /// </summary>
    public class DelayBlockViewModel : ExperimentBlockViewModel
    {
        #region Constructors
        #endregion

        #region Properties

        #region Model Properties

        /// <summary>
        /// Gets or sets the Model property Model. (ExperimentBlock)
        /// </summary>
        public DelayBlock ExperimentBlock
        {
            // The cast expects base.ExperimentBlock to hold a DelayBlock or null; any other block
            // type makes this getter throw.
            get { return (DelayBlock)base.ExperimentBlock; }
            set { base.ExperimentBlock = value; }
        }

        /// <summary>
        /// Gets or sets the Model property Duration. (Duration of the delay block)
        /// </summary>
        public double Duration
        {
            get { return (this.ExperimentBlock != null) ? this.ExperimentBlock.Duration : 0; }
            set
            {
                // The block is written only when the value differs, so setting the same duration,
                // as ExperimentDesignerViewModel does, leaves the block untouched.
                if (this.ExperimentBlock != null && value != this.ExperimentBlock.Duration)
                {
                    this.ExperimentBlock.Duration = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the Model property Unit. (Time Unit of the delay block)
        /// </summary>
        public TimeUnit Unit
        {
            get
            {
                // With no block assigned, the enum value 0 is returned.
                return (this.ExperimentBlock != null) ? this.ExperimentBlock.Unit : 0;
            }
            set
            {
                // Like Duration, only a changed unit is written to the block.
                if (this.ExperimentBlock != null && value != this.ExperimentBlock.Unit)
                {
                    this.ExperimentBlock.Unit = value;
                }
            }
        }
        #endregion
        #endregion
    }
}
