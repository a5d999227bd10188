/*
 * Shows one style editor in mainGrid, picked only from the active axis's AxisType, or the label
 * when no axis is active. On a DataContext change it subscribes to the chart view model and builds
 * the editor at once; later ActiveAxisViewModel changes rebuild it through the same method. Unlike
 * the scaling panel, it does not watch the axis's CategoryType.
 */
namespace Zenlelio.Micro.Data.Controls
{
    using System.Windows.Controls;
    using System.Windows;
    using Zenlelio.Micro.Data.Views;
    using Zenlelio.Micro.CoreControls;
    using System.ComponentModel;

    /// <summary>
    /// Interaction logic for AxisStyleViewControl
    /// </summary>
    public partial class AxisStyleViewControl : ExtendedUserControl
    {
        /// <summary>
        /// The style editor now in mainGrid; null while the label is shown.
        /// </summary>
        private ExtendedUserControl newAxisControl = null;

        public AxisStyleViewControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Handles only a DataContext of exactly DataDisplayViewModel with a non-null
        /// ChartViewModel; anything else leaves the content unchanged.
        /// </summary>
        private void ThisControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var oldDataDisplayViewModel = e.OldValue as DataDisplayViewModel;
            if (oldDataDisplayViewModel != null && oldDataDisplayViewModel.ChartViewModel != null)
            {
                oldDataDisplayViewModel.ChartViewModel.PropertyChanged -= ChartViewModel_PropertyChanged;
            }

            if (this.DataContext != null)
            {
                if (this.DataContext.GetType() == typeof(DataDisplayViewModel))
                {
                    var chartViewModel = ((DataDisplayViewModel)this.DataContext).ChartViewModel;
                    if (chartViewModel != null)
                    {
                        chartViewModel.PropertyChanged -= ChartViewModel_PropertyChanged;
                        chartViewModel.PropertyChanged += ChartViewModel_PropertyChanged;

                        if (chartViewModel.ActiveAxisViewModel != null)
                        {
                            this.SetSelectedAxisStyleViewControl(chartViewModel.ActiveAxisViewModel.AxisType);
                        }
                        else
                        {
                            // No active axis: the label is shown with a minimum size of 500 by
                            // 225.
                            this.newAxisControl = null;
                            this.mainGrid.Children.Clear();
                            label.MinWidth = 500;
                            label.MinHeight = 225;
                            this.mainGrid.Children.Add(label);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reacts only to ActiveAxisViewModel, so switching axes swaps the style editor.
        /// </summary>
        private void ChartViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("ActiveAxisViewModel") && this.DataContext != null)
            {
                if (this.DataContext.GetType() == typeof(DataDisplayViewModel))
                {
                    var dataDisplayViewModel = this.DataContext as DataDisplayViewModel;
                    if (dataDisplayViewModel == null)
                    {
                        return;
                    }

                    var chartViewModel = dataDisplayViewModel.ChartViewModel;
                    if (chartViewModel != null && chartViewModel.ActiveAxisViewModel != null)
                    {
                        this.SetSelectedAxisStyleViewControl(chartViewModel.ActiveAxisViewModel.AxisType);
                    }
                    else
                    {
                        // When the axis is cleared, the label comes back without its minimum size
                        // being set again.
                        this.newAxisControl = null;
                        this.mainGrid.Children.Clear();
                        this.mainGrid.Children.Add(label);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new style editor for the axis type and makes it the only child of mainGrid.
        /// </summary>
        private void SetSelectedAxisStyleViewControl(AxisType axisType)
        {
            switch (axisType)
            {
                case AxisType.Abscissa:
                    this.newAxisControl = new XAxisStyleViewControl();
                    this.newAxisControl.Uid = "AxisStyle_Abscissa_ScalingUid";
                    break;
                case AxisType.Ordinate:
                    this.newAxisControl = new YAxisStyleViewControl();
                    this.newAxisControl.Uid = "AxisStyle_Ordinate_ScalingUid";
                    break;
                // A combined XY axis uses the X-axis style editor under a distinct Uid.
                case AxisType.XYAbscissa:
                    this.newAxisControl = new XAxisStyleViewControl();
                    this.newAxisControl.Uid = "AxisStyle_XYAbscissa_ScalingUid";
                    break;
            }
            this.mainGrid.Children.Clear();
            this.mainGrid.Children.Add(this.newAxisControl);
        }
    }
}
