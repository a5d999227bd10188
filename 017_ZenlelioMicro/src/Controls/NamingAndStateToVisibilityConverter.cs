/*
 * Decides whether an element shows for a slide. It is visible only when the naming convention is
 * Axioscan and the slide is scanning a legacy macro scan, queued or scanned; the parameter
 * "negate" inverts the result.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using Zenlelio.Micro.Acquisition;

namespace Zenlelio.Micro.Controls
{
	internal class NamingAndStateToVisibilityConverter : IMultiValueConverter
	{

		#region IMultiValueConverter Members

		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			bool isMacroScanLegacyScanning = false;
			// An unset first or second binding leaves the flag false, so the element collapses
			// (or, negated, shows) until both values arrive.
			if (DependencyProperty.UnsetValue != values[0])
			{
				NamingConvention namingConvention = (NamingConvention)values[0];
				if (namingConvention == NamingConvention.Axioscan)
				{
					if (DependencyProperty.UnsetValue != values[1])
					{
						SlideState state = (SlideState)values[1];
						isMacroScanLegacyScanning = SlideState.ScanningLegacyMacroScan == state || SlideState.Queued == state || SlideState.Scanned == state;
					}
				}
			}

			if (null != parameter)
			{
				if (parameter is string)
				{
					// Example: Axioscan with Queued returns Collapsed here; any parameter other
					// than "negate" is ignored.
					if ((string)parameter == "negate")
					{
						return isMacroScanLegacyScanning? Visibility.Collapsed : Visibility.Visible;
					}
				}
			}

			return isMacroScanLegacyScanning ? Visibility.Visible : Visibility.Collapsed;
		}
		#endregion

		#region IMultiValueConverter Members

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException("Back-Conversion not implemented");
		}

		#endregion
	}

}
