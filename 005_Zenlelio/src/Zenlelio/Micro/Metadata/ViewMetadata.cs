/*
 * Holds a view's id and name as fields on top of the base metadata store, persisted as attributes
 * under the schema path "View".
 */
namespace Zenlelio.Micro.Metadata
{
    public class ViewMetadata : MetadataStore
    {
        #region Fields

        /// <summary>
        /// New instances start with id "1", but loading XML without an Id attribute sets it to an
        /// empty string.
        /// </summary>
        private string id = "1";
        private string name;

        #endregion


        #region Properties

        public string Name 
        {
            get { return name; }
            set { name = value; }
        }

        public string Id
        {
            get { return id; }
			set { id = value; }
        }
        #endregion Properties


        #region Methods

        /// <summary>
        /// Creates a clone from the current instance and all child metadata objects.
        /// </summary>
        /// <returns></returns>
        public ViewMetadata Clone()
        {
            var clone = new ViewMetadata();
            AddClonedItems(clone);

            return clone;
        }
        #endregion

        #region MetadataStore Members

        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);
            var store2 = store as ViewMetadata;
            if (store2 != null)
            {
                store2.id = id;
                store2.name = name;
            }
        }

        /// <summary>
        /// Loads document settings.
        /// </summary>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            id = st.GetAttributeValue("Id", string.Empty);
            name = st.GetAttributeValue("Name", string.Empty);
        }

        /// <summary>
        /// Saves document settings.
        /// </summary>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            // Id is always written; Name only when non-empty, so a null name is read back as an
            // empty string.
            st.SetAttributeValue("Id", Id);
            if(!string.IsNullOrEmpty(name))
            {
                st.SetAttributeValue("Name", name);
            }
        }

        protected override string[] GetSchemaPath()
        {
            return new string[] { "View" };
        }
        #endregion
    }
}
