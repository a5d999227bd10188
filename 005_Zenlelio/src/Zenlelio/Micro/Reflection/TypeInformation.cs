using System.Diagnostics.CodeAnalysis;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Zenlelio.Micro.Reflection
{
    /// <summary>
    /// This is a convenience class to package type information and view related meta data.
    /// </summary>
    public class TypeInformation : IXPersistable
    {
        /// <summary>
        /// Definition the CSV character separator.
        /// </summary>
        public const string CsvSeparator = ";";

        private Type type;
        private string typeName;
        private string assembly;

        /// <summary>
        /// Initializes a new instance of the <see cref="TypeInformation"/> class.
        /// </summary>
        /// <param name="type">The reflected class type.</param>
        /// <param name="attribute">The attribute associated with the given class type.</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        public TypeInformation([DisallowNull] Type type, [DisallowNull] PlugInAttribute attribute)
        {
            // Both arguments are required, because the other members dereference Type and
            // Attribute without null checks.
            this.type = type ?? throw new ArgumentNullException(nameof(type), "TypeInformation: no reflected class type is provided!");
            Attribute = attribute ?? throw new ArgumentNullException(nameof(attribute), "TypeInformation: no associated plug in attribute is provided!");
        }

        /// <summary>
        /// Initializes an empty instance, filled by its properties or from the attribute cache.
        /// </summary>
        public TypeInformation()
        {
        }

        /// <summary>
        /// Initializes a new instance for a type found in the given assembly (file name without extension).
        /// </summary>
        public TypeInformation(Type type, string assembly, bool isSigned)
        {
            this.type = type;
            this.assembly = assembly;
            IsSigned = isSigned;
        }

        /// <summary>
        /// Creates the CSV header.
        /// </summary>
        public static string CsvHeader => string.Join(CsvSeparator, ["Assembly", "Contract", "Type", "Created Instances"]);

        /// <summary>
        /// Gets the Type; an entry read from the cache finds it by <see cref="TypeName"/> and <see cref="Assembly"/>.
        /// </summary>
        public Type Type => type ??= GetTypeInstance();

        /// <summary>
        /// Gets or sets the Attribute.
        /// </summary>
        public PlugInAttribute Attribute { get; set; }

        /// <summary>
        /// Gets or sets the type of the attribute, which the attribute cache needs to recreate <see cref="Attribute"/>.
        /// </summary>
        public Type AttributeType { get; set; }

        /// <summary>
        /// Gets or sets the name of the type (full type name including namespace).
        /// </summary>
        public string TypeName
        {
            get => typeName ?? type?.ToString();
            set => typeName = value;
        }

        /// <summary>
        /// Gets or sets the member of the type that the attribute marks, if it marks a member.
        /// </summary>
        public string Member { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the assembly of the type carries the expected signature.
        /// </summary>
        public bool IsSigned { get; set; }

        /// <summary>
        /// Gets the name of the assembly.
        /// </summary>
        public string AssemblyName => Type.Assembly.GetName().Name;

        /// <summary>
        /// Gets or sets the name of the assembly from which the type was instantiated.
        /// </summary>
        public string Assembly
        {
            get => assembly ?? type?.Assembly.GetName().Name;
            set => assembly = value;
        }

        /// <summary>
        /// Finds the type: by its name among the loaded assemblies first, then in the named assembly.
        /// Returns null when neither has it.
        /// </summary>
        public Type GetTypeInstance()
        {
            if (type != null)
            {
                return type;
            }

            if (string.IsNullOrEmpty(TypeName))
            {
                return null;
            }

            Type result = System.Type.GetType(TypeName, false);
            foreach (Assembly loaded in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (result != null)
                {
                    break;
                }

                result = loaded.GetType(TypeName, false);
            }

            if (result == null && !string.IsNullOrEmpty(Assembly))
            {
                try
                {
                    result = System.Reflection.Assembly.Load(Assembly).GetType(TypeName, false);
                }
                catch (System.IO.IOException)
                {
                    result = null;
                }
            }

            return result;
        }

        /// <summary>
        /// Creates an instance of the type with the constructor that fits <paramref name="args"/>; a plug-in
        /// marked with <see cref="PlugInAttribute.UseInstanceProperty"/> hands out its static Instance instead.
        /// </summary>
        public object CreateInstance(params object[] args)
        {
            Type instanceType = Type;
            if (instanceType == null)
            {
                throw new TypeLoadException("TypeInformation: the type '" + TypeName + "' cannot be found.");
            }

            object instance;
            if (Attribute != null && Attribute.UseInstanceProperty)
            {
                instance = instanceType.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)?.GetValue(null, null);
            }
            else
            {
                instance = Activator.CreateInstance(instanceType, args);
            }

            IncrementInstanceCounter();
            return instance;
        }

        /// <summary>
        /// Reads the entry from the attribute cache. <see cref="AttributeType"/> must be set before, so that the
        /// attribute can be recreated.
        /// </summary>
        public void LoadFromXml(IXStorage st)
        {
            TypeName = st.GetAttributeValue("TypeName", TypeName);
            Assembly = st.GetAttributeValue("Assembly", Assembly);
            Member = st.GetAttributeValue("Member", Member);
            IsSigned = st.GetAttributeValue("IsSigned", IsSigned);

            if (AttributeType != null && st.HasElement("Attribute"))
            {
                var attribute = Activator.CreateInstance(AttributeType, true) as PlugInAttribute;
                if (attribute != null)
                {
                    st.LoadElementData("Attribute", attribute);
                }

                Attribute = attribute;
            }
        }

        /// <summary>
        /// Writes the entry to the attribute cache, with its attribute when the attribute can be stored.
        /// </summary>
        public void SaveToXml(IXStorage st)
        {
            st.SetAttributeValue("TypeName", TypeName);
            st.SetAttributeValue("Assembly", Assembly);
            if (!string.IsNullOrEmpty(Member))
            {
                st.SetAttributeValue("Member", Member);
            }

            st.SetAttributeValue("IsSigned", IsSigned);

            if (Attribute != null)
            {
                st.SaveElementData("Attribute", Attribute);
            }
        }

        /// <summary>
        /// Gets the name of the contract.
        /// </summary>
        public string ContractName
        {
            get
            {
                string contract = Attribute.ContractType != null ? Attribute.ContractType.SimpleAssemblyQualifiedName() : Attribute.ContractName;
                string key = Attribute.Key;
                // The key is the only thing that tells apart two registrations of one contract in
                // this text. For example, contract text C with key "Main" gives "C (Key=Main)",
                // while a null or empty key adds nothing.
                string info = string.IsNullOrEmpty(key) ? string.Empty : " (Key=" + key + ")";
                return contract + info;
            }
        }

        /// <summary>
        /// Gets a property which can be used as ordering key (by assembly element and type at last).
        /// </summary>
        public string SortingKey => Assembly?.ToString() + ";" + TypeName;

        /// <summary>
        /// Gets the csv string containing the type information, semicolon is the separator, no new line at the end.
        /// </summary>
        public string CsvString => String.Join(CsvSeparator, [AssemblyName, ContractName, TypeName, InstanceCounter]);

        /// <summary>
        /// Gets the instance counter.
        /// </summary>
        public int InstanceCounter { get; private set; }

        /// <summary>
        /// Increments the instance counter.
        /// </summary>
        public void IncrementInstanceCounter()
        {
            // The counter only grows. The private setter makes this method the only way to change
            // it, and CsvString reports it in the last column, matching CsvHeader.
            InstanceCounter++;
        }

        /// <summary>
        /// Returns the full name of the type <see cref="Type"/>, assembly id including version, culture, public key.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return Type.SimpleAssemblyQualifiedName();
        }

        /// <summary>
        /// Equality comparer property of this class.
        /// </summary>
        public static IEqualityComparer<TypeInformation> EqualityComparer { get; } = new DefaultEqualityComparer();

        /// <summary>
        /// Default Equality Comparer class of this class.
        /// </summary>
        private sealed class DefaultEqualityComparer : IEqualityComparer<TypeInformation>
        {
            #region IEqualityComparer<TypeInformation> Members

            /// <summary>
            /// Determines whether the specified type information elements are equal.
            /// </summary>
            /// <param name="x">The x.</param>
            /// <param name="y">The y.</param>
            /// <returns></returns>
            public bool Equals(TypeInformation x, TypeInformation y)
            {
                // The same reference, including both being null, counts as equal.
                if (ReferenceEquals(x, y))
                {
                    return true;
                }

                if (x == null)
                {
                    return false;
                }

                if (y == null)
                {
                    return false;
                }

                // Identity is the type plus the contract text including its key. One type
                // registered under two keys therefore yields two distinct entries, and HelpId and
                // instance counts are ignored.
                return x.Type == y.Type && x.ContractName == y.ContractName;
            }

            /// <summary>
            /// Gets the hash code.
            /// </summary>
            /// <param name="obj">The object.</param>
            /// <returns></returns>
            public int GetHashCode(TypeInformation obj)
            {
                // Uses the same two fields as Equals, so equal entries hash alike. The * binds
                // before ^, and the product wraps silently on overflow in the default unchecked
                // context.
                return obj.Type.GetHashCode() * 397 ^ obj.ContractName.GetHashCode();
            }
            #endregion
        }
    }
}
