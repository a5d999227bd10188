/*
 * Supplies dialog factories and an exit service for the AIM viewer layer. Each IZisWindowCreator
 * builds a WindowFrame with fixed layout settings, places its content inside and takes the title
 * from the inner control where one exists. It then makes the main window the owner, assigns the
 * given data source as DataContext and shows the window modally, so CreateInstance returns only
 * after the dialog has closed. InstanceType holds the string key that names each creator's kind of
 * window. The exit provider asks the GUI server whether the application may exit, stores the
 * answer and fires a change that clients read back through IsSelected.
 */
using System;
using Zenlelio.Micro.App;
using Zenlelio.Micro.Interface;
using Zenlelio.Micro.Controls;
using AimViewerGuiServer40;

namespace Zenlelio.Micro.AIM
{
    /// <summary>
    /// ZenBrowser:Message box factory class
    /// </summary>
    class ZenBrowserMessageBoxWindowCreator : IZisWindowCreator
    {
        /// <summary>
        /// The key this creator reports through InstanceType; it starts as "MessageBox" and can be
        /// replaced.
        /// </summary>
        private String instanceType = "MessageBox";
        /// <summary>
        /// Create the MessageBox using windows frame
        /// </summary>
        public object CreateInstance(System.Windows.Data.DataSourceProvider dataSourceProvider)
        {
            System.Windows.Window window_object = null;
            window_object = new WindowFrame();
            AimMessageBoxFrame aimmessagecontent_object = new AimMessageBoxFrame();

            // dynamically aligned contents according to used fonts, window object resizes, too
            window_object.AllowsTransparency = true;
            // The 50-pixel minimums keep a window sized to small content from collapsing; 300
            // gives a starting width.
            window_object.MinWidth = 50;
            window_object.MinHeight = 50;
            window_object.Width = 300;
            window_object.SizeToContent = System.Windows.SizeToContent.WidthAndHeight;
            window_object.ClipToBounds = false;
            // Topmost, no taskbar entry and a fixed size make the message box behave as a dialog
            // that stays above other windows.
            window_object.Topmost = true;
            window_object.ShowInTaskbar = false;
            window_object.ResizeMode = System.Windows.ResizeMode.NoResize;
            window_object.Content = aimmessagecontent_object;
            // set captions for window
            window_object.Title = (aimmessagecontent_object.Content as AimMessageBoxControl).Title;
            if (window_object != null)
            {
                // Making the main window the owner keeps the dialog in front of it.
                window_object.Owner = System.Windows.Application.Current.MainWindow;
                // The data source is expected to be an ObjectDataProvider; any other type, or
                // null, leaves dprovider null, and the next line then throws.
                System.Windows.Data.ObjectDataProvider dprovider = dataSourceProvider as System.Windows.Data.ObjectDataProvider;
                object tag = dprovider.ObjectInstance;
                // The provider object itself is assigned as DataContext, not its ObjectInstance.
                window_object.DataContext = dataSourceProvider;
                // ShowDialog blocks until the user closes the window, so the window returned to
                // the caller has already been closed.
                window_object.ShowDialog();
            }
            return window_object;
        }

        public string InstanceType
        {
            get { return instanceType; }
            set { instanceType = value; }
        }
    }

    /// <summary>
    /// Builds the about dialog in the same way as the message box, but with a fixed "About" title,
    /// no starting width and without Topmost.
    /// </summary>
    class ZenBrwoserAboutWindowCreator : IZisWindowCreator
    {
        String instanceType = "AboutWindow";

        /// <summary>
        /// Create the AboutWindow with ZenBroswerAboutControl
        /// </summary>
        public object CreateInstance(System.Windows.Data.DataSourceProvider dataSourceProvider)
        {
            System.Windows.Window window_object = null;
            window_object = new WindowFrame();

            window_object.AllowsTransparency = true;
            window_object.Title = "About";
            window_object.MinWidth = 50;
            window_object.MinHeight = 50;
            window_object.SizeToContent = System.Windows.SizeToContent.WidthAndHeight;
            window_object.ClipToBounds = false;
            window_object.Topmost = false;
            window_object.ShowInTaskbar = false;
            window_object.ResizeMode = System.Windows.ResizeMode.NoResize;

            // The about control is placed directly, with no frame around it, so there is no inner
            // control to read a title from.
            window_object.Content = new ZenBroswerAboutControl();
            if (window_object != null)
            {
                window_object.Owner = System.Windows.Application.Current.MainWindow;
                System.Windows.Data.ObjectDataProvider dprovider = dataSourceProvider as System.Windows.Data.ObjectDataProvider;
                object tag = dprovider.ObjectInstance;
                window_object.DataContext = dataSourceProvider;
                window_object.ShowDialog();
            }
            return window_object;
        }

        public string InstanceType
        {
            get { return instanceType; }
            set { instanceType = value; }
        }
    }


