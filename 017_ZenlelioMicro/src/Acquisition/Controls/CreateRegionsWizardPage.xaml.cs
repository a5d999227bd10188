/*
 * Converts FocusPointStrategyTypes values to fixed English display labels and back for bindings.
 * Convert switches over seven strategies. ConvertBack accepts either the enum itself or a label
 * string and hands strings to FocusPointStrategyConverter.Parse, along with CenterOfGravity.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Zenlelio.Micro.Acquisition.Wizards;

namespace Zenlelio.Micro.Acquisition.Controls
{
    #region FocusPointNameConverter
    /// <summary>
    /// Value converter from FocusPointStrategyTypes to string.
    /// </summary>
    internal class FocusPointStrategyNameConverter : IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed FocusPointStrategyTypes, and null or any other type throws
            // on this unboxing cast.
            FocusPointStrategyTypes strategyCode = (FocusPointStrategyTypes)value;
            // Any enum value not listed in the switch keeps this empty string as its label.
            string convertedValue = String.Empty;
            switch (strategyCode)
            {
                case FocusPointStrategyTypes.FocusPointDensityStrategy:
                    convertedValue = "Density";
                    break;
                case FocusPointStrategyTypes.EveryNthRowAndColumnFocusPointStrategy:
                    convertedValue = "Every Nth tile";
                    break;
                case FocusPointStrategyTypes.FixedNumberOfPointsFocusPointStrategy:
                    convertedValue = "Number of points";
                    break;
                case FocusPointStrategyTypes.GridFocusPointStrategy:
                    convertedValue = "Grid cell size";
                    break;
                case FocusPointStrategyTypes.OnionSkinFocusPointStrategy:
                    convertedValue = "Onion skin";
                    break;
                case FocusPointStrategyTypes.CenterOfGravityFocusPointStrategy:
                    convertedValue = "Center of gravity";
                    break;
                case FocusPointStrategyTypes.EveryTileFocusPointStrategy:
                    convertedValue = "Every tile";
                    break;
            }
            return convertedValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // An enum value needs no parsing and is returned unchanged.
            if (value is FocusPointStrategyTypes)
            {
                return value;
            }

            // Any other value must be a string or null, and other types throw on this cast.
            string displayString = (string)value;
            return FocusPointStrategyConverter.Parse(displayString, FocusPointStrategyTypes.CenterOfGravityFocusPointStrategy);
        }
        #endregion
    }
    #endregion
}
