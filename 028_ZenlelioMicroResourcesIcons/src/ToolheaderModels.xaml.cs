/*
 * Header icon content control whose constructor only builds its content from markup.
 */
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    //Interaction logic for ToolheaderModels.xam
    public partial class ToolheaderModels : ContentControl
    {
        public ToolheaderModels()
        {
            this.InitializeComponent();
        }
    }
}
