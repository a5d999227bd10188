/*
 * Treats the inherited caliper as a coordinate system: the base line is the X axis, the normal
 * line is the Y axis, and the normal line's start point is the origin. When a Geometry change
 * reaches OnPropertyChanged, the origin and both axis angles are recomputed from the line end
 * points, after applying the element rotation if Rotation is not zero. At render time both lines
 * take the element's render properties, a stroke of at least 3, a flat start and an open arrow
 * end, plus an "Axis" text labelled X or Y placed near the arrow tip by GetAxisNamePosition; the
 * caliper's own RenderCore then draws the two lines.
 */
namespace Zenlelio.Micro.Graphics
{
  using System;
  using System.Windows;
  using System.Windows.Media;
  using Zenlelio.Micro.Reflection;

  /// <summary>
  /// Represents an instance of the coordinate system with X,Y axis and origin
  /// </summary>
  [GraphicElement("CoordinateSystemGraphics", "Overlay")]
  public class CoordinateSystemGraphics : CaliperGraphics
  {
    #region private members

    private Point origin;
    private double orientationX;
    private double orientationY;

    #endregion private members

    #region public members

    /// <summary>
    /// Initializes a new instance of the <see cref="Zenlelio.Micro.Graphics.CoordinateSystemGraphics"/> class.
    /// </summary>
    public CoordinateSystemGraphics()
      : base("CoordinateSystemGraphics")
    {
      // Runs after the caliper constructor has set its metadata, so this replaces it; HasMeasure
      // is no longer listed, leaving only lines and text.
      this.SetMetadata(new GraphicElementMetadata(GraphicElementMetadata.GraphicElementFeatures.HasLines |
        GraphicElementMetadata.GraphicElementFeatures.HasText));

      // This size also drives the FormattedText measurements that GetAxisNamePosition uses to
      // offset the axis labels.
      this.FontSize = 24;
    }

    /// <summary>
    /// Gets or sets the origin.
    /// </summary>
    /// <value>The origin.</value>
    public Point Origin
    {
      get
      {
        return this.origin;
      }

      set
      {
        // Point equality compares X and Y exactly, so setting the same point again raises no
        // visual change notification.
        if (this.origin != value)
        {
          this.origin = value;
          this.OnVisualPropertyChanged("Origin");
        }
      }
    }

    /// <summary>
    /// Gets the orientation of the X-axis.
    /// </summary>
    /// <value>The orientation of the X-axis.</value>
    public double OrientationX
    {
      get
      {
        return this.orientationX;
      }

      // Only code in this class hierarchy can set it; SetAxisX stores a Vector.AngleBetween result
      // here, a signed angle in degrees in the range -180 to 180.
      protected set
      {
        if (this.orientationX != value)
        {
          this.orientationX = value;
          this.OnVisualPropertyChanged("OrientationX");
        }
      }
    }

    /// <summary>
    /// Gets the orientation of the Y-axis.
    /// </summary>
    /// <value>The orientation of the Y-axis.</value>
    public double OrientationY
    {
      get
      {
        return this.orientationY;
      }

      protected set
      {
        if (this.orientationY != value)
        {
          this.orientationY = value;
          this.OnVisualPropertyChanged("OrientationY");
        }
      }
    }

    #endregion public members

    #region protected members

    /// <summary>
    /// Renders the element
    /// </summary>
    /// <param name="drawingContext">Specifies the drawingContext</param>
    /// <param name="renderContext">Specifies the renderContext</param>
    protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
    {
      FormattedText formattedTextX = new FormattedText("X", System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
        new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch), this.FontSize, this.Foreground);

