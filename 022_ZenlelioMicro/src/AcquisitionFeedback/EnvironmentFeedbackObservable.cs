namespace Zenlelio.Micro.AcquisitionFeedback
{
    /// <summary>
    /// Holds environment information that serves feedback during an acquisition.
    /// </summary>
    public sealed class EnvironmentFeedbackObservable : FeedbackObservable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EnvironmentFeedbackObservable"/> class.
        /// </summary>
        /// <param name="observableId">Name of observable as in UI terminology.</param>
        public EnvironmentFeedbackObservable(string observableId) : base(observableId)
        {
        }
    }
}
