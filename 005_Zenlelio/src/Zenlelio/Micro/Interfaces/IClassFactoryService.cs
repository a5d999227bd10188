/*
 * Service that hands out new instances of the LSM importer, crack-to-polygon converter, movie
 * writer enumerator, TIFF library and OpenGps exporter interfaces.
 */
namespace Zenlelio.Micro.Interfaces
{
    public interface IClassFactoryService: IService
    {
        ILSMImporter CreateLsmImporter(string fileName, bool delayLoad);

        ICracks2Polygon CreateCracks2Polygon();

        IMovieWriterEnumerator CreateMovieWriterEnumerator();
        IOpenLibTiff CreateLibTiff();
        IOpenGpsExporter CreateOpenGpsExporter();
    }
}
