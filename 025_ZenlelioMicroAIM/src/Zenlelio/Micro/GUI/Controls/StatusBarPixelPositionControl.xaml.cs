/*
 * Code-behind for a WPF user control used in a status bar; its constructor only loads the XAML
 * layout through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.GUI.Controls
{
    /// <summary>
    /// Interaktionslogik für StatusBarPixelPositionControl.xaml
    /// </summary>
    public partial class StatusBarPixelPositionControl : UserControl
    {
        public StatusBarPixelPositionControl()
        {
            this.InitializeComponent();
        }
    }
}
