using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    /// <summary>
    /// Image navigator icon; its art is a blank placeholder.
    /// </summary>
    public partial class ImageNavigatorZArrow : ContentControl
    {
        public ImageNavigatorZArrow()
        {
            this.InitializeComponent();
        }
    }
}
