/*
 * Weak event manager for DocumentDependencyContainer.DocumentChanged, so listeners get the event
 * without the container holding strong references to them. One manager instance is registered with
 * WPF on first use, and AddListener and RemoveListener go through it. WPF calls StartListening
 * when a source gets its first listener and StopListening when it loses its last one. Each raised
 * event is forwarded to the live listeners through DeliverEvent, and DocumentChangedEventArgs
 * carries the previous and the new document.
 */
using System;
using System.Windows;
using Zenlelio.Micro.Document;

namespace Zenlelio.Micro.Processing.ViewModels
{
    public sealed class DocumentChangedEventManager : WeakEventManager
    {
        private DocumentChangedEventManager()
        {
        }
        #region Private Fields

        private static readonly object lockObject = new object();

        #endregion

        #region Private Properties

        /// <summary>
        /// Returns the registered manager, creating and registering it under the lock on first
        /// access, so two threads cannot register different instances.
        /// </summary>
        private static DocumentChangedEventManager CurrentManager
        {
            get
            {
                Type managerType = typeof(DocumentChangedEventManager);
                DocumentChangedEventManager thisCurrentManager;

                // Lock for thread safety
                lock (lockObject)
                {
                    // Get the assigned WeakEventManager for the type managerType
                    thisCurrentManager = (DocumentChangedEventManager)WeakEventManager.GetCurrentManager(managerType);

                    // In case no existing DocumentChangedEventManager was found, create a new one.
                    if (thisCurrentManager == null) 
                    {
                        thisCurrentManager = new DocumentChangedEventManager();
                        WeakEventManager.SetCurrentManager(managerType, thisCurrentManager);
                    }
                }
                return thisCurrentManager;
            }
        }
        #endregion

        public static void AddListener(DocumentDependencyContainer source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedAddListener(source, listener);
        }

        public static void RemoveListener(DocumentDependencyContainer source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedRemoveListener(source, listener);
        }

        /// <summary>
        /// The cast relies on sources being DocumentDependencyContainer, which the parameter type
        /// of AddListener ensures.
        /// </summary>
        protected override void StartListening(Object source)
        {
            ((DocumentDependencyContainer)source).DocumentChanged += OnDocumentChanged;
        }

        protected override void StopListening(Object source)
        {
            ((DocumentDependencyContainer)source).DocumentChanged -= OnDocumentChanged;
        }

        /// <summary>
        /// DeliverEvent passes the same arguments object to every still-alive listener registered
        /// for this sender.
        /// </summary>
        private void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            DeliverEvent(sender, e);
        }
    }

    public class DocumentChangedEventArgs : EventArgs
    {
        public DocumentChangedEventArgs(DocumentBase oldValue, DocumentBase newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public DocumentBase OldValue { get; set; }
        public DocumentBase NewValue { get; set; }
    }
}
