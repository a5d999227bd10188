/*
 * Viewbox icon whose constructor only builds its content from markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    //Interaction logic for Mode.xam
    public partial class Mode : Viewbox
    {
        public Mode()
        {
            this.InitializeComponent();
        }
    }
}
