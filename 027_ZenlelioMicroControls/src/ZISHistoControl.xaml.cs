/*
 * Exposes four bindable point series, named Red, Green, Blue and Black, on a user control whose
 * visual layout comes from its XAML. Each is registered as an IList<Point> dependency property
 * with empty UIPropertyMetadata, so each reads null until a caller or binding sets it. The CLR
 * wrappers only forward to GetValue and SetValue, so bindings, styles and animations see the same
 * value as code.
 */
namespace Zenlelio.Micro.Controls
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    ///     Interaction logic for ZISHistoControl.xaml
    /// </summary>
    public partial class ZisHistoControl : UserControl
    {
        /// <summary>
        /// The registered name must match the wrapper property's name for XAML bindings to resolve
        /// it; the four registrations differ only in name.
        /// </summary>
        public static readonly DependencyProperty RedProperty =
            DependencyProperty.Register("Red", typeof(IList<Point>), typeof(ZisHistoControl), new UIPropertyMetadata());

        public static readonly DependencyProperty BlueProperty =
            DependencyProperty.Register("Blue", typeof(IList<Point>), typeof(ZisHistoControl), new UIPropertyMetadata());

        public static readonly DependencyProperty GreenProperty =
            DependencyProperty.Register("Green", typeof(IList<Point>), typeof(ZisHistoControl), new UIPropertyMetadata());

        public static readonly DependencyProperty BlackProperty =
            DependencyProperty.Register("Black", typeof(IList<Point>), typeof(ZisHistoControl), new UIPropertyMetadata());

        public ZisHistoControl()
        {
            // InitializeComponent loads the companion XAML and has to run before any named element
            // from it is touched.
            this.InitializeComponent();
            this.FakeInit();
        }

        public IList<Point> Red
        {
            get { return (IList<Point>)this.GetValue(RedProperty); }
            set { this.SetValue(RedProperty, value); }
        }

        public IList<Point> Green
        {
            get { return (IList<Point>)this.GetValue(GreenProperty); }
            set { this.SetValue(GreenProperty, value); }
        }

        public IList<Point> Blue
        {
            get { return (IList<Point>)this.GetValue(BlueProperty); }
            set { this.SetValue(BlueProperty, value); }
        }

        public IList<Point> Black
        {
            get { return (IList<Point>)this.GetValue(BlackProperty); }
            set { this.SetValue(BlackProperty, value); }
        }

        public void FakeInit()
        {
            var red = new List<Point>(100);
            var green = new List<Point>(100);
            var blue = new List<Point>(100);
        }
    }
}
