/*
 * Describes the whole user interface: commands, menu, tool bars, tool area, data area, status bar,
 * windows, document window templates and processing methods. Load reads an application file and a
 * user file into ConfigNodes and builds every section from their merge. FromXml and GetXml convert
 * the object to and from XML, while Merge and MergeFromStream fold in other configurations section
 * by section. A change to the watched application file triggers a reload one second later,
 * followed by ConfigurationChanged. Instance holds one shared object created on first access.
 */
namespace Zenlelio.Micro.UI.Configuration
{
    using System;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Windows;
    using System.Windows.Threading;
    using System.Xml.Serialization;

    using Zenlelio.Micro.Core;
    using Zenlelio.Micro.Interface;
    using Zenlelio.Micro.Utilities;

    [Serializable]
    public class UIConfiguration : IZisConfigure
    {
        /// <summary>
        /// Raised on the dispatcher thread after a change to the watched application file has been
        /// reloaded.
        /// </summary>
        public event EventHandler ConfigurationChanged;

        /// <summary>
        /// The nodes read from the two files are kept across loads, and Load empties each one only
        /// when its file exists.
        /// </summary>
        private ConfigNode applicationConfigNode = new ConfigNode();
        private ConfigNode userConfigNode = new ConfigNode();
        private FileSystemWatcher fileSystemWatcher;
        private string applicationConfiguration;
        private string userConfiguration;

        private UICommandCollection commands;

        private UIMenu menu;

        private UIToolBars toolBars;

        private UIStatusBar statusBar;

        private UIToolArea toolArea;

        private UIToolAreaTabItem dataArea;

        private UIProcessingMethodes processingMethodes;

        private UIWindowCollection windows;

        private UIDocumentWindowTemplateCollection documentWindowTemplates;

        private string timingInfo;

        /// <summary>
        /// Backing field of Instance.
        /// </summary>
        private static UIConfiguration sharedInstance;

        /// <summary>
        /// Not null while a reload is pending. WatcherChanged uses it to collapse several change
        /// events into one reload.
        /// </summary>
        private DispatcherTimer dispatcherTimer;

        private ConfigNode configNode = new ConfigNode();

        /// <summary>
        /// Measures the duration of GetXml and Merge for TimingInfo.
        /// </summary>
        private MeasTime ms = new MeasTime();

        public UIConfiguration()
        {
        }

        /// <summary>
        /// Reused by the Items getter, which refills it on every read.
        /// </summary>
        private Collection<object> items = new Collection<object>();

        [XmlIgnore]
        public object Items
        {
            // Rebuilds the list on each read, in a fixed order, from whichever of the eight
            // sections are not null. The same Collection object is returned every time, so a list
            // obtained earlier changes on the next read.
            get
            {
                this.items.Clear();

                if (this.commands != null)
                {
                    this.items.Add(this.commands);
                }

                if (this.menu != null)
                {
                    this.items.Add(this.menu);
                }

                if (this.toolBars != null)
                {
                    this.items.Add(this.toolBars);
                }

                if (this.toolArea != null)
                {
                    this.items.Add(this.toolArea);
                }

                if (this.dataArea != null)
                {
                    this.items.Add(this.dataArea);
                }

                if (this.windows != null)
                {
                    this.items.Add(this.windows);
                }

                if (this.statusBar != null)
                {
                    this.items.Add(this.statusBar);
                }

                if (this.processingMethodes != null)
                {
                    this.items.Add(this.processingMethodes);
                }
                
                return this.items;
            }
        }

        /// <summary>
        /// The view a screen puts in place of the document area (batch processing puts its item list there).
        /// </summary>
        [XmlIgnore]
        public object AlternativeCenterScreenArea { get; set; }

        /// <summary>
        /// Whether AlternativeCenterScreenArea is shown in place of the document area.
        /// </summary>
        [XmlIgnore]
        public bool ShowAlternativeCenterScreenArea { get; set; }

