using System.Windows;
using System.Windows.Controls;
using AIM.Disk;
using AIM.Imaging.Lsm;
using AIM.Imaging.Tiff;
using AIM.Data.Info;
using AIM.Utility;
using AIM.IO;
using AIM.Acquisition;


namespace Zenlelio.Micro.AIM.Viewer
{
    /// <summary>
    /// Interaction logic for AimImagePreviewControl.xaml
    /// </summary>
    public partial class AimImagePreviewControl : UserControl
    {
        public AimImagePreviewControl()
        {
            // Builds the visual tree declared in the XAML for the image preview.
            InitializeComponent();
        }
    }
}
