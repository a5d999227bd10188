/*
 * Content control icon whose constructor only builds its content from the component's markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    //Interaction logic for ImageViews2_5DView.xam
    public partial class ImageViews2_5DView : ContentControl
    {
        public ImageViews2_5DView()
        {
            this.InitializeComponent();
        }
    }
}
