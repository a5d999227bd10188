/*
 * Groups optional zoom and eyepiece settings for an image, each a child MetadataStore held in a
 * field and created on first access. Loading creates a child only when its element is present.
 * Saving passes the fields, so absent children are not created. Clearing drops both children, and
 * cloning copies only the ones that exist.
 */
namespace Zenlelio.Micro.Metadata
{
    public class ImageMicroscopeSettingsMetadata : MetadataStore
    {
        private MicroscopeZoomSettingsMetadata zoomSettings = null;
        private MicroscopeEyepieceSettingsMetadata eyepieceSettings = null;

        /// <summary>
        /// Checks the field, so it becomes true as soon as ZoomSettings is read, even if no value
        /// is then set on the new object.
        /// </summary>
        public bool HasZoomSettings
        {
            get { return zoomSettings != null; }
        }

        public MicroscopeZoomSettingsMetadata ZoomSettings
        {
            get
            {
                if (zoomSettings == null)
                {
                    this.zoomSettings = new MicroscopeZoomSettingsMetadata();
                }

                return zoomSettings;
            }
        }

        public bool HasEyepieceSettings
        {
            get { return eyepieceSettings != null; }
        }

        public MicroscopeEyepieceSettingsMetadata EyepieceSettings
        {
            get
            {
                if (eyepieceSettings == null)
                {
                    this.eyepieceSettings = new MicroscopeEyepieceSettingsMetadata();
                }

                return eyepieceSettings;
            }
        }

        public ImageMicroscopeSettingsMetadata Clone()
        {
            ImageMicroscopeSettingsMetadata clone = new ImageMicroscopeSettingsMetadata();

            this.AddClonedItems(clone);

            return clone;
        }

        protected override void ClearCore()
        {
            // The base store is cleared first and then both children are dropped, so
            // HasZoomSettings and HasEyepieceSettings read false afterwards.
            base.ClearCore();

            this.zoomSettings = null;
            this.eyepieceSettings = null;
        }

        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);

            ImageMicroscopeSettingsMetadata clone = store as ImageMicroscopeSettingsMetadata;

            if (clone != null)
            {
                // Unlike the collection-based classes, a child that is present but empty is still
                // cloned, because only a null check guards it.
                if (this.zoomSettings != null)
                {
                    clone.zoomSettings = this.zoomSettings.Clone();
                }

                if (this.eyepieceSettings != null)
                {
                    clone.eyepieceSettings = this.eyepieceSettings.Clone();
                }
            }
        }

        protected override bool LoadSingleElement(IXStorage st1)
        {
            if (base.LoadSingleElement(st1))
            {
                return true;
            }

            bool loaded = true;
            switch (st1.Name)
            {
                case ("ZoomSettings"):
                    // The property is used rather than the field, so the child exists before its
                    // element data is loaded into it.
                    st1.LoadElementData(ZoomSettings);
                    break;
                case ("EyepieceSettings"):
                    st1.LoadElementData(EyepieceSettings);
                    break;
                default:
                    loaded = false;
                    break;
            }
            return loaded;
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            // Passing the fields rather than the properties keeps saving from creating empty child
            // settings.
            st.SaveElementDataOrRemoveElement("ZoomSettings", this.zoomSettings);
            st.SaveElementDataOrRemoveElement("EyepieceSettings", this.eyepieceSettings);
        }

        protected override string[] GetSchemaPath()
        {
            return new string[] { "ImageMicroscopeSettings" };
        }
    }
}
