/*
 * Describes one measurement column (name, caption, unit and value type) and stores it as a fixed
 * 196-byte block. The name starts at byte 0, the caption at 32, the unit at 128 and the type as an
 * int at 144; the remaining bytes stay zero. Write and Read must keep this same layout.
 */
using System;
using System.IO;
using Zenlelio.Micro;
using Zenlelio.Micro.Analyzing;

namespace Zenlelio.Micro.Analyzing
{
  internal class DataVectorDescription
  {
    #region const
    private const int FixedSize = 196;
    private const int IndexColumnName = 0;
    private const int IndexName = 32;
    private const int IndexUnit = IndexName + 96;
    private const int IndexDataType = IndexUnit + 16;
    #endregion

    #region fields
    private string columnCaption;
    private string columnName;
    private string unit;
    private FeatureDataType dataType;
    #endregion

    #region properties
    public string ColumnCaption
    {
      get { return columnCaption; }
      set { columnCaption = value; }
    }

    public string ColumnName
    {
        get { return columnName; }
        set { columnName = value; }
    }

    public string Unit
    {
      get { return unit; }
      set { unit = value; }
    }

    public FeatureDataType DataType
    {
        get { return dataType; }
        set { dataType = value; }
    }
    #endregion

    #region public methods
    public static int GetByteCount()
    {
      return FixedSize;
    }
    
    public void Write(BinaryWriter writer, int index)
    {
      byte[] bytes = new byte[FixedSize];

      using (BinaryWriter tempWriter = new BinaryWriter(new MemoryStream(bytes)))
      {
        // ColumnName, ColumnCaption and Unit must be non-null here. A name longer than 32
        // characters is cut to 29 and the column index is appended, so index 7 gives a
        // 30-character name. WriteString then keeps at most 31 UTF-8 bytes plus the zero
        // terminator.
        int maxLenName = IndexName;
        var name = ColumnName;
        if (name.Length > maxLenName)
        {
          name = name.Substring(0, maxLenName - 3);
          name += index.ToString();
        }

        // Captions follow the same rule with a limit of 96, so they fit the bytes between offsets
        // 32 and 128.
        var maxLenLocalized = 96;
        var localized = ColumnCaption;
        if (localized.Length > maxLenLocalized)
        {
          localized = localized.Substring(0, maxLenLocalized - 3);
          localized += index.ToString();
        }

        // Units are cut to 16 characters with no index suffix; WriteString keeps at most 15 bytes
        // of them before the zero.
        var maxLenUnit = 16;
        var unitText = Unit;
        if (unitText.Length > maxLenUnit)
        {
          unitText = unitText.Substring(0, maxLenUnit);
        }

        PersistanceHelper.WriteString(tempWriter, IndexColumnName, maxLenName, name);
        PersistanceHelper.WriteString(tempWriter, IndexName, maxLenLocalized, localized);
        PersistanceHelper.WriteString(tempWriter, IndexUnit, maxLenUnit, unitText);

        tempWriter.Seek(IndexDataType, SeekOrigin.Begin);
        tempWriter.Write((int)DataType);
      }

      writer.Write(bytes);
    }
    
    public void Read(BinaryReader reader)
    {
      // A short read means the stream ended inside the block and is reported as
      // EndOfStreamException; each string is read up to its zero terminator.
      byte[] bytes = reader.ReadBytes(FixedSize);
      if (bytes.Length < FixedSize)
        throw new EndOfStreamException();

      ColumnName = PersistanceHelper.StringFromUTF8Bytes(bytes, IndexColumnName);
      ColumnCaption = PersistanceHelper.StringFromUTF8Bytes(bytes, IndexName);
      Unit = PersistanceHelper.StringFromUTF8Bytes(bytes, IndexUnit);

      DataType = (FeatureDataType)BitConverter.ToInt32(bytes, IndexDataType);
    }
    #endregion
  }  
}
