using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;

using Zenlelio.Micro.Interface;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Properties;
using Zenlelio.Micro.App;


namespace Zenlelio.Micro.UI.Service
{
    using Resources = Zenlelio.Micro.Properties.Resources;

    /// <summary>
    /// This class provides management capabilities for ZIS Ui services and used windows.
    /// </summary>
    public class ZisUIServiceDistributor : IZisUIServiceDistributor
    {
        /// <summary>
        /// List of all service instances
        /// </summary>
        private List<ObjectDataProvider> instanceList = new List<ObjectDataProvider>();
        /// <summary>
        /// Free list of access entries to services, subset of providerAccessList
        /// </summary>
        private Stack<int> providerAccessListFree = new Stack<int>();
        /// <summary>
        /// List of access entries to services
        /// </summary>
        private List<ZisUiProviderAccessListEntry> providerAccessList = new List<ZisUiProviderAccessListEntry>();

        /// <summary>
        /// List of window creators for given types
        /// </summary>
        public Dictionary<string, IZisWindowCreator> windowCreatorByName = new Dictionary<string, IZisWindowCreator>();
        /// <summary>
        /// Free list of access entries to windows, subset of windowAccessList
        /// </summary>
        private Stack<int> windowAccessListFree = new Stack<int>();
        /// <summary>
        /// List of access entries to windows
        /// </summary>
        private List<ZisUiWindowAccessListEntry> windowAccessList = new List<ZisUiWindowAccessListEntry>();


        /// <summary>
        /// Constructor for class ZisUIServiceDistributor.
        /// </summary>
        /// <remarks>Immediately creates one default service instance.</remarks>
        public ZisUIServiceDistributor()
        {
            CreateInstance(null, 0);
        }

        /// <summary>
        /// Gets the service instance from a given instance id.
        /// </summary>
        /// <param name="serviceInstance">Id of the service instance.</param>
        /// <returns>Service instance object.</returns>
        public ObjectDataProvider GetServiceInstance(int serviceInstance)
        {
            if (instanceList.Count <= serviceInstance)
            {
                return null;
            }
            return instanceList[serviceInstance];
        }

