/*
 * Builds a 3D frame beside the surface that marks a height axis: two upright posts, three
 * horizontal bars and two text labels reading 127 and 255. Changing ScaleX, ScaleY, MaxZValue or
 * ScalingFactor clears the visual's children and rebuilds the whole frame from the current
 * property values. IsVisible only swaps the visual's translation and keeps the geometry. The style
 * properties are read only while building, so a new AxisStyle or AxisTextStyle appears after the
 * next rebuild.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;

namespace CyriTix.Controls
{
    /// <summary>
    /// Children are regenerated as a whole rather than updated, because no references to individual
    /// boxes are kept, so every rebuild must start from an empty Children collection.
    /// </summary>
    public class ZAxisControl : ModelVisual3D
    {
        #region Dependency Properties
        /// <summary>
        /// BorderAxisDiameter sets the cross-section of the posts and outer bars, and
        /// MiddleAxisDiameter sets the thinner middle bar. The default object is created once in
        /// the metadata, so every control that does not set its own style shares this same
        /// instance.
        /// </summary>
        public static readonly DependencyProperty AxisStyleProperty = DependencyProperty.Register("AxisStyle", typeof(BoxVisual3DStyle),
                                                                                            typeof(ZAxisControl),
                                                                                            new UIPropertyMetadata(new BoxVisual3DStyle
                                                                                            {
                                                                                                BorderAxisDiameter = .005,
                                                                                                MiddleAxisDiameter = .002,
                                                                                                MaterialBrush = Brushes.White,
                                                                                            }));

        /// <summary>
        /// Copied property by property onto the text group during each rebuild; like AxisStyle it
        /// has no change callback.
        /// </summary>
        public static readonly DependencyProperty AxisTextStyleProperty = DependencyProperty.Register("AxisTextStyle", typeof(BillboardTextGroupVisual3DStyle),
                                                                                            typeof(ZAxisControl),
                                                                                            new UIPropertyMetadata(new BillboardTextGroupVisual3DStyle
                                                                                            {
                                                                                                FontSize = 14,
                                                                                                FontFamily = new FontFamily("Arial"),
                                                                                                FontWeight = FontWeights.Normal,
                                                                                                Foreground = Brushes.White,
                                                                                                Background = Brushes.Transparent,
                                                                                                BorderBrush = Brushes.Transparent,
                                                                                                BorderThickness = new Thickness(0),
                                                                                                HeightFactor = 1,
                                                                                                Padding = new Thickness(0),
                                                                                                IsRendering = true,
                                                                                            }));

        /// <summary>
        /// Frame footprint along X and Y; with the default 1.0 the posts stand at y = +0.5 and y =
        /// -0.5 on the plane x = 0.5.
        /// </summary>
        public static readonly DependencyProperty ScaleXProperty = DependencyProperty.Register("ScaleX", typeof(double), typeof(ZAxisControl), new UIPropertyMetadata(1.0, ScalePropertyChanged));
        public static readonly DependencyProperty ScaleYProperty = DependencyProperty.Register("ScaleY", typeof(double), typeof(ZAxisControl), new UIPropertyMetadata(1.0, ScalePropertyChanged));
        /// <summary>
        /// Frame height: the posts span z = 0 to MaxZValue, the 255 label sits at the top and the
        /// 127 label at half height, so with the default .5 the labels are at z = .5 and z = .25.
        /// </summary>
        public static readonly DependencyProperty MaxZValueProperty = DependencyProperty.Register("MaxZValue", typeof(double), typeof(ZAxisControl), new UIPropertyMetadata(.5, ScalePropertyChanged));

        /// <summary>
        /// Toggles visibility by replacing Transform rather than removing children; the default
        /// true sets no transform at all until the value changes.
        /// </summary>
        public static readonly DependencyProperty IsVisibleProperty = DependencyProperty.Register("IsVisible", typeof(bool), typeof(ZAxisControl), new UIPropertyMetadata(true, IsVisiblePropertyChanged));

        /// <summary>
        /// Registered without a default value, so it starts at 0.0; any change rebuilds the frame
        /// through the same path as the scale properties.
        /// </summary>
        public static readonly DependencyProperty ScalingFactorProperty = DependencyProperty.Register("ScalingFactor", typeof(double), typeof(ZAxisControl), new PropertyMetadata(OnScalingFactorChanged));        

        #endregion

        #region constructor
        public ZAxisControl()
        {
            // Children is cleared before building; the build uses the metadata defaults because no
            // property has been set yet and default values raise no change callbacks.
            Children.Clear();
            GenerateZAxis();
        }
        #endregion

        #region properties
        //To control the axis style, we can apply the AxisStyle and AxisTextStyle dependency properties,
        //Which can be bound or set in XAML by the client. 
        public BoxVisual3DStyle AxisStyle
        {
            get { return (BoxVisual3DStyle)GetValue(AxisStyleProperty); }
            set { SetValue(AxisStyleProperty, value); }
        }

        public BillboardTextGroupVisual3DStyle AxisTextStyle
        {
            get { return (BillboardTextGroupVisual3DStyle)GetValue(AxisTextStyleProperty); }
            set { SetValue(AxisTextStyleProperty, value); }
        }

        public double ScaleX
        {
            get { return (double)GetValue(ScaleXProperty); }
            set { SetValue(ScaleXProperty, value); }
        }

        public double ScaleY
        {
            get { return (double)GetValue(ScaleYProperty); }
            set { SetValue(ScaleYProperty, value); }
        }

        public double MaxZValue
        {
            get { return (double)GetValue(MaxZValueProperty); }
            set { SetValue(MaxZValueProperty, value); }
        }

        public bool IsVisible
        {
            get { return (bool)GetValue(IsVisibleProperty); }
            set { SetValue(IsVisibleProperty, value); }
        }

        public double ScalingFactor
        {
            get { return (double)GetValue(ScalingFactorProperty); }
            set { SetValue(ScalingFactorProperty, value); }
        }
        #endregion

        #region Events
        /// <summary>
        /// Shared by ScaleX, ScaleY and MaxZValue. Clearing all children first is required because
        /// GenerateZAxis only adds, and would otherwise stack a second frame on top of the first.
        /// </summary>
        private static void ScalePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ZAxisControl control = sender as ZAxisControl;
            if (control != null)
            {
                control.Children.Clear();
                control.GenerateZAxis();

            }
        }

        private static void IsVisiblePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ZAxisControl control = sender as ZAxisControl;
            if (control != null)
            {
                control.ChangeOffsetZ();
            }
        }
      
        private static void OnScalingFactorChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ZAxisControl control = sender as ZAxisControl;
            if (control != null)
            {
                control.Children.Clear();
                control.GenerateZAxis();

            }

        }
        #endregion

        #region methods
        /// <summary>
        /// Hidden means shifted 2000 units along X through a new TranslateTransform3D, and shown
        /// means an explicit zero offset; either branch overwrites any Transform assigned from
        /// outside.
        /// </summary>
        private void ChangeOffsetZ()
        {
            if (IsVisible)
                Transform = new TranslateTransform3D { OffsetX = 0 };
            else
                Transform = new TranslateTransform3D { OffsetX = 2000 };
        }

        /// <summary>
        /// Builds the frame in the plane x = ScaleX / 2. BoxVisual3D centres each box on Center,
        /// with Length along X, Width along Y and Height along Z, so each Center is half a size
        /// away from the intended end. Example with ScaleX = 1, ScaleY = 1 and MaxZValue = .5: the
        /// posts are centred at (0.5, ±0.5, 0.25) and run from z = 0 to 0.5, and the bars span y =
        /// -0.5 to 0.5 at z = .5, 0 and .25.
        /// </summary>
        private void GenerateZAxis()
        {
            //y
            var leftYAxis = new BoxVisual3D
            {
                Length = AxisStyle.BorderAxisDiameter,
                Width = AxisStyle.BorderAxisDiameter,
                Height = MaxZValue,
                Center = new Point3D(ScaleX / 2, ScaleY / 2, MaxZValue / 2),
                Material = MaterialHelper.CreateMaterial(AxisStyle.MaterialBrush, 100),
            };

            // Mirror of the left post at y = -ScaleY / 2, the side the labels are placed on. Each
            // box gets its own material built from MaterialBrush with a specular power of 100,
            // created anew on every rebuild.
            var rightYAxis = new BoxVisual3D
            {
                Length = AxisStyle.BorderAxisDiameter,
                Width = AxisStyle.BorderAxisDiameter,
                Height = MaxZValue,
                Center = new Point3D(ScaleX / 2, -ScaleY / 2, MaxZValue / 2),
                Material = MaterialHelper.CreateMaterial(AxisStyle.MaterialBrush, 100),
            };
            Children.Add(leftYAxis);
            Children.Add(rightYAxis);
            //x
            var distantXAxis = new BoxVisual3D
            {
                Length = AxisStyle.BorderAxisDiameter,
                Width = ScaleY,
                Height = AxisStyle.BorderAxisDiameter,
                Center = new Point3D(ScaleX / 2, 0, MaxZValue),
                Material = MaterialHelper.CreateMaterial(AxisStyle.MaterialBrush, 100),
            };
            // Bar at z = 0 joining the feet of both posts, the counterpart of distantXAxis at the
            // top.
            var closeXAxis = new BoxVisual3D
            {
                Length = AxisStyle.BorderAxisDiameter,
                Width = ScaleY,
                Height = AxisStyle.BorderAxisDiameter,
                Center = new Point3D(ScaleX / 2, 0, 0),
                Material = MaterialHelper.CreateMaterial(AxisStyle.MaterialBrush, 100),
            };        
            // Thinner bar at half height, the level that the 127 label marks.
            var middleAxis = new BoxVisual3D
            {
                Length = AxisStyle.MiddleAxisDiameter,
                Width = ScaleY,
                Height = AxisStyle.MiddleAxisDiameter,
                Center = new Point3D(ScaleX / 2, 0, MaxZValue / 2),
                Material = MaterialHelper.CreateMaterial(AxisStyle.MaterialBrush, 100),
            };

            Children.Add(distantXAxis);
            Children.Add(closeXAxis);
            Children.Add(middleAxis);


            // Z axis text
            var textItems = new List<BillboardTextItem>()
            {
                new BillboardTextItem()
                    {
                        // Both labels use the invariant culture, so the text does not depend on
                        // the thread culture. They sit 0.1 beyond the frame plane in X on the y =
                        // -ScaleY / 2 side: with the defaults this gives (0.6, -0.5, 0.25) for 127
                        // and (0.6, -0.5, 0.5) for 255.
                        Text = (127).ToString(CultureInfo.InvariantCulture),
                        Position = new Point3D(ScaleX / 2 + 0.1, -ScaleY / 2, MaxZValue / 2)
                    },
                  new BillboardTextItem()
                    {
                        Text = (255).ToString(CultureInfo.InvariantCulture),
                        Position = new Point3D(ScaleX / 2 + 0.1, -ScaleY / 2,MaxZValue)
                    },            
            };

            // Every style value is copied onto the group at build time, so later edits to the
            // AxisTextStyle object itself are not seen until the next rebuild.
            var axisTextGroup = new BillboardTextGroupVisual3D()
                                    {
                                        Items = textItems,
                                        FontSize = AxisTextStyle.FontSize,
                                        FontFamily = AxisTextStyle.FontFamily,
                                        FontWeight = AxisTextStyle.FontWeight,
                                        Foreground = AxisTextStyle.Foreground,
                                        Background = AxisTextStyle.Background,
                                        BorderBrush = AxisTextStyle.BorderBrush,
                                        BorderThickness = AxisTextStyle.BorderThickness,
                                        IsRendering = AxisTextStyle.IsRendering,
                                        Padding = AxisTextStyle.Padding,
                                        HeightFactor = AxisTextStyle.HeightFactor
                                    };
            // The text group is added last, after the five boxes, so each rebuild yields six
            // children.
            Children.Add(axisTextGroup);
        }
        #endregion
    }
}