    /// <summary>
    /// ZenBrowser:Overlay Coordinate Label Factory class
    /// </summary>
    class ZenBrowserOverlayCoordinateLabelDialogCreator : IZisWindowCreator
    {
        private String instanceType = "OverlayCoordinateLabelDialog";

        /// <summary>
        /// Follows the message box sequence with the overlay coordinate label frame. The title
        /// comes from the AimOverlayCoordinateLabelControl that the frame holds as its Content.
        /// </summary>
        public object CreateInstance(System.Windows.Data.DataSourceProvider dataSourceProvider)
        {
            System.Windows.Window window_object = null;
            window_object = new WindowFrame();
            AimOverlayCoordinateLabelFrame aimmessagecontent_object = new AimOverlayCoordinateLabelFrame();

            // dynamically aligned contents according to used fonts, window object resizes, too
            window_object.AllowsTransparency = true;
            window_object.MinWidth = 50;
            window_object.MinHeight = 50;
            window_object.Width = 300;
            window_object.SizeToContent = System.Windows.SizeToContent.WidthAndHeight;
            window_object.ClipToBounds = false;
            window_object.Topmost = true;
            window_object.ShowInTaskbar = false;
            window_object.ResizeMode = System.Windows.ResizeMode.NoResize;
            window_object.Content = aimmessagecontent_object;
            // set captions for window
            window_object.Title = (aimmessagecontent_object.Content as AimOverlayCoordinateLabelControl).Title;
            if (window_object != null)
            {
                window_object.Owner = System.Windows.Application.Current.MainWindow;
                System.Windows.Data.ObjectDataProvider dprovider = dataSourceProvider as System.Windows.Data.ObjectDataProvider;
                object tag = dprovider.ObjectInstance;

                window_object.DataContext = dataSourceProvider;
                window_object.ShowDialog();
            }
            return window_object;
        }

        public string InstanceType
        {
            get { return instanceType; }
            set { instanceType = value; }
        }
    }

    class ZenBrowserRemainingOperationsWindowCreator : IZisWindowCreator
    {
        private String instanceType = "RemainingOperations";

        /// <summary>
        /// Follows the message box sequence with the remaining operations frame, and takes the
        /// title from the AimRemainingOperationsControl inside it.
        /// </summary>
        public object CreateInstance(System.Windows.Data.DataSourceProvider dataSourceProvider)
        {
            System.Windows.Window window_object = null;
            window_object = new WindowFrame();
            AimRemainingOperationsFrame aimmessagecontent_object = new AimRemainingOperationsFrame();

            // dynamically aligned contents according to used fonts, window object resizes, too
            window_object.AllowsTransparency = true;
            window_object.MinWidth = 50;
            window_object.MinHeight = 50;
            window_object.Width = 300;
            window_object.SizeToContent = System.Windows.SizeToContent.WidthAndHeight;
            window_object.ClipToBounds = false;
            window_object.Topmost = true;
            window_object.ShowInTaskbar = false;
            window_object.ResizeMode = System.Windows.ResizeMode.NoResize;
            window_object.Content = aimmessagecontent_object;
            // set captions for window
            window_object.Title = (aimmessagecontent_object.Content as AimRemainingOperationsControl).Title;
            // From here the steps match the other creators: owner, data source check, DataContext,
            // then a modal show that returns after the window has closed.
            if (window_object != null)
            {
                window_object.Owner = System.Windows.Application.Current.MainWindow;
                System.Windows.Data.ObjectDataProvider dprovider = dataSourceProvider as System.Windows.Data.ObjectDataProvider;
                object tag = dprovider.ObjectInstance;


                window_object.DataContext = dataSourceProvider;
                window_object.ShowDialog();
            }
            return window_object;
        }

        public string InstanceType
        {
            get { return instanceType; }
            set { instanceType = value; }
        }
    }

    /// <summary>
    /// ZenBrowser:Exit Service providing class
    /// </summary>
    class ZenBrowserExitServiceProvider : IZisUIServiceProvider
    {
        /// <summary>
        /// Supplies guiServer, ExitHandle and FireChanged, so it must be set before ExecuteService
        /// is called.
        /// </summary>
        public ZenBrowserDistributor Parent;
        /// <summary>
        /// The last answer from CanExitApplication; it is true until the first call to
        /// ExecuteService.
        /// </summary>
        bool canExit = true;

        /// <summary>
        /// The provider holds nothing per subscriber, so nothing is released here.
        /// </summary>
        public void AllSubscriberReleased(int serviceId, int instance)
        {

        }

        /// <summary>
        /// List services are not supported; the call reports Error and changes nothing.
        /// </summary>
        public void ExecuteListService(int serviceId, int instance, int index, out ServiceStatus status)
        {
            status = ServiceStatus.Error;

        }

