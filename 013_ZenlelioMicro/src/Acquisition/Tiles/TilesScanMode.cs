namespace Zenlelio.Micro.Acquisition
{
    /// <summary>
    /// The order the tiles are visited in: rows back and forth, rows always the same way, or a continuous stage motion.
    /// </summary>
    public enum TilesScanMode
    {
        Meander = 0,
        Comb = 1,
        Continuous = 2
    }
}
