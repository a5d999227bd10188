/*
 * Exposes the exoskeleton operation as a single-input image primitive. Execute locks both images,
 * and ExecuteOnData turns the settings into an operation name and a count for
 * ImplMorphOperator.MorphHitOrMissOperationSingleImage, which runs over the given TileContext.
 */
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// Primitive operation for Exoskeleton operator. 
    /// It needs an TileContext and can only work up to the given tile size with the claimed overlap.
    /// </summary>
    public class Exoskeleton2d : ImageProcessingPrimitive2d1In1Out
    {
        /// <summary>
        /// Parameterless CTOR for System.XML-Serialization
        /// </summary>
        public Exoskeleton2d()
        {
        }

        /// <summary>
        /// Standard constructor for Exoskeleton
        /// </summary>
        /// <param name="input">binary input image</param>
        /// <param name="output">8-bit Fill output image</param>
        public Exoskeleton2d(Image2d input, Image2d output)
            : base(input, output)
        {
        }

        /// <summary>
        /// The number of iteration of thinning in one Kernel execution round (the count may become The maximal count to perform)
        /// </summary>
        public int Count { get; set; }
        /// <summary>
        /// Flag whether the operation shall be iterated until no more changes happen
        /// </summary>
        public bool Converge { get; set; }
        /// <summary>
        /// Flag whether the code shall be compatible to AV4
        /// </summary>
        public bool CompatAV4 { get; set; }

        /// <summary>
        /// Execute the algorithm on the given input image Data.
        /// </summary>
        public override void Execute()
        {
            using (new ImageDataLock(new Image2d[] { Input, Output }))
            {
                ExecuteOnData(Input.Data, Output.Data);
            }
        }

        /// <summary>
        /// Execute the Exoskeleton-algorithm on the given image Data
        /// </summary>
        /// <param name="inpData">input image Data (with borders)</param>
        /// <param name="outData">output image Data (with borders)</param>
        public void ExecuteOnData(Image2dData inpData, Image2dData outData)
        {
            // The name is "SKIZ", or "SKIZ_AV4" when CompatAV4 is set.
            string subOpName = "SKIZ";
            if (CompatAV4)
                subOpName += "_AV4";
            // Converge replaces Count with -1, so Count only takes effect while Converge is false.
            int countParam = Count;
            if (Converge)
                countParam = -1;
            ImplMorphOperator op = new ImplMorphOperator();
            // TileContext and the images are passed on as they are, without a check here.
            op.MorphHitOrMissOperationSingleImage(inpData, outData, TileContext, subOpName, countParam, 0);
        }

        /// <summary>
        /// TileContext for parallel evaluation
        /// </summary>
        public TileContext TileContext { get; set; }

        /// <summary>
        /// Check if binary, 8 bit or 16 bit image
        /// </summary>
        /// <param name="pixelType">actual pixel type of given input image</param>
        /// <returns>True if pixel type is supported FALSE otherwise</returns>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return pixelType == PixelType.Binary ||
                pixelType == PixelType.Gray8 ||
                pixelType == PixelType.Gray16;
        }

        // Returns a Border2d object representing the borders of this operator.
        public override Image2dBorder GetBorder2d()
        {
            // A zero-size border means no extra pixels are requested around the input for this
            // operation.
            int borderSize = 0;
            return new Image2dBorder(borderSize, BorderMode.Zero);
        }
    }
}
