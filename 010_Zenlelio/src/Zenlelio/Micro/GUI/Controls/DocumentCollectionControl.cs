/*
 * Shows document containers in a tab control whose items are split across two template panels.
 * Containers whose DocumentContainer holds a Main or Live image go to the live panel, and all
 * others go to the document panel. Because of this split, the control drives the
 * ItemContainerGenerator itself: it mirrors every Add, Remove, Replace, Move and Reset into the
 * panels, then renumbers each DocumentTabItem's ItemGeneratorIndex from Items so containers can be
 * found by item index. Clicks, thumbnail releases and thumbnail Close events reach shared static
 * handlers, which switch by part name between the tab view and an animated gallery, open a view
 * menu, create a multi-image document, or raise ItemClosing for the owner. Selected and Unselected
 * from containers are passed by reflection to Selector's non-public SetSelectedHelper.
 */
using Zenlelio.Micro.Controls;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Document;
using DocumentContainerArea = Zenlelio.Micro.Application.DocumentContainerArea;
using DocumentContainer = Zenlelio.Micro.Application.DocumentContainer;
using CyriTix;
using Zenlelio.Micro.UI.Configuration;

namespace Zenlelio.Micro.GUI.Controls
{
    /// <summary>
    /// The template must supply both named ExtendedTabPanel parts, because OnApplyTemplate fetches
    /// them and every Panels helper writes into them; the gallery panel, gallery list box and main
    /// border are instead found later by name in the visual tree.
    /// </summary>
    [TemplatePart(Name = DocumentCollectionControl.DocumentPanelName, Type = typeof(ExtendedTabPanel))]
    [TemplatePart(Name = DocumentCollectionControl.LivePanelName, Type = typeof(ExtendedTabPanel))]
    public class DocumentCollectionControl : ExtendedTabControl
    {
        /// <summary>
        /// Name of the template part holding the documents.
        /// </summary>
        private const string DocumentPanelName = "Part_DocumentPanel";

        /// <summary>
        /// Name of the template part holding the live images.
        /// </summary>
        private const string LivePanelName = "Part_LivePanel";

        /// <summary>
        /// Name of the search tab button.
        /// </summary>
        private const string PART_SearchTabButton = "PART_SearchTabButton";

        /// <summary>
        /// Name of the expose mode button.
        /// </summary>
        private const string PART_ExposeModeButton = "PART_ExposeModeButton";

        /// <summary>
        /// Name of the splitter mode button.
        /// </summary>
        private const string PART_SplitterModeButton = "PART_SplitterModeButton";

        /// <summary>
        /// Name of the options button.
        /// </summary>
        private const string PART_OptionsButton = "PART_OptionsButton";

        /// <summary>
        /// Name of the close button of an expose item.
        /// </summary>
        private const string PART_ExposeItemCloseButton = "PART_ExposeItemCloseButton";

        /// <summary>
        /// Name of the expose mode close button.
        /// </summary>
        private const string PART_ExposeModeCloseButton = "PART_ExposeModeCloseButton";

        /// <summary>
        /// Name of the expose mode back button.
        /// </summary>
        private const string PART_ExposeModeBackButton = "PART_ExposeModeBackButton";

        /// <summary>
        /// Key of the view menu in the UI configuration.
        /// </summary>
        private const string MenuView = "View";

        /// <summary>
        /// Dependecy property of the property
        /// <see cref="ThumbnailPreviewMode"/>.
        /// </summary>
        public static readonly DependencyProperty ThumbnailPreviewModeProperty = DependencyProperty.Register(
            "ThumbnailPreviewMode",
            typeof (ThumbnailPreviewMode),
            typeof (DocumentCollectionControl),
            new UIPropertyMetadata(ThumbnailPreviewMode.Non));

        /// <summary>
        /// Method used as eventhandler for the event
        /// <see cref="ThumbnailControl.CloseEvent"/>.
        /// </summary>
        private static RoutedEventHandler onCloseHandler = OnClose;

        /// <summary>
        /// Method used as eventhandler for the event
        /// <see cref="UIElement.GiveFeedbackEvent"/>.
        /// </summary>
        private static GiveFeedbackEventHandler onGiveFeedbackHandler = OnThumbnailControlGiveFeedback;

        /// <summary>
        /// Method used as eventhandler for the event
        /// <see cref="ButtonBase.ClickEvent"/> of <see cref="ToggleButton"/>.
        /// </summary>
        private static RoutedEventHandler onToggleButtonHandler = OnToggleButtonClick;

        /// <summary>
        /// Method used as eventhandler for the event
        /// <see cref="ButtonBase.ClickEvent"/> of <see cref="ButtonBase"/>.
        /// </summary>
        private static RoutedEventHandler onButtonHandler = OnButtonClick;

        /// <summary>
        /// Method used as eventhandler for the event
        /// <see cref="ButtonBase.ClickEvent"/> of <see cref="ButtonBase"/>.
        /// </summary>
        private static RoutedEventHandler onSearchHandler = OnBrowseDocuments;

        /// <summary>
        /// Method used as eventhandler for the event
        /// <see cref="UIElement.MouseLeftButtonUpEvent"/>.
        /// </summary>
        private static MouseButtonEventHandler onExposeItemHandler = OnThumbnailSelect;

        /// <summary>
        /// Live images container
        /// </summary>
        private ExtendedTabPanel livePanel;

        /// <summary>
        /// Documents container
        /// </summary>
        private ExtendedTabPanel documentPanel;

        /// <summary>
        /// Gallery items ListBox.
        /// </summary>
        private ListBox galleryListbox;

        /// <summary>
        /// Gallery panel.
        /// </summary>
        private DockPanel galleryPanel;

        /// <summary>
        /// Main window border.
        /// </summary>
        private Border mainBorder;

        /// <summary>
        /// Gallery is enabled / disabled.
        /// </summary>
        private bool galleryEnabled;

