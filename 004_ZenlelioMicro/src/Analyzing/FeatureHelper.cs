/*
 * Converts between FeatureItem and MeasurementFeatureInfo by copying the same six properties each
 * way, and turns a collection of items into a MeasurementFeatureInfoCollection. The two single
 * conversions must stay mirrored, because a property copied one way but not back is lost on a
 * round trip. LocalizedName on the item corresponds to NameLocalized on the info.
 */
using System.Collections.ObjectModel;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Analyzing
{
    public static class FeatureHelper
    {
        public static MeasurementFeatureInfo GetSelectedFeatureInfo(FeatureItem featureItem)
        {
            // Controlla.
            if (featureItem == null)
            {
                return null;
            }

            // Crea informazione su feature.
            return new MeasurementFeatureInfo
            {
                Name = featureItem.Name,
                NameLocalized = featureItem.LocalizedName,
                Expression = featureItem.Expression,
                IsDisplayEnabled = featureItem.IsDisplayEnabled,
                IsUserDefined = featureItem.IsUserDefined,
                DisplayUnit = featureItem.DisplayUnit
            };
        }

        public static FeatureItem GetFeatureItem(MeasurementFeatureInfo selectedFeatureInfo)
        {
            // Controlla.
            if (selectedFeatureInfo == null)
            {
                return null;
            }

            // Crea informazione su feature item.
            return new FeatureItem
            {
                Name = selectedFeatureInfo.Name,
                LocalizedName = selectedFeatureInfo.NameLocalized,
                Expression = selectedFeatureInfo.Expression,
                IsDisplayEnabled = selectedFeatureInfo.IsDisplayEnabled,
                IsUserDefined = selectedFeatureInfo.IsUserDefined,
                DisplayUnit = selectedFeatureInfo.DisplayUnit
            };
        }

        /// <summary>
        /// A null collection gives null, while an empty one gives an empty result, and the output
        /// follows the input order. A null entry adds a null, since GetSelectedFeatureInfo returns
        /// null for it.
        /// </summary>
        public static MeasurementFeatureInfoCollection GetSelectedFeatureInfos(Collection<FeatureItem> featureItems)
        {
            // Controlla.
            if (featureItems == null)
            {
                return null;
            }
            
            // Crea lista di informazione su feature.
            var results = new MeasurementFeatureInfoCollection();

            // Aggiunge feature.
            foreach (var item in featureItems)
            {
                results.Add(GetSelectedFeatureInfo(item));
            }

            // Restituisce lista di informazione su feature.
            return results;
        }
    }
}
