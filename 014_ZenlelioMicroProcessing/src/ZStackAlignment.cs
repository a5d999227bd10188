/*
 * Aligns along the z-stack dimension by fixing it as the register dimension. Before the base
 * computes pyramid levels, each subset must hold at least two images along the dimension, and its
 * first image must be large enough for the available memory. Failures throw localized input
 * exceptions naming the dimension, and for too few images also the channel.
 */
using CyriTix;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// This function aligns z-stacks in a multidimensional image.
    /// </summary>
    [Function("ZStackAlignment", "This function aligns z-stacks in a multidimensional image.")]
    public sealed class ZStackAlignment : RigidRegistrationTemplate
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ZStackAlignment"/> class.
        /// </summary>
        public ZStackAlignment()
            : base(ImageDimension.Z)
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
            // A subset with fewer than two z images cannot be aligned and is rejected before any
            // level computation.
            if (slices < 2)
            {
                string message = Localizer.Instance.GetString("Registration_InsufficientEntitiesWithDimensionAndChannel", "Not enough images in dimension {0} of channel {1} available.");
                // The one-based channel index, for example "2" for StartC 1, is used unless a
                // container provides the channel's display name.
                string channelName = (inputSubset[0].Bounds.StartC + 1).ToString(); // channel: starts with 1
                if (inputSubset[0].Container != null)
                {
                    channelName = inputSubset[0].Container.Metadata.DisplaySetting.Channels[inputSubset[0].Bounds.StartC].Name;
                }

                throw new ImageProcessingInputException(Name, string.Format(message, RegisterDimension.ToLocalizedString(), channelName));
            }

            // Give error message if too small for calculation
            int[] pyramidLevel = RegistrationHelper.GetMaxLevelGivenRam(inputSubset[0].Bounds, ProcessingDimension);
            // Only the first image's bounds feed the memory-based level check, and a second
            // element of zero stops processing.
            if (pyramidLevel[1] == 0)
            {
                string msgText = Localizer.Instance.GetString("Registration_ImageTooSmallWithDimension", "Image must be larger than 10 pixel/voxel in any dimension of {0}.");
                throw new ImageProcessingInputException(Name, string.Format(msgText, RegisterDimension.ToLocalizedString()));
            }

            return base.GetPyramidLevels(inputSubset);
        }
    }
}
