/*
 * Helpers for images of float pixels. Add and multiply change the image in place, line by line and
 * in parallel. Max and mean reduce each line with PLINQ and then combine the per-line results.
 * ToAscii writes every pixel as text. Max and mean reject non-Float images, while the other
 * helpers read each line as width floats, so their callers must pass a Float image.
 */
using System;
using CyriTix;
using CyriTix.Primitives;
using System.Text;
using System.Globalization;
using System.Linq;

namespace Zenlelio.Micro.Processing.Primitives
{
	/// <summary>
    /// Utility methods for floating point image.
	/// </summary>
	public static class FloatImageUtils
	{

        /// <summary>
        /// Adds <paramref name="f"/> to <paramref name="image"/>
        /// </summary>
        /// <param name="image">The image, it gets overwritten with the sum</param>
        /// <param name="f">Floating point to add</param>
        public static unsafe void ParallelAdd(this Image2d image, float f)
        {
            int width = image.Width;
            // Lines are processed in parallel. Each callback touches only its own line, so no
            // locking is needed.
            Image2dBasics.ParallelForEachLine(image,
                delegate(int y, IntPtr line)
                {
                    float* pfline = (float*)line;
                    for (int x = 0; x < width; x++)
                    {
                        float* pf = pfline + x;
                        *pf += f;
                    }
                });
        }

        /// <summary>
        /// Returns maximum value in the image
        /// </summary>
        /// <param name="image">The image</param>
        /// <returns>Maximum</returns>
		public static double ParallelMax(Image2d image)
		{
			// Assigned inside the DoUnsafe callback through the closure and returned afterwards.
			double result = 0; 
			Image2dBasics.DoUnsafe(delegate(Image2d img)
			{
				if (img.PixelType != PixelType.Gray32Float)
				{
					throw new ArgumentException("Pixeltype has to be float for mean computation");
				}

                int width = img.Width;

                IntPtr[] lines = img.GetDataLinesArray();

                result  = lines.AsParallel().Select(
                    delegate(IntPtr linePtr)
                    {
                        // Starting at negative infinity gives -Infinity for a zero-width image. A
                        // NaN pixel never wins the comparison, so NaN values are skipped.
                        double max = Double.NegativeInfinity;
                        unsafe
                        {
                            float* pline = (float*)linePtr;
                            for (int x = 0; x < width; x++)
                            {
                                float val = pline[x];
                                if (max < val)
                                {
                                    max = val;
                                }
                            }
                        }
                        return max;
                    }).DefaultIfEmpty(Double.NegativeInfinity).Max();
            }, image);
			
			return result;
		}

        /// <summary>
        /// Multiplies <paramref name="input"/> with <paramref name="f"/>
        /// </summary>
        /// <param name="input">The image</param>
        /// <param name="f">Floating point factor</param>
        public static unsafe void ParallelMultiply(Image2d input, float f)
        {
            // The pixel update has the same per-line parallel pattern as ParallelAdd.
            Image2dBasics.ParallelForEachLine(input,
                delegate(int y, IntPtr line)
                {
                    float* pfline = (float*)line;
                    for (int x = 0; x < input.Width; x++)
                    {
                        float* pf = pfline + x;
                        *pf *= f;
                    }
                });
        }

        /// <summary>
        /// Compute the mean value aof an image.
        /// </summary>
        /// <param name="image">The image</param>
        /// <returns>Mean value</returns>
		public static double ParallelMean(this Image2d image)
		{
			double result = 0;
			Image2dBasics.DoUnsafe(delegate(Image2d img)
			{
				if (img.PixelType != PixelType.Gray32Float)
				{
					throw new ArgumentException("Pixeltype has to be float for mean computation");
				}

				int width = img.Width;
				int height = img.Height;

				// An empty image leaves the result at 0 and avoids dividing by zero.
				if (width > 0 && height > 0)
				{
                    IntPtr[] lines = img.GetDataLinesArray();
                    result = lines.AsParallel().Select(
                        delegate(IntPtr linePtr)
                        {
                            // Sums are accumulated in double per line and then summed across
                            // lines, which reduces float rounding over large images.
                            double line = 0;
                            unsafe
                            {
                                float* pline = (float*)linePtr;
                                for (int x = 0; x < width; x++)
                                {
                                    line += pline[x];
                                }
                            }
                            return line;
                        }).Sum();

					// Divides by width and then by height to give the overall mean. Example: a 2x2
					// image with 1, 2, 3, 4 sums to 10, and 10/2/2 = 2.5.
					result /= (width);
					result /= (height);
				}
			}, image);
			return result;
		}

        /// <summary>
        /// Converts FloatImage to Ascii
        /// </summary>
        /// <param name="image">FloatImage to convert</param>
        /// <returns>Result</returns>
        public static unsafe string ToAscii(Image2d image, string format = "e")
        {
            // Each row becomes "y v v ... " followed by a line break. With the default "e" format
            // and the invariant culture, 1.5 is written as 1.500000e+000.
            StringBuilder sb = new StringBuilder();

            int width = image.Width;
            // Uses the sequential line loop, since the shared StringBuilder is not safe for
            // parallel appends.
            Image2dBasics.ForEachLine(image,
                delegate(int y, IntPtr ptr)
                {
                    float* pLine = (float*)ptr;
                    sb.Append(y).Append(' ');

                    for (int x = 0; x < width; x++)
                    {
                        sb.Append(pLine[x].ToString(format, CultureInfo.InvariantCulture)).Append(' ');
                    }
                    sb.AppendLine();
                });

            return sb.ToString();
        }
	}
}
