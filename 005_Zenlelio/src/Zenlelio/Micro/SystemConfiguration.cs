/*
 * Collects configuration sets by key, compared without case, and answers typed lookups by set key
 * and entry key with a default fallback. Initialize fills it in three steps. First come
 * .systemconfig resources embedded in assemblies, then .systemconfig files beside the application,
 * each parsed into a temporary instance and merged in. Last, BasedOn resolution replaces each
 * derived set with a copy of its base overlaid by the set's own entries. Because merging
 * overwrites values, a file beats an embedded resource for the same set and entry.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Reflection;

#endregion

namespace Zenlelio.Micro
{
    /// <summary>
    /// SystemConfiguration
    /// </summary>
    public sealed class SystemConfiguration : IXPersistable, IXmlSerializable
    {
        private const string KeyAttributeName = "Key";
        private const string ValueAttributeName = "Value";

        #region Private Fields

        /// <summary>
        /// Set key to ConfigurationSet, OrdinalIgnoreCase; ResolveAllBasedOnLinks replaces values
        /// in place after loading.
        /// </summary>
        private readonly Hashtable configurationSets =
            new Hashtable(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The _logger
        /// </summary>
        private static ILog2 logger;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemConfiguration" /> class.
        /// </summary>
        public SystemConfiguration()
        {
        }

        /// <summary>
        /// Gets the configuration sets.
        /// </summary>
        internal ICollection ConfigurationSets
        {
            get
            {
                return configurationSets.Values;
            }
        }

        /// <summary>
        /// Gets the <see cref="ConfigurationSet" /> with the specified key.
        /// </summary>
        public ConfigurationSet this[object key]
        {
            get
            {
                // Hashtable's indexer gives null for an unknown key, so a missing set reads as
                // null; a null key throws.
                return configurationSets[key] as ConfigurationSet;
            }
        }

        /// <summary>
        /// Gets the _logger.
        /// </summary>
        /// <value>
        /// The _logger.
        /// </value>
        private static ILog2 Logger
        {
            get
            {
                // Created on first use and kept in the static field for later calls.
                if (logger == null)
                {
                    logger = Log4NetWrapper.GetLogger(typeof (SystemConfiguration));
                }
                return logger;
            }
        }

        /// <summary>
        /// Gets the configuration set.
        /// </summary>
        /// <param name="set">The set key.</param>
        /// <returns></returns>
        public ConfigurationSet GetConfigurationSet(string set)
        {
            // Unlike the indexer, a null or empty key throws here; an unknown key still returns
            // null.
            if (string.IsNullOrEmpty(set))
            {
                throw new ArgumentNullException("set");
            }
            if (!configurationSets.ContainsKey(set))
            {
                return null;
            }
            return configurationSets[set] as ConfigurationSet;
        }

        /// <summary>
        /// Gets the configuration set entry.
        /// </summary>
        /// <param name="set">The set key.</param>
        /// <param name="entry">The entry key.</param>
        /// <returns></returns>
        public ConfigurationSetEntry GetConfigurationSetEntry(string set, string entry)
        {
            // A missing set and a missing entry both end as null, while an empty entry key throws
            // inside ConfigurationSet.
            ConfigurationSet cs = GetConfigurationSet(set);
            if (cs == null)
            {
                return null;
            }
            return cs.GetConfigurationSetEntry(entry);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="set">The set key.</param>
        /// <param name="entry">The entry key.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns></returns>
        public T GetValue<T>(string set, string entry, T defaultValue)
        {
            var cse = GetConfigurationSetEntry(set, entry);
            if (cse == null)
            {
                return defaultValue;
            }
            // This call binds to the entry's single-value GetValue for every T, since C# picks the
            // overload at compile time; the '|' list form is reached through
            // ConfigurationSet.GetValue with a List default.
            return cse.GetValue(defaultValue);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="set">The set key.</param>
        /// <param name="entry">The entry key.</param>
        /// <returns></returns>
        public T GetValue<T>(string set, string entry)
        {
            return GetValue(set, entry, default(T));
        }

        /// <summary>
        /// Merges the specified system configuration.
        /// </summary>
        /// <param name="systemConfiguration">The system configuration.</param>
        public void Merge(SystemConfiguration systemConfiguration)
        {
            if (systemConfiguration == null)
            {
                throw new ArgumentNullException("systemConfiguration");
            }
            // Set-level overlay: a set with a new key is added as it is, while a set already
            // present has its entries merged and keeps its own BasedOn; sets with an empty key are
            // skipped.
            foreach (ConfigurationSet configurationSet in systemConfiguration.ConfigurationSets)
            {
                if (string.IsNullOrEmpty(configurationSet.Key))
                {
                    continue;
                }
                if (configurationSets.ContainsKey(configurationSet.Key))
                {
                    var cs = configurationSets[configurationSet.Key] as ConfigurationSet;
                    if (cs != null)
                    {
                        cs.Merge(configurationSet);
                    }
                }
                else
                {
                    configurationSets.Add(configurationSet.Key, configurationSet);
                }
            }
        }

        void IXPersistable.LoadFromXml(IXStorage st)
        {
            if (st.HasElements)
            {
                IXStorage[] storages = st.GetElements();
                foreach (IXStorage storage in storages)
                {
                    // Every child element becomes a set whatever its name; keyless sets are
                    // dropped, and two sets with the same key, compared without case, make
                    // Hashtable.Add throw ArgumentException.
                    var cs = new ConfigurationSet();
                    storage.LoadElementData(cs);
                    if (!string.IsNullOrEmpty(cs.Key))
                    {
                        configurationSets.Add(cs.Key, cs);
                    }
                }
            }
        }

        void IXPersistable.SaveToXml(IXStorage st)
        {
            foreach (ConfigurationSet cs in configurationSets.Values)
            {
                // Each set is written as a ConfigurationSet element, in Hashtable order, which is
                // not defined.
                st.SaveAddElementData(typeof(ConfigurationSet).Name, cs);
            }
        }

        XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }

        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            this.ReadXmlContent(reader);
        }

        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            this.WriteXmlContent(writer);
        }

        internal void Initialize()
        {
            // Order matters: files load after embedded resources so their values override, and
            // BasedOn links resolve last so that bases from every source are already merged.
            LoadEmbeddedResources();
            LoadSystemConfigFiles();
            ResolveAllBasedOnLinks();
        }

        private static XDocument GetEmbeddedXml(string assemblyName, string fileName)
        {
            Stream stream = null;
            try
            {
                // A failure to load the assembly is logged and treated like a missing resource;
                // GetManifestResourceStream returns null for an unknown name.
                stream = GetEmbeddedFile(assemblyName, fileName);
            }
            catch (Exception ex)
            {
                Logger.WarnFormat("Error loading embedded XML file {0} from {1}: {2}", fileName, assemblyName, ex.Message);
                LocalEventLog.Instance.Add(LocalEventType.Warning, ex);
            }
            if (stream == null)
            {
                return null;
            }
            // Streams shorter than four bytes are treated as empty and skipped.
            if (stream.Length < 4L)
            {
                stream.Dispose();
                return null;
            }
            XDocument xDocument = null;
            using (var xmlTextReader = new XmlTextReader(stream))
            {
                // With no resolver, external DTDs and entities are not fetched; parse errors are
                // not caught here and reach Initialize.
                xmlTextReader.XmlResolver = null;
                xDocument = XDocument.Load(xmlTextReader);
            }
            return xDocument;
        }

        private static Stream GetEmbeddedFile(string assemblyName, string fileName)
        {
            Assembly assembly = Assembly.Load(assemblyName);
            return assembly.GetManifestResourceStream(fileName);
        }

        private void ResolveAllBasedOnLinks()
        {
            // Keys are copied first because assigning configurationSets[key] while enumerating
            // Keys would invalidate the enumerator.
            var keys = new string[configurationSets.Keys.Count];
            configurationSets.Keys.CopyTo(keys, 0);
            foreach (var key in keys)
            {
                var cs = configurationSets[key] as ConfigurationSet;
                if (cs != null)
                {
                    // Null means no BasedOn or an unknown base, so the loaded set stays.
                    ConfigurationSet resolvedCS = ResolveBasedOn(cs);
                    if (resolvedCS != null)
                    {
                        configurationSets[key] = resolvedCS;
                    }
                }
            }
        }

        private void LoadSystemConfigFiles()
        {
            // Files are taken from the entry assembly's folder, or this assembly's when there is
            // no entry assembly; a null directory means no files.
            var directory = Path.GetDirectoryName((Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location);
            var systemConfigFileList = directory == null ? new string[] {} : Directory.GetFiles(directory, "*.systemconfig");
            foreach (string systemConfigPath in systemConfigFileList)
            {
                XDocument xDocument = null;
                try
                {
                    // Only XML and I/O errors are logged and the file skipped; other exceptions,
                    // such as UnauthorizedAccessException, propagate.
                    xDocument = XDocument.Load(systemConfigPath);
                }
                catch (XmlException ex)
                {
                    Logger.WarnFormat("XmlException in file {0}: {1}", systemConfigPath, ex.Message);
                    LocalEventLog.Instance.Add(LocalEventType.Warning, ex);
                }
                catch (IOException ex2)
                {
                    Logger.WarnFormat("IOException loading {0}: {1}", systemConfigPath, ex2.Message);
                    LocalEventLog.Instance.Add(LocalEventType.Warning, ex2);
                }
                if (xDocument == null)
                {
                    continue;
                }
                var xStorage = new XStorage(xDocument.Root);
                // The root element must be named exactly "SystemConfiguration"; other files are
                // logged at debug level and ignored.
                if (xStorage.Name != GetType().Name)
                {
                    Logger.DebugFormat("Ignoring file {0} with root element {1} (expecting {2}).", systemConfigPath, xStorage.Name, GetType().Name);
                }
                else
                {
                    // Loading into a fresh instance and then merging lets an already known set key
                    // be merged entry by entry instead of making Hashtable.Add throw.
                    var systemConfiguration = new SystemConfiguration();
                    ((IXPersistable)systemConfiguration).LoadFromXml(xStorage);
                    Merge(systemConfiguration);
                }
            }
        }

        private void LoadEmbeddedResources()
        {
            // Maps resource names to the names of the assemblies that hold them, as
            // GetEmbeddedXml's arguments below show.
            Dictionary<string, string> manifestResourceNames = AssemblyAttributeReflector.Instance.GetManifestResourceNames();
            foreach (var key in manifestResourceNames.Keys)
            {
                // The extension check ignores case, so ".SystemConfig" also qualifies.
                if (string.Compare(Path.GetExtension(key), ".systemconfig", true) != 0)
                {
                    continue;
                }
                XDocument xDocument = GetEmbeddedXml(manifestResourceNames[key], key);
                if (xDocument == null)
                {
                    continue;
                }
                var xStorage = new XStorage(xDocument.Root);
                if (xStorage.Name != GetType().Name)
                {
                    // Unlike files, a wrong root element here is skipped without logging.
                    continue;
                }
                var systemConfiguration = new SystemConfiguration();
                ((IXPersistable)systemConfiguration).LoadFromXml(xStorage);
                Merge(systemConfiguration);
            }
        }

        /// <summary>
        /// Returns a copy of the base overlaid by configurationSet, or null when there is no usable
        /// base. For Base {A=1, B=2} and Derived based on Base with {B=5, C=7}, the result is
        /// Derived {A=1, B=5, C=7}. For C based on B based on A, A is cloned, then B and C are
        /// merged in, so nearer sets win. BasedOn chains must not form a loop, because a cycle
        /// recurses without end.
        /// </summary>
        private ConfigurationSet ResolveBasedOn(ConfigurationSet configurationSet)
        {
            if (string.IsNullOrEmpty(configurationSet.BasedOn))
            {
                return null;
            }
            // The base is looked up in the current table, which may already hold a resolved
            // replacement from earlier in the pass.
            var basedOnConfigurationSet = GetConfigurationSet(configurationSet.BasedOn);
            if (basedOnConfigurationSet == null)
            {
                return null;
            }
            var newConfigurationSet = ResolveBasedOn(basedOnConfigurationSet);

            if (newConfigurationSet == null)
            {
                newConfigurationSet = (basedOnConfigurationSet).Clone() as ConfigurationSet;
            }
            newConfigurationSet.Merge(configurationSet);
            // The rename comes after Merge; until here the copy carries the base's key, and it has
            // no BasedOn of its own.
            newConfigurationSet.Key = configurationSet.Key;
            return newConfigurationSet;
        }
    }
}
