namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Represents specific SIM processing settings.
    /// They are part of State metadata and can be added to the CaptureSetup too.
    /// In particular the SABCEpsilon, SABCDecay and NormalizeMode settings are relevant for the processing.
    /// </summary>
    public class SIMProcessingSettingsMetadata : MetadataStore
    {
        /// <summary>
        /// Gets whether there is a set value for <see cref="SABCEpsilon"/>.
        /// </summary>
        public bool HasSABCEpsilon
        {
            get { return this.HasValue("SABCEpsilon"); }
        }

        /// <summary>
        /// Gets or sets the value for the SBIC Epsilon factor.
        /// </summary>
        /// <seealso cref="HasSABCEpsilon"/>
        public double SABCEpsilon
        {
            // NaN is the fallback when the epsilon is unset; comparisons with NaN are always
            // false, so check HasSABCEpsilon instead.
            get { return this.GetValue("SABCEpsilon", double.NaN); }
            set { this.SetValue("SABCEpsilon", value); }
        }

        /// <summary>
        /// Gets whether there is a set value for <see cref="SABCDecay"/>.
        /// </summary>
        public bool HasSABCDecay
        {
            get { return this.HasValue("SABCDecay"); }
        }

        /// <summary>
        /// Gets or sets the value for the SBIC Decay factor.
        /// </summary>
        /// <seealso cref="HasSABCDecay"/>
        public double SABCDecay
        {
            // NaN is the fallback when the decay is unset; use HasSABCDecay to test for a value.
            get { return this.GetValue("SABCDecay", double.NaN); }
            set { this.SetValue("SABCDecay", value); }
        }

        /// <summary>
        /// Gets whether there is a set value for <see cref="NormalizeMode"/>.
        /// </summary>
        public bool HasNormalizeMode
        {
            get { return this.HasValue("NormalizeMode"); }
        }

        /// <summary>
        /// Gets or sets the value for the normalize mode.
        /// </summary>
        /// <seealso cref="HasNormalizeMode"/>
        public string NormalizeMode
        {
            get { return this.GetValue("NormalizeMode", string.Empty); }
            set { this.SetValue("NormalizeMode", value); }
        }

        /// <summary>
        /// Gets whether there is a set value for <see cref="FilterName"/>.
        /// </summary>
        public bool HasFilterName
        {
            get { return this.HasValue("FilterName"); }
        }

        /// <summary>
        /// Gets or sets the value for the FilterName.
        /// </summary>
        /// <seealso cref="HasFilterName"/>
        public string FilterName
        {
            get { return this.GetValue("FilterName", string.Empty); }
            set { this.SetValue("FilterName", value); }
        }

        /// <summary>
        /// Gets whether there is a set value for <see cref="FilterHarmonics"/>.
        /// </summary>
        public bool HasFilterHarmonics
        {
            get { return this.HasValue("FilterHarmonics"); }
        }

        /// <summary>
        /// Gets or sets the value for the FilterHarmonics.
        /// </summary>
        /// <seealso cref="HasFilterHarmonics"/>
        public string FilterHarmonics
        {
            get { return this.GetValue("FilterHarmonics", string.Empty); }
            set { this.SetValue("FilterHarmonics", value); }
        }

        /// <summary>
        /// Gets whether there is a set value for <see cref="FilterSize"/>.
        /// </summary>
        public bool HasFilterSize
        {
            get { return this.HasValue("FilterSize"); }
        }

        /// <summary>
        /// Gets or sets the value for the FilterSize.
        /// </summary>
        /// <seealso cref="HasFilterSize"/>
        public double FilterSize
        {
            // NaN is the fallback when the filter size is unset; check HasFilterSize before using
            // the value.
            get { return this.GetValue("FilterSize", double.NaN); }
            set { this.SetValue("FilterSize", value); }
        }

        /// <summary>
        /// Creates a deep clone of this instance.
        /// </summary>
        /// <returns></returns>
        public SIMProcessingSettingsMetadata Clone()
        {
            SIMProcessingSettingsMetadata clone = new SIMProcessingSettingsMetadata();
            this.AddClonedItems(clone);
            return clone;
        }

        /// <summary>
        /// Gets the path in the XML schema of this store.
        /// </summary>
        protected override string[] GetSchemaPath()
        {
            // Gives this store the schema element "SIMProcessingSettings".
            return new string[] { "SIMProcessingSettings" };
        }
    }
}
