/*
 * Aligns along the time dimension by fixing it as the register dimension. Before the base computes
 * pyramid levels, each subset is checked: it must hold at least two images along that dimension,
 * and its first image must be large enough for the available memory. Each failed check throws an
 * ImageProcessingInputException with a localized message naming the dimension, and for too few
 * images also the channel.
 */
using CyriTix;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// This function aligns time points in a multidimensional image.
    /// </summary>
    [Function("TimelapseAlignment", "This function aligns time points in a multidimensional image.")]
    [ImageProcessing(1, 1, AffectedImageParts.Unspecified, CanProcessInPlace = false)]
    public sealed class TimelapseAlignment : RigidRegistrationTemplate
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TimelapseAlignment"/> class.
        /// </summary>
        public TimelapseAlignment()
            : base(ImageDimension.T)
        {
        }

        /// <summary>
        /// Gets the pyramid levels.
        /// </summary>
        /// <param name="inputSubset">The input subset.</param>
        /// <returns>The pyramid levels for a given subset.</returns>
        protected override int GetPyramidLevels(ImageAccessorCollection inputSubset)
        {
            int slices = inputSubset.Count;
            // With fewer than two images there is nothing to align against, so processing stops
            // here.
            if (slices < 2)
            {
                string message = Localizer.Instance.GetString("Registration_InsufficientEntitiesWithDimensionAndChannel", "Not enough images in dimension {0} of channel {1} available.");
                // The channel name falls back to the one-based index, so a StartC of 0 is reported
                // as "1", and it is replaced by the display-setting name when a container is
                // present.
                string channelName = (inputSubset[0].Bounds.StartC + 1).ToString(); // channel: starts with 1
                if (inputSubset[0].Container != null)
                {
                    channelName = inputSubset[0].Container.Metadata.DisplaySetting.Channels[inputSubset[0].Bounds.StartC].Name;
                }

                throw new ImageProcessingInputException(Name, string.Format(message, RegisterDimension.ToLocalizedString(), channelName));
            }

            // Give error message if too small for calculation
            int[] pyramidLevel = RegistrationHelper.GetMaxLevelGivenRam(inputSubset[0].Bounds, ProcessingDimension);
            // Only the first image's bounds are checked, and a second returned element of zero is
            // reported as an image that is too small.
            if (pyramidLevel[1] == 0)
            {
                string msgText = Localizer.Instance.GetString("Registration_ImageTooSmallWithDimension", "Image must be larger than 10 pixel/voxel in any dimension of {0}.");
                throw new ImageProcessingInputException(Name, string.Format(msgText, RegisterDimension.ToLocalizedString()));
            }

            // Only subsets that pass both checks reach the base level computation.
            return base.GetPyramidLevels(inputSubset);
        }
    }
}
