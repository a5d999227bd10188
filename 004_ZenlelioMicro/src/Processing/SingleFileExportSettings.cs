/*
 * Holds the options for exporting an image as single files. These cover the encoder and its
 * options, pan and tiling choices with their retile settings, zoom, file naming and folder, zip
 * packaging, XML side files, and an optional size limit. It extends ExportBaseSettings, whose part
 * is copied, reset and persisted first in DeepCopyFrom, SetDefaultCore and the XML methods. Copies
 * are deep for the two reference-type options, so a clone can be edited without touching the
 * original. Loading rebuilds the writer options from the encoder GUID, so the GUID must be read
 * before them.
 */
using System;

using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
	/// Helper class for single file image export.
    /// </summary>
    public class SingleFileExportSettings : ExportBaseSettings, IXPersistable
    {
        /// <summary>
        /// Some XML element names differ from the property names (GenXMLFiles, ImageSizeLimit), and
        /// saved files depend on them as written.
        /// </summary>
        static class IXPersistableNames
        {
            public const string ImageEncoderClsid = "ImageEncoderClsid";
            public const string ExportImageWriterOptions = "ExportImageWriterOptions";
            public const string PanOption = "PanOption";
            public const string TileMode = "TileMode";
            public const string RetileSettings = "RetileSettings";
            public const string Zoom = "Zoom";
            public const string GenerateXMLFiles = "GenXMLFiles";
            public const string Prefix = "Prefix";
            public const string CreateSubFolder = "CreateSubFolder";
            public const string CreateZipArchive = "CreateZipArchive";
            public const string UpperImageWidthOrHeightLimit = "ImageSizeLimit";
        }

        System.Guid imgEncoderClsid;
        /// <summary>
        /// Holds encoder-specific options; it is null when the encoder has none or no writer exists
        /// for it.
        /// </summary>
        ExportImageWriterOptions imgWriterOptions;

        // properties...
        PanOption panOption;

        TileMode tilingMode;

        RetileSettings retileSettings;

        double zoom;

        bool generateXMLFiles;

        string prefix;

        bool createSubFolder;

        bool createZipArchive;

        // negative values are invalid
        int limitWidthOrHeight;

        public SingleFileExportSettings()
        {
            SetDefaultCore();
        }

        /// <summary>
        /// This copy constructor is used by CloneCore. It does not reset defaults first, so every
        /// field is taken from other.
        /// </summary>
        public SingleFileExportSettings(SingleFileExportSettings other)
        {
            DeepCopyFrom(other);
        }

        public ExportImageWriterOptions ImageWriterOptions
        {
            get
            {
                return imgWriterOptions;
            }
            set
            {
                imgWriterOptions = value;
            }
        }

        public System.Guid ImageEncoderClsid
        {
            get
            {
                return imgEncoderClsid;
            }
            set
            {
                imgEncoderClsid = value;
            }
        }

        public string Prefix
        {
            get
            {
                return prefix;
            }
            set
            {
                prefix = value;
            }
        }

        public TileMode TilingMode
        {
            get
            {
                return tilingMode;
            }
            set
            {
                tilingMode = value;
            }
        }

        public RetileSettings RetilingSettings
        {
            get
            {
                return retileSettings;
            }
            set
            {
                retileSettings = value;
            }
        }

        /// <summary>
        /// Stored as an int where -1 means no limit. Reading returns null for any stored value of 1
        /// or less, so 0, 1 and negative values all mean no limit, while 2048 reads back as 2048.
        /// Setting null stores -1.
        /// </summary>
        public int? LimitWidthOrHeight
        {
            get
            {
                if (limitWidthOrHeight > 1)
                {
                    return limitWidthOrHeight;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                limitWidthOrHeight = value.HasValue ? value.Value : -1;
            }
        }

        public PanOption Pan_Option
        {
            get
            {
                return panOption;
            }
            set
            {
                panOption = value;
            }
        }

        public double Zoom
        {
            get
            {
                return zoom;
            }
            set
            {
                // Clamped to the range 0 to 1, so 1.5 is stored as 1.0 and -0.2 as 0. Values
                // loaded from XML pass through the same clamp.
                if (value < 0.0)
                {
                    zoom = 0;
                }
                else if (value > 1.0)
                {
                    zoom = 1.0;
                }
                else
                {
                    zoom = value;
                }
            }
        }

        public bool GenerateXMLFiles
        {
            get
            {
                return generateXMLFiles;
            }
            set
            {
                generateXMLFiles = value;
            }
        }

        public bool CreateZipArchive
        {
            get
            {
                return createZipArchive;
            }
            set
            {
                createZipArchive = value;
            }
        }

        public bool CreateSubFolder
        {
            get
            {
                return createSubFolder;
            }
            set
            {
                createSubFolder = value;
            }
        }

        public void DeepCopyFrom(SingleFileExportSettings other)
        {
            // The base part is copied first. The writer options and retile settings are then
            // cloned rather than shared, and a null in other stays null.
            base.DeepCopyFrom(other);

            imgEncoderClsid = other.imgEncoderClsid;
            imgWriterOptions = other.imgWriterOptions != null ? (ExportImageWriterOptions)other.imgWriterOptions.Clone() : null;
            panOption = other.panOption;
            tilingMode = other.tilingMode;
            retileSettings = other.retileSettings != null ? (RetileSettings)other.retileSettings.Clone() : null;
            zoom = other.zoom;
            generateXMLFiles = other.generateXMLFiles;
            prefix = other.prefix;
            createSubFolder = other.createSubFolder;
            createZipArchive = other.createZipArchive;
            limitWidthOrHeight = other.limitWidthOrHeight;
        }

        public override void SetDefault()
        {
            SetDefaultCore();
        }

        /// <summary>
        /// Called from the default constructor and from SetDefault; it resets the base settings
        /// before its own fields.
        /// </summary>
        protected void SetDefaultCore()
        {
            base.SetDefaultCore();

            this.retileSettings = new RetileSettings();
            // The defaults are: no encoder chosen (empty GUID), no writer options, pan over all,
            // retiling with a single tile, zoom of 1, output into a subfolder, no zip, no XML
            // files, an empty prefix and no size limit.
            this.imgEncoderClsid = System.Guid.Empty;
            this.imgWriterOptions = null;
            this.panOption = PanOption.All;
            this.tilingMode = TileMode.Retile;
            this.retileSettings = new RetileSettings();
            this.zoom = 1.0;
            this.generateXMLFiles = false;
            this.prefix = string.Empty;
            this.createSubFolder = true;
            this.createZipArchive = false;
            this.limitWidthOrHeight = -1;
        }

        /// <summary>
        /// Cloning goes through the copy constructor, so it is as deep as DeepCopyFrom.
        /// </summary>
        protected override object CloneCore()
        {
            SingleFileExportSettings others = new SingleFileExportSettings(this);

            return others;
        }

        #region IXPersistable
        public void LoadFromXml(IXStorage st)
        {
            BaseSettingsLoadFromXml(st);

            // Clsid of the image encoder
            ImageEncoderClsid = st.GetConvertedElementValue(IXPersistableNames.ImageEncoderClsid, this.ImageEncoderClsid);

            // Image writer options
            ExportImageWriterOptions imageWriterOptions = null;
            // The options object comes from the writer that the factory creates for the loaded
            // encoder GUID. When no writer exists for it, or the writer has no options,
            // ImageWriterOptions ends up null even if the XML holds an options element.
            IExportImageWriter imagesExportWriter =
                    ExportImageWriterFactory.Instance.CreateImageWriter(ImageEncoderClsid);
            if (imagesExportWriter != null)
            {
                imageWriterOptions = imagesExportWriter.GetOptions();
                if (imageWriterOptions != null)
                {
                    IXStorage optionsContainer = st.GetElement(IXPersistableNames.ExportImageWriterOptions);
                    // Without a saved options element, the writer's own options are kept
                    // unchanged.
                    if (optionsContainer != null)
                    {
                        imageWriterOptions.LoadFromXml(optionsContainer);
                    }
                }
            }
            ImageWriterOptions = imageWriterOptions;

            Pan_Option = st.GetConvertedElementValue(IXPersistableNames.PanOption, this.Pan_Option);
            TilingMode = st.GetConvertedElementValue<TileMode>(IXPersistableNames.TileMode, this.TilingMode);

            // Retile values are loaded into the existing RetilingSettings instance instead of
            // replacing it, and a missing element leaves it untouched.
            IXStorage xStorage = st.GetElement(IXPersistableNames.RetileSettings);
            if (xStorage != null)
            {
                RetilingSettings.LoadFromXml(xStorage);
            }

            // Each value defaults to the current one and goes through its setter, so Zoom is
            // clamped on load.
            Zoom = st.GetElementValue(IXPersistableNames.Zoom, Zoom);
            GenerateXMLFiles = st.GetElementValue(IXPersistableNames.GenerateXMLFiles, GenerateXMLFiles);
            CreateSubFolder = st.GetElementValue(IXPersistableNames.CreateSubFolder, CreateSubFolder);
            CreateZipArchive = st.GetElementValue(IXPersistableNames.CreateZipArchive, CreateZipArchive);
            Prefix = st.GetElementValue(IXPersistableNames.Prefix, Prefix);
            // Unlike the other values, this one defaults to -1 rather than the current value, so a
            // missing element clears any limit.
            LimitWidthOrHeight = st.GetElementValue(IXPersistableNames.UpperImageWidthOrHeightLimit, -1);
        }

        public void SaveToXml(IXStorage st)
        {
            BaseSettingsSaveToXml(st);

            st.AddElementValue(IXPersistableNames.ImageEncoderClsid, PropertyConverter.GetInvariantStringFromGuid(ImageEncoderClsid));

            // The options element is written only when options exist. This matches the load side,
            // which then keeps the writer's defaults.
            if (ImageWriterOptions != null)
            {
                IXStorage optionsContainer = st.AddElement(IXPersistableNames.ExportImageWriterOptions);
                ImageWriterOptions.SaveToXml(optionsContainer);
            }

            st.AddElementValue(IXPersistableNames.PanOption, PropertyConverter.GetInvariantStringFromEnum<PanOption>(Pan_Option));
            st.AddElementValue(IXPersistableNames.TileMode, PropertyConverter.GetInvariantStringFromEnum<TileMode>(TilingMode));

            // Always written as a nested element holding the six retile values.
            IXStorage xStorage = st.AddElement(IXPersistableNames.RetileSettings);
            RetilingSettings.SaveToXml(xStorage);

            st.AddElementValue(IXPersistableNames.Zoom, PropertyConverter.GetInvariantStringFromDouble(Zoom));
            st.AddElementValue(IXPersistableNames.GenerateXMLFiles, PropertyConverter.GetInvariantStringFromBoolean(GenerateXMLFiles));
            st.AddElementValue(IXPersistableNames.CreateSubFolder, PropertyConverter.GetInvariantStringFromBoolean(CreateSubFolder));
            st.AddElementValue(IXPersistableNames.CreateZipArchive, PropertyConverter.GetInvariantStringFromBoolean(CreateZipArchive));
            st.AddElementValue(IXPersistableNames.Prefix, Prefix);
            // The limit is written only when set, and a missing element loads back as no limit
            // through the -1 default.
            if (this.LimitWidthOrHeight.HasValue)
            {
                st.AddElementValue(IXPersistableNames.UpperImageWidthOrHeightLimit, PropertyConverter.GetInvariantStringFromInt32(this.LimitWidthOrHeight.Value));
            }
        }
        #endregion IXPersistable
    }
}
