/*
 * Measures how well a source tile and its right or lower neighbour, the template, match when one
 * is shifted by up to errorX and errorY pixels around the expected overlap. Each public method
 * picks a scoring routine by mode. The plain modes loop over every shift and call a function that
 * scores one aligned pair of windows. The RoiOnly modes cut a smaller template window and let one
 * native valid-mode call score all shifts at once. Both paths yield a (2*errorX+1) x (2*errorY+1)
 * grid, with the expected placement at the center cell (errorX, errorY), wrapped in a
 * ProximityResult.
 */
using System;
using Zenlelio.Micro;
using CyriTix;
using Zenlelio.Micro.Processing.Ipp;

namespace Zenlelio.Micro.Acquisition.Processing
{
    public static partial class ProximityCalculator
    {
        /// <summary>
        /// Calculates a cross correlation of both images, meaning, the focus lies on the overlap and the x/y distance. See further hints for MeasureProximityLeftRight
        /// </summary>
        /// <param name="measureMode">How to measure the proximity?</param>
        /// <param name="width">Width of both input images</param>
        /// <param name="height">Height of both input images</param>
        /// <param name="pictureSource">Pointer to first image - image that is to be moved.</param>
        /// <param name="strideSource">Bytes per line of first image.</param>
        /// <param name="pictureTemplate">Pointer to second image - image that is taken as a template.</param>
        /// <param name="strideTemplate">Bytes per line of second image.</param>
        /// <param name="overlapX">Estimated horizontal overlap of both images.</param>
        /// <param name="errorX">Error in dislocation in horizontal direction.</param>
        /// <param name="errorY">Error in dislocation in vertical direction.</param>
        /// <returns>Returns an instance of ProximityResult, that can be queried for the optimal position.</returns>
        public static ProximityResult MeasureProximityLeftRight(ProximityMeasureMode measureMode, int width, int height,
            PixelType pixelType, IntPtr pictureSource, int strideSource, IntPtr pictureTemplate, int strideTemplate, int overlapX, int errorX, int errorY)
        {
            // Item1 and Item2 are the grid width and height, and Item3 holds the scores.
            Tuple<int, int, float[]> result;

            // Plain modes pass a scorer for one window pair, while RoiOnly modes pass one that
            // fills the whole grid; the mode is stored in the result so it can pick max or min
            // later.
            switch (measureMode)
            {
                case ProximityMeasureMode.Euclidian:
                    result = MeasureProximityLeftRight(width, height, pixelType, pictureSource, strideSource,
                        pictureTemplate, strideTemplate, overlapX, errorX, errorY, Euclidean);
                    return new ProximityResult(measureMode, result.Item1, result.Item2, result.Item3);

                case ProximityMeasureMode.CrossCorrelation:
                    result = MeasureProximityLeftRight(width, height, pixelType, pictureSource, strideSource,
                        pictureTemplate, strideTemplate, overlapX, errorX, errorY, CrossCorr);
                    return new ProximityResult(measureMode, result.Item1, result.Item2, result.Item3);
                
                case ProximityMeasureMode.CrossCorrelationRoiOnly:
                    result = MeasureProximityLeftRight2(width, height, pixelType, pictureSource, strideSource, pictureTemplate, strideTemplate, overlapX, errorX, errorY, CrossCorrValid);
                    return new ProximityResult(measureMode, result.Item1, result.Item2, result.Item3);

                case ProximityMeasureMode.EuclidianRoiOnly:
                    result = MeasureProximityLeftRight2(width, height, pixelType, pictureSource, strideSource, pictureTemplate, strideTemplate, overlapX, errorX, errorY, EuclideanValid);
                    return new ProximityResult(measureMode, result.Item1, result.Item2, result.Item3);

                default:
                    // Any mode not listed throws before any image is read.
                    throw new ArgumentException("Unknown enum value.");
            }
        }


