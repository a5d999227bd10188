/*
 * Draws two cubes, each made of a front, a top and a side rectangle, stacked on a canvas so that
 * their centers sit a scaled distance apart around the middle of the usable height. CubesWidth
 * sets the horizontal sizes and a depth offset. SliceThicknessCubeThickness,
 * SliceThicknessCubeDistance and Scaling set the pixel height of each front face and the gap
 * between the faces. On Loaded, InitializeCubes computes the offsets, sizes all six rectangles and
 * places them. Later changes to the four layout properties go through OnLayoutChanged, which
 * resizes and repositions the cubes only when the new layout still fits the canvas. The
 * perspective and pixel fields hold the last computed values and are shared by every layout
 * method, so CalculateSliceThicknessValues must run before any pixel calculation.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    ///     The ObbevikSliceThicknessControl is used to show two given cubes with a given distance and a given position.
    /// </summary>
    public partial class ObbevikSliceThicknessControl : Viewbox
    {
        /// <summary>
        /// Scaling divides both the distance and the thickness when they are turned into pixels, so
        /// doubling it halves both on screen. On a property change, a Scaling of 0 with a positive
        /// distance or thickness gives infinite pixel sizes, the fit check then fails and the cubes
        /// are not moved.
        /// </summary>
        public static readonly DependencyProperty ScalingProperty =
                    DependencyProperty.Register("Scaling",
                                                typeof(double),
                                                typeof(ObbevikSliceThicknessControl),
                                                new UIPropertyMetadata(1.0, OnLayoutChanged));


        /// <summary>
        /// Converted to pixels as (canvas height − perspectiveA) × distance / Scaling. The result
        /// is the vertical gap between the top edges of the two front faces, and so also between
        /// their centers.
        /// </summary>
        public static readonly DependencyProperty SliceThicknessCubeDistanceProperty =
                    DependencyProperty.Register("SliceThicknessCubeDistance",
                                                typeof(double),
                                                typeof(ObbevikSliceThicknessControl),
                                                new UIPropertyMetadata(20.0, OnLayoutChanged));

        /// <summary>
        /// Converted to pixels with the same formula as the distance and applied as the height of
        /// both front and both side rectangles. For example, with 100 px of usable height, a
        /// thickness of 0.1 and Scaling 1, each front face is 10 px tall.
        /// </summary>
        public static readonly DependencyProperty SliceThicknessCubeThicknessProperty =
                    DependencyProperty.Register("SliceThicknessCubeThickness",
                                                typeof(double),
                                                typeof(ObbevikSliceThicknessControl),
                                                new UIPropertyMetadata(20.0, OnLayoutChanged));

        /// <summary>
        /// The only layout property that also changes the horizontal geometry: it feeds
        /// perspectiveA, perspectiveB and the canvas width, so after load a change to it runs the
        /// full InitializeCubes instead of the thickness update alone.
        /// </summary>
        public static readonly DependencyProperty CubesWidthProperty =
                    DependencyProperty.Register("CubesWidth",
                                                typeof(double),
                                                typeof(ObbevikSliceThicknessControl),
                                                new UIPropertyMetadata(40.0, OnLayoutChanged));
        /// <summary>
        /// This property and the ones after it have no change callback, so changing them never
        /// reruns the layout code in this class.
        /// </summary>
        public static readonly DependencyProperty SliceThicknessCubeOpacityProperty =
                    DependencyProperty.Register("SliceThicknessCubeOpacity",
                                                typeof(double),
                                                typeof(ObbevikSliceThicknessControl),
                                                new UIPropertyMetadata(0.69));

        public static readonly DependencyProperty SliceThicknessCubeStrokeThicknessProperty =
                    DependencyProperty.Register("SliceThicknessCubeStrokeThickness",
                                                typeof(Thickness),
                                                typeof(ObbevikSliceThicknessControl),
                                                new UIPropertyMetadata(new Thickness(0.05)));


        public static readonly DependencyProperty CubesColorProperty =
                    DependencyProperty.Register("CubesColor",
                                                typeof(Brush),
                                                typeof(ObbevikSliceThicknessControl),
                                                new UIPropertyMetadata(Brushes.Red));


        public static readonly DependencyProperty SliceThicknessCubeStrockeBrushProperty =
                    DependencyProperty.Register("SliceThicknessCubeStrockeBrush",
                                                typeof(Brush),
                                                typeof(ObbevikSliceThicknessControl),
                                                new UIPropertyMetadata(Brushes.LightGray));

        public static readonly DependencyProperty SliceThicknessCanvasBackgroundBrushProperty =
                    DependencyProperty.Register("SliceThicknessCanvasBackgroundBrush",
                                                typeof(Brush),
                                                typeof(ObbevikSliceThicknessControl),
                                                new UIPropertyMetadata(new SolidColorBrush(Color.FromArgb(25, 69, 77, 98))));

        public static readonly DependencyProperty SliceThicknessCanvasHeightProperty =
                    DependencyProperty.Register("SliceThicknessCanvasHeight",
                                                typeof(double),
                                                typeof(ObbevikSliceThicknessControl),
                                                new UIPropertyMetadata(150.0));

        public static readonly DependencyProperty SliceThicknessCanvasWidthProperty =
                    DependencyProperty.Register("SliceThicknessCanvasWidth",
                                                typeof(double),
                                                typeof(ObbevikSliceThicknessControl),
                                                new UIPropertyMetadata(100.0));

        /// <summary>
        /// Pixel height of each front and side face. SetCubesPosition reads this stored value
        /// instead of recomputing it, so it must be refreshed before positioning.
        /// </summary>
        private double cubesPixelThickness;
        /// <summary>
        /// Pixel gap between the top edges of the two front faces; SetCubesPosition recomputes it
        /// before use.
        /// </summary>
        private double cubesPixelDistance;

        // perspective A
        private double perspectiveA;

        // perspective B
        private double perspectiveB;

        // perspective C
        private double perspectiveC;

        /// <summary>
        /// Canvas width that fits a front face plus its side face, CubesWidth + perspectiveA; for
        /// CubesWidth 40 that is about 54.14.
        /// </summary>
        private double mainCanvasWidth;
        private double centerLinePosition;

        /// <summary>
        ///     Create a new instance of the ObbevikSliceThicknessControl.
        /// </summary>
        public ObbevikSliceThicknessControl()
        {
            InitializeComponent();
            // Computes the perspective values at once, so layout property changes that arrive
            // before Loaded already see a perspectiveA derived from CubesWidth instead of 0.
            CalculateSliceThicknessValues();
        }

        /// <summary>
        /// Gets or sets the scaling which is used to calculate the pixel distance of the two presented cubes.
        /// </summary>
        public double Scaling
                        {
            get
            {
                return (double)GetValue(ScalingProperty);
            }
            set
            {
                SetValue(ScalingProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the distance of the two presented cubes in µm.
        /// </summary>
        public double SliceThicknessCubeDistance
        {
            get
            {
                return (double)GetValue(SliceThicknessCubeDistanceProperty);
            }
            set
            {
                SetValue(SliceThicknessCubeDistanceProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the thickness of the two presented cubes in µm.
        /// </summary>
        public double SliceThicknessCubeThickness
        {
            get
            {
                return (double)GetValue(SliceThicknessCubeThicknessProperty);
            }
            set
            {
                SetValue(SliceThicknessCubeThicknessProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the width of the two presented cubes in µm.
        /// </summary>
        public double CubesWidth
        {
            get
            {
                return (double)GetValue(CubesWidthProperty);
            }
            set
            {
                SetValue(CubesWidthProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the opacity of the two presented cubes.
        /// </summary>
        public double SliceThicknessCubeOpacity
        {
            get
            {
                return (double)GetValue(SliceThicknessCubeOpacityProperty);
            }
            set
            {
                SetValue(SliceThicknessCubeOpacityProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the stroke tickness of the two presented cubes.
        /// </summary>
        public Thickness SliceThicknessCubeStrokeThickness
        {
            get
            {
                return (Thickness)GetValue(SliceThicknessCubeStrokeThicknessProperty);
            }
            set
            {
                SetValue(SliceThicknessCubeStrokeThicknessProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the color which is used by both cubes.
        /// </summary>
        public Brush CubesColor
        {
            get
            {
                return (Brush)GetValue(CubesColorProperty);
            }
            set
            {
                SetValue(CubesColorProperty, value);
            }
        }


        /// <summary>
        /// Gets or sets the brush which is used to paint the stroke of the cubes.
        /// </summary>
        public Brush SliceThicknessCubeStrockeBrush
        {
            get
            {
                return (Brush)GetValue(SliceThicknessCubeStrockeBrushProperty);
            }
            set
            {
                SetValue(SliceThicknessCubeStrockeBrushProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the brush which is used to paint the background of the slice thickness control.
        /// </summary>
        public Brush SliceThicknessCanvasBackgroundBrush
        {
            get
            {
                return (Brush)GetValue(SliceThicknessCanvasBackgroundBrushProperty);
            }
            set
            {
                SetValue(SliceThicknessCanvasBackgroundBrushProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the height of the slice thickness control.
        /// </summary>
        public double SliceThicknessCanvasHeight
        {
            get
            {
                return (double)GetValue(SliceThicknessCanvasHeightProperty);
            }
            set
            {
                SetValue(SliceThicknessCanvasHeightProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the width of the slice thickness control.
        /// </summary>
        public double SliceThicknessCanvasWidth
        {
            get
            {
                return (double)GetValue(SliceThicknessCanvasWidthProperty);
            }
            set
            {
                SetValue(SliceThicknessCanvasWidthProperty, value);
            }
        }


        private void OnObbevikSliceThicknessControlLoad(object objectSender, RoutedEventArgs routedEventArgs)
        {
            // Each load runs the full layout and recomputes the perspective values from the
            // current CubesWidth.
            InitializeCubes();
        }

        /// <summary>
        /// Scaling, distance, thickness and width all route here. Each change re-runs the fit check
        /// and repositioning, and a width change after load also recomputes the perspective values
        /// and cube sizes.
        /// </summary>
        private static void OnLayoutChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            ObbevikSliceThicknessControl obbevikSliceThicknessControl = dependencyObject as ObbevikSliceThicknessControl;
            if (obbevikSliceThicknessControl != null)
            {
                // Before load, a width change falls through to OnLayoutUpdate with the old
                // perspective values; Loaded later recomputes them through InitializeCubes.
                if (dependencyPropertyChangedEventArgs.Property == CubesWidthProperty && obbevikSliceThicknessControl.IsLoaded)
                {
                    obbevikSliceThicknessControl.InitializeCubes();
                }
                else
                {
                    obbevikSliceThicknessControl.OnLayoutUpdate();
                }
            }
        }

        /// <summary>
        ///     Called when [layout update].
        /// </summary>
        public void OnLayoutUpdate()
        {
            // Being public, it can also be called from outside the control to redo the fit check,
            // resizing and positioning.
            ChangeCubesThickness();
        }

        /// <summary>
        /// Calculate the height and width of the slice thickness canvas and set the start height
        /// and width for both cubes.
        /// </summary>
        private void InitializeCubes()
        {
            // Order matters: the perspective values come first, because both pixel calculations
            // subtract perspectiveA and the rectangle sizes use perspectiveA and perspectiveB.
            CalculateSliceThicknessValues();
            cubesPixelDistance = CalculateCubesPixelDistance();
            ChangeMainCanvasWidth();

            centerLinePosition = GetCenterLinePosition(perspectiveA);

            // Front faces are perspectiveB wide and cubesPixelThickness tall. Top faces are
            // perspectiveB wide, perspectiveA tall and shifted right by perspectiveA. Side faces
            // are perspectiveA wide and start at the right edge of the front face.
            TopCubeFrontRectangle.Width = perspectiveB;
            cubesPixelThickness = CalculateCubesPixelThickness();
            TopCubeFrontRectangle.Height = cubesPixelThickness;

            // These starting tops put the upper cube just below its top face and the lower cube
            // flush with the canvas bottom. They remain only if the closing ChangeCubesThickness
            // call finds that the layout does not fit.
            Canvas.SetTop(TopCubeFrontRectangle, perspectiveA);

            TopCubeTopRectangle.Width = perspectiveB;
            TopCubeTopRectangle.Height = perspectiveA;
            Canvas.SetLeft(TopCubeTopRectangle, perspectiveA);


            TopCubeSideRectangle.Height = cubesPixelThickness;
            TopCubeSideRectangle.Width = perspectiveA;
            Canvas.SetLeft(TopCubeSideRectangle, perspectiveB);
            Canvas.SetTop(TopCubeSideRectangle, perspectiveA);


            BottomCubeFrontRectangle.Width = perspectiveB;
            BottomCubeFrontRectangle.Height = cubesPixelThickness;
            Canvas.SetTop(BottomCubeFrontRectangle, this.SliceThicknessMainCanvas.Height - cubesPixelThickness);

            BottomCubeTopRectangle.Width = perspectiveB;
            BottomCubeTopRectangle.Height = perspectiveA;
            Canvas.SetTop(BottomCubeTopRectangle, this.SliceThicknessMainCanvas.Height - (cubesPixelThickness + perspectiveA));
            Canvas.SetLeft(BottomCubeTopRectangle, perspectiveA);

            BottomCubeSideRectangle.Height = cubesPixelThickness;
            BottomCubeSideRectangle.Width = perspectiveA;
            Canvas.SetLeft(BottomCubeSideRectangle, perspectiveB);
            Canvas.SetTop(BottomCubeSideRectangle, this.SliceThicknessMainCanvas.Height - cubesPixelThickness);

            // Moves both cubes to their centered positions; when the fit check fails, they keep
            // the starting placement set above.
            ChangeCubesThickness();
        }

        private double CalculateCubesPixelDistance()
        {
            // The usable height leaves out perspectiveA, the room the upper cube's top face takes
            // above its front face.
            double cubesPixelDistance = (SliceThicknessMainCanvas.Height - perspectiveA) * SliceThicknessCubeDistance / this.Scaling;

            return cubesPixelDistance;
        }

        private double CalculateCubesPixelThickness()
        {
            double cubesPixelThickness = (this.SliceThicknessMainCanvas.Height - perspectiveA) * SliceThicknessCubeThickness / Scaling;

            return cubesPixelThickness;
        }

        private void ChangeCubesThickness()
        {
            // When the check fails, sizes and positions stay as they are, so the last layout that
            // fitted stays visible.
            if (this.IsNewPositionInCanvas())
            {
                this.cubesPixelThickness = CalculateCubesPixelThickness();

                TopCubeFrontRectangle.Height = cubesPixelThickness;
                TopCubeSideRectangle.Height = cubesPixelThickness;

                BottomCubeFrontRectangle.Height = cubesPixelThickness;
                BottomCubeSideRectangle.Height = cubesPixelThickness;

                this.SetCubesPosition();
            }
        }

        private void SetCubesPosition()
        {
            this.cubesPixelDistance = CalculateCubesPixelDistance();

            // With canvas height H, depth a, gap d and thickness t, the upper front face starts at
            // (H + a − d − t)/2 and the lower one at (H + a + d − t)/2. Their centers therefore
            // lie d apart around (H + a)/2, the same point GetCenterLinePosition returns. For H
            // 114.14, a 14.14, d 20 and t 10, the tops are at 49.14 and 69.14, and the upper top
            // face starts at 35.
            double topCubeFrontHeight = 0.5 * (this.SliceThicknessMainCanvas.Height + perspectiveA - this.cubesPixelDistance
                                               - this.cubesPixelThickness);

            Canvas.SetTop(TopCubeFrontRectangle, topCubeFrontHeight);

            // Top faces sit perspectiveA above their front face, and side faces share the front
            // face's top.
            double topCubeTopHeight = topCubeFrontHeight - perspectiveA;
            Canvas.SetTop(TopCubeTopRectangle, topCubeTopHeight);
            Canvas.SetTop(TopCubeSideRectangle, topCubeFrontHeight);

            double bottomCubeFrontHeight = 0.5 * (this.SliceThicknessMainCanvas.Height + perspectiveA + cubesPixelDistance - cubesPixelThickness);
            Canvas.SetTop(BottomCubeFrontRectangle, bottomCubeFrontHeight);

            double bottomCubeTopHeight = bottomCubeFrontHeight - perspectiveA;
            Canvas.SetTop(BottomCubeTopRectangle, bottomCubeTopHeight);
            Canvas.SetTop(BottomCubeSideRectangle, bottomCubeFrontHeight);
        }

        private bool IsNewPositionInCanvas()
        {
            bool result = true;

            // Tests the top of the upper cube's top face, (H − a − d − t)/2, against 0. The bottom
            // of the lower cube, (H + a + d + t)/2, stays within H under the same condition a + d
            // + t ≤ H, so this single test covers both ends. In the example in SetCubesPosition,
            // 35 passes; a gap of 100 would give −5 and fail.
            double topCubeFrontHeight = 0.5 * (this.SliceThicknessMainCanvas.Height + perspectiveA - CalculateCubesPixelDistance()
                                               - CalculateCubesPixelThickness());

            topCubeFrontHeight -= perspectiveA;

            if (topCubeFrontHeight < 0)
            {
                result = false;
            }

            return result;
        }

        private void ChangeMainCanvasWidth()
        {
            // Widens the canvas to fit the front face plus the side face.
            this.SliceThicknessMainCanvas.Width = mainCanvasWidth;
        }

        private void CalculateSliceThicknessValues()
        {
            // perspectiveA equals (CubesWidth/2)/√2, the leg of a 45° right triangle whose long
            // side is half the cube width. For CubesWidth 40 this is √200 ≈ 14.14, used both as
            // the depth offset and as the size of the top and side faces.
            perspectiveA = Math.Sqrt(Math.Pow(this.CubesWidth / 2.0, 2.0) / 2.0);
            perspectiveC = this.CubesWidth / 2.0;
            perspectiveB = this.CubesWidth;
            mainCanvasWidth = this.CubesWidth + perspectiveA;
        }

        private double GetCenterLinePosition(double perspectiveValueA)
        {
            // (H − a)/2 + a is the middle of the height below the depth offset, which equals (H +
            // a)/2.
            double centerLinePosition = ((this.SliceThicknessMainCanvas.Height - perspectiveValueA) / 2.0) + perspectiveValueA;

            return centerLinePosition;
        }
    }
}
