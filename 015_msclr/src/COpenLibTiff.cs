/*
 * Keeps one shared COpenLibTiff and sets LibTIFF's global error and warning handlers when that
 * instance is first created.
 */
using Zenlelio.Micro.Interfaces;

internal class COpenLibTiff : IOpenLibTiff
{
    private static COpenLibTiff libTIFFOpen;

    private COpenLibTiff() { }

    public static COpenLibTiff GetLibTiffOpen()
    {
        // The handlers are installed only on the first call. Later calls return the existing
        // instance without touching the native handlers again.
        if (libTIFFOpen == null)
        {
            libTIFFOpen = new COpenLibTiff();
            int handler = NativeMethods.TiffHandler;
            NativeMethods.TIFFSetErrorHandler(handler);
            NativeMethods.TIFFSetErrorHandlerExt(0);
            NativeMethods.TIFFSetWarningHandler(handler);
            NativeMethods.TIFFSetWarningHandlerExt(0);
        }
        return libTIFFOpen;
    }
}
