/*
 * Code-behind for the chart options panel; its constructor only loads the layout and bindings
 * defined in its XAML.
 */
using System.Windows.Controls;

namespace Zenlelio.Micro.Processing.Controls
{
    /// <summary>
    /// Interaction logic for ImagePhysiologyChartOptionsControl.xaml
    /// </summary>
    public partial class ImagePhysiologyChartOptionsControl   
    {
        public ImagePhysiologyChartOptionsControl()
        {
            this.InitializeComponent();
        }
    }
}
