/*
 * Code-behind that only loads the control's XAML through InitializeComponent; its layout and
 * behavior come from that markup and the ExtendedUserControl base.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

using Zenlelio.Micro.Document;
using CyriTix;
using CyriTix.View;

namespace CyriTix.Controls
{
    /// <summary>
    /// Interaction logic for NavigationMagnificationControl.xaml
    /// </summary>
    public partial class NavigationMagnificationControl : Zenlelio.Micro.CoreControls.ExtendedUserControl
    {
        public NavigationMagnificationControl()
        {
            InitializeComponent();
        }
    }
}
