/*
 * Shows an image cut in a ScrollViewer whose Image takes its size from the ImageWidth and
 * ImageHeight properties, and keeps that view in step with an ImageCutViewModel. OnViewerChanged
 * and the Loaded/Unloaded handlers attach OnViewPropertyChanged to the view model. That handler
 * reacts to Zoom, navigator visibility and image accessor bounds, and it defers a bounds update to
 * InternalActivateView while the control is hidden. The mouse wheel and the plus/minus keys change
 * the view model's zoom, and the arrow keys scroll by the view model's Viewport. Mouse moves turn
 * the pointer position into image pixels for the pixel info object and the status bar.
 */
using Zenlelio.Micro;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.CoreControls;
using CyriTix.View;
using CyriTix.ViewModels;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Reflection;

namespace CyriTix.Controls
{
        [ViewControl("ImageCutViewModel", typeof(ImageCutViewModel))]
        public partial class ImageCutViewControl : ViewControl
        {

                #region DependencyProperties

                /// <summary>
                /// Bound by the XAML to the Image's Width. It starts at 0.0 and is written only by
                /// UpdateImageWidthAndHeight.
                /// </summary>
                public static readonly DependencyProperty ImageWidthProperty =
                        DependencyProperty.Register("ImageWidth", typeof(double), typeof(ImageCutViewControl), new UIPropertyMetadata(0.0, null));
                /// <summary>
                /// Bound to the Image's Height. UpdateImageWidthAndHeight always sets it equal to
                /// ImageWidth, so the pane is square.
                /// </summary>
                public static readonly DependencyProperty ImageHeightProperty =
                        DependencyProperty.Register("ImageHeight", typeof(double), typeof(ImageCutViewControl), new UIPropertyMetadata(0.0, null));

                #endregion

                /// <summary>
                /// Passes a null viewer, so no view model is attached until the base class's Viewer
                /// is set later.
                /// </summary>
                public ImageCutViewControl()
                        : this(/*viewer*/null)
                {
 
                }

                public ImageCutViewControl(ImageCutViewModel viewer)
                        : base(viewer)
                {
                        InitializeComponent();

                        //only mock tests have no application context...
                        if (ApplicationContext.Current != null)
                        {
                                // The `as` casts leave these fields null when an entry is not an
                                // IDataSource. OnMouseMoveImagePane checks each one for null
                                // before writing.
                                this.statusBarPixelPositionX = ObjectNamespaceDictionary.Instance["StatusBar.PixelPositionX"] as IDataSource;
                                this.statusBarPixelPositionY = ObjectNamespaceDictionary.Instance["StatusBar.PixelPositionY"] as IDataSource;
                        }
                }

                public double ImageWidth
                {
                        get { return (double)GetValue(ImageWidthProperty); }
                        set { SetValue(ImageWidthProperty, value); }
                }

                public double ImageHeight
                {
                        get { return (double)GetValue(ImageHeightProperty); }
                        set { SetValue(ImageHeightProperty, value); }
                }

                /// <summary>
                /// Returns the field's current object. InitializeInternalViewer replaces it with
                /// the view model's instance when a viewer is attached, so callers holding an older
                /// reference do not see later updates.
                /// </summary>
                public PixelPositionInfo PixelPositionInfo
                {
                        get
                        {
                                return this.pixelPositionInfo;
                        }
                }

                /// <summary>
                /// Reading this creates the overlay on first access through
                /// EnsureNavigationControl, so it is never null.
                /// </summary>
                private CutViewNavigationControl NavigationControl
                {
                        get
                        {
                                EnsureNavigationControl();
                                return this.navigationControl;
                        }
                }

                /// <summary>
                /// Null when there is no viewer or the viewer is not an ImageCutViewModel. Every
                /// handler checks for that and returns early.
                /// </summary>
                private ImageCutViewModel InternalViewer
                {
                        get
                        {
                                return this.Viewer as ImageCutViewModel;
                        }
                }

