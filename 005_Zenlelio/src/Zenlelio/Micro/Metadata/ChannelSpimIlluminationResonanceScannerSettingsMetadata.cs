/*
 * Holds a single resonance scanner amplitude for SPIM illumination in the base value store, with
 * NaN as the absent value. HasAmplitude is false both when nothing is stored and when NaN was
 * stored, and all persistence and cloning come from the base class.
 */
using CyriTix;

namespace Zenlelio.Micro.Metadata
{
    public class ChannelSpimIlluminationResonanceScannerSettingsMetadata : MetadataStore
    {
        public bool HasAmplitude
        {
            get { return HasValue("Amplitude") && !double.IsNaN(Amplitude); }
        }

        public double Amplitude
        {
            get { return GetValue("Amplitude", double.NaN); }
            set { SetValue("Amplitude", value); }
        }

        public ChannelSpimIlluminationResonanceScannerSettingsMetadata Clone()
        {
            ChannelSpimIlluminationResonanceScannerSettingsMetadata clone = new ChannelSpimIlluminationResonanceScannerSettingsMetadata();
            this.AddClonedItems(clone);
            return clone;
        }

        protected override string[] GetSchemaPath()
        {
            return new string[] { "SPIMIlluminationResonanceScannerSettings" };
        }
    }
}
