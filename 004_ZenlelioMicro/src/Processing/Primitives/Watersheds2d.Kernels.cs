/*
 * The image halves of Watersheds2d (standard definitions): the grey levels are read into one point
 * list per value 0..255 (points are indices into the label array, which has a one-cell border, in
 * raster order; levels without pixels stay null), and the label array is written out either as
 * basins (every region its label, counted from 1 and wrapping after 255; 0 where no region is) or
 * as watershed lines (255 where the right or lower neighbour belongs to another region, else 0).
 */
using System;
using System.Collections.Generic;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class Watersheds2d
    {
        private static unsafe List<Int32>[] GetGreyValuesFromImageByte(Image2dData inputData)
        {
            var greyValues = new List<Int32>[256];
            int linelength = inputData.width + 2;
            for (int y = 0; y < inputData.height; y++)
            {
                byte* line = ((byte**)inputData.dataLines)[y];
                for (int x = 0; x < inputData.width; x++)
                {
                    byte value = line[x];
                    if (greyValues[value] == null)
                    {
                        greyValues[value] = new List<Int32>();
                    }
                    greyValues[value].Add((y + 1) * linelength + x + 1);
                }
            }
            return greyValues;
        }

        private static unsafe void WriteOutputImageBasinByte(Int32[] labels, Image2dData outputData, IFunctionExecuteSite site)
        {
            int linelength = outputData.width + 2;
            for (int y = 0; y < outputData.height; y++)
            {
                byte* line = ((byte**)outputData.dataLines)[y];
                for (int x = 0; x < outputData.width; x++)
                {
                    int label = labels[(y + 1) * linelength + x + 1];
                    line[x] = (byte)(label >= 2 ? (label - 2) % 255 + 1 : 0);
                }
            }
        }

        private static unsafe void WriteOutputImageShedsByte(Int32[] labels, Image2dData outputData)
        {
            int linelength = outputData.width + 2;
            for (int y = 0; y < outputData.height; y++)
            {
                byte* line = ((byte**)outputData.dataLines)[y];
                for (int x = 0; x < outputData.width; x++)
                {
                    int point = (y + 1) * linelength + x + 1;
                    int label = labels[point];
                    bool shed = (x + 1 < outputData.width && labels[point + 1] >= 2 && labels[point + 1] != label)
                                || (y + 1 < outputData.height && labels[point + linelength] >= 2 && labels[point + linelength] != label);
                    line[x] = (byte)(label >= 2 && shed ? 255 : 0);
                }
            }
        }
    }
}
