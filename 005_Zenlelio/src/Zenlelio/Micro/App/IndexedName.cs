using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using Zenlelio.Micro.Core;

namespace Zenlelio.Micro.App
{
    /// <summary>
    /// Produces sequential names from a format string and can persist its settings and counter
    /// under Key in the profile folder.
    /// </summary>
    public partial class IndexedName
    {
        private int numberOfDigits;
        private int currentIndex;
        private string description;
        private string format;
        private string prefix;
        private string lastName;
        private string key;
        private bool isIndexPersisted = true;

        /// <summary>
        /// Initializes a new instance of the IndexedName class.
        /// </summary>
        public IndexedName()
        {
            Reset();
        }


        /// <summary>
        /// Initializes a new instance of the IndexedName class.
        /// </summary>
        /// <param name="key">Storage key.</param>
        public IndexedName(string key)
        {
            this.key = key;
            Reset();
        }

        #region Properties

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Key
        {
            get { return key; }
            set { key = value; }
        }


        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name
        {
            get { return Key; }
        }


        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        public string Description
        {
            get { return description; }
            set { description = value; }
        }


        /// <summary>
        /// Gets or sets the format.
        /// Supported formatting tokens:
        ///   %P     Prefix
        ///   %S     Suffix
        ///   %I     Index
        ///   %Y     yyyy (year 4 digits)
        ///   %M     MM (month 2 digits)
        ///   %D     DD (day 2 digits)
        ///   %h     HH (hour 2 digits)
        ///   %m     mm (minute 2 digits)
        ///   %s     ss (second 2 digits)
        ///   %X     Short date
        ///   %T     hh-mm-ss
        ///   %U     The name of the user
        ///   %G     A unique number based on a GUID
        ///   %A     Additional token provided by the caller
        ///   %N     Original name provided by the caller
        /// </summary>
        public string Format
        {
            get { return format; }
            set { format = value; }
        }


        /// <summary>
        /// Gets or sets the prefix.
        /// </summary>
        public string Prefix
        {
            get { return prefix; }
            set { prefix = value; }
        }


        /// <summary>
        /// Gets or sets the number of digits used for the index.
        /// </summary>
        public int NumberOfDigits
        {
            get { return numberOfDigits; }
            set { numberOfDigits = value; }
        }


        /// <summary>
        /// Gets or sets the current index.
        /// </summary>
        public int CurrentIndex
        {
            get { return currentIndex; }
            set { currentIndex = value; }
        }


        /// <summary>
        /// Gets or sets the IsIndexPersisted flag.
        /// true: The index is automatically stored with the underlying indexed name.
        /// false: The index is not stored with the underlying indexed name.
        /// </summary>
        public bool IsIndexPersisted
        {
            get { return isIndexPersisted; }
            set { isIndexPersisted = value; }
        }


        /// <summary>
        /// Gets the last generated name.
        /// </summary>
        public string LastName
        {
            get { return lastName; }
        }


        #endregion


        /// <summary>
        /// Loads the configuration.
        /// </summary>
        public void Load()
        {
            // Defaults are restored first, so a missing key, a missing file or an unreadable file
            // all leave the default state.
            Reset();

            if (String.IsNullOrEmpty(key))
                return;

            string fileName = FileNameFromKey();

            if (!File.Exists(fileName))
                return;

            ConfigNode configNode = ConfigNode.FromFile(fileName);
            if (configNode == null)
                return;

            configNode.ToObject(this);
        }


        /// <summary>
        /// Saves the configuration.
        /// </summary>
        public void Save()
        {
            if (String.IsNullOrEmpty(key))
                return;

            ConfigNode configNode = ConfigNode.FromObject(this);
            if (configNode == null)
                return;

            configNode.SaveAs(FileNameFromKey());
        }


        /// <summary>
        /// Generates a unique name.
        /// </summary>
        public string CreateNewName(string additionalToken)
        {
            return CreateNewName(additionalToken, null);
        }

        /// <summary>
        /// Generates a unique name; originalName takes the place of the %N token.
        /// </summary>
        public string CreateNewName(string additionalToken, string originalName)
        {
            // The index is advanced after the name is built, so the first name uses CurrentIndex
            // and the next call uses CurrentIndex + 1.
            string name = MakeName(additionalToken, originalName);
            ++currentIndex;
            lastName = name;
            return name;
        }

        /// <summary>
        /// Tries up to 9999 candidates in the given folder and stops at the first path that does
        /// not exist. If every candidate exists, it returns the last path it tried.
        /// </summary>
        public string CreateNewFileName(string additionalToken, string path, string extension)
        {
            return CreateNewFileName(additionalToken, null, path, extension);
        }

        /// <summary>
        /// As above; originalName takes the place of the %N token, and with checkTempFile a
        /// candidate whose temporary file (the path with a trailing ~, as a save writes it) exists
        /// counts as taken too.
        /// </summary>
        public string CreateNewFileName(string additionalToken, string originalName, string path, string extension, bool checkTempFile = false)
        {
            string previousName = null;
            string paddedIndex;
            bool forceIndexUsage = false;
            string returnVal = null;

            for (int i = 0; i < 9999; ++i)
            {
                // The suffix is always four digits, independent of NumberOfDigits, so index 7
                // gives "0007".
                paddedIndex = string.Format("{0:0000}", currentIndex);

                string currentName = MakeName(additionalToken, originalName);

                // is same as previously tested name?
                if (!forceIndexUsage && i > 0 && String.Compare(previousName, currentName) == 0)
                    forceIndexUsage = true;

                if (forceIndexUsage)
                    currentName += paddedIndex;

                returnVal = Path.ChangeExtension(Path.Combine(path, currentName), extension);
                ++currentIndex;

                if (!File.Exists(returnVal) && !(checkTempFile && File.Exists(returnVal + "~")))
                    break;
                
                // Set the current name as previousName as the name could not be used
                previousName = currentName;
            }

            return returnVal;
        }



