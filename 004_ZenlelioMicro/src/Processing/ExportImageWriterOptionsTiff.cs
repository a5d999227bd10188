/*
 * Holds the TIFF export settings: a compression choice and the switch for pixel formats beyond
 * 24-bit colour and 8-bit grey. The compression choice is given at construction and exposed with
 * change notification. It is also offered through a lazily built dictionary that maps each choice
 * to a localized display name. Both settings are stored in XML, the enum as an invariant string.
 * The TIFF writer reads these options to pick its pixel formats and to set the encoder's
 * compression.
 */
namespace Zenlelio.Micro.Processing
{
    using System.Collections;
    using System.Collections.Generic;
    using Zenlelio.Micro;
    using Zenlelio.Micro.Utilities;

    /// <summary>Options for writing images to TIFF pictures with compression options.</summary>
    public class ExportImageWriterOptionsTiff : ExportImageWriterOptions
    {
        /// <summary>Compression options</summary>
        public enum CompressionOption
        {
            /// <summary>No compression</summary>
            None, 
            
            /// <summary>Lempel-Ziv-Welch compression</summary>
            Lzw, 
            
            /// <summary>ZIP compression</summary>
            Zip,
            
            /// <summary>JPEG compression.</summary>
            Jpeg
        }

        /// <summary>
        /// Holds None, the enum's first member, until the constructor assigns it through the
        /// property; passing None to the constructor therefore raises no change notification.
        /// </summary>
        private CompressionOption tiffCompressionOption;
        /// <summary>
        /// Defaults to false, so new TIFF options accept only the two basic pixel formats.
        /// </summary>
        private bool allowFormatsOtherThanRGB24orGray8;

        /// <summary>
        /// Built on the first read of TiffCompressionOptions and reused afterwards; null means not
        /// built yet.
        /// </summary>
        private IDictionary<CompressionOption, string> tiffCompressionOptsList;

        /// <summary>Initializes a new instance of the ExportImageWriterOptionsTiff class.</summary>
        /// <param name="compressionOpt">Compression option</param>
        /// <date>25-09-2012</date>
        public ExportImageWriterOptionsTiff(CompressionOption compressionOpt)
        {
            // Goes through the property rather than the field, so the change notification path is
            // the same as for later edits.
            TiffCompressionOption = compressionOpt;
        }

        /// <summary>Gets a value containing TIFF compression options.</summary>
        /// <date>27-09-2012</date>
        public IDictionary TiffCompressionOptions
        {
            get
            {
                // Lazy build: the localizer is queried once per instance, and an existing instance
                // keeps the names it got at that time.
                if (tiffCompressionOptsList == null)
                {
                    // Capacity 3 matches the three entries added here, each pairing a compression
                    // value with its localized name.
                    tiffCompressionOptsList = new Dictionary<CompressionOption, string>(3)
                    {
                        { CompressionOption.None, Localizer.Instance.GetString("Processing.SingleFileExport_TIFFComprNone", "none") },
                        { CompressionOption.Lzw, Localizer.Instance.GetString("Processing.SingleFileExport_TIFFComprLZW", "LZW") },
                        { CompressionOption.Zip, Localizer.Instance.GetString("Processing.SingleFileExport_TIFFComprZIP", "ZIP") },
                    };
                }

                // Exposed as the non-generic IDictionary; the cast always succeeds because the
                // generic Dictionary implements it.
                return tiffCompressionOptsList as IDictionary;
            }
        }

        /// <summary>Gets or sets TIFF compression option.</summary>
        /// <date>25-09-2012</date>
        public CompressionOption TiffCompressionOption
        {
            get
            {
                return tiffCompressionOption;
            }

            set
            {
                // Equal values are ignored, so no notification is raised when loading or
                // construction repeats the current choice.
                if (tiffCompressionOption != value)
                {
                    tiffCompressionOption = value;
                    NotifyPropertyChanged("TiffCompressionOption");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether AllowFormatsOtherThanRGB24orGray8 is used.
        /// </summary>
        /// <date>27-09-2012</date>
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
            // Each read passes the current value as the default, so missing elements keep the
            // constructor's or caller's setting.
            AllowFormatsOtherThanRGB24orGray8 = st.GetElementValue(IXPersistableNames.AllowFormatsOtherThanRGB24orGray8, AllowFormatsOtherThanRGB24orGray8);
            // The enum is read back through a converting getter, the counterpart of the invariant
            // enum string written by SaveToXmlCore.
            TiffCompressionOption = st.GetConvertedElementValue<CompressionOption>(IXPersistableNames.TiffCompressionOption, this.TiffCompressionOption);
        }

        /// <summary>Write options to XML.</summary>
        /// <param name="st">XML storage.</param>
        /// <date>27-09-2012</date>
        /// <remarks>Worker method for SaveToXmlCore. This method is called from class IXStorageExtensions and must be public!</remarks>
        protected override void SaveToXmlCore(IXStorage st)
        {
            st.AddElementValue(IXPersistableNames.AllowFormatsOtherThanRGB24orGray8, PropertyConverter.GetInvariantStringFromBoolean(AllowFormatsOtherThanRGB24orGray8));
            // The enum goes through the invariant enum converter; LoadFromXmlCore reverses it with
            // GetConvertedElementValue<CompressionOption>.
            st.AddElementValue(IXPersistableNames.TiffCompressionOption, PropertyConverter.GetInvariantStringFromEnum(TiffCompressionOption));
        }

        /// <summary>XML persistable names.</summary>
        private static class IXPersistableNames
        {
            /// <summary>
            /// Both names must stay identical for load and save, or saved values are no longer
            /// found.
            /// </summary>
            public const string AllowFormatsOtherThanRGB24orGray8 = "AllowFormatsOtherThanRGB24orGray8";
            public const string TiffCompressionOption = "TiffCompressionOption";
        }
    }
}