      if (this.BaseLine1 != null)
      {
        this.BaseLine1.CopyRenderPropertiesFrom(this);
        // CopyRenderPropertiesFrom above resets the thickness from the element on every render, so
        // the clamp is applied again each time; for example 1.5 becomes 3 while 4 stays 4.
        this.BaseLine1.StrokeThickness = (this.BaseLine1.StrokeThickness < 3) ? 3 : this.BaseLine1.StrokeThickness;
        this.BaseLine1.LineEndStyle = LineEndingsStyle.OpenArrow;
        this.BaseLine1.LineBeginStyle = LineEndingsStyle.Flat;

        if (this.BaseLine1.TextCollection != null)
        {
          GraphicElementText gText;
          // The label is created only when the line has no texts at all; the loop below then
          // updates only texts named "Axis".
          if (this.BaseLine1.TextCollection.Count == 0)
          {
            // The X label is positioned in image coordinates, like the Y label below.
            gText = new GraphicElementText("Axis", this.BaseLine1, "X");
            gText.PositionType = GraphicElementText.TextPositionType.AbsoluteImagePosition;
            this.BaseLine1.TextCollection.Add(gText);
          }

          // Computed on every render from the current line end points and the angle last stored by
          // SetAxisX.
          Point textPosition = this.GetAxisNamePosition(this.BaseLine1, this.OrientationX);

          foreach (GraphicElementText t in this.BaseLine1.TextCollection)
          {
            if (t.Name == "Axis")
            {
              t.TextFormat = "X";
              // Reassigned on every render so the label stays attached to this line.
              t.ParentGraphicElement = this.BaseLine1;
              t.SetAbsoluteTextPosition(textPosition.X, textPosition.Y, 0);
            }
          }
        }
      }

      if (this.NormalLine != null)
      {
        this.NormalLine.CopyRenderPropertiesFrom(this);
        this.NormalLine.StrokeThickness = (this.NormalLine.StrokeThickness < 3) ? 3 : this.NormalLine.StrokeThickness;
        this.NormalLine.LineEndStyle = LineEndingsStyle.OpenArrow;
        this.NormalLine.LineBeginStyle = LineEndingsStyle.Flat;

        if (this.NormalLine.TextCollection != null)
        {
          GraphicElementText gText;
          if (this.NormalLine.TextCollection.Count == 0)
          {
            gText = new GraphicElementText("Axis", this.NormalLine, "Y");
            gText.PositionType = GraphicElementText.TextPositionType.AbsoluteImagePosition;
            this.NormalLine.TextCollection.Add(gText);
          }

          Point textPosition = this.GetAxisNamePosition(this.NormalLine, this.OrientationY);

          foreach (GraphicElementText t in this.NormalLine.TextCollection)
          {
            if (t.Name == "Axis")
            {
              t.TextFormat = "Y";
              t.ParentGraphicElement = this.NormalLine;
              t.SetAbsoluteTextPosition(textPosition.X, textPosition.Y, 0);
            }
          }
        }
      }

      base.RenderCore(drawingContext, renderContext);
    }

    /// <summary>
    /// Called when a property of an element changes.
    /// </summary>
    /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
    protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
    {
      // Anything base.OnPropertyChanged does with this event happens before the origin and axis
      // angles are refreshed.
      base.OnPropertyChanged(e);
      if (e.PropertyName == "Geometry")
      {
        this.SetCoordinateSystem();
      }
    }
    #endregion protected members

    #region private members

    /// <summary>
    /// Sets the properties of the coordinate System
    /// </summary>
    private void SetCoordinateSystem()
    {
      // The three steps read the lines directly and not each other's results, so their order does
      // not matter.
      this.SetOrigin();
      this.SetAxisX();
      this.SetAxisY();
    }

    /// <summary>
    /// Sets the origin.
    /// </summary>
    private void SetOrigin()
    {
      if (this.NormalLine != null)
      {
        Point org = new Point(this.NormalLine.X1, this.NormalLine.Y1);
        // With a rotation, the origin is stored in rotated coordinates rather than in the line's
        // own unrotated coordinates.
        if (this.Rotation != 0)
        {
          RotateTransform rt = this.GetRotateTransform();
          org = rt.Transform(org);
        }

        this.Origin = org;
      }
    }

    /// <summary>
    /// Sets the axis X.
    /// </summary>
    private void SetAxisX()
    {
      if (this.BaseLine1 != null)
      {
        Vector axisX = new Vector(1.0, 0.0);
        Point xTemp = new Point(this.BaseLine1.X1, this.BaseLine1.Y1);
        Point xEnd = new Point(this.BaseLine1.X2, this.BaseLine1.Y2);

        if (this.Rotation != 0)
        {
          RotateTransform rt = this.GetRotateTransform();
          xTemp = rt.Transform(xTemp);
          xEnd = rt.Transform(xEnd);
        }

        Vector opA = new Vector(xEnd.X - xTemp.X, xEnd.Y - xTemp.Y);
        // Screen Y grows downward, so a line from (0,0) to (0,10) gives 90 and one from (0,0) to
        // (0,-10) gives -90.
        this.OrientationX = Vector.AngleBetween(axisX, opA);
      }
    }

