/*
 * Finds an ImageJ or Fiji install, checks it, and stores the chosen root folder, executable and
 * timeout in the application's initialization settings, then drives the program.
 * FindImageJInstallation walks the folders from InstallFolders and the exe files from
 * FindImageJExe; UpdateImageJPath stores the newest candidate that passes IsInstallationOk through
 * the RootFolder and Executable setters. IsImageJRunning can start the stored executable and then
 * polls IsRunning until a process with the exe's name appears. Helper plugin files embedded in the
 * assembly are copied into the install's plugins folder once per process. Open, Macro, Eval and
 * Run only build argument strings and hand them to ImageJProcessCaller, and all state lives in
 * static fields shared by every caller.
 */
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Extensions.ImageJ;
using Zenlelio.Micro.ImageJPlugin._Core;
using Zenlelio.Micro.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;

namespace Zenlelio.Micro.ImageJPlugin
{
    /// <summary>
    /// static object representing imageJ in this plugin.
    /// </summary>
    /// <remarks>
    /// Note: Assume exclusive handling of ImagejCaller: Uninstalling/Installing, setting/getting options, executing imageJ
    /// </remarks>
    public static class ImageJCaller
    {
        /// <summary>
        /// Cached executable path; while it is blank the Executable getter reloads it from
        /// settings.
        /// </summary>
        static string imagejExeName;
        /// <summary>
        /// Zero means not loaded yet; the getter then reads the stored value, which defaults to 60.
        /// </summary>
        static int imageJTimeout;
        static string imageJRootFolder;
        /// <summary>
        /// Set once the helper files are deployed, so deployment runs at most once per process.
        /// </summary>
        private static bool isImageJPreparedForZenIntegration;
        /// <summary>
        /// Updated by the Executable setter and when the getter loads the path from settings.
        /// </summary>
        private static bool isFiji;
        /// <summary>
        /// Name prefixes used for both install folders and exe files; their order decides which
        /// matches are found first.
        /// </summary>
        private static readonly List<string> BaseNames;
        /// <summary>
        /// List of exe-file names we consider as possible 'ImageJ'-Executable.
        /// (translate: What if somebody has somewhow renamed the ImageJ-exe to his wishes!)
        /// </summary>
        static readonly HashSet<string> staticImageJNames;

        ///<summary>
        /// Static class constructor to perform one-time initialization before access to any static method.
        ///</summary>
        static ImageJCaller()
        {
            // The static constructor runs before any member is first used, so these sets exist
            // before any search.
            BaseNames = new List<string> { "ImageJ", "Fiji" };
            // -- initialize
            staticImageJNames = new HashSet<string>
            {
                "fiji-win32".ToUpperInvariant(),
                "fiji-win64".ToUpperInvariant(),
                "fiji".ToUpperInvariant(),
                "ImageJ-win32".ToUpperInvariant(),
                "ImageJ-win64".ToUpperInvariant(),
                "ImageJ".ToUpperInvariant()
            };

            // Temporary files are cleared on first use of the class and again when the application
            // begins to exit.
            ImageJUtils.CleanupTmpDir();
            // Without an application context no exit hook is registered, and cleanup only happens
            // here.
            if (ApplicationContext.Current != null)
                ApplicationContext.Current.BeginExit += ApplicationContext_BeginExit;
        }

        /// <summary>
        /// The getter lazily loads from settings whenever the cached value is blank; the setter
        /// persists on every call, even when the value is unchanged.
        /// </summary>
        public static string RootFolder
        {
            get
            {
                if (string.IsNullOrWhiteSpace(imageJRootFolder))
                {
                    imageJRootFolder = InitializationSettings.Instance.GetValue("ImageJ", "RootFolder", string.Empty);
                }
                return imageJRootFolder;
            }
            set
            {
                imageJRootFolder = value;
                InitializationSettings.Instance.SetValue("ImageJ", "RootFolder", imageJRootFolder);

            }
        }

