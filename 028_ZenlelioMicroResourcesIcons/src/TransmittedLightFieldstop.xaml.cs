/*
 * Viewbox icon whose constructor does nothing beyond building its content from the component's
 * markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    //Interaction logic for TransmittedLightFieldstop.xam
    public partial class TransmittedLightFieldstop : Viewbox
    {
        public TransmittedLightFieldstop()
        {
            this.InitializeComponent();
        }
    }
}
