/*
 * Keeps the ordered list of measurement features and tracks how often it changes. Every insert,
 * removal, replacement and clear goes through the overridden item hooks into Touch. Touch raises
 * the collection's own counter only while ModificationCountChange is true, and the load methods
 * set that flag around their rebuild, so changes made during a load are counted. ModificationCount
 * adds this counter to the counts of all contained features. Two XML layouts exist: a per-feature
 * pair that sets unreadable entries aside in a scratch storage and writes them back, and a simpler
 * pair that stores each item as element data.
 */
using System.Collections.ObjectModel;
using CyriTix;

namespace Zenlelio.Micro.Analyzing
{
    public class MeasurementFeatureInfoCollection : ObservableCollection<MeasurementFeatureInfo>, IXPersistable
    {
        #region Fields

        /// <summary>
        /// Holds Feature elements that LoadFromXmlFeatures could not read into a feature.
        /// SaveToXmlFeatures appends them after the readable ones, so they survive a load/save
        /// round trip.
        /// </summary>
        private IXStorage storage = new XStorage("tmp");

        private bool modificationCountChange = false;
        private int modificationCount = 0;
        #endregion Fields

        #region Properties

        /// <summary>
        /// Computed on each read. For example, features with counts 2 and 3 plus an own count of 1
        /// give 6; an empty collection returns only the own count.
        /// </summary>
        public int ModificationCount
        {
            get
            {
                int expressionModificationCount = 0;
                foreach (MeasurementFeatureInfo mfi in this)
                {
                    expressionModificationCount += mfi.ModificationCount;
                }

                expressionModificationCount += modificationCount;

                return expressionModificationCount;
            }
        }

        public bool ModificationCountChange
        {
            get { return modificationCountChange; }
            set { modificationCountChange = value; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Compares Name with ordinal string equality and stops at the first match.
        /// </summary>
        public bool Contains(string name)
        {
            foreach (MeasurementFeatureInfo ie in this)
            {
                if (ie.Name == name)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the first feature whose Name matches, or null when none does, so callers must
        /// check the result.
        /// </summary>
        public MeasurementFeatureInfo Find(string name)
        {
            foreach (MeasurementFeatureInfo ie in this)
            {
                if (ie.Name == name)
                    return ie;
            }

            return null;
        }

        /// <summary>
        /// Removes only the first match. Later features with the same name stay, and an unknown
        /// name changes nothing.
        /// </summary>
        public void Remove(string name)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].Name == name)
                {
                    this.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Searches the localized display names instead of Name and returns -1 when nothing
        /// matches.
        /// </summary>
        public int GetIndexOfLocalizedName(string name)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].NameLocalized == name)
                    return i;
            }

            return -1;
        }

        public void AddFeature(string featureName,bool isDisplayEnabled)
        {

            MeasurementFeatureInfo featureInfo = new MeasurementFeatureInfo(featureName, isDisplayEnabled);
            this.Add(featureInfo);
        }

        public void AddFeature(string featureName, string channelName, ImageComponent imageComponent, bool isDisplayEnabled)
        {
            MeasurementFeatureInfo featureInfo = new MeasurementFeatureInfo(featureName, channelName, imageComponent, isDisplayEnabled);
            this.Add(featureInfo);
        }

        public void LoadFromXmlFeatures(IXStorage st)
        {
            // The clear runs before the flag is raised, so Touch does not count it; only the adds
            // below are counted.
            this.Clear();
            storage.RemoveNodes();

            ModificationCountChange = true;

            // Only children named Feature are read; other children of st are ignored here.
            IXStorage[] sts = st.GetElements("Feature");
            for (int i = 0; i < sts.Length; i++)
            {
                MeasurementFeatureInfo featureInfo = new MeasurementFeatureInfo();

                if (featureInfo != null)
                {
                    bool bload = featureInfo.LoadFromXmlFeature(sts[i]);
                    // A feature that reports a failed load is not added, but its element is kept
                    // so it can be saved again.
                    if (!bload)
                    {
                        storage.AddElement(sts[i]);
                    }
                    else
                    {
                        this.Add(featureInfo);
                    }
                }
            }

            ModificationCountChange = false;
        }

        public void SaveToXmlFeatures(IXStorage st)
        {
            // Existing children are removed first, so saving twice does not duplicate Feature
            // elements.
            st.RemoveNodes();

            foreach (MeasurementFeatureInfo mfi in this.Items)
            {
                IXStorage fst = st.AddElement("Feature");
                if (fst != null)
                {
                    mfi.SaveToXmlFeature(fst);
                }
            }

            // Passing null returns every kept element, and these are written after the freshly
            // saved features.
            foreach (IXStorage stg in storage.GetElements(null))
            {
                st.AddElement(stg);
            }

        }

        public void LoadFromXml(IXStorage st)
        {
            this.Clear();

            ModificationCountChange = true;

            IXStorage[] sts = st.GetElements("Feature");
            for (int i = 0; i < sts.Length; i++)
            {
                MeasurementFeatureInfo featureInfo = new MeasurementFeatureInfo();
                // The load result is not checked, so every Feature element becomes an item.
                featureInfo.LoadFromXml(sts[i]);

                this.Add(featureInfo);

            }

            ModificationCountChange = false;
        }

        public void SaveToXml(IXStorage st)
        {
            st.RemoveNodes();

            foreach (MeasurementFeatureInfo mfi in this.Items)
            {
                st.SaveAddElementData("Feature", mfi);
            }

        }

        protected override void InsertItem(int index, MeasurementFeatureInfo item)
        {
            base.InsertItem(index, item);

            Touch();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);

            Touch();
        }

        protected override void ClearItems()
        {
            base.ClearItems();

            Touch();
        }

        protected override void SetItem(int index, MeasurementFeatureInfo item)
        {
            base.SetItem(index, item);

            Touch();
        }

        /// <summary>
        /// All item changes funnel here, but they are counted only while ModificationCountChange is
        /// true.
        /// </summary>
        private void Touch()
        {
            if (ModificationCountChange)
            {
                modificationCount++;
            }
        }

        #endregion Methods
    }
}
