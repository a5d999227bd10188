/*
 * The configuration of the running application in one place: the user interface configuration,
 * the list of recently used files, the workspaces (named folders of user settings) and, in
 * ConfigurationManager.Graphics.cs, the default and user graphics. The active workspace can be
 * chosen at run time; until one is chosen, Workspace.CurrentWorkspace (the command line's or the
 * default one) holds the settings. A workspace is saved as its folder files, exported as a package
 * file (.czw) with one part per file, and created or deleted as a folder below the Workspaces
 * folder.
 */
using System;
using System.IO;
using System.IO.Packaging;
using Zenlelio.Micro.App;
using Zenlelio.Micro.UI.Configuration;

namespace Zenlelio.Micro.Application
{
    public partial class ConfigurationManager
    {
        /// <summary>
        /// Name of the file of a workspace that holds the user interface configuration.
        /// </summary>
        public const string UIConfigurationFileName = "UIConfiguration.xml";

        /// <summary>
        /// Name of the file of a workspace that holds the recently used files.
        /// </summary>
        public const string RecentFilesFileName = "RecentFiles.xml";

        private static readonly object SyncRoot = new object();

        private static ConfigurationManager instance;

        private Workspace currentWorkspace;

        private RecentFileCollection recentFiles;

        /// <summary>
        /// Gets the configuration of the running application.
        /// </summary>
        public static ConfigurationManager Instance
        {
            get
            {
                lock (SyncRoot)
                {
                    if (instance == null)
                    {
                        instance = new ConfigurationManager();
                    }

                    return instance;
                }
            }
        }

        /// <summary>
        /// Gets the user interface configuration (menus, tool areas, windows, document templates).
        /// </summary>
        public UIConfiguration UIConfiguration
        {
            get { return UIConfiguration.Instance; }
        }

        /// <summary>
        /// Gets the recently used files, read from the active workspace on first use.
        /// </summary>
        public RecentFileCollection RecentFiles
        {
            get
            {
                if (this.recentFiles == null)
                {
                    RecentFileCollection files = new RecentFileCollection();
                    Workspace workspace = this.ActiveWorkspace;
                    if (workspace != null)
                    {
                        files.Load(Path.Combine(workspace.Directory, RecentFilesFileName));
                    }

                    this.recentFiles = files;
                }

                return this.recentFiles;
            }
        }

        /// <summary>
        /// Gets or sets the workspace chosen at run time; null while none was chosen.
        /// </summary>
        public Workspace CurrentWorkspace
        {
            get
            {
                return this.currentWorkspace;
            }

            set
            {
                this.currentWorkspace = value;
            }
        }

        /// <summary>
        /// The workspace whose settings are in use: the chosen one, else the application's.
        /// </summary>
        private Workspace ActiveWorkspace
        {
            get { return this.currentWorkspace ?? Workspace.CurrentWorkspace; }
        }

        /// <summary>
        /// Writes the settings in use (user interface configuration, recently used files) into the
        /// folder of the workspace.
        /// </summary>
        public void SaveWorkspace(Workspace workspace)
        {
            workspace = workspace ?? this.ActiveWorkspace;
            if (workspace == null)
            {
                return;
            }

            System.IO.Directory.CreateDirectory(workspace.Directory);
            File.WriteAllText(Path.Combine(workspace.Directory, UIConfigurationFileName), this.UIConfiguration.GetXml());

            RecentFileCollection files = new RecentFileCollection();
            files.Load(Path.Combine(workspace.Directory, RecentFilesFileName));
            files.Clear();
            foreach (RecentFile file in this.RecentFiles)
            {
                files.Add(file);
            }

            files.Save();
            this.SaveGraphics(workspace);
        }

        /// <summary>
        /// Writes the default and user graphics into the folder of the workspace (see
        /// ConfigurationManager.Graphics.cs).
        /// </summary>
        partial void SaveGraphics(Workspace workspace);

        /// <summary>
        /// Deletes the folder of a workspace and removes it from the list of workspaces. The
        /// default workspace is not deleted. Deleting the chosen workspace leaves none chosen.
        /// </summary>
        public void DeleteWorkspace(Workspace workspace)
        {
            if (workspace == null || workspace == Workspace.DefaultWorkspace)
            {
                return;
            }

            if (System.IO.Directory.Exists(workspace.Directory))
            {
                System.IO.Directory.Delete(workspace.Directory, true);
            }

            Workspace.Workspaces.Remove(workspace);
            if (this.currentWorkspace == workspace)
            {
                this.currentWorkspace = null;
                this.recentFiles = null;
            }
        }

        /// <summary>
        /// Creates a workspace of the given name (a new folder below the Workspaces folder) and adds
        /// it to the list of workspaces; with copySettings the files of the workspace in use are
        /// copied into it. Returns null when the name is empty, not a valid folder name, or already
        /// taken.
        /// </summary>
        public Workspace CreateNewItem(string name, bool copySettings)
        {
            if (string.IsNullOrEmpty(name) || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0
                || Workspace.WorkspaceFromString(name) != null)
            {
                return null;
            }

            string directory = Path.Combine(Path.Combine(Workspace.RootFolder, "Workspaces"), name);
            if (System.IO.Directory.Exists(directory))
            {
                return null;
            }

            System.IO.Directory.CreateDirectory(directory);
            Workspace workspace = new Workspace(directory, name);
            Workspace source = this.ActiveWorkspace;
            if (copySettings && source != null && System.IO.Directory.Exists(source.Directory))
            {
                foreach (string file in System.IO.Directory.GetFiles(source.Directory))
                {
                    File.Copy(file, Path.Combine(directory, Path.GetFileName(file)));
                }
            }

            Workspace.Workspaces.Add(workspace);
            return workspace;
        }

        /// <summary>
        /// Writes the files of a workspace folder into a package file, one part per file, named
        /// after the file.
        /// </summary>
        public static void ExportWorkspace(Workspace workspace, string fileName)
        {
            if (workspace == null)
            {
                throw new ArgumentNullException("workspace");
            }

            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }

            using (Package package = Package.Open(fileName, FileMode.Create, FileAccess.ReadWrite))
            {
                if (!System.IO.Directory.Exists(workspace.Directory))
                {
                    return;
                }

                foreach (string file in System.IO.Directory.GetFiles(workspace.Directory))
                {
                    Uri partUri = PackUriHelper.CreatePartUri(new Uri(Path.GetFileName(file), UriKind.Relative));
                    PackagePart part = package.CreatePart(partUri, "application/octet-stream", CompressionOption.Normal);
                    using (Stream source = File.OpenRead(file))
                    using (Stream destination = part.GetStream(FileMode.Create, FileAccess.Write))
                    {
                        source.CopyTo(destination);
                    }
                }
            }
        }
    }
}
