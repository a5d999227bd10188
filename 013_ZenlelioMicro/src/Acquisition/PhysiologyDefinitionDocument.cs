/*
 * Provides an image document that serves only as a working object. It carries the
 * PhysiologyDefinition document type and a fixed name, has modified tracking turned off, and
 * refuses both normal and asynchronous saving.
 */
using CyriTix;

namespace Zenlelio.Micro.Acquisition
{
  /// <summary>
  /// Implements the image document used as pivot data object during the physiology definition within the LSM scan block.
  /// </summary>
  public class PhysiologyDefinitionDocument : ImageDocument
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="PhysiologyDefinitionDocument"/> class.
    /// </summary>
    public PhysiologyDefinitionDocument()
    {
      SetDocumentType("PhysiologyDefinition");

      IsModifiedHandlingEnabled = false;
      Name = "Physiology Definition";
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PhysiologyDefinitionDocument"/> class.
    /// </summary>
    public PhysiologyDefinitionDocument(ImageDocument document)
    {
      // Image data and metadata are copied from the given document first; the type, tracking
      // flag and name are set afterwards, so these are the values the new document ends with.
      this.InitializeFrom(document, ImageInitializeModes.All);

      SetDocumentType("PhysiologyDefinition");

      IsModifiedHandlingEnabled = false;
      Name = "Physiology Definition";
    }

    /// <summary>
    /// Determines whether the document can be saved.
    /// </summary>
    protected override bool CanSaveCore()
    {
      return false;
    }
    
    /// <summary>
    /// Determines whether the document can be saved in parallel.
    /// </summary>
    protected override bool CanSaveAsyncCore()
    {
      return false;
    }
  }
}
