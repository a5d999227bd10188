namespace Zenlelio.Micro {
    using System.Collections.ObjectModel;
    using System.IO;

    /// <summary>
    /// A Workspace is a named directory below the sub directory Workspaces of the
    /// user data folder (see RootFolder). Each sub directory of Workspaces represents
    /// one workspace; all of them are accessible over Workspaces.
    /// </summary>
    public sealed class Workspace {
        #region Private class members
        /// <summary>
        /// supports workspace change notifications
        /// </summary>
        private static ObservableCollection<Workspace> workspaces;

        private static Workspace defaultWorkspace;

        private static Workspace currentWorkspace;

        private string name;

        private string directory;
        #endregion // private class members

        /// <summary>
        /// Directory and name are stored as given; nothing checks that the directory exists.
        /// </summary>
        public Workspace(string directory, string name) {
            this.directory = directory;
            this.name = name;
        }

        public static Workspace CurrentWorkspace {
            get {
                // The current workspace is resolved once per process and cached. Later changes to
                // the workspace folders do not move it.
                if (currentWorkspace == null) {
                    string workspaceName = ApplicationEnvironment.CommandLineOptions.ContainsKey("Workspace") ? ApplicationEnvironment.CommandLineOptions["Workspace"] : null;

                    // An unknown or missing name falls back to the default workspace without any
                    // notice.
                    Workspace commandLineWorkspace = WorkspaceFromString(workspaceName);
                    if (commandLineWorkspace == null) {
                        currentWorkspace = DefaultWorkspace;
                    }
                    else {
                        currentWorkspace = commandLineWorkspace;
                    }
                }

                return currentWorkspace;
            }
        }

        /// <summary>
        /// Gets the available workspaces
        /// </summary>
        /// <value>the workspaces</value>
        public static ObservableCollection<Workspace> Workspaces {
            get {
                // The list is enumerated once and cached, so folders added on disk later are not
                // listed.
                if (workspaces == null) {
                    workspaces = new ObservableCollection<Workspace>();

                    // create child node of RootFolder called Workspaces path to our workspaces
                    string workspacesLocation = Path.Combine(RootFolder, "Workspaces");
                    if (!System.IO.Directory.Exists(workspacesLocation)) {
                        System.IO.Directory.CreateDirectory(workspacesLocation);
                    }

                    // load sub directories of workspaces path, where each one represents on workspace
                    string[] directories = System.IO.Directory.GetDirectories(workspacesLocation, "*", SearchOption.TopDirectoryOnly);
                    if (directories != null) {
                        foreach (string file in directories) {
                            string name = Path.GetFileName(file);
                            Workspace workspace = new Workspace(file, name);
                            workspaces.Add(workspace);
                        }
                    }
                }

                return workspaces;
            }
        }

        /// <summary>
        /// Gets the root folder.
        /// </summary>
        /// <value>
        /// The root folder.
        /// </value>
        public static string RootFolder {
            get {
                return ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserData);
            }
        }

        /// <summary>
        /// Gets the default workspace, located in the sub directory DefaultWorkspace of the root folder.
        /// </summary>
        /// <value>The default workspace.</value>
        public static Workspace DefaultWorkspace {
            get {
                if (defaultWorkspace == null) {
                    // The default workspace lies beside the Workspaces folder, not inside it. It
                    // never appears in Workspaces, so WorkspaceFromString cannot return it by
                    // name.
                    string defaultlocation = Path.Combine(RootFolder, "DefaultWorkspace");

                    if (!System.IO.Directory.Exists(defaultlocation)) {
                        System.IO.Directory.CreateDirectory(defaultlocation);
                    }

                    defaultWorkspace = new Workspace(defaultlocation, "DefaultWorkspace");
                }

                return defaultWorkspace;
            }
        }

        /// <summary>
        /// Gives access to the workspace name e.g. MyWorkspace
        /// </summary>
        /// <value>The name.</value>      
        public string Name {
            get {
                return this.name;
            }
        }

        /// <summary>
        /// Gives access to the workspace location
        /// </summary>
        /// <value>The directory.</value>      
        public string Directory {
            get {
                return directory;
            }
        }

        /// <summary>
        /// returns a workspace with a certain name from the list of Workspaces
        /// </summary>
        /// <param name="name">name of workspace</param>
        /// <returns>the workspace or NULL if no match</returns>
        public static Workspace WorkspaceFromString(string name) {
            if (string.IsNullOrEmpty(name)) {
                return null;
            }

            foreach (Workspace workspace in Workspaces) {
                // Names compare ordinally and case-sensitively, unlike option keys.
                if (workspace.Name == name) {
                    return workspace;
                }
            }

            return null;
        }
    }
}