        /// <summary>
        /// Registeres a service provider with the given service name in the given service instance..
        /// </summary>
        /// <param name="service">Name of the service.</param>
        /// <param name="provider">Implementation of the service.</param>
        /// <param name="cookie">Cookie of the client registering the service.</param>
        /// <param name="serviceId">Id of the registered service.</param>
        /// <returns>Cookie for the registered service.</returns>
        /// <remarks>Only one provider can be registered for any given service name in one service instance.</remarks>
        public int RegisterProvider(string service, IZisUIServiceProvider provider, int cookie, int serviceId)
        {
            int oldWindowAccessListFree, providerAccessEntry, providerListEntry;
            ZisUiServiceProviderProxy serviceProxy = null;
            int instanceIndex = 0;
            ZisUIServiceInstance theInstance = null;
            // Client cookies are 1-based. Zero or less selects the default instance 0, and any
            // other value is a window access cookie.
            cookie--;

            if (service == null || service.Length < 1)
            {
                throw new ArgumentOutOfRangeException(Resources.errorInvalidArg);
            }
            if (provider == null)
            {
                throw new ArgumentNullException(Resources.errorInvalidArg);
            }

            oldWindowAccessListFree = 0;
            if (cookie < 0)
            {
                instanceIndex = 0;
            }
            else
            {
                if (cookie >= windowAccessList.Count)
                {
                    throw new ArgumentOutOfRangeException(Resources.errorInvalidArg);
                }
                // The window's access entry decides which service instance receives the provider.
                instanceIndex = windowAccessList[cookie].instanceIndex;
                if (instanceIndex >= instanceList.Count)
                {
                    if (oldWindowAccessListFree > 0)
                    {
                        instanceIndex = oldWindowAccessListFree;
                    }
                    else
                    {
                        // If the instance index is past the end of the list, a new instance is
                        // appended below.
                        instanceIndex = instanceList.Count;
                    }
                }
            }

            // Do we need to create a new service instance?
            if (instanceIndex >= instanceList.Count)
            {
                // Yes, create new service instance
                ZisUIServiceInstance newServiceInstance = new ZisUIServiceInstance(this);
                ObjectDataProvider odp = new ObjectDataProvider();
                odp.ObjectInstance = newServiceInstance;
                instanceList.Add(odp);
            }

            // Get instance object
            theInstance = instanceList[instanceIndex].ObjectInstance as ZisUIServiceInstance;
            if (theInstance == null)
            {
                throw new InsufficientMemoryException(Resources.errorOutOfMemory);
            }

            // Create or get the service proxy object
            if (theInstance.proxiesByName.ContainsKey(service))
            {
                serviceProxy = theInstance.proxiesByName[service];
                if (serviceProxy == null)
                {
                    throw new ApplicationException(Resources.errorUnexpected);
                }
                // Only one provider per name per instance. A proxy that already has a provider or
                // a slot index is in use, while a placeholder made by the indexer is not.
                if (serviceProxy.provider != null || serviceProxy.serviceIndex != -1)
                {
                    throw new ApplicationException(Resources.infoObbevikUiApplicationMultipleProvider);
                }
            }
            else
            {
                serviceProxy = new ZisUiServiceProviderProxy();
                theInstance.proxiesByName.Add(service, serviceProxy);
            }

            // Get a free spot in the proxy list
            if (theInstance.serviceIndexListFree.Count > 0)
            {
                // Reuses a slot freed by UnregisterProvider before the list grows, so existing
                // slot indices stay stable.
                providerListEntry = theInstance.serviceIndexListFree.Pop();
                if (providerListEntry < 0 || providerListEntry >= theInstance.providerList.Count)
                {
                    throw new NullReferenceException(Resources.errorUnexpected);
                }
                theInstance.providerList[providerListEntry] = serviceProxy;
            }
            else
            {
                providerListEntry = theInstance.providerList.Count;
                theInstance.providerList.Add(serviceProxy);
            }

            // Get a free spot in the access list and connect it with the proxy
            if (providerAccessListFree.Count > 0)
            {
                // Access entries are recycled the same way. The index pushed back by
                // UnregisterProvider comes out here again.
                providerAccessEntry = providerAccessListFree.Pop();
                if (providerAccessEntry < 0 || providerAccessEntry >= providerAccessList.Count)
                {
                    throw new NullReferenceException(Resources.errorUnexpected);
                }
            }
            else
            {
                providerAccessEntry = providerAccessList.Count;
                providerAccessList.Add(new ZisUiProviderAccessListEntry());
            }

            // Initialize access list and connect it with the proxy
            providerAccessList[providerAccessEntry].instance = theInstance;
            // The access entry lets a provider cookie find its proxy again through instanceIndex
            // and serviceIndex.
            providerAccessList[providerAccessEntry].providerProxy = serviceProxy;
            providerAccessList[providerAccessEntry].serviceIndex = providerListEntry;
            providerAccessList[providerAccessEntry].instanceIndex = instanceIndex;

            // Fill proxy
            serviceProxy.serviceName = service;
            serviceProxy.instanceObject = theInstance;
            serviceProxy.providerCookie = serviceId;
            serviceProxy.provider = provider;
            serviceProxy.serviceIndex = providerListEntry;

            // Call all subscribers of this service.
            try
            {
                // Subscribers are notified only after the proxy is fully filled, so they see the
                // new provider.
                FireChanged(providerAccessEntry + 1);
                FireListChanged(providerAccessEntry + 1);
            }
            catch (Exception ex)
            {
                // If a subscriber throws, the registration is undone and subscribers are notified
                // of the removal, so none is left pointing at a half-registered provider. The
                // exception is then passed on.
                UnregisterProvider(providerAccessEntry + 1);
                InternalFireChanged(providerListEntry, instanceIndex, false);
                InternalFireChanged(providerListEntry, instanceIndex, true);
                throw ex;
            }
            // Return access cookie
            return (providerAccessEntry+1);
        }

