/*
 * Position handle diameter and color plus plane color and opacity, kept as plain unchecked
 * properties.
 */
using System.Windows.Media;

namespace CyriTix.Controls
{
    public class ProfileMeasurementStyle
    {
        public double PositionManipulatorDiameter { get; set; }
        public Color PositionManipulatorColor { get; set; }

        public Color PlaneColor { get; set; }

        public double PlaneOpacity { get; set; }
    }
}
