/*
 * Marks a segmenter class with a key and one type, and saves that type as a string through
 * IXStorage. On load, System.Double is the fallback when no value is stored.
 */
namespace Zenlelio.Micro.Reflection
{
  using System;
  using System.Xml.Serialization;

  using Zenlelio.Micro.Utilities;

  [AttributeUsage(AttributeTargets.Class)]
  public sealed class SegmenterAttribute : PlugInAttribute
  {
    #region Constructors and Destructors

    internal SegmenterAttribute()
    : base(typeof(SegmenterAttribute))
    {
    }

    public SegmenterAttribute(string key, Type type)
      : base(typeof(SegmenterAttribute), key)
    {
      Type = type;
    }

    public Type Type { get; set; }
    #endregion Constructors and Destructors
   
    #region Methods

    protected override void OnLoadFromXml(IXStorage storage)
    {
      base.OnLoadFromXml(storage);

      // A missing "Type" resolves typeof(double).ToString(), so Type becomes System.Double. A name
      // that cannot be resolved gives null.
      Type = Type.GetType(storage.GetAttributeValue("Type", typeof(double).ToString()));
    }

    protected override void OnSaveToXml(IXStorage storage)
    {
      base.OnSaveToXml(storage);

      storage.SetAttributeValue("Type", PropertyConverter.GetInvariantStringFromType(Type));
    }
    #endregion Methods
  }
}
