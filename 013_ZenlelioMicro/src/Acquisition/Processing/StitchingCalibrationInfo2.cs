/*
 * Holds the stitching tolerances for one acquisition setup: camera rotation with separate upper
 * and lower margins, stage-jitter fractions for top-bottom and left-right neighbours, and row
 * counts that control purging. Angles are stored in radians, and the degree properties convert on
 * every get and set. Jitter values are stored as fractions, so 0.01 means 1%, and the Calculate
 * methods scale them into pixels. The constructor calls SetDefault, so a new instance starts with
 * 0 rotation, ±0.75° margins, 1% jitter everywhere, purging after 5 rows and a derived last-call
 * row count.
 */
using System;

namespace Zenlelio.Micro.Acquisition.Processing
{
    /// <summary>
    /// Hold all additional information need for knowing more about the 
    /// camera/carrier setup by analyzing the Stitching results.
    /// </summary>
    public class StitchingCalibrationInfo2
    {
        /// <summary>
        /// Radians; read and written directly by CameraRotation and through CameraRotationInDegree.
        /// </summary>
        double cameraRotation;
        /// <summary>
        /// Positive magnitude in radians that is added to cameraRotation to give CameraRotationMax.
        /// </summary>
        double cameraRotationErrorMarginMax;
        /// <summary>
        /// Positive magnitude in radians that is subtracted from cameraRotation to give
        /// CameraRotationMin.
        /// </summary>
        double cameraRotationErrorMarginMin;

        double jitterErrorXTopBottom;
        double jitterErrorYTopBottom;

        /// <summary>
        /// Only read through JitterErrorYTopBottomFirstRow, which never returns less than
        /// jitterErrorYTopBottom.
        /// </summary>
        double jitterErrorYTopBottomFirstRow;

        double jitterErrorXLeftRight;
        double jitterErrorYLeftRight;

        int purgeTilesAfterNRows;
        /// <summary>
        /// A negative value means "derive from purgeTilesAfterNRows"; SetDefault stores -1 for that
        /// reason.
        /// </summary>
        int lastCallAfterNRows;

        public StitchingCalibrationInfo2()
        {
            SetDefault();
        }

        /// <summary>
        /// The rotation of the camera given in radians.
        /// This rotation is meant to be induced by the rotation of the camera and not
        /// the ambient rotation of the whole system.
        ///
        /// Angles are given in 'human-readable' count wise order starting at the positive
        /// x-axis:
        /// X=0/360°, Y=90°, X=180° and Y = 270°.
        /// </summary>
        public double CameraRotation
        {
            get { return cameraRotation; }
            set { cameraRotation = value; }
        }
        /// <summary>
        /// The minimum rotation including the margin of error.
        /// </summary>
        public double CameraRotationMin
        {
            // With the defaults, 0 - 0.75° in radians gives about -0.01309.
            get { return cameraRotation - cameraRotationErrorMarginMin; }
        }
        public double CameraRotationPlusErrorInDegree
        {
            // Exposes the upper margin, not the rotation, in degrees.
            get { return RadianToDegree(cameraRotationErrorMarginMax); }
            set { cameraRotationErrorMarginMax = DegreeToRadian(value); }
        }
        public double CameraRotationMinusErrorInDegree
        {
            get { return RadianToDegree(cameraRotationErrorMarginMin); }
            set { cameraRotationErrorMarginMin = DegreeToRadian(value); }
        }
        /// <summary>
        /// The maximum rotation including the margin of error.
        /// </summary>
        public double CameraRotationMax
        {
            get { return cameraRotation + cameraRotationErrorMarginMax; }
        }
        /// <summary>
        /// Like CameraRotation but in degrees.
        /// </summary>
        public double CameraRotationInDegree
        {
            get { return RadianToDegree(CameraRotation); }
            set { CameraRotation = DegreeToRadian(value); }
        }

