/*
 * Lets the user choose a data source for an annotation, either from a recently used list or from a
 * full selection control, and records the choice in the window's view model. OK adds both the
 * selected source and the selected recent entry, while a double-click on a recent entry adds only
 * that entry. Both paths first rename a placeholder element named CustomFrequentAnnotation after
 * the chosen entry. Cancel removes that placeholder and hides the overlay format chooser. Handlers
 * attached in the constructor are detached when the window closes.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Data.Controls;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.ViewModels;

namespace Zenlelio.Micro.GUI.Windows
{
  [Window("DataSourceSelection", true)]
  public partial class DataSourceSelectionWindow : System.Windows.Window
  {
    #region Constructors

    public DataSourceSelectionWindow()
    {
      this.InitializeComponent();
      this.recentlyUsedList.GotFocus += this.RecentlyUsedList_GotFocus;
      this.dataSourceSelectionControl.Focus();
      this.Loaded += this.DataSourceSelectionWindow_Loaded;
    }

    #endregion Constructors

    #region Protected Methods

    protected override void OnClosed(EventArgs e)
    {
      this.recentlyUsedList.GotFocus -= this.RecentlyUsedList_GotFocus;
      this.Loaded -= this.DataSourceSelectionWindow_Loaded;

      base.OnClosed(e);
    }

    #endregion Protected Methods

    #region Private Methods

    private void DataSourceSelectionWindow_Loaded(object sender, RoutedEventArgs e)
    {
      // Starts with no recent entry selected, so naming falls back to the selection control unless
      // the user picks a recent entry.
      this.recentlyUsedList.SelectedItem = null;
    }

    private void RecentlyUsedList_GotFocus(object sender, RoutedEventArgs e)
    {
      // SelectedDataSource could keep the old value, so we reset it.
      var viewModel = this.DataContext as GraphicsDataSourceSelectionViewModel;
      if (viewModel != null)
      {
        viewModel.SelectedDataSource = null;
      }
    }

    private void RecentlyUsedDataSourceItem_DoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      this.SetNameForCustomFrequentAnnotation();
      (this.DataContext as GraphicsDataSourceSelectionViewModel).AddSelectedRecentlyUsedDataSource();
      this.Close();
    }

    private void DataSourceSelectionControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      var dataSourceSelectionVM = this.DataContext as GraphicsDataSourceSelectionViewModel;

      // A one-way-to-source binding pushes the control's selected item into the view model's
      // SelectedDataSource, never the reverse.
      Binding b = new Binding();
      b.Source = dataSourceSelectionVM;
      b.Path = new PropertyPath(nameof(dataSourceSelectionVM.SelectedDataSource));
      b.Mode = BindingMode.OneWayToSource;

      this.dataSourceSelectionControl.SetBinding(DataSourceSelectionControl.SelectedItemProperty, b);
    }

    private void WindowButtonsControl_OK(object sender, RoutedEventArgs e)
    {
      this.SetNameForCustomFrequentAnnotation();
      (this.DataContext as GraphicsDataSourceSelectionViewModel).AddSelectedDataSource();
      (this.DataContext as GraphicsDataSourceSelectionViewModel).AddSelectedRecentlyUsedDataSource();
      this.Close();
    }

    private void WindowButtonsControl_Cancel(object sender, RoutedEventArgs e)
    {
      var dataSourceSelectionViewModel = this.DataContext as GraphicsDataSourceSelectionViewModel;

      // Each link is checked because the view model, active layer or active element may be absent;
      // only the placeholder element is removed.
      if (dataSourceSelectionViewModel != null
        && dataSourceSelectionViewModel.ActiveLayer != null
        && dataSourceSelectionViewModel.ActiveLayer.ActiveElement != null
        && dataSourceSelectionViewModel.ActiveLayer.ActiveElement.Name == "CustomFrequentAnnotation")
      {
        dataSourceSelectionViewModel.ActiveLayer.RemoveElement(dataSourceSelectionViewModel.ActiveLayer.ActiveElement);
        dataSourceSelectionViewModel.ActiveLayer.View.IsOverlayFormatChooserVisible = false;
      }

      this.Close();
    }

    private void SetNameForCustomFrequentAnnotation()
    {
      var dataSourceSelectionViewModel = this.DataContext as GraphicsDataSourceSelectionViewModel;
      if (dataSourceSelectionViewModel != null
        && dataSourceSelectionViewModel.ActiveLayer != null
        && dataSourceSelectionViewModel.ActiveLayer.ActiveElement != null
        && dataSourceSelectionViewModel.ActiveLayer.ActiveElement.Name == "CustomFrequentAnnotation")
      {
        // A selected recent entry takes priority over the selection control. For example, if both
        // are set, the element takes the recent entry's text, and if neither is set, the name
        // stays unchanged.
        if (this.recentlyUsedList.SelectedItem != null)
        {
          dataSourceSelectionViewModel.ActiveLayer.ActiveElement.Name = ((MetadataListItem)this.recentlyUsedList.SelectedItem).Text;
        }
        else if (dataSourceSelectionViewModel.SelectedDataSource != null)
        {
          dataSourceSelectionViewModel.ActiveLayer.ActiveElement.Name = dataSourceSelectionViewModel.SelectedDataSource.Text;
        }
      }
    }

    #endregion Private Methods
  }
}
