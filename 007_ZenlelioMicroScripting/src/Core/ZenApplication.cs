/*
 * Gives scripts one entry object that hands out lazily created helper objects and wraps document
 * loading and saving, window and wizard display, macro runs, user pauses and timed waits. Loading
 * and saving expand a bare file name into the application-data folder. They then either ask the
 * user through an InteractiveScriptingProvider request, whose ReturnValue carries the chosen
 * names, or use the name as given. Loaders look in Documents first and reuse a document already
 * open under that file name. Documents is kept in step with the container area by a subscription
 * made on its first use, and Wait shares finishedEvent with the timer callback that ends it.
 */
namespace Zenlelio.Micro.Scripting.Core
{
    using System;
    using System.Collections.Specialized;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Timers;
    using System.Windows;

    using Microsoft.Win32;

    using Zenlelio.Micro;
    using Zenlelio.Micro.Application;
    using Zenlelio.Micro.Data;
    using Zenlelio.Micro.Document;
    using CyriTix;
    using Zenlelio.Micro.Scripting;
    using Zenlelio.Micro.Scripting.Enumerations;
    using Zenlelio.Micro.Utilities;
    using DocumentContainerArea = Zenlelio.Micro.Application.DocumentContainerArea;

    /// <summary>
    /// The main object of the <see cref="ZenApplication"/> that supports other functionalities.
    /// <example>
    /// This example shows how to use the interface to create and save an image.
    /// <code>
    /// ZenImage image = new ZenImage();
    /// image.Create("test01", 512, 512);
    /// Zen.Application.Documents.Add(image);
    /// Zen.Application.Environment.AddTag("TAG1", "123456");
    /// Zen.Application.Environment.AddTag("TAG2", "NewYork");
    /// Zen.Application.Environment.Protocol("Save image to {ApplicationData}data\\image_test01.czi");
    /// Zen.Application.Save(image, "image_test01.czi");
    /// </code>
    /// </example>
    /// </summary>
    public class ZenApplication : StandardOleMarshalObject
    {
        /// <summary>
        /// The source to recept progress events like start and stop.
        /// </summary>
        private ManualResetEvent finishedEvent;

        /// <summary>  
        /// Object of the <see cref="ZenWorkspaces"/> class
        /// </summary>
        private ZenWorkspaces workspaces;

        /// <summary>  
        /// Object of the <see cref="ZenDocuments"/> interface
        /// </summary>
        private ZenDocuments documents;

        /// <summary>  
        /// Object of the <see cref="DocumentViews"/> interface
        /// </summary>
        private ZenDocumentViews documentViews;

        /// <summary>  
        /// Object of the <see cref="ZenEnvironment"/> interface
        /// </summary>
        private ZenEnvironment environment;

        /// <summary>  
        /// Object of the <see cref="ZenProgressInfo"/> interface
        /// </summary>
        private ZenProgressInfo progressInfo;

        /// <summary>  
        /// Object of the <see cref="ZenHardwareSettings"/> interface
        /// </summary>
        private ZenHardwareSettings hardwareSettings;

        // =============================================
        // Public properties
        /// <summary>
        /// Gets the Workspace collection.
        /// </summary>
        public ZenWorkspaces Workspaces
        {
            // Each of these lazily built helpers is created on first read, and every later read of
            // this object returns that same instance.
            get
            {
                if (this.workspaces == null)
                {
                    this.workspaces = new ZenWorkspaces();
                }

                return this.workspaces;
            }
        }

        /// <summary>
        /// Gets the Views object.
        /// </summary>
        public ZenDocumentViews DocumentViews
        {
            get
            {
                if (this.documentViews == null)
                {
                    this.documentViews = new ZenDocumentViews();
                }

                return this.documentViews;
            }
        }

        /// <summary>
        /// Gets the Environment object. 
        /// It considers all environments variables.
        /// </summary>
        public ZenEnvironment Environment
        {
            get
            {
                if (this.environment == null)
                {
                    this.environment = new ZenEnvironment();
                }

                return this.environment;
            }
        }

