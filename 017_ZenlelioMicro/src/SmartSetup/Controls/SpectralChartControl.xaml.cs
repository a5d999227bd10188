/*
 * Draws the spectra of a SpectralChartViewModel into one image as filled curves, with wavelength
 * along X and value along Y. Loading, a new data context and every change to a bound or flag all
 * lead to DisplayGeometry, which rebuilds the whole drawing from scratch. For each visible
 * spectrum, CreateGeometry builds an outline in data units. The matrix from
 * CalculateTransformationMatrix then maps that outline onto the inner area of the border. The
 * control keeps no drawing state of its own beyond the image's source.
 */
namespace Zenlelio.Micro.SmartSetup.Controls
{
  using System;
  using System.Diagnostics.CodeAnalysis;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Media;

  using CoreControls;
  using Purl.Net.Exeml;
  using SmartSetup.ViewModels;

  /// <summary>
  /// Interaction logic for SpectralChartControl.
  /// </summary>
  public partial class SpectralChartControl : ExtendedUserControl
  {
    /// <summary>
    /// Lower end of the plotted wavelength window, default 300. Samples at or below it are replaced
    /// by one point taken at exactly this wavelength.
    /// </summary>
    public static readonly DependencyProperty MinWavelengthProperty;

    public static readonly DependencyProperty MaxWavelengthProperty;

    /// <summary>
    /// Value drawn at the bottom edge of the chart, default 0.0. It is also the baseline that every
    /// filled curve closes down to.
    /// </summary>
    public static readonly DependencyProperty MinValueProperty;

    public static readonly DependencyProperty MaxValueProperty;

    /// <summary>
    /// Changing either visibility flag triggers a redraw. Which spectra are drawn is decided by the
    /// view model's IsExcitationVisible and IsEmissionVisible.
    /// </summary>
    public static readonly DependencyProperty IsExcitationVisibleProperty;

    public static readonly DependencyProperty IsEmissionVisibleProperty;

    public static readonly DependencyProperty SpectralChartProperty;

    /// <summary>
    /// Registers a 300 to 800 wavelength window and a 0.0 to 1.0 value range as defaults, plus both
    /// visibility flags set to true. Every property gets a callback that redraws the chart.
    /// </summary>
    static SpectralChartControl()
    {
      SpectralChartControl.MinWavelengthProperty = DependencyProperty.Register(
        "MinWavelength",
        typeof(Int32),
        typeof(SpectralChartControl),
        new FrameworkPropertyMetadata(
          300,
          OnMinWavelengthChanged));

      SpectralChartControl.MaxWavelengthProperty = DependencyProperty.Register(
        "MaxWavelength",
        typeof(Int32),
        typeof(SpectralChartControl),
        new FrameworkPropertyMetadata(
          800,
          OnMaxWavelengthChanged));

      SpectralChartControl.MinValueProperty = DependencyProperty.Register(
        "MinValue",
        typeof(Double),
        typeof(SpectralChartControl),
        new FrameworkPropertyMetadata(
          0.0,
          OnMinValueChanged));

      SpectralChartControl.MaxValueProperty = DependencyProperty.Register(
        "MaxValue",
        typeof(Double),
        typeof(SpectralChartControl),
        new FrameworkPropertyMetadata(
          1.0,
          OnMaxValueChanged));

      SpectralChartControl.IsExcitationVisibleProperty = DependencyProperty.Register(
        "IsExcitationVisible",
        typeof(Boolean),
        typeof(SpectralChartControl),
        new FrameworkPropertyMetadata(
          true,
          OnIsExcitationVisibleChanged));

      SpectralChartControl.IsEmissionVisibleProperty = DependencyProperty.Register(
        "IsEmissionVisible",
        typeof(Boolean),
        typeof(SpectralChartControl),
        new FrameworkPropertyMetadata(
          true,
          OnIsEmissionVisibleChanged));
    }

    public SpectralChartControl()
    {
      this.InitializeComponent();

      // Redrawing on Loaded matters because the border has no ActualWidth or ActualHeight before
      // layout. A drawing made earlier gets an X scale of zero and collapses.
      this.Loaded += new RoutedEventHandler(this.SpectralChartControl_Loaded);
      this.Unloaded += new RoutedEventHandler(this.SpectralChartControl_Unloaded);
      // A new data context may bring a different view model or none, so the image is either
      // rebuilt or cleared.
      this.DataContextChanged += new DependencyPropertyChangedEventHandler(this.SpectralChartControl_DataContextChanged);
    }

