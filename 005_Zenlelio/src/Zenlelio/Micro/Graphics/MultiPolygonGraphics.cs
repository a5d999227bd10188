/*
 * Extends the polygon element with inner child polygons that are stored, transformed, drawn and
 * edited together with the outer outline. The outer points live in the base class, and the
 * Children collection holds PolygonGraphics instances. Its change handler keeps each child's
 * rotation in step with the parent and re-raises a child's Geometry change as the parent's.
 * Drawing and the combined geometry put outer and inner shapes into one even-odd group, so inner
 * regions cut holes, while hit testing looks only at the outer outline. XML load and geometry copy
 * detach and clear the old children, then rebuild them as new PolygonGraphics objects.
 */
namespace Zenlelio.Micro.Graphics
{
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Collections.Specialized;
  using System.ComponentModel;
  using System.Linq;
  using System.Reflection;
  using System.Windows;
  using System.Windows.Input;
  using System.Windows.Media;
  using Zenlelio.Micro.Reflection;


  /// <summary>
  /// Implements a multi-polygon graphics element.
  /// </summary>
  [GraphicElement("MultiPolygonGraphics", "Overlay", "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayClosedPolyline", FeatureGroup.Region2d, FeatureGroup.Image)]
  public class MultiPolygonGraphics : PolygonGraphics, IHasInnerRegions
  {
    /// <summary>
    /// Created on first read of Children; code that must not create it, such as the handle-size
    /// forwarding and GetInnerRegionsGeometry, reads this field directly and treats null as no
    /// children.
    /// </summary>
    private ObservableCollection<PolygonGraphics> children;
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the MultiPolygonGraphics class.
    /// </summary>
    public MultiPolygonGraphics()
      : base("MultiPolygonGraphics")
    {
      SetMetadata(new GraphicElementMetadata(GraphicElementMetadata.GraphicElementFeatures.HasLines |
                                             GraphicElementMetadata.GraphicElementFeatures.HasFill |
                                             GraphicElementMetadata.GraphicElementFeatures.HasText));

      IsRotationEnable = false;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the collection of inner PolygonGraphics objects.
    /// </summary>
    public ObservableCollection<PolygonGraphics> Children
    {
      get
      {
        if (this.children == null)
        {
          this.children = new ObservableCollection<PolygonGraphics>();
          // The handler is attached only here, at creation, so every child added later goes
          // through the rotation sync and property subscription.
          this.children.CollectionChanged += this.OnChildrenCollectionChanged;
        }

        return this.children;
      }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Gets the inner regions' points.
    /// </summary>
    /// <returns>The points of each inner region, or null if there are none.</returns>
    public IList<ObservablePointCollection> GetInnerRegionsPoints()
    {
      // With no children this returns null rather than an empty list; otherwise it holds one entry
      // per child, in Children order.
      if (Children.Count > 0)
      {
        IList<ObservablePointCollection> collections = new List<ObservablePointCollection>();
        foreach (PolygonGraphics polygon in Children)
        {
          collections.Add(new ObservablePointCollection(polygon.GetPoints()));
        }

        return collections;
      }

      return null;
    }

    /// <summary>
    /// Loads the element geometry from the specified XML storage object.
    /// </summary>
    /// <param name="st">XML storage object.</param>
    protected override void LoadFromXmlCore(IXStorage st)
    {
      base.LoadFromXmlCore(st);
      IXStorage[] childrenStorages = st.GetElements("ChildPolygon");
      // Clearing before the loop means a load replaces the children; without it, loading twice
      // would append a second set.
      this.ClearChildren();
      for (int i = 0; i < childrenStorages.Length; i++)
      {
        PolygonGraphics childPolygon = new PolygonGraphics();
        childPolygon.LoadGeometryFromXml(childrenStorages[i]);
        // The Add handler sets the same rotation again, so this call has no further effect once
        // the child is added.
        SynchronizeRotation(this, childPolygon);
        // The child is created after any earlier ResizeHandleSize change, so the forwarding in
        // OnPropertyChanged never reached it and the value is copied here.
        childPolygon.ResizeHandleSize = this.ResizeHandleSize;
        this.Children.Add(childPolygon);
      }
    }

    /// <summary>
    /// Saves the element geometry into specified XML storage object.
    /// </summary>
    /// <param name="st">XML storage object.</param>
    protected override void SaveToXmlCore(IXStorage st)
    {
      base.SaveToXmlCore(st);
      foreach (PolygonGraphics p in this.Children)
      {
        IXStorage childrenStorage = st.AddElement("ChildPolygon");
        p.SaveGeometryToXml(childrenStorage);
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

      IList<Point> points = new List<Point>();
      for (int i = 0; i < Points.Count; ++i)
      {
        points.Add(transform.Transform(Points[i]));
      }

      // The outer points are replaced by one assignment of a new collection rather than by
      // changing items one at a time.
      Points = new ObservablePointCollection(points);

      // Children receive the same transform, so inner regions keep their position relative to the
      // outline.
      foreach (PolygonGraphics p in Children)
      {
        p.Transform(transform);
      }
    }

    /// <summary>
    /// Renders element graphics (bitmap, vector, control, etc.).
    /// </summary>
    /// <param name="drawingContext">Drawing context.</param>
    /// <param name="renderContext">Rendering context.</param>
    protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
    {
      Pen pen = this.GetLinePen(renderContext);
      // Without a fill, the outline is drawn unfilled and only the inner regions get a hatch made
      // from the stroke brush over transparent, which marks the holes visibly.
      if (this.FillStyle == FillStyle.None)
      {
        // base.GetGeometryCore is called because this class's own GetGeometryCore would also
        // include the inner polygons.
        Geometry outerGeometry = base.GetGeometryCore();
        drawingContext.DrawGeometry(null, pen, outerGeometry);
        Brush fillBrush = FillBrush.Create(this.Stroke, Brushes.Transparent, FillStyle.UpwardsDiagonal);
        Geometry innerPolygonsGeometry = this.GetInnerRegionsGeometry();
        drawingContext.DrawGeometry(fillBrush, pen, innerPolygonsGeometry);
      }
      else
      {
        // With a fill, the combined even-odd group is filled, so inner regions appear as holes in
        // the filled outline.
        Geometry outerGeometry = this.GetGeometryCore();
        drawingContext.DrawGeometry(this.GetFillBrush(), pen, outerGeometry);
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
          int context = (int)h.OwnerContext;
          // Handles whose OwnerContext is 0 are not drawn in the adorner layer.
          if (context != 0)
          {
            drawingContext.DrawGeometry(handleBrush, handlePen, h.Geometry);
          }
        }
      }
    }

    /// <summary>
    /// Gets element handles (optional)
    /// </summary>
    /// <returns>Element handles.</returns>
    protected override HandleCollection GetHandlesCore()
    {
      HandleCollection handleCollection = new HandleCollection();

      var handles = base.GetHandlesCore();
      Handle rotateHandle = null;

      // The base handles are split: those with OwnerContext 0 are held back and the rest are kept
      // in their original order.
      foreach (var handle in handles)
      {
        if ((int)handle.OwnerContext != 0)
        {
          handleCollection.Add(handle);
        }
        else
        {
          rotateHandle = handle;
        }
      }

      foreach (var p in this.Children)
      {
        // Each child's free handles are re-parented to this element so that dragging them is
        // routed through the multi-polygon.
        handles = p.GetFreeHandles();
        foreach (var handle in handles)
        {
          handle.OwnerParent = this;
          handleCollection.Add(handle);
        }
      }

      if (rotateHandle != null)
      {
        // The held-back handle is re-created with index 0, the same geometry and a ScrollAll
        // cursor, and appended last so it follows all child handles.
        handleCollection.Add(new Handle(this, 0, rotateHandle.Geometry, Cursors.ScrollAll));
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
      // Only the outer outline is tested, so a rectangle lying entirely inside a hole still counts
      // as a hit.
      Geometry outerGeometry = base.GetGeometryCore();
      if (outerGeometry != null)
      {
        RectangleGeometry rg = new RectangleGeometry(rect);
        // The outline is rotated first because the stored points are unrotated while the rectangle
        // is in displayed coordinates.
        Geometry tranformedOuterGeometry = GeometryHelper.GetTransformedGeometry(outerGeometry, this.GetRotateTransform());
        var outerDetail = tranformedOuterGeometry.FillContainsWithDetail(rg);
        if (outerDetail != IntersectionDetail.Empty)
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Copies element geometry from the specified element.
    /// </summary>
    /// <param name="sourceElement">Source element.</param>
    protected override void CopyGeometryFromCore(GraphicElement sourceElement)
    {
      MultiPolygonGraphics sourcePolygon = sourceElement as MultiPolygonGraphics;
      if (sourcePolygon != null)
      {
        base.CopyGeometryFromCore(sourcePolygon);
        // Existing children are detached and dropped so the copy does not merge the two sets of
        // children.
        this.ClearChildren();
        foreach (PolygonGraphics childPolygon in sourcePolygon.Children)
        {
          PolygonGraphics p = new PolygonGraphics();
          p.CopyGeometryFrom(childPolygon);
          // Rotation is taken from the source here, but the Add handler then overwrites it with
          // this element's rotation.
          SynchronizeRotation(sourcePolygon, p);
          p.ResizeHandleSize = this.ResizeHandleSize;
          this.Children.Add(p);
        }
      }
    }

    /// <summary>
    /// Initializes element geometry.
    /// </summary>
    /// <param name="startPoint">Start point.</param>
    protected override void InitCore(Point startPoint)
    {
      base.InitCore(startPoint);
    }

    /// <summary>
    /// Gets the name of element icon.
    /// </summary>
    /// <returns>The icon name.</returns>
    protected override string GetIconNameCore()
    {
      return IconNameString;
    }

    /// <summary> 
    /// Gets element geometry.
    /// </summary>
    /// <returns>Element geometry.</returns>
    protected override Geometry GetGeometryCore()
    {
      GeometryGroup g = new GeometryGroup();
      // Even-odd filling decides holes by crossing count: a point inside the outline and one child
      // is crossed twice and left unfilled, while a point inside the outline and two overlapping
      // children is crossed three times and filled again.
      g.FillRule = FillRule.EvenOdd;

      Geometry outerPolygon = base.GetGeometryCore();
      if (outerPolygon != null)
      {
        g.Children.Add(outerPolygon);
      }

      GeometryGroup innerPolygonsGroup = this.GetInnerRegionsGeometry();
      if (innerPolygonsGroup != null)
      {
        // The inner group's shapes are added one by one so that this group's fill rule governs
        // outer and inner shapes together.
        foreach (Geometry innerGoem in innerPolygonsGroup.Children)
        {
          g.Children.Add(innerGoem);
        }
      }

      // Freezing makes the new group read-only; a fresh group is built on every call, so later
      // changes never touch a frozen one.
      g.Freeze();
      return g;
    }

    /// <summary>
    /// Called when a property has been changed.
    /// </summary>
    /// <param name="e">Event arguments.</param>
    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
      base.OnPropertyChanged(e);
      switch (e.PropertyName)
      {
      case "ResizeHandleSize":
      case "HandleSize":
        // The children field is read instead of the property so that a size change does not create
        // an empty collection.
        if (this.children != null)
        {
          // The value is read from this element and written into each child by property name, so
          // only children that expose a property of that name receive it.
          PropertyInfo mainPropertyInfo = this.GetType().GetProperty(e.PropertyName);
          if (mainPropertyInfo != null)
          {
            object propertyValue = mainPropertyInfo.GetValue(this, null);
            foreach (PolygonGraphics childItem in this.children)
            {
              PropertyInfo childPropertyInfo = childItem.GetType().GetProperty(e.PropertyName);
              if (childPropertyInfo != null)
              {
                childPropertyInfo.SetValue(childItem, propertyValue, null);
              }
            }
          }
        }

        break;
      }
    }
    #endregion

    #region Private Methods

    /// <summary>
    /// Detaches and removes every child; Clear raises a reset that carries no old items.
    /// </summary>
    private void ClearChildren()
    {
      foreach (PolygonGraphics oldChild in this.Children)
      {
        oldChild.PropertyChanged -= this.OnChildrenPropertyChanged;
      }

      // Clear raises a Reset action with no OldItems, so the Remove case in the collection handler
      // would not detach anything; that is why the loop above unsubscribes first.
      this.Children.Clear();
    }

    private static void SynchronizeRotation(GraphicElement sourceElement, GraphicElement destinationElement)
    {
      if (sourceElement != null && destinationElement != null)
      {
        destinationElement.Rotation = sourceElement.Rotation;
      }
    }

    private void OnChildrenCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      switch (e.Action)
      {
      case NotifyCollectionChangedAction.Add:
        foreach (PolygonGraphics item in e.NewItems)
        {
          SynchronizeRotation(this, item);
          // Removing the handler before adding it keeps one subscription even if the same child is
          // added twice.
          item.PropertyChanged -= this.OnChildrenPropertyChanged;
          item.PropertyChanged += this.OnChildrenPropertyChanged;
        }

        break;
      // Reset and other actions are not handled here; ClearChildren does the detaching for a
      // clear.
      case NotifyCollectionChangedAction.Remove:
        foreach (PolygonGraphics item in e.OldItems)
        {
          item.PropertyChanged -= this.OnChildrenPropertyChanged;
        }

        break;
      }
    }

    private void OnChildrenPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Only Geometry changes are forwarded, so the parent redraws when a child's shape changes
      // but ignores the child's other properties.
      if (e.PropertyName == "Geometry")
      {
        this.OnPropertyChanged("Geometry");
      }
    }

    private GeometryGroup GetInnerRegionsGeometry()
    {
      // Returns null when there are no children, which callers check before using the group.
      if (this.children != null && this.children.Count > 0)
      {
        GeometryGroup g = new GeometryGroup();
        g.FillRule = FillRule.EvenOdd;
        foreach (PolygonGraphics childPolygon in this.Children)
        {
          Geometry poly = childPolygon.GetGeometry();
          if (poly != null)
          {
            g.Children.Add(poly);
          }          
        }

        g.Freeze();

        return g;
      }

      return null;
    }
    #endregion
  }
}
