namespace Zenlelio.Micro.Graphics
{
  using System;
  using System.Collections.ObjectModel;
  using System.Windows;
  using System.Windows.Input;
  using System.Windows.Media;
  using Zenlelio.Micro.Reflection;

  /// <summary>
  /// Rulers to acquire a distance between two points.
  /// </summary>
  [GraphicElement("CaliperGraphics", "Overlay", "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayCaliper", FeatureGroup.Line, FeatureGroup.Image)]
  public class CaliperGraphics : GraphicElement
  {
    #region private members

    private const LineEndingsStyle defaultEndingStyle = LineEndingsStyle.ClosedArrow;

    private ObservablePointCollection points;
    private LineGraphics baseline1;
    private LineGraphics baseline2;
    private LineGraphics normalLine;

    /// <summary>
    /// Cached signed offset along BaseLine1; the getter recomputes it from the lines, so this field
    /// is only authoritative between a setter call and CreateCaliper.
    /// </summary>
    private double deltaX;
    /// <summary>
    /// Cached signed length of NormalLine; positive or negative depending on which side of
    /// BaseLine1 the normal points.
    /// </summary>
    private double deltaY;

    #endregion private members

    #region public members

    /// <summary>
    /// Initializes a new instance of the <see cref="Zenlelio.Micro.Graphics.CaliperGraphics"/> class.
    /// </summary>
    public CaliperGraphics()
      : this("CaliperGraphics")
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Zenlelio.Micro.Graphics.CaliperGraphics"/> class.
    /// </summary>
    /// <param name="category">system category of Caliper</param>
    protected CaliperGraphics(string category)
      : base(category)
    {
      this.SetMetadata(new GraphicElementMetadata(GraphicElementMetadata.GraphicElementFeatures.HasLines |
      GraphicElementMetadata.GraphicElementFeatures.HasText | GraphicElementMetadata.GraphicElementFeatures.HasMeasure));
      // NormalLine must exist before the ending styles below are set; assigning it through the
      // property also subscribes to its geometry changes.
      if (this.NormalLine == null)
      {
        this.NormalLine = new LineGraphics();
      }

      this.NormalLine.LineBeginStyle = defaultEndingStyle;
      this.NormalLine.LineEndStyle = defaultEndingStyle;
      // The caliper is kept axis-aligned to its base line, so free rotation through the base
      // element is turned off.
      this.IsRotationEnable = false;

      // Keeps the three child lines in step with property changes made on the caliper itself.
      this.PropertyChanged += this.OnCaliperGraphicsPropertyChanged;
    }

    /// <summary>
    /// Gets or sets the intial line graphics between caliper elements x axis and edge of image element.
    /// </summary>
    /// <value>LineGraphics</value>
    public LineGraphics BaseLine1
    {
      get
      {
        return this.baseline1;
      }

      set
      {
        // Re-assigning the same line is a no-op, so the handler is never attached twice.
        if (this.baseline1 != value)
        {
          if (this.baseline1 != null)
          {
            // Detach from the old line so a replaced line no longer raises Geometry on this
            // caliper.
            this.baseline1.PropertyChanged -= this.OnElementPropertyChanged;
          }

          this.baseline1 = value;
          if (this.baseline1 != null)
          {
            // A new line takes the caliper's stroke and colours on assignment.
            this.baseline1.CopyRenderPropertiesFrom(this);
            this.baseline1.PropertyChanged += this.OnElementPropertyChanged;
          }
        }
      }
    }

    /// <summary>
    /// Gets or sets the line graphics corresponding to the intial line graphics between caliper element's x axis and edge of image element.
    /// </summary>
    /// <value>LineGraphics</value>
    public LineGraphics BaseLine2
    {
      get
      {
        return this.baseline2;
      }

      set
      {
        if (this.baseline2 != value)
        {
          if (this.baseline2 != null)
          {
            this.baseline2.PropertyChanged -= this.OnElementPropertyChanged;
          }

          this.baseline2 = value;
          if (this.baseline2 != null)
          {
            this.baseline2.CopyRenderPropertiesFrom(this);
            this.baseline2.PropertyChanged += this.OnElementPropertyChanged;
          }
        }
      }
    }

