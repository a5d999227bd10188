namespace Purl.Net.Exeml
{
  using System;
  using System.Diagnostics.CodeAnalysis;
  using System.Globalization;
  using System.Xml;
  using System.Xml.Schema;
  using System.Xml.Serialization;

  /// <summary>An XML element representing a range of equally spaced wavelengths.</summary>
  [XmlRoot(ElementName = "wavelength-range", Namespace = "http://purl.org/NET/exeml/1.0", IsNullable = false)]
  public class WavelengthRange : ExemlFreezable, IXmlSerializableElement
  {
    /// <summary>Default maximal relative wavelength deviation as given in documentation: 0,001</summary>
    public static readonly double DefaultMaxRelativeError = 0.001;

    /// <summary>
    /// Defaults give a range of 200 to 1000, both satisfying the finite-positive rule enforced by
    /// the setters.
    /// </summary>
    private double from = 200d;
    private double to = 1000d;

    /// <summary>Initializes a new instance of the <see cref="WavelengthRange" /> class.</summary>
    public WavelengthRange()
    {
    }

    /// <summary>Initializes a new instance of the <see cref="WavelengthRange" /> class.</summary>
    /// <param name="from">The starting value.</param>
    /// <param name="to">The end value.</param>
    public WavelengthRange(double from, double to)
    {
      // Both setters validate, so non-positive, NaN or infinite bounds throw; From greater than To
      // is allowed.
      this.From = from;
      this.To = to;
    }

    #region Properties

    /// <summary>Gets or sets the starting value.</summary>
    /// <exception cref="ArgumentOutOfRangeException">value is non-positive or not finite.</exception>
    public double From
    {
      get
      {
        return this.from;
      }

      set
      {
        this.WritePreamble();
        // The negated comparison also rejects NaN, because every comparison with NaN is false.
        if (!(value > 0d) || double.IsInfinity(value))
          throw new ArgumentOutOfRangeException("value", value, "Wavelengths must be finite and positive.");

        if (this.from != value)
        {
          this.from = value;
          // Unlike To, this setter calls WritePostscript before OnPropertyChanged.
          this.WritePostscript();
          this.OnPropertyChanged("From");
        }
      }
    }

    /// <summary>Gets or sets the end value.</summary>
    /// <exception cref="ArgumentOutOfRangeException">value is non-positive or not finite.</exception>
    public double To
    {
      get
      {
        return this.to;
      }

      set
      {
        this.WritePreamble();
        if (!(value > 0d) || double.IsInfinity(value))
          throw new ArgumentOutOfRangeException("value", value, "Wavelengths must be positive.");

        if (value != this.to)
        {
          this.to = value;
          this.OnPropertyChanged("To");
          this.WritePostscript();
        }
      }
    }

    #endregion Properties

    #region Methods

    /// <summary>Collapses the specified wavelengths into a WavelengthRange instance.</summary>
    /// <param name="wavelengths">The wavelengths.</param>
    /// <param name="maxRelativeError">The maximal relative error for each wavelength.</param>
    /// <returns>
    /// Returns a WavelengthRange instance if the specified <paramref name="wavelengths" />
    /// can be collapsed within the specified <paramref name="maxRelativeError" />.
    /// </returns>
    /// <exception cref="ArgumentOutOfRangeException">maxRelativeError is non positive.</exception>
    public static WavelengthRange Collapse(double[] wavelengths, double maxRelativeError)
    {
      // The error check comes before the null check, so a bad tolerance throws even for empty
      // input.
      if (maxRelativeError <= 0d)
      {
        throw new ArgumentOutOfRangeException("maxRelativeError", maxRelativeError, "maxRelativeError must be > 0.0");
      }

      if (wavelengths == null || wavelengths.Length == 0)
      {
        return null;
      }

      var numberOfElements = wavelengths.Length;
      // The first and last wavelengths become the bounds; a single wavelength gives a range whose
      // From equals To.
      var result = new WavelengthRange(wavelengths[0], wavelengths[numberOfElements - 1]);
      if (numberOfElements != 1)
      {
        double[] expanded = result.Expand(numberOfElements);
        // The tolerance scales with the step: for 200..1000 over 5 points the step is 200, so with
        // 0.001 each point may be off by 0.2.
        double maxError = Math.Abs(result.from - result.to) / (numberOfElements - 1) * maxRelativeError;
        for (int i = 0; i < numberOfElements; i++)
        {
          // there might be a error because of numerical instability...
          if (Math.Abs(expanded[i] - wavelengths[i]) > maxError)
          {
            // A single point outside the tolerance means the data are not evenly spaced, and null
            // is returned.
            result = null;
            break;
          }
        }
      }

      return result;
    }

    /// <summary>Converts an array of doubles into a WavelengthRange instance.</summary>
    /// <param name="wavelengths">The wavelengths.</param>
    /// <returns>A WavelengthRange instance.</returns>
    public static explicit operator WavelengthRange(double[] wavelengths)
    {
      // This conversion can return null, so callers must check the result before use.
      return WavelengthRange.Collapse(wavelengths, DefaultMaxRelativeError);
    }

    /// <summary>Converts an array of doubles into a WavelengthRange instance.</summary>
    /// <param name="wavelengths">The wavelengths.</param>
    /// <returns>A WavelengthRange instance.</returns>
    public static WavelengthRange ToWavelengthRange(double[] wavelengths)
    {
      return (WavelengthRange)wavelengths;
    }

    /// <summary>Expands the wavelength range by equally splitting it into the specified number of elements.</summary>
    /// <param name="numberOfElements">The number of elements to split the wavelength into.</param>
    /// <returns>An array of doubles with the specified number of double instances.</returns>
    /// <exception cref="ArgumentOutOfRangeException">numberOdElements is less than zero.</exception>
    public double[] Expand(int numberOfElements)
    {
      if (numberOfElements < 0)
      {
        throw new ArgumentOutOfRangeException("numberOfElements", numberOfElements, "numberOfElements may not be less than zero.");
      }

      double[] wavelengths;
      if (numberOfElements == 0)
      {
        // Zero elements yields an empty array instead of dividing by zero steps.
        wavelengths = new double[] { };
      }
      else
      {
        wavelengths = new double[numberOfElements];
        var range = this.to - this.from;
        var steps = numberOfElements - 1;           // to - from = step * (n - 1)
        var stepSize = range / steps;
        // Interior points are computed; the endpoints are set exactly below so rounding never
        // moves them.
        for (int i = 1; i < steps; i++)
        {
          wavelengths[i] = i * stepSize + this.from;
        }
        // With one element steps is 0, so this writes To and the next line overwrites it with
        // From.
        wavelengths[steps] = this.to;
        wavelengths[0] = this.from;
      }

      return wavelengths;
    }

    /// <summary>Creates a new WavelengthRange that is a copy of the current instance.</summary>
    /// <returns>A new WavelengthRange that is a copy of this instance.</returns>
    public override ExemlFreezable Clone()
    {
      return new WavelengthRange(this.From, this.To);
    }

    /// <summary>Writes the XML representation of this instance element to the writer.</summary>
    /// <param name="writer">The XMLWriter to write to.</param>
    /// <exception cref="ArgumentNullException">writer is null.</exception>
    public void WriteElement(XmlWriter writer)
    {
      if (writer == null)
        throw new ArgumentNullException("writer");

      writer.WriteStartElement("wavelength-range", "http://purl.org/NET/exeml/1.0");
      this.WriteXml(writer);
      writer.WriteEndElement();
    }

    /// <summary>Writes the children of this instance as XML to the writer.</summary>
    /// <param name="writer">The XMLWriter to write to.</param>
    /// <exception cref="ArgumentNullException">writer is null.</exception>
    public virtual void WriteXml(XmlWriter writer)
    {
      if (writer == null)
        throw new ArgumentNullException("writer");

      // The invariant culture keeps "." as the decimal separator regardless of machine locale.
      writer.WriteAttributeString("from", this.From.ToString(CultureInfo.InvariantCulture));
      writer.WriteAttributeString("to", this.To.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>Reads this instance from reader.</summary>
    /// <param name="reader">The XmlReader.</param>
    /// <exception cref="ArgumentNullException">reader is null.</exception>
    /// <exception cref="ArgumentException">reader is not positioned at an exeml:wavelength-range element.</exception>
    /// <exception cref="OverflowException">reader does not contain valid double values.</exception>
    public virtual void ReadXml(XmlReader reader)
    {
      if (reader == null)
        throw new ArgumentNullException("reader");

      reader.CheckExemlStartElement("wavelength-range");
      // A missing attribute makes double.Parse throw ArgumentNullException; malformed text throws
      // FormatException.
      this.From = double.Parse(reader.GetAttribute("from"), CultureInfo.InvariantCulture);
      this.To = double.Parse(reader.GetAttribute("to"), CultureInfo.InvariantCulture);
      // Attributes are read before the empty check because reading past the start tag moves the
      // reader off them.
      if (reader.IsEmptyElement)
      {
        reader.Read();
        return;
      }

      reader.Read();
      reader.MoveToContent();
      reader.CheckExemlEndElement("wavelength-range");
      reader.ReadEndElement();
    }

    /// <summary>Gets the schema.</summary>
    /// <returns>This method always returns null.</returns>
    [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "Interface member")]
    XmlSchema IXmlSerializable.GetSchema()
    {
      return null;
    }

    /// <summary>Gets the wavelength value at the specified index in an array of the given size.</summary>
    /// <param name="index">The zero-based index of the wavlength.</param>
    /// <param name="numberOfElements">The number of elements in the array.</param>
    /// <returns>A double value representing a wavelength (nm).</returns>
    /// <exception cref="ArgumentOutOfRangeException">numberOfElements is negative, index is negative or greater or equal to the number of Elements.</exception>
    public double GetValue(int index, int numberOfElements)
    {
      if (numberOfElements < 1)
      {
        throw new ArgumentOutOfRangeException("numberOfElements");
      }
      if (index < 0 || index >= numberOfElements)
      {
        throw new ArgumentOutOfRangeException("index");
      }

      double result;
      switch (numberOfElements)
      {
        // One element maps to From, and two return the exact bounds without arithmetic.
        case 1:
          result = this.from;
          break;
        case 2:
          result = (index == 0) ? this.from : this.to;
          break;
        default:
          // Same formula as Expand: for 200..1000, index 2 of 5 gives 200 + 2*800/4 = 600.
          result = this.from + index * (this.to - this.from) / (numberOfElements - 1);
          break;
      }
      return result;
    }

    #endregion Methods

    #region IEquatable Members

    /// <summary>Checks if this instance equals the passed one.</summary>
    /// <param name="obj">The instance to compare with this instance.</param>
    /// <returns>If both instances are equal in From and To.</returns>
    public override bool Equals(object obj)
    {
      if (obj == this)
        return true;

      WavelengthRange other = obj as WavelengthRange;
      // Exact floating-point equality; ranges that Collapse accepted within tolerance may still
      // compare unequal.
      return other != null && other.from == this.from && other.to == this.to;
    }

    /// <summary>Returns a hash code for this <see cref="WavelengthRange" />.</summary>
    /// <returns>A hash code for this instance.</returns>
    public override int GetHashCode()
    {
      unchecked
      {
        int hash = 19;
        hash = (hash * 31) + this.from.GetHashCode();
        hash = (hash * 31) + this.to.GetHashCode();
        return hash;
      }
    }

    #endregion IEquatable Members
  }
}
