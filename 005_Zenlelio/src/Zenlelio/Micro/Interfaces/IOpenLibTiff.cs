using System;
using CyriTix;

namespace Zenlelio.Micro.Interfaces
{
    /// <summary>
    /// Wraps a TIFF library. Open calls throw on failure, so GetErrorMessage is not the error
    /// check.
    /// </summary>
    public interface IOpenLibTiff
    {
        /// <summary>
        /// This is the main function for opening a TIFF file.
        /// The function will get the default directory of the specified TIFF-file.
        /// </summary>
        /// <param name="filename">filename of the TIFF-file</param>
        /// <param name="mode">open mode is as follows:<br/>
        ///      'r'  open for reading<br/>
        ///      'w'  open for writing<br/>
        ///      'a'  open for appending<br/>
        /// </param>
        /// <param name="overwriteExisting">open the file in overwrite mode= overwrite an existing file</param>
        /// <returns>reference to the oC-style TIFF opened</returns>
        /// <remarks>
        /// If an error occurs during Tiff-File opening, an exception will be thrown. Do not
        /// call Lasterror to determine whether an error has occured.
        /// The caller is responsible for calling close after having finished using the
        /// TIFF file.
        /// 
        /// If no default directory could be found (could be a valid case), the default directory is
        /// set to - 1. The caller is responsible for checking this case and setting the default directory
        /// then manually by calling SetDirectory.
        /// </remarks>
        ILibTiffWrite TIFFOpen(string filename, string mode, bool overwriteExisting);

        /// <summary>
        /// This is the main function for opening a TIFF file for reading.
        /// </summary>
        /// <param name="filename">filename of the TIFF-file</param>
        /// <remarks>
        /// If an error occurs during Tiff-File opening, an exception will be thrown. Do not 
        /// call Lasterror to determine whether an error has occured.
        /// The caller is responsible for calling close after having finished using the TIFF file.
        /// </remarks>
        ILibTiffRead TiffOpenRead(string filename);


        /// <summary>
        /// get the last error message.
        /// </summary>
        string GetErrorMessage();
    }

    /// <summary>
    /// Reads a TIFF file. Dispose it or call Close when done.
    /// </summary>
    public interface ILibTiffRead : IDisposable
    {
        /// <summary>
        /// Reads a tag value as raw bytes.
        /// </summary>
        byte[] GetFieldAsByte(int tag);
        /// <summary>
        /// Returns null when the tag is not present as an int.
        /// </summary>
        int? GetFieldAsInt(int tag);
        /// <summary>
        /// Moves to a directory by number.
        /// </summary>
        void Seek(int dirNo);
        /// <summary>
        /// Nullable, so callers must handle null.
        /// </summary>
        PixelType? GetPixelType();
        void ReadImage(LibTiffReadImageInfo imageInfo);
        void Close();
        /// <summary>
        /// Maps a row and sample to a strip number; for striped files.
        /// </summary>
        int ComputeStrip(int row, short sample);
        /// <summary>
        /// Maps coordinates and a sample to a tile number; for tiled files.
        /// </summary>
        int ComputeTile(int x, int y, int z, short s);
        bool IsTiled();
    }

    /// <summary>
    /// Writes a TIFF file. Tags must be set before strips or tiles are written, since the encoding
    /// follows the current directory's tags.
    /// </summary>
    public interface ILibTiffWrite : IDisposable
    {
        /// <summary>
        /// Encode a strip of data and write it to the output file.
        /// </summary>
        /// <param name="stripno"></param>
        /// <param name="buffer"></param>
        /// <param name="bufferSize">
        /// The buffer size specifies how much data is to be encoded and written.
        /// </param>
        /// <returns> Strips are encoded according to the compression scheme specified
        /// by the COMPRESSION tag. When the data is written to the file, the strip is 
        /// placed at the end of the file, retaining any other data previously written.
        /// The default file position is set so that the next strip - after the one just
        /// written - may be written with another call to TIFFWriteEncodedStrip.
        /// 
        /// TIFFWriteEncodedStrip expects that the amount of i-data provided is no more
        /// than that calculated by TIFFStripSize.Typically, this value is equal to the 
        /// number of rows in the strip.
        /// 
        /// For applications that suspect the data may exceed the calculated size appropriately
        /// creating unexpected encoded image, the library provides TIFFWriteRawStrip. 
        /// This routine packages raw data without applying any compression or
        /// data format conversion before writing.
        /// Should TIFFWriteEncodedStrip be passed more data than immediately expected 
        /// a warning will be displayed. Consequently, the caller should take the approcpriate
        /// measures to ensure data integrity.
        /// </returns>
        int WriteEncodedStrip(int stripno, byte[] buffer, int bufferSize);

        /// <summary>
        /// Writes the buffer without compression or conversion.
        /// </summary>
        int WriteRawStrip(int stripno, byte[] buffer, int bufferSize);

        /// <summary>
        /// Same as the strip form, but for tiles.
        /// </summary>
        int WriteEncodedTile(int tileNo, byte[] buffer, int bufferSize);

        int WriteRawTile(int tileNo, byte[] buffer, int bufferSize);

        /// <summary>
        /// The value count and types depend on the tag.
        /// </summary>
        int SetField(int tag, params object[] value);

        /// <summary>
        /// write current directory out to the file and creates a new directory for subsequently
        /// written TIFF tags and image data.
        /// </summary>
        /// <remarks>
        /// Before writing a new directory, all data marked for the previous directory are written
        /// out. 
        /// 
        /// For applications that need to insert a subfile into an existing file use the 
        /// TIFFSetSubDirectory routine to set the next directory location to write.
        /// </remarks>
        int WriteDirectory();

        /// <summary>
        /// Close an open file. Any pending data is flushed, and all memory
        /// and file resources associated an open file discarded.
        /// </summary>
        /// <remarks>Since Close flushes all pending information to disk, it is not necessary to 
        /// invoke WriteDirectory before Close unless that last directory of the file 
        /// needs to be rewritten.
        /// </remarks>
        void Close();

        /// <summary>
        /// Returns the number of bytes required to store a complete decoded and packed raster
        /// scanline (as retured by ReadScanline). The value returned is based upon the current
        /// compression scheme and data-related settings(such as bits/sample, samples/pixel, etc.)
        /// </summary>
        int DefaultStripSize(int request);

        /// <summary>
        /// Erases the contents of a currently open per-directory information  block
        /// if there has been any action taken. If WriteDirectory has just been
        /// called, this function does nothing. If a TIFFReadXXXX call has been
        /// called, the current directory will be flushed (if m0wrtiff = TRUE) and then erased,
        /// then NO action is taken on a following 
        /// </summary>
        int Flush();

        /// <summary>
        /// Use this to get the strip index to pass to the write methods.
        /// </summary>
        int ComputeStrip(int row, short sample);
        int ComputeTile(int x, int y, int z, short s);
    }
}
