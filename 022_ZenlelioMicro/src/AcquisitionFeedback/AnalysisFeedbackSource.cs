/*
 * Keeps one process-wide link between image-analysis filters and the feedback script. Filters
 * register through RegisterWeakSource and are held only by weak references. Whenever the analysis
 * script or the set of active observables changes, every live filter is sent the current analysis
 * setting and the array of active observable names. When a filter raises ObservablesAvailable, its
 * results are matched by name to the active observables, their values are written, and the
 * experiment's feedback script is run. Every setter and handler that touches this shared state
 * takes the lock on registeredSources.
 */
namespace Zenlelio.Micro.AcquisitionFeedback
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Zenlelio.Micro.Acquisition.Processing.Analysis;
    using Zenlelio.Micro.AcquisitionEngine;
    using Zenlelio.Micro.Acquisition.Processing;
    using Zenlelio.Micro.Diagnostics;
    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Utilities;

    /// <summary>
    /// Encapsulates the retrieval of analysis feedback.
    /// </summary>
    public sealed class AnalysisFeedbackSource
    {
        private static readonly ILog2 logger = Log4NetWrapper.GetLogger(typeof(AnalysisFeedbackSource));
        /// <summary>
        /// Lazy in its default thread-safe mode builds exactly one instance, even when the first
        /// accesses happen at the same time; the private constructor stops anyone else from
        /// creating one.
        /// </summary>
        private static readonly Lazy<AnalysisFeedbackSource> lazyInstance = new Lazy<AnalysisFeedbackSource>(() => new AnalysisFeedbackSource());
        /// <summary>
        /// Weak references mean registration never keeps a filter alive; Purge drops entries whose
        /// filter has been collected.
        /// </summary>
        private readonly List<WeakReference> registeredSources = new List<WeakReference>();
        private ImageAnalysisScript analysisScript;
        /// <summary>
        /// Starts as an empty sequence rather than null, so Any() and the join in
        /// OnObservablesAvailable work before the first StartObservation.
        /// </summary>
        [NotNull]
        private IEnumerable<AnalysisFeedbackObservable> activeObservables = Enumerable.Empty<AnalysisFeedbackObservable>();
        /// <summary>
        /// Snapshot of the active observables' names that filters receive, kept in step with
        /// activeObservables by the ActiveObservables setter.
        /// </summary>
        private AnalysisObservableName[] activeObservableNames = new AnalysisObservableName[0];

        private AnalysisFeedbackSource()
        {
        }

        /// <summary>
        /// Gets the single instance of this class.
        /// </summary>
        public static AnalysisFeedbackSource Instance
        {
            get
            {
                return lazyInstance.Value;
            }
        }

        /// <summary>
        /// Initializes to the start value of the given observable.
        /// </summary>
        /// <param name="observable">The observable to initialize.</param>
        /// <param name="context">Current experiment context.</param>
        public static void SetObservableInitialValue(ExperimentContext context, FeedbackObservable observable)
        {
            // NaN marks that no analysis result has arrived yet; any ordered comparison against
            // NaN is false.
            observable.Value = double.NaN;
            observable.PreviousValue = double.NaN;
            observable.HasChanged = false;
        }

        /// <summary>
        /// Gets or sets the properties the analysis results are calculated with.
        /// </summary>
        internal ImageAnalysisScript AnalysisScript
        {
            get
            {
                return this.analysisScript;
            }

            set
            {
                lock (this.registeredSources)
                {
                    // Assigning the same script again does nothing, so filters are not reset.
                    if (value != this.analysisScript)
                    {
                        logger.InfoFormat("New analysis script: {0}", value);
                        // Observation is stopped first, so filters receive an empty name list;
                        // then the new setting is pushed. Monitor locks are re-entrant, so the
                        // nested lock taken by the ActiveObservables setter cannot deadlock.
                        this.StopObservation(null);
                        this.analysisScript = value;
                        this.UpdateRegisteredFilters();
                    }
                }
            }
        }

        [NotNull]
        private IEnumerable<AnalysisFeedbackObservable> ActiveObservables
        {
            get
            {
                return this.activeObservables;
            }

            set
            {
                lock (this.registeredSources)
                {
                    logger.DebugFormat("New active observables: " + string.Join(", ", value));
                    this.activeObservables = value;
                    // The sequence is enumerated here for the name snapshot and again on every
                    // join, so a lazy sequence would be evaluated each time.
                    this.activeObservableNames = value.Select(o => o.Name).ToArray();
                    this.UpdateRegisteredFilters();
                }
            }
        }

        private IEnumerable<IAnalysisFilter> RegisteredAnalysisFilters
        {
            get
            {
                // Each Target is read once; a filter collected after Purge yields null and is
                // skipped by WhereNotNull.
                return this.registeredSources.Select(v => v.Target as IAnalysisFilter).WhereNotNull();
            }
        }

        private void Purge()
        {
            // Walks backwards so RemoveAt never shifts entries not yet visited; with three entries
            // it checks indices 2, 1, 0 and stops at -1.
            for (int index = this.registeredSources.Count - 1; index != -1; index--)
            {
                if (this.registeredSources[index].Target == null)
                {
                    this.registeredSources.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// Starts observing the given observables.
        /// </summary>
        /// <param name="context">Context holding the analysis sources.</param>
        /// <param name="observables">List of observables.</param>
        public void StartObservation(ExperimentContext context, List<AnalysisFeedbackObservable> observables)
        {
            // A null list means stop; an empty list also ends up with no active observables,
            // through the setter.
            if (observables == null)
            {
                this.StopObservation(context);
                return;
            }

            logger.Debug("Starting observation.");
            this.ActiveObservables = observables;
        }

        /// <summary>
        /// Stops observation all observable analysis sources.
        /// </summary>
        /// <param name="context">Context holding the analysis sources.</param>
        public void StopObservation(ExperimentContext context)
        {
            logger.Debug("Stopping observation.");
            this.ActiveObservables = Enumerable.Empty<AnalysisFeedbackObservable>();
        }

        internal void RegisterWeakSource(IAnalysisFilter analysisFilter)
        {
            if (analysisFilter == null)
            {
                throw new ArgumentNullException("analysisFilter");
            }

            lock (this.registeredSources)
            {
                // Unsubscribing before subscribing keeps exactly one handler even when the same
                // filter registers twice; removing a handler that is absent has no effect.
                analysisFilter.ObservablesAvailable -= this.OnObservablesAvailable;
                analysisFilter.ObservablesAvailable += this.OnObservablesAvailable;
                this.Purge();
                if (!this.RegisteredAnalysisFilters.Contains(analysisFilter))
                {
                    logger.DebugFormat("Registering new analysis observable source: {0}", analysisFilter);
                    // The new filter gets the current setting and names before it is stored, so it
                    // never runs with stale values.
                    this.UpdateFilter(analysisFilter);
                    WeakReference reference = new WeakReference(analysisFilter);
                    this.registeredSources.Add(reference);
                }
            }
        }

        private void UpdateRegisteredFilters()
        {
            this.Purge();
            foreach (var item in this.RegisteredAnalysisFilters)
            {
                this.UpdateFilter(item);
            }

            // The count is taken after the purge, but it still includes entries whose filter died
            // during the loop.
            logger.DebugFormat("Updated {0} analysis filters.", this.registeredSources.Count);
        }

        private void UpdateFilter(IAnalysisFilter item)
        {
            // Without a script, filters receive a null setting.
            item.Setting = this.analysisScript != null ? this.analysisScript.AnalysisSetting : null;
            item.ActiveObservables = this.activeObservableNames;
        }

        private void OnRoiObservablesAvailable(object sender, ObservablesAvailableEventArgs e)
        {
        }

        private void OnObservablesAvailable(object sender, ObservablesAvailableEventArgs e)
        {
            lock (this.registeredSources)
            {
                logger.DebugFormat("Received new analysis results.");
                // With nothing observed, results are dropped and the script is not run.
                if (!this.activeObservables.Any())
                {
                    logger.DebugFormat("No active observables.");
                    return;
                }

                // Inner join on name. Results {A:1.5, B:2} against active [B, C] set only B to 2.
                // Result keys with no observable, and observables with no result, are skipped. If
                // a key repeats, the last value wins.
                var q = e.Join(this.activeObservables, keyValuePair => keyValuePair.Key, observable => observable.Name, (keyValuePair, observable) => new { observable, keyValuePair.Value });
                foreach (var result in q)
                {
                    result.observable.Value = result.Value;
                    var o = result.observable;
                    logger.DebugFormat("New value for observable {0}: {1}", o.Id, o.Value);
                }

                logger.DebugFormat("Running script.");
                // Runs after every batch while observables are active, even if no name matched. It
                // runs inside the lock, so registration and observable changes wait until it
                // finishes.
                ExperimentFeedbackManager.Instance.RunScript(true);
            }
        }
    }
}
