// Stand-in for the native functions that the C++/CLI wrappers of 015 and 029 call: libtiff (each tiff* handle stands for one
// BitMiracle.LibTiff.NET Tiff object, so the wrappers read and write real TIFF files), the processor-feature query, the
// crack-to-polygon routine and the native heap.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using BitMiracle.LibTiff.Classic;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Native
{
    internal static unsafe class NativeMethods
    {
        private static readonly Dictionary<IntPtr, Tiff> files = new Dictionary<IntPtr, Tiff>();

        /// <summary>
        /// The handler that keeps the last message for GetErrorMessage.
        /// </summary>
        internal const int TiffHandler = 1;

        internal static string LastMessage { get; private set; }

        private sealed class MessageHandler : TiffErrorHandler
        {
            public override void ErrorHandler(Tiff tif, string method, string format, params object[] args)
            {
                LastMessage = method + ": " + string.Format(format, args);
            }

            public override void WarningHandler(Tiff tif, string method, string format, params object[] args)
            {
                LastMessage = method + ": " + string.Format(format, args);
            }
        }

        private sealed class SilentHandler : TiffErrorHandler
        {
            public override void ErrorHandler(Tiff tif, string method, string format, params object[] args) { }
            public override void WarningHandler(Tiff tif, string method, string format, params object[] args) { }
        }

        internal static void TIFFSetErrorHandler(int handler)
        {
            Tiff.SetErrorHandler(handler == TiffHandler ? new MessageHandler() : new SilentHandler());
        }

        internal static void TIFFSetWarningHandler(int handler)
        {
            TIFFSetErrorHandler(handler);
        }

        internal static void TIFFSetErrorHandlerExt(int handler) { }

        internal static void TIFFSetWarningHandlerExt(int handler) { }

        /// <summary>
        /// Returns null when the file can't be opened; LastMessage then tells why.
        /// </summary>
        internal static tiff* TIFFOpen(string fileName, string mode)
        {
            LastMessage = null;
            Tiff tif = Tiff.Open(fileName, mode);
            if (tif == null)
                return null;
            IntPtr handle = Marshal.AllocHGlobal(sizeof(tiff));
            lock (files)
                files.Add(handle, tif);
            return (tiff*)handle;
        }

        private static Tiff Get(tiff* tif)
        {
            lock (files)
                return files[(IntPtr)tif];
        }

        internal static void TIFFClose(tiff* tif)
        {
            Tiff file;
            lock (files)
            {
                file = files[(IntPtr)tif];
                files.Remove((IntPtr)tif);
            }
            file.Dispose();
            Marshal.FreeHGlobal((IntPtr)tif);
        }

        internal static int TIFFNumberOfDirectories(tiff* tif) { return Get(tif).NumberOfDirectories(); }

        internal static int TIFFSetDirectory(tiff* tif, ushort dirNo) { return Get(tif).SetDirectory((short)dirNo) ? 1 : 0; }

        internal static int TIFFIsTiled(tiff* tif) { return Get(tif).IsTiled() ? 1 : 0; }

        internal static uint TIFFComputeStrip(tiff* tif, uint row, ushort sample) { return (uint)Get(tif).ComputeStrip((int)row, (short)sample); }

        internal static uint TIFFComputeTile(tiff* tif, uint x, uint y, uint z, ushort sample) { return (uint)Get(tif).ComputeTile((int)x, (int)y, (int)z, (short)sample); }

        internal static int TIFFScanlineSize(tiff* tif) { return Get(tif).ScanlineSize(); }

        internal static int TIFFTileRowSize(tiff* tif) { return Get(tif).TileRowSize(); }

        /// <summary>
        /// Reads one row. Rows of contiguous RGB pixels come back with their first and third samples exchanged
        /// (B, G, R), the order in which the planar copy helpers below hand separate planes back and that the
        /// colour pixel types of the callers hold; an alpha sample stays where it is.
        /// </summary>
        internal static int TIFFReadScanline(tiff* tif, void* buffer, uint row, ushort sample)
        {
            Tiff file = Get(tif);
            byte[] line = new byte[file.ScanlineSize()];
            if (!file.ReadScanline(line, (int)row, (short)sample))
                return -1;
            FieldValue[] photometric = file.GetField(TiffTag.PHOTOMETRIC);
            if (photometric != null && photometric[0].ToInt() == (int)Photometric.RGB
                && file.GetFieldDefaulted(TiffTag.PLANARCONFIG)[0].ToInt() == (int)PlanarConfig.CONTIG)
            {
                int sampleSize = file.GetFieldDefaulted(TiffTag.BITSPERSAMPLE)[0].ToInt() / 8;
                int pixelSize = file.GetFieldDefaulted(TiffTag.SAMPLESPERPIXEL)[0].ToInt() * sampleSize;
                for (int at = 0; at + pixelSize <= line.Length; at += pixelSize)
                    for (int i = 0; i < sampleSize; i++)
                    {
                        byte red = line[at + i];
                        line[at + i] = line[at + 2 * sampleSize + i];
                        line[at + 2 * sampleSize + i] = red;
                    }
            }
            Marshal.Copy(line, 0, (IntPtr)buffer, line.Length);
            return 1;
        }

        internal static FieldValue[] TIFFGetField(tiff* tif, int tag) { return Get(tif).GetField((TiffTag)tag); }

        internal static int TIFFSetField(tiff* tif, int tag, object[] value) { return Get(tif).SetField((TiffTag)tag, value) ? 1 : 0; }

        internal static int TIFFWriteDirectory(tiff* tif) { return Get(tif).WriteDirectory() ? 1 : 0; }

        internal static uint TIFFDefaultStripSize(tiff* tif, uint request) { return (uint)Get(tif).DefaultStripSize((int)request); }

        internal static int TIFFFlush(tiff* tif) { return Get(tif).Flush() ? 1 : 0; }

        internal static int TIFFWriteEncodedStrip(tiff* tif, int strip, byte[] buffer, int size) { return Get(tif).WriteEncodedStrip(strip, buffer, size); }

        internal static int TIFFWriteRawStrip(tiff* tif, int strip, byte[] buffer, int size) { return Get(tif).WriteRawStrip(strip, buffer, size); }

        internal static int TIFFWriteEncodedTile(tiff* tif, int tile, byte[] buffer, int size) { return Get(tif).WriteEncodedTile(tile, buffer, size); }

        internal static int TIFFWriteRawTile(tiff* tif, int tile, byte[] buffer, int size) { return Get(tif).WriteRawTile(tile, buffer, size); }

        internal static void CopyPlanarRGB24toInterleavedBGR24(LibTiffReadImageInfo readInfo, tiff* tif, uint width, uint height)
        {
            CopyPlanarToInterleavedBgr(readInfo, tif, width, height, 1);
        }

        internal static void CopyPlanarRGB48toInterleavedBGR48(LibTiffReadImageInfo readInfo, tiff* tif, uint width, uint height)
        {
            CopyPlanarToInterleavedBgr(readInfo, tif, width, height, 2);
        }

        internal static void CopyPlanarRGB96FtoInterleavedBGR96F(LibTiffReadImageInfo readInfo, tiff* tif, uint width, uint height)
        {
            CopyPlanarToInterleavedBgr(readInfo, tif, width, height, 4);
        }

        /// <summary>
        /// Reads the R, G and B planes of each row and writes them as B, G, R pixels of sampleSize
        /// bytes each into row r of the buffer (PtrBuffer + LineStride * r).
        /// </summary>
        private static void CopyPlanarToInterleavedBgr(LibTiffReadImageInfo readInfo, tiff* tif, uint width, uint height, int sampleSize)
        {
            Tiff file = Get(tif);
            byte[][] planes = { new byte[file.ScanlineSize()], new byte[file.ScanlineSize()], new byte[file.ScanlineSize()] };
            byte[] line = new byte[width * 3 * sampleSize];
            for (int row = 0; row < height; row++)
            {
                for (short plane = 0; plane < 3; plane++)
                    file.ReadScanline(planes[plane], row, plane);
                for (int x = 0; x < width; x++)
                    for (int c = 0; c < 3; c++)
                        Buffer.BlockCopy(planes[2 - c], x * sampleSize, line, (x * 3 + c) * sampleSize, sampleSize);
                Marshal.Copy(line, 0, readInfo.PtrBuffer + readInfo.LineStride * row, line.Length);
            }
        }

        /// <summary>
        /// The cached answer of CCrack2Polygon's processor check: 0 absent, 1 present, any other value not yet asked.
        /// </summary>
        internal static int ProcessorFeatureState = -1;

        /// <summary>
        /// Answers the Win32 processor-feature query. Feature 10 (PF_XMMI64_INSTRUCTIONS_AVAILABLE, SSE2) is part of
        /// every 64-bit x86 processor; no other feature is known here.
        /// </summary>
        internal static int IsProcessorFeaturePresent(uint feature)
        {
            return feature == 10U && RuntimeInformation.ProcessArchitecture == Architecture.X64 ? 1 : 0;
        }

        /// <summary>
        /// The net movement of the four cracks packed in each byte; CCrack2Polygon's static constructor fills it.
        /// </summary>
        internal static readonly SCHAR_Point[] CracksMovementTable = new SCHAR_Point[256];

        /// <summary>
        /// Turns packed cracks (two bits each, eight to a ushort, lowest first: 0 east, 1 north, 2 west, 3 south)
        /// that start at (startX, startY) into polygon points in bitmap pixels, (int)(scale * (p - offset)). The start point
        /// comes first; a point is kept where the direction changes and it falls on another bitmap pixel than the point
        /// before; the end point is always added. Where four cracks are less than one bitmap pixel, whole bytes are stepped through
        /// CracksMovementTable. *pointsUsed holds the room of points on entry and the number of points on return;
        /// when they don't fit, nothing is written and 0 is returned.
        /// </summary>
        internal static int Cracks2PolygonWithScaleSkip(ushort* cracks, int cracksCount, _POINTL* points, uint* pointsUsed, int startX, int startY, ScaleInfo* scale)
        {
            List<_POINTL> result = new List<_POINTL>();
            bool coarse = Math.Max(scale->ScaleX, scale->ScaleY) * 4 < 1;
            int x = startX, y = startY, lastDirection = -1;
            AddScaledPoint(result, x, y, scale, false);
            int i = 0;
            while (i < cracksCount)
            {
                if (coarse && i % 4 == 0 && i + 4 <= cracksCount)
                {
                    SCHAR_Point step = CracksMovementTable[(byte)(cracks[i / 8] >> ((i / 4 % 2) * 8))];
                    x += step.x;
                    y += step.y;
                    AddScaledPoint(result, x, y, scale, false);
                    lastDirection = -1;
                    i += 4;
                    continue;
                }
                int direction = (cracks[i / 8] >> ((i % 8) * 2)) & 3;
                if (direction != lastDirection)
                    AddScaledPoint(result, x, y, scale, false);
                switch (direction)
                {
                    case 0: x++; break;
                    case 1: y--; break;
                    case 2: x--; break;
                    case 3: y++; break;
                }
                lastDirection = direction;
                i++;
            }
            AddScaledPoint(result, x, y, scale, true);

            uint room = *pointsUsed;
            *pointsUsed = (uint)result.Count;
            if (result.Count > room)
                return 0;
            for (int n = 0; n < result.Count; n++)
                points[n] = result[n];
            return 1;
        }

        private static void AddScaledPoint(List<_POINTL> points, int x, int y, ScaleInfo* scale, bool always)
        {
            _POINTL point;
            point.x = (int)(scale->ScaleX * (x - scale->OffsetX));
            point.y = (int)(scale->ScaleY * (y - scale->OffsetY));
            if (always || points.Count == 0 || points[points.Count - 1].x != point.x || points[points.Count - 1].y != point.y)
                points.Add(point);
        }

        /// <summary>
        /// The native heap: New allocates, Delete and DeleteArray free (a null pointer is ignored).
        /// </summary>
        internal static void* New(ulong size)
        {
            return (void*)Marshal.AllocHGlobal((IntPtr)(long)size);
        }

        internal static void Delete(void* block)
        {
            Marshal.FreeHGlobal((IntPtr)block);
        }

        internal static void DeleteArray(void* block)
        {
            Marshal.FreeHGlobal((IntPtr)block);
        }
            /// <summary>
        /// The LSM info block of 015 CZenLSMImporter: constructed empty in place; its parts are the block
        /// itself. Reading from an AIM image needs the native import library (absent): those calls fail.
        /// </summary>
        internal static LSMImport.CLSMImageInfo* ConstructLSMImageInfo(LSMImport.CLSMImageInfo* info)
        {
            *info = default(LSMImport.CLSMImageInfo);
            return info;
        }

        internal static bool IsTiledImage(LSMImport.CLSMImageInfo* info)
        {
            return info != null && info->IsTiled;
        }

        internal static bool IsMultiPositionImage(LSMImport.CLSMImageInfo* info)
        {
            return info != null && info->IsMultiPosition;
        }

        internal static void* GetScalingInformation(LSMImport.CLSMImageInfo* info)
        {
            return info;
        }

        internal static void* GetDisplaySetting(LSMImport.CLSMImageInfo* info)
        {
            return info;
        }

        internal static void* GetHardwareSettingList(LSMImport.CLSMImageInfo* info)
        {
            return info;
        }

        internal static void ReadImageDocumentScalingInformation(ZEN.IAimImage* image, void* scaling, CyriTix.ImageDocument document)
        {
            throw new NotSupportedException("Reading LSM scaling needs the native AIM import library, which is not installed.");
        }

        internal static void ReadImageDocumentDisplaySetting(ZEN.IAimImage* image, void* display, CyriTix.ImageDocument document)
        {
            throw new NotSupportedException("Reading LSM display settings needs the native AIM import library, which is not installed.");
        }

        internal static void ReadImageDocumentHardwareSettingList(ZEN.IAimImage* image, void* hardware, CyriTix.ImageDocument document)
        {
            throw new NotSupportedException("Reading LSM hardware settings needs the native AIM import library, which is not installed.");
        }

        internal static void ReadImageTilePosition(ZEN.IAimImage* image, CyriTix.SubsetBounds bounds, CyriTix.ImageSubBlock subBlock)
        {
            throw new NotSupportedException("Reading LSM tile positions needs the native AIM import library, which is not installed.");
        }
    }
}
