/*
 * Code-behind with a constructor that just loads the control's XAML-defined visual tree and
 * nothing more.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.AIM.Viewer
{
  /// <summary>
  /// Interaction logic for AimFcsCorrelationDataOptionInfoControl.xaml
  /// </summary>
  public partial class AimFcsCorrelationDataOptionInfoControl : UserControl
  {
    public AimFcsCorrelationDataOptionInfoControl()
    {
      this.InitializeComponent();
    }
  }
}
