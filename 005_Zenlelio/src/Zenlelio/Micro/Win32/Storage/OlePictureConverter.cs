using System;
using System.IO;
using Zenlelio.Micro.Diagnostics;

using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Zenlelio.Micro.Win32.Storage
{
  public static class OlePictureConverter
  {
    /// <summary>
    /// Returns null when the "Thumbnail" stream is missing or invalid; those failures are logged as
    /// warnings. A failure in Open is outside the try and propagates.
    /// </summary>
    public static BitmapSource LoadThumbnail(string fileName)
    {
      BitmapSource bitmap = null;

      using (var compoundFile = new OleCompoundFile())
      {
        compoundFile.Open(fileName, true);

        try
        {
          using (var tistream = compoundFile.OpenChildStream("Thumbnail"))
          {
            tistream.ReadCLSID();
            bitmap = ReadBitmap(tistream);
          }
        }
        catch (Exception ex)
        {
          LocalEventLog.Instance.Add(LocalEventType.Warning, ex);
        }
      }

      return bitmap;
    }

    // The first 8 bytes of the stream precede the bitmap, so we skip this part to read the Bitmap.
    public static BitmapSource ReadBitmap(OleStream stream)
    {
      byte[] buffer = new byte[8];
      stream.Read(buffer, 8);

      // Points at the "BM" file header; bfSize and bfOffBits are measured from here.
      long bitmapStartPosition = stream.Seek(0, SeekOrigin.Current);

      // read the bitmap information from DIB
      //1. the header of the bitmap
      short bfType = stream.ReadI2();
      // 0x4d42 is "BM" read little-endian.
      if (bfType != 0x4d42)
      {
        throw new FormatException("Invalid bitmap format");
      }

      int bfSize = stream.ReadI4();
      stream.ReadI2();
      stream.ReadI2();
      int bfOffBits = stream.ReadI4();
      //2. the headerinfo of the bitmap
      stream.ReadI4();

      int biWidth = stream.ReadI4();
      int biHeight = stream.ReadI4();
      stream.ReadI2();
      int biBitCount = stream.ReadI2();

      //a negative height means a top-down bitmap, which needs no flip.
      bool fFlip = true;
      if (biHeight < 0)
      {
        biHeight = -biHeight;
        fFlip = false;
      }

      // bfSize must fit in the bytes left after the header start, so the read into tempdata stays
      // inside the stream.
      long streamEnd = stream.Seek(0, SeekOrigin.End);
      if (bfSize <= 0 || bfSize > streamEnd - bitmapStartPosition)
      {
        throw new FormatException("Invalid bitmap format");
      }

      if (biWidth <= 0 || biHeight <= 0 || bfOffBits < 0)
      {
        throw new FormatException("Invalid bitmap format");
      }

      // Rows are padded to 4 bytes: width 10 at 24 bits gives 30, rounded to 32. Bit counts below
      // 8 give 0 and are rejected below.
      long lineWidthLong = ((long)biWidth * (biBitCount / 8) + 3) & ~3L;
      long imgSizeLong = lineWidthLong * biHeight;
      // Computed in long so width times height cannot overflow before the check. The pixel block
      // must fit between bfOffBits and bfSize, which keeps every row copy inside tempdata.
      if (lineWidthLong <= 0 || imgSizeLong > (long)bfSize - bfOffBits)
      {
        throw new FormatException("Invalid bitmap format");
      }

      int lineWidth = (int)lineWidthLong;
      int imgSize = (int)imgSizeLong;

      //now move the current position from the current position to the 
      //Start Point of actual bitmap
      stream.Seek(bitmapStartPosition, SeekOrigin.Begin);
      //first, get the bitmap content from ole storage.
      byte[] tempdata = new byte[bfSize];
      stream.Read(tempdata, bfSize);

      //then allocate the memory for the pixel lines.
      byte[] resultArray = new byte[imgSize];

      //finally copy the data from tempdata to Picture DIB
      for (int idx = 0; idx < biHeight; idx++)
      {
        // Bottom-up rows are reversed, so result row 0 comes from the last stored row.
        int sourceIndex = (fFlip ? biHeight - idx - 1 : idx) * lineWidth + bfOffBits;
        int destIndex = idx * lineWidth;

        Array.Copy(tempdata, sourceIndex, resultArray, destIndex, lineWidth);
      }

      // 8-bit data becomes Gray8 with no palette; everything else is treated as Bgr24 at 96 DPI.
      BitmapSource registered = BitmapSource.Create(
        biWidth, biHeight,
        96, 96,
        (biBitCount == 8) ? PixelFormats.Gray8 : PixelFormats.Bgr24,
        null,
        resultArray,
        lineWidth);

      return registered;
    }
  }
}
