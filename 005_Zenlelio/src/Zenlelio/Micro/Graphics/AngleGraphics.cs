using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Graphics
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Linq;
  using System.Windows;
  using System.Windows.Input;
  using System.Windows.Media;

  /// <summary>
  /// AngleGraphics element.
  /// </summary>
  public class AngleGraphics : GraphicElement
  {
    /// <summary>
    /// The margin for text
    /// </summary>
    private double margin = 2; // 2px margin between line and text to avoid overlapping with intersection of lines
    /// <summary>
    /// The firstline graphics
    /// </summary>
    private LineGraphics firstLine;

    /// <summary>
    /// The secondline graphics
    /// </summary>
    private LineGraphics secondLine;

    /// <summary>
    /// Angle type
    /// </summary>
    private ConnectionType angleType;

    /// <summary>
    /// Initializes a new instance of the <see cref="AngleGraphics" /> class.
    /// </summary>
    public AngleGraphics()
      : this("AngleGraphics")
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="AngleGraphics" /> class.
    /// </summary>
    /// <param name="category">The category.</param>
    protected AngleGraphics(string category)
      : base(category)
    {
      this.InitState();
    }

    /// <summary>
    /// Gets or sets the type of the angle
    /// </summary>
    public ConnectionType AngleType
    {
      get { return this.angleType; }
      set { this.angleType = value; }
    }

    /// <summary>
    /// Gets or sets the firstline of angle graphics.
    /// </summary>
    /// <value>The line1.</value>
    public LineGraphics FirstLine
    {
      get { return this.firstLine; }
      set
      {
        // The old line is unsubscribed before the swap so it does not keep raising Geometry
        // changes on this element.
        if (!ReferenceEquals(this.firstLine, value))
        {
          // When no line was set before, the text of the incoming line is cleared, so the line
          // being set must not be null here.
          if (this.firstLine != null)
          {
            this.firstLine.PropertyChanged -= this.OnElementPropertyChanged;
          }
          else
          {
            // Workaround for the case when this.Line2 created before .Line1.
            value.TextCollection.Clear();
          }

          this.firstLine = value;

          if (this.firstLine != null)
          {
            this.firstLine.PropertyChanged += this.OnElementPropertyChanged;
          }

          this.OnPropertyChanged("Geometry");
          this.OnVisualPropertyChanged("FirstLine");
        }
      }
    }

    /// <summary>
    /// Gets or sets the secondline of angle graphics.
    /// </summary>
    /// <value>The line2.</value>
    public LineGraphics SecondLine
    {
      get { return this.secondLine; }
      set
      {
        // Same pattern as FirstLine: unsubscribe the old line, clear the text of the first line
        // set, then subscribe.
        if (!ReferenceEquals(this.secondLine, value))
        {
          if (this.secondLine != null)
          {
            this.secondLine.PropertyChanged -= this.OnElementPropertyChanged;
          }
          else
          {
            // Workaround for the case when this.Line2 created before .Line1.
            value.TextCollection.Clear();
          }

          this.secondLine = value;

          if (this.secondLine != null)
          {
            this.secondLine.PropertyChanged += this.OnElementPropertyChanged;
          }

          this.OnPropertyChanged("Geometry");
          this.OnVisualPropertyChanged("SecondLine");
        }
      }
    }

    /// <summary>
    /// Scale line width
    /// </summary>
    /// <param name="scale">Scale factor</param>
    public override void ScaleImageTransform(double scale)
    {
      base.ScaleImageTransform(scale);
      this.FirstLine.ScaleImageTransform(scale);
      this.SecondLine.ScaleImageTransform(scale);
    }

    /// <summary>
    /// Gets a value indicating whether arc drawing enabled.
    /// </summary>
    /// <value>
    /// <c>true</c> if arc drawing enabled; otherwise, <c>false</c>.
    /// </value>
    private bool IsArcDrawingEnabled
    {
      get { return ZENLicensor.Instance.IsEnabledZENMat; }
    }

    /// <summary>
    /// Loads element from xml storage
    /// </summary>
    /// <param name="st">Xml storage</param>
    protected override void LoadFromXmlCore(IXStorage st)
    {
      base.LoadFromXmlCore(st);

      // For disconnected angle(measurement) lines are ignored in rendering
      if (this.Category == "DisconnectedAngleGraphics")
      {
        return;
      }

      IXStorage storLines = st.GetElement("Geometry");
      if (storLines != null)
      {
        // The data loads into the existing line objects, which InitState has created.
        storLines.LoadElementData("FirstLine", this.firstLine);
        storLines.LoadElementData("SecondLine", this.secondLine);
      }
      
      // Every loaded element, as far as this method goes, comes out Connected.
      this.AngleType = ConnectionType.Connected;
    }

    /// <summary>
    /// Saves element to xml storage
    /// </summary>
    /// <param name="st">Xml storage</param>
    protected override void SaveToXmlCore(IXStorage st)
    {
      base.SaveToXmlCore(st);
      // Only Connected angles write their lines; others keep just the base data.
      if (this.AngleType != ConnectionType.Connected)
      {
        return;
      }

      IXStorage storLines = st.OpenElement("Geometry");
      storLines.SaveElementData("FirstLine", this.FirstLine);
      storLines.SaveElementData("SecondLine", this.SecondLine);
    }

    /// <summary>
    /// Transforms element with the specified transformation.
    /// </summary>
    /// <param name="transform">The transform value.</param>
    protected override void TransformCore(Transform transform)
    {
      if (transform == null)
      {
        return;
      }

      // Each endpoint goes through the transform on its own; the vertex on both lines moves the
      // same way, so the lines stay joined.
      Point tempTransformPoint = transform.Transform(new Point(this.FirstLine.X1, this.FirstLine.Y1));
      this.FirstLine.X1 = tempTransformPoint.X;
      this.FirstLine.Y1 = tempTransformPoint.Y;
      tempTransformPoint = transform.Transform(new Point(this.FirstLine.X2, this.FirstLine.Y2));
      this.FirstLine.X2 = tempTransformPoint.X;
      this.FirstLine.Y2 = tempTransformPoint.Y;

      tempTransformPoint = transform.Transform(new Point(this.SecondLine.X1, this.SecondLine.Y1));
      this.SecondLine.X1 = tempTransformPoint.X;
      this.SecondLine.Y1 = tempTransformPoint.Y;
      tempTransformPoint = transform.Transform(new Point(this.SecondLine.X2, this.SecondLine.Y2));
      this.SecondLine.X2 = tempTransformPoint.X;
      this.SecondLine.Y2 = tempTransformPoint.Y;

      this.SetModified();
    }

    /// <summary>
    /// Gets element handles.
    /// </summary>
    /// <returns>Collection of element handles</returns>
    protected override HandleCollection GetHandlesCore()
    {
      var handles = new HandleCollection();

      int index = 0;
      foreach (GraphicElementText element in this.TextCollection)
      {
        element.AddTextHandles(handles, index);
        index++;
      }

      // Only the two endpoint handles of each line are kept, owned by this element, so dragging
      // one changes this angle.
      if (this.firstLine != null)
      {
        var handlesLine1 = this.firstLine.GetHandles();
        foreach (Handle handle in handlesLine1)
        {
          int ownerContext = (int)handle.OwnerContext;
          if (ownerContext == (int)LineGraphics.HandleContext.P1 || ownerContext == (int)LineGraphics.HandleContext.P2)
          {
            handle.OwnerParent = this;
            handles.Add(handle);
          }
        }
      }

      if (this.secondLine != null)
      {
        var handlesLine2 = this.secondLine.GetHandles();
        foreach (Handle handle in handlesLine2)
        {
          int ownerContext = (int)handle.OwnerContext;
          if (ownerContext == (int)LineGraphics.HandleContext.P1 || ownerContext == (int)LineGraphics.HandleContext.P2)
          {
            handle.OwnerParent = this;
            handles.Add(handle);
          }
        }
      }

      this.ExtendGetHandlesCore(handles);

      // A whole-body handle of context 0 over the widened outline allows moving the angle; the
      // adorner layer skips context 0, so it is not drawn.
      Geometry geometry = this.GetGeometry();
      if (geometry != null)
      {
        // Widening to twice the handle size makes the thin lines easy to hit.
        geometry = geometry.GetWidenedPathGeometry(new Pen(this.Stroke, this.HandleSize * 2));
        handles.Add(new Handle(this, 0, geometry, Cursors.ScrollAll));
      }

      return handles;
    }

    /// <summary>
    /// Extends the get handles core for derived classes
    /// </summary>
    /// <param name="handles">Predefined list of handles</param>
    /// <returns>Collection of element handles</returns>
    protected virtual HandleCollection ExtendGetHandlesCore(HandleCollection handles)
    {
      return handles;
    }

    /// <summary>
    /// Updates element handles.
    /// </summary>
    /// <param name="renderContext">The rendering context.</param>
    protected override void UpdateHandlesCore(RenderContext renderContext)
    {
      // The second line is updated before the first.
      if (this.secondLine != null)
      {
        this.secondLine.UpdateHandles(renderContext);
      }

      if (this.firstLine != null)
      {
        this.firstLine.UpdateHandles(renderContext);
      }

      base.UpdateHandlesCore(renderContext);
    }

    /// <summary>
    /// Intersectses the specified rectangle.
    /// </summary>
    /// <param name="rect">The rectangle.</param>
    /// <returns>If true specified rectangle intersects with element, otherwise false.</returns>
    protected override bool IntersectsRectCore(Rect rect)
    {
      Geometry geometry = this.GetGeometry();
      if (geometry != null)
      {
        // geometry.FillContainsWidthDetail works only for closed geometry, 
        // so we need to add RectangleGeometry temporarily to apply this method.
        var selectionGeometry = new RectangleGeometry(rect);
        IntersectionDetail intersection = selectionGeometry.FillContainsWithDetail(
          GeometryHelper.GetTransformedGeometry(
          geometry.GetWidenedPathGeometry(new Pen(this.Stroke, this.HandleSize * 2)),
          this.GetRotateTransform()));

        if (intersection != System.Windows.Media.IntersectionDetail.Empty)
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Renders the specified element with the specified drawing context and render params.
    /// </summary>
    /// <param name="drawingContext">The drawing context.</param>
    /// <param name="renderContext">The rendering context.</param>
    protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
    {
      if (this.firstLine != null)
      {
        this.firstLine.CopyRenderPropertiesFrom(this);
        this.firstLine.Render(drawingContext, renderContext);
      }

      if (this.secondLine != null)
      {
        //// secondLine is not created until looking at the angle
        if (this.secondLine.Height != 0 || this.secondLine.Width != 0)
        {
          this.secondLine.CopyRenderPropertiesFrom(this);
          this.secondLine.Render(drawingContext, renderContext);
        }
      }

      // The arc and its arrows appear only with the licence feature on; InitState, on the same
      // flag, drops the arrow at the line ends.
      if (this.IsArcDrawingEnabled && this.firstLine != null && this.secondLine != null)
      {
        //// secondLine is not created until looking at the angle
        if (this.secondLine.Height != 0 || this.secondLine.Width != 0)
        {
          drawingContext.DrawGeometry(this.Stroke, this.GetLinePen(renderContext), this.GetArcGeometryWithLineEndings(drawingContext, renderContext));
        }
      }
    }

    /// <summary>
    /// Gets the arc geometry with line endings.
    /// </summary>
    /// <param name="drawingContext">The drawing context.</param>
    /// <param name="renderContext">The render context.</param>
    /// <returns>Geometry.</returns>
    private Geometry GetArcGeometryWithLineEndings(DrawingContext drawingContext, RenderContext renderContext)
    {
      Point start;
      Point end;
      Point vertex = this.GetVertex();
      var pathGeometry = this.GetArcGeometry(drawingContext, renderContext, vertex, out start, out end);

      int direction = 1;
      if (pathGeometry != null 
        && pathGeometry.Figures.Any()
        && pathGeometry.Figures[0].Segments.Any())
      {
        // The arrowheads must point along the arc, so they take its sweep. When the geometry has
        // no segment the direction stays 1.
        SweepDirection arcDirection = ((ArcSegment)pathGeometry.Figures[0].Segments[0]).SweepDirection;
        direction = arcDirection == SweepDirection.Clockwise ? 1 : -1;
      }
      
      // The heading from the vertex to the arc start, turned by a quarter turn against the sweep,
      // is tangent to the arc, so the arrow sits along the curve at its start.
      double arrow1RotationAngle = Math.Atan2(start.Y - vertex.Y, start.X - vertex.X) + direction * Math.PI / 2;
      Geometry arrow1 = this.CreateLineEndingGeometry(start, arrow1RotationAngle, LineEndingsStyle.ClosedArrow, ref start, 1);

      // The end arrow turns the other way so both heads point out along the arc, towards its ends.
      double arrow2RotationAngle = Math.Atan2(end.Y - vertex.Y, end.X - vertex.X) - direction * Math.PI / 2;
      Geometry arrow2 = this.CreateLineEndingGeometry(end, arrow2RotationAngle, LineEndingsStyle.ClosedArrow, ref end, 1);

      // The arc goes into the group after the arrows; when neither arrow is built, the bare arc is
      // returned.
      if (arrow1 != null || arrow2 != null)
      {
        var arrowsGeometry = new GeometryGroup();
        if (arrow1 != null)
        {
          arrowsGeometry.Children.Add(arrow1);
        }

        if (arrow2 != null)
        {
          arrowsGeometry.Children.Add(arrow2);
        }

        arrowsGeometry.Children.Add(pathGeometry);

        return arrowsGeometry;
      }

      return pathGeometry;
    }

    /// <summary>
    /// Gets the arc geometry.
    /// </summary>
    /// <param name="vertex">The vertex.</param>
    /// <param name="start">The start.</param>
    /// <param name="end">The end.</param>
    /// <returns>PathGeometry.</returns>
    private PathGeometry GetArcGeometry(DrawingContext drawingContext, RenderContext renderContext, Point vertex, out Point start, out Point end)
    {
      double radius = this.GetRadius(vertex);

      // Get intersections
      Point point1;
      Point point2;
      // Only point1 is used as the arc start: the crossing in the direction from X1,Y1 towards
      // X2,Y2. If the line has no length, start stays at (0,0).
      int intersections = this.GetLineCircleIntersections(vertex.X, vertex.Y, radius, new Point(this.FirstLine.X1, this.FirstLine.Y1), new Point(this.FirstLine.X2, this.FirstLine.Y2), out point1, out point2);
      
      start = intersections > 0 ? point1 : default(Point);

      Point point3;
      Point point4;
      intersections = this.GetLineCircleIntersections(vertex.X, vertex.Y, radius, new Point(this.SecondLine.X1, this.SecondLine.Y1), new Point(this.SecondLine.X2, this.SecondLine.Y2), out point3, out point4);
      
      end = intersections > 0 ? point3 : default(Point);

      // The sweep follows the signed angle from the first line's direction to the second's; WPF
      // uses y down, so a positive AngleBetween appears clockwise on screen.
      Vector line1 = new Vector(this.FirstLine.X2 - this.FirstLine.X1, this.FirstLine.Y2 - this.FirstLine.Y1);
      Vector line2 = new Vector(this.SecondLine.X2 - this.SecondLine.X1, this.SecondLine.Y2 - this.SecondLine.Y1);
      double angle = Vector.AngleBetween(line1, line2);

      //// Direction
      SweepDirection sweepDirection = angle > 0 ? SweepDirection.Clockwise : SweepDirection.Counterclockwise;

      ////// SweepFlag
      ////// startPoint, endPoints are already obtained in farthest possible position from vertex, 
      ////// since only larger arc possible from two points intersecting circle.
      ////// Thus the sweep flag is false for our case, for other cases it is to be analysed.
      bool isLargeArc = false;

      // The arc runs from the first line's crossing to the second's; with a small arc and the
      // sweep taken from the signed angle it stays inside the angle.
      var arcSegment = new ArcSegment(end, new Size(radius, radius), 0, isLargeArc, sweepDirection, true);
      var segmentCollection = new List<PathSegment>(1);
      segmentCollection.Add(arcSegment);

      var figuresCollection = new List<PathFigure>(1);
      var pathFigure = new PathFigure(start, segmentCollection, false);
      pathFigure.IsFilled = false;
      figuresCollection.Add(pathFigure);

      var pathGeometry = new PathGeometry(figuresCollection);

      // Placing the label here means each arc render can move the "[m]" text; this must follow the
      // computation of start and end.
      this.AdjustMeasurementTextPosition(start, end, radius, vertex);
      
      return pathGeometry;
    }

    /// <summary>
    /// Gets the vertex.
    /// </summary>
    /// <returns>Point.</returns>
    protected virtual Point GetVertex()
    {
      // The vertex is the first line's start point; subclasses may place it elsewhere.
      return new Point(this.FirstLine.X1, this.FirstLine.Y1);
    }

    /// <summary>
    /// Gets the radius.
    /// </summary>
    /// <param name="vertex">The vertex.</param>
    /// <returns>System.Double.</returns>
    private double GetRadius(Point vertex)
    {
      // The arc may not be longer than the shorter line, so it touches both lines. The minimum
      // wins over every other bound, in the last line.
      double maxRadius = this.GetMaxAllowedRadius(vertex);
      double minRadius = this.GetMinAllowedRadius(vertex);
      double radius = maxRadius;

      GraphicElementText graphicElementText = this.TextCollection.FirstOrDefault(value => value.TextFormat == "[m]");
      if (graphicElementText != null)
      {
        // The label must be relatively positioned so that the offsets set in
        // AdjustMeasurementTextPosition take effect.
        if (graphicElementText.PositionType != GraphicElementText.TextPositionType.RelativePosition)
        {
          graphicElementText.PositionType = GraphicElementText.TextPositionType.RelativePosition;
        }
        
        // Once drawing is done the arc passes just beyond the text: its distance from the vertex
        // plus the 2px margin. Example: text at (30,40) from the vertex gives 50 + 2 = 52, capped
        // by the maximum.
        if (this.IsDrawingFinished)
        {
          Point textPosition = graphicElementText.TextPositionHandle;
          double maxRadiusForText = Math.Sqrt(Math.Pow(textPosition.X - vertex.X, 2) + Math.Pow(graphicElementText.TextPositionHandle.Y - vertex.Y, 2)) + this.margin;
          radius = Math.Min(maxRadiusForText, maxRadius);
        }
        else
        {
          // While drawing, connected angles use three font heights as radius (12pt font gives 36);
          // other types keep it off the minimum by one font height.
          double textYOffset = this.AngleType == ConnectionType.Connected ? graphicElementText.FontSize * 3 : minRadius + graphicElementText.FontSize;
          radius = Math.Min(textYOffset, maxRadius);
        }
      }

      return radius < minRadius ? minRadius : radius;
    }

    /// <summary>
    /// Gets the min allowed radius.
    /// </summary>
    /// <param name="vertex">The vertex.</param>
    /// <returns>System.Double.</returns>
    protected virtual double GetMinAllowedRadius(Point vertex)
    {
      return 0;
    }
    
    /// <summary>
    /// Gets the max allowed radius.
    /// </summary>
    /// <param name="vertex">The vertex.</param>
    /// <returns>System.Double.</returns>
    private double GetMaxAllowedRadius(Point vertex)
    {
      // For each line the distance from the vertex to its farther end; the smaller of the two
      // bounds the radius.
      double maxLength1 = Math.Max(Point.Subtract(new Point(this.FirstLine.X1, this.FirstLine.Y1), vertex).Length, Point.Subtract(new Point(this.FirstLine.X2, this.FirstLine.Y2), vertex).Length);
      double maxLength2 = Math.Max(Point.Subtract(new Point(this.SecondLine.X1, this.SecondLine.Y1), vertex).Length, Point.Subtract(new Point(this.SecondLine.X2, this.SecondLine.Y2), vertex).Length);
      return Math.Min(maxLength1, maxLength2);
    }

    /// <summary>
    /// Gets the line circle intersections.
    /// </summary>
    /// <param name="circleX">The circle x.</param>
    /// <param name="circleY">The circle y.</param>
    /// <param name="radius">The radius.</param>
    /// <param name="point1">The point1.</param>
    /// <param name="point2">The point2.</param>
    /// <param name="intersection1">The intersection1.</param>
    /// <param name="intersection2">The intersection2.</param>
    /// <returns>System.Int32.</returns>
    private int GetLineCircleIntersections(double circleX, double circleY, double radius, Point point1, Point point2, out Point intersection1, out Point intersection2)
    {
      // Coefficients of |point1 + s*(point2-point1) - centre|^2 = r^2 as A*s^2 + B*s + C = 0; s is
      // a parameter along the infinite line, so hits beyond the segment ends are returned too.
      double a = point2.X - point1.X;
      double b = point2.Y - point1.Y;

      double A = a * a + b * b;
      double B = 2 * (a * (point1.X - circleX) + b * (point1.Y - circleY));
      double C = (point1.X - circleX) * (point1.X - circleX) + (point1.Y - circleY) * (point1.Y - circleY) - radius * radius;

      double det = B * B - 4 * A * C;

      // Small  value is used to avoid division by zero
      if (A <= 0.0000001 || det < 0)
      {
        // No real solutions.
        intersection1 = new Point(double.NaN, double.NaN);
        intersection2 = new Point(double.NaN, double.NaN);
        return 0;
      }

      double s;
      // A tangent line gives exactly one point; the second out is NaN, so callers must read
      // intersection2 only when 2 is returned.
      if (det == 0)
      {
        // One solution.
        s = -B / (2 * A);
        intersection1 = new Point(point1.X + s * a, point1.Y + s * b);
        intersection2 = new Point(double.NaN, double.NaN);

        return 1;
      }

      // Here det > 0: Get the 2 intersection points
      s = (-B + Math.Sqrt(det)) / (2 * A);
      intersection1 = new Point(point1.X + s * a, point1.Y + s * b);

      s = (-B - Math.Sqrt(det)) / (2 * A);
      intersection2 = new Point(point1.X + s * a, point1.Y + s * b);
      return 2;
    }

    /// <summary>
    /// Adjusts the measurement text position.
    /// </summary>
    /// <param name="start">The start.</param>
    /// <param name="end">The end.</param>
    /// <param name="radius">The radius.</param>
    /// <param name="vertex">The vertex.</param>
    private void AdjustMeasurementTextPosition(Point start, Point end, double radius, Point vertex)
    {
      GraphicElementText graphicElementText = this.TextCollection.FirstOrDefault(value => value.TextFormat == "[m]");
      if (graphicElementText == null)
      {
        return;
      }

      // The label goes where the ray from the vertex through the chord midpoint meets the largest
      // allowed circle, outside the arc.
      Point midPoint = new Point((start.X + end.X) / 2, (start.Y + end.Y) / 2);
      Point intersection1;
      Point intersection2;

      double maxAllowedRadius = this.GetMaxAllowedRadius(vertex);
      int intersections = this.GetLineCircleIntersections(vertex.X, vertex.Y, maxAllowedRadius, vertex, midPoint, out intersection1, out intersection2);
      Point textPosition = graphicElementText.TextPositionHandle;
      double maxRadiusForText = Math.Sqrt(Math.Pow(textPosition.X - vertex.X, 2) + Math.Pow(graphicElementText.TextPositionHandle.Y - vertex.Y, 2)) + this.margin;

      // The label is moved automatically only during drawing or when the user has put it past the
      // allowed radius; otherwise the placed position is kept.
      if (!this.IsDrawingFinished || maxRadiusForText > maxAllowedRadius)
      {
        if (intersections > 0)
        {
          // Offsets are relative to Bounds and centre the rendered text on the point.
          graphicElementText.OffsetX = intersection1.X - (graphicElementText.RenderedSize.Width / 2) - this.Bounds.X;
          graphicElementText.OffsetY = intersection1.Y - (graphicElementText.RenderedSize.Height / 2) - this.Bounds.Y;
          
          // With a positive offset the text is lifted by a further half height, so it sits clear
          // of the arc.
          if (graphicElementText.OffsetY > 0)
          {
            graphicElementText.OffsetY -= graphicElementText.RenderedSize.Height / 2;
          }
        }
      }

      if (this.ReadingDirection == ReadingDirection.Two)
      {
        double angle = Vector.AngleBetween(new Vector(1, 0), new Vector(graphicElementText.TextPositionHandle.X - vertex.X, graphicElementText.TextPositionHandle.Y - vertex.Y));
        // Turns the text a quarter turn away from its ray from the vertex, so it lies along the
        // arc. Example: a ray at 60 degrees gives 30, one at -60 gives -30.
        graphicElementText.TextRotation = angle - Math.Sign(angle) * 90;
      }
    }

    /// <summary>
    /// Renders the specified graphic element adorner layer with the specified rendering context and rendering params.
    /// </summary>
    /// <param name="drawingContext">The drawing context.</param>
    /// <param name="renderContext">The rendering context.</param>
    protected override void RenderAdornerLayerCore(DrawingContext drawingContext, RenderContext renderContext)
    {
      Brush handleBrush = SharedResources.HandleBrush;
      Pen pen = this.GetHandlePen(renderContext);

      HandleCollection handles = this.GetHandles();
      foreach (var handle in handles)
      {
        if ((int)handle.OwnerContext == 0)
        {
          continue;
        }

        drawingContext.DrawGeometry(handleBrush, pen, handle.Geometry);
      }
    }

    /// <summary>
    /// Initializes the angle graphics with the specified start point.
    /// </summary>
    /// <param name="startPoint">The start point.</param>
    protected override void InitCore(Point startPoint)
    {
      // All four endpoints start on the click point, so both lines have zero length until dragged.
      this.firstLine.X1 = startPoint.X;
      this.firstLine.Y1 = startPoint.Y;
      this.firstLine.X2 = startPoint.X;
      this.firstLine.Y2 = startPoint.Y;

      this.secondLine.X1 = startPoint.X;
      this.secondLine.Y1 = startPoint.Y;
      this.secondLine.X2 = startPoint.X;
      this.secondLine.Y2 = startPoint.Y;
    }

    /// <summary>
    /// Gets the name of the icon.
    /// </summary>
    /// <returns>The icon name</returns>
    protected override string GetIconNameCore()
    {
      return "OverlayAngle";
    }

    /// <summary>
    /// Gets the geometry of angle graphices.
    /// </summary>
    /// <returns>Geometry.</returns>
    protected override Geometry GetGeometryCore()
    {
      // With only one line the geometry holds that line alone.
      if (this.FirstLine == null && this.SecondLine == null)
      {
        return null;
      }

      var geometries = new GeometryGroup();
      var streamGeometry = new StreamGeometry();
      using (StreamGeometryContext ctx = streamGeometry.Open())
      {
        if (this.FirstLine != null)
        {
          ctx.BeginFigure(new Point(this.FirstLine.X1, this.FirstLine.Y1), false, false);
          ctx.LineTo(new Point(this.FirstLine.X2, this.FirstLine.Y2), true, true);
        }

        if (this.SecondLine != null)
        {
          ctx.BeginFigure(new Point(this.SecondLine.X1, this.SecondLine.Y1), false, false);
          ctx.LineTo(new Point(this.SecondLine.X2, this.SecondLine.Y2), true, true);
        }
      }

      // Freezing the stream makes it read-only before it goes into the group.
      streamGeometry.Freeze();

      geometries.Children.Add(streamGeometry);

      Geometry geometry = this.ExtendGetGeometryCore();
      if (geometry != null)
      {
        geometries.Children.Add(geometry);
      }

      return geometries;
    }

    /// <summary>
    /// Extends the geometry core.
    /// </summary>
    /// <returns>Geometry.</returns>
    protected virtual Geometry ExtendGetGeometryCore()
    {
      return null;
    }

    /// <summary>
    /// Copies geometry from source element.
    /// </summary>
    /// <param name="sourceElement">The source element.</param>
    protected override void CopyGeometryFromCore(GraphicElement sourceElement)
    {
      var source = sourceElement as AngleGraphics;
      if (source != null)
      {
        if (source.FirstLine != null)
        {
          // Lines built here are not subscribed to PropertyChanged, unlike those made in InitState
          // or set via the properties.
          if (this.firstLine == null)
          {
            this.firstLine = new LineGraphics();
          }

          this.firstLine.CopyGeometryFrom(source.FirstLine);
        }

        if (source.SecondLine != null)
        {
          if (this.secondLine == null)
          {
            this.secondLine = new LineGraphics();
          }

          this.secondLine.CopyGeometryFrom(source.SecondLine);
        }
      }
    }

    /// <summary>
    /// Gets the rotation of dimension element.
    /// </summary>
    /// <returns>Dimension element rotation</returns>
    protected override double GetDimensionRotationCore()
    {
      // The unsigned angle between the two line directions, in degrees from 0 to 180.
      return Math.Abs(Vector.AngleBetween(new Vector(this.FirstLine.X2 - this.FirstLine.X1, this.FirstLine.Y2 - this.FirstLine.Y1), new Vector(this.SecondLine.X2 - this.SecondLine.X1, this.SecondLine.Y2 - this.SecondLine.Y1)));
    }

    /// <summary>
    /// Gets the points.
    /// </summary>
    /// <returns>List of points</returns>
    protected override IList<Point> GetPointsCore()
    {
      if (this.FirstLine != null && this.SecondLine != null)
      {
        return new List<Point>
        {
          new Point(this.FirstLine.X1, this.FirstLine.Y1),
          new Point(this.FirstLine.X2, this.FirstLine.Y2),

          new Point(this.SecondLine.X1, this.SecondLine.Y1),
          new Point(this.SecondLine.X2, this.SecondLine.Y2)
        };
      }

      // Null when either line is absent.
      return null;
    }

    /// <summary>
    /// Called when [element property changed].
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="PropertyChangedEventArgs" /> instance containing the event data.</param>
    protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Only geometry changes in a line are passed on, as this element's own Geometry change.
      if (e.PropertyName == "Geometry")
      {
        this.OnPropertyChanged("Geometry");
      }
    }

    /// <summary>
    /// Inits the state.
    /// </summary>
    private void InitState()
    {
      this.SetMetadata(new GraphicElementMetadata(GraphicElementMetadata.GraphicElementFeatures.HasLines | GraphicElementMetadata.GraphicElementFeatures.HasText));
      
      this.LineBeginStyle = LineEndingsStyle.Flat;
      // With the arc feature on, its arrows replace the arrow at the line end.
      this.LineEndStyle = ZENLicensor.Instance.IsEnabledZENMat ? LineEndingsStyle.Flat : LineEndingsStyle.ClosedArrow;

      this.firstLine = new LineGraphics();
      this.firstLine.PropertyChanged += this.OnElementPropertyChanged;

      this.secondLine = new LineGraphics();
      this.secondLine.X2 = 0;
      this.secondLine.Y2 = 0;
      this.secondLine.PropertyChanged += this.OnElementPropertyChanged;

      this.angleType = ConnectionType.Connected;
      this.IsRotationEnable = false;
    }
  }
}
