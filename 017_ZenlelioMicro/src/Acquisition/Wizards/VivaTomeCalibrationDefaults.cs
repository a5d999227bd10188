/*
 * Holds the default parameters for tile acquisition calibration as a value type, with two shared
 * presets that currently carry identical values. Equality compares all five properties, and the
 * hash code combines the same five. Because it is a struct, a caller reading a preset works on its
 * own copy, and changing that copy never alters the shared defaults.
 */
using System;
using Zenlelio.Micro.Processing.Primitives;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    /// <summary>
    /// Contains default values for VIVATOME Tile Acquisition Calibration parameters.
    /// </summary>
    public struct VivaTomeCalibrationDefaults : IEquatable<VivaTomeCalibrationDefaults>
    {
        /// <summary>
        /// The settings which are used for the Quick Calibration within the Experiment Setup Wizard.
        /// - Use stage positions, if not possible use image matching.
        /// - Select medium quality/speed, if not possible select high/low quality/speed.
        /// - Horizontal and vertical regions: 5, but respect stage size.
        /// - Region Overlap Percentage: 10% which is default and cannot be changed in the Wizard.
        /// </summary>
        public static readonly VivaTomeCalibrationDefaults QuickCalibrationDefaults = new VivaTomeCalibrationDefaults
        {
            DefaultRegistrationMethod = RegistrationMethod.UseStagePositions,
            DefaultQuality = RegistrationQuality.Medium,
            DefaultRegionOverlapPercentage = 10,
            DefaultHorizontalRegions = 5,
            DefaultVerticalRegions = 5
        };

        /// <summary>
        /// Has the same values as QuickCalibrationDefaults, so comparing the two with == gives true
        /// until one of them changes.
        /// </summary>
        public static readonly VivaTomeCalibrationDefaults CalibrationWizardDefaults = new VivaTomeCalibrationDefaults
        {
            DefaultRegistrationMethod = RegistrationMethod.UseStagePositions,
            DefaultQuality = RegistrationQuality.Medium,
            DefaultRegionOverlapPercentage = 10,
            DefaultHorizontalRegions = 5,
            DefaultVerticalRegions = 5
        };

        /// <summary>
        /// The default registration method
        /// </summary>
        public RegistrationMethod DefaultRegistrationMethod { get; set; }

        /// <summary>
        /// The default quality
        /// </summary>        
        public RegistrationQuality DefaultQuality { get; set; }

        /// <summary>
        /// The default region (tile) overlap
        /// </summary>
        public double DefaultRegionOverlapPercentage { get; set; }

        /// <summary>
        /// The default (maximum) horizontal regions count, for CalibrationWizard
        /// </summary>
        public int DefaultHorizontalRegions { get; set; }

        /// <summary>
        /// The default (maximum) vertical regions count, for CalibrationWizard
        /// </summary>
        public int DefaultVerticalRegions { get; set; }

        /// <summary>
        /// Both operators delegate to Equals, which compares all five properties, the overlap
        /// percentage included.
        /// </summary>
        public static bool operator ==(VivaTomeCalibrationDefaults left, VivaTomeCalibrationDefaults right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(VivaTomeCalibrationDefaults left, VivaTomeCalibrationDefaults right)
        {
            return !left.Equals(right);
        }

        public bool Equals(VivaTomeCalibrationDefaults obj)
        {
            return DefaultRegistrationMethod.Equals(obj.DefaultRegistrationMethod) &&
                   DefaultQuality.Equals(obj.DefaultQuality) &&
                   DefaultRegionOverlapPercentage.Equals(obj.DefaultRegionOverlapPercentage) &&
                   DefaultHorizontalRegions.Equals(obj.DefaultHorizontalRegions) &&
                   DefaultVerticalRegions.Equals(obj.DefaultVerticalRegions);
        }

        public override bool Equals(object obj)
        {
            // For null this defers to the value-type base, which cannot match a struct instance
            // and so returns false.
            if (obj == null)
                return base.Equals(obj);

            // A boxed instance of this struct unboxes and is compared field by field. Any other
            // object type throws InvalidCastException and falls back to the base comparison.
            try
            {
                return Equals((VivaTomeCalibrationDefaults) obj);
            }
            catch (InvalidCastException)
            {
                return base.Equals(obj);
            }
        }

        public override int GetHashCode()
        {
            // Combines the same five properties that Equals compares, so equal values give equal
            // hashes. The unchecked block lets the multiplications by 397 wrap on overflow instead
            // of throwing.
            unchecked
            {
                int hash = DefaultRegistrationMethod.GetHashCode();
                hash = (hash * 397) ^ DefaultQuality.GetHashCode();
                hash = (hash * 397) ^ DefaultRegionOverlapPercentage.GetHashCode();
                hash = (hash * 397) ^ DefaultHorizontalRegions.GetHashCode();
                hash = (hash * 397) ^ DefaultVerticalRegions.GetHashCode();
                return hash;
            }
        }
    }
}
