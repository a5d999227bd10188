/*
 * Lets the user pick two table documents as operands and run a column arithmetic function that the
 * control creates and owns itself, exposed to bindings through a FunctionViewModel. Both selection
 * buttons share one popup built on the first click, holding a document picker filtered to table
 * documents; the clicked button's Tag decides whether the pick becomes the first or the second
 * input table. The picker's IsEnabled flag records how the popup closed. Escape and focus loss
 * disable it first so that the close is ignored, a new click enables it again, and a selection
 * closes the popup while it is still enabled, so the pick is applied. Execute runs the function
 * synchronously and then logs any fault.
 */
namespace Zenlelio.Micro.Processing.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Input;
    using Zenlelio.Micro.CoreControls;
    using Zenlelio.Micro.Data;
    using Zenlelio.Micro.Processing.ViewModels;

    using DocumentBase = Zenlelio.Micro.Document.DocumentBase;

    /// <summary>
    /// Interaction logic for ColumnArithmeticsControl.xaml
    /// </summary>
    public partial class ColumnArithmeticsControl : ExtendedUserControl
    {
        private FunctionViewModel viewModel;
        private ElementPopup tableSelectPopup;
        /// <summary>
        /// Created with the control and never replaced, so the view model and every handler share
        /// this single instance.
        /// </summary>
        private readonly ColumnArithmetics columnArithmeticsFunc = new ColumnArithmetics();

        #region Construction

        public ColumnArithmeticsControl()
        {
            InitializeComponent();
            this.viewModel = new FunctionViewModel(this.columnArithmeticsFunc, false);
        }

        #endregion

        #region Properties

        public FunctionViewModel ViewModel
        {
            get
            {
                return this.viewModel;
            }
        }

        #endregion
        private void Button_Click_SelectTableDocument(object sender, RoutedEventArgs e)
        {
            FrameworkElement button = sender as FrameworkElement;
            // A button without a Tag is ignored, because the Tag is what routes the selection to
            // an input slot.
            if (button == null || button.Tag == null)
            {
                return;
            }
            if (this.tableSelectPopup == null)
            {
                this.tableSelectPopup = new ElementPopup();
                this.tableSelectPopup.Closed += this.OnTableSelectPopupClosed;
                this.tableSelectPopup.Name = "test";

                this.tableSelectPopup.IsFloatable = false;
                this.tableSelectPopup.AdvancedModeVisibility = Visibility.Hidden;
                this.tableSelectPopup.Uid = "ColumnArithmetics_Select_PopupUid";

                SelectDocumentControl selectControl = new SelectDocumentControl();
                selectControl.FilterDocumentTypes.Add(new TableDocument().DocumentType);
                selectControl.SelectedDocumentChanged += this.OnSelectedDocumentChanged;
                selectControl.Uid = "ColumnArithmetics_Select_SelectDocUid";

                this.tableSelectPopup.Content = selectControl;

                //Hide popup again when Button for table selection lost keyboard focus
                this.BtnSelectTable1.LostFocus += this.BtnSelectTable_LostFocus;
                this.BtnSelectTable1.KeyUp += this.BtnSelectTable_KeyUp;
                this.BtnSelectTable2.LostFocus += this.BtnSelectTable_LostFocus;
                this.BtnSelectTable2.KeyUp += this.BtnSelectTable_KeyUp;
            }

            // Runs on every click, even when the popup is already open, so a picker left disabled
            // by a cancelled close is ready to apply the next selection.
            this.tableSelectPopup.Content.IsEnabled = true;

            if (this.tableSelectPopup.IsOpen)
            {
                return;
            }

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
                    SelectDocumentControl selectControl = this.tableSelectPopup.Content as SelectDocumentControl;
                    if (selectControl != null)
                    {
                        // Marks this close as cancelled, so the Closed handler leaves both input
                        // tables unchanged.
                        selectControl.IsEnabled = false;
                    }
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

            // While focus or the pointer is inside the picker, the user is still choosing, so the
            // popup stays open and enabled.
            if (this.tableSelectPopup.Content.IsKeyboardFocusWithin == false
                && this.tableSelectPopup.Content.IsMouseOver == false)
            {
                SelectDocumentControl selectControl = this.tableSelectPopup.Content as SelectDocumentControl;
                if (selectControl != null)
                {
                    selectControl.IsEnabled = false;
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

            this.tableSelectPopup.IsOpen = false;
        }

        private void OnTableSelectPopupClosed(object sender, EventArgs e)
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

            // A disabled picker means the popup was dismissed by Escape or focus loss rather than
            // by a selection.
            if (!selectControl.IsEnabled)
            {
                return;
            }

            // Tag "1" sets the first input and any other Tag sets the second; the selected
            // document is assigned as it stands, with no null check.
            if (this.tableSelectPopup.Tag as string == "1")
            {
                this.columnArithmeticsFunc.InputTable1 = selectControl.SelectedDocument;
            }
            else
            {
                this.columnArithmeticsFunc.InputTable2 = selectControl.SelectedDocument;
            }
        }

        private void BtnExecute_Click(object sender, RoutedEventArgs e)
        {
            this.columnArithmeticsFunc.Execute();

            // Called only after the synchronous Execute returns, passing this control and the
            // function so that a fault from this run gets logged.
            ProcessingExceptionHelper.LogIfFaulted(this, this.columnArithmeticsFunc);
        }
    }


}
