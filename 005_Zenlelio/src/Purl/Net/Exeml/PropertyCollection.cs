namespace Purl.Net.Exeml
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Linq;
  using System.Xml;
  using System.Xml.Schema;
  using System.Xml.Serialization;

  /// <summary>Collection of ExemlProperty instances.</summary>
  public class PropertyCollection : FreezableCollection<ExemlProperty>, IXmlSerializableElement
  {
    /// <summary>
    /// Default element name; any replacement must pass NormalizeName and be a valid XML name.
    /// </summary>
    private string name = "properties";

    /// <summary>Initializes a new instance of the <see cref="PropertyCollection" /> class.</summary>
    public PropertyCollection()
    {
    }

    /// <summary>Initializes a new instance of the <see cref="PropertyCollection" /> class.</summary>
    /// <param name="name">The Name of this ExemlPropertyList in this instance.</param>
    public PropertyCollection(string name)
    {
      // Throws ArgumentNullException for a blank name and ArgumentException when it is not a valid
      // XML name.
      this.name = PropertyCollection.NormalizeName(name);
    }

    /// <summary>Initializes a new instance of the <see cref="PropertyCollection" /> class.</summary>
    /// <param name="list">The PropertyCollection instance to copy from.</param>
    /// <exception cref="ArgumentNullException">propertyList is null.</exception>
    public PropertyCollection(PropertyCollection list)
    {
      if (list == null)
        throw new ArgumentNullException("list");

      // Each property is cloned so the new collection shares no mutable items with the source.
      foreach (ExemlProperty property in list)
      {
        // Add goes through InsertItem, so a duplicate name in the source list would throw here.
        this.Add((ExemlProperty)property.Clone());
      }
      this.name = NormalizeName(list.Name);
    }

    /// <summary>Initializes a new instance of the <see cref="PropertyCollection" /> class.</summary>
    /// <param name="name">The Name of this ExemlPropertyList in this instance.</param>
    /// <param name="properties">The properties to add.</param>
    /// <exception cref="ArgumentNullException">properties is null.</exception>
    public PropertyCollection(string name, IEnumerable<ExemlProperty> properties)
    {
      if (properties == null)
        throw new ArgumentNullException("properties");

      foreach (ExemlProperty property in properties)
      {
        this.Add((ExemlProperty)property.Clone());
      }
      this.name = PropertyCollection.NormalizeName(name);
    }

    /// <summary>Gets the name of the current collection, typically a structure core part.</summary>
    public string Name
    {
      get
      {
        return this.name;
      }

      private set
      {
        this.WritePreamble();

        string val = PropertyCollection.NormalizeName(value);
        if (val != this.name)
        {
          this.name = val;
          this.OnPropertyChanged(new PropertyChangedEventArgs("Name"));
          this.WritePostscript();
        }
      }
    }

    #region Methods

    /// <summary>Adds the property.</summary>
    /// <param name="propertyName">Name of the property.</param>
    /// <param name="value">The value.</param>
    public void AddProperty(string propertyName, string value)
    {
      this.Add(new ExemlProperty(propertyName, value));
    }

    /// <summary>
    /// Adds the property.
    /// </summary>
    /// <param name="propertyName">Name of the property.</param>
    /// <param name="value">The value.</param>
    /// <param name="unit">The unit.</param>
    public void AddProperty(string propertyName, double value, string unit)
    {
      this.Add(new ExemlProperty(propertyName, value, unit));
    }

    /// <summary>
    /// The name is copied directly, skipping NormalizeName; the source name already passed it.
    /// </summary>
    public override FreezableCollection<ExemlProperty> Clone()
    {
      var copy = new PropertyCollection();
      foreach (ExemlProperty property in this)
      {
        copy.Add((ExemlProperty)property.Clone());
      }
      copy.name = this.name;
      return copy;
    }

    /// <summary>Reads this instance from the reader.</summary>
    /// <param name="reader">The XmlReader.</param>
    /// <exception cref="ArgumentNullException">reader is null.</exception>
    public void ReadXml(XmlReader reader)
    {
      if (reader == null)
        throw new ArgumentNullException("reader");

      // we are at the start tag now <properties> or <foo-properties>
      string expectedEndName = reader.LocalName; // reader.Name might contain prefix!
      // The collection takes the name of whatever element it is read from, such as
      // "foo-properties", so writing it back keeps that name.
      this.Name = expectedEndName;
      if (reader.IsEmptyElement)
      {
        reader.Read();    // <properties/> or <foo-properties/>
        return;
      }

      reader.Read();
      while (!reader.IsExemlEndElement(expectedEndName))
      {
        ExemlProperty property = new ExemlProperty();
        property.ReadXml(reader);
        // A repeated property name in the input is silently dropped, keeping the first one instead
        // of throwing from InsertItem.
        if (!this.Contains(property.Name))
          this.Add(property);
      }

      reader.ReadEndElement();    // </properties>
    }

    /// <summary>Writes this instance element to the writer.</summary>
    /// <param name="writer">The XmlWriter.</param>
    /// <exception cref="ArgumentNullException">writer is null.</exception>
    public void WriteElement(XmlWriter writer)
    {
      if (writer == null)
        throw new ArgumentNullException("writer");

      // The element name is the collection's Name, which NormalizeName guarantees is a valid XML
      // name.
      writer.WriteStartElement(this.Name, "http://purl.org/NET/exeml/1.0");
      this.WriteXml(writer);
      writer.WriteEndElement();
    }

    /// <summary>Writes the children of this instance as XML to the writer.</summary>
    /// <param name="writer">The XMLWriter to write to.</param>
    public void WriteXml(XmlWriter writer)
    {
      foreach (ExemlProperty property in this)
      {
        property.WriteElement(writer);
      }
    }

    /// <summary>Gets the schema.</summary>
    /// <returns>Always returns null.</returns>
    XmlSchema IXmlSerializable.GetSchema()
    {
      return null;
    }

    /// <summary>
    /// Determines whether this instances contains a property with the specified name.
    /// </summary>
    /// <param name="propertyName">Name of the property.</param>
    /// <returns>
    /// True, if this instance contains a property with the specified name.
    /// </returns>
    /// <exception cref="ArgumentNullException">propertyName is null.</exception>
    public bool Contains(string propertyName)
    {
      if (propertyName == null)
        throw new ArgumentNullException("propertyName");

      // Lookup ignores case and whitespace runs: "Molar  Mass" matches an existing "molar mass".
      string candidate = propertyName.ToLowerInvariant().NormalizeSpace();
      // This is a linear scan over all items on each call, so bulk adds cost quadratic time.
      return GetPropertyNames().Contains(candidate);
    }

    #endregion Methods

    /// <summary>
    /// Inserts an element into the collection at the specified index.
    /// </summary>
    /// <param name="index">The zero-based index at which <paramref name="item" /> should be inserted.</param>
    /// <param name="item">The object to insert.</param>
    /// <exception cref="System.InvalidOperationException">Collection already contains an ExemlProperty with the same Name as item.</exception>
    protected override void InsertItem(int index, ExemlProperty item)
    {
      if (item == null)
        throw new ArgumentNullException("item");

      // Uniqueness is enforced by normalized name for every insertion path, including Add and
      // Insert.
      if (this.Contains(item.Name))
        throw new InvalidOperationException("The PropertyCollection already contains an item with the same Name.");

      base.InsertItem(index, item);
    }

    #region Auxillary

    private static string NormalizeName(string value)
    {
      if (string.IsNullOrWhiteSpace(value))
        throw new ArgumentNullException("value");

      try
      {
        // VerifyName returns the string unchanged on success, so the normalized value is what gets
        // stored.
        return XmlConvert.VerifyName(value.NormalizeSpace());
      }
      catch (XmlException ex)
      {
        // The XmlException is wrapped so callers see an argument error that names the offending
        // value.
        throw new ArgumentException(value + " is not a valid XML name.", "value", ex);
      }
    }

    private IEnumerable<string> GetPropertyNames()
    {
      // Items with a null name are skipped so the name comparison cannot throw.
      return this.Cast<ExemlProperty>()
                 .Where(property => property != null && property.Name != null)
                 .Select(property => property.Name.ToLowerInvariant().NormalizeSpace());
    }
    #endregion Auxillary
  }
}
