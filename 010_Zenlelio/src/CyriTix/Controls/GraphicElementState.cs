/*
 * The display state of one graphic element (visibility, measurement shown and allowed, protection,
 * use) that the histogram and profile views save before they take an element over and put back
 * when they let it go.
 */
using System.Windows;

namespace CyriTix.Controls
{
    public class GraphicElementState
    {
        public Visibility Visibility { get; set; }

        public bool IsMesurementVisible { get; set; }

        public bool CanMeasureEnable { get; set; }

        public bool IsProtected { get; set; }

        public bool Use { get; set; }
    }
}
