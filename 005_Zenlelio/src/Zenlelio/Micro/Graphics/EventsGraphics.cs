namespace Zenlelio.Micro.Graphics
{
  using System;
  using Zenlelio.Micro.Reflection;
  using System.Collections.Generic;
  using System.Collections.Specialized;
  using System.Windows;
  using System.Windows.Input;
  using System.Windows.Media;
  using Zenlelio.Micro;
  using Zenlelio.Micro.Graphics;
  using Zenlelio.Micro.Reflection;
  using Zenlelio.Micro.Utilities;

  /// <summary>
  /// Implements a class that represents events graphics element.
  /// </summary>
  [GraphicElement("EventsGraphics", "Overlay", "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayEvents", FeatureGroup.Points, FeatureGroup.Image)]
  public class EventsGraphics : GraphicElement
  {
    #region Fields

    /// <summary>
    /// Created on first read of Points; the getter replaces a null value with a new collection.
    /// </summary>
    private ObservablePointCollection points;
    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the EventsGraphics class.
    /// </summary>
    public EventsGraphics()
      : base("EventsGraphics")
    {
      SetMetadata(new GraphicElementMetadata(GraphicElementMetadata.GraphicElementFeatures.HasLines |
                                             GraphicElementMetadata.GraphicElementFeatures.HasText));

      IsRotationEnable = false;
    }
    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets the ObservablePointCollection associated with this EventsGraphics.
    /// </summary>
    public ObservablePointCollection Points
    {
      get
      {
        if (this.points == null)
        {
          this.points = new ObservablePointCollection();
          this.points.CollectionChanged += this.OnPointsCollectionChanged;
        }

        return this.points;
      }

      set
      {
        // Only a different collection reference causes a resubscribe and a change notification.
        if (this.points != value)
        {
          if (this.points != null)
          {
            this.points.CollectionChanged -= this.OnPointsCollectionChanged;
          }

          this.points = value;

          if (this.points != null)
          {
            this.points.CollectionChanged += this.OnPointsCollectionChanged;
          }

          // Setting a new collection raises Geometry before the visual Points change.
          this.OnPropertyChanged("Geometry");
          this.OnVisualPropertyChanged("Points");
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
      for (int i = 0; i < Points.Count; ++i)
      {
        // Scales about the origin; for example, (10, 4) with a scale of 2 becomes (20, 8). Each
        // assignment raises a collection change and so one Geometry notification per point.
        Point newPoint = new Point(Points[i].X * scale, Points[i].Y * scale);
        Points[i] = newPoint;
      }
    }

    /// <summary>
    /// Loads the element geometry from the specified XML storage object.
    /// </summary>
    /// <param name="st">XML storage object.</param>
    protected override void LoadFromXmlCore(IXStorage st)
    {
      base.LoadFromXmlCore(st);
      IXStorage geometry = st.GetElement("Geometry");
      if (geometry != null)
      {
        // If the Points value is missing, the empty-string default is used. The current collection
        // is passed in to the converter.
        this.Points = PropertyConverter.GetPointCollectionFromInvariantString(geometry.GetElementValue("Points", string.Empty), this.points);
      }
    }

    /// <summary>
    /// Saves the element geometry into specified XML storage object.
    /// </summary>
    /// <param name="st">XML storage object.</param>
    protected override void SaveToXmlCore(IXStorage st)
    {
      base.SaveToXmlCore(st);
      IXStorage graphics = st.OpenElement("Geometry");
      graphics.SetElementValue("Points", PropertyConverter.GetInvariantStringFromPointCollection(this.Points));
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

      for (int i = 0; i < Points.Count; i++)
      {
        Point newPoint = transform.Transform(Points[i]);
        // Points are changed in place, raising one Geometry notification per point.
        Points[i] = newPoint;
      }
    }

    /// <summary>
    /// Renders element graphics (bitmap, vector, control, etc.).
    /// </summary>
    /// <param name="drawingContext">Drawing context.</param>
    /// <param name="renderContext">Rendering context.</param>
    protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
    {
      Geometry g = this.GetGeometry();
      if (g != null)
      {
        drawingContext.DrawGeometry(this.GetFillBrush(), this.GetLinePen(renderContext), g);
      }
    }

    /// <summary>
    /// Renders element geometry (selection aids).
    /// </summary>
    /// <param name="drawingContext">Drawing context.</param>
    /// <param name="renderContext">Rendering context.</param>
    protected override void RenderAdornerLayerCore(DrawingContext drawingContext, RenderContext renderContext)
    {
      HandleCollection handles = this.GetHandles();
      if (handles != null)
      {
        var handleBrush = SharedResources.HandleBrush;
        var handlePen = this.GetHandlePen(renderContext);
        foreach (Handle h in handles)
        {
          drawingContext.DrawGeometry(handleBrush, handlePen, h.Geometry);
        }
      }
    }

    /// <summary>
    /// Gets element handles (optional)
    /// </summary>
    /// <returns>Element handles.</returns>
    protected override HandleCollection GetHandlesCore()
    {
      if (this.Points == null || this.Points.Count < 1)
      {
        return null;
      }

      HandleCollection handleCollection = new HandleCollection();

      int index = 0;
      foreach (Point p in this.Points)
      {
        // Each point handle's context is that point's index. Text handle numbering below starts
        // again at 0.
        handleCollection.Add(new Handle(this, index, CreateHandleGeometry(p, GeometryOrientation.Point), Cursors.SizeAll));
        ++index;
      }

      index = 0;
      foreach (GraphicElementText text in TextCollection)
      {
        text.AddTextHandles(handleCollection, index);
        ++index;
      }

      return handleCollection;
    }

    /// <summary>
    /// Determines whether the input rectangle intersects element geometry.
    /// </summary>
    /// <param name="rect">Input rectangle.</param>
    /// <returns>True if rectangle intersects element geometry.</returns>
    protected override bool IntersectsRectCore(Rect rect)
    {
      // The rotate transform is built only when Rotation is not zero.
      RotateTransform rt = this.Rotation != 0 ? this.GetRotateTransform() : null;
      foreach (var position in this.Points)
      {
        Point p = position;
        if (rt != null)
        {
          p = rt.Transform(position);
        }
        
        // Each point counts as a 1×1 box centred on it, whatever the marker size; for example,
        // (10, 10) covers 9.5 to 10.5 on both axes.
        Rect pointRect = new Rect(p.X - 0.5, p.Y - 0.5, 1, 1);
        if (rect.IntersectsWith(pointRect))
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Gets the name of element icon.
    /// </summary>
    /// <returns>The icon name.</returns>
    protected override string GetIconNameCore()
    {
      return "OverlayEvents";
    }

    /// <summary> 
    /// Gets element geometry.
    /// </summary>
    /// <returns>Element geometry.</returns>
    protected override Geometry GetGeometryCore()
    {
      return GeometryHelper.CreateMarkerGeometry(this.MarkerStyle, this.Points, this.MarkerSize);
    }

    /// <summary>
    /// Copies element geometry from the specified element.
    /// </summary>
    /// <param name="sourceElement">Source element.</param>
    protected override void CopyGeometryFromCore(GraphicElement sourceElement)
    {
      EventsGraphics eventsGraphics = sourceElement as EventsGraphics;
      if (eventsGraphics != null)
      {
        this.Points = new ObservablePointCollection(eventsGraphics.Points);
      }
    }

    /// <summary>
    /// Gets a list of graphics element points.
    /// </summary>
    /// <returns>Element points.</returns>
    protected override IList<Point> GetPointsCore()
    {
      // Returns a copy, so callers cannot change the element's points through it.
      return new List<Point>(this.Points);
    }

    /// <summary>
    /// Enables annotation text.
    /// If annotation is enabled, this method is called only once.
    /// If annotation is disabled, this method is called each time there is a change in the annotation source (UI, properties, geometry, etc.) and in returned text.
    /// </summary>
    /// <param name="enable">Enable or disable flag.</param>
    protected override  void EnableAnnotationTextCore(bool enable)
    {
      base.EnableAnnotationTextCore(enable);

      GraphicElementText annotationText = this.TextCollection.GetTextElement("Annotation");
      if (annotationText != null)
      {
        // We don't want to see pixel index.
        annotationText.PositionType = GraphicElementText.TextPositionType.RelativePosition;
      }
    }

    /// <summary>
    /// Adjusts any size-dependant properties of the graphics element in order to achieve a consistent presentation in all zoom factors.
    /// </summary>
    /// <param name="scale">The scale factor.</param>
    protected override void AdjustHandleSizeCore(double scale)
    {
      // Set a fixed value for the handle size in order to prevent 
      // that the handles grow with respect to the zoom factor.
      this.HandleSize = 5;
    }
    #endregion

    #region Private Methods

    private void OnPointsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      this.OnVisualPropertyChanged("Geometry");
    }
    #endregion
  }
}
