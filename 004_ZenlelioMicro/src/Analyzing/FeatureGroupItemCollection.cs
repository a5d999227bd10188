/*
 * Describes feature groups and collects them keyed by hierarchy. A FeatureGroupItem fixes its
 * name, icon source and hierarchy at construction. It owns a feature list that callers fill in
 * place, since Features has no setter. FeatureGroupItemCollection uses each item's Hierarchy as
 * its key.
 */
using System.Collections.ObjectModel;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing
{
    public class FeatureGroupItem
    {
        private ObservableCollection<AvailableMeasurementFeatureInfo> features = new ObservableCollection<AvailableMeasurementFeatureInfo>(); public ObservableCollection<AvailableMeasurementFeatureInfo> Features { get { return this.features; } }
        private string name; public string Name { get { return this.name; } }
        /// <summary>
        /// For a group named Texture, the lookup key is FeatureHierarchy_Texture, with Name passed
        /// as the second argument.
        /// </summary>
        public string LocalizedName { get { return this.NameLocalizeID == null ? this.Name : Localizer.Instance.GetString(this.NameLocalizeID, this.Name); } }
        private FeatureHierarchy hierarchy; public FeatureHierarchy Hierarchy { get { return this.hierarchy; } }
        private string iconSource; public string IconSource { get { return this.iconSource; } }

        public string NameLocalizeID
        {
            get
            {
                return "FeatureHierarchy_" + this.name;
            }
        }

        public FeatureGroupItem(string name, string iconSource, FeatureHierarchy hierarchy)
        {
            this.name = name;
            this.iconSource = iconSource;
            this.hierarchy = hierarchy;
        }
    }

    /// <summary>
    /// Una collezione di informazioni di misurazione.
    /// </summary>
    public class FeatureGroupItemCollection : ObservableKeyedCollection<FeatureHierarchy, FeatureGroupItem>
    {
        /// <summary>
        /// Restituisce la chiave per l'elemento specificato.
        /// </summary>
        protected override FeatureHierarchy GetKeyForItem(FeatureGroupItem item)
        {
            // Hierarchy comes from a private field set only in the constructor, so an item's key
            // cannot change while the item is in the collection.
            return item.Hierarchy;
        }
    }
}
