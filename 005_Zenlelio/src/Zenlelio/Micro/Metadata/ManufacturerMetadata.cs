namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// A metadata store element which describes an instrument's manufacturer.
    /// </summary>
    public class ManufacturerMetadata : MetadataStore
    {
        #region Public Methods

        /// <summary>
        /// Device model number.
        /// </summary>
        public string Model
        {
            get { return GetValue("Model", string.Empty); }
            set { SetValue("Model", value); }
        }

        /// <summary>
        /// Lot number.
        /// </summary>
        public string LotNumber
        {
            get { return GetValue("LotNumber", string.Empty); }
            set { SetValue("LotNumber", value); }
        }

        /// <summary>
        /// Device serial number.
        /// </summary>
        public string SerialNumber
        {
            get { return GetValue("SerialNumber", string.Empty); }
            set { SetValue("SerialNumber", value); }
        }

        /// <summary>
        /// Device manufacturer name.
        /// </summary>
        public string Manufacturer
        {
            get { return GetValue("Manufacturer", string.Empty); }
            set { SetValue("Manufacturer", value); }
        }

        /// <summary>
        /// Creates a clone of this object instance.
        /// </summary>
        /// <returns>This object's clone</returns>
        public ManufacturerMetadata Clone()
        {
            // The clone gets its own copy of the items through AddClonedItems. Changing Model and
            // the other values on it leaves this instance alone.
            var clone = new ManufacturerMetadata();
            AddClonedItems(clone);
            return clone;
        }

        #endregion

        #region Protected Methods

        protected override void LoadFromXmlCore(IXStorage st)
        {
            // This only passes on to the base class, so loading follows the base behaviour
            // exactly.
            base.LoadFromXmlCore(st);
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            // This only passes on to the base class, with no extra data written.
            base.SaveToXmlCore(st);
        }

        protected override string[] GetSchemaPath()
        {
            // This schema path ties the store to its "Manufacturer" element. Renaming it changes
            // how the data is identified.
            return new[] { "Manufacturer" };
        }

        #endregion
    }
}
