/*
 * Viewbox icon whose constructor does nothing beyond building its content from markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    //Interaction logic for DeletePhase.xam
    public partial class DeletePhase : Viewbox
    {
        public DeletePhase()
        {
            this.InitializeComponent();
        }
    }
}
