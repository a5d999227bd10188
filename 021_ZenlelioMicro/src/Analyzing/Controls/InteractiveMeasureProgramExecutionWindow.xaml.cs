/*
 * A dialog that wraps the interactive measure-program control and reports its outcome to the view
 * model when it closes. OK and Cancel set DialogResult and then close the window. The Closing
 * handler, hooked in the constructor, finds the view model inside an ObjectDataProvider or
 * directly as the DataContext, then calls Accept or Cancel.
 */
using System.Windows.Controls;
using Zenlelio.Micro.Analyzing.ViewModels;
using Zenlelio.Micro.CoreControls;
using System.Windows;
using System.Windows.Data;
using System.ComponentModel;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.Controls
{
  /// <summary>
  /// Interaction logic for InteractiveMeasureProgramExecutionWindow.xaml
  /// </summary>
  [Window("InteractiveMeasureProgramExecutionWindow", true)]
  public partial class InteractiveMeasureProgramExecutionWindow
  {
    public InteractiveMeasureProgramExecutionWindow()
    {
      InitializeComponent();
      this.Closing += new CancelEventHandler(this.OnInteractiveMeasureProgramExecutionWindowClosing);
    }

    private void OnInteractiveMeasureProgramExecutionWindowClosing(object sender, CancelEventArgs e)
    {
      ObjectDataProvider odp = this.DataContext as ObjectDataProvider;
      InteractiveMeasureProgramExecutionViewModel viewModel = null;
      if (odp != null)
      {
        viewModel = odp.Data as InteractiveMeasureProgramExecutionViewModel;
      }
      else
      {
        viewModel = this.DataContext as InteractiveMeasureProgramExecutionViewModel;
      }

      if (viewModel != null)
      {
        // Only an explicit true accepts. Closing by any other route, such as the window's close
        // box, leaves DialogResult null and counts as a cancel.
        if (DialogResult == true)
        {
          viewModel.Accept();
        }
        else
        {
          viewModel.Cancel();
        }
      }
    }

    /// <summary>
    /// WPF allows DialogResult to be set only on a window opened with ShowDialog; otherwise the
    /// setter throws.
    /// </summary>
    void OnOkButtonClick(object sender, RoutedEventArgs e)
    {
      this.DialogResult = true;
      this.Close();
    }

    void OnCancelButtonClick(object sender, RoutedEventArgs e)
    {
      this.DialogResult = false;
      this.Close();
    }


  }
}
