/*
 * The pixel type rule that OutputPixelTypeAttribute states for a primitive's output.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    public enum OutputPixelTypes
    {
        /// <summary>
        /// The output has the pixel type of the input.
        /// </summary>
        SameAsInput
    }
}
