/*
 * Holds mosaic import settings: tile counts along X and Y, tile overlap and scan motion mode, with
 * ResetToDefaults to restore them.
 */
using Zenlelio.Micro.Processing.Import;

namespace Zenlelio.Micro.Processing.ViewModels
{
  #region Interfaces

  public interface IImportMosaicViewModel
  {
    #region Properties

    int TilesX { get; set; }

    int TilesY { get; set; }

    int TileOverlap { get; set; }

    ScanMotionMode ScanMode { get; set; }

    #endregion Properties

    #region Methods

    void ResetToDefaults();

    #endregion Methods
  }

  #endregion Interfaces
}
