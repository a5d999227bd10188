/*
 * Turns an image into outlined regions by thresholded tracing, plateau splitting or square tiling,
 * always filling the caller's regsOut in place and returning it after TouchRegions. Every tracing
 * variant hands the real work to a TraceRegions2d routine, so this class only picks defaults and
 * packs arguments. The many SplitBinary overloads fill in missing settings and funnel into one
 * single-channel and one three-channel overload, and both end in the same SplitBinary1 call. The
 * overload that takes only regsOut reads no image at all and sizes its one region from the
 * analyzer's image dimensions.
 */
using Zenlelio.Micro.Data;
using CyriTix.Primitives;
using Zenlelio.Micro.Analyzing;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Analyzing.Measurement;

namespace Zenlelio.Micro.Analyzing.Apl
{
    public class Functions2dImageToRegions : Functions2dBase
    {
        public Functions2dImageToRegions(Analyzer2dData analyzer)
            : base(analyzer)
        {

        }

        //sets a single region covering the whole image
        public Regions2d SplitBinary(Regions2d regsOut)
        {
            //test if region is null
            if (regsOut == null) return null;

            // Clearing first makes the result exactly one region, whatever regsOut held before; a
            // null collection returns null before any state changes.
            regsOut.Clear();

            Region2d reg = new Region2d();
            // The rectangle starts at the origin and spans the analyzer's image size, so a 640 by
            // 480 image gives one region at (0,0) sized 640 by 480.
            reg.SetRectangle(0, 0, Analyzer.Images.ImageWidth, Analyzer.Images.ImageHeight);

            regsOut.Add(reg);
            // The count change is raised once, after the single Add, when the collection already
            // holds its final contents.
            regsOut.RaiseCountChanged();
            return TouchRegions(regsOut);
        }
        //splits a binary image into polygon regions
        public Regions2d SplitBinary(Image2d imageIn, Regions2d regsOut, double thrsLow, double thrsHigh, TraceImageThresholdMode thrsMode, long minArea, bool connectivity8, TraceImageModes mode)
        {
            // Passing a null frame leaves the internal measurement frame unset.
            return SplitBinary(imageIn, regsOut, thrsLow, thrsHigh, thrsMode, minArea, connectivity8, mode, null);

        }

        //splits a binary image into polygon regions and sets internal measurment frame
        public Regions2d SplitBinary(Image2d imageIn, Regions2d regsOut, double thrsLow, double thrsHigh, TraceImageThresholdMode thrsMode, long minArea, bool connectivity8, TraceImageModes mode, MeasureFrame frame)
        {
            // The single image and its thresholds are wrapped in one-element arrays so that one
            // and three channels share the same SplitBinary1 entry point.
            TraceRegions2d.SplitBinary1(new object[] { imageIn }, regsOut, new double[] { thrsLow }, new double[] { thrsHigh }, thrsMode, minArea, connectivity8, mode, frame);
            return TouchRegions(regsOut);
        }

        //multichannel SplitBinary1
        public Regions2d SplitBinary(Image2d imageIn1, Image2d imageIn2, Image2d imageIn3, Regions2d regsOut, double thrsLow1, double thrsLow2, double thrsLow3, double thrsHigh1, double thrsHigh2, double thrsHigh3, TraceImageThresholdMode thrsMode, long minArea, bool connectivity8, TraceImageModes mode)
        {
            return SplitBinary(imageIn1, imageIn2, imageIn3, regsOut, thrsLow1, thrsLow2, thrsLow3, thrsHigh1, thrsHigh2, thrsHigh3, thrsMode, minArea, connectivity8, mode, null);

        }

        //multichannel SplitBinary1 with frame
        public Regions2d SplitBinary(Image2d imageIn1, Image2d imageIn2, Image2d imageIn3, Regions2d regsOut, double thrsLow1, double thrsLow2, double thrsLow3, double thrsHigh1, double thrsHigh2, double thrsHigh3, TraceImageThresholdMode thrsMode, long minArea, bool connectivity8, TraceImageModes mode, MeasureFrame frame)
        {
            // Images and thresholds are paired by array position, so the second image is traced
            // with thrsLow2 and thrsHigh2.
            TraceRegions2d.SplitBinary1(new object[] { imageIn1, imageIn2, imageIn3 }, regsOut, new double[] { thrsLow1, thrsLow2, thrsLow3 }, new double[] { thrsHigh1, thrsHigh2, thrsHigh3 }, thrsMode, minArea, connectivity8, mode, frame);
            return TouchRegions(regsOut);
        }

