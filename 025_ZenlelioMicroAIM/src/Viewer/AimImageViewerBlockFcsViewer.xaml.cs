/*
 * Code-behind defining AimFcsCorrelationViewControl, a class name that differs from the file name;
 * the constructor only calls InitializeComponent to construct the element tree declared in XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.AIM.GUI;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Interface;
using Zenlelio.Micro.Resources.Icons;

namespace Zenlelio.Micro.AIM.Viewer
{
    /// <summary>
    /// Interaction logic for AimFcsCorrelationViewControl.xaml
    /// </summary>
    public partial class AimFcsCorrelationViewControl : UserControl
    {
        public AimFcsCorrelationViewControl()
        {
            InitializeComponent();
           
        }
    }
}
