using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Localization;


namespace Zenlelio.Micro.GUI.Controls
{
    /// <summary>
    /// Interaction logic for StatusBarPixelValueControl.xaml
    /// </summary>
    public partial class StatusBarPixelValueControl : UserControl
    {
        /// <summary>
        /// Creates a new StatusbarControl instance.
        /// </summary>
        public StatusBarPixelValueControl()
        {
            // The pixel value readout is laid out in XAML; this only loads it.
            InitializeComponent();
        }
    }
}
