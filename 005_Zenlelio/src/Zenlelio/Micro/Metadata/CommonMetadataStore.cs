/*
 * Adds an optional Information node and two named sub-storages, HardwareSetting and Experiment, to
 * the MetadataStore base. The Information child is created on first read by its getter, and the
 * overridable clone, load, save and merge hooks carry it through those operations. AddClonedItems,
 * LoadSingleElement and MergeCore let the base run first and then handle Information. The two
 * sub-storages are not held in fields; they are read and replaced as elements of the base Storage.
 */
namespace Zenlelio.Micro.Metadata
{
    public class CommonMetadataStore : MetadataStore
    {
        /// <summary>
        /// Stays null until Information is read or loaded; HasInformation tests it without creating
        /// it.
        /// </summary>
        private InformationMetadata information;

        public bool HasInformation
        {
            get{ return (information != null); }
        }

        public InformationMetadata Information
        {
            get
            {
                if (information == null)
                {
                    information = new InformationMetadata();
                }
                return information;
            }
        }

        public bool HasHardwareSettingStorage
        {
            get { return (this.Storage.HasElement("HardwareSetting")); }
        }

        public IXStorage HardwareSettingStorage
        {
            get
            {
                return Storage.OpenElement("HardwareSetting");
            }
            set
            {
                // The existing element is always removed first, and the new one is stored only
                // when its Name is "HardwareSetting", so assigning a storage with any other name
                // just deletes the current one.
                Storage.RemoveElement("HardwareSetting");
                if (value.Name == "HardwareSetting")
                {
                    Storage.SetElement(value);
                }
            }
        }

        public bool HasExperimentStorage
        {
            get { return (this.Storage.HasElement("Experiment")); }
        }

        public IXStorage ExperimentStorage
        {
            get
            {
                return Storage.OpenElement("Experiment");
            }
            set
            {
                // Same replace rule as HardwareSettingStorage, with the name "Experiment".
                Storage.RemoveElement("Experiment");
                if (value.Name == "Experiment")
                {
                    Storage.SetElement(value);
                }
            }
        }

        /// <summary>
        /// The result is a plain CommonMetadataStore, so derived stores declare their own Clone to
        /// get their extra children copied.
        /// </summary>
        public CommonMetadataStore Clone()
        {
            CommonMetadataStore result = new CommonMetadataStore();
            AddClonedItems(result);
            return result;
        }

        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);

            CommonMetadataStore cloned = store as CommonMetadataStore;
            // When the target is not a CommonMetadataStore or no Information exists, the clone's
            // field stays null.
            if ((cloned != null) && (information != null))
            {
                cloned.information = information.Clone();
            }
        }

        protected override bool LoadSingleElement(Zenlelio.Micro.IXStorage st1)
        {
            if (base.LoadSingleElement(st1))
            {
                return true;
            }

            bool handled = true;
            switch (st1.Name)
            {
                case "Information":
                    st1.LoadElementData(this.Information);
                    break;
                default:
                    handled = false;
                    break;
            }
            return handled;
        }

        protected override void SaveToXmlCore(Zenlelio.Micro.IXStorage st)
        {
            // Passes the field rather than the Information getter, so saving does not create an
            // empty node.
            st.SaveElementDataOrRemoveElement("Information", this.information);
        }

        protected override void MergeCore(MetadataStore other)
        {
            base.MergeCore(other);

            // A store without an Information node adds nothing, so neither store gets an empty one.
            CommonMetadataStore rt = other as CommonMetadataStore;
            if (rt != null && rt.HasInformation)
            {
                // The Information getter creates this store's node when it is absent, and the
                // other store's node is then merged into it.
                Information.Merge(rt.information);
            }
        }
    }
}
