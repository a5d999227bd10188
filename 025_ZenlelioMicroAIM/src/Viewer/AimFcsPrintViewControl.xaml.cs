/*
 * WPF user control in the viewer namespace whose constructor builds the XAML-declared layout via
 * InitializeComponent; this code-behind declares no fields, handlers or other members.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Zenlelio.Micro.Interface;
using Zenlelio.Micro.Controls;

namespace Zenlelio.Micro.AIM.Viewer
{
  /// <summary>
  /// Interaction logic for AimFcsPrintViewControl.xaml
  /// </summary>
  public partial class AimFcsPrintViewControl : UserControl
  {
    #region Construction

    /// <summary>
    /// Construction
    /// </summary>
    public AimFcsPrintViewControl()
    {
      InitializeComponent();
    }

    #endregion
  }
}
