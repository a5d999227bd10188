using System;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Structured access to the acquisition settings of one channel of an image, as the PSF
    /// (point spread function) of the channel needs them.
    /// </summary>
    public class PSFAcquisitionMetadataChannelAccessor
    {
        private readonly DimensionChannelMetadata channel;

        public PSFAcquisitionMetadataChannelAccessor(DimensionChannelMetadata channel)
        {
            this.channel = channel ?? throw new ArgumentNullException(nameof(channel));
        }

        public bool HasNACondenser
        {
            get { return !double.IsNaN(this.NACondenser); }
        }

        public double NACondenser
        {
            get { return this.channel.NACondenser; }
        }

        public bool HasPinholeSizeAiry
        {
            get { return !double.IsNaN(this.PinholeSizeAiry); }
        }

        public double PinholeSizeAiry
        {
            get { return this.channel.PinholeSizeAiry; }
        }

        public bool HasEffectiveLightsheetNA
        {
            get { return !double.IsNaN(this.GetEffectiveLightsheetNA()); }
        }

        /// <summary>
        /// Gets the numerical aperture of the light sheet, or NaN.
        /// </summary>
        public double GetEffectiveLightsheetNA()
        {
            if (this.channel.HasSpimIlluminationSettings && this.channel.SpimIlluminationSettings.HasNALightSheet)
            {
                return this.channel.SpimIlluminationSettings.NALightSheet;
            }

            return double.NaN;
        }

        public bool HasIllumination
        {
            get { return this.Illumination != Micro.Processing.Illumination.NotSet; }
        }

        /// <summary>
        /// Gets the illumination from the illumination type of the channel: transmitted or
        /// reflected light; other illumination (fluorescence…) gives Other; none given gives NotSet.
        /// </summary>
        public Illumination Illumination
        {
            get
            {
                string type = this.channel.HasIlluminationType ? this.channel.IlluminationType : null;
                if (string.IsNullOrEmpty(type))
                {
                    return Micro.Processing.Illumination.NotSet;
                }

                if (type.IndexOf("Transmitted", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return Micro.Processing.Illumination.Transmitted;
                }

                if (type.IndexOf("Reflected", StringComparison.OrdinalIgnoreCase) >= 0 || type.IndexOf("Oblique", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return Micro.Processing.Illumination.Reflected;
                }

                return Micro.Processing.Illumination.Other;
            }
        }

        /// <summary>
        /// Gets the emission wavelength, else the peak or mean of the detection wavelength, or NaN.
        /// </summary>
        public double GetDetectionWavelengthAllowBestGuess()
        {
            double value = this.channel.EmissionWavelength;
            return double.IsNaN(value) ? this.channel.DetectionWavelength.SinglePeakOrMeanRangeValue : value;
        }

        /// <summary>
        /// Gets the excitation wavelength, else the peak or mean of the illumination wavelength, or NaN.
        /// </summary>
        public double GetIlluminationWavelengthAllowBestGuess()
        {
            double value = this.channel.ExcitationWavelength;
            return double.IsNaN(value) ? this.channel.IlluminationWavelength.SinglePeakOrMeanRangeValue : value;
        }

        /// <summary>
        /// Gets the kind of microscope from the acquisition mode of the channel, or null when the
        /// channel names none.
        /// </summary>
        public Instrument? GetInstrumentAllowBestGuess()
        {
            string mode = this.channel.HasAcquisitionMode ? this.channel.AcquisitionMode : null;
            if (string.IsNullOrEmpty(mode))
            {
                return this.channel.HasSpimIlluminationSettings || this.channel.HasSpimDetectionSettings ? Instrument.SPIMMicroscope : null;
            }

            if (Contains(mode, "SPIM") || Contains(mode, "LightSheet"))
            {
                return Instrument.SPIMMicroscope;
            }

            if (Contains(mode, "LineScanning") || Contains(mode, "Slit"))
            {
                return Instrument.ConfocalLineScanning;
            }

            if (Contains(mode, "Confocal") || Contains(mode, "SpinningDisk"))
            {
                return Instrument.Confocal;
            }

            if (Contains(mode, "SpotScanning") || Contains(mode, "MultiPhoton"))
            {
                return Instrument.SpotScanning;
            }

            if (Contains(mode, "WideField"))
            {
                return Instrument.WideField;
            }

            return Instrument.Other;
        }

        private static bool Contains(string text, string part)
        {
            return text.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
