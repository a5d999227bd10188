/*
 * Base for a manager that owns hardware components keyed by string id and drives their two-stage
 * start-up. Subclasses implement Initialize, and only once IsInitialized is true can
 * InitializeFinal call each component's own InitializeFinal. A component that throws there is
 * marked broken and the loop goes on. FillConfiguration and UninitializeNotification walk the same
 * dictionary. Lookups by location parse the text with ComponentId.FromString and let each
 * component's own Manager decide whether ids match. Expected order: Initialize, then
 * InitializeFinal, then later UninitializeNotification, which does nothing until InitializeFinal
 * has run.
 */
using System.Collections.Generic;

using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.Hardware
{
    #region SubHardwareManager
    public abstract class SubHardwareManager
    {
        #region Properties

        public abstract bool IsInitialized { get; }

        /// <summary>
        /// Returns the live dictionary rather than a copy, so this is how components are added or
        /// removed; the backing field is private.
        /// </summary>
        public Dictionary<string, IHardwareComponent> ComponentsDictionary
        {
            get { return this.components;}
        }

        /// <summary>
        /// Builds a new list on every call, so it is a snapshot: changing it does not touch the
        /// dictionary.
        /// </summary>
        public List<IHardwareComponent> Components
        {
            get { return new List<IHardwareComponent>(this.components.Values); }
        }

        public List<string> HardwareComponentIds
        {
            get { return new List<string>(this.components.Keys); }
        }

		public string Error
        {
            get { return this.error; }
            protected set { this.error = value; }
        }

        public string Version
        {
            get {return this.version;}
            protected set { this.version = value;}
        }

        #endregion

        public abstract bool Initialize(InitializeServiceData initializeServiceData);

        public abstract bool Uninitialize();

        public abstract void FillMicroscopeConfiguration(ref MicroscopeConfiguration configuration);

        private readonly Dictionary<string, IHardwareComponent> components = new Dictionary<string, IHardwareComponent>();

        private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(SubHardwareManager));

        private static readonly ILog2 UserLog = ServiceLog4NetWrapper.GetLogger(typeof(SubHardwareManager));

        private string error;

        private string version;

        private bool isInitializedFinal;

        protected SubHardwareManager()
        {
        }

        public virtual bool IsInitializedFinal
        {
            get { return this.isInitializedFinal; }
            set { this.isInitializedFinal = value; }
        }

        /// <summary>
        /// Returns false without touching any component if the first stage failed or this stage
        /// already ran, so the loop runs at most once while the flag stays set. Even when some
        /// components were marked broken, the method still sets the flag and returns true.
        /// </summary>
        public virtual bool InitializeFinal()
        {
            if (!this.IsInitialized)
            {
                Log.DebugFormat("InitializeFinal(): First initialization was not successful!");
                return false;
            }
            if (this.IsInitializedFinal)
            {
                Log.DebugFormat("InitializeFinal(): Already initialized!");
                return false;
            }

            foreach (IHardwareComponent component in this.ComponentsDictionary.Values)
            {
                try
                {
                    component.InitializeFinal();
                }
                catch (System.Exception)
                {
                    UserLog.WarnFormat("Initialization of MTB component '{0}' failed!", component.ComponentId);
                    component.Configuration.IsBroken = true;
                    component.Configuration.IsBrokenReason = "Initialization failed.";
                }
            }
            this.IsInitializedFinal = true;
            return true;
        }

        /// <summary>
        /// Exceptions from a component are not caught here, so one throwing component stops the
        /// notification of those enumerated after it.
        /// </summary>
        public void UninitializeNotification()
        {
            if (!this.IsInitializedFinal)
            {
                Log.DebugFormat("UninitializeNotification(): Not initialized!");
                return;
            }

            foreach (IHardwareComponent component in this.ComponentsDictionary.Values)
            {
                component.UninitializeNotification();
            }
        }


		/// <summary>
		/// With includeBrokenComponents false, only components reporting IsControllable fill their
		/// configuration; a throwing component is marked broken as in InitializeFinal.
		/// </summary>
		public void FillConfiguration(bool includeBrokenComponents)
        {
            if (!this.IsInitialized)
            {
				Log.DebugFormat("FillConfiguration(): Manager not initialized!");
                return;
            }

            foreach (IHardwareComponent component in this.ComponentsDictionary.Values)
            {
                try
                {
                    if (includeBrokenComponents || component.IsControllable)
                    {
                        component.FillConfiguration();
                    }
                }
                catch (System.Exception)
                {
                    UserLog.WarnFormat("Initialization of MTB component '{0}' failed!", component.ComponentId);
                    component.Configuration.IsBroken = true;
                    component.Configuration.IsBrokenReason = "Initialization failed.";
                }
            }
        }

        /// <summary>
        /// True when CustomContains finds a component for the parsed location.
        /// </summary>
        public bool ContainsHardwareComponent(string componentLocation)
        {
            return CustomContains(ComponentId.FromString(componentLocation), this.components) != null;
        }

        public IHardwareComponent HardwareComponentById(string componentLocation)
        {
            return CustomContains(ComponentId.FromString(componentLocation), this.components);
        }

        /// <summary>
        /// Compares the Primary part of the parsed text with the given id, and the Secondary part
        /// too when the given id has one; throws NullReferenceException when componentId is null.
        /// </summary>
        public virtual bool CompareComponentId(string id, ComponentId componentId)
        {
            if (componentId == null) 
                throw new System.NullReferenceException();
            ComponentId parsed = ComponentId.FromString(id);
            return parsed.Primary == componentId.Primary && (string.IsNullOrEmpty(componentId.Secondary) || parsed.Secondary == componentId.Secondary);
        }

        /// <summary>
        /// Chosen by CustomContains when the requested id has no Secondary part; the comparison
        /// here looks only at Primary.
        /// </summary>
        public virtual bool CompareComponentLocation(string id, ComponentId componentId)
        {
            if (componentId == null) 
                throw new System.NullReferenceException();
            return ComponentId.FromString(id).Primary == componentId.Primary;
        }

        /// <summary>
        /// Linear search that skips entries with an empty key or a null component. Without a
        /// Secondary part the component's own Manager is asked through CompareComponentLocation,
        /// otherwise through CompareComponentId, so the matching rule belongs to the manager owning
        /// each component. The first match in dictionary enumeration order wins; a null id or no
        /// match gives null.
        /// </summary>
        private IHardwareComponent CustomContains(ComponentId componentId, Dictionary<string, IHardwareComponent> componentIds)
        {
            if (componentId == null) 
                return null;
            foreach (KeyValuePair<string, IHardwareComponent> pair in componentIds)
            {
                if (string.IsNullOrEmpty(pair.Key) || pair.Value == null)
                    continue;

                if (string.IsNullOrEmpty(componentId.Secondary))
                {
                    if (pair.Value.Manager.CompareComponentLocation(pair.Key, componentId)) 
                        return pair.Value;
                }
                else
                {
                    if (pair.Value.Manager.CompareComponentId(pair.Key, componentId)) 
                        return pair.Value;
                }
            }
            return null;
        }
    }
    #endregion
}
