using System;
using System.Reflection;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro
{
    /// <summary>
    /// The form by type that the codecs and image writers call: GetService(typeof(IClassFactoryService)).
    /// </summary>
    public static class ApplicationServiceProviderExtensions
    {
        private static readonly MethodInfo TryGetServiceMethod = typeof(IApplicationServiceProvider).GetMethod("TryGetService");

        /// <summary>
        /// Returns the service registered for the contract type, or null when there is none or the
        /// type is no service contract.
        /// </summary>
        public static object GetService(this IApplicationServiceProvider provider, Type contractType)
        {
            if (contractType == null || contractType.IsValueType || !typeof(IService).IsAssignableFrom(contractType))
            {
                return null;
            }

            return TryGetServiceMethod.MakeGenericMethod(contractType).Invoke(provider, null);
        }
    }
}
