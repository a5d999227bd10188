/*
 * Code-behind for a panel that edits one timeline phase, which it takes from DataContext as a
 * TimeLinePhaseDataType. The constructor fills the ROI intensity and threshold combo boxes, and
 * the XAML sends colour, delay, duration, layer, ROI-list and delete events to the handlers below.
 * Most handlers do nothing while the panel is hidden or while DataContext is not a phase, and they
 * report edits by raising named change notifications on the phase. The owner must assign
 * TimeSeriesViewModel and TimeLinePhaseControl, which supply the cycle time, ROI drawing and phase
 * deletion. When both delays are after-delay, editing one of them moves the other so that the
 * phase keeps its width on the timeline.
 */
using System;
using System.Windows;
using System.Diagnostics.CodeAnalysis;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.Acquisition.Controls.TimeLineEditor;
using System.Windows.Input;
using System.Windows.Controls;
using System.CodeDom.Compiler;
using Zenlelio.Micro.Reflection;
using System.Windows.Markup;
using Zenlelio.Micro.CoreControls;
using System.Windows.Media.Effects;
using System.Windows.Media;

namespace Zenlelio.Micro.Acquisition.Controls
{
	/// <summary>
	/// Interaction logic for TimelineEditorPhasePropertyControl.xaml
	/// </summary>    
	public partial class TimelineEditorPhasePropertyControl : ExtendedUserControl
	{
        #region MEMBERS

        /// <summary>
        /// One popup shared by every instance of this panel. It is created on the first colour
        /// click, and each later click gives it a new anchor and a new binding.
        /// </summary>
        static private ColorChooserPopup colorChooserPopup;

        #endregion MEMBERS

        #region PROPERTIES

        /// <summary>
        /// Supplies the cycle time for delay conversions and draws ROI setups on the ROI definition
        /// image. The ROI list, layer and delay handlers use it directly, so it must be assigned
        /// before any of them runs.
        /// </summary>
        public TimeSeriesViewModel TimeSeriesViewModel { get; set; }

        /// <summary>
        /// Forwards to the phase's start delay unit. Reads return Seconds, and writes are dropped,
        /// whenever the panel is not visible or DataContext is not a TimeLinePhaseDataType.
        /// </summary>
        public Zenlelio.Micro.TimeUnitExtended StartDelayUnitLevel
        {
            get
            {
                Zenlelio.Micro.TimeUnitExtended ret          = TimeUnitExtended.s;

                if (false == this.IsVisible)
                {
                    return ret;
                }

                TimeLinePhaseDataType timeLinePhaseDataType = this.DataContext as TimeLinePhaseDataType;
                if (null == timeLinePhaseDataType)
                {
                    return ret;
                }

                ret = timeLinePhaseDataType.StartDelayUnitLevel;

                return ret;
            }
            set
            {
                if (false == this.IsVisible)
                {
                    return;
                }

                TimeLinePhaseDataType timeLinePhaseDataType = this.DataContext as TimeLinePhaseDataType;
                if (null == timeLinePhaseDataType)
                {
                    return;
                }

                timeLinePhaseDataType.StartDelayUnitLevel = value;
            }
        }

        /// <summary>
        /// Same pattern as StartDelayUnitLevel, but forwarding to the phase's stop delay unit,
        /// again with Seconds as the fallback.
        /// </summary>
        public Zenlelio.Micro.TimeUnitExtended StopDelayUnitLevel
        {
            get
            {
                Zenlelio.Micro.TimeUnitExtended ret          = TimeUnitExtended.s;

                if (false == this.IsVisible)
                {
                    return ret;
                }

                TimeLinePhaseDataType timeLinePhaseDataType = this.DataContext as TimeLinePhaseDataType;
                if (null == timeLinePhaseDataType)
                {
                    return ret;
                }                

                ret = timeLinePhaseDataType.StopDelayUnitLevel;

                return ret;
            }
            set
            {
                if (false == this.IsVisible)
                {
                    return;
                }

                TimeLinePhaseDataType timeLinePhaseDataType = this.DataContext as TimeLinePhaseDataType;
                if (null == timeLinePhaseDataType)
                {
                    return;
                }

                timeLinePhaseDataType.StopDelayUnitLevel = value;
            }
        }

