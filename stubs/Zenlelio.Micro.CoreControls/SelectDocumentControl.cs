// Stand-in for SelectDocumentControl of the absent control library Zenlelio.Micro.CoreControls: lists the open documents of the types in FilterDocumentTypes and reports the one the user picks.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Document;
using DocumentContainerArea = Zenlelio.Micro.Application.DocumentContainerArea;

namespace Zenlelio.Micro.CoreControls
{
    public class SelectDocumentControl : UserControl
    {
        private readonly ListBox list = new ListBox { DisplayMemberPath = "Name" };

        private ObservableCollection<string> filterDocumentTypes = new ObservableCollection<string>();

        public SelectDocumentControl()
        {
            this.Content = this.list;
            this.list.SelectionChanged += this.OnListSelectionChanged;
            this.Loaded += (sender, e) => this.Refresh();
        }

        /// <summary>
        /// Raised when the user picks a document from the list.
        /// </summary>
        public event EventHandler SelectedDocumentChanged;

        /// <summary>
        /// The document types (DocumentBase.DocumentType) listed; empty lists every open document.
        /// </summary>
        public ObservableCollection<string> FilterDocumentTypes
        {
            get { return this.filterDocumentTypes; }
            set { this.filterDocumentTypes = value ?? new ObservableCollection<string>(); }
        }

        public DocumentBase SelectedDocument
        {
            get { return this.list.SelectedItem as DocumentBase; }
        }

        /// <summary>
        /// Fills the list from the open document containers, keeping the filtered types.
        /// </summary>
        private void Refresh()
        {
            var area = DocumentContainerArea.Instance;
            this.list.ItemsSource = area == null
                ? null
                : area.AllDocumentContainer.Select(c => c.Document).Where(d => d != null && (this.filterDocumentTypes.Count == 0 || this.filterDocumentTypes.Contains(d.DocumentType))).ToList();
        }

        private void OnListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var handler = this.SelectedDocumentChanged;
            if (handler != null && this.list.SelectedItem != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