        /// <summary>
        /// Same as MeasureProximityLeftRight, but on top/bottom images.
        /// </summary>
        /// <param name="measureMode">Measurement mode to be calculated.</param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="pictureSource"></param>
        /// <param name="strideSource"></param>
        /// <param name="pictureTemplate"></param>
        /// <param name="strideTemplate"></param>
        /// <param name="overlapY"></param>
        /// <param name="errorX"></param>
        /// <param name="errorY"></param>
        /// <returns></returns>
        public static ProximityResult MeasureProximityTopBottom(ProximityMeasureMode measureMode, int width, int height, 
            PixelType pixelType, IntPtr pictureSource, int strideSource, IntPtr pictureTemplate, int strideTemplate, int overlapY, int errorX, int errorY)
        {
            Tuple<int, int, float[]> result;

            // Same dispatch as the left/right method, with the overlap measured in rows.
            switch (measureMode)
            {
                case ProximityMeasureMode.Euclidian:
                    result = MeasureProximityTopBottom(width, height, pixelType, pictureSource, strideSource, 
                        pictureTemplate, strideTemplate, overlapY, errorX, errorY, Euclidean);
                    return new ProximityResult(measureMode, result.Item1, result.Item2, result.Item3);

                case ProximityMeasureMode.CrossCorrelation:
                    result = MeasureProximityTopBottom(width, height, pixelType, pictureSource, strideSource,
                        pictureTemplate, strideTemplate, overlapY, errorX, errorY, CrossCorr);
                    return new ProximityResult(measureMode, result.Item1, result.Item2, result.Item3);

                case ProximityMeasureMode.CrossCorrelationRoiOnly:
                    // The RoiOnly paths require overlapY above 2*errorY, which the called method
                    // checks.
                    result = MeasureProximityTopBottom2(width, height, pixelType, pictureSource, strideSource, pictureTemplate, strideTemplate, overlapY, errorX, errorY, CrossCorrValid);
                    return new ProximityResult(measureMode, result.Item1, result.Item2, result.Item3);

                case ProximityMeasureMode.EuclidianRoiOnly:
                    result = MeasureProximityTopBottom2(width, height, pixelType, pictureSource, strideSource, pictureTemplate, strideTemplate, overlapY, errorX, errorY, EuclideanValid);
                    return new ProximityResult(measureMode, result.Item1, result.Item2, result.Item3);

                default:
                    throw new ArgumentException("Unknown enum value.");
            }
        }


        /// <summary>
        /// Does a cross correlation or proximity calculation on images. This works, when
        /// one image is taken as a template, and is tried to be matched with the other one,
        /// which is the source. The RoI for the resulting image is part of the left part
        /// of the template (errorX/errorY smaller than overlapX) or out of the right area of
        /// the source image. The result is not determined on the whole source and template, but
        /// only for the left region of the template up to overlapX+errorX. Thus, whenever an optimal
        /// overlay is achieved, the right part of the source image will nearly match with most parts of the 
        /// left hand part of the template image. Of course, the top and bottom are to be ignored as well.
        /// </summary>
        /// <param name="width">Common width of images.</param>
        /// <param name="height">Common height of images.</param>
        /// <param name="picSource">Pointers to image source.</param>
        /// <param name="strideSource">Bytes per line in source image.</param>
        /// <param name="picTemplate">Pointer to image template.</param>
        /// <param name="strideTemplate">Bytes per line in template image.</param>
        /// <param name="overlapX">Expected overlap to the left column.</param>
        /// <param name="errorX">Maximum expected horizontal error.</param>
        /// <param name="errorY">Maximum expected vertical error.</param>
        /// <param name="ptrFunc">Function that determines wether to execute ProximityCalculator.CrossCorr or ProximityCalculator.Euclidean.</param>
        /// <returns></returns>
        private static Tuple<int, int, float[]> MeasureProximityLeftRight(int width, int height,
            PixelType pixelType, IntPtr picSource, int strideSource, IntPtr picTemplate, int strideTemplate, int overlapX, int errorX, int errorY,
            Func<int, int, IntPtr, int, IntPtr, int, float> ptrFunc)
        {
            // Keeps the leftmost window start, width - overlapX - errorX, at least 1. Example:
            // width 1000, overlapX 100, errorX 5 gives 895.
            if (overlapX + errorX >= width)
                throw new ArgumentException("Overlap plus expected error in X cannot be greater than width.");

            // errorY below height keeps every window height, height - |dy|, at least 1.
            if (width <= 0 || height <= 0 || errorY >= height)
                throw new ArgumentException("Invalid or inconsistent arguments.");


            // Results
            int resultWidth = 2 * errorX + 1;
            // Example: errorX 5 and errorY 3 give an 11 x 7 grid of 77 floats.
            int resultHeight = 2 * errorY + 1;
            var result = new float[resultWidth * resultHeight];


            // Input
            int offX = width - overlapX;
            // Pixel counts are added straight to byte addresses below, which matches one byte per
            // pixel; other pixel types throw.
            if (pixelType == PixelType.Gray8)
            {
                for (int dx = -errorX; dx <= errorX; dx++)
                {
                    for (int dy = -errorY; dy <= errorY; dy++)
                    {
                        // The source window starts at column offX + dx and row max(dy, 0), and its
                        // width overlapX - dx makes it end at the source's right edge for every
                        // dx. With width 1000 and overlapX 100, dx = -5 covers columns 895 to 999
                        // (105 columns) and dx = 5 covers 905 to 999 (95 columns).
                        IntPtr ptrSource = picSource + Math.Max(dy, 0) * strideSource + offX + dx;
                        // The template window always starts at column 0. A negative dy moves its
                        // start down instead of the source's, so height - |dy| rows are compared
                        // in both cases.
                        IntPtr ptrTemplate = picTemplate + Math.Max(-dy, 0) * strideTemplate;

                        // The cell index puts dx = -errorX, dy = -errorY at element 0 and zero
                        // shift at the center; for 11 x 7 that is element 38.
                        result[(dx + errorX) + (dy + errorY) * resultWidth] =
                            ptrFunc.Invoke(overlapX - dx, height - Math.Abs(dy), ptrSource, strideSource, ptrTemplate, strideTemplate);
                    }
                }
            }
            else
                throw new NotImplementedException("Only implemented for PixelType=Gray8.");


            return new Tuple<int, int, float[]>(resultWidth, resultHeight, result);
        }



