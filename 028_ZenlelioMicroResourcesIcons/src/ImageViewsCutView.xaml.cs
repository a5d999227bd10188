/*
 * Creates a ContentControl and fills it from its XAML markup through InitializeComponent; the
 * class defines no members beyond its constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    /// <summary>
    /// Interaction logic for ImageViewsCutView.xaml
    /// </summary>
    public partial class ImageViewsCutView : ContentControl
    {
        #region constructor

        public ImageViewsCutView()
        {
            InitializeComponent();
        }

        #endregion
    }
}