        public static string Executable
        {
            get
            {
                if (string.IsNullOrWhiteSpace(imagejExeName))
                {
                    imagejExeName = InitializationSettings.Instance.GetValue("ImageJ", "ImageJExe", string.Empty);
                    isFiji = !string.IsNullOrEmpty(imagejExeName) && imagejExeName.IndexOf("Fiji", StringComparison.InvariantCultureIgnoreCase) >= 0;
                }
                return imagejExeName;
            }
            set
            {
                var previous = imagejExeName;
                // Assigning the same value does nothing: no Fiji flag update, no persisting, no
                // invalidation.
                if (imagejExeName != value)
                {
                    imagejExeName = value;
                    // Case-insensitive substring test on the whole path, so
                    // "C:\Fiji.app\ImageJ-win64.exe" counts as Fiji because of its folder name.
                    isFiji = Executable.IndexOf("Fiji", StringComparison.InvariantCultureIgnoreCase)>=0;
                    InitializationSettings.Instance.SetValue("ImageJ", "ImageJExe", imagejExeName);
                    // The function tree is invalidated only when an earlier path is replaced; a
                    // value loaded by the getter counts as earlier, while a first assignment into
                    // an empty field does not.
                    if (!string.IsNullOrWhiteSpace(previous))
                        ImageJExtensionBase.InvalidateFunctionTree();
                }
            }
        }

        public static int ImageJTimeout
        {
            get
            {
                if (imageJTimeout == 0)
                    imageJTimeout = InitializationSettings.Instance.GetValue("ImageJ", "Timeout", 60);
                return imageJTimeout;
            }
            set
            {
                if (imageJTimeout != value)
                {
                    // Values below 1 are ignored and the previous timeout is kept.
                    if (value >= 1)
                    {
                        imageJTimeout = value;
                        InitializationSettings.Instance.SetValue("ImageJ", "Timeout", imageJTimeout);
                    }
                }
            }
        }

        public static bool IsFiji { get { return !string.IsNullOrEmpty(Executable) && isFiji; } }

        /// <summary>
        /// The handler unsubscribes itself first, so cleanup runs once even if exit is raised
        /// again.
        /// </summary>
        static void ApplicationContext_BeginExit(object sender, EventArgs e)
        {
            if (ApplicationContext.Current != null)
                ApplicationContext.Current.BeginExit -= ApplicationContext_BeginExit;
            ImageJUtils.CleanupTmpDir();
        }
     
