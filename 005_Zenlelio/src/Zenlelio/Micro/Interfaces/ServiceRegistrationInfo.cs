/*
 * Holds one service registration: its contract type, its implementing type and, if there is one,
 * its instance. All three are set only by the constructor, which throws ArgumentNullException for
 * a null type but accepts a null instance.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Interfaces
{
    public class ServiceRegistrationInfo
    {
        public ServiceRegistrationInfo([DisallowNull] Type contractType, [DisallowNull] Type instanceType, [MaybeNull] IService instance)
        {
            ContractType = contractType ?? throw new ArgumentNullException(nameof(contractType));
            InstanceType = instanceType ?? throw new ArgumentNullException(nameof(instanceType));
            // A null instance is stored as given.
            Instance = instance;
        }

        public Type ContractType
        {
            [return: NotNull]
            get;
        }

        public Type InstanceType
        {
            [return: NotNull]
            get;
        }

        /// <summary>
        /// Gets the service instance.
        /// May be <see langword="null"/>.
        /// </summary>
        public IService? Instance
        {
            [return: MaybeNull]
            get;
        }
    }
}