        /// <summary>
        /// Template was already applied.
        /// </summary>
        private bool templateApplied;

        /// <summary>
        /// Delegated children generation needed after template was applied.
        /// </summary>
        private bool generateItemsAfterApplyTemplate;

        /// <summary>
        /// <see cref="SetSelectedHelper"/> MethodInfo.
        /// </summary>
        private MethodInfo methodInfoSetSelectedHelper;

        /// <summary>
        /// SelectionChange IsActive PropertyInfo.
        /// </summary>
        private PropertyInfo propertyInfoSelectionChangeIsActive;

        /// <summary>
        /// SelectionChange instance.
        /// </summary>
        private object selectionChanger;

        /// <summary>
        /// Event raised to request the closing of an item.
        /// </summary>
        public event EventHandler<ItemClosingEventArgs> ItemClosing;

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentCollectionControl"/> class.
        /// </summary>
        static DocumentCollectionControl()
        {
            // Points the default style key at this type, so the control's template comes from the
            // style keyed on DocumentCollectionControl.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof (DocumentCollectionControl),
                new FrameworkPropertyMetadata(typeof (DocumentCollectionControl)));

            // Class handlers on Selector see Selected and Unselected from every Selector instance;
            // OnSelected and OnUnselected act only when the sender is a DocumentCollectionControl.
            EventManager.RegisterClassHandler(
                typeof(Selector),
                Selector.SelectedEvent,
                new RoutedEventHandler(OnSelected));

            // Unselected takes the same route, so both directions of a container's selection
            // change reach NotifyIsSelectedChanged.
            EventManager.RegisterClassHandler(
                typeof(Selector),
                Selector.UnselectedEvent,
                new RoutedEventHandler(OnUnselected));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentCollectionControl"/> class.
        /// </summary>
        public DocumentCollectionControl()
        {
            // IsActivated follows HasDocumentFocus of this same instance, which defaults to true,
            // so a new control starts activated unless the owner sets HasDocumentFocus to false.
            Binding binding = new Binding
                                  {
                                      Path =
                                          new PropertyPath(
                                              DocumentCollectionControl.HasDocumentFocusProperty),
                                      Source = this,
                                  };
            BindingOperations.SetBinding(this, IsActivatedProperty, binding);
            // The handlers are static delegates shared by all instances; each one casts sender
            // back to the control and reaches instance state only through it.
            AddHandler(ThumbnailControl.CloseEvent, onCloseHandler);
            AddHandler(UIElement.GiveFeedbackEvent, onGiveFeedbackHandler);
            // All three Click handlers receive every click raised inside the control, and each
            // filters by the type and Name of OriginalSource, so a button whose name matches none
            // of the PART_ constants is ignored.
            AddHandler(ButtonBase.ClickEvent, onToggleButtonHandler);
            // OnButtonClick only accepts Button, so toggle buttons never act there and only
            // PART_ExposeModeBackButton is handled by it.
            AddHandler(ButtonBase.ClickEvent, onButtonHandler);
            AddHandler(ButtonBase.ClickEvent, onSearchHandler);
            // Fires for every left-button release inside the control; OnThumbnailSelect acts only
            // when the release lands inside a gallery item.
            AddHandler(UIElement.MouseLeftButtonUpEvent, onExposeItemHandler);
        }

        /// <summary>
        /// Gets or sets the thumbnail preview mode.
        /// </summary>
        /// <value>
        /// The preview thumbnail type used in this
        /// control.<br></br>
        /// Datatype is
        /// <see cref="ThumbnailPreviewMode"/>.
        /// </value>
        public ThumbnailPreviewMode ThumbnailPreviewMode
        {
            get
            {
                return (ThumbnailPreviewMode)GetValue(ThumbnailPreviewModeProperty);
            }
            set
            {
                SetValue(ThumbnailPreviewModeProperty, value);
            }
        }

        /// <summary>
        /// Identifies the HasDocumentFocus dependency property.
        /// </summary>
        public static readonly DependencyProperty HasDocumentFocusProperty = DependencyProperty.Register(
            "HasDocumentFocus",
            typeof(bool),
            typeof(DocumentCollectionControl),
            new UIPropertyMetadata(true));
        /// <summary>
        /// Get or set HasDocumentFocus. 
        /// True if DocumentCollectionControl has Focus.
        /// </summary>
        public bool HasDocumentFocus
        {
            get { return (bool)GetValue(HasDocumentFocusProperty); }
            set { SetValue(HasDocumentFocusProperty, value); }
        }
       

        #region Overrides of Control

        /// <summary>
        /// See <see cref="Control.OnApplyTemplate"/>.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Base template logic runs first so that GetTemplateChild can resolve the named parts.
            base.OnApplyTemplate();
            // A part that is missing from the template, or has another type, leaves its field
            // null.
            this.livePanel = this.GetTemplateChild(DocumentCollectionControl.LivePanelName) as ExtendedTabPanel;
            this.documentPanel = this.GetTemplateChild(DocumentCollectionControl.DocumentPanelName) as ExtendedTabPanel;
            // From now on ItemsChanged is applied step by step instead of being deferred.
            this.templateApplied = true;

            // Item changes that arrived before the template are not replayed one by one; a single
            // full regeneration builds both panels from the current Items.
            if (this.generateItemsAfterApplyTemplate)
            {
                this.generateItemsAfterApplyTemplate = false;
                this.ReGenerateChildren();
            }
        }


