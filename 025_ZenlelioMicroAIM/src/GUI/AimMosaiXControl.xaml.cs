/*
 * User control whose constructor only loads its XAML; its four attributes, given with full
 * namespaces, record an icon type, no info support, and advanced-mode and enabled support.
 */
using System.Windows.Controls;

namespace Zenlelio.Micro.AIM.GUI
{
  /// <summary>
  /// Interaction logic for AimMosaiXControl.xaml
  /// </summary>
  [Zenlelio.Micro.Controls.ZisIcon(typeof(Zenlelio.Micro.Resources.Icons.ToolheaderMosaix))]
  [Zenlelio.Micro.Controls.ZisSupportsInfo(false)]
  [Zenlelio.Micro.Controls.ZisSupportsAdvancedMode(true)]
  [Zenlelio.Micro.Controls.ZisSupportsEnabled(true)]
  public partial class AimMosaiXControl : UserControl
  {
    public AimMosaiXControl()
    {
      InitializeComponent();
    }
  }
}
