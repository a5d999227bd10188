/*
 * Aligns along the channel dimension by fixing it as the register dimension. Each subset must hold
 * at least two images and have a first image large enough for the available memory before the base
 * computes pyramid levels. Unlike the time and z-stack variants, the too-few-images message names
 * only the dimension and no channel.
 */
using CyriTix;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// This function aligns channels in a multidimensional image.
    /// </summary>
    [Function("ChannelAlignment", "This function aligns channels in a multidimensional image.")]
    public sealed class ChannelAlignment : RigidRegistrationTemplate
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ChannelAlignment"/> class.
        /// </summary>
        public ChannelAlignment()
            : base(ImageDimension.C)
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
            // Zero or one image along the channel dimension leaves nothing to align, so an input
            // exception is thrown.
            if (slices < 2)
            {
                string message = Localizer.Instance.GetString("Registration_InsufficientEntitiesWithDimension", "Not enough images in dimension {0} available.");
                throw new ImageProcessingInputException(Name, string.Format(message, RegisterDimension.ToLocalizedString()));
            }

            // Give error message if too small for calculation
            int[] pyramidLevel = RegistrationHelper.GetMaxLevelGivenRam(inputSubset[0].Bounds, ProcessingDimension);
            // A second returned element of zero for the first image's bounds is reported as an
            // image that is too small.
            if (pyramidLevel[1] == 0)
            {
                string msgText = Localizer.Instance.GetString("Registration_ImageTooSmallWithDimension", "Image must be larger than 10 pixel/voxel in any dimension of {0}.");
                throw new ImageProcessingInputException(Name, string.Format(msgText, RegisterDimension.ToLocalizedString()));
            }

            return base.GetPyramidLevels(inputSubset);
        }
    }
}
