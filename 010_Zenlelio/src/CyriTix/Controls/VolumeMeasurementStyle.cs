/*
 * Thumb handle diameter and color, stretch handle diameter, length and color, and box color and
 * opacity; plain properties with no defaults, checks or change notification.
 */
using System.Windows.Media;

namespace CyriTix.Controls
{
    public class VolumeMeasurementStyle
    {
        public double ThumbManipulatorDiameter { get; set; }
        public Color ThumbManipulatorColor { get; set; }

        public double StretchManipulatorDiameter { get; set; }
        public double StretchManipulatorLength { get; set; }
        public Color StretchManipulatorColor { get; set; }

        public Color BoxColor { get; set; }

        public double BoxOpacity { get; set; }
    }
}
