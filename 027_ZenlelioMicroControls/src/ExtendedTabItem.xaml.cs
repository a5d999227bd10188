/*
 * A TabItem with four extra dependency properties: an Icon element and default, mouse-over and
 * mouse-down brushes. Because they are dependency properties, they can be set in XAML, styled and
 * bound like any other. The constructor only loads the XAML part, and the class itself reads none
 * of these values.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Zenlelio.Micro.Controls
{
    public partial class ExtendedTabItem : TabItem
    {
        /// <summary>
        /// Registered with RegisterAttached with a default of null; the instance wrapper Icon below
        /// reads and writes the value on this tab item.
        /// </summary>
        public static readonly DependencyProperty IconProperty = DependencyProperty.RegisterAttached(
            "Icon", typeof(FrameworkElement), typeof(ExtendedTabItem), new UIPropertyMetadata(null));

        /// <summary>
        /// The three brushes follow the same pattern and all default to null; no code here chooses
        /// between them by mouse state.
        /// </summary>
        public static readonly DependencyProperty DefaultBrushProperty = DependencyProperty.RegisterAttached(
            "DefaultBrush", typeof(Brush), typeof(ExtendedTabItem), new UIPropertyMetadata(null));

        public static readonly DependencyProperty MouseOverBrushProperty = DependencyProperty.RegisterAttached(
            "MouseOverBrush", typeof(Brush), typeof(ExtendedTabItem), new UIPropertyMetadata(null));

        public static readonly DependencyProperty MouseDownBrushProperty = DependencyProperty.RegisterAttached(
            "MouseDownBrush", typeof(Brush), typeof(ExtendedTabItem), new UIPropertyMetadata(null));

        public ExtendedTabItem()
            : base()
        {
            InitializeComponent();
        }

        public FrameworkElement Icon
        {
            get { return (FrameworkElement)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public Brush DefaultBrush
        {
            get { return (Brush)GetValue(DefaultBrushProperty); }
            set { SetValue(DefaultBrushProperty, value); }
        }

        public Brush MouseOverBrush
        {
            get { return (Brush)GetValue(MouseOverBrushProperty); }
            set { SetValue(MouseOverBrushProperty, value); }
        }

        public Brush MouseDownBrush
        {
            get { return (Brush)GetValue(MouseDownBrushProperty); }
            set { SetValue(MouseDownBrushProperty, value); }
        }
    }
}
