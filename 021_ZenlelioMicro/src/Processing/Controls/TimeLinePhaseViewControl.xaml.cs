/*
 * Code-behind whose constructor only loads the markup, which holds a single empty StackPanel named
 * timeLineOverviewStackPanel; no other logic is attached.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Processing.Controls
{
    /// <summary>
    /// Interaction logic for TimeLinePhaseViewControl.xaml
    /// </summary>
    public partial class TimeLinePhaseViewControl : Micro.CoreControls.ExtendedUserControl
    {
        public TimeLinePhaseViewControl()
        {
            InitializeComponent();
        }
    }
}
