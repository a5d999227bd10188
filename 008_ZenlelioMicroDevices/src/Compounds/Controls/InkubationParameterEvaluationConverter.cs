/*
 * Turns a setpoint, a measured value and an optional warning flag from a multi-binding into a
 * brush or a Visibility, chosen by the converter parameter string. Temperature and CO2/O2 readings
 * each use their own allowed deviation, read from options with a default of 0.1. Warning colours
 * and warning indicators appear when the reading lies outside setpoint ± deviation and the flag is
 * set. Ok indicators appear when the reading is inside the band and the flag is set. Converting
 * back is not supported.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Media;
using System.Globalization;

namespace Zenlelio.Micro.Devices.Compounds.Controls
{
	public class InkubationParameterEvaluationConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			double temperatureDeviation = Micro.Options.Instance.GetValue("MaximumTemperatureDeviation", 0.1);
			double CO2AndO2ConcentrationDeviation = Micro.Options.Instance.GetValue("MaximumCO2AndO2ConcentrationDeviation", 0.1);

			// With fewer than two bound values the result is null rather than a brush or a
			// Visibility.
			if (values == null || values.Length < 2)
				return null;

			// which operation we want to perform
			string op = string.Empty;

			if (parameter != null)
			{
				op = parameter.ToString();
			}

			// A missing or non-double setpoint stays at -1.0. The measured value may arrive as an
			// Int32 as well as a double.
			double setPoint = -1.0;
			if (values.Length > 0)
			{
				if (values[0] is Double)
				{
					setPoint = (double)values[0];
				}
			}

			double actuallMeasured = -1.0;
			if (values.Length > 1)
			{
				if (values[1] is Double || values[1] is Int32)
				{
					actuallMeasured = System.Convert.ToDouble(values[1], CultureInfo.InvariantCulture);
				}
			}

			// additional status information regarding ok / warning
			bool warning = false;
			if (values.Length > 2)
			{
				if (values[2] is Boolean)
				{
					warning = (bool)values[2];
				}
			}

			if (op == "getTemperatureWarningColor")
			{
				// Example with setpoint 37.0 and deviation 0.1: 37.15 with the flag set gives red,
				// and 36.85 gives blue. A reading of 37.05, or any reading with the flag cleared,
				// gives transparent.
				if (actuallMeasured > setPoint + temperatureDeviation)
				{
					if (warning)
					{
						return Brushes.Red;
					}
				}
				if (actuallMeasured < setPoint - temperatureDeviation)
				{
					if (warning)
					{
						return Brushes.Blue;
					}
				}

				return Brushes.Transparent;
			}

			if (op == "getCO2AndO2WarningColor")
			{
				if ((actuallMeasured > setPoint + CO2AndO2ConcentrationDeviation && warning != false) ||
					(actuallMeasured < setPoint - CO2AndO2ConcentrationDeviation && warning != false))
				{
					return Brushes.Yellow;
				}
				else
				{
					return Brushes.Transparent;
				}
			}

			if (op == "getCO2AndO2OkBool")
			{
				if (actuallMeasured > setPoint + CO2AndO2ConcentrationDeviation ||
					actuallMeasured < setPoint - CO2AndO2ConcentrationDeviation ||
					warning == false)
				{
					return Visibility.Collapsed;
				}
				return Visibility.Visible;
			}

			if (op == "getCO2AndO2WarningBool")
			{
				if ((actuallMeasured > setPoint + CO2AndO2ConcentrationDeviation && warning != false) ||
					(actuallMeasured < setPoint - CO2AndO2ConcentrationDeviation && warning != false))
				{
					return Visibility.Visible;
				}
				return Visibility.Collapsed;
			}

			if (op == "getTemperatureOkBool")
			{
				if (actuallMeasured > setPoint + temperatureDeviation ||
					actuallMeasured < setPoint - temperatureDeviation ||
					warning == false)
				{
					return Visibility.Collapsed;
				}
				return Visibility.Visible;
			}

			if (op == "getTemperatureWarningBool")
			{
				if (actuallMeasured > setPoint + temperatureDeviation && warning != false ||
					actuallMeasured < setPoint - temperatureDeviation && warning != false)
				{
					return Visibility.Visible;
				}
				return Visibility.Collapsed;
			}

			if (op == "getQuestionMarkBool")
			{
				// This check ignores the configured deviations and uses a fixed 0.01 tolerance,
				// and it applies only while the flag is false.
				if (Math.Abs(actuallMeasured - setPoint) > 0.01 && warning == false)
				{
					return Visibility.Visible;
				}
				return Visibility.Collapsed;
			}

			// An empty or unrecognised parameter falls through to Collapsed.
			return Visibility.Collapsed;			
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
