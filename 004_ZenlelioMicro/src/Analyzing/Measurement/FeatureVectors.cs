/*
 * Groups the feature vectors measured on a set of regions with the descriptor collections that
 * name their features. The descriptors come from Measure2d, built from the selected features,
 * scaling and intensity units. Adding to or removing from the list raises no event, so listeners
 * learn of changes only when RaiseCollectionChanged is called. FeatureVectorsCollection indexes
 * each group by the string form of its ID.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Document;



namespace Zenlelio.Micro.Analyzing.Measurement
{
    /// <summary>
    /// Contains the feature vectors measured on a list of regions.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("FeatureVectors: ID={ID}, FeatureCount={FeatureCount}, Count={Count}")]
    public class FeatureVectors : List<FeatureVector>, INotifyCollectionChanged
    {
        private FeatureDescriptorCollection featureDescriptors;
        private FeatureDescriptorCollection displayFeatureDescriptors;
        /// <summary>
        /// Set only by the two Initialize methods and zeroed by Reset; assigning FeatureDescriptors
        /// directly leaves it unchanged, so it can differ from FeatureDescriptors.Count.
        /// </summary>
        private int cnt;
        private int id;

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public int FeatureCount
        {
            get { return cnt; }
        }

        /// <summary>
        /// Group ID key when feature vectors come from object data
        /// </summary>
        public int ID
        {
            get { return id; }
            // If the group already sits in a FeatureVectorsCollection, changing ID does not move
            // it: the collection's lookup keeps the old key.
            set { id = value; }
        }

        /// <summary>
        /// The feature descriptors.
        /// </summary>
        public FeatureDescriptorCollection FeatureDescriptors
        {
            get { return featureDescriptors; }
            set
            {
                featureDescriptors = value;
            }
        }

        /// <summary>
        /// The feature descriptors for swap object table values.
        /// </summary>
        public FeatureDescriptorCollection DisplayFeatureDescriptors
        {
            get { return displayFeatureDescriptors; }
            set { displayFeatureDescriptors = value; }
        }

        internal string Key
        {
            // An ID of 7 gives the key "7". Two groups with the same ID cannot both be added to a
            // FeatureVectorsCollection, because KeyedCollection throws on a duplicate key.
            get { return this.ID.ToString(); }
        }

        /// <summary>
        /// Reset.
        /// </summary>
        public void Reset()
        {
            this.cnt = 0;
            // Reset raises no CollectionChanged, and DisplayFeatureDescriptors is kept as it is.
            this.Clear();
            // The descriptor collection is emptied in place rather than replaced, so any other
            // holder of the same instance sees it cleared.
            if (this.FeatureDescriptors != null)
                this.FeatureDescriptors.Clear();
        }

        /// <summary>
        /// This function initializeds the header.
        /// </summary>
        /// <param name="features">Selected features which should be initialized.</param>
        /// <param name="scaling">The scaling information.</param>
        /// <param name="intensityUnits">The selected intensity unit.</param>
        public void InitializeHeader(SelectedFeatures features, Scaling scaling, IntensityUnits intensityUnits)
        {
            this.FeatureDescriptors = Measure2d.GetFeatureDescriptorsFromHeaderString(features, scaling, intensityUnits, false);
            this.cnt = this.FeatureDescriptors.Count;
        }

        /// <summary>
        /// Initializes features and display features
        /// </summary>
        /// <param name="features">The selected features.</param>
        /// <param name="displayFeatures">The selected display features.</param>
        /// <param name="scaling">The Scaling.</param>
        /// <param name="intensityUnits">The intensity units.</param>
        public void InitializeDrawFeatureDescription(SelectedFeatures features, SelectedFeatures displayFeatures, Scaling scaling, IntensityUnits intensityUnits)
        {
            this.FeatureDescriptors = Measure2d.GetFeatureDescriptorsFromHeaderString(features, scaling, intensityUnits, false);
            // The same call as the line above, but with the last argument true instead of false,
            // and built from displayFeatures.
            this.DisplayFeatureDescriptors = Measure2d.GetFeatureDescriptorsFromHeaderString(displayFeatures, scaling, intensityUnits, true);
            this.cnt = this.FeatureDescriptors.Count;
        }

        /// <summary>
        /// Call this function if the collection was changed externaly
        /// </summary>
        public void RaiseCollectionChanged()
        {
            if (CollectionChanged != null)
            {
                // A Reset action carries no item details, so listeners must re-read the whole
                // list.
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }
    }

    /// <summary>
    /// The FeatureVectorsCollection class contains a collection of FeatureVectors objects.
    /// </summary>
    public class FeatureVectorsCollection : KeyedCollection<string, FeatureVectors>
    {
        /// <summary>
        /// Being internal, this collection can be created only inside its own assembly.
        /// </summary>
        internal FeatureVectorsCollection()
        {
        }

        protected override string GetKeyForItem(FeatureVectors item)
        {
            return item.Key;
        }
    }
}
