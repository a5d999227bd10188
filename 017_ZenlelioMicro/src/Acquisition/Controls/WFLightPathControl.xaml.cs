/*
 * Code-behind for a light-path panel built in XAML. Besides loading its markup, it swallows
 * bring-into-view requests raised by elements inside it.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Controls;
using Zenlelio.Micro.LM;

namespace Zenlelio.Micro.Acquisition.Controls
{
  /// <summary>
  /// Interaction logic for WFLightPathControl.xaml
  /// </summary>
  public partial class WFLightPathControl : UserControl
  {
    public WFLightPathControl()
    {
      this.InitializeComponent();
    }

    private void OnRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
    {
      // Marking the request handled stops it from bubbling up to an enclosing ScrollViewer, so
      // focusing or selecting a child element does not scroll the surrounding view to it.
      e.Handled = true;
    }
  }
}
