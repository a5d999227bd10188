/*
 * Holds the geometry for splitting one camera frame into reflected and transmitted parts around a
 * centre column, along with the 2D primitive that performs the split. ElnerioCalibrationInfo derives
 * the centre, the usable width on each side and the left and right offsets from the frame width.
 * It can rescale a calibration taken at another size and scales stored coverage regions to the
 * current frame. ElnerioCalibration2d locks its input; with no output and one input it only computes
 * CoverageRegion. Otherwise it initializes two outputs MidWidth wide and passes the data and the
 * calibration to ExecuteOnData.
 */
using CyriTix;
using CyriTix.Primitives;
using System;
using System.Windows;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing.Primitives
{
    public struct ElnerioCalibrationInfo
    {
        public int CenterX;
        public int MidWidth;
        public int DxRight;
        public int DxLeft;

        public double ScaleX;
        public double ScaleY;

        public double[] MeanTransmitted;
        public double[] MeanReflected;

        public Int32Rect CurrentCoverageRegion;
        public Int32Rect[] CoverageRegions;

        /// <summary>
        /// Example: width 1000 and centerX 0 give CenterX 500, MidWidth 500 and both offsets 0.
        /// With centerX 480, MidWidth is min(480, 520) = 480, DxRight is 2*(500-480) = 40 and
        /// DxLeft is 0.
        /// </summary>
        public ElnerioCalibrationInfo(int centerX, int fullWidth)
        {
            int halfWidth = fullWidth / 2;
            
            // A centre of zero or less falls back to half the width.
            CenterX = centerX > 0 ? centerX : halfWidth;
            MidWidth = Math.Min(CenterX, Math.Max(0, fullWidth - CenterX));
            DxRight = Math.Max(0, 2 * (halfWidth - CenterX));
            DxLeft = Math.Max(0, 2 * (CenterX - halfWidth));

            ScaleX = ScaleY = 1.0;
            MeanReflected = MeanTransmitted = null;
            CoverageRegions = null;

            // The means and coverage regions start empty and are filled elsewhere.
            CurrentCoverageRegion = Int32Rect.Empty;
        }

        /// <summary>
        /// Here the calibration centre is rescaled by the height ratio, and ScaleX compares the
        /// current MidWidth with the calibration width. Example: input height 1024 against
        /// calibration height 512 gives ScaleY 2, so a centre of 300 becomes 600.
        /// </summary>
        public ElnerioCalibrationInfo(int calibrationCenterX, SubsetBounds inputBounds, SubsetBounds calibrationBounds)
        {
            // adapt y-size (if necessary)
            ScaleY = (double)inputBounds.SizeY / calibrationBounds.SizeY;
            if (ScaleY != 1.0)
            {
                // The centre is rounded to nearest after scaling.
                calibrationCenterX = (int)((calibrationCenterX * ScaleY) + 0.5);
            }

            int fullWidth = inputBounds.SizeX;
            
            // Half width rounds up for odd widths (1001 gives 501), while the other constructor
            // truncates (1001 gives 500).
            int halfWidth = (int)((fullWidth * 0.5) + 0.5);

            CenterX = calibrationCenterX > 0 ? calibrationCenterX : halfWidth;
            MidWidth = Math.Min(CenterX, Math.Max(0, fullWidth - CenterX));
            ScaleX = (double)MidWidth / calibrationBounds.SizeX;
            DxRight = Math.Max(0, 2 * (halfWidth - CenterX));
            DxLeft = Math.Max(0, 2 * (CenterX - halfWidth));

            MeanReflected = MeanTransmitted = null;
            CoverageRegions = null;
            CurrentCoverageRegion = Int32Rect.Empty;

        }

        /// <summary>
        /// True for a default-constructed struct; ScaleX, ScaleY and CurrentCoverageRegion are not
        /// considered.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return CenterX == 0 && MidWidth == 0 && DxRight == 0 && DxLeft == 0 && 
                    CoverageRegions == null && MeanReflected == null && MeanTransmitted == null;
            }
        }

        /// <summary>
        /// With more than one region, each is intersected in turn with the running result, starting
        /// from the first. With no stored regions, the single MidWidth × inputHeight rectangle is
        /// returned as it is.
        /// </summary>
        public Int32Rect GetIntersectedCoverageRegion(int inputHeight)
        {
            Int32Rect[] regions = GetScaledCoverageRegions(inputHeight);
            Int32Rect intersected = regions[0];
            if (regions.Length > 1)
            {
                foreach (var region in regions)
                {
                    intersected = region.Intersect(intersected);
                }
            }
            return intersected;
        }

        public Int32Rect[] GetScaledCoverageRegions(int inputHeight)
        {
            // The array has one entry per stored region, or a single entry when none are stored.
            Int32Rect[] regions = new Int32Rect[this.CoverageRegions != null ? this.CoverageRegions.Length : 1];
            for (int i = 0; i < regions.Length; i++)
            {
                if (this.CoverageRegions != null)
                {
                    // Each coordinate is scaled and rounded to nearest; for example, X 100 with
                    // ScaleX 1.5 becomes 150, and width 33 becomes 50 (49.5 + 0.5 truncates to
                    // 50).
                    if (this.ScaleX != 1.0 || this.ScaleY != 1.0)
                    {
                        regions[i].X = (int)(this.CoverageRegions[i].X * this.ScaleX + 0.5);
                        regions[i].Y = (int)(this.CoverageRegions[i].Y * this.ScaleY + 0.5);
                        regions[i].Width = (int)(this.CoverageRegions[i].Width * this.ScaleX + 0.5);
                        regions[i].Height = (int)(this.CoverageRegions[i].Height * this.ScaleY + 0.5);
                    }
                    else
                    {
                        regions[i] = this.CoverageRegions[i];
                    }
                }
                else
                {
                    // With no stored regions, the whole mid-width strip at full input height
                    // counts as covered.
                    regions[i].X = 0;
                    regions[i].Y = 0;
                    regions[i].Width = this.MidWidth;
                    regions[i].Height = inputHeight;
                }

            }
            return regions;
        }

    }

    /// <summary>
    /// Calibration2d
    /// </summary>
    public partial class ElnerioCalibration2d : ImageProcessingPrimitive2d
    {
        private ElnerioCalibrationInfo elnerioInfo;

        /// <summary>
        /// Gets and sets the <see cref="TileContext"/> property.
        /// </summary>
        public Micro.Processing.TileContext TileContext { get; set; }


        /// <summary>
        /// Gets and sets the <see cref="ElnerioInfo"/> property.
        /// </summary>
        public ElnerioCalibrationInfo ElnerioInfo
        {
            get { return elnerioInfo; }
            set { elnerioInfo = value; }
        }

        /// <summary>
        /// Gets and sets the <see cref="CoverageRegion"/> property.
        /// </summary>
        public Int32Rect CoverageRegion { get; set; }


        /// <summary>
        /// Check that the specified pixel type can be handled.
        /// </summary>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <returns><see langword="true" /> if the given pixel type can be handled, <see langword="false" /> otherwise.</returns>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Only 8-bit signed, 8-bit unsigned and 16-bit unsigned pixels are accepted.
            return pixelType == PixelType.Gray16 || pixelType == PixelType.Gray8 || pixelType == PixelType.Gray8;
        }

        /// <summary>
        /// Actual method body that must be overridden.
        /// </summary>
        /// <remarks>
        /// when this function is executed, named input and output parameters are guaranteed to be non-null.
        /// </remarks>
        public override void Execute()
        {
            // Only a tile that covers its whole bounding rectangle is processed; any partial tile
            // throws NotImplementedException.
            if (this.TileContext.InputRect != this.TileContext.InputBoundingRect)
            {
                throw new NotImplementedException("This primitive is not intended for tiling.");
            }

            using (new ImageDataLock(this.InputArray))
            {
                // With no output and exactly one input, the primitive only measures, and
                // CoverageRegion holds the result.
                if (this.OutputArray == null && this.InputArray.Length == 1)
                {
                    this.CoverageRegion = this.GetCoverageRegion(this.InputArray[0].Data);
                }
                else 
                {
                    // Both outputs are MidWidth wide, as tall as the input and of the input's
                    // pixel type. Index 0 receives the reflected data and index 1 the transmitted
                    // data.
                    this.OutputArray[0].Initialize(this.ElnerioInfo.MidWidth, this.InputArray[0].Height, this.InputArray[0].PixelType);
                    this.OutputArray[1].Initialize(this.ElnerioInfo.MidWidth, this.InputArray[0].Height, this.InputArray[0].PixelType);

                    // The outputs stay locked while ExecuteOnData writes their raw data.
                    using (new ImageDataLock(this.OutputArray))
                    {
                        var inData = this.InputArray[0].Data;
                        var outDataReflected = this.OutputArray[0].Data;
                        var outDataTrsnmitted = this.OutputArray[1].Data;
                        this.ExecuteOnData(inData, outDataReflected, outDataTrsnmitted, this.ElnerioInfo);
                    }
                }

            }
        }
    }
}
