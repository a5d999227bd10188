/*
 * Lets listeners subscribe to a DocumentBase's DataChanged event through weak references, using
 * the WPF WeakEventManager pattern. AddListener and RemoveListener go through the one manager
 * registered for the current dispatcher thread. The base class calls StartListening when a source
 * gets its first listener and StopListening when it loses its last one. Each DataChanged raise is
 * then passed on to the registered listeners by DeliverEvent.
 */
using System;
using System.Linq;
using System.Windows;

namespace Zenlelio.Micro.Document
{
    /// <summary>
    /// Weak event manager for the DataChanged event of <see cref="DocumentBase"/>.
    /// </summary>
    public sealed class DataChangedEventManager : WeakEventManager
    {
        #region Constructor & Destructor
        /// <summary>
        /// Private, so the only way to get an instance is CurrentManager, which also registers it
        /// with the base class.
        /// </summary>
        DataChangedEventManager()
        { 
            
        }
        #endregion

        #region Public Properties


        /// <summary>
        /// Get the <see cref="DataChangedEventManager"/> for the current thread.
        /// </summary>
        static DataChangedEventManager CurrentManager
        {
            get
            {
                Type managerType = typeof(DataChangedEventManager);

                DataChangedEventManager currentManager;

                // The lock keeps two callers from each creating and registering a separate manager
                // for the same thread.
                lock (lockObject)
                {
                    // GetCurrentManager returns the manager registered for the current thread's
                    // dispatcher, or null if none is registered yet.
                    currentManager = (DataChangedEventManager)WeakEventManager.GetCurrentManager(managerType);

                    if (currentManager == null)
                    {
                        currentManager = new DataChangedEventManager();
                        WeakEventManager.SetCurrentManager(managerType, currentManager);
                    }
                }

                return currentManager;
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Add a listener to the given source.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="listener"></param>
        public static void AddListener(DocumentBase source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedAddListener(source, listener);
        }

        /// <summary>
        /// Remove a listener from the given source.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="listener"></param>
        public static void RemoveListener(DocumentBase source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedRemoveListener(source, listener);
        }

        #endregion

        #region Implementation
        static readonly object lockObject = new object();


        protected override void StartListening(object source)
        {
            DocumentBase doc = (DocumentBase)source;
            // A new delegate per call is fine: StopListening's -= matches it because delegates
            // with the same target and method compare equal.
            doc.DataChanged += new EventHandler<EventArgs>(OnDataChanged);
        }

        protected override void StopListening(object source)
        {
            DocumentBase doc = (DocumentBase)source;
            doc.DataChanged -= new EventHandler<EventArgs>(OnDataChanged);
        }


        void OnDataChanged(object sender, EventArgs e)
        {
            // DeliverEvent calls ReceiveWeakEvent on each listener still alive for this sender.
            DeliverEvent(sender, e);
        }
        #endregion

    }
}
