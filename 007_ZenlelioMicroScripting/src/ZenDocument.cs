/*
 * Base wrapper that scripts see for an open document, holding a DocumentBase core, a cached file
 * name and a renamed flag. Loading first refreshes the application's document list and reuses the
 * core of an already open document with the same file name. Only when there is none does it call
 * the virtual LoadCore, which subclasses supply together with CloseCore and ResetCore. Reading
 * Core reloads a disposed core from its file name, and the parameterless Save writes under the new
 * Name when the document was renamed.
 */
namespace Zenlelio.Micro.Scripting
{
    using System.ComponentModel;
    using System.IO;
    using System.Runtime.InteropServices;

    using Zenlelio.Micro;
    using Zenlelio.Micro.Data;
    using Zenlelio.Micro.Document;
    using CyriTix;
    using Zenlelio.Micro.Scripting;
    using Zenlelio.Micro.Scripting.Core;

    /// <summary>
    /// This is the base class for the MTB document interfaces.
    /// </summary>
    public class ZenDocument : StandardOleMarshalObject
    {
        /// <summary>
        /// Document base.
        /// </summary>
        protected DocumentBase document;

        /// <summary>
        /// The filename.
        /// </summary>
        protected string fileName;

        /// <summary>
        /// Indicator that the document was renamed.
        /// </summary>
        protected bool renamed;

