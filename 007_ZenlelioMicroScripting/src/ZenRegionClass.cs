/*
 * Gives scripts a view of one named region class inside an image analysis setting. Every property
 * and method forwards to the held ias object or its Core and passes Name as the key. On the way,
 * scripting enums are translated to their analysis-side values. The object keeps no region data of
 * its own, so reads always reflect the current state of ias and writes change it directly. Name
 * must be set, and the instance built with an ias, before any member is used.
 */
using System;
using System.Runtime.InteropServices;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Scripting.Enumerations;

namespace Zenlelio.Micro.Scripting
{
    public class ZenRegionClass : StandardOleMarshalObject
    {
        private ZenImageAnalysisSetting ias;
        private String name;

        internal ZenRegionClass()
        {
        }

        internal ZenRegionClass(ZenImageAnalysisSetting ias)
        {
            this.ias = ias;
        }

        /// <summary>
        /// Every other member keys its call on this value, so changing it points the wrapper at a
        /// different region class of the same ias.
        /// </summary>
        public string Name { get => name; internal set => name = value; }

        public ZenColor Color {
            // Each read builds a new ZenColor from the current core colour, so two reads return
            // distinct wrapper objects; the setter hands over value.Core.
            get => new ZenColor(ias.GetRegionClassColor(Name));
            set => ias.SetRegionClassColor(Name, value.Core);
        }
        public int ID {
            get => ias.GetRegionClassID(Name);
            set => ias.SetRegionClassID(Name, value);
        }

        public String ImageChannelName {
            get => ias.GetRegionClassImageChannelName(Name);
            set => ias.SetRegionClassImageChannelName(Name, value);
        }

        public ZenSegmentSourceType SegmentSourceType {
            // Goes through ias.Core and converts in both directions with the static mapping
            // helpers on ZenImageAnalysisSetting.
            get => ZenImageAnalysisSetting.SegmentSourceType2ZenSegmentSourceType(ias.Core.GetSegmentSourceType(Name));
            set => ias.Core.SetSegmentSourceType(Name, ZenImageAnalysisSetting.ZenSegmentSourceType2SegmentSourceType(value));
        }

        public ZenRegionClassType Type => ias.GetRegionClassType(Name);

        public void ClearFeatures()
        {
            ias.ClearFeatures(Name);
        }


        public void AddFeature(ZenRegionFeaturesIntensity featureName, string channelName, ZenImageComponent imageComponent, bool isDisplayEnabled)
        {
            // The enum member's name, taken with ToString, is passed as the feature name, and the
            // image component is mapped to its analysis-side value.
            ias.Core.AddFeature(Name, featureName.ToString(), channelName, ZenImageAnalysisSetting.ZenImageComponent2ImageComponent(imageComponent), isDisplayEnabled);
        }

        public void AddFeature(ZenRegionFeaturesIntensity featureName, string channelName, ZenImageComponent imageComponent)
        {
            ias.Core.AddFeature(Name, featureName.ToString(), channelName, ZenImageAnalysisSetting.ZenImageComponent2ImageComponent(imageComponent));
        }

        public void AddFeature(ZenRegionFeaturesIntensity featureName, string channelName)
        {
            // With no image component given, Gray is used.
            ias.Core.AddFeature(Name, featureName.ToString(), channelName, ZenImageAnalysisSetting.ZenImageComponent2ImageComponent(ZenImageComponent.Gray));
        }

        public void AddFeature(ZenRegionFeaturesGeometric featureName, bool isDisplayEnabled)
        {
            ias.Core.AddFeature(Name, featureName.ToString(), isDisplayEnabled);
        }

        public void AddFeature(ZenRegionFeaturesGeometric featureName)
        {
            ias.Core.AddFeature(Name, featureName.ToString());
        }

        public void AddFeature(ZenImageFeatures featureName, bool isDisplayEnabled)
        {
            ias.Core.AddFeature(Name, featureName.ToString(), isDisplayEnabled);
        }

        public void AddFeature(ZenImageFeatures featureName)
        {
            ias.Core.AddFeature(Name, featureName.ToString());
        }

        public void ClearDrawFeatures()
        {
            ias.ClearDrawFeatures(Name);
        }

        public void AddDrawFeature(ZenRegionFeaturesDraw featureName)
        {
            ias.Core.AddDrawFeature(Name, featureName.ToString());
        }

        public void RemoveParameter(ZenRegionClassParameterType type, int index)
        {
            ias.Core.RemoveParameter(Name, ZenRegionClassParameterType2RegionClassParameterType(type), index);
        }

        public void SetParameter(ZenRegionClassParameterType type, int index, bool isInteractive)
        {
            ias.Core.SetParameter(Name, ZenRegionClassParameterType2RegionClassParameterType(type), index, isInteractive);
        }

        private static RegionClassParameterType ZenRegionClassParameterType2RegionClassParameterType(ZenRegionClassParameterType type)
        {
            // Only InteractiveSegmentation maps to its own value; any other input, including
            // numbers outside the enum, reaches AutomaticSegmentation through the shared default
            // label.
            switch (type)
            {
                case ZenRegionClassParameterType.InteractiveSegmentation:
                    return RegionClassParameterType.InteractiveSegmentation;
                default:
                case ZenRegionClassParameterType.AutomaticSegmentation:
                    return RegionClassParameterType.AutomaticSegmentation;
            }
        }
    }
}
