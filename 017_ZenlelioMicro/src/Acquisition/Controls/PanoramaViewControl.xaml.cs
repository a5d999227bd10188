/*
 * Hosts a panorama image viewer and ties it to a shared PanoramaViewModel, which is fetched lazily
 * and cached. When a PanoramaDefinitionViewModel becomes the Viewer, the control shares the
 * model's overlay with it, subscribes to the model's events and turns the ruler on. Each load
 * attaches a double-click handler that moves the live navigator, applies an initial zoom, arms a
 * one-shot centering on the live navigator and subscribes to the model again; the first load also
 * adds items to the context menu. Model events then
 * move the viewport, refresh the histogram binding and update graphics viewports. Eight scroll
 * commands and a hide-title command forward to helpers, and unloading drops the subscriptions.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Graphics;
using CyriTix.ViewModels;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.ViewModels;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Provides a control to display a panorama.
    /// </summary>
    [ViewControl("PanoramaDefinitionViewModel", typeof(PanoramaDefinitionViewModel))]
    public partial class PanoramaViewControl : ViewControl
    {
        #region Fields		
        /// <summary>
        /// Step added to offsetAdaption on each MoveViewport call, so two consecutive calls never
        /// produce exactly the same viewport origin.
        /// </summary>
        private const double OffsetAdaptionIncrement = 0.0000000001;
        /// <summary>
        /// Once offsetAdaption exceeds this value, it restarts at one increment, so the offset
        /// never grows past about 0.00001 and wraps after roughly 100,000 moves.
        /// </summary>
        private const double OffsetAdaptionMaximum = 0.00001;
        /// <summary>
        /// Cache for the shared panorama model, filled on the first read of PanoramaViewModel.
        /// </summary>
        private PanoramaViewModel panoramaViewModel = null;
        /// <summary>
        /// Set once the context menu items have been appended, so later loads do not add them again.
        /// </summary>
        private bool isContextMenuExtended = false;
		/// <summary>
		/// Tiny offset subtracted from both origin coordinates in MoveViewport; it starts at 0 and
		/// is advanced before each use, so the first move uses 0.0000000001.
		/// </summary>
		private double offsetAdaption = 0.0;
        #endregion Fields
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="PanoramaViewControl"/> class.
        /// </summary>
        public PanoramaViewControl()
            : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PanoramaViewControl"/> class.
        /// </summary>
        /// <param name="viewer">The initial <see cref="ViewControl.Viewer"/>.</param>
        public PanoramaViewControl(PanoramaDefinitionViewModel viewer)
            : base(viewer)
        {
            InitializeComponent();
        }
        #endregion Constructors

        /// <summary>
        /// Fetched once from TilesViewModelHelper and then cached; if the helper returns null,
        /// nothing is cached and the next read tries again. Every use of the panorama model in this
        /// control goes through this property.
        /// </summary>
        public PanoramaViewModel PanoramaViewModel
        {
            get 
            {
                if (this.panoramaViewModel == null)
                {
                    this.panoramaViewModel = TilesViewModelHelper.GetPanoramaViewModelFromObjectNamespace();
                }
                return this.panoramaViewModel; 
            }
        }

        #region Properties
        /// <summary>
        /// Each navigate command is built on first read and kept in its backing field, so bindings
        /// always get the same instance; the command parameter is ignored and each command has one
        /// fixed scroll direction.
        /// </summary>
        public ICommand NavigateLeftCommand
        {
            get
            {
                if (this.navigateLeftCommand == null)
                {
                    this.navigateLeftCommand = new RelayCommand(
                        (object obj) =>
                        {
                            ScrollViewport(TilesViewControlHelper.ScrollDirection.Left);
                        });
                }
                return this.navigateLeftCommand;
            }
        }
        private RelayCommand navigateLeftCommand = null;

        public ICommand NavigateRightCommand
        {
            get
            {
                if (this.navigateRightCommand == null)
                {
                    this.navigateRightCommand = new RelayCommand(
                        (object obj) =>
                        {
                            ScrollViewport(TilesViewControlHelper.ScrollDirection.Right);
                        });
                }
                return this.navigateRightCommand;
            }
        }
        private RelayCommand navigateRightCommand = null;

        public ICommand NavigateTopCommand
        {
            get
            {
                if (this.navigateTopCommand == null)
                {
                    this.navigateTopCommand = new RelayCommand(
                        (object obj) =>
                        {
                            ScrollViewport(TilesViewControlHelper.ScrollDirection.Top);
                        });
                }
                return this.navigateTopCommand;
            }
        }
        private RelayCommand navigateTopCommand = null;

        public ICommand NavigateBottomCommand
        {
            get
            {
                if (this.navigateBottomCommand == null)
                {
                    this.navigateBottomCommand = new RelayCommand(
                        (object obj) =>
                        {
                            ScrollViewport(TilesViewControlHelper.ScrollDirection.Bottom);
                        });
                }
                return this.navigateBottomCommand;
            }
        }
        private RelayCommand navigateBottomCommand = null;

        public ICommand NavigateLeftTopCommand
        {
            get
            {
                if (this.navigateLeftTopCommand == null)
                {
                    this.navigateLeftTopCommand = new RelayCommand(
                        (object obj) =>
                        {
                            ScrollViewport(TilesViewControlHelper.ScrollDirection.LeftTop);
                        });
                }
                return this.navigateLeftTopCommand;
            }
        }
        private RelayCommand navigateLeftTopCommand = null;

        public ICommand NavigateRightTopCommand
        {
            get
            {
                if (this.navigateRightTopCommand == null)
                {
                    this.navigateRightTopCommand = new RelayCommand(
                        (object obj) =>
                        {
                            ScrollViewport(TilesViewControlHelper.ScrollDirection.RightTop);
                        });
                }
                return this.navigateRightTopCommand;
            }
        }
        private RelayCommand navigateRightTopCommand = null;

        public ICommand NavigateLeftBottomCommand
        {
            get
            {
                if (this.navigateLeftBottomCommand == null)
                {
                    this.navigateLeftBottomCommand = new RelayCommand(
                        (object obj) =>
                        {
                            ScrollViewport(TilesViewControlHelper.ScrollDirection.LeftBottom);
                        });
                }
                return this.navigateLeftBottomCommand;
            }
        }
        private RelayCommand navigateLeftBottomCommand = null;

        public ICommand NavigateRightBottomCommand
        {
            get
            {
                if (this.navigateRightBottomCommand == null)
                {
                    this.navigateRightBottomCommand = new RelayCommand(
                        (object obj) =>
                        {
                            ScrollViewport(TilesViewControlHelper.ScrollDirection.RightBottom);
                        });
                }
                return this.navigateRightBottomCommand;
            }
        }
        private RelayCommand navigateRightBottomCommand = null;

        /// <summary>
        /// Forwards to the shared panorama model and ignores the command parameter.
        /// </summary>
        public ICommand HidePanoramaViewInfoTitleCommand
        {
            get
            {
                if (this.hidePanoramaViewInfoTitleCommand == null)
                {
                    this.hidePanoramaViewInfoTitleCommand = new RelayCommand(
                        (object obj) =>
                        {
                            this.PanoramaViewModel.HidePanoramaViewInfoTitle();
                        });
                }
                return this.hidePanoramaViewInfoTitleCommand;
            }
        }
        private RelayCommand hidePanoramaViewInfoTitleCommand = null;
        #endregion Properties
        
        #region Methods
        /// <summary>
        /// Null when Viewer is unset or is not a PanoramaDefinitionViewModel; the handlers below
        /// dereference it without a check.
        /// </summary>
        private PanoramaDefinitionViewModel InternalViewer
        {
            get
            {
                return this.Viewer as PanoramaDefinitionViewModel;
            }        
        }

        /// <summary>
        /// Subscriptions are always removed first, so switching viewers leaves no duplicate
        /// handlers on the shared model. Only a PanoramaDefinitionViewModel viewer gets the
        /// overlay, the subscriptions and the ruler again, in that order; any other viewer leaves
        /// the control unsubscribed.
        /// </summary>
        protected override void OnViewerChanged(ViewerBase oldViewer, ViewerBase newViewer)
        {
            base.OnViewerChanged(oldViewer, newViewer);
            this.UnregisterPanoramaViewModelEvents();
            if (this.InternalViewer != null)
            {
                this.InitializeOverlay();
                this.RegisterPanoramaViewModelEvents();
                this.InternalViewer.IsRulerVisible = true;
            }
        }

        /// <summary>
        /// Runs on every Loaded event: it reattaches the double-click handler and the model
        /// subscriptions, passes 1.5 to the helper's initial zoom and arms the one-shot Viewport
        /// handler; the context menu items are added on the first load only.
        /// </summary>
        void OnLoaded(object sender, RoutedEventArgs e)
        {
			// Workaround: Prevent adding twice.
			this.image2dViewControl.ImageContent.MouseDoubleClick -= new System.Windows.Input.MouseButtonEventHandler(this.ImageContent_MouseDoubleClick);
			this.image2dViewControl.ImageContent.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(this.ImageContent_MouseDoubleClick);
            if (this.InternalViewer != null)
            {
                this.RegisterPanoramaViewModelEvents();
                TilesViewControlHelper.SetInitialZoom(1.5, this.InternalViewer);
				// Removing before adding keeps a single subscription across repeated loads; the
				// handler removes itself after the first Viewport change, so each load arms
				// exactly one centering.
				this.InternalViewer.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(this.PanoramaView_PropertyChanged);
				this.InternalViewer.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.PanoramaView_PropertyChanged);
            }
            if (!this.isContextMenuExtended)
            {
                this.ExtendImage2dViewContextMenu();
                this.isContextMenuExtended = true;
            }
        }

        /// <summary>
        /// Drops the model subscriptions and the double-click handler, so the unloaded control
        /// stops reacting to the shared panorama model.
        /// </summary>
        void OnUnloaded(object sender, RoutedEventArgs e)
        {
            this.UnregisterPanoramaViewModelEvents();
			this.image2dViewControl.ImageContent.MouseDoubleClick -= new System.Windows.Input.MouseButtonEventHandler(this.ImageContent_MouseDoubleClick);
        }
		
        /// <summary>
        /// Moves the live navigator to the X and Y of the viewer's PixelPositionInfo at the moment
        /// of the double-click.
        /// </summary>
        private void ImageContent_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
			PanoramaViewModel.MoveLiveNavigatorToPosition(this.InternalViewer.PixelPositionInfo.X, this.InternalViewer.PixelPositionInfo.Y);
        }

        /// <summary>
        /// Gives the viewer the same Overlay object the panorama model holds; it is only called
        /// after InternalViewer has been checked, and it does nothing if no panorama model is
        /// found.
        /// </summary>
        private void InitializeOverlay()
        {
            if (this.PanoramaViewModel != null)
            {
                this.InternalViewer.Overlay = this.PanoramaViewModel.Overlay;
            }
        }

        /// <summary>
        /// Each handler is removed before it is added. Delegates built from the same method and
        /// target compare equal, so the removal finds an earlier subscription, and repeated calls
        /// keep one handler per event.
        /// </summary>
        private void RegisterPanoramaViewModelEvents()
        {
            var panoramaViewModel = this.PanoramaViewModel;
            panoramaViewModel.LiveImageHistogramUpdateRequested -= new EventHandler<EventArgs>(this.PanoramaViewModel_LiveImageHistogramUpdateRequested);
            panoramaViewModel.LiveImageHistogramUpdateRequested += new EventHandler<EventArgs>(this.PanoramaViewModel_LiveImageHistogramUpdateRequested);
            panoramaViewModel.MoveViewportRequested -= new EventHandler<MoveViewportEventArgs>(this.PanoramaViewModel_MoveViewportRequested);
            panoramaViewModel.MoveViewportRequested += new EventHandler<MoveViewportEventArgs>(this.PanoramaViewModel_MoveViewportRequested);
            panoramaViewModel.ImageGraphicsRenderingRequested -= new EventHandler<ImageGraphicsRenderingEventArgs>(this.PanoramaViewModel_ImageGraphicsRenderingRequested);
            panoramaViewModel.ImageGraphicsRenderingRequested += new EventHandler<ImageGraphicsRenderingEventArgs>(this.PanoramaViewModel_ImageGraphicsRenderingRequested);
            panoramaViewModel.LiveNavigatorPositionChanged -= new EventHandler<NavigatorPositionEventArgs>(this.PanoramaViewModel_LiveNavigatorPositionChanged);
            panoramaViewModel.LiveNavigatorPositionChanged += new EventHandler<NavigatorPositionEventArgs>(this.PanoramaViewModel_LiveNavigatorPositionChanged);
        }

        /// <summary>
        /// Removing a handler that was never added has no effect, so this can run before any
        /// registration, as it does in OnViewerChanged.
        /// </summary>
        private void UnregisterPanoramaViewModelEvents()
        {
            var panoramaViewModel = this.PanoramaViewModel;
            panoramaViewModel.LiveNavigatorPositionChanged -= new EventHandler<NavigatorPositionEventArgs>(this.PanoramaViewModel_LiveNavigatorPositionChanged);
            panoramaViewModel.MoveViewportRequested -= new EventHandler<MoveViewportEventArgs>(this.PanoramaViewModel_MoveViewportRequested);
            panoramaViewModel.ImageGraphicsRenderingRequested -= new EventHandler<ImageGraphicsRenderingEventArgs>(this.PanoramaViewModel_ImageGraphicsRenderingRequested);
            panoramaViewModel.LiveImageHistogramUpdateRequested -= new EventHandler<EventArgs>(this.PanoramaViewModel_LiveImageHistogramUpdateRequested);
        }

        /// <summary>
        /// Raising a change for CurrentImageAccessor makes the viewer's bindings read that property
        /// again.
        /// </summary>
        private void PanoramaViewModel_LiveImageHistogramUpdateRequested(object sender, EventArgs e)
        {
            this.InternalViewer.RaisePropertyChanged("CurrentImageAccessor");
        }

        private void PanoramaViewModel_MoveViewportRequested(object sender, MoveViewportEventArgs e)
        {
            this.MoveViewport(e.Position, e.PositionMode);
        }

        /// <summary>
        /// Gives the graphics the viewer's current viewport; requests that carry no ImageGraphics
        /// are ignored.
        /// </summary>
        private void PanoramaViewModel_ImageGraphicsRenderingRequested(object sender, ImageGraphicsRenderingEventArgs e)
        {
            if (e.ImageGraphics != null)
            {
                e.ImageGraphics.ForceContainerViewportUpdate(this.InternalViewer.Viewport);
            }
        }

        /// <summary>
        /// Passes the live navigator, its previous bounds from the event, the viewer and a margin
        /// of 0.0 to the helper.
        /// </summary>
        private void PanoramaViewModel_LiveNavigatorPositionChanged(object sender, NavigatorPositionEventArgs e)
        {
            TilesViewControlHelper.EnsureNavigatorInViewport(this.PanoramaViewModel.LiveNavigator, e.LastNavigatorBounds, this.InternalViewer, 0.0);
        }

        /// <summary>
        /// One-shot handler armed in OnLoaded. On the first Viewport change it unsubscribes before
        /// moving, so later Viewport changes, including any caused by the move, do not center
        /// again. It then centers the view on the live navigator's center point.
        /// </summary>
        private void PanoramaView_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Viewport")
            {
                this.InternalViewer.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(this.PanoramaView_PropertyChanged);
                this.MoveViewport(new Point(this.PanoramaViewModel.LiveNavigator.CenterX, this.PanoramaViewModel.LiveNavigator.CenterY), MoveViewportEventArgs.ViewportPositionMode.Center);
            }
        }

        /// <summary>
        /// Sets ViewportOrigin from a target point and a position mode, always less the current
        /// tiny offset on both axes.
        /// </summary>
        private void MoveViewport(Point position, MoveViewportEventArgs.ViewportPositionMode positionMode)
        {
            // The offset is advanced first, so this call's origin differs from the previous call's
            // by 0.0000000001 in each coordinate, except right after a wrap.
            this.SetOffsetAdaption();
            double offsetX = this.offsetAdaption;
            double offsetY = this.offsetAdaption;
            // Center mode moves the origin back by half the viewport so that the position lands in
            // the middle. Example: a 200 by 100 viewport and position (500, 300) give the origin
            // (400, 250), less the tiny offset.
            if (positionMode == MoveViewportEventArgs.ViewportPositionMode.Center)
            {
                offsetX += this.InternalViewer.Viewport.Width * 0.5;
                offsetY += this.InternalViewer.Viewport.Height * 0.5;
            }
            double x;
            double y;
            // MinimumViewportChange ignores the position and reuses the viewer's current Viewport
            // X and Y, so the view stays put apart from the tiny offset; every other mode uses the
            // position as given.
            if (positionMode == MoveViewportEventArgs.ViewportPositionMode.MinimumViewportChange)
            {
                x = this.InternalViewer.Viewport.X;
                y = this.InternalViewer.Viewport.Y;
            }
            else
            {
                x = position.X;
                y = position.Y;
            }
            this.InternalViewer.ViewportOrigin = new Point(x - offsetX, y - offsetY);
        }

        /// <summary>
        /// Advances offsetAdaption by one increment, or resets it to one increment once it has
        /// passed OffsetAdaptionMaximum, so its value stays between 0.0000000001 and about 0.00001.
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
        /// Appends a separator and two items, one to remove all images and one to center on the
        /// live navigator, to the image view's existing context menu. This needs that ContextMenu
        /// to be non-null. Headers and the tooltip come from Localizer by key, and both commands
        /// call the shared panorama model.
        /// </summary>
        private void ExtendImage2dViewContextMenu()
        {
            System.Windows.Controls.MenuItem menuItemRemoveAllImages = new System.Windows.Controls.MenuItem();
            menuItemRemoveAllImages.Header = Zenlelio.Micro.Localizer.Instance.GetString("PanoramaViewControl_MenuItemRemoveAllImages", "Remove all Images");
            menuItemRemoveAllImages.Command = new RelayCommand((object obj) =>
                {
                    this.PanoramaViewModel.RemoveAllImages();
                });
            System.Windows.Controls.MenuItem menuItemCenterToLiveNavigator = new System.Windows.Controls.MenuItem();
            menuItemCenterToLiveNavigator.Header = Zenlelio.Micro.Localizer.Instance.GetString("PanoramaViewControl_ButtonCenterToLiveNavigator", "Center to Live Navigator");
            menuItemCenterToLiveNavigator.ToolTip = Zenlelio.Micro.Localizer.Instance.GetString("PanoramaViewControl_ButtonToolTipCenterToLiveNavigator", "Centers the Live Navigator in the visible area");
            menuItemCenterToLiveNavigator.Command = new RelayCommand((object obj) =>
                {
                    this.PanoramaViewModel.CenterToLiveNavigator();
                });
            this.image2dViewControl.ContextMenu.Items.Add(new System.Windows.Controls.Separator());
            this.image2dViewControl.ContextMenu.Items.Add(menuItemRemoveAllImages);
            this.image2dViewControl.ContextMenu.Items.Add(menuItemCenterToLiveNavigator);
        }
        #endregion Methods
	}
}
