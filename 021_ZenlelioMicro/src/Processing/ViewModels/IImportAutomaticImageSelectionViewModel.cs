/*
 * Extends image selection for automatic import with a file list, prefix and suffix strings and a
 * multi-channel switch. UpdatePreview takes a list of channel names and a flag saying whether
 * those names serve as identifiers.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Zenlelio.Micro.Processing.Import;

namespace Zenlelio.Micro.Processing.ViewModels
{
  #region Interfaces

  public interface IImportAutomaticImageSelectionViewModel : IImageSelectionViewModel
  {
    #region Properties

    ObservableCollection<ImageFileInfo> Files { get; set; }
    string Prefix { get; set; }
    string Suffix { get; set; }

    #endregion Properties

    #region Methods

    void UpdatePreview(IList<string> channelNames, bool useChannelNamesAsIdentifiers);

    bool UseMultiChannelDefinition { get; set; }

    #endregion Methods
  }

  #endregion Interfaces
}
