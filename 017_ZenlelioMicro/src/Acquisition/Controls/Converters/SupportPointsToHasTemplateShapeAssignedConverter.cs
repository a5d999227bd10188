/*
 * One-way binding converter that yields true when any support point in a bound list has a
 * non-empty TemplateShapeId, with an optional inversion.
 */
namespace Zenlelio.Micro.Acquisition.Controls.Converters
{
	#region Using Directives

	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Windows;

	using Zenlelio.Micro.CoreControls.Converters;

	#endregion Using Directives

	/// <summary>
	/// Converts a list of support point objects to a value whether any support point has a template shape assigned
	/// </summary>
	public sealed class SupportPointsToHasTemplateShapeAssignedConverter : ForwardOnlyConverterBase
	{
		#region ForwardOnlyConverterBase Members

		/// <summary>
		/// Converts the specified value.
		/// </summary>
		/// <param name="value">The value coming from binding source.</param>
		/// <param name="targetType">The target type of the binding.</param>
		/// <param name="parameter">A parameter to use in the conversion.</param>
		/// <param name="culture">The culture in which the conversion will take place.</param>
		/// <returns>
		/// true if any support point has an assigned shape
		/// </returns>
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			bool result = false;

			// A value that is not an IList<SupportPoint>, including null or an empty list, leaves
			// the result false; the loop stops at the first point with a shape id.
			IList<SupportPoint> points = value as IList<SupportPoint>;
			if (points != null && points.Count > 0)
			{
				foreach (SupportPoint point in points)
				{
					if (!string.IsNullOrEmpty(point.TemplateShapeId))
					{
						result = true;
						break;
					}
				}
			}

			string parameterString = parameter as string;
			// Only the exact string "negate" inverts the result, and it does so after the scan, so
			// a null value with "negate" yields true; any other parameter is ignored.
			if (parameterString == "negate")
			{
				result = !result;
			}

			return result;
		}

		#endregion ForwardOnlyConverterBase Members
	}
}
