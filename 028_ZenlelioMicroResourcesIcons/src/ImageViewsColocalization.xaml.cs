/*
 * WPF ContentControl whose content is defined by its XAML rather than by code.
 */
namespace Zenlelio.Micro.Resources.Icons
{

    

    using System.Windows;
    using System.Windows.Controls;

    public partial class ImageViewsColocalization : ContentControl
    {
        public ImageViewsColocalization()
        {
            // Creates the content declared in the markup.
            InitializeComponent();
        }
    }
}
