namespace Zenlelio.Micro {
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.IO;
    using System.Xml;
    using System.Xml.Linq;
    using Zenlelio.Micro.Interfaces;

    /// <summary>
    /// OptionsService contains a collection of string - value pairs.
    /// 
    /// Do not use this class to access application, workgroup or user 
    /// options. Use <see cref="Options"/> for that.
    /// </summary>
    public sealed class OptionsService : INotifyPropertyChanged, ICloneable, IOptionsService {
        #region iOptions
        #region Private class members
        /// <summary>
        /// Options cache
        /// provide read acces to the content (this prevents repeated file operations)
        /// </summary>
        private Hashtable userOptions = new Hashtable(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// workgroup options cache
        /// provide read acces to the content (this prevents repeated file operations)
        /// </summary>
        private Hashtable workgroupOptions = new Hashtable(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// application options cache
        /// provide read acces to the content (this prevents repeated file operations)
        /// </summary>
        private Hashtable applicationOptions = new Hashtable(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// is used to indicate initial state (before calling Load)
        /// </summary>
        private bool isInitialized = false;

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Options changed event. It is fired after options are loaded (Load triggers it).
        /// </summary>
        public event EventHandler OptionsChanged;
        #endregion // Private class members

        #region Constant definitions
        /// <summary>
        /// The Options Node Name describing entry for an Options.
        /// </summary>
        private const string XmlNodeName = "OptionEntry";

        /// <summary>
        /// Xml Name Attribute in option entry
        /// </summary>
        private const string XmlAttributeName = "Name";

        /// <summary>
        /// Xml Value Attribute in option entry
        /// </summary>
        private const string XmlAttributeValue = "Value";

        /// <summary>
        /// Xml node name for root section in option xml files
        /// </summary>
        private const string XMLRootNodeName = "Options";
        #endregion // Constant definitions

        #region Indexer
        /// <summary>
        /// Gets or sets the string with the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>value of index</returns>
        public string this[string index]
        {
            get
            {
                // A missing key reads as null, because null is the default passed here.
                return GetValue(OptionCategory.All, index, null);
            }
            set
            {
                SetValue(OptionCategory.User, index, value);
            }
        }
        #endregion // Indexer

        #region Load and Save
        /// <summary>
        /// SetValue is similar to SetUserValue, but contains a parameter for the type.
        /// The value adds or replaces given option in the given OptionType.
        /// SetItem only works for direct writing options (user = default, workgroup), not for
        /// application options 
        /// </summary>
        /// <param name="optionCategory">The option category.</param>
        /// <param name="name">name of item</param>
        /// <param name="value">value of item</param>
        /// <exception cref="NullReferenceException">
        /// Will be thrown if name is NULL or empty
        /// </exception>
        public void SetValue(OptionCategory optionCategory, string name, string value) {
            // no immediate match, for empty names
            if (String.IsNullOrEmpty(name)) {
                throw new NullReferenceException("name");
            }

            // Writing before Load throws InvalidOperationException, just as reading does.
            this.EnsureInitialization();

            // Application and All are never written. Only User and Workgroup have a branch.
            if (optionCategory == OptionCategory.User) {
                // matches name fowared to hash index
                if (!this.userOptions.ContainsKey(name)) {
                    // A new user key always raises PropertyChanged, even when its value is null.
                    this.userOptions.Add(name, value);

                    // fire changed event
                    this.OnPropertyChanged(name);
                }
                else {
                    object oldvalue = this.userOptions[name];
                    // Old and new values are compared as text, so setting "5" over a stored "5"
                    // raises nothing. Null equals null. String.Compare orders null before any
                    // string, so null against "" counts as a change.
                    if (String.Compare(oldvalue == null ? null : Convert.ToString(oldvalue), value) != 0) {
                        this.userOptions[name] = value;
                        
                        // fire changed event
                        this.OnPropertyChanged(name);
                    }
                }
            }
            if (optionCategory == OptionCategory.Workgroup) {
                // matches name fowared to hash index
                if (!this.workgroupOptions.ContainsKey(name)) {
                    this.workgroupOptions.Add(name, value);

                    // fire changed event
                    this.OnPropertyChanged(name);
                }
                else {
                    this.workgroupOptions[name] = value;
                }
            }
        }

        /// <summary>
        /// GetItem will search for the given option in all registered tables
        /// first user, second, workgroup
        /// If not found, for version information read current option of this environment
        /// </summary>
        /// <param name="optionCategory">The option category.</param>
        /// <param name="name">name of inte value</param>
        /// <param name="defaultValue">returns the default value</param>
        /// <returns>
        /// returns the value of a certain option or the deault value
        /// of the option is not found in the available option tables
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Will be thrown if name is NULL or empty
        /// </exception>
        public string GetValue(OptionCategory optionCategory, string name, string defaultValue) {
            // The name check runs before the initialization check, so an empty name throws
            // ArgumentNullException even before Load.
            if (String.IsNullOrEmpty(name)) {
                throw new ArgumentNullException("name");
            }

            this.EnsureInitialization();

            object value;
            if (optionCategory == OptionCategory.Application) {
                if (!this.applicationOptions.ContainsKey(name)) {
                    value = defaultValue;
                }
                else {
                    value = this.applicationOptions[name];
                }
            }
            else if (optionCategory == OptionCategory.Workgroup) {
                if (!this.workgroupOptions.ContainsKey(name)) {
                    value = defaultValue;
                }
                else {
                    value = this.workgroupOptions[name];
                }
            }
            else if (optionCategory == OptionCategory.User) {
                if (!this.userOptions.ContainsKey(name)) {
                    value = defaultValue;
                }
                else {
                    value = this.userOptions[name];
                }
            }
            else {
                // Any category other than Application, Workgroup or User takes this branch,
                // including All. Here user wins over workgroup, and workgroup over application.
                // Example: user "Zoom"=2 and application "zoom"=1 read as "2", because keys ignore
                // case.
                if (!this.userOptions.ContainsKey(name)) {
                    if (!this.workgroupOptions.ContainsKey(name)) {
                        if (!this.applicationOptions.ContainsKey(name)) {
                            value = defaultValue;
                        }
                        else {
                            value = this.applicationOptions[name];
                        }
                    }
                    else {
                        value = this.workgroupOptions[name];
                    }
                }
                else {
                    value = this.userOptions[name];
                }
            }

            // A key that exists with a null value returns null, not the default. The default is
            // used only for keys absent from every layer searched.
            if (value == null) {
                return null;
            }

            return Convert.ToString(value);
        }

        /// <summary>
        /// Load application and workgroup options
        /// </summary>
        /// <param name="applicationOptions">The application options.</param>
        /// <param name="workgroupOptions">The workgroup options.</param>
        /// <param name="localUserOptions">Local user with preffered setting stored in workspace</param>
        /// <param name="fireChanged">if set to <c>true</c> [fire changed].</param>
        public void Load(string applicationOptions, string workgroupOptions, string localUserOptions, bool fireChanged = false) {
            // An exception from an earlier file other than XmlException stops the later layers
            // from loading. isInitialized then keeps its previous value.
            this.LoadOptions(applicationOptions, ref this.applicationOptions);
            this.LoadOptions(workgroupOptions, ref this.workgroupOptions);
            this.LoadOptions(localUserOptions, ref this.userOptions);

            // This flag is set even when every file was missing, so an empty option set is a valid
            // loaded state.
            this.isInitialized = true;
            
            // fire changed event
            if (fireChanged && this.OptionsChanged != null) {
                this.OptionsChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Save the options stored in the workgroup and user behind.
        /// </summary>
        /// <param name="workgroupOptions">The workgroup options.</param>
        /// <param name="localUserOptions">Local user with preffered setting stored in workspace</param>
        public void Save(string workgroupOptions, string localUserOptions) {
            this.SaveOptions(workgroupOptions, ref this.workgroupOptions);
            this.SaveOptions(localUserOptions, ref this.userOptions);
        }
        #endregion // Load and Save

        #region ICloneable Members

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public object Clone()
        {
            // The tables are copied with the same case-insensitive comparer. Event subscribers are
            // not carried over to the copy.
            return new OptionsService()
            {
                applicationOptions = new Hashtable(this.applicationOptions, StringComparer.OrdinalIgnoreCase),
                workgroupOptions = new Hashtable(this.workgroupOptions, StringComparer.OrdinalIgnoreCase),
                userOptions = new Hashtable(this.userOptions, StringComparer.OrdinalIgnoreCase),
                isInitialized = this.isInitialized,
            };
        }
        #endregion

        /// <summary>
        /// triggers a property changed notification for the given option name.
        /// </summary>
        /// <param name="name">changed option name</param>
        private void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// throws an inital state exception if a methods is called prior to the initalisation step.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">
        /// if method gets called at this state of life cycle.
        /// </exception>
        private void EnsureInitialization()
        {
            if (this.isInitialized)
            {
                return;
            }

            throw new InvalidOperationException("Options are accessed, but not loaded!");
        }

        #region (Un-)loading XML files
        /// <summary>
        /// Loads and refreshes the content of a hash tabel without
        /// destroying items in other hash tables
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <param name="table">The option table.</param>
        private void LoadOptions(string fileName, ref Hashtable table)
        {
            // A null or empty path skips the layer and keeps its previous entries; the layer is
            // not cleared.
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }

            if (table == null)
            {
                return;
            }

            // The table is cleared before the existence check. A missing, malformed or
            // wrong-rooted file therefore leaves the layer empty rather than holding stale values.
            table.Clear();

            if (!File.Exists(fileName))
            {
                return;
            }

            XDocument xmlDocument = null;
            try
            {
                xmlDocument = XDocument.Load(fileName);
            }
            catch (XmlException)
            {
                // Malformed XML counts as no options. Other exceptions, such as IOException,
                // propagate.
                return;
            }

            // read option items
            XStorage storage = new XStorage(xmlDocument.Root);
            // A file whose root is not Options is ignored entirely.
            if (storage.Name != XMLRootNodeName)
            {
                return;
            }

            foreach (var element in storage.GetElements()) {
                XStorage option = (XStorage)element;
                // Element names match case-sensitively here. Elements with other names or without
                // attributes are skipped.
                if (option.HasAttributes == true && string.Compare(option.Name, OptionsService.XmlNodeName) == 0) {
                    string name = option.GetAttributeValue(OptionsService.XmlAttributeName, null);

                    // if name is empty ignore this entry, it is used to describe options structure
                    if (!string.IsNullOrEmpty(name)) {
                        // Entries are added, not assigned. Two entries whose names are equal, or
                        // differ only by case, make Hashtable.Add throw ArgumentException and
                        // leave the table partly filled.
                        table.Add(name, option.GetAttributeValue(OptionsService.XmlAttributeValue, null));
                    }
                }
            }
        }

        /// <summary>
        /// Saves the content of a option table to a defined filename.
        /// This method will sort the entries by name.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <param name="table">The option table.</param>
        private void SaveOptions(string fileName, ref Hashtable table)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }

            if (table == null)
            {
                return;
            }

            // When there is no file and nothing to write, no empty file is created. An existing
            // file is still rewritten when the table is empty, which clears it on disk.
            if (!File.Exists(fileName) && table.Count < 1)
            {
                return;
            }

            // create sorted string array with keys
            string[] names = new string[table.Count];
            int i = 0;
            foreach (DictionaryEntry item in table)
            {
                names[i] = item.Key.ToString();
                i++;
            }
            // Sorting the keys gives a stable file order between saves. Array.Sort on strings uses
            // the current culture's comparison.
            Array.Sort(names);

            // create xml document
            var xmlDocument = new XDocument();
            xmlDocument.Add(new XElement(XMLRootNodeName));
            XStorage storage = new XStorage(xmlDocument.Root);

            // save internally sorted options to disk
            for (int index = 0; index < names.Length; index++)
            {
                IXStorage option = storage.AddElement(OptionsService.XmlNodeName);
                if (option == null)
                {
                    continue;
                }

                string name = names[index];
                object value = table[name];

                option.SetAttributeValue(OptionsService.XmlAttributeName, name);
                option.SetAttributeValue(OptionsService.XmlAttributeValue, value == null ? null : value.ToString());
            }

            // The target folder may not exist yet, for example on the first save into a new
            // workspace.
            var directoryName = Path.GetDirectoryName(fileName);
            if (!string.IsNullOrEmpty(directoryName) && !Directory.Exists(directoryName)) {
                Directory.CreateDirectory(directoryName);
            }
            // The whole file is replaced from memory. Entries written to it by others since the
            // last Load are lost.
            xmlDocument.Save(fileName);
        }
        #endregion // (Un-)loading XML files
        #endregion // iOptions
    }
}
