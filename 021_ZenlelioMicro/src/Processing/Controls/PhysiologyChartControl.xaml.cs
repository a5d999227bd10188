/*
 * Keeps a chart object, made by a factory, in step with WPF dependency properties, a
 * chart-settings view model and mouse input. Setting a property goes through
 * DependencyProperty_Changed to a per-property handler that copies the value onto the chart or one
 * of its axes and raises "NeedsRefresh". Chart_PropertyChanged answers that event by marking the
 * chart dirty and invalidating the visual, so OnRender redraws. Axis and timeline PropertyChanged
 * events copy limits and positions back into the dependency properties, and each direction
 * compares values before writing, which ends the round trip. Mouse handlers forward presses and
 * moves to the chart for timeline drags, zoom rectangles and selection, while hover work is queued
 * at background priority after any earlier queued work is aborted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Security.Permissions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using Zenlelio.Micro.Data.Views;
using ChartsData = Zenlelio.Micro.Data;
using PhysiologyViewModels = Zenlelio.Micro.Processing.ViewModels;
namespace Zenlelio.Micro.Processing.Controls
{
	public partial class PhysiologyChartControl : Zenlelio.Micro.CoreControls.ExtendedUserControl
	{
		public PhysiologyChartControl()
		{
			// InitializeComponent must run first, because InitChart writes to chartImage and
			// timeLineSelectionControl, and both are created from the markup.
			InitializeComponent();
			InitChart();
			// A context menu lives in its own popup tree outside this control's name scope.
			// Sharing the scope lets names such as thisControl resolve from inside the menu, which
			// the menu's IsOpen binding by ElementName needs.
			NameScope.SetNameScope(PhysiologyChartContextMenu, NameScope.GetNameScope(this));
		}

		#region Public properties
		/// <summary>
		/// Typed as object. DataChanged uses the value only when it is a ChartableObject and
		/// ignores any other value.
		/// </summary>
		public static readonly DependencyProperty ChartDataProperty = DependencyProperty.Register("ChartData", typeof(object), typeof(PhysiologyChartControl), new UIPropertyMetadata(null,
			new PropertyChangedCallback(Data_Changed)));

		/// <summary>
		/// Every axis, caption, timeline and visibility property uses DependencyProperty_Changed,
		/// which picks a handler by property name.
		/// </summary>
		public static readonly DependencyProperty XAxisMaxValueProperty = DependencyProperty.Register("XAxisMaxValue", typeof(double), typeof(PhysiologyChartControl), new UIPropertyMetadata(0d,
			new PropertyChangedCallback(DependencyProperty_Changed)));

		public static readonly DependencyProperty XAxisMinValueProperty = DependencyProperty.Register("XAxisMinValue", typeof(double), typeof(PhysiologyChartControl), new UIPropertyMetadata(0d,
			new PropertyChangedCallback(DependencyProperty_Changed)));

		/// <summary>
		/// Both value axes start at 0 to 100, while the time axis starts at 0 to 0 until limits
		/// arrive.
		/// </summary>
		public static readonly DependencyProperty YAxisLeftMaxValueProperty = DependencyProperty.Register("YAxisLeftMaxValue", typeof(double), typeof(PhysiologyChartControl), new UIPropertyMetadata(100d,
			new PropertyChangedCallback(DependencyProperty_Changed)));

		public static readonly DependencyProperty YAxisRightMaxValueProperty = DependencyProperty.Register("YAxisRightMaxValue", typeof(double), typeof(PhysiologyChartControl), new UIPropertyMetadata(100d,
			new PropertyChangedCallback(DependencyProperty_Changed)));

		public static readonly DependencyProperty YAxisLeftMinValueProperty = DependencyProperty.Register("YAxisLeftMinValue", typeof(double), typeof(PhysiologyChartControl), new UIPropertyMetadata(0d,
			new PropertyChangedCallback(DependencyProperty_Changed)));

		public static readonly DependencyProperty YAxisRightMinValueProperty = DependencyProperty.Register("YAxisRightMinValue", typeof(double), typeof(PhysiologyChartControl), new UIPropertyMetadata(0d,
			new PropertyChangedCallback(DependencyProperty_Changed)));

		public static readonly DependencyProperty XAxisScalingTypeProperty = DependencyProperty.Register("XAxisScalingType", typeof(ChartsData.AxisScalingType), typeof(PhysiologyChartControl), new UIPropertyMetadata(
			ChartsData.AxisScalingType.Normal,
			new PropertyChangedCallback(DependencyProperty_Changed)));

		public static readonly DependencyProperty YAxisLeftScalingTypeProperty = DependencyProperty.Register("YAxisLeftScalingType", typeof(ChartsData.AxisScalingType), typeof(PhysiologyChartControl), new UIPropertyMetadata(
			ChartsData.AxisScalingType.Normal,
			new PropertyChangedCallback(DependencyProperty_Changed)));

		public static readonly DependencyProperty YAxisRightScalingTypeProperty = DependencyProperty.Register("YAxisRightScalingType", typeof(ChartsData.AxisScalingType), typeof(PhysiologyChartControl), new UIPropertyMetadata(
			ChartsData.AxisScalingType.Normal,
			new PropertyChangedCallback(DependencyProperty_Changed)));

		/// <summary>
		/// These defaults are what InitChart copies onto the axes at construction. Only the X
		/// caption falls back to "Time" there when it is empty.
		/// </summary>
		public static readonly DependencyProperty YAxisLeftCaptionProperty = DependencyProperty.Register("YAxisLeftCaption", typeof(string), typeof(PhysiologyChartControl), new UIPropertyMetadata("Intensity",
			new PropertyChangedCallback(DependencyProperty_Changed)));

		public static readonly DependencyProperty YAxisRightCaptionProperty = DependencyProperty.Register("YAxisRightCaption", typeof(string), typeof(PhysiologyChartControl), new UIPropertyMetadata("Temperature",
			new PropertyChangedCallback(DependencyProperty_Changed)));

		public static readonly DependencyProperty XAxisCaptionProperty = DependencyProperty.Register("XAxisCaption", typeof(string), typeof(PhysiologyChartControl), new UIPropertyMetadata("Time",
			new PropertyChangedCallback(DependencyProperty_Changed)));
		
		/// <summary>
		/// A new Viewer triggers ViewerChanged, which subscribes to the chart-settings view model
		/// of that viewer.
		/// </summary>
		public static readonly DependencyProperty ViewerProperty = DependencyProperty.Register("Viewer", typeof(object), typeof(PhysiologyChartControl), new UIPropertyMetadata(null, new PropertyChangedCallback(Viewer_Changed)));
        		
		public static readonly DependencyProperty XAxisAutoFixTickSettingsProperty = DependencyProperty.Register("XAxisAutoFixTickSettings", typeof(bool), typeof(PhysiologyChartControl), new UIPropertyMetadata(true, new PropertyChangedCallback(DependencyProperty_Changed)));

		/// <summary>
		/// The context menu's IsOpen is bound to this property, so OnMouseRightButtonDown opens the
		/// menu by setting it true. The shared callback has no case for this name.
		/// </summary>
		public static readonly DependencyProperty IsContextMenuOpenProperty = DependencyProperty.Register("IsContextMenuOpen", typeof(bool), typeof(PhysiologyChartControl), new UIPropertyMetadata(false, new PropertyChangedCallback(DependencyProperty_Changed)));

		public static readonly DependencyProperty IsTimeLineEnabledProperty = DependencyProperty.Register("IsTimeLineEnabled", typeof(bool), typeof(PhysiologyChartControl), new UIPropertyMetadata(false, new PropertyChangedCallback(DependencyProperty_Changed)));

		public static readonly DependencyProperty IsTimeLineMovingProperty = DependencyProperty.Register("IsTimeLineMoving", typeof(bool), typeof(PhysiologyChartControl), new UIPropertyMetadata(false, new PropertyChangedCallback(DependencyProperty_Changed)));

		public static readonly DependencyProperty TimeLinePositionProperty = DependencyProperty.Register("TimeLinePosition", typeof(double), typeof(PhysiologyChartControl), new UIPropertyMetadata(0.0, new PropertyChangedCallback(DependencyProperty_Changed)));

		public static readonly DependencyProperty SelectedTimeRangeSizeProperty = DependencyProperty.Register("SelectedTimeRangeSize", typeof(double), typeof(PhysiologyChartControl), new UIPropertyMetadata(0.0, new PropertyChangedCallback(DependencyProperty_Changed)));

        public static readonly DependencyProperty YAxisLeftVisibleProperty = DependencyProperty.Register("YAxisLeftVisible", typeof(bool), typeof(PhysiologyChartControl), new UIPropertyMetadata(true, new PropertyChangedCallback(DependencyProperty_Changed)));

		public static readonly DependencyProperty YAxisRightVisibleProperty = DependencyProperty.Register("YAxisRightVisible", typeof(bool), typeof(PhysiologyChartControl), new UIPropertyMetadata(true, new PropertyChangedCallback(DependencyProperty_Changed)));

		/// <summary>
		/// The switch copies this value straight onto the chart and raises no refresh.
		/// </summary>
		public static readonly DependencyProperty TimeLineAffectsRenderProperty = DependencyProperty.Register("TimeLineAffectsRender", typeof(bool), typeof(PhysiologyChartControl), new UIPropertyMetadata(true, new PropertyChangedCallback(DependencyProperty_Changed)));

		/// <summary>
		/// The wrapper runs only for assignments from code. Bindings and SetValue bypass it, so the
		/// extra "NeedsRefresh" below is raised only then, while Data_Changed handles the data
		/// either way.
		/// </summary>
		public object ChartData
		{
			get { return GetValue(ChartDataProperty); }
			set
			{
				SetValue(ChartDataProperty, value);
				Chart.OnPropertyChanged("NeedsRefresh");
			}
		}
        		
		public object Viewer
		{
			get { return GetValue(ViewerProperty); }
			set
			{
				SetValue(ViewerProperty, value);				
			}
		}
		
		/// <summary>
		/// XAxisMaxValue
		/// </summary>
		public double XAxisMaxValue
		{
			get { return (double)GetValue(XAxisMaxValueProperty); }
			set { SetValue(XAxisMaxValueProperty, value); }
		}
		
		/// <summary>
		/// XAxisMinValue
		/// </summary>
		public double XAxisMinValue
		{
			get { return (double)GetValue(XAxisMinValueProperty); }
			set { SetValue(XAxisMinValueProperty, value); }
		}
		
		/// <summary>
		/// YAxisLeftMaxValue
		/// </summary>
		public double YAxisLeftMaxValue
		{
			get { return (double)GetValue(YAxisLeftMaxValueProperty); }
			set { SetValue(YAxisLeftMaxValueProperty, value); }
		}
				
		/// <summary>
		/// YAxisLeftMinValue
		/// </summary>
		public double YAxisLeftMinValue
		{
			get { return (double)GetValue(YAxisLeftMinValueProperty); }
			set { SetValue(YAxisLeftMinValueProperty, value); }
		}
		
		/// <summary>
		/// YAxisRightMaxValue
		/// </summary>
		public double YAxisRightMaxValue
		{
			get { return (double)GetValue(YAxisRightMaxValueProperty); }
			set { SetValue(YAxisRightMaxValueProperty, value); }
		}
				
		/// <summary>
		/// YAxisRightMinValue
		/// </summary>
		public double YAxisRightMinValue
		{
			get { return (double)GetValue(YAxisRightMinValueProperty); }
			set { SetValue(YAxisRightMinValueProperty, value); }
		}
		
		/// <summary>
		/// XAxisScalingType
		/// </summary>
		public ChartsData.AxisScalingType XAxisScalingType
		{
			get { return (ChartsData.AxisScalingType)GetValue(XAxisScalingTypeProperty); }
			set { SetValue(XAxisScalingTypeProperty, value); }
		}
		
		/// <summary>
		/// YAxisLeftScalingType
		/// </summary>
		public ChartsData.AxisScalingType YAxisLeftScalingType
		{
			get { return (ChartsData.AxisScalingType)GetValue(YAxisLeftScalingTypeProperty); }
			set { SetValue(YAxisLeftScalingTypeProperty, value); }
		}
				
		/// <summary>
		/// YAxisRightScalingType
		/// </summary>
		public ChartsData.AxisScalingType YAxisRightScalingType
		{
			get { return (ChartsData.AxisScalingType)GetValue(YAxisRightScalingTypeProperty); }
			set { SetValue(YAxisRightScalingTypeProperty, value); }
		}
		
		/// <summary>
		/// YAxisLeftCaption
		/// </summary>
		public string YAxisLeftCaption
		{
			get { return (string)GetValue(YAxisLeftCaptionProperty); }
			set { SetValue(YAxisLeftCaptionProperty, value); }
		}
		
		/// <summary>
		/// YAxisRightCaption
		/// </summary>
		public string YAxisRightCaption
		{
			get { return (string)GetValue(YAxisRightCaptionProperty); }
			set { SetValue(YAxisRightCaptionProperty, value); }
		}
				
		/// <summary>
		/// XAxisCaption
		/// </summary>
		public string XAxisCaption
		{
			get { return (string)GetValue(XAxisCaptionProperty); }
			set { SetValue(XAxisCaptionProperty, value); }
		}
		
		/// <summary>
		/// XAxisAutoFixTickSettings
		/// </summary>
		public bool XAxisAutoFixTickSettings
        {
            get { return (bool)GetValue(XAxisAutoFixTickSettingsProperty); }
            set { SetValue(XAxisAutoFixTickSettingsProperty, value); }
        }

		/// <summary>
		/// IsContextMenuOpen
		/// </summary>
		public bool IsContextMenuOpen
		{
			get { return (bool)GetValue(IsContextMenuOpenProperty); }
			set { SetValue(IsContextMenuOpenProperty, value); }
		}

		/// <summary>
		/// IsTimeLineMoving
		/// </summary>
		public bool IsTimeLineMoving
		{
			get { return (bool)GetValue(IsTimeLineMovingProperty); }
			set { SetValue(IsTimeLineMovingProperty, value); }
		}

		/// <summary>
		/// IsTimeLineEnabled
		/// </summary>
		public bool IsTimeLineEnabled
		{
			get { return (bool)GetValue(IsTimeLineEnabledProperty); }
			set { SetValue(IsTimeLineEnabledProperty, value); }
		}

		/// <summary>
		/// TimeLinePosition
		/// </summary>
		public double TimeLinePosition
		{
			get { return (double)GetValue(TimeLinePositionProperty); }
			set { SetValue(TimeLinePositionProperty, value); }
		}
		
		/// <summary>
		/// SelectedTimeRangeSize
		/// </summary>
		public double SelectedTimeRangeSize
		{
			get { return (double)GetValue(SelectedTimeRangeSizeProperty); }
			set { SetValue(SelectedTimeRangeSizeProperty, value); }
		}

		/// <summary>
		/// TimeLineAffectsRender
		/// </summary>
		public bool TimeLineAffectsRender
		{
			get { return (bool)GetValue(TimeLineAffectsRenderProperty); }
			set { SetValue(TimeLineAffectsRenderProperty, value); }
		}

        /// <summary>
        /// YAxisLeftVisible
        /// </summary>
        public bool YAxisLeftVisible
        {
            get { return (bool)GetValue(YAxisLeftVisibleProperty); }
            set { SetValue(YAxisLeftVisibleProperty, value); }
        }

		/// <summary>
		/// YAxisRightVisible
		/// </summary>
		public bool YAxisRightVisible
		{
			get { return (bool)GetValue(YAxisRightVisibleProperty); }
			set { SetValue(YAxisRightVisibleProperty, value); }
		}

		/// <summary>
		/// Assigned once in InitChart. Most handlers below use it without a null check, so they
		/// rely on the factory having returned a PhysiologyChart.
		/// </summary>
		public ChartsData.PhysiologyChart Chart { get; set; }

		public ChartsData.Views.ChartViewModel ChartView { get; set; }
		#endregion Public properties

		#region Overridden methods
      		
		/// <summary>
		/// While a chart exists, it draws itself into the drawing context in place of the base
		/// rendering. That happens after Chart_PropertyChanged has invalidated the visual.
		/// </summary>
		protected override void OnRender(DrawingContext drawingContext)
		{
			if (Chart != null)
			{				
				Chart.Render(drawingContext);
			}
			else
			{
				base.OnRender(drawingContext);
			}
		}

		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
			// Keeps the chart's layout rectangle at the control's full new size, anchored at the
			// origin. The raised "NeedsRefresh" reaches Chart_PropertyChanged, which marks the
			// chart dirty and redraws.
			Chart.BoundingRect = new Rect(0, 0, sizeInfo.NewSize.Width, sizeInfo.NewSize.Height);
			Chart.OnPropertyChanged("NeedsRefresh");
			base.OnRenderSizeChanged(sizeInfo);
		}
		
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			// A Foreground change is the cue to re-read the axis brushes from application
			// resources for all three axes. FindResource throws when a key is missing, and "as
			// Brush" yields null when a resource is not a brush.
			if (e.Property.Name.Equals("Foreground"))
			{
				if (Chart.XAxis != null)
				{
					Chart.XAxis.AxisCaptionTypefaceFont.Color = System.Windows.Application.Current.FindResource("Chart_ScaleText") as Brush;
					Chart.XAxis.AxisLabelsTypefaceFont.Color = System.Windows.Application.Current.FindResource("Chart_ScaleText") as Brush;
					Chart.XAxis.AxisMajorGridColor = System.Windows.Application.Current.FindResource("Chart_GridLine2") as Brush;
					Chart.XAxis.LineColor = System.Windows.Application.Current.FindResource("Chart_ScaleStroke1") as Brush;
				}

				if (Chart.YAxisLeft != null)
				{
					Chart.YAxisLeft.AxisCaptionTypefaceFont.Color = System.Windows.Application.Current.FindResource("Chart_ScaleText") as Brush;
					Chart.YAxisLeft.AxisLabelsTypefaceFont.Color = System.Windows.Application.Current.FindResource("Chart_ScaleText") as Brush;
					Chart.YAxisLeft.AxisMajorGridColor = System.Windows.Application.Current.FindResource("Chart_GridLine2") as Brush;
					Chart.YAxisLeft.LineColor = System.Windows.Application.Current.FindResource("Chart_ScaleStroke1") as Brush;
				}

				if (Chart.YAxisRight != null)
				{
					Chart.YAxisRight.AxisCaptionTypefaceFont.Color = System.Windows.Application.Current.FindResource("Chart_ScaleText") as Brush;
					Chart.YAxisRight.AxisLabelsTypefaceFont.Color = System.Windows.Application.Current.FindResource("Chart_ScaleText") as Brush;
					Chart.YAxisRight.AxisMajorGridColor = System.Windows.Application.Current.FindResource("Chart_GridLine2") as Brush;
					Chart.YAxisRight.LineColor = System.Windows.Application.Current.FindResource("Chart_ScaleStroke1") as Brush;
				}
			}
		}

		/// <summary>
		/// Opens the context menu only outside zoom mode and only inside the plotting area. The
		/// event is marked handled in every case.
		/// </summary>
		protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
		{
			Point clickedPoint = e.GetPosition(this);
			Rect plottingRect = Chart.PlottingAreaBoundingRect;
			// Inflate grows the rectangle by one unit on each side, so a plotting area spanning x
			// 50 to 450 accepts clicks from 49 to 451.
			plottingRect.Inflate(1.0, 1.0);

			if (!Chart.IsInZoomMode && plottingRect.Contains(clickedPoint))
			{
				IsContextMenuOpen = true;
			}

			e.Handled = true;
		}

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);
			Point clickedPoint = e.GetPosition(this);
			// Starting refPoint at the press point makes the first timeline move step zero. Each
			// later move measures from the previous mouse position.
			this.refPoint = clickedPoint;
			Key pressedKey = Key.None;

			// When both Ctrl keys are down, the right one wins because it is tested last. The
			// chosen key goes to ProcessLeftButtonDown below.
			if (Keyboard.IsKeyDown(Key.LeftCtrl))
			{
				pressedKey = Key.LeftCtrl;
			}
			if ((Keyboard.IsKeyDown(Key.RightCtrl)))
			{
				pressedKey = Key.RightCtrl;
			}
			// The chart decides here whether the press grabbed the timeline. If it did, the
			// selection and zoom steps below are skipped for this press.
			Chart.ProcessPhysiologyLeftButtonDown(clickedPoint);
			if (Chart.IsTimelineMoving)
			{
				Chart.ProcessTimelineMove(clickedPoint, this.refPoint);
				this.refPoint = clickedPoint;
				Chart.OnPropertyChanged("RefreshTimeLineSelection");
				return;
			}
			if (Chart.OperationMode == ChartsData.ChartOperationModes.None)
			{
				// Invoke does not return until this selection step has run, so it finishes before
				// the zoom rectangle below is begun.
				Dispatcher.Invoke(
					(ThreadStart)(() =>
					{
						ChartsData.ChartSensitiveArea beforeArea = Chart.SelectedSensitiveArea;
						ChartsData.ChartSensitiveArea newArea = Chart.ProcessLeftButtonDown(clickedPoint, pressedKey);
						// Picking any area other than a plotted item or nothing flags the timeline
						// as changed.
						if (newArea != ChartsData.ChartSensitiveArea.SeriesArea && newArea != ChartsData.ChartSensitiveArea.None && Chart.TimelinePhysiology != null)
						{
							Chart.TimelinePhysiology.IsChanged = true;
						}
						// Redraws only when the press moved the selection to another area, which
						// avoids a repaint for repeated clicks on the same area.
						if (beforeArea != newArea)
						{
							InvalidateVisual();
						}
					}), System.Windows.Threading.DispatcherPriority.Background);
			}

			// Check if the click was performed inside the plotting area
			Rect plottingRect = Chart.PlottingAreaBoundingRect;
			// The flag is cleared on every press and set only when the press lands inside the
			// enlarged plotting area. OnMouseMove and OnMouseLeftButtonUp read it.
			doZoomRectangle = false;
			plottingRect.Inflate(1.0d, 1.0d);
			if (plottingRect.Contains(clickedPoint))
			{
				Chart.BeginPhysiologyZoomRectangle(clickedPoint);
				// beginZoomPoint stays fixed as the anchor for the whole drag, while refPoint
				// follows the mouse.
				this.beginZoomPoint = clickedPoint;
				doZoomRectangle = true;

				InvalidateVisual();
			}
		}

		/// <summary>
		/// Process mouse move event
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);

			bool cursorAlredyChanged = false;
			Point mousePoint = e.GetPosition(this);
			Rect clickPointInPlottingRect = Chart.PlottingAreaBoundingRect;
			// The cursor falls back to null on every move. Points outside both the unenlarged
			// plotting area and the X axis area return here with that cursor.
			Cursor = null;
			if (!clickPointInPlottingRect.Contains(mousePoint)
				&& !Chart.XAxis.BoundingRect.Contains(mousePoint))
			{
				return;
			}

			clickPointInPlottingRect.Inflate(1.0d, 1.0d);

			// chart cursor
			if (clickPointInPlottingRect.Contains(mousePoint) ||
				Chart.XAxis.BoundingRect.Contains(mousePoint))
			{
				// chart cursor
				if (Chart != null)
				{
					bool hitMarker = false;
					// Timeline drag: the chart moves the line by the step from refPoint to this
					// point, then refPoint advances. For moves at x 100, 104 and 110 after a press
					// at 100, the steps are 0 (at press), 4 and 6.
					if (e.LeftButton == MouseButtonState.Pressed
						&& Chart.IsTimelineMoving
						&& !e.Handled)
					{
						cursorAlredyChanged = true;
						Cursor = Cursors.SizeWE;
						Chart.ProcessTimelineMove(mousePoint, this.refPoint);
						this.refPoint = mousePoint;
						Chart.OnPropertyChanged("RefreshTimeLineSelection");
						e.Handled = true;

						return;
					}
					// While the pointer is over any marker, this handler leaves the cursor at
					// null. Otherwise the timeline handle gets a west-east arrow and the rest of
					// the area gets a cross.
					if (Chart.MarkersCollection != null && Chart.MarkersCollection.Count > 0)
					{
						for (int markerIndex = 0;
							markerIndex < Chart.MarkersCollection.Count;
							markerIndex++)
						{
							if (Chart.MarkersCollection[markerIndex].HitTest(mousePoint))
							{
								hitMarker = true;
								break;
							}
						}
						if (!hitMarker)
						{
							if (Chart.TimelinePhysiology != null && Chart.TimelinePhysiology.HitTest(mousePoint))
							{
								cursorAlredyChanged = true;
								Cursor = Cursors.SizeWE;
							}
							if (!cursorAlredyChanged)
							{
                                   Cursor = Cursors.Cross;
                               }
						}
					}
					else if (Chart.TimelinePhysiology != null)
					{
						if (Chart.TimelinePhysiology.HitTest(mousePoint))
						{
							cursorAlredyChanged = true;
							Cursor = Cursors.SizeWE;
						}
						else
						{
                              Cursor = Cursors.Cross;
                          }
					}
					else
					{
                          Cursor = Cursors.Cross;
                      }
				}

				// Zoom drag: the rectangle always spans from the fixed anchor to the current
				// point. The isContextMenuOpen field, set by the menu's Opened and Closed events,
				// stops the drag while the menu is showing.
				if (e.LeftButton == MouseButtonState.Pressed
					&& doZoomRectangle
					&& !isContextMenuOpen)
				{
					Chart.ProcessPhysiologyMouseMoveWhileZoomRectangle(beginZoomPoint, mousePoint);
					refPoint = mousePoint;
					Chart.OnPropertyChanged("RefreshTimeLineSelection");
				}
				// Hover processing is queued only when no timeline cursor was set and no zoom drag
				// is active, so drags are not slowed by background hit tests.
				if (!cursorAlredyChanged
					&& !doZoomRectangle)
				{
					ProcessMouseMoveAsync(mousePoint);
				}
			}
		}

		/// <summary>
		/// Handles the mouse-leave event
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseLeave(MouseEventArgs e)
		{
			base.OnMouseLeave(e);
			Point mousePoint = e.GetPosition(this);
			// The chart gets the same button-up handling it gets on release. BeginInvoke returns
			// before the queued call runs, so the call reads doZoomRectangle after the reset
			// below.
			PorcessMouseLeaveAsync(mousePoint);
			doZoomRectangle = false;
		}

		/// <summary>
		/// Handles the mouse left button release event.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonUp(e);
			Point clickedPoint = e.GetPosition(this);

			// The flag tells the chart whether this release ends a zoom drag that began inside the
			// plotting area.
			Chart.ProcessPhysiologyLeftButtonUp(clickedPoint, doZoomRectangle);
			if (!Chart.IsTimelineMoving)
			{
				// chart cursor
				Rect plotRectangle = Chart.PlottingAreaBoundingRect;
				// Outside the plotting area the cursor clears to null. A point on the one-unit
				// border, or anywhere inside, gets the cross, because the second test uses the
				// enlarged rectangle.
				if (!plotRectangle.Contains(clickedPoint))
				{
					Cursor = null;
				}
				plotRectangle.Inflate(1.0d, 1.0d);
				if (plotRectangle.Contains(clickedPoint))
				{
                    Cursor = Cursors.Cross;
                }
			}
			// End zoom rectangle
			if (doZoomRectangle)
			{
				// Clearing the flag and redrawing removes the rubber band, and later moves no
				// longer extend it.
				doZoomRectangle = false;
				InvalidateVisual();
			}
		}

		protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
		{
			base.OnMouseRightButtonUp(e);
			Point mousePoint = e.GetPosition(this);
			// The chart handles the release, and the control redraws every time. Marking the event
			// handled stops it from routing further.
			Chart.ProcessPhysiologyRightButtonUp(mousePoint);
			e.Handled = true;
			InvalidateVisual();
		}
		#endregion Overridden methods

		#region Delegates

		private static void Viewer_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// Callbacks for this property always come from a PhysiologyChartControl, because it is
			// registered for that type.
			var ctrl = d as PhysiologyChartControl;
			var oldViewModel = e.OldValue as PhysiologyViewModels.MeasurementChartViewModel;
			if (oldViewModel != null && oldViewModel.ChartSettingsViewModel != null)
			{
				oldViewModel.ChartSettingsViewModel.PropertyChanged -= ctrl.ChartSettingsViewModel_PropertyChanged;
			}
			ctrl.ViewerChanged();
		}
		
		private static void DependencyProperty_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// The cast is direct, because every property routed here is registered on this
			// control.
			var instance = (PhysiologyChartControl)d;

			switch (e.Property.Name)
			{
				case "XAxisMaxValue":
					instance.XAxisMaxValueChanged();
					break;
				case "XAxisMinValue":
					instance.XAxisMinValueChanged();
					break;
				case "YAxisLeftMaxValue":
					instance.YAxisLeftMaxValueChanged();
					break;
				case "YAxisLeftMinValue":
					instance.YAxisLeftMinValueChanged();
					break;
				case "YAxisLeftCaption":
					instance.YAxisLeftCaptionChanged();
					break;
				case "YAxisRightMaxValue":
					instance.YAxisRightMaxValueChanged();
					break;
				case "YAxisRightMinValue":
					instance.YAxisRightMinValueChanged();
					break;
				case "YAxisRightCaption":
					instance.YAxisRightCaptionChanged();
					break;
				case "XAxisCaption":
					instance.XAxisCaptionChanged();
					break;
				case "XAxisScalingType":
					instance.XAxisScalingTypeChanged();
					break;
				case "YAxisLeftScalingType":
					instance.YAxisLeftScalingTypeChanged();
					break;
				case "YAxisRightScalingType":
					instance.YAxisRightScalingTypeChanged();
					break;
				case "XAxisAutoFixTickSettings":
					instance.XAxisAutoFixTickSettingsChanged();
					break;
				case "IsTimeLineEnabled":
					instance.OnTimeLineEnabled();
					break;
				case "IsTimeLineMoving":
					instance.OnTimeLineMoving();
					break;
				case "TimeLinePosition":
					instance.OnTimeLinePositionChanged();
					break;
				case "SelectedTimeRangeSize":
					instance.OnSelectedTimeRangeChanged();
					break;
				case "YAxisLeftVisible":
					instance.OnYAxisLeftVisibleChanged();
					break;
				case "YAxisRightVisible":
					instance.OnYAxisRightVisibleChanged();
					break;
				case "TimeLineAffectsRender":
					// The only case without its own method. It copies the value straight onto the
					// chart.
					instance.Chart.TimeLineAffectsRender = instance.TimeLineAffectsRender;
					break;
				default:
					break;
			}
		}

		private static void Data_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// Data_Changed runs for every way ChartData is set, including bindings that skip the
			// CLR setter.
			var instance = (PhysiologyChartControl)d;
			instance.DataChanged();
		}

		#endregion Delegates

		#region Headers

		private void ViewerChanged()
		{
			if (this.Viewer != null)
			{
				// Nothing happens unless the viewer is a MeasurementChartViewModel that has chart
				// settings.
				var viewModel = this.Viewer as PhysiologyViewModels.MeasurementChartViewModel;
                if (viewModel != null && viewModel.ChartSettingsViewModel != null)
                {
                    // Removing the handler before adding it means assigning the same viewer again
                    // does not subscribe twice.
                    viewModel.ChartSettingsViewModel.PropertyChanged -= this.ChartSettingsViewModel_PropertyChanged;
                    viewModel.ChartSettingsViewModel.PropertyChanged += this.ChartSettingsViewModel_PropertyChanged;
                }
            }
		}

		private void DataChanged()
		{
			// Null or any non-chartable value leaves the chart's previous DataSource in place.
			var dt = this.ChartData as ChartsData.ChartableObject;
            if (dt != null)
                this.Chart.DataSource = dt;
		}

		/// <summary>
		/// Maps settings changes either onto this control's dependency properties, which reach the
		/// chart through DependencyProperty_Changed, or straight onto the chart and its axes.
		/// </summary>
		void ChartSettingsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			var chartSettingViewModel = sender as PhysiologyViewModels.ChartSettingsViewModel;
			switch (e.PropertyName)
			{
				case "XAxisMinValue":
					this.XAxisMinValue = chartSettingViewModel.XAxisMinValue;
					break;
				case "XAxisMaxValue":
					this.XAxisMaxValue = chartSettingViewModel.XAxisMaxValue;
					break;
				case "YAxisLeftMinValue":
					this.YAxisLeftMinValue = chartSettingViewModel.YAxisLeftMinValue;
					break;
				case "YAxisLeftMaxValue":
					this.YAxisLeftMaxValue = chartSettingViewModel.YAxisLeftMaxValue;
					break;
				case "YAxisRightMinValue":
					this.YAxisRightMinValue = chartSettingViewModel.YAxisRightMinValue;
					break;
				case "YAxisRightMaxValue":
					this.YAxisRightMaxValue = chartSettingViewModel.YAxisRightMaxValue;
					break;
				case "TickSettingType":
					// Auto tick settings turn automatic ticks on for the X axis, and any other
					// setting turns them off.
					this.XAxisAutoFixTickSettings = chartSettingViewModel.TickSettingType == ChartsData.TickSettingType.Auto;
					break;
				case "TickSettingMajor":
					{
						// The axis is chosen by SelectedChartArea, where the X axis and its
						// caption both mean the X axis. For any other selected area the value is
						// dropped.
						if (chartSettingViewModel.SelectedChartArea == ChartsData.ChartSensitiveArea.XAxisBottomArea)
						{
							this.Chart.XAxis.MajorTick = chartSettingViewModel.TickSettingMajor;
						}
						else if (chartSettingViewModel.SelectedChartArea == ChartsData.ChartSensitiveArea.YAxisLeftArea)
						{
							this.Chart.YAxisLeft.MajorTick = chartSettingViewModel.TickSettingMajor;
						}
						else if (chartSettingViewModel.SelectedChartArea == ChartsData.ChartSensitiveArea.YAxisRightArea)
						{
							this.Chart.YAxisRight.MajorTick = chartSettingViewModel.TickSettingMajor;
						}
					}
					break;

				case "TickSettingMinimum":
					{
						// Same axis choice as for the major tick. It sets the minor tick without
						// the cast to double.
						if (chartSettingViewModel.SelectedChartArea == ChartsData.ChartSensitiveArea.XAxisBottomArea)
						{
							this.Chart.XAxis.MinorTick = chartSettingViewModel.TickSettingMinimum;
						}
						else if (chartSettingViewModel.SelectedChartArea == ChartsData.ChartSensitiveArea.YAxisLeftArea)
						{
							this.Chart.YAxisLeft.MinorTick = chartSettingViewModel.TickSettingMinimum;
						}
						else if (chartSettingViewModel.SelectedChartArea == ChartsData.ChartSensitiveArea.YAxisRightArea)
						{
							this.Chart.YAxisRight.MinorTick = chartSettingViewModel.TickSettingMinimum;
						}
					}
					break;
				case "XAxisUnitType":
					// Only the Auto unit type turns on automatic unit formatting for the X axis.
					this.Chart.XAxis.AxisAutoFixUnitFormat = chartSettingViewModel.XAxisUnitType == ChartsData.AxisUnitType.Auto;
					break;
				case "MarkersValues":
					this.Chart.MarkersActualValues = chartSettingViewModel.MarkersValues;
					break;
				case "SelectedRoisId":
					this.Chart.SyncSelectedRoisWithCharts(chartSettingViewModel.SelectedRoisId);
					break;
				case "TimeLinePosition":
					{
						// Writing only a differing value keeps the loop short. The timeline raises
						// "Value", TimelinePhysiology_PropertyChanged copies it into
						// TimeLinePosition, and OnTimeLinePositionChanged then finds them equal
						// and stops.
						if (this.Chart.TimelinePhysiology != null && this.Chart.TimelinePhysiology.Value != chartSettingViewModel.TimeLinePosition)
						{
							this.Chart.TimelinePhysiology.Value = chartSettingViewModel.TimeLinePosition;
							this.Chart.OnPropertyChanged("NeedsRefresh");
						}
					}
					break;
				case "TimeLinePositionMaxium":
					{
						// Each timeline setting is dropped while no timeline exists, that is,
						// while IsTimeLineEnabled is false.
						if (this.Chart.TimelinePhysiology != null)
						{
							this.Chart.TimelinePhysiology.MaxValue = chartSettingViewModel.TimeLinePositionMaxium;
						}
					}
					break;
				case "HasSelectionRangeConsistentOpacity":
					{
						if (this.Chart.TimelinePhysiology != null)
						{
							this.Chart.TimelinePhysiology.HasSelectionRangeConsistentOpacity = chartSettingViewModel.HasSelectionRangeConsistentOpacity;
						}
					}
					break;
				case "SelectedTimeRangeSize":
					{
						// Same loop guard as for the position, applied to the range size through
						// SelectedTimeRangeSize and OnSelectedTimeRangeChanged.
						if (this.Chart.TimelinePhysiology != null && this.Chart.TimelinePhysiology.Range != chartSettingViewModel.SelectedTimeRangeSize)
						{
							this.Chart.TimelinePhysiology.Range = chartSettingViewModel.SelectedTimeRangeSize;
							this.Chart.OnPropertyChanged("NeedsRefresh");
						}
					}
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Initializes the chart with the default values
		/// </summary>
		private void InitChart()
		{
			// The "as" cast leaves Chart null when the factory returns a different type. In that
			// case the whole setup below is skipped.
			this.Chart = ChartsData.ChartFactory.CreateChart(ChartsData.ChartType.PhysiologyLine) as ChartsData.PhysiologyChart;
			if (this.Chart == null)
			{
				return;
			}

			// The chart renders into a bitmap that chartImage shows. Chart_PropertyChanged swaps
			// the image source whenever the chart reports a new ImageSource.
			this.Chart.IsWriteableBitmapUsedForChartRendering = true;
			this.chartImage.Source = this.Chart.ImageSource;
			// The selection overlay shares this chart instance, so both draw from the same
			// timeline and axes.
			this.timeLineSelectionControl.Chart = this.Chart;

			// Handlers are removed first and added back once each below, so each event ends up
			// with exactly one subscription.
			this.Chart.XAxis.PropertyChanged -= this.XAxis_PropertyChanged;
			this.Chart.YAxisLeft.PropertyChanged -= this.YAxisLeft_PropertyChanged;
			this.Chart.YAxisRight.PropertyChanged -= this.YAxisRight_PropertyChanged;
			this.Chart.PropertyChanged -= this.Chart_PropertyChanged;

			this.Chart.ShowLegend = true;
			this.Chart.LegendPosition = ChartsData.LegendPosition.Right;

			//// X axis properties
			this.Chart.XAxis.DrawAxis = true;

			//// Determine the tick settings.
			this.Chart.XAxis.AxisAutoFixTickSettings = true;
			this.Chart.XAxis.AxisDecimalPlaces = 2;
			this.Chart.XAxis.AxisAutoFixDecimalPlaces = true;
			this.Chart.XAxis.AxisAutoFixPlottingRange = true;

			//// Determine the tick settings.
			this.Chart.XAxis.AxisShowMajorTicks = true;
			this.Chart.XAxis.AxisShowMinorTicks = true;
			this.Chart.XAxis.MajorTickMarkType = ChartsData.TickDrawType.tdOutside;
			this.Chart.XAxis.MinorTickMarkType = ChartsData.TickDrawType.tdInside;

			//// Specify the grid type and color.
			this.Chart.XAxis.AxisShowMajorGrid = true;
			this.Chart.XAxis.AxisShowMinorGrid = false;

			this.Chart.XAxis.LogarithmBase = 10;
			this.Chart.XAxis.AxisCaption = false;
			// An empty X caption falls back to "Time". The left and right captions are copied as
			// they stand.
			this.Chart.XAxis.AxisCaptionText = string.IsNullOrEmpty(this.XAxisCaption) ? "Time" : this.XAxisCaption;

			this.Chart.XAxisValueFrom = "Id";
			this.Chart.XAxis.CategoryType = ChartsData.ChartAxisCategoryType.DateTime;
			this.Chart.XAxis.DateTimeType = ChartsData.ChartDateTimeType.OnlyTime;
			this.Chart.XAxis.PropertyChanged += this.XAxis_PropertyChanged;
			
			//// Y axis-left properties.
			this.Chart.YAxisLeft.DrawAxis = true;

			//// Determine the tick settings.
			this.Chart.YAxisLeft.AxisAutoFixTickSettings = true;
			this.Chart.YAxisLeft.AxisAutoFixDecimalPlaces = true;

			//// Determine the tick settings.
			this.Chart.YAxisLeft.AxisShowMajorTicks = true;
			this.Chart.YAxisLeft.MajorTickMarkType = ChartsData.TickDrawType.tdOutside;
			this.Chart.YAxisLeft.AxisShowMinorTicks = false;

			//// Specify the grid type and color.
			this.Chart.YAxisLeft.AxisShowMajorGrid = true;
			this.Chart.YAxisLeft.AxisShowMinorGrid = false;
			this.Chart.YAxisLeft.AxisAutoFixPlottingRange = true;
			this.Chart.YAxisLeft.LogarithmBase = 10;
			this.Chart.YAxisLeft.AxisCaptionText = YAxisLeftCaption;

			this.Chart.YAxisLeft.PropertyChanged += this.YAxisLeft_PropertyChanged;

			////Y axis-right properties
			this.Chart.YAxisRight.DrawAxis = true;

			//// Determine the tick settings.
			this.Chart.YAxisRight.AxisAutoFixTickSettings = true;
			this.Chart.YAxisRight.AxisAutoFixDecimalPlaces = true;

			//// Determine the tick settings.
			this.Chart.YAxisRight.AxisShowMajorTicks = true;
			this.Chart.YAxisRight.MajorTickMarkType = ChartsData.TickDrawType.tdOutside;
			this.Chart.YAxisRight.AxisShowMinorTicks = false;

			//// Specify the grid type and color.
			this.Chart.YAxisRight.AxisShowMajorGrid = true;
			this.Chart.YAxisRight.AxisShowMinorGrid = false;
			this.Chart.YAxisRight.AxisAutoFixPlottingRange = true;
			this.Chart.YAxisRight.LogarithmBase = 10;
			this.Chart.YAxisRight.AxisCaptionText = YAxisRightCaption;

			this.Chart.YAxisRight.PropertyChanged += this.YAxisRight_PropertyChanged;

			// Subscribed last, after all axis defaults are set, so those setup assignments do not
			// reach Chart_PropertyChanged.
			this.Chart.PropertyChanged += this.Chart_PropertyChanged;

		}

		void TimelinePhysiology_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Value")
			{
				// Copies the timeline's own changes, such as a drag, into the dependency
				// properties. Their handlers see equal values and raise no second refresh.
				this.TimeLinePosition = (sender as ChartsData.ChartPhysiologyTimeline).Value;
			}
			else if (e.PropertyName == "Range")
			{
				this.SelectedTimeRangeSize = (sender as ChartsData.ChartPhysiologyTimeline).Range;
			}
		}

		/// <summary>
		/// Called when the XAxisMaxValue being changed.
		/// </summary>
		private void XAxisMaxValueChanged()
		{
			// The comparison ends the round trip with XAxis_PropertyChanged. For example, setting
			// 60 writes 60 to the axis, the axis reports MaxValue 60, and the handler finds 60
			// already stored.
			if (this.Chart.XAxis.MaxValue != XAxisMaxValue)
				this.Chart.XAxis.MaxValue = XAxisMaxValue;
			this.Chart.OnPropertyChanged("NeedsRefresh");
		}

		/// <summary>
		/// Called when the XAxisMinValue being changed.
		/// </summary>
		private void XAxisMinValueChanged()
		{
			// Assigned without a comparison. The refresh is raised on every call.
			this.Chart.XAxis.MinValue = XAxisMinValue;
			this.Chart.OnPropertyChanged("NeedsRefresh");
		}

		/// <summary>
		/// Called when the YAxisLeftMaxValue being changed.
		/// </summary>
		private void YAxisLeftMaxValueChanged()
		{
			if (this.Chart.YAxisLeft.MaxValue != YAxisLeftMaxValue)
				this.Chart.YAxisLeft.MaxValue = YAxisLeftMaxValue;
			this.Chart.OnPropertyChanged("NeedsRefresh");
		}

		/// <summary>
		/// Called when the YAxisRightMaxValue being changed.
		/// </summary>
		private void YAxisRightMaxValueChanged()
		{
			if (this.Chart.YAxisRight.MaxValue != YAxisRightMaxValue)
				this.Chart.YAxisRight.MaxValue = YAxisRightMaxValue;
			this.Chart.OnPropertyChanged("NeedsRefresh");
		}

		/// <summary>
		/// Called when the YAxisLeftMinValue being changed.
		/// </summary>
		private void YAxisLeftMinValueChanged()
		{
			if (this.Chart.YAxisLeft.MinValue != YAxisLeftMinValue)
				this.Chart.YAxisLeft.MinValue = YAxisLeftMinValue;
			this.Chart.OnPropertyChanged("NeedsRefresh");
		}

		/// <summary>
		/// Called when the YAxisRightMinValue being changed.
		/// </summary>
		private void YAxisRightMinValueChanged()
		{
			if (this.Chart.YAxisRight.MinValue != YAxisRightMinValue)
				this.Chart.YAxisRight.MinValue = YAxisRightMinValue;
			this.Chart.OnPropertyChanged("NeedsRefresh");
		}

		private void OnYAxisLeftVisibleChanged()
		{
			// Hiding an axis only turns off its drawing, and the axis limits are kept.
			this.Chart.YAxisLeft.DrawAxis = this.YAxisLeftVisible;

			this.Chart.OnPropertyChanged("NeedsRefresh");
		}

		private void OnYAxisRightVisibleChanged()
		{
			if (this.Chart.TimelinePhysiology != null)
			{
				// Clears the timeline's changed flag before the right axis is toggled.
				this.Chart.TimelinePhysiology.IsChanged = false;
			}
			this.Chart.YAxisRight.DrawAxis = this.YAxisRightVisible;

			this.Chart.OnPropertyChanged("NeedsRefresh");
		}

		/// <summary>
		/// Mirrors the X axis limits into the dependency properties whenever the axis changes them
		/// itself, for example through automatic range fitting.
		/// </summary>
		private void XAxis_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			ChartsData.XYAbscissaAxis axis = (ChartsData.XYAbscissaAxis)sender;
			if (e.PropertyName.Equals("MaxValue"))
			{
				if (XAxisMaxValue != axis.MaxValue)
					XAxisMaxValue = axis.MaxValue;
			}
			if (e.PropertyName.Equals("MinValue"))
			{
				if (XAxisMinValue != axis.MinValue)
					XAxisMinValue = axis.MinValue;
			}
			// A tick change makes the chart reprocess its data before the redraw.
			if (e.PropertyName.Equals("MajorTick") || e.PropertyName.Equals("MinorTick"))
			{
				Chart.ProcessChartableData();
				Chart.OnPropertyChanged("NeedsRefresh");
			}
		}

		/// <summary>
		/// Only the limits are mirrored for the value axes. A tick change here triggers no
		/// reprocessing.
		/// </summary>
		private void YAxisLeft_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			ChartsData.OrdinateAxis axis = (ChartsData.OrdinateAxis)sender;
			if (e.PropertyName.Equals("MaxValue"))
			{
				if (YAxisLeftMaxValue != axis.MaxValue)
					YAxisLeftMaxValue = axis.MaxValue;
			}
			if (e.PropertyName.Equals("MinValue"))
			{
				if (YAxisLeftMinValue != axis.MinValue)
					YAxisLeftMinValue = axis.MinValue;
			}
		}

		private void YAxisRight_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			ChartsData.OrdinateAxis axis = (ChartsData.OrdinateAxis)sender;
			if (e.PropertyName.Equals("MaxValue"))
			{
				if (YAxisRightMaxValue != axis.MaxValue)
					YAxisRightMaxValue = axis.MaxValue;
			}
			if (e.PropertyName.Equals("MinValue"))
			{
				if (YAxisRightMinValue != axis.MinValue)
					YAxisRightMinValue = axis.MinValue;
			}
		}

		/// <summary>
		/// Called when the YAxisLeftCaption being changed.
		/// </summary>
		private void YAxisLeftCaptionChanged()
		{
			// Caption handlers write only a differing text but always raise a refresh.
			if (this.Chart.YAxisLeft.AxisCaptionText != YAxisLeftCaption)
				this.Chart.YAxisLeft.AxisCaptionText = YAxisLeftCaption;
			this.Chart.OnPropertyChanged("NeedsRefresh");
		}

		/// <summary>
		/// Called when the YAxisRightCaption being changed.
		/// </summary>
		private void YAxisRightCaptionChanged()
		{
			if (this.Chart.YAxisRight.AxisCaptionText != YAxisRightCaption)
				this.Chart.YAxisRight.AxisCaptionText = YAxisRightCaption;
			this.Chart.OnPropertyChanged("NeedsRefresh");
		}

		/// <summary>
		/// Called when the XAxisCaption being changed.
		/// </summary>
		private void XAxisCaptionChanged()
		{
			if (this.Chart.XAxis.AxisCaptionText != XAxisCaption)
				this.Chart.XAxis.AxisCaptionText = XAxisCaption;
			this.Chart.OnPropertyChanged("NeedsRefresh");
		}

		/// <summary>
		/// Called when the XAxisScalingType being changed.
		/// </summary>
		private void XAxisScalingTypeChanged()
		{
			// Normal and Normalized both keep the automatic plotting range and differ only in
			// IsNormalized. Any other value clears both flags.
			switch (XAxisScalingType)
			{
				case ChartsData.AxisScalingType.Normal:
					this.Chart.XAxis.IsNormalized = false;
					this.Chart.XAxis.AxisAutoFixPlottingRange = true;
					break;
				case ChartsData.AxisScalingType.Normalized:
					this.Chart.XAxis.IsNormalized = true;
					this.Chart.XAxis.AxisAutoFixPlottingRange = true;
					break;
				default:
					this.Chart.XAxis.IsNormalized = false;
					this.Chart.XAxis.AxisAutoFixPlottingRange = false;
					break;
			}
			this.Chart.OnPropertyChanged("NeedsRefresh");
		}


		/// <summary>
		/// Called when the YAxisLeftScalingType being changed.
		/// </summary>
		private void YAxisLeftScalingTypeChanged()
		{
			switch (YAxisLeftScalingType)
			{
				case ChartsData.AxisScalingType.Normal:
					this.Chart.YAxisLeft.IsNormalized = false;
					this.Chart.YAxisLeft.AxisAutoFixPlottingRange = true;
					break;
				case ChartsData.AxisScalingType.Normalized:
					this.Chart.YAxisLeft.IsNormalized = true;
					this.Chart.YAxisLeft.AxisAutoFixPlottingRange = true;
					break;
				default:
					this.Chart.YAxisLeft.IsNormalized = false;
					this.Chart.YAxisLeft.AxisAutoFixPlottingRange = false;
					break;
			}
			this.Chart.OnPropertyChanged("NeedsRefresh");
		}

		/// <summary>
		/// Called when the YAxisRightScalingType being changed.
		/// </summary>
		private void YAxisRightScalingTypeChanged()
		{
			switch (YAxisRightScalingType)
			{
				case ChartsData.AxisScalingType.Normal:
					this.Chart.YAxisRight.IsNormalized = false;
					this.Chart.YAxisRight.AxisAutoFixPlottingRange = true;
					break;
				case ChartsData.AxisScalingType.Normalized:
					this.Chart.YAxisRight.IsNormalized = true;
					this.Chart.YAxisRight.AxisAutoFixPlottingRange = true;
					break;
				default:
					this.Chart.YAxisRight.IsNormalized = false;
					this.Chart.YAxisRight.AxisAutoFixPlottingRange = false;
					break;
			}
			this.Chart.OnPropertyChanged("NeedsRefresh");
		}

		/// <summary>
		/// The flag is passed on without raising a refresh.
		/// </summary>
		private void XAxisAutoFixTickSettingsChanged()
		{
			this.Chart.XAxis.AxisAutoFixTickSettings = this.XAxisAutoFixTickSettings;
		}

		/// <summary>
		/// Chart_PropertyChanged
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Chart_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Both names end in the same redraw. IsDirty is set first, then the invalidation leads
			// to OnRender, which calls Chart.Render.
			if (e.PropertyName.Equals("NeedsRefresh") || e.PropertyName.Equals("ChartAreaColor"))
			{
				this.Chart.IsDirty = true;
				InvalidateVisual();
			}
			if (e.PropertyName.Equals("Data"))
			{
				// New data is reprocessed here, and the chart's next refresh draws it.
				this.Chart.ProcessChartableData();
			}
			if (e.PropertyName.Equals("ImageSource"))
			{
				this.chartImage.Source = this.Chart.ImageSource;
			}
			// The bitmap image is placed at the plotting area's left and top on the canvas, so the
			// image lines up with the axes the chart draws.
			if (e.PropertyName.Equals("PlottingAreaLeft"))
			{
				Canvas.SetLeft(this.chartImage, this.Chart.PlottingAreaLeft);
			}
			if (e.PropertyName.Equals("PlottingAreaTop"))
			{
				Canvas.SetTop(this.chartImage, this.Chart.PlottingAreaTop);
			}
		}
		#endregion Headers
		/// <summary>
		/// Holds the queued hover and leave operations. Each new queue call aborts and clears the
		/// earlier entries first.
		/// </summary>
		private List<DispatcherOperation> lastDispatcherOperations = new List<DispatcherOperation>();

		/// <summary>
		/// Last mouse position seen during a timeline drag or zoom. Timeline steps are measured
		/// from it.
		/// </summary>
		private Point refPoint = new Point(0.0d, 0.0d);

		/// <summary>
		/// Fixed corner of the current zoom rectangle, set when a press lands inside the plotting
		/// area.
		/// </summary>
		private Point beginZoomPoint = new Point(0.0d, 0.0d);

		/// <summary>
		/// True from a press inside the plotting area until the release or until the pointer leaves
		/// the control.
		/// </summary>
		private bool doZoomRectangle = false;

		/// <summary>
		/// Follows the menu's Opened and Closed events and is kept apart from the IsContextMenuOpen
		/// dependency property.
		/// </summary>
		private bool isContextMenuOpen = false;

		private void PhysiologyChartControl_Loaded(object sender, RoutedEventArgs e)
		{
			// set the current size on the chart
			Chart.BoundingRect = new Rect(0, 0, RenderSize.Width, RenderSize.Height);
		}

		private void PhysiologyChartControl_Unloaded(object sender, RoutedEventArgs e)
		{
			// Lets the chart run its own unload step each time the control leaves the tree.
			Chart.OnUnloaded();
		}

		private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// The command is disabled by default. It is enabled only when the chart's current
			// selection is a plotted item, and only while a chart exists.
			e.CanExecute = false;
			if (Chart == null)
			{
				return;
			}
			if (e.Command == Application.ExtendedCommands.PhysiologyChartDeleteSeriesAndROI)
            {
                if (Chart.SelectedSensitiveArea == ChartsData.ChartSensitiveArea.SeriesArea)
                {
                    e.CanExecute = true;
                }
            }
		}

		private void PhysiologyChartContextMenu_Closed(object sender, RoutedEventArgs e)
		{
			// Clearing this field lets zoom drags in OnMouseMove resume after the menu closes.
			isContextMenuOpen = false;
		}

		private void PhysiologyChartContextMenu_Opened(object sender, RoutedEventArgs e)
		{
			isContextMenuOpen = true;
		}

		private void OnTimeLineEnabled()
		{
			// Each enable builds a new timeline on the X axis, starting at TimeLinePosition. The
			// old timeline's handler is removed first, so it no longer writes into the dependency
			// properties.
			if (IsTimeLineEnabled)
			{
				if (Chart.TimelinePhysiology != null)
				{
					Chart.TimelinePhysiology.PropertyChanged -= TimelinePhysiology_PropertyChanged;
				}
				Chart.TimelinePhysiology = new ChartsData.ChartPhysiologyTimeline(Chart.XAxis, TimeLinePosition);
				Chart.TimelinePhysiology.PropertyChanged += TimelinePhysiology_PropertyChanged;
			}
			else
			{
				if (Chart.TimelinePhysiology != null)
				{
					Chart.TimelinePhysiology.PropertyChanged -= TimelinePhysiology_PropertyChanged;
				}
				// With no timeline, the handlers that check TimelinePhysiology for null skip their
				// timeline updates.
				Chart.TimelinePhysiology = null;
			}
		}

		private void OnTimeLineMoving()
		{
			// The chart's flag decides, on the next left press, whether input drives the timeline
			// instead of zoom and selection.
			this.Chart.IsTimelineMoving = this.IsTimeLineMoving;
		}

		private void OnTimeLinePositionChanged()
		{
			// The comparison stops the round trip that starts when the timeline itself raises
			// "Value".
			if (this.Chart.TimelinePhysiology != null && this.Chart.TimelinePhysiology.Value != TimeLinePosition)
			{
				this.Chart.TimelinePhysiology.Value = TimeLinePosition;
				this.Chart.OnPropertyChanged("NeedsRefresh");
			}
		}

		private void OnSelectedTimeRangeChanged()
		{
			// The same loop guard, applied to the timeline's Range.
			if (this.Chart.TimelinePhysiology != null && this.Chart.TimelinePhysiology.Range != SelectedTimeRangeSize)
			{
				this.Chart.TimelinePhysiology.Range = SelectedTimeRangeSize;
				this.Chart.OnPropertyChanged("NeedsRefresh");
			}
		}

		/// <summary>
		/// Stops executing the operations placed on the Dispather queue
		/// </summary>
		private void StopLastDispatcherOperations()
		{
			// Abort removes operations still waiting in the queue. An operation that has already
			// run is unaffected, and the list is cleared either way.
			if (lastDispatcherOperations.Count > 0)
			{
				foreach (DispatcherOperation opration in lastDispatcherOperations)
				{
					opration.Abort();
				}
				lastDispatcherOperations.Clear();
			}
		}

		/// <summary>
		/// At most one hover operation stays pending. If three moves arrive before the dispatcher
		/// is idle, the first two are aborted and only the third point is processed.
		/// </summary>
		private void ProcessMouseMoveAsync(Point clickedPoint)
		{
			StopLastDispatcherOperations();

			lastDispatcherOperations.Add(
				Dispatcher.BeginInvoke((ThreadStart)(() =>
				{
					this.Chart.ProcessPsyiologyMouseMove(clickedPoint);
				}), DispatcherPriority.Background));
		}

		private void PorcessMouseLeaveAsync(Point clickedPoint)
		{
			StopLastDispatcherOperations();

			// The queued call is the same release handling the chart receives on button up, and it
			// reads doZoomRectangle when it runs.
			lastDispatcherOperations.Add(
				Dispatcher.BeginInvoke((ThreadStart)(() =>
				{
					this.Chart.ProcessPhysiologyLeftButtonUp(clickedPoint, this.doZoomRectangle);
				}), DispatcherPriority.Background));
		}
	}
}
