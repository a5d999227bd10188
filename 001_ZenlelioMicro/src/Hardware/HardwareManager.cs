/*
 * Acts as the process-wide coordinator of hardware. Initialize finds sub-manager types through
 * attribute reflection and loads the requested ones in instantiation order. It then gathers their
 * components into controllable and complete registries, attaches connectors, builds the microscope
 * configuration and prunes its beam paths. Clients receive parameter snapshots and configuration
 * storages built from those registries, and access to the registries is guarded by the public Lock
 * object. Separately, a repeating timer tracks the time of the last moving-component signal and
 * raises NoHardwareComponentIsMoving once signals pause, passing the component and parameter pairs
 * gathered since the previous event. Lookups and client updates return nothing useful until
 * Initialize has run, and Uninitialize empties the registries again.
 */
namespace Zenlelio.Micro.Hardware
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Reflection;
  using System.Threading;
  using Zenlelio.Micro.Devices;
  using Zenlelio.Micro.Diagnostics;
  using Zenlelio.Micro.Reflection;

  /// <summary>
  /// The hardware manager. This is a singleton class.
  /// </summary>
  public sealed class HardwareManager
  {
    /// <summary>
    ///   The singleton.
    /// </summary>
    private static readonly Lazy<HardwareManager> Lazy = new Lazy<HardwareManager>(() => new HardwareManager());

    /// <summary>
    /// Holds the sub hardware managers
    /// </summary>
    private readonly List<SubHardwareManager> moduleManagers = new List<SubHardwareManager>();

    /// <summary>
    /// Holds the configurable hardware components
    /// </summary>
    private readonly Dictionary<string, IHardwareComponent> components = new Dictionary<string, IHardwareComponent>();

    /// <summary>
    /// Holds all hardware components
    /// </summary>
    private readonly Dictionary<string, IHardwareComponent> componentsAll = new Dictionary<string, IHardwareComponent>();

    /// <summary>
    /// Keeps the keys of all configurable hardware components
    /// </summary>
    private readonly List<string> hardwareComponentIds = new List<string>();

    /// <summary>
    /// Keeps the keys of all hardware components
    /// </summary>
    private readonly List<string> hardwareComponentAllIds = new List<string>();

    /// <summary>
    ///   The configurable hardware components.
    /// </summary>
    private readonly List<IHardwareComponent> hardwareComponents = new List<IHardwareComponent>();

    /// <summary>
    ///   The hardware components.
    /// </summary>
    private readonly List<IHardwareComponent> hardwareComponentsAll = new List<IHardwareComponent>();

    /// <summary>
    ///   The module manager connectors.
    /// </summary>
    private readonly List<ISubHardwareManagerConnector> moduleManagerConnectors = new List<ISubHardwareManagerConnector>();

    /// <summary>
    ///   The component connectors.
    /// </summary>
    private readonly List<IHardwareComponentConnector> componentConnectors = new List<IHardwareComponentConnector>();

    /// <summary>
    ///   The timer that detects the event of "No hardware component is moving".
    /// </summary>
    private readonly System.Timers.Timer isNotMovingTimer = new System.Timers.Timer();

    /// <summary>
    /// Contains all components that were signalling to be moving since the last event has been fired.
    /// </summary>
    private readonly HashSet<Tuple<IHardwareComponent, string>> movingComponentsAndParameters = new HashSet<Tuple<IHardwareComponent, string>>();

    /// <summary>
    /// Synchronizes the accesses to the movingComponentsAndParameters
    /// </summary>
    private readonly object movingComponentsLock = new object();

    /// <summary>
    ///   The log.
    /// </summary>
    private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(HardwareManager));

    /// <summary>
    ///   The Period to check for the "No hardware component is moving" event.
    /// </summary>
    private const int IsNotMovingTimerPerdiod = 300;

    /// <summary>
    /// The maximum allowed delay between the "No hardware component is moving" event and the all-clear signal from the hardware components.
    /// </summary>
    private const int IsNotMovingEventMaxDelay = 200;

    /// <summary>
    /// The is silent.
    /// </summary>
    private bool isSilent;

    /// <summary>
    /// The time stamp of the last signal received about a moving component.
    /// </summary>
    private DateTime lastMovingComponentSignal;

    /// <summary>
    /// Prevents a default instance of the <see cref="HardwareManager" /> class from being created.
    /// Initializes a new instance of the <see cref="HardwareManager" /> class. 
    /// Initializes a new instance of the <see cref="HardwareManager"/> class.
    /// </summary>
    private HardwareManager()
    {
      // Lazy<T> in its default thread-safe mode runs this constructor once, on the first read of
      // Instance, so the timer below starts at that moment rather than at Initialize.
      this.IsInitialized = false;

      // by default it checks every 300 ms whether someone signalled that something is moving.
      this.isNotMovingTimer = new System.Timers.Timer();
      // With a 300 ms period and a 200 ms quiet threshold, a pause is noticed between about 200
      // and 500 ms after the last signal; a signal at t=0 followed by silence is caught by a tick
      // at t=300 because 300 > 200, while a signal 199 ms before a tick waits for the next one,
      // 499 ms after it.
      this.isNotMovingTimer.Interval = IsNotMovingTimerPerdiod;
      // System.Timers.Timer raises Elapsed on a thread-pool thread, so the handler runs
      // concurrently with SignalMovingHardwareComponent and with whatever thread called Instance.
      this.isNotMovingTimer.Elapsed += this.IsNotMovingTimer_Elapsed;
      // AutoReset makes the check repeat every period for as long as the singleton exists;
      // Initialize and Uninitialize do not touch the timer.
      this.isNotMovingTimer.AutoReset = true;
      this.isNotMovingTimer.Start();
      
      // Lock guards the component registries and is a separate object from movingComponentsLock,
      // so moving signals never wait for long operations such as Initialize.
      this.Lock = new object();
    }

    /// <summary>
    /// The event that is fired if no hardware component is moving.
    /// </summary>
    public event EventHandler<NoHardwareComponentIsMovingEventArgs> NoHardwareComponentIsMoving;

    /// <summary>
    ///   Gets the current instance of the <see cref="HardwareManager" /> class.
    /// </summary>
    /// <value> The instance. </value>
    public static HardwareManager Instance
    {
      get
      {
        return Lazy.Value;
      }
    }

    /// <summary>
    ///   Gets the sub hardware managers.
    /// </summary>
    /// <value> The sub hardware managers. </value>
    public List<SubHardwareManager> ModuleManagers
    {
      get
      {
        // The internal list itself is returned, so callers see managers added by Initialize and
        // the Clear done by Uninitialize.
        return this.moduleManagers;
      }
    }

    /// <summary>
    /// Gets the micro scope configuration.
    /// </summary>
    /// <value>The micro scope configuration.</value>
    public MicroscopeConfiguration MicroscopeConfiguration { get; private set; }

    /// <summary>
    /// Gets the hardware lock.
    /// </summary>
    /// <value>The lock.</value>
    public object Lock { get; private set; }

    /// <summary>
    /// Gets all active/configurable hardware components.
    /// </summary>
    /// <value>The hardware components.</value>
    public List<IHardwareComponent> HardwareComponents
    {
      get
      {
        // Holds only components whose IsControllable was true during Initialize; the same list
        // object is returned, so Uninitialize empties it for callers too.
        return this.hardwareComponents;
      }
    }

    /// <summary>
    /// Gets all active/configurable hardware components.
    /// </summary>
    /// <value>The hardware components.</value>
    public List<string> HardwareComponentIds
    {
      get
      {
        return this.hardwareComponentIds;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is silent.
    /// </summary>
    /// <value><c>true</c> if this instance is silent; otherwise, <c>false</c>.</value>
    public bool IsSilent
    {
      internal get
      {
        return this.isSilent;
      }

      set
      {
        // Only controllable components receive the flag; components present only in
        // HardwareComponentsAll keep their own value, and components registered by a later
        // Initialize do not get the stored value reapplied.
        foreach (var component in this.HardwareComponents)
        {
          component.IsSilent = value;
        }

        this.isSilent = value;
      }
    }

    /// <summary>
    ///   Gets all hardware components.
    /// </summary>
    /// <value> The hardware components. </value>
    public List<IHardwareComponent> HardwareComponentsAll
    {
      get
      {
        return this.hardwareComponentsAll;
      }
    }

    /// <summary>
    ///   Gets all hardware components.
    /// </summary>
    /// <value> The hardware components. </value>
    internal List<string> HardwareComponentAllIds
    {
      get
      {
        return this.hardwareComponentAllIds;
      }
    }

    /// <summary>
    ///   Gets the error message where initialization failed.
    /// </summary>
    /// <value> The error message. </value>
    internal string Error
    {
      get
      {
        // Joins the Error text of every sub-manager that failed to initialize and reported one,
        // separated by newlines; two failures with errors A and B give A, a newline, then B, and
        // no failures give an empty string.
        string result = string.Empty;
        foreach (var moduleManager in this.moduleManagers)
        {
          if (!moduleManager.IsInitialized && !string.IsNullOrEmpty(moduleManager.Error))
          {
            if (string.IsNullOrEmpty(result))
            {
              result = moduleManager.Error;
            }
            else
            {
              result += "\n" + moduleManager.Error;
            }
          }
        }
        
        return result;
      }
    }

    /// <summary>
    ///   Gets the Versions that should be reported to the client.
    /// </summary>
    /// <value> The Version string. </value>
    internal string Version
    {
      get
      {
        string result = string.Empty;
        foreach (var moduleManager in this.moduleManagers)
        {
          if (string.IsNullOrEmpty(result))
          {
            result = moduleManager.Version;
          }
          else
          {
            result += ", " + moduleManager.Version;
          }
        }
        
        return result;
      }
    }

    /// <summary>
    ///   Gets a value indicating whether this instance is initialized.
    /// </summary>
    /// <value> <c> true </c> if this instance is initialized; otherwise, <c> false </c> . </value>
    internal bool IsInitialized { get; private set; }

    /// <summary>
    /// Check if component is existing in current hardware setting.
    /// </summary>
    public bool ContainsHardwareComponent(string componentLocation)
    {
      // Parses the string into a ComponentId and searches only controllable components; a null
      // parse result gives false.
      return CustomContains(ComponentId.FromString(componentLocation), this.components) != null;
    }

    /// <summary>
    /// Get the hardware component in current hardware setting.
    /// </summary>
    public IHardwareComponent HardwareComponentById(string componentLocation)
    {
      // Returns null both for unknown ids and for components that exist but are not controllable;
      // HardwareComponentAllById covers the latter.
      return CustomContains(ComponentId.FromString(componentLocation), this.components);
    }

    /// <summary>
    /// Check if component is existing in and hardware settings.
    /// </summary>
    public bool ContainsHardwareComponentAll(string componentLocation)
    {
      // Same search as ContainsHardwareComponent, but over every registered component, including
      // those that are not controllable.
      return CustomContains(ComponentId.FromString(componentLocation), this.componentsAll) != null;
    }

    /// <summary>
    /// Get the hardware component in complete hardware setting.
    /// </summary>
    public IHardwareComponent HardwareComponentAllById(string componentLocation)
    {
      return CustomContains(ComponentId.FromString(componentLocation), this.componentsAll);
    }

    /// <summary>
    /// Updates the client with the full hardware setting, i.e. the current hardware state of all hardware components.
    /// </summary>
    /// <param name="request">
    /// The request.
    /// </param>
    public void UpdateClientWithFullHardwareSetting(RequestBase request)
    {
      Log.Debug("UpdateClientWithFullHardwareSetting()" );

      var collectionGroup = new ParameterCollectionGroup();
      lock (this.Lock)
      {
        // Every controllable component first refreshes its full parameter set inside the lock, so
        // the snapshot reflects current hardware and no registry change interleaves.
        this.HardwareComponents.ForEach(component => component.UpdateParameters(ParameterStatus.Full));
        foreach (var hardwareComponent in this.HardwareComponents)
        {
          // Each component adds its state to the shared group and then has its client-dirty marks
          // cleared, so those values count as already delivered to the client.
          hardwareComponent.AddHardwareState(collectionGroup);
          hardwareComponent.Parameters.ClearClientDirty();
        }
      }

      // Sending happens after the lock is released, so the client call does not hold up other
      // users of Lock.
      ServiceManager.Instance.TakeParameterAsync(request, collectionGroup);
    }

    /// <summary>
    /// Gets a full ParameterCollecionGroup of the components witht the given ids.
    /// </summary>
    /// <returns>A complete ParameterCollectionGroup</returns>
    public ParameterCollectionGroup GetFullParameterCollectionGroup(Func<IHardwareComponent, bool> excludeFunc)
    {
      var collectionGroup = new ParameterCollectionGroup();
      lock (this.Lock)
      {
        foreach (var hardwareComponent in this.HardwareComponents)
        {
          // A null excludeFunc includes every controllable component; components for which it
          // returns true are skipped and not refreshed either.
          if (excludeFunc != null && excludeFunc(hardwareComponent))
          {
            continue;
          }
          
          hardwareComponent.UpdateParameters(ParameterStatus.Full);
          // Parameters of all included components are merged into one group; components outside
          // HardwareComponents never appear.
          collectionGroup.Merge(hardwareComponent.Parameters.Clone());
        }
      }

      return collectionGroup;
    }

    /// <summary>
    /// Gets the hardware setting and configuration.
    /// </summary>
    /// <returns>
    /// An IXStorage containing the parameter information and microscope configuration.
    /// </returns>
    public IXStorage GetHardwareSettingAndConfiguration()
    {
        Log.Debug("GetHardwareSettingAndConfiguration()");
        var storage = new XStorage("HardwareSetting");
      // Passing null excludes no component, so the parameter part covers every controllable
      // component.
      var parameter = this.GetFullParameterCollectionGroup(null);
      parameter.SaveToXml(storage);
      // The Configuration element receives the microscope configuration under the microscope id,
      // followed by the configuration of each controllable component.
      var configStorage = storage.OpenPath("Configuration");
      IXStorage devicesStorage = configStorage.OpenElementById("Device", CoreComponentDefinitions.MicroscopeId.Id);
      // MicroscopeConfiguration stays null until Initialize has run, and it is passed to
      // SaveElementData as it is.
      devicesStorage.SaveElementData(this.MicroscopeConfiguration);
      lock (this.Lock)
      {
        this.HardwareComponents.ForEach(component => component.AddConfiguration(configStorage));
      }

      return storage;
    }

    /// <summary>
    /// Initializes this instance.
    /// </summary>
    /// <param name="initializeServiceData">The initialize service data.</param>
    /// <returns>A value indicating if the HardwareManager is initialized.</returns>
    internal bool Initialize(InitializeServiceData initializeServiceData)
    {
        Log.DebugFormat("Initialize( SubHardwareManagers:{0} )", initializeServiceData.SubHardwareManagers);

        // A call while already initialized changes nothing and returns false, so the return value
        // alone does not tell this case from a failed initialization; IsInitialized stays true.
        if (this.IsInitialized)
      {
        Log.DebugFormat("Initialize(): Already initialized!");
        return false;
      }

      // Connector lists are emptied before being refilled, whereas moduleManagers and the
      // component registries are emptied only by Uninitialize.
      this.moduleManagerConnectors.Clear();
      this.componentConnectors.Clear();

      // Every type carrying SubHardwareManagerAttribute is found by reflection; entries whose
      // attribute is not of that type are dropped, and a null collection leaves the list empty so
      // no manager is loaded.
      var typeCollection = AssemblyAttributeReflector.Instance.GetTypesForAttribute(typeof(SubHardwareManagerAttribute));
      var list = new List<Pair<SubHardwareManagerAttribute, TypeInformation>>();
      if (typeCollection != null)
      {
        foreach (var item in typeCollection.Values)
        {
          var moduleManagerAttribute = item.Attribute as SubHardwareManagerAttribute;
          if (moduleManagerAttribute != null)
          {
            list.Add(new Pair<SubHardwareManagerAttribute, TypeInformation>(moduleManagerAttribute, item));
          }
        }

        // Sorts ascending by InstantiationOrder, so lower values are loaded, initialized and
        // configured first; attributes with orders 2, 0 and 1 load in the order 0, 1, 2.
        list.Sort((a, b) => a.First.InstantiationOrder < b.First.InstantiationOrder ? -1 : (a.First.InstantiationOrder > b.First.InstantiationOrder ? 1 : 0));
      }

      // The semicolon-separated setting is split and each name trimmed: ' A.Mgr ; B.Mgr' gives
      // 'A.Mgr' and 'B.Mgr', which are matched against full type names.
      var moduleManagersToLoad = new List<string>((initializeServiceData.SubHardwareManagers ?? string.Empty).Trim().Split(';')).ConvertAll(e => e.Trim());
      foreach (var pair in list)
      {
        // An empty setting loads every discovered manager; otherwise only listed names load,
        // compared case-sensitively by List.Contains.
        if (string.IsNullOrEmpty(initializeServiceData.SubHardwareManagers) || moduleManagersToLoad.Contains(pair.Second.Type.FullName))
        {
          var moduleManager = GetModuleManagerSingleton(pair.First, pair.Second);
          // A null result means the type or its instance property could not be resolved; the
          // manager is skipped, with only the log written in GetModuleManagerSingleton.
          if (moduleManager != null)
          {
            this.moduleManagers.Add(moduleManager);
            Log.InfoFormat("Added sub-manager: '{0}'", pair.Second.Type.FullName);
          }
        }
      }

      // Sub-manager connectors are created and handed this instance before any sub-manager's
      // Initialize runs and before the registries are filled.
      var moduleManagerConnectorTypes = AssemblyAttributeReflector.Instance.GetTypesForAttribute(typeof(SubHardwareManagerConnectorAttribute));
      if (moduleManagerConnectorTypes != null)
      {
        foreach (var item in moduleManagerConnectorTypes.Values)
        {
          var moduleManagerConnectorTypeInformation = item;
          // Types whose instance is not an ISubHardwareManagerConnector are skipped.
          var moduleManagerConnector = moduleManagerConnectorTypeInformation.CreateInstance() as ISubHardwareManagerConnector;
          if (moduleManagerConnector == null)
          {
            continue;
          }

          moduleManagerConnector.Initialize(this);
          this.moduleManagerConnectors.Add(moduleManagerConnector);
        }
      }

      var initialized = true;
      // The remaining steps run under Lock, so readers that take Lock never see half-filled
      // registries.
      lock (this.Lock)
      {
        foreach (var manager in this.moduleManagers)
        {
          SubHardwareManager subManagerManager = manager;
          // A failing manager only clears the overall result; its components are still collected
          // and every later step still runs.
          if (!subManagerManager.Initialize(initializeServiceData))
          {
            initialized = false;
          }

          foreach (var component in subManagerManager.Components)
          {
            // Controllable components go into both registries, others only into the complete one.
            // The dictionaries keep the last component for a repeated id, while the id and
            // component lists append, so a repeated id appears twice in the lists.
            if (component.IsControllable)
            {
              this.components[component.ComponentId] = component;
              this.hardwareComponentIds.Add(component.ComponentId);
              this.hardwareComponents.Add(component);
            }

            this.componentsAll[component.ComponentId] = component;
            this.hardwareComponentAllIds.Add(component.ComponentId);
            this.hardwareComponentsAll.Add(component);
          }
        }

        // Component connectors are created only after all components are registered, so their
        // Initialize can already find components through this manager.
        var componentConnectorTypes = AssemblyAttributeReflector.Instance.GetTypesForAttribute(typeof(HardwareComponentConnectorAttribute));
        if (componentConnectorTypes != null)
        {
          foreach (var item in componentConnectorTypes.Values)
          {
            var componentConnectorTypeInformation = item;
            var componentConnector = componentConnectorTypeInformation.CreateInstance() as IHardwareComponentConnector;
            if (componentConnector == null)
            {
              continue;
            }

            componentConnector.Initialize(this);
            this.componentConnectors.Add(componentConnector);
          }
        }

        // The configuration is built before FillConfiguration and InitializeFinal, so those steps
        // run with the property already set; PruneLightPaths later edits this same object.
        this.MicroscopeConfiguration = this.GetMicroscopeConfiguration();

        // FillConfiguration(true) runs on every manager before any manager's InitializeFinal, both
        // in instantiation order.
        this.moduleManagers.ForEach(manager => manager.FillConfiguration(true));
        this.moduleManagers.ForEach(manager => manager.InitializeFinal());

        // A full parameter refresh after final initialization gives every controllable component
        // complete parameters before clients ask for them.
        this.HardwareComponents.ForEach(component => component.UpdateParameters(ParameterStatus.Full));

        // Pruning needs componentsAll filled, because leaves are resolved against it, and it
        // changes the beam paths of MicroscopeConfiguration in place, so clients later receive the
        // pruned tree.
        this.PruneLightPaths(this.MicroscopeConfiguration);
      }

      // IsInitialized is set outside the lock and only after every step has run.
      this.IsInitialized = initialized;

      return this.IsInitialized;
    }

    /// <summary>
    /// The uninitialize.
    /// </summary>
    internal void Uninitialize()
    {
      Log.Debug("Uninitialize()");
      // Teardown runs in this order: managers are notified, then component connectors and
      // sub-manager connectors are uninitialized, and only then the managers themselves.
      foreach (var manager in this.moduleManagers)
      {
        SubHardwareManager subManagerManager = manager;
        // Each call is wrapped so that a throwing manager or connector is logged and the remaining
        // ones are still torn down.
        try
        {
          subManagerManager.UninitializeNotification();
        }
        catch (Exception exception)
        {
          ServiceManager.Instance.LogException(exception);
        }
      }

      foreach (var connector in this.componentConnectors)
      {
        try
        {
          connector.Uninitialize();
        }
        catch (Exception exception)
        {
          ServiceManager.Instance.LogException(exception);
        }
      }

      foreach (var connector in this.moduleManagerConnectors)
      {
        try
        {
          connector.Uninitialize();
        }
        catch (Exception exception)
        {
          ServiceManager.Instance.LogException(exception);
        }
      }

      foreach (var manager in this.moduleManagers)
      {
        SubHardwareManager subManagerManager = manager;
        try
        {
          subManagerManager.Uninitialize();
        }
        catch (Exception exception)
        {
          ServiceManager.Instance.LogException(exception);
        }
      }

      // Registries are cleared under Lock after all teardown calls, so readers that take Lock see
      // either the full set or an empty one; MicroscopeConfiguration keeps its last value.
      lock (this.Lock)
      {
        this.moduleManagers.Clear();
        this.components.Clear();
        this.componentsAll.Clear();
        this.hardwareComponentIds.Clear();
        this.hardwareComponentAllIds.Clear();
        this.hardwareComponents.Clear();
        this.hardwareComponentsAll.Clear();
        this.moduleManagerConnectors.Clear();
        this.componentConnectors.Clear();
      }

      this.IsInitialized = false;
      
      Log.Debug("Uninitialize() DONE");
    }

    /// <summary>
    ///   Notifies the client of the current microscope configuration.
    /// </summary>
    /// <remarks>
    ///   Called from the startup shell script to let the client know the
    ///   configuration.
    /// </remarks>
    internal void UpdateClientWithMicroscopeConfiguration(RequestBase request)
    {
        Log.Debug("UpdateClientWithMicroscopeConfiguration()");

        var storage = new XStorage("HardwareSetting");
      IXStorage devicesStorage = storage.OpenElementById("Device", "Microscope");
      // Before Initialize the configuration is null and nothing is sent to the client.
      if (this.MicroscopeConfiguration != null)
      {
        devicesStorage.SaveElementData(this.MicroscopeConfiguration);
        ServiceManager.Instance.TakeMicroscopeConfigurationAsync(request, storage);
      }
    }

    /// <summary>
    ///   Notifies the client of the components that are active.
    /// </summary>
    /// <remarks>
    ///   Called from the startup shell script to let the client know the
    ///   configuration.
    /// </remarks>
    internal void UpdateClientWithDevicesConfiguration(RequestBase request)
    {
        Log.Debug("UpdateClientWithDevicesConfiguration()");


        var storage = new XStorage("HardwareSetting");
      lock (this.Lock)
      {
        // Unlike GetHardwareSettingAndConfiguration, this covers every component, controllable or
        // not.
        this.HardwareComponentsAll.ForEach(component => component.AddConfiguration(storage));      
      }

      ServiceManager.Instance.TakeDevicesConfigurationAsync(request, storage);
    }

    /// <summary>
    /// Signals the hardware manager that the specified component is moving.
    /// </summary>
    /// <param name="component">
    /// The component that signals its moving state.
    /// </param>
    /// <param name="parameters">
    /// The parameters that are changing.
    /// </param>
    internal void SignalMovingHardwareComponent(IHardwareComponent component, List<string> parameters)
    {
      // The set holds pairs, and Tuple compares its items, so repeated signals for the same
      // component and parameter are stored once.
      lock (this.movingComponentsLock)
      {
        // A null list records the component once with a null parameter; an empty list records
        // nothing but still refreshes the timestamp.
        if (parameters == null)
        {
          this.movingComponentsAndParameters.Add(new Tuple<IHardwareComponent, string>(component, null));
        }
        else
        {
          foreach (string parameter in parameters)
          {
            this.movingComponentsAndParameters.Add(new Tuple<IHardwareComponent, string>(component, parameter));
          }
        }
      }

      // The timestamp is written outside the lock; it also replaces the DateTime.MaxValue left by
      // the timer, which re-arms the quiet check.
      this.lastMovingComponentSignal = DateTime.UtcNow;
    }

    /// <summary>
    ///   Loads and instantiates the module manager declared in a certain assembly.
    /// </summary>
    /// <param name="managerAttribute">
    ///   The manager attribute.
    /// </param>
    /// <param name="typeInformation"> The type information. </param>
    /// <returns> The module manager, or <s see="null" />. </returns>
    private static SubHardwareManager GetModuleManagerSingleton(SubHardwareManagerAttribute managerAttribute, TypeInformation typeInformation)
    {
      // Loads the assembly named in the type information and resolves the type without throwing
      // when it is missing; a null result makes Initialize skip this manager.
      Assembly assembly = Assembly.Load(typeInformation.Assembly);
      if (assembly == null)
      {
        return null;
      }

      Type managerType = assembly.GetType(typeInformation.TypeName, false);
      if (managerType == null)
      {
        return null;
      }

      // Load singleton
      PropertyInfo instanceProperty;
      try
      {
        // GetProperty throws AmbiguousMatchException when several public properties share the
        // name; that case and a missing property are logged and give null.
        instanceProperty = managerType.GetProperty(managerAttribute.InstanceProperty);
      }
      catch (AmbiguousMatchException exception)
      {
        Log.ErrorFormat("Error while loading module manager '{0}': the type could not be accessed. ({1})", typeInformation.TypeName, exception.Message);
        return null;
      }

      if (instanceProperty == null)
      {
        Log.ErrorFormat("Error while loading module manager '{0}': the instance property '{1}' could not be found via reflection.", typeInformation.TypeName, managerAttribute.InstanceProperty);
        return null;
      }

      SubHardwareManager managerInstance = null;
      Exception reflectionException = null;
      try
      {
        // Passing a null target reads the property as a static one; a value that is not a
        // SubHardwareManager becomes null through the as cast.
        managerInstance = instanceProperty.GetValue(null, null) as SubHardwareManager;
      }
      catch (TargetException exception)
      {
        reflectionException = exception;
      }
      catch (MethodAccessException exception)
      {
        reflectionException = exception;
      }
      catch (TargetInvocationException exception)
      {
        reflectionException = exception;
      }

      // Only the three reflection exceptions above are logged and turned into null; any other
      // exception propagates to Initialize.
      if (reflectionException != null)
      {
        Log.ErrorFormat("Error while loading module manager '{0}': the instance property '{1}' could not be accessed via reflection. ({2})", typeInformation.TypeName, managerAttribute.InstanceProperty, reflectionException.Message);
        return null;
      }

      return managerInstance;
    }

    /// <summary>
    /// Is calles my the the timer, it checks if no hardware component did signal to be moving for a while. If so,
    /// an event is fired.
    /// </summary>
    /// <param name="sender">
    /// The sender.
    /// </param>
    /// <param name="e">
    /// The e.
    /// </param>
    private void IsNotMovingTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
      // The field starts at default(DateTime), so the first tick after construction fires with an
      // empty set. Afterwards it fires once per quiet period: with signals at t=0 and t=150, a
      // tick at t=300 sees 150 ms, not over 200, and the tick at t=600 fires.
      if (DateTime.UtcNow.Subtract(this.lastMovingComponentSignal).TotalMilliseconds > IsNotMovingEventMaxDelay)
      {
        // Prevents signals being processed out of sync: We just fired an event, but new events have
        // already started to arrive
        this.lastMovingComponentSignal = DateTime.MaxValue;

        // Get the subscribers receiving the event
        EventHandler<NoHardwareComponentIsMovingEventArgs> ev = this.NoHardwareComponentIsMoving;
        HashSet<Tuple<IHardwareComponent, string>> snapshot;
        lock (this.movingComponentsLock)
        {
          snapshot = new HashSet<Tuple<IHardwareComponent, string>>(this.movingComponentsAndParameters);
        }

        // While the timestamp stays at MaxValue, the difference tested above is negative, so ticks
        // do nothing until SignalMovingHardwareComponent writes a new time. The local copy of the
        // delegate keeps an unsubscribe between the null check and the call from causing a null
        // invocation.
        if (ev != null)
        {
          NoHardwareComponentIsMovingEventArgs eventArgs;
          lock (this.movingComponentsLock)
          {
            // The arguments are built from the set while movingComponentsLock is held, and
            // handlers run after it is released, so a handler can call
            // SignalMovingHardwareComponent without blocking.
            eventArgs = new NoHardwareComponentIsMovingEventArgs(snapshot);
          }

          // Handlers run synchronously on the timer's pool thread; System.Timers.Timer does not
          // wait for them, so a slow handler can overlap the next tick.
          ev(this, eventArgs);
        }

        // Only now reset the collection of moving components, thus allowing signals for new
        // components in the collection to live until the next time "no component is moving" is called.
        lock (this.movingComponentsLock)
        {
          // The reported entries are removed even when there are no subscribers; entries added
          // while handlers ran stay for the next event.
          this.movingComponentsAndParameters.ExceptWith(snapshot);
        }
      }
    }

    /// <summary>
    /// Gets the serializable microscope configuration.
    /// </summary>
    /// <returns> The serializable MicroscopeConfiguration . </returns>
    private MicroscopeConfiguration GetMicroscopeConfiguration()
    {
      var microscopeConfiguration = new MicroscopeConfiguration();
      // Every manager receives the same object by ref, in instantiation order, and fills in its
      // part; through the ref a manager may also replace it.
      microscopeConfiguration.Id = CoreComponentDefinitions.MicroscopeId.Id;
      microscopeConfiguration.IsAvailable = true;

      foreach (var availableManager in this.moduleManagers)
      {
        availableManager.FillMicroscopeConfiguration(ref microscopeConfiguration);
      }

      return microscopeConfiguration;
    }

    /// <summary>
    /// Prunes light paths from unavailable components.
    /// </summary>
    /// <param name="configuration">The configuration.</param>
    private void PruneLightPaths(MicroscopeConfiguration configuration)
    {
      // Each of the three named paths is pruned only if present. The illumination paths keep
      // branches ending in an emitter, and the observation path keeps branches ending in a
      // detector. The root node itself is never removed, because the return values are ignored
      // here.
      if (configuration.BeamPaths.ContainsKey("TransmittedLightPath"))
      {
        this.PruneLightSourcesRecursive(configuration.BeamPaths["TransmittedLightPath"]);
      }

      if (configuration.BeamPaths.ContainsKey("ReflectedLightPath"))
      {
        this.PruneLightSourcesRecursive(configuration.BeamPaths["ReflectedLightPath"]);
      }

      if (configuration.BeamPaths.ContainsKey("ObservationPath"))
      {
        this.PruneLightSinksRecursive(configuration.BeamPaths["ObservationPath"]);
      }
    }

    /// <summary>
    /// Prunes the light sources recursive.
    /// </summary>
    /// <param name="node">The node.</param>
    /// <returns>If a source was found.</returns>
    private bool PruneLightSourcesRecursive(BeamPathNode node)
    {
      // Returns true when the node should be removed. A leaf is kept only if it resolves to a
      // known component configured as an emitter; names that resolve to nothing are removed.
      if (node.Successors.Count == 0)
      {
        IHardwareComponent hardwareComponent = CustomContains(ComponentId.FromString(node.Name), this.componentsAll);
        if (hardwareComponent != null)
        {
          return !hardwareComponent.Configuration.IsEmitter;
        }

        return true;
      }
      else
      {
        bool allSuccessorsArePruned = true;
        List<BeamPathNode> successorsToBePruned = new List<BeamPathNode>();
        foreach (BeamPathNode successor in node.Successors)
        {
          // successorIsEmitter holds the successor's removal flag, which is true when that branch
          // has no emitter left.
          bool successorIsEmitter = this.PruneLightSourcesRecursive(successor);
          allSuccessorsArePruned &= successorIsEmitter;
          if (successorIsEmitter)
          {
            successorsToBePruned.Add(successor);
          }
        }

        // Removal is deferred to a second loop so Successors is not changed while it is being
        // enumerated.
        foreach (BeamPathNode pruneSuccessor in successorsToBePruned)
        {
          Log.DebugFormat("Pruning successor [{0}] of node [{1}]", pruneSuccessor.Name, node.Name);
          node.Successors.Remove(pruneSuccessor);
        }

        // The parent removes this node only when every successor was pruned. Example: node A with
        // emitter leaf B and unknown leaf C loses C and returns false, so A stays; if B were not
        // an emitter either, A would lose both and return true.
        return allSuccessorsArePruned;
      }
    }

    /// <summary>
    /// Prunes the light sinks recursive.
    /// </summary>
    /// <param name="node">The node.</param>
    /// <returns>If a sink was found.</returns>
    private bool PruneLightSinksRecursive(BeamPathNode node)
    {
      // Mirrors PruneLightSourcesRecursive with IsDetector in place of IsEmitter: a leaf survives
      // only as a known detector, and a node whose successors are all pruned is removed by its
      // parent.
      if (node.Successors.Count == 0)
      {
        IHardwareComponent hardwareComponent = CustomContains(ComponentId.FromString(node.Name), this.componentsAll);
        if (hardwareComponent != null)
        {
          return !hardwareComponent.Configuration.IsDetector;
        }

        return true;
      }
      else
      {
        bool allSuccessorsArePruned = true;
        List<BeamPathNode> successorsToBePruned = new List<BeamPathNode>();
        foreach (BeamPathNode successor in node.Successors)
        {
          bool successorIsEmitter = this.PruneLightSinksRecursive(successor);
          allSuccessorsArePruned &= successorIsEmitter;
          if (successorIsEmitter)
          {
            successorsToBePruned.Add(successor);
          }
        }

        foreach (BeamPathNode pruneSuccessor in successorsToBePruned)
        {
          Log.DebugFormat("Pruning successor [{0}] of node [{1}]", pruneSuccessor.Name, node.Name);
          node.Successors.Remove(pruneSuccessor);
        }

        return allSuccessorsArePruned;
      }
    }

    /// <summary>
    /// Checks if componenIds container.
    /// </summary>
    private IHardwareComponent CustomContains(ComponentId componentId, Dictionary<string, IHardwareComponent> componentIds)
    {
      // A null id gives null, just like an id with no match.
      if (componentId == null)
      {
        return null;
      }

      // A linear scan rather than a key lookup: each entry's manager decides equality through
      // CompareComponentId, and the first match in dictionary enumeration order is returned.
      // Entries with an empty key or a null value are skipped.
      foreach (var component in componentIds)
      {
        if (!string.IsNullOrEmpty(component.Key) &&
            component.Value != null && component.Value.Manager.CompareComponentId(component.Key, componentId))
        {
          return component.Value;
        }
      }

      return null;
    }
  }
}