        /// <summary>
        /// Unregister a service provider.
        /// </summary>
        /// <param name="cookie">Cookie of the service to be unregistered.</param>
        public void UnregisterProvider(int cookie)
        {
            ZisUiServiceProviderProxy serviceProxy = null;
            ZisUIServiceInstance instance = null;
            // Cookies are 1-based. The same index is pushed on the free list below and may be
            // handed to the next registration.
            cookie--;

            // Check if service proxy exists
            if (cookie < 0 || cookie >= providerAccessList.Count)
            {
                throw new ArgumentOutOfRangeException(Resources.errorInvalidArg);
            }
            ZisUiProviderAccessListEntry access = providerAccessList[cookie];
            if (access == null)
            {
                throw new ApplicationException(Resources.errorUnexpected);
            }
            int serviceIndex = access.serviceIndex;
            int instanceIndex = access.instanceIndex;

            // Get instance object
            instance = instanceList[instanceIndex].ObjectInstance as ZisUIServiceInstance;
            if (instance == null)
            {
                throw new ApplicationException(Resources.errorUnexpected);
            }

            // Get service proxy object
            serviceProxy = instance.providerList[serviceIndex];
            if (serviceProxy == null)
            {
                throw new ApplicationException(Resources.errorUnexpected);
            }

            // Cleanup proxy for safe reuse
            serviceProxy.provider = null;
            if (serviceProxy.serviceIndex >= 0)
            {
                instance.serviceIndexListFree.Push(serviceProxy.serviceIndex);
            }
            serviceProxy.serviceIndex = -1;
            
            // Release cookie
            providerAccessListFree.Push(cookie);

            // Notify client, if any
            InternalFireChanged(serviceIndex, instanceIndex, false);
            InternalFireChanged(serviceIndex, instanceIndex, true);

            // The emptied slot holds null until it is reused.
            instance.providerList[serviceIndex] = null;
        }

        /// <summary>
        /// Notifies all subscribers of the given service (given by its cookie) that something has changed.
        /// </summary>
        /// <param name="cookie">Id of the service of which all subscriber shall be notified.</param>
        /// <remarks>All subscribers of the service name are notified, and additionally all subscribers of the service name in the default instance as well.</remarks>
        public void FireChanged(int cookie)
        {
            cookie--;

            // Cookie 0 does nothing here, while FireListChanged rejects it.
            if (cookie == -1)
            {
                return;
            }
            if (cookie < 0 ||cookie >= providerAccessList.Count)
            {
                throw new ArgumentOutOfRangeException(Resources.errorInvalidArg);
            }
            InternalFireChanged(providerAccessList[cookie].serviceIndex, providerAccessList[cookie].instanceIndex, false);
        }

        /// <summary>
        /// Notifies all subscribers of the given service (given by its cookie) that something with the enumeration of supported elements of this service has changed.
        /// </summary>
        /// <param name="cookie">Id of the service of which all subscriber shall be notified.</param>
        /// <remarks>All subscribers of the service name are notified, and additionally all subscribers of the service name in the default instance as well.</remarks>
        public void FireListChanged(int cookie)
        {
            cookie--;

            if (cookie < 0 || cookie >= providerAccessList.Count)
            {
                throw new ArgumentOutOfRangeException(Resources.errorInvalidArg);
            }
            // Same target as FireChanged, but subscribers get ListChanged instead of Changed.
            InternalFireChanged(providerAccessList[cookie].serviceIndex, providerAccessList[cookie].instanceIndex, true);
        }

        /// <summary>
        /// Notifies all subscribers of the given service that something has changed.
        /// </summary>
        /// <param name="service">Index of the service of which all subscriber shall be notified.</param>
        /// <remarks>All subscribers of the service name are notified, and additionally all subscribers of the service name in the default instance as well.</remarks>
        public void InternalFireChanged(int service, int instance, bool listService)
        {
            // Notifies the proxy in slot service of instance, then proxies with the same name
            // elsewhere. For a non-default instance, such as 3, it does two passes: instance 3 by
            // slot, then instance 0 by name. For instance 0 it passes over every instance.
            // Instance 0 by slot, and each other instance by name.
            ZisUIServiceInstance theInstance = null;
            ZisUiServiceProviderProxy provider = null;
            int numInstances;
            int i;
            string serviceName = null;

            // Provider of default instance?
            // Then we notify all subscribers of that instance as well...
            if (instance != 0)
            {
                // Two passes cover the provider instance and then the default instance.
                numInstances = 2;
            }
            else
            {
                numInstances = instanceList.Count;
            }

            for (i = 0; i < numInstances; i++)
            {
                if (instance != 0)
                {
                    // We have to loop through all subscribers in both instances, the provider instance and the default instance
                    if (i == 0)
                    {
                        theInstance = instanceList[instance].ObjectInstance as ZisUIServiceInstance;
                        if (theInstance != null)
                        {
                            provider = theInstance.providerList[service];
                        }
                        else
                        {
                            provider = null;
                        }
                        // Cache the service name
                        if (provider != null)
                        {
                            // Later passes look the proxy up by this name, because slot indices
                            // differ from instance to instance.
                            serviceName = provider.serviceName;
                        }
                        else
                        {
                            serviceName = null;
                        }
                    }
                    else
                    {
                        theInstance = instanceList[0].ObjectInstance as ZisUIServiceInstance;
                        if (theInstance != null && serviceName != null && theInstance.proxiesByName.ContainsKey(serviceName))
                        {
                            provider = theInstance.proxiesByName[serviceName];
                        }
                        else
                        {
                            // If the name is not known in the default instance, nothing is
                            // notified in that pass.
                            provider = null;
                        }
                    }
                }
                else
                {
                    // We have to loop through all subscribers in all instances
                    if (i == 0)
                    {
                        theInstance = instanceList[i].ObjectInstance as ZisUIServiceInstance;
                        if (theInstance != null)
                        {
                            provider = theInstance.providerList[service];
                        }
                        else
                        {
                            provider = null;
                        }
                        // Cache the service name
                        if (provider != null)
                        {
                            serviceName = provider.serviceName;
                        }
                        else
                        {
                            serviceName = null;
                        }
                    }
                    else
                    {
                        theInstance = instanceList[i].ObjectInstance as ZisUIServiceInstance;
                        if (theInstance != null && serviceName != null && theInstance.proxiesByName.ContainsKey(serviceName))
                        {
                            provider = theInstance.proxiesByName[serviceName];
                        }
                        else
                        {
                            provider = null;
                        }
                    }
                }

                if (provider != null)
                {
                    // The cache is cleared before the subscriber call, so the subscriber reads
                    // fresh data.
                    provider.InvalidateCache();      // Trigger the service provider to prepare any list data.
                    if (listService)
                    {
                        ((IZisUIServiceSubscriber)provider).ListChanged();       // Update subscriber
                    }
                    else
                    {
                        ((IZisUIServiceSubscriber)provider).Changed();           // Update subscriber
                    }
                }
            }

        }

