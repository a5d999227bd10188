namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// How the content of a formula of a given MIME type is held: as text, as XML or as binary data.
    /// </summary>
    public enum DataRepresentation
    {
        Text,
        Xml,
        Binary
    }
}
