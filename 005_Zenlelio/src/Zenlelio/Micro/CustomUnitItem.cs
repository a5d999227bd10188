namespace Zenlelio.Micro
{
  using System;
  using System.Diagnostics;
  using System.Runtime.Serialization;

  /// <summary>
  /// Defines a <see cref="UnitItem"/> for all units that are NOT defined by <see cref="Zenlelio.Micro.XmlUnit"/>.
  /// </summary>
  /// @ingroup CommImgMath
  [DataContract]
  [DebuggerDisplay("{Id}: {GetType().Name} ({Name}) {Text}")]
  public class CustomUnitItem : UnitItem
  {
    /// <summary>
    /// Defines the value of the item.
    /// </summary>
    [DataMember]
    private double value;

    /// <summary>
    /// Defines the name of the custom unit, has to be unique.
    /// </summary>
    [DataMember]
    private string name;

    /// <summary>
    /// Defines the unit of the custom item, should be unique.
    /// </summary>
    [DataMember]
    private string unit;

    /// <summary>
    /// Initializes a new instance of the <see cref="CustomUnitItem"/> class.
    /// </summary>
    public CustomUnitItem()
    {
      // The default value is 1. Name and unit stay null until they are set or loaded.
      value = 1;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CustomUnitItem"/> class.
    /// </summary>
    /// <param name="name">The name of the unit to use.</param>
    /// <param name="unit">The unit to use (e.g.: "px").</param>
    /// <param name="value">The value to use.</param>
    public CustomUnitItem(string name, string unit, double value)
    {
      this.name = name;
      this.unit = unit;
      this.value = value;
    }

    /// <summary>
    /// Creates a new object that is a copy of the current instance.
    /// </summary>
    /// <returns>A new object that is a copy of this instance.</returns>
    protected override UnitItem CloneCore()
    {
      // The clone copies all three fields. Strings are immutable, so sharing them is harmless.
      return new CustomUnitItem(this.name, this.unit, this.value);
    }

    /// <summary>
    /// Merges another item into this one.
    /// </summary>
    /// <param name="other">The item to merge with.</param>
    protected override void MergeCore(UnitItem other)
    {
      // Only another CustomUnitItem is merged. When merged, name, unit and value are all
      // overwritten together.
      CustomUnitItem custom = other as CustomUnitItem;
      if (custom != null)
      {
        this.name = custom.name;
        this.unit = custom.unit;
        this.value = custom.value;
      }
    }

    /// <summary>
    /// Returns the value of the item.
    /// </summary>
    /// <returns>
    /// The value of the current item.
    /// </returns>
    protected override double GetValueCore()
    {
      return this.value;
    }

    /// <summary>
    /// Sets the value of the item.
    /// </summary>
    /// <param name="value">The new value of the item.</param>
    protected override void SetValueCore(double value)
    {
      this.value = value;
    }

    /// <summary>
    /// Loads the item from an xml storage.
    /// </summary>
    /// <param name="st">The storage source.</param>
    protected override void LoadFromXmlCore(IXStorage st)
    {
      // Only name and unit are read here, and the value field is left as it is. A missing
      // attribute or element keeps the current field.
      this.name = st.GetAttributeValue("Name", this.name);
      this.unit = st.GetElementValue("Unit", this.unit);
    }

    /// <summary>
    /// Saves the item into an xml storage.
    /// </summary>
    /// <param name="st">The storage target.</param>
    protected override void SaveToXmlCore(IXStorage st)
    {
      // Only the name and unit are written here, the name as an attribute and the unit as a child
      // element.
      st.SetAttributeValue("Name", this.name);
      st.SetElementValue("Unit", this.unit);
    }

    /// <summary>Returns the standard unit of the item.</summary>
    /// <returns>The standard unit of the current item.</returns>
    protected override string GetUnitCore()
    {
      return this.unit;
    }

    /// <summary>Returns the value formatted for display according to a given unit format.</summary>
    /// <param name="unitFormat">The unit format.</param>
    /// <param name="valueFormat">The value format.</param>
    /// <param name="provider">An System.IFormatProvider for retrieving culture specific information.</param>
    /// <returns>FormattedValue struct.</returns>
    protected override FormattedValue GetFormattedValueCore(string unitFormat, string valueFormat, IFormatProvider provider)
    {
      // A null valueFormat gives the general numeric format of double.ToString. The value is shown
      // without scaling, whatever the unit format is.
      string formattedValueString = this.value.ToString(valueFormat, provider);
      string unitText = GetUnitText(unitFormat, this.IsReciprocal);

      return new FormattedValue(this.value, formattedValueString, unitText);
    }

    /// <summary>
    /// Gets the suggested unit format.
    /// </summary>
    /// <returns>The suggested unit format.</returns>
    protected override string GetSuggestedUnitFormatCore()
    {
      return this.unit;
    }

    /// <summary>
    /// Gets all available units, this item is designed for.
    /// </summary>
    /// <returns>Available units for this item.</returns>
    protected override MetadataListItemCollection GetAvailableUnitFormatsCore()
    {
      // The list has a single entry. Its resource key is "S_" followed by the unit, for example
      // "S_px" for "px".
      MetadataListItemCollection coll = new MetadataListItemCollection
      {
        new MetadataListItem(this.unit, this.unit, "S_" + this.unit)
      };

      return coll;
    }

    /// <summary>Gets the resolved unit text.</summary>
    /// <param name="unitFormat">The used unit format.</param>
    /// <param name="isReciprocal">if set to <c>true</c> then add reciprocal superscript at the end.</param>
    /// <returns>The unit text build from unitFormat and isReciprocal.</returns>
    private static string GetUnitText(string unitFormat, bool isReciprocal)
    {
      // The unit format is used as given. The reciprocal suffix is appended only when requested,
      // for example "px" becomes "px-¹".
      string unitText = unitFormat;

      if (isReciprocal)
      {
        unitText += "-¹";
      }

      return unitText;
    }
  }
}
