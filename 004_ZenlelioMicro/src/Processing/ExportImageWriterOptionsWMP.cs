/*
 * Adds the wider-pixel-format switch to the quality options that WMP export inherits, and passes
 * the quality arguments to the base constructor. XML loading and saving call the base class first,
 * so the inherited quality setting and this flag sit side by side in one storage. The WMP writer
 * reads the flag for its pixel format list and the quality value for the encoder.
 */
namespace Zenlelio.Micro.Processing
{
    using Zenlelio.Micro;
    using Zenlelio.Micro.Utilities;

    /// <summary>Options for writing images to WMP pictures with quality property options.</summary>
    public class ExportImageWriterOptionsWMP : ExportImageWriterOptionsQuality
    {
        /// <summary>
        /// False unless set or loaded, limiting WMP export to the two basic pixel formats.
        /// </summary>
        private bool allowFormatsOtherThanRGB24orGray8;
        
        /// <summary>
        /// Initializes a new instance of the ExportImageWriterOptionsWMP class.
        /// </summary>
        public ExportImageWriterOptionsWMP()
            : base(0, 100, 90)
        {
            // The base constructor receives 0, 100 and 90. The WMP writer later divides Quality by
            // 100 and clamps it to 0.0 to 1.0, so a Quality of 90 reaches the encoder as 0.9.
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
            // The base class is loaded first, so the inherited quality value is restored before
            // this class's own flag, both from the same storage.
            base.LoadFromXmlCore(st);

            // The current flag serves as the default when the element is missing.
            AllowFormatsOtherThanRGB24orGray8 = st.GetElementValue(IXPersistableNames.AllowFormatsOtherThanRGB24orGray8, AllowFormatsOtherThanRGB24orGray8);
        }

        /// <summary>Write options to XML.</summary>
        /// <param name="st">XML storage.</param>
        /// <remarks>Worker method for SaveToXmlCore. This method is called from class IXStorageExtensions and must be public!</remarks>
        protected override void SaveToXmlCore(IXStorage st)
        {
            // Same order as LoadFromXmlCore: the base class's elements are written before this
            // flag.
            base.SaveToXmlCore(st);

            st.AddElementValue(IXPersistableNames.AllowFormatsOtherThanRGB24orGray8, PropertyConverter.GetInvariantStringFromBoolean(AllowFormatsOtherThanRGB24orGray8));
        }

        /// <summary>XML persistable names.</summary>
        private static class IXPersistableNames
        {
            /// <summary>
            /// Must stay equal to the name used by LoadFromXmlCore.
            /// </summary>
            public const string AllowFormatsOtherThanRGB24orGray8 = "AllowFormatsOtherThanRGB24orGray8";
        }
    }
}
