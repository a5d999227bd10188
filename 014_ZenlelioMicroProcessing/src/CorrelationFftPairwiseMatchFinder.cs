/*
 * Estimates the translation between a fixed and a moving image subblock and stores it as a 3×4
 * matrix plus a confidence score. SetParameters supplies the border mode, normalization, padding,
 * maximal shift and regions of interest. ComputeTransformationMatrix then clips the regions to the
 * subblocks, pads both to a common size, runs an FFT correlation and picks the peak within the
 * allowed shift. Because the FFT result wraps around, the peak is ambiguous by whole multiples of
 * the result size. The nine wrapped candidates are therefore rechecked on the full images with a
 * normalized scalar product, and the best one is kept.
 */
using System;
using System.Linq;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Ipp;
using Zenlelio.Micro.Processing.Primitives;
using System.Windows;
using Vector = Zenlelio.Micro.Processing.Numerics.Vector;


namespace Zenlelio.Micro.Processing
{
    class CorrelationFftPairwiseMatchFinder : PairwiseMatchFinder
    {
        /// <summary>
        /// Both subblocks are set at construction; the fixed one is the reference and the moving
        /// one is the tile whose offset is measured.
        /// </summary>
        readonly ImageSubBlock fixedSubblock, movingSubblock;
        int paddingPercentage;
        SubsetBounds fixedBounds, movingBounds;
        bool doSobel;
        /// <summary>
        /// Border fill for the fixed image only; the moving image is always padded with Repeat
        /// regardless of this setting.
        /// </summary>
        BorderMode borderMode = BorderMode.Periodic;
        FftCorrelationNormalization normalizationMode = FftCorrelationNormalization.PhaseOnly;
        /// <summary>
        /// Largest accepted shift per axis as a percentage of the fixed subblock's width and
        /// height, e.g. 10 on a 1000-pixel-wide tile allows 100 pixels in X.
        /// </summary>
        Vector maximalShift = new Vector(2);
        
        public CorrelationFftPairwiseMatchFinder(ImageSubBlock fixedSubblock, ImageSubBlock movingSubblock)
        {
            this.fixedSubblock = fixedSubblock;
            this.movingSubblock = movingSubblock;
        }

        /// <summary>
        /// Must run before ComputeTransformationMatrix: the ROI fields start as null, and the first
        /// Clone call there would throw.
        /// </summary>
        public override void SetParameters(BorderMode borderMode, FftCorrelationNormalization normalizationMode, int paddingPercentage, Vector maximalShift, 
            SubsetBounds fixedROI, SubsetBounds movingROI, bool doSobel)
        {
            this.borderMode = borderMode;
            this.normalizationMode = normalizationMode;
            this.paddingPercentage = paddingPercentage;
            this.maximalShift = maximalShift;
            this.fixedBounds = fixedROI;
            this.movingBounds = movingROI;
            this.doSobel = doSobel;
        }

