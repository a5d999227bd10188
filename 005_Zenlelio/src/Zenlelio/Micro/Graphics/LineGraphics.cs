/*
 * Models a straight two-point overlay element: four coordinates define the segment, and each
 * coordinate setter raises a "Geometry" change and a visual change. Rendering combines the segment
 * with begin and end line-ending shapes, sized with the scale captured at render time and
 * optionally placed and turned by a custom end position and angle offset. Editing handles come
 * from the visibleHandles id list. A PropertyChanged subscription, added when annotation or ID
 * text is enabled, realigns those texts to the line's angle. Coordinates are saved to and loaded
 * from a "Geometry" storage element, and transforms move both endpoints.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using Zenlelio.Micro.Base;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Graphics
{
  /// <summary>
  /// This class represent an line element
  /// </summary>  
  [SimplyConnectedManifold(1)]
  [GraphicElement("LineGraphics", "Overlay", "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayLine", FeatureGroup.Line, FeatureGroup.Image)]
  public class LineGraphics : GraphicElement
  {
    /// <summary>
    /// Endpoint coordinates. With these defaults a new line runs from (0,0) to (1,1), so it has a
    /// non-zero length (about 1.414) before Init or InitCore set real points.
    /// </summary>
    private double x1;
    private double y1;
    private double x2 = 1.0d;
    private double y2 = 1.0d;
    /// <summary>
    /// Render scale handed to CreateLineEndingGeometry. It stays 1.0 until the first RenderCore
    /// call, so ending geometry built before any render uses scale 1.
    /// </summary>
    private double actualScale = 1.0d;
    /// <summary>
    /// Ids of the handles this line offers: GetLineHandles builds point handles only for ids it
    /// finds here and returns no collection at all when the list is null.
    /// </summary>
    private List<int> visibleHandles;

    // Added to support patched line ending positions
    bool isCustomLineEndingPositionEnabled = false;
    /// <summary>
    /// Used only while isCustomLineEndingPositionEnabled is true. The position replaces (X2, Y2) as
    /// the place the end ending is drawn, and the offset is added in radians to the line angle.
    /// </summary>
    Point customEndLineEndingPosition;
    double customEndLineEndingAngleOffset;

    /// <summary>
    /// Creates a graphics object
    /// </summary>
    public LineGraphics()
        : this("LineGraphics")
    {
    }

    /// <summary>
    /// Creates a graphics object
    /// </summary>
    /// <param name="category">category of a graphics object</param>
    protected LineGraphics(string category)
        : base(category)
    {      
      // Runs before a derived constructor body, so a subclass that calls SetMetadata afterwards,
      // as ArrowGraphics does, replaces the features set here.
      this.InitState();
    }

    private enum ArrowOrigin
    {
      Begin = 0,
      End = 1,
    }

    /// <summary>
    /// Returns the live list rather than a copy, so callers that add or remove ids change which
    /// handles GetHandlesCore builds next time.
    /// </summary>
    public List<int> VisibleHandles
    {
      get
      {
        return this.visibleHandles;
      }
    }

    /// <summary>
    /// The setter does nothing for an equal value, so reassigning a coordinate raises no
    /// notifications. Otherwise it raises "Geometry" first and then a visual change named after the
    /// coordinate. Y1, X2 and Y2 follow the same pattern.
    /// </summary>
    public double X1
    {
      get
      {
        return this.x1;
      }
      set
      {
        if (this.x1 != value)
        {
          this.x1 = value;
          this.OnPropertyChanged("Geometry");
          this.OnVisualPropertyChanged("X1");
        }
      }
    }

    public double Y1
    {
      get
      {
        return this.y1;
      }
      set
      {
        if (this.y1 != value)
        {
          this.y1 = value;
          this.OnPropertyChanged("Geometry");
          this.OnVisualPropertyChanged("Y1");
        }
      }
    }

    public double X2
    {
      get
      {
        return this.x2;
      }
      set
      {
        if (this.x2 != value)
        {
          this.x2 = value;
          this.OnPropertyChanged("Geometry");
          this.OnVisualPropertyChanged("X2");
        }
      }
    }

    public double Y2
    {
      get
      {
        return this.y2;
      }
      set
      {
        if (this.y2 != value)
        {
          this.y2 = value;
          this.OnPropertyChanged("Geometry");
          this.OnVisualPropertyChanged("Y2");
        }
      }
    }

    protected double ActualScale
    {
      get
      {
        return this.actualScale;
      }
      set
      {
        this.actualScale = value;
      }
    }
    
    /// <summary>
    /// Each assignment goes through its setter, so up to four rounds of notifications fire. Between
    /// them the line briefly has the new start with the old end.
    /// </summary>
    public void Init(Point startPoint, Point endPoint)
    {
      this.X1 = startPoint.X;
      this.Y1 = startPoint.Y;
      this.X2 = endPoint.X;
      this.Y2 = endPoint.Y;
    }

    /// <summary>
    /// Scales about the origin after the base class: with scale 2, (1,2)-(3,4) becomes (2,4)-(6,8).
    /// The custom end-ending position is not touched here.
    /// </summary>
    public override void ScaleImageTransform(double scale)
    {
      base.ScaleImageTransform(scale);

      this.X1 *= scale;
      this.Y1 *= scale;
      this.X2 *= scale;
      this.Y2 *= scale;
    }

    /// <summary>
    /// Euclidean distance between the endpoints: (0,0) to (3,4) gives 5.
    /// </summary>
    public double GetLength()
    {
      return new Vector(this.X2 - this.X1, this.Y2 - this.Y1).Length;
    }

    /// <summary>
    /// Once enabled, GetGeometryWithLineEndings draws the end ending at this position and no longer
    /// moves the segment's end to the biased point. The segment itself still ends at (X2, Y2).
    /// </summary>
    public void SetCustomLineEnding(Point endLineEndingPosition, double endLineEndingAngleOffset)
    {
        customEndLineEndingPosition = endLineEndingPosition;
        customEndLineEndingAngleOffset = endLineEndingAngleOffset;
        isCustomLineEndingPositionEnabled = true;
    }

    /// <summary>
    /// Only clears the flag. The stored position and offset remain, but MoveCustomLineEnding
    /// ignores them until SetCustomLineEnding overwrites and re-enables them.
    /// </summary>
    public void SetDefaultLineEnding()
    {
        isCustomLineEndingPositionEnabled = false;
    }

    /// <summary>
    /// Shifts the custom position by the given delta, for example (10,10) moved by (2,-3) becomes
    /// (12,7). It is a no-op while the default ending is active.
    /// </summary>
    public void MoveCustomLineEnding(double dx, double dy)
    {
        if (isCustomLineEndingPositionEnabled == false)
            return;

        customEndLineEndingPosition = new Point(customEndLineEndingPosition.X + dx, customEndLineEndingPosition.Y + dy);
    }

    /// <summary>
    /// Coordinates are read from the "Geometry" child. Each missing value falls back to the current
    /// field, and a missing child leaves all four unchanged. Values pass through the setters, so
    /// change notifications fire.
    /// </summary>
    protected override void LoadFromXmlCore(IXStorage st)
    {
      base.LoadFromXmlCore(st);

      IXStorage geo = st.GetElement("Geometry");
      if (geo != null)
      {
        this.X1 = geo.GetElementValue("X1", this.x1);
        this.Y1 = geo.GetElementValue("Y1", this.y1);
        this.X2 = geo.GetElementValue("X2", this.x2);
        this.Y2 = geo.GetElementValue("Y2", this.y2);
      }
    }

    /// <summary>
    /// Only the four coordinates are written. The custom line ending and visibleHandles are not
    /// stored.
    /// </summary>
    protected override void SaveToXmlCore(IXStorage st)
    {
      base.SaveToXmlCore(st);

      IXStorage geo = st.OpenElement("Geometry");

      geo.SetElementValue("X1", this.X1);
      geo.SetElementValue("Y1", this.Y1);
      geo.SetElementValue("X2", this.X2);
      geo.SetElementValue("Y2", this.Y2);
    }

    /// <summary>
    /// The scale must be stored before the geometry is built, because the line endings are created
    /// with actualScale.
    /// </summary>
    protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
    {
      this.actualScale = renderContext.Scale;
      
      Geometry geometry = GetGeometryWithLineEndings();
      if (geometry != null)
      {
          drawingContext.DrawGeometry(this.Stroke, 
              this.GetLinePen(renderContext),
              geometry);
      }
    }

    /// <summary>
    /// A handle is drawn when its OwnerContext id is listed in visibleHandles or is negative.
    /// TouchHandles are drawn path by path with each path's own fill, stroke and thickness.
    /// </summary>
    protected override void RenderAdornerLayerCore(DrawingContext drawingContext, RenderContext renderContext)
    {
      Brush fillBrush = SharedResources.HandleBrush;
      Pen handlePen = this.GetHandlePen(renderContext);

      HandleCollection hc = this.GetHandles();

      foreach (Handle h in hc)
      {
        int oc = (int)h.OwnerContext;
        if (((this.visibleHandles != null && (this.visibleHandles.Contains(oc))) || (oc < 0)))
        {
          TouchHandle th = h as TouchHandle;
          if (th == null)
          {
            drawingContext.DrawGeometry(fillBrush, handlePen, h.Geometry);
          }
          else // rendering for TouchHandle
          {
            for (int i = 0; i < th.PathList.Count; i++)
            {
              Pen pen = new Pen(th.PathList[i].Stroke, th.PathList[i].StrokeThickness);
              // Each pen is created per path and frozen before drawing.
              pen.Freeze();
              drawingContext.DrawGeometry(th.PathList[i].Fill,
                 pen,
                 th.PathList[i].Data);
            }
          }
        }
      }
    }

    protected override HandleCollection GetHandlesCore()
    {
      // Uses this element as the handle owner and the current endpoints. The result is null when
      // visibleHandles is null.
      HandleCollection hc = this.GetLineHandles(this, new Point(this.X1, this.Y1), new Point(this.X2, this.Y2), this.VisibleHandles);

      return hc;
    }

    /// <summary>
    /// Hit testing uses the plain segment without endings, widened by a pen twice HandleSize thick
    /// and passed through the rotate transform. Any result other than Empty counts as a hit:
    /// overlapping, inside or containing.
    /// </summary>
    protected override bool IntersectsRectCore(Rect rect)
    {
      Geometry geometry = GetGeometry();
      if (geometry != null)
      {
        RectangleGeometry rectGeometry = new RectangleGeometry(rect);
        Geometry widenedGeometry = GeometryHelper.GetTransformedGeometry(geometry.GetWidenedPathGeometry(new Pen(this.Stroke, this.HandleSize * 2)), GetRotateTransform());
        IntersectionDetail id = rectGeometry.FillContainsWithDetail(widenedGeometry);

        if (id != IntersectionDetail.Empty)
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// The end is placed one unit right and down of the start, so the new line is not zero-length:
    /// a start of (5,5) gives an end of (6,6).
    /// </summary>
    protected override void InitCore(Point startPoint)
    {
      this.X1 = startPoint.X;
      this.Y1 = startPoint.Y;
      this.X2 = startPoint.X + 1;
      this.Y2 = startPoint.Y + 1;
    }

    protected override string GetIconNameCore()
    {
      return "OverlayLine";
    }

    /// <summary>
    /// Plain segment without line endings; IntersectsRectCore widens this geometry.
    /// </summary>
    protected override Geometry GetGeometryCore()
    {
      return new LineGeometry(new Point(this.X1, this.Y1), new Point(this.X2, this.Y2));
    }

    protected Geometry GetGeometryWithLineEndings()
    {
      Geometry geometry;

      LineGeometry lg = new LineGeometry();
      lg.StartPoint = new Point(this.X1, this.Y1);
      lg.EndPoint = new Point(this.X2, this.Y2);

      Geometry lineEndBegin;
      Geometry lineEndEnd;

      Point biasedBeginPoint = new Point(X1, Y1);
      // Atan2 of start minus end gives the direction from end toward start, in radians. For
      // (0,0)-(10,0) it is PI, so the end ending uses PI and the begin ending uses 2*PI. The
      // custom angle offset is added before both calls, so it also turns the begin ending.
      double angle = Math.Atan2((Y1 - Y2), (X1 - X2)) + GetEndLineEndingAngleOffset();

      lineEndBegin = this.CreateLineEndingGeometry(new Point(X1, Y1), angle + Math.PI, this.LineBeginStyle, 
          ref biasedBeginPoint, actualScale);
      
      // Without a custom ending this is (X2, Y2). The ref argument receives the biased point that
      // the ending reports.
      Point biasedEndPoint = GetEndLineEndingPosition();
      lineEndEnd = this.CreateLineEndingGeometry(new Point(biasedEndPoint.X, biasedEndPoint.Y), angle, this.LineEndStyle, 
          ref biasedEndPoint, actualScale);

      // When either ending exists, the result is a group of the endings plus the segment, whose
      // ends are moved to the biased points. With no endings the bare LineGeometry is returned.
      if (lineEndBegin != null || lineEndEnd != null)
      {
        // Fills the line geometry with line ending geometries
        GeometryGroup gg = new GeometryGroup();

        if (lineEndBegin != null)
        {
            gg.Children.Add(lineEndBegin);
            lg.StartPoint = biasedBeginPoint;
        }

        if (lineEndEnd != null)
        {
            gg.Children.Add(lineEndEnd);

            // With a custom ending position the segment keeps its real end at (X2, Y2) instead of
            // the biased point.
            if (isCustomLineEndingPositionEnabled == false)
                lg.EndPoint = biasedEndPoint;
        }

        gg.Children.Add(lg);

        geometry = gg;
      }
      else
      {
        geometry = lg;
      }

      return geometry;
    }

    protected override void CopyGeometryFromCore(GraphicElement sourceElement)
    {
      // Sources that are not LineGraphics are ignored.
      LineGraphics sourceLine = sourceElement as LineGraphics;

      if (sourceLine != null)
      {
        // Fields are written directly, bypassing the setters, so no change notifications fire. The
        // custom line ending is not copied.
        this.x1 = sourceLine.X1;
        this.y1 = sourceLine.Y1;
        this.x2 = sourceLine.X2;
        this.y2 = sourceLine.Y2;

        // The handle list is copied as a new list only when the source has one. Otherwise this
        // element keeps its own list.
        if (sourceLine.visibleHandles != null)
        {
          this.visibleHandles = new List<int>();
          foreach (int i in sourceLine.visibleHandles)
          {
            this.visibleHandles.Add(i);
          }
        }
      }
    }

    protected override IList<Point> GetPointsCore()
    {
      // Returns exactly two points, start then end.
      return new List<Point>() {
        new Point(X1, Y1),
        new Point(X2, Y2)
      };
    }
    
    protected override void AdjustHandleSizeCore(double scale)
    {
      // Takes the larger bound dimension times scale. Above 20 the size is 5; otherwise it is a
      // quarter of that dimension, but at least 1. For example 100 gives 5, 12 gives 3, and 2
      // gives 1 because 0.5 is raised.
      double maxDimension = this.Bounds.Width < this.Bounds.Height ? this.Bounds.Height : this.Bounds.Width;
      maxDimension *= scale;
      
      this.HandleSize = maxDimension > 20 ? 5 : (maxDimension / 4) < 1 ? 1 : maxDimension / 4; 
    }

    protected override void AdjustElementSizeAndCenterCore(double centerX, double centerY, double width, double height)
    {
      // A zero Width moves X1 by width, and a zero Height moves Y2 by height, before the base
      // adjustment runs.
      if (this.Width == 0)
      {
        this.X1 = this.X1 + width;
      }
      if (this.Height == 0)
      {
        this.Y2 = this.Y2 + height;
      }

      base.AdjustElementSizeAndCenterCore(centerX, centerY, width, height);
    }

    protected override void EnableAnnotationTextCore(bool enable)
    {
        // This method and EnableIdTextCore add the same handler. With both enabled it is
        // subscribed twice, and disabling one removes only one subscription.
        base.EnableAnnotationTextCore(enable);
        if (enable == true)
        {
            this.PropertyChanged += this.LineGraphicsPropertyChanged;
        }
        else
        {
            this.PropertyChanged -= this.LineGraphicsPropertyChanged;
        }
    }

    protected override void EnableIdTextCore(bool enable)
    {
        base.EnableIdTextCore(enable);
        if (enable == true)  
        {
            this.PropertyChanged += this.LineGraphicsPropertyChanged;
        }
        else
        {
            this.PropertyChanged -= this.LineGraphicsPropertyChanged;
        }
    }

    protected override void TransformCore(Transform transform, LineGeometry referenceLine)
    {
      // Without a reference line the plain transform overload is used.
      if (referenceLine == null)
      {
        this.TransformCore(transform);
      }
      else
      {
        ScaleTransform absolutTransform = transform as ScaleTransform;
        // With a reference line only a ScaleTransform changes anything; other transform types
        // leave the line as is.
        if (absolutTransform != null)
        {
          Point oldStart = new Point(X1, Y1);
          Point oldEnd = new Point(X2, Y2);
          Point referenceStart = referenceLine.StartPoint;
          Point referenceEnd = referenceLine.EndPoint;
          Point normalStart = new Point();
          Point normalEnd = new Point();
          // Each endpoint is scaled about the point NormalPoint gives for it on the reference
          // line. With ScaleX 1 and ScaleY 2, endpoint (4,6) and centre (4,0) map to (4,12).
          GeometryHelper.NormalPoint(referenceStart, referenceEnd, oldStart, out normalStart);
          GeometryHelper.NormalPoint(referenceStart, referenceEnd, oldEnd, out normalEnd);

          ScaleTransform transStart = new ScaleTransform(absolutTransform.ScaleX, absolutTransform.ScaleY, normalStart.X, normalStart.Y);
          ScaleTransform transEnd = new ScaleTransform(absolutTransform.ScaleX, absolutTransform.ScaleY, normalEnd.X, normalEnd.Y);
          Point newStart = transStart.Transform(oldStart);
          Point newEnd = transEnd.Transform(oldEnd);
          this.X1 = newStart.X;
          this.Y1 = newStart.Y;
          this.X2 = newEnd.X;
          this.Y2 = newEnd.Y;
        }
      }
    }

    protected override void TransformCore(Transform transform)
    {
      // A null transform leaves the line unchanged. Otherwise both endpoints are mapped and
      // written through the setters.
      if (transform == null)
      {
        return;
      }

      Point newStart = transform.Transform(new Point(this.X1, this.Y1));
      Point newEnd = transform.Transform(new Point(this.X2, this.Y2));
      this.X1 = newStart.X;
      this.Y1 = newStart.Y;
      this.X2 = newEnd.X;
      this.Y2 = newEnd.Y;
    }

    protected void LineGraphicsPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
       // Reacts only to coordinate, visibility and measurement-text changes, and only when the
       // element has at least one text.
       if(e.PropertyName == "X1" || e.PropertyName == "X2" || e.PropertyName == "Y1" || e.PropertyName == "Y2"
          || e.PropertyName == "IsMeasurementVisible" || e.PropertyName == "IsAnnotationVisible" 
          || e.PropertyName == "IsDisplayIdVisible" || e.PropertyName == "MeasurementText")
        {
            if (this.TextCollection.Count > 0)
            {
                Vector axisX = new Vector(1, 0);
                Vector vec = new Vector(X2 - X1, Y2 - Y1);

                // Vector.AngleBetween gives degrees in (-180, 180]. Rounding to six decimals makes
                // a nearly horizontal line, with an angle such as 1e-9, count as 0.
                double angle = Vector.AngleBetween(axisX, vec);
                angle = Math.Round(angle, 6);

                GraphicElementText textElem;

              if (this.IsDisplayIdVisible == true)     
              {
                  // "Label" is the reference name
                  textElem = this.TextCollection.GetTextElement("Label");
                  if (textElem != null)
                  {
                      // For angles up to 0 the label sits bottom-left, shifted 4 right. For
                      // positive angles it sits bottom-right, shifted 4 left.
                      if (angle <= 0d)
                      {
                          textElem.RelativePosition = GraphicElementText.RelativeTextPosition.BottomLeft;
                          textElem.OffsetX = 4;
                      }
                      else // angle > 0
                      {
                          textElem.RelativePosition = GraphicElementText.RelativeTextPosition.BottomRight;
                          textElem.OffsetX = -4;
                      }
                  }
              }
           // "Annotation" is the reference name
              textElem = this.TextCollection.GetTextElement("Annotation");
              if (textElem != null)
              {
                  if (this.ReadingDirection == ReadingDirection.None)
                  {
                      textElem.TextRotation = 0d;
                  }
                  else if (this.ReadingDirection == ReadingDirection.Two)
                  {
                      // In this mode the text is kept within [-90, 90) by turning it 180 degrees
                      // toward zero: 135 becomes -45, -135 becomes 45, and 180 becomes 0.
                      if ((angle >= -90d) && (angle < 90d))
                      {
                          textElem.TextRotation = angle;
                      }
                      else
                      {
                          textElem.TextRotation = angle - (Math.Sign(angle) * 180);
                      }
                  }
                  else
                  {
                      textElem.TextRotation = (angle);
                  }

                   // The align rectangle spans the line's axis-aligned extent from its top-left
                   // corner. For (0,0)-(3,-4) the angle is about -53.13, so the anchor is (0,-4)
                   // with width 3 and height 4.
                   Point anchorPoint = new Point(Math.Min(X1, X2), Math.Min(Y1, Y2));
                   double anchorWidth = vec.Length * Math.Abs(Math.Cos(angle * Math.PI/180));
                   double anchorHeight = vec.Length * Math.Abs(Math.Sin(angle * Math.PI/180));
                   textElem.SetAlignBounds(new Rect(anchorPoint.X, anchorPoint.Y, anchorWidth, anchorHeight), angle);
                 
                 // Negative angles anchor the annotation bottom-left; zero and positive angles
                 // anchor it top-left.
                 if (angle < 0)
                  {
                      textElem.SetRelativePosition(GraphicElementText.RelativeTextPosition.BottomLeft);
                  }
                  else
                  {
                      
                      textElem.SetRelativePosition(GraphicElementText.RelativeTextPosition.TopLeft);
                  }
                   
                } 
            }
        }
    }

    private void InitState()
    {
      this.SetMetadata(new GraphicElementMetadata(GraphicElementMetadata.GraphicElementFeatures.HasLines | GraphicElementMetadata.GraphicElementFeatures.HasText | GraphicElementMetadata.GraphicElementFeatures.HasLineBegin | GraphicElementMetadata.GraphicElementFeatures.HasLineEnd | GraphicElementMetadata.GraphicElementFeatures.HasMeasure));

      // The default ids are 1 (start point), 2 (end point) and 5. Id 0 is absent, so
      // GetLineHandles adds the whole-body handle instead of the midpoint handle.
      this.visibleHandles = new List<int>();
      this.visibleHandles.Add(1);
      this.visibleHandles.Add(2);
      this.visibleHandles.Add(5); // Annotation text handle

      // we don't want to rotate the line
      this.IsRotationEnable = false;
    }
    
    /// <summary>
    /// Returns an Handle collection of an element
    /// </summary>
    /// <param name="childElement">the element object on which the handles are to be displayed
    /// </param>
    /// <param name="startPoint">the starting point of the line</param>
    /// <param name="endPoint">the ending point of the line</param>
    /// <param name="visibleHandles">the collection of visible handles</param>
    /// <returns>return the collection of handles for the line element</returns>
    private HandleCollection GetLineHandles(GraphicElement childElement, Point startPoint, Point endPoint, IList<int> visibleHandles)
    {
      // A null id list yields a null collection instead of an empty one.
      if (visibleHandles == null)
      {
        return null;
      }

      HandleCollection collection = new HandleCollection();

      // Ids 1 and 2 map to handles at the start and end points with the SizeAll cursor.
      if (visibleHandles.Contains(1))
      {
        collection.Add(new Handle(childElement, 1, this.CreateHandleGeometry(startPoint, GeometryOrientation.Point), Cursors.SizeAll));
      }

      if (visibleHandles.Contains(2))
      {
        collection.Add(new Handle(childElement, 2, this.CreateHandleGeometry(endPoint, GeometryOrientation.Point), Cursors.SizeAll));
      }

      // Text handles are added for every text element with a running index, whatever the id list
      // contains.
      int index = 0;
      foreach (GraphicElementText textElem in childElement.TextCollection)
      {
          textElem.AddTextHandles(collection, index);
          index++;
      }

      // With id 0 listed, a single midpoint handle is added, with a cursor matching the line's
      // direction. Otherwise the body handle is the widened segment, two HandleSize wide, with the
      // ScrollAll cursor.
      if (visibleHandles.Contains(0))
      {
        Vector lineVector = Point.Subtract(endPoint, startPoint);
        Vector xaxis = new Vector(1, 0);
        double lineAngle = Vector.AngleBetween(xaxis, lineVector);
        // The line angle is moved into (0, 180], so 0 becomes 180. Rotation 0 counts as 360. For
        // example, a -30 degree line becomes 150, and (150 + 360) % 180 = 150, which selects the
        // NWSE cursor.
        lineAngle = lineAngle > 0 ? lineAngle : 180 + lineAngle;
        double angle = this.Rotation > 0 ? this.Rotation : 360 + this.Rotation;
        lineAngle = (lineAngle + angle) % 180;
        Point centerOfLine = new Point((startPoint.X + endPoint.X) / 2, (startPoint.Y + endPoint.Y) / 2);

        // The branches are four 45-degree sectors centred on 0, 45, 90 and 135 degrees.
        if (lineAngle > 157.5 || lineAngle <= 22.5)
        {
          collection.Add(this.CreateTransformedHandle(childElement, lineAngle, centerOfLine, GeometryOrientation.Top, Cursors.SizeNS));
        }
        else if (lineAngle > 22.5 && lineAngle <= 67.5)
        {
          collection.Add(this.CreateTransformedHandle(childElement, lineAngle, centerOfLine, GeometryOrientation.Top, Cursors.SizeNESW));
        }
        else if (lineAngle > 67.5 && lineAngle <= 112.5)
        {
          collection.Add(this.CreateTransformedHandle(childElement, lineAngle, centerOfLine, GeometryOrientation.Bottom, Cursors.SizeWE));
        }
        else if (lineAngle > 112.5 && lineAngle <= 157.5)
        {
          collection.Add(this.CreateTransformedHandle(childElement, lineAngle, centerOfLine, GeometryOrientation.Bottom, Cursors.SizeNWSE));
        }
      }
      else
      {
        Geometry geometry = new LineGeometry(startPoint, endPoint);
        geometry = geometry.GetWidenedPathGeometry(new Pen(childElement.Stroke, HandleSize * 2));
        collection.Add(new Handle(childElement, 0, geometry, Cursors.ScrollAll));
      }

      return collection;
    }

    private Handle CreateTransformedHandle(GraphicElement childElement, double angle, Point center, GraphicElement.GeometryOrientation orientation, Cursor cursor)
    {
      Geometry geometry = null;
      // The oriented handle shape is turned by the given angle only when the element itself has no
      // rotation. A rotated element gets a plain point handle, and the angle is ignored.
      if (this.Rotation == 0)
      {
        geometry = this.CreateHandleGeometry(center, orientation);
        RotateTransform rt = new RotateTransform(angle, center.X, center.Y);
        // The transform is set on a clone, so the geometry CreateHandleGeometry returned stays as
        // it was.
        geometry = geometry.Clone();
        geometry.Transform = rt;
      }
      else
      {
        geometry = this.CreateHandleGeometry(center, GeometryOrientation.Point);
      }

      // Every handle built here carries id 0.
      return new Handle(childElement, 0, geometry, cursor);
    }

    Point GetEndLineEndingPosition()
    {
        // Falls back to the line's own end point while the custom ending is off.
        if (isCustomLineEndingPositionEnabled == false)
        {
            return new Point(X2, Y2);
        }
        return customEndLineEndingPosition;
    }

    double GetEndLineEndingAngleOffset()
    {
        // The offset applies only while the custom ending is on; otherwise no extra turn is added.
        if (isCustomLineEndingPositionEnabled == false)
        {
            return 0;
        }
        return customEndLineEndingAngleOffset;
    }
  }
}
