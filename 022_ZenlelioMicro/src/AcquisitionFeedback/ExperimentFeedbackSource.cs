/*
 * Turns events from a running experiment into values of feedback observables, and runs the
 * feedback script when any of those values changes. SetObservableInitialValue gives each
 * observable its starting value. StartObservation, called on the single shared instance, records
 * the IDs a script uses and hooks only the sources those IDs need: the experiment state's
 * PropertyChanged, the processing graph's SubBlockAppended, the storage helper's FileNameChanged
 * and a one-second timer. Each handler pushes values through
 * ExperimentFeedbackManager.SetObservableValue and calls RunScript(false) at most once per event,
 * when any setter returns true. StopObservation unhooks everything, disposes the timer and clears
 * the recorded IDs, and that ID list is the shared state that decides what every handler updates.
 */
namespace Zenlelio.Micro.AcquisitionFeedback
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using Zenlelio.Micro.Acquisition;
    using Zenlelio.Micro.AcquisitionEngine;
    using Zenlelio.Micro.Devices;
    using Zenlelio.Micro.LM.AcquisitionEngine;
    using Timer = System.Timers.Timer;
    using Zenlelio.Micro.Utilities;

    public sealed class ExperimentFeedbackSource
    {
        /// <summary>
        /// Lazy&lt;T&gt; in its default thread-safety mode builds the instance once, on the first
        /// read of Instance, even when several threads reach it at the same time.
        /// </summary>
        private static readonly Lazy<ExperimentFeedbackSource> lazyInstance = new Lazy<ExperimentFeedbackSource>(() =>
        {
            return new ExperimentFeedbackSource();
        });

        /// <summary>
        /// Created on demand by StartObservation when an elapsed-time observable is requested;
        /// StopObservation stops it, disposes it and sets it back to null.
        /// </summary>
        private Timer elapsedTimer;
        /// <summary>
        /// Seconds counted as timer ticks since the last StartObservation that saw a time
        /// observable. It is a tick count, not a clock reading, so a late tick makes the value late
        /// too.
        /// </summary>
        private double elapsedTime;
        /// <summary>
        /// IDs of the observables being fed. Every handler checks this list, so an ID absent from
        /// it is never updated even when its event fires.
        /// </summary>
        private List<string> observedIds = new List<string>();

        /// <summary>
        /// Private, so Instance is the only way to obtain an object.
        /// </summary>
        private ExperimentFeedbackSource()
        {
        }

        public static ExperimentFeedbackSource Instance
        {
            get
            {
                return lazyInstance.Value;
            }
        }

        /// <summary>
        /// Returns a new object on every call; nothing about it is registered here.
        /// </summary>
        public static FeedbackObservable GetObservableInstance(string observableId)
        {
            return new ExperimentFeedbackObservable(observableId);
        }

        /// <summary>
        /// Sets Value and PreviousValue to the same neutral value, in the type the wrapper later
        /// reads: false for the two state flags, 0.0 for both elapsed times and 0 for the five
        /// indices. An ID that matches no branch keeps its values and only has HasChanged reset.
        /// </summary>
        public static void SetObservableInitialValue(ExperimentContext context, FeedbackObservable observable)
        {
            if (observable.Id == ObservableMapping.IsExperimentRunning)
            {
                observable.Value = false;
                observable.PreviousValue = false;
            }
            else if (observable.Id == ObservableMapping.IsExperimentPaused)
            {
                observable.Value = false;
                observable.PreviousValue = false;
            }
            else if (observable.Id == ObservableMapping.ElapsedTimeInMinutes)
            {
                observable.Value = 0.0;
                observable.PreviousValue = 0.0;
            }
            else if (observable.Id == ObservableMapping.ElapsedTimeInSeconds)
            {
                observable.Value = 0.0;
                observable.PreviousValue = 0.0;
            }
            else if (observable.Id == ObservableMapping.CurrentBlockIndex)
            {
                observable.Value = 0;
                observable.PreviousValue = 0;
            }
            else if (observable.Id == ObservableMapping.CurrentTimePointIndex)
            {
                observable.Value = 0;
                observable.PreviousValue = 0;
            }
            else if (observable.Id == ObservableMapping.CurrentZSliceIndex)
            {
                observable.Value = 0;
                observable.PreviousValue = 0;
            }
            else if (observable.Id == ObservableMapping.CurrentTileIndex)
            {
                observable.Value = 0;
                observable.PreviousValue = 0;
            }
            else if (observable.Id == ObservableMapping.CurrentSceneIndex)
            {
                observable.Value = 0;
                observable.PreviousValue = 0;
            }
            else if (observable.Id == ObservableMapping.ImageFileName)
            {
                // The only branch that reads the context. Value takes the storage helper's current
                // file name, or an empty string when it is null, while PreviousValue is always
                // empty. So when a file is already named, the two values differ even though
                // HasChanged ends up false.
                string fileName = context.StorageHelper.FileName;
                observable.Value = fileName ?? string.Empty;
                observable.PreviousValue = string.Empty;
            }

            // Runs for every ID, so no observable starts out flagged as changed.
            observable.HasChanged = false;
        }

        /// <summary>
        /// With a null or empty list it returns before StopObservation runs, so the hooks and IDs
        /// from an earlier call stay active. Otherwise it tears everything down first and then
        /// rebuilds the list and hooks for exactly the observables given.
        /// </summary>
        public void StartObservation(ExperimentContext context, List<ExperimentFeedbackObservable> observables)
        {
            if (observables == null || observables.Count == 0)
            {
                return;
            }

            // Clears observedIds and detaches all handlers, so this call replaces an earlier
            // observation instead of adding to it.
            this.StopObservation(context);

            // These flags keep each shared event subscribed once when several IDs need it; for
            // example, running and paused both use the state event.
            bool isRunningOrPausedHooked = false;
            bool isProcessingSubBlockSwitchedHooked = false;
            foreach (var observable in observables)
            {
                if (observable.Id == ObservableMapping.IsExperimentRunning || observable.Id == ObservableMapping.IsExperimentPaused)
                {
                    if (!observedIds.Contains(observable.Id))
                    {
                        observedIds.Add(observable.Id);
                    }

                    if (!isRunningOrPausedHooked)
                    {
                        // Removing the handler before adding it stops it being attached twice,
                        // which would run the script twice per event.
                        context.ExperimentState.PropertyChanged -= new PropertyChangedEventHandler(this.ExperimentState_PropertyChanged);
                        context.ExperimentState.PropertyChanged += new PropertyChangedEventHandler(this.ExperimentState_PropertyChanged);
                        isRunningOrPausedHooked = true;
                    }
                }
                else if (observable.Id == ObservableMapping.ElapsedTimeInMinutes || observable.Id == ObservableMapping.ElapsedTimeInSeconds)
                {
                    if (!observedIds.Contains(observable.Id))
                    {
                        observedIds.Add(observable.Id);
                    }

                    if (this.elapsedTimer == null)
                    {
                        // AutoReset with a 1000 ms interval makes the timer tick every second
                        // until it is stopped. With no SynchronizingObject set,
                        // System.Timers.Timer raises Elapsed on a thread-pool thread, so it can
                        // run at the same time as the other handlers.
                        this.elapsedTimer = new Timer();
                        this.elapsedTimer.AutoReset = true;
                        this.elapsedTimer.Interval = 1000.0;
                        this.elapsedTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.ElapsedTimer_Elapsed);
                    }

                    // Reset for each time ID in the list, so asking for both minutes and seconds
                    // resets the count twice before the one shared timer runs.
                    this.elapsedTime = 0.0;
                    if (!this.elapsedTimer.Enabled)
                    {
                        this.elapsedTimer.Start();
                    }
                }
                else if (observable.Id == ObservableMapping.CurrentBlockIndex || observable.Id == ObservableMapping.CurrentTimePointIndex || observable.Id == ObservableMapping.CurrentZSliceIndex || observable.Id == ObservableMapping.CurrentTileIndex || observable.Id == ObservableMapping.CurrentSceneIndex)
                {
                    if (!observedIds.Contains(observable.Id))
                    {
                        observedIds.Add(observable.Id);
                    }

                    if (!isProcessingSubBlockSwitchedHooked)
                    {
                        context.ProcessingGraphHelper.SubBlockAppended -= this.ProcessingGraphHelper_SubBlockAppended;
                        context.ProcessingGraphHelper.SubBlockAppended += this.ProcessingGraphHelper_SubBlockAppended;
                        isProcessingSubBlockSwitchedHooked = true;
                    }
                }
                else if (observable.Id == ObservableMapping.ImageFileName)
                {
                    if (!observedIds.Contains(observable.Id))
                    {
                        observedIds.Add(observable.Id);
                    }

                    // No flag here; removing before adding keeps a single subscription even if the
                    // ID appears more than once in the list.
                    context.StorageHelper.FileNameChanged -= this.StorageHelper_FileNameChanged;
                    context.StorageHelper.FileNameChanged += this.StorageHelper_FileNameChanged;
                }
            }
        }

        public void StopObservation(ExperimentContext context)
        {
            // Detaching the handler and resetting the count means the next observation starts from
            // zero on a fresh timer.
            if (this.elapsedTimer != null)
            {
                this.elapsedTime = 0.0;
                this.elapsedTimer.Elapsed -= this.ElapsedTimer_Elapsed;
                this.elapsedTimer.Stop();
                this.elapsedTimer.Dispose();
                this.elapsedTimer = null;
            }

            context.ExperimentState.PropertyChanged -= this.ExperimentState_PropertyChanged;
            context.ProcessingGraphHelper.SubBlockAppended -= this.ProcessingGraphHelper_SubBlockAppended;
            context.StorageHelper.FileNameChanged -= this.StorageHelper_FileNameChanged;

            // A handler that checks the list after this point finds no observed IDs and sets
            // nothing.
            this.observedIds.Clear();
        }

        private void ExperimentState_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reacts only to the "ExperimentState" property and reads the new state from the
            // sender, cast to ExperimentStateData.
            if (e.PropertyName == "ExperimentState")
            {
                bool isValueChanged = false;

                ExperimentStateData currentStateData = sender as ExperimentStateData;
                if (this.observedIds.Contains(ObservableMapping.IsExperimentRunning))
                {
                    // Running, PauseRequested and Paused all count as running. A paused run
                    // therefore reports running true and paused true, PauseRequested reports
                    // running true and paused false, and every other state gives false.
                    bool isRunning = currentStateData.ExperimentState == ExperimentStateData.State.Progression
                        || currentStateData.ExperimentState == ExperimentStateData.State.PauseRequested
                        || currentStateData.ExperimentState == ExperimentStateData.State.Paused;

                    // |= does not short-circuit, so both setters run even after the first reports
                    // a change, and the script still runs only once.
                    isValueChanged |= ExperimentFeedbackManager.Instance.SetObservableValue(ObservableMapping.IsExperimentRunning, isRunning);
                }

                if (this.observedIds.Contains(ObservableMapping.IsExperimentPaused))
                {
                    isValueChanged |= ExperimentFeedbackManager.Instance.SetObservableValue(ObservableMapping.IsExperimentPaused, currentStateData.ExperimentState == ExperimentStateData.State.Paused);
                }

                if (isValueChanged)
                {
                    ExperimentFeedbackManager.Instance.RunScript(false);
                }
            }
        }

        private void ProcessingGraphHelper_SubBlockAppended(object sender, Zenlelio.Micro.EventArgs<ExperimentStateData> e)
        {
            // Each appended sub-block carries the current block, time point, Z slice, tile and
            // scene positions in e.Data, and only the observed IDs are copied. If the manager
            // reports a change for the time point alone, or for all five values, RunScript(false)
            // is still called just once.
            bool isValueChanged = false;
            foreach (var id in this.observedIds)
            {
                if (id == ObservableMapping.CurrentBlockIndex)
                {
                    isValueChanged |= ExperimentFeedbackManager.Instance.SetObservableValue(id, e.Data.BlockIndexCurrent);
                }
                else if (id == ObservableMapping.CurrentTimePointIndex)
                {
                    isValueChanged |= ExperimentFeedbackManager.Instance.SetObservableValue(id, e.Data.TimeSeriesCurrent);
                }
                else if (id == ObservableMapping.CurrentZSliceIndex)
                {
                    isValueChanged |= ExperimentFeedbackManager.Instance.SetObservableValue(id, e.Data.ZStackCurrent);
                }
                else if (id == ObservableMapping.CurrentTileIndex)
                {
                    isValueChanged |= ExperimentFeedbackManager.Instance.SetObservableValue(id, e.Data.TilesCurrent);
                }
                else if (id == ObservableMapping.CurrentSceneIndex)
                {
                    isValueChanged |= ExperimentFeedbackManager.Instance.SetObservableValue(id, e.Data.ScenesCurrent);
                }
            }

            if (isValueChanged)
            {
                ExperimentFeedbackManager.Instance.RunScript(false);
            }
        }

        private void StorageHelper_FileNameChanged(object sender, EventArgs e)
        {
            // Not checked against observedIds, because the handler is attached only when
            // ImageFileName is observed. The new name is read from the storage helper that raised
            // the event.
            LiMiStorageHelper storageHelper = sender as LiMiStorageHelper;
            if (ExperimentFeedbackManager.Instance.SetObservableValue(ObservableMapping.ImageFileName, storageHelper.FileName))
            {
                ExperimentFeedbackManager.Instance.RunScript(false);
            }
        }

        private void ElapsedTimer_Elapsed(object sender, System.EventArgs e)
        {
            // Each tick adds one second, and minutes are derived from that count rounded to four
            // decimals. After 90 ticks, seconds is 90 and minutes is 1.5; after 100 ticks, 100/60
            // = 1.66666… rounds to 1.6667.
            this.elapsedTime += 1.0;
            bool isValueChanged = false;
            if (this.observedIds.Contains(ObservableMapping.ElapsedTimeInSeconds))
            {
                isValueChanged |= ExperimentFeedbackManager.Instance.SetObservableValue(ObservableMapping.ElapsedTimeInSeconds, this.elapsedTime);
            }

            if (this.observedIds.Contains(ObservableMapping.ElapsedTimeInMinutes))
            {
                isValueChanged |= ExperimentFeedbackManager.Instance.SetObservableValue(ObservableMapping.ElapsedTimeInMinutes, Math.Round(this.elapsedTime / 60, 4));
            }

            if (isValueChanged)
            {
                ExperimentFeedbackManager.Instance.RunScript(false);
            }
        }
    }
}
