/*
 * Code-behind for a WPF panel defined wholly in XAML and flagged as not supporting advanced mode;
 * constructing it only builds the visual tree from the markup.
 */
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition.Controls
{
  /// <summary>
  /// Interaction logic for TempSeriesControl.xaml
  /// </summary>
  [SupportsAdvancedMode(false)]
  public partial class TempSeriesControl : ExtendedUserControl
  {
    #region --- Construction ---

    public TempSeriesControl()
    {
      this.InitializeComponent();
    }

    #endregion
  }
}