        /// <summary>
        /// The timeline element that stands for this phase. DeletePhaseButtonClick asks it to
        /// remove itself, so the Delete button does nothing until this is assigned.
        /// </summary>
        public TimeLinePhaseControl TimeLinePhaseControl
        { 
            get; 
            set; 
        }
        /// <summary>
        /// InitializeComponent runs first so that the named combo boxes exist before any items are
        /// added to them.
        /// </summary>
        public TimelineEditorPhasePropertyControl()
            : base()
		{
			this.InitializeComponent();
            string stringEntry = string.Empty;
            // Start and stop boxes get the same items in the same order, so a selected index means
            // the same choice in both. For intensity, index 0 is mean, 1 is integral and 2 is
            // maximum.
            stringEntry = Localizer.Instance.GetString("TimelineEditorWindow_PhaseROIIntensitySelectionMean", "Mean ROI Intensity");
            StopROIParametersSelectedIntensityComboBox.Items.Add(stringEntry);
            StartROIParametersSelectedIntensityComboBox.Items.Add(stringEntry);

            stringEntry = Localizer.Instance.GetString("TimelineEditorWindow_PhaseROIIntensitySelectionIntegral", "Integral ROI Intensity");
            StopROIParametersSelectedIntensityComboBox.Items.Add(stringEntry);
            StartROIParametersSelectedIntensityComboBox.Items.Add(stringEntry);

            stringEntry = Localizer.Instance.GetString("TimelineEditorWindow_PhaseROIIntensitySelectionMaximum", "Maximum Intensity");
            StopROIParametersSelectedIntensityComboBox.Items.Add(stringEntry);
            StartROIParametersSelectedIntensityComboBox.Items.Add(stringEntry);

            // Threshold lists follow the same rule: index 0 is average of selected and index 1 is
            // first ROI past the post, in both the start and stop boxes.
            stringEntry = Localizer.Instance.GetString("TimelineEditorWindow_PhaseROIThresholdSelectionAverage", "Average of selected");
            StopROIParametersSelectedThresholdComboBox.Items.Add(stringEntry);
            StartROIParametersSelectedThresholdComboBox.Items.Add(stringEntry);

            stringEntry = Localizer.Instance.GetString("TimelineEditorWindow_PhaseROIThresholdSelectionFirstPastThePost", "First ROI past the post");
            StopROIParametersSelectedThresholdComboBox.Items.Add(stringEntry);
            StartROIParametersSelectedThresholdComboBox.Items.Add(stringEntry);
        }
        #endregion PROPERTIES

        #region METHODS
        #region [U I - E V E N T S]

        private void ColorButtonClick(object sender, RoutedEventArgs e)
        {
            Button button                             = sender as Button;
            if (null == button)
            {
                return;
            }

            // The phase is read from the clicked button's DataContext. The button inherits it from
            // this panel, because the XAML sets no DataContext of its own on the button.
            TimeLinePhaseDataType timeLinePhaseDataType = button.DataContext as TimeLinePhaseDataType;
            if (null == timeLinePhaseDataType)
            {
                return;
            }

            // Placement and Uid are set only once, here, because the popup is shared. The anchor
            // and the binding are set again on every click.
            if (null == colorChooserPopup)
            {
                colorChooserPopup = new ColorChooserPopup();
                colorChooserPopup.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
                colorChooserPopup.Uid = "TimelineEditorWindow_ColorChooser_PopupUid";
            }

            // The shared popup is anchored to the clicked button, and its Color is bound to that
            // button's phase. SetBinding replaces the binding left by the previous click, so the
            // popup always edits the phase whose button opened it.
            colorChooserPopup.PlacementTarget = button;         
            System.Windows.Data.Binding binding = new System.Windows.Data.Binding();
            binding.Source = timeLinePhaseDataType;
            binding.Path = new PropertyPath("Color");
            colorChooserPopup.SetBinding(ColorChooserPopup.ColorProperty, binding);
            colorChooserPopup.IsOpen = true;
        }

