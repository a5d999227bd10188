/*
 * Static entry points hand out the native-backed implementations of the Micro interfaces.
 * CreateMovieWriterEnumerator and CreateLSMImportFactory build a new object on each call, while
 * CreateOpenGpsExporter returns the one shared exporter, or null when the openGPS library can't be
 * loaded.
 */
using Zenlelio.Native.MovieWriter;
using Zenlelio.Native.LSMImport;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro;

namespace Zenlelio.Native
{
    public sealed class ClassFactory
    {
        /// <summary>
        /// The private constructor keeps the class from being instantiated, since every member is
        /// static.
        /// </summary>
        private ClassFactory()
        {
        }

        public static IMovieWriterEnumerator CreateMovieWriterEnumerator()
        {
            return new CMovieWriterEnumerator();
        }

        public static ILSMImportFactory CreateLSMImportFactory()
        {
            return new CLSMImportFactory();
        }

        public static IOpenLibTiff CreateLibTIFF()
        {
            return COpenLibTiff.GetLibTiffOpen();
        }

        public static ICracks2Polygon CreateCracks2Polygon()
        {
            return CCrack2Polygon.GetInstance();
        }


        /************************************
         * OPEN GPS EXPORTER 
         */
        public static IOpenGpsExporter CreateOpenGpsExporter()
        {
            return COpenGpsExporter.GetInstance();
        }
    }
}
