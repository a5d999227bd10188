/*
 * Holds the tile grid, tile overlap and scan mode for a mosaic import. The defaults are a 2 by 2
 * grid, an overlap of 10 and double meander scanning.
 */
namespace Zenlelio.Micro.Processing.ViewModels
{
    using Zenlelio.Micro.Reflection;

	using Zenlelio.Micro.Processing.Import;
	using Zenlelio.Micro.Processing.ViewModels;

    /// <summary>
    /// View model for the mosaic parameters
    /// </summary>
	[DataContextEntry("ImportImageTilesViewModel")]	
    public class ImportMosaicViewModel : ViewModelBase, IImportMosaicViewModel
    {              
        #region constructor 

        /// <summary>
        /// constructor
        /// </summary>
        public ImportMosaicViewModel()
        {
            TilesX = 2;
            TilesY = 2;
            TileOverlap = 10;
            ScanMode = ScanMotionMode.DoubleMeander;
        }
        #endregion

        #region api
        /// <summary>
        /// These are plain auto-properties that raise no change notification, so bindings see new
        /// values only after ResetToDefaults notifies them.
        /// </summary>
        public int TilesX{ get; set; }
        public int TilesY{ get; set; }
        public int TileOverlap{ get; set; }
        public ScanMotionMode ScanMode{ get; set; }

        /// <summary>
        /// Mirrors the constructor defaults, so keep both in step when a default changes.
        /// </summary>
        public void ResetToDefaults()
        {
            this.TilesX = 2;
            this.TilesY = 2;
            this.TileOverlap = 10;
            this.ScanMode = ScanMotionMode.DoubleMeander;

            this.OnPropertyChanged("TilesX");
            this.OnPropertyChanged("TilesY");
            this.OnPropertyChanged("TileOverlap");
            this.OnPropertyChanged("ScanMode");
        }
        #endregion       
    }
}
