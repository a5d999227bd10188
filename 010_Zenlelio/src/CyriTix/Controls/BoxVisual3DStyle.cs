/*
 * Mutable holder for border and middle axis diameters and a material brush, without behavior.
 */
namespace CyriTix.Controls
{
    public class BoxVisual3DStyle
    {
        public double BorderAxisDiameter { get; set; }
        public double MiddleAxisDiameter { get; set; }
        public System.Windows.Media.Brush MaterialBrush { get; set; }

        public BoxVisual3DStyle() { }
    }
}