        /// <summary>
        /// Register a window creator to be able to create windows of the given type.
        /// </summary>
        public void RegisterWindowCreator(IZisWindowCreator creator)
        {
            // Creators are keyed by InstanceType. A second creator for the same type is ignored,
            // and the first one stays.
            if (!windowCreatorByName.ContainsKey(creator.InstanceType))
            {
                windowCreatorByName.Add(creator.InstanceType, creator);
            }
        }

        /// <summary>
        /// Unregister a window creator.
        /// </summary>
        public void UnregisterWindowCreator(IZisWindowCreator creator)
        {
            if (windowCreatorByName.ContainsKey(creator.InstanceType))
            {
                // Removing the creator does not close windows it already created.
                windowCreatorByName.Remove(creator.InstanceType);
            }
        }

        /// <summary>
        /// Create a new service instance with the given instance id and the given window type.
        /// </summary>
        /// <param name="instanceType">Type of window to be created. (The type has to be registered as a window creator already.)</param>
        /// <param name="instanceId">Id of the instance to be created.</param>
        /// <returns>Cookie of the new window to be used for later instance destroy.</returns>
        public int CreateInstance(string instanceType, int instanceId)
        {
            int oldInstanceList;
            int instanceListEntry;
            int windowListEntry = 0;
            int j;
            ZisUIServiceInstance instanceObject = null;

            // Check for free instance
            oldInstanceList = 0;
            // Id 0 always maps to the default instance at entry 0.
            if (instanceId == 0)
            {
                instanceListEntry = 0;
            }
            else
            {
                // Looks for an instance with the same id. On the way it remembers a slot with id 0
                // and no provider slots that can be reused. Entry 0 is never reused.
                for (instanceListEntry = 1; instanceListEntry < instanceList.Count; instanceListEntry++)
                {
                    instanceObject = instanceList[instanceListEntry].ObjectInstance as ZisUIServiceInstance;
                    if (instanceObject == null)
                    {
                        throw new ApplicationException(Resources.errorUnexpected);
                    }
                    if (instanceObject.instance == instanceId)
                    {
                        break;
                    }
                    if (instanceObject.instance == 0 && instanceObject.providerList.Count < 1)
                    {
                        oldInstanceList = instanceListEntry;
                    }
                }
                if (instanceListEntry >= instanceList.Count)
                {
                    if (oldInstanceList > 0)
                    {
                        instanceListEntry = oldInstanceList;
                    }
                    else
                    {
                        // With no match and no reusable slot, a new instance is appended below.
                        instanceListEntry = instanceList.Count;
                    }
                }
            }

            // Do we need to create a new instance?
            if (instanceListEntry >= instanceList.Count)
            {
                // Yes, create new instance
                ObjectDataProvider odp = new ObjectDataProvider();
                if (odp == null)
                {
                    throw new InsufficientMemoryException(Resources.errorOutOfMemory);
                }
                ZisUIServiceInstance newInstance = new ZisUIServiceInstance(this);
                odp.ObjectInstance = newInstance;
                instanceList.Add(odp);
            }

            // Get instance object
            instanceObject = instanceList[instanceListEntry].ObjectInstance as ZisUIServiceInstance;
            if (instanceObject == null)
            {
                throw new InsufficientMemoryException(Resources.errorOutOfMemory);
            }

            // Store instance id in instance
            instanceObject.instance = instanceId;

            // Check for window creation when creator is registered.
            if (instanceType != null && windowCreatorByName.ContainsKey(instanceType))
            {
                // Check, if a window already exits for this combination of instance type and instance id (to prevent using a window more then once)
                oldInstanceList = -1;
                // At most one window per type and id in an instance. A repeated call returns
                // without making a second window.
                for (j = 0; j < instanceObject.windowList.Count; j++)
                {
                    if (instanceObject.windowList[j].instanceType == instanceType && instanceObject.windowList[j].instanceId == instanceId)
                    {
                        oldInstanceList = j;
                        windowListEntry = instanceObject.windowList[j].cookie;
                        break;
                    }
                }

                // Do we need to create a new window?
                if (oldInstanceList < 0)
                {
                    // Get a free spot in the window access list
                    if (windowAccessListFree.Count > 0)
                    {
                        // Window access entries are recycled through a free list, like provider
                        // entries.
                        windowListEntry = windowAccessListFree.Pop();
                        if (windowListEntry < 0 || windowListEntry >= windowAccessList.Count)
                        {
                            throw new NullReferenceException(Resources.errorUnexpected);
                        }
                    }
                    else
                    {
                        windowListEntry = windowAccessList.Count;
                        windowAccessList.Add(new ZisUiWindowAccessListEntry());
                    }

                    if (windowAccessList[windowListEntry] == null)
                    {
                        throw new InsufficientMemoryException(Resources.errorOutOfMemory);
                    }

                    // Get a free spot in the windows for the instance
                    oldInstanceList = instanceObject.windowList.Count;
                    instanceObject.windowList.Add(new ZisUIWindowInstance());
                    if (instanceObject.windowList[oldInstanceList] == null)
                    {
                        throw new InsufficientMemoryException(Resources.errorOutOfMemory);
                    }
                    
                    // Update window access list
                    windowAccessList[windowListEntry].instanceIndex = instanceListEntry;
                    // The window's position is recorded as it is when added. Later removals from
                    // windowList shift positions, so DestroyInstance finds windows by cookie
                    // instead.
                    windowAccessList[windowListEntry].windowIndex = oldInstanceList;
                    windowAccessList[windowListEntry].instance = instanceObject;

                    // Call window creator to create the new window
                    instanceObject.windowList[oldInstanceList].instanceType = instanceType;
                    instanceObject.windowList[oldInstanceList].instanceId = instanceId;
                    // The window keeps its 0-based access index. Its Unloaded handler adds one
                    // before calling DestroyInstance.
                    instanceObject.windowList[oldInstanceList].cookie = windowListEntry;
                    instanceObject.windowList[oldInstanceList].zisUIServiceDistributor = this;
                    // The Instance setter hooks Unloaded, so every fields the handler uses must be
                    // set before this line. The creator receives the instance's ObjectDataProvider
                    // as its data source.
                    instanceObject.windowList[oldInstanceList].Instance = windowCreatorByName[instanceType].CreateInstance(instanceList[instanceListEntry]);
                }
            }

            // Return window access cookie
            return (windowListEntry + 1);
        }

