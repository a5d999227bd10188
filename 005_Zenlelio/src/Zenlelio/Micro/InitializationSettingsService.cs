namespace Zenlelio.Micro {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;
    using System.Xml.Linq;
    using Zenlelio.Micro.Diagnostics;
    using Zenlelio.Micro.Interfaces;

    /// <summary>
    /// InitializationSettingsService contains a collection of string - value pairs
    /// that are indexed by a section name.
    /// 
    /// No destinction between user and application scope is made, as any access to 
    /// Initialization Settings is just a try to fast reload data of last application
    /// run.
    /// 
    /// Do not use this class to access application, workgroup or user 
    /// options. Use <see cref="Options"/> for that.
    /// </summary>
    public sealed class InitializationSettingsService : IInitializationSettingsService {
        #region Private class members
        /// <summary>
        /// Occurs when the initialization settings are loaded.
        /// </summary>
        public event EventHandler InitializationSettingsChanged;

        /// <summary>
        /// XmlDocument of Initialization.xml
        /// </summary>
        private XDocument xmlDocument;

        /// <summary>
        /// Root element of the XmlDocument
        /// </summary>
        private IXStorage rootElement;

        /// <summary>
        /// File name of auto saved filename
        /// </summary>
        private string fileName;
        #endregion // Private class members

        #region Constant definitions
        /// <summary>
        /// Xml Root Element Name
        /// </summary>
        private const string RootElementName = "InitializationSettings";

        /// <summary>
        /// The Setting Node Name describing a section.
        /// </summary>
        private const string XmlNodeSection = "SettingSection";

        /// <summary>
        /// The Setting Node Name describing an entry.
        /// </summary>
        private const string XmlNodeName = "SettingEntry";

        /// <summary>
        /// Xml Name Attribute in setting entry
        /// </summary>
        private const string XmlAttributeName = "Name";

        /// <summary>
        /// Xml Value Attribute in setting entry
        /// </summary>
        private const string XmlAttributeValue = "Value";
        #endregion // Constant definitions

        #region Indexer
        /// <summary>
        /// Gets or sets the string with the specified index.
        /// </summary>
        /// <param name="section">section in which the value needs to store</param>
        /// <param name="name">name value</param>
        /// <returns>value of setting</returns>
        public string this[string section, string name] {
            get {
                // A missing entry reads as an empty string here, unlike the Options indexer, which
                // yields null.
                return this.GetValue(section, name, String.Empty);
            }
            set {
                this.SetValue(section, name, value);
            }
        }
        #endregion // Indexer

        /// <summary>
        /// Load application and workgroup options
        /// </summary>
        /// <param name="fileName">The file name.</param>        
        /// <param name="fireChanged">if set to <c>true</c> [fire changed].</param>
        public void Load(string fileName, bool fireChanged) {
            // Resetting first means a failed load never leaves the previous file's content behind.
            this.xmlDocument = null;
            this.rootElement = null;
            // The name is kept even when the file does not exist, so Save() later creates the file
            // there.
            this.fileName = fileName;

            if (File.Exists(fileName)) {
                try {
                    this.xmlDocument = XDocument.Load(fileName);

                    this.rootElement = new XStorage(this.xmlDocument.Root);
                    // A file with another root is treated as empty. RemoveNodes drops its content
                    // and a fresh root is added below, so the next save overwrites it.
                    if (this.rootElement.Name != InitializationSettingsService.RootElementName) {
                        this.xmlDocument.RemoveNodes();
                        this.rootElement = null;
                    }
                }
                catch (Exception exp) {
                    // Any failure, such as malformed XML or an access error, is logged as a
                    // warning. The service then continues with an empty document.
                    LocalEventLog.Instance.Add(LocalEventType.Warning, exp);
                    // ignore unloadable file
                }
            }

            if (this.xmlDocument == null) {
                this.xmlDocument = new XDocument();
            }

            // inital run after installation
            if (this.rootElement == null) {
                // After this point rootElement is never null, which SetValue and the other
                // accessors rely on.
                this.xmlDocument.Add(new XElement(InitializationSettingsService.RootElementName));
                this.rootElement = new XStorage(this.xmlDocument.Root);
            }

            // fire changed event
            if (fireChanged && this.InitializationSettingsChanged != null) {
                // The event is raised after the document is usable, so handlers can read values at
                // once.
                this.InitializationSettingsChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Saves the initialization setting entries to the xml file.
        /// </summary>
        /// <param name="saveFileName">the name of file to save setting options.</param>
        public void Save(string saveFileName) {
            // Before the first Load there is nothing to write, and the call does nothing.
            if (this.xmlDocument != null) {
                this.xmlDocument.Save(saveFileName);
            }
        }

        /// <summary>
        /// Saves the initialization setting entries to the xml file that was loaded.
        /// </summary>
        public void Save() {
            // This writes back to the file name passed to the last Load.
            this.Save(this.fileName);
        }

        /// <summary>
        /// SetValue is similar to SetUserValue, but contains a parameter for the type.
        /// The value adds or replaces given setting with in the currently active files.
        /// </summary>
        /// <param name="section">The section.</param>
        /// <param name="name">name of item</param>
        /// <param name="value">value of item</param>
        /// <exception cref="ArgumentNullException">
        /// Will be thrown if section is NULL or empty
        /// Will be thrown if name is NULL or empty        
        /// </exception>
        public void SetValue(string section, string name, string value) {
            // Unlike GetValue, this method does not check the document itself. It relies on Load
            // having set rootElement.
            if (string.IsNullOrEmpty(section)) {
                throw new ArgumentNullException("section");
            }

            if (string.IsNullOrEmpty(name)) {
                throw new ArgumentNullException("name");
            }

            // get or create section node
            IXStorage sectionNode = InitializationSettingsService.GetElement(this.rootElement, XmlNodeSection, section);
            if (sectionNode == null) {
                // New sections and entries are appended, so document order follows creation order.
                // Removing by index depends on that order.
                sectionNode = this.rootElement.AddElement(XmlNodeSection);
                sectionNode.SetAttributeValue(XmlAttributeName, section);
            }

            // get or create setting node
            IXStorage settingNode = InitializationSettingsService.GetElement(sectionNode, XmlNodeName, name);
            if (settingNode == null) {
                settingNode = sectionNode.AddElement(XmlNodeName);
                settingNode.SetAttributeValue(XmlAttributeName, name);
            }

            // set value
            settingNode.SetAttributeValue(XmlAttributeValue, value);
        }

        /// <summary>
        /// ClearValue of a certain initialization setting in all storages
        /// </summary>
        /// <param name="section">section name</param>
        /// <param name="name">name of setting</param>
        /// <exception cref="ArgumentNullException">
        /// Will be raised if either section or name is NULL
        /// </exception>
        public void ClearValue(string section, string name) {
            if (string.IsNullOrEmpty(section)) {
                throw new ArgumentNullException("section");
            }

            if (string.IsNullOrEmpty(name)) {
                throw new ArgumentNullException("name");
            }

            // Clearing an absent entry or section does nothing. A section emptied this way keeps
            // its element in the document.
            IXStorage sectionNode = InitializationSettingsService.GetElement(this.rootElement, XmlNodeSection, section);
            if (sectionNode == null) {
                return;
            }

            IXStorage node = InitializationSettingsService.GetElement(sectionNode, XmlNodeName, name);
            if (node != null) {
                XNode targetNode = node.StorageElement as XNode;
                if (targetNode != null) {
                    targetNode.Remove();
                }
            }
        }

        /// <summary>
        /// ClearValue of a certain initialization setting in all storages
        /// </summary>
        /// <param name="section">section name</param>
        /// <param name="index">array index number.</param>
        /// <exception cref="ArgumentException">
        /// Will be raised if section is NULL or empty
        /// </exception>
        /// <exception cref="IndexOutOfRangeException">
        /// Will be raised if index is negative
        /// </exception>
        public void ClearValue(string section, int index) {
            if (string.IsNullOrEmpty(section)) {
                throw new ArgumentException("section is null or empty");
            }

            // A negative index throws, while an index past the end is ignored.
            if (index < 0) {
                throw new IndexOutOfRangeException("Invalid index " + index.ToString());
            }

            IXStorage sectionNode = InitializationSettingsService.GetElement(this.rootElement, XmlNodeSection, section);
            if (sectionNode == null) {
                return;
            }

            // The index counts every child element of the section in document order, whatever its
            // name. Example: with children A, B and C, index 1 removes B, and C moves to index 1.
            IXStorage[] nodes = sectionNode.GetElements();
            if (nodes == null || nodes.Length <= index) {
                return;
            }

            IXStorage node = nodes[index];
            XNode targetNode = node.StorageElement as XNode;
            if (targetNode != null) {
                targetNode.Remove();
            }
        }

        /// <summary>
        /// Clears all values in s initialization setting after an array index 
        /// </summary>
        /// <param name="section">section name</param>
        /// <param name="index">array index number.</param>
        /// <exception cref="NullReferenceException">
        /// Will be raised if section is NULL or empty
        /// </exception>
        public void ClearAllValuesStartingFromIndex(string section, int index) {
            if (string.IsNullOrEmpty(section)) {
                throw new NullReferenceException("section");
            }

            IXStorage sectionNode = InitializationSettingsService.GetElement(this.rootElement, XmlNodeSection, section);
            if (sectionNode == null) {
                return;
            }

            IXStorage[] nodes = sectionNode.GetElements();
            if (nodes == null) {
                return;
            }

            // This removes from the last child down to index. With five children and index 2,
            // children 4, 3 and 2 go, and 0 and 1 stay. Index 0 empties the section but keeps its
            // element. An index past the end removes nothing.
            for (int i = nodes.Length - 1; i >= index; i--) {
                IXStorage node = nodes[i];
                if (node != null) {
                    XNode targetNode = node.StorageElement as XNode;
                    if (targetNode != null) {
                        targetNode.Remove();
                    }
                }
            }
        }

        /// <summary>
        /// Verfies whether a certain setting can be found in the initialization setting storage
        /// </summary>
        /// <param name="section">section name</param>
        /// <param name="name">name of setting</param>
        /// <returns>true if a setting with that name can be found, false otherwise.</returns>
        /// <exception cref="NullReferenceException">
        /// Will be raised if either section or name is NULL
        /// </exception>
        public bool HasValue(string section, string name) {
            if (string.IsNullOrEmpty(section)) {
                throw new NullReferenceException("section");
            }

            if (string.IsNullOrEmpty(name)) {
                throw new NullReferenceException("name");
            }

            IXStorage sectionNode = InitializationSettingsService.GetElement(this.rootElement, XmlNodeSection, section);
            if (sectionNode == null) {
                return false;
            }

            IXStorage entryNode = InitializationSettingsService.GetElement(sectionNode, XmlNodeName, name);
            if (entryNode == null) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// returns all names of entries stored within the given section.
        /// </summary>
        /// <param name="section">section name.</param>
        /// <returns>the list</returns>
        public List<string> GetEntryNames(string section) {
            List<string> result = new List<string>();

            IXStorage sectionNode = InitializationSettingsService.GetElement(this.rootElement, XmlNodeSection, section);
            if (sectionNode == null) {
                return result;
            }

            // Only SettingEntry children with a non-blank Name are listed. Duplicate names appear
            // as often as they occur.
            foreach (var entry in sectionNode.GetElements(XmlNodeName)) {
                if (entry.HasAttributes) {
                    string localName = entry.GetAttributeValue(XmlAttributeName, null);
                    if (!string.IsNullOrWhiteSpace(localName)) {
                        result.Add(localName);
                    }
                }
            }
            
            return result;
        }

        /// <summary>
        /// returns all names of sections stored within the given service. many names can appear twice
        /// potentially.
        /// </summary>
        /// <returns>the list</returns>
        public List<string> GetSectionNames() {
            List<string> result = new List<string>();

            // Duplicate section elements are all listed, even though lookups use only the first.
            foreach (var entry in this.rootElement.GetElements(XmlNodeSection)) {
                if (entry.HasAttributes) {
                    string localName = entry.GetAttributeValue(XmlAttributeName, null);
                    if (!string.IsNullOrWhiteSpace(localName)) {
                        result.Add(localName);
                    }
                }
            }
            
            return result;
        }

        #region Get Setting Item
        /// <summary>
        /// GetValue will search for the given setting entry within the given section.
        /// </summary>
        /// <param name="section">section name</param>
        /// <param name="name">name of setting</param>
        /// <param name="defaultValue">returns the default value</param>
        /// <returns>
        /// returns the value of a certain setting entry or the default value
        /// if the value is not found in the available storages.
        /// </returns>        
        /// <exception cref="ArgumentNullException">
        /// Will be raised if either section or name is NULL
        /// Will be raised if either section or name is empty
        /// </exception>
        /// <exception cref="MethodAccessException">
        /// Will be raised if InitializationSettings is not initialized
        /// </exception>
        public string GetValue(string section, string name, string defaultValue) {
            // The document check comes first, so before Load this throws MethodAccessException
            // even for an empty section or name.
            if (this.xmlDocument == null) {
                throw new MethodAccessException("InitializationSettings is not initialized!");
            }

            if (string.IsNullOrEmpty(section)) {
                throw new ArgumentNullException("section");
            }

            if (string.IsNullOrEmpty(name)) {
                throw new ArgumentNullException("name");
            }

            IXStorage sectionNode = InitializationSettingsService.GetElement(this.rootElement, XmlNodeSection, section);
            if (sectionNode == null) {
                return defaultValue;
            }

            IXStorage entryNode = InitializationSettingsService.GetElement(sectionNode, XmlNodeName, name);
            if (entryNode == null) {
                return defaultValue;
            }

            return entryNode.GetAttributeValue(XmlAttributeValue, defaultValue);
        }
        #endregion // Get Setting Item

        /// <summary>
        /// GetElement, find for given element within XStorage root
        /// </summary>
        /// <param name="root">The root storage.</param>
        /// <param name="elmentName">The element name.</param>
        /// <param name="name">The target name.</param>
        /// <returns>found element or Null</returns>
        private static IXStorage GetElement(IXStorage root, string elmentName, string name) {
            // Only direct children are searched, and elements without attributes never match.
            foreach (var element in root.GetElements()) {
                if (element.HasAttributes &&
                    string.Compare(element.Name, elmentName) == 0 &&
                    string.Compare(element.GetAttributeValue(InitializationSettingsService.XmlAttributeName, null), name) == 0) {
                    return element;
                }
            }

            return null;
        }
    }
}
