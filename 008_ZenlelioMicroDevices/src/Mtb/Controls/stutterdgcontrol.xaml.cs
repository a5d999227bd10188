/*
 * Panel code-behind that loads its XAML layout and exposes ShutterVisibility, a bindable
 * Visibility that defaults to Visible.
 */
namespace Zenlelio.Micro.Devices.Mtb.Controls
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for SutterLambdaDGControl.xaml
    /// </summary>
    public partial class SutterLambdaDGControl
    {
        /// <summary>
        /// AffectsRender makes a new value invalidate this control's rendering; with the Visible
        /// default, hosts that never set the property see no change.
        /// </summary>
        public static readonly DependencyProperty ShutterVisibilityProperty = DependencyProperty.Register(
            "ShutterVisibility",
            typeof(Visibility),
            typeof(SutterLambdaDGControl),
            new FrameworkPropertyMetadata(Visibility.Visible, FrameworkPropertyMetadataOptions.AffectsRender));

        public SutterLambdaDGControl()
        {
            this.InitializeComponent();
        }

        public Visibility ShutterVisibility
        {
            get { return (Visibility)this.GetValue(ShutterVisibilityProperty); }
            set { this.SetValue(ShutterVisibilityProperty, value); }
        }
    }
}
