/*
 * Hosts open documents as tabs and keeps the application's current open document in step with the
 * selected tab. It also switches between the normal tab view and a thumbnail gallery using fade
 * animations. Selection changes, thumbnail clicks and the browse menu all end by selecting a
 * DocumentContainer, and every selection change hides the gallery. ShowGallery and its callers
 * share the galleryEnabled flag and the lazily found galleryPanel and mainBorder elements. Close
 * and browse actions read named proxies from each document's thumbnail service instance; when no
 * close proxy exists, the document is removed directly.
 */
using Zenlelio.Micro.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using Zenlelio.Micro.Document;
using System.Windows.Data;
using System.Windows;
using System.Windows.Input;
using Zenlelio.Micro.UI.Service;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Resources;
using System.Windows.Media.Animation;
using Zenlelio.Micro.App;

namespace Zenlelio.Micro.Controls {
    /// <summary>
    /// Interaction logic for DocumentContainerControl.xaml
    /// </summary>
    public partial class DocumentContainerControl : TabControl {
        #region Fields

        /// <summary>
        /// Options menu taken from the control's own resources. It stays null when that resource is
        /// absent or not a ContextMenu, and then ContextMenuOpened does nothing.
        /// </summary>
        ContextMenu contextMenu = null;
        /// <summary>
        /// Both elements are looked up on first use by ShowGallery and then cached. While either
        /// cannot be found, ShowGallery returns without changing anything.
        /// </summary>
        ListBox galleryPanel = null;
        Border mainBorder = null;
        /// <summary>
        /// True while the gallery is shown. It is set as soon as the fades start, not when they
        /// complete, so a repeated request during a fade is ignored.
        /// </summary>
        bool galleryEnabled = false;

        /// <summary>
        /// Defaults to Non. ContextMenuOpened reads it to tick the matching preview-mode menu item.
        /// </summary>
        public static readonly DependencyProperty ThumbnailPreviewModeProperty =
            DependencyProperty.Register("ThumbnailPreviewMode", typeof(ThumbnailPreviewMode), typeof(DocumentContainerControl),
            new UIPropertyMetadata(ThumbnailPreviewMode.Non));

        /// <summary>
        /// Defaults to true. The constructor binds it into ExtendedTabControl.IsActivated.
        /// </summary>
        public static readonly DependencyProperty HasDocumentFocusProperty =
            DependencyProperty.Register("HasDocumentFocus", typeof(Boolean), typeof(DocumentContainerControl), new UIPropertyMetadata(true));

        #endregion Fields

        #region Constructors

        public DocumentContainerControl() {
            InitializeComponent();

            // if old Resources not overriden by style setting
            if (Resources.Contains("containerOptionsMenu")) {
                //store context menu control locally 
                contextMenu = Resources["containerOptionsMenu"] as ContextMenu;
                // The menu's DataContext is this control, so bindings inside the menu resolve
                // against it.
                if (contextMenu != null) {
                    contextMenu.DataContext = this;
                }
            }

            // Connect the DocumenTabControl IsActivated to HasDocumentFocus
            Binding bind = new Binding();
            // Source and path both point at this control's HasDocumentFocus, so a change there
            // flows into its own IsActivated property.
            bind.Path = new PropertyPath(HasDocumentFocusProperty);
            bind.Source = this;
            BindingOperations.SetBinding(this, ExtendedTabControl.IsActivatedProperty, bind);
        }

        #endregion Constructors

        #region Properties

        public ThumbnailPreviewMode ThumbnailPreviewMode {
            get { return (ThumbnailPreviewMode)GetValue(ThumbnailPreviewModeProperty); }
            set { SetValue(ThumbnailPreviewModeProperty, value); }
        }

        #endregion Properties

        #region Event Handlers

        /// <summary>
        /// Toggles the gallery: hides it when shown, otherwise shows it.
        /// </summary>
        void OnGallery(object sender, RoutedEventArgs e) {
            ShowGallery(galleryEnabled ? false : true);
        }

        public bool HasDocumentFocus {
            get { return (bool)GetValue(HasDocumentFocusProperty); }
            set { SetValue(HasDocumentFocusProperty, value); }
        }

