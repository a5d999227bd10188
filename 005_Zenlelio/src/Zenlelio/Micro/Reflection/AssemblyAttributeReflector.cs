using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Reflection
{
    /// <summary>
    ///     <para>
    ///         Enables easy loading of classes and types using custom attributes. This class searches for custom attributes.
    ///         Types will be loaded into a <see cref="TypesCollection" /> which has an attribute type linking to a
    ///         <see cref="TypeInformation" />.
    ///     </para>
    ///     <para>
    ///         Simply attribute your class with a <see cref="PlugInAttribute" /> derived attribute, and this class will find it on
    ///         the
    ///         first call you make.
    ///     </para>
    ///     <para>The above <see cref="PlugInAttribute" />-derived attributes are then queried by name. Eg:</para>
    ///     <code>IPlugIn plugIn = Instance.InstanceFromAttributeKey(typeof(PlugInAttribute), key) as IPlugIn;</code>
    ///     <para>When the cache file is used, a cached version of the information is saved to 'AttributesCache3.xml'</para>
    ///     <para>
    ///         If the attributes are loaded from Cache, not all information might be accessable. For example, you can't call
    ///         "InstanceFromAttributeKey", but you can analyze the information.
    ///     </para>
    ///     <para>
    ///         If an assembly is in the relevant subfolders more than once (different assemblies with the same filename), only
    ///         the
    ///         first one will be loaded.
    ///     </para>
    /// </summary>
    public sealed class AssemblyAttributeReflector
    {
        private const string AttributesCacheFilename = "AttributesCache3.xml";

        private static readonly Lazy<AssemblyAttributeReflector> Lazy =
            new Lazy<AssemblyAttributeReflector>(() => new AssemblyAttributeReflector());

        private static ILog2 log;

        private readonly object lockObject = new object();
        private readonly object lockObject2 = new object();

        private readonly Dictionary<Type, TypesCollection> existingTypesCollections = new Dictionary<Type, TypesCollection>();

        //The whitelist is e.g.: when *.dll are available in the folder, but only some should be loade

        private AssemblyAttributeInformationCollection assemblyAttributeInformationCollection =
            new AssemblyAttributeInformationCollection();

        private bool useCacheFile;
        private string searchPath;
        private string extensionSearchPath;
        private string savePath;

        private bool initializeDone;

        private Dictionary<string, TypesCollection> plugInsCache;

        private PlugInInitializer plugInInitializer;

        private List<string> assembliesToParseWhitelist;

        private List<string> assembliesToParseBlacklist;

        private AssemblyAttributeReflector() { }

        public static AssemblyAttributeReflector Instance
        {
            get { return Lazy.Value; }
        }

        public List<string> AssembliesToParseWhitelist
        {
            get
            {
                if (assembliesToParseWhitelist == null)
                    FillAssemblyWhiteAndBlackList();
                return assembliesToParseWhitelist;
            }
        }

        public List<string> AssembliesToParseBlacklist
        {
            get
            {
                if (assembliesToParseBlacklist == null)
                    FillAssemblyWhiteAndBlackList();
                return assembliesToParseBlacklist;
            }
        }

        /// <summary>
        /// The section is read from the config every time the property is accessed. Exactly one
        /// parseExtensionsSubfolder element is expected; any other count is logged and treated as
        /// false.
        /// </summary>
        private bool MustParseExtensionsSubfolder
        {
            get
            {
                XmlElement section = GetAttributeReflectionConfig();
                if (section != null)
                {
                    XmlNodeList nodeList = section.GetElementsByTagName("parseExtensionsSubfolder");
                    if (nodeList.Count == 1)
                    {
                        XmlAttributeCollection attributes = nodeList[0].Attributes;
                        return attributes != null && Convert.ToBoolean(attributes.GetNamedItem("value").Value);
                    }
                    Log.Debug(
                        "MustParseExtensionsSubfolder-get: The configuration section 'attributeReflection' in your applications .config file is malformed. Check your .config file for the <attributeReflection> and <configSections> elements.");
                }
                return false;
            }
        }

        /// <summary>
        /// log is static while the lock is per instance. This is enough because only the single
        /// Instance exists.
        /// </summary>
        private ILog2 Log
        {
            get
            {
                lock (lockObject2)
                {
                    // The logger is created on first use rather than in the constructor, so it is
                    // made only when something is actually logged.
                    return log ?? (log = Log4NetWrapper.GetLogger(typeof(AssemblyAttributeReflector)));
                }
            }
        }

        public static string GetPlugInMetadata(object plugIn, string key)
        {
            Type type = plugIn.GetType();
            return GetPlugInMetadata(type, key, string.Empty);
        }

        public static string GetPlugInMetadata(object plugIn, string key, string defaultValue)
        {
            Type type = plugIn.GetType();
            return GetPlugInMetadata(type, key, defaultValue);
        }

        /// <summary>
        /// Lists each attribute type once, across all assemblies. This reads the current collection
        /// and does not trigger parsing.
        /// </summary>
        public IEnumerable<Type> GetLoadedAttributeTypes()
        {
            var types = new List<Type>();
            foreach (var assemblyAttributeInformation in assemblyAttributeInformationCollection.Values)
                foreach (var type in assemblyAttributeInformation.TypesCollections.Keys)
                    if (!types.Contains(type))
                        types.Add(type);

            return types;
        }

        /// <summary>
        /// Results are memoised per attribute type under lockObject. The first call for any type
        /// triggers the full assembly parse. RegisterPlugInType clears this memo so later calls see
        /// the new types.
        /// </summary>
        public TypesCollection GetTypesForAttribute(Type attributeType)
        {
            if (!typeof(Attribute).IsAssignableFrom(attributeType))
                throw new ArgumentException("Type " + attributeType + " is not derived from System.Attribute.");

            lock (lockObject)
            {
                if (existingTypesCollections.ContainsKey(attributeType))
                    return existingTypesCollections[attributeType];

                var result = new TypesCollection();
                if (!ParseAssemblies())
                    return result;

                // The parse's first log call resolves the services, which ask for their attribute on this
                // thread: the collection that inner call built stands.
                if (existingTypesCollections.ContainsKey(attributeType))
                    return existingTypesCollections[attributeType];

                foreach (var assemblyAttributeInformation in assemblyAttributeInformationCollection.Values)
                    if (assemblyAttributeInformation.TypesCollections.ContainsKey(attributeType))
                        foreach (var info in assemblyAttributeInformation.TypesCollections[attributeType].Values)
                        {
                            try
                            {
                                // Add can throw, for example on a duplicate key across assemblies.
                                // The failing entry is logged to the local event log and skipped,
                                // and the remaining entries are still collected.
                                result.Add(info);
                            }
                            catch (Exception exception)
                            {
                                LocalEventLog.Instance.Add(LocalEventType.Warning,
                                    string.Format("{0},{1},{2},{3}", info.Assembly, info.TypeName, info.Member,
                                        exception.Message));
                            }
                        }
                existingTypesCollections.Add(attributeType, result);
                return result;
            }
        }

        public List<string> GetKeysForPlugIn<T>()
            where T : class
        {
            var result = new List<string>();
            var types = Instance.GetTypesForPlugIn(typeof(T));
            if (types != null)
                result.AddRange(types.Values.Select(info => info.Attribute).OfType<PlugInAttribute>().Select(attribute => attribute.Key));

            return result;
        }

        /// <summary>
        /// The first call builds a map from ContractName to plug-in types. The map is cleared only
        /// by RegisterPlugInType. An unknown key returns null, not an empty collection. Like
        /// GetTypesForAttribute, this runs under lockObject.
        /// </summary>
        public TypesCollection GetTypesForPlugIn(string plugInHostKey)
        {
            lock (lockObject)
            {
                if (plugInsCache == null)
                {
                    plugInsCache = new Dictionary<string, TypesCollection>();

                    // Only the exact PlugInAttribute type is queried here, so types tagged with a
                    // derived attribute type are not in this map.
                    var plugInTypes = GetTypesForAttribute(typeof(PlugInAttribute));
                    foreach (TypeInformation info in plugInTypes.Values)
                    {
                        var attribute = info.Attribute;
                        if (attribute != null)
                        {
                            string key_ = attribute.ContractName;
                            if (!plugInsCache.ContainsKey(key_))
                                plugInsCache.Add(key_, new TypesCollection());
                            plugInsCache[key_].Add(info);
                        }
                    }
                }

                if (plugInsCache.ContainsKey(plugInHostKey))
                    return plugInsCache[plugInHostKey];
                return null;
            }
        }

        /// <summary>
        /// The host type is matched by its FullName, so the contract name must be the full type
        /// name, e.g. "Ns.IHost" and not "IHost".
        /// </summary>
        public TypesCollection GetTypesForPlugIn(Type plugInHostKey)
        {
            return GetTypesForPlugIn(plugInHostKey.FullName);
        }

        /// <summary>
        /// The lock is re-entrant, so the nested GetTypesForAttribute call takes lockObject again
        /// on the same thread.
        /// </summary>
        public TypeInformation TypeInformationFromAttributeKey(Type attributeType, string key)
        {
            lock (lockObject)
            {
                if (!typeof(PlugInAttribute).IsAssignableFrom(attributeType))
                    throw new ArgumentException("The type " + attributeType.FullName +
                                                " is not derived from " + typeof(PlugInAttribute).FullName);

                var types = GetTypesForAttribute(attributeType);

                if (types == null)
                    return null;

                return types.FindKey(key);
            }
        }

        /// <summary>
        ///     Create an instance of an object according to its custom attribute key.
        /// </summary>
        /// <param name="attributeType">The type of attribute you're searching for (eg: PlugInAttribute).</param>
        /// <param name="key">The unique key of the attribute (eg: ConfocalCameraPlugIn.MIL)</param>
        /// <param name="args">Arguments to pass to the object's constructor.</param>
        /// <returns>An instance of the object with the matched attribute.</returns>
        public object InstanceFromAttributeKey(Type attributeType, string key, params object[] args)
        {
            var info = TypeInformationFromAttributeKey(attributeType, key);
            if (info == null)
                return null;

            return info.CreateInstance(args);
        }

        public object InstanceFromAttributeKey(Type attributeType, string key)
        {
            return InstanceFromAttributeKey(attributeType, key, null);
        }

        /// <summary>
        ///     Create an instance of an object according to its custom attribute key.
        /// </summary>
        /// <param name="attributeType">The type of attribute you're searching for (eg: PlugInAttribute).</param>
        /// <param name="key">The unique key of the attribute (eg: ConfocalCameraPlugIn.MIL)</param>
        /// <param name="args">Arguments to pass to the object's constructor.</param>
        /// <returns>An instance of the object with the matched attribute.</returns>
        public T InstanceFromAttributeKey<T>(Type attributeType, string key, params object[] args)
        {
            var info = InstanceFromAttributeKey(attributeType, key, args);
            return (T)info;
        }

        public T InstanceFromAttributeKey<T>(Type attributeType, string key)
        {
            return InstanceFromAttributeKey<T>(attributeType, key, null);
        }

        /// <summary>
        ///     Create an instance of an object for a given plug-in type.
        /// </summary>
        /// <param name="contractType">The plug-ins' contract type/name. Must be derived from PlugInAttribute.</param>
        /// <param name="keyType">The type to be used as key.</param>
        /// <returns>An instance of the object with the matched contract type and key.</returns>
        public T InstanceFromPlugInKey<T>(Type contractType, Type keyType)
            where T : class
        {
            return InstanceFromPlugInKey<T>(contractType, keyType, null);
        }

        /// <summary>
        ///     Create an instance of an object for a given plug-in type.
        /// </summary>
        /// <param name="contractType">The plug-ins' contract type/name. Must be derived from PlugInAttribute.</param>
        /// <param name="keyType">The type to be used as key.</param>
        /// <param name="args">Arguments to pass to the object's constructor.</param>
        /// <returns>An instance of the object with the matched contract type and key.</returns>
        public T InstanceFromPlugInKey<T>(Type contractType, Type keyType, params object[] args) where T : class
        {
            return InstanceFromPlugInKey<T>(contractType, keyType.FullName, args);
        }

        /// <summary>
        ///     Create an instance of an object for a given plug-in type.
        /// </summary>
        /// <param name="contractType">The plug-ins' contract type/name. Must be derived from PlugInAttribute.</param>
        /// <param name="key">The unique key of the * (eg: ConfocalCameraPlugIn.MIL)</param>
        /// <returns>An instance of the object with the matched contract type and key.</returns>
        public T InstanceFromPlugInKey<T>(Type contractType, string key) where T : class
        {
            return InstanceFromPlugInKey<T>(contractType, key, null);
        }

        /// <summary>
        ///     Create an instance of an object for a given plug-in type.
        /// </summary>
        /// <param name="contractType">The plug-ins' contract type/name. Must be derived from PlugInAttribute.</param>
        /// <param name="key">The unique key of the * (eg: ConfocalCameraPlugIn.MIL)</param>
        /// <param name="args">Arguments to pass to the object's constructor.</param>
        /// <returns>An instance of the object with the matched contract type and key.</returns>
        public T InstanceFromPlugInKey<T>(Type contractType, string key, params object[] args) where T : class
        {
            var types = Instance.GetTypesForPlugIn(contractType);
            if (types != null)
                foreach (TypeInformation info in types.Values)
                {
                    var attribute = info.Attribute;
                    // No null check: every entry in the contract map holds a PlugInAttribute,
                    // because the map is filled only from PlugInAttribute entries.
                    if (key == attribute.Key)
                        return info.CreateInstance(args) as T;
                }

            return null;
        }

        /// <summary>
        ///     Try to delete existing cache.
        /// </summary>
        public bool DeleteCache()
        {
            // savePath is set only inside ParseAssemblies, so before the first parse this returns
            // false.
            if (savePath == null)
                return false;
            string fullPath = Path.Combine(savePath, AttributesCacheFilename);
            if (!File.Exists(fullPath))
                return false;
            try
            {
                File.Delete(fullPath);
                return true;
            }
            catch (Exception exception)
            {
                Log.WarnFormat("DeleteCache(): Could not delete file '{0}'. Exception: {1}", fullPath, exception);
            }

            return false;
        }

        public void InitializePlugIns(object host)
        {
            if (plugInInitializer == null)
                plugInInitializer = new PlugInInitializer();
            plugInInitializer.InitializePlugIns(host);
        }

        public void UninitializePlugIns(object host)
        {
            if (plugInInitializer == null)
                plugInInitializer = new PlugInInitializer();
            plugInInitializer.UninitializePlugIns(host);
        }

        public void RegisterPlugInType(Type type)
        {
            RegisterPlugInType(type, typeof(PlugInAttribute));
        }

        /// <summary>
        /// Adds one type at run time, outside the assembly scan. The assembly entry is created on
        /// first use and keyed by short name, the same key as scanned assemblies. Only attributes
        /// whose type exactly equals attributeType are registered.
        /// </summary>
        public void RegisterPlugInType(Type type, Type attributeType)
        {
            var guid = type.Assembly.ManifestModule.ModuleVersionId;
            var assemblyName = type.Assembly.GetName().Name;

            lock (lockObject)
            {
                AssemblyAttributeInformation assemblyAttributeInformation;
                if (!assemblyAttributeInformationCollection.ContainsKey(assemblyName))
                {
                    assemblyAttributeInformation = new AssemblyAttributeInformation(assemblyName, guid);
                    assemblyAttributeInformationCollection.Add(assemblyAttributeInformation);
                }
                else
                    assemblyAttributeInformation = assemblyAttributeInformationCollection[assemblyName];

                if ((!type.IsInterface && !(type.IsSealed && type.IsAbstract)) &&
                    !(type.IsClass && (type.IsPublic || !type.IsNested))) // Has a class this access level
                    return;

                object[] customAttributes;
                try
                {
                    customAttributes = type.GetCustomAttributes(false);
                    if (customAttributes.Length < 1)
                        return;
                }
                catch (Exception exception)
                {
                    Log.WarnFormat("RegisterPlugInType(): Could not create custom attributes for type '{0}'. Exception: {1}",
                        type, exception);
                    return;
                }

                // The caches are reset before registering, so the next query rebuilds them. This
                // happens even if no attribute on the type matches.
                existingTypesCollections.Clear();
                plugInsCache = null;

                foreach (var attributeobj in customAttributes)
                {
                    Type attributeObjType = attributeobj.GetType();

                    if (attributeObjType == attributeType)
                    {
                        var plugInAttribute = attributeobj as PlugInAttribute;
                        // Registering a type whose PlugInAttribute has RegisterManually false would
                        // add it twice, once here and once by the automatic scan.
                        if (plugInAttribute != null && !plugInAttribute.RegisterManually)
                            throw new ApplicationException("Trying to manually register a type that should be automatically registered!");
                        assemblyAttributeInformation.RegisterPlugInType(attributeObjType, attributeobj, type);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first stored element whose name equals a plug-in key, instantiated with the
        /// parameterless constructor and filled from storage. If no element matches, default(T) is
        /// returned.
        /// </summary>
        public T LoadPluginFromStorage<T>(IXStorage sourceStorage) where T : IXPersistable
        {
            var types = GetTypesForPlugIn(typeof(T));
            if (types != null)
            {
                var elements = sourceStorage.GetElements(null);
                for (int i = 0; i < elements.Length; i++)
                {
                    foreach (TypeInformation info in types.Values)
                    {
                        var attribute = info.Attribute;
                        if (attribute != null && attribute.Key == elements[i].Name)
                        {
                            Type type = info.GetTypeInstance();
                            if (type != null)
                            {
                                var instance = Activator.CreateInstance(type) as IXPersistable;
                                elements[i].LoadElementData(instance);
                                return (T)instance;
                            }
                        }
                    }
                }
            }
            return default(T);
        }

        /// <summary>
        /// Writes data under the key of the plug-in whose TypeName equals the runtime type's full
        /// name. If no plug-in matches, nothing is written. A null target storage is ignored.
        /// </summary>
        public void StorePluginInStorage<T>(IXStorage targetStorage, IXPersistable data) where T : IXPersistable
        {
            if (targetStorage == null)
                return;

            var types = GetTypesForPlugIn(typeof(T));
            if (types != null)
            {
                foreach (TypeInformation info in types.Values)
                {
                    var attribute = info.Attribute;
                    if (attribute != null && info.TypeName == data.GetType().FullName)
                    {
                        targetStorage.SaveAddElementData(attribute.Key, data);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Maps each resource name to the assembly it came from. When a name appears in several
        /// assemblies, only the first one seen is kept and the rest are logged.
        /// </summary>
        internal Dictionary<string, string> GetManifestResourceNames()
        {
            lock (lockObject)
            {
                var result = new Dictionary<string, string>();
                if (!ParseAssemblies())
                    return result;

                foreach (var assemblyAttributeInformation in assemblyAttributeInformationCollection.Values)
                    foreach (string resourceName in assemblyAttributeInformation.ManifestResourceNames)
                    {
                        if (!result.ContainsKey(resourceName))
                            result.Add(resourceName, assemblyAttributeInformation.AssemblyFileName);
                        else
                            Log.WarnFormat("GetManifestResourceNames(): The resource name {0} already exists (got the name from {1}).",
                                resourceName, assemblyAttributeInformation.AssemblyFileName);
                    }
                return result;
            }
        }

        /// <summary>
        /// Returns the value of the first PlugInMetadataAttribute with an exactly matching key.
        /// Attributes inherited from base types are not searched, and defaultValue is returned when
        /// there is no match.
        /// </summary>
        private static string GetPlugInMetadata(Type plugInType, string key, string defaultValue)
        {
            string result = defaultValue;
            foreach (var attribute in plugInType.GetCustomAttributes(typeof(PlugInMetadataAttribute), false))
            {
                PlugInMetadataAttribute metadataAttribute = attribute as PlugInMetadataAttribute;
                if (metadataAttribute.Key == key)
                {
                    result = metadataAttribute.Value;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        ///     Internal method to save the attributes in a certain directory. Thread-safe.
        /// </summary>
        private void InternalSaveAssemblyAttributes()
        {
            // Saving happens under lockObject. The save directory is created when missing, and the
            // save is skipped if the directory still does not exist afterwards.
            if (!useCacheFile)
                return;

            lock (lockObject)
            {
                if (!Directory.Exists(savePath))
                {
                    var info1 = Directory.CreateDirectory(savePath);
                    if (!info1.Exists)
                        return;
                }

                string fullFileName = Path.Combine(savePath, AttributesCacheFilename);
                assemblyAttributeInformationCollection.SaveToXmlFile("AssemblyAttributeInformationCollection", fullFileName);
            }
        }

        /// <summary>
        ///     Parses the system for assemblies and fetches <see cref="PlugInAttribute" />-derived attributes from types.
        /// </summary>
        private bool ParseAssemblies()
        {
            // Once parsing completes, the scan result stays fixed for the life of the process. A
            // false return, for example when the search folder is missing, leaves initializeDone
            // unset, so the next call tries again.
            if (initializeDone)
                return initializeDone;

            Log.DebugFormat("ParseAssemblies(): useCacheFile = {0}", useCacheFile);
            var timingSection = new TimingSection(this, TimingSection.Generic.Start, "ParseAssemblies", TimingClass.Application);
            // The extension path is set only together with a defaulted search path. When
            // searchPath is already set, extensionSearchPath keeps its own value, which may be
            // null.
            if (string.IsNullOrEmpty(searchPath)) {
                searchPath = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.Program);
                extensionSearchPath = searchPath + "\\Extensions";
            }

            Log.DebugFormat("ParseAssemblies(): searchPath = {0}, extensionSearchPath = {1}", searchPath,
                extensionSearchPath);
            if (string.IsNullOrEmpty(savePath))
                savePath = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserData);

            // The first folder lookup creates the environment service, which reads the registry
            // on this thread: the parse done there stands, so each assembly is read once.
            if (initializeDone)
                return initializeDone;

            if (!Directory.Exists(searchPath))
                return initializeDone;

            // The cache must be loaded before the parallel scan, because
            // LoadFromCacheOrParseAssembly compares every assembly against the cached Guids.
            if (useCacheFile)
                LoadAssemblyAttributes();

            int certificateHashCode = 0;
            // Each assembly path is handled on its own worker thread, so anything
            // LoadFromCacheOrParseAssembly touches is shared between threads. The collection is a
            // ConcurrentDictionary for this reason, and two paths with the same short assembly
            // name race on adding, where only the first one added is kept.
            Parallel.ForEach(GetValidAssemblyPaths(),
                fullPath => LoadFromCacheOrParseAssembly(fullPath, certificateHashCode));

            // Cache entries whose DLL is now in neither folder are removed before saving.
            // Otherwise deleted plug-ins would keep being reported from the cache. Removal is
            // collected first because the collection is being enumerated.
            if (useCacheFile) {
                var itemsToRemove = new Collection<AssemblyAttributeInformation>();
                foreach (var assemblyAttributeInformation in assemblyAttributeInformationCollection.Values) {
                    if (assemblyAttributeInformation != null) {
                        var fullFileName1 = Path.Combine(searchPath, assemblyAttributeInformation.AssemblyFileName + ".dll");
                        var fullFileName2 = Path.Combine(extensionSearchPath, assemblyAttributeInformation.AssemblyFileName + ".dll");
                        if (!File.Exists(fullFileName1) && !File.Exists(fullFileName2))
                            itemsToRemove.Add(assemblyAttributeInformation);
                    }
                }

                foreach (var itemToRemove in itemsToRemove)
                    assemblyAttributeInformationCollection.Remove(itemToRemove);

                // The cache is saved only after pruning, so the file reflects exactly the
                // assemblies found in this run.
                InternalSaveAssemblyAttributes();
            }

            initializeDone = true;
            timingSection.Stop();
            return initializeDone;
        }

        /// <summary>
        /// Decides per file whether the cached entry can be kept or the assembly must be loaded and
        /// scanned. With the cache enabled the assembly is first opened reflection-only, so its
        /// identity can be read without running it. If the ModuleVersionId still matches the cached
        /// Guid, the cached entry is kept and nothing is executed. Any change to the module gives a
        /// new Guid, so the file is scanned again.
        /// </summary>
        private void LoadFromCacheOrParseAssembly(string fullPath, int certificateHashCode) {
            if (fullPath == null)
                return;

            Log.DebugFormat("LoadFromCacheOrParseAssembly(): Loading/Parsing assembly '{0}'", fullPath);
            bool loadedAssembly = false;
            Assembly assembly = null;
            try
            {
                // Reflection-only loading gives the name and ModuleVersionId for the cache
                // comparison. Types read this way cannot be instantiated, which is why the
                // assembly is loaded again with LoadFile below when a scan is needed.
                if (useCacheFile)
                    assembly = Assembly.ReflectionOnlyLoadFrom(fullPath);
                else
                {
                    loadedAssembly = true;
                    assembly = Assembly.LoadFile(fullPath);
                }
            }
            catch (Exception exception)
            {
                Log.WarnFormat("LoadFromCacheOrParseAssembly(): Could not load or parse assembly '{0}'. useCacheFile = {1}; Exception = {2}", fullPath, useCacheFile, exception);
            }

            if (assembly == null)
                return;

            var assemblyName = assembly.GetName();
            string shortAssemblyName = assemblyName.Name;
            if (string.IsNullOrEmpty(shortAssemblyName))
                return;

            var guid = assembly.ManifestModule.ModuleVersionId;
            // A cached entry under the same short name but with a different Guid means the file
            // was rebuilt. The stale entry is dropped so that the TryAdd below stores the new entry
            // instead of keeping the stale one and skipping the scan.
            if (useCacheFile && assemblyAttributeInformationCollection.ContainsKey(shortAssemblyName))
            {
                if (Equals(guid, assemblyAttributeInformationCollection[shortAssemblyName].Guid))
                    return;

                assemblyAttributeInformationCollection.Remove(assemblyAttributeInformationCollection[shortAssemblyName]);
            }

            // The entry is added before the types are scanned. Every failure path after this point
            // must remove it again, so that a half-filled entry never reaches the saved cache.
            var assemblyAttributeInformation = new AssemblyAttributeInformation(shortAssemblyName, guid);
            if (!assemblyAttributeInformationCollection.TryAdd(shortAssemblyName, assemblyAttributeInformation))
            {
                Log.WarnFormat("LoadFromCacheOrParseAssembly(): '{0}' is not scanned; an entry named {1} already exists.", fullPath, shortAssemblyName);
                return;
            }
            try
            {
                // This runs only when the assembly was opened reflection-only. The executable load
                // is needed because GetCustomAttributes(false) builds real attribute instances.
                if (loadedAssembly == false)
                    assembly = Assembly.LoadFile(fullPath);
            }
            catch (Exception exception)
            {
                Log.WarnFormat("LoadFromCacheOrParseAssembly(): Could not load assembly '{0}'. Exception = {1}", fullPath, exception);
                assemblyAttributeInformationCollection.Remove(assemblyAttributeInformation);
                return;
            }

            var sw = Stopwatch.StartNew();
            bool isSigned = false;
            // With a value of 0 the certificate check is skipped and IsSigned stays false. The
            // value must be set before any RegisterPlugInType call, because each TypeInformation
            // copies IsSigned when it is created.
            if (certificateHashCode != 0)
            {
                try
                {
                    var certificate = X509Certificate.CreateFromSignedFile(assembly.Location);
                    if (certificateHashCode == certificate.GetHashCode())
                    {
                        isSigned = true;
                    }
                }
                catch (CryptographicException)
                {
                    isSigned = false;
                }
            }
            assemblyAttributeInformation.IsSigned = isSigned;

            try
            {
                // Resource names are recorded here so GetManifestResourceNames can answer from the
                // cache without loading the assembly again.
                assemblyAttributeInformation.ManifestResourceNames.AddRange(assembly.GetManifestResourceNames());
                var types = GetLoadableTypes(assembly);
                foreach (var classType in types)
                {
                    // The same accessibility filter appears in RegisterPlugInType in negated form.
                    // Interfaces, static classes (sealed and abstract) and classes that are public
                    // or top-level pass. Nested non-public classes are skipped.
                    if (classType.IsInterface || classType.IsSealed && classType.IsAbstract ||
                        classType.IsClass && (classType.IsPublic || !classType.IsNested))
                        // Has a class this access level
                    {
                        object[] customAttributes;
                        try
                        {
                            customAttributes = classType.GetCustomAttributes(false);
                            if (customAttributes.Length < 1)
                                continue; // Nothing to do
                        }
                        catch (Exception exception)         // go on with the next class, because if a type is not in the given namespaces in config-File or is not loaded, then it can't be initialized.
                        {
                            Log.WarnFormat("LoadFromCacheOrParseAssembly(): Could not create custom attributes for type '{0}'. Exception: {1}", classType, exception);
                            continue; // Try next type
                        }

                        foreach (var attributeobj in customAttributes)
                        {
                            Type attributeObjType = attributeobj.GetType();
                            // Both the exact PlugInAttribute type and derived attribute types are
                            // accepted. Attributes marked RegisterManually are left out here and
                            // are only added through RegisterPlugInType.
                            if (attributeObjType == typeof(PlugInAttribute) || attributeObjType.IsSubclassOf(typeof(PlugInAttribute)))
                            {
                                var plugInAttribute = attributeobj as PlugInAttribute;
                                if (plugInAttribute == null || !plugInAttribute.RegisterManually)
                                    assemblyAttributeInformation.RegisterPlugInType(attributeObjType, attributeobj, classType);
                            }
                        }
                    }
                }
            }
            catch (ReflectionTypeLoadException exception) {
                // A partial type load leaves the entry incomplete, so it is removed and the
                // assembly is scanned again on the next run.
                Log.WarnFormat("LoadFromCacheOrParseAssembly(): Could not retrieve types from assembly '{0}'. Exception = {1}", fullPath, exception);
                foreach (var ex in exception.LoaderExceptions)
                    Log.WarnFormat("LoaderExceptions: {0}", ex);
                assemblyAttributeInformationCollection.Remove(assemblyAttributeInformation);
            }
            catch (TypeInitializationException exception) {
                // Unlike the case above, the entry is kept here with whatever was registered
                // before the exception.
                Log.WarnFormat("LoadFromCacheOrParseAssembly(): Could not retrieve types from assembly '{0}'. Exception = {1}", fullPath, exception);
            }

            sw.Stop();
        }

        /// <summary>
        /// The assembly's types. Where only referenced assemblies or types are missing from the
        /// platform (PresentationFramework under Mono, and the WPF types that the runtime
        /// PresentationCore stand-in doesn't hold), the types that need them are left out and the
        /// others are taken; any other load failure is thrown as before.
        /// </summary>
        private Type[] GetLoadableTypes(Assembly assembly) {
            try {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException exception) when (exception.LoaderExceptions.All(e => e is FileNotFoundException || e is TypeLoadException)) {
                Log.WarnFormat("LoadFromCacheOrParseAssembly(): {0} types of '{1}' need assemblies that are missing here; they are left out.", exception.LoaderExceptions.Length, assembly.FullName);
                return exception.Types.Where(type => type != null).ToArray();
            }
        }

        private IEnumerable<string> GetValidAssemblyPaths() {
            // Only files named Zenlelio.Micro*.dll are taken from the program folder, and only
            // these pass through the white and black lists. Every DLL in the extensions folder is
            // included without that filtering.
            var files = Directory.GetFiles(searchPath, "Zenlelio.Micro*.dll");
            var filesExtension = new string[0];

            if (MustParseExtensionsSubfolder && Directory.Exists(extensionSearchPath))
                filesExtension = Directory.GetFiles(extensionSearchPath, "*.dll");
            files = FilterWithWhiteAndBlackList(files);
            var allFiles = new string[files.Length + filesExtension.Length];
            files.CopyTo(allFiles, 0);
            filesExtension.CopyTo(allFiles, files.Length);
            // Sorting gives a stable path order. The files are still processed in parallel, so
            // which copy of a duplicate name is registered first is not decided here.
            Array.Sort(allFiles);

            var result = new List<string>();
            foreach (var fullPath in allFiles)
            {
                string argFileName = Path.GetFileName(fullPath);
                // Camera plugins of the MIL family are only parsed in 64-bit processes
                if (argFileName == null || Environment.Is64BitProcess || !argFileName.StartsWith("Zenlelio.Micro.Cameras.MIL",
                                                                            StringComparison.InvariantCultureIgnoreCase))
                {
                    var assemblyDetails = AssemblyDetails.FromFile(fullPath);
                    // This is checked from the file itself before any load, so native DLLs and
                    // DLLs built for the wrong bitness never reach Assembly.LoadFile.
                    if (assemblyDetails.IsDotNet && assemblyDetails.IsValidForCurrentProcess)
                        result.Add(fullPath);                    
                }
            }

            return result.ToArray();
        }

        private void LoadAssemblyAttributes() {
            var timingSection = new TimingSection(this, TimingSection.Generic.Load, "LoadAssemblyAttributes", TimingClass.Application);
            string fullFileName = Path.Combine(savePath, AttributesCacheFilename);
            if (!File.Exists(fullFileName))
                return;
            try {
                // A corrupt cache file is reported, deleted and replaced by an empty collection.
                // The parse that follows then rebuilds everything from the assemblies.
                assemblyAttributeInformationCollection.LoadFromXmlFile(fullFileName);
            }
            catch (Exception exception) {
                LocalEventLog.Instance.Add(LocalEventType.Error, exception);
                DeleteCache();
                assemblyAttributeInformationCollection = new AssemblyAttributeInformationCollection();
            }
            timingSection.Stop();
        }

        /// <summary>
        /// A non-empty whitelist keeps only the listed file names. An empty whitelist keeps every
        /// file. The blacklist is applied afterwards, so a name in both lists is excluded. Names
        /// are compared as exact file names including ".dll", and the comparison is case-sensitive.
        /// </summary>
        private string[] FilterWithWhiteAndBlackList(string[] files) {
            var filteredList = new List<string>(files);
            List<string> whitelistFiles;
            if (AssembliesToParseWhitelist != null && AssembliesToParseWhitelist.Count > 0)
                whitelistFiles = filteredList.FindAll(entry => AssembliesToParseWhitelist.Contains(Path.GetFileName(entry)));
            else
                whitelistFiles = filteredList.ToList();
            var result = whitelistFiles.FindAll(entry => !AssembliesToParseBlacklist.Contains(Path.GetFileName(entry)));

            return result.ToArray();
        }

        private XmlElement GetAttributeReflectionConfig() {
            XmlElement section = null;
            try {
                // Whitelist for '*.dll' to be parsed--only parse certain assemblies in the defined paths, all others will be ignored
                section = ConfigurationManager.GetSection("attributeReflection") as XmlElement;
            }
            catch (ConfigurationException exception) {
                // This error can easily occur if something in the .config is incorrect, with an unrecognized element. (The exception explains that)
                // Since this will result in the PlugInManager or some such essential class not automatically loading, the log is set to error level.
                if (exception.BareMessage.IndexOf("Unrecognized element", StringComparison.Ordinal) >= 0)
                    Log.ErrorFormat(
                        "GetAttributeReflectionConfig(): Failed to parse config file. Check your .config file is well formed XML. Exception: {0}",
                        exception);
                else
                    Log.ErrorFormat(
                        "GetAttributeReflectionConfig(): Failed to parse config file. Is the <configSections> specified as: <section name=\"attributeReflection\" type=\"Zenlelio.Micro.Reflection.AttributeReflectionConfigurationSectionHandler, Zenlelio.Micro\"/>. Exception: {0}",
                        exception);
            }

            if (section == null)
                // Info: Not a serious exception in many cases, thus debug level only
                Log.Debug("GetAttributeReflectionConfig(): The configuration section 'attributeReflection' could not be found in the applications .config file. Check your .config file for the <attributeReflection> and <configSections> elements.");

            return section;
        }

        /// <summary>
        /// Both lists are replaced with empty ones before reading, so a missing section gives an
        /// empty whitelist (parse all) and an empty blacklist. Each &lt;assembly&gt; or
        /// &lt;assemblyExclude&gt; element is expected to carry a name attribute.
        /// </summary>
        private void FillAssemblyWhiteAndBlackList() {
            assembliesToParseWhitelist = new List<string>();
            assembliesToParseBlacklist = new List<string>();
            var section = GetAttributeReflectionConfig();

            if (section != null) {
                XmlNodeList items = section.GetElementsByTagName("assembly");
                for (int i = 0; i < items.Count; i++) {
                    var attributes = items[i].Attributes;
                    if (attributes != null)
                        assembliesToParseWhitelist.Add(attributes.GetNamedItem("name").Value);
                }
                items = section.GetElementsByTagName("assemblyExclude");

                for (int i = 0; i < items.Count; i++) {
                    var attributes = items[i].Attributes;
                    if (attributes != null)
                        assembliesToParseBlacklist.Add(attributes.GetNamedItem("name").Value);
                }
            }
        }

        #region Nested type: AssemblyAttributeInformation

        /// <summary>
        ///     This class is just a container for useful information - no extended functionality.
        /// </summary>
        private sealed class AssemblyAttributeInformation : IXPersistable, IXmlSerializable
        {
            private Dictionary<Type, TypesCollection> typesCollections = new Dictionary<Type, TypesCollection>();
            private StringCollection manifestResourceNames = new StringCollection();
            private Guid guid;

            public AssemblyAttributeInformation() { }

            public AssemblyAttributeInformation(string assemblyFileName, Guid guid) {
                AssemblyFileName = assemblyFileName;
                this.guid = guid;
            }

            public string AssemblyFileName { get; private set; }

            public Guid Guid
            {
                get { return guid; }
            }

            public bool IsSigned { get; set; }

            public Dictionary<Type, TypesCollection> TypesCollections
            {
                get { return typesCollections; }
            }

            public StringCollection ManifestResourceNames {
                get { return manifestResourceNames; }
            }

            /// <summary>
            /// A TypesCollection is created per attribute type on first use and tagged with that
            /// type, so it can be re-keyed when loaded from the cache.
            /// </summary>
            public void RegisterPlugInType(Type attributeType, object attribute, Type type)
            {
                TypesCollection tc;
                if (!TypesCollections.ContainsKey(attributeType))
                {
                    tc = new TypesCollection {Type = attributeType};
                    TypesCollections.Add(attributeType, tc);
                }
                else
                    tc = TypesCollections[attributeType];

                var info = new TypeInformation(type, AssemblyFileName, IsSigned) {
                    Attribute = attribute as PlugInAttribute
                };
                tc.Add(info);
            }

            public override string ToString()
            {
                return string.Format("{0} - {1}", AssemblyFileName, typesCollections.Count);
            }

            /// <summary>
            /// Collections of the same attribute type read from the cache are merged into one,
            /// matching the one-per-type layout built by RegisterPlugInType.
            /// </summary>
            void IXPersistable.LoadFromXml(IXStorage st) {
                if (st.HasAttributes) {
                    AssemblyFileName = st.GetAttributeValue("AssemblyFileName", AssemblyFileName);
                    var sGuid = st.GetAttributeValue("Guid", null);
                    if (!string.IsNullOrEmpty(sGuid))
                        guid = new Guid(sGuid);
                    sGuid = st.GetAttributeValue("ManifestResourceNames", null);
                    if (!string.IsNullOrEmpty(sGuid))
                        manifestResourceNames = PropertyConverter.GetStringCollectionFromString(sGuid, manifestResourceNames);
                }

                if (st.HasElements) {
                    foreach (var storageChild in st.GetElements("TypesCollection")) {
                        if (storageChild != null) {
                            var col = new TypesCollection();
                            storageChild.LoadElementData(col);

                            if (col.Type != null) {
                                if (!typesCollections.ContainsKey(col.Type))
                                    typesCollections.Add(col.Type, col);
                                else {
                                    var existingCol = typesCollections[col.Type];
                                    foreach (var info in col.Values)
                                        existingCol.Add(info);
                                }
                            }
                        }
                    }
                }
            }

            void IXPersistable.SaveToXml(IXStorage st) {
                if (!string.IsNullOrEmpty(AssemblyFileName))
                    st.SetAttributeValue("AssemblyFileName", AssemblyFileName);
                st.SetAttributeValue("Guid", PropertyConverter.GetInvariantStringFromGuid(guid));
                if (ManifestResourceNames.Count > 0)
                    st.SetAttributeValue("ManifestResourceNames", PropertyConverter.GetInvariantStringFromStringCollection(manifestResourceNames));

                TypesCollection tc;
                foreach (var type in typesCollections.Keys) {
                    if (typesCollections.TryGetValue(type, out tc))
                        st.SaveAddElementData("TypesCollection", tc);
                }
            }

            XmlSchema IXmlSerializable.GetSchema() {
                return null;
            }

            void IXmlSerializable.ReadXml(XmlReader reader) {
                this.ReadXmlContent(reader);
            }

            void IXmlSerializable.WriteXml(XmlWriter writer) {
                this.WriteXmlContent(writer);
            }
        }

        #endregion

        #region Nested type: AssemblyAttributeInformationCollection

        /// <summary>
        ///     We need this collection to be thread safe and save it's contents to XML.
        /// </summary>
        private sealed class AssemblyAttributeInformationCollection : ConcurrentDictionary<string, AssemblyAttributeInformation>, IXPersistable,
            IXmlSerializable
        {
            /// <summary>
            /// Adding a second entry with the same AssemblyFileName throws instead of overwriting,
            /// because the update callback always throws.
            /// </summary>
            public void Add(AssemblyAttributeInformation assemblyAttributeInformation)
            {
                AddOrUpdate(assemblyAttributeInformation.AssemblyFileName, assemblyAttributeInformation, 
                    (key, info) => ThrowItemAlreadyExists(assemblyAttributeInformation));
            }

            public void Remove(AssemblyAttributeInformation assemblyAttributeInformation)
            {
                AssemblyAttributeInformation item;
                TryRemove(assemblyAttributeInformation.AssemblyFileName, out item);
            }

            private static AssemblyAttributeInformation ThrowItemAlreadyExists(AssemblyAttributeInformation info) {
                throw new ArgumentException("An item with the given key already exists in the Dictionary: " + info.AssemblyFileName);
            }

            void IXPersistable.LoadFromXml(IXStorage st) {
                if (st.HasElements) {
                    foreach (var storageChild in st.GetElements(null)) {
                        var col = new AssemblyAttributeInformation();
                        storageChild.LoadElementData(col);
                        // Entries without a file name are dropped when loading the cache, because
                        // they have no key.
                        if (!string.IsNullOrEmpty(col.AssemblyFileName))
                            Add(col);
                    }
                }
            }

            void IXPersistable.SaveToXml(IXStorage st) {
                foreach (var col in Values)
                    st.SaveAddElementData(typeof(AssemblyAttributeInformation).Name, col);
            }

            XmlSchema IXmlSerializable.GetSchema() {
                return null;
            }

            void IXmlSerializable.ReadXml(XmlReader reader) {
                this.ReadXmlContent(reader);
            }

            void IXmlSerializable.WriteXml(XmlWriter writer) {
                this.WriteXmlContent(writer);
            }
        }

        #endregion
    }
}
