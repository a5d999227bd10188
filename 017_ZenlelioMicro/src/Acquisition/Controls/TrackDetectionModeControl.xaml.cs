/*
 * Code-behind for a detection-mode panel defined wholly in XAML; the class only loads that markup
 * on construction and carries no state or handlers of its own.
 */
using System.Windows.Controls;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.LM;

namespace Zenlelio.Micro.Acquisition.Controls
{
  /// <summary>
  /// Interaction logic for TrackDetectionModeControl.xaml
  /// </summary>
  public partial class TrackDetectionModeControl : ExtendedUserControl
  {
    #region --- Construction ---

    public TrackDetectionModeControl()
    {
      this.InitializeComponent();
    }

    #endregion
  }
}
