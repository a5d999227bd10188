/*
 * Shows an arranged document's 2D viewer in a control placed on a parent Canvas, which the user
 * can drag while holding T. Setting ArrangedDocument makes sure the document has a viewer, passes
 * that viewer to image2dViewControl, and watches both objects through one property-change
 * listener. Of the document's changes, only Viewer and IsSuperposed have an effect, and
 * IsSuperposed adds or removes the resizing adorner. Hiding the control saves zoom, viewport, size
 * and canvas position and stops listening. Showing it again restores those values before listening
 * resumes.
 */
#region References

using Zenlelio.Micro;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.Micro.CoreControls;
using CyriTix;
using CyriTix.Controls;
using CyriTix.ViewModels;
using Zenlelio.Micro.Resources;

#endregion //References

namespace CyriTix.Controls
{
    using Cursors = System.Windows.Input.Cursors;
  /// <summary>
  /// Interaction logic for SuperposedDocumentControl.xaml
  /// </summary>
  public partial class SuperposedDocumentControl : ExtendedUserControl, IPropertyChangedHandler
  {
    #region Attributes

    /// <summary>
    /// Typed as Object. The change callback casts the value with as, so a value that is not an
    /// ArrangedDocument acts like null and clears the viewer.
    /// </summary>
    public static readonly DependencyProperty ArrangedDocumentProperty = DependencyProperty.Register("ArrangedDocument", typeof(Object), typeof(SuperposedDocumentControl), new UIPropertyMetadata(null, ArrangedDocument_Changed));

    /// <summary>
    /// These are the two observed objects. Notifications are routed by comparing the sender against
    /// these references, so replace them only through InternalSetArrangedDocument and
    /// InternalSetImage2dView, which also move the listener.
    /// </summary>
    private ArrangedDocument arrangedDocument;
    private Image2dViewModel image2dView;

    private WeakPropertyChangedEventListener listener;
    private AdornerLayer layer;
    private CenterResizingAdorner adorner;

    /// <summary>
    /// Becomes Translating while T is held and None once it is released; the press, move and
    /// release handlers all check it.
    /// </summary>
    private InteractionMode interactionMode;
    private Point previousPosition = new Point(0, 0);
    /// <summary>
    /// The nearest Canvas ancestor, found again on every left-button press; it is null when no
    /// Canvas is above the control.
    /// </summary>
    private Canvas mainCanvas;
    /// <summary>
    /// SaveInternalSettings fills these when the control is hidden, and SetInternalSettings writes
    /// them back when it is shown. If the control is shown before any save, nothing is restored.
    /// </summary>
    private bool settingsSaved;
    private double oldZoom = 1.0;
    private double oldWidth;
    private double oldHeight;
    private Point oldPosition = new Point(0, 0);
    private Point oldViewportOrigin;
    private Rect oldViewport;

    #endregion

    #region Constructor

    public SuperposedDocumentControl()
      : base()
    {
      InitializeComponent();

      // subscribe event handler
      this.PreviewKeyDown += new KeyEventHandler(SuperposedDocumentControl_PreviewKeyDown);
      this.PreviewKeyUp += new KeyEventHandler(SuperposedDocumentControl_PreviewKeyUp);
      // Preview (tunneling) events reach this control before image2dViewControl, and marking one
      // handled keeps its bubbling counterpart from reaching the child.
      this.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(SuperposedDocumentControl_PreviewMouseLeftButtonDown);
      this.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(SuperposedDocumentControl_PreviewMouseLeftButtonUp);
      this.DataContextChanged += new DependencyPropertyChangedEventHandler(SuperposedDocumentControl_DataContextChanged);
    }

    #endregion

    #region Properties

    public Object ArrangedDocument
    {
      get
      {
        return GetValue(SuperposedDocumentControl.ArrangedDocumentProperty);
      }
      set
      {
        SetValue(SuperposedDocumentControl.ArrangedDocumentProperty, value);
      }
    }

    public InteractionMode InteractionMode
    {
      get { return interactionMode; }
      set { interactionMode = value; }
    }

