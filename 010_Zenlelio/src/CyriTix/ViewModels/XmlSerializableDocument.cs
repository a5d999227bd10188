/*
 * Holds one XML-serializable object of type T and keeps it in a file. Opening has two steps:
 * CanOpenCore(string) checks the name, size and root element, and OpenCore(string) reads the file
 * and lets OpenCore(XmlReader) (by default a new T that reads itself) build the object that becomes Data. Schema validation
 * is used when the schemas load. SaveCore writes Data through its WriteElement method. Rename,
 * Delete, Export and Import act on the file through ShellFileOperation with undo allowed, show
 * localized message boxes on the failures they detect, and reopen the document after a rename or
 * import.
 */
using Zenlelio.Micro;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Resources;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Win32;

namespace CyriTix.ViewModels
{
    /// <summary>
    /// 	Provides default implementation for most of the <see
    /// 		cref = "IDocument" />
    /// 	interface as a base class that is used to hold
    /// 	XML serializable data.
    /// </summary>
    /// <typeparam name = "T">
    /// 	The type of the data that is handled by this document.
    /// 	Needs to be a XML serializable class.
    /// </typeparam>
    public abstract class XmlSerializableDocument<T> : DocumentBase where T : class, IXmlSerializableElement
    {
        /// <summary>
        /// Set directly by the constructors; otherwise it changes only through the Data setter, so
        /// changes are announced.
        /// </summary>
        private T data;

        /// <summary>
        /// 	Gets the file extension to use when persisting this machine settings.
        /// </summary>
        /// <value>
        /// 	The file extension to use.
        /// </value>
        [NotNull]
        public abstract string FileExtension { get; }

        /// <summary>
        /// 	Initializes a new instance of the <see 
        /// 		cref = "XmlSerializableDocument{T}" />
        /// 	 class.
        /// </summary>
        /// <param name = "documentType">
        /// 	Type of the document.
        /// </param>
        protected XmlSerializableDocument(string documentType)
            : base(documentType)
        {
            // DisplayName is derived from Name and FileExtension, so a change to either is
            // re-announced as a DisplayName change. Every other constructor chains here, so each
            // instance gets this handler.
            PropertyChanged += (sender, e) =>
            {
                switch (e.PropertyName)
                {
                    case "Name":
                    case "FileExtension":
                        OnPropertyChanged("DisplayName");
                        break;
                }
            };
        }

        /// <summary>
        /// 	Initializes a new instance of the <see 
        /// 		cref = "XmlSerializableDocument{T}" />
        /// 	 class.
        /// </summary>
        protected XmlSerializableDocument()
            : this(typeof(T).Name)
        {
        }

        /// <summary>
        /// 	Initializes a new instance of the <see 
        /// 		cref = "XmlSerializableDocument{T}" />
        /// 	 class.
        /// </summary>
        /// <param name = "data">
        /// 	The data.
        /// </param>
        protected XmlSerializableDocument(T data)
            : this()
        {
            // The field is assigned directly instead of through Data, so no notification or
            // OnDataChanged call happens while the object is still being constructed. A derived
            // override would otherwise run before the derived constructor body.
            this.data = data;
        }

        /// <summary>
        /// 	Initializes a new instance of the <see 
        /// 		cref = "XmlSerializableDocument{T}" />
        /// 	 class.
        /// </summary>
        /// <param name = "documentType">
        /// 	Type of the document.
        /// </param>
        /// <param name = "data">
        /// 	The data.
        /// </param>
        protected XmlSerializableDocument(string documentType, T data)
            : this(documentType)
        {
            // Same direct assignment as the other data constructor, but with an explicit document
            // type instead of the type name of T.
            this.data = data;
        }

        /// <summary>
        /// 	Gets or sets the data.
        /// </summary>
        /// <value >
        /// 	The data.
        /// </value>
        [CanBeNull]
        public T Data
        {
            get { return data; }
            set
            {
                T oldValue = Data;
                T newValue = value;
                // The static Equals uses the instance's own Equals override if there is one,
                // otherwise reference identity, so assigning an equal value raises nothing. "Data"
                // is announced before OnDataChanged runs, so its listeners are told before derived
                // classes react.
                if (!Equals(oldValue, newValue))
                {
                    data = newValue;
                    OnPropertyChanged("Data");
                    OnDataChanged(oldValue, newValue);
                }
            }
        }