    /// <summary>
    /// Gets or sets the normal line between caliper element's x axis and edge of image element.
    /// </summary>
    /// <value>LineGraphics</value>
    public LineGraphics NormalLine
    {
      get
      {
        return this.normalLine;
      }

      set
      {
        if (this.normalLine != value)
        {
          if (this.normalLine != null)
          {
            this.normalLine.PropertyChanged -= this.OnElementPropertyChanged;
          }

          this.normalLine = value;
          if (this.normalLine != null)
          {
            this.normalLine.CopyRenderPropertiesFrom(this);
            // Measurement visibility follows the caliper, since the measurement text is shown on
            // the normal line.
            this.normalLine.IsMeasurementVisible = this.IsMeasurementVisible;
            // Makes handle 0 of the normal line visible; the adorner draws only handles whose
            // index is listed here.
            this.normalLine.VisibleHandles.Add(0);
            this.normalLine.PropertyChanged += this.OnElementPropertyChanged;
          }
        }
      }
    }

    /// <summary>
    /// Gets or sets the length between normal line and x axis of the caliper element.
    /// </summary>
    /// <value>Double</value>
    public double DeltaX
    {
      get
      {
        if (this.NormalLine != null && this.BaseLine1 != null)
        {
          // Signed projection: the distance from BaseLine1's start to NormalLine's foot, negative
          // when the foot lies behind the start. With the base along +X, a foot at (-5,0) gives
          // -5, since the angle is 180°.
          Vector b1 = new Vector(this.BaseLine1.X2 - this.BaseLine1.X1, this.BaseLine1.Y2 - this.BaseLine1.Y1);
          Vector p1 = new Vector(this.NormalLine.X1 - this.BaseLine1.X1, this.NormalLine.Y1 - this.BaseLine1.Y1);
          this.deltaX = p1.Length * ((Math.Abs(Vector.AngleBetween(b1, p1)) < 90.0) ? 1 : -1);
        }
        else
        {
          this.deltaX = 0;
        }

        return this.deltaX;
      }

      set
      {
        // CreateCaliper uses both cached fields, so deltaY must already hold the current value; it
        // is only refreshed when the DeltaY getter runs.
        if (this.deltaX != value)
        {
          this.deltaX = value;
          // Rebuilds NormalLine and BaseLine2 as new objects, so references held to the old lines
          // go stale.
          this.CreateCaliper(this.deltaX, this.deltaY);
          this.OnPropertyChanged("Geometry");
          this.OnVisualPropertyChanged("DeltaX");
        }
      }
    }

    /// <summary>
    /// Gets or sets the length between Normal and x axis of the caliper element.
    /// </summary>
    /// <value>Double</value>
    public double DeltaY
    {
      get
      {
        if (this.NormalLine != null && this.BaseLine1 != null)
        {
          // The sign of the cross product tells which side of BaseLine1 NormalLine points to; a
          // zero-length normal or base gives 0.
          Vector b1 = new Vector(this.BaseLine1.X2 - this.BaseLine1.X1, this.BaseLine1.Y2 - this.BaseLine1.Y1);
          Vector p1 = new Vector(this.NormalLine.X2 - this.NormalLine.X1, this.NormalLine.Y2 - this.NormalLine.Y1);
          this.deltaY = p1.Length * Math.Sign(Vector.CrossProduct(b1, p1));
        }
        else
        {
          this.deltaY = 0;
        }

        return this.deltaY;
      }

      set
      {
        if (this.deltaY != value)
        {
          this.deltaY = value;
          this.CreateCaliper(this.deltaX, this.deltaY);
          this.OnPropertyChanged("Geometry");
          this.OnVisualPropertyChanged("DeltaY");
        }
      }
    }

