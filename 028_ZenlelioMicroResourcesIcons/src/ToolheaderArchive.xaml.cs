using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    /// <summary>
    /// Tool header icon; its art is a blank placeholder.
    /// </summary>
    public partial class ToolheaderArchive : ContentControl
    {
        public ToolheaderArchive()
        {
            this.InitializeComponent();
        }
    }
}
