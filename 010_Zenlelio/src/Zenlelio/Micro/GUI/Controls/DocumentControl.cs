/*
 * Tab control that shows the views of one document and hides the views that document does not
 * support. RefreshCollection asks each ViewInfo's viewer type, through a static SupportsDocument
 * method found by reflection, whether it handles the current document, and stores the answer in
 * IsAvailable. When any answer changed, it reapplies FilterViews to the default collection view.
 * It runs when ItemsSource changes and on every scheduler tick while visible. Setting
 * DocumentContainer links the container back to this control.
 */
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Document;
using DocumentContainer = Zenlelio.Micro.Application.DocumentContainer;
using System;
using System.Collections;
using System.Reflection;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.GUI.Controls
{
    /// <summary>
    /// Implements a document control
    /// </summary>
    public class DocumentControl : ExtendedTabControl
    {
        #region Dependency Properties
        public static readonly DependencyProperty DocumentContainerProperty =
            DependencyProperty.Register(
            "DocumentContainer",
            typeof(DocumentContainer),
            typeof(DocumentControl),
            new UIPropertyMetadata(null, DocumentContainer_Changed));

        public static readonly DependencyProperty IsLockedProperty =
            DependencyProperty.Register("IsLocked", typeof(bool), typeof(DocumentControl), new UIPropertyMetadata(false));
        #endregion

        #region Fields
        /// <summary>
        /// Looked up once in the static constructor by its fixed name and shared by every instance
        /// through DataFormat.
        /// </summary>
        private static DataFormat dataFormat;

        /// <summary>
        /// True once the tick handler of this instance has been subscribed to the scheduler.
        /// </summary>
        private bool isTickSubscribed;
        #endregion

        #region Static Methods
        static DocumentControl()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DocumentControl),
                new FrameworkPropertyMetadata(typeof(DocumentControl)));

            // Overrides the default for this type only, so DocumentControl instances start with
            // DisableContentCaching set to true.
            DisableContentCachingProperty.OverrideMetadata(typeof(DocumentControl),
                new FrameworkPropertyMetadata(true));

            dataFormat = DataFormats.GetDataFormat("MIF.DocumentContainerFormat");
        }
        #endregion

        #region Constructor
        public DocumentControl()
        {
            if (ObjectObserver.Instance.TrackUIElements)
            {
                ObjectObserver.Instance.Register(this);
            }
        }
        #endregion

        #region Public static Properties
        public static DataFormat DataFormat
        {
            get { return dataFormat; }
        }
        #endregion

        #region Public instance Properties
        public DocumentContainer DocumentContainer
        {
            get { return (DocumentContainer)GetValue(DocumentContainerProperty); }
            set { SetValue(DocumentContainerProperty, value); }
        }

        public bool IsLocked
        {
            get { return (bool)GetValue(IsLockedProperty); }
            set { SetValue(IsLockedProperty, value); }
        }
        #endregion

        #region Public instance refresh methods
        public void RefreshCollection()
        {
            bool changed = false;
            // With no items or no document nothing is checked and changed stays false, so the
            // current filter is left as it is.
            if (ItemsSource != null &&
                DocumentContainer != null)
            {
                // The foreach casts each item, so every item in ItemsSource must be a ViewInfo or
                // null.
                foreach (ViewInfo viewInfo in ItemsSource)
                {
                    if (viewInfo != null)
                    {
                        // A view whose viewer type is missing, or has no public SupportsDocument
                        // method, counts as supported.
                        bool isDocumentSupported = true;

                        if (viewInfo.ViewerType != null)
                        {
                            var method = viewInfo.ViewerType.GetMethod("SupportsDocument");
                            if (method != null)
                            {
                                // Invoked with no target, so SupportsDocument is expected to be
                                // static, take the document and return a bool.
                                isDocumentSupported = (bool) method.Invoke(null, new object[] { DocumentContainer.Document });
                            }
                        }

                        if (isDocumentSupported != viewInfo.IsAvailable)
                        {
                            changed = true;
                        }

                        viewInfo.IsAvailable = isDocumentSupported;
                    }
                }
            }

            // Example: a view with IsAvailable true whose SupportsDocument now returns false sets
            // changed, so the filter is reassigned and FilterViews hides it. When no flag flipped,
            // the view is not refreshed.
            if (changed)
            {
                var view = CollectionViewSource.GetDefaultView(ItemsSource);
                if (view != null)
                {
                    // Assigning Filter, even the same delegate again, makes the collection view
                    // re-evaluate every item.
                    view.Filter = FilterViews;
                }
            }
        }
        #endregion

        #region Protected instance Methods
        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);

            // Items of a new source are checked against the current document at once rather than
            // at the next tick.
            RefreshCollection();

            // The tick handler is subscribed only once per control, so that it is not registered twice.
            // This is done since we do not have a chance of receiving the unloaded event on the control, which means
            // there is no place for us to unregister the tick event. 
            if (!isTickSubscribed)
            {
                isTickSubscribed = true;
                var handler = WeakEventHandler.Wrap(Scheduler_Tick, tickHandler => ApplicationContext.Current.Scheduler.Tick -= tickHandler);
                ApplicationContext.Current.Scheduler.Tick += handler;
            }
        }
        #endregion

        #region Private static Methods
        /// <summary>
        /// Gets invoked when the DocumentContainer property has changed 
        /// </summary>
        /// <param name="d">The sender who invoked the OnDocumentContainerChanged event</param>
        /// <param name="e">The event arguments</param>
        private static void DocumentContainer_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var documentControl = d as DocumentControl;
            if (documentControl == null)
            {
                return;
            }

            // detach the "old" DocumentContainer from this control
            if (e.OldValue != null)
            {
                var docCont = e.OldValue as DocumentContainer;
                if (docCont != null)
                {
                    // Clearing the back-reference keeps the old container from pointing at a
                    // control that now shows another document.
                    docCont.DocumentControl = null;
                }
            }

            // attach the "new" DocumentContainer to this control
            if (e.NewValue != null)
            {
                var docCont = e.NewValue as DocumentContainer;
                if (docCont != null)
                {
                    docCont.DocumentControl = documentControl;
                }
            }

            // Layout Agreement: set the DataContext property if documentControl
            // has to be used without the layout container
            documentControl.DataContext = e.NewValue;
        }
        #endregion

        #region Private instance Methods
        /// <summary>
        /// Hidden controls skip the reflection calls and catch up on the first tick after they
        /// become visible.
        /// </summary>
        private void Scheduler_Tick(object sender, EventArgs e)
        {
            if (!IsVisible)
            {
                return;
            }

            RefreshCollection();
        }
        private bool FilterViews(object item)
        {
            bool showView = true;

            var viewInfo = item as ViewInfo;
            if (viewInfo != null)
            {
                // Items that are not ViewInfo, including null, are always shown.
                showView = viewInfo.IsAvailable;
            }

            return showView;
        }
        #endregion
    }
}
