namespace CZItoTIFFConverter
{
    /// <summary>
    /// State of one file in a batch conversion.
    /// </summary>
    public enum conversionStates
    {
        pending,
        converting,
        converted
    }
}
