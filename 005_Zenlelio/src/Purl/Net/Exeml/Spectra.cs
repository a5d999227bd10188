/*
 * Holds the optional emission, excitation and extinction children of a spectra element, reads and
 * writes them as XML, and passes their changes on through OnChildChanged. Each setter moves the
 * Changed subscription from the old child to the new one, so a replaced child no longer notifies
 * this instance. ReadXml calls Reset first, so values from an earlier read do not survive, then
 * fills the children from the reader. Clone and FreezeCore carry the same three children into a
 * copy or into the frozen state.
 */
namespace Purl.Net.Exeml
{
  using System;
  using System.Diagnostics.CodeAnalysis;
  using System.Xml;
  using System.Xml.Schema;
  using System.Xml.Serialization;

  /// <summary>A collection of emission, exitation and extinction spectra.</summary>
  public class Spectra : Element, IXmlSerializableElement
  {
    /// <summary>Initializes a new instance of the <see cref="Spectra" /> class.</summary>
    public Spectra()
    {
      // The emission field is created at declaration, so a new instance starts with an empty
      // emission that is already wired to OnChildChanged, while excitation and extinction start as
      // null.
      this.Emission.Changed += OnChildChanged;
    }

    #region Properties

    /// <summary>Gets or sets the Emission of this instance.</summary>
    public Emission Emission
    {
      get
      {
        return this.emissionField;
      }

      set
      {
        this.WritePreamble();
        var oldEmission = this.Emission;
        var newEmission = value;
        // Assigning the same instance again returns before any handler change or notification, so
        // the handler is never added twice.
        if (object.ReferenceEquals(oldEmission, newEmission))
          return;

        // detach from old emission
        if (oldEmission != null && !oldEmission.IsFrozen)
        {
          // A frozen child is never subscribed by this setter, so it is not unsubscribed here
          // either.
          oldEmission.Changed -= OnChildChanged;
        }
        // attach new emission
        if (newEmission != null && !newEmission.IsFrozen)
        {
          newEmission.Changed += OnChildChanged;
        }
        // The field is assigned only after the handler swap, so OnPropertyChanged already sees the
        // new child.
        this.emissionField = value;
        this.OnPropertyChanged("Emission");
        this.WritePostscript();
      }
    }

    /// <summary>Gets or sets the Excitation of this instance.</summary>
    public Excitation Excitation
    {
      get
      {
        return this.excitationField;
      }

      set
      {
        this.WritePreamble();
        var oldExcitation = this.Excitation;
        var newExitation = value;
        // Same guard and handler swap as the Emission setter, applied to the excitation child.
        if (object.ReferenceEquals(oldExcitation, newExitation))
          return;

        if (oldExcitation != null && !oldExcitation.IsFrozen)
        {
          oldExcitation.Changed -= OnChildChanged;
        }
        if (newExitation != null && !newExitation.IsFrozen)
        {
          newExitation.Changed += OnChildChanged;
        }
        this.excitationField = value;
        this.OnPropertyChanged("Excitation");
        this.WritePostscript();
      }
    }

    /// <summary>Gets or sets the Extinction of this instance.</summary>
    public Extinction Extinction
    {
      get
      {
        return this.extinctionField;
      }

      set
      {
        this.WritePreamble();
        var oldExtinction = this.Extinction;
        var newExtinction = value;
        // Same guard and handler swap as the Emission setter, applied to the extinction child.
        if (object.ReferenceEquals(oldExtinction, newExtinction))
          return;

        if (oldExtinction != null && !oldExtinction.IsFrozen)
        {
          oldExtinction.Changed -= OnChildChanged;
        }
        if (newExtinction != null && !newExtinction.IsFrozen)
        {
          newExtinction.Changed += OnChildChanged;
        }
        this.extinctionField = value;
        this.OnPropertyChanged("Extinction");
        this.WritePostscript();
      }
    }

    #endregion Properties

    #region Methods

    /// <summary>Writes the XML representation of this instance element to the writer.</summary>
    /// <param name="writer">The XMLWriter to write to.</param>
    public void WriteElement(XmlWriter writer)
    {
      if (writer == null)
        throw new ArgumentNullException("writer");

      writer.WriteStartElement("spectra", "http://purl.org/NET/exeml/1.0");
      this.WriteXml(writer);
      writer.WriteEndElement();
    }

