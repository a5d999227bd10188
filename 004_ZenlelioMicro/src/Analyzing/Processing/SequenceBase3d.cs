/*
 * Runs a configurable chain of 3D processing primitives as a single one-input, one-output
 * function. The primitive collection decides the accepted pixel types and the border needed around
 * each block, and supplies the steps that Sequence3d performs. Execute3d passes a fresh clone of
 * the collection to the sequence on every call, so the configured collection is never run directly
 * and may be reused.
 */
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Analyzing.Processing.Primitives;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Analyzing.Processing
{
    /// <summary>
    /// Base class for a Sequence Image Processing Function.
    /// </summary>
    /// <threadsafety />
    /// <since>8.0</since>
    public class SequenceBase3d : ImageProcessingFunction1In1Out
    {
        /// <summary>
        /// Starts empty and can be replaced whole by the setter. Because every member below calls
        /// into it, a null value would throw.
        /// </summary>
        private ImageProcessingPrimitive3d1In1OutCollection primitiveCollection = new ImageProcessingPrimitive3d1In1OutCollection();

        /// <summary>
        /// Initializes a new instance of the <see cref="SequenceBase3d" /> class.
        /// </summary>
        public SequenceBase3d()
        {
        }

        /// <summary>
        /// Gets or sets the primitives collection.
        /// </summary>
        /// <value>
        /// The primitives collection.
        /// </value>
        public ImageProcessingPrimitive3d1In1OutCollection PrimitiveCollection
        {
            get
            {
                return this.primitiveCollection;
            }
            set
            {
                this.primitiveCollection = value;
            }
        }

        /// <summary>
        /// Executes the core 3D.
        /// </summary>
        /// <param name="input">The input image.</param>
        /// <param name="output">The output image.</param>
        /// <param name="tileContext">Tile context information.</param>
        protected override void Execute3d(Image3d input, Image3d output, BlockContext tileContext)
        {
            // The output block takes its layout from the input block before the chain runs.
            output.InitializeFrom(input, Image3dInitializeModes.Extent);

            // A separate clone per call keeps the primitives used for one block apart from those
            // of any other block and from the configured set.
            var collectionClone = this.PrimitiveCollection.Clone();

            var primitive = new Sequence3d(input, output, collectionClone);
            primitive.Execute();
        }

        /// <summary>
        /// Calculates the supported pixel types.
        /// </summary>
        public void CalculateSupportedPixelTypes()
        {
            this.PrimitiveCollection.CalculateSupportedPixelTypes();
        }

        /// <summary>
        /// Checks the pixel type.
        /// </summary>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <returns></returns>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Pixel types are accepted or rejected entirely by the primitives held in the
            // collection.
            return this.PrimitiveCollection.SupportsInputPixelType(pixelType);
        }

        /// <summary>
        /// Gets the border for a 3d operation.
        /// </summary>
        /// <returns></returns>
        protected override Image3dBorder GetBorder3d()
        {
            // The required 3D border is computed from the whole chain, so each block arrives with
            // enough surrounding voxels for every step.
            return this.PrimitiveCollection.GetBorder();
        }
    }
}
