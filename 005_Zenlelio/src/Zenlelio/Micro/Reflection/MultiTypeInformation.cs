using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.Micro.Reflection
{
    /// <summary>
    /// Wrapper class for multiple type informations.
    /// </summary>
    public class MultiTypeInformation
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MultiTypeInformation"/> class.
        /// </summary>
        /// <param name="typeInfos">The type information list.</param>
        /// <exception cref="System.ArgumentNullException">The type informations must not be null!</exception>
        /// <exception cref="System.InvalidOperationException">The list of TypeInformation must at least contain one element.
        /// or
        /// Only list of TypeInformation may only contain elements of the same Type.</exception>
        public MultiTypeInformation([NotNull] IReadOnlyList<TypeInformation> typeInfos)
        {
            TypeInfos = typeInfos ?? throw new ArgumentNullException(nameof(typeInfos));
            // Validating here guarantees at least one entry, all of the same Type, so Type can
            // call First without an empty-sequence failure.
            ThrowIfNotValid();
        }

        public IReadOnlyList<TypeInformation> TypeInfos { get; }

        /// <summary>
        /// Gets the reflected type.
        /// </summary>
        public Type Type
        {
            // Every entry has the same Type, so the first one stands for all.
            get { return TypeInfos.Select(t => t.Type).First(); }
        }

        /// <summary>
        /// Gets the attributes from all collected type informations.
        /// </summary>
        public IEnumerable<PlugInAttribute> Attributes
        {
            get { return TypeInfos.Select(t => t.Attribute); }
        }


        /// <summary>
        /// Gets the contract names.
        /// </summary>
        public string ContractNames
        {
            // Joins the bare contract types, without the key suffix that
            // TypeInformation.ContractName adds. The separator matches
            // TypeInformation.CsvSeparator.
            get { return string.Join(";", Attributes.Select(a => a.ContractType != null ? a.ContractType.ToString() : a.ContractName)); }
        }

        private void ThrowIfNotValid()
        {
            if (!TypeInfos.Any())
                throw new InvalidOperationException(
                    "The list of TypeInformation must at least contain one element.");
            // Distinct compares Type objects, so entries that differ only in contract or key pass
            // this check.
            if (TypeInfos.Select(t => t.Type).Distinct().Count() > 1)
                throw new InvalidOperationException(
                    "Only list of TypeInformation may only contain elements of the same Type.");
        }
    }
}
