/*
 * Hosts a display-setting manager control and applies its chosen setting when the Apply button is
 * pressed.
 */
using System.Windows;
using Zenlelio.Micro.CoreControls;

using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.ViewModels;

namespace Zenlelio.Micro.Windows
{
  [Window("DisplaySettingManager", false)]
  public partial class DisplaySettingManagerWindow : System.Windows.Window
  {
    #region Constructors

    public DisplaySettingManagerWindow()
    {
      this.InitializeComponent();
    }

    #endregion Constructors

    #region Private Methods

    private void WindowButtonsControl_Apply(object sender, RoutedEventArgs e)
    {
      // The view model is taken from the control's data context. If it is missing or of another
      // type, Apply does nothing.
      var viewModel = this.displaySettingManagerControl.DataContext as DisplaySettingManagerViewModel;
      if (viewModel != null)
      {
        viewModel.ApplySelectedDisplaySetting();
      }
    }

    #endregion Private Methods
  }
}
