/*
 * Lets the user pick two table documents and run the append function that the data context
 * supplies. The function is taken from an AppendTableViewModel when the data context changes, and
 * every other handler works on that one instance, so nothing here can run before such a view model
 * is set. Both selection buttons share one lazily built popup holding a document picker filtered
 * to table documents. The clicked button's Tag travels with the popup, and when the popup closes
 * the picked document becomes the input table for tag "1" or the output table otherwise. Execute
 * registers the function with a watcher and then starts it asynchronously.
 */
namespace Zenlelio.Micro.Processing.Controls
{
    using System;
    using System.Collections.Specialized;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using Zenlelio.Micro.CoreControls;
    using Zenlelio.Micro.Data;
    using Zenlelio.Micro.Document;
    using Zenlelio.Micro.Processing.ViewModels;

    /// <summary>
    /// Interaction logic for AppendTableControl.xaml
    /// </summary>
    public partial class AppendTableControl : ExtendedUserControl
    {
        /// <summary>
        /// Null until the data context is an AppendTableViewModel; every handler that touches it
        /// assumes it has been set.
        /// </summary>
        private AppendTableFunction AppTable;
        /// <summary>
        /// Created on the first selection click and reused by both buttons afterwards.
        /// </summary>
        private ElementPopup tableSelectPopup;
        FunctionWatcher functionWatcher = new FunctionWatcher(); 

        public AppendTableControl()
        {
            InitializeComponent();
        }

        private void OnFunctionCompleted(object sender, FunctionCompletedEventArgs e)
        {
            AppTable.Completed -= OnFunctionCompleted;
        }
      
        private void DocumentDisplay_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            TableDocument t = null;

            // Reads the document of the current container; only a TableDocument replaces the input
            // table, and any other document type leaves it as it was.
            t = Zenlelio.Micro.Application.DocumentContainerArea.Instance.CurrentDocumentContainer.Document as TableDocument; ;
            if (t != null)
            {
                this.AppTable.InputTable = t;
            }
        }

