/*
 * Code-behind for a WPF panel whose layout and behaviour come entirely from its XAML markup. The
 * class is marked as not supporting advanced mode, and constructing it only loads that markup.
 */
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition.Controls
{
  /// <summary>
  /// Interaction logic for TempProfileDesignerControl.xaml
  /// </summary>
  [SupportsAdvancedMode(false)]
  public partial class TempProfileDesignerControl : ExtendedUserControl
  {
    #region --- Construction ---

    public TempProfileDesignerControl()
    {
      InitializeComponent();
    }

    #endregion
  }
}
