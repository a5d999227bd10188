/*
 * Extends image selection for sequential import with a file list, prefix, suffix and source
 * directory, plus a switch and a file for the multi-page image case.
 */
using System.Collections.ObjectModel;
using Zenlelio.Micro.Processing.Import;

namespace Zenlelio.Micro.Processing.ViewModels
{
  #region Interfaces

  public interface IImportSequentialImageSelectionViewModel : IImageSelectionViewModel
  {
    #region Properties

    ObservableCollection<ImageFileInfo> Files { get; set; }

    string Prefix { get; set; }

    bool IsMultiPageImage { get; set; }

    ImageFileInfo MultiPageImageFile { get; set; }

    System.IO.DirectoryInfo Directory { get; set; }

    string Suffix { get; set; }

    #endregion Properties
  }

  #endregion Interfaces
}
