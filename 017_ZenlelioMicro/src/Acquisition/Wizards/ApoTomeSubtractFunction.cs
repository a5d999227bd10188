/*
 * Subtracts one image document from another and writes the difference into a third document.
 * ExecuteCore checks that all three documents are set and reads both inputs with their full pixel
 * data. It subtracts the second input from the first without normalization and copies the result
 * into a new sub-block. That sub-block replaces the contents of the output document, which is then
 * marked modified. Failures are reported through LastError, and the output document is left
 * unchanged.
 */
using Zenlelio.Micro.Document;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Primitives;
using System;
using System.Threading;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    public class ApoTomeSubtractFunction : FunctionBase
    {
        #region Private Constants

        private const int _TIMEOUT = 1000;

        #endregion Private Constants

        #region Private Fields

        private CyriTix.ImageDocument inputImageDocument1;
        private CyriTix.ImageDocument inputImageDocument2;
        private CyriTix.ImageDocument outputImageDocument;
        private System.Threading.AutoResetEvent ipEvent = new System.Threading.AutoResetEvent(false);

        #endregion Private Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the ApoTomeSubtractFunction class.
        /// </summary>
        public ApoTomeSubtractFunction(CyriTix.ImageDocument input1, CyriTix.ImageDocument input2, CyriTix.ImageDocument output)
        {
            this.inputImageDocument1 = input1;
            this.inputImageDocument2 = input2;
            this.outputImageDocument = output;
        }

        #endregion Constructors

        #region Protected Methods

        /// <summary>
        /// Execute the subtraction
        /// </summary>
        protected override void ExecuteCore()
        {
            // Any missing document ends the run with an error, before any pixel work.
            if (null == this.inputImageDocument1 || null == this.inputImageDocument2 || null == this.outputImageDocument)
            {
                this.LastError = new InvalidOperationException("missing image");
                return;
            }

            System.Boolean success = false;
            this.ipEvent.Reset();

            Image2d input2d1 = this.GetImage2d(this.inputImageDocument1);
            Image2d input2d2 = this.GetImage2d(this.inputImageDocument2);

            // result image
            Image2d outputImage = new Image2d();
            // The output takes its geometry and pixel type from the first input, with no data.
            outputImage.InitializeFrom(input2d1, Image2dInitializeModes.Extent);

            DyadicArithmetic2d subtraction = new DyadicArithmetic2d();
            subtraction.Operation = DyadicArithmeticMode.Subtraction;
            // The order follows the constructor arguments: input1 is Input and input2 is Input2,
            // whatever positions the images came from.
            subtraction.Input = input2d1;
            subtraction.Input2 = input2d2;
            subtraction.Output = outputImage;
            // Clipped to the output's pixel type (NormalizeMode.None, another version's name, writes no pixel in DyadicArithmetic2d).
            subtraction.Normalization = NormalizeMode.Clip;
            subtraction.Execute();

            // check some pixels
            if (outputImage.SourceRect.Width > 200 && outputImage.SourceRect.Height > 200)
            {
                int cp1 = outputImage.GetPixel(10, 10);
                int cp2 = outputImage.GetPixel(100, 100);
                int cp3 = outputImage.GetPixel(200, 200);
            }

            // convert image2d to subblock
            ImageSubBlock resultSubBlock = new ImageSubBlock(outputImage.PixelType, outputImage.GetBounds());
            success = false;
            // Buffer access is bracketed; the finally block releases it even if the copy throws.
            outputImage.BeginAccess();
            try
            {
                success = resultSubBlock.CopyPixelsFromBuffer(
                    resultSubBlock.Bounds,
                    System.Windows.Int32Rect.Empty,
                    outputImage.GetDataBuffer(),
                    outputImage.BufferSize,
                    outputImage.Stride,
                    outputImage.PixelType,
                    outputImage.SourceRect,
                    System.Windows.Int32Rect.Empty,
                    BoundsOrigin.Absolute);
            }
            finally
            {
                outputImage.EndAccess();
            }

            // On a failed copy the output document keeps its previous content.
            if (false == success)
            {
                this.LastError = new InvalidOperationException("copy pixels failed");
                return;
            }

            // replace output document content
            this.outputImageDocument.SubBlocks.Clear();
            // Clearing first leaves exactly one sub-block in the output document.
            this.outputImageDocument.SubBlocks.Add(resultSubBlock);
            // The document is marked modified rather than raising a DataChanged content
            // notification.
            this.outputImageDocument.SetModified();
        }

        /// <summary>
        /// Reads the document's full bounds with a zero border and its own pixel type, with data.
        /// It is only called after the null checks in ExecuteCore.
        /// </summary>
        private Image2d GetImage2d(ImageDocument imgageDocument)
        {
            ImageAccessor acc = imgageDocument.CreateAccessor();
            Image2d img2d = new Image2d();
            img2d.InitializeFrom(acc, new System.Windows.Int32Rect(0, 0, acc.Bounds.SizeX, acc.Bounds.SizeY), new Image2dBorder(0), Image2dInitializeModes.CopyContent, acc.PixelType);
            return img2d;
        }

        #endregion Protected Methods
    }
}
