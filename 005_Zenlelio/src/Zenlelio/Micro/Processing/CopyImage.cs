/*
 * Copies an input image into an output image, choosing a path from the runtime types of both. For
 * two image documents, PreExecuteOverride first prepares the output: it rebuilds the output's
 * structure and bounds when they differ from the input, or else takes over only the metadata.
 * ExecuteCore then copies content sub block by sub block for documents, accessors, sub block
 * collections or a single sub block. When the types don't pair up or the block structures don't
 * line up, it runs CopyImageFlat as a sub function instead. Progress is reported per copied block
 * only when there are enough blocks.
 */
namespace Zenlelio.Micro.Processing
{
    using System;
    using System.Linq;

    using CyriTix;
    using Zenlelio.Micro.Reflection;

    /// <summary>
    /// this function implements the copy operation for all image types. It will copy whole images including meta data and
    /// multi block image structure. It will also copy attachments.
    /// </summary>
    [ImageProcessing(1, 1, AffectedImageParts.ImageMetadata,
        CanProcessMultiBlockImages = true,
        SupportedImageTypes = SupportedImageTypes.ImageDocument | SupportedImageTypes.ImageAccessor | SupportedImageTypes.SubBlock |
                               SupportedImageTypes.SubBlockCollection,
        SupportedPixelTypes = SupportedPixelTypes.All,
        NativelySupportedPixelTypes = SupportedPixelTypes.All,
        CanExecuteAsync = true,
        IsPixelOperation = false)]
    [Function("CopyImage", "This function copies an image.")]
    public class CopyImage : ImageProcessingFunction1In1Out
    {
        /// <summary>
        /// the minimum number of steps in the progress. If there are less than <see cref="MinProgressStepCount"/> sub blocks
        /// are going to be copied the progress will be indeterminate.
        /// </summary>
        private const int MinProgressStepCount = 3;

        /// <summary>
        /// default constructor.
        /// </summary>
        public CopyImage()
        {
            CanRoiProcessing = false;
        }

        /// <summary>
        /// performs pre execution checks and initialization.
        /// </summary>
        protected override void PreExecuteOverride()
        {
            ResetInternalState();
            ClassDataChecks.CheckData(this);

            // Progress starts out indeterminate; CopySubBlocks switches to a percentage only when
            // the copy has enough steps.
            IsProgressIndeterminate = true;
            ImageDocument inputImageDocument = Input as ImageDocument;
            ImageDocument outputImageDocument = Output as ImageDocument;

            if (inputImageDocument != null && outputImageDocument != null)
            {
                // The bounds comparison ignores invalid dimensions, so only a pixel type change or
                // a real difference in valid ranges forces a rebuild of the output.
                if (outputImageDocument.PixelType != inputImageDocument.PixelType || !outputImageDocument.Bounds.Matches(inputImageDocument.Bounds, SubsetComparisonMode.ExcludeInvalidDimensions))
                {
                    // The output takes the input's structure without pixel content, and CopyBounds
                    // then aligns its bounds; the content itself is filled in later by
                    // ExecuteCore.
                    outputImageDocument.InitializeFrom(inputImageDocument, ImageInitializeModes.AllButNoContent);
                    CopyBounds(inputImageDocument.Bounds, outputImageDocument.Bounds);
                }
                else
                {
                    // The structure already fits, so only a clone of the input's metadata is set
                    // on the output.
                    outputImageDocument.SetMetadata(inputImageDocument.Metadata.Clone());
                }
            }
        }

        protected override void ExecuteCore()
        {
            bool copyDone;
            ImageDocument inputImageDocument = Input as ImageDocument;
            ImageDocument outputImageDocument = Output as ImageDocument;

            if (inputImageDocument != null && outputImageDocument != null)
            {
                // Returns false when the two documents hold different numbers of sub blocks, which
                // leads to the flat copy below.
                copyDone = CopySubBlocks(inputImageDocument.SubBlocks, outputImageDocument.SubBlocks);
            }
            else if (Input is ImageAccessor && Output is ImageAccessor)
            {
                // Accessors whose bounds don't match return false here and also end in the flat
                // copy.
                copyDone = CopyImageAccessorSubBlocks((ImageAccessor)Input, (ImageAccessor)Output);
            }
            else if (Input is ImageSubBlockCollection && Output is ImageSubBlockCollection)
            {
                copyDone = CopySubBlocks((ImageSubBlockCollection)Input, (ImageSubBlockCollection)Output);
            }
            else if (Input is ImageSubBlock && Output is ImageSubBlock)
            {
                CopySubBlock((ImageSubBlock)Input, (ImageSubBlock)Output);
                copyDone = true;
            }
            else
            {
                copyDone = false;
            }

            // Any pairing not handled above, or any block copy that declined, is done by the flat
            // copy function run as a sub function.
            if (!copyDone)
            {
                CopyImageFlat flatCopyFunction = new CopyImageFlat
                {
                    Input = Input,
                    Output = Output
                };
                RunSubFunction(flatCopyFunction);
            }
        }