        /// <summary>
        /// Gets the script API accessing documents.
        /// </summary>
        public ZenDocuments Documents
        {
            get
            {
                // First access builds the list, subscribes to the container area so that every
                // later open or close rebuilds it, and fills it once here; without this Refresh
                // the list would stay empty until the next change in the area.
                if (this.documents == null)
                {
                    this.documents = new ZenDocuments();
                    DocumentContainerArea.Instance.CollectionChanged += this.OnDocumentContainerAreaCollectionChanged;
                    this.documents.Refresh();
                }

                return this.documents;
            }
        }

        /// <summary>
        /// Load an image.
        /// </summary>
        /// <returns>
        /// Returns a <see cref="ZenImage"/> object.
        /// </returns>
        public ZenImage LoadImage()
        {
            // Passes an empty name with interactive set, so the user picks the file in the open
            // dialog; cancelling yields null.
            ZenImage image = null;

            // Handle the filename:
            image = this.LoadImage(string.Empty, true);

            return image;
        }

        /// <summary>
        /// Load an image.
        /// </summary>
        /// <param name="fileName">
        /// Filename to an existing image in the local file system.
        /// </param>
        /// <returns>
        /// Returns a <see cref="ZenImage"/> object.
        /// </returns>
        public ZenImage LoadImage(string fileName)
        {
            // Non-interactive: the expanded name is used directly, and null comes back when
            // loading fails.
            ZenImage image = null;

            // Handle the filename:
            image = this.LoadImage(fileName, false);

            return image;
        }

        /// <summary>
        /// Load an image.
        /// </summary>
        /// <param name="fileName">Filename to an existing image in the local file system.
        /// </param>
        /// <param name="interactive">If true shows the file open dialog.
        /// </param>
        /// <returns>Loaded <see cref="ZenImage"/> object. If canceled returns null.
        /// </returns>
        public ZenImage LoadImage(string fileName, bool interactive)
        {
            ZenImage image = null;

            // Handle the filename:
            if (!string.IsNullOrEmpty(fileName))
            {
                // A name without a directory part is placed in the application-data folder: for
                // "cells.czi" GetDirectoryName returns an empty string and the result is that
                // folder joined with "cells.czi", while "D:\scans\cells.czi" keeps its own
                // directory. The expanded form is what GetByFileName compares against, so a bare
                // name only finds an open document whose stored path lies in that folder.
                string directoryName = Path.GetDirectoryName(fileName);
                if (string.IsNullOrEmpty(directoryName))
                {
                    fileName = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.ApplicationData), fileName);
                }
            }

            // In interactive mode the expanded name is only handed to the dialog request; the file
            // actually opened comes from the user's choice.
            if (interactive)
            {
                InteractiveScriptingRequest request = new InteractiveScriptingRequest("LoadImage", "ShowDocumentOpenDialog", Localizer.Instance.GetString("Image_Open", "Open"), FileTypeGroups.Images, fileName, false);
                InteractiveScriptingProvider.Instance.ProcessRequest(request);
                // ReturnValue is read as a string array; a cancelled dialog or any other return
                // type leaves the array null, so the method falls through and returns null.
                string[] fileNames = request.ReturnValue as string[];
                if (fileNames != null && fileNames.Length > 0)
                {
                    // Every selected file is opened in turn, but image is overwritten on each
                    // pass, so with three files chosen the caller gets the third; any file that
                    // fails to load ends the whole call with null, even if earlier files loaded.
                    foreach (string file in fileNames)
                    {
                        // Check if document is already open in the current application environment
                        ZenImage existingImageDocument = this.Documents.GetByFileName(file) as ZenImage;
                        // An already open document with the same file name is reused as is; only a
                        // document not found in the list is loaded fresh, and that new wrapper is
                        // not added to the display here.
                        if (existingImageDocument == null)
                        {
                            // Handle the one image:
                            existingImageDocument = new ZenImage();
                            if (!existingImageDocument.Load(file))
                            {
                                // loading error
                                return null;
                            }
                        }

                        image = existingImageDocument;
                    }
                }
            }
            else
            {
                // Same reuse-or-load step as the dialog branch, applied to the single expanded
                // name; a failed Load gives null rather than an exception from here.
                ZenImage existingImageDocument = this.Documents.GetByFileName(fileName) as ZenImage;
                if (existingImageDocument == null)
                {
                    // Handle the one image:
                    existingImageDocument = new ZenImage();
                    if (!existingImageDocument.Load(fileName))
                    {
                        // loading error
                        return null;
                    }
                }

                image = existingImageDocument;
            }

