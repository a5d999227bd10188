/*
 * What the sample holder calibration wizard measured on the stage for a regular multi-shape
 * template: the rectangle spanned by the shapes' centres (its top left is the upper left shape's
 * centre, its size the span from the first to the last column and row), the carrier's rotation, the
 * shapes' size and the centre distances. SampleHolderTemplate.RearrangeFromCalibration applies it.
 */
using System.Windows;

namespace Zenlelio.Micro.Acquisition
{
    public class SampleHolderCalibrationData
    {
        /// <summary>The rectangle of the shapes' centres in stage coordinates (micrometres).</summary>
        public Rect ShapesCenterBoundingRectangle { get; set; }

        /// <summary>The rotation of the carrier in degrees.</summary>
        public double Rotation { get; set; }

        public double ShapeWidth { get; set; }

        public double ShapeHeight { get; set; }

        /// <summary>The distance of the centres of neighbouring columns.</summary>
        public double ShapeDistanceX { get; set; }

        /// <summary>The distance of the centres of neighbouring rows.</summary>
        public double ShapeDistanceY { get; set; }

        /// <summary>Whether the measured shape size replaces the template's.</summary>
        public bool IsShapeDimensionsUpdateEnabled { get; set; }
    }
}
