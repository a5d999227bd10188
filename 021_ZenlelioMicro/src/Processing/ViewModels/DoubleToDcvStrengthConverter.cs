/*
 * Maps deconvolution strengths to slider positions and back: "Beta" uses a logarithmic scale, "NN"
 * a linear one, and any other parameter passes the value through unchanged.
 */
using System;
using System.Windows.Data;
using Zenlelio.Micro.Utilities;
using System.Globalization;


namespace Zenlelio.Micro.Processing.ViewModels
{
    public class DoubleToDcvStrengthConverter : IValueConverter
    {
        #region Fields
        private const double betaRange = 4.5;
        #endregion

        #region Public methods
        public object Convert(object value, Type targetType, object parameter,
                              CultureInfo culture)
        {
            double doubleValue = ObjectToConverters.ObjectToDouble(value);
			if (parameter.ToString() == "Beta")
			{
				// Example: 0.001 gives log10 of -3, then 2.5 / 4.5 - 0.5 ≈ 0.056; a value of zero
				// gives positive infinity.
				value = -(Math.Log(doubleValue) / System.Math.Log(10) + 0.5) / betaRange - 0.5;
			}
			else if (parameter.ToString() == "NN")
			{
				value = doubleValue*2-0.5;
			}

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  CultureInfo culture)
        {
            double doubleValue = ObjectToConverters.ObjectToDouble(value);
			if (parameter.ToString() == "Beta")
			{
				// Inverse of Convert: 0.056 gives 0.556 × 4.5 ≈ 2.5, so the result is 10 to the
				// power -3.
				value = Math.Pow(10, -(0.5 + (doubleValue + 0.5) * betaRange));
				
			}
			else if (parameter.ToString() == "NN")
			{
				// Inverse of the NN mapping, so 7.5 returns 4.
				value = (doubleValue + 0.5)/2;
			}

			return value;

        }
		
        #endregion
    }
} // Zenlelio.Micro.Processing.ViewModels
