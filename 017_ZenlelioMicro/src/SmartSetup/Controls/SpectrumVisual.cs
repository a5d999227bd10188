/*
 * Renders one spectrum as a filled curve clipped to a wavelength and value viewport, in a unit
 * square whose Y grows downward from the top of the value range. Setting Content or Viewport
 * recomputes the cached geometry through CreateGeometry. Every change to Content, Viewport,
 * Visibility or ModificationId also calls SetModified on the drawing. The visual's drawing is
 * replaced only when Render is called, which hands the cached geometry to OnRender. A hidden
 * visual is still drawn, but at zero opacity.
 */
namespace Zenlelio.Micro.SmartSetup.Controls
{
  using System;
  using System.Collections.Generic;
  using System.Windows;
  using System.Windows.Media;

  using ViewModels;

  public class SpectrumVisual : DrawingVisual
  {
    #region Static Fields
    public static readonly DependencyProperty ContentProperty = 
      DependencyProperty.Register(
        "Content",
        typeof(SpectrumDrawing),
        typeof(SpectrumVisual),
        new PropertyMetadata(null, OnContentChanged));

    public static readonly DependencyProperty ViewportProperty =
      DependencyProperty.Register(
        "Viewport",
        typeof(Rect),
        typeof(SpectrumVisual),
        new PropertyMetadata(Rect.Empty, OnViewportChanged));

    public static readonly DependencyProperty VisibilityProperty = 
      DependencyProperty.Register(
        "Visibility",
        typeof(Visibility),
        typeof(SpectrumVisual),
        new PropertyMetadata(Visibility.Visible, OnVisibilityChanged));

    /// <summary>
    /// IsDirty has no change callback; it is only a flag that the host sets.
    /// </summary>
    public static readonly DependencyProperty IsDirtyProperty =
      DependencyProperty.Register(
        "IsDirty",
        typeof(Boolean),
        typeof(SpectrumVisual),
        new PropertyMetadata(true));

    /// <summary>
    /// A change to ModificationId calls SetModified on the content; nothing in this class sets it.
    /// </summary>
    public static readonly DependencyProperty ModificationIdProperty =
      DependencyProperty.Register(
        "ModificationId",
        typeof(Int32),
        typeof(SpectrumVisual),
        new PropertyMetadata(
          0,
          OnModificationIdChanged));

    #endregion

    /// <summary>
    /// Cached outline in normalized coordinates; it is null while Content or Viewport is missing.
    /// </summary>
    private Geometry geometry;

    #region Constructor
    /// <summary>
    /// Content is assigned before Viewport, so OnContentChanged still sees an empty viewport and
    /// builds no geometry. The Viewport assignment builds it, unless the viewport passed in is
    /// itself Rect.Empty.
    /// </summary>
    public SpectrumVisual(SpectrumDrawing content, Rect viewport)
    {
      this.Content = content;
      this.Viewport = viewport;
    }

    #endregion

    #region Properties

    public SpectrumDrawing Content
    {
      get { return (SpectrumDrawing)this.GetValue(ContentProperty); }
      set { this.SetValue(ContentProperty, value); }
    }

    public Rect Viewport
    {
      get { return (Rect)this.GetValue(ViewportProperty); }
      set { this.SetValue(ViewportProperty, value); }
    }

    public Visibility Visibility
    {
      get { return (Visibility)this.GetValue(VisibilityProperty); }
      set { this.SetValue(VisibilityProperty, value); }
    }

    internal Boolean IsDirty
    {
      get { return (Boolean)this.GetValue(IsDirtyProperty); }
      set { this.SetValue(IsDirtyProperty, value); }
    }

