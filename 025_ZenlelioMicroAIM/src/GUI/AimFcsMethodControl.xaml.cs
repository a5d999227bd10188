/*
 * User control that loads its XAML in the constructor; its class attributes record an icon type,
 * advanced-mode support as true and info support as false.
 */
using System.Windows.Controls;
using System.Windows;
using Zenlelio.Micro.Interface;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Resources.Icons;

namespace Zenlelio.Micro.AIM.GUI
{
  /// <summary>
  /// Interaction logic for AimFcsMethodControl.xaml
  /// </summary>
[ZisIconAttribute (typeof(ToolheaderArchive)),
ZisSupportsAdvancedMode(true),
 ZisSupportsInfo(false)]
  public partial class AimFcsMethodControl : UserControl
  {
    public AimFcsMethodControl()
    {
      InitializeComponent();
    }
  }
}
