/*
 * Keeps one shared registry of hardware actions and runs parameter groups through them. The
 * registry holds actions read from an XML configuration and a camera action built from the
 * installed cameras. Delayed calls to Perform collect groups in delayedExecutions, and a Now call
 * flushes them: later groups are merged into the first unless a merge-exclusion component is
 * involved, and the result is either performed or turned into a protocol. QueueAction feeds a list
 * guarded by actionQueueLock. A background thread started by Initialize starts queued entries on
 * tasks when no running entry shares their components, and a timer drops running entries that
 * exceed their action's timeout. Initialize must succeed before any Perform call, since the action
 * fields stay null until then.
 */

namespace Zenlelio.Micro.Hardware
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Timers;
    using Imaging;
    using Micro.Common;
    using Micro.Devices;
    using Micro.Diagnostics;
    using Micro.Scripting;
    using System.Threading;
    using System.Threading.Tasks;
    using Timer = System.Timers.Timer;

    /// <summary>
    /// Persistence works in one direction only: LoadFromXml reads definitions and SaveToXml throws.
    /// </summary>
    public class ActionManager : IXPersistable
    {
        #region Constructors

        /// <summary>
        /// Private, so the only instance comes from the Lazy field through Instance; the timer is
        /// created here but first started by Initialize.
        /// </summary>
        private ActionManager()
        {
            this.cleanupQueueTimer = new Timer();
            // With an interval of 1000 ms and AutoReset on, the cleanup handler runs about once a
            // second once started.
            this.cleanupQueueTimer.Interval = 1000;
            this.cleanupQueueTimer.Elapsed += this.CleanupQueueTimer_Elapsed;
            this.cleanupQueueTimer.AutoReset = true;

            this.IsApplyParameterWithoutTrigger = false;
            // A static property set from the instance constructor, so it takes effect when
            // Instance is first read.
            IsProtocolModeTemporarilySwitchedOff = false;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Lazy&lt;T&gt; with its default thread-safe mode creates exactly one ActionManager on
        /// first access, whichever thread asks first.
        /// </summary>
        public static ActionManager Instance
        {
            get { return Lazy.Value; }
        }

        public static bool IsProtocolModeTemporarilySwitchedOff { get; set; }

        public bool IsApplyParameterWithoutTrigger { get; set; }

        /// <summary>
        /// Returns the live list rather than a copy, so callers see the pruning done by Initialize
        /// and the clearing done by Uninitialize.
        /// </summary>
        public List<string> FactorOutExcludedComponents
        {
            get { return this.factorOutExcludedComponents; }
        }

        #endregion

        #region Public interface

        /// <summary>
        /// Runs in Now mode: the group is appended to any pending delayed groups of the same action
        /// and everything is flushed at once.
        /// </summary>
        public Pair<bool, ActionProtocolEntry> PerformExperimentAction(ParameterCollectionGroup parameterGroup, bool isProtocolMode = false)
        {
            return this.Perform(this.experimentAction, parameterGroup, null, isProtocolMode, Mode.Now);
        }

        /// <summary>
        /// In Delayed mode the group only waits in delayedExecutions until a later Now call or a
        /// call with a different action flushes it.
        /// </summary>
        public Pair<bool, ActionProtocolEntry> PerformExperimentAction(ParameterCollectionGroup parameterGroup, bool isProtocolMode, Mode mode)
        {
            return this.Perform(this.experimentAction, parameterGroup, null, isProtocolMode, mode);
        }

        /// <summary>
        /// A single collection is wrapped in a one-element group so it follows the same merge path.
        /// </summary>
        public Pair<bool, ActionProtocolEntry> PerformExperimentAction(ParameterCollection parameter, bool isProtocolMode, Mode mode)
        {
            return this.Perform(this.experimentAction, new ParameterCollectionGroup(parameter), null, isProtocolMode, mode);
        }

        /// <summary>
        /// Uses the action resolved from the BeforeTrackExperimentAction key, which is an empty
        /// ParallelAction when the configuration does not define it.
        /// </summary>
        public Pair<bool, ActionProtocolEntry> PerformBeforeTrackExperimentAction(ParameterCollectionGroup parameterGroup, bool isProtocolMode, Mode mode)
        {
            return this.Perform(this.beforeTrackExperimentAction, parameterGroup, null, isProtocolMode, mode);
        }

        public Pair<bool, ActionProtocolEntry> PerformAfterTrackExperimentAction(ParameterCollectionGroup parameterGroup, bool isProtocolMode, Mode mode)
        {
            return this.Perform(this.afterTrackExperimentAction, parameterGroup, null, isProtocolMode, mode);
        }

        /// <summary>
        /// Skips delayedExecutions and merging, and hands the request's group straight to the
        /// immediate action together with the original request.
        /// </summary>
        public bool PerformImmediateAction(ApplyParameterCollectionsAsyncRequest request)
        {
            if (request == null)
            {
                throw new NullReferenceException();
            }
            return this.immediateAction.Perform(request.ParameterGroup, request.OriginalRequest);
        }

        /// <summary>
        /// Protocol mode is always off here, so only the success flag of Perform is returned.
        /// </summary>
        public bool PerformImmediateAction(ParameterCollectionGroup parameterGroup, Mode mode)
        {
            return this.Perform(this.immediateAction, parameterGroup, null, false, mode).First;
        }

        /// <summary>
        /// Exact, case-sensitive string match against the ids read from MergeExclusions and kept by
        /// Initialize's pruning.
        /// </summary>
        public bool IsInMergeExclusionList(string componentID)
        {
            return this.mergeExclusionComponents.Contains(componentID);
        }

        /// <summary>
        /// Each call adds a new ComponentAction without checking for an existing one, so
        /// registering a component twice adds two entries.
        /// </summary>
        public void RegisterToGenericAction(IHardwareComponent hardwareComponent)
        {
            if (hardwareComponent == null)
            {
                throw new NullReferenceException();
            }
            this.genericAction.Actions.Add(new ComponentAction(hardwareComponent.ComponentId));
        }

        /// <summary>
        /// Top-level elements select the action type or fill one of three component id lists.
        /// Elements named "#comment" are skipped, and any other element name throws, which ends the
        /// load. Initialize catches that and fails.
        /// </summary>
        public void LoadFromXml(IXStorage st)
        {
            if (st == null)
            {
                throw new NullReferenceException();
            }

            foreach (var element in st.GetElements(null))
            {
                // A storage element that is not an XStorage makes this cast throw
                // InvalidCastException.
                var xst = (XStorage)element;
                ActionBase newAction = null;
                switch (xst.Name)
                {
                    case "ParallelAction":
                        newAction = new ParallelAction();
                        break;
                    case "SerialAction":
                        newAction = new SerialAction();
                        break;
                    case "ActionAsync":
                        newAction = new ActionAsync();
                        break;
                    case "ComponentAction":
                        newAction = new ComponentAction();
                        break;
                    // Only Component children with a non-empty Id attribute are kept, and a
                    // repeated Id is stored again, because these are plain lists.
                    case "MergeExclusions":
                        foreach (var childElement in xst.GetElements(null))
                        {
                            var childXst = (XStorage)childElement;
                            if (childXst.Name == "Component")
                            {
                                var componentId = childXst.GetAttributeValue("Id", string.Empty);
                                if (!string.IsNullOrEmpty(componentId))
                                {
                                    this.mergeExclusionComponents.Add(componentId);
                                }
                            }
                        }
                        break;
                    case "AllowInterrupt":
                        foreach (var childElement in xst.GetElements(null))
                        {
                            var childXst = (XStorage)childElement;
                            if (childXst.Name == "Component")
                            {
                                var componentId = childXst.GetAttributeValue("Id", string.Empty);
                                if (!string.IsNullOrEmpty(componentId))
                                {
                                    this.allowInterruptComponents.Add(componentId);
                                }
                            }
                        }
                        break;
                    case "ExcludeFromFactorOut":
                        foreach (var childElement in xst.GetElements(null))
                        {
                            var childXst = (XStorage)childElement;
                            if (childXst.Name == "Component")
                            {
                                var componentId = childXst.GetAttributeValue("Id", string.Empty);
                                if (!string.IsNullOrEmpty(componentId))
                                {
                                    this.factorOutExcludedComponents.Add(componentId);
                                }
                            }
                        }
                        break;
                    // Comment nodes arrive as elements with this name and are ignored.
                    case "#comment":
                        break;
                    default:
                        throw new InvalidOperationException("Unknown action: " + xst.Name);
                }
                if (newAction != null)
                {
                    // The new action fills itself from its own element through its IXPersistable
                    // implementation.
                    xst.LoadElementData(newAction as IXPersistable);
                    // Actions without a Name are dropped. A repeated Name makes Dictionary.Add
                    // throw ArgumentException, which aborts the remaining load.
                    if (!string.IsNullOrEmpty(newAction.Name))
                    {
                        this.actions.Add(newAction.Name, newAction);
                    }
                }
            }
        }

        public void SaveToXml(IXStorage st)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Internal interface

        /// <summary>
        /// Runs in this order: start the queue thread and the timer, build the camera action, load
        /// actions.xml, resolve the five top-level actions, attach genericAction, then Minimize,
        /// Compress and CollectComponentIds on each. The id lists are pruned last. Returning false
        /// leaves the thread and the timer running.
        /// </summary>
        internal bool Initialize()
        {
            Log.Debug("Initialize()");

            this.stopActionThread = false;
            var actionThread = new System.Threading.Thread(this.PerformActionQueue)
            {
                IsBackground = true,
                Name = "HW_PerformActionQueue"
            };
            actionThread.Start();
            // The thread also resets this event when it starts, so either reset marks the thread
            // as running before Uninitialize waits on it.
            this.actionThreadStopped.Reset();
            this.cleanupQueueTimer.Start();

            // Two passes over the component ids: the first counts cameras to size the array and
            // the second fills it. For example, five components of which two are cameras give an
            // array of length 2.
            var numberCameras = 0;

            foreach (var componentId in HardwareManager.Instance.HardwareComponentIds)
            {
                if (HardwareManager.Instance.HardwareComponentById(componentId) is ICameraComponent)
                {
                    numberCameras++;
                }
            }
            var componentActions = new ComponentAction[numberCameras];
            numberCameras = 0;
            foreach (var componentId in HardwareManager.Instance.HardwareComponentIds)
            {
                if (HardwareManager.Instance.HardwareComponentById(componentId) is ICameraComponent)
                {
                    componentActions[numberCameras] = new ComponentAction(componentId);
                    numberCameras++;
                }
            }
            var cameraAction = new ParallelAction(componentActions);
            cameraAction.Name = "cameraComponents";
            // Added under the key "CameraAction" before the file is read, so a configured action
            // with that Name would hit a duplicate key and fail the load.
            this.actions.Add("CameraAction", cameraAction);

            var path = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.ApplicationConfiguration);
            const string ActionsFileName = "actions.xml";
            var configPath = Path.Combine(path, ActionsFileName);
            // A missing file only logs a warning, and every later lookup then falls back to an
            // empty action.
            if (File.Exists(configPath))
            {
                try
                {
                    this.LoadFromXmlFile(configPath);
                }
                catch (Exception ex)
                {
                    UserLog.ErrorFormat("Initialization failed. Exception ({0}) while loading file: {1}", ex.Message, configPath);
                    return false;
                }
            }
            else
            {
                Log.WarnFormat("Initialize() Can't load file: {0}", configPath);
            }
            // For any key that was not loaded, GetActionByKey returns a fresh empty ParallelAction
            // instead of null, so a missing definition gives an action that does nothing.
            this.xyzComponentsAction = this.GetActionByKey("XyzComponents");
            this.experimentAction = this.GetActionByKey("ExperimentAction");
            this.immediateAction = this.GetActionByKey("ImmediateAction");
            this.beforeTrackExperimentAction = this.GetActionByKey("BeforeTrackExperimentAction");
            this.afterTrackExperimentAction = this.GetActionByKey("AfterTrackExperimentAction");

            if (this.experimentAction == null)
            {
                UserLog.ErrorFormat("Initialization failed. Can't load action 'ExperimentAction' from file: {0}", configPath);
                return false;
            }

            if (this.immediateAction == null)
            {
                UserLog.ErrorFormat("Initialization failed. Can't load action 'ImmediateAction' from file: {0}", configPath);
                return false;
            }

            if (this.xyzComponentsAction == null)
            {
                UserLog.ErrorFormat("Initialization failed. Can't load action 'XyzComponentsAction' from file: {0}", configPath);
                return false;
            }

            if (this.beforeTrackExperimentAction == null)
            {
                UserLog.ErrorFormat("Initialization failed. Can't load action 'beforeTrackExperimentAction' from file: {0}", configPath);
                return false;
            }

            if (this.afterTrackExperimentAction == null)
            {
                UserLog.ErrorFormat("Initialization failed. Can't load action 'afterTrackExperimentAction' from file: {0}", configPath);
                return false;
            }

            // genericAction can only be attached to list-type actions; a non-list experiment or
            // immediate action does not receive the registered components.
            var experimentListAction = this.experimentAction as ListAction;
            if (experimentListAction != null)
            {
                experimentListAction.Actions.Add(this.genericAction);
            }

            var immediateListAction = this.immediateAction as ListAction;
            if (immediateListAction != null)
            {
                immediateListAction.Actions.Add(this.genericAction);
            }

            // The five actions are treated alike: Minimize first, then Compress, then
            // CollectComponentIds, each done by the action classes themselves.
            this.experimentAction.Minimize();
            this.immediateAction.Minimize();
            this.xyzComponentsAction.Minimize();
            this.beforeTrackExperimentAction.Minimize();
            this.afterTrackExperimentAction.Minimize();

            this.experimentAction.Compress();
            this.immediateAction.Compress();
            this.xyzComponentsAction.Compress();
            this.beforeTrackExperimentAction.Compress();
            this.afterTrackExperimentAction.Compress();

            this.experimentAction.CollectComponentIds();
            this.immediateAction.CollectComponentIds();
            this.xyzComponentsAction.CollectComponentIds();
            this.beforeTrackExperimentAction.CollectComponentIds();
            this.afterTrackExperimentAction.CollectComponentIds();

            // Ids of components that are not present in the current hardware are dropped, so the
            // exclusion and interrupt checks only match installed components.
            this.mergeExclusionComponents.RemoveAll(entry => !HardwareManager.Instance.ContainsHardwareComponent(entry));
            this.allowInterruptComponents.RemoveAll(entry => !HardwareManager.Instance.ContainsHardwareComponent(entry));
            this.factorOutExcludedComponents.RemoveAll(entry => !HardwareManager.Instance.ContainsHardwareComponent(entry));

            return true;
        }

        /// <summary>
        /// Asks the queue thread to stop, waits at most 5000 ms for it, and then clears all
        /// registries and queues whether or not the thread has finished.
        /// </summary>
        internal void Uninitialize()
        {
            Log.Debug("Uninitialize()");
            this.stopActionThread = true;
            // The thread blocks on this event; without the Set it would only notice
            // stopActionThread after the next queue change.
            this.actionQueueChanged.Set();
            this.actionThreadStopped.WaitOne(5000);
            this.cleanupQueueTimer.Stop();
            this.actions.Clear();
            lock (this.actionQueueLock)
            {
                this.actionQueue.Clear();
            }
            this.delayedExecutions.Clear();
            this.mergeExclusionComponents.Clear();
            this.allowInterruptComponents.Clear();
            this.factorOutExcludedComponents.Clear();
        }

        /// <summary>
        /// The fallback action is created anew on each call and is never stored in the dictionary.
        /// </summary>
        internal ActionBase GetActionByKey(string key)
        {
            if (this.actions.ContainsKey(key))
            {
                return this.actions[key];
            }

            return new ParallelAction();
        }

        /// <summary>
        /// Queued entries with the same action and an equal parameter group are replaced by the new
        /// entry, which goes to the end. Running entries are never removed here.
        /// </summary>
        internal void QueueAction(ActionQueueEntry entry)
        {
            lock (this.actionQueueLock)
            {
                var removableEntries = new List<ActionQueueEntry>();
                foreach (var oldEntry in this.actionQueue)
                {
                    if (oldEntry.State == ActionQueueEntry.ActionState.Queued)
                    {
                        if (oldEntry.Action == entry.Action)
                        {
                            if (entry.ParameterGroup.IsEqual(oldEntry.ParameterGroup, true))
                            {
                                removableEntries.Add(oldEntry);
                            }
                        }
                    }
                }
                foreach (var removeEntry in removableEntries)
                {
                    this.actionQueue.Remove(removeEntry);
                }
                this.actionQueue.Add(entry);
                entry.State = ActionQueueEntry.ActionState.Queued;
            }
            // Set after leaving the lock, so the woken queue thread can take the lock at once.
            this.actionQueueChanged.Set();
        }

        /// <summary>
        /// Only entries still Queued count; a component used by a running entry is not reported.
        /// </summary>
        internal bool QueueContains(string componentId)
        {
            lock (this.actionQueueLock)
            {
                foreach (var entry in this.actionQueue)
                {
                    if (entry.State == ActionQueueEntry.ActionState.Queued)
                    {
                        if (entry.ParameterGroup.GetKeys().Exists(k => k == componentId))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Returns (false, null) for a null action, a null group in Delayed mode, or an empty group
        /// in Delayed mode. In Now mode a null or empty group only flushes what is pending.
        /// Otherwise the group is appended to the pending list, after flushing first if the pending
        /// entries belong to another action or request.
        /// </summary>
        private Pair<bool, ActionProtocolEntry> Perform(ActionBase action, ParameterCollectionGroup parameterGroup, ServiceRequest originalRequest, bool isProtocolMode, Mode mode)
        {
            if (action == null || ((parameterGroup == null && mode != Mode.Now) || (parameterGroup != null && parameterGroup.Count == 0 && mode == Mode.Delayed)))
            {
                return new Pair<bool, ActionProtocolEntry>(false, null);
            }

            // Because && binds tighter than ||, this reads as two cases: null group in Now mode,
            // or empty group in Now mode.
            if (parameterGroup == null && mode == Mode.Now ||
                 (parameterGroup != null && parameterGroup.Count == 0 && mode == Mode.Now))
            {
                return this.PerformDelayedExecutions(isProtocolMode);
            }

            // Unsupported components are only reported; they stay in the group and are still
            // passed to the action.
            var unsupportedComponents = string.Empty;
            foreach (var parameter in parameterGroup)
            {
                if (!HardwareManager.Instance.ContainsHardwareComponent(parameter.Id.Id))
                {
                    if (unsupportedComponents.Length == 0)
                    {
                        // For missing ids A and B the warning reads "'A', 'B' is not supported by
                        // current hardware."
                        unsupportedComponents = unsupportedComponents + "'" + parameter.Id + "'";
                    }
                    else
                    {
                        unsupportedComponents = unsupportedComponents + ", '" + parameter.Id + "'";
                    }
                }
            }

            if (unsupportedComponents.Length != 0)
            {
                UserLog.Warn(unsupportedComponents + " is not supported by current hardware.");
            }

            var first = new Pair<bool, ActionProtocolEntry>(true, null);
            var second = new Pair<bool, ActionProtocolEntry>(true, null);
            // Checking only the last pending entry is enough: any change of action or request
            // flushes the list first, so all pending entries share one action and request.
            if (this.delayedExecutions.Count > 0)
            {
                var otherPerformActionEntry = this.delayedExecutions[this.delayedExecutions.Count - 1];
                if (otherPerformActionEntry.Action != action || otherPerformActionEntry.OriginalRequest != originalRequest)
                {
                    first = this.PerformDelayedExecutions(isProtocolMode);
                }
            }
            // PerformActionEntry is a struct, so the list stores its own copy of this entry.
            var entry = new PerformActionEntry
                            {
                                Action = action,
                                ParameterGroup = parameterGroup,
                                OriginalRequest = originalRequest
                            };
            this.delayedExecutions.Add(entry);
            if (mode == Mode.Now)
            {
                second = this.PerformDelayedExecutions(isProtocolMode);
            }
            // In normal mode first.Second is always null, so the result is the Now flush, or
            // (true, null) in Delayed mode.
            if (first.Second == null)
            {
                return second;
            }
            // In protocol mode the earlier flush and the current one are reported together, in
            // that order, inside one serial protocol.
            if (isProtocolMode)
            {
                var actionProtocolSerial = new ActionProtocolSerial();
                actionProtocolSerial.Entries.Add(first.Second);
                actionProtocolSerial.Entries.Add(second.Second);
                return new Pair<bool, ActionProtocolEntry>(true, actionProtocolSerial);
            }
            return second;
        }

        /// <summary>
        /// Flushes the pending list and always leaves it empty. One entry is performed directly, or
        /// its protocol is built in protocol mode. Several entries are folded into the first one
        /// and performed, or protocolled, as one group.
        /// </summary>
        private Pair<bool, ActionProtocolEntry> PerformDelayedExecutions(bool isProtocolMode)
        {
            var actionProtocolSerial = isProtocolMode ? new ActionProtocolSerial() : null;
            if (this.delayedExecutions == null || this.delayedExecutions.Count == 0)
            {
                return new Pair<bool, ActionProtocolEntry>(false, null);
            }

            if (this.delayedExecutions.Count == 1)
            {
                var executableEntry1 = this.delayedExecutions[0];
                // The list is emptied before the action runs, so it stays empty even if Perform
                // throws.
                this.delayedExecutions.Clear();
                if (isProtocolMode)
                {
                    return new Pair<bool, ActionProtocolEntry>(true, executableEntry1.Action.BuildActionProtocol(executableEntry1.ParameterGroup));
                }
                return new Pair<bool, ActionProtocolEntry>(executableEntry1.Action.Perform(executableEntry1.ParameterGroup, executableEntry1.OriginalRequest), null);
            }
            // Later groups overwrite collections of the same component in the accumulated group
            // and add new ones. For example, pending {A:1, B:1} then {B:2, C:2} becomes one run
            // with A from the first group and B and C from the second.
            var performActionEntry = this.delayedExecutions[0];
            var keys1 = performActionEntry.ParameterGroup.GetKeys();
            for (var index = 1; index < this.delayedExecutions.Count; ++index)
            {
                var executableEntry2 = this.delayedExecutions[index];
                var keys2 = executableEntry2.ParameterGroup.GetKeys();
                // If either side holds a merge-exclusion component, the accumulated group runs
                // alone and the later entry starts a new accumulation. For example, with X
                // excluded, pending {A}, {X}, {B} gives three separate runs in that order.
                var hasMergeExclusion = false;
                for (var index2 = 0; index2 < keys2.Count && !hasMergeExclusion; ++index2)
                {
                    if (this.mergeExclusionComponents.Contains(keys2[index2]))
                    {
                        hasMergeExclusion = true;
                    }
                }
                for (var index2 = 0; index2 < keys1.Count && !hasMergeExclusion; ++index2)
                {
                    if (this.mergeExclusionComponents.Contains(keys1[index2]))
                    {
                        hasMergeExclusion = true;
                    }
                }
                if (hasMergeExclusion)
                {
                    if (isProtocolMode)
                    {
                        actionProtocolSerial.Entries.Add(performActionEntry.Action.BuildActionProtocol(performActionEntry.ParameterGroup));
                    }
                    else
                    {
                        performActionEntry.Action.Perform(performActionEntry.ParameterGroup, performActionEntry.OriginalRequest);
                    }
                    performActionEntry = this.delayedExecutions[index];
                    keys1 = performActionEntry.ParameterGroup.GetKeys();
                    continue;
                }
                for (var index2 = 0; index2 < keys2.Count; ++index2)
                {
                    var found = false;
                    var index3 = 0;
                    while (index3 < keys1.Count && !found)
                    {
                        if (keys2[index2] == keys1[index3])
                        {
                            found = true;
                        }
                        ++index3;
                    }
                    // Keys are strings, so they are turned back into component ids before Remove
                    // and Find.
                    var componentId = ComponentId.FromString(keys2[index2]);
                    if (found)
                    {
                        // The older collection is removed and the newer one added, so the replaced
                        // component moves to the end of the group.
                        performActionEntry.ParameterGroup.Remove(componentId);
                        var parameter = executableEntry2.ParameterGroup.Find(componentId);
                        parameter.Id = componentId;
                        performActionEntry.ParameterGroup.Add(parameter);
                    }
                    else
                    {
                        var parameter = executableEntry2.ParameterGroup.Find(componentId);
                        parameter.Id = componentId;
                        performActionEntry.ParameterGroup.Add(parameter);
                        // keys1 is refreshed only after an append; a replacement leaves the key
                        // set unchanged.
                        keys1 = performActionEntry.ParameterGroup.GetKeys();
                    }
                }
            }
            // In protocol mode nothing is performed, only protocols are built; in either mode this
            // path returns true whatever Perform reports.
            if (actionProtocolSerial != null)
            {
                actionProtocolSerial.Entries.Add(performActionEntry.Action.BuildActionProtocol(performActionEntry.ParameterGroup));
            }
            else
            {
                performActionEntry.Action.Perform(performActionEntry.ParameterGroup, performActionEntry.OriginalRequest);
            }

            this.delayedExecutions.Clear();
            return new Pair<bool, ActionProtocolEntry>(true, actionProtocolSerial);
        }

        #endregion

        /// <summary>
        /// Backing field for Instance; the constructor runs once, on first access.
        /// </summary>
        private static readonly Lazy<ActionManager> Lazy = new Lazy<ActionManager>(() => new ActionManager());

        #region Private types

        /// <summary>
        /// A pending Perform call: the action to run, its parameter group and the request it came
        /// from.
        /// </summary>
        private struct PerformActionEntry
        {
            internal ActionBase Action;
            internal ParameterCollectionGroup ParameterGroup;
            internal ServiceRequest OriginalRequest;
        }

        /// <summary>
        /// A leaf protocol entry carries one parameter collection; the list subclasses hold child
        /// entries instead and keep Parameters null.
        /// </summary>
        public class ActionProtocolEntry
        {
            public ActionProtocolEntry()
            {
                this.Parameters = null;
            }

            public ActionProtocolEntry(ParameterCollection parameters)
            {
                this.Parameters = parameters;
            }

            public ParameterCollection Parameters { get; private set; }
        }

        public class ActionProtocolList : ActionProtocolEntry
        {
            public List<ActionProtocolEntry> Entries
            {
                get
                {
                    return this.entries;
                }
            }

            private readonly List<ActionProtocolEntry> entries = new List<ActionProtocolEntry>();
        }

        /// <summary>
        /// Adds no members; the type alone tells a reader whether the child entries ran in sequence
        /// or in parallel.
        /// </summary>
        public class ActionProtocolSerial : ActionProtocolList
        {
            
        }

        public class ActionProtocolParallel : ActionProtocolList
        {
            
        }
        #endregion

        private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(ActionManager));

        private static readonly ILog2 UserLog = ServiceLog4NetWrapper.GetLogger(typeof(ActionManager));

        /// <summary>
        /// Keyed by each action's configured Name, plus "CameraAction" added by Initialize.
        /// </summary>
        private readonly Dictionary<string, ActionBase> actions = new Dictionary<string, ActionBase>();

        /// <summary>
        /// Guards actionQueue and the State of its entries, which callers, the queue thread, the
        /// timer and the worker tasks all touch.
        /// </summary>
        private readonly object actionQueueLock = new object();

        private readonly List<ActionQueueEntry> actionQueue = new List<ActionQueueEntry>();

        /// <summary>
        /// Set by queueing, completion and timeouts; the queue thread resets it after each wake.
        /// </summary>
        private readonly ManualResetEvent actionQueueChanged = new ManualResetEvent(false);

        /// <summary>
        /// Starts signaled, meaning no queue thread is running; the thread sets it again when its
        /// loop ends.
        /// </summary>
        private readonly ManualResetEvent actionThreadStopped = new ManualResetEvent(true);

        private readonly Timer cleanupQueueTimer;

        /// <summary>
        /// Groups waiting for the next flush; all of them share one action and one original
        /// request.
        /// </summary>
        private readonly List<PerformActionEntry> delayedExecutions = new List<PerformActionEntry>();

        private readonly List<string> mergeExclusionComponents = new List<string>();

        private readonly List<string> allowInterruptComponents = new List<string>();

        private readonly List<string> factorOutExcludedComponents = new List<string>();

        /// <summary>
        /// Filled by RegisterToGenericAction and attached to the experiment and immediate actions
        /// in Initialize.
        /// </summary>
        private readonly ParallelAction genericAction = new ParallelAction();

        private ActionBase xyzComponentsAction;

        private ActionBase experimentAction;

        private ActionBase immediateAction;

        private ActionBase beforeTrackExperimentAction;

        private ActionBase afterTrackExperimentAction;

        /// <summary>
        /// Volatile, so the queue thread sees the stop request written by Uninitialize on another
        /// thread.
        /// </summary>
        private volatile bool stopActionThread;

        #region Methods

        /// <summary>
        /// On each wake, every Queued entry is checked against every Running entry. A running entry
        /// that is a single interruptible component is interrupted and not treated as a conflict.
        /// Any shared component makes the queued entry wait. An entry without conflicts is marked
        /// Running at once, so later entries in the same pass treat it as active.
        /// </summary>
        private void PerformActionQueue()
        {
            this.actionThreadStopped.Reset();

            while (!this.stopActionThread)
            {
                this.actionQueueChanged.WaitOne();
                this.actionQueueChanged.Reset();
                lock (this.actionQueueLock)
                {
                    foreach (var nextEntry in this.actionQueue)
                    {
                        if (nextEntry.State != ActionQueueEntry.ActionState.Queued)
                        {
                            continue;
                        }

                        var needWait = false;

                        var nextEntryComponentIds = nextEntry.ParameterGroup.GetComponentIds();
                        foreach (var activeEntry in this.actionQueue)
                        {
                            if (activeEntry.State != ActionQueueEntry.ActionState.Running)
                            {
                                continue;
                            }

                            // Interrupt is called once for each queued entry checked in the pass,
                            // and such a running entry never blocks a queued one.
                            if (activeEntry.ParameterGroup.Count == 1 && this.allowInterruptComponents.Contains(activeEntry.ParameterGroup[0].Id.Id))
                            {
                                activeEntry.Action.Interrupt(activeEntry.ParameterGroup[0].Id.Id);
                                continue;
                            }

                            // A conflict is any component id present in both the running and the
                            // queued group.
                            var conflictComponentIds = activeEntry.ParameterGroup.GetKeys().FindAll(nextEntryComponentIds.Contains);
                            if (conflictComponentIds.Count == 0)
                            {
                                continue;
                            }

                            Log.WarnFormat("Conflict detected!");
                            Log.WarnFormat("  Queued entry component ids:");
                            foreach (var id in nextEntryComponentIds)
                            {
                                Log.WarnFormat("    {0}", id);
                            }
                            Log.WarnFormat("  Running component ids:");
                            foreach (var id in activeEntry.ParameterGroup.GetKeys())
                            {
                                Log.WarnFormat("    {0}", id);
                            }

                            needWait = true;
                            break;
                        }

                        if (!needWait)
                        {
                            // The task runs outside the lock; PerformActionQueueEntry takes the
                            // lock again to remove the entry when it is done.
                            var saveEntry = nextEntry;
                            nextEntry.State = ActionQueueEntry.ActionState.Running;
                            Task.Factory.StartNew(() => this.PerformActionQueueEntry(saveEntry));
                        }
                        else
                        {
                            // The entry stays Queued and is checked again on the next wake.
                            Log.WarnFormat("PerformActionQueue(): Action need to wait ... {0}", nextEntry.ToString());
                        }
                    }
                }
            }
            this.actionThreadStopped.Set();
        }

        /// <summary>
        /// Removes Running entries whose age, counted from CreationTime, exceeds the action's
        /// Timeout in milliseconds. For example, a Timeout of 3000 and an entry created 3.5 s ago
        /// means removal. The task keeps running and its own later removal then finds nothing to
        /// remove.
        /// </summary>
        private void CleanupQueueTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            var now = DateTime.UtcNow;
            var timeoutedItemList = new List<ActionQueueEntry>();
            lock (this.actionQueueLock)
            {
                foreach (var item in this.actionQueue)
                {
                    if (item.State == ActionQueueEntry.ActionState.Running)
                    {
                        var diff = now.Subtract(item.CreationTime);
                        if (diff.TotalMilliseconds > item.Action.Timeout)
                        {
                            Log.WarnFormat("CleanupQueueTimer_Elapsed(): TIMEOUT of action queue entry '{0}' after {1} seconds",
                                item.ToString(), item.Action.Timeout);
                            timeoutedItemList.Add(item);
                        }
                    }
                }
                foreach (var entry in timeoutedItemList)
                {
                    this.actionQueue.Remove(entry);
                }
                if (timeoutedItemList.Count > 0)
                {
                    // Wakes the queue thread so entries that were waiting on the removed ones can
                    // start.
                    this.actionQueueChanged.Set();
                }
            }
        }

        /// <summary>
        /// Runs on a worker task: performs the action without an original request, then removes the
        /// entry and wakes the queue thread.
        /// </summary>
        private void PerformActionQueueEntry(ActionQueueEntry entry)
        {
            entry.Action.Perform(entry.ParameterGroup, null);

            lock (this.actionQueueLock)
            {
                this.actionQueue.Remove(entry);
                this.actionQueueChanged.Set();
            }

            // Count is read after leaving the lock and is only used for the log message.
            if (this.actionQueue.Count == 0)
            {
                Log.DebugFormat("Async action '{0}' DONE", entry.Action.Name);
            }
            else
            {
                Log.DebugFormat("Async action '{0}' DONE, but still {1} entries in queue!", entry.Action.Name, this.actionQueue.Count);
            }
        }

        #endregion

        /// <summary>
        /// Delayed with an empty group returns false; Now with a null or empty group flushes the
        /// pending groups without adding one.
        /// </summary>
        public enum Mode
        {
            /// <summary>
            /// Wait for other parameter collections and execute all at once.
            /// </summary>
            Delayed,
            /// <summary>
            /// Trigger parameter collection for execution.
            /// </summary>
            Now,
        }
    }
}