        /// <summary>
        /// The error of Xdisplacement between to vertically stitched tiles induced
        /// by movement of the sample stage.
        ///
        /// It is expected to given in percent relative to the camera width. 
        /// </summary>
        public double JitterErrorXTopBottom
        {
            get { return jitterErrorXTopBottom; }
            set { jitterErrorXTopBottom = value; }
        }
        /// <summary>
        /// Analog to JitterErrorXTopBottom but for the Y-direction.
        /// </summary>
        public double JitterErrorYTopBottom
        {
            get { return jitterErrorYTopBottom; }
            set { jitterErrorYTopBottom = value; }
        }

        /// <summary>
        /// Sometimes Y-direction del- and inc-Acceleration starts at strange y-posit
        /// ions not known in the recipe. Since we don't stop in those situations, we cannot
        /// use one common jitter error, we have to handle this first row as a special
        /// case. 
        /// 
        /// This measured value already works even if the autofocus has been used.
        /// </summary>
        public double JitterErrorYTopBottomFirstRow
        {
            // The getter returns the larger of the two values, so the first row is never checked
            // with a tighter Y tolerance than the other rows. For example, a stored first-row
            // value of 0.005 against 0.01 still yields 0.01.
            get { return Math.Max(jitterErrorYTopBottomFirstRow, jitterErrorYTopBottom); }
            set { jitterErrorYTopBottomFirstRow = value; }
        }

        /// <summary>
        /// Identical to JitterErrorXTopBottom but for left-right neighbors.
        /// </summary>
        public double JitterErrorXLeftRight
        {
            get { return jitterErrorXLeftRight; }
            set { jitterErrorXLeftRight = value; }
        }
        /// <summary>
        /// Identical to JitterErrorYTopBottom but for left-right neighbors.
        /// </summary>
        public double JitterErrorYLeftRight
        {
            get { return jitterErrorYLeftRight; }
            set { jitterErrorYLeftRight = value; }
        }

        /// <summary>
        /// Defines the rows for purging. General purging is used for the first
        /// N rows (including 0 directly after starting acquisition). While purging
        /// due to stitching requests will not start any sooner.
        /// </summary>
        public int PurgeTilesAfterNRows
        {
            get { return purgeTilesAfterNRows; }
            set { purgeTilesAfterNRows = value; }
        }

        /// <summary>
        /// Defines since how many rows the last row indicated as not invalid, should
        /// no longer be checked for due to large distances by the needsStitching
        /// method.
        ///
        /// Defaults to PurgeTilesAfterNRows - 2.
        /// </summary>
        public int LastCallAfterNRows
        {
            get
            {
                // Any negative stored value falls back to the derived default, not only -1.
                if (lastCallAfterNRows < 0)
                {
                    // Manage proper defaults
                    int purgeAfter = PurgeTilesAfterNRows;
                    // With PurgeTilesAfterNRows = 5 this gives 3. With 0, 1 or 2 the subtraction
                    // would leave fewer than one row, so the limit becomes int.MaxValue instead.
                    return purgeAfter < 3 ? int.MaxValue : purgeAfter - 2;
                }
                return lastCallAfterNRows;
            }
            set { lastCallAfterNRows = value; }
        }