        /// <summary>
        /// 	Gets the display name of this document.
        /// </summary>
        /// <value>
        /// 	The display name of the document.
        /// </value>
        public string DisplayName
        {
            get
            {
                string name = Name;
                if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(FileExtension))
                {
                    // The comparison is case-sensitive. With the extension ".czsht", "Turn.czsht"
                    // shows as "Turn", while "Turn.CZSHT" and an empty Name are returned
                    // unchanged.
                    if (name.EndsWith(FileExtension))
                    {
                        name = name.Substring(0, name.Length - FileExtension.Length);
                    }
                }
                return name;
            }
        }

        /// <summary>
        /// 	Gets a indicator that determines if this instance can be exported.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance can be exported; otherwise, <c>false</c>.
        /// </value>
        public bool CanExport
        {
            // Export copies the file on disk rather than serializing Data, so a document that has
            // never been saved cannot be exported.
            get { return Data != null && FileInfo != null; }
        }

        /// <summary>
        /// 	Determines of this instance can be delated/renamed.
        /// </summary>
        /// <param name = "obj">
        /// 	Data command.
        /// </param>
        /// <returns>
        /// 	<c>true</c> if this instance can be delated/renamed; otherwise, <c>false</c>.
        /// </returns>
        public bool CanRename(object obj)
        {
            // The argument is not used; only a document that has a file can be renamed or deleted.
            return FileInfo != null;
        }

        /// <summary>
        /// 	Renames this document to the specified name.
        /// </summary>
        /// <param name = "newName">
        /// 	The new name of the document.
        /// </param>
        public void Rename(string newName)
        {
            // Empty and whitespace-only names are rejected with the same exception as null.
            if (string.IsNullOrWhiteSpace(newName))
            {
                throw new ArgumentNullException("newName");
            }

            if (FileInfo == null)
            {
                throw new InvalidOperationException("You can only rename a document that has previously been saved.");
            }

            string path = FileInfo == null ? null : FileInfo.DirectoryName;
            // The new name goes into the current file's folder and always keeps the current
            // extension. Renaming "folder\Old.czsht" to "New" or to "New.txt" gives
            // "folder\New.czsht" in both cases, because ChangeExtension replaces whatever
            // extension newName carries.
            string newPath = path == null ? newName : Path.Combine(path, newName);
            newPath = Path.ChangeExtension(newPath, FileInfo.Extension);
            // An existing target is reported to the user, and the method returns without renaming
            // and without an exception.
            if (File.Exists(newPath))
            {
                Localizer l = Localizer.Instance;
                string caption = l.GetString("XmlDocument_RenameErrorFileExistsCaption", "File exists");
                string message = l.GetString("XmlDocument_RenameErrorFileExistsMessage",
                                             "The specified file name already exists!");
                ExtendedMessageBox.Show(System.Windows.Application.Current.MainWindow, message, caption, MessageBoxButton.OK,
                                        MessageBoxImage.Hand);
                return;
            }

            var move = new ShellFileOperation
            {
                From = FileInfo.FullName,
                To = newPath,
                FileOperation = FileOperation.Rename,
                FileOperationFlags = FileOperationFlags.AllowUndo
            };
            // After a successful shell rename, the document is opened again from the new path so
            // it refers to the renamed file. If the operation fails, nothing else happens and the
            // document still refers to the old path.
            if (move.Execute())
            {
                Open(newPath);
            }
        }

