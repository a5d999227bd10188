/*
 * Hosts one SpectrumVisual per drawing in ItemsSource and exposes them as its visual children.
 * Each visual draws into a unit square, and a render transform scales that square to the element's
 * current size, so resizing needs no geometry rebuild. Viewport changes are pushed to every child,
 * and each child rebuilds its own geometry. A ModificationId change on a drawing marks its visual
 * dirty and bumps the host's own ModificationId. Because of the AffectsRender option, that bump
 * schedules OnRender, which asks every child to redraw.
 */
namespace Zenlelio.Micro.SmartSetup.Controls
{
  using System;
  using System.Collections.Specialized;
  using System.ComponentModel;
  using System.Windows;
  using System.Windows.Media;

  using Zenlelio.Micro.SmartSetup.ViewModels;

  /// <summary>
  /// Custom visual host for all spectrum drawings.
  /// </summary>
  public class SpectrumVisualHost : FrameworkElement
  {
    #region Statics

    /// <summary>
    /// The default viewport spans wavelengths 300 to 800 and values 0.0 to 1.0. With AffectsRender,
    /// a change also reruns OnRender after the callback has updated the children.
    /// </summary>
    public static readonly DependencyProperty ViewportProperty =
      DependencyProperty.Register(
        "Viewport",
        typeof(Rect),
        typeof(SpectrumVisualHost),
        new FrameworkPropertyMetadata(
          new Rect(new Point(300.0, 0.0), new Point(800, 1.0)),
          FrameworkPropertyMetadataOptions.AffectsRender,
          OnViewportChanged));

    public static readonly DependencyProperty ItemsSourceProperty = 
      DependencyProperty.Register(
        "ItemsSource",
        typeof(SpectrumDrawingCollection),
        typeof(SpectrumVisualHost),
        new FrameworkPropertyMetadata(
          null,
          FrameworkPropertyMetadataOptions.AffectsRender,
          OnItemsSourceChanged));

    /// <summary>
    /// Bumped by one per drawing modification; its only role is to invalidate rendering.
    /// </summary>
    public static readonly DependencyProperty ModificationIdProperty =
      DependencyProperty.Register(
        "ModificationId",
        typeof(Int32),
        typeof(SpectrumVisualHost),
        new FrameworkPropertyMetadata(
          0,
          FrameworkPropertyMetadataOptions.AffectsRender));

    #endregion

    #region Instances

    /// <summary>
    /// The collection is parented to this element, so visuals added here join the visual tree
    /// through VisualChildrenCount and GetVisualChild.
    /// </summary>
    private VisualCollection visualCollection;

    #endregion

    #region Constructors

    public SpectrumVisualHost() : base()
    {
      this.visualCollection = new VisualCollection(this);
    }

    #endregion

    #region Properties

    public Rect Viewport
    {
      get { return (Rect)this.GetValue(ViewportProperty); }
      set { this.SetValue(ViewportProperty, value); }
    }

    public SpectrumDrawingCollection ItemsSource
    {
      get { return (SpectrumDrawingCollection)this.GetValue(ItemsSourceProperty); }
      set { this.SetValue(ItemsSourceProperty, value); }
    }

    internal Int32 ModificationId
    {
      get { return (Int32)this.GetValue(ModificationIdProperty); }
      set { this.SetValue(ModificationIdProperty, value); }
    }

    protected override Int32 VisualChildrenCount
    {
      get { return this.visualCollection.Count; }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Linear search for the child whose Content == the given drawing. Returns null when there is
    /// none or the argument is null.
    /// </summary>
    public SpectrumVisual GetSpectrumVisual(SpectrumDrawing spectrumDrawing)
    {
      if (spectrumDrawing == null)
      {
        return null;
      }

      if (this.visualCollection == null)
      {
        return null;
      }

      // The cast holds because AddVisual is the only place that adds children.
      foreach (SpectrumVisual visual in visualCollection)
      {
        if (visual.Content == spectrumDrawing)
        {
          return visual;
        }
      }

      return null;
    }

    #endregion

    #region Overrides

    protected override Visual GetVisualChild(Int32 index)
    {
      return this.visualCollection[index];
    }

    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
      base.OnRenderSizeChanged(sizeInfo);

      var newSize = sizeInfo.NewSize;
      // Scales the children's unit-square drawings to the new width and height, with the origin at
      // the top-left corner.
      this.RenderTransform = new ScaleTransform(newSize.Width, newSize.Height, 0.0, 0.0);
    }