    /// <summary>
    /// Sets the axis Y.
    /// </summary>
    private void SetAxisY()
    {
      if (this.NormalLine != null)
      {
        // The Y axis is also measured against (1,0), so both orientations share one reference; a
        // normal pointing straight down gives 90, the same value a downward X axis would give.
        Vector axisY = new Vector(1.0, 0.0);
        Point yTemp = new Point(this.NormalLine.X1, this.NormalLine.Y1);
        Point yEnd = new Point(this.NormalLine.X2, this.NormalLine.Y2);

        if (this.Rotation != 0)
        {
          RotateTransform rt = this.GetRotateTransform();
          yTemp = rt.Transform(yTemp);
          yEnd = rt.Transform(yEnd);
        }

        Vector opA = new Vector(yEnd.X - yTemp.X, yEnd.Y - yTemp.Y);
        this.OrientationY = Vector.AngleBetween(axisY, opA);
      }
    }

    /// <summary>
    /// Gets the axis name position.
    /// </summary>
    /// <param name="axisLine">Specifies the axis line</param>
    /// <param name="axisOrientation">Specifies the axis orientation</param>
    /// <returns>Axis Name Position</returns>
    private Point GetAxisNamePosition(LineGraphics axisLine, double axisOrientation)
    {
      FormattedText formattedTextX = new FormattedText("X", System.Globalization.CultureInfo.CurrentCulture,
        FlowDirection.LeftToRight, new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch),
        this.FontSize, this.Foreground);

      Point xTemp = new Point(axisLine.X1, axisLine.Y1);
      Point xEnd = new Point(axisLine.X2, axisLine.Y2);
      RotateTransform rt = null;
      if (this.Rotation != 0)
      {
        rt = this.GetRotateTransform();
        xTemp = rt.Transform(xTemp);
        xEnd = rt.Transform(xEnd);
      }

      // Used only when the axis has zero length: the label is placed left of the end point by its
      // width plus 5 and above it by twice its height.
      Point textPosition = new Point(xEnd.X - formattedTextX.Width - 5, xEnd.Y - (2 * formattedTextX.Height));

      double newAngle = 0;
      double segLength = Point.Subtract(xEnd, xTemp).Length;
      if (segLength != 0)
      {
        // Angular offset that moves the label about one text height off the line at its tip; for a
        // height of 32 and a length of 320 this is atan(0.1), about 5.71 degrees.
        newAngle = Math.Atan(formattedTextX.Height / segLength) * 180 / Math.PI;
        // Maps negative angles into 0 to 360 so a single range test works; for example -90 becomes
        // 270.
        double axisOrientation1 = ((axisOrientation >= 0) ? axisOrientation : axisOrientation + 360);
        // For 0 the angle becomes -5.71 and the label sits above a rightward axis; for 180 it
        // becomes 185.71 and is above too. For 90 and for 270 the label moves to the left of a
        // vertical axis.
        if (axisOrientation1 >= 90 && axisOrientation1 < 270)
        {
          axisOrientation1 += newAngle;
        }
        else
        {
          axisOrientation1 -= newAngle;
        }

        axisOrientation1 = (axisOrientation1 * Math.PI / 180);
        // The point lies at the axis length from the start along the offset angle, so it is near
        // the tip; subtracting half the text size centres the label on that point.
        textPosition = new Point((segLength * Math.Cos(axisOrientation1)) + xTemp.X - (formattedTextX.Width / 2), (segLength * Math.Sin(axisOrientation1)) + xTemp.Y - (formattedTextX.Height / 2));
      }

      if (rt != null)
      {
        // Undoes the rotation applied above so the returned position is in the same unrotated
        // frame as the line coordinates.
        textPosition = rt.Inverse.Transform(textPosition);
      }

      return textPosition;
    }
    #endregion private members
  }
}
