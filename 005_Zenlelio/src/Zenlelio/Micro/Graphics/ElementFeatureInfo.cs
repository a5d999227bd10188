/*
 * Holds a name, a feature string and a collection of selected FeatureItem objects. Clone copies
 * Name and FeaturesString and fills its own new collection with each item's Clone.
 */
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Graphics
{
    public class ElementFeatureInfo
    {
        #region Construct
        
        public ElementFeatureInfo()
        {
        }
        #endregion

        #region Properties

        public string Name { get; set; }
        public string FeaturesString { get; set; }

        /// <summary>
        /// Created with the object and exposed through a getter only, so callers can change its
        /// contents but cannot replace it.
        /// </summary>
        Collection<FeatureItem> selectedFeatures = new Collection<FeatureItem>();
        public Collection<FeatureItem> SelectedFeatures
        {
            get { return selectedFeatures; }
        }
        #endregion

        #region Methods

        public ElementFeatureInfo Clone()
        {
            var featureInfo = new ElementFeatureInfo();
            featureInfo.Name = this.Name;
            featureInfo.FeaturesString = this.FeaturesString;
            foreach (var element in this.SelectedFeatures)
            {
                featureInfo.SelectedFeatures.Add(element.Clone());
            }
            return featureInfo;
        }
        #endregion
    }
}
