/*
 * Turns a Visibility into a height: Visible yields VisibleHeight parsed as a WPF length, and
 * Hidden or Collapsed yields 0.0.
 */
namespace Zenlelio.Micro.Controls.Util
{
	using System;
    using System.Windows;
    using System.Windows.Data;
    using System.Globalization;

#region "Converter"

public class VisibleToHeightConverter : UIElement, IValueConverter
{
	
	private string visibleHeight;
	public string VisibleHeight
	{	
		get
		{
			return this.visibleHeight;
		}
		set
		{
			this.visibleHeight = value;
		}
     }
	
	public object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
    {
        try
        {
			Visibility visibility = (Visibility)value;
			if(visibility == Visibility.Visible)
			{
				LengthConverter converter = new LengthConverter();
				// The string is parsed on every call, so "20" gives 20.0 and "Auto" gives NaN.
				return converter.ConvertFromString(this.visibleHeight);
			}
			else
			{
				return 0.0;
			}
        }
        catch
        { }
        // This is reached only when the cast or the parse threw, and it passes the input through
        // unchanged.
        return value;
    }

    public object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
    {
        return value;
    }
}
#endregion
}
