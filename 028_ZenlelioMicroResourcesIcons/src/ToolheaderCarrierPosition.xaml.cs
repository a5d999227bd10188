using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    /// <summary>
    /// Tool header icon; its art is a blank placeholder.
    /// </summary>
    public partial class ToolheaderCarrierPosition : ContentControl
    {
        public ToolheaderCarrierPosition()
        {
            this.InitializeComponent();
        }
    }
}
