/*
 * Gives scripts the acquisition entry points: an experiment collection created lazily and kept for
 * this object's life, and a path builder for .czi image files.
 */
using System.Runtime.InteropServices;
using System.Windows;

using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Scripting.Enumerations;

namespace Zenlelio.Micro.Scripting.Core
{
  [ComVisible(false)]
  public class ZenAcquisitionCore : StandardOleMarshalObject
  {
    #region Public Properties

    private ZenExperiments experiments;

    /// <summary>
    ///   Gets the experiments.
    /// </summary>
    /// 
    /// <value>
    ///   The experiments.
    /// </value>
    public ZenExperiments Experiments
    {
      get
      {
        if (experiments == null)
          experiments = new ZenExperiments();

        return experiments;
      }

    }
    #endregion

    /// <summary>
    ///   Gets the full path of a .czi image file with the given name.
    /// </summary>
    /// <param name="name"> The image name without extension. </param>
    /// 
    public string GetImageName( string name )
    {
      string filename = null;

      // Prefers the experiments folder and falls back only when it is missing; the image file
      // itself is neither checked nor created.
      filename = ApplicationEnvironment.Instance.GetFolderPath( Zenlelio.Micro.SpecialFolder.ZenExperiments );
      
      if ( ! System.IO.Directory.Exists( filename ) )
      {
        // fall back to the default acquisition directory
        filename = ApplicationEnvironment.Instance.GetFolderPath( Zenlelio.Micro.SpecialFolder.AcquisionDefaultDirectory );
      }  
      // Example: the name "Scan1" yields <folder>\Scan1.czi; the extension is always appended, so
      // "Scan1.czi" becomes Scan1.czi.czi.
      string czifilename = System.IO.Path.Combine( filename, name + ".czi");
      return czifilename;
    }
  }
}
