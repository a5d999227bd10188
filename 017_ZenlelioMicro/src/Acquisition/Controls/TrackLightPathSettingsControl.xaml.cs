/*
 * Code-behind for a track light-path panel marked as supporting advanced mode. Its toggle-button
 * click handler takes the clicked track from the button's data context and asks the multi-track
 * view model to deselect every other track setup.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition.Controls
{
  /// <summary>
  /// Interaction logic for TrackLightPathSettingsControl.xaml
  /// </summary>
  [SupportsAdvancedMode(true)]
  public partial class TrackLightPathSettingsControl : ExtendedUserControl
  {
    #region --- Construction ---

    public TrackLightPathSettingsControl()
    {
      this.InitializeComponent();
    }

    private void ToggleButton_Click(object sender, RoutedEventArgs e)
    {
      FrameworkElement f = sender as FrameworkElement;
      var track = f.DataContext as TrackViewModel;
      var mtc = this.mainStackPanel.DataContext as MultiTrackViewModel;
      // The button's DataContext must be a TrackViewModel and the main stack panel's DataContext a
      // MultiTrackViewModel; if either cast fails, the click changes no selection.
      if (track != null && mtc != null)
      {
        mtc.DeselectAllBut(track.Setup);
      }
    }


    #endregion


  }
}