            return image;
        }

        /// <summary>
        /// Load a table.
        /// </summary>
        /// <param name="fileName">Filename to an existing image in the local file system.
        /// </param>
        /// <param name="interactive">If true shows the file open dialog.
        /// </param>
        /// <returns>Loaded <see cref="ZenTable"/> object. If canceled returns null.
        /// </returns>
        public ZenTable LoadTable(string fileName, bool interactive)
        {
            ZenTable table = null;

            // Handle the filename:
            if (!string.IsNullOrEmpty(fileName))
            {
                // Same expansion as in LoadImage: a bare table file name is placed into the
                // application-data folder before lookup and loading.
                string directoryName = Path.GetDirectoryName(fileName);
                if (string.IsNullOrEmpty(directoryName))
                {
                    fileName = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.ApplicationData), fileName);
                }
            }

            if (interactive)
            {
                // The dialog is limited to the data file group instead of images; the rest of the
                // request mirrors LoadImage.
                InteractiveScriptingRequest request = new InteractiveScriptingRequest("LoadTable", "ShowDocumentOpenDialog", Localizer.Instance.GetString("Table_Open", "Open"), FileTypeGroups.Data, fileName, false);
                InteractiveScriptingProvider.Instance.ProcessRequest(request);
                string[] fileNames = request.ReturnValue as string[];
                if (fileNames != null && fileNames.Length > 0)
                {
                    // As with images, the last selected table is returned, and one failed load
                    // discards the whole result as null.
                    foreach (string file in fileNames)
                    {
                        // Check if document is already open in the current application environment
                        ZenTable existingDocument = this.Documents.GetByFileName(file) as ZenTable;
                        if (existingDocument == null)
                        {
                            // Handle the one table:
                            existingDocument = new ZenTable();
                            if (!existingDocument.Load(file))
                            {
                                // loading error
                                return null;
                            }
                        }

                        table = existingDocument;
                    }
                }
            }
            else
            {
                // A table already open under this exact file name is returned without reloading.
                ZenTable existingDocument = this.Documents.GetByFileName(fileName) as ZenTable;
                if (existingDocument == null)
                {
                    // Handle the one table:
                    existingDocument = new ZenTable();
                    if (!existingDocument.Load(fileName))
                    {
                        // loading error
                        return null;
                    }
                }

                table = existingDocument;
            }

            return table;
        }

        /// <summary>
        /// Load a table.
        /// </summary>
        /// <param name="fileName">Filename to an existing image in the local file system.
        /// </param>
        /// <returns>Loaded <see cref="ZenTable"/> object. If failed, returns null.
        /// </returns>
        public ZenTable LoadTable(string fileName)
        {
            // Non-interactive shortcut: no dialog, null when the table cannot be loaded.
            ZenTable table = null;

            // Handle the filename:
            table = this.LoadTable(fileName, false);

            return table;
        }

        /// <summary>
        /// Load a table.
        /// </summary>
        /// <returns>Loaded <see cref="ZenTable"/> object. If canceled shows file open dialog and returns null.
        /// </returns>
        public ZenTable LoadTable()
        {
            // Dialog-only shortcut with no suggested name; returns null when the user cancels.
            ZenTable table = null;

            // Handle the filename:
            table = this.LoadTable(string.Empty, true);

            return table;
        }

        /// <summary>
        /// Save the given document with a new file name. If allowed shows the open dialog.
        /// </summary>
        /// <param name="document">Document</param>
        /// <param name="fileName">Filename</param>
        /// <param name="interactive">If true shows the dialog.</param>
        /// <returns>true if saved.</returns>
        public bool Save(ZenDocument document, string fileName, bool interactive)
        {
            //// check if document is loaded
            if (document.Core.IsDisposed)
            {
                // Reading Core already tries to reload a disposed document that still has a file
                // name, so this exit is taken only when the core is still disposed afterwards; a
                // null document or a null core throws on that read instead.
                return false;
            }

            // handle the filename
            if (!string.IsNullOrEmpty(fileName))
            {
                // Bare names are expanded into the application-data folder exactly as the loaders
                // do, so a document saved as "a.czi" can later be loaded again as "a.czi".
                string directoryName = Path.GetDirectoryName(fileName);
                if (string.IsNullOrEmpty(directoryName))
                {
                    fileName = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.ApplicationData), fileName);
                }
            }

            // data type to filter
            string fileTypeGroups = FileTypeGroups.Images;
            // Tables get the data file group in the dialog filter; every other document type,
            // plain ZenDocument included, is offered the image group.
            if (document is ZenTable)
            {
                fileTypeGroups = FileTypeGroups.Data;
            }

            if (interactive)
            {
                // The expanded name is only a suggestion to the save dialog; the path the user
                // confirms replaces it before saving.
                InteractiveScriptingRequest request = new InteractiveScriptingRequest("LoadImage", "ShowDocumentSaveDialog", Localizer.Instance.GetString("Save", "Save"), fileTypeGroups, fileName);
                InteractiveScriptingProvider.Instance.ProcessRequest(request);
                fileName = request.ReturnValue as string;
                // An empty or non-string ReturnValue is treated as cancellation and reported as
                // false, not as an error.
                if (string.IsNullOrEmpty(fileName))
                {
                    // no error but user cancel
                    return false;
                }

                // save
                document.Core.SaveAs(fileName);
                // True is returned once SaveAs returns; any exception it raises reaches the script
                // instead of a false result.
                return true;
            }
            else
            {
                // save
                document.Core.SaveAs(fileName);
                // The direct branch goes straight to SaveAs with the expanded name and has no
                // cancel path, so it only reports true.
                return true;
            }
        }

        /// <summary>
        /// Save the given document with a new file name. If allowed shows the open dialog.
        /// </summary>
        /// <param name="document">Document</param>
        /// <param name="fileName">Filename</param>
        /// <param name="compressionQuality">Compression Quality</param>
        /// <returns>true if saved.</returns>
        public bool Save(ZenDocument document, string fileName, int compressionQuality)
        {
            // Only images use compressionQuality, through ZenImage.Save; any other document
            // ignores the value and goes through the plain non-interactive save.
            ZenImage image = document as ZenImage;
            if (image != null)
            {
                // Save image with specified quality
                return image.Save(fileName, compressionQuality);
            }
            else
            {
                // Save regular
                return this.Save(document, fileName);
            }
        }

        /// <summary>
        /// Save the given document with a new file name. If allowed shows the open dialog.
        /// </summary>
        /// <param name="document">Document</param>
        /// <param name="fileName">Filename</param>
        /// <param name="compressionQuality">Compression Quality</param>
        /// <param name="compressionMode">Save Compression Mode</param>
        /// <returns>true if saved.</returns>
        public bool Save(ZenDocument document, string fileName, int compressionQuality, ZenSaveCompressionMode compressionMode)
        {
            // Same split as the overload above, with the compression mode also passed to images
            // only.
            ZenImage image = document as ZenImage;
            if (image != null)
            {
                // Save image with specified quality
                return image.Save(fileName, compressionQuality, compressionMode);
            }
            else
            {
                // Save regular
                return this.Save(document, fileName);
            }
        }

        /// <summary>
        /// Save the given document with a new file name. If allowed shows the open dialog.
        /// </summary>
        /// <param name="document">Document</param>
        /// <param name="fileName">Filename</param>
        /// <returns>true if saved.</returns>
        public bool Save(ZenDocument document, string fileName)
        {
            // Non-interactive form of the main save: name expansion and SaveAs, no dialog.
            return this.Save(document, fileName, false);
        }

        /// <summary>
        /// Save the given document with a new file name. If allowed shows the open dialog.
        /// </summary>
        /// <param name="document">Document</param>
        /// <returns>true if saved.</returns>
        public bool Save(ZenDocument document)
        {
            // document is not empty! save it
            if (document.Core.FileInfo != null)
            {
                // if no new document -> save
                document.Core.Save();
                // A document with file information is written back to its own location and
                // reported as true; one without it goes to the interactive save with no suggested
                // name, where cancelling returns false.
                return true;
            }
            else
            { 
                // the document is empty so save as
                return this.Save(document, string.Empty, true);
            }
        }

        /// <summary>
        /// Show the user interface of a window.
        /// </summary>
        /// <param name="windowName">Scripting.Enumerations.ApplicationWindows to be shown</param>
        public void ShowWindow(string windowName)
        {
            // The name goes to ApplicationContext unchanged; no check is made here that it names a
            // known window.
            ApplicationContext.ShowWindow(windowName);
        }

        /// <summary>
        /// Show the user interface of a window.
        /// </summary>
        /// <param name="applicationWindow">Scripting.Enumerations.ApplicationWindows to be shown</param>
        public void ShowWindow(ZenApplicationWindows applicationWindow)
        {
            // The enum member's name is what gets passed, so member names must match the window
            // names the string overload accepts.
            ApplicationContext.ShowWindow(applicationWindow.ToString());
        }

        /// <summary>
        /// Show the user interface of a wizard.
        /// </summary>
        /// <param name="wizardName">Scripting.Enumerations.ApplicationWizard to be shown</param>
        public void ShowWizard(string wizardName)
        {
            ApplicationContext.Current.ShowWizard(wizardName);
        }

        /// <summary>
        /// Show the user interface of a wizard.
        /// </summary>
        /// <param name="wizard">Scripting.Enumerations.ApplicationWizard to be shown</param>
        public void ShowWizard(ZenApplicationWizard wizard)
        {
            // As with windows, the wizard is chosen by the enum member's name.
            ApplicationContext.Current.ShowWizard(wizard.ToString());
        }

        /// <summary>
        /// Gets the progress information.
        /// </summary>
        public ZenProgressInfo ProgressInfo
        {
            get
            {
                if (this.progressInfo == null)
                {
                    this.progressInfo = new ZenProgressInfo();
                }

                return this.progressInfo;
            }
        }

        /// <summary>
        /// Run Macro
        /// </summary>
        /// <param name="macroName">Name of the macro</param>
        /// <returns>Error string</returns>
        public string RunMacro(string macroName)
        {
            // The macro extension is appended only when the name does not already end with it;
            // EndsWith here is case- and culture-sensitive, so a differently cased extension gets
            // a second one appended. A null name throws here.
            if (!macroName.EndsWith(ScriptDocument.Extension))
            {
                macroName += ScriptDocument.Extension;
            }

            // A new collection is built and filled from the data files on every call, so a macro
            // saved since the last run is found without any cached state.
            ScriptDocumentCollection documents = new ScriptDocumentCollection();
            documents.RefreshFromFileInfos(documents.FindDataFiles());

            // Lookup uses the name including the extension; when nothing matches, a fixed message
            // string is returned instead of an exception.
            ScriptDocument document = documents.TryFindItemByName(macroName);
            if (document == null)
            {
                return "Macro not found";
            }
            else
            {
                // A new PythonRuntime executes the macro's text; "ok" means Execute returned no
                // ErrorMessage, otherwise that message's text is returned.
                PythonRuntime offlineRuntime = new PythonRuntime();
                Zenlelio.Micro.ScriptEditor.Debugging.ErrorMessage error = offlineRuntime.Execute(document.Text);
                if (error == null)
                {
                    return "ok";
                }
                else
                {
                    return error.Message;
                }
            }
        }

        /// <summary>
        /// Shows a message box and wait until the user pressed a button.
        /// </summary>
        /// <param name="text">The text of the message. 
        /// <para>Emoji emoticons are supported after converting to utf8. Just use an alt-x sequence like \1F603 shows a smily.</para>
        /// <para>Urls are shown as a hyperlink.</para>
        /// </param>
        public void Pause(string text)
        {
            // The request carries no source name, only the message text; the
            // InteractiveScriptingProvider decides how it is shown.
            InteractiveScriptingProvider.Instance.ProcessRequest(new InteractiveScriptingRequest(string.Empty, "ShowContinueMessageBox", text));
        }

        /// <summary>
        /// This method block the program for the given milliseconds.
        /// </summary>
        /// <param name="milliseconds">Time span in milliseconds.</param>
        public void Wait(int milliseconds)
        {
            // nothing to do
            if (milliseconds == 0)
            {
                // Zero returns at once; negative values are not caught here and fail when assigned
                // to Timer.Interval, which accepts only positive numbers.
                return;
            }

            // create event
            this.finishedEvent = new ManualResetEvent(false);
            // A fresh event for each call is stored in the shared field so that OnTimeElapsed can
            // signal it.
            this.finishedEvent.Reset();

            // start timer
            System.Timers.Timer timer = new System.Timers.Timer();
            // Example: Wait(500) sets a 500 ms interval; the first Elapsed sets the event and the
            // loop below ends on its next 10 ms poll, so the wait lasts about 500 ms plus up to
            // one poll.
            timer.Interval = milliseconds;
            timer.Elapsed += new ElapsedEventHandler(this.OnTimeElapsed);
            timer.Start();

            // waits for event
            while (!this.finishedEvent.WaitOne(10))
            {
                // Polling with a 10 ms timeout instead of one blocking WaitOne lets
                // DispatcherHelper.DoEvents run between polls on the calling thread.
                DispatcherHelper.DoEvents();
            }

            // Detaching with a new delegate instance works because delegate removal compares
            // target and method, not the delegate object.
            timer.Elapsed -= new ElapsedEventHandler(this.OnTimeElapsed);
            ManualResetEvent finished = this.finishedEvent;
            this.finishedEvent = null;
            finished.Dispose();

            // dispose timer
            timer.Dispose();
        }

        /// <summary>
        /// Notifys this instance that the time has been elapsed.
        /// </summary>
        /// <param name="sender">Timer</param>
        /// <param name="e">Empty arguments</param>
        private void OnTimeElapsed(object sender, ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread when no synchronizing
            // object is set, so this only signals the event and leaves the rest to the waiting
            // loop in Wait.
            this.finishedEvent.Set();
        }

        /// <summary>
        /// Called when the document container area is changed.
        /// <para>Wee need to synchronize the docuemntcontainer with ZenDocuments.</para>
        /// </summary>
        /// <param name="sender">The document container area as <see cref="DocumentContainerArea"/> class.</param>
        /// <param name="ea">The event arguments as <see cref="NotifyCollectionChangedEventArgs"/> class.</param>
        private void OnDocumentContainerAreaCollectionChanged(object sender, NotifyCollectionChangedEventArgs ea)
        {
            // Any add, remove or reset in the container area rebuilds the whole wrapper list, so
            // wrappers fetched before the change are replaced by new instances in Documents.
            this.documents.Refresh();
        }

        // =============================================
        // Public properties
        /// <summary>
        /// Gets the HardwareSettings object. 
        /// </summary>
        public ZenHardwareSettings HardwareSettings
        {
            get
            {
                if (this.hardwareSettings == null)
                {
                    // Built on first read like the other helpers above.
                    this.hardwareSettings = new ZenHardwareSettings();
                }

                return this.hardwareSettings;
            }
        }
    }
}
