/*
 * WPF ContentControl with no behaviour of its own; its content comes from XAML.
 */
namespace Zenlelio.Micro.Resources.Icons
{

    

    using System.Windows;
    using System.Windows.Controls;

    public partial class ImageViewsTopoView : ContentControl
    {
        

        public ImageViewsTopoView()
        {
            // Loads the markup-defined content.
            InitializeComponent();
        }
    }
}
