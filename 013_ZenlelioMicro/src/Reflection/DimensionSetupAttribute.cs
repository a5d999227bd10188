/*
 * Names the dimension setup that a class loads and saves, the context in which it does, and the
 * image dimension the setup spans.
 */
using System;
using CyriTix;

namespace Zenlelio.Micro.Reflection
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class DimensionSetupAttribute : ExperimentBlockAttribute
    {
        public enum DimensionIndex
        {
            None,
            Master,
            T,
            Z,
            Tile,
            Scene,
            Phase
        }

        /// <summary>
        /// The reduced experiment runs (snap, continuous, interval validation, preview scan) in
        /// which a dimension setup stays active; the factory deactivates it in any other.
        /// </summary>
        [Flags]
        public enum SupportedExperimentTypes
        {
            None = 0,
            Snap = 1,
            Continuous = 2,
            TimeSeriesIntervalValidation = 4,
            PreviewScan = 8,
            All = Snap | Continuous | TimeSeriesIntervalValidation | PreviewScan
        }

        public DimensionSetupAttribute()
        {
        }

        public DimensionSetupAttribute(string setupName, ContextMode context, DimensionIndex index)
            : base(setupName, context)
        {
            this.Index = index;
        }

        public string SetupName
        {
            get { return this.Name; }
            set { this.Name = value; }
        }

        public DimensionIndex Index { get; set; }

        public ImageDimension Dimension { get; set; }

        /// <summary>
        /// The reduced runs that keep the setup; all of them unless the attribute names fewer.
        /// </summary>
        public SupportedExperimentTypes SupportedExperimentType { get; set; } = SupportedExperimentTypes.All;
    }
}