                /// <summary>
                /// Called when the associated viewer has been changed.
                /// </summary>
                /// <param name="oldViewer"></param>
                /// <param name="newViewer"></param>
                protected override void OnViewerChanged(ViewerBase oldViewer, ViewerBase newViewer)
                {
                        base.OnViewerChanged(oldViewer, newViewer);
                        // The handler is detached from the old viewer before it is attached to the
                        // new one, so a replaced view model no longer drives this control.
                        this.UnregisterViewerPropertyChangedEvents(oldViewer);
                        this.InitializeInternalViewer();
                        this.RegisterViewerPropertyChangedEvents(newViewer);

                        if(newViewer != null)
                        {
                                // Assigns Data to itself, which runs the new viewer's Data setter
                                // again with its current value.
                                newViewer.Data = newViewer.Data;
                        }

                        //we temporarily fix the image have zoom 1.0
                        this.UpdateImageWidthAndHeight(1.0);

                }

                /// <summary>
                /// Applies a bounds change that arrived while the control was not visible, then
                /// clears the flag so the next activation does not repeat it.
                /// </summary>
                protected override void InternalActivateView()
                {
                        if(this.imageAccessorBoundsInvalidated)
                        {
                                this.UpdateViewOnImageAccessorBoundsChanged();
                                this.imageAccessorBoundsInvalidated = false;
                        }
                }

                /// <summary>
                /// Called when this control has been loaded.
                /// </summary>
                /// <param name="sender"></param>
                /// <param name="e"></param>
                private void OnLoaded(object sender, RoutedEventArgs e)
                {
                        // Removing before adding keeps exactly one subscription. OnViewerChanged
                        // may already have attached the handler, and a second add would make every
                        // change run twice.
                        this.UnregisterViewerPropertyChangedEvents(this.InternalViewer);
                        this.RegisterViewerPropertyChangedEvents(this.InternalViewer);
                }

                /// <summary>
                /// Called when this control has been unloaded.
                /// </summary>
                /// <param name="sender"></param>
                /// <param name="e"></param>
                private void OnUnloaded(object sender, RoutedEventArgs e)
                {
                        // Detaches the handler so an unloaded control stops resizing and scrolling
                        // in response to the view model.
                        this.UnregisterViewerPropertyChangedEvents(this.InternalViewer);
                }


                /// <summary>
                /// Called when properties of the associated view model have been changed.
                /// </summary>
                /// <param name="sender"></param>
                /// <param name="e"></param>
                private void OnViewPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
                {
                        if(this.InternalViewer == null)
                        {
                                return;
                        }

                        switch(e.PropertyName)
                        {
                                // The new value is not read here. The first notification creates
                                // the overlay, and later ones do nothing because it already
                                // exists.
                                case "IsNavigatorVisible":
                                        this.EnsureNavigationControl();
                                        break;
                                case "Zoom":
                                        // The cached zoom is compared and updated only after
                                        // ZoomChanged runs, because ZoomChanged needs the previous
                                        // value to keep the view centred.
                                        if(this.zoom != this.InternalViewer.Zoom)
                                        {
                                                this.ZoomChanged(this.zoom, this.InternalViewer.Zoom);
                                                this.zoom = this.InternalViewer.Zoom;
                                        }
                                        break;
                                case "ImageAccessorBounds":
                                        // While hidden, the update is only flagged, and
                                        // InternalActivateView performs it later.
                                        if(this.IsVisible)
                                        {
                                                this.UpdateViewOnImageAccessorBoundsChanged();
                                        }
                                        else
                                        {
                                                this.imageAccessorBoundsInvalidated = true;
                                        }
                                        break;
                                default:
                                        break;
                        }
                }
                
                /// <summary>
                /// Resizes the image only when X/Y bounds differ from the last snapshot, or when no
                /// snapshot exists yet. The result of Clone is stored as the snapshot for the next
                /// comparison.
                /// </summary>
                private void UpdateViewOnImageAccessorBoundsChanged()
                {
                        if(this.InternalViewer == null)
                        {
                                return;
                        }

                        if((this.imageAccessorBounds == null) || !GetAreBoundsEqualInXAndY(this.imageAccessorBounds, this.InternalViewer.ImageAccessorBounds))
                        {
                                // Runs before the snapshot is replaced. It reads the bounds from
                                // the view model, not from the snapshot.
                                this.OnImageAccessorBoundsChanged();
                                this.imageAccessorBounds = this.InternalViewer.ImageAccessorBounds.Clone();
                        }
                }

