/*
 * Header icon user control whose constructor does nothing beyond building its content from the
 * component's markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    //Interaction logic for ToolheaderIlluminationSetup.xam
    public partial class ToolheaderIlluminationSetup : UserControl
    {
        public ToolheaderIlluminationSetup()
        {
            this.InitializeComponent();
        }
    }
}