        /// <summary>
        /// See <see cref="FrameworkElement.OnInitialized"/>.
        /// </summary>
        /// <param name="e">
        /// The event's arguments.
        /// </param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Subscribing after base initialization routes every collection change of the items
            // into the panel sync.
            if (this.ItemContainerGenerator != null)
            {
                this.ItemContainerGenerator.ItemsChanged += this.ItemContainerGenerator_ItemsChanged;
            }
        }
        #endregion

        /// <summary>
        /// See <see cref="ItemsControl.GetContainerForItemOverride"/>.
        /// </summary>
        /// <returns>
        /// A new <see cref="DocumentTabItem"/>.
        /// </returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            // Each item gets a DocumentTabItem because the panel helpers find containers by its
            // ItemGeneratorIndex, and GetDocumentTabItems casts every panel child to this type.
            return new DocumentTabItem();
        }

        /// <summary>
        /// See <see cref="Selector.OnSelectionChanged"/>.
        /// </summary>
        /// <param name="e">
        /// The event's arguments.
        /// </param>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            // No added items means the selection was cleared, for example after the selected
            // document was removed, and the gallery is then left; ShowGallery does nothing when
            // the gallery is already hidden.
            if(e.AddedItems == null || e.AddedItems.Count < 1)
            {
                ShowGallery(false);
            }
        }

        /// <summary>
        /// Handle the browse for documents button.
        /// </summary>
        /// <param name="sender">
        /// The sender of the event.
        /// </param>
        /// <param name="e">
        /// The event's arguments.
        /// </param>
        private static void OnBrowseDocuments(object sender, RoutedEventArgs e)
        {
            DocumentCollectionControl control = sender as DocumentCollectionControl;
            if (control == null)
            {
                return;
            }

            TabControlButton button = e.OriginalSource as TabControlButton;
            if (button == null)
            {
                return;
            }
        }
        
        /// <summary>
        /// Handle the GiveFeedback event of a <see cref="ThumbnailControl"/>
        /// item.
        /// </summary>
        /// <remarks>
        /// Will make the to be dragged item transparent to have better
        /// visual feedback.
        /// </remarks>
        /// <param name="sender">
        /// The sender of the event.
        /// </param>
        /// <param name="e">
        /// The event's arguments.
        /// </param>
        private static void OnThumbnailControlGiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            // OriginalSource is checked rather than sender, because sender is always the control
            // the handler is attached to.
            ThumbnailControl item = e.OriginalSource as ThumbnailControl;
            if (item == null)
            {
                return;
            }

            // Dims the dragged thumbnail to 70 percent opacity while drag feedback is given; the
            // value is set again on every GiveFeedback call.
            item.Opacity = 0.7f;
        }

        /// <summary>
        /// Handle the Close event of a <see cref="ThumbnailControl"/>.
        /// </summary>
        /// <remarks>
        /// Request the closing of the underlying document.
        /// </remarks>
        /// <param name="sender">
        /// The sender of the event.
        /// </param>
        /// <param name="e">
        /// The event's arguments.
        /// </param>
        private static void OnClose(object sender, RoutedEventArgs e)
        {
            DocumentCollectionControl control = sender as DocumentCollectionControl;
            if (control == null)
            {
                return;
            }

            // OriginalSource is the element that raised Close, and its DataContext becomes the
            // item passed to ItemClosing.
            control.CloseDocumentContainer(e.OriginalSource);
        }

        /// <summary>
        /// Handle the toggle button click.
        /// </summary>
        /// <param name="sender">
        /// The sender of the event.
        /// </param>
        /// <param name="e">
        /// The event's arguments.
        /// </param>
        private static void OnToggleButtonClick(object sender, RoutedEventArgs e)
        {
            var control = sender as DocumentCollectionControl;
            if (control == null)
            {
                return;
            }

            var button = e.OriginalSource as ToggleButton;
            if (button == null)
            {
                return;
            }

            // string.Compare is case-sensitive here, so template parts must use exactly these
            // names to be recognized.
            if (string.Compare(button.Name, PART_ExposeModeButton) == 0)
            {
                // ShowGallery(true) returns at once while the gallery is already requested, so
                // repeated clicks do not restart the fade.
                control.ShowGallery(true);

            }
            else if (string.Compare(button.Name, PART_SplitterModeButton) == 0)
            {
                // Splitter mode leaves this control's view unchanged; it only adds a new
                // multi-image document to DocumentContainerArea.
                ShowSplitterMode();
            }
            else if (string.Compare(button.Name, PART_OptionsButton) == 0)
            {
                // The menu is rebuilt on every click from the View entry of the UI configuration,
                // but only when an application context exists and that entry is present; otherwise
                // the button's existing ContextMenu is opened.
                if (ApplicationContext.Current != null &&
                    ConfigurationManager.Instance.UIConfiguration.Menu.Items.Contains(MenuView))
                {
                    UIMenuItem UIMenuItem = ConfigurationManager.Instance.UIConfiguration.Menu.Items[MenuView];
                    if (UIMenuItem != null)
                    {
                        ExtendedContextMenu contextMenu = new ExtendedContextMenu();
                        // The configured View items become the menu's ItemsSource, so the menu
                        // lists exactly what the configuration holds.
                        contextMenu.ItemsSource = UIMenuItem.Items;
                        button.ContextMenu = contextMenu;
                    }
                }

                // Placement is relative to the whole control rather than the options button, and
                // setting IsOpen shows the menu at once.
                button.ContextMenu.PlacementTarget = control;
                button.ContextMenu.IsOpen = true;
            }
            else if (string.Compare(button.Name, PART_ExposeItemCloseButton) == 0)
            {
                // The close toggle button inside a gallery item is itself the source, and
                // CloseDocumentContainer reads the document to close from its DataContext.
                control.CloseDocumentContainer(e.OriginalSource);
            }
            else if (string.Compare(button.Name, PART_ExposeModeCloseButton) == 0)
            {
                // This only leaves the gallery view with the fade back to the main border; no
                // document is closed.
                control.ShowGallery(false);
            }
        }

        /// <summary>
        /// Handle the button click.
        /// </summary>
        /// <param name="sender">
        /// The sender of the event.
        /// </param>
        /// <param name="e">
        /// The event's arguments.
        /// </param>
        private static void OnButtonClick(object sender, RoutedEventArgs e)
        {
            var control = sender as DocumentCollectionControl;
            if (control == null)
            {
                return;
            }

            var button = e.OriginalSource as Button;
            if (button == null)
            {
                return;
            }

            // The back button only leaves the gallery, just as PART_ExposeModeCloseButton does
            // through the toggle-button path.
            if (string.Compare(button.Name, PART_ExposeModeBackButton) == 0)
            {
                control.ShowGallery(false);
            }
        }
        /// <summary>
        /// Handle the MouseLeftButtonUp event of a <see cref="UIElement"/>.
        /// In ExposeMode, if one clicks on a thumbnail, surrounding objects 
        /// will not mess up the new selected item.
        /// </summary>
        /// <param name="sender">
        /// The sender of the event.
        /// </param>
        /// <param name="e">
        /// The event's arguments.
        /// </param>
        private static void OnThumbnailSelect(object sender, MouseButtonEventArgs e)
        {
            var control = sender as DocumentCollectionControl;
            if (control == null)
            {
                return;
            }

            // FindVisualParent needs a visual to start from, so releases over non-visual content
            // are ignored.
            if (!(e.OriginalSource is Visual))
            {
                return;
            }

            // Walks up from the released element to the StackPanel named PART_ExposeItem, whose
            // DataContext is the item that gallery entry shows; a release outside any gallery item
            // ends here without hiding the gallery.
            var thumbNail =
                ExtendedVisualTreeHelper.FindVisualParent(e.OriginalSource as DependencyObject, "PART_ExposeItem") as
                StackPanel;

            if (thumbNail == null)
            {
                return;
            }

            // Every item is compared with Equals and the loop does not stop at the first match, so
            // when several items are equal the last one becomes selected.
            foreach (var item in control.Items)
            {
                if (item.Equals(thumbNail.DataContext)) control.SelectedItem = item;

            }
            // After a gallery item is picked the gallery closes, so the main view shows the newly
            // selected document.
            control.ShowGallery(false);
        }

        /// <summary>
        /// Handle the Selected event of a <see cref="Selector"/>.
        /// </summary>
        /// <remarks>
        /// Will handle the selection of DocumentTabItems in the
        /// DocumentCollectionControl.
        /// </remarks>
        /// <param name="sender">
        /// The sender of the event.
        /// </param>
        /// <param name="e">
        /// The event's arguments.
        /// </param>
        private static void OnSelected(object sender, RoutedEventArgs e)
        {
            var control = sender as DocumentCollectionControl;
            if (control == null)
            {
                return;
            }

            // OriginalSource is the container whose selection changed; passing true lets
            // NotifyIsSelectedChanged map it to its item and select it.
            control.NotifyIsSelectedChanged(e.OriginalSource as FrameworkElement, true, e);
        }

        /// <summary>
        /// Handle the Unselected event of a <see cref="Selector"/>.
        /// </summary>
        /// <remarks>
        /// Will handle the selection of DocumentTabItems in the
        /// DocumentCollectionControl.
        /// </remarks>
        /// <param name="sender">
        /// The sender of the event.
        /// </param>
        /// <param name="e">
        /// The event's arguments.
        /// </param>
        private static void OnUnselected(object sender, RoutedEventArgs e)
        {
            var control = sender as DocumentCollectionControl;
            if (control == null)
            {
                return;
            }

            // Same mapping as OnSelected, with false to deselect the item behind the container.
            control.NotifyIsSelectedChanged(e.OriginalSource as FrameworkElement, false, e);
        }
        
        /// <summary>
        /// Determines if the element is the main / live container.
        /// </summary>
        /// <param name="element">
        /// The element.
        /// </param>
        /// <returns>
        /// <b>True</b> if it is the main / live container; 
        /// otherwise, <b>false</b>.
        /// </returns>
        private static bool IsLiveContainer(UIElement element)
        {
            // An element that is not a FrameworkElement has no DataContext to classify, so it goes
            // to the document panel.
            FrameworkElement frameworkElement = element as FrameworkElement;
            if (frameworkElement == null)
            {
                return false;
            }

            // The container's DataContext is read as a DocumentContainer; Main and Live image
            // types count as live, and every other type goes to the document panel.
            var viewModel = frameworkElement.DataContext as DocumentContainer;
            if (viewModel.ContainedImageType == ImageDocumentType.Main ||
                viewModel.ContainedImageType == ImageDocumentType.Live)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Creates a named multi image document.
        /// </summary>
        /// <remarks>
        /// The new document is marked as modified and gets either the
        /// proposed name or the next default name of its category.
        /// </remarks>
        /// <param name="proposedString">
        /// The proposed default string. NULL or EMPTY string to use the next
        /// default name.
        /// </param>
        /// <returns>
        /// The new created document.
        /// Set it's IsModifed to true
        /// </returns>
        private static MultiImageDocument CreateNamedMultiImageDocument(string proposedString)
        {
            // The new document starts out modified, so it counts as unsaved from the moment it is
            // created.
            MultiImageDocument mi = new MultiImageDocument();
            // mark the document as modified
            mi.IsModified = true;
            // Null and empty both select the next default name for the document's own category;
            // any other string is used as the name unchanged.
            if (string.IsNullOrEmpty(proposedString))
            {
                // get the next default
                mi.SetDefaultNameForCategory(mi.DocumentType, string.Empty);
            }
            else
            {
                // set the requested name
                mi.Name = proposedString;
            }
            return mi;
        }

        /// <summary>
        /// Show splitter mode.
        /// </summary>
        /// <remarks>
        /// Creates a new multi image document holding the current image
        /// and adds it to the document area.
        /// </remarks>
        private static void ShowSplitterMode()
        {
            // Passing an empty string makes CreateNamedMultiImageDocument choose the next default
            // name.
            MultiImageDocument multiImage = CreateNamedMultiImageDocument(string.Empty);
            // Only a current document that is an ImageDocument is added; with any other current
            // document, or none, the multi-image document starts empty.
            ImageDocument currentImage = DocumentContainerArea.Instance.CurrentDocument as ImageDocument;
            if (currentImage != null)
            {
                // Add the current Image to the configuration.
                multiImage.AddDocument(currentImage);
            }
            // The multi-image document is added to the area even when it holds no image.
            DocumentContainerArea.Instance.Add(multiImage);
        }

        /// <summary>
        /// Toggle gallery (ExposeMode).
        /// </summary>
        /// <param name="show">
        /// Wether or not to show the gallery (ExposeMode).
        /// </param>
        private void ShowGallery(bool show)
        {
            // If gallery is enabled and we want to show the gallery then do nothing
            if (show && galleryEnabled)
            {
                // galleryEnabled holds the requested state, not the animated one: it changes as
                // soon as a fade starts, so a second show request during the 300 ms fade returns
                // here.
                return;
            }

            // If gallery is disabled and we do NOT want to show the gallery then do nothing
            if (!show && !galleryEnabled)
            {
                return;
            }

            // The gallery parts are looked up by name in the visual tree on first use and kept in
            // fields; when the list box or the border cannot be found, the call ends without
            // changing galleryEnabled.
            if (galleryPanel == null)
            {
                galleryPanel = ExtendedVisualTreeHelper.FindVisualChild(this, "galleryPanel") as DockPanel;
                galleryListbox = ExtendedVisualTreeHelper.FindVisualChild(this, "galleryListbox") as ListBox;
                if (galleryListbox == null)
                {
                    return;
                }
            }
            if (mainBorder == null)
            {
                mainBorder = ExtendedVisualTreeHelper.FindVisualChild(this, "mainBorder") as Border;
                if (mainBorder == null)
                {
                    return;
                }
            }
            // Both directions fade the part that is currently visible from opacity 1 to 0 over 300
            // ms, and swap visibility only when the fade ends.
            if (show)
            {
                DoubleAnimation da = new DoubleAnimation(
                    1,
                    0,
                    new Duration(new TimeSpan(0, 0, 0, 0, 300)));
                PowerEase pe = new PowerEase();
                // Power 4 with EaseIn keeps the main border nearly opaque at first and drops it
                // quickly near the end; the hide path uses EaseOut, which drops the gallery
                // quickly at first.
                pe.Power = 4;
                pe.EasingMode = EasingMode.EaseIn;
                da.EasingFunction = pe;
                Storyboard.SetTargetProperty(da, new PropertyPath("Opacity"));
                Storyboard storyBoard = new Storyboard();
                storyBoard.Children.Add(da);
                // FillBehavior.Stop releases the animated value when the storyboard ends, so the
                // Completed handler must set the final opacity itself; without that, the faded
                // part would return to its non-animated opacity.
                storyBoard.FillBehavior = FillBehavior.Stop;
                storyBoard.Completed += (senderB, eB) =>
                                            {
                                                // Clearing the children drops the finished
                                                // animation; every call builds a fresh storyboard,
                                                // so nothing is reused.
                                                storyBoard.Children.Clear();
                                                mainBorder.Opacity = 0;
                                                // Hidden, unlike Collapsed, keeps the main border's
                                                // layout slot while the gallery panel becomes
                                                // visible at full opacity.
                                                mainBorder.Visibility = Visibility.Hidden;
                                                galleryPanel.Visibility = Visibility.Visible;
                                                galleryPanel.Opacity = 1;
                                            };
                // The animation only names a target property, so the element passed to Begin, here
                // the main border, is what fades.
                storyBoard.Begin(mainBorder);
                // The flag is set before the fade completes, and the return skips the reset to
                // false at the end of the method.
                galleryEnabled = true;
                return;
            }
            else
            {
                DoubleAnimation da = new DoubleAnimation(
                    1,
                    0,
                    new Duration(new TimeSpan(0, 0, 0, 0, 300)));
                PowerEase pe = new PowerEase();
                pe.Power = 4;
                pe.EasingMode = EasingMode.EaseOut;
                da.EasingFunction = pe;
                Storyboard.SetTargetProperty(da, new PropertyPath("Opacity"));
                Storyboard storyBoard = new Storyboard();
                storyBoard.Children.Add(da);
                storyBoard.FillBehavior = FillBehavior.Stop;
                storyBoard.Completed += (senderB, eB) =>
                                        {
                                            storyBoard.Children.Clear();
                                            galleryPanel.Opacity = 0;
                                            galleryPanel.Visibility = Visibility.Hidden;
                                           
                                            mainBorder.Opacity = 1;
                                            mainBorder.Visibility = Visibility.Visible;
                                        };
                // The hide path fades the gallery panel instead, then hides it and restores the
                // main border to full opacity and visibility.
                storyBoard.Begin(galleryPanel);
            }
            // Only the hide path reaches this line, so the gallery is marked as not requested as
            // soon as its fade begins.
            galleryEnabled = false;
        }

        /// <summary>
        /// Handle the menuitemclick.
        /// </summary>
        /// <param name="sender">
        /// The sender of the click event.
        /// </param>
        /// <param name="e">
        /// The arguments.
        /// </param>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Selects the DocumentContainer behind the clicked element; a click on an element with
            // any other DataContext changes nothing.
            FrameworkElement fe = sender as FrameworkElement;
            if (fe == null)
            {
                return;
            }

            DocumentContainer documentContainer = fe.DataContext as DocumentContainer;
            if (documentContainer == null)
            {
                return;
            }

            SelectedItem = documentContainer;
        }

        /// <summary>
        /// Handle the gallery click.
        /// </summary>
        /// <param name="sender">
        /// The sender of the event.
        /// </param>
        /// <param name="e">
        /// The event's arguments.
        /// </param>
        private void OnGallery(object sender, RoutedEventArgs e)
        {
            // Toggles against galleryEnabled, which already holds the state the last call asked
            // for even while its fade is still running.
            this.ShowGallery(!this.galleryEnabled);
        }

        /// <summary>
        /// Close the document container.
        /// </summary>
        /// <param name="sender">
        /// The sender of the event.
        /// </param>
        private void CloseDocumentContainer(object sender)
        {
            // Sources that are not FrameworkElements carry no DataContext and are ignored.
            FrameworkElement element = sender as FrameworkElement;
            if (element == null)
            {
                return;
            }

            // The control never removes the item itself: it passes the element's DataContext and
            // the ItemsSource to ItemClosing subscribers, and with no subscriber the request has
            // no effect.
            if (ItemClosing != null)
            {
                ItemClosing(sender, new ItemClosingEventArgs(element.DataContext, this.ItemsSource));
            }
        }

        /// <summary>
        /// Handle the ItemsChanged event of the item container generator.
        /// </summary>
        /// <remarks>
        /// Keeps the panels in sync with the generated containers. If the
        /// template is not applied yet, the children are generated later.
        /// </remarks>
        /// <param name="sender">
        /// The sender of the event.
        /// </param>
        /// <param name="e">
        /// The event's arguments.
        /// </param>
        private void ItemContainerGenerator_ItemsChanged(object sender, ItemsChangedEventArgs e)
        {
            // Before the template exists the panels are null, so a change only sets a flag and
            // OnApplyTemplate later rebuilds everything from Items.
            if (!this.templateApplied)
            {
                this.generateItemsAfterApplyTemplate = true;
                return;
            }

            // Each generator action maps to one panel update, and every update ends by renumbering
            // ItemGeneratorIndex from Items.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    this.AddChildren(e.Position, e.ItemCount);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // Remove uses ItemUICount, the number of realized containers removed, because
                    // only realized containers sit in the panels.
                    this.RemoveChildren(e.Position, e.ItemUICount);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    this.ReplaceChildren(e.Position, e.ItemCount);
                    break;
                case NotifyCollectionChangedAction.Move:
                    this.MoveChildren(e.OldPosition, e.Position, e.ItemUICount);
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // Reset discards both panels' contents and regenerates every container.
                    this.ReGenerateChildren();
                    break;
            }
        }

        /// <summary>
        /// Remove indicated elements from the panels.
        /// </summary>
        /// <param name="pos">
        /// The position of the elements.
        /// </param>
        /// <param name="containerCount">
        /// The number of elements.
        /// </param>
        private void RemoveChildren(GeneratorPosition pos, int containerCount)
        {
            // pos.Index is taken as the item index of the first removed container. For example,
            // Index 2 with count 2 removes the containers numbered 2 and 3 under the previous
            // numbering, and renumbering then moves the later ones down by 2.
            this.PanelsRemoveRange(pos.Index, containerCount);
            this.UpdateItemGeneratorIndex();
        }

        #region Panels Access

        /// <summary>
        /// Add visual element to the appropriate panel.
        /// </summary>
        /// <param name="element">
        /// The element to add.
        /// </param>
        private void PanelsAdd(UIElement element)
        {
            // The panel is chosen from the container's DataContext, so containers of main and live
            // images append to the live panel and all others to the document panel.
            if (DocumentCollectionControl.IsLiveContainer(element))
            {
                this.livePanel.Children.Add(element);
            }
            else
            {
                this.documentPanel.Children.Add(element);
            }
        }

        /// <summary>
        /// Insert visual element to the appropriate panel.
        /// </summary>
        /// <param name="index">
        /// The index to insert at.
        /// </param>
        /// <param name="element">
        /// The element to insert.
        /// </param>
        private void PanelsInsert(int index, UIElement element)
        {
            if (DocumentCollectionControl.IsLiveContainer(element))
            {
                // Item indices count across both panels and can exceed one panel's child count, so
                // the index is clamped to append at the end; for example, item index 3 inserted
                // into a live panel with one child lands at position 1.
                index = Math.Min(this.livePanel.Children.Count, index);
                this.livePanel.Children.Insert(index, element);
            }
            else
            {
                index = Math.Min(this.documentPanel.Children.Count, index);
                this.documentPanel.Children.Insert(index, element);
            }
        }

        /// <summary>
        /// Get the visual at the indicated index.
        /// </summary>
        /// <param name="index">
        /// The index to retrieve the visual at.
        /// </param>
        /// <returns>
        /// The visual element at the indicated index.
        /// </returns>
        private UIElement PanelsGet(int index)
        {
            // Panel position does not match item index, so the container is found by its
            // ItemGeneratorIndex across both panels, and null is returned when no container
            // carries that index.
            foreach (DocumentTabItem item in this.GetDocumentTabItems())
            {
                if (item.ItemGeneratorIndex == index)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Set the visual element at the indicated index.
        /// </summary>
        /// <param name="index">
        /// The index to set the visual element at.
        /// </param>
        /// <param name="element">
        /// The element to set.
        /// </param>
        private void PanelsSet(int index, UIElement element)
        {
            // Searches the live panel first, then the document panel, and replaces in place the
            // first container with that index. The new element stays in that panel whatever its
            // DataContext, and nothing is added when no container matches.
            for (int i = 0; i < this.livePanel.Children.Count; ++i)
            {
                var childItem = this.livePanel.Children[i] as DocumentTabItem;
                if (childItem != null && childItem.ItemGeneratorIndex == index)
                {
                    this.livePanel.Children[i] = element;
                    return;
                }
            }

            for (int i = 0; i < this.documentPanel.Children.Count; ++i)
            {
                var childItem = this.documentPanel.Children[i] as DocumentTabItem;
                if (childItem != null && childItem.ItemGeneratorIndex == index)
                {
                    this.documentPanel.Children[i] = element;
                    return;
                }
            }

        }

        /// <summary>
        /// Update the generated containers.
        /// </summary>
        /// <remarks>
        /// The ItemsGenerator has to generate a new container that is
        /// added in the corresponding panel. By doing that the itemIndex of the old
        /// container gets incremented by 1. This has to be updated.
        /// </remarks>
        private void UpdateItemGeneratorIndex()
        {
            // Each container's index becomes the position of its DataContext in Items. With Items
            // A, B, C and B removed, C's container goes from 2 to 1; a DataContext that is no
            // longer in Items yields -1.
            foreach (DocumentTabItem item in this.GetDocumentTabItems())
            {
                DocumentContainer documentContainer = item.DataContext as DocumentContainer;
                if (documentContainer != null)
                {
                    int newIndex = this.Items.IndexOf(documentContainer);
                    item.ItemGeneratorIndex = newIndex;
                }
            }

        }

        /// <summary>
        /// Remove a range of panel items.
        /// </summary>
        /// <param name="index">
        /// The index of the first item to remove.
        /// </param>
        /// <param name="count">
        /// The number of items to remove.
        /// </param>
        private void PanelsRemoveRange(int index, int count)
        {
            // Walking backwards keeps RemoveAt from shifting children that have not been visited
            // yet; both panels are scanned because the range can span live and document
            // containers.
            for (int i = this.livePanel.Children.Count - 1; i >= 0; --i)
            {
                DocumentTabItem childItem = this.livePanel.Children[i] as DocumentTabItem;
                if (childItem != null && childItem.ItemGeneratorIndex >= index && childItem.ItemGeneratorIndex < (index + count))
                {
                    this.livePanel.Children.RemoveAt(i);
                }
            }

            for (int i = this.documentPanel.Children.Count - 1; i >= 0; --i)
            {
                DocumentTabItem childItem = this.documentPanel.Children[i] as DocumentTabItem;
                if (childItem != null && childItem.ItemGeneratorIndex >= index && childItem.ItemGeneratorIndex < (index + count))
                {
                    this.documentPanel.Children.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Clear both panels.
        /// </summary>
        private void PanelsClear()
        {
            // The null checks let this run before the template has supplied the panels.
            if (this.documentPanel != null && this.documentPanel.Children != null && this.documentPanel.Children.Count > 0)
            {
                this.documentPanel.Children.Clear();
            }

            if (this.livePanel != null && this.livePanel.Children != null && this.livePanel.Children.Count > 0)
            {
                this.livePanel.Children.Clear();
            }
        }
        #endregion

        /// <summary>
        /// Regenerate all children.
        /// </summary>
        private void ReGenerateChildren()
        {
            // Both panels are emptied first, so no container from before the rebuild survives.
            this.PanelsClear();

            // Without a generator, the panels stay empty after the clear above.
            IItemContainerGenerator generator = this.ItemContainerGenerator;
            if (generator == null)
            {
                return;
            }

            UIElement element;
            // Position (-1, 0) with Forward starts before the first item, so GenerateNext walks
            // every item and returns null after the last one, which ends the loop.
            using (generator.StartAt(new GeneratorPosition(-1, 0), GeneratorDirection.Forward))
            {
                while ((element = generator.GenerateNext() as UIElement) != null)
                {
                    // The container joins its panel before PrepareItemContainer runs, so it is
                    // already in the visual tree when it is prepared.
                    this.PanelsAdd(element);
                    generator.PrepareItemContainer(element);
                }

                // Renumbering inside the generator batch gives every new container its item index
                // before any other helper looks it up.
                this.UpdateItemGeneratorIndex();
            }
        }

        /// <summary>
        /// Move children.
        /// </summary>
        /// <param name="fromPos">
        /// The origin position.
        /// </param>
        /// <param name="toPos">
        /// The target position.
        /// </param>
        /// <param name="containerCount">
        /// The number of items to move.
        /// </param>
        private void MoveChildren(GeneratorPosition fromPos, GeneratorPosition toPos, int containerCount)
        {
            IItemContainerGenerator generator = this.ItemContainerGenerator;
            if (generator == null)
            {
                return;
            }

            // Equal positions mean nothing moved, and the panels are left as they are.
            if (fromPos != toPos)
            {
                // The target is resolved to an item index before anything is removed from the
                // panels.
                int toItemsIndex = generator.IndexFromGeneratorPosition(toPos);

                //store to be moved items
                UIElement[] elements = new UIElement[containerCount];
                for (int i = 0; i < containerCount; ++i)
                {
                    // Containers are fetched by their current ItemGeneratorIndex, so the fetch has
                    // to happen before the removal and the renumbering below.
                    elements[i] = this.PanelsGet(fromPos.Index + i);
                }

                // remove all items which should be moved
                this.PanelsRemoveRange(fromPos.Index, containerCount);

                // re-insert stored items to new position
                for (int i = 0; i < containerCount; ++i)
                {
                    // Stored containers are reinserted in their old order, and PanelsInsert picks
                    // each one's panel again and clamps the index; for example, moving item 1 to
                    // item index 3 puts its container at panel position 3, or at the panel's end
                    // if the panel is shorter.
                    this.PanelsInsert(toItemsIndex + i, elements[i]);
                }

                // Renumbering makes every ItemGeneratorIndex match the new order of Items.
                this.UpdateItemGeneratorIndex();
            }
        }

        /// <summary>
        /// Replace children.
        /// </summary>
        /// <param name="pos">
        /// Position where the replacing starts.
        /// </param>
        /// <param name="itemCount">
        /// Number of items to replace.
        /// </param>
        private void ReplaceChildren(GeneratorPosition pos, int itemCount)
        {
            IItemContainerGenerator generator = this.ItemContainerGenerator;
            if (generator == null)
            {
                return;
            }

            // StartAt(pos) begins right after the realized item at pos.Index, which is why each
            // target index is pos.Index + 1 + index.
            using (generator.StartAt(pos, GeneratorDirection.Forward))
            {
                for (int index = 0; index < itemCount; ++index)
                {
                    UIElement element = generator.GenerateNext() as UIElement;

                    if (element != null)
                    {
                        // For example, pos.Index 1 with itemCount 2 replaces the containers
                        // numbered 2 and 3 in whichever panel holds them.
                        this.PanelsSet(pos.Index + 1 + index, element);
                        generator.PrepareItemContainer(element);
                    }
                }

                this.UpdateItemGeneratorIndex();
            }
        }

        /// <summary>
        /// Add children.
        /// </summary>
        /// <param name="pos">
        /// The position where the addding starts.
        /// </param>
        /// <param name="itemCount">
        /// The number of items to add.
        /// </param>
        private void AddChildren(GeneratorPosition pos, int itemCount)
        {
            IItemContainerGenerator generator = this.ItemContainerGenerator;
            if (generator == null)
            {
                return;
            }

            using (generator.StartAt(pos, GeneratorDirection.Forward))
            {
                for (int index = 0; index < itemCount; ++index)
                {
                    UIElement element = generator.GenerateNext() as UIElement;

                    if (element != null)
                    {
                        // With pos.Index 2 and itemCount 2, the new containers go to indices 3 and
                        // 4, each clamped to its panel's size; the renumbering after the loop then
                        // corrects the indices of the older containers.
                        this.PanelsInsert(pos.Index + 1 + index, element);
                        generator.PrepareItemContainer(element);
                    }
                }

                this.UpdateItemGeneratorIndex();
            }
        }

        /// <summary>
        /// Returns wether the internal SelectionChange IsActive is true or not.
        /// </summary>
        /// <returns>
        /// True if SelectionChange IsActive is true, otherwise
        /// false.
        /// </returns>
        private bool SelectionChangeIsActive()
        {
            // The PropertyInfo and the SelectionChange object are resolved once and reused on
            // later calls; if any lookup fails the result is false, and no selection change counts
            // as active.
            if (propertyInfoSelectionChangeIsActive == null || selectionChanger == null)
            {
                PropertyInfo propertyInfoSelectionChange =
                    this.GetType().GetProperty("SelectionChange", BindingFlags.Instance | BindingFlags.NonPublic);
                if (propertyInfoSelectionChange == null)
                {
                    return false;
                }

                selectionChanger = propertyInfoSelectionChange.GetValue(this, null);
                if (selectionChanger == null)
                {
                    return false;
                }

                propertyInfoSelectionChangeIsActive = selectionChanger.GetType().GetProperty(
                    "IsActive",
                    BindingFlags.Instance | BindingFlags.NonPublic);
                if (propertyInfoSelectionChangeIsActive == null)
                {
                    return false;
                }
            }

            // The cached object's IsActive is read on every call, so the result follows the
            // current state of the selection change.
            return (bool)propertyInfoSelectionChangeIsActive.GetValue(selectionChanger, null);
        }

        /// <summary>
        /// Invoke the internal method SetSelectedHelper of <see cref="Selector"/>.
        /// </summary>
        /// <param name="item">
        /// The item whose selected property to set.
        /// </param>
        /// <param name="ui">
        /// The FrameworkElement of the item.
        /// </param>
        /// <param name="selected">
        /// The new selected state of the item.
        /// </param>
        private void SetSelectedHelper(object item, FrameworkElement ui, bool selected)
        {
            // The MethodInfo is looked up once and cached; if Selector has no such method, the
            // call does nothing.
            if (methodInfoSetSelectedHelper == null)
            {
                methodInfoSetSelectedHelper = typeof(Selector).GetMethod(
                    "SetSelectedHelper",
                    BindingFlags.NonPublic | BindingFlags.Instance);
                if (methodInfoSetSelectedHelper == null)
                {
                    return;
                }
            }

            // Invoked on this control with item, container and new selected state, in that order.
            methodInfoSetSelectedHelper.Invoke(this, new object[] { item, ui, selected });
        }

        /// <summary>
        /// Notify a selected state changed.
        /// </summary>
        /// <param name="container">
        /// The FrameworkElement whose state changed.
        /// </param>
        /// <param name="selected">
        /// The new state.
        /// </param>
        /// <param name="e">
        /// The click arguments.
        /// </param>
        private void NotifyIsSelectedChanged(FrameworkElement container, bool selected, RoutedEventArgs e)
        {
            // While a selection change is already active the event is only marked handled;
            // otherwise the container is mapped to its item and passed to SetSelectedHelper.
            if (!this.SelectionChangeIsActive())
            {
                if (container != null)
                {
                    object item = DependencyProperty.UnsetValue;
                    // The item is found by comparing each item's generated container with the one
                    // that raised the event; UnsetValue rather than null marks no match, because
                    // an item can itself be null.
                    foreach (object childItem in this.Items)
                    {
                        DependencyObject containerInItems = this.ItemContainerGenerator.ContainerFromItem(childItem);
                        if (containerInItems.Equals(container))
                        {
                            item = childItem;
                            break;
                        }
                    }

                    // When no item owns the container, the event is left unhandled.
                    if (item != DependencyProperty.UnsetValue)
                    {
                        this.SetSelectedHelper(item, container, selected);

                        // the unselected item is likely hidden/not-visible 
                        // (it was just the selected one)
                        e.Handled = true;
                    }
                }
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Get all document tab items.
        /// </summary>
        /// <remarks>
        /// Returns all <see cref="DocumentTabItem"/>s from both panels of
        /// this DocumentCollectionControl.
        /// </remarks>
        /// <returns>
        /// The DocumentTabItems.
        /// </returns>
        private IEnumerable<DocumentTabItem> GetDocumentTabItems()
        {
            // Yields the live panel's children before the document panel's, each cast to
            // DocumentTabItem; the sequence is lazy, so it reads the panels as they are at the
            // moment it is enumerated.
            foreach (DocumentTabItem item in this.livePanel.Children)
            {
                yield return item;
            }

            foreach (DocumentTabItem item in this.documentPanel.Children)
            {
                yield return item;
            }
        }
    }
}
