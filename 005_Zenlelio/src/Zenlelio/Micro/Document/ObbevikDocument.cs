/*
 * Base type for documents. The public Open, Load, Save and QueryCapability methods forward to
 * protected virtual Core methods that subclasses override. The base versions report success for
 * opening and failure for saving and capability checks. Each instance takes a key from a static
 * counter, and ToString returns that key. File properties read from a FileInfo set through
 * SetFileInfo, and most setters raise PropertyChanged for binding. Close and Dispose share one
 * path that raises Closing, marks the document disposed and raises Closed, and it runs only once.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Data;
using Zenlelio.Micro.App;
using Zenlelio.Micro.Core;
using Zenlelio.Micro.Interface;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Document {
    /// <summary>
    /// The base class for any document handled by Micro.
    /// </summary>
    public class ObbevikDocument : IDisposable, INotifyPropertyChanged {
        #region Events declaration
        public event EventHandler<DataChangedEventArgs> DataChanged;
        public event EventHandler<DocumentCloseEventArgs> Closing;
        public event EventHandler<DocumentCloseEventArgs> Closed;
        public event EventHandler<DocumentOpenEventArgs> Opening;
        public event EventHandler<DocumentOpenEventArgs> Opened;
        public event EventHandler<DocumentSaveEventArgs> Saving;
        public event EventHandler<DocumentSaveEventArgs> Saved;
        #endregion

        /// <summary>
        /// Constructs new instance
        /// </summary>
        public ObbevikDocument() {
            // Post-increment of the static counter gives the first document the key "0", the
            // second "1", and so on.
            int id = ObbevikDocument.id++;
            this.key = id.ToString();
        }

        #region Properties
        /// <summary>
        /// Unlike DocumentSubType, setting this raises no PropertyChanged.
        /// </summary>
        public string DocumentType {
            get {
                return documentType;
            }
            set {
                documentType = value;
            }
        }

        public string DocumentSubType {
            get {
                return documentSubType;
            }
            set {
                documentSubType = value;
                OnPropertyChanged("DocumentSubType");
            }
        }

        [Category("FileInfo")]
        public string FullName {
            get {
                if (fileInfo != null) {
                    return fileInfo.FullName;
                }
                else {
                    return "";
                }
            }
        }

        [Category("FileInfo")]
        public double FileSize {
            get {
                if (fileInfo != null) {
                    // Length is a long widened to double. Reading FileInfo.Length throws
                    // FileNotFoundException when the file does not exist.
                    return fileInfo.Length;
                }
                else {
                    return 0;
                }
            }
        }

        [Category("FileInfo")]
        public DateTime FileTime {
            get {
                if (fileInfo != null) {
                    return fileInfo.LastWriteTime;
                }
                else {
                    // new DateTime() equals DateTime.MinValue and serves as the value when there
                    // are no file details.
                    return new DateTime();
                }
            }
        }
        [Category("FileInfo")]
        public string FileName {
            get {
                if (fileInfo != null) {
                    // With file details present this returns just the file name, like the
                    // fileName fallback, which is trimmed to its last segment.
                    return fileInfo.Name;
                }
                else if (fileName != null) {
                    // Path.GetFileName drops any directory part, so C:\docs\a.txt gives a.txt.
                    return Path.GetFileName(fileName);
                }
                else {
                    return Name;
                }
            }
        }

        [Category("FileInfo")]
        public FileInfo FileInfo {
            get {
                return fileInfo;
            }
        }

        /// <summary>
        /// Resolution order is the explicit or cached name, then the file's name, then a generated
        /// Untitled name. A generated name is stored in name, so file details added later no longer
        /// change Name unless SetFileInfo or the setter assigns a new one.
        /// </summary>
        public string Name {
            get {
                if (name != null)
                    return name;

                if (fileInfo != null)
                    return fileInfo.Name;

                if (untitledName == null)
                    untitledName = "Untitled" + ++untitledCount;
                name = untitledName;
                return name;
            }
            set {
                name = value;
                OnPropertyChanged("Name");
            }
        }

        public long Size {
            get {
                return size;
            }
            set {
                size = value;
                OnPropertyChanged("Size");
            }
        }

        /// <summary>
        /// Data from DataContext, when present, is returned directly and not cached. Otherwise the
        /// result of GetThumbnailCore is cached, but a null result is not, so the core method runs
        /// again on every read.
        /// </summary>
        public object Thumbnail {
            get {
                if (thumbnail == null) {
                    if ((DataContext != null) && (DataContext.Data != null)) {
                        return DataContext.Data;
                    }

                    thumbnail = GetThumbnailCore();
                }
                return thumbnail;
            }
            set {
                thumbnail = value;
                OnPropertyChanged("Thumbnail");
            }
        }

        public bool IsClosed {
            get {
                return isDisposed;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Open passes readOnly through with loadOnDemand true, while Load forces read-only with
        /// loadOnDemand false. Both end up in OpenCore.
        /// </summary>
        public bool Open(string uriString, bool readOnly) {
            return OpenCore(uriString, readOnly, true);
        }

        /// <summary>
        /// Saves to the stored uriString field with remember true. This class never assigns that
        /// field, so it stays null unless a subclass sets it.
        /// </summary>
        public bool Save() {
            return SaveCore(uriString, true);
        }

        public bool Save(string uriString, bool remember) {
            return SaveCore(uriString, remember);
        }

        /// <summary>
        /// A hint of 0 also raises PropertyChanged with a null name, which WPF binding treats as
        /// every property having changed.
        /// </summary>
        public void SendDataChanged(int hint) {
            OnDataChanged(new DataChangedEventArgs(hint));
            if (hint == 0) {
                OnPropertyChanged(null);
            }
        }
        #endregion

        #region properties

        public DataSourceProvider DataContext {
            get { return dataContext; }
            set { dataContext = value; }
        }

        #endregion

        /// <summary>
        /// Checks if the documnet identified by this uri can be retrieved.
        /// </summary>
        /// <param name="uriString"></param>
        /// <returns></returns>
        public bool QueryCapability(string uriString) {
            return QueryCapabilityCore(uriString);
        }

        public bool Load(string uriString) {
            return OpenCore(uriString, true, false);
        }

        public void Close() {
            Dispose();
        }

        protected virtual void OnClosing(DocumentCloseEventArgs e) {
            EventHandler<DocumentCloseEventArgs> handler = Closing;
            if (handler != null) {
                handler(this, e);
            }
        }

        protected virtual void OnClosed(DocumentCloseEventArgs e) {
            EventHandler<DocumentCloseEventArgs> handler = Closed;
            if (handler != null) {
                handler(this, e);
            }
        }

        protected virtual void OnOpening(DocumentOpenEventArgs e) {
            EventHandler<DocumentOpenEventArgs> handler = Opening;
            if (handler != null) {
                handler(this, e);
            }
        }

        protected virtual void OnOpened(DocumentOpenEventArgs e) {
            EventHandler<DocumentOpenEventArgs> handler = Opened;
            if (handler != null) {
                handler(this, e);
            }
        }

        protected virtual void OnSaving(DocumentSaveEventArgs e) {
            EventHandler<DocumentSaveEventArgs> handler = Saving;
            if (handler != null) {
                handler(this, e);
            }
        }

        protected virtual void OnSaved(DocumentSaveEventArgs e) {
            EventHandler<DocumentSaveEventArgs> handler = Saved;
            if (handler != null) {
                handler(this, e);
            }
        }

        protected virtual void OnDataChanged(DataChangedEventArgs e) {
            EventHandler<DataChangedEventArgs> handler = DataChanged;
            if (handler != null) {
                handler(this, e);
            }
        }

        /// <summary>
        /// fileInfo must not be null, because its Name is read to rename the document, and that
        /// rename also raises PropertyChanged for Name.
        /// </summary>
        protected void SetFileInfo(FileInfo fileInfo) {
            this.fileInfo = fileInfo;
            OnPropertyChanged("FullName");
            OnPropertyChanged("FileName");
            OnPropertyChanged("FileSize");
            OnPropertyChanged("FileTime");
            OnPropertyChanged("FileInfo");
            this.Name = fileInfo.Name;
        }

        #region virtual methods
        /// <summary>
        /// The base version reports success without reading anything, so
        /// DocumentCollection.OpenDocument accepts a plain ObbevikDocument as loaded.
        /// </summary>
        protected virtual bool OpenCore(string uriString, bool readOnly, bool loadOnDemand) {
            return true;
        }

        protected virtual bool SaveCore(string uriString, bool remember) {
            return false;
        }

        protected virtual bool QueryCapabilityCore(string uriString) {
            return false;
        }

        protected virtual object GetThumbnailCore() {
            return null;
        }
        #endregion

        protected FileInfo fileInfo;
        protected string fileName;
        private static int id;
        protected string key;
        private string documentType;
        private string documentSubType;
        protected bool isDisposed;
        protected string name;
        protected long size;
        protected string uriString;
        protected static int untitledCount;
        protected string untitledName;
        private object thumbnail;
        private DataSourceProvider dataContext;

        #region Misc.
        public override string ToString() { return key; }
        #endregion

        #region INotifyPropertyChanged Members
        protected void OnPropertyChanged(string name) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region IDisposable Members
        /// <summary>
        /// The isDisposed check makes repeat calls, including Close, do nothing and raise no
        /// events. Closing and Closed receive the same args instance.
        /// </summary>
        public void Dispose() {
            if (isDisposed)
                return;

            DocumentCloseEventArgs args = new DocumentCloseEventArgs();
            OnClosing(args);
            Dispose(true);
            OnClosed(args);
        }

        /// <summary>
        /// Sets the flag that IsClosed reports and that makes Dispose() return early. An override
        /// that skips the base call leaves both unset.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (!isDisposed) {
                isDisposed = true;
            }
        }
        #endregion
    }
}
