/*
 * Holds three fixed, read-only text labels that name groups of file types.
 */
namespace Zenlelio.Micro.Document;

public static class FileTypeGroups
{
    public static readonly string CZImages = "Carl Zenlelio Image";
    public static readonly string Images = "Image files";
    public static readonly string Data = "Data files";
}
