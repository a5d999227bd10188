/*
 * Exposes a wait block's message text for binding by casting the base view model's block to
 * WaitBlock and reading or writing its MessageText.
 */
using Zenlelio.Micro.Acquisition;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
    /// <summary>
    /// Provides the view model to wait block settings.
    /// </summary>
    public class WaitBlockViewModel : ExperimentBlockViewModel
    {
        /// <summary>
        /// Gets or sets the experiment block.
        /// </summary>
        /// <value>The experiment block.</value>
        public new WaitBlock ExperimentBlock
        {
            // The cast throws InvalidCastException if the base holds a block of another type.
            get { return (WaitBlock)base.ExperimentBlock; }
            set { base.ExperimentBlock = value; }
        }

        /// <summary>
        /// Gets or sets the message text with variables.
        /// </summary>
        /// <value>The message text with variables.</value>
        public string MessageText
        {
            get
            {
                // With no block, reads return an empty string and writes are dropped.
                if (this.ExperimentBlock != null)
                {
                    return this.ExperimentBlock.MessageText;
                }
                return string.Empty;
            }
            set
            {
                // Writes only when the text actually differs.
                if (this.ExperimentBlock != null && value != this.ExperimentBlock.MessageText)
                {
                    this.ExperimentBlock.MessageText = value;
                }
            }
        }
    }
}
