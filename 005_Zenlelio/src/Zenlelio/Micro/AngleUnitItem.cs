namespace Zenlelio.Micro
{
  using System;
  using System.Diagnostics;
  using System.Runtime.Serialization;

  /// <summary>
  /// Defines a <see cref="UnitItem"/> for handling angles in degree and radiants.
  /// </summary>
  [DataContract]
  [DebuggerDisplay("{Id}: {GetType().Name} {Text}")]
  public class AngleUnitItem : UnitItem
  {
    /// <summary>
    /// Defines the angle (in degree) to use.
    /// </summary>
    [DataMember]
    private double _degree;

    /// <summary>
    /// Initializes a new instance of the <see cref="AngleUnitItem"/> class.
    /// </summary>
    public AngleUnitItem()
    {
      // The default angle is 1 degree, not 0.
      _degree = 1;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="AngleUnitItem"/> class.
    /// </summary>
    /// <param name="degree">The angle (in degree) to use.</param>
    public AngleUnitItem(double degree)
    {
      _degree = degree;
    }

    /// <summary>
    /// Gets the value of the angle in radiant.
    /// </summary>
    /// <value>The angle in rad.</value>
    public double TotalRadiant
    {
      get
      {
        // Degrees are converted to radians by multiplying by π/180. For example, 180° gives π,
        // about 3.1416.
        return System.Math.PI / 180.0 * _degree;
      }
    }

    /// <summary>
    /// Gets or sets the value of the angle in degrees.
    /// </summary>
    /// <value>The angle in degrees.</value>
    public double TotalDegree
    {
      get
      {
        return _degree;
      }

      set
      {
        _degree = value;
      }
    }

    /// <summary>
    /// Gets the unit factor for the specified unit.
    /// </summary>
    /// <param name="unit">Unit to calculate the factor for: only valid units ("°" or "rad") are allowed.</param>
    /// <returns>Unit factor.</returns>
    /// <exception cref="ArgumentException">If a not valid unit or empty or white space or null has been passed.</exception>
    public static double GetUnitFactor(string unit)
    {
      // The factor converts degrees into the requested unit. The switch is exact and
      // case-sensitive, and null falls to the exception.
      switch (unit)
      {
        case "°":
          return 1d;
        case "rad":
          return System.Math.PI / 180.0;
        default:
          break;
      }

      throw new ArgumentException("Not a valid angle unit", nameof(unit));
    }

    /// <summary>
    /// Calculates the angle in °.
    /// </summary>
    /// <param name="value">Angle value in specified unit format.</param>
    /// <param name="unit">The unit of the angle.</param>
    /// <returns>New angle in degree.</returns>
    /// <exception cref="ArgumentException">If a not valid unit or empty or white space or null has been passed.</exception>
    public static AngleUnitItem FromSpecified(double value, string unit)
    {
      double factor = GetUnitFactor(unit);

      // The value is divided by the factor to get back to degrees. For example, π rad divided by
      // π/180 gives 180°.
      return new AngleUnitItem(value / factor);
    }

    /// <summary>
    /// Creates a new angle from degree.
    /// </summary>
    /// <param name="degree">Angle in °.</param>
    /// <returns>The new angle in degree.</returns>
    public static AngleUnitItem FromDegree(double degree)
    {
      return new AngleUnitItem(degree);
    }

    /// <summary>
    /// Creates a new angle from radiant.
    /// </summary>
    /// <param name="radiant">Angle in rad.</param>
    /// <returns>The new angle in degree.</returns>
    public static AngleUnitItem FromRadiant(double radiant)
    {
      // For example, π/2 rad times 180/π gives 90°.
      double degree = 180.0 / System.Math.PI * radiant;
      return new AngleUnitItem(degree);
    }

    /// <summary>Gets the scaling angle unit from the unit format string.</summary>
    /// <param name="unitFormat">The character string representation of the unit format.</param>
    /// <returns>The ScalingAngleUnit instance; degree for unknown unit formats.</returns>
    public static ScalingAngleUnit GetScalingAngleUnit(string unitFormat)
    {
      // Unknown or null formats fall back to Degree instead of throwing, unlike GetUnitFactor.
      switch (unitFormat)
      {
        case "°":
          return ScalingAngleUnit.Degree;
        case "rad":
          return ScalingAngleUnit.Radiant;
      }

      return ScalingAngleUnit.Degree;
    }

    /// <summary>
    /// Converts the name of a measured unit to its unit format string.
    /// </summary>
    /// <param name="measuredUnit">The name of the measured unit.</param>
    /// <returns>The converted unit.</returns>
    public static string ScalingMeasuredUnitToUnitFormat(string measuredUnit)
    {
      // Unknown names also map to "°".
      switch (measuredUnit)
      {
        case "Degree":
          return "°";
        case "Radiant":
          return "rad";
      }

      return "°";
    }

    /// <summary>
    /// Converts the value of the current Zenlelio.Micro.AngleUnitItem object to its equivalent string representation 
    /// using the formatting conventions of the <see cref="System.Globalization.CultureInfo.CurrentCulture"/>
    /// </summary>
    /// <returns>
    /// A string representation of the current angle formatted with the conventions of the current culture.
    /// </returns>
    public override string ToString()
    {
      return GetFormattedValue(null, null, System.Globalization.CultureInfo.CurrentCulture).Text;
    }

    /// <summary>
    /// Creates a new object that is a copy of the current instance.
    /// </summary>
    /// <returns>A new object that is a copy of this instance.</returns>
    protected override UnitItem CloneCore()
    {
      var item = new AngleUnitItem(_degree);

      return item;
    }

    /// <summary>
    /// Merges another item into this one.
    /// </summary>
    /// <param name="other">The item to merge with.</param>
    protected override void MergeCore(UnitItem other)
    {
      // Only another AngleUnitItem is merged. Any other UnitItem type leaves the angle unchanged.
      AngleUnitItem angle = other as AngleUnitItem;
      if (angle != null)
      {
        _degree = angle._degree;
      }
    }

    /// <summary>
    /// Saves the item into an xml storage.
    /// </summary>
    /// <param name="st">The storage target.</param>
    protected override void SaveToXmlCore(IXStorage st)
    {
    }

    /// <summary>
    /// Loads the item from an xml storage.
    /// </summary>
    /// <param name="st">The storage source.</param>
    protected override void LoadFromXmlCore(IXStorage st)
    {
      // The angle is assigned only when the Degree attribute exists. Otherwise the current angle
      // is kept.
      if (st.HasAttribute("Degree"))
      {
        _degree = st.GetAttributeValue("Degree", 1e-6);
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
      return _degree;
    }

    /// <summary>
    /// Sets the value of the item.
    /// </summary>
    /// <param name="value">The new value of the item.</param>
    protected override void SetValueCore(double value)
    {
      _degree = value;
    }

    /// <summary>Returns the standard unit of the item.</summary>
    /// <returns>The standard unit of the current item.</returns>
    protected override string GetUnitCore()
    {
      // According to our current internal implementation this is the correct unit.
      string unit = "°";
      return unit;
    }

    /// <summary>
    /// Gets the suggested unit format.
    /// </summary>
    /// <returns>The suggested unit format.</returns>
    protected override string GetSuggestedUnitFormatCore()
    {
      // According to our current internal implementation this is the correct unit.
      string unit = "°";
      return unit;
    }

    /// <summary>Returns the value formatted for display according to a given unit format.</summary>
    /// <param name="unitFormat">The unit format.</param>
    /// <param name="valueFormat">The value format.</param>
    /// <param name="provider">An System.IFormatProvider for retrieving culture specific information.</param>
    /// <returns>FormattedValue.</returns>
    protected override FormattedValue GetFormattedValueCore(string unitFormat, string valueFormat, IFormatProvider provider)
    {
      double factor = 1;
      // An unknown unit format keeps factor 1, so the value stays in degrees, and GetUnitText
      // returns an empty unit text for it.
      switch (unitFormat)
      {
        case "°":
          factor = 1d;
          break;
        case "rad":
          factor = System.Math.PI / 180.0;
          break;
      }

      // The default format "0.###" rounds to at most three decimals. For example, 90° shown in
      // rad, 1.5707963, becomes "1.571".
      if (valueFormat == null)
      {
        // No value format specified, so use default for angle.
        valueFormat = "0.###";
      }

      double value = _degree * factor;
      string formattedValueString = value.ToString(valueFormat, provider);
      string unitText = GetUnitText(unitFormat, IsReciprocal);

      return new FormattedValue(value, formattedValueString, unitText);
    }

    /// <summary>
    /// Gets all available units, this item is designed for.
    /// </summary>
    /// <returns>Available units for this item.</returns>
    protected override MetadataListItemCollection GetAvailableUnitFormatsCore()
    {
      MetadataListItemCollection coll = new MetadataListItemCollection();

      // Each entry pairs the unit format string with its display name and the S_ resource key.
      coll.Add(new MetadataListItem("°", "Degree", "S_Degree"));
      coll.Add(new MetadataListItem("rad", "Radiant", "S_Radiant"));

      return coll;
    }

    /// <summary>Gets the resolved unit text.</summary>
    /// <param name="unitFormat">The used unit format.</param>
    /// <param name="isReciprocal">Not used, angles have no reciprocal units.</param>
    /// <returns>The unit text build from unitFormat.</returns>
    private static string GetUnitText(string unitFormat, bool isReciprocal)
    {
      // This must stay in step with the switch in GetFormattedValueCore: only "°" and "rad"
      // produce text. isReciprocal has no effect on angles.
      string unitText = string.Empty;

      switch (unitFormat)
      {
        case "°":
          unitText = unitFormat;
          break;
        case "rad":
          unitText = "rad";
          break;
      }

      return unitText;
    }
  }
}