    /// <summary>Writes the children of this instance as XML to the writer.</summary>
    /// <param name="writer">The XMLWriter to write to.</param>
    public virtual void WriteXml(XmlWriter writer)
    {
      // Children are written in the fixed order emission, excitation, extinction, and a null child
      // produces no element.
      if (this.emissionField != null)
      {
        this.Emission.WriteElement(writer);
      }
      if (this.excitationField != null)
      {
        this.Excitation.WriteElement(writer);
      }
      if (this.extinctionField != null)
      {
        this.Extinction.WriteElement(writer);
      }
    }

    /// <summary>Reads this instance from reader.</summary>
    /// <param name="reader">The XmlReader.</param>
    /// <exception cref="ArgumentNullException">reader is null.</exception>
    /// <exception cref="ArgumentException">reader is not positioned at an exeml:spectra element.</exception>
    public void ReadXml(XmlReader reader)
    {
      if (reader == null)
        throw new ArgumentNullException("reader");

      reader.CheckExemlStartElement("spectra");
      // Reset keeps the emission object but clears it, so after reading a spectra element with no
      // emission child, Emission is an empty instance rather than null.
      Reset();

      if (reader.IsEmptyElement)
      {
        reader.Read();
        return;
      }

      reader.Read();
      string[] elementNames = new string[]{ "emission", "excitation", "extinction" };
      // Each name is tried once and in order, and i moves on whether or not it matched. For
      // example, with only an excitation child, i = 0 does not match, i = 1 reads it, and at i = 2
      // the reader is no longer on a start element, so the loop ends.
      for (int i = 0; reader.IsStartElement() && i < elementNames.Length; i++)
      {
        if (reader.IsExemlStartElement(elementNames[i]))
        {
          switch (elementNames[i])
          {
            case "emission":
              this.Emission = new Emission();
              this.Emission.ReadXml(reader);
              break;
            case "excitation":
              this.Excitation = new Excitation();
              this.Excitation.ReadXml(reader);
              break;
            case "extinction":
              this.Extinction = new Extinction();
              this.Extinction.ReadXml(reader);
              break;
            default:
              break;
          }
        }
      }
      // After the loop the reader must be on the spectra end tag, so any unmatched child makes
      // this check fail.
      reader.CheckExemlEndElement("spectra");
      reader.ReadEndElement();
    }

    /// <summary>Gets the schema.</summary>
    /// <returns>Always returns null.</returns>
    [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "Interface member")]
    XmlSchema IXmlSerializable.GetSchema()
    {
      return null;
    }

    /// <summary>Resets this instance.</summary>
    public void Reset()
    {
      this.WritePreamble();
      if (this.emissionField != null)
      {
        this.emissionField.Reset();
      }
      // These setters detach OnChildChanged from the old children before the fields become null.
      this.Excitation = null;
      this.Extinction = null;
      this.WritePostscript();
    }

    #endregion Methods

    #region ICloneable Members

    /// <summary>Creates a new Spectra that is a copy of the current instance.</summary>
    /// <returns>A new Spectra that is a copy of this instance.</returns>
    public override ExemlFreezable Clone()
    {
      var copy = new Spectra();
      if (this.emissionField != null)
      {
        // The cloned child is stored directly in the field and subscribed by hand, so the copy's
        // own change handler receives its notifications.
        copy.emissionField = (Emission)this.emissionField.Clone();
        copy.emissionField.Changed += copy.OnChildChanged;
      }
      else
      {
        // This goes through the setter, which detaches the default emission created by the copy's
        // constructor and leaves Emission null, as in the source.
        copy.Emission = null;
      }
      if (this.excitationField != null)
      {
        copy.excitationField = (Excitation)this.excitationField.Clone();
        copy.excitationField.Changed += copy.OnChildChanged;
      }
      if (this.extinctionField != null)
      {
        copy.extinctionField = (Extinction)this.extinctionField.Clone();
        copy.extinctionField.Changed += copy.OnChildChanged;
      }
      return copy;
    }

    #endregion ICloneable Members

    #region ExemlFreezable Members

    protected override void FreezeCore()
    {
      // After the base work, every non-null child that is not yet frozen is frozen too.
      base.FreezeCore();
      if (this.Emission != null && !this.Emission.IsFrozen)
      {
        this.Emission.Freeze();
      }
      if (this.Extinction != null && !this.Extinction.IsFrozen)
      {
        this.Extinction.Freeze();
      }
      if (this.Excitation != null && !this.Excitation.IsFrozen)
      {
        this.Excitation.Freeze();
      }
    }

    #endregion

    private Excitation excitationField;
    private Extinction extinctionField;
    private Emission emissionField = new Emission();
  }
}
