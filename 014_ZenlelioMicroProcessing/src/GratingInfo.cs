/*
 * Holds a SIM measurement's grating period in pixels, rotation in degrees, frequency in lines per
 * millimeter, phase shifts and per-phase projection profiles. Update recomputes the profiles and
 * the period from phase images through GratingHelper. It replaces the measured period with the
 * metadata period when they differ by 3% or more, optionally copies the period to a second
 * instance, and then derives lines per millimeter from the pixel size. Reported phases are exposed
 * only when they pass a distinctness check.
 */
using System;
using System.Linq;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Numerics;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Container class for data concerning illumination grid of an SIM measurement.
    /// </summary>
    public partial class GratingInfo
    {
        #region Private fields
        private double gratingPeriod;
        private double gratingLinesPerMillimeter;
        private double gratingRotation;
        private double[] reportedPhases;
        private float[][] projectionArray;
        /// <summary>
        /// Period taken from the image metadata; NaN disables the comparison in
        /// CheckWithCalibrationGratingPeriod.
        /// </summary>
        private double gratingPeriodMetadata;
        /// <summary>
        /// Pixel size in millimeters; NaN keeps Update from recomputing gratingLinesPerMillimeter.
        /// </summary>
        private double millimetersPerPixel;
        #endregion
        #region Constructors
        /// <summary>
        /// Constructs a new GratingInfo container.
        /// </summary>
        /// <param name="gratingPeriod">Grating period in pixels (there might be a deviation from the values reported by the settings or normal raw data) </param>
        /// <param name="gratingRotation">rotation angle of the grating in degrees.</param>
        /// <param name="gratingLinesPerMillimeter">Grating frequency in lines per millimeter.</param>
        public GratingInfo(double gratingPeriod, double gratingRotation, double gratingLinesPerMillimeter)
        {
            this.gratingPeriod = gratingPeriod;
            this.gratingRotation = gratingRotation;
            this.gratingLinesPerMillimeter = gratingLinesPerMillimeter;
            // The metadata period and the pixel size are unknown here and are set to NaN.
            this.gratingPeriodMetadata = double.NaN;
            this.millimetersPerPixel = double.NaN;
            this.reportedPhases = null;
        }

        /// <summary>
        /// Copy constructor for internal use only.
        /// </summary>
        /// <param name="other">The GratingInfo container class to copy from.</param>
        private GratingInfo(GratingInfo other)
        {
            this.gratingPeriod = other.gratingPeriod;
            this.gratingPeriodMetadata = other.gratingPeriodMetadata;
            this.gratingLinesPerMillimeter = other.gratingLinesPerMillimeter;
            this.millimetersPerPixel = other.millimetersPerPixel;
            this.gratingRotation = other.gratingRotation;
            if (other.reportedPhases != null)
            {
                // Array.Clone copies the double values, so the copy's phases are independent of
                // the source.
                this.reportedPhases = other.reportedPhases.Clone() as double[];
            }
            if (other.projectionArray != null)
            {
                // Clone of a jagged array copies only the outer array; the inner profile rows stay
                // shared with the source instance.
                this.projectionArray = other.projectionArray.Clone() as float[][];
            }
        }
        #endregion
        #region Public properties API

        /// <summary>
        /// Gets the array of grating shift values as reported by the settings.
        /// </summary>
        public double[] ReportedPhases
        {
            get
            {
                // A phase set that fails the check is returned as null rather than handed out.
                if (this.ArePhasesSafe)
                {
                    return this.reportedPhases;
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the grating period that is reported by the metadata of the input image,
        /// thus could be different from the one that is computed in the image.
        /// </summary>
        public double GratingPeriodMetadata
        {
            get { return this.gratingPeriodMetadata; }
        }

        /// <summary>
        /// Gets the grating period (in pixels).
        /// </summary>
        public double GratingPeriod
        {
            get { return this.gratingPeriod; }
        }

        /// <summary>
        /// Gets the frequency of the grating (in lines per millimeter).
        /// </summary>
        public double GratingLinesPerMillimeter
        {
            get { return this.gratingLinesPerMillimeter; }
        }

        /// <summary>
        /// Gets the rotation angle of the grid (in degrees).
        /// </summary>
        public double GratingRotation
        {
            get { return this.gratingRotation; }
        }

        public float[][] ProjectionArray
        {
            get { return this.projectionArray; }
        }

        #endregion
        #region Internal properties
        private bool ArePhasesSafe
        {
            get
            {
                // Null sets and sets of at most two phases are accepted without checks; larger
                // sets are compared pairwise.
                if (this.reportedPhases != null && this.reportedPhases.Length > 2)
                {
                    for (int i = 0; i < this.reportedPhases.Length - 1; ++i)
                    {
                        double phase = this.reportedPhases[i];
                        for (int j = i + 1; j < this.reportedPhases.Length; ++j)
                        {
                            double otherPhase = this.reportedPhases[j];
                            // Two phases that IpMath.Compare matches within 1e-3, or any NaN, make
                            // the whole set unusable; e.g. {0, 120, 120.0005} fails.
                            if (IpMath.Compare(phase, otherPhase, 1e-3) || double.IsNaN(phase) || double.IsNaN(otherPhase))
                            {
                                return false;
                            }
                        }
                    }
                }
                return true;
            }
        }
        #endregion

        #region Public API
        /// <summary>
        /// Updates the GratingInfo container with new data.
        /// </summary>
        /// <param name="phaseImages">Input phases for calculating the grating frequency.</param>
        /// <remarks>May be removed/renamed in future.</remarks>
        public void Update(Image2d[] phaseImages, GratingInfo updateOther = null)
        {
            // The projection uses the stored rotation, so the rotation must be correct before
            // Update runs; one profile row is made per phase image.
            this.projectionArray = GratingHelper.GetProjection(phaseImages, this.gratingRotation);
            this.gratingPeriod = GratingHelper.DetermineGratingPeriod(this.projectionArray);
            // Runs before the period is propagated or converted, so both of those steps use the
            // corrected value.
            CheckWithCalibrationGratingPeriod();

            // Update the grating period in pixels on the object further down the function tree
            if (updateOther != null)
            {
                updateOther.gratingPeriod = this.gratingPeriod;
            }

            // If the millimeters per pixel value is known, calculate the grating frequency in lines per millimeter
            if (!double.IsNaN(this.millimetersPerPixel))
            {
                // Example: a period of 20 pixels at 0.0001 mm per pixel gives 1 / 0.002 = 500
                // lines per millimeter.
                this.gratingLinesPerMillimeter = 1.0 / (this.millimetersPerPixel * this.gratingPeriod);
            }
        }

        /// <summary>
        /// Returns a full copy of the container class.
        /// </summary>
        public GratingInfo Clone()
        {
            return new GratingInfo(this);
        }

        /// <summary>
        /// If the grating wavelenght value recognition works correctly, this function must not be used!
        /// </summary>
        /// <param name="percentage"></param>
        private void CheckWithCalibrationGratingPeriod(double percentage = 3)
        {
            // The deviation is relative to the metadata period: with metadata 20 and the default
            // 3%, a measured 20.8 (4%) is replaced by 20, while 20.4 (2%) is kept.
            double percentageDecimal = percentage / 100.0;
            if (!double.IsNaN(this.gratingPeriodMetadata))
            {
                // When the grating period changes more than "percentage"% from the calibration period, the calibration period is used
                if (Math.Abs((gratingPeriod - gratingPeriodMetadata) / Math.Abs(gratingPeriodMetadata)) >= percentageDecimal)
                {
                    this.gratingPeriod = this.gratingPeriodMetadata;
                }
            }
        }
        #endregion
    }
}
