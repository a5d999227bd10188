/*
 * Provides the low-level pieces of the chunked binary format. A 12-byte prefix holds the chunk
 * type as an int at byte 0 and a long byte count at byte 4. Strings are stored as zero-terminated
 * UTF-8 in fixed slots. Counts can be patched back once a chunk's length is known, and these
 * patching seeks use int offsets relative to the current position.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace Zenlelio.Micro.Analyzing
{
  internal class PersistanceHelper
  {

    public const int FixedSizePrefix = 12;
    public const int IndexChunkType = 0;
    public const int IndexByteCountBehind = IndexChunkType + sizeof(int);

    /// <summary>
    /// A single zero byte written after every string as its terminator.
    /// </summary>
    static byte[] utf8Term = new byte[1];
    /// <summary>
    /// Reads from offset up to the first zero byte or the end of the array, and a zero at offset
    /// gives an empty string. Bytes 0x41 0x42 0x00 at offset 0 give "AB".
    /// </summary>
    public static string StringFromUTF8Bytes(byte[] bytes, int offset)
    {
      int len = 0;
      for (int i = offset; i < bytes.Length; i++)
      {
        if (bytes[i] == 0)
          break;
        len++;
      }

      if (len <= 0)
        return string.Empty;

      byte[] strBytes = new byte[len];
      Array.Copy(bytes, offset, strBytes, 0, len);
      return System.Text.UTF8Encoding.UTF8.GetString(strBytes);
    }

    /// <summary>
    /// Seeks to the absolute position startPos and writes at most bufferLength - 1 bytes of the
    /// UTF-8 encoding, then the zero terminator. The string plus terminator therefore never exceeds
    /// bufferLength. A null text writes only the terminator.
    /// </summary>
    public static void WriteString(BinaryWriter writer, int startPos, int bufferLength, string text)
    {
      writer.Seek(startPos, SeekOrigin.Begin);
      if (text != null)
      {
        byte[] utf8Bytes = Encoding.UTF8.GetBytes(text);
        int len = Math.Min(bufferLength - 1, utf8Bytes.Length); // for utf8Term
        writer.Write(utf8Bytes, 0, len);
      }
      writer.Write(utf8Term, 0, 1);
    }

    /// <summary>
    /// Jumps back to startPos, writes the int and returns to the starting position. At position 100
    /// with startPos 40, it seeks -60 to 40, writes up to 44, then seeks 60 - 4 = 56 back to 100.
    /// </summary>
    public static void WriteCount(BinaryWriter writer, long startPos, int count)
    {
      long writePos = writer.Seek(0, SeekOrigin.Current);
      writer.Seek((int)(startPos - writePos), SeekOrigin.Current);
      writer.Write(count);
      writer.Seek((int)(writePos - startPos) - sizeof(int), SeekOrigin.Current);
    }

    /// <summary>
    /// startPos is the position WriteChunkPrefix returned, just after the prefix, and the long
    /// count field sits 8 bytes before it. The writer goes back byteCountBehind + 8 bytes, writes
    /// the count, and moves forward to where it was. With startPos 12 and position 112, the count
    /// 100 is written at byte 4 and the writer ends at 112.
    /// </summary>
    public static void WriteByteCountOfPrefix(BinaryWriter writer, long startPos)
    {
      int chunkTypeSize = -sizeof(long);

      long writePos = writer.Seek(0, SeekOrigin.Current);
      long byteCountBehind = writePos - startPos;
      writer.Seek((int)(-byteCountBehind + chunkTypeSize), SeekOrigin.Current);
      writer.Write(byteCountBehind);
      writer.Seek((int)(byteCountBehind - chunkTypeSize - sizeof(long)), SeekOrigin.Current);
    }

    public static long WriteChunkPrefix(BinaryWriter writer, Analyzer2dChunkType chunkType)
    {
      return WriteChunkPrefix(writer, chunkType, 0);
    }
    
    /// <summary>
    /// The prefix is built in a 12-byte buffer and written in one call. The returned position, just
    /// after the prefix, is what WriteByteCountOfPrefix later needs.
    /// </summary>
    public static long WriteChunkPrefix(BinaryWriter writer, Analyzer2dChunkType chunkType, long byteCountBehind)
    {
      byte[] prefixBytes = new byte[FixedSizePrefix];
      using (BinaryWriter tempWriter = new BinaryWriter(new MemoryStream(prefixBytes)))
      {
        tempWriter.Seek(0, SeekOrigin.Begin);
        tempWriter.Write((int)chunkType);
        tempWriter.Seek(IndexByteCountBehind, SeekOrigin.Begin);
        tempWriter.Write(byteCountBehind);
      }

      writer.Write(prefixBytes);

      long chunkStartPos = writer.Seek(0, SeekOrigin.Current);
      return chunkStartPos;
    }

    public static long ReadChunkPrefix(BinaryReader reader)
    {
      Analyzer2dChunkType dummy;
      return ReadChunkPrefix(reader, out dummy);
    }

    public static long ReadChunkPrefix(BinaryReader reader, out Analyzer2dChunkType chunkType)
    {
      // Fewer than 12 bytes left means EndOfStreamException. The returned value is the long stored
      // at offset 4, which is 0 for a chunk written without a size and never patched.
      byte[] prefixBytes = reader.ReadBytes(FixedSizePrefix);
      if (prefixBytes.Length < FixedSizePrefix)
        throw new EndOfStreamException();
      chunkType = (Analyzer2dChunkType)BitConverter.ToInt32(prefixBytes, IndexChunkType);
      long byteCountBehind = BitConverter.ToInt64(prefixBytes, IndexByteCountBehind);
      return byteCountBehind;
    }
  }
}
