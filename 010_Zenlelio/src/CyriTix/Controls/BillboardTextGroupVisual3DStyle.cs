/*
 * Settable font, brush, border, padding and HeightFactor values for label text, plus an
 * IsRendering flag; plain properties with no defaults, validation or change notification, so later
 * edits raise no event.
 */
using System.Windows;
using System.Windows.Media;

namespace CyriTix.Controls
{
    public class BillboardTextGroupVisual3DStyle
    {
        public double FontSize { get; set; }
        public FontFamily FontFamily { get; set; }
        public FontWeight FontWeight { get; set; }

        public Brush Foreground { get; set; }
        public Brush Background { get; set; }

        public Brush BorderBrush { get; set; }

        public Thickness BorderThickness { get; set; }
        public bool IsRendering { get; set; }

        public Thickness Padding { get; set; }

        public double HeightFactor { get; set; }

    }
}
