/*
 * Runs a configurable chain of 2D processing primitives as a single one-input, one-output
 * function. The primitive collection controls everything: which pixel types are accepted, how much
 * border the pipeline supplies around each tile, and the steps Sequence2d executes. Execute2d
 * hands a clone of the collection to each tile's sequence, so the configured collection itself is
 * never executed directly.
 */
using System.Windows;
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
    public class SequenceBase2d : ImageProcessingFunction1In1Out
    {
        /// <summary>
        /// Starts as an empty collection. The setter replaces it whole, and every member below
        /// calls into it, so a null collection would throw.
        /// </summary>
        private ImageProcessingPrimitive2d1In1OutCollection primitiveCollection = new ImageProcessingPrimitive2d1In1OutCollection();

        /// <summary>
        /// Initializes a new instance of the <see cref="SequenceBase2d" /> class.
        /// </summary>
        public SequenceBase2d()
        {
        }

        /// <summary>
        /// Gets or sets the primitives collection.
        /// </summary>
        /// <value>
        /// The primitives collection.
        /// </value>
        public ImageProcessingPrimitive2d1In1OutCollection PrimitiveCollection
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
        /// Executes the core 2D.
        /// </summary>
        /// <param name="input">The input image.</param>
        /// <param name="output">The output image.</param>
        /// <param name="tileContext">Tile context information.</param>
        protected override void Execute2d(Image2d input, Image2d output, TileContext tileContext)
        {
            // The output takes its layout from the input tile before the sequence writes into it.
            output.InitializeFrom(input, Image2dInitializeModes.Extent);

            // Cloning on every call gives each tile's sequence its own primitive objects instead
            // of the shared configured ones.
            var collectionClone = this.PrimitiveCollection.Clone();

            var primitive = new Sequence2d(input, output, collectionClone);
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
            // Acceptance is decided entirely by the primitives in the collection.
            return this.PrimitiveCollection.SupportsInputPixelType(pixelType);
        }

        /// <summary>
        /// Gets the border for a 2d operation.
        /// </summary>
        /// <returns></returns>
        protected override Image2dBorder GetBorder2d()
        {
            // The border comes from the whole collection, so the tile the pipeline supplies
            // carries enough surrounding pixels for the complete chain.
            return this.PrimitiveCollection.GetBorder();
        }
    }
}