        /// <summary>
        /// A copy with the same settings and counter, counting on its own from here.
        /// </summary>
        public IndexedName Clone()
        {
            return (IndexedName)MemberwiseClone();
        }

        #region Internal and Private members

        /// <summary>
        /// Creates a configuration file name from a given key.
        /// </summary>
        internal string FileNameFromKey()
        {
            // Files are stored as <profile app data>\IndexedNames\<key>.obbevikIndexedName. The
            // folder is created on demand.
            string path = ObbevikApplication.Current.GetFolderPath(SpecialFolderId.ApplicationDataActiveProfile);
            path = Path.Combine(path, "IndexedNames");

            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            path = Path.Combine(path, key);
            path = Path.ChangeExtension(path, ".obbevikIndexedName");
            return path;
        }


        /// <summary>
        /// Resets all props to default values.
        /// </summary>
        internal void Reset()
        {
            numberOfDigits = 4;
            description = null;
            format = null;
            prefix = "Doc_";
            currentIndex = 1;
            isIndexPersisted = true;
        }


        /// <summary>
        /// Generates a name from the format string
        /// </summary>
        internal string MakeName(string additionalToken, string originalName = null)
        {
            // An empty format falls back to prefix plus index, so with the defaults the name is
            // "Doc_0001".
            string name = format;
            if (String.IsNullOrEmpty(name))
                name = "%P%I";


            string result = String.Empty;
            DateTime now = DateTime.Now;
            int pos;
            char tokenChar;

            for (pos = 0; pos < name.Length; ++pos)
            {
                tokenChar = name[pos];

                if (tokenChar == '%' && pos + 1 < name.Length)
                {
                    // Get the formatting token
                    tokenChar = name[++pos];
                    string replace = null;

                    switch (tokenChar)
                    {
                        // Format patterns
                        case 'A':       // Additional token
                            replace = additionalToken;
                            break;

                        case 'N':       // Original name
                            replace = originalName;
                            break;

                        case 'D':       // DD
                            replace = String.Format("{0:dd}", now);
                            break;

                        case 'M':       // MM
                            replace = String.Format("{0:MM}", now);
                            break;

                        case 'Y':       // YYYY
                            replace = String.Format("{0:yyyy}", now);
                            break;

                        case 'X':       // Short date
                            replace = now.ToShortDateString();
                            break;

                        case 'h':       // HH
                            replace = String.Format("{0:HH}", now);
                            break;

                        case 'm':       // mm
                            replace = String.Format("{0:mm}", now);
                            break;

                        case 's':       // SS
                            replace = String.Format("{0:ss}", now);
                            break;

                        case 'T':       // hh-mm-ss
                            // The hh pattern is the 12-hour clock, unlike %h, which uses HH.
                            replace = String.Format("{0:hh-mm-ss}", now);
                            break;

                        // Non-DateTime formatting
                        case 'I':       // Index
                            // The width is clamped to 1..5. With 3 digits and index 42, the result
                            // is "042". Larger indexes are not truncated.
                            int nrDigits = Math.Max(1, numberOfDigits);
                            nrDigits = Math.Min(5, nrDigits);
                            string indexFormat = "{0:";
                            for (int i = 0; i < nrDigits; ++i)
                            {
                                indexFormat += '0';
                            }
                            indexFormat += '}';
                            replace = String.Format(indexFormat, currentIndex);
                            break;

                        case 'P':       // Prefix
                            replace = prefix;
                            break;

                        case 'S':       // Suffix
                            replace = Suffix;
                            break;

                        case 'U':       // Username
                            replace = Environment.UserName;
                            break;

                        case 'G':       // Unique id
                            Guid guid = Guid.NewGuid();
                            replace = guid.ToString();
                            break;
                    }

                    if (!String.IsNullOrEmpty(replace))
                    {
                        result += replace;
                    }
                }
                else
                {
                    result += tokenChar;
                }
            }

            // Characters that are invalid in Windows file names are removed, including those
            // coming from %X short dates, so "12/31/2024" becomes "12312024".
            foreach (char current in new char[]{'\\', '/', ':', '*', '?', '"', '<', '>', '|'})
                result = result.Replace(current.ToString(), "");

            return result;
        }

        #endregion private members
    }



    /// <summary>
    /// Collection of named indices
    /// </summary>
    public class IndexedNamesCollection : KeyedCollection<string, IndexedName>
    {
        /// <summary>
        /// Retrieves the key from an indexed name.
        /// </summary>
        protected override string GetKeyForItem(IndexedName indexedName)
        {
            return indexedName.Key;
        }

        /// <summary>
        /// Opens an indexedName with the given key. Creates it if none exist.
        /// </summary>
        /// <param name="key"></param>
        public IndexedName Open(string key)
        {
            if (this.Contains(key))
                return this[key];

            IndexedName newItem = new IndexedName(key);
            newItem.Load();
            this.Add(newItem);
            return newItem;
        }


        /// <summary>
        /// Save all items in this collection.
        /// </summary>
        public void SaveAll()
        {
            foreach (IndexedName current in this)
            {
                current.Save();
            }
        }
    }
}
