/*
 * Holds one named group of string-valued entries, keyed by entry key without regard to case.
 * Entries come from XML through the IXPersistable load, where each child element becomes a
 * ConfigurationSetEntry. Callers read them through GetValue, which falls back to a default when
 * the entry is missing. Merge overlays another set's values onto this one, and Clone is built on
 * Merge. SystemConfiguration uses both, plus the internal Key setter and BasedOn, to resolve
 * inheritance between sets.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Zenlelio.Micro.Diagnostics;

#endregion

namespace Zenlelio.Micro
{
    /// <summary>
    /// ConfigurationSet
    /// </summary>
    public sealed class ConfigurationSet : IXPersistable, IXmlSerializable, ICloneable
    {
        #region Private Fields

        /// <summary>
        /// OrdinalIgnoreCase makes "Port" and "PORT" the same key; Hashtable enumeration order is
        /// not defined, so entries list and save in no fixed order.
        /// </summary>
        private readonly Hashtable configurationSetEntries = new Hashtable(StringComparer.OrdinalIgnoreCase);
        private string key;
        /// <summary>
        /// Key of the set this one inherits from; only LoadFromXml fills it, and
        /// SystemConfiguration's BasedOn resolution reads it.
        /// </summary>
        private string basedOn;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationSet" /> class.
        /// </summary>
        internal ConfigurationSet(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException(key);
            }
            this.key = key;
        }

        internal ConfigurationSet()
        {
        }

        /// <summary>
        /// Gets the key.
        /// </summary>
        public string Key
        {
            get
            {
                return key;
            }
            // Internal so SystemConfiguration can give a resolved copy the key of the set it
            // replaces.
            internal set
            {
                key = value;
            }
        }

        internal string BasedOn
        {
            get
            {
                return basedOn;
            }
        }

        /// <summary>
        /// Gets the configuration set entries.
        /// </summary>
        public ICollection ConfigurationSetEntries
        {
            get
            {
                return configurationSetEntries.Values;
            }
        }

        /// <summary>
        /// Gets the configuration set entry.
        /// </summary>
        /// <param name="entry">The entry.</param>
        /// <returns></returns>
        public ConfigurationSetEntry GetConfigurationSetEntry(string entry)
        {
            // A null or empty key throws, an unknown key yields null, and the lookup ignores case.
            if (string.IsNullOrEmpty(entry))
            {
                throw new ArgumentOutOfRangeException("entry", "Invalid index " + entry);
            }
            if (!configurationSetEntries.ContainsKey(entry))
            {
                return null;
            }
            return configurationSetEntries[entry] as ConfigurationSetEntry;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="entry">The entry.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns></returns>
        public T GetValue<T>(string entry, T defaultValue)
        {
            var cse = GetConfigurationSetEntry(entry);
            if (cse == null)
            {
                return defaultValue;
            }
            return cse.GetValue(defaultValue);
        }

        /// <summary>
        /// Gets the value as list.
        /// </summary>
        /// <param name="entry">The entry.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns></returns>
        public List<T> GetValue<T>(string entry, List<T> defaultValue)
        {
            var cse = GetConfigurationSetEntry(entry);
            if (cse == null)
            {
                return defaultValue;
            }
            // Because defaultValue is a List<T>, this binds to the entry's list overload, which
            // splits the stored string on '|'.
            return cse.GetValue(defaultValue);
        }

        /// <summary>
        /// Merges the specified configuration set in the current configuration.
        /// </summary>
        /// <param name="configurationSet">The configuration set.</param>
        public void Merge(ConfigurationSet configurationSet)
        {
            if (configurationSet == null)
            {
                throw new ArgumentNullException("configurationSet");
            }
            // Entry-level overlay: for this {A=1, B=2} and incoming {b=5, C=7}, B becomes 5 under
            // its existing key spelling and C is added, giving {A=1, B=5, C=7}; incoming entries
            // with an empty key are skipped.
            foreach (ConfigurationSetEntry configurationSetEntry in configurationSet.ConfigurationSetEntries)
            {
                if (string.IsNullOrEmpty(configurationSetEntry.Key))
                {
                    continue;
                }
                if (configurationSetEntries.ContainsKey(configurationSetEntry.Key))
                {
                    var cse = configurationSetEntries[configurationSetEntry.Key] as ConfigurationSetEntry;
                    if (cse != null)
                    {
                        // Only the value is copied, a null one included; the existing entry object
                        // and its key spelling stay.
                        cse.Value = configurationSetEntry.Value;
                    }
                }
                else
                {
                    configurationSetEntries.Add(configurationSetEntry.Key, configurationSetEntry);
                }
            }
        }

        void IXPersistable.LoadFromXml(IXStorage st)
        {
            if (st.HasAttributes)
            {
                key = st.GetAttributeValue("Key", key);
                basedOn = st.GetAttributeValue("BasedOn", basedOn);
            }
            if (st.HasElements)
            {
                IXStorage[] storages = st.GetElements();
                foreach (IXStorage storage in storages)
                {
                    // Every child element is read as an entry whatever its name; keyless entries
                    // are dropped, and a repeated key, compared without case, makes Hashtable.Add
                    // throw ArgumentException.
                    var cse = new ConfigurationSetEntry();
                    storage.LoadElementData(cse);
                    if (!string.IsNullOrEmpty(cse.Key))
                    {
                        configurationSetEntries.Add(cse.Key, cse);
                    }
                }
            }
        }

        void IXPersistable.SaveToXml(IXStorage st)
        {
            // Empty Key and BasedOn are left out instead of being written as empty attributes.
            if (!string.IsNullOrEmpty(key))
            {
                st.SetAttributeValue("Key", key);
            }
            if (!string.IsNullOrEmpty(basedOn))
            {
                st.SetAttributeValue("BasedOn", basedOn);
            }
            foreach (ConfigurationSetEntry cse in configurationSetEntries.Values)
            {
                // Each entry becomes a child element named ConfigurationSetEntry, the form
                // LoadFromXml reads back.
                st.SaveAddElementData(typeof(ConfigurationSetEntry).Name, cse);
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

        public object Clone()
        {
            // The copy starts empty under the same key and receives this set's entries through
            // Merge; BasedOn is not carried over, and a null or empty key makes the constructor
            // throw.
            var newCS = new ConfigurationSet(key);
            newCS.Merge(this);
            return newCS;
        }
    }
}
