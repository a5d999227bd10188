/*
 * The histogram threshold of a region class as the segmenters use it: SetParameters takes the
 * class's threshold parameter and whether the input is colour; the segmentation is valid when one
 * of its ranges is valid; GetThresholds returns the lower and upper limit of each component (a
 * component whose range is not valid passes its whole range) and, for the selected class, keeps
 * them as the selected values. SetHistogram hands the histogram of the images the segmentation
 * thresholds to the parameter's viewer.
 */
using System;
using System.Collections.Generic;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Analyzing.Apl;
using Zenlelio.Micro.Analyzing.Parameters;

namespace Zenlelio.Micro.Analyzing.Processing
{
    /// <summary>
    /// Threshold settings of one region class, read once per segmentation.
    /// </summary>
    public class ThresholdHistogramParameter
    {
        AnalysisParameterThresholdHistogram parameter;
        bool isColor;

        public void SetParameters(AnalysisParameterThresholdHistogram para, bool isColor)
        {
            this.parameter = para;
            this.isColor = isColor;
        }

        /// <summary>
        /// Whether the colour input is thresholded in hue, lightness and saturation.
        /// </summary>
        public bool IsHLS
        {
            get { return parameter != null && parameter.IsHLS; }
        }

        public bool IsSegmentationValid
        {
            get { return parameter != null && parameter.GetIsValid(isColor); }
        }

        /// <summary>
        /// Limits of a gray input: { lower, upper }.
        /// </summary>
        public double[] GetThresholds(Image2d image, out double lower, out double upper, bool isSelected)
        {
            Range(1, out lower, out upper);
            if (isSelected)
            {
                parameter.SelectedValueLower1 = (int)lower;
                parameter.SelectedValueUpper1 = (int)upper;
            }
            return new[] { lower, upper };
        }

        /// <summary>
        /// Limits of the three components of a colour input: { lower1, upper1, lower2, upper2,
        /// lower3, upper3 }.
        /// </summary>
        public double[] GetThresholds(Image2d image1, Image2d image2, Image2d image3, out double lower1, out double upper1,
            out double lower2, out double upper2, out double lower3, out double upper3, bool isSelected)
        {
            Range(1, out lower1, out upper1);
            Range(2, out lower2, out upper2);
            Range(3, out lower3, out upper3);
            if (isSelected)
            {
                parameter.SelectedValueLower1 = (int)lower1;
                parameter.SelectedValueUpper1 = (int)upper1;
                parameter.SelectedValueLower2 = (int)lower2;
                parameter.SelectedValueUpper2 = (int)upper2;
                parameter.SelectedValueLower3 = (int)lower3;
                parameter.SelectedValueUpper3 = (int)upper3;
            }
            return new[] { lower1, upper1, lower2, upper2, lower3, upper3 };
        }

        void Range(int component, out double lower, out double upper)
        {
            switch (component)
            {
                case 1:
                    lower = parameter.IsValid1 ? parameter.ValueLower1 : parameter.Minimum1;
                    upper = parameter.IsValid1 ? parameter.ValueUpper1 : parameter.Maximum1;
                    break;
                case 2:
                    lower = parameter.IsValid2 ? parameter.ValueLower2 : parameter.Minimum2;
                    upper = parameter.IsValid2 ? parameter.ValueUpper2 : parameter.Maximum2;
                    break;
                default:
                    lower = parameter.IsValid3 ? parameter.ValueLower3 : parameter.Minimum3;
                    upper = parameter.IsValid3 ? parameter.ValueUpper3 : parameter.Maximum3;
                    break;
            }
        }

        /// <summary>
        /// Sets the parameter's pixel type and passes the histogram (256 bins over the value range
        /// of the pixel type) of the images named in segmentReturnPara to its viewer.
        /// </summary>
        public static void SetHistogram(Analyzer2dData analyzerData, PixelType pixelType, AnalysisParameterThresholdHistogram para,
            SegmentReturnPara segmentReturnPara)
        {
            if (para == null)
            {
                return;
            }

            para.PixelType = pixelType;
            if (para.ViewModel == null || segmentReturnPara == null || segmentReturnPara.SegmentImageNames == null)
            {
                return;
            }

            var histograms = new List<UInt32[]>();
            double high = 0;
            foreach (string name in segmentReturnPara.SegmentImageNames)
            {
                if (name == null || !analyzerData.Images.Contains(name))
                {
                    continue;
                }
                Image2d image = analyzerData.Images[name];
                double max = MaximumValue(image);
                high = Math.Max(high, max);
                histograms.Add(Histogram(image, max));
            }
            if (histograms.Count == 0)
            {
                return;
            }

            var histo = new ChannelHistogram();
            histo.UpdateFromArray(histograms[0], histograms.Count > 1 ? histograms[1] : histograms[0],
                histograms.Count > 2 ? histograms[2] : histograms[0], 0, high, 0, high, pixelType);
            para.ViewModel.UpdateHistogram(histo);
        }

        static double MaximumValue(Image2d image)
        {
            switch (image.PixelType)
            {
                case PixelType.Gray16: return 65535;
                case PixelType.Gray32Float: return 1;
                default: return 255;
            }
        }

        static unsafe UInt32[] Histogram(Image2d image, double max)
        {
            var bins = new UInt32[256];
            image.BeginAccess();
            try
            {
                byte** lines = (byte**)image.Data.dataLines;
                for (int y = 0; y < image.Height; y++)
                {
                    for (int x = 0; x < image.Width; x++)
                    {
                        double v;
                        switch (image.PixelType)
                        {
                            case PixelType.Gray8: v = lines[y][x]; break;
                            case PixelType.Gray16: v = ((ushort*)lines[y])[x]; break;
                            case PixelType.Gray32Float: v = ((float*)lines[y])[x]; break;
                            default: return bins;
                        }
                        int bin = (int)(v / (max + (image.PixelType == PixelType.Gray32Float ? 0 : 1)) * 256);
                        bins[bin < 0 ? 0 : bin > 255 ? 255 : bin]++;
                    }
                }
            }
            finally
            {
                image.EndAccess();
            }
            return bins;
        }
    }
}
