/*
 * Turns a bound bool into Visible or Collapsed for the timeline editor, but only while the running
 * application's type is exactly ZenApplication. For a null value, or under any other application,
 * it returns Collapsed instead.
 */
using System;
using System.Windows.Data;
using System.Windows;
using Zenlelio.Micro.Application;

namespace Zenlelio.Micro.Acquisition.Controls.TimeLineEditor
{
	public class TLEboolToVisibilityConverter : IValueConverter
	{
        /// <summary>
        /// Shared instance so every binding can reuse one stateless converter.
        /// </summary>
        public static TLEboolToVisibilityConverter Instance = new TLEboolToVisibilityConverter();

		#region IValueConverter Members
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (null == value)
			{
				return Visibility.Collapsed;
			}
            
            if (System.Windows.Application.Current == null || !(System.Windows.Application.Current.GetType() == typeof(ZenApplication)))
            {
                return Visibility.Collapsed;
            }

            // A non-null value must be a boxed bool, and any other type throws on this cast.
            bool boolVal = (bool)value;

			return boolVal ? Visibility.Visible : Visibility.Collapsed;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException("Cannot convert back");
		}
		#endregion
	}

}