        /// <summary>
        /// Initializes a new instance of the <see cref="ZenDocument"/> class.
        /// </summary>
        public ZenDocument()
        {
            // nothing to do
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ZenDocument"/> class.
        /// </summary>
        /// <param name="document">Documnet to be created.</param>
        public ZenDocument(DocumentBase document)
        {
            // A null document is accepted and leaves the wrapper empty, with Name and FileName
            // returning empty strings.
            this.document = document;
            if (document != null)
            {
                this.fileName = document.FileName;
            }
        }

        /// <summary>
        /// Gets the encapsulated core image object.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [ComVisible(false)]
        public DocumentBase Core
        {
            get
            {
                if (this.document == null)
                {
                    return null;
                }

                // A disposed core that still reports a file name is reloaded through Load, so
                // callers of Core get the reloaded document rather than the disposed one whenever
                // that load sets a new core.
                if (this.document.IsDisposed && !string.IsNullOrEmpty(this.FileName))
                {
                    this.Load(this.FileName);
                }

                return this.document;
            }

            set
            {
                // ResetCore is called after the new core is stored; a null value clears the core
                // but keeps the cached file name.
                this.document = value;
                if (value != null)
                {
                    this.ResetCore();
                    this.fileName = value.FileName;
                }
            }
        }

        /// <summary>
        /// Name of the document.
        /// <para>This required to mark/set the document as modified</para>
        ///  to request a user to save in case we try to get out of MTB.
        /// </summary>
        public string Name
        {
            get
            {
                if (this.document == null)
                {
                    return string.Empty;
                }

                return this.document.Name;
            }

            set
            {
                if (this.document != null)
                {
                    // Renaming marks the core modified and sets renamed, so the next parameterless
                    // Save writes to a file named after this value; setting a name on an empty
                    // wrapper does nothing.
                    this.document.Name = value;
                    this.document.SetModified();
                    this.renamed = true;
                }
            }
        }

        /// <summary>
        /// Filename of the document.
        /// </summary>
        public string FileName
        {
            get
            {
                if (this.document == null)
                {
                    return string.Empty;
                }

                // Read from the core each time rather than from the cached fileName field.
                return this.document.FileName;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the file was modified.
        /// </summary>
        public bool IsModified
        {
            get
            {
                if (this.document == null)
                {
                    return false;
                }

                return this.document.IsModified;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the document is an image.
        /// </summary>
        public bool IsZenImage
        {
            get
            {
                return this is ZenImage;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the document is an table.
        /// </summary>
        public bool IsZenTable
        {
            get
            {
                return this is ZenTable;
            }
        }

        /// <summary>
        /// Loads the specified document.
        /// </summary>
        /// <param name="fileName">Filename of the document to load.</param>
        /// <returns>Returns a value indicating whether the operation was successfully completed.</returns>
        public bool Load(string fileName)
        {
            // Reset refreshes the shared document list first so the lookup below sees documents
            // opened since the last change; a match is reused only if its core exists and is not
            // disposed, and then no file is read.
            this.Reset();
            ZenDocument document = ZenWrapperCore.Instance.Application.Documents.GetByFileName(fileName);
            if (document != null && document.document != null && !document.document.IsDisposed)
            {
                this.document = document.document;
                return true;
            }

            // Otherwise the subclass loads the file; success is judged only by the core being
            // non-null afterwards, and the cached file name is then taken from it.
            this.LoadCore(fileName);
            if (this.document != null)
            {
                this.fileName = this.document.FileName;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Saves the document.
        /// </summary>
        /// <returns>Returns a value indicating whether the operation was successfully completed.</returns>
        public bool Save()
        {
            if (this.document == null || this.document.IsDisposed)
            {
                return false;
            }

            // check if the file was renamed
            if (this.renamed)
            {
                // The flag is cleared first, then the path is built from the new Name in the old
                // directory, borrowing the old extension when the name has none. Example: FileName
                // C:\data\a.czi renamed to b saves as C:\data\b.czi; renamed to b.tif it saves as
                // C:\data\b.tif.
                this.renamed = false;
                string name = this.Name;
                if (!Path.HasExtension(this.Name))
                {
                    name = Path.ChangeExtension(name, Path.GetExtension(this.FileName));
                }

                name = Path.Combine(Path.GetDirectoryName(this.FileName), name);
                this.document.SaveAs(name);
            }
            else
            {
                this.document.SaveAs(this.FileName);
            }

            return true;
        }

        /// <summary>
        /// Save a new filename.
        /// <para>Failed if not allowed or filename is invalid.</para>
        /// </summary>
        /// <param name="fileName">Filename</param>
        /// <returns>true success false failed.</returns>
        public bool Save(string fileName)
        {
            if (this.document == null || this.document.IsDisposed)
            {
                return false;
            }

            // After SaveAs the cached file name is taken from the core, so it matches whatever
            // path the core now reports.
            this.document.SaveAs(fileName);

            if (this.document != null)
            {
                this.fileName = this.document.FileName;
            }

            return true;
        }

        /// <summary>
        /// Closes the document.
        /// </summary>
        public void Close()
        {
            this.CloseCore();
        }

        /// <summary>
        /// Creates a wrapper instance of the respective <see cref="DocumentBase"/> object.
        /// </summary>
        /// <param name="documentBase">Document for which to create the wrapper.</param>
        /// <returns>Wrapped instance of the document.</returns>
        internal static ZenDocument CreateInstance(DocumentBase documentBase)
        {
            // Image and table cores get their typed wrappers; any other core type becomes a plain
            // ZenDocument that wraps the given core.
            if (documentBase is ImageDocument)
            {
                return new ZenImage(documentBase as ImageDocument);
            }
            else if (documentBase is TableDocument)
            {
                return new ZenTable(documentBase as TableDocument);
            }

            return new ZenDocument(documentBase);
        }

        /// <summary>
        /// Reset the encapsulated object.
        /// </summary>
        internal void Reset()
        {
            // Refreshing goes through the application-wide Documents list, which is created and
            // subscribed on this first use if needed, before the subclass resets its own state.
            ZenWrapperCore.Instance.Application.Documents.Refresh();
            this.ResetCore();
        }

        /// <summary>
        /// Loads the specified image.
        /// </summary>
        /// <param name="fileName">Filename of the document to be loaded.</param>
        protected virtual void LoadCore(string fileName)
        {
            // nothing to do
        }

        /// <summary>
        /// Close this document.
        /// </summary>
        protected virtual void CloseCore()
        {
            // nothing to do
        }

        /// <summary>
        /// Resets this document.
        /// </summary>
        protected virtual void ResetCore()
        {
            // do nothing
        }
    }
}
