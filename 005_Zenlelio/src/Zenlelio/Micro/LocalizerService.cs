/*
 * Resolves localized strings by key from XML string files, one set per culture, and falls back
 * from a specific culture through its parents to an English set. Initialize scans a resource
 * directory and registers one Strings.xml per culture subfolder; the Add methods queue more files
 * or resource URIs on the same per-culture entries. Files are only queued at registration and are
 * parsed on the first lookup or dump for that culture. Every public member except Initialize and
 * IsInitialized needs Initialize to have run first; GetString instead returns the default value
 * before then. A second class lets callers track open documents, delegating to a registered
 * service when one exists and otherwise using its own list.
 */
using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Xml;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Windows;
using System.Windows.Resources;
using System.Windows.Controls;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Document;
using System.Windows.Data;
using System.ComponentModel;

namespace Zenlelio.Micro
{
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    public sealed class LocalizerService : ILocalizerService
    {
        /// <summary>
        /// File name looked for inside the resource directory's "en" folder and inside each culture
        /// subfolder.
        /// </summary>
        private const string ResourceFileName = "Strings.xml";
        /// <summary>
        /// Joins a StringSet key to an entry key, so "Menu" and "Open" become "Menu_Open".
        /// GetString rejects names without it, and WriteXml splits keys on its first occurrence.
        /// </summary>
        private const string GroupSeparatorChar = "_";

        private static ILog2 log;
        /// <summary>
        /// A neutral "en" culture, not CultureInfo.InvariantCulture. GetString checks for it during
        /// parent fallback, before the invariant entry that holds the en/Strings.xml strings.
        /// </summary>
        private static CultureInfo invariantCulture = new CultureInfo("en");

        private ReadOnlyCollection<CultureInfo> availableCultures;
        private string resourceDirectory;
        /// <summary>
        /// Maps CultureInfo to CultureEntry. It is created in Initialize and is null until then,
        /// which is why most members call EnsureInitializedComplete first.
        /// </summary>
        private Hashtable cultureEntries;

        private bool isInitialized;

        /// <summary>
        /// Creates the logger on first use, so nothing is set up when no warning or error is ever
        /// logged.
        /// </summary>
        private static ILog2 Log
        {
            get
            {
                if (log == null)
                {
                    log = Log4NetWrapper.GetLogger(typeof(Localizer));
                }

                return log;
            }
        }

        /// <summary>
        /// Registers an extra string file for a culture, creating the culture's entry if it is new.
        /// The file must exist now, but it is only parsed on the next lookup or dump for that
        /// culture.
        /// </summary>
        public void AddStringResourceFile(CultureInfo cultureInfo, string resourceFile)
        {
            // Runs before the argument checks, so calling this before Initialize throws
            // InvalidOperationException even when the arguments are invalid.
            EnsureInitializedComplete();

            if (cultureInfo == null)
            {
                throw new ArgumentNullException("cultureInfo");
            }

            if (resourceFile == null || String.IsNullOrEmpty(resourceFile))
            {
                throw new ArgumentNullException("resourceFile");
            }

            if (!File.Exists(resourceFile))
            {
                throw new FileNotFoundException("Cound not found resource file.", resourceFile);
            }

            CultureEntry cultureEntry;
            if (cultureEntries.ContainsKey(cultureInfo))
            {
                cultureEntry = (CultureEntry)cultureEntries[cultureInfo];
            }
            else
            {
                cultureEntry = new CultureEntry();
                cultureEntry.Culture = cultureInfo;
                cultureEntries.Add(cultureInfo, cultureEntry);
            }

            cultureEntry.AddStringFile(resourceFile);
        }

        /// <summary>
        /// Takes the file off the culture's pending list only. Strings already parsed from it stay
        /// in the entry's table, and an unknown culture or file is ignored without error.
        /// </summary>
        public void RemoveStringResourceFile(CultureInfo cultureInfo, string resourceFile)
        {
            EnsureInitializedComplete();

            if (cultureInfo == null)
            {
                throw new ArgumentNullException("culture");
            }

            if (resourceFile == null || String.IsNullOrEmpty(resourceFile))
            {
                throw new ArgumentNullException("resourceFile");
            }

            if (cultureEntries.ContainsKey(cultureInfo))
            {
                CultureEntry cultureEntry = (CultureEntry)cultureEntries[cultureInfo];
                cultureEntry.RemoveStringFile(resourceFile);
            }
        }

        /// <summary>
        /// Built on first read and cached, so cultures registered later do not appear in the
        /// returned list. The list starts with InvariantCulture, which holds the en folder strings,
        /// and then adds each other registered culture in Hashtable order, which is unspecified.
        /// </summary>
        public ReadOnlyCollection<CultureInfo> AvailableCultures
        {
            get
            {
                if (availableCultures == null)
                {
                    CultureInfo currentCulture = Localizer.CurrentUICulture;

                    List<CultureInfo> cultures = new List<CultureInfo>();
                    cultures.Add(CultureInfo.InvariantCulture);

                    var enumerator = cultureEntries.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        if (CultureInfo.InvariantCulture != enumerator.Key)
                        {
                            CultureInfo cultureInfo = enumerator.Key as CultureInfo;

                            cultures.Add(cultureInfo);

                            if (cultureInfo.Equals(currentCulture))
                            {
                                var view = CollectionViewSource.GetDefaultView(availableCultures);
                                if (view != null)
                                {
                                    view.MoveCurrentTo(cultureInfo);
                                }
                            }
                        }
                    }
                    // Adds a neutral "en" culture unless one named exactly "en" is already
                    // present. For example, keys {Invariant, de} give [Invariant, de, en], while a
                    // list that already holds "en" gains nothing.
                    bool hasEnUs = false;
                    foreach (CultureInfo cultureInfo in cultures)
                    {
                        if (cultureInfo.Name == "en")
                        {
                            hasEnUs = true;
                            break;
                        }
                    }
                    if (!hasEnUs)
                    {
                        cultures.Add(new CultureInfo("en"));
                    }
                    availableCultures = new ReadOnlyCollection<CultureInfo>(cultures);
                }

                return availableCultures;
            }
        }