        /// <summary>
        /// Does a cross correlation or proximity calculation on images. This works, when
        /// one image is taken as a template, and is tried to be matched with the other one,
        /// which is the source. The RoI for the resulting image is part of the left part
        /// of the template (errorX/errorY smaller than overlapX) or out of the right area of
        /// the source image. The result is not determined on the whole source and template, but
        /// only for the left region of the template up to overlapX+errorX. Thus, whenever an optimal
        /// overlay is achieved, the right part of the source image will nearly match with most parts of the 
        /// left hand part of the template image. Of course, the top and bottom are to be ignored as well.
        /// </summary>
        /// <param name="width">Common width of images.</param>
        /// <param name="height">Common height of images.</param>
        /// <param name="picSource">Pointers to image source.</param>
        /// <param name="strideSource">Bytes per line in source image.</param>
        /// <param name="picTemplate">Pointer to image template.</param>
        /// <param name="strideTemplate">Bytes per line in template image.</param>
        /// <param name="overlapX">Expected overlap to the left column.</param>
        /// <param name="errorX">Maximum expected horizontal error.</param>
        /// <param name="errorY">Maximum expected vertical error.</param>
        /// <param name="ptrFunc">Function that determines wether to execute ProximityCalculator.CrossCorrValid or ProximityCalculator.EuclideanValid.</param>
        /// <returns></returns>
        unsafe private static Tuple<int, int, float[]> MeasureProximityLeftRight2(int width, int height,
            PixelType pixelType, IntPtr picSource, int strideSource, IntPtr picTemplate, int strideTemplate, int overlapX, int errorX, int errorY,
            Action<PixelType, IntPtr, int, int, int, IntPtr, int, int, int, IntPtr, int> ptrFunc)
        {
            // coverWidth below is only positive while overlapX exceeds 2*errorX.
            if (width <= 0 || height <= 0 || errorY >= height)
                throw new ArgumentException("Invalid or inconsistent arguments.");

            if (overlapX - 2 * errorX <= 0) throw new ArgumentException("2*errorX must be less than overlapX.");


            // LoadRegions that are to be correlated, IntegrationRegion and SearchRegion
            int offsetSourceX = errorX;
            int offsetSourceY = errorY;
            // The template window is inset by errorX and errorY on each side. Example: overlapX
            // 100, errorX 5, height 800, errorY 3 give a 90 x 794 window starting at column 5, row
            // 3.
            int coverWidth = overlapX - 2 * errorX;
            int coverHeight = height - 2 * errorY;

            // Column where the right overlap strip of the source begins; it offsets the source
            // pointer, while offsetSourceX and offsetSourceY offset the template pointer.
            int offsetTemplateX = width - overlapX;


            // Correlation result - 1st: overlap, 2nd: template Roi within overlap
            int resultWidth = 2 * errorX + 1;
            // A valid-mode result of a 100 x 800 strip against a 90 x 794 window is (100-90+1) x
            // (800-794+1) = 11 x 7, the same as this grid, so every cell is filled.
            int resultHeight = 2 * errorY + 1;
            var result = new float[resultWidth * resultHeight];

            // fixed pins the result array so the native call can write through resultPtr;
            // resultWidth*4 is the byte length of one float row.
            fixed (float* resultPtr = result)
            {
                // Column offsets are scaled by bytes per pixel and rows by the stride, so this
                // path passes on any pixel type the helper knows.
                int bytesPerPixel = PixelHelper.GetBytesPerPixel(pixelType);
                ptrFunc.Invoke(pixelType, picSource + offsetTemplateX * bytesPerPixel, strideSource, overlapX, height, picTemplate + offsetSourceX * bytesPerPixel + offsetSourceY * strideTemplate, strideTemplate, coverWidth, coverHeight, new IntPtr(resultPtr), resultWidth * 4);
            }

            return new Tuple<int, int, float[]>(resultWidth, resultHeight, result);
        }


