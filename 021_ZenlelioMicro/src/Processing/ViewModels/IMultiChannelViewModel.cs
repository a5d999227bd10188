/*
 * Exposes the channel list of a multi-channel import, a UseChannelAsIdentifier switch, and
 * ChannelModified, whose argument carries a channel. GetImportChannelSettings turns the list into
 * settings objects, and ResetToDefault restores the starting state.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Zenlelio.Micro.Processing.Import;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing.ViewModels
{
  #region Interfaces

  public interface IMultiChannelViewModel
  {
    #region Events

    event System.EventHandler<EventArgs<ImportChannelViewModel>> ChannelModified;

    #endregion Events

    #region Properties

    ObservableCollection<ImportChannelViewModel> Channels { get; }
    bool UseChannelAsIdentifier { get; set; }

    #endregion Properties

    #region Methods

    IList<ImportChannelSettings> GetImportChannelSettings();

    void ResetToDefault();

    #endregion Methods
  }

  #endregion Interfaces
}