    /// <summary>
    /// Nothing is drawn into the given context; each child redraws itself through its own
    /// RenderOpen.
    /// </summary>
    protected override void OnRender(DrawingContext drawingContext)
    {
      this.RenderVisuals();
    }

    #endregion

    #region Event Handler

    private static void OnViewportChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      var sender = o as SpectrumVisualHost;
      if (sender == null)
      {
        return;
      }

      var visuals = sender.visualCollection;
      foreach (SpectrumVisual visual in visuals)
      {
        visual.Viewport = sender.Viewport;
      }
    }

    /// <summary>
    /// Moves property-change subscriptions from the old collection and its items to the new one. It
    /// then discards all children and builds one fresh visual per new item. A null new value leaves
    /// the host empty.
    /// </summary>
    private static void OnItemsSourceChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      var sender = o as SpectrumVisualHost;
      if (sender == null)
      {
        return;
      }

      var oldVm = e.OldValue as SpectrumDrawingCollection;
      if (oldVm != null)
      {
        foreach (var itemVm in oldVm)
        {
          // Unsubscribing stops items of a replaced collection from redrawing this host.
          itemVm.PropertyChanged -= sender.OnSpectrumDrawingPropertyChanged;
        }
        oldVm.CollectionChanged -= sender.OnSpectrumDrawingCollectionChanged;
      }

      var newVm = e.NewValue as SpectrumDrawingCollection;
      if (newVm != null)
      {
        newVm.CollectionChanged += sender.OnSpectrumDrawingCollectionChanged;
        foreach (var itemVm in newVm)
        {
          itemVm.PropertyChanged += sender.OnSpectrumDrawingPropertyChanged;
        }
      }

      sender.visualCollection.Clear();
      sender.AddVisuals(newVm);
    }

    private void OnSpectrumDrawingCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
    }

    private void OnSpectrumDrawingPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      switch (e.PropertyName)
      {
        case "ModificationId":
          var spectrumDrawing = sender as SpectrumDrawing;
          this.InvalidateElement(spectrumDrawing, true);
          // Only this counter change reaches the rendering system. Through AffectsRender it
          // triggers OnRender, and so Render on every child, not just the modified one.
          this.ModificationId += 1;
          break;
      }
    }

    #endregion

    #region Visual Management Methods

    private void RenderVisuals()
    {
      if (this.visualCollection == null)
      {
        return;
      }

      foreach (SpectrumVisual visual in this.visualCollection)
      {
        visual.Render();
      }
    }

    /// <summary>
    /// A null collection adds nothing.
    /// </summary>
    private void AddVisuals(SpectrumDrawingCollection spectrumDrawings)
    {
      if (spectrumDrawings != null)
      {
        foreach (var spectrumDrawing in spectrumDrawings)
        {
          this.AddVisual(spectrumDrawing);
        }
      }
    }

    /// <summary>
    /// Each new visual takes the current Viewport and is drawn at once, so it shows before the next
    /// render pass. It then starts with IsDirty cleared.
    /// </summary>
    private void AddVisual(SpectrumDrawing spectrumDrawing)
    {
      var viewPort = this.Viewport;
      var visual = new SpectrumVisual(spectrumDrawing, viewPort);
      this.visualCollection.Add(visual);
      visual.Render();
      visual.IsDirty = false;
    }

    /// <summary>
    /// Does nothing when no child shows the drawing.
    /// </summary>
    private void InvalidateElement(SpectrumDrawing spectrumDrawing, Boolean dirty)
    {
      var visual = this.GetSpectrumVisual(spectrumDrawing);
      if (visual != null)
      {
        visual.IsDirty = dirty;
      }
    }

    #endregion
  }
}
