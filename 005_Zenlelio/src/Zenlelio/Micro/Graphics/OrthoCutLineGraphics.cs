namespace Zenlelio.Micro.Graphics
{
  using System;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
  using System.Windows.Media;
  using Zenlelio.Micro.Graphics;
  using Zenlelio.Micro.Reflection;
  using Zenlelio.Micro.Utilities;

  /// <summary>
  /// Implements a orthocut line element.
  /// </summary>
  [GraphicElement("OrthoCutLineGraphics", "Overlay")]
  public class OrthoCutLineGraphics : GraphicElement
  {
    #region Fields

    private double startX;
    private double startY;
    /// <summary>
    /// These defaults must match the values that SaveToXmlCore leaves out (width 1, length 10,
    /// Vertical, opacity 1), or a partial save would reload with different values.
    /// </summary>
    private double length = 10;
    private double cutLineWidth = 1;
    private Orientation orientation = Orientation.Vertical;
    private double cutLineOpacity = 1;
    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the OrthoCutLineGraphics class.
    /// </summary>
    public OrthoCutLineGraphics()
      : base("OrthoCutLineGraphics")
    {
      SetMetadata(new GraphicElementMetadata(GraphicElementMetadata.GraphicElementFeatures.HasLines));
    }
    
    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets the horizontal start position of the OrthoCutLineGraphics object.
    /// </summary>
    public double StartX
    {
      get
      {
        return this.startX;
      }

      set
      {
        if (this.startX != value)
        {
          this.startX = value;
          // Position, length, width and orientation changes raise Geometry. CutLineOpacity
          // raises only its own name.
          this.OnPropertyChanged("Geometry");
          this.OnVisualPropertyChanged("StartX");
        }
      }
    }

    /// <summary>
    /// Gets or sets the vertical start position of the OrthoCutLineGraphics object.
    /// </summary>
    public double StartY
    {
      get
      {
        return this.startY;
      }

      set
      {
        if (this.startY != value)
        {
          this.startY = value;
          this.OnPropertyChanged("Geometry");
          this.OnVisualPropertyChanged("StartY");
        }
      }
    }

    /// <summary>
    /// Gets or sets the orthogonal cut line length of the OrthoCutLineGraphics object.
    /// </summary>
    public double Length
    {
      get
      {
        return this.length;
      }

      set
      {
        if (this.length != value)
        {
          this.length = value;
          this.OnPropertyChanged("Geometry");
          this.OnVisualPropertyChanged("Length");
        }
      }
    }

    /// <summary>
    /// Gets or sets the thickness of the cut line in pixels.
    /// </summary>
    public double CutLineWidth
    {
      get
      {
        return this.cutLineWidth;
      }

      set
      {
        if (this.cutLineWidth != value)
        {
          this.cutLineWidth = value;
          this.OnPropertyChanged("Geometry");
          this.OnVisualPropertyChanged("CutLineWidth");
        }
      }
    }

    /// <summary>
    /// Gets or sets the orientation of the OrthoCutLineGraphics object.
    /// </summary>
    public Orientation Orientation
    {
      get
      {
        return this.orientation;
      }

      set
      {
        if (this.orientation != value)
        {
          this.orientation = value;
          this.OnPropertyChanged("Geometry");
          this.OnVisualPropertyChanged("Orientation");
        }
      }
    }

    /// <summary>
    /// Gets or sets the opacity of the cut line filling.
    /// </summary>
    public double CutLineOpacity
    {
      get
      {
        return this.cutLineOpacity;
      }

      set
      {
        if (this.cutLineOpacity != value)
        {
          this.cutLineOpacity = value;
          this.OnPropertyChanged("CutLineOpacity");
        }
      }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Zooms image independent elements (text annotations , handles, cut line elements...) by applying a scale to image transform.
    /// </summary>
    /// <param name="scale">The scale factor.</param>
    public override void ScaleImageTransform(double scale)
    {
      base.ScaleImageTransform(scale);
      // Scale points
      Point scaledPoint = new Point(StartX * scale, StartY * scale);
      StartX = scaledPoint.X;
      StartY = scaledPoint.Y;
    }

    /// <summary>
    /// Loads the element geometry from the specified XML storage object.
    /// </summary>
    /// <param name="st">XML storage object.</param>
    protected override void LoadFromXmlCore(IXStorage st)
    {
      base.LoadFromXmlCore(st);
      // Missing attributes keep the current value.
      this.StartX = st.GetAttributeValue("StartX", this.StartX);
      this.StartY = st.GetAttributeValue("StartY", this.StartY);
      this.CutLineWidth = st.GetAttributeValue("CutLineWidth", this.CutLineWidth);
      this.Length = st.GetAttributeValue("Length", this.Length);
      this.Orientation = PropertyConverter.GetEnumFromString<Orientation>(st.GetAttributeValue("Orientation", string.Empty), this.Orientation);
      this.CutLineOpacity = st.GetAttributeValue("CutLineOpacity", this.CutLineOpacity);
    }

    /// <summary>
    /// Saves the element geometry into specified XML storage object.
    /// </summary>
    /// <param name="st">XML storage object.</param>
    protected override void SaveToXmlCore(IXStorage st)
    {
      base.SaveToXmlCore(st);
      st.SetAttributeValue("StartX", this.StartX);
      st.SetAttributeValue("StartY", this.StartY);
      // A partial save leaves out values equal to the field defaults.
      if (st.IsFullSave || this.CutLineWidth != 1)
      {
        st.SetAttributeValue("CutLineWidth", this.CutLineWidth);
      }

      if (st.IsFullSave || this.Length != 10)
      {
        st.SetAttributeValue("Length", this.Length);
      }

      if (st.IsFullSave || this.Orientation != Orientation.Vertical)
      {
        st.SetAttributeValue("Orientation", PropertyConverter.GetInvariantStringFromEnum<Orientation>(this.Orientation));
      }

      if (st.IsFullSave || this.CutLineOpacity != 1)
      {
        st.SetAttributeValue("CutLineOpacity", this.CutLineOpacity);
      }
    }

    /// <summary>
    /// Transforms element points (scale, rotate, move).
    /// </summary>
    /// <param name="transform">Transformation.</param>
    protected override void TransformCore(Transform transform)
    {
      if (transform == null)
      {
        return;
      }

      Point p = transform.Transform(new Point(this.StartX, this.StartY));
      this.StartX = p.X;
      this.StartY = p.Y;
    }

    /// <summary>
    /// Renders element graphics (bitmap, vector, control, etc.).
    /// </summary>
    /// <param name="drawingContext">Drawing context.</param>
    /// <param name="renderContext">Rendering context.</param>
    protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
    {
      Geometry g = this.GetGeometry();
      GeometryGroup gg = g as GeometryGroup;
      // Relies on GetGeometryCore's child order: begin arrow, body, end arrow.
      if (gg != null && gg.Children != null && gg.Children.Count > 2)
      {
        Geometry beginArrow = gg.Children[0];
        Geometry middleLine = gg.Children[1];
        Geometry endArrow = gg.Children[2];
        // Apply stroke linestyle
        double opacity = Math.Max(0, Math.Min(1, this.CutLineOpacity));
        // Cloned so that setting the opacity does not change the shared Stroke brush.
        Brush cutlineFillBrush = this.Stroke.Clone();
        cutlineFillBrush.Opacity = opacity;
        if (middleLine is RectangleGeometry)
        {
          drawingContext.DrawGeometry(cutlineFillBrush, null, middleLine);
        }
        else
        {
          drawingContext.DrawGeometry(null, new Pen(cutlineFillBrush, 1), middleLine);
        }

        drawingContext.DrawGeometry(this.Stroke, null, beginArrow);
        drawingContext.DrawGeometry(this.Stroke, null, endArrow);
      }
      else
      {
        drawingContext.DrawGeometry(this.Stroke, this.GetLinePen(renderContext), g);
      }
    }

    /// <summary>
    /// Gets element handles (optional)
    /// </summary>
    /// <returns>Element handles.</returns>
    protected override HandleCollection GetHandlesCore()
    {
      HandleCollection handleCollection = new HandleCollection();
      Point handlePosition = new Point(this.StartX, this.StartY);
      if (this.Orientation == Orientation.Horizontal)
      {
        // The single handle sits at the midpoint of the line. For Horizontal this matches the
        // geometry rotated about the start point.
        handlePosition.X += 0.5 * this.Length;
      }
      else
      {
        handlePosition.Y += 0.5 * this.Length;
      }

      handleCollection.Add(new Handle(this, 1, new EllipseGeometry(handlePosition, this.HandleSize, this.HandleSize), Cursors.SizeAll));
      return handleCollection;
    }

    /// <summary>
    /// Determines whether the input rectangle intersects element geometry.
    /// </summary>
    /// <param name="rect">Input rectangle.</param>
    /// <returns>True if rectangle intersects element geometry.</returns>
    protected override bool IntersectsRectCore(Rect rect)
    {
      Geometry cutLineGeometry = this.GetGeometry();
      if (cutLineGeometry != null)
      {
        RectangleGeometry rg = new RectangleGeometry(rect);
        
        // Due to the rectangular body we have to set a certain width on the cut lines line.
        Pen tmp = new Pen(this.Stroke, this.HandleSize * 2);
        Geometry widenedCutLine = cutLineGeometry.GetWidenedPathGeometry(tmp);
        var cmpDetail = rg.FillContainsWithDetail(widenedCutLine);
        if (cmpDetail != IntersectionDetail.Empty)
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Initializes element geometry.
    /// </summary>
    /// <param name="startPoint">Start point.</param>
    protected override void InitCore(Point startPoint)
    {
      this.StartX = startPoint.X;
      this.StartY = startPoint.Y;
    }

    /// <summary>
    /// Gets element geometry.
    /// </summary>
    /// <returns>Element geometry.</returns>
    protected override Geometry GetGeometryCore()
    {
      Point startPoint = new Point(this.StartX, this.StartY);
      // The line is always built vertically downward from the start point. The horizontal case is
      // produced by rotating it.
      Point endPoint = new Point(this.StartX, this.StartY + this.Length);
      Geometry mainLineGeometry, geomBeginArrow, geomEndArrow, resultGeometry;
      if (cutLineWidth <= 1)
      {
        LineGeometry main = new LineGeometry();
        main.StartPoint = startPoint;
        main.EndPoint = endPoint;
        mainLineGeometry = main;
      }
      else
      {
        // Due to issues with LineGeometry when lines are zoomed by using ScaleTransform.
        RectangleGeometry main = new RectangleGeometry();
        // The body is one unit narrower than the width and centred on StartX; for example, a width
        // of 3 gives a body 2 units wide from StartX − 1 to StartX + 1.
        double w = cutLineWidth - 1;
        main.Rect = new Rect(this.StartX - 0.5 * w, this.StartY, w, this.Length);
        mainLineGeometry = main;
      }
      
      geomBeginArrow = CreateArrowGeometry(ArrowOrigin.Begin, startPoint);
      geomEndArrow = CreateArrowGeometry(ArrowOrigin.End, endPoint);
      // This happens when Length is 0, since then no arrows are made, and the element then has no
      // geometry.
      if (mainLineGeometry == null || geomBeginArrow == null || geomEndArrow == null)
      {
        return null;
      }

      // Check if the cut line is horizontal and rotate it for 90 degrees.
      if (this.Orientation == Orientation.Horizontal)
      {
        // A rotation of −90 about the start point turns the downward line into one running right;
        // for example, the end point (x, y + L) becomes (x + L, y).
        RotateTransform rt = new RotateTransform(-90, this.StartX, this.StartY);
        if (geomBeginArrow != null)
        {
          geomBeginArrow.Transform = rt;
        }

        if (mainLineGeometry != null)
        {
          mainLineGeometry.Transform = rt;
        }

        if (geomEndArrow != null)
        {
          geomEndArrow.Transform = rt;
        }
      }

      resultGeometry = new GeometryGroup { Children = { geomBeginArrow, mainLineGeometry, geomEndArrow } };
      return resultGeometry;
    }

    /// <summary>
    /// Copies element geometry from the specified element.
    /// </summary>
    /// <param name="sourceElement">Source element.</param>
    protected override void CopyGeometryFromCore(GraphicElement sourceElement)
    {
      OrthoCutLineGraphics cutLine = sourceElement as OrthoCutLineGraphics;
      if (cutLine != null)
      {
        // Fields are set directly, so no change notifications are raised during the copy.
        this.startX = cutLine.StartX;
        this.startY = cutLine.StartY;
        this.length = cutLine.Length;
        this.cutLineWidth = cutLine.CutLineWidth;
        this.orientation = cutLine.Orientation;
        this.cutLineOpacity = cutLine.CutLineOpacity;
      }
    }

    private Geometry CreateArrowGeometry(ArrowOrigin origin, Point refPoint)
    {
      if (this.Length == 0)  // Just for sure
      {
        return null;
      }

      StreamGeometry arrow = new StreamGeometry();
      // Each arrow is a triangle 9 units wide and 7 units long. The begin arrow points down and
      // the end arrow points up, both toward the line.
      Point point1 = new Point(refPoint.X - 4.5, refPoint.Y);
      Point point2 = new Point(refPoint.X + 4.5, refPoint.Y);
      Point point3 = new Point(refPoint.X, refPoint.Y + 7);
      if (origin == ArrowOrigin.End)
      {
        point3 = new Point(refPoint.X, refPoint.Y - 7);
      }

      using (StreamGeometryContext sgc = arrow.Open())
      {
        sgc.BeginFigure(point1, true, true);
        sgc.LineTo(point2, true, true);
        sgc.LineTo(point3, true, true);
      }

      return arrow;
    }
    #endregion

    #region Nested type: ArrowOrigin

    private enum ArrowOrigin
    {
      Begin = 0,
      End = 1
    }
    #endregion
  }
}
