/*
 * Shows the capture mode panel and rebuilds a list box of fast-capture validation results each
 * time the view model reports a new ValidationData. On load the control takes the
 * AcquisitionModeViewModel from a TransactedExperimentViewModel DataContext and subscribes to its
 * PropertyChanged event, and on unload it unsubscribes again. The calibration combo box passes the
 * file name of the chosen dual-camera calibration to the camera view model. The converters in this
 * file turn a validation state into a status icon, an imaging device collection into a visibility,
 * and a set of bools into a margin.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Resources;
using Zenlelio.Micro.Resources.Icons;

using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.Devices.Cameras.ViewModels;
using System.Windows.Data;
using System.Globalization;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.CoreControls;


namespace Zenlelio.Micro.Acquisition.Controls
{
    #region AcquisitionModeControl

    [SupportsAdvancedMode(true)]
    public partial class AcquisitionModeControl : ExtendedUserControl
    {
        /// <summary>
        /// The view model this control is currently subscribed to, kept so that OnLoaded and
        /// OnUnloaded can detach from that same instance even if DataContext has changed since.
        /// </summary>
        private AcquisitionModeViewModel acquisitionModeViewModel = null;

        #region dependency properties

        /// <summary>
        /// All six visibility properties default to true, so every camera section stays visible
        /// unless a host explicitly sets one to false.
        /// </summary>
        public static readonly DependencyProperty IsCameraControlVisibleProperty =
            DependencyProperty.Register("IsCameraControlVisible", typeof(bool), typeof(AcquisitionModeControl), new UIPropertyMetadata(true));

        public static readonly DependencyProperty IsCameraWhiteBalanceControlVisibleProperty =
            DependencyProperty.Register("IsCameraWhiteBalanceControlVisible", typeof(bool), typeof(AcquisitionModeControl), new UIPropertyMetadata(true));

        public static readonly DependencyProperty IsCameraAcquisitionROIControlVisibleProperty =
            DependencyProperty.Register("IsCameraAcquisitionROIControlVisible", typeof(bool), typeof(AcquisitionModeControl), new UIPropertyMetadata(true));

        public static readonly DependencyProperty IsCameraPostProcessingControlVisibleProperty =
            DependencyProperty.Register("IsCameraPostProcessingControlVisible", typeof(bool), typeof(AcquisitionModeControl), new UIPropertyMetadata(true));

        public static readonly DependencyProperty IsCameraMiscControlVisibleProperty =
            DependencyProperty.Register("IsCameraMiscControlVisible", typeof(bool), typeof(AcquisitionModeControl), new UIPropertyMetadata(true));

        public static readonly DependencyProperty IsCameraExtraControlVisibleProperty =
            DependencyProperty.Register("IsCameraExtraControlVisible", typeof(bool), typeof(AcquisitionModeControl), new UIPropertyMetadata(true));

        #endregion

        #region ctor

        public AcquisitionModeControl()
        {
            InitializeComponent();
        }

        #endregion

        #region public properties

        public bool IsCameraControlVisible
        {
            get { return (bool)GetValue(IsCameraControlVisibleProperty); }
            set { SetValue(IsCameraControlVisibleProperty, value); }
        }

        public bool IsCameraWhiteBalanceControlVisible
        {
            get { return (bool)GetValue(IsCameraWhiteBalanceControlVisibleProperty); }
            set { SetValue(IsCameraWhiteBalanceControlVisibleProperty, value); }
        }

        public bool IsCameraAcquisitionROIControlVisible
        {
            get { return (bool)GetValue(IsCameraAcquisitionROIControlVisibleProperty); }
            set { SetValue(IsCameraAcquisitionROIControlVisibleProperty, value); }
        }

        public bool IsCameraPostProcessingControlVisible
        {
            get { return (bool)GetValue(IsCameraPostProcessingControlVisibleProperty); }
            set { SetValue(IsCameraPostProcessingControlVisibleProperty, value); }
        }

        public bool IsCameraMiscControlVisible
        {
            get { return (bool)GetValue(IsCameraMiscControlVisibleProperty); }
            set { SetValue(IsCameraMiscControlVisibleProperty, value); }
        }

        public bool IsCameraExtraControlVisible
        {
            get { return (bool)GetValue(IsCameraExtraControlVisibleProperty); }
            set { SetValue(IsCameraExtraControlVisibleProperty, value); }
        }

        #endregion

        #region private event hander methods

        /// <summary>
        /// Loaded can fire more than once for the same control, so the handler first detaches from
        /// the previous view model and then attaches to whichever one the current DataContext
        /// holds. If DataContext is not a TransactedExperimentViewModel, the field keeps the old
        /// reference but no handler stays attached.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Remove and add PropertyChanged we always have just 1 event handler
            if (acquisitionModeViewModel != null)
            {
                acquisitionModeViewModel.PropertyChanged -= AcquisitionModeViewModel_PropertyChanged;
            }

            if (DataContext is TransactedExperimentViewModel transactedExperiment)
            {               
                acquisitionModeViewModel = transactedExperiment.AcquisitionModeViewModel;

                if (acquisitionModeViewModel != null)
                {        
                    // Remove AcquisitionModeViewModel_PropertyChanged if already attached
                    acquisitionModeViewModel.PropertyChanged -= AcquisitionModeViewModel_PropertyChanged;
                    // The list box is not rebuilt here; it changes only when the view model next
                    // raises ValidationData, so items from an earlier load stay until then.
                    acquisitionModeViewModel.PropertyChanged += AcquisitionModeViewModel_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Detaching stops the view model from calling into, and keeping alive, a control that has
        /// left the tree; the field is not cleared, which is harmless because the next OnLoaded
        /// detaches before attaching.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (acquisitionModeViewModel != null)
            {
                acquisitionModeViewModel.PropertyChanged -= AcquisitionModeViewModel_PropertyChanged;
            }
        }

        #endregion        

        #region CalibrationSelectionComboBox event handlers

        /// <summary>
        /// Acts only when the combo box's DataContext is a CameraViewModel and something was added
        /// to the selection; clearing the selection leaves AddedItems empty and does nothing. Only
        /// the Filename of the chosen DualCameraCalibrationInfo is passed on.
        /// </summary>
        private void CalibrationSelectionComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var calibrationSelectionCombobox = sender as ComboBox;
            var cameraViewModel = calibrationSelectionCombobox.DataContext as CameraViewModel;

            if (cameraViewModel is object && e.AddedItems.Count > 0)
            {
                cameraViewModel.SetDualCameraCalibration(((DualCameraCalibrationInfo)e.AddedItems[0]).Filename);
            }
        }

        #endregion

        #region AcquisitionModeViewModel event handlers

        /// <summary>
        /// Every other property change is ignored; nameof keeps the compared name in step with the
        /// property if it is renamed.
        /// </summary>
        private void AcquisitionModeViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(AcquisitionModeViewModel.ValidationData))
            {
                UpdateValidationListBox();
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Clears and refills the list in a fixed order: with no view model it returns without
        /// clearing; with no ValidationData it leaves the list empty. If fast capture counts as
        /// possible, it shows a single success row and stops; otherwise it adds an optional row
        /// with the begin and do error texts, then one row for each component whose requested and
        /// calculated trigger modes differ.
        /// </summary>
        private void UpdateValidationListBox()
        {
            // Becomes true only when the result is FastAcqImpossible and every component has one
            // of the three accepted trigger mode pairs.
            bool fastAcqAlmostValid = false;

            if (acquisitionModeViewModel is null) { return; }
            validationListBox.Items.Clear();
            if (acquisitionModeViewModel.ValidationData is null) { return; }

            // Example: components (requested AuxTrigger, calculated ExternalTrigger) and
            // (ExternalTrigger, ExternalTrigger) give true; adding (ExternalTrigger, AuxTrigger)
            // gives false. An empty ComponentsValidations skips the loop, so the flag stays false
            // and the result is not treated as almost valid.
            if (acquisitionModeViewModel.ValidationData.Result == ExperimentValidationResult.FastAcqImpossible)
            {
                foreach (var component in acquisitionModeViewModel.ValidationData.ComponentsValidations)
                {
                    // Accepted pairs are External to External, Aux to External and Aux to Aux; any
                    // other pair, including requested ExternalTrigger with calculated AuxTrigger,
                    // fails.
                    if ((component.RequestedTriggerMode == ExperimentTriggerMode.External && component.CalculatedTriggerMode == ExperimentTriggerMode.External)
                        || (component.RequestedTriggerMode == ExperimentTriggerMode.AuxTrigger && component.CalculatedTriggerMode == ExperimentTriggerMode.External)
                        || (component.RequestedTriggerMode == ExperimentTriggerMode.AuxTrigger && component.CalculatedTriggerMode == ExperimentTriggerMode.AuxTrigger))
                        fastAcqAlmostValid = true;
                    else
                    {
                        // One failing component rules out the whole set, so the flag is reset and
                        // the loop stops; an earlier true can no longer leak through.
                        fastAcqAlmostValid = false;
                        break;
                    }
                }
            }

            // In the success or almost-valid case only the success row is shown; the return below
            // skips the error texts and the component rows, so an accepted mismatch such as Aux to
            // External is never listed.
            if (acquisitionModeViewModel.ValidationData.Result == ExperimentValidationResult.Valid
                || fastAcqAlmostValid) 
            {
                StackPanel validationStackPanelItemOK = new StackPanel();
                StatusOK statusOKIcon = new StatusOK();
                Viewbox dianoseIconTwoViewBox = new Viewbox();
                // Every text in the rows shares the width 285 so that the rows line up in the list
                // box.
                TextBlock successText = new TextBlock
                {
                    Text = Localizer.Instance.GetGroupedString("AcquisitionModeControl", "FastAcqValidationSuccess", "Success"),
                    Margin = new Thickness() { Left = 3 },
                    VerticalAlignment = VerticalAlignment.Center,
                    Width = 285
                };
                // TryFindResource returns null when "TextBlockStyle" is not found, so the cast
                // gives null and the default text style applies; the new element has no parent
                // yet, so the lookup cannot reach this control's own resources.
                successText.Style = (Style)successText.TryFindResource("TextBlockStyle");

                // The Viewbox scales the icon to at most 15 pixels high so that it fits a single
                // line of text.
                dianoseIconTwoViewBox.Child = statusOKIcon;
                dianoseIconTwoViewBox.MaxHeight = 15;
                dianoseIconTwoViewBox.VerticalAlignment = VerticalAlignment.Center;
                dianoseIconTwoViewBox.HorizontalAlignment = HorizontalAlignment.Center;
                dianoseIconTwoViewBox.Margin = new Thickness(6);
                validationStackPanelItemOK.Orientation = Orientation.Horizontal;
                validationStackPanelItemOK.Margin = new Thickness { Left = 3, Right = 3 };
                validationStackPanelItemOK.Children.Add(dianoseIconTwoViewBox);
                validationStackPanelItemOK.Children.Add(successText);
                validationListBox.Items.Add(validationStackPanelItemOK);
                return;
            }

            // One row holds both descriptions, Begin above Do, and is added whenever at least one
            // is non-empty.
            if (string.IsNullOrEmpty(acquisitionModeViewModel.ValidationData.BeginValidationErrorDescription) is false
                || string.IsNullOrEmpty(acquisitionModeViewModel.ValidationData.DoValidationErrorDescription) is false)
            {
                StackPanel messageStackPanel = new StackPanel();
                StackPanel validationStackPanelItemError = new StackPanel();
                GeneralSystemInformation exclamationCircleIconTwo = new GeneralSystemInformation();
                Viewbox diagnoseIconFourViewBox = new Viewbox();

                // This icon is taller and top-aligned so that it sits beside the first line of
                // wrapping, multi-line error text.
                diagnoseIconFourViewBox.Child = exclamationCircleIconTwo;
                diagnoseIconFourViewBox.MaxHeight = 20;
                diagnoseIconFourViewBox.VerticalAlignment = VerticalAlignment.Top;
                diagnoseIconFourViewBox.HorizontalAlignment = HorizontalAlignment.Center;
                diagnoseIconFourViewBox.Margin = new Thickness(6, 3, 6, 6);
                validationStackPanelItemError.Orientation = Orientation.Vertical;

                if (string.IsNullOrEmpty(acquisitionModeViewModel.ValidationData.BeginValidationErrorDescription) is false)
                {
                    TextBlock beginValidationErrorText = new TextBlock()
                    {
                        Text = acquisitionModeViewModel.ValidationData.BeginValidationErrorDescription,
                        TextWrapping = TextWrapping.Wrap,
                        Width = 285
                    };
                    beginValidationErrorText.Style = (Style)beginValidationErrorText.TryFindResource("TextBlockStyle");
                    validationStackPanelItemError.Children.Add(beginValidationErrorText);
                }

                if (string.IsNullOrEmpty(acquisitionModeViewModel.ValidationData.DoValidationErrorDescription) is false)
                {
                    TextBlock doValidationErrorText = new TextBlock()
                    {
                        Text = acquisitionModeViewModel.ValidationData.DoValidationErrorDescription,
                        TextWrapping = TextWrapping.Wrap,
                        Width = 285
                    };
                    doValidationErrorText.Style = (Style)doValidationErrorText.TryFindResource("TextBlockStyle");
                    validationStackPanelItemError.Children.Add(doValidationErrorText);
                }

                messageStackPanel.Orientation = Orientation.Horizontal;
                messageStackPanel.Margin = new Thickness { Left = 3, Right = 3 };
                messageStackPanel.Children.Add(diagnoseIconFourViewBox);
                messageStackPanel.Children.Add(validationStackPanelItemError);
                // Added before the component rows, so the general errors always appear at the top
                // of the list.
                validationListBox.Items.Add(messageStackPanel);
            }

            // Only components whose requested mode differs from the calculated one get a row.
            // Example: FastAcqImpossible with (ExternalTrigger, AuxTrigger) and (AuxTrigger,
            // AuxTrigger) fails the almost-valid check, and only the first component is listed.
            foreach (var component in acquisitionModeViewModel.ValidationData.ComponentsValidations)
            {
                if (component.RequestedTriggerMode != component.CalculatedTriggerMode)
                {
                    StackPanel validationMessageStackPanel = new StackPanel();
                    StackPanel validationStackPanelItem = new StackPanel();
                    GeneralSystemInformation exclamationCircleIcon = new GeneralSystemInformation();
                    Viewbox diagnoseIconThreeViewBox = new Viewbox();

                    TextBlock componentNameText = new TextBlock
                    { 
                        Text = component.ComponentName,
                        Margin = new Thickness() { Top = 4, Left = 3 },
                        Width = 285
                    };
                    componentNameText.Style = (Style)componentNameText.TryFindResource("TextBlockStyle");

                    TextBlock reasonText = new TextBlock
                    { 
                        TextWrapping = TextWrapping.Wrap,
                        Width = 285
                    };
                    reasonText.Style = (Style)reasonText.TryFindResource("TextBlockStyle");

                    // When Reason is null or empty, the string form of the component's Result is
                    // shown instead, so every listed component has some explanation.
                    if (string.IsNullOrEmpty(component.Reason))
                    {
                        reasonText.Text = component.Result.ToString(); 
                    }
                    else
                    {
                        reasonText.Text = component.Reason;
                    }

                    validationStackPanelItem.Orientation = Orientation.Vertical;
                    validationStackPanelItem.Children.Add(componentNameText);
                    validationStackPanelItem.Children.Add(reasonText);

                    diagnoseIconThreeViewBox.Child = exclamationCircleIcon;
                    diagnoseIconThreeViewBox.MaxHeight = 20;
                    diagnoseIconThreeViewBox.VerticalAlignment = VerticalAlignment.Top;
                    diagnoseIconThreeViewBox.HorizontalAlignment = HorizontalAlignment.Center;
                    diagnoseIconThreeViewBox.Margin = new Thickness(6);

                    validationMessageStackPanel.Orientation = Orientation.Horizontal;
                    validationMessageStackPanel.Margin = new Thickness { Left = 3, Right = 3 };
                    validationMessageStackPanel.Children.Add(diagnoseIconThreeViewBox);
                    validationMessageStackPanel.Children.Add(validationStackPanelItem);
                    validationListBox.Items.Add(validationMessageStackPanel);
                }
            }
        }
        #endregion
    }
    #endregion

    #region AcquisitionModeValidationStateToIconConverter

    /// <summary>
    /// Turns the value's string form into an AcquisitionModeValidationState, with Unknown passed as
    /// the fallback. Ok gives a new StatusOK icon and Error a new StatusError icon; anything else
    /// gives null, so no icon is shown. A new icon is created on each call because a WPF element
    /// can have only one parent.
    /// </summary>
    public class ValidationStateToIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            AcquisitionModeValidationState validationState = PropertyConverter.GetEnumFromString<AcquisitionModeValidationState>(value.ToString(), AcquisitionModeValidationState.Unknown);

            switch (validationState)
            {
                case AcquisitionModeValidationState.Ok:
                    return new StatusOK();
                case AcquisitionModeValidationState.Error:
                    return new StatusError();
                case AcquisitionModeValidationState.Unknown:
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns the value unchanged, so this converter is only meaningful in one direction.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }

    #endregion

    #region ComboBoxItemsToVisibilityConverter

    /// <summary>
    /// Converts items count of an ObservableCollection to Visibility for showing a ComboBox
    /// </summary>
    public class ComboBoxItemsToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Visible only for an ObservableCollection of ImagingDevice holding more than one item:
        /// one camera gives Collapsed and two give Visible. Null or any other type also collapses,
        /// so the combo box shows only when there is a choice to make.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var itemsList = value as System.Collections.ObjectModel.ObservableCollection<ImagingDevice>;
            if (itemsList != null && itemsList.Count > 1)
            {
                return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }

    #endregion

    #region MultiBoolVisibilityToMarginConverter

    /// <summary>
    /// Converts PropertyChanged and bool-Buffer Array to Margin
    /// </summary>
    public class MultiBoolVisibilityToMarginConverter : IMultiValueConverter
    {
        /// <summary>
        /// ORs the bools from index 1 onward and returns the converter parameter when any of them
        /// is true; otherwise it returns a zero Thickness. Example: [x, false, true] with a
        /// parameter returns that parameter. Null or empty values, a null parameter, or a non-bool
        /// entry, whose cast throws and is caught, all give zero.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values != null && values.Length > 0 && parameter != null)
            {
                bool hasBufferActivated = false;
                try
                {
                    // Index 0 is never read; that binding only makes the converter run again when
                    // it changes.
                    for (int i = 1; i < values.Length; i++)
                    {
                        // UnsetValue appears while a binding cannot yet supply a value, and
                        // skipping it avoids a failed cast to bool.
                        if (values[i] != System.Windows.DependencyProperty.UnsetValue)
                            hasBufferActivated |= (bool)values[i];
                    }

                    // The parameter is returned as given, not converted to a Thickness here.
                    return (hasBufferActivated) ? parameter : new Thickness { Left = 0, Right = 0, Top = 0, Bottom = 0 };
                }
                catch (Exception)
                {
                    return new Thickness { Left = 0, Right = 0, Top = 0, Bottom = 0 };
                }
            }
            else
                return new Thickness { Left = 0, Right = 0, Top = 0, Bottom = 0 };
        }

        /// <summary>
        /// Throws, so every binding that uses this converter must be one-way.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    #endregion
}