        //splits a binary image into polygon regions
        public Regions2d SplitBinary(Image2d imageIn, Regions2d regsOut, double thrsLow, double thrsHigh)
        {
            // Fills in the default threshold mode, a minimum area of 0, 8-connectivity and the
            // default trace mode.
            return SplitBinary(imageIn, regsOut, thrsLow, thrsHigh, TraceImageThresholdMode.Default, 0, true, TraceImageModes.Default);
        }

        //splits a binary image into polygon regions
        public Regions2d SplitBinary(Image2d imageIn, Regions2d regsOut, double thrsLow)
        {
            // The upper threshold is left open at double.MaxValue, so only thrsLow bounds the
            // range.
            return SplitBinary(imageIn, regsOut, thrsLow, double.MaxValue, TraceImageThresholdMode.Default, 0, true, TraceImageModes.Default);
        }

        //splits a binary image into polygon regions
        public Regions2d SplitBinary(Image2d imageIn, Regions2d regsOut)
        {
            // The range starts at 1 with no finite upper limit, e.g. for a 0/1 mask the value 1
            // lies inside and 0 does not.
            return SplitBinary(imageIn, regsOut, 1, double.MaxValue, TraceImageThresholdMode.Default, 0, true, TraceImageModes.Default);
        }

        //splits a binary image into polygon regions
        public Regions2d SplitBinary(Image2d imageIn, Regions2d regsOut, long minArea, bool connectivity8, bool fill)
        {
            TraceImageModes md = TraceImageModes.Default;
            if (fill)
            {
                // The OR keeps every bit of Default and adds AddLevel1Regions, so fill only ever
                // adds to the trace mode.
                md |= TraceImageModes.AddLevel1Regions;
            }
            return SplitBinary(imageIn, regsOut, 1, double.MaxValue, TraceImageThresholdMode.Default, minArea, connectivity8, md);
        }

        //splits a binary image into polygon regions
        public Regions2d SplitBinary(Image2d imageIn, Regions2d regsOut, double thrsLow, double thrsHigh, long minArea, bool fill)
        {
            TraceImageModes md = TraceImageModes.Default;
            if (fill)
            {
                md |= TraceImageModes.AddLevel1Regions;
            }
            // Unlike the overload above, connectivity is fixed at 8 here, and the caller cannot
            // change it.
            return SplitBinary(imageIn, regsOut, thrsLow, thrsHigh, TraceImageThresholdMode.Default, minArea, true, md);
        }

        //converts an image into regions, thereby splitting it
        public Regions2d SplitPlateaus(Image2d imageIn, Regions2d regsOut, int thrsLow, int thrsHigh, TraceImageThresholdMode thrsMode, long minArea, int levelBitCount, GrayTraceImageModes mode)
        {
            TraceRegions2d.SplitPlateaus1(imageIn, regsOut, thrsLow, thrsHigh, thrsMode, minArea, levelBitCount, mode);
            return TouchRegions(regsOut);
        }

        //converts an image into regions, thereby splitting it
        public Regions2d SplitPlateaus(Image2d imageIn, Regions2d regsOut)
        {
            // Defaults are a value range from 1 to int.MaxValue, a minimum area of 1 and a level
            // bit count of 8.
            return SplitPlateaus(imageIn, regsOut, 1, int.MaxValue, TraceImageThresholdMode.Default, 1, 8, GrayTraceImageModes.Default);
        }

        //converts an image into regions, thereby splitting it
        public Regions2d SplitPlateaus(Image2d imageIn, Regions2d regsOut, GrayTraceImageModes mode)
        {
            return SplitPlateaus(imageIn, regsOut, 1, int.MaxValue, TraceImageThresholdMode.Default, 1, 8, mode);
        }



        /// <summary>
        /// Tiles the image with squares of the given size and returns the tiles as regions.
        /// </summary>
        internal Regions2d SplitSquares(Image2d imageIn, Regions2d regsOut, int size)
        {
            TraceRegions2d.SplitSquares(imageIn, regsOut, size);
            return TouchRegions(regsOut);
        }

        internal Regions2d SplitSquaresTree(Image2d imageIn, Regions2d regsOut, int maxDifference)
        {
            // Fixes the minimum square size at 1 and leaves only maxDifference to the caller.
            TraceRegions2d.SplitSquaresTree(imageIn, regsOut, maxDifference, 1);
            return TouchRegions(regsOut);
        }

        internal Regions2d SplitSquaresTree(Image2d imageIn, Regions2d regsOut, int maxDifference, int minSize)
        {
            TraceRegions2d.SplitSquaresTree(imageIn, regsOut, maxDifference, minSize);
            return TouchRegions(regsOut);
        }


    }
}
