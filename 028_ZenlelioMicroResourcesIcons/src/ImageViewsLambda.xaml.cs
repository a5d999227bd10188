/*
 * Builds a ContentControl from its companion XAML markup in the constructor and adds no state,
 * properties or event handling.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    /// <summary>
    /// Interaction logic for ImageViewsLambda.xaml
    /// </summary>
    public partial class ImageViewsLambda : ContentControl
    {
        #region constructor

        public ImageViewsLambda()
        {
            InitializeComponent();
        }

        #endregion
    }
}
