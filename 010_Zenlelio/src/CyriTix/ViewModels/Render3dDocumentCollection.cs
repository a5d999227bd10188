/*
 * Base for collections of documents stored as files with one extension in a subfolder of the
 * user's documents folder. Folder resolves the location, and FolderInfo creates it on demand.
 * Refresh scans the folder and opens each matching file, while SuggestPath builds a free,
 * length-limited file name inside it. Derived classes supply only the extension and the subfolder
 * name.
 */
namespace CyriTix.ViewModels
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Text;

    using Zenlelio.Micro;
    using Zenlelio.Micro.Application;
    using Zenlelio.Micro.Document;
    using Zenlelio.Micro.Reflection;

    public abstract class Render3dDocumentCollection<T> : DocumentCollection<T>
        where T : DocumentBase, new()
    {
        [NotNull]
        protected abstract string FileExtension { get; }

        protected Render3dDocumentCollection(string documentType, string subFolder)
            : base(documentType, subFolder)
        {
        }

        protected Render3dDocumentCollection(string subFolder)
            : base(typeof(T).Name, subFolder)
        {
        }

        [NotNull]
        public virtual string Folder
        {
            get
            {
                // Without a current application context, the bare subfolder name is returned, and
                // the file system resolves it against the process's working directory.
                var rootPath = ApplicationContext.Current == null ? null : Zenlelio.Micro.ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserDocuments);
                return rootPath == null ? ((IDocumentCollection)this).SubFolder : Path.Combine(rootPath, ((IDocumentCollection)this).SubFolder);
            }
        }

        public bool FolderExists
        {
            get
            {
                return new DirectoryInfo(this.Folder).Exists;
            }
        }

        [NotNull]
        protected internal DirectoryInfo FolderInfo
        {
            // Creates the folder on first access, so reading this property has a side effect;
            // FolderExists checks without creating anything.
            get
            {
                var folder = new DirectoryInfo(this.Folder);
                if (!folder.Exists)
                {
                    folder.Create();
                }

                return folder;
            }
        }

        public virtual void Refresh()
        {
            // Extensions are compared ignoring case. FileInfo.Extension includes the leading dot,
            // so the configured extensions must include it too.
            var extensions = this.GetLoadFileExtensions().Select(s => s.ToUpperInvariant());
            foreach (var file in this.FolderInfo.EnumerateFiles().Where(
                    f => extensions.Contains(f.Extension.ToUpperInvariant())))
            {
                var doc = this.Open(file.FullName);
                // A file that cannot be opened gets _unreadable appended to its name, which
                // changes its extension so later scans skip it. An older file with that name is
                // deleted first, because MoveTo fails on an existing target. Any error during the
                // rename is swallowed, so one file cannot stop the scan.
                if (doc == null)
                {
                    try
                    {
                        var newName = new FileInfo(file.FullName + "_unreadable");
                        if (newName.Exists)
                        {
                            newName.Delete();
                        }

                        file.MoveTo(newName.FullName);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        [NotNull]
        public string SuggestPath([NotNull] string documentName)
        {
            if (documentName == null)
            {
                throw new ArgumentNullException("documentName");
            }

            var filename = documentName;
            var stringBuilder = new StringBuilder(filename);
            foreach (var invalidChar in Path.GetInvalidFileNameChars())
            {
                stringBuilder.Replace(invalidChar, ' ');
            }
            filename = stringBuilder.ToString();

            //truncate filename if too long
            var path = this.FileExtension;
            int i = 0;
            int path_too_long;
            string candidate;
            do
            {
                // Number of characters by which the full path would exceed 259. Example: a
                // 200-character folder, a 60-character name and the 6-character .cz3dr give 200 +
                // 1 + 60 + 6 - 259 = 8, so the name is cut to 52 characters. If the excess is as
                // long as the name or longer, the name is left as is.
                path_too_long = this.Folder.Length + 1 /* length of path separator */ + filename.Length + path.Length - 259 /* max length allowed of path */;
                if (path_too_long > 0 && path_too_long < filename.Length)
                {
                    filename = filename.Substring(0, filename.Length - path_too_long);
                }

                // The first candidate is the name plus the extension; later rounds try name 1,
                // name 2 and so on. The trimmed name carries over between rounds, and the longer
                // suffix may trim it again.
                candidate = Path.Combine(this.Folder, filename) + path;
                path = " " + ++i + this.FileExtension;
            }
            while (File.Exists(candidate));

            return candidate;
        }

        [NotNull]
        protected override string[] GetSaveFileExtensionsCore()
        {
            return new[] { this.FileExtension };
        }

        [NotNull]
        protected override string[] GetLoadFileExtensionsCore()
        {
            return new[] { this.FileExtension };
        }

        protected void OnPropertyChanged([CanBeNull] string propertyName)
        {
            this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Rejects null items, so every document in the collection can be dereferenced.
        /// </summary>
        protected override void InsertItem(int index, T item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            base.InsertItem(index, item);
        }

        protected override T CreateNewItemCore()
        {
            return new T();
        }
    }
}
