/*
 * Code-behind for a WPF user control in the viewer namespace; the constructor calls
 * InitializeComponent to build the layout from its XAML and does nothing else.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Interface;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Resources.Icons;
using System.Resources;


namespace Zenlelio.Micro.AIM.Viewer
{
  /// <summary>
  /// Interaction logic for AimFcsPrintOptionControl.xaml
  /// </summary>
  public partial class AimFcsPrintOptionControl : UserControl
  {
    #region Construction

    /// <summary>
    /// Construction
    /// </summary>
    public AimFcsPrintOptionControl()
    {
      InitializeComponent();
    }

    #endregion
  }
}
