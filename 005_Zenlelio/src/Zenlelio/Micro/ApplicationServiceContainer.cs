using System;
using System.Collections.Generic;
using System.Linq;

using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro
{
    /// <summary>
    /// The application service provider that a program injects into <see cref="ApplicationServiceProvider"/>
    /// at its start. Services are registered by the program (<see cref="RegisterService"/>) or found through
    /// their <see cref="RegisterServiceAttribute"/> and created on first request. The minimal services of the
    /// <see cref="FallbackApplicationServiceProvider"/> answer GetService for contracts that nothing registers.
    /// </summary>
    public sealed class ApplicationServiceContainer : IApplicationServiceProvider
    {
        private readonly object lockThis = new object();

        /// <summary>
        /// Registrations in the order in which they were made; Shutdown goes through them backwards.
        /// </summary>
        private readonly List<Type> order = new List<Type>();

        private readonly Dictionary<Type, Type> instanceTypes = new Dictionary<Type, Type>();

        private readonly Dictionary<Type, IService> instances = new Dictionary<Type, IService>();

        private readonly IApplicationServiceProvider fallback = new FallbackApplicationServiceProvider();

        private bool attributesRead;

        /// <inheritdoc />
        public event EventHandler<ServiceRegisteredEventArgs> ServiceRegistered;

        /// <summary>
        /// Registers <paramref name="service"/> for <paramref name="contractType"/>, replacing the one registered
        /// before, and raises <see cref="ServiceRegistered"/>.
        /// </summary>
        public void RegisterService(Type contractType, IService service)
        {
            if (contractType == null)
            {
                throw new ArgumentNullException(nameof(contractType));
            }
            if (service == null)
            {
                throw new ArgumentNullException(nameof(service));
            }
            if (!contractType.IsInstanceOfType(service))
            {
                throw new ArgumentException(string.Format("The service {0} does not implement {1}.", service.GetType().FullName, contractType.FullName), nameof(service));
            }

            IService oldValue;
            lock (lockThis)
            {
                ReadServiceAttributes();
                instances.TryGetValue(contractType, out oldValue);
                Add(contractType, service.GetType());
                instances[contractType] = service;
            }
            ServiceRegistered?.Invoke(this, new ServiceRegisteredEventArgs(contractType, oldValue, service));
        }

        /// <inheritdoc />
        public T TryGetService<T>() where T : class, IService
        {
            return Resolve(typeof(T)) as T;
        }

        /// <inheritdoc />
        public T GetService<T>() where T : class, IService
        {
            var service = Resolve(typeof(T)) as T ?? fallback.GetService<T>();
            if (service == null)
            {
                throw new InvalidOperationException(string.Format("No service is registered for {0}.", typeof(T).FullName));
            }
            return service;
        }

        /// <inheritdoc />
        public T GetService<T>(Func<IService> defaultService) where T : class
        {
            var service = Resolve(typeof(T)) as T;
            if (service == null && defaultService != null)
            {
                var created = defaultService();
                if (created != null)
                {
                    RegisterService(typeof(T), created);
                }
                service = created as T;
            }
            return service;
        }

        /// <inheritdoc />
        public IEnumerable<ServiceRegistrationInfo> GetServiceRegistrations()
        {
            lock (lockThis)
            {
                ReadServiceAttributes();
                return order.Select(contract =>
                {
                    IService instance;
                    instances.TryGetValue(contract, out instance);
                    return new ServiceRegistrationInfo(contract, instanceTypes[contract], instance);
                }).ToList();
            }
        }

        /// <summary>
        /// Disposes the created services in the reverse order of their registration and forgets them.
        /// </summary>
        public void Shutdown()
        {
            List<IService> created;
            lock (lockThis)
            {
                created = order.AsEnumerable().Reverse().Where(instances.ContainsKey).Select(contract => instances[contract]).Distinct().ToList();
                instances.Clear();
            }
            foreach (var disposable in created.OfType<IDisposable>())
            {
                disposable.Dispose();
            }
        }

        /// <summary>
        /// Returns the registered instance of the contract; creates it on first request where only its type is known.
        /// </summary>
        private IService Resolve(Type contractType)
        {
            lock (lockThis)
            {
                ReadServiceAttributes();
                IService service;
                if (instances.TryGetValue(contractType, out service))
                {
                    return service;
                }
                Type instanceType;
                if (!instanceTypes.TryGetValue(contractType, out instanceType))
                {
                    return null;
                }
                // A service whose constructor takes the plug-in provider gets the one this container hands out.
                var withPlugInProvider = instanceType.GetConstructor(new[] { typeof(IPlugInProvider) });
                service = (IService)(withPlugInProvider != null
                    ? withPlugInProvider.Invoke(new object[] { GetService<IPlugInProvider>() })
                    : Activator.CreateInstance(instanceType, true));
                instances[contractType] = service;
                return service;
            }
        }

        private void Add(Type contractType, Type instanceType)
        {
            if (!instanceTypes.ContainsKey(contractType))
            {
                order.Add(contractType);
            }
            instanceTypes[contractType] = instanceType;
        }

        /// <summary>
        /// Registers, once, the types that carry a <see cref="RegisterServiceAttribute"/> for their contract.
        /// </summary>
        private void ReadServiceAttributes()
        {
            if (attributesRead)
            {
                return;
            }
            attributesRead = true;
            var types = AssemblyAttributeReflector.Instance.GetTypesForAttribute(typeof(RegisterServiceAttribute));
            if (types == null)
            {
                return;
            }
            foreach (var info in types.Values)
            {
                var attribute = info.Attribute as RegisterServiceAttribute;
                var instanceType = info.Type;
                if (attribute != null && instanceType != null && !instanceTypes.ContainsKey(attribute.ServiceContractType))
                {
                    Add(attribute.ServiceContractType, instanceType);
                }
            }
        }
    }
}
