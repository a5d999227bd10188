using System.Windows.Controls;

namespace Zenlelio.Micro.AIM.GUI
{
  /// <summary>
  /// Interaction logic for AimMosaiXControl.xaml
  /// </summary>
  [Zenlelio.Micro.Controls.ObbevikIcon(typeof(Zenlelio.Micro.Resources.Icons.ToolheaderMosaix))]
  [Zenlelio.Micro.Controls.ObbevikSupportsInfo(false)]
  [Zenlelio.Micro.Controls.ObbevikSupportsAdvancedMode(true)]
  [Zenlelio.Micro.Controls.ObbevikSupportsEnabled(true)]
  public partial class AimMosaiXControl : UserControl
  {
    public AimMosaiXControl()
    {
      // The class attributes set the header icon and info, advanced-mode and enabled support.
      InitializeComponent();
    }
  }
}
