/*
 * Marks a measurement module class with an IsIntensity flag that defaults to false. The flag is
 * saved and loaded as an XML attribute alongside the PlugInAttribute base data, which the base
 * calls handle first.
 */
namespace Zenlelio.Micro.Reflection
{
  using System;

  [AttributeUsage(AttributeTargets.Class)]
  public sealed class MeasurementModuleAttribute : PlugInAttribute
  {
    public MeasurementModuleAttribute()
      : base(typeof(MeasurementModuleAttribute))
    {
      IsIntensity = false;
    }

    public MeasurementModuleAttribute(bool isIntensity)
      : base(typeof(MeasurementModuleAttribute))
    {
      IsIntensity = isIntensity;
    }

    public bool IsIntensity { get; set; }

    protected override void OnLoadFromXml(IXStorage st)
    {
      base.OnLoadFromXml(st);
      // The current value is the fallback, so a missing "IsIntensity" attribute keeps the value
      // set by the constructor.
      IsIntensity = st.GetAttributeValue("IsIntensity", IsIntensity);
    }

    protected override void OnSaveToXml(IXStorage st)
    {
      base.OnSaveToXml(st);
      st.SetAttributeValue("IsIntensity", IsIntensity);
    }
  }
}
