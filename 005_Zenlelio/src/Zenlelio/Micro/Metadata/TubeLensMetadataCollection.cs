using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Holds a collection of tube lenses and provides methods for serialization.
    /// </summary>
    public class TubeLensMetadataCollection : Collection<InstrumentTubeLensMetadata>, IXPersistable
    {
        /// <summary>
        /// Opens a tube lens object and returns a reference to it. Opening
        /// means that the collection to which the metadata object shall be added
        /// is being checked for tube lens with the specified id. If there are no
        /// entries with the specified id the function creates a new one
        /// and returns a reference to the one which has been found or created.
        /// Opening a tube lens for read-only access is also possible but that
        /// doesn't make much sense because the software will always create a
        /// default tub lens description. If you need only read access to the
        /// default tubes lens simply use the property of the
        /// "MicroscopeMetadata" object called "DefaultTubeLens".
        /// </summary>
        /// <param name="id">an unique tube lens identifier</param>
        /// <returns>a reference to the tube lens metadata with the specified id</returns>
        public InstrumentTubeLensMetadata Open(string id)
        {
            // Uses the same ordinal, case-sensitive match as Find. This loop repeats Find's search
            // instead of calling it.
            foreach (InstrumentTubeLensMetadata mdStore in this)
                if (mdStore.Id == id)
                    return mdStore;
            // The new tube lens exists only in this collection. It is written out only when
            // SaveToXml runs.
            InstrumentTubeLensMetadata newMdStore = new InstrumentTubeLensMetadata();
            newMdStore.Id = id;
            this.Add(newMdStore);
            return newMdStore;
        }

        /// <summary>
        /// Returns a reference to an arbitrary tube lens object stored in the collection.
        /// Find means read-only access (as opposed to open).
        /// </summary>
        /// <param name="id">an unique tube lens identifier</param>
        /// <returns>a reference to the tube lens metadata with the specified id</returns>
        public InstrumentTubeLensMetadata Find(string id)
        {
            // Unlike Open, this lookup never changes the collection. It returns null when nothing
            // matches.
            foreach (InstrumentTubeLensMetadata mdStore in this)
                if (mdStore.Id == id)
                    return mdStore;
            return null;
        }

        /// <summary>
        /// Performs deep clone operation for a tube lens collection
        /// </summary>
        public TubeLensMetadataCollection Clone()
        {
            TubeLensMetadataCollection clone = new TubeLensMetadataCollection();
            // Each element is cloned, so the two collections share no entries and edits to one do
            // not show in the other.
            foreach (InstrumentTubeLensMetadata mdStore in this)
                clone.Add(mdStore.Clone());

            return clone;
        }

        #region IXPersistable members

        public void LoadFromXml(IXStorage st)
        {
            // Clearing first makes a load replace the contents. If a load fails partway, the
            // collection keeps only the nodes read so far.
            this.Clear();
            foreach (IXStorage tubeLensMdStoreNode in st.GetElements("TubeLens"))
            {
                InstrumentTubeLensMetadata tubeLensMdStore = new InstrumentTubeLensMetadata();
                tubeLensMdStore.LoadFromXml(tubeLensMdStoreNode);
                this.Add(tubeLensMdStore);
            }
        }

        public void SaveToXml (IXStorage st)
        {
            // Old "TubeLens" nodes are removed before writing. After the save, the storage matches
            // the collection in both count and order.
            st.RemoveNodes ();
            foreach (InstrumentTubeLensMetadata tubeLensMdStore in this)
                st.SaveAddElementData("TubeLens", tubeLensMdStore);
        }

        #endregion
    }

    /// <summary>
    /// Holds a collection of microscopes and provides methods for serialization.
    /// </summary>
    public class MicroscopeMetadataCollection : Collection<InstrumentMicroscopeMetadata>, IXPersistable
    {
        /// <summary>
        /// Opens a microscope object and returns a reference to it. Opening
        /// means that the collection to which the metadata object shall be added
        /// is being checked for microscopes with the specified id. If there are no
        /// entries with the specified id the function creates a new one
        /// and returns a reference to the one which has been found or created.
        /// Opening a microscope for read-only access is also possible but that
        /// doesn't make much sense because the software will always create a
        /// default microscope. If you need only read access to the
        /// default microscope simply use the property of the
        /// "MicroscopeMetadata" object called "DefaultMicroscope".
        /// </summary>
        /// <param name="id">an unique microscope identifier</param>
        /// <returns>a reference to the microscope metadata with the specified id</returns>
        public InstrumentMicroscopeMetadata Open(string id)
        {
            // Open goes through Find, so it also inherits Find's fallback. A null or empty id
            // returns the first microscope instead of creating one, as long as the collection is
            // not empty.
            InstrumentMicroscopeMetadata mdStore = this.Find(id);
            if (mdStore != null)
                return mdStore;

            // This point is reached only when Find returned null. That means no Id matched, or the
            // collection is empty.
            InstrumentMicroscopeMetadata newMdStore = new InstrumentMicroscopeMetadata();
            newMdStore.Id = id;
            this.Add(newMdStore);
            return newMdStore;
        }

        /// <summary>
        /// Returns a reference to an arbitrary microscope metadata object stored in the collection.
        /// Find means read-only access (as opposed to open).
        /// </summary>
        /// <param name="id">An unique microscope metadata identifier.
        /// If the identifier is null or empty and no entry matches it, the function will
        /// return the first microscope in the collection</param>
        /// <returns>a reference to the microscope metadata with the specified id</returns>
        public InstrumentMicroscopeMetadata Find(string id)
        {
            // An exact Id match wins over the fallback. An entry whose Id is null is still
            // preferred for a null id.
            foreach (InstrumentMicroscopeMetadata mdStore in this)
                if (mdStore.Id == id)
                    return mdStore;
            // The condition does not depend on the entry, so this loop returns the first element
            // for a null or empty id. It returns nothing when the collection is empty.
            foreach (InstrumentMicroscopeMetadata mdStore in this)
                if (string.IsNullOrEmpty(id))
                    return mdStore;
            // A non-empty id that matches nothing gives null.
            return null;
        }

        /// <summary>
        /// Performs deep clone operation for a microscope collection
        /// </summary>
        public MicroscopeMetadataCollection Clone()
        {
            MicroscopeMetadataCollection clone = new MicroscopeMetadataCollection();
            // Each microscope is cloned on its own, so later edits to the clone do not reach the
            // source collection.
            foreach (InstrumentMicroscopeMetadata mdStore in this)
                clone.Add(mdStore.Clone());

            return clone;
        }

        #region IXPersistable members

        public void LoadFromXml(IXStorage st)
        {
            // Loading replaces rather than merges. Any references a caller still holds to the old
            // entries stop belonging to this collection.
            this.Clear();
            foreach (IXStorage microscopeMdStoreNode in st.GetElements("Microscope"))
            {
                InstrumentMicroscopeMetadata microscopeMdStore = new InstrumentMicroscopeMetadata();
                microscopeMdStore.LoadFromXml(microscopeMdStoreNode);
                this.Add(microscopeMdStore);
            }
        }

        public void SaveToXml (IXStorage st)
        {
            // Removing the nodes first keeps repeated saves from adding the same "Microscope"
            // elements again.
            st.RemoveNodes ();
            foreach (InstrumentMicroscopeMetadata microscopeMdStore in this)
                st.SaveAddElementData("Microscope", microscopeMdStore);
        }

        #endregion
    }

    /// <summary>
    /// Holds a collection of filter sets and provides methods for serialization.
    /// </summary>
    public class FilterSetMetadataCollection : Collection<InstrumentFilterSetMetadata>, IXPersistable
    {
        /// <summary>
        /// Opens a filter set object and returns a reference to it. Opening
        /// means that the collection to which the metadata object shall be added
        /// is being checked for filter sets with the specified id. If there are no
        /// entries with the specified id the function creates a new one
        /// and returns a reference to the one which has been found or created.
        /// </summary>
        /// <param name="id">an unique filter set identifier</param>
        /// <returns>a reference to the filter set metadata with the specified id</returns>
        public InstrumentFilterSetMetadata Open(string id)
        {
            // The first entry with a matching Id wins. Later duplicates, for example from loaded
            // XML, can never be opened this way.
            foreach (InstrumentFilterSetMetadata mdStore in this)
                if (mdStore.Id == id)
                    return mdStore;
            // A miss always appends. An id that differs only in letter case therefore creates a
            // second entry.
            InstrumentFilterSetMetadata newMdStore = new InstrumentFilterSetMetadata();
            newMdStore.Id = id;
            this.Add(newMdStore);
            return newMdStore;
        }

        /// <summary>
        /// Returns a reference to an arbitrary filter set object stored in the collection.
        /// Find means read-only access (as opposed to open).
        /// </summary>
        /// <param name="id">an unique filter set identifier</param>
        /// <returns>a reference to the filter metadata with the specified id</returns>
        public InstrumentFilterSetMetadata Find(string id)
        {
            // Read-only lookup. It gives null on a miss and never adds an entry.
            foreach (InstrumentFilterSetMetadata mdStore in this)
                if (mdStore.Id == id)
                    return mdStore;
            return null;
        }

        /// <summary>
        /// Performs deep clone operation for a filter set collection
        /// </summary>
        public FilterSetMetadataCollection Clone()
        {
            FilterSetMetadataCollection clone = new FilterSetMetadataCollection();
            // A deep copy: each filter set goes through its own Clone.
            foreach (InstrumentFilterSetMetadata mdStore in this)
                clone.Add(mdStore.Clone());

            return clone;
        }


        #region IXPersistable members

        public void LoadFromXml(IXStorage st)
        {
            // Loading discards the current entries before reading the "FilterSet" children.
            this.Clear();
            foreach (IXStorage filterSetMdStoreNode in st.GetElements("FilterSet"))
            {
                InstrumentFilterSetMetadata filterSetMdStore = new InstrumentFilterSetMetadata();
                filterSetMdStore.LoadFromXml(filterSetMdStoreNode);
                this.Add(filterSetMdStore);
            }
        }

        public void SaveToXml (IXStorage st)
        {
            // Existing nodes are cleared so that the saved data matches the collection exactly.
            st.RemoveNodes();
            foreach (InstrumentFilterSetMetadata filterSetMdStore in this)
                st.SaveAddElementData("FilterSet", filterSetMdStore);
        }

        #endregion
    }

    /// <summary>
    /// Holds a collection of dichroics and provides methods for serialization.
    /// </summary>
    public class DichroicMetadataCollection : Collection<InstrumentDichroicMetadata>, IXPersistable
    {
        /// <summary>
        /// Opens a dichroic object and returns a reference to it. Opening
        /// means that the collection to which the metadata object shall be added
        /// is being checked for dichroics with the specified id. If there are no
        /// entries with the specified id the function creates a new one
        /// and returns a reference to the one which has been found or created.
        /// </summary>
        /// <param name="id">an unique dichroic identifier</param>
        /// <returns>a reference to the dichroic metadata with the specified id</returns>
        public InstrumentDichroicMetadata Open(string id)
        {
            // The match is ordinal and case-sensitive. When nothing is found, a new dichroic is
            // appended.
            foreach (InstrumentDichroicMetadata mdStore in this)
                if (mdStore.Id == id)
                    return mdStore;
            InstrumentDichroicMetadata newMdStore = new InstrumentDichroicMetadata();
            newMdStore.Id = id;
            this.Add(newMdStore);
            return newMdStore;
        }

        /// <summary>
        /// Returns a reference to an arbitrary dichroic object stored in the collection.
        /// Find means read-only access (as opposed to open).
        /// </summary>
        /// <param name="id">an unique dichroic identifier</param>
        /// <returns>a reference to the dichroic metadata with the specified id</returns>
        public InstrumentDichroicMetadata Find(string id)
        {
            // Returns null on a miss. Callers must check for null before using the result.
            foreach (InstrumentDichroicMetadata mdStore in this)
                if (mdStore.Id == id)
                    return mdStore;
            return null;
        }

        /// <summary>
        /// Performs deep clone operation for a dichroic collection
        /// </summary>
        public DichroicMetadataCollection Clone()
        {
            DichroicMetadataCollection clone = new DichroicMetadataCollection();
            // Each dichroic is cloned, so the new collection owns separate entries.
            foreach (InstrumentDichroicMetadata mdStore in this)
                clone.Add(mdStore.Clone());

            return clone;
        }

        #region IXPersistable members

        public void LoadFromXml(IXStorage st)
        {
            // Loading replaces the current entries with the "Dichroic" children, in document
            // order.
            this.Clear();
            foreach (IXStorage dichroicMdStoreNode in st.GetElements("Dichroic"))
            {
                InstrumentDichroicMetadata dichroicMdStore = new InstrumentDichroicMetadata();
                dichroicMdStore.LoadFromXml(dichroicMdStoreNode);
                this.Add(dichroicMdStore);
            }
        }

        public void SaveToXml (IXStorage st)
        {
            // Old nodes are removed so that a repeat save does not duplicate entries.
            st.RemoveNodes();
            foreach (InstrumentDichroicMetadata dichroicMdStore in this)
                st.SaveAddElementData("Dichroic", dichroicMdStore);
        }

        #endregion
    }

    /// <summary>
    /// Holds a collection of light sources and provides methods for serialization.
    /// </summary>
    public class LightSourceMetadataCollection : Collection<InstrumentLightSourceMetadata>, IXPersistable
    {
        /// <summary>
        /// Opens a light source object and returns a reference to it. Opening
        /// means that the collection to which the metadata object shall be added
        /// is being checked for light sources with the specified id. If there are no
        /// entries with the specified id the function creates a new one
        /// and returns a reference to the one which has been found or created.
        /// </summary>
        /// <param name="id">an unique light source identifier</param>
        /// <returns>a reference to the light source metadata with the specified id</returns>
        public InstrumentLightSourceMetadata Open(string id)
        {
            // When no Id matches, the collection grows by one new light source with only its Id
            // set.
            foreach (InstrumentLightSourceMetadata mdStore in this)
                if (mdStore.Id == id)
                    return mdStore;
            InstrumentLightSourceMetadata newMdStore = new InstrumentLightSourceMetadata();
            newMdStore.Id = id;
            this.Add(newMdStore);
            return newMdStore;
        }

        /// <summary>
        /// Returns a reference to an arbitrary light source object stored in the collection.
        /// Find means read-only access (as opposed to open).
        /// </summary>
        /// <param name="id">an unique light source identifier</param>
        /// <returns>a reference to the light source metadata with the specified id</returns>
        public InstrumentLightSourceMetadata Find(string id)
        {
            // Read-only lookup that returns null on a miss.
            foreach (InstrumentLightSourceMetadata mdStore in this)
                if (mdStore.Id == id)
                    return mdStore;
            return null;
        }

        /// <summary>
        /// Performs deep clone operation for a light source collection
        /// </summary>
        public LightSourceMetadataCollection Clone()
        {
            LightSourceMetadataCollection clone = new LightSourceMetadataCollection();
            // Each element is cloned on its own, so no light source is shared between the
            // collections.
            foreach (InstrumentLightSourceMetadata mdStore in this)
                clone.Add(mdStore.Clone());

            return clone;
        }

        #region IXPersistable members

        public void LoadFromXml(IXStorage st)
        {
            // The load replaces the contents. It does not merge with what was there before.
            this.Clear();
            foreach (IXStorage lightSourceMdStoreNode in st.GetElements("LightSource"))
            {
                InstrumentLightSourceMetadata lightSourceMdStore = new InstrumentLightSourceMetadata();
                lightSourceMdStore.LoadFromXml(lightSourceMdStoreNode);
                this.Add(lightSourceMdStore);
            }
        }

        public void SaveToXml (IXStorage st)
        {
            // Clearing before writing keeps the saved "LightSource" nodes in line with the
            // collection.
            st.RemoveNodes();
            foreach (InstrumentLightSourceMetadata lightSourceMdStore in this)
                st.SaveAddElementData("LightSource", lightSourceMdStore);
        }

        #endregion
    }

    /// <summary>
    /// Holds a collection of detectors and provides methods for serialization.
    /// </summary>
    public class DetectorMetadataCollection : Collection<InstrumentDetectorMetadata>, IXPersistable
    {
        /// <summary>
        /// Opens a detector object and returns a reference to it. Opening
        /// means that the collection to which the metadata object shall be added
        /// is being checked for detectors with the specified id. If there are no
        /// entries with the specified id the function creates a new one
        /// and returns a reference to the one which has been found or created.
        /// </summary>
        /// <param name="id">an unique detector identifier</param>
        /// <returns>a reference to the detector metadata with the specified id</returns>
        public InstrumentDetectorMetadata Open(string id)
        {
            // The first match wins. When nothing matches, a new detector is appended with only its
            // Id set.
            foreach (InstrumentDetectorMetadata mdStore in this)
                if (mdStore.Id == id)
                    return mdStore;
            InstrumentDetectorMetadata newMdStore = new InstrumentDetectorMetadata();
            newMdStore.Id = id;
            this.Add(newMdStore);
            return newMdStore;
        }

        /// <summary>
        /// Returns a reference to an arbitrary detector object stored in the collection.
        /// Find means read-only access (as opposed to open).
        /// </summary>
        /// <param name="id">an unique detector identifier</param>
        /// <returns>a reference to the detector metadata with the specified id</returns>
        public InstrumentDetectorMetadata Find(string id)
        {
            // Returns null on a miss and never adds an entry.
            foreach (InstrumentDetectorMetadata mdStore in this)
                if (mdStore.Id == id)
                    return mdStore;
            return null;
        }

        /// <summary>
        /// Performs deep clone operation for a detector collection
        /// </summary>
        public DetectorMetadataCollection Clone()
        {
            DetectorMetadataCollection clone = new DetectorMetadataCollection();
            // Each detector is cloned into the new collection.
            foreach (InstrumentDetectorMetadata mdStore in this)
                clone.Add(mdStore.Clone());

            return clone;
        }

        #region IXPersistable members

        public void LoadFromXml(IXStorage st)
        {
            // Loading drops the current detectors before reading the "Detector" children.
            this.Clear();
            foreach (IXStorage detectorMdStoreNode in st.GetElements("Detector"))
            {
                InstrumentDetectorMetadata detectorMdStore = new InstrumentDetectorMetadata();
                detectorMdStore.LoadFromXml(detectorMdStoreNode);
                this.Add(detectorMdStore);
            }
        }

        public void SaveToXml (IXStorage st)
        {
            // Old nodes are removed so that each save rewrites the full list exactly once.
            st.RemoveNodes();
            foreach (InstrumentDetectorMetadata detectorMdStore in this)
                st.SaveAddElementData("Detector", detectorMdStore);
        }

        #endregion
    }

    /// <summary>
    /// Holds a collection of filters and provides methods for serialization.
    /// </summary>
    public class FilterMetadataCollection : Collection<InstrumentFilterMetadata>, IXPersistable
    {
        /// <summary>
        /// Opens a filter object and returns a reference to it. Opening
        /// means that the collection to which the metadata object shall be added
        /// is being checked for filters with the specified id. If there are no
        /// entries with the specified id the function creates a new one
        /// and returns a reference to the one which has been found or created.
        /// </summary>
        /// <param name="id">an unique filter identifier</param>
        /// <returns>a reference to the filter metadata with the specified id</returns>
        public InstrumentFilterMetadata Open(string id)
        {
            // Lookup is ordinal and case-sensitive. When nothing matches, a new filter is
            // appended.
            foreach (InstrumentFilterMetadata mdStore in this)
                if (mdStore.Id == id)
                    return mdStore;
            InstrumentFilterMetadata newMdStore = new InstrumentFilterMetadata();
            newMdStore.Id = id;
            this.Add(newMdStore);
            return newMdStore;
        }

        /// <summary>
        /// Returns a reference to an arbitrary filter object stored in the collection.
        /// Find means read-only access (as opposed to open).
        /// </summary>
        /// <param name="id">an unique filter identifier</param>
        /// <returns>a reference to the filter metadata with the specified id</returns>
        public InstrumentFilterMetadata Find(string id)
        {
            // Returns null on a miss, and the collection is left as it was.
            foreach (InstrumentFilterMetadata mdStore in this)
                if (mdStore.Id == id)
                    return mdStore;
            return null;
        }

        /// <summary>
        /// Performs deep clone operation for a filter collection
        /// </summary>
        public FilterMetadataCollection Clone()
        {
            FilterMetadataCollection clone = new FilterMetadataCollection();
            // Each filter is cloned, so the two collections do not share entries.
            foreach (InstrumentFilterMetadata mdStore in this)
                clone.Add(mdStore.Clone());

            return clone;
        }

        #region IXPersistable members

        public void LoadFromXml(IXStorage st)
        {
            // The load replaces the current filters with the "Filter" children, in document order.
            this.Clear();
            foreach (IXStorage filterMdStoreNode in st.GetElements("Filter"))
            {
                InstrumentFilterMetadata filterMdStore = new InstrumentFilterMetadata();
                filterMdStore.LoadFromXml(filterMdStoreNode);
                this.Add(filterMdStore);
            }
        }

        public void SaveToXml (IXStorage st)
        {
            // Existing nodes are removed before writing so that repeated saves do not duplicate
            // data.
            st.RemoveNodes();
            foreach (InstrumentFilterMetadata filterMdStore in this)
                st.SaveAddElementData("Filter", filterMdStore);
        }

        #endregion
    }

    /// <summary>
    /// Holds a collection of objectives and provides methods for serialization.
    /// </summary>
    public class ObjectiveMetadataCollection : Collection<InstrumentObjectiveMetadata>, IXPersistable
    {
        /// <summary>
        /// Opens an objective object and returns a reference to it. Opening
        /// means that the collection to which the metadata object shall be added
        /// is being checked for objectives with the specified id. If there are no
        /// entries with the specified id the function creates a new one
        /// and returns a reference to the one which has been found or created.
        /// Opening an objective for read-only access is also possible but that
        /// doesn't make much sense because the software will always create a
        /// default objective. If you need only read access to the
        /// default objective simply use the property of the
        /// "MicroscopeMetadata" object called "DefaultObjective".
        /// </summary>
        /// <param name="id">an unique objective identifier</param>
        /// <returns>a reference to the objective metadata with the specified id</returns>
        public InstrumentObjectiveMetadata Open(string id)
        {
            // Unlike the microscope collection, this Find has no fallback, so a null or empty id
            // that matches nothing creates a new objective.
            InstrumentObjectiveMetadata mdStore = this.Find(id);
            if (mdStore != null)
                return mdStore;
            InstrumentObjectiveMetadata newMdStore = new InstrumentObjectiveMetadata();
            newMdStore.Id = id;
            this.Add(newMdStore);
            return newMdStore;
        }

        /// <summary>
        /// Returns a reference to an arbitrary objective metadata object stored in the collection.
        /// Find means read-only access (as opposed to open).
        /// </summary>
        /// <param name="id">an unique objective metadata identifier</param>
        /// <returns>a reference to the objective metadata with the specified id</returns>
        public InstrumentObjectiveMetadata Find(string id)
        {
            // Matches on exact, ordinal Id only. Returns null on a miss.
            foreach (InstrumentObjectiveMetadata mdStore in this)
                if (mdStore.Id == id)
                    return mdStore;
            return null;
        }

        /// <summary>
        /// Performs deep clone operation for an objective collection
        /// </summary>
        public ObjectiveMetadataCollection Clone()
        {
            ObjectiveMetadataCollection clone = new ObjectiveMetadataCollection();
            // Each objective is cloned, so the two collections share no entries.
            foreach (InstrumentObjectiveMetadata mdStore in this)
                clone.Add(mdStore.Clone());

            return clone;
        }

        #region IXPersistable members

        public void LoadFromXml(IXStorage st)
        {
            // Loading replaces the current objectives with the "Objective" children.
            this.Clear();
            foreach (IXStorage objectiveMdStoreNode in st.GetElements("Objective"))
            {
                InstrumentObjectiveMetadata objectiveMdStore = new InstrumentObjectiveMetadata();
                objectiveMdStore.LoadFromXml(objectiveMdStoreNode);
                this.Add(objectiveMdStore);
            }
        }

        public void SaveToXml (IXStorage st)
        {
            // Old nodes are removed so that the stored list matches the collection after the save.
            st.RemoveNodes();
            foreach (InstrumentObjectiveMetadata objectiveMdStore in this)
                st.SaveAddElementData("Objective", objectiveMdStore);
        }

        #endregion
    }
}
