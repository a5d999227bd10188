/*
 * Holds the PNG export switch that lets pixel formats beyond 24-bit colour and 8-bit grey through,
 * and stores it in XML storage. The PNG writer reads this flag while it builds its capabilities,
 * so the value has to be set or loaded before that happens. A change notification is raised only
 * when the value differs from the stored one.
 */
namespace Zenlelio.Micro.Processing
{
    using Zenlelio.Micro;
    using Zenlelio.Micro.Utilities;

    /// <summary>Options for writing images to PNG pictures.</summary>
    public class ExportImageWriterOptionsPng : ExportImageWriterOptions
    {
        private bool allowFormatsOtherThanRGB24orGray8;
        
        /// <summary>
        /// Initializes a new instance of the ExportImageWriterOptionsPng class.
        /// </summary>
        public ExportImageWriterOptionsPng()
        {
            // An explicit false keeps the narrow default: without the flag, the PNG writer offers
            // only its two basic pixel formats.
            allowFormatsOtherThanRGB24orGray8 = false;
        }

        /// <summary>
        /// Gets or sets a value indicating whether AllowFormatsOtherThanRGB24orGray8 is used.
        /// </summary>
        public bool AllowFormatsOtherThanRGB24orGray8
        {
            get 
            {
                return allowFormatsOtherThanRGB24orGray8; 
            }
            set 
            {
                // Equal values are skipped, so reloading a matching value from XML fires no
                // notification.
                if (allowFormatsOtherThanRGB24orGray8 != value)
                {
                    allowFormatsOtherThanRGB24orGray8 = value;
                    NotifyPropertyChanged("AllowFormatsOtherThanRGB24orGray8");
                }
            }
        }
        
        /// <summary>Set options from XML.</summary>
        /// <param name="st">XML storage.</param>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            // The current value is the default argument, so a storage without this element leaves
            // the flag as it was.
            AllowFormatsOtherThanRGB24orGray8 = st.GetElementValue(IXPersistableNames.AllowFormatsOtherThanRGB24orGray8, AllowFormatsOtherThanRGB24orGray8);
        }

        /// <summary>Write options to XML.</summary>
        /// <param name="st">XML storage.</param>
        /// <remarks>Worker method for SaveToXmlCore. This method is called from class IXStorageExtensions and must be public!</remarks>
        protected override void SaveToXmlCore(IXStorage st)
        {
            // Written through the invariant boolean converter, the counterpart of the boolean read
            // in LoadFromXmlCore.
            st.AddElementValue(IXPersistableNames.AllowFormatsOtherThanRGB24orGray8, PropertyConverter.GetInvariantStringFromBoolean(AllowFormatsOtherThanRGB24orGray8));
        }

        /// <summary>XML persistable names.</summary>
        private static class IXPersistableNames
        {
            /// <summary>
            /// Must match between load and save; renaming it orphans values saved under the old
            /// name.
            /// </summary>
            public const string AllowFormatsOtherThanRGB24orGray8 = "AllowFormatsOtherThanRGB24orGray8";
        }
    }
}
