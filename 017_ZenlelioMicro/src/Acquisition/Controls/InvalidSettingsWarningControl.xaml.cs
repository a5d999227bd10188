/*
 * Code-behind for a warning tile made of a toggle button and a drop-down border; it only loads
 * that markup.
 */
namespace Zenlelio.Micro.Acquisition.Controls
{
  using System.Windows;

  using Zenlelio.Micro.CoreControls;

  /// <summary>
  /// Interaction logic for InvalidSettingsWarningControl.xaml.
  /// </summary>
  public partial class InvalidSettingsWarningControl : ExtendedUserControl
  {
    public InvalidSettingsWarningControl()
    {
      this.InitializeComponent();
    }
  }
}
