/*
 * Writes export info to a named file under the given export options.
 */
namespace Zenlelio.Micro.Interfaces
{
    public interface IOpenGpsExporter
    {
        void Write(string fileName, OpenGpsExportInfo info, OpenGpsExportOptions options);
    }
}
