/*
 * Pass-through extractor that never splits a pixel into components: it reports one image for every
 * conversion and accepts every conversion. Callers such as GeneratorExecuter therefore always
 * build a single image, and extraction copies the source rectangle as a whole into the target.
 */
namespace Zenlelio.Micro.Processing.Components
{
    using System;
    using System.Windows;
    using CyriTix;
    using CyriTix.Primitives;

#pragma warning disable 672

    #region NonSplittingComponentExtractor
    /// <summary>
    /// Identity-like <see cref="IPixelComponentExtractor"/> which always converts and thus does not extract the main component.
    /// </summary>
    [Obsolete("Use IPixelComponentExtractor2 instead.")]
    public sealed class NonSplittingComponentExtractor : IPixelComponentExtractor
    {
        internal NonSplittingComponentExtractor()
        {
        }

        /// <summary>
        /// Gets the singleton instance.
        /// </summary>
        public static IPixelComponentExtractor Instance => instance.Value;

        /// <inheritdoc/>
        public void ExtractComponentPixels(ImageAccessor sourceImage, Int32Rect sourceRect, int pixelComponentIndex, Image2d target)
        {
            // Only index 0 passes, because GetNumberOfImages always returns 1.
            if (pixelComponentIndex < 0 || pixelComponentIndex >= this.GetNumberOfImages(sourceImage.PixelType, target.PixelType))
            {
                throw new ArgumentOutOfRangeException(nameof(pixelComponentIndex));
            }

            var sourceBounds = new SubsetBounds(sourceRect);
            // The source rectangle lands at the target's origin with its full width and height,
            // converted to the target's pixel type, stride and buffer size.
            var targetRect = new Int32Rect(0, 0, sourceRect.Width, sourceRect.Height);
            var sourcePosition = Int32Rect.Empty;
            var targetPosition = Int32Rect.Empty;

            sourceImage.CopyPixelsToBuffer(sourceBounds, sourcePosition, target.GetDataBuffer(), target.BufferSize, target.Stride, target.PixelType, targetRect, targetPosition);
        }

        /// <inheritdoc/>
        public int GetNumberOfImages(PixelType pixelType, PixelType resultPixelType) => 1;

        /// <inheritdoc/>
        public bool SupportsConversion(PixelType pixelType, PixelType resultPixelType) => true;

        /// <summary>
        /// Lazy creates the shared instance on first access, while the internal constructor still
        /// allows other instances within the assembly.
        /// </summary>
        private static readonly Lazy<NonSplittingComponentExtractor> instance = new Lazy<NonSplittingComponentExtractor>(() => new NonSplittingComponentExtractor());
    }
    #endregion
#pragma warning restore 672
}