    internal Int32 ModificationId
    {
      get { return (Int32)this.GetValue(ModificationIdProperty); }
      set { this.SetValue(ModificationIdProperty, value); }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Returns without opening the visual when content or viewport is missing, so whatever was
    /// drawn last stays on screen. Otherwise the drawing is replaced. If this visual or its drawing
    /// is not Visible, the geometry is still drawn under an opacity of zero, and that opacity is
    /// popped afterwards so push and pop stay paired.
    /// </summary>
    public void Render()
    {
      if (this.Content == null || this.Viewport == Rect.Empty)
      {
        return;
      }

      using (var dc = this.RenderOpen())
      {
        if (this.Visibility != Visibility.Visible || this.Content.Visibility != Visibility.Visible)
        {
          dc.PushOpacity(0.0);
        }

        this.OnRender(dc);

        if (this.Visibility != Visibility.Visible || this.Content.Visibility != Visibility.Visible)
        {
          dc.Pop();
        }
      }
    }

    #endregion

    #region Protect Methods

    /// <summary>
    /// Maps a data point into the unit square with Y flipped. With bounds X 300, Y 0, width 500 and
    /// height 1, the point (550, 0.5) maps to (0.5, 0.5) and (300, 0) maps to (0, 1). A zero width
    /// or height gives infinite or NaN coordinates.
    /// </summary>
    protected static Point NormalizePoint(Point p, ref Rect bounds)
    {
      return new Point((p.X - bounds.X) / bounds.Width, 1 - (p.Y - bounds.Y) / bounds.Height);
    }

    /// <summary>
    /// Interpolates Y linearly at x on the line through p1 and p2, which must differ in X. For
    /// (250, 0.2), (400, 0.8) and x = 300, the result is (300, 0.4).
    /// </summary>
    protected static Point InterpolatePoint(Point p1, Point p2, Double x)
    {

      return new Point(x, p1.Y + (p2.Y - p1.Y) * (x - p1.X) / (p2.X - p1.X));
    }

    /// <summary>
    /// Draws nothing until a geometry has been built.
    /// </summary>
    protected virtual void OnRender(DrawingContext dc)
    {
      if (this.geometry == null)
      {
        return;
      }

      var fillBrush = this.Content.Brush;
      var pen = this.Content.Pen;
      var geometry = this.geometry;
      if (pen != null)
      {
        // The host stretches these unit coordinates to its pixel size, which widens strokes by the
        // same factor. A new pen with a hundredth of the thickness is therefore used, and the
        // drawing's own pen is left unchanged.
        pen = new Pen(pen.Brush, pen.Thickness / 100);
      }

      dc.DrawGeometry(fillBrush, pen, geometry);
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Clips a spectrum horizontally to the bounds and closes it down to the baseline at bounds.Y,
    /// giving one open, filled figure in normalized coordinates. The clip decisions assume samples
    /// sorted by ascending X. Fewer than two points, or a spectrum lying wholly left or right of
    /// the bounds, gives a geometry with no figure. Only X is clipped; values outside the vertical
    /// range map outside the unit square.
    /// </summary>
    private static Geometry CreateGeometry(IList<Point> spectrum, Rect bounds)
    {
      var geometry = new PathGeometry();
      var pathFigure = new PathFigure();
      pathFigure.IsClosed = false;
      pathFigure.IsFilled = true;

      var minX = bounds.Left;
      var maxX = bounds.Right;
      var minY = bounds.Top;
      var maxY = bounds.Bottom;
      var rangeX = bounds.Width;
      var rangeY = bounds.Height;

      Int32 count = spectrum.Count;
      if (count <= 1)
      {
        return geometry;
      }

      Boolean isTransitionDone = false;
      Point first = spectrum[0];
      Point last = spectrum[count - 1];

      if (first.X > bounds.Right || last.X < bounds.Left)
      {
        return geometry;
      }

      // Default start on the baseline below the first sample, kept when that sample already lies
      // inside the bounds.
      var start = new Point(first.X, bounds.Y);
      for (Int32 i = 0; i < count; i++)
      {
        Point point = spectrum[i];
        // Samples left of the bounds are skipped, and first tracks the last of them for the
        // interpolation at the left edge.
        if (point.X < minX)
        {
          first = point;
          continue;
        }

        // Runs once, at the first sample at or right of bounds.Left.
        if (!isTransitionDone)
        {
          // When an earlier sample was skipped, the curve enters at the left edge. For bounds
          // starting at 300 and samples (250, 0.2) then (400, 0.8), it starts on the baseline at
          // 300 and rises to (300, 0.4). Otherwise it starts on the baseline at the first sample's
          // X.
          if (point != first)
          {
            first = InterpolatePoint(first, point, bounds.X);
            start = new Point(first.X, bounds.Y);
            var p = NormalizePoint(first, ref bounds);
            PathSegment interpolatedBorderSegment = new LineSegment(p, true);
            pathFigure.Segments.Add(interpolatedBorderSegment);
          }
          else
          {
            start = new Point(first.X, bounds.Y);
          }

          // StartPoint is set after the edge segment was added, which has no effect on the result
          // because it is a property of the figure, not a segment.
          var startPoint = NormalizePoint(start, ref bounds);
          pathFigure.StartPoint = startPoint;
          isTransitionDone = true;
        }

        // The first sample beyond the right edge is replaced by a point interpolated at
        // bounds.Right from the previous sample. No later samples are visited, and last then holds
        // that edge point.
        if (point.X > maxX)
        {
          last = InterpolatePoint(spectrum[i - 1], point, bounds.Right);
          var p = NormalizePoint(last, ref bounds);
          PathSegment segment = new LineSegment(p, true);
          pathFigure.Segments.Add(segment);
          break;
        }

        var p2 = NormalizePoint(point, ref bounds);
        PathSegment segment2 = new LineSegment(p2, true);
        pathFigure.Segments.Add(segment2);
      }

      // Drops to the baseline under last, so the fill closes along the bottom. Last is the
      // right-edge point after a clip, or the final sample otherwise.
      var end = new Point(last.X, bounds.Y);
      var endPoint = NormalizePoint(end, ref bounds);
      PathSegment endSegment = new LineSegment(endPoint, true);
      pathFigure.Segments.Add(endSegment);

      geometry.Figures.Add(pathFigure);
      return geometry;
    }

    /// <summary>
    /// Notifies the drawing through SetModified and is called from every property change that
    /// alters how this visual looks.
    /// </summary>
    private static void AffectsRender(DependencyObject d)
    {
      var sender = d as SpectrumVisual;
      if (sender != null)
      {
        var content = sender.Content;
        content.SetModified();
      }
    }

    /// <summary>
    /// Content and Viewport follow the same rule. A geometry exists only when both are set, and a
    /// change to either rebuilds it from scratch.
    /// </summary>
    private static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var sender = d as SpectrumVisual;
      if (sender == null)
      {
        return;
      }

      var content = sender.Content;
      var viewport = sender.Viewport;

      if (content != null && viewport != Rect.Empty)
      {
        sender.geometry = CreateGeometry(content.Spectrum, viewport);
      }
      else
      {
        sender.geometry = null;
      }

      AffectsRender(d);
    }

    private static void OnViewportChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var sender = d as SpectrumVisual;
      if (sender == null)
      {
        return;
      }

      var content = sender.Content;
      var viewport = sender.Viewport;

      if (content != null && viewport != Rect.Empty)
      {
        sender.geometry = CreateGeometry(content.Spectrum, viewport);
      }
      else
      {
        sender.geometry = null;
      }

      AffectsRender(d);
    }

    private static void OnVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      AffectsRender(d);
    }

    private static void OnModificationIdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      AffectsRender(d);
    }

    #endregion
  }
}
