/*
 * One view of a document container: its name (the key that view lists and the scripting API use),
 * the viewer type that shows it, the control source that creates its view control, the view whose
 * control it shares, whether it is available for the container's document, and the viewer and
 * document once the view exists. Changes of Viewer, Document and IsAvailable are reported, so that
 * a caller can wait for the viewer of a view that is still being created.
 */
using System;
using System.ComponentModel;

namespace Zenlelio.Micro.Application
{
    public class ViewInfo : INotifyPropertyChanged
    {
        private ViewerBase viewer;
        private object document;
        private bool isAvailable = true;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets the name of the view (e.g. "Dynamics", "2D").
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the type of the viewer that shows this view.
        /// </summary>
        public Type ViewerType { get; set; }

        /// <summary>
        /// Gets or sets the key of the view control that shows the viewer.
        /// </summary>
        public string ControlSource { get; set; }

        /// <summary>
        /// Gets or sets the name of the view whose control this view shares; null or empty for a
        /// control of its own.
        /// </summary>
        public string SharedDocumentView { get; set; }

        /// <summary>
        /// Gets or sets whether the view can show the container's document.
        /// </summary>
        public bool IsAvailable
        {
            get { return this.isAvailable; }
            set
            {
                if (this.isAvailable != value)
                {
                    this.isAvailable = value;
                    this.OnPropertyChanged("IsAvailable");
                }
            }
        }

        /// <summary>
        /// Gets whether the viewer of this view has been created.
        /// </summary>
        public bool IsViewerCreated
        {
            get { return this.viewer != null; }
        }

        /// <summary>
        /// Gets or sets the viewer of this view; null until the view is created.
        /// </summary>
        public ViewerBase Viewer
        {
            get { return this.viewer; }
            set
            {
                if (this.viewer != value)
                {
                    this.viewer = value;
                    this.OnPropertyChanged("Viewer");
                }
            }
        }

        /// <summary>
        /// Gets or sets the document that the view shows.
        /// </summary>
        public object Document
        {
            get { return this.document; }
            set
            {
                if (this.document != value)
                {
                    this.document = value;
                    this.OnPropertyChanged("Document");
                }
            }
        }

        public override string ToString()
        {
            return this.Name;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
