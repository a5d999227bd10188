/*
 * Draws a navigator thumbnail for a 2D image view model and keeps a draggable, resizable frame on
 * it in step with the model's viewport, in both directions. The Viewer property binds an
 * Image2dViewModel. Its PropertyChanged and DisplaySetting events drive control sizing, frame
 * placement and redraws, while adorner events on the frame write zoom and viewport origin back to
 * the model. OnRender paints the current plane from a cached VisualBrush, plus neighbouring time
 * points at the sides and stacked slice lines above and below. Mouse hit tests over those areas
 * step T or Z, and the model subscriptions are held only while the control is visible.
 */
using static Zenlelio.Micro.Controls.Util.Adorners;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

using Zenlelio.Micro.CoreControls;

using CyriTix;
using CyriTix.ViewModels;
using CyriTix.View;
using Zenlelio.Micro.Resources;
using Zenlelio.Micro.Resources.Icons;

namespace CyriTix.Controls
{
  /// <summary>
  /// Interaction logic for Image2DViewNavigator.xaml
  /// </summary>
  public partial class Image2DViewNavigator : UserControl
  {
    #region Dependency Property Data
    
    /// <summary>
    /// Holds the image document. The value is read as an ImageDocument both for icon visibility and
    /// for building the neighbouring time-point thumbnails; any other type is ignored by both.
    /// </summary>
    public static readonly DependencyProperty DataProperty =
        DependencyProperty.Register("Data", typeof(Object), typeof(Image2DViewNavigator),
        new UIPropertyMetadata(OnImageDataChanged));

    /// <summary>
    /// A Data change updates only the time-lapse and Z-stack indicator icons; the thumbnail itself
    /// is redrawn through the view model's events.
    /// </summary>
    private static void OnImageDataChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      Image2DViewNavigator thisControl = (Image2DViewNavigator)sender;
      thisControl.UpdateVisibilityOfIcons();
    }

    public object Data
    {
      get { return (object)GetValue(Image2DViewNavigator.DataProperty); }
      set { SetValue(Image2DViewNavigator.DataProperty, value); }
    }

    #endregion

    #region Dependency Property Viewer

    /// <summary>
    /// Only an Image2dViewModel is used; any other value leaves view2d null, and the navigator then
    /// draws nothing and ignores mouse input.
    /// </summary>
    public static readonly DependencyProperty ViewerProperty =
        DependencyProperty.Register("Viewer", typeof(Object), typeof(Image2DViewNavigator),
        new UIPropertyMetadata(OnViewerChanged));

    private static void OnViewerChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      Image2DViewNavigator thisControl = (Image2DViewNavigator)sender;
      
      // unregister property events of the formerly bound view
      if ( thisControl.view2d != null)
      {
        // The previous model is detached first, because its events would otherwise keep resizing
        // and repositioning this navigator after the switch.
        thisControl.view2d.PropertyChanged -= new PropertyChangedEventHandler(thisControl.Viewer_PropertyChanged);
        thisControl.subscribedDisplaySetting.PropertyChanged -= new PropertyChangedEventHandler(thisControl.DisplaySetting_PropertyChanged);
      }

      // assign current view and register property events
      thisControl.view2d = thisControl.Viewer as Image2dViewModel;

      if (thisControl.view2d != null)
      {
        thisControl.view2d.PropertyChanged += new PropertyChangedEventHandler(thisControl.Viewer_PropertyChanged);
        thisControl.view2d.DisplaySetting.PropertyChanged += new PropertyChangedEventHandler(thisControl.DisplaySetting_PropertyChanged);
        thisControl.subscribedDisplaySetting = thisControl.view2d.DisplaySetting;
      }

      // While hidden, setup waits: OnIsVisibleChanged calls Activate once the control becomes
      // visible, which subscribes again and lays everything out.
      if (! thisControl.IsVisible || thisControl.view2d == null)
        return;