        public bool IsInitialized
        {
            get { return isInitialized; }
        }

        /// <summary>
        /// Run once: the flag is set before any I/O, so a second call throws even if the first
        /// found no directory. A missing directory leaves an initialized service with no cultures,
        /// and GetString then returns the default value.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public void Initialize(string resourceDirectory)
        {
            if (isInitialized)
            {
                throw new InvalidOperationException("Localizer_AlreadyInitialized");
            }

            isInitialized = true;
            cultureEntries = new Hashtable();
            this.resourceDirectory = resourceDirectory;

            if (!Directory.Exists(this.resourceDirectory))
            {
                return;
            }

            // en/Strings.xml is stored under InvariantCulture rather than "en", so it is the final
            // fallback target. The loop below skips the "en" folder to avoid registering it twice.
            string fallbackPath = Path.Combine(this.resourceDirectory, "en", ResourceFileName);
            if (File.Exists(fallbackPath))
            {
                CultureEntry cultureEntry = new CultureEntry();
                cultureEntry.Culture = CultureInfo.InvariantCulture;
                cultureEntry.AddStringFile(fallbackPath);
                cultureEntries.Add(cultureEntry.Culture, cultureEntry);
            }

            // Scans only direct subfolders. Each folder name is treated as a culture name, for
            // example "de" or "fr-FR".
            string[] resourceDirectories = Directory.GetDirectories(this.resourceDirectory, "*", SearchOption.TopDirectoryOnly);
            if (resourceDirectories == null)
            {
                return;
            }

            foreach (string directory in resourceDirectories)
            {
                string path = Path.Combine(directory, ResourceFileName);
                if (File.Exists(path))
                {
                    string lastElement = Path.GetFileName(directory);

                    if (!String.IsNullOrEmpty(lastElement) && lastElement != "en")
                    {
                        CultureInfo cultureInfo = null;

                        // Folder names that are not valid cultures are logged as warnings and
                        // skipped, so an unrelated subfolder holding a Strings.xml does not stop
                        // initialization.
                        try
                        {
                            cultureInfo = CultureInfo.GetCultureInfo(lastElement);
                        }
                        catch (CultureNotFoundException ex)
                        {
                            Log.WarnFormat("Initialize(): {0}", ex.ToString()); // ignore not existent cultures
                        }

                        if (cultureInfo != null)
                        {
                            // Only queues the file. No XML is read until the first GetString or
                            // Dump for this culture.
                            CultureEntry cultureEntry = new CultureEntry();
                            cultureEntry.Culture = cultureInfo;
                            cultureEntry.AddStringFile(path);
                            cultureEntries.Add(cultureInfo, cultureEntry);
                        }
                    }
                }
            }
        }

