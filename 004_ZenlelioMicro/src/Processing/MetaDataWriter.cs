/*
 * Saves the image document's entire metadata as XML under an ImageMetadata root, at the path the
 * naming generator derives from the naming format.
 */
namespace Zenlelio.Micro.Processing
{
    using Zenlelio.Micro;
    using CyriTix;

    /// <summary>
    /// Writes a full metadata snapshot to disk.
    /// </summary>
    internal static class MetaDataWriter
    {
        public static void WriteMetaData(ImageDocument imgDoc, IExportNamingGenerator namingGen)
        {
            string xmlFile = namingGen.GetFilenameForMetaDataXML();
            imgDoc.Metadata.SaveToXmlFile("ImageMetadata", xmlFile);
        }
    }
}