        [XmlIgnore]
        public string TimingInfo
        {
            get
            {
                return this.timingInfo;
            }

            set
            {
                this.timingInfo = value;
            }
        }

        /// <summary>
        /// Drops the loaded sections and disposes the watcher. userConfiguration and statusBar are
        /// left untouched.
        /// </summary>
        public void Clear()
        {
            this.applicationConfiguration = null;
            this.commands = null;
            this.toolArea = null;
            this.menu = null;
            this.toolBars = null;
            this.windows = null;
            this.documentWindowTemplates = null;
            this.dataArea = null;
            this.processingMethodes = null;
            if (this.fileSystemWatcher != null)
            {
                this.fileSystemWatcher.Dispose();
            }

            this.fileSystemWatcher = null;
        }

        public string GetXml()
        {
            // The serializer reads every public property not marked XmlIgnore through its getter.
            // The lazy getters create each section that is null, so all those sections exist after
            // this call.
            this.ms.Start();
            // 'UI' is the default XML namespace. FromXml uses the same one, so text written here
            // can be read back there.
            XmlSerializer serializer = new XmlSerializer(typeof(UIConfiguration), "UI");
            TextWriter textWriter = new UTF8StringWriter();
            serializer.Serialize(textWriter, this);
            // The elapsed time is kept as text in TimingInfo.
            this.timingInfo = this.ms.StopMessage(1, "GetXmlString");
            return textWriter.ToString();
        }

        public void Load(string applicationConfiguration, string userConfiguration)
        {
            // Clear disposes the old watcher and resets the section fields, so Initialize below
            // builds those sections on new instances. statusBar is not reset, so
            // StatusBar.Initialize runs on the existing instance.
            this.Clear();

            // When a file does not exist its node is not emptied, so content merged from that file
            // by an earlier Load is still part of the merge below. For the application file, no
            // watcher is created in that case either.
            if (File.Exists(applicationConfiguration))
            {
                if (this.applicationConfigNode.ChildNodes != null)
                {
                    this.applicationConfigNode.ChildNodes.Clear();
                }

                this.applicationConfigNode.MergeFile(applicationConfiguration);
                this.applicationConfiguration = applicationConfiguration;

                // Watches only the application file: the path's directory is watched with the file
                // name as filter, reacting to last-write changes. BeginInit and EndInit bracket
                // the setup of the watcher's properties.
                this.fileSystemWatcher = new FileSystemWatcher();
                this.fileSystemWatcher.BeginInit();
                this.fileSystemWatcher.IncludeSubdirectories = false;
                this.fileSystemWatcher.Path = Path.GetDirectoryName(applicationConfiguration);
                this.fileSystemWatcher.Filter = Path.GetFileName(applicationConfiguration);
                this.fileSystemWatcher.Changed += this.fileSystemWatcher_Changed;
                this.fileSystemWatcher.NotifyFilter = NotifyFilters.LastWrite;
                this.fileSystemWatcher.EnableRaisingEvents = true;
                this.fileSystemWatcher.EndInit();
            }

            if (File.Exists(userConfiguration))
            {
                if (this.userConfigNode.ChildNodes != null)
                {
                    this.userConfigNode.ChildNodes.Clear();
                }

                this.userConfigNode.MergeFile(userConfiguration);
                // Clear does not reset userConfiguration, so it keeps the last existing user file
                // path even after that file is gone.
                this.userConfiguration = userConfiguration;
            }

            // The application node is merged first and the user node second. Initialize then
            // rebuilds every section from the combined node and keeps that node as configNode.
            ConfigNode configuration = new ConfigNode();
            configuration.Merge(this.applicationConfigNode, 0);
            configuration.Merge(this.userConfigNode, 0);

            this.Initialize(configuration);
        }

