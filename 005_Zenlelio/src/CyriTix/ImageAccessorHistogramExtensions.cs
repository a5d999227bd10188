using Zenlelio.Micro.Processing.Primitives;

namespace CyriTix
{
    /// <summary>
    /// The histogram request of the processing functions that give no scaling choice.
    /// </summary>
    public static class ImageAccessorHistogramExtensions
    {
        /// <summary>
        /// Gets the histogram as <see cref="ImageAccessor.GetHistogram(int, int, StatisticsEvaluationMode, bool)"/>
        /// with scaling, as the accessor's own default histogram is requested.
        /// </summary>
        public static HistogramCollection GetHistogram(this ImageAccessor imageAccessor, int histogramLength, int maximum2dDataSize, StatisticsEvaluationMode evaluationMode)
        {
            return imageAccessor.GetHistogram(histogramLength, maximum2dDataSize, evaluationMode, true);
        }
    }
}
