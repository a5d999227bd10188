/*
 * Lays out up to three document panes side by side, each with its own view-options area, and keeps
 * the column widths, splitters and view-options bindings in step with the dependency properties
 * set from outside. Property-changed callbacks funnel into a few Update methods, which the
 * constructor also calls once to apply the defaults. Mouse-press handlers on each pane mark that
 * pane as current. The preview mouse overrides record where a press on a thumbnail began and, once
 * the pointer moves more than five pixels, start a modal drag. That drag carries a DragInfo, the
 * document's file name as text and optional data from dragCziHelper, and shows an adorner that
 * follows the pointer. The drag and drop handlers share beginDragPoint, dragging and dragAdorner
 * with the mouse overrides, and a drop onto another pane is reported through ItemDropped with the
 * item and both collections.
 */
using Zenlelio.Micro.Controls;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Documents;
using System.ComponentModel;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Document;
using DocumentContainer = Zenlelio.Micro.Application.DocumentContainer;
using DocumentCollection = System.Collections.ObjectModel.Collection<object>;

namespace Zenlelio.Micro.GUI.Controls
{
    using System.Windows.Data;

    /// <summary>
    /// Interaction logic for DocumentAreaControl.xaml
    /// </summary>
    public partial class DocumentAreaControl : ExtendedUserControl
    {
        #region Constructor

        /// <summary>
        /// Builds the visual tree, then wires the child panes, bindings and initial layout;
        /// InitializeComponent must come first because the named elements stay null until it has
        /// run.
        /// </summary>
        public DocumentAreaControl()
        {
            InitializeComponent();

            // Every pane gets the same three handlers, so a press in any pane marks it as current
            // and a closing item in any pane is reported through this control's ItemClosing event.
            this.documentCollectionControl1.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
            this.documentCollectionControl1.PreviewMouseRightButtonDown += OnPreviewMouseRightButtonDown;
            this.documentCollectionControl1.ItemClosing += OnItemClosing;
            this.documentCollectionControl2.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
            this.documentCollectionControl2.PreviewMouseRightButtonDown += OnPreviewMouseRightButtonDown;
            this.documentCollectionControl2.ItemClosing += OnItemClosing;
            this.documentCollectionControl3.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
            this.documentCollectionControl3.PreviewMouseRightButtonDown += OnPreviewMouseRightButtonDown;
            this.documentCollectionControl3.ItemClosing += OnItemClosing;

            // The collapse control is shown according to the HasVisibleItems values of all three
            // view-options areas, combined by the multi-value converter with the parameter "or".
            Binding hasVisibleItems1 = new Binding
            {
                Path = new PropertyPath("HasVisibleItems"),
                Source = viewOptionsControl1
            };
            Binding hasVisibleItems2 = new Binding
            {
                Path = new PropertyPath("HasVisibleItems"),
                Source = viewOptionsControl2
            };
            Binding hasVisibleItems3 = new Binding
            {
                Path = new PropertyPath("HasVisibleItems"),
                Source = viewOptionsControl3
            };
            MultiBinding collapseVisibility = new MultiBinding
            {
                Converter = ValueConverters.MultiBoolsToVisibilityCollapsed,
                ConverterParameter = "or"
            };
            // The order the bindings are added in is the order the converter receives the values:
            // area 1, then 2, then 3.
            collapseVisibility.Bindings.Add(hasVisibleItems1);
            collapseVisibility.Bindings.Add(hasVisibleItems2);
            collapseVisibility.Bindings.Add(hasVisibleItems3);
            BindingOperations.SetBinding(this.collapseControl, VisibilityProperty, collapseVisibility);

            // Two-way, so positions changed inside a view-options area flow back out to this
            // control's string property, and a value set from outside is pushed into the area.
            Binding itemPositions1 = new Binding("ViewOptions1ItemPositions")
            {
                Source = this,
                Mode = BindingMode.TwoWay
            };
            BindingOperations.SetBinding(this.viewOptionsControl1, ViewOptionsAreaControl.ItemPositionsProperty, itemPositions1);

            Binding itemPositions2 = new Binding("ViewOptions2ItemPositions")
            {
                Source = this,
                Mode = BindingMode.TwoWay
            };
            BindingOperations.SetBinding(this.viewOptionsControl2, ViewOptionsAreaControl.ItemPositionsProperty, itemPositions2);

            Binding itemPositions3 = new Binding("ViewOptions3ItemPositions")
            {
                Source = this,
                Mode = BindingMode.TwoWay
            };
            BindingOperations.SetBinding(this.viewOptionsControl3, ViewOptionsAreaControl.ItemPositionsProperty, itemPositions3);

            // Property-changed callbacks do not run for default values, so the defaults (no
            // thumbnail preview, one pane, shared view options) are applied here by calling the
            // Update methods directly.
            this.UpdateThumbnailPreviewMode();
            this.UpdateContainerCount();
            this.UpdateSeparateViewOptions();

            // Created last; the press and move overrides call into it, and the drag code reads its
            // DragFormat and DragData.
            dragCziHelper = new DragCzi<ZisDragDropIpc>("ZisDragDrop", "Zis!DragData");
        }

        #endregion

        #region Properties

