/*
 * The computing half of MultipleMean: output pixel = the arithmetic mean of the input pixels at the
 * same place, channel by channel (integer types rounded to the nearest value). Inputs and output
 * have one of the supported pixel types, the same for all, and the output's size.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    using System;
    using CyriTix;
    using CyriTix.Primitives;

    public partial class MultipleMean
    {
        public override unsafe void Execute()
        {
            Image2d[] inputs = this.Inputs;
            Image2d output = this.Output;
            // The first input is checked up front. The loop below then checks every element again,
            // including this one.
            if (inputs == null || inputs.Length == 0 || inputs[0] == null)
            {
                throw ProcessingExceptionHelper.MissingInput(this.GetType().Name);
            }

            if (output == null)
            {
                throw ProcessingExceptionHelper.MissingOutput(this.GetType().Name);
            }

            // The output's pixel type is the reference, so all inputs must share it as well as
            // being a supported type.
            PixelType pixelType = output.PixelType;
            foreach (Image2d input in inputs)
            {
                if (input == null)
                {
                    throw ProcessingExceptionHelper.MissingInput(this.GetType().Name);
                }

                if (!this.SupportsInputPixelType(input.PixelType) || input.PixelType != pixelType)
                {
                    throw ProcessingExceptionHelper.UnsupportedInputPixelType(this.GetType().Name, input.PixelType);
                }

                // Both width and height must equal the output's, because each input row is read
                // over the output's full value count.
                if (input.Width != output.Width || input.Height != output.Height)
                {
                    throw ProcessingExceptionHelper.WrongInputSize(this.GetType().Name, ImageDimension.X, input.Width, output.Width.ToString());
                }
            }

            // Only Bgr24 and Bgr48 count as three channels here, so each row holds width *
            // channels values.
            int channels = pixelType == PixelType.Bgr24 || pixelType == PixelType.Bgr48 ? 3 : 1;
            int values = output.Width * channels;
            // There is one double accumulator per value of a row, reused for every row. A double
            // keeps the sums of many 8-bit or 16-bit inputs exact.
            double[] sums = new double[values];
            // Both locks are held for the whole loop because the dataLines row pointers are
            // dereferenced directly.
            using (new ImageDataLock(inputs))
            using (new ImageDataLock(output))
            {
                for (int y = 0; y < output.Height; y++)
                {
                    // The sums must be cleared for each row. Otherwise the previous row's totals
                    // would add into this one.
                    Array.Clear(sums, 0, values);
                    foreach (Image2d input in inputs)
                    {
                        byte* line = ((byte**)input.Data.dataLines)[y];
                        for (int i = 0; i < values; i++)
                        {
                            // For example, three Gray8 inputs with values 10, 11 and 13 at the
                            // same place sum to 34.
                            sums[i] += Read(line, i, pixelType);
                        }
                    }

                    byte* outLine = ((byte**)output.Data.dataLines)[y];
                    for (int i = 0; i < values; i++)
                    {
                        // Continuing the example, 34 / 3 = 11.33 is passed to Write, which stores
                        // 11 for integer types. The mean of in-range inputs stays within the
                        // type's range.
                        Write(outLine, i, pixelType, sums[i] / inputs.Length);
                    }
                }
            }
        }

        /// <summary>
        /// The element index is scaled by the typed pointer, so i counts values, not bytes.
        /// </summary>
        private static unsafe double Read(byte* line, int i, PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Gray8:
                case PixelType.Bgr24:
                    return line[i];
                case PixelType.Gray16:
                case PixelType.Bgr48:
                    return ((ushort*)line)[i];
                default:
                    return ((float*)line)[i];
            }
        }

        /// <summary>
        /// Math.Round rounds halves to even by default. For example, a mean of 2.5 becomes 2 and
        /// 3.5 becomes 4. Float outputs store the mean unrounded.
        /// </summary>
        private static unsafe void Write(byte* line, int i, PixelType pixelType, double value)
        {
            switch (pixelType)
            {
                case PixelType.Gray8:
                case PixelType.Bgr24:
                    line[i] = (byte)Math.Round(value);
                    break;
                case PixelType.Gray16:
                case PixelType.Bgr48:
                    ((ushort*)line)[i] = (ushort)Math.Round(value);
                    break;
                default:
                    ((float*)line)[i] = (float)value;
                    break;
            }
        }
    }
}
