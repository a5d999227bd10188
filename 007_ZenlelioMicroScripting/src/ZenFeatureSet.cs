/*
 * Wraps a measurement feature selection document so scripts can open, save, rename, load and
 * delete it. Names are resolved as in ZenExperiment: a missing extension is added, and a name
 * whose directory does not exist goes under the feature selection subfolder of My Documents. Load
 * prefers a document already registered in the document manager and registers any document it
 * opens from file. Rename and Delete keep the manager's current selection valid by switching it to
 * the Default document when the affected name matches the current item.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

using Zenlelio.Micro.Application;
using Zenlelio.Micro.Scripting.Enumerations;

namespace Zenlelio.Micro.Scripting
{
  public class ZenFeatureSet : StandardOleMarshalObject
  {
    #region Constructors + Destructors

    /// <summary>  Initializes a new instance of the ZenFeatureSet class.
    /// </summary>
    public ZenFeatureSet()
    {
      // When the feature selection manager is not initialized, the field stays null, so Name
      // returns an empty string and Core creates a document on first use.
      if ( Zenlelio.Micro.Analyzing.FeatureSelectionManager.Instance.IsInitialize )
      {
        featureSelectionDocument = new Zenlelio.Micro.Analyzing.FeatureSelectionDocument();
      }
    }

    /// <summary>
    /// Initializes a new instance of the ZenFeatureSet class.
    /// </summary>
    /// <param name="featureSelectionDocument"> the feature selection document </param>
    public ZenFeatureSet( Zenlelio.Micro.Analyzing.FeatureSelectionDocument featureSelectionDocument )
    {
      // The passed document is dropped when the manager is not initialized, which leaves the field
      // null.
      if ( Zenlelio.Micro.Analyzing.FeatureSelectionManager.Instance.IsInitialize )
      {
        this.featureSelectionDocument = featureSelectionDocument;
      }
    }

    /// <summary>
    /// Initializes a new instance of the ZenFeatureSet class.
    /// </summary>
    /// <param name="fileName"> filename of the feature selection document </param>
    public ZenFeatureSet( string fileName )
    {
      // This constructor skips the initialization check and opens the file exactly as given.
      featureSelectionDocument = new Zenlelio.Micro.Analyzing.FeatureSelectionDocument();
      featureSelectionDocument.Open( fileName );
    }
    #endregion

    #region Public Properties

    /// <summary>
    ///  Gets the name of the selection.
    /// </summary>
    /// 
    /// <value>
    ///  The name.
    /// </value>
    public string Name
    {
      get
      {
        if (featureSelectionDocument != null)
        {
          return featureSelectionDocument.Name;
        }
        return string.Empty;
      }
    }

    #endregion


    #region Public Functions

    private Zenlelio.Micro.Analyzing.FeatureSelectionDocument featureSelectionDocument;


    /// <summary>
    ///   Returns the Micro.Analyzing.FeatureSelectionDocument.
    ///   From Version >= 2.3.0.1 this function is just to create a feature selection document.
    ///   If this function is used a SaveAs should be called afterwards.
    /// </summary>
    internal Zenlelio.Micro.Analyzing.FeatureSelectionDocument Core
    {
      get
      {
        // Creates an empty document on demand, so SaveAs and Load work even after a constructor
        // left the field null.
        if ( featureSelectionDocument == null )
          featureSelectionDocument = new Zenlelio.Micro.Analyzing.FeatureSelectionDocument();

        return featureSelectionDocument;
      }
    }

    /// <summary>
    ///   Saves this instance.
    ///   This method should be used in use cases in which a file already exists or you are sure that you don't override another file during the save process.
    ///   If you don't use this method on a feature selection that has never been saved before, SaveAs(string) will be called internally with "FeatureSelection" as file name.
    /// </summary>
    /// 
    public void Save()
    {
      // A null FileInfo marks a never-saved document, which is saved to the default folder as
      // FeatureSelection plus the extension.
      if ( this.Core.FileInfo != null )
        featureSelectionDocument.Save();
      else
        SaveAs( "FeatureSelection" + Zenlelio.Micro.Analyzing.FeatureSelectionDocument.Extension );
    }

    /// <summary>
    ///   Saves the given featureSelection to the specified file name.
    /// </summary>
    /// 
    /// <param name="fileName"> Name of the file. If this file already exists the file will be overridden. If no path is used in filename the feature selection folder below "My Documents" is used to create the file. </param>
    public void SaveAs( string fileName )
    {
      var extension = Path.GetExtension( fileName );
      if ( string.IsNullOrEmpty( extension ) )
        fileName = Path.ChangeExtension( fileName, Zenlelio.Micro.Analyzing.FeatureSelectionDocument.Extension );

      string dirName = null;
      dirName = Path.GetDirectoryName( fileName );
      // Example: "Cells" has no directory part, so it becomes My Documents, then the feature
      // selection subfolder, then Cells plus the extension.
      if ( !Directory.Exists( dirName ) )
      {
        dirName = ApplicationEnvironment.Instance.GetFolderPath( Zenlelio.Micro.SpecialFolder.UserDocuments );
        fileName = Path.Combine( dirName, Zenlelio.Micro.Analyzing.FeatureSelectionDocumentCollection.SubFolder, fileName );
      }
      
      this.Core.SaveAs( fileName );
    }

    /// <summary>   Try to load a featureset from a file. </summary>  
    /// <param name="fileName">   Filename of the file. </param>
    public void Load( string fileName )
    {
      var extension = Path.GetExtension( fileName );
      if ( string.IsNullOrEmpty( extension ) )
        fileName = Path.ChangeExtension( fileName, Zenlelio.Micro.Analyzing.FeatureSelectionDocument.Extension );

      string dirName = null;
      dirName = Path.GetDirectoryName( fileName );
      if ( !Directory.Exists( dirName ) )
      {
        dirName = ApplicationEnvironment.Instance.GetFolderPath( Zenlelio.Micro.SpecialFolder.UserDocuments );
        fileName = Path.Combine( dirName, Zenlelio.Micro.Analyzing.FeatureSelectionDocumentCollection.SubFolder, fileName );
      }

      bool found = false;
      foreach (Zenlelio.Micro.Analyzing.FeatureSelectionDocument featureSelection in ApplicationDocumentManager.Instance.Categories[DocumentCategories.FeatureSelections])
      {
        // Names include the extension. The loop does not break, so if several documents share a
        // name, the last one is used.
        if (featureSelection.Name == Path.GetFileName(fileName))
        {
          featureSelectionDocument = featureSelection;
          found = true;
        }
      }

      if ( !found )
      {
       
        featureSelectionDocument = new Zenlelio.Micro.Analyzing.FeatureSelectionDocument();
        this.Core.Open( fileName );
        // Registering the opened document lets a later Load of the same name reuse it instead of
        // reading the file again.
        ApplicationDocumentManager.Instance.Categories[DocumentCategories.FeatureSelections].Add(Core);
      }
    }


    /// <summary>
    ///   Renames this feature set; if it has never been saved, it is saved under the new name.
    /// </summary>
    /// 
    /// <param name="newFileName"> Name of the new file. </param>
    public void Rename( string newFileName )
    {

      // A never-saved document has no file to rename, so it is saved under the new name instead,
      // which also applies the extension and folder rules.
      if ( this.Core.FileInfo == null )
      {
        SaveAs(newFileName);
        return;
      }

      var extension = Path.GetExtension( newFileName );
      if ( string.IsNullOrEmpty( extension ) )
        newFileName = Path.ChangeExtension( newFileName, Zenlelio.Micro.Analyzing.FeatureSelectionDocument.Extension );

      string dirName = null;
      dirName = Path.GetDirectoryName( newFileName );
      if ( !Directory.Exists( dirName ) )
      {
        dirName = ApplicationEnvironment.Instance.GetFolderPath( Zenlelio.Micro.SpecialFolder.UserDocuments );
        newFileName = Path.Combine( dirName, Zenlelio.Micro.Analyzing.FeatureSelectionDocumentCollection.SubFolder, newFileName );
      }

      featureSelectionDocument.RenameFile( newFileName );
      featureSelectionDocument.Name = Path.GetFileName( newFileName );
      // The name was just changed on this object, so this holds when the renamed document is the
      // current item or another document bears the new name; the selection then moves to Default.
      if ( featureSelectionDocument.Name == (ApplicationDocumentManager.Instance.Categories[ DocumentCategories.FeatureSelections ].CurrentItem.Name) )
      {
        this.SetDefaultSetting();
      }

    }

    /// <summary>
    ///   Deletes this FeatureSet.
    /// </summary>
    public void Delete()
    {

      // Keeps at least one document registered: with one or none, nothing is deleted and
      // ArgumentException is thrown.
      if ( ApplicationDocumentManager.Instance.Categories[ DocumentCategories.FeatureSelections ].Count <= 1)
      {
        throw new ArgumentException(  "Last Document cannot be deleted."); 
      }

      this.Core.DeleteFile(true);
      // Compared after the file is gone; if the deleted document was current, the Default document
      // takes its place.
      if (featureSelectionDocument.Name == (ApplicationDocumentManager.Instance.Categories[ DocumentCategories.FeatureSelections ]).CurrentItem.Name )
      {
        this.SetDefaultSetting();
        }
    }

    #endregion

    /// <summary>
    /// Sets the current feature selection to the document named Default plus the extension; if no
    /// document has that name, the current item stays unchanged.
    /// </summary>
    private void SetDefaultSetting()
    {
      var name = "Default" + Zenlelio.Micro.Analyzing.FeatureSelectionDocument.Extension;
      foreach (Zenlelio.Micro.Analyzing.FeatureSelectionDocument item in ApplicationDocumentManager.Instance.Categories[DocumentCategories.FeatureSelections])
      {
        if (item.Name == name)
        {
          // The loop does not stop at a match, so with duplicate names the last one becomes
          // current.
          ApplicationDocumentManager.Instance.Categories[DocumentCategories.FeatureSelections].CurrentItem = item;
        }
      }
    }
  }
}