    /// <summary>
    /// Gets or sets the points of each x,y point of Caliper.
    /// </summary>
    /// <value>points</value>
    public ObservablePointCollection Points
    {
      get
      {
        if (this.points == null)
        {
          this.points = new ObservablePointCollection();
        }

        // The getter rebuilds the collection on every read in the order normal, base1, base2, so a
        // reference kept from an earlier read is overwritten.
        this.points.Clear();
        Collection<Point> pointList = this.points;
        if (this.normalLine != null)
        {
          pointList.Add(new Point(this.normalLine.X1, this.normalLine.Y1));
          pointList.Add(new Point(this.normalLine.X2, this.normalLine.Y2));
        }

        if (this.baseline1 != null)
        {
          pointList.Add(new Point(this.baseline1.X1, this.baseline1.Y1));
          pointList.Add(new Point(this.baseline1.X2, this.baseline1.Y2));
        }

        if (this.baseline2 != null)
        {
          pointList.Add(new Point(this.baseline2.X1, this.baseline2.Y1));
          pointList.Add(new Point(this.baseline2.X2, this.baseline2.Y2));
        }

        return this.points;
      }

      set
      {
        if (this.points != value)
        {
          this.points = value;
          // Indices 0 to 5 are read below, so only a 6-point list rebuilds the lines. Any other
          // count stores the list but leaves the lines unchanged.
          if (this.points != null && this.points.Count == 6)
          {
            this.BaseLine1 = new LineGraphics();
            this.BaseLine2 = new LineGraphics();
            this.NormalLine = new LineGraphics();

            // Index order must match the getter: 0-1 normal line, 2-3 BaseLine1, 4-5 BaseLine2.
            this.baseline1.X1 = this.points[2].X;
            this.baseline1.Y1 = this.points[2].Y;
            this.baseline1.X2 = this.points[3].X;
            this.baseline1.Y2 = this.points[3].Y;
            this.normalLine.VisibleHandles.Add(0);
            this.normalLine.X1 = this.points[0].X;
            this.normalLine.Y1 = this.points[0].Y;
            this.normalLine.X2 = this.points[1].X;
            this.normalLine.Y2 = this.points[1].Y;
            this.baseline2.X1 = this.points[4].X;
            this.baseline2.Y1 = this.points[4].Y;
            this.baseline2.X2 = this.points[5].X;
            this.baseline2.Y2 = this.points[5].Y;
          }

          this.OnPropertyChanged("Geometry");
          this.OnVisualPropertyChanged("Points");
        }
      }
    }

    #endregion public members

    #region protected members

    /// <summary>
    /// Scales the image transform core.
    /// </summary>
    /// <param name="scale">Scale used while rendering the element</param>
    public override void ScaleImageTransform(double scale)
    {
      base.ScaleImageTransform(scale);
      // Throws if any child line is null; the constructor and loaders normally create them.
      this.BaseLine1.ScaleImageTransform(scale);
      this.NormalLine.ScaleImageTransform(scale);
      this.BaseLine2.ScaleImageTransform(scale);
    }

