/*
 * Holds the metadata of one bleaching event: a Type string kept in the inherited value store, and
 * a list of laser lines that exists only once it is first read or loaded. Cloning, clearing,
 * loading and saving each extend a MetadataStore hook. Each calls the base first and then handles
 * the "Laserlines" child element.
 */
using System;

namespace Zenlelio.Micro.Metadata
{
    public class BleachingEventMetadata : MetadataStore
    {
        #region Member
        /// <summary>
        /// Stays null until the Laserlines getter runs or the element is loaded, and ClearCore sets
        /// it back to null.
        /// </summary>
        private LaserlineMetadataCollection laserlines;
        #endregion


        #region Properties

        public string Type
        {
            get { return this.GetValue<string>("Type", string.Empty); }
            set { this.SetValue("Type", value); }
        }

        public LaserlineMetadataCollection Laserlines
        {
            get
            {
                // Because the list is created here, callers can add laser lines without a null
                // check, but reading this property alone also creates an empty list.
                if (this.laserlines == null)
                    this.laserlines = new LaserlineMetadataCollection();
                return this.laserlines;
            }
        }
		
        public bool HasLaserlines
        {
            get
            {
                // Reads the field rather than the property, so the check itself never creates a
                // list; both null and empty give false.
                return this.laserlines == null ? false : this.laserlines.Count > 0;
            }
        }
        #endregion


        #region IXPersistable Members

        public BleachingEventMetadata Clone()
        {
            BleachingEventMetadata imcm = new BleachingEventMetadata();
            this.AddClonedItems(imcm);
            return imcm;
        }

        protected override void ClearCore()
        {
            base.ClearCore();
            this.laserlines = null;
        }

        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);

            BleachingEventMetadata evi = store as BleachingEventMetadata;
            if (evi != null)
            {
                // An empty list is not copied, so the clone's field stays null.
                if (this.laserlines != null && this.laserlines.Count > 0)
                    evi.laserlines = this.laserlines.Clone();
            }
        }

        protected override bool LoadSingleElement(IXStorage st1)
        {
            if (base.LoadSingleElement(st1))
                return true;
            bool isMine = true;
            switch (st1.Name)
            {
                case "Laserlines":
                    // The getter creates the list if needed, so the element's data always has a
                    // list to load into.
                    st1.LoadElementData(this.Laserlines);
                    break;
                default:
                    isMine = false;
                    break;
            }
            return isMine;
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            // Passes the field, not the property, so saving does not create a list that was never
            // used.
            st.SaveElementDataOrRemoveElement("Laserlines", this.laserlines);
        }

        #endregion


    }


}
