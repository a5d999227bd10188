/*
 * Declares the dependency properties a 2D image view exposes for binding: viewport margin and
 * origin, the current image accessor, zoom, operation mode, scroll bar visibility, measuring,
 * overlay and the category for the next new shape. Several of them route changes to static
 * callbacks. A nested helper holds the control only through a weak reference while it subscribes
 * to PropertyChanged on a view and on a layers overlay. It forwards each event to the control
 * while the control is alive, and detaches itself on the next event after the control has been
 * collected. ViewerChangedEventArgs carries the old and new viewer for viewer-change
 * notifications.
 */
namespace CyriTix.Controls
{
  using System;
  using System.ComponentModel;
  using System.Windows;
  using System.Windows.Controls;
  using Zenlelio.Micro;
  using Zenlelio.Micro.Application;
  using Zenlelio.Micro.Controls;
  using Zenlelio.Micro.CoreControls;
  using CyriTix.ViewModels;
  using Zenlelio.Micro.Reflection;
  using Zenlelio.Micro.Windows;

  /// <summary>Interaction logic for Image2dViewControl.xaml</summary>
  public partial class Image2dViewControl : ViewControl
  {
    /// <summary>
    /// Signature for viewer-change notifications; the old and new viewer travel in
    /// ViewerChangedEventArgs.
    /// </summary>
    public delegate void ViewerChangedEventHandler(object sender, ViewerChangedEventArgs e);

    public static readonly DependencyProperty ViewportMarginProperty =
      DependencyProperty.Register(
      "ViewportMargin",
      typeof(Thickness),
      typeof(Image2dViewControl),
      new UIPropertyMetadata(new Thickness()));

    /// <summary>
    /// Starts at (0, 0); WPF calls ViewportOrigin_Changed only when the effective value actually
    /// changes, so setting the same point twice does not call it again.
    /// </summary>
    public static readonly DependencyProperty ViewportOriginProperty =
        DependencyProperty.Register(
        "ViewportOrigin",
        typeof(Point),
        typeof(Image2dViewControl),
        new UIPropertyMetadata(new Point(0, 0), new PropertyChangedCallback(ViewportOrigin_Changed)));

    /// <summary>
    /// Typed as object so any accessor instance can be bound; replacing it goes through
    /// CurrentImageAccessor_Changed.
    /// </summary>
    public static readonly DependencyProperty CurrentImageAccessorProperty =
        DependencyProperty.Register(
        "CurrentImageAccessor",
        typeof(object),
        typeof(Image2dViewControl),
        new UIPropertyMetadata(null, new PropertyChangedCallback(CurrentImageAccessor_Changed)));

    /// <summary>
    /// Defaults to 1.0, and each distinct new value is passed to Zoom_Changed.
    /// </summary>
    public static readonly DependencyProperty ZoomProperty =
        DependencyProperty.Register(
        "Zoom",
        typeof(double),
        typeof(Image2dViewControl),
        new UIPropertyMetadata(1.0, new PropertyChangedCallback(Zoom_Changed)));

    /// <summary>
    /// Collapsed by default, so the dimensions expander stays hidden until a binding or caller sets
    /// another value.
    /// </summary>
    public static readonly DependencyProperty DimensionsExpanderVisibilityProperty =
        DependencyProperty.Register(
        "DimensionsExpanderVisibility",
        typeof(Visibility),
        typeof(Image2dViewControl),
        new UIPropertyMetadata(Visibility.Collapsed));

    /// <summary>
    /// Null by default; a change goes through NextNewShapeCategory_Changed.
    /// </summary>
    public static readonly DependencyProperty NextNewShapeCategoryProperty =
        DependencyProperty.Register(
        "NextNewShapeCategory",
        typeof(string),
        typeof(Image2dViewControl),
        new UIPropertyMetadata(null, new PropertyChangedCallback(NextNewShapeCategory_Changed)));

    /// <summary>
    /// Starts in Navigate mode, and switching modes is handled in OperationMode_Changed.
    /// </summary>
    public static readonly DependencyProperty OperationModeProperty =
        DependencyProperty.Register(
        "OperationMode",
        typeof(CyriTix.View.ViewOperationModes),
        typeof(Image2dViewControl),
        new UIPropertyMetadata(CyriTix.View.ViewOperationModes.Navigate, new PropertyChangedCallback(OperationMode_Changed)));

    /// <summary>
    /// With Auto, WPF shows the scroll bar only when the content is larger than the viewport.
    /// </summary>
    public static readonly DependencyProperty HorizontalScrollBarVisibilityProperty =
        DependencyProperty.Register(
        "HorizontalScrollBarVisibility",
        typeof(ScrollBarVisibility),
        typeof(Image2dViewControl),
        new UIPropertyMetadata(ScrollBarVisibility.Auto));

