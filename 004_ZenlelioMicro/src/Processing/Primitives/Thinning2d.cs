/*
 * Exposes morphological thinning as a single-input primitive. ExecuteOnData combines
 * ThinningElement, CompatAV4, Prune, Count and Converge into an operation name and a count. It
 * then runs ImplMorphOperator.MorphHitOrMissOperationSingleImage over the given TileContext.
 * Execute locks both images around that call and writes a console line before passing any
 * exception on.
 */
using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// Primitive operation for Thinning operator. 
    /// It needs an TileContext and can only work up to the given tile size with the claimed overlap.
    /// </summary>
    public class Thinning2d : ImageProcessingPrimitive2d1In1Out
    {
        /// <summary>
        /// Parameterless CTOR for System.XML-Serialization
        /// </summary>
        public Thinning2d()
        {
        }

        /// <summary>
        /// Standard constructor for Thinning
        /// </summary>
        /// <param name="input">binary input image</param>
        /// <param name="output">8-bit Fill output image</param>
        public Thinning2d(Image2d input, Image2d output)
            : base(input, output)
        {
        }

        /// <summary>
        /// StructureElement member for the thinning operation
        /// </summary>
        public ThinningElement ThinningElement { get; set; }
        /// <summary>
        /// The number of iteration of thinning in one Kernel execution round (the count may become The maximal count to perform)
        /// </summary>
        public int Count { get; set; }
        /// <summary>
        /// Flag whether the operation shall also perform thickening (pruning)
        /// </summary>
        public bool Prune { get; set; }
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
                try
                {
                    ExecuteOnData(Input.Data, Output.Data);
                }
                catch (Exception)
                {
                    // The message goes to standard output, and throw; then rethrows the original
                    // exception with its stack trace.
                    Console.WriteLine("Thinning Exception");
                    throw;
                }
            }
        }

        /// <summary>
        /// Execute the Thinning-algorithm on the given image Data
        /// </summary>
        /// <param name="inpData">input image Data (with borders)</param>
        /// <param name="outData">output image Data (with borders)</param>
        public void ExecuteOnData(Image2dData inpData, Image2dData outData)
        {
            string subOpName;
            int countParam = Count;
            // Arcelli is also chosen for any value other than Levialdi, including values outside
            // the enum.
            switch (ThinningElement)
            {
                case ThinningElement.Arcelli:
                default:
                    subOpName = "Arcelli";
                    break;
                case ThinningElement.Levialdi:
                    subOpName = "Levialdi";
                    break;
            }
            // Suffixes are appended in a fixed order, so Levialdi with CompatAV4 and Prune gives
            // "Levialdi_AV4Pruned".
            if (CompatAV4)
                subOpName += "_AV4";
            if (Prune)
                subOpName += "Pruned";
            // Converge replaces Count with -1, so Count only takes effect while Converge is false.
            if (Converge)
                countParam = -1;
            ImplMorphOperator op = new ImplMorphOperator();
            try
            {
                op.MorphHitOrMissOperationSingleImage(inpData, outData, TileContext, subOpName,
                                                    countParam, 0);
            }
            catch (Exception)
            {
                throw;
            }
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
            // A zero-size border means no extra pixels are requested around the input.
            int borderSize = 0;
            return new Image2dBorder(borderSize, BorderMode.Zero);
        }
    }
}
