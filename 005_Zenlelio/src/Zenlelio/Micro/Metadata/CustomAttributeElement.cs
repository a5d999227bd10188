namespace Zenlelio.Micro.Metadata
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Xml;

    using Zenlelio.Micro.Resources;
    using Zenlelio.Micro.Utilities;

    /// <summary>
    /// Custom attribute element.
    /// </summary>
    [DebuggerDisplay("{GetType().Name} : {Name}={Value}")]
    public class CustomAttributeElement : NameValuePair
    {
        /// <summary>
        /// Initialzes an instance of the <see cref="CustomAttributeElement"/> class.
        /// </summary>
        public CustomAttributeElement(string name, string value)
          : base(name, value)
        {
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        public CustomAttributeElement Clone()
        {
            return new CustomAttributeElement(Name, Value);
        }
    }

    /// <summary>
    /// Contains child custom attribute elements that can be used to store custom attribute data.
    /// </summary>
    public class CustomAttributeElementCollection : IXPersistable, System.Collections.ICollection, System.Collections.Generic.IEnumerable<CustomAttributeElement>
    {
        /// <summary>
        /// Keys are the element names, case-sensitive by default, so "A" and "a" are separate
        /// attributes.
        /// </summary>
        private Dictionary<string, CustomAttributeElement> items = new Dictionary<string, CustomAttributeElement>();
        private object syncObject = new object();

        /// <summary>
        /// Initializes an instance of the <see cref="CustomAttributeElementCollection"/> class.
        /// </summary>
        public CustomAttributeElementCollection()
        {
        }

        /// <summary>
        /// Gets the item count.
        /// </summary>
        public int Count
        {
            get
            {
                // Every access takes syncObject; the lock is reentrant, so the indexer can be
                // called under it as LoadFromXml does.
                lock (this.syncObject)
                {
                    return this.items.Count;
                }
            }
        }

        /// <summary>
        /// Reports true because each member locks internally, but a sequence of calls is not
        /// atomic.
        /// </summary>
        public bool IsSynchronized => true;

        public object SyncRoot => this.syncObject;

        /// <summary>
        /// Gets/sets the item with the specified key. Returns null if it does not exist.
        /// </summary>
        public string this[string key]
        {
            get
            {
                lock (this.syncObject)
                {
                    CustomAttributeElement found = null;
                    if (this.items.TryGetValue(key, out found))
                    {
                        return found.Value;
                    }
                }

                return null;
            }

            set
            {
                lock (this.syncObject)
                {
                    // Setting an existing key updates the element in place instead of replacing
                    // it, so element references held elsewhere see the new value.
                    if (!this.items.ContainsKey(key))
                    {
                        this.items.Add(key, new CustomAttributeElement(key, value));
                    }
                    else
                    {
                        this.items[key].Value = value;
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether an item with the specified key exists.
        /// </summary>
        public bool Contains(string key)
        {
            lock (this.syncObject)
            {
                return this.items.ContainsKey(key);
            }
        }

        /// <summary>
        /// Removes an item with the specified key.
        /// </summary>
        public void Remove(string key)
        {
            // The check and the removal take the lock separately; Dictionary.Remove on a missing
            // key just returns false, so a race here cannot throw.
            if (this.Contains(key))
            {
                lock (this.syncObject)
                {
                    this.items.Remove(key);
                }
            }
        }

        /// <summary>
        /// Loads from xml.
        /// </summary>
        public void LoadFromXml(IXStorage st)
        {
            lock (this.syncObject)
            {
                // Loading replaces the whole content; attributes not present in the storage are
                // lost.
                this.items.Clear();

                foreach (var chData in st.GetElements(null))
                {
                    // Structured children are kept as their raw XML text, and GetObject later
                    // detects them by the leading '<'.
                    if (chData.HasElements || chData.HasAttributes)
                    {
                        this[chData.Name] = chData.Xml;
                    }
                    else
                    {
                        this[chData.Name] = chData.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Saves to xml.
        /// </summary>
        public void SaveToXml(IXStorage st)
        {
            lock (this.syncObject)
            {
                // This runs the locking enumerator while syncObject is already held, which works
                // only because Monitor locks are reentrant.
                foreach (CustomAttributeElement ce in this)
                {
                    st.SetElementValue(ce.Name, ce.Value);
                }
            }
        }

        /// <summary>
        /// Tries to load and deserialize a custom attribute that has been stored as childelement with
        /// the specified name. Returns null in case an error occured or the type is incorrect.
        /// </summary>
        public T GetObject<T>(string name) where T : IXPersistable
        {
            object data = this[name];
            if (data != null)
            {
                // The indexer only ever returns strings, so for a non-string T a plain text value
                // yields default.
                if (data is string)
                {
                    string strData = (string)data;

                    // if data is a string and starts with '<', we assume that the string is XML data
                    if (strData.StartsWith("<", false, CultureInfo.InvariantCulture))
                    {
                        // T needs a public parameterless constructor; XML that fails to parse
                        // throws from LoadFromXmlString rather than returning null.
                        T temp = Activator.CreateInstance<T>();
                        temp.LoadFromXmlString(strData);
                        return temp;
                    }
                }

                if (data is T)
                {
                    return (T)data;
                }
            }

            return default(T);
        }

        /// <summary>
        /// Merges with the specified other collection. identical items are overwritten.
        /// </summary>
        public void Merge(CustomAttributeElementCollection other)
        {
            if (other != null)
            {
                // Both collections are locked through MultiLock, so a concurrent merge in the
                // other direction does not lock them in opposite order.
                MultiLock.PerformAction(() =>
                {
                    foreach (CustomAttributeElement item in other)
                    {
                        var name = item.Name;
                        if (!this.items.ContainsKey(name))
                        {
                            // New items are cloned so the two collections never share element
                            // instances.
                            this.items.Add(name, item.Clone());
                        }
                        else
                        {
                            this[name] = item.Value;
                        }
                    }
                }, this.syncObject, other.SyncRoot);
            }
        }

        public void CopyTo(Array array, int index)
        {
            lock (this.syncObject)
            {
                foreach (var kvp in this.items)
                {
                    // No bounds check is made; a target array that is too short throws from
                    // SetValue partway through the copy.
                    array.SetValue(kvp.Value, index++);
                }
            }
        }

        public IEnumerator GetEnumerator()
        {
            // The lock is held from the first MoveNext until the enumeration ends or is disposed,
            // and it blocks other threads for the whole loop; abandoning an enumerator without
            // disposing it keeps the lock held.
            lock (this.syncObject)
            {
                foreach (var kvp in this.items)
                {
                    yield return kvp.Value;
                }
            }
        }

        IEnumerator<CustomAttributeElement> IEnumerable<CustomAttributeElement>.GetEnumerator()
        {
            lock (this.syncObject)
            {
                foreach (var kvp in this.items)
                {
                    yield return kvp.Value;
                }
            }
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        public CustomAttributeElementCollection Clone()
        {
            CustomAttributeElementCollection retList = new CustomAttributeElementCollection();
            lock (this.syncObject)
            {
                foreach (CustomAttributeElement item in this)
                {
                    var item2 = item.Clone();
                    // The private dictionary is written directly, since the new collection is not
                    // yet visible to other threads.
                    retList.items.Add(item.Name, item2);
                }
            }

            return retList;
        }
    }
}