        /// <summary>
        ///  ViewOptionsVisibility Dependency Property
        /// </summary>
        public static readonly DependencyProperty ViewOptionsVisibilityProperty =
            DependencyProperty.Register("ViewOptionsVisibility",
                typeof(Visibility),
                typeof(DocumentAreaControl),
                new FrameworkPropertyMetadata(Visibility.Visible, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public Visibility ViewOptionsVisibility
        {
            get => (Visibility)GetValue(ViewOptionsVisibilityProperty);

            set => SetValue(ViewOptionsVisibilityProperty, value);
        }

        /// <summary>
        ///  ThumbnailPreviewMode Dependency Property
        /// </summary>
        public static readonly DependencyProperty ThumbnailPreviewModeProperty =
            DependencyProperty.Register("ThumbnailPreviewMode",
                typeof(ThumbnailPreviewMode),
                typeof(DocumentAreaControl),
                new FrameworkPropertyMetadata(ThumbnailPreviewMode.Non, OnThumbnailPreviewModeChanged));

        /// <summary>
        /// Each change is pushed to all three panes and moves the splitters' top margin through
        /// UpdateThumbnailPreviewMode.
        /// </summary>
        public ThumbnailPreviewMode ThumbnailPreviewMode
        {
            get => (ThumbnailPreviewMode)GetValue(ThumbnailPreviewModeProperty);

            set => SetValue(ThumbnailPreviewModeProperty, value);
        }

        /// <summary>
        ///  SeparateViewOptions Dependency Property
        /// </summary>
        public static readonly DependencyProperty SeparateViewOptionsProperty =
            DependencyProperty.Register("SeparateViewOptions",
                typeof(bool),
                typeof(DocumentAreaControl),
                new FrameworkPropertyMetadata(false, OnSeparateViewOptionsChanged));

        /// <summary>
        /// When true, each pane gets its own view-options area bound to SelectedItem1,
        /// SelectedItem2 or SelectedItem3; when false, area 1 spans all columns and follows
        /// SelectedItem.
        /// </summary>
        public bool SeparateViewOptions
        {
            get => (bool)GetValue(SeparateViewOptionsProperty);

            set => SetValue(SeparateViewOptionsProperty, value);
        }

        /// <summary>
        ///  DocumentCollectionCount Dependency Property
        /// </summary>
        public static readonly DependencyProperty DocumentCollectionCountProperty =
            DependencyProperty.Register("DocumentCollectionCount",
                typeof(int),
                typeof(DocumentAreaControl),
                new FrameworkPropertyMetadata(1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnDocumentCollectionCountChanged));

        /// <summary>
        /// Only the values 1, 2 and 3 change the layout; any other value leaves the column widths
        /// and splitters as they were.
        /// </summary>
        public int DocumentCollectionCount
        {
            get => (int)GetValue(DocumentCollectionCountProperty);

            set => SetValue(DocumentCollectionCountProperty, value);
        }

        /// <summary>
        ///  AutoContainerMode Dependency Property
        /// </summary>
        public static readonly DependencyProperty AutoContainerModeProperty =
            DependencyProperty.Register("AutoContainerMode",
                typeof(bool),
                typeof(DocumentAreaControl),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnAutoContainerModeChanged));

        /// <summary>
        /// When true, the count-based layout is reapplied and both splitters are disabled; it is
        /// also one of the conditions for the two-screen width of the first column.
        /// </summary>
        public bool AutoContainerMode
        {
            get => (bool)GetValue(AutoContainerModeProperty);
            set => SetValue(AutoContainerModeProperty, value);
        }

        /// <summary>
        ///  ItemsSource1 Dependency Property
        /// </summary>
        public static readonly DependencyProperty ItemsSource1Property =
            DependencyProperty.Register("ItemsSource1",
                typeof(IEnumerable),
                typeof(DocumentAreaControl),
                new FrameworkPropertyMetadata(null, null));

        /// <summary>
        /// The first pane's ItemsSource is bound to this in XAML; the drag and drop code identifies
        /// collections by a pane's ItemsSource.
        /// </summary>
        public IEnumerable ItemsSource1
        {
            get => (IEnumerable)GetValue(ItemsSource1Property);

            set => SetValue(ItemsSource1Property, value);
        }

        /// <summary>
        ///  ItemsSource2 Dependency Property
        /// </summary>
        public static readonly DependencyProperty ItemsSource2Property =
            DependencyProperty.Register("ItemsSource2",
                typeof(IEnumerable),
                typeof(DocumentAreaControl),
                new FrameworkPropertyMetadata(null, null));

        public IEnumerable ItemsSource2
        {
            get => (IEnumerable)GetValue(ItemsSource2Property);

            set => SetValue(ItemsSource2Property, value);
        }

        /// <summary>
        ///  ItemsSource3 Dependency Property
        /// </summary>
        public static readonly DependencyProperty ItemsSource3Property =
            DependencyProperty.Register("ItemsSource3",
                typeof(IEnumerable),
                typeof(DocumentAreaControl),
                new FrameworkPropertyMetadata(null, null));

        public IEnumerable ItemsSource3
        {
            get => (IEnumerable)GetValue(ItemsSource3Property);

            set => SetValue(ItemsSource3Property, value);
        }

        /// <summary>
        ///  SelectedItem Dependency Property
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem",
                typeof(object),
                typeof(DocumentAreaControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Read only in shared view-options mode, where it drives both the visibility and the
        /// DataContextHook of the first view-options area.
        /// </summary>
        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
        
            set => SetValue(SelectedItemProperty, value);
        }

        /// <summary>
        ///  SelectedItem1 Dependency Property
        /// </summary>
        public static readonly DependencyProperty SelectedItem1Property =
            DependencyProperty.Register("SelectedItem1",
                typeof(object),
                typeof(DocumentAreaControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Bound into the first view-options area's DataContextHook only while SeparateViewOptions
        /// is true; this class never assigns it itself.
        /// </summary>
        public object SelectedItem1
        {
            get => GetValue(SelectedItem1Property);
        
            set => SetValue(SelectedItem1Property, value);
        }

        /// <summary>
        ///  SelectedItem2 Dependency Property
        /// </summary>
        public static readonly DependencyProperty SelectedItem2Property =
            DependencyProperty.Register("SelectedItem2",
                typeof(object),
                typeof(DocumentAreaControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public object SelectedItem2
        {
            get => GetValue(SelectedItem2Property);
        
            set => SetValue(SelectedItem2Property, value);
        }

        /// <summary>
        ///  SelectedItem3 Dependency Property
        /// </summary>
        public static readonly DependencyProperty SelectedItem3Property =
            DependencyProperty.Register("SelectedItem3",
                typeof(object),
                typeof(DocumentAreaControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public object SelectedItem3
        {
            get => GetValue(SelectedItem3Property);
        
            set => SetValue(SelectedItem3Property, value);
        }

        /// <summary>
        ///  IsCurrentCollection1 Dependency Property
        /// </summary>
        public static readonly DependencyProperty IsCurrentCollection1Property =
            DependencyProperty.Register("IsCurrentCollection1",
                typeof(bool),
                typeof(DocumentAreaControl),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// SetCurrentCollection only ever sets this flag and its two siblings to true; nothing in
        /// this class sets them back to false.
        /// </summary>
        public bool IsCurrentCollection1
        {
            get => (bool)GetValue(IsCurrentCollection1Property);
        
            set => SetValue(IsCurrentCollection1Property, value);
        }

        /// <summary>
        ///  IsCurrentCollection2 Dependency Property
        /// </summary>
        public static readonly DependencyProperty IsCurrentCollection2Property =
            DependencyProperty.Register("IsCurrentCollection2",
                typeof(bool),
                typeof(DocumentAreaControl),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public bool IsCurrentCollection2
        {
            get => (bool)GetValue(IsCurrentCollection2Property);
        
            set => SetValue(IsCurrentCollection2Property, value);
        }

        /// <summary>
        ///  IsCurrentCollection3 Dependency Property
        /// </summary>
        public static readonly DependencyProperty IsCurrentCollection3Property =
            DependencyProperty.Register("IsCurrentCollection3",
                typeof(bool),
                typeof(DocumentAreaControl),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public bool IsCurrentCollection3
        {
            get => (bool)GetValue(IsCurrentCollection3Property);
        
            set => SetValue(IsCurrentCollection3Property, value);
        }

        /// <summary>
        ///  ViewOptions1ItemPositions Dependency Property
        /// </summary>
        public static readonly DependencyProperty ViewOptions1ItemPositionsProperty =
            DependencyProperty.Register("ViewOptions1ItemPositions",
                typeof(string),
                typeof(DocumentAreaControl),
                new FrameworkPropertyMetadata(null, null));

        /// <summary>
        /// Kept in step with the first view-options area's ItemPositions by the two-way binding
        /// made in the constructor; this class never reads or parses the string.
        /// </summary>
        public string ViewOptions1ItemPositions
        {
            get => (string)GetValue(ViewOptions1ItemPositionsProperty);

            set => SetValue(ViewOptions1ItemPositionsProperty, value);
        }

        /// <summary>
        ///  ViewOptions2ItemPositions Dependency Property
        /// </summary>
        public static readonly DependencyProperty ViewOptions2ItemPositionsProperty =
            DependencyProperty.Register("ViewOptions2ItemPositions",
                typeof(string),
                typeof(DocumentAreaControl),
                new FrameworkPropertyMetadata(null, null));

        public string ViewOptions2ItemPositions
        {
            get => (string)GetValue(ViewOptions2ItemPositionsProperty);

            set => SetValue(ViewOptions2ItemPositionsProperty, value);
        }

        /// <summary>
        ///  ViewOptions3ItemPositions Dependency Property
        /// </summary>
        public static readonly DependencyProperty ViewOptions3ItemPositionsProperty =
            DependencyProperty.Register("ViewOptions3ItemPositions",
                typeof(string),
                typeof(DocumentAreaControl),
                new FrameworkPropertyMetadata(null, null));

        public string ViewOptions3ItemPositions
        {
            get => (string)GetValue(ViewOptions3ItemPositionsProperty);

            set => SetValue(ViewOptions3ItemPositionsProperty, value);
        }

        /// <summary>
        ///  ViewOptionsShowAdvancedMode Dependency Property
        /// </summary>
        public static readonly DependencyProperty ViewOptionsShowAdvancedModeProperty =
            DependencyProperty.Register("ViewOptionsShowAdvancedMode",
                typeof(bool),
                typeof(DocumentAreaControl),
                new FrameworkPropertyMetadata(false));

        public bool ViewOptionsShowAdvancedMode
        {
            get => (bool)GetValue(ViewOptionsShowAdvancedModeProperty);

            set => SetValue(ViewOptionsShowAdvancedModeProperty, value);
        }

        /// <summary>
        /// Property IsMaximizedOver2Screens
        /// </summary>
        public static readonly DependencyProperty IsMaximizedOver2ScreensProperty =
            DependencyProperty.Register("IsMaximizedOver2Screens", typeof(bool),
                typeof(DocumentAreaControl),
                new FrameworkPropertyMetadata(false, OnIsMaximizedOver2ScreensChanged));

        /// <summary>
        /// When true, the first pane's LayoutUpdated drives the two-screen width of its column;
        /// when false, the count-based widths are restored.
        /// </summary>
        public bool IsMaximizedOver2Screens
        {
            get => (bool)GetValue(IsMaximizedOver2ScreensProperty);

            set => SetValue(IsMaximizedOver2ScreensProperty, value);
        }

        #endregion

        #region Events

        /// <summary>
        /// Delegate that is used to notify items have been dropped
        /// </summary>
        public event EventHandler<ItemDroppedEventArgs> ItemDropped;

        /// <summary>
        /// Delegate that is used to notify a document container is going to be closed
        /// </summary>
        public event EventHandler<ItemClosingEventArgs> ItemClosing;
        #endregion

        #region Protected Methods

        /// <summary>
        /// Called when PreviewMouseLeftButtonDown is raised.
        /// In order to enable drag behavior when the left mouse button is pressed, determine which ThumbnailControl is below the mouse position.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // The press position is handed to dragCziHelper for every left press, whether or not
            // it lands on a thumbnail.
            base.OnPreviewMouseLeftButtonDown(e);
            dragCziHelper.OnMouseLeftButtonDown(e.GetPosition(this));
            // Only a press inside a ThumbnailControl records beginDragPoint; any other press
            // leaves it as it was, which is null after every button-up and finished drag, so no
            // drag can start from it.
            Visual visual = e.OriginalSource as Visual;
            if (visual == null)
                return;

            DependencyObject parent = ExtendedVisualTreeHelper.FindVisualParent(e.OriginalSource as DependencyObject, typeof(ThumbnailControl));
            if (parent == null)
                return;

            ThumbnailControl control = parent as ThumbnailControl;
            if (control == null)
                return;
            // Stored in this control's coordinates; the move handler hit-tests with it and
            // UpdateDragAdornerLocation measures the adorner offset from it.
            this.beginDragPoint = e.GetPosition(this);
        }

        /// <summary>
        /// Called when PreviewMouseMove is raised.
        /// In case the mouse pointer is moved a few pixels while the left mouse button is down, start dragging the thumbnail.
        /// </summary>
        /// <param name="e">Parameter specifies arguments associated with MouseMove event.</param>
        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            // Starts a drag only when the left button is down, no drag is already running and a
            // thumbnail press has been recorded.
            base.OnPreviewMouseMove(e);
            if (e.LeftButton != MouseButtonState.Pressed)
                return;

            // DragDrop.DoDragDrop runs its own loop until the drop or cancel, so this flag stops a
            // second drag from starting inside the first.
            if (this.dragging || beginDragPoint == null)
                return;

            // Determine which ItemsControl the drag event originates from
            DocumentCollectionControl introItemsControl = ExtendedVisualTreeHelper.FindVisualParent(e.OriginalSource as DependencyObject, typeof(DocumentCollectionControl)) as DocumentCollectionControl;
            // The pointer must currently be over a pane that has an ItemsSource; that collection
            // becomes the drag's source unless the item turns out to belong to another pane.
            if (introItemsControl == null)
                return;

            IEnumerable items = introItemsControl.ItemsSource;
            if (items == null)
                return;

            // Both positions are in this control's coordinates, so the threshold check below
            // compares like with like.
            Point currentPos = e.GetPosition(this);

            // Only drag when the mouse pointer is moved a few pixels while left mouse button is pressed.
            if (currentPos.X >= this.beginDragPoint.Value.X - 5 && currentPos.X <= this.beginDragPoint.Value.X + 5 &&
                currentPos.Y >= this.beginDragPoint.Value.Y - 5 && currentPos.Y <= this.beginDragPoint.Value.Y + 5)
            {
                // The box around the press point is inclusive, five pixels each way: from a press
                // at (100, 50), a move to (104, 53) stays inside and returns here, while a move to
                // (106, 50) passes 105 on X and starts the drag.
                return;
            }

            // The hit test uses the original press point, not the current one, so the thumbnail
            // that was pressed is dragged even when the pointer has already moved off it.
            DependencyObject doSource = this.InputHitTest(this.beginDragPoint.Value) as DependencyObject;
            if (doSource == null)
                return;

            ThumbnailControl parent = ExtendedVisualTreeHelper.FindVisualParent(doSource, typeof(ThumbnailControl)) as ThumbnailControl;
            if (parent == null)
                return;

            // The dragged item is the thumbnail's DataContext; a thumbnail without one cannot be
            // dragged.
            if (parent.DataContext == null)
                return;

            object dataObject = parent.DataContext;
            if (dataObject == null)
                return;

            // Ensure that the dragged item is an item of the ItemsControl and not only the current item
            if (!introItemsControl.Items.Contains(dataObject))
            {
                // The pointer may have crossed into another pane before the threshold was reached,
                // so the owner is searched in pane order 1, 2, 3; an item found in none of them
                // cancels the drag.
                if (documentCollectionControl1.Items.Contains(dataObject))
                    introItemsControl = documentCollectionControl1;
                else if (documentCollectionControl2.Items.Contains(dataObject))
                    introItemsControl = documentCollectionControl2;
                else if (documentCollectionControl3.Items.Contains(dataObject))
                    introItemsControl = documentCollectionControl3;
                else
                    return;

                // The source collection must be the owning pane's ItemsSource, because OnDrop
                // compares it with the target pane's ItemsSource.
                items = introItemsControl.ItemsSource;
            }

            // Set before DoDragDrop and cleared right after it returns, which makes the flag true
            // for exactly the length of the modal drag.
            this.dragging = true;

            // Stays null when the thumbnail is not inside a TabItem; the drag then runs without an
            // adorner and the clean-up skips the removal.
            AdornerLayer layer = null;

            // Find the TabItem containing the dragged thumbnail.
            TabItem visualOver = ExtendedVisualTreeHelper.FindVisualParent(parent, typeof(TabItem)) as TabItem;
            if (visualOver != null)
            {
                // The whole TabItem, not just the thumbnail, is painted into the adorner that
                // follows the pointer.
                layer = InitializeAdornerLayer(visualOver);
            }

            // The data object may carry up to three formats: dragCziHelper's data when DragPrepare
            // produced some, the DragInfo that OnDrop reads back, and the file name as plain text
            // for other programs.
            var data = new DataObject();
            dragCziHelper.DragPrepare();
            if (dragCziHelper.DragData != null)
            {
                data.SetData(dragCziHelper.DragFormat, dragCziHelper.DragData);
            }
            // DragInfo pairs the source collection with the dragged item; OnDrop reads both back
            // as SourceCollection and DropItem.
            data.SetData(DocumentControl.DataFormat.Name, new DragInfo(items, dataObject));

            // Only a DocumentContainer whose document has a non-null FileName adds a text format;
            // any other item is dragged without text.
            var container = dataObject as DocumentContainer;
            var document = container?.Document;
            if (document?.FileName != null)
            {
                data.SetText(document.FileName);
            }

            // Blocks until the drop or cancel and offers only a move, so targets that accept only
            // copy or link get nothing to accept.
            DragDrop.DoDragDrop(parent, data, DragDropEffects.Move);

            // Runs after every drag whatever its outcome, resetting the press state so the next
            // move does not start a new drag without a fresh press.
            this.dragging = false;
            beginDragPoint = null;

            dragCziHelper.DragDone();

            if (layer != null)
            {
                // The adorner is removed from the same layer it was added to, then cleared so the
                // drag-over and enter or leave handlers stop updating it.
                layer.Remove(dragAdorner);
                dragAdorner = null;
            }
            // Sets the dragged thumbnail's opacity to 1 once the drag is over.
            parent.Opacity = 1;
        }

        /// <summary>
        /// Releasing the left button ends any pending press, so moving afterwards with the button
        /// up cannot start a drag.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);

            this.dragging = false;
            beginDragPoint = null;
        }

        /// <summary>
        /// Create the automation peer for this controll
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            // Gives UI automation a peer whose localized class name is "doc. area".
            return new Zenlelio.Micro.Utilities.UIAutomation.CustomAutomationPeer(this) { LocalizedClassName = "doc. area" };
        } 
        #endregion

        #region Event Handler

        /// <summary>
        /// SeparateViewOptionsChanged CallBack
        /// </summary>
        private static void OnSeparateViewOptionsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback receives the instance whose property changed; anything other than a
            // DocumentAreaControl is ignored, and the same pattern is used by the callbacks below.
            DocumentAreaControl control = d as DocumentAreaControl;
            if (control == null)
                return;

            control.UpdateSeparateViewOptions();
        }

        /// <summary>
        /// DocumentCollectionCountProperty Changed CallBack
        /// </summary>
        private static void OnDocumentCollectionCountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DocumentAreaControl control = d as DocumentAreaControl;
            if (control == null)
                return;

            // Rebuilds the column widths and splitters for the new pane count.
            control.UpdateContainerCount();
        }

        /// <summary>
        /// AutoContainerModeProperty Changed CallBack
        /// </summary>
        private static void OnAutoContainerModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DocumentAreaControl control = d as DocumentAreaControl;
            if (control == null)
                return;

            // Reapplies the layout or re-enables the splitters, depending on the new
            // AutoContainerMode value.
            control.UpdateAutoContainerMode();
        }

        /// <summary>
        /// ThumbnailPreviewModeProperty Changed CallBack
        /// </summary>
        private static void OnThumbnailPreviewModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DocumentAreaControl control = d as DocumentAreaControl;
            if (control == null)
                return;

            // Passes the new mode to the panes and moves the splitters to match.
            control.UpdateThumbnailPreviewMode();
        }

        /// <summary>
        /// IsMaximizedOver2ScreensProperty Changed CallBack
        /// </summary>
        private static void OnIsMaximizedOver2ScreensChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DocumentAreaControl theControl = d as DocumentAreaControl;
            if (theControl == null)
                return;

            // The callback runs only when the value actually changes, so this handler is never
            // attached twice in a row; detaching a handler that is not attached does nothing.
            if (theControl.IsMaximizedOver2Screens)
            {
                theControl.documentCollectionControl1.LayoutUpdated += theControl.DocumentAreaControl_LayoutUpdated;
            }
            else
            {
                theControl.documentCollectionControl1.LayoutUpdated -= theControl.DocumentAreaControl_LayoutUpdated;

                // The two-screen code replaced the first column's width with a fixed pixel value,
                // so the count-based widths are applied again once the window is no longer spread
                // over two screens.
                theControl.UpdateContainerCount();
            }
            // The view-options layout is rebuilt on both transitions.
            theControl.UpdateSeparateViewOptions();
        }

        /// <summary>
        /// Each of these helpers only assigns ThumbnailPreviewMode, which in turn updates the panes
        /// and splitters through the property callback.
        /// </summary>
        private void SetModeNonePreview()
        {
            this.ThumbnailPreviewMode = ThumbnailPreviewMode.Non;
        }

        private void SetThumbnailPreviewModeNoneCanExecute(
                    object sender, CanExecuteRoutedEventArgs e)
        {
        }

        private void SetModeSmallPreview()
        {
            this.ThumbnailPreviewMode = ThumbnailPreviewMode.Small;
        }

        private void SetModeLargePreview()
        {
            this.ThumbnailPreviewMode = ThumbnailPreviewMode.Large;
        }

        /// <summary>
        /// A null control is ignored, and any control that is neither the first nor the second pane
        /// is treated as the third.
        /// </summary>
        private void SetCurrentCollection(DocumentCollectionControl documentCollectionControl)
        {
            if (documentCollectionControl == null)
                return;

            if (documentCollectionControl.Equals(this.documentCollectionControl1))
                this.IsCurrentCollection1 = true;
            else if (documentCollectionControl.Equals(this.documentCollectionControl2))
                this.IsCurrentCollection2 = true;
            else
                this.IsCurrentCollection3 = true;
        }

        /// <summary>
        /// Forwards the event with the pane that raised it as sender, not this control.
        /// </summary>
        private void OnItemClosing(object sender, ItemClosingEventArgs e)
        {
            if (ItemClosing != null)
                ItemClosing(sender, e);
        }

        /// <summary>
        /// Preview events arrive before the children handle the press, so a press anywhere in a
        /// pane, even on a thumbnail that starts a drag, marks that pane as current.
        /// </summary>
        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.SetCurrentCollection(sender as DocumentCollectionControl);
        }