        /// <summary>
        /// Calculates an adapted JitterErrorXTopBottom value in pixel.
        /// 
        /// This already takes the camera width into account.
        /// </summary>
        /// <returns>Error jitter X value assuming its applied top-bottom.</returns>
        public double CalculateJitterXTopBottomInPixels(int cameraWidth)
        {
            // The fraction is scaled by the full camera width. For example, 2048 px * 0.01 gives
            // 20.48 px.
            return cameraWidth * JitterErrorXTopBottom;
        }
        /// <summary>
        /// Calculates an adapted JitterErrorYTopBottom value in pixel.
        /// 
        /// Overlap is what is passed to a filter as a property relative to the camera
        /// width or height (derepending on Top, Bottom-Based or Left, Right-Based overlap
        /// - so swap overlap-x with overlap-y if the results form Left, Right Based overlap).
        /// </summary>
        /// <returns>Error jitter Y value assuming its applied top-bottom.</returns>
        public double CalculateJitterYTopBottomInPixels(double overlapY)
        {
            // The result is in the units of overlapY, not the camera size. For example, an overlap
            // of 200 px * 0.01 gives 2 px.
            return overlapY * JitterErrorYTopBottom;
        }
        /// <summary>
        /// Like CalculateJitterYTopBottomInPixels but for the special first row derived
        /// from UpperYTopBottomFirstRow.
        /// </summary>
        public double CalculateJitterYTopBottomFirstRowInPixels(double overlapY)
        {
            // Uses the Max-clamped first-row value, so the result is never smaller than
            // CalculateJitterYTopBottomInPixels for the same overlap.
            return overlapY * JitterErrorYTopBottomFirstRow;
        }
        /// <summary>
        /// Calculates an adapted JitterErrorXLeftRight value in pixel.
        /// 
        /// Overlap is what is passed to a filter as a property relative to the camera
        /// width or height (derepending on Top, Bottom-Based or Left, Right-Based overlap
        /// - so swap overlap-x with overlap-y if the results form Left, Right Based overlap).
        /// </summary>
        /// <returns>Error jitter X value assuming its applied left-right.</returns>
        public double CalculateJitterXLeftRightInPixels(double overlapX)
        {
            return overlapX * JitterErrorXLeftRight;
        }
        /// <summary>
        /// Calculates an adapted JitterErrorYLeftRight value in pixel.
        /// 
        /// This already takes the camera height into account.
        /// </summary>
        /// <returns>Error jitter Y value assuming its applied left-right.</returns>
        public double CalculateJitterYLeftRightInPixels(int cameraHeight)
        {
            // Uses the full camera height. For example, 1536 px * 0.01 gives 15.36 px.
            return cameraHeight * JitterErrorYLeftRight;
        }

        /// <summary>
        /// Resets the Info to factory settings!
        /// </summary>
        public void SetDefault()
        {
            // Rotation returns to 0 rad.
            cameraRotation = 0;
            
            // 0.75° is about 0.01309 rad. Both margins are set to the same value, so the default
            // tolerance is symmetric.
            cameraRotationErrorMarginMax = DegreeToRadian(0.75);
            cameraRotationErrorMarginMin = DegreeToRadian(0.75);

            purgeTilesAfterNRows = 5;

            jitterErrorXTopBottom = 0.01; // 1%
            jitterErrorYTopBottom = 0.01; // 1%
            jitterErrorYTopBottomFirstRow = 0; // follows jitterErrorYTopBottom

            jitterErrorXLeftRight = 0.01; // 1%
            jitterErrorYLeftRight = 0.01; // 1%

            // -1 makes LastCallAfterNRows derive its value from purgeTilesAfterNRows, which gives
            // 3 with the default of 5.
            lastCallAfterNRows = -1;
        }

        public override string ToString()
        {
            // Placeholders are matched to arguments by index, not by position in the text. For
            // example, {5} is PurgeTilesAfterNRows and {8} is JitterErrorYTopBottomFirstRow.
            // Rotation values are printed in degrees and jitter values as raw fractions.
            return
                string.Format(
                    "Camera-Rotation: {0:g4}° +{1:g4}/-{2:g4} jitterXTopBottom={3:g4} jitterYTopBottom={4:g4}  jitterYTopBottomFirstRow={8:g4} jitterXLeftRight={6:g4} jitterYLeftRight={7:g4} purge-after-rows:{5} lastcall-after-rows:{9}",
                    CameraRotationInDegree,
                    CameraRotationPlusErrorInDegree, CameraRotationMinusErrorInDegree,
                    JitterErrorXTopBottom, JitterErrorYTopBottom, PurgeTilesAfterNRows,
                    JitterErrorXLeftRight, JitterErrorYLeftRight, JitterErrorYTopBottomFirstRow,
                    LastCallAfterNRows);
        }

        private static double DegreeToRadian(double v)
        {
            // For example, 0.75 * π / 180 ≈ 0.01309.
            return (v * Math.PI) / 180;
        }
        private static double RadianToDegree(double v)
        {
            return (v * 180) / Math.PI;
        }
    }
}
