/*
 * Marks a segmenter class type with a key and one type, and persists that type as a string in
 * IXStorage. When the stored value is absent, System.Double is used instead.
 */
namespace Zenlelio.Micro.Reflection
{
  using System;
  using System.Xml.Serialization;

  using Zenlelio.Micro.Utilities;

  [AttributeUsage(AttributeTargets.Class)]
  public sealed class SegmenterClassAttribute : PlugInAttribute
  {
    #region Constructors and Destructors

    internal SegmenterClassAttribute()
    : base(typeof(SegmenterClassAttribute))
    {
    }

    public SegmenterClassAttribute(string key, Type type)
      : base(typeof(SegmenterClassAttribute), key)
    {
      Type = type;
    }

    public Type Type { get; set; }
    #endregion Constructors and Destructors
   
    #region Methods

    protected override void OnLoadFromXml(IXStorage storage)
    {
      base.OnLoadFromXml(storage);

      // Without a "Type" attribute, the fallback typeof(double).ToString() makes Type
      // System.Double. An unresolvable name leaves Type null.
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