        /// <summary>
        /// Dims the dragged thumbnail to 70% opacity while drag feedback is given. Senders that are
        /// not a ThumbnailContainer are ignored.
        /// </summary>
        void OnThumbnailControlGiveFeedback(object sender, GiveFeedbackEventArgs e) {
            ThumbnailContainer control = sender as ThumbnailContainer;
            if (control == null) return;
            control.Opacity = 0.7f;
        }

        /// <summary>
        /// Mirrors the tab selection into the document manager's current item. It uses the first
        /// added item's document when that item is a DocumentContainer, or null when nothing was
        /// added. An added item of any other type leaves the current item unchanged.
        /// </summary>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e) {
            if (e.AddedItems.Count > 0) {
                // SelectedItem changed
                DocumentContainer newContainer = e.AddedItems[0] as DocumentContainer;
                if (newContainer != null) {
                    ZisApplication.Current.DocumentManager.OpenDocuments.CurrentItem = newContainer.Document;
                }
            } else {
                ZisApplication.Current.DocumentManager.OpenDocuments.CurrentItem = null;
            }

            // Every selection change leaves gallery mode before the base class handles the change.
            ShowGallery(false);
            base.OnSelectionChanged(e);
        }

        #endregion Event Handlers

        #region Event Handlers
        /// <summary>
        /// Builds a new pop-up menu on each call, with one entry per DocumentContainer tab whose
        /// thumbnail has a Document.FileNameToolTip proxy; other tabs are left out. The header is
        /// the Document.ShortFileName proxy when present, else the tooltip text.
        /// </summary>
        void OnBrowseDocuments(object sender, RoutedEventArgs e) {
            ContextMenu ctxMenu = new ContextMenu();
            for (int i = 0; i < Items.Count; i++) {
                DocumentContainer tabCtrl = Items[i] as DocumentContainer;
                if (tabCtrl != null) {
                    MenuItem m = new MenuItem();
                    ZisUIServiceInstance thumbnail = (ZisUIServiceInstance)tabCtrl.Document.Thumbnail;
                    if (thumbnail.proxiesByName.ContainsKey("Document.FileNameToolTip")) {
                        m.ToolTip = thumbnail.proxiesByName["Document.FileNameToolTip"].StringValue;
                        if (!thumbnail.proxiesByName.ContainsKey("Document.ShortFileName"))
                            m.Header = m.ToolTip;
                        else
                            m.Header = thumbnail.proxiesByName["Document.ShortFileName"].StringValue;
                        m.Click += new RoutedEventHandler(menuItem_Click);
                        // The tab travels as the entry's DataContext so menuItem_Click can select
                        // it.
                        m.DataContext = tabCtrl;
                        ctxMenu.Items.Add(m);
                    }
                }
            }
            ctxMenu.IsOpen = true;
        }

        /// <summary>
        /// Selects the tab stored as the clicked item's DataContext, which in turn runs
        /// OnSelectionChanged.
        /// </summary>
        void menuItem_Click(object sender, RoutedEventArgs e) {
            FrameworkElement fe = sender as FrameworkElement;
            if (fe == null) return;
            DocumentContainer dc = fe.DataContext as DocumentContainer;
            if (dc == null) return;
            SelectedItem = dc;
        }

