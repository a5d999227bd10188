/*
 * Code-behind whose constructor only loads the markup, which hosts a single PhysiologyChartControl
 * named compositeChartControl.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Processing.Controls
{
    /// <summary>
    /// Interaction logic for TimeLineViewControl.xaml
    /// </summary>
    public partial class TimeLineViewControl : Micro.CoreControls.ExtendedUserControl
    {
        public TimeLineViewControl()
        {
            InitializeComponent();
        }
    }
}
