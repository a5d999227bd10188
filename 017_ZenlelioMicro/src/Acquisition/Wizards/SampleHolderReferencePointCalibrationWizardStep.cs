/*
 * Provides a wizard step that records the stage's current X/Y position as a sample holder's
 * reference point, and a chart control that plots points as two parallel data series with a
 * movable picker. The step takes its TilesViewModel from the parent wizard once, at construction.
 * Its command copies the stage's actual position into two notifying properties. Entering the step
 * forward enables Finish, and leaving it backward disables Finish again. Every dependency property
 * change in the chart control goes through one static callback, and points from a bound
 * ObservableCollection are merged by AddOrUpdatePoint into a sorted X series and a matching Y
 * series, which also widens Minimum and Maximum.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Zenlelio.Micro;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Data.Views;

namespace Zenlelio.Micro.Acquisition.Wizards
{
/// <summary>
/// Wizard step whose only job is to capture a reference point; it reads the stage position through
/// the shared TilesViewModel and holds no stage logic of its own.
/// </summary>
public class SampleHolderReferencePointCalibrationWizardStep : WizardStepBase
{
  private TilesViewModel tilesViewModel;
  private double stageReferencePointX;
  private double stageReferencePointY;
  private RelayCommand setCurrentPositionAsReferencePointCommand;
  public SampleHolderReferencePointCalibrationWizardStep(WizardBase parentWizard, System.Type control, string title)
    : base(parentWizard, control, title)
  {
    // The parent must be a SampleHolderCalibrationWizard: with any other wizard the as-cast yields
    // null and this line throws NullReferenceException.
    this.tilesViewModel = (this.ParentWizard as SampleHolderCalibrationWizard).TilesViewModel;
  }

  public double StageReferencePointX
  {
    get
    {
      return this.stageReferencePointX;
    }

    set
    {
      // Exact comparison, so setting the same coordinate twice raises no change notification.
      if (this.stageReferencePointX != value)
      {
        this.stageReferencePointX = value;
        this.OnPropertyChanged("StageReferencePointX");
      }
    }
  }

  public double StageReferencePointY
  {
    get
    {
      return this.stageReferencePointY;
    }

    set
    {
      if (this.stageReferencePointY != value)
      {
        this.stageReferencePointY = value;
        this.OnPropertyChanged("StageReferencePointY");
      }
    }
  }

  public string SampleHolderDisplayName
  {
    get
    {
      // Computed on each read from the view model's current sample holder, so it raises no change
      // notification of its own.
      return this.tilesViewModel.SampleHolder.GetDisplayName();
    }
  }

  public TilesViewModel TilesViewModel
  {
    get
    {
      return this.tilesViewModel;
    }
  }

  public ICommand SetCurrentPositionAsReferencePointCommand
  {
    get
    {
      // Created lazily on first read and then cached, so every binding gets the same command
      // instance.
      if (this.setCurrentPositionAsReferencePointCommand == null)
      {
        this.setCurrentPositionAsReferencePointCommand = new RelayCommand(o => this.SetCurrentPositionAsReferencePoint());
      }

      return this.setCurrentPositionAsReferencePointCommand;
    }
  }

  protected override void BeginStepCore(WizardStepOptions stepOptions)
  {
    // Only a forward arrival enables Finish; a backward arrival leaves the flag as it is.
    if (stepOptions.StepDirection == WizardStepDirection.Forward)
    {
      this.ParentWizard.IsFinishEnabled = true;
    }
  }

  protected override void EndStepCore(WizardStepOptions stepOptions)
  {
    // Counterpart of BeginStepCore: leaving backward turns Finish off again, while leaving forward
    // keeps it on.
    if (stepOptions.StepDirection == WizardStepDirection.Backward)
    {
      this.ParentWizard.IsFinishEnabled = false;
    }
  }

  private void SetCurrentPositionAsReferencePoint()
  {
    // Reads ActualPositionX and ActualPositionY at the moment the command runs; each setter
    // notifies only if its value differs.
    this.StageReferencePointX = this.tilesViewModel.Stage.ActualPositionX;
    this.StageReferencePointY = this.tilesViewModel.Stage.ActualPositionY;
  }
}
}

namespace Zenlelio.Micro.Acquisition.Controls
{
public partial class ApoTomeCalibrationChartControl : UserControl, System.Windows.Markup.IComponentConnector
{
  /// <summary>
  /// All eight properties share DependencyProperty_Changed, which tells them apart by name;
  /// PickerValue is the only one given an explicit default (0.0).
  /// </summary>
  public static readonly DependencyProperty PickerValueProperty = DependencyProperty.Register(
      "PickerValue",
      typeof(double),
      typeof(ApoTomeCalibrationChartControl),
      new UIPropertyMetadata(0.0, DependencyProperty_Changed));

  public static DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
    "ItemsSource",
    typeof(ObservableCollection<Point>),
    typeof(ApoTomeCalibrationChartControl),
    new UIPropertyMetadata(DependencyProperty_Changed));
  
  public static DependencyProperty MinimumProperty = DependencyProperty.Register(
    "Minimum",
    typeof(double),
    typeof(ApoTomeCalibrationChartControl),
    new UIPropertyMetadata(DependencyProperty_Changed));
  
  public static DependencyProperty MaximumProperty = DependencyProperty.Register(
    "Maximum",
    typeof(double),
    typeof(ApoTomeCalibrationChartControl),
    new UIPropertyMetadata(DependencyProperty_Changed));

  public static DependencyProperty ShowMaxPositionProperty = DependencyProperty.Register(
    "ShowMaxPosition",
    typeof(bool),
    typeof(ApoTomeCalibrationChartControl),
    new UIPropertyMetadata(DependencyProperty_Changed));

  public static DependencyProperty ShowMinPositionProperty = DependencyProperty.Register(
    "ShowMinPosition",
    typeof(bool),
    typeof(ApoTomeCalibrationChartControl),
    new UIPropertyMetadata(DependencyProperty_Changed));

  public static DependencyProperty MinValuePositionProperty = DependencyProperty.Register(
    "MinValuePosition",
    typeof(double),
    typeof(ApoTomeCalibrationChartControl),
    new UIPropertyMetadata(DependencyProperty_Changed));

  public static DependencyProperty MaxValuePositionProperty = DependencyProperty.Register(
    "MaxValuePosition",
    typeof(double),
    typeof(ApoTomeCalibrationChartControl),
    new UIPropertyMetadata(DependencyProperty_Changed));
  
  /// <summary>
  /// Holds the X and Y(X) series; InitChartable replaces it with a new object, so a reference taken
  /// earlier still points at the old data.
  /// </summary>
  private ChartableObject chartable;

  /// <summary>
  /// Set by MaximumChanged while it appends its padding point, so that AddOrUpdatePoint does not
  /// raise Maximum again for that point.
  /// </summary>
  private bool maxUpdating;

  public ApoTomeCalibrationChartControl()
    : base()
  {
    this.InitializeComponent();
    this.chartControl.ChartView = new ChartViewModel(true)
    {
      AbscissaAxisType = AbscissaAxisType.ContinuousNumeric,
      PlotType = CategoryPlotType.Scatter
    };
    this.chartControl.Chart.XAxis.AxisCaptionText = string.Empty;
    this.chartControl.Chart.YAxis.AxisCaptionText = string.Empty;
    this.chartControl.Chart.ShowLegend = false;
    this.chartControl.Chart.LegendPosition = LegendPosition.Bottom;
    this.chartControl.XAxisScalingType = AxisScalingType.Factor10;
    this.chartControl.Chart.YAxis.AxisCaption = false;
    this.chartControl.Chart.YAxis.AxisShowMajorTicks = false;
    this.chartControl.Chart.YAxis.AxisShowMinorTicks = false;
    this.chartControl.Chart.YAxis.ShowAxisLabels = false;
    // The series must exist before the picker is created; Minimum still holds its default 0 here,
    // so the picker starts at (0, 0).
    this.InitChartable();
    this.ShowPicker();
  }

  public double PickerValue
  {
    get { return (double)GetValue(PickerValueProperty); }
    set { SetValue(PickerValueProperty, value); }
  }

  public ObservableCollection<Point> ItemsSource
  {
    get { return (ObservableCollection<Point>)GetValue(ItemsSourceProperty); }
    set { SetValue(ItemsSourceProperty, value); }
  }

  public double Minimum
  {
    get { return (double)GetValue(MinimumProperty); }
    set { SetValue(MinimumProperty, value); }
  }
  
  public double Maximum
  {
    get { return (double)GetValue(MaximumProperty); }
    set { SetValue(MaximumProperty, value); }
  }

  public bool ShowMaxPosition
  {
    get { return (bool)GetValue(ShowMaxPositionProperty); }
    set { SetValue(ShowMaxPositionProperty, value); }
  }

  public bool ShowMinPosition
  {
    get { return (bool)GetValue(ShowMinPositionProperty); }
    set { SetValue(ShowMinPositionProperty, value); }
  }

  public double MinValuePosition
  {
    get { return (double)GetValue(MinValuePositionProperty); }
    set { SetValue(MinValuePositionProperty, value); }
  }

  public double MaxValuePosition
  {
    get { return (double)GetValue(MaxValuePositionProperty); }
    set { SetValue(MaxValuePositionProperty, value); }
  }

  public string XAxisCaption
  {
    set
    {
      if (this.chartControl != null && this.chartControl.Chart != null)
      {
        this.chartControl.Chart.XAxis.AxisCaptionText = value;
      }
    }
  }

  public ApoTomeChartControl ChartControl
  {
    get
    {
      return this.chartControl;
    }
  }
  
  public void ShowPicker()
  {
    this.chartControl.MeasurementMode = ChartMeasurementMode.Picker;
    // The picker is placed at the current Minimum on the X axis, with Y fixed at 0.
    this.chartControl.Chart.CreatePicker(new Point(this.Minimum, 0));
    this.chartControl.InvalidateVisual();
    // Forwards picker changes into PickerValue; a changed PickerValue is pushed back to the picker
    // through PickerValueChanged.
    this.chartControl.Chart.MeasurementTool.PropertyChanged += Picker_PropertyChanged;
  }

  private void AddOrUpdatePoint(Point point)
  {
    // Rebuilds the series if they were never built or have been lost, so points can be added at
    // any time.
    if (this.chartable == null || this.chartable.DataSeriesCollection == null)
    {
      this.InitChartable();
    }

    int newXIndex;

    // The keys "X" and "Y(X)" must match those set in InitChartable, or these lookups do not reach
    // the series built there.
    DataSeries xValues = this.chartable.GetDataSeriesCollection()["X"];
    // X values act as unique keys. An existing X reuses its index, so its Y is overwritten. A new
    // X is added and the series re-sorted ascending.
    if (xValues.Values.Contains(point.X))
    {
      newXIndex = xValues.Values.IndexOf(point.X);
    }
    else
    {
      xValues.Values.Add(point.X);
      xValues.Values.Sort(new DataSeriesValueComparer());
      newXIndex = xValues.Values.IndexOf(point.X);
    }

    DataSeries yValues = this.chartable.GetDataSeriesCollection()["Y(X)"];
    // Keeps Y aligned with the sorted X series. Example: X [10, 20] and Y [1, 2]; adding (15, 3)
    // gives X [10, 15, 20] and index 1, and since Y has 2 < 3 entries, 3 is inserted to give Y [1,
    // 3, 2]. Adding (20, 5) then finds index 2 with equal counts and overwrites Y[2]. A new
    // largest X lands past the end of Y and is appended.
    if (newXIndex > -1)
    {
      if (newXIndex < yValues.Values.Count)
      {
        if (yValues.Values.Count < xValues.Values.Count)
        {
          yValues.Values.Insert(newXIndex, point.Y);
        }
        else
        {
          yValues.Values[newXIndex] = point.Y;
        }
      }
      else
      {
        yValues.Values.Add(point.Y);
      }
    }

    // Reassigned after every change so the chart and the control both hold the current object,
    // including one just rebuilt by InitChartable.
    this.chartControl.Chart.DataSource = this.chartable;
    this.chartControl.ChartData = this.chartable;

    // The axis range only grows here. Raising Maximum triggers MaximumChanged, which appends a
    // padding point, and the maxUpdating check stops that padding point from raising Maximum once
    // more.
    if (point.X < this.Minimum)
    {
      this.Minimum = point.X;
    }

    if (point.X > this.Maximum && !this.maxUpdating)
    {
      this.Maximum = point.X;
    }

    this.chartControl.InvalidateVisual();
  }

  public void Clear()
  {
    // Drops all points, then adds one zero-height point 5 past Maximum. Example: Maximum 40 adds
    // (45, 0), which raises Maximum to 45; MaximumChanged then pads with (50, 0) while maxUpdating
    // blocks a further raise.
    this.InitChartable();    
    this.AddOrUpdatePoint(new Point(this.Maximum + 5, 0));
  }

  void Picker_PropertyChanged(object sender, PropertyChangedEventArgs e)
  {
    ChartPicker picker = sender as ChartPicker;
    if (picker != null)
    {
      // Mirrors the picker's position into the dependency property so bindings see it.
      this.PickerValue = picker.Value;
    }
  }

  private void PickerValueChanged()
  {
    if (this.chartControl.Chart.MeasurementTool != null)
    {
      ChartPicker picker = this.chartControl.Chart.MeasurementTool as ChartPicker;
      if (picker != null)
      {
        // Pushes a bound value back to the picker; WPF calls this handler only when PickerValue
        // actually changes.
        picker.Value = this.PickerValue;
        this.chartControl.InvalidateVisual();
      }
    }
  }

  private void ItemsSourceChanged()
  {
    if (this.ItemsSource != null)
    {
      // Points already in the collection are replayed through AddOrUpdatePoint below, and later
      // additions arrive through the CollectionChanged handler.
      this.ItemsSource.CollectionChanged += this.ApoTomeCalibrationControl_CollectionChanged;
      if (this.ItemsSource.Count > 0)
      {
        foreach (Point point in this.ItemsSource)
        {
          this.AddOrUpdatePoint(point);
        }
      }
    }
  }

  private void MinimumChanged()
  {
    if (this.ChartControl != null)
    {
      // The axis start is clamped at 0: a Minimum of -3 still draws the axis from 0, while Minimum
      // itself keeps -3.
      this.ChartControl.XAxisMinValue = Math.Max(0, this.Minimum);
    }
  }

  private void MaximumChanged()
  {
    if (this.ChartControl != null)
    {
      this.ChartControl.XAxisMaxValue = this.Maximum;
      if (!this.maxUpdating)
      {
        this.maxUpdating = true;
        // Pads the series with a zero point at the next multiple of 10 above Maximum: 37 gives 37
        // - 7 + 10 = 40, and an exact 40 gives 50. The flag is cleared afterwards in every case.
        this.AddOrUpdatePoint(new Point(this.Maximum - (this.Maximum % 10) + 10, 0));
      }

      this.maxUpdating = false;
    }
  }

  private void MaxValuePositionChanged()
  {
    this.chartControl.Chart.MaxPosition = this.MaxValuePosition;
    this.chartControl.InvalidateVisual();
  }

  private void MinValuePositionChanged()
  {
    this.chartControl.Chart.MinPosition = this.MinValuePosition;
    this.chartControl.InvalidateVisual();
  }

  private void ShowMaxPositionChanged()
  {
    this.chartControl.Chart.ShowMaxPosition = this.ShowMaxPosition;
    this.chartControl.InvalidateVisual();
  }

  private void ShowMinPositionChanged()
  {
    this.chartControl.Chart.ShowMinPosition = this.ShowMinPosition;
    this.chartControl.InvalidateVisual();
  }

  private static void DependencyProperty_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
  {
    ApoTomeCalibrationChartControl control = d as ApoTomeCalibrationChartControl;
    if (control != null)
    {
      // Branches on the property name because every property shares this static callback; a new
      // property needs its own branch here, or its changes are ignored.
      if (e.Property.Name.Equals(PickerValueProperty.Name))
      {
        control.PickerValueChanged();
      }
      else if (e.Property.Name.Equals(ItemsSourceProperty.Name))
      {
        ObservableCollection<Point> oldSource = e.OldValue as ObservableCollection<Point>;
        if (oldSource != null)
        {
          oldSource.CollectionChanged -= control.ApoTomeCalibrationControl_CollectionChanged;
        }

        control.ItemsSourceChanged();
      }
      else if (e.Property.Name.Equals(MinimumProperty.Name))
      {
        control.MinimumChanged();
      }
      else if (e.Property.Name.Equals(MaximumProperty.Name))
      {
        control.MaximumChanged();
      }
      else if (e.Property.Name.Equals(ShowMaxPositionProperty.Name))
      {
        control.ShowMaxPositionChanged();
      }
      else if (e.Property.Name.Equals(ShowMinPositionProperty.Name))
      {
        control.ShowMinPositionChanged();
      }
      else if (e.Property.Name.Equals(MaxValuePositionProperty.Name))
      {
        control.MaxValuePositionChanged();
      }
      else if (e.Property.Name.Equals(MinValuePositionProperty.Name))
      {
        control.MinValuePositionChanged();
      }
    }
  }

  private void ApoTomeCalibrationControl_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
  {
    // Only a single added Point and Reset are handled; Remove, Replace, Move and multi-item adds
    // leave the chart unchanged. Dispatcher.Invoke runs the update on the control's thread and
    // blocks the caller until it finishes.
    if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems.Count == 1 && e.NewItems[0] is Point)
    {
      this.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() => this.AddOrUpdatePoint((Point)e.NewItems[0])));
    }

    if (e.Action == NotifyCollectionChangedAction.Reset)
    {
      this.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() => this.Clear()));
    }
  }

  public event PropertyChangedEventHandler PropertyChanged;

  private void OnPropertyChanged(PropertyChangedEventArgs e)
  {
    PropertyChangedEventHandler h = this.PropertyChanged;
    if (h != null)
    {
      h(this, e);
    }
  }

  private void InitChartable()
  {
    // Builds both series empty; Clear relies on this to discard every point.
    this.chartable = new ChartableObject();

    SingleColorDataSeries xDataSeries = new SingleColorDataSeries
    {
      Color = new SolidColorBrush(Color.FromRgb(255, 255, 255)),
      SortingOrder = SortingOrder.Ascending,
      Key = "X",
      Name = "X",
      DataType = typeof(double)
    };

    SingleColorDataSeries yDataSeries = new SingleColorDataSeries
    {
      Color = Brushes.LimeGreen,
      SortingOrder = SortingOrder.Ascending,
      Key = "Y(X)",
      Name = "Image Sharpness",
      DataType = typeof(double)
    };

    this.chartable.AddDataSeries(xDataSeries);
    this.chartable.AddDataSeries(yDataSeries);

    // The data source is assigned through the Dispatcher. Exceptions are written to the console
    // and not rethrown, which leaves the series built but possibly not attached to the chart.
    try
    {
      this.Dispatcher.Invoke(() =>
        {
          try
          {
            this.chartControl.Chart.DataSource = this.chartable;
          }
          catch (Exception e)
          {
            Console.WriteLine(e.Message);
          }
        });
    }
    catch (Exception e)
    {
      Console.WriteLine(e.Message);
    }
  }
}

public partial class ApotomeCalibrationCommonControls : UserControl, System.Windows.Markup.IComponentConnector
{
  public ApotomeCalibrationCommonControls()
  {
    this.InitializeComponent();
  }
}

public partial class ApoTomeCalibrationMainControl : ExtendedUserControl
{
  public ApoTomeCalibrationMainControl()
  {
    this.InitializeComponent();
  }
}
}