        /// <summary>
        /// Opens whatever menu is assigned to the control's ContextMenu property.
        /// </summary>
        private void OnOptions(object sender, RoutedEventArgs e) {
            ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Only ever shows the gallery; unlike OnGallery it never hides it.
        /// </summary>
        private void OnExposeMode(object sender, RoutedEventArgs e) {
            ShowGallery(true);
        }

        /// <summary>
        /// show or hide gallery (do the stroyboard)
        /// </summary>
        private void ShowGallery(bool show) {
            // A request for the state already in effect returns early, so each call that gets past
            // these checks is a real transition.
            if (show && galleryEnabled) return;
            if (!show && !galleryEnabled) return;
            // The named elements are searched in the visual tree, so they can only be found once
            // the template has been built.
            if (galleryPanel == null) {
                // find reference to gallery panel
                galleryPanel = VisualTreeHelperEx.FindVisualChild(this, "galleryPanel") as ListBox;
                if (galleryPanel == null) return;
            }
            if (mainBorder == null) {
                // find reference to main border
                mainBorder = VisualTreeHelperEx.FindVisualChild(this, "mainBorder") as Border;
                if (mainBorder == null) return;
            }

            // Show: fade mainBorder out over 500 ms and collapse it when done, then fade the
            // gallery in over the following 500 ms.
            if (show) {
                DoubleAnimation fadeOut01 = new DoubleAnimation(1, 0, new Duration(new TimeSpan(0, 0, 0, 0, 500)));
                Storyboard.SetTargetProperty(fadeOut01, new PropertyPath("Opacity"));
                Storyboard storyBoard01 = new Storyboard();
                storyBoard01.Children.Add(fadeOut01);
                // FillBehavior.Stop drops the animated value at the end, so the Completed handler
                // must write opacity 0 as a local value to keep the border hidden.
                storyBoard01.FillBehavior = FillBehavior.Stop;
                storyBoard01.Completed += (senderB, eB) => {
                    storyBoard01.Children.Clear();
                    mainBorder.Opacity = 0;
                    mainBorder.Visibility = Visibility.Collapsed;
                };
                // The animation names only a property, so the element passed to Begin is its
                // target.
                storyBoard01.Begin(mainBorder);

                // show galleryPanel faded in
                galleryPanel.Visibility = Visibility.Visible;

                DoubleAnimation fadeIn01 = new DoubleAnimation(0, 1, new Duration(new TimeSpan(0, 0, 0, 0, 500)));
                Storyboard.SetTargetProperty(fadeIn01, new PropertyPath("Opacity"));
                Storyboard storyBoard02 = new Storyboard();
                storyBoard02.Children.Add(fadeIn01);
                storyBoard02.FillBehavior = FillBehavior.Stop;
                // Delayed by 500 ms so the fade-in starts just as the 500 ms fade-out ends,
                // running the two one after the other.
                storyBoard02.BeginTime = new TimeSpan(0, 0, 0, 0, 500);
                storyBoard02.Completed += (senderB, eB) => {
                    storyBoard02.Children.Clear();
                    galleryPanel.Opacity = 1;
                };
                storyBoard02.Begin(galleryPanel);

                galleryEnabled = true;
            } else {  // hide gallery
                // Hide: fade the gallery out over 500 ms. Only on completion is it collapsed and
                // mainBorder made visible at full opacity, so the border appears without a fade.
                DoubleAnimation fadeOut01 = new DoubleAnimation(1, 0, new Duration(new TimeSpan(0, 0, 0, 0, 500)));
                Storyboard.SetTargetProperty(fadeOut01, new PropertyPath("Opacity"));
                Storyboard storyBoard01 = new Storyboard();
                storyBoard01.Children.Add(fadeOut01);
                storyBoard01.FillBehavior = FillBehavior.Stop;
                storyBoard01.Completed += (senderB, eB) => {
                    storyBoard01.Children.Clear();
                    galleryPanel.Opacity = 0;
                    galleryPanel.Visibility = Visibility.Collapsed;
                    mainBorder.Visibility = Visibility.Visible;
                    mainBorder.Opacity = 1;
                };
                storyBoard01.Begin(galleryPanel);

                galleryEnabled = false;
            }
        }

        /// <summary>
        /// Selects the clicked thumbnail's container by moving the current item of ItemsSource's
        /// default view, then leaves gallery mode. It does nothing when the sender, its DataContext
        /// or the view is missing.
        /// </summary>
        private void OnThumbnailSelect(object sender, MouseButtonEventArgs e) {
            FrameworkElement fe = sender as FrameworkElement;
            if (fe == null) return;
            DocumentContainer dc = fe.DataContext as DocumentContainer;
            if (dc == null) return;

            ICollectionView view = CollectionViewSource.GetDefaultView(ItemsSource);
            if (view == null) return;

            view.MoveCurrentTo(dc);

            ShowGallery(false);
        }

        /// <summary>
        /// Refreshes check marks on the cached options menu each time it opens. Preview-mode items
        /// follow ThumbnailPreviewMode. Container-count, auto-container and view-options items
        /// follow the nearest DocumentContainerAreaControl ancestor; without one, those items keep
        /// their previous check state.
        /// </summary>
        void ContextMenuOpened(object sender, RoutedEventArgs e) {
            if (this.contextMenu == null) return;

            DocumentContainerAreaControl areaControl = VisualTreeHelperEx.FindVisualParent(this, typeof(DocumentContainerAreaControl)) as DocumentContainerAreaControl;

            foreach (var item in this.contextMenu.Items) {
                MenuItem menu = item as MenuItem;

                // Entries that are not MenuItems, and items without a command, are skipped.
                if (menu != null && menu.Command != null) {

                    if (menu.Command.Equals(DocumentContainerAreaControl.PreviewModeNonCommand)) menu.IsChecked = (this.ThumbnailPreviewMode == ThumbnailPreviewMode.Non ? true : false);
                    else if (menu.Command.Equals(DocumentContainerAreaControl.PreviewModeSmallCommand)) menu.IsChecked = (this.ThumbnailPreviewMode == ThumbnailPreviewMode.Small ? true : false);
                    else if (menu.Command.Equals(DocumentContainerAreaControl.PreviewModeLargeCommand)) menu.IsChecked = (this.ThumbnailPreviewMode == ThumbnailPreviewMode.Large ? true : false);
                    else if (menu.Command.Equals(DocumentContainerAreaControl.ContainerCount1Command)) menu.IsChecked = (this.ThumbnailPreviewMode == ThumbnailPreviewMode.Large ? true : false);

                    if (areaControl != null) {
                        if (menu.Command.Equals(DocumentContainerAreaControl.ContainerCount1Command)) menu.IsChecked = (areaControl.ContainerCount == 1 ? true : false);
                        else if (menu.Command.Equals(DocumentContainerAreaControl.ContainerCount2Command)) menu.IsChecked = (areaControl.ContainerCount == 2 ? true : false);
                        else if (menu.Command.Equals(DocumentContainerAreaControl.ContainerCount3Command)) menu.IsChecked = (areaControl.ContainerCount == 3 ? true : false);
                        else if (menu.Command.Equals(DocumentContainerAreaControl.AutoContainerModeCommand)) menu.IsChecked = (areaControl.AutoContainerMode ? true : false);
                        else if (menu.Command.Equals(DocumentContainerAreaControl.MultiViewOptionsAreaCommand)) menu.IsChecked = (areaControl.ViewOptionsAreaMode == ViewOptionsAreaMode.Multi ? true : false);
                        else if (menu.Command.Equals(DocumentContainerAreaControl.SingleViewOptionsAreaCommand)) menu.IsChecked = (areaControl.ViewOptionsAreaMode == ViewOptionsAreaMode.Single ? true : false);
                    }


                }

            }
        }

        /// <summary>
        /// Closes the clicked tab's document. When its thumbnail exposes a File.Close proxy, that
        /// command runs with a null parameter. Otherwise the document control is collapsed, the
        /// document is removed from the open documents and the container is disposed, in that
        /// order.
        /// </summary>
        void OnClose(object sender, RoutedEventArgs e) {
            FrameworkElement fe = sender as FrameworkElement;
            if (fe == null) return;
            DocumentContainer dc = fe.DataContext as DocumentContainer;
            if (dc == null) return;
            ZisUIServiceInstance thumbnail = (ZisUIServiceInstance)dc.Document.Thumbnail;
            if (thumbnail.proxiesByName.ContainsKey("File.Close")) {
                thumbnail.proxiesByName["File.Close"].ExecuteCommand.Execute(null);
            } else {
                dc.DocumentControl.Visibility = Visibility.Collapsed;
                ZisApplication.Current.DocumentManager.OpenDocuments.Remove(dc.Document);
                dc.Dispose();
            }
        }

        #endregion Event Handlers
    }
}