        private void VisibleHeaderMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void TypeHeaderMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void IdHeaderMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void MeasureEnabledHeaderMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void StopRoiListViewSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {

        }

        private void StartRoiListViewSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {

        }
        /// <summary>
        /// Hovering over the stop ROI list draws the stop ROI setup on the ROI definition image,
        /// using the layer selected in StopLayerComboBox. With no layer selected, SelectedIndex is
        /// -1 and that value is passed on as it is. The hard cast expects DataContext to be a
        /// phase.
        /// </summary>
        private void StopRoiListViewMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            TimeLinePhaseDataType timeLinePhaseDataType = (TimeLinePhaseDataType)this.DataContext;
            this.TimeSeriesViewModel.SetGraphicElementOnROIDefinitionImageDocument(timeLinePhaseDataType.StopROISetup, this.StopLayerComboBox.SelectedIndex);
        }
        private void StopRoiListViewMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {

        }
        /// <summary>
        /// Mirror of StopRoiListViewMouseEnter, but using the start ROI setup and
        /// StartLayerComboBox.
        /// </summary>
        private void StartRoiListViewMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            TimeLinePhaseDataType timeLinePhaseDataType = (TimeLinePhaseDataType)this.DataContext;
            this.TimeSeriesViewModel.SetGraphicElementOnROIDefinitionImageDocument(timeLinePhaseDataType.StartROISetup, this.StartLayerComboBox.SelectedIndex);
        }
        private void StartRoiListViewMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {

        }

        /// <summary>
        /// Redraws the stop ROI setup whenever the chosen layer changes, so the image follows the
        /// selection. The redraw is skipped while the panel is hidden.
        /// </summary>
        private void StopLayerIndexComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (false == this.IsVisible)
            {
                return;
            }

            TimeLinePhaseDataType timeLinePhaseDataType = (TimeLinePhaseDataType)this.DataContext;
            this.TimeSeriesViewModel.SetGraphicElementOnROIDefinitionImageDocument(timeLinePhaseDataType.StopROISetup, this.StopLayerComboBox.SelectedIndex);
        }

        /// <summary>
        /// Same redraw as StopLayerIndexComboBox_SelectionChanged, but for the start ROI setup and
        /// the start layer.
        /// </summary>
        private void StartLayerIndexComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (false == this.IsVisible)
            {
                return;
            }

            TimeLinePhaseDataType timeLinePhaseDataType = (TimeLinePhaseDataType)this.DataContext;
            this.TimeSeriesViewModel.SetGraphicElementOnROIDefinitionImageDocument(timeLinePhaseDataType.StartROISetup, this.StartLayerComboBox.SelectedIndex);
        }

        /// <summary>
        /// Raises DurationChanged and then PropertyDuration on the phase. The spin box handler
        /// raises the same pair, so listeners see a slider edit and a typed edit alike. Nothing is
        /// raised while the panel is hidden or has no phase.
        /// </summary>
        private void DurationSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (false == this.IsVisible)
            {
                return;
            }

            TimeLinePhaseDataType timeLinePhaseDataType = this.DataContext as TimeLinePhaseDataType;
            if (null != timeLinePhaseDataType)
            {
                timeLinePhaseDataType.RaisePropertyChangedEventFromProperControl("DurationChanged");
                timeLinePhaseDataType.RaisePropertyChangedEventFromProperControl("PropertyDuration");
            }
        }

        /// <summary>
        /// Same as DurationSliderValueChanged, for the duration spin box.
        /// </summary>
        private void DurationSpinTextBoxValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (false == this.IsVisible)
            {
                return;
            }

            TimeLinePhaseDataType timeLinePhaseDataType = this.DataContext as TimeLinePhaseDataType;
            if (null != timeLinePhaseDataType)
            {
                timeLinePhaseDataType.RaisePropertyChangedEventFromProperControl("DurationChanged");
                timeLinePhaseDataType.RaisePropertyChangedEventFromProperControl("PropertyDuration");
            }
        }

        /// <summary>
        /// Handles an edit of the start delay. Values above MaxStartDelay are clamped. Otherwise,
        /// if both the start and stop modes are after-delay, the stop delay is recomputed so that
        /// the phase keeps its Width. The new start delay is converted to milliseconds and then to
        /// a timeline distance at the phase's view level and zoom. Width is added, and the sum is
        /// converted back to milliseconds and then into the stop mode's own unit.
        /// </summary>
        private void StartModeSpinTextBox_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (false == this.IsVisible)
            {
                return;
            }

            TimeLinePhaseDataType timeLinePhaseDataType = this.DataContext as TimeLinePhaseDataType;
            if (null == timeLinePhaseDataType)
            {
                return;
            }

            // Writing MaxStartDelay back into the spin box corrects the input. The early return
            // means the rejected value neither moves the stop delay nor raises StartDelayChanged.
            if (e.NewValue > timeLinePhaseDataType.MaxStartDelay)
            {
                // Correct the value input...
                SpinTextBox spinTextBox = sender as SpinTextBox;
                spinTextBox.Value = timeLinePhaseDataType.MaxStartDelay;

                return;
            }

            TimeLineEditorPhaseModeAfterDelay timeLineEditorPhaseModeAfterDelay = timeLinePhaseDataType.StartMode as TimeLineEditorPhaseModeAfterDelay;
            if (null != timeLineEditorPhaseModeAfterDelay)
            {
                // The cycle time is passed into every conversion below, together with the unit
                // level, the view level and the zoom factor.
                double cycleTimeMS = this.TimeSeriesViewModel.GetCycleTimeMS();

                // oldDelayMs holds e.NewValue converted from the start mode's unit to
                // milliseconds. oldWidth then holds that delay expressed as a timeline distance.
                double oldDelayMs = TimelineEditorBaseMethods.GetTimeSpanInMs(timeLineEditorPhaseModeAfterDelay.DelayUnitLevel,
                                                                            e.NewValue,
                                                                            cycleTimeMS);

                double oldWidth = TimelineEditorBaseMethods.ConvertTimeToDistance(TimeSpan.FromMilliseconds(oldDelayMs),
                                                                                  timeLinePhaseDataType.TimelineEditorViewLevel,
                                                                                  timeLinePhaseDataType.ZoomFactor,
                                                                                  cycleTimeMS);

                double cycleTimeMS11 = this.TimeSeriesViewModel.GetCycleTimeMS();
                TimeLineEditorPhaseModeAfterDelay timeLineEditorPhaseModeAfterDelayStop = timeLinePhaseDataType.StopMode as TimeLineEditorPhaseModeAfterDelay;
                if (null != timeLineEditorPhaseModeAfterDelayStop)
                {
                    // Example, if the view maps 1 s to 10 units: a start delay of 2 s gives 20,
                    // adding a Width of 50 gives 70, and 70 converts back to a stop delay of 7 s.
                    // The stop delay changes only when the stop mode is also after-delay.
                    double newDelayMs = TimelineEditorBaseMethods.ConvertDistanceToMS(oldWidth + timeLinePhaseDataType.Width,
                                                                                      timeLinePhaseDataType.TimelineEditorViewLevel,
                                                                                      timeLinePhaseDataType.ZoomFactor,
                                                                                      cycleTimeMS11);


                    timeLineEditorPhaseModeAfterDelayStop.Delay = TimelineEditorBaseMethods.ConvertMsToOtherTimeType(newDelayMs,
                                                                                                                    timeLineEditorPhaseModeAfterDelayStop.DelayUnitLevel,
                                                                                                                    cycleTimeMS11);
                }
            }

            // Raised after every accepted start delay, even when the start mode is not after-delay
            // and no stop delay was moved.
            timeLinePhaseDataType.RaisePropertyChangedEventFromProperControl("StartDelayChanged");
        }

        /// <summary>
        /// Counterpart of StartModeSpinTextBox_ValueChanged. It clamps the value to MaxStopDelay
        /// and, when both modes are after-delay, sets the start delay to the stop distance minus
        /// Width.
        /// </summary>
        private void StopModeSpinTextBox_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (false == this.IsVisible)
            {
                return;
            }

            TimeLinePhaseDataType timeLinePhaseDataType = this.DataContext as TimeLinePhaseDataType;
            if (null == timeLinePhaseDataType)
            {
                return;
            }

            if (e.NewValue > timeLinePhaseDataType.MaxStopDelay)
            {
                // Correct the value input...
                SpinTextBox spinTextBox = sender as SpinTextBox;
                spinTextBox.Value = timeLinePhaseDataType.MaxStopDelay;

                return;
            }

            TimeLineEditorPhaseModeAfterDelay timeLineEditorPhaseModeAfterDelay = timeLinePhaseDataType.StopMode as TimeLineEditorPhaseModeAfterDelay;
            if (null != timeLineEditorPhaseModeAfterDelay)
            {
                double cycleTimeMS = this.TimeSeriesViewModel.GetCycleTimeMS();

                double oldDelayMs = TimelineEditorBaseMethods.GetTimeSpanInMs(timeLineEditorPhaseModeAfterDelay.DelayUnitLevel,
                                                                            e.NewValue,
                                                                            cycleTimeMS);

                double oldWidth = TimelineEditorBaseMethods.ConvertTimeToDistance(TimeSpan.FromMilliseconds(oldDelayMs),
                                                                                  timeLinePhaseDataType.TimelineEditorViewLevel,
                                                                                  timeLinePhaseDataType.ZoomFactor,
                                                                                  cycleTimeMS);

                double cycleTimeMS1 = this.TimeSeriesViewModel.GetCycleTimeMS();
                TimeLineEditorPhaseModeAfterDelay timeLineEditorPhaseModeAfterDelayStart = timeLinePhaseDataType.StartMode as TimeLineEditorPhaseModeAfterDelay;
                if (null != timeLineEditorPhaseModeAfterDelayStart)
                {
                    // Example, at 10 units per second: a stop delay of 7 s gives 70, and
                    // subtracting a Width of 50 leaves 20. The start delay therefore becomes 2 s,
                    // expressed in the start mode's unit.
                    double newDelayMs = TimelineEditorBaseMethods.ConvertDistanceToMS(oldWidth - timeLinePhaseDataType.Width,
                                                                                      timeLinePhaseDataType.TimelineEditorViewLevel,
                                                                                      timeLinePhaseDataType.ZoomFactor,
                                                                                      cycleTimeMS1);

                    timeLineEditorPhaseModeAfterDelayStart.Delay = TimelineEditorBaseMethods.ConvertMsToOtherTimeType(newDelayMs,
                                                                                                                      timeLineEditorPhaseModeAfterDelayStart.DelayUnitLevel,
                                                                                                                      cycleTimeMS1);
                }
            }

            // Raised after every accepted stop delay, in the same way as StartDelayChanged.
            timeLinePhaseDataType.RaisePropertyChangedEventFromProperControl("StopDelayChanged");
        }


        /// <summary>
        /// The phase is not removed here. Removal is handed to the timeline element through
        /// DeleteMyself, and only when both a phase and TimeLinePhaseControl are present.
        /// </summary>
        private void DeletePhaseButtonClick(object sender, RoutedEventArgs e)
        {
            TimeLinePhaseDataType timeLinePhaseDataType = (TimeLinePhaseDataType)this.DataContext;

            if ((null != timeLinePhaseDataType) &&
                (null != TimeLinePhaseControl))
            {
                TimeLinePhaseControl.DeleteMyself();
            }
        }
        #endregion [U I - E V E N T S]
        #endregion METHODS
    }
}
