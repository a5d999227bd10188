/*
 * Code-behind for the AimImageViewerMultipleControl user control; it adds no members of its own,
 * and the constructor only calls InitializeComponent to build the XAML-declared content.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.AIM.GUI;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Interface;

namespace Zenlelio.Micro.AIM.Viewer
{
    /// <summary>
    /// Interaction logic for AimImageViewerMultipleControl.xaml
    /// </summary>
    public partial class AimImageViewerMultipleControl : UserControl
    {
        public AimImageViewerMultipleControl()
        {
            InitializeComponent();
        }
    }
}
