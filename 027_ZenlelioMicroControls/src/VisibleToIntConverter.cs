/*
 * Maps a Visibility value to one of two length strings, parsed with WPF's LengthConverter, so a
 * binding can turn visibility into a size. ConvertBack passes its input straight through.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Controls;


namespace Zenlelio.Micro.Controls
{
	/// <summary>
	/// Used to convert Visible to Int.
	/// </summary>
	public class VisibleToIntConverter : UIElement, IValueConverter
	{
		#region fields

		string visibleInt;
		string collapsedInt;

		#endregion

		#region properties

		public string VisibleInt
		{
			get { return visibleInt; }
			set { visibleInt = value; }
		}

		public string CollapsedInt
		{
			get { return collapsedInt; }
			set { collapsedInt = value; }
		}
		#endregion

		#region methods

		#region IValueConverter implementation

		/// <summary>
		/// Convert Visibility to Int.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			try
			{
				// Only Visible picks VisibleInt; Hidden and Collapsed both use CollapsedInt.
				if ((Visibility)value == Visibility.Visible)
				{
					LengthConverter lengthConverter = new LengthConverter();
					// LengthConverter yields a double in device-independent pixels, for example
					// "10" gives 10.0 and "1in" gives 96.0.
					return lengthConverter.ConvertFromString(visibleInt);
				}
				else
				{
					LengthConverter lengthConverter = new LengthConverter();
					return lengthConverter.ConvertFromString(collapsedInt);
				}

			}
			catch
			{

			}
			// If the cast or the parse throws, the original input is returned unchanged.
			return value;
		}

		/// <summary>
		/// Returns the value unchanged.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value;
		}

		#endregion

		#endregion

	}
}
