/*
 * Header icon content control whose constructor only builds its content from the component's
 * markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    //Interaction logic for ToolheaderXYZScan.xam
    public partial class ToolheaderXYZScan : ContentControl
    {
        public ToolheaderXYZScan()
        {
            this.InitializeComponent();
        }
    }
}
