// Stand-in for the real-time server's data container element: one keyed value of a message or data container, with the serializer that writes values (registered message and protocol types, persistable objects, lists and plain values) to XML storage and reads them back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Zenlelio.Micro.Components.RTServer
{
    public class DataContainerElement
    {
        private const string DataTypeAttribute = "DataType";
        private const string ValueAttribute = "Value";
        private const string ItemElement = "Item";
        private const string NullTypeName = "null";

        private static readonly object RegistryLock = new object();
        private static readonly Dictionary<string, Type> TypesByName = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<Type, string> NamesByType = new Dictionary<Type, string>();

        public DataContainerElement(string key, object value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; private set; }

        public object Value { get; set; }

        /// <summary>
        /// Registers the name under which a type travels in messages and data containers.
        /// </summary>
        public static void Register(string name, Type type)
        {
            lock (RegistryLock)
            {
                TypesByName[name] = type;
                NamesByType[type] = name;
            }
        }

        /// <summary>
        /// The name a type was registered under; null when it is not registered.
        /// </summary>
        public static string GetRegisteredName(Type type)
        {
            lock (RegistryLock)
            {
                string name;
                return NamesByType.TryGetValue(type, out name) ? name : null;
            }
        }

        /// <summary>
        /// Creates an object of the type registered under the name; null when no type is registered under it.
        /// </summary>
        public static object CreateRegistered(string name)
        {
            Type type = ResolveType(name);
            return type == null ? null : Activator.CreateInstance(type, true);
        }

        /// <summary>
        /// Writes the value into the storage element: its type, then a persistable object's own data, a list's items
        /// as Item elements, or a plain value as the Value attribute.
        /// </summary>
        public static void SerializeObject(IXStorage storage, object value)
        {
            if (value == null)
            {
                storage.SetAttributeValue(DataTypeAttribute, NullTypeName);
                return;
            }

            Type type = value.GetType();
            IXPersistable persistable = value as IXPersistable;
            if (persistable != null)
            {
                persistable.SaveToXml(storage);
            }
            else if (value is IList && !(value is Array))
            {
                foreach (object item in (IList)value)
                {
                    SerializeObject(storage.AddElement(ItemElement), item);
                }
            }
            else if (value is IConvertible)
            {
                storage.SetAttributeValue(ValueAttribute, Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            else
            {
                throw new NotSupportedException("Values of type " + type.FullName + " cannot be serialized.");
            }

            storage.SetAttributeValue(DataTypeAttribute, GetRegisteredName(type) ?? type.FullName);
        }

        /// <summary>
        /// Reads a value written by SerializeObject; false when its type is unknown or the data does not fit it.
        /// </summary>
        public static bool DeserializeObject(IXStorage storage, out object value)
        {
            value = null;
            string typeName = storage.GetAttributeValue(DataTypeAttribute, string.Empty);
            if (string.IsNullOrEmpty(typeName))
            {
                // Elements written by the objects themselves name their class in the Type attribute.
                typeName = storage.GetAttributeValue("Type", string.Empty);
            }

            if (typeName == NullTypeName)
            {
                return true;
            }

            Type type = ResolveType(typeName);
            if (type == null)
            {
                return false;
            }

            try
            {
                if (typeof(IXPersistable).IsAssignableFrom(type))
                {
                    IXPersistable persistable = (IXPersistable)Activator.CreateInstance(type, true);
                    persistable.LoadFromXml(storage);
                    value = persistable;
                }
                else if (typeof(IList).IsAssignableFrom(type) && !type.IsArray)
                {
                    IList list = (IList)Activator.CreateInstance(type);
                    foreach (IXStorage itemStorage in storage.GetElements(ItemElement))
                    {
                        object item;
                        if (!DeserializeObject(itemStorage, out item))
                        {
                            return false;
                        }

                        list.Add(item);
                    }

                    value = list;
                }
                else
                {
                    string text = storage.GetAttributeValue(ValueAttribute, string.Empty);
                    value = type.IsEnum ? Enum.Parse(type, text) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
                }

                return true;
            }
            catch (Exception)
            {
                value = null;
                return false;
            }
        }

        private static Type ResolveType(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            lock (RegistryLock)
            {
                Type registered;
                if (TypesByName.TryGetValue(name, out registered))
                {
                    return registered;
                }
            }

            Type type = Type.GetType(name, false);
            if (type != null)
            {
                return type;
            }

            foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = assembly.GetType(name, false);
                if (type != null)
                {
                    return type;
                }
            }

            return null;
        }
    }
}