    /// <summary>
    /// Transforms an element.
    /// </summary>
    /// <param name="transform">The transform for this element.</param>
    protected override void TransformCore(Transform transform)
    {
      if (transform == null)
      {
        return;
      }

      // A scale would distort perpendicularity, so only BaseLine1 is scaled. The normal and second
      // base line are then rebuilt from the scaled end point so they stay perpendicular and
      // parallel.
      if (transform is ScaleTransform)
      {
        this.BaseLine1.Transform(transform);

        // The scaled tip of the normal line anchors the rebuilt normal and BaseLine2.
        Point anotherPoint = transform.Transform(new Point(this.NormalLine.X2, this.NormalLine.Y2));
        Point pl1s, pl2s;
        pl1s = new Point();
        pl2s = new Point();

        LineGraphics baseLine = this.BaseLine1;
        // Drops the tip onto BaseLine1 to get the new foot of the normal.
        GeometryHelper.NormalPoint(new Point(baseLine.X1, baseLine.Y1), new Point(baseLine.X2, baseLine.Y2), anotherPoint, out pl1s);

        this.NormalLine.X1 = pl1s.X;
        this.NormalLine.Y1 = pl1s.Y;
        this.NormalLine.X2 = anotherPoint.X;
        this.NormalLine.Y2 = anotherPoint.Y;

        // pl1s is reused here as an output and no longer holds the normal's foot.
        GeometryHelper.ParallelLinePoint(new Point(baseLine.X1, baseLine.Y1), new Point(baseLine.X2, baseLine.Y2), anotherPoint, out pl1s, out pl2s);

        this.BaseLine2.X1 = pl1s.X;
        this.BaseLine2.Y1 = pl1s.Y;
        this.BaseLine2.X2 = pl2s.X;
        this.BaseLine2.Y2 = pl2s.Y;
      }
      else
      {
        this.BaseLine1.Transform(transform);
        this.BaseLine2.Transform(transform);
        this.NormalLine.Transform(transform);
      }

      this.SetModified();
    }

    /// <summary>
    /// Gets the points of an element.
    /// </summary>
    /// <returns>The points of an element.</returns>
    protected override System.Collections.Generic.IList<Point> GetPointsCore()
    {
      // Only the normal line's two points are reported as the element's points; the base lines are
      // not included.
      if (this.NormalLine != null)
      {
        System.Collections.Generic.IList<Point> result = new System.Collections.Generic.List<Point>();
        result.Add(new Point(this.NormalLine.X1, this.NormalLine.Y1));
        result.Add(new Point(this.NormalLine.X2, this.NormalLine.Y2));
        return result;
      }

      return null;
    }

    /// <summary>
    /// Load data from XML node into the class
    /// </summary>
    /// <param name="st">object of Storage from where element data has to be loaded</param>
    protected override void LoadFromXmlCore(IXStorage st)
    {
      base.LoadFromXmlCore(st);

      // The base line is created without the setter, so it is not subscribed or styled until it is
      // assigned through the property again.
      if (this.baseline1 == null)
      {
        this.baseline1 = new LineGraphics();
      }

      IXStorage elementSt = st.GetElement("Geometry");

      if (elementSt != null)
      {
        elementSt.LoadElementData("BaseLine", this.baseline1);
        // Missing values keep the current cached fields as defaults.
        this.deltaX = elementSt.GetElementValue("DeltaX", this.deltaX);
        this.deltaY = elementSt.GetElementValue("DeltaY", this.deltaY);

        // NormalLine and BaseLine2 are not stored; they are rebuilt from BaseLine1 and the two
        // deltas.
        this.CreateCaliper(this.deltaX, this.deltaY);
      }
    }

    /// <summary>
    /// Save data from class to XML node
    /// </summary>
    /// <param name="st">object of Storage to where element data has to be saved</param>
    protected override void SaveToXmlCore(IXStorage st)
    {
      base.SaveToXmlCore(st);

      IXStorage elementSt = st.OpenElement("Geometry");

      if (this.BaseLine1 != null)
      {
        elementSt.SaveElementData("BaseLine", this.BaseLine1);
      }

      if (this.NormalLine != null)
      {
        // Reading the getters recomputes the deltas from the current lines rather than saving
        // possibly stale cached fields.
        elementSt.SetElementValue("DeltaX", this.DeltaX);
        elementSt.SetElementValue("DeltaY", this.DeltaY);
      }
    }

    /// <summary>
    /// Updates the size of the NormalLine handles.
    /// </summary>
    /// <param name="handleSizeReset">if set to <c>true</c> [handle size reset].</param>
    protected override void UpdateHandleSizeCore(bool handleSizeReset)
    {
      base.UpdateHandleSizeCore(handleSizeReset);

      if (this.NormalLine != null)
      {
        this.NormalLine.HandleSize = this.HandleSize;
      }
    }

