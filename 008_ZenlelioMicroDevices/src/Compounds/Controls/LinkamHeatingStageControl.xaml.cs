/*
 * Code-behind for the heating stage panel. Its constructor only builds the control's content from
 * the XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Resources;

namespace Zenlelio.Micro.Devices.Compounds.Controls
{
    /// <summary>
    /// Interaction logic for LinkamHeatingStageControl.xaml
    /// </summary>
    public partial class LinkamHeatingStageControl : ExtendedUserControl
    {
        public LinkamHeatingStageControl()
        {
            InitializeComponent();
        }  
    }
}
