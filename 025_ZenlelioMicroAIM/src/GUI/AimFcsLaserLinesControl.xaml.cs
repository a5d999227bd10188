/*
 * WPF user control whose constructor only loads its XAML-declared layout through
 * InitializeComponent and adds nothing further in code.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.AIM.GUI
{
  /// <summary>
  /// Interaction logic for AimFcsLaserLinesControl.xaml
  /// </summary>
  public partial class AimFcsLaserLinesControl : UserControl
  {
    #region Construction

    public AimFcsLaserLinesControl()
    {
      InitializeComponent();
    }

    #endregion
  }
}