    /// <summary>
    /// Gets the handles.
    /// </summary>
    /// <returns>Returns the handles</returns>
    protected override HandleCollection GetHandlesCore()
    {
      HandleCollection handles = new HandleCollection();

      if (this.NormalLine != null)
      {
        this.NormalLine.HandleSize = this.HandleSize;
        HandleCollection baseHandles = this.NormalLine.GetHandles();

        foreach (Handle h in baseHandles)
        {
          h.OwnerParent = this;
          handles.Add(h);
        }
      }

      if (this.BaseLine1 != null)
      {
        this.BaseLine1.HandleSize = this.HandleSize;
        HandleCollection baseHandles = this.BaseLine1.GetHandles();

        foreach (Handle h in baseHandles)
        {
          h.OwnerParent = this;
          handles.Add(h);
        }
      }

      // The whole caliper outline, widened to twice the handle size, acts as the move handle with
      // index 0.
      Geometry geometry = this.GetGeometry();
      if (geometry != null)
      {
        geometry = geometry.GetWidenedPathGeometry(new Pen(this.Stroke, this.HandleSize * 2));
        handles.Add(new Handle(this, 0, geometry, Cursors.ScrollAll));
      }

      int i = 0;
      foreach (GraphicElementText t in this.TextCollection)
      {
        t.AddTextHandles(handles, i);
        ++i;
      }

      return handles;
    }

    /// <summary>
    /// Updates the distance of NormalLine
    /// </summary>
    /// <param name="renderContext">The render context.</param>
    protected override void UpdateHandlesCore(RenderContext renderContext)
    {
      if (this.NormalLine != null)
      {
        this.NormalLine.UpdateHandles(renderContext);
      }

      if (this.BaseLine1 != null)
      {
        this.BaseLine1.UpdateHandles(renderContext);
      }

      if (this.BaseLine2 != null)
      {
        this.BaseLine2.UpdateHandles(renderContext);
      }

      base.UpdateHandlesCore(renderContext);
    }