        /// <summary>
        /// copies attachments between two image documents.
        /// </summary>
        /// <param name="inputImageDocument">The image document, containing the attachments to copy.</param>
        /// <param name="outputImageDocument">The image document, which will contain the copied attachments.</param>
        /// <param name="attachments">The attachments to copy.</param>
        public static void CopyAttachments(ImageDocument inputImageDocument, ImageDocument outputImageDocument, params string[] attachments)
        {
            if (inputImageDocument == null)
            {
                throw new ArgumentNullException("inputImageDocument");
            }

            if (outputImageDocument == null)
            {
                throw new ArgumentNullException("outputImageDocument");
            }

            if (attachments == null)
            {
                throw new ArgumentNullException("attachments");
            }

            // Names not found in the input are skipped without error, and an output attachment
            // with the same name is replaced; a name listed twice is simply copied again.
            foreach (string attachment in attachments)
            {
                var existingAttachment = inputImageDocument.Attachments.Find(attachment);
                if (existingAttachment != null)
                {
                    var copiedAttachment = existingAttachment.Clone();
                    outputImageDocument.Attachments.AddOrReplace(copiedAttachment);
                }
            }
        }

        private static void CopyBounds(SubsetBounds source, SubsetBounds target)
        {
            // Ranges of the source that the target lacks get their start and size written into the
            // target, and ranges only the target has are marked invalid, so no stale dimension
            // stays valid.
            if (!source.Matches(target, SubsetComparisonMode.ExcludeInvalidDimensions))
            {
                foreach (ImageDimensionRange dimensionRange in source.Except(target))
                {
                    ImageDimension dimension = dimensionRange.Dimension;
                    target.SetStart(dimension, dimensionRange.Start);
                    target.SetSize(dimension, dimensionRange.Size);
                }

                foreach (ImageDimensionRange dimensionRange in target.Except(source))
                {
                    ImageDimension dimension = dimensionRange.Dimension;
                    target.SetValid(dimension, false);
                }
            }
        }

        private static void CopySubBlock(ImageSubBlock inpSubBlock, ImageSubBlock outSubBlock)
        {
            outSubBlock.InitializeFrom(inpSubBlock, ImageSubBlockInitializeModes.All);
        }

        private bool CopySubBlocks(ImageSubBlockCollection inputCollection, ImageSubBlockCollection outputCollection)
        {
            // A count mismatch copies nothing and returns false so the caller can fall back.
            if (inputCollection.Count != outputCollection.Count)
            {
                return false;
            }

            // we'll increase the step count by 1, because the progress should not go past 100%.
            double stepCount = inputCollection.Count + 1;
            int currentStep = 1;
            // One extra step keeps progress below 100. With 4 blocks, stepCount is 5 and progress
            // goes 20, 40, 60, 80, 99. With 2 blocks, stepCount is 3, which is not above 3, so
            // progress stays indeterminate.
            if (stepCount > MinProgressStepCount)
            {
                ProgressPercentage = (int)Math.Ceiling((99.0d * currentStep) / stepCount);
                IsProgressIndeterminate = false;
            }

            for (int i = 0; i < inputCollection.Count; i++)
            {
                // After a cancel the method still returns true, so no flat copy follows and the
                // blocks already copied stay in place.
                if (CheckCancel())
                {
                    break;
                }

                outputCollection[i].InitializeFrom(inputCollection[i], ImageSubBlockInitializeModes.All);

                // we're done with this step.
                ProgressPercentage = (int)Math.Ceiling((99.0d * ++currentStep) / stepCount);
            }

            return true;
        }

        private bool CopyImageAccessorSubBlocks(ImageAccessor input, ImageAccessor output)
        {
            if (!input.Bounds.Matches(output.Bounds, SubsetComparisonMode.ExcludeInvalidDimensions))
            {
                return false;
            }

            // Each accessor is asked for its sub blocks over its own full bounds with the same
            // arguments; if the resulting counts still differ, CopySubBlocks returns false and the
            // flat copy runs.
            return CopySubBlocks(input.GetSubBlocks(input.Bounds, 1d, 0.0001), output.GetSubBlocks(output.Bounds, 1d, 0.0001));
        }
    }
}
