using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Win32.Storage;
using Zenlelio.Micro.Core;

namespace Zenlelio.Micro.Metadata
{
	#region ZviTag

  /// <summary>
  /// Represents one Tag in a Collection of ZviTags.
  /// </summary>
  [DebuggerDisplay("{Key}[{Id}]={StringValue}")]
  [DataContract]
  public class ZviTag
  {

    [DataMember]
    private int id = default(int);
    [DataMember]
    private object localValue;

    #region Constructors

    /// <summary>
    /// Create empty Tag
    /// </summary>
    public ZviTag()
    {
    }

    /// <summary>
    /// Create Tag with numeric ID and nullptr
    /// </summary>
    /// <param name="id">Key of the Tag</param>
    public ZviTag(int id)
    {
      this.id = id;
    }

    /// <summary>
    /// Create Tag with enum ID and nullptr
    /// </summary>
    /// <param name="id">Key of the Tag</param>
    public ZviTag(ZviTagIds id)
    {
      this.id = (int)id;
    }

    /// <summary>
    /// Create Tag with numeric ID and a given value
    /// </summary>
    /// <param name="id">Key of the Tag</param>
    /// <param name="value">Defined value of the Tag</param>
    public ZviTag(int id, object value)
    {
      this.id = id;
      SetValue(value);
    }

    /// <summary>
    /// Create Tag with enum ID and a given value
    /// </summary>
    /// <param name="id">Key of the Tag</param>
    /// <param name="value">Defined value of the Tag</param>
    public ZviTag(ZviTagIds id, object value)
    {
      this.id = (int)id;
      SetValue(value);
    }

    #endregion Constructors

    /// <summary>
    /// The Numeric ID of the Tag.
    /// </summary>
    public int Id
    {
      get { return id; }
    }

    /// <summary>
    /// The payload of the Tag.
    /// </summary>
    public object Value
    {
      get { return localValue; }
      set { SetValue(value); }
    }

    /// <summary>
    /// Translation of the payload into an Int32 value. Returns 0 in case of error.
    /// </summary>
    public int Int32Value
    {
      get
      {
        return ObjectToConverters.ObjectToInt(localValue);
      }
    }

    /// <summary>
    /// Translation of the payload into a String value. Returns an empty string in case of error.
    /// </summary>
    public string StringValue
    {
      get
      {
        return ObjectToConverters.ObjectToString(localValue);
      }
    }

    /// <summary>
    /// Translation of the payload into a double value. Returns NaN in case of error.
    /// </summary>
    public double DoubleValue
    {
      get
      {
        return ObjectToConverters.ObjectToDouble(localValue, true);
      }
    }

    /// <summary>
    /// Translation of the payload into a time value. Returns Now() in case of error.
    /// </summary>
    public DateTime DateTimeValue
    {
      get
      {
        if (localValue is DateTime)
        {
          return (DateTime)localValue;
        }
        else if (localValue is String)
        {
          // Strings that do not parse fall back to DateTime.Now, so the result differs between
          // calls.
          DateTime dateTime = PropertyConverter.GetDateTimeFromRoundTripFormatString(localValue.ToString(), DateTime.Now);
          return dateTime;
        }
        
        // Any other payload type, including null, yields the current time rather than an error.
        return DateTime.Now;
      }
    }

    /// <summary>
    /// Translation of the Tag ID into a string
    /// </summary>
    public string Key
    {
      get
      {
        return ZviTagKeys.Instance.KeyFromId(id);
      }
    }

    /// <summary>
    /// Create a copy of this Tag with a shallow clone of the value.
    /// </summary>
    /// <returns>Shallow clone of the Tag</returns>
    public ZviTag ShallowClone()
    {
      return new ZviTag(this.id, this.localValue);
    }

    /// <summary>
    /// Create a copy of this Tag.
    /// </summary>
    /// <returns>Deep clone of the Tag</returns>
    public ZviTag Clone()
    {
      // Only values implementing ICloneable are copied; other reference values stay shared with
      // the source tag.
      ICloneable cloneable = localValue as ICloneable;
      object value = (cloneable != null) ? cloneable.Clone() : localValue;
      return new ZviTag(this.id, value);
    }

    /// <summary>
    /// Default payload string output
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
      return StringValue;
    }

