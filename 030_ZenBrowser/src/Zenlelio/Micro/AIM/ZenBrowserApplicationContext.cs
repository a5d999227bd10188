/*
 * Hosts a WPF application context as a lazily created singleton and connects a COM GUI server to
 * the context's UI service distributor. Initialize registers command bindings and window creators
 * on the distributor, then builds a ZenBrowserDistributor, which creates the COM server. That
 * wrapper is attached to the distributor either when the splash screen closes or, with the splash
 * disabled, once the main window is initialized, and it is detached on Uninitialize. While
 * attached, COM command servers registered through the wrapper are each wrapped in a
 * ZisBrowserServiceProvider, which turns every COM result flag or COMException into a
 * ServiceStatus. The window creators build modal dialogs or image documents bound to the requested
 * service instance.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Zenlelio.Micro.App;
using System.Windows.Input;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.UI;
using Zenlelio.Micro.Interface;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Diagnostics;
using AimViewerGuiServer40;
using Zenlelio.Micro.Security;
using System.Runtime.InteropServices;
using Zenlelio.Micro.AIM;
using AIMUILib;
using Zenlelio.Micro.UI.Service;

namespace Zenlelio.Micro.AIM
{
    /// <summary>
    /// Application context that owns the link between the base UI service distributor and the COM
    /// GUI server wrapper. The distributor and wrapper fields are filled by Initialize and are
    /// expected to be set before SplashClosed, MainWindowInitialized or Uninitialize run.
    /// </summary>
    public class ZenBrowserApplicationContext : ZisApplication
    {
        /// <summary>
        /// Taken from the base context in Initialize; the same object is later handed to the
        /// wrapper so COM-side registrations land in it.
        /// </summary>
        private ZisUIServiceDistributor distributor;
        /// <summary>
        /// Bridge to the COM GUI server; null until Initialize has run, which is why every later
        /// use checks it first.
        /// </summary>
        private ZenBrowserDistributor wrapper;
        private string commandLine;
        /// <summary>
        /// Backing field for the singleton; also stored in ZisApplication.application so the base
        /// class's Current resolves to this instance.
        /// </summary>
        private static ZenBrowserApplicationContext _ZenBrowser;
        /// <summary>
        /// Creates the single context on first access, seeds the "config" command-line option with
        /// the XML file name, and registers it as the base application. Later accesses return the
        /// same object without touching the options again.
        /// </summary>
        public static ZenBrowserApplicationContext Current
        {
            get
            {
                if (_ZenBrowser == null)
                {
                    _ZenBrowser = new ZenBrowserApplicationContext();
                    _ZenBrowser.CommandLineOptions.Add("config", "ZenBrowser.xml");
                    ZisApplication.application = _ZenBrowser;
                }
                return _ZenBrowser;
            }
        }

        /// <summary>
        /// only want pass the path and file name
        /// </summary>
        public string CommandLine
        {
            get
            {
                return commandLine;
            }
            set
            {
                commandLine = value;
            }
        }

        /// <summary>
        /// Order matters: base.Initialize runs first, and the distributor is then read back through
        /// ZisApplication.Current, which the Current property above has set to this instance. The
        /// parent argument is not used by the shown body.
        /// </summary>
        public void Initialize(string rootPath, string appKey, System.Windows.Application parent)
        {
            //initialize base
            base.Initialize(rootPath, appKey);

            RegisterCommands();
            // The distributor comes from the base context; if base initialization did not create
            // it, startup stops here with a NullReferenceException rather than failing later on a
            // null distributor.
            distributor = ((ZisApplicationContext)ZisApplication.Current).ServiceDistributor;
            if (distributor == null)
                throw new NullReferenceException("errorUnexpected");

            // Each creator answers CreateInstance requests for its own InstanceType string, so a
            // later distributor.CreateInstance with that type name opens the matching window.
            distributor.RegisterWindowCreator(new ZenBrowserMessageBoxWindowCreator());
            distributor.RegisterWindowCreator(new ZenBrwoserAboutWindowCreator());
            distributor.RegisterWindowCreator(new ZenBrowserImageDocumentWindowCreator());
            distributor.RegisterWindowCreator(new ZenBrowserSimpleInputWindowCreator());
            distributor.RegisterWindowCreator(new ZenBrowserDyeDatabaseWindowCreator());
            distributor.RegisterWindowCreator(new ZenBrowserFileExportWindowCreator());
            distributor.RegisterWindowCreator(new ZenBrowserOverlayCoordinateLabelDialogCreator());
            distributor.RegisterWindowCreator(new ZenBrowserRemainingOperationsWindowCreator());

            
            // Creating the wrapper also creates the COM GUI server object, but the wrapper stays
            // disconnected until SetServiceDistributor is called from SplashClosed or
            // MainWindowInitialized.
            wrapper = new ZenBrowserDistributor();
            if (wrapper == null)
                throw new NullReferenceException("errorUnexpected");
            
           
        }

        /// <summary>
        /// Connects the wrapper once the splash screen is gone; calling it a second time is
        /// harmless because SetServiceDistributor returns early for the same distributor.
        /// </summary>
        public void SplashClosed()
        {
            if (wrapper != null)
            {
                wrapper.SetServiceDistributor(distributor);
            }
        }

        public override void MainWindowInitialized()
        {
            base.MainWindowInitialized();

            // The option defaults to true, so when it is absent the connection is left to
            // SplashClosed; only an explicit false connects here.
            if (Current.Options.GetOption("ShowSplashScreen", true) == false)
            {
                if (wrapper != null)
                {
                    wrapper.SetServiceDistributor(distributor);
                }
            }
        }

        /// <summary>
        /// Base shutdown runs first; passing null to the wrapper unregisters the exit provider and
        /// clears the COM server's back reference, after which forwarded notifications and
        /// registrations are dropped.
        /// </summary>
        public override void Uninitialize()
        {
            base.Uninitialize();

            if (wrapper != null)
            {
                wrapper.SetServiceDistributor(null);
            }
        }

        /// <summary>
        /// The base context registers ApplicationExit; WindowClose and WindowCloseAll are served by its
        /// DoExecuteCommand too, so they are bound here with HelpAbout.
        /// </summary>
        internal void RegisterCommands()
        {
            RegisterClassCommandBinding("HelpAbout");
            RegisterClassCommandBinding("WindowClose");
            RegisterClassCommandBinding("WindowCloseAll");
        }
        private void OnExecuteCommand(object source, ExecutedRoutedEventArgs args)
        {
            ICommand command = args.Parameter as ICommand;
            if (command != null)
            {
                command.Execute(null);
            }
        }

        /// <summary>
        /// The base handler gets the first chance at every key; only if it leaves handled false is
        /// HelpAbout checked here, compared case-insensitively, so "helpabout" also opens the About
        /// window.
        /// </summary>
        public override void DoExecuteCommand(string key, ref bool handled)
        {
            base.DoExecuteCommand(key, ref handled);
            if (handled == true)
                return;

            if (String.Compare(key, "HelpAbout", true) == 0)
            {
                handled = true;
                // Asks the distributor to create an "AboutWindow" instance with handle 0; the
                // registered window creator whose InstanceType matches is the one that builds it.
                serviceDistributor.CreateInstance("AboutWindow", 0);
            }
        }
        /// <summary>
        /// Mirrors DoExecuteCommand: HelpAbout is marked handled with no further condition once the
        /// base has declined it.
        /// </summary>
        public override void DoCanExecuteCommand(string key, ref bool handled)
        {
            base.DoCanExecuteCommand(key, ref handled);
            if (handled == true)
                return;
            if (String.Compare(key, "HelpAbout", true) == 0)
            {
                handled = true;
            }
        }
    }

    /// <summary>
    /// Implements the COM command-distributor interface on behalf of the WPF service distributor.
    /// The COM server is given this object as its distributor, and each call is forwarded only
    /// while a WPF distributor is attached; otherwise it returns 0 or does nothing.
    /// </summary>
    class ZenBrowserDistributor : IAimCommandDistributor   
    {
        /// <summary>
        /// The currently attached WPF distributor; null means disconnected, and every forwarding
        /// method checks it.
        /// </summary>
        private IZisUIServiceDistributor distributor;
        public AimViewerGuiServer guiServer;
        /// <summary>
        /// Provider answering "Application.CanExit"; its Parent is set to this wrapper during
        /// Register.
        /// </summary>
        ZenBrowserExitServiceProvider ExitSerivceProvider;
        /// <summary>
        /// Handle returned when the exit provider was registered; 0 means nothing is registered,
        /// which Unregister relies on to skip the unregister call.
        /// </summary>
        public int ExitHandle;
        /// <summary>
        /// The COM server object is created as soon as the wrapper exists, independent of whether a
        /// distributor is attached yet.
        /// </summary>
        public ZenBrowserDistributor()
        {
                guiServer = new AimViewerGuiServerClass();

        }

        /// <summary>
        /// Runs after the distributor field has been set; it points the COM server back at this
        /// wrapper and registers the exit provider with instance 0 and handle 0. A COMException
        /// during these steps is swallowed, and the method still reports true whenever a
        /// distributor is present, so a partial registration is not visible to the caller.
        /// </summary>
        private bool Register()
        {
            if (distributor != null)
            {
                try
                {

                    ZenBrowserApplicationContext zenContext = ZenBrowserApplicationContext.Current;
                    // From here on the COM server sends its registrations and notifications
                    // through this wrapper's IAimCommandDistributor methods.
                    guiServer.ServiceDistributor = this;

                    ExitSerivceProvider = new ZenBrowserExitServiceProvider();
                    ExitSerivceProvider.Parent = this;
                    // The returned handle is kept so Unregister can remove exactly this provider
                    // later.
                    ExitHandle = distributor.RegisterProvider("Application.CanExit", ExitSerivceProvider, 0, 0);

                }
                catch (System.Runtime.InteropServices.COMException)
                {
                }
                return (true);
            }
            return (false);
        }

        /// <summary>
        /// Uses the distributor that is still stored in the field, so it must run before that field
        /// is replaced; SetServiceDistributor keeps this order. COMExceptions are swallowed so a
        /// failing COM server cannot block disconnecting.
        /// </summary>
        private void Unregister()
        {
            try
            {
                // Resetting ExitHandle to 0 after unregistering makes a repeated Unregister skip
                // the call instead of unregistering a stale handle.
                if (ExitHandle != 0)					distributor.UnregisterProvider(ExitHandle);
                ExitHandle = 0;
                guiServer.ServiceDistributor = null;
            }
            catch (System.Runtime.InteropServices.COMException)
            {
            }
        }
        /// <summary>
        /// Switches the attached distributor: the same instance is a no-op returning true; an
        /// existing one is unregistered first; null leaves the wrapper disconnected and returns
        /// true; any other value is connected through Register and its result returned.
        /// </summary>
        public bool SetServiceDistributor(IZisUIServiceDistributor distributor)
        {
            if (this.distributor == distributor)
                return (true);
            if (this.distributor != null)
            {
                Unregister();
            }
            this.distributor = distributor;
            if (distributor == null)
                return (true);
            return (Register());
        }

        /// <summary>
        /// Forwards a change notification for a registered handle; while disconnected the
        /// notification is dropped.
        /// </summary>
        public void FireChanged(int lHandle)
        {
            // Forward to WPF ServiceDistributor if availabe
            if (distributor != null)
                distributor.FireChanged(lHandle);
        }

        public void FireListChanged(int lHandle)
        {
         
            // Forward to WPF ServiceDistributor if availabe
            if (distributor != null)
                distributor.FireListChanged(lHandle);
        }

        /// <summary>
        /// Wraps the COM handler in an adapter so the WPF distributor can query it through
        /// IZisUIServiceProvider. Returns the distributor's registration handle, or 0 while
        /// disconnected, so callers get 0 when nothing was registered.
        /// </summary>
        public int RegisterCommandServer(string Command, IAimCommandServer pHandler, int instance, int lHandle)
        {
            int ret = 0;
            if (distributor != null)
            {
                ZisBrowserServiceProvider sp = new ZisBrowserServiceProvider(pHandler);
                if (sp == null)
                    throw new System.InsufficientMemoryException("XXX");
                ret = distributor.RegisterProvider(Command, sp, instance, lHandle);
            }
            return (ret);
        }

        public void UnregisterCommandServer(int lHandle)
        {
            if (distributor != null)
            {
                distributor.UnregisterProvider(lHandle);
            }
        }

        /// <summary>
        /// Returns the distributor's instance handle, or 0 while disconnected.
        /// </summary>
        public int CreateInstance(string InstanceType, int lHandle)
        {
            
            if (distributor != null)
            {
                return distributor.CreateInstance(InstanceType, lHandle);
            }
            return 0;
        }

        public void DestroyInstance(int lHandle)
        {
            if (distributor != null)
            {
                distributor.DestroyInstance(lHandle);
            }
        }
    }
        
    /// <summary>
    /// Adapter from the WPF service-provider interface to a COM command server. Every method
    /// follows one pattern: status starts as Exception, becomes Ok when the COM call reports
    /// success and NotPresent when it reports false, and stays Exception when the COM interface is
    /// null or throws a COMException. In those failure cases the default return value (0, false,
    /// empty string or null) is returned. Only COMException is caught; other exceptions reach the
    /// caller.
    /// </summary>
    class ZisBrowserServiceProvider : IZisUIServiceProvider
    {
        IAimCommandServer providerInterface;

        public ZisBrowserServiceProvider(IAimCommandServer providerInterface)
        {
            this.providerInterface = providerInterface;
        }
        /// <summary>
        /// Asks the COM server whether it serves the named service for this id and instance; the
        /// result flag alone decides between Ok and NotPresent.
        /// </summary>
        public void RequestForProvider(int serviceId, int instance, 
            string service, out Zenlelio.Micro.Interface.ServiceStatus status)
        {
            status = ServiceStatus.Exception;
            try
            {
                if (providerInterface != null)
                {
                    bool bRet;
                    providerInterface.RequestForServer(serviceId, instance, service, out bRet);
                    if (bRet == false)
                        status = ServiceStatus.NotPresent;
                    else
                        status = ServiceStatus.Ok;
                }
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                status = ServiceStatus.Exception;
            }
        }

        public void AllSubscriberReleased(int serviceId, int instance)
        {
            try
            {
                if (providerInterface != null)
                return;
            }
            catch (System.Runtime.InteropServices.COMException)
            {
            }
        }

        /// <summary>
        /// Unlike the value getters, the COM call has no success flag, so any call that returns
        /// without a COMException yields Ok.
        /// </summary>
        public bool IsVisible(int serviceId, int instance, out Zenlelio.Micro.Interface.ServiceStatus status)
        {
            bool ret = false;
            status = ServiceStatus.Exception;
            try
            {
                if (providerInterface != null)
                {
                    ret = providerInterface.IsVisible(serviceId, instance);
                    status = ServiceStatus.Ok;
                }
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                status = ServiceStatus.Exception;
            }
            return (ret);
        }


        public bool IsEnabled(int serviceId, int instance, out Zenlelio.Micro.Interface.ServiceStatus status)
        {
            bool ret = false;
            status = ServiceStatus.Exception;
            try
            {
                if (providerInterface != null)
                {
                    ret = providerInterface.IsEnabled(serviceId, instance);
                    status = ServiceStatus.Ok;
                }
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                status = ServiceStatus.Exception;
            }
            return (ret);
        }
        /// <summary>
        /// Selection state is read through the COM server's IsChecked method.
        /// </summary>
        public bool IsSelected(int serviceId, int instance, out Zenlelio.Micro.Interface.ServiceStatus status)
        {
            bool ret = false;
            status = ServiceStatus.Exception;
            try
            {
                if (providerInterface != null)
                {
                    ret = providerInterface.IsChecked(serviceId, instance);
                    status = ServiceStatus.Ok;
                }
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                status = ServiceStatus.Exception;
            }
            return (ret);
        }


        public double GetMinimum(int serviceId, int instance, out Zenlelio.Micro.Interface.ServiceStatus status)
        {
            double ret = 0;
            status = ServiceStatus.Exception;
            try
            {
                if (providerInterface != null)
                {
                    ret = providerInterface.GetMinimum(serviceId, instance);
                    status = ServiceStatus.Ok;
                }
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                status = ServiceStatus.Exception;
            }
            return (ret);
        }

        public double GetMaximum(int serviceId, int instance, out Zenlelio.Micro.Interface.ServiceStatus status)
        {
            double ret = 0;
            status = ServiceStatus.Exception;
            try
            {
                if (providerInterface != null)				
                {
                    ret = providerInterface.GetMaximum(serviceId, instance);
                    status = ServiceStatus.Ok;
                }
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                status = ServiceStatus.Exception;
            }
            return (ret);
        }

        public double GetDoubleValue(int serviceId, int instance, out Zenlelio.Micro.Interface.ServiceStatus status)
        {
            double ret = 0;
            status = ServiceStatus.Exception;
            try
            {
                if (providerInterface != null)
                {
                    bool bRet;
                    ret = providerInterface.GetDoubleValue(serviceId, instance, out bRet);
                    if (bRet == false)
                        status = ServiceStatus.NotPresent;
                    else
                        status = ServiceStatus.Ok;

                }
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                status = ServiceStatus.Exception;
            }
            return (ret);
        }

        /// <summary>
        /// The COM GetLongValue is used for int values; the result is stored directly in an int.
        /// </summary>
        public int GetIntValue(int serviceId, int instance, out Zenlelio.Micro.Interface.ServiceStatus status)
        {
            int ret = 0;
            status = ServiceStatus.Exception;
            try
            {
                if (providerInterface != null)
                {
                    bool bRet;
                    ret = providerInterface.GetLongValue(serviceId, instance, out bRet);
                    if (bRet == false)
                        status = ServiceStatus.NotPresent;
                    else
                        status = ServiceStatus.Ok;
                }
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                status = ServiceStatus.Exception;
            }
            return (ret);
        }

        public string GetStringValue(int serviceId, int instance, out Zenlelio.Micro.Interface.ServiceStatus status)
        {
            string ret = "";
            status = ServiceStatus.Exception;
            try
            {
                if (providerInterface != null)
                {
                    bool bRet;
                    ret = providerInterface.GetStringValue(serviceId, instance, out bRet);
                    if (bRet == false)
                        status = ServiceStatus.NotPresent;
                    else
                        status = ServiceStatus.Ok;
                }
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                status = ServiceStatus.Exception;
            }
            return (ret);
        }

        /// <summary>
        /// The COM server returns a COLORREF, decoded by FromOle as 0x00BBGGRR; for example
        /// 0x00FF8000 gives R=0x00, G=0x80, B=0xFF. When the provider is missing or fails, colorref
        /// stays 0 and the result is opaque black.
        /// </summary>
        public System.Windows.Media.Color GetColor(int serviceId, int instance, out Zenlelio.Micro.Interface.ServiceStatus status)
        {
            int colorref = 0;
            status = ServiceStatus.Exception;
            try
            {
                if (providerInterface != null)
                {
                    bool bRet;
                    colorref = (int)providerInterface.GetColor(serviceId, instance, out bRet);
                    if (bRet == false)
                        status = ServiceStatus.NotPresent;
                    else
                        status = ServiceStatus.Ok;
                }
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                status = ServiceStatus.Exception;
            }
            System.Drawing.Color c = System.Drawing.ColorTranslator.FromOle(colorref);
            // The alpha is forced to 255, so the returned WPF colour is always opaque.
            return (System.Windows.Media.Color.FromArgb(255, c.R, c.G, c.B));

        }
        public object GetInterface(int serviceId, int instance, out Zenlelio.Micro.Interface.ServiceStatus status)
        {
            Object pUnknown = null;
            status = ServiceStatus.Exception;
            try
            {
                if (providerInterface != null)
                {
                    bool bRet;
                    pUnknown = providerInterface.GetInterface(serviceId, instance, out bRet);
                    if (bRet == false)
                        status = ServiceStatus.NotPresent;
                    else
                        status = ServiceStatus.Ok;
                }
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                status = ServiceStatus.Exception;
            }
            return (pUnknown);
        }
        public void SetDoubleValue(int serviceId, int instance, double newval, out Zenlelio.Micro.Interface.ServiceStatus status)
        {
            status = ServiceStatus.Exception;
            try
            {
                if (providerInterface != null)
                {
                    bool bRet;
                    providerInterface.SetDoubleValue(serviceId, instance, newval, out bRet);
                    if (bRet == false)
                        status = ServiceStatus.NotPresent;
                    else
                        status = ServiceStatus.Ok;
                }
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                status = ServiceStatus.Exception;
            }
        }
        public void SetIntValue(int serviceId, int instance, int newval, out Zenlelio.Micro.Interface.ServiceStatus status)
        {
            status = ServiceStatus.Exception;
            try
            {
                if (providerInterface != null)
                {
                    bool bRet;
                    providerInterface.SetLongValue(serviceId, instance, newval, out bRet);
                    if (bRet == false)
                        status = ServiceStatus.NotPresent;
                    else
                        status = ServiceStatus.Ok;
                }
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                status = ServiceStatus.Exception;
            }
        }

        public void SetStringValue(int serviceId, int instance, string newval, out Zenlelio.Micro.Interface.ServiceStatus status)
        {
            status = ServiceStatus.Exception;
            try
            {
                if (providerInterface != null)
                {
                    bool bRet;
                    providerInterface.SetStringValue(serviceId, instance, newval, out bRet);
                    if (bRet == false)
                        status = ServiceStatus.NotPresent;
                    else
                        status = ServiceStatus.Ok;
                }
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                status = ServiceStatus.Exception;
            }
        }
        /// <summary>
        /// Converts the WPF colour to a COLORREF before sending it. ToOle packs only the red, green
        /// and blue channels as R | G&lt;&lt;8 | B&lt;&lt;16, so the alpha given to FromArgb is not
        /// part of the value the COM server receives.
        /// </summary>
        public void SetColor(int serviceId, int instance, System.Windows.Media.Color newval, out Zenlelio.Micro.Interface.ServiceStatus status)
        {
            int colorref = 0;
            status = ServiceStatus.Exception;
            try
            {
                if (providerInterface != null)
                {
                    colorref = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.FromArgb(1, newval.R, newval.G, newval.B));
                    bool bRet;
                    providerInterface.SetColor(serviceId, instance, (uint)colorref, out bRet);
                    if (bRet == false)
                        status = ServiceStatus.NotPresent;
                    else
                        status = ServiceStatus.Ok;
                }
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                status = ServiceStatus.Exception;
            }
        }
        /// <summary>
        /// The list size comes from the COM GetListSize call.
        /// </summary>
        public int GetListCount(int serviceId, int instance, out Zenlelio.Micro.Interface.ServiceStatus status)
        {
            int ret = 0;
            status = ServiceStatus.Exception;
            try
            {
                if (providerInterface != null)
                {
                    bool bRet;
                    ret = providerInterface.GetListSize(serviceId, instance, out bRet);
                    if (bRet == false)
                        status = ServiceStatus.NotPresent;
                    else
                        status = ServiceStatus.Ok;
                }
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                status = ServiceStatus.Exception;
            }
            return (ret);
        }

        public bool GetListEntrySelected(int serviceId, int instance, int index, out Zenlelio.Micro.Interface.ServiceStatus status)
        {
            throw new Exception("The method or operation is not implemented.");
        }
        /// <summary>
        /// The value is cast to int before the COM call, so only the low 32 bits are passed; for
        /// example 4294967297 (2^32 + 1) arrives as 1.
        /// </summary>
        public void SetListLongValue(int serviceId, int instance, int index, long value, out Zenlelio.Micro.Interface.ServiceStatus status)
        {
            status = ServiceStatus.Exception;
            try
            {
                if (providerInterface != null)
                {
                    bool bRet;
                    providerInterface.SetListLongValue(serviceId, instance, index, (int)value, out bRet);
                    if (bRet == false)
                        status = ServiceStatus.NotPresent;
                    else
                        status = ServiceStatus.Ok;
                }
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                status = ServiceStatus.Exception;
            }
        }
        public double GetListDoubleValue(int serviceId, int instance, int index, out Zenlelio.Micro.Interface.ServiceStatus status)
        {
            double ret = 0.0;
            status = ServiceStatus.Exception;
            try
            {
                if (providerInterface != null)
                {
                    bool bRet;
                    ret = providerInterface.GetListDoubleValue(serviceId, instance, index, out bRet);
                    if (bRet == false)
                        status = ServiceStatus.NotPresent;
                    else
                        status = ServiceStatus.Ok;
                }
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                status = ServiceStatus.Exception;
            }
            return (ret);
        }
        public void SetListDoubleValue(int serviceId, int instance, int index, double value, out Zenlelio.Micro.Interface.ServiceStatus status)
        {
            status = ServiceStatus.Exception;
            try
            {
                if (providerInterface != null)
                {
                    bool bRet;
                    providerInterface.SetListDoubleValue(serviceId, instance, index, value, out bRet);
                    if (bRet == false)
                        status = ServiceStatus.NotPresent;
                    else
                        status = ServiceStatus.Ok;
                }
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                status = ServiceStatus.Exception;
            }
        }

        public int GetListItem(int serviceId, int instance, int index, out Zenlelio.Micro.Interface.ServiceStatus status)
        {
            int ret = 0;
            status = ServiceStatus.Exception;
            try
            {
                if (providerInterface != null)
                {
                    bool bRet;
                    ret = providerInterface.GetListItem(serviceId, instance, index, out bRet);
                    if (bRet == false)
                        status = ServiceStatus.NotPresent;
                    else
                        status = ServiceStatus.Ok;
                }
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                status = ServiceStatus.Exception;
            }
            return (ret);
        }
        /// <summary>
        /// Sub-services are looked up by name through the COM GetSubCommand call, which returns an
        /// int identifier.
        /// </summary>
        public int GetSubService(int serviceId, int instance, string serviceSubName, out Zenlelio.Micro.Interface.ServiceStatus status)
        {
            int ret = 0;
            status = ServiceStatus.Exception;
            try
            {
                if (providerInterface != null)
                {
                    bool bRet;
                    ret = providerInterface.GetSubCommand(serviceId, instance, serviceSubName, out bRet);
                    if (bRet == false)
                        status = ServiceStatus.NotPresent;
                    else
                        status = ServiceStatus.Ok;
                }
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                status = ServiceStatus.Exception;
            }
            return (ret);
        }

        public int GetListIntValue(int serviceId, int instance, int index, out Zenlelio.Micro.Interface.ServiceStatus status)
        {
            int ret = 0;
            status = ServiceStatus.Exception;
            try
            {
                if (providerInterface != null)
                {
                    bool bRet;
                    ret = providerInterface.GetListLongValue(serviceId, instance, index, out bRet);
                    if (bRet == false)
                        status = ServiceStatus.NotPresent;
                    else
                        status = ServiceStatus.Ok;
                }
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                status = ServiceStatus.Exception;
            }
            return (ret);
        }
        public string GetListStringValue(int serviceId, int instance, int index, out Zenlelio.Micro.Interface.ServiceStatus status)
        {
            string ret = "";
            status = ServiceStatus.Exception;
            try
            {
                if (providerInterface != null)
                {
                    bool bRet;
                    ret = providerInterface.GetListString(serviceId, instance, index, out bRet);
                    if (bRet == false)
                        status = ServiceStatus.NotPresent;
                    else
                        status = ServiceStatus.Ok;
                }
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                status = ServiceStatus.Exception;
            }
            return (ret);
        }
        /// <summary>
        /// Same COLORREF decoding as GetColor; the alpha here is taken from FromOle's result
        /// instead of being fixed at 255.
        /// </summary>
        public System.Windows.Media.Color GetListColor(int serviceId, int instance, int index, out Zenlelio.Micro.Interface.ServiceStatus status)
        {
            int colorref = 0;
            status = ServiceStatus.Exception;
            try
            {
                if (providerInterface != null)
                {
                    bool bRet;
                    colorref = (int)providerInterface.GetListColor(serviceId, instance, index, out bRet);
                    if (bRet == false)
                        status = ServiceStatus.NotPresent;
                    else
                        status = ServiceStatus.Ok;
                }
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                status = ServiceStatus.Exception;
            }
            System.Drawing.Color c = System.Drawing.ColorTranslator.FromOle(colorref);
            return (System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B));
        }

        /// <summary>
        /// Runs the command behind this service id and instance; NotPresent means the COM server
        /// did not handle it.
        /// </summary>
        public void ExecuteService(int serviceId, int instance, out Zenlelio.Micro.Interface.ServiceStatus status)
        {
            status = ServiceStatus.Exception;
            try
            {
                if (providerInterface != null)
                {
                    bool bRet;
                    providerInterface.ExecuteCommand(serviceId, instance, out bRet);
                    if (bRet == false)
                        status = ServiceStatus.NotPresent;
                    else
                        status = ServiceStatus.Ok;
                }
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                status = ServiceStatus.Exception;
            }
        }
        public void ExecuteListService(int serviceId, int instance, int index, out Zenlelio.Micro.Interface.ServiceStatus status)
        {
            status = ServiceStatus.Exception;
            try
            {
                if (providerInterface != null)
                {
                    bool bRet;
                    providerInterface.ExecuteListCommand(serviceId, instance, index, out bRet);
                    if (bRet == false)
                        status = ServiceStatus.NotPresent;
                    else
                        status = ServiceStatus.Ok;
                }
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                status = ServiceStatus.Exception;
            }
        }
        /// <summary>
        /// Selecting a list entry is forwarded to the COM server's ExecuteListSelection with the
        /// entry index.
        /// </summary>
        public void SetListEntrySelected(int serviceId, int instance, int index, out Zenlelio.Micro.Interface.ServiceStatus status)
        {
            status = ServiceStatus.Exception;
            try
            {
                if (providerInterface != null)
                {
                    bool bRet;
                    providerInterface.ExecuteListSelection(serviceId, instance, index, out bRet);
                    if (bRet == false)
                        status = ServiceStatus.NotPresent;
                    else
                        status = ServiceStatus.Ok;
                }
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                status = ServiceStatus.Exception;
            }
        }
    }

    /// <summary>
    /// Builds an image document for an "ImageDocumentWindow" request and adds it to the
    /// application's document collection instead of showing a dialog.
    /// </summary>
    class ZenBrowserImageDocumentWindowCreator : IZisWindowCreator
    {
        private string instanceType = "ImageDocumentWindow";
        public object CreateInstance(System.Windows.Data.DataSourceProvider dataSourceProvider)
        {
            object newImage = null;
            ObbevikDocument doc = null;
            // The provider must be an ObjectDataProvider whose ObjectInstance is a
            // ZisUIServiceInstance; otherwise odp or newInstance is null and the following line
            // throws a NullReferenceException.
            ObjectDataProvider odp = dataSourceProvider as ObjectDataProvider;
            ZisUIServiceInstance newInstance = odp.ObjectInstance as ZisUIServiceInstance;
            newInstance.AIMImage = newImage;
            doc = new ObbevikDocument();
            doc.Open("", false);
            doc.DocumentType = "Image";
            // The document binds to the same data source provider, so its bindings see the
            // requested service instance.
            doc.DataContext = dataSourceProvider;
            ((ZisApplicationContext)ZisApplication.Current).Documents.Add(doc);

            // Returns the document itself as the created instance.
            return doc;
        }

        public string InstanceType
        {
            get
            {
                return instanceType;
            }
            set
            {
                instanceType = value;
            }
        }

    }

    /// <summary>
    /// Shows the simple-input dialog for a "SimpleInput" request. Because the dialog is shown
    /// modally, CreateInstance returns only after the user closes it, and the returned window is
    /// already closed.
    /// </summary>
    class ZenBrowserSimpleInputWindowCreator : IZisWindowCreator
    {
        private string instanceType = "SimpleInput";
        public object CreateInstance(System.Windows.Data.DataSourceProvider dataSourceProvider)
        {


            WindowFrame window = null;

            // The dialog has no resize grip and sizes to its content, with a lower bound of 50 by
            // 50. It stays topmost and does not appear in the taskbar.
            window = new WindowFrame();
            AimSimpleInputFrame windowFrame = new AimSimpleInputFrame();
            window.AllowsTransparency = true;
            window.MinWidth = 50;
            window.MinHeight = 50;
            window.Width = 300;
            window.SizeToContent = SizeToContent.WidthAndHeight;
            window.ClipToBounds = false;
            window.Topmost = true;
            window.ShowInTaskbar = false;
            window.ResizeMode = ResizeMode.NoResize;
            window.Content = windowFrame;
            // The title is copied from the control hosted in the frame; if the frame's content is
            // not an AimSimpleInputControl, the cast yields null and this line throws.
            window.Title = (windowFrame.Content as AimSimpleInputControl).Title;

            if (window != null)
            {
                // Owning the dialog by the main window keeps it above that window while it is
                // open.
                window.Owner = System.Windows.Application.Current.MainWindow;
                // A provider that is not an ObjectDataProvider makes odp null, and reading
                // ObjectInstance then throws before the dialog is shown.
                ObjectDataProvider odp = dataSourceProvider as ObjectDataProvider;
                ZisUIServiceInstance newInstance = odp.ObjectInstance as ZisUIServiceInstance;
                window.DataContext = dataSourceProvider;
                // Blocks until the dialog closes; the window's DataContext is the provider, so the
                // dialog's bindings reach the service instance.
                window.ShowDialog();
            }

            return window;

        }

        public string InstanceType
        {
            get
            {
                return instanceType;
            }
            set
            {
                instanceType = value;
            }
        }

    }

    /// <summary>
    /// Same modal pattern as the simple-input creator, used for "DyeDatabaseDialog" requests; it
    /// returns after the dialog has closed.
    /// </summary>
    class ZenBrowserDyeDatabaseWindowCreator : IZisWindowCreator
    {
        private string instanceType = "DyeDatabaseDialog";
        public object CreateInstance(System.Windows.Data.DataSourceProvider dataSourceProvider)
        {


            WindowFrame window = null;

            window = new WindowFrame();
            AimDyeDatabaseFrame windowFrame = new AimDyeDatabaseFrame();
            window.AllowsTransparency = true;
            window.MinWidth = 50;
            window.MinHeight = 50;
            window.Width = 300;
            window.SizeToContent = SizeToContent.WidthAndHeight;
            window.ClipToBounds = false;
            window.Topmost = true;
            window.ShowInTaskbar = false;
            window.ResizeMode = ResizeMode.NoResize;
            window.Content = windowFrame;
            // The title comes from the hosted dye database control; another content type makes the
            // cast null and this line throws.
            window.Title = (windowFrame.Content as AimDyeDatabaseControl).Title;

            if (window != null)
            {
                window.Owner = System.Windows.Application.Current.MainWindow;
                ObjectDataProvider odp = dataSourceProvider as ObjectDataProvider;
                ZisUIServiceInstance newInstance = odp.ObjectInstance as ZisUIServiceInstance;
                window.DataContext = dataSourceProvider;
                window.ShowDialog();
            }

            return window;

        }

        public string InstanceType
        {
            get
            {
                return instanceType;
            }
            set
            {
                instanceType = value;
            }
        }

    }

    /// <summary>
    /// Same modal pattern for "FileExportDialog" requests, hosting the file export frame;
    /// CreateInstance returns only once the dialog is closed.
    /// </summary>
    class ZenBrowserFileExportWindowCreator : IZisWindowCreator
    {
        private string instanceType = "FileExportDialog";
        public object CreateInstance(System.Windows.Data.DataSourceProvider dataSourceProvider)
        {


            WindowFrame window = null;

            window = new WindowFrame();
            AimFileExportFrame windowFrame = new AimFileExportFrame();
            window.AllowsTransparency = true;
            window.MinWidth = 50;
            window.MinHeight = 50;
            window.Width = 300;
            window.SizeToContent = SizeToContent.WidthAndHeight;
            window.ClipToBounds = false;
            window.Topmost = true;
            window.ShowInTaskbar = false;
            window.ResizeMode = ResizeMode.NoResize;
            window.Content = windowFrame;
            // The title is read from the hosted file export control; a different content type
            // makes this line throw.
            window.Title = (windowFrame.Content as AimFileExportControl).Title;

            if (window != null)
            {
                window.Owner = System.Windows.Application.Current.MainWindow;
                ObjectDataProvider odp = dataSourceProvider as ObjectDataProvider;
                ZisUIServiceInstance newInstance = odp.ObjectInstance as ZisUIServiceInstance;
                window.DataContext = dataSourceProvider;
                window.ShowDialog();
            }

            return window;

        }

        public string InstanceType
        {
            get
            {
                return instanceType;
            }
            set
            {
                instanceType = value;
            }
        }

    }

}
