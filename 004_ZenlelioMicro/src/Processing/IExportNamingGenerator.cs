/*
 * Produces file names for exported pictures from picture info and an extension, and names for the
 * file-specific metadata, metadata XML and archive files.
 */
namespace Zenlelio.Micro.Processing
{
  /// <summary>
  /// Generates the names of exported files.
  /// </summary>
  internal interface IExportNamingGenerator
  {
    string GenerateFilename(ExportNamingPictureInfo picInfo, string fileExtension);

    string GetFilenameForFileSpecificMetaInfo();

    string GetFilenameForMetaDataXML();

    string GetFilenameForArchive(string fileExtension);
  }
}
