/*
 * Holds the TIFF writer's settings, namely BigTIFF container, tiling, compression kind, scene
 * merging and OME-TIFF generation, as change-notifying properties persisted to XML under fixed
 * element names. The writer reads UseBigTiffFormat when opening a file, MergeScenes when naming
 * it, and UseTiling and TiffCompressionOption while writing pixels. A lazily built, localized
 * label for each compression kind is exposed as a dictionary.
 */
namespace Zenlelio.Micro.Processing
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    using Zenlelio.Micro;
    using Zenlelio.Micro.Interfaces;
    using Zenlelio.Micro.Utilities;

    public class ExportImageWriterOptionsBigTiff : ExportImageWriterOptions
    {
        /// <summary>
        /// Defaults are BigTIFF, tiling and scene merging on, lossless compression and no OME-TIFF;
        /// loading keeps these for elements missing from storage.
        /// </summary>
        public ExportImageWriterOptionsBigTiff()
        {
            this.useBigTiffFormat = true;
            this.useTiling = true;
            this.mergeScenes = true;
            this.compression = CompressionKind.Lossfree;
            this.generateOmeTiff = false;
        }

        /// <summary>
        /// Lossy gets the implicit value 2; the writer applies it only to Bgr24 images, and other
        /// pixel types then get the Lossfree setting.
        /// </summary>
        public enum CompressionKind
        {
            None = 0,
            Lossfree = 1,
            Lossy
        }
		  
        /// <summary>
        /// Built on first access and cached per instance; keys are CompressionKind values and
        /// values are the localized labels, returned through the non-generic IDictionary. Clones
        /// made after the first access share the same dictionary.
        /// </summary>
        public virtual IDictionary TiffCompressionOptions
		{
			get
			{
                if (this.compressionKindList == null)
                {
                    this.compressionKindList = new Dictionary<ExportImageWriterOptionsBigTiff.CompressionKind, string>(3)
                        {
                            { ExportImageWriterOptionsBigTiff.CompressionKind.None, Localizer.Instance.GetString("Processing.SingleFileExport_TIFFComprNone", "none") },
                            { ExportImageWriterOptionsBigTiff.CompressionKind.Lossfree, Localizer.Instance.GetString("Processing.SingleFileExport_TIFFComprLossFree", "Loss free") },
                            { ExportImageWriterOptionsBigTiff.CompressionKind.Lossy, Localizer.Instance.GetString("Processing.SingleFileExport_TIFFComprLossye", "Lossy") },
                        };
                }

				return this.compressionKindList as IDictionary;
			}
		}

        private IDictionary<CompressionKind, string> compressionKindList;

        private bool useBigTiffFormat;
        public bool UseBigTiffFormat
        {
            get
            {
                return this.useBigTiffFormat;
            }

            set
            {
                if (this.useBigTiffFormat != value)
                {
                    this.useBigTiffFormat = value;
                    this.NotifyPropertyChanged("UseBigTiffFormat");
                }
            }
        }

        private bool mergeScenes;
        public bool MergeScenes
        {
            get
            {
                return this.mergeScenes;
            }

            set
            {
                if (this.mergeScenes != value)
                {
                    this.mergeScenes = value;
                    this.NotifyPropertyChanged("MergeScenes");
                }
            }
        }

        private CompressionKind compression;

        public CompressionKind TiffCompressionOption
        {
            get
            {
                return this.compression;
            }

            set
            {
                if (this.compression != value)
                {
                    this.compression = value;
                    // Listeners receive the property name; the persisted element name
                    // stays "Compression".
                    this.NotifyPropertyChanged("TiffCompressionOption");
                }
            }
        }

        private bool useTiling;

        public bool UseTiling
        {
			get
			{
				return this.useTiling;
			}

			set
			{
				if (this.useTiling != value)
				{
					this.useTiling = value;
					this.NotifyPropertyChanged("UseTiling");
				}
			}
		}

		 private bool generateOmeTiff;

		/// <summary>
		/// when writing a series of images, writes an OmeTiff image instead of
		/// a series of scan slides
		/// </summary>

		public bool GenerateOmeTiff
		{
			get
			{
				return this.generateOmeTiff;
			}

			set
			{
				if (this.generateOmeTiff != value)
				{
					this.generateOmeTiff = value;
					this.NotifyPropertyChanged("GenerateOmeTiff");
				}
			}
		}

        #region IXPersistable

        private static class XPersistableNames
        {
            public const string UseBigTiffFormat = "UseBigTiffFormat";
            public const string Compression = "Compression";
            public const string UseTiling = "UseTiling";
            public const string GenerateOmeTiff = "GenerateOmeTiff";
            public const string MergeScenes = "MergeScenes";
        }

        /// <summary>
        /// The compression element is converted back to the enum; values that differ from the
        /// current ones go through the setters and raise PropertyChanged.
        /// </summary>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            this.UseBigTiffFormat = st.GetElementValue(XPersistableNames.UseBigTiffFormat, this.UseBigTiffFormat);
            this.TiffCompressionOption = st.GetConvertedElementValue(XPersistableNames.Compression, this.TiffCompressionOption);
            this.UseTiling = st.GetElementValue(XPersistableNames.UseTiling, this.UseTiling);
            this.GenerateOmeTiff = st.GetElementValue(XPersistableNames.GenerateOmeTiff, this.GenerateOmeTiff);
            this.MergeScenes = st.GetElementValue(XPersistableNames.MergeScenes, this.MergeScenes);
        }

        /// <summary>
        /// Values are written as culture-invariant strings, so saved settings read back the same
        /// under every culture.
        /// </summary>
        protected override void SaveToXmlCore(IXStorage st)
        {
            st.AddElementValue(XPersistableNames.UseBigTiffFormat, PropertyConverter.GetInvariantStringFromBoolean(this.UseBigTiffFormat));
            st.AddElementValue(XPersistableNames.Compression, PropertyConverter.GetInvariantStringFromEnum(this.TiffCompressionOption));
            st.AddElementValue(XPersistableNames.UseTiling, PropertyConverter.GetInvariantStringFromBoolean(this.UseTiling));
            st.AddElementValue(XPersistableNames.GenerateOmeTiff, PropertyConverter.GetInvariantStringFromBoolean(this.GenerateOmeTiff));
		    st.AddElementValue(XPersistableNames.MergeScenes, PropertyConverter.GetInvariantStringFromBoolean(this.MergeScenes));
		}

		#endregion
    }
}
