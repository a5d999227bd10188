using System.Windows.Controls;
using System.Windows;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Resources.Icons;
using Zenlelio.Micro.Scripting;

namespace Zenlelio.Micro.AIM.GUI
{
  /// <summary>
  /// Interaction logic for AimBleachingControl.xaml
  /// </summary>
[ZisIconAttribute (typeof(ToolheaderBleaching)),
ZisSupportsInfo(false),
ZisSupportsEnabled(true),
ZisSupportsAdvancedMode(true)]
  public partial class AimBleachingControl : UserControl
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="AimBleachingControl"/> class.
    /// </summary>
    public AimBleachingControl()
    {
      // Builds the tab control declared in the markup.
      InitializeComponent();
    }
    #region AddScanGrid
    /// <summary>
    /// Hands this control's DataContext to the loaded grid, so the grid binds to the same view
    /// model.
    /// </summary>
    public void OnGridLoaded(object sender, RoutedEventArgs e)
    {
      ((UserControl)sender).DataContext = this.DataContext;
    }
    #endregion // AddScanGrid
  }
}
