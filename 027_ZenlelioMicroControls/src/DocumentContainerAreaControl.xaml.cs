/*
 * Hosts up to three side-by-side document container controls, each bound to one of the document
 * display's three container collections, and keeps focus, the current open document and the
 * per-container options panels in step. Changing the container count merges items from
 * higher-numbered collections into lower ones and resizes the grid columns and splitters. In auto
 * mode the splitters are disabled, and while the control is maximized over two screens column 1 is
 * resized on every layout pass. Every command binding added in the constructor goes to one
 * handler. Dragging a thumbnail past a 5-pixel threshold starts a Move drag that transfers its
 * DocumentContainer to another container control on drop.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Data;
using System.Windows.Controls.Primitives;
using Zenlelio.Micro.App;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Controls.Util;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Interface;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Interaction logic for DocumentContainerAreaControl.xaml
    /// </summary>
	public partial class DocumentContainerAreaControl : ContentControl
    {
		/// <summary>
		/// Fixed list of the container counts that UpdateContainerCount handles, exposed read-only
		/// through DocumentsContainers.
		/// </summary>
		private int[] documentsContainers = new int[] { 1, 2, 3 };
		private bool isMaximizedOver2Screens;
		/// <summary>
		/// Backing field for AutoContainerMode; UpdateContainer1Over2Screens does nothing unless
		/// this is true.
		/// </summary>
		private bool autoContainerMode;	
		/// <summary>
		/// Tracks whether ToggleViewOptions has finished collapsing the options panel; it changes
		/// only when a storyboard completes, not when one starts.
		/// </summary>
		private bool isCollapsed = false;
		/// <summary>
		/// Margin of documentOptionsControl1 saved just before collapsing, so that expanding can
		/// animate back to it.
		/// </summary>
		private Thickness collapseAreaMargin = new Thickness(0);
		/// <summary>
		/// Its DocumentOptionsChanged event is subscribed only in Single view options mode, where
		/// it feeds CurrentViewOptions.
		/// </summary>
		private DocumentOptionsBindingHolder documentOptionsBindingHolder = new DocumentOptionsBindingHolder();

		// DnD fields
		#region DnD
		private DataFormat format = DataFormats.GetDataFormat("MIF.DocumentControlFormat");
		/// <summary>
		/// Position, relative to this control, where a left press landed inside a ThumbnailControl;
		/// while it is null, OnPreviewMouseMove never starts a drag.
		/// </summary>
		private Point? beginDragPoint = null;
		/// <summary>
		/// True while DragDrop.DoDragDrop is running, so mouse moves during the drag do not start a
		/// second one.
		/// </summary>
		private bool dragging = false;
		/// <summary>
		/// Semi-transparent copy of the dragged tab item shown in the main window's adorner layer;
		/// null when no drag is in progress or no TabItem was found.
		/// </summary>
		private DragAdorner dragAdorner = null;
		#endregion


		#region Commands
		/// <summary>
		/// Every command below is bound in the constructor to cmdBindingWindow_Executed, which
		/// tells them apart by reference comparison.
		/// </summary>
		public static RoutedCommand ContainerSettingsCommand = new RoutedCommand();
		public static RoutedCommand ContainerCount1Command = new RoutedCommand();
		public static RoutedCommand ContainerCount2Command = new RoutedCommand();
		public static RoutedCommand ContainerCount3Command = new RoutedCommand();
		public static RoutedCommand AutoContainerModeCommand = new RoutedCommand();
		public static RoutedCommand PreviewModeSmallCommand = new RoutedCommand();
		public static RoutedCommand PreviewModeLargeCommand = new RoutedCommand();
		public static RoutedCommand PreviewModeNonCommand = new RoutedCommand();
		public static RoutedCommand MultiViewOptionsAreaCommand = new RoutedCommand();
		public static RoutedCommand SingleViewOptionsAreaCommand = new RoutedCommand();
		#endregion

		#region Constructor
		public DocumentContainerAreaControl()
        {
            // Must run first, because every following line uses the named parts created from the
            // XAML.
            InitializeComponent();

			// Container control n is bound to DocumentContainerCollection n, for n from 1 to 3;
			// the other methods rely on this fixed pairing when they move items or map positions
			// to controls.
			this.documentContainerControl1.ItemsSource = ZisApplication.Current.DocumentManager.DocumentDisplay.DocumentContainerCollection1;
			// Copies the value at construction time (the registered default is Non); later changes
			// reach the three controls through ThumbnailPreviewMode_Changed.
			this.documentContainerControl1.ThumbnailPreviewMode = ThumbnailPreviewMode;
			// All three controls share one preview handler, which moves document focus to the
			// clicked container before its children handle the click.
			this.documentContainerControl1.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(documentContainerControl_PreviewMouseLeftButtonDown);
			this.documentContainerControl2.ItemsSource = ZisApplication.Current.DocumentManager.DocumentDisplay.DocumentContainerCollection2;
			this.documentContainerControl2.ThumbnailPreviewMode = ThumbnailPreviewMode;
			this.documentContainerControl2.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(documentContainerControl_PreviewMouseLeftButtonDown);
			this.documentContainerControl3.ItemsSource = ZisApplication.Current.DocumentManager.DocumentDisplay.DocumentContainerCollection3;
			this.documentContainerControl3.ThumbnailPreviewMode = ThumbnailPreviewMode;
			this.documentContainerControl3.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(documentContainerControl_PreviewMouseLeftButtonDown);

            // The default view over DocumentDisplay treats its current position as the focused
            // collection: position 0, 1 or 2 maps to container control 1, 2 or 3 in
            // UpdateCurrentFocus.
            ICollectionView cv = CollectionViewSource.GetDefaultView(ZisApplication.Current.DocumentManager.DocumentDisplay);
            if (cv != null)
                cv.CurrentChanged += new EventHandler(collectionView_CurrentChanged);

			// Sets up the options panels and the column layout before the commands are bound. With
			// the default count of 1, UpdateContainerCount also merges all items into collection 1
			// and focuses container 1.
			UpdateViewOptionsAreaMode();
			UpdateContainerCount();

			// add command handlers
			CommandBinding cmdBindingWindow = new CommandBinding(ContainerSettingsCommand);
			// Only Executed is handled and no CanExecute is attached, so WPF treats each command
			// as executable whenever the binding is reached.
			cmdBindingWindow.Executed += new ExecutedRoutedEventHandler(cmdBindingWindow_Executed);
			this.CommandBindings.Add(cmdBindingWindow);

			cmdBindingWindow = new CommandBinding(ContainerCount1Command);
			cmdBindingWindow.Executed += new ExecutedRoutedEventHandler(cmdBindingWindow_Executed);
			this.CommandBindings.Add(cmdBindingWindow);

			cmdBindingWindow = new CommandBinding(ContainerCount2Command);
			cmdBindingWindow.Executed += new ExecutedRoutedEventHandler(cmdBindingWindow_Executed);
			this.CommandBindings.Add(cmdBindingWindow);

			cmdBindingWindow = new CommandBinding(ContainerCount3Command);
			cmdBindingWindow.Executed += new ExecutedRoutedEventHandler(cmdBindingWindow_Executed);
			this.CommandBindings.Add(cmdBindingWindow);

			cmdBindingWindow = new CommandBinding(AutoContainerModeCommand);
			cmdBindingWindow.Executed += new ExecutedRoutedEventHandler(cmdBindingWindow_Executed);
			this.CommandBindings.Add(cmdBindingWindow);

			cmdBindingWindow = new CommandBinding(PreviewModeSmallCommand);
			cmdBindingWindow.Executed += new ExecutedRoutedEventHandler(cmdBindingWindow_Executed);
			this.CommandBindings.Add(cmdBindingWindow);

			cmdBindingWindow = new CommandBinding(PreviewModeLargeCommand);
			cmdBindingWindow.Executed += new ExecutedRoutedEventHandler(cmdBindingWindow_Executed);
			this.CommandBindings.Add(cmdBindingWindow);

			cmdBindingWindow = new CommandBinding(PreviewModeNonCommand);
			cmdBindingWindow.Executed += new ExecutedRoutedEventHandler(cmdBindingWindow_Executed);
			this.CommandBindings.Add(cmdBindingWindow);

			cmdBindingWindow = new CommandBinding(SingleViewOptionsAreaCommand);
			cmdBindingWindow.Executed += new ExecutedRoutedEventHandler(cmdBindingWindow_Executed);
			this.CommandBindings.Add(cmdBindingWindow);

			cmdBindingWindow = new CommandBinding(MultiViewOptionsAreaCommand);
			cmdBindingWindow.Executed += new ExecutedRoutedEventHandler(cmdBindingWindow_Executed);
			this.CommandBindings.Add(cmdBindingWindow);

			// Applies the splitter top margin for the current preview mode; the preview mode
			// callback repeats this whenever the mode changes.
			UpdateGridSplitter();
			// Synchronises the HasDocumentFocus flags with the document display view's current
			// position, as it stands once the layout is set up.
			UpdateCurrentFocus();

			// binding for collapse button
			Binding hasItemsBinding1 = new Binding();
			// The collapse button's visibility is computed by MultiBoolToVisibilityConverter from
			// the HasItems values of all three container controls, so it updates as containers
			// gain or lose items.
			hasItemsBinding1.Path = new PropertyPath("HasItems");
			hasItemsBinding1.Source = documentContainerControl1;
			Binding hasItemsBinding2 = new Binding();
			hasItemsBinding2.Path = new PropertyPath("HasItems");
			hasItemsBinding2.Source = documentContainerControl2;
			Binding hasItemsBinding3 = new Binding();
			hasItemsBinding3.Path = new PropertyPath("HasItems");
			hasItemsBinding3.Source = documentContainerControl3;

			MultiBinding multiBinding = new MultiBinding();
			multiBinding.Converter = new MultiBoolToVisibilityConverter();
			multiBinding.Bindings.Add(hasItemsBinding1);
			multiBinding.Bindings.Add(hasItemsBinding2);
			multiBinding.Bindings.Add(hasItemsBinding3);
			BindingOperations.SetBinding(this.collapseButton, VisibilityProperty, multiBinding);

			// Keeps container focus following the application's current open document when that
			// changes elsewhere.
			ZisApplication.Current.DocumentManager.OpenDocuments.CurrentChanged += new EventHandler(OpenDocuments_CurrentChanged);
        }

		/// <summary>
		/// Finds the container control holding the current open document by searching controls 1, 2
		/// and 3 in that order; the first match wins. It copies that document control's
		/// CurrentDocumentOptions into the matching collection and focuses that container. When no
		/// container holds the document, the options of the current collection are cleared instead.
		/// </summary>
		void OpenDocuments_CurrentChanged(object sender, EventArgs e)
		{
			DocumentContainerControl currentDocumentContainerControl = null;
			// Document options are copied only when the container already has a DocumentControl;
			// otherwise the collection keeps its previous options.
			foreach (DocumentContainer container in documentContainerControl1.Items)
				if (container.Document.Equals(ZisApplication.Current.DocumentManager.OpenDocuments.CurrentItem))
				{
					currentDocumentContainerControl = documentContainerControl1;
					if (container.DocumentControl != null)
						ZisApplication.Current.DocumentManager.DocumentDisplay.DocumentContainerCollection1.DocumentOptions = ((DocumentControl)container.DocumentControl).CurrentDocumentOptions;
					break;
				}

			// Control 2 is searched only when control 1 has no match, and control 3 only when
			// control 2 has none.
			if (currentDocumentContainerControl == null)
			{
				foreach (DocumentContainer container in documentContainerControl2.Items)
					if (container.Document.Equals(ZisApplication.Current.DocumentManager.OpenDocuments.CurrentItem))
					{
						currentDocumentContainerControl = documentContainerControl2;
						if (container.DocumentControl != null)
							ZisApplication.Current.DocumentManager.DocumentDisplay.DocumentContainerCollection2.DocumentOptions = ((DocumentControl)container.DocumentControl).CurrentDocumentOptions;
						break;
					}

				if (currentDocumentContainerControl == null)
				{
					foreach (DocumentContainer container in documentContainerControl3.Items)
						if (container.Document.Equals(ZisApplication.Current.DocumentManager.OpenDocuments.CurrentItem))
						{
							currentDocumentContainerControl = documentContainerControl3;
							if (container.DocumentControl != null)
								ZisApplication.Current.DocumentManager.DocumentDisplay.DocumentContainerCollection3.DocumentOptions = ((DocumentControl)container.DocumentControl).CurrentDocumentOptions;
							break;
						}
				}
			}

			// UpdateDocumentFocus also writes OpenDocuments.CurrentItem back from the target
			// collection's current item, which can differ from the document just matched.
			if (currentDocumentContainerControl != null)
				UpdateDocumentFocus(currentDocumentContainerControl);
			else
				ZisApplication.Current.DocumentManager.DocumentDisplay.CurrentDocumentContainerCollection.DocumentOptions = null;
		}

		/// <summary>
		/// Maps the document display view's current position to a container control. A position
		/// outside 0 to 2, such as -1 when nothing is current, leaves all three flags false and
		/// passes null to UpdateDocumentFocus, which then only clears the flags again.
		/// </summary>
		internal void UpdateCurrentFocus()
		{
			ICollectionView cv = CollectionViewSource.GetDefaultView(ZisApplication.Current.DocumentManager.DocumentDisplay);
			if (cv == null) return;

			DocumentContainerControl currentDocumentContainerControl = null;
			documentContainerControl1.HasDocumentFocus = false;
			documentContainerControl2.HasDocumentFocus = false;
			documentContainerControl3.HasDocumentFocus = false;

			if (cv.CurrentPosition == 0)
			{
				documentContainerControl1.HasDocumentFocus = true;
				currentDocumentContainerControl = documentContainerControl1;
			}
			else if (cv.CurrentPosition == 1)
			{
				documentContainerControl2.HasDocumentFocus = true;
				currentDocumentContainerControl = documentContainerControl2;
			}
			else if (cv.CurrentPosition == 2)
			{
				documentContainerControl3.HasDocumentFocus = true;
				currentDocumentContainerControl = documentContainerControl3;
			}
			UpdateDocumentFocus(currentDocumentContainerControl);
		}

		/// <summary>
		/// Handles changes of the current document container collection
		/// </summary>
		private void collectionView_CurrentChanged(object sender, EventArgs e)
		{
			// Runs when the document display view's current position moves, such as when
			// UpdateDocumentFocus calls MoveCurrentTo.
			UpdateCurrentFocus();
		}
		#endregion

		/// <summary>
		/// Setting true hooks LayoutUpdated on container 1, so column 1 is recomputed after each
		/// layout pass. Setting false unhooks it; a new delegate for the same method and target
		/// compares equal and removes the earlier one. It then restores the regular column widths
		/// through UpdateContainerCount.
		/// </summary>
		public bool IsMaximizedOver2Screens
		{
			get 
			{
				return isMaximizedOver2Screens;
			}
			set 
			{
				isMaximizedOver2Screens = value;
				if (isMaximizedOver2Screens)
				{
					documentContainerControl1.LayoutUpdated += new EventHandler(DocumentContainerAreaControl_LayoutUpdated);
				}
				else
				{
					documentContainerControl1.LayoutUpdated -= new EventHandler(DocumentContainerAreaControl_LayoutUpdated);
					UpdateContainerCount();
				}
			}
		}

		/// <summary>
		/// Widens column 1 so that it fills the rest of the screen width, which leaves the
		/// remaining containers beyond it. Acts only when auto mode is on, the control is maximized
		/// over two screens, and more than one container is shown.
		/// </summary>
		internal void UpdateContainer1Over2Screens()
		{
			if (!AutoContainerMode) return;
			if (!isMaximizedOver2Screens) return;

			if (ContainerCount > 1)
			{
				// get the width of the screen it part of
				Point containerAreaMinPoint = this.TranslatePoint(new Point(0, 0), System.Windows.Application.Current.MainWindow);
				// The screen is the one Screen.FromHandle reports for the main window's handle,
				// and its working area excludes docked bars.
				var screen = System.Windows.Forms.Screen.FromHandle(new System.Windows.Interop.WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle);
				if (screen != null)
				{
					// Subtracts the control's horizontal offset inside the main window. Example:
					// working area width 1920 and offset 200 give column 1 a fixed width of 1720.
					double availableScreenWidth = screen.WorkingArea.Width - containerAreaMinPoint.X;
					documentsColumn1.Width = new GridLength(availableScreenWidth);
				}
			}
		}
		/// <summary>
		/// Raised after every layout pass of container 1 while the control is maximized over two
		/// screens.
		/// </summary>
		void DocumentContainerAreaControl_LayoutUpdated(object sender, EventArgs e)
		{
			UpdateContainer1Over2Screens();
		}

		/// <summary>
		/// Turning auto mode on reapplies the count layout and disables both splitters, so the user
		/// cannot drag the column widths; turning it off only re-enables them.
		/// </summary>
		public bool AutoContainerMode
		{
			get 
			{ 
				return autoContainerMode; 
			}
			set 
			{
				autoContainerMode = value;
				if (autoContainerMode == true)
				{
					UpdateContainerCount();
					gridSplitter1.IsEnabled = false;
					gridSplitter2.IsEnabled = false;
				}
				else
				{
					gridSplitter1.IsEnabled = true;
					gridSplitter2.IsEnabled = true;
				}
			}
		}

		public ThumbnailPreviewMode ThumbnailPreviewMode
		{
			get { return (ThumbnailPreviewMode)GetValue(ThumbnailPreviewModeProperty); }
			set { SetValue(ThumbnailPreviewModeProperty, value); }
		}

		/// <summary>
		/// Defines the thumbnail preview mode of the document containers
		/// </summary>
		public static readonly DependencyProperty ThumbnailPreviewModeProperty = DependencyProperty.Register("ThumbnailPreviewMode", typeof(ThumbnailPreviewMode), typeof(DocumentContainerAreaControl),
			new UIPropertyMetadata(ThumbnailPreviewMode.Non, new PropertyChangedCallback(ThumbnailPreviewMode_Changed)));
		/// <summary>
		/// Pushes the new preview mode to all three container controls and realigns the splitters,
		/// because the splitter top margin depends on the mode.
		/// </summary>
		private static void ThumbnailPreviewMode_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			DocumentContainerAreaControl control = d as DocumentContainerAreaControl;
			if (control == null) return;

			control.documentContainerControl1.ThumbnailPreviewMode = control.ThumbnailPreviewMode;
			control.documentContainerControl2.ThumbnailPreviewMode = control.ThumbnailPreviewMode;
			control.documentContainerControl3.ThumbnailPreviewMode = control.ThumbnailPreviewMode;

			control.UpdateGridSplitter();
		}

		/// <summary>
		/// Makes the given control the only one with HasDocumentFocus and moves the document
		/// display view to its collection. The collection's current item becomes the application's
		/// current open document, or null when the item is not a DocumentContainer. Passing null
		/// only clears all three flags.
		/// </summary>
		internal void UpdateDocumentFocus(DocumentContainerControl currentDocumentContainerControl)
		{
			documentContainerControl1.HasDocumentFocus = false;
			documentContainerControl2.HasDocumentFocus = false;
			documentContainerControl3.HasDocumentFocus = false;

			if (currentDocumentContainerControl != null)
			{
				currentDocumentContainerControl.HasDocumentFocus = true;
				// Moving the display view's current item raises CurrentChanged, which calls
				// UpdateCurrentFocus, and that method calls back into this method.
				ICollectionView cv = CollectionViewSource.GetDefaultView(ZisApplication.Current.DocumentManager.DocumentDisplay);
				if (cv != null)
					cv.MoveCurrentTo(currentDocumentContainerControl.ItemsSource);

				ICollectionView cvContainer = CollectionViewSource.GetDefaultView(currentDocumentContainerControl.ItemsSource);
				if (cvContainer != null)
				{
					DocumentContainer documentContainer = cvContainer.CurrentItem as DocumentContainer;
					ZisApplication.Current.DocumentManager.OpenDocuments.CurrentItem = documentContainer != null ? documentContainer.Document : null;

					// Read after the display view's current item was moved to this container's
					// collection, so Single-mode options show what
					// CurrentDocumentContainerCollection returns at that point.
					CurrentViewOptions = ZisApplication.Current.DocumentManager.DocumentDisplay.CurrentDocumentContainerCollection.DocumentOptions;
				}
			}
		}

		/// <summary>
		/// Shared by all three container controls; it runs in the preview phase so focus switches
		/// before the clicked element reacts.
		/// </summary>
		void documentContainerControl_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			var control = sender as DocumentContainerControl;
			if (control == null) return;
			// Skips a container that already has focus, so clicks inside it do not reset the
			// current open document.
			if (!control.HasDocumentFocus)
				UpdateDocumentFocus(control);
		}

		/// <summary>
		/// Handles all command executions of the control
		/// </summary>
		private void cmdBindingWindow_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Checks the commands one after another by reference; AutoContainerModeCommand toggles
			// the mode rather than setting it.
			if (e.Command == PreviewModeSmallCommand)
				ThumbnailPreviewMode = ThumbnailPreviewMode.Small;
			else if (e.Command == PreviewModeLargeCommand)
				ThumbnailPreviewMode = ThumbnailPreviewMode.Large;
			else if (e.Command == PreviewModeNonCommand)
				ThumbnailPreviewMode = ThumbnailPreviewMode.Non;
			else if (e.Command == ContainerCount1Command)
				ContainerCount = 1;
			else if (e.Command == ContainerCount2Command)
				ContainerCount = 2;
			else if (e.Command == ContainerCount3Command)
				ContainerCount = 3;
			else if (e.Command == AutoContainerModeCommand)
				AutoContainerMode = (AutoContainerMode == true) ? false : true;
			else if (e.Command == SingleViewOptionsAreaCommand)
				ViewOptionsAreaMode = ViewOptionsAreaMode.Single;
			else if (e.Command == MultiViewOptionsAreaCommand)
				ViewOptionsAreaMode = ViewOptionsAreaMode.Multi;
			else if (e.Command == ContainerSettingsCommand)
			{
				// The settings window is modeless, placed at the mouse position reported by
				// Mouse.GetPosition(null). It gets this control as its DataContext, so its content
				// can bind to this control's properties.
				WindowFrame wnd = new WindowFrame();
				wnd.Owner = System.Windows.Application.Current.MainWindow;
				wnd.DataContext = this;
				wnd.Title = "Container Settings";
				Point position = Mouse.GetPosition(null);
				wnd.Left = position.X;
				wnd.Top = position.Y;
				wnd.Content = new ContainerSettingsControl();
				wnd.Show();
			}
		}

		/// <summary>
		/// Returns the internal array itself, so any changes a caller makes to it are seen here.
		/// </summary>
		public int[] DocumentsContainers
		{
			get 
			{ 
				return documentsContainers; 
			}
		}
		/// <summary>
		/// defines how many container will be shown (1, 2 or 3)
		/// </summary>
		static public readonly DependencyProperty ContainerCountProperty = DependencyProperty.Register("ContainerCount", typeof(int), typeof(DocumentContainerAreaControl),
			new UIPropertyMetadata(1, new PropertyChangedCallback(ContainerCount_Changed)));
		/// <summary>
		/// The registered default is 1, matching the single-container layout the constructor
		/// applies.
		/// </summary>
		public int ContainerCount
		{
			get 
			{ 
				return (int)GetValue(ContainerCountProperty); 
			}
			set 
			{ 
				// UpdateContainerCount runs here and also from the change callback when the value
				// actually changes, so a setter call can apply the layout twice.
				SetValue(ContainerCountProperty, value); 
				UpdateContainerCount(); 
			}
		}

		/// <summary>
		/// Handle changing of container count dependency property
		/// </summary>
		/// <param name="d">dependency object</param>
		/// <param name="e">property changed event arguments</param>
		private static void ContainerCount_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			DocumentContainerAreaControl control = d as DocumentContainerAreaControl;
			if (d == null) return;
			
			control.UpdateContainerCount();
		}

		/// <summary>
		/// updates UI for container count
		/// </summary>
		internal void UpdateContainerCount()
		{
			// Reducing the count merges items toward lower-numbered collections. With count 1,
			// collection 3 is emptied into 2 and then 2 into 1. Example: [a], [b], [c] become [a,
			// b, c], [], [], because moving 3 first lets its items reach collection 1. Counts
			// other than 1, 2 or 3 match no branch and leave the layout unchanged.
			if (ContainerCount == 1)
			{
				// Items are added to the other list during the loop, and the source is cleared
				// only after it, because changing a list while enumerating it would fail.
				foreach (DocumentContainer documentContainer in documentContainerControl3.ItemsSource)
				{
					var demo = documentContainerControl2.ItemsSource as System.Collections.IList;
					if (demo != null) demo.Add(documentContainer);
				}

				var sourceastobeclearedC3 = documentContainerControl3.ItemsSource as System.Collections.IList;
				if (sourceastobeclearedC3 != null) sourceastobeclearedC3.Clear();

				foreach (DocumentContainer documentContainer in documentContainerControl2.ItemsSource)
				{
					var demo = documentContainerControl1.ItemsSource as System.Collections.IList;
					if (demo != null) demo.Add(documentContainer);
				}

				var sourceastobeclearedC2 = documentContainerControl2.ItemsSource as System.Collections.IList;
				if (sourceastobeclearedC2 != null) sourceastobeclearedC2.Clear();

				// Column 1 takes all the space; the zero widths and zero minimum widths let
				// columns 2 and 3 and both splitters collapse completely.
				documentsColumn1.Width = new GridLength(100, GridUnitType.Star);
				documentsColumn2.Width = new GridLength(0);
				documentsColumn3.Width = new GridLength(0);
				gridSplitter1.Width = 0;
				gridSplitter2.Width = 0;
				documentsColumn2.MinWidth = 0;
				documentsColumn3.MinWidth = 0;

				// Collection 1 now holds every item, so focus is forced onto container 1.
				UpdateDocumentFocus(documentContainerControl1);
			}
			else if (ContainerCount == 2)
			{
				// With count 2, only collection 3 is merged into collection 2; collection 1 keeps
				// its items.
				foreach (DocumentContainer documentContainer in documentContainerControl3.ItemsSource)
				{
					var demo = documentContainerControl2.ItemsSource as System.Collections.IList;
					if (demo != null) demo.Add(documentContainer);
				}

				var sourceastobeclearedC3 = documentContainerControl3.ItemsSource as System.Collections.IList;
				if (sourceastobeclearedC3 != null) sourceastobeclearedC3.Clear();

				documentsColumn1.Width = new GridLength(50, GridUnitType.Star);
				documentsColumn2.Width = new GridLength(50, GridUnitType.Star);
				documentsColumn3.Width = new GridLength(0);
				// Only splitter 1, between columns 1 and 2, stays visible, 2 units wide.
				gridSplitter1.Width = 2;
				gridSplitter2.Width = 0;

				// Column 2 keeps a minimum width of 100, so a splitter drag cannot hide it.
				documentsColumn2.MinWidth = 100;
				documentsColumn3.MinWidth = 0;
				// Container 3 is now hidden and empty, so its focus moves to container 2, which
				// received its items.
				if (documentContainerControl3.HasDocumentFocus)
					UpdateDocumentFocus(documentContainerControl2);
			}
			else if (ContainerCount == 3)
			{
				// With count 3 no items move; equal star weights split the width into thirds.
				// Containers 2 and 3 stay empty until items are dragged into them.
				documentsColumn1.Width = new GridLength(30, GridUnitType.Star);
				documentsColumn2.Width = new GridLength(30, GridUnitType.Star);
				documentsColumn3.Width = new GridLength(30, GridUnitType.Star);
				gridSplitter1.Width = 2;
				gridSplitter2.Width = 2;

				documentsColumn2.MinWidth = 100;
				documentsColumn3.MinWidth = 100;
			}
		}

		/// <summary>
		/// Sets the same top margin on both splitters according to the preview mode: Non uses 25,
		/// Small 40 and Large 85. Any other value leaves the margin at zero.
		/// </summary>
		internal void UpdateGridSplitter()
		{
			Thickness mh = new Thickness(0);
			if (ThumbnailPreviewMode == ThumbnailPreviewMode.Non)
				mh = new Thickness(0, 25, 0, 0);
			else if (ThumbnailPreviewMode == ThumbnailPreviewMode.Small)
				mh = new Thickness(0, 40, 0, 0);
			else if (ThumbnailPreviewMode == ThumbnailPreviewMode.Large)
				mh = new Thickness(0, 85, 0, 0);

			gridSplitter1.Margin = mh;
			gridSplitter2.Margin = mh;
		}

		/// <summary>
		/// Returns the container control whose Items contain the given container, searching
		/// controls 1, 2 and 3 in order, or null when none holds it. OnDrop uses it to find the
		/// drag source.
		/// </summary>
		internal DocumentContainerControl GetDocumentContainerControlFromDocumentContainer(DocumentContainer documentContainer)
		{
			foreach (DocumentContainer docContainer in documentContainerControl1.Items)
			{
				if (docContainer.Equals(documentContainer))
					return documentContainerControl1;
			}

			foreach (DocumentContainer docContainer in documentContainerControl2.Items)
			{
				if (docContainer.Equals(documentContainer))
					return documentContainerControl2;
			}

			foreach (DocumentContainer docContainer in documentContainerControl3.Items)
			{
				if (docContainer.Equals(documentContainer))
					return documentContainerControl3;
			}
			return null;
		}

		public ViewOptionsAreaMode ViewOptionsAreaMode
		{
			get { return (ViewOptionsAreaMode)GetValue(ViewOptionsAreaModeProperty); }
			set { SetValue(ViewOptionsAreaModeProperty, value); }
		}

		public static readonly DependencyProperty ViewOptionsAreaModeProperty = DependencyProperty.Register("ViewOptionsAreaMode", typeof(ViewOptionsAreaMode), typeof(DocumentContainerAreaControl), 
			new UIPropertyMetadata(ViewOptionsAreaMode.Multi, new PropertyChangedCallback(ViewOptionsAreaMode_Changed)));
		/// <summary>
		/// Rebuilds the options panel bindings whenever the mode changes; the registered default is
		/// Multi.
		/// </summary>
		private static void ViewOptionsAreaMode_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			DocumentContainerAreaControl control = d as DocumentContainerAreaControl;
			if (control == null) return;

			control.UpdateViewOptionsAreaMode();
		}

		/// <summary>
		/// The event's OriginalSource carries the new options object; this handler is attached only
		/// in Single mode.
		/// </summary>
		private void documentOptionsBindingHolder_DocumentOptionsChanged(object sender, RoutedEventArgs e)
		{
			CurrentViewOptions = e.OriginalSource;
		}

		public Visibility ViewOptionsVisibility
		{
			get { return (Visibility)GetValue(ViewOptionsVisibilityProperty); }
			set { SetValue(ViewOptionsVisibilityProperty, value); }
		}
		public static readonly DependencyProperty ViewOptionsVisibilityProperty = DependencyProperty.Register("ViewOptionsVisibility", typeof(Visibility), typeof(DocumentContainerAreaControl),
			new UIPropertyMetadata(Visibility.Visible, new PropertyChangedCallback(ViewOptionsVisibility_Changed)));

		/// <summary>
		/// Visible expands the options panel and any other value collapses it. The panel slides by
		/// margin animation; its Visibility property is not changed.
		/// </summary>
		private static void ViewOptionsVisibility_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			DocumentContainerAreaControl control = d as DocumentContainerAreaControl;
			if (control == null) return;
			if (control.ViewOptionsVisibility == Visibility.Visible)
				control.ToggleViewOptions(false);
			else
				control.ToggleViewOptions(true);
		}

		/// <summary>
		/// Holds the view options of the current document container collection
		/// </summary>
		private static readonly DependencyProperty CurrentViewOptionsProperty = DependencyProperty.Register("CurrentViewOptions", typeof(object), typeof(DocumentContainerAreaControl), new UIPropertyMetadata(null));
		/// <summary>
		/// Set by UpdateDocumentFocus, by the holder event and when entering Single mode; in Single
		/// mode the first options panel binds both its DataContext and its visibility to it.
		/// </summary>
		private object CurrentViewOptions
		{
			get { return GetValue(CurrentViewOptionsProperty); }
			set { SetValue(CurrentViewOptionsProperty, value); }
		}

		/// <summary>
		/// Does nothing when the requested state already matches isCollapsed. Collapsing slides the
		/// first options panel down by moving its bottom margin below zero; expanding animates back
		/// to the saved margin. Each animation lasts 400 ms.
		/// </summary>
		private void ToggleViewOptions(bool collapse)
		{
			if (isCollapsed == false && collapse == true)
			{
				collapseAreaMargin = documentOptionsControl1.Margin;
				Thickness newMargin = collapseAreaMargin;
				// The panel's height, scaled by the workspace zoom, becomes a negative bottom
				// margin. Example: height 120 and zoom 1.5 give Bottom = -180. A height of 0,
				// before layout has run, falls back to 300.
				newMargin.Bottom = -((documentOptionsControl1.ActualHeight == 0 ? 300 : documentOptionsControl1.ActualHeight) * ZisApplication.Current.Options.WorkspaceZoom);

				ThicknessAnimation animation = new ThicknessAnimation(collapseAreaMargin, newMargin, new Duration(new TimeSpan(0, 0, 0, 0, 400)));
				Storyboard.SetTargetProperty(animation, new PropertyPath(Control.MarginProperty));
				Storyboard storyBoard = new Storyboard();
				storyBoard.Children.Add(animation);
				// Stop releases the animated value when the storyboard ends, so the Completed
				// handler writes the final margin as a local value to keep it.
				storyBoard.FillBehavior = FillBehavior.Stop;
				storyBoard.Completed += new EventHandler(delegate(object senderB, EventArgs eB) 
				{
					storyBoard.Children.Clear();
					documentOptionsControl1.Margin = newMargin;
					isCollapsed = true;
				} );
				// Begins the storyboard on the options panel, which supplies the target of the
				// Margin animation.
				storyBoard.Begin(documentOptionsControl1);
			}
			else if (isCollapsed == true && collapse == false)
			{
				// Starts from the panel's current margin, which is the collapsed margin after a
				// completed collapse.
				ThicknessAnimation animation = new ThicknessAnimation(documentOptionsControl1.Margin, collapseAreaMargin, new Duration(new TimeSpan(0, 0, 0, 0, 400)));
				Storyboard.SetTargetProperty(animation, new PropertyPath(Control.MarginProperty));
				Storyboard storyBoard = new Storyboard();
				storyBoard.Children.Add(animation);
				storyBoard.FillBehavior = FillBehavior.Stop;
				storyBoard.Completed += new EventHandler(delegate(object senderB, EventArgs eB) 
				{
					storyBoard.Children.Clear();
					documentOptionsControl1.Margin = collapseAreaMargin;
					isCollapsed = false;
				} );
				storyBoard.Begin(documentOptionsControl1);
			}
		}

		/// <summary>
		/// Saves and restores the three options panels' status strings as one '|'-separated value.
		/// Example: "a", "b" and "c" give "a|b|c".
		/// </summary>
		public string ViewOptionsAreaStatus
		{
			get 
			{ 
				string result = null;

				result = documentOptionsControl1.StatusString + '|' + documentOptionsControl2.StatusString + '|' + documentOptionsControl3.StatusString;
				
				return result; 
			}
			set
			{
				string statusSaved = value;
				// A null or empty value leaves all three panels unchanged.
				if (string.IsNullOrEmpty(statusSaved)) return;

				string[] documentOptinsControlsStatusStrings = statusSaved.Split('|');
				// An empty or missing segment leaves that panel unchanged. Example: "x||z" sets
				// panels 1 and 3 only, and "x" sets panel 1 only.
				if (documentOptinsControlsStatusStrings.Length > 0 && !string.IsNullOrEmpty(documentOptinsControlsStatusStrings[0]))
					documentOptionsControl1.StatusString = documentOptinsControlsStatusStrings[0];
				if (documentOptinsControlsStatusStrings.Length > 1 && !string.IsNullOrEmpty(documentOptinsControlsStatusStrings[1]))
					documentOptionsControl2.StatusString = documentOptinsControlsStatusStrings[1];
				if (documentOptinsControlsStatusStrings.Length > 2 && !string.IsNullOrEmpty(documentOptinsControlsStatusStrings[2]))
					documentOptionsControl3.StatusString = documentOptinsControlsStatusStrings[2];
			}
		}

		/// <summary>
		/// Multi mode gives each container its own options panel; Single mode shows one panel
		/// across the whole row that follows the focused container.
		/// </summary>
		internal void UpdateViewOptionsAreaMode()
		{
			if (ViewOptionsAreaMode == ViewOptionsAreaMode.Multi)
			{
				Grid.SetColumnSpan(documentOptionsControl1, 1);
				documentOptionsControl2.IsEnabled = true;
				documentOptionsControl3.IsEnabled = true;
				
				// In Multi mode each panel is visible only while its container control has items,
				// through BoolToVisibilityCollapsedConverter.
				Binding visibilityBinding = new Binding();
				visibilityBinding.Path = new PropertyPath("HasItems");
				visibilityBinding.Source = documentContainerControl1;
				visibilityBinding.Converter = new BoolToVisibilityCollapsedConverter();
				BindingOperations.SetBinding(documentOptionsControl1, Control.VisibilityProperty, visibilityBinding);

				visibilityBinding = new Binding();
				visibilityBinding.Path = new PropertyPath("HasItems");
				visibilityBinding.Source = documentContainerControl2;
				visibilityBinding.Converter = new BoolToVisibilityCollapsedConverter();
				BindingOperations.SetBinding(documentOptionsControl2, Control.VisibilityProperty, visibilityBinding);

				visibilityBinding = new Binding();
				visibilityBinding.Path = new PropertyPath("HasItems");
				visibilityBinding.Source = documentContainerControl3;
				visibilityBinding.Converter = new BoolToVisibilityCollapsedConverter();
				BindingOperations.SetBinding(documentOptionsControl3, Control.VisibilityProperty, visibilityBinding);

				// Detaches the holder event so that Single mode's feed into CurrentViewOptions
				// stops.
				documentOptionsBindingHolder.DocumentOptionsChanged -= new RoutedEventHandler(documentOptionsBindingHolder_DocumentOptionsChanged);
				// These bindings have no Source, so each path is resolved against the panel's
				// inherited DataContext and targets the DocumentOptions of the collection with the
				// same number.
				Binding dataContextBinding = new Binding();
				dataContextBinding.Path = new PropertyPath("[Application].Data.DocumentManager.DocumentDisplay.DocumentContainerCollection1.DocumentOptions");
				BindingOperations.SetBinding(documentOptionsControl1, Control.DataContextProperty, dataContextBinding);

				dataContextBinding = new Binding();
				dataContextBinding.Path = new PropertyPath("[Application].Data.DocumentManager.DocumentDisplay.DocumentContainerCollection2.DocumentOptions");
				BindingOperations.SetBinding(documentOptionsControl2, Control.DataContextProperty, dataContextBinding);

				dataContextBinding = new Binding();
				dataContextBinding.Path = new PropertyPath("[Application].Data.DocumentManager.DocumentDisplay.DocumentContainerCollection3.DocumentOptions");
				BindingOperations.SetBinding(documentOptionsControl3, Control.DataContextProperty, dataContextBinding);
			}
			else
			{
				// Spans five grid columns so the single panel covers the width of all the
				// containers.
				Grid.SetColumnSpan(documentOptionsControl1, 5);
				documentOptionsControl2.IsEnabled = false;
				documentOptionsControl3.IsEnabled = false;

				// The single panel is shown only while CurrentViewOptions converts to visible
				// through ObjectToVisibleCollapsedConverter.
				Binding visibilityBinding = new Binding();
				visibilityBinding.Path = new PropertyPath("CurrentViewOptions");
				visibilityBinding.Source = this;
				visibilityBinding.Converter = new ObjectToVisibleCollapsedConverter();
				BindingOperations.SetBinding(documentOptionsControl1, Control.VisibilityProperty, visibilityBinding);

				documentOptionsControl2.Visibility = Visibility.Collapsed;
				documentOptionsControl3.Visibility = Visibility.Collapsed;

				// Unlike Multi mode, this branch only attaches the holder event and never detaches
				// it first.
				documentOptionsBindingHolder.DocumentOptionsChanged += new RoutedEventHandler(documentOptionsBindingHolder_DocumentOptionsChanged);
				Binding dataContextBinding = new Binding();
				dataContextBinding.Path = new PropertyPath("CurrentViewOptions");
				dataContextBinding.Source = this;								
				BindingOperations.SetBinding(documentOptionsControl1, Control.DataContextProperty, dataContextBinding);

				documentOptionsControl2.DataContext = null;
				documentOptionsControl3.DataContext = null;

				// Seeds the panel immediately instead of waiting for the next focus change.
				CurrentViewOptions = ZisApplication.Current.DocumentManager.DocumentDisplay.CurrentDocumentContainerCollection.DocumentOptions;
			}
		}

		/// <summary>
		/// Defines entire window MouseLeftButtonDown behaviour.
		/// Starts the drag/drop operation if allowed.
		/// </summary>
		protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnPreviewMouseLeftButtonDown(e);

			// Runs for every left press in the area and moves keyboard focus to the main window
			// before any other check.
			System.Windows.Application.Current.MainWindow.Focus();

			// Presses on text runs never start a drag.
			Run run = e.OriginalSource as Run;
			if (run != null)
				return;

			// Only presses inside a ThumbnailControl record a start point; elsewhere
			// beginDragPoint keeps its previous value.
			DependencyObject dependencyObjectThumbnailControl = VisualTreeHelperEx.FindVisualParent(e.OriginalSource as DependencyObject, typeof(ThumbnailControl));
			if (dependencyObjectThumbnailControl == null)
				return;
			ThumbnailControl thumbnailControl = dependencyObjectThumbnailControl as ThumbnailControl;
			if (thumbnailControl == null)
				return;

			beginDragPoint = e.GetPosition(this);
		}

		/// <summary>
		/// Initializes drag adorner
		/// </summary>
		/// <param name="itemToDrag">Element that should be drawn as drag/drop adorner</param>
		/// <returns>DragAdorner layer where drag adorner should live</returns>
		private AdornerLayer InitializeAdornerLayer(UIElement itemToDrag)
		{
			// The VisualBrush paints the tab item as it is rendered, so the adorner looks like the
			// dragged tab.
			VisualBrush brush = new VisualBrush(itemToDrag);
			dragAdorner = new DragAdorner(itemToDrag, itemToDrag.RenderSize, brush);

			dragAdorner.Opacity = 0.7;

			// Uses the adorner layer of the main window's content, so the adorner can move over
			// all three containers.
			AdornerLayer layer = AdornerLayer.GetAdornerLayer(System.Windows.Application.Current.MainWindow.Content as Visual);

			layer.Add(dragAdorner);

			return layer;
		}

		/// <summary>
		/// Updates drag adorner position on every change of mouse position during DnD
		/// </summary>
		/// <param name="moveTo">Position to move to</param>
		private void UpdateDragAdornerLocation(Point moveTo)
		{
			// No adorner exists when the dragged thumbnail had no enclosing TabItem.
			if (dragAdorner == null) return;

			// Translates the start point into content coordinates and offsets the adorner by the
			// mouse's distance from it. Example: start (40,10) in this control, with the control
			// at (200,100), gives (240,110); a mouse at (300,150) gives offsets (60,40).
			Point position = beginDragPoint.Value;

			Point p = this.TranslatePoint(position, System.Windows.Application.Current.MainWindow.Content as UIElement);
			double left = moveTo.X - p.X;
			double top = moveTo.Y - p.Y;
			dragAdorner.SetOffsets(left, top);
		}

		/// <summary>
		/// Performs drag/drop operation if it is permitted
		/// </summary>
		protected override void OnPreviewMouseMove(MouseEventArgs e)
		{
			base.OnPreviewMouseMove(e);

			// if mouse button is not pressed we have no drag operation, ...
			if (e.LeftButton != MouseButtonState.Pressed)
				return;
			// ... but if mouse button is pressed an we have a drag operation, ...
			if (dragging)
				return;
			// ... or if no drag start point is known
			if (!beginDragPoint.HasValue)
				return;

			Point currentPosition = e.GetPosition(this);
			// The drag starts only after the pointer leaves a 10 by 10 box around the start point.
			// Example: start (100,50) and current (104,53) stay inside the box, while (106,50)
			// starts the drag.
			if ((currentPosition.X >= beginDragPoint.Value.X - 5 && currentPosition.X <= beginDragPoint.Value.X + 5) &&
				(currentPosition.Y >= beginDragPoint.Value.Y - 5 && currentPosition.Y <= beginDragPoint.Value.Y + 5))
				{
				return;
				}

			// get the item that is clicked and startet the drag/drop operation
			DependencyObject begin = this.InputHitTest(beginDragPoint.Value) as DependencyObject;
			// Hit-tests the start point rather than the current position, so the thumbnail under
			// the original press is dragged even when the pointer has moved off it.
			if (begin == null) return; 
			// Only a ThumbnailContainer whose DataContext is a DocumentContainer can be dragged;
			// that container becomes the payload.
			ThumbnailContainer thumbnailContainer = VisualTreeHelperEx.FindVisualParent(begin, typeof(ThumbnailContainer)) as ThumbnailContainer;
			if (thumbnailContainer == null) return;

			if (thumbnailContainer.DataContext == null)
				return;
			DocumentContainer draggedItem = thumbnailContainer.DataContext as DocumentContainer;
			if (draggedItem == null)
				return;

			// we are in a drag/drop operation
			dragging = true;

			AdornerLayer adornerLayer = null;
			// The adorner is created only when the thumbnail sits inside a TabItem; otherwise the
			// drag runs without one.
			DependencyObject tabItemPresenter = VisualTreeHelperEx.FindVisualParent(thumbnailContainer, typeof(TabItem)) as TabItem;
			TabItem tabItem = tabItemPresenter as TabItem;
			if (tabItem != null)
				adornerLayer = InitializeAdornerLayer(tabItem);

			// Initialize the drag & drop operation
			DataObject dragData = new DataObject();
			// The payload is stored under the custom format name, which OnDragOver and OnDrop
			// check for.
			dragData.SetData(format.Name, draggedItem);

			// DoDragDrop blocks until the drop completes or is cancelled, so the cleanup below
			// runs only once the drag has ended.
			DragDrop.DoDragDrop(thumbnailContainer, dragData, DragDropEffects.Move);

			// clean up
			dragging = false;
			// Clearing the start point means the next drag needs a new press on a thumbnail.
			beginDragPoint = null;

			if (adornerLayer != null)
			{
				adornerLayer.Remove(dragAdorner);
				dragAdorner = null;
			}
			// Sets the dragged thumbnail's opacity to 1 after the drag ends.
			thumbnailContainer.Opacity = 1;
		}

		/// <summary>
		/// Finish the drag/drop operation.
		/// </summary>
		protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			base.OnPreviewMouseLeftButtonUp(e);

			// Releasing the button ends any pending drag, so later moves without a new press do
			// nothing.
			dragging = false;
			beginDragPoint = null;
		}

		/// <summary>
		/// Allow drop only on DocumentContainerControl (no other controls)
		/// </summary>
		/// <param name="sender">Sender: DocumentContainerAreaControl</param>
		/// <param name="e">Drag event args: (selection of items to be dropped)</param>
		private void OnDragOver(object sender, DragEventArgs e)
		{
			// Accepts a Move only when the pointer is inside a DocumentContainerControl and the
			// data carries this control's format. The event is marked handled only in that case.
			DocumentContainerControl targetControl = VisualTreeHelperEx.FindVisualParent(e.OriginalSource as DependencyObject, typeof(DocumentContainerControl)) as DocumentContainerControl;
			if (targetControl == null)
			{
				e.Effects = DragDropEffects.None;
			}
			else if (e.Data.GetDataPresent(format.Name))
			{
				e.Effects = DragDropEffects.Move;
				e.Handled = true;
			}
			else
			{
				e.Effects = DragDropEffects.None;
			}

			// Also moves the drag adorner on every drag-over event, whether or not the drop is
			// accepted.
			UpdateDragAdornerLocation(e.GetPosition(System.Windows.Application.Current.MainWindow));
		}

		/// <summary>
		/// Show drag adorner (during D&amp;D)
		/// </summary>
		/// <param name="sender">Sender: DocumentContainerAreaControl</param>
		/// <param name="e">Drag event args: (selection of items to be dropped)</param>
		private void OnDragEnter(object sender, DragEventArgs e)
		{
			// Reuses the drag-over logic to set the effect, then shows the adorner while the
			// pointer is over the area.
			OnDragOver(sender, e);
			if (dragAdorner != null)
				dragAdorner.Visibility = Visibility.Visible;
		}
		/// <summary>
		/// Hide drag adorner (during D&amp;D)
		/// </summary>
		/// <param name="sender">Sender: DocumentContainerAreaControl</param>
		/// <param name="e">Drag event args: (selection of items to be dropped)</param>
		private void OnDragLeave(object sender, DragEventArgs e)
		{
			// Hides the adorner when the pointer leaves, but keeps it so it reappears on the next
			// drag enter.
			OnDragOver(sender, e);
			if (dragAdorner != null)
				dragAdorner.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// Perform drop 
		/// </summary>
		/// <param name="sender">Sender: DocumentContainerAreaControl</param>
		/// <param name="e">Drag event args: (selection of items to be dropped)</param>
		private void OnDrop(object sender, DragEventArgs e)
		{
			// Only drags that allow Move are handled, because the drop transfers the item instead
			// of copying it.
			if ((e.AllowedEffects & DragDropEffects.Move) != DragDropEffects.Move)
				return;

			// clean up
			dragging = false;
			beginDragPoint = null;

			if (e.Data.GetDataPresent(format.Name))
			{
				// get the data from the event arguments
				object item = e.Data.GetData(format.Name);
				// The payload must be a DocumentContainer; any other object ends the drop
				// silently.
				if (item == null)
					return;
				DocumentContainer document = item as DocumentContainer;
				if (document == null)
					return;

				// is the target container control valid?
				DocumentContainerControl targetControl = VisualTreeHelperEx.FindVisualParent(e.OriginalSource as DependencyObject, typeof(DocumentContainerControl)) as DocumentContainerControl;
				if (targetControl == null)
					return;

				// The source control is found by membership, not from the drag source element; a
				// drop on the container that already holds the item does nothing.
				DocumentContainerControl sourceControl = GetDocumentContainerControlFromDocumentContainer(document);
				if (sourceControl == null)
					return;
				if (targetControl == sourceControl)
					return;

				var sourceList = sourceControl.ItemsSource as System.Collections.IList;
				if (sourceList == null)
					return;

				var targetList = targetControl.ItemsSource as System.Collections.IList;
				if (targetList == null)
					return;

				// Removes the item before adding it, so it is never listed in both collections.
				sourceList.Remove(document);
				targetList.Add(document);

				// Makes the dropped item current in the target collection and focuses the target
				// control, so the moved document is selected.
				ICollectionView cv = CollectionViewSource.GetDefaultView(targetControl.ItemsSource);
				if (cv != null)
				{
					cv.MoveCurrentTo(document);
					targetControl.Focus();
				}

				// Reports Move back to DoDragDrop and stops further handling of this drop.
				e.Effects = DragDropEffects.Move;
				e.Handled = true;
			}
			else
			{
				e.Effects = DragDropEffects.None;
			}
		}
	}
}
