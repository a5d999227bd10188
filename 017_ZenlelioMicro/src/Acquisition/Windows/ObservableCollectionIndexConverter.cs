/*
 * Turns a pair of values, the list's item collection and one row's button, into that button's
 * 1-based position as text for the "#" column. ProvideValue hands back one cached instance, so
 * XAML can use the class directly as a markup extension wherever a converter is expected. If
 * either value is missing or of the wrong type, or the button is not in the collection, the result
 * is an empty string.
 */
namespace Zenlelio.Micro.Acquisition.Windows
{
  using System;
  using System.Collections.ObjectModel;
  using System.Globalization;
  using System.Windows.Controls;
  using System.Windows.Controls.Primitives;
  using System.Windows.Data;
  using System.Windows.Markup;

  public class ObservableCollectionIndexConverter : MarkupExtension, IMultiValueConverter
  {
    private static ObservableCollectionIndexConverter converter;

    /// <summary>
    /// Every XAML use shares this one lazily created instance, since the converter keeps no
    /// per-binding state.
    /// </summary>
    public override object ProvideValue( IServiceProvider serviceProvider )
    {
      if( converter == null )
      {
        converter = new ObservableCollectionIndexConverter( );
      }

      return converter;
    }

    public object Convert( object[] values, Type targetType, object parameter, CultureInfo culture )
    {
      ObservableCollection<ButtonBase> children = null;
      if( values.Length > 0 )
      {
        children = values[0] as ObservableCollection<ButtonBase>;
      }

      ButtonBase buttonBase = null;
      if( values.Length > 1 )
      {
        buttonBase = values[1] as ButtonBase;
      }

      if( children != null && buttonBase != null && children.Contains( buttonBase ) )
      {
        // IndexOf is zero-based, so adding one gives row numbers starting at 1: the third button,
        // at index 2, shows "3".
        return ( children.IndexOf( buttonBase ) + 1 ).ToString( );
      }

      return string.Empty;
    }

    public object[] ConvertBack( object value, Type[] targetTypes, object parameter, CultureInfo culture )
    {
      throw new NotSupportedException( "ConvertBack is not supported!" );
    }
  }
}
