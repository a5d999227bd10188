using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Chooses how the points are drawn: an open line, a spline, single pixels or a closed shape.
    /// </summary>
    public enum CurveDrawModeEnum
    {
        Polyline,
        Spline,
        Pixel,
        Polygon
    }
    /// <summary>
    /// A Container to arrange Items in a Rectangle
    /// </summary>
    public class CurveItemsControl : System.Windows.Controls.ItemsControl
    {
        #region Constructors

        public CurveItemsControl()
        {
        }

        #endregion

        #region Dependency Properties



        /// <summary>
        /// Defaults to Polyline, an open curve, when no mode is set.
        /// </summary>
        public static readonly DependencyProperty CurveDrawModeProperty =
            DependencyProperty.Register("CurveDrawMode", typeof(CurveDrawModeEnum), typeof(CurveItemsControl), new UIPropertyMetadata(CurveDrawModeEnum.Polyline));


        public CurveDrawModeEnum CurveDrawMode
        {
            get
            {
                return (CurveDrawModeEnum)GetValue(CurveDrawModeProperty);
            }
            set
            {
                SetValue(CurveDrawModeProperty, value);
            }
        }



        #endregion
    }
}