    public Int32 MinWavelength
    {
      get
      {
        return (Int32)this.GetValue(SpectralChartControl.MinWavelengthProperty);
      }

      set
      {
        this.SetValue(SpectralChartControl.MinWavelengthProperty, value);
      }
    }

    public Int32 MaxWavelength
    {
      get
      {
        return (Int32)this.GetValue(SpectralChartControl.MaxWavelengthProperty);
      }

      set
      {
        this.SetValue(SpectralChartControl.MaxWavelengthProperty, value);
      }
    }

    public Double MinValue
    {
      get
      {
        return (Double)this.GetValue(SpectralChartControl.MinValueProperty);
      }

      set
      {
        this.SetValue(SpectralChartControl.MinValueProperty, value);
      }
    }

    public Double MaxValue
    {
      get
      {
        return (Double)this.GetValue(SpectralChartControl.MaxValueProperty);
      }

      set
      {
        this.SetValue(SpectralChartControl.MaxValueProperty, value);
      }
    }

    public Boolean IsExcitationVisible
    {
      get
      {
        return (Boolean)this.GetValue(SpectralChartControl.IsExcitationVisibleProperty);
      }

      set
      {
        this.SetValue(SpectralChartControl.IsExcitationVisibleProperty, value);
      }
    }

    public Boolean IsEmissionVisible
    {
      get
      {
        return (Boolean)this.GetValue(SpectralChartControl.IsEmissionVisibleProperty);
      }

      set
      {
        this.SetValue(SpectralChartControl.IsEmissionVisibleProperty, value);
      }
    }

    /// <summary>
    /// All six change callbacks follow one pattern: they ignore objects that are not this control
    /// and otherwise redraw everything. Any bound or flag can change the transform or the set of
    /// curves.
    /// </summary>
    private static void OnMinWavelengthChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      var control = o as SpectralChartControl;
      if (control == null)
      {
        return;
      }

      control.DisplayGeometry();
    }

    private static void OnMaxWavelengthChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      var control = o as SpectralChartControl;
      if (control == null)
      {
        return;
      }