        /// <summary>
        /// Asks the GUI server, which must implement IAimViewerGuiServer, whether the application
        /// may exit. The answer is stored before FireChanged, so subscribers reacting to the change
        /// read the new value through IsSelected.
        /// </summary>
        public void ExecuteService(int serviceId, int instance, out ServiceStatus status)
        {
            status = ServiceStatus.Done;
            canExit = ((IAimViewerGuiServer)Parent.guiServer).CanExitApplication();
            Parent.FireChanged(Parent.ExitHandle);
        }

        /// <summary>
        /// Every query this provider does not support reports Error and returns a neutral value:
        /// black, 0, false, an empty string or null. Callers should check the status rather than
        /// the value.
        /// </summary>
        public System.Windows.Media.Color GetColor(int serviceId, int instance, out ServiceStatus status)
        {
            status = ServiceStatus.Error;
            return System.Windows.Media.Color.FromRgb(0, 0, 0);
        }

        public double GetDoubleValue(int serviceId, int instance, out ServiceStatus status)
        {
            status = ServiceStatus.Error;
            return 0d;
        }

        public Int32 GetIntValue(int serviceId, int instance, out ServiceStatus status)
        {
            status = ServiceStatus.Error;
            return 0;
        }

        public object GetInterface(int serviceId, int instance, out ServiceStatus status)
        {
            status = ServiceStatus.Error;
            return null;
        }

        public System.Windows.Media.Color GetListColor(int serviceId, int instance, int index, out ServiceStatus status)
        {
            status = ServiceStatus.Error;
            return System.Windows.Media.Color.FromRgb(0, 0, 0);

        }

        public Int32 GetListCount(int serviceId, int instance, out ServiceStatus status)
        {
            status = ServiceStatus.Error;
            return 0;
        }

        public double GetListDoubleValue(int serviceId, int instance, int index, out ServiceStatus status)
        {
            status = ServiceStatus.Error;
            return 0d;

        }

        public bool GetListEntrySelected(int serviceId, int instance, int index, out ServiceStatus status)
        {
            status = ServiceStatus.Error;
            return false;
        }

        public Int32 GetListIntValue(int serviceId, int instance, int index, out ServiceStatus status)
        {
            status = ServiceStatus.Error;
            return 0;
        }

        public Int32 GetListItem(int serviceId, int instance, int index, out ServiceStatus status)
        {
            status = ServiceStatus.Error;
            return 0;
        }

        public string GetListStringValue(int serviceId, int instance, int index, out ServiceStatus status)
        {
            status = ServiceStatus.Error;
            return "";
        }

        public double GetMaximum(int serviceId, int instance, out ServiceStatus status)
        {
            status = ServiceStatus.Error;
            return 0d;
        }

        public double GetMinimum(int serviceId, int instance, out ServiceStatus status)
        {
            status = ServiceStatus.Error;
            return 0d;
        }

        public string GetStringValue(int serviceId, int instance, out ServiceStatus status)
        {
            status = ServiceStatus.Error;
            return "";
        }

        public Int32 GetSubService(int serviceId, int instance, string serviceSubName, out ServiceStatus status)
        {
            status = ServiceStatus.Error;
            return 0;
        }

        public bool IsEnabled(int serviceId, int instance, out ServiceStatus status)
        {
            status = ServiceStatus.Error;
            return false;
        }

        /// <summary>
        /// Reports the stored exit permission with status Done. Before any ExecuteService call it
        /// returns true.
        /// </summary>
        public bool IsSelected(int serviceId, int instance, out ServiceStatus status)
        {
            status = ServiceStatus.Done;
            return canExit;
        }

        public bool IsVisible(int serviceId, int instance, out ServiceStatus status)
        {
            status = ServiceStatus.Error;
            return false;
        }

        public void RequestForProvider(int serviceId, int instance, string service, out ServiceStatus status)
        {
            status = ServiceStatus.Error;

        }

        /// <summary>
        /// All setters are unsupported; each reports Error and leaves canExit untouched.
        /// </summary>
        public void SetColor(int serviceId, int instance, System.Windows.Media.Color newval, out ServiceStatus status)
        {
            status = ServiceStatus.Error;

        }

        public void SetDoubleValue(int serviceId, int instance, double newval, out ServiceStatus status)
        {
            status = ServiceStatus.Error;

        }

        public void SetIntValue(int serviceId, int instance, int newval, out ServiceStatus status)
        {
            status = ServiceStatus.Error;

        }

        public void SetListDoubleValue(int serviceId, int instance, int index, double value, out ServiceStatus status)
        {
            status = ServiceStatus.Error;

        }

        public void SetListEntrySelected(int serviceId, int instance, int index, out ServiceStatus status)
        {
            status = ServiceStatus.Error;

        }

        public void SetListLongValue(int serviceId, int instance, int index, long value, out ServiceStatus status)
        {
            status = ServiceStatus.Error;

        }

        public void SetStringValue(int serviceId, int instance, string newval, out ServiceStatus status)
        {
            status = ServiceStatus.Error;

        }
    }
}
