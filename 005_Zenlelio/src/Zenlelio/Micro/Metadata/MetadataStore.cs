namespace Zenlelio.Micro.Metadata
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Xml;

    using Zenlelio.Micro.Interfaces;
    using Zenlelio.Micro.Resources;
    using Zenlelio.Micro.Utilities;

    /// <summary>
    /// Generic store for metadata.
    /// Build it similar to <see cref="InformationDocumentMetadata"/>.
    /// </summary>
    [DebuggerDisplay("{GetType().Name} {this.GetXmlSnippet()}")]
    public class MetadataStore : BindableObject, IXPersistable, IGetData, IDeepCloneablePersistable
    {
        /// <summary>
        /// Shared by all instances; subclasses supply their own path by overriding GetSchemaPath.
        /// </summary>
        private static string[] schemaPath = new string[] { "Metadata" };

        // child storages (includes customdata element)
        private CustomAttributeElementCollection customAttributes;

        /// <summary>
        /// Gets a value which indicates if custom attributes are needed at all.
        /// </summary>
        public bool HasCustomAttributes
        {
            // Checks the field instead of the property, so asking does not create an empty
            // collection.
            get { return this.customAttributes != null && this.customAttributes.Count > 0; }
        }

        /// <summary>
        /// Gets the schema path.
        /// </summary>
        public string[] SchemaPath
        {
            get
            {
                return this.GetSchemaPath();
            }
        }

        /// <summary>
        /// Gets the custom attributes. Creates new one if necessary.
        /// </summary>
        public CustomAttributeElementCollection CustomAttributes
        {
            get
            {
                // Reading this property creates the collection, after which SaveToXml writes a
                // CustomAttributes element even when it is empty.
                return this.customAttributes ?? (this.customAttributes = new CustomAttributeElementCollection());
            }
        }

        /// <summary>
        /// Loads or saves data from/to xml.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string Xml => this.GetXmlString(this.GetType().Name);

        /// <summary>
        /// Holds the plain values and any elements that no override recognized, so unknown content
        /// survives a load and save round trip.
        /// </summary>
        public IXStorage Storage { get; } = new XStorage("tmp");

        /// <summary>
        /// Clone to same type.
        /// </summary>
        /// <typeparam name="T">Type of the structure.</typeparam>
        /// <returns>Clone.</returns>
        public T Clone<T>()
          where T : MetadataStore
        {
            T retData = Activator.CreateInstance<T>();
            this.AddClonedItems(retData);

            return retData;
        }

        /// <summary>
        /// Clones to base type.
        /// </summary>
        /// <returns>Clone.</returns>
        public MetadataStore Clone()
        {
            return this.CloneCore();
        }

        /// <summary>
        /// Returns the XML as unformatted string.
        /// </summary>
        /// <returns>Xml string.</returns>
        public string GetUnformattedXmlString()
        {
            return XPersistableExtensions.GetUnformattedXmlString(this, this.GetType().Name);
        }

        /// <summary>
        /// Sets current values to specified storage.
        /// </summary>
        public void SaveToXml(IXStorage st)
        {
            // add unknown elements
            foreach (var item in this.Storage.GetElements(null))
            {
                // Unknown elements are written first; a custom attribute element or subclass
                // output with the same name then replaces or follows them depending on SetElement
                // and SaveElementData.
                st.SetElement(item);
            }

            // add custom attributes
            if (this.customAttributes != null)
            {
                st.SaveElementData("CustomAttributes", this.customAttributes);
            }

            this.SaveToXmlCore(st);
            // Children are sorted by name, so the saved order does not depend on insertion order.
            st.SortXmlContent(XStorageExtensions.ByName);
        }

        /// <summary>
        /// Gets current values to specified storage.
        /// </summary>
        public void LoadFromXml(IXStorage st)
        {
            // do not use this.storage.CopyXmlContent(st) because it prevents events from being called.
            foreach (IXStorage ch in st.GetElements(null))
            {
                // Elements that an override handles are consumed there; everything else is kept in
                // Storage, so a plain value such as "Title" ends up in Storage.
                if (!this.LoadSingleElement(ch))
                {
                    // add unknown elements
                    this.Storage.SetElement(ch);
                }
            }

            // Runs after the per-element pass, so overrides can rely on Storage already being
            // filled.
            this.LoadFromXmlCore(st);
        }

        /// <summary>
        /// Merge with other document.
        /// </summary>
        /// <param name="other">Other document.</param>
        public void Merge(MetadataStore other)
        {
            this.MergeCore(other);
        }

        /// <summary>
        /// Opens the child element with the specified name.
        /// </summary>
        public IXStorage OpenChildElement(string name)
        {
            return this.Storage.OpenElement(name);
        }

        /// <summary>
        /// Returns the default value if the element is not defined.
        /// </summary>
        public string GetValue(string name, string defaultValue)
        {
            return this.Storage.GetElementValue(name, defaultValue);
        }

        /// <summary>
        /// Returns the default value if the element is not defined.
        /// </summary>
        public int GetValue(string name, int defaultValue)
        {
            return this.Storage.GetElementValue(name, defaultValue);
        }

        /// <summary>
        /// Returns the default value if the element is not defined.
        /// </summary>
        public long GetValue(string name, long defaultValue)
        {
            return this.Storage.GetElementValue(name, defaultValue);
        }

        /// <summary>
        /// Returns the default value if the element is not defined.
        /// </summary>
        public DateTime GetValue(string name, DateTime defaultValue)
        {
            return this.Storage.GetElementValue(name, defaultValue);
        }

        /// <summary>
        /// Returns the default value if the element is not defined.
        /// </summary>
        public TimeSpan GetValue(string name, TimeSpan defaultValue)
        {
            return this.Storage.GetConvertedElementValue(name, defaultValue);
        }

        /// <summary>
        /// Returns the default value if the element is not defined.
        /// </summary>
        public double GetValue(string name, double defaultValue)
        {
            return this.Storage.GetElementValue(name, defaultValue);
        }

        /// <summary>
        /// Returns the default value if the element is not defined.
        /// </summary>
        public bool GetValue(string name, bool defaultValue)
        {
            return this.Storage.GetElementValue(name, defaultValue);
        }

        /// <summary>
        /// Returns the default value if the element is not defined.
        /// </summary>
        public T GetValue<T>(string name, T defaultValue)
        {
            if (typeof(T) == typeof(TimeSpan))
            {
                return (T)(object)this.GetValue(name, (TimeSpan)(object)defaultValue);
            }

            return this.Storage.GetElementValue<T>(name, defaultValue);
        }

        /// <summary>
        /// Attempts to locate the specified child element, and returns a value indicating if the value was found.
        /// </summary>
        public bool HasValue(string name)
        {
            return this.Storage.HasElement(name);
        }

        /// <summary>
        /// Tries to loads a child data object (which must implement IXPersistable).
        /// </summary>
        /// <param name="name">Object member name.</param>
        /// <typeparam name="T">Type of object eg ZMTxtData.</typeparam>
        /// <returns>Newly created object of type T.</returns>
        public T GetObject<T>(string name) where T : IXPersistable
        {
            // A new T is returned even when the element is absent, so callers get defaults and
            // never null.
            T retData = Activator.CreateInstance<T>();
            var elem = this.Storage.GetElement(name);
            if (elem != null)
            {
                elem.LoadElementData(retData);
            }

            return retData;
        }

        /// <summary>
        /// Loads an existing IXPersistable object given the passed description name, and IXPersistable object.
        /// </summary>
        /// <param name="name">The string representing the child element.</param>
        /// <param name="obj">An IXPersistable object to refresh with current settings.</param>
        public void LoadObject<T>(string name, T obj) where T : IXPersistable
        {
            IXStorage values = this.Storage.OpenElement(name);
            if (values != null)
            {
                values.LoadElementData(obj);
            }
        }

        /// <summary>
        /// Saves an existing IXPersistable given the passed description name, and IXPersistable object.
        /// </summary>
        /// <param name="name">The string representing the child element.</param>
        /// <param name="obj">An IXPersistable object to refresh with current settings.</param>
        public void SaveObject<T>(string name, T obj) where T : IXPersistable
        {
            IXStorage values = this.Storage.OpenElement(name);
            if (values != null)
            {
                values.SaveElementData(obj);
            }
        }

        /// <summary>
        /// Sets the specified data.
        /// </summary>
        public void SetValue(string name, object value)
        {
            this.Storage.SetElementValue(name, value);
        }

        /// <summary>
        /// Sets the timespan value.
        /// </summary>
        public void SetValue(string name, TimeSpan value)
        {
            this.Storage.SetConvertedElementValue(name, value);
        }

        /// <summary>
        /// Clears all child storage.
        /// </summary>
        public void Clear()
        {
            this.ClearCore();
        }

        /// <summary>
        /// Gets a data element based on a path. If only the name is given, the element is retrieved.
        /// Slashes can be used to define a subelement.
        /// The method recognizes CustomAttributes/ and forwards to the CustomAttributeCollection.
        /// </summary>
        public object GetData(string path)
        {
            if (this.customAttributes != null && path != null && path.StartsWith("CustomAttributes/", StringComparison.Ordinal))
            {
                var tmp = new XStorage("tmp");
                tmp.SaveElementData("CustomAttributes", this.customAttributes);
                return tmp.FindPath(path);
            }

            return this.Storage.FindPath(path);
        }

        /// <summary>
        /// Clone to same or related type. Assumes current type is correct, otherwise overwrite
        /// this method.
        /// </summary>
        /// <returns>Clone.</returns>
        public virtual MetadataStore CloneCore()
        {
            // The runtime type needs a public parameterless constructor; otherwise CreateInstance
            // throws, and the as-cast never yields null for a MetadataStore subtype.
            MetadataStore retData = Activator.CreateInstance(this.GetType()) as MetadataStore;
            this.AddClonedItems(retData);
            return retData;
        }

        /// <summary>
        /// Clone as deep copy without references
        /// </summary>
        IDeepCloneablePersistable IDeepCloneablePersistable.DeepClone()
        {
            return this.Clone();
        }

        /// <summary>
        /// Copy all child elements.
        /// </summary>
        protected virtual void AddClonedItems(MetadataStore store)
        {
            // An empty collection is not cloned, so the clone's HasCustomAttributes stays false
            // without allocating.
            if (this.customAttributes != null && this.customAttributes.Count > 0)
            {
                store.customAttributes = this.customAttributes.Clone();
            }

            // Content is merged into the target's storage; existing elements in the target are not
            // cleared first.
            store.Storage.MergeAddXmlContent(this.Storage);
        }

        /// <summary>
        /// Gets the schema path.
        /// </summary>
        protected virtual string[] GetSchemaPath()
        {
            return schemaPath;
        }

        /// <summary>
        /// Loads custom attributes. Override if also other elements must be loaded.
        /// </summary>
        /// <returns>True if this element was handled, otherwise false.</returns>
        protected virtual bool LoadSingleElement(IXStorage st1)
        {
            bool found = true;

            var name = st1.Name;

            if (name == "CustomAttributes")
            {
                st1.LoadElementData(this.CustomAttributes);
            }
            else
            {
                found = false;
            }

            return found;
        }

        /// <summary>
        /// Override to add clear code.
        /// </summary>
        protected virtual void ClearCore()
        {
            // Only Storage is cleared; custom attributes survive Clear unless an override removes
            // them.
            this.Storage.RemoveNodes();
        }

        /// <summary>
        /// Override to add merge code.
        /// </summary>
        protected virtual void MergeCore(MetadataStore other)
        {
            // Only custom attributes are merged here; plain Storage values from the other store
            // are not copied.
            if (other?.customAttributes != null)
            {
                if (this.customAttributes != null)
                {
                    this.customAttributes.Merge(other.customAttributes);
                }
                else
                {
                    // Cloned, not shared, so later edits to either store do not leak into the
                    // other.
                    this.customAttributes = other.customAttributes.Clone();
                }
            }
        }

        /// <summary>
        /// Override to save additional attributes.
        /// </summary>
        protected virtual void SaveToXmlCore(IXStorage st)
        {
        }

        /// <summary>
        /// Override to load additional attributes.
        /// </summary>
        protected virtual void LoadFromXmlCore(IXStorage st)
        {
        }

        private string GetXmlSnippet()
        {
            var xml = this.Xml;

            var len = xml.Length;
            // Limited to 80 characters for the debugger display, e.g. a 200-character XML string
            // shows its first 80 characters.
            return xml.Substring(0, Math.Min(80, len));
        }
    }
}
