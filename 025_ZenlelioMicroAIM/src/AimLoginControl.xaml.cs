/*
 * Code-behind for a WPF user control; its constructor just calls InitializeComponent, which loads
 * and wires up the layout declared in the matching XAML file.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Interface;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Resources.Icons;

namespace Zenlelio.Micro.AIM
{
  /// <summary>
  /// Interaction logic for AimLoginControl.xaml
  /// </summary>
  public partial class AimLoginControl : UserControl
  {
    #region Construction

    /// <summary>
    /// Construction
    /// </summary>
    public AimLoginControl()
    {
      InitializeComponent();
    }

    #endregion
  }
}
