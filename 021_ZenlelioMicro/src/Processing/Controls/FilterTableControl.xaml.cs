/*
 * Panel for the FilterTable processing function. It takes the function from a FilterTableViewModel
 * data context and lets the user set its InputTable through a document-selection popup, set its
 * ColumnSelection and Query through modal dialogs, and then run it. Every button handler uses
 * filterTableFunc, so the data context must be that view model before any button is used. Both
 * dialogs look up the chosen table by the name held in InputTable, so a table should be selected
 * first; the main window stays disabled while a dialog is open.
 */
namespace Zenlelio.Micro.Processing.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Zenlelio.Micro;
    using Zenlelio.Micro.Document;
    using Zenlelio.Micro.Data;
    using Zenlelio.Micro.CoreControls;
    using Zenlelio.Micro.Processing.ViewModels;
    using Zenlelio.Micro.Processing;

    public partial class FilterTableControl : ExtendedUserControl
    {
        /// <summary>
        /// Set only from the data context; stays null until a FilterTableViewModel whose Function
        /// is a FilterTable arrives.
        /// </summary>
        private FilterTable filterTableFunc;
        /// <summary>
        /// Created on the first Select Table click and reused afterwards.
        /// </summary>
        private ElementPopup tableSelectPopup;

        public FilterTableControl()
        {
            this.InitializeComponent();
        }

        private void Button_Click_SelectTableDocument(object sender, RoutedEventArgs e)
        {
            var button = sender as FrameworkElement;
            if (button == null)
            {
                return;
            }

            // The popup is built and the button's LostFocus and KeyUp handlers are attached only
            // inside this block, which runs once, so the handlers are never attached twice.
            if (this.tableSelectPopup == null)
            {
                this.tableSelectPopup = new ElementPopup();
                this.tableSelectPopup.Closed += OnImageSelectPopupClosed;
                this.tableSelectPopup.Name = "test";
                this.tableSelectPopup.IsFloatable = false;
                this.tableSelectPopup.AdvancedModeVisibility = Visibility.Hidden;
                this.tableSelectPopup.Uid = "FilterTable_Select_PopupUid";

                var selectDocumentWindow = new SelectDocumentControl();
                selectDocumentWindow.FilterDocumentTypes.Add(new TableDocument().DocumentType);
                selectDocumentWindow.SelectedDocumentChanged += OnSelectedDocumentChanged;
                selectDocumentWindow.Uid = "FilterTable_Select_SelectDocUid";
                this.tableSelectPopup.Content = selectDocumentWindow;

                this.BtnSelectTable.LostFocus += new RoutedEventHandler(this.BtnSelectTable_LostFocus);
                this.BtnSelectTable.KeyUp += new KeyEventHandler(this.BtnSelectTable_KeyUp);
            }

            
            // The content's IsEnabled flag tells OnImageSelectPopupClosed whether to take the
            // selection. Esc and lost focus set it to false, so it is reset to true each time the
            // popup opens.
            this.tableSelectPopup.Content.IsEnabled = true;
            
            if (this.tableSelectPopup.IsOpen)
            {
                // If the popup is already open, don't attempt to change anything.  
                // This can happen if the popup had focus and then the user moved focus
                //   back to this element
                return;
            }

            
            // Anchors the popup to the clicked button.
            this.tableSelectPopup.PlacementTarget = sender as UIElement;
            this.tableSelectPopup.IsOpen = true;
        }

        /// <summary>
        /// KeyUp event handler for the table selection button. Triggered, when a key is pressed,
        /// while the element has the focus.
        /// </summary>
        private void BtnSelectTable_KeyUp(object sender, KeyEventArgs e)
        {
            if (this.tableSelectPopup == null)
            {
                return;
            }

            // on Esc always close the popup
            if (e.Key == Key.Escape && this.tableSelectPopup.IsOpen)
            {
                // Disabling the content first makes OnImageSelectPopupClosed skip the selection,
                // so Esc closes the popup without changing the input table.
                SelectDocumentControl selectDoc = this.tableSelectPopup.Content as SelectDocumentControl;
                if (selectDoc != null)
                {
                    selectDoc.IsEnabled = false;
                }
                this.tableSelectPopup.IsOpen = false;
            }
        }
        
        private void BtnSelectTable_LostFocus(object sender, RoutedEventArgs e)
        {
            if (this.tableSelectPopup == null)
            {
                return;
            }

            // close the popup when the SelectDocumentControl doesn't have the focus
            if (!this.tableSelectPopup.Content.IsKeyboardFocusWithin && !this.tableSelectPopup.Content.IsMouseOver)
            {
                // Focus has left the button and is not inside the popup, and the mouse is not over
                // it; disabling the content means that closing here commits nothing.
                SelectDocumentControl selectDoc = this.tableSelectPopup.Content as SelectDocumentControl;
                if (selectDoc != null)
                {
                    selectDoc.IsEnabled = false;
                }
                this.tableSelectPopup.IsOpen = false;
            }
        }

        private void OnSelectedDocumentChanged(object sender, EventArgs e)
        {
            if (this.tableSelectPopup == null)
            {
                return;
            }
            // Closes while the content is still enabled, so OnImageSelectPopupClosed copies the
            // new selection into InputTable.
            this.tableSelectPopup.IsOpen = false;
        }

        void OnImageSelectPopupClosed(object sender, EventArgs e)
        {
            if (this.tableSelectPopup == null || this.tableSelectPopup.Content == null)
            {
                return;
            }

            SelectDocumentControl selectDoc = this.tableSelectPopup.Content as SelectDocumentControl;
            if (selectDoc == null)
            {
                return;
            }

            // The popup's closed event fires also, if someone clicks on a tab header
            if (selectDoc.IsEnabled)
            {
                // SelectedDocument is stored unchanged; the dialogs later read InputTable as a
                // string name.
                this.filterTableFunc.InputTable = selectDoc.SelectedDocument;
            }
        }

        private void BtnExecute_Click(object sender, RoutedEventArgs e)
        {
            // Runs the function with its current InputTable, ColumnSelection and Query, then
            // passes it to ProcessingExceptionHelper.LogIfFaulted.
            this.filterTableFunc.Execute();
            ProcessingExceptionHelper.LogIfFaulted(this, this.filterTableFunc);
        }

        private void BtnColumnSelection_Click(object sender, RoutedEventArgs e)
        {
            SelectColumnsWindow wnd = (SelectColumnsWindow)Zenlelio.Micro.Application.WindowManager.GetWindow("SelectColumnWindow");

            // The table is looked up by name in the DataTable category. If InputTable is not a
            // string or names no table, tableDoc is null and the method returns before the main
            // window is disabled or the dialog is shown.
            TableDocument tableDoc = Zenlelio.Micro.Application.DocumentContainerArea.Instance.TryFindItemByName("DataTable", this.filterTableFunc.InputTable as string) as TableDocument;

            string columnSelection = this.filterTableFunc.ColumnSelection;

            if (tableDoc == null)
                return;

            wnd.TableColumns = tableDoc.Columns;
            wnd.ColumnSelection = columnSelection;
            wnd.Owner = Application.Current.MainWindow;
            // Disabled before ShowDialog and re-enabled after it returns, whatever the result.
            Application.Current.MainWindow.IsEnabled = false;

            Nullable<bool> result = wnd.ShowDialog();
            Application.Current.MainWindow.IsEnabled = true;
            // The selection is written back only when the dialog returns true; cancelling or
            // closing leaves ColumnSelection unchanged.
            if (result.HasValue && result.Value)
            {
                this.filterTableFunc.ColumnSelection = wnd.ColumnSelection;
            }
        }

        private void FilterExpressionBtn_Click(object sender, RoutedEventArgs e)
        {
            FilterExpressionWindow wnd = (FilterExpressionWindow)Zenlelio.Micro.Application.WindowManager.GetWindow("FilterExpression");
            wnd.Owner = Application.Current.MainWindow;
            Application.Current.MainWindow.IsEnabled = false;

            // Unlike the column dialog, a missing table does not stop this dialog; the control
            // then lists no column names and only the operator buttons and typing are available.
            TableDocument tableDoc = Zenlelio.Micro.Application.DocumentContainerArea.Instance.TryFindItemByName("DataTable", this.filterTableFunc.InputTable as string) as TableDocument;
            wnd.Table = tableDoc;
            // The current query fills the text box, because the control copies FilterExpression
            // when it loads.
            wnd.FilterExpression = this.filterTableFunc.Query;

            bool result = false;
            result = wnd.ShowDialog().Value;

            Application.Current.MainWindow.IsEnabled = true;

            // Query changes only when the dialog was confirmed with OK.
            if (result)
            {
                this.filterTableFunc.Query = wnd.FilterExpression;
            }
        }


        private void ExtendedUserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext != null)
            {
                // Requires exactly the FilterTableViewModel type; for any other type or a null
                // data context, filterTableFunc keeps its previous value.
                if (this.DataContext.GetType() == typeof(FilterTableViewModel))
                {
                    FilterTableViewModel vm = this.DataContext as FilterTableViewModel;
                    if (vm != null)
                    {
                        this.filterTableFunc = vm.Function as FilterTable;
                    }
                }
            }
        }
    }
}
