// Stand-in for ViewControl of the absent control library Zenlelio.Micro.CoreControls: the control that shows one viewer (view model) of a document.
using System.Windows;

namespace Zenlelio.Micro.CoreControls
{
    /// <summary>
    /// An ExtendedUserControl bound to one viewer. The viewer comes from the constructor, from
    /// Viewer or from Source; it becomes the DataContext. The view is activated while loaded.
    /// </summary>
    public class ViewControl : ExtendedUserControl
    {
        public static readonly DependencyProperty ViewerProperty =
            DependencyProperty.Register("Viewer", typeof(ViewerBase), typeof(ViewControl),
                new PropertyMetadata(null, OnViewerPropertyChanged));

        /// <summary>
        /// The object shown; a viewer set here becomes the Viewer.
        /// </summary>
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(object), typeof(ViewControl),
                new PropertyMetadata(null, OnSourceChanged));

        public ViewControl()
            : this(null)
        {
        }

        public ViewControl(ViewerBase viewer)
        {
            Loaded += (sender, e) => InternalActivateView();
            Unloaded += (sender, e) => InternalDeactivateView();
            if (viewer != null)
            {
                Viewer = viewer;
            }
        }

        public ViewerBase Viewer
        {
            get { return (ViewerBase)GetValue(ViewerProperty); }
            set { SetValue(ViewerProperty, value); }
        }

        public object Source
        {
            get { return GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        /// <summary>
        /// Called when the viewer changes; the new viewer becomes the DataContext.
        /// </summary>
        protected virtual void OnViewerChanged(ViewerBase oldViewer, ViewerBase newViewer)
        {
            DataContext = newViewer;
        }

        /// <summary>
        /// Activates the view as when it is shown.
        /// </summary>
        public void Activate()
        {
            InternalActivateView();
        }

        /// <summary>
        /// Deactivates the view as when it is taken away.
        /// </summary>
        public void Deactivate()
        {
            InternalDeactivateView();
        }

        /// <summary>
        /// Called when the view is shown (loaded).
        /// </summary>
        protected virtual void InternalActivateView()
        {
        }

        /// <summary>
        /// Called when the view is taken away (unloaded).
        /// </summary>
        protected virtual void InternalDeactivateView()
        {
        }

        private static void OnViewerPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ViewControl)d).OnViewerChanged((ViewerBase)e.OldValue, (ViewerBase)e.NewValue);
        }

        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ViewerBase viewer = e.NewValue as ViewerBase;
            if (viewer != null)
            {
                ((ViewControl)d).Viewer = viewer;
            }
        }
    }
}