        private void OpenDocuments_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Same rule as the container handlers, but it reads the area's current document
            // directly.
            TableDocument t = Zenlelio.Micro.Application.DocumentContainerArea.Instance.CurrentDocument as TableDocument;
            if (t != null)
            {
                this.AppTable.InputTable = t;
            }
        }

        private void DocumentDisplay_CurrentDocumentContainerChanged(object sender, EventArgs e)
        {
            TableDocument t = null;

            t = Zenlelio.Micro.Application.DocumentContainerArea.Instance.CurrentDocumentContainer.Document as TableDocument;
            if (t != null)
            {
                this.AppTable.InputTable = t;
            }
        }
       
        private void Button_Click_SelectTableDocument(object sender, RoutedEventArgs e)
        {
            FrameworkElement button = sender as FrameworkElement;
            if (button == null)
            {
                return;
            }
            // The popup, its picker and the buttons' focus and key handlers are all set up once
            // here, so later clicks add no duplicate subscriptions.
            if (this.tableSelectPopup == null)
            {
                this.tableSelectPopup = new ElementPopup();
                this.tableSelectPopup.Closed += new EventHandler(this.OnImageSelectPopupClosed);
                this.tableSelectPopup.Name = "test";

                this.tableSelectPopup.IsFloatable = false;
                this.tableSelectPopup.AdvancedModeVisibility = Visibility.Hidden;
                this.tableSelectPopup.Uid = "AppendTable_Select_PopupUid";
                
                //Hide popup again when Button for table selection lost keyboard focus
                this.BtnSelectTable.LostFocus += this.BtnSelectTable_LostFocus;
                this.BtnSelectTable.KeyUp += this.BtnSelectTable_KeyUp;
                this.BtnSelectTable2.LostFocus += this.BtnSelectTable_LostFocus;
                this.BtnSelectTable2.KeyUp += this.BtnSelectTable_KeyUp;

                SelectDocumentControl selectControl = new SelectDocumentControl();
                selectControl.FilterDocumentTypes.Add(new TableDocument().DocumentType);
                selectControl.SelectedDocumentChanged += new EventHandler(this.OnSelectedDocumentChanged);
                selectControl.Uid = "AppendTable_Select_SelectDocUid";

                this.tableSelectPopup.Content = selectControl;
            }

            // A click while the popup is already open leaves both the popup and its Tag unchanged,
            // so the target slot stays tied to the button that opened it.
            if (this.tableSelectPopup.IsOpen)
            {
                return;
            }

            // This Tag, "1" or "2" from the XAML, is read when the popup closes to decide which
            // table receives the selection.
            this.tableSelectPopup.Tag = button.Tag;
            this.tableSelectPopup.PlacementTarget = sender as UIElement;
            this.tableSelectPopup.IsOpen = true;
        }
       
        private void BtnSelectTable_KeyUp(object sender, KeyEventArgs e)
        {
            if (this.tableSelectPopup == null)
            {
                return;
            }

            if (e.Key == Key.Escape)
            {
                if (this.tableSelectPopup.IsOpen)
                {
                    this.tableSelectPopup.IsOpen = false;
                }
            }
        }
        private void BtnSelectTable_LostFocus(object sender, RoutedEventArgs e)
        {
            if (this.tableSelectPopup == null)
            {
                return;
            }

            // The popup stays open while focus has moved into the picker or the pointer rests on
            // it, so the user can still click a document after the button loses focus.
            if ((this.tableSelectPopup.Content.IsKeyboardFocusWithin == false) && (this.tableSelectPopup.Content.IsMouseOver == false))
            {
                this.tableSelectPopup.IsOpen = false;
            }
        }

        private void OnSelectedDocumentChanged(object sender, EventArgs e)
        {
            if (this.tableSelectPopup == null)
            {
                return;
            }

            // Closing here raises Closed, and that handler assigns the newly picked document.
            this.tableSelectPopup.IsOpen = false;
        }
        
        private void OnImageSelectPopupClosed(object sender, EventArgs e)
        {
            if (this.tableSelectPopup == null || this.tableSelectPopup.Content == null)
            {
                return;
            }

            SelectDocumentControl selectControl = this.tableSelectPopup.Content as SelectDocumentControl;
            if (selectControl == null)
            {
                return;
            }
            // Any close, whether by Escape, focus loss or a selection, assigns the picker's
            // current selection when it has one; with no selection, both tables stay unchanged.
            if (selectControl.SelectedDocument != null)
            {
                // Only the exact string "1" selects the input table; any other Tag, including
                // null, sets the output table.
                if (this.tableSelectPopup.Tag as string == "1")
                {
                    this.AppTable.InputTable = selectControl.SelectedDocument;
                }
                else
                {
                    this.AppTable.OutputTable = selectControl.SelectedDocument;
                }
            }
        }

        private void DataTablesList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Scans the grid's children and removes each ListBox named ListTables.
            for (int i = 0; i < this.MasterGrid.Children.Count; i++)
            {
                ListBox lb = this.MasterGrid.Children[i] as ListBox;
                if (lb != null && lb.Name == "ListTables") 
                {
                    this.MasterGrid.Children.RemoveAt(i);
                }
            }
        }

        private void BtnExecute_Click(object sender, RoutedEventArgs e)
        {
            // The handler removes itself when the run completes, so each click adds one
            // subscription and each completion drops one.
            AppTable.Completed += OnFunctionCompleted;

            functionWatcher.BeginWatch(AppTable);
            AppTable.ExecuteAsync();
        }

        private void ExtendedUserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Because the type comparison is exact, a subclass of AppendTableViewModel or any
            // other context leaves AppTable as it was, while a matching model whose Function is
            // some other type sets it to null.
            if (this.DataContext != null && this.DataContext.GetType() == typeof(AppendTableViewModel))
            {
                AppendTableViewModel model = this.DataContext as AppendTableViewModel;
                if (model != null)
                {
                    this.AppTable = model.Function as AppendTableFunction;
                }
            }
        }
    }
}
