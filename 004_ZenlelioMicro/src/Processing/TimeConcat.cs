using CyriTix;
using Zenlelio.Micro.Reflection;



namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// TimeConcatenation processing function class.
    /// </summary>
    [Function("TimeConcatenate", "Concatenates two images or image series in the time dimension.")]
    [ImageProcessing(2, 1, AffectedImageParts.Pixels | AffectedImageParts.ImageMetadata, SupportedImageTypes = SupportedImageTypes.IImage, CanProcessMultiBlockImages = false, CanProcessRois = false,
        CanProcessInPlace = true)]
    public sealed class TimeConcat : ConcatBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TimeConcat"/> class.
        /// </summary>
        public TimeConcat() : base(ImageDimension.T)
        {

        }
    }
}