    public Point PreviousPosition
    {
      get { return previousPosition; }
      set { previousPosition = value; }
    }

    #endregion

    #region Methods

    #region Private Methods (internal state management)
    /// <summary>
    /// GetAdorners returns null for an element without adorners, so any existing adorner on this
    /// control makes the call a no-op, and at most one CenterResizingAdorner is added. Nothing
    /// happens when no adorner layer is above the control. ClipToBounds applies to the whole layer,
    /// not only this adorner.
    /// </summary>
    public void AddAdorner()
    {
      layer = AdornerLayer.GetAdornerLayer(this);
      if (layer != null)
      {
        Adorner[] adorners = layer.GetAdorners(this);
        if (adorners != null) return;
        layer.ClipToBounds = true;
        adorner = new CenterResizingAdorner(this);
        layer.Add(adorner);
      }
    }

    /// <summary>
    /// Removes every adorner on this control, not only the one AddAdorner created, which lets a
    /// later AddAdorner add a fresh one.
    /// </summary>
    public void RemoveAdorner()
    {
      layer = AdornerLayer.GetAdornerLayer(this);
      if (layer != null)
      {
        Adorner[] adorners = layer.GetAdorners(this);
        if (adorners != null)
        {
          foreach (Adorner adorner in adorners)
          {
            layer.Remove(adorner);
          }
        }
      }
    }

    #endregion

    /// <summary>
    /// Starts at the parent, so the control itself is never returned. Returns null at the root when
    /// no Canvas is found.
    /// </summary>
    public Canvas FindParentCanvas(DependencyObject child)
    {
      //get parent item
      DependencyObject parentObject = VisualTreeHelper.GetParent(child);

      //we've reached the end of the tree
      if (parentObject == null)
      {
        return null;
      }


      Canvas canvasParent = parentObject as Canvas;
      if (canvasParent != null)
      {
        return canvasParent;
      }
      else
      {
        //use recursion until it reaches a Canvas 
        return FindParentCanvas(parentObject);
      }
    }

    #region Eventing (by IPropertyChangedHandler and dependency properties)

    void IPropertyChangedHandler.OnObservedObjectPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      if (!this.IsVisible) return;

      // do nothing, if source-object given
      if (sender == null) return;

      // differentiate between two posible triggers:
      if (sender == arrangedDocument)
        OnArrangedDocumentPropertyChanged(e.PropertyName);
      else if (sender == image2dView)
        OnImage2dViewPropertyChanged(e.PropertyName);
    }

