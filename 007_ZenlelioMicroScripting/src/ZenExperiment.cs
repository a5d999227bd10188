/*
 * Wraps one hardware experiment so scripts can create, open, save, rename, delete and load it, and
 * makes a loaded one the active experiment of the shared acquisition wrapper. SaveAs, Load and
 * Rename resolve names the same way: a missing extension gets the experiment extension, and a name
 * whose directory does not exist goes under the experiments subfolder of My Documents. Load reuses
 * an experiment already open in the document manager before reading a file.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Document;
using CyriTix;
using Zenlelio.Micro.Scripting.Enumerations;

namespace Zenlelio.Micro.Scripting
{
  public class ZenExperiment : StandardOleMarshalObject  
  {
    #region Constructors + Destructors

    /// <summary>
    ///   Initializes a new instance of the ZenExperiment class.
    /// </summary>
    public ZenExperiment()
    {
      this.experiment = new HardwareExperiment();
    }

    /// <summary>
    ///   Initializes a new instance of the ZenExperiment class.
    /// </summary>
    public ZenExperiment( string fileName )
    {
      this.experiment = new HardwareExperiment();
      // Opens the file exactly as given, without the extension and folder resolution that Load
      // applies.
      this.experiment.Open( fileName );
    }

    /// <summary>
    ///   Initializes a new instance of the Experiment class.
    /// </summary>
    /// <param name="experiment"> The experiment to wrap. </param>
    internal ZenExperiment( HardwareExperiment experiment )
    {
      this.experiment = experiment;
    }

    #endregion
    #region Public Properties

    /// <summary>
    ///   Gets the name of the experiment.
    /// </summary>
    /// 
    /// <value>
    ///   The name.
    /// </value>
    public string Name
    {
      get
      {
        if ( this.experiment != null )
          return this.experiment.Name;
        return String.Empty;
      }
    }
    #endregion
    #region Public Functions

    private HardwareExperiment experiment;

    [ComVisible( false )]
    [EditorBrowsable( EditorBrowsableState.Advanced )]
    public HardwareExperiment Core
    {
      get
      {
        // The field is null only when the internal constructor received null; an empty experiment
        // is then created, so Core never returns null.
        if ( this.experiment == null )
          this.experiment = new HardwareExperiment();

        return this.experiment;
      }
    }

    /// <summary>
    ///   Saves this instance.
    ///   This method should be used in use cases in which a file already exists or you are sure that you don't override another file during the save process.
    ///   If you don't use this method on a experiment that has never been saved before, SaveAs(string) will be called internally with "Experiment" as file name.
    /// </summary>
    public void Save()
    {
      // A null FileInfo marks a never-saved experiment, which is saved to the default folder as
      // Experiment plus the extension.
      if ( this.experiment.FileInfo != null )
        this.experiment.Save();
      else
        SaveAs( "Experiment" + HardwareExperiment.FileExtension );
    }

    /// <summary>
    ///   Saves the given experiment to the specified file name.
    /// </summary>
    /// 
    /// <param name="fileName"> Name of the file. If this file already exists the file will be overridden. If no path is used in filename the path "My Documents"/"ZEN"/"Experiments" is used to create the file. </param>
    public void SaveAs( string fileName )
    {
      var extension = Path.GetExtension( fileName );
      if ( string.IsNullOrEmpty( extension ) )
        fileName = Path.ChangeExtension( fileName, HardwareExperiment.FileExtension ); 
     

      string dirName = null;
      dirName = Path.GetDirectoryName( fileName );
      
      // Example: "Run1" has no directory part, so GetDirectoryName gives an empty string and
      // Directory.Exists is false, and the file lands in My Documents, then the subfolder, as Run1
      // plus the extension. A rooted last argument makes Path.Combine discard the earlier parts,
      // so a full path with a missing folder stays as given.
      if ( !Directory.Exists( dirName ) )
      {
        dirName = ApplicationEnvironment.Instance.GetFolderPath( Zenlelio.Micro.SpecialFolder.MyDocuments );
        fileName = Path.Combine( dirName, HardwareExperimentCollection.SubFolder, fileName );
      }  
      this.experiment.SaveAs( fileName );
    }

    /// <summary>
    ///   Loads the experiment stored in an image, saves it under the image name and makes it the active experiment.
    /// </summary>
    /// 
    /// <param name="image"> The image that belongs to the experiment. </param>
    public void LoadFromImage( ZenImage image )
    {
      // An image without stored experiment data leaves this wrapper and the active experiment
      // untouched.
      if ( image.Core.Metadata.HasExperimentStorage )
      {
        IXStorage storage = image.Core.Metadata.ExperimentStorage;

        this.experiment = new HardwareExperiment();
        // Core returns the experiment just assigned, so the XML is loaded into the new object.
        this.Core.LoadFromXml( storage );

        // Example: an image file cells.czi gives cellsExperiment, which SaveAs extends and places
        // in the default experiments folder.
        SaveAs( System.IO.Path.GetFileNameWithoutExtension( image.Core.FileName ) + "Experiment");
       
        ZenWrapperCore.Instance.Acquisition.Experiments.ActiveExperiment = this;
      }
    }

    /// <summary>   Try to load an experiment from a file. </summary>  
    /// <param name="fileName">   Filename of the file. </param>
    public void Load( string fileName )
    {
      var extension = Path.GetExtension( fileName );
      if ( string.IsNullOrEmpty( extension ) )
        fileName = Path.ChangeExtension( fileName, HardwareExperiment.FileExtension );

      string dirName = null;
      dirName = Path.GetDirectoryName( fileName );
      if ( !Directory.Exists( dirName ) )
      {
        dirName = ApplicationEnvironment.Instance.GetFolderPath( Zenlelio.Micro.SpecialFolder.MyDocuments );
        fileName = Path.Combine( dirName, HardwareExperimentCollection.SubFolder, fileName);
      }     

      var found = false;
      foreach ( HardwareExperiment experiment in ApplicationDocumentManager.Instance.Categories[DocumentCategories.Experiments] )
      {
        // Document names include the extension, so they are compared with the file name of the
        // resolved path. The loop does not stop at a match, so the last match wins.
        if ( experiment.Name == Path.GetFileName( fileName ) )
        {
          this.experiment = experiment;
          found = true;
        }
      }
      
      // Unlike ZenFeatureSet.Load, an experiment opened from file here is not added to the
      // document category.
      if (!found)
      {
        this.experiment = new HardwareExperiment();
        Core.Open( fileName );
      }
      // Runs on both paths, so after Load returns normally the active experiment is always this
      // wrapper.
      ZenWrapperCore.Instance.Acquisition.Experiments.ActiveExperiment = this;
    }

    /// <summary>
    ///   Renames this experiment.
    /// </summary>
    /// 
    /// <param name="newFileName"> Name of the new file. </param>
    public void Rename( string newFileName )
    {
      //Add HardwareExperimentExtension if the file name contains no extension
      var extension = Path.GetExtension( newFileName );
      if ( string.IsNullOrEmpty( extension ) )
        newFileName = Path.ChangeExtension( newFileName, HardwareExperiment.FileExtension );


      string dirName = null;
      dirName = Path.GetDirectoryName( newFileName );
      if ( ! Directory.Exists( dirName ) )
      {
        dirName = ApplicationEnvironment.Instance.GetFolderPath( Zenlelio.Micro.SpecialFolder.MyDocuments );
        newFileName = Path.Combine( dirName, HardwareExperimentCollection.SubFolder, newFileName );
      }

      this.experiment.RenameFile( newFileName );
      // Keeps the in-memory name in step with the new file name, extension included.
      this.experiment.Name = Path.GetFileName( newFileName );
    }

    /// <summary>
    ///   Deletes this experiment.
    /// </summary>
    public void Delete()
    {
      // Only the file is removed; this wrapper still holds the experiment object afterwards.
      this.experiment.DeleteFile();
    }
    #endregion
  }
}
