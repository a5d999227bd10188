/*
 * Presents an execute block in the designer's block list and passes its hardware setting name and
 * asynchronous flag straight through to the block. With no block assigned, reads return an empty
 * string and false, and writes are dropped. Setters skip values equal to the current ones, so
 * repeated assignments from ExperimentDesignerViewModel do not touch the block.
 */
namespace Zenlelio.Micro.Acquisition.ViewModels
{
    /// <summary>
    /// VIewModel for an execute block item shown in the list box of the ExperimentSetupControl.
    /// </summary>
    public class ExecuteBlockViewModel : ExperimentBlockViewModel
    {
        #region Constructors
        #endregion

        #region Properties

        #region Model Properties

        /// <summary>
        /// Gets or sets the Model property Model. (ExperimentBlock)
        /// </summary>
        public ExecuteBlock ExperimentBlock
        {
            // Expects the base to hold an ExecuteBlock or null; any other block type makes the
            // cast throw.
            get { return (ExecuteBlock)base.ExperimentBlock; }
            set { base.ExperimentBlock = value; }
        }

        /// <summary>
        /// Gets or sets the model property HardwareSettingName. Name of the HardwareSetting to apply when executing the block.
        /// </summary>
        public string HardwareSettingName
        {
            // An empty string, not null, is returned when no block is assigned.
            get { return (this.ExperimentBlock != null) ? this.ExperimentBlock.HardwareSettingName : string.Empty; }
            set
            {
                // Uses string equality, so assigning the same name leaves the block untouched.
                if (this.ExperimentBlock != null && value != this.ExperimentBlock.HardwareSettingName)
                {
                    this.ExperimentBlock.HardwareSettingName = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the hardware setting are applied asynchronously.
        /// </summary>
        public bool IsAsynchronous
        {
            // Reads false when no block is assigned, so the designer's IsAsynchronous shows false
            // for an empty view model.
            get { return (this.ExperimentBlock != null && this.ExperimentBlock.IsAsynchronous); }
            set
            {
                if (this.ExperimentBlock != null && value != this.ExperimentBlock.IsAsynchronous)
                {
                    this.ExperimentBlock.IsAsynchronous = value;
                }
            }
        }
        #endregion
        #endregion
    }
}