        #region FindStitches stuff
        public override void ComputeTransformationMatrix()
        {
            ImageSubBlock fixedImage = fixedSubblock;
            ImageSubBlock movingImage = movingSubblock;
            // Working on clones keeps Intersect from shrinking the stored ROIs and the subblocks'
            // own bounds, so the method can be called repeatedly.
            SubsetBounds fixedImageBounds = fixedImage.Bounds.Clone();
            SubsetBounds movingImageBounds = movingImage.Bounds.Clone();
            SubsetBounds fixedRoi = this.fixedBounds.Clone();
            SubsetBounds movingRoi = this.movingBounds.Clone();
            fixedRoi.Intersect(fixedImageBounds);
            movingRoi.Intersect(movingImageBounds);

            // compute image size for fft transform
            int transformSizeX = Math.Max(fixedRoi.SizeX + (paddingPercentage * movingRoi.SizeX) / 100, movingRoi.SizeX);
            // Both axes use the same rule: the fixed ROI plus the padding percentage of the moving
            // ROI, but never smaller than the moving ROI. Example: fixed width 400, moving width
            // 300 and padding 50 give max(400 + 150, 300) = 550.
            int transformSizeY = Math.Max(fixedRoi.SizeY + (paddingPercentage * movingRoi.SizeY) / 100, movingRoi.SizeY);

            // extract image for fft
            Image2d correlationFirstInputImage = new Image2d();
            Image2d correlationSecondInputImage = new Image2d();

            Image2dBorder imageBorderFixed;
            imageBorderFixed = new Image2dBorder();
            // Each image is centred in the transform size, and with an odd remainder the extra
            // pixel goes to Right/Bottom. In the 550 example the fixed ROI gets 75 pixels left and
            // 75 right, and the moving ROI gets 125 and 125, so both inputs end up equally large.
            imageBorderFixed.Left = Math.Max(0, (transformSizeX - fixedRoi.SizeX) / 2);
            imageBorderFixed.Right = Math.Max(0, (transformSizeX - fixedRoi.SizeX) - imageBorderFixed.Left);
            imageBorderFixed.Top = Math.Max(0, (transformSizeY - fixedRoi.SizeY) / 2);
            imageBorderFixed.Bottom = Math.Max(0, (transformSizeY - fixedRoi.SizeY) - imageBorderFixed.Top);
            imageBorderFixed.Mode = this.borderMode;

            Image2dBorder imageBorderMoving;
            imageBorderMoving = new Image2dBorder();
            imageBorderMoving.Left = Math.Max(0, (transformSizeX - movingRoi.SizeX) / 2);
            imageBorderMoving.Right = Math.Max(0, (transformSizeX - movingRoi.SizeX) - imageBorderMoving.Left);
            imageBorderMoving.Top = Math.Max(0, (transformSizeY - movingRoi.SizeY) / 2);
            imageBorderMoving.Bottom = Math.Max(0, (transformSizeY - movingRoi.SizeY) - imageBorderMoving.Top);
            imageBorderMoving.Mode = BorderMode.Repeat;
              
            if (doSobel)
            {
                InitializeSobelImage2ds(this.fixedSubblock, this.movingSubblock, fixedRoi, movingRoi, 
                    correlationFirstInputImage, correlationSecondInputImage, imageBorderFixed, imageBorderMoving);
            }
            else
            {
                // Without Sobel, both ROIs are copied as 32-bit float grayscale together with
                // their borders, the fixed one using borderMode and the moving one Repeat.
                correlationFirstInputImage.InitializeFrom(this.fixedSubblock, new Int32Rect(fixedRoi.StartX, fixedRoi.StartY, fixedRoi.SizeX, fixedRoi.SizeY), imageBorderFixed, true, PixelType.Gray32Float, true);
                correlationSecondInputImage.InitializeFrom(this.movingSubblock, new Int32Rect(movingRoi.StartX, movingRoi.StartY, movingRoi.SizeX, movingRoi.SizeY), imageBorderMoving, true, PixelType.Gray32Float, true);
            }

            Image2d fftCorrelationResultImage = new Image2d();
            // The result image takes the first input's size and border. The input is inflated by
            // that border before correlating and the result after it, so both cover the same
            // padded extent.
            fftCorrelationResultImage.Initialize(correlationFirstInputImage.Width, correlationFirstInputImage.Height, PixelType.Gray32Float, correlationFirstInputImage.Border);

            correlationFirstInputImage.BeginAccess();
            correlationFirstInputImage.InflateSize(correlationFirstInputImage.Border);
            Correlation2dFFT fftCorrelation = new Correlation2dFFT(correlationFirstInputImage, correlationSecondInputImage, fftCorrelationResultImage);
            fftCorrelation.Normalize = normalizationMode;
            fftCorrelation.Execute();

            Image2dBorder fftCorrelationResultBorder = fftCorrelationResultImage.Border;
            fftCorrelationResultImage.InflateSize(fftCorrelationResultBorder);

            Vector maximalDiff = null;
            float maximalDiffValue;

            Vector maximalShiftInPixel = new Vector(2);
            // Percentages turn into pixels using the full fixed subblock size, not the ROI.
            maximalShiftInPixel[0] = (double)(maximalShift[0] / 100.0 * fixedImageBounds.SizeX);
            maximalShiftInPixel[1] = (double)(maximalShift[1] / 100.0 * fixedImageBounds.SizeY);
            Vector fftAddition = new Vector(2);
            // Offset between correlation coordinates and subblock coordinates: it undoes each
            // ROI's start and its added left/top border, and it is passed to the peak search
            // together with the pixel limit.
            fftAddition[0] = -fixedRoi.StartX + imageBorderFixed.Left + movingRoi.StartX - imageBorderMoving.Left;
            fftAddition[1] = -fixedRoi.StartY + imageBorderFixed.Top + movingRoi.StartY - imageBorderMoving.Top;
            FindMaximumConsideringMaximalShift(fftCorrelationResultImage, maximalShiftInPixel, fftAddition, out maximalDiff, out maximalDiffValue);

            // apply aditional good values here
            Vector finalDiff = new Vector(2);

            // The peak is negated and shifted by the same ROI and border terms. Example: fixed ROI
            // start 600, fixed left border 75, moving ROI start 0, moving left border 125 and a
            // peak at 10 give -10 - 600 + 75 + 0 - 125 = -660.
            finalDiff[0] = -maximalDiff[0] -
                fixedRoi.StartX + imageBorderFixed.Left + movingRoi.StartX - imageBorderMoving.Left;
            finalDiff[1] = -maximalDiff[1] -
                fixedRoi.StartY + imageBorderFixed.Top + movingRoi.StartY - imageBorderMoving.Top;

            Image2d fullFixedImage = new Image2d();
            // Full subblocks without border are used for the check below, because a wrapped
            // candidate may overlap outside the correlated ROIs.
            fullFixedImage.InitializeFrom(fixedImage, new Int32Rect(fixedImage.Bounds.StartX, fixedImage.Bounds.StartY, fixedImage.Bounds.SizeX, fixedImage.Bounds.SizeY), Image2dBorder.Empty, true, PixelType.Gray32Float);

            Image2d fullMovingImage = new Image2d();
            fullMovingImage.InitializeFrom(movingImage, new Int32Rect(movingImage.Bounds.StartX, movingImage.Bounds.StartY, movingImage.Bounds.SizeX, movingImage.Bounds.SizeY), Image2dBorder.Empty, true, PixelType.Gray32Float);

            // float.MinValue marks that no candidate has scored yet; it also decides whether a
            // rejected candidate may still set the fallback offset.
            double maxScalarProduct = float.MinValue;
            Vector maxOffset = new Vector(2);
            maxOffset[0] = 0.0;
            maxOffset[1] = 0.0;

            #region calc the untiled confidence
            // Circular correlation cannot tell a shift d from d ± width or d ± height of the
            // result image, so all nine combinations of -1, 0 and +1 wraps are tried.
            for (int tileY = -1; tileY <= 1; ++tileY)
            {
                for (int tileX = -1; tileX <= 1; ++tileX)
                {
                    // align the images better with this offset
                    double addX = finalDiff[0] + tileX * fftCorrelationResultImage.Width;
                    double addY =
                        finalDiff[1] + tileY * fftCorrelationResultImage.Height;

                    // Candidates beyond the rounded-up pixel limit are dropped without touching
                    // maxOffset. If all nine are dropped, the offset stays 0, 0 and the confidence
                    // stays float.MinValue.
                    if (Math.Abs(addX) > Math.Ceiling(maximalShiftInPixel[0]) ||
                        Math.Abs(addY) > Math.Ceiling(maximalShiftInPixel[1]))
                    {
                        continue;
                    }

                    SubsetBounds sb2 = movingImageBounds.Clone();

                    // Displacing the moving bounds by minus the candidate and intersecting them
                    // with the fixed bounds gives the overlap in shared coordinates; the int cast
                    // truncates the double shift toward zero.
                    sb2.StartX -= (int)finalDiff[0] + tileX * fftCorrelationResultImage.Width;
                    sb2.StartY -= (int)finalDiff[1] + tileY * fftCorrelationResultImage.Height;
                    sb2.Intersect(fixedImageBounds);
                    if (sb2.SizeX < 1 || sb2.SizeY < 1)
                    {
                        // While nothing has scored, each empty-overlap candidate overwrites the
                        // fallback, so the last such candidate in loop order is kept.
                        if (maxScalarProduct == float.MinValue)
                        {
                            maxOffset[0] = (float)tileX;
                            maxOffset[1] = (float)tileY;
                        }
                        continue; // nothing to compare
                    }

                    // Overlap relative to the fixed subblock's origin. Example: fixed starting at
                    // 0 and 1000 wide, moving starting at 900, candidate 100: the moving bounds
                    // move to 800 and the overlap is 800..1000, so this rectangle starts at X 800
                    // with width 200.
                    Int32Rect intRect1 = new Int32Rect(sb2.StartX - fixedImageBounds.StartX,
                        sb2.StartY - fixedImageBounds.StartY,
                        sb2.SizeX,
                        sb2.SizeY);

                    // Moving the overlap back by the candidate puts it in the moving subblock's
                    // frame; in the example it starts at 900, i.e. at X 0 there.
                    sb2.StartX += (int)finalDiff[0] + tileX * fftCorrelationResultImage.Width;
                    sb2.StartY += (int)finalDiff[1] + tileY * fftCorrelationResultImage.Height;

                    Int32Rect intRect2 = new Int32Rect(sb2.StartX - movingImageBounds.StartX,
                        sb2.StartY - movingImageBounds.StartY,
                        sb2.SizeX,
                        sb2.SizeY);

                    // Both rectangles must lie fully inside their full images before the scalar
                    // product reads them.
                    if (intRect2.X < 0 || intRect2.Y < 0 || intRect1.X < 0 || intRect1.Y < 0 ||
                        intRect2.X + intRect2.Width > fullMovingImage.Width || intRect2.Y + intRect2.Height > fullMovingImage.Height ||
                        intRect1.X + intRect1.Width > fullFixedImage.Width || intRect1.Y + intRect1.Height > fullFixedImage.Height)
                    {
                        if (maxScalarProduct == float.MinValue)
                        {
                            maxOffset[0] = tileX;
                            maxOffset[1] = tileY;
                        }
                        continue; // rect must not leave image
                    }

                    // The normalized scalar product of the two overlapping regions is the score,
                    // and the highest one sets both the wrap and the confidence.
                    double scalarProduct =
                        Correlation2dSpatial.NormalizedScalarProduct(fullFixedImage, intRect1, fullMovingImage, intRect2);

                    if (scalarProduct > maxScalarProduct)
                    {
                        maxScalarProduct = (float)scalarProduct;
                        maxOffset[0] = tileX;
                        maxOffset[1] = tileY;
                    }
                }
            }
            // The confidence is the best score, or float.MinValue when no candidate had a usable
            // overlap.
            this.confidence = maxScalarProduct;
            #endregion


            // The chosen wrap is applied in whole result-image sizes to form the final shift.
            finalDiff[0] = finalDiff[0] + maxOffset[0] * fftCorrelationResultImage.Width;
            finalDiff[1] = finalDiff[1] + maxOffset[1] * fftCorrelationResultImage.Height;

            if (maximalDiff.Length >= 2)
            {
                // Only column 3 carries the result, the X and Y shift in rows 0 and 1; the other
                // cells set here are zero. When maximalDiff has fewer than two entries, the matrix
                // is left as it was.
                matrix = new Matrix(3, 4);

                matrix[0, 0] = 0.0;    //"CosTheta * Scalex";
                matrix[0, 1] = 0.0;      //"-SinTheta * Scaley";
                matrix[0, 2] = 0.0;    // no rot, but just needed for initialisation of this cell, could be removed by initialising all cells with 0 beforehand
                matrix[0, 3] = finalDiff[0];     //"ox";
                
                matrix[1, 1] = 0.0;    //"SinTheta * Scalex";
                matrix[1, 2] = 0.0;      //"CosTheta * Scaley";
                matrix[1, 3] =  finalDiff[1];     //"oy";

                matrix[2, 0] = 0.0;
                matrix[2, 1] = 0.0;
                matrix[2, 2] = 0.0;
                matrix[2, 3] = 0.0;
            }

            fftCorrelationResultImage.Dispose();
            correlationFirstInputImage.Dispose();
            fullFixedImage.Dispose();
            correlationSecondInputImage.Dispose();
            fullMovingImage.Dispose();
        }
    }
    #endregion FindStitches stuff
 }
