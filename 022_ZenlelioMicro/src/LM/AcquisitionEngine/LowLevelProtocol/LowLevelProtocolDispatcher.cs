/*
 * Turns an acquisition block's high-level protocol into a low-level trigger protocol, checks it
 * with per-component validators, and drives it on the protocol server through per-component
 * executers. InitializeHardware finds validators and executers once per process by attribute
 * reflection, links compound ones to their parents, and starts the client. CreateProtocol collects
 * the block's components and runs ValidationPhase and then SetupPhase, which builds the protocol
 * through BuildTaskList. RunProtocol then transfers the protocol, starts the executers, runs the
 * protocol and stops them. While it runs, server callbacks reach ProtocolExecutionEventOccurred
 * and are routed by recipient to stage moves, hardware-state caching, event markers or component
 * executers.
 */
using System;
using System.Collections.Generic;

using System.Linq;
using System.Threading;

using Zenlelio.Micro;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Hardware;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Cameras;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.AcquisitionEngine;

using Zenlelio.Micro.Components.RTServer;
using Zenlelio.Micro.Components.Mtb;


namespace Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol
{
    /// <summary>
    /// The intention of the LowLevelProtocolDispatcher is to manage the whole process about
    /// high level to low level protocol negotiation.
    /// </summary>
    public partial class LowLevelProtocolDispatcher
    {
        #region Public Fields
        private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(LowLevelProtocolDispatcher));
        #endregion Public Fields

        #region Private Fields
        /// <summary>
        /// Static, so one map is shared by every dispatcher and filled once by InitializeHardware
        /// for all components known to HardwareManager, keyed by component instance. A value can be
        /// null when the validator type matched but could not be created; CreateProtocol treats
        /// such a component as having no validator.
        /// </summary>
        private static Dictionary<IHardwareComponent, ILowLevelProtocolValidator> validators = null;
        /// <summary>
        /// Filled the same way as validators, but only usable executer instances are stored. Setup,
        /// start, stop, task building and fast-message routing all look up executers here by
        /// component instance.
        /// </summary>
        private static Dictionary<IHardwareComponent, ILowLevelProtocolExecuter> executers = null;

        /// <summary>
        /// Null means the client is not initialized; IsLowLevelProtocolClientInitialized,
        /// TransferProtocol and UninitializeLowLevelProtocolClient all decide on that.
        /// </summary>
        private ILowLevelProtocolManager lowLevelProtocolManager;

        private List<ParameterCollection> highLevelProtocolParameters;
        /// <summary>
        /// Main sequence of the built 'Tiles' protocol. SetupPhase registers it as subroutine
        /// 'XYSubRoutine', which is the fixed name that HighLevelProtocolUseSubProtocol tasks call.
        /// </summary>
        private LowLevelProtocolSequence stageSubSequence; // to integrate the xymotion task into the main sequence
        /// <summary>
        /// Set by ExecuteSelectedProtocol and read by the callbacks that run while the protocol
        /// executes, including the MoveXYZ thread and EventMarker handling. It keeps the context of
        /// the last run after that run ends.
        /// </summary>
        private ExperimentContext currentContext;


        // in the case of XYZ relative positioning, we need to reset the stages reference position after
        private ParameterCollectionGroup cachedHardwareState; // to integrate the xymotion task into the main sequence

        /// <summary>
        /// TimeStampLogger only for debugging purposes, to check timing of protocol events.
        /// </summary>
        private static TimeStampWriter timeStampLogger = new TimeStampWriter();

        /// <summary>
        /// For sequential images we need to insert additional protocol steps to check before accessing the next track.
        /// </summary>
        private LowLevelProtocolTaskList checkBeforeNextTrackTaskList = new LowLevelProtocolTaskList();

        /// <summary>
        /// All hardware components involved in the executing the protocol.
        /// Key = component.ComponentId
        /// </summary>
        private Dictionary<string, IHardwareComponent> hardwareComponents = new Dictionary<string, IHardwareComponent>();
        /// <summary>
        /// Executers confirmed for the current protocol, keyed by ComponentId. Holds each involved
        /// component's executer plus the parent executer of any compound executer.
        /// GetVerifiedExecuter looks here first, and the map is rebuilt each time CreateProtocol
        /// builds a new protocol.
        /// </summary>
        private Dictionary<string, ILowLevelProtocolExecuter> verifiedExecuters = new Dictionary<string, ILowLevelProtocolExecuter>();

        #endregion Private Fields

        #region Public Events

        /// <summary>
        /// Re-raised by OnProtocolRunStateChangedEvent whenever the protocol manager reports a
        /// run-state change while ExecuteSelectedProtocol is subscribed.
        /// </summary>
        public event System.EventHandler<ProtocolRunStateChangedEventArgs> ProtocolRunStateChangedEvent;

        #endregion

        #region Public Properties
        /// <summary>
        /// Property for TimeStampLogger to property eject it for emergency cases.
        /// </summary>
        public static TimeStampWriter TimeStampLogger
        {
            get
            {
                // The writer is static, so all dispatchers share one timestamp list and one output
                // file.
                return timeStampLogger;
            }
        }

        /// <summary>
        /// Non-null means a protocol has already been built, and CreateProtocol then reuses it
        /// without validating again. Reset or Initialize must clear it before a different block can
        /// be built.
        /// </summary>
        public LowLevelProtocolDescription ProtocolDescription
        {
            get;
            private set;
        }

        /// <summary>
        /// Created and set back to null together with ProtocolDescription.
        /// </summary>
        public LowLevelProtocolTasksDescription ProtocolTasksDescription
        {
            get;
            private set;
        }

        /// <summary>
        /// Messages from transfer, setup and run are appended with +=, so the text grows across
        /// calls. Only Initialize and Reset clear it.
        /// </summary>
        public String ErrorDescription
        {
            get;
            private set;
        }

