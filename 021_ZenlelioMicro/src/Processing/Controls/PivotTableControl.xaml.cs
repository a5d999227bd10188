/*
 * Lets the user pick one table document through a popup and runs a PivotTable function that the
 * control creates and owns. The constructor binds the parameter list directly to that function and
 * wraps it in a FunctionViewModel. The popup content's IsEnabled flag tells the Closed handler
 * whether to assign the selection: Escape and focus loss disable it before closing, while picking
 * a document closes it enabled so the choice becomes InputTable. Execute runs synchronously and
 * then passes the control and the function to ProcessingExceptionHelper.LogIfFaulted.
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
    /// <summary>
    /// Interaction logic for PivotTableControl.xaml
    /// </summary>
    public partial class PivotTableControl : ExtendedUserControl, IComponentConnector
    {
        private PivotTable pivotTableFunc;
        public PivotTableControl()
        {
            InitializeComponent();
            // Created once per control, so settings entered in FuncProperties and the selected
            // input table accumulate on this single instance across runs.
            pivotTableFunc = new PivotTable();
            ViewModel = new FunctionViewModel(pivotTableFunc, false);
            // FuncProperties is bound to the function itself, not to ViewModel.
            FuncProperties.DataContext = pivotTableFunc;
        }
        public FunctionViewModel ViewModel
        {
            get;
            private set;
        }
        /// <summary>
        /// Created lazily on the first click of the input button and then reused for every later
        /// selection.
        /// </summary>
        private ElementPopup tableSelectPopup;
        private void BtnSelectInputTable_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement btn = sender as FrameworkElement;
            if (btn == null)
            {
                return;
            }
            if (tableSelectPopup == null)
            {
                tableSelectPopup = new Zenlelio.Micro.CoreControls.ElementPopup();
                tableSelectPopup.Closed += new EventHandler(OnTableSelectPopupClosed);
                tableSelectPopup.Name = "test";
                tableSelectPopup.IsFloatable = false;
                tableSelectPopup.AdvancedModeVisibility = Visibility.Collapsed;
                tableSelectPopup.Uid = "PivotTable_Select_PopupUid";
                Zenlelio.Micro.CoreControls.SelectDocumentControl selectDoc = new Zenlelio.Micro.CoreControls.SelectDocumentControl();
                selectDoc.FilterDocumentTypes.Add((new Zenlelio.Micro.Data.TableDocument()).DocumentType);
                selectDoc.SelectedDocumentChanged += OnSelectedDocumentChanged;
                selectDoc.Uid = "PivotTable_Select_SelectDocUid";
                tableSelectPopup.Content = selectDoc;
                // Handlers are attached inside the one-time creation block, so they never stack up
                // across clicks.
                BtnSelectInputTable.LostFocus += BtnSelectInputTable_LostFocus;
                BtnSelectInputTable.KeyUp += BtnSelectInputTable_KeyUp;
            }
            // Re-enabled on every opening because disabled content marks a cancelled selection for
            // OnTableSelectPopupClosed.
            tableSelectPopup.Content.IsEnabled = true;
            // A click while the popup is open only re-enables it and keeps its current placement.
            if (tableSelectPopup.IsOpen != false)
            {
                return;
            }
            tableSelectPopup.PlacementTarget = sender as UIElement;
            tableSelectPopup.IsOpen = true;
        }
        private void BtnSelectInputTable_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (tableSelectPopup == null)
            {
                return;
            }
            // Escape disables the content before closing so the current InputTable is kept.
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
        private void BtnSelectInputTable_LostFocus(object sender, RoutedEventArgs e)
        {
            if (tableSelectPopup == null)
            {
                return;
            }
            // Ignores focus moving into the popup's own content; any other focus loss closes it as
            // a cancel.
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
            // Picking a document closes the popup with the content enabled, which leads to the
            // assignment in OnTableSelectPopupClosed.
            tableSelectPopup.IsOpen = false;
        }
        private void OnTableSelectPopupClosed(object sender, EventArgs e)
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
            // Disabled content means the popup was dismissed by Escape or focus loss, so no
            // document is taken.
            if (docControl.IsEnabled == false)
            {
                return;
            }
            this.pivotTableFunc.InputTable = docControl.SelectedDocument;
        }
        private void BtnExecute_Click(object sender, RoutedEventArgs e)
        {
            // Runs synchronously on the UI thread; the helper call comes only after Execute
            // returns.
            this.pivotTableFunc.Execute();
            ProcessingExceptionHelper.LogIfFaulted(this, pivotTableFunc);
        }
    }
}
