/*
 * Coordinates a feedback run as a process-wide singleton: it reads the experiment's feedback
 * setting, puts a shared import header in front of the pre, loop and post scripts, and registers
 * only the observables whose ids or analysis names appear in those scripts. StartObservation hands
 * each observable type to its own source, starts a background worker and runs the pre script.
 * Sources then push new values through SetObservableValue and ask for a loop run through
 * RunScript, which reaches the worker at once or after a short timer by way of two reset events.
 * StopObservation runs the post script, signals the worker to end and clears all state; every
 * script shares one Python scope that exposes the library as ZenService.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using IronPython.Hosting;
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Acquisition.Processing.Analysis;
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Hardware;
using Zenlelio.Micro.Utilities;
using Timer = System.Timers.Timer;

namespace Zenlelio.Micro.AcquisitionFeedback
{
    public sealed class ExperimentFeedbackManager
    {
        private static readonly ILog2 userLog = ServiceLog4NetWrapper.GetLogger(typeof(ExperimentFeedbackManager));

        /// <summary>
        /// Lazy in its default mode builds exactly one instance, even when first read from several
        /// threads.
        /// </summary>
        private static readonly Lazy<ExperimentFeedbackManager> lazyInstance =
            new Lazy<ExperimentFeedbackManager>(() => new ExperimentFeedbackManager());

        public FeedbackLibrary FeedbackLibrary
        {
            get { return feedbackLibrary; }
        }


        private FeedbackLibrary feedbackLibrary;

        /// <summary>
        /// Signalled to ask the worker for one loop script run; the worker resets it before
        /// running, so a signal raised during a run causes one more run.
        /// </summary>
        private ManualResetEvent newScriptRun = new ManualResetEvent(false);
        /// <summary>
        /// Signalled by StopObservation to end the worker loop.
        /// </summary>
        private ManualResetEvent scriptRunCancelled = new ManualResetEvent(false);

        private Task scriptWorkerTask;
        /// <summary>
        /// Import header shared by all scripts, built once by InitializeEngineEnvironment.
        /// </summary>
        private static string scriptHeader;

        /// <summary>
        /// Shared engine; it stays null if creation failed, and then no script runs.
        /// </summary>
        private static ScriptEngine pythonEngine;
        /// <summary>
        /// Kept across pre, loop and post runs so that names one script defines stay visible to
        /// later scripts; cleared whenever scripts are prepared again or observation stops.
        /// </summary>
        private ScriptScope scope;

        /// <summary>
        /// Serializes script runs so that the pre, loop and post scripts never share the scope at
        /// the same time.
        /// </summary>
        private readonly object scriptLock = new object();

        private Dictionary<string, FeedbackObservable> observables;
        private HardwareExperiment experiment;
        private bool isActivated;

        private string preScript;
        private string loopScript;
        private string postScript;

        private Timer runScriptTimer;

        private ExperimentFeedbackManager()
        {
        }

        public static ExperimentFeedbackManager Instance
        {
            get { return lazyInstance.Value; }
        }

        public Dictionary<string, FeedbackObservable> Observables
        {
            get
            {
                if (observables == null)
                {
                    observables = new Dictionary<string, FeedbackObservable>();
                }
                return observables;
            }
        }

        public ImageAnalysisScript AnalysisScript
        {
            get { return feedbackLibrary.AnalysisScript; }
            private set
            {
                // Assigning the script already in place does nothing, so analysis observables are
                // not rebuilt.
                ImageAnalysisScript oldAnalysisScript = AnalysisScript;
                if (oldAnalysisScript != value)
                {
                    // Must come before the rebuild below, since the observables are extracted from
                    // the wrapper this assignment creates; feedbackLibrary has to be set by then.
                    feedbackLibrary.AnalysisScript = value;

                    // Remove all analysis related observable before updating the analysis script. 
                    if (observables != null)
                    {
                        var keys = from k in observables.Keys where observables[k] is AnalysisFeedbackObservable select k;
                        // The keys are copied to an array first because removing entries while the
                        // dictionary is being enumerated would throw.
                        foreach (string k in keys.ToArray())
                        {
                            observables.Remove(k);
                        }
                    }

                    // Recreate all analysis related observables from the analysis script.
                    foreach (AnalysisFeedbackObservable observable in feedbackLibrary.GetAnalysisFeedbackObservables())
                    {
                        // Indexer assignment lets a later observable with the same id overwrite an
                        // earlier one instead of throwing.
                        Observables[observable.Id] = observable;
                    }

                    // Also runs with null, so the analysis source always holds the same script as
                    // the library.
                    AnalysisFeedbackSource.Instance.AnalysisScript = value;
                }
            }
        }

        public HardwareExperiment Experiment
        {
            get { return experiment; }
        }

        public bool IsActivated
        {
            get { return isActivated; }
        }

        public string PreScript
        {
            get { return preScript; }
        }

        public string LoopScript
        {
            get { return loopScript; }
        }

        public string PostScript
        {
            get { return postScript; }
        }

        public void StartObservation(ExperimentContext context)
        {
            // A fresh library is needed before PrepareScriptVariables, whose AnalysisScript
            // assignments go through it.
            feedbackLibrary = new FeedbackLibrary(context);

            PrepareScriptVariables(context);

            // When feedback is switched off, nothing is watched and no worker starts; RunScript
            // and RunScriptInternal then do nothing either.
            if (!isActivated)
            {
                return;
            }

            var observableList = new List<FeedbackObservable>(Observables.Values);
            // With no observables and no pre or post script text, there is nothing to start.
            if (observableList.Count == 0 && string.IsNullOrEmpty(preScript) && string.IsNullOrEmpty(postScript))
            {
                return;
            }

            // Each source receives only the observables of its own type, picked out with OfType.
            var analysisObservables = observableList.OfType<AnalysisFeedbackObservable>().ToList();
            AnalysisFeedbackSource.Instance.StartObservation(context, analysisObservables);

            var experimentObservables = observableList.OfType<ExperimentFeedbackObservable>().ToList();
            ExperimentFeedbackSource.Instance.StartObservation(context, experimentObservables);

            var environmentObservables = observableList.OfType<EnvironmentFeedbackObservable>().ToList();
            EnvironmentFeedbackSource.Instance.StartObservation(context, environmentObservables);

            var hardwareObservables = observableList.OfType<HardwareFeedbackObservable>().ToList();
            HardwareFeedbackSource.Instance.StartObservation(context, hardwareObservables);

            // Resetting drops signals left from an earlier run, so the new worker neither runs the
            // loop script at once nor stops straight away.
            newScriptRun.Reset();
            scriptRunCancelled.Reset();
            scriptWorkerTask = new Task(RunScriptWorker);
            scriptWorkerTask.Start();
            // The pre script runs on the caller's thread after the sources and worker are live, so
            // values it changes can already queue loop runs.
            RunScriptInternal(preScript);
        }

        public int GetObservableInt32Value(string observableId)
        {
            if (!Observables.ContainsKey(observableId))
            {
                // Unknown ids return a fixed fallback per type: 0 here, an empty string, NaN for
                // doubles and false for booleans.
                return 0;
            }
            return Observables[observableId].ToInt32Value(0);
        }

        public string GetObservableStringValue(string observableId)
        {
            if (!Observables.ContainsKey(observableId))
            {
                return string.Empty;
            }
            return Observables[observableId].ToStringValue();
        }

        public double GetObservableDoubleValue(string observableId)
        {
            if (!Observables.ContainsKey(observableId))
            {
                // A missing id gives NaN, while the conversion of a present observable is handed
                // 0.
                return double.NaN;
            }
            return Observables[observableId].ToDoubleValue(0d);
        }

        public bool GetObservableBoolValue(string observableId)
        {
            if (!Observables.ContainsKey(observableId))
            {
                return false;
            }
            return Observables[observableId].ToBooleanValue(false);
        }

        /// <summary>
        /// Sets the value of an observable.
        /// </summary>
        /// <param name="observableId">The observable id.</param>
        /// <param name="value">The value.</param>
        /// <returns>True if observable value changed; otherwise false.</returns>
        public bool SetObservableValue(string observableId, object value)
        {
            FeedbackObservable feedbackObservable;
            if (!Observables.TryGetValue(observableId, out feedbackObservable))
            {
                return false;
            }
            // The result is the observable's HasChanged flag after the Value setter has run;
            // RunScriptInternal clears these flags after every script run.
            feedbackObservable.Value = value;
            return feedbackObservable.HasChanged;
        }

        public bool SetObservableValue(string observableId, bool value)
        {
            // The typed overloads store values as invariant-culture strings, so a script sees the
            // same text whatever the machine's culture.
            return SetObservableValue(observableId, PropertyConverter.GetInvariantStringFromBoolean(value));
        }

        public bool SetObservableValue(string observableId, int value)
        {
            return SetObservableValue(observableId, PropertyConverter.GetInvariantStringFromInt32(value));
        }

        public bool SetObservableValue(string observableId, double value)
        {
            return SetObservableValue(observableId, PropertyConverter.GetInvariantStringFromDouble(value));
        }

        public bool SetObservableValue(string observableId, DateTime value)
        {
            // The invariant culture keeps the stored text the same on every machine.
            return SetObservableValue(observableId, value.ToString(CultureInfo.InvariantCulture));
        }

        public void RunScript(bool isImmediateScriptRunForced)
        {
            if (!isActivated)
            {
                return;
            }

            // A forced run cancels any pending timer and wakes the worker at once.
            if (isImmediateScriptRunForced)
            {
                if (runScriptTimer.Enabled)
                {
                    runScriptTimer.Stop();
                }
                newScriptRun.Set();
            }
            else
            {
                // Otherwise the timer is started only if idle, so all changes arriving before it
                // elapses share one loop run; the timer must already exist from
                // InitializeEngineEnvironment.
                if (!runScriptTimer.Enabled)
                {
                    runScriptTimer.Start();
                }
            }
        }

        public void StopObservation(ExperimentContext context)
        {
            // Sources are detached first so no further value changes request loop runs during
            // shutdown.
            AnalysisFeedbackSource.Instance.StopObservation(context);

            ExperimentFeedbackSource.Instance.StopObservation(context);

            EnvironmentFeedbackSource.Instance.StopObservation(context);

            HardwareFeedbackSource.Instance.StopObservation(context);

            // The post script runs on the caller's thread before the worker is told to stop.
            RunScriptInternal(postScript);

            scriptRunCancelled.Set();
            if (scriptWorkerTask != null)
            {
                // Waits at most 2000 ms; if the worker is still busy, the task is neither disposed
                // nor cleared.
                bool completed = scriptWorkerTask.Wait(2000);
                if (completed)
                {
                    scriptWorkerTask.Dispose();
                    scriptWorkerTask = null;
                }
            }

            // Both events are reset once no worker remains, so the next StartObservation begins
            // with no pending signal; a worker still busy keeps its cancel signal.
            if (scriptWorkerTask == null)
            {
                newScriptRun.Reset();
                scriptRunCancelled.Reset();
            }

            Observables.Clear();
            experiment = null;
            isActivated = false;
            preScript = string.Empty;
            loopScript = string.Empty;
            postScript = string.Empty;
            // The AnalysisScript setter reads through feedbackLibrary, so it is only called while
            // one exists.
            if (feedbackLibrary != null)
            {
                AnalysisScript = null;
            }
            feedbackLibrary = null;
            scope = null;

        }

        internal void InitializeEngineEnvironment()
        {
            if (pythonEngine == null)
            {
                try
                {
                    // Any failure is logged and leaves the engine null, so a later call tries
                    // again and script runs are skipped in the meantime.
                    pythonEngine = Python.CreateEngine();
                }
                catch (Exception ex)
                {
                    userLog.WarnFormat("The experiment feedback script engine could not be created:\n{0}", ex.Message);
                }
            }

            if (string.IsNullOrEmpty(scriptHeader))
            {
                scriptHeader = GetScriptHeader();
            }

            // Created once and reused for every later experiment.
            if (runScriptTimer == null)
            {
                runScriptTimer = new Timer();
                runScriptTimer.Interval = 25;      // 25 ms delay
                // AutoReset is true, but the Elapsed handler stops the timer, so each start gives
                // a single tick.
                runScriptTimer.AutoReset = true;
                runScriptTimer.Elapsed += RunScriptTimer_Elapsed;
            }
        }

        private static string GetScriptHeader()
        {
            string pythonHeader =
@"
import clr
clr.AddReferenceByPartialName(""Zenlelio.Micro"")
# Zenlelio.Micro holds the acquisition engine and the devices as well

import Zenlelio.Micro
import Zenlelio.Micro.LM.AcquisitionEngine

from Zenlelio.Micro import TimeUnit, TimeUnitExtended
from Zenlelio.Micro.AcquisitionFeedback import *

DeviceNames = Zenlelio.Micro.Devices.ComponentIds
ParameterNames = Zenlelio.Micro.Devices.ParameterConstants
";
            return pythonHeader;
        }

        private static FeedbackObservable GetObservableInstance(string observableId)
        {
            FeedbackObservable observable = new FeedbackObservable(observableId);
            // The id prefix picks the source that builds the observable; an id matching no prefix
            // keeps the plain FeedbackObservable created above.
            if (observableId.StartsWith(ObservableMapping.Analysis))
            {
                // All analysis observables have been created before.
                throw new InvalidOperationException("You can't create an analysis observable this way.");
            }
            else if (observableId.StartsWith(ObservableMapping.Experiment))
            {
                observable = ExperimentFeedbackSource.GetObservableInstance(observableId);
            }
            else if (observableId.StartsWith(ObservableMapping.Environment))
            {
                observable = EnvironmentFeedbackSource.GetObservableInstance(observableId);
            }
            else if (observableId.StartsWith(ObservableMapping.Hardware))
            {
                observable = HardwareFeedbackSource.GetObservableInstance(observableId);
            }

            return observable;
        }

        private static void SetObservableInitialValue(
            ExperimentContext context, FeedbackObservable observable)
        {
            // Analysis, experiment and environment observables are matched by id prefix, hardware
            // ones by type; any other observable gets no initial value here.
            if (observable.Id.StartsWith(ObservableMapping.Analysis))
            {
                AnalysisFeedbackSource.SetObservableInitialValue(context, observable);
            }
            else if (observable.Id.StartsWith(ObservableMapping.Experiment))
            {
                ExperimentFeedbackSource.SetObservableInitialValue(context, observable);
            }
            else if (observable.Id.StartsWith(ObservableMapping.Environment))
            {
                EnvironmentFeedbackSource.SetObservableInitialValue(context, observable);
            }
            else if (observable is HardwareFeedbackObservable)
            {
                HardwareFeedbackSource.SetObservableInitialValue(context, observable);
            }
        }

        private static bool ContainObservable(string[] scripts, AnalysisFeedbackObservable observable)
        {
            // Both identifiers must appear, though they may be in different scripts; a script
            // naming only the feature keeps nothing.
            return scripts.Any(script => script.Contains(observable.Name.FeatureIdentifier)) &&
                scripts.Any(script => script.Contains(observable.Name.RegionClassIdentifier));
        }

        public void PrepareScriptVariables(ExperimentContext context)
        {
            // Fetches or creates the feedback setting on the experiment; the same setting is read
            // again in PrepareAnalysisScript.
            ExperimentFeedbackSetting expFeedbackSetting =
                context.Experiment.GetOrCreateAdditionalSetting<ExperimentFeedbackSetting>();

            // Disabled feedback clears the experiment reference and leaves scripts and observables
            // as they were.
            isActivated = expFeedbackSetting.UseExperimentFeedback;
            if (!isActivated)
            {
                experiment = null;
                return;
            }
            // The engine, header and timer are set up the first time feedback is active.
            if (pythonEngine == null)
            {
                InitializeEngineEnvironment();
            }
            experiment = context.Experiment;
            // Each script gets the header in front, so every run imports the platform types and
            // the AcquisitionFeedback namespace.
            preScript = scriptHeader + expFeedbackSetting.PreScript;
            loopScript = scriptHeader + expFeedbackSetting.LoopScript;
            postScript = scriptHeader + expFeedbackSetting.PostScript;

            // The order is pre, post, loop, and the results of NormalizeScripts are read back by
            // index in that same order.
            var scripts = new[] { PreScript, PostScript, LoopScript };

            // This removes the current AnalysisScript before we set and new one in the following call to 
            // PrepareAnalysisScript. See: PrepareAnalysisScript -> AnalysisScript = ...
            AnalysisScript = null;

            // After the null assignment has removed the analysis observables, this empties the
            // rest, so only observables from this preparation remain.
            Observables.Clear();

            // Assigns a new analysis script, which fills the dictionary with every analysis
            // observable it offers.
            PrepareAnalysisScript(experiment);

            // NormalizeScripts works with the analysis script just assigned, so it must come after
            // PrepareAnalysisScript.
            scripts = AnalysisObservableName.NormalizeScripts(scripts, AnalysisScript);

            preScript = scripts[0];
            postScript = scripts[1];
            loopScript = scripts[2];
            scope = null;

            // Not all observables will be used in the script, so the unused ones have to be removed.
            // Especially for the analysis observables we can't create them all. Only the ones required from 
            // the scripts are possible. Hence the 'analysis.simple_name_separated_with_underscores' is only
            // valid in a script if it points to an observable created from the analysis.

            var unusedObservables = from a in observables.Keys.ToArray().Select(
                key => new { key, observable = observables[key] as AnalysisFeedbackObservable })
                                    where a.observable != null
                                    where !ContainObservable(scripts, a.observable)
                                    select a.key;

            // Drops each analysis observable whose feature and region identifiers are not both
            // found in the scripts.
            foreach (string unusedObservable in unusedObservables)
            {
                observables.Remove(unusedObservable);
            }
            // Only analysis observables are in the dictionary at this point, so zero means the
            // scripts use no analysis value and the analysis script is dropped.
            if (Observables.Count == 0)
            {
                AnalysisScript = null;
            }

            // ReSharper disable ForCanBeConvertedToForeach
            for (int i = 0; i < ObservableMapping.ObservableIds.Count; i++)
            {
                string observableId = ObservableMapping.ObservableIds[i];
                // This is a plain substring test: any script text containing the id, comments
                // included, opens the observable and reads its initial value.
                if (scripts.Any(script => script.Contains(observableId)))
                {
                    var observable = OpenObservable(observableId);
                    SetObservableInitialValue(context, observable);
                }
            }
            // ReSharper restore ForCanBeConvertedToForeach
        }

        private FeedbackObservable OpenObservable(string observableId)
        {
            // Keeps an observable that is already registered, such as an analysis one, instead of
            // building a new instance.
            if (!Observables.ContainsKey(observableId))
            {
                Observables.Add(observableId, GetObservableInstance(observableId));
            }
            return Observables[observableId];
        }

        private void RunScriptTimer_Elapsed(object sender, EventArgs e)
        {
            // Stopping here turns the auto-reset timer into a one-shot delay.
            runScriptTimer.Stop();
            newScriptRun.Set();
        }

        private void RunScriptWorker()
        {
            try
            {
                bool runWorker = true;
                while (runWorker)
                {
                    WaitHandle[] handles = {
                       newScriptRun,
                       scriptRunCancelled
                   };

                    // When both events are set, the lower index wins, so a pending loop run
                    // happens before the worker stops.
                    int handleIndex = WaitHandle.WaitAny(handles);
                    switch (handleIndex)
                    {
                        case 0:
                            // Reset comes before the run so that a request arriving during the run
                            // is kept for the next pass.
                            newScriptRun.Reset();
                            RunScriptInternal(loopScript);
                            break;
                        case 1:
                            runWorker = false;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Script errors are caught inside RunScriptInternal, so this handles other
                // failures; after it the loop has ended and no loop runs happen until the next
                // StartObservation.
                userLog.WarnFormat("The experiment feedback script has a runtime error:\n{0}", ex.Message);
            }
        }

        private void RunScriptInternal(string pythonCode)
        {
            if (pythonEngine == null)
            {
                return;
            }
            // Inactive feedback runs nothing, even if script text is still set.
            if (string.IsNullOrEmpty(pythonCode) || !isActivated)
            {
                return;
            }

            lock (scriptLock)
            {
                // The scope is created on the first run and exposes the library to scripts under the
                // name ZenService.
                if (scope == null)
                {
                    scope = pythonEngine.CreateScope();
                    scope.SetVariable("ZenService", feedbackLibrary);
                }

                var changedObservables = observables.Values.Where(o => o.HasChanged).ToList();

                try
                {
                    // The script source is built from the text on every run; AutoDetect lets the
                    // engine choose how to parse it.
                    var source = pythonEngine.CreateScriptSourceFromString(pythonCode,
                       SourceCodeKind.AutoDetect);
                    source.Execute(scope);
                }
                catch (Exception ex)
                {
                    userLog.WarnFormat("The experiment feedback script has a runtime error:\n{0}", ex.Message);
                }

                // Flags set before the run are cleared after it, whether it succeeded or failed, so
                // the next run sees changes set since this one started.
                foreach (var observable in changedObservables)
                {
                    observable.HasChanged = false;
                }
            }
        }

        private void PrepareAnalysisScript(HardwareExperiment experiment)
        {
            // A new ImageAnalysisScript object is built on every preparation.
            var imageAnalysisScript = new ImageAnalysisScript();

            ExperimentFeedbackSetting expFeedbackSetting =
                experiment.GetOrCreateAdditionalSetting<ExperimentFeedbackSetting>();

            // Copy the analysis script and the interactive measurement setting. The analysis script 
            // should will be applied to all non interactive measurements.
            imageAnalysisScript.AnalysisSetting = expFeedbackSetting.AnalysisScript;
            // Interactive measurement settings come from the experiment itself rather than from
            // the feedback setting.
            imageAnalysisScript.InteractiveMeasurementSetting =
                AnalysisFeedbackHelper.GetInteractiveMeasurementSetting(experiment);

            // Goes through the setter, which rebuilds the analysis observables and passes the
            // script to the analysis source.
            AnalysisScript = imageAnalysisScript;
        }

    }
}
