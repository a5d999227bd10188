/*
 * Shows an image with its measurement overlay above a table of measurement results, and keeps the
 * selections in the two in step. When a view model is attached, the image view's own overlay
 * becomes the view model's overlay and is marked ready for measurement. On load, the table's
 * DataGridViewModel is handed to the view model, both are subscribed to, and the table is filled;
 * unloading removes these subscriptions. Selecting table rows selects the matching image elements,
 * and a new TableDocument re-points the table and selects rows again from the image selection. The
 * table's context menu is cut down to a format entry and a Delete that acts on the overlay.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CyriTix.ViewModels;
using Zenlelio.Micro.Analyzing.ViewModels;
using Zenlelio.Micro.Graphics;
using System.ComponentModel;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Data.Views;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.Controls
{
    /// <summary>
    /// Interaktionslogik für Image2dMeasureControl.xaml
    /// </summary>
    [ViewControl("Image2dMeasureViewModel", typeof(Image2dMeasureViewModel))]
    public partial class Image2dMeasureControl : ViewControl
    {

        #region constructors

        /// <summary>
        /// Chains to the main constructor with a null view model; XAML needs a parameterless
        /// constructor to create the control.
        /// </summary>
        public Image2dMeasureControl()
            : this(null)
        {
        }
        public Image2dMeasureControl(Image2dMeasureViewModel viewer)
            : base(viewer)
        {
            InitializeComponent();
        }

        #endregion constructors


        #region properties

        private Image2dMeasureViewModel InternalViewer
        {
            // This is null when no viewer is set or when the viewer is of another type.
            get { return this.Viewer as Image2dMeasureViewModel; }
        }

        #endregion properties


        #region methods

        protected override void OnViewerChanged(ViewerBase oldViewer, ViewerBase newViewer)
        {
            base.OnViewerChanged(oldViewer, newViewer);
            if (newViewer != null)
            {
                // After Source is set to the data, imageViewControl.Viewer is read as an
                // ImageViewModel, and its overlay is the one taken over below.
                this.imageViewControl.Source = this.InternalViewer.Data;

                // The view model's current overlay is detached from its layers and from the view
                // model before being replaced, so it no longer reacts to their changes.
                this.InternalViewer.Overlay.UnregisterLayersPropertyChangedEvents(this.InternalViewer.Overlay.Layers);
                this.InternalViewer.Overlay.UnregisterViewPropertyChangedEvents(this.InternalViewer);

                var lvm = ((this.imageViewControl.Viewer as ImageViewModel)).Overlay;
                lvm.UnregisterViewPropertyChangedEvents(this.imageViewControl.Viewer as ImageViewModel);

                // From here on the view model and the image view share the same overlay object.
                InternalViewer.Overlay = lvm;
                InternalViewer.Overlay.LayersSource = GraphicLayersSource.Overlay;
                InternalViewer.Overlay.IsReadyForMeasurement = true;
                // As the last step, Source is switched from the raw data to the view model itself,
                // once the shared overlay is in place.
                this.imageViewControl.Source = this.InternalViewer;
            }
        }

        /// <summary>
        /// OnLoaded calls UnregisterPropertyChangedEvents just before this, so handlers are not
        /// attached twice.
        /// </summary>
        private void RegisterPropertyChangedEvents()
        {
            if (this.InternalViewer != null)
            {
                this.InternalViewer.DataGridViewModel.PropertyChanged += OnDataGridViewModelPropertyChanged;
                this.InternalViewer.RegisterPropertyChangedEvents();
                this.InternalViewer.PropertyChanged += OnInternalViewerPropertyChanged;
            }
        }

        private void OnInternalViewerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "TableDocument")
            {
                // Nothing happens when there is no MeasurementsDocumentCreator.
                if (this.InternalViewer.MeasurementsDocumentCreator != null)
                {
                    object oldObject = this.dataDisplay.Document;
                    this.dataDisplay.Document = this.InternalViewer.MeasurementsDocumentCreator.MeasurementsDocument;

                    // When the document object changed, the handler moves from the old
                    // DataGridViewModel to the table's current viewer, so selection events keep
                    // coming from the grid that is actually shown.
                    if (oldObject != this.dataDisplay.Document)
                    {
                        this.InternalViewer.DataGridViewModel.PropertyChanged -= OnDataGridViewModelPropertyChanged;
                        this.InternalViewer.DataGridViewModel = this.dataDisplay.Viewer as DataGridViewModel;
                        this.InternalViewer.DataGridViewModel.PropertyChanged += OnDataGridViewModelPropertyChanged;
                    }
                    // This runs whether or not the document changed, so the table rows match the
                    // image selection again.
                    this.InternalViewer.SelectDataTableRowsFromElementsSelection();
                }
            }
        }

        private void UnregisterPropertyChangedEvents()
        {
            if (this.InternalViewer != null)
            {
                // Detaches in the reverse order of RegisterPropertyChangedEvents.
                this.InternalViewer.PropertyChanged -= OnInternalViewerPropertyChanged;
                this.InternalViewer.UnregisterPropertyChangedEvents();
                this.InternalViewer.DataGridViewModel.PropertyChanged -= OnDataGridViewModelPropertyChanged;
            }
        }


        private void OnDataGridViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // This is the table-to-image direction of the sync; the image-to-table direction goes
            // through SelectDataTableRowsFromElementsSelection.
            if (e.PropertyName == "SelectedItems")
            {
                var dataGridView = sender as DataGridViewModel;
                this.InternalViewer.SelectElementsFromDataTableRowsSelection(dataGridView);
                var wholeRowsSelected = this.InternalViewer.DataGridViewModel.WholeRowsSelected();
                // The table scrolls to the first wholly selected row; when no whole rows are
                // selected, it does not scroll.
                if (wholeRowsSelected != null && wholeRowsSelected.Count > 0)
                {
                    this.dataDisplay.SetVisibleRow(wholeRowsSelected[0]);
                }
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The table is emptied first and its viewer handed to the view model; the new document
            // is set only after the handlers are attached.
            this.dataDisplay.Document = null; 
            this.InternalViewer.DataGridViewModel = this.dataDisplay.Viewer as DataGridViewModel;

            // Detaching before attaching keeps a repeated Loaded event, which WPF raises whenever
            // the control re-enters the visual tree, from adding duplicate handlers.
            this.UnregisterPropertyChangedEvents();
            this.RegisterPropertyChangedEvents();

            this.dataDisplay.Document = this.InternalViewer.CreateDataDocument();

            this.ResetDataGridContextMenu();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            this.UnregisterPropertyChangedEvents();
        }

        private void ResetDataGridContextMenu()
        {
            // resetting the context menu
            //    Delete / Tabellenspalte über ganze Bildzeilen löschen als unterste Menüstufe ausschalten
            if (this.dataDisplay.MainGrid.ContextMenu.Items.Count < 5)
                return;

            // The grid stops being an active command target before its menu and bindings are
            // rebuilt.
            ApplicationCommandManager.Instance.UnregisterActiveCommandTarget(this.dataDisplay.MainGrid);

            // The entry at index 2 is kept and only the header of the entry at index 4 is reused;
            // every other entry is dropped when Items is cleared.
            var menuItemFormat = this.dataDisplay.MainGrid.ContextMenu.Items[2] as MenuItem;
            var menuItemDelete = this.dataDisplay.MainGrid.ContextMenu.Items[4] as MenuItem;

            this.dataDisplay.MainGrid.ContextMenu.Items.Clear();

            // the command bindings are reseted
            if (this.dataDisplay.MainGrid.CommandBindings != null)
            {
                CommandBinding bound = null;
                // Only the first existing Delete binding is removed; the binding added below
                // replaces it with one that works on the overlay.
                foreach (CommandBinding cb in this.dataDisplay.MainGrid.CommandBindings)
                {
                    if (cb.Command == ApplicationCommands.Delete)
                    {
                        bound = cb;
                        break;
                    }
                }
                if (bound != null)
                {
                    this.dataDisplay.MainGrid.CommandBindings.Remove(bound);
                }
            }

            this.dataDisplay.MainGrid.CommandBindings.Add(new CommandBinding(
                    ApplicationCommands.Delete, this.DeleteCommandExecuted, this.CanDeleteCommandExecute));

            // we create the delete command according resetting parameters
            var applicationCommand = new MenuItem();
            applicationCommand.CommandTarget = this.dataDisplay.MainGrid;
            applicationCommand.Command = ApplicationCommands.Delete;
            // The old Delete header text is reused, so the menu label stays the same.
            applicationCommand.Header = menuItemDelete.Header;

            // contest menu wird neue erstellt
            this.dataDisplay.MainGrid.ContextMenu.Items.Add(menuItemFormat);
            this.dataDisplay.MainGrid.ContextMenu.Items.Add(applicationCommand);
        }

        private void CanDeleteCommandExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The command starts disabled and is enabled only when an overlay exists and its
            // command reports something that can be deleted; Handled stops the query from going
            // any further.
            e.CanExecute = false;
            if (this.InternalViewer.Overlay != null &&
                this.InternalViewer.Overlay.Command.CanDelete())
            {
                e.CanExecute = true;
            }
            e.Handled = true;
        }

        private void DeleteCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Deletion works on the overlay's elements through its command; without an overlay,
            // nothing happens.
            if (this.InternalViewer.Overlay != null)
                this.InternalViewer.Overlay.Command.Delete();
        }

        private void OnMouseEnterImagePane(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The grid's context menu is off while the pointer is over the image and is switched
            // back on when the pointer enters the table.
            this.dataDisplay.IsGridContextMenuEnabled = false;
        }

        private void OnMouseEnterDataTable(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.dataDisplay.IsGridContextMenuEnabled = true;
        }

        #endregion methods
    }
}
