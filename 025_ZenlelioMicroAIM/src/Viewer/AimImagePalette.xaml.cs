using System.Windows.Controls;

namespace Zenlelio.Micro.AIM.Viewer
{
    /// <summary>
    /// Interaction logic for AimImagePalette.xaml
    /// </summary>
    public partial class AimImagePalette : UserControl
    {
        public AimImagePalette()
        {
            // Builds the visual tree declared in the XAML; the palette has no code-behind logic of
            // its own.
            InitializeComponent();
        }
    }
}
