/*
 * Wraps one region class of an image analysis setting, addressed by its Name. Every property and
 * method forwards to the setting in ias, or to its Core, with this.Name as the key, so the object
 * holds no region data of its own. The name is set internally after construction. Instances built
 * with the parameterless constructor have no setting, so the forwarding members require the other
 * constructor.
 */
using System;
using System.Runtime.InteropServices;
using Zenlelio.Micro.Scripting.Core;
using Zenlelio.Micro.Scripting.Enumerations;

namespace Zenlelio.Micro.Scripting
{
  public class ZenRegionsClass : StandardOleMarshalObject
  {
    private ZenImageAnalysisSetting ias = null;
    private String name = null;

    internal ZenRegionsClass()
    {
    }

    internal ZenRegionsClass(ZenImageAnalysisSetting ias)
    {
      this.ias = ias;
    }

    #region public methods

    public String Name
    {
      get { return this.name; }
      internal set { name = value; }
    }

    public ZenColor Color
    {
      // Each read wraps the setting's colour in a new ZenColor; the setter passes value.Core on.
      get { return new ZenColor(this.ias.GetRegionClassColor(this.Name)); }
      set { this.ias.SetRegionClassColor(this.Name, value.Core); }
    }

    public int ID
    {
      get { return this.ias.GetRegionClassID(this.Name); }
      set { this.ias.SetRegionClassID(this.Name, value); }
    }

    /// <summary>
    /// Read-only; the type comes from the setting on each read.
    /// </summary>
    public ZenRegionClassType Type
    {
      get { return this.ias.GetRegionClassType(this.Name); }
    }

    internal ZenImageAnalysisSetting Setting
    {
      get { return this.ias; }
    }

    public void ClearFeatures()
    {
      this.ias.ClearFeatures(this.Name);
    }

    #endregion

    #region Intensity features

    public void AddFeature(ZenRegionsFeaturesIntensity featureName, String channelName, ZenImageComponent imageComponent, Boolean isDisplayEnabled)
    {
      // The feature enum is sent as its member name via ToString, and the image component is
      // mapped to the core type first.
      this.ias.Core.AddFeature(Name, 
                                                featureName.ToString(), 
                                          channelName, 
                                  ZenImageAnalysisSetting.ZenImageComponent2ImageComponent(imageComponent), 
                                               isDisplayEnabled);
    }

    public void AddFeature(ZenRegionsFeaturesIntensity featureName, String channelName, ZenImageComponent imageComponent)
    {
      this.ias.Core.AddFeature(Name, featureName.ToString(), channelName, ZenImageAnalysisSetting.ZenImageComponent2ImageComponent(imageComponent));
    }

    public void AddFeature(ZenRegionsFeaturesIntensity featureName, String channelName)
    {
      // Uses the Gray component and passes no display flag.
      this.ias.Core.AddFeature(Name, featureName.ToString(), channelName, ZenImageAnalysisSetting.ZenImageComponent2ImageComponent(ZenImageComponent.Gray));
    }

    #endregion

    #region Geometric features

    public void AddFeature(ZenRegionsFeaturesGeometric featureName, Boolean isDisplayEnabled)
    {
      // Geometric and image features take no channel or component, only the feature name and
      // optional display flag.
      this.ias.Core.AddFeature(Name, featureName.ToString(), isDisplayEnabled);
    }

    public void AddFeature(ZenRegionsFeaturesGeometric featureName)
    {
      this.ias.Core.AddFeature(Name, featureName.ToString());
    }

    #endregion

    #region Image features

    public void AddFeature(ZenImageFeatures featureName, Boolean isDisplayEnabled)
    {
      this.ias.Core.AddFeature(Name, featureName.ToString(), isDisplayEnabled);
    }

    public void AddFeature(ZenImageFeatures featureName)
    {
      this.ias.Core.AddFeature(Name, featureName.ToString());
    }

    #endregion
  }
}
