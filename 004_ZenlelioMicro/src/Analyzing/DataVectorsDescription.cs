/*
 * Stores a list of column descriptions as one chunk: a prefix, a 64-byte block with the count at
 * byte 0, then one 196-byte block per description. Read returns entries in written order, which
 * DataVectors relies on to match value positions in its records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Zenlelio.Micro;
using Zenlelio.Micro.Analyzing;

namespace Zenlelio.Micro.Analyzing
{
  internal class DataVectorsDescription : List<DataVectorDescription>
  {

    #region const
    private const int FixedSize = 64;
    private const int IndexCount = 0;
    #endregion

    #region public methods

    /// <summary>
    /// Counts only the 196-byte description blocks, not the prefix or the count block, so 3
    /// descriptions give 588; DataVectors uses this in its chunk size.
    /// </summary>
    public int GetByteCount()
    {
      return Count * DataVectorDescription.GetByteCount();
    }

    public void Write(BinaryWriter writer)
    {
      int indvidualSize = GetByteCount();
      int size = indvidualSize + FixedSize;

      PersistanceHelper.WriteChunkPrefix(writer, Analyzer2dChunkType.DataVectorsDescription, size);

      byte[] bytes = new byte[FixedSize];
      using (BinaryWriter tempWriter = new BinaryWriter(new MemoryStream(bytes)))
      {
        tempWriter.Seek(0, SeekOrigin.Begin);
        tempWriter.Write(base.Count);
      }

      writer.Write(bytes);


      int index = 0;
      foreach (DataVectorDescription description in this)
      {
        // The running index is passed so an over-long name or caption gets its column number
        // appended.
        description.Write(writer, index++);
      }
    }



    public void Read(BinaryReader reader)
    {
      PersistanceHelper.ReadChunkPrefix(reader);
      byte[] bytes = reader.ReadBytes(FixedSize);
      if (bytes.Length < FixedSize)
        throw new EndOfStreamException();

      int count = BitConverter.ToInt32(bytes, IndexCount);

      for (int i = 0; i < count; i++)
      {
        DataVectorDescription description = new DataVectorDescription();
        description.Read(reader);
        Add(description);
      }
    }
    #endregion
  }
}
