/*
 * Holds six galvo scanner settings for SPIM illumination as doubles in the base value store, each
 * reading as NaN when not stored. The class has no fields of its own, so cloning, loading and
 * saving are left entirely to the MetadataStore base behaviour.
 */
using CyriTix;

namespace Zenlelio.Micro.Metadata
{
    public class ChannelSpimIlluminationGalvoScannerSettingsMetadata : MetadataStore
    {
        /// <summary>
        /// True only when a value is stored and is not NaN, so explicitly setting double.NaN reads
        /// as absent. After AmplitudeYScan = double.NaN, the getter returns NaN and this property
        /// returns false. The other Has properties below follow the same rule.
        /// </summary>
        public bool HasAmplitudeYScan
        {
            get { return HasValue("AmplitudeYScan") && !double.IsNaN(AmplitudeYScan); }
        }

        public double AmplitudeYScan
        {
            // Callers that need to tell a stored value from the default should test
            // HasAmplitudeYScan rather than compare with NaN, because NaN never equals itself.
            get { return GetValue("AmplitudeYScan", double.NaN); }
            set { SetValue("AmplitudeYScan", value); }
        }

        public bool HasFrequency
        {
            get { return HasValue("Frequency") && !double.IsNaN(Frequency); }
        }

        public double Frequency
        {
            get { return GetValue("Frequency", double.NaN); }
            set { SetValue("Frequency", value); }
        }

        public bool HasOffset1Left
        {
            get { return HasValue("Offset1Left") && !double.IsNaN(Offset1Left); }
        }

        public double Offset1Left
        {
            get { return GetValue("Offset1Left", double.NaN); }
            set { SetValue("Offset1Left", value); }
        }

        public bool HasOffset1Right
        {
            get { return HasValue("Offset1Right") && !double.IsNaN(Offset1Right); }
        }

        public double Offset1Right
        {
            get { return GetValue("Offset1Right", double.NaN); }
            set { SetValue("Offset1Right", value); }
        }

        public bool HasOffset2Left
        {
            get { return HasValue("Offset2Left") && !double.IsNaN(Offset2Left); }
        }

        public double Offset2Left
        {
            get { return GetValue("Offset2Left", double.NaN); }
            set { SetValue("Offset2Left", value); }
        }

        public bool HasOffset2Right
        {
            get { return HasValue("Offset2Right") && !double.IsNaN(Offset2Right); }
        }

        public double Offset2Right
        {
            get { return GetValue("Offset2Right", double.NaN); }
            set { SetValue("Offset2Right", value); }
        }

        public ChannelSpimIlluminationGalvoScannerSettingsMetadata Clone()
        {
            ChannelSpimIlluminationGalvoScannerSettingsMetadata clone = new ChannelSpimIlluminationGalvoScannerSettingsMetadata();
            this.AddClonedItems(clone);
            return clone;
        }

        protected override string[] GetSchemaPath()
        {
            return new string[] { "SPIMIlluminationGalvoScannerSettings" };
        }
    }
}
