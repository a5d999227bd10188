/*
 * Icon user control whose constructor only builds its content from its markup.
 */
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    //Interaction logic for OverlayClosedBezier.xam
    public partial class OverlayClosedBezier : UserControl
    {
        public OverlayClosedBezier()
        {
            this.InitializeComponent();
        }
    }
}
