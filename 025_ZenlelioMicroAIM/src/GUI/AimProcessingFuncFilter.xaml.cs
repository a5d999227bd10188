/*
 * Code-behind for the AimProcessingFuncFilter user control; constructing it only runs
 * InitializeComponent to build the element tree declared in markup.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Controls;

namespace Zenlelio.Micro.AIM.GUI
{
    /// <summary>
    /// Interaction logic for AimProcessingFuncFilter.xaml
    /// </summary>
    public partial class AimProcessingFuncFilter : UserControl
    {
        public AimProcessingFuncFilter()
        {
            InitializeComponent();
        }
    }
}
