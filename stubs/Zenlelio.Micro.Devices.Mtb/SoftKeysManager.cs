// Stand-in for the device host's soft keys manager: keeps the commands assigned to the stand's programmable keys, stores them in the user's data folder and reports a key press.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Zenlelio.Micro.Devices.Mtb
{
    public sealed class SoftKeysManager
    {
        /// <summary>
        /// The number of programmable keys on the stand.
        /// </summary>
        public const int SoftKeyCount = 6;

        private static readonly Lazy<SoftKeysManager> instance = new Lazy<SoftKeysManager>(() => new SoftKeysManager(DefaultFileName()));

        private readonly string fileName;
        private readonly ReadOnlyCollection<SoftKeyExecutable> executables;

        public SoftKeysManager(string fileName)
        {
            this.fileName = fileName;
            List<SoftKeyExecutable> keys = new List<SoftKeyExecutable>();
            for (int i = 0; i < SoftKeyCount; i++)
            {
                keys.Add(new SoftKeyExecutable(i));
            }

            executables = keys.AsReadOnly();
            LoadExecutables();
        }

        public event EventHandler<SoftKeyExecutedEventArgs> SoftKeyExecutedEvent;

        public static SoftKeysManager Instance
        {
            get { return instance.Value; }
        }

        public ReadOnlyCollection<SoftKeyExecutable> Executables
        {
            get { return executables; }
        }

        /// <summary>
        /// Reports the press of the key that <paramref name="executable"/> belongs to; null reports nothing.
        /// </summary>
        public void ExecuteSoftKey(SoftKeyExecutable executable)
        {
            if (executable == null)
            {
                return;
            }

            EventHandler<SoftKeyExecutedEventArgs> handler = SoftKeyExecutedEvent;
            if (handler != null)
            {
                handler(this, new SoftKeyExecutedEventArgs(executable.Name, executable.Command, executable.CommandParameter));
            }
        }

        public void ResetAllExecutables()
        {
            foreach (SoftKeyExecutable executable in executables)
            {
                executable.Reset();
            }
        }

        public void PersistExecutables()
        {
            XElement root = new XElement("SoftKeys",
                executables.Select(e => new XElement("SoftKey",
                    new XAttribute("Index", e.SoftKeyIndex.ToString(CultureInfo.InvariantCulture)),
                    new XAttribute("Name", e.Name ?? string.Empty),
                    new XAttribute("Command", e.Command ?? string.Empty),
                    new XAttribute("CommandParameter", e.CommandParameter != null ? Convert.ToString(e.CommandParameter, CultureInfo.InvariantCulture) : string.Empty))));
            string folder = Path.GetDirectoryName(fileName);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }

            root.Save(fileName);
        }

        private void LoadExecutables()
        {
            if (!File.Exists(fileName))
            {
                return;
            }

            foreach (XElement key in XElement.Load(fileName).Elements("SoftKey"))
            {
                int index;
                if (!int.TryParse((string)key.Attribute("Index"), NumberStyles.Integer, CultureInfo.InvariantCulture, out index) || index < 0 || index >= executables.Count)
                {
                    continue;
                }

                SoftKeyExecutable executable = executables[index];
                executable.Name = NullIfEmpty((string)key.Attribute("Name"));
                executable.Command = NullIfEmpty((string)key.Attribute("Command"));
                executable.CommandParameter = NullIfEmpty((string)key.Attribute("CommandParameter"));
            }
        }

        private static string NullIfEmpty(string text)
        {
            return string.IsNullOrEmpty(text) ? null : text;
        }

        private static string DefaultFileName()
        {
            return Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserData), "SoftKeys.xml");
        }
    }
}