        public bool IsLowLevelProtocolClientInitialized
        {
            get
            {
                // True once InitializeLowLevelProtocolClient has kept a manager whose
                // AutoInitialize succeeded; on failure the field is set back to null.
                if (lowLevelProtocolManager == null)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Replaced in CreateProtocol and again in ValidationPhase. CreateProtocol reads the
        /// overall calculated trigger mode from it, and SetupPhase reads the per-component entries.
        /// </summary>
        public LowLevelProtocolExperimentValidationInformation ValidationInformation
        {
            get;
            private set;
        }

        #endregion Public Properties


        #region Public Methods

        #region common
        public static ILowLevelProtocolValidator GetValidator(IHardwareComponent component)
        {
            // Returns null for a null component, before InitializeHardware has run, when no
            // validator type matched the component or its base types, and when creation of the
            // matching validator failed.
            if (component != null)
                if ((validators != null) && validators.ContainsKey(component))
                {
                    return validators[component];
                }
            return null;
        }
        public static ILowLevelProtocolExecuter GetExecuter(IHardwareComponent component)
        {
            // Returns null in the same cases as GetValidator, except failed creation, because
            // executers never stores null.
            if (component != null)
                if ((executers != null) && executers.ContainsKey(component))
                {
                    return executers[component];
                }
            return null;
        }

        /// <summary>
        /// Initialize the whole dispatcher
        /// </summary>
        public void Initialize()
        {
            Log.Debug("Initialize()");

            // Only clears the per-protocol results and forgets the manager. The static validator
            // and executer maps stay as they are, and the next InitializeLowLevelProtocolClient
            // fetches the manager again.
            ProtocolDescription = null;
            ProtocolTasksDescription = null;
            ErrorDescription = String.Empty;

            lowLevelProtocolManager = null;
        }
        #endregion

        #region validator and executers

        /// <summary>
        /// Initialize all hardware components which use a ILowLevelProtocolValidator or a ILowLevelProtocolExecuter interface.
        /// After the initialization is finished it initializes all variables.
        /// </summary>
        public void InitializeHardware()
        {
            #region validators

            // Discovery runs only while the map is null, so it happens once per process.
            // Components that HardwareManager reports later get no validator.
            if (validators == null)
            {
                validators = new Dictionary<IHardwareComponent, ILowLevelProtocolValidator>();

                // Returns every type carrying LowLevelProtocolValidatorAttribute; each attribute
                // names the full type name of the hardware component it handles.
                var validatorTypes = AssemblyAttributeReflector.Instance.GetTypesForAttribute(typeof(LowLevelProtocolValidatorAttribute));
                if (validatorTypes != null)
                {
                    foreach (var component in HardwareManager.Instance.HardwareComponents)
                    {
                        Type hardwareComponentType = component.GetType();

                        // in case we have derived components, we need to lookup the base classes too.
                        bool found = false;
                        // Walks from the concrete component type up the base-type chain and stops
                        // at the first level that has a matching attribute, so a validator for a
                        // derived type wins over one for its base. Example: component type D
                        // derives from B and only B has a validator, so D finds none and B
                        // matches.
                        while (hardwareComponentType != null && !found)
                        {
                            foreach (var typeInfo in validatorTypes.Values)
                            {
                                LowLevelProtocolValidatorAttribute attr = typeInfo.Attribute as LowLevelProtocolValidatorAttribute;
                                // The match compares full type-name strings only, not Type
                                // identity.
                                if (attr != null && attr.FullHardwareComponentTypeName == hardwareComponentType.FullName)
                                {
                                    // The component is passed as the single constructor argument.
                                    ILowLevelProtocolValidator instance = typeInfo.CreateInstance(new object[] { component }) as ILowLevelProtocolValidator;
                                    if (instance == null)
                                    {
                                        Log.WarnFormat("Can't instanciate validator for {0}", hardwareComponentType.FullName);
                                    }

                                    // The instance is stored even when it is null, so the
                                    // component counts as handled and the base-type search stops
                                    // here.
                                    validators.Add(component, instance);
                                    found = true;
                                    break;
                                }
                            }

                            // Move one level up. System.Object has a null BaseType, which ends the
                            // loop when no level matched.
                            hardwareComponentType = hardwareComponentType.BaseType;
                        }
                    }
                }

                // now we have to setup the dependencies, in order to accord hardware structure with low level protocol structure
                // needed, because some devices may have other devices nested, others need to be triggered by other devices
                foreach (KeyValuePair<IHardwareComponent, ILowLevelProtocolValidator> entry in validators)
                {
                    // This second pass runs after every validator exists, so finding a parent does
                    // not depend on dictionary order. A compound validator requires its component
                    // to have a ParentComponent, and that parent must have a validator; otherwise
                    // initialization throws NotSupportedException.
                    if (entry.Value is LowLevelProtocolCompoundValidator)
                    {
                        if (entry.Key.ParentComponent == null)
                        {
                            throw new System.NotSupportedException(
                                "Component assigned to a LowLevelProtocolCompoundValidator needs to have a ParentComponent!");
                        }

                        if (validators.ContainsKey(entry.Key.ParentComponent))
                        {
                            (entry.Value as LowLevelProtocolCompoundValidator).ParentValidator =
                                validators[entry.Key.ParentComponent];
                        }
                        else
                        {
                            throw new System.NotSupportedException(
                            "ParentComponents needs to have a LowLevelProtocolValidator!");
                        }
                    }
                }
            }
            #endregion

            #region executers

            // Same discovery as for validators, but a failed creation or an instance without the
            // interface is logged and not stored.
            if (executers == null)
            {
                executers = new Dictionary<IHardwareComponent, ILowLevelProtocolExecuter>();

                var executerTypes = AssemblyAttributeReflector.Instance.GetTypesForAttribute(typeof(LowLevelProtocolExecuterAttribute));
                if (executerTypes != null)
                {
                    foreach (var component in HardwareManager.Instance.HardwareComponents)
                    {
                        Type hardwareComponentType = component.GetType();

                        // in case we have derived components, we need to lookup the base classes too.
                        bool found = false;
                        while (hardwareComponentType != null && !found)
                        {
                            foreach (var typeInfo in executerTypes.Values)
                            {
                                LowLevelProtocolExecuterAttribute attr = typeInfo.Attribute as
                                    LowLevelProtocolExecuterAttribute;
                                if (attr != null && attr.FullHardwareComponentTypeName ==
                                    hardwareComponentType.FullName)
                                {
                                    object instance = typeInfo.CreateInstance(new object[] { component });
                                    // When the matching type gives null or lacks the interface,
                                    // the inner loop is left with found still false, so the search
                                    // goes on with the base type.
                                    if (instance != null)
                                    {
                                        ILowLevelProtocolExecuter executer = instance as ILowLevelProtocolExecuter;
                                        if (executer != null)
                                        {
                                            executers.Add(component, executer);
                                            found = true;
                                            break;
                                        }
                                        else
                                        {
                                            Log.WarnFormat(
                                                "instanciated executer {0} for {1} has no ILowLevelProtocolExecuter interface!",
                                                instance.ToString(), hardwareComponentType.FullName);
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        Log.WarnFormat("Can't instanciate executer for {0}", hardwareComponentType.FullName);
                                    }
                                    break;
                                }
                            }

                            hardwareComponentType = hardwareComponentType.BaseType;
                        }
                    }
                }

                // now we have to setup the dependencies, in order to accord hardware structure with low level protocol structure
                // needed, because some devices may have other devices nested, others need to be triggered by other devices
                foreach (KeyValuePair<IHardwareComponent, ILowLevelProtocolExecuter> entry in executers)
                {
                    // Links compound executers to their parent's executer under the same rules as
                    // compound validators. The link is needed later, because CreateProtocol also
                    // verifies the parent's executer through it.
                    if (entry.Value is LowLevelProtocolCompoundExecuter)
                    {
                        if (entry.Key.ParentComponent == null)
                        {
                            throw new System.NotSupportedException(
                                "Component assigned to a LowLevelProtocolCompoundExecuter needs to have a ParentComponent!");
                        }

                        if (executers.ContainsKey(entry.Key.ParentComponent))
                        {
                            (entry.Value as LowLevelProtocolCompoundExecuter).ParentExecuter =
                                executers[entry.Key.ParentComponent];
                        }
                        else
                        {
                            throw new System.NotSupportedException(
                            "ParentComponents needs to have a LowLevelProtocolExecuter!");
                        }
                    }
                }
            }

            #endregion

            //initialize LowLevelProtocol Client here, because before valid Hardware Components are not available
            InitializeLowLevelProtocolClient();
        }

        /// <summary>
        /// Uninitialize the whole dispatcher
        /// </summary>
        public void Uninitialize()
        {
            Log.Debug("Uninitialize()");

            // Only the client is released; the static validator and executer maps stay for the
            // next InitializeHardware.
            UninitializeLowLevelProtocolClient();
        }

        /// <summary>
        /// Reset all variables that needs to reinitialized before starting an new protocol run sequence.
        /// </summary>
        public void Reset()
        {
            Log.Debug("Reset()");

            // Clearing ProtocolDescription makes the next CreateProtocol build a fresh protocol.
            // hardwareComponents, verifiedExecuters and ValidationInformation keep their values
            // until that happens.
            ProtocolDescription = null;
            ProtocolTasksDescription = null;
            ErrorDescription = String.Empty;
        }
        #endregion

        #region low level protocol client

        /// <summary>
        /// Initialize LowLevelProtocol Client.
        /// </summary>
        /// <returns></returns>
        public bool InitializeLowLevelProtocolClient()
        {
            // Repeated calls return true without touching the manager.
            if (!IsLowLevelProtocolClientInitialized)
            {
                lowLevelProtocolManager = LowLevelProtocolManager.Instance;
                if (lowLevelProtocolManager != null)
                {
                    if (lowLevelProtocolManager.AutoInitialize())
                    {
                        return true;
                    }
                    else
                    {
                        // Forgets the manager so that a later call retries AutoInitialize.
                        lowLevelProtocolManager = null;
                    }
                }
                Log.Error("InitializeLowLevelProtocolClient(): failed to initialize lowLevelProtocolClient!");
                return false;
            }
            else
            {
                return true;
            }
        }

        public bool UninitializeLowLevelProtocolClient()
        {
            // Always returns true; it does nothing when no manager is held.
            if (IsLowLevelProtocolClientInitialized)
            {
                lowLevelProtocolManager.Uninitialize();
                lowLevelProtocolManager = null;
            }
            return true;
        }
        #endregion

        #region validation and protocol execution

        public bool CreateProtocol(ExperimentContext context, LowLevelProtocolExperimentInformation information)
        {
            Log.Debug("CreateProtocol()");

            // Only acquisition blocks are supported; any other block returns false without adding
            // user information.
            AcquisitionBlockData block = context.ExperimentBlock as AcquisitionBlockData;
            if (block == null)
            {   // should not happen
                return false;
            }
            #region Build low level protocol

            // A protocol built earlier is reused as it is: component checks, validation and setup
            // are skipped, and only the state-helper setup below runs again.
            if (ProtocolDescription != null)
            {
                Log.Info("CreateProtocol(): Low level protocol already available ... ");
            }
            else
            {
                // clear old data
                if (block.ProtocolDescription() == null
                  || !block.ProtocolDescription().Protocols.ContainsKey("Main"))
                {
                    // 'Main' is required because SetupPhase builds the executed protocol from it;
                    // a 'Tiles' protocol is optional.
                    Log.WarnFormat("CreateProtocol(): No 'main' high level protocol available!");
                    information.AddInformation(UserInformationType.Error, "No 'main' high level protocol available!");
                    return false;
                }

                this.highLevelProtocolParameters = block.ProtocolDescription().Parameters;

                // The per-protocol component maps are rebuilt from scratch for this block.
                this.hardwareComponents.Clear();
                this.verifiedExecuters.Clear();

                this.ProtocolDescription = new LowLevelProtocolDescription();
                this.ProtocolTasksDescription = new LowLevelProtocolTasksDescription();
                this.ErrorDescription = String.Empty;

                this.ValidationInformation = new LowLevelProtocolExperimentValidationInformation();

                // setup necessary components and check
                this.SetContext(context);
                // Missing components, validators and executers are all collected into one message,
                // so the user sees every problem at once instead of only the first.
                String errorDescript = String.Empty;
                // get all involved hardware components ...
                foreach (String id in block.ProtocolDescription().HardwareComponentIds)
                {
                    Log.Debug("CreateProtocol(): involved component: " + id);

                    // 1. check if needed components are there ...
                    if (HardwareManager.Instance.ContainsHardwareComponent(id))
                    {
                        // The component is recorded even when its validator or executer turns out
                        // to be missing, because any collected error makes the method return false
                        // before these maps are used.
                        IHardwareComponent component = HardwareManager.Instance.HardwareComponentById(id);
                        this.hardwareComponents.Add(id, component);

                        // 2. check if needed components have an validator and an executer
                        if (!validators.ContainsKey(component) || (validators[component] == null))
                        {                                       // do we have a real dependency only based on hardware components?
                            errorDescript += String.Format("No protocol validator available for component '{0}'.\n", id);
                        }

                        ILowLevelProtocolExecuter currentExecuter;
                        if (executers.TryGetValue(component, out currentExecuter) && (currentExecuter != null))
                        {
                            // A component can be reached twice, once listed directly and once as a
                            // compound's parent, hence the ContainsKey guards.
                            if (!this.verifiedExecuters.ContainsKey(component.ComponentId))
                            {
                                this.verifiedExecuters.Add(component.ComponentId, currentExecuter);
                            }

                            // For a compound executer the parent's executer is verified as well.
                            // Fast messages addressed to the parent's ComponentId then resolve
                            // directly, without the unverified fallback in GetVerifiedExecuter.
                            LowLevelProtocolCompoundExecuter currentCompoundExecuter = currentExecuter as LowLevelProtocolCompoundExecuter;
                            if (currentCompoundExecuter != null)
                            {
                                LowLevelProtocolExecuterBase currentBaseExecuter = currentCompoundExecuter.ParentExecuter as LowLevelProtocolExecuterBase;
                                if (currentBaseExecuter != null)
                                {
                                    IHardwareComponent parentComponent = currentBaseExecuter.Component;

                                    if (parentComponent != null && !this.verifiedExecuters.ContainsKey(parentComponent.ComponentId))
                                    {
                                        this.verifiedExecuters.Add(parentComponent.ComponentId, currentBaseExecuter);
                                    }
                                }
                            }
                        }
                        else
                        {                                       // do we have a real dependency only based on hardware components?
                            errorDescript += String.Format("No protocol executer available for component '{0}'.\n", id);
                        }
                    }
                    else // 3. ... an if not end the deal
                    {
                        errorDescript += String.Format("Component '{0}' is not available.\n", id);
                    }
                }
                // Any collected problem stops creation before validation. Clearing
                // ProtocolDescription makes the next call start over instead of reusing a partial
                // protocol.
                if (!String.IsNullOrEmpty(errorDescript))
                {
                    Log.WarnFormat("CreateProtocol(): {0}", errorDescript);

                    information.AddInformation(UserInformationType.Error, errorDescript);
                    this.ProtocolDescription = null;
                    this.ProtocolTasksDescription = null;
                    return false;
                }

                // verify all components on protocols
                if (!this.ValidationPhase(context))
                {
                    // Validation failed. The details are in ValidationInformation, which
                    // ValidationPhase may already have sent to the requester.
                    this.ProtocolDescription = null;
                    this.ProtocolTasksDescription = null;
                    return false;
                }

                // Only Fast and Normal can be set up. Any other calculated mode, such as Reading
                // or None, ends creation with a log entry only and no user information.
                ExperimentTriggerMode triggerMode = ValidationInformation.CalculatedTriggerMode;
                if (triggerMode != ExperimentTriggerMode.Fast
                  && triggerMode != ExperimentTriggerMode.Normal
                  )
                {
                    Log.WarnFormat("CreateProtocol(): Validation has calculated an unsupported fast triggermode: {0}", triggerMode.ToString());

                    this.ProtocolDescription = null;
                    this.ProtocolTasksDescription = null;
                    return false;
                }
                // setup low level protocol
                if (!this.SetupPhase(context, information))
                {
                    this.ProtocolDescription = null;
                    this.ProtocolTasksDescription = null;
                    return false;
                }
            }
            #endregion
            // Runs for reused and newly built protocols alike, but only for blocks that are really
            // executed and whose context provides an ExperimentStateHelper. The method returns
            // true in either case.
            if (block.IsReallyExecuted && context.Get<ExperimentStateHelper>() != null)
            {   // only necessary for really executed blocks...
                context.Get<ExperimentStateHelper>().Setup(block.ProtocolDescription());
            }
            else
            {
                Log.Warn("CreateProtocol(): No experiment context or experiment state helper available ... skip image ...");
            }

            return true;
        }

        /// <summary>
        /// This function creates the whole protocol and runs it
        /// </summary>
        /// <param name="context"></param>
        /// <param name="information"></param>
        /// <returns></returns>
        public bool RunProtocol(ExperimentContext context, LowLevelProtocolExperimentInformation information)
        {
            // ret becomes true only when transfer, executer start and the run itself all succeed.
            // prepared records that PrepareTriggeredDevices was called, which is what makes the
            // finally block stop the executers.
            bool ret = false;
            bool prepared = false;

            Log.Debug("RunProtocol()");
            ServiceManager.Instance.LogTiming("LowLevelProtocolDispatcher.RunProtocol()");

            // Each step runs only if the previous one succeeded: the protocol is on the server and
            // selected before any executer starts, and every executer is started before the run
            // begins.
            try
            {
                // run protocol ...
                if (this.TransferProtocol(information))
                {
                    // after protocol is finished we are starting a new image
                    //   => so the triggered devices are no longer initiated
                    //   => startup complete (also stopping)
                    if (this.PrepareTriggeredDevices(information))
                    {
                        prepared = true;
                        ret = this.ExecuteSelectedProtocol(context, information);
                    }
                    else
                    {
                        prepared = true;
                    }
                }
            }
            catch (Exception e)
            {
                // An exception from transfer, start or run is appended to ErrorDescription and
                // reported to the user as an error.
                string error = "Protocol execution caused uncaught exception: " + e.Message;
                Log.Error("RunProtocol(): " + error);
                ErrorDescription += e.Message;
                information.AddInformation(UserInformationType.Error, error);
                ret = false;

                if (prepared)
                {
                    this.RestoreTriggeredDevices(information);
                }
            }
            finally
            {
                // The executers are stopped here on every path once PrepareTriggeredDevices has
                // been called, whether the run succeeded, failed or threw.
                if (prepared)
                {   // stop triggered devices ...
                    if (!ret)
                    {
                        ret = this.RestoreTriggeredDevices(information);
                    }
                    else
                    {   // skip evaluation of RestrieTriggeredDevices uncritical .. except logging
                        this.RestoreTriggeredDevices(information);
                    }
                }
            }

            return ret;
        }

        public bool PrepareTriggeredDevices(LowLevelProtocolExperimentInformation information)
        {
            // Every involved component is started even after a failure, so all start problems get
            // reported. If any failed, all of them are then stopped, including those that never
            // started.
            bool error = false;
            Log.Debug("PrepareTriggeredDevices()");

            ServiceManager.Instance.LogTiming("LowLevelProtocolDispatcher.PrepareTriggeredDevices()");

            foreach (var component in hardwareComponents.Values)
            {
                // A component without an executer counts as an error; CreateProtocol already
                // rejects such components for the listed ids.
                if (executers.ContainsKey(component))
                {
                    try
                    {
                        String description;
                        if (!executers[component].Start(out description))
                        {
                            Log.Error("PrepareTriggeredDevices(): Component '" + component.ComponentId + "' Start() returns false!");
                            // A false Start reports the executer's own Information, while an
                            // exception is reported with its message.
                            information.AddComponentInformation(executers[component].Information);
                            error = true;
                        }
                    }
                    catch (Exception e)
                    {
                        String description = "Preparing triggered devices caused exception: " + e.Message;
                        Log.Error("PrepareTriggeredDevices(): " + description);
                        ErrorDescription += e.Message;
                        information.AddInformation(UserInformationType.Error, description);
                        error = true;
                    }
                }
                else
                {
                    Log.ErrorFormat("PrepareTriggeredDevices(): No executer available for '{0}'!", component.ComponentId);
                    error = true;
                }
            }

            if (error)
            {
                // Stops all involved components when any of them failed to start.
                this.RestoreTriggeredDevices(information);
            }

            return !error;
        }

        public bool TransferProtocol(LowLevelProtocolExperimentInformation information)
        {
            Log.Debug("TransferProtocol()");
            try
            {
                // Only a protocol built by CreateProtocol can be sent. After Reset or a failed
                // creation the user gets 'No high level protocol available'.
                if (ProtocolDescription != null && ProtocolDescription.Protocol != null)
                {
                    if (IsLowLevelProtocolClientInitialized)
                    {
                        // Add uploads the protocol, and Select makes it the one that
                        // RunLowLevelProtocol runs, looked up by Name, which BuildLowLevelProtocol
                        // sets to 'Experiment'.
                        if (lowLevelProtocolManager.AddLowLevelProtocol(ProtocolDescription.Protocol))
                        {
                            if (lowLevelProtocolManager.SelectLowLevelProtocol(ProtocolDescription.Protocol.Name))
                            {
                                return true;
                            }
                            else
                            {
                                string msg = "Failed to select low level protocol '" + ProtocolDescription.Protocol.Name + "' on protocol server side!";
                                ErrorDescription += "\n" + msg;
                                information.AddInformation(UserInformationType.Error, msg);
                            }
                        }
                        else
                        {
                            string msg = "Failed to transfer low level protocol '" + ProtocolDescription.Protocol.Name + "' to protocol server!";
                            ErrorDescription += "\n" + msg;
                            information.AddInformation(UserInformationType.Error, msg);
                        }
                    }
                    else
                    {
                        string msg = "Failed to initialize protocol server!";
                        ErrorDescription += "\n" + msg;
                        information.AddInformation(UserInformationType.Error, msg);
                    }
                }
                else
                {
                    Log.WarnFormat("TransferProtocol(): No high level protocol available!");
                    information.AddInformation(UserInformationType.Error, "No high level protocol available!");
                }
            }
            catch (Exception e)
            {
                string error = "Transferring protocol caused exception: " + e.Message;
                Log.Error("TransferProtocol(): " + error);
                ErrorDescription += e.Message;
                information.AddInformation(UserInformationType.Error, error);
            }
            // Reached on every failure path, including exceptions, each of which has already added
            // its message.
            return false;
        }

        public bool ExecuteSelectedProtocol(ExperimentContext context, LowLevelProtocolExperimentInformation information)
        {
            bool error = false;
            System.EventHandler events = null;

            Log.Debug("ExecuteSelectedProtocol()");
            ServiceManager.Instance.LogTiming("LowLevelProtocolDispatcher.ExecuteSelectedProtocol()");

            try
            {
                // Stored for the callbacks that run while RunLowLevelProtocol is in progress; this
                // field is their only way to reach the context.
                currentContext = context;

                // Clears the shared timestamp list. StopLogging at the end writes the CSV if at
                // least two stamps came in meanwhile.
                timeStampLogger.StartLogging();

                LowLevelProtocolFeedbackContainer feedback = new LowLevelProtocolFeedbackContainer();
                // Subscribed just around the blocking run call and removed right after it, so
                // state changes and fast messages reach this dispatcher only while its protocol
                // runs.
                events = new EventHandler(ProtocolExecutionEventOccurred);
                lowLevelProtocolManager.ExecutionEvent += events;

                // When the call returns, feedback carries an overall level and description plus
                // the individual server messages.
                error = !(lowLevelProtocolManager.RunLowLevelProtocol(false, ref feedback));

                lowLevelProtocolManager.ExecutionEvent -= events;

                // A level above Warning counts as a failure only while the manager is not stopping
                // the protocol. During a stop the result depends only on the run call's return
                // value.
                if (feedback.Level > LowLevelProtocolFeedback.FeedbackLevel.Warning)
                {
                    if (!lowLevelProtocolManager.IsProtocolStopping)
                    {
                        String error1 = "Protocol failed with error '" + feedback.Description + "' on protocol server side!";
                        ErrorDescription += "\n" + error1;

                        foreach (LowLevelProtocolFeedback container in feedback)
                        {
                            information.AddInformation(container);
                        }
                        error = true;
                    }
                }
                else if (feedback.Level > LowLevelProtocolFeedback.FeedbackLevel.OK)
                {
                    // A warning from the server also makes the method return false, even though it
                    // is reported to the user at Warning level.
                    String warning = "Protocol ended with warning '" + feedback.Description + "' on protocol server side!";
                    ErrorDescription += "\n" + warning;
                    information.AddInformation(UserInformationType.Warning, warning);
                    error = true;
                }

                // Not reached on an exception; the timestamps then stay in the list until the next
                // StartLogging.
                timeStampLogger.StopLogging();
            }
            catch (Exception e)
            {
                string error1 = "Protocol execution caused exception: " + e.Message;
                Log.Error("ExecuteSelectedProtocol(): " + error1);
                ErrorDescription += e.Message;
                information.AddInformation(UserInformationType.Error, error1);
                error = true;

                // The normal path has already removed the handler; this removes it when an
                // exception came earlier.
                if (events != null)
                {
                    lowLevelProtocolManager.ExecutionEvent -= events;
                    events = null;
                }
            }
            return !error;
        }

        public bool RestoreTriggeredDevices(LowLevelProtocolExperimentInformation information)
        {
            // Stops every involved component without stopping at a failure, and collects each
            // failing executer's Information for the user.
            bool error = false;

            Log.Debug("RestoreTriggeredDevices()");

            ServiceManager.Instance.LogTiming("LowLevelProtocolDispatcher.RestoreTriggeredDevices()");

            foreach (var component in hardwareComponents.Values)
            {
                if (!executers[component].Stop())
                {
                    Log.Warn("RestoreTriggeredDevices(): Component '" + component.ComponentId + "' Stop() failed!");
                    information.AddComponentInformation(executers[component].Information);
                    error = true;
                }
            }

            return !error;
        }

        #endregion fast data distribution

        #region protocol execution event handling

        public void OnProtocolRunStateChangedEvent(ProtocolRunStateChangedEventArgs e)
        {
            // The handler is copied to a local first, so a subscriber removed between the null
            // check and the call cannot lead to a call on null.
            EventHandler<ProtocolRunStateChangedEventArgs> args = ProtocolRunStateChangedEvent;
            if (null != args)
            {
                args(this, e);
            }
            else
            {
                Log.WarnFormat("OnProtocolRunStateChangedEvent(): ProtocolRunStateChangedEvent - event not linked!");
            }
        }

        /// <summary>
        /// Observer, to observe protocol execution state changes and if data from embedded code arrives.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void ProtocolExecutionEventOccurred(object sender, EventArgs e)
        {
            // State changes are checked independently of the fast-data branches below; of those
            // two, only one applies to a given event.
            if (e is ProtocolRunStateChangedEventArgs)
            {   // state changed
                ProtocolRunStateChangedEventArgs args = (ProtocolRunStateChangedEventArgs)e;
                if (args != null)
                {
                    Log.Debug("ProtocolExecutionEventOccurred(): protocol state has changed to '" + args.ProtocolState.ToString() + "'.");

                    this.OnProtocolRunStateChangedEvent(args);
                }
            }
            if (e is LowLevelProtocolManager.ExecutionFastDataReceivedEventArgs)
            {   // fast data pass through
                LowLevelProtocolManager.ExecutionFastDataReceivedEventArgs args = (LowLevelProtocolManager.ExecutionFastDataReceivedEventArgs)e;
                if (args != null)
                {
                    ProcessFastDataReceivedFromProtocolManager(args.Recipient, args.DataKey, args.Data);
                }
            }
            else if (e is LowLevelProtocolManager.ExecutionFastVariablesReceivedEventArgs)
            {   // structured fast data pass through
                LowLevelProtocolManager.ExecutionFastVariablesReceivedEventArgs args = (LowLevelProtocolManager.ExecutionFastVariablesReceivedEventArgs)e;
                if (args != null)
                {
                    // ToStringEx is only built when debug logging is on.
                    if (Log.IsDebugEnabled)
                    {
                        Log.Debug("ProtocolExecutionEventOccurred(): Received fast variables: " + args.ToStringEx());
                    }

                    ProcessFastVariablesReceivedFromProtocolManager(args);
                }
            }
        }

        // process fast 'string' message from trigger protocol
        public void ProcessFastDataReceivedFromProtocolManager(string recipient, string dataKey, string data)
        {
            Log.DebugFormat("ProcessFastDataReceivedFromProtocolManager(): received fast message from '" + recipient + "' with key: '" + dataKey + "' and data: '" + data + "'!");

            // Recipients are matched by exact, case-sensitive name. The four fixed names are those
            // BuildTaskList puts into its send-data commands; any other recipient is treated as a
            // component id.
            if (recipient == "MoveXYZ")
            {
                // start callback thread and execute ActionManager operation
                Thread callbackThread = new Thread(new ParameterizedThreadStart(ProcessMovingThread));
                // The move runs on its own thread so this handler returns at once. The thread
                // answers on the 'MoveXYZ' channel when it is done, which completes the protocol's
                // matching receive command.
                callbackThread.Start(new Tuple<string, string>(dataKey, data));
            }
            else if (recipient == "RetrieveHardwareState")
            {
                // security check => no hardware state available ... 
                // then tell the low level protocol that we can't do it so it can't returning from calling positions
                bool excludeXYZ;
                // data is the ExcludeXYZ flag that BuildTaskList sent as bool.ToString text, for
                // example 'True'. If parsing fails nothing is cached and any earlier cache stays,
                // but the reply below is still sent, so the protocol's wait gets an answer.
                if (Boolean.TryParse(data, out excludeXYZ))
                {
                    this.cachedHardwareState = HardwareManager.Instance.GetFullParameterCollectionGroup(
                        delegate(IHardwareComponent component)
                        {
                            // The predicate is true only for the X and Y stage axes and focus, and
                            // only when excludeXYZ is set; otherwise it is false for every
                            // component.
                            return excludeXYZ && (component.ComponentId == CoreComponentDefinitions.StageAxisXId.Id
                                || component.ComponentId == CoreComponentDefinitions.StageAxisYId.Id
                                || component.ComponentId == CoreComponentDefinitions.FocusId.Id);
                        });
                }

                // set callback that we are ready
                LowLevelProtocolClient.Instance.SendDataToFastConnection("RetrieveHardwareState", dataKey, data);
            }
            else if (recipient == "RestoreHardwareState")
            {
                // Applies the state cached by the last RetrieveHardwareState once and then drops
                // it. With no cache nothing changes, but the reply is still sent.
                if (this.cachedHardwareState != null)
                {
                    ActionManager.Instance.PerformExperimentAction(this.cachedHardwareState, false, ActionManager.Mode.Now);
                    this.cachedHardwareState = null;
                }

                // set callback that we are ready
                LowLevelProtocolClient.Instance.SendDataToFastConnection("RestoreHardwareState", dataKey, data);
            }
            else if (recipient == "EventMarker")
            {
                // The arrival time is taken before parsing and passed to AddEventMarker as the
                // marker's time.
                var actTime = DateTime.UtcNow;
                HighLevelProtocolEventMarker marker = new HighLevelProtocolEventMarker(currentContext);
                marker.LoadFromXmlString(data);
                // The marker is stored and the reply sent only when a run context is set.
                if (currentContext != null)
                {
                    // get Metadatahelper from currentContext and use it to check if Eventmarker for device is already stored, if so update duration, else add Eventmarker
                    currentContext.Get<MetadataHelper>().AddEventMarker(marker.EventMarkerType, marker.EventStorage, marker.Duration, actTime, null);

                    // set callback that we are ready
                    LowLevelProtocolClient.Instance.SendDataToFastConnection("EventMarker", dataKey, data);
                }
            }
            else
            {
                ILowLevelProtocolExecuter currentExecuter;
                // Any other recipient is taken as a ComponentId, and the message is handed to that
                // component's executer.
                if (this.GetVerifiedExecuter(recipient, out currentExecuter))
                {
                    if (!currentExecuter.ExecuteFastMessage(dataKey, data))
                    {
                        Log.WarnFormat("ProcessFastDataReceivedFromProtocolManager(): Executer.ExecuteFastMessage() failed! Recipient: \"{0}\"; datakey: \"{1}\"; data: \"{2}\".", recipient, dataKey, data);
                    }
                }
                else
                {
                    Log.WarnFormat("ProcessFastDataReceivedFromProtocolManager(): unsupported fast message reached. Recipient: \"{0}\"; datakey: \"{1}\"; data: \"{2}\". Discarding it!", recipient, dataKey, data);
                }
            }
        }

        public void ProcessMovingThread(object startParameter)
        {
            // startParameter is the (dataKey, data) tuple built in
            // ProcessFastDataReceivedFromProtocolManager.
            string dataKey = ((Tuple<string, string>)(startParameter)).Item1;
            string data = ((Tuple<string, string>)(startParameter)).Item2;


            HighLevelProtocolMoveXYZ hlpXYZMove = new HighLevelProtocolMoveXYZ(this.currentContext);


            // Null when no component has this id or the component is of another type; the
            // reference-mode handling below is then skipped.
            MtbFocus focus = HardwareManager.Instance.HardwareComponentById("MTBFocus") as MtbFocus;

            hlpXYZMove.Data = data;

            ParameterCollectionGroup pcg = hlpXYZMove.GetCollectionGroup();
            // Reference mode is switched off only for a move that includes focus, on a focus in
            // reference mode, with Z not relative. IsZRelative null counts as absolute, so null or
            // false with a focus entry switches it off, while true keeps reference mode on during
            // the move.
            bool focusIsInReference = pcg != null && pcg.Find(ComponentIds.Focus) != null 
                && focus != null && focus.IsReferenceMode;
            bool focusIsRelative = hlpXYZMove.IsZRelative != null && (bool)hlpXYZMove.IsZRelative;

            if (focusIsInReference && !focusIsRelative)
            {
                focus.IsReferenceMode = false;
            }

            // Reference mode is set back right after this call returns, and the reply to the
            // server follows only after that.
            ActionManager.Instance.PerformExperimentAction(hlpXYZMove.GetCollectionGroup(), false);

            if (focusIsInReference && !focusIsRelative)
            {
                focus.IsReferenceMode = true;
            }

            // set callback that we are ready
            LowLevelProtocolClient.Instance.SendDataToFastConnection("MoveXYZ", dataKey, data);
        }

        // process fast 'structured' message from trigger protocol
        public void ProcessFastVariablesReceivedFromProtocolManager(LowLevelProtocolManager.ExecutionFastVariablesReceivedEventArgs args)
        {
            ILowLevelProtocolExecuter currentExecuter;
            // Routed the same way as string fast messages addressed to a component.
            if (this.GetVerifiedExecuter(args.Recipient, out currentExecuter))
            {
                if (!currentExecuter.ReceiveFastVariables(args.DataKey, args.Variables))
                {
                    Log.WarnFormat("ProcessFastVariablesReceivedFromProtocolManager(): Executer.ReceiveFastVariables() failed! Recipient: \"{0}\"; datakey: \"{1}\". Discarding it!", args.Recipient, args.DataKey);
                }
            }
            else
            {
                Log.WarnFormat("ProcessFastVariablesReceivedFromProtocolManager(): unsupported recipient! Recipient: \"{0}\"; datakey: \"{1}\". Discarding it!", args.Recipient, args.DataKey);
            }
        }
        #endregion

        #endregion Public Methods

        #region Private Methods

        private void SetContext(ExperimentContext context)
        {
            // Every registered executer and validator gets the context, not only the involved
            // ones, because the maps are static and shared by all blocks.
            foreach (ILowLevelProtocolExecuter executer in executers.Values)
            {
                if (executer != null)
                {
                    executer.Context = context;
                }
                else
                {
                    Log.Error("SetContext(): executer == null!");
                }
            }
            foreach (ILowLevelProtocolValidator validator in validators.Values)
            {
                if (validator != null)
                {
                    validator.Context = context;
                }
                else
                {
                    Log.Error("SetContext(): validator == null!");
                }
            }
        }

        private bool GetVerifiedExecuter(string componentId, out ILowLevelProtocolExecuter executer)
        {
            executer = null;
            // Fast path: executers verified by CreateProtocol for the current protocol.
            if (this.verifiedExecuters.TryGetValue(componentId, out executer) && (executer != null))
            {
                return true;
            }

            //executer was not verified, this can happen if componentId belongs to a collection executer
            IHardwareComponent hardwareComponent = HardwareManager.Instance.HardwareComponentById(componentId);
            // Fallback for ids that were not verified for this protocol: any executer registered
            // for that component is accepted, with a warning. An unknown id fails.
            if (hardwareComponent == null)
            {
                Log.Error("GetVerifiedExecuter(): no component with id \"" + componentId + "\" found!");
                return false;
            }
            if (executers.TryGetValue(hardwareComponent, out executer) && (executer != null))
            {
                Log.Warn("GetVerifiedExecuter(): executer of component \"" + componentId + "\" is not verified!");
                return true;
            }
            Log.Error("GetVerifiedExecuter(): executer of component \"" + componentId + "\" is not available!");
            return false;
        }

        private bool ValidationPhase(ExperimentContext context)
        {
            Log.Debug("ValidationPhase()");

            AcquisitionBlockData block = context.ExperimentBlock as AcquisitionBlockData;
            if (block == null)
            {   // should not happen at this place ...
                return false;
            }

            try
            {
                String error = String.Empty;
                // A fresh object for each validation, so results from an earlier block cannot mix
                // in. The three stages below each set their own result.
                ValidationInformation = new LowLevelProtocolExperimentValidationInformation();

                // first of all reset all validators ...
                ValidationInformation.BeginValidationResult = ExperimentValidationResult.Valid;
                // Every involved validator is reset before any command is added. A failing Reset
                // marks the begin stage as Error, but validation still goes on.
                foreach (var component in hardwareComponents.Values)
                {
                    try
                    {
                        validators[component].Reset();
                    }
                    catch (Exception e)
                    {
                        ValidationInformation.BeginValidationResult = ExperimentValidationResult.Error;
                        ValidationInformation.BeginValidationErrorDescription += "\n" + component.ComponentId +
                            ".Reset() failed with exception: " + e.Message + "\n";
                    }
                }

                // second validate the involved protocol entries ...
                ValidationInformation.DoValidationResult = ExperimentValidationResult.Valid;
                // Every named protocol is validated, not only 'Main', so commands in 'Tiles' reach
                // the validators too. error is shared across protocols, and a text is appended to
                // the description only if it is not already there.
                foreach (HighLevelProtocolList tmpProtocol in block.ProtocolDescription().Protocols.Values)
                {
                    if (!this.ValidateProtocol(tmpProtocol, ref error))
                    {
                        Log.WarnFormat("ValidationPhase(): Low level protocol not possible: {0}", error);
                        ValidationInformation.DoValidationResult = ExperimentValidationResult.Error;
                    }
                    if (error.Length > 0 && !ValidationInformation.DoValidationErrorDescription.Contains(error))
                    {
                        ValidationInformation.DoValidationErrorDescription += "\n" + error;
                    }
                }

                // third inform all validators which trigger mode has been setup ...
                ExperimentTriggerMode maxTriggerMode = GetMaxTriggerModeFromRunMode(block.RunMode);
                // Each component gets an entry seeded with the run mode's maximum trigger mode.
                // Its validator then fills the entry in, and the entry works out its own result,
                // with a false Validate counted as an error.
                foreach (var component in hardwareComponents.Values)
                {
                    var info = ValidationInformation.AddComponentValidationInformation(component.ComponentId, component.Configuration.Name,
                                maxTriggerMode);
                    ILowLevelProtocolComponentValidationInformationEx informationEx = info
                                as ILowLevelProtocolComponentValidationInformationEx;
                    // Components whose entry lacks the extended interface are registered but not
                    // validated.
                    if (info != null && informationEx != null)
                    {
                        bool ret = validators[component].Validate(ref info);
                        informationEx.CalculateValidationResult(!ret);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("ValidationPhase(): Validation failed!");
                ServiceManager.Instance.LogException(e);
                ValidationInformation.DoValidationErrorDescription += "\nException: " + e.Message;
                return false;
            }
            finally
            {
                // Sent on every outcome, including exceptions, when the run mode asks for it and a
                // request exists; the response is queued asynchronously.
                if ((block.RunMode & AcquisitionBlockRunMode.SendValidationInformation) != 0
                    && context.ExperimentRequest != null)
                {
                    ServiceManager.Instance.TakeResponseAsync(
                        new ResponseTask(context.ExperimentRequest, "ExperimentValidation", ValidationInformation)
                    );
                }
            }

            // Any result other than Error counts as passed, so warnings do not stop creation.
            return (ValidationInformation.ValidationResult == ExperimentValidationResult.Error ? false : true);
        }

        private bool ValidateProtocol(HighLevelProtocolBase protocol, ref string errorDescription)
        {
            // Walks the high-level tree recursively. The first matching type test wins, so a
            // subclass is handled by the earliest branch its type satisfies.
            bool ret = false;

            // check validators ...
            if (protocol is HighLevelProtocolMarker)
            {
                HighLevelProtocolMarker marker = protocol as HighLevelProtocolMarker;
                // forward information to all validators ...
                foreach (var entry in validators)
                {
                    ILowLevelProtocolValidator validator = entry.Value;
                    validator.AddMarker(marker);
                }
                ret = true;
            }
            else if (protocol is HighLevelProtocolTimeSeries)
            {
                ret = this.ValidateProtocol((protocol as HighLevelProtocolTimeSeries).Content, ref errorDescription);
            }
            else if (protocol is HighLevelProtocolList)
            {
                ret = true;
                // Every entry is validated even after one fails, so all errors end up in
                // errorDescription.
                foreach (HighLevelProtocolBase content in (protocol as HighLevelProtocolList).Entries)
                {
                    if (!this.ValidateProtocol(content, ref errorDescription))
                    {
                        ret = false;
                    }
                }
            }
            else if (protocol is HighLevelProtocolBranch)
            {
                HighLevelProtocolBranch branch = protocol as HighLevelProtocolBranch;

                if (branch.ConditionIsTrueContent != null)
                {
                    ret = this.ValidateProtocol(branch.ConditionIsTrueContent, ref errorDescription);
                }

                if (branch.ConditionIsFalseContent != null)
                {
                    ret = this.ValidateProtocol(branch.ConditionIsFalseContent, ref errorDescription);
                }

            }
            else if (protocol is HighLevelProtocolModifyVariable)
            {
                ret = true;
            }
            else if (protocol is HighLevelProtocolError)
            {
                HighLevelProtocolError error = protocol as HighLevelProtocolError;
                // The same error text is added only once.
                if (!errorDescription.Contains(error.Description))
                {
                    errorDescription += "\n" + error.Description;
                }
                ret = false;
            }
            else if (protocol is HighLevelProtocolMoveXYZ)
            {
                //no action needed here, only needed when using the lowlevelprotocol
                ret = true;
            }
            else if (protocol is HighLevelProtocolRetrieveHardwareState)
            {
                //no action needed here, only needed when using the lowlevelprotocol
                ret = true;
            }
            else if (protocol is HighLevelProtocolRestoreHardwareState)
            {
                //no action needed here, only needed when using the lowlevelprotocol
                ret = true;
            }
            else if (protocol is HighLevelProtocolUseSubProtocol)
            {
                // no action needed here, only needed when using the lowlevelprotocol
                ret = true;
            }
            else if (protocol is HighLevelProtocolEventMarker)
            {
                // no action needed here, only needed when using the lowlevelprotocol
                ret = true;
            }
            else if (protocol is HighLevelProtocolWait)
            {
                ret = true;
            }
            else if (protocol is HighLevelProtocolCommandBase)
            {
                HighLevelProtocolCommandBase command = protocol as HighLevelProtocolCommandBase;
                if (command.Component != null)
                {
                    // A command whose component has no registered validator throws here, and
                    // ValidationPhase's catch reports that as a failed validation.
                    ret = validators[command.Component].AddCommand(command);
                    if (!ret)
                    {
                        Log.Warn("ValidateProtocol(): component '" + command.Component.ComponentId + "' AddCommand() failed!");
                    }
                }
                else
                {
                    // A command without a component is skipped with a warning and does not fail
                    // validation; BuildTaskList skips it too.
                    Log.WarnFormat("ValidateProtocol(): Component in HighLevelProcolCommandBase '{0}' is null!",
                        command.GetName());
                    ret = true;
                }
            }
            else
            {
                errorDescription += "\nNo support for high level protocol entry of type '" + protocol.GetName() + "'.";
                ret = false;
            }

            return ret;
        }

        private LowLevelProtocolTaskList BuildTaskList(HighLevelProtocolBase protocol)
        {
            // Flattens the high-level tree recursively into one task list. As a side effect,
            // CheckBeforeNextTrack tasks produced by component commands are parked in
            // checkBeforeNextTrackTaskList. They come out at the next track boundary, at the end
            // of an active time series, or at the end of BuildLowLevelProtocol.
            LowLevelProtocolTaskList taskList = new LowLevelProtocolTaskList();

            if (protocol is HighLevelProtocolSerial)
            {   // take over all commands consecutively
                HighLevelProtocolSerial serial = protocol as HighLevelProtocolSerial;
                foreach (HighLevelProtocolBase entry in serial.Entries)
                {
                    // Serial: the children's tasks are appended one child after another.
                    taskList.Tasks.AddRange(this.BuildTaskList(entry).Tasks);
                }
            }
            else if (protocol is HighLevelProtocolParallel)
            {         // mix commands and ordering
                // Parallel: all the children's tasks are pooled, then emitted grouped by task type
                // in the enum's numeric order. All tasks of the lowest type from every child
                // therefore come before any task of the next type.
                HighLevelProtocolParallel parallel = protocol as HighLevelProtocolParallel;
                LowLevelProtocolTaskList workTaskList = new LowLevelProtocolTaskList();
                foreach (HighLevelProtocolBase entry in parallel.Entries)
                {
                    workTaskList.Tasks.AddRange(this.BuildTaskList(entry).Tasks);
                }
                // sort protocol by given priorities: stop started actions as late as possible: execute stop action first
                foreach (LowLevelProtocolTask.LowLevelProtocolTaskType priority in Enum.GetValues(typeof(LowLevelProtocolTask.LowLevelProtocolTaskType)))
                {
                    workTaskList.GetTasks(priority, false);
                    taskList.Tasks.AddRange(workTaskList.GetTasks(priority, false).Tasks);
                }

            }
            else if (protocol is HighLevelProtocolMarker)
            {   // forward information
                HighLevelProtocolMarker marker = protocol as HighLevelProtocolMarker;
                HighLevelProtocolMarker.MarkerType type = marker.Marker;
                switch (type)
                {
                    // These markers are track boundaries. Tasks parked so far are emitted at this
                    // point and the parking list is emptied. Example: a command in track 1 parks a
                    // check, and the BeginTrack of track 2 emits it before track 2's tasks.
                    case (HighLevelProtocolMarker.MarkerType.BeginMultiChannel):
                    case (HighLevelProtocolMarker.MarkerType.BeginTrack):
                    case (HighLevelProtocolMarker.MarkerType.EndZStack):
                        taskList.Tasks.AddRange(this.checkBeforeNextTrackTaskList.Tasks);
                        this.checkBeforeNextTrackTaskList.Tasks.Clear();
                        break;
                    default:
                        Log.DebugFormat("ignoring marker '{0}' !", type.ToString());
                        break;
                }
                // forward information to all executers ...
                foreach (var entry in executers)
                {
                    ILowLevelProtocolExecuter executer = entry.Value;
                    executer.AddMarker(marker);
                    // forward to executer => executer must add the necessary tasks for the marker via 'CreateTasks()'
                }
            }
            else if (protocol is HighLevelProtocolTimeSeries)
            {     // pass protocol infos to executers
                HighLevelProtocolTimeSeries timeSeries = protocol as HighLevelProtocolTimeSeries;
                LowLevelProtocolTimeSeriesTaskList subTaskList = new LowLevelProtocolTimeSeriesTaskList();
                Log.DebugFormat("adding Content of time series '{0}' !", timeSeries.GetName());
                subTaskList.Name = timeSeries.GetName();
                subTaskList.TimeSeriesData = timeSeries.Data;
                // A deactivated time series adds nothing. An active one becomes one nested task
                // list that carries its data, with checks parked by its content emitted at the end
                // of the content, inside the series.
                if (timeSeries.Data.IsActivated)
                {   // skip self
                    subTaskList.Tasks.AddRange(this.BuildTaskList(timeSeries.Content).Tasks);
                    subTaskList.Tasks.AddRange(this.checkBeforeNextTrackTaskList.Tasks);
                    this.checkBeforeNextTrackTaskList.Tasks.Clear();

                    taskList.Tasks.Add(subTaskList);
                }
            }
            else if (protocol is HighLevelProtocolBranch)
            {     // convert condition into conditional jump protocol command
                HighLevelProtocolBranch branch = protocol as HighLevelProtocolBranch;

                LowLevelProtocolConditionalSequenceCommand conditionalSequenceCommand =
                    new LowLevelProtocolConditionalSequenceCommand("Dispatcher", branch.Description);

                // If the condition cannot be converted, the whole branch is dropped and only an
                // error is logged.
                if (conditionalSequenceCommand.TakeHighLevelProtocolCondition(branch.Condition))
                {
                    if (branch.ConditionIsTrueContent != null)
                    {
                        conditionalSequenceCommand.JumpNotZeroSequence = BuildTaskList(branch.ConditionIsTrueContent).GetCommandSequence(true);
                    }
                    if (branch.ConditionIsFalseContent != null)
                    {
                        conditionalSequenceCommand.JumpZeroSequence = BuildTaskList(branch.ConditionIsFalseContent).GetCommandSequence(true);
                    }

                    // take sequence as task
                    taskList.Tasks.Add(new LowLevelProtocolTask(conditionalSequenceCommand.Name, conditionalSequenceCommand.Owner, conditionalSequenceCommand));
                }
                else
                {
                    Log.Error("BuildTaskList(): failed to convert condition of HighLevelProtocolBranch to LowLevelProtocolConditionalSequenceCommand!");
                }
            }
            else if (protocol is HighLevelProtocolModifyVariable)
            {     // convert modify into LowLevelProtocolModifyVariableCommand
                HighLevelProtocolModifyVariable modify = protocol as HighLevelProtocolModifyVariable;

                LowLevelProtocolModifyVariableCommand modifyVariableCommand =
                    new LowLevelProtocolModifyVariableCommand("Dispatcher", modify.GetName(), modify.Key, modify.Operator, modify.Value);

                taskList.Tasks.Add(new LowLevelProtocolTask(modifyVariableCommand.Name, modifyVariableCommand.Owner, modifyVariableCommand));

            }
            else if (protocol is HighLevelProtocolMoveXYZ)
            {                 // convert into MoveXYZ
                HighLevelProtocolMoveXYZ hlpXYZMove = protocol as HighLevelProtocolMoveXYZ;

    			// callback start and execute 
                LowLevelProtocolTaskList executeHlpXYZMove = new LowLevelProtocolTaskList("execute MoveXYZ", "MoveXYZ");
                // This callback pattern is shared by MoveXYZ, RetrieveHardwareState,
                // RestoreHardwareState and EventMarker. A send command addresses the recipient
                // name, and a receive command waits for a reply under the same name.
                // ProcessFastDataReceivedFromProtocolManager does the work and sends that reply.
                executeHlpXYZMove.CreateNewTask("Initiate callback",
                    LowLevelProtocolTask.LowLevelProtocolTaskType.StartAction,
                    LowLevelProtocolTask.LowLevelProtocolTaskAccuracy.High,
                    LowLevelProtocolTask.LowLevelProtocolTaskBinding.Strong,
                    new LowLevelProtocolCommand[]{
                        new LowLevelProtocolSendDataCommand("MoveXYZ", "Start callback", "MoveXYZ", "MoveXYZ", hlpXYZMove.Data)
                    }
                );
                // callback ready ?
                executeHlpXYZMove.CreateNewTask("inform callback ready",
                    LowLevelProtocolTask.LowLevelProtocolTaskType.WaitUntilActionHasFinished,
                    LowLevelProtocolTask.LowLevelProtocolTaskAccuracy.Normal,
                    LowLevelProtocolTask.LowLevelProtocolTaskBinding.Weak,
                    new LowLevelProtocolCommand[]{
                        new LowLevelProtocolReceiveDataCommand("MoveXYZ", "Callback ready", "MoveXYZ", "MoveXYZ", String.Empty, 15000)
                    }
                );

                taskList.Tasks.AddRange(executeHlpXYZMove.Tasks);
            }
            else if (protocol is HighLevelProtocolRetrieveHardwareState)
            {                 // convert into RetrieveHardwareState
                HighLevelProtocolRetrieveHardwareState hlpRetrieveHardwareState = protocol as HighLevelProtocolRetrieveHardwareState;

                // callback start and execute 
                LowLevelProtocolTaskList executehlpRetrieveHardwareState = new LowLevelProtocolTaskList("retrieve HardwareState", "RetrieveHardwareState");
                // ExcludeXYZ travels as its ToString text and is read back with Boolean.TryParse
                // in the callback.
                executehlpRetrieveHardwareState.CreateNewTask("Initiate callback",
                    LowLevelProtocolTask.LowLevelProtocolTaskType.StartAction,
                    LowLevelProtocolTask.LowLevelProtocolTaskAccuracy.High,
                    LowLevelProtocolTask.LowLevelProtocolTaskBinding.Strong,
                    new LowLevelProtocolCommand[]{
                        new LowLevelProtocolSendDataCommand("RetrieveHardwareState", "Start callback", "RetrieveHardwareState", "RetrieveHardwareState", hlpRetrieveHardwareState.ExcludeXYZ.ToString())
                    }
                );
                // callback ready ?
                executehlpRetrieveHardwareState.CreateNewTask("inform callback ready",
                    LowLevelProtocolTask.LowLevelProtocolTaskType.WaitUntilActionHasFinished,
                    LowLevelProtocolTask.LowLevelProtocolTaskAccuracy.Normal,
                    LowLevelProtocolTask.LowLevelProtocolTaskBinding.Weak,
                    new LowLevelProtocolCommand[]{
                        new LowLevelProtocolReceiveDataCommand("RetrieveHardwareState", "Callback ready", "RetrieveHardwareState", "RetrieveHardwareState", String.Empty, 5000)
                    }
                );

                taskList.Tasks.AddRange(executehlpRetrieveHardwareState.Tasks);
            }
            else if (protocol is HighLevelProtocolRestoreHardwareState)
            {                 // convert into RestoreHardwareState
                // callback start and execute 
                LowLevelProtocolTaskList executehlpRestoreHardwareState = new LowLevelProtocolTaskList("restore HardwareState", "RestoreHardwareState");
                // Sends no payload; the callback restores whatever the last RetrieveHardwareState
                // cached.
                executehlpRestoreHardwareState.CreateNewTask("Initiate callback",
                    LowLevelProtocolTask.LowLevelProtocolTaskType.StartAction,
                    LowLevelProtocolTask.LowLevelProtocolTaskAccuracy.High,
                    LowLevelProtocolTask.LowLevelProtocolTaskBinding.Strong,
                    new LowLevelProtocolCommand[]{
                        new LowLevelProtocolSendDataCommand("RestoreHardwareState", "Start callback", "RestoreHardwareState", "RestoreHardwareState", String.Empty)
                    }
                );
                // callback ready ?
                executehlpRestoreHardwareState.CreateNewTask("inform callback ready",
                    LowLevelProtocolTask.LowLevelProtocolTaskType.WaitUntilActionHasFinished,
                    LowLevelProtocolTask.LowLevelProtocolTaskAccuracy.Normal,
                    LowLevelProtocolTask.LowLevelProtocolTaskBinding.Weak,
                    new LowLevelProtocolCommand[]{
                        new LowLevelProtocolReceiveDataCommand("RestoreHardwareState", "Callback ready", "RestoreHardwareState", "RestoreHardwareState", String.Empty, 60000)
                    }
                );

                taskList.Tasks.AddRange(executehlpRestoreHardwareState.Tasks);
            }
            else if (protocol is HighLevelProtocolUseSubProtocol)
            {     // convert into UseSubSequence
                LowLevelProtocolTaskList subSeqTaskList = new LowLevelProtocolTaskList("call sub-protocol", "UseSubProtocol");
                // Calls the subroutine named 'XYSubRoutine', which SetupPhase registers only when
                // the block has a 'Tiles' protocol.
                subSeqTaskList.CreateNewTask("call sub-protocol",
                    LowLevelProtocolTask.LowLevelProtocolTaskType.None,
                    LowLevelProtocolTask.LowLevelProtocolTaskAccuracy.Normal,
                    LowLevelProtocolTask.LowLevelProtocolTaskBinding.None,
                    new LowLevelProtocolCommand[]{
                        new LowLevelProtocolUseSubSequenceCommand("UseSubProtocol", "CallSubRoutine", "XYSubRoutine") // Hard coded!!!
                    }
                );

                taskList.Tasks.AddRange(subSeqTaskList.Tasks);
            }
            else if (protocol is HighLevelProtocolEventMarker)
            {
                // start callback thread and execute in MetadataHelper
                HighLevelProtocolEventMarker eventMarker = protocol as HighLevelProtocolEventMarker;
                LowLevelProtocolTaskList executeEventMarker = new LowLevelProtocolTaskList("execute EventMarker", "EventMarker");

                // The marker is sent as XML and rebuilt with LoadFromXmlString in the callback.
                executeEventMarker.CreateNewTask("Initiate callback",
                    LowLevelProtocolTask.LowLevelProtocolTaskType.StartAction,
                    LowLevelProtocolTask.LowLevelProtocolTaskAccuracy.High,
                    LowLevelProtocolTask.LowLevelProtocolTaskBinding.Strong,
                    new LowLevelProtocolCommand[]{
                        new LowLevelProtocolSendDataCommand("EventMarker", "Start callback", "EventMarker", "EventMarker", eventMarker.GetXmlString("Data"))
                    }
                );
                // callback ready ?
                executeEventMarker.CreateNewTask("inform callback ready",
                    LowLevelProtocolTask.LowLevelProtocolTaskType.WaitUntilActionHasFinished,
                    LowLevelProtocolTask.LowLevelProtocolTaskAccuracy.Normal,
                    LowLevelProtocolTask.LowLevelProtocolTaskBinding.Weak,
                    new LowLevelProtocolCommand[]{
                        new LowLevelProtocolReceiveDataCommand("EventMarker", "Callback ready", "EventMarker", "EventMarker", String.Empty, 5000)
                    }
                );
                taskList.Tasks.AddRange(executeEventMarker.Tasks);

            }
            else if (protocol is HighLevelProtocolWait)
            {
                HighLevelProtocolWait wait = protocol as HighLevelProtocolWait;

                taskList.Tasks.Add(new LowLevelProtocolTask("Wait", "Wait", new LowLevelProtocolWaitCommand("Wait", "Start callback", true, wait.Wait)));

            }
            else if (protocol is HighLevelProtocolCommandBase)
            {     // pass protocol to appropriated executer
                HighLevelProtocolCommandBase command = protocol as HighLevelProtocolCommandBase;

                LowLevelProtocolTaskList subTaskList = null;

                if (command.Component != null)
                {
                    // The component's executer decides which tasks a command becomes; a null
                    // result adds nothing.
                    subTaskList = executers[command.Component].CreateTasks(command);
                    if (subTaskList != null)
                    {
                        // in case we have hidden tasks for the next track (e.g. action) we store it on top level
                        this.checkBeforeNextTrackTaskList.Tasks.AddRange(subTaskList.GetTasks(LowLevelProtocolTask.LowLevelProtocolTaskType.CheckBeforeNextTrack, true).Tasks);
                        subTaskList.RemoveTasks(LowLevelProtocolTask.LowLevelProtocolTaskType.CheckBeforeNextTrack, true);

                        taskList.Tasks.AddRange(subTaskList.Tasks);
                    }
                }
                else
                {
                    Log.WarnFormat("ValidateProtocol(): Component in HighLevelProcolCommandBase '{0}' is null!",
                        command.GetName());
                }

            }
            else
            {
                Log.DebugFormat("ignoring protocol entry '{0}' !", protocol.GetName());
            }

            return taskList;
        }

        private bool SetupPhase(ExperimentContext context, LowLevelProtocolExperimentInformation information)
        {
            Log.Debug("SetupPhase()");

            AcquisitionBlockData block = context.ExperimentBlock as AcquisitionBlockData;
            if (block == null)
            {   // should not happen at this place ...
                return false;
            }

            try
            {
                // needed protocols are executed properly ... so mark what we need ...
                ExperimentTriggerMode maxTriggerMode = GetMaxTriggerModeFromRunMode(block.RunMode);

                // Chooses each component's trigger mode: the validated mode, or the run mode's
                // maximum when validation gave None. A non-camera component whose mode compares
                // above the maximum is lowered to it, except that Normal is kept when the maximum
                // is Fast. Cameras keep their validated mode.
                foreach (var component in hardwareComponents.Values)
                {
                    ExperimentTriggerMode trigMode = ExperimentTriggerMode.None;
                    var info = ValidationInformation.GetComponentValidationInformation(component.ComponentId);
                    if (info != null)
                    {
                        trigMode = info.CalculatedTriggerMode;
                    }
                    if (trigMode == ExperimentTriggerMode.None)
                    {
                        // With no validation information the maximum mode is used, and the user
                        // gets a warning.
                        trigMode = maxTriggerMode;
                        string msg = "No validation information found. Using requested trigger mode '" + trigMode.ToString() + "' instead!";
                        information.AddComponentInformation(component.ComponentId, component.Configuration.Name, UserInformationType.Warning, msg);
                        Log.Warn(msg);
                    }

                    if (trigMode > maxTriggerMode && !(component is ICameraComponent))
                    {   // data will not be stored: skip ramping up 
                        if (trigMode == ExperimentTriggerMode.Normal
                            && maxTriggerMode == ExperimentTriggerMode.Fast)
                        {
                            trigMode = ExperimentTriggerMode.Normal;
                        }
                        else
                        {
                            trigMode = maxTriggerMode;
                        }
                    }
                    // Every executer's setup is opened before any task is built; the finally block
                    // closes each one with EndSetup.
                    executers[component].BeginSetup(trigMode);
                }

                // setup low level protocol
                if (block.ProtocolDescription().Protocols.ContainsKey("Main"))
                {
                    // The executed protocol is built from 'Main', whose presence CreateProtocol
                    // has already checked.
                    this.ProtocolDescription.Protocol = this.BuildLowLevelProtocol(block.ProtocolDescription().Protocols["Main"]);
                }

                LowLevelProtocol tilesProtocol = null;
                if (block.ProtocolDescription().Protocols.ContainsKey("Tiles"))
                {
                    // Built after Main; BuildLowLevelProtocol clears the shared parking list
                    // again, so nothing carries over from Main.
                    tilesProtocol = this.BuildLowLevelProtocol(block.ProtocolDescription().Protocols["Tiles"]);
                }

                // sanity check here ...
                if (tilesProtocol != null)
                {
                    // The Tiles main sequence is attached as subroutine 'XYSubRoutine', the name
                    // that HighLevelProtocolUseSubProtocol tasks call.
                    this.stageSubSequence = tilesProtocol.MainSequence;
                    this.ProtocolDescription.Protocol.SubRoutines.Add("XYSubRoutine", this.stageSubSequence);
                }

                // sanity check here ... check if protocol has errors => i.e. missing components ...
                if (this.ProtocolDescription.Protocol.HasErrorCommands)
                {   // there were errors during preparation of the sequence: report to user and set error
                    // Error commands inside the built protocol stop setup, and their collected
                    // description goes to the user and to ErrorDescription.
                    String errorDescript = this.ProtocolDescription.Protocol.ErrorDescriptionOfCommands;
                    Log.Error("SetupPhase(): The low level protocol has returned an error: " + errorDescript);
                    information.AddInformation(UserInformationType.Error, "The low level protocol has returned an error: " + errorDescript);
                    ErrorDescription += errorDescript + "\n";
                    return false;
                }
            }
            catch (Exception e)
            {
                Log.Error("SetupPhase(): Setup failed!");
                ServiceManager.Instance.LogException(e);
                ErrorDescription += e.Message;
                return false;
            }
            finally
            {
                // EndSetup runs for every component on all paths, including the early return and
                // exceptions, and each executer's Information is gathered for the user.
                foreach (var component in hardwareComponents.Values)
                {
                    if (!executers[component].EndSetup())
                    {
                        Log.Warn("SetupPhase(): Component: '" + component.ComponentId + "' EndSetup() failed!");
                    }
                    information.AddComponentInformation(executers[component].Information);
                }
            }

            // Anything above Warning gathered in information, from any step, fails setup even when
            // building succeeded.
            if (information.Level > UserInformationType.Warning)
            {
                Log.WarnFormat("SetupPhase(): Failure during low level protocol setup!");
                return false;
            }
            return true;
        }

        private LowLevelProtocol BuildLowLevelProtocol(HighLevelProtocolList highLevelProtocol)
        {
            if (highLevelProtocol == null)
            {
                return null;
            }

            // reset list so there won't be left over tasks
            this.checkBeforeNextTrackTaskList.Tasks.Clear();

            LowLevelProtocol protocol = new LowLevelProtocol();

            LowLevelProtocolTaskList highLevelTasks = this.BuildTaskList(highLevelProtocol);

            // GetCommands(true) flattens the task list into the main sequence's command list.
            protocol.MainSequence.Commands.AddRange(highLevelTasks.GetCommands(true));

            // occurring checks, needed here, if protocol containing only one image without tile regions or without z stack
            // in other cases these commands are needed too ...
            if (this.checkBeforeNextTrackTaskList.Tasks.Count > 0)
            {
                // Tasks still parked after the whole tree, because no later track boundary came,
                // are appended at the end so that they still run.
                protocol.MainSequence.Commands.AddRange(this.checkBeforeNextTrackTaskList.GetCommands(true));
                this.checkBeforeNextTrackTaskList.Tasks.Clear();
            }

            protocol.LoopCount = 1;
            protocol.Name = "Experiment"; // this must not be 'Main' otherwise this will trigger the forced camera trigger on Main level!

            return protocol;
        }

        private ExperimentTriggerMode GetMaxTriggerModeFromRunMode(AcquisitionBlockRunMode runMode)
        {
            // Maps the run-mode flags to the highest trigger mode allowed. Without
            // SaveMultipleFiles the result is Reading, whatever FastTriggerMode says. With it, the
            // result is Fast when FastTriggerMode is set and Normal otherwise.
            ExperimentTriggerMode trigMode = ExperimentTriggerMode.Reading;

            if ((runMode & AcquisitionBlockRunMode.SaveMultipleFiles) == 0)
            {   // data will not be stored
                trigMode = ExperimentTriggerMode.Reading;
            }
            else if ((runMode & AcquisitionBlockRunMode.FastTriggerMode) == 0)
            {
                trigMode = ExperimentTriggerMode.Normal;
            }
            else
            {
                trigMode = ExperimentTriggerMode.Fast;
            }
            return trigMode;
        }

        #endregion Private Methods

    }

}
