/*
 * The computing halves of the dual-view processing (absent). The raw frame holds the reflected
 * view left of CenterX (mirrored) and the transmitted view right of it, as ElnerioCalibration2d
 * splits it. For a point X, Y of the covered region (in view coordinates) the transmitted value T
 * is the frame at CenterX + X; the calibration's disparity plane gives the x offset d at which the
 * reflected view shows the same point, so R is the frame at CenterX - 1 - (X + d), linearly
 * interpolated. With shading correction each view is divided by its 8-bit chart image (255 =
 * brightest). The compensation factor C (the reflected over the transmitted mean of the chart)
 * brings T to R's level: the sectioned image is C T - R (the out-of-focus light, which both views
 * share in that ratio, cancels), the widefield image C T + R. Modes: SideBySide writes sectioned
 * and widefield next to each other, Reflected the registered reflected view, Flat the widefield
 * image, the others the sectioned image; pixels whose raw value lies within SaturationThreshold of
 * the clip value (the frame's when none is set) give the sectioned replacement grey value. Auto normalization maps each image by
 * its factor and offset; every output is clipped to 0..ClipValue.
 */
using System;
using System.Windows;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class ElnerioProcessing2d
    {
        private delegate void PixelVisitor(int x, int y, double transmitted, double reflected, bool saturated);

        /// <summary>
        /// Bilinear resampling of a calibration plane to the output's size (the sizes Execute gave it).
        /// </summary>
        private static unsafe void GetScaledImagesOnData(Image2dData input, Image2dData output, float scaleX, float scaleY)
        {
            for (int y = 0; y < output.Height; y++)
            {
                double sy = Math.Min(Math.Max((y + 0.5) / scaleY - 0.5, 0), input.Height - 1);
                int y0 = (int)sy;
                int y1 = Math.Min(y0 + 1, input.Height - 1);
                double fy = sy - y0;
                for (int x = 0; x < output.Width; x++)
                {
                    double sx = Math.Min(Math.Max((x + 0.5) / scaleX - 0.5, 0), input.Width - 1);
                    int x0 = (int)sx;
                    int x1 = Math.Min(x0 + 1, input.Width - 1);
                    double fx = sx - x0;
                    double top = ElnerioCalibration2d.GetValue(input, x0, y0) * (1 - fx) + ElnerioCalibration2d.GetValue(input, x1, y0) * fx;
                    double bottom = ElnerioCalibration2d.GetValue(input, x0, y1) * (1 - fx) + ElnerioCalibration2d.GetValue(input, x1, y1) * fx;
                    SetValue(output, x, y, top * (1 - fy) + bottom * fy);
                }
            }
        }

        private static void GetNormInfoOnData(Image2dData raw, Image2dData disparity, ElnerioCalibrationInfo info, ref SimNormalizationInfo normInfo, double cFactor)
        {
            GetNormInfoOnData(raw, disparity, null, null, info, ref normInfo, cFactor);
        }

        /// <summary>
        /// The range of the sectioned and the widefield image over the covered region.
        /// </summary>
        private static void GetNormInfoOnData(Image2dData raw, Image2dData disparity, Image2dData? shadingTransmitted, Image2dData? shadingReflected, ElnerioCalibrationInfo info, ref SimNormalizationInfo normInfo, double cFactor)
        {
            float minS = float.MaxValue, maxS = float.MinValue, minW = float.MaxValue, maxW = float.MinValue;
            Int32Rect region = GetRegion(info, raw, 0, 0);
            VisitRegion(raw, disparity, shadingTransmitted, shadingReflected, info, normInfo, region, (x, y, t, r, saturated) =>
            {
                float s = (float)(cFactor * t - r);
                float w = (float)(cFactor * t + r);
                minS = Math.Min(minS, s);
                maxS = Math.Max(maxS, s);
                minW = Math.Min(minW, w);
                maxW = Math.Max(maxW, w);
            });
            normInfo.MinSectioned = Math.Min(normInfo.MinSectioned, minS);
            normInfo.MaxSectioned = Math.Max(normInfo.MaxSectioned, maxS);
            normInfo.MinWidefield = Math.Min(normInfo.MinWidefield, minW);
            normInfo.MaxWidefield = Math.Max(normInfo.MaxWidefield, maxW);
        }

        private static void ExecuteOnData(Image2dData raw, Image2dData output, Image2dData disparity, ProcessingParameters parameters)
        {
            ExecuteOnData(raw, output, disparity, null, null, parameters);
        }

        private static void ExecuteOnData(Image2dData raw, Image2dData output, Image2dData disparity, Image2dData? shadingTransmitted, Image2dData? shadingReflected, ProcessingParameters parameters)
        {
            bool sideBySide = parameters.ProcessingMode == ElnerioProcessingMode.SideBySide;
            int width = sideBySide ? output.Width / 2 : output.Width;
            Int32Rect region = GetRegion(parameters.CalibInfo, raw, width, output.Height);
            SimNormalizationInfo norm = parameters.NormInfo;
            double clip = norm.ClipValue > 0 ? norm.ClipValue : PixelHelper.GetMaxValue(output.PixelType);
            double c = parameters.CFactor;
            VisitRegion(raw, disparity, shadingTransmitted, shadingReflected, parameters.CalibInfo, parameters.NormInfo, region, (x, y, t, r, saturated) =>
            {
                double sectioned = saturated ? norm.SectionedReplacementGreyValue : (c * t - r + norm.SectionedOffset) * norm.SectionedFactor;
                double widefield = (c * t + r + norm.WidefieldOffset) * norm.WidefieldFactor;
                switch (parameters.ProcessingMode)
                {
                    case ElnerioProcessingMode.SideBySide:
                        SetValue(output, x, y, Clip(sectioned, clip));
                        SetValue(output, x + width, y, Clip(widefield, clip));
                        break;
                    case ElnerioProcessingMode.Reflected:
                        SetValue(output, x, y, Clip(r, clip));
                        break;
                    case ElnerioProcessingMode.Flat:
                        SetValue(output, x, y, Clip(widefield, clip));
                        break;
                    default:
                        SetValue(output, x, y, Clip(sectioned, clip));
                        break;
                }
            });
        }

        private static void AutoCFactorOnData(Image2dData raw, Image2dData disparity, ProcessingParameters parameters, ref double compensationFactor, ref double sectionedMinimum)
        {
            AutoCFactorOnData(raw, disparity, null, null, parameters, ref compensationFactor, ref sectionedMinimum);
        }

        /// <summary>
        /// The plane's factor is the smallest that leaves its sectioned image nowhere negative
        /// (the largest R / T); the minimum is that of the sectioned image with the factor the
        /// plane was given, so that the caller keeps the factor of the plane it fits worst.
        /// </summary>
        private static void AutoCFactorOnData(Image2dData raw, Image2dData disparity, Image2dData? shadingTransmitted, Image2dData? shadingReflected, ProcessingParameters parameters, ref double compensationFactor, ref double sectionedMinimum)
        {
            double factor = 0;
            double minimum = double.MaxValue;
            double c = parameters.CFactor;
            Int32Rect region = GetRegion(parameters.CalibInfo, raw, 0, 0);
            VisitRegion(raw, disparity, shadingTransmitted, shadingReflected, parameters.CalibInfo, parameters.NormInfo, region, (x, y, t, r, saturated) =>
            {
                if (saturated)
                {
                    return;
                }

                if (t > 0)
                {
                    factor = Math.Max(factor, r / t);
                }

                minimum = Math.Min(minimum, c * t - r);
            });
            if (factor > 0)
            {
                compensationFactor = factor;
            }

            sectionedMinimum = minimum;
        }

        /// <summary>
        /// The covered region in view coordinates: from the current coverage region's origin, as
        /// wide and high as asked (the region's size when 0), inside the view and the frame.
        /// </summary>
        private static Int32Rect GetRegion(ElnerioCalibrationInfo info, Image2dData raw, int width, int height)
        {
            Int32Rect region = info.CurrentCoverageRegion.IsEmpty ? info.GetIntersectedCoverageRegion(raw.Height) : info.CurrentCoverageRegion;
            int x = Math.Max(0, region.X);
            int y = Math.Max(0, region.Y);
            int w = width > 0 ? width : region.Width;
            int h = height > 0 ? height : region.Height;
            int viewWidth = Math.Min(info.MidWidth, Math.Min(info.CenterX, raw.Width - info.CenterX));
            w = Math.Max(0, Math.Min(w, viewWidth - x));
            h = Math.Max(0, Math.Min(h, raw.Height - y));
            return new Int32Rect(x, y, w, h);
        }

        /// <summary>
        /// Calls visit with the output position (relative to the region) and the transmitted and
        /// registered reflected values of each point of the region.
        /// </summary>
        private static void VisitRegion(Image2dData raw, Image2dData disparity, Image2dData? shadingTransmitted, Image2dData? shadingReflected, ElnerioCalibrationInfo info, SimNormalizationInfo normInfo, Int32Rect region, PixelVisitor visit)
        {
            int viewWidth = Math.Min(info.MidWidth, Math.Min(info.CenterX, raw.Width - info.CenterX));
            double saturation = (normInfo.ClipValue > 0 ? normInfo.ClipValue : PixelHelper.GetMaxValue(raw.PixelType)) - normInfo.SaturationThreshold;
            for (int y = 0; y < region.Height; y++)
            {
                int yv = region.Y + y;
                for (int x = 0; x < region.Width; x++)
                {
                    int xv = region.X + x;
                    double t = ElnerioCalibration2d.GetValue(raw, info.CenterX + xv, yv);
                    double d = xv < disparity.Width && yv < disparity.Height ? ElnerioCalibration2d.GetValue(disparity, xv, yv) : 0;
                    double xr = Math.Min(Math.Max(xv + d, 0), viewWidth - 1);
                    int xr0 = (int)xr;
                    int xr1 = Math.Min(xr0 + 1, viewWidth - 1);
                    double fr = xr - xr0;
                    double r0 = ElnerioCalibration2d.GetValue(raw, info.CenterX - 1 - xr0, yv);
                    double r1 = ElnerioCalibration2d.GetValue(raw, info.CenterX - 1 - xr1, yv);
                    double r = r0 + fr * (r1 - r0);
                    bool saturated = Math.Max(r0, Math.Max(r1, t)) >= saturation;
                    if (shadingTransmitted.HasValue && shadingReflected.HasValue)
                    {
                        t *= 255.0 / Math.Max(1.0, ElnerioCalibration2d.GetValue(shadingTransmitted.Value, Math.Min(xv, shadingTransmitted.Value.Width - 1), Math.Min(yv, shadingTransmitted.Value.Height - 1)));
                        r *= 255.0 / Math.Max(1.0, ElnerioCalibration2d.GetValue(shadingReflected.Value, Math.Min(xr0, shadingReflected.Value.Width - 1), Math.Min(yv, shadingReflected.Value.Height - 1)));
                    }

                    visit(x, y, t, r, saturated);
                }
            }
        }

        private static double Clip(double value, double clip)
        {
            return value < 0 ? 0 : (value > clip ? clip : value);
        }

        private static unsafe void SetValue(Image2dData data, int x, int y, double value)
        {
            if (x >= data.Width || y >= data.Height)
            {
                return;
            }

            byte* line = ((byte**)data.dataLines)[y];
            switch (data.PixelType)
            {
                case PixelType.Gray8:
                    line[x] = (byte)Math.Min(255, Math.Max(0, Math.Round(value)));
                    break;
                case PixelType.Gray16:
                    ((ushort*)line)[x] = (ushort)Math.Min(65535, Math.Max(0, Math.Round(value)));
                    break;
                case PixelType.Gray32Float:
                    ((float*)line)[x] = (float)value;
                    break;
                default:
                    throw new NotSupportedException(data.PixelType.ToString());
            }
        }
    }
}
