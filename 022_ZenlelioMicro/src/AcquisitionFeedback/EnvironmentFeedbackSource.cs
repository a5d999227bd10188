/*
 * Feeds wall-clock time, date and free disk space into the feedback manager as environment
 * observables. StartObservation records the observed ids and starts a one-second timer for hour,
 * minute, second, date and disk space, plus a 25 ms timer for milliseconds. Each tick writes fresh
 * values through ExperimentFeedbackManager.SetObservableValue and runs the feedback script only
 * when a write returns true. StopObservation disposes both timers and clears the ids, and
 * StartObservation calls it first, so every start replaces the previous set. The context stored on
 * start supplies the storage folder used for disk queries.
 */
namespace Zenlelio.Micro.AcquisitionFeedback
{
    using System;
    using System.Collections.Generic;
    using Zenlelio.Micro.Acquisition;
    using Zenlelio.Micro.AcquisitionEngine;
    using Zenlelio.Micro.Utilities;

    /// <summary>
    /// Encapsulates the retrieval of environment feedback.
    /// </summary>
    public sealed class EnvironmentFeedbackSource
    {
        private static readonly Lazy<EnvironmentFeedbackSource> lazyInstance = new Lazy<EnvironmentFeedbackSource>(() => new EnvironmentFeedbackSource());
        /// <summary>
        /// Created on demand in StartObservation; set back to null by StopObservation.
        /// </summary>
        private System.Timers.Timer environmentTimer;
        private System.Timers.Timer environmentMillisecondTimer;
        /// <summary>
        /// Kept for the timer handler, which has no other way to reach the storage folder.
        /// </summary>
        private ExperimentContext context;
        /// <summary>
        /// Read on timer threads to decide which values to write; each id is added at most once.
        /// A changed list is set as a new list, so a tick never reads a list while it changes.
        /// </summary>
        private volatile List<string> observedIds = new List<string>();

        private EnvironmentFeedbackSource()
        {
        }

        /// <summary>
        /// Gets the single instance of this class.
        /// </summary>
        public static EnvironmentFeedbackSource Instance
        {
            get
            {
                return lazyInstance.Value;
            }
        }

        /// <summary>
        /// Returns a new <see cref="EnvironmentFeedbackObservable"/> instance for the given observable id.
        /// </summary>
        /// <param name="observableId">Observable id.</param>
        /// <returns>A new environment feedback observable instance.</returns>
        public static FeedbackObservable GetObservableInstance(string observableId)
        {
            return new EnvironmentFeedbackObservable(observableId);
        }

        /// <summary>
        /// Initializes to the start value of the given observable.
        /// </summary>
        /// <param name="observable">The observable to initialize.</param>
        /// <param name="context">Current experiment context.</param>
        public static void SetObservableInitialValue(ExperimentContext context, FeedbackObservable observable)
        {
            // Value is seeded from the local clock so the first script run sees real numbers, and
            // PreviousValue is set to 0. Ids not listed here keep their Value, but HasChanged is
            // always cleared. Each branch reads DateTime.Now separately.
            if (observable.Id == ObservableMapping.CurrentTimeHour)
            {
                observable.Value = DateTime.Now.Hour;
                observable.PreviousValue = 0;
            }
            else if (observable.Id == ObservableMapping.CurrentTimeMinute)
            {
                observable.Value = DateTime.Now.Minute;
                observable.PreviousValue = 0;
            }
            else if (observable.Id == ObservableMapping.CurrentTimeSecond)
            {
                observable.Value = DateTime.Now.Second;
                observable.PreviousValue = 0;
            }
            else if (observable.Id == ObservableMapping.CurrentTimeMillisecond)
            {
                observable.Value = DateTime.Now.Millisecond;
                observable.PreviousValue = 0;
            }
            else if (observable.Id == ObservableMapping.CurrentDateYear)
            {
                observable.Value = DateTime.Now.Year;
                observable.PreviousValue = 0;
            }
            else if (observable.Id == ObservableMapping.CurrentDateMonth)
            {
                observable.Value = DateTime.Now.Month;
                observable.PreviousValue = 0;
            }
            else if (observable.Id == ObservableMapping.CurrentDateDay)
            {
                observable.Value = DateTime.Now.Day;
                observable.PreviousValue = 0;
            }
            else if (observable.Id == ObservableMapping.FreeDiskSpaceInMBytes)
            {
                // Needs context.StorageHelper, because the disk is the one holding the storage
                // folder.
                observable.Value = GetFreeDiskSpaceInMBytes(context);
                observable.PreviousValue = 0d;
            }

            observable.HasChanged = false;
        }

