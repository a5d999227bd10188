/*
 * Gives feedback scripts the experiment observables as read-only typed properties. Each property
 * reads the latest value held by ExperimentFeedbackManager and stores nothing itself. Those values
 * are the initial ones or the ones pushed by ExperimentFeedbackSource's handlers, so a property
 * reflects the last event the source handled, not a live query of the run.
 */
namespace Zenlelio.Micro.AcquisitionFeedback
{
    using Zenlelio.Micro.Acquisition;

    public class ExperimentFeedbackWrapper : FeedbackWrapper
    {
        public ExperimentFeedbackWrapper()
        {
            // The prefix is the only state this class sets; every property reads through the
            // manager singleton.
            this.ObservablePrefix = ObservableMapping.Experiment;
        }

        /// <summary>
        /// Also true while the run is paused or a pause has been requested, as derived in the
        /// source.
        /// </summary>
        public bool IsExperimentRunning
        {
            get
            {
                return ExperimentFeedbackManager.Instance.GetObservableBoolValue(ObservableMapping.IsExperimentRunning);
            }
        }

        public bool IsExperimentPaused
        {
            get
            {
                return ExperimentFeedbackManager.Instance.GetObservableBoolValue(ObservableMapping.IsExperimentPaused);
            }
        }

        public int CurrentBlockIndex
        {
            get
            {
                return ExperimentFeedbackManager.Instance.GetObservableInt32Value(ObservableMapping.CurrentBlockIndex);
            }
        }

        public int CurrentTimePointIndex
        {
            get
            {
                return ExperimentFeedbackManager.Instance.GetObservableInt32Value(ObservableMapping.CurrentTimePointIndex);
            }
        }

        public int CurrentZSliceIndex
        {
            get
            {
                return ExperimentFeedbackManager.Instance.GetObservableInt32Value(ObservableMapping.CurrentZSliceIndex);
            }
        }

        public int CurrentTileIndex
        {
            get
            {
                return ExperimentFeedbackManager.Instance.GetObservableInt32Value(ObservableMapping.CurrentTileIndex);
            }
        }

        public int CurrentSceneIndex
        {
            get
            {
                return ExperimentFeedbackManager.Instance.GetObservableInt32Value(ObservableMapping.CurrentSceneIndex);
            }
        }

        /// <summary>
        /// Based on whole one-second timer ticks since observation started: the tick count divided
        /// by 60 and rounded to four decimals.
        /// </summary>
        public double ElapsedTimeInMinutes
        {
            get
            {
                return ExperimentFeedbackManager.Instance.GetObservableDoubleValue(ObservableMapping.ElapsedTimeInMinutes);
            }
        }

        public double ElapsedTimeInSeconds
        {
            get
            {
                return ExperimentFeedbackManager.Instance.GetObservableDoubleValue(ObservableMapping.ElapsedTimeInSeconds);
            }
        }

        /// <summary>
        /// An empty string rather than null before any name is known, because the initial value
        /// replaces a null file name with an empty string.
        /// </summary>
        public string ImageFileName
        {
            get
            {
                return ExperimentFeedbackManager.Instance.GetObservableStringValue(ObservableMapping.ImageFileName);
            }
        }
    }
}
