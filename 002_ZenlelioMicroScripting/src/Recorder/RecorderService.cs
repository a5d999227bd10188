/*
 * Turns user-interface actions into script text while a recording session runs. A lazily created
 * single RecorderService owns the output target. That target is held weakly so a closed script
 * editor can be collected, and it falls back to a built-in editor that shows each text in a
 * message box. RecordAction passes each action through the code generator, Python unless another
 * is set, and appends the result to the editor. StartRecording and StopRecording flip the
 * recording flag, notify listeners and bracket the output with marker lines, and while the flag is
 * set the service vetoes application shutdown.
 */
namespace Zenlelio.Micro.Scripting.Recorder
{
    using System;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.InteropServices;
    using Zenlelio.Micro.Application;
    using Zenlelio.Micro.Controls;
    using Zenlelio.Micro.Document;
    using Zenlelio.Micro.Interfaces;
    using Zenlelio.Micro.Reflection;

    #region VariableHelper class
    /// <summary>
    /// Holds the name, the type and the value of a variable.
    /// </summary>
    class VariableHelper
    {
        // Fields
        private string itemName;
        private string itemType;
        private object item;

        /// <summary>
        /// Stores the arguments as given without any checks, so a null name, type or item is kept
        /// as is; all three can be replaced later through the properties below.
        /// </summary>
        public VariableHelper(string name, string type, object item)
        {
            itemName = name;
            itemType = type;
            this.item = item;
        }

        public string ItemType { get { return itemType; } set { itemType = value; } }

        public string ItemName { get { return itemName; } set { itemName= value; } }

        public object Item { get { return item; } set { item = value; } }

    }
    #endregion

    /// <summary>
    /// RecorderService allows to convert processes into executable code. This process collects all actions and behaviors,
    /// caused by user interface, and writes these actions as code into a script editor window.
    /// </summary>
    [RegisterService(typeof(IRecorderService))]
    [ComVisible(false)]
    public class RecorderService : IRecorderService
    {
        #region TestEditor class
        /// <summary>
        /// One IScriptEditor is needed for working the RecorderService. Therefore this helper class is used here as default.
        /// </summary>
        private class TestEditor : IScriptEditor
        {
            // Methods
            public void AppendText(string text)
            {
                // Shows each appended text in its own message box, so every generated code block
                // or marker line pops up a dialog when no real editor has been assigned.
                ExtendedMessageBox.Show(text);
            }
        }
        #endregion


        /// <summary>
        /// An instance of this class is created, when this Singleton class is instantiated (Singleton Design Pattern).
        /// Normally it is not used, because setting via Editor property is preferred.
        /// </summary>
        private TestEditor defaultEditor;

        /// <summary>
        /// Editor is the place where recorded data are written as Python script.
        /// </summary>
        private WeakReference currentEditor;

        /// <summary>
        ///  Is needed for converting actions of user interactions into code. It is used for registering as event handler.
        /// </summary>
        private ICodeGenerator codeGenerator;

        /// <summary>
        /// Status of test recording. Property 'IsRecording' is related to this field.
        /// </summary>
        private bool isRecording = false;

        /// <summary>
        /// Private constructor for Singleton class.
        /// </summary>
        private RecorderService()
        {
            // Creates default editor
            this.defaultEditor = new TestEditor();
            // The weak reference lets a script editor assigned through Editor be garbage-collected
            // once its owner drops it, while the defaultEditor field keeps the fallback strongly
            // referenced so it stays alive for the life of the service.
            this.currentEditor = new WeakReference(this.defaultEditor);
            // Registers event delegate. Event is nessesary to detect closing of application.

            ApplicationContext.Current.OnClosing += new System.ComponentModel.CancelEventHandler(OnApplicationClosing);
        }

       /// <summary>
       /// RecordingStatusChanged event that occurs when recording was started or stopped.
       /// </summary>
       public event EventHandler RecordingStatusChanged;

        /// <summary>
        /// Lazy initialised singleton instance
        /// </summary>
        private static readonly Lazy<RecorderService> Lazy = new Lazy<RecorderService>(() => { return new RecorderService(); });