        /// <summary>
        /// The watcher raises Changed on a thread other than the UI thread, so the handling is sent
        /// to the application's dispatcher. Invoke waits until WatcherChanged has run.
        /// </summary>
        void fileSystemWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            FileSystemWatcherDelegate fileSystemWatcherDelegate = new FileSystemWatcherDelegate(this.WatcherChanged);
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, fileSystemWatcherDelegate);
        }

        delegate void FileSystemWatcherDelegate();
        public void WatcherChanged()
        {
            // A one-second timer is started only when none is pending, so any further change
            // events before it fires lead to the same single reload.
            if (this.dispatcherTimer == null)
            {
                this.dispatcherTimer = new DispatcherTimer();
                this.dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
                this.dispatcherTimer.Tick += new EventHandler(this.dispatcherTimer_Tick);
                this.dispatcherTimer.Start(); 
            }
        }

        void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped and dropped before reloading, so a change seen during or after
            // the reload starts a new timer.
            this.dispatcherTimer.Stop();
            this.dispatcherTimer = null;

            // Load disposes the current watcher and creates a new one for the same path.
            this.Load(this.applicationConfiguration, this.userConfiguration);
            
            if (this.ConfigurationChanged != null)
            {
                this.ConfigurationChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Builds a new instance from XML text in the 'UI' namespace and records the parse time in
        /// its TimingInfo.
        /// </summary>
        public static UIConfiguration FromXml(string s)
        {
            MeasTime ms = new MeasTime();
            ms.Start();
            XmlSerializer serializer = new XmlSerializer(typeof(UIConfiguration), "UI");
            TextReader textReader = new StringReader(s);
            UIConfiguration instance = (UIConfiguration)serializer.Deserialize(textReader);
            textReader.Close();
            instance.TimingInfo = ms.StopMessage(1, "FromXmlString");
            return instance;
        }

        public static UIConfiguration FromXmlFile(string path)
        {
            // A path with no file yields null, which lets MergeFromStream fall back to its stream.
            if (!File.Exists(path))
            {
                return null;
            }

            var reader = new StreamReader(path);
            string xml = reader.ReadToEnd();
            reader.Close();
            return UIConfiguration.FromXml(xml);
        }

        public static UIConfiguration Instance
        {
            get
            {
                // The object is created on first access, and later reads return the same object.
                if (UIConfiguration.sharedInstance == null)
                {
                    UIConfiguration.sharedInstance = new UIConfiguration();
                }

                return UIConfiguration.sharedInstance; 
            }
        }

        /// <summary>
        /// Commands and the other section properties create an empty section on first read, so they
        /// return null only if null was assigned.
        /// </summary>
        public UICommandCollection Commands
        {
            get
            {
                if (this.commands == null)
                {
                    this.commands = new UICommandCollection();
                }

                return this.commands;
            }

            set
            {
                this.commands = value;
            }
        }

        public void AddCommand(UICommand command)
        {
            if (this.commands == null)
            {
                this.commands = new UICommandCollection();
            }

            // A command whose key is already present is merged into the existing command, so keys
            // stay unique.
            if (this.commands.Contains(command.Key))
            {
                this.commands[command.Key].Merge(command);
            }
            else
            {
                this.commands.Add(command);
            }
        }

        public UIMenu Menu
        {
            get
            {
                if (this.menu == null)
                {
                    this.menu = new UIMenu();
                }

                return this.menu;
            }

            set
            {
                this.menu = value;
            }
        }

        public UIToolBars ToolBars
        {
            get
            {
                if (this.toolBars == null)
                {
                    this.toolBars = new UIToolBars();
                }

                return this.toolBars;
            }

            set
            {
                this.toolBars = value;
            }
        }

        public UIStatusBar StatusBar
        {
            get
            {
                if (this.statusBar == null)
                {
                    this.statusBar = new UIStatusBar();
                }

                return this.statusBar;
            }

            set
            {
                this.statusBar = value;
            }
        }
        

        public UIToolArea ToolArea
        {
            get
            {
                if (this.toolArea == null)
                {
                    this.toolArea = new UIToolArea();
                }

                return this.toolArea;
            }

            set
            {
                this.toolArea = value;
            }
        }

        /// <summary>
        /// Gets the tool area at the left of the main window (the tool area of this configuration).
        /// </summary>
        [XmlIgnore]
        public UIToolArea LeftToolArea
        {
            get
            {
                return this.ToolArea;
            }
        }

        public UIToolAreaTabItem DataArea
        {
            get
            {
                if (this.dataArea == null)
                {
                    this.dataArea = new UIToolAreaTabItem();
                }

                return this.dataArea;
            }

            set
            {
                this.dataArea = value;
            }
        }

        public UIProcessingMethodes ProcessingMethodes
        {
            get
            {
                if (this.processingMethodes == null)
                {
                    this.processingMethodes = new UIProcessingMethodes();
                }

                return this.processingMethodes;
            }

            set
            {
                this.processingMethodes = value;
            }
        }

        /// <summary>
        /// Gets the processing methods (ProcessingMethodes) as entries with their groups and
        /// functions.
        /// </summary>
        [XmlIgnore]
        public System.Collections.Generic.IEnumerable<Zenlelio.Micro.Application.Configuration.UIProcessingMethodsItem> ProcessingMethods
        {
            get
            {
                // A new list is built on each read, with one entry per item of ProcessingMethodes,
                // converted from that item's config node.
                var list = new System.Collections.Generic.List<Zenlelio.Micro.Application.Configuration.UIProcessingMethodsItem>();
                foreach (var item in this.ProcessingMethodes.Items)
                {
                    list.Add(Zenlelio.Micro.Application.Configuration.UIProcessingMethodsItem.FromConfigNode(item.GetConfigNode() as ConfigNode));
                }
                return list;
            }
        }

        /// <summary>
        /// Gets the methods of batch processing, read from the Items of the BatchProcessingMethodes node.
        /// </summary>
        [XmlIgnore]
        public System.Collections.Generic.IEnumerable<Zenlelio.Micro.Application.Configuration.UIProcessingMethodsItem> BatchProcessingMethods
        {
            // Read from the stored configNode on every access, so the result reflects the last
            // Initialize.
            get { return Zenlelio.Micro.Application.Configuration.UIProcessingMethodsItem.FromConfigNodes(this.configNode == null ? null : this.configNode.OpenChildNode("BatchProcessingMethodes/Items", true)); }
        }

        /// <summary>
        /// Gets the methods of table processing, read from the Items of the TableProcessingMethodes node.
        /// </summary>
        [XmlIgnore]
        public System.Collections.Generic.IEnumerable<Zenlelio.Micro.Application.Configuration.UIProcessingMethodsItem> TableProcessingMethods
        {
            get { return Zenlelio.Micro.Application.Configuration.UIProcessingMethodsItem.FromConfigNodes(this.configNode == null ? null : this.configNode.OpenChildNode("TableProcessingMethodes/Items", true)); }
        }

        public UIWindowCollection Windows
        {
            get
            {
                if (this.windows == null)
                {
                    this.windows = new UIWindowCollection();
                }

                return this.windows;
            }

            set
            {
                this.windows = value;
            }
        }

        public void AddWindow(UIWindow window)
        {
            if (this.windows == null)
            {
                this.windows = new UIWindowCollection();
            }

            // As with AddCommand, a window with an existing key is merged into it instead of
            // added.
            if (this.windows.Contains(window.Key))
            {
                this.windows[window.Key].Merge(window);
            }
            else
            {
                this.windows.Add(window);
            }
        }

        public UIDocumentWindowTemplateCollection DocumentWindowTemplates
        {
            get
            {
                if (this.documentWindowTemplates == null)
                {
                    this.documentWindowTemplates = new UIDocumentWindowTemplateCollection();
                }

                return this.documentWindowTemplates;
            }

            set
            {
                this.documentWindowTemplates = value;
            }
        }

        public void AddDocumentWindowTemplate(UIDocumentWindowTemplate template)
        {
            if (this.documentWindowTemplates == null)
            {
                this.documentWindowTemplates = new UIDocumentWindowTemplateCollection();
            }

            // As with AddCommand, a template with an existing key is merged into it instead of
            // added.
            if (this.documentWindowTemplates.Contains(template.Key))
            {
                this.documentWindowTemplates[template.Key].Merge(template);
            }
            else
            {
                this.documentWindowTemplates.Add(template);
            }
        }

        /// <summary>
        /// Merges an extension's configuration: the one in userFileName when that file exists (a
        /// user's copy takes precedence), else the one in stream (the extension's embedded default).
        /// The stream is left open.
        /// </summary>
        public void MergeFromStream(string userFileName, Stream stream)
        {
            // Only when FromXmlFile returns null for the user file is the stream read.
            UIConfiguration other = FromXmlFile(userFileName);
            if (other == null && stream != null)
            {
                other = FromXml(new StreamReader(stream).ReadToEnd());
            }

            // With neither source available, Merge receives null and changes nothing.
            this.Merge(other);
        }

        public void Merge(UIConfiguration other)
        {
            // The timer starts before the null check, so a null argument returns without updating
            // TimingInfo.
            this.ms.Start();

            if (other == null)
            {
                return;
            }

            // The lazy getters of other never return null, so every branch runs. As a side effect,
            // they create empty sections on other.
            if (other.Commands != null)
            {
                // Commands, document window templates and windows are added entry by entry,
                // merging by key. The other sections use their own Merge.
                foreach (UICommand command in other.Commands)
                {
                    this.AddCommand(command);
                }
            }

            if (other.ToolArea != null)
            {
                this.ToolArea.Merge(other.ToolArea);
            }

            if (other.Menu != null)
            {
                this.Menu.Merge(other.Menu);
            }

            if (other.DocumentWindowTemplates != null)
            {
                foreach (var template in other.DocumentWindowTemplates)
                {
                    this.AddDocumentWindowTemplate(template);
                }
            }

            if (other.DataArea != null)
            {
                this.DataArea.Merge(other.DataArea);
            }

            if (other.ToolBars != null)
            {
                this.ToolBars.Merge(other.ToolBars);
            }

            if (other.ProcessingMethodes != null)
            {
                this.ProcessingMethodes.Merge(other.ProcessingMethodes);
            }

            if (other.Windows != null)
            {
                foreach (var window in other.Windows)
                {
                    this.AddWindow(window);
                }
            }

            if (other.StatusBar != null)
            {
                this.StatusBar.Merge(other.StatusBar);
            }

            this.TimingInfo = this.ms.StopMessage(1, "Merge");
        }

        public object GetConfigNode()
        {
            return this.configNode;
        }

        public void Initialize(object configNode)
        {
            // An argument that is not a ConfigNode stores null and leaves the sections as they
            // were. GetConfigNode then returns null, and the batch and table method lists pass
            // null on to FromConfigNodes.
            this.configNode = configNode as ConfigNode;

            if (this.configNode == null)
            {
                return;
            }

            // Each section is filled from the child node of its own name, and is created first if
            // it is null.
            this.Commands.Initialize(this.configNode.OpenChildNode("Commands", true));
            this.DocumentWindowTemplates.Initialize(this.configNode.OpenChildNode("DocumentWindowTemplates", true));
            this.Menu.Initialize(this.configNode.OpenChildNode("Menu", true));
            this.ToolBars.Initialize(this.configNode.OpenChildNode("ToolBars", true));
            this.ToolArea.Initialize(this.configNode.OpenChildNode("ToolArea", true));
            this.DataArea.Initialize(this.configNode.OpenChildNode("DataArea", true));
            this.Windows.Initialize(this.configNode.OpenChildNode("Windows", true));
            this.StatusBar.Initialize(this.configNode.OpenChildNode("StatusBar", true));
            this.ProcessingMethodes.Initialize(this.configNode.OpenChildNode("ProcessingMethodes", true));
        }
    }
}