        /// <summary>
        /// Search directories, that may contain an installed ImageJ package.
        /// We search usual install folder, Desktop, ProgramFiles(x86) and so on. 
        /// See also: Environment.SpecialFolder
        /// </summary>
        /// <returns></returns>
        private static IEnumerable<string> InstallFolders()
        {
            // GetFolderPath can return empty strings for folders that do not exist on this
            // machine, and FindImageJInstallation skips those; repeats such as the listed
            // CommonProgramFiles collapse in Distinct.
            var l = new List<string>
            {
                Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                Environment.GetFolderPath(Environment.SpecialFolder.Programs),
                Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms),
                Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory),
                Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles),
                Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles),
                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
            };
            // -- remove duplicates, sort:
            if (Environment.Is64BitOperatingSystem)
            {
                // On 64-bit Windows the x86 program folders are searched as well.
                l.Add(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86));
                l.Add(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86));
            }

            // Finally list fixed Drives
            foreach (var di in DriveInfo.GetDrives())
            {
                // Fixed drive roots like "C:\" are included, so an install unpacked directly at
                // "C:\Fiji.app" is found.
                if (di.DriveType == DriveType.Fixed)
	            {
                    l.Add(di.Name);		 
	            }
            }
            l.Sort();
            return l.Distinct();
        }

        /// <summary>
        /// called by UI to find ImageJ installations
        /// </summary>
        /// <returns></returns>
        public static List<Tuple<string, string, DateTime>> FindImageJInstallation()
        {
            // Each entry is (install folder, full exe path, exe creation time in UTC).
            var l = new List<Tuple<string, string, DateTime>>();
            foreach (var installFolder in InstallFolders())
            {
                if (string.IsNullOrWhiteSpace(installFolder))
                    continue;
                if (Directory.Exists(installFolder))
                {
                    foreach (var baseName in BaseNames)
                    {
                        // Only direct subfolders whose names start with ImageJ or Fiji are
                        // inspected; there is no deeper recursion.
                        foreach (var dirName in Directory.EnumerateDirectories(installFolder, baseName+"*"))
                        {
                            foreach (var exename in FindImageJExe(dirName))
                            {
                                var dt = File.GetCreationTimeUtc(exename);
                                var the_tuple = new Tuple<string, string, DateTime>(dirName, exename, dt);
                                // Tuple compares by value, and FindImageJExe can yield the same
                                // file several times (ImageJ-win64.exe matches both
                                // "ImageJ*64.exe" and "ImageJ*.exe"), so this keeps a single
                                // entry.
                                if (!l.Contains(the_tuple))
                                    l.Add(the_tuple);
                            }
                        }
                    }
                }
            }
            // Sorted descending by creation time, so the newest install comes first and
            // UpdateImageJPath tries it first.
            l.Sort((l1, r) => r.Item3.CompareTo(l1.Item3));
            return l;
        }

        /// <summary>
        /// On 64-bit Windows this yields "64", "" and "32", otherwise "" and "32"; the empty suffix
        /// matches every exe that starts with the base name.
        /// </summary>
        static IEnumerable<string> OsName()
        {
            if (Environment.Is64BitOperatingSystem)
            {
                yield return "64";
            }
            yield return "";
            yield return "32";
        }

        /// <summary>
        /// Lazily yields every matching exe in folderPath itself, not in its subfolders. In
        /// "Fiji.app", "Fiji*64.exe" finds nothing, but "ImageJ*64.exe" yields ImageJ-win64.exe.
        /// </summary>
        static IEnumerable<string> FindImageJExe(string folderPath)
        {
            foreach (var baseName in BaseNames)
            {
                foreach (var osName in OsName())
                {
                    foreach (var exeName in Directory.EnumerateFiles(folderPath, baseName+"*"+osName+".exe"))
                    {
                        yield return exeName;
                    }
                }
            }
        }
   
        /// <summary>
        /// update default entries for ImageJ_Folder and ImageJ-Exe and check result
        /// </summary>
        internal static void UpdateImageJPath()
        {
            // use data from FindImageJInstallation to init default options always, also if the 'user' is as ignorant as always
            // and also if 'installer' is as f**cked up as it is...
            string Message = null;
            {
                // There might be a folder with fitting name but imageJ completely empty (mostly as result of uninstall). Hence .Any() 
                // Try to find fitting installation
                foreach (var fit_install in FindImageJInstallation())
                {
                    // Message is null, so no text is built during the search; the first passing
                    // candidate is persisted through the setters, and if none passes the stored
                    // paths stay as they were.
                    if (IsInstallationOk(fit_install.Item1, fit_install.Item2, ref Message))
                    {
                        RootFolder = fit_install.Item1;
                        Executable = fit_install.Item2;
                        break;
                    }
                }
                // write Message to 'SystemLog'
                var objectName = Localizer.Instance.GetStringFormat("ZENIimageJPlugin", "ZEN ImageJ Plugin");
                var logMessage = string.Empty;
                // Re-checks the stored paths with an empty string so the check fills in the text,
                // then logs success as information and failure as error.
                var infromationType = IsInstallationOk(RootFolder, Executable, ref logMessage) ? UserInformationType.Info : UserInformationType.Error;
                LocalEventLog.Instance.Add(new UserInformation(infromationType, objectName, logMessage));
            }
        }

        /// <summary>
        /// Checks the stored root folder and executable without producing message text.
        /// </summary>
        internal static bool IsInstallationOk()
        {
            string Message = null;
            return IsInstallationOk(RootFolder, Executable, ref Message);
        }

        /// <summary>
        /// same as IsInstallationOk - but now as pure static method, needed because
        /// FindImageJInstallation() also needs the very same check
        /// </summary>
        ///<returns></returns>
        internal static bool IsInstallationOk(string rootPath, string exeName, ref string msg)
        {
         
            // ImageJ-Root not set..
            if (string.IsNullOrWhiteSpace(rootPath))
            {
                // Checks run in a fixed order and the first failure returns false; msg is only
                // overwritten when the caller passed a non-null string, so passing null skips all
                // text.
                if (msg != null)
                {
                    msg = Localizer.Instance.GetStringFormat(@"ImageJorFijiExeUndefined",
                        @"Use Tools>Options..>ImageJ to select your 'ImageJ' or 'Fiji' installation. ");
                }
                return false;
            }
            // directory is gone..
            if (!Directory.Exists(rootPath))
            {
                if (msg != null)
                {
                    msg = Localizer.Instance.GetStringFormat(@"ImageJRootFolderMissing",
                        @"Selected imageJ folder does not exist anymore! " + "\n");
                }
                return false;
            }
            // named exe is not there..
            if (!File.Exists(exeName))
            {
                if (msg != null)
                {
                    msg = Localizer.Instance.GetStringFormat(@"ImageJExeMissing",
                        @"Selected imageJ exe does not exist anymore! " + "\n");
                }
                return false;
            }
            // there is no LOCI-tools JAR..
            var pluginsPath = Path.Combine(rootPath, "plugins");

            // need to check in LOCI tools plus migration tools paths (the bioformats project name of the older bio-formats jar files).
            if (exeName.IndexOf("Fiji", StringComparison.InvariantCultureIgnoreCase) < 0
                && (!Directory.Exists(pluginsPath)
                        || (!Directory.EnumerateFiles(pluginsPath, "loci_*.jar", SearchOption.AllDirectories).Any()
                        && !Directory.EnumerateFiles(pluginsPath, "bioformats_*.jar", SearchOption.AllDirectories).Any()
                        && !Directory.EnumerateFiles(pluginsPath, "bio-formats_*.jar", SearchOption.AllDirectories).Any())))
            {
                // This check is skipped when exeName names a Fiji install; otherwise any
                // loci_*, bioformats_* or bio-formats_* jar anywhere under
                // rootPath\plugins passes.
                if (msg != null)
                {
                    msg = Localizer.Instance.GetStringFormat(@"LOCIToolsMissing", @"LOCI tools plugin is not available! " + "\n");
                    msg += Localizer.Instance.GetStringFormat(@"NoImageJwithoutLOCI", "ZEN ImageJ plugin can not run without the Loci Tools.\n");
                }
                return false;
            }

            // everything fine so far
            if (msg != null)
            {
                // On success the text names the exe, e.g. "found 'C:\Fiji.app\ImageJ-win64.exe'
                // and will use it".
                msg = Localizer.Instance.GetStringFormat(@"FoundWillUse", @"found '{0}' and will use it"
                                                         + '\n', exeName);
            }
            return true;
        }
        /// <summary>
        /// Check if ImageJ is running
        /// </summary>
        /// <param name="startIfNecessary"></param>
        /// <returns></returns>        
        public static bool IsImageJRunning(bool startIfNecessary, ref string message)
        {
            // Note: imageJ exe might be lingering around with all its plugins but the LOCI plugin is missing - the user won't notice, but it just won't start...
            var isRunning = IsRunning();

            // Without startIfNecessary the method only reports IsRunning and leaves message
            // untouched.
            if (startIfNecessary && !isRunning)
            {
                string imageJFullPath = Executable;
                if (!File.Exists(imageJFullPath))
                {
                    // A non-null message picks the text: if the path is blank it gets the "undefined"
                    // text, otherwise it is replaced by the "not an exe" text that names the path.
                    if (message != null)
                    {
                        if (string.IsNullOrWhiteSpace(imageJFullPath))
                        {
                            message = Localizer.Instance.GetString(@"ImageJorFijiExeUndefined", @"Tools>Options...>ImageJ 'ImageJ or Fiji Exe File' is undefined");
                        }
                        else
                        {
                            message = Localizer.Instance.GetStringFormat(@"NotImageJorFijiExeFile", @"'{0}' does not look like an IJ/Fiji exe file. ", imageJFullPath);
                        }
                    }
                    return false;
                }

                // Start imageJ
                var proc = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(imageJFullPath));

                // The exe is started only when no process with its base name already exists.
                if (proc.Length == 0)
                {
                    Process.Start(imageJFullPath);
                    // even though isImageJRunning returns false, the quick loop below often does not give IJ enough time without a delay.. this is ok.
                    for (int i = 0; i < 100; ++i)
                    {
                        isRunning = IsRunning();
                        // IsRunning is checked before sleeping, so even a quick start is followed
                        // by one 1.5 s pause; at most 100 rounds means a wait of about 150 s.
                        Thread.Sleep(1500);
                        if (isRunning)
                            break;
                    }
                }
                // after the quick and dirty delay loop, if ImageJ is running we can be safe to assume everything is fine.
                isRunning = IsRunning();
                // After the wait, a failure overwrites message even when the caller passed null.
                if (!isRunning)
                    message = Localizer.Instance.GetString(@"ImageJ_CannotConnectCheckFireWall", "Can't connect to ImageJ. Please check your local firewall settings and the LOCI tools plugin. ");

            }
            return isRunning;
        }

        internal static void PrepareImageJForZenIntegration()
        {
            if (!isImageJPreparedForZenIntegration)
            {
                // Uses the executable's folder rather than RootFolder; if GetDirectoryName returns
                // null, the current directory "." is used.
                var imageJDir = Path.GetDirectoryName(Executable) ?? ".";
                var pluginsPath = Path.Combine(imageJDir, "plugins");
                if (!Directory.Exists(pluginsPath))
                {
                    Directory.CreateDirectory(pluginsPath);
                }

                // Files go into a dedicated subfolder of plugins, created when missing.
                var outputPath = Path.Combine(pluginsPath, "ZenIntegration");
                if (!Directory.Exists(outputPath))
                {
                    Directory.CreateDirectory(outputPath);
                }

                DeployFileFromResources("Exporter.class", outputPath);
                DeployFileFromResources("Save_Image_As_Tiff_Without_Prompt.class", outputPath);
                DeployFileFromResources("Save_Image_As_Tiff_Without_Prompt.java", outputPath);

                // The flag is set only after all three files are written, so an exception before
                // that point lets the next call retry.
                isImageJPreparedForZenIntegration = true;
            }
        }

        private static void DeployFileFromResources(string filename, string outputDirectory)
        {
            // The path is built by plain concatenation, e.g. "...\plugins\<subfolder>" + "\" +
            // "Exporter.class".
            var fileAndPath = outputDirectory + Path.DirectorySeparatorChar + filename;

            // remote potential old versions
            if (File.Exists(fileAndPath))
            {
                // Any existing copy is deleted first, so a missing resource leaves no file rather
                // than a stale one.
                File.Delete(fileAndPath);
            }

            // deploy latest version
            var assemblyName = Assembly.GetExecutingAssembly();
            // The resource name is the assembly's Resources namespace plus the file name;
            // GetManifestResourceStream returns null when no such resource is embedded, and then
            // nothing is written.
            using (Stream stream = assemblyName.GetManifestResourceStream("Zenlelio.Micro.ImageJPlugin.Resources." + filename))
            {
                if (stream != null)
                {
                    MemoryStream ms = new MemoryStream();
                    stream.CopyTo(ms);
                    var intermediateBytes = ms.ToArray();

                    using (var fs = new FileStream(fileAndPath, FileMode.Create))
                    {
                        fs.Write(intermediateBytes, 0, intermediateBytes.Length);
                    }
                }
            }
        }

        /// <summary>
        /// Local test if ImageJ seems to be running
        /// </summary>
        /// <returns>True if ImageJ application found running</returns>
        private static bool IsRunning()
        {
            // Process names carry no extension, so "C:\Fiji.app\ImageJ-win64.exe" is matched
            // case-insensitively against "ImageJ-win64"; any process with that name counts,
            // wherever its exe lives. An empty Executable returns false.
            string imageJIdentifier = Path.GetFileNameWithoutExtension(Executable);
            if (string.IsNullOrWhiteSpace(imageJIdentifier)) return false;
            var runningProcesses = Process.GetProcesses();
            foreach (var process in runningProcesses)
            {
                if (imageJIdentifier.Equals(process.ProcessName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        public static void Open(string itemName, string args)
        {
            ImageJProcessCaller.Execute("\"" + itemName + "\"");
        }

        public static void Open(string itemName)
        {
            ImageJProcessCaller.Execute("\"" + itemName + "\"");
        }

        public static void Macro(string macroName, string args)
        {
            // macroName is a format string with args as {0}; Macro("my.ijm {0}", "x") gives
            // "-macro my.ijm x". No quotes are added, and literal braces must be doubled.
            var arguments = new StringBuilder().Append("-macro ").AppendFormat(macroName, args);
            ImageJProcessCaller.Execute(arguments.ToString());
        }

        public static void Macro(string macroName)
        {
            // The name is wrapped in double quotes so a path with spaces stays one argument: "C:\a
            // b.ijm" becomes -macro "C:\a b.ijm".
            var arguments = new StringBuilder().Append("-macro ").Append("\"");
            arguments.Append(macroName).Append("\"");

            ImageJProcessCaller.Execute(arguments.ToString());
        }

        public static void Eval(string expression, string args)
        {
            // The same format rule applies inside quotes: Eval("print('{0}');", "hi") gives -eval
            // "print('hi');".
            var arguments = new StringBuilder().Append("-eval \"").AppendFormat(expression, args);
            arguments.Append('\"');
            ImageJProcessCaller.Execute(arguments.ToString());
        }

        public static void Eval(string expression)
        {
            // The expression is put between double quotes as it is, with no formatting.
            var arguments = new StringBuilder().Append("-eval \"").Append(expression);
            arguments.Append('\"');
            ImageJProcessCaller.Execute(arguments.ToString());
        }

        public static void Run(string functionName, string args)
        {
            // The function name and args are passed unchanged to ImageJProcessCaller.Run.
            ImageJProcessCaller.Run(functionName, args);
        }

        public static void Run(string functionName)
        {
            // An empty string is passed when there are no arguments.
            ImageJProcessCaller.Run(functionName, "");
        }
    }
}
