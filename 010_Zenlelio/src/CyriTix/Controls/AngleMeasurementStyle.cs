/*
 * Plain settable display values for the angle tool: handle diameters and colors, an arrow color,
 * and plane color and opacity, stored as given with no defaults, range checks or change
 * notification.
 */
using System.Windows.Media;

namespace CyriTix.Controls
{
    public class AngleMeasurementStyle
    {
        public double PositionManipulatorDiameter { get; set; }
        public Color PositionManipulatorColor { get; set; }

        public double CenterManipulatorDiameter { get; set; }
        public Color CenterManipulatorColor { get; set; }

        public double AngleManipulatorDiameter { get; set; }
        public Color AngleManipulatorColor { get; set; }

        public double ArrorDiameter { get; set; }
        public Color ArrowColor { get; set; }

        public Color PlaneColor { get; set; }

        public double PlaneOpacity { get; set; }
    }
}
