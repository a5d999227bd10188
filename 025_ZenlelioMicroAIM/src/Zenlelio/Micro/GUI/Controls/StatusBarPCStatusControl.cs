/*
 * A status bar user control whose content is defined in markup; its constructor only runs
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace Zenlelio.Micro.GUI.Controls
{
    /// <summary>
    /// Interaction logic for StatusBarPCStatusControl.xaml
    /// </summary>
    public partial class StatusBarPCStatusControl : System.Windows.Controls.UserControl
    {
        public StatusBarPCStatusControl()
        {
            InitializeComponent();
        }
    }
}
