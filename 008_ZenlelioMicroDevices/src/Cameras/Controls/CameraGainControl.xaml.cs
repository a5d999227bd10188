/*
 * Code-behind for a settings panel that adds one bool dependency property, AreControlsShown, for
 * bindings to read or set; everything else comes from the markup and the base control.
 */
using System.Windows;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Cameras.Controls
{
    /// <summary>
    /// Interaction logic for CameraGainControl.xaml
    /// </summary>
    [SupportsAdvancedMode(true)]
    public partial class CameraGainControl : Zenlelio.Micro.CoreControls.ExtendedUserControl
    {
        /// <summary>
        /// FrameworkPropertyMetadata(true) makes the panel report true until something sets or
        /// binds the property.
        /// </summary>
        public static readonly DependencyProperty AreControlsShownProperty =
            DependencyProperty.Register("AreControlsShown", typeof(bool), typeof(CameraGainControl),
            new FrameworkPropertyMetadata(true));

        public CameraGainControl()
        {
            this.InitializeComponent();
        }


        public bool AreControlsShown
        {
            get
            {
                return (bool)GetValue(AreControlsShownProperty);
            }
            set
            {
                SetValue(AreControlsShownProperty, value);
            }
        }
    }

}
