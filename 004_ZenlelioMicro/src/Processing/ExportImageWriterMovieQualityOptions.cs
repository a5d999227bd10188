/*
 * Movie options with a quality from 0 to 100, 50 by default; the movie writers map 50 to their
 * default bit rate and hand the raw value on to the movie writer. Quality is persisted after the
 * shared movie values; a missing element keeps the current value.
 */
namespace Zenlelio.Micro.Processing
{
    using Zenlelio.Micro;
    using Zenlelio.Micro.Utilities;

    /// <summary>
    /// Options for writing movie files with a quality setting.
    /// </summary>
    public class ExportImageWriterMovieQualityOptions : ExportImageWriterMovieOptions2
    {
        private int quality = 50;

        public int Quality
        {
            get { return this.quality; }
            set
            {
                if (this.quality != value)
                {
                    this.quality = value;
                    this.NotifyPropertyChanged("Quality");
                }
            }
        }

        #region IXPersistable

        private static class IXPersistableNames
        {
            public const string Quality = "Quality";
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            this.Quality = st.GetElementValue(IXPersistableNames.Quality, this.Quality);
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            st.AddElementValue(IXPersistableNames.Quality, PropertyConverter.GetInvariantStringFromInt32(this.Quality));
        }

        #endregion
    }
}