    private void SetValue(object value)
    {
      this.localValue = value;
    }
  }

	#endregion ZviTag

	#region ZviTagCollection

  /// <summary>
  /// Aggregation of Tags
  /// </summary>
  public class ZviTagCollection : ObservableKeyedCollection<int, ZviTag>, IOleSerializable, IXPersistable, IGetPersistenceGuid
  {
    /// <summary>
    /// Get or add tag under a numeric ID
    /// </summary>
    /// <param name="id">Numeric Tag ID</param>
    /// <returns>Tag under the numeric ID or a new Tag, if ID is new</returns>
    public ZviTag this[int id]
    {
      get
      {
        // Reading an unknown ID adds an empty tag as a side effect, so lookups grow the
        // collection; use Contains to test without adding.
        if (Contains(id) == false)
        {
          Add(new ZviTag(id));
        }
        return base[id];
      }
    }

    /// <summary>
    /// Get or add tag under a numeric ID
    /// </summary>
    /// <param name="id">Numeric Tag ID</param>
    /// <returns>Tag under the numeric ID or a new Tag, if ID is new</returns>
    public ZviTag this[ZviTagIds id]
    {
      get
      {
        return this[(int)id];
      }
    }

    #region IOleSerializable Member

    /// <summary>
    /// Method to read itself from an OLE stream
    /// Adds Tags to itself
    /// </summary>
    /// <param name="stream">Source stream</param>
    /// <param name="parentStorage">Parent storage of the stream</param>
    public void ReadFromOleStream(OleStream stream, OleStorage parentStorage)
    {
      // The leading token is the format marker that WriteToOleStream emits; its value is read and
      // discarded, so any marker is accepted.
      stream.ReadIntegerToken();
      int tagCount = stream.ReadIntegerToken();
      for (int i = 0; i < tagCount; i++)
      {
        // A tag whose tokens raise InvalidCastException is skipped and reading continues with the
        // next tag; any other exception ends the whole read.
        try
        {
          object content = stream.ReadObjectToken();
          int id = stream.ReadIntegerToken();
          // Reserved field written as 0; read only to keep the stream position aligned with the
          // next tag.
          stream.ReadIntegerToken();
          // Existing tags keep their instance and only receive the new value, so repeated IDs in
          // the stream leave the last value read.
          if (Contains(id))
          {
            this[id].Value = content;
          }
          else
          {
            this.Add(new ZviTag(id, content));
          }
        }
        catch (InvalidCastException)
        {
        }
      }
    }

    /// <summary>
    /// Method to write itself to an OLE stream
    /// </summary>
    /// <param name="stream">Destination stream</param>
    /// <param name="parentStorage">Parent storage of the stream</param>
		public Int32 WriteToOleStream(OleStream stream, OleStorage parentStorage)
    {
			// Format marker checked by nothing on read; it must stay first because the reader
			// discards exactly one token before the count.
			int size = stream.WriteIntegerToken(0x20001000);
			size += stream.WriteIntegerToken(this.Count);
      // Order per tag must match ReadFromOleStream: value, ID, reserved. The returned size is the
      // sum of bytes reported by each write.
      foreach (ZviTag tag in this.Items)
      {
        size += stream.WriteObjectToken(tag.Value);
        size += stream.WriteIntegerToken(tag.Id);
        size += stream.WriteIntegerToken(0); // reserved
      }
			return size;
    }

	  #endregion

    /// <summary>
    /// Test whether a given numeric ID exists in the collection
    /// </summary>
    /// <param name="id">Numeric Tag ID</param>
    /// <returns>Result of the test</returns>
    public bool Contains(ZviTagIds id)
    {
      return this.Contains((int)id);
    }

    /// <summary>
    /// Create a copy of this Collection with a deep clone of all Tags.
    /// </summary>
    /// <returns>Deep clone of the Collection</returns>
    public ZviTagCollection Clone()
    {
      ZviTagCollection collection = new ZviTagCollection();
      collection.Merge(this);
      return collection;
    }

    /// <summary>
    /// Create a copy of this Collection with a shallow clone of all Tags.
    /// </summary>
    /// <returns>Shallow clone of the Collection</returns>
    public ZviTagCollection ShallowClone()
    {
      ZviTagCollection collection = new ZviTagCollection();
      collection.ShallowMerge(this);
      return collection;
    }

    /// <summary>
    /// Shallow merge other Collection to this Collection.
    /// 
    /// Overwrites already existing Tags with the same ID.
    /// </summary>
    /// <param name="other">merged Collection</param>
    public void ShallowMerge(ZviTagCollection other)
    {
      foreach (ZviTag tag in other)
      {
        if (this.Contains(tag.Id) == false)
        {
          // A shallow copy of the tag is added; its value reference is shared, but setting Value
          // on one collection's tag does not affect the other.
          this.Add(tag.ShallowClone());
        }
        else
        {
          this[tag.Id].Value = tag.Value;
        }
      }
    }

    /// <summary>
    /// Shallow merge Tag into the Collection.
    /// 
    /// Overwrites already existing Tags with the same ID.
    /// </summary>
    /// <param name="other">merged Tag</param>
    public void ShallowMerge(ZviTag other)
    {
      if (!this.Contains(other.Id))
      {
        this.Add(other);
      }
      else
      {
        this[other.Id].Value = other.Value;
      }
    }

    /// <summary>
    /// Deep merge other Collection to this Collection.
    /// 
    /// Overwrites already existing Tags with the same ID.
    /// </summary>
    /// <param name="other">merged Collection</param>
    public void Merge(ZviTagCollection other)
    {
      foreach (ZviTag tag in other)
      {
        if (this.Contains(tag.Id) == false)
        {
          // New tags are cloned, so with a cloneable value, later changes to the source value do
          // not reach this collection.
          this.Add(tag.Clone());
        }
        else
        {
          // Existing tags receive the other tag's value by reference, not a clone, so only newly
          // added tags are independent of the source.
          this[tag.Id].Value = tag.Value;
        }
      }
    }

    #region IXPersistable Member

    /// <summary>
    /// Load itself from an XML structure
    /// </summary>
    /// <param name="st">XML structure</param>
    void IXPersistable.LoadFromXml(IXStorage st)
    {
      foreach (XStorage child in st.GetElements(null))
      {
        if (child != null && string.IsNullOrEmpty(child.Name) == false)
        {
          string key = child.Name;
          int id;
          // A name that fails to parse leaves id at 0, which the check below drops together with
          // negative IDs.
          int.TryParse(key, out id);
          if (id > 0)
          {
            // The indexer creates the tag when missing. Values come back as the stored element
            // value, so doubles, integers and dates written by SaveToXml need conversion by the
            // consumer.
            this[id].Value = child.Value;
          }
        }
      }
    }

    /// <summary>
    /// Store itself into an XML structure
    /// </summary>
    /// <param name="st">Receiving XML structure</param>
    void IXPersistable.SaveToXml(IXStorage st)
    {
      // Existing nodes are cleared first so tags removed from the collection do not survive in
      // storage.
      st.RemoveNodes();
      string data;
      foreach (ZviTag tag in this)
      {
        // Doubles and dates use invariant and round-trip formats so the text reads back the same
        // in any culture; DateTimeValue parses that round-trip string.
        if (tag.Value == null)
          data = String.Empty;
        else if (tag.Value is Double)
          data = PropertyConverter.GetInvariantStringFromDouble((Double)tag.Value);
        else if (tag.Value is Int32 || tag.Value is Int64)
          data = tag.Value.ToString();
        else if (tag.Value is DateTime)
          data = PropertyConverter.GetRoundTripFormatStringFromDateTime((DateTime)tag.Value);
        else
          data = tag.Value.ToString();
        // The decimal ID is the element name, which LoadFromXml parses back; tags with ID 0 or
        // below are written but ignored on load.
        string key = tag.Id.ToString();
        st.AddElementValue(key, data);
      }
    }

    /// <summary>
    /// Receives the key (ID) of a Tag in the Collection
    /// </summary>
    /// <param name="item">Source Tag</param>
    /// <returns>Key of the Tag = ID</returns>
    protected override int GetKeyForItem(ZviTag item)
    {
      // Keys are the numeric ID, so two tags with the same ID cannot both be added.
      return item.Id;
    }

    #endregion

    Guid IGetPersistenceGuid.GetGuid()
    {
      // Fixed identifier of this type in persisted data; changing it breaks matching with data
      // already stored.
      return new Guid(0xF697759E, 0x21FF, 0x11D2, 0xBE, 0xC0, 0x00, 0x60, 0x08, 0x49, 0x3C, 0x9B);
    }
  }

	#endregion
}