      // trigger update of navigator
      thisControl.view2d.RaisePropertyChanged("CurrentImageAccessor");
      // Raising these three names on the model funnels through Viewer_PropertyChanged.
      // CurrentImageAccessor marks the cached brushes stale and places the Z arrows,
      // ImageDocumentBounds resizes the control, and Viewport places the frame, so the new model
      // shows at once.
      thisControl.view2d.RaisePropertyChanged("ImageDocumentBounds");
      thisControl.view2d.RaisePropertyChanged("Viewport");
    }

    public object Viewer
    {
      get { return (object)GetValue(Image2DViewNavigator.ViewerProperty); }
      set { SetValue(Image2DViewNavigator.ViewerProperty, value); }
    }

    #endregion
    
    #region Dependency Property ModificationId
    /// <summary>
    /// Any change of this number forces a redraw; the cached brushes are reused, since
    /// currentImageChanged is left as it was.
    /// </summary>
    public static readonly DependencyProperty ModificationIdProperty =
    DependencyProperty.Register("ModificationId", typeof(int), typeof(Image2DViewNavigator),
        new UIPropertyMetadata(OnModificationIdChanged));

    private static void OnModificationIdChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      Image2DViewNavigator thisControl = (Image2DViewNavigator)sender;
      thisControl.InvalidateVisual();
    }

    public int ModificationId
    {
      get { return (int)GetValue(Image2DViewNavigator.ModificationIdProperty); }
      set { SetValue(Image2DViewNavigator.ModificationIdProperty, value); }
    }

    #endregion
    #region Dependency Property FrameBrush

    /// <summary>
    /// Stroke of the viewport frame. It is copied onto the rectangle once in BuildRectangle, and
    /// OnRender puts back the default if the value is null.
    /// </summary>
    public static readonly DependencyProperty FrameBrushProperty =
        DependencyProperty.Register("FrameBrush", typeof(Brush), typeof(Image2DViewNavigator),
        new UIPropertyMetadata(Brushes.Blue));

    public Brush FrameBrush
    {
      get { return (Brush)GetValue(Image2DViewNavigator.FrameBrushProperty); }
      set { SetValue(Image2DViewNavigator.FrameBrushProperty, value); }
    }

    #endregion
    #region Dependency Property HighlightSlideBrush

    /// <summary>
    /// Outline and slice-line colour for the time-point slide or the slice side that the mouse is
    /// over.
    /// </summary>
    public static readonly DependencyProperty HighlightSlideBrushProperty =
        DependencyProperty.Register("HighlightSlideBrush", typeof(Brush), typeof(Image2DViewNavigator),
        new UIPropertyMetadata(Brushes.White));

    public Brush HighlightSlideBrush
    {
      get { return (Brush)GetValue(Image2DViewNavigator.HighlightSlideBrushProperty); }
      set { SetValue(Image2DViewNavigator.HighlightSlideBrushProperty, value); }
    }

    #endregion
    #region Dependency Property SlideBrush

    /// <summary>
    /// Outline of the thumbnail and the neighbouring slides. Clones of it at reduced opacity fill
    /// the empty slide placeholders and the Z-stack shadow.
    /// </summary>
    public static readonly DependencyProperty SlideBrushProperty =
        DependencyProperty.Register("SlideBrush", typeof(Brush), typeof(Image2DViewNavigator),
        new UIPropertyMetadata(Brushes.LightGray));

    public Brush SlideBrush
    {
      get { return (Brush)GetValue(Image2DViewNavigator.SlideBrushProperty); }
      set { SetValue(Image2DViewNavigator.SlideBrushProperty, value); }
    }

    #endregion
    #region Dependency Property EasyTouchMode

    /// <summary>
    /// Switches to a fixed 200 by 150 thumbnail, hides the indicator icons and lets the frame be
    /// placed even when the viewport exceeds the document. There is no change callback, so a change
    /// takes effect with the next size or viewport update.
    /// </summary>
    public static readonly DependencyProperty EasyTouchModeProperty =
        DependencyProperty.Register("EasyTouchMode", typeof(bool), typeof(Image2DViewNavigator),
        new UIPropertyMetadata(false));

    public bool EasyTouchMode
    {
      get { return (bool)GetValue(Image2DViewNavigator.EasyTouchModeProperty); }
      set { SetValue(Image2DViewNavigator.EasyTouchModeProperty, value); }
    }

    #endregion

    #region Dependency Property IsZoomEnabled

    /// <summary>
    /// Adds or removes the eight resizing adorners. While this is false the frame can only be
    /// moved, not resized; the moving adorner stays either way.
    /// </summary>
    public static readonly DependencyProperty IsZoomEnabledProperty =
        DependencyProperty.Register("IsZoomEnabled", typeof(bool), typeof(Image2DViewNavigator),
        new UIPropertyMetadata(true, OnIsZoomEnabledChanged));

    private static void OnIsZoomEnabledChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      Image2DViewNavigator thisControl = (Image2DViewNavigator)sender;

      if (thisControl.IsZoomEnabled)
      {
        thisControl.AddResizingAdornersToAdornerLayer();
      }
      else
      {
        thisControl.RemoveResizingAdornersFromAdornerLayer();
      }
    }

    public bool IsZoomEnabled
    {
      get { return (bool)GetValue(Image2DViewNavigator.IsZoomEnabledProperty); }
      set { SetValue(Image2DViewNavigator.IsZoomEnabledProperty, value); }
    }

    #endregion

    #region Members

    /// <summary>
    /// Layer of the AdornerDecorator around canvas; when the lookup finds none, no adorners are
    /// shown.
    /// </summary>
    private AdornerLayer rectangleAdornerLayer = null;

    /// <summary>
    /// Eight handles, four corners and four edges, all on the frame rectangle; each reports
    /// SizeChanged to OnRectangleSizeChanged.
    /// </summary>
    private ResizingAdorner resizingAdornerBottomRight;
    private ResizingAdorner resizingAdornerTopRight;
    private ResizingAdorner resizingAdornerTopLeft;
    private ResizingAdorner resizingAdornerBottomLeft;
    private ResizingAdorner resizingAdornerTop;
    private ResizingAdorner resizingAdornerBottom;
    private ResizingAdorner resizingAdornerLeft;
    private ResizingAdorner resizingAdornerRight;

    /// <summary>
    /// Drags the frame and reports PositionChanged to OnRectanglePositionChanged; clicks outside
    /// the frame also move it through this adorner.
    /// </summary>
    private MovingAdorner movingAdorner;
    /// <summary>
    /// The viewport frame, in canvas coordinates whose origin is the thumbnail's top-left corner.
    /// </summary>
    private Rectangle rectangle;

    /// <summary>
    /// Marker shown centred on the frame when the frame is narrower or lower than 6 pixels.
    /// </summary>
    private Position positionIcon = null; 

    /// <summary>
    /// Size of the whole control, returned by MeasureOverride and used to centre the thumbnail;
    /// recomputed in OnImageSizeChanged.
    /// </summary>
    private double controlWidth = 187d;
    private double controlHeight = 187d;
    private double maxControlLength = 187d;

    /// <summary>
    /// Thumbnail size in pixels; frame coordinates scale between this size and the image accessor
    /// bounds.
    /// </summary>
    private double imageWidth = (double)87;
    private double imageHeight = (double)87;

    /// <summary>
    /// Hover state of the four hit areas, set in OnMouseMove. It selects the highlight brush in
    /// OnRender and decides what a click or wheel turn does.
    /// </summary>
    private Boolean mouseOverPreviousZStackSlice;
    private Boolean mouseOverNextZStackSlice;
    private Boolean mouseOverPreviousTimeSeriesItem;
    private Boolean mouseOverNextTimeSeriesItem;

    /// <summary>
    /// Typed copy of Viewer: the model whose events this control subscribes to.
    /// </summary>
    private Image2dViewModel view2d;

    /// <summary>
    /// Display setting that DisplaySetting_PropertyChanged was last subscribed to.
    /// </summary>
    private DisplaySetting subscribedDisplaySetting;

    /// <summary>
    /// Set when display settings or the current image change; OnRender then rebuilds the three
    /// brushes and clears it.
    /// </summary>
    private Boolean currentImageChanged;

    /// <summary>
    /// True while an adorner holds mouse capture, so dragging the frame does not change the hover
    /// state.
    /// </summary>
    private Boolean mouseMoveLock;

    /// <summary>
    /// Cached thumbnails of the current, previous and next time points. Rebuilding them calls
    /// GetVisual, so redraws without an image change reuse them.
    /// </summary>
    private VisualBrush currentImageBrush;
    private VisualBrush previousImageBrush;
    private VisualBrush nextImageBrush;

    #endregion

    /// <summary>
    /// BuildRectangle must run after InitializeComponent, because it fills the canvas created
    /// there.
    /// </summary>
    public Image2DViewNavigator()
    {
      this.InitializeComponent();
      this.BuildRectangle();
    }

    #region Base Class Overrides

    /// <summary>
    /// Returns the computed control size whatever the constraint, so the layout size follows
    /// OnImageSizeChanged.
    /// </summary>
    protected override Size MeasureOverride(Size constraint)
    {
      return new Size(controlWidth, controlHeight);
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
      if (! this.IsVisible)
        return;

      if (view2d == null)
        return;

      // Thumbnail zoom is scaled from the accessor's X size. The Z and T counts come from the
      // whole document, because the neighbours are taken from the document.
      int imageSizeX = view2d.ImageAccessorBounds.SizeX;
      int imageSizeZ = view2d.ImageDocumentBounds.SizeZ;
      int imageSizeT = view2d.ImageDocumentBounds.SizeT;
      
      // The thumbnail is centred in the control; for example, a control 187 wide with a thumbnail
      // 87 wide gives left 50.
      double top = (controlHeight - imageHeight) / 2;
      double left = (controlWidth - imageWidth) / 2;

      // Null brushes are replaced with the defaults, so the pens and fills below always get a
      // brush.
      if (FrameBrush == null)
        FrameBrush = Brushes.Blue;
      if (HighlightSlideBrush == null)
        HighlightSlideBrush = Brushes.White;
      if (SlideBrush == null)
        SlideBrush = Brushes.LightGray;

      // Render image
      DisplaySetting displaySetting = view2d.DisplaySetting;

      // A viewer plugin may supply its own accessor for the same bounds; see
      // GetRenderImageAccessor.
      ImageAccessor renderImageAccessor = this.GetRenderImageAccessor();

      if (renderImageAccessor == null)
        return;

      Rect renderRect = new Rect(left, top, imageWidth, imageHeight);

      // Zoom maps image pixels to thumbnail pixels, for example 87 / 2000 = 0.0435. The visual is
      // forced to the thumbnail size and wrapped in a brush, so later redraws only paint the
      // brush. If GetVisual returns null, the previous brush is kept.
      if (currentImageChanged || currentImageBrush == null)
      {
        double zoom = imageWidth / (double)imageSizeX;

        Visual visual = renderImageAccessor.GetVisual(null, displaySetting, zoom);

        if (visual != null)
        {
          FrameworkElement element = visual as FrameworkElement;
          element.Width = imageWidth;
          element.Height = imageHeight;
          currentImageBrush = new VisualBrush(visual);
          currentImageBrush.AutoLayoutContent = true;
        }
      }

      // Drawn even when the brush is null, in which case only the outline appears.
      drawingContext.DrawRectangle(
        this.currentImageBrush,
        new Pen(this.SlideBrush, 1d),
        renderRect);

      // Render time series
      if (imageSizeT > 1)
      {
        // Full control extent around the canvas; the clip keeps the neighbour slides 1 pixel
        // inside each edge. With left 50 and canvas width 87, the previous slide at x = 50 - 87 -
        // 18 = -55 shows only from 1 to 32, and the next slide at 155 is cut at 186.
        double canvasFullWidth = 2 * left + this.canvas.Width;
        double canvasFullHeight = 2 * top + this.canvas.Height;
        double gapBetweenSlices = 18;

        Rect slackClipRect = new Rect(1, 1, canvasFullWidth-2, canvasFullHeight - 2);
        RectangleGeometry slackClipRgeometry = new RectangleGeometry(slackClipRect);

        ImageDocument doc = null;
        if (Data != null)
          doc = Data as ImageDocument;

        drawingContext.PushClip(slackClipRgeometry);

        Rect previousRenderRect = new Rect(left - imageWidth - gapBetweenSlices, top, imageWidth, imageHeight);
        // The neighbouring time points keep the viewer's Z, so stepping in time shows the same
        // focal plane.
        int viewerT = view2d.ViewAspect.T;
        int viewerZ = view2d.ViewAspect.Z;
        // With no document, or at the first time point, a faint placeholder is drawn instead of a
        // previous slide.
        if (doc != null && doc.Bounds != null && viewerT != doc.Bounds.StartT)
        {
          if (currentImageChanged || previousImageBrush == null)
          {
            // A single-plane subset of the document bounds, at T - 1 and the current Z.
            SubsetBounds previousBounds = doc.Bounds.Clone();
            previousBounds.SetSize(ImageDimension.T, 1);
            previousBounds.SetStart(ImageDimension.T, viewerT - 1);
            previousBounds.SetSize(ImageDimension.Z, 1);
            previousBounds.SetStart(ImageDimension.Z, viewerZ);
            ImageAccessor previousRenderImageAccessor = doc.CreateAccessor(previousBounds);
           
            if (previousRenderImageAccessor != null)
            {
              double zoom = imageWidth / (double)imageSizeX;

              Visual visual2 = previousRenderImageAccessor.GetVisual(null, displaySetting, zoom);
              if (visual2 != null)
              {
                FrameworkElement element = visual2 as FrameworkElement;
                element.Width = imageWidth;
                element.Height = imageHeight;
                previousImageBrush = new VisualBrush(visual2);
                previousImageBrush.AutoLayoutContent = true;
              }
            }
          }

          // The slide is highlighted while hovered, so the user sees which time point a click will
          // step to.
          Pen slidePen = new Pen(SlideBrush, 1d);
          if (mouseOverPreviousTimeSeriesItem)
            slidePen.Brush = HighlightSlideBrush;

          drawingContext.DrawRectangle(previousImageBrush, slidePen, previousRenderRect);
        }
        else
        {
          // Cloned so that the 5% opacity does not change the shared SlideBrush.
          Brush emptySlideBrush = SlideBrush.Clone();
          emptySlideBrush.Opacity = 0.05d;
          drawingContext.DrawRectangle(emptySlideBrush, null, previousRenderRect);
        }

        Rect nextRenderRect = new Rect(left + imageWidth + gapBetweenSlices, top, imageWidth, imageHeight);

        // The last time point is StartT + SizeT - 1; for example, StartT 0 and SizeT 5 leave no
        // next slide at T 4.
        if (doc != null && doc.Bounds != null && viewerT != (doc.Bounds.StartT + imageSizeT -1))
        {
          if (currentImageChanged || nextImageBrush == null)
          {
            SubsetBounds nextBounds = doc.Bounds.Clone();
            nextBounds.SetSize(ImageDimension.T, 1);
            nextBounds.SetStart(ImageDimension.T, viewerT + 1);
            nextBounds.SetSize(ImageDimension.Z, 1);
            nextBounds.SetStart(ImageDimension.Z, viewerZ);
            ImageAccessor nextRenderImageAccessor = doc.CreateAccessor(nextBounds);
           
            if (nextRenderImageAccessor != null)
            {
              double zoom = imageWidth / (double)imageSizeX;

              Visual visual2 = nextRenderImageAccessor.GetVisual(null, displaySetting, zoom);
              if (visual2 != null)
              {
                FrameworkElement element = visual2 as FrameworkElement;
                element.Width = imageWidth;
                element.Height = imageHeight;
                nextImageBrush = new VisualBrush(visual2);
                nextImageBrush.AutoLayoutContent = true;
              }
            }
          }

          Pen slidePen = new Pen(SlideBrush, 1d);
          if (mouseOverNextTimeSeriesItem)
            slidePen.Brush = HighlightSlideBrush;

          drawingContext.DrawRectangle(nextImageBrush, slidePen, nextRenderRect);
        }
        else
        {
          Brush emptySlideBrush = SlideBrush.Clone();
          emptySlideBrush.Opacity = 0.05d;
          drawingContext.DrawRectangle(emptySlideBrush, null, nextRenderRect);
        }

        // Pops the clip pushed before the slides.
        drawingContext.Pop();
      }

      // Render Z-Stack
      if (imageSizeZ > 1)
      {
        // The shadow parallelograms are drawn first, then the slice lines on top of them.
        DrawZSliceShadow(drawingContext, SlideBrush);
        UpdateZSliceIconsAndIndicationLines(drawingContext, SlideBrush, HighlightSlideBrush);
      }

      // Reached only after a full draw, so the early returns above leave the flag set and the
      // brushes are rebuilt on the next render.
      currentImageChanged = false;
    }
    
    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
      // The click is taken in canvas coordinates, matching the frame's Canvas.Left and Canvas.Top.
      Point mousePos = e.GetPosition(this.canvas);
      
      double cursorLeft = Canvas.GetLeft(this.rectangle);
      double cursorTop = Canvas.GetTop(this.rectangle);

      if (mousePos.X >= 0 && mousePos.X <= this.canvas.Width && mousePos.Y >= 0 && mousePos.Y <= this.canvas.Height)
      {
        // Clicks inside the frame are left to the moving adorner.
        if (mousePos.X >= cursorLeft && mousePos.X <= cursorLeft + this.rectangle.Width &&
            mousePos.Y >= cursorTop && mousePos.Y <= cursorTop + this.rectangle.Height)
          return;

        // Shift from the frame's corner that would centre it on the click: a frame at 40 with
        // width 32 and a click at 100 give 100 - 40 - 16 = 44.
        double newPositionX = mousePos.X - cursorLeft - this.rectangle.Width / 2;
        double newPositionY = mousePos.Y - cursorTop - this.rectangle.Height / 2;

        this.movingAdorner.SetNewPosition(newPositionX, newPositionY);
      }
    }

    protected override void OnMouseWheel(MouseWheelEventArgs e)
    {
      if (view2d == null)
        return;

      SubsetBounds bounds = view2d.ImageDocumentBounds;

      if (mouseOverPreviousTimeSeriesItem || mouseOverNextTimeSeriesItem)
      {
        // Integer division by 120, the usual delta per notch: one notch moves one time point and
        // two notches move two, while smaller deltas round to zero. The result is clamped to the
        // document's T range, and the direction follows the wheel whichever slide is hovered.
        int tNew = Math.Max(view2d.ViewAspect.T + e.Delta/120, bounds.StartT);
        tNew = Math.Min(tNew, bounds.StartT + bounds.SizeT - 1);
        view2d.ViewAspect.T = tNew;
        this.ArrangeArrowIcons();
        return;
      }
      else if (mouseOverPreviousZStackSlice || mouseOverNextZStackSlice)
      {
        // Same stepping and clamping for Z, against the document's Z range.
        int zNew = Math.Max(view2d.ViewAspect.Z + e.Delta/120, bounds.StartZ);
        zNew = Math.Min(zNew, bounds.StartZ + bounds.SizeZ - 1);
        view2d.ViewAspect.Z = zNew;
        this.ArrangeArrowIcons();
        return;
      }
      else if (e.Delta > 0)
      {
        // Away from the slides, the wheel zooms the main view in the model's own steps.
        view2d.IncreaseZoom();
      }
      else
      {
        view2d.DecreaseZoom();
      }
    }

    protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
    {
      if (view2d == null)
        return;

      int viewerT = view2d.ViewAspect.T;
      int imageStartT = view2d.ImageDocumentBounds.StartT;
      int imageSizeT = view2d.ImageDocumentBounds.SizeT;
      int viewerZ = view2d.ViewAspect.Z;
      int imageStartZ = view2d.ImageDocumentBounds.StartZ;
      int imageSizeZ = view2d.ImageDocumentBounds.SizeZ;

      // Each hovered side steps one place in its direction, only within the document range, and
      // the arrows then move to the new slice counts.
      if (this.mouseOverPreviousTimeSeriesItem && viewerT > imageStartT)
      {
        view2d.ViewAspect.T = viewerT - 1;
        this.ArrangeArrowIcons();
      }

      if (this.mouseOverNextTimeSeriesItem && viewerT < (imageStartT + imageSizeT - 1))
      { 
        view2d.ViewAspect.T = viewerT + 1;
        this.ArrangeArrowIcons();
      }

      if (this.mouseOverPreviousZStackSlice && viewerZ > imageStartZ)
      {
        view2d.ViewAspect.Z = viewerZ - 1;
        this.ArrangeArrowIcons();
      }

      if (this.mouseOverNextZStackSlice && viewerZ < (imageStartZ + imageSizeZ - 1))
      {
        view2d.ViewAspect.Z = viewerZ + 1;
        this.ArrangeArrowIcons();
      }
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
      // While the frame is being dragged or resized, the hover state stays frozen.
      if (mouseMoveLock || view2d == null)
        return;

      #region Z-Slice Icons
      if (view2d.ImageDocumentBounds.IsZStack)
      {
        double left = (controlWidth - imageWidth) / 2;
        double top = (controlHeight - imageHeight) / 2;
        Point pos = e.GetPosition(this);

        // Lower band, 28 pixels high below the thumbnail, matching the slanted shadow from
        // DrawZSliceShadow. Its side edges run at 45 degrees, so X + Y is constant along them, and
        // the test keeps X + Y between left + top + imageHeight and that value plus imageWidth.
        double slideHeight = 28;
        if ((pos.Y >= top + imageHeight && pos.Y <= top + imageHeight + slideHeight) &&
            (pos.X + pos.Y >= left + top + imageHeight && pos.X + pos.Y <= left + top + imageHeight + imageWidth))
        {
          // State changes only when the boundary is crossed, so the arrow toggle and the redraw
          // happen once per entry or exit.
          if (!mouseOverPreviousZStackSlice)
          {
            mouseOverPreviousZStackSlice = true;
            this.zArrowOutIcon.Visibility = Visibility.Visible;
            this.InvalidateVisual();
          }
        }
        else
        {
          if (mouseOverPreviousZStackSlice)
          {
            mouseOverPreviousZStackSlice = false;
            this.zArrowOutIcon.Visibility = Visibility.Collapsed;
            this.InvalidateVisual();
          }
        }
       
        // Upper band above the thumbnail: the mirrored parallelogram slanting up and right, which
        // steps to the next slice.
        if ((pos.Y >= top - slideHeight && pos.Y <= top) &&
            (pos.X + pos.Y >= left + top && pos.X + pos.Y <= left + top + imageWidth))
        {
          if (!mouseOverNextZStackSlice)
          {
            this.mouseOverNextZStackSlice = true;
            this.zArrowInIcon.Visibility = Visibility.Visible;
            this.InvalidateVisual();
          }
        }
        else
        {
          if (mouseOverNextZStackSlice)
          {
            mouseOverNextZStackSlice = false;
            this.zArrowInIcon.Visibility = Visibility.Collapsed;
            this.InvalidateVisual();
          }
        }
      }
      #endregion

      #region Time-Lapse Icons
      if (view2d.ImageDocumentBounds.IsTimeLapse)
      {
        double top = (controlHeight - imageHeight) / 2;
        double left = (controlWidth - imageWidth) / 2;
        // The previous-slide area ends before the 18-pixel gap; with left 50 it spans x just above
        // 2 up to 32, the visible part of the clipped slide.
        double slideWidth = 18;
        Point pos = e.GetPosition(this);

        if ((pos.X <= left - slideWidth && pos.X > 2) &&
            (pos.Y >= top && pos.Y <= top + imageHeight))
        {
          if (!mouseOverPreviousTimeSeriesItem)
          {
            mouseOverPreviousTimeSeriesItem = true;
            this.InvalidateVisual();
          }
        }
        else
        {
          if (mouseOverPreviousTimeSeriesItem)
          {
            mouseOverPreviousTimeSeriesItem = false;
            this.InvalidateVisual();
          }
        }

        // The next-slide area starts after the gap and ends 2 pixels short of the control's right
        // edge.
        if ((pos.X >= left + imageWidth + slideWidth && pos.X < controlWidth - 2) &&
            (pos.Y >= top && pos.Y <= top + imageHeight))
        {
          if (!mouseOverNextTimeSeriesItem)
          {
            mouseOverNextTimeSeriesItem = true;
            this.InvalidateVisual();
          }
        }
        else
        {
          if (mouseOverNextTimeSeriesItem)
          {
            mouseOverNextTimeSeriesItem = false;
            this.InvalidateVisual();
          }
        }
      }
      #endregion Time-Lapse Icons
    }

    #endregion

    #region Event Handling

    /// <summary>
    /// Uses the model's current accessor unless the viewer plugin returns a replacement for the
    /// same bounds; a null from the plugin keeps the model's accessor.
    /// </summary>
    private ImageAccessor GetRenderImageAccessor()
    {
      if (this.view2d == null)
        return null;

      ImageAccessor renderImageAccessor = this.view2d.CurrentImageAccessor;                    
      ViewerPlugin viewerPlugin = this.view2d.ViewerPlugin as ViewerPlugin;

      if (viewerPlugin != null && renderImageAccessor != null)
      {
        ImageAccessor viewRenderImageAccessor = viewerPlugin.GetRenderImageAccessor(renderImageAccessor.Bounds);

        if (viewRenderImageAccessor != null)
          renderImageAccessor = viewRenderImageAccessor;
      }

      return renderImageAccessor;
    }

    /// <summary>
    /// Any display-setting change except one named CurrentImageAccessor marks the brushes stale and
    /// redraws. While the flag is already set, further changes before the next render add nothing.
    /// </summary>
    private void DisplaySetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (!this.IsVisible)
        return;

      if (e.PropertyName != "CurrentImageAccessor" && !this.currentImageChanged)
      {
        this.currentImageChanged = true;
        this.InvalidateVisual();
      }
    }

    /// <summary>
    /// Dispatches on the changed property name; names not listed are ignored.
    /// </summary>
    private void Viewer_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (!this.IsVisible)
        return;

      Image2dViewModel viewer = (Image2dViewModel)sender;

      if (viewer != null)
      {
        if (e.PropertyName == "DisplaySetting" || e.PropertyName == "Dimensions")
        {
          // A new DisplaySetting object needs its own subscription, so that its later changes
          // still reach this control.
          if (this.subscribedDisplaySetting != null)
            this.subscribedDisplaySetting.PropertyChanged -= new PropertyChangedEventHandler(DisplaySetting_PropertyChanged);
          viewer.DisplaySetting.PropertyChanged -= new PropertyChangedEventHandler(DisplaySetting_PropertyChanged);
          viewer.DisplaySetting.PropertyChanged += new PropertyChangedEventHandler(DisplaySetting_PropertyChanged);
          this.subscribedDisplaySetting = viewer.DisplaySetting;
          this.currentImageChanged = true;
        }
        else if (e.PropertyName == "CurrentImageAccessor")
        {
          // The new current image gets its brushes rebuilt on the next render, and the Z arrows
          // move to the new slice position.
          this.currentImageChanged = true;
          this.ArrangeArrowIcons();
        }
        else if (e.PropertyName == "ImageDocumentBounds")
          this.OnImageSizeChanged(viewer);
        else if (e.PropertyName == "ImageAccessorBounds")
        {
          // Accessor bounds change both the thumbnail size and the frame mapping, so the size is
          // set first, then the frame.
          this.OnImageSizeChanged(viewer);
          this.SetRectanglePositionAndSizeFromViewport(viewer);
        }
        else if (e.PropertyName == "Viewport")
          this.SetRectanglePositionAndSizeFromViewport(viewer);
      }
    }

    private void OnImageSizeChanged(Image2dViewModel viewer)
    {
      if (viewer == null)
        return;

      // Length of the thumbnail's longer side: 160 for plain images, 120 for Z stacks and 87 for
      // time-lapse. Time-lapse wins when both apply, leaving room for the side slides.
      double maxSide = 160d;

      if (viewer.ImageDocumentBounds.IsZStack)
      {
        maxSide = 120d;
      }
      if (viewer.ImageDocumentBounds.IsTimeLapse)
      {
        maxSide = 87d;
      }

      double imageSizeX = (double)viewer.ImageAccessorBounds.SizeX;
      double imageSizeY = (double)viewer.ImageAccessorBounds.SizeY;
      // Scaling by the longer side keeps the aspect ratio, with each side at least 10% of maxSide.
      // A 2000 by 1000 image without a stack gives width 160, height 80, control width 187 and
      // control height 90. A 500 by 1000 image gives width 80, height 160, control width 187 * 0.6
      // = 112.2 and control height 170.
      double imageScaleFactor = Math.Max(imageSizeX, imageSizeY);

      if (imageScaleFactor > 0)
      {
        this.imageWidth = maxSide * Math.Max(imageSizeX / imageScaleFactor, 0.1);
        this.imageHeight = maxSide * Math.Max(imageSizeY / imageScaleFactor, 0.1);

        this.controlWidth = this.maxControlLength * Math.Max(Math.Min(imageSizeX / imageScaleFactor + 0.1, 1), 0.6);
        this.controlHeight = this.imageHeight + 10;

        // Extra height for the slice lines and bands above and below the thumbnail.
        if (viewer.ImageDocumentBounds.IsZStack)
          controlHeight += 50;

        // Touch mode replaces all four sizes with fixed values.
        if (this.EasyTouchMode)
        {
          this.controlHeight = 150;
          this.controlWidth = 200;
          this.imageHeight = 150;
          this.imageWidth = 200;
        }

        // Width and Height are set directly as well; MeasureOverride returns the same values.
        this.Width = this.controlWidth;
        this.Height = this.controlHeight;
      }

      // Runs even when the accessor is empty, so icons and canvas follow the earlier sizes.
      this.ArrangeControl();
    }

    private void SetRectanglePositionAndSizeFromViewport(Image2dViewModel viewer)
    {
      if (viewer == null)
        return;

      // Nothing is placed when the accessor is empty or the viewport is larger than the document,
      // unless touch mode is on.
      if (viewer.ImageAccessorBounds.SizeX <= 0 || viewer.ImageAccessorBounds.SizeY <= 0 ||
        viewer.Viewport.Width > viewer.ImageDocumentBounds.SizeX ||
        viewer.Viewport.Height > viewer.ImageDocumentBounds.SizeY)
      {
        if (!this.EasyTouchMode)
          return;
      }

      // Touch mode still skips when both document sizes are zero or less.
      if (this.EasyTouchMode && viewer.ImageDocumentBounds.SizeX <= 0 && viewer.ImageDocumentBounds.SizeY <= 0)
        return;

      double sizeX = (double)viewer.ImageAccessorBounds.SizeX;
      double sizeY = (double)viewer.ImageAccessorBounds.SizeY;

      if (sizeX > 0 && sizeY > 0)
      {
        // Image coordinates relative to the accessor start map linearly onto the thumbnail. With
        // an accessor of 2000 pixels, a thumbnail 160 wide, and a viewport at left 500 with width
        // 400, the frame gets left 40 and width 32.
        double left = this.imageWidth * (viewer.Viewport.Left - viewer.ImageAccessorBounds.StartX) / sizeX;
        double top = this.imageHeight * (viewer.Viewport.Top - viewer.ImageAccessorBounds.StartY) / sizeY;
        double width = this.imageWidth * viewer.Viewport.Width / sizeX;
        double height = this.imageHeight * viewer.Viewport.Height / sizeY;

        Canvas.SetLeft(this.rectangle, left);
        Canvas.SetTop(this.rectangle, top);

        double iconSize = 6.0;

        // Below 6 pixels the marker is centred on the frame; with width 4 and a 16-pixel marker,
        // its left is left + 0.5 * (4 - 16) = left - 6.
        if (width < iconSize || height < iconSize)
        {
          Canvas.SetLeft(this.positionIcon, left + 0.5 * (width - this.positionIcon.Width));
          Canvas.SetTop(this.positionIcon, top + 0.5 * (height - this.positionIcon.Height));

          this.positionIcon.Visibility = Visibility.Visible;
        }
        else
          this.positionIcon.Visibility = Visibility.Collapsed;

        // The frame never shrinks below 2 pixels either way; the marker above used the unclamped
        // size.
        iconSize = 2.0;

        if (width < iconSize)
          width = iconSize;
        if (height < iconSize)
          height = iconSize;


        // adjust max size of rectangle
        if (this.EasyTouchMode)
        {
          // In touch mode the frame is capped 2 pixels inside the canvas; otherwise it is capped
          // at the canvas size.
          this.rectangle.MaxWidth = this.canvas.Width - 2.0;
          this.rectangle.MaxHeight = this.canvas.Height - 2.0;
        }
        else
        {
          this.rectangle.MaxWidth = this.canvas.Width;
          this.rectangle.MaxHeight = this.canvas.Height;
        }

        this.rectangle.Width = width;
        this.rectangle.Height = height;
      }

      // The edge thumbs follow the new frame size; the corner adorners are not adjusted here.
      this.resizingAdornerTop.AdjustThumbSize();
      this.resizingAdornerBottom.AdjustThumbSize();
      this.resizingAdornerLeft.AdjustThumbSize();
      this.resizingAdornerRight.AdjustThumbSize();
    }

    #endregion

    #region Graphical Arrangement

    /// <summary>
    /// Icons first, then canvas; both read the sizes set by OnImageSizeChanged.
    /// </summary>
    private void ArrangeControl()
    {
      this.ArrangeIcons();
      this.EnsureCanvasSize();
    }

    private void EnsureCanvasSize()
    {
      // Nothing to do when the canvas already matches the thumbnail.
      if (canvas.Width == imageWidth && canvas.Height == imageHeight)
      {
        return;
      }
      // In touch mode the thumbnail is forced to 200 by 150, and the canvas is one pixel smaller
      // each way.
      if (this.EasyTouchMode)
      {
        if (this.imageWidth != 200d || this.imageHeight != 150d)
        {
          this.imageWidth = 200;
          this.imageHeight = 150;
        }
              
        this.canvas.Width = this.imageWidth - 1;
        this.canvas.Height = this.imageHeight - 1;
      }
      else
      {
        this.canvas.Width = this.imageWidth;
        this.canvas.Height = this.imageHeight;
      }
      // The frame cannot grow past the canvas.
      this.rectangle.MaxWidth = this.canvas.Width;
      this.rectangle.MaxHeight = this.canvas.Height;

      double top = (this.controlHeight - this.imageHeight) / 2;
      double left = (this.controlWidth - this.imageWidth) / 2;

      // Canvas and adorner grid share the same origin, so the adorners sit over the frame.
      Canvas.SetLeft(this.canvas, left);
      Canvas.SetTop(this.canvas, top);

      Canvas.SetLeft(this.adornerGrid, left);
      Canvas.SetTop(this.adornerGrid, top);

      this.resizingAdornerTop.AdjustThumbSize();
      this.resizingAdornerBottom.AdjustThumbSize();
      this.resizingAdornerLeft.AdjustThumbSize();
      this.resizingAdornerRight.AdjustThumbSize();
    }

    private void ArrangeIcons()
    {
      double top = (this.controlHeight - this.imageHeight)/2;
      double left = (this.controlWidth - this.imageWidth)/2;

      Size iconSize = new Size(14, 8);

      // Time-series icon at the top-right corner above the thumbnail; Z-stack icon above its left
      // edge.
      Canvas.SetLeft(this.timeSeriesIcon, controlWidth - iconSize.Width - 4);
      Canvas.SetTop(this.timeSeriesIcon, top - iconSize.Height - 4);

      Canvas.SetLeft(this.zStackIcon, left);
      Canvas.SetTop(this.zStackIcon, top - iconSize.Height - 16);

      this.ArrangeArrowIcons();

      // Hidden rather than Collapsed: UpdateVisibilityOfIcons only shows icons that are Collapsed,
      // so these two stay out of sight on later Data changes.
      if (this.EasyTouchMode)
      {
        this.zArrowInIcon.Visibility = Visibility.Hidden;
        this.zArrowOutIcon.Visibility = Visibility.Hidden;
        this.zStackIcon.Visibility = Visibility.Hidden;
        this.timeSeriesIcon.Visibility = Visibility.Hidden;
      }

      
    }

    private void ArrangeArrowIcons()
    {
      if (this.view2d == null || !this.view2d.ImageDocumentBounds.IsZStack)
        return;

      double top = (controlHeight - imageHeight) / 2;
      // Counts of slices below and above the current one; for example, StartZ 0, SizeZ 10 and Z 3
      // give 3 and 6.
      int sliceIndexTotal = view2d.ViewAspect.Z - view2d.ImageDocumentBounds.StartZ;
      int sliceIndexTotalRemaining = view2d.ImageDocumentBounds.SizeZ - sliceIndexTotal - 1;

      Size arrowSize = new Size(10, 4);

      // Each arrow sits one 3-pixel step beyond the outermost counted slice line, counting at most
      // 6. With 2 slices remaining above, the in-arrow sits its height plus 3 * 3 = 9 pixels above
      // the thumbnail and 6 pixels right of centre.
      Canvas.SetLeft(this.zArrowInIcon, controlWidth / 2 - arrowSize.Width / 2 + 3 * Math.Min(sliceIndexTotalRemaining, 6));
      Canvas.SetTop(this.zArrowInIcon, top - arrowSize.Height - 3 * (Math.Min(sliceIndexTotalRemaining, 6) + 1));
      Canvas.SetLeft(this.zArrowOutIcon, controlWidth / 2 - arrowSize.Width / 2 - 3 * Math.Min(sliceIndexTotal, 6));
      Canvas.SetTop(this.zArrowOutIcon, top + imageHeight + 3 * (Math.Min(sliceIndexTotal, 6) + 1));
    }

    #endregion

    #region Adorners

    private void BuildRectangle()
    {
      Rectangle newRectangle = new Rectangle();

      // FrameBrush is read once here; later changes to the property do not restroke the rectangle.
      newRectangle.Stroke = FrameBrush;
      newRectangle.StrokeThickness = 1.6;

      // Clearing first leaves only the marker and the frame on the canvas.
      this.canvas.Children.Clear();

      // The marker is added before the frame, so the frame is drawn over it.
      this.positionIcon = new Position();
      this.positionIcon.Width = 16;
      this.positionIcon.Height = 16;
      this.positionIcon.Visibility = Visibility.Collapsed;
      this.positionIcon.SnapsToDevicePixels = true;
      this.canvas.Children.Add(this.positionIcon);

      // add rectangle to canvas and create adorner layer
      this.canvas.Children.Add(newRectangle);
      // Looks up the layer of the AdornerDecorator that encloses the canvas; the null checks below
      // cover a missing layer.
      this.rectangleAdornerLayer = AdornerLayer.GetAdornerLayer(newRectangle);

      // instantiate adorners
      this.InstantiateAdorners(newRectangle);

      // add adorners to adorner layer
      if (this.IsZoomEnabled)
        this.AddResizingAdornersToAdornerLayer();

      // add moving adorner to adorner layer
      if (this.rectangleAdornerLayer != null)
        this.rectangleAdornerLayer.Add(this.movingAdorner);

      
      // Stored last; InstantiateAdorners works on the local reference.
      this.rectangle = newRectangle;
    }
    
    /// <summary>
    /// All nine adorners wrap the same rectangle. The resizing ones route capture and size events;
    /// the moving one routes capture and position events.
    /// </summary>
    private void InstantiateAdorners(Rectangle rectangle)
    {
      this.resizingAdornerBottomRight = new ResizingAdorner(rectangle, ResizingAdornerPlacement.BottomRight, 0);
      this.resizingAdornerTopRight = new ResizingAdorner(rectangle, ResizingAdornerPlacement.TopRight, 0);
      this.resizingAdornerTopLeft = new ResizingAdorner(rectangle, ResizingAdornerPlacement.TopLeft, 0);
      this.resizingAdornerBottomLeft = new ResizingAdorner(rectangle, ResizingAdornerPlacement.BottomLeft, 0);

      this.resizingAdornerTop = new ResizingAdorner(rectangle, ResizingAdornerPlacement.Top, 0);
      this.resizingAdornerBottom = new ResizingAdorner(rectangle, ResizingAdornerPlacement.Bottom, 0);
      this.resizingAdornerLeft = new ResizingAdorner(rectangle, ResizingAdornerPlacement.Left, 0);
      this.resizingAdornerRight = new ResizingAdorner(rectangle, ResizingAdornerPlacement.Right, 0);

      this.RegisterResizingAdornerToEvents(this.resizingAdornerBottomRight);
      this.RegisterResizingAdornerToEvents(this.resizingAdornerTopRight);
      this.RegisterResizingAdornerToEvents(this.resizingAdornerTopLeft);
      this.RegisterResizingAdornerToEvents(this.resizingAdornerBottomLeft);
      this.RegisterResizingAdornerToEvents(this.resizingAdornerTop);
      this.RegisterResizingAdornerToEvents(this.resizingAdornerBottom);
      this.RegisterResizingAdornerToEvents(this.resizingAdornerLeft);
      this.RegisterResizingAdornerToEvents(this.resizingAdornerRight);
      
      this.movingAdorner = new MovingAdorner(rectangle);
      this.movingAdorner.GotMouseCapture += new MouseEventHandler(AdornerGotMouseCapture);
      this.movingAdorner.LostMouseCapture += new MouseEventHandler(AdornerLostMouseCapture);
      this.movingAdorner.PositionChanged += new EventHandler(OnRectanglePositionChanged);
    }

    private void RegisterResizingAdornerToEvents(ResizingAdorner resizingAdorner)
    {
      if (resizingAdorner != null)
      {
        // Removing before adding keeps each handler attached only once, even if an adorner is
        // registered again.
        resizingAdorner.GotMouseCapture -= new MouseEventHandler(AdornerGotMouseCapture);
        resizingAdorner.LostMouseCapture -= new MouseEventHandler(AdornerLostMouseCapture);
        resizingAdorner.SizeChanged -= new EventHandler(OnRectangleSizeChanged);
        resizingAdorner.GotMouseCapture += new MouseEventHandler(AdornerGotMouseCapture);
        resizingAdorner.LostMouseCapture += new MouseEventHandler(AdornerLostMouseCapture);
        resizingAdorner.SizeChanged += new EventHandler(OnRectangleSizeChanged);
      }
    }

    private void AddResizingAdornersToAdornerLayer()
    {
      this.AddResizingAdornerToAdornerLayer(this.resizingAdornerBottomRight);
      this.AddResizingAdornerToAdornerLayer(this.resizingAdornerTopRight);
      this.AddResizingAdornerToAdornerLayer(this.resizingAdornerTopLeft);
      this.AddResizingAdornerToAdornerLayer(this.resizingAdornerBottomLeft);
      this.AddResizingAdornerToAdornerLayer(this.resizingAdornerTop);
      this.AddResizingAdornerToAdornerLayer(this.resizingAdornerBottom);
      this.AddResizingAdornerToAdornerLayer(this.resizingAdornerLeft);
      this.AddResizingAdornerToAdornerLayer(this.resizingAdornerRight);
    }

    private void AddResizingAdornerToAdornerLayer(ResizingAdorner resizingAdorner)
    {
      // Does nothing without an adorner layer or an adorner.
      if (this.rectangleAdornerLayer != null && resizingAdorner != null)
        this.rectangleAdornerLayer.Add(resizingAdorner);
    }

    private void RemoveResizingAdornersFromAdornerLayer()
    {
      this.RemoveResizingAdornerFromAdornerLayer(this.resizingAdornerBottomRight);
      this.RemoveResizingAdornerFromAdornerLayer(this.resizingAdornerTopRight);
      this.RemoveResizingAdornerFromAdornerLayer(this.resizingAdornerTopLeft);
      this.RemoveResizingAdornerFromAdornerLayer(this.resizingAdornerBottomLeft);

      this.RemoveResizingAdornerFromAdornerLayer(this.resizingAdornerTop);
      this.RemoveResizingAdornerFromAdornerLayer(this.resizingAdornerBottom);
      this.RemoveResizingAdornerFromAdornerLayer(this.resizingAdornerLeft);
      this.RemoveResizingAdornerFromAdornerLayer(this.resizingAdornerRight);
    }

    private void RemoveResizingAdornerFromAdornerLayer(ResizingAdorner resizingAdorner)
    {
      // Does nothing without an adorner layer or an adorner.
      if (this.rectangleAdornerLayer != null && resizingAdorner != null)
        this.rectangleAdornerLayer.Remove(resizingAdorner);
    }

    private void AdornerGotMouseCapture(object sender, MouseEventArgs e)
    {
      // Capture marks the start of a drag on the frame or a handle; OnMouseMove stops hover
      // tracking until capture is lost.
      this.mouseMoveLock = true;
    }

    private void AdornerLostMouseCapture(object sender, MouseEventArgs e)
    {
      this.mouseMoveLock = false;
    }

    #endregion

    #region Event Handling

    private void UpdateVisibilityOfIcons()
    {
      // Non-document Data leaves both icons as they are.
      ImageDocument doc = this.Data as ImageDocument;

      if (doc == null)
        return;

      // Only Collapsed icons are made visible, so Hidden ones set in touch mode stay hidden.
      if (doc.Bounds.IsTimeLapse)
      {
        if (this.timeSeriesIcon.Visibility == Visibility.Collapsed)
          this.timeSeriesIcon.Visibility = Visibility.Visible;
      }
      else if (this.timeSeriesIcon.Visibility == Visibility.Visible)
        this.timeSeriesIcon.Visibility = Visibility.Collapsed;

      if (doc.Bounds.IsZStack)
      {
        if (this.zStackIcon.Visibility == Visibility.Collapsed)
          this.zStackIcon.Visibility = Visibility.Visible;
      }
      else if (this.zStackIcon.Visibility == Visibility.Visible)
        this.zStackIcon.Visibility = Visibility.Collapsed;
    }


    private void OnRectangleSizeChanged(object sender, EventArgs e)
    {
      if (this.view2d == null)
        return;

      if (imageWidth > 0 && imageHeight > 0)
      {
        double newZoomFactor;

        // The larger ratio picks the side where the frame covers the smaller share of the
        // thumbnail, and the model's auto zoom is scaled by it. A 160 by 80 thumbnail with a 40 by
        // 40 frame gives ratios 4 and 2, so zoom = AutoZoomFactor * 4.
        if (imageWidth / rectangle.Width >= imageHeight / rectangle.Height)
        {
          newZoomFactor = this.view2d.AutoZoomFactor * imageWidth / rectangle.Width;
        }
        else
        {
          newZoomFactor = this.view2d.AutoZoomFactor * imageHeight / rectangle.Height;
        }

        // Only a differing value is written back to the model.
        if (this.view2d.Zoom != newZoomFactor)
          this.view2d.Zoom = newZoomFactor;

        // The frame is then set again from the model's viewport, so it matches whatever viewport
        // the zoom produced.
        SetRectanglePositionAndSizeFromViewport(this.view2d);
      }

    }

    private void OnRectanglePositionChanged(object sender, EventArgs e)
    {
      if (this.view2d == null)
        return;

      if (this.imageWidth > 0 && this.imageHeight > 0)
      {
        // Inverse of the viewport mapping: frame left 40 on a 160-pixel thumbnail of a 2000-pixel
        // accessor gives 500, plus StartX. Only the origin is written, and the viewport size stays
        // with the zoom.
        double left = view2d.ImageAccessorBounds.SizeX * Canvas.GetLeft(this.rectangle) / imageWidth;
        double top = view2d.ImageAccessorBounds.SizeY * Canvas.GetTop(this.rectangle) / imageHeight;

        view2d.ViewportOrigin = new Point(left + view2d.ImageAccessorBounds.StartX, top + view2d.ImageAccessorBounds.StartY);
      }
    }

    #endregion

    #region Drawing

    /// <summary>
    /// Fills two parallelograms at 10% opacity: one slanting 28 pixels up and right from the top
    /// edge, and one 28 pixels down and left from the bottom edge. These are the areas OnMouseMove
    /// tests for slice stepping, and with unstroked segments and no pen only the fill shows.
    /// </summary>
    private void DrawZSliceShadow(DrawingContext drawingContext, Brush slideBrush)
    {
      double top = (this.controlHeight - this.imageHeight) / 2;
      double left = (this.controlWidth - this.imageWidth) / 2;
      double shift = 28;

      PathFigure upperLeftFigure = new PathFigure();
      upperLeftFigure.StartPoint = new Point(left, top);
      upperLeftFigure.Segments.Add(new LineSegment(new Point(left + shift, top - shift), false));
      upperLeftFigure.Segments.Add(new LineSegment(new Point(left + shift + imageWidth, top - shift), false));
      upperLeftFigure.Segments.Add(new LineSegment(new Point(left + imageWidth, top), false));

      PathFigure lowerRightPancel = new PathFigure();
      lowerRightPancel.StartPoint = new Point(left, top + imageHeight);
      lowerRightPancel.Segments.Add(new LineSegment(new Point(left + imageWidth, top + imageHeight), false));
      lowerRightPancel.Segments.Add(new LineSegment(new Point(left + imageWidth - shift, top + imageHeight + shift), false));
      lowerRightPancel.Segments.Add(new LineSegment(new Point(left - shift, top + imageHeight + shift), false));

      PathGeometry zSliceGeometry = new PathGeometry();
      zSliceGeometry.Figures.Add(upperLeftFigure);
      zSliceGeometry.Figures.Add(lowerRightPancel);

      Brush zSliceBrush = slideBrush.Clone();
      zSliceBrush.Opacity = 0.1;

      drawingContext.DrawGeometry(zSliceBrush, null, zSliceGeometry);
    }

    private void UpdateZSliceIconsAndIndicationLines(DrawingContext drawingContext, Brush slideBrush, Brush highlightSlideBrush)
    {
      if (view2d == null || !view2d.ImageDocumentBounds.IsZStack)
        return;

      double top = (controlHeight - imageHeight) / 2;
      double left = (controlWidth - imageWidth) / 2;

      int sliceIndexTotal = view2d.ViewAspect.Z - view2d.ImageDocumentBounds.StartZ;

      // At the first slice there is nothing to step back to, so the out-arrow is hidden.
      if (sliceIndexTotal == 0)
        this.zArrowOutIcon.Visibility = Visibility.Collapsed;

      for (int sliceIndex = 1; sliceIndex < 10; ++sliceIndex)
      {
        if (sliceIndex > sliceIndexTotal)
          break;

        double lineLeft = left;
        double lineTop = top + imageHeight;

        Brush sliceBrush = slideBrush.Clone();
        // The whole side takes the highlight brush while it is hovered.
        if (this.mouseOverPreviousZStackSlice)
          sliceBrush = highlightSlideBrush.Clone();

        switch (sliceIndex)
        {
          case 7:
            sliceBrush.Opacity = 0.6;
            break;
          case 8:
            sliceBrush.Opacity = 0.4;
            break;
          case 9:
            sliceBrush.Opacity = 0.2;
            break;
          default:
            sliceBrush.Opacity = 1;
            break;
        }

        int shift = 3 * sliceIndex;
        Point start = new Point(lineLeft - shift, lineTop + shift);
        // Lines span the canvas width, offset the same way as the shadow.
        Point end = new Point(lineLeft - shift + canvas.Width, lineTop + shift);
        drawingContext.DrawLine(new Pen(sliceBrush, 1), start, end);
      }

      int sliceIndexTotalRemaining = view2d.ImageDocumentBounds.SizeZ - sliceIndexTotal - 1;

      // At the last slice the in-arrow is hidden.
      if (sliceIndexTotalRemaining == 0)
        this.zArrowInIcon.Visibility = Visibility.Collapsed;

      for (int sliceIndex = 1; sliceIndex < 10; ++sliceIndex)
      {
        // Returning here ends the method, since nothing follows this loop.
        if (sliceIndex > sliceIndexTotalRemaining)
          return;

        double lineLeft = left;
        double lineTop = top;

        Brush sliceBrush = slideBrush.Clone();
        if (this.mouseOverNextZStackSlice)
          sliceBrush = highlightSlideBrush.Clone();

        switch (sliceIndex)
        {
          case 7:
            sliceBrush.Opacity = 0.6;
            break;
          case 8:
            sliceBrush.Opacity = 0.4;
            break;
          case 9:
            sliceBrush.Opacity = 0.2;
            break;
          default:
            sliceBrush.Opacity = 1;
            break;
        }

        int shift = 3 * sliceIndex;
        Point start = new Point(lineLeft + shift, lineTop - shift);
        Point end = new Point(lineLeft + shift + canvas.Width, lineTop - shift);
        drawingContext.DrawLine(new Pen(sliceBrush, 1), start, end);
      }
    }

    #endregion

    /// <summary>
    /// Reattaches both handlers, removing them first so they are not doubled. It then lays out the
    /// control, places the frame and marks the brushes stale, so the forced render rebuilds them.
    /// </summary>
    private void Activate()
    {
      if (this.view2d != null)
      {
        this.view2d.PropertyChanged -= new PropertyChangedEventHandler(Viewer_PropertyChanged);
        this.view2d.PropertyChanged += new PropertyChangedEventHandler(Viewer_PropertyChanged);

        this.subscribedDisplaySetting.PropertyChanged -= new PropertyChangedEventHandler(this.DisplaySetting_PropertyChanged);
        this.view2d.DisplaySetting.PropertyChanged += new PropertyChangedEventHandler(this.DisplaySetting_PropertyChanged);
        this.subscribedDisplaySetting = this.view2d.DisplaySetting;

        this.ArrangeArrowIcons();
        this.OnImageSizeChanged(this.view2d);

        this.SetRectanglePositionAndSizeFromViewport(this.view2d);
        this.currentImageChanged = true;
        this.InvalidateVisual();
      }
    }

    private void OnMouseEnter(object sender, MouseEventArgs e)
    {
      // Sets the navigator's own cursor whenever the mouse enters.
      this.Cursor = Zenlelio.Micro.Resources.Cursors.SelectDefault;
    }

    private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if (this.IsVisible)
      {
        this.Activate();
      }
      else
      {
        if (this.view2d != null)
        {
          // While hidden, the model's changes are ignored; Activate rebuilds everything when the
          // control becomes visible again.
          this.view2d.PropertyChanged -= new PropertyChangedEventHandler(Viewer_PropertyChanged);
          this.view2d.DisplaySetting.PropertyChanged -= new PropertyChangedEventHandler(this.DisplaySetting_PropertyChanged);
        }
      }
    }
  }
}
