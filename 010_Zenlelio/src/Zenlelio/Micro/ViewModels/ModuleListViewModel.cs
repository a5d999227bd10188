/*
 * Lists the native and managed modules loaded into the current process for a system-information
 * view. Update enumerates the modules of the current process and adds a ModuleItem for each file
 * path not yet in the keyed collection. Like the assembly list, it only appends and never removes
 * or refreshes entries. Each item takes its file name, directory and size from a FileInfo on the
 * module path. Company and a four-part version number come from the module's file version
 * information.
 */
using Zenlelio.Micro.Core;
using System;
using System.Diagnostics;
using System.IO;

namespace Zenlelio.Micro.ViewModels
{
    /// <summary>
    /// Class ModuleItemCollection
    /// </summary>
    public class ModuleItemCollection : ObservableKeyedCollection<string, ModuleItem>
    {
        /// <summary>
        /// When implemented in a derived class, extracts the key from the specified element.
        /// </summary>
        /// <param name="item">The element from which to extract the key.</param>
        /// <returns>The key for the specified element.</returns>
        protected override string GetKeyForItem(ModuleItem item)
        {
            // The full file path is the key, matching the pm.FileName check in Update that
            // prevents duplicates.
            return item.FullName;
        }
    }

    /// <summary>
    /// Class ModuleListViewModel
    /// </summary>
    public class ModuleListViewModel : ViewModelBase
    {
        /// <summary>
        /// Created once and never replaced, so bindings to Items stay valid and see additions
        /// through the observable collection.
        /// </summary>
        private ModuleItemCollection items = new ModuleItemCollection();

        /// <summary>
        /// Gets the ModuleItemCollection representing the modules loaded into the current process.
        /// </summary>
        /// <value>The module items.</value>
        public ModuleItemCollection Items
        {
            get { return items; }
        }

        /// <summary>
        /// Updates the list of process modules on a demand basis.
        /// </summary>
        public void Update()
        {
            // A snapshot of the modules loaded at the time of the call; modules loaded afterwards
            // appear only on a later Update.
            ProcessModuleCollection modules = Process.GetCurrentProcess().Modules;
            foreach (ProcessModule pm in modules)
            {
                string key = pm.FileName;
                if (!items.Contains(key))
                {
                    ModuleItem moduleItem = new ModuleItem();
                    FileInfo fileInfo = new FileInfo(pm.FileName);
                    moduleItem.FullName = key;
                    moduleItem.Name = fileInfo.Name;
                    string path = fileInfo.DirectoryName;
                    // Without a directory part the size is recorded as NaN instead of reading the
                    // file length.
                    if (String.IsNullOrEmpty(path))
                    {
                        moduleItem.Size = Double.NaN;
                    }
                    else
                    {
                        moduleItem.Size = fileInfo.Length;
                    }
                    FileVersionInfo versionInfo = pm.FileVersionInfo;
                    moduleItem.CompanyName = versionInfo.CompanyName;
                    moduleItem.Version = String.Format("{0}.{1}.{2}.{3}", versionInfo.FileMajorPart, versionInfo.FileMinorPart, versionInfo.FileBuildPart, versionInfo.FilePrivatePart);
                    // Only the directory is stored here, whereas AssemblyItem.Location holds the
                    // full file path.
                    moduleItem.Location = path;
                    items.Add(moduleItem);
                }
            }
        }
    }

    /// <summary>
    /// Class ModuleItem
    /// </summary>
    public class ModuleItem
    {
        /// <summary>Gets the name of this module.</summary>
        public string Name { get; set; }
        /// <summary>Gets the directory of this module.</summary>
        public string Location { get; set; }
        /// <summary>Gets the fully qualified path for this module.</summary>
        public string FullName { get; set; }
        /// <summary>Gets the company name for this module.</summary>
        public string CompanyName { get; set; }
        /// <summary>Gets the file size, in bytes, of this module.</summary>
        public double Size { get; set; }
        /// <summary>Gets the version.</summary>
        public string Version { get; set; }
    }
}
