/*
 * Marks a measurement module extension class with an IsIntensity flag, false unless given. The
 * flag is persisted as an XML attribute after the base PlugInAttribute data.
 */
namespace Zenlelio.Micro.Reflection
{
  using System;

  [AttributeUsage(AttributeTargets.Class)]
  public sealed class MeasurementModuleExtensionAttribute : PlugInAttribute
  {
    public MeasurementModuleExtensionAttribute()
      : base(typeof(MeasurementModuleExtensionAttribute))
    {
      IsIntensity = false;
    }

    public MeasurementModuleExtensionAttribute(bool isIntensity)
      : base(typeof(MeasurementModuleExtensionAttribute))
    {
      IsIntensity = isIntensity;
    }

    public bool IsIntensity { get; set; }

    protected override void OnLoadFromXml(IXStorage st)
    {
      base.OnLoadFromXml(st);
      // The current value serves as the default, so when "IsIntensity" is absent, the flag set at
      // construction survives the load.
      IsIntensity = st.GetAttributeValue("IsIntensity", IsIntensity);
    }

    protected override void OnSaveToXml(IXStorage st)
    {
      base.OnSaveToXml(st);
      st.SetAttributeValue("IsIntensity", IsIntensity);
    }
  }
}
