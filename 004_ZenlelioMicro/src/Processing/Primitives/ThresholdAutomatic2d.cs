/*
 * Thresholds a scalar 2D image automatically. It builds one histogram of the whole input, derives
 * low and high thresholds from it with the chosen method, and passes them with the binary and
 * invert settings to Threshold2d, which writes Output. Non-scalar input, or any histogram result
 * other than exactly one histogram, returns without writing Output.
 */
using System.Diagnostics.CodeAnalysis;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{ 
    public class ThresholdAutomatic2d : ImageProcessingPrimitive2d1In1Out
    {
        #region Constructor
        public ThresholdAutomatic2d()
        {
            CreateBinary = true;
            InvertResult = false;
            // Defaults to binary output, not inverted, using the IsoData method.
            Method = ThresholdingMethod.IsoData;
        }
        #endregion


        #region Properties
        public bool CreateBinary { get; set; }
        public bool InvertResult { get; set; }
        public ThresholdingMethod Method { get; set; }
        #endregion


        #region Run
        public override void Execute()
        {
            // histogramming on integer and float data gray only
            if (!PixelHelper.IsScalar(Input.PixelType))
                return;

            bool isFloat = !PixelHelper.GetIsInteger(Input.PixelType);

            var hist = new ImageHistogram2d();
            // Float data is binned into 65536 bins, while integer types use their type maximum plus
            // one as the bin count.
            hist.HistogramLength = isFloat ? 65536 : (int)PixelHelper.GetMaxValue(Input.PixelType) + 1;
            hist.Execute(Input, Input); // second image not relevant for histogram, just pass something to pass local test
            var allHist = hist.Histogram;
            // Only a single histogram is used, and any other count ends the run with Output
            // unchanged.
            if (allHist.Length != 1)
                return;
            double lowThresh, highThresh;
            ThresholdBase.GetThresholds(allHist[0], Method, isFloat, true, out lowThresh, out highThresh);

            var th = new Threshold2d();
            th.ThresholdLowB = lowThresh;
            th.ThresholdHighB = highThresh;
            th.CreateBinary = CreateBinary;
            th.InvertResult = InvertResult;
            // define a lookup table for uint8 and uint16, not for float
            if (PixelHelper.GetIsInteger(Input.PixelType))
                th.Table = th.CreateTable(Input.PixelType);
            else
                th.Table = null;
            // No second image is given to Threshold2d, so only Input and Output take part.
            th.Execute(Input, null, Output);
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return pixelType == PixelType.Gray8 || pixelType == PixelType.Gray16 || pixelType == PixelType.Gray32Float;
        }
        #endregion
    }
}