        /// <summary>
        /// Provides access to the RecorderService singleton.
        /// </summary>
        public static RecorderService Instance
        {
            // Lazy<T> in its default thread-safe mode runs the private constructor at most once,
            // on the first read; that first read therefore also subscribes to
            // ApplicationContext.Current.OnClosing, so ApplicationContext.Current must already
            // exist at that moment.
            get { return Lazy.Value; }
        }

        /// <summary>s
        /// Detects recording status of ZEN test recorder.
        /// </summary>
        public bool IsRecording
        {
            // Only StartRecording and StopRecording change the flag, and OnApplicationClosing
            // reads it to decide whether to block shutdown.
            get { return this.isRecording; }
        }

        /// <summary>
        /// Nessesary for exchanging PhP editor with C# editor. Write only!
        /// </summary>
        public IScriptEditor Editor
        {
            private get
            {
                // When the assigned editor has been collected, the target is reset to the strongly
                // held default, so reads fall back to the message box editor instead of returning
                // a collected object.
                if (!this.currentEditor.IsAlive)
                {
                    this.currentEditor.Target = this.defaultEditor;
                }
                return this.currentEditor.Target as IScriptEditor;
            }
            set
            {
                // Null is ignored, so the current editor cannot be cleared by assigning null; it
                // stays in place until another editor replaces it or it is collected, after which
                // the getter restores the default.
                if (value != null)
                {
                    this.currentEditor.Target = value;
                }
            }
        }

        /// <summary>
        /// Provides a code generator, a python code generator by default. Write only!
        /// </summary>
        public ICodeGenerator CodeGenerator
        {
            private get
            {
                // Created on first read and then cached, so a null assigned through the setter is
                // replaced by a new PythonGenerator on the next read.
                if (this.codeGenerator == null)
                {
                    this.codeGenerator = new PythonGenerator();
                }
                return this.codeGenerator;
            }

            set
            {
                this.codeGenerator = value;
            }
        }

        /// <summary>
        /// Converts actions into code.
        /// </summary>
        /// <param name="action">RecordedAction instance.</param>
        public void RecordAction(RecordedAction action)
        {
            // IsRecording is not consulted here, so code is generated and appended whenever this
            // is called; null or empty generated code is dropped, and the text is appended exactly
            // as generated, so any line breaks between entries must come from the generator.
            string code = this.CodeGenerator.GenerateCode(action);
            if (this.Editor != null && !string.IsNullOrEmpty(code))
            {
                this.Editor.AppendText(code);
            }
        }

        /// <summary>
        /// Start recording.
        /// </summary>
        public void StartRecording()
        {
            // The flag is set before listeners are raised so that handlers already see IsRecording
            // as true.
            this.isRecording = true;
            if (this.RecordingStatusChanged != null)
            {
                this.RecordingStatusChanged(this, null);
                // The header is written only inside the subscriber check, so with no
                // RecordingStatusChanged handler attached the recording starts without a marker
                // line; the header ends with a newline so the first recorded code starts on its
                // own line.
                if (this.Editor != null)
                {
                    this.Editor.AppendText("# *************** Recorded Code Block ***************" + Environment.NewLine);
                }
            }
        }

        /// <summary>
        /// Stop recording.
        /// </summary>
        public void StopRecording()
        {
            // Mirrors StartRecording: the flag is cleared before listeners run, and the closing
            // marker is likewise written only when a handler is attached.
            this.isRecording = false;
            if (this.RecordingStatusChanged != null)
            {
                this.RecordingStatusChanged(this, null);
                if (this.Editor != null)
                {
                    // Like the start marker, a newline is appended, so any text written after
                    // it starts on its own line.
                    this.Editor.AppendText("# *************** End of Code Block *****************" + Environment.NewLine);
                }
            }
        }

