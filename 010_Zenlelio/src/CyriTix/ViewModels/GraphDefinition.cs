/*
 * Holds the data and styling of one graph as plain get/set properties with no checks: the points
 * to draw, the line brush and thickness, and the fill brush. A new instance starts with an empty
 * point collection of its own, a white line of thickness 1 and a gray fill.
 */
using System.Windows.Media;

namespace CyriTix.ViewModels
{
    public class GraphDefinition
    {
        private PointCollection points = new PointCollection();

        public PointCollection Points 
        {
            get { return points; }
            set { points = value; }
        }

        private Brush lineBrush = Brushes.White;

        public Brush LineBrush
        {
            get { return lineBrush; }
            set { lineBrush = value; }
        }

        private int lineThickness = 1;

        public int LineThickness
        {
            get { return lineThickness; }
            set { lineThickness = value; }
        }

        private Brush fillBrush = Brushes.Gray;

        public Brush FillBrush
        {
            get { return fillBrush; }
            set { fillBrush = value; }
        }
    }
}
