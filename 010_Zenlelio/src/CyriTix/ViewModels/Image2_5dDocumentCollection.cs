/*
 * Generic base for document collections backed by one folder under the user's application data.
 * Folder combines that location with the collection's SubFolder, and FolderInfo creates the folder
 * on demand. Refresh opens every file whose extension is one of the load extensions and renames
 * files that fail to open, so later refreshes skip them. Items are created with the parameterless
 * constructor of T, and null items are refused on insert.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Zenlelio.Micro;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Reflection;

namespace CyriTix.ViewModels
{
    /// <summary>
    /// 	Implements a collection of <see cref = "DocumentBase" /> instances.
    /// </summary>
    public class Image2_5dDocumentCollection<T> : DocumentCollection<T> where T : DocumentBase, new()
    {
        /// <summary>
        /// The default file extension used by <see cref="Image2_5dDocumentCollection{T}"/> instances.
        /// </summary>
        public const string DefaultFileExtension = ".czsht";

        /// <summary>
        /// Initializes a new instance of the <see cref="Image2_5dDocumentCollection{T}"/> class.
        /// </summary>
        /// <param name="subFolder">The sub folder.</param>
        public Image2_5dDocumentCollection(string subFolder)
            : base(typeof(T).Name, subFolder)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Image2_5dDocumentCollection{T}"/> class with the specified document type and sub-folder.
        /// </summary>
        /// <param name="documentType">Type of the document.</param>
        /// <param name="subFolder">The sub folder.</param>
        public Image2_5dDocumentCollection(string documentType, string subFolder)
            : base(documentType, subFolder)
        {
        }

        /// <summary>
        /// Gets the folder.
        /// </summary>
        /// <value>The folder.</value>
        public virtual string Folder
        {
            get
            {
                // SubFolder is reached through the IDocumentCollection interface. With the
                // subfolder "2_5d render series", the result is that folder name under the user
                // application data path.
                var result = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserData), ((IDocumentCollection)this).SubFolder);
                return result;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the folder exists.
        /// </summary>
        /// <value><c>True</c> if the folder exists; otherwise, <c>false </c>.</value>
        public bool FolderExists
        {
            // Only checks the folder; unlike FolderInfo this never creates it.
            get { return new DirectoryInfo(Folder).Exists; }
        }

        /// <summary>
        /// Gets the folder info.
        /// </summary>
        /// <value>The folder info.</value>
        protected internal DirectoryInfo FolderInfo
        {
            get
            {
                var Image2_5dSeriesHome = new DirectoryInfo(Folder);
                // Creating the folder here lets Refresh work on a first run, when nothing has been
                // saved yet.
                if (!Image2_5dSeriesHome.Exists)
                {
                    Image2_5dSeriesHome.Create();
                }
                return Image2_5dSeriesHome;
            }
        }

        /// <summary>
        /// Refreshes this instance.
        /// </summary>
        public void Refresh()
        {
            // Extensions are compared case-insensitively through ToUpperInvariant, so "A.CZSHT"
            // matches ".czsht". Files are enumerated lazily while the loop runs.
            var result = FolderInfo.EnumerateFiles().Where(f => GetLoadFileExtensions().Select(s => s.ToUpperInvariant()).Contains(f.Extension.ToUpperInvariant()));
            foreach (var fileInfo in result)
            {
                var doc = Open(fileInfo.FullName);
                // A null result from Open is treated as an unreadable file.
                if (doc == null)
                {
                    // Any failure of the delete or the move is swallowed, leaving the file in
                    // place to be tried again on the next Refresh.
                    try
                    {
                        // The suffix is appended to the whole name, so "a.czsht" becomes
                        // "a.czsht_unreadable"; its extension no longer matches, so later
                        // refreshes skip it. An older file of that name is deleted first because
                        // FileInfo.MoveTo fails when the target exists.
                        var target = new FileInfo(fileInfo.FullName + "_unreadable");
                        if (target.Exists)
                        {
                            target.Delete();
                        }
                        fileInfo.MoveTo(target.FullName);
                    }
                    catch (Exception)
                    {
                        // do nothing at all
                    }
                }
            }
        }
        /// <summary>
        /// Saving and loading both use ".czsht" for every collection built on this class unless a
        /// subclass overrides these methods.
        /// </summary>
        protected override string[] GetSaveFileExtensionsCore()
        {
            return new[] { DefaultFileExtension };
        }

        protected override string[] GetLoadFileExtensionsCore()
        {
            return new[] { DefaultFileExtension };
        }

        /// <summary>
        /// Raises the property changed notification for the specified property.
        /// </summary>
        /// <param name = "propertyName">
        /// 	Name of the property.
        /// </param>
        protected void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Inserts the <paramref name="item" /> into this collection
        /// 	at the specified <paramref name="index" />.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="item">The item.</param>
        /// <exception cref = "ArgumentNullException">
        /// 	<paramref name = "item" /> is <see langword = "null" />.
        /// </exception>
        protected override void InsertItem(int index, T item)
        {
            // Null items are refused before the base collection sees them.
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            base.InsertItem(index, item);
        }

        protected override T CreateNewItemCore()
        {
            // Relies on the new() constraint of T, so the item starts out empty.
            return new T();
        }
    }
}
