/*
 * Converts between managed strings and zero-terminated UTF-8 byte buffers, copies a given number
 * of stream bytes into memory, encodes bitmaps as named JPEG binary data, and maps two raw
 * compression values to method names. The byte-array decoder pins its array and hands the pointer
 * to the pointer-based overload, which scans for the first zero byte before decoding. The two
 * counters are opened once and exposed read-only, and nothing here updates them. The JPEG helper
 * logs any failure and returns null.
 */
namespace CyriTix.Codecs
{
    #region Using Directives

    using System;
    using System.IO;
    using System.Text;
    using System.Windows;
    using System.Windows.Media.Imaging;

    using Microsoft.Win32.SafeHandles;

    using Zenlelio.Micro.Diagnostics;

    #endregion
    
    /// <summary>
    /// Contains helper methods 
    /// </summary>
    internal static class ZisRawHelpers
    {
        #region Members

        /// <summary>
        /// Opened once when the class is initialized and shared by every caller through the
        /// read-only properties below.
        /// </summary>
        private static LiveInfoItem bytesReadCounter = LiveInfoItems.Open(LiveInfoCategories.Imaging, LiveInfoCategories.ImagingCounters.CziBytesRead);
        private static LiveInfoItem bytesWrittenCounter = LiveInfoItems.Open(LiveInfoCategories.Imaging, LiveInfoCategories.ImagingCounters.CziBytesWritten);

        #endregion // Members

        #region Properties

        public static LiveInfoItem BytesReadCounter
        {
            get { return bytesReadCounter; }
        }

        public static LiveInfoItem BytesWrittenCounter
        {
            get { return bytesWrittenCounter; }
        }

        #endregion // Properties

        //--------------------------------------------------

        #region Public Methods

        public static string StringFromUTF8Bytes(byte[] bytes)
        {
            string result;

            unsafe
            {
                fixed (byte* fixedBytes = bytes)
                {
                    // Pinning keeps the garbage collector from moving the array while the pointer
                    // is in use, and passing the array length keeps the scan inside the array; an
                    // empty array yields an empty string.
                    result = StringFromUTF8Bytes((IntPtr)fixedBytes, bytes.Length);
                }
            }

            return result;
        }

        //--------------------------------------------------

        public static unsafe string StringFromUTF8Bytes(IntPtr bytes, int bufferSize)
        {
            // count number of characters until \0
            byte* byteValues = (byte*)bytes;

            // Counting stops at the first zero byte or at bufferSize; for bytes 'A','B',0,'C' with
            // size 4 the count is 2, giving "AB", and a buffer without a zero is decoded whole.
            int count = 0;

            for (int i = 0; i < bufferSize; ++i)
            {
                if (byteValues[i] == '\0')
                {
                    break;
                }
                else
                {
                    ++count;
                }
            }

            // create a new byte array and decode the string
            byte[] result = new byte[count];

            for (int i = 0; i < count; ++i)
            {
                result[i] = byteValues[i];
            }

            // Invalid UTF-8 sequences become replacement characters rather than throwing.
            return Encoding.UTF8.GetString(result);
        }

        //--------------------------------------------------

        public static unsafe void StringToUTF8Bytes(string s, IntPtr bytes, int bufferSize)
        {
            if (s == null)
            {
                s = string.Empty;
            }

            byte[] byteArray = Encoding.UTF8.GetBytes(s);

            byte* bytePointer = (byte*)bytes;
            // The last byte is zeroed first so the buffer ends in zero even when the text fills
            // it; bufferSize must be at least 1.
            bytePointer[bufferSize - 1] = 0;

            for (int i = 0; i < byteArray.Length; ++i)
            {
                // Copying stops one byte short of the buffer end, so long text is cut there,
                // possibly in the middle of a multi-byte UTF-8 character. A zero byte follows the
                // copied text.
                if (i == bufferSize - 1)
                {
                    break;
                }

                bytePointer[i] = byteArray[i];
            }

            // A terminator is written only for short text; with bufferSize 5, "abc" gets a zero at
            // index 3, while "abcdef" copies four bytes and relies on the zero at index 4.
            if (byteArray.Length < bufferSize - 1)
            {
                bytePointer[byteArray.Length] = 0;
            }
        }

        //--------------------------------------------------

        public static MemoryStream CreateMemoryStream(Stream stream, int length)
        {
            byte[] bytes = new byte[length];
            // Read is repeated until length bytes arrive or the stream ends; any bytes not filled
            // stay zero in the returned stream.
            ZisRawSegment.ReadFully(stream, bytes);
            // The stream wraps the array directly, starts at position 0 and has exactly length
            // bytes.
            return new MemoryStream(bytes);
        }

        //-----------------------------------------------------

        public static BinaryData CreateJpegCompressedBitmapData(BitmapSource bitmap, string attachmentName, int qualityLevel)
        {
            BinaryData jpegBitmap = new BinaryData();

            JpegBitmapEncoder jpegEncoder = new JpegBitmapEncoder();
            // Set before the try block, so an out-of-range quality level throws to the caller
            // instead of being logged.
            jpegEncoder.QualityLevel = qualityLevel;

            try
            {
                BitmapFrame frame = BitmapFrame.Create(bitmap);
                jpegEncoder.Frames.Add(frame);

                using (MemoryStream memoryStream = new MemoryStream())
                {
                    // Write the JPEG data to a memory stream
                    jpegEncoder.Save(memoryStream);

                    memoryStream.Flush();
                    // Rewinding lets the encoded bytes be read from their beginning.
                    memoryStream.Seek(0, SeekOrigin.Begin);

                    // Save to JPEG binary data
                    jpegBitmap.SetData(memoryStream);
                }

                jpegBitmap.DataFormat = "JPG";

                jpegBitmap.Name = attachmentName;

                return jpegBitmap;
            }
            catch (Exception ex)
            {
                // Frame creation or encoding failures are logged as warnings and give null, so
                // callers must check the result.
                LocalEventLog.Instance.Add(LocalEventType.Warning, ex);
                return null;
            }
        }

        //----------------------------------------------------

        internal static string CompressionMethodFromRawCompression(ZisRawCompression zisRawCompression)
        {
            // Only these two values map to a name; every other value returns null.
            switch (zisRawCompression)
            {
                case ZisRawCompression.JpegXrFile: return "JpgXr";

                case ZisRawCompression.JpgFile: return "Jpg";
            }

            return null;
        }

        #endregion


    }
}
