/*
 * Scans the ImageJ installation folder into a tree of processing functions, hooks that tree into
 * the processing view model, registers an options page, and keeps each function's parameters
 * across sessions. At application start InitializeCore reads the shared default flags from the
 * initialization settings, adds the options page and calls LoadFunctionTree. LoadFunctionTree
 * clears the ImageJ root, rebuilds it from disk through BuildImageJTree (which opens jar archives
 * with ProcessJarFile), and then overlays saved parameters from FunctionParameterStore. On
 * uninitialize the defaults are written back, and, when the last load built the whole tree, the
 * tree's parameters are saved before the tree is removed. A private singleton event lets InvalidateFunctionTree make every subscribed instance
 * save, unload and rebuild its tree, while derived classes decide where the tree lives by
 * supplying ProcessingViewModel and ImageJRoot.
 */
namespace Zenlelio.Micro.Extensions.ImageJ
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Windows.Data;
    using System.Xml;
    using System.Xml.Linq;

    using ICSharpCode.SharpZipLib.Zip;
    using Zenlelio.Micro.Application;
    using Zenlelio.Micro.Diagnostics;
    using Zenlelio.Micro.ImageJPlugin;
    using Zenlelio.Micro.Processing.ViewModels;
    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Utilities;
    using Zenlelio.Micro.ViewModels;
    using Zenlelio.Micro.Interfaces;


    /// <summary>
    /// An extension that adds the ImageJ functions found in the ImageJ installation
    /// to the processing function tree.
    /// </summary>
    public abstract class ImageJExtensionBase : ApplicationExtension
    {
        /// <summary>
        /// Logger Instance
        /// </summary>
        [NotNull]
        internal static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(ImageJExtensionBase));

        /// <summary>
        /// Used to check if this is the first time load or not (required to install ImageJ
        /// if the current installation is invalid.)
        /// </summary>
        private static bool isFirstTimeLoad = true;

        /// <summary>
        /// Contains a local options item
        /// </summary>
        private readonly UIOptionsItem optionsItem;

        /// <summary>
        /// Indicates whether the function tree was fully built by the last load.
        /// </summary>
        private bool isTreeLoaded;

        /// <summary>
        /// Keeps the parameters of ImageJ functions in the tree saved in an XML file.
        /// </summary>
        private readonly FunctionParameterStore parameterStore = new FunctionParameterStore(
            Path.Combine(
                ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.ApplicationData),
                "ImageJ",
                "SavedParameters.xml"));

        /// <summary>
        /// Initializes a new instance of the ImageJExtensionBase class.
        /// </summary>
        protected ImageJExtensionBase()
        {
            // The name comes from the concrete derived type, so each subclass registers under its
            // own class name.
            this.Name = this.GetType().Name;
            this.Description = "processing integration for ImageJ";

            // When the license check fails, optionsItem stays null; InitializeCore applies the
            // same check before LoadOptions uses the item.
            if (ZENLicensor.Instance.IsEnabledZEN)
            {
                var controlType = typeof(ImageJOptionControl);
                // Assembly.ToString() gives the assembly display name and Type.ToString() the full
                // type name, so Source holds those two strings joined by ';'. DataContext is a key
                // string, not an object.
                this.optionsItem = new UIOptionsItem("ImageJ Plugin")
                                   {
                                       Source = controlType.Assembly + ";" + controlType,
                                       LocalizerID = "ImageJ_Options",
                                       Group = "Software",
                                       DataContext = "ImageJOptions"
                                   };
            }
        }

        /// <summary>
        /// Gets or sets DefaultConversionStrategy
        /// </summary>
        internal static ImagejConversionStrategy DefaultConversionStrategy { get; set; }

        /// <summary>
        /// Gets or sets DefaultPreferredFormat
        /// </summary>
        internal static ImagejPreferredFormat DefaultPreferredFormat { get; set; }

        /// <summary>
        /// Gets or sets DefaultHasInput
        /// </summary>
        internal static bool DefaultHasInput { get; set; }

        /// <summary>
        /// Gets or sets DefaultHasOutput
        /// </summary>
        internal static bool DefaultHasOutput { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether EnableShift
        /// </summary>
        internal static bool EnableShift { get; set; }

        /// <summary>
        /// Gets the view model.
        /// </summary>
        public abstract ProcessingViewModel ProcessingViewModel { get; }

        /// <summary>
        /// Gets the ImageJ root item - either within the ProcessingViewModel or as a child of another function.
        /// </summary>
        [NotNull]
        protected abstract FunctionTreeItem ImageJRoot { get; }

        /// <summary>
        /// Gets or sets a value indicating whether this is the first time load or not.
        /// </summary>
        private static bool IsFirstTimeLoad
        {
            // The backing field is static, so the flag is shared by every derived extension in the
            // process, and only the first one to initialize does the one-time work.
            get { return isFirstTimeLoad; }
            set { isFirstTimeLoad = value; }
        }

        /// <summary>
        /// Notify deriving classes that function tree need to be invalidated.
        /// </summary>
        public static void InvalidateFunctionTree()
        {
            // Raises the reloader's event synchronously on the calling thread; every instance
            // currently subscribed through LoadFunctionTree saves and rebuilds its tree before
            // this call returns.
            FunctionTreeReloader.Instance.InvalidateFunctions();
        }

        /// <summary>
        /// Initializes the extension - most likely this
        /// happens as soon as ZEN starts and before
        /// the images have been loaded.
        /// </summary>
        /// <param name="application">The application instance.</param>
        /// <param name="extensionInitializeMode">The initialize mode.</param>
        /// <param name="parameters">Some parameters.</param>
        protected override void InitializeCore(object application, ExtensionInitializeMode extensionInitializeMode, object parameters)
        {
            // Without the license nothing happens here: no tree, no options page, and the static
            // defaults keep their previous values (the type defaults on first use).
            if (ZENLicensor.Instance.IsEnabledZEN)
            {
                // Only application start loads anything; other initialize modes leave the tree and
                // options untouched.
                if (extensionInitializeMode == ExtensionInitializeMode.ApplicationStart)
                {
                    // Locking on the shared type object serializes the first-time check across all
                    // derived extensions, so the installation path is updated at most once even if
                    // two instances initialize at the same time.
                    lock (typeof(ImageJExtensionBase))
                    {
                        // if it is first time load then add the localizer entries
                        // and also if proper installation doesnt exist the update the paths
                        if (IsFirstTimeLoad)
                        {
                            // add localizer entries to main localizer
                            AddLocalizerEntries();

                            // if the installation is invalid then load the paths
                            if (!ImageJCaller.IsInstallationOk())
                            {
                                // Update Paths
                                ImageJCaller.UpdateImageJPath();
                            }

                            // The flag is cleared only after the path update has run, so if
                            // UpdateImageJPath throws, the exception leaves the lock with the flag
                            // still true and the next initialization tries again.
                            IsFirstTimeLoad = false;
                        }
                    }

                    // reads the parameters from the InitializationSettings
                    EnableShift = InitializationSettings.Instance.GetValue("ImageJ", "EnableShift", true);
                    // Along with EnableShift above, a missing key falls back to the literal given:
                    // true for EnableShift and false for both input and output flags.
                    DefaultHasInput = InitializationSettings.Instance.GetValue("ImageJ", "DefaultHasInput", false);
                    DefaultHasOutput = InitializationSettings.Instance.GetValue("ImageJ", "DefaultHasOutput", false);

                    ImagejConversionStrategy convStrategy;
                    // An absent key yields an empty string, which Enum.TryParse rejects, so
                    // DefaultConversionStrategy keeps its current value. For example, "Foo" also
                    // fails and leaves it unchanged.
                    string convSt = InitializationSettings.Instance.GetValue(
                        "ImageJ",
                        "DefaultConversionStrategy",
                        string.Empty);
                    if (Enum.TryParse(convSt, out convStrategy))
                    {
                        DefaultConversionStrategy = convStrategy;
                    }

                    ImagejPreferredFormat prefFormat;
                    string prefForm = InitializationSettings.Instance.GetValue(
                        "ImageJ",
                        "DefaultPreferredFormat",
                        string.Empty);
                    // Mirrors the conversion strategy: UninitializeCore writes the enum name with
                    // ToString(), and that name parses back here on the next start.
                    if (Enum.TryParse(prefForm, out prefFormat))
                    {
                        DefaultPreferredFormat = prefFormat;
                    }

                    // The options page is added before the tree is built, so the page appears even
                    // if tree loading fails and is only logged.
                    LoadOptions();

                    // load image j stuff
                    LoadFunctionTree();
                }
            }
        }

        /// <summary>
        /// Loads the ImageJ function tree.
        /// </summary>
        protected void LoadFunctionTree()
        {
            // The whole rebuild is wrapped so that any failure is logged instead of escaping into
            // extension initialization or into the invalidation event.
            try
            {
                this.isTreeLoaded = false;
                var viewModel = this.ProcessingViewModel;

                var root = this.ImageJRoot;

                // The old root is detached from the view model and emptied first, so every rebuild
                // starts from an empty tree rather than appending duplicates.
                viewModel.RemoveMethod(root);
                root.Clear();

                var baseFolder = ImageJCaller.RootFolder;
                // With no installation folder configured, the method returns here and leaves the
                // ImageJ root removed and empty.
                if (string.IsNullOrWhiteSpace(baseFolder))
                {
                    return;
                }

                // When the ImageJ root is the view model's whole functions tree, items are built
                // into a temporary "tmp" node and then added at the top level one by one, instead
                // of adding the functions tree to itself.
                var actualRoot = root == viewModel.FunctionsTree ?
                                                     new FunctionTreeItem("tmp") :
                                                     root;

                // The scan fills the node with folder nodes and function leaves carrying default
                // parameters; the next line replaces those defaults with saved copies wherever the
                // identifiers match.
                BuildImageJTree(new DirectoryInfo(baseFolder), actualRoot);

                parameterStore.LoadSavedFunctionParameters(actualRoot);

                if (root == actualRoot)
                {
                    viewModel.AddMethodAtRoot(root);
                }
                else
                {
                    // ToArray snapshots the children before Clear detaches them from the temporary
                    // node, so each is added at the root without still being held by "tmp".
                    var children = actualRoot.ToArray();
                    actualRoot.Clear();
                    foreach (FunctionTreeItem child in children)
                    {
                        viewModel.AddMethodAtRoot(child);
                    }
                }

                this.isTreeLoaded = true;
            }
            catch (Exception exc)
            {
                // The exception is logged, not rethrown, so the caller continues with whatever
                // partial or empty tree was built.
                Log.ErrorFormat("Failed to load FunctionTree with exception {0}", exc);
            }

            // remove and than add to make sure we dont subscribe twice
            FunctionTreeReloader.Instance.FunctionTreeInvalidated -= this.OnFunctionTreeInvalidated;
            // Removing first makes the subscription happen only once. Reloads through
            // OnFunctionTreeInvalidated call this method again, and -= on a handler that is not
            // attached does nothing.
            FunctionTreeReloader.Instance.FunctionTreeInvalidated += this.OnFunctionTreeInvalidated;
        }

        /// <summary>
        /// Called when the extension is uninitialized (e.g. ZEN shuts down)
        /// </summary>
        /// <param name="extensionUninitializeMode">The uninitialize mode.</param>
        protected override void UninitializeCore(ExtensionUninitializeMode extensionUninitializeMode)
        {
            // Reverses the reads in InitializeCore; the enums are stored by name so that
            // Enum.TryParse can read them back.
            InitializationSettings.Instance.SetValue("ImageJ", "EnableShift", EnableShift);
            InitializationSettings.Instance.SetValue("ImageJ", "DefaultHasInput", DefaultHasInput);
            InitializationSettings.Instance.SetValue("ImageJ", "DefaultHasOutput", DefaultHasOutput);
            InitializationSettings.Instance.SetValue("ImageJ", "DefaultConversionStrategy", DefaultConversionStrategy.ToString());
            InitializationSettings.Instance.SetValue("ImageJ", "DefaultPreferredFormat", DefaultPreferredFormat.ToString());
            // The tree is unloaded, which saves its parameters to disk, before the options page is
            // removed.
            UnloadFunctionTree();
            UnloadOptions();
        }

        /// <summary>
        /// Saves the parameters of the existing function tree and unloads it.
        /// </summary>
        protected void UnloadFunctionTree()
        {
            // stop listening for invalidation of the function tree
            FunctionTreeReloader.Instance.FunctionTreeInvalidated -= this.OnFunctionTreeInvalidated;

            // Parameters are saved before removal so that values edited in the tree survive.
            // SaveFunctionParameters rewrites the whole XML file from this tree's current
            // contents.
            FunctionTreeItem root = this.ImageJRoot;
            if (this.isTreeLoaded)
            {
                this.parameterStore.SaveFunctionParameters(root);
            }
            this.ProcessingViewModel.RemoveMethod(root);
        }

        /// <summary>
        /// Builds the function tree from the folder at specified path. Note that only
        /// files with the extensions '.txt', '.ijm', '.js', '.jar' and '.class' are considered as functions.
        /// </summary>
        /// <param name="rootDir">Root folder to look for the functions.</param>
        /// <param name="subTreeRoot">The root that holds all the functions found in the folders. (outputs of this method are placed here.)</param>
        private static void BuildImageJTree(DirectoryInfo rootDir, ICollection<FunctionTreeItem> subTreeRoot)
        {
            // .. Populate Folders
            foreach (DirectoryInfo dir in rootDir.EnumerateDirectories())
            {
                // skip unnecessary folders
                if (dir.Name == "luts" || dir.Name == "images" || dir.Name == "java" || dir.Name=="jre")
                {
                    // These folder names are skipped at every depth because the check runs on each
                    // recursive call; the comparison is exact and case-sensitive.
                    continue;
                }

                // A folder becomes a node with a null function key and false for the flag that
                // function leaves set to true.
                var newSubTreeRoot = new FunctionTreeItem(
                    null,
                    dir.Name,
                    false,
                    null,
                    null,
                    null) { Name = dir.Name };

                // Depth-first: the folder's subtree is fully built before the folder node is
                // attached.
                BuildImageJTree(dir, newSubTreeRoot);

                // Folders that contain no usable functions, including folders holding only empty
                // subfolders, are left out. For example, a folder holding only readme.txt is
                // dropped.
                if (newSubTreeRoot.Any())
                {
                    subTreeRoot.Add(newSubTreeRoot);
                }
            }

            // ..Populate Files
            var availableFileTypes = new[] { ".txt", ".ijm", ".js", ".jar", ".class" };
            // Only this folder's own files are listed here; subfolders were handled above, so
            // within each node the folders come before the files.
            foreach (var method in rootDir.EnumerateFiles())
            {
                // Lower-casing makes ".IJM" and ".ijm" match the same entry.
                var extension = (Path.GetExtension(method.Name)).ToLowerInvariant();

                if (!availableFileTypes.Contains(extension))
                {
                    continue;
                }

                var fileName = method.Name.ToUpperInvariant();
                // A case-insensitive substring test on the whole file name: "License.txt",
                // "my_readme.ijm" and "About_Plugin.jar" are all skipped.
                if (fileName.Contains("LICENSE") || fileName.Contains("README") || fileName.Contains("ABOUT"))
                {
                    continue;
                }

                var strippedName = Path.GetFileNameWithoutExtension(method.Name);

                if (extension == ".jar")
                {
                    // jar files may contain multiple functions
                    // we need to check whats inside
                    try
                    {
                        // minor optimization to stop from searching plugins.config when old not updated jars exists
                        if (!strippedName.Contains("_"))
                        {
                            // Inside the try, continue skips the file completely: "ij.jar" has no
                            // underscore, so it is neither opened nor listed as a single macro.
                            continue;
                        }

                        var functionDirList = new List<string>();
                        var functionNameList = new List<string>();

                        // Fills two parallel lists with one entry per "Plugin" line of the jar's
                        // plugins.config; index i refers to the same entry in both lists.
                        ProcessJarFile(method.FullName, functionDirList, functionNameList);

                        for (int i = 0; i < functionDirList.Count; ++i)
                        {
                            // An entry whose name is exactly "-" after quote and space stripping
                            // produces no item.
                            if (functionNameList[i] == "-")
                            {
                                continue;
                            }

                            // adjust stripped name
                            strippedName = functionNameList[i];

                            // Each config entry becomes its own leaf with the macro key. All of
                            // them point at the same jar file but differ in Command.
                            var jarMethodTreeItem = new FunctionTreeItem(
                                GetFunctionKey(extension),
                                strippedName,
                                true,
                                null,
                                null,
                                null)
                            {
                                Name = functionNameList[i]
                            };

                            // Builds a FunctionParameters node named after the entry, holding
                            // ImageJParameters. FilePath plus Command forms the identifier
                            // FunctionParameterStore matches on, so entries of one jar do not
                            // collide.
                            var sdocParameters = new XStorage("FunctionParameters");
                            sdocParameters.SetAttributeValue("Name", strippedName);

                            var imageJparameters = sdocParameters.OpenElement("ImageJParameters");
                            imageJparameters.SetElementValue("FilePath", method.FullName);
                            imageJparameters.SetElementValue("Command", strippedName);
                            // Jar entries take the configured HasInput and HasOutput defaults,
                            // while plain files below always get false.
                            imageJparameters.SetElementValue("HasInput", DefaultHasInput);
                            imageJparameters.SetElementValue("HasOutput", DefaultHasOutput);
                            imageJparameters.SetElementValue("PreferredFormat", DefaultPreferredFormat);
                            imageJparameters.SetElementValue("ConversionStrategy", DefaultConversionStrategy);

                            jarMethodTreeItem.FunctionParameters = sdocParameters;

                            subTreeRoot.Add(jarMethodTreeItem);
                        }

                        // Once the jar has been read, continue skips the generic single-file item,
                        // even if the config listed no functions.
                        continue;
                    }
                    catch
                    {
                    }
                }

                // Reached by scripts, class files and jars whose processing threw. Underscores
                // become spaces and the ends are trimmed, so "Gaussian_Blur_.ijm" gives "Gaussian
                // Blur " and then "Gaussian Blur".
                strippedName = strippedName.Replace("_", " ");
                strippedName = strippedName.Trim();

                var methodTreeItem =
                    new FunctionTreeItem(
                        GetFunctionKey(extension),
                        strippedName,
                        true,
                        null,
                        null,
                        null) { Name = strippedName };

                // Same layout as the jar entries but with HasInput and HasOutput fixed to false.
                // Without a Command, the identifier of a script is its path followed by ":".
                var root = new XStorage("FunctionParameters");
                root.SetAttributeValue("Name", strippedName);
                var xstorage = root.OpenElement("ImageJParameters");
                xstorage.SetElementValue("FilePath", method.FullName);
                xstorage.SetElementValue("HasInput", false);
                xstorage.SetElementValue("HasOutput", false);
                xstorage.SetElementValue("PreferredFormat", DefaultPreferredFormat);
                xstorage.SetElementValue("ConversionStrategy", DefaultConversionStrategy);

                //Only for class files command-name is required
                if (extension == ".class")
                {
                    // The command is the display name after underscore replacement, so
                    // "My_Filter.class" gets the command "My Filter".
                    xstorage.SetElementValue("Command", strippedName);
                }

                methodTreeItem.FunctionParameters = root;

                subTreeRoot.Add(methodTreeItem);
            }
        }

        /// <summary>
        /// Process Jar Files to check if they contains any functions or not.
        /// </summary>
        /// <param name="jarFilePath">FilePath of Jar</param>
        /// <param name="dirs">List of Folders where the functions are stored if having any...</param>
        /// <param name="names">List of Function Names</param>
        private static void ProcessJarFile(string jarFilePath, List<string> dirs, List<string> names)
        {
            // The archive is read forward one entry at a time; only the contents of the matching
            // entry are read.
            using (ZipInputStream zipFile = new ZipInputStream(File.OpenRead(jarFilePath)))
            {
                // The config is decoded as ASCII, so any non-ASCII byte becomes '?'.
                ASCIIEncoding asciiEncoding = new ASCIIEncoding();

                // This first read sits outside the inner try, so a file that is not a readable zip
                // throws to BuildImageJTree, whose catch then lists the jar as a single macro.
                var entry = zipFile.GetNextEntry();

                // A failure while walking the entries ends the scan quietly and keeps whatever
                // entries were already added to dirs and names.
                try
                {
                    while (entry != null)
                    {
                        if (entry.IsFile)
                        {
                            // ZipEntry.ToString() returns the entry name, so only an entry named
                            // exactly "plugins.config" at the archive root matches.
                            if (entry.ToString() == "plugins.config")
                            {
                                // Read returns the current entry's bytes in 2048-byte chunks and
                                // returns 0 at the end of that entry.
                                byte[] buffer = new byte[2048];
                                StringBuilder builder = new StringBuilder(2048);

                                int readsize;

                                while ((readsize = zipFile.Read(buffer, 0, buffer.Length)) > 0)
                                {
                                    builder.Append(asciiEncoding.GetString(buffer, 0, readsize));
                                }

                                // split the configuration into lines
                                string[] lines = builder.ToString().Split(Environment.NewLine.ToCharArray());

                                foreach (string line in lines)
                                {
                                    // Only lines starting with "Plugin" (case-sensitive) are
                                    // entries. For example, `Plugins>Filters, "My Filter",
                                    // my.Filter_` gives a first field of "Plugins>Filters" and a
                                    // name of "My Filter".
                                    if (line.StartsWith("Plugin"))
                                    {
                                        string[] contents = line.Split(new[] { ',' });
                                        if (contents.Length < 2)
                                        {
                                            continue;
                                        }

                                        contents[1] = contents[1].Replace("\"", "");
                                        contents[1] = contents[1].Trim(new[] { ' ' });

                                        // The first field goes to dirs and the cleaned second
                                        // field to names; fields after the second are not used.
                                        dirs.Add(contents[0]);
                                        names.Add(contents[1].Trim());
                                    }
                                }
                            }
                        }

                        // The loop keeps going after plugins.config is found, so every entry of
                        // the archive is visited.
                        entry = zipFile.GetNextEntry();
                    }
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Gets the function identifier for extension
        /// </summary>
        /// <param name="extension">extension of an ImageJ Method</param>
        /// <returns>Function Key</returns>
        private static string GetFunctionKey(string extension)
        {
            // BuildImageJTree passes only .txt, .ijm, .js, .jar and .class, so scripts and jars
            // get the macro key and class files the Java class key; an extension not listed throws
            // ArgumentOutOfRangeException.
            switch (extension)
            {
                case ".txt":
                case ".ijm":
                case ".js":
                case ".jar":
                    return "__ImageJMacro__";
                case ".tif":
                case ".zip":
                case ".jpg":
                case ".png":
                    return "__ImageJImport__";
                case ".class":
                    return "__ImageJJavaClass__";
                default:
                    throw new ArgumentOutOfRangeException("extension");
            }
        }

        /// <summary>
        /// Gets the options view model.
        /// </summary>
        /// <returns>the options view model</returns>
        private static OptionsViewModel GetOptionsViewModel()
        {
            // Returns null when the "OptionsViewModel" entry is missing, is not an
            // ObjectDataProvider, or holds Data of another type; both callers then skip their page
            // changes.
            if (ObjectNamespaceDictionary.Instance["OptionsViewModel"] is ObjectDataProvider dataProvider)
            {
                return dataProvider.Data as OptionsViewModel;
            }

            return null;
        }

        /// <summary>
        /// Adds localizer entries.
        /// </summary>
        private void AddLocalizerEntries()
        {
        }

        /// <summary>
        /// Loads the existing option items
        /// </summary>
        private void LoadOptions()
        {
            var options = GetOptionsViewModel();
            if (options != null)
            {
                // A page with the same name is removed first, so repeated loads replace the page
                // instead of adding a duplicate.
                if (options.Pages.Contains(this.optionsItem.Name))
                {
                    options.Pages.Remove(this.optionsItem.Name);
                }

                options.Pages.Add(this.optionsItem);
            }
        }

        /// <summary>
        /// Executed to reload the plugin function tree.
        /// </summary>
        /// <param name="sender">The source.</param>
        /// <param name="eventArgs">The event arguments.</param>
        private void OnFunctionTreeInvalidated(object sender, EventArgs eventArgs)
        {
            // Saving first writes edited parameters to disk and into the store's cache, which the
            // rebuilt tree then reads back. The unload also unsubscribes and the load subscribes
            // again.
            UnloadFunctionTree();
            LoadFunctionTree();
        }

        /// <summary>
        /// Unloads the options view model
        /// </summary>
        private void UnloadOptions()
        {
            var options = GetOptionsViewModel();
            if (options != null)
            {
                // Removes by item instance, while LoadOptions removes by name.
                options.Pages.Remove(this.optionsItem);
            }
        }

        /// <summary>
        /// Provides a singleton instance of the function tree reloader
        /// </summary>
        private sealed class FunctionTreeReloader
        {
            /// <summary>
            /// The backing object for create this object as singleton object.
            /// </summary>
            private static readonly Lazy<FunctionTreeReloader> instance = new Lazy<FunctionTreeReloader>(() => new FunctionTreeReloader());

            /// <summary>
            /// Prevents a default instance of the FunctionTreeReloader class from being created.
            /// </summary>
            private FunctionTreeReloader()
            {
            }

            /// <summary>
            /// Gets the only instance of this
            /// </summary>
            public static FunctionTreeReloader Instance => instance.Value;

            /// <summary>
            /// Occurs when the full function tree should be reloaded - usually after installation of a new ImageJ tree
            /// </summary>
            public event EventHandler FunctionTreeInvalidated;

            /// <summary>
            /// Notifies the client about the invalidation of the function tree.
            /// </summary>
            internal void InvalidateFunctions()
            {
                // With no subscribers the null-conditional makes this a no-op; handlers run in
                // subscription order on the calling thread.
                this.FunctionTreeInvalidated?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Keeps the parameters of all ImageJ parameters in the XML Store and
        /// tries to keep them syncronized with the original file.
        /// </summary>
        private sealed class FunctionParameterStore
        {
            /// <summary>
            /// The file path of the file where the XML file is stored.
            /// </summary>
            private readonly string filePath;

            /// <summary>
            /// Contains the saved function parameters.
            /// </summary>
            private IXStorage[] savedFunctionParameters;

            /// <summary>
            /// Initializes a new instance of the FunctionParameterStore class.
            /// </summary>
            /// <param name="filePath">
            /// The path of the file.
            /// </param>
            public FunctionParameterStore(string filePath)
            {
                // Only the path is stored; the file is not touched until the first load or save.
                this.filePath = filePath;
            }

            /// <summary>
            /// Gets the saved function parameters. The returned values are already synchronized with
            /// the stored ImageJ file.
            /// </summary>
            private IEnumerable<IXStorage> SavedFunctionParameters
            {
                get
                {
                    // The file is read at most once. SaveFunctionParameters replaces the cache, so
                    // later loads use the in-memory values rather than re-reading the file.
                    if (this.savedFunctionParameters == null)
                    {
                        this.savedFunctionParameters = this.LoadSavedFunctionParameters();
                    }

                    return this.savedFunctionParameters;
                }
            }

            /// <summary>
            /// Loads the saved function parameters for functions in the passed tree.
            /// </summary>
            /// <param name="tree">The tree.</param>
            public void LoadSavedFunctionParameters(FunctionTreeItem tree)
            {
                // Flatten includes the root and every folder node; their null FunctionParameters
                // give a null identifier and are filtered out.
                IEnumerable<FunctionTreeItem> flatTree = Flatten(tree);
                var identifiedTreeItems =
                    flatTree
                    .Select(treeItem => new
                    {
                        TreeItem = treeItem,
                        Identifier = GetIdentifier(treeItem.FunctionParameters)
                    })
                    .Where(e => !string.IsNullOrEmpty(e.Identifier));

                // Join pairs tree items with saved nodes by identifier, using exact,
                // case-sensitive string equality. If two saved nodes share an identifier, the item
                // is assigned twice and the later one wins.
                var joined =
                    identifiedTreeItems.Join(
                        this.SavedFunctionParameters,
                        e => e.Identifier,
                        savedParams => GetIdentifier(savedParams),
                        (e, savedParams) => new { e.TreeItem, SavedParams = savedParams });

                foreach (var matchingItem in joined)
                {
                    // A clone of the saved node replaces the default document built during the
                    // scan; items without a saved match keep their defaults.
                    matchingItem.TreeItem.FunctionParameters = matchingItem.SavedParams.Clone();
                }
            }

            /// <summary>
            /// Saves the function parameter of the passed tree.
            /// </summary>
            /// <param name="tree">The tree.</param>
            public void SaveFunctionParameters([NotNull] FunctionTreeItem tree)
            {
                // Materialized once so the tree is walked a single time.
                FunctionTreeItem[] flatTree = Flatten(tree).ToArray();

                // The cache is replaced with the parameters currently in the tree: Distinct drops
                // repeated item references and WhereNotNull drops folder nodes. Saved entries for
                // functions no longer in the tree disappear from both the cache and the file.
                this.savedFunctionParameters =
                    flatTree
                    .Distinct()
                    .Select(treeItem => treeItem.FunctionParameters)
                    .WhereNotNull()
                    .ToArray();

                // xRoot is the element written to disk below; store is used to append each cached
                // node to it.
                var xRoot = new XElement("ImageJFunctionParameters");
                var store = new XStorage(xRoot);

                foreach (IXStorage item in this.SavedFunctionParameters)
                {
                    store.AddElement(item);
                }

                // Indented output with each attribute on its own line, LF line endings, UTF-8
                // encoding and an XML declaration.
                var settings = new XmlWriterSettings
                    {
                        Indent = true,
                        NewLineOnAttributes = true,
                        NewLineChars = "\n",
                        Encoding = Encoding.UTF8,
                        OmitXmlDeclaration = false
                    };

                // An IOException while creating the folder or writing the file is ignored; the
                // in-memory cache already holds the new values.
                try
                {
                    this.MakeDirectory();
                    using (var xmlWriter = XmlWriter.Create(this.filePath, settings))
                    {
                        var xDocument = new XDocument(xRoot);
                        xDocument.WriteTo(xmlWriter);
                    }
                }
                catch (IOException)
                {
                }
            }

            /// <summary>
            /// Gets the identifier for evaluated parameter node.
            /// </summary>
            /// <param name="functionParametersNode">The function parameters node.</param>
            /// <returns>the identifier</returns>
            private static string GetIdentifier(IXStorage functionParametersNode)
            {
                // The identifier is "<absolute path>:<command>", and it is null when there is no
                // parameter node or no ImageJParameters element.
                if (functionParametersNode == null)
                {
                    return null;
                }

                IXStorage imagejParams = functionParametersNode.GetElement("ImageJParameters");
                if (imagejParams == null)
                {
                    return null;
                }

                string filePath = imagejParams.GetElementValue("FilePath", string.Empty);
                // Relative paths are resolved against the installation folder so that saved and
                // scanned entries compare equal. For example, root "C:\ImageJ" with FilePath
                // "macros\Blur.ijm" gives "C:\ImageJ\macros\Blur.ijm".
                if (!string.IsNullOrEmpty(filePath)
                    && !string.IsNullOrEmpty(ImageJCaller.RootFolder)
                    && !Path.IsPathRooted(filePath))
                {
                    filePath = Path.Combine(ImageJCaller.RootFolder, filePath);
                }

                string command = imagejParams.GetElementValue("Command", string.Empty);

                // For a script with no command this ends in ":", and for a jar entry it is "<jar
                // path>:My Filter".
                string identifier = filePath + ":" + command;

                return identifier;
            }

            /// <summary>
            /// Resolves the relative file paths to absolute file path data.
            /// </summary>
            /// <param name="functionParametersNode">The function parameters node.</param>
            private static void ResolveRelativeFilePaths(IXStorage functionParametersNode)
            {
                // Applies the same resolution as GetIdentifier but writes the absolute path back
                // into the node, so the cache and every later save hold absolute paths.
                if (functionParametersNode == null)
                {
                    return;
                }

                var imagejParams = functionParametersNode.GetElement("ImageJParameters");
                if (imagejParams == null)
                {
                    return;
                }

                var filePath = imagejParams.GetElementValue("FilePath", string.Empty);
                if (!string.IsNullOrEmpty(filePath) && !string.IsNullOrEmpty(ImageJCaller.RootFolder) && !Path.IsPathRooted(filePath))
                {
                    filePath = Path.Combine(ImageJCaller.RootFolder, filePath);
                    imagejParams.SetElementValue("FilePath", filePath);
                }
            }

            /// <summary>
            /// Returns all tree items of the ImageJ tree.
            /// </summary>
            /// <param name="tree">The functions.</param>
            /// <returns>all functions</returns>
            private static IEnumerable<FunctionTreeItem> Flatten(FunctionTreeItem tree)
            {
                // A lazy pre-order walk: each node, then each child's subtree in turn. A root R
                // with folder F holding leaf L yields R, F, L.
                return Enumerable.Repeat(tree, 1).Concat(tree.SelectMany(Flatten));
            }

            /// <summary>
            /// Loads the saved function parameters.
            /// </summary>
            /// <returns>the saved XML function parameters</returns>
            private IXStorage[] LoadSavedFunctionParameters()
            {
                IXStorage[] xmlArray = null;
                // A missing file is first seeded from the embedded defaults; if that fails the
                // file is still missing and the result is an empty array.
                if (!File.Exists(this.filePath))
                {
                    this.DumpDefaults();
                }

                if (File.Exists(this.filePath))
                {
                    try
                    {
                        var xStorage = new XStorage();
                        xStorage.Load(this.filePath);
                        // Only the FunctionParameters children of the loaded root are taken.
                        xmlArray = xStorage.GetElements("FunctionParameters");
                    }
                    catch (IOException)
                    {
                    }
                }

                // Never returns null: a missing file or an IOException gives an empty array, which
                // the cache keeps, so the file is not read again.
                if (xmlArray == null)
                {
                    xmlArray = new IXStorage[0];
                }
                else
                {
                    foreach (var node in xmlArray)
                    {
                        ResolveRelativeFilePaths(node);
                    }
                }

                return xmlArray;
            }

            /// <summary>
            /// Copies the serialized file to the path to allow further serialization.
            /// </summary>
            private void DumpDefaults()
            {
                var assembly = typeof(FunctionParameterStore).Assembly;
                // Picks the first embedded resource whose name ends with "DefaultParameters.xml".
                // First() throws if there is none, and that throw is outside the try below.
                var manifestResourceName = assembly.GetManifestResourceNames().First(s => s.EndsWith("DefaultParameters.xml"));

                try
                {
                    this.MakeDirectory();
                    // Runs only when the file does not exist, so OpenWrite creates it fresh.
                    using (var target = File.OpenWrite(this.filePath))
                    {
                        using (var source = assembly.GetManifestResourceStream(manifestResourceName))
                        {
                            // When no resource stream is returned, nothing is copied.
                            if (source != null)
                            {
                                source.CopyTo(target);
                            }
                        }
                    }
                }
                catch (IOException e)
                {
                    // The failure is reported to both the local event log and the logger; the
                    // caller then finds no file and falls back to an empty array.
                    var message = Localizer.Instance.GetStringFormat("ImageJ_FailedToWriteDefaultParametersTo0:1", "Failed to write default parameters to {0}.\n{1}", this.filePath, e);
                    LocalEventLog.Instance.Add(LocalEventType.Warning, message);
                    Log4NetWrapper.GetLogger(typeof(FunctionParameterStore)).Warn(message);
                }
            }

            /// <summary>
            /// Creates the directory if it doesn't exist.
            /// </summary>
            private void MakeDirectory()
            {
                // GetDirectoryName returns null for a root path, and then nothing is created;
                // CreateDirectory also creates any missing parent folders.
                var folderName = Path.GetDirectoryName(this.filePath);
                if (folderName != null && !Directory.Exists(folderName))
                {
                    Directory.CreateDirectory(folderName);
                }
            }
        }
    }
}
