/*
 * A content control whose look is defined in its XAML; the code-behind only runs the generated
 * initialization.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Zenlelio.Micro.Resources.Icons
{
    /// <summary>
    /// Interaction logic for ImageViewsSplitView.xaml
    /// </summary>
    public partial class ImageViewsSplitView : ContentControl
    {
        #region Contructors

        public ImageViewsSplitView()
        {
            // Builds the element tree declared in the XAML.
            InitializeComponent();
        }

        #endregion
    }
}
