/*
 * Holds the single application context that sets up the program. It registers command keys and
 * window creators with the service distributor, creates a distributor wrapper and, when enabled,
 * starts a scripting manager that it drives only through reflection. Call order matters:
 * Initialize must run first. The wrapper gets the distributor later, when the splash screen closes
 * or, with the splash screen off, when the main window is initialized. Uninitialize undoes these
 * steps in reverse. Command keys are matched by name and open windows by instance-type name. The
 * file also defines a creator for a modal message-box window.
 */
using Zenlelio.Micro.App;
using Zenlelio.Micro.AIM.GUI;

using System;
using System.Windows;
using System.Windows.Input;
using System.IO;
using System.Reflection;
using Zenlelio.Micro.Interface;
using Zenlelio.Micro.UI.Service;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.AIM
{
    public class AIMApplicationContext : ObbevikApplication
    {
        /// <summary>
        /// Taken from the base application in Initialize and kept so it can be handed to the
        /// wrapper later.
        /// </summary>
        private ZisUIServiceDistributor distributor;
        /// <summary>
        /// wrapper for the IObbevikServiceDistributor.
        /// In this class we can access all services by calling wrapper.YourServiceMethod();
        /// </summary>
        private ZisServiceDistributorWrapper wrapper;

        private static AIMApplicationContext _AIMapplication;
        /// <summary>
        /// Stays null while the EnableVSTA option is off; it is typed as object, so every call on
        /// it goes through reflection.
        /// </summary>
        private object vstaManager;
        private string commandLine;

        public static AIMApplicationContext Current
        {
            get
            {
                // Created on the first read; the same instance is also stored in the inherited
                // application field, so code that reads that field sees this object.
                if (_AIMapplication == null)
                {
                    _AIMapplication = new AIMApplicationContext();
                    application = _AIMapplication;
                }
                return _AIMapplication;
            }
        }

        /// <summary>
        /// get/set commandline of the application
        /// </summary>
        public string CommandLine
        {
            get { return commandLine; }
            set { commandLine = value; }
        }

        public object VSTAManager
        {
            get
            {
                // Creation is tried only while the option is on and nothing exists yet. If
                // creation yields null, the next read tries again. A manager that already exists
                // is still returned after the option is turned off.
                if (this.Options.EnableVSTA && vstaManager == null)
                {
                    // Built from an assembly name and a type name given as strings.
                    vstaManager = Helpers.ObjectFromString("Zenlelio.Micro.VSTA", "Zenlelio.Micro.VSTA.VSTAManager");
                }
                return vstaManager;
            }
        }

        /// <summary>
        /// Get the interface of the lsm from the serive distributor.
        /// </summary>
        /// <returns></returns>
        public object GetInterfaceLsm()
        {
            // Returns null until Initialize has created the wrapper.
            if(wrapper == null)
                return null;
            return wrapper.GetInterfaceLsm();
        }
 
        #region IObbevikApplication Members
        /// <summary>
        /// Start the application
        /// </summary>
        /// <param name="rootPath"></param>
        /// <param name="appKey"></param>
        /// <param name="parent"></param>
        public void Initialize(string rootPath, string appKey, System.Windows.Application parent)
        {
            // Base setup runs before anything else here, because the distributor used below is
            // read from the base application.
            base.Initialize(rootPath, appKey);

            RegisterCommands();
            distributor = ObbevikApplication.Current.ServiceDistributor;
            // When this throws, nothing after it runs. The wrapper then stays null, so the
            // wrapper-guarded calls in SplashClosed, MainWindowInitialized and GetInterfaceLsm do
            // nothing.
            if (distributor == null)
                throw new NullReferenceException("errorUnexpected");
            // Creators are registered so that later CreateInstance calls by instance-type name,
            // such as "AboutWindow" in DoExecuteCommand, can be served. The message-box creator at
            // the end of this file answers to "MessageBox".
            distributor.RegisterWindowCreator(new ObbevikUiMessageBoxWindowCreator());
            distributor.RegisterWindowCreator(new ZisUiTimedMessageBoxWindowCreator());
            distributor.RegisterWindowCreator(new ZisUiStartUpWindowCreator());
            distributor.RegisterWindowCreator(new ObbevikUiAboutWindowCreator());
            distributor.RegisterWindowCreator(new ZisUiMacroWindowCreator());
            distributor.RegisterWindowCreator(new ZisUiImageDocumentWindowCreator());
            distributor.RegisterWindowCreator(new ObbevikUiCustomizeWindowCreator());
            distributor.RegisterWindowCreator(new ZisUiVSTAMacroWindowCreator());
            distributor.RegisterWindowCreator(new ObbevikUiSimpleInputWindowCreator());
            distributor.RegisterWindowCreator(new ZisUiDyeDatabaseWindowCreator());
            distributor.RegisterWindowCreator(new ObbevikUiFileExportWindowCreator());
            distributor.RegisterWindowCreator(new ObbevikUiCountrateWindowCreator());
            distributor.RegisterWindowCreator(new ZisUiOverlayCoordinateLabelDialogCreator());
            distributor.RegisterWindowCreator(new ZisUiRemainingOperationsWindowCreator());

            // The wrapper is not linked to the distributor yet; SplashClosed or
            // MainWindowInitialized does that after startup.
            wrapper = new ZisServiceDistributorWrapper();
            if (wrapper == null)
                throw new NullReferenceException("errorUnexpected");

            // Reading VSTAManager here may be what creates the manager.
            if (this.VSTAManager != null)
            {
                Type vstaManagerType = this.VSTAManager.GetType();
                // If no method with this name exists, the manager is left without initialization
                // and no error is raised.
                MethodInfo info = vstaManagerType.GetMethod("Initialize");
                if (info != null)
                {
                    // Invoke matches arguments by position, so this order must match the target's
                    // parameters. Each folder argument is a special folder path with a subfolder
                    // name appended, for example the Macro folder plus "Macros".
                    info.Invoke(this.VSTAManager, new object[] { parent, appKey, System.IO.Path.Combine(this.GetFolderPath(SpecialFolderId.ProjectTemplates), "ProjectTemplates"), System.IO.Path.Combine(this.GetFolderPath(SpecialFolderId.Macro), "Macros") });
                }
            }
        }

        /// <summary>
        /// The splash-screen path for linking the wrapper to the distributor; it does nothing if
        /// Initialize never created the wrapper.
        /// </summary>
        public void SplashClosed()
        {
            if (wrapper != null)
                wrapper.SetServiceDistributor(distributor);
        }

        /// <summary>
        /// After the creation of the mainwindow, initialize the scripting objects
        /// </summary>
        public override void MainWindowInitialized()
        {
            base.MainWindowInitialized();

            // Links the wrapper here only when the ShowSplashScreen option (default true) is off.
            // With the splash screen on, SplashClosed does the linking instead.
            if (!Current.Options.GetOption("ShowSplashScreen", true) && wrapper != null)
                wrapper.SetServiceDistributor(distributor);
        }

        /// <summary>
        /// Uninitialize the application
        /// </summary>
        public override void Uninitialize()
        {
            // Shutdown order is the reverse of Initialize: first the scripting manager, then the
            // base application, then the wrapper is detached.
            if (this.VSTAManager != null)
            {
                Type vstaManagerType = this.VSTAManager.GetType();
                MethodInfo info = vstaManagerType.GetMethod("Uninitialize");
                if (info != null)
                {
                    // The empty argument array matches a parameterless Uninitialize.
                    info.Invoke(this.VSTAManager, new object[] { });
                }
            }

            base.Uninitialize();
            if (wrapper != null)
                wrapper.SetServiceDistributor(null);
        }
        #endregion

        /// <summary>
        /// "Login" has no branch in either override below, so only the base class can handle it.
        /// </summary>
        internal void RegisterCommands()
        {
            RegisterClassCommandBinding("HelpAbout");
            RegisterClassCommandBinding("Macro");
            RegisterClassCommandBinding("Login");
            RegisterClassCommandBinding("Customize");
            RegisterClassCommandBinding("ToolsVSTAIDE");
            RegisterClassCommandBinding("ToolsManageMacros");
        }


        /// <summary>
        /// Runs an ICommand passed as the routed parameter, with a null argument; any other
        /// parameter is ignored.
        /// </summary>
        private void OnExecuteCommand(object source, ExecutedRoutedEventArgs args)
        {
            ICommand command = args.Parameter as ICommand;
            if (command != null)
            {
                command.Execute(null);
            }
        }
        /// <summary>
        /// Execute the command
        /// </summary>
        /// <param name="key"></param>
        /// <param name="handled"></param>
        public override void DoExecuteCommand(string key, ref bool handled)
        {
            // The base class gets the first chance. Key matching ignores case, so "helpabout"
            // opens the About window just as "HelpAbout" does.
            base.DoExecuteCommand(key, ref handled);
            if (handled)
                return;

            if (String.Compare(key, "HelpAbout", true) == 0)
            {
                handled = true;
                this.serviceDistributor.CreateInstance("AboutWindow", 0);
            }
            else if (String.Compare(key, "Countrate", true) == 0)
            {
                handled = true;
                this.serviceDistributor.CreateInstance("CountrateWindow", 0);
            }
            else if (String.Compare(key, "Macro", true) == 0)
            {
                handled = true;
                this.serviceDistributor.CreateInstance("MacroWindow", 0);
            }
            else if (String.Compare(key, "Customize", true) == 0)
            {
                handled = true;
                this.serviceDistributor.CreateInstance("CustomizeWindow", 0);
            }
            else if (String.Compare(key, "ToolsVSTAIDE", true) == 0)
            {
                // The key counts as handled even when no manager or no ShowIDE method exists, so
                // the command is used up without any effect.
                handled = true;
                if (this.VSTAManager != null)
                {
                    Type vstaManagerType = this.VSTAManager.GetType();
                    // Asks for the ShowIDE overload that takes exactly one bool, and passes true.
                    MethodInfo info = vstaManagerType.GetMethod("ShowIDE", new Type[] { typeof(bool) });
                    if (info != null)
                    {
                        info.Invoke(this.VSTAManager, new object[] { true });
                    }
                }
            }
            else if (String.Compare(key, "ToolsManageMacros", true) == 0)
            {
                handled = true;
                this.serviceDistributor.CreateInstance("VSTAMacroWindow", 0);
            }
        }

        /// <summary>
        /// Should a command be allowed to execute?
        /// </summary>
        /// <param name="key"></param>
        /// <param name="handled"></param>
        public override void DoCanExecuteCommand(string key, ref bool handled)
        {
            // Here handled means the command may run. The two scripting keys are allowed only when
            // a manager exists; with EnableVSTA off, "ToolsVSTAIDE" leaves handled false. Unknown
            // keys also leave it unchanged.
            base.DoCanExecuteCommand(key, ref handled);
            if (handled)
                return;

            if (String.Compare(key, "HelpAbout", true) == 0)
            {
                handled = true;
            }
            else if (String.Compare(key, "Countrate", true) == 0)
            {
                handled = true;
            }
            else if (String.Compare(key, "Macro", true) == 0)
            {
                handled = true;
            }
            else if (String.Compare(key, "Customize", true) == 0)
            {
                handled = true;
            }
            else if (String.Compare(key, "ToolsVSTAIDE", true) == 0)
            {
                if (this.VSTAManager != null)
                {
                    handled = true;
                }
            }
            else if (String.Compare(key, "ToolsManageMacros", true) == 0)
            {
                if (this.VSTAManager != null)
                {
                    handled = true;
                }
            }
        }
    }

    /// <summary>
    /// Builds a framed message-box window, shows it as a modal dialog, and returns it once it has
    /// closed.
    /// </summary>
    internal class ObbevikUiMessageBoxWindowCreator : IZisWindowCreator
    {
        private string instanceType = "MessageBox";
        #region IZisWindowCreator Members
        public object CreateInstance(System.Windows.Data.DataSourceProvider dataSourceProvider)
        {
            AimMessageBoxFrame messageBox;
            Window window = null;
            window = new Zenlelio.Micro.Controls.WindowFrame();
            messageBox = new AimMessageBoxFrame();
            window.AllowsTransparency = true;
            window.MinWidth = 50;
            window.MinHeight = 50;
            window.Width = 300;
            // SizeToContent overrides the 300 width and sizes the window to its content, with 50
            // as the lower limit in each direction.
            window.SizeToContent = SizeToContent.WidthAndHeight;
            window.ClipToBounds = false;
            window.Topmost = true;
            window.ShowInTaskbar = false;
            window.ResizeMode = System.Windows.ResizeMode.NoResize;
            window.Content = messageBox;
            // The cast throws InvalidCastException if the frame's content is not an
            // AimMessageBoxControl.
            window.Title = ((AimMessageBoxControl)messageBox.Content).Title;

            if (window != null)
            {
                // Owned by the main window, so the dialog stays in front of it.
                window.Owner = System.Windows.Application.Current.MainWindow;
                // Bindings inside the message box resolve against the provider passed in by the
                // caller.
                window.DataContext = dataSourceProvider;
                // ShowDialog blocks until the user closes the window, so callers receive a window
                // that is already closed.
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
        #endregion
    }
}
