/*
 * Keeps a cached list of ZenWorkspace wrappers over the application's workspaces and answers
 * script lookups from it. The list is filled lazily: Refresh lists every workspace and appends the
 * default one last. Once filled, the list is never empty, so the getter will not refresh it again
 * by itself. Load and Delete keep it current by calling Refresh. Reads and writes of the active
 * workspace go through the configuration manager singleton.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Zenlelio.Micro.Application;

namespace Zenlelio.Micro.Scripting.Core
{
    public class ZenWorkspaces : StandardOleMarshalObject
    {
        private List<ZenWorkspace> workspaces = new List<ZenWorkspace>();
        internal List<ZenWorkspace> Workspaces
        {
            get
            {
                if (workspaces == null || workspaces.Count == 0)
                {
                    this.Refresh();
                }
                return workspaces;
            }
        }

        internal void Refresh()
        {
            workspaces.Clear();
            foreach (Workspace workspace in Workspace.Workspaces)
            {
                workspaces.Add(new ZenWorkspace(workspace));
            }
            workspaces.Add(new ZenWorkspace(Workspace.DefaultWorkspace));
        }

        public ZenWorkspace ActiveWorkspace
        {
            get
            {
                if (Zenlelio.Micro.Application.ConfigurationManager.Instance.CurrentWorkspace == null)
                {
                    // When the configuration manager has no current workspace, the Workspace
                    // class's own current one is looked up instead; Find returns null when no
                    // wrapper matches.
                    return Workspaces.Find(workspace => workspace.Workspace == Workspace.CurrentWorkspace);
                }
                return Workspaces.Find(workspace => workspace.Workspace == Zenlelio.Micro.Application.ConfigurationManager.Instance.CurrentWorkspace);
            }
            set
            {
                Zenlelio.Micro.Application.ConfigurationManager.Instance.CurrentWorkspace = value.Workspace;
            }
        }
        public ZenWorkspace DefaultWorkspace
        {
            get { return Workspaces.Find(workspace => workspace.Workspace == Workspace.DefaultWorkspace); }
        }

        public ZenWorkspace GetWorkspaceByName(String name)
        {
            // Matching is by equality with the object WorkspaceFromString returns, not by
            // comparing name strings.
            return Workspaces.Find(workspace => workspace.Workspace == Workspace.WorkspaceFromString(name));
        }

        public void SaveActiveWorkspace()
        {
            Zenlelio.Micro.Application.ConfigurationManager.Instance.SaveWorkspace(Zenlelio.Micro.Application.ConfigurationManager.Instance.CurrentWorkspace);
        }
        public void SaveWorkspace(ZenWorkspace workspace, String fileName)
        {
            if (workspace == null)
                return;

            workspace.Save(fileName);
        }

        public ZenWorkspace LoadWorkspace(String fileName)
        {
            ZenWorkspace workspace = null;
            workspace = new ZenWorkspace();
            // Load throws ArgumentException for a missing file or a wrong extension, and on
            // success it refreshes the shared workspace list itself.
            workspace.Load(fileName);
            return workspace;
        }

        public void DeleteWorkspace(ZenWorkspace workspace)
        {
            if (workspace == null)
                return;

            Zenlelio.Micro.Application.ConfigurationManager.Instance.DeleteWorkspace(workspace.Workspace);
            // Rebuilding the cache drops the deleted workspace's wrapper from later lookups.
            Refresh();
        }
    }
}
