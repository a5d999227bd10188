/*
 * Code-behind for a WPF user control with empty markup; construction only loads that markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Acquisition.Controls
{
  public partial class WFTrackSetupControl : UserControl
  {


    public WFTrackSetupControl()
    {
      InitializeComponent();
    }
  }
}
