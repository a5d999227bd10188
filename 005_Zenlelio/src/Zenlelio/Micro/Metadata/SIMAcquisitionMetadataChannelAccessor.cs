namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// 	The purpose of this class is to provide structured access to a SIM acquisition for an dimension of an image document.
    ///  
    /// 	Initially here were serveral possibilities (e.g. expose nodes and fill logic into other controller classes, e.g. SIMController) to
    /// 	achieve this. We decided to collect the common settings of an acquisition channel in this class here (i.e. the acquisition XML) and also
    /// 	content from another node which not really fits here but makes at least an overview for this channel.
    /// 	
    /// </summary>
    public class SIMAcquisitionMetadataChannelAccessor
    {
        private DimensionChannelMetadata dimensionChannel;
        public SIMAcquisitionMetadataChannelAccessor(DimensionChannelMetadata dimensionChannel)
        {
            this.dimensionChannel = dimensionChannel;
        }
        public DimensionChannelMetadata DimensionChannel
        {
            get { return dimensionChannel; }
        }

        public bool HasGratingPeriod
        {
            get { return !double.IsNaN(GratingPeriod); }
        }

        public double GratingPeriod
        {
            get
            {
                // NaN also means "not a SIM channel", even if a grating period is stored.
                if (IsSIMAcquisition
                    && dimensionChannel.HasSIMSettings
                    && dimensionChannel.SIMSettings.HasValue("GratingPeriod"))
                {
                    return dimensionChannel.SIMSettings.GratingPeriod;
                }

                return double.NaN;
            }
        }

        public bool HasCameraMode
        {
            get { return !string.IsNullOrEmpty(CameraMode); }
        }

        public string CameraMode
        {
            get
            {
                if (IsSIMAcquisition
                    && dimensionChannel.HasDetectorSettings
                    && dimensionChannel.DetectorSettings.HasCameraProcessingMode)
                {
                    return dimensionChannel.DetectorSettings.CameraProcessingMode;
                }

                return string.Empty;
            }
        }

		public bool IsSIMAcquisition
        {
            // Needs an exact match on the string "StructuredIllumination".
            get { return dimensionChannel.HasAcquisitionMode && dimensionChannel.AcquisitionMode == "StructuredIllumination"; }
        }

        /// <summary>
        /// Returns true if the dimension channel has the valid SIM-AcquisitionMode XML tag in the metadata. If the tag is missing
        /// the returned value is depending from the presence of other SIM-Acquisition XML tags (e.g. the GratingPeriod tag)
        /// </summary>
        public bool IsSIMAcquisitionAllowBestGuess
        {
            get 
            {
                if (IsSIMAcquisition)
                    return true;

                // With no acquisition mode stored, the presence of SIM settings is taken as the
                // sign of a SIM channel. An explicit mode that is not SIM still gives false.
                if (!dimensionChannel.HasAcquisitionMode && dimensionChannel.HasSIMSettings)
                    return true;

                return false;
            }
        }
    }
}
