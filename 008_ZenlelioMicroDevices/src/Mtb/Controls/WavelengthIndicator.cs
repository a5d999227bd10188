/*
 * Draws a spectrum bar with the ranges of reflector wavelength areas laid over it. Template parts
 * supply a rectangle filled with a rainbow gradient, a rectangle whose opacity mask marks the
 * emission ranges, and a grid that gets one horizontal line per excitation range. Setting
 * WavelengthAreas turns each area's wavelengths into 0–1 offsets against MinWavelength and
 * MaxWavelength, stores them in two lists, and then rebuilds the mask and lines. OnApplyTemplate
 * and size changes draw from those same lists, and the drawing methods do nothing until the parts
 * exist, so areas set before the template is applied are drawn when OnApplyTemplate runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Zenlelio.Micro.Devices;
using System.Collections.ObjectModel;
using Zenlelio.Micro.Algorithm;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Devices.Mtb.Controls
{
  /// <summary>
  /// The control template must use these part names; a missing part, or one of another type, turns
  /// off only the drawing that needs it.
  /// </summary>
  [TemplatePart(Name = "PART_MaskRectangle", Type = typeof(Rectangle))]
  [TemplatePart(Name = "PART_SpectrumRectangle", Type = typeof(Rectangle))]
  [TemplatePart(Name = "PART_MainGrid", Type = typeof(Grid))]
  public class WavelengthIndicator : UserControl
  {
    /// <summary>
    /// The change callback fires only when a different collection is assigned; adding or removing
    /// items in the same collection redraws nothing, because no CollectionChanged handler is
    /// attached.
    /// </summary>
    public static readonly DependencyProperty WavelengthAreasProperty = DependencyProperty.Register("WavelengthAreas", typeof(ObservableCollection<ReflectorWavelengthArea>), typeof(WavelengthIndicator), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnWavelengthAreasChanged)));
    /// <summary>
    /// Wavelength range mapped across the full bar width, 300 to 780 by default; a change to either
    /// value rescales the areas and redraws the bar.
    /// </summary>
    public static readonly DependencyProperty MinWavelengthProperty = DependencyProperty.Register("MinWavelength", typeof(double), typeof(WavelengthIndicator), new FrameworkPropertyMetadata(300.0, new PropertyChangedCallback(OnWavelengthBoundariesChanged)));
    public static readonly DependencyProperty MaxWavelengthProperty = DependencyProperty.Register("MaxWavelength", typeof(double), typeof(WavelengthIndicator), new FrameworkPropertyMetadata(780.0, new PropertyChangedCallback(OnWavelengthBoundariesChanged)));


    /// <summary>
    /// Template parts, null until OnApplyTemplate finds them.
    /// </summary>
    Grid mainGrid = null;
    Rectangle maskRectangle = null;
    Rectangle spectrumRectangle = null;

    /// <summary>
    /// Emission edges stored as (offset, isLowEdge), sorted ascending by offset, with offsets from
    /// 0 to 1 across the bar.
    /// </summary>
    List<KeyValuePair<double, bool>> sortedEmissionAreas = new List<KeyValuePair<double, bool>>();
    /// <summary>
    /// Excitation ranges stored as (lowOffset, highOffset) in collection order; each is drawn as
    /// one line.
    /// </summary>
    List<KeyValuePair<double, double>> sortedExcitationAreas = new List<KeyValuePair<double, double>>();

    static WavelengthIndicator()
    {
      // Makes the control look up its implicit style by its own type, which is where the template
      // with the named parts comes from.
      DefaultStyleKeyProperty.OverrideMetadata(typeof(WavelengthIndicator), new FrameworkPropertyMetadata(typeof(WavelengthIndicator)));
    }

    public ObservableCollection<ReflectorWavelengthArea> WavelengthAreas
    {
      get { return (ObservableCollection<ReflectorWavelengthArea>)GetValue(WavelengthAreasProperty); }
      set { SetValue(WavelengthAreasProperty, value); }
    }
    public double MinWavelength
    {
      get { return (double)GetValue(MinWavelengthProperty); }
      set { SetValue(MinWavelengthProperty, value); }
    }
    public double MaxWavelength
    {
      get { return (double)GetValue(MaxWavelengthProperty); }
      set { SetValue(MaxWavelengthProperty, value); }
    }

    /// <summary>
    /// Collects the template parts and draws everything from the current lists; only the
    /// property change callbacks fill those lists.
    /// </summary>
    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();

      mainGrid = GetTemplateChild("PART_MainGrid") as Grid;
      maskRectangle = GetTemplateChild("PART_MaskRectangle") as Rectangle;
      spectrumRectangle = GetTemplateChild("PART_SpectrumRectangle") as Rectangle;

      if (spectrumRectangle != null)
      {
        // The lines depend on the rectangle's ActualWidth, so they are redrawn on every resize,
        // including the first layout pass.
        spectrumRectangle.SizeChanged += new SizeChangedEventHandler(SpectrumRectangle_SizeChanged);
      }

      CreateSpectralBrush();
      CreateOpacityMaskForEmission();
      DrawLinesForExcitation();
    }

    /// <summary>
    /// Rebuilds both lists first, because the mask and the lines are drawn from them.
    /// </summary>
    static void OnWavelengthAreasChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      WavelengthIndicator wavelengthIndicator = d as WavelengthIndicator;
      if (wavelengthIndicator != null)
      {
        wavelengthIndicator.SetSortedAreasLists();
        wavelengthIndicator.CreateOpacityMaskForEmission();
        wavelengthIndicator.DrawLinesForExcitation();
      }
    }

    static void OnWavelengthBoundariesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      WavelengthIndicator wavelengthIndicator = d as WavelengthIndicator;
      if (wavelengthIndicator != null)
      {
        wavelengthIndicator.SetSortedAreasLists();
        wavelengthIndicator.CreateSpectralBrush();
        wavelengthIndicator.CreateOpacityMaskForEmission();
        wavelengthIndicator.DrawLinesForExcitation();
      }
    }

    /// <summary>
    /// Redraws only the lines; the gradient brushes use relative offsets and scale with their
    /// rectangles without help.
    /// </summary>
    void SpectrumRectangle_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      DrawLinesForExcitation();
    }

    /// <summary>
    /// Builds a horizontal gradient with evenly spaced colour stops from MinWavelength to
    /// MaxWavelength, fifty steps apart.
    /// </summary>
    void CreateSpectralBrush()
    {
      if (spectrumRectangle == null)
        return;

      LinearGradientBrush linearGradientBrush = new LinearGradientBrush();

      //Start and End Point. Gradient is horizontal.
      linearGradientBrush.StartPoint = new Point(0.0, 0.0);
      linearGradientBrush.EndPoint = new Point(1.0, 0.0);

      // With the defaults, (780 − 300) / 50 = 9.6, giving stops at 300, 309.6, … 780 with offsets
      // 0, 0.02, … 1.0.
      double stepSize = (MaxWavelength - MinWavelength) / 50.0;

      // LessThanOrClose allows for rounding in the repeated addition, so the final step at
      // MaxWavelength is not lost.
      for (double wavelength = MinWavelength; DoubleUtility.LessThanOrClose(wavelength, MaxWavelength); wavelength += stepSize)
      {
        byte red;
        byte green;
        byte blue;
        WavelengthToRgb.Calculate(wavelength, out red, out  green, out blue);
        // The offset is clamped to 0–1 so every stop stays within the brush.
        double offset = Math.Min(1, Math.Max(0, (wavelength - MinWavelength) / (MaxWavelength - MinWavelength)));
        linearGradientBrush.GradientStops.Add(new GradientStop(Color.FromArgb(255, red, green, blue), offset));

        // Stops after the stop at offset 1, so a rounding remainder cannot add another stop at the
        // end.
        if (DoubleUtility.AreClose(offset, 1.0))
          break;
      }

      spectrumRectangle.Fill = linearGradientBrush;
    }


    /// <summary>
    /// Builds the opacity mask from the sorted emission edges. Alpha 170 leaves the mask rectangle
    /// partly opaque and alpha 0 makes it transparent. Each switch uses two stops at the same
    /// offset to make a hard step.
    /// </summary>
    void CreateOpacityMaskForEmission()
    {
      if (maskRectangle == null)
        return;

      //say linear gradient brush
      LinearGradientBrush linearGradientBrush = new LinearGradientBrush();

      //Start and End Point. Gradient is horizontal.
      linearGradientBrush.StartPoint = new Point(0.0, 0.0);
      linearGradientBrush.EndPoint = new Point(1.0, 0.0);

      // Example with one area of 500–550 on 300–780: the edges (0.417, low) and (0.521, high) give
      // alpha 170 from 0 to 0.417, alpha 0 from 0.417 to 0.521, and alpha 170 from 0.521 to 1.
      // With no edges the brush gets no stops at all.
      for (int i = 0; i < sortedEmissionAreas.Count; i++)
      {
        if (i == 0)
        {
          linearGradientBrush.GradientStops.Add(new GradientStop(Color.FromArgb(170, 0, 0, 0), 0.0));
        }

        GradientStop gradientStop = linearGradientBrush.GradientStops[linearGradientBrush.GradientStops.Count - 1];
        // Carries the previous alpha up to this edge, so the region before an edge keeps its
        // state.
        linearGradientBrush.GradientStops.Add(new GradientStop(Color.FromArgb(gradientStop.Color.A, 0, 0, 0), sortedEmissionAreas[i].Key));

        // A change to transparent is written at the first low edge of a run of low edges; a change
        // back to alpha 170 is written at the last high edge of a run of high edges.
        if (sortedEmissionAreas[i].Value ? (i == 0 || !sortedEmissionAreas[i - 1].Value) :
            (i == sortedEmissionAreas.Count - 1 || sortedEmissionAreas[i + 1].Value))
        {
          if (sortedEmissionAreas[i].Value)
            linearGradientBrush.GradientStops.Add(new GradientStop(Color.FromArgb(0, 0, 0, 0), sortedEmissionAreas[i].Key));
          else if (!sortedEmissionAreas[i].Value)
            linearGradientBrush.GradientStops.Add(new GradientStop(Color.FromArgb(170, 0, 0, 0), sortedEmissionAreas[i].Key));
        }

        if (i == sortedEmissionAreas.Count - 1)
        {
          gradientStop = linearGradientBrush.GradientStops[linearGradientBrush.GradientStops.Count - 1];
          // Extends the final alpha out to offset 1 unless the last edge already sits there.
          if (!DoubleUtility.AreClose(gradientStop.Offset, 1.0))
          {
            linearGradientBrush.GradientStops.Add(new GradientStop(Color.FromArgb(gradientStop.Color.A, 0, 0, 0), 1.0));
          }
        }
      }

      maskRectangle.OpacityMask = linearGradientBrush;
    }

    /// <summary>
    /// Replaces all lines in the main grid with one white line per excitation range, laid along the
    /// top inner edge of the spectrum rectangle.
    /// </summary>
    void DrawLinesForExcitation()
    {
      // ActualWidth is 0 before the first layout; the SizeChanged handler draws the lines once the
      // size is known.
      if (mainGrid == null || spectrumRectangle == null || spectrumRectangle.ActualWidth == 0)
        return;

      //clear lines
      for (int i = mainGrid.Children.Count - 1; i >= 0; i--)
      {
        // Every Line child of the grid is removed, including any the template placed there itself;
        // other children stay.
        if (mainGrid.Children[i] is Line)
          mainGrid.Children.RemoveAt(i);
      }

      for (int i = 0; i < sortedExcitationAreas.Count; i++)
      {
        Line line = new Line();

        line.StrokeThickness = 1.0;
        line.Stroke = Brushes.White;
        // Placing the line half a pixel below the border puts the 1-pixel stroke on a single pixel
        // row instead of across two.
        line.Y1 = spectrumRectangle.StrokeThickness + 0.5;
        line.Y2 = spectrumRectangle.StrokeThickness + 0.5;
        line.SnapsToDevicePixels = true;

        // Maps the offset into the area inside the border. For example, with ActualWidth 202 and
        // StrokeThickness 1, offset 0.25 gives 0.25 × 200 + 1 = 51.
        line.X1 = (sortedExcitationAreas[i].Key * (spectrumRectangle.ActualWidth - (2 * spectrumRectangle.StrokeThickness))) + spectrumRectangle.StrokeThickness;
        line.X2 = (sortedExcitationAreas[i].Value * (spectrumRectangle.ActualWidth - (2 * spectrumRectangle.StrokeThickness))) + spectrumRectangle.StrokeThickness;

        mainGrid.Children.Add(line);
      }

    }

    /// <summary>
    /// Recomputes both lists from WavelengthAreas; a null collection leaves both empty, which
    /// clears the mask and the lines.
    /// </summary>
    void SetSortedAreasLists()
    {
      sortedEmissionAreas.Clear();
      sortedExcitationAreas.Clear();

      if (WavelengthAreas == null)
        return;

      //temp dictionary to sort the emission areas
      SortedDictionary<double, bool> sortDictionary = new SortedDictionary<double, bool>();

      foreach (ReflectorWavelengthArea wavelengthArea in WavelengthAreas)
      {
        // Example on 300–780: 500 gives (500 − 300) / 480 ≈ 0.417. Low edges are clamped at 0 and
        // high edges at 1.
        double emissionLowNormalized = Math.Max(0.0, (wavelengthArea.EmissionLow - MinWavelength) / (MaxWavelength - MinWavelength));
        double emissionHighNormalized = Math.Min(1.0, (wavelengthArea.EmissionHigh - MinWavelength) / (MaxWavelength - MinWavelength));

        // On a duplicate offset the first stored edge is kept, so when one area's low edge equals
        // another's high edge, the earlier one decides the kind.
        // An area ending at or below MinWavelength adds no emission edges.
        if (emissionHighNormalized > 0.0)
        {
          if (!sortDictionary.ContainsKey(emissionLowNormalized))
          {
            sortDictionary.Add(emissionLowNormalized, true);
          }

          if (!sortDictionary.ContainsKey(emissionHighNormalized))
          {
            sortDictionary.Add(emissionHighNormalized, false);
          }
        }

        double excitationLowNormalized = Math.Max(0.0, (wavelengthArea.ExcitationLow - MinWavelength) / (MaxWavelength - MinWavelength));
        double excitationHighNormalized = Math.Min(1.0, (wavelengthArea.ExcitationHigh - MinWavelength) / (MaxWavelength - MinWavelength));
        sortedExcitationAreas.Add(new KeyValuePair<double, double>(excitationLowNormalized, excitationHighNormalized));
      }

      // SortedDictionary enumerates in ascending key order, which produces the sorted emission
      // edge list.
      foreach (var entry in sortDictionary)
      {
        sortedEmissionAreas.Add(new KeyValuePair<double, bool>(entry.Key, entry.Value));
      }

      sortDictionary = null;
    }
  }
}
