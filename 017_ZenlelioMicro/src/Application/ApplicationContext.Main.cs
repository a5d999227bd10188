/*
 * The application object of the acquisition program: the one instance that the screens, editions
 * and view models reach through Current (null while no such program runs, e.g. in the service or
 * a converter). It says whether the program is initialized and whether it works with a device
 * manager, keeps the device manager profile that the edition chose, ticks a scheduler that views
 * poll, shows windows and wizards by the key of their Window/Wizard plug-in attribute, and tells
 * its listeners when the program closes and when a wizard has closed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Application
{
    public partial class ApplicationContext
    {
        /// <summary>
        /// Contract names of the plug-in attributes that mark windows and wizards.
        /// </summary>
        private const string WindowContractName = "Zenlelio.Micro.Reflection.WindowAttribute";
        private const string WizardContractName = "Zenlelio.Micro.Reflection.WizardAttribute";

        private static ApplicationContext current;

        private readonly DispatcherTimer scheduler = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };

        private Action<IXStorage> newMicroscopeConfigurationHandler;

        /// <summary>
        /// Creates the application object; the program creates one, which is Current from then on.
        /// </summary>
        public ApplicationContext()
        {
            current = this;
            this.InitializeTransactionDesigner();
        }

        /// <summary>
        /// Raised before the program closes; setting Cancel keeps it open.
        /// </summary>
        public event CancelEventHandler OnClosing;

        /// <summary>
        /// Raised when the program has decided to close.
        /// </summary>
        public event EventHandler BeginExit;

        /// <summary>
        /// Raised when a wizard that ShowWizard opened has finished or was canceled.
        /// </summary>
        public event EventHandler<WizardClosedEventArgs> WizardClosed;

        /// <summary>
        /// Gets the application object of the running program; null when none runs.
        /// </summary>
        public static ApplicationContext Current
        {
            get { return current; }
        }

        /// <summary>
        /// Gets the full path of the running program.
        /// </summary>
        public static string ProgramFullName
        {
            get { return (Assembly.GetEntryAssembly() ?? typeof(ApplicationContext).Assembly).Location; }
        }

        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Gets whether the program works with a device manager (UseDevices).
        /// </summary>
        public bool IsDeviceManagerAvailable { get; private set; }

        /// <summary>
        /// Gets the profile that the device manager is started with; null without devices.
        /// </summary>
        public DeviceManagerServiceProfile DeviceManagerProfile { get; private set; }

        /// <summary>
        /// Gets the timer that ticks while the program runs, for views that refresh themselves.
        /// </summary>
        public DispatcherTimer Scheduler
        {
            get { return this.scheduler; }
        }

        /// <summary>
        /// Shows the window whose Window plug-in attribute has the given key: as a dialog when the
        /// attribute says modal. Nothing happens when no window has that key.
        /// </summary>
        public static void ShowWindow(string key)
        {
            Attribute attribute;
            Type type = FindPlugIn(WindowContractName, key, out attribute);
            if (type == null)
            {
                return;
            }

            Window window = Activator.CreateInstance(type) as Window;
            if (window == null)
            {
                return;
            }

            if (System.Windows.Application.Current != null && System.Windows.Application.Current.MainWindow != window)
            {
                window.Owner = System.Windows.Application.Current.MainWindow;
            }

            PropertyInfo modal = attribute.GetType().GetProperty("Modal");
            if (modal != null && (bool)modal.GetValue(attribute, null))
            {
                window.ShowDialog();
            }
            else
            {
                window.Show();
            }
        }

        /// <summary>
        /// Marks the program as initialized and starts the scheduler.
        /// </summary>
        public void Initialize()
        {
            this.IsInitialized = true;
            this.scheduler.Start();
        }

        /// <summary>
        /// Closes the program unless a listener of OnClosing cancels; returns whether it closes.
        /// </summary>
        public bool Exit()
        {
            CancelEventArgs closing = new CancelEventArgs();
            CancelEventHandler closingHandler = this.OnClosing;
            if (closingHandler != null)
            {
                closingHandler(this, closing);
            }

            if (closing.Cancel)
            {
                return false;
            }

            EventHandler exitHandler = this.BeginExit;
            if (exitHandler != null)
            {
                exitHandler(this, EventArgs.Empty);
            }

            this.scheduler.Stop();
            this.DisposeTransactionDesigner();
            this.IsInitialized = false;
            if (current == this)
            {
                current = null;
            }

            return true;
        }

        /// <summary>
        /// Switches the device manager on (with the profile's hardware managers and experiment
        /// controllers) or off.
        /// </summary>
        public void UseDevices(bool useDevices, DeviceManagerServiceProfile profile)
        {
            this.UseDevices(useDevices, profile, null);
        }

        /// <summary>
        /// Switches the device manager on or off; each microscope configuration that the device
        /// manager loads passes the handler first (OnNewMicroscopeConfiguration).
        /// </summary>
        public void UseDevices(bool useDevices, DeviceManagerServiceProfile profile, Action<IXStorage> newMicroscopeConfigurationHandler)
        {
            this.IsDeviceManagerAvailable = useDevices;
            this.DeviceManagerProfile = useDevices ? profile : null;
            this.newMicroscopeConfigurationHandler = useDevices ? newMicroscopeConfigurationHandler : null;
        }

        /// <summary>
        /// Hands a microscope configuration that the device manager has loaded to the handler that
        /// UseDevices was given, which may change it before it is used.
        /// </summary>
        public void OnNewMicroscopeConfiguration(IXStorage configuration)
        {
            if (configuration != null && this.newMicroscopeConfigurationHandler != null)
            {
                this.newMicroscopeConfigurationHandler(configuration);
            }
        }

        public void ShowWizard(string key)
        {
            this.ShowWizard(key, null);
        }

        /// <summary>
        /// Starts the wizard whose Wizard plug-in attribute has the given key with the caller's
        /// data, and shows its main control in a window while it runs. A wizard whose
        /// initialization asks its caller to stop is not shown; its message is.
        /// </summary>
        public void ShowWizard(string key, object customData)
        {
            Attribute attribute;
            Type type = FindPlugIn(WizardContractName, key, out attribute);
            if (type == null)
            {
                return;
            }

            WizardBase wizard = (WizardBase)Activator.CreateInstance(type);
            InitializeWizardResult result = wizard.Initialize(customData);
            if (!wizard.IsInitialized)
            {
                if (!string.IsNullOrEmpty(result.Message))
                {
                    MessageBox.Show(result.Message, wizard.Title);
                }

                return;
            }

            Window window = new Window { Title = wizard.Title, DataContext = wizard };
            if (wizard.MainControl != null)
            {
                window.Content = Activator.CreateInstance(wizard.MainControl);
            }

            if (System.Windows.Application.Current != null)
            {
                window.Owner = System.Windows.Application.Current.MainWindow;
            }

            window.Closing += (sender, e) => e.Cancel = !wizard.IsClosed && !wizard.CancelWizard();
            wizard.Closed += (sender, e) =>
            {
                if (window.IsVisible)
                {
                    window.Close();
                }

                EventHandler<WizardClosedEventArgs> handler = this.WizardClosed;
                if (handler != null)
                {
                    handler(this, e);
                }
            };
            window.Show();
        }

        partial void InitializeTransactionDesigner();

        partial void DisposeTransactionDesigner();

        /// <summary>
        /// The class among the loaded assemblies that carries a plug-in attribute of the given
        /// contract with the given key.
        /// </summary>
        private static Type FindPlugIn(string contractName, string key, out Attribute attribute)
        {
            attribute = null;
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }

            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (Type type in GetLoadableTypes(assembly))
                {
                    foreach (PlugInAttribute plugIn in type.GetCustomAttributes(typeof(PlugInAttribute), false))
                    {
                        if (plugIn.ContractName == contractName && plugIn.IsOfKey(key))
                        {
                            attribute = plugIn;
                            return type;
                        }
                    }
                }
            }

            return null;
        }

        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                List<Type> loaded = new List<Type>();
                foreach (Type type in e.Types)
                {
                    if (type != null)
                    {
                        loaded.Add(type);
                    }
                }

                return loaded;
            }
        }
    }
}
