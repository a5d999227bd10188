/*
 * Code-behind for a control whose markup declares no child elements; its constructor only loads
 * that markup through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Processing.Controls;

namespace Zenlelio.Micro.Processing.Controls
{
    /// <summary>
    /// Interaction logic for PhysiologyDataTableControl.xaml
    /// </summary>
    public partial class PhysiologyDataTableControl : Micro.CoreControls.ExtendedUserControl
    {
        public PhysiologyDataTableControl()
        {
            InitializeComponent();
        }
    }
}