        /// <summary>
        /// Gets the instance proxy from a given cookie.
        /// </summary>
        /// <param name="cookie">The cookie.</param>
        /// <returns>The service proxy object.</returns>
        public ZisUiServiceProviderProxy ProxyFormCookie(int cookie)
        {
            // Unlike the other cookie methods, this takes the 0-based access index without
            // subtracting one.
            ZisUiServiceProviderProxy serviceProxy = null;
            ZisUIServiceInstance instance = null;

            // Check cookie
            if (cookie < 0 || cookie >= providerAccessList.Count)
            {
                throw new ArgumentOutOfRangeException(Resources.errorInvalidArg);
            }
            ZisUiProviderAccessListEntry access = providerAccessList[cookie];
            if (access == null)
            {
                throw new ApplicationException(Resources.errorUnexpected);
            }
            int serviceIndex = access.serviceIndex;
            int instanceIndex = access.instanceIndex;

            // Get instance object
            instance = instanceList[instanceIndex].ObjectInstance as ZisUIServiceInstance;
            if (instance == null)
            {
                throw new ApplicationException(Resources.errorUnexpected);
            }

            // Get service proxy object
            serviceProxy = instance.providerList[serviceIndex];
            if (serviceProxy == null)
            {
                throw new ApplicationException(Resources.errorUnexpected);
            }

            return serviceProxy;
        }

