using System;
using System.Collections.Generic;
using System.Windows;

using Zenlelio.Micro.Interface;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Properties;
using Zenlelio.Micro.App;

namespace Zenlelio.Micro.UI.Service
{
    /// <summary>
    /// Internally used class, describing one window associated with one service instance
    /// </summary>
    public class ZisUIWindowInstance
    {
        /// <summary>
        /// Internal window object
        /// </summary>
        private object instanceObject;
        /// <summary>
        /// Type of the instance
        /// </summary>
        public string instanceType;
        /// <summary>
        /// Id of the instance
        /// </summary>
        public int instanceId;
        /// <summary>
        /// Internal window cookie
        /// </summary>
        public int cookie;
        /// <summary>
        /// Reference back to the owning ZisUIServiceDistributor
        /// </summary>
        public ZisUIServiceDistributor zisUIServiceDistributor;

        /// <summary>
        /// Gets or sets the actual instance.
        /// </summary>
        /// <value>The actual instance.</value>
        public object Instance
        {
            // Returns null once the window has unloaded, because window_Unloaded clears the stored
            // object.
            get
            {
                return instanceObject;
            }
            // Assigning a Window hooks its Unloaded event so the window's slot is released when
            // the window goes away. Any other object is only stored.
            set
            {
                instanceObject = value;
                Window w = instanceObject as Window;
                if (w != null)
                {
                    w.Unloaded += new RoutedEventHandler(window_Unloaded);
                }
            }
        }

        /// <summary>
        /// Runs when the window unloads. It releases the window's content and its window access
        /// entry in the distributor.
        /// </summary>
        private void window_Unloaded(object sender, RoutedEventArgs e) {
            Window w = instanceObject as Window;
            if (w != null) {
                // Detaching the content stops the closed window from holding the content's visual
                // tree.
                w.Content = null;
            }
            instanceObject = null;

            // DestroyInstance sets cookie to -1 before it closes the window. This check then stops
            // the Unloaded it triggers from destroying the same entry twice.
            if (this.zisUIServiceDistributor != null && this.cookie >= 0) {
                // Cookies handed outside the distributor are the access-list index plus one, and
                // DestroyInstance subtracts the one again.
                this.zisUIServiceDistributor.DestroyInstance(this.cookie + 1);
            }
        }

    }

    /// <summary>
    /// Internally used class, describing associated instance of a service
    /// </summary>
    public class ZisUIServiceInstance
    {
        /// <summary>
        /// Id of the service instance
        /// </summary>
        public int instance;
        /// <summary>
        /// Holds one workspace's named service proxies, its provider slots and its windows. Entry 0
        /// in the distributor is the default instance.
        /// </summary>
        public object AIMImage;
        /// <summary>
        /// Reference back to the service distributor
        /// </summary>
        protected ZisUIServiceDistributor distributor;
        /// <summary>
        /// List of all service proxies by name
        /// </summary>
        public Dictionary<string, ZisUiServiceProviderProxy> proxiesByName = new Dictionary<string, ZisUiServiceProviderProxy>();
        /// <summary>
        /// Ordered list of all service proxies
        /// </summary>
        public List<ZisUiServiceProviderProxy> providerList = new List<ZisUiServiceProviderProxy>();
        /// <summary>
        /// Free list of service proxies, subset of providerList
        /// </summary>
        public Stack<int> serviceIndexListFree = new Stack<int>();
        /// <summary>
        /// List of all windows in the instance
        /// </summary>
        public List<ZisUIWindowInstance> windowList = new List<ZisUIWindowInstance>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ZisUIServiceInstance"/> class.
        /// </summary>
        /// <param name="distributor">The distributor.</param>
        public ZisUIServiceInstance(ZisUIServiceDistributor distributor)
        {
            this.distributor = distributor;
        }

        /// <summary>
        /// Returns a provider proxy with the given name from this service instance .
        /// </summary>
        /// <value>Name of the service.</value>
        public ZisUiServiceProviderProxy this[string serviceName]
        {
            get
            {
                ZisUiServiceProviderProxy provider = null;
                // Asking for a name that has no provider yet creates an empty proxy. Subscribers
                // can then attach before any provider exists, and RegisterProvider later fills
                // this same proxy.
                if (proxiesByName.ContainsKey(serviceName))
                {
                    provider = proxiesByName[serviceName];
                }
                else
                {
                    provider = new ZisUiServiceProviderProxy();
                    if (provider != null)
                    {
                        provider.serviceName = serviceName;
                        provider.instanceObject = this;
                        // -1 marks the proxy as not yet backed by a registered provider.
                        provider.providerCookie = -1;
                        provider.provider = null;
                        proxiesByName.Add(serviceName, provider);
                    }
                }
                return provider;
            }
        }

        /// <summary>
        /// Returns for given provider cookie the proxy object.
        /// </summary>
        /// <param name="cookie">The provider cookie.</param>
        /// <returns>The proxy object.</returns>
        public ZisUiServiceProviderProxy ProxyFormCookie(int cookie)
        {
            if (distributor == null)
            {
                return null;
            }
            // The cookie is passed on unchanged, so here it is the plain access-list index, not
            // index plus one.
            return distributor.ProxyFormCookie(cookie);
        }

        /// <summary>
        /// Returns a provider proxy with the given name from the default service instance .
        /// </summary>
        /// <value>Name of the service.</value>
        public ZisUiServiceProviderProxy DefaultProxy(string serviceName)
        {
            // Looks only in the default instance and never creates a proxy there. It returns null
            // if the name is unknown.
            ZisUIServiceInstance instance = null;
            ZisUiServiceProviderProxy provider = null;

            if (distributor == null)
            {
                return null;
            }
            instance = distributor.GetServiceInstance(0).ObjectInstance as ZisUIServiceInstance;
            if (instance == null)
            {
                return null;
            }
            if (instance.proxiesByName.ContainsKey(serviceName))
            {
                provider = instance.proxiesByName[serviceName];
            }
            return provider;
        }

    }

} // namespace Zenlelio.Micro.UI.Service
