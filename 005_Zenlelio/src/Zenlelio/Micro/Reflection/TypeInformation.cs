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
    public class TypeInformation
    {
        /// <summary>
        /// Definition the CSV character separator.
        /// </summary>
        public const string CsvSeparator = ";";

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
            Type = type ?? throw new ArgumentNullException(nameof(type), "TypeInformation: no reflected class type is provided!");
            Attribute = attribute ?? throw new ArgumentNullException(nameof(attribute), "TypeInformation: no associated plug in attribute is provided!");
        }

        /// <summary>
        /// Creates the CSV header.
        /// </summary>
        public static string CsvHeader => string.Join(CsvSeparator, ["Assembly", "Contract", "Type", "Created Instances"]);

        /// <summary>
        /// Gets the Type.
        /// </summary>
        public Type Type { get; }

        /// <summary>
        /// Gets the Attribute.
        /// </summary>
        public PlugInAttribute Attribute { get; }

        /// <summary>
        /// Gets the name of the type (full type name including namespace).
        /// </summary>
        public string TypeName => Type.ToString();

        /// <summary>
        /// Gets the name of the assembly.
        /// </summary>
        public string AssemblyName => Assembly.GetName().Name;

        /// <summary>
        /// Gets the assembly from which the type was instantiated.
        /// </summary>
        public Assembly Assembly => Type.Assembly;

        /// <summary>
        /// Gets the name of the contract.
        /// </summary>
        public string ContractName
        {
            get
            {
                string contract = Attribute.ContractType.SimpleAssemblyQualifiedName();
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
