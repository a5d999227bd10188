/*
 * Mutable holder for a diameter and a fill brush, without behavior.
 */
namespace CyriTix.Controls
{
    public class BoundingBoxVisualStyle
    {
        public double Diameter { get; set; }
        public System.Windows.Media.Brush Fill { get; set; }

        public BoundingBoxVisualStyle() { }
    }
}
