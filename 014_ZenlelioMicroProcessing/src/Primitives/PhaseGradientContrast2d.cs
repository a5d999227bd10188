/*
 * Computes, per pixel, Factor*((right-left)/(right+left)+Offset) for two equally sized
 * single-channel images of the same pixel type, 8-bit, 16-bit or 32-bit float, into an output of
 * that type. Execute validates the images, locks their data, and then picks the IPP routine for
 * integer types when UseIpp is set and the routine has not failed before, otherwise the managed
 * per-line loops. The availability flag is static and shared by all instances: once the native
 * call reports that it cannot run, every later Execute in the process takes the managed path. Both
 * paths can split the rows across threads.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Ipp;
using Zenlelio.Micro.Processing.Numerics;

namespace Zenlelio.Micro.Processing.Primitives 
{
    /// <summary>
    /// Calculates a phase gradient contrast image from a left and a right input image.
    /// </summary>
    public sealed class PhaseGradientContrast2d : ImageProcessingPrimitive
    {
        private bool useParallelProcessing = true;
        /// <summary>
        /// Shared across all instances and threads; the static constructor starts it true, and the
        /// IPP fallbacks are the only places that set it false.
        /// </summary>
        private static bool ippFunctionAvailable;

        static PhaseGradientContrast2d()
        {
            ippFunctionAvailable = true;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="PhaseGradientContrast2d"/> class.
        /// </summary>
        public PhaseGradientContrast2d()
        {
        }

        /// <summary>
        /// Gets or sets Factor.
        /// </summary>
        public float Factor { get; set; }

        /// <summary>
        /// Gets or sets Offset.
        /// </summary>
        public float Offset { get; set; }

        /// <summary>
        /// Gets the input image 1.
        /// </summary>
        public Image2d InputLeft { get; set; }

        /// <summary>
        /// Gets the input image2 .
        /// </summary>
        public Image2d InputRight { get; set; }
        
        /// <summary>
        /// Gets the output image.
        /// </summary>
        public Image2d Output { get; set; }

        /// <summary>
        /// Enable the use of IPP functions if available
        /// </summary>
        public bool UseIpp { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether primitive should be executed in parallel to take advantage
        /// of multi-processor hardware. The default is true.
        /// <seealso cref="IFunctionExecuteSite.UseParallelProcessing">IFunctionExecuteSite.UseParallelProcessing</seealso>
        /// </summary>
        public bool UseParallelProcessing
        {
            get
            {
                return this.useParallelProcessing;   
            }
            set
            {
                this.useParallelProcessing = value;
            }
        }

        /// <summary>
        /// Executes this object.
        /// </summary>
        public override void Execute()
        {
            Image2d inputIm1 = InputLeft;
            Image2d inputIm2 = InputRight;
            Image2d outputIm = Output;

            // Validation runs before the lock, so a rejected call never locks image data.
            this.CheckData(inputIm1, inputIm2, outputIm);

            // All three images stay locked for the whole computation, including any fallback from
            // the IPP path to the managed path.
            using (var l = new ImageDataLock(inputIm1, inputIm2, outputIm))
            {
                // Gray32Float always takes the managed path, whatever UseIpp and the availability
                // flag say.
                if (ippFunctionAvailable && UseIpp && (inputIm1.PixelType == PixelType.Gray16 || (inputIm1.PixelType == PixelType.Gray8)))
                {
                    this.ExecuteIpp(inputIm1, inputIm2, outputIm, this.Factor, this.Offset);
                }
                else
                {
                    this.ExecuteUnsafe(inputIm1, inputIm2, outputIm, this.Factor, this.Offset);
                }
            }
        }

        /// <summary>
        /// Empty because each output pixel reads only the two input pixels at the same position.
        /// </summary>
        public Image2dBorder GetBorder()
        {
            return Image2dBorder.Empty;
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Gray8:
                case PixelType.Gray16:
                case PixelType.Gray32Float:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Enforces that the right input matches the left in pixel type, width and height, and that
        /// the output matches the left in the same three respects; the left type must be one of the
        /// three supported.
        /// </summary>
        private void CheckData(Image2d input1, Image2d input2, Image2d output)
        {
            if (input1 == null)
            {
                throw ProcessingExceptionHelper.MissingInput(this.ToString());
            }

            if (!this.SupportsInputPixelType(input1.PixelType))
            {
                throw ProcessingExceptionHelper.UnsupportedInputPixelType(this.ToString(), input1.PixelType);
            }

            if (input2 == null)
            {
                throw ProcessingExceptionHelper.MissingInput(this.ToString(), 1);
            }
            if (input2.PixelType != input1.PixelType)
            {
                throw ProcessingExceptionHelper.MixedInputImageTypes(1, this.ToString());
            }

            if (input1.Width != input2.Width)
            {
                throw ProcessingExceptionHelper.WrongInputSize(this.ToString(), ImageDimension.X, input2.Width, input1.Width);
            }

            if (input1.Height != input2.Height)
            {
                throw ProcessingExceptionHelper.WrongInputSize(this.ToString(), ImageDimension.Y, input2.Height, input1.Height);
            }

            if (output == null)
            {
                throw ProcessingExceptionHelper.MissingOutput(this.ToString());
            }

            if (output.PixelType != input1.PixelType)
            {
                throw ProcessingExceptionHelper.WrongOutputPixelType(this.ToString(), output.PixelType, input1.PixelType);
            }

            if (input1.Width != output.Width)
            {
                throw ProcessingExceptionHelper.WrongOutputSize(this.ToString(), ImageDimension.X, output.Width, input1.Width);
            }

            if (input1.Height != output.Height)
            {
                throw ProcessingExceptionHelper.WrongOutputSize(this.ToString(), ImageDimension.Y, output.Height, input1.Height);
            }
        }

        /// <summary>
        /// execute line.
        /// </summary>
        /// <param name="w">Width.</param>
        /// <param name="left">Left.</param>
        /// <param name="right">Right.</param>
        /// <param name="lout">Output.</param>
        /// <param name="factor">Factor.</param>
        /// <param name="offset">Offset.</param>
        private unsafe void ExecuteLine(int w, float* left, float* right, float* lout, float factor, float offset)
        {
            // Cancellation is checked once per line, so a cancelled line is left entirely
            // unwritten rather than half done.
            if (this.ExecuteSite != null && this.ExecuteSite.CancellationPending)
            {
                return;
            }

            for (int x = 0; x < w; ++x)
            {
                float t = left[x] + right[x];

                // A zero sum yields the bare offset, not factor*offset as in the other branch; for
                // example, left 0.2 and right 0.6 give a ratio of 0.4/0.8 = 0.5 and an output of
                // factor*(0.5+offset).
                if (t == 0)
                {
                    lout[x] = (float)offset;
                }
                else
                {
                    lout[x] = factor * (((right[x] - left[x])) / (t) + offset);
                }
            }
        }

        private unsafe void ExecuteLine(int w, ushort* left, ushort* right, ushort* lout, float factor, float offset)
        {
            if (this.ExecuteSite != null && this.ExecuteSite.CancellationPending)
            {
                return;
            }

            for (int x = 0; x < w; ++x)
            {
                float tmp;

                // Both ushort values promote to int and -right[x] is never positive, so this holds
                // only when both pixels are zero, which is exactly when the sum would be zero.
                if (left[x] == -right[x])
                {
                    tmp = offset;
                }
                else
                {
                    // The difference is an int and may be negative, and the division is done in
                    // float; for example, left 100, right 300, factor 32767.5 and offset 1 give
                    // 200/400 = 0.5 and then 1.5*32767.5 = 49151.25 before ClipWord.
                    tmp = factor * (((right[x] - left[x])) / (float)(left[x] + right[x]) + offset);
                }

                lout[x] = IpMath.ClipWord(tmp);
            }
        }

        private unsafe void ExecuteLine(int w, byte* left, byte* right, byte* lout, float factor, float offset)
        {
            if (this.ExecuteSite != null && this.ExecuteSite.CancellationPending)
            {
                return;
            }

            for (int x = 0; x < w; ++x)
            {
                float tmp;

                // As in the 16-bit loop, bytes promote to int, so this is true only when both
                // pixels are zero.
                if (left[x] == -right[x])
                {
                    tmp = offset;
                }
                else
                {
                    tmp = factor * (((right[x] - left[x])) / (float)(left[x] + right[x]) + offset);
                }

                // The float result passes through IpMath.ClipByte before it is stored as a byte.
                lout[x] = IpMath.ClipByte(tmp);
            }
        }

        /// <summary>
        /// Builds one row delegate for the pixel type, which reads line y of both inputs and writes
        /// line y of the output; rows touch disjoint output lines, so they may run in any order or
        /// concurrently.
        /// </summary>
        private unsafe void ExecuteUnsafe(Image2d input1, Image2d input2, Image2d output, float factor, float offset)
        {
            Action<int> row;

            {
                // Per-row pointer arrays let each row be addressed directly, whatever the line
                // stride of each image.
                IntPtr[] in1 = input1.GetDataLinesArray();
                IntPtr[] in2 = input2.GetDataLinesArray();
                IntPtr[] outp = output.GetDataLinesArray();

                switch (input1.PixelType)
                {
                    case PixelType.Gray32Float:
                        row = (y) => this.ExecuteLine(input1.Width, (float*)in1[y], (float*)in2[y], (float*)outp[y], factor, offset);
                        break;
                    case PixelType.Gray16:
                        row = (y) =>
                        {
                            this.ExecuteLine(input1.Width, (ushort*)in1[y], (ushort*)in2[y], (ushort*)outp[y], factor, offset);
                        };
                        break;
                    case PixelType.Gray8:
                        row = (y) =>
                        {
                            this.ExecuteLine(input1.Width, (byte*)in1[y], (byte*)in2[y], (byte*)outp[y], factor, offset);
                        };
                        break;
                    default:
                        // CheckData already limits the pixel type to the three cases above before
                        // this point.
                        throw new NotImplementedException();
                }
            }

            if (this.UseParallelProcessing)
            {
                Parallel.For(0, input1.Height, row);
            }
            else
            {
                for (int y = 0; y < input1.Height; ++y)
                {
                    row(y);
                }
            }
        }

        private void ExecuteIpp(Image2d input1, Image2d input2, Image2d output, float factor, float offset)
        {
            if (!this.UseParallelProcessing)
            {
                try
                {
                    // The sequential path hands the whole image to the native routine in a single
                    // call.
                    IppPrimitives.PhaseGradientContrast(
                        false,
                        false,
                        input1.PixelType,
                        input1.GetDataBufferAtOffset(),
                        input1.GetBytesPerLine(),
                        input2.GetDataBufferAtOffset(),
                        input2.GetBytesPerLine(),
                        output.GetDataBufferAtOffset(),
                        output.GetBytesPerLine(),
                        input1.Width,
                        input1.Height,
                        factor,
                        offset);
                }
                catch (IppPrimitivesException ex)
                {
                    // Only the return value -9998 triggers the fallback: the shared flag is
                    // cleared and the image is recomputed by the managed loops, while any other
                    // IPP error propagates.
                    if (ex.IppReturnValue == -9998)
                    {
                        ippFunctionAvailable = false;
                        this.ExecuteUnsafe(input1, input2, output, factor, offset);
                    }
                    else
                    {
                        throw; // other error
                    }
                }

                catch (InvalidOperationException)
                {
                    // function not available
                    ippFunctionAvailable = false;
                    // Handled like -9998: the flag is cleared for all instances and the image is
                    // recomputed with the managed path.
                    this.ExecuteUnsafe(input1, input2, output, factor, offset);
                }
            }
            else
            {
                // calculate slices of approx. 50 lines each
                int numSlices = Math.Max(Environment.ProcessorCount, input1.Height / 50);
                // The ceiling division spreads the rows over the slices; for example, 1000 rows on
                // 8 processors give max(8, 20) = 20 slices of 50 rows, while 100 rows give 8
                // slices of (100+7)/8 = 13 rows.
                int linesPerSlice = (input1.Height + numSlices - 1) / numSlices;

                try
                {
                    Parallel.For(0, numSlices, (y) =>
                    {
                        // The last slices may be short or empty; for example, 100 rows in slices
                        // of 13 leave slice 7 with 100-91 = 9 rows, and 10 rows on 8 processors
                        // give 2 rows per slice, so slices 5 to 7 get 0 or fewer and return.
                        int actualLines = Math.Min(input1.Height - (y * linesPerSlice), linesPerSlice);

                        if (actualLines <= 0)
                        {
                            return;
                        }

                        // Each slice starts y*linesPerSlice rows into every buffer, using each
                        // image's own bytes per line, so images with different strides still line
                        // up.
                        IppPrimitives.PhaseGradientContrast(
                        false,
                        false,
                        input1.PixelType,
                        input1.GetDataBufferAtOffset() + (y * linesPerSlice * input1.GetBytesPerLine()),
                        input1.GetBytesPerLine(),
                        input2.GetDataBufferAtOffset() + (y * linesPerSlice * input2.GetBytesPerLine()),
                        input2.GetBytesPerLine(),
                        output.GetDataBufferAtOffset() + (y * linesPerSlice * output.GetBytesPerLine()),
                        output.GetBytesPerLine(),
                        input1.Width,
                        actualLines,
                        factor,
                        offset);
                    });
                }
                catch (AggregateException ex)
                {
                    // Handle marks -9998 and InvalidOperationException as handled; any other inner
                    // exception makes Handle rethrow a new AggregateException, which skips the
                    // fallback below.
                    ex.Handle(e =>
                        {
                            IppPrimitivesException ippException = e as IppPrimitivesException;

                            if (ippException != null)
                            {
                                if (ippException.IppReturnValue == -9998)
                                {
                                    return true;
                                }
                            }

                            if (e is InvalidOperationException)
                            {
                                // function not available for the current blocks, do not retry
                                return true;
                            }

                            return false;
                        });

                    // Reached only when every inner exception was handled; the managed path then
                    // recomputes the whole image, including slices the native routine already
                    // finished.
                    ippFunctionAvailable = false;
                    this.ExecuteUnsafe(input1, input2, output, factor, offset);
                }
            }
        }
    }
}
