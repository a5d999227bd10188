using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;

namespace Zenlelio.Micro.App
{
    /// <summary>
    /// The application's options: three XML files of the form
    /// &lt;Options&gt;&lt;Name&gt;value&lt;/Name&gt;…&lt;/Options&gt;. An option set in the user file
    /// wins over the local file, which wins over the program file; only the user file is written back.
    /// </summary>
    public class Options
    {
        private Dictionary<string, string> localOptions = new Dictionary<string, string>();
        private Dictionary<string, string> programOptions = new Dictionary<string, string>();
        private Dictionary<string, string> userOptions = new Dictionary<string, string>();
        private string userOptionsFile;

        /// <summary>
        /// A file that does not exist leaves its layer empty.
        /// </summary>
        public void Load(string localOptionsFile, string optionsFile, string userOptionsFile)
        {
            this.userOptionsFile = userOptionsFile;
            localOptions = Read(localOptionsFile);
            programOptions = Read(optionsFile);
            userOptions = Read(userOptionsFile);
        }

        public T GetOption<T>(string name, T defaultValue)
        {
            string text;
            if (!userOptions.TryGetValue(name, out text) && !localOptions.TryGetValue(name, out text) && !programOptions.TryGetValue(name, out text))
                return defaultValue;
            return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
        }

        public double WorkspaceZoom
        {
            get { return GetOption("WorkspaceZoom", 1.0); }
            set { userOptions["WorkspaceZoom"] = value.ToString("R", CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// How many document containers the main window shows side by side (1 to 3); kept in the user file.
        /// </summary>
        public int DocumentContainersCount
        {
            get { return GetOption("DocumentContainersCount", 1); }
            set { userOptions["DocumentContainersCount"] = value.ToString(CultureInfo.InvariantCulture); }
        }

        public bool EnableVSTA
        {
            get { return GetOption("EnableVSTA", false); }
        }

        public void SaveUserOptions()
        {
            if (string.IsNullOrEmpty(userOptionsFile))
                return;
            XElement root = new XElement("Options");
            foreach (KeyValuePair<string, string> option in userOptions)
                root.Add(new XElement(option.Key, option.Value));
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(userOptionsFile)));
            root.Save(userOptionsFile);
        }

        private static Dictionary<string, string> Read(string fileName)
        {
            Dictionary<string, string> options = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
                return options;
            foreach (XElement option in XElement.Load(fileName).Elements())
                options[option.Name.LocalName] = option.Value;
            return options;
        }
    }
}
