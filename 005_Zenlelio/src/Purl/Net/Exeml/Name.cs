namespace Purl.Net.Exeml
{
  using System;
  using System.Collections.ObjectModel;
  using System.Diagnostics;
  using System.Diagnostics.CodeAnalysis;
  using System.Text;
  using System.Xml;
  using System.Xml.Schema;
  using System.Xml.Serialization;

  /// <summary>A &lt;name&gt; element.</summary>
  [Serializable]
  public class Name : Element, IXmlSerializableElement, IXmlSerializable
  {
    /// <summary>
    /// New instances default to the trivial name type, so a Name built by the parameterless
    /// constructor still writes a type attribute.
    /// </summary>
    private string typeField = NameTypeTrivial;
    private string textField = string.Empty;

    /// <summary>Initializes a new instance of the <see cref="Name" /> class.</summary>
    public Name()
    {
    }

    /// <summary>Initializes a new instance of the <see cref="Name" /> class.</summary>
    /// <param name="trivialName">The name of this Name in this instance.</param>
    public Name(string trivialName)
    {
      // The trivial-name constructor assigns the fields directly, skipping the setter's whitespace
      // normalization and change notification.
      this.typeField = NameTypeTrivial;
      this.textField = trivialName;
    }

    /// <summary>Initializes a new instance of the <see cref="Name" /> class.</summary>
    /// <param name="type">The type of name in this instance - as appears in the @type attribute.</param>
    /// <param name="name">The name of this Name in this instance.</param>
    public Name(string type, string name)
    {
      // Both arguments are stored as given; unlike the NameType setter, a null or blank type is
      // not rejected here.
      this.typeField = type;
      this.textField = name;
    }

    /// <summary>Initializes a new instance of the <see cref="Name" /> class.</summary>
    /// <param name="name">The Name instance to copy from.</param>
    /// <exception cref="ArgumentNullException">name is null.</exception>
    protected Name(Name name)
    {
      if (name == null)
        throw new ArgumentNullException("name");

      // The copy has no freeze state or change handlers of its own; only the two strings are
      // carried over.
      this.textField = name.textField;
      this.typeField = name.typeField;
    }

    #region Properties

    /// <summary>Gets the default name types.</summary>
    public static ReadOnlyCollection<string> DefaultNameTypes
    {
      get
      {
        return nameTypes;
      }
    }

    /// <summary>Gets or sets the NameType of this instance.</summary>
    /// <exception cref="ArgumentNullException">value is null, empty or contains whitespace only.</exception>
    public string NameType
    {
      get
      {
        return this.typeField;
      }

      set
      {
        this.WritePreamble();

        // A null or blank type is rejected before anything changes, so typeField never becomes
        // blank through this setter.
        if (string.IsNullOrWhiteSpace(value))
          throw new ArgumentNullException("value");

        // Runs of whitespace collapse, so "CAS  number" and "CAS number" compare equal afterwards.
        string normalStr = value.NormalizeSpace();
        // Notification and WritePostscript run only on a real change; assigning the same
        // normalized value raises nothing.
        if (this.typeField != normalStr)
        {
          this.typeField = normalStr;
          this.OnPropertyChanged("NameType");
          this.WritePostscript();
        }
      }
    }

    /// <summary>Gets or sets the Value of this instance.</summary>
    public string Value
    {
      get
      {
        return this.textField;
      }

      set
      {
        this.WritePreamble();

        // Value is stored verbatim, with no trimming or normalization, and null is accepted.
        if (this.textField != value)
        {
          this.textField = value;
          this.OnPropertyChanged("Value");
          this.WritePostscript();
        }
      }
    }

    #endregion Properties

    #region Methods

    /// <summary>Writes the XML representation of this instance element to the writer.</summary>
    /// <param name="writer">The XMLWriter to write to.</param>
    /// <exception cref="ArgumentNullException">writer is null.</exception>
    public void WriteElement(XmlWriter writer)
    {
      if (writer == null)
        throw new ArgumentNullException("writer");

      // The element is always written in the exeml namespace, so a reader must check the namespace
      // as well as the local name.
      writer.WriteStartElement("name", "http://purl.org/NET/exeml/1.0");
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

      // The type attribute is written before the text; XmlWriter allows attributes only before any
      // content.
      writer.WriteAttributeString("type", this.NameType);
      writer.WriteValue(this.Value);
    }

    /// <summary>Reads this instance from the reader.</summary>
    /// <param name="reader">The XmlReader.</param>
    /// <exception cref="ArgumentNullException">reader is null.</exception>
    public virtual void ReadXml(XmlReader reader)
    {
      if (reader == null)
        throw new ArgumentNullException("reader");

      reader.CheckExemlStartElement("name");
      // A missing type attribute yields null; the warning is traced and the current type is kept.
      string type = reader.GetAttribute("type");
      if (type == null)
      {
        Trace.TraceWarning("Missing required attribute name/@type.");
      }
      else
      {
        this.NameType = type;
      }
      // Steps past the start tag and any whitespace so that ReadString sees the text content.
      reader.Read();
      reader.MoveToContent();
      // ReadString stops at the first child element or end tag, so nested markup inside a name is
      // not captured.
      this.Value = reader.ReadString();
      reader.MoveToContent();
      reader.ReadEndElement();
    }

    #endregion Methods

    #region IXmlSerializable Members

    /// <summary>Gets the schema.</summary>
    /// <returns>This method always returns null.</returns>
    [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "Interface member")]
    XmlSchema IXmlSerializable.GetSchema()
    {
      return null;
    }

    #endregion IXmlSerializable Members

    #region ICloneable Members

    /// <summary>Creates a new Name that is a copy of the current instance.</summary>
    /// <returns>A new Name that is a copy of this instance.</returns>
    public override ExemlFreezable Clone()
    {
      return new Name(this);
    }

    #endregion ICloneable Members

    #region IEquatable Members

    /// <summary>Checks if this instance equals the passed one.</summary>
    /// <param name="obj">The instance to compare with this instance.</param>
    /// <returns>If both instances are equal in type and value.</returns>
    public override bool Equals(object obj)
    {
      if (obj == this)
        return true;

      return this.Equals(obj as Name);
    }

    /// <summary>Checks if this instance equals the passed one.</summary>
    /// <param name="name">The instance to compare with this instance.</param>
    /// <returns>If both instances are equal in type and value.</returns>
    public bool Equals(Name name)
    {
      if (name == this)
        return true;

      // Comparison is ordinal and case-sensitive on both strings; "IUPAC" and "iupac" are
      // different types.
      return name != null && name.NameType == this.NameType && name.Value == this.Value;
    }

    /// <summary>Returns a hash code of this instance.</summary>
    /// <returns>A hash code representing this instance.</returns>
    public override int GetHashCode()
    {
      unchecked
      {
        int hash = 19;
        // NameType is dereferenced without a null check, unlike Value on the next line.
        hash = (hash * 31) + this.NameType.GetHashCode();
        hash = (hash * 31) + (this.Value == null ? 0 : this.Value.GetHashCode());
        return hash;
      }
    }

    /// <summary>Returns a <see cref="System.String" /> that represents this instance.</summary>
    /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
    public override string ToString()
    {
      StringBuilder result = new StringBuilder();
      // Trivial and commercial names print as the bare value; any other type is prefixed, e.g.
      // "IUPAC: ethanol".
      if (this.NameType != Name.NameTypeTrivial && this.NameType != Name.NameTypeCommercial)
        result.Append(this.NameType).Append(": ");

      result.Append(this.Value);
      return result.ToString();
    }

    #endregion IEquatable Members

    #region Data

    /// <summary>Name type: trivial.</summary>
    private const string NameTypeTrivial = "trivial";

    /// <summary>Name type: commercial.</summary>
    private const string NameTypeCommercial = "commercial";

    /// <summary>
    /// The list is read-only, so callers cannot add types through DefaultNameTypes; NameType itself
    /// accepts any non-blank string.
    /// </summary>
    private static ReadOnlyCollection<string> nameTypes = new ReadOnlyCollection<string>(new string[]
    {
      Name.NameTypeTrivial,                   // trivial         trivial name
      "commercial",                           // commercial      commercial name
      "short",                                // short           short name?
      "IUPAC",                                // IUPAC           IUPAC name
      "CAS number",                           // CAN number      CAS registry number
      "InChI",                                // InChI           International Chemical Identifier
      "InChIKey",                             // InChIKey        Hashed version of full InChI (SHA-256)
      "C. I. constitution number",            // C.I. number     Colour Index constitution number
      "C. I. generic name",                   // C.I. name       Colour Index generic name
      "Beilstein registry number",            // Beilstein rn.   Beilstein registry number
      "EC number",                            // EC number       EC number
      "PubChem ID",                           // PubChem identifier
      "UniProt"
    });

    #endregion Data
  }
}
