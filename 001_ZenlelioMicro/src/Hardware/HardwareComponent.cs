/*
 * Provides the shared base for hardware components. Initialize clears controllability when license
 * or product checks fail, and the class owns the component's parameter collection, reference
 * snapshot and configuration. Parameters created through AddParameter are wired to a private
 * handler that queues background tasks for PropertyChanged and PropertyChangedValidState when
 * Value or Status changes. UpdateClient first recurses to the parent, then hands dirty parameters
 * to the service manager unless the component is silent. A counted ManualResetEvent lets callers
 * block until every started synchronous operation has signalled: each ResetWaitHandle must be
 * paired with one SetWaitHandle, while SetWaitHandleForced and Cleanup release all waiters at
 * once.
 */
namespace Zenlelio.Micro.Hardware
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Threading;

    using Zenlelio.Micro.Devices;
    using Zenlelio.Micro.Diagnostics;

    #endregion Using Directives

    /// <summary>
    /// Base class for all hardware components.
    /// </summary>
    public abstract class HardwareComponent : IHardwareComponent, INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Last timestamp.
        /// </summary>
        private DateTime lastAliveTimestamp;

        /// <summary>
        /// Object to lock <see cref="waitHandleCount"/>.
        /// </summary>
        private readonly object waitHandleLock = new object();

        /// <summary>
        /// Object to lock <see cref="lastAliveTimestamp"/>.
        /// </summary>
        private readonly object lastAliveTimestampLock = new object();

        /// <summary>
        /// Interaction behavior.
        /// </summary>
        private IInteractionBehavior interactionBehavior;

        /// <summary>
        /// Action behavior.
        /// </summary>
        private IActionBehavior actionBehavior;

        /// <summary>
        /// Is update of <see cref="parameters"/> by event (<see cref="Parameter.PropertyChanged"/>) enabled?
        /// </summary>
        private bool isEventRoutingEnabled;

        /// <summary>
        /// Handler is raised when <see cref="Parameter.Value"/> or <see cref="Parameter.Status"/> of 
        /// one parameter has been changed.
        /// </summary>
        private PropertyChangedEventHandler propertyChanged;

        /// <summary>
        /// Handler of the <see cref="PropertyChangedValidState"/> event.
        /// </summary>
        private PropertyChangedEventHandler propertyChangedValidState;

        /// <summary>
        /// Parent hardware component.
        /// </summary>
        private IHardwareComponent parentComponent;

        /// <summary>
        /// Wait handle for synchronous operations.
        /// </summary>
        private ManualResetEvent waitHandle;

        /// <summary>
        /// Is the component currently controllable?
        /// </summary>
        private bool isControllable;

        /// <summary>
        /// Reason for the component being non-controllable.
        /// </summary>
        private string isNotControllableReason;
        
        /// <summary>
        /// Unique hardware identifier.
        /// </summary>
        private string componentId;

        /// <summary>
        /// Timeout.
        /// </summary>
        private int timeout;

        /// <summary>
        /// Parameter updates should not be sent to the client.
        /// </summary>
        private bool isSilent;

        /// <summary>
        /// Reference to the sub-hardware manager.
        /// </summary>
        private SubHardwareManager manager;

        /// <summary>
        /// Number of wait handles.
        /// </summary>
        private int waitHandleCount = 0;

        /// <summary>
        /// Configuration of this component.
        /// </summary>
        private DeviceConfiguration configuration;

        /// <summary>
        /// Collection of parameters.
        /// </summary>
        private ParameterCollection parameters;

        /// <summary>
        /// Hardware manager.
        /// </summary>
        private readonly HardwareManager componentManager;

        /// <summary>
        /// Action manager.
        /// </summary>
        private readonly ActionManager actionManager;

        /// <summary>
        /// Flag to determine whether to skip dirty parameters updates.
        /// </summary>
        private bool isPendingParameterClientUpdateDuringExperimentEnabled;
        /// <summary>
        /// The log.
        /// </summary>
        private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(HardwareComponent));

        /// <summary>
        /// Reference parameters for validity checks.
        /// </summary>
        private ParameterCollection referenceParameters;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="HardwareComponent"/> class.
        /// </summary>
        /// <param name="componentId">Unique id of the component.</param>
        /// <param name="manager">Sub-hardware manager this component belongs to.</param>
        protected HardwareComponent(string componentId, SubHardwareManager manager)
        {
            // The id must be non-empty because it keys both parameter collections and the Device
            // element written by AddConfiguration; null or an empty string throws
            // ArgumentException before any state is assigned.
            if (string.IsNullOrEmpty(componentId))
            {
                throw new ArgumentException("Null or empty component id given.");
            }

            this.ComponentId = componentId;

            this.Manager = manager;
            // The field is assigned directly rather than through the protected Parameters setter,
            // so the collection exists before any property below runs; IsEventRoutingEnabled later
            // forwards its flag into this instance.
            this.parameters = new ParameterCollection(new ComponentId(componentId));
            this.IsSilent = false;
            // The event is created signalled, so waiting on WaitHandle returns at once while
            // nothing is pending, which matches waitHandleCount starting at 0.
            this.WaitHandle = new ManualResetEvent(true);
            // This class only stores the timeout and never validates or reads it itself.
            this.Timeout = 5000;

            this.Configuration = new DeviceConfiguration();
            this.ParentComponent = null;
            this.ReferenceParameters = new ParameterCollection(Zenlelio.Micro.ComponentId.FromString(componentId));
            // Both managers are captured once as singletons; SetLastAliveTime reports to
            // componentManager, and UpdateClient null-checks actionManager before asking about the
            // queue.
            this.componentManager = HardwareManager.Instance;
            this.actionManager = ActionManager.Instance;
            // A component starts controllable; within this class only Initialize can clear the
            // flag, and nothing here sets it back to true.
            this.IsControllable = true;
            this.IsNotControllableReason = string.Empty;
            // Defaulting to true makes UpdateClient take the ordinary dirty-parameter path even
            // while an experiment runs, unless a subclass or caller turns it off.
            this.IsPendingParameterClientUpdateDuringExperimentEnabled = true;
        }
        #endregion Constructors

        #region Events

        /// <summary>
        /// This event is triggered when the value or status of a parameter of this component has been changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            // This is a lock-free add: it snapshots the current delegate, builds a combined one,
            // and CompareExchange stores it only if the field still holds the snapshot; otherwise
            // it returns the newer value and the loop retries with it.
            add
            {
                PropertyChangedEventHandler eventHandler = this.propertyChanged;
                PropertyChangedEventHandler originalPropertyChangedEventHandler;

                do
                {
                    originalPropertyChangedEventHandler = eventHandler;
                    PropertyChangedEventHandler combinedPropertyChangedEventHandler = (PropertyChangedEventHandler) Delegate.Combine(originalPropertyChangedEventHandler, value);
                    // Trace: the snapshot holds handler A while another thread stores A+B first,
                    // so CompareExchange returns A+B, which differs from A, and the loop retries
                    // and stores A+B+value, so no subscriber is lost.
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.propertyChanged, combinedPropertyChangedEventHandler, originalPropertyChangedEventHandler);
                }
                while (eventHandler != originalPropertyChangedEventHandler);
            }

            // This mirrors the add loop; Delegate.Remove returns null once the last handler is
            // gone, which makes HasPropertyChangedSubscriber report false again.
            remove
            {
                PropertyChangedEventHandler eventHandler = this.propertyChanged;
                PropertyChangedEventHandler originalPropertyChangedEventHandler;

                do
                {
                    originalPropertyChangedEventHandler = eventHandler;
                    PropertyChangedEventHandler newPropertyChangedEventHandler = (PropertyChangedEventHandler) Delegate.Remove(originalPropertyChangedEventHandler, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.propertyChanged, newPropertyChangedEventHandler, originalPropertyChangedEventHandler);
                }
                while (eventHandler != originalPropertyChangedEventHandler);
            }
        }

        /// <summary>
        /// This event is triggered when the value or status of a parameter has been changed and the parameter status is 
        /// {<see cref="ParameterStatus.Valid"/>, <see cref="ParameterStatus.Failed"/>}, or when the configuration has been updated.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChangedValidState
        {
            // This uses the same compare-and-swap pattern as PropertyChanged; whether this field
            // is null decides if Parameter_PropertyChanged and UpdateConfigurationAndClient queue
            // valid-state tasks at all.
            add
            {
                PropertyChangedEventHandler eventHandler = this.propertyChangedValidState;
                PropertyChangedEventHandler originalPropertyChangedEventHandler;

                do
                {
                    originalPropertyChangedEventHandler = eventHandler;
                    PropertyChangedEventHandler combinedPropertyChangedEventHandler = (PropertyChangedEventHandler) Delegate.Combine(originalPropertyChangedEventHandler, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.propertyChangedValidState, combinedPropertyChangedEventHandler, originalPropertyChangedEventHandler);
                }
                while (eventHandler != originalPropertyChangedEventHandler);
            }

            remove
            {
                PropertyChangedEventHandler eventHandler = this.propertyChangedValidState;
                PropertyChangedEventHandler originalPropertyChangedEventHandler;

                do
                {
                    originalPropertyChangedEventHandler = eventHandler;
                    PropertyChangedEventHandler newPropertyChangedEventHandler = (PropertyChangedEventHandler) Delegate.Remove(originalPropertyChangedEventHandler, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.propertyChangedValidState, newPropertyChangedEventHandler, originalPropertyChangedEventHandler);
                }
                while (eventHandler != originalPropertyChangedEventHandler);
            }
        }
        #endregion Events

        #region Properties

        /// <summary>
        /// Gets a value indicating whether a <see cref="PropertyChanged"/> event has been subscribed to.
        /// </summary>
        public bool HasPropertyChangedSubscriber
        {
            get
            {
                // Parameter_PropertyChanged reads this to avoid queueing work nobody listens to;
                // OnPropertyChanged takes its own snapshot and null-checks again, so a handler
                // removed in between is simply not called.
                return this.propertyChanged != null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether a <see cref="PropertyChangedValidState"/> event has been subscribed to.
        /// </summary>
        public bool HasPropertyChangedValidStateSubscriber
        {
            get
            {
                return this.propertyChangedValidState != null;
            }
        }

        /// <summary>
        /// <c>true</c> if update of <see cref="parameters"/> by event (<see cref="Parameter.PropertyChanged"/>) is enabled
        /// </summary>
        public bool IsEventRoutingEnabled
        {
            get
            {
                return this.isEventRoutingEnabled;
            }

            set
            {
                // The value is forwarded only on an actual change; the field starts false, so
                // assigning false first touches nothing and the collection keeps whatever routing
                // state it had.
                if (this.isEventRoutingEnabled != value)
                {
                    this.isEventRoutingEnabled = value;
                    this.parameters.IsEventRoutingEnabled = this.isEventRoutingEnabled;
                }
            }
        }

        /// <summary>
        /// Gets or sets <see cref="parentComponent"/>.
        /// </summary>
        public IHardwareComponent ParentComponent
        {
            get { return this.parentComponent; }
            set { this.parentComponent = value; }
        }

        /// <summary>
        /// Gets behavior of this component.
        /// </summary>
        /// <remarks>
        /// Determines behaviors by calling <see cref="DetermineInteractionBehavior"/> method at first time to be created, 
        /// and uses existing instance at each subsequent time.
        /// </remarks>
        public IInteractionBehavior InteractionBehavior
        {
            get
            {
                // The behavior is created on first read and cached; because the cache test is for
                // null, a DetermineInteractionBehavior that returns null, as the base does, is
                // called again on every read.
                if (this.interactionBehavior == null)
                {
                    this.interactionBehavior = this.DetermineInteractionBehavior();
                }

                return this.interactionBehavior;
            }
        }

        /// <summary>
        /// Gets the action to be performed by this component.
        /// </summary>
        public IActionBehavior ActionBehavior
        {
            get
            {
                // The same lazy caching applies here: the base DetermineActionBehavior returns
                // null, so without an override every read re-invokes it and yields null.
                if (this.actionBehavior == null)
                {
                    this.actionBehavior = this.DetermineActionBehavior();
                }

                return this.actionBehavior;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the component is currently controllable.
        /// </summary>
        public bool IsControllable
        {
            get { return this.isControllable; }
            protected set { this.isControllable = value; }
        }

        /// <summary>
        /// Gets the reason for the device not being controllable.
        /// </summary>
        public string IsNotControllableReason
        {
            get { return this.isNotControllableReason; }
            protected set { this.isNotControllableReason = value; }
        }

        /// <summary>
        /// Gets a value indicating whether this component is visible to the client.
        /// Override it to false if the component should not be visible to client.
        /// </summary>
        public virtual bool IsVisibleToClient
        {
            get
            {
                // An override returning false makes AddHardwareState and AddConfiguration
                // contribute nothing for this component.
                return true;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether pending parameter updates should be transferred to the client during an experiment.
        /// </summary>
        /// <value>
        ///   <c>true</c> if transfer allowed; otherwise, <c>false</c>.
        /// </value>
        public bool IsPendingParameterClientUpdateDuringExperimentEnabled
        {
            get { return this.isPendingParameterClientUpdateDuringExperimentEnabled; }
            // UpdateClient reads this only while the service manager reports an experiment
            // running; when it is false it switches to the HasDirtyParameters(true) check and the
            // three-argument send.
            set { this.isPendingParameterClientUpdateDuringExperimentEnabled = value; }
        }

        /// <summary>
        /// Gets the wait handle of this component.
        /// </summary>
        public ManualResetEvent WaitHandle
        {
            get { return this.waitHandle; }
            // The setter is private, so one event instance lives for the component's lifetime, and
            // overlapping operations are tracked by waitHandleCount instead of new handles.
            private set { this.waitHandle = value; }
        }

        /// <summary>
        /// Gets the component id.
        /// </summary>
        public string ComponentId
        {
            get { return this.componentId; }
            protected set { this.componentId = value; }
        }

        /// <summary>
        /// Gets or sets the timeout.
        /// </summary>
        public int Timeout
        {
            get { return this.timeout; }
            set { this.timeout = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether notifications are off.
        /// </summary>
        public bool IsSilent
        {
            get { return this.isSilent; }
            // When true, UpdateClient sends nothing for this component, though it still recurses
            // to the parent and still marks queued parameters pending.
            set { this.isSilent = value; }
        }

        /// <summary>
        /// Gets SubhardwareManager this HardwareComponent instance belongs to.
        /// </summary>
        public SubHardwareManager Manager
        {
            get { return this.manager; }
            private set { this.manager = value; }
        }

        /// <summary>
        /// Gets or sets the device configuration. 
        /// </summary>
        public DeviceConfiguration Configuration
        {
            get { return this.configuration; }
            // Implementations of FillConfiguration are expected to fill this object;
            // AddConfiguration saves whatever instance is current when it runs.
            protected set { this.configuration = value; } 
        }

        /// <summary>
        /// Gets the last alive timestamp.
        /// </summary>
        public DateTime LastAliveTimestamp
        {
            get
            {
                DateTime lastAliveTimestampTemp;
                // The lock pairs with the writers in SetLastAliveTime; a 64-bit DateTime read is
                // not guaranteed atomic in a 32-bit process, so reading without the lock could mix
                // halves of two values. Before the first SetLastAliveTime this returns
                // DateTime.MinValue.
                lock (this.lastAliveTimestampLock)
                {
                    lastAliveTimestampTemp = this.lastAliveTimestamp;
                }

                return lastAliveTimestampTemp;
            }
        }

        /// <summary>
        /// Gets or sets the parameters of this device.
        /// </summary>
        public ParameterCollection Parameters
        {
            get { return this.parameters; }
            protected set { this.parameters = value; }
        }

        /// <summary>
        /// Gets the license id for this component. 
        /// </summary>
        public virtual ZENLicenseID LicenseId
        {
            // None makes Initialize skip the license check; overrides name the license that must
            // be granted.
            get { return ZENLicenseID.None; }
        }

        /// <summary>
        /// Gets the product id required for this component.
        /// </summary>
        public virtual ZENProductID ProductID
        {
            get { return ZENProductID.None; }
        }

        /// <summary>
        /// Gets or sets the reference parameters against which validity checks are performed.
        /// </summary>
        public ParameterCollection ReferenceParameters
        {
            get { return this.referenceParameters; }
            // After construction only StoreCurrentParametersAsReferenceParameters replaces this
            // collection.
            private set { this.referenceParameters = value; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Initialize the device. ATTENTION: everything that updates parameters needs to take place after component registration!
        /// -> So do not call GetParameter/GetParameterValueAsString etc but only AddParameter. This is necessary to avoid incomplete 
        /// responses to the system!
        /// </summary>
        public virtual void Initialize()
        {
            // If a license is required and not granted, the method marks the component
            // uncontrollable and returns early, so the product check below is skipped; overrides
            // that call base can inspect IsControllable afterwards.
            ZENLicenseID license_id = LicenseId;
            if ( license_id != ZENLicenseID.None )
            {
                if ( !ZENLicensor.IsLicensed( license_id ) )
                {
                    IsControllable = false;
                    IsNotControllableReason = "Component not licensed.";
                    return;
                }
            }
            
            // A required product must equal the licensed product exactly; for example, with
            // LicenseId None, ProductID X and licensed product Y, only this branch runs and leaves
            // IsControllable false with the same reason text.
            ZENProductID license_product_id = ProductID;
            if ( license_product_id != ZENProductID.None )
            {
                if ( ZENLicensor.LicensedProduct != license_product_id )
                {
                    IsControllable = false;
                    IsNotControllableReason = "Component not licensed.";
                }
            }
        }

        /// <summary>
        /// Final initialization of the device.
        /// </summary>
        public virtual void InitializeFinal()
        {
        }

        /// <summary>
        /// Uninitialize the device.
        /// </summary>
        public abstract void Uninitialize();

        /// <summary>
        /// Updates the status of the parameters.
        /// </summary>
        /// <param name="status">The new parameter status.</param>
        public abstract void UpdateParameters(ParameterStatus status);

        /// <summary>
        /// Notification of Service shutdown.
        /// Is called before all components are shutdown (Uninitialzied). Allows for the notification of dependent devices of the shutdown.
        /// </summary>
        public virtual void UninitializeNotification()
        {
        }

        /// <summary>
        /// Add a parameter.
        /// </summary>
        /// <param name="name">Parameter name.</param>
        /// <returns>Instance of new parameter.</returns>
        public Parameter AddParameter(string name)
        {
            // The subscription is what routes Value and Status changes to
            // Parameter_PropertyChanged; a Parameter added straight to Parameters rather than
            // through this method raises no component events.
            Parameter parameter = new Parameter(name);
            parameters.Add(parameter);
            parameter.PropertyChanged += this.Parameter_PropertyChanged;
            return parameter;
        }

        /// <summary>
        /// Remove a parameter.
        /// </summary>
        /// <param name="name">Parameter name.</param>
        public void RemoveParameter(string name)
        {
            // An unknown name is a no-op; the handler is detached before removal so the removed
            // parameter can no longer queue tasks for this component.
            Parameter parameter = parameters.Find(name);
            if (parameter == null)
            {
                return;
            }
            
            parameter.PropertyChanged -= this.Parameter_PropertyChanged;

            parameters.Remove(parameter);
        }

        /// <summary>
        /// Get a parameter.
        /// </summary>
        /// <param name="name">Parameter name.</param>
        /// <returns>Parameter identified by given name.</returns>
        public Parameter GetParameter(string name)
        {
            // The result is whatever Find returns for the name; RemoveParameter treats a null
            // result as not found, so callers should expect null too.
            return parameters.Find(name);
        }

        /// <summary>
        /// Attempts to run a collection of parameters asynchronously from an XML string.
        /// </summary>
        /// <param name="xml">The XML string to deserialize.</param>
        /// <returns><c>true</c> if command could be executed.</returns>
        public bool PerformAsync(string xml)
        {
            // The local collection shadows the field, so the loaded XML never touches this
            // component's parameters; it is wrapped in a group and an apply request and handed to
            // the abstract PerformAsync overload.
            ParameterCollection parameters = new ParameterCollection();
            parameters.LoadFromXmlString(xml);

            return this.PerformAsync(new ApplyParameterCollectionsAsyncRequest(new ParameterCollectionGroup(parameters)));
        }

        /// <summary>
        /// Performs an asynchronous action.
        /// </summary>
        /// <param name="request">Request from user change.</param>
        /// <returns>
        /// <c>true</c> if command was submitted; <c>false</c> otherwise.
        /// </returns>
        public abstract bool PerformAsync(RequestBase request);

        /// <summary>
        /// Performs a synchronous action.
        /// </summary>
        /// <param name="request">Request from user change.</param>
        /// <returns>
        /// <c>true</c> if command was submitted; <c>false</c> otherwise.
        /// </returns>
        public abstract bool Perform(RequestBase request);

        /// <summary>
        /// Cleans the specified request.
        /// </summary>
        /// <param name="request">The request.</param>
        public virtual void Cleanup(RequestBase request)
        {
            // The order matters: waiters are released first so synchronous callers stop blocking,
            // then the subclass marks parameters Failed, and only then is that dirty state pushed
            // to the client.
            Log.DebugFormat(this.ToString() + "Cleanup()" );
            this.SetWaitHandleForced();
            this.UpdateParameters(ParameterStatus.Failed);
            this.UpdateClient(request);
        }

        /// <summary>
        /// Execute a background action every T timeout.
        /// </summary>
        public virtual void PerformBackground()
        {
        }

        /// <summary>
        /// Locks the hardware component to avoid unwanted changes during critical sections.
        /// </summary>
        public virtual bool Lock()
        {
            // The base lock always succeeds and does nothing; Unlock below is its matching no-op.
            return true;
        }

        /// <summary>
        /// Unlocks the hardware component to release the lock from <see cref="Lock"/>.
        /// </summary>
        public virtual bool Unlock()
        {
            return true;
        }

        /// <summary>
        /// Gets the device description as name.
        /// </summary>
        /// <returns>Device name.</returns>
        public string ToString()
        {
            // This yields the id in brackets plus a trailing space, for example "[Stage] ", which
            // is why log calls append the method name directly after it.
            return "[" + this.ComponentId + "] ";
        }

        /// <summary>
        /// Fills up the parameter collection with the current hardware state.
        /// </summary>
        /// <param name="parameterCollections">Collection where parameters will be added to.</param>
        public void AddHardwareState(ParameterCollectionGroup parameterCollections)
        {
            // A null target or a hidden component adds nothing and raises no error.
            if (parameterCollections == null)
            {
                return;
            }

            if (!this.IsVisibleToClient)
            {
                return;
            }

            // A clone is added instead of the live collection, and a component with no parameters
            // adds nothing, so the group never receives empty entries.
            ParameterCollection parameterCollection = this.parameters.Clone();
            if (parameterCollection.Count <= 0)
            {
                return;
            }

            parameterCollections.Add(parameterCollection);
        }

        /// <summary>
        /// Adds the configuration.
        /// </summary>
        /// <param name="parent">The parent.</param>
        public virtual void AddConfiguration(IXStorage parent)
        {
            if (!this.IsVisibleToClient)
            {
                return;
            }

            // The configuration is written under a Device element keyed by ComponentId inside
            // parent; subclasses that override should keep the visibility check so hidden
            // components stay out of the output.
            IXStorage deviceElement = parent.OpenElementById("Device", this.ComponentId);
            deviceElement.SaveElementData(this.Configuration);
        }

        /// <summary>
        /// Stores the current parameters as reference parameters for validity checks.
        /// </summary>
        public virtual void StoreCurrentParametersAsReferenceParameters()
        {
            // The reference set is replaced by a clone of the parameters as they are at the moment
            // of this call.
            this.ReferenceParameters = this.Parameters.Clone();
        }

        /// <summary>
        /// Sends a notification to the client that a parameter changed on the server.
        /// </summary>
        /// <param name="request">Request, which triggered prior to change</param>
        public void UpdateClient(RequestBase request)
        {
            // The parent is updated first, and because the parent runs this same logic, the chain
            // is walked recursively up to the top component before this component's own parameters
            // are handled.
            if (this.ParentComponent != null)
            {
                this.ParentComponent.UpdateClient(request);
            }

            // While the action manager still has this component queued,
            // SetAllValidAndDirtyToPending runs on the live collection before anything is sent,
            // whether or not the component is silent.
            if (this.actionManager != null && this.actionManager.QueueContains(this.ComponentId))
            {
                parameters.SetAllValidAndDirtyToPending();
            }

            // Branch choice: with the flag false and an experiment running, the code sends only if
            // HasDirtyParameters(true) holds, using the three-argument overload; in every other
            // case it uses the plain checks, and both paths require not silent and an initialized
            // service manager.
            if (!this.IsPendingParameterClientUpdateDuringExperimentEnabled && ServiceManager.Instance.IsExperimentRunning)
            {
                if (!this.IsSilent &&
                    ServiceManager.Instance.IsInitialized &&
                    this.parameters.HasDirtyParameters(true))
                {
                    ServiceManager.Instance.TakeServiceParametersAsync(request, this.parameters, true);
                }
            }
            else
            {
                if (!this.IsSilent &&
                    ServiceManager.Instance.IsInitialized &&
                    this.parameters.HasDirtyParameters())
                {
                    ServiceManager.Instance.TakeServiceParametersAsync(request, this.parameters);
                }
            }
        }

        /// <summary>
        /// Sets the wait handle to neutral (no waithandles).
        /// </summary>
        public void NeutralizeWaitHandle()
        {
            // Only the counter is zeroed and the event is not set, so a reset handle stays
            // non-signalled; for example, count 2 then Neutralize gives count 0, and the next
            // SetWaitHandle keeps 0 and then sets the event.
            lock (this.waitHandleLock)
            {
                this.waitHandleCount = 0;
            }
        }

        /// <summary>
        /// Resets the wait handle.
        /// </summary>
        public void ResetWaitHandle()
        {
            lock (this.waitHandleLock)
            {
                // Only the first of overlapping operations resets the event; for example, two
                // calls leave count 2, one SetWaitHandle gives count 1 with the event still reset,
                // and the second gives count 0 and sets it.
                if (this.waitHandleCount == 0)
                {
                    this.WaitHandle.Reset();
                }

                this.waitHandleCount++;
            }
        }

        /// <summary>
        /// Sets the wait handle.
        /// </summary>
        public void SetWaitHandle()
        {
            lock (this.waitHandleLock)
            {
                // This guard keeps the count from going negative on unmatched calls; an extra
                // SetWaitHandle at count 0 just sets the already signalled event again.
                if (this.waitHandleCount > 0)
                {
                    this.waitHandleCount = this.waitHandleCount - 1;
                }

                if (this.waitHandleCount == 0)
                {
                    this.WaitHandle.Set();
                }
            }
        }
        
        /// <summary>
        /// Sets all wait handles of this hardware component.
        /// </summary>
        public virtual void SetWaitHandleForced()
        {
            // Holding the same lock as ResetWaitHandle and SetWaitHandle keeps either of them from
            // interleaving between the Set and the zeroing.
            lock (this.waitHandleLock)
            {
                Log.DebugFormat(this.ToString() + "SetWaitHandleForced(): Wait handles will bet set");
                this.WaitHandle.Set();
                this.waitHandleCount = 0;
            }
        }

        /// <summary>
        /// Sets the last time the device was "seen alive"
        /// </summary>
        public void SetLastAliveTime()
        {
            // Only the timestamp write is locked; the manager is notified after the lock is
            // released, so its work never holds lastAliveTimestampLock.
            lock (this.lastAliveTimestampLock)
            {
                this.lastAliveTimestamp = DateTime.UtcNow;
            }

            this.componentManager.SignalMovingHardwareComponent(this, null);
        }

        /// <summary>
        /// Sets the last time the device was "seen alive"
        /// </summary>
        /// <param name="paras">String parameter list</param>
        public void SetLastAliveTime(string[] paras)
        {
            lock (this.lastAliveTimestampLock)
            {
                this.lastAliveTimestamp = DateTime.UtcNow;
            }

            // The array is copied into a new list; a null array makes the List constructor throw
            // ArgumentNullException, but only after the timestamp has already been updated.
            this.componentManager.SignalMovingHardwareComponent(this, new List<string>(paras));
        }

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="parameterName">The name of the changed parameter.</param>
        public virtual void OnPropertyChanged(string parameterName)
        {
            // The delegate is copied into a local first so a concurrent remove cannot null the
            // field between the check and the call.
            PropertyChangedEventHandler handler = this.propertyChanged;

            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(parameterName));
            }
        }

        /// <summary>
        /// Raises the <see cref="PropertyChangedValidState"/> event.
        /// </summary>
        /// <param name="parameterName">The name of the changed parameter.</param>
        public virtual void OnPropertyChangedValidState(string parameterName)
        {
            // This uses the same snapshot-then-invoke pattern as OnPropertyChanged, for the
            // valid-state subscribers.
            PropertyChangedEventHandler handler = this.propertyChangedValidState;

            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(parameterName));
            }
        }

        /// <summary>
        /// Determines action behavior.
        /// </summary>
        /// <returns>An instance of a class implements <see cref="IActionBehavior"/>. should not return <c>null</c>.</returns>
        public virtual IActionBehavior DetermineActionBehavior()
        {
            // ActionBehavior caches only non-null results, so with this base return it calls here
            // again on every read.
            return null;
        }

        /// <summary>
        /// Updates the configuration and client.
        /// </summary>
        public void UpdateConfigurationAndClient()
        {
            Log.Debug("UpdateConfigurationAndClient()"); 
            // FillConfiguration must run before AddConfiguration so the saved data is current; a
            // hidden component still sends the empty HardwareSetting root, and the send carries no
            // request.
            IXStorage parent = new XStorage("HardwareSetting");
            this.FillConfiguration();
            this.AddConfiguration(parent);
            ServiceManager.Instance.TakeDevicesConfigurationAsync(null, parent);
            
            // The property name "Configuration" stands for the configuration case of the
            // valid-state event, and the task is queued only if subscribers exist right now.
            if(this.propertyChangedValidState != null)
                ServiceManager.Instance.TakeBackgroundTask(new PropertyChangedValidStateTask(this, "Configuration"));
        }

        /// <summary>
        /// Fills up the device configuration.
        /// </summary>
        public abstract void FillConfiguration();

        /// <summary>
        /// Determines interaction behavior.
        /// </summary>
        /// <returns>An instance of a class implements <see cref="IInteractionBehavior"/>. should not return <c>null</c>.</returns>
        protected virtual IInteractionBehavior DetermineInteractionBehavior()
        {
            // The base returns null, so InteractionBehavior keeps re-invoking this until an
            // override returns an instance.
            return null;
        }

        /// <summary>
        /// Invoked when a <see cref="Parameter"/> property has changed.
        /// </summary>
        /// <param name="sender">Instance of changed <see cref="Parameter"/>.</param>
        /// <param name="e">Event argument.</param>
        private void Parameter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Parameter senders are handled, which in practice means parameters subscribed
            // through AddParameter.
            Parameter parameter = sender as Parameter;
            if (parameter == null)
            {
                return;
            }

            // Only Value and Status changes are relayed; any other property name is ignored.
            if (e.PropertyName == "Value" ||
                e.PropertyName == "Status")
            {
                if (this.HasPropertyChangedSubscriber)
                {
                    // The event is not raised here; a task naming this component and parameter
                    // goes to the service manager's background task queue.
                    ServiceManager.Instance.TakeBackgroundTask(new PropertyChangedTask(this, parameter.Name));
                }

                if (this.HasPropertyChangedValidStateSubscriber)
                {
                    // The filter uses the status at the time of the change: for example, a
                    // parameter that turns Pending reaches only PropertyChanged, while one that
                    // turns Valid or Failed reaches both events.
                    if (parameter.Status == ParameterStatus.Valid || parameter.Status == ParameterStatus.Failed)
                    {
                        ServiceManager.Instance.TakeBackgroundTask(new PropertyChangedValidStateTask(this, parameter.Name));
                    }
                }
            }
        }
        #endregion Methods
    }
}
