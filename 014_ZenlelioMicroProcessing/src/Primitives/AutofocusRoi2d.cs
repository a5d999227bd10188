/*
 * Places a fixed-size ROI over the part of an image with the most edge content. Execute first
 * clamps RoiSize to the image. If the ROI then covers the whole image, it returns at once.
 * Otherwise it works in Gray8, converting other input types to a normalized copy first. It runs
 * Sobel into a temporary image, applies a binary Ridler threshold into a separate Gray8 mask, and
 * opens that result into the temporary image. It then box-filters down the columns and along the
 * rows, and takes the largest row result as the ROI's top-left corner. Temporary images go into a
 * shared array that is disposed in finally.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using System.Windows;

    using Zenlelio.Micro.Diagnostics;
    using CyriTix;
    using CyriTix.Primitives;
    using Zenlelio.Micro.Processing.Ipp;
    using Zenlelio.Micro.Utilities;

    /// <summary>
    /// Generates a restricted Roi based on the fill level of 8bit, 16bit and 32bit float pixel images (16bit and 32bit are normalized to 8bit).
    /// </summary>
    public sealed class AutofocusRoi2d : ImageProcessingPrimitive
    {
        /// <summary>
        /// Currently only the static methods Find and SupportsPixelType are provided for public usage.
        /// </summary>
        private AutofocusRoi2d()
        {             
        }

        /// <summary>
        /// Gets or sets the <see cref="Image2d"/> input.
        /// </summary>
        public Image2d Input { get; set; }

        /// <summary>The calculated ROI.</summary>
        public Int32Rect Roi { get; private set; }

        /// <summary>
        /// Gets or sets the size of the ROI in pixel.
        /// </summary>
        public Size RoiSize { get; set; }

        /// <summary>
        /// Convenience method to find a restricted roi.
        /// </summary>
        /// <param name="input">The input image. Values larger than 255 are normalized to 0 to 255.</param>
        /// <param name="roiSize">The size of the Roi.</param>
        /// <returns>The ROI.</returns>
        public static Int32Rect Find(Image2d input, Size roiSize)
        {
            // The constructor is private, so this is the only way to run the search from outside:
            // it configures a throwaway instance, runs Execute and reads Roi.
            var autofocus = new AutofocusRoi2d
                        {
                            Input = input,
                            RoiSize = roiSize
                        };
            autofocus.Execute();
            return autofocus.Roi;
        }

        /// <summary>
        /// Check whether pixel type is supported.
        /// </summary>
        /// <param name="pixelType">The pixel type.</param>
        /// <returns>True if pixel type is supported, otherwise false.</returns>
        public static bool SupportsPixelType(PixelType pixelType)
        {
            return PixelType.Gray8 == pixelType || PixelType.Gray16 == pixelType ||
                   PixelType.Gray32Float == pixelType;
        }

        /// <summary>
        /// The execute.
        /// </summary>
        /// <exception cref="ProcessingException">Wrong input.</exception>
        /// <exception cref="OverflowException">Overflow.</exception>
        /// <exception cref="ArgumentNullException">Input is null. Width/Height is negative.</exception>
        public override void Execute()
        {
            var inp = this.Input;
            if (null == inp)
            {
                throw ProcessingExceptionHelper.MissingInput(this.ToString());
            }

            if (!this.SupportsInputPixelType(inp.PixelType))
            {
                throw ProcessingExceptionHelper.UnsupportedInputPixelType(this.ToString(), inp.PixelType);
            }

            // Set roi to fullimage...
            this.Roi = new Int32Rect(0, 0, Math.Min((int)this.RoiSize.Width, this.Input.Width), Math.Min((int)this.RoiSize.Height, this.Input.Height));
            // The cast to int truncates fractional sizes. If the clamped ROI equals the image size
            // there is no placement to search, so Roi stays at 0,0. For example, RoiSize 512x512
            // on a 400x300 image gives Roi 0,0,400,300 and returns here.
            if (this.Roi.Width == this.Input.Width && this.Roi.Height == this.Input.Height)
            {
                return;
            }

            // These are slots for temporary images that the finally block disposes. Only the first
            // three are filled: the normalized copy, if any, the Sobel image and the threshold mask.
            IDisposable[] myDisposables = new IDisposable[5];
            int disposableIndex = 0;
            try
            {
                // normalize and convert to gray8
                if (PixelType.Gray8 != inp.PixelType)
                {
                    // The normalized copy is always stored in slot 0, so the index is stepped past
                    // it and the Sobel image lands in slot 1. For Gray8 input the Sobel image
                    // takes slot 0.
                    inp = NormalizeAndConvertToGray8(myDisposables, inp);
                    // Null means the averaged minimum equals the averaged maximum, as in a flat
                    // image. Roi then stays at 0,0 with the clamped size.
                    if (null == inp)
                    {
                        return;
                    }

                    disposableIndex++;
                }
                
                // The edge image has the same size and pixel type as the Gray8 working image, so
                // the later steps can swap the two as source and target.
                var sobel3 = new Image2d(inp.Width, inp.Height, inp.PixelType, true);
                myDisposables[disposableIndex++] = sobel3;

                var sobel = new Sobel2d(false) 
                                { Normalization = NormalizeMode.None };
                // Sobel runs on the working image deflated by its border, so the filter only
                // produces pixels whose neighbourhood lies inside the image.
                RunPrimitive(inp, sobel3, sobel);
                
                // The threshold is chosen automatically by the Ridler method and the binary result
                // is written into a separate mask image, so inp keeps its intensities.
                var mask = new Image2d(inp.Width, inp.Height, inp.PixelType, true);
                myDisposables[disposableIndex++] = mask;
                var threshold = new ThresholdAutomatic2d()
                                {
                                    CreateBinary = true,
                                    Method = ThresholdingMethod.IsoData
                                };
                threshold.Execute(sobel3, mask);

                // A single opening with a rectangular element removes set pixels too small to
                // contain the element, leaving the cleaned mask in sobel3.
                var opening = GetOpen2d(StructureElement.Square, 1);
                opening.Execute(mask, sobel3);

                var roi = this.Roi;
                // This is a vertical sliding average over the given length, applied in place. It
                // deflates sobel3 so that the following row pass only sees the remaining rows.
                AverageColumns(sobel3, roi.Width);
                // Each row yields its best horizontal window. Max compares RowMax by Value alone,
                // so the row with the largest window sum wins. Its X is the window start and its Y
                // is the row index.
                var maxPositionAndValue = AverageRowsAndReturnMaxOfEachRow(sobel3, roi.Height).Max();
                roi.X = maxPositionAndValue.PositionX;
                roi.Y = maxPositionAndValue.PositionY;
                this.Roi = roi;
            }
            finally
            {
                // This runs on every exit path after the array exists, including the early return
                // for a flat image.
                myDisposables.DisposeAll();
            }
        }

        /// <summary>
        /// Debugging - plot data.
        /// </summary>
        /// <param name="tmpImage">
        /// The tmp image.
        /// </param>
        [Conditional("Plot")]
        private static void DebugPlot(Image2d tmpImage)
        {            
        }

        /// <summary>
        /// Returns whether the pixel type is supported for image 1.
        /// </summary>
        /// <param name="pixelType">
        /// The pixel type.
        /// </param>
        /// <returns>
        /// True if the pixel type is supported as processing image, otherwise false.
        /// </returns>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // The instance check and the static check share one list: Gray8, Gray16 and
            // Gray32Float.
            return SupportsPixelType(pixelType);
        }


        /// <summary>
        /// Runs the given primitive with input and output deflated by the primitive's border.
        /// </summary>
        /// <param name="input">The input</param>
        /// <param name="output">The output.</param>
        /// <param name="sobel">The sobel.</param>
        private static void RunPrimitive(Image2d input, Image2d output, ImageProcessingPrimitive2d1In1Out sobel)
        {
            // The data lock covers both images for the whole deflate, execute and inflate
            // sequence. Inflating by the same border afterwards restores the geometry that Execute
            // later relies on.
            using (new ImageDataLock(input, output))
            {
                var b = sobel.GetBorder2d();
                input.DeflateSize(b);
                output.DeflateSize(b);

                sobel.Execute(input, output);

                input.InflateSize(b);
                output.InflateSize(b);
            }
        }

        /// <summary>
        /// Returns a binary image opening.
        /// </summary>
        /// <param name="structureElement">
        /// The structure element.
        /// </param>
        /// <param name="count">
        /// The count.
        /// </param>
        /// <returns>The sequence consisting of the opening.</returns>
        private static TmMorphologyBasics2d GetOpen2d(StructureElement structureElement, int count)
        {
            return new TmMorphologyBasics2d
                       {
                           Binary = true,
                           Operation = "Open",
                           TileContext = new TileContext(new Image2dTile()),
                           StructureElement = structureElement,
                           Count = count
                       };
        }

        /// <summary>
        /// Normalizes the input image and stores into newly allocated Gray8 image, stored in <paramref name="myDisposables"/>[0].
        /// </summary>
        /// <param name="myDisposables">The disposable array to store new images in.</param>
        /// <param name="input">The input image.</param>
        /// <returns>A normalized Gray8 image, or null if normalizing values is not possible (i.e. same value for all pixel).</returns>
        private static Image2d NormalizeAndConvertToGray8(IDisposable[] myDisposables, Image2d input)
        {
            // Min and max are gathered per component and averaged into a single range used for
            // every pixel.
            var componentCount = PixelHelper.GetComponentCount(input.PixelType);
            var mmin = new float[componentCount];
            var mmax = new float[componentCount];
            using (new ImageDataLock(input))
            {
                PixelConverter.GetPixelsMinMax(
                    input.GetDataBuffer(), input.Width * input.Height, input.PixelType, ref mmin, ref mmax);
            }

            var min = mmin.Average();
            var max = mmax.Average();
            // Equal bounds would make the scale factor max - min zero in the per-pixel division.
            if (min == max)
            {
                // min == max!
                return null;
            }

            var img2 = new Image2d(input.Width, input.Height, PixelType.Gray8);
            // Execute depends on the copy being in slot 0 when it advances its disposable index.
            myDisposables[0] = img2;

            Image2dBasics.DoUnsafe(
                (inp, outp) => NormalizeAndConvertToGray8Unsafe(inp, outp, min, max), input, img2);
            return img2;
        }

        private static void NormalizeAndConvertToGray8Unsafe(Image2d inp, Image2d outp, float min, float max)
        {
            var inpLines = inp.GetDataLinesArray();
            var outpLines = outp.GetDataLinesArray();

            // Rows are independent, so each row index converts its own input line into its own
            // output line in parallel.
            Parallel.For(
                0, 
                inp.Height, 
                y => NormalizeAndConvertToGray8Unsafe(inpLines[y], outpLines[y], inp.PixelType, inp.Width, min, max));
        }

        private static unsafe void NormalizeAndConvertToGray8Unsafe(IntPtr inPtr, IntPtr outPtr, PixelType pixelType, int length, float min, float max)
        {
            var destination = (byte*)outPtr.ToPointer();
            // The pixel mapping is (val - min) * 255 / (max - min), truncated to byte. For
            // example, with min 1000, max 3000 and val 2000 this gives 127.5, stored as 127. Min
            // maps to 0 and max maps to 255.
            float diff = max - min;
            switch (pixelType)
            {
                case PixelType.Gray16:
                    var src = (ushort*)inPtr.ToPointer();
                    for (int p = 0; p < length; p++)
                    {
                        var val = src[p];
                        destination[p] = (byte)((val - min) * 255.0f / (diff));
                    }

                    break;
                case PixelType.Gray32Float:
                    var srcf = (float*)inPtr.ToPointer();
                    for (int p = 0; p < length; p++)
                    {
                        var val = srcf[p];
                        destination[p] = (byte)((val - min) * 255.0f / (diff));
                    }

                    break;
                default:
                    // Gray8 never reaches this point, because Execute only converts non-Gray8
                    // input.
                    throw new ArgumentOutOfRangeException("pixelType");
            }
        }

        /// <summary>
        /// Averages the columns of an image.
        /// </summary>
        /// <param name="image">
        /// The image.
        /// </param>
        /// <param name="averageLength">
        /// The average length.
        /// </param>
        private static void AverageColumns(Image2d image, int averageLength)
        {
            Action averageAction = () =>
                {
                    AverageColumnsUnsafe(image, averageLength);
                    // After the in-place pass, the final averageLength - 1 rows come from windows
                    // that ran past the image end. The deflation by that amount keeps them out of
                    // the row search.
                    image.DeflateSize(new Image2dBorder(0, 0, 0, averageLength - 1));
                };
            Image2dBasics.DoUnsafe(averageAction, image);
        }

        /// <summary>
        /// Do not use use <see cref="AverageColumns"/> instead.
        /// Averages the columns.
        /// </summary>
        /// <param name="tmpImage">The tmp image.</param>
        /// <param name="averageLength">The number of pixel to average.</param>
        private static unsafe void AverageColumnsUnsafe(Image2d tmpImage, int averageLength)
        {
            // The data-lines pointer gives one byte pointer per row, so img[y][x] addresses pixel
            // x of row y directly.
            var imgPtr = tmpImage.GetDataLines();
            byte** img = (byte**)imgPtr.ToPointer();

            int height = tmpImage.Height;

            Parallel.For(
                0,
                tmpImage.Width,
                x =>
                    {
                        // The sum is seeded with the first averageLength rows of this column. This
                        // assumes averageLength does not exceed the height.
                        float sum = 0;
                        for (int y = 0; y < averageLength; y++)
                        {
                            sum += img[y][x];
                        }

                        int yr = 0;
                        // The output row equals the window's top row, so the result is written in
                        // place. The sum is then updated with the original value of row yw and
                        // with the pixel averageLength rows further down, while that row exists.
                        for (int yw = 0; yw < height; yw++)
                        {
                            var old = img[yw][x];
                            img[yr][x] = (byte)(sum / averageLength);
                            sum -= old;
                            if (yw + averageLength < height)
                            {
                                sum += img[yw + averageLength][x];
                            }

                            yr++;
                        }
                    });
        }

        /// <summary>
        /// Averages the rows of \a tmpImage and returns the maximum values (position and value) of each row.
        /// </summary>
        /// <param name="tmpImage">The temporary image.</param>
        /// <param name="averageLength">The average length.</param>
        /// <returns>Eumerable of the Maximum of all averaged rows.</returns>
        private static IEnumerable<RowMax> AverageRowsAndReturnMaxOfEachRow(Image2d tmpImage, int averageLength)
        {
            // Each entry is written only by the task for its own row index, so the parallel line
            // callbacks never write the same slot. Height here is the height after the column
            // deflation.
            var result = new RowMax[tmpImage.Height];

            tmpImage.ParallelForEachLine(
                (y, linePtr) => result[y] = AverageRowAndReturnMaxUnsafe(y, linePtr, tmpImage.Width, averageLength));
            return result;
        }

        /// <summary>
        /// Averages rows and returns the position (x) and max value for each averaged row.
        /// </summary>
        /// <param name="y">The y.</param>
        /// <param name="linePtr">The line ptr.</param>
        /// <param name="width">The width.</param>
        /// <param name="averageLength">The average length.</param>
        /// <returns>The <see cref="RowMax"/> of min and max.</returns>
        private static unsafe RowMax AverageRowAndReturnMaxUnsafe(int y, IntPtr linePtr, int width, int averageLength)
        {
            // The window sum starts with the first averageLength pixels, and j is the current
            // window start.
            float sum = 0;
            var line = (byte*)linePtr.ToPointer();
            int x = 0;
            for (; x < averageLength; x++)
            {
                sum += line[x];
            }

            int j = 0;        
            int maxPosition = 0;
            float max = sum;
            while (x < width)
            {                
                if (sum > max)
                {
                    maxPosition = j;
                    max = sum;
                }
                
                // append systematically                
                sum -= line[j];
                sum += line[x];                
                x++;
                j++;
            }

            if (sum > max)
            {
                maxPosition = j;
                max = sum;
            }

            // Value is a raw sum rather than a mean. This is still comparable between rows because
            // every window has the same length.
            return new RowMax { PositionX = maxPosition, PositionY = y, Value = max };
        }

        /// <summary>
        /// Stores a max value and its position.
        /// </summary>
        private struct RowMax : IComparable<RowMax>
        {
            /// <summary>
            /// The position of the maximum.
            /// </summary>
            public int PositionX;
            
            /// <summary>
            /// The y position of the line containing the max value.
            /// </summary>
            public int PositionY;
            
            /// <summary>
            /// The value of this row.
            /// </summary>
            public float Value;

            /// <summary>
            /// Compares this RowMax to another RowMax.
            /// </summary>
            /// <param name="other">The other RowMax.</param>
            /// <returns>The result of comparing the values.</returns>
            public int CompareTo(RowMax other)
            {
                // Ordering ignores the positions, which is what lets Enumerable.Max pick the
                // strongest row.
                return Value.CompareTo(other.Value);
            }

            /// <summary>
            /// The ToString() method.
            /// </summary>
            /// <returns>A string that represents this RowMax.</returns>
            public override string ToString()
            {
                return string.Format("X:{0}, Y:{1}, Max:{2}", PositionX, PositionY, Value);
            }
        }
    }
}
