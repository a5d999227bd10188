/*
 * Keeps one shared COpenLibTiff and sets LibTIFF's global error and warning handlers when that
 * instance is first created.
 */
using Zenlelio.Micro.Interfaces;
using Zenlelio.Native;
using System.IO;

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

    /// <summary>
    /// Returns null when the file can't be opened, or exists and overwriteExisting is false;
    /// GetErrorMessage then tells what libtiff reported.
    /// </summary>
    public virtual unsafe ILibTiffWrite TIFFOpen(string filename, string mode, bool overwriteExisting)
    {
        if (!overwriteExisting && mode.IndexOf('w') >= 0 && File.Exists(filename))
            return null;
        tiff* tif = NativeMethods.TIFFOpen(filename, mode);
        return tif == null ? null : new CLibTiffWrite(tif);
    }

    public virtual unsafe ILibTiffRead TiffOpenRead(string filename)
    {
        tiff* tif = NativeMethods.TIFFOpen(filename, "r");
        return tif == null ? null : new CLibTiffRead(tif);
    }

    public virtual string GetErrorMessage()
    {
        return NativeMethods.LastMessage;
    }
}
