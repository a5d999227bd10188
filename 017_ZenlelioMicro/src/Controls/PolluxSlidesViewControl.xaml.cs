/*
 * Shows the scanner's trays in an outer list view, each tray row holding a nested slide list view,
 * and keeps two private lists of the selected trays and slides in step with the WPF selection so
 * that menu entries and handlers can act on them. The selection handlers link the two levels:
 * selecting a slide selects its tray, deselecting a tray's last selected slide deselects the tray,
 * and deselecting a tray clears that tray's slide selection. Context menu opening handlers enable
 * entries from those lists and rebuild the profile submenus from the scan profile files, and
 * clicks on those submenus assign profiles. Routed command handlers take their slide from the
 * clicked row rather than from the lists. Renaming a slide first copies its files to the new name
 * and only then writes the name back to the slide. OnLoaded must run to subscribe to the scan
 * manager, whose property changes drive scrolling to the frame of interest, filter refreshes and
 * position updates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.Acquisition.Windows;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Reflection;
using DocumentContainer = Zenlelio.Micro.Application.DocumentContainer;
using DocumentContainerArea = Zenlelio.Micro.Application.DocumentContainerArea;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// interaction logic for PolluxSlidesViewControl.xaml
    /// </summary>
    [ViewControl("PolluxSlidesViewControl", typeof(PolluxSlidesView))]
    public partial class PolluxSlidesViewControl : ViewControl
    {
        #region Members.

        /// <summary>
        /// A metadata list of the NamingConvention enum values, built once per control instance and
        /// handed out unchanged through NamingModes.
        /// </summary>
        private MetadataListItemCollection namingModes = MetadataListItemCollection.ForEnum(typeof (NamingConvention));

        // The tray item collection contains the current selected tray items.
        private List<TrayItem> selectedTrayItemList;

        // The slide item collection contains the current selected slide items.
        private List<SlideItem> selectedSlideItemList;

        // The view source for the filterd ttray items.
        private CollectionViewSource itemsViewSource;

        // An internal lock to avoid infinite selection events after removing selected slides.
        private bool lockNamingMultiSelection;

        #endregion Members.

        #region GUI operations.
        // Add one routed UI command to notification error extended slide items.
        private static RoutedUICommand showErrorInfoCommand;

        // Add one routed UI command to open the scan profile wizard.
        private static RoutedUICommand actionMenuOpenWizardCommand;
        // Add one routed UI command to open the save adapted profile dialog.
        private static RoutedUICommand actionMenuOpenSaveAdaptedProfileCommand;
        // Add one routed UI command to show properties.
        private static RoutedUICommand actionMenuShowPropertiesCommand;
        // Add one rounted UI command to open the scann profile wizard with offline hardware settings.
        private static RoutedUICommand actionMenuOpenWizardwoHWCommand;
        // Add one routed UI command to open the scann profile wizard for coarse focus detection.
        private static RoutedUICommand actionMenuOpenWizardTissueDetectionCommand;

        /// <summary>
        /// Gets the routed UI command for notification of extended slide item errors.
        /// </summary>
        public static ICommand ShowErrorInfoCommand
        {
            // The command is created on first read and then reused. Because the field is static,
            // every instance of this control and every markup reference gets the same command
            // object, and routed command bindings match commands by that object.
            get
            {
                if (showErrorInfoCommand == null)
                {
                    // The parameterless constructor leaves the command's Name and Text empty, so
                    // any caption shown for it has to come from the markup.
                    showErrorInfoCommand = new RoutedUICommand();
                }
                return showErrorInfoCommand;
            }
        }

        /// <summary>
        /// Gets the routed UI command for opening of the scan profile wizard.
        /// </summary>
        public static ICommand ActionMenuOpenWizardCommand
        {
            get
            {
                // Same lazy creation as ShowErrorInfoCommand. The handlers named after this
                // command below allow it only while the scan manager is idle, and they move the
                // slide to the preview position before showing the wizard.
                if (actionMenuOpenWizardCommand == null)
                {
                    actionMenuOpenWizardCommand = new RoutedUICommand();
                }
                return actionMenuOpenWizardCommand;
            }
        }

        /// <summary>
        /// Gets the routed UI command for opening of the scan profile wizard with offline hardware settings.
        /// </summary>
        public static ICommand ActionMenuOpenWizardwoHWCommand
        {
            get
            {
                // Same lazy creation. The handlers named after this command below allow it at any
                // time, with no move of the slide.
                if (actionMenuOpenWizardwoHWCommand == null)
                {
                    actionMenuOpenWizardwoHWCommand = new RoutedUICommand();
                }
                return actionMenuOpenWizardwoHWCommand;
            }
        }

        /// <summary>
        /// Gets the routed UI command for opening of the scann profile wizard for coarse focus detection.
        /// </summary>
        public static ICommand ActionMenuOpenWizardTissueDetectionCommand
        {
            get
            {
                // Same lazy creation. The handlers named after this command below allow it only
                // for a slide that has reached the slide preview state.
                if (actionMenuOpenWizardTissueDetectionCommand == null)
                {
                    actionMenuOpenWizardTissueDetectionCommand = new RoutedUICommand();
                }
                return actionMenuOpenWizardTissueDetectionCommand;
            }
        }

        /// <summary>
        /// Gets the routed UI command for opening of the save adapted profile dialog.
        /// </summary>
        public static ICommand ActionMenuOpenSaveAdaptedProfileCommand
        {
            get
            {
                // Same lazy creation. The handlers named after this command below allow it only
                // for a slide whose profile has been modified.
                if (actionMenuOpenSaveAdaptedProfileCommand == null)
                {
                    actionMenuOpenSaveAdaptedProfileCommand = new RoutedUICommand();
                }
                return actionMenuOpenSaveAdaptedProfileCommand;
            }
        }

        /// <summary>
        /// Gets the routed UI command for show properties.
        /// </summary>
        public static ICommand ActionMenuShowPropertiesCommand
        {
            get
            {
                // Same lazy creation. The handler named after this command below shows the slide's
                // profile as XML.
                if (actionMenuShowPropertiesCommand == null)
                {
                    actionMenuShowPropertiesCommand = new RoutedUICommand();
                }
                return actionMenuShowPropertiesCommand;
            }
        }
        #endregion GUI operations.

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="viewer"></param>
        public PolluxSlidesViewControl(ViewerBase viewer)
            : base(viewer)
        {
            // The DataContext is set before InitializeComponent, so bindings created while the
            // markup loads resolve against the viewer from the start.
            DataContext = viewer;

            // Both lists are created before InitializeComponent because the selection handlers
            // wired in markup add to them, and those handlers must never find them null.
            this.selectedTrayItemList = new List<TrayItem>();
            this.selectedSlideItemList = new List<SlideItem>();

            InitializeComponent();

            // The resource is looked up after InitializeComponent, because resources defined in
            // markup exist only once it has run. A missing resource, or one of another type,
            // leaves itemsViewSource null and no filter is set.
            this.itemsViewSource = Resources["FilteredTrayItems"] as CollectionViewSource;
            if (itemsViewSource != null)
            {
                           // Only trays that are not hidden and that have slides stay in the view.
                           // For example, an empty tray or a hidden tray drops out. The predicate
                           // runs again whenever the view is refreshed, which
                           // ScanManager_PropertyChanged does on FilteredTrayItems. Every item in
                           // the source is expected to be a TrayItem.
                           this.itemsViewSource.View.Filter = (trayItemObject) =>
                           {
                               var trayItem = trayItemObject as TrayItem;
                               return ((trayItem.IsHiddenTray == false) && (trayItem.HasSlides));
                           };
            }
        }

        /// <summary>
        /// Gets the naming modes.
        /// </summary>
        public MetadataListItemCollection NamingModes
        {
            get { return this.namingModes; }
        }

        /// <summary>
        /// Gets whether one tray is selected.
        /// </summary>
        public bool IsOnlyOneTraySelected
        {
            // True for exactly one tray. Zero or two selected trays both give false. The Load
            // entry in the tray menu is enabled from this.
            get { return this.selectedTrayItemList.Count == 1; }
        }

        /// <summary>
        /// Gets whether one slide is selected.
        /// </summary>
        public bool IsOnlyOneSlideSelected
        {
            // True for exactly one slide. The move to preview, move to scan and Properties entries
            // in the slide menu are enabled from this, and the move handlers check the same count
            // again.
            get { return this.selectedSlideItemList.Count == 1; }
        }

        /// <summary>
        /// Gets the list of groups which has no access right to reopen finished scans.
        /// </summary>
        public static List<long> GroupsWithNoFunctionAccess
        {
            get
            {
                // Reads the group ids of the temporary profile document category from the access
                // rights singleton. When that category is absent, a new empty list is returned, so
                // this property never yields null from that branch.
                if (GUIAccessRights.Instance.DocumentCategories.Contains("AxioScanTemporaryProfile"))
                {
                    return GUIAccessRights.Instance.DocumentCategories["AxioScanTemporaryProfile"].NoAccess;
                }
                return new List<long>();
            }
        }

        #region Methods

        /// <summary>
        /// Handles the OnLoaded event of the root view.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        public void OnLoaded(object sender, RoutedEventArgs e)
        {
            // ensure that the event is only once attached to the property changed event and not duplicated
            ScanManager.Instance.PropertyChanged -= this.ScanManager_PropertyChanged;
            // Removing a handler that was never added does nothing. The pair therefore leaves
            // exactly one subscription however often Loaded fires, for example when the view is
            // unloaded and shown again.
            ScanManager.Instance.PropertyChanged += this.ScanManager_PropertyChanged;
        }

        /// <summary>
        /// Handles the selection-changed event of the TrayListView.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void OnTrayListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes raised by an ExtendedListView itself, compared by exact type,
            // update the tray selection. Anything else that bubbles up from inside a row, such as
            // a combo box change, is handled further down.
            if (e.OriginalSource.GetType() == typeof(ExtendedListView))
            {
                // Each newly selected tray is recorded. The call with false leaves that tray's
                // slide list as it is, because ManageSlideListViewSelectionOfTray acts only when
                // clearing.
                foreach(var addedItem in e.AddedItems)
                {
                    TrayItem trayItem = addedItem as TrayItem;
                    if (trayItem != null)
                    {
                        this.selectedTrayItemList.Add(trayItem);
                        this.ManageSlideListViewSelectionOfTray(trayItem, false);
                    }
                }
                // A deselected tray is removed from the list and the selection in its nested slide
                // list is cleared. The slide list's own selection handler then removes those
                // slides from selectedSlideItemList.
                foreach(var removedItem in e.RemovedItems)
                {
                    TrayItem trayItem = removedItem as TrayItem;
                    if (trayItem != null)
                    {
                        this.selectedTrayItemList.Remove(trayItem);
                        this.ManageSlideListViewSelectionOfTray(trayItem, true);
                    }
                }
                // The event is marked handled, so it does not bubble on to outer selectors, and
                // the naming logic below does not run for list selection changes.
                e.Handled = true;
                return;
            }

            // The lock stops re-entry, because setting NamingString on slides below can raise
            // further selection events that bubble back here. Nothing is done while the scan
            // manager reports that an import is running.
            if (this.lockNamingMultiSelection || ScanManager.Instance.IsImportRunning)
            {
                return;
            }

            // The lock is taken before any early exit, so every exit path below must release it.
            // Otherwise all later naming changes would be ignored.
            this.lockNamingMultiSelection = true;

            var trayItemListView = sender as ListView;
            // The sender must be a loaded ListView, because row containers are looked up through
            // its ItemContainerGenerator.
            if (trayItemListView == null || !trayItemListView.IsLoaded)
            {
                this.lockNamingMultiSelection = false;
                return;
            }

            // Only a change in a combo box named Naming that has a value counts. Its chosen string
            // is copied to every slide whose row is selected, in every tray. For example, picking
            // a value while three slides are selected across two trays sets all three. Rows
            // without a generated container are skipped.
            var cb = e.OriginalSource as ComboBox;
            if (cb != null && cb.Name == "Naming" && cb.SelectedValue != null)
            {
                foreach (TrayItem trayItem in trayItemListView.Items)
                {
                    var trayItemListViewItem = trayItemListView.ItemContainerGenerator.ContainerFromItem(trayItem) as ListViewItem;
                    if (trayItemListViewItem != null)
                    {
                        // The first ListView found below the tray row is taken as that tray's
                        // slide list.
                        var slideListView = ExtendedVisualTreeHelper.FindVisualChild(trayItemListViewItem, typeof(ListView), true) as ListView;
                        if (slideListView != null)
                        {
                            foreach (SlideItem slideItem in slideListView.Items)
                            {
                                var slideListViewItem =
                                    slideListView.ItemContainerGenerator.ContainerFromItem(slideItem) as ListViewItem;
                                if (slideListViewItem != null && slideListViewItem.IsSelected)
                                {
                                    slideItem.NamingString = (string) cb.SelectedValue;
                                }
                            }
                        }
                    }
                }
            }
            // Released so that the next combo box change by the user is handled again.
            this.lockNamingMultiSelection = false;
        }

        /// <summary>
        /// Handles the selection-changed event of the SlideListView.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void OnSlidesListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the slide list's own selection changes are handled here. Changes bubbling up
            // from inner controls pass through untouched and are not marked handled.
            if (e.OriginalSource.GetType() == typeof(ExtendedListView))
            {
                // Support CTRL+Selection and SHIFT+Selection
                bool bAdd = (Keyboard.IsKeyDown(Key.LeftCtrl) ||
                            Keyboard.IsKeyDown(Key.RightCtrl) ||
                            Keyboard.IsKeyDown(Key.LeftShift) ||
                            Keyboard.IsKeyDown(Key.RightShift));

                // Each added slide is recorded. If no selected tray has a Position equal to the
                // slide's FrameOnTrayPos, that tray is selected in the tray list. Without Ctrl or
                // Shift held, the tray selection is cleared first, so a plain click on a slide in
                // tray 3 leaves tray 3 as the only selected tray. Clearing raises tray removals,
                // and the tray selection handler then clears the other trays' slide selections.
                foreach(var addedItem in e.AddedItems)
                {
                    SlideItem slideItem = addedItem as SlideItem;
                    if (slideItem != null)
                    {
                        this.selectedSlideItemList.Add(slideItem);

                        bool bTrayExist = false;
                        foreach(var trayItem in this.selectedTrayItemList)
                        {
                            if (trayItem.Position == slideItem.FrameOnTrayPos)
                            {
                                bTrayExist = true;
                                break;
                            }
                        }
                        if (!bTrayExist)
                        {
                            ManageTrayListViewSelection(ScanManager.Instance.GetTrayItem(slideItem.FrameOnTrayPos), false, bAdd);
                        }
                    }
                }
                // A tray is deselected only when the removed slide was the last selected slide on
                // it. For example, with slides 1 and 2 of tray 4 selected, deselecting slide 1
                // keeps tray 4 selected, and then deselecting slide 2 removes tray 4.
                foreach(var removedItem in e.RemovedItems)
                {
                    var slideItem = removedItem as SlideItem;
                    if (slideItem != null)
                    {
                        this.selectedSlideItemList.Remove(slideItem);

                        bool bSlideExist = false;
                        foreach(var tmpSlideItem in this.selectedSlideItemList)
                        {
                            if (tmpSlideItem.FrameOnTrayPos == slideItem.FrameOnTrayPos)
                            {
                                bSlideExist = true;
                                break;
                            }
                        }
                        if (!bSlideExist)
                        {
                            // The tray is searched only among the selected trays, matched by
                            // position. A tray that is not selected needs no change.
                            Predicate<TrayItem> tiPred = (tI) => { return (tI.Position == slideItem.FrameOnTrayPos); };
                            TrayItem trayItem = this.selectedTrayItemList.Find(tiPred);
                            if (trayItem != null)
                            {
                                ManageTrayListViewSelection(trayItem, true, bAdd);
                            }
                        }
                    }
                }
                // The event is marked handled so the tray list's selection handler does not treat
                // it as a tray change.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Expand / Collapse of tray slide lists.
        /// </summary>
        /// <param name="trayItem"></param>
        /// <param name="clearSelection"></param>
        /// <param name="bAdd"></param>
        private void ManageTrayListViewSelection(TrayItem trayItem, bool clearSelection, bool bAdd)
        {
            // A null tray is ignored, for example when GetTrayItem gives no tray for the slide's
            // position.
            if (trayItem == null)
            {
                return;
            }

            // With clearSelection set, only this tray is removed. Otherwise the tray is added, and
            // the other trays are cleared first unless bAdd is set because Ctrl or Shift is held.
            // Any change to SelectedItems raises the tray list's SelectionChanged event, which
            // keeps selectedTrayItemList current.
            if (clearSelection)
            {
                this.trayListView.SelectedItems.Remove(trayItem);
            }
            else
            {
                if (!bAdd) this.trayListView.SelectedItems.Clear();

                this.trayListView.SelectedItems.Add(trayItem);
            }
        }

        /// <summary>
        /// Expand/Collapse of tray items.
        /// </summary>
        /// <param name="trayItem"></param>
        /// <param name="clearSelection"></param>
        private void ManageSlideListViewSelectionOfTray(TrayItem trayItem, bool clearSelection)
        {
            // The container is null when the tray row has not been generated. In that case nothing
            // happens.
            ListViewItem trayItemListViewItem = this.trayListView.ItemContainerGenerator.ContainerFromItem(trayItem) as ListViewItem;
            if (trayItemListViewItem != null)
            {
                if (VisualTreeHelper.GetChildrenCount(trayItemListViewItem) > 0)
                {
                    // This walks a fixed visual layout: the row's first child is a Border, its
                    // first child is a GridViewRowPresenter, and that one's first child is a
                    // ContentPresenter. The casts throw if the row template has another layout, so
                    // any template change has to keep this order.
                    Border border = (Border)VisualTreeHelper.GetChild(trayItemListViewItem, 0);
                    GridViewRowPresenter gvRowPresenter = (GridViewRowPresenter)VisualTreeHelper.GetChild(border, 0);
                    ContentPresenter cPresenter = (ContentPresenter)VisualTreeHelper.GetChild(gvRowPresenter, 0);
                    DataTemplate dataTempl = cPresenter.ContentTemplate;
                    // FindName looks up the named element inside the template instance applied to
                    // this presenter, not in the control's own name scope.
                    object uiElem = dataTempl.FindName("slideListView", cPresenter);
                    if (uiElem is ExtendedListView)
                    {
                        ExtendedListView slidesListView = uiElem as ExtendedListView;
                        // Only clearing does anything. Setting SelectedIndex to -1 deselects every
                        // slide in that tray, which raises removal events in the slide list's own
                        // handler.
                        if (clearSelection)
                        {
                            slidesListView.SelectedIndex = -1;
                            slidesListView.SelectedItem = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles PropertyChanged events of the scan manager instance.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void ScanManager_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The handler picks its action from the property name, compared ordinally, so the
            // names must match exactly, including case.
            if (e.PropertyName.Equals("FrameOfInterest", StringComparison.Ordinal))
            {
                ShowFrameItems();
            }
            else if (e.PropertyName.Equals("FilteredTrayItems", StringComparison.Ordinal))
            {
                // Runs the hidden and empty tray filter from the constructor again.
                this.itemsViewSource.View.Refresh();
            }
            else if (e.PropertyName.Equals("SlideScannerPosition", StringComparison.Ordinal))
            {
                // Only a change to the scan position triggers this. A move to any other position
                // leaves the tray rows as they are.
                if (ScanManager.Instance.SlideScanner.ActualSlideScannerPosition == SlideScannerPositions.Scan)
                {
                    foreach (TrayItem trayItem in this.trayListView.Items)
                    {
                        // Raise for all tray items the property-changed event - to update GUI - so, that the visible of
                        // "Move to preview position" items are right again.
                        trayItem.RaisePropertyChanged("Position");
                    }
                }
            }
        }

        /// <summary>
        /// Scrolls the trays item list to show the tray item of the frame of interest. 
        /// </summary>
        private void ShowFrameItems()
        {
            // Looks for the tray whose Position equals the frame of interest, scrolls it into
            // view, makes it the only selected tray and expands it. If no tray has that position,
            // nothing changes.
            int trayPosition = ScanManager.Instance.FrameOfInterest;
            ListViewItem trayItemListViewItem = null;

            foreach (TrayItem trayItem in this.trayListView.Items)
            {
                if (trayItem.Position == trayPosition)
                {
                    this.trayListView.ScrollIntoView(trayItem);
                    // Setting SelectedIndex replaces any multiple selection with this single tray,
                    // which raises the usual tray removal events.
                    this.trayListView.SelectedIndex = this.trayListView.Items.IndexOf(trayItem);

                    // find related ListViewItem
                    trayItemListViewItem = this.trayListView.ItemContainerGenerator.ContainerFromItem(trayItem) as ListViewItem;
                    // The container exists only if the row has been generated. When it is null,
                    // the tray is still selected but it is not expanded.
                    if (trayItemListViewItem != null)
                    {
                        // search for the expander using a tree search algorithm, as we cannot access it directly
                        DependencyObject dependency = trayItemListViewItem;
                        // The search goes down through first children only, until it reaches a
                        // ContentPresenter whose template holds a trayExpander, and it stops at a
                        // leaf. After expanding, the method returns, so later trays are never
                        // looked at.
                        do
                        {
                            if (VisualTreeHelper.GetChildrenCount(dependency) <= 0)
                            {
                                break;
                            }

                            dependency = VisualTreeHelper.GetChild(dependency, 0);
                            if (dependency != null && dependency is ContentPresenter)
                            {
                                ContentPresenter cp = dependency as ContentPresenter;
                                Expander expander = cp.ContentTemplate.FindName("trayExpander", cp) as Expander;
                                if (expander != null)
                                {
                                    expander.IsExpanded = true;
                                    return;
                                }
                            }
                        } 
                        while (dependency != null);
                    }
                }
            }
        }

        /// <summary>
        /// Handle click-events of the "Move to preview position" context menu-entry in the slide item list context menu.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void MenuItemMove2PreviewPosition_Click(object sender, RoutedEventArgs e)
        {
            // Acts only when exactly one slide is selected. The move uses that slide's tray
            // position and its position on the frame. An open magazine door stops the move with a
            // hint, localized by key with an English fallback.
            if (this.selectedSlideItemList.Count == 1)
            {
                if (!ScanManager.Instance.IsDoorClosed)
                {
                    ExtendedMessageBox.Show(Localizer.Instance.GetString("PolluxScanViewModel_DoorNotClosedProperly", "Can't load/unload tray because magazine door is not closed properly!\n\n Please close the magazine door first!"),
                        Localizer.Instance.GetString("PolluxScanViewModel_Hint", "Hint"), MessageBoxButton.OK);
                    return;
                }
                ScanManager.Instance.InteractiveMoveToPreview(
                    this.selectedSlideItemList[0].FrameOnTrayPos,
                    this.selectedSlideItemList[0].SlideOnFramePos);
            }
        }

        /// <summary>
        /// Handle click-events of the "Move to scan position" context menu-entry in the slide item list context menu.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void MenuItemMove2ScanPosition_Click(object sender, RoutedEventArgs e)
        {
            // Same guard and door check as the preview move. Only the call to
            // InteractiveMoveToScan differs.
            if (this.selectedSlideItemList.Count == 1)
            {
                if (!ScanManager.Instance.IsDoorClosed)
                {
                    ExtendedMessageBox.Show(Localizer.Instance.GetString("PolluxScanViewModel_DoorNotClosedProperly", "Can't load/unload tray because magazine door is not closed properly!\n\n Please close the magazine door first!"),
                        Localizer.Instance.GetString("PolluxScanViewModel_Hint", "Hint"), MessageBoxButton.OK);
                    return;
                }
                ScanManager.Instance.InteractiveMoveToScan(
                    this.selectedSlideItemList[0].FrameOnTrayPos,
                    this.selectedSlideItemList[0].SlideOnFramePos);
            }
        }

        /// <summary>
        /// Handle click-events of the "Open" context menu-entry in the slide item list context menu.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void MenuItemOpenClick(object sender, RoutedEventArgs e)
        {
            // Each selected slide is treated on its own and can open up to two documents. The main
            // image opens if the slide is finished and the file exists. The third-party format
            // file opens if the slide is not in work, that file exists, and its state is base
            // image result or slide preview.
            if (this.selectedSlideItemList.Count > 0)
            {
                PolluxSlidesView polluxSlideView = this.Viewer as PolluxSlidesView;
                if (polluxSlideView != null)
                {
                    foreach(SlideItem slItem in this.selectedSlideItemList)
                    {
                        // Slides with no main image path at all are skipped, even if a third-party
                        // format file is on disk.
                        if (slItem.ImageFile(ScanImages.Default) != null && !slItem.ImageFile(ScanImages.Default).Equals(String.Empty))
                        {
                            if (slItem.IsFinished && File.Exists(slItem.ImageFile(ScanImages.Default)))
                            {
                                polluxSlideView.OpenSelectedDocument(slItem.ImageFile(ScanImages.Default));
                            }

                            if ((!slItem.IsInWork) && (File.Exists(slItem.ImageFile(ScanImages.ThirdPartyFormat))))
                            {
                                // Open the third party format image only for slides in the base image result or slide preview state.
                                if ((slItem.SlideProcessingState == SlideState.Slide_Finished) || (slItem.SlideProcessingState == SlideState.Slide_Previewed))
                                {
                                    polluxSlideView.OpenSelectedDocument(slItem.ImageFile(ScanImages.ThirdPartyFormat));
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handle click-events of the "Load" context menu-entry in the tray item list context menu.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void MenuItemLoadTrayClick(object sender, RoutedEventArgs e)
        {
            // Handled is set first, so every exit path stops bubbling, including the one through
            // the door hint.
            e.Handled = true;
            if (this.selectedTrayItemList.Count == 1)
            {
                // Check wether slide magazine door is open.
                if (!ScanManager.Instance.IsDoorClosed)
                {
                    ExtendedMessageBox.Show(Localizer.Instance.GetString("PolluxScanViewModel_DoorNotClosedProperly", "Can't load/unload tray because magazine door is not closed properly!\n\n Please close the magazine door first!"),
                        Localizer.Instance.GetString("PolluxScanViewModel_Hint", "Hint"), MessageBoxButton.OK);
                    return;
                }
                // Load and unload take the tray's Position and run only when exactly one tray is
                // selected.
                ScanManager.Instance.InteractiveLoadUnload(this.selectedTrayItemList[0].Position);
            }
        }

        /// <summary>
        ///  Select all slides for processing (i.e. mark it with a checkbox) in the selected trays.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void MenuItemSelectAllofSelectedTraysClick(object sender, RoutedEventArgs e)
        {
            // Every slide of each selected tray is marked through SelectAllSlides4Processing. With
            // no tray selected, nothing changes.
            e.Handled = true;
            foreach (TrayItem ti in this.selectedTrayItemList)
            {
                ti.SelectAllSlides4Processing(true);
            }
        }

        /// <summary>
        ///  Select all slides for processing (i.e. mark it with a checkbox) in all trays uploaded at this moment in the scan queue. 
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void MenuItemSelectAllofAllTraysClick(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            // As we use the currently displayed Item collection from the SlideScanner, this back the correct items. 
            // It would also be possible to use a new collection which could be constructed on this place with the 
            // position information stored in QueuedTray. But we want to show on which trays we operate by showing 
            // it on the screen this action is more defined for the user. We must ensure that new incomming Trays 
            // will not be selected by this action.
            foreach (TrayItem ti in this.trayListView.Items)
            {
                // Trays are taken from the list's current items, so only the trays shown at the
                // moment of the click are marked.
                ti.SelectAllSlides4Processing(true);
            }
        }

        /// <summary>
        ///  Deselect all slides for processing (i.e. unmark the checkboxes) in the selected trays.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void MenuItemDeselectAllOfSelectedTraysClick(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            // The counterpart of the select handler: every slide of each selected tray is
            // unmarked.
            foreach (TrayItem ti in this.selectedTrayItemList)
            {
                ti.SelectAllSlides4Processing(false);
            }
        }

        /// <summary>
        ///  Deselect all slides for processing (i.e. unmark the checkboxes) in all trays uploaded at this moment in the scan queue. 
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void MenuItemDeselectAllOfAllTraysClick(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            // Unmarks the slides of every tray currently shown in the list.
            foreach (TrayItem ti in this.trayListView.Items)
            {
                ti.SelectAllSlides4Processing(false);
            }
        }

        /// <summary>
        /// Select the selected slide items for next tray processing.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void MenuItemSelectAllSelectedClick(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            // Works only on the highlighted slide rows, unlike the tray variants, which cover
            // whole trays.
            foreach (SlideItem si in this.selectedSlideItemList)
            {
                si.IsSelectedforProcessing = true;
            }
        }

        /// <summary>
        /// Deselect the selected slide items for next tray processing.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void MenuItemDeselectAllSelectedClick(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            // Unmarks only the highlighted slide rows, leaving the other slides of their trays as
            // they are.
            foreach (SlideItem si in this.selectedSlideItemList)
            {
                si.IsSelectedforProcessing = false;
            }
        }

        /// <summary>
        /// Handle click-events of the "Expand all" context menu-entry in the slide item list context menu.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void MenuItemExpandAllClick(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            // bSelectedOnly keeps its default of false, so every tray with a generated row is
            // expanded.
            this.HandleExpanderBehavior(true);
        }

        /// <summary>
        /// Handle click-events of the "Collapse all" context menu-entry in the slide item list context menu.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void MenuItemCollapseAllClick(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            this.HandleExpanderBehavior(false);
        }

        /// <summary>
        /// Handle click-events of the "Expand selected" context menu-entry in the slide item list context menu.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void MenuItemExpandAllSelectedClick(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            // Passing true limits the change to the trays in selectedTrayItemList.
            this.HandleExpanderBehavior(true, true);
        }

        /// <summary>
        /// Handle click-events of the "Collapse selected" context menu-entry in the slide item list context menu.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void MenuItemCollapseAllSelectedClick(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            this.HandleExpanderBehavior(false, true);
        }

        /// <summary>
        /// Handle click-events of the "Assign profile" - submenu entries of the "Assign profile" context menu-entry in the tray item list.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void MenuItemAssignProfileOnTrayClick(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            var menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                // The profile category is read again from disk before the lookup, so the
                // collection holds an item for the clicked file even if the file appeared after
                // the last refresh.
                DocumentInfoCollection docInfoColl = ApplicationDocumentManager.Instance.Categories[DocumentCategories.ScanProfiles].FindDataFiles(FindFileModes.None);
                ApplicationDocumentManager.Instance.Categories[DocumentCategories.ScanProfiles].RefreshFromFileInfos(docInfoColl);

                // The category is cast with as and is expected to be a ScanProfileCollection.
                ScanProfileCollection scanProfileCollection = ApplicationDocumentManager.Instance.Categories[DocumentCategories.ScanProfiles] as ScanProfileCollection;

                FileInfo fileInfo = menuItem.Tag as FileInfo;
                if (fileInfo != null)
                {
                    // The lookup uses the Name of the FileInfo that CreateScanProfileContextMenu
                    // stored in Tag. If no profile matches, every slide keeps its current profile.
                    ScanProfile scanProfile = scanProfileCollection.TryFindItemByName(fileInfo.Name);
                    if (scanProfile != null)
                    {
                        // Every slide of each selected tray gets the profile, whether or not its
                        // row is selected.
                        foreach (TrayItem trayItem in this.selectedTrayItemList)
                        {
                            foreach (SlideItem slideItem in trayItem.SlideItems)
                            {
                                slideItem.Profile2Use = scanProfile;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handle click-events of the "Assign profile" - submenu entries of the "Assign profile" context menu-entry in the slide item list.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void MenuItemAssignProfileOnSlideClick(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            var menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                // Same refresh and lookup as the tray variant.
                DocumentInfoCollection docInfoColl = ApplicationDocumentManager.Instance.Categories[DocumentCategories.ScanProfiles].FindDataFiles(FindFileModes.None);
                ApplicationDocumentManager.Instance.Categories[DocumentCategories.ScanProfiles].RefreshFromFileInfos(docInfoColl);

                ScanProfileCollection scanProfileCollection = ApplicationDocumentManager.Instance.Categories[DocumentCategories.ScanProfiles] as ScanProfileCollection;

                FileInfo fileInfo = menuItem.Tag as FileInfo;
                if (fileInfo != null)
                {
                    ScanProfile scanProfile = scanProfileCollection.TryFindItemByName(fileInfo.Name);
                    if (scanProfile != null)
                    {
                        // Only the selected slides get the profile.
                        foreach (SlideItem slideItem in this.selectedSlideItemList)
                        {
                            slideItem.Profile2Use = scanProfile;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handle click-events of the "Set to 'New'" context menu-entry in the slide item list context menu.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void MenuItemSetToNewClick(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            // Reset is called on every selected slide, whatever state it is in.
            foreach (SlideItem slideItem in this.selectedSlideItemList)
            {
                slideItem.Reset();
            }
        }

        /// <summary>
        /// Handle click-events of the "Set to 'Prescan'" context menu-entry in the slide item list context menu.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void MenuItemSetToPreviewedClick(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            foreach (SlideItem slideItem in this.selectedSlideItemList)
            {
                // Only slides whose last successful state is inBaseImageResult or later in the
                // SlideState order are reset, and the others are skipped without notice. The menu
                // entry is enabled by the same test, so it is enabled as soon as any one selected
                // slide passes.
                if (slideItem.LastSuccessfulProcessingState >= SlideState.Slide_Finished)
                {
                    slideItem.Reset2Previewed();
                }
            }
        }

        /// <summary>
        /// Expand / Collapse the tray trees in the tray item list. When 'bSelectedOnly' is true, only the selected trays
        /// will be expanded / collapsed.
        /// </summary>
        /// <param name="bExpand"></param>
        /// <param name="bSelectedOnly"></param>
        internal void HandleExpanderBehavior(bool bExpand, bool bSelectedOnly = false)
        {
            ListViewItem trayItemListViewItem = null;

            foreach (TrayItem trayItem in this.trayListView.Items)
            {
                // With bSelectedOnly false every tray qualifies. Otherwise only the trays in
                // selectedTrayItemList do.
                if (!(bSelectedOnly) || this.selectedTrayItemList.IndexOf(trayItem) != -1)
                {
                    trayItemListViewItem = this.trayListView.ItemContainerGenerator.ContainerFromItem(trayItem) as ListViewItem;
                    if (trayItemListViewItem != null)
                    {
                        // search for the expander using a tree search algorithm, as we cannot access it directly
                        DependencyObject dependency = trayItemListViewItem;
                        // The same first-child search as in ShowFrameItems. Here break moves on to
                        // the next tray instead of leaving the method, so every qualifying tray is
                        // handled. Rows without a container are skipped.
                        do
                        {
                            if (VisualTreeHelper.GetChildrenCount(dependency) <= 0)
                            {
                                break;
                            }

                            dependency = VisualTreeHelper.GetChild(dependency, 0);
                            if (dependency != null && dependency is ContentPresenter)
                            {
                                ContentPresenter cp = dependency as ContentPresenter;
                                Expander expander = cp.ContentTemplate.FindName("trayExpander", cp) as Expander;
                                if (expander != null)
                                {
                                    expander.IsExpanded = bExpand;
                                    break;
                                }
                            }
                        }
                        while (dependency != null);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the tray item list context menu.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void OnTrayItemListContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // The menu is taken from the element the event was raised on. Only the menu named
            // trayListViewContextMenu is changed, so slide menus with another name pass through.
            FrameworkElement fe = e.Source as FrameworkElement;
            ContextMenu cm = fe.ContextMenu;
            if (cm.Name == "trayListViewContextMenu")
            {
                foreach (var item in cm.Items)
                {
                    MenuItem menuItem = item as MenuItem;
                    if (menuItem != null)
                    {
                        // Submenu entries that act on selected trays are enabled when at least one
                        // tray is selected.
                        if (menuItem.Items.Count > 0)
                        {
                            foreach (var subMenuItem in menuItem.Items)
                            {
                                MenuItem subMenu = subMenuItem as MenuItem;
                                if (subMenu != null)
                                {
                                    switch (subMenu.Name)
                                    {
                                        case "menuItemSelectAll4ProcessingOfSelected":
                                        case "menuItemDeselectAll4ProcessingOfSelected":
                                        case "menuItemExpandAllSelected":
                                        case "menuItemCollapseAllSelected":
                                            subMenu.IsEnabled = (this.selectedTrayItemList.Count > 0);
                                            break;
                                    }
                                }
                            }
                        }

                        switch (menuItem.Name)
                        {
                            // Load needs exactly one selected tray.
                            case "menuItemLoadTray":
                                (menuItem).IsEnabled = (this.IsOnlyOneTraySelected);
                                break;
                            case "menuItemAssignProfile":
                                {        // Fill the "Assign profile" sub menu for the trays
                                    // The profile submenu is rebuilt each time the menu opens, so
                                    // it lists the profile files on disk at that moment, and its
                                    // items assign profiles to trays.
                                    CreateScanProfileContextMenu(menuItem, true);
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens the slide item list context menu.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void OnSlideItemListContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            FrameworkElement fe = e.Source as FrameworkElement;
            ContextMenu cm = fe.ContextMenu;
            // Only the menu named slideListViewContextMenu is changed. Each entry is enabled from
            // the current selectedSlideItemList.
            if (cm.Name == "slideListViewContextMenu")
            {
                foreach (var item in cm.Items)
                {
                    MenuItem menuItem = item as MenuItem;
                    if (menuItem != null)
                    {
                        switch (menuItem.Name)
                        {
                            case "menuItemAssignProfile":
                                { // Fill the "Assign profile" sub menu for the slides
                                    CreateScanProfileContextMenu(menuItem, false);
                                }
                                break;
                            // Open is enabled if at least one selected slide has a name and a
                            // non-empty image path. Whether the files exist is checked only on
                            // click, so the entry can be enabled and still open nothing.
                            case "menuItemOpen":
                                menuItem.IsEnabled = false;
                                foreach (SlideItem slItem in this.selectedSlideItemList)
                                {
                                    if (!string.IsNullOrEmpty(slItem.Name) && slItem.ImageFile(ScanImages.Default) != null && !slItem.ImageFile(ScanImages.Default).Equals(String.Empty))
                                    {
                                        menuItem.IsEnabled = true;
                                        break;
                                    }
                                }
                                break;
                            // Both moves and Properties need exactly one selected slide.
                            case "menuItemMove2Prescan":
                            case "menuItemMove2Scan":
                            case "menuItemProperties":
                                (menuItem).IsEnabled = this.IsOnlyOneSlideSelected;
                                break;
                            // Enabled if any selected slide has a modified profile.
                            case "menuItemSaveAdaptedProfile":
                                menuItem.IsEnabled = false;
                                foreach (SlideItem slItem in this.selectedSlideItemList)
                                {
                                    if (slItem.HasModifiedProfile)
                                    {
                                        menuItem.IsEnabled = true;
                                        break;
                                    }
                                }
                                break;
                            // Uses the same state test as MenuItemSetToPreviewedClick, applied to
                            // any selected slide.
                            case "menuItemSetToPreviewed":
                                menuItem.IsEnabled = false;
                                foreach (SlideItem slItem in this.selectedSlideItemList)
                                {
                                    if (slItem.LastSuccessfulProcessingState >= SlideState.Slide_Finished)
                                    {
                                        menuItem.IsEnabled = true;
                                        break;
                                    }
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Updates the actual scan-profile context menu list.
        /// </summary>
        /// <param name="parent">Menu item where to update the sub items.</param>
        /// <param name="onTray">Whether the profiles are assigned to the selected trays or to the selected slides.</param>
        internal void CreateScanProfileContextMenu(MenuItem parent, bool onTray)
        {
            // Clears the submenu and fills it with one item per profile file found on disk, in the
            // order FindDataFiles returns them. Each file's FileInfo goes into Tag for the click
            // handler. A null parent does nothing.
            if (parent != null)
            {
                parent.Items.Clear();

                // refresh object collections
                DocumentInfoCollection docInfoColl = ApplicationDocumentManager.Instance.Categories[DocumentCategories.ScanProfiles].FindDataFiles(FindFileModes.None);
                // foreach document call menu create function

                foreach (DocumentInfo docInfo in docInfoColl)
                {
                    MenuItem mi = new MenuItem();

                    // Double the underscores of the profile name, so that they are not taken as access keys.
                    string profilename = docInfo.ItemName;
                    // In a WPF header, a single underscore marks an access key, while a doubled
                    // one shows a plain underscore. Tracing a_b_c: the first underscore at index 1
                    // is doubled to give a__b_c, the search then resumes at 3 and finds the
                    // underscore at 4, which is doubled to give a__b__c, and no further underscore
                    // is found, so the loop ends.
                    int indexUnderscore = profilename.IndexOf("_");
                    int indexLastUnderscore = indexUnderscore >= 0 ? profilename.IndexOf("_", indexUnderscore + 1) : -1;
                    while (indexUnderscore >= 0 && (indexLastUnderscore - indexUnderscore) != 1)
                    {
                        profilename = profilename.Insert(indexUnderscore, "_");
                        indexUnderscore = profilename.IndexOf("_", indexUnderscore + 2);
                        indexLastUnderscore = indexUnderscore >= 0 ? profilename.IndexOf("_", indexUnderscore + 1) : -1;
                    }

                    mi.Header = profilename;
                    mi.Tag = docInfo.FileInfo;
                    // onTray chooses which assign handler the item calls. The items are created
                    // again on each opening, so the old items and their handlers are dropped
                    // together.
                    if (onTray)
                    {
                        mi.Click += this.MenuItemAssignProfileOnTrayClick;
                    }
                    else
                    {
                        mi.Click += this.MenuItemAssignProfileOnSlideClick;
                    }
                    parent.Items.Add(mi);
                }
            }
        }

        /// <summary>
        /// Handle a slide item mouse double-click event.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void OnSlideListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ExtendedListView slideListView = sender as ExtendedListView;
            if (slideListView == null)
            {
                return;
            }

            // The click must land inside a row of this slide list. Clicks on headers, on empty
            // space or on a row that belongs to another list return early.
            var clickedElement = e.OriginalSource as DependencyObject;

            // Walk up the element tree to find the list view item that was clicked
            ListViewItem owner = ExtendedVisualTreeHelper.FindVisualParent(clickedElement, typeof(ListViewItem), false) as ListViewItem;
            if (owner == null)
            {
                return;
            }

            if (slideListView.ItemContainerGenerator.IndexFromContainer(owner) < 0)
            {
                return;
            }

            // The document to open comes from the selection list, not from the clicked row, and
            // exactly one slide must be selected. The same two-file rules as in MenuItemOpenClick
            // then apply, except that a slide name is required instead of a non-empty image path.
            if (this.selectedSlideItemList.Count == 1)
            {
                PolluxSlidesView polluxSlideView = this.Viewer as PolluxSlidesView;
                if (polluxSlideView != null)
                {
                    SlideItem slItem = this.selectedSlideItemList[0];
                    if (!string.IsNullOrEmpty(slItem.Name))
                    {
                        if (slItem.IsFinished && File.Exists(slItem.ImageFile(ScanImages.Default)))
                        {
                            polluxSlideView.OpenSelectedDocument(slItem.ImageFile(ScanImages.Default));
                        }
                        if ((!slItem.IsInWork) && (File.Exists(slItem.ImageFile(ScanImages.ThirdPartyFormat))))
                        {
                            // Open the third party format image only for slides in the base image result or slide preview state.
                            if ((slItem.SlideProcessingState == SlideState.Slide_Finished) || (slItem.SlideProcessingState == SlideState.Slide_Previewed))
                            {
                                polluxSlideView.OpenSelectedDocument(slItem.ImageFile(ScanImages.ThirdPartyFormat));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ressore the default tray item order.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void ButtonRestoreDefaultOrderClick(object sender, RoutedEventArgs e)
        {
            // The tray order is restored in the scan manager. The list shows the new order through
            // its binding, not through any code here.
            ScanManager.Instance.RestoreDefaultTrayOrder();
        }

        /// <summary>
        /// Open a message box with extended information about the slide item error. This is useful for service issues.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void ShowErrorInfoClick(object sender, ExecutedRoutedEventArgs e)
        {
            // The slide comes from the row under the command source, not from the selection. A
            // slide without a LastError shows nothing. The title names both positions, for example
            // slide 2 on tray 5.
            SlideItem currentSlide = this.FindAppropriatedSlide(sender, e);
            if (currentSlide != null)
            {
                if (currentSlide.LastError != null)
                {
                    string title = "Error information of slide " + currentSlide.SlideOnFramePos + " on tray " + currentSlide.FrameOnTrayPos;
                    ErrorMessageBox.ShowDialog(currentSlide.LastError, String.Empty, title);
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Constraint whether the context menu item "Open Profile Wizard" can be executed.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void CanExecuteOnActionMenuOpenWizard(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled only while the scan manager reports that it is idle.
            e.CanExecute = (ScanManager.Instance.IsIdle);
        }

        /// <summary>
        /// Handles the context menu item "Open Profile Wizard".
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void OnActionMenuOpenWizard(object sender, ExecutedRoutedEventArgs e)
        {
            SlideItem currentSlide = this.FindAppropriatedSlide(sender, e);
            if (currentSlide != null)
            {
                if (currentSlide != null)
                {
                    if (currentSlide != null && ScanManager.Instance.IsIdle)
                    {   // Move the current slide to the preview position
                        // When the scan manager is idle, the slide is moved to the preview
                        // position before the wizard is shown. The wizard receives a tuple of the
                        // slide, false and no profile. The offline and tissue detection wizards
                        // get true as the second item.
                        ScanManager.Instance.InteractiveMoveToPreview(currentSlide.FrameOnTrayPos, currentSlide.SlideOnFramePos);
                    }

                    Tuple<SlideItem, bool, ScanProfile> dataContext = new Tuple<SlideItem, bool, ScanProfile>(currentSlide, false, null);
                    ApplicationContext.Current.ShowWizard("ScanProfileWizard", dataContext);
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Constraint whether the context menu item "Open Offline Profile Wizard" can be executed.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void CanExecuteOnActionMenuOpenWizardwoHW(object sender, CanExecuteRoutedEventArgs e)
        {
            // Always available, because this wizard does not move the slide.
            e.CanExecute = true;
        }

        /// <summary>
        /// Handles the context menu item "Open Offline Profile Wizard".
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void OnActionMenuOpenWizardwoHW(object sender, ExecutedRoutedEventArgs e)
        {
            SlideItem currentSlide = this.FindAppropriatedSlide(sender, e);
            if (currentSlide != null)
            {
                if (currentSlide != null)
                {
                    // The second tuple item is true here, as it is for the tissue detection
                    // wizard, and no profile is passed.
                    Tuple<SlideItem, bool, ScanProfile> dataContext = new Tuple<SlideItem, bool, ScanProfile>(currentSlide, true, null);
                    ApplicationContext.Current.ShowWizard("ScanProfileOfflineWizard", dataContext);
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Constraint whether the context menu item "Open Tissue Detection Wizard" can be executed.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void CanExecuteOnActionMenuOpenWizardTissueDetection(object sender, CanExecuteRoutedEventArgs e)
        {
            // Finds the row under the command's original source. The command is enabled only for a
            // slide whose state is inSlidePreview or later in the SlideState order, and it is
            // disabled for clicks outside a row.
            var clickedElement = e.OriginalSource as DependencyObject;

            // Walk up the element tree to find the list view item that was clicked
            ListViewItem owner = ExtendedVisualTreeHelper.FindVisualParent(clickedElement, typeof(ListViewItem), false) as ListViewItem;
            if (owner == null)
            {
                e.CanExecute = false;
                return;
            }
            SlideItem currentSlide = owner.DataContext as SlideItem;
            if (currentSlide != null && currentSlide.SlideProcessingState >= SlideState.Slide_Previewed)
            {
                e.CanExecute = true;
                return;
            }
            e.CanExecute = false;
        }

        /// <summary>
        /// Handles the context menu item "Open Tissue Detection Wizard".
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void OnActionMenuOpenWizardTissueDetection(object sender, ExecutedRoutedEventArgs e)
        {
            SlideItem currentSlide = this.FindAppropriatedSlide(sender, e);
            if (currentSlide != null)
            {
                if (currentSlide != null)
                {
                    // Same tuple form as the offline wizard, but it opens the tissue detection
                    // wizard.
                    Tuple<SlideItem, bool, ScanProfile> dataContext = new Tuple<SlideItem, bool, ScanProfile>(currentSlide, true, null);
                    ApplicationContext.Current.ShowWizard("ScanProfileTissueDetectionWizard", dataContext);
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Handles the context menu item "Properties".
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void OnActionMenuShowProperties(object sender, ExecutedRoutedEventArgs e)
        {
            SlideItem currentSlide = this.FindAppropriatedSlide(sender, e);
            if (currentSlide != null)
            {
                // The adapted profile is preferred and Profile2Use is the fallback. profType
                // records which of the two was taken and is handed to XStorage. If both are null,
                // nothing is shown.
                ScanProfile selectedScanProfile = currentSlide.AdaptedProfile2Use;
                string profType = "AdaptedProfile2Use";
                if (selectedScanProfile == null)
                {
                    selectedScanProfile = currentSlide.Profile2Use;
                    profType = "Profile2Use";
                }
                if (selectedScanProfile != null)
                {
                    string caption = "Tray: " + currentSlide.FrameOnTrayPos.ToString()
                          + " - slide: " + currentSlide.SlideOnFramePos.ToString()
                          + "  - " + selectedScanProfile.Name;

                    // The profile is written to XML through a storage object whose user state
                    // holds ServiceRequest. The text is shown with Show in a viewer window with a
                    // caption such as Tray: 2 - slide: 4 - followed by the profile name.
                    IXStorage storage = new XStorage(profType);
                    UserState state = new UserState();
                    state.AddState("ServiceRequest");
                    storage.UserState = state;
                    storage.SaveElementData(selectedScanProfile);
                    string doc = storage.Xml;
                    XMLViewerWindow view = new XMLViewerWindow { SetXML = doc, SetWindowTitle = caption };
                    view.Show();
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Constraint whether the context menu item "Save adapted profile" can be executed.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void CanExecutedOnActionMenuSaveAdaptedProfile(object sender, CanExecuteRoutedEventArgs e)
        {
            var clickedElement = e.OriginalSource as DependencyObject;

            // Walk up the element tree to find the list view item that was clicked
            ListViewItem owner = ExtendedVisualTreeHelper.FindVisualParent(clickedElement, typeof(ListViewItem), false) as ListViewItem;
            if (owner == null)
            {
                e.CanExecute = false;
                return;
            }
            SlideItem currentSlide = owner.DataContext as SlideItem;
            if (currentSlide != null && currentSlide.HasModifiedProfile)
            {
                e.CanExecute = true;
                return;
            }
            e.CanExecute = false;
        }

        /// <summary>
        /// Handles the context menu item "Save adapted profile".
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void OnActionMenuSaveAdaptedProfile(object sender, ExecutedRoutedEventArgs e)
        {
            SlideItem currentSlide = this.FindAppropriatedSlide(sender, e);
            // Requires an adapted profile that is also marked as modified. All the changes below
            // are made on the clone returned by Clone.
            if (currentSlide != null && currentSlide.AdaptedProfile2Use != null && currentSlide.HasModifiedProfile)
            {
                ScanProfile saveAdaptedProfile2Use = currentSlide.AdaptedProfile2Use.Clone() as ScanProfile;
                saveAdaptedProfile2Use.RemoveAllTileRegions();          // Do not save the tile regions!
                // In NonTissueFinder mode, and only when the slide has at least one work element,
                // the slide's work element collection is also stored in the clone's common data.
                if (saveAdaptedProfile2Use.TissueDetectionMode == TissueDetectionModes.Manually
                    && currentSlide.WorkElementCollection.Count > 0)
                {   // Save the work element collection additionally in scanprofile common data
                    saveAdaptedProfile2Use.ScanProfileCommonData.WorkElementCollection = currentSlide.WorkElementCollection;
                }
                if (saveAdaptedProfile2Use != null)
                {
                    //save copy dialog for adapted scan profiles
                    saveAdaptedProfile2Use.Name = "Adapted_" + currentSlide.Name + "_" + saveAdaptedProfile2Use.Name;
                    SaveFileDialog saveDlg = new SaveFileDialog();
                    saveDlg.FileName = saveAdaptedProfile2Use.Name;
                    // The dialog starts in the folder of the slide's base profile file, not in the
                    // folder of the adapted profile.
                    saveDlg.InitialDirectory = currentSlide.Profile2Use.FileInfo.DirectoryName;
                    saveDlg.Filter = "Scan profile files (*.czspf)|*.czspf";
                    saveDlg.FilterIndex = 0;
                    saveDlg.DefaultExt = ".czspf";
                    saveDlg.ValidateNames = true;
                    // ShowDialog returns a nullable bool, and only an explicit true saves.
                    // Cancelling or closing the dialog leaves nothing written.
                    if (saveDlg.ShowDialog(System.Windows.Application.Current.MainWindow) == true)
                    {
                        saveAdaptedProfile2Use.SaveCopy(saveDlg.FileName);
                    }
                }
            }
        }

        /// <summary>
        /// Handles mouse left preview.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Walk up the element tree to find the list view item that was clicked
            ListViewItem owner = ExtendedVisualTreeHelper.FindVisualParent(e.OriginalSource as DependencyObject, typeof(ListViewItem), false) as ListViewItem;
            if (owner == null)
            {
                return;
            }
            // Uses the row's Content rather than its DataContext. Because this is a preview event,
            // the change happens before the press reaches the row's own controls.
            SlideItem currentSlide = owner.Content as SlideItem;
            if (currentSlide != null && !currentSlide.IsInWork)
            {
                // Switch the naming to barcode only on the slide states "Prescan" and "Base image result"
                if (currentSlide.SlideProcessingState == SlideState.Slide_Previewed
                    || currentSlide.SlideProcessingState == SlideState.Slide_Finished)
                {
                    // Any left press on the row of a slide that is not in work and is in slide
                    // preview or base image result switches its naming to Barcode.
                    currentSlide.Naming = NamingConvention.Automatic;
                }
            }
        }

        /// <summary>
        /// Handles Text box key down changes.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void OnTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            // Return commits the typed name. Other keys only edit the text.
            if (e.Key == Key.Return)
            {
                TextBox slideItemNameTextBox = sender as TextBox;
                this.HandleNameTextBoxChange(ref slideItemNameTextBox);
            }
        }

        /// <summary>
        /// Handles Text box lost focus changes.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void OnTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving the box commits as well. After Return and then leaving, the second pass
            // finds the name unchanged, so it does nothing.
            TextBox slideItemNameTextBox = sender as TextBox;
            this.HandleNameTextBoxChange(ref slideItemNameTextBox);
        }

        /// <summary>
        /// Handles text box changes. 
        /// </summary>
        /// <param name="tb">Text box reference.</param>
        internal void HandleNameTextBoxChange(ref TextBox tb)
        {
            if (tb != null)
            {
                // The slide is the DataItem of the Text binding. This method writes the name back
                // only through explicit UpdateSource calls, and it restores the box from the slide
                // with UpdateTarget when renaming fails.
                System.Windows.Data.BindingExpression be = tb.GetBindingExpression(TextBox.TextProperty);
                SlideItem currentSlideItem = be.DataItem as SlideItem;
                if (currentSlideItem != null)
                {
                    // A slide still in the Created state has no files to rename, so the new name
                    // is taken at once.
                    if (currentSlideItem.SlideProcessingState == SlideState.Slide_New)
                    {
                        be.UpdateSource();
                    }
                    else
                    {
                        // The comparison is case-sensitive, so a change of case alone also counts
                        // as a rename.
                        if (!currentSlideItem.Name.Equals(tb.Text))
                        {
                            string strError = string.Empty;
                            string strInfo = string.Empty;

                            // On success the name is committed and BuildImageContainer is called
                            // with null. On failure the box reverts, and the key and text from
                            // RenameExistingFiles are used for both the message and its caption.
                            if (RenameExistingFiles(currentSlideItem, tb.Text, ref strError, ref strInfo))
                            {
                                be.UpdateSource();
                                currentSlideItem.BuildImageContainer(null, currentSlideItem.IsFinished);
                            }
                            else
                            {
                                be.UpdateTarget();
                                ExtendedMessageBox.Show(Localizer.Instance.GetString(strError, strInfo),
                                    Localizer.Instance.GetString(strError, strInfo), MessageBoxButton.OK);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Renaming existing file set on harddisk.
        /// </summary>
        /// <param name="slide"></param>
        /// <param name="newName"></param>
        private bool RenameExistingFiles(SlideItem slide, string newName, ref string error, ref string errorText)
        {
            // The main image path is used if that file exists, and otherwise the third-party
            // format path. The new name is checked as newName plus .czi in the folder of that
            // file, for example folder\S1.czi renamed to S2 checks folder\S2.czi.
            string oldPath = slide.ImageFile(ScanImages.Default);
            if (!File.Exists(oldPath))
            {
                oldPath = slide.ImageFile(ScanImages.ThirdPartyFormat);
            }

            DirectoryInfo parentDirectory = Directory.GetParent(oldPath);
            string fullName = Path.Combine(parentDirectory.FullName, newName) + ".czi";

            // If neither file exists, the rename is refused with the old-file error and nothing on
            // disk changes.
            if (File.Exists(oldPath))
            {
                // Ensure not to overwrite existing files with the same name but different function
                if (!File.Exists(fullName))
                {
                    // Collects the files to copy. Each slide path property is pointed at its new
                    // name before any copy is made.
                    var fileList = new System.Collections.Generic.List<string>();

                    // The new path replaces every occurrence of the old slide name in the file
                    // name part of the path.
                    string RenamedPath(string path) => Path.Combine(Path.GetDirectoryName(path), Path.GetFileName(path).Replace(slide.Name, newName));

                    // Rename label file
                    string fileName = slide.ImageFile(ScanImages.Label);
                    if (File.Exists(fileName))
                    {
                        fileList.Add(fileName);
                        slide.LabelImageFile = RenamedPath(fileName);
                    }

                    // Rename preview file
                    fileName = slide.ImageFile(ScanImages.Preview);
                    if (File.Exists(fileName))
                    {
                        fileList.Add(fileName);
                        slide.PreviewImageFile = RenamedPath(fileName);
                    }

                    // Delete the third party format file
                    fileName = slide.ImageFile(ScanImages.ThirdPartyFormat);
                    // The third-party format file is deleted, not copied. A failure to delete is
                    // ignored and the rename goes on.
                    if (File.Exists(fileName))
                    {
                        try
                        {
                            File.Delete(fileName);
                        }
                        catch (Exception)
                        {
                        }
                    }

                    // Rename fine label file
                    fileName = slide.ImageFile(ScanImages.FocusMap);
                    // The ReviewData file's new path is stored in CoarseFMImageFile.
                    if (File.Exists(fileName))
                    {
                        fileList.Add(fileName);
                        slide.CoarseFMImageFile = RenamedPath(fileName);
                    }

                    // Each collected file is copied to its new name, and the old file stays on
                    // disk. File.Copy throws an IOException when the target exists. In that case
                    // the document at oldPath is opened, or the one already open is taken, and its
                    // container is renamed to the new file path.
                    foreach (string file in fileList)
                    {
                        string newFile = RenamedPath(file);
                        try
                        {
                            File.Copy(file, newFile);
                        }
                        catch (IOException)
                        {
                            DocumentBase docBase = DocumentContainerArea.Instance.OpenDocumentFromFileOrGetExisting(oldPath);
                            if (docBase != null)
                            {
                                DocumentContainer context = DocumentContainerArea.Instance.ContainerFromDocument(docBase);
                                if (context != null)
                                {
                                    DocumentContainerArea.RenameOpenDocument(context, newFile);
                                }
                            }
                        }
                    }
                    // Returns true once the target .czi name was found free, whatever happened to
                    // the individual copies.
                    return true;
                }
                else
                {
                    // error carries a localization key and errorText its English fallback. Both
                    // are handed back through ref for the message box.
                    error = "PolluxSlidesViewControl_ErrorDuringRenameNewExist";
                    errorText = "Cannot rename because new file name already exist!";
                }
            }
            else
            {
                error = "PolluxSlidesViewControl_ErrorDuringRenameOldNotExist";
                errorText = "Cannot rename because file to rename doesn't exist!";
            }
            return false;
        }
        #endregion Methods

        #region Utilities

        /// <summary>
        /// Finds the context menu appropiated slide item when context menu list is opened over a slide item list entry.
        /// </summary>
        /// <param name="sender">Sender of the menu event.</param>
        /// <param name="e">Event arguments.</param>
        /// <returns>A reference to the appropriated slide item.</returns>
        private SlideItem FindAppropriatedSlide(object sender, ExecutedRoutedEventArgs e)
        {
            // When the source is itself a ListViewItem, it is used directly. Otherwise the visual
            // tree is walked upward to the nearest row.
            DependencyObject clickedElement = e.OriginalSource as DependencyObject;
            ListViewItem owner = null;
            if (clickedElement.GetType() == typeof(ListViewItem))
            {
                owner = e.OriginalSource as ListViewItem;
            }
            else
            {
                // Walk up the element tree to find the list view item that was clicked
                owner = ExtendedVisualTreeHelper.FindVisualParent(clickedElement, typeof(ListViewItem), false) as ListViewItem;
            }

            if (owner == null)
            {
                return null;
            }
            // Returns the row's DataContext as a slide. The result is null when there is no row or
            // when the row holds something else, such as a tray.
            return owner.DataContext as SlideItem;
        }
        #endregion
    }
}
