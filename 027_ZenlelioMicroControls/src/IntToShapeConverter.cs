/*
 * Maps an overlay tool index to a newly created icon control that is sized 36 by 24 and centered.
 * Null input yields an empty string and a NaN double yields the string "NaN", so the result is not
 * always a control. Indices 0 through 25 each pick one icon type, and any other integer yields
 * null. ConvertBack returns its input unchanged.
 */
namespace Zenlelio.Micro.Controls
{
	using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Globalization;

    public class IntToShapeConverter : IValueConverter
    {
        public object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // This check comes before the cast below, since unboxing null would throw.
            if (value == null)
                return "";
            // Only NaN is caught here; a double that is not NaN falls through to the int cast.
            if (value is double)
                if (double.IsNaN((double)value))
                    return ("NaN");

            UserControl drawing = null;
            // Unboxing needs a boxed int, so a double or a long makes this cast throw
            // InvalidCastException.
            int nr = (int)value;
            // Each case constructs a new instance, so every bound element gets its own control. A
            // UIElement can have only one visual parent, so a single shared instance could not be
            // shown in several places.
            switch (nr)
            {
                case 0:
                    drawing = new Zenlelio.Micro.Resources.Icons.OverlaySelect();
                    break;
                case 1:
                    drawing = new Zenlelio.Micro.Resources.Icons.OverlayText();
                    break;
                case 2:
                    drawing = new Zenlelio.Micro.Resources.Icons.OverlayLine();
                    break;
                case 3:
                    drawing = new Zenlelio.Micro.Resources.Icons.OverlayScaleBar();
                    break;
                case 4:
                    drawing = new Zenlelio.Micro.Resources.Icons.OverlayAngle();
                    break;
                case 5:
                    drawing = new Zenlelio.Micro.Resources.Icons.OverlayRectangle();
                    break;
                case 6:
                    drawing = new Zenlelio.Micro.Resources.Icons.OverlayEllipse();
                    break;
                case 7:
                    drawing = new Zenlelio.Micro.Resources.Icons.OverlayCircle();
                    break;
                case 8:
                    drawing = new Zenlelio.Micro.Resources.Icons.OverlayOpenPolyline();
                    break;
                case 9:
                    drawing = new Zenlelio.Micro.Resources.Icons.OverlayClosedPolyline();
                    break;
                case 10:
                    drawing = new Zenlelio.Micro.Resources.Icons.OverlayArrowPolyline();
                    break;
                case 11:
                    drawing = new Zenlelio.Micro.Resources.Icons.OverlayOpenBezier();
                    break;
                case 12:
                    drawing = new Zenlelio.Micro.Resources.Icons.OverlayClosedBezier();
                    break;
                case 13:
                    drawing = new Zenlelio.Micro.Resources.Icons.OverlayArrowBezier();
                    break;
                case 14:
                    drawing = new Zenlelio.Micro.Resources.Icons.OverlayArrow();
                    break;
                case 15:
                    drawing = new Zenlelio.Micro.Resources.Icons.OverlayClosedArrow();
                    break;
                case 16:
                    drawing = new Zenlelio.Micro.Resources.Icons.OverlayPalette();
                    break;
				// Cases 17 to 25 follow the same pattern, with consecutive indices and no gaps.
				case 17:
                    drawing = new Zenlelio.Micro.Resources.Icons.Overlay3PointCircle();
                    break;
				case 18:
                    drawing = new Zenlelio.Micro.Resources.Icons.OverlayHorizontalRange();
                    break;
				case 19:
                    drawing = new Zenlelio.Micro.Resources.Icons.OverlayVerticalRange();
                    break;
				case 20:
                    drawing = new Zenlelio.Micro.Resources.Icons.OverlayCross();
                    break;
				case 21:
                    drawing = new Zenlelio.Micro.Resources.Icons.OverlayPrism();
                    break;
				case 22:
                    drawing = new Zenlelio.Micro.Resources.Icons.OverlayCylinder();
                    break;
				case 23:
                    drawing = new Zenlelio.Micro.Resources.Icons.OverlayCuboid();
                    break;
				case 24:
                    drawing = new Zenlelio.Micro.Resources.Icons.OverlayEllipseCylinder();
                    break;
				case 25:
                    drawing = new Zenlelio.Micro.Resources.Icons.OverlayBezierCylinder();
                    break;
            }
            // Size and alignment are set only on a created icon; unknown indices skip this block.
            if (drawing != null)
            {
                // The fixed size gives every icon the same box, whatever its own content would
                // measure.
                drawing.Width = 36;
                drawing.Height = 24;
                drawing.HorizontalAlignment = HorizontalAlignment.Center;
                drawing.VerticalAlignment = VerticalAlignment.Center;
                return (drawing);
            }
            // This is reached only when no case matched, so it returns null.
            return (drawing);
        }
        public object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
