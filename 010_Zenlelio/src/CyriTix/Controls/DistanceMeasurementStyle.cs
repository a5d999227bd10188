/*
 * Display values for the distance tool: position and center handle diameters and colors, an arrow
 * color, and plane color, opacity and length, stored as given with no checks.
 */
using System.Windows.Media;

namespace CyriTix.Controls
{
    public class DistanceMeasurementStyle
    {
        public double PositionManipulatorDiameter { get; set; }
        public Color PositionManipulatorColor { get; set; }

        public double CenterManipulatorDiameter { get; set; }
        public Color CenterManipulatorColor { get; set; }

        public double ArrorDiameter { get; set; }
        public Color ArrowColor { get; set; }

        public Color PlaneColor { get; set; }

        public double PlaneOpacity { get; set; }

        public double PlaneLength { get; set; }
    }
}
