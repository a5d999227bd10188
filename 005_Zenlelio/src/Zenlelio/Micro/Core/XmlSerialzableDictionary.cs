/*
 * Holds configuration nodes in two lookup collections: one keyed by each node's Key through the
 * framework's keyed collection, and one that keeps a plain list and searches it by key while
 * ignoring case.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Zenlelio.Micro.Core
{
    [Serializable]
    [XmlInclude(typeof(ConfigNode))]
    public class ConfigNodeCollection2 : KeyedCollection<string, ConfigNode>
    {
        protected override string GetKeyForItem(ConfigNode item)
        {
            return item.Key;
        }

        /// <summary>
        /// Returns null instead of throwing when no node has the key.
        /// </summary>
        public ConfigNode Find(string key)
        {
            if (Contains(key))
            {
                return this[key];
            }
            return null;
        }
    }


    [Serializable]
    [XmlInclude(typeof(ConfigNode))]
    public class ConfigNodeCollection : IEnumerable
    {
        public ConfigNodeCollection()
        {
        }

        public IEnumerator GetEnumerator()
        {
            return nodes.GetEnumerator();
        }

        /// <summary>
        /// Shared by all instances and created with ignoreCase true, so "Header" and "HEADER" count
        /// as the same key.
        /// </summary>
        private static StringComparer cp = System.StringComparer.Create(new System.Globalization.CultureInfo(1033), true);

        /// <summary>
        /// Scans in insertion order and returns the first match, so with duplicate keys the later
        /// nodes are never returned; returns null when none matches.
        /// </summary>
        public ConfigNode Find(string key)
        {
            foreach (ConfigNode cn in nodes)
            {
                if (cp.Compare(key, cn.Key) == 0)
                {
                    return cn;
                }
            }
            return null;
        }

        public ConfigNode this[string index]
        {
            get
            {
                return Find(index);
            }
        }

        /// <summary>
        /// An index outside 0 to Count-1 throws, as the underlying list does.
        /// </summary>
        public ConfigNode this[int index]
        {
            get
            {
                return nodes[index] as ConfigNode;
            }
        }

        public void Add(ConfigNode node)
        {
            nodes.Add(node);
        }

        public void Clear()
        {
            nodes.Clear();
        }

        public void Remove(Object obj)
        {
            nodes.Remove(obj);
        }

        private ArrayList nodes = new ArrayList();
    }
}
