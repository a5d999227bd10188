/*
 * Shows hardware information from a HardwareInfoViewModel that each instance creates for itself.
 */
#region References

using System.Windows;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Resources;
using Zenlelio.Micro.ViewModels;

#endregion //References

namespace Zenlelio.Micro.Controls
{
  /// <summary>
  /// Interaction logic for HardwareInfoControl.xaml
  /// </summary>
  public partial class HardwareInfoControl : ExtendedUserControl
  {
    #region Constructor

    /// <summary>
    /// Constructor of the HardwareInfoControl class.
    /// </summary>
    public HardwareInfoControl()
    {
      // Set before InitializeComponent, so bindings created from the XAML already find this view
      // model as their data context.
      this.DataContext =  new HardwareInfoViewModel();
      InitializeComponent();
    }

    #endregion //Constructor

  }//End of class HardwareInfoControl
}//End of namescpace Zenlelio.Micro.Controls