                /// <summary>
                /// Compares only StartX, SizeX, StartY and SizeY. Both arguments must be non-null.
                /// </summary>
                private static bool GetAreBoundsEqualInXAndY(SubsetBounds bounds0, SubsetBounds bounds1)
                {
                        if((bounds0.StartX != bounds1.StartX) ||
                                (bounds0.SizeX != bounds1.SizeX) ||
                                (bounds0.StartY != bounds1.StartY) ||
                                (bounds0.SizeY != bounds1.SizeY))
                        {
                                return false;
                        }
                        return true;
                }

                /// <summary>
                /// Initializes the internal <see cref="InternalViewer"/>.
                /// </summary>
                private void InitializeInternalViewer()
                {
                        if(this.InternalViewer != null)
                        {
                                // Mouse moves write into this object afterwards, so the position
                                // is written into the view model's own pixel info. With a null
                                // viewer the previous object is kept.
                                this.pixelPositionInfo = this.InternalViewer.PixelPositionInfo;

                                if(this.InternalViewer.IsNavigatorVisible)
                                {
                                        // Creates the overlay right away when the new viewer
                                        // already wants it shown, since no IsNavigatorVisible
                                        // change will arrive for that state.
                                        this.EnsureNavigationControl();
                                }
                        }
                }


                /// <summary>
                /// Register events for the specified <see cref="ViewerBase"/>.
                /// </summary>
                /// <param name="viewer"></param>
                private void RegisterViewerPropertyChangedEvents(ViewerBase viewer)
                {
                        if(viewer != null)
                        {
                                // Paired with the removal in
                                // UnregisterViewerPropertyChangedEvents. OnLoaded calls both in
                                // turn to avoid a double subscription.
                                viewer.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.OnViewPropertyChanged);
                        }
                }

                /// <summary>
                /// Unregister events for the specified <see cref="ViewerBase"/>.
                /// </summary>
                /// <param name="viewer"></param>
                private void UnregisterViewerPropertyChangedEvents(ViewerBase viewer)
                {
                        if(viewer != null)
                        {
                                viewer.PropertyChanged -= this.OnViewPropertyChanged;
                        }
                }
                
                /// <summary>
                /// Called when the zoom factor has been changed.
                /// </summary>
                /// <param name="oldZoom"></param>
                /// <param name="newZoom"></param>
                private void ZoomChanged(double oldZoom, double newZoom)
                {
                        // Keeps the image point at the viewport centre fixed while zooming. For
                        // example, with offset 100, viewport width 400 and zoom going from 1 to 2,
                        // the centre is (100 + 200) / 1 = 300 image pixels. The new offset is 300
                        // × 2 − 200 = 400. The positive check avoids dividing by zero.
                        if(oldZoom > 0)
                        {
                                double x = (this.scrollViewer.HorizontalOffset + this.scrollViewer.ViewportWidth / 2) / oldZoom;
                                double y = (this.scrollViewer.VerticalOffset + this.scrollViewer.ViewportHeight / 2) / oldZoom;

                                double offsetX = x * newZoom - this.scrollViewer.ViewportWidth / 2;
                                double offsetY = y * newZoom - this.scrollViewer.ViewportHeight / 2;

                                this.scrollViewer.ScrollToHorizontalOffset(offsetX);
                                this.scrollViewer.ScrollToVerticalOffset(offsetY);
                        }

                        // Runs whether or not scrolling happened, so the pane size always follows
                        // the new zoom.
                        this.UpdateImageWidthAndHeight(newZoom);
                }

                /// <summary>
                /// Called when the current image accessor has been changed.
                /// </summary>
                private void OnImageAccessorBoundsChanged()
                {
                        // Uses the cached zoom field, which matches the view model after any Zoom
                        // notification this control has handled.
                        this.UpdateImageWidthAndHeight(this.zoom);
                }

