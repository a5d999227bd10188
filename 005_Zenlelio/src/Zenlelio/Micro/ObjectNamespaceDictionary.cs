using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro
{
    /// <summary>
    /// Named objects (data contexts) that views and view models look up by name. A name that is
    /// not registered is first asked of GetNamedObject; the application-wide Instance then creates
    /// the class marked [DataContextEntry(name)] (the highest priority wins), held by an
    /// ObjectDataProvider. What is found stays registered under the name until it is removed.
    /// </summary>
    public class ObjectNamespaceDictionary : Dictionary<string, object>, INotifyPropertyChanged
    {
        private static ObjectNamespaceDictionary instance;

        private readonly bool createsDataContextEntries;

        public ObjectNamespaceDictionary()
            : this(false)
        {
        }

        private ObjectNamespaceDictionary(bool createsDataContextEntries)
        {
            this.createsDataContextEntries = createsDataContextEntries;
        }

        public static ObjectNamespaceDictionary Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ObjectNamespaceDictionary(true);
                }

                return instance;
            }
        }

        public event EventHandler<GetNamedObjectEventArgs> GetNamedObject;

        public event PropertyChangedEventHandler PropertyChanged;

        public new object this[string name]
        {
            get
            {
                object value;
                if (this.TryGetValue(name, out value))
                {
                    return value;
                }

                value = this.ResolveNamedObject(name);
                if (value != null)
                {
                    this.RegisterDataContext(name, value);
                }

                return value;
            }

            set
            {
                this.RegisterDataContext(name, value);
            }
        }

        /// <summary>
        /// Registers (or replaces) the object under the name; bindings to the indexer are updated.
        /// </summary>
        public void RegisterDataContext(string name, object value)
        {
            base[name] = value;
            this.OnPropertyChanged("Item[]");
        }

        /// <summary>
        /// The object registered under the name, taken out of its data provider; null when none
        /// can be found.
        /// </summary>
        public object GetObjectInstance(string name)
        {
            object value = this[name];
            DataSourceProvider provider = value as DataSourceProvider;
            return provider != null ? provider.Data : value;
        }

        protected virtual object ResolveNamedObject(string name)
        {
            EventHandler<GetNamedObjectEventArgs> handler = this.GetNamedObject;
            if (handler != null)
            {
                GetNamedObjectEventArgs args = new GetNamedObjectEventArgs(name);
                handler(this, args);
                if (args.ObjectInstance != null)
                {
                    return args.ObjectInstance;
                }
            }

            return this.createsDataContextEntries ? CreateDataContextEntry(name) : null;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private static object CreateDataContextEntry(string name)
        {
            Type entryType = null;
            int entryPriority = int.MinValue;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }

                foreach (Type type in types)
                {
                    foreach (DataContextEntryAttribute attribute in type.GetCustomAttributes(typeof(DataContextEntryAttribute), false))
                    {
                        if (attribute.Key == name && attribute.Priority > entryPriority)
                        {
                            entryType = type;
                            entryPriority = attribute.Priority;
                        }
                    }
                }
            }

            if (entryType == null)
            {
                return null;
            }

            ObjectDataProvider provider = new ObjectDataProvider();
            provider.ObjectInstance = Activator.CreateInstance(entryType);
            return provider;
        }

        /// <summary>
        /// Asks for the object of a name that is not registered; a handler sets ObjectInstance.
        /// </summary>
        public class GetNamedObjectEventArgs : EventArgs
        {
            public GetNamedObjectEventArgs(string name)
            {
                this.Name = name;
            }

            public string Name { get; private set; }

            public object ObjectInstance { get; set; }
        }
    }
}
