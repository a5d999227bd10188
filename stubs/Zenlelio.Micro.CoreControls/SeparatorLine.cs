// Stand-in for SeparatorLine of the absent control library Zenlelio.Micro.CoreControls: a horizontal separator drawn solid or dotted (LineMode).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Zenlelio.Micro.CoreControls
{
    public class SeparatorLine : Control
    {
        public static readonly DependencyProperty LineModeProperty = DependencyProperty.Register(
            "LineMode", typeof(LineModes), typeof(SeparatorLine), new FrameworkPropertyMetadata(LineModes.Solid, FrameworkPropertyMetadataOptions.AffectsRender));

        public SeparatorLine()
        {
            Height = 1;
        }

        public LineModes LineMode
        {
            get { return (LineModes)GetValue(LineModeProperty); }
            set { SetValue(LineModeProperty, value); }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Brush brush = Foreground ?? Brushes.Gray;
            if (LineMode == LineModes.Solid)
            {
                drawingContext.DrawRectangle(brush, null, new Rect(0, 0, ActualWidth, 1));
                return;
            }

            for (double x = 0; x < ActualWidth; x += 4)
            {
                drawingContext.DrawRectangle(brush, null, new Rect(x, 0, 1, 1));
            }
        }
    }
}
