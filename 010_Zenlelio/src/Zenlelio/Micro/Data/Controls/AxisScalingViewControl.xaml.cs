/*
 * Shows one scaling editor in mainGrid, chosen from the active axis of the DataDisplayViewModel's
 * chart view model, or the label when no axis is active. When the DataContext changes, handlers
 * come off the old chart view model and its active axis and go onto the new ones. A change of the
 * chart's ActiveAxisViewModel and a change of the axis's CategoryType both lead to
 * SetSelectedAxisStyleViewControl, which replaces the hosted editor. A DataContext whose type is
 * not exactly DataDisplayViewModel is ignored.
 */
namespace Zenlelio.Micro.Data.Controls
{
  using System.Windows.Controls;
  using System.Windows;
  using Zenlelio.Micro.Data.Views;
  using Zenlelio.Micro.CoreControls;
  using System.ComponentModel;

  /// <summary>
  /// Interaction logic for AxisScalingViewControl
  /// </summary>
  public partial class AxisScalingViewControl : ExtendedUserControl
  {
    #region private section

    /// <summary>
    /// The editor now shown in mainGrid; set to null whenever the label takes its place and
    /// replaced on every rebuild.
    /// </summary>
    private ExtendedUserControl newAxisControl = null;

    /// <summary>
    /// The axis this control's handler was last subscribed to, or null when none.
    /// </summary>
    private AxisViewModel subscribedAxis = null;

    #endregion private section

    /// <summary>
    /// Initializes a new instance of the <see cref="AxisScalingViewControl"/> class.
    /// </summary>
    public AxisScalingViewControl()
    {
      this.InitializeComponent();
    }

    private void ThisControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      // Detaching from the old chart and axis stops their later changes from rebuilding this
      // control's content after the DataContext has moved on.
      if (e.OldValue != null)
      {
        // An exact type comparison, so a subclass of DataDisplayViewModel does not match here or
        // in the handlers below.
        if (e.OldValue.GetType() == typeof(DataDisplayViewModel))
        {
          var oldChvm = ((DataDisplayViewModel)e.OldValue).ChartViewModel;
          if (oldChvm != null)
          {
            oldChvm.PropertyChanged -= ChartViewModel_PropertyChanged;
            if (oldChvm.ActiveAxisViewModel != null)
            {
              oldChvm.ActiveAxisViewModel.PropertyChanged -= ActiveAxisViewModel_PropertyChanged;
            }
          }
        }
      }
      if (this.DataContext != null)
      {
        if (this.DataContext.GetType() == typeof(DataDisplayViewModel))
        {
          var chartViewModel = ((DataDisplayViewModel)this.DataContext).ChartViewModel;
          if (chartViewModel != null)
          {
            chartViewModel.PropertyChanged += ChartViewModel_PropertyChanged;

            if (chartViewModel.ActiveAxisViewModel != null)
            {
              SetSelectedAxisStyleViewControl(chartViewModel);
              chartViewModel.ActiveAxisViewModel.PropertyChanged -= ActiveAxisViewModel_PropertyChanged;
              chartViewModel.ActiveAxisViewModel.PropertyChanged += ActiveAxisViewModel_PropertyChanged;
            }
            else
            {
              // With no active axis, the label is shown at a minimum of 500 by 225 so the
              // placeholder fills the panel.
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

    private void ActiveAxisViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Only CategoryType decides between the date-time editor and the axis editors, so other axis
      // property changes are ignored.
      if (e.PropertyName.Equals("CategoryType") && this.DataContext != null)
      {
        if (this.DataContext.GetType() == typeof(DataDisplayViewModel))
        {
          var chartViewModel = ((DataDisplayViewModel)this.DataContext).ChartViewModel;
          // A null chart view model is harmless here because SetSelectedAxisStyleViewControl
          // returns at once on null.
          SetSelectedAxisStyleViewControl(chartViewModel);
        }
      }
    }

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
          if (this.subscribedAxis != null)
          {
            this.subscribedAxis.PropertyChanged -= ActiveAxisViewModel_PropertyChanged;
            this.subscribedAxis = null;
          }
          if (chartViewModel != null && chartViewModel.ActiveAxisViewModel != null)
          {
            SetSelectedAxisStyleViewControl(chartViewModel);
          }
          else
          {
            // Unlike the DataContext path, the label's minimum size is not set here, so it keeps
            // any size set earlier.
            this.newAxisControl = null;
            this.mainGrid.Children.Clear();
            this.mainGrid.Children.Add(label);
          }
        }
      }
    }

    /// <summary>
    /// Builds a new editor for the active axis on every call and makes it the only child of
    /// mainGrid; it does nothing when there is no chart or no active axis.
    /// </summary>
    private void SetSelectedAxisStyleViewControl(ChartViewModel cvm)
    {
      if (cvm == null || cvm.ActiveAxisViewModel == null)
      {
        return;
      }

      if (cvm.ActiveAxisViewModel != null)
      {
        // Removing before adding leaves exactly one subscription, so a later CategoryType change
        // rebuilds the editor once.
        cvm.ActiveAxisViewModel.PropertyChanged -= ActiveAxisViewModel_PropertyChanged;
        cvm.ActiveAxisViewModel.PropertyChanged += ActiveAxisViewModel_PropertyChanged;
        this.subscribedAxis = cvm.ActiveAxisViewModel;
      }

      // DateTime takes precedence over axis type: for example DateTime on XAxis gives a disabled
      // DateTimeScalingViewControl, while DateTime on YAxis gives an enabled one.
      if (cvm.ActiveAxisViewModel.CategoryType == ChartAxisCategoryType.DateTime)
      {
        this.newAxisControl = new DateTimeScalingViewControl();
        if (cvm.ActiveAxisViewModel.AxisType == AxisType.Abscissa)
          this.newAxisControl.IsEnabled = false;
        else
          this.newAxisControl.IsEnabled = true;
      }
      else
      {
        // A combined XY axis reuses the X-axis editor but gets its own Uid.
        switch (cvm.ActiveAxisViewModel.AxisType)
        {
          case AxisType.Abscissa:
            this.newAxisControl = new XAxisScalingViewControl();
            this.newAxisControl.Uid = "AxisScalingData_XAxis_ScalingUid";
            break;
          case AxisType.Ordinate:
            this.newAxisControl = new YAxisScalingViewControl();
            this.newAxisControl.Uid = "AxisScalingData_YAxis_ScalingUid";
            break;
          case AxisType.XYAbscissa:
            this.newAxisControl = new XAxisScalingViewControl();
            this.newAxisControl.Uid = "AxisScalingView_XYAbscissa_ScalingUid";
            break;
        }
      }
      // Clearing first keeps a single editor in the grid.
      this.mainGrid.Children.Clear();
      this.mainGrid.Children.Add(this.newAxisControl);
    }
  }
}
