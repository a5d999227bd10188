/*
 * Exposes environment observables to IronPython feedback scripts as typed read-only properties.
 * Each getter returns the value last stored in ExperimentFeedbackManager, either seeded at start
 * or written by the environment timers, rather than reading the clock or disk itself, so a script
 * sees the same numbers the change detection used.
 */
namespace Zenlelio.Micro.AcquisitionFeedback
{
    using Zenlelio.Micro.Acquisition;
    using Zenlelio.Micro.AcquisitionEngine;

    /// <summary>
    /// Class, for providing environment observables values to IronPython.
    /// </summary>
    public class EnvironmentFeedbackWrapper : FeedbackWrapper
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EnvironmentFeedbackWrapper"/> class.
        /// </summary>
        public EnvironmentFeedbackWrapper()
        {
            // Ties this wrapper to the environment group of observable ids.
            this.ObservablePrefix = ObservableMapping.Environment;
        }

        /// <summary>
        /// Gets the current time hour from the environment.
        /// </summary>
        public int CurrentTimeHour
        {
            get
            {
                // Returns the hour as last written by the one-second timer, which can be up to a
                // second behind the clock.
                return ExperimentFeedbackManager.Instance.GetObservableInt32Value(ObservableMapping.CurrentTimeHour);
            }
        }

        /// <summary>
        /// Gets the current time minute from the environment.
        /// </summary>
        public int CurrentTimeMinute
        {
            get
            {
                return ExperimentFeedbackManager.Instance.GetObservableInt32Value(ObservableMapping.CurrentTimeMinute);
            }
        }

        /// <summary>
        /// Gets the current time second from the environment.
        /// </summary>
        public int CurrentTimeSecond
        {
            get
            {
                return ExperimentFeedbackManager.Instance.GetObservableInt32Value(ObservableMapping.CurrentTimeSecond);
            }
        }

        /// <summary>
        /// Gets the current time millisecond from the environment.
        /// </summary>
        public int CurrentTimeMillisecond
        {
            get
            {
                // Refreshed by the 25 ms timer, so it trails the real millisecond by up to one
                // tick.
                return ExperimentFeedbackManager.Instance.GetObservableInt32Value(ObservableMapping.CurrentTimeMillisecond);
            }
        }


        /// <summary>
        /// Gets the current date year from the environment.
        /// </summary>
        public int CurrentDateYear
        {
            get
            {
                return ExperimentFeedbackManager.Instance.GetObservableInt32Value(ObservableMapping.CurrentDateYear);
            }
        }

        /// <summary>
        /// Gets the current date month from the environment.
        /// </summary>
        public int CurrentDateMonth
        {
            get
            {
                return ExperimentFeedbackManager.Instance.GetObservableInt32Value(ObservableMapping.CurrentDateMonth);
            }
        }

        /// <summary>
        /// Gets the current date day from the environment.
        /// </summary>
        public int CurrentDateDay
        {
            get
            {
                return ExperimentFeedbackManager.Instance.GetObservableInt32Value(ObservableMapping.CurrentDateDay);
            }
        }


        /// <summary>
        /// Gets the free disk space from the environment.
        /// </summary>
        public double FreeDiskSpaceInMBytes
        {
            get
            {
                // Read as a double, though the source truncates it to whole MiB; 4768.37 MiB free
                // reads as 4768.
                return ExperimentFeedbackManager.Instance.GetObservableDoubleValue(ObservableMapping.FreeDiskSpaceInMBytes);
            }
        }
    }
}