        /// <summary>
        /// 	Deletes this instance.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if this instance has been successful deleted; otherwise, <c>false</c>.
        /// </returns>
        public bool Delete()
        {
            // The path comes from FileInfo, so the document must have a file, which is what
            // CanRename checks.
            string path = FileInfo.FullName;
            if (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
            {
                var delete = new ShellFileOperation
                {
                    From = path,
                    FileOperation = FileOperation.Delete,
                    FileOperationFlags = FileOperationFlags.AllowUndo
                };
                // The result of Execute is not used directly; the return value below checks the
                // disk instead.
                delete.Execute();
            }
            // Reports success whenever the file is gone afterwards, including when it did not
            // exist to begin with. It returns false only if the file is still there, for example
            // when the delete did not happen.
            return string.IsNullOrWhiteSpace(path) || !File.Exists(path);
        }

        /// <summary>
        /// 	Exports this instance into an external file.
        /// </summary>
        public void Export()
        {
            // Does nothing when there is no Data or no file.
            if (CanExport)
            {
                var dlg = new Microsoft.Win32.SaveFileDialog();
                ApplicationEnvironment env = ApplicationEnvironment.Instance;
                // Without an application environment, the dialog keeps its own default directory.
                if (env != null)
                {
                    dlg.InitialDirectory = env.GetFolderPath(SpecialFolder.UserDocuments);
                }
                Localizer l = Localizer.Instance;
                // The localized format receives the document type; with the default "Export {0}"
                // and the series document type it reads "Export Render series 2_5D".
                dlg.Title = string.Format(CultureInfo.CurrentUICulture,
                                          l.GetString("XmlDocument_ExportCaption", "Export {0}"), DocumentType);
                // The pattern is ";*" followed by the extension, for instance ";*.czsht", and the
                // filter collection turns it into the string the dialog expects.
                string filter = ";*" + FileExtension;
                var filters = new CommonFileDialogFilterCollection();
                filters.Add(new CommonFileDialogFilter(DocumentType, filter));
                dlg.Filter = filters.ToString();

                bool? ret = dlg.ShowDialog(System.Windows.Application.Current.MainWindow);
                // Continues only when the user confirmed the dialog; cancelling or closing it
                // gives false or null.
                if (ret.GetValueOrDefault() && ret.HasValue)
                {
                    // The chosen name is forced to this document's extension, so "out.txt" is
                    // exported as "out.czsht".
                    string exportFileName = Path.ChangeExtension(dlg.FileName, FileExtension);
                    var export = new ShellFileOperation
                    {
                        FileOperation = FileOperation.Copy,
                        From = FileInfo.FullName,
                        To = exportFileName,
                        FileOperationFlags = FileOperationFlags.AllowUndo
                    };
                    // The file as last saved is copied, so changes to Data that were not saved are
                    // not part of the export. A failed copy is reported in a message box.
                    if (!export.Execute())
                    {
                        string caption = l.GetString("XmlDocument_ExportErrorCaption", "Export failed");
                        string message = l.GetString("XmlDocument_ExportErrorMessage",
                                                     "Render setting has not been exported!");
                        ExtendedMessageBox.Show(System.Windows.Application.Current.MainWindow, message, caption, MessageBoxButton.OK,
                                                MessageBoxImage.Hand);
                    }
                }
            }
        }

        /// <summary>
        /// Shows an open dialog for this document type and loads the chosen file into this
        /// instance. With a non-null folderPath, the file is first copied into that folder under
        /// its own name and the copy is opened, so "in\a.czsht" becomes "folderPath\a.czsht". With
        /// null, the file is opened where it is. Returns false when the dialog is cancelled or the
        /// copy fails, and true once Open has been called.
        /// </summary>
        protected bool ImportCore(string folderPath)
        {
            bool result = false;
            var dlg = new Microsoft.Win32.OpenFileDialog();
            ApplicationEnvironment env = ApplicationEnvironment.Instance;
            if (env != null)
            {
                dlg.InitialDirectory = env.GetFolderPath(SpecialFolder.UserDocuments);
            }
            Localizer l = Localizer.Instance;
            dlg.Title = string.Format(CultureInfo.CurrentUICulture,
                                      l.GetString("XmlDocument_ImportCaption", "Import {0}"), DocumentType);
            // Import uses the same filter pattern as Export, so by default only files with this
            // document's extension are offered.
            string filter = ";*" + FileExtension;
            var filters = new CommonFileDialogFilterCollection();
            filters.Add(new CommonFileDialogFilter(DocumentType, filter));
            dlg.Filter = filters.ToString();

            bool? ret = dlg.ShowDialog(System.Windows.Application.Current.MainWindow);
            if (ret.GetValueOrDefault() && ret.HasValue && dlg.FileName != null)
            {
                string file = Path.GetFileName(dlg.FileName);
                if (folderPath != null && file != null)
                {
                    // The code does not check for a file of the same name already in folderPath;
                    // that case is left to the shell copy.
                    string settingsFile = Path.Combine(folderPath, file);
                    var import = new ShellFileOperation
                    {
                        From = dlg.FileName,
                        To = settingsFile,
                        FileOperation = FileOperation.Copy,
                        FileOperationFlags = FileOperationFlags.AllowUndo
                    };
                    if (import.Execute())
                    {
                        // The copy, not the picked file, is the one opened.
                        Open(settingsFile);
                        result = true;
                    }
                    else
                    {
                        // A failed copy shows a localized message naming the document type, and
                        // the method returns false.
                        string caption = l.GetString("XmlDocument_ImportErrorCaption", "Import failed");
                        string message = string.Format(CultureInfo.CurrentUICulture,
                                                       l.GetString("XmlDocument_ImportErrorMessage",
                                                                   "{0} has not been imported!"), DocumentType);
                        ExtendedMessageBox.Show(System.Windows.Application.Current.MainWindow, message, caption, MessageBoxButton.OK,
                                                MessageBoxImage.Hand);
                    }
                }
                else
                {
                    // Without a target folder, the picked file is opened in place and counted as a
                    // success.
                    Open(dlg.FileName);
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// 	Called by <see cref = "SaveAs" /> to determine if this document can be saved as a particular file type.
        /// </summary>
        /// <param name = "fileName">
        /// 	Name of the file to test.
        /// </param>
        /// <returns>
        /// 	<see langword = "true" /> if the <see cref = "IDocument" /> can "Save as" this file type;
        /// otherwise, <see langword = "false" />.
        /// </returns>
        /// <exception cref = "ArgumentException">
        /// 	<paramref name = "fileName" /> is a zero-length <see cref = "string" />, contains only white space, or
        /// 	contains one or more invalid characters.
        /// </exception>
        /// <exception cref = "ArgumentNullException">
        /// 	<paramref name = "fileName" /> is <see langword = "null" />.
        /// </exception>
        protected override bool CanSaveAsCore(string fileName)
        {
            // Saving needs Data and a name that ends with FileExtension, compared
            // case-sensitively, so "a.CZSHT" is refused for ".czsht".
            return Data != null && fileName.EndsWith(FileExtension);
        }

        /// <summary>
        /// 	Called on handling <see cref = "SaveCommand" /> when
        /// 	<see cref = "IDocument.FileName" /> is not <see langword = "null" />
        /// 	, -or-
        /// 	called when <see cref = "SaveAsCommand" /> has been invoked.
        /// 	Actual implementation of the save operation.
        /// </summary>
        /// <param name = "fileName">
        /// 	Name of the file to save this instance to. If <see cref = "string.Empty" /> the
        /// 	current value of the <see cref = "IDocument.FileName" /> property is used.
        /// </param>
        /// <param name = "saveCopy">
        /// 	If <see langword = "true" />, a copy of this document is saved off to disk and no other internal bookkeeping is done, such as
        /// 	resetting the <see cref = "IDocument.FileName" /> or the value of the <see cref = "IDocument.IsModified" />
        /// 	property. If <see langword = "false" />, full save operations are preformed.
        /// </param>
        /// <exception cref = "ArgumentException">
        /// 	<paramref name = "fileName" /> is a zero-length <see cref = "string" />, contains only white space, or
        /// 	contains one or more invalid characters.
        /// </exception>
        /// <exception cref = "ArgumentNullException">
        /// 	<paramref name = "fileName" /> is <see langword = "null" />.
        /// </exception>
        protected override void SaveCore(string fileName, bool saveCopy)
        {
            // A null, empty or whitespace name falls back to the document's current FileName.
            string outputFileName = string.IsNullOrWhiteSpace(fileName) ? FileName : fileName;
            string path = Path.GetDirectoryName(outputFileName);
            // GetDirectoryName returns null for a root path. Otherwise the folder is created
            // first, which does nothing if it already exists, so XmlWriter.Create does not fail on
            // a missing folder.
            if (path != null)
            {
                Directory.CreateDirectory(path);
            }
            // With no Data, nothing is written and an existing file is left as it was, although
            // the folder has already been created.
            if (Data != null)
            {
                // Output uses "\n" line breaks and indentation, and includes an XML declaration.
                var settings = new XmlWriterSettings
                {
                    NewLineChars = "\n",
                    OmitXmlDeclaration = false,
                    Indent = true
                };
                // XmlWriter.Create creates or overwrites the file, and the using block closes it
                // even if WriteElement throws.
                using (XmlWriter writer = XmlWriter.Create(outputFileName, settings))
                {
                    T data = Data;
                    // The writer starts empty, so WriteElement has to produce the root element
                    // itself; WriteXml only adds attributes and content to an element that is
                    // already open.
                    data.WriteElement(writer);
                    writer.Flush();
                }
            }
        }

        /// <summary>
        /// 	Determines whether the specified file can be opened as a document.
        /// 	Checks for a matching extension first and then attempts to read the
        /// 	document root to check if it matches.
        /// </summary>
        /// <param name = "fileName">
        /// 	Name of the file.
        /// </param>
        /// <returns>
        /// 	<c>true</c> if this instance can open the specified file as a document; otherwise,
        /// 	<c>false</c>.
        /// </returns>
        protected override bool CanOpenCore(string fileName)
        {
            // The cheap name and size test runs first, and the file is parsed only if it passes.
            bool result = CanOpenCoreImpl(fileName);
            if (result)
            {
                try
                {
                    // Any exception while reading, such as malformed XML or a file that cannot be
                    // opened, makes the answer false instead of propagating. This reader does not
                    // validate against schemas.
                    using (var reader = XmlReader.Create(fileName))
                    {
                        // MoveToContent skips the declaration, comments and whitespace, so the
                        // virtual check sees the root element.
                        reader.MoveToContent();
                        result = CanOpenCore(reader);
                    }
                }
                catch
                {
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// 	Checks that the specified file has the document's file extension and is not empty.
        /// </summary>
        /// <param name = "fileName">
        /// 	Name of the file.
        /// </param>
        /// <returns>
        /// 	<c>true</c> if this instance can open the specified file as a document; otherwise,
        /// 	<c>false</c>.
        /// </returns>
        private bool CanOpenCoreImpl(string fileName)
        {
            // The extension test against FileExtension is case-sensitive. A
            // zero-byte file is refused before any parsing is tried.
            bool result = fileName.EndsWith(FileExtension) && new FileInfo(fileName).Length != 0;
            return result;
        }

        /// <summary>
        /// 	Determines whether the specified <see cref = "XmlReader" />
        /// 	can be loaded as a settings document of this type.
        /// </summary>
        /// <param name = "reader">
        /// 	The reader.
        /// </param>
        /// <returns>
        /// 	<see langword = "true" /> if the reader is positioned
        /// 	at a settings document that can be loaded otherwise, 
        /// 	<see langword = "false" />.
        /// </returns>
        protected virtual bool CanOpenCore(XmlReader reader)
        {
            // Without an XmlRoot attribute on T, every file that reached this point is accepted.
            // With one, the root must match both its element name and namespace. Derived classes
            // such as the series document override this to test their own element names.
            var root = (XmlRootAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(XmlRootAttribute));
            return root == null || reader.IsStartElement(root.ElementName, root.Namespace);
        }

        /// <summary>
        /// 	Called on handling <see cref = "OpenDocument" /> after <see cref = "IDocument.FileName" /> has been 
        /// 	set to a new name but before the <see cref = "FileChanged" /> event is raised.
        /// </summary>
        /// <param name = "fileName">
        /// 	Name of the file to be opened.
        /// </param>
        /// <param name = "readOnly">
        /// 	If <see langword = "true" />, the document will be opened in a read
        /// 	-only state, i.e. the <see cref = "DocumentBase.IsReadOnly" />
        /// 	property is set to <see langword = "true" />. If <see langword = "false" />,
        /// 	the document will be opened in read-write state unless there are platform
        /// 	issues to prevent read-write access.
        /// </param>
        /// <param name = "loadOnDemand">
        /// 	Indicates whether the platform will read all content from the 
        /// 	<paramref 
        /// 		name = "fileName" />
        /// 	 during this call or if it will wait until its needed.
        /// 	If <see langword = "true" />, changes made to the underlying
        /// 	<paramref 
        /// 		name = "fileName" />
        /// 	  might cause problems accessing the document and the value of <paramref name="readOnly" /> will not be respected. 	
        /// 	If this parameter is set to <see
        /// 		langword = "false" />,
        /// 	two possibilities exist:
        /// 	<list type = "number">
        /// 		<item>
        /// 			<description>
        /// 				Calling <see 
        /// 					cref = "OpenCore" />
        /// 				 can take a long time because <see cref = "IDocument" /> implementations are free
        /// 				to read all content from <paramref name="fileName" /> during this call.
        /// 				The document may become unusable by the application if changes in the underlying document or annother application instance
        /// 				invalidate the portion of the work that has not been read yet.
        /// 			</description>
        /// 		</item>
        /// 		<item>
        /// 			<description>
        /// 				Calling <see 
        /// 					cref = "OpenCore" />
        /// 				 can be fast because <see cref = "IDocument" /> implementations can defer reading the content
        /// 				until it is accessed.
        /// 			</description>
        /// 		</item>
        /// 	</list>
        /// </param>
        /// <exception cref = "ArgumentException">
        /// 	<paramref name="fileName" /> is a zero-length <see cref="String" />, contains only white space, or
        /// 	contains one or more invalid characters.
        /// </exception>
        /// <exception cref = "ArgumentNullException">
        /// 	<paramref name="fileName" /> is <see langword = "null" />.
        /// </exception>
        protected override void OpenCore(string fileName, bool readOnly, bool loadOnDemand)
        {
            var fileInfo = new FileInfo(fileName);
            // A zero-length file is not read at all, and Data keeps its previous value.
            if (fileInfo.Length != 0)
            {
                var settings = new XmlReaderSettings();
                try
                {
                    // Validation uses the shared schema set. If loading it throws, fresh settings
                    // without validation replace the partly configured ones, so the file is still
                    // read.
                    SchemaManager.Instance.EnsureSchemasLoaded();
                    settings.Schemas = SchemaManager.Instance.SchemaSet;
                    settings.ValidationType = ValidationType.Schema;
                }
                catch (Exception)
                {
                    settings = new XmlReaderSettings();
                }
                // These apply to both the validating and the fallback settings, so
                // OpenCore(XmlReader) sees only elements, attributes and text.
                settings.IgnoreComments = true;
                settings.IgnoreProcessingInstructions = true;
                settings.IgnoreWhitespace = true;
                using (XmlReader reader = XmlReader.Create(fileName, settings))
                {
                    // OpenCore(XmlReader) expects the reader on the root element, just as
                    // CanOpenCore(XmlReader) did.
                    reader.MoveToContent();
                    try
                    {
                        // Going through the Data setter raises the change notifications for the
                        // newly read object.
                        Data = OpenCore(reader);
                    }
                    catch (XmlException xmlException)
                    {
                        // XML errors are rethrown with the file name, line and column prefixed,
                        // and the original is kept as the inner exception. Other exceptions, such
                        // as the ArgumentException from a derived OpenCore, pass through
                        // unchanged.
                        string message = AugmentErrorMessageWithSourceInfo(xmlException.Message, fileInfo.Name,
                                                                           xmlException.LineNumber,
                                                                           xmlException.LinePosition);
                        throw new XmlException(message, xmlException, xmlException.LineNumber,
                                               xmlException.LinePosition);
                    }
                    catch (System.Xml.Schema.XmlSchemaValidationException xmlSchemaValidationException)
                    {
                        // Schema validation errors need their own handler because
                        // XmlSchemaValidationException does not derive from XmlException; they are
                        // rewrapped the same way.
                        string message = AugmentErrorMessageWithSourceInfo(xmlSchemaValidationException.Message,
                                                                           fileInfo.Name,
                                                                           xmlSchemaValidationException.LineNumber,
                                                                           xmlSchemaValidationException.LinePosition);
                        throw new System.Xml.Schema.XmlSchemaValidationException(message, xmlSchemaValidationException,
                                                                      xmlSchemaValidationException.LineNumber,
                                                                      xmlSchemaValidationException.LinePosition);
                    }
                }
            }
        }

        /// <summary>
        /// 	Adds source file information to an error message reported
        /// 	by a validating parser.
        /// </summary>
        /// <param name = "msg">
        /// 	The message.
        /// </param>
        /// <param name = "file">
        /// 	The file.
        /// </param>
        /// <param name = "line">
        /// 	The line.
        /// </param>
        /// <param name = "col">
        /// 	The col.
        /// </param>
        /// <returns>
        /// 	The message prefixed with the file name, line and column.
        /// </returns>
        [NotNull]
        private static string AugmentErrorMessageWithSourceInfo(string msg, string file, int line, int col)
        {
            var result = new StringBuilder("Error in file ");
            result.Append(file);
            result.Append(", line ").Append(line);
            result.Append(", column ").Append(col);
            result.Append(":");
            result.AppendLine();
            result.Append(msg);
            return result.ToString();
        }

        /// <summary>
        /// 	Called by <see cref = "OpenCore" /> after it has determined that the call will
        /// 	succeed.
        /// </summary>
        /// <param name = "reader">
        /// 	An <see cref = "XmlReader" />
        /// 	 that gives access to the document's content.
        /// </param>
        /// <returns></returns>
        protected virtual T OpenCore(XmlReader reader)
        {
            var data = (T)Activator.CreateInstance(typeof(T), true);
            data.ReadXml(reader);
            return data;
        }

        /// <summary>
        /// 	Called when the value of the <see
        /// 		cref = "XmlSerializableDocument{T}.Data" />
        /// 	 property has changed.
        /// </summary>
        /// <param name = "oldValue">
        /// 	The old value.
        /// </param>
        /// <param name = "newValue">
        /// 	The new value.
        /// </param>
        protected virtual void OnDataChanged(T oldValue, T newValue)
        {
        }
    }
}
