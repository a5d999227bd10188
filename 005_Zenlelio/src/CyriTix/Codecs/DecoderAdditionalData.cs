namespace CyriTix.Codecs
{
    /// <summary>
    /// Keys for additional decoder data.
    /// </summary>
    public static class DecoderAdditionalData
    {
        /// <summary>
        /// Key telling to keep the data encoded.
        /// </summary>
        public static readonly string KeepEncoded = "KeepEncoded";
    }
}
