/*
 * Converters and template selectors for the acquisition UI. One looks up a direct device by
 * component id. Three pick a DataTemplate from a ratio method enum or from the runtime class of a
 * timeline action or phase mode. One builds a tinted icon from a name and a brush or color, and
 * two map a phase mode to the visibility of the ROI manager buttons. The classes share no state,
 * and the selectors fall back to the base class, which returns null, when no case matches.
 */
using System;
using Zenlelio.Micro.Processing;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Windows.Markup;
using Zenlelio.Micro.Devices;
using System.Collections.Generic;
using Zenlelio.Micro.Acquisition.Wizards;
using System.Linq;
using System.Windows.Data;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Used to show a view for a device from a device component id.
    /// </summary>
    public class DirectDeviceComponentIdToViewModelConverter : MarkupExtension, IMultiValueConverter
    {
        /// <summary>
        /// Shared converter handed out by ProvideValue, created on first use and reused for every
        /// later markup use.
        /// </summary>
        private static DirectDeviceComponentIdToViewModelConverter converter;

        /// <summary>
        /// Every use of the markup extension yields this same object, so the converter must hold no
        /// per-use state.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (converter == null)
                converter = new DirectDeviceComponentIdToViewModelConverter();
            return converter;
        }

        /// <summary>
        /// Expects exactly two values: values[0] a ComponentId and values[1] a
        /// List&lt;IDirectDevice&gt;. Any other count gives null.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values.Length == 2)
            {
                ComponentId componentId = values[0] as ComponentId;
                // The "as" cast needs exactly List<IDirectDevice>, so any other collection type
                // becomes null and the lookup is skipped.
                List<IDirectDevice> directDevices = values[1] as List<IDirectDevice>;

                // directDevice will be null in preview
                if (!ComponentId.IsNullOrEmpty(componentId) && directDevices != null)
                {
                    // Linear scan in list order. The first device whose DirectDeviceId equals
                    // componentId is returned, so later devices with the same id are never
                    // reached.
                    foreach (var dev in directDevices)
                    {
                        if (componentId == dev.DirectDeviceId)
                        {
                            return dev;
                        }
                    }
                }
            }

            // Reached when the value count is wrong, the id is null or empty, the list is missing
            // or no device matches.
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("ConvertBack is not supported!");
        }
    }


    /// <summary>
    /// Depending on the current device method, this class selects an appropriate DataTemplate that can
    /// handle UI-based configuration of this method.
    /// </summary>
    /// <remarks>
    /// This selector doesn't explicitly handle the AutoRatio method. This type of method is where Zen
    /// chooses the best method for you. Therefore it should delegate to other selectors to choose the
    /// correct template.
    /// </remarks>
    public class RatioMethodTemplateSelector : DataTemplateSelector
    {
        #region Properties
        /// <summary>
        /// Each template is a plain auto-property, and one left unset makes SelectTemplate return
        /// null for its case.
        /// </summary>
        public DataTemplate SingleWavelengthTemplate
        {
            get;
            set;
        }

        public DataTemplate DualWavelengthTemplate
        {
            get;
            set;
        }

        public DataTemplate IntensityDifferenceTemplate
        {
            get;
            set;
        }

        public DataTemplate FRETTemplate
        {
            get;
            set;
        }
        #endregion

        #region Overrides
        /// <summary>
        /// The item is the boxed RatioSetup.RatioMethod value itself. Only SingleWavelength and
        /// DualWavelength have a branch, and every other value, or a non-enum item, falls through
        /// to the base selector, which returns null.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The "is" test runs first so that a non-enum item never reaches the unboxing cast.
            if (item is RatioSetup.RatioMethod && (RatioSetup.RatioMethod)item == RatioSetup.RatioMethod.SingleWavelength)
            {
                return this.SingleWavelengthTemplate;
            }

            if (item is RatioSetup.RatioMethod && (RatioSetup.RatioMethod)item == RatioSetup.RatioMethod.DualWavelength)
            {
                return this.DualWavelengthTemplate;
            }

            return base.SelectTemplate(item, container);
        }
        #endregion
    }


    /// <summary>
    /// Depending on the current device method, this class selects an appropriate DataTemplate that can
    /// handle UI-based configuration of this method.
    /// </summary>
    public class TimelineEditorActionTemplateSelector : DataTemplateSelector
    {
        #region Properties
        /// <summary>
        /// Each template is a plain auto-property, and one left unset makes SelectTemplate return
        /// null for that action type.
        /// </summary>
        public DataTemplate NoneActionTemplate
        {
            get;
            set;
        }

        public DataTemplate SetIntervalActionTemplate
        {
            get;
            set;
        }

        public DataTemplate AsFastAsPossibleActionTemplate
        {
            get;
            set;
        }

        public DataTemplate PauseActionTemplate
        {
            get;
            set;
        }

        public DataTemplate TriggerActionTemplate
        {
            get;
            set;
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Chooses by runtime class with "is", so a subclass of an action type gets that type's
        /// template. The checks run top to bottom and the first match wins.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is TimelineEditorActionNone)
            {
                return this.NoneActionTemplate;
            }

            if (item is TimelineEditorActionSetInterval)
            {
                return this.SetIntervalActionTemplate;
            }

            if (item is TimelineEditorActionAsFastAsPossible)
            {
                return this.AsFastAsPossibleActionTemplate;
            }

            if (item is TimelineEditorActionTrigger)
            {
                return this.TriggerActionTemplate;
            }

            if (item is TimelineEditorActionPause)
            {
                return this.PauseActionTemplate;
            }

            // A null item or an unlisted action class reaches the base selector, which returns
            // null.
            return base.SelectTemplate(item, container);
        }
        #endregion
    }


    /// <summary>
    /// This class selects a template which corresponds to the selected Intensity/Ratio mode type. The template is used
    /// to present mode specific parameters, if any.
    /// </summary>
    public class TimelineEditorModeTemplateSelector : DataTemplateSelector
    {
        #region Properties

        /// <summary>
        /// Each template is a plain auto-property, and one left unset makes SelectTemplate return
        /// null for that mode.
        /// </summary>
        public DataTemplate AfterDelayModeTemplate
        {
            get;
            set;
        }

        public DataTemplate OnExperimentStartModeTemplate
        {
            get;
            set;
        }

        public DataTemplate OnExperimentStopModeTemplate
        {
            get;
            set;
        }


        public DataTemplate OnIntensityModeTemplate
        {
            get;
            set;
        }

        public DataTemplate OnPreviousPhaseStopModeTemplate
        {
            get;
            set;
        }

        public DataTemplate OnNextPhaseStartModeTemplate
        {
            get;
            set;
        }

        public DataTemplate OnRatioModeTemplate
        {
            get;
            set;
        }

        public DataTemplate OnTemperatureModeTemplate
        {
            get;
            set;
        }
        public DataTemplate OnTriggerModeTemplate
        {
            get;
            set;
        }

        public DataTemplate TimeOfDayModeTemplate
        {
            get;
            set;
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Uses the same first-match class test as the action selector, over nine phase-mode
        /// classes. A null item or an unlisted mode falls through to the base selector.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is TimeLineEditorPhaseModeAfterDelay)
            {
                return this.AfterDelayModeTemplate;
            }

            if (item is TimeLineEditorPhaseModeOnExperimentStart)
            {
                return this.OnExperimentStartModeTemplate;
            }

            if (item is TimeLineEditorPhaseModeOnExperimentStop)
            {
                return this.OnExperimentStopModeTemplate;
            }

            if (item is TimeLineEditorPhaseModeOnIntensity)
            {
                return this.OnIntensityModeTemplate;
            }

            if (item is TimeLineEditorPhaseModeOnPreviousPhaseStop)
            {
                return this.OnPreviousPhaseStopModeTemplate;
            }

            if (item is TimeLineEditorPhaseModeOnNextPhaseStart)
            {
                return this.OnNextPhaseStartModeTemplate;
            }

            if (item is TimeLineEditorPhaseModeOnRatio)
            {
                return this.OnRatioModeTemplate;
            }

            if (item is TimeLineEditorPhaseModeOnTemperature)
            {
                return this.OnTemperatureModeTemplate;
            }

            if (item is TimeLineEditorPhaseModeOnTrigger)
            {
                return this.OnTriggerModeTemplate;
            }
            return base.SelectTemplate(item, container);
        }
        #endregion
    }


    /// <summary>
    /// Multi-binding converter with up to three values. values[0] is the icon name, values[1] is
    /// the preferred Brush or Color, and values[2] is the fallback, used only when values[1] is
    /// null or DependencyProperty.UnsetValue.
    /// </summary>
    public class TLEIconNameToIconConverter : IMultiValueConverter
    {

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or empty values array, or a missing or empty icon name, gives null.
            if (values != null && values.Length > 0)
            {
                string iconName = values[0] as string;
                if (!String.IsNullOrEmpty(iconName))
                {
                    // If CreateIcon's result is not a ContentControl, the "as" cast makes it null.
                    // That null is returned, and no coloring is attempted.
                    ContentControl control = ResourceLocator.CreateIcon(iconName) as ContentControl;
                    // Coloring is tried only when at least a second value was supplied. With just
                    // the name, the icon keeps its default look.
                    if (control != null && values.Length > 1)
                    {
                        Brush brush = null;
                        // WPF passes UnsetValue for a binding that could not resolve, so it is
                        // treated like null and the third value is tried.
                        if (values[1] != null && values[1] != DependencyProperty.UnsetValue)
                        {
                            brush = TryGetBrush(values[1]);
                        }
                        else if (values.Length > 2)
                        {
                            brush = TryGetBrush(values[2]);
                        }

                        // When neither slot holds a Brush or Color, the icon keeps its default
                        // Foreground and Tag.
                        if (brush != null)
                        {
                            control.Foreground = brush;
                            // we just store brush in tag and overwrite the datatrigger defaults for "Tag" BUG 13179
                            control.Tag = brush;
                        }
                    }

                    return control;
                }
            }

            return null;
        }

        /// <summary>
        /// One-way converter: converting back always returns null rather than throwing.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        /// <summary>
        /// Returns a Brush unchanged, wraps a Color in a new SolidColorBrush and returns null for
        /// any other type.
        /// </summary>
        private static Brush TryGetBrush(object value)
        {
            Brush brush = value as Brush;

            if (brush == null && value is Color)
            {
                brush = new SolidColorBrush((Color)value);
                // Freezing makes the new brush immutable, so WPF need not track changes on it and
                // it can be used from any thread.
                brush.Freeze();
            }

            return brush;
        }
    }


    /// <summary>
    /// Converter to determine the availability of the ROI manager buttons.
    /// </summary>
    public class TLEPhaseModeToROICtrlVisibilityConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Shared instance so every binding can reuse one stateless converter.
        /// </summary>
        public static TLEPhaseModeToROICtrlVisibilityConverter Instance = new TLEPhaseModeToROICtrlVisibilityConverter();

        #region IValueConverter Members

        /// <summary>
        /// Of the listed phase modes, only OnIntensity and OnRatio give Visible, and every other
        /// mode, listed or not, gives Collapsed. Outside ZenApplication the result is false.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (System.Windows.Application.Current == null || !(System.Windows.Application.Current.GetType() == typeof(Zenlelio.Micro.Application.ZenApplication)))
            {
                return false;
            }
            // The value must be a TimeLineEditorPhaseMode or null, and any other type throws here.
            // A null value matches no branch and ends at Collapsed.
            TimeLineEditorPhaseMode phaseMode = (TimeLineEditorPhaseMode)value;

            if (phaseMode is TimeLineEditorPhaseModeAfterDelay)
            {
                return Visibility.Collapsed;
            }

            if (phaseMode is TimeLineEditorPhaseModeOnExperimentStart)
            {
                return Visibility.Collapsed;
            }

            if (phaseMode is TimeLineEditorPhaseModeOnExperimentStop)
            {
                return Visibility.Collapsed;
            }

            if (phaseMode is TimeLineEditorPhaseModeOnIntensity)
            {
                return Visibility.Visible;
            }

            if (phaseMode is TimeLineEditorPhaseModeOnPreviousPhaseStop)
            {
                return Visibility.Collapsed;
            }

            if (phaseMode is TimeLineEditorPhaseModeOnNextPhaseStart)
            {
                return Visibility.Collapsed;
            }

            if (phaseMode is TimeLineEditorPhaseModeOnRatio)
            {
                return Visibility.Visible;
            }

            if (phaseMode is TimeLineEditorPhaseModeOnTemperature)
            {
                return Visibility.Collapsed;
            }

            if (phaseMode is TimeLineEditorPhaseModeOnTrigger)
            {
                return Visibility.Collapsed;
            }

            // Catch-all for null and any phase-mode class not tested above.
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("Cannot convert back");

        }
        #endregion
    }

    /// <summary>
    /// Converter to determine the availability of the ROI ratio manager buttons.
    /// </summary>
    public class TLEPhaseModeToROIRatioCtrlVisibilityConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Shared instance so every binding can reuse one stateless converter.
        /// </summary>
        public static TLEPhaseModeToROIRatioCtrlVisibilityConverter Instance = new TLEPhaseModeToROIRatioCtrlVisibilityConverter();

        #region IValueConverter Members

        /// <summary>
        /// Same checks as TLEPhaseModeToROICtrlVisibilityConverter except for OnRatio, so here
        /// OnIntensity is the only mode that gives Visible.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (System.Windows.Application.Current == null || !(System.Windows.Application.Current.GetType() == typeof(Zenlelio.Micro.Application.ZenApplication)))
            {
                return false;
            }

            // The value must be a TimeLineEditorPhaseMode or null, and any other type throws here.
            // A null value ends at Collapsed.
            TimeLineEditorPhaseMode phaseMode = (TimeLineEditorPhaseMode)value;

            if (phaseMode is TimeLineEditorPhaseModeAfterDelay)
            {
                return Visibility.Collapsed;
            }

            if (phaseMode is TimeLineEditorPhaseModeOnExperimentStart)
            {
                return Visibility.Collapsed;
            }

            if (phaseMode is TimeLineEditorPhaseModeOnExperimentStop)
            {
                return Visibility.Collapsed;
            }

            if (phaseMode is TimeLineEditorPhaseModeOnIntensity)
            {
                return Visibility.Visible;
            }

            if (phaseMode is TimeLineEditorPhaseModeOnPreviousPhaseStop)
            {
                return Visibility.Collapsed;
            }

            if (phaseMode is TimeLineEditorPhaseModeOnNextPhaseStart)
            {
                return Visibility.Collapsed;
            }

            // OnRatio is Collapsed here, where the ROI manager converter makes it Visible.
            if (phaseMode is TimeLineEditorPhaseModeOnRatio)
            {
                return Visibility.Collapsed;
            }

            if (phaseMode is TimeLineEditorPhaseModeOnTemperature)
            {
                return Visibility.Collapsed;
            }

            if (phaseMode is TimeLineEditorPhaseModeOnTrigger) 
            {
                return Visibility.Collapsed;
            }

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("Cannot convert back");

        }
        #endregion
    }

}
