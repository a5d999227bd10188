namespace Purl.Net.Exeml
{
  using System;
  using System.Diagnostics;
  using System.Diagnostics.CodeAnalysis;
  using System.Xml;
  using System.Xml.Schema;
  using System.Xml.Serialization;

  /// <summary>An element representing a reference.</summary>
  [Serializable]
  [XmlRoot(ElementName = "reference", Namespace = "http://purl.org/NET/exeml/1.0", IsNullable = false)]
  public class Reference : Element, IXmlSerializableElement
  {
    /// <summary>
    /// Gets the XLink namespace URI.
    /// </summary>
    public const string XLink = "http://www.w3.org/1999/xlink";

    /// <summary>Initializes a new instance of the <see cref="Reference" /> class.</summary>
    public Reference()
    {
    }

    /// <summary>Initializes a new instance of the <see cref="Reference" /> class.</summary>
    /// <param name="text">The text.</param>
    public Reference(string text)
    {
      // The constructors store text directly, so untrimmed text and null survive here, whereas the
      // Text setter would trim it and map null to empty.
      this.text = text;
    }

    /// <summary>Initializes a new instance of the <see cref="Reference" /> class.</summary>
    /// <param name="href">The href.</param>
    /// <param name="text">The text.</param>
    public Reference(Uri href, string text)
    {
      this.hrefField = href;
      this.text = text;
    }

    /// <summary>Initializes a new instance of the <see cref="Reference" /> class.</summary>
    /// <param name="other">The instance to copy from.</param>
    /// <exception cref="ArgumentNullException">other is null.</exception>
    protected Reference(Reference other)
    {
      if (other == null)
        throw new ArgumentNullException("other");

      // Uri instances are shared rather than copied; Uri is immutable, so sharing keeps the copy
      // independent.
      this.hrefField = other.hrefField;
      this.roleField = other.roleField;
      this.arcroleField = other.arcroleField;
      this.showField = other.showField;
      this.actuateField = other.actuateField;
      this.titleField = other.titleField;
      this.text = other.text;
    }

    #region Properties

    /// <summary>Gets or sets the Href of this instance.</summary>
    public Uri Href
    {
      get
      {
        return this.hrefField;
      }

      set
      {
        this.WritePreamble();
        // An empty Uri counts as no link: NormalizeUri maps a Uri whose OriginalString is "" to
        // null.
        Uri uri = NormalizeUri(value);
        if (this.hrefField != uri)
        {
          // The raw value is stored rather than the normalized uri, so an empty Uri can end up in
          // hrefField.
          this.hrefField = value;
          this.OnPropertyChanged("Href");
          this.WritePostscript();
        }
      }
    }

    /// <summary>Gets or sets the Role of this instance.</summary>
    public Uri Role
    {
      get
      {
        return this.roleField;
      }

      set
      {
        this.WritePreamble();
        Uri uri = NormalizeUri(value);
        if (this.roleField != uri)
        {
          this.roleField = uri;
          this.OnPropertyChanged("Role");
          this.WritePostscript();
        }
      }
    }

    /// <summary>Gets or sets the Arcrole of this instance.</summary>
    public Uri Arcrole
    {
      get
      {
        return this.arcroleField;
      }

      set
      {
        this.WritePreamble();
        Uri uri = NormalizeUri(value);
        if (this.arcroleField != uri)
        {
          this.arcroleField = uri;
          this.OnPropertyChanged("Arcrole");
          this.WritePostscript();
        }
      }
    }

    /// <summary>Gets or sets the Show of this instance.</summary>
    public XLinkShow Show
    {
      get
      {
        return this.showField;
      }

      set
      {
        this.WritePreamble();
        if (this.showField != value)
        {
          this.showField = value;
          this.OnPropertyChanged("Show");
          this.WritePostscript();
        }
      }
    }

    /// <summary>Gets or sets the Actuate of this instance.</summary>
    public XLinkActuate Actuate
    {
      get
      {
        return this.actuateField;
      }

      set
      {
        this.WritePreamble();
        if (this.actuateField != value)
        {
          this.actuateField = value;
          this.OnPropertyChanged("Actuate");
          this.WritePostscript();
        }
      }
    }

    /// <summary>Gets or sets the title.</summary>
    public string Title
    {
      get
      {
        return this.titleField;
      }

      set
      {
        this.WritePreamble();
        string title;
        if (value == null)
          title = null;
        else
        {
          // Whitespace is collapsed, and an all-blank title becomes null so no empty title
          // attribute is written.
          title = value.NormalizeSpace();
          title = title.Length == 0 ? null : title;
        }

        if (this.titleField != title)
        {
          this.titleField = title;
          this.OnPropertyChanged("Title");
          this.WritePostscript();
        }
      }
    }

    /// <summary>Gets or sets the Text of this instance.</summary>
    public string Text
    {
      get
      {
        return this.text;
      }

      set
      {
        this.WritePreamble();
        // Text is never null after this setter: null becomes the empty string and surrounding
        // whitespace is trimmed.
        string normalized = value == null ? string.Empty : value.Trim();
        if (this.text != normalized)
        {
          this.text = normalized;
          this.OnPropertyChanged("Text");
          this.WritePostscript();
        }
      }
    }

    #endregion Properties

    #region Methods

    /// <summary>
    /// Writes the XML representation of this instance element to the writer.
    /// </summary>
    /// <param name="writer">The XMLWriter to write to.</param>
    /// <exception cref="ArgumentNullException">writer is null.</exception>
    public void WriteElement(XmlWriter writer)
    {
      if (writer == null)
        throw new ArgumentNullException("writer");

      writer.WriteStartElement("reference", "http://purl.org/NET/exeml/1.0");
      this.WriteXml(writer);
      writer.WriteEndElement();
    }

    /// <summary>Writes the children of this instance as XML to the writer.</summary>
    /// <param name="writer">The XMLWriter to write to.</param>
    /// <exception cref="ArgumentNullException">writer is null.</exception>
    public void WriteXml(XmlWriter writer)
    {
      if (writer == null)
        throw new ArgumentNullException("writer");

      // XLink attributes are written only when an href exists; without one the reference is plain
      // text and role, title, show and actuate are dropped.
      if (this.Href != null)
      {
        writer.WriteAttributeString("href", XLink, GetUriAsString(this.Href));
        // The type is always "simple", matching the check ReadXml performs.
        writer.WriteAttributeString("type", XLink, "simple");
        if (this.Role != null)
        {
          writer.WriteAttributeString("role", XLink, GetUriAsString(this.Role));
        }
        if (this.Arcrole != null)
        {
          writer.WriteAttributeString("arcrole", XLink, GetUriAsString(this.Arcrole));
        }
        if (!string.IsNullOrEmpty(this.Title))
        {
          writer.WriteAttributeString("title", XLink, this.Title);
        }
        if (this.Show != XLinkShow.None)
        {
          // Enum names are lowercased for output, e.g. XLinkShow.Replace becomes "replace".
          writer.WriteAttributeString("show", XLink, this.Show.ToString().ToLowerInvariant());
        }
        if (this.Actuate != XLinkActuate.None)
        {
          writer.WriteAttributeString("actuate", XLink, this.Actuate.ToString().ToLowerInvariant());
        }
      }
      writer.WriteString(this.Text);
    }

    /// <summary>Reads the element from the current position of the <paramref name="reader" />.</summary>
    /// <param name="reader">The XmlReader.</param>
    /// <exception cref="ArgumentNullException">reader is null.</exception>
    /// <exception cref="FormatException">reader is not positioned at a start element.</exception>
    /// <exception cref="ArgumentException">reader is not positioned at a reference element.</exception>
    public void ReadXml(XmlReader reader)
    {
      if (reader == null)
        throw new ArgumentNullException("reader");

      reader.CheckExemlStartElement("reference");

      // A missing xlink:type gives null, which also produces the warning; reading continues
      // anyway.
      string type = reader.GetAttribute("type", XLink);
      if (type != "simple")
        Trace.TraceWarning("XLink type attribute is not \"simple\": " + type);

      // Unparsable URIs come back as null with a trace warning instead of aborting the read.
      this.Href = Reference.GetUriAttribute(reader, "href");
      this.Role = Reference.GetUriAttribute(reader, "role");
      this.Arcrole = Reference.GetUriAttribute(reader, "arcrole");
      this.Title = reader.GetAttribute("title", XLink);

      var rawShow = reader.GetAttribute("show", XLink);
      if (rawShow != null)
      {
        try
        {
          // Enum.Parse here is case-sensitive, so lowercase values such as the "replace" written
          // by WriteXml raise ArgumentException and are only logged, leaving Show unchanged.
          this.Show = (XLinkShow)Enum.Parse(typeof(XLinkShow), rawShow);
        }
        catch (ArgumentException)
        {
          Trace.TraceWarning("Cannot parse XLink show attribute: " + rawShow);
        }
      }

      var rawActuate = reader.GetAttribute("actuate", XLink);
      if (rawActuate != null)
      {
        try
        {
          // Same case-sensitive parse as for show: a lowercase actuate value is logged and leaves
          // Actuate unchanged.
          this.Actuate = (XLinkActuate)Enum.Parse(typeof(XLinkActuate), rawActuate);
        }
        catch (ArgumentException)
        {
          Trace.TraceWarning("Cannot parse XLink actuate attribute: " + rawActuate);
        }
      }

      // An empty element leaves Text as it was; the final Read then consumes the self-closing tag.
      if (!reader.IsEmptyElement)
      {
        reader.Read();
        // ReadContentAsString leaves the reader on the end tag, which is verified before the final
        // Read moves past it.
        this.Text = reader.ReadContentAsString();
        reader.CheckExemlEndElement("reference");
      }
      reader.Read();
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

    /// <summary>Creates a new Reference that is a copy of the current instance.</summary>
    /// <returns>A new Reference that is a copy of this instance.</returns>
    public override ExemlFreezable Clone()
    {
      return new Reference(this);
    }

    #endregion ICloneable Members

    #region IEquatable Members

    /// <summary>Checks if this instance equals the passed one.</summary>
    /// <param name="obj">The instance to compare with this instance.</param>
    /// <returns>If both instances are equal in attribute values and contents.</returns>
    public override bool Equals(object obj)
    {
      if (obj == this)
        return true;

      return this.Equals(obj as Reference);
    }

    /// <summary>Checks if this instance equals the passed one.</summary>
    /// <param name="reference">The instance to compare with this instance.</param>
    /// <returns>If both instances are equal in attribute values and contents.</returns>
    public bool Equals(Reference reference)
    {
      // Fields are compared directly so both sides are judged on stored values; string comparison
      // is ordinal.
      if ((reference == null) || (this.actuateField != reference.actuateField) || (this.showField != reference.showField) || (this.titleField != reference.titleField) || (this.text != reference.text))
        return false;

      // URIs are compared by string form because Uri equality ignores fragments and can differ
      // from what gets serialized.
      if (!string.Equals(GetUriAsString(this.arcroleField), GetUriAsString(reference.arcroleField)))
        return false;

      if (!string.Equals(GetUriAsString(this.hrefField), GetUriAsString(reference.hrefField)))
        return false;

      if (!string.Equals(GetUriAsString(this.roleField), GetUriAsString(reference.roleField)))
        return false;

      return true;
    }

    /// <summary>Returns a hash code of this instance.</summary>
    /// <returns>A hash code representing this instance.</returns>
    public override int GetHashCode()
    {
      unchecked
      {
        int hash = 19;
        hash = (hash * 31) + this.actuateField.GetHashCode();
        hash = (hash * 31) + this.showField.GetHashCode();
        hash = (hash * 31) + (this.titleField == null ? 0 : this.titleField.GetHashCode());
        hash = (hash * 31) + (this.text == null ? 0 : this.text.GetHashCode());
        // Hashing uses the same string forms as Equals, so equal references always hash alike.
        hash = (hash * 31) + (this.arcroleField == null ? 0 : GetUriAsString(this.arcroleField).GetHashCode());
        hash = (hash * 31) + (this.hrefField == null ? 0 : GetUriAsString(this.hrefField).GetHashCode());
        hash = (hash * 31) + (this.roleField == null ? 0 : GetUriAsString(this.roleField).GetHashCode());
        return hash;
      }
    }

    #endregion IEquatable Members

    private Uri hrefField, roleField, arcroleField;
    private XLinkShow showField;
    private XLinkActuate actuateField;
    private string titleField;
    private string text = string.Empty;

    private static Uri GetUriAttribute(XmlReader reader, string name)
    {
      string value = reader.GetAttribute(name, XLink);
      Uri result = null;
      if (value != null)
      {
        try
        {
          result = new Uri(value);
        }
        catch (UriFormatException)
        {
          Trace.TraceWarning("Failed to parse <reference " + name + "=\"" + value + "... \"/>. Attribute value is not an URI.");
        }
      }
      return result;
    }

    private static Uri NormalizeUri(Uri value)
    {
      // Empty URIs are folded to null so they compare equal to "not set".
      return value == null || string.IsNullOrEmpty(value.OriginalString) ? null : value;
    }

    private static string GetUriAsString(Uri uri)
    {
      string value = null;
      if (uri != null)
      {
        // Relative URIs have no AbsoluteUri, so their original text is used instead.
        value = uri.IsAbsoluteUri ? uri.AbsoluteUri : uri.OriginalString;
      }
      return value;
    }
  }
}