    private static void ArrangedDocument_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      SuperposedDocumentControl control = d as SuperposedDocumentControl;
      control.InternalSetArrangedDocument(control.ArrangedDocument as ArrangedDocument);
    }

    /// <summary>
    /// Showing never calls AddAdorner, so an adorner removed on hiding comes back only after the
    /// document next reports an IsSuperposed change.
    /// </summary>
    private void ControlIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      //re-assign listeners; If there is any panning or zooming operation in process, redisplay the current image at the new zoom level
      if (IsVisible)
      {
        //this updates the image position and size as well
        SetInternalSettings(); // Note: this call should be in front of listening setup in order to prohibit double zooming to default zoom level

        StartListening(arrangedDocument);
        StartListening(image2dView);

      }
      else
      {
        //save important image position and size values
        //this updates the image position and size as well
        SaveInternalSettings(); // Note: this call should be exist this way in order to prohibit double zooming to default zoom level

        StopListening(arrangedDocument);
        StopListening(image2dView);
        RemoveAdorner();
      }
    }

    /// <summary>
    /// A new Viewer is rebound. IsSuperposed true adds the adorner and false removes it, but the
    /// change is ignored while the document is active. Every other name, ShaderOpacity and IsActive
    /// included, has no effect.
    /// </summary>
    private void OnArrangedDocumentPropertyChanged(string propertyName)
    {
      if (propertyName.Equals("Viewer", StringComparison.Ordinal))
      {
        InternalSetImage2dView(arrangedDocument.Viewer as Image2dViewModel);
      }
      else if (propertyName.Equals("IsSuperposed", StringComparison.Ordinal))
      {
        if (arrangedDocument.IsActive)
        {
          return;
        }
        if (!arrangedDocument.IsSuperposed)
        {
          RemoveAdorner();
        }
        else
        {
          AddAdorner();
        }
      }
      else if (propertyName.Equals("ShaderOpacity", StringComparison.Ordinal))
      {
        return;
      }
      else if (propertyName.Equals("IsActive", StringComparison.Ordinal))
      {
      }
    }

    /// <summary>
    /// Every viewer notification ends without action, so changes on the viewer never alter this
    /// control.
    /// </summary>
    private void OnImage2dViewPropertyChanged(string propertyName)
    {
      if (propertyName.Equals("CurrentImageAccessor", StringComparison.Ordinal))
      {
        //dont care because the CurrentImageAccessor of the image2dView control
        //is suitable for binding to the arrangeddocuments shader
        return;
      }
      else if (propertyName.Equals("ImageDocumentBounds", StringComparison.Ordinal)) return;
      else if (propertyName.Equals("Viewport", StringComparison.Ordinal)) return;
      else if (propertyName.Equals("Zoom", StringComparison.Ordinal)) return;
    }

    private void SuperposedDocumentControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
    }

    #endregion

    #region Helper Methods elementary functions

    /// <summary>
    /// Stops listening to the old document before it is replaced. A missing viewer is created and
    /// stored on the document. Because the new document is not yet observed at that point, the
    /// resulting Viewer notification is not handled here, so the viewer is bound directly instead.
    /// </summary>
    private void InternalSetArrangedDocument(ArrangedDocument document)
    {
      // stop listening
      StopListening(arrangedDocument);

      // set internal object
      arrangedDocument = document;

      if (arrangedDocument != null)
      {
        // if there is a valid arranged document
        if (arrangedDocument.Viewer == null) arrangedDocument.Viewer = ArrangedDocumentHelper.CreateViewerForArrangedDocument(arrangedDocument);
        InternalSetImage2dView(arrangedDocument.Viewer as Image2dViewModel);
      }
      else
      {
        InternalSetImage2dView(null);
      }
      // start listening again
      StartListening(arrangedDocument);
    }

    /// <summary>
    /// After the listener moves, the viewer is shown by setting image2dViewControl.Source and
    /// clearing the brush of the first Border found inside it. If no Border is found, or the view
    /// is null, Source keeps its previous value.
    /// </summary>
    private void InternalSetImage2dView(Image2dViewModel view)
    {
      //stop listening
      StopListening(image2dView);

      // set internal object
      image2dView = view;

      // start listening again
      StartListening(image2dView);

      if (image2dView != null)
      {

        //Display the image
        Border border = ExtendedVisualTreeHelper.FindVisualChild(image2dViewControl, typeof(Border)) as Border;

        if (border == null) return;

        image2dViewControl.Source = image2dView;
        border.BorderBrush = null;
      }
    }

    /// <summary>
    /// Only records values while a viewer is bound; otherwise the previous values are kept.
    /// </summary>
    private void SaveInternalSettings()
    {
      if (image2dView != null)
      {
        oldWidth = this.ActualWidth;
        oldHeight = this.ActualHeight;
        oldZoom = image2dView.Zoom;

        oldViewport = image2dView.Viewport;
        oldViewportOrigin = image2dView.ViewportOrigin;
        oldPosition = new Point(Canvas.GetLeft(this), Canvas.GetTop(this));
        settingsSaved = true;
      }
    }

    /// <summary>
    /// Restores the viewport origin and viewport before the zoom, then sets fixed Width and Height
    /// from the saved actual size.
    /// </summary>
    private void SetInternalSettings()
    {
      if (image2dView != null && settingsSaved)
      {
        image2dView.ViewportOrigin = oldViewportOrigin;
        image2dView.Viewport = oldViewport;
        image2dView.Zoom = oldZoom;
        this.Width = oldWidth;
        this.Height = oldHeight;
        Canvas.SetLeft(this, oldPosition.X);
        Canvas.SetTop(this, oldPosition.Y);
      }
    }

    /// <summary>
    /// Example: Left 100 and Top 40 with a delta of (5, -3) become 105 and 37. If Left or Top was
    /// never set, GetLeft or GetTop returns NaN and the result stays NaN.
    /// </summary>
    private void Translate(double deltaX, double deltaY)
    {
      double X = Canvas.GetLeft(this);
      double Y = Canvas.GetTop(this);

      Canvas.SetLeft(this, X + deltaX);
      Canvas.SetTop(this, Y + deltaY);
    }

    #region Property Change Eventing

    private void StartListening(System.ComponentModel.INotifyPropertyChanged source)
    {
      if (source == null) return;

      if (listener == null)
      {
        listener = new WeakPropertyChangedEventListener(this);
      }
      listener.StartListening(source);
    }

    private void StopListening(System.ComponentModel.INotifyPropertyChanged source)
    {
      if ((source == null) || (listener == null)) return;
      listener.StopListening(source);
    }

    #endregion

    #endregion

    #region Private Methods Event Handling

    /// <summary>
    /// Attached only from a left-button press in Translating mode until the release. Positions are
    /// measured against mainCanvas because the control itself moves. For example, previous (10, 10)
    /// and current (14, 7) move the control by (4, -3), and (14, 7) becomes the new reference. If T
    /// is released mid-drag, moves are ignored until the button release detaches this handler.
    /// </summary>
    private void OnControlMouseMove(object sender, MouseEventArgs e)
    {
      if (this.InteractionMode == InteractionMode.Translating)
      {
        Point CurrentPosition = Mouse.GetPosition(mainCanvas);

        if (PreviousPosition == CurrentPosition)
        {
        }
        else
        {

          PreviousPosition = this.PreviousPosition;
          Translate(CurrentPosition.X - previousPosition.X, CurrentPosition.Y - previousPosition.Y);

          PreviousPosition = CurrentPosition;
          previousPosition = CurrentPosition;
        }
        e.Handled = true;
      }
    }

    /// <summary>
    /// Detaches the move handler on every release; removing a handler that was never added does
    /// nothing. The release is marked handled only while translating, so ordinary clicks still
    /// reach the child.
    /// </summary>
    private void SuperposedDocumentControl_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      this.PreviewMouseMove -= new MouseEventHandler(OnControlMouseMove);
      Mouse.Capture(null);
      ReleaseMouseCapture();

      if (interactionMode == InteractionMode.Translating)
      {
        e.Handled = true;
      }
    }

    /// <summary>
    /// In Translating mode, starts a drag by attaching the move handler and recording the start
    /// point in canvas coordinates. The press is then handled so the viewer does not react to it.
    /// </summary>
    private void SuperposedDocumentControl_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      mainCanvas = FindParentCanvas(this);

      if (this.InteractionMode == InteractionMode.Translating)
      {
        this.PreviewMouseMove += new MouseEventHandler(OnControlMouseMove);
        this.CaptureMouse();
        PreviousPosition = e.GetPosition(mainCanvas);
        e.Handled = true;
      }
    }

    /// <summary>
    /// Releasing T always ends translation, hides the rectangle and restores the arrow cursor.
    /// </summary>
    private void SuperposedDocumentControl_PreviewKeyUp(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.T)
      {
        if (interactionMode == InteractionMode.Translating)
        {
          e.Handled = true;
        }
        interactionMode = InteractionMode.None;
        movingRectangle.Visibility = Visibility.Hidden;
        this.Cursor = Cursors.Arrow;
      }
    }

    /// <summary>
    /// Key events arrive only while keyboard focus is inside this control. Auto-repeat resends
    /// KeyDown, which just reapplies the same state.
    /// </summary>
    private void SuperposedDocumentControl_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.T)
      {
        interactionMode = InteractionMode.Translating;
        movingRectangle.Visibility = Visibility.Visible;
        this.Cursor = Cursors.Cross;
        e.Handled = true;  
      }
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
    }

    #endregion Private Methods Event Handling

    #endregion

  }//End of class SuperposedDocumentControl
}//End of namespace CyriTix.Controls
