/*
 * Serves as the shared context of a WPF application: it lays out its folders, loads options,
 * profile, modules and UI configuration from XML files, registers commands and themes, and answers
 * command requests from every window. InitializeCore must run first, inside a running Application,
 * because it fills the folder table, subscribes to Application.Exit and registers class command
 * bindings on Window. Commands flow from UIConfiguration into RoutedCommands and
 * RoutedCommandBindings. The CanExecute and Executed requests of every Window then return to
 * CanExecuteCommand and CommandExecuted, which run an ICommand parameter, ask the UI service
 * provider for a bound key, or fall back to the virtual DoCanExecuteCommand and DoExecuteCommand.
 * The object namespace is the data context handed to windows opened by ShowWindow, and keys it
 * cannot find are resolved in DoGetDataContext. When the application exits, Uninitialize saves
 * options, profile, disabled modules and indexed names.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Globalization;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Resources;
using Microsoft.Win32;

using Zenlelio.Micro.Core;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Interface;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.BusinessObjects;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.UI.Configuration;
using Zenlelio.Micro.UI.Service;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.App
{
    using Application = System.Windows.Application;

    /// <summary>
    /// Its only constructor is protected, so instances come from subclasses, and the constructor
    /// reads Application.Current, so an Application must exist before one is created.
    /// </summary>
    public class ZisApplicationContext
    {
        /// <summary>
        /// A command whose parameter is itself an ICommand: CanExecuteCommand and CommandExecuted
        /// call that parameter's CanExecute(null) and Execute(null) directly. RegisterCommands
        /// binds it on every Window.
        /// </summary>
        public static RoutedCommand ExecuteCommand = new RoutedCommand("ExecuteCommand", typeof(Window));

        /// <summary>
        /// InitializeCore raises these in this order: OptionsLoaded once the options files load
        /// without an exception, BeginStartup after all configuration is loaded, and
        /// StartupCompleted at its very end. MainWindowCompleted comes from MainWindowInitialized,
        /// and BeginExit and ExitCompleted bracket Uninitialize when the application exits.
        /// </summary>
        public event EventHandler BeginStartup;
        public event EventHandler StartupCompleted;
        public event EventHandler OptionsLoaded;
        public event EventHandler MainWindowCompleted;
        public event EventHandler BeginExit;
        public event EventHandler ExitCompleted;
        /// <summary>
        /// DoGetDataContext raises this when the object namespace asks for a context key, so that
        /// subscribers can register the object before the attribute lookup runs.
        /// </summary>
        public event RequestDataContextEventHandler RequestDataContext;

        /// <summary>
        /// Lets ShowThreadError pass ShowError to Dispatcher.Invoke.
        /// </summary>
        public delegate void ShowErrorDelegate(Exception e);

        private ThemeCollection themes = new ThemeCollection();
        protected ZisUIServiceDistributor serviceDistributor = new ZisUIServiceDistributor();
        protected UIConfiguration uiconfiguration = new UIConfiguration();
        private Profile profile = new Profile();
        private Profile currentUserProfile = new Profile();
        private Options options = new Options();
        private Modules modules = new Modules();
        private AssemblyAttributeReflector assemblyAttributeReflector = new AssemblyAttributeReflector();
        private ObjectNamespace objectNamespace = new ObjectNamespace();
        private TypesCollection dataContextAttributesCollection = null;
        protected RoutedCommandMap routedCommands = null;
        protected RoutedCommandBindingMap routedCommandBindings = null;
        private IndexedNamesCollection indexedNamesCollection = null;
        /// <summary>
        /// GetCommandLineOptions fills this with "name=value" arguments, both parts lowercased.
        /// </summary>
        private StringDictionary commandLineOptions = new StringDictionary();

        /// <summary>
        /// Indexed by (int)SpecialFolderId; InitializeCore fills only some slots, and GetFolderPath
        /// maps the null ones to the root path.
        /// </summary>
        protected string[] specialFolderPaths = new string[39];

        /// <summary>
        /// Becomes the last folder of the per-user and all-users paths; InitializeCore overwrites
        /// it with its appKey.
        /// </summary>
        protected string key = "App";
        protected string companyName = "CalraLin";
        /// <summary>
        /// Names the active profile folder, Profiles\&lt;userId&gt;, under the per-user application
        /// data folder.
        /// </summary>
        protected string userId = "Default";

        /// <summary>
        /// Built on first access of ApplicationGlobalResources and reused by every later
        /// SetApplicationResources call.
        /// </summary>
        private ResourceDictionary applicationGlobalResources = null;
        /// <summary>
        /// The resources the Application had at construction, kept because SetApplicationResources
        /// later replaces Application.Current.Resources.
        /// </summary>
        private ResourceDictionary applicationOriginalResources = null;

        private ZisApplicationInfo applicationInfo = null;
        private ZisSystemInfo systemInfo = null;
        private ZisHardwareInfo hardwareInfo = null;
        private ColorTable colorTable = null;
        private DocumentManager documentManager = null;

        /// <summary>
        /// Holds the full form of the path given to InitializeCore; it stays null until then.
        /// </summary>
        protected string rootPath = null;

        protected ZisApplicationContext()
        {
            // This must happen before SetApplicationResources swaps the dictionary, or the
            // original entries would be lost from the merged global set.
            this.applicationOriginalResources = Application.Current.Resources;
        }

        public StringDictionary CommandLineOptions
        {
            get
            {
                return this.commandLineOptions;
            }
        }

        public ObjectNamespace ObjectNamespace
        {
            get
            {
                return this.objectNamespace;
            }
        }

        /// <summary>
        /// Copies the user profile settings into the main window when it implements IZisMainWindow,
        /// then tells subscribers that the main window is ready.
        /// </summary>
        public virtual void MainWindowInitialized()
        {
            if (Application.Current.MainWindow is IZisMainWindow)
            {
                (Application.Current.MainWindow as IZisMainWindow).AllSettingsFromUserProfile();
            }

            if (this.MainWindowCompleted != null)
            {
                this.MainWindowCompleted(this, new EventArgs());
            }
        }

        /// <summary>
        /// Setting Handled keeps the dispatcher from ending the application, so after the message
        /// box the program goes on running.
        /// </summary>
        protected void ExceptionHandler(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            ZisApplicationContext.ShowError(e.Exception);
            e.Handled = true;
        }

        /// <summary>
        /// Runs on Application.Exit, which InitializeCore subscribes to: subscribers see BeginExit
        /// while the state is still unsaved and ExitCompleted after Uninitialize has saved it.
        /// </summary>
        protected void ExitHandler(object sender, ExitEventArgs e)
        {
            if (this.BeginExit != null)
            {
                this.BeginExit(this, e);
            }

            this.Uninitialize();

            if (this.ExitCompleted != null)
            {
                this.ExitCompleted(this, e);
            }
        }

        //
        // Shows an error from a different thread
        //
        public static void ShowThreadError(Exception e)
        {
            // Dispatcher.Invoke is synchronous, so the calling thread waits until the user
            // dismisses the modal message box on the UI thread.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new ShowErrorDelegate(ShowError), e);
        }

        //
        // Shows an error
        //
        public static void ShowError(Exception e)
        {
            // The main window title names the caption when one exists; before a main window is
            // set, the fixed text is used. The box shows message and stack trace.
            string title = "ZisApplication";

            if (Application.Current.MainWindow != null)
            {
                title = Application.Current.MainWindow.Title;
            }

            MessageBox.Show(e.Message + "\n" + e.StackTrace, "Unhandled exception in " + title);
        }

        public ZisUIServiceDistributor ServiceDistributor
        {
            get
            {
                return this.serviceDistributor;
            }
        }

        //
        // Keys for router events
        //
        public RoutedCommandMap RoutedCommands
        {
            // Created on first use, so AddCommands and the command handlers always get a map even
            // before InitializeCore runs.
            get
            {
                if (this.routedCommands == null)
                {
                    this.routedCommands = new RoutedCommandMap();
                }

                return this.routedCommands;
            }
        }

        public RoutedCommandBindingMap RoutedCommandBindings
        {
            // Maps a parameter binding name to its command; the handlers use GetString for the
            // reverse lookup from a command to that name.
            get
            {
                if (this.routedCommandBindings == null)
                {
                    this.routedCommandBindings = new RoutedCommandBindingMap();
                }

                return this.routedCommandBindings;
            }
        }

        /// <summary>
        /// Rebuilds the command map from the UI configuration: each configured command becomes a
        /// new RoutedCommand keyed by its Key. It gets a class binding and a parameter binding
        /// entry only when ParameterBinding is set, and an input gesture only when KeyGesture
        /// parses.
        /// </summary>
        public void AddCommands(RoutedCommandMap routedCommands, UIConfiguration uiConfiguration)
        {
            // Every call starts from an empty map and new RoutedCommand objects, so commands taken
            // from an earlier call are no longer the ones stored here.
            routedCommands.Clear();

            foreach (UICommand command in uiConfiguration.Commands)
            {
                RoutedCommand uiCommand = null;

                if (uiCommand == null)
                {
                    // ZisApplication is given as owner type; the command is still looked up by its
                    // Key string through the map.
                    uiCommand = new RoutedCommand(command.Key, typeof(ZisApplication));
                }

                // Commands with a parameter binding are answered by the UI service provider, so
                // they need the class binding here; others rely on the bindings in
                // RegisterCommands.
                if (!string.IsNullOrEmpty(command.ParameterBinding))
                {
                    this.RegisterClassCommandBinding(uiCommand);

                    string parameterBinding = command.ParameterBinding;
                    // Trim strips all leading and trailing brackets, so "[Live]" is stored as
                    // "Live", the key later passed to the service instance.
                    parameterBinding = parameterBinding.Trim(new char[] { '[', ']' });
                    this.RoutedCommandBindings[parameterBinding] = uiCommand;
                }

                //
                // Input binding
                //
                if (!string.IsNullOrEmpty(command.KeyGesture))
                {
                    KeyGestureValueSerializer keyGestureValueSerializer = new KeyGestureValueSerializer();
                    // The serializer parses text such as "Ctrl+O"; text that yields no KeyGesture
                    // leaves the command without a gesture.
                    KeyGesture gesture = keyGestureValueSerializer.ConvertFromString(command.KeyGesture, null) as KeyGesture;
                    if (gesture != null)
                    {
                        // The parsed gesture replaces any earlier one, so each command carries at
                        // most the one gesture from the configuration.
                        uiCommand.InputGestures.Clear();
                        uiCommand.InputGestures.Add(gesture);
                    }
                }

                //
                // We always (re)-add the current command
                //
                routedCommands[command.Key] = uiCommand;
            }
        }

        internal void RegisterCommands()
        {
            // Needs the UI configuration loaded, since its Commands list is the source of the map.
            // The three extra bindings cover commands that have no parameter binding.
            this.AddCommands(this.RoutedCommands, this.UIConfiguration);
            this.RegisterClassCommandBinding("ApplicationExit");
            this.RegisterClassCommandBinding("ToolsCustomize");
            this.RegisterClassCommandBinding(ZisApplicationContext.ExecuteCommand);
        }

        protected void RegisterClassCommandBinding(string command)
        {
            // If the map yields null for the name, the ICommand overload below returns without
            // registering anything.
            this.RegisterClassCommandBinding(this.RoutedCommands[command]);
        }

        protected void RegisterClassCommandBinding(ICommand command)
        {
            if (command == null)
            {
                return;
            }

            // Both handlers point back to this context, so one binding serves every window.
            CommandBinding commandBinding = new CommandBinding(command);
            commandBinding.Executed += new ExecutedRoutedEventHandler(this.CommandExecuted);
            commandBinding.CanExecute += new CanExecuteRoutedEventHandler(this.CanExecuteCommand);

            // A class binding on Window applies to every Window instance, the main window and
            // those from ShowWindow alike.
            CommandManager.RegisterClassCommandBinding(typeof(Window), commandBinding);
        }

        //
        // Query if there is an implementation for this command
        // and check if this command could be executed.
        // Checks first if the parameter (command) implements ICommand (which means
        // that this parameter could be executed directly), then check routed command and
        // tries to find the key, by using the command's parameter binding. With the found
        // key the UI.UIServiceInstance will be asked to create a new UI.UIServiceProvider
        // object and this provider will be asked if the command could be executed.
        // ATTENTION: There are some special commands, like CancelChanges that are executed
        // by the business layer and do not need to be implemented in the client application.
        // These commands will not be checked here against the UI service provider (which does
        // not exist)
        //
        public void CanExecuteCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            bool handled = false;

            ICommand command = e.Parameter as ICommand;

            if (command != null)
            {
                handled = command.CanExecute(null);
            }
            else
            {
                RoutedCommand routedCommand = e.Command as RoutedCommand;

                // For a command built from "[Live]" this returns "Live"; an empty result means the
                // command has no service binding and the default handlers decide.
                string parameterBindingString = this.RoutedCommandBindings.GetString(routedCommand);

                if (!string.IsNullOrEmpty(parameterBindingString))
                {
                    // Only the service instance at index 0 is consulted, and its provider for the
                    // bound name decides; if any link is missing, handled stays false.
                    if (this.ServiceDistributor.GetServiceInstance(0) != null)
                    {
                        ZisUIServiceInstance instance = this.ServiceDistributor.GetServiceInstance(0).ObjectInstance as ZisUIServiceInstance;
                        if (instance != null)
                        {
                            ZisUiServiceProviderProxy provider = instance[parameterBindingString];
                            if (provider != null)
                            {
                                handled = provider.CanExecute(e.Parameter);
                            }
                        }
                    }
                }
                else
                {
                    // The map's key for the command wins over the command's own Name, so
                    // DoCanExecuteCommand sees the configured key.
                    string commandKey = routedCommand.Name;
                    string commandKeyMap = this.RoutedCommands.GetString(routedCommand);
                    if (!string.IsNullOrEmpty(commandKeyMap))
                    {
                        commandKey = commandKeyMap;
                    }

                    this.DoCanExecuteCommand(commandKey, ref handled);
                }
            }

            // When no branch set handled, the command is disabled.
            e.CanExecute = handled;
        }

        //
        // Query if there is an implementation for this command
        // and execute this command
        // Checks first if the parameter (command) implements ICommand (which means
        // that this parameter will be executed directly), then check routed command and
        // tries to find the key, by using the command's parameter binding. With the found
        // key the UI.UIServiceInstance will be asked to create a new UI.UIServiceProvider
        // object and this provider will be asked.
        // ATTENTION: There are some special commands, like CancelChanges that are executed
        // by the business layer and do not need to be implemented in the client application.
        // These commands will not be executed here against the UI service provider (which does
        // not exist)
        //
        public void CommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            bool handled = false;

            ICommand command = e.Parameter as ICommand;

            if (command != null)
            {
                command.Execute(null);
                // A directly run ICommand always counts as handled, whatever it did.
                handled = true;
            }
            else
            {
                RoutedCommand routedCommand = e.Command as RoutedCommand;

                string parameterBindingString = this.RoutedCommandBindings.GetString(routedCommand);

                if (!string.IsNullOrEmpty(parameterBindingString))
                {
                    if (this.ServiceDistributor.GetServiceInstance(0) != null)
                    {
                        ZisUIServiceInstance instance = this.ServiceDistributor.GetServiceInstance(0).ObjectInstance as ZisUIServiceInstance;
                        if (instance != null)
                        {
                            ZisUiServiceProviderProxy provider = instance[parameterBindingString];
                            if (provider != null)
                            {
                                handled = true;
                                // handled is set before Execute, so the routed event is marked
                                // handled even if Execute throws.
                                provider.Execute(e.Parameter);
                            }
                        }
                    }
                }
                else
                {
                    string commandKey = routedCommand.Name;
                    // Same key lookup as in CanExecuteCommand, so the execute path reaches the
                    // same key as the enable check.
                    string commandKeyMap= this.RoutedCommands.GetString(routedCommand);
                    if (!string.IsNullOrEmpty(commandKeyMap))
                    {
                        commandKey = commandKeyMap;
                    }

                    this.DoExecuteCommand(commandKey, ref handled);
                }
            }

            // When nothing handled the command, the routed event keeps travelling to other
            // handlers.
            e.Handled = handled;
        }

        //
        // Default implementations of application commands
        //
        public virtual void DoCanExecuteCommand(string key, ref bool handled)
        {
            // Keys are compared without regard to case, and unknown keys stay false; subclasses
            // that override can call this base for the keys listed here.
            handled = false;

            if (string.Compare(key, "ApplicationExit", true) == 0)
            {
                handled = true;
            }
            else if (string.Compare(key, "WindowClose", true) == 0)
            {
                // WindowClose and WindowCloseAll are enabled only while at least one document is
                // open.
                if (this.DocumentManager.OpenDocuments.Count > 0)
                {
                    handled = true;
                }
            }
            else if (string.Compare(key, "WindowCloseAll", true) == 0)
            {
                if (this.DocumentManager.OpenDocuments.Count > 0)
                {
                    handled = true;
                }
            }
            else if (string.Compare(key, "AcquisitionLive", true) == 0)
            {
                handled = true;
            }
            else if (string.Compare(key, "ToolsCustomize", true) == 0)
            {
                handled = true;
            }
        }

        public virtual void DoExecuteCommand(string key, ref bool handled)
        {
            handled = false;

            if (string.Compare(key, "ApplicationExit", true) == 0)
            {
                handled = true;
                this.ShutDown();
            }
            else if (string.Compare(key, "WindowClose", true) == 0)
            {
                handled = true;

                // The current item of the default view of the displayed containers is the document
                // to close; if that view or item is missing, nothing is removed.
                ICollectionView view = CollectionViewSource.GetDefaultView(this.DocumentManager.DocumentDisplay.CurrentDocumentContainerCollection);
                if (view != null)
                {
                    DocumentContainer documentContainer = view.CurrentItem as DocumentContainer;
                    if (documentContainer != null)
                    {
                        this.DocumentManager.OpenDocuments.Remove(documentContainer.Document);
                    }
                }
            }
            else if (string.Compare(key, "WindowCloseAll", true) == 0)
            {
                handled = true;

                //
                // Unregister data
                //
                foreach (object o in this.DocumentManager.OpenDocuments)
                {
                    // Documents that are IDisposable are released before the list is cleared,
                    // because after Clear they can no longer be reached here.
                    IDisposable disposable = o as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }

                this.DocumentManager.OpenDocuments.Clear();

                // 
                // for doc rendertargets
                //
                GC.Collect();
            }
            else if (string.Compare(key, "AcquisitionLive", true) == 0)
            {
                handled = true;
                // Both keys open windows defined in the UI configuration under these names, so a
                // configuration without them makes the commands do nothing.
                this.ShowWindow("Live");
            }
            else if (string.Compare(key, "ToolsCustomize", true) == 0)
            {
                handled = true;
                this.ShowWindow("Customize");
            }
        }


        /// <summary>
        /// Opens a window described by the UI configuration by putting its Source content into a
        /// new frame window. An optional "__N" suffix picks an instance number, single-instance
        /// windows that are already open are toggled instead of created, and any failed lookup ends
        /// the call quietly.
        /// </summary>
        public void ShowWindow(string uiWindowKey)
        {
            if (string.IsNullOrEmpty(uiWindowKey))
            {
                return;
            }

            int instanceId = 0;

            // For "Live__2" the text after the last "__" is "2", so instanceId becomes 2 and the
            // key becomes "Live". If the suffix is not a number, the key keeps it and instanceId
            // stays 0.
            int delimiterPosition = uiWindowKey.LastIndexOf("__");
            if (delimiterPosition > -1)
            {
                string instanceString = uiWindowKey.Substring(delimiterPosition + 2);

                int instance;
                // A fixed culture makes the parse of the suffix independent of the user's number
                // format.
                CultureInfo cultureMessage = new CultureInfo("en-US");
                if (int.TryParse(instanceString, NumberStyles.Float, cultureMessage, out instance))
                {
                    instanceId = instance;

                    uiWindowKey = uiWindowKey.Substring(0, delimiterPosition);
                }
            }

            UIWindowCollection windows = this.UIConfiguration.Windows;
            if (windows == null)
            {
                return;
            }

            // Each failed lookup, from a missing window list to an empty Source, returns without
            // any message.
            if (!windows.Contains(uiWindowKey))
            {
                return;
            }

            UIWindow uiWindow = windows[uiWindowKey];
            if (uiWindow == null)
            {
                return;
            }

            if (uiWindow.Source == null || uiWindow.Source.Length < 1)
            {
                return;
            }

            // Windows are matched by their IZisUIObject key, ignoring case; a visible match is
            // hidden and a hidden one shown, so the command toggles rather than creating a second
            // copy.
            if (uiWindow.AllowMultipleInstances == false)
            {
                foreach (Window window in Application.Current.Windows)
                {
                    IZisUIObject uiWindowObject = window as IZisUIObject;
                    if (uiWindowObject != null && string.Compare(uiWindowObject.Key, uiWindowKey, true) == 0)
                    {
                        if (window.Visibility == Visibility.Visible)
                        {
                            window.Hide();
                        }
                        else
                        {
                            window.Show();
                        }

                        return;
                    }
                }
            }

            // The frame is created by type name; if that yields no Window, nothing opens.
            Window newWindow = Zenlelio.Micro.Utilities.Helpers.ObjectFromString("Zenlelio.Micro.Controls", "Zenlelio.Micro.Controls.WindowFrame") as Window;
            if (newWindow == null)
            {
                return;
            }

            string key = uiWindow.Key;
            int instanceCounter;

            // Only multi-instance windows get a "__N" key; for single-instance windows any parsed
            // instance number is ignored.
            if (uiWindow.AllowMultipleInstances == true)
            {
                instanceCounter = 1;

                if (instanceId < 1)
                {
                    //
                    // Search for empty instance key
                    //
                    var counter = 0;
                    // Tries 1, 2, 3 and so on: with windows "Live__1" and "Live__2" open, the
                    // first free number is 3 and the key becomes "Live__3".
                    do
                    {
                        bool instanceFound = false;

                        counter++;
                        string instanceKey = key + "__" + counter;
                        foreach (Window window in Application.Current.Windows)
                        {
                            IZisUIObject uiWindowObject = window as IZisUIObject;
                            if (uiWindowObject != null && !string.IsNullOrEmpty(uiWindowObject.Key))
                            {
                                // Only the first instanceKey.Length characters are compared, so
                                // any window key that starts with the candidate marks that number
                                // as used.
                                if (string.Compare(uiWindowObject.Key, 0, instanceKey, 0, instanceKey.Length, true) == 0)
                                {
                                    instanceFound = true;
                                    break;
                                }
                            }
                        }

                        if (instanceFound == false)
                        {
                            instanceCounter = counter;
                            break;
                        }
                    }
                    while (true);
                }
                else
                {
                    // An explicit number is used as given, with no check for an open window
                    // already holding that key.
                    instanceCounter = instanceId;
                }

                key = key + "__" + instanceCounter;
            }

            IZisUIObject windowObject = newWindow as IZisUIObject;
            if (windowObject != null)
            {
                windowObject.Key = key;
            }

            // Owned by the main window, the new window stays above it and opens centred on it.
            newWindow.Owner = Application.Current.MainWindow;
            newWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // The content is built from the configured Source; the frame's own layout is replaced.
            newWindow.Content = Zenlelio.Micro.Utilities.Helpers.UIElementFromSource(uiWindow.Source);

            ContentControl contentControl = newWindow.Content as ContentControl;
            if (contentControl != null)
            {
                contentControl.Margin = new Thickness(5);
            }

            IZisUIObject contentObject = newWindow.Content as IZisUIObject;
            if (contentObject != null)
            {
                // The content key is the window key plus the content type name, for example
                // "Live__2__LiveView".
                contentObject.Key = key + "__" + contentObject.GetType().Name;
            }

            newWindow.Title = uiWindow.Header;

            newWindow.ResizeMode = uiWindow.ResizeMode;

            // If either size is set, both are assigned and sizing to content is turned off; with
            // both NaN the frame keeps its own sizing.
            if (!double.IsNaN(uiWindow.Width) || !double.IsNaN(uiWindow.Height))
            {
                newWindow.Width = uiWindow.Width;
                newWindow.Height = uiWindow.Height;
                newWindow.SizeToContent = SizeToContent.Manual;
            }

            // Bindings in the loaded content resolve against the shared object namespace, and its
            // keys such as "Application" or "StatusBar.UserName".
            newWindow.DataContext = this.objectNamespace;

            if (uiWindow.Modal)
            {
                // ShowDialog blocks here until the modal window closes.
                newWindow.ShowDialog();
            }
            else
            {
                newWindow.Show();
            }
        }

        public UIConfiguration UIConfiguration
        {
            get
            {
                return this.uiconfiguration;
            }
        }

        public Profile Profile
        {
            get
            {
                return this.profile;
            }
        }

        public Profile CurrentUserProfile
        {
            set
            {
                this.currentUserProfile = value;
            }

            get
            {
                return this.currentUserProfile;
            }
        }

        public Options Options
        {
            get
            {
                return this.options;
            }
        }

        public Modules Modules
        {
            get
            {
                return this.modules;
            }
        }

        public ThemeCollection Themes
        {
            get
            {
                return this.themes;
            }
        }

        public IndexedNamesCollection IndexedNames
        {
            get
            {
                if (this.indexedNamesCollection == null)
                {
                    // The one collection the documents name themselves from (ApplicationInfo.IndexedNames).
                    this.indexedNamesCollection = Zenlelio.Micro.ApplicationInfo.Instance.IndexedNames;
                }

                return this.indexedNamesCollection;
            }
        }

        public AssemblyAttributeReflector AssemblyAttributeReflector
        {
            get
            {
                return this.assemblyAttributeReflector;
            }
        }

        public TypesCollection DataContextEntryAttributes
        {
            get
            {
                return this.dataContextAttributesCollection;
            }
        }

        /// <summary>
        /// Merges, in this order, the Application resources captured in the constructor and two
        /// shared dictionaries created by type name. It is built once and reused.
        /// </summary>
        public ResourceDictionary ApplicationGlobalResources
        {
            get
            {
                if (this.applicationGlobalResources == null)
                {
                    ResourceDictionary stylesAndTemplates = Zenlelio.Micro.Utilities.Helpers.ObjectFromString("Zenlelio.Micro.Controls", "Zenlelio.Micro.Controls.SharedResources") as ResourceDictionary;
                    ResourceDictionary resourcesReferences = Zenlelio.Micro.Utilities.Helpers.ObjectFromString("Zenlelio.Micro.Resources", "Zenlelio.Micro.Resources.SharedResources") as ResourceDictionary;

                    this.applicationGlobalResources = new ResourceDictionary();
                    this.applicationGlobalResources.MergedDictionaries.Add(this.applicationOriginalResources);
                    this.applicationGlobalResources.MergedDictionaries.Add(stylesAndTemplates);
                    this.applicationGlobalResources.MergedDictionaries.Add(resourcesReferences);
                }

                return this.applicationGlobalResources;
            }
        }

        public virtual void Initialize(string rootPath)
        {
            // Both overloads forward to InitializeCore with a null parent; this one uses the
            // default key "App".
            this.InitializeCore(rootPath, "App", null);
        }

        public virtual void Initialize(string rootPath, string appKey)
        {
            this.InitializeCore(rootPath, appKey, null);
        }

        public string GetFolderPath(SpecialFolderId pathId)
        {
            // Any folder that was never assigned falls back to the root path. An id of 39 or more
            // is outside the array and throws.
            string path = this.specialFolderPaths[(int)pathId];
            if (path == null)
            {
                // Before InitializeCore runs, rootPath is null, so an unassigned slot yields null.
                path = this.rootPath;
            }
            return path;
        }

        public string RootPath
        {
            get
            {
                return this.rootPath;
            }
        }

        public string Key
        {
            get
            {
                return this.key;
            }
            set
            {
                this.key = value;
            }
        }

        public ZisApplicationInfo ApplicationInfo
        {
            get
            {
                // This and the next three properties create their object on first access and
                // return the same one afterwards.
                if (this.applicationInfo == null)
                {
                    this.applicationInfo = new ZisApplicationInfo();
                }

                return this.applicationInfo;
            }
        }

        public ZisSystemInfo SystemInfo
        {
            get
            {
                if (this.systemInfo == null)
                {
                    this.systemInfo = new ZisSystemInfo();
                }

                return this.systemInfo;
            }
        }

        public ZisHardwareInfo HardwareInfo
        {
            get
            {
                if (this.hardwareInfo == null)
                {
                    this.hardwareInfo = new ZisHardwareInfo();
                }

                return this.hardwareInfo;
            }
        }

        public ColorTable ColorTable
        {
            get
            {
                if (this.colorTable == null)
                {
                    this.colorTable = new ColorTable();
                }

                return this.colorTable;
            }
        }

        /// <summary>
        /// The view that a source of the UI configuration ("assembly;type") names, or null.
        /// </summary>
        public virtual object ResolveView(Zenlelio.Micro.Mvc.ViewRequest request)
        {
            return Zenlelio.Micro.Utilities.Helpers.ObjectFromSource(request.Source);
        }

        /// <summary>
        /// Runs the whole start-up in an order later steps rely on. It sets the key, parses the
        /// command line, builds the folder table and creates the active profile folder. It then
        /// loads options, profile, indexed names, modules and UI configuration, subscribes to exit,
        /// registers commands, sets up themes and registers the namespace objects.
        /// </summary>
        public virtual void InitializeCore(string rootPath, string appKey, object parent)
        {
            // Set first, because every per-user and all-users path below includes the key.
            this.key = appKey;

            // Hooked before any namespace use, so every unknown context key reaches
            // DoGetDataContext.
            this.objectNamespace.RequestDataContext += new RequestDataContextEventHandler(this.DoGetDataContext);

            // Parsed early, because the "config" option chooses the UI configuration file further
            // down.
            this.GetCommandLineOptions();

            // Per-user data lives in ApplicationData under companyName\key. With the default key
            // this becomes ...\CalraLin\App, and the active profile is
            // ...\CalraLin\App\Profiles\Default.
            string userData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            userData = Path.Combine(userData, this.companyName + "\\" + this.key);

            // Two levels above the root: a root of "C:\A\B\bin" gives "C:\A\system".
            string zisPath = Path.Combine(rootPath, "..\\..\\system");
            zisPath = Path.GetFullPath(zisPath);

            string userDocuments = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            userDocuments = Path.Combine(userDocuments, this.companyName);
            userDocuments = Path.Combine(userDocuments, this.key);

            string allUsersDocuments = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            allUsersDocuments = Path.Combine(allUsersDocuments, this.companyName);
            allUsersDocuments = Path.Combine(allUsersDocuments, this.key);

            // The field keeps the full path, while the slots below use rootPath as it was passed,
            // so they stay relative when it was relative.
            this.rootPath = Path.GetFullPath(rootPath);

            this.specialFolderPaths[(int)SpecialFolderId.ApplicationExecutingDirectory] = rootPath;
            this.specialFolderPaths[(int)SpecialFolderId.ApplicationData] = userData;
            this.specialFolderPaths[(int)SpecialFolderId.ApplicationDataProfiles] = Path.Combine(userData, "Profiles");
            this.specialFolderPaths[(int)SpecialFolderId.ApplicationDataTemplates] = Path.Combine(userData, "Templates");
            this.specialFolderPaths[(int)SpecialFolderId.ApplicationDataActiveProfile] = Path.Combine(userData, "Profiles\\" + this.userId);
            this.specialFolderPaths[(int)SpecialFolderId.Personal] = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            this.specialFolderPaths[(int)SpecialFolderId.Pictures] = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            //
            // root relative paths
            //
            this.specialFolderPaths[(int)SpecialFolderId.Program] = rootPath;
            this.specialFolderPaths[(int)SpecialFolderId.Plugins] = Path.Combine(rootPath, "0009");
            this.specialFolderPaths[(int)SpecialFolderId.System] = Path.Combine(rootPath, "0000");
            this.specialFolderPaths[(int)SpecialFolderId.Data] = Path.Combine(rootPath, "Data");
            this.specialFolderPaths[(int)SpecialFolderId.Templates] = Path.Combine(rootPath, "Templates");
            //
            // zis system relative paths
            //
            this.specialFolderPaths[(int)SpecialFolderId.SystemExecutingDirectory] = zisPath;
            this.specialFolderPaths[(int)SpecialFolderId.SystemPlugins] = Path.Combine(zisPath, "0009");
            this.specialFolderPaths[(int)SpecialFolderId.SystemSystem] = Path.Combine(zisPath, "0000");
            this.specialFolderPaths[(int)SpecialFolderId.SystemResources] = Path.Combine(zisPath, "Resource");
            this.specialFolderPaths[(int)SpecialFolderId.SystemData] = Path.Combine(zisPath, "Data");
            this.specialFolderPaths[(int)SpecialFolderId.SystemTemplates] = Path.Combine(zisPath, "Templates");
            //
            // All users special folder paths
            //
            this.specialFolderPaths[(int)SpecialFolderId.AllUserDocumentsData] = Path.Combine(allUsersDocuments, "Data");
            this.specialFolderPaths[(int)SpecialFolderId.AllUserDocumentsTemplates] = Path.Combine(allUsersDocuments, "Templates");
            //
            // User special folder paths
            //
            this.specialFolderPaths[(int)SpecialFolderId.DocumentsData] = Path.Combine(userDocuments, "Data");
            this.specialFolderPaths[(int)SpecialFolderId.DocumentsTemplates] = Path.Combine(userDocuments, "Templates");


            //
            // Create directories
            //
            this.InternalCreateDirectory(SpecialFolderId.ApplicationDataActiveProfile);

            //
            // Load application settings
            //
            try
            {
                // The active profile folder is created just before this block, so the per-user
                // files named here have an existing folder.
                string localOptionsFile = Path.Combine(this.GetFolderPath(SpecialFolderId.Program), "LocalOptions.xml");
                string optionsFile = Path.Combine(this.GetFolderPath(SpecialFolderId.Program), "Options.xml");
                string userOptionsFile = Path.Combine(this.GetFolderPath(SpecialFolderId.ApplicationDataActiveProfile), "Options.xml");

                // Failures are only traced: if loading throws, OptionsLoaded is not raised and
                // start-up continues with the options as they are.
                this.Options.Load(localOptionsFile, optionsFile, userOptionsFile);

                if (this.OptionsLoaded != null)
                {
                    this.OptionsLoaded(this, new EventArgs());
                }
            }
            catch (Exception e)
            {
                ZisTracer.WriteLine(e.Message);
            }

            //
            // Load user profile
            //
            this.Profile.Load(Path.Combine(this.GetFolderPath(SpecialFolderId.ApplicationDataActiveProfile), "Profile.xml"));

            //
            // Open the naming categories (their counters are kept in the active profile)
            //
            foreach (System.Reflection.FieldInfo category in typeof(IndexedNameConstants).GetFields())
            {
                // GetFields returns the public fields, and each is read with a null target and
                // cast to string, so every public field there must be a static string.
                this.IndexedNames.Open((string)category.GetValue(null));
            }

            //
            // Enable/Diabled modules
            //
            this.modules.Load(Path.Combine(this.GetFolderPath(SpecialFolderId.Program), "Modules"),
                Path.Combine(this.GetFolderPath(SpecialFolderId.ApplicationDataActiveProfile), "DisabledModules.xml"));

            //
            // Load UI configuration
            //
            try
            {
                // The option supplies the file name, with "UIConfiguration.xml" as default; a
                // "config" argument overrides both.
                string uiConfigFileName = this.Options.GetOption("UIConfigurationFile", "UIConfiguration.xml");
                if (this.commandLineOptions.ContainsKey("config"))
                {
                    // The value was lowercased when the command line was parsed, so
                    // "config=Alt.xml" yields "alt.xml".
                    uiConfigFileName = this.commandLineOptions["config"];
                }
                // The program file is paired with the user's copy in the active profile; a load
                // failure is only traced, leaving commands and windows unconfigured.
                this.UIConfiguration.Load(Path.Combine(this.GetFolderPath(SpecialFolderId.Program), uiConfigFileName),
                    Path.Combine(this.GetFolderPath(SpecialFolderId.ApplicationDataActiveProfile), "UIConfiguration.xml"));
            }
            catch (Exception e)
            {
                ZisTracer.WriteLine(e.Message);
            }

            //
            // Register exit handler
            //
            Application.Current.Exit += new ExitEventHandler(this.ExitHandler);

            //
            // Initialized
            //
            if (this.BeginStartup != null)
            {
                // Subscribers run with options, profile, modules and UI configuration loaded, but
                // before commands, themes and namespace objects exist.
                this.BeginStartup(this, new EventArgs());
            }

            //
            // Register commands
            //
            this.RegisterCommands();

            //
            // Setup themes
            //
            ResourceDictionary standardResources = Zenlelio.Micro.Utilities.Helpers.ObjectFromString("Zenlelio.Micro.Controls", "Zenlelio.Micro.Resources.Themes.StandardTheme") as ResourceDictionary;
            // When the ZIS theme cannot be created, only the standard theme is added and it
            // becomes the selected one.
            ResourceDictionary zisResources = Zenlelio.Micro.Utilities.Helpers.ObjectFromString("Zenlelio.Micro.Controls", "Zenlelio.Micro.Resources.Themes.ZisTheme") as ResourceDictionary;

            // The standard theme is always added and comes first in the collection.
            ZisTheme standardTheme = new ZisTheme("Standard", standardResources);
            standardTheme.Location = "System";
            this.Themes.Add(standardTheme);

            ZisTheme newTheme = null;
            if (zisResources != null)
            {
                ZisTheme emb = new ZisTheme("ZIS", zisResources);
                emb.Location = "System";
                // These brush keys are listed as editable elements of the ZIS theme.
                emb.EditableElements.Add(new ZisThemeElement("ZIS", "ZisTextBrush"));
                emb.EditableElements.Add(new ZisThemeElement("ZIS", "ZisGlyphBrush"));
                emb.EditableElements.Add(new ZisThemeElement("ZIS", "ZisItemTextBrush"));
                emb.EditableElements.Add(new ZisThemeElement("ZIS", "ZisScrollbarButtonBrush"));
                emb.EditableElements.Add(new ZisThemeElement("ZIS", "ZisHoverBackgroundBrush"));
                emb.EditableElements.Add(new ZisThemeElement("ZIS", "ZisLightBorderBrush"));
                emb.EditableElements.Add(new ZisThemeElement("ZIS", "ZisButtonBackgroundBrush"));
                emb.EditableElements.Add(new ZisThemeElement("ZIS", "ZisSelectedItemBackgroundBrush"));
                emb.EditableElements.Add(new ZisThemeElement("ZIS", "ZisExpandButtonPressedBackgroundBrush"));
                emb.EditableElements.Add(new ZisThemeElement("ZIS", "ZisPressedBackgroundBrush"));
                emb.EditableElements.Add(new ZisThemeElement("ZIS", "ZisGrayBackgroundBrush"));
                emb.EditableElements.Add(new ZisThemeElement("ZIS", "ZisInactiveTextBrush"));
                emb.EditableElements.Add(new ZisThemeElement("ZIS", "ZisBorderBrush"));
                emb.EditableElements.Add(new ZisThemeElement("ZIS", "ZisHeaderBackgroundBrush"));
                emb.EditableElements.Add(new ZisThemeElement("ZIS", "ZisItemHoverBackgroundBrush"));
                emb.EditableElements.Add(new ZisThemeElement("ZIS", "ZisDisabledBackgroundBrush"));
                emb.EditableElements.Add(new ZisThemeElement("ZIS", "ZisExpandButtonBrush"));
                emb.EditableElements.Add(new ZisThemeElement("ZIS", "ZisItemBackgroundBrush"));
                emb.EditableElements.Add(new ZisThemeElement("ZIS", "ZisControlBackgroundBrush"));
                emb.EditableElements.Add(new ZisThemeElement("ZIS", "ZisActiveWindowBackgroundBrush"));
                emb.EditableElements.Add(new ZisThemeElement("ZIS", "ZisTabBorderBrush"));
                emb.EditableElements.Add(new ZisThemeElement("ZIS", "ZisWindowBackgroundBrush"));
                emb.EditableElements.Add(new ZisThemeElement("ZIS", "ZisDarkWindowBackgroundBrush"));
                emb.EditableElements.Add(new ZisThemeElement("ZIS", "ZisDisabledTextBrush"));
                emb.EditableElements.Add(new ZisThemeElement("ZIS", "ZisDarkBorderBrush"));
                emb.EditableElements.Add(new ZisThemeElement("ZIS", "ZisButtonTextBrush"));
                emb.EditableElements.Add(new ZisThemeElement("ZIS", "ZisWindowTitleBackgroundBrush"));
                emb.EditableElements.Add(new ZisThemeElement("ZIS", "ZisSelectedTabBrush"));
                emb.EditableElements.Add(new ZisThemeElement("ZIS", "ZisWindowTitleRolloverBackgroundBrush"));

                this.Themes.Add(emb);
                newTheme = emb;
            }
            else
            {
                newTheme = standardTheme;
            }

            // The selected theme is the current item of the collection's default view, the view
            // WPF shares with bindings to Themes.
            CollectionView view = CollectionViewSource.GetDefaultView(this.Themes) as CollectionView;
            if (view != null)
            {
                view.MoveCurrentTo(newTheme);
            }
            
            //
            // Create class names for resources of this application
            //
            this.objectNamespace.RegisterDataContext("Application", this);
            // Registered by name so bindings can reach the context, the command map and service
            // instance 0 through the namespace.
            this.objectNamespace.RegisterDataContext("RoutedCommands", this.RoutedCommands);
            this.objectNamespace.RegisterDataContext("ServiceDistributor", this.ServiceDistributor.GetServiceInstance(0));

            // Virtual, so subclasses can add or replace the default status bar entries.
            this.CreateDefaultNamespaceObjects();

            //
            // Application Initialized
            //
            if (this.StartupCompleted != null)
            {
                // Raised last, once the namespace holds every default object.
                this.StartupCompleted(this, new EventArgs());
            }
        }

        private void GetCommandLineOptions()
        {
            // Entry 0 is the program path; arguments without '=' are skipped.
            string[] commandLineOptions = Environment.GetCommandLineArgs();

            foreach (string option in commandLineOptions)
            {
                string[] parameters = option.Split(new Char[] { '=' });

                if (parameters.Length > 1)
                {
                    // "Config=Alt.xml=x" yields key "config" and value "alt.xml"; text after a
                    // second '=' is dropped. StringDictionary.Add throws on a repeated name, and
                    // nothing here catches it.
                    this.commandLineOptions.Add(parameters[0].ToLower(), parameters[1].ToLower());
                }
            }
        }

        /// <summary>
        /// Subscribers of RequestDataContext get the first try; if none registers the key, the
        /// first attribute whose string value equals the key, compared with case, is created and
        /// registered.
        /// </summary>
        private void DoGetDataContext(object sender, RequestDataContextEventArgs args)
        {
            if (this.RequestDataContext != null)
            {
                this.RequestDataContext(sender, args);
            }

            // Stops when a subscriber registered the key, so an object is never created twice for
            // it.
            if (this.objectNamespace.DataContextExists(args.ContextKey))
            {
                return;
            }

            // Without an attribute collection no object is created, and the key stays unresolved.
            if (this.DataContextEntryAttributes == null)
            {
                return;
            }

            foreach (TypeInformation typeInformation in this.DataContextEntryAttributes)
            {
                if (string.Compare(typeInformation.StringValue, args.ContextKey) == 0)
                {
                    // The reflector creates the instance from the type information, and the
                    // namespace keeps it under the requested key.
                    object instance = this.AssemblyAttributeReflector.InstanceFromTypeInformation(typeInformation);

                    this.objectNamespace.RegisterDataContext(args.ContextKey, instance);

                    break;
                }
            }
        }

        /// <summary>
        /// Must be called explicitly; until then unhandled dispatcher exceptions are not shown by
        /// this context.
        /// </summary>
        public void CatchUnhandledExceptions()
        {
            Application.Current.DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(this.ExceptionHandler);
        }

        /// <summary>
        /// CreateDirectory also creates any missing parent folders, so the whole
        /// Profiles\&lt;userId&gt; chain appears.
        /// </summary>
        protected void InternalCreateDirectory(SpecialFolderId pathId)
        {
            string path = GetFolderPath(pathId);

            if (path != null && !Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        /// <summary>
        /// Saves user options, profile, disabled modules and indexed name counters, in that order;
        /// ExitHandler calls it on exit, and a throw here stops the later saves.
        /// </summary>
        public virtual void Uninitialize()
        {
            this.Options.SaveUserOptions();
            this.Profile.Save();
            this.Modules.SaveDisabledmodules();
            this.IndexedNames.SaveAll();
        }

        /// <summary>
        /// Closing the main window is how ApplicationExit ends the program; without a main window
        /// it does nothing.
        /// </summary>
        protected void ShutDown()
        {
            if (Application.Current.MainWindow == null)
            {
                return;
            }

            Application.Current.MainWindow.Close();
        }

        /// <summary>
        /// Makes the given dictionary the first merged dictionary of the Application, with the
        /// global resources merged after it. A null argument leaves only the global resources.
        /// </summary>
        internal void SetApplicationResources(ResourceDictionary resources)
        {
            ResourceDictionary baseResources = null;

            if (resources != null && Application.Current.Resources.MergedDictionaries.Count > 0)
            {
                baseResources = Application.Current.Resources.MergedDictionaries[0];

                // The earlier call put its argument at index 0, so passing the same dictionary
                // again is a no-op.
                if (resources == baseResources)
                {
                    return;
                }
            }

            ResourceDictionary resourceDictionary = new ResourceDictionary();

            if (resources != null)
            {
                resourceDictionary.MergedDictionaries.Add(resources);
            }

            // WPF searches merged dictionaries from last to first, so a key in both resolves to
            // the global resources.
            resourceDictionary.MergedDictionaries.Add(this.ApplicationGlobalResources);

            try
            {
                // A failure to assign is only traced, and the previous resources stay in place.
                Application.Current.Resources = resourceDictionary;
            }
            catch (Exception e)
            {
                ZisTracer.WriteLine(e.Message);
            }
        }

        protected virtual void CreateDefaultNamespaceObjects()
        {
            this.objectNamespace["StatusBar.UserName"] = new ZisDataSource(Environment.UserName);
            // InitializeCore does not fill the Documents slot, so unless a subclass sets it,
            // GetFolderPath returns the root path here.
            this.objectNamespace["StatusBar.StorageFolder"] = new ZisDataSource(this.GetFolderPath(SpecialFolderId.Documents));
            this.objectNamespace["StatusBar.PCStatus"] = new ZisDataSource(0.5);
            this.objectNamespace["StatusBar.FrameRate"] = new ZisDataSource("-");
            this.objectNamespace["StatusBar.PixelValue"] = new ZisDataSource("-");
            this.objectNamespace["StatusBar.PixelPositionX"] = new ZisDataSource("-");
            this.objectNamespace["StatusBar.PixelPositionY"] = new ZisDataSource("-");
            this.objectNamespace["StatusBar.SoftwareStatus"] = new ZisDataSource("-");
            // Value "Sample2" is the selected entry among the three listed items.
            this.objectNamespace["StatusBar.WindowLayout"] = new ZisDataSource(
                    "Sample2",
                    new ObjectList(new object[] { new MetadataListItem("Sample1", "My Sample 1"), new MetadataListItem("Sample2", "My Sample 2"), new MetadataListItem("Sample3", "My Sample 3") })
                );
            this.objectNamespace["StatusBar.InformationAvailable"] = new ZisDataSource();
            this.objectNamespace["StatusBar.Information"] = new ZisDataSource("Idle");
            this.objectNamespace["StatusBar.Info"] = new ZisDataSource("-");
            this.objectNamespace["StatusBar.CPUUsage"] = new ZisDataSource("-");
            this.objectNamespace["StatusBar.FreeRam"] = new ZisDataSource("-");
            this.objectNamespace["StatusBar.FreeHD"] = new ZisDataSource("-");
        }

        /// <summary>
        /// Created on first use and shared by the Documents property and the window commands.
        /// </summary>
        public DocumentManager DocumentManager
        {
            get
            {
                if (this.documentManager == null)
                {
                    this.documentManager = new DocumentManager();
                }

                return this.documentManager;
            }
        }

        public DocumentCollection Documents
        {
            get
            {
                // Returns the manager's live list, so changes made through it are the ones the
                // window commands see.
                return this.DocumentManager.OpenDocuments;
            }
        }
    }
}
