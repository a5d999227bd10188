/*
 * Wraps an open LibTIFF handle for reading. It selects directories, reads scanlines into a
 * caller's buffer and passes strip and tile lookups through to the native library. Planar RGB data
 * is turned into interleaved BGR by native copy helpers. Closing follows the same once-only
 * pattern as the writer.
 */
using System;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Native;
using BitMiracle.LibTiff.Classic;
using CyriTix;

internal partial class CLibTiffRead : ILibTiffRead
{
    private unsafe tiff* pTiff;

    public unsafe CLibTiffRead(tiff* tif)
    {
        this.pTiff = tif;
    }

    private unsafe CLibTiffRead()
    {
        this.pTiff = null;
    }

    ~CLibTiffRead()
    {
        Dispose(false);
    }

    protected unsafe void InternalDispose(bool disposing)
    {
        if (pTiff != null)
        {
            Close();
            pTiff = null;
        }
    }

    /// <summary>
    /// Two checks run in turn. First, values above 65535 are rejected, because the later ushort
    /// cast would truncate them, for example 65536 to 0. Second, the index must be below the file's
    /// directory count, so with 3 directories only 0, 1 and 2 are accepted.
    /// </summary>
    public virtual unsafe void Seek(int dirNo)
    {
        if (dirNo > 0xFFFF)
        {
            throw new ArgumentOutOfRangeException("Invalid dirNo.");
        }

        int numDirs = NativeMethods.TIFFNumberOfDirectories(this.pTiff);
        if (dirNo >= numDirs)
        {
            throw new ArgumentOutOfRangeException("Invalid dirNo.");
        }
        NativeMethods.TIFFSetDirectory(this.pTiff, (ushort)dirNo);
    }

    public virtual void ReadImage(LibTiffReadImageInfo readInfo)
    {
        InternalReadImage(readInfo);
    }

    public virtual unsafe void Close()
    {
        tiff* tifPtr = this.pTiff;

        if (tifPtr != null)
        {
            NativeMethods.TIFFClose(tifPtr);
            this.pTiff = null;
        }
    }

    /// <summary>
    /// Turns the native nonzero-means-true result into a bool.
    /// </summary>
    public virtual unsafe bool IsTiled()
    {
        return NativeMethods.TIFFIsTiled(this.pTiff) != 0;
    }

    public virtual unsafe int ComputeStrip(int row, short sample)
    {
        return (int)NativeMethods.TIFFComputeStrip(this.pTiff, (uint)row, (ushort)sample);
    }

    public virtual unsafe int ComputeTile(int x, int y, int z, short s)
    {
        return (int)NativeMethods.TIFFComputeTile(this.pTiff, (uint)x, (uint)y, (uint)z, (ushort)s);
    }

    /// <summary>
    /// Row r is read into PtrBuffer + LineStride * r, always from sample plane 0. With LineStride
    /// 1024, row 3 starts at byte offset 3072. The buffer must hold at least height times
    /// LineStride bytes.
    /// </summary>
    private unsafe void InternalReadLines(LibTiffReadImageInfo readInfo, uint height)
    {
        NativeMethods.TIFFScanlineSize(pTiff);

        for (uint row = 0; row < height; row++)
        {
            void* lineBuffer = (byte*)readInfo.PtrBuffer.ToPointer() + readInfo.LineStride * (int)row;
            NativeMethods.TIFFReadScanline(pTiff, lineBuffer, row, 0);
        }
    }

    /// <summary>
    /// The native helper reads the separate R, G and B planes and writes them interleaved in B, G,
    /// R order into the buffer from readInfo.
    /// </summary>
    private unsafe void InternalReadLinesPlanarBGR24(LibTiffReadImageInfo readInfo, uint width, uint height)
    {
        NativeMethods.CopyPlanarRGB24toInterleavedBGR24(readInfo, pTiff, width, height);
    }

    private unsafe void InternalReadLinesPlanarBGR48(LibTiffReadImageInfo readInfo, uint width, uint height)
    {
        NativeMethods.CopyPlanarRGB48toInterleavedBGR48(readInfo, pTiff, width, height);
    }

    private unsafe void InternalReadLinesPlanarBgr96Float(LibTiffReadImageInfo readInfo, uint width, uint height)
    {
        NativeMethods.CopyPlanarRGB96FtoInterleavedBGR96F(readInfo, pTiff, width, height);
    }

    /// <summary>
    /// Both paths close the handle, since it refers only to native state.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            InternalDispose(true);
        }
        else
        {
            InternalDispose(false);
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The bytes of the tag's value (for a counted array, the array); null when the tag is absent.
    /// </summary>
    public virtual unsafe byte[] GetFieldAsByte(int tag)
    {
        FieldValue[] value = NativeMethods.TIFFGetField(this.pTiff, tag);
        return value == null ? null : value[value.Length - 1].GetBytes();
    }

    /// <summary>
    /// Null when the tag is absent.
    /// </summary>
    public virtual unsafe int? GetFieldAsInt(int tag)
    {
        FieldValue[] value = NativeMethods.TIFFGetField(this.pTiff, tag);
        return value == null ? null : value[0].ToInt();
    }

    /// <summary>
    /// The pixel type of the current directory; null when no pixel type fits its bits per sample,
    /// samples per pixel and sample format.
    /// </summary>
    public virtual PixelType? GetPixelType()
    {
        int bits = GetFieldAsInt((int)TiffTag.BITSPERSAMPLE) ?? 1;
        int samples = GetFieldAsInt((int)TiffTag.SAMPLESPERPIXEL) ?? 1;
        bool isFloat = GetFieldAsInt((int)TiffTag.SAMPLEFORMAT) == (int)SampleFormat.IEEEFP;

        if (samples == 1 && bits == 8 && !isFloat) return PixelType.Gray8;
        if (samples == 1 && bits == 16 && !isFloat) return PixelType.Gray16;
        if (samples == 1 && bits == 32 && isFloat) return PixelType.Gray32Float;
        if (samples == 3 && bits == 8 && !isFloat) return PixelType.Bgr24;
        if (samples == 3 && bits == 16 && !isFloat) return PixelType.Bgr48;
        if (samples == 3 && bits == 32 && isFloat) return PixelType.Bgr96Float;
        if (samples == 4 && bits == 8 && !isFloat) return PixelType.Bgra32;
        return null;
    }

    private void InternalReadImage(LibTiffReadImageInfo readInfo)
    {
        uint width = (uint)readInfo.Width;
        uint height = (uint)readInfo.Height;
        bool planar = GetFieldAsInt((int)TiffTag.PLANARCONFIG) == (int)PlanarConfig.SEPARATE;

        if (planar && readInfo.PixelType == PixelType.Bgr24)
            InternalReadLinesPlanarBGR24(readInfo, width, height);
        else if (planar && readInfo.PixelType == PixelType.Bgr48)
            InternalReadLinesPlanarBGR48(readInfo, width, height);
        else if (planar && readInfo.PixelType == PixelType.Bgr96Float)
            InternalReadLinesPlanarBgr96Float(readInfo, width, height);
        else
            InternalReadLines(readInfo, height);
    }
}
