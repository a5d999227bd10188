/*
 * Reads SIM acquisition and processing values out of an image metadata store on demand. Channel
 * values (grating period, camera mode) come from the first dimension channel through a
 * SIMAcquisitionMetadataChannelAccessor, processing values come from the processing settings of
 * the appliance with id "SIM:1", and phase angles come from the H dimension. Every getter walks
 * the metadata again on each call, except PhaseAngles, which is computed once and kept. When a
 * node is missing, numeric getters return NaN and the others return an empty string or empty list,
 * which is exactly what each Has property tests for.
 */
using System.Collections.Generic;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// 	The purpose of this class is to provide structured access to a SIM acquisition for an image document.
    /// 	Initially here were serveral possibilities (e.g. expose nodes and fill logic into other controller classes, e.g. SIMController) to
    /// 	achieve this. We decided to collect the acquisition nodes in this class here, which makes sense as the acquisition settings have their place
    /// 	in the metadata structure.
    /// </summary>
    public class SIMAcquisitionMetadataAccessor
    {
        /// <summary>
        /// Store read by every getter; it is held by reference, so later edits to it show up in all
        /// values except the cached phase angles.
        /// </summary>
        private ImageMetadataStore metadata;
        /// <summary>
        /// Cache for PhaseAngles: null until the first read, then kept for the lifetime of this
        /// accessor even if the H dimension changes afterwards.
        /// </summary>
        private List<double> phaseAngles;

        public SIMAcquisitionMetadataAccessor(ImageMetadataStore metadata)
        {
            this.metadata = metadata;
        }

        public bool HasSIMData
        {
            // True if any one of the nine values is present; evaluating it reads PhaseAngles and
            // therefore fills the phase angle cache.
            get { return HasGratingPeriod || HasPhaseAngles || HasCameraMode || HasSABCEpsilon || HasSABCDecay
				|| HasNormalizeMode || HasFilterName || HasFilterHarmonics || HasFilterSize; }
        }

        public bool HasGratingPeriod
        {
            get { return !double.IsNaN(GratingPeriod); }
        }

        public double GratingPeriod
        {
            get
            {
                // Only the first channel is consulted, and the channel accessor also requires its
                // acquisition mode to be "StructuredIllumination" and a stored GratingPeriod
                // value, otherwise NaN comes back.
                DimensionChannelMetadata channelInfo = GetChannelMetadataOfFirstChannel();
                if (channelInfo != null && channelInfo.HasSIMSettings)
                {
                    SIMAcquisitionMetadataChannelAccessor accessor = new SIMAcquisitionMetadataChannelAccessor(channelInfo);
                    return accessor.GratingPeriod;
                }

                return double.NaN;
            }
        }
        public bool HasPhaseAngles
        {
            // Counts the cached list, so an image without a valid H dimension gives an empty list
            // and false.
            get { return PhaseAngles.Count > 0; }
        }
            
        public List<double> PhaseAngles
        {
            get
            {
                if (phaseAngles == null)
                    phaseAngles = GetPhaseAngles();

                return phaseAngles;
            }
        }

        public string PhaseAnglesString
        {
            get
            {
                // Joins the angles with single spaces, e.g. 0, 120 and 240 become "0 120 240"; no
                // angles give an empty string.
                return DoubleListToString(PhaseAngles);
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
                DimensionChannelMetadata channelInfo = GetChannelMetadataOfFirstChannel();
                // HasSIMSettings is tested here while the channel accessor tests the SIM
                // acquisition mode and the detector settings, so all of them must hold for a
                // non-empty camera mode.
                if (channelInfo != null && channelInfo.HasSIMSettings)
                {
                    SIMAcquisitionMetadataChannelAccessor accessor = new SIMAcquisitionMetadataChannelAccessor(channelInfo);
                    return accessor.CameraMode;
                }

                return string.Empty;
            }
        }

        public bool HasSABCEpsilon
        {
            get { return !double.IsNaN(SABCEpsilon); }
        }

        public double SABCEpsilon
        {
			get
			{
				// Null when no SIM processing settings are reachable, in which case NaN is
				// returned; the same lookup is repeated by each of the processing getters below.
				SIMProcessingSettingsMetadata settings = GetAppliancesSIMParameters();
				if (settings != null)
					return settings.SABCEpsilon;

				return double.NaN;
			}
        }

		public bool HasSABCDecay
		{
			get { return !double.IsNaN(SABCDecay); }
		}

		public double SABCDecay
		{
			get
			{
				SIMProcessingSettingsMetadata settings = GetAppliancesSIMParameters();
				if (settings != null)
					return settings.SABCDecay;

				return double.NaN;
			}
		}

		public bool HasNormalizeMode
		{
			get { return !string.IsNullOrEmpty(NormalizeMode); }
		}

		public string NormalizeMode
		{
			get
			{
				SIMProcessingSettingsMetadata settings = GetAppliancesSIMParameters();
				if (settings != null)
					return settings.NormalizeMode;

				return string.Empty;
			}
		}

		public bool HasFilterName
		{
			get { return !string.IsNullOrEmpty(FilterName); }
		}

		public string FilterName
		{
			get
			{
				SIMProcessingSettingsMetadata settings = GetAppliancesSIMParameters();
				if (settings != null)
					return settings.FilterName;

				return string.Empty;
			}
		}

		public bool HasFilterHarmonics
		{
			get { return !string.IsNullOrEmpty(FilterHarmonics); }
		}

		public string FilterHarmonics
		{
			get
			{
				SIMProcessingSettingsMetadata settings = GetAppliancesSIMParameters();
				if (settings != null)
					return settings.FilterHarmonics;

				return string.Empty;
			}
		}

		public bool HasFilterSize
		{
			get { return !double.IsNaN(FilterSize); }
		}

		public double FilterSize
		{
			get
			{
				SIMProcessingSettingsMetadata settings = GetAppliancesSIMParameters();
				if (settings != null)
					return settings.FilterSize;

				return double.NaN;
			}
		}

		 #region Private methods

        /// <summary>
        /// Appends each value with a space before every element except the first. Each value uses
        /// double.ToString(), so the decimal separator follows the current culture.
        /// </summary>
        private static string DoubleListToString(List<double> dblList)
        {
            string result = string.Empty;
            for (int i = 0; i < dblList.Count; i++)
            {
                if (i > 0) result += " ";
                result += dblList[i].ToString();
            }

            return result;
        }

        private List<double> GetPhaseAngles()
        {
            // Stays empty unless the image has dimensions with an H dimension whose data is valid.
            List<double> result = new List<double>();
            if (metadata.Information.HasImage
                && metadata.Information.Image.HasDimensions
                && metadata.Information.Image.Dimensions.HasH)
            {
                DimensionsHMetadata dimH = metadata.Information.Image.Dimensions.H;
                if (dimH.HasValidData)
                {
                    // The count defaults to the image's H size but is replaced by the position
                    // list's count when a list exists; e.g. SizeH 5 with a 3-value list yields
                    // three angles, GetPhase(0) to GetPhase(2).
                    int numberOfValues = metadata.Information.Image.SizeH;

                    if (dimH.Positions.HasList)
                        numberOfValues = dimH.Positions.List.NumberOfValues;

                    for (int i = 0; i < numberOfValues; i++)
                        result.Add(dimH.GetPhase(i));
                }
            }

            return result;
        }

        private DimensionChannelMetadata GetChannelMetadataOfFirstChannel()
        {
            // Each Has check guards the next access down the chain; Channels[0] is then taken, so
            // the first channel's settings stand for the whole image.
            if (metadata.Information.HasImage
                && metadata.Information.Image.HasDimensions
                && metadata.Information.Image.Dimensions.HasChannels)
            {
                return metadata.Information.Image.Dimensions.Channels[0];
            }

            return null;
        }

        private SIMProcessingSettingsMetadata GetAppliancesSIMParameters()
        {
            if (metadata.HasAppliances)
            {
                // Every missing level, from appliances down to processing settings, ends in null,
                // which the callers turn into NaN or an empty string.
                Appliance appliance = metadata.Appliances.Find("SIM:1");
                if (appliance != null && appliance.HasData && appliance.Data.HasSIMData && appliance.Data.SIMData.HasProcessingSettings)
                    return appliance.Data.SIMData.ProcessingSettings;
            }

            return null;
        }
       #endregion Private methods
    }
}
