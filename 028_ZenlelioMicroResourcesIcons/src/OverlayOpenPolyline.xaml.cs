/*
 * Icon user control; the constructor does nothing except build the content from markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    //Interaction logic for OverlayOpenPolyline.xam
    public partial class OverlayOpenPolyline : UserControl
    {
        public OverlayOpenPolyline()
        {
            this.InitializeComponent();
        }
    }
}
