/*
 * Specializes content fusion to fuse across the channels of an image. The constructor fixes the
 * fusion dimension to Channel, and OnInputChanged marks the input as changed. The next
 * UpdateMetadata then inspects the new input's bounds once: a multi-channel image resets the
 * dimension to Channel, while a single-channel image with more than two dimensions only logs a
 * warning. PreExecuteOverride refuses any processing dimension other than the channel index.
 */
using System.Linq;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Fuses, in focus, a multi-dimensional image by executing the 2D function
    /// on each slice in the main image and in each remain image
    /// </summary>
    [FunctionAttribute("ChannelFusion", "Performs 'extended depth of time'.")]
    public class ChannelFusion : ContentFusion
    {
        /// <summary>
        /// Indicates whether the input has changed.
        /// </summary>
        private bool inputChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="ChannelFusion" /> class.
        /// </summary>
        public ChannelFusion() : base()
        {
            this.Metadata["Dimension3rd"].ShowAll = ShowAllMode.IfNot3d;
            this.Metadata["StackAlignment"].Text = Localizer.Instance.GetString("StackAlignment", "Channel alignment");
            this.Dimension3rd = ThirdProcessingDimension.C;
        }

        /// <summary>
        /// Updates all necessary properties
        /// </summary>
        public override void UpdateMetadata()
        {
            // Start with properties for 3d view cube.
            base.UpdateMetadata();

            // Update only if inputs have changed.
            if (this.inputChanged)
            {
                // The flag is cleared first, so the bounds are inspected once per input change.
                this.inputChanged = false;
                IImage input = this.Input;
                SubsetBounds bounds = input == null ? null : input.Bounds.Clone();

                if (bounds != null)
                {
                    // A single-channel image with more than two dimensions only raises a warning
                    // and keeps the current dimension; a plain 2D single-channel image is passed
                    // over silently.
                    if (!bounds.IsMultiChannel && bounds.Dimensionality > 2)
                    {
                        Diagnostics.LocalEventLog.Instance.Add(new Diagnostics.UserInformation(Diagnostics.UserInformationType.Warning, "Image is not multi-channel!"));
                    }
                    else if (bounds.IsMultiChannel)
                    {
                        this.Dimension3rd = ThirdProcessingDimension.C;
                    }
                }
            }
        }

        /// <summary>
        /// Performs pre execute processing.
        /// </summary>
        protected override void PreExecuteOverride()
        {
            base.PreExecuteOverride();

            // Do not process planes.
            if (this.ProcessingDimension != ImageDimension.C && this.ProcessingDimension != 0)
            {
                // Any processing dimension other than the channel index or the zero value is
                // rejected with an input-size error.
                throw ProcessingExceptionHelper.WrongInputSize(ToString(), ImageDimension.C, 1, "> 1");
            }
        }

        /// <summary>
        /// called when the input of function has changed
        /// </summary>
        protected override void OnInputChanged()
        {
            this.inputChanged = true;

            base.OnInputChanged();
        }

        /// <summary>
        /// Loads from XML core.
        /// </summary>
        /// <param name="storage">The storage.</param>
        protected override void LoadFromXmlCore(IXStorage storage)
        {
            base.LoadFromXmlCore(storage);
            // Clearing the flag after loading makes the next UpdateMetadata skip the input check,
            // so settings read from storage are not overridden by an input change raised during
            // loading.
            this.inputChanged = false;
        }
    }
}
