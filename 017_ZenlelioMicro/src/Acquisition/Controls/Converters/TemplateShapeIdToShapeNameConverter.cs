/*
 * Multi-binding converter that turns a shape id into a display name. It looks the id up in a
 * template's Shapes and returns the matching shape's Name, or an empty string when anything is
 * missing.
 */
namespace Zenlelio.Micro.Acquisition.Controls.Converters
{
	#region Using Directives

	using System;
	using System.Globalization;
	using System.Windows;
	using System.Windows.Data;

    using Zenlelio.Micro.CoreControls.Converters;

	#endregion Using Directives

	/// <summary>
	/// Converts a template shape id into the shape name
	/// </summary>
	public class TemplateShapeIdToShapeNameConverter : IMultiValueConverter
	{
		#region IMultiValueConverter Members

		/// <summary>
		/// Converts the specified value.
		/// </summary>
		/// <param name="values">The values coming from binding source.</param>
		/// <param name="targetType">The target type of the binding.</param>
		/// <param name="parameter">A parameter to use in the conversion.</param>
		/// <param name="culture">The culture in which the conversion will take place.</param>
		/// <returns>
		/// The name of the shape
		/// </returns>
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// values[0] is read as the id and values[1] as the template; with fewer than two
			// values the converter returns an empty string.
			if (values.Length > 1)
			{
				string id = values[0] as string;
				if (!string.IsNullOrEmpty(id))
				{
					SampleHolderTemplate tilesTemplate = values[1] as SampleHolderTemplate;

					if (tilesTemplate != null)
					{
						SampleHolderShape shape = null;

						// Linear search using ordinal string equality; if several shapes share the
						// id, the first one wins.
						foreach (SampleHolderShape sh in tilesTemplate.Shapes)
						{
							if (sh.Id == id)
							{
								shape = sh;
								break;
							}
						}

						if (shape != null)
						{
							return shape.Name;
						}
					}
				}
			}
			// Reached for every failed lookup: too few values, a null or empty id, no template, or
			// no matching shape.
			return string.Empty;
		}

		/// <summary>
		/// This method should never be called.
		/// </summary>
		/// <param name="value">The value coming from binding target.</param>
		/// <param name="targetTypes">The target types of the binding.</param>
		/// <param name="parameter">A parameter to use in the conversion.</param>
		/// <param name="culture">The culture in which the conversion will take place.</param>
		/// <returns>
		/// None existing, throws NotImplementedException.
		/// </returns>
		/// <exception cref="System.NotImplementedException">ConvertBack is not implemented</exception>
		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			// Conversion is one-way; binding back through this converter throws.
			throw new NotImplementedException("This method should never be called.");
		}

		#endregion IMultiValueConverter Members
	}
}