        /// <summary>
        /// Starts observing the given observables.
        /// </summary>
        /// <param name="context">Current experiment context.</param>
        /// <param name="observables">List of observables.</param>
        public void StartObservation(ExperimentContext context, List<EnvironmentFeedbackObservable> observables)
        {
            // A null or empty list returns before the context is stored or anything is stopped, so
            // timers that are already running keep running.
            if (observables == null || observables.Count == 0)
            {
                return;
            }

            this.context = context;
            // Called after storing the context; it clears observedIds, so only ids in this list
            // are observed from here on.
            this.StopObservation(context);
            foreach (var observable in observables)
            {
                // Every id except milliseconds shares the one-second timer; ids matching neither
                // branch are ignored.
                if (observable.Id == ObservableMapping.CurrentTimeHour || observable.Id == ObservableMapping.CurrentTimeMinute || observable.Id == ObservableMapping.CurrentTimeSecond 
                    || observable.Id == ObservableMapping.CurrentDateYear || observable.Id == ObservableMapping.CurrentDateMonth || observable.Id == ObservableMapping.CurrentDateDay
                    || observable.Id == ObservableMapping.FreeDiskSpaceInMBytes)
                {
                    if (!this.observedIds.Contains(observable.Id))
                    {
                        this.observedIds = new List<string>(this.observedIds) { observable.Id };
                    }

                    if (this.environmentTimer == null)
                    {
                        this.environmentTimer = new System.Timers.Timer();
                        this.environmentTimer.AutoReset = true;
                        this.environmentTimer.Interval = 1000;
                        this.environmentTimer.Elapsed += this.EnvironmentTimer_Elapsed;
                    }

                    // The Enabled check lets many ids share one timer that is started only once.
                    if (!this.environmentTimer.Enabled)
                    {
                        this.environmentTimer.Start();
                    }
                }
                else if (observable.Id == ObservableMapping.CurrentTimeMillisecond)
                {
                    if (!this.observedIds.Contains(observable.Id))
                    {
                        this.observedIds = new List<string>(this.observedIds) { observable.Id };
                    }

                    if (this.environmentMillisecondTimer == null)
                    {
                        this.environmentMillisecondTimer = new System.Timers.Timer();
                        this.environmentMillisecondTimer.AutoReset = true;
                        // 25 ms gives about 40 ticks per second, enough for the millisecond value
                        // to move between script runs.
                        this.environmentMillisecondTimer.Interval = 25;
                        this.environmentMillisecondTimer.Elapsed += this.EnvironmentMillisecondTimer_Elapsed;
                    }

                    if (!this.environmentMillisecondTimer.Enabled)
                    {
                        this.environmentMillisecondTimer.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Stops observation of all environment observables.
        /// </summary>
        /// <param name="context">Current experiment context.</param>
        public void StopObservation(ExperimentContext context)
        {
            if (this.environmentTimer != null)
            {
                // The handler is detached before Stop and Dispose, and the field is nulled, so the
                // next start builds a fresh timer.
                this.environmentTimer.Elapsed -= this.EnvironmentTimer_Elapsed;
                this.environmentTimer.Stop();
                this.environmentTimer.Dispose();
                this.environmentTimer = null;
            }

            if (this.environmentMillisecondTimer != null)
            {
                this.environmentMillisecondTimer.Elapsed -= this.EnvironmentMillisecondTimer_Elapsed;
                this.environmentMillisecondTimer.Stop();
                this.environmentMillisecondTimer.Dispose();
                this.environmentMillisecondTimer = null;
            }

            this.observedIds = new List<string>();
        }

        private static double GetFreeDiskSpaceInMBytes(ExperimentContext context)
        {
            ulong availableBytes, freeBytes, totalBytes;
            // The out arguments follow the Win32 order: bytes free to the caller, total bytes,
            // total free bytes. Only the first is used.
            Win32.NativeMethods.GetDiskFreeSpaceEx(context.StorageHelper.FolderName, out availableBytes, out totalBytes, out freeBytes);
            // Integer division runs before the conversion to double, so the result is whole MiB:
            // 5,000,000,000 / 1,048,576 gives 4768, and the .37 is dropped.
            return availableBytes / (1024 * 1024);
        }

        private void EnvironmentTimer_Elapsed(object sender, EventArgs e)
        {

            // |= rather than || evaluates every call, so every observed value is written each tick
            // even after one returns true, yet the script runs at most once per tick.
            bool recalculateExperiment = false;
            if (this.observedIds.Contains(ObservableMapping.CurrentTimeHour))
            {
                recalculateExperiment |= ExperimentFeedbackManager.Instance.SetObservableValue(ObservableMapping.CurrentTimeHour, DateTime.Now.Hour);
            }

            if (this.observedIds.Contains(ObservableMapping.CurrentTimeMinute))
            {
                recalculateExperiment |= ExperimentFeedbackManager.Instance.SetObservableValue(ObservableMapping.CurrentTimeMinute, DateTime.Now.Minute);
            }

            if (this.observedIds.Contains(ObservableMapping.CurrentTimeSecond))
            {
                recalculateExperiment |= ExperimentFeedbackManager.Instance.SetObservableValue(ObservableMapping.CurrentTimeSecond, DateTime.Now.Second);
            }

            if (this.observedIds.Contains(ObservableMapping.CurrentDateYear))
            {
                recalculateExperiment |= ExperimentFeedbackManager.Instance.SetObservableValue(ObservableMapping.CurrentDateYear, DateTime.Now.Year);
            }

            if (this.observedIds.Contains(ObservableMapping.CurrentDateMonth))
            {
                recalculateExperiment |= ExperimentFeedbackManager.Instance.SetObservableValue(ObservableMapping.CurrentDateMonth, DateTime.Now.Month);
            }

            if (this.observedIds.Contains(ObservableMapping.CurrentDateDay))
            {
                recalculateExperiment |= ExperimentFeedbackManager.Instance.SetObservableValue(ObservableMapping.CurrentDateDay, DateTime.Now.Day);
            }

            if (this.observedIds.Contains(ObservableMapping.FreeDiskSpaceInMBytes))
            {
                // The disk is queried once per second, through the context stored at start.
                recalculateExperiment |= ExperimentFeedbackManager.Instance.SetObservableValue(ObservableMapping.FreeDiskSpaceInMBytes, GetFreeDiskSpaceInMBytes(this.context));
            }

            if (recalculateExperiment)
            {
                ExperimentFeedbackManager.Instance.RunScript(false);
            }
        }

        private void EnvironmentMillisecondTimer_Elapsed(object sender, EventArgs e)
        {
            if (this.observedIds.Contains(ObservableMapping.CurrentTimeMillisecond))
            {
                // Runs the script only when SetObservableValue returns true for the new
                // millisecond.
                if (ExperimentFeedbackManager.Instance.SetObservableValue(ObservableMapping.CurrentTimeMillisecond, DateTime.Now.Millisecond))
                {
                    ExperimentFeedbackManager.Instance.RunScript(false);
                }
            }
        }
    }
}
