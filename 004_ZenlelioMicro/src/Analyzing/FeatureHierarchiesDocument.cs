/*
 * Holds a document that maps each FeatureHierarchy to a group display name. The map is built
 * lazily: the first read of FeatureHierarchies fills it from
 * FeatureManager.Instance.AvailableFeaturesGroups. LoadFromXml replaces the map from elements
 * whose names are enum value names and whose values are display names. SaveToXml writes the same
 * element form, so a saved document loads back into the same keys.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Analyzing
{
    public class FeatureHierarchiesDocument : DocumentBase, IXPersistable
    {
        // Le estensione di file del componente.
        public static readonly string Extension = @".czmhf";
        // La sotto cartella.
        public static readonly string SubFolder = "Available Features";

        public FeatureHierarchiesDocument()
            : base("FeatureHierarchiesDocument")
        {
        }

        /// <summary>
        /// Le informazioni dei dati di misurazione.
        /// </summary>
        public Dictionary<FeatureHierarchy, string> FeatureHierarchies
        {
            get
            {
                if (featureHierarchies == null)
                {
                    // The field is assigned before Initialize runs because Initialize writes
                    // through this property; reading it again then returns the new dictionary
                    // instead of re-entering this branch.
                    featureHierarchies = new Dictionary<FeatureHierarchy, string>();

                    Initialize();
                }

                return featureHierarchies;
            }

            set
            {
                featureHierarchies = value;
            }
        }

        public void LoadFromXml(IXStorage st)
        {
            // When GetElements returns null, the current map, or its unbuilt state, is left as it
            // is. Otherwise the map is emptied and rebuilt, and the indexer lets the last element
            // win when two names parse to the same key.
            var gg = st.GetElements(null);
            if (gg != null)
            {
                if (featureHierarchies == null)
                {
                    featureHierarchies = new Dictionary<FeatureHierarchy, string>();
                }
                else
                {
                    featureHierarchies.Clear();
                }

                foreach (var item in gg)
                {
                    // An element named Intensity holding some display text maps
                    // FeatureHierarchy.Intensity to that text; User is passed as the second
                    // argument.
                    var key = PropertyConverter.GetEnumFromString(item.Name, FeatureHierarchy.User);
                    featureHierarchies[key] = item.Value;
                }
            }
        }

        public void SaveToXml(IXStorage st)
        {
            // Reads through the property, so saving a document that was never loaded or filled
            // first builds the default map.
            foreach (var item in FeatureHierarchies.Keys)
            {
                st.AddElementValue(item.ToString(), FeatureHierarchies[item]);
            }
        }

        protected override void OpenCore(string fileName, bool readOnly, bool loadOnDemand)
        {
            this.LoadFromXmlFile(fileName);
        }

        protected override void SaveCore(string fileName, bool saveCopy)
        {
            this.SaveToXmlFile("FeatureHierarchiesDocument", fileName);
        }

        protected override bool CanSaveAsCore(string fileName)
        {
            // The extension check ignores case, so a.CZMHF is accepted, while a.xml or a name
            // without an extension is rejected.
            if (!string.Equals(Path.GetExtension(fileName), Extension, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            return true;
        }

        private void Initialize()
        {
            IList<FeatureHierarchy> source = new List<FeatureHierarchy>
            {
                FeatureHierarchy.Geometric,
                FeatureHierarchy.Intensity,
                FeatureHierarchy.Image,
                FeatureHierarchy.Texture,
                FeatureHierarchy.Position,
                FeatureHierarchy.Geometric1,
                FeatureHierarchy.Position1,
                FeatureHierarchy.Polygon,
                FeatureHierarchy.Topo,
                FeatureHierarchy.Other,
            };

            foreach (var item in source)
            {
                // Takes the Name of the first group whose Hierarchy matches. Hierarchies with no
                // matching group get no entry, and only the ten listed hierarchies can be filled
                // here.
                foreach (var item1 in FeatureManager.Instance.AvailableFeaturesGroups)
                {
                    if (item1.Hierarchy == item)
                    {
                        FeatureHierarchies[item1.Hierarchy] = item1.Name;
                        break;
                    }
                }
            }
        }

        // I nomi delle informazioni.
        private Dictionary<FeatureHierarchy, string> featureHierarchies;
    }
}
