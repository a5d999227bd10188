using System;
using System.Diagnostics;

namespace Zenlelio.Micro.Data
{
  /// <summary>
  /// Mapping definition of a metadata identifier and its value path.
  /// </summary>
  [DebuggerDisplay("{Id} {Text} {ValuePath}")]
  public class DataSourceDefinition : IXPersistable
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="DataSourceDefinition" /> class.
    /// </summary>
    /// <param name="id">The metadata identifier.</param>
    public DataSourceDefinition(string id)
    {
      this.Id = id;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DataSourceDefinition" /> class.
    /// </summary>
    /// <param name="id">The metadata identifier.</param>
    /// <param name="localizeId">The localization identifier.</param>
    /// <param name="text">The debug text.</param>
    /// <param name="valuePath">The value path.</param>
    /// <param name="valueType">The value type.</param>
    public DataSourceDefinition(string id, string? localizeId, string? text, string? valuePath, string? valueType)
    {
      this.Id = id;
      this.LocalizeId = localizeId;
      this.Text = text;
      this.ValuePath = valuePath;
      this.ValueType = valueType;
    }

    /// <summary>
    /// Gets the type if this definition is for example mapping to a file or document attribute value.
    /// </summary>
    /// <value>The type.</value>
    public Type Type
    {
      get
      {
        // Known ids have fixed types that take precedence over whatever ValueType says.
        switch (this.Id)
        {
          case "File.CreationTime":
          case "File.LastWriteTime":
          case "Document.CreationTime":
          case "Document.LastWriteTime":
            return typeof(DateTime);

          case "File.Size":
            return typeof(long);

          case "Image.SizeX":
          case "Image.SizeY":
          case "Document.Rating":
            return typeof(int);

          default:
            switch (this.ValueType)
            {
              case "Float":
                return typeof(float);
              case "Double":
                return typeof(double);
              case "Integer":
                return typeof(int);
              case "DateTime":
                return typeof(DateTime);
              case "TimeSpan":
                return typeof(TimeSpan);
              // Unrecognised or missing value types, including differently cased names, are
              // treated as strings.
              default:
                return typeof(string);
            }
        }
      }
    }

    /// <summary>
    /// Gets or sets the metadata identifier.
    /// </summary>
    /// <value>The identifier.</value>
    public string Id { get; private set; }

    /// <summary>
    /// Gets or sets the localize identifier.
    /// </summary>
    /// <value>The localize identifier.</value>
    public string? LocalizeId { get; set; }

    /// <summary>
    /// Gets or sets the display text.
    /// </summary>
    /// <value>The text.</value>
    public string? Text { get; set; }

    /// <summary>
    /// Gets or sets the value path.
    /// </summary>
    /// <value>The value path.</value>
    public string? ValuePath { get; set; }

    /// <summary>
    /// Gets or sets the type of the value.
    /// </summary>
    /// <value>The type of the value.</value>
    public string? ValueType { get; set; }

    /// <summary>
    /// Loads the object model from a xml storage instance.
    /// </summary>
    /// <param name="st">The storage instance to load from.</param>
    public void LoadFromXml(IXStorage st)
    {
      // Missing attributes and elements keep the current values, so partial XML only overrides
      // what it contains.
      this.Id = st.GetAttributeValue("Id", this.Id);
      this.LocalizeId = st.GetElementValue("LocalizeId", this.LocalizeId);
      this.Text = st.GetElementValue("Text", this.Text);
      this.ValuePath = st.GetElementValue("ValuePath", this.ValuePath);
      this.ValueType = st.GetElementValue("ValueType", this.ValueType);
    }

    /// <summary>
    /// Saves the object model into the xml storage instance.
    /// </summary>
    /// <param name="st">The storage instance to save data into.</param>
    public void SaveToXml(IXStorage st)
    {
      st.SetAttributeValue("Id", this.Id);
      st.SetElementValue("LocalizeId", this.LocalizeId);
      st.SetElementValue("Text", this.Text);
      st.SetElementValue("ValuePath", this.ValuePath);
      st.SetElementValue("ValueType", this.ValueType);
    }
  }
}
