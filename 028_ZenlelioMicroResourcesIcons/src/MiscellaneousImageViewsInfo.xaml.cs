/*
 * Content control icon; its constructor only builds the content from its markup.
 */
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    //Interaction logic for ImageViewsInfo.xam
    public partial class ImageViewsInfo : ContentControl
    {
        public ImageViewsInfo()
        {
            this.InitializeComponent();
        }
    }
}
