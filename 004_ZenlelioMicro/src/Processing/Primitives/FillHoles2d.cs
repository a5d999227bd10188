/*
 * Fills holes in a mask image. Execute locks the input and output data and hands them to
 * ExecuteOnData. ExecuteOnData checks that both have the same size and pixel type and passes the
 * work to a FillScrapHelper2d, the same helper that Scrap2d uses.
 */
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// Fill Holes primitive function
    /// </summary>
    public class FillHoles2d : ImageProcessingPrimitive2d1In1Out
    {

        /// <inheritdoc />
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Integer grey types only; Real64 returns false.
            return pixelType == PixelType.Gray8
            || pixelType == PixelType.Gray16
            || pixelType == PixelType.Int32;
        }

        /// <summary>
        /// Calculates the fill holes mask primitive
        /// </summary>
        /// <exception cref="NotSupportedException">The given pixeltype is not supported.</exception>
        /// <exception cref="ArgumentException">Input image and output image have not the same pixeltype or their sizes differ.</exception>
        /// <example>
        /// <code lang="CS">
        /// using (FillHoles2d xPrimitive = new FillHoles2d()) 
        /// {
        ///     xPrimitive.Input = this.Input;
        ///     xPrimitive.Output = this.Output;
        ///     xPrimitive.Execute();
        /// }
        /// <code>
        /// </example>
        public override void Execute()
        {
            // No pixel type test here; ExecuteOnData then requires equal size and pixel type for
            // both images.
            var data = new ImageDataLock(Input, Output);
            try
            {
                ExecuteOnData(Input.Data, Output.Data);
            }
            finally
            {
                // The lock is released whether or not the fill throws.
                if (data != null) data.Dispose();
            }
        }

        /// <summary>
        /// Calculates the fill holes mask primitive
        /// </summary>
        /// <param name="inputData"></param>
        /// <param name="outputData"></param>
        /// <exception cref="NotSupportedException">The given pixeltype is not supported.</exception>
        /// <exception cref="ArgumentException">Input image and output image have not the same pixeltype or their sizes differ.</exception>
        /// <example>
        /// <code lang="CS">
        /// FillHoles2d.Execute(this.Input,this.Output);
        /// <code>
        /// </example>
        public static void ExecuteOnData(Image2dData inputData, Image2dData outputData)
        {
            // Both references are passed by ref, so the check may replace them before the helper
            // uses them.
            ProcessingExceptionHelper.VerifySameSizeAndPixelType(typeof(FillHoles2d), ref inputData, ref outputData);

            // A fresh helper per call, so no state carries over between calls.
            FillScrapHelper2d xHelper = new FillScrapHelper2d();

            xHelper.HelperForFill(inputData, outputData);
        }
    }
}
