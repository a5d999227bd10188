/*
 * Produces previews of an image-processing function from a lower-resolution level of its input
 * image when that image stores several scales. GetPreviewFunction looks for exactly one input
 * image and asks CreateStandaloneImageFromPyramid for a new document built only from the
 * sub-blocks at the nearest scale at or above the request. It then swaps that document into the
 * function's input property. The chosen scale comes back by ref and is used to shrink the region
 * of interest, realign the output image's blocks and scale every property marked with
 * ScalesWithAttribute for X or Y. The adjusted function and scale then go to
 * DefaultPreviewProvider, which builds the preview itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Zenlelio.Micro.Document;
using CyriTix;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Reflection
{
    /// <summary>
    /// An IPreviewProvider that creates previews based on the input image pyramid structure
    /// </summary>
    public class ImagePyramidPreviewProvider : IPreviewProvider
    {
        /// <summary>
        /// One instance shared by all calls; every preview, pyramid-based or not, ends by
        /// delegating to it.
        /// </summary>
        private static readonly DefaultPreviewProvider defpp = new DefaultPreviewProvider();

        #region IPreviewProvider Members

        /// <summary>
        /// Get a preview of the function that is constrained to scale and roi and takes advantage of the input image pyramid structure
        /// </summary>
        /// <param name="function">an image processing function to create a preview of</param>
        /// <param name="scale">the scale of the preview, must lie in [0, 1]</param>
        /// <param name="roiBounds">the region of interest in pyramid highest (1.0) resolution space</param>
        /// <param name="token">CancellationToken for asynchronous preview processing</param>
        /// <returns>A function that is guaranteed to be a subset of  roiBounds, that shouldn't have more than scale * roiBounds points in each dimension, and that shares properties with the input function</returns>
        public GeneralizedFunction GetPreviewFunction(GeneralizedFunction function, double scale, SubsetBounds roiBounds, CancellationToken token)
        {
            // Arguments are validated before any property of the function is changed.
            DefaultPreviewProvider.CheckArgs(function, scale, roiBounds);

            var funcClone = function;
            // The pyramid path is taken only when exactly one property is an input image; with
            // none or several, the function goes to the default provider untouched.
            IFunctionProperty[] inputImageProperties = funcClone.FunctionProperties.Where(FunctionPropertyExtensions.IsInputImage).ToArray();
            if (1 == inputImageProperties.Length)
            {
                ImageDocument inputImageDocument = inputImageProperties[0].Value as ImageDocument;
                if (null != inputImageDocument)
                {
                    // The document's full bounds are passed, so blocks anywhere in the image are
                    // candidates regardless of roiBounds.
                    SubsetBounds orgSubset = inputImageDocument.Bounds.Clone();

                    // Attempting to use the Image Pyramid image to generate the preview
                    ImageDocument standAloneImage = CreateStandaloneImageFromPyramid(inputImageDocument, orgSubset, token, ref scale);
                    // CreateStandaloneImageFromPyramid either returns a document, which is empty
                    // after cancellation, or throws, so this branch is taken even when
                    // cancellation was requested.
                    if (null != standAloneImage)
                    {
                        // If the standAloneImage exists, replace the inputImage's value with it
                        inputImageProperties[0].Value = standAloneImage;
                        roiBounds.ValidM = false;

                        // Also scale any ROI that was passed in due to the new input image having its own scale and offsets
                        SubsetBounds bounds = inputImageDocument.Bounds;
                        // Only the original document's start is kept, so ScaleXY scales the roi
                        // relative to the image origin rather than to zero.
                        SubsetBounds offsetXY = new SubsetBounds { StartX = bounds.StartX, StartY = bounds.StartY, };
                        ScaleXY(roiBounds, scale, offsetXY);

                        // replace the output image property's value (if one exists) with the new scaled image so that the displayer will
                        // have the proper scale and be positioned correctly.
                        ImageDocument outputImage = funcClone.FunctionProperties
                            .Where(FunctionPropertyExtensions.IsOutputImage)
                            .Select(p => p.Value as ImageDocument)
                            .FirstOrDefault();

                        // The output image is realigned against the new input's bounds, which are
                        // now in the chosen level's pixel space.
                        FixOutputImageInitialization(outputImage, standAloneImage.Bounds);


                        // scale all properties with the computed scale factor
                        if (scale < 1.0 && !token.IsCancellationRequested)
                        {
                            // At scale 1.0 no value would change, so scaling is skipped; it is
                            // also skipped once cancellation is requested.
                            ScalePropertyValues(function, scale, token);
                        }
                    }
                }
            }

            // After the pyramid path, scale holds the chosen pyramid scale rather than the
            // requested one, and roiBounds has been rescaled to match it.
            var ret = defpp.GetPreviewFunction(funcClone, scale, roiBounds, token);
            return ret;
        }

        /// <summary>
        /// To make sure that ROI is enabled (if enabled on the source image) the output image needs to be initialized to be
        /// the same bounds as the image and if so the output image need to be adjusted if it has an offset
        /// </summary>
        /// <param name="output"></param>
        /// <param name="bounds"></param>
        private static void FixOutputImageInitialization([CanBeNull] ImageDocument output, [NotNull] SubsetBounds bounds)
        {
            // Nothing is done when there is no output image or when it already has the same bounds
            // as the new input.
            if (null != output && !output.Bounds.Matches(bounds))
            {
                output.RecalculateBounds();
                SubsetBounds outputBounds = output.Bounds.Clone();
                SubsetBounds boundsClone = bounds.Clone();

                // this is a little tricky.  if the bounds are the same except for an offset (without considering any negative offsets) 
                // then the data block should be offset by the difference.  if the bounds are different in any way other than a regular offset
                // then the data block should be cleared.
                outputBounds.OffsetNegative(outputBounds);
                // Both copies are shifted by their own start, so the comparison below looks at
                // sizes only and ignores where each one begins.
                boundsClone.OffsetNegative(boundsClone);

                if (outputBounds.Matches(boundsClone))
                {
                    // offsetXY becomes the difference between the target bounds and the output's
                    // current bounds; each block moves by it, so existing data keeps its place
                    // relative to the new image.
                    SubsetBounds offsetXY = bounds.Clone();
                    offsetXY.OffsetNegative(output.Bounds);
                    foreach (ImageSubBlock subBlock in output.SubBlocks)
                    {
                        subBlock.Bounds.Offset(offsetXY);
                    }
                }
                else
                {
                    // With a different size, the old pixel data cannot be repositioned, so it is
                    // dropped.
                    output.SubBlocks.Clear();
                }
                // Bounds are recomputed from the moved or emptied blocks.
                output.RecalculateBounds();
            }
        }

        /// <summary>
        /// Tries to extract an Image Pyramid from the input document and create an ImageDocument from that
        /// </summary>
        /// <param name="document">any IImageContainer (such as an ImageDocument)</param>
        /// <param name="bounds">the subset to get the image from</param>
        /// <param name="token">a CancellationToken for asynchrous operation</param>
        /// <param name="scale">the desired scale, which must not be greater than 1.0.  on return it holds the smallest scale available in the image
        /// that is not below the desired scale, or the desired scale if no such scale exists
        /// </param>
        /// <returns>an image document built from the sub-blocks of document at the chosen scale</returns>
        private static ImageDocument CreateStandaloneImageFromPyramid(IImageContainer document, SubsetBounds bounds, CancellationToken token, ref double scale)
        {
            // Relative tolerance for matching block scales to the chosen scale: 1% of that scale.
            const double epsilon = .01;

            if (scale > 1.0)
            {
                throw new ArgumentOutOfRangeException("scale");
            }

            double desiredScale = scale;

            // Blocks from every pyramid level inside bounds are returned; the filtering by scale
            // happens below.
            var imgAccessor = document.CreateAccessor(bounds);
            var subblocks = imgAccessor.GetSubBlocks();

            // set the scale to whatever the smallest scale is that is >= the desired scale
            scale = subblocks.Select(b => b.Scale).OrderBy(s => s).FirstOrDefault(s => s >= desiredScale);

            // if scale is still 0, then the desired scale is larger than any scale in the image.  Extrapolate.
            if (scale == 0.0)
            {
                // Example: block scales 1.0, 0.5 and 0.25 with a desired 0.3 give 0.5, the
                // smallest scale not below the request. If no scale reaches the request,
                // FirstOrDefault yields 0 and the desired scale is used unchanged, so only blocks
                // within 1% of it are kept.
                scale = desiredScale;
            }

            // For a chosen scale of 0.5 the band runs from 0.495 to 0.505, which absorbs small
            // rounding in stored block scales.
            double upper = scale + epsilon * scale, lower = scale - epsilon * scale;

            // Cancellation ends this sequence early, leaving only the blocks taken before it.
            IEnumerable<ImageSubBlock> subblocksAtScale = subblocks.Where(b => b.Scale <= upper && b.Scale >= lower)
                .Select(b => b.ShallowClone()).TakeWhile(item => !token.IsCancellationRequested);


            // The query runs once here, so the blocks edited in the next loop are the same objects
            // later added to the new document; enumerating the query again would clone fresh,
            // unedited blocks.
            var choosenSublocks = new ImageSubBlockCollection();
            foreach (var block in subblocksAtScale)
            {
                choosenSublocks.Add(block);
            }

            var offsetXY = new SubsetBounds { StartX = document.Bounds.StartX, StartY = document.Bounds.StartY };
            foreach (var subBlock in choosenSublocks.TakeWhile(item => !token.IsCancellationRequested))
            {
                // set the offsets to be where they should be in the raw image, shift them based on the document's offset and set PyramidType to none

                SubsetBounds bds = subBlock.Bounds;
                // Scaling by the block's own scale moves its position from full-resolution space
                // into that level's pixel space.
                ScaleXY(bds, subBlock.Scale, offsetXY);
                // set the sizes of the sub-block to its pixel size
                bds.SizeX = subBlock.PixelBounds.SizeX;
                // Sizes come from the block's pixel bounds, so they match the stored data exactly
                // instead of a truncated product from ScaleXY.
                bds.SizeY = subBlock.PixelBounds.SizeY;

                // The new document holds a single level, so its blocks are no longer marked as
                // pyramid levels.
                subBlock.PyramidType = PyramidType.None;
            }

            ImageMetadataStore metadata = document.Metadata.Clone();
            var newDoc = new ImageDocument();
            // On cancellation an empty document is returned instead of null, so the caller still
            // replaces its input image with it.
            if (token.IsCancellationRequested)
            {
                return newDoc;
            }

            try
            {
                newDoc.SubBlocks.Add(choosenSublocks);

                // Recalculate the bounds and sync the metadata
                newDoc.RecalculateBounds();
                newDoc.SetMetadata(metadata);

                return newDoc;
            }
            catch
            {
                // The partly built document is disposed before rethrowing, because the caller
                // never receives it.
                newDoc.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Scales one property in place. When the core function overrides multichannel properties,
        /// each per-channel value in the metadata is scaled first; the property's own value is then
        /// scaled in every case.
        /// </summary>
        private static void ScalePropertyValue(GeneralizedFunction function, IFunctionProperty prop, double scale, CancellationToken token)
        {
            // Null when the property has no range metadata; ScaleValue then neither snaps nor
            // clamps.
            var rangeMeta = prop.Metadata.ValueMetadata as RangeMetadata;
            object value = prop.Value;
            if (FunctionPropertyExtensions.IsMultichannelParameter(prop))
            {
                ImageProcessingFunction imageProcFunc = function.CoreFunction as ImageProcessingFunction;
                if (null != imageProcFunc && imageProcFunc.HasMultiChannelPropertiesOverride())
                {
                    var ippf = prop.Metadata as ImageProcessingFunctionPropertyMetadata;
                    if (null != ippf)
                    {
                        for (int i = 0; i < ippf.MultiChannelValues.Count; i++)
                        {
                            if (token.IsCancellationRequested)
                            {
                                break;
                            }

                            ippf.MultiChannelValues[i] = ScaleValue(ippf.MultiChannelValues[i], scale, prop.PropertyType, rangeMeta);
                        }

                        prop.Value = value;
                    }
                }
            }

            prop.Value = ScaleValue(prop.Value, scale, prop.PropertyType, rangeMeta);
        }

        /// <summary>
        /// Only properties whose ScalesWithAttribute names X or Y are scaled, and the same factor
        /// applies to either dimension.
        /// </summary>
        private static void ScalePropertyValues(GeneralizedFunction function, double scale, CancellationToken token)
        {
            var props = from prop in function.FunctionProperties
                        let scaledWith = GetScalesWithAttribute(prop)
                        where scaledWith != null && (ImageDimension.X == scaledWith.Dimension || ImageDimension.Y == scaledWith.Dimension)
                        select prop;

            // Once cancellation is requested, the remaining properties are skipped and those
            // already processed keep their scaled values.
            foreach (var prop in props.TakeWhile(prop => !token.IsCancellationRequested))
            {
                ScalePropertyValue(function, prop, scale, token);
            }
        }

        #endregion

        #region Private Utility Methods

        /// <summary>
        /// Inherited attributes are included; returns null when the property has none.
        /// </summary>
        private static ScalesWithAttribute GetScalesWithAttribute(IFunctionProperty prop)
        {
            return prop.GetCustomAttributes(typeof(ScalesWithAttribute), true).Cast<ScalesWithAttribute>().FirstOrDefault();
        }

        /// <summary>
        /// Multiplies by scale, snaps to the range's step grid when discrete, clamps to the range,
        /// then converts to the property's type. Example: 7 at scale 0.5 is 3.5; with minimum 0 and
        /// step 2 that is round(1.75) = 2 steps, giving 4.
        /// </summary>
        private static object ScaleValue(object value, double scale, Type propertyType, RangeMetadata rangeMeta)
        {
            double scaled = value is double ? (double)value : Convert.ToDouble(value);
            scaled *= scale;

            var discrete = false;
            // The NaN defaults make both clamp comparisons below false, so without range metadata
            // the value is not clamped.
            var minimum = double.NaN;
            var maximum = double.NaN;
            var smallChange = double.NaN;
            if (null != rangeMeta)
            {
                discrete = rangeMeta.IsDiscrete;
                smallChange = rangeMeta.SmallChange;
                minimum = rangeMeta.Minimum;
                maximum = rangeMeta.Maximum;
            }

            // discrete can only be true when rangeMeta is non-null, so reading SmallChange here is
            // safe; a step of zero skips snapping and avoids division by zero.
            if (discrete && rangeMeta.SmallChange > 0)
            {
                scaled -= minimum;
                scaled /= smallChange;
                scaled = Math.Round(scaled);
                scaled *= smallChange;
                scaled += minimum;
            }

            // Snapping can push the value past a bound, so clamping runs after it.
            if (maximum < scaled)
            {
                scaled = maximum;
            }
            else if (minimum > scaled)
            {
                scaled = minimum;
            }

            // due to floating point precision there appears to be a problem
            // when scaling a double by too small of a value a reduction in
            // type (ex. double to float) can occur.  including this check by
            // ensuring that the type is the same
            if (propertyType == typeof(double))
                return scaled;

            // For integer property types, Convert.ChangeType rounds the double to the nearest
            // whole number instead of truncating it.
            return Convert.ChangeType(scaled, propertyType);
        }

        /// <summary>
        /// Rescales bounds in place around offsetXY's start. Example: offset (100, 50), start (300,
        /// 150) and size (400, 200) at scale 0.5 give a relative start of (200, 100), which becomes
        /// (100, 50), and a size of (200, 100); adding the offset back gives a start of (200, 100).
        /// The int casts truncate.
        /// </summary>
        private static void ScaleXY(SubsetBounds roiBounds1, double scale, SubsetBounds offsetXY)
        {
            roiBounds1.OffsetNegative(offsetXY);
            roiBounds1.StartX = (int)(scale * roiBounds1.StartX);
            roiBounds1.StartY = (int)(scale * roiBounds1.StartY);
            roiBounds1.SizeX = (int)(scale * roiBounds1.SizeX);
            roiBounds1.SizeY = (int)(scale * roiBounds1.SizeY);
            roiBounds1.Offset(offsetXY);
        }

        #endregion
    }
}
