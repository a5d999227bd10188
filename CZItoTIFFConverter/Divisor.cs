namespace CZItoTIFFConverter
{
    /// <summary>
    /// Zoom divisor of the converted image: d4 writes a quarter of the width and of the height. The
    /// value of each member is its divisor.
    /// </summary>
    public enum Divisor
    {
        d1 = 1,
        d2 = 2,
        d4 = 4,
        d8 = 8,
        d16 = 16,
        d32 = 32,
        d64 = 64,
        d128 = 128,
        d256 = 256
    }
}
