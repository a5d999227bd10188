/*
 * Histogram user control that exposes curve geometry (center, width, center Y, height), two item
 * sources with their templates (curve items and selectable curve items), a draw mode and two
 * border-point flags as dependency properties. The four doubles, both sources and both templates
 * register StyleChanged, which calls UpdateStyle, and their property setters call UpdateStyle as
 * well. The draw mode and the two flags only store values, with Polyline and false as defaults.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Interaction logic for ZisHistogramControl.xaml
    /// </summary>
    public partial class ZisHistogramControl : UserControl
    {
        /// <summary>
        /// No default is given in the metadata, so WPF uses the type's default: 0.0 for this and
        /// the other double properties, and null for the sources and templates.
        /// </summary>
        public static readonly DependencyProperty CurveCenterProperty =
            DependencyProperty.Register("CurveCenter", typeof(double),
                typeof(ZisHistogramControl), new UIPropertyMetadata(StyleChanged));


        public static readonly DependencyProperty CurveWidthProperty =
            DependencyProperty.Register("CurveWidth", typeof(double),
                typeof(ZisHistogramControl), new UIPropertyMetadata(StyleChanged));


        public static readonly DependencyProperty CurveCenterYProperty =
            DependencyProperty.Register("CurveCenterY", typeof(double),
                typeof(ZisHistogramControl), new UIPropertyMetadata(StyleChanged));


        public static readonly DependencyProperty CurveHeightProperty =
            DependencyProperty.Register("CurveHeight", typeof(double),
                typeof(ZisHistogramControl), new UIPropertyMetadata(StyleChanged));

        /// <summary>
        /// The callback runs when the reference changes, not when items inside the same collection
        /// change.
        /// </summary>
        public static readonly DependencyProperty CurveItemsSourceProperty =
            DependencyProperty.Register("CurveItemsSource", typeof(System.Collections.IEnumerable),
                typeof(ZisHistogramControl), new UIPropertyMetadata(StyleChanged));

        public static readonly DependencyProperty CurveItemTemplateProperty =
            DependencyProperty.Register("CurveItemTemplate", typeof(System.Windows.DataTemplate),
                typeof(ZisHistogramControl), new UIPropertyMetadata(StyleChanged));

        public static readonly DependencyProperty SelectableCurveItemsSourceProperty =
            DependencyProperty.Register("SelectableCurveItemsSource", typeof(System.Collections.IEnumerable),
                typeof(ZisHistogramControl), new UIPropertyMetadata(StyleChanged));

        public static readonly DependencyProperty SelectableCurveItemTemplateProperty =
            DependencyProperty.Register("SelectableCurveItemTemplate", typeof(System.Windows.DataTemplate),
                typeof(ZisHistogramControl), new UIPropertyMetadata(StyleChanged));

        /// <summary>
        /// This property and the two flags below have no change callback, so changing them never
        /// reaches UpdateStyle.
        /// </summary>
        public static readonly DependencyProperty CurveDrawModeProperty =
            DependencyProperty.Register("CurveDrawMode", typeof(CurveDrawModeEnum),
                typeof(ZisHistogramControl), new UIPropertyMetadata(CurveDrawModeEnum.Polyline));

        public static readonly DependencyProperty BorderPointsFixedInXProperty =
            DependencyProperty.Register("BorderPointsFixedInX", typeof(bool),
                typeof(ZisHistogramControl), new UIPropertyMetadata(false));

        public static readonly DependencyProperty BorderPointsVisibleProperty =
            DependencyProperty.Register("BorderPointsVisible", typeof(bool),
                typeof(ZisHistogramControl), new UIPropertyMetadata(false));

        /// <summary>
        /// No logic runs at construction beyond loading the XAML.
        /// </summary>
        public ZisHistogramControl()
        {
            // Required to initialize variables
            InitializeComponent();
        }

        /// <summary>
        /// Bindings, styles and XAML set the value through SetValue directly and skip this setter,
        /// so for them only the StyleChanged callback reaches UpdateStyle.
        /// </summary>
        public System.Collections.IEnumerable CurveItemsSource
        {
            get
            {
                return (System.Collections.IEnumerable)GetValue(CurveItemsSourceProperty);
            }

            set
            {
                SetValue(CurveItemsSourceProperty, value);
                // A change made through this setter reaches UpdateStyle twice, once through the
                // callback inside SetValue and once here; setting the same value again triggers
                // only this call.
                UpdateStyle();
            }
        }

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

        /// <summary>
        /// The geometry values are not checked, so negative, zero or NaN values are stored as
        /// given.
        /// </summary>
        public double CurveCenter
        {
            get
            {
                return (double)GetValue(CurveCenterProperty);
            }

            set
            {
                SetValue(CurveCenterProperty, value);
                // Each geometry setter follows the same pattern as CurveItemsSource: a changed
                // value calls UpdateStyle twice.
                UpdateStyle();
            }
        }

        public double CurveWidth
        {
            get
            {
                return (double)GetValue(CurveWidthProperty);
            }

            set
            {
                SetValue(CurveWidthProperty, value);
                UpdateStyle();
            }
        }

        public double CurveCenterY
        {
            get
            {
                return (double)GetValue(CurveCenterYProperty);
            }

            set
            {
                SetValue(CurveCenterYProperty, value);
                UpdateStyle();
            }
        }

        public double CurveHeight
        {
            get
            {
                return (double)GetValue(CurveHeightProperty);
            }

            set
            {
                SetValue(CurveHeightProperty, value);
                UpdateStyle();
            }
        }

        /// <summary>
        /// Stores a flag only; nothing in this class reads it.
        /// </summary>
        public bool BorderPointsFixedInX
        {
            get
            {
                return (bool)GetValue(BorderPointsFixedInXProperty);
            }

            set
            {
                SetValue(BorderPointsFixedInXProperty, value);
            }
        }

        public bool BorderPointsVisible
        {
            get
            {
                return (bool)GetValue(BorderPointsVisibleProperty);
            }

            set
            {
                SetValue(BorderPointsVisibleProperty, value);
            }
        }

        /// <summary>
        /// Template setters follow the same pattern and call UpdateStyle after storing the value.
        /// </summary>
        public DataTemplate CurveItemTemplate
        {
            get
            {
                return (DataTemplate)GetValue(CurveItemTemplateProperty);
            }

            set
            {
                SetValue(CurveItemTemplateProperty, value);
                UpdateStyle();
            }
        }

        public System.Collections.IEnumerable SelectableCurveItemsSource
        {
            get
            {
                return (System.Collections.IEnumerable)GetValue(SelectableCurveItemsSourceProperty);
            }

            set
            {
                SetValue(SelectableCurveItemsSourceProperty, value);
                UpdateStyle();
            }
        }

        /// <summary>
        /// Same pattern as the other template setter: a changed value calls UpdateStyle both
        /// through the callback and directly.
        /// </summary>
        public DataTemplate SelectableCurveItemTemplate
        {
            get
            {
                return (DataTemplate)GetValue(SelectableCurveItemTemplateProperty);
            }

            set
            {
                SetValue(SelectableCurveItemTemplateProperty, value);
                UpdateStyle();
            }
        }

        /// <summary>
        /// Shared by all eight registered callbacks; it ignores which property changed and the old
        /// and new values.
        /// </summary>
        private static void StyleChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            // The cast guards against the callback being reached for another type, where nothing
            // happens.
            ZisHistogramControl control = d as ZisHistogramControl;
            if (control != null)
            {
                control.UpdateStyle();
            }
        }

        private void UpdateStyle()
        {

        }
    }
}
