using Zenlelio.Micro.Document;

namespace Zenlelio.Micro.Diagnostics
{
  /// <summary>
  /// Special version of the <see cref="ObjectObserverEntry"/> class that enables special handling for entries of type <see cref="DocumentBase"/>.
  /// </summary>
  /// <seealso cref="ObjectObserverEntry"/>
  /// <seealso cref="IObserverInfoCopier"/>
  public class DocumentObjectObserverEntry : ObjectObserverEntry
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="DocumentObjectObserverEntry"/> class.
    /// </summary>
    /// <param name="obj">The tracked object.</param>
    public DocumentObjectObserverEntry(object obj)
      : base(obj)
    {
    }

    /// <summary>
    /// Gets the type of the document.
    /// </summary>
    /// <value>The type of the document.</value>
    public string? DocumentType
    {
      // Throws if the tracked document has been collected or the target is not a DocumentBase.
      get
      {
        return (Reference.Target as DocumentBase)!.DocumentType;
      }
    }

    /// <summary>
    /// Gets the name of the file.
    /// </summary>
    /// <value>The name of the file.</value>
    public string FileName
    {
      get
      {
        return (Reference.Target as DocumentBase)!.FileName;
      }
    }

    /// <summary>
    /// Gets or sets the stack trace at the moment of creation of the document.
    /// </summary>
    public string? TraceOfCreating { get; set; }

    /// <summary>
    /// Gets or sets the stack trace at the moment of opening of the document.
    /// </summary>
    public string? TraceOfOpening { get; set; }

    /// <summary>
    /// Gets or sets the stack trace at the moment of closing of the document.
    /// </summary>
    public string? TraceOfClosing { get; set; }

    /// <summary>
    /// Gets or sets the stack trace at the moment of disposal of the document.
    /// </summary>
    public string? TraceOfDisposing { get; set; }

    /// <summary>
    /// Gets or sets all properties of the object and their values at the moment of the entry update.
    /// </summary>
    public string? ValuesOfProperties { get; set; }

    /// <inheritdoc />
    public override void CopyProperties(ObjectObserverEntry destinationEntry)
    {
      // A destination of the base type receives nothing, not even the base properties.
      if (destinationEntry is not DocumentObjectObserverEntry destinationDocumentEntry)
      {
        return; // With a wrong destination type nothing is copied.
      }

      // copy properties of the base class with method from the base class
      base.CopyProperties(destinationEntry);

      // then copy custom properties
      destinationDocumentEntry.TraceOfCreating = TraceOfCreating;
      // Runs after the base copy, so the destination already shares Reference, Id and creation
      // time.
      destinationDocumentEntry.TraceOfOpening = TraceOfOpening;
      destinationDocumentEntry.TraceOfClosing = TraceOfClosing;
      destinationDocumentEntry.TraceOfDisposing = TraceOfDisposing;
      destinationDocumentEntry.ValuesOfProperties = ValuesOfProperties;
    }
  }
}
