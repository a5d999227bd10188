namespace Zenlelio.Micro.Metadata
{
    public class ChannelSpimDetectionSettingsMetadata :  MetadataStore
    {
            #region Properties
        public bool HasNADetection
        {
            // A stored NaN counts the same as a missing value.
            get { return HasValue("NADetection") && !double.IsNaN(NADetection); }
        }

        /// <summary>
        /// The numerical aperture of the objective used for detection.
        /// </summary>
        public double NADetection
        {
            get { return GetValue("NADetection", double.NaN); }
            set { SetValue("NADetection", value); }
        }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Creates a clone from the current instance and all child metadata objects.
        /// </summary>
        /// <returns></returns>
        public ChannelSpimDetectionSettingsMetadata Clone()
        {
            var clone = new ChannelSpimDetectionSettingsMetadata();
            AddClonedItems(clone);

            return clone;
        }
        #endregion Methods

        #region MetadataStore Members

        protected override string[] GetSchemaPath()
        {
            return new string[] { "ChannelSPIMDetectionSettings" };
        }
        #endregion MetadataStore Members
    }
}
