/*
 * Process-level startup and shutdown for the service host, exposed as a lazily created singleton.
 * Initialize must run first. It settles the application key, sets up startup profiling, extends
 * the assembly whitelist, registers initialization settings, logs version data, raises process
 * priority and initializes ServiceManager. Run then records the main dispatcher, opens the WCF
 * host, blocks in the message loop the caller supplies, and closes the host when that loop ends.
 * Uninitialize shuts ServiceManager down and saves the settings.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using System.Windows.Threading;

using Zenlelio.Micro;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Hardware;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Service
{
    /// <summary>ZenService main application class.</summary>
    public class ZenServiceApplication
    {
        #region logger
        private static ILog2 log;
        #endregion

        #region public properties

        /// <summary>Singleton of the ZenServiceApplication.</summary>
        public static ZenServiceApplication Instance
        {
            // Lazy creates the instance on first access, and is thread-safe by default, so every
            // caller shares one instance.
            get { return Lazy.Value; }
        }

        #endregion

        #region private singleton stuff

        private static readonly Lazy<ZenServiceApplication> Lazy = new Lazy<ZenServiceApplication>(() => new ZenServiceApplication());

        private ZenServiceApplication() { }

        #endregion

		/// <summary>
		/// The logger is created on first use rather than when the type loads.
		/// </summary>
		private static ILog2 Log
		{
			get
			{
				if (ZenServiceApplication.log == null)
				{
					ZenServiceApplication.log = Log4NetWrapper.GetLogger(typeof(ZenServiceApplication));
				}
				return ZenServiceApplication.log;
			}
		}
		#region private fields

		// version info of the executing assembly, used in logging
        private FileVersionInfo assembyInfo;
		#endregion

		// used e.g. in logging as an identification of this program (to differentiate between logs from other applications)
		public string ApplicationKey { get; private set; }

        #region public lifecycle

        /// <summary>
        /// Initialize the application and all its subsystems
        /// </summary>
        /// <param name="executingAssembly">the executing assembly</param>
        /// <param name="applicationKey">the applicationKey, typically something like "ZenLiveExe".
        /// This is e.g. used for the ProfileOptimization and User Preferences. Don't mix that up with the CommandLine Option applicationKey.</param>
        /// <param name="shutdown">Shutdown this service</param>
		public void Initialize(Assembly executingAssembly, string applicationKey, Action shutdown)
        {
            // The services that the subsystems register and look up live in this process's provider.
            ApplicationServiceProvider.InjectApplicationServiceProvider(new ApplicationServiceContainer());

            #region prepare command line options

            var options = ApplicationEnvironment.PrepareCommandLineOptions();
            #region AppKey

            // A command-line ApplicationKey takes precedence over the applicationKey argument. The
            // chosen key also becomes ApplicationEnvironment.ProgramName.
            if (options.ContainsKey("ApplicationKey"))
            {
                ApplicationKey = options["ApplicationKey"];
            }
            else
            {
                ApplicationKey = applicationKey;
            }
            ApplicationEnvironment.ProgramName = ApplicationKey;

            #endregion

            #region profile optimizer

            // The profile folder sits under the roaming application-data folder in a subfolder per
            // application key, so each key keeps its own startup profile.
            string profilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Carl Zenlelio", this.ApplicationKey);
            if (!Directory.Exists(profilePath))
            {
                Directory.CreateDirectory(profilePath);
            }

            // SetProfileRoot must come before StartProfile. ProfileOptimization records which
            // methods are JIT-compiled into this file and compiles them ahead on later starts.
            ProfileOptimization.SetProfileRoot(profilePath);
            ProfileOptimization.StartProfile(ApplicationKey + "Startup.Profile");

            #endregion

            #region assembly whitelist

            string whitelist = string.Empty;
            if (options.ContainsKey("AssemblyWhitelist"))
            {
                whitelist = options["AssemblyWhitelist"];
                // Names are separated by commas, so "A,B" adds A and B unless they are already
                // present. Spaces around a name stay part of the name.
                string[] assemblyNames = whitelist.Split(new char[] { ',' });
                if (assemblyNames.Length > 0)
                {
                    foreach (string name in assemblyNames)
                    {
                        if (AssemblyAttributeReflector.Instance.AssembliesToParseWhitelist.Contains(name) == false)
                        {
                            AssemblyAttributeReflector.Instance.AssembliesToParseWhitelist.Add(name);
                        }
                    }
                }
            }
            #endregion

            #region InitializationSettingsService

            // The settings file is loaded and registered as IInitializationSettingsService before
            // ServiceManager.Initialize runs.
            string initializationSettingsFilePath = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserPreferences),
                                                    "ServiceInitializationSettings.config");

            var initializationSettingsService = new InitializationSettingsService();
            initializationSettingsService.Load(initializationSettingsFilePath, false);
            ApplicationServiceProvider.Instance.RegisterService(typeof(Zenlelio.Micro.Interfaces.IInitializationSettingsService), initializationSettingsService);
            #endregion

            #endregion

            // take the current version info from assembly 'Exe'
            this.assembyInfo = FileVersionInfo.GetVersionInfo(executingAssembly.Location);

            #region logging

            // Version data from the executing assembly file opens each run's log. assembyInfo is
            // also used for the stop message in Run, so Run relies on Initialize having been
            // called.
            Log.InfoFormat("###### Starting {0}", assembyInfo.OriginalFilename);
            Log.InfoFormat("###### CompanyName       : {0}", assembyInfo.CompanyName);
            Log.InfoFormat("###### ProductVersion    : {0}", assembyInfo.ProductVersion);
            Log.InfoFormat("###### FileVersion       : {0}", assembyInfo.FileVersion);
            Log.InfoFormat("###### ModificationDate  : {0}", new FileInfo(assembyInfo.FileName).LastWriteTime);
            Log.DebugFormat("##### ApplicationKey    : {0}", this.ApplicationKey);
            Log.DebugFormat("##### AssemblyWhitelist : {0}", whitelist);
            #endregion

            // increase priority; both Instance devices like the COM wrapper and Service devices benefit from this
            try
            {
                // The process may be refused a higher priority. That failure is only logged as a
                // warning, and startup continues.
                System.Diagnostics.Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.AboveNormal;
            }
            catch (Exception exx)
            {
                Log.WarnFormat("Caught exception while trying to increase process PriorityClass: {0}", exx);
            }

            InstallConfigurationFiles();

            // now initialize all subsystems
            ServiceManager.Instance.Initialize();
            // The shutdown delegate is attached only after ServiceManager.Initialize returns.
            // ZenService.TakeLogOff(true) reaches it through PerformShutdownAction.
            ServiceManager.Instance.ShutdownAction = shutdown;  // pass application shutdown action to our ServiceManager singleton
        }

        /// <summary>
        /// Installs the configuration files shipped in the program's Configuration folder (the
        /// hardware actions) into the application configuration folder, where the service reads
        /// them, unless the installed file is as new.
        /// </summary>
        private static void InstallConfigurationFiles()
        {
            string shipped = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.Program), "Configuration");
            if (!Directory.Exists(shipped))
            {
                return;
            }

            string configuration = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.ApplicationConfiguration);
            Directory.CreateDirectory(configuration);
            foreach (string file in Directory.GetFiles(shipped))
            {
                string installed = Path.Combine(configuration, Path.GetFileName(file));
                if (!File.Exists(installed) || File.GetLastWriteTimeUtc(installed) < File.GetLastWriteTimeUtc(file))
                {
                    File.Copy(file, installed, true);
                }
            }
        }

        /// <summary>Uninit everything.</summary>
        public void Uninitialize()
        {
            // ServiceManager is shut down before the settings are saved.
            ServiceManager.Instance.Uninitialize();

            InitializationSettings.Instance.Save();
        }
        #endregion

        #region application/program runtime operations

        /// <summary>Main method - Handling of all external incoming service requests in a Windows message loops to enable: WCF on the one site,... .</summary>
        /// <param name="startMessageLooprun">Action start the run loop.</param>
        public void Run(Action startMessageLooprun)
        {
            // Dispatcher.CurrentDispatcher belongs to the calling thread, so Run must be called on
            // the thread that will run the message loop.
            try
            {
                // set reference to dispatcher so we don't have to use the slow environment query all the time
                ApplicationEnvironment.MainDispatcher = Dispatcher.CurrentDispatcher;
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("Caught exception: {0}", ex.Message);
            }

            // start WCF host (and its message loop)
            ZenServiceHost zenServiceHost = new ZenServiceHost();
            // The host is opened before the blocking loop starts and is closed only after the loop
            // returns.
            zenServiceHost.Open();

            // now we start the message loop and will stay here until the message loop has ended (e.g. by a Sweep request)
            startMessageLooprun.Invoke();

            Thread.Sleep(10);

            // close WCF service host
            zenServiceHost.Close();
            // Logged after the host has closed, using the file name captured in Initialize.
            Log.InfoFormat("The {0} was stopped.", assembyInfo.OriginalFilename);
        }

        #endregion
    }
}
