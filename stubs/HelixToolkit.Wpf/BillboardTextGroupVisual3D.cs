// Stand-in for BillboardTextGroupVisual3D of HelixToolkit.Wpf (package not served): holds the labels and their text style; draws nothing (screen-facing text is the renderer's part).
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public class BillboardTextGroupVisual3D : ModelVisual3D
    {
        public IList<BillboardTextItem> Items { get; set; }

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
