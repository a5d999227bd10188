using System;
using System.Diagnostics.CodeAnalysis;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Interfaces
{
    /// <summary>
    /// Service registration event argument.
    /// </summary>
    public class ServiceRegisteredEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceRegisteredEventArgs"/> class.
        /// </summary>
        /// <param name="service">The service which has been registered.</param>
        /// <param name="oldValue">The previous service instance.</param>
        /// <param name="newValue">The new service instance.</param>
        public ServiceRegisteredEventArgs([DisallowNull] Type service, IService oldValue, IService newValue)
        {
            Service = service;
            OldValue = oldValue;
            NewValue = newValue;
        }

        /// <summary>
        /// Gets the service type which has been registered.
        /// </summary>
        public Type Service
        {
            [return: NotNull]
            get;
            // Service is settable while the values are read-only, so handlers can change the
            // reported type.
            set;
        }

        public IService OldValue { get; }

        public IService NewValue { get; }
    }
}
