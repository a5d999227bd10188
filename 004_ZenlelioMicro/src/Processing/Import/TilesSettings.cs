/*
 * Holds the mosaic grid size, tile overlap and scan motion mode, and persists them in a
 * TilesSettings element that SaveToXml adds under the parent store.
 */
using System.Windows;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing.Import
{
  /// <summary>
  /// Holds all necessary mosaic parameters
  /// </summary>
  public class TilesSettings : IXPersistable
  {
    #region Properties (4)

    /// <summary>
    /// Gets or sets the number of tiles in X dimension.
    /// </summary>
    /// <value>The tiles X.</value>
    public int TilesX { get; set; }

    /// <summary>
    /// Gets or sets the number of tiles in Y dimension.
    /// </summary>
    /// <value>The tiles Y.</value>
    public int TilesY { get; set; }

    public int TileOverlap { get; set; }

    public ScanMotionMode ScanMode { get; set; }

    /// <summary>
    /// TileRect is neither written nor read by the persistence methods, so it keeps only its
    /// in-memory value.
    /// </summary>
    public Rect TileRect { get; set; }

    #endregion Properties 
    
    #region Methods (2) 

    public void LoadFromXml(IXStorage st)
    {
      // Missing counts and overlap load as 0; a missing ScanMode arrives as an empty string and is
      // passed to PropertyConverter with Meander as the default value.
      this.TilesX = st.GetElementValue("TilesX", 0);
      this.TilesY = st.GetElementValue("TilesY", 0);
      this.TileOverlap = st.GetElementValue("TileOverlap", 0);
      this.ScanMode = PropertyConverter.GetEnumFromString<ScanMotionMode>(st.GetElementValue("ScanMode", string.Empty), ScanMotionMode.Meander);
    }

    public void SaveToXml(IXStorage st)
    {
      IXStorage tiles = st.AddElement("TilesSettings");
      tiles.AddElementValue("TilesX", this.TilesX);
      tiles.AddElementValue("TilesY", this.TilesY);
      tiles.AddElementValue("TileOverlap", this.TileOverlap);
      tiles.AddElementValue("ScanMode", this.ScanMode);
    }

    #endregion Methods 
  }
}
