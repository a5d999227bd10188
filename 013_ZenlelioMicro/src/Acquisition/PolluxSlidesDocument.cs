/*
 * Exposes the scan manager's tray list as a document named "Magazine". An update scope opened in
 * the constructor stays open for the document's whole lifetime and is ended when the document
 * closes.
 */
using System;
using System.Collections.ObjectModel;
using Zenlelio.Micro.Document;

namespace Zenlelio.Micro.Acquisition
{
  /// <summary>
  /// Holds infos about mounted slides for the Polluxx FW
  /// </summary>
  public class PolluxSlidesDocument : DocumentBase
  {
    #region Data

    private IDisposable docLock;

    #endregion

    #region Constructor
    /// <summary>
    /// Constructor
    /// </summary>
    public PolluxSlidesDocument() : base("PolluxSlides")
    {
      Name = "Magazine";
      // The returned handle is stored, but OnClosing ends the scope through EndUpdate(this), so
      // each constructed document has to be closed to balance it.
      docLock = BeginUpdate(this, "PolluxSlideDocument", "");
    }
    #endregion

    #region Properties
    /// <summary>
    /// Tray items of slide scanner
    /// </summary>
    public ObservableCollection<TrayItem> TrayItems
    {
      get { return ScanManager.Instance.TrayItems; }
    }
    #endregion

    #region "Methods"

    protected override void OnClosing(DocumentCloseEventArgs e)
    {
      // Ends the update before the base closing logic runs.
      EndUpdate(this);

      base.OnClosing(e);
    }

    #endregion

    #region Document Overrides

    protected override DocumentCollectionInsertPosition GetDefaultInsertPositionCore()
    {
      return DocumentCollectionInsertPosition.None;
    }

    // The magazine holds the live tray list: it is neither opened from nor saved to a file.
    protected override bool CanSaveCore()
    {
      return false;
    }

    protected override void OpenCore(string fileName, bool readOnly, bool loadOnDemand)
    {
      throw new NotSupportedException("The magazine document is not stored in a file.");
    }

    protected override void SaveCore(string fileName, bool saveCopy)
    {
      throw new NotSupportedException("The magazine document is not stored in a file.");
    }

    #endregion
  } // PolluxSlidesDocument
} // Zenlelio.Micro.Acquisition