        /// <summary>
        /// Destroys the instance with the given window acccess cookie.
        /// </summary>
        /// <param name="cookie">The cookie.</param>
        public void DestroyInstance(int cookie)
        {
            ZisUIServiceInstance instance = null;
            ZisUIWindowInstance windowInstance = null;
            // Cookies are 1-based. The value stored in each window is 0-based.
            cookie--;

            // Check cookie
            if (cookie < 0 || cookie >= windowAccessList.Count)
            {
                throw new ArgumentOutOfRangeException(Resources.errorInvalidArg);
            }

            // Get window access object
            int instanceIndex = windowAccessList[cookie].instanceIndex;
            if (instanceIndex < 0 || instanceIndex >= instanceList.Count)
            {
                throw new ArgumentOutOfRangeException(Resources.errorInvalidArg);
            }

            // We have to walk through the instances list to get to the window instance
            instance = instanceList[instanceIndex].ObjectInstance as ZisUIServiceInstance;
            if (instance == null)
            {
                throw new ApplicationException(Resources.errorUnexpected);
            }
            int i;
            // Windows are found by cookie, because removals shift list positions.
            for (i = 0; i < instance.windowList.Count; i++)
            {
                if (instance.windowList[i].cookie == cookie)
                {
                    break;
                }
            }
            if (i >= instance.windowList.Count)
            {
                throw new ArgumentOutOfRangeException(Resources.errorInvalidArg);
            }
            windowInstance = instance.windowList[i];
            if (windowInstance == null)
            {
                throw new ApplicationException(Resources.errorUnexpected);
            }

            // Destroy window
            object theInstance = windowInstance.Instance;
            // Clearing the cookie before Close keeps the Unloaded handler from calling back into
            // this method.
            windowInstance.cookie = -1;
            Window w = theInstance as Window;
            if (w != null)
            {
                w.Close();
            }

            // Release cookie
            windowAccessListFree.Push(cookie);
            // The access entry is cleared after its index is pushed, so its reuse starts from
            // zeroed fields.
            windowAccessList[cookie].instance = null;
            windowAccessList[cookie].instanceIndex = 0;
            windowAccessList[cookie].windowIndex = 0;

            // Release window
            instance.windowList.Remove(windowInstance);

            // All windows closed and no provider existing?
            if (instanceIndex > 0 && instance.windowList.Count == 0)
            {
                // Destroy instance by disconnecting it from the view.
                instance.proxiesByName.Clear();
                // Close all documents referencing this instance
                ObbevikDocument docToRemove;
                ObjectDataProvider odp = instanceList[instanceIndex];
                // The search starts again after each removal, because removing from OpenDocuments
                // while it is being enumerated would throw.
                do
                {
                    docToRemove = null;
                    foreach (ObbevikDocument doc in ZisApplication.Current.DocumentManager.OpenDocuments)
                    {
                        if (doc.DataContext == odp)
                        {
                            docToRemove = doc;
                            break;
                        }
                    }
                    if (docToRemove != null)
                    {
                        ZisApplication.Current.DocumentManager.OpenDocuments.Remove(docToRemove);
                    }
                } while (docToRemove != null);

            }
        }


        /// <summary>
        /// Called after an instance has been destroyed to allow for instances without windows to be destroyed as well.
        /// </summary>
        public void OnInstanceDestroyed()
        {
            bool destroy;
            ZisUIServiceInstance instance;
            foreach (ObjectDataProvider odp in instanceList)
            {
                destroy = true;
                instance = odp.ObjectInstance as ZisUIServiceInstance;
                if (instance != null && instance.instance == 0)
                {
                    continue;
                }
                foreach (ObbevikDocument doc in ZisApplication.Current.DocumentManager.OpenDocuments)
                {
                    if (doc.DataContext == odp)
                    {
                        destroy = false;
                        break;
                    }
                }

            }
        }

    }
}