        /// <summary>
        /// A right press also moves keyboard focus to the pane before marking it current.
        /// </summary>
        private void OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            DocumentCollectionControl documentCollectionControl = sender as DocumentCollectionControl;
            if (documentCollectionControl != null)
            {
                documentCollectionControl.Focus();
                this.SetCurrentCollection(documentCollectionControl);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Every pane gets the same mode, and the splitter margin depends on that mode, so both are
        /// updated together.
        /// </summary>
        private void UpdateThumbnailPreviewMode()
        {
            this.documentCollectionControl1.ThumbnailPreviewMode = this.ThumbnailPreviewMode;
            this.documentCollectionControl2.ThumbnailPreviewMode = this.ThumbnailPreviewMode;
            this.documentCollectionControl3.ThumbnailPreviewMode = this.ThumbnailPreviewMode;

            this.UpdateGridSplitter();
        }

        /// <summary>
        /// Star widths split the space in proportion: a count of 2 gives 50 and 50, that is half
        /// each, and a count of 3 gives 30, 30 and 30, that is a third each. Columns that are not
        /// in use get width 0 and MinWidth 0 so they shrink to nothing, and every visible pane
        /// after the first has a minimum of 100 pixels.
        /// </summary>
        private void UpdateContainerCount()
        {
            if (this.DocumentCollectionCount == 1)
            {
                this.documentsColumn1.Width = new GridLength(100, GridUnitType.Star);
                this.documentsColumn2.Width = new GridLength(0);
                this.documentsColumn3.Width = new GridLength(0);

                // A splitter of width 0 takes no space and cannot be grabbed, which hides it in
                // the one-pane layout.
                this.gridSplitter1.Width = 0;
                this.gridSplitter2.Width = 0;

                this.documentsColumn2.MinWidth = 0;
                this.documentsColumn3.MinWidth = 0;

            }
            else if (this.DocumentCollectionCount == 2)
            {
                this.documentsColumn1.Width = new GridLength(50, GridUnitType.Star);
                this.documentsColumn2.Width = new GridLength(50, GridUnitType.Star);
                this.documentsColumn3.Width = new GridLength(0);

                // With two panes, only the first splitter is given a width of 2 pixels.
                this.gridSplitter1.Width = 2;
                this.gridSplitter2.Width = 0;

                this.documentsColumn2.MinWidth = 100;
                this.documentsColumn3.MinWidth = 0;
            }
            else if (this.DocumentCollectionCount == 3)
            {
                this.documentsColumn1.Width = new GridLength(30, GridUnitType.Star);
                this.documentsColumn2.Width = new GridLength(30, GridUnitType.Star);
                this.documentsColumn3.Width = new GridLength(30, GridUnitType.Star);

                this.gridSplitter1.Width = 2;
                this.gridSplitter2.Width = 2;

                this.documentsColumn2.MinWidth = 100;
                this.documentsColumn3.MinWidth = 100;
            }
        }

        /// <summary>
        /// In auto mode the count-based layout is reapplied and both splitters are disabled so the
        /// user cannot change the widths; leaving auto mode only re-enables them and keeps the
        /// current widths.
        /// </summary>
        private void UpdateAutoContainerMode()
        {
            if (this.AutoContainerMode)
            {
                this.UpdateContainerCount();

                this.gridSplitter1.IsEnabled = false;
                this.gridSplitter2.IsEnabled = false;
            }
            else
            {
                this.gridSplitter1.IsEnabled = true;
                this.gridSplitter2.IsEnabled = true;
            }
        }

        /// <summary>
        /// Gives the first column a fixed pixel width so it ends at the edge of one monitor while
        /// the other panes fill the rest; it acts only in auto mode, while maximized over two
        /// screens and with more than one pane.
        /// </summary>
        private void UpdateContainer1Over2Screens()
        {
            if (this.AutoContainerMode == false)
                return;

            if (this.IsMaximizedOver2Screens == false)
                return;

            if (this.DocumentCollectionCount == 1)
                return;

            // The position of this control's top-left corner inside the main window.
            Point mainWindowPosition = this.TranslatePoint(new Point(0.0, 0.0),
                System.Windows.Application.Current.MainWindow);
            // A monitor handle for the main window is asked of MonitorInformation; a zero handle
            // leaves the width unchanged.
            IntPtr hwndMonitor = MonitorInformation.MonitorFromWindow(
                System.Windows.Application.Current.MainWindow,
                MonitorInformation.MonitorReturnDefaultToValue.ReturnDefaultToNearest);

            if (hwndMonitor != IntPtr.Zero)
            {
                Rect workingArea = MonitorInformation.GetWorkingArea(hwndMonitor);

                // The working-area width minus the control's horizontal offset: a working area
                // 1920 wide with the control at X = 60 gives the first column 1860 pixels.
                double width2ndPart = workingArea.Width - mainWindowPosition.X;

                // The single-argument GridLength is a pixel width, which replaces the star width
                // set by UpdateContainerCount until it is applied again.
                this.documentsColumn1.Width = new GridLength(width2ndPart);
            }
        }

        /// <summary>
        /// Attached to the first pane's LayoutUpdated only while IsMaximizedOver2Screens is true,
        /// so it runs after every layout pass during that time.
        /// </summary>
        private void DocumentAreaControl_LayoutUpdated(object sender, EventArgs e)
        {
            // Set col width to fixed value when both panes are displayed on separate screens
            UpdateContainer1Over2Screens();
        }

        /// <summary>
        /// The splitters' top margin follows the preview mode: 25 for none, 40 for small and 85 for
        /// large; any other mode gives a margin of 0.
        /// </summary>
        private void UpdateGridSplitter()
        {
            Thickness margin = new Thickness(0);
            if (this.ThumbnailPreviewMode == ThumbnailPreviewMode.Non)
            {
                margin = new Thickness(0, 25, 0, 0);
            }
            else if (this.ThumbnailPreviewMode == ThumbnailPreviewMode.Small)
            {
                margin = new Thickness(0, 40, 0, 0);
            }
            else if (this.ThumbnailPreviewMode == ThumbnailPreviewMode.Large)
            {
                margin = new Thickness(0, 85, 0, 0);
            }
            this.gridSplitter1.Margin = margin;
            this.gridSplitter2.Margin = margin;
        }

        /// <summary>
        /// SetBinding replaces any earlier binding on the same property, so this can run again on
        /// every mode change without stacking bindings.
        /// </summary>
        private void UpdateSeparateViewOptions()
        {
           
            // Separate mode: each area sits in its own column, is enabled, and is shown only while
            // its pane has items.
            if (this.SeparateViewOptions)
            {
                Grid.SetColumnSpan(this.viewOptionsControl1, 1);
                this.viewOptionsControl2.IsEnabled = true;
                this.viewOptionsControl3.IsEnabled = true;

                Binding binding1 = new Binding
                {
                    Path = new PropertyPath("HasItems"),
                    Source = documentCollectionControl1,
                    Converter = ValueConverters.BoolToVisibilityCollapsed
                };
                BindingOperations.SetBinding(viewOptionsControl1, VisibilityProperty, binding1);

                Binding binding2 = new Binding
                {
                    Path = new PropertyPath("HasItems"),
                    Source = documentCollectionControl2,
                    Converter = ValueConverters.BoolToVisibilityCollapsed
                };
                BindingOperations.SetBinding(viewOptionsControl2, VisibilityProperty, binding2);

                Binding binding3 = new Binding
                {
                    Path = new PropertyPath("HasItems"),
                    Source = documentCollectionControl3,
                    Converter = ValueConverters.BoolToVisibilityCollapsed
                };
                BindingOperations.SetBinding(viewOptionsControl3, VisibilityProperty, binding3);

                var objectBinding1 = new Binding()
                {
                    Source = this,
                    Path = new PropertyPath("SelectedItem1")

                };
                // Each area's DataContextHook follows the selection of its own pane.
                BindingOperations.SetBinding(this.viewOptionsControl1, ViewOptionsAreaControl.DataContextHookProperty, objectBinding1);

                var objectBinding2 = new Binding()
                {
                    Source = this,
                    Path = new PropertyPath("SelectedItem2")
                };
                BindingOperations.SetBinding(this.viewOptionsControl2, ViewOptionsAreaControl.DataContextHookProperty, objectBinding2);

                var objectBinding3 = new Binding()
                {
                    Source = this,
                    Path = new PropertyPath("SelectedItem3")
                };
                BindingOperations.SetBinding(this.viewOptionsControl3, ViewOptionsAreaControl.DataContextHookProperty, objectBinding3);

            }
            else
            {
                // Shared mode: area 1 spans all five grid columns while areas 2 and 3 are disabled
                // and collapsed.
                Grid.SetColumnSpan(this.viewOptionsControl1, 5);
                this.viewOptionsControl2.IsEnabled = false;
                this.viewOptionsControl3.IsEnabled = false;
                
                // Area 1's visibility is derived from SelectedItem through the
                // object-to-visibility converter.
                Binding bindingVisibility = new Binding
                {
                    Path = new PropertyPath("SelectedItem"),
                    Source = this,
                    Converter = ValueConverters.ObjectToVisibilityCollapsed
                };
                BindingOperations.SetBinding(viewOptionsControl1, VisibilityProperty, bindingVisibility);
                // Assigning a local value replaces the visibility bindings made in separate mode;
                // switching back to separate mode binds them again.
                this.viewOptionsControl2.Visibility = Visibility.Collapsed;
                this.viewOptionsControl3.Visibility = Visibility.Collapsed;
                
                var objectBinding1 = new Binding()
                {
                    Source = this,
                    Path = new PropertyPath("SelectedItem")
                   
                };
                BindingOperations.SetBinding(this.viewOptionsControl1, ViewOptionsAreaControl.DataContextHookProperty, objectBinding1);

                // Setting the hooks of areas 2 and 3 to null likewise replaces their bindings to
                // SelectedItem2 and SelectedItem3.
                this.viewOptionsControl2.DataContextHook = null;

                this.viewOptionsControl3.DataContextHook = null;
            }
        }

        #region Drag'n'Drop

        /// <summary>
        /// Outside any pane the effect is None; over a pane with DragInfo data it is Move and the
        /// event is handled; over a pane without that format the effect is left as it came in.
        /// </summary>
        private void OnDragOver(object sender, DragEventArgs e)
        {
            DocumentCollectionControl introItemsControl = ExtendedVisualTreeHelper.FindVisualParent(e.OriginalSource as DependencyObject, typeof(DocumentCollectionControl)) as DocumentCollectionControl;
            if (introItemsControl == null)
            {
                e.Effects = DragDropEffects.None;
            }
            else if (e.Data.GetDataPresent(DocumentControl.DataFormat.Name))
            {
                e.Effects = DragDropEffects.Move;
                e.Handled = true;
            }

            // Runs on every drag-over event, with the pointer measured against the main window, so
            // the adorner keeps following the pointer wherever it is over this control.
            UpdateDragAdornerLocation(e.GetPosition(System.Windows.Application.Current.MainWindow));

        }

        /// <summary>
        /// Entering reuses the drag-over logic for the effect and adorner position, then shows the
        /// adorner again.
        /// </summary>
        private void OnDragEnter(object sender, DragEventArgs e)
        {
            OnDragOver(sender, e);
            if (this.dragAdorner != null)
                this.dragAdorner.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Leaving also runs the drag-over logic, then hides the adorner without removing it; the
        /// clean-up after DoDragDrop removes it.
        /// </summary>
        private void OnDragLeave(object sender, DragEventArgs e)
        {
            OnDragOver(sender, e);
            if (this.dragAdorner != null)
                this.dragAdorner.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Drops that do not allow a move are ignored, which matches the move-only drags this
        /// control starts.
        /// </summary>
        private void OnDrop(object sender, DragEventArgs e)
        {
            if ((e.AllowedEffects & DragDropEffects.Move) != DragDropEffects.Move)
                return;

            // The press state is reset here as well as after DoDragDrop returns.
            this.dragging = false;
            beginDragPoint = null;

            // Early-out if no subscriber
            if (ItemDropped == null)
                return;

            // Only data carrying the DragInfo format is handled; anything else gets the effect
            // None.
            if (e.Data.GetDataPresent(DocumentControl.DataFormat.Name))
            {
                object dataObject = e.Data.GetData(DocumentControl.DataFormat.Name);
                if (dataObject == null)
                    return;
                DragInfo dragInfo = dataObject as DragInfo;
                if (dragInfo == null)
                    return;

                // Determine which ItemsControl the drop event is pointing to
                DocumentCollectionControl introItemsControl = ExtendedVisualTreeHelper.FindVisualParent(e.OriginalSource as DependencyObject, typeof(DocumentCollectionControl)) as DocumentCollectionControl;
                if (introItemsControl == null)
                    return;

                // Ensure that dropping of 1 element on itself is ignored - unless we're dropping on a container
                if (dragInfo.SourceCollection.Equals(introItemsControl.ItemsSource) && !(dragInfo.DropItem is DocumentCollection))
                    return;

                // The target pane becomes current before subscribers are told about the drop.
                SetCurrentCollection(introItemsControl);

                // Subscribers receive the dragged item, the collection it came from and the target
                // pane's ItemsSource; this control does not move the item itself.
                ItemDropped(this, new ItemDroppedEventArgs(dragInfo.DropItem, dragInfo.SourceCollection, introItemsControl.ItemsSource));
                e.Effects = DragDropEffects.Move;
                e.Handled = true;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
        }


        /// <summary>
        /// The VisualBrush paints the dragged element, and the adorner gets that element's rendered
        /// size and 70 percent opacity. The adorner is added to the adorner layer of the main
        /// window's content, and that layer is returned so the drag code can remove the adorner
        /// from it afterwards.
        /// </summary>
        AdornerLayer InitializeAdornerLayer(UIElement itemToDrag)
        {
            VisualBrush brush = new VisualBrush(itemToDrag);
            this.dragAdorner = new DragAdorner(itemToDrag, itemToDrag.RenderSize, brush);
            this.dragAdorner.Opacity = 0.7;
            AdornerLayer layer = AdornerLayer.GetAdornerLayer((Visual)System.Windows.Application.Current.MainWindow.Content);
            layer.Add(dragAdorner);
            return layer;
        }
        /// <summary>
        /// Does nothing when no adorner exists, which covers drags that started outside a TabItem
        /// as well as drags from other sources.
        /// </summary>
        void UpdateDragAdornerLocation(Point moveTo)
        {
            if (this.dragAdorner != null)
            {
                // The offset in the start and current position is calculated and set on the drag adorner.

                Point mouseStartPosition = (Point)this.beginDragPoint;
                // The press point is translated from this control into the main window's content,
                // so both points share an origin. A press at (40, 20) in a control placed at (0,
                // 100) becomes (40, 120); with the pointer at (140, 170) the adorner is offset by
                // (100, 50).
                Point dragStartPosition = TranslatePoint(mouseStartPosition, System.Windows.Application.Current.MainWindow.Content as UIElement);

                double deltaX = moveTo.X - dragStartPosition.X;
                double deltaY = moveTo.Y - dragStartPosition.Y;
                this.dragAdorner.SetOffsets(deltaX, deltaY);
            }
        }

        // Used Properties
        private Nullable<Point> beginDragPoint;
        /// <summary>
        /// True only while DoDragDrop is running for a drag started here; the move handler checks
        /// it to avoid starting a second drag.
        /// </summary>
        private bool dragging = false;
        /// <summary>
        /// Non-null only from the start of a drag that began inside a TabItem until the clean-up
        /// after DoDragDrop removes it.
        /// </summary>
        private DragAdorner dragAdorner;

        // Drag data to CZI
        private DragCzi<ZisDragDropIpc> dragCziHelper;

        #endregion

        #endregion
    }
}
