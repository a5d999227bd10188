/*
 * Turns a changer element's feature flags into Visible or Collapsed for a multi-binding. The first
 * bound value holds the flags, the second a pipe-separated list of feature names, and the
 * converter parameter says whether the flags are ReflectorFeatureTypes or ObjectiveFeatureTypes.
 * The element is shown if any listed name is set in the flags. A missing name list, a non-string
 * parameter or an unknown parameter all leave it visible.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Devices.Mtb.Controls
{
  /// <summary>
  /// Provides a converter which converts ChangerElementFeatureTypes to Visibilities depending on whether the respective changerelement provides the feature type.
  /// </summary>
  public class ChangerElementFeatureTypeToVisibilityConverter : MarkupExtension, IMultiValueConverter
  {

    /// <summary>
    /// Single instance handed out by ProvideValue, so every XAML use of the markup extension shares
    /// one converter; Convert reads no instance state.
    /// </summary>
    static ChangerElementFeatureTypeToVisibilityConverter converter;

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
      if (converter == null)
        converter = new ChangerElementFeatureTypeToVisibilityConverter();

      return converter;
    }


    #region IMultiValueConverter Members
    /// <summary>
    /// Converts a value. 
    /// </summary>
    /// <param name="values"> The value produced by the binding source.</param>
    /// <param name="targetType">The type of the binding target property.</param>
    /// <param name="parameter">The converter parameter to use.</param>
    /// <param name="culture">The culture to use in the converter.</param>
    /// <returns>
    /// A converted value. If the method returns null, the valid null value is used.
    /// </returns>
    public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // With no second value, an empty name list or a non-string parameter there is nothing to
      // test, so the element stays visible.
      if (values.Length < 2 || values[1] == null || string.IsNullOrEmpty(values[1].ToString()) || !(parameter is string))
        return Visibility.Visible;

      // For example "A|B" gives ["A", "B"]; one match among them is enough for Visible.
      string[] equalFeature = values[1].ToString().Split(new char[] { '|' });

      //if first element is a reflector
      if (parameter.ToString() == "reflector")
      {
        // If the first value is not a ReflectorFeatureTypes, the loop is skipped and the result
        // falls through to Collapsed.
        if (values[0] is ReflectorFeatureTypes)
        {
          ReflectorFeatureTypes ReflectorFeatureTypes = (ReflectorFeatureTypes)values[0];

          foreach (string s in equalFeature)
          {
            // HasFlag returns true for a zero value, so any name that comes back as a zero flag
            // such as None makes the element visible whatever the actual flags are.
            if (ReflectorFeatureTypes.HasFlag(PropertyConverter.GetEnumFromString(s, ReflectorFeatureTypes.None)))
              return Visibility.Visible;
          }
        }
      }
      else if (parameter.ToString() == "objective")
      {
        if (values[0] is ObjectiveFeatureTypes)
        {
          ObjectiveFeatureTypes objectiveFeatureTypes = (ObjectiveFeatureTypes)values[0];

          foreach (string s in equalFeature)
          {
            if (objectiveFeatureTypes.HasFlag(PropertyConverter.GetEnumFromString(s, ObjectiveFeatureTypes.None)))
              return Visibility.Visible;
          }
        }
      }
      else
        return Visibility.Visible;

      // Reached only for the reflector or objective parameter, when no listed name matched or the
      // first value had the wrong type.
      return Visibility.Collapsed;
    }

    /// <summary>
    /// Not implemented
    /// </summary>
    /// <param name="value"> The value that is produced by the binding target.</param>
    /// <param name="targetType">The array of types to convert to. The array length indicates the number and types of values that are suggested for the method to return.</param>
    /// <param name="parameter">The converter parameter to use.</param>
    /// <param name="culture">The culture to use in the converter.</param>
    /// <returns>
    /// An array of values that have been converted from the target value back to the source values.
    /// </returns>
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
      // The converter is one-way; a binding that pushes a value back gets this exception.
      throw new NotImplementedException();
    }

    #endregion
  }
}
