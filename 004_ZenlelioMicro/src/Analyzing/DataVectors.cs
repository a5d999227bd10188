/*
 * Writes and reads measurement records as nested binary chunks, each opened by a type-and-length
 * prefix. A DataVectors chunk holds one region class: the description chunk, then a 128-byte
 * header with the class ID and record size, then one fixed-size record per region instance. A
 * DataVectorsCollection groups named sets of these. A DataVectorsCollectionList wraps collections
 * behind a 64-byte count block. The outer two write a zero length first and patch it afterwards,
 * so the output stream must be seekable. Read mirrors Write's order exactly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;
using Zenlelio.Micro;
using Zenlelio.Micro.Analyzing;
using Zenlelio.Micro.Analyzing.Graphics;

namespace Zenlelio.Micro.Analyzing
{
  [DebuggerDisplay("{GetDebugText()}")]
  internal class DataVectors : List<DataVector>
  {
    #region const
    /// <summary>
    /// The header block after the description chunk holds the region class ID at byte 0 and the
    /// record size at byte 4; the rest is zero.
    /// </summary>
    private const int FixedSize = 128;
    private const int IndexRegionClassID = 0;
    private const int IndexByteCountDataVector = IndexRegionClassID + sizeof(int);
    #endregion

    #region fields
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int regionClassID;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private DataVectorsDescription dataVectorsDescription;
    #endregion

    #region properties
    public int RegionClassID
    {
      get { return regionClassID; }
      set { regionClassID = value; }
    }

    public DataVectorsDescription DataVectorsDescription
    {
      // Created on first access, so reading into a new instance always has a description to fill.
      get { return (dataVectorsDescription != null ? dataVectorsDescription : (dataVectorsDescription = new DataVectorsDescription())); }
      set { dataVectorsDescription = value; }
    }
    #endregion

    #region public methods
    /// <summary>
    /// Each record starts with RegionInstanceID at byte 0 and values follow in description order.
    /// Integer, Double, String give positions 4, 8 and 16 and a record size of 144. With no columns
    /// the size is 0. A type outside the five listed adds no bytes, so the next column shares its
    /// position.
    /// </summary>
    public int GetByteCountDataVector(out int[] positions)
    {
      int numCols = this.DataVectorsDescription.Count;
      positions = new int[numCols];

      int startPos = 0;
      if (numCols > 0)
        startPos = sizeof(int);

      for (int i = 0; i < numCols; i++)
      {
        positions[i] = startPos;
        FeatureDataType dt = dataVectorsDescription[i].DataType;
        switch (dt)
        {
          case FeatureDataType.Integer: startPos += sizeof(int); break;
          case FeatureDataType.Double: startPos += sizeof(double); break;
          case FeatureDataType.String: startPos += DataVector.StringLength; break;
          case FeatureDataType.DateTime: startPos += sizeof(long); break;
          case FeatureDataType.TimeSpan: startPos += sizeof(long); break;
        }
      }

      return startPos;
    }

    public void Write(BinaryWriter writer)
    {
      int vectorNum = base.Count;
      int[] positions; int byteCountDataVector = GetByteCountDataVector(out positions);
      int byteCountDataVectorsDescription = this.DataVectorsDescription.GetByteCount();
      // The chunk size covers the header, the description blocks and all records, for example 128
      // + 2*196 + 10*20 = 720. Read divides this back to get the vector count, so both sides must
      // compute it the same way.
      long byteCountChunk = FixedSize + byteCountDataVectorsDescription + vectorNum * byteCountDataVector;

      PersistanceHelper.WriteChunkPrefix(writer, Analyzer2dChunkType.DataVectors, byteCountChunk);

      // write data vector description
      dataVectorsDescription.Write(writer);

      // write vectors
      byte[] bytes = new byte[FixedSize];
      using (BinaryWriter tempWriter = new BinaryWriter(new MemoryStream(bytes)))
      {
        tempWriter.Seek(0, SeekOrigin.Begin);
        tempWriter.Write(RegionClassID);
        tempWriter.Seek(IndexByteCountDataVector, SeekOrigin.Begin);
        tempWriter.Write(byteCountDataVector);
      }
      writer.Write(bytes);

      int countDataDescription = dataVectorsDescription.Count;
      FeatureDataType[] dataTypes = new FeatureDataType[countDataDescription];
      for (int d = 0; d < countDataDescription; d++)
      {
        dataTypes[d] = dataVectorsDescription[d].DataType;
      }

      // One buffer is reused for every vector, and each vector overwrites only its own slots.
      // Bytes after a string's zero terminator may still hold an earlier vector's text; Read stops
      // at the terminator.
      bytes = new byte[byteCountDataVector];

      using (BinaryWriter tempWriter = new BinaryWriter(new MemoryStream(bytes)))
      {
        for (int v = 0; v < vectorNum; v++)
        {
          DataVector vector = base[v];
          if (vector.Count != 0)
          {
            tempWriter.Seek(0, SeekOrigin.Begin);
            tempWriter.Write(vector.RegionInstanceID);
          }

          for (int d = 0; d < countDataDescription; d++)
          {
            switch (dataTypes[d])
            {
              case FeatureDataType.Integer:
                tempWriter.Seek(positions[d], SeekOrigin.Begin);
                // Unboxing needs the element to be exactly a boxed int; a boxed long or double
                // throws InvalidCastException, as do the other casts below for mismatched types.
                tempWriter.Write((int)vector[d]);
                break;
              case FeatureDataType.Double:
                tempWriter.Seek(positions[d], SeekOrigin.Begin);
                tempWriter.Write((double)vector[d]);
                break;
              case FeatureDataType.String:
                object data = vector[d];
                // A non-string or empty value is written as an empty string, and a long string
                // keeps at most 127 UTF-8 bytes of its 128-byte slot.
                if(data is string)
                {
                    if (!String.IsNullOrEmpty((string)data))
                      PersistanceHelper.WriteString(tempWriter, positions[d], DataVector.StringLength, (string)vector[d]);
                    else
                      PersistanceHelper.WriteString(tempWriter, positions[d], DataVector.StringLength, "");
                }
                else
                  PersistanceHelper.WriteString(tempWriter, positions[d], DataVector.StringLength, "");
                break;
              case FeatureDataType.DateTime:
                tempWriter.Seek(positions[d], SeekOrigin.Begin);
                DateTime dt = (DateTime)vector[d];
                // ToBinary keeps the DateTime's Kind, so FromBinary in Read restores it.
                long dtlong = dt.ToBinary();
                tempWriter.Write(dtlong);
                break;
              case FeatureDataType.TimeSpan:
                tempWriter.Seek(positions[d], SeekOrigin.Begin);
                TimeSpan ts = (TimeSpan)vector[d];
                // Stored as raw ticks; Read rebuilds it with the TimeSpan(long) constructor.
                long tslong = ts.Ticks;
                tempWriter.Write(tslong);
                break;                
            }

          }

          writer.Write(bytes);
        }
      }
    }

    public void Read(BinaryReader reader)
    {
      // The returned byte count is the one written into this chunk's prefix and is used below to
      // derive the vector count.
      long byteCountChunk = PersistanceHelper.ReadChunkPrefix(reader);
      this.DataVectorsDescription.Read(reader);
      int byteCountDataVectorsDescription = this.DataVectorsDescription.GetByteCount();

      byte[] bytes = reader.ReadBytes(FixedSize);
      if (bytes.Length < FixedSize)
        throw new EndOfStreamException();

      RegionClassID = BitConverter.ToInt32(bytes, IndexRegionClassID);
      int byteCountDataVector = BitConverter.ToInt32(bytes, IndexByteCountDataVector);
      int vectorNum = 0;
      // Chunk size 720, description bytes 392 and record size 20 give (720 - 128 - 392) / 20 = 10
      // vectors. A record size of 0, meaning no columns, gives no vectors.
      if(byteCountDataVector != 0)
        vectorNum = (int)((byteCountChunk - FixedSize - byteCountDataVectorsDescription) / byteCountDataVector);

      int countDataDescription = dataVectorsDescription.Count;
     
      int[] positions;
      int maxCount = GetByteCountDataVector(out positions);
      // The stored record size must match the one recomputed from the description just read;
      // otherwise the layout differs from what Write produces and reading stops with
      // InvalidDataException.
      if (byteCountDataVector != maxCount)
        throw new InvalidDataException();
      FeatureDataType[] dataTypes = new FeatureDataType[countDataDescription];
      for (int d = 0; d < countDataDescription; d++)
      {
        dataTypes[d] = dataVectorsDescription[d].DataType;
      }

      // read vectors
      for (int v = 0; v < vectorNum; v++)
      {
        DataVector vector = new DataVector();
        // The vector joins the list before its bytes are read, so an EndOfStreamException leaves
        // it in the list with no values.
        base.Add(vector);

        bytes = reader.ReadBytes(byteCountDataVector);
        if (bytes.Length < byteCountDataVector)
          throw new EndOfStreamException();

        vector.RegionInstanceID = BitConverter.ToInt32(bytes, 0);

        // Values are decoded at the positions computed above and added in description order, so
        // vector[d] matches description entry d.
        for (int d = 0; d < countDataDescription; d++)
        {
          object data;
          switch (dataTypes[d])
          {
            case FeatureDataType.Integer:
              data = BitConverter.ToInt32(bytes, positions[d]);
              vector.Add(data);
              break;
            case FeatureDataType.Double:
              data = BitConverter.ToDouble(bytes, positions[d]);
              vector.Add(data);
              break;
            case FeatureDataType.String:
              data = PersistanceHelper.StringFromUTF8Bytes(bytes, positions[d]);
              vector.Add(data);
              break;
            case FeatureDataType.DateTime:
              long dtLong = BitConverter.ToInt64(bytes, positions[d]);
              DateTime dt = DateTime.FromBinary(dtLong);
              vector.Add(dt);
              break;
            case FeatureDataType.TimeSpan:
              long tsLong = BitConverter.ToInt64(bytes, positions[d]);
              TimeSpan ts = new TimeSpan(tsLong);
              vector.Add(ts);
              break;
           }
        }
      }
    }
    #endregion

    #region private methods
    private string GetDebugText()
    {
      return string.Format("DataVectors: {0} ({1})", this.RegionClassID, this.Count);
    }
    #endregion
  }



  /// <summary>
  /// Groups the DataVectors of several region classes under a name; GetDataVectors returns the
  /// first entry with the given class ID, or null.
  /// </summary>
  internal class DataVectorsCollection : List<DataVectors>
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string name;

    public string Name
    {
      get { return this.name; }
      set { this.name = value; }
    }

    #region public methods

    public DataVectors GetDataVectors(int regionClassID)
    {
      foreach (var dataVectors in this)
      {
        if (dataVectors.RegionClassID == regionClassID)
          return dataVectors;
      }

      return null;
    }

    public void Write(BinaryWriter writer)
    {
      // The prefix is written with a byte count of 0. The name, count and each DataVectors chunk
      // follow, and WriteByteCountOfPrefix then patches in the real count. The name uses
      // BinaryWriter's length-prefixed string format, which ReadString reads back.
      long pos = PersistanceHelper.WriteChunkPrefix(writer, Analyzer2dChunkType.DataVectorsCollection);
      writer.Write(Name);// name / index
      writer.Write(Count);
      foreach (DataVectors dataVectors in this)
      {
        dataVectors.Write(writer);
      }
      PersistanceHelper.WriteByteCountOfPrefix(writer, pos);
    }

    public void Read(BinaryReader reader)
    {
      // The byte count in the prefix is read but not used; the Int32 count alone decides how many
      // DataVectors chunks follow.
      PersistanceHelper.ReadChunkPrefix(reader);
      Name = reader.ReadString();
      int count = reader.ReadInt32();
      for (int i = 0; i < count; i++)
      {
        DataVectors dataVectors = new DataVectors();
        dataVectors.Read(reader);
        base.Add(dataVectors);
      }
    }

    private string GetDebugText()
    {
      return string.Format("DataVectorsCollection: {0} ({1})", this.Name, this.Count);
    }

    #endregion
  }

    internal class DataVectorsCollectionList : List<DataVectorsCollection>
    {
        #region const
        private const int FixedSize = 64;
        private const int IndexCount = 0;
        #endregion

        #region public methods
        public DataVectorsCollectionList()
        {
        }

        public void Fill(ShapesData shapesCollection)
        {
            if (shapesCollection == null)
                return;

            foreach (ShapesBase ig in shapesCollection.ShapesList)
            {
            }
        }

        /// <summary>
        /// The collection count sits at byte 0 of a 64-byte block with the rest zero; the chunk's
        /// byte count is patched at the end, as in DataVectorsCollection.Write.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            long pos = PersistanceHelper.WriteChunkPrefix(writer, Analyzer2dChunkType.DataVectorsCollectionList);
            byte[] bytes = new byte[FixedSize];
            using (BinaryWriter tempWriter = new BinaryWriter(new MemoryStream(bytes)))
            {
                tempWriter.Seek(0, SeekOrigin.Begin);
                tempWriter.Write(base.Count);
            }
            writer.Write(bytes);

            foreach (DataVectorsCollection dataCollection in this)
            {
                dataCollection.Write(writer);
            }

            PersistanceHelper.WriteByteCountOfPrefix(writer, pos);
        }

        public void Read(BinaryReader reader)
        {
            // Reads the prefix, then the 64-byte count block, then that many collections in
            // written order.
            PersistanceHelper.ReadChunkPrefix(reader);
            byte[] bytes = reader.ReadBytes(FixedSize);
            if (bytes.Length < FixedSize)
                throw new EndOfStreamException();
            int count = BitConverter.ToInt32(bytes, IndexCount);
            for (int i = 0; i < count; i++)
            {
                DataVectorsCollection dataCollection = new DataVectorsCollection();
                dataCollection.Read(reader);
                base.Add(dataCollection);
            }
        }

        private string GetDebugText()
        {
            return string.Format("DataVectorsCollectionList: ({0})", base.Count);
        }
        #endregion
    }
}
