/*
 * Plots calibration points, angle against intensity, on a points chart and keeps that chart in
 * step with a bound collection of points and a set of dependency properties. Every dependency
 * property reports to one static callback, which routes by property name to a handler per
 * property. Points reach the chart through AddOrUpdatePoint, which keeps sorted, parallel X and Y
 * series in the shared chartable object. A Reset of the collection rebuilds that object empty. The
 * caliper and the gradient series are attached to or removed from the chart whenever their
 * visibility flags or the data context change, and caliper drags are written back into the caliper
 * properties.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Data.Views;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Diagnostics;
using System.Windows.Controls;

namespace Zenlelio.Micro.Acquisition.Controls
{
	public partial class TIRFCalibrationControl : ExtendedUserControl
	{
		#region Constructor

		public TIRFCalibrationControl()
		{
			InitializeComponent();

			// Do not remove this line, because it greatly helps in bug analysing issues.
			if (ObjectObserver.Instance.TrackUIElements)
			{
				ObjectObserver.Instance.Register(this);
			}

			chartControl.ChartView = new ChartViewModel(true)
			{
				AbscissaAxisType = AbscissaAxisType.Equidistant,
				PlotType = CategoryPlotType.Scatter
			};

			chartControl.Chart.XAxis.AxisCaptionText = Localizer.Instance.GetString("TIRFCalibrationWizard_CalibrationChartXAxisCaptionText", "Angle (degree)");
			chartControl.Chart.YAxis.AxisCaptionText = Localizer.Instance.GetString("TIRFCalibrationWizard_CalibrationChartYAxisCaptionText", "Intensity");
			chartControl.Chart.ShowLegend = true;
			chartControl.Chart.LegendPosition = LegendPosition.Right;

			chartControl.XAxisScalingType = AxisScalingType.StepAligned;
		}

		#endregion

		#region Properties

		#region ChartControl

		public TIRFCalibrationChartControl ChartControl
		{
			get { return chartControl; }
		}

		#endregion

		#region CaliperLowValue

		/// <summary>
		/// Both caliper bounds are written from two sides: by callers through these properties, and
		/// by Caliper_PropertyChanged when the user drags the caliper; the change callback then
		/// pushes the value into the caliper tool, if one is shown.
		/// </summary>
		public static readonly DependencyProperty CaliperLowValueProperty = DependencyProperty.Register(
			"CaliperLowValue",
			typeof(double),
			typeof(TIRFCalibrationControl),
			new UIPropertyMetadata(0.0, DependencyProperty_Changed));

		public double CaliperLowValue
		{
			get { return (double)GetValue(CaliperLowValueProperty); }
			set { SetValue(CaliperLowValueProperty, value); }
		}

		#endregion

		#region CaliperHighValue

		public static readonly DependencyProperty CaliperHighValueProperty = DependencyProperty.Register(
			"CaliperHighValue",
			typeof(double),
			typeof(TIRFCalibrationControl),
			new UIPropertyMetadata(0.0, DependencyProperty_Changed));

		public double CaliperHighValue
		{
			get { return (double)GetValue(CaliperHighValueProperty); }
			set { SetValue(CaliperHighValueProperty, value); }
		}

		#endregion

		#region CurrentAngle

		public static readonly DependencyProperty CurrentAngleProperty = DependencyProperty.Register(
			"CurrentAngle",
			typeof(double),
			typeof(TIRFCalibrationControl),
			new UIPropertyMetadata(0.0, DependencyProperty_Changed));

		public double CurrentAngle
		{
			get { return (double)GetValue(CurrentAngleProperty); }
			set { SetValue(CurrentAngleProperty, value); }
		}

		#endregion

		#region CalibrationPoints

		/// <summary>
		/// Defaults to null; assigning a collection moves the CollectionChanged subscription to it
		/// and replays its existing points onto the chart.
		/// </summary>
		public static readonly DependencyProperty CalibrationPointsProperty = DependencyProperty.Register(
			"CalibrationPoints",
			typeof(ObservableCollection<Point>),
			typeof(TIRFCalibrationControl),
			new UIPropertyMetadata(DependencyProperty_Changed));

		public ObservableCollection<Point> CalibrationPoints
		{
			get { return (ObservableCollection<Point>)GetValue(CalibrationPointsProperty); }
			set { SetValue(CalibrationPointsProperty, value); }
		}

		#endregion

		#region IsCaliperVisible

		public static readonly DependencyProperty IsCaliperVisibleProperty = DependencyProperty.Register(
			"IsCaliperVisible",
			typeof(bool),
			typeof(TIRFCalibrationControl),
			new UIPropertyMetadata(false, DependencyProperty_Changed));

		public bool IsCaliperVisible
		{
			get { return (bool)GetValue(IsCaliperVisibleProperty); }
			set { SetValue(IsCaliperVisibleProperty, value); }
		}

		#endregion

		#region IsGradientVisible

		public static readonly DependencyProperty IsGradientVisibleProperty = DependencyProperty.Register(
			"IsGradientVisible",
			typeof(bool),
			typeof(TIRFCalibrationControl),
			new UIPropertyMetadata(false, DependencyProperty_Changed));

		public bool IsGradientVisible
		{
			get { return (bool)GetValue(IsGradientVisibleProperty); }
			set { SetValue(IsGradientVisibleProperty, value); }
		}

		#endregion

		#region ShowCurrentDrawingPosition

		/// <summary>
		/// Plain CLR property, not bindable, that forwards a value to the chart only when it
		/// differs from the stored one.
		/// </summary>
		private bool showCurrentDrawingPosition;

		public bool ShowCurrentDrawingPosition
		{
			get { return showCurrentDrawingPosition; }
			set
			{
				if (showCurrentDrawingPosition != value)
				{
					showCurrentDrawingPosition = value;
					chartControl.Chart.ShowCurrentDrawingPosition = showCurrentDrawingPosition;
				}
			}
		}

		#endregion

		#endregion

		#region Private Methods

		/// <summary>
		/// Runs for a Reset of the points collection. It replaces the chartable with empty X and Y
		/// series and drops the cached gradient so the next show recomputes it. It removes the
		/// caliper tool after unhooking its handler, so the discarded caliper no longer writes into
		/// CaliperLowValue or CaliperHighValue. IsCaliperVisible is left unchanged, so the caliper
		/// stays off until that flag or the data context changes again.
		/// </summary>
		internal void ClearCalibrationChart()
		{
			ReinitializeChartable();

			InvalidateGradientDataSeries();

			if (chartControl.Chart.MeasurementTool != null)
			{
				chartControl.Chart.MeasurementTool.PropertyChanged -= Caliper_PropertyChanged;
			}
			chartControl.Chart.MeasurementMode = ChartMeasurementMode.None;
			chartControl.Chart.MeasurementTool = null;

			chartControl.InvalidateVisual();
		}

		/// <summary>
		/// Shared change callback for every dependency property of this control; WPF calls it only
		/// when the new value differs from the old one.
		/// </summary>
		private static void DependencyProperty_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			TIRFCalibrationControl thisControl = d as TIRFCalibrationControl;

			if (thisControl != null)
			{
				if (e.Property.Name.Equals(CaliperHighValueProperty.Name))
				{
					thisControl.CaliperHighValueChanged();
				}
				else
				{
					if (e.Property.Name.Equals(CaliperLowValueProperty.Name))
					{
						thisControl.CaliperLowValueChanged();
					}
					else
					{
						if (e.Property.Name.Equals(CalibrationPointsProperty.Name))
						{
							thisControl.CalibrationPointsChanged(e.OldValue as ObservableCollection<Point>, e.NewValue as ObservableCollection<Point>);
						}
						else
						{
							if (e.Property.Name.Equals(IsCaliperVisibleProperty.Name))
							{
								thisControl.CaliperVisibleChanged();
							}
							else
							{
								if (e.Property.Name.Equals(IsGradientVisibleProperty.Name))
								{
									thisControl.GradientVisibleChanged();
								}
								else
								{
									if (e.Property.Name.Equals(CurrentAngleProperty.Name))
									{
										thisControl.CurrentAngleChanged();
									}
								}
							}
						}
					}
				}
			}
		}

		private static SingleColorDataSeries CreateXDataSeries()
		{
			SingleColorDataSeries result = new SingleColorDataSeries();
			result.Color = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 255, 255));
			result.SortingOrder = SortingOrder.Ascending;
			// AddOrUpdatePoint and RecalculateGradientDataSeries find this series and the Y series
			// by the keys X and Y(X), so the keys must match those lookups.
			result.Key = "X";
			result.Name = "X";
			result.DataType = typeof(double);
			return result;
		}

		private static SingleColorDataSeries CreateYDataSeries()
		{
			SingleColorDataSeries result = new SingleColorDataSeries();
			result.Color = new SolidColorBrush(System.Windows.Media.Color.FromRgb(20, 20, 255));
			result.SortingOrder = SortingOrder.Ascending;
			result.Key = "Y(X)";
			result.Name = Localizer.Instance.GetString("TIRFCalibrationWizard_Intensity", "Intensity");
			result.DataType = typeof(double);
			return result;
		}

		private static SingleColorDataSeries CreateGradientDataSeries()
		{
			SingleColorDataSeries result = new SingleColorDataSeries();
			result.Color = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 255, 0));
			result.SortingOrder = SortingOrder.Ascending;
			result.Key = "G";
			result.Name = Localizer.Instance.GetString("TIRFCalibrationWizard_Gradient", "Gradient");
			result.DataType = typeof(double);
			return result;
		}

		#region Caliper

		private void ShowCaliper()
		{
			if (chartControl.Chart.MeasurementTool != null)
			{
				chartControl.Chart.MeasurementTool.PropertyChanged -= Caliper_PropertyChanged;
			}
			chartControl.Chart.MeasurementMode = ChartMeasurementMode.CaliperX;
			// The caliper is built on the X axis, so its bounds are angles; it starts from the
			// current property values, and the handler is attached to the tool now on the chart.
			chartControl.Chart.MeasurementTool = new ChartCaliper(chartControl.Chart.XAxis, false, CaliperLowValue, CaliperHighValue);
			chartControl.InvalidateVisual();
			chartControl.Chart.MeasurementTool.PropertyChanged += Caliper_PropertyChanged;
		}

		private void HideCaliper()
		{
			if (chartControl.Chart.MeasurementTool != null)
			{
				chartControl.Chart.MeasurementTool.PropertyChanged -= Caliper_PropertyChanged;
				chartControl.Chart.MeasurementMode = ChartMeasurementMode.None;
				chartControl.Chart.MeasurementTool = null;
				chartControl.InvalidateVisual();
			}
		}

		#endregion

		#region Gradient
		
		/// <summary>
		/// Cached slope series, where null means it has to be computed. ShowGradient and
		/// ClearCalibrationChart drop it, so each show computes it from the current points.
		/// </summary>
		private SingleColorDataSeries gradientDataSeries;
		
		private void InvalidateGradientDataSeries()
		{
			gradientDataSeries = null;
		}

		private void ShowGradient()
		{
			if (chartable == null || chartable.DataSeriesCollection == null)
			{
				ReinitializeChartable();
			}
			// Removing before adding keeps the series from appearing twice when ShowGradient runs
			// while it is already shown.
			if (chartable.DataSeriesCollection.Contains(gradientDataSeries))
			{
				chartable.DataSeriesCollection.Remove(gradientDataSeries);
			}
			InvalidateGradientDataSeries();
            RecalculateGradientDataSeries();
            if (gradientDataSeries != null)
			{
				chartable.AddDataSeries(gradientDataSeries);
			}
			chartControl.Chart.DataSource = chartable;
			chartControl.ChartData = chartable;

			chartControl.InvalidateVisual();
		}

		private void HideGradient()
		{
			if (gradientDataSeries != null && chartable.DataSeriesCollection.Contains(gradientDataSeries))
			{
				chartable.DataSeriesCollection.Remove(gradientDataSeries);
				chartControl.Chart.DataSource = chartable;
				chartControl.ChartData = chartable;

				chartControl.InvalidateVisual();
			}
		}

		/// <summary>
		/// Builds one slope value per X. The first point uses the slope to its right neighbour, the
		/// last point the slope from its left neighbour, and every inner point the mean of both.
		/// With fewer than two points nothing is built, gradientDataSeries stays null, and
		/// ShowGradient adds no series.
		/// </summary>
		private void RecalculateGradientDataSeries()
		{
			DataSeries xSeries = chartable.GetDataSeriesCollection()["X"];
			DataSeries ySeries = chartable.GetDataSeriesCollection()["Y(X)"];
			List<object> xValues = xSeries.Values;
			List<object> yValues = ySeries.Values;

			if (xValues.Count > 1)
			{
				gradientDataSeries = CreateGradientDataSeries();

				// The slopes are shifted up by half the Y axis maximum, so a zero slope sits
				// mid-plot with room for negative slopes below. Example: X 0,1,2 with Y 10,14,20
				// gives slopes 4, then (4+6)/2 = 5, then 6; with an axis maximum of 100 the
				// plotted values are 54, 55 and 56.
				double offset = chartControl.Chart.YAxis.MaxValue * 0.5;
				double tempRightGradient = 0.0;
			    double tempLeftGradient = 0.0;
				double gradient = 0.0;

                for (var i = 0; i < xValues.Count; i++)
				{
                    gradient = 0.0;
					if (i == (xValues.Count - 1)) //last point, use left gradient
					{
						gradient = tempLeftGradient;
					}
					else
					{
						Point thisPoint = new Point((double)xValues[i], (double)yValues[i]);
						Point nextPoint = new Point((double)xValues[i + 1], (double)yValues[i + 1]);

						// At this point tempLeftGradient still holds the previous segment's slope,
						// which is the left slope of point i.
						tempRightGradient = (nextPoint.Y - thisPoint.Y) / (nextPoint.X - thisPoint.X);
						if (i == 0) //first point, use right gradient
						{
							gradient = tempRightGradient;
						}
						else
						{
							gradient = (tempLeftGradient + tempRightGradient) * 0.5;
						}
						// Carried over as the left slope of the next point.
						tempLeftGradient = tempRightGradient;
					}
					gradientDataSeries.Values.Add(offset + gradient);
				}
			}
		}
        
		#endregion

		#region Chart Measurements

		/// <summary>
		/// Inserts a point into the sorted X series, or updates it when its X is already present,
		/// and keeps Y(X) parallel to X by index. Example with X 1,3 and Y a,b: adding (2,c) sorts
		/// X to 1,2,3 and finds index 1; Y is shorter than X, so c is inserted there, giving a,c,b.
		/// Adding (3,d) finds index 2 with equal counts and overwrites b. Adding (5,e) gets index
		/// 3, equal to the Y count, and appends.
		/// </summary>
		private void AddOrUpdatePoint(Point point)
		{
			if (chartable == null || chartable.DataSeriesCollection == null)
			{
				ReinitializeChartable();
			}

			int xIndex;
			DataSeries xSeries = chartable.GetDataSeriesCollection()["X"];
			List<object> xValues = xSeries.Values;
			// X values are boxed doubles, so Contains and IndexOf match by value, and an exactly
			// repeated angle updates its Y instead of adding a point.
			if (xValues.Contains(point.X))
			{
				xIndex = xValues.IndexOf(point.X);
			}
			else
			{
				xValues.Add(point.X);
				xValues.Sort(new DataSeriesValueComparer());
				xIndex = xValues.IndexOf(point.X);
			}

			DataSeries ySeries = chartable.GetDataSeriesCollection()["Y(X)"];
			List<object> yValues = ySeries.Values;
			if (xIndex > -1)
			{
				if (xIndex < yValues.Count)
				{
					if (yValues.Count < xValues.Count)
					{
						yValues.Insert(xIndex, point.Y);
					}
					else
					{
						yValues[xIndex] = point.Y;
					}
				}
				else
				{
					yValues.Add(point.Y);
				}
			}

			chartControl.Chart.DataSource = chartable;
			chartControl.ChartData = chartable;

			chartControl.InvalidateVisual();
		}

		#endregion

		#endregion

		#region Event Handling

		/// <summary>
		/// Unhooks the collection and caliper handlers so those objects no longer reference this
		/// control through their events; the caliper tool itself stays on the chart.
		/// </summary>
		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			if (CalibrationPoints != null)
			{
				CalibrationPoints.CollectionChanged -= CalibrationPoints_CollectionChanged;
			}

			if (chartControl.Chart.MeasurementTool != null)
			{
				chartControl.Chart.MeasurementTool.PropertyChanged -= Caliper_PropertyChanged;
			}
		}

		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Visibility is re-applied only when the new data context is a TIRFOffsetCalibration;
			// any other context leaves the caliper and the gradient as they were.
			TIRFOffsetCalibration calibration = DataContext as TIRFOffsetCalibration;
			if (calibration != null)
			{
				UpdateCaliperVisibility();
				UpdateGradientVisibility();
			}
		}
		
		#region Caliper
		
		/// <summary>
		/// Copies caliper drags into the dependency properties, whose callbacks write the same
		/// value back to the caliper. The round trip ends there because an unchanged dependency
		/// property value raises no further callback.
		/// </summary>
		private void Caliper_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			ChartCaliper caliper = sender as ChartCaliper;
			if (caliper != null)
			{
				if (e.PropertyName.Equals("HighValue"))
				{
					CaliperHighValue = caliper.HighValue;
				}
				else
				{
					if (e.PropertyName.Equals("LowValue"))
					{
						CaliperLowValue = caliper.LowValue;
					}
				}
			}
		}
		
		#endregion

		#region Properties changed handling

		private void GradientVisibleChanged()
		{
			UpdateGradientVisibility();
		}

		private void CaliperHighValueChanged()
		{
			if (chartControl.Chart.MeasurementTool != null)
			{
				ChartCaliper caliper = chartControl.Chart.MeasurementTool as ChartCaliper;
				if (caliper != null)
				{
					caliper.HighValue = CaliperHighValue;
					chartControl.InvalidateVisual();
				}
			}
		}

		private void CaliperLowValueChanged()
		{
			if (chartControl.Chart.MeasurementTool != null)
			{
				ChartCaliper caliper = chartControl.Chart.MeasurementTool as ChartCaliper;
				if (caliper != null)
				{
					caliper.LowValue = CaliperLowValue;
					chartControl.InvalidateVisual();
				}
			}
		}

		/// <summary>
		/// The position is always stored, but a redraw is requested only while the chart shows it.
		/// </summary>
		private void CurrentAngleChanged()
		{
			chartControl.Chart.CurrentDrawingPosition = CurrentAngle;
			if (chartControl.Chart.ShowCurrentDrawingPosition)
			{
				chartControl.InvalidateVisual();
			}
		}

		/// <summary>
		/// Moves the subscription from the old collection to the new one and replays the new
		/// collection's current points; points already on the chart from the old collection are not
		/// removed here.
		/// </summary>
		private void CalibrationPointsChanged(ObservableCollection<Point> oldPoints, ObservableCollection<Point> newPoints)
		{
			if (oldPoints != null)
			{
				oldPoints.CollectionChanged -= CalibrationPoints_CollectionChanged;
			}

			ObservableCollection<Point> points = CalibrationPoints;
			if (points != null)
			{
				// Unsubscribing first keeps the handler from being attached twice when the same
				// collection is assigned again.
				points.CollectionChanged -= CalibrationPoints_CollectionChanged;
				points.CollectionChanged += CalibrationPoints_CollectionChanged;

				foreach (Point point in points)
				{
					AddOrUpdatePoint(point);
				}
			}
		}

		private void CaliperVisibleChanged()
		{
			UpdateCaliperVisibility();
		}

		#endregion

		/// <summary>
		/// Only an Add of exactly one item and a Reset are handled; removals, replacements, moves
		/// and multi-item adds leave the chart unchanged. Dispatcher.Invoke runs the update on this
		/// control's thread at render priority and blocks the caller until it finishes, so the
		/// collection can be changed from another thread.
		/// </summary>
		private void CalibrationPoints_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					if (e.NewItems.Count == 1)
					{
						Dispatcher.Invoke(DispatcherPriority.Render, new Action(() => AddOrUpdatePoint((Point)e.NewItems[0])));
					}
					break;
				case NotifyCollectionChangedAction.Reset:
					Dispatcher.Invoke(DispatcherPriority.Render, new Action(() => ClearCalibrationChart()));
					break;
			}
		}

		/// <summary>
		/// Replaces the shared chartable with a new one that holds empty X and Y(X) series, leaving
		/// any gradient series behind with the old object. Any exception from setting the data
		/// source through the dispatcher is discarded, and the new chartable is kept either way.
		/// </summary>
		private void ReinitializeChartable()
		{
			chartable = new ChartableObject();
			SingleColorDataSeries xSeries = CreateXDataSeries();
			SingleColorDataSeries ySeries = CreateYDataSeries();

			chartable.AddDataSeries(xSeries);
			chartable.AddDataSeries(ySeries);

			try
			{
				Dispatcher.Invoke(() =>
				{
					chartControl.Chart.DataSource = chartable;
				});
			}
			catch (Exception) { }
		}

		private void UpdateCaliperVisibility()
		{
			if (IsCaliperVisible)
			{
				ShowCaliper();
			}
			else
			{
				HideCaliper();
			}
		}

		private void UpdateGradientVisibility()
		{
			if (IsGradientVisible)
			{
				ShowGradient();
			}
			else
			{
				HideGradient();
			}
		}

		#endregion

		#region Variables

		/// <summary>
		/// Stays null until the first point arrives, the gradient is shown or the chart is cleared;
		/// ReinitializeChartable replaces it whole rather than emptying it.
		/// </summary>
		private ChartableObject chartable;

		#endregion
	}
}
