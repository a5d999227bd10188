using System;
using Zenlelio.Micro.Reflection;
using System.Windows;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// This function takes two input images and an output image and returns an output image document
    /// where the two images are combined to a common output. The output has the extent of the input rectangle.
    /// </summary>
    /// <example>
    /// merge = new Merge() { Input = doc1, Input2 = doc2 };
    /// merge.Execute();
    /// Console.WriteLine("Output is : " + merge.Output);
    /// </example>
    [Function("Merge Image", "This function merges an image into another")]
    [ImageProcessing(2, 1, AffectedImageParts.Pixels,
                     CanProcessMultiBlockImages = true)]
    public class Merge : ImageProcessingFunction2In1Out
    {
        #region public constructor & destructor

        /// <summary>
        /// Initializes a new instance of the Merge class.
        /// </summary>
        public Merge()
            : base()
        {
            this.TileMode = Image2dTileMode.Horizontal;
        }

        #endregion // end of public constructor

        #region public methods

        /// <summary>
        /// Checks if the input has a valid type.
        /// </summary>
        /// <param name="pixelType">The pixel type of the input.</param>
        /// <returns></returns>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Accepted types follow Merge2d, so both always agree.
            Zenlelio.Micro.Processing.Primitives.Merge2d cw = new Zenlelio.Micro.Processing.Primitives.Merge2d();
            return cw.SupportsInputPixelType(pixelType);
        }
        #endregion

        #region private methods
        protected override void InitializeOutputImageDocumentOverride(ImageDocument inputImageDocument, ImageDocument outputImageDocument)
        {
            // initial the outputimage
            SubsetBounds subsetbounds = inputImageDocument.Bounds.Clone();
            // The output takes the first input's pixel type, bounds and metadata.
            outputImageDocument.Initialize(inputImageDocument.PixelType, subsetbounds);
            outputImageDocument.SetMetadata(inputImageDocument.Metadata.Clone());
        }

        protected override void PreExecuteOverride()
        {
            // Each run allows in-place processing and runs over the full bounds and not only the
            // intersection of the inputs.
            CanProcessInplace = true;
            RunCoreLoopOnIntersectedBounds = false;

            base.PreExecuteOverride();
        }

        /// <summary>
        /// Execute the 2d algorithm.
        /// </summary>
        /// <param name="input1">The input1.</param>
        /// <param name="input2">The input2.</param>
        /// <param name="output">The output.</param>
        protected override void Execute2d(Image2d input1, Image2d input2, Image2d output, TileContext tileContext)
        {
            // The output tile takes the extent of the first input; Merge2d only processes where
            // all three overlap.
            output.InitializeFrom(input1, Image2dInitializeModes.Extent);

            Zenlelio.Micro.Processing.Primitives.Merge2d copy = new Zenlelio.Micro.Processing.Primitives.Merge2d();
            copy.ExecuteSite = this.ExecuteSite;
            copy.Execute(input1, input2, output);
            copy.ExecuteSite = null;
        }
        #endregion //end of member methods

    }
}
