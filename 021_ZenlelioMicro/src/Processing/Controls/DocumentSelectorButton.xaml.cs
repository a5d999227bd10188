/*
 * Lets the user choose the document for a property, either by dropping documents on the button or
 * by clicking it to open a popup holding a SelectDocumentControl. The DataContext view model
 * decides what may be dropped and receives the choice through TryDrop or SetUserSelectedDocument.
 * The popup is built on the first click and then reused: later clicks only rebind its DataContext
 * and reopen it, and a click while it is open closes it. isSelectedDocumentChanged links the
 * popup's selection event to its Closed handler, so a reopened popup hands over a document only
 * after a new selection.
 */
using Zenlelio.Micro.Document;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Zenlelio.Micro.Application;
using DocumentContainer = Zenlelio.Micro.Application.DocumentContainer;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.GUI.Controls;
using Zenlelio.Micro.Processing.ViewModels;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Controls
{
    public partial class DocumentSelectorButton
    {
        public DocumentSelectorButton()
        {
            InitializeComponent();
        }

        public DocumentSelectorButton([CanBeNull] DocumentPropertyViewModelBase viewModel)
            : this()
        {
            DataContext = viewModel;
        }

        /// <summary>
        /// Created by the first OnClick that gets past its checks and never replaced afterwards.
        /// </summary>
        private ElementPopup imageSelectPopup;

        /// <summary>
        /// Starts true and is reset only when an existing popup is reopened, so a first opening
        /// applies any SelectedDocument on close.
        /// </summary>
        private bool isSelectedDocumentChanged = true;

        private DocumentPropertyViewModelBase ViewModel
        {
            get { return DataContext as DocumentPropertyViewModelBase; }
        }

        /// <summary>
        /// Returns null when the data lacks the DocumentControl format, is not a DragInfo, or has
        /// no DropItem, or when a collection holds no DocumentContainer. Example: a DropItem list
        /// of [text, containerA, containerB] gives containerA.
        /// </summary>
        private static DocumentContainer GetDroppedDocumentContainer(DragEventArgs e)
        {
            DocumentContainer result = null;

            if (e.Data.GetDataPresent(DocumentControl.DataFormat.Name))
            {
                var info = e.Data.GetData(DocumentControl.DataFormat.Name) as DragInfo;
                if (info != null && info.DropItem != null)
                {
                    result = info.DropItem as DocumentContainer;

                    // If drop item is not a single DocumentContainer take first DocumentContainer of IEnumerable...
                    if (result == null)
                    {
                        var collection = info.DropItem as IEnumerable;
                        if (collection != null)
                        {
                            result = collection.OfType<DocumentContainer>().FirstOrDefault();
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Enter and leave reuse the over logic, so the effect shown is always computed the same
        /// way.
        /// </summary>
        private void OnDragEnter(object sender, DragEventArgs e)
        {
            OnDragOver(sender, e);
        }

        private void OnDragLeave(object sender, DragEventArgs e)
        {
            OnDragOver(sender, e);
        }

        private void OnDragOver(object sender, DragEventArgs e)
        {
            var container = GetDroppedDocumentContainer(e);

            var viewModel = ViewModel;
            // CanDrop also receives null when nothing usable is being dragged; on refusal the
            // effects are left as they are and the event stays unhandled.
            if (viewModel != null && viewModel.CanDrop(container))
            {
                e.Effects = DragDropEffects.Move;
                e.Handled = true;
            }
        }

        private void OnDrop(object sender, DragEventArgs e)
        {
            DocumentContainer container = GetDroppedDocumentContainer(e);

            // A container is marked handled even when TryDrop refuses it, but the effect is Move
            // only on success.
            if (container != null)
            {
                var viewModel = DataContext as DocumentPropertyViewModelBase;
                if (viewModel != null && viewModel.TryDrop(container))
                {
                    e.Effects = DragDropEffects.Move;
                }
                e.Handled = true;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
        }

        private void OnImageSelectPopupClosed(object sender, System.EventArgs e)
        {
            // A selection is read only when the popup content is a SelectDocumentControl.
            var selectDocumentControl = imageSelectPopup == null ? null : imageSelectPopup.Content as SelectDocumentControl;

            var viewModel = ViewModel;
            // Example: a reopened popup dismissed without a new pick has the flag false, so the
            // view model keeps its document.
            if (viewModel != null && isSelectedDocumentChanged && selectDocumentControl != null && selectDocumentControl.SelectedDocument != null)
            {
                viewModel.SetUserSelectedDocument(selectDocumentControl.SelectedDocument);
            }
        }

        private void OnClick(object sender, System.EventArgs e)
        {
            // A second click toggles the popup closed instead of reopening it.
            if (imageSelectPopup != null && imageSelectPopup.IsOpen)
            {
                // close the popup if it is open
                imageSelectPopup.IsOpen = false;
                return;
            }

            // open the popup...

            var viewModel = ViewModel;
            if (viewModel == null)
            {
                return;
            }

            // Properties that are not user-settable never open the popup.
            if (!viewModel.IsUserSettable)
            {
                return;
            }

            // Read on every click and assigned as the popup's DataContext before each opening.
            var documentDependencyContainer = viewModel.DocumentDependencyContainer;

            if (imageSelectPopup == null)
            {
                // Create SelectImageControl...

                var selectDocumentControl = new SelectDocumentControl
                {
                    FilterDocumentTypes = new System.Collections.ObjectModel.ObservableCollection<string>(viewModel.AcceptedDocTypeFilter),
                    Uid = viewModel.UidPrefix + "_Select_Uid"
                };
                // Cycle keeps Tab navigation inside the selection control.
                selectDocumentControl.SetValue(KeyboardNavigation.TabNavigationProperty, KeyboardNavigationMode.Cycle);

                imageSelectPopup = new ElementPopup
                {
                    MinWidth = 10,
                    MinHeight = 10,
                    StaysOpen = false,
                    Name = "SelectDocumentControl",
                    Uid = viewModel.UidPrefix + "_PopupUid",
                    IsFloatable = false,
                    AdvancedModeVisibility = Visibility.Hidden,
                    Focusable = true,
                    Content = selectDocumentControl
                };

                // close popup if escape is pressed
                var cmdEscape = new RelayCommand(param => imageSelectPopup.IsOpen = false);
                imageSelectPopup.InputBindings.Add(new KeyBinding(cmdEscape, new KeyGesture(Key.Escape)));

                // deterministic focus...
                // 1. find the first focusable/tabstop child of imageSelectPopup AFTER layout has been updated/rendered...
                imageSelectPopup.Opened += delegate
                                                {
                                                    // The first control in visual-tree order that is
                                                    // both focusable and a tab stop gets focus; if there
                                                    // is none, focus stays where it was.
                                                    var child = ExtendedVisualTreeHelper.FindAllVisualChildren(imageSelectPopup.Content)
                                                               .OfType<Control>()
                                                               .FirstOrDefault(c => c.Focusable && c.IsTabStop);

                                                    if (child != null)
                                                    {
                                                        // 2. set focus...
                                                        child.Focus();
                                                    }
                                                };


                // A selection closes the popup through OnSelectedDocumentChanged, and the Closed
                // handler then passes the document on.
                selectDocumentControl.SelectedDocumentChanged += OnSelectedDocumentChanged;
                imageSelectPopup.Closed += OnImageSelectPopupClosed;
            }
            else
            {
                var selectDocumentControl = imageSelectPopup.Content as SelectDocumentControl;
                if (selectDocumentControl != null)
                {
                    // Clearing the flag keeps a SelectedDocument left over from an earlier opening
                    // from being applied again.
                    isSelectedDocumentChanged = false;
                }
            }

            imageSelectPopup.DataContext = documentDependencyContainer;
            // The popup opens at the mouse pointer, moved 10 units up and to the left.
            imageSelectPopup.Placement = PlacementMode.MousePoint;
            imageSelectPopup.VerticalOffset = -10;
            imageSelectPopup.HorizontalOffset = -10;
            imageSelectPopup.IsOpen = true;
        }

        private void OnSelectedDocumentChanged(object sender, System.EventArgs e)
        {
            if (imageSelectPopup == null)
            {
                return;
            }

            imageSelectPopup.IsOpen = false;
            isSelectedDocumentChanged = true;
        }
    }
}
