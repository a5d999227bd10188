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
    }
}
