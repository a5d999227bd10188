/*
 * Draws a crosshair on a canvas, with a vertical line at Position.X and a horizontal line at
 * Position.Y, each drawn with the current brushes and thickness. Pressing or dragging with the
 * left button moves Position to the pointer. Every change of Position, a brush or the thickness
 * runs UpdateStyle, either from a CLR setter or from the shared StyleChanged callback, which also
 * catches bindings and styles. Only the Position setter passes the new point on to PosObject.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;


namespace Zenlelio.Micro.Controls
{
  public partial class SelectCross : Canvas
  {
    #region Dependency Properties

    /// <summary>
    /// With no default given, Position starts at (0,0), so the cross sits at the canvas's top-left
    /// corner until it is set.
    /// </summary>
    public static readonly DependencyProperty PositionProperty =
      DependencyProperty.Register("Position", typeof(Point), typeof(SelectCross),
      new UIPropertyMetadata(StyleChanged));

    public static readonly DependencyProperty HorizontalStrokeBrushProperty =
      DependencyProperty.Register("HorizontalStrokeBrush", typeof(Brush), typeof(SelectCross),
      new UIPropertyMetadata(StyleChanged));

    public static readonly DependencyProperty VerticalStrokeBrushProperty =
      DependencyProperty.Register("VerticalStrokeBrush", typeof(Brush), typeof(SelectCross),
      new UIPropertyMetadata(StyleChanged));

    /// <summary>
    /// Thickness starts at 1.0 for both lines, while the brushes start null and leave the lines'
    /// existing strokes in place.
    /// </summary>
    public static readonly DependencyProperty StrokeThicknessProperty =
      DependencyProperty.Register("StrokeThickness", typeof(double), typeof(SelectCross),
      new UIPropertyMetadata(1.0, StyleChanged));

    #endregion Dependency Properties

    #region Public Members

    public IPosition PosObject;

    #endregion Public Members

    #region Construction and Initialization

    public SelectCross()
    {
      InitializeComponent();
    }

    #endregion Construction and Initialization

    #region Public Properties

    /// <summary>
    /// A binding or style writes the dependency property directly and skips this setter, so
    /// PosObject hears only about changes made in code or by the mouse handlers.
    /// </summary>
    public Point Position
    {
      get { return (Point)this.GetValue(SelectCross.PositionProperty); }
      set 
      { 
        this.SetValue(SelectCross.PositionProperty, value);
        if (PosObject != null)
        {
          PosObject.SetScanFieldPosition( Position );
        }
        UpdateStyle(); 
      }
    }

    public Brush HorizontalStrokeBrush
    {
      get { return (Brush)this.GetValue(SelectCross.HorizontalStrokeBrushProperty); }
      set
      {
        this.SetValue(SelectCross.HorizontalStrokeBrushProperty, value);
        UpdateStyle();
      }
    }

    public Brush VerticalStrokeBrush
    {
      get { return (Brush)this.GetValue(SelectCross.VerticalStrokeBrushProperty); }
      set
      {
        this.SetValue(SelectCross.VerticalStrokeBrushProperty, value);
        UpdateStyle();
      }
    }

    public double StrokeThickness
    {
      get { return (double)this.GetValue(SelectCross.StrokeThicknessProperty); }
      set
      {
        this.SetValue(SelectCross.StrokeThicknessProperty, value);
        UpdateStyle();
      }
    }

    #endregion Public Properties

    #region Private Static Methods

    private static void StyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      SelectCross sc = (SelectCross)d;
      sc.UpdateStyle();
    }

    #endregion Private Static Methods

    #region Event Handlers

    private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      Position = e.GetPosition(this);
    }

    /// <summary>
    /// This reads the global left-button state, so moving over the canvas with the button held,
    /// even if it was pressed elsewhere, drags the cross along.
    /// </summary>
    private void OnMouseMove(object sender, MouseEventArgs e)
    {
      if (Mouse.LeftButton == MouseButtonState.Pressed)
        Position = e.GetPosition(this);
    }

    #endregion Event Handlers

    #region Private Methods

    private void UpdateStyle()
    {
      SetLeft(VerticalLine, Position.X);
      // An infinite Y leaves the horizontal line where it was, and X has no such check.
      if (!double.IsInfinity(Position.Y))
        SetTop(HorizontalLine, Position.Y);

      if (HorizontalStrokeBrush != null)
        HorizontalLine.Stroke = HorizontalStrokeBrush.Clone();
      if (VerticalStrokeBrush != null)
        VerticalLine.Stroke = VerticalStrokeBrush.Clone();

      HorizontalLine.StrokeThickness = StrokeThickness;
      VerticalLine.StrokeThickness = StrokeThickness;
    }

    #endregion Private Methods
  }
}
