/*
 * The computing halves of ColocalizationExtract2d: a pixel is taken when its plot region (see
 * ScatterPlot2d.GetRegion) is one of the selected quadrants, the mask (input 2) is nonzero there
 * and, with scatter regions, its plot position lies in a selected region. Without overlay, outputs
 * 0 and 1 get the horizontal and vertical values of the taken pixels; with overlay, output 0
 * (Bgr24) gets the colour of the pixel's region (colours in region order Horizontal, Vertical,
 * Colocalization, Background). Execute has zeroed the outputs before.
 */
using System;
using System.Windows.Media;
using CyriTix;
using CyriTix.Primitives;
using static Zenlelio.Micro.Processing.ScatterPlot;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class ColocalizationExtract2d
    {
        public void ExecuteOnData(Image2dData[] inputs, Image2dData[] outputs, Quadrants quadrant, int thresholdHorizontal, int thresholdVertical)
        {
            this.Extract(inputs, outputs, quadrant, thresholdHorizontal, thresholdVertical, null, null);
        }

        public void ExecuteOnData(Image2dData[] inputs, Image2dData[] outputs, Quadrants quadrant, int thresholdHorizontal, int thresholdVertical, ScatterRegions scatterRegions)
        {
            this.Extract(inputs, outputs, quadrant, thresholdHorizontal, thresholdVertical, null, scatterRegions);
        }

        public void ExecuteOnData(Image2dData[] inputs, Image2dData[] outputs, Quadrants quadrant, int thresholdHorizontal, int thresholdVertical, Color[] overlayColours)
        {
            this.Extract(inputs, outputs, quadrant, thresholdHorizontal, thresholdVertical, overlayColours ?? new Color[0], null);
        }

        public void ExecuteOnData(Image2dData[] inputs, Image2dData[] outputs, Quadrants quadrant, int thresholdHorizontal, int thresholdVertical, Color[] overlayColours, ScatterRegions scatterRegions)
        {
            this.Extract(inputs, outputs, quadrant, thresholdHorizontal, thresholdVertical, overlayColours ?? new Color[0], scatterRegions);
        }

        /// <summary>
        /// overlayColours null: copy the channels; otherwise paint output 0 in region colours.
        /// </summary>
        private unsafe void Extract(Image2dData[] inputs, Image2dData[] outputs, Quadrants quadrant, int thresholdHorizontal, int thresholdVertical, Color[] overlayColours, ScatterRegions scatterRegions)
        {
            bool[,] regionMask = ScatterPlot2d.GetRegionMask(scatterRegions);
            int width = Math.Min(inputs[0].width, inputs[1].width);
            int height = Math.Min(inputs[0].height, inputs[1].height);
            int bytesPerPixel = inputs[0].GetBytesPerPixel();

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    if (inputs.Length > 2 && ScatterPlot2d.GetValue(inputs[2], x, y) == 0)
                    {
                        continue;
                    }

                    double h = ScatterPlot2d.GetValue(inputs[0], x, y);
                    double v = ScatterPlot2d.GetValue(inputs[1], x, y);
                    int region = ScatterPlot2d.GetRegion(h, v, thresholdHorizontal, thresholdVertical);
                    if ((quadrant & (Quadrants)(1 << region)) == 0 || !ScatterPlot2d.IsInRegions(regionMask, scatterRegions, h, v))
                    {
                        continue;
                    }

                    if (overlayColours == null)
                    {
                        for (int o = 0; o < 2 && o < outputs.Length; o++)
                        {
                            byte* source = ((byte**)inputs[o].dataLines)[y] + (x * bytesPerPixel);
                            byte* target = ((byte**)outputs[o].dataLines)[y] + (x * bytesPerPixel);
                            Buffer.MemoryCopy(source, target, bytesPerPixel, bytesPerPixel);
                        }
                    }
                    else if (region < overlayColours.Length)
                    {
                        Bgr24Pixel* target = ((Bgr24Pixel**)outputs[0].dataLines)[y] + x;
                        Color colour = overlayColours[region];
                        target->Blue = colour.B;
                        target->Green = colour.G;
                        target->Red = colour.R;
                    }
                }
            }
        }
    }
}