        /// <summary>
        /// Implements a NotifyCollectionChangedEventHandler delegate that will be registered with all elements of the collection,
        /// if all elements, e.g. AOIs, are INotifyCollectionChanged instances.
        /// </summary>
        /// <param name="sender">Sender of collection changed event.</param>
        /// <param name="e">Arguments which containes type of event like Add, Remove (Delete) or Replace.</param>
        private void NotifyCollectionChanged_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Implements a global PropertyChangedEventHandler delegate that will be registered with all documents collection instances.
        /// For example Images or Experiments.
        /// </summary>
        /// <param name="sender">Sender of collection changed event.</param>
        /// <param name="e">Arguments which containes sender name plus a status name like "CurrentItem".</param>
        private void NotifyPropertyChanged_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A new current document is in collection
            if (e.PropertyName == "CurrentItem")
            {
                // Only document collections are handled; any other sender reporting a CurrentItem
                // change is ignored.
                IDocumentCollection container = sender as IDocumentCollection;
                if (container != null)
                {
                    // For all documents from a category. Could be Experiments, Images, etc.
                    foreach (DocumentBase doc in container)
                    {
                        // Walks every document in the collection so the Saved handler ends up on
                        // the new current item and is removed from all others, including the
                        // previous current item.
                        if (container.CurrentItem != doc)
                        {
                            doc.Saved -= this.CurrentItem_Saved;
                        }
                        else
                        {
                            doc.Saved += this.CurrentItem_Saved;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Will be called as CurrentItem_Saved event if an item like an image was saved.
        /// </summary>
        /// <param name="sender">Sender is a collection category like Images or Scenes.</param>
        /// <param name="e">e.Document contains the saved item.</param>
        private void CurrentItem_Saved(object sender, DocumentSaveEventArgs e)
        {
        }


        /// <summary>
        /// Registers all nessesary event handlers as oftenas needed without risk but with better performance.
        /// </summary>
        private void RegisterEventHandlers()
        {
            // Investigate documents access to all scenes and get a link to scene collection.
            foreach (INotifyCollectionChanged documents in Zenlelio.Micro.ApplicationDocumentManager.Instance.Categories) 
            {
                // Registering event handler for changes in collection.
                documents.CollectionChanged += this.NotifyCollectionChanged_CollectionChanged;

                // Registering event handler for current images.
                IDocumentCollection collection = documents as IDocumentCollection;
                if (collection.CurrentItem != null)
                {
                    collection.CurrentItem.Saved += this.CurrentItem_Saved;
                }

                // Registering event handler for current property events (new current image).
                INotifyPropertyChanged propertyChanged = documents as INotifyPropertyChanged;
                propertyChanged.PropertyChanged += this.NotifyPropertyChanged_PropertyChanged;
            }
        }
        
        /// <summary>
        /// Unregisters all nessesary event handlers as oftenas needed without risk but with better performance.
        /// </summary>
        private void UnregisterEventHandlers()
        {
            // Investigate documents access to all scenes and get a link to scene collection.
            foreach (INotifyCollectionChanged documents in Zenlelio.Micro.ApplicationDocumentManager.Instance.Categories)
            {
                // Unregister event handler.
                documents.CollectionChanged -= this.NotifyCollectionChanged_CollectionChanged;

                // Unregister event handler for current images.
                IDocumentCollection collection = documents as IDocumentCollection;
                foreach (DocumentBase doc in collection)
                {
                    doc.Saved -= this.CurrentItem_Saved;
                }

                // Unregister event handler for current property events (new current image).
                INotifyPropertyChanged propertyChanged = documents as INotifyPropertyChanged;
                propertyChanged.PropertyChanged -= this.NotifyPropertyChanged_PropertyChanged;
            }
        }

        /// <summary>
        /// Cancel closing of main window/application if any recording is active.
        /// </summary>
        /// <param name="sender">Sender of event.</param>
        /// <param name="e">Arguments for the cancel event and sender.</param>
        private void OnApplicationClosing(object sender, CancelEventArgs e)
        {
            // While recording is active, a closing request is cancelled after a message box, so
            // StopRecording must run before the application can close; when not recording, the
            // event arguments are left untouched and closing proceeds.
            if (this.IsRecording)
            {
                // Show a Message Box here that recording must be stopped before the programm can be closed.
                ExtendedMessageBox.Show(System.Windows.Application.Current.MainWindow, 
                Localizer.Instance.GetString("ScriptIDEControl_MessageTextClosingZEN", 
                                          "Stop the Macro Recorder before closing the ZEN application."),
                ApplicationInfo.Instance.Title,
                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);

                // Don't close the application
                e.Cancel = true;
            }
        }
    }
}