                /// <summary>
                /// Called when the mouse moves inside the image pane.
                /// </summary>
                /// <param name="sender"></param>
                /// <param name="args"></param>
                private void OnMouseMoveImagePane(object sender, MouseEventArgs args)
                {
                        FrameworkElement parent = this.imagePane;
                        // The position is relative to the Image, in zoomed units. Dividing by the
                        // zoom gives image pixels: a pointer at x = 300 with zoom 2 is pixel 150.
                        Point position = Mouse.GetPosition(parent);

                        if(this.InternalViewer == null)
                        {
                                return;
                        }

                        this.pixelPositionInfo.SetX(position.X / this.InternalViewer.Zoom);
                        this.pixelPositionInfo.SetY(position.Y / this.InternalViewer.Zoom);

                        if(this.statusBarPixelPositionX != null)
                        {
                                // The cast truncates toward zero, so pixel 150.9 shows as 150.
                                this.statusBarPixelPositionX.Int32Value = (int)pixelPositionInfo.X;
                        }
                        if(this.statusBarPixelPositionY != null)
                        {
                                this.statusBarPixelPositionY.Int32Value = (int)pixelPositionInfo.Y;
                        }
                }

                /// <summary>
                /// Called when the mouse wheel moves inside the image pane.
                /// </summary>
                /// <param name="sender"></param>
                /// <param name="e"></param>
                private void OnPreviewMouseWheelImagePane(object sender, MouseWheelEventArgs e)
                {
                        if(this.InternalViewer == null)
                        {
                                return;
                        }

                        // Each wheel notch up multiplies the zoom by 1.25 and each notch down
                        // divides it by 1.25 (1.0 becomes 1.25 or 0.8). No limits are applied
                        // here. The view itself changes through OnViewPropertyChanged when the
                        // view model reports Zoom.
                        double zoomRatio = 1.0;
                        double zoom = this.InternalViewer.Zoom;
                        if(e.Delta > 0)
                        {
                                zoomRatio = zoom * 1.25;
                        }
                        else
                        {
                                zoomRatio = zoom / 1.25;
                        }

                        this.InternalViewer.Zoom = zoomRatio;
                        // Marking the preview event handled stops the ScrollViewer from also
                        // scrolling on the same wheel turn.
                        e.Handled = true;
                }

                private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
                {
                        if(this.InternalViewer == null)
                        {
                                return;
                        }

                        var scrollViewer = sender as ScrollViewer;
                        // Returns only when both the height and the width in the event differ from
                        // the ScrollViewer's current extent.
                        if (scrollViewer.ExtentHeight != e.ExtentHeight && scrollViewer.ExtentWidth != e.ExtentWidth)
                        {
                                return;
                        }

                        // The view model's Viewport is written here only for Z-stack documents.
                        if (!this.InternalViewer.ImageDocumentBounds.IsZStack)
                        {
                                return;
                        }

                        // The rectangle is in zoomed scroll units, the same units the arrow-key
                        // handler feeds back into ScrollToHorizontalOffset and
                        // ScrollToVerticalOffset.
                        this.InternalViewer.Viewport = new Rect(e.HorizontalOffset, e.VerticalOffset, e.ViewportWidth, e.ViewportHeight);
                }
                
                /// <summary>
                /// Creates the overlay at most once and never removes it. It goes into the
                /// ScrollViewer's grid cell (row 1, column 1). Because it is added after the
                /// ScrollViewer, the Grid draws it above the image.
                /// </summary>
                private void EnsureNavigationControl()
                {
                        if(this.navigationControl != null)
                        {
                                return;
                        }

                        this.navigationControl = new CutViewNavigationControl();
                        this.navigationControl.Uid = "CutView_CutViewNavigationUid";
                        Grid.SetColumn(this.navigationControl, 1);
                        Grid.SetRow(this.navigationControl, 1);
                        this.mainGrid.Children.Add(this.navigationControl);
                }

                /// <summary>
                /// Uses the larger of SizeX and SizeY for both sides, so 800×600 bounds at zoom 0.5
                /// give a 400×400 pane. Nothing changes when there is no viewer.
                /// </summary>
                private void UpdateImageWidthAndHeight(double zoom)
                {
                        if (this.InternalViewer != null)
                        {
                                var bounds = this.InternalViewer.ImageAccessorBounds;
                                int maxImageSize = Math.Max(bounds.SizeX, bounds.SizeY);
                                this.ImageWidth = maxImageSize * zoom;
                                this.ImageHeight = this.ImageWidth;
                        }
                }


