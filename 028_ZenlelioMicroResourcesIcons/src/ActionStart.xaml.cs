/*
 * Icon user control whose constructor only builds its content from the component's markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    //Interaction logic for ActionStart.xam
    public partial class ActionStart : UserControl
    {
        public ActionStart()
        {
            this.InitializeComponent();
        }

    }
}