        private void EnsureInitializedComplete()
        {
            if (!isInitialized)
            {
                throw new InvalidOperationException("Localizer_InitializationIncomplete");
            }
        }

        /// <summary>
        /// Looks up a key in the current UI culture, using the same fallback chain as the overload
        /// below.
        /// </summary>
        public string GetString([NotNull] string name, [CanBeNull] string defaultValue)
        {
            return GetString(name, Localizer.CurrentUICulture, defaultValue);
        }

        /// <summary>
        /// Returns the first hit while walking from the given culture to its parents. Before
        /// Initialize it returns defaultValue, or name when defaultValue is null. After Initialize
        /// a miss returns defaultValue, which may be null.
        /// </summary>
        public string GetString(string name, CultureInfo culture, string defaultValue)
        {
            if (!isInitialized)
            {
                return defaultValue != null ? defaultValue : name;
            }

            if (String.IsNullOrEmpty(name))
            {
                return defaultValue;
            }

            // Keys without an underscore are never looked up. Stored keys are written as
            // "StringSet_Entry", so such names return defaultValue at once.
            if (!name.Contains(LocalizerService.GroupSeparatorChar))
            {
                return defaultValue;
            }

            EnsureInitializedComplete();

            if (cultureEntries.Count < 1)
            {
                return defaultValue;
            }

            // A null culture means the current UI culture.
            if (culture == null)
            {
                culture = Localizer.CurrentUICulture;
            }

            {
                string str = StringFromCultureEntries(name, defaultValue, culture);
                if (str != null)
                {
                    return str;
                }
            }

            // Fallback example: for "de-AT" this looks up de-AT, then de, and then the parent is
            // invariant, so the "en" entry is tried and then the invariant entry. For "en-US", the
            // parent "en" matches invariantCulture, so the en entry and then the invariant entry
            // are tried before the loop ends.
            while (!culture.Equals(CultureInfo.InvariantCulture))
            {
                culture = culture.Parent;
                if (culture.Equals(CultureInfo.InvariantCulture) || culture.Equals(invariantCulture))
                {
                    {
                        string str = StringFromCultureEntries(name, defaultValue, invariantCulture);
                        if (str != null)
                        {
                            return str;
                        }
                    }
                    // After the "en" lookup fails, moving to InvariantCulture lets the block below
                    // search the en-folder strings. The loop then exits because the culture now
                    // equals InvariantCulture.
                    culture = CultureInfo.InvariantCulture;
                }

                {
                    string str = StringFromCultureEntries(name, defaultValue, culture);
                    if (str != null)
                    {
                        return str;
                    }
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// Builds the key from the group and the name, for example "Menu" and "Open" give
        /// "Menu_Open". It always resolves in the current UI culture.
        /// </summary>
        public string GetGroupedString([NotNull] string group, [NotNull] string name, [CanBeNull] string defaultValue)
        {
            string entryName = group + LocalizerService.GroupSeparatorChar + name;
            return GetString(entryName, Localizer.CurrentUICulture, defaultValue);
        }

        /// <summary>
        /// Returns null when the culture has no entry or the entry lacks the key, which tells
        /// GetString to continue its fallback. The defaultValue parameter is not used here.
        /// </summary>
        private string StringFromCultureEntries(string name, string defaultValue, CultureInfo cultureInfo)
        {
            CultureEntry cultureEntry = (CultureEntry)cultureEntries[cultureInfo];
            if (cultureEntry == null)
            {
                return null;
            }

            return cultureEntry.GetString(name);
        }

        /// <summary>
        /// Queues an application resource URI for a culture, creating the entry if needed. The
        /// resource is opened only when the entry is next parsed, and a URI that resolves to no
        /// stream is skipped at that point.
        /// </summary>
        public void AddStringResource(CultureInfo culture, Uri uri)
        {
            EnsureInitializedComplete();

            if (culture == null)
            {
                throw new ArgumentNullException("culture");
            }

            if (uri == null)
            {
                throw new ArgumentNullException("uri");
            }

            CultureEntry cultureEntry;

            if (cultureEntries.ContainsKey(culture))
            {
                cultureEntry = (CultureEntry)cultureEntries[culture];
            }
            else
            {
                cultureEntry = new CultureEntry();
                cultureEntry.Culture = culture;

                cultureEntries.Add(cultureEntry.Culture, cultureEntry);
            }

            cultureEntry.AddStringResource(uri);
        }

        /// <summary>
        /// Writes every grouped string of one culture to an XML file in UTF-8, overwriting the
        /// path. A culture with no entry writes nothing and creates no file. Pending files are
        /// parsed first, so the dump includes them.
        /// </summary>
        public void Dump(string path, CultureInfo culture)
        {
            CultureEntry cultureEntry = (CultureEntry)cultureEntries[culture];
            if (cultureEntry != null)
            {
                using (StreamWriter streamWriter = new StreamWriter(path, false, System.Text.Encoding.UTF8))
                {
                    XmlWriterSettings settings = new XmlWriterSettings();
                    settings.Indent = true;
                    settings.Encoding = System.Text.Encoding.UTF8;
                    settings.NewLineOnAttributes = false;
                    settings.NewLineChars = "\n";
                    settings.OmitXmlDeclaration = false;

                    XmlWriter writer = XmlWriter.Create(streamWriter, settings);

                    cultureEntry.WriteXml(writer);
                    writer.Flush();
                }
            }
        }

        /// <summary>
        /// Holds the parsed strings of one culture plus a queue of files and URIs not yet read.
        /// Lookups and dumps drain the queue before they read the table.
        /// </summary>
        private sealed class CultureEntry
        {
            /// <summary>
            /// Keys compare ordinal and case-insensitive, so "Menu_Open" and "menu_open" are the
            /// same entry.
            /// </summary>
            private Hashtable table = new Hashtable(StringComparer.OrdinalIgnoreCase);
            /// <summary>
            /// Mixed queue: string items are file paths and Uri items are application resources.
            /// ParseNewStringSets tells them apart by type.
            /// </summary>
            private List<object> newStringSets = new List<object>();
            /// <summary>
            /// Set while parsing, so a nested call on the same entry returns at once and reads the
            /// table as it stands.
            /// </summary>
            private bool lockReentrance;

            /// <summary>
            /// Reads every queued source into the table and then clears the queue, including
            /// sources whose resource stream was missing, so nothing is retried. The SyncRoot lock
            /// serializes parsing across threads for this entry.
            /// </summary>
            private void ParseNewStringSets()
            {
                if (lockReentrance)
                {
                    return;
                }

                lockReentrance = true;

                lock (((ICollection)newStringSets).SyncRoot)
                {
                    if (newStringSets.Count > 0)
                    {
                        // A timing section is created only when localization tracing is on. It is
                        // stopped after all queued sources have been read.
                        var section = TraceSettings.Localization ? new TimingSection(this, Culture.LCID, null, "Application") : null;

                        Uri uri = null;
                        string path = null;
                        string key = null;

                        foreach (object file in newStringSets)
                        {
                            StreamReader reader = null;
                            uri = file as Uri;
                            if (uri != null)
                            {
                                key = uri.ToString();
                                StreamResourceInfo streamResourceInfo = System.Windows.Application.GetResourceStream(uri);
                                if (streamResourceInfo == null)
                                {
                                    // A URI with no resource stream is skipped.
                                    continue;
                                }
                                reader = new StreamReader(streamResourceInfo.Stream);
                            }
                            else
                            {
                                path = file as string;
                                if (!String.IsNullOrEmpty(path))
                                {
                                    key = path;
                                    reader = new StreamReader(path);
                                }
                            }

                            if (reader != null)
                            {
                                using (reader)
                                {
                                    ReadFromStream(reader, key);
                                }
                            }
                        }

                        // Clearing after the loop means each source is read once. Later lookups
                        // use only the table unless new sources are queued.
                        newStringSets.Clear();

                        if (section != null)
                        {
                            section.Stop(String.Format("Parse ({0})", Culture));
                        }
                    }
                }

                lockReentrance = false;
            }

            /// <summary>
            /// Reads one XML source into the table. The root must be StringSetCollection, and any
            /// other root is ignored. Each StringSet sets a prefix that applies to the
            /// StringSetEntry elements after it, so Key="Menu" followed by Key="Open" stores
            /// "Menu_Open".
            /// </summary>
            private void ReadFromStream(StreamReader streamReader, string path)
            {
                using (XmlReader xmlReader = XmlReader.Create(streamReader))
                {
                    xmlReader.MoveToContent();
                    if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "StringSetCollection")
                    {
                        try
                        {
                            string prefix = null;
                            while (xmlReader.Read())
                            {
                                // Elements without attributes are skipped, so an attribute-less
                                // StringSet leaves the previous prefix in effect.
                                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.HasAttributes)
                                {
                                    if (String.Equals(xmlReader.Name, "StringSetEntry", StringComparison.Ordinal))
                                    {
                                        // Hashtable.Add throws on a key that already exists in the
                                        // table. This includes a key from an earlier file, and
                                        // comparison ignores case. The catch below then stops
                                        // reading the rest of this source and keeps the entries
                                        // added before it.
                                        table.Add(prefix + xmlReader.GetAttribute("Key"), xmlReader.GetAttribute("Text"));
                                    }
                                    else if (String.Equals(xmlReader.Name, "StringSet", StringComparison.Ordinal))
                                    {
                                        prefix = xmlReader.GetAttribute("Key") + LocalizerService.GroupSeparatorChar;
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // A parse failure is reported to the user event log and the error log
                            // with the source path. The other queued sources are still read.
                            LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Error, "Invalid XML File", String.Format("{0}\nFile path: {1}", e.Message, path)));
                            LocalizerService.Log.ErrorFormat("ReadFromStream(): Invalid XML file '{0}' Exception: {1}", path, e.ToString());
                        }
                    }
                }
            }

            public CultureInfo Culture { get; set; }

            public void AddStringFile(string fileName)
            {
                newStringSets.Add(fileName);
            }

            public void RemoveStringFile(string fileName)
            {
                newStringSets.Remove(fileName);
            }

            public void AddStringResource(Uri uri)
            {
                newStringSets.Add(uri);
            }

            /// <summary>
            /// Parses any pending sources and returns the text, or null when the key is missing or
            /// the entry had no Text attribute. Null lets the service continue its culture
            /// fallback.
            /// </summary>
            public string GetString(string name)
            {
                ParseNewStringSets();

                try
                {
                    return (string)table[name];
                }
                catch (InvalidCastException)
                {
                    throw new InvalidOperationException("InvalidOperation_ResourceNotString_Name");
                }
            }

            /// <summary>
            /// Writes the table as StringSetCollection with one StringSet per key prefix, sorted by
            /// key. Sorting keeps keys that share a prefix together, because they all start with
            /// the same "prefix_" characters.
            /// </summary>
            public void WriteXml(XmlWriter writer)
            {
                ParseNewStringSets();

                // Only keys that contain an underscore are returned, so IndexOf below never gives
                // -1.
                KeyValuePair<string, string>[] entries = GetAllEntries();
                Array.Sort(entries, CompareEntries);

                writer.WriteProcessingInstruction("xml-stylesheet", "type=\"text/xsl\" href=\"../en/Sort.xslt\"");
                writer.WriteProcessingInstruction("xml-stylesheet", "type=\"text/xsl\" href=\"Strings.xslt\"");

                writer.WriteStartElement("StringSetCollection");
                writer.WriteAttributeString("CultureInfo", Culture.TwoLetterISOLanguageName);

                string currentPrefix = null;
                foreach (KeyValuePair<string, string> entry in entries)
                {
                    string key = entry.Key;

                    // Splits at the first underscore only: "A_B_C" becomes prefix "A" and entry
                    // key "B_C".
                    int position = key.IndexOf(LocalizerService.GroupSeparatorChar);
                    string keyPrefix = key.Substring(0, position);
                    string keySuffix = key.Substring(position + 1);

                    // A new prefix closes the open StringSet. For example, sorted keys Menu_Open,
                    // Menu_Save, Tool_Cut produce a Menu set with Open and Save, and then a Tool
                    // set with Cut.
                    if (currentPrefix != null && currentPrefix != keyPrefix)
                    {
                        writer.WriteEndElement();
                        currentPrefix = null;
                    }

                    if (currentPrefix == null)
                    {
                        currentPrefix = keyPrefix;
                        writer.WriteStartElement("StringSet");
                        writer.WriteAttributeString("Key", currentPrefix);
                    }

                    writer.WriteStartElement("StringSetEntry");
                    writer.WriteAttributeString("Key", keySuffix);
                    string text = entry.Value;
                    writer.WriteAttributeString("Text", text);
                    writer.WriteEndElement();
                }

                // Closes the last open StringSet. It stays null when there were no entries, so
                // only the empty root is written.
                if (currentPrefix != null)
                {
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }

            /// <summary>
            /// Uses the same case-insensitive ordinal rule as the table's keys.
            /// </summary>
            private static int CompareEntries(KeyValuePair<string, string> entry1, KeyValuePair<string, string> entry2)
            {
                return StringComparer.OrdinalIgnoreCase.Compare(entry1.Key, entry2.Key);
            }

            /// <summary>
            /// Copies the table into an array for sorting and skips keys without an underscore, so
            /// those never appear in a dump.
            /// </summary>
            private KeyValuePair<string, string>[] GetAllEntries()
            {
                List<KeyValuePair<string, string>> entries = new List<KeyValuePair<string, string>>();
                foreach (DictionaryEntry tableEntry in table)
                {
                    string key = (string)tableEntry.Key;
                    string value = (string)tableEntry.Value;

                    if (key != null && key.Contains(LocalizerService.GroupSeparatorChar))
                    {
                        entries.Add(new KeyValuePair<string, string>(key, value));
                    }
                }

                return entries.ToArray();
            }
        }
    }

    /// <summary>
    /// This service get all open documents from DocumentManager and let the code to be isolated
    /// from projects that use this features.
    /// </summary>
    public sealed class OpenDocumentsManager
    {
        /// <summary>
        /// Backing list used only when no IOpenDocumentsService is registered. The field below is a
        /// read-only wrapper over it, so callers see later additions.
        /// </summary>
        private Collection<DocumentBase> _openDocuments;
        private ReadOnlyCollection<DocumentBase> openDocuments;
        private DocumentBase currentDocument;

        /// <summary>
        /// Private constructor reached only through the Lazy singleton. It subscribes to the
        /// service's events right away when one is already registered.
        /// </summary>
        private OpenDocumentsManager()
        {
            _openDocuments = new Collection<DocumentBase>();
            openDocuments = new ReadOnlyCollection<DocumentBase>(_openDocuments);
            TryGetService();
        }

        /// <summary>
        /// Lazy&lt;T&gt; creates a single instance on first access and, by default, is thread-safe.
        /// </summary>
        private static readonly Lazy<OpenDocumentsManager> lazy = new Lazy<OpenDocumentsManager>(() => { return new OpenDocumentsManager(); });

        public static OpenDocumentsManager Instance
        {
            get { return lazy.Value; }
        }

        /// <summary>
        /// Each read asks the service provider again. While a service is registered its list is
        /// used; otherwise the local list is returned.
        /// </summary>
        public ReadOnlyCollection<DocumentBase> OpenDocuments
        {
            get
            {
                IOpenDocumentsService openDocumentsService = TryGetService();
                if (openDocumentsService == null)
                {
                    return openDocuments;
                }

                return openDocumentsService.OpenDocuments;
            }
        }

        public DocumentBase CurrentDocument
        {
            get
            {
                IOpenDocumentsService openDocumentsService = TryGetService();
                if (openDocumentsService == null)
                {
                    return currentDocument;
                }

                return openDocumentsService.CurrentDocument;
            }

            // Without a service, a document not in the open list is ignored.
            // CurrentDocumentChanged is raised in both modes even when nothing changed, and a
            // registered service may raise it again through the forwarded handler.
            set
            {
                IOpenDocumentsService openDocumentsService = TryGetService();
                if (openDocumentsService == null)
                {
                    if (OpenDocuments.Contains(value))
                    {
                        currentDocument = value;
                    }
                }
                else
                {
                    openDocumentsService.CurrentDocument = value;
                }
                OnCurrentDocumentChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// In local mode the document is added to the private list and CollectionChanged is not
        /// raised. That event comes only from a registered service.
        /// </summary>
        public void AddDocument(DocumentBase documentBase)
        {
            IOpenDocumentsService openDocumentsService = TryGetService();
            if (openDocumentsService == null)
            {
                _openDocuments.Add(documentBase);
                return;
            }

            openDocumentsService.AddDocument(documentBase);
        }

        public void RemoveDocument(DocumentBase documentBase)
        {
            IOpenDocumentsService openDocumentsService = TryGetService();
            if (openDocumentsService == null)
            {
                _openDocuments.Remove(documentBase);
                return;
            }

            openDocumentsService.RemoveDocument(documentBase);
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event EventHandler CurrentDocumentChanged;

        private void OnCurrentDocumentChanged(object sender, EventArgs e)
        {
            if (CurrentDocumentChanged != null)
            {
                CurrentDocumentChanged(sender, e);
            }
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (CollectionChanged != null)
            {
                CollectionChanged(sender, e);
            }
        }

        /// <summary>
        /// In local mode this compares each document's ToString() result with the key using
        /// current-culture rules and ignoring case, and returns the first match or null.
        /// </summary>
        public DocumentBase TryFindItemByDocumentToStringKey(string documentKey)
        {
            IOpenDocumentsService openDocumentsService = TryGetService();
            if (openDocumentsService == null)
            {
                foreach (DocumentBase documentBase in OpenDocuments)
                {
                    if (documentBase.ToString().Equals(documentKey, StringComparison.CurrentCultureIgnoreCase))
                    {
                        return documentBase;
                    }
                }

                return null;
            }
            return openDocumentsService.TryFindItemByDocumentToStringKey(documentKey);
        }

        /// <summary>
        /// In local mode, among documents whose DocumentType equals documentType exactly, this
        /// returns the first one whose Name or file name matches, ignoring case.
        /// </summary>
        public DocumentBase TryFindItemByName(string documentType, string name)
        {
            IOpenDocumentsService openDocumentsService = TryGetService();
            DocumentBase document;

            if (openDocumentsService == null)
            {
                foreach (DocumentBase documentBase in OpenDocuments)
                {
                    if (documentBase.DocumentType == documentType)
                    {
                        if (documentBase.Name.Equals(name, StringComparison.CurrentCultureIgnoreCase))
                        {
                            return documentBase;
                        }

                        FileInfo fileInfo = documentBase.FileInfo;
                        if (fileInfo != null && fileInfo.Name.Equals(name, StringComparison.CurrentCultureIgnoreCase))
                        {
                            return documentBase;
                        }
                    }
                }

                return null;
            }

            document = openDocumentsService.TryFindItemByName(documentType, name);
            return document;
        }

        /// <summary>
        /// In local mode a null or blank file name returns null without searching. The blank check
        /// is not applied before delegating to the service.
        /// </summary>
        public DocumentBase TryFindItemByFileName(string filename)
        {
            IOpenDocumentsService openDocumentsService = TryGetService();
            if (openDocumentsService == null)
            {
                if (string.IsNullOrWhiteSpace(filename))
                {
                    return null;
                }


                foreach (DocumentBase documentBase in OpenDocuments)
                {
                    if (documentBase != null && string.Equals(documentBase.FileName, filename, StringComparison.CurrentCultureIgnoreCase))
                    {
                        return documentBase;
                    }
                }

                return null;
            }
            return openDocumentsService.TryFindItemByFileName(filename);
        }



        /// <summary>
        /// Every public member calls this, so a service registered after the singleton was created
        /// is picked up and subscribed on the next call. Removing each handler before adding it
        /// keeps repeated calls to one subscription each.
        /// </summary>
        private IOpenDocumentsService TryGetService()
        {
            IOpenDocumentsService openDocumentsService = ApplicationServiceProvider.Instance.TryGetService<IOpenDocumentsService>();
            if (openDocumentsService != null)
            {
                // make sure not to wire up multiple times
                openDocumentsService.CollectionChanged -= OnCollectionChanged;
                openDocumentsService.CollectionChanged += OnCollectionChanged;

                // make sure not to wire up multiple times
                openDocumentsService.CurrentDocumentChanged -= OnCurrentDocumentChanged;
                openDocumentsService.CurrentDocumentChanged += OnCurrentDocumentChanged;
            }

            return openDocumentsService;
        }
    }
}
