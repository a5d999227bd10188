/*
 * The isotropy correction Correlation's ExecuteCore asks for (absent; written from its caller). The
 * pixel sizes along X, Y and the processing dimension come from the resolution info when it gives
 * them (resolution width over sampling), else from the document's scaling; the iso scale is the
 * finest of them, and the correction of each axis is its pixel size over the iso scale (how many
 * iso pixels one pixel spans), so ExecuteCore's size times correction is the size in iso pixels.
 * Scaling is needed when some axis differs from the iso scale; without any pixel size the
 * correction is 1 on every axis and the iso scale 1.
 */
using System;
using CyriTix;
using Zenlelio.Micro.Processing.Numerics;

namespace Zenlelio.Micro.Processing
{
    public partial class Correlation
    {
        private Vector GetIsoScaling(ImageDocument input, PSFChannelInfo resolutionInfo, out double isoScale, out bool needsIsoScaling)
        {
            double sizeX = ScalingOf(input, "X");
            double sizeY = ScalingOf(input, "Y");
            double sizeThird = ScalingOf(input, ProcessingDimension == ImageDimension.None ? null : ProcessingDimension.ToString());
            // A sampling counts pixels per resolution width (TheoreticalPSF: Rayleigh width over the
            // transverse scale, axial FWHM over the axial scale, in micrometres), so the pixel size
            // is width / sampling, in metres as the scaling.
            if (resolutionInfo != null && resolutionInfo.TransverseSampling > 0)
            {
                sizeX = sizeY = resolutionInfo.TransverseRayleigh / resolutionInfo.TransverseSampling * 1e-6;
            }

            if (resolutionInfo != null && resolutionInfo.AxialSampling > 0)
            {
                sizeThird = resolutionInfo.AxialFWHM / resolutionInfo.AxialSampling * 1e-6;
            }

            var sizes = new[] { sizeX, sizeY, sizeThird };
            double finest = double.MaxValue;
            foreach (double size in sizes)
            {
                if (size > 0 && size < finest)
                {
                    finest = size;
                }
            }

            isoScale = finest == double.MaxValue ? 1.0 : finest;
            var correction = new Vector(3);
            needsIsoScaling = false;
            for (int i = 0; i < 3; i++)
            {
                correction[i] = sizes[i] > 0 ? sizes[i] / isoScale : 1.0;
                needsIsoScaling |= Math.Abs(correction[i] - 1.0) > 1e-9;
            }

            return correction;
        }

        /// <summary>
        /// The document's pixel size along the named axis, 0 when it has none.
        /// </summary>
        private static double ScalingOf(ImageDocument input, string axis)
        {
            if (input == null || axis == null || input.Metadata.Scaling == null)
            {
                return 0;
            }

            // An axis without a scaling reads as the shared pixel item (1 pixel), no distance.
            UnitItem item = input.Metadata.Scaling[axis];
            return item is DistanceUnitItem ? item.Value : 0;
        }
    }
}
