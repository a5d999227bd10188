// Plainest holder of the phase flag button style that TimeLineControl takes from its resources.
namespace Zenlelio.Micro.Acquisition.Controls.TimeLineEditor
{
    using System.Windows.Controls;

    public partial class TimelinePhaseFlagStyle : UserControl
    {
        public TimelinePhaseFlagStyle()
        {
            this.InitializeComponent();
        }
    }
}
