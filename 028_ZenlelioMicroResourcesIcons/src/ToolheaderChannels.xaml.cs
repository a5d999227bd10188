/*
 * Header icon user control whose constructor only builds its content from the component's markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    //Interaction logic for ToolheaderChannels.xam
    public partial class ToolheaderChannels : UserControl
    {
        public ToolheaderChannels()
        {
            this.InitializeComponent();
        }
    }
}
