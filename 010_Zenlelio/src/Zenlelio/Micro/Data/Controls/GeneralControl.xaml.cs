/*
 * Keeps the zoom button bar in step with whether the whole table is selected. Once a
 * DataDisplayViewModel is the data context, each SelectAllTable change on its grid view model
 * points the bar's data context at either the grid or the chart view model, and hides or shows the
 * first zoom button.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Data.Views;
using Zenlelio.Micro.Data;
using Zenlelio.Micro;

namespace Zenlelio.Micro.Data.Controls
{
  /// <summary>
  /// Interaction logic for GeneralControl.xaml
  /// </summary>
  public partial class GeneralControl : ExtendedUserControl
  {
    #region Constructor / Destructor

    public GeneralControl()
    {
      InitializeComponent();
      DataContextChanged += GeneralControl_DataContextChanged;
    }

    /// <summary>
    /// Moves the listener from the old model to the new one, so a replaced context no longer drives
    /// the bar; the exact type test skips subclasses.
    /// </summary>
    void GeneralControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if (e.OldValue != null && Object.ReferenceEquals(e.OldValue.GetType(), typeof(DataDisplayViewModel)))
      {
        (e.OldValue as DataDisplayViewModel).DataGridViewModel.PropertyChanged -= DataGridViewModel_PropertyChanged;
      }
      if (DataContext != null && Object.ReferenceEquals(DataContext.GetType(), typeof(DataDisplayViewModel)))
      {
        // Sets the bar for the current state before later changes arrive through the handler.
        UpdateZoomButtonBarGUI();
        (DataContext as DataDisplayViewModel).DataGridViewModel.PropertyChanged += DataGridViewModel_PropertyChanged;
      }
    }

    // SelectAllTable has changed...
    // Forward to update layout
    void DataGridViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName.Equals("SelectAllTable"))
      {
        UpdateZoomButtonBarGUI();
      }
    }

    // Update the zoom view: which toggle to enable and which datacontext is used.
    private void UpdateZoomButtonBarGUI()
    {
      var chartZoomMode = this.zoomButtonBar.Items[0] as DataBoundRadioButton;
      var tableZoomMode = this.zoomButtonBar.Items[2];
      var vm = DataContext as DataDisplayViewModel;
      // With the table selected, the bar binds to the grid model and its first item, the chart
      // zoom mode, is collapsed.
      if (vm.DataGridViewModel.SelectAllTable)
      {
        this.zoomButtonBar.DataContext = vm.DataGridViewModel;
        chartZoomMode.Visibility = Visibility.Collapsed;
      }
      else
      {
        this.zoomButtonBar.DataContext = vm.ChartViewModel;
        chartZoomMode.Visibility = Visibility.Visible;
      }
    }
    #endregion
  }
}