    /// <summary>
    /// Intersectses the rect
    /// </summary>
    /// <param name="rect">Specifies the rect</param>
    /// <returns>true if Intersectses the rect else false</returns>
    protected override bool IntersectsRectCore(Rect rect)
    {
      Geometry geometry = this.GetGeometry();
      if (geometry != null)
      {
        RectangleGeometry stripGeometry = new RectangleGeometry(rect);

        Geometry g = geometry.GetWidenedPathGeometry(new Pen(this.Stroke, this.HandleSize * 2));
        Geometry fg = GeometryHelper.GetTransformedGeometry(g, this.GetRotateTransform());

        IntersectionDetail detail = stripGeometry.FillContainsWithDetail(fg);
        if (detail != IntersectionDetail.Empty)
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Renders the element
    /// </summary>
    /// <param name="drawingContext">Specifies the drawingContext</param>
    /// <param name="renderContext">Specifies the render context</param>
    protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
    {
      if (this.BaseLine1 != null)
      {
        this.BaseLine1.Render(drawingContext, renderContext);
      }

      if (this.NormalLine != null)
      {
        this.NormalLine.Render(drawingContext, renderContext);
      }
    }

    /// <summary>
    /// Renders the adorner layer core.
    /// </summary>
    /// <param name="drawingContext">The drawing context.</param>
    /// <param name="renderContext">Render context</param>
    protected override void RenderAdornerLayerCore(DrawingContext drawingContext, RenderContext renderContext)
    {
      HandleCollection handles = this.GetHandles();
      if (handles == null)
      {
        return;
      }

      Brush pointerBrush = SharedResources.HandleBrush;

      Pen pointerPen = this.GetHandlePen(renderContext);
      foreach (Handle handle in handles)
      {
        // Index 0 is the move handle and is never drawn. Positive indices are drawn only if the
        // owning line lists them as visible. Negative indices, such as text handles, are always
        // drawn.
        int handleIndex = (int)handle.OwnerContext;
        if (handleIndex > 0)
        {
          if ((handle.Owner == this.BaseLine1 && this.BaseLine1.VisibleHandles.Contains(handleIndex)) ||
            (handle.Owner == this.NormalLine && this.NormalLine.VisibleHandles.Contains(handleIndex)))
          {
            drawingContext.DrawGeometry(pointerBrush, pointerPen, handle.Geometry);
          }
        }
        else if (handleIndex < 0)
        {
          drawingContext.DrawGeometry(pointerBrush, pointerPen, handle.Geometry);
        }
      }
    }

    /// <summary>
    /// Inits the start point.
    /// </summary>
    /// <param name="startPoint">Specifies the start point</param>
    protected override void InitCore(Point startPoint)
    {
      if (this.BaseLine1 == null)
      {
        this.BaseLine1 = new LineGraphics();
      }

      // Both end points start at the click so the base line has zero length until dragged;
      // CreateCaliper would then normalise a zero vector.
      this.BaseLine1.X1 = startPoint.X;
      this.BaseLine1.Y1 = startPoint.Y;
      this.BaseLine1.X2 = startPoint.X;
      this.BaseLine1.Y2 = startPoint.Y;
    }

    /// <summary>
    /// Gets the geometry core.
    /// </summary>
    /// <returns>Geometry</returns>
    protected override Geometry GetGeometryCore()
    {
      if (this.BaseLine1 == null)
      {
        return null;
      }

      StreamGeometry streamGeometry = new StreamGeometry();
      using (StreamGeometryContext c = streamGeometry.Open())
      {
        c.BeginFigure(new Point(this.BaseLine1.X1, this.BaseLine1.Y1), false, false);
        c.LineTo(new Point(this.BaseLine1.X2, this.BaseLine1.Y2), true, true);

        if (this.NormalLine != null)
        {
          c.BeginFigure(new Point(this.NormalLine.X1, this.NormalLine.Y1), false, false);
          c.LineTo(new Point(this.NormalLine.X2, this.NormalLine.Y2), true, true);
        }
      }

      // Frozen so the geometry can be shared and cached without change notifications.
      streamGeometry.Freeze();

      return streamGeometry;
    }

    /// <summary>
    /// Gets name of the icon.
    /// </summary>
    /// <returns>name of the icon</returns>
    protected override string GetIconNameCore()
    {
      return "OverlayCaliper";
    }

    /// <summary>
    /// Copies geometry from.
    /// </summary>
    /// <param name="sourceElement">Specifies the source element</param>
    protected override void CopyGeometryFromCore(GraphicElement sourceElement)
    {
      CaliperGraphics source = sourceElement as CaliperGraphics;
      if (source != null)
      {
        if (source.BaseLine1 != null)
        {
          if (this.BaseLine1 == null)
          {
            this.BaseLine1 = new LineGraphics();
          }

          this.BaseLine1.CopyGeometryFrom(source.BaseLine1);
        }

        if (source.BaseLine2 != null)
        {
          if (this.BaseLine2 == null)
          {
            this.BaseLine2 = new LineGraphics();
          }

          this.BaseLine2.CopyGeometryFrom(source.BaseLine2);
        }

        if (source.NormalLine != null)
        {
          if (this.NormalLine == null)
          {
            this.NormalLine = new LineGraphics();
          }

          this.NormalLine.CopyGeometryFrom(source.NormalLine);
        }
      }
    }

    /// <summary>
    /// Copies all properties from.
    /// </summary>
    /// <param name="sourceElement">Specifies the source element</param>
    protected override void CopyAllPropertiesFromCore(GraphicElement sourceElement)
    {
      CaliperGraphics source = sourceElement as CaliperGraphics;
      if (source != null)
      {
        this.ClassId = sourceElement.ClassId;
        this.GroupId = sourceElement.GroupId;
        this.Name = sourceElement.Name;
        this.TextCollection.CopyFrom(sourceElement.TextCollection);

        if (sourceElement.Metadata.ElementInfo != null)
        {
          this.Metadata.ElementInfo = sourceElement.Metadata.ElementInfo.Clone();
        }

        this.IsMeasurementVisible = sourceElement.IsMeasurementVisible;
        this.CopyRenderPropertiesFrom(source);

        if (this.BaseLine1 == null)
        {
          this.BaseLine1 = new LineGraphics();
        }

        // source.BaseLine1 etc. may be null here; the copy is passed through unchecked.
        this.BaseLine1.CopyAllPropertiesFrom(source.BaseLine1);

        if (this.BaseLine2 == null)
        {
          this.BaseLine2 = new LineGraphics();
        }

        this.BaseLine2.CopyAllPropertiesFrom(source.BaseLine2);

        if (this.NormalLine == null)
        {
          this.NormalLine = new LineGraphics();
        }

        this.NormalLine.CopyAllPropertiesFrom(source.NormalLine);
      }
    }

    /// <summary>
    /// Copies the render properties from.
    /// </summary>
    /// <param name="referenceElement">Specifies the reference element</param>
    protected override void CopyRenderPropertiesFromCore(GraphicElement referenceElement)
    {
      base.CopyRenderPropertiesFromCore(referenceElement);
      CaliperGraphics source = referenceElement as CaliperGraphics;
      if (source != null)
      {
        if (this.BaseLine1 == null)
        {
          this.BaseLine1 = new LineGraphics();
        }

        this.BaseLine1.CopyRenderPropertiesFrom(source.BaseLine1);

        if (this.BaseLine2 == null)
        {
          this.BaseLine2 = new LineGraphics();
        }

        this.BaseLine2.CopyRenderPropertiesFrom(source.BaseLine2);

        if (this.NormalLine == null)
        {
          this.NormalLine = new LineGraphics();
        }

        this.NormalLine.CopyRenderPropertiesFrom(source.NormalLine);
      }
    }

    /// <summary>
    /// Sets the measurement text core.
    /// </summary>
    protected override void SetMeasurementTextCore()
    {
      if (this.NormalLine != null)
      {
        this.NormalLine.MeasurementText = this.MeasurementText;
      }
    }

    /// <summary>
    /// Sets the measurement text without notification core.
    /// </summary>
    /// <param name="text">a string consisting of measurement information for rehsowing of overlay</param>
    protected override void SetMeasurementTextWithoutNotificationCore(string text)
    {
      if (this.NormalLine != null)
      {
        this.NormalLine.SetMeasurementTextWithoutNotification(text);
      }
    }

    /// <summary>
    /// Enables the measurement text core.
    /// </summary>
    /// <param name="enable">if set to <c>true</c> [enable].</param>
    protected override void EnableMeasurementTextCore(bool enable)
    {
      if (this.NormalLine != null)
      {
        this.NormalLine.IsMeasurementVisible = enable;
      }
    }

    /// <summary>
    /// Enables the annotation text core.
    /// </summary>
    /// <param name="enable">if set to <c>true</c> [enable].</param>
    protected override void EnableAnnotationTextCore(bool enable)
    {
      bool isAnnotationText = false;
      int index = 0;
      foreach (GraphicElementText t in this.TextCollection)
      {
        // index ends at the first annotation text, or at Count when none is found, which is the
        // slot the added text takes.
        if (t.Name.Contains("Annotation"))
        {
          isAnnotationText = true;
          break;
        }

        ++index;
      }

      if (this.IsAnnotationVisible)
      {
        if (!isAnnotationText)
        {
          GraphicElementText text = new GraphicElementText("Annotation", this);

          text.PositionType = GraphicElementText.TextPositionType.AlignPosition;
          // These alignments are set on the caliper itself, not on the new text.
          this.HorizontalAlignment = HorizontalAlignment.Left;
          this.VerticalAlignment = VerticalAlignment.Top;
          text.IsAlignEnable = true;
          text.IsMovable = true;
          text.IsEditable = false;

          this.TextCollection.Add(text);
        }

        // The text is shown by giving it a format and hidden by clearing it; the element is kept
        // either way.
        this.TextCollection[index].TextFormat = "[a]";
      }
      else
      {
        if (isAnnotationText)
        {
          this.TextCollection[index].TextFormat = string.Empty;
        }
      }
    }
    #endregion protected members

    #region private members

    /// <summary>
    /// Property Change
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="e">an instance containing the event data</param>
    private void OnCaliperGraphicsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      this.ResyncProperty(e.PropertyName, this.BaseLine1);
      this.ResyncProperty(e.PropertyName, this.BaseLine2);
      this.ResyncProperty(e.PropertyName, this.NormalLine);
    }

    /// <summary>
    /// Create Caliper with legs of a given length and orientation angle.
    /// </summary>
    /// <param name="dx">Specifies the dx</param>
    /// <param name="dy">Specifies the dy</param>
    private void CreateCaliper(double dx, double dy)
    {
      if (this.BaseLine1 == null)
      {
        return;
      }

      // Replaces the normal line, so its subscription and visible handles are set up again by the
      // setter.
      this.NormalLine = new LineGraphics();

      Vector b1 = new Vector(this.BaseLine1.X2 - this.BaseLine1.X1, this.BaseLine1.Y2 - this.BaseLine1.Y1);
      b1.Normalize();
      Vector p1 = Vector.Multiply(dx, b1);
      this.NormalLine.X1 = this.BaseLine1.X1 + p1.X;
      this.NormalLine.Y1 = this.BaseLine1.Y1 + p1.Y;
      // dy's sign picks a quarter turn of +90° or -90°; dy of 0 gives angle 0, so the normal then
      // lies along the base line with zero length.
      double angle = ((Math.PI * Math.Sign(dy)) / 2);

      Vector b2;
      b2 = new Vector();
      // Standard 2D rotation of the base direction. For b1=(1,0) and angle +90° this gives (0,1).
      b2.X = b1.X * Math.Cos(angle) - b1.Y * Math.Sin(angle);
      b2.Y = b1.X * Math.Sin(angle) + b1.Y * Math.Cos(angle);
      b2.Normalize();

      this.NormalLine.X2 = this.NormalLine.X1 + b2.X * Math.Abs(dy);
      this.NormalLine.Y2 = this.NormalLine.Y1 + b2.Y * Math.Abs(dy);

      this.NormalLine.LineBeginStyle = defaultEndingStyle;
      this.NormalLine.LineEndStyle = defaultEndingStyle;

      this.BaseLine2 = new LineGraphics();

      Point pl1, pl2;
      pl1 = new Point();
      pl2 = new Point();

      // BaseLine2 is placed parallel to BaseLine1 at |dy| through the normal's tip.
      GeometryHelper.ParallelLineDistance(
        new Point(this.BaseLine1.X1, this.BaseLine1.Y1),
        new Point(this.BaseLine1.X2, this.BaseLine1.Y2),
        new Point(this.NormalLine.X2, this.NormalLine.Y2),
        Math.Abs(dy),
        out pl1,
        out pl2);

      this.BaseLine2.X1 = pl1.X;
      this.BaseLine2.Y1 = pl1.Y;
      this.BaseLine2.X2 = pl2.X;
      this.BaseLine2.Y2 = pl2.Y;
    }

    /// <summary>
    /// Raise Geometry property change if geometry of base line or normal line is changed
    /// </summary>
    /// <param name="sender">The sender</param>
    /// <param name="e">An instance containing the event parameters</param>
    private void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "Geometry")
      {
        this.OnPropertyChanged("Geometry");
      }
    }
    #endregion private members
  }
}
