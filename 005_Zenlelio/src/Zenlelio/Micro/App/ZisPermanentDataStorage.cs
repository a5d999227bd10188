/*
 * Persists user settings and window geometry in a ConfigNode tree that is saved to a file. Values
 * live at section/name/Value: the typed Set overloads write there and raise ValueChanged. The
 * typed getters read the same path and fall back to a default when any step is missing.
 * StoreWindow and RestoreWindow use the "Windows" section to save and reapply each window's
 * position, size and state, and StoreAllWindows and RestoreAllWindows add a pipe-separated list of
 * the windows to reopen. Load or SaveAs must run before Save, since they set the target file.
 */
using System;
using System.Windows;
using System.IO;
using System.Windows.Interop;
using System.Runtime.InteropServices;

using Zenlelio.Micro.Core;
using Zenlelio.Micro.Base;
using Zenlelio.Micro.Win32;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.App
{
    using Application = System.Windows.Application;

    /// <summary>
    /// Carries only the section and name that changed, not the value; handlers read the new value
    /// through the Profile getters.
    /// </summary>
    public class ValueChangedArgs : EventArgs
    {
        private string section;
        private string name;

        public ValueChangedArgs(string section, string name)
        {
            this.name = name;
            this.section = section;
        }

        public string Section
        {
            get { return section; }
            set { section = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }
    }

    public class Profile
    {
        public event ValueChangedHandler ValueChanged = null;

        private string key = "Profile";

        /// <summary>
        /// Root of the whole settings tree; every Set, Get and window method works beneath it.
        /// </summary>
        private ConfigNode configNode = new ConfigNode();

        /// <summary>
        /// Target of Save; null until Load or SaveAs assigns it.
        /// </summary>
        private string fileName;

        #region Constructors
        public Profile()
        {
            configNode.Key = "Profile";
        }
        #endregion

        #region Methods
        public void Load(string file)
        {
            fileName = file;
            try
            {
                // A missing file is created at once from the current tree, so a later Save has a
                // file to overwrite. An existing file is read with MergeFile into the tree already
                // held rather than into a fresh one. An IOException is caught and ignored, and
                // Load returns without reporting it.
                if (!File.Exists(fileName))
                {
                    configNode.SaveAs(fileName);
                }
                else
                {
                    configNode.MergeFile(fileName);
                }
            }
            catch (IOException)
            { /* just do nothing*/ }
        }
        #endregion

        public void Save()
        {
            try
            {
                configNode.SaveAs(fileName);
            }
            catch (IOException)
            { /* just do nothing*/ }
        }

        public void SaveAs(string fileName)
        {
            try
            {
                // The name is stored before saving, so even if this save throws IOException, later
                // Save calls target the new file.
                this.fileName = fileName;
                configNode.SaveAs(this.fileName);
            }
            catch (IOException)
            { /* just do nothing*/ }
        }

        #region Setter

        public void Set(string section, string name, bool value)
        {
            // Value-type arguments are boxed and never null, so these overloads always take the
            // value branch of the private Set.
            Set(section, name, value, null);
        }

        public void Set(string section, string name, int value)
        {
            Set(section, name, value, null);
        }

        public void Set(string section, string name, long value)
        {
            Set(section, name, value, null);
        }

        public void Set(string section, string name, double value)
        {
            Set(section, name, value, null);
        }

        public void Set(string section, string name, string value)
        {
            Set(section, name, value, null);
        }

        public void Set(string section, string name, ConfigNode value)
        {
            // Passing null as objectValue sends the call to the branch that replaces the Value
            // node's children with the given node.
            Set(section, name, null, value);
        }

        /// <summary>
        /// Opens the path "section/name" and then its "Value" child, and stops silently when either
        /// OpenChildNode call returns null; in that case ValueChanged is not raised. A null object,
        /// including a null string from the string overload, goes to the child-node branch as if it
        /// were a ConfigNode value.
        /// </summary>
        private void Set(string section, string name, object objectValue, ConfigNode nodeValue)
        {
            ConfigNode sectionYetNode = configNode.OpenChildNode(section + "/" + name, false);
            if (sectionYetNode == null)
            {
                return;
            }

            ConfigNode value = sectionYetNode.OpenChildNode("Value", false);
            if (value == null)
            {
                return;
            }

            if (objectValue != null)
            {
                value.Value = objectValue;
            }
            else
            {
                // Existing children are cleared first, so the Value node holds only the newest
                // ConfigNode.
                ConfigNodeCollection previousConfigNodes = value.ChildNodes;
                if (previousConfigNodes != null)
                {
                    previousConfigNodes.Clear();
                }
                value.AddChildNode(nodeValue);
            }


            // Raised only after a successful write, with the section and name but never the value.
            if (ValueChanged != null)
            {
                ValueChanged(this, new ValueChangedArgs(section, name));
            }

        }
        #endregion

        #region Getter
        /// <summary>
        /// All typed getters share this shape: Get returns the Value node for section/name or null.
        /// Null yields the supplied default; otherwise the node's own converter produces the
        /// result.
        /// </summary>
        public bool GetBool(string section, string name, bool defaultvalue)
        {
            ConfigNode node = Get(section, name);
            if (node == null) return defaultvalue;

            return node.GetBoolValue();
        }

        public bool GetBool(string section, string name)
        {
            return GetBool(section, name, false);
        }

        public int GetInt(string section, string name, int defaultvalue)
        {
            ConfigNode node = Get(section, name);
            if (node == null) return defaultvalue;

            return node.GetIntValue();
        }

        public int GetInt(string section, string name)
        {
            return GetInt(section, name, 0);
        }

        public long GetLong(string section, string name, long defaultvalue)
        {
            ConfigNode node = Get(section, name);
            if (node == null) return defaultvalue;

            return node.GetLongValue();
        }

        public long GetLong(string section, string name)
        {
            return GetLong(section, name, 0);
        }

        public double GetDouble(string section, string name, double defaultvalue)
        {
            ConfigNode node = Get(section, name);
            if (node == null) return defaultvalue;

            return node.GetDoubleValue();
        }

        public double GetDouble(string section, string name)
        {
            return GetDouble(section, name, 0);
        }

        public string GetString(string section, string name, string defaultvalue)
        {
            ConfigNode node = Get(section, name);
            if (node == null) return defaultvalue;

            return node.GetStringValue();
        }

        public string GetString(string section, string name)
        {
            return GetString(section, name, "");
        }

        public ConfigNode GetConfigNode(string section, string name, ConfigNode defaultvalue)
        {
            ConfigNode node = Get(section, name);
            if (node == null) return defaultvalue;

            return node;
        }

        public ConfigNode GetConfigNode(string section, string name)
        {
            return GetConfigNode(section, name, null);
        }

        /// <summary>
        /// Mirrors the path used by Set, so GetInt("Ui", "Zoom") reads the node that Set("Ui",
        /// "Zoom", 2) wrote at "Ui/Zoom" and then "Value".
        /// </summary>
        private ConfigNode Get(string section, string name)
        {
            ConfigNode sectionYetNode = configNode.OpenChildNode(section + "/" + name, true);
            if (sectionYetNode == null)
            {
                return null;
            }

            ConfigNode value = sectionYetNode.OpenChildNode("Value", true);
            if (value == null)
            {
                return null;
            }

            return value;
        }
        #endregion


        /// <summary>
        /// Reads through GetString, so a missing entry returns "" rather than null. Writes go to
        /// the string overload of Set and raise ValueChanged.
        /// </summary>
        public string this[string section, string name]
        {
            get
            {
                return GetString(section, name);
            }
            set
            {
                Set(section, name, value);
            }
        }


        public void Remove(string section, string name)
        {
            ConfigNode sectionNode = configNode.OpenChildNode(section + "/" + name, true);
            if (sectionNode == null)
            {
                return;
            }

            ConfigNodeCollection valueNodes = configNode.ChildNodes;
            if (valueNodes == null)
            {
                return;
            }

            throw new NotSupportedException("Remove not yet implemented");
        }


        /// <summary>
        /// Reads the tree that StoreWindow wrote: Windows/key/Value holds a "WindowPosition" node
        /// with "Location" and "RestoreBounds" children. A null window, a missing key, a missing
        /// stored entry or a missing WindowPosition node makes the method return without touching
        /// the window.
        /// </summary>
        public void RestoreWindow(Window window)
        {
            if (window == null)
            {
                return;
            }

            string windowKey = GetWindowKey(window);
            if (windowKey == null || windowKey.Length < 1)
            {
                return;
            }

            ConfigNode windowNode = GetConfigNode("Windows", windowKey);
            if (windowNode == null)
            {
                return;
            }

            // 1.) Read out position
            ConfigNode positionNode = windowNode.OpenChildNode("WindowPosition", true);
            if (positionNode == null)
            {
                return;
            }

            // If "Location" is absent these defaults stay: an empty rectangle at 0,0 and a Normal
            // state.
            Rect bounds = new Rect();
            WindowState windowState = WindowState.Normal;

            ConfigNode locationNode = positionNode.OpenChildNode("Location", true);
            if (locationNode != null)
            {
                bounds.X = locationNode.GetDoubleValue("Left");
                bounds.Y = locationNode.GetDoubleValue("Top");
                bounds.Width = locationNode.GetDoubleValue("Width");
                bounds.Height = locationNode.GetDoubleValue("Height");
                windowState = (WindowState)locationNode.GetIntValue("WindowState");
            }

            // For maximized or minimized windows, Location was taken from the window's current
            // Left, Top and actual size. The normal-state rectangle is therefore read from
            // RestoreBounds instead.
            if (windowState == WindowState.Maximized || windowState == WindowState.Minimized)
            {
                ConfigNode restoreBoundsNode = positionNode.OpenChildNode("RestoreBounds", true);
                if (restoreBoundsNode != null)
                {
                    bounds.X = restoreBoundsNode.GetDoubleValue("Left");
                    bounds.Y = restoreBoundsNode.GetDoubleValue("Top");
                    bounds.Width = restoreBoundsNode.GetDoubleValue("Width");
                    bounds.Height = restoreBoundsNode.GetDoubleValue("Height");
                }
            }

            // The rectangle is passed through Helpers.ValidateWindowRectangle with 40.0, and both
            // the placement and the Left/Top assignments below use the returned value.
            bounds = Helpers.ValidateWindowRectangle(bounds, 40.0);

            // 2.) Show window
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            {
                try
                {
                    API.WINDOWPLACEMENT placement = new API.WINDOWPLACEMENT();

                    placement.showCmd = API.SW.SHOWNORMAL;
                    placement.length = Marshal.SizeOf(typeof(API.WINDOWPLACEMENT));
                    placement.flags = 0;

                    IntPtr handle;
                    // The corners are right = X + Width and bottom = Y + Height, truncated to int.
                    // For example, X 100.7, Y 50, Width 800 and Height 600 give RECT(100, 50, 900,
                    // 650).
                    placement.normalPosition = new API.RECT((int)bounds.Location.X,
                                                            (int)bounds.Location.Y,
                                                            (int)(bounds.Location.X + bounds.Width),
                                                            (int)(bounds.Location.Y + bounds.Height));

                    // Only Maximized changes the show command. A Minimized state keeps SHOWNORMAL
                    // and is not applied to the window, so such a window reopens at its restore
                    // bounds in the normal state.
                    if (windowState == WindowState.Maximized)
                    {
                        window.WindowState = windowState;
                        placement.showCmd = API.SW.SHOWMAXIMIZED;
                    }

                    // Any exception from getting the handle or from SetWindowPlacement is caught
                    // and ignored; the Left and Top assignments after the block run either way.
                    handle = new WindowInteropHelper(window).Handle;
                    API.SetWindowPlacement(handle, ref placement);
                }
                catch
                {
                    // fallback if API call fails
                }
            }

            window.Left = bounds.Location.X;
            window.Top = bounds.Location.Y;

            // 3.) Change window size based on SizeToContent
            if (window.SizeToContent == SizeToContent.Width)
            {
                // The dimension that WPF sizes to content is left alone. SizeToContent.Width
                // restores only the height, Height restores only the width, Manual restores both
                // and WidthAndHeight restores neither.
                window.Height = bounds.Height;
            }
            else if (window.SizeToContent == SizeToContent.Height)
            {
                window.Width = bounds.Width;
            }
            else if (window.SizeToContent == SizeToContent.Manual)
            {
                window.Width = bounds.Width;
                window.Height = bounds.Height;
            }
        }

        /// <summary>
        /// Returns the window's key, or null when the window is null or has no key; StoreAllWindows
        /// uses this to decide whether to list the window.
        /// </summary>
        public string StoreWindow(Window window)
        {
            if (window == null)
            {
                return null;
            }

            ConfigNode windowNode = new ConfigNode();
            if (windowNode == null)
            {
                return null;
            }

            string windowKey = GetWindowKey(window);
            if (windowKey == null || windowKey.Length < 1)
            {
                return null;
            }

            windowNode.Key = "WindowPosition";

            // 1.) Create Position Node
            ConfigNode restoreBoundsnode = windowNode.OpenChildNode("RestoreBounds", false);
            if (restoreBoundsnode != null)
            {
                // RestoreBounds keeps the normal-state rectangle even while the window is
                // maximized or minimized, and RestoreWindow needs it for those states.
                restoreBoundsnode.SetValue("Left", window.RestoreBounds.X);
                restoreBoundsnode.SetValue("Top", window.RestoreBounds.Y);
                restoreBoundsnode.SetValue("Width", window.RestoreBounds.Width);
                restoreBoundsnode.SetValue("Height", window.RestoreBounds.Height);
            }

            ConfigNode locationNode = windowNode.OpenChildNode("Location", false);
            if (locationNode != null)
            {
                locationNode.SetValue("Left", window.Left);
                locationNode.SetValue("Top", window.Top);
                locationNode.SetValue("Width", window.ActualWidth);
                locationNode.SetValue("Height", window.ActualHeight);
                locationNode.SetValue("WindowState", (int)window.WindowState);
            }

            // Goes through the ConfigNode overload of Set, which replaces any earlier entry for
            // this key and raises ValueChanged.
            Set("Windows", windowKey, windowNode);
            return windowKey;
        }

        /// <summary>
        /// Reads the list that StoreAllWindows saved, e.g. "Main|Tools|". Splitting gives "Main",
        /// "Tools" and a trailing empty entry, which is skipped. Open windows with a matching key
        /// are repositioned by RestoreWindow, and any other key is handed to
        /// ZisApplication.Current.ShowWindow.
        /// </summary>
        public void RestoreAllWindows()
        {
            // 1.) Show all windows saved in the profile as "WindowsToRestore"
            string windowsToRestore = GetString("Windows", "WindowsToRestore");
            if (windowsToRestore == null || windowsToRestore.Length < 1)
            {
                return;
            }

            string[] toRestoreStrings = windowsToRestore.Split('|');

            foreach (string windowKey in toRestoreStrings)
            {
                if (windowKey == null || windowKey.Length < 1)
                {
                    continue;
                }

                bool found = false;

                foreach (Window window in Application.Current.Windows)
                {
                    string key = GetWindowKey(window);
                    // string.Compare here is case-sensitive and culture-aware, so "main" does not
                    // match "Main".
                    if (!string.IsNullOrEmpty(key) && string.Compare(key, windowKey) == 0)
                    {
                        // just update window and show it if it's already crated
                        RestoreWindow(window);
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    // create window an show it
                    ZisApplication.Current.ShowWindow(windowKey);
                }
            }
        }

        public void StoreAllWindows()
        {
            // Every keyed window adds "key|", so two windows give "Main|Tools|" with a trailing
            // separator that RestoreAllWindows skips. Windows without a key are neither stored nor
            // listed.
            string windowsToRestore = "";

            foreach (Window window in Application.Current.Windows)
            {
                // 1.) Store Position of window
                string windowKey = StoreWindow(window);

                // 2.) Store all windows which should be restored at next start
                if (windowKey != null && windowKey.Length >= 1)
                {
                    windowsToRestore += windowKey + "|";
                }
            }

            Set("Windows", "WindowsToRestore", windowsToRestore);
        }

        /// <summary>
        /// An IZisUIObject's Key takes precedence; otherwise an IZisWindowCreator supplies its
        /// InstanceType. Any other window has no key and is never stored or restored.
        /// </summary>
        internal string GetWindowKey(Window window)
        {
            IZisUIObject element = window as IZisUIObject;
            if (element != null)
            {
                return element.Key;
            }
            else
            {
                IZisWindowCreator creator = window as IZisWindowCreator;
                if (creator != null)
                {
                    return creator.InstanceType;
                }
            }

            return null;
        }

        public string Key
        {
            get { return key; }
            set { key = value; }
        }
    }
}
