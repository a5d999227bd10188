using System;
using System.Diagnostics.CodeAnalysis;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Reflection
{
    /// <summary>
    /// Attribute class to mark a Service class as a plug-in component. It will the the interface (= ContractType) and the service class (= Type)
    /// </summary>
    public sealed class RegisterServiceAttribute : PlugInAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PlugInAttribute"/> class.
        /// </summary>
        /// <param name="serviceContractType">The service contract type.</param>
        /// <exception cref="ArgumentNullException">contractType</exception>
        public RegisterServiceAttribute([DisallowNull] Type serviceContractType)
            : base(PlugInContractType, serviceContractType)
        {
            // ContractType is always IService, and the service interface goes into the key through
            // the keyType constructor. A service is therefore found with
            // IsOfKey(serviceContractType).
            ServiceContractType = serviceContractType ?? throw new ArgumentNullException(nameof(serviceContractType));
        }

        /// <summary>
        /// Gets the service contract type.
        /// </summary>
        [NotNull]
        public Type ServiceContractType { get; }

        /// <summary>
        /// Defines the plugin contract type.
        /// </summary>
        public static readonly Type PlugInContractType = typeof(IService);
    }
}
