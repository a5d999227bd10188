/*
 * Adds an integer quality setting with fixed lower and upper bounds to the persisted writer
 * options, and derives the JPEG options with bounds 1 to 100 and a start value of 95. Only Quality
 * is persisted; the bounds come from the constructor each time. The setter does not clamp to the
 * bounds, and the JPEG writer limits the value to 1..100 when it configures its encoder.
 */
namespace Zenlelio.Micro.Processing
{
    using System.Diagnostics.CodeAnalysis;
	using Zenlelio.Micro;
	using Zenlelio.Micro.Utilities;

	public class ExportImageWriterOptionsQuality : ExportImageWriterOptions
    {
        /// <summary>
        /// Quality starts at the maximum, for example 100 for the parameterless constructor's range
        /// 0..100.
        /// </summary>
        public ExportImageWriterOptionsQuality(
            int minQuality,
            int maxQuality)
            : this(minQuality, maxQuality, maxQuality)
        {
        }

        public ExportImageWriterOptionsQuality(
            int minQuality,
            int maxQuality,
            int quality)
        {
            // The constructor stores the three values as given, without checking that quality lies
            // between the bounds.
            this.minQuality = minQuality;
            this.maxQuality = maxQuality;
            this.quality = quality;
        }

        public ExportImageWriterOptionsQuality()
            : this(0, 100)
        {
        }

        private int quality;
        public int Quality
        {
            get
            {
                return this.quality;
            }

            set
            {
                if (this.quality != value)
                {
                    this.quality = value;
                    this.NotifyPropertyChanged("Quality");
                }
            }
        }

        private int maxQuality;
        public int MaxQuality
        {
            get
            {
                return this.maxQuality;
            }
        }

        private int minQuality;
        public int MinQuality
        {
            get
            {
                return this.minQuality;
            }
        }

        #region IXPersistable

        private static class IXPersistableNames
        {
            public const string Quality = "Quality";
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            // An absent element keeps the current value, which for JPEG options is 95 from the
            // constructor.
            this.Quality = st.GetElementValue(IXPersistableNames.Quality, this.Quality);
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            // MinQuality and MaxQuality are not written; they come from the constructor.
            st.AddElementValue(IXPersistableNames.Quality, PropertyConverter.GetInvariantStringFromInt32(this.Quality));
	}
	#endregion
    }

	// This is not nice. The class hierarchy must be put in the right order:
	// There shall be derived classes for specific formats based on the
	// ExportOptionsQuality. Do not change this until the quality option fully
	// works with all supported formats.
	public class ExportImageWriterOptionsJPEG : ExportImageWriterOptionsQuality
	{
		/// <summary>
		/// The bounds 1..100 match the clamp applied in the JPEG writer's ConfigEncoder.
		/// </summary>
		public ExportImageWriterOptionsJPEG()
			: base(1, 100)
		{  // 1=wrong JPEG decodec interpretation,100=max JPEG quality
			// Set through the property, so PropertyChanged fires, but no handler can be attached
			// yet.
			this.Quality = 95;
		}
	}
}