      control.DisplayGeometry();
    }

    private static void OnMinValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      var control = o as SpectralChartControl;
      if (control == null)
      {
        return;
      }

      control.DisplayGeometry();
    }

    private static void OnMaxValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      var control = o as SpectralChartControl;
      if (control == null)
      {
        return;
      }

      control.DisplayGeometry();
    }

    private static void OnIsExcitationVisibleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      var control = o as SpectralChartControl;
      if (control == null)
      {
        return;
      }

      control.DisplayGeometry();
    }

    private static void OnIsEmissionVisibleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      var control = o as SpectralChartControl;
      if (control == null)
      {
        return;
      }

      control.DisplayGeometry();
    }

    private void SpectralChartControl_Loaded(Object sender, RoutedEventArgs e)
    {
      this.DisplayGeometry();
    }

    private void SpectralChartControl_Unloaded(Object sender, RoutedEventArgs e)
    {
    }

    private void SpectralChartControl_DataContextChanged(Object sender, DependencyPropertyChangedEventArgs e)
    {
      this.DisplayGeometry();
    }

    /// <summary>
    /// Builds an open, filled outline in data units. It runs from the baseline at MinWavelength up
    /// to the spectrum's value there, through every sample strictly inside the window, to the value
    /// at MaxWavelength, and back down to the baseline. The fill spans the gap along the baseline
    /// even though IsClosed is false. Example: with a 300 to 800 window and samples at 300, 450 and
    /// 900, the samples at 300 and 900 are skipped. The outline runs (300, MinValue), (300, value
    /// at 300), (450, sample), (800, value at 800), (800, MinValue).
    /// </summary>
    private Geometry CreateGeometry(SpectrumDataCollection spectrum)
    {
      PathFigure pathFigure = new PathFigure();
      pathFigure.IsClosed = false;
      pathFigure.IsFilled = true;

      Point startPoint = new Point(this.MinWavelength, this.MinValue);
      pathFigure.StartPoint = startPoint;

      Point minWavelenghtPoint = new Point(this.MinWavelength, spectrum.GetValueAt(this.MinWavelength));
      PathSegment minSegment = new LineSegment(minWavelenghtPoint, true);
      pathFigure.Segments.Add(minSegment);

      foreach (Point point in spectrum)
      {
        // Samples on or outside the bounds are dropped because the two edge points added around
        // the loop stand in for them. The outline follows the collection's enumeration order.
        if (point.X <= this.MinWavelength || point.X >= this.MaxWavelength)
        {
          continue;
        }

        PathSegment segment = new LineSegment(point, true);
        pathFigure.Segments.Add(segment);
      }

      Point maxWavelengthPoint = new Point(this.MaxWavelength, spectrum.GetValueAt(this.MaxWavelength));
      PathSegment maxSegment = new LineSegment(maxWavelengthPoint, true);
      pathFigure.Segments.Add(maxSegment);

      Point endPoint = new Point(this.MaxWavelength, this.MinValue);
      PathSegment endSegment = new LineSegment(endPoint, true);
      pathFigure.Segments.Add(endSegment);

      var result = new PathGeometry() { Figures = { pathFigure } };

      return result;
    }

    /// <summary>
    /// Rebuilds the image from the current view model and clears it when the data context is not a
    /// SpectralChartViewModel. A fresh DrawingGroup is built on every call, so nothing from an
    /// earlier drawing survives.
    /// </summary>
    private void DisplayGeometry()
    {
      var viewModel = this.DataContext as SpectralChartViewModel;
      if (viewModel == null)
      {
        this.image.Source = null;
        return;
      }

      DrawingGroup drawingGroup = new DrawingGroup();
      // The matrix is computed once from the current border size and bounds, and all curves share
      // it so they line up.
      var matrix = this.CalculateTransformationMatrix();
      foreach (var spectrumViewModel in viewModel.Spectra)
      {
        // Spectra whose type is neither Excitation nor Emission are always drawn.
        SpectrumViewModel.Type type = spectrumViewModel.SpectrumType;
        if (type == SpectrumViewModel.Type.Excitation && !viewModel.IsExcitationVisible)
        {
          continue;
        }

        if (type == SpectrumViewModel.Type.Emission && !viewModel.IsEmissionVisible)
        {
          continue;
        }

        var geometry = this.CreateGeometry(spectrumViewModel.Spectrum);
        // The geometry stays in wavelength and value units, and only its Transform maps it into
        // the border's pixels.
        geometry.Transform = matrix;
        GeometryDrawing geometryDrawing = new GeometryDrawing();
        geometryDrawing.Geometry = geometry;
        geometryDrawing.Pen = spectrumViewModel.Pen;
        geometryDrawing.Brush = spectrumViewModel.Brush;
        drawingGroup.Children.Add(geometryDrawing);
      }

      DrawingImage drawingImage = new DrawingImage();
      drawingImage.Drawing = drawingGroup;
      this.image.Source = drawingImage;
    }

    /// <summary>
    /// Builds an affine map from data units to the border's inner area, where x' = m11·x + offsetX
    /// and y' = m22·y + offsetY. Example: with an inner width of 500 and the window 300 to 800, m11
    /// is 500 / 500 = 1 and offsetX is -300. Wavelength 300 then lands at x = 0 and wavelength 800
    /// at x = 500.
    /// </summary>
    private MatrixTransform CalculateTransformationMatrix()
    {
      // Border thickness is subtracted so the curves fill only the area inside the border's edges.
      var borderWidth = this.border.ActualWidth - (this.border.BorderThickness.Left + this.border.BorderThickness.Right);
      var borderHeight = this.border.ActualHeight - (this.border.BorderThickness.Top + this.border.BorderThickness.Bottom);
      var minWavelength = this.MinWavelength;
      var maxWavelength = this.MaxWavelength;
      // Both ranges must be nonzero for a finite scale. The division below runs in floating point
      // because borderRangeX is Double, even though wavelengthRange is an integer.
      var wavelengthRange = maxWavelength - minWavelength;
      var borderMinX = 0.0;
      var borderMaxX = borderWidth;
      var borderRangeX = borderMaxX - borderMinX;

      var minValue = this.MinValue;
      var maxValue = this.MaxValue;
      var valueRange = maxValue - minValue;

      var m11 = borderRangeX / wavelengthRange;
      var m12 = 0.0;
      var m21 = 0.0;
      // The negative scale flips the Y axis so larger values point up. With an inner height of 200
      // and values 0.0 to 1.0, m22 is -200, so value 0.0 maps to y = 0 and value 1.0 to y = -200.
      var m22 = -1.0 * ((1.0 * borderHeight) / valueRange);
      // This offset pins MinValue to y = 0, in the same way offsetX pins MinWavelength to x = 0.
      var offsetY = 0.0 - (m22 * minValue);
      var offsetX = borderMinX - (m11 * minWavelength);

      var matrix = new Matrix(
        m11,
        m12,
        m21,
        m22,
        offsetX,
        offsetY);

      return new MatrixTransform(matrix);
    }
  }
}
