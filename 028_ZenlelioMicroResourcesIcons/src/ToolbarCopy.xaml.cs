/*
 * Icon user control; its constructor only builds the content from the component's markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    //Interaction logic for ToolbarCopy.xam
    public partial class ToolbarCopy : UserControl
    {
        public ToolbarCopy()
        {
            this.InitializeComponent();
        }
    }
}
