using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro
{
	/// <summary>
	/// Abstract class that represents an item that has a value and a unit.
	/// </summary>
	[DataContract]
	public abstract class UnitItem : ICloneable, IXPersistable
	{
		#region Private data

		[DataMember] private string id;
		[DataMember] private string defaultUnitFormat;
		/// <summary>
		/// Reciprocal items hold the inverse of their quantity (a rate) and are formatted per unit.
		/// </summary>
		[DataMember(EmitDefaultValue = false)] private bool isReciprocal;
		[DataMember] private double origin; 
		[DataMember] private int direction;

		#endregion

		#region Initialization

		/// <summary>
		/// Initializes a new instance of the abstract <see cref="UnitItem"/> class.
		/// </summary>
		protected UnitItem()
		{
		}

        /// <summary>
        /// Initializes a new instance of the abstract <see cref="UnitItem"/> class.
        /// </summary>
        /// <param name="isReciprocal">Determines [isReciprocal].</param>
        protected UnitItem(bool isReciprocal)
		{
			this.isReciprocal = isReciprocal;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the identifier.
		/// </summary>
		/// <value>The identifier.</value>
		public string Id
		{
			get { return id; }
			set { id = value; }
		}

		/// <summary>
		/// Gets or sets the value of this units collection item.
		/// </summary>
		/// <value>The value.</value>
		public double Value
		{
			get { return GetValueCore(); }
			set { SetValueCore(value); }
		}

		/// <summary>
		/// Gets or sets the default unit format.
		/// </summary>
		/// <value>The default unit format.</value>
		public string DefaultUnitFormat
		{
			get { return defaultUnitFormat; }
			set { defaultUnitFormat = value; }
		}

		/// <summary>
		/// Gets just the unit text.
		/// </summary>
		public string Unit
		{
			get { return GetUnitCore(); }
		}

		/// <summary>
		/// Gets a value indicating whether this instance is reciprocal.
		/// </summary>
		public bool IsReciprocal
		{
			get { return isReciprocal; }
		}

		public double Origin
		{
			get { return origin; }
			set { origin = value; }
		}

		public int Direction
		{
			get { return direction; }
			set { direction = value; }
		}

		/// <summary>
		/// Gets a string representing the formatted value of this item in the current culture.
		/// </summary>
		public string Text
		{
			get { return ToString(); }
		}

		/// <summary>
		/// Gets a <see cref="FormattedValue"/> object representing the formatted value of this item in the current culture.
		/// </summary>
		public FormattedValue FormattedValue
		{
			get { return GetFormattedValue(null, null, null); }
		}

		/// <summary>
		/// When overridden in derived class, returns a string representing the suggested unit format.
		/// </summary>
		public string SuggestedUnitFormat
		{
			get { return GetSuggestedUnitFormatCore(); }
		}

		/// <summary>
		/// When overridden in derived class, returns a collection of all available unit format strings.
		/// </summary>
		public MetadataListItemCollection AvailableUnitFormats
		{
			get { return GetAvailableUnitFormatsCore(); }
		}

		#endregion

		#region Operators

		/// <summary>
		/// Multiplies this instance with a double.
		/// </summary>
		public static UnitItem operator *(UnitItem item, double d)
		{
			// Clone first so the operand is not changed; the result keeps Id, reciprocal flag,
			// format, origin and direction.
			UnitItem res = item.Clone();
			res.Value *= d;
			return res;
		}

		/// <summary>
		/// Multiplies this instance with a double.
		/// </summary>
		public static UnitItem operator *(double d, UnitItem item)
		{
			return item * d;
		}

		/// <summary>
		/// Divides this instance with a double.
		/// </summary>
		public static UnitItem operator /(UnitItem item, double d)
		{
			UnitItem res = item.Clone();
			res.Value /= d;
			return res;
		}

		/// <summary>
		/// Divides the specified first unit item by the second.
		/// </summary>
		public static double operator /(UnitItem item1, UnitItem item2)
		{
			// Only exact runtime types may be combined; subclasses count as different types.
			if (item1.GetType() != item2.GetType())
			{
				throw new InvalidOperationException("Given unit items are of different type.");
			}
			// Both values are raw values of their type, so the result has no unit.
			return item1.Value / item2.Value;
		}

		/// <summary>
		/// Adds the specified unit items.
		/// </summary>
		public static UnitItem operator +(UnitItem item1, UnitItem item2)
		{
			if (item1.GetType() != item2.GetType())
			{
				throw new InvalidOperationException("Given unit items are of different type.");
			}
			UnitItem res = item1.Clone();
			res.Value += item2.Value;
			return res;
		}

		/// <summary>
		/// Subtracts the specified unit items.
		/// </summary>
		public static UnitItem operator -(UnitItem item1, UnitItem item2)
		{
			if (item1.GetType() != item2.GetType())
			{
				throw new InvalidOperationException("Given unit items are of different type.");
			}
			UnitItem res = item1.Clone();
			res.Value -= item2.Value;
			return res;
		}

        /// <summary>
        /// Negates the specified unit items.
        /// </summary>
        public static UnitItem operator -(UnitItem item)
        {
            UnitItem res = item.Clone();
            res.Value = -item.Value;
            return res;
        }

        #endregion

        #region Public API methods

        /// <summary>
        /// Clones the item.
        /// </summary>
        /// <returns>Cloned item.</returns>
        public UnitItem Clone()
		{
			UnitItem result = CloneCore();
			result.Id = id;
			result.isReciprocal = isReciprocal;
			result.DefaultUnitFormat = DefaultUnitFormat;
			result.origin = origin;
			result.direction = direction;
			// Value is copied last, after the flags, so any setter that depends on them sees the
			// copied state.
			result.Value = Value;
			return result;
		}

		/// <summary>
		/// Returns unit item instance representing the same value with inverted scale.
		/// </summary>
		/// <returns>Resulting instance.</returns>
		public UnitItem GetInverse()
		{
			UnitItem item = Clone();
			// The flag is flipped before the value is set so the stored value and its scale agree.
			item.isReciprocal = !item.isReciprocal;
			// A value of 0 gives infinity here and is rejected below; the clone is discarded.
			item.Value = 1.0 / item.Value;

			if (double.IsInfinity(item.Value))
			{
				throw new InvalidOperationException("Cannot invert a UnitItem whose value is zero.");
			}

			return item;
		}

		/// <summary>
		/// Merges this instance with another, using the scale and the value of the other instance.
		/// </summary>
		public void Merge(UnitItem other)
		{
			isReciprocal = other.isReciprocal;
			DefaultUnitFormat = other.DefaultUnitFormat;
			origin = other.origin;
			direction = other.direction;
			// Shared fields are taken first; the derived class then copies its own value.
			MergeCore(other);
		}

		#endregion

		#region Overrides

		/// <summary>
		/// When overridden in derived class, clones an object.
		/// </summary>
		protected abstract UnitItem CloneCore();
		/// <summary>
		/// When overridden in derived class, merges derived item with other.
		/// </summary>
		protected abstract void MergeCore(UnitItem other);
		/// <summary>
		/// When overridden in derived class, returns raw value represented by this configuration object.
		/// </summary>
		protected abstract double GetValueCore();
		/// <summary>
		/// When overridden in derived class, sets raw value represented by this configuration object.
		/// </summary>
		protected abstract void SetValueCore(double value);
		/// <summary>
		/// When overridden in derived class, returns just the unit text.
		/// </summary>
		protected abstract string GetUnitCore();
		/// <summary>
		/// When overridden in derived class, returns a string containing the formatted value.
		/// </summary>
		protected abstract FormattedValue GetFormattedValueCore(string unitFormat, string valueFormat, IFormatProvider provider);
		/// <summary>
		/// When overridden in derived class, returns a string representing the suggested unit format.
		/// </summary>
		protected abstract string GetSuggestedUnitFormatCore();
		/// <summary>
		/// When overridden in derived class, returns a collection of all available unit format strings.
		/// </summary>
		protected abstract MetadataListItemCollection GetAvailableUnitFormatsCore();

		#endregion

		#region Overrides of Object

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String"/> that represents this instance.
		/// </returns>
		public override string ToString()
		{
			return GetFormattedValue(null, null, System.Globalization.CultureInfo.CurrentCulture).Text;
		}

		#endregion

		#region ICloneable and IXPersistable implementations

		/// <summary>
		/// Creates a new object that is a copy of the current instance.
		/// </summary>
		/// <returns>A new object that is a copy of this instance.</returns>
		object ICloneable.Clone()
		{
			return Clone();
		}

		void IXPersistable.LoadFromXml(IXStorage st)
		{
			// Two layouts are read: attributes under "Key", or an "Id" attribute with child
			// elements. Only the element layout restores Value.
			if (st.HasAttribute("Key"))
			{
				// A missing id becomes "X", so several such items in one collection share a key.
				id = st.GetAttributeValue("Key", "X");
				isReciprocal = st.GetAttributeValue("IsReciprocal", false);
				DefaultUnitFormat = st.GetAttributeValue("DefaultUnitFormat", DefaultUnitFormat);
                origin = st.GetAttributeValue("Origin", 0.0);
                direction = st.GetAttributeValue("Direction", 0);
			}
			else
			{
				id = st.GetAttributeValue("Id", "X");
				Value = st.GetElementValue("Value", Value);
				isReciprocal = st.GetElementValue("IsReciprocal", false);
				DefaultUnitFormat = st.GetElementValue("DefaultUnitFormat", DefaultUnitFormat);
				origin = st.GetElementValue("Origin", 0.0);
                direction = st.GetElementValue("Direction", 0);
			}
			
			LoadFromXmlCore(st);
		}

		void IXPersistable.SaveToXml(IXStorage st)
		{
			// SaveToXml always writes the element layout; the attribute layout is only read.
			if (!string.IsNullOrEmpty(id))
			{
				st.SetAttributeValue("Id", Id);
			}

			st.SetElementValue("Value", Value);

			if (isReciprocal)
			{
				st.SetElementValue("IsReciprocal", isReciprocal);
			}
			if (!string.IsNullOrEmpty(DefaultUnitFormat))
			{
				st.SetElementValue("DefaultUnitFormat", DefaultUnitFormat);
			}
			// Zero origin, zero direction and a false reciprocal flag are left out, and load
			// defaults them back.
			if (Math.Abs(origin - 0.0) > Single.Epsilon)
			{
				st.SetElementValue("Origin", origin);
			}
            // Only 1 and -1 are persisted; any other direction reloads as 0.
            if (direction == 1 || direction == -1)
			{
				st.SetElementValue("Direction", direction);
			}

			SaveToXmlCore(st);
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> representing the formatted value of this instance in the current culture.
		/// </summary>
		/// <param name="valueFormat">Format of the value. Is use a default format for current type.</param>
		/// <returns>A <see cref="System.String"/> that represents this instance.</returns>
		public string ToString(string valueFormat)
		{
			return GetFormattedValue(null, valueFormat, System.Globalization.CultureInfo.CurrentCulture).Text;
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> representing the formatted value of this instance in the given culture information.
		/// </summary>
		/// <param name="valueFormat">Format of the value. Is use a default format for current type.</param>
		/// <param name="provider">Culture info. Pass <see langword="null"/> to use the current locale's CultureInfo.</param>
		/// <returns>A <see cref="System.String"/> that represents this instance.</returns>
		public string ToString(string valueFormat, IFormatProvider provider)
		{
			return GetFormattedValue(null, valueFormat, provider).Text;
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> representing the formatted value of this instance in the given culture information.
		/// </summary>
		/// <param name="unitFormat">Format of the unit. Is <see langword="null"/> create a default format for current value.</param>
		/// <param name="valueFormat">Format of the value. Is use a default format for current type.</param>
		/// <param name="provider">Culture info. <see langword="null"/> to use the current locale's CultureInfo.</param>
		/// <returns>A <see cref="System.String"/> that represents this instance.</returns>
		public string ToString(string unitFormat, string valueFormat, IFormatProvider provider)
		{
			return GetFormattedValue(unitFormat, valueFormat, provider).Text;
		}

		public FormattedValue GetFormattedValue(string unitFormat = null, string valueFormat = null, IFormatProvider provider = null)
		{
			if (unitFormat == null)
			{
				// With no unit format, the value format may carry one before a colon: "ms:0.000"
				// gives unit "ms" and value format "0.000"; without a colon, the whole string is
				// taken as the unit.
				unitFormat = DefaultUnitFormat;

				if (valueFormat != null)
				{
					var parts = valueFormat.Split(':');

					if (parts.Length > 1)
					{
                        unitFormat = parts[0];
                        valueFormat = valueFormat.Substring(unitFormat.Length + 1);
					}
					else
					{
                        unitFormat = valueFormat;
						valueFormat = null;
					}
				}
			}

			if (string.IsNullOrEmpty(unitFormat))
			{
				// Empty or null units fall back to the unit suggested by the current magnitude.
				unitFormat = SuggestedUnitFormat;
			}

			return GetFormattedValueCore(unitFormat, valueFormat, provider);
		}



		/// <summary>
		/// Derived class can override this method to add custom persistence.
		/// </summary>
		/// <param name="st">Storage to use for persistence.</param>
		protected virtual void SaveToXmlCore(IXStorage st)
		{
		}

		/// <summary>
		/// Derived class can override this method to add custom persistence.
		/// </summary>
		/// <param name="st">Storage to use for persistence.</param>
		protected virtual void LoadFromXmlCore(IXStorage st)
		{
		}

		#endregion
	}//class UnitItem

}//namespace Zenlelio.Micro
