using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Zenlelio.Micro.Reflection
{
    /// <summary>
    /// Hands the raw section node back unparsed, so whoever reads the configuration section must
    /// walk the XML itself.
    /// </summary>
    public class AttributeReflectionConfigurationSectionHandler : System.Configuration.IConfigurationSectionHandler
    {
        public object Create(object parent, object configContext, XmlNode section)
        {
            // The parent and configContext arguments are ignored, so no settings are merged from
            // parent configuration files.
            return section;
        }
    }

    /// <summary>
    /// Sorted map of cached type entries for one attribute type, keyed by "assembly;typename" with
    /// the member name appended when there is one.
    /// </summary>
    public class TypesCollection : System.Collections.Generic.SortedDictionary<string, TypeInformation>, IXPersistable, System.Xml.Serialization.IXmlSerializable
    {
        /// <summary>
        /// Set from the cached AttributeType element on load. SaveToXml reads its
        /// AssemblyQualifiedName, so it must be set before saving.
        /// </summary>
        private System.Type type;

        internal Type Type
        {
            get { return this.type; }
            set { this.type = value; }
        }

        /// <summary>
        /// Linear scan matching on the plug-in key rather than the dictionary key. The first match
        /// in sorted key order wins when keys repeat, and null is returned when none matches.
        /// </summary>
        public TypeInformation FindKey(string key)
        {
            foreach (TypeInformation info in this.Values)
            {
                // Entries whose attribute is not a PlugInAttribute have no key and are skipped.
                PlugInAttribute attribute = (info.Attribute as PlugInAttribute);
                if (attribute != null)
                {
                    if (attribute.Key == key)
                    {
                        return info;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Restores the collection from the cache. The attribute type has to be resolved first,
        /// because each TypeInformation is given it before its own data is loaded.
        /// </summary>
        void IXPersistable.LoadFromXml(IXStorage st)
        {
            if (st != null && st.HasElement("AttributeType"))
            {
                string attributeType = st.GetElementValue("AttributeType", string.Empty);
                // An element that exists but is empty means the cache is unusable, so loading
                // stops instead of going on with no attribute type.
                if (string.IsNullOrEmpty(attributeType))
                {
                    throw new System.TypeLoadException("Unable to read the typename from cache file");
                }
                // Type.GetType returns null when the type cannot be resolved, and the entries then
                // load with a null AttributeType.
                this.type = System.Type.GetType(attributeType);
            }

            if (st != null && st.HasElements)
            {
                // The AttributeType element comes back from GetElements(null) along with the
                // entries. It loads with no TypeName, so the check below drops it.
                foreach (IXStorage element in st.GetElements(null))
                {
                    TypeInformation temp = new TypeInformation();
                    temp.AttributeType = this.type;
                    element.LoadElementData(temp);

                    if (!string.IsNullOrEmpty(temp.TypeName))
                    {
                        // Dictionary.Add throws on a duplicate key, so a cache holding the same
                        // assembly, type and member twice fails to load.
                        this.Add(GetKeyForItem(temp), temp);
                    }
                }
            }
        }

        void IXPersistable.SaveToXml(IXStorage st)
        {
            // Written before the entries so that LoadFromXml can resolve the type before it reads
            // any of them.
            st.AddElementValue("AttributeType", this.Type.AssemblyQualifiedName);

            foreach (TypeInformation value in this.Values)
            {
                // Entries without an assembly are not cached. Their key would start with ";"
                // alone.
                if (!string.IsNullOrEmpty(value.Assembly))
                {
                    st.SaveAddElementData("TypeInformation", value);
                }
            }
        }

        System.Xml.Schema.XmlSchema System.Xml.Serialization.IXmlSerializable.GetSchema()
        {
            return null;
        }

        void System.Xml.Serialization.IXmlSerializable.ReadXml(XmlReader reader)
        {
            XPersistableExtensions.ReadXmlContent(this, reader);
        }

        void System.Xml.Serialization.IXmlSerializable.WriteXml(XmlWriter writer)
        {
            XPersistableExtensions.WriteXmlContent(this, writer);
        }

        public void Add(TypeInformation value)
        {
            this.Add(GetKeyForItem(value), value);
        }

        /// <summary>
        /// The key joins the assembly and type name with ";" and appends the member with no
        /// separator. Assembly "A", type "B.C" and member "D" give "A;B.CD".
        /// </summary>
        public static string GetKeyForItem(TypeInformation item)
        {
            if (!string.IsNullOrEmpty(item.Member))
            {
                return item.Assembly + ";" + item.TypeName + item.Member;
            }
            else
            {
                return item.Assembly + ";" + item.TypeName;
            }
        }
    }

    /// <summary>
    /// Specifies the identity and settings of an application extension.
    /// </summary>
    public sealed class ApplicationExtensionAttribute : PlugInAttribute, IXPersistable, System.Xml.Serialization.IXmlSerializable
    {
        /// <summary>
        /// Initializes a new instance of the ApplicationExtensionAttribute class.
        /// </summary>
        public ApplicationExtensionAttribute(string guid)
            : base(typeof(ApplicationExtensionAttribute))
        {
            // Only the guid is set here, so the flags stay NoFlags and the license id stays 0.
            this.Guid = guid;
        }

        /// <summary>
        /// Initializes a new instance of the ApplicationExtensionAttribute class.
        /// </summary>
        public ApplicationExtensionAttribute(string guid, string name)
            : base(typeof(ApplicationExtensionAttribute))
        {
            this.Guid = guid;
            this.Name = name;
        }

        /// <summary>
        /// Initializes a new instance of the ApplicationExtensionAttribute class.
        /// </summary>
        public ApplicationExtensionAttribute(string guid, string name, ExtensionFlags flags)
            : base(typeof(ApplicationExtensionAttribute))
        {
            this.Guid = guid;
            this.Name = name;
            this.Flags = flags;
        }

        /// <summary>
        /// Initializes a new instance of the ApplicationExtensionAttribute class.
        /// </summary>
        public ApplicationExtensionAttribute(string guid, string name, ExtensionFlags flags, string description)
            : base(typeof(ApplicationExtensionAttribute))
        {
            this.Guid = guid;
            this.Name = name;
            this.Flags = flags;
            this.Description = description;
        }

        /// <summary>
        /// Initializes a new instance of the ApplicationExtensionAttribute class.
        /// </summary>
        public ApplicationExtensionAttribute(string guid, string name, ExtensionFlags flags, string description, bool isBuildIn)
            : base(typeof(ApplicationExtensionAttribute))
        {
            this.Guid = guid;
            this.Name = name;
            this.Flags = flags;
            this.Description = description;
            this.IsBuildIn = isBuildIn;
        }

        /// <summary>
        /// Initializes a new instance of the ApplicationExtensionAttribute class.
        /// </summary>
        public ApplicationExtensionAttribute(string guid, string name, ExtensionFlags flags, string description, string group)
            : base(typeof(ApplicationExtensionAttribute))
        {
            this.Guid = guid;
            this.Name = name;
            this.Flags = flags;
            this.Description = description;
            this.Group = group;
        }

        /// <summary>
        /// Initializes a new instance of the ApplicationExtensionAttribute class.
        /// </summary>
        public ApplicationExtensionAttribute(string guid, string name, ExtensionFlags flags, string description, string group, bool isBuildIn)
            : base(typeof(ApplicationExtensionAttribute))
        {
            this.Guid = guid;
            this.Name = name;
            this.Flags = flags;
            this.Description = description;
            this.Group = group;
            this.IsBuildIn = isBuildIn;
        }

        /// <summary>
        /// Initializes a new instance of the ApplicationExtensionAttribute class.
        /// </summary>
        internal ApplicationExtensionAttribute()
            : base(typeof(ApplicationExtensionAttribute))
        {
        }

        public string Name { get; private set; }

        public string Description { get; private set; }

        public string Guid { get; private set; }

        public ExtensionFlags Flags { get; private set; }

        public string Group { get; private set; }

        public int LicenseId { get; private set; }

        public bool IsBuildIn { get; private set; }

        /// <summary>
        /// The base data is read first, and each attribute falls back to its current value when it
        /// is missing. IsBuildIn is neither read nor written, so it is always false after loading
        /// from the cache.
        /// </summary>
        void IXPersistable.LoadFromXml(IXStorage st)
        {
            this.OnLoadFromXml(st);

            this.Name = st.GetAttributeValue("Name", this.Name);

            this.Description = st.GetAttributeValue("Description", this.Description);
            this.Guid = st.GetAttributeValue("Guid", this.Guid);
            // Flags are stored by their enum name, as SaveToXml writes them with ToString.
            this.Flags = st.GetConvertedAttributeValue("Flags", this.Flags);
            this.Group = st.GetAttributeValue("Group", this.Group);

            this.LicenseId = st.GetAttributeValue("LicenseId", this.LicenseId);
        }

        void IXPersistable.SaveToXml(IXStorage st)
        {
            // Only values differing from the defaults are written, which keeps the cache small. A
            // missing attribute reads back as the default.
            this.OnSaveToXml(st);

            if (!string.IsNullOrEmpty(this.Name))
            {
                st.SetAttributeValue("Name", this.Name);
            }

            if (!string.IsNullOrEmpty(this.Description))
            {
                st.SetAttributeValue("Description", this.Description);
            }

            if (!string.IsNullOrEmpty(this.Guid))
            {
                st.SetAttributeValue("Guid", this.Guid);
            }

            if (this.Flags != ExtensionFlags.Free)
            {
                st.SetAttributeValue("Flags", this.Flags.ToString());
            }

            if (!string.IsNullOrEmpty(this.Group))
            {
                st.SetAttributeValue("Group", this.Group);
            }

            if (this.LicenseId != 0)
            {
                st.SetAttributeValue("LicenseId", this.LicenseId.ToString());
            }
        }

        System.Xml.Schema.XmlSchema System.Xml.Serialization.IXmlSerializable.GetSchema()
        {
            return null;
        }

        void System.Xml.Serialization.IXmlSerializable.ReadXml(XmlReader reader)
        {
            XPersistableExtensions.ReadXmlContent(this, reader);
        }

        void System.Xml.Serialization.IXmlSerializable.WriteXml(XmlWriter writer)
        {
            XPersistableExtensions.WriteXmlContent(this, writer);
        }
    }

    /// <summary>
    /// Specifies if camera Device is supported
    /// </summary>
    public sealed class CameraManagerAttribute : PlugInAttribute
    {
        /// <summary>
        /// Initializes a new instance of the CameraManagerAttribute class.
        /// </summary>
        public CameraManagerAttribute()
            : base(typeof(CameraManagerAttribute))
        {
        }
    }

    /// <summary>
    /// Specifies the devices a <c>Device Model</c> is supporting.
    /// </summary>
    public sealed class DeviceModelAttribute : PlugInAttribute
    {
        /// <summary>
        /// Initializes a new instance of the DeviceModelAttribute class.
        /// </summary>
        public DeviceModelAttribute(string[] devices)
            : base(typeof(DeviceModelAttribute))
        {
            // A null array throws NullReferenceException here. Duplicate device names are kept.
            this.Devices = new System.Collections.Specialized.StringCollection();
            for (int i = 0; i < devices.Length; i++)
            {
                this.Devices.Add(devices[i]);
            }
        }

        /// <summary>
        /// Initializes a new instance of the DeviceModelAttribute class.
        /// </summary>
        public DeviceModelAttribute(string device)
            : base(typeof(DeviceModelAttribute))
        {
            this.Devices = new System.Collections.Specialized.StringCollection();
            this.Devices.Add(device);
        }

        /// <summary>
        /// Initializes a new instance of the DeviceModelAttribute class.
        /// </summary>
        internal DeviceModelAttribute()
            : base(typeof(DeviceModelAttribute))
        {
        }

        /// <summary>
        /// Gets the unique names of the supported Devices.
        /// </summary>
        /// <value>The unique names of the supported Devices.</value>
        public System.Collections.Specialized.StringCollection Devices { get; private set; }

        protected override void OnLoadFromXml(IXStorage st)
        {
            base.OnLoadFromXml(st);

            // A missing or empty attribute leaves Devices unchanged, and after the internal
            // constructor that means null.
            string devices = st.GetAttributeValue("Devices", null);
            if (!string.IsNullOrEmpty(devices))
            {
                this.Devices = Zenlelio.Micro.Utilities.PropertyConverter.GetStringCollectionFromString(devices, new System.Collections.Specialized.StringCollection());
            }
        }

        protected override void OnSaveToXml(IXStorage st)
        {
            base.OnSaveToXml(st);

            // Always written, even when Devices is null. Its string form is parsed back by
            // GetStringCollectionFromString on load.
            st.SetAttributeValue("Devices", Zenlelio.Micro.Utilities.PropertyConverter.GetInvariantStringFromStringCollection(this.Devices));
        }
    }

    /// <summary>
    /// Specifies the <c>Device Model</c> the <c>ViewModel</c> is supporting.
    /// </summary>
    public sealed class DeviceViewModelAttribute : PlugInAttribute
    {
        /// <summary>
        /// Initializes a new instance of the DeviceViewModelAttribute class.
        /// </summary>
        public DeviceViewModelAttribute(string[] devices)
            : base(typeof(DeviceViewModelAttribute))
        {
            this.Devices = new System.Collections.Specialized.StringCollection();
            for (int i = 0; i < devices.Length; i++)
            {
                this.Devices.Add(devices[i]);
            }

            // An empty array throws ArgumentOutOfRangeException, because the first entry becomes
            // Device.
            this.Device = this.Devices[0];
        }

        /// <summary>
        /// Initializes a new instance of the DeviceViewModelAttribute class.
        /// </summary>
        public DeviceViewModelAttribute(string device)
            : base(typeof(DeviceViewModelAttribute))
        {
            this.Devices = new System.Collections.Specialized.StringCollection();
            this.Device = device;
            this.Devices.Add(device);
        }

        /// <summary>
        /// Initializes a new instance of the DeviceViewModelAttribute class.
        /// </summary>
        internal DeviceViewModelAttribute()
            : base(typeof(DeviceViewModelAttribute))
        {
            // Starts as an empty collection so MatchesDevice can iterate even when the cache has
            // no Devices attribute.
            this.Devices = new System.Collections.Specialized.StringCollection();
        }

        /// <summary>
        /// Gets the friendly name of the supported Device
        /// </summary>
        /// <value>The friendly name of the supported Device.</value>
        public string Device { get; private set; }

        /// <summary>
        /// Gets the friendly names of the supported Devices
        /// </summary>
        /// <value>The friendly names of the supported Devices.</value>
        public System.Collections.Specialized.StringCollection Devices { get; private set; }

        /// <summary>
        /// Determines whether this instance contains the specified device.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <returns>
        ///   <c>true</c> if this instance contains the specified device; otherwise, <c>false</c>.
        /// </returns>
        public bool MatchesDevice(string device)
        {
            // The comparison is ordinal and case-sensitive. A null device throws
            // NullReferenceException.
            if (device.Equals(this.Device, StringComparison.Ordinal))
            {
                return true;
            }

            foreach (string s in this.Devices)
            {
                if (device.Equals(s, StringComparison.Ordinal))
                {
                    return true;
                }
            }

            return false;
        }

        protected override void OnLoadFromXml(IXStorage st)
        {
            base.OnLoadFromXml(st);
            
            this.Device = st.GetAttributeValue("Device", this.Device);
            
            string devices = st.GetAttributeValue("Devices", null);
            if (!string.IsNullOrEmpty(devices))
            {
                this.Devices = Zenlelio.Micro.Utilities.PropertyConverter.GetStringCollectionFromString(devices, new System.Collections.Specialized.StringCollection());
            }
        }

        protected override void OnSaveToXml(IXStorage st)
        {
            base.OnSaveToXml(st);

            if (!string.IsNullOrEmpty(this.Device))
            {
                st.SetAttributeValue("Device", this.Device);
            }

            // A single device is written only as Device. On load Devices then stays empty and
            // MatchesDevice relies on Device alone.
            if (this.Devices != null && this.Devices.Count > 1)
            {
                st.SetAttributeValue("Devices", Zenlelio.Micro.Utilities.PropertyConverter.GetInvariantStringFromStringCollection(this.Devices));
            }
        }
    }

    /// <summary>
    /// Specifies the <c>Id</c> and <c>Category</c> for a function.
    /// </summary>
    public sealed class FunctionAttribute : PlugInAttribute
    {
        /// <summary>
        /// Initializes a new instance of the FunctionAttribute class by the specified <c>Id</c>.
        /// </summary>
        /// <param name="key">The <c>Id</c> of the function.</param>
        public FunctionAttribute(string key)
            : this(key, string.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the FunctionAttribute class by the specified <c>Id</c> and Description.
        /// </summary>
        /// <param name="key">The <c>Id</c> of the function.</param>
        /// <param name="description">The description for the function.</param>
        public FunctionAttribute(string key, string description)
            : this(key, description, FunctionCategory.ImageProcessing)
        {
        }

        /// <summary>
        /// Initializes a new instance of the FunctionAttribute class by the specified <c>Id</c>, Description and <c>Category</c>.
        /// </summary>
        /// <param name="key">The <c>Id</c> of the function.</param>
        /// <param name="description">The description for the function.</param>
        /// <param name="category">The <c>Category</c> of the function.</param>
        public FunctionAttribute(string key, string description, FunctionCategory category)
            : base(typeof(FunctionAttribute), key)
        {
            // The key must be at least two characters, drawn from letters, digits, underscore,
            // parentheses and hyphen. Spaces are allowed only inside it, so "a b" passes while
            // "a", " ab" and "ab " fail. A null key makes IsMatch throw ArgumentNullException.
            var regex = new System.Text.RegularExpressions.Regex(@"^[a-zA-Z0-9_()\-][a-zA-Z0-9_()\- ]*[a-zA-Z0-9_()\-]$");
            if (!regex.IsMatch(key))
            {
                throw new ArgumentException(@"Key '" + key + @"' is not alphanumeric (space and underscore allowed).");
            }

            this.Description = description;
            this.Category = category;
        }

        /// <summary>
        /// Initializes a new instance of the FunctionAttribute class.
        /// This constructor is used for IXPersistable interface, FunctionAttribute can't be nested due
        /// to sealed class.
        /// </summary>
        public FunctionAttribute()
            : base(typeof(FunctionAttribute))
        {
        }

        /// <summary>
        /// Gets or sets the name of the function, which is its <c>Id</c> (the key).
        /// </summary>
        public string Name
        {
            get { return this.Key; }
            set { this.Key = value; }
        }

        /// <summary>
        /// Gets the description for the function.
        /// </summary>
        /// <value>The description for the function.</value>
        public string Description { get; set; }

        /// <summary>
        /// Gets the <c>Category</c> of the function.
        /// </summary>
        /// <value>The category of the function.</value>
        public FunctionCategory Category { get; set; }

        protected override void OnSaveToXml(IXStorage storage)
        {
            base.OnSaveToXml(storage);

            if (!string.IsNullOrEmpty(this.Description))
            {
                storage.SetAttributeValue("Description", this.Description);
            }

            // None is left out of the cache. On load a missing Category becomes ImageProcessing,
            // so a saved None reads back as ImageProcessing.
            if (this.Category != FunctionCategory.None)
            {
                storage.SetConvertedAttributeValue("Category", this.Category);
            }
        }

        protected override void OnLoadFromXml(IXStorage storage)
        {
            base.OnLoadFromXml(storage);

            this.Description = storage.GetAttributeValue("Description", this.Description);
            // The default is ImageProcessing rather than the current value, which matches the
            // default used by the shorter constructors.
            this.Category = storage.GetConvertedAttributeValue("Category", FunctionCategory.ImageProcessing);
        }
    }

    /// <summary>
    /// Marks a property as a parameter of a function.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class FunctionPropertyAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the FunctionPropertyAttribute class.
        /// </summary>
        public FunctionPropertyAttribute()
        {
            this.Category = FunctionPropertyCategories.Parameter;
        }

        /// <summary>
        /// Initializes a new instance of the FunctionPropertyAttribute class with the specified category enumeration value.
        /// </summary>
        /// <param name="category">Specifies the category for grouping at the UI e.g. <see cref="FunctionPropertyCategories.Parameter"/></param>
        public FunctionPropertyAttribute(FunctionPropertyCategories category)
            : this(category, Int32.MinValue)
        {
        }

        /// <summary>
        /// Initializes a new instance of the FunctionPropertyAttribute class with the specified category enumeration value and ordering on UI.
        /// </summary>
        /// <param name="category">Specifies the category for grouping at the UI e.g. <see cref="FunctionPropertyCategories.Parameter"/></param>.
        /// <param name="order">Specifies the order at the UI.</param>.
        public FunctionPropertyAttribute(FunctionPropertyCategories category, int order)
        {
            // None is rejected because a parameter needs a real category to be grouped in the UI.
            if (category == FunctionPropertyCategories.None)
            {
                throw new ArgumentOutOfRangeException();
            }

            this.Category = category;
            this.Order = order;
        }

        /// <summary>
        /// A value indication the category enabled for enumeration.
        /// </summary>
        /// <value>The category enabled for enumeration.</value>
        public FunctionPropertyCategories Category { get; private set; }

        /// <summary>
        /// A value indication the order of the parameter at the UI.
        /// </summary>
        /// <value>The order of the parameter at the UI.</value>
        public int Order { get; private set; }

        /// <summary>
        /// Gets or sets a value indicated that the parameter will be visible within the function.
        /// </summary>
        public ShowAllMode ShowAll { get; set; }

        /// <summary>
        /// A public overloaded function to retrieve a string representation of this attribute.
        /// </summary>
        public override string ToString()
        {
            // The hash code is included so separate instances can be told apart in debug output.
            return string.Format("{0} ({1}): Category {2}, Order {3}", this.GetType().Name, this.GetHashCode(), this.Category, this.Order);
        }
    }

    /// <summary>
    /// Specifies the key, category, icon and feature groups of a graphic element
    /// </summary>
    public sealed class GraphicElementAttribute : PlugInAttribute
    {
        /// <summary>
        /// Null unless a constructor takes feature groups or the cache holds a FeatureGroups
        /// element. In that case nothing about groups is saved.
        /// </summary>
        private System.Collections.ObjectModel.Collection<Zenlelio.Micro.Graphics.FeatureGroup> featureGroups;

        /// <summary>
        /// Initializes a new instance of the GraphicElementAttribute class.
        /// </summary>
        /// <param name="key">The key of the graphic element.</param>
        /// <param name="category">The category of the graphic element.</param>
        public GraphicElementAttribute(string key, string category)
            : base(typeof(GraphicElementAttribute), key)
        {
            this.Category = category;
        }

        public GraphicElementAttribute(string key)
            : base(typeof(GraphicElementAttribute), key)
        {
        }

        public GraphicElementAttribute(string key, string category, string iconSource)
            : base(typeof(GraphicElementAttribute), key)
        {
            this.Category = category;
            this.IconSource = iconSource;
        }

        public GraphicElementAttribute(string key, string category, string iconSource, Zenlelio.Micro.Graphics.FeatureGroup group1)
            : base(typeof(GraphicElementAttribute), key)
        {
            this.Category = category;
            this.IconSource = iconSource;
            this.featureGroups = new System.Collections.ObjectModel.Collection<Zenlelio.Micro.Graphics.FeatureGroup>();
            this.featureGroups.Add(group1);
        }

        public GraphicElementAttribute(string key, string category, string iconSource, Zenlelio.Micro.Graphics.FeatureGroup group1, Zenlelio.Micro.Graphics.FeatureGroup group2)
            : base(typeof(GraphicElementAttribute), key)
        {
            this.Category = category;
            this.IconSource = iconSource;
            this.featureGroups = new System.Collections.ObjectModel.Collection<Zenlelio.Micro.Graphics.FeatureGroup>();
            this.featureGroups.Add(group1);
            this.featureGroups.Add(group2);
        }

        public GraphicElementAttribute(string key, string category, string iconSource, bool isCustom, Zenlelio.Micro.Graphics.FeatureGroup group1, Zenlelio.Micro.Graphics.FeatureGroup group2)
            : base(typeof(GraphicElementAttribute), key)
        {
            this.Category = category;
            this.IconSource = iconSource;
            this.IsCustom = isCustom;
            this.featureGroups = new System.Collections.ObjectModel.Collection<Zenlelio.Micro.Graphics.FeatureGroup>();
            this.featureGroups.Add(group1);
            this.featureGroups.Add(group2);
        }

        public GraphicElementAttribute(string key, string category, string iconSource, Zenlelio.Micro.Graphics.FeatureGroup group1, Zenlelio.Micro.Graphics.FeatureGroup group2, Zenlelio.Micro.Graphics.FeatureGroup group3)
            : base(typeof(GraphicElementAttribute), key)
        {
            this.Category = category;
            this.IconSource = iconSource;
            this.featureGroups = new System.Collections.ObjectModel.Collection<Zenlelio.Micro.Graphics.FeatureGroup>();
            this.featureGroups.Add(group1);
            this.featureGroups.Add(group2);
            this.featureGroups.Add(group3);
        }

        /// <summary>
        /// Initializes a new instance of the GraphicElementAttribute class with the icon resource and
        /// the feature groups given as an array (FeatureGroup[] or object[] of FeatureGroup values).
        /// </summary>
        public GraphicElementAttribute(string key, string category, string resource, object features)
            : this(key, category, resource)
        {
            this.featureGroups = new System.Collections.ObjectModel.Collection<Zenlelio.Micro.Graphics.FeatureGroup>();
            foreach (var group in (System.Collections.IEnumerable)features)
            {
                this.featureGroups.Add((Zenlelio.Micro.Graphics.FeatureGroup)group);
            }
        }

        /// <summary>
        /// Initializes a new instance of the GraphicElementAttribute class.
        /// This constructor is used for IXPersistable interface, GraphicElementAttribute can't be nested due
        /// to sealed class.
        /// </summary>
        internal GraphicElementAttribute()
            : base(typeof(GraphicElementAttribute))
        {
        }

        public string IconSource
        {
            get;
            private set;
        }

        public System.Collections.ObjectModel.Collection<Zenlelio.Micro.Graphics.FeatureGroup> FeatureGroups
        {
            get { return this.featureGroups; }
        }

        public string Category { get; private set; }

        public bool IsCustom { get; private set; }

        protected override void OnSaveToXml(IXStorage storage)
        {
            base.OnSaveToXml(storage);

            if (!string.IsNullOrEmpty(this.Category))
            {
                storage.SetAttributeValue("Category", this.Category);
            }

            if (!string.IsNullOrEmpty(this.IconSource))
            {
                storage.SetAttributeValue("IconSource", this.IconSource);
            }

            if (this.FeatureGroups != null)
            {
                IXStorage featureGroupsElement = storage.AddElement("FeatureGroups");
                // The count is written explicitly because the groups are stored as numbered
                // attributes Group_0, Group_1 and so on, and the loader reads exactly that many.
                // Two groups give FeatureGroupsCount="2", Group_0 and Group_1.
                featureGroupsElement.SetAttributeValue("FeatureGroupsCount", this.FeatureGroups.Count.ToString());
                for (int i = 0; i < this.FeatureGroups.Count; i++)
                {
                    featureGroupsElement.SetConvertedAttributeValue("Group_" + i, this.FeatureGroups[i]);
                }
            }

            if (this.IsCustom)
            {
                storage.SetAttributeValue("IsCustom", this.IsCustom);
            }
        }

        protected override void OnLoadFromXml(IXStorage storage)
        {
            base.OnLoadFromXml(storage);

            this.Category = storage.GetAttributeValue("Category", this.Category);
            this.IconSource = storage.GetAttributeValue("IconSource", this.IconSource);

            IXStorage featureGroupsElement = storage.GetElement("FeatureGroups");
            if (featureGroupsElement != null)
            {
                int count = featureGroupsElement.GetAttributeValue("FeatureGroupsCount", 0);
                this.featureGroups = new System.Collections.ObjectModel.Collection<Zenlelio.Micro.Graphics.FeatureGroup>();
                for (int i = 0; i < count; i++)
                {
                    // A missing Group_i falls back to FeatureGroup.Image, so the count can never
                    // shrink the list.
                    var itemAdded = featureGroupsElement.GetConvertedAttributeValue("Group_" + i, Zenlelio.Micro.Graphics.FeatureGroup.Image);
                    this.featureGroups.Add(itemAdded);
                }
            }

            // IsCustom is saved only when true, so it is read only when present.
            if (storage.HasAttribute("IsCustom"))
            {
                this.IsCustom = storage.GetAttributeValue("IsCustom", this.IsCustom);
            }
        }
    }

    /// <summary>
    /// Specifies if a function supports advanced mode
    /// </summary>
    public sealed class SupportsAdvancedModeAttribute : PlugInAttribute
    {
        /// <summary>
        /// Loaded lazily on the first query and kept for the process lifetime. Types registered
        /// later are not seen, and the check-then-assign is not synchronized across threads.
        /// </summary>
        private static TypesCollection supportsAdvancedModeAttributeCollection;

        /// <summary>
        /// Initializes a new instance of the SupportsAdvancedModeAttribute class.
        /// </summary>
        /// <param name="isSupported">if the attribute supports advanced mode is to be set to <c>true</c>.</param>
        public SupportsAdvancedModeAttribute(bool isSupported)
            : base(typeof(SupportsAdvancedModeAttribute))
        {
            this.IsSupported = isSupported;
        }

        /// <summary>
        /// Initializes a new instance of the SupportsAdvancedModeAttribute class.
        /// This constructor is used for IXPersistable interface, SupportsAdvancedModeAttribute can't be nested due
        /// to sealed class.
        /// </summary>
        internal SupportsAdvancedModeAttribute()
            : base(typeof(SupportsAdvancedModeAttribute))
        {
        }

        public bool IsSupported
        {
            get; private set;
        }

        /// <summary>
        /// source has to be the full collection key, in the same "assembly;typename" form that
        /// TypesCollection.GetKeyForItem builds. Any lookup failure yields false.
        /// </summary>
        public static bool SupportsAdvancedMode(string source)
        {
            if (string.IsNullOrEmpty(source))
            {
                return false;
            }

            if (SupportsAdvancedModeAttribute.supportsAdvancedModeAttributeCollection == null)
            {
                SupportsAdvancedModeAttribute.supportsAdvancedModeAttributeCollection = AssemblyAttributeReflector.Instance.GetTypesForAttribute(typeof(SupportsAdvancedModeAttribute));

                // if the collection is still null we return false
                if (SupportsAdvancedModeAttribute.supportsAdvancedModeAttributeCollection == null)
                {
                    // A null result is not stored, so the reflector is asked again on the next
                    // call.
                    return false;
                }
            }

            if (!SupportsAdvancedModeAttribute.supportsAdvancedModeAttributeCollection.ContainsKey(source))
            {
                return false;
            }

            TypeInformation typeInformation = SupportsAdvancedModeAttribute.supportsAdvancedModeAttributeCollection[source];
            if (typeInformation == null)
            {
                return false;
            }

            SupportsAdvancedModeAttribute attribute = typeInformation.Attribute as SupportsAdvancedModeAttribute;
            if (attribute == null)
            {
                return false;
            }

            return attribute.IsSupported;
        }

        /// <summary>
        /// Called from LoadFromXml.
        /// </summary>
        /// <param name="st">The IXStorage to read.</param>
        protected override void OnLoadFromXml(IXStorage st)
        {
            base.OnLoadFromXml(st);

            this.IsSupported = st.GetAttributeValue("IsSupported", this.IsSupported);
        }

        /// <summary>
        /// Is called from SaveToXml method.
        /// </summary>
        /// <param name="st">The IXStorage to write.</param>
        protected override void OnSaveToXml(IXStorage st)
        {
            base.OnSaveToXml(st);

            if (this.IsSupported)
            {
                st.SetAttributeValue("IsSupported", this.IsSupported);
            }
        }
    }

    /// <summary>
    /// Specifies the key, modality, instancing and Help ID of a window
    /// </summary>
    public sealed class WindowAttribute : PlugInAttribute
    {
        /// <summary>
        /// Initializes a new instance of the WindowAttribute class.
        /// </summary>
        public WindowAttribute(string key)
            : this(key, false, false, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the WindowAttribute class.
        /// </summary>
        public WindowAttribute(string key, bool modal)
            : this(key, modal, false, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the WindowAttribute class.
        /// </summary>
        public WindowAttribute(string key, bool modal, bool allowMultipleInstances)
            : this(key, modal, allowMultipleInstances, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the WindowAttribute class.
        /// </summary>
        public WindowAttribute(string key, bool modal, bool allowMultipleInstances, string helpID)
            : base(typeof(WindowAttribute), key)
        {
            this.Modal = modal;
            this.AllowMultipleInstances = allowMultipleInstances;
            this.HelpID = helpID;
        }

        /// <summary>
        /// Initializes a new instance of the WindowAttribute class.
        /// This constructor is used for IXPersistable interface, WindowAttribute can't be nested due
        /// to sealed class.
        /// </summary>
        internal WindowAttribute()
            : base(typeof(WindowAttribute))
        {
        }

        /// <summary>
        /// Gets a value indicating if the window will be shown in modal mode.
        /// </summary>
        /// <value>
        /// <c>true</c> if window needs to be opened in a modal manner; otherwise, <c>false</c>.
        /// </value>
        public bool Modal { get; private set; }

        /// <summary>
        /// Gets a value indicating if the window should be allowed to open multiple instances at the same time.
        /// </summary>
        /// <value>true if window open multiple instances at the same time; otherwise, <c>false</c>.</value>
        public bool AllowMultipleInstances { get; private set; }

        /// <summary>
        /// Gets the help ID for the help ID attribute.
        /// </summary>
        /// <value>The help ID.</value>
        public string HelpID { get; private set; }

        protected override void OnSaveToXml(IXStorage storage)
        {
            base.OnSaveToXml(storage);

            // Only true values are written, and a missing value reads back as false.
            if (this.Modal != false)
            {
                storage.SetAttributeValue("Modal", this.Modal.ToString());
            }

            if (this.AllowMultipleInstances != false)
            {
                storage.SetAttributeValue("AllowMultipleInstances", this.AllowMultipleInstances.ToString());
            }

            if (!string.IsNullOrEmpty(this.HelpID))
            {
                storage.SetAttributeValue("HelpID", this.HelpID);
            }
        }

        protected override void OnLoadFromXml(IXStorage storage)
        {
            base.OnLoadFromXml(storage);

            this.Modal = storage.GetAttributeValue("Modal", this.Modal);
            this.AllowMultipleInstances = storage.GetAttributeValue("AllowMultipleInstances", this.AllowMultipleInstances);
            this.HelpID = storage.GetAttributeValue("HelpID", this.HelpID);
        }
    }

    /// <summary>
    /// Attribute used to setup specific information for a wizard
    /// </summary>
    public sealed class WizardAttribute : PlugInAttribute
    {
        /// <summary>
        /// Initializes a new instance of the WizardAttribute class.
        /// </summary>
        /// <param name="key">Key to be used for this WizardAttribute</param>
        public WizardAttribute(string key)
            : this(key, false, CalibrationWizardType.Calibration)
        {
        }

        /// <summary>
        /// Initializes a new instance of the WizardAttribute class.
        /// </summary>
        /// <param name="key">Key to be used for this WizardAttribute</param>
        /// <param name="isCalibrationWizard">Bool which indicates whether this WizardAttribute is used for calibration</param>
        /// <param name="calibrationWizardType">Type of the calibration wizard. To be used to filter out a certain wizard camera speed or camera multi mode wizard</param>
        public WizardAttribute(string key, bool isCalibrationWizard, CalibrationWizardType calibrationWizardType)
            : base(typeof(WizardAttribute), key)
        {
            this.IsCalibrationWizard = isCalibrationWizard;
            this.CalibrationWizardType = calibrationWizardType;
        }

        /// <summary>
        /// Initializes a new instance of the WizardAttribute class.
        /// This constructor is used for IXPersistable interface, WizardAttribute can't be nested due
        /// to sealed class.
        /// </summary>
        internal WizardAttribute()
            : base(typeof(WizardAttribute))
        {
        }

        /// <summary>
        /// Gets a value indicating if the wizard is a calibration wizard.
        /// Default is <c>false</c>.
        /// </summary>
        /// <value>
        /// <c>true</c> if the wizard is a calibration wizard; otherwise, <c>false</c>.
        /// </value>
        public bool IsCalibrationWizard { get; private set; }

        /// <summary>
        /// Gets the type of the calibration wizard.
        /// </summary>
        /// <value>
        /// Calibration type value to store the type of wizard - Calibration wizard,<seealso cref="CalibrationWizardType.Calibration"/>
        /// Camera speed wizard <seealso cref="CalibrationWizardType.CameraSpeed"/> or the camera multi mode wizard 
        /// <seealso cref="CalibrationWizardType.CameraMultiMode"/>
        /// </value>
        public CalibrationWizardType CalibrationWizardType { get; private set; }

        protected override void OnSaveToXml(IXStorage storage)
        {
            base.OnSaveToXml(storage);

            if (this.IsCalibrationWizard != false)
            {
                storage.SetAttributeValue("IsCalibrationWizard", this.IsCalibrationWizard);
            }

            // Calibration is the default and is not written. Loading keeps the current value,
            // which is the enum's default value after the internal constructor.
            if (this.CalibrationWizardType != CalibrationWizardType.Calibration)
            {
                storage.SetConvertedAttributeValue("CalibrationWizardType", this.CalibrationWizardType);
            }
        }

        protected override void OnLoadFromXml(IXStorage storage)
        {
            base.OnLoadFromXml(storage);

            this.IsCalibrationWizard = storage.GetAttributeValue("IsCalibrationWizard", this.IsCalibrationWizard);
            this.CalibrationWizardType = storage.GetConvertedAttributeValue("CalibrationWizardType", this.CalibrationWizardType);
        }
    }
}
