/*
 * Finds the translation between two image tiles inside their overlap. The abstract base fixes the
 * call order MatchFinder uses: SetParameters, then ComputeTransformationMatrix, then
 * GetTransformationMatrix and GetConfidence, which return what the last computation stored.
 * CorrelationIppPairwiseMatchFinder crops both overlap regions and optionally Sobel-filters them.
 * It then builds a full correlation through IppPrimitives and takes the best peak within a window
 * around the zero-shift position. The peak's offset from that position becomes the x and y
 * translation in a 3x4 matrix, and the peak value becomes the confidence.
 */
using System;
using System.Diagnostics;
using System.Runtime;
using System.Windows;
using Zenlelio.Micro.Diagnostics;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Ipp;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Utilities;
using Vector = Zenlelio.Micro.Processing.Numerics.Vector;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Abstract base class that implements two images matching capabilities. It is used within the
    /// stitching algorithm for finding the shifts between 2d images within overlaps.
    /// </summary>
    internal abstract partial class PairwiseMatchFinder
    {
        /// <summary>
        /// Unset until ComputeTransformationMatrix has run; callers read it through
        /// GetTransformationMatrix.
        /// </summary>
        protected Matrix matrix;

        /// <summary>
        /// Stays 0 until a computation stores the peak value.
        /// </summary>
        protected double confidence;

        public abstract void ComputeTransformationMatrix();

        public abstract void SetParameters(BorderMode borderMode, FftCorrelationNormalization normalizationMode,
            int paddingPercentage, Vector maximalShift, SubsetBounds fixedROI, SubsetBounds movingROI, bool doSobel);

        public Matrix GetTransformationMatrix()
        {
            return matrix;
        }

        public double GetConfidence()
        {
            return confidence;
        }

        /// <summary>
        /// Fills fixedImage2d and movingImage2d, which the caller owns, with the Sobel response of
        /// the two overlap regions; the four intermediate images are created and disposed here.
        /// </summary>
        protected virtual void InitializeSobelImage2ds(ImageSubBlock fixedSubblock, ImageSubBlock movingSubblock,
            SubsetBounds fixedOverlapBounds, SubsetBounds movingOverlapBounds, Image2d fixedImage2d,
            Image2d movingImage2d, Image2dBorder marginFixed, Image2dBorder marginMoving)
        {
            // UseCPP is set to false on this filter instance before its border is queried and
            // before it is executed.
            Sobel2d sobel2d = new Sobel2d();
            sobel2d.UseCPP = false;

            var fixedInt16Image = new Image2d();
            // The crop is taken with the filter's own border around the overlap rectangle, so the
            // filter has neighbouring pixels at the edges of the overlap.
            fixedInt16Image.InitializeFrom(fixedSubblock,
                new Int32Rect(fixedOverlapBounds.StartX, fixedOverlapBounds.StartY, fixedOverlapBounds.SizeX,
                    fixedOverlapBounds.SizeY), sobel2d.GetBorder2d(), true, PixelType.Gray32Float, true);

            var movingInt16Image = new Image2d();
            movingInt16Image.InitializeFrom(movingSubblock,
                new Int32Rect(movingOverlapBounds.StartX, movingOverlapBounds.StartY, movingOverlapBounds.SizeX,
                    movingOverlapBounds.SizeY), sobel2d.GetBorder2d(), true, PixelType.Gray32Float, true);

            // Output images copy the input's size, pixel type and border, so the filter result has
            // the same geometry as the crop.
            var afterSobelFixedInt16 = new Image2d();
            afterSobelFixedInt16.Initialize(fixedInt16Image.Width, fixedInt16Image.Height, fixedInt16Image.PixelType,
                fixedInt16Image.Border);

            var afterSobelMovingInt16 = new Image2d();
            afterSobelMovingInt16.Initialize(movingInt16Image.Width, movingInt16Image.Height, movingInt16Image.PixelType,
                movingInt16Image.Border);

            sobel2d.Execute(fixedInt16Image, afterSobelFixedInt16);
            sobel2d.Execute(movingInt16Image, afterSobelMovingInt16);

            // Copies the filter result into the caller's image with the requested margin. The
            // whole area including the margin is then passed to FillBorders together with the
            // inner image rectangle; with Image2dBorder.Empty, as the IPP finder passes, the
            // margin is zero.
            fixedImage2d.InitializeFrom(afterSobelFixedInt16, marginFixed, PixelType.Gray32Float);
            FillBorders.Execute(fixedImage2d.Data,
                new Int32Rect(-fixedImage2d.Border.left, -fixedImage2d.Border.top, fixedImage2d.TotalWidth,
                    fixedImage2d.TotalHeight), new Int32Rect(0, 0, fixedImage2d.Width, fixedImage2d.Height));

            movingImage2d.InitializeFrom(afterSobelMovingInt16, marginMoving, PixelType.Gray32Float);
            FillBorders.Execute(movingImage2d.Data,
                new Int32Rect(-movingImage2d.Border.left, -movingImage2d.Border.top, movingImage2d.TotalWidth,
                    movingImage2d.TotalHeight), new Int32Rect(0, 0, movingImage2d.Width, movingImage2d.Height));


            // The results have already been copied into the caller's images, so the intermediates
            // are no longer needed.
            fixedInt16Image.Dispose();
            movingInt16Image.Dispose();
            afterSobelFixedInt16.Dispose();
            afterSobelMovingInt16.Dispose();
        }
    }

    /// <summary>
    /// This class implements the cosine based matching algorithm. It is used within the
    /// stitching algorithm for finding the shifts between 2d images within overlaps.
    /// </summary>
    internal partial class CorrelationIppPairwiseMatchFinder : PairwiseMatchFinder
    {
        /// <summary>
        /// The logger for this class
        /// </summary>
        private static readonly ILog2 log =
            Log4NetWrapper.GetLogger(typeof(CorrelationIppPairwiseMatchFinder));

        /// <summary>
        /// The fixed subblock to compare with
        /// </summary>
        private readonly ImageSubBlock fixedSubblock;

        /// <summary>
        /// The moving subblock to compare with
        /// </summary>
        private readonly ImageSubBlock movingSubblock;

        /// <summary>
        /// Percent of the fixed tile size per axis, with index 0 for x and 1 for y;
        /// ComputeTransformationMatrix converts it to pixels.
        /// </summary>
        private Vector maximalShift = new Vector(2);

        private SubsetBounds fixedBounds;

        private SubsetBounds movingBounds;

        private bool doSobel;

        public CorrelationIppPairwiseMatchFinder(ImageSubBlock fixedSubblock, ImageSubBlock movingSubblock)
        {
            this.fixedSubblock = fixedSubblock;
            this.movingSubblock = movingSubblock;
        }

        public override void SetParameters(BorderMode borderMode, FftCorrelationNormalization normalizationMode,
            int paddingPercentage, Vector maximalShift, SubsetBounds fixedROI, SubsetBounds movingROI, bool doSobel)
        {
            this.maximalShift = maximalShift;
            // These bounds are clipped to the subblock bounds in ComputeTransformationMatrix
            // before any pixels are read.
            this.fixedBounds = fixedROI;
            this.movingBounds = movingROI;
            this.doSobel = doSobel;
        }

        public override void ComputeTransformationMatrix()
        {
            log.Debug("Parameters: " + "maximalShift: " + this.maximalShift + ", fixedBounds: " + this.fixedBounds +
                      ", movingBounds: " + this.movingBounds + ", " + "doSobel: " + this.doSobel + ", " +
                      "fixedSubblock: " +
                      this.fixedSubblock + ", movingSubblock: " + this.movingSubblock);

            // Works on clones so the intersection does not change the bounds held by the subblocks
            // or by the overlap.
            var fixedImageBounds = this.fixedSubblock.Bounds.Clone();
            var movingImageBounds = this.movingSubblock.Bounds.Clone();
            var overlapFixedBounds = this.fixedBounds.Clone();
            var overlapMovingBounds = this.movingBounds.Clone();
            // Clips each overlap region to its tile, so the crops below stay inside the subblock.
            overlapFixedBounds.Intersect(fixedImageBounds);
            overlapMovingBounds.Intersect(movingImageBounds);

            // All three images are disposed in finally, including when the correlation or the peak
            // search throws.
            var disposables = new[] {new Image2d(), new Image2d(), new Image2d()};
            try
            {
                var fixedImage2d = disposables[0];
                var movingImage2d = disposables[1];
                if (this.doSobel)
                {
                    // No extra margin is added, so the correlation runs on exactly the filtered
                    // overlap area.
                    var noBorder = Image2dBorder.Empty;
                    this.InitializeSobelImage2ds(
                        this.fixedSubblock,
                        this.movingSubblock,
                        overlapFixedBounds,
                        overlapMovingBounds,
                        fixedImage2d,
                        movingImage2d,
                        noBorder,
                        noBorder);
                }
                else
                {
                    fixedImage2d.InitializeFrom(this.fixedSubblock,
                        new Int32Rect(overlapFixedBounds.StartX, overlapFixedBounds.StartY, overlapFixedBounds.SizeX,
                            overlapFixedBounds.SizeY), Image2dBorder.Empty, true, PixelType.Gray32Float, true);
                    movingImage2d.InitializeFrom(this.movingSubblock,
                        new Int32Rect(overlapMovingBounds.StartX, overlapMovingBounds.StartY, overlapMovingBounds.SizeX,
                            overlapMovingBounds.SizeY), Image2dBorder.Empty, true, PixelType.Gray32Float, true);
                }

                var crossCorrelationImage2d = disposables[2];
                // The full correlation size covers every relative placement; for example, two 200
                // x 100 crops give a 399 x 199 image.
                crossCorrelationImage2d.Initialize(
                    fixedImage2d.Width + movingImage2d.Width - 1,
                    fixedImage2d.Height + movingImage2d.Height - 1,
                    PixelType.Gray32Float,
                    Image2dBorder.Empty);

                Image2dBasics.DoUnsafe(
                    new Action<Image2d, Image2d, Image2d>(CrossCorrelation), fixedImage2d, movingImage2d,
                    crossCorrelationImage2d);

                Vector location;
                float c;

                var origin = new Vector(2);
                // Zero-shift position in the correlation image: in a full correlation zero lag
                // sits at moving size - 1, moved by the difference of the bound starts. For
                // example, both starts at 0 and a 100 pixel wide moving crop give origin[0] = 99.
                origin[1] = -overlapFixedBounds.StartY + overlapMovingBounds.StartY	+ movingImage2d.Height - 1;
                origin[0] = -overlapFixedBounds.StartX + overlapMovingBounds.StartX + movingImage2d.Width - 1;

                Vector maximumShift = new Vector(2);
                // Converts percent of the fixed tile size into pixels; for example, 10 percent of
                // a 2048 pixel wide tile gives 204.8.
                maximumShift[0] = maximalShift[0] /100.0 * fixedImageBounds.SizeX;
                maximumShift[1] = maximalShift[1] /100.0 * fixedImageBounds.SizeY;

                // The peak is searched relative to origin and limited by maximumShift; location
                // receives its position in the correlation image and c receives its value.
                this.FindMaximumConsideringMaximalShift(crossCorrelationImage2d, maximumShift, origin, out location, out c);

                this.confidence = c;

                Vector translationUnits = new Vector(2);
                // Per axis this equals origin minus location; for example, origin 99 and a peak at
                // 104 give a translation of -5.
                translationUnits[1] = -1.0 * (overlapFixedBounds.StartY + location[1] -
                                              (overlapMovingBounds.StartY + movingImage2d.Height - 1));
                translationUnits[0] = -1.0 * (overlapFixedBounds.StartX + location[0] -
                                              (overlapMovingBounds.StartX + movingImage2d.Width - 1));

                // Only column 3 of rows 0 and 1 is non-zero, so the result holds just the x and y
                // translation, with a zero diagonal and no other entries.
                this.matrix = new Matrix(3, 4);
                this.matrix[0, 0] = 0;
                this.matrix[0, 1] = 0;
                this.matrix[0, 2] = 0;
                this.matrix[0, 3] = translationUnits[0];
                this.matrix[1, 0] = 0;
                this.matrix[1, 1] = 0;
                this.matrix[1, 2] = 0;
                this.matrix[1, 3] = translationUnits[1];
                this.matrix[2, 0] = 0;
                this.matrix[2, 1] = 0;
                this.matrix[2, 2] = 0;
                this.matrix[2, 3] = 0;
            }
            finally
            {
                disposables.DisposeAll();
            }
        }

        /// <summary>
        /// Chooses the argument order and any trimming of the moving image from the relative sizes;
        /// every branch writes into correlatedImg using its own stride.
        /// </summary>
        private static void CrossCorrelation(Image2d fixedImg, Image2d movingImg, Image2d correlatedImg)
        {
            var fixedImgData = fixedImg.GetDataBuffer();

            var movingImgData = movingImg.GetDataBufferAtOffset();

            var correlatedImgData = correlatedImg.GetDataBuffer();

            // Fixed is smaller in both axes, so the moving image is passed as the first operand
            // and the fixed image as the second.
            if ((fixedImg.Width < movingImg.Width) && (fixedImg.Height < movingImg.Height))
            {
                IppPrimitives.CrossCorrFull_NormLevel(fixedImg.PixelType, movingImgData, movingImg.Stride,
                    movingImg.Width, movingImg.Height, fixedImgData, fixedImg.Stride, fixedImg.Width, fixedImg.Height,
                    correlatedImg.PixelType, correlatedImgData, correlatedImg.Stride);
            }
            else if (fixedImg.Width < movingImg.Width)
            {
                // Fixed is narrower only, so the moving image is trimmed symmetrically in x by an
                // even count. For example, widths 110 and 100 give 11, which rounds down to 10, so
                // the offset is 5 and the trimmed width is 100.
                var addMissingCorrWidth = (movingImg.Width - fixedImg.Width + 1);
                if (addMissingCorrWidth%2 != 0)
                {
                    addMissingCorrWidth = (addMissingCorrWidth/2)*2;
                }

                var offset = addMissingCorrWidth/2;
                // Cleared because the call writes only a narrower block starting offset columns
                // in; the columns outside that block keep the value 0.
                correlatedImg.Clear(0);
                // The byte offset uses the fixed image's pixel size; ComputeTransformationMatrix
                // creates both images as Float.
                IppPrimitives.CrossCorrFull_NormLevel(fixedImg.PixelType, fixedImgData, fixedImg.Stride,
                    fixedImg.Width, fixedImg.Height,
                    movingImgData + offset*PixelHelper.GetBytesPerPixel(fixedImg.PixelType), movingImg.Stride,
                    movingImg.Width - (addMissingCorrWidth), movingImg.Height,
                    correlatedImg.PixelType, correlatedImgData + offset*PixelHelper.GetBytesPerPixel(fixedImg.PixelType),
                    correlatedImg.Stride);
            }
            else if (fixedImg.Height < movingImg.Height)
            {
                // Same trimming in y. For example, heights 53 and 50 give 4, so the offset is 2
                // rows and the trimmed height is 49; row offsets are applied through the stride.
                var addMissingCorrHeight = (movingImg.Height - fixedImg.Height + 1);
                if (addMissingCorrHeight%2 != 0)
                {
                    addMissingCorrHeight = (addMissingCorrHeight/2)*2;
                }

                var offset = addMissingCorrHeight/2;
                correlatedImg.Clear(0);
                IppPrimitives.CrossCorrFull_NormLevel(fixedImg.PixelType, fixedImgData, fixedImg.Stride,
                    fixedImg.Width, fixedImg.Height,
                    movingImgData + offset*movingImg.Stride, movingImg.Stride, movingImg.Width,
                    movingImg.Height - (addMissingCorrHeight),
                    correlatedImg.PixelType, correlatedImgData + offset*correlatedImg.Stride, correlatedImg.Stride);

            }
            else
            {
                // Fixed is at least as large as moving in both axes, so fixed is passed first with
                // no trimming.
                IppPrimitives.CrossCorrFull_NormLevel(fixedImg.PixelType, fixedImgData, fixedImg.Stride,
                    fixedImg.Width, fixedImg.Height, movingImgData, movingImg.Stride, movingImg.Width, movingImg.Height,
                    correlatedImg.PixelType, correlatedImgData, correlatedImg.Stride);
            }
        }
    }
}
