/*
 * Loads module descriptors from "*.zismodule" files into a collection keyed by file name, then
 * switches off the modules listed in a separate disabled-modules file. Load drives the sequence:
 * it clears the list, reads each descriptor's Id and Group, stores the disabled-file path and
 * applies that file. SaveDisabledmodules later writes the current disabled set back to the same
 * path. IsEnabled answers for a pipe-separated list of keys.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using Zenlelio.Micro.Core;

namespace Zenlelio.Micro.App
{
    public class ZisModule
    {
        private string key;
        private string group;

        public bool IsEnabled
        {
            get { return this.isEnabled; }
            set { this.isEnabled = value; }
        }

        /// <summary>
        /// Modules start enabled; only UpdateListWithDisabledModules turns this off.
        /// </summary>
        private bool isEnabled = true;

        public int Id
        {
            get { return this.id; }
            set { this.id = value; }
        }

        /// <summary>
        /// Kept only until LoadModuleFiles assigns the descriptor's Id.
        /// </summary>
        private int id = -1;

        public string Key
        {
            get { return key; }
            set { key = value; }
        }

        public string Group
        {
            get { return group; }
            set { group = value; }
        }
    }

    public class Modules : KeyedCollection<string, ZisModule>
    {
        String disabledModulesPath;

        protected override String GetKeyForItem(ZisModule item)
        {
            return item.Key;
        }

        internal void LoadModuleFiles(string path)
        {
            if (!Directory.Exists(path))
            {
                // well... we can't to anything here.
                return;
            }

            string[] moduleFiles = Directory.GetFiles(path, "*.zismodule");
            foreach (string moduleFile in moduleFiles)
            {
                ConfigNode moduleNode = new ConfigNode();
                if (moduleNode.MergeFile(moduleFile))
                {
                    if (moduleNode != null)
                    {
                        ZisModule module = new ZisModule();
                        // The key is the bare file name, so "Editor.zismodule" becomes "Editor".
                        // GetKeyForItem, the disabled file and IsEnabled all match against this
                        // key.
                        module.Key = Path.GetFileNameWithoutExtension(moduleFile);
                        module.Id = moduleNode.GetIntValue("Id");
                        module.Group = moduleNode.GetStringValue("Group");

                        this.Add(module);
                    }
                }
            }
        }

        internal void UpdateListWithDisabledModules()
        {
            // File.Exists is false for a null or empty path, so with no disabled file every module
            // stays enabled. Keys in the file that match no loaded module are ignored.
            if (File.Exists(disabledModulesPath))
            {
                ConfigNode disabledModules = new ConfigNode();
                disabledModules.MergeFile(disabledModulesPath);
                foreach (ConfigNode node in disabledModules)
                {
                    if (this.Contains(node.Key))
                    {
                        this[node.Key].IsEnabled = false;
                    }
                }
            }
        }

        public void Load(string modulesPath, string disabledModulesPath)
        {
            this.Clear();
            LoadModuleFiles(modulesPath);

            // The path must be stored before UpdateListWithDisabledModules runs, because that
            // method and SaveDisabledmodules read it from the field.
            this.disabledModulesPath = disabledModulesPath;
            UpdateListWithDisabledModules();
        }

        /// <summary>
        /// Writes the keys of all disabled modules to the disabled modules file.
        /// </summary>
        public bool SaveDisabledmodules()
        {
            if (string.IsNullOrEmpty(this.disabledModulesPath))
            {
                return false;
            }

            ConfigNode node = new ConfigNode();
            node.Key = "DisabledModules";
            foreach (ZisModule module in this)
            {
                if (!module.IsEnabled)
                {
                    // Only the module key is recorded; the loader reads keys back and ignores any
                    // value.
                    node.SetValue(module.Key, null);
                }
            }

            return node.SaveAs(this.disabledModulesPath);
        }

        public bool IsEnabled(string module)
        {
            // Returns true as soon as any listed key names an enabled module, and unknown keys
            // count as disabled. For example, "Editor|Viewer" with Editor disabled and Viewer
            // enabled gives true.
            foreach (string key in module.Split('|'))
            {
                if (this.Contains(key))
                {
                    if (this[key].IsEnabled)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
