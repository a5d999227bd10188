/*
 * Header icon content control; its constructor only builds the content from the component's
 * markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    //Interaction logic for ToolheaderStage.xam
    public partial class ToolheaderStage : ContentControl
    {
        public ToolheaderStage()
        {
            this.InitializeComponent();
        }

    }
}
