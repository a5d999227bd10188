/*
 * Holds the features chosen for one analysis, together with an optional script expression. Catalog
 * features are added by name after a lookup in the FeatureManager list for the given
 * AddFeatureType. User-defined and statistic features are built directly from expression text.
 * Every overload ends in Features.Add. GetFeaturesExpression turns the selection into script text
 * that writes each expression feature by its index. Two XML paths exist: LoadFromXml/SaveToXml
 * store the collection as element data. The internal LoadFromXmlFeatures/SaveToXmlFeatures pair
 * sends a Features child to the collection and keeps every other child in a scratch storage so it
 * is written back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zenlelio.Micro.Analyzing.Measurement;
using CyriTix;

namespace Zenlelio.Micro.Analyzing
{
    [Serializable]
    public class SelectedFeatures : IXPersistable
    {
        /// <summary>
        /// The setter replaces the collection outright; ModificationCount and the helper properties
        /// then read the new instance.
        /// </summary>
        public MeasurementFeatureInfoCollection Features
        {
            get
            {
                return features;
            }

            set
            {
                features = value;
            }
        }

        /// <summary>
        /// Forwards the collection's count, which already includes each feature's own changes.
        /// </summary>
        public int ModificationCount
        {
            get
            {
                return features.ModificationCount;
            }
        }

        public string Expression
        {
            get
            {
                return expression;
            }

            set
            {
                expression = value;
            }
        }

        #region Helper Properties

        /// <summary>
        /// True when any feature names an image channel; an empty selection gives false.
        /// </summary>
        public bool HasIntensityFeature
        {
            get
            {
                foreach (MeasurementFeatureInfo ie in features)
                {
                    if (ie.HasImageChannel)
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Builds a new list on each read, holding each channel once in the order first met. For
        /// example, features on Red, Green, Red give Red, Green.
        /// </summary>
        public IList<string> ImageChannelNames
        {
            get
            {
                List<string> channelnames = new List<string>();

                foreach (MeasurementFeatureInfo ie in features)
                {
                    if (ie.HasImageChannel && !channelnames.Contains(ie.ImageChannelName))
                    {
                        channelnames.Add(ie.ImageChannelName);
                    }
                }

                return channelnames;
            }
        }
        #endregion

        private const string FeaturePrefix = "Feature.";


        private MeasurementFeatureInfoCollection features = new MeasurementFeatureInfoCollection();
        private string expression;
        /// <summary>
        /// Keeps the non-Features children met by LoadFromXmlFeatures, so SaveToXmlFeatures can
        /// write them back.
        /// </summary>
        private IXStorage storage = new XStorage("tmp");

        
        public bool HasDisplayFeature ()
        {
            foreach (MeasurementFeatureInfo ie in features)
            {
                if (ie.IsDisplayEnabled)
                    return true;
            }

            return false;
        }

        public void AddFeature(string featureName)
        {
            // Region is the default catalog and R the default component when the caller gives
            // neither.
            AddFeature(AddFeatureType.Region, featureName, string.Empty, ImageComponent.Red, false);
        }

        public void AddFeature(string featureName, bool isDisplayEnabled)
        {
            AddFeature(AddFeatureType.Region, featureName, string.Empty, ImageComponent.Red, isDisplayEnabled);
        }


        public void AddFeature(string featureName, string imageChannelName, ImageComponent imageComponent)
        {
            AddFeature(AddFeatureType.Region, featureName, imageChannelName, imageComponent, false);
        }

        public void AddFeature(string featureName, string imageChannelName, ImageComponent imageComponent, bool isDisplayEnabled)
        {
            AddFeature(AddFeatureType.Region, featureName, imageChannelName, imageComponent, isDisplayEnabled);
        }

        public void AddFeature(AddFeatureType addFeatureType, string featureName)
        {
            AddFeature(addFeatureType, featureName, string.Empty, ImageComponent.Red, false);
        }

        public void AddFeature(AddFeatureType addFeatureType, string featureName, bool isDisplayEnabled)
        {
            AddFeature(addFeatureType, featureName, string.Empty, ImageComponent.Red, isDisplayEnabled);
        }

        public void AddFeature(AddFeatureType addFeatureType, string featureName, string imageChannelName, ImageComponent imageComponent)
        {
            AddFeature(addFeatureType, featureName, imageChannelName, imageComponent, false);
        }

        public void AddFeature(AddFeatureType addFeatureType, string featureName, string imageChannelName, ImageComponent imageComponent, bool isDisplayEnabled)
        {
            // A name not found in the chosen catalog is ignored silently, so the caller cannot
            // tell from this call whether a feature was added.
            AvailableMeasurementFeatureInfo availableFeatureInfo = GetAvailableMeasurementFeatureInfo(addFeatureType, featureName);
            if (availableFeatureInfo == null)
                return;

            MeasurementFeatureInfo featureInfo = new MeasurementFeatureInfo(availableFeatureInfo);
            // Without a channel name both channel and component are stored empty, so a component
            // is recorded only together with a channel.
            featureInfo.ImageChannelName = string.IsNullOrEmpty(imageChannelName) ? string.Empty : imageChannelName;
            featureInfo.ImageComponent = string.IsNullOrEmpty(imageChannelName) ? string.Empty : imageComponent.ToString();
            featureInfo.IsDisplayEnabled = isDisplayEnabled;
            Features.Add(featureInfo);
        }

        public void AddFeature(string featureName, string expression)
        {
            // Without a type or unit, the expression feature returns string and has no unit text.
            AddFeature(featureName, expression, typeof(string), MeasureUnitType.None, false);
        }

        public void AddFeature(string featureName, string expression, bool isDisplayEnabled)
        {
            AddFeature(featureName, expression, typeof(string), MeasureUnitType.None, isDisplayEnabled);
        }

        public void AddFeature(string featureName, string expression, Type returnValueType)
        {
            AddFeature(featureName, expression, returnValueType, MeasureUnitType.None, false);
        }

        public void AddFeature(string featureName, string expression, Type returnValueType, MeasureUnitType measureUnitType)
        {
            AddFeature(featureName, expression, returnValueType, measureUnitType, false);
        }

        public void AddFeature(string featureName, string expression, Type returnValueType, MeasureUnitType measureUnitType, bool isDisplayEnabled)
        {
            // The unit type becomes the generic text with GeomUnit and IntensityUnit words, not a
            // scaled unit name.
            string unitText = MeasurementFormat.GetUnitTextWithReplacePatterns(measureUnitType);
            AddFeature(featureName, expression, returnValueType, unitText, isDisplayEnabled);
        }

        public void AddFeature(string featureName, string expression, Type returnValueType, string measureUnitText, bool isDisplayEnabled)
        {
            MeasurementFeatureInfo measurementExpressionInfo = new MeasurementFeatureInfo(featureName, expression);
            // Features built here are flagged user-defined. Names are not checked for duplicates,
            // so FindFeature later returns the first one.
            measurementExpressionInfo.IsUserDefined = true;
            measurementExpressionInfo.IsDisplayEnabled = isDisplayEnabled;
            measurementExpressionInfo.ReturnValueType = returnValueType;
            measurementExpressionInfo.MeasureUnitText = measureUnitText;
            Features.Add(measurementExpressionInfo);
        }

        public void AddFeature(string featureName, MeasureStatisticType1 type, string expression, Type returnValueType, MeasureUnitType measureUnitType)
        {
            // The statistic overloads cast their narrower enum to MeasureStatisticType and fill
            // unused expression slots with empty text; display stays off.
            MeasurementFeatureInfo measurementExpressionInfo = new MeasurementFeatureInfo(featureName, (MeasureStatisticType)type, expression, string.Empty, string.Empty, returnValueType, measureUnitType, false);
            Features.Add(measurementExpressionInfo);
        }

        public void AddFeature(string featureName, MeasureStatisticType2 type, string expression0, string expression1, Type returnValueType, MeasureUnitType measureUnitType)
        {
            MeasurementFeatureInfo measurementExpressionInfo = new MeasurementFeatureInfo(featureName, (MeasureStatisticType)type, expression0, expression1, string.Empty, returnValueType, measureUnitType, false);
            Features.Add(measurementExpressionInfo);
        }

        public void AddFeature(string featureName, MeasureStatisticType3 type, string expression0, string expression1, string expression2, Type returnValueType, MeasureUnitType measureUnitType)
        {
            MeasurementFeatureInfo measurementExpressionInfo = new MeasurementFeatureInfo(featureName, (MeasureStatisticType)type, expression0, expression1, expression2, returnValueType, measureUnitType, false);
            Features.Add(measurementExpressionInfo);
        }

        public MeasurementFeatureInfo FindFeature(string featureName)
        {
            return Features.Find(featureName);
        }


        /// <summary>
        /// Example: Expression "x=1" with features [A without expression, B with one] gives the
        /// line "x=1", then "FeatureWriter.Write(1, &lt;B's full name&gt;);". Each line ends in
        /// CRLF.
        /// </summary>
        public string GetFeaturesExpression()
        {
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrEmpty(Expression))
            {
                sb.AppendFormat("{0}\r\n", Expression);
            }

            for (int i = 0; i < Features.Count; i++)
            {
                MeasurementFeatureInfo measurementExpressionInfo = Features[i];
                // Features without expression text are skipped but still use up their index, so
                // the written indexes can have gaps.
                if (measurementExpressionInfo != null && measurementExpressionInfo.Expression != null && measurementExpressionInfo.Expression.Length > 0)

                {
                    string name = measurementExpressionInfo.GetFullName();
                    sb.AppendFormat("FeatureWriter.Write({0}, {1});\r\n", i, name);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Only the features are copied, each one cloned so the two selections share no items.
        /// Expression and the kept storage of this instance stay as they are.
        /// </summary>
        public void Copy(SelectedFeatures src)
        {
            features.Clear();
            foreach (MeasurementFeatureInfo mfi in src.features)
            {
                MeasurementFeatureInfo mfiClone = mfi.Clone() as MeasurementFeatureInfo;
                features.Add(mfiClone);
            }
        }

        public object Clone()
        {
            // Copy does not carry Expression, so the clone starts with a null Expression.
            SelectedFeatures sel = new SelectedFeatures();
            sel.Copy(this);
            return sel;
        }

        public void LoadFromXml(IXStorage st)
        {
            st.LoadElementData("Features", Features);
        }

        public void SaveToXml(IXStorage st)
        {
            // Old children are removed first, and an empty selection then writes no Features
            // element at all.
            st.RemoveNodes();

            if (Features.Count > 0)
            {
                st.SaveAddElementData("Features", Features);
            }
        }

        internal void LoadFromXmlFeatures(IXStorage st)
        {

            // Children are sorted by element name. SetElement keeps every non-Features child,
            // while the collection handles its own unreadable features.
            foreach (IXStorage item in st.GetElements(null))
            {
                switch (item.Name)
                {
                    case "Features":
                        {
                            Features.LoadFromXmlFeatures(item);
                            break;
                        }
                    default:
                        {
                            storage.SetElement(item);
                            break;
                        }
                }
            }
        }


        internal void SaveToXmlFeatures(IXStorage st)
        {

            st.RemoveNodes();

            IXStorage sts = st.AddElement("Features");
            if (sts != null)
            {
                Features.SaveToXmlFeatures(sts);

                // Kept elements are written back only when the Features element could be added.
                foreach (IXStorage stg in storage.GetElements(null))
                {
                    st.SetElement(stg);
                }
            }

        }

        /// <summary>
        /// The switch maps each AddFeatureType to its catalog in FeatureManager.Instance. An
        /// unlisted type leaves the catalog null, and the method returns null, as it does for a
        /// name missing from the catalog.
        /// </summary>
        private AvailableMeasurementFeatureInfo GetAvailableMeasurementFeatureInfo(AddFeatureType addFeatureType, string featureName)
        {
            AvailableMeasurementFeatureInfoCollection availableFeatures = null;
            switch (addFeatureType)
            {
                case AddFeatureType.Region:
                    availableFeatures = FeatureManager.Instance.AvailableRegionFeatures;
                    break;
                case AddFeatureType.Regions:
                    availableFeatures = FeatureManager.Instance.AvailableRegionsFeatures;
                    break;
                case AddFeatureType.DrawRegion:
                    availableFeatures = FeatureManager.Instance.AvailableDrawFeatures;
                    break;
            }

            if (availableFeatures != null && availableFeatures.Contains(featureName))
            {
                return availableFeatures[featureName];
            }

            return null;
        }


    }
}