                private void ImagePane_Loaded(object sender, RoutedEventArgs e)
                {
                        if(this.InternalViewer == null)
                        {
                                return;
                        }

                        // The first load always fits the image to the view, and later loads fit
                        // only when IsAutoZoom is set. If the viewer is null on the first load,
                        // the flag stays true for the next one.
                        if(this.isFirstLoad)
                        {
                                this.isFirstLoad = false;
                                this.InternalViewer.FitToView();
                        }
                        else
                        {
                                if(this.InternalViewer.IsAutoZoom)
                                {
                                        this.InternalViewer.FitToView();
                                }
                        }
                }

                private void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
                {
                        // Moves keyboard focus to this control, so keys pressed after using the
                        // menu reach OnPreviewKeyDown.
                        this.Focus();
                }

                private void OnPreviewKeyDown(object sender, KeyEventArgs e)
                {
                        // When a TextBox has focus, arrows and plus/minus are left to the text box
                        // instead of scrolling or zooming.
                        if(Keyboard.FocusedElement is TextBox)
                        {
                                e.Handled = false;
                                return;
                        }

                        ImageCutViewModel viewer = this.InternalViewer;
                        if(viewer == null)
                        {
                                return;
                        }

                        switch(e.Key)
                        {
                                case Key.Left:
                                        // Each arrow key scrolls by 80% of the viewport. For
                                        // example, with Left 400 and Width 500, Left goes to 0 and
                                        // Right goes to 800.
                                        this.scrollViewer.ScrollToHorizontalOffset(viewer.Viewport.Left - 0.8 * viewer.Viewport.Width);
                                        e.Handled = true;
                                        break;
                                case Key.Right:
                                        this.scrollViewer.ScrollToHorizontalOffset(viewer.Viewport.Left + 0.8 * viewer.Viewport.Width);
                                        e.Handled = true;
                                        break;
                                case Key.Up:
                                        this.scrollViewer.ScrollToVerticalOffset(viewer.Viewport.Top - 0.8 * viewer.Viewport.Height);
                                        e.Handled = true;
                                        break;
                                case Key.Down:
                                        this.scrollViewer.ScrollToVerticalOffset(viewer.Viewport.Top + 0.8 * viewer.Viewport.Height);
                                        e.Handled = true;
                                        break;
                                case Key.Add:
                                case Key.OemPlus:
                                        // Both the keypad and main-keyboard keys zoom through the
                                        // view model. Unlike the arrows, these are not marked
                                        // handled, so the key event keeps routing.
                                        viewer.IncreaseZoom();
                                        break;
                                case Key.Subtract:
                                case Key.OemMinus:
                                        viewer.DecreaseZoom();
                                        break;
                                default:
                                        break;
                        }
                }

                #region Fields

                /// <summary>
                /// Null until EnsureNavigationControl first runs.
                /// </summary>
                private CutViewNavigationControl navigationControl;
                /// <summary>
                /// Null without an application context or when the entry is not an IDataSource.
                /// </summary>
                private IDataSource statusBarPixelPositionX;
                private IDataSource statusBarPixelPositionY;
                /// <summary>
                /// Snapshot of the last applied accessor bounds. It is null until the first update,
                /// which forces that update to run.
                /// </summary>
                private SubsetBounds imageAccessorBounds;
                /// <summary>
                /// Set while hidden, cleared by InternalActivateView.
                /// </summary>
                private bool imageAccessorBoundsInvalidated;
                /// <summary>
                /// Represents the pixel position data of the mouse pointer in the associated view.
                /// </summary>
                private PixelPositionInfo pixelPositionInfo = new PixelPositionInfo();
                /// <summary>
                /// The zoom the pane was last sized for. It starts at 1, matching the 1.0 that
                /// OnViewerChanged uses, and ZoomChanged divides by it.
                /// </summary>
                private double zoom = 1;
                /// <summary>
                /// Makes the first successful ImagePane_Loaded fit the image regardless of
                /// IsAutoZoom.
                /// </summary>
                private bool isFirstLoad = true;
                #endregion
        }
}
