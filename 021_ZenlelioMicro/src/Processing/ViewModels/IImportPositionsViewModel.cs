/*
 * Exposes a settable observable collection of import positions, which can be edited in place or
 * replaced, plus ResetToDefaults.
 */
using System.Collections.ObjectModel;
using Zenlelio.Micro.Processing.Import;

namespace Zenlelio.Micro.Processing.ViewModels
{
  #region Interfaces

  public interface IImportPositionsViewModel
  {
    #region Properties

    ObservableCollection<Position> Positions { get; set; }

    #endregion Properties

    #region Methods

    void ResetToDefaults();

    #endregion Methods
  }

  #endregion Interfaces
}
