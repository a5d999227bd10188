/*
 * Holds OME-TIFF export choices (BigTIFF format, compression and file prefix) on top of the shared
 * pan-and-zoom settings. LoadFromXml and SaveToXml delegate to the Core overrides, which handle
 * the base part first and then the three own elements. Defaults select distinct channels, raw
 * processing, BigTIFF on and compression off.
 */
namespace Zenlelio.Micro.Processing
{
    using Utilities;
    using Zenlelio.Micro.Interfaces;

    public class OmeTiffExportSettings : ExportPanZoomBaseSettings, IXPersistable
    {
        private bool useBigTiffFormat;
        private bool useCompression;
        private string prefix;


        public OmeTiffExportSettings()
        {
            SetDefaultCore();
        }

        /// <summary>
        /// Copy constructor used by CloneCore; DeepCopyFrom copies the base part before the own
        /// fields.
        /// </summary>
        public OmeTiffExportSettings(OmeTiffExportSettings other)
        {
            DeepCopyFrom(other);
        }

        public bool UseBIGTiffFormat
        {
            get { return useBigTiffFormat; }
            set { useBigTiffFormat = value; }
        }

        public bool UseCompression
        {
            get { return useCompression; }
            set { useCompression = value; }
        }

        public string Prefix
        {
            get { return prefix; }
            set
            {
                prefix = value;
            }
        }

        public void DeepCopyFrom(OmeTiffExportSettings other)
        {
            base.DeepCopyFrom(other);

            UseBIGTiffFormat = other.UseBIGTiffFormat;
            UseCompression = other.UseCompression;
            this.prefix = other.prefix;
        }

        public override sealed void SetDefault()
        {
            this.SetDefaultCore();
        }

        /// <summary>
        /// Sets members of this instance to default values.
        /// </summary>
        protected void SetDefaultCore()
        {
            // Base defaults run first, so the multichannel and processing modes set below replace
            // the base ones.
            base.SetDefaultCore();

            // set up this instance's own defaults
            MultiChannelMode = MultichannelMode.DistinctChannels;
            this.useBigTiffFormat = true;
            this.useCompression = false;
            this.ProcessingMode = ProcessingModeFlags.Raw;
            this.prefix = string.Empty;
        }

        protected override object CloneCore()
        {
            return new OmeTiffExportSettings(this);
        }

        /// <summary>
        /// Element names for the own values; changing them stops previously saved values from being
        /// read.
        /// </summary>
        private static class IXPersistableNames
        {
            public const string UseBigTiffFormat = "UseBIGTiffFormat";
         
            public const string Prefix = "Prefix";
            public const string UseCompression = "UseCompression";
        }

        public void LoadFromXml(IXStorage st)
        {
            LoadFromXmlCore(st);
        }

        public void SaveToXml(IXStorage st)
        {
            SaveToXmlCore(st);
        }

        /// <summary>
        /// Base elements are read before the own ones, and each own read passes the current value
        /// as its fallback.
        /// </summary>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);

            UseBIGTiffFormat = st.GetElementValue(IXPersistableNames.UseBigTiffFormat, this.UseBIGTiffFormat);
            UseCompression = st.GetElementValue(IXPersistableNames.UseCompression, this.UseCompression);
            Prefix = st.GetElementValue(IXPersistableNames.Prefix, this.Prefix);
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            st.AddElementValue(IXPersistableNames.UseBigTiffFormat, PropertyConverter.GetInvariantStringFromBoolean(UseBIGTiffFormat));
            st.AddElementValue(IXPersistableNames.UseCompression, PropertyConverter.GetInvariantStringFromBoolean(UseCompression));
            st.AddElementValue(IXPersistableNames.Prefix, Prefix);
        }
    }
}
