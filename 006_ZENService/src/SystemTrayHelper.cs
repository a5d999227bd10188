/*
 * Puts an icon in the Windows notification area that shows the state of the acquisition service.
 * While idle it shows a static icon. While experiments run, it swaps every 750 ms between that
 * icon and a mirrored copy, and the menu gains rows with each experiment's image file and
 * progress. Initialize builds the icon and menu and subscribes to ServiceManager events.
 * Experiment start and stop notifications then add and remove rows kept in a dictionary keyed by
 * experiment id, and ExperimentState responses rewrite those rows. Menu clicks send ServiceRequest
 * objects to ServiceManager, open helper windows, toggle full logging, copy logs and experiment
 * XML to a chosen folder, or run the shutdown action. Initialize must run first, because every
 * other member uses the icon, menus and container it creates.
 */
namespace ZENService
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Timers;
    using System.Windows.Forms;

    using Zenlelio.Micro;
    using Zenlelio.Micro.Acquisition;
    using Zenlelio.Micro.AcquisitionEngine;
    using Zenlelio.Micro.Components.RTServer;
    using Zenlelio.Micro.Devices;
    using Zenlelio.Micro.Diagnostics;
    using Zenlelio.Micro.Hardware;
    using Zenlelio.Micro.Interfaces;

    using ZENService.Resources;

    /// <summary>
    /// All menu, icon and container fields stay null until Initialize calls InstallSystemTray, and
    /// the handlers below use them without null checks, so no event or click can be served before
    /// that.
    /// </summary>
    public class SystemTrayHelper
    {
        /// <summary>
        /// Shared by all instances; the shown code uses it only to trace experiment change
        /// notifications.
        /// </summary>
        private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(SystemTrayHelper));

        #region Members

        /// <summary>
        /// Supplied by the host in Initialize and run by the Shutdown Service item through
        /// OnShutdown; if it is null, that item does nothing.
        /// </summary>
        private Action shutdownAction;
        private NotifyIcon notifyIcon;
        /// <summary>
        /// The root menu has a fixed order: idle label (0), active label (1), separator (2),
        /// Maintenance (3), separator (4), Shutdown (5). Experiment rows are later inserted at
        /// indexes 3 to 6, which is directly after the first separator.
        /// </summary>
        private ContextMenu notifyIconMenu;
        /// <summary>
        /// This label and serviceIsActiveMenu are disabled labels that are never visible together:
        /// idle shows while the experiments dictionary is empty, active while it holds at least one
        /// entry.
        /// </summary>
        private MenuItem serviceIsIdleMenu;
        private MenuItem serviceIsActiveMenu;
        private MenuItem maintenanceMenu;
        private MenuItem startTrafficLoggingMenu;
        private MenuItem stopTrafficLoggingMenu;
        private MenuItem openLLPWindowMenu;
        private MenuItem closeLLPWindowMenu;
        private MenuItem initializeServiceMenu;
        private MenuItem startExperimentMenu;
        private MenuItem stopExperimentMenu;
        private MenuItem pauseExperimentMenu;
        private MenuItem resumeExperimentMenu;
        private MenuItem jumpBlockMenu;
        private MenuItem shutdownMenu;
        private MenuItem enableFullLoggingMenu;
        private MenuItem storeInformationMenu;
        /// <summary>
        /// A System.Timers timer raises Elapsed on a thread-pool thread, not the UI thread. It is
        /// started when the first experiment starts and stopped when the last one stops.
        /// </summary>
        private readonly System.Timers.Timer iconAnimationTimer = new System.Timers.Timer();
        /// <summary>
        /// Created in InstallSystemTray and owns the NotifyIcon, so disposing it in Uninitialize
        /// also releases the icon.
        /// </summary>
        private IContainer components;
        /// <summary>
        /// Set each time the traffic logging window is opened; the window is given this helper
        /// instance.
        /// </summary>
        private LoggingWindow loggingWindow;
        private LLPWindow llpWindow;
        /// <summary>
        /// Loaded from resources in Initialize; if the resource is missing it stays null, and
        /// acquisitionIcon is then never built.
        /// </summary>
        private Icon idleIcon;
        private Icon acquisitionIcon;
        /// <summary>
        /// Holds the parent of the folder last chosen for a backup, so the next backup dialog opens
        /// one level above it; while empty, the Desktop is used.
        /// </summary>
        private string lastInformationStorageFolder = string.Empty;
        /// <summary>
        /// Records which animation frame is on screen so the timer can alternate. Stop resets it to
        /// true, so the next animation again begins by switching to the mirrored frame.
        /// </summary>
        private bool idleIconShown = true;
        /// <summary>
        /// Per-experiment state: the command and hardware experiment taken from the start request,
        /// plus four menu items (file name, two progress lines, separator). The items start hidden
        /// and disabled, so once ServiceManager_ExperimentChanged inserts them into the tray menu
        /// they act as read-only labels.
        /// </summary>
        private class ExperimentRecord
        {
            #region Constructors and Destructors

            public ExperimentRecord(ExperimentRequest request)
            {
                // The command is unpacked from the request payload and the hardware experiment
                // from the command. Jump requests later reuse the command's controller and
                // experiment ids, and the backup writes the experiment's XML.
                this.Command = request.GetData<ExperimentCommand>();
                this.Experiment = this.Command.GetExperiment<HardwareExperimentData>();

                this.FilenameMenu = new MenuItem();
                this.FilenameMenu.Text = string.Empty;
                this.FilenameMenu.Visible = false;
                this.FilenameMenu.Enabled = false;

                this.StateMenu = new MenuItem();
                this.StateMenu.Text = string.Empty;
                this.StateMenu.Visible = false;
                this.StateMenu.Enabled = false;

                this.StateMenu2 = new MenuItem();
                this.StateMenu2.Text = string.Empty;
                this.StateMenu2.Visible = false;
                this.StateMenu2.Enabled = false;

                // In Windows Forms a MenuItem whose text is "-" is drawn as a separator line.
                this.Separator = new MenuItem("-");
                this.Separator.Visible = false;
                this.Separator.Enabled = false;
            }

            #endregion

            #region Public Properties

            /// <summary>
            /// Write-only switch that shows or hides all four items together. StateMenu2 is also
            /// shown or hidden on its own by the state response handler, depending on whether there
            /// is detail text.
            /// </summary>
            public bool IsVisible
            {
                set
                {
                    this.FilenameMenu.Visible = value;
                    this.StateMenu.Visible = value;
                    this.StateMenu.Visible = value;
                    this.StateMenu2.Visible = value;
                    this.Separator.Visible = value;
                }
            }

            public MenuItem FilenameMenu { get; private set; }

            public MenuItem StateMenu { get; private set; }

            public MenuItem StateMenu2 { get; private set; }

            public MenuItem Separator { get; private set; }

            public ExperimentCommand Command { get; private set; }

            public HardwareExperimentData Experiment { get; private set; }

            #endregion

        }

        /// <summary>
        /// Running experiments keyed by ExperimentId; ExperimentState responses are matched against
        /// it by SenderId. Only the change of Count from 0 to 1 turns on the active look and
        /// animation, and only the change from 1 to 0 restores the idle look.
        /// </summary>
        private Dictionary<string, ExperimentRecord> experiments = new Dictionary<string, ExperimentRecord>();

        #endregion Members

        #region Methods

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        /// <param name="applicationKey">
        /// Key of the application (like "acquisition", so no complete name "AqusitionService.exe")
        /// </param>
        /// <param name="shutdown">Action to perform before the application terminates</param>
        public void Initialize(string applicationKey, Action shutdown)
        {
            // Kept for later; nothing calls it here, only the Shutdown Service menu item does.
            this.shutdownAction = shutdown;

            // Initialize the main window.
            Application.EnableVisualStyles();
            // Both calls must happen before the process creates its first window;
            // SetCompatibleTextRenderingDefault throws if a window already exists. The tray menu
            // and the dialogs opened later rely on these settings.
            Application.SetCompatibleTextRenderingDefault(false);

            // Load the icon of the application
            object resourceObj = Properties.Resources.ResourceManager.GetObject(
                "ApplicationService", Properties.Resources.Culture);
            // The cast gives null when the resource is missing, and the null is then passed on as
            // the tray icon.
            this.idleIcon = (Icon)resourceObj;

            // Create mirrored icon to animate the system tray icon during activity
            if (this.idleIcon != null)
            {
                Bitmap bitmap = this.idleIcon.ToBitmap();
                // The horizontally flipped bitmap becomes the second animation frame; GetHicon
                // turns it into an icon handle for Icon.FromHandle.
                bitmap.RotateFlip(RotateFlipType.RotateNoneFlipX);
                this.acquisitionIcon = Icon.FromHandle(bitmap.GetHicon());
            }

            // Each frame lasts 750 ms, so one idle-mirrored-idle cycle takes 1.5 s. AutoReset
            // keeps the timer firing until Stop is called.
            this.iconAnimationTimer.Interval = 750;
            this.iconAnimationTimer.Elapsed += IconAnimationTimer_Elapsed;
            this.iconAnimationTimer.AutoReset = true;

            // Initialize the system tray.
            this.InstallSystemTray(
                "ZEN Service", this.idleIcon, "ZEN Service", string.Format("{0} Application Service", applicationKey), ToolTipIcon.Info);

            // Service responses are received at once. ExperimentChanged is subscribed only after
            // ServiceManager reports an experiment controller, in
            // Instance_ExperimentControllerAvailable.
            ServiceManager.Instance.ServiceResponseAvailable += this.Instance_ServiceResponseAvailable;
            ServiceManager.Instance.ExperimentControllerAvailable += Instance_ExperimentControllerAvailable;
        }

        /// <summary>
        /// Uninitializes this instance.
        /// </summary>
        public void Uninitialize()
        {
            ServiceManager.Instance.ServiceResponseAvailable -= this.Instance_ServiceResponseAvailable;
            ServiceManager.Instance.ExperimentControllerAvailable -= Instance_ExperimentControllerAvailable;
            ServiceManager.Instance.ExperimentChanged -= ServiceManager_ExperimentChanged;
            this.iconAnimationTimer.Elapsed -= IconAnimationTimer_Elapsed;
            lock (this.iconAnimationTimer)
            {
                this.iconAnimationTimer.Stop();
            }
            this.iconAnimationTimer.Dispose();

            // Did we install the notify icon?
            if (this.notifyIcon != null)
            {
                // Hide the notify icon.
                this.notifyIcon.Visible = false;
                // The icon is hidden first so it leaves the notification area before being
                // released. Uninitialize needs Initialize to have run, because components is null
                // before that.
                this.notifyIcon.Dispose();
            }

            // Dispose of our resources.
            this.components.Dispose();
        }

        /// <summary>
        /// Closed the LoggingWindow
        /// </summary>
        public void ClosedLoggingWindow()
        {
            // Puts the start/stop pair back to its initial state. It is public so it can be called
            // from outside this class; CloseTrafficLoggingWindow also calls it.
            this.startTrafficLoggingMenu.Visible = true;
            this.stopTrafficLoggingMenu.Visible = false;
        }

        /// <summary>
        /// Shows a balloon tip at the system tray icon.
        /// </summary>
        /// <param name="text">
        /// The text.
        /// </param>
        public void ShowBalloonTip(
            int time, string title, string text, ToolTipIcon icon)
        {
            // Show a tool tip at the icon.
            this.notifyIcon.ShowBalloonTip(time, title, text, icon);
        }

        #region Context Menu

        /// <summary>
        /// Installs the system tray.
        /// </summary>
        /// <param name="text">The text of the system tray icon.</param>
        /// <param name="icon">The system tray icon.</param>
        /// <param name="trayTitle">The title of the browser.</param>
        /// <param name="trayInfoText">The additional information text of the browser.</param>
        /// <param name="trayToolTipInfo">
        /// First start info mode, additional balloon tool tip for the application icon in the tray.
        /// </param>
        private void InstallSystemTray(
            string text,
            Icon icon,
            string trayTitle,
            string trayInfoText,
            ToolTipIcon trayToolTipInfo)
        {
            // This container is what Uninitialize disposes; the NotifyIcon is registered with it
            // here.
            this.components = new Container();
            this.notifyIcon = new NotifyIcon(this.components);

            this.notifyIconMenu = new ContextMenu();
            this.serviceIsIdleMenu = new MenuItem();
            this.serviceIsActiveMenu = new MenuItem();
            this.startTrafficLoggingMenu = new MenuItem();
            this.stopTrafficLoggingMenu = new MenuItem();
            this.openLLPWindowMenu = new MenuItem();
            this.closeLLPWindowMenu = new MenuItem();
            this.startExperimentMenu = new MenuItem();
            this.initializeServiceMenu = new MenuItem();
            this.stopExperimentMenu = new MenuItem();
            this.pauseExperimentMenu = new MenuItem();
            this.resumeExperimentMenu = new MenuItem();
            this.jumpBlockMenu = new MenuItem();
            this.maintenanceMenu = new MenuItem();
            this.shutdownMenu = new MenuItem();

            // Only the NotifyIcon shows this menu, so building the items after this assignment
            // still affects what is displayed.
            this.notifyIcon.ContextMenu = this.notifyIconMenu;

            this.notifyIcon.Text = text;
            this.notifyIcon.Icon = icon;
            this.notifyIcon.Visible = true;

            // Reads key ShowDebugMenu in section Internal, default false. It decides whether
            // Maintenance offers traffic logging, the LLP window and experiment control, or only
            // full logging and backup.
            bool showDebugMenu = InitializationSettings.Instance.GetValue("Internal", "ShowDebugMenu", false);

            // The two temporary "-" items are the separators at indexes 2 and 4 that the
            // experiment rows are placed around.
            this.notifyIconMenu.MenuItems.AddRange(new[] { this.serviceIsIdleMenu,
                                                           this.serviceIsActiveMenu,
                                                           new MenuItem("-"),
                                                           this.maintenanceMenu,
                                                           new MenuItem("-"),
                                                           this.shutdownMenu,
                                                         });

            this.serviceIsIdleMenu.Text = "The service is idle";
            this.serviceIsIdleMenu.Visible = true;
            this.serviceIsIdleMenu.Enabled = false;

            this.serviceIsActiveMenu.Text = "Acquisition is running...";
            this.serviceIsActiveMenu.Visible = false;
            this.serviceIsActiveMenu.Enabled = false;

            this.maintenanceMenu.Text = "Maintenance";
            this.maintenanceMenu.Visible = true;

            this.startTrafficLoggingMenu.Text = "Start Traffic Logging";
            this.startTrafficLoggingMenu.Visible = true;
            this.startTrafficLoggingMenu.Click += StartTrafficLoggingMenu_Click;

            this.stopTrafficLoggingMenu.Text = "Stop Traffic Logging";
            this.stopTrafficLoggingMenu.Visible = false;
            this.stopTrafficLoggingMenu.Click += StopTrafficLoggingMenu_Click;

            this.enableFullLoggingMenu = new MenuItem("Enable Full Logging");
            // The check mark starts from the current global full-logging flag, so it matches a
            // level set before the menu existed.
            this.enableFullLoggingMenu.Checked = Log4NetWrapperBase.IsFullLoggingLevelEnabled;
            this.enableFullLoggingMenu.Click += EnableFullLogging_Click;

            this.storeInformationMenu = new MenuItem("Backup Service Information");
            this.storeInformationMenu.Click += StoreInformation_Click;

            this.openLLPWindowMenu.Text = "Open LLP Window";
            this.openLLPWindowMenu.Visible = true;
            this.openLLPWindowMenu.Click += OpenLLPWindowMenu_Click;

            this.closeLLPWindowMenu.Text = "Close LLP Window";
            this.closeLLPWindowMenu.Visible = false;
            this.closeLLPWindowMenu.Click += CloseLLPWindowMenu_Click;

            this.initializeServiceMenu.Text = "Initialize Service ...";
            this.initializeServiceMenu.Visible = true;
            // Like the items below, this handler can only be reached when the debug menu is
            // enabled, because only that branch adds the items to Maintenance.
            this.initializeServiceMenu.Click += Initialize_Click;

            this.startExperimentMenu.Text = "Start Experiment ...";
            this.startExperimentMenu.Visible = true;
            this.startExperimentMenu.Click += StartExperiment_Click;

            this.stopExperimentMenu.Text = "Stop Experiment";
            this.stopExperimentMenu.Visible = false;
            this.stopExperimentMenu.Click += StopExperiment_Click;

            this.pauseExperimentMenu.Text = "Pause Experiment";
            this.pauseExperimentMenu.Visible = false;
            this.pauseExperimentMenu.Click += PauseExperiment_Click;

            this.resumeExperimentMenu.Text = "Resume Experiment";
            this.resumeExperimentMenu.Visible = false;
            this.resumeExperimentMenu.Click += ResumeExperiment_Click;

            // No click handler is attached here; the submenu is filled with one item per block
            // when the first experiment starts.
            this.jumpBlockMenu.Text = "Jump to";
            this.jumpBlockMenu.Visible = false;

            // When the debug menu is off, the experiment control items are never added, but the
            // experiment handlers still set their Visible property, which has no visible effect
            // then.
            if (showDebugMenu)
            {
                this.maintenanceMenu.MenuItems.AddRange(new[] {
                        this.startTrafficLoggingMenu,
                        this.stopTrafficLoggingMenu,
                        new MenuItem("-"),
                        this.enableFullLoggingMenu,
                        this.storeInformationMenu,
                        new MenuItem("-"),
                        this.openLLPWindowMenu,
                        this.closeLLPWindowMenu,
                        new MenuItem("-"),
                        this.initializeServiceMenu,
                        this.startExperimentMenu,
                        this.stopExperimentMenu,
                        this.pauseExperimentMenu,
                        this.resumeExperimentMenu,
                        this.jumpBlockMenu
                        });
            }
            else
            {
                this.maintenanceMenu.MenuItems.AddRange(new[] {
                        this.enableFullLoggingMenu,
                        this.storeInformationMenu
                        });
            }

            this.shutdownMenu.Text = "Shutdown Service";
            this.shutdownMenu.Click += ShutdownMenu_Click;

            // 1000 is the balloon timeout in milliseconds.
            this.ShowBalloonTip(1000, trayTitle, trayInfoText, trayToolTipInfo);
        }

        private void ShowTrafficLoggingWindow()
        {
            // A new window is created on every call. Because the start item is hidden while the
            // window is open, the menu can open only one at a time.
            this.loggingWindow = new LoggingWindow(this);
            this.loggingWindow.Show();
            this.startTrafficLoggingMenu.Visible = false;
            this.stopTrafficLoggingMenu.Visible = true;
        }

        private void CloseTrafficLoggingWindow()
        {
            // Requires a window from an earlier ShowTrafficLoggingWindow. It is closed, then
            // disposed, and then the menu items are reset.
            this.loggingWindow.Close();
            this.loggingWindow.Dispose();

            this.ClosedLoggingWindow();
        }

        private void ShowLLPWindow()
        {
            // Same pattern as the logging window: a new window each time, with the open and close
            // items swapped so only one can be opened from the menu.
            this.llpWindow = new LLPWindow();

            this.llpWindow.Show();

            this.openLLPWindowMenu.Visible = false;
            this.closeLLPWindowMenu.Visible = true;
        }

        private void CloseLLPWindow()
        {
            // Requires a window from an earlier ShowLLPWindow; the open and close items are
            // swapped back afterwards.
            this.llpWindow.Close();
            this.llpWindow.Dispose();

            this.openLLPWindowMenu.Visible = true;
            this.closeLLPWindowMenu.Visible = false;
        }

        private void StartTrafficLoggingMenu_Click(object sender, EventArgs e)
        {
            this.ShowTrafficLoggingWindow();
        }

        private void StopTrafficLoggingMenu_Click(object sender, EventArgs e)
        {
            this.CloseTrafficLoggingWindow();
        }

        private void ShutdownMenu_Click(object sender, EventArgs e)
        {
            this.OnShutdown();
        }

        private void OpenLLPWindowMenu_Click(object sender, EventArgs e)
        {
            this.ShowLLPWindow();
        }

        private void CloseLLPWindowMenu_Click(object sender, EventArgs e)
        {
            this.CloseLLPWindow();
        }

        private void Initialize_Click(object sender, EventArgs e)
        {
            // The init data carries the current UI culture name, such as "en-US", and an empty
            // sub-hardware-manager list. Initialization is requested before the configuration
            // request below, so both go to "ZENService" in that order.
            InitializeServiceData initData = new InitializeServiceData();
            initData.LanguageId = Localizer.CurrentUICulture.Name;
            initData.SubHardwareManagers = string.Empty;

            ServiceRequest initRequest = new ServiceRequest("ZENService", "InitializeService", initData);
            ServiceManager.Instance.TakeServiceRequest(initRequest);


            // Request the current microscope configuration.
            ServiceRequest getConfigurationRequest = new ServiceRequest("ZENService", "GetMicroscopeConfiguration");
            ServiceManager.Instance.TakeServiceRequest(getConfigurationRequest);
        }

        private void StartExperiment_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDIalog = new OpenFileDialog();
            // The dialog starts in the user's documents folder under
            // HardwareExperimentCollection.SubFolder; at most one file can be chosen.
            openFileDIalog.InitialDirectory = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserDocuments), HardwareExperimentCollection.SubFolder);
            openFileDIalog.Multiselect = false;
            openFileDIalog.Title = "Please select an experiment file ...";

            DialogResult result = openFileDIalog.ShowDialog();
            if (result == DialogResult.OK)
            {
                string filename = openFileDIalog.FileName;

                HardwareExperiment experiment = new HardwareExperiment();
                experiment.LoadFromXmlFile(filename);
                // The loaded experiment's image target is replaced with test.czi in the temp
                // folder, so every run started from this menu writes the same file name.
                experiment.ImageName = System.IO.Path.Combine(Zenlelio.Micro.ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.Temp), @"test.czi");

                // The command is addressed to ExperimentManager.ControllerId and wraps the loaded
                // experiment; a cancelled dialog sends nothing.
                ExperimentCommand command = new ExperimentCommand(ExperimentManager.ControllerId, experiment);

                // Create the service request.
                ServiceRequest request = new ServiceRequest(command.ExperimentId, "ExecuteExperiment", command);

                // Send a command message to the service manager.
                ServiceManager.Instance.TakeServiceRequest(request.CloneViaXml());
            }
        }

        private void StopExperiment_Click(object sender, EventArgs e)
        {
            // Stop, Pause and Resume build the same request and differ only in interruption mode.
            // Controller and experiment ids are empty, so no particular experiment is named.
            ExperimentCommand command = new ExperimentCommand(string.Empty, string.Empty, ExperimentCommand.InterruptionModeType.Stop);

            ServiceRequest request = new ServiceRequest("ExecuteExperiment", command);

            ServiceManager.Instance.TakeServiceRequest(request);
        }

        private void PauseExperiment_Click(object sender, EventArgs e)
        {
            ExperimentCommand command = new ExperimentCommand(string.Empty, string.Empty, ExperimentCommand.InterruptionModeType.Pause);

            ServiceRequest request = new ServiceRequest("ExecuteExperiment", command);

            ServiceManager.Instance.TakeServiceRequest(request);
        }

        private void ResumeExperiment_Click(object sender, EventArgs e)
        {
            ExperimentCommand command = new ExperimentCommand(string.Empty, string.Empty, ExperimentCommand.InterruptionModeType.Resume);

            ServiceRequest request = new ServiceRequest("ExecuteExperiment", command);

            ServiceManager.Instance.TakeServiceRequest(request);
        }

        private void JumpBlock_Click(object sender, EventArgs e)
        {
            // Block items are the only items wired to this handler, and their Tag holds the boxed
            // block index, which is unboxed here. One jump request is sent for every tracked
            // experiment that has a command, using that experiment's own ids; for example,
            // clicking "Block 2" with two experiments running sends two requests with block index
            // 2.
            Menu menuSender = sender as Menu;
            if (menuSender != null)
            {
                int blockIndex = (int)menuSender.Tag;

                foreach (ExperimentRecord experiment in this.experiments.Values)
                {
                    if (experiment.Command != null)
                    {
                        ExperimentCommand command = new ExperimentCommand(experiment.Command.ControllerId, experiment.Command.ExperimentId, blockIndex);

                        ServiceRequest request = new ServiceRequest(string.Empty, "ExecuteExperiment", command);

                        ServiceManager.Instance.TakeServiceRequest(request);
                    }
                }
            }
        }

        // Invoke the shutdown action
        private void OnShutdown()
        {
            // The action is optional, so with no action set the shutdown item just returns.
            if (this.shutdownAction != null)
            {
                this.shutdownAction();
            }
        }

        private void EnableFullLogging_Click(object sender, EventArgs e)
        {
            // The sender is the Enable Full Logging item. Its check mark is flipped first and then
            // copied to the global flag, so the mark and the logging level stay in step.
            MenuItem menu = sender as MenuItem;

            menu.Checked = !menu.Checked;

            Log4NetWrapperBase.IsFullLoggingLevelEnabled = menu.Checked;
        }

        private void StoreInformation_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
            folderBrowserDialog.Description = "Select or create folder, which is used as backup for:\n - log files and MTB configuration\n - last executed experiment and acquired image";

            // The first backup falls back to the Desktop.
            if (string.IsNullOrEmpty(this.lastInformationStorageFolder))
            {
                this.lastInformationStorageFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            }
            folderBrowserDialog.SelectedPath = this.lastInformationStorageFolder;

            DialogResult result = folderBrowserDialog.ShowDialog();
            if (result == DialogResult.OK)
            {
                // The parent of the chosen folder is remembered: choosing C:\Backups\Run1 makes
                // the next dialog open at C:\Backups. For a drive root, GetParent returns null and
                // the root itself is kept.
                DirectoryInfo parentDir = Directory.GetParent(folderBrowserDialog.SelectedPath);
                this.lastInformationStorageFolder = parentDir != null ? parentDir.FullName : folderBrowserDialog.SelectedPath;

                string storageFolder = folderBrowserDialog.SelectedPath;
                // CreateDirectory returns the existing directory if it is already there;
                // everything below runs only if it exists afterwards.
                DirectoryInfo extraFolder = System.IO.Directory.CreateDirectory(storageFolder);


                if (extraFolder.Exists)
                {
                    string zenLogFolder = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserLog);

                    // These two folder paths are built from the ALLUSERSPROFILE and PROGRAMFILES
                    // environment variables. They are incomplete until the product version of the
                    // MTBApi assembly is appended below.
                    string mtbConfigFolder = Environment.GetEnvironmentVariable("ALLUSERSPROFILE") + Path.DirectorySeparatorChar
                                             + "Carl Zenlelio" + Path.DirectorySeparatorChar
                                             + "MTB2011" + Path.DirectorySeparatorChar;

                    string mtbServerFolder = Environment.GetEnvironmentVariable("PROGRAMFILES") + Path.DirectorySeparatorChar
                                             + "Carl Zenlelio" + Path.DirectorySeparatorChar
                                             + "MTB 2011 - ";

                    string dlsImgFopFolder = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.ApplicationAssemblies);

                    System.Reflection.Assembly mtbApiAssembly;
                    System.Diagnostics.FileVersionInfo mtbApiFileVersionInfo;
                    // If loading MTBApi or reading its version throws, the error is dropped and
                    // the paths stay without the version; files there are then copied only if they
                    // exist.
                    try
                    {
                        mtbApiAssembly = System.Reflection.Assembly.Load(@"MTBApi");
                        mtbApiFileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(mtbApiAssembly.Location);

                        mtbConfigFolder += mtbApiFileVersionInfo.ProductVersion;
                        mtbServerFolder += mtbApiFileVersionInfo.ProductVersion;
                    }
                    catch (Exception)
                    {
                    }

                    List<string> files = new List<string>();
                    files.Add(mtbConfigFolder + Path.DirectorySeparatorChar + "Active Configuration.xml");
                    files.Add(mtbServerFolder + Path.DirectorySeparatorChar
                              + "MTB Server Console" + Path.DirectorySeparatorChar + "MTBServer.log");

                    files.Add(zenLogFolder + Path.DirectorySeparatorChar + "UserInformationLog.xml");
                    files.Add(zenLogFolder + Path.DirectorySeparatorChar + "ZENService.log.xml");
                    files.Add(zenLogFolder + Path.DirectorySeparatorChar + "ZEN.log.xml");
                    files.Add(zenLogFolder + Path.DirectorySeparatorChar + @"axcam.log");
                    files.Add(zenLogFolder + Path.DirectorySeparatorChar + @"axcamip.log");

                    // Adds rolled copies .1 through .20 of both service logs, 40 candidates in
                    // all; the copy loop skips any that are missing.
                    for (int index = 1; index <= 20; index++)
                    {
                        files.Add(zenLogFolder + Path.DirectorySeparatorChar + string.Format("ZENService.log.xml.{0}", index));
                        files.Add(zenLogFolder + Path.DirectorySeparatorChar + string.Format("ZEN.log.xml.{0}", index));
                    }


                    // The real-time server log is added only when a client exists, the lookup
                    // returns true and the path is not empty.
                    ILowLevelClient llp = LowLevelProtocolClient.Instance;
                    string llpLogFilePath;
                    if (llp != null && llp.GetRTServerLogFilePath(out llpLogFilePath) && !(string.IsNullOrEmpty(llpLogFilePath)))
                    {
                        files.Add(llpLogFilePath);
                    }

                    foreach (string file in files)
                    {
                        if (File.Exists(file))
                        {
                            // Files are copied flat into the chosen folder by file name with
                            // overwrite on, so backing up into the same folder again replaces
                            // earlier copies.
                            File.Copy(file, storageFolder + Path.DirectorySeparatorChar + Path.GetFileName(file), true);
                        }
                    }

                    // Writes one LastExperiment_<id>.czexp file for each experiment still tracked,
                    // holding its Storage.Xml as UTF-8. Stopped experiments have already been
                    // removed from the dictionary and are not written.
                    foreach (ExperimentRecord experiment in this.experiments.Values)
                    {
                        if (experiment.Experiment != null)
                        {
                            using (var fileStream = System.IO.File.Create(storageFolder + Path.DirectorySeparatorChar + "LastExperiment_" + experiment.Command.ExperimentId + ".czexp"))
                            {
                                Byte[] info = new UTF8Encoding(true).GetBytes(experiment.Experiment.Storage.Xml);
                                fileStream.Write(info, 0, info.Length);
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region External event handler

        // new experiment configuration send from client
        private void ServiceManager_ExperimentChanged(object sender, ExperimentChangedEventArgs e)
        {
            // Runs for every change notification, before any filtering.
            Log.DebugFormat("ServiceManager_ExperimentChanged()");

            if (e.ExperimentRequest != null)
            {
                // Only Start and Stop are handled; other command modes are ignored.
                switch (e.ExperimentRequest.Command.CommandMode)
                {
                    case ExperimentCommand.CommandModeType.Start:
                        {
                            ExperimentRecord record;
                            // A second start with the same experiment id returns early, so its
                            // rows are never inserted twice.
                            if (!experiments.TryGetValue(e.ExperimentRequest.Command.ExperimentId, out record))
                            {
                                record = new ExperimentRecord(e.ExperimentRequest);
                                experiments.Add(e.ExperimentRequest.Command.ExperimentId, record);
                            }
                            else
                            {
                                return;
                            }

                            // Inserting at fixed indexes 3 to 6 puts the newest experiment's rows
                            // at the top of the experiment area and pushes older rows down. They
                            // land between the first separator and Maintenance.
                            this.notifyIconMenu.MenuItems.Add(3, record.FilenameMenu);
                            this.notifyIconMenu.MenuItems.Add(4, record.StateMenu);
                            this.notifyIconMenu.MenuItems.Add(5, record.StateMenu2);
                            this.notifyIconMenu.MenuItems.Add(6, record.Separator);
                          
                            // With no image name, the file row keeps empty text but is still made
                            // visible below.
                            if (!string.IsNullOrEmpty(record.Experiment.ImageName))
                            {
                                record.FilenameMenu.Text = string.Format("File: {0}", record.Experiment.ImageName);
                            }

                            record.IsVisible = true;

                            // Only the first running experiment switches the tray to active and
                            // fills Jump to. Experiments started while another is running leave
                            // the block list built from the first one.
                            if (experiments.Count == 1)
                            {
                                this.iconAnimationTimer.Start();
                                this.serviceIsIdleMenu.Visible = false;
                                this.serviceIsActiveMenu.Visible = true;
                                this.stopExperimentMenu.Visible = true;
                                this.pauseExperimentMenu.Visible = true;
                                this.resumeExperimentMenu.Visible = true;
                                this.jumpBlockMenu.Visible = true;

                              
                                List<int> blockIndex = new List<int>();
                                // Removes duplicates without changing their first order. Where
                                // runs lazily, so Contains sees the indexes already added in this
                                // loop. For example, order 2,0,2,1 gives [2,0,1], which sorting
                                // turns into [0,1,2], and the menu then shows Block 0, Block 1 and
                                // Block 2.
                                foreach (int index in record.Experiment.BlockExecutionOrder.Where((index) => { return !blockIndex.Contains(index); }))
                                {
                                    blockIndex.Add(index);
                                }
                                blockIndex.Sort();

                                this.jumpBlockMenu.MenuItems.Clear();
                                foreach (int index in blockIndex)
                                {
                                    MenuItem block = new MenuItem(string.Format("Block {0}", index));
                                    block.Click += JumpBlock_Click;
                                    // The block index is kept in Tag for JumpBlock_Click, which
                                    // unboxes it as int.
                                    block.Tag = index;

                                    this.jumpBlockMenu.MenuItems.Add(block);
                                }
                            }
                        }
                        break;

                    case ExperimentCommand.CommandModeType.Stop:
                        {
                            ExperimentRecord record;
                            // A stop for an id that is not tracked, or was already removed, is
                            // ignored.
                            if (!experiments.TryGetValue(e.ExperimentRequest.Command.ExperimentId, out record))
                            {
                                return;
                            }

                            record.IsVisible = false;
                            this.experiments.Remove(record.Command.ExperimentId);

                            // Each of the four items is removed by reference, so the rows of other
                            // running experiments stay where they are.
                            this.notifyIconMenu.MenuItems.Remove(record.FilenameMenu);
                            this.notifyIconMenu.MenuItems.Remove(record.StateMenu);
                            this.notifyIconMenu.MenuItems.Remove(record.StateMenu2);
                            this.notifyIconMenu.MenuItems.Remove(record.Separator);

                            // When the last experiment stops, the tray goes back to idle: the
                            // animation stops, the status labels and control items return to their
                            // initial visibility, and the jump items are detached from
                            // JumpBlock_Click and removed.
                            if (experiments.Count == 0)
                            {
                                lock (this.iconAnimationTimer)
                                {
                                    this.iconAnimationTimer.Stop();
                                    // The timer may have stopped on the mirrored frame, so the idle
                                    // icon and its flag are set explicitly.
                                    this.idleIconShown = true;
                                    this.notifyIcon.Icon = this.idleIcon;
                                }
                                this.serviceIsIdleMenu.Visible = true;
                                this.serviceIsActiveMenu.Visible = false;
                                this.stopExperimentMenu.Visible = false;
                                this.pauseExperimentMenu.Visible = false;
                                this.resumeExperimentMenu.Visible = false;
                                this.jumpBlockMenu.Visible = false;

                                foreach (MenuItem item in this.jumpBlockMenu.MenuItems)
                                {
                                    item.Click -= JumpBlock_Click;
                                }
                                this.jumpBlockMenu.MenuItems.Clear();
                            }
                        }
                        break;
                }
            }
        }

        // timer event for icon animation
        private void IconAnimationTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (this.iconAnimationTimer)
            {
                if (!this.iconAnimationTimer.Enabled)
                {
                    return;
                }

                // change the system tray application icon
                if (this.idleIconShown)
                {
                    // A true flag means the idle frame is showing, so the mirrored frame goes up.
                    // Flipping the flag afterwards makes the next tick switch back.
                    this.notifyIcon.Icon = this.acquisitionIcon;
                }
                else
                {
                    this.notifyIcon.Icon = this.idleIcon;
                }
                this.idleIconShown = !this.idleIconShown;
            }
        }

        // service response send from client
        private void Instance_ServiceResponseAvailable(object sender, ServiceResponseAvailableEventArgs e)
        {
            // Only responses with Id "ExperimentState" are handled. SenderId selects the record,
            // and states for experiments that are not tracked are dropped.
            if (e.Response.Id == "ExperimentState")
            {
                ExperimentRecord record;
                if (!experiments.TryGetValue(e.Response.SenderId, out record))
                {
                    return;
                }

                ExperimentStateData data = e.Response.GetPayload<ExperimentStateData>();

                // The first progress line is always rewritten, even when every count below is
                // zero.
                record.StateMenu.Text = string.Format("Block: {0}  Acquired Images: {1}", data.BlockIndexCurrent, data.TotalImagesAcquired);
                string state2 = string.Empty;
                // TimeSeriesCount 0 means no time series part. -1 shows only the current index;
                // any other value shows current/total, for example current 3 of 10 gives "Time
                // Series: 3/10". Each part is followed by two spaces.
                if (data.TimeSeriesCount != 0)
                {
                    if (data.TimeSeriesCount == -1)
                    {
                        state2 += string.Format("Time Series: {0}  ", data.TimeSeriesCurrent);
                    }
                    else
                    {
                        state2 += string.Format("Time Series: {0}/{1}  ", data.TimeSeriesCurrent, data.TimeSeriesCount);
                    }
                }
                // Scene, tile and Z parts are added only when their counts are positive. For
                // example, 4 scenes at scene 2 and 5 Z planes at plane 1, with no time series or
                // tiles, give "Scene: 2/4  Z: 1/5".
                if (data.ScenesCount > 0)
                {
                    state2 += string.Format("Scene: {0}/{1}  ", data.ScenesCurrent, data.ScenesCount);
                }
                if (data.TilesCount > 0)
                {
                    state2 += string.Format("Tile: {0}/{1}  ", data.TilesCurrent, data.TilesCount);
                }
                if (data.ZStackCount > 0)
                {
                    state2 += string.Format("Z: {0}/{1}", data.ZStackCurrent, data.ZStackCount);
                }

                // The second progress line is hidden when no part applies, so the menu shows no
                // empty row.
                if (!string.IsNullOrEmpty(state2))
                {
                    record.StateMenu2.Text = state2;
                    record.StateMenu2.Visible = true;
                }
                else
                {
                    record.StateMenu2.Visible = false;
                }
            }
        }

        private void Instance_ExperimentControllerAvailable(object sender, EventArgs e)
        {
            // This is where experiment start and stop notifications begin to reach
            // ServiceManager_ExperimentChanged; until this event fires, no experiment rows appear.
            ServiceManager.Instance.ExperimentChanged += ServiceManager_ExperimentChanged;
        }

        #endregion
        #endregion
    }
}
