/*
 * WPF user control that loads its XAML layout in the constructor and carries attributes that set
 * advanced-mode support to true, info support to false and a stage toolheader icon type.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Controls;

namespace Zenlelio.Micro.AIM.GUI
{
  /// <summary>
  /// Interaction logic for AimFcsStageControl.xaml
  /// </summary>
  [ZisSupportsAdvancedMode(true)]
  [ZisSupportsInfo(false)]
  [ZisIcon(typeof(Zenlelio.Micro.Resources.Icons.ToolheaderStage))]
  public partial class AimFcsStageControl : UserControl
  {
    #region Construction

    /// <summary>
    /// Construction
    /// </summary>
    public AimFcsStageControl()
    {
      InitializeComponent();
    }

    #endregion
  }
}
