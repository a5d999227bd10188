/*
 * Code-behind for the ratio imaging panel, marked as supporting advanced mode, whose colour button
 * opens a channel colour popup beside the clicked button. The popup is created on first use and
 * kept in a static field, so every RatioControl instance shares it, and each click changes only
 * its placement target and data context.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.CoreControls;
using CyriTix;
using CyriTix.Controls;
using CyriTix.View;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition.Controls
{
  /// <summary>
  /// Interaction logic for RatioControl.xaml
  /// </summary>
  [SupportsAdvancedMode(true)]
  public partial class RatioControl : ExtendedUserControl
  {
    #region Fields
    /// <summary>
    /// Shared by all instances and created on the first click; closing it drops the target and
    /// data of the button that opened it.
    /// </summary>
    private static ChannelColorPopup popup;
    #endregion

    #region Construction
    public RatioControl()
    {
      InitializeComponent();
    }

    #endregion

    #region Event Handler
    private void ColorButton_Click(object sender, RoutedEventArgs e)
    {
      Button button = sender as Button;
      if (button == null) return;

      RatioViewModel ratioViewModel = button.DataContext as RatioViewModel;
      if (ratioViewModel == null) return;

      // The colour modes, right-hand placement and disabled weight setting are fixed once at
      // creation; later clicks only re-aim and rebind the existing popup.
      if (popup == null)
      {
        popup = new ChannelColorPopup();
        popup.ChannelColorModes = ChannelColorModes.Palette | ChannelColorModes.Color;
        popup.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
        popup.IsWeightEnabled = false;
        popup.Closed += (s, args) =>
        {
          popup.PlacementTarget = null;
          popup.DataContext = null;
        };
      }
      popup.PlacementTarget = button;
      // With StaysOpen false, WPF closes the popup as soon as the user clicks outside it.
      popup.StaysOpen = false;
      // The popup edits the view model's DummyChannelSetting rather than the view model itself.
      popup.DataContext = ratioViewModel.DummyChannelSetting;
      popup.IsOpen = true;
      popup.Uid = "RatioControl_ColorChooser_PopupUid";
      popup.Focus();
    }
    #endregion
  }
}
