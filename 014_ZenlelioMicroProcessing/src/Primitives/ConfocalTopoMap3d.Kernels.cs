/*
 * The computing half of ConfocalTopoMap3d (absent; written from its row workers): ExecuteOnData
 * checks the parameters, takes the first depth stage positions as the abscissae and runs the Gray8
 * or Gray16 row worker on every row of the stack. CalculateCubicSplines gives the natural cubic
 * spline through the profile as four arrays indexed by sample (value, first, second and third
 * derivative at that sample), the form GetCentroid and GetMaximum scale by 1/2 and 1/6.
 */
using System;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Numerics;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class ConfocalTopoMap3d
    {
        private static unsafe void ExecuteOnData(Image3dData confocalData, Image2dData textureData, Image2dData heightmapData, double[] stagePositions,
            ExecutionSiteHelper site, int threadCount, bool useTextureMIP, bool useHeightmapMaxDetection)
        {
            CheckParameters(confocalData, textureData, heightmapData, stagePositions);

            float[] abscissae = new float[confocalData.depth];
            for (int k = 0; k < abscissae.Length; k++)
            {
                abscissae[k] = (float)stagePositions[k];
            }

            int threads = Math.Max(1, threadCount);
            for (int y = 0; y < confocalData.height; y++)
            {
                float* heightLine = ((float**)heightmapData.dataLines)[y];
                switch (confocalData.PixelType)
                {
                    case PixelType.Gray8:
                        CreateTopographyGray8((byte***)confocalData.dataSlices, heightLine, ((byte**)textureData.dataLines)[y], confocalData.width, y,
                            abscissae, site, threads, useTextureMIP, useHeightmapMaxDetection);
                        break;
                    case PixelType.Gray16:
                        CreateTopographyGray16((ushort***)confocalData.dataSlices, heightLine, ((ushort**)textureData.dataLines)[y], confocalData.width, y,
                            abscissae, site, threads, useTextureMIP, useHeightmapMaxDetection);
                        break;
                    default:
                        throw ProcessingExceptionHelper.UnsupportedInputPixelType("ConfocalTopoMap3d", confocalData.PixelType);
                }
            }
        }

        internal static unsafe float[][] CalculateCubicSplines(float* abscissae, float* intensities, int size)
        {
            double[] x = new double[size];
            double[] y = new double[size];
            for (int i = 0; i < size; i++)
            {
                x[i] = abscissae[i];
                y[i] = intensities[i];
            }

            double[][] rows = CubicSpline.CalculateCubicSplines(x, y);
            float[][] coefficients = { new float[size], new float[size], new float[size], new float[size] };
            for (int i = 0; i < size; i++)
            {
                for (int c = 0; c < 4; c++)
                {
                    coefficients[c][i] = (float)rows[i][c];
                }
            }

            return coefficients;
        }
    }
}
