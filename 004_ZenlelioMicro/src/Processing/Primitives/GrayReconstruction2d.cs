/*
 * Wraps gray-scale reconstruction as a two-input primitive. Execute locks the input, the marker
 * image in Input2 and the output, and ExecuteOnData hands all three, the TileContext and the
 * StructureElement to ImplMorphOperator.MorphBasicOperationSingleImage under the operation name
 * "GrayReconstruction".
 */
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// To reconstruct a gray scale image up to 16 bit from a marker into a mask.
    /// It needs an TileContext and can only work up to the given tile size.
    /// </summary>
    public class GrayReconstruction2d : ImageProcessingPrimitive2d2In1Out
    {
        /// <summary>
        /// Parameterless CTOR for System.XML-Serialization
        /// </summary>
        public GrayReconstruction2d()
        {
        }

        /// <summary>
        /// Standard constructor 
        /// </summary>
        /// <param name="input">8 or 16 bit image as input data set</param>
        /// <param name="input2">marker image</param>
        /// <param name="output">8 or 16 bit image as output data set</param>
        public GrayReconstruction2d(Image2d input, Image2d input2, Image2d output)
            :
            base(input, input2, output)
        {
        }

        /// <summary>
        /// The StructureElement to perform this Reconstruction operator
        /// </summary>
        public StructureElement StructureElement { get; set; }

        /// <summary>
        /// Execute the Gray reconstruction algorithm on the given image Data.
        /// </summary>
        public override void Execute()
        {
            // All three images stay locked until the operation returns.
            using (new ImageDataLock(new Image2d[] { Input, Input2, Output }))
            {
                ExecuteOnData(Input.Data, Input2.Data, Output.Data);
            }
        }

        public void ExecuteOnData(Image2dData inpData, Image2dData inp2Data, Image2dData outData)
        {
            ImplMorphOperator morphOp = new ImplMorphOperator();
            // The flag and the two trailing zeros are fixed here, while StructureElement and
            // TileContext are passed on as set, without a check.
            morphOp.MorphBasicOperationSingleImage("GrayReconstruction", inpData, inp2Data, outData,
                TileContext, false, StructureElement, 0, 0);
        }

        /// <summary>
        /// TileContext for parallel evaluation
        /// </summary>
        public TileContext TileContext { get; set; }

        /// <summary>
        /// Check if only allowed pixel types (binary, 8-Bit or 16-Bit grayscale images) are 
        /// used as input images.
        /// </summary>
        /// <param name="pixelType">actual pixel type of given input image</param>
        /// <returns>True if pixel type is supported FALSE otherwise</returns>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return 
                pixelType == PixelType.Binary 
                || pixelType == PixelType.Gray8 
                || pixelType == PixelType.Gray16;
        }

        // Returns a Border2d object representing the borders of this operator.
        public override Image2dBorder GetBorder2d()
        {
            // A zero-size border means no extra pixels are requested around the inputs.
            int borderSize = 0;
            return new Image2dBorder(borderSize, BorderMode.Zero);
        }
    }
}
