/*
 * Lets the user pick two table documents through a shared popup and then runs a JoinTableRows
 * function taken from the control's JoinTableRowsViewModel data context. Each button's Tag ("1" or
 * "2") is copied onto the popup when it opens. When the popup closes, that Tag decides whether the
 * chosen document becomes InputTable1 or InputTable2. The popup content's IsEnabled flag signals
 * how it closed: Escape and focus loss disable it first so nothing is assigned, while picking a
 * document closes it with the content still enabled. Execute runs the function asynchronously
 * under a FunctionWatcher.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using Zenlelio.Micro.Processing.ViewModels;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Document;
namespace Zenlelio.Micro.Processing.Controls
{
    public partial class JoinTableRowsControl : ExtendedUserControl, IComponentConnector
    {
        /// <summary>
        /// Comes from the view model when the DataContext is a JoinTableRowsViewModel and stays
        /// null until then; both input assignments and execution go through it.
        /// </summary>
        private JoinTableRows joinTableRowsFunc;
        private Zenlelio.Micro.FunctionWatcher functionWatcher = new FunctionWatcher();
        /// <summary>
        /// Built on the first button click and then shared by both table buttons; its Tag remembers
        /// which button opened it.
        /// </summary>
        private ElementPopup tableSelectPopup;
        public JoinTableRowsControl()
        {
            InitializeComponent();
        }
        private void OnFunctionCompleted(object sender, FunctionCompletedEventArgs e)
        {
            // Removes the subscription that BtnExecute_Click adds, so each run holds exactly one
            // Completed handler at a time.
            joinTableRowsFunc.Completed -= OnFunctionCompleted;
        }
        private void Button_Click_SelectTableDocument(object sender, RoutedEventArgs e)
        {
            FrameworkElement btn = sender as FrameworkElement;
            if (btn == null || btn.Tag == null)
            {
                return;
            }
            // Creation and handler wiring happen once, so the LostFocus and KeyUp handlers are
            // attached to both buttons only after the first click.
            if (tableSelectPopup == null)
            {
                tableSelectPopup = new Zenlelio.Micro.CoreControls.ElementPopup();
                tableSelectPopup.Closed += new EventHandler(OnImageSelectPopupClosed);
                tableSelectPopup.Name = "test";
                tableSelectPopup.IsFloatable = false;
                tableSelectPopup.AdvancedModeVisibility = Visibility.Collapsed;
                tableSelectPopup.Uid = "JoinTableRows_Select_PopupUid";
                Zenlelio.Micro.CoreControls.SelectDocumentControl selectDoc = new Zenlelio.Micro.CoreControls.SelectDocumentControl();
                selectDoc.FilterDocumentTypes.Add((new Zenlelio.Micro.Data.TableDocument()).DocumentType);
                selectDoc.SelectedDocumentChanged += OnSelectedDocumentChanged;
                selectDoc.Uid = "JoinTableRows_Select_SelectDocUid";
                tableSelectPopup.Content = selectDoc;
                BtnSelectTable1.LostFocus += BtnSelectTable_LostFocus;
                BtnSelectTable1.KeyUp += BtnSelectTable_KeyUp;
                BtnSelectTable2.LostFocus += BtnSelectTable_LostFocus;
                BtnSelectTable2.KeyUp += BtnSelectTable_KeyUp;
            }
            // Re-enabled on every click because a disabled content is how the Closed handler
            // recognises a cancelled selection.
            tableSelectPopup.Content.IsEnabled = true;
            // An already open popup keeps the Tag and placement from the click that opened it, so
            // a second button click does not retarget it.
            if (tableSelectPopup.IsOpen != false)
            {
                return;
            }
            tableSelectPopup.Tag = btn.Tag;
            tableSelectPopup.PlacementTarget = sender as UIElement;
            tableSelectPopup.IsOpen = true;
        }
        private void BtnSelectTable_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (tableSelectPopup == null)
            {
                return;
            }
            // Disabling the content before closing makes OnImageSelectPopupClosed return early, so
            // Escape leaves the current input table unchanged.
            if (e.Key == System.Windows.Input.Key.Escape && tableSelectPopup.IsOpen == true)
            {
                Zenlelio.Micro.CoreControls.SelectDocumentControl docControl = tableSelectPopup.Content as Zenlelio.Micro.CoreControls.SelectDocumentControl;
                if (docControl != null)
                {
                    docControl.IsEnabled = false;
                }
                tableSelectPopup.IsOpen = false;
            }
        }
        private void BtnSelectTable_LostFocus(object sender, RoutedEventArgs e)
        {
            if (tableSelectPopup == null)
            {
                return;
            }
            // Closes only when neither focus nor the mouse is inside the popup content, so moving
            // from the button into the document list keeps it open; otherwise it counts as a
            // cancel.
            if (tableSelectPopup.Content.IsKeyboardFocusWithin == false && tableSelectPopup.Content.IsMouseOver == false)
            {
                Zenlelio.Micro.CoreControls.SelectDocumentControl docControl = tableSelectPopup.Content as Zenlelio.Micro.CoreControls.SelectDocumentControl;
                if (docControl != null)
                {
                    docControl.IsEnabled = false;
                }
                tableSelectPopup.IsOpen = false;
            }
        }
        private void OnSelectedDocumentChanged(object sender, EventArgs e)
        {
            if (tableSelectPopup == null)
            {
                return;
            }
            // Closes with the content still enabled, so the Closed handler takes the newly
            // selected document.
            tableSelectPopup.IsOpen = false;
        }
        private void OnImageSelectPopupClosed(object sender, EventArgs e)
        {
            if (tableSelectPopup == null || tableSelectPopup.Content == null)
            {
                return;
            }
            Zenlelio.Micro.CoreControls.SelectDocumentControl docControl = tableSelectPopup.Content as Zenlelio.Micro.CoreControls.SelectDocumentControl;
            if (docControl == null)
            {
                return;
            }
            if (docControl.IsEnabled == false)
            {
                return;
            }
            // Tag "1" fills the first input; any other Tag, which is "2" for the second button,
            // fills InputTable2.
            if (tableSelectPopup.Tag as string == "1")
            {
                this.joinTableRowsFunc.InputTable1 = docControl.SelectedDocument;
                return;
            }
            this.joinTableRowsFunc.InputTable2 = docControl.SelectedDocument;
        }
        private void BtnExecute_Click(object sender, RoutedEventArgs e)
        {
            // Subscribes to Completed and starts the watcher before the asynchronous run begins.
            joinTableRowsFunc.Completed += OnFunctionCompleted;
            functionWatcher.BeginWatch(joinTableRowsFunc);
            joinTableRowsFunc.ExecuteAsync();
        }
        private void ExtendedUserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (base.DataContext == null)
            {
                return;
            }
            Type t = base.DataContext.GetType();
            // Requires the exact type, so a derived view model or any other data context leaves
            // the previous function in place.
            if (t != typeof(JoinTableRowsViewModel))
            {
                return;
            }
            JoinTableRowsViewModel vm = base.DataContext as JoinTableRowsViewModel;
            if (vm != null)
            {
                this.joinTableRowsFunc = vm.Function as JoinTableRows;
            }
        }
    }
}
