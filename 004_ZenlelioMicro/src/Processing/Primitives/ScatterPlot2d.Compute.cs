/*
 * The computing half of ScatterPlot2d (standard definition: a 2D histogram of two channels) and the
 * pieces the colocalization primitives share with it: a pixel (h, v) lands at plot column
 * frame.X + h * (frame.Width - 1) / scaleHorizontal and plot row frame.Y + frame.Height - 1 -
 * v * (frame.Height - 1) / scaleVertical (vertical axis up from the frame bottom, as the
 * colocalization view draws its threshold lines); values beyond the scale land on the frame edge.
 * The plot regions of a pixel follow the thresholds: Horizontal (only h >= threshold), Vertical
 * (only v >= threshold), Colocalization (both), Background (neither).
 */
using System;
using System.Windows;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Numerics;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class ScatterPlot2d
    {
        /// <summary>
        /// Adds one count per pixel pair of inputs 0 and 1 to the Gray32Float output at its plot
        /// position; a third input, if given, is a mask (only nonzero pixels count).
        /// </summary>
        public unsafe void ExecuteOnData(Image2dData[] inputs, Image2dData output, int scaleHorizontal, int scaleVertical, Int32Rect frame)
        {
            double sx = (frame.Width - 1) / (double)Math.Max(1, scaleHorizontal);
            double sy = (frame.Height - 1) / (double)Math.Max(1, scaleVertical);
            int width = Math.Min(inputs[0].width, inputs[1].width);
            int height = Math.Min(inputs[0].height, inputs[1].height);
            float** outLines = (float**)output.dataLines;
            var helper = new ExecutionSiteHelper(ExecuteSite, "Scatter plot...", height);

            for (int y = 0; y < height; y++)
            {
                if (helper.SetProgress_CheckCancel())
                {
                    return;
                }

                for (int x = 0; x < width; x++)
                {
                    if (inputs.Length > 2 && GetValue(inputs[2], x, y) == 0)
                    {
                        continue;
                    }

                    int px = GetPlotX(GetValue(inputs[0], x, y), sx, frame);
                    int py = GetPlotY(GetValue(inputs[1], x, y), sy, frame);
                    outLines[py][px] += 1f;
                }
            }
        }

        /// <summary>
        /// Maps the summed frequencies inside the frame to the output type's range in place:
        /// normalized (LSM compatible) linearly, the largest frequency to the type's maximum;
        /// otherwise logarithmically. Any nonzero frequency stays at least 1; float output keeps the
        /// counts.
        /// </summary>
        public static unsafe void ScaleFrequency(Image2dData data, Int32Rect frame, int scatterPlotSize, float maximumFrequency, PixelType outputPixelType, bool isLsmCompatible)
        {
            if (!PixelHelper.GetIsInteger(outputPixelType) || maximumFrequency <= 0)
            {
                return;
            }

            double maxOut = PixelHelper.GetMaxValue(outputPixelType);
            double logMax = Math.Log(1.0 + maximumFrequency);
            int right = Math.Min(Math.Min(frame.X + frame.Width, scatterPlotSize), data.width);
            int bottom = Math.Min(Math.Min(frame.Y + frame.Height, scatterPlotSize), data.height);
            float** lines = (float**)data.dataLines;
            for (int y = Math.Max(0, frame.Y); y < bottom; y++)
            {
                for (int x = Math.Max(0, frame.X); x < right; x++)
                {
                    float f = lines[y][x];
                    if (f <= 0)
                    {
                        continue;
                    }

                    double scaled = isLsmCompatible ? f * maxOut / maximumFrequency : maxOut * Math.Log(1.0 + f) / logMax;
                    lines[y][x] = (float)Math.Max(1.0, Math.Min(maxOut, Math.Floor(scaled + 0.5)));
                }
            }
        }

        internal static int GetPlotX(double value, double scale, Int32Rect frame)
        {
            return frame.X + IpMath.Clip((int)((value * scale) + 0.5), frame.Width - 1, 0);
        }

        internal static int GetPlotY(double value, double scale, Int32Rect frame)
        {
            return frame.Y + frame.Height - 1 - IpMath.Clip((int)((value * scale) + 0.5), frame.Height - 1, 0);
        }

        /// <summary>
        /// Region index of a pixel pair: 0 Horizontal, 1 Vertical, 2 Colocalization, 3 Background
        /// (the ScatterPlot.PlotRegion values).
        /// </summary>
        internal static int GetRegion(double horizontal, double vertical, int thresholdHorizontal, int thresholdVertical)
        {
            bool h = horizontal >= thresholdHorizontal;
            bool v = vertical >= thresholdVertical;
            return h && v ? 2 : h ? 0 : v ? 1 : 3;
        }

        /// <summary>
        /// Whether each plot pixel lies in a selected scatter region (nonzero in the regions image);
        /// null (no restriction) if no regions image was made.
        /// </summary>
        internal static unsafe bool[,] GetRegionMask(ScatterPlot.ScatterRegions regions)
        {
            Image2d image = regions?.ScatterRegionsImage;
            if (image == null || image.Width == 0)
            {
                return null;
            }

            using (new ImageDataLock(image))
            {
                Image2dData data = image.Data;
                var mask = new bool[data.height, data.width];
                for (int y = 0; y < data.height; y++)
                {
                    for (int x = 0; x < data.width; x++)
                    {
                        mask[y, x] = GetValue(data, x, y) != 0;
                    }
                }

                return mask;
            }
        }

        /// <summary>
        /// Whether the pixel pair's plot position lies in a selected region of the mask.
        /// </summary>
        internal static bool IsInRegions(bool[,] regionMask, ScatterPlot.ScatterRegions regions, double horizontal, double vertical)
        {
            if (regionMask == null)
            {
                return true;
            }

            Int32Rect frame = regions.Frame;
            int px = GetPlotX(horizontal, regions.ScaleX, frame);
            int py = GetPlotY(vertical, regions.ScaleY, frame);
            return py >= 0 && px >= 0 && py < regionMask.GetLength(0) && px < regionMask.GetLength(1) && regionMask[py, px];
        }

        /// <summary>
        /// The gray value at (x, y) of an 8, 16 bit (unsigned or signed), 32 bit or float gray image (complex: the magnitude).
        /// </summary>
        internal static unsafe double GetValue(Image2dData data, int x, int y)
        {
            byte* line = ((byte**)data.dataLines)[y];
            switch (data.PixelType)
            {
                case PixelType.Gray8:
                    return line[x];
                case PixelType.Gray16:
                    return ((ushort*)line)[x];
                case PixelType.Int16:
                    return ((short*)line)[x];
                case PixelType.Gray32Float:
                    return ((float*)line)[x];
                case PixelType.Gray32:
                    return ((uint*)line)[x];
                case PixelType.Gray64ComplexFloat:
                    return Math.Sqrt(((Gray64ComplexFloatPixel*)line)[x].Norm());
                default:
                    throw new NotSupportedException("Pixel type " + data.PixelType + " is not supported.");
            }
        }
    }
}