        /// <summary>
        /// Same as ProximityCalculator.MeasureProximityLeftRight, but on top/bottom images.
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="picA"></param>
        /// <param name="strideA"></param>
        /// <param name="picB"></param>
        /// <param name="strideB"></param>
        /// <param name="overlapY"></param>
        /// <param name="errorX"></param>
        /// <param name="errorY"></param>
        /// <returns></returns>
        private static Tuple<int, int, float[]> MeasureProximityTopBottom(int width, int height,
            PixelType pixelType, IntPtr picA, int strideA, IntPtr picB, int strideB, int overlapY, int errorX, int errorY,
            Func<int, int, IntPtr, int, IntPtr, int, float> ptrFunc)
        {
            // Keeps the topmost window start, height - overlapY - errorY, at least 1.
            if (overlapY + errorY >= height)
                throw new ArgumentException("Overlap plus expected error in y cannot be greater than height.");

            // errorX below width keeps every window width, width - |dx|, at least 1.
            if (width <= 0 || height <= 0 || errorX >= width)
                throw new ArgumentException("Invalid or inconsistent arguments.");


            // Results
            int resultWidth = 2 * errorX + 1;
            int resultHeight = 2 * errorY + 1;
            var result = new float[resultWidth * resultHeight];



            // Input
            int offY = height - overlapY;
            // As in the left/right loop, pixel offsets are added as bytes, so only one-byte pixels
            // are accepted.
            if (pixelType == PixelType.Gray8)
            {
                for (int dx = -errorX; dx <= errorX; dx++)
                {
                    for (int dy = -errorY; dy <= errorY; dy++)
                    {
                        // The source window starts at row offY + dy of the bottom strip and column
                        // max(dx, 0), and its height overlapY - dy makes it end at the bottom
                        // edge. With height 800 and overlapY 100, dy = 3 covers rows 703 to 799
                        // (97 rows).
                        IntPtr ptrSource = picA + (offY + dy) * strideA + Math.Max(dx, 0);
                        // The template starts at row 0. A negative dx moves its start right
                        // instead of the source's, so width - |dx| columns are compared.
                        IntPtr ptrTemplate = picB + Math.Max(-dx, 0);

                        // Same cell layout as the left/right loop: zero shift lands at (errorX,
                        // errorY).
                        result[(dx + errorX) + (dy + errorY) * resultWidth] =
                            ptrFunc.Invoke(width - Math.Abs(dx), overlapY - dy, ptrSource, strideA, ptrTemplate, strideB);
                    }
                }
            }
            else
                throw new NotImplementedException("Only implemented for PixelType=Gray8.");


            return new Tuple<int, int, float[]>(resultWidth, resultHeight, result);
        }