    public static readonly DependencyProperty VerticalScrollBarVisibilityProperty =
        DependencyProperty.Register(
        "VerticalScrollBarVisibility",
        typeof(ScrollBarVisibility),
        typeof(Image2dViewControl),
        new UIPropertyMetadata(ScrollBarVisibility.Auto));

    /// <summary>
    /// False by default; toggling it goes through IsMeasureEnabled_Changed.
    /// </summary>
    public static readonly DependencyProperty IsMeasureEnabledProperty =
        DependencyProperty.Register(
        "IsMeasureEnabled",
        typeof(bool),
        typeof(Image2dViewControl),
        new UIPropertyMetadata(false, new PropertyChangedCallback(IsMeasureEnabled_Changed)));

    /// <summary>
    /// Has no change callback, so assigning a new overlay here does not by itself subscribe to that
    /// overlay's events.
    /// </summary>
    public static readonly DependencyProperty OverlayProperty =
      DependencyProperty.Register(
      "Overlay",
      typeof(object),
      typeof(Image2dViewControl),
      new UIPropertyMetadata(null));

    /// <summary>
    /// Subscribed views and overlays hold a strong reference to this helper only, not to the
    /// control, so the control can be collected while the view lives on.
    /// </summary>
    private class WeakEventHandler : WeakReference
    {
      internal WeakEventHandler(Image2dViewControl target)
        : base(target)
      {
      }

      /// <summary>
      /// A null view is ignored. The handler's target is this helper instance, which is what the
      /// view keeps alive.
      /// </summary>
      internal void RegisterToViewPropertyChangedEvents(ViewerBase view)
      {
        if (view != null)
        {
          view.PropertyChanged += new PropertyChangedEventHandler(OnViewPropertyChanged);
        }
      }

      /// <summary>
      /// Removing a newly created delegate works because delegate equality compares target and
      /// method, so the call must be made on the same helper instance that registered.
      /// </summary>
      internal void UnregisterFromViewPropertyChangedEvents(ViewerBase view)
      {
        if (view != null)
        {
          view.PropertyChanged -= new PropertyChangedEventHandler(OnViewPropertyChanged);
        }
      }

      /// <summary>
      /// Besides its own PropertyChanged event, the overlay is asked to hook up events for the
      /// layers it holds at this moment.
      /// </summary>
      internal void RegisterToOverlayPropertyChangedEvents(Zenlelio.Micro.ViewModels.LayersViewModel overlay)
      {
        if (overlay != null)
        {
          ((INotifyPropertyChanged)overlay).PropertyChanged += new PropertyChangedEventHandler(OnOverlayPropertyChanged);
          overlay.RegisterLayersPropertyChangedEvents(overlay.Layers);
        }
      }

      /// <summary>
      /// Mirrors the registration, including the layer events for the current Layers collection.
      /// </summary>
      internal void UnregisterFromOverlayPropertyChangedEvents(Zenlelio.Micro.ViewModels.LayersViewModel overlay)
      {
        if (overlay != null)
        {
          ((INotifyPropertyChanged)overlay).PropertyChanged -= new PropertyChangedEventHandler(OnOverlayPropertyChanged);
          overlay.UnregisterLayersPropertyChangedEvents(overlay.Layers);
        }
      }

      private void OnViewPropertyChanged(object sender, PropertyChangedEventArgs e)
      {
        // Target is read once into a local, and that strong reference keeps the control alive
        // between the null check and the call.
        Image2dViewControl target = (Image2dViewControl)this.Target;
        if (target != null)
        {
          target.OnViewPropertyChanged(sender, e);
        }
        else
        {
          // Once the control has been collected, the helper removes itself from the sending view,
          // so later events stop reaching it.
          var sourceView = sender as ImageViewModel;
          if (sourceView != null)
          {
            sourceView.PropertyChanged -= new PropertyChangedEventHandler(OnViewPropertyChanged);
          }
        }
      }

      private void OnOverlayPropertyChanged(object sender, PropertyChangedEventArgs e)
      {
        Image2dViewControl target = (Image2dViewControl)this.Target;
        if (target != null)
        {
          target.OnOverlayPropertyChanged(sender, e);
        }
        else
        {
          // Unregistering a collected control's overlay also unhooks the overlay's layer events; a
          // null sender passes the null check and does nothing.
          UnregisterFromOverlayPropertyChangedEvents(sender as Zenlelio.Micro.ViewModels.LayersViewModel);
        }
      }
    }
  }

  public class ViewerChangedEventArgs : EventArgs
  {
    public ImageViewModel OldViewer { get; set; }

    public ImageViewModel NewViewer { get; set; }
  }
}
