/*
 * Holds a single BigTIFF switch for OME-TIFF export and stores it in XML storage as an invariant
 * boolean string under one element. The setter raises a change notification only when the value
 * really changes. Loading goes through that setter, so listeners also see values restored from
 * storage.
 */
namespace Zenlelio.Micro.Processing
{
    using Zenlelio.Micro;
    using Zenlelio.Micro.Utilities;

    /// <summary>Options for writing images to OME-TIFF pictures.</summary>
    public class ExportImageWriterOptionsOMETIFF : ExportImageWriterOptions
    {
        /// <summary>
        /// Starts false by field default, and the constructor leaves it untouched, so a fresh
        /// instance reports false until the value is set or loaded.
        /// </summary>
        private bool useBIGTiffFormat;

        /// <summary>Initializes a new instance of the ExportImageWriterOptionsOMETIFF class.</summary>
        public ExportImageWriterOptionsOMETIFF()
        {
        }

        /// <summary>
        /// Mode of BigTIFF File format.
        /// </summary>
        public bool UseBIGTiffFormat
        {
            get 
            { 
                return useBIGTiffFormat; 
            }
            set 
            {
                if (useBIGTiffFormat != value)
                {
                    useBIGTiffFormat = value;
                    NotifyPropertyChanged("UseBIGTiffFormat");
                }
            }
        }

        /// <summary>Set options from XML.</summary>
        /// <param name="st">XML storage.</param>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            // The current value is passed as the default argument, so loading keeps the existing
            // setting when the element is absent.
            UseBIGTiffFormat = st.GetElementValue(IXPersistableNames.UseBigTiffFormat, this.UseBIGTiffFormat);
        }

        /// <summary>Write options to XML.</summary>
        /// <param name="st">XML storage.</param>
        /// <remarks>Worker method for SaveToXmlCore. This method is called from class IXStorageExtensions and must be public!</remarks>
        protected override void SaveToXmlCore(IXStorage st)
        {
            st.AddElementValue(IXPersistableNames.UseBigTiffFormat, PropertyConverter.GetInvariantStringFromBoolean(UseBIGTiffFormat));
        }

        /// <summary>XML persistable names.</summary>
        private static class IXPersistableNames
        {
            /// <summary>
            /// Load and save must use this same element name; if it changes, XML saved earlier no
            /// longer maps to this property.
            /// </summary>
            public const string UseBigTiffFormat = "UseBIGTiffFormat";
        }
    }
}
