/*
 * Models a quadrilateral as a closed chain of LineGraphics, where line n runs from point n to
 * point n+1 and the last wraps to point 0; the outline, hit testing, handles and XML storage are
 * all derived from those lines. Points reads the corners from each line's start, and setting it
 * rewrites every line's start and end so that neighbouring lines share corners. Each reference
 * line's Geometry notification is re-raised as this element's own Geometry change, which is how
 * subclasses learn of edits made through line handles. Loading from XML replaces the lines
 * wholesale and resubscribes them, so any code that swaps the line list must also rewire the
 * handler.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;
using System.Windows.Input;
using System.Drawing.Text;
using Zenlelio.Micro.Reflection;
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Graphics
{
  /// <summary>
  /// Tilted bounds graphic element.
  /// </summary>
  [GraphicElement("TiltBoundsGraphics", "Overlay")]
  public class TiltBoundsGraphics : GraphicElement
  {
    #region Fields
    /// <summary>
    /// Corner lines in order; their handler is attached in the constructor and in LoadFromXmlCore,
    /// and detached by ClearReferenceLines.
    /// </summary>
    private Collection<LineGraphics> referenceLines;
    /// <summary>
    /// A reused collection that the getter clears and refills from the lines on every read.
    /// </summary>
    private ObservablePointCollection points;
    #endregion Fields

    #region Constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="TiltBoundsGraphics"/> class.
    /// </summary>
    public TiltBoundsGraphics()
      : this("TiltBoundsGraphics")
    {
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="TiltBoundsGraphics"/> class.
    /// </summary>
    /// <param name="category">The category.</param>
    protected TiltBoundsGraphics(string category)
      : base(category)
    {
      SetMetadata(new GraphicElementMetadata(
        GraphicElementMetadata.GraphicElementFeatures.HasLines |
        GraphicElementMetadata.GraphicElementFeatures.HasFill |
        GraphicElementMetadata.GraphicElementFeatures.HasText |
        GraphicElementMetadata.GraphicElementFeatures.HasAnnotation));

      referenceLines = new Collection<LineGraphics>();
      // Creates four lines, each invisible (thickness 0, no text) and subscribed so its Geometry
      // changes reach this element.
      for (int i = 0; i < 4; i++)
      {
        LineGraphics lineGraphics = new LineGraphics();
        lineGraphics.TextCollection.Clear();
        lineGraphics.StrokeThickness = 0;

        lineGraphics.PropertyChanged +=
          new PropertyChangedEventHandler(OnElementPropertyChanged);
        
        referenceLines.Add(lineGraphics);
      }

      SetVisibleHandles();
    }
    #endregion Constructors

    #region Properties
    /// <summary>
    /// Gets the reference lines.
    /// </summary>
    /// <value>The reference lines.</value>
    public Collection<LineGraphics> ReferenceLines
    {
      get { return referenceLines; }
    }

    /// <summary>
    /// Gets or sets the points.
    /// </summary>
    /// <value>The points.</value>
    public ObservablePointCollection Points
    {
      get
      {
        if(points==null)
        {
          points = new ObservablePointCollection();
        }
        // The collection is refilled on every read, so a reference a caller holds changes the next
        // time Points is read.
        points.Clear();
        foreach(LineGraphics line in referenceLines)
        {
          points.Add(new Point(line.X1, line.Y1));  
        }
        return points;
      }
      set
      {
        if (value != null)
        {
          // Skips all work when the same instance already matches the line starts; because the
          // getter returns the stored instance, Points = Points does nothing.
          if (points != value ||
            !value.SequenceEqual(referenceLines.Select(line => new Point(line.X1, line.Y1))))
          {
            points = value;
            // Lines are rewritten only when at least four points are supplied.
            if (points.Count() >= 4)
            {
              for (int n = 0; n < referenceLines.Count; n++)
              {
                LineGraphics currentLine = referenceLines[n];
                currentLine.X1 =
                  points[n].X;
                currentLine.Y1 =
                  points[n].Y;

                int nNext = (n + 1) % referenceLines.Count;
                currentLine.X2 =
                  points[nNext].X;
                currentLine.Y2 =
                  points[nNext].Y;
              }
            }
            OnPropertyChanged("Geometry");
            OnVisualPropertyChanged("Points");
          }
        }
      }
    }
    #endregion Properties

    public override void ScaleImageTransform(double scale)
    {
      base.ScaleImageTransform(scale);

      // Scales each reference line as well as the element itself.
      foreach (LineGraphics line in ReferenceLines)
      {
        line.ScaleImageTransform(scale);
      }
    }

    #region Overrides
    #region protected Methods
    /// <summary>
    /// Called when fields are loaded from xml stream .
    /// </summary>
    /// <param name="st">Parent storage object.</param>
    protected override void LoadFromXmlCore(IXStorage st)
    {
      base.LoadFromXmlCore(st);

      IXStorage geometryStorage = st.GetElement("Geometry");
      if (geometryStorage != null)
      {
        // The lines are cleared as soon as a Geometry element exists, then rebuilt one per stored
        // ReferenceLine element, so the line count follows the stored data.
        ClearReferenceLines();

        IXStorage referenceLinesStorage = geometryStorage.GetElement("ReferenceLines");
        if (referenceLinesStorage != null)
        {
         
          IXStorage[] referenceLineStorages = referenceLinesStorage.GetElements("ReferenceLine");
          foreach (IXStorage referenceLineStorage in referenceLineStorages)
          {
            LineGraphics lineGraphics = new LineGraphics();
            referenceLineStorage.LoadElementData(lineGraphics);
            lineGraphics.PropertyChanged +=
              new PropertyChangedEventHandler(OnElementPropertyChanged);
            referenceLines.Add(lineGraphics);
          }
          // Loaded lines get the same Begin, End and Middle handles as lines built by the
          // constructor.
          SetVisibleHandles();
        }
      }
    }

    /// <summary>
    /// Called when element is stored to xml stream .
    /// </summary>
    /// <param name="st">Parent storage object.</param>
    protected override void SaveToXmlCore(IXStorage st)
    {
      base.SaveToXmlCore(st);

      IXStorage geometryStorage = st.OpenElement("Geometry");
      IXStorage referenceLinesStorage = geometryStorage.OpenElement("ReferenceLines");
      // Removes existing child nodes first, so repeated saves into the same storage do not
      // accumulate duplicate lines.
      referenceLinesStorage.RemoveNodes();

      foreach (LineGraphics lineGraphics in this.referenceLines)
      {
        referenceLinesStorage.SaveAddElementData("ReferenceLine", lineGraphics);
      }
    }

    /// <summary>
    /// Transform with given <paramref name="transform"/>.
    /// </summary>
    /// <param name="transform">Transform object.</param>
    protected override void TransformCore(Transform transform)
    {
      // A null transform leaves the lines untouched.
      if (transform == null)
        return;

      foreach (LineGraphics line in ReferenceLines)
      {
        line.Transform(transform);
      }
    }

    #region Render

    /// <summary>
    /// Get handle object list.
    /// </summary>
    /// <returns>
    /// Return handle object list.
    /// </returns>
    protected override HandleCollection GetHandlesCore()
    {
      HandleCollection hc = new HandleCollection();
      foreach (LineGraphics line in ReferenceLines)
      {
        HandleCollection childhc = line.GetHandles();
        foreach (Handle handleChild in childhc)
        {
          // Child cursors are turned to match the element's rotation.
          if (Rotation != 0)
          {
            handleChild.Cursor = GetRotatedCursor(handleChild.Cursor);
          }
          handleChild.OwnerParent = this;
          hc.Add(handleChild);
        }
      }
      // The whole-shape drag handle comes after all line handles and covers the filled outline.
      hc.Add(new Handle(this, ElementLinePlace.FullElement, GetGeometry(), Cursors.ScrollAll));
      return hc;
    }

    /// <summary>
    /// Update the position of handles.
    /// </summary>
    /// <param name="renderContext">Render context.</param>
    protected override void UpdateHandlesCore(RenderContext renderContext)
    {
      foreach (LineGraphics line in ReferenceLines)
      {
        line.UpdateHandles(renderContext);
      }
      base.UpdateHandlesCore(renderContext);
    }

    /// <summary>
    /// Check if element intersects rectangle.
    /// </summary>
    /// <param name="rect">Rectangle to check.</param>
    /// <returns>Returns true if element intersects.</returns>
    protected override bool IntersectsRectCore(Rect rect)
    {
      Geometry geometry = GetGeometry();
      if (geometry != null)
      {
        RectangleGeometry rectGeometry = new RectangleGeometry(rect);
        // The geometry is rotated first so the test matches the shape as displayed; any overlap,
        // partial or full, counts, because only Empty returns false.
        IntersectionDetail intersect = rectGeometry.FillContainsWithDetail(GeometryHelper.GetTransformedGeometry(geometry,GetRotateTransform()));
        if (intersect != IntersectionDetail.Empty)
        {
          return true;
        }

      }
      return false;
    }

    /// <summary>
    /// Render element.
    /// </summary>
    /// <param name="drawingContext">Draw context.</param>
    /// <param name="renderContext">render context.</param>
    protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
    {
      // Draw four reference-lines needed for 
      // fill-information
      if (referenceLines != null && referenceLines.Count > 2)
      {
        foreach (LineGraphics line in referenceLines)
        {
          // Before drawing, each line takes the element's render settings and is forced to
          // rotation 0.
          line.CopyRenderPropertiesFrom(this);
          line.Rotation = 0;
          line.Render(drawingContext, renderContext);
        }
      }
    }

    /// <summary>
    /// Render element to the adorner layer, which is allways drawed on top.
    /// </summary>
    /// <param name="drawingContext">Draw context.</param>
    /// <param name="renderContext">render context.</param>
    protected override void RenderAdornerLayerCore(DrawingContext drawingContext, RenderContext renderContext)
    {
      referenceLines[0].StrokeThickness = 0;
      Brush brush = SharedResources.HandleBrush;
      Pen pen = GetHandlePen(renderContext);
      HandleCollection hc = GetHandles();
      foreach (Handle handle in hc)
      {
        int elementlineplace = (int)handle.OwnerContext;

        // Draws every handle except this element's own whole-shape handle, which would otherwise
        // paint the handle brush over the filled area.
        if (!(handle.Owner==this && elementlineplace==(int)ElementLinePlace.FullElement))
        {
          drawingContext.DrawGeometry(brush, pen, handle.Geometry);
        }
      }
    }

    /// <summary>
    /// Called when element must be initialized, before is created in create mode.
    /// </summary>
    protected override void InitCore(Point startPoint)
    {
      // Collapses every line onto the start point, so the shape begins with zero size.
      if (referenceLines == null)
        return;
      for (int n = 0; n < referenceLines.Count; n++)
      {
        LineGraphics currentLine = referenceLines[n];        
        currentLine.X1 = startPoint.X;
        currentLine.Y1 = startPoint.Y;
       currentLine.X2 = startPoint.X;
        currentLine.Y2 = startPoint.Y;     
      }
    }
    #endregion Render

    #region BaseProperties
    /// <summary>
    /// Get icon resource name.
    /// </summary>
    /// <returns></returns>
    protected override string GetIconNameCore()
    {
      return "OverlayRectangle";
    }
    #endregion BaseProperties

    #region Geometry
    protected override Geometry GetGeometryCore()
    {
      // The outline is both filled and closed.
      return GetGeometry(true, true);
    }

    protected override void CopyGeometryFromCore(GraphicElement sourceElement)
    {
      TiltBoundsGraphics sourceBounds = sourceElement as TiltBoundsGraphics;
      if(sourceBounds!=null)
      {
        // Lines are copied by index, so the source must have at least as many lines as this
        // element.
        for(int i=0;i<referenceLines.Count;i++ )
        {
          LineGraphics targetLine = referenceLines[i];
          targetLine.CopyGeometryFrom(sourceBounds.ReferenceLines[i]);
          targetLine.VisibleHandles.Clear();
        }
        // The copied lines' handle lists were cleared above; this restores Begin, End and Middle
        // on each line.
        SetVisibleHandles();
      }      
    }
    #endregion Geometry
    #endregion protected Methods
    #endregion Overrides

    #region private Methods
    /// <summary>
    /// Calculates the rectangle.
    /// </summary>
    /// <returns></returns>
    private Geometry GetGeometry(bool filled, bool closed)
    {
      StreamGeometry geometry = new StreamGeometry();
      using (StreamGeometryContext sg = geometry.Open())
      {
        // Starts at the first corner and draws a polyline through every corner, including the
        // first again. Each access to Points rebuilds the collection from the lines, and at least
        // one line must exist.
        sg.BeginFigure(Points[0], filled, closed);
        sg.PolyLineTo(Points,true,true);
      }
      // Freezing the geometry makes it read-only, so it can be shared and cached without change
      // tracking.
      geometry.Freeze();
      return geometry;
    }

    private void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Only Geometry changes are forwarded; other line property changes stay with the line.
      if (e.PropertyName == "Geometry")
      {
        OnPropertyChanged("Geometry");
      }
    }

    private void ClearReferenceLines()
    {
      foreach (LineGraphics line in referenceLines)
      {
        // Handlers are detached before clearing, so discarded lines no longer raise this element's
        // Geometry change.
        line.PropertyChanged -= OnElementPropertyChanged;
      }
      referenceLines.Clear();
    }

    private void SetVisibleHandles()
    {
      foreach (LineGraphics line in ReferenceLines)
      {          
        // Resets each line to exactly the Begin, End and Middle handles, with no duplicates if the
        // method is called again.
        line.VisibleHandles.Clear();
        line.VisibleHandles.Add((int)ElementLinePlace.Begin);
        line.VisibleHandles.Add((int)ElementLinePlace.End);
        line.VisibleHandles.Add((int)ElementLinePlace.Middle); 
      }       
    }
    #endregion private Methods
  }
}