        /// <summary>
        /// Same as ProximityCalculator.MeasureProximityLeftRight, but on top/bottom images.
        /// 
        /// givenROI is Top overlapY, and thus goes over the whole width.
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="picSource"></param>
        /// <param name="strideSource"></param>
        /// <param name="picTemplate"></param>
        /// <param name="strideTemplate"></param>
        /// <param name="overlapY"></param>
        /// <param name="errorX"></param>
        /// <param name="errorY"></param>
        /// <returns></returns>
        unsafe private static Tuple<int, int, float[]> MeasureProximityTopBottom2(int width, int height,
            PixelType pixelType, IntPtr picSource, int strideSource, IntPtr picTemplate, int strideTemplate, int overlapY, int errorX, int errorY,
            Action<PixelType, IntPtr, int, int, int, IntPtr, int, int, int, IntPtr, int> ptrFunc)
        {
            if (width <= 0 || height <= 0 || errorX >= width)
                throw new ArgumentException("Invalid or inconsistent arguments.");

            // Guarantees coverHeight below is at least 1.
            if (overlapY - 2 * errorY <= 0) throw new ArgumentException("2*errorY must be less than overlapY.");



            // Input
            int offsetSourceX = errorX;
            int offsetSourceY = errorY;
            int coverWidth = width - 2 * errorX;
            // Example: width 1000 and errorX 5 give 990 columns, and overlapY 100 and errorY 3
            // give 94 rows. A valid result of a 1000 x 100 strip against that window is 11 x 7,
            // matching the grid.
            int coverHeight = overlapY - 2 * errorY;

            // Row where the bottom strip of the source begins; the pointer moves down by whole
            // strides, so no per-pixel scaling is needed.
            int offsetTemplateY = height - overlapY;



            // Correlation result - 1st: overlap, 2nd: template Roi within overlap
            int resultWidth = 2 * errorX + 1;
            int resultHeight = 2 * errorY + 1;
            var result = new float[resultWidth * resultHeight];

            fixed (float* resultPtr = result)
            {
                int bytesPerPixel = PixelHelper.GetBytesPerPixel(pixelType);
                ptrFunc.Invoke(pixelType, picSource + offsetTemplateY * strideSource, strideSource, width, overlapY, picTemplate + offsetSourceX * bytesPerPixel + offsetSourceY * strideTemplate, strideTemplate, coverWidth, coverHeight, new IntPtr(resultPtr), resultWidth * 4);
            }

            return new Tuple<int, int, float[]>(resultWidth, resultHeight, result);
        }

        /// <summary>
        /// Adapter that fits the Action signature the RoiOnly paths expect. It requests 32-bit
        /// float output, which matches the float[] grid that ProximityResult reads as Gray32f.
        /// </summary>
        private static void CrossCorrValid(PixelType pixelType, IntPtr source, int sourceStep, int sourceWidth, int sourceHeight, IntPtr template, int templateStep, int templateWidth, int templateHeight, IntPtr ptrDest, int destStep)
        {
#pragma warning disable CS0618 // Type or member is obsolete
            IppPrimitives.CrossCorrValid_Norm(pixelType, source, sourceStep, sourceWidth, sourceHeight, template, templateStep, templateWidth, templateHeight, PixelType.Gray32Float, ptrDest, destStep);
#pragma warning restore CS0618 // Type or member is obsolete
        }


        /// <summary>
        /// Same adapter shape for the squared-distance score, whose best cell ProximityResult takes
        /// as the minimum.
        /// </summary>
        private static void EuclideanValid(PixelType pixelType, IntPtr source, int sourceStep, int sourceWidth, int sourceHeight, IntPtr template, int templateStep, int templateWidth, int templateHeight, IntPtr ptrDest, int destStep)
        {
#pragma warning disable CS0618 // Type or member is obsolete
            IppPrimitives.SqrDistanceValid_Norm(pixelType, source, sourceStep, sourceWidth, sourceHeight, template, templateStep, templateWidth, templateHeight, PixelType.Gray32Float, ptrDest, destStep);
#pragma warning restore CS0618 // Type or member is obsolete
        }
    }
}
