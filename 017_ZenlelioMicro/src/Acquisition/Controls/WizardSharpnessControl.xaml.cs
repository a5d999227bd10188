/*
 * Code-behind for the sharpness page, which hosts the focus strategy list and a combo box of
 * strategy types. Two one-way converters below turn a strategy type into a visibility and a label
 * text for the parameter field. This control and its nested FocusStrategiesControl both act on the
 * FocusMapViewModel in DataContext. Picking a type refreshes the view model's current parameter.
 * The Add button creates a strategy and ends the adding mode that the list's New command started.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Diagnostics;
using System;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for WizardSharpnessControl.xaml
    /// </summary>
    public partial class ScanProfileWizardSharpnessControl : ExtendedUserControl
    {
        /// <summary>
        /// Built once per control from the enum's values. The combo box binds to it by element
        /// name, not through DataContext.
        /// </summary>
        MetadataListItemCollection focusPointStrategyTypeCollection = MetadataListItemCollection.ForEnum(typeof(FocusPointStrategyTypes));
        public MetadataListItemCollection FocusPointStrategyTypeCollection
        {
            get
            {
                return this.focusPointStrategyTypeCollection;
            }
        }

        public ScanProfileWizardSharpnessControl()
        {
            this.InitializeComponent();
            ObjectObserver.Instance.Register(this);

            // Subscribed after InitializeComponent, because the focusPointStrategy field is only
            // set there.
            this.focusPointStrategy.SelectionChanged += this.FocusPointStrategySelectionChanged;
        }

        private void FocusPointStrategySelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FocusMapViewModel viewModel = this.DataContext as FocusMapViewModel;
            if (viewModel != null)
            {
                // Gets the parameter for the view model's current strategy and stores it back, so
                // the parameter field follows the new selection.
                viewModel.FocusPointStrategyParameter = viewModel.GetCurrentStrategyParameter();
            }
        }

        private void ButtonAddClick(object sender, RoutedEventArgs e)
        {
            FocusMapViewModel viewModel = this.DataContext as FocusMapViewModel;
            if (viewModel != null)
            {
                // The strategy is added first, and IsAddingMode is cleared only after it exists.
                viewModel.AddNewFocusPointStrategy();
                viewModel.IsAddingMode = false;
            }
        }
    }


    internal class StrategyTypeToParameterVisibilityConverter
        : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed FocusPointStrategyTypes, or this unboxing cast throws (for
            // example on null or any other type).
            FocusPointStrategyTypes pointingStrategy = (FocusPointStrategyTypes)value;
            // Types not listed below get Hidden, which keeps the field's layout space instead of
            // collapsing it.
            Visibility visible = Visibility.Hidden;

            switch (pointingStrategy)
            {
                case FocusPointStrategyTypes.OnionSkinFocusPointStrategy:
                case FocusPointStrategyTypes.FocusPointDensityStrategy:
                case FocusPointStrategyTypes.EveryNthRowAndColumnFocusPointStrategy:
                case FocusPointStrategyTypes.FixedNumberOfPointsFocusPointStrategy:
                case FocusPointStrategyTypes.GridFocusPointStrategy:
                    visible = Visibility.Visible;
                    break;
            }
            return visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way bindings can use this converter.
            throw new NotImplementedException("Back-Conversion not implemented");
        }
    }


    internal class StrategyTypeToParameterNameConverter
        : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            FocusPointStrategyTypes pointingStrategy = (FocusPointStrategyTypes)value;
            // Types without a case get an empty label. These are the same types that the
            // visibility converter above leaves Hidden.
            string parameterName = string.Empty;

            switch (pointingStrategy)
            {
                case FocusPointStrategyTypes.FocusPointDensityStrategy:
                    parameterName = "Density (0...1) :";
                    break;
                case FocusPointStrategyTypes.EveryNthRowAndColumnFocusPointStrategy:
                    parameterName = "N:";
                    break;
                case FocusPointStrategyTypes.FixedNumberOfPointsFocusPointStrategy:
                    parameterName = "Number of points:";
                    break;
                case FocusPointStrategyTypes.GridFocusPointStrategy:
                    parameterName = "Grid cell size:";
                    break;
                case FocusPointStrategyTypes.OnionSkinFocusPointStrategy:
                    // Uses the same label text as ImageDensity.
                    parameterName = "Density (0...1) :";
                    break;
            }
            return parameterName;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException("Back-Conversion not implemented");
        }
    }
}
