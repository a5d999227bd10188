/*
 * Shows the options page that matches the chart chosen in a DataDisplayViewModel data context, and
 * keeps that page current. When the data context changes, the handler moves the PropertyChanged
 * subscription from the old chart view model to the new one and builds the first page. After that,
 * changes to SelectedChartType, PlotType or ActivePlotViewModel rebuild the page.
 * SetPropertyPageForSelectedChartType decides which page to show and sets EnableSettings, and
 * SetPropertPage creates the page control in mainGrid. Every check compares GetType() with
 * DataDisplayViewModel, so a subclass of it is treated like no data context at all.
 */
namespace Zenlelio.Micro.Data.Controls
{
    using Zenlelio.Micro.UI.Configuration;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using Zenlelio.Micro;
    using Zenlelio.Micro.Application;
    using Zenlelio.Micro.CoreControls;
    using Zenlelio.Micro.Data.Views;

    public partial class ChartSettingsControl : ExtendedUserControl
    {
        /// <summary>
        /// When present, its Header is set to the chart type name each time the page is rebuilt.
        /// </summary>
        private UIViewOptionsItem optionsItem;
        /// <summary>
        /// The page currently hosted in mainGrid, replaced by a fresh instance on every rebuild.
        /// </summary>
        private ExtendedUserControl newChartControl;

        public ChartSettingsControl()
        {
            this.InitializeComponent();
        }

        private void ChartViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A chart type change only needs the page rebuilt, because the rebuild resets the
            // grid's data context itself.
            if (e.PropertyName.Equals("SelectedChartType"))
            {
                this.SetPropertyPageForSelectedChartType();
            }
            else if (e.PropertyName.Equals("PlotType") || e.PropertyName.Equals("ActivePlotViewModel"))
            {
                // Without a data context there is no chart view model to read, so the page is left
                // as it is.
                if (this.DataContext == null)
                {
                    return;
                }

                var dataDisplayViewModel = this.DataContext as DataDisplayViewModel;
                // The exact type check also guards the "as" cast above, which would give null for
                // any other type.
                if (e.PropertyName.Equals("ActivePlotViewModel")
                    && this.DataContext.GetType() == typeof(DataDisplayViewModel))
                {
                    var chartViewModel = dataDisplayViewModel.ChartViewModel;

                    // Force recognition of new plot viewmodel and its properties
                    this.mainGrid.DataContext = chartViewModel;
                }

                // A PlotType change also ends here, because a category plot switched between line
                // and bar needs the other page.
                this.SetPropertyPageForSelectedChartType();
            }
        }

        private void SetPropertyPageForSelectedChartType()
        {
            // The grid is cleared first, so a data context of any other type leaves the grid
            // empty.
            this.mainGrid.Children.Clear();
            this.newChartControl = null;

            if (this.DataContext != null && this.DataContext.GetType() == typeof(DataDisplayViewModel))
            {
                var dataDisplayViewModel = this.DataContext as DataDisplayViewModel;
                var chartViewModel = dataDisplayViewModel.ChartViewModel;
                var plotViewModel = chartViewModel.ActivePlotViewModel;

                // The page added later inherits this data context, so every page binds to the
                // chart view model.
                this.mainGrid.DataContext = chartViewModel;

                if (this.mainGrid.DataContext != null)
                {
                    // EnableSettings ends up true only when an active plot exists. For example,
                    // Line selected with no active plot gives the Line page with settings
                    // disabled.
                    chartViewModel.EnableSettings = false;

                    // For Line and Bar the active plot's own PlotType decides the page. For
                    // example, Line selected while the plot's PlotType is Bar gives the Bar page.
                    if (chartViewModel.SelectedChartType == ChartType.Line ||
                        chartViewModel.SelectedChartType == ChartType.Bar)
                    {
                        // Special handling for bar and line chart since they have two respective types in category plot

                        if (plotViewModel != null)
                        {
                            chartViewModel.EnableSettings = true;

                            // Any PlotType other than Line gets the bar page.
                            if (plotViewModel.PlotType == CategoryPlotType.Line)
                            {
                                this.SetPropertPage(ChartType.Line);
                            }
                            else
                            {
                                this.SetPropertPage(ChartType.Bar);
                            }
                        }
                        else
                        {
                            this.SetPropertPage(chartViewModel.SelectedChartType);
                        }
                    }
                    else
                    {
                        this.SetPropertPage(chartViewModel.SelectedChartType);
                    }

                    if (plotViewModel != null)
                    {
                        chartViewModel.EnableSettings = true;
                    }
                }

                if (this.optionsItem != null)
                {
                    // The header shows the enum name, for example "Pie" for ChartType.Pie.
                    this.optionsItem.Header = chartViewModel.SelectedChartType.ToString();
                }
            }
        }

        /// <summary>
        /// Maps a chart type to a new page instance and tags it with a Uid. XYPlot reuses the line
        /// page under its own Uid, and only these six types create a page.
        /// </summary>
        private void SetPropertPage(ChartType chartType)
        {
            this.mainGrid.Children.Clear();
            if (chartType == ChartType.Pie)
            {
                this.newChartControl = new PieChartSettingsControl();
                this.newChartControl.Uid = "ChartSetting_Pie_ChartUid";
            }
            else if (chartType == ChartType.Donut)
            {
                this.newChartControl = new DonutChartSettingsControl();
                this.newChartControl.Uid = "ChartSetting_Donut_ChartUid";
            }
            else if (chartType == ChartType.StackedBar)
            {
                this.newChartControl = new StackedBarChartSettingsControl();
                this.newChartControl.Uid = "ChartSetting_StackedBar_ChartUid";
            }
            else if (chartType == ChartType.Line)
            {
                this.newChartControl = new LineChartSettingsControl();
                this.newChartControl.Uid = "ChartSetting_Line_ChartUid";
            }
            else if (chartType == ChartType.Bar)
            {
                this.newChartControl = new BarChartSettingsControl();
                this.newChartControl.Uid = "ChartSetting_CategoryBar_ChartUid";
            }
            else if (chartType == ChartType.XYPlot)
            {
                this.newChartControl = new LineChartSettingsControl();
                this.newChartControl.Uid = "ChartSetting_XYPlot_ChartUid";
            }

            // The page inherits mainGrid's DataContext, the chart view model set just before.
            this.mainGrid.Children.Add(this.newChartControl);
        }

        private void ChartSettingsControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unsubscribing from the replaced chart view model stops it from rebuilding this
            // control and stops its event from holding a reference to this control.
            if (e.OldValue != null && e.OldValue.GetType() == typeof(DataDisplayViewModel))
            {
                var dataDisplayViewModel = e.OldValue as DataDisplayViewModel;
                var oldChartViewModel = dataDisplayViewModel.ChartViewModel;

                oldChartViewModel.PropertyChanged -= this.ChartViewModel_PropertyChanged;
            }

            if (this.DataContext != null && this.DataContext.GetType() == typeof(DataDisplayViewModel))
            {
                var dataDisplayViewModel = this.DataContext as DataDisplayViewModel;
                var chartViewModel = dataDisplayViewModel.ChartViewModel;

                // From here on, chart type and plot changes rebuild the page through
                // ChartViewModel_PropertyChanged.
                chartViewModel.PropertyChanged += this.ChartViewModel_PropertyChanged;

                this.mainGrid.DataContext = chartViewModel;
            }
            else
            {
                this.mainGrid.ClearValue(FrameworkElement.DataContextProperty);
            }

            // The first page is built at once instead of waiting for a property change; without
            // a chart view model the grid is only emptied.
            this.SetPropertyPageForSelectedChartType();
        }
    }
}
