/*
 * Wraps one named service of a provider behind WPF-bindable properties and commands, and caches
 * every value it reads. Each getter first resolves the provider and cookie: either its own, or
 * those of the default proxy that instanceObject holds for its name. It then returns a cached
 * value when that value's valid flag is set, and otherwise asks the provider, falling back through
 * int, double and string forms when the provider reports ZbmsCanConvert. Writes and service
 * executions clear the scalar caches first, so the next read goes back to the provider. Provider
 * callbacks through IZisUIServiceSubscriber raise PropertyChanged, and list entries appear as
 * DataItem objects that cache their own values.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows;
using System.Globalization;
using System.ComponentModel;
using Zenlelio.Micro.Interface;
using Zenlelio.Micro.Properties;


namespace Zenlelio.Micro.UI.Service
{
    using Resources = Zenlelio.Micro.Properties.Resources;

    /// <summary>
    /// Every public property and command goes through one of the Get/Set methods below, and they
    /// share one shape. They resolve the provider, return a default with ZbmsWrongProviderData when
    /// there is none, and otherwise read or fill the cache. A failed provider read is cached too,
    /// with its default value and the failing status, so repeated reads do not call the provider
    /// again until the cache is cleared. The class acts as its own ICommand by forwarding to
    /// ExecuteCommand.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506")]
    public class ZisUiServiceProviderProxy : IZisUIServiceSubscriber, INotifyPropertyChanged, ICommand
    {
        /// <summary>
        /// Owning instance. It supplies the default proxy for a service name and finds proxies by
        /// name or cookie, and its instance field is passed to every provider call. Each method
        /// that reaches a provider dereferences it, so it must be set before such a call.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1707")]
        public ZisUIServiceInstance instanceObject = null;
        /// <summary>
        /// Provider this proxy talks to directly. When it is null and providerCookie is still -1,
        /// the proxy borrows the provider of the default proxy for serviceName.
        /// </summary>
        public IZisUIServiceProvider provider = null;
        [SuppressMessage("Microsoft.Naming", "CA1707")]
        public int providerCookie = -1;
        public int serviceIndex = -1;
        /// <summary>
        /// Used to find the default proxy, to tell whether a DataItem belongs to this proxy, and as
        /// the prefix of sub-service paths in the indexer. For a parameter service it has the form
        /// "proxyId parameter".
        /// </summary>
        public string serviceName = null;
        private object thisLock = new object();

        /// <summary>
        /// Works out which provider and cookie to use without changing this proxy's fields. The
        /// fallback to instanceObject.DefaultProxy applies only when provider is null and the
        /// cookie is still -1. A proxy that has a cookie but no provider resolves to a null
        /// provider, as does one whose default proxy is missing, and every caller treats a null
        /// provider as ZbmsWrongProviderData.
        /// </summary>
        private void GetServiceProvider(out IZisUIServiceProvider provider, out int providerCookie)
        {
            ZisUiServiceProviderProxy proxy = null;

            provider = this.provider;
            providerCookie = this.providerCookie;
            if (provider == null && providerCookie == -1 && instanceObject != null)
            {
                proxy = instanceObject.DefaultProxy(serviceName);
                if (proxy != null)
                {
                    provider = proxy.provider;
                    providerCookie = proxy.providerCookie;
                }
            }
        }

        /// <summary>
        /// Splits a name at single spaces and looks up the proxy named by the first part. For
        /// "volume up" the proxy is instanceObject["volume"] and the parameter is "up". Parts after
        /// the second are ignored, and a name without a space yields null for both outputs. Two
        /// spaces in a row give an empty parameter, because Split keeps empty entries.
        /// </summary>
        private void GetParameterServiceProxy(string serviceParameterName, out string serviceParameter, out ZisUiServiceProviderProxy proxy)
        {
            serviceParameter = null;
            proxy = null;

            string[] strings = serviceParameterName.Split(' ');
            if (strings.Length <= 1) return;

            string proxyId = strings[0];
            serviceParameter = strings[1];
            proxy = instanceObject[proxyId];
        }

        /// <summary>
        /// Field initializers have already created the empty dataItems list. The
        /// InvalidateListCache call runs GetDataItems, finds no provider yet and just clears that
        /// list. Both commands keep a back-reference to this proxy.
        /// </summary>
        public ZisUiServiceProviderProxy()
        {
            InternalInvalidateCache();
            InvalidateListCache();

            executeCommand = new ExecuteCmd(this);
            executeListCommand = new ExecuteListCmd(this);
        }

        /// <summary>
        /// Clears every scalar cache and the list-count flag but does not refetch; the next getter
        /// call reads from the provider.
        /// </summary>
        public void InvalidateCache()
        {
            InternalInvalidateCache();
        }

        /// <summary>
        /// Shared by the public InvalidateCache and by every setter and execute method. Per-item
        /// caches on DataItem objects are not touched here. They are dropped only when GetDataItems
        /// builds a new list of fresh items.
        /// </summary>
        protected void InternalInvalidateCache()
        {
            this.visibleValid = false;
            this.enabledValid = false;
            this.selectedValid = false;
            this.minimumValid = false;
            this.maximumValid = false;
            this.doubleValueValid = false;
            this.intValueValid = false;
            this.stringValueValid = false;
            this.colorValueValid = false;
            this.listCountValid = false;
        }

        /// <summary>
        /// Unlike InvalidateCache, this refetches at once. GetDataItems sees the cleared flag and
        /// asks the provider for the count. On success it replaces dataItems with new DataItem
        /// objects, so per-item caches start empty.
        /// </summary>
        public void InvalidateListCache()
        {
            this.listCountValid = false;

            ServiceStatus status;
            GetDataItems(out status);
        }

        /// <summary>
        /// Returns false with ZbmsWrongProviderData when no provider resolves, and leaves the cache
        /// invalid so a later call retries. A provider answer is cached whatever its status. ZbmsOk
        /// keeps the provider's value, ZbmsCanConvert forces true, and any other status forces
        /// false.
        /// </summary>
        public bool IsVisible(out ServiceStatus status)
        {
            IZisUIServiceProvider provider = null;
            int providerCookie = -1;

            GetServiceProvider(out provider, out providerCookie);
            if (provider == null)
            {
                this.visible = false;
                this.visibleValid = false;
                status = ServiceStatus.ZbmsWrongProviderData;

                return (this.visible);
            }
            // Status for the cached case only; when the cache is empty, the provider call below
            // overwrites it. No status is stored for the three bool values, so a cached answer
            // always reports ZbmsOk | ZbmsCachedData, even when the stored value came from a
            // failed read.
            status = (this.visibleValid ? ServiceStatus.ZbmsOk | ServiceStatus.ZbmsCachedData : ServiceStatus.ZbmsWrongProviderData);

            if (!this.visibleValid)
            {
                this.visible = provider.IsVisible(providerCookie, (instanceObject.instance), out status);
                if ((status & ServiceStatus.ZbmsOk) != 0)
                {
                    this.visibleValid = true;
                }
                else if ((status & ServiceStatus.ZbmsCanConvert) != 0)
                {
                    // A provider that can only supply visibility in another form is taken to mean
                    // visible.
                    this.visible = true;
                    this.visibleValid = true;
                }
                else
                {
                    this.visible = false;
                    this.visibleValid = true;
                }
            }
            return (this.visible);
        }

        /// <summary>
        /// Same caching scheme as IsVisible, except that any status without ZbmsOk, ZbmsCanConvert
        /// included, caches false.
        /// </summary>
        public bool Enabled(out ServiceStatus status)
        {
            IZisUIServiceProvider provider = null;
            int providerCookie = -1;

            GetServiceProvider(out provider, out providerCookie);
            if (provider == null)
            {
                this.enabled = false;
                this.enabledValid = false;
                status = ServiceStatus.ZbmsWrongProviderData;

                return (this.enabled);
            }
            status = (this.enabledValid ? ServiceStatus.ZbmsOk | ServiceStatus.ZbmsCachedData : ServiceStatus.ZbmsWrongProviderData);

            if (!this.enabledValid)
            {
                this.enabled = provider.IsEnabled(providerCookie, instanceObject.instance, out status);
                if ((status & ServiceStatus.ZbmsOk) != 0)
                {
                    this.enabledValid = true;
                }
                else
                {
                    this.enabled = false;
                    this.enabledValid = true;

                }
            }
            return (this.enabled);
        }


        /// <summary>
        /// Reads the checked state with the same scheme as Enabled. Selected and IsSelected depend
        /// on it, and the Selected setter clears the cache before calling it so the comparison uses
        /// a fresh value.
        /// </summary>
        public bool ValueSelected(out ServiceStatus status)
        {
            IZisUIServiceProvider provider = null;
            int providerCookie = -1;

            GetServiceProvider(out provider, out providerCookie);
            if (provider == null)
            {
                this.selected = false;
                this.selectedValid = false;
                status = ServiceStatus.ZbmsWrongProviderData;

                return (this.selected);
            }
            status = (this.selectedValid ? ServiceStatus.ZbmsOk | ServiceStatus.ZbmsCachedData : ServiceStatus.ZbmsWrongProviderData);

            if (!this.selectedValid)
            {
                this.selected = provider.IsSelected(providerCookie, instanceObject.instance, out status);
                if ((status & ServiceStatus.ZbmsOk) != 0)
                {
                    this.selectedValid = true;
                }
                else
                {
                    this.selected = false;
                    this.selectedValid = true;

                }
            }
            return (this.selected);
        }

        /// <summary>
        /// Unlike the bool getters, the numeric getters keep the status of the read that filled the
        /// cache, so a cached result reports that status plus ZbmsCachedData. A failed read caches
        /// 0.0 with the failing status. The bounds have no conversion fallback.
        /// </summary>
        public double GetMinimum(out ServiceStatus status)
        {
            IZisUIServiceProvider provider = null;
            int providerCookie = -1;

            GetServiceProvider(out provider, out providerCookie);
            if (provider == null)
            {
                this.minimum = 0.0;
                this.minimumStatus = ServiceStatus.ZbmsWrongProviderData;
                this.minimumValid = false;
                status = this.minimumStatus;

                return (this.minimum);
            }
            status = (this.minimumValid ? minimumStatus | ServiceStatus.ZbmsCachedData : ServiceStatus.ZbmsWrongProviderData);

            if (!this.minimumValid)
            {
                // Overwritten by the out parameter of the provider call on the next line.
                status = ServiceStatus.ZbmsWrongProviderData;
                this.minimum = provider.GetMinimum(providerCookie, instanceObject.instance, out status);
                if ((status & ServiceStatus.ZbmsOk) != 0)
                {
                    this.minimumStatus = status;
                    this.minimumValid = true;
                }
                else
                {
                    this.minimum = 0.0;
                    this.minimumStatus = status;
                    this.minimumValid = true;
                }
            }

            return (this.minimum);
        }


        /// <summary>
        /// Mirror of GetMinimum for the upper bound: the provider's status is kept for cached reads
        /// and 0.0 is cached on failure.
        /// </summary>
        public double GetMaximum(out ServiceStatus status)
        {
            IZisUIServiceProvider provider = null;
            int providerCookie = -1;

            GetServiceProvider(out provider, out providerCookie);
            if (provider == null)
            {
                this.maximum = 0.0;
                this.maximumStatus = ServiceStatus.ZbmsWrongProviderData;
                this.maximumValid = false;
                status = this.maximumStatus;

                return (this.maximum);
            }
            status = (this.maximumValid ? maximumStatus | ServiceStatus.ZbmsCachedData : ServiceStatus.ZbmsWrongProviderData);

            if (!this.maximumValid)
            {
                this.maximum = provider.GetMaximum(providerCookie, instanceObject.instance, out status);
                if ((status & ServiceStatus.ZbmsOk) != 0)
                {
                    this.maximumStatus = status;
                    this.maximumValid = true;
                }
                else
                {
                    this.maximum = 0.0;
                    this.maximumStatus = status;
                    this.maximumValid = true;
                }
            }
            return (this.maximum);
        }


        /// <summary>
        /// Tries the native double first. While the latest status carries ZbmsCanConvert, it falls
        /// back to the int form and then to parsing the string form with en-US rules, adding
        /// ZbmsConverted on success. Each fallback replaces status, so the check at the end sees
        /// only the last attempt. Example: the double read fails with ZbmsCanConvert and the int
        /// read returns 7 with ZbmsOk. The result is 7.0 with ZbmsOk | ZbmsConverted, and the
        /// string step runs only if that status also carries ZbmsCanConvert.
        /// </summary>
        public double GetDoubleValue(out ServiceStatus status)
        {
            IZisUIServiceProvider provider = null;
            int providerCookie = -1;

            GetServiceProvider(out provider, out providerCookie);
            if (provider == null)
            {
                this.doubleValue = 0.0;
                this.doubleValueStatus = ServiceStatus.ZbmsWrongProviderData;
                this.doubleValueValid = false;
                status = this.doubleValueStatus;

                return (this.doubleValue);
            }
            status = (this.doubleValueValid ? doubleValueStatus | ServiceStatus.ZbmsCachedData : ServiceStatus.ZbmsWrongProviderData);

            if (!this.doubleValueValid)
            {
                this.doubleValue = provider.GetDoubleValue(providerCookie, instanceObject.instance, out status);
                if ((status & ServiceStatus.ZbmsOk) != 0)
                {
                    this.doubleValueStatus = status;
                    this.doubleValueValid = true;
                }

                if ((status & ServiceStatus.ZbmsCanConvert) != 0)
                {
                    int intValue = provider.GetIntValue(providerCookie, instanceObject.instance, out status);
                    if ((status & ServiceStatus.ZbmsOk) != 0)
                    {
                        this.doubleValue = intValue;
                        status |= ServiceStatus.ZbmsConverted;
                        this.doubleValueStatus = status;
                        this.doubleValueValid = true;
                    }

                    if ((status & ServiceStatus.ZbmsCanConvert) != 0)
                    {
                        string strValue = provider.GetStringValue(providerCookie, instanceObject.instance, out status);
                        if ((status & ServiceStatus.ZbmsOk) != 0)
                        {
                            // NumberStyles.Float accepts a sign, a decimal point and an exponent.
                            // The en-US culture fixes "." as the decimal separator whatever the
                            // user's locale, so "1.5e2" gives 150.0.
                            if (Double.TryParse(strValue, System.Globalization.NumberStyles.Float, new System.Globalization.CultureInfo("en-US"), out this.doubleValue))
                            {
                                status |= ServiceStatus.ZbmsConverted;
                                this.doubleValueStatus = status;
                                this.doubleValueValid = true;
                            }
                            else
                            {
                                // An unparsable string drops ZbmsOk, so the final block caches 0.0
                                // and the caller sees ZbmsCanConvert.
                                status = ServiceStatus.ZbmsCanConvert;
                            }
                        }
                    }
                }

                // Any path that ends without ZbmsOk caches 0.0 with that status, so the failure is
                // not retried until the cache is invalidated.
                if ((status & ServiceStatus.ZbmsOk) == 0)
                {
                    this.doubleValue = 0.0;
                    this.doubleValueStatus = status;
                    this.doubleValueValid = true;
                }
            }

            return (this.doubleValue);
        }

        /// <summary>
        /// Same fallback chain as GetDoubleValue, with double tried before string. Convert.ToInt32
        /// rounds to the nearest integer and sends halves to the even neighbour, so 2.5 gives 2 and
        /// 3.5 gives 4. A double outside the int range throws OverflowException, which becomes
        /// ZbmsCanConvert so that the string form is tried next.
        /// </summary>
        public int GetIntValue(out ServiceStatus status)
        {
            IZisUIServiceProvider provider = null;
            int providerCookie = -1;

            GetServiceProvider(out provider, out providerCookie);
            if (provider == null)
            {
                this.intValue = 0;
                this.intValueStatus = ServiceStatus.ZbmsWrongProviderData;
                this.intValueValid = false;
                status = this.intValueStatus;

                return (this.intValue);
            }
            status = (this.intValueValid ? intValueStatus | ServiceStatus.ZbmsCachedData : ServiceStatus.ZbmsWrongProviderData);

            if (!this.intValueValid)
            {
                this.intValue = provider.GetIntValue(providerCookie, instanceObject.instance, out status);
                if ((status & ServiceStatus.ZbmsOk) != 0)
                {
                    this.intValueStatus = status;
                    this.intValueValid = true;
                }

                if ((status & ServiceStatus.ZbmsCanConvert) != 0)
                {
                    double doubleValue = provider.GetDoubleValue(providerCookie, instanceObject.instance, out status);
                    if ((status & ServiceStatus.ZbmsOk) != 0)
                    {
                        try
                        {
                            this.intValue = Convert.ToInt32(doubleValue);
                        }
                        catch (OverflowException)
                        {
                            status = ServiceStatus.ZbmsCanConvert;
                        }

                        // ZbmsOk survives here only if the rounding did not overflow.
                        if ((status & ServiceStatus.ZbmsOk) != 0)
                        {
                            status |= ServiceStatus.ZbmsConverted;
                            this.intValueStatus = status;
                            this.intValueValid = true;
                        }
                    }

                    if ((status & ServiceStatus.ZbmsCanConvert) != 0)
                    {
                        string strValue = provider.GetStringValue(providerCookie, instanceObject.instance, out status);
                        if ((status & ServiceStatus.ZbmsOk) != 0)
                        {
                            // With NumberStyles.Float, an integer parse accepts "12.0" or "1e3"
                            // but rejects a nonzero fraction such as "12.5", which then counts as
                            // unconvertible.
                            if (Int32.TryParse(strValue, System.Globalization.NumberStyles.Float, new System.Globalization.CultureInfo("en-US"), out this.intValue))
                            {
                                status |= ServiceStatus.ZbmsConverted;
                                this.intValueStatus = status;
                                this.intValueValid = true;
                            }
                            else
                            {
                                status = ServiceStatus.ZbmsCanConvert;
                            }
                        }
                    }
                }

                if ((status & ServiceStatus.ZbmsOk) == 0)
                {
                    this.intValue = 0;
                    this.intValueStatus = status;
                    this.intValueValid = true;
                }
            }

            return (this.intValue);
        }

        /// <summary>
        /// Falls back first to the int form, formatted with ToString() in the current culture. It
        /// then tries the double form, formatted with three decimals in en-US, so 2.5 becomes
        /// "2.500". A failure caches the empty string.
        /// </summary>
        public string GetStringValue(out ServiceStatus status)
        {
            IZisUIServiceProvider provider = null;
            int providerCookie = -1;

            GetServiceProvider(out provider, out providerCookie);
            if (provider == null)
            {
                this.stringValue = string.Empty;
                this.stringValueStatus = ServiceStatus.ZbmsWrongProviderData;
                this.stringValueValid = false;
                status = this.stringValueStatus;

                return (this.stringValue);
            }
            status = (this.stringValueValid ? stringValueStatus | ServiceStatus.ZbmsCachedData : ServiceStatus.ZbmsWrongProviderData);

            if (!this.stringValueValid)
            {
                this.stringValue = provider.GetStringValue(providerCookie, instanceObject.instance, out status);
                if ((status & ServiceStatus.ZbmsOk) != 0)
                {
                    this.stringValueStatus = status;
                    this.stringValueValid = true;
                }

                if ((status & ServiceStatus.ZbmsCanConvert) != 0)
                {
                    int intValue = provider.GetIntValue(providerCookie, instanceObject.instance, out status);
                    if ((status & ServiceStatus.ZbmsOk) != 0)
                    {
                        this.stringValue = intValue.ToString();
                        status |= ServiceStatus.ZbmsConverted;
                        this.stringValueStatus = status;
                        this.stringValueValid = true;
                    }

                    if ((status & ServiceStatus.ZbmsCanConvert) != 0)
                    {
                        double doubleValue = provider.GetDoubleValue(providerCookie, instanceObject.instance, out status);
                        if ((status & ServiceStatus.ZbmsOk) != 0)
                        {
                            this.stringValue = doubleValue.ToString("F3",new System.Globalization.CultureInfo("en-US"));
                            status |= ServiceStatus.ZbmsConverted;
                            this.stringValueStatus = status;
                            this.stringValueValid = true;
                        }
                    }
                }

                if ((status & ServiceStatus.ZbmsOk) == 0)
                {
                    this.stringValue = string.Empty;
                    this.stringValueStatus = status;
                    this.stringValueValid = true;
                }
            }

            return (this.stringValue);
        }

        /// <summary>
        /// Colours have no conversion fallback; any status without ZbmsOk caches black with that
        /// status.
        /// </summary>
        public System.Windows.Media.Color GetColorValue(out ServiceStatus status)
        {
            IZisUIServiceProvider provider = null;
            int providerCookie = -1;

            GetServiceProvider(out provider, out providerCookie);
            if (provider == null)
            {
                this.colorValue = System.Windows.Media.Colors.Black;
                this.colorValueStatus = ServiceStatus.ZbmsWrongProviderData;
                this.colorValueValid = false;
                status = this.colorValueStatus;

                return (this.colorValue);
            }
            status = (this.colorValueValid ? colorValueStatus | ServiceStatus.ZbmsCachedData : ServiceStatus.ZbmsWrongProviderData);

            if (!this.colorValueValid)
            {
                this.colorValue = provider.GetColor(providerCookie, instanceObject.instance, out status);
                if ((status & ServiceStatus.ZbmsOk) != 0)
                {
                    this.colorValueStatus = status;
                    this.colorValueValid = true;
                }
                else
                {
                    this.colorValue = System.Windows.Media.Colors.Black;
                    this.colorValueStatus = status;
                    this.colorValueValid = true;
                }
            }
            return (this.colorValue);
        }

        /// <summary>
        /// Not cached: every call asks the provider. An object returned without ZbmsOk is
        /// discarded, so on failure callers see only null.
        /// </summary>
        public object GetInterface (out ServiceStatus status)
        {
            object retVal = null;
            IZisUIServiceProvider provider = null;
            int providerCookie = -1;

            GetServiceProvider(out provider, out providerCookie);
            if (provider == null)
            {
                status = ServiceStatus.ZbmsWrongProviderData;
                return retVal;
            }

            retVal = provider.GetInterface(providerCookie, instanceObject.instance, out status);
            if ((status & ServiceStatus.ZbmsOk) == 0)
                retVal = null;

            return retVal;
        }

        /// <summary>
        /// Returns the shared dataItems list and rebuilds it only when listCountValid is false. The
        /// provider supplies just a count, and one DataItem per index from 0 to count-1 is created
        /// in a new list that replaces the old one only on ZbmsOk. On failure the previous list is
        /// kept and the failure status is cached. Without a provider the existing list is emptied
        /// in place, so anyone holding that instance also sees it empty.
        /// </summary>
        public DataItems GetDataItems(out ServiceStatus status)
        {
            IZisUIServiceProvider provider = null;
            int providerCookie = -1;

            GetServiceProvider(out provider, out providerCookie);
            DataItems tempList = new DataItems();

            if (provider == null)
            {
                dataItems.Clear();
                this.listCountStatus = ServiceStatus.ZbmsWrongProviderData;
                this.listCountValid = false;
                status = this.listCountStatus;

                return dataItems;
            }
            status = (this.listCountValid ? listCountStatus | ServiceStatus.ZbmsCachedData : ServiceStatus.ZbmsWrongProviderData);

            if (!this.listCountValid)
            {
                // Overwritten by the out parameter of the provider call below.
                status = ServiceStatus.ZbmsWrongProviderData;
                int count = provider.GetListCount(providerCookie, instanceObject.instance, out status);
                if ((status & ServiceStatus.ZbmsOk) != 0)
                {
                    this.listCountStatus = status;
                    this.listCountValid = true;
                    for (int i = 0; i < count; i++)
                    { 
                        tempList.Add(new DataItem( this,i));
                    }
                    dataItems = tempList;
                }
                else
                {
                    this.listCountStatus = status;
                    this.listCountValid = true;
                }
            }

            return dataItems;
        }

        /// <summary>
        /// Asks the provider which service a list entry leads to. The provider's answer is
        /// one-based, so 0 or less means none, and a return of 3 selects cookie 2. The proxy found
        /// by cookie is then replaced by the proxy registered under its serviceName. Either caught
        /// lookup exception ends in null with ZbmsWrongProviderData.
        /// </summary>
        public ZisUiServiceProviderProxy GetSubService(DataItem dataItem, out ServiceStatus status)
        {
            ZisUiServiceProviderProxy proxy = null;
            IZisUIServiceProvider provider = null;
            int providerCookie = -1;

            GetServiceProvider(out provider, out providerCookie);
            if (provider == null)
            {
                status = ServiceStatus.ZbmsWrongProviderData;
                return null;
            }
 
            int indexProvider = provider.GetListItem(providerCookie, instanceObject.instance, dataItem.Index, out status);

            indexProvider--;

            if (indexProvider < 0 || instanceObject==null)
            {
                status = ServiceStatus.ZbmsCanConvert;
                return null;
            }
            try
            {
                proxy = instanceObject.ProxyFormCookie(indexProvider);
                // Fetching again by name returns the proxy that instanceObject registers under
                // that name, which need not be the object found by cookie.
                if (proxy != null) proxy = instanceObject[proxy.serviceName];
            }
            catch (ApplicationException)
            {

            }
            catch (ArgumentOutOfRangeException)
            {

            }

            if (proxy != null)
            {
                status = ServiceStatus.ZbmsOk;
                return proxy;
            }
            status = ServiceStatus.ZbmsWrongProviderData;
            return null;
        }

        /// <summary>
        /// Same lookup as the DataItem overload, keyed by a sub-service name. Every failure reports
        /// ZbmsWrongProviderData and returns null: a missing provider or instanceObject, a
        /// non-positive provider answer, a caught lookup exception, or no proxy found.
        /// </summary>
        public ZisUiServiceProviderProxy GetSubService(string serviceSubName, out ServiceStatus status)
        {
            ZisUiServiceProviderProxy proxy = null;
            IZisUIServiceProvider provider = null;
            int providerCookie = -1;

            GetServiceProvider(out provider, out providerCookie);
            if (provider != null && instanceObject!=null)
            {
                
                int indexProvider = provider.GetSubService(providerCookie, instanceObject.instance, serviceSubName, out status);

                indexProvider--;

                if (indexProvider >= 0)
                {
                    try
                    {
                        proxy = instanceObject.ProxyFormCookie(indexProvider);
                        if (proxy != null) 
                             proxy=instanceObject[proxy.serviceName] ;
                    }
                    catch (ApplicationException)
                    {

                    }
                    catch (ArgumentOutOfRangeException)
                    {

                    }

                    if (proxy != null)
                    {
                        status = ServiceStatus.ZbmsOk;
                        return proxy;
                    }

                }

            }
            status = ServiceStatus.ZbmsWrongProviderData;
            return null;
        }


        /// <summary>
        /// The caches are cleared before the write whether or not it succeeds, so the next read
        /// returns to the provider. If the provider refuses a double but reports ZbmsCanConvert,
        /// the value is rounded to int; if that is also refused, it is sent as an en-US string with
        /// three decimals. For example, 3.14159 is tried as 3 and then as "3.142". ZbmsConverted
        /// marks a write that succeeded in another form.
        /// </summary>
        public void SetDoubleValue(double newval, out ServiceStatus status)
        {
            IZisUIServiceProvider provider = null;
            int providerCookie = -1;

            GetServiceProvider(out provider, out providerCookie);
            if (provider == null)
            {
                status = ServiceStatus.ZbmsWrongProviderData;

                return;
            }

            InternalInvalidateCache();
            provider.SetDoubleValue(providerCookie, instanceObject.instance, newval, out status);
            if ((status & ServiceStatus.ZbmsOk) == 0 && (status & ServiceStatus.ZbmsCanConvert) != 0)
            {
                try
                {
                    int doubleValue = Convert.ToInt32(newval);
                    provider.SetIntValue(providerCookie, instanceObject.instance, doubleValue, out status);
                    if ((status & ServiceStatus.ZbmsOk) != 0)
                    {
                        status |= ServiceStatus.ZbmsConverted;
                    }
                }
                catch (OverflowException)
                {

                }
                // An overflow in the rounding leaves the status of the double write, which still
                // carries ZbmsCanConvert, so the string form is attempted.
                if ((status & ServiceStatus.ZbmsOk) == 0 && (status & ServiceStatus.ZbmsCanConvert) != 0)
                {
                    string strValue = newval.ToString("F3", new System.Globalization.CultureInfo("en-US"));
                    provider.SetStringValue(providerCookie, instanceObject.instance, strValue, out status);
                    if ((status & ServiceStatus.ZbmsOk) != 0)
                    {
                        status |= ServiceStatus.ZbmsConverted;
                    }
                }
            }

        }

        /// <summary>
        /// Writes the int first, then the same number as a double, then the decimal text from
        /// ToString() in the current culture. Each later form is tried only while the last status
        /// lacks ZbmsOk and carries ZbmsCanConvert.
        /// </summary>
        public void SetIntValue(int newval, out ServiceStatus status)
        {
            IZisUIServiceProvider provider = null;
            int providerCookie = -1;

            GetServiceProvider(out provider, out providerCookie);
            if (provider == null)
            {
                status = ServiceStatus.ZbmsWrongProviderData;

                return;
            }

            InternalInvalidateCache();
            provider.SetIntValue(providerCookie, instanceObject.instance, newval, out status);
            if ((status & ServiceStatus.ZbmsOk) == 0 && (status & ServiceStatus.ZbmsCanConvert) != 0)
            {
                double doubleValue = newval;
                provider.SetDoubleValue(providerCookie, instanceObject.instance, doubleValue, out status);
                if ((status & ServiceStatus.ZbmsOk) != 0)
                {
                    status |= ServiceStatus.ZbmsConverted;
                }

                if ((status & ServiceStatus.ZbmsOk) == 0 && (status & ServiceStatus.ZbmsCanConvert) != 0)
                {
                    string strValue = newval.ToString();
                    provider.SetStringValue(providerCookie, instanceObject.instance, strValue, out status);
                    if ((status & ServiceStatus.ZbmsOk) != 0)
                    {
                        status |= ServiceStatus.ZbmsConverted;
                    }
                }
            }
        }

        /// <summary>
        /// When the provider refuses the string, the text is parsed as an int and then as a double,
        /// both with en-US Float rules. "2.5" fails the int parse, so the status from the string
        /// write is kept and the double 2.5 is sent. If neither parse succeeds, the caller receives
        /// the status of the string write.
        /// </summary>
        public void SetStringValue(string newval, out ServiceStatus status)
        {
            IZisUIServiceProvider provider = null;
            int providerCookie = -1;

            GetServiceProvider(out provider, out providerCookie);
            if (provider == null)
            {
                status = ServiceStatus.ZbmsWrongProviderData;

                return;
            }

            InternalInvalidateCache();
            provider.SetStringValue(providerCookie, instanceObject.instance, newval, out status);
            if ((status & ServiceStatus.ZbmsOk) == 0 && (status & ServiceStatus.ZbmsCanConvert) != 0)
            {
                int intValue;
                if (Int32.TryParse(newval, System.Globalization.NumberStyles.Float, new System.Globalization.CultureInfo("en-US"), out intValue))
                {
                    provider.SetIntValue(providerCookie, instanceObject.instance, intValue, out status);
                    if ((status & ServiceStatus.ZbmsOk) != 0)
                    {
                        status |= ServiceStatus.ZbmsConverted;
                    }
                }

                if ((status & ServiceStatus.ZbmsOk) == 0 && (status & ServiceStatus.ZbmsCanConvert) != 0)
                {
                    double doubleValue;
                    if (Double.TryParse(newval, System.Globalization.NumberStyles.Float, new System.Globalization.CultureInfo("en-US"), out doubleValue))
                    {
                        provider.SetDoubleValue(providerCookie, instanceObject.instance, doubleValue, out status);
                        if ((status & ServiceStatus.ZbmsOk) != 0)
                        {
                            status |= ServiceStatus.ZbmsConverted;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stores the new value on the item and sends it to the provider for the item's index; the
        /// item's valid flag and cached status are left as they were. A null item throws
        /// ArgumentNullException. Without a provider, the item's double cache is reset and marked
        /// invalid.
        /// </summary>
        public void SetListDoubleValue(DataItem dataItem, out ServiceStatus status, double value)
        {
            IZisUIServiceProvider provider = null;
            int providerCookie = -1;

            GetServiceProvider(out provider, out providerCookie);
            if (dataItem == null)
                throw new ArgumentNullException(Resources.errorInvalidArg);
            if (provider == null)
            {
                dataItem.doubleValue = 0.0;
                dataItem.doubleValueStatus = ServiceStatus.ZbmsWrongProviderData;
                dataItem.doubleValueValid = false;
                status = dataItem.doubleValueStatus;

                return;
            }

            dataItem.doubleValue = value;
            provider.SetListDoubleValue(providerCookie, instanceObject.instance, dataItem.Index, dataItem.doubleValue, out status);

            // The status returned comes from the provider call above.
        }

        /// <summary>
        /// Narrows the long to int before storing it on the item and sending it; otherwise it
        /// behaves like SetListDoubleValue, with the int cache reset when there is no provider.
        /// </summary>
        public void SetListLongValue(DataItem dataItem, out ServiceStatus status, long value)
        {
            IZisUIServiceProvider provider = null;
            int providerCookie = -1;

            GetServiceProvider(out provider, out providerCookie);
            if (dataItem == null)
                throw new ArgumentNullException(Resources.errorInvalidArg);
            if (provider == null)
            {
                dataItem.intValue = 0;
                dataItem.intValueStatus = ServiceStatus.ZbmsWrongProviderData;
                dataItem.intValueValid = false;
                status = dataItem.intValueStatus;

                return;
            }

            dataItem.intValue = (int) value;
            provider.SetListLongValue(providerCookie, instanceObject.instance, dataItem.Index, dataItem.intValue, out status);

            // As with doubles, the status reported is the provider's result.
        }

        /// <summary>
        /// Per-item form of GetDoubleValue. The cache lives on the DataItem, and the int and string
        /// fallbacks use the list getters for the item's index. GetDataItems creates new items on
        /// every rebuild, so a refreshed list starts with empty caches.
        /// </summary>
        public double GetListDoubleValue(DataItem dataItem, out ServiceStatus status)
        {
            IZisUIServiceProvider provider = null;
            int intValue;
            String strValue;
            int providerCookie = -1;

            GetServiceProvider(out provider, out providerCookie);
            if (dataItem == null)
                throw new ArgumentNullException(Resources.errorInvalidArg);
            if (provider == null)
            {
                dataItem.doubleValue = 0.0;
                dataItem.doubleValueStatus = ServiceStatus.ZbmsWrongProviderData;
                dataItem.doubleValueValid = false;
                status = dataItem.doubleValueStatus;

                return (dataItem.doubleValue);
            }

            status = (dataItem.doubleValueValid ? dataItem.doubleValueStatus | ServiceStatus.ZbmsCachedData : ServiceStatus.ZbmsWrongProviderData);

            if (!dataItem.doubleValueValid)
            {
                dataItem.doubleValue = provider.GetListDoubleValue(providerCookie, instanceObject.instance, dataItem.Index, out status);
                if ((status & ServiceStatus.ZbmsOk) != 0)
                {
                    dataItem.doubleValueStatus = status;
                    dataItem.doubleValueValid = true;
                }

                if ((status & ServiceStatus.ZbmsCanConvert) != 0)
                {
                    intValue = provider.GetListIntValue(providerCookie, instanceObject.instance, dataItem.Index, out status);
                    if ((status & ServiceStatus.ZbmsOk) != 0)
                    {
                        dataItem.doubleValue = intValue;
                        status |= ServiceStatus.ZbmsConverted;
                        dataItem.doubleValueStatus = status;
                        dataItem.doubleValueValid = true;
                    }

                    if ((status & ServiceStatus.ZbmsCanConvert) != 0)
                    {
                        strValue = provider.GetListStringValue(providerCookie, instanceObject.instance, dataItem.Index, out status);
                        if ((status & ServiceStatus.ZbmsOk) != 0)
                        {
                            if (Double.TryParse(strValue, System.Globalization.NumberStyles.Float, new System.Globalization.CultureInfo("en-US"), out dataItem.doubleValue))
                            {
                                status |= ServiceStatus.ZbmsConverted;
                                dataItem.doubleValueStatus = status;
                                dataItem.doubleValueValid = true;
                            }
                            else
                            {
                                status = ServiceStatus.ZbmsCanConvert;
                            }
                        }
                    }
                }

                if ((status & ServiceStatus.ZbmsOk) == 0)
                {
                    dataItem.doubleValue = 0.0;
                    dataItem.doubleValueStatus = status;
                    dataItem.doubleValueValid = true;
                }
            }

            return (dataItem.doubleValue);
        }

        /// <summary>
        /// Per-item form of GetIntValue, cached on the DataItem, with the same rounding, overflow
        /// and parsing rules.
        /// </summary>
        public int GetListIntValue(DataItem dataItem, out ServiceStatus status)
        {
            IZisUIServiceProvider provider = null;  
            double doubleValue;
            String strValue;
            int providerCookie = -1;

            GetServiceProvider(out provider, out providerCookie);
            if (dataItem == null)
                throw new ArgumentNullException(Resources.errorInvalidArg);
            if (provider == null)
            {
                dataItem.intValue = 0;
                dataItem.intValueStatus = ServiceStatus.ZbmsWrongProviderData;
                dataItem.intValueValid = false;
                status = dataItem.intValueStatus;

                return (dataItem.intValue);
            }
            status = (dataItem.intValueValid ? dataItem.intValueStatus | ServiceStatus.ZbmsCachedData : ServiceStatus.ZbmsWrongProviderData);

            if (!dataItem.intValueValid)
            {
                dataItem.intValue = provider.GetListIntValue(providerCookie, instanceObject.instance, dataItem.Index, out status);
                if ((status & ServiceStatus.ZbmsOk) != 0)
                {
                    dataItem.intValueStatus = status;
                    dataItem.intValueValid = true;
                }

                if ((status & ServiceStatus.ZbmsCanConvert) != 0)
                {
                    doubleValue = provider.GetListDoubleValue(providerCookie, instanceObject.instance, dataItem.Index, out status);
                    if ((status & ServiceStatus.ZbmsOk) != 0)
                    {
                        try
                        {
                            dataItem.intValue = Convert.ToInt32(doubleValue);
                        }
                        catch (OverflowException)
                        {
                            status = ServiceStatus.ZbmsCanConvert;
                        }
                        if ((status & ServiceStatus.ZbmsOk) != 0)
                        {
                            status |= ServiceStatus.ZbmsConverted;
                            dataItem.intValueStatus = status;
                            dataItem.intValueValid = true;
                        }
                    }

                    if ((status & ServiceStatus.ZbmsCanConvert) != 0)
                    {
                        strValue = provider.GetListStringValue(providerCookie, instanceObject.instance, dataItem.Index, out status);
                        if ((status & ServiceStatus.ZbmsOk) != 0)
                        {
                            if (Int32.TryParse(strValue, System.Globalization.NumberStyles.Float, new System.Globalization.CultureInfo("en-US"), out dataItem.intValue))
                            {
                                status |= ServiceStatus.ZbmsConverted;
                                dataItem.intValueStatus = status;
                                dataItem.intValueValid = true;
                            }
                            else
                            {
                                status = ServiceStatus.ZbmsCanConvert;
                            }
                        }
                    }
                }

                if ((status & ServiceStatus.ZbmsOk) == 0)
                {
                    dataItem.intValue = 0;
                    dataItem.intValueStatus = status;
                    dataItem.intValueValid = true;
                }
            }

            return (dataItem.intValue);
        }

        /// <summary>
        /// Per-item form of GetStringValue: the int fallback uses ToString() and the double
        /// fallback uses "F3" in en-US, and a failure caches the empty string on the item.
        /// </summary>
        public string GetListStringValue(DataItem dataItem, out ServiceStatus status)
        {
            IZisUIServiceProvider provider = null;
            double doubleValue;
            int intValue;
            int providerCookie = -1;

            GetServiceProvider(out provider, out providerCookie);
            if (dataItem == null)
                throw new ArgumentNullException(Resources.errorInvalidArg);
            if (provider == null)
            {
                dataItem.stringValue = string.Empty;
                dataItem.stringValueStatus = ServiceStatus.ZbmsWrongProviderData;
                dataItem.stringValueValid = false;
                status = dataItem.stringValueStatus;

                return (dataItem.stringValue);
            }
            status = (dataItem.stringValueValid ? dataItem.stringValueStatus | ServiceStatus.ZbmsCachedData : ServiceStatus.ZbmsWrongProviderData);

            if (!dataItem.stringValueValid)
            {
                dataItem.stringValue = provider.GetListStringValue(providerCookie, instanceObject.instance, dataItem.Index, out status);
                if ((status & ServiceStatus.ZbmsOk) != 0)
                {
                    dataItem.stringValueStatus = status;
                    dataItem.stringValueValid = true;
                }

                if ((status & ServiceStatus.ZbmsCanConvert) != 0)
                {
                    intValue = provider.GetListIntValue(providerCookie, instanceObject.instance, dataItem.Index, out status);
                    if ((status & ServiceStatus.ZbmsOk) != 0)
                    {
                        dataItem.stringValue = intValue.ToString();
                        status |= ServiceStatus.ZbmsConverted;
                        dataItem.stringValueStatus = status;
                        dataItem.stringValueValid = true;
                    }

                    if ((status & ServiceStatus.ZbmsCanConvert) != 0)
                    {
                        doubleValue = provider.GetListDoubleValue(providerCookie, instanceObject.instance, dataItem.Index, out status);
                        if ((status & ServiceStatus.ZbmsOk) != 0)
                        {
                            dataItem.stringValue = doubleValue.ToString("F3", new System.Globalization.CultureInfo("en-US"));
                            status |= ServiceStatus.ZbmsConverted;
                            dataItem.stringValueStatus = status;
                            dataItem.stringValueValid = true;
                        }
                    }
                }

                if ((status & ServiceStatus.ZbmsOk) == 0)
                {
                    dataItem.stringValue = string.Empty;
                    dataItem.stringValueStatus = status;
                    dataItem.stringValueValid = true;
                }
            }

            return (dataItem.stringValue);
        }

        /// <summary>
        /// Per-item colour with no conversion fallback; a failure caches black on the item.
        /// </summary>
        public System.Windows.Media.Color GetListColorValue(DataItem dataItem, out ServiceStatus status)
        {
            IZisUIServiceProvider provider = null;
            int providerCookie = -1;

            GetServiceProvider(out provider, out providerCookie);
            if (dataItem == null)
                throw new ArgumentNullException(Resources.errorInvalidArg);
            if (provider == null)
            {
                dataItem.colorValue = System.Windows.Media.Colors.Black;
                dataItem.colorValueStatus = ServiceStatus.ZbmsWrongProviderData;
                dataItem.colorValueValid = false;
                status = dataItem.colorValueStatus;

                return (dataItem.colorValue);
            }
            status = (dataItem.colorValueValid ? dataItem.colorValueStatus | ServiceStatus.ZbmsCachedData : ServiceStatus.ZbmsWrongProviderData);

            if (!dataItem.colorValueValid)
            {
                dataItem.colorValue = provider.GetListColor(providerCookie, instanceObject.instance, dataItem.Index, out status);
                if ((status & ServiceStatus.ZbmsOk) != 0)
                {
                    dataItem.colorValueStatus = status;
                    dataItem.colorValueValid = true;
                }
                else
                {
                    dataItem.colorValue = System.Windows.Media.Colors.Black;
                    dataItem.colorValueStatus = status;
                    dataItem.colorValueValid = true;
                }
            }

            return (dataItem.colorValue);
        }

        /// <summary>
        /// A null item throws before the provider is resolved. The proxy's scalar caches are
        /// cleared because the list properties read the proxy's int value as the selected index.
        /// </summary>
        public void SetListEntrySelected(DataItem dataItem, out ServiceStatus status)
        {
            status = ServiceStatus.ZbmsWrongProviderData;

            if (dataItem == null)
                throw new ArgumentNullException(Resources.errorInvalidArg);

            IZisUIServiceProvider provider = null;
            int providerCookie = -1;

            GetServiceProvider(out provider, out providerCookie);
            if (provider == null)
            {
                status = ServiceStatus.ZbmsWrongProviderData;

                return;
            }
            InternalInvalidateCache();
            provider.SetListEntrySelected(providerCookie, instanceObject.instance, dataItem.Index, out status);
        }

        /// <summary>
        /// Passes the parameter text to the provider's RequestForProvider after clearing the
        /// caches. ExecuteCmd.Execute calls it with the full "proxyId parameter" name.
        /// </summary>
        public void ExecuteParameterService(string serviceParameter, out ServiceStatus status)
        {
            IZisUIServiceProvider provider = null;
            int providerCookie = -1;

            GetServiceProvider(out provider, out providerCookie);
            if (provider == null)
            {
                status = ServiceStatus.ZbmsWrongProviderData;

                return;
            }
            InternalInvalidateCache();
            provider.RequestForProvider(providerCookie, instanceObject.instance, serviceParameter, out status);
        }

        /// <summary>
        /// Clears the caches and asks the provider to run the service; the Selected and IsSelected
        /// setters use this as their toggle.
        /// </summary>
        public void ExecuteService(out ServiceStatus status)
        {
            IZisUIServiceProvider provider = null;
            int providerCookie = -1;

            GetServiceProvider(out provider, out providerCookie);
            if (provider == null)
            {
                status = ServiceStatus.ZbmsWrongProviderData;

                return;
            }
            InternalInvalidateCache();
            provider.ExecuteService(providerCookie, instanceObject.instance, out status);
        }

        /// <summary>
        /// Runs the service for one list entry, chosen by its index, after clearing the proxy's
        /// scalar caches.
        /// </summary>
        public void ExecuteListService(DataItem dataItem, out ServiceStatus status)
        {
            IZisUIServiceProvider provider = null;
            int providerCookie = -1;

            GetServiceProvider(out provider, out providerCookie);
            if (provider == null)
            {
                status = ServiceStatus.ZbmsWrongProviderData;

                return;
            }
            InternalInvalidateCache();
            provider.ExecuteListService(providerCookie, instanceObject.instance, dataItem.Index, out status);
        }

        /// <summary>
        /// Backing list shared by every list property. Apart from the DataItems getter and
        /// ListCount, the list properties read it without refreshing, so they see whatever the last
        /// GetDataItems call left.
        /// </summary>
        DataItems dataItems = new DataItems();
        /// <summary>
        /// Reading refreshes the list if needed; the setter discards the status returned by
        /// SetDataItems.
        /// </summary>
        public DataItems DataItems
        {
            get
            {
                ServiceStatus serviceStatus;

                return GetDataItems(out serviceStatus);
            }
            set
            {
                ServiceStatus serviceStatus;

                SetDataItems(value, out serviceStatus);
 
            }
        }

        /// <summary>
        /// Writes back, by position, only the double values that differ from the provider's current
        /// ones. Clearing listCountValid first makes the this.DataItems reads fetch the list again,
        /// so the comparison uses fresh DataItem objects. A count mismatch writes nothing. The
        /// status is that of the last write, and if no value differs it stays
        /// ZbmsWrongProviderData.
        /// </summary>
        void SetDataItems(DataItems value, out ServiceStatus status)
        {
            IZisUIServiceProvider provider = null;
            int providerCookie = -1;

            status = ServiceStatus.ZbmsWrongProviderData;
            GetServiceProvider(out provider, out providerCookie);
            this.listCountValid = false;
            if (provider == null)
            {
                this.listCountStatus = ServiceStatus.ZbmsWrongProviderData;
                status = this.listCountStatus;
                return;
            }

            if (value.Count == this.DataItems.Count)
            {
                for (int i = 0; i < value.Count; i++)
                {
                    if (this.DataItems[i].DoubleValue != value[i].DoubleValue)
                    {
                        provider.SetListDoubleValue(providerCookie, instanceObject.instance, i, value[i].DoubleValue, out status);
                    }
                }
            }
            else
            {
                status = ServiceStatus.ZbmsWrongProviderData;
            }
        }

        /// <summary>
        /// True only while ListChanged raises its all-properties notification. The list setters
        /// return at once while it is set, so setter calls made by handlers of that notification do
        /// not write back to the provider.
        /// </summary>
        bool listChanging=false;
        /// <summary>
        /// The getter treats the proxy's int value as the selected index. It returns the matching
        /// entry of the current list, or null when the read fails or the index is outside the list.
        /// </summary>
        public DataItem ListValueSelected
        {
            get
            {
                ServiceStatus serviceStatus;
                int listIndex=GetIntValue (out serviceStatus);
                if ((serviceStatus & ServiceStatus.ZbmsOk)!=0 && dataItems.Count>listIndex && listIndex>=0)
                {
                    return dataItems[listIndex];
                }
                return null;
            }
            set
            {
                ServiceStatus serviceStatus;
                ZisUiServiceProviderProxy proxy=null;
                if(listChanging) return;
                if (value != null)
                {
                    // An item from another proxy is handed to the proxy registered under that
                    // item's serviceName, whose own setter then runs. A null value is ignored.
                    if (this.serviceName != value.ProviderProxy.serviceName)
                    {
                        proxy = instanceObject[value.ProviderProxy.serviceName ];
                        if (proxy != null)
                        {
                            proxy.ListValueSelected= value;
                        }
                    }
                    else
                    {
                        // actual item selected
                        if (value.Index < dataItems.Count && dataItems[value.Index]==value)
                        {
                            // Only an item that is the same object at its index in the current
                            // list is selected, so an item kept from an older list is ignored. The
                            // three notifications below are raised either way.
                            SetListEntrySelected(value, out serviceStatus);
                        }
                        FireChanged("ListIndexSelected");
                        FireChanged("ListValueSelected");
                        FireChanged("ListStringSelected");
                    }

                }
            }
        }
        /// <summary>
        /// The getter returns the string of the entry at the selected index, or an empty string.
        /// The setter selects the first entry whose string, read with GetListStringValue, equals
        /// the value. With no match, the text is written as the proxy's own string value instead.
        /// Notifications fire only when the final status has ZbmsOk.
        /// </summary>
        public string ListStringSelected
        {
            get
            {
                ServiceStatus serviceStatus;
                int listIndex = GetIntValue(out serviceStatus);
                if ((serviceStatus & ServiceStatus.ZbmsOk) != 0 && dataItems.Count > listIndex && listIndex >= 0)
                {
                    return dataItems[listIndex].StringValue;
                }
                return "";
            }
            set
            {
                if (listChanging) return;

                ServiceStatus serviceStatus;
                String curString;

                int i;

                for ( i=0; i<dataItems.Count;i++)
                {
                    curString=GetListStringValue(dataItems[i],out serviceStatus);
                    if ((serviceStatus & ServiceStatus.ZbmsOk) != 0 && curString == value) break;
                }
                if (i < dataItems.Count && dataItems[i] != null)
                {
                    SetListEntrySelected(dataItems[i], out serviceStatus);
                }
                else
                {
                    SetStringValue(value, out serviceStatus);
                }

                if ((serviceStatus & ServiceStatus.ZbmsOk) != 0)
                {
                    FireChanged("StringValue");
                    FireChanged("DoubleValue");
                    FireChanged("IntValue");
                    FireChanged("ListStringSelected");
                }

            }
        }
        /// <summary>
        /// Refreshes the list if needed. A cached failure also yields 0, because its status lacks
        /// ZbmsOk.
        /// </summary>
        public int ListCount
        {
            get
            {
                ServiceStatus serviceStatus;
                GetDataItems(out serviceStatus);
                if ((serviceStatus & ServiceStatus.ZbmsOk) != 0)
                {
                    return dataItems.Count;
                }
                return 0;
            }
        }
        /// <summary>
        /// The getter returns -1 on a failed read or an index outside the list. The setter accepts
        /// only indexes within the current list, writes the index as the int value, and raises its
        /// notifications whatever the write's status.
        /// </summary>
        public int ListIndexSelected
        {
            get
            {
                ServiceStatus serviceStatus;
                int listIndex = GetIntValue(out serviceStatus);
                if ((serviceStatus & ServiceStatus.ZbmsOk) != 0 && dataItems.Count > listIndex && listIndex >= 0)
                {
                    return listIndex;
                }
                return -1;
            }
            set
            {
                if (listChanging) return;
                if (value >= 0 && value < dataItems.Count)
                {
                    ServiceStatus serviceStatus;
                    SetIntValue(value, out serviceStatus);
                    FireChanged("ListIndexSelected");
                    FireChanged("ListValueSelected");
                    FireChanged("ListStringSelected");
                }
            }
        }   
        /// <summary>
        /// Write-only counterpart of ListValueSelected that runs the list service for the item
        /// instead of selecting it. It forwards to the item's own proxy and checks item identity in
        /// the same way.
        /// </summary>
        public DataItem ListValueCommand
        {
            set
            {
                ServiceStatus serviceStatus;
                ZisUiServiceProviderProxy proxy=null;
                if(listChanging) return;
                if (value != null)
                {
                    if (this.serviceName != value.ProviderProxy.serviceName)
                    {
                        proxy = instanceObject[value.ProviderProxy.serviceName ];
                        if (proxy != null)
                        {
                            proxy.ListValueCommand = value;
                        }
                    }
                    else
                    {
                        // actual item selected
                        if (value.Index < dataItems.Count && dataItems[value.Index]==value)
                        {
                            ExecuteListService(value, out serviceStatus);
                        }
                    }

                }                
            }
        }
        
        #region Color Gradient
        /// <summary>
        /// Builds a new left-to-right gradient on every get, from (0,0) to (1,0) in the brush's
        /// relative coordinates. Each list entry becomes one stop, using the entry's double value
        /// as the offset and its colour as the stop colour. Entries (0.0, red) and (1.0, blue) give
        /// red at the left edge and blue at the right. The loop stops at the first entry whose
        /// value or colour cannot be read and keeps the earlier stops. A failed list read returns
        /// null.
        /// </summary>
        public System.Windows.Media.LinearGradientBrush ColorBrush
        {            
            get
            {
                System.Windows.Media.LinearGradientBrush bb = null;
                ServiceStatus serviceStatus;
                DataItems listItems;

                listItems = this.GetDataItems(out serviceStatus);       
                if ((serviceStatus & ServiceStatus.ZbmsOk) != 0)
                {
                    bb = new System.Windows.Media.LinearGradientBrush();
                    bb.StartPoint = new Point(0, 0);
                    bb.EndPoint = new Point(1, 0);

                    
                    for (int i = 0; i < listItems.Count; i++)
                    {
                        double offsetVal=GetListDoubleValue (listItems[i], out serviceStatus);
                        if ((serviceStatus & ServiceStatus.ZbmsOk) == 0) break;
                        System.Windows.Media.Color color = GetListColorValue(listItems[i], out serviceStatus);
                        if ((serviceStatus & ServiceStatus.ZbmsOk) == 0) break;

                        bb.GradientStops.Add(new System.Windows.Media.GradientStop(color, offsetVal));
                    }
                }
                
                return bb;
            }            
        }
        #endregion
 
        #region UIElement Interface
        /// <summary>
        /// Maps invisible to Collapsed, so the bound element takes no layout space.
        /// </summary>
        public Visibility Visibility
        {
            get
            {
                ServiceStatus serviceStatus;

                if (IsVisible(out serviceStatus)) return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }
        public bool IsEnabled
        {
            get
            {
                ServiceStatus serviceStatus;

                return Enabled(out serviceStatus);
            }
        }
        #endregion
        #region CheckBox Interface
        /// <summary>
        /// The setter calls ExecuteService only when the fresh provider state differs from the
        /// requested one, so the service acts as a toggle. Setting true while already selected does
        /// nothing. Clearing the cache first keeps the comparison from using a stale value, and
        /// "Selected" is raised only when the execution reports ZbmsOk.
        /// </summary>
        public bool Selected
        {
            get
            {
                ServiceStatus serviceStatus;

                return ValueSelected(out serviceStatus);
            }
            set
            {
                ServiceStatus serviceStatus;

                if (!value)
                {
                    InternalInvalidateCache();
                    if (ValueSelected(out serviceStatus))
                    {
                        ExecuteService(out serviceStatus);
                        if ((serviceStatus & ServiceStatus.ZbmsOk) != 0)
                        {
                            FireChanged("Selected");
                        }
                    }
                }
                else
                {
                    InternalInvalidateCache();
                    if (!ValueSelected(out serviceStatus))
                    {
                        ExecuteService(out serviceStatus);
                        if ((serviceStatus & ServiceStatus.ZbmsOk) != 0)
                        {
                            FireChanged("Selected");
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Setting true runs the service on every call with no state check; setting false is
        /// ignored.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                ServiceStatus serviceStatus;

                return ValueSelected(out serviceStatus);
            }
            set
            {
                if (value)
                {
                    ServiceStatus serviceStatus;

                    ExecuteService(out serviceStatus);
                    if ((serviceStatus & ServiceStatus.ZbmsOk) != 0)
                    {
                        FireChanged("IsSelected");
                    }

                }
            }
        }
        #endregion
        #region Slider Interface
        /// <summary>
        /// The bounds come from GetMinimum and GetMaximum, so they stay cached until a write or
        /// execution clears the cache, and a failed read shows as 0.0.
        /// </summary>
        public double Maximum
        {
            get
            {
                ServiceStatus serviceStatus;

                return GetMaximum(out serviceStatus);
            }
        }
        public double Minimum
        {
            get
            {
                ServiceStatus serviceStatus;

                return GetMinimum(out serviceStatus);
            }
        }
        #endregion
        #region ValueProvider Interface
        /// <summary>
        /// A successful write notifies all three value properties, because each getter can derive
        /// its value from any of the forms the provider supplies.
        /// </summary>
        public double DoubleValue
        {
            get
            {
                ServiceStatus serviceStatus;

                return GetDoubleValue(out serviceStatus);
            }
            set
            {
                ServiceStatus serviceStatus;

                SetDoubleValue(value, out serviceStatus);
                if ((serviceStatus & ServiceStatus.ZbmsOk) != 0)
                {
                    FireChanged("StringValue");
                    FireChanged("DoubleValue");
                    FireChanged("IntValue");
                }
            }
        }

        public int IntValue
        {
            get
            {
                ServiceStatus serviceStatus;

                return GetIntValue(out serviceStatus);
            }
            set
            {
                ServiceStatus serviceStatus;

                SetIntValue(value, out serviceStatus);
                if ((serviceStatus & ServiceStatus.ZbmsOk) != 0)
                {
                    FireChanged("StringValue");
                    FireChanged("DoubleValue");
                    FireChanged("IntValue");
                }
            }
        }
        /// <summary>
        /// When the provider refuses text, the string may be stored as an int or a double, as
        /// SetStringValue describes, so the notifications cover all three forms.
        /// </summary>
        public string StringValue
        {
            get
            {
                ServiceStatus serviceStatus;

                return GetStringValue(out serviceStatus);
            }
            set
            {
                ServiceStatus serviceStatus;

                SetStringValue(value, out serviceStatus);
                if ((serviceStatus & ServiceStatus.ZbmsOk) != 0)
                {
                    FireChanged("StringValue");
                    FireChanged("DoubleValue");
                    FireChanged("IntValue");
                }
            }
        }
        #endregion
        #region MicroDrawCanvas Interface IInterface
        public Color Color
        {
            get
            {
                ServiceStatus serviceStatus;

                return GetColorValue(out serviceStatus);
            }
        }
        #endregion
        #region IInterface
        /// <summary>
        /// Not cached: each read asks the provider again and yields null on failure.
        /// </summary>
        public object Interface
        {
            get
            {
                ServiceStatus serviceStatus;

                return GetInterface(out serviceStatus);
            }
        }
        #endregion

        /// <summary>
        /// Each cached value has a valid flag, the value itself and, for all but the three bool
        /// values, the status of the read that filled it. A valid flag set after a failed read
        /// means the default value and the failing status are what is cached.
        /// </summary>
        private bool visibleValid;
        private bool visible;
        private bool enabledValid;
        private bool enabled;

        private bool selectedValid;
        private bool selected;

        private bool minimumValid;
        private double minimum;
        private ServiceStatus minimumStatus;

        private bool maximumValid;
        private double maximum;
        private ServiceStatus maximumStatus;

        private bool doubleValueValid;
        private double doubleValue;
        private ServiceStatus doubleValueStatus;

        private bool intValueValid;
        private int intValue;
        private ServiceStatus intValueStatus;

        private bool stringValueValid;
        private string stringValue;
        private ServiceStatus stringValueStatus;

        private bool colorValueValid;
        private System.Windows.Media.Color colorValue;
        private ServiceStatus colorValueStatus;

        /// <summary>
        /// List cache state only; the entries themselves live in dataItems.
        /// </summary>
        private bool listCountValid;
        private ServiceStatus listCountStatus;

        public ICommand ExecuteCommand
        {
            get
            {
                return executeCommand;
            }
        }
        public ICommand ExecuteListCommand
        {
            get
            {
                return executeListCommand;
            }
        }

        ExecuteCmd executeCommand = null;
        ExecuteListCmd executeListCommand = null;

        /// <summary>
        /// Command that runs this proxy's service. When the proxy has no provider of its own, the
        /// service named by the first part of serviceName is used.
        /// </summary>
        public class ExecuteCmd : ICommand
        {
            internal ZisUiServiceProviderProxy parent = null;
            public ExecuteCmd(ZisUiServiceProviderProxy parent)
            {
                this.parent = parent;
            }


            [SuppressMessage("Microsoft.Design", "CA1062", Justification = "Only for parent")]
            [SuppressMessage("Microsoft.Design", "CA1062", Justification = "Only for args")]
            public bool CanExecute(object parameter)
            {
                ServiceStatus serviceStatus;

                // A proxy without a provider of its own is treated as a parameter of another
                // service. Its serviceName then has the form "proxyId parameter", and the command
                // is enabled when that service is. When no such service is found, the proxy's own
                // state decides.
                if (this.parent.provider == null)
                {
                    string serviceParameter;
                    ZisUiServiceProviderProxy proxy;

                    this.parent.GetParameterServiceProxy(this.parent.serviceName, out serviceParameter, out proxy);
                    if (proxy != null) return proxy.Enabled(out serviceStatus);
                }

                // The check above tests only the provider field, so a proxy that borrows the
                // default proxy's provider still tries the parameter lookup first. Enabled
                // resolves the provider again, including the default-proxy fallback.
                return ((this.parent != null) && (this.parent.Enabled(out serviceStatus)));
            }

            public event EventHandler CanExecuteChanged;

            /// <summary>
            /// Raises this command's CanExecuteChanged and the parent proxy's own
            /// CanExecuteChanged, both with the command as sender, so bindings to either the
            /// command or the proxy query CanExecute again.
            /// </summary>
            public void OnExecuteChanged()
            {
                if (this.CanExecuteChanged != null)
                {
                    CanExecuteChanged(this, new EventArgs());
                }

                if (this.parent != null && this.parent.CanExecuteChanged != null)
                {
                    this.parent.CanExecuteChanged(this, new EventArgs());
                }
            }

            /// <summary>
            /// For a parameter service, the proxy named by the first part of serviceName receives
            /// the whole serviceName, not just the parameter part. The parent's own ExecuteService
            /// then runs in every case. When the parent resolves no provider, that call only
            /// reports ZbmsWrongProviderData.
            /// </summary>
            [SuppressMessage("Microsoft.Design", "CA1062", Justification = "Only for parent")]
            [SuppressMessage("Microsoft.Design", "CA1062", Justification = "Only for args")]
            public void Execute(object parameter)
            {
                ServiceStatus serviceStatus;

                if (this.parent.provider == null)
                {
                    string serviceParameter;
                    ZisUiServiceProviderProxy proxy;
                    this.parent.GetParameterServiceProxy(this.parent.serviceName, out serviceParameter, out proxy);
                    if (proxy != null)
                    {
                        proxy.ExecuteParameterService(this.parent.serviceName, out serviceStatus);
                    }

                }

                if (this.parent != null)
                {
                    this.parent.ExecuteService(out serviceStatus);
                }
            }
        }

        /// <summary>
        /// Command for list entries. It is enabled whenever the parent proxy is, and it executes
        /// only when the parameter is a DataItem; any other parameter is ignored.
        /// </summary>
        public class ExecuteListCmd : ICommand
        {
            internal ZisUiServiceProviderProxy parent = null;
            public ExecuteListCmd(ZisUiServiceProviderProxy parent)
            {
                this.parent = parent;
            }


            [SuppressMessage("Microsoft.Design", "CA1062", Justification = "Only for parent")]
            [SuppressMessage("Microsoft.Design", "CA1062", Justification = "Only for args")]
            public bool CanExecute(object parameter)
            {
                ServiceStatus serviceStatus;
                return ((this.parent != null) && (this.parent.Enabled(out serviceStatus)));
            }

            public event EventHandler CanExecuteChanged;

            [SuppressMessage("Microsoft.Design", "CA1062", Justification = "Only for parent")]
            [SuppressMessage("Microsoft.Design", "CA1062", Justification = "Only for parameter")]
            public void Execute(object parameter)
            {
                DataItem item = parameter as DataItem;
                ServiceStatus serviceStatus;

                if ((this.parent != null) && (item != null))
                {
                    this.parent.ExecuteListService(item, out serviceStatus);
                }
            }
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Subscriber callback that raises a notification for each bindable scalar and
        /// list-selection property and lets the execute command query CanExecute again. Cached
        /// values are not cleared here, so bindings receive fresh values only if InvalidateCache
        /// ran first.
        /// </summary>
        void IZisUIServiceSubscriber.Changed()
        {
            FireChanged("Visibility");
            FireChanged("IsEnabled");
            FireChanged("Selected");
            FireChanged("IsSelected");
            FireChanged("Minimum");
            FireChanged("Maximum");
            FireChanged("StringValue");
            FireChanged("DoubleValue");
            FireChanged("IntValue");
            FireChanged("Color");
            FireChanged("Interface");
            
            FireChanged("ListIndexSelected");
            FireChanged("ListValueSelected");
            FireChanged("ListStringSelected");

            executeCommand.OnExecuteChanged();
        }

        /// <summary>
        /// A null property name tells WPF that every property changed. listChanging blocks the list
        /// setters while those refreshes run.
        /// </summary>
        void IZisUIServiceSubscriber.ListChanged()
        {
            listChanging = true;
            FireChanged(null);
            listChanging = false;
        }

        
        /// <summary>
        /// The event is backed by this private field so that FireChanged can raise it.
        /// </summary>
        private System.ComponentModel.PropertyChangedEventHandler propertyChanged;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                propertyChanged += value;
            }
            remove
            {
                propertyChanged -= value;
            }
        }

        private void FireChanged (string name)
        {
            if (propertyChanged != null)
            {
                if (name != null)
                    propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
                else
                    propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(null));
            }
        }
        #endregion
        /// <summary>
        /// Tries the provider's sub-service first, then the path "serviceName:name" in
        /// instanceObject. For a proxy named "mixer", this["volume"] falls back to
        /// instanceObject["mixer:volume"].
        /// </summary>
        public ZisUiServiceProviderProxy this[string serviceName]
        {
            get
            {
                ServiceStatus status;
                ZisUiServiceProviderProxy proxy = null;
                proxy = GetSubService(serviceName, out status);

                if (proxy == null && instanceObject != null)
                {
                    string serviceSubPath = this.serviceName + ":" + serviceName;
                    proxy = instanceObject[serviceSubPath];
                }
                return proxy;
            }
        }
        #region ICommand Members

        /// <summary>
        /// The proxy's ICommand members forward to ExecuteCommand, and its CanExecuteChanged is
        /// raised from ExecuteCmd.OnExecuteChanged.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return this.ExecuteCommand.CanExecute(parameter);
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            this.ExecuteCommand.Execute(parameter);
        }

        #endregion
    }
}
