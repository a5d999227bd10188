using System;
using System.Linq;
using System.Reflection;

namespace Zenlelio.Micro.Reflection
{
  /// <summary>
  /// Describes a property's valid numeric range and step sizes; one per property, and it can be
  /// found through inheritance.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
  public sealed class ValueRangeAttribute : Attribute
  {
    private double largeStep;
    private double smallStep;

    #region documentation
    ///<summary>
    /// Initializes a new instance of the <see cref="ValueRangeAttribute"/> class.
    ///</summary>
    ///<remarks>
    /// default(ValueRange) ranges from double.MinValue to double.MaxValue and the range of valid step sizes is <tt>1.0</tt>, but not <tt>Discrete</tt>.
    ///</remarks>
    #endregion
    public ValueRangeAttribute()
      : base()
    {
      this.MinInclusive = double.MinValue;
      this.MaxInclusive = double.MaxValue;
      // The steps go through their setters, which reject values of zero or less, so both must
      // start at a positive value.
      this.SmallStep = 1;
      this.LargeStep = 1;
    }

    #region documentation
    ///<summary>
    /// Initializes a new instance of the <see cref="ValueRangeAttribute"/> class.
    ///</summary>
    #endregion
    public ValueRangeAttribute(bool isDiscrete)
      : this()
    {
      this.IsDiscrete = isDiscrete;
    }

    public double LargeStep
    {
      get { return this.largeStep; }
      set
      {
        // Steps of zero or less are rejected, since a step of 0 would never move the value.
        if (value <= 0)
          throw new ArgumentOutOfRangeException("value");

        this.largeStep = value;
      }
    }

    public double MaxInclusive { get; set; }

    public double MinInclusive { get; set; }

    public double SmallStep
    {
      get { return this.smallStep; }
      set
      {
        if (value <= 0)
          throw new ArgumentOutOfRangeException("value");

        this.smallStep = value;
      }
    }

    /// <summary>
    /// Null means discreteness was not specified, which is not the same as false; only the bool
    /// constructor sets it.
    /// </summary>
    public bool? IsDiscrete
    {
      get;
      set;
    }

    public static ValueRangeAttribute GetAttribute(PropertyInfo property)
    {
      // The property's own attribute is preferred; inherited declarations are searched only when
      // there is none. The result is null when neither exists.
      var attribute = property.GetCustomAttributes(typeof(ValueRangeAttribute), false).FirstOrDefault();
      if (attribute == null)
        attribute = Attribute.GetCustomAttributes(property, typeof(ValueRangeAttribute), true).FirstOrDefault();

      return (ValueRangeAttribute)attribute;
    }
  }
}
