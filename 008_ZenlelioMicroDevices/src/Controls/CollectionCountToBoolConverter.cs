/*
 * Turns any value into a bool that is true only for an ICollection with at least one element, and
 * inverts it when the converter parameter is the string "negate". The private constructor means
 * XAML and code use the shared Instance. CollectionCountToVisibilityCollapsed chains that Instance
 * in front of ValueConverters.BoolToVisibilityCollapsed, so a collection can drive a Visibility.
 * Null and non-collection values count as empty.
 */
using System;
using System.Collections;
using System.Windows;

using Zenlelio.Micro.CoreControls.Converters;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Devices.Controls
{
    /// <summary>
    /// Converts a collection to true when it holds at least one element; the parameter "negate" inverts the result.
    /// </summary>
    public sealed class CollectionCountToBoolConverter : ForwardOnlyConverterBase
    {
		private CollectionCountToBoolConverter () {}

		/// <summary>
		/// Gets the instance.
		/// </summary>
		/// <value>
		/// The instance.
		/// </value>
		public static readonly CollectionCountToBoolConverter Instance = new CollectionCountToBoolConverter ();

		private static ConverterChain collectionCountToVisibilityCollapsed;

		/// <summary>
		/// Gets the collection count to visibility collapsed.
		/// </summary>
		/// <value>
		/// The collection count to visibility collapsed converter.
		/// </value>
		public static ConverterChain CollectionCountToVisibilityCollapsed
		{
			get
			{
				// Built on first access and reused; the order matters, because the count is turned
				// into a bool before the bool is handed to BoolToVisibilityCollapsed.
				if (collectionCountToVisibilityCollapsed == null)
				{
					collectionCountToVisibilityCollapsed = new ConverterChain ();
					collectionCountToVisibilityCollapsed.Converters.Add (Instance);
					collectionCountToVisibilityCollapsed.Converters.Add (ValueConverters.BoolToVisibilityCollapsed);
				}
				return collectionCountToVisibilityCollapsed;
			}
		}

		/// <summary>
		/// Converts a value. 
		/// </summary>
		/// <param name="value">The value produced by the binding source.</param>
		/// <param name="targetType">The type of the binding target property.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns>A converted value. If the method returns null, the valid null value is used.</returns>
		public override object Convert (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Starting at false makes null and values that are not an ICollection behave like an
			// empty collection.
			bool b = false;

			ICollection collection = value as ICollection;
			if (collection != null)
			{
				b = collection.Count > 0;
			}

			// Only the exact string "negate" inverts. For example, a list of 3 items gives true,
			// or false with "negate"; null gives false, or true with "negate".
			if (parameter is string && parameter.ToString () == "negate")
			{
				b = !b;
			}

			return b;
		}
    }
}
