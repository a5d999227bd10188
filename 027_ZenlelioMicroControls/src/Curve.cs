/*
 * Draws a curve through paired X and Y values on a WPF canvas, as a polyline, an interpolated
 * spline or crosses at the points, optionally filled down to the bottom edge, and lets the user
 * drag thumb grips to edit the values. Dependency property changes and size changes lead into
 * UpdateStyle, which copies the values into Points, sets the data range either from the
 * center/size properties or from the data itself, and calls Draw for a full rebuild. Draw maps
 * data to pixels into NormPoints, whose order matches the grips inside gripParent. A grip drag
 * edits NormPoints and the value collections in place and redraws only the shapes; a full rebuild
 * follows when the drag ends.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Zenlelio.Micro.Controls
{
   public class Curve : Canvas
   {
      /// <summary>
      /// XValues and YValues are read as pairs by index, and every drawing path returns early
      /// unless both are set and hold the same count. Replacing a collection redraws, but editing
      /// items inside one does not, since this class attaches no CollectionChanged handler.
      /// </summary>
      public static readonly DependencyProperty XValuesProperty = DependencyProperty.Register("XValues", typeof(ObservableCollection<double>), typeof(Curve), new UIPropertyMetadata(new PropertyChangedCallback(StyleChanged)));
      public ObservableCollection<double> XValues
      {
         get { return (ObservableCollection<double>)GetValue(XValuesProperty); }
         set { SetValue(XValuesProperty, value); }
      }

      public static readonly DependencyProperty YValuesProperty = DependencyProperty.Register("YValues", typeof(ObservableCollection<double>), typeof(Curve), new UIPropertyMetadata(new PropertyChangedCallback(StyleChanged)));
      public ObservableCollection<double> YValues
      {
         get { return (ObservableCollection<double>)GetValue(YValuesProperty); }
         set { SetValue(YValuesProperty, value); }
      }

      /// <summary>
      /// CurveCenter, CurveWidth, CurveCenterY and CurveHeight set the data range only when
      /// AutoCalcRange is false. The range runs from center minus half the size to center plus
      /// half, so center 5 with width 10 gives XMin 0 and XMax 10.
      /// </summary>
      public static readonly DependencyProperty CurveCenterProperty = DependencyProperty.Register("CurveCenter", typeof(double), typeof(Curve), new UIPropertyMetadata(new PropertyChangedCallback(StyleChanged)));
      public double CurveCenter
      {
         get { return (double)GetValue(CurveCenterProperty); }
         set { SetValue(CurveCenterProperty, value); }
      }

      public static readonly DependencyProperty CurveWidthProperty = DependencyProperty.Register("CurveWidth", typeof(double), typeof(Curve), new UIPropertyMetadata(new PropertyChangedCallback(StyleChanged)));
      public double CurveWidth
      {
         get { return (double)GetValue(CurveWidthProperty); }
         set { SetValue(CurveWidthProperty, value); }
      }

      public static readonly DependencyProperty CurveCenterYProperty = DependencyProperty.Register("CurveCenterY", typeof(double), typeof(Curve), new UIPropertyMetadata(new PropertyChangedCallback(StyleChanged)));
      public double CurveCenterY
      {
         get { return (double)GetValue(CurveCenterYProperty); }
         set { SetValue(CurveCenterYProperty, value); }
      }

      public static readonly DependencyProperty CurveHeightProperty = DependencyProperty.Register("CurveHeight", typeof(double), typeof(Curve), new UIPropertyMetadata(new PropertyChangedCallback(StyleChanged)));
      public double CurveHeight
      {
         get { return (double)GetValue(CurveHeightProperty); }
         set { SetValue(CurveHeightProperty, value); }
      }

      /// <summary>
      /// Color, UseGripButtons, FillCurve and CurveDrawMode redraw through StyleChanged when they
      /// change; CurveDrawMode starts as Polyline.
      /// </summary>
      public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(Brush), typeof(Curve), new UIPropertyMetadata(new PropertyChangedCallback(StyleChanged)));
      public static readonly DependencyProperty UseGripButtonsProperty = DependencyProperty.Register("UseGripButtons", typeof(bool), typeof(Curve), new UIPropertyMetadata(new PropertyChangedCallback(StyleChanged)));
      public static readonly DependencyProperty FillCurveProperty = DependencyProperty.Register("FillCurve", typeof(bool), typeof(Curve), new UIPropertyMetadata(new PropertyChangedCallback(StyleChanged)));
      public static readonly DependencyProperty CurveDrawModeProperty = DependencyProperty.Register("CurveDrawMode", typeof(CurveDrawModeEnum), typeof(Curve), new UIPropertyMetadata(CurveDrawModeEnum.Polyline, new PropertyChangedCallback(StyleChanged)));
      /// <summary>
      /// BorderPointsFixedInX has no change callback. It is read only in OnGripDragDelta, where it
      /// stops the first and last grip from moving sideways.
      /// </summary>
      public static readonly DependencyProperty BorderPointsFixedInXProperty = DependencyProperty.Register("BorderPointsFixedInX", typeof(bool), typeof(Curve), new UIPropertyMetadata(false));
      public static readonly DependencyProperty BorderPointsVisibleProperty = DependencyProperty.Register("BorderPointsVisible", typeof(bool), typeof(Curve), new UIPropertyMetadata(false, new PropertyChangedCallback(StyleChanged)));
      public static readonly DependencyProperty BorderPointsRampModeProperty = DependencyProperty.Register("BorderPointsRampMode", typeof(bool), typeof(Curve), new UIPropertyMetadata(false, new PropertyChangedCallback(StyleChanged)));
      /// <summary>
      /// AutoCalcRange defaults to true, so by default the range comes from the smallest and
      /// largest values. GripsEnabled defaults to false, so clicks do not turn grips on.
      /// </summary>
      public static readonly DependencyProperty AutoCalcRangeProperty = DependencyProperty.Register("AutoCalcRange", typeof(bool), typeof(Curve), new UIPropertyMetadata(true, new PropertyChangedCallback(StyleChanged)));
      public static readonly DependencyProperty GripsEnabledProperty = DependencyProperty.Register("GripsEnabled", typeof(bool), typeof(Curve), new UIPropertyMetadata(false, new PropertyChangedCallback(StyleChanged)));
      /// <summary>
      /// Holds the grip thumbs, one per point in point order. It is the only Canvas child, which
      /// lets Draw keep it during a drag while removing all the other shapes.
      /// </summary>
      private Canvas gripParent = new Canvas();

      /// <summary>
      /// StrokeThickness is a plain private field, not a dependency property, so 2 is the stroke
      /// width of every curve line. The SizeChanged handler redraws so the pixel mapping follows
      /// the control size.
      /// </summary>
      public Curve()
         : base()
      {
         color = new SolidColorBrush(Colors.SkyBlue);
         StrokeThickness = 2;
         this.SizeChanged += new SizeChangedEventHandler(OnSizeChanged);
      }

      public bool BorderPointsFixedInX
      {
         get { return (bool)GetValue(BorderPointsFixedInXProperty); }
         set { SetValue(BorderPointsFixedInXProperty, value); }
      }

      public bool GripsEnabled
      {
         get { return (bool)GetValue(GripsEnabledProperty); }
         set { SetValue(GripsEnabledProperty, value); }
      }

      public bool AutoCalcRange
      {
         get { return (bool)GetValue(AutoCalcRangeProperty); }
         set { SetValue(AutoCalcRangeProperty, value); }
      }

      public bool BorderPointsVisible
      {
         get { return (bool)GetValue(BorderPointsVisibleProperty); }
         set { SetValue(BorderPointsVisibleProperty, value); }
      }

      public bool BorderPointsRampMode
      {
         get { return (bool)GetValue(BorderPointsRampModeProperty); }
         set { SetValue(BorderPointsRampModeProperty, value); }
      }

      /// <summary>
      /// Recomputes the range and redraws after a resize, since NormPoints depend on ActualWidth
      /// and ActualHeight. It returns without drawing on missing or mismatched collections or, in
      /// auto mode, on a flat range; UpdateStyle then repeats the same checks and range
      /// calculation.
      /// </summary>
      protected void OnSizeChanged(object sender, SizeChangedEventArgs e)
      {
         if (XValues == null || YValues == null)
            return;

         if (XValues.Count != YValues.Count)
            return;

         if (!AutoCalcRange)
         {
            XMin = CurveCenter - CurveWidth / 2;
            XMax = CurveCenter + CurveWidth / 2;
            YMin = CurveCenterY - CurveHeight / 2;
            YMax = CurveCenterY + CurveHeight / 2;
         }
         else
         {
            if (!FindeCurveMinMax())
               return;
         }

         UpdateStyle("");
      }

      /// <summary>
      /// Scans both collections for their extremes and reports whether both ranges have nonzero
      /// width, because the pixel mapping divides by XMax - XMin and YMax - YMin. For example, X
      /// values 2, 2, 2 give XMin == XMax and return false. Empty collections leave the unequal
      /// start values in place, so it returns true and Draw then stops on zero points.
      /// </summary>
      private bool FindeCurveMinMax()
      {
         // The start values lie far beyond normal data, so any value inside plus or minus 1e+100
         // replaces them on the first comparison.
         XMin = 1e+100;
         XMax = -1e+100;

         YMin = 1e+100;
         YMax = -1e+100;

         for (int i = 0; i < XValues.Count; i++)
         {
            if (XValues[i] < XMin)
               XMin = XValues[i];

            if (XValues[i] > XMax)
               XMax = XValues[i];
         }

         for (int i = 0; i < YValues.Count; i++)
         {
            if (YValues[i] < YMin)
               YMin = YValues[i];

            if (YValues[i] > YMax)
               YMax = YValues[i];
         }

         if (XMin == XMax)
            return false;

         if (YMin == YMax)
            return false;

         return true;
      }

      /// <summary>
      /// The setter redraws directly as well as through StyleChanged. Assigning through this
      /// property therefore redraws even when the value is unchanged, and twice when it changes.
      /// Bindings and styles call SetValue directly and trigger only the callback.
      /// </summary>
      public bool UseGripButtons
      {
         get { return (bool)GetValue(UseGripButtonsProperty); }
         set
         {
            SetValue(UseGripButtonsProperty, value);
            UpdateStyle("UseGripButtons");
         }
      }

      /// <summary>
      /// Same pattern as UseGripButtons: a direct redraw in the setter plus the StyleChanged
      /// callback.
      /// </summary>
      public bool FillCurve
      {
         get { return (bool)GetValue(FillCurveProperty); }
         set
         {
            SetValue(FillCurveProperty, value);
            UpdateStyle("FillCurve");
         }
      }


      /// <summary>
      /// Current data range used by the data-to-pixel mapping and by its inverse during drags.
      /// Every full redraw resets it, but it stays unchanged while a grip is being dragged.
      /// </summary>
      private double xMin;
      private double xMax;

      private double yMin;
      private double yMax;

      /// <summary>
      /// Pixel area the curve is mapped into. Draw sets only its Width and Height from the actual
      /// size, so Left and Top stay zero unless DisplayRect is assigned.
      /// </summary>
      private Rect displayRect;

      private Brush color;

      private double StrokeThickness;

      #region Properties

      public double XMin
      {
         get { return xMin; }
         set { xMin = value; }
      }

      public double XMax
      {
         get { return xMax; }
         set { xMax = value; }
      }

      public double YMin
      {
         get { return yMin; }
         set { yMin = value; }
      }

      public double YMax
      {
         get { return yMax; }
         set { yMax = value; }
      }

      public Rect DisplayRect
      {
         get { return displayRect; }
         set { displayRect = value; }
      }

      public Brush Color
      {
         get { return (Brush)GetValue(ColorProperty); }
         set { SetValue(ColorProperty, value); }
      }

      public CurveDrawModeEnum CurveDrawMode
      {
         get { return (CurveDrawModeEnum)GetValue(CurveDrawModeProperty); }
         set { SetValue(CurveDrawModeProperty, value); }
      }

      /// <summary>
      /// Set while OnGripDragDelta reassigns the value collections. The StyleChanged calls this
      /// triggers then return early instead of running a full redraw, which would clear the grips
      /// in the middle of a drag.
      /// </summary>
      private bool lockUpdateStyle;

      /// <summary>
      /// Routes every redrawing property change to the instance's UpdateStyle.
      /// </summary>
      private static void StyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
      {
         ((Curve)d).UpdateStyle(e.Property.Name);
      }

      /// <summary>
      /// Full redraw: copies the paired values into Points by index, recomputes the range and calls
      /// Draw with no excluded grip, so all shapes and grips are rebuilt. It does nothing while
      /// lockUpdateStyle is set, or when the collections are missing, unequal in length, or give a
      /// flat auto range.
      /// </summary>
      private void UpdateStyle(string Name)
      {
         if (XValues == null || YValues == null)
            return;

         if (XValues.Count != YValues.Count)
            return;

         if (lockUpdateStyle)
            return;

         // Points is rebuilt on every call, so it mirrors the collections as they are now,
         // including edits made by a drag.
         Points = new Point[XValues.Count];
         int i = 0;
         foreach (double d in XValues)
         {
            Points[i].X = XValues[i];
            Points[i].Y = YValues[i];
            i++;
         }

         if (!AutoCalcRange)
         {
            XMin = CurveCenter - CurveWidth / 2;
            XMax = CurveCenter + CurveWidth / 2;
            YMin = CurveCenterY - CurveHeight / 2;
            YMax = CurveCenterY + CurveHeight / 2;
         }
         else
         {
            if (!FindeCurveMinMax())
               return;
         }

         Draw(null, -1);
      }


      #endregion

      /// <summary>
      /// Makes a 10 by 10 thumb centered on the pixel point (x, y) by offsetting left and top by
      /// half its size, 5; the drag handler adds the 5 back. The style is looked up under
      /// CurveGripButtonStyle in the main window's resources. FindResource throws if the key is not
      /// found, and Application.Current.MainWindow must be set.
      /// </summary>
      private Thumb CreateNewGripButton(int AtIndex, double x, double y)
      {
         Thumb thumb = new Thumb();

         thumb.Style = System.Windows.Application.Current.MainWindow.FindResource("CurveGripButtonStyle") as Style;
         thumb.Width = 10;
         thumb.Height = 10;

         Canvas.SetLeft(thumb, x - 5);
         Canvas.SetTop(thumb, y - 5);

         return thumb;
      }

      /// <summary>
      /// With GripsEnabled, a left click on the curve area turns grips on, which redraws with one
      /// thumb per point. Nothing here turns them off again.
      /// </summary>
      protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
      {
         base.OnMouseLeftButtonDown(e);
         if (GripsEnabled)
            UseGripButtons = true;
      }
      #region private functions

      /// <summary>
      /// Data-space points, one per value pair, filled by UpdateStyle.
      /// </summary>
      private Point[] Points;

      /// <summary>
      /// Rebuilds the visible curve. With Exclude null it is a full rebuild: everything is cleared,
      /// NormPoints is recomputed from Points and the grips are recreated. With a thumb passed in,
      /// as during a drag, it keeps gripParent and reuses the NormPoints the drag handler has
      /// already edited, replacing only the curve shapes.
      /// </summary>
      public void Draw(Thumb Exclude, int ExcludeIndex)
      {
         // Guards the divisions in the pixel mapping below.
         if (XMax == XMin || YMax == YMin)
            return;

         int i;
         if (Exclude == null)
         {
            gripParent.Children.Clear();
            Children.Clear();
         }
         else
         {
            // Removes every child that is not a Canvas, which leaves gripParent and its thumbs in
            // place, including the one being dragged. The index steps back after each removal
            // because the next child shifts into the removed slot.
            for (i = 0; i < Children.Count; i++)
            {
               if (!(Children[i] is Canvas))
               {
                  Children.Remove(Children[i]);
                  i--;
               }
            }
         }

         if (Points == null)
            return;

         int iNumPoints = Points.Length;
         int count = iNumPoints;

         if (iNumPoints <= 0)
            return;

         // Only the size is refreshed; with Left and Top at zero, the mapping spans the whole
         // control.
         displayRect.Width = ActualWidth;
         displayRect.Height = ActualHeight;

         if (Exclude == null)
         {
            NormPoints = new Point[count];
            for (int i2 = 0; i2 < count; i2++)
            {
               //transformation
               double x = 0;
               double y = 0;
               Point _inPoint = Points[i2];

               // Linear data-to-pixel mapping, with Y flipped so that larger values sit higher.
               // For example, XMin 0, XMax 10 and width 200 put X 5 at 100; YMin 0, YMax 4 and
               // height 100 put Y 1 at 100 - 25 = 75.
               x = (_inPoint.X - XMin) * (displayRect.Right - displayRect.Left) / (XMax - XMin) + displayRect.Left;
               y = -((_inPoint.Y - YMin) * (displayRect.Bottom - displayRect.Top) / (YMax - YMin)) + displayRect.Bottom;

               NormPoints[i2].X = x;
               NormPoints[i2].Y = y;
            }
         }

         // Spline mode samples the interpolated curve once per pixel, from the first point's X to
         // the last point's X. It therefore needs the first point to lie left of the last.
         if (CurveDrawMode == CurveDrawModeEnum.Spline)
         {
            double[] x, y;
            x = new double[count];
            y = new double[count];

            for (i = 0; i < count; i++)
            {
               x[i] = NormPoints[i].X;
               y[i] = NormPoints[i].Y;
            }

            Util.Spline SplineCalculator = new Util.Spline();
            double[,] Spline = null;

            SplineCalculator.CubicSpline(ref Spline, x, y, count);

            // The sample count is the pixel span plus one, truncated. First X 10.4 and last X 30.0
            // give (int)20.6 = 20 samples, at 10.4, 11.4 and so on up to 29.4.
            double[] Xs = new double[(int)(NormPoints[count - 1].X - NormPoints[0].X + 1)];
            double[] Yy = new double[(int)(NormPoints[count - 1].X - NormPoints[0].X + 1)];
            int j = 0;
            // Fills Xs with X positions one pixel apart; the length check keeps the loop from
            // writing past the end of Xs.
            for (double cnt = NormPoints[0].X; cnt <= NormPoints[count - 1].X; cnt += 1)
            {
               if (j >= Xs.Length)
                  break;
               Xs[j] = cnt;
               j++;
            }
            // Yy is then read as the curve height at each sample in Xs; the span argument here is
            // the pixel span without the +1.
            SplineCalculator.CubicSplineTranslate(Yy, Xs, (int)(NormPoints[count - 1].X - NormPoints[0].X), x, y, count);
            j = 0;

            Polyline polyline1 = new Polyline();
            polyline1.Points = new PointCollection();
            // Every sample except the last is drawn, and then the exact last point is appended.
            // The line therefore ends on the final data point rather than on the last truncated
            // sample.
            for (j = 0; j < Xs.Length - 1; j++)
            {
               polyline1.Points.Add(new Point(Xs[j], Yy[j]));
            }
            polyline1.Points.Add(new Point(NormPoints[count - 1].X, NormPoints[count - 1].Y));


            polyline1.Stroke = Color;
            polyline1.StrokeThickness = StrokeThickness;
            polyline1.ClipToBounds = true;
            polyline1.Width = this.ActualWidth;
            polyline1.Height = this.ActualHeight;
            Children.Add(polyline1);

            Polyline polyline2 = new Polyline();
            // polyline2 shares polyline1's PointCollection, so the extra end point added next
            // appears in both lines.
            polyline2.Points = polyline1.Points;
            polyline2.Points.Add(new Point(NormPoints[count - 1].X, NormPoints[count - 1].Y));

            // An almost transparent 5-pixel stroke over the visible line widens the area that
            // mouse hit-testing finds while barely changing how the curve looks.
            polyline2.Stroke = new SolidColorBrush(System.Windows.Media.Color.FromArgb(1, 0, 0, 0));
            polyline2.StrokeThickness = 5;
            polyline2.ClipToBounds = true;
            polyline2.Width = this.ActualWidth;
            polyline2.Height = this.ActualHeight;
            Children.Add(polyline2);

            // The fill is a closed figure that runs from the bottom edge under the first sample,
            // along the samples, and down to the bottom edge under the last sample. It is drawn at
            // half opacity.
            if (FillCurve)
            {
               PathFigure myPathFigure = new PathFigure();
               myPathFigure.StartPoint = new Point(Xs[0], this.ActualHeight);
               myPathFigure.IsClosed = true;

               for (j = 0; j < Xs.Length - 1; j++)
               {
                  LineSegment myLineSegment = new LineSegment();
                  myLineSegment.Point = new Point(Xs[j], Yy[j]);

                  myPathFigure.Segments.Add(myLineSegment);
               }

               LineSegment line3 = new LineSegment();
               line3.Point = new Point(Xs[Xs.Length - 1], this.ActualHeight);

               myPathFigure.Segments.Add(line3);

               PathGeometry myPathGeometry = new PathGeometry();
               myPathGeometry.Figures.Add(myPathFigure);

               Path myPath = new Path();
               myPath.Data = myPathGeometry;
               myPath.Opacity = .5;
               myPath.Fill = Color;
               Children.Add(myPath);
               myPath.ClipToBounds = true;
            }
         }
         else if (CurveDrawMode == CurveDrawModeEnum.Polyline)
         {
            Polyline polyline1 = new Polyline();
            // Polyline mode draws straight segments through NormPoints in their stored order,
            // pinned to the canvas origin.
            polyline1.Points = new PointCollection(NormPoints);

            polyline1.Stroke = Color;
            polyline1.StrokeThickness = StrokeThickness;
            polyline1.HorizontalAlignment = HorizontalAlignment.Left;
            polyline1.VerticalAlignment = VerticalAlignment.Top;
            Canvas.SetLeft(polyline1, 0);
            Canvas.SetTop(polyline1, 0);

            Children.Add(polyline1);

            Polyline polyline2 = new Polyline();

            polyline2.Points = polyline1.Points;
            // Same wide, nearly transparent hit stroke as in spline mode.
            polyline2.Stroke = new SolidColorBrush(System.Windows.Media.Color.FromArgb(1, 0, 0, 0));
            polyline2.StrokeThickness = 5;
            polyline2.HorizontalAlignment = HorizontalAlignment.Left;
            polyline2.VerticalAlignment = VerticalAlignment.Top;
            Canvas.SetLeft(polyline2, 0);
            Canvas.SetTop(polyline2, 0);

            Children.Add(polyline2);

            if (FillCurve)
            {
               PathFigure myPathFigure = new PathFigure();
               // Same fill shape as in spline mode, but built on the actual pixel points and drawn
               // at opacity 0.7.
               myPathFigure.StartPoint = new Point(NormPoints[0].X, ActualHeight);

               LineSegment myLineSegment;
               for (i = 0; i < NormPoints.Length; i++)
               {
                  myLineSegment = new LineSegment();
                  myLineSegment.Point = new Point(NormPoints[i].X, NormPoints[i].Y);

                  myPathFigure.Segments.Add(myLineSegment);
               }

               LineSegment line3 = new LineSegment();
               line3.Point = new Point(NormPoints[NormPoints.Length - 1].X, ActualHeight);

               myPathFigure.Segments.Add(line3);

               PathGeometry myPathGeometry = new PathGeometry();
               myPathGeometry.Figures.Add(myPathFigure);

               Path myPath = new Path();
               myPath.Data = myPathGeometry;
               myPath.Opacity = 0.7;
               myPath.Fill = Color;
               myPath.ClipToBounds = true;
               Children.Add(myPath);
            }
         }
         else // points only
         {
            // Points-only mode draws each point as an X: two diagonal strokes across a 6 by 6 box
            // centered on the point.
            for (i = 0; i < iNumPoints; i++)
            {
               Line line1 = new Line();
               line1.X1 = NormPoints[i].X - 3;
               line1.X2 = NormPoints[i].X + 3;

               line1.Y1 = NormPoints[i].Y - 3;
               line1.Y2 = NormPoints[i].Y + 3;

               Line line2 = new Line();
               line2.X1 = NormPoints[i].X + 3;
               line2.X2 = NormPoints[i].X - 3;

               line2.Y1 = NormPoints[i].Y - 3;
               line2.Y2 = NormPoints[i].Y + 3;

               line1.Stroke = Color;
               line2.Stroke = Color;

               line1.StrokeThickness = StrokeThickness;
               line2.StrokeThickness = StrokeThickness;
               Children.Add(line1);
               Children.Add(line2);
            }
         }
         // Grips are created only on a full rebuild; during a drag the existing thumbs are kept
         // and moved by the drag handler.
         if (UseGripButtons && Exclude == null)
         {
            Thumb NewGrip = null;
            for (i = 0; i < count; i++)
            {
               NewGrip = CreateNewGripButton(i, NormPoints[i].X, NormPoints[i].Y);
               NewGrip.DragDelta += new DragDeltaEventHandler(OnGripDragDelta);
               NewGrip.DragStarted += new DragStartedEventHandler(OnGripDragStarted);
               NewGrip.DragCompleted += new DragCompletedEventHandler(OnGripDragCompleted);
               // Hidden border grips still occupy their slot in gripParent, so child positions
               // keep matching NormPoints indices, which the drag handler relies on.
               if (BorderPointsVisible == false)
               {
                  if (i == 0 || i == count - 1)
                  {
                     NewGrip.Visibility = System.Windows.Visibility.Hidden;
                  }
                  else
                  {
                     NewGrip.Visibility = System.Windows.Visibility.Visible;
                  }
               }
               else
               {
                  NewGrip.Visibility = System.Windows.Visibility.Visible;
               }
               gripParent.Children.Add(NewGrip);
            }
            // gripParent is added last, so the grips sit above the curve shapes.
            Children.Add(gripParent);
         }
      }
      /// <summary>
      /// Grip position when a drag begins, recorded by OnGripDragStarted.
      /// </summary>
      private double gripLeftStart;
      private double gripTopStart;
      private void OnGripDragStarted(object sender, DragStartedEventArgs e)
      {
         gripLeftStart = Canvas.GetLeft(e.OriginalSource as Thumb);
         gripTopStart = Canvas.GetTop(e.OriginalSource as Thumb);
      }
      /// <summary>
      /// When a drag ends, a full redraw rebuilds the shapes and grips from the edited values. With
      /// AutoCalcRange on, this also recomputes the range, so the curve may rescale to fit the new
      /// extremes.
      /// </summary>
      private void OnGripDragCompleted(object sender, DragCompletedEventArgs e)
      {
         UpdateStyle("");
      }
      /// <summary>
      /// Moves the dragged grip and writes its new position back into NormPoints and both value
      /// collections. It pushes neighbours along so that grip X values keep strictly increasing, at
      /// least 1 pixel apart. The grip is found by identity among gripParent's children; index
      /// counts only Thumb children and equals i when every child is a thumb, as Draw builds it.
      /// The inverse mapping uses the range from the last full redraw.
      /// </summary>
      private void OnGripDragDelta(object sender, DragDeltaEventArgs e)
      {
         int index = 0;

         for (int i = 0; i < gripParent.Children.Count; i++)
         {
            if (gripParent.Children[i] is Thumb)
            {
               if (e.OriginalSource == gripParent.Children[i])
               {
                  double left = Canvas.GetLeft(e.OriginalSource as Thumb);
                  double top = Canvas.GetTop(e.OriginalSource as Thumb);

                  // Vertical limits keep the grip center, top + 5, between 0 and ActualHeight. The
                  // first and last grips keep their X when BorderPointsFixedInX is set.
                  top = e.VerticalChange + top;
                  if (!((i == 0 || i == (gripParent.Children.Count - 1)) && BorderPointsFixedInX))
                     left = e.HorizontalChange + left;

                  //limits
                  if (top < -5)
                     top = -5;
                  if (top > (ActualHeight - 5))
                     top = ActualHeight - 5;

                  double tempLeft = left;

                  // Left limit: the center of grip i may not go below i pixels, which leaves one
                  // pixel for each grip to its left. Moving left then walks over the earlier grips
                  // and pushes any that are not at least 1 pixel further left, converting each new
                  // pixel X back to a data value.
                  if (i > 0)
                  {
                     if (left < i - 5)
                        left = i - 5;
                     tempLeft = left;
                     for (int k = i - 1; k >= 0; k--)
                     {
                        double tempDouble = Canvas.GetLeft(gripParent.Children[k]);
                        if (tempLeft < tempDouble + 1)
                        {
                           tempDouble = tempLeft - 1;
                           Canvas.SetLeft(gripParent.Children[k], tempDouble);
                           NormPoints[k].X = tempDouble + 5;
                           // Inverse of the X mapping in Draw: pixel 100, with width 200 and range
                           // 0 to 10, gives 5.
                           XValues[k] = (NormPoints[k].X - displayRect.Left) * (XMax - XMin) / (displayRect.Right - displayRect.Left) + XMin;
                           tempLeft = tempDouble;
                        }
                     }
                  }
                  tempLeft = left;

                  // Right limit mirrors the left one. With width 200 and five grips, grip 1 may go
                  // to left 192, center 197, leaving 198, 199 and 200 for the three grips after
                  // it. Later grips are then pushed right to stay at least 1 pixel apart.
                  if (i < gripParent.Children.Count - 1)
                  {
                     if (left > (ActualWidth - ((gripParent.Children.Count - 1) - i)) - 5)
                        left = (ActualWidth - ((gripParent.Children.Count - 1) - i)) - 5;
                     tempLeft = left;
                     for (int k = i + 1; k < gripParent.Children.Count; k++)
                     {
                        double tempDouble = Canvas.GetLeft(gripParent.Children[k]);
                        if (tempLeft > tempDouble - 1)
                        {
                           tempDouble = tempLeft + 1;
                           Canvas.SetLeft(gripParent.Children[k], tempDouble);
                           NormPoints[k].X = tempDouble + 5;
                           XValues[k] = (NormPoints[k].X - displayRect.Left) * (XMax - XMin) / (displayRect.Right - displayRect.Left) + XMin;

                           tempLeft = tempDouble;
                        }
                     }
                  }

                  // Adding 5 turns the thumb's top-left corner back into the point it is centered
                  // on.
                  NormPoints[index].X = left + 5;
                  NormPoints[index].Y = top + 5;

                  XValues[index] = (NormPoints[index].X - displayRect.Left) * (XMax - XMin) / (displayRect.Right - displayRect.Left) + XMin;
                  // Inverse of the flipped Y mapping: pixel 75, with height 100 and range 0 to 4,
                  // gives (100 - 75) * 4 / 100 = 1.
                  YValues[index] = (displayRect.Bottom - NormPoints[index].Y) * (YMax - YMin) / (displayRect.Bottom - displayRect.Top) + YMin;

                  Canvas.SetLeft(e.OriginalSource as Thumb, left);
                  Canvas.SetTop(e.OriginalSource as Thumb, top);

                  // Ramp mode levels the first and last screen points with their inner neighbours
                  // for this partial redraw. It changes NormPoints only, not YValues, and needs at
                  // least two points.
                  if (BorderPointsRampMode)
                  {
                     NormPoints[0].Y = NormPoints[1].Y;
                     NormPoints[NormPoints.Length - 1].Y = NormPoints[NormPoints.Length - 2].Y;
                  }

                  // Partial redraw with the dragged thumb passed in, so the shapes follow the
                  // edited NormPoints while the grips stay.
                  Draw(e.OriginalSource as Thumb, index);


                  // Setting each collection to null and back raises property change notifications
                  // for the same instance, which a plain reassignment would not do. The lock makes
                  // the StyleChanged calls this triggers return early instead of clearing the
                  // grips.
                  lockUpdateStyle = true;

                  ObservableCollection<double> xn = XValues;
                  XValues = null;
                  XValues = xn;

                  xn = YValues;
                  YValues = null;
                  YValues = xn;
                  lockUpdateStyle = false;

                  // Returns once the dragged grip is handled; the loop only serves to find it.
                  return;
               }
               index++;
            }
         }
      }

      /// <summary>
      /// Pixel positions of the points, in the same order as Points and the grips. They are
      /// recomputed on every full redraw and edited in place during a drag.
      /// </summary>
      private Point[] NormPoints;
      #endregion
   }
}
