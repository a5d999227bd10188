/*
 * Edits a FileInfo-valued function parameter through a text path, with the file filter and start
 * folder taken from file metadata. A nested factory, created lazily and shared, builds this view
 * model only for parameters whose type is FileInfo.
 */
using System;
using System.IO;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Processing.Reflection;

namespace Zenlelio.Micro.Processing.ViewModels
{
  public class FileParameterViewModel : SingleFunctionParameterViewModel
  {
    #region Factory

    /// <summary>
    /// Created on the first GetFactory call and reused after that.
    /// </summary>
    static readonly Lazy<Factory> factory = new Lazy<Factory>();

    [UsedImplicitly]
    sealed class Factory : IFunctionPropertyViewModelFactory {
      #region IFunctionPropertyViewModelFactory Members

      public bool CanCreateViewModel(IFunctionProperty functionProperty)
      {
        // Both conditions are required: the property must be a parameter and must be typed
        // FileInfo.
        bool result = functionProperty.IsParameter();
        result = result && (functionProperty.PropertyType == typeof(FileInfo));
        return result;
      }

      public FunctionPropertyViewModel TryCreateViewModel(IFunctionProperty functionProperty)
      {
        SingleFunctionParameterViewModel result = null;
        if (CanCreateViewModel(functionProperty))
        {
          result = new FileParameterViewModel(functionProperty);
        }
        return result;
      }

      #endregion
    }

    #endregion

    public FileParameterViewModel(IFunctionProperty functionProperty) : base(functionProperty)
    {
      // Guards the FileInfo cast in File against properties of any other type.
      if (functionProperty.PropertyType != typeof(FileInfo))
      {
        throw new ArgumentException("Must be a FileInfo-valued function property.", "functionProperty");
      }
    }

    public FileInfo File
    {
      get { return (FileInfo)Value; }
      set { Value = value; }
    }

    public string FilePath
    {
      get { return File == null ? string.Empty : File.FullName; }
      set { 
        // Null or empty clears the file. Example: while no file is set, assigning an empty string
        // matches FilePath and nothing changes.
        if (FilePath != value)
        File = string.IsNullOrEmpty(value) ? null : new FileInfo(value); 
      }
    }

    public string FileFilter
    {
      get { return FileMetadata.FileFilter; }
    }

    public string Folder
    {
      // Uses the current file's directory, or else the default folder from metadata.
      get { return !string.IsNullOrEmpty(FilePath) ? Path.GetDirectoryName(FilePath) : FileMetadata.DefaultFolder; }
    }

    FileMetadata FileMetadata
    {
      get { return Metadata.GetValueMetadata<FileMetadata>(); }
    }

    public static IFunctionPropertyViewModelFactory GetFactory()
    {
      return factory.Value;
    }
  }
}
