namespace Zenlelio.Micro.AcquisitionFeedback
{
    /// <summary>
    /// Holds values that can be modified in the UI to serve feedback during an acquisition.
    /// </summary>
    public sealed class ExperimentFeedbackObservable : FeedbackObservable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExperimentFeedbackObservable"/> class.
        /// </summary>
        /// <param name="observableId">Name of observable as in UI terminology.</param>
        public ExperimentFeedbackObservable(string observableId) : base(observableId)
        {
        }
    }
}
