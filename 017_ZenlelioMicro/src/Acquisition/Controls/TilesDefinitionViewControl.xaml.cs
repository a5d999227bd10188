/*
 * Code-behind for a WPF view that shows a zoomable image with tile regions, a live navigator
 * marker and a sample-holder template overlay. It works against two view models: its own
 * TilesDefinitionViewModel (InternalViewer), which owns the viewport, and a TilesViewModel that is
 * fetched once and cached. OnViewerChanged subscribes to the tiles model's events, and OnUnloaded
 * removes them. OnLoaded wires the double-click stage move, sets the zoom, adds the context menu
 * items once and builds the template visualizer, in that order. Viewport moves run at once or,
 * when requested, after a 100 ms DispatcherTimer that keeps only the latest request.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using Microsoft.Win32;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.Resources;
using Zenlelio.Micro.LM;
using CyriTix;
using CyriTix.ViewModels;
using Zenlelio.Micro.ViewModels;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Acquisition.Controls
{
	/// <summary>
	/// Interaction logic for TilesDefinitionViewControl.xaml
	/// </summary>
	[ViewControl("TilesDefinitionViewModel", typeof(TilesDefinitionViewModel))]
	public partial class TilesDefinitionViewControl : ViewControl
	{
		#region Private Fields

		#region Constants

		/// <summary>
		/// Each MoveViewport subtracts a tiny extra offset that grows by this step on every call,
		/// so consecutive origins differ slightly even for the same target point.
		/// </summary>
		private const double OffsetAdaptionIncrement = 1E-10d;
		/// <summary>
		/// Once the accumulated offset exceeds this value, it restarts at one increment. With steps
		/// of 1E-10, that happens after roughly 100,000 moves, so the drift never exceeds about
		/// 1E-5.
		/// </summary>
		private const double OffsetAdaptionMaximum = 1E-5d;

		#endregion

		/// <summary>
		/// Starts true. It is pushed to the tiles model and to any live visualizer, and
		/// UpdateTemplateVisualizer copies it into each new visualizer.
		/// </summary>
		private bool isTemplateSelectionEnabled = true;
		/// <summary>
		/// Cache for the TilesViewModel getter; it stays null until the first successful lookup.
		/// </summary>
		private TilesViewModel tilesViewModel;
		/// <summary>
		/// Running extra offset used by MoveViewport; it always lies in the range 0 to just over
		/// OffsetAdaptionMaximum.
		/// </summary>
		private double offsetAdaption = 0;
		/// <summary>
		/// Set after the first ExtendImage2dViewContextMenu call, so a later load does not append
		/// the same items to the context menu again.
		/// </summary>
		private bool isContextMenuExtended = false;

		/// <summary>
		/// Created lazily by their getters; each scrolls InternalViewer one step in a fixed
		/// direction through TilesViewControlHelper.
		/// </summary>
		private RelayCommand navigateLeftCommand;
		private RelayCommand navigateRightCommand;
		private RelayCommand navigateTopCommand;
		private RelayCommand navigateBottomCommand;
		private RelayCommand navigateLeftTopCommand;
		private RelayCommand navigateRightTopCommand;
		private RelayCommand navigateLeftBottomCommand;
		private RelayCommand navigateRightBottomCommand;

		private RelayCommand hideTilesAdvancedSetupInfoTitleCommand;

		private SampleHolderTemplateVisualizer templateVisualizer;

		/// <summary>
		/// Kept as fields because UpdateTemplateVisualizer shows or hides these three items after
		/// the menu has been built.
		/// </summary>
		private Separator replicationMenuItemSeparator;
		private MenuItem copyForReplicationMenuItem;
		private MenuItem pasteReplicationMenuItem;

		/// <summary>
		/// Holds at most one pending delayed viewport move; a new delayed request stops and
		/// replaces it.
		/// </summary>
		private System.Windows.Threading.DispatcherTimer delayMoveViewportRequestTimer;

		#endregion

		#region Constructors

		/// <summary>
		/// Leaves the control without a view model, so InternalViewer is null until a viewer is
		/// set; the null checks in OnLoaded and UpdateTemplateVisualizer cover that state.
		/// </summary>
		public TilesDefinitionViewControl()
			: this(null)
		{ }

		public TilesDefinitionViewControl(TilesDefinitionViewModel viewer)
			: base(viewer)
		{
			InitializeComponent();
		}

		#endregion

		#region Properties

		/// <summary>
		/// Looks up the tiles model on first access and caches it. If the lookup returns null, the
		/// next access tries again.
		/// </summary>
		public TilesViewModel TilesViewModel
		{
			get
			{
				if (this.tilesViewModel == null)
				{
					this.tilesViewModel = TilesViewModelHelper.GetTilesViewModelFromObjectNamespace();
				}
				return this.tilesViewModel;
			}
		}

		public ICommand NavigateLeftCommand
		{
			get
			{
				if (this.navigateLeftCommand == null)
				{
					this.navigateLeftCommand = new RelayCommand((o) => ScrollViewport(TilesViewControlHelper.ScrollDirection.Left));
				}
				return this.navigateLeftCommand;
			}
		}

		public ICommand NavigateRightCommand
		{
			get
			{
				if (this.navigateRightCommand == null)
				{
					this.navigateRightCommand = new RelayCommand((o) => this.ScrollViewport(TilesViewControlHelper.ScrollDirection.Right));
				}
				return this.navigateRightCommand;
			}
		}

		public ICommand NavigateTopCommand
		{
			get
			{
				if (this.navigateTopCommand == null)
				{
					this.navigateTopCommand = new RelayCommand((o) => this.ScrollViewport(TilesViewControlHelper.ScrollDirection.Top));
				}
				return this.navigateTopCommand;
			}
		}

		public ICommand NavigateBottomCommand
		{
			get
			{
				if (this.navigateBottomCommand == null)
				{
					this.navigateBottomCommand = new RelayCommand((o) => this.ScrollViewport(TilesViewControlHelper.ScrollDirection.Bottom));
				}
				return this.navigateBottomCommand;
			}
		}

		public ICommand NavigateLeftTopCommand
		{
			get
			{
				if (this.navigateLeftTopCommand == null)
				{
					this.navigateLeftTopCommand = new RelayCommand((o) => this.ScrollViewport(TilesViewControlHelper.ScrollDirection.LeftTop));
				}
				return this.navigateLeftTopCommand;
			}
		}

		public ICommand NavigateRightTopCommand
		{
			get
			{
				if (this.navigateRightTopCommand == null)
				{
					this.navigateRightTopCommand = new RelayCommand((o) => this.ScrollViewport(TilesViewControlHelper.ScrollDirection.RightTop));
				}
				return this.navigateRightTopCommand;
			}
		}

		public ICommand NavigateLeftBottomCommand
		{
			get
			{
				if (this.navigateLeftBottomCommand == null)
				{
					this.navigateLeftBottomCommand = new RelayCommand((o) => this.ScrollViewport(TilesViewControlHelper.ScrollDirection.LeftBottom));
				}
				return this.navigateLeftBottomCommand;
			}
		}

		public ICommand NavigateRightBottomCommand
		{
			get
			{
				if (this.navigateRightBottomCommand == null)
				{
					this.navigateRightBottomCommand = new RelayCommand((o) => this.ScrollViewport(TilesViewControlHelper.ScrollDirection.RightBottom));
				}
				return this.navigateRightBottomCommand;
			}
		}

		public ICommand HideTilesAdvancedSetupInfoTitleCommand
		{
			get
			{
				if (this.hideTilesAdvancedSetupInfoTitleCommand == null)
				{
					this.hideTilesAdvancedSetupInfoTitleCommand = new RelayCommand((o) => this.TilesViewModel.HideTilesAdvancedSetupInfoTitle());
				}
				return this.hideTilesAdvancedSetupInfoTitleCommand;
			}
		}

		/// <summary>
		/// The setter acts only on a real change: it informs the tiles model and the current
		/// visualizer, if any.
		/// </summary>
		public bool IsTemplateSelectionEnabled
		{
			get
			{
				return this.isTemplateSelectionEnabled;
			}
			set
			{
				if (this.isTemplateSelectionEnabled != value)
				{
					this.isTemplateSelectionEnabled = value;
                    TilesViewModel.SetIsVisualizerTemplateSelectionEnabled(this.isTemplateSelectionEnabled);

					if (this.templateVisualizer != null)
					{
						this.templateVisualizer.IsSelectionEnabled = this.isTemplateSelectionEnabled;
					}
				}
			}
		}

		/// <summary>
		/// Null whenever Viewer is not a TilesDefinitionViewModel.
		/// </summary>
		private TilesDefinitionViewModel InternalViewer
		{
			get
			{
				return this.Viewer as TilesDefinitionViewModel;
			}
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Removes the tiles model handlers before adding them again, so switching viewers never
		/// leaves duplicate subscriptions. The overlay and the ruler are set only when the new
		/// viewer has the expected type.
		/// </summary>
		protected override void OnViewerChanged(ViewerBase oldViewer, ViewerBase newViewer)
		{
			base.OnViewerChanged(oldViewer, newViewer);

			UnregisterTilesViewModelEvents();

			if (this.InternalViewer != null)
			{
				this.InitializeOverlay();
				this.RegisterTilesViewModelEvents();

				this.InternalViewer.IsRulerVisible = true;
			}
		}

		#endregion

		#region Private Members

		/// <summary>
		/// Shape tooltips appear only when the template has more than one shape and the global
		/// option allows them.
		/// </summary>
		private static bool ShowTemplateShapesToolTip(SampleHolderTemplate template)
		{
			return template.Shapes.Count > 1 && AcquisitionOptions.ShowSampleHolderTemplateShapesToolTip;
		}

		private void InitializeOverlay()
		{
			if (this.TilesViewModel != null)
			{
				// The tiles model's overlay is exposed under a wider type here and cast to
				// LayersViewModel for the viewer.
				this.InternalViewer.Overlay = (LayersViewModel)this.TilesViewModel.Overlay;
			}
		}

		private void RegisterTilesViewModelEvents()
		{
			TilesViewModel tilesViewModel = this.TilesViewModel;

			// Each handler is removed before it is added, which keeps exactly one subscription per
			// event however often this method runs.
			tilesViewModel.LiveImageHistogramUpdateRequested -= new EventHandler<EventArgs>(this.TilesViewModel_LiveImageHistogramUpdateRequested);
			tilesViewModel.LiveImageHistogramUpdateRequested += new EventHandler<EventArgs>(this.TilesViewModel_LiveImageHistogramUpdateRequested);
			tilesViewModel.MoveViewportRequested -= new EventHandler<MoveViewportEventArgs>(this.TilesViewModel_MoveViewportRequested);
			tilesViewModel.MoveViewportRequested += new EventHandler<MoveViewportEventArgs>(this.TilesViewModel_MoveViewportRequested);
			tilesViewModel.ImageGraphicsRenderingRequested -= new EventHandler<ImageGraphicsRenderingEventArgs>(this.TilesViewModel_ImageGraphicsRenderingRequested);
			tilesViewModel.ImageGraphicsRenderingRequested += new EventHandler<ImageGraphicsRenderingEventArgs>(this.TilesViewModel_ImageGraphicsRenderingRequested);
			tilesViewModel.LiveNavigatorPositionChanged -= new EventHandler<NavigatorPositionEventArgs>(this.TilesViewModel_LiveNavigatorPositionChanged);
			tilesViewModel.LiveNavigatorPositionChanged += new EventHandler<NavigatorPositionEventArgs>(this.TilesViewModel_LiveNavigatorPositionChanged);
			tilesViewModel.UpdateTemplateVisualizerRequested -= new EventHandler<EventArgs>(this.TilesViewModel_UpdateTemplateVisualizerRequested);
			tilesViewModel.UpdateTemplateVisualizerRequested += new EventHandler<EventArgs>(this.TilesViewModel_UpdateTemplateVisualizerRequested);
		}

		private void UnregisterTilesViewModelEvents()
		{
			TilesViewModel tilesViewModel = this.TilesViewModel;

			tilesViewModel.LiveNavigatorPositionChanged -= new EventHandler<NavigatorPositionEventArgs>(this.TilesViewModel_LiveNavigatorPositionChanged);
			tilesViewModel.MoveViewportRequested -= new EventHandler<MoveViewportEventArgs>(this.TilesViewModel_MoveViewportRequested);
			tilesViewModel.ImageGraphicsRenderingRequested -= new EventHandler<ImageGraphicsRenderingEventArgs>(this.TilesViewModel_ImageGraphicsRenderingRequested);
			tilesViewModel.LiveImageHistogramUpdateRequested -= new EventHandler<EventArgs>(this.TilesViewModel_LiveImageHistogramUpdateRequested);
			tilesViewModel.UpdateTemplateVisualizerRequested -= new EventHandler<EventArgs>(this.TilesViewModel_UpdateTemplateVisualizerRequested);
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// The same remove-then-add pattern prevents a second handler when the control is
			// loaded more than once.
			this.image2dViewControl.ImageContent.MouseDoubleClick -= this.ImageContent_MouseDoubleClick;
			this.image2dViewControl.ImageContent.MouseDoubleClick += this.ImageContent_MouseDoubleClick;

			if (this.InternalViewer != null)
			{
				// Applies the starting zoom factor of 1.5 through the helper.
				TilesViewControlHelper.SetInitialZoom(1.5, this.InternalViewer);

				// Restores the tiles model handlers that OnUnloaded removed.
				this.RegisterTilesViewModelEvents();

				// This subscription is one-shot: the handler removes itself on the first Viewport
				// change, after centering on the stage.
				this.InternalViewer.PropertyChanged -= this.TilesDefinitionView_PropertyChanged;
				this.InternalViewer.PropertyChanged += this.TilesDefinitionView_PropertyChanged;
			}

			// The menu must be extended before UpdateTemplateVisualizer runs, because that method
			// sets the visibility of the replication items created here.
			this.ExtendImage2dViewContextMenu();
            this.UpdateTemplateVisualizer();
            this.TilesViewModel.SetIsVisualizerTemplateSelectionEnabled(this.IsTemplateSelectionEnabled);
		}

		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			// Stops any pending delayed move first, so its tick cannot reach the viewer after the
			// control is gone.
			this.UninitializeDelayMoveViewportRequestTimer();

			if (this.InternalViewer != null)
			{
				this.InternalViewer.PropertyChanged -= this.TilesDefinitionView_PropertyChanged;
			}

			this.UnregisterTilesViewModelEvents();

			// Releases the visualizer so that a later load builds a new one through
			// UpdateTemplateVisualizer.
			if (this.templateVisualizer != null)
			{
				this.templateVisualizer.Uninitialize();
				this.templateVisualizer = null;
			}

			this.image2dViewControl.ImageContent.MouseDoubleClick -= this.ImageContent_MouseDoubleClick;
		}

		private void ImageContent_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// Uses the pixel position the viewer last reported under the mouse as the stage
			// target.
			TilesViewModelHelper.MoveStageToPosition(this.InternalViewer.PixelPositionInfo.X, this.InternalViewer.PixelPositionInfo.Y);
		}

		private void TilesViewModel_LiveImageHistogramUpdateRequested(object sender, EventArgs e)
		{
			// Raising a change for CurrentImageAccessor makes anything bound to it, such as a
			// histogram, read it again.
			this.InternalViewer.RaisePropertyChanged("CurrentImageAccessor");
		}

		private void TilesViewModel_MoveViewportRequested(object sender, MoveViewportEventArgs e)
		{
			// Debounce: each delayed request discards the pending one, so within a burst only the
			// last request, carried in Tag, runs 100 ms after the burst ends.
			if (e.DelayRequest)
			{
				this.UninitializeDelayMoveViewportRequestTimer();

				this.delayMoveViewportRequestTimer = new System.Windows.Threading.DispatcherTimer();
				this.delayMoveViewportRequestTimer.Interval = TimeSpan.FromMilliseconds(100);
				this.delayMoveViewportRequestTimer.Tick += new EventHandler(this.DelayMoveViewportRequestTimer_Tick);
				this.delayMoveViewportRequestTimer.Tag = e;

				this.delayMoveViewportRequestTimer.Start();
				return;
			}

			// Requests without a delay move the viewport immediately.
			this.MoveViewport(e.Position, e.PositionMode);
		}

		private void TilesViewModel_ImageGraphicsRenderingRequested(object sender, ImageGraphicsRenderingEventArgs e)
		{
			if (e.ImageGraphics != null)
			{
				// Hands the graphics the viewer's current viewport so the container layout is
				// recomputed against what is visible.
				e.ImageGraphics.ForceContainerViewportUpdate(this.InternalViewer.Viewport);
			}
		}

		private void TilesViewModel_LiveNavigatorPositionChanged(object sender, NavigatorPositionEventArgs e)
		{
			NavigatorImageGraphics navigatorGraphics = this.TilesViewModel.LiveNavigator;
			// Passes the navigator's previous bounds along with its current graphics, so the
			// helper can scroll the viewport to keep the marker visible.
			TilesViewControlHelper.EnsureNavigatorInViewport(navigatorGraphics, e.LastNavigatorBounds, this.InternalViewer, navigatorGraphics.NavigatorButtonSize);
		}

		private void TilesDefinitionView_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only the first Viewport change matters: it centers the view on the actual stage
			// position once, and the handler then detaches itself.
			if (e.PropertyName == "Viewport")
			{
				this.InternalViewer.PropertyChanged -= this.TilesDefinitionView_PropertyChanged;
				this.MoveViewport(new Point(this.TilesViewModel.ActualStagePositionX, this.TilesViewModel.ActualStagePositionY), MoveViewportEventArgs.ViewportPositionMode.Center);
			}
		}

		private void TilesViewModel_UpdateTemplateVisualizerRequested(object sender, EventArgs e)
		{
			this.UpdateTemplateVisualizer();
		}

		/// <summary>
		/// The Center mode shifts the point by half the viewport. For example, a 200 by 100
		/// viewport and position (1000, 500) give the origin (900 - a, 450 - a), where a is the
		/// current offsetAdaption. MinimumViewportChange ignores the position and keeps the current
		/// origin, apart from a. Any other mode uses the position as the top-left corner.
		/// </summary>
		private void MoveViewport(Point position, MoveViewportEventArgs.ViewportPositionMode positionMode)
		{
			this.SetOffsetAdaption();

			double offsetX = this.offsetAdaption;
			double offsetY = this.offsetAdaption;
			if (positionMode == MoveViewportEventArgs.ViewportPositionMode.Center)
			{
				offsetX += this.InternalViewer.Viewport.Width * 0.5;
				offsetY += this.InternalViewer.Viewport.Height * 0.5;
			}

			double viewportX, viewportY;
			if (positionMode == MoveViewportEventArgs.ViewportPositionMode.MinimumViewportChange)
			{
				viewportX = this.InternalViewer.Viewport.X;
				viewportY = this.InternalViewer.Viewport.Y;
			}
			else
			{
				viewportX = position.X;
				viewportY = position.Y;
			}

			this.InternalViewer.ViewportOrigin = new Point(viewportX - offsetX, viewportY - offsetY);
		}

		/// <summary>
		/// Grows the offset by one increment on each call and restarts it at one increment once it
		/// exceeds the maximum. It never resets to zero.
		/// </summary>
		private void SetOffsetAdaption()
		{
			if (this.offsetAdaption > OffsetAdaptionMaximum)
			{
				this.offsetAdaption = OffsetAdaptionIncrement;
			}
			else
			{
				this.offsetAdaption += OffsetAdaptionIncrement;
			}
		}

		private void ScrollViewport(TilesViewControlHelper.ScrollDirection scrollDirection)
		{
			TilesViewControlHelper.ScrollViewport(scrollDirection, this.InternalViewer);
		}

		/// <summary>
		/// Appends items to the context menu that image2dViewControl already has, and returns at
		/// once on later calls. The copy and paste commands have CanExecute delegates, so those
		/// items are enabled only when the tiles model allows the action.
		/// </summary>
		private void ExtendImage2dViewContextMenu()
		{
			if (this.isContextMenuExtended)
			{
				return;
			}

			MenuItem clearAllMenu = new MenuItem();
			clearAllMenu.Header = Localizer.Instance.GetString("TilesDefinitionViewControl_MenuItemRemoveImages", "Remove Images");
			clearAllMenu.Name = "RemoveImages";

			MenuItem clearAllPositionedRegions = new MenuItem();
			clearAllPositionedRegions.Header = Localizer.Instance.GetString("TilesDefinitionViewControl_MenuItemAll", "All");
			clearAllPositionedRegions.Command = new RelayCommand((c) => this.TilesViewModel.RemoveAllImages());

			MenuItem clearAllSnapRegions = new MenuItem();
			clearAllSnapRegions.Header = Localizer.Instance.GetString("TilesDefinitionViewControl_MenuItemAllManualSnapImages", "All Manual Snap Images");
			clearAllSnapRegions.Command = new RelayCommand((c) => this.TilesViewModel.RemoveAllSnapImages());

			MenuItem clearAllPreviewRegions = new MenuItem();
			clearAllPreviewRegions.Header = Localizer.Instance.GetString("TilesDefinitionViewControl_MenuItemAllPreviewImages", "All Preview Scan Images");
			clearAllPreviewRegions.Command = new RelayCommand((c) => this.TilesViewModel.RemoveAllPreviewScanImages());

			clearAllMenu.Items.Add(clearAllPositionedRegions);
			clearAllMenu.Items.Add(clearAllSnapRegions);
			clearAllMenu.Items.Add(clearAllPreviewRegions);

			MenuItem centerToStageMenu = new MenuItem();
			centerToStageMenu.Header = Localizer.Instance.GetString("TilesDefinitionViewControl_ButtonCenterToStage", "Center to Stage Position");
			centerToStageMenu.ToolTip = Localizer.Instance.GetString("TilesDefinitionViewControl_ButtonToolTipCenterToStage", "Centers the current stage position in the visible area");
			centerToStageMenu.Command = new RelayCommand((c) => this.TilesViewModel.CenterToStagePosition());

			MenuItem showTileRegionsNameMenu = new MenuItem();
			showTileRegionsNameMenu.Header = Localizer.Instance.GetString("TilesDefinitionViewControl_MenuItemShowGraphicsInfo", "Show Tile Regions Name");
			showTileRegionsNameMenu.IsCheckable = true;
			// The check state of this menu item follows the tiles model's IsGraphicsInfoVisible
			// property.
			Binding showTileRegionsNameMenuBinding = new Binding();
			showTileRegionsNameMenuBinding.Source = this.TilesViewModel;
			showTileRegionsNameMenuBinding.Path = new PropertyPath("IsGraphicsInfoVisible");
			showTileRegionsNameMenu.SetBinding(MenuItem.IsCheckedProperty, showTileRegionsNameMenuBinding);

			// The separator and the copy and paste items start visible; UpdateTemplateVisualizer
			// hides them when there is no template or the template has no shapes.
			this.replicationMenuItemSeparator = new Separator();
			this.copyForReplicationMenuItem = new MenuItem();
			copyForReplicationMenuItem.Header = Localizer.Instance.GetString("TilesDefinitionViewControl_MenuItemCopyForReplication", "Copy Container for Replication");
			copyForReplicationMenuItem.Command = new RelayCommand((c) => this.TilesViewModel.CopyPositionedRegionsForReplication(), (c) => this.TilesViewModel.CanCopyPositionedRegionsForReplication);

			this.pasteReplicationMenuItem = new MenuItem();
			this.pasteReplicationMenuItem.Header = Localizer.Instance.GetString("TilesDefinitionViewControl_MenuItemPasteReplicationTo", "Paste Replication to");
			MenuItem pasteReplicationMenuItemSelected = new MenuItem();
			pasteReplicationMenuItemSelected.Header = Localizer.Instance.GetString("TilesDefinitionViewControl_MenuItemPasteReplicationToSelected", "Selected Container");
			pasteReplicationMenuItemSelected.Command = new RelayCommand((c) => this.TilesViewModel.PasteReplicatedPositionedRegionsToSelected(), (c) => this.TilesViewModel.CanPasteReplicatedPositionedRegionsToSelected);
			MenuItem pasteReplicationMenuItemAll = new MenuItem();
			pasteReplicationMenuItemAll.Header = Localizer.Instance.GetString("TilesDefinitionViewControl_MenuItemPasteReplicationToAll", "All Container");
			pasteReplicationMenuItemAll.Command = new RelayCommand((c) => this.TilesViewModel.PasteReplicatedPositionedRegionsToAll(), (c) => this.TilesViewModel.CanPasteReplicatedPositionedRegionsToAll);
			this.pasteReplicationMenuItem.Items.Add(pasteReplicationMenuItemSelected);
			this.pasteReplicationMenuItem.Items.Add(pasteReplicationMenuItemAll);

			this.image2dViewControl.ContextMenu.Items.Add(new Separator());
			this.image2dViewControl.ContextMenu.Items.Add(clearAllMenu);
			this.image2dViewControl.ContextMenu.Items.Add(new Separator());
			this.image2dViewControl.ContextMenu.Items.Add(centerToStageMenu);
			this.image2dViewControl.ContextMenu.Items.Add(showTileRegionsNameMenu);
			this.image2dViewControl.ContextMenu.Items.Add(this.replicationMenuItemSeparator);
			this.image2dViewControl.ContextMenu.Items.Add(this.copyForReplicationMenuItem);
			this.image2dViewControl.ContextMenu.Items.Add(this.pasteReplicationMenuItem);

			this.isContextMenuExtended = true;
		}

        /// <summary>
        /// Always throws away the old visualizer and builds a new one from the tiles model's
        /// current template view model and graphics. No visualizer is created when either of them
        /// is null.
        /// </summary>
        private void UpdateTemplateVisualizer()
        {
            if (this.templateVisualizer != null)
            {
                this.templateVisualizer.Uninitialize();
                this.templateVisualizer = null;
            }

            if (this.InternalViewer != null)
            {
                var templateViewModel = TilesViewModel.VisualizerTemplateViewModel;
                var templateGraphics = TilesViewModel.TemplateGraphics;

                if (templateViewModel != null && templateGraphics != null)
                {
                    this.templateVisualizer = new SampleHolderTemplateVisualizer(this.InternalViewer, templateViewModel, templateGraphics);
                    this.templateVisualizer.IsSelectionEnabled = this.isTemplateSelectionEnabled;
                    this.templateVisualizer.IsShapeToolTipEnabled = ShowTemplateShapesToolTip(templateViewModel.Template);
                    this.templateVisualizer.Initialize();
                }

                // The replication items are shown only when the template exists and has at least
                // one shape. This step runs only when InternalViewer is set, so otherwise the
                // items keep their previous visibility.
                var template = TilesViewModel.Template;
                var visible = (template != null && template.Shapes.Count > 0) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                if (this.isContextMenuExtended)
                {
                    this.replicationMenuItemSeparator.Visibility = visible;
                    this.copyForReplicationMenuItem.Visibility = visible;
                    this.pasteReplicationMenuItem.Visibility = visible;
                }
            }
        }

		/// <summary>
		/// Stops the timer, detaches its handler and clears the field. It does nothing when no
		/// timer is pending.
		/// </summary>
		private void UninitializeDelayMoveViewportRequestTimer()
		{
			if (this.delayMoveViewportRequestTimer != null)
			{
				this.delayMoveViewportRequestTimer.Stop();
				this.delayMoveViewportRequestTimer.Tick -= this.DelayMoveViewportRequestTimer_Tick;
				this.delayMoveViewportRequestTimer = null;
			}
		}

		/// <summary>
		/// The arguments are read from Tag before the timer is torn down, because teardown clears
		/// the field. Each delayed request therefore fires only once.
		/// </summary>
		private void DelayMoveViewportRequestTimer_Tick(object sender, EventArgs e)
		{
			MoveViewportEventArgs args = this.delayMoveViewportRequestTimer.Tag as MoveViewportEventArgs;
			this.UninitializeDelayMoveViewportRequestTimer();

			if (args != null)
			{
				this.MoveViewport(args.Position, args.PositionMode);
			}
		}

		#endregion
	}
}
