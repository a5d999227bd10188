using System;
using System.Collections.Generic;
using System.Linq;

using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro
{
    /// <summary>
    /// A simple application service provider instance that can be used for minimal testability and environments outside
    /// of an actual application.
    /// </summary>
    /// <remarks>
    /// This application service provider tries to implement the minimal set of services that are used by shared code
    /// and that are inherently required for shared code <b>not</b> to crash. Since the shared projects are shielded
    /// from the actual application environment, these services are required to provide a minimal and simple and sane
    /// environment.
    /// This was introduced, because shared communication types require the application service provider to be available
    /// which is only provided by an actual application service provider Instance. Hence, something has to be provided
    /// outside this environment.
    /// <i>IMPORTANT:</i>
    /// When introducing new services, make sure to also check if these services are used by shared code and require some
    /// kind of implementation as described above. When in doubt, better create an empty but standard-conform implementation
    /// instead of returning boring null stuff that only causes exceptions and vortex instead of operating and functioning
    /// in a simple but useful and graceful way.
    /// </remarks>
    internal class FallbackApplicationServiceProvider : IApplicationServiceProvider
    {
        /// <summary>
        /// Cache of services created so far, keyed by the requested type; filled lazily by
        /// GetService.
        /// </summary>
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        /// <summary>
        /// Gets a service by type and returns it. Returns null if service doesn't exist.
        /// </summary>
        /// <typeparam name="T">The service type.</typeparam>
        /// <returns>The service instance.</returns>
        T IApplicationServiceProvider.GetService<T>()
        {
            // The "as" cast yields null when the cached object is not a T, including when no
            // fallback exists for the type.
            return GetService(typeof(T)) as T;
        }

        /// <summary>
        /// Never raised: RegisterService only replaces the cached service.
        /// </summary>
        public event EventHandler<ServiceRegisteredEventArgs> ServiceRegistered
        {
            add { }
            remove { }
        }

        /// <summary>
        /// Keeps <paramref name="service"/> as the service of <paramref name="contractType"/>.
        /// </summary>
        public void RegisterService(Type contractType, IService service)
        {
            lock (services)
            {
                services[contractType] = service;
            }
        }

        /// <summary>
        /// Returns the fallback service of the type, or else the one that <paramref name="defaultService"/>
        /// creates, which is kept for later calls.
        /// </summary>
        T IApplicationServiceProvider.GetService<T>(Func<IService> defaultService)
        {
            var result = GetService(typeof(T)) as T;
            if (result == null && defaultService != null)
            {
                result = defaultService() as T;
                lock (services)
                {
                    services[typeof(T)] = result;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns information about all the service registrations.
        /// </summary>
        /// <remarks>Returns null when an external service provider has been set.</remarks>
        /// <returns>A list of service registration information.</returns>
        public IEnumerable<ServiceRegistrationInfo> GetServiceRegistrations()
        {
            // No registrations are tracked here, so callers must handle a null result rather than
            // an empty sequence.
            return null;
        }

        /// <summary>
        /// Shuts down all services given by the service provider in the reverse order in which the services were started.
        /// </summary>
        public void Shutdown()
        {
        }

        /// <summary>
        /// Gets a service by type and returns it. Returns null if service doesn't exist.
        /// </summary>
        /// <typeparam name="T">The service type.</typeparam>
        /// <returns>The service instance.</returns>
        T IApplicationServiceProvider.TryGetService<T>()
        {
            // Always returns the default value, even for types GetService would create a fallback
            // for.
            return default(T);
        }

        /// <summary>
        /// Creates a fallback on first request and caches it, so later calls for the same type
        /// return the same instance.
        /// </summary>
        private object GetService(Type type)
        {
            object result;
            // Several threads (camera workers, loggers) ask at once: the cache is shared.
            lock (services)
            {
                // A type with no fallback is cached as null too, so the lookup chain below runs at
                // most once per type.
                if (!services.TryGetValue(type, out result))
                {
                    // Try to get a generic fallback service.
                    if (type == typeof(IPlugInProvider))
                    {
                        result = new PlugInProviderFallbackService();
                    }
                    else if (type == typeof(IEnvironmentService))
                    {
                        result = new EnvironmentFallbackService();
                    }
                    else if (type == typeof(ISimpleOptionsService))
                    {
                        result = new SimpleOptionsFallbackService();
                    }
                    else if (type == typeof(IInitializationSettingsService))
                    {
                        result = new InitializationSettingsFallbackService();
                    }
                    else if (type == typeof(IObjectNamespaceService))
                    {
                        result = new ObjectNamespaceFallbackService();
                    }

                    // Indexer assignment rather than Add, so a cached null entry never causes a
                    // duplicate-key exception.
                    services[type] = result;
                }
            }

            return result;
        }

        /// <summary>
        /// Minimal environment service: no command line options, a fixed program name, and one
        /// folder for all special folders.
        /// </summary>
        private class EnvironmentFallbackService : IEnvironmentService
        {
            public event EventHandler<EventArgs<SpecialFolder>> FolderPathChanged;

            /// <summary>
            /// Gets the command line options.
            /// </summary>
            /// <value>The command line options.</value>
            public Dictionary<string, string> CommandLineOptions => new Dictionary<string, string>();

            /// <summary>
            /// Gets the name of the ZEN program. e.g. ZEN2010.
            /// </summary>
            /// <value>The name of the program.</value>
            public string ProgramName => "ZEN";

            /// <summary>
            /// Raises FolderPathChanged so the event has a use; nothing in this class calls it.
            /// </summary>
            public void Dummy()
            {
                FolderPathChanged?.Invoke(this, new EventArgs<SpecialFolder>());
            }

            /// <summary>
            /// Gets one of the special paths defined by <see cref="SpecialFolder"/>.
            /// </summary>
            /// <param name="folder">The folder.</param>
            /// <returns>Path string</returns>
            public string GetFolderPath(SpecialFolder folder)
            {
                // Every SpecialFolder maps to the local application data folder; the argument is
                // ignored.
                return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            }

            /// <summary>
            /// Notify the Login Service that the user changed.
            /// </summary>
            public void NotifyUserLoginChange()
            { }

            /// <summary>
            /// Sets the folder path.
            /// </summary>
            /// <param name="folder">The folder.</param>
            /// <param name="path">The path.</param>
            public void SetFolderPath(SpecialFolder folder, string path)
            {
            }
        }

        /// <summary>
        /// Settings service with no storage: reads return defaults or empty lists, writes are
        /// ignored.
        /// </summary>
        private class InitializationSettingsFallbackService : IInitializationSettingsService
        {
            public string DefaultFileName { get; } = "InitializationSettings.config";

            public event EventHandler InitializationSettingsChanged;

            public string FileName => null;

            /// <summary>
            /// Unlike the other members, the indexer throws in both directions, so callers must use
            /// GetValue and SetValue instead.
            /// </summary>
            public string this[string section, string name]
            {
                get
                {
                    throw new NotImplementedException();
                }
                set
                {
                    throw new NotImplementedException();
                }
            }

            /// <summary>
            /// Nothing is cleared, but listeners are still notified, with a null sender.
            /// </summary>
            public void ClearAllValuesStartingFromIndex(string section, int index)
            {
                InitializationSettingsChanged?.Invoke(null, System.EventArgs.Empty);
            }

            public void ClearValue(string section, string name)
            {
            }

            public void DeleteSection(string section)
            {
            }

            public List<string> GetEntryNames(string section)
            {
                return new List<string>();
            }

            public List<string> GetSectionNames()
            {
                return new List<string>();
            }

            public string GetValue(string section, string name, string defaultValue)
            {
                // No values are stored, so the caller's default always comes back.
                return defaultValue;
            }

            public bool HasValue(string section, string name)
            {
                return false;
            }

            public void Load(string fileName, bool fireChanged)
            {
            }

            public void Save(string saveFileName)
            {
            }

            public void Save()
            {
            }

            public void SetValue(string section, string name, string value)
            {
            }
        }

        /// <summary>
        /// Read-only, always empty named-object dictionary; lookups yield null or false and writes
        /// do nothing.
        /// </summary>
        private class ObjectNamespaceFallbackService : IObjectNamespaceService
        {
            public event EventHandler<NamedObjectEventArgs> GetNamedObject;

            public event EventHandler<NamedObjectEventArgs> SetNamedObject;

            public int Count => 0;

            public bool IsReadOnly => true;

            public ICollection<string> Keys => new List<string>();

            public ICollection<object> Values => new List<object>();

            public object this[string key]
            {
                get
                {
                    return null;
                }
                set
                {
                }
            }

            public void Add(string key, object value)
            {
            }

            public void Add(KeyValuePair<string, object> item)
            {
            }

            public void Clear()
            {
            }

            public bool Contains(KeyValuePair<string, object> item)
            {
                return false;
            }

            public bool ContainsKey(string key)
            {
                return false;
            }

            public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex)
            {
            }

            /// <summary>
            /// Raises both events with a fixed name so they have a use; nothing in this class calls
            /// it.
            /// </summary>
            public void Dummy()
            {
                GetNamedObject?.Invoke(this, new NamedObjectEventArgs("dummy"));
                SetNamedObject?.Invoke(this, new NamedObjectEventArgs("dummy"));
            }

            /// <summary>
            /// Returns null, not an empty enumerator, so a foreach over this service throws
            /// NullReferenceException.
            /// </summary>
            public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
            {
                return null;
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return null;
            }

            public object GetObjectInstance(string name)
            {
                return null;
            }

            public void RegisterDataContext(string name, object instance)
            {
            }

            public bool Remove(string key)
            {
                return false;
            }

            public bool Remove(KeyValuePair<string, object> item)
            {
                return false;
            }

            public bool TryGetValue(string key, out object value)
            {
                value = null;
                return false;
            }
        }

        /// <summary>
        /// No options are stored, so the caller's default always comes back.
        /// </summary>
        private class SimpleOptionsFallbackService : ISimpleOptionsService
        {
            public string GetValue(string name, string defaultValue)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Reports no plug-ins, but can still create one directly from its type.
        /// </summary>
        private class PlugInProviderFallbackService : IPlugInProvider
        {
            private List<TypeInformation> emptyList = new List<TypeInformation>();

            public IEnumerable<TypeInformation> PlugIns => emptyList;

            public T CreatePlugInInstance<T>(TypeInformation typeInfo, IEnumerable<object> args = null)
            {
                // Uses the parameterless constructor only; args are ignored, and a null typeInfo
                // throws.
                return (T)Activator.CreateInstance(typeInfo.Type);
            }

            public IEnumerable<T> CreatePlugInInstances<T>(IEnumerable<TypeInformation> typeInfos, IEnumerable<object> args = null) where T : class
            {
                return Enumerable.Empty<T>();
            }

            public IEnumerable<TypeInformation> GetPlugInTypes(Type contractType)
            {
                return this.emptyList;
            }

            public void InitializePlugIns(Type contractType, System.Collections.IList plugIns)
            {
            }

            public void UninitializePlugIns(System.Collections.IList plugIns)
            {
            }
        }
    }
}
