/*
 * Builds a fixed-size canvas picture of a four-LED illuminator's light path. It draws
 * coloured arrow segments for each LED, white arrows for the external lamp route, and buttons for
 * the LEDs, beam combiners, mirrors, external shutter and lamp. Everything is created in code when
 * the data context first changes or brings a different view model. The view model found at that
 * moment becomes the Source of
 * nearly every binding, and LampHelper.Instance supplies the attached-lamp value. Arrows are added
 * before buttons, so the buttons draw on top of them. Two click handlers flip an LED button's off
 * state or the view model's shutter flag.
 */
namespace Zenlelio.Micro.Devices.Mtb.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Media;
    using Zenlelio.Micro.CoreControls;
    using Zenlelio.Micro.CoreControls.Converters;
    using Zenlelio.Micro.Devices.Controls;
    using Zenlelio.Micro.Devices.Mtb.ViewModels;
    using Zenlelio.Micro.Resources.Icons;

    /// <summary>
    /// Interaction logic for ColibriControl.xaml.
    /// </summary>
    public partial class ColibriControl
    {
        #region PrivateMembers

        /// <summary>
        /// Set on every data context change; null when the data context is not a ColibriViewModel.
        /// The bindings capture the value it had when the canvas was last built, and the canvas
        /// is rebuilt whenever this value changes.
        /// </summary>
        private ColibriViewModel colibriViewModel;

        #endregion PrivateMembers

        #region Constructor(s)

        /// <summary>
        /// Initializes a new instance of the <see cref="ColibriControl"/> class.
        /// </summary>
        public ColibriControl()
        {
            // Subscribed before InitializeComponent. The handler uses the colibriLightPath canvas
            // field, which InitializeComponent assigns from the XAML.
            this.DataContextChanged += this.ColibriControl_DataContextChanged;
            this.InitializeComponent();
        }

        #endregion Constructor(s)

        #region Event Handler

        /// <summary>
        /// Casts the new data context and builds the drawing on the first call, and rebuilds it
        /// whenever the view model changes, so the bindings follow the current view model.
        /// </summary>
        private void ColibriControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var previousViewModel = this.colibriViewModel;
            this.colibriViewModel = this.DataContext as ColibriViewModel;

            // An empty canvas is the marker for "not built yet". Later data context changes with
            // the same view model skip this block; a changed view model clears the canvas first,
            // so no duplicate children or duplicate Click subscriptions are added.
            if (this.colibriLightPath.Children.Count == 0 || !ReferenceEquals(previousViewModel, this.colibriViewModel))
            {
                this.colibriLightPath.Children.Clear();

                // The fixed 255 by 360 size covers every hard-coded coordinate used below: the
                // largest x is 234 and the largest y is 355.
                this.colibriLightPath.Width = 255;
                this.colibriLightPath.Height = 360;

                // The light path must come before the buttons. Canvas draws later children on top
                // when their z-index is equal, so the buttons cover the arrow ends that meet them.
                this.SetupLightPath();

                // SetupAllButtons adds the LED, beam combiner, mirror, shutter and lamp buttons
                // after the arrows.
                this.SetupAllButtons();
            }
        }

        #endregion Event Handler

        #region Helpers

        /// <summary>
        /// Adds five segments per LED, then the white external-lamp arrows with their visibility
        /// and inactive bindings. Only the last segment of each path gets an arrowhead. The final
        /// segments end at y 355 with x spread over 198, 207, 216, 225 and 234, so the parallel
        /// beams sit side by side instead of overlapping.
        /// </summary>
        private void SetupLightPath()
        {
            // top-down 1 (mirror left -> mirror left)
            LightPathArrow topDown1 = new LightPathArrow();
            // Each LED1 segment binds the same three LED1 paths, so the whole route recolours,
            // thickens or greys out together.
            this.SetupLightPathArrow(
                topDown1,
                "Configuration.LED1.Wavelength", 
                "ActualLED1Intensity", 
                "IsLED1LightEmitting", 
                new Point(180, 120),
                new Point(149, 153));
            this.colibriLightPath.Children.Add(topDown1);

            // top-down 2 (mirror left -> mirror left)
            LightPathArrow topDown2 = new LightPathArrow();
            this.SetupLightPathArrow(
                topDown2, 
                "Configuration.LED1.Wavelength", 
                "ActualLED1Intensity", 
                "IsLED1LightEmitting", 
                new Point(121, 153),
                new Point(92, 124));
            this.colibriLightPath.Children.Add(topDown2);

            // top-down 3 (mirror left -> bypass (lower-left))
            LightPathArrow topDown3 = new LightPathArrow();
            this.SetupLightPathArrow(
                topDown3, 
                "Configuration.LED1.Wavelength", 
                "ActualLED1Intensity", 
                "IsLED1LightEmitting", 
                new Point(92, 124),
                new Point(36, 180));
            this.colibriLightPath.Children.Add(topDown3);

            // top-down 4 (bypass (lower-left) -> horizontal (center-left))
            LightPathArrow topDown4 = new LightPathArrow();
            this.SetupLightPathArrow(
                topDown4, 
                "Configuration.LED1.Wavelength", 
                "ActualLED1Intensity", 
                "IsLED1LightEmitting", 
                new Point(36, 180),
                new Point(60, 204));
            this.colibriLightPath.Children.Add(topDown4);

            // top-down 5 (middle (shutter) -> camera (image))
            LightPathArrow topDown5 = new LightPathArrow();
            this.SetupLightPathArrow(
                topDown5, "Configuration.LED1.Wavelength",
                "ActualLED1Intensity", 
                "IsLED1LightEmitting", 
                new Point(83, 227),
                new Point(207, 355));
            // Must be set after SetupLightPathArrow, because that method always resets
            // IsArrowHeadEnabled to false.
            topDown5.IsArrowHeadEnabled = true;
            this.colibriLightPath.Children.Add(topDown5);

            // 2nd top-down (mirror right -> mirror left)
            LightPathArrow topDown6 = new LightPathArrow();
            // LED2 uses the same five-segment layout as LED1, shifted a few pixels so its beam
            // runs beside LED1's beam.
            this.SetupLightPathArrow(
                topDown6, 
                "Configuration.LED2.Wavelength", 
                "ActualLED2Intensity", 
                "IsLED2LightEmitting", 
                new Point(180, 222),
                new Point(156, 197));
            this.colibriLightPath.Children.Add(topDown6);

            // 2nd top-down (mirror left -> mirror left)
            LightPathArrow topDown1b = new LightPathArrow();
            this.SetupLightPathArrow(
                topDown1b, 
                "Configuration.LED2.Wavelength", 
                "ActualLED2Intensity", 
                "IsLED2LightEmitting", 
                new Point(117, 158),
                new Point(83, 124));
            this.colibriLightPath.Children.Add(topDown1b);

            // 2nd top-down (mirror left -> mirror left)
            LightPathArrow topDown2b = new LightPathArrow();
            this.SetupLightPathArrow(
                topDown2b, 
                "Configuration.LED2.Wavelength", 
                "ActualLED2Intensity", 
                "IsLED2LightEmitting", 
                new Point(83, 124),
                new Point(36, 171));
            this.colibriLightPath.Children.Add(topDown2b);

            // 2nd top-down 3 (mirror left -> bypass (lower-left))
            LightPathArrow topDown3b = new LightPathArrow();
            this.SetupLightPathArrow(
                topDown3b, 
                "Configuration.LED2.Wavelength", 
                "ActualLED2Intensity", 
                "IsLED2LightEmitting", 
                new Point(36, 171),
                new Point(61, 196));
            this.colibriLightPath.Children.Add(topDown3b);

            // 2nd top-down 5 (middle (shutter) -> camera (image))
            LightPathArrow topDown5b = new LightPathArrow();
            this.SetupLightPathArrow(
                topDown5b, 
                "Configuration.LED2.Wavelength", 
                "ActualLED2Intensity", 
                "IsLED2LightEmitting", 
                new Point(92, 227),
                new Point(216, 355));
            topDown5b.IsArrowHeadEnabled = true;
            this.colibriLightPath.Children.Add(topDown5b);

            // 1st Mirror (left)
            // top-down 4 (top -> mirror left)
            LightPathArrow ledLine0d = new LightPathArrow();
            // LED3's route starts at the upper left and uses separate start and end points. Its
            // segments are not joined end to end everywhere: for example, the second ends at (96,
            // 93) and the third starts at (65, 124).
            this.SetupLightPathArrow(
                ledLine0d, 
                "Configuration.LED3.Wavelength", 
                "ActualLED3Intensity", 
                "IsLED3LightEmitting", 
                new Point(96, 45),
                new Point(120, 69));
            this.colibriLightPath.Children.Add(ledLine0d);

            // top-down 5 (mirror left -> mirror bottom)
            LightPathArrow ledLine0 = new LightPathArrow();
            this.SetupLightPathArrow(
                ledLine0, 
                "Configuration.LED3.Wavelength", 
                "ActualLED3Intensity", 
                "IsLED3LightEmitting", 
                new Point(120, 69),
                new Point(96, 93));
            this.colibriLightPath.Children.Add(ledLine0);

            // top-down 3 (mirror bottom -> bypass (lower-left)
            LightPathArrow ledLine1 = new LightPathArrow();
            this.SetupLightPathArrow(
                ledLine1, 
                "Configuration.LED3.Wavelength", 
                "ActualLED3Intensity", 
                "IsLED3LightEmitting", 
                new Point(65, 124),
                new Point(36, 153));
            this.colibriLightPath.Children.Add(ledLine1);

            // top-down 4 (bypass (lower-left) -> horizontal (center-left)
            LightPathArrow ledLine2 = new LightPathArrow();
            this.SetupLightPathArrow(
                ledLine2, 
                "Configuration.LED3.Wavelength", 
                "ActualLED3Intensity", 
                "IsLED3LightEmitting", 
                new Point(36, 153),
                new Point(74, 191));
            this.colibriLightPath.Children.Add(ledLine2);

            // top-down 5 (middle (shutter) -> camera (image)
            LightPathArrow ledLine3 = new LightPathArrow();
            this.SetupLightPathArrow(
                ledLine3, 
                "Configuration.LED3.Wavelength", 
                "ActualLED3Intensity", 
                "IsLED3LightEmitting", 
                new Point(96, 213),
                new Point(234, 355));
            ledLine3.IsArrowHeadEnabled = true;
            this.colibriLightPath.Children.Add(ledLine3);

            // 2nd Mirror (right)
            // 2nd top-down (top -> mirror right)
            LightPathArrow ledLine0w = new LightPathArrow();
            // LED4's route starts at the upper right, and its first segment begins at (180, 27).
            this.SetupLightPathArrow(
                ledLine0w, 
                "Configuration.LED4.Wavelength", 
                "ActualLED4Intensity", 
                "IsLED4LightEmitting", 
                new Point(180, 27),
                new Point(156, 50));
            this.colibriLightPath.Children.Add(ledLine0w);

            // LED4
            // top-down 2 (mirror right -> mirror bottom)
            LightPathArrow ledLine0b = new LightPathArrow();
            this.SetupLightPathArrow(
                ledLine0b, 
                "Configuration.LED4.Wavelength", 
                "ActualLED4Intensity", 
                "IsLED4LightEmitting", 
                new Point(120, 78),
                new Point(96, 102));
            this.colibriLightPath.Children.Add(ledLine0b);

            // top-down 3 (mirror bottom -> bypass lower-left)
            LightPathArrow ledLine1b = new LightPathArrow();
            this.SetupLightPathArrow(
                ledLine1b, 
                "Configuration.LED4.Wavelength", 
                "ActualLED4Intensity", 
                "IsLED4LightEmitting", 
                new Point(74, 124),
                new Point(36, 162));
            this.colibriLightPath.Children.Add(ledLine1b);

            // top-down 4 (bypass (lower-left) -> horizontal (center-left))
            LightPathArrow ledLine2b = new LightPathArrow();
            this.SetupLightPathArrow(
                ledLine2b, 
                "Configuration.LED4.Wavelength", 
                "ActualLED4Intensity", 
                "IsLED4LightEmitting", 
                new Point(36, 162),
                new Point(65, 191));
            this.colibriLightPath.Children.Add(ledLine2b);

            // top-down 5 (middle (shutter) -> camera (image))
            LightPathArrow ledLine3b = new LightPathArrow();
            this.SetupLightPathArrow(
                ledLine3b, 
                "Configuration.LED4.Wavelength", 
                "ActualLED4Intensity", 
                "IsLED4LightEmitting", 
                new Point(96, 222),
                new Point(225, 355));
            ledLine3b.IsArrowHeadEnabled = true;
            this.colibriLightPath.Children.Add(ledLine3b);

            // top-down 6 (bottom -> lower-left)
            LightPathArrow verticalLine = new LightPathArrow();
            // The empty property name skips the visibility binding inside
            // SetupExternalLightPathArrow. This arrow's visibility is instead set by the
            // multi-binding below.
            this.SetupExternalLightPathArrow(verticalLine, string.Empty, new Point(18, 316), new Point(18, 286));
            verticalLine.IsArrowHeadEnabled = true;
            this.colibriLightPath.Children.Add(verticalLine);

            // binding
            if (this.colibriViewModel != null)
            {
                // Visibility combines two inputs through MultiBoolsToVisibilityCollapsed with
                // parameter "and": IsShutterAvailable, and the attached-lamp value after
                // conversion. All of this binding is skipped when there is no view model, and the
                // arrow is then left visible.
                var multiBinding = new MultiBinding { Converter = ValueConverters.MultiBoolsToVisibilityCollapsed, ConverterParameter = "and" };

                var externalShutterBinding = new Binding { Source = this.colibriViewModel, Path = new PropertyPath("IsShutterAvailable") };

                multiBinding.Bindings.Add(externalShutterBinding);

                // LampHelper.Instance is a shared source, not the view model. The lamp string
                // passes through StringMatchToBoolean with an empty parameter and then InvertBool,
                // in the order they are added to the chain.
                var isExternalCheckedBinding = new Binding { Source = LampHelper.Instance, Path = new PropertyPath("ColibriAttachedLamp") };

                var boolBindingSource = new ConverterChain();
                boolBindingSource.Converters.Add(ValueConverters.StringMatchToBoolean);
                boolBindingSource.Converters.Add(ValueConverters.InvertBool);

                isExternalCheckedBinding.Converter = boolBindingSource;
                isExternalCheckedBinding.ConverterParameter = string.Empty;

                multiBinding.Bindings.Add(isExternalCheckedBinding);

                verticalLine.SetBinding(VisibilityProperty, multiBinding);
            }

            // horizontal
            // top-down 7 (lower-left -> f05 shutter)
            LightPathArrow ledLine4 = new LightPathArrow();
            // Passing "IsShutterAvailable" gives this segment a BoolToVisibilityHidden binding.
            // That Hidden visibility is separate from the inactive state bound below.
            this.SetupExternalLightPathArrow(ledLine4, "IsShutterAvailable", new Point(36, 263), new Point(73, 227));
            this.colibriLightPath.Children.Add(ledLine4);

            // binding
            if (this.colibriViewModel != null)
            {
                // IsInactive combines ActualIsClosed with the unconverted lamp match using "or".
                // Either a closed shutter or a true lamp match greys this segment.
                var multiBinding = new MultiBinding { Converter = ValueConverters.MultiBoolsToBool, ConverterParameter = "or" };

                var booleanBinding = new Binding { Source = this.colibriViewModel, Path = new PropertyPath("ActualIsClosed") };

                multiBinding.Bindings.Add(booleanBinding);

                var isExternalCheckedBinding = new Binding { Source = LampHelper.Instance, Path = new PropertyPath("ColibriAttachedLamp") };

                isExternalCheckedBinding.Converter = ValueConverters.StringMatchToBoolean;
                isExternalCheckedBinding.ConverterParameter = string.Empty;

                multiBinding.Bindings.Add(isExternalCheckedBinding);

                ledLine4.SetBinding(LightPathArrow.IsInactiveProperty, multiBinding);
            }

            // top-down 8 (f05 shutter -> shutter)
            LightPathArrow shutterArrow = new LightPathArrow();
            // This arrow runs straight from the lamp position (18, 316) to the shutter exit point
            // (73, 227), bypassing the shutter route drawn by verticalLine and ledLine4.
            this.SetupExternalLightPathArrow(shutterArrow, string.Empty, new Point(18, 316), new Point(73, 227));
            shutterArrow.IsArrowHeadEnabled = true;
            this.colibriLightPath.Children.Add(shutterArrow);

            // binding
            if (this.colibriViewModel != null)
            {
                var multiBinding = new MultiBinding { Converter = ValueConverters.MultiBoolsToVisibilityCollapsed, ConverterParameter = "and" };

                // IsShutterAvailable is inverted here but not in verticalLine's binding, while
                // both share the same lamp term. So at most one of the two routes is shown. With
                // IsShutterAvailable true and the lamp term true, verticalLine is visible and this
                // arrow is collapsed.
                var booleanBinding = new Binding { Source = this.colibriViewModel, Path = new PropertyPath("IsShutterAvailable"), Converter = ValueConverters.InvertBool };

                multiBinding.Bindings.Add(booleanBinding);

                var isExternalCheckedBinding = new Binding { Source = LampHelper.Instance, Path = new PropertyPath("ColibriAttachedLamp") };

                var boolBindingSource = new ConverterChain();
                boolBindingSource.Converters.Add(ValueConverters.StringMatchToBoolean);
                boolBindingSource.Converters.Add(ValueConverters.InvertBool);

                isExternalCheckedBinding.Converter = boolBindingSource;
                isExternalCheckedBinding.ConverterParameter = string.Empty;

                multiBinding.Bindings.Add(isExternalCheckedBinding);

                shutterArrow.SetBinding(VisibilityProperty, multiBinding);
            }

            // top-down 7 (middle (shutter) -> camera (image))
            LightPathArrow topDown7 = new LightPathArrow();
            // This arrow is the white beam from the shutter exit to the image point. It has no
            // visibility binding, so it is always present and only changes between active and
            // inactive, or solid and dashed.
            this.SetupExternalLightPathArrow(topDown7, string.Empty, new Point(73, 227), new Point(198, 355));

            if (this.colibriViewModel != null)
            {
                // Dashing follows IsGatedChecked, the same flag used for the LED segments.
                var binding0 = new Binding { Source = this.colibriViewModel, Path = new PropertyPath("IsGatedChecked") };
                topDown7.SetBinding(LightPathArrow.IsDashedProperty, binding0);

                // The arrow is inactive if any one of three inputs is true. Example: shutter open
                // (false), IsExternalChecked true (inverted to false) and lamp match false gives
                // an active arrow. Changing any single input to its other state makes it inactive.
                var bindingGroup = new MultiBinding { Converter = ValueConverters.MultiBoolsToBool, ConverterParameter = "or" };

                Binding isShutterClosedBinding = new Binding { Source = this.colibriViewModel, Path = new PropertyPath("ActualIsClosed") };

                bindingGroup.Bindings.Add(isShutterClosedBinding);

                var isExternalCheckedBinding = new Binding
                    {
                        Source = this.colibriViewModel,
                        Path = new PropertyPath("IsExternalChecked"),
                        Converter = ValueConverters.InvertBool
                    };

                bindingGroup.Bindings.Add(isExternalCheckedBinding);

                // Unlike the visibility bindings above, this lamp input is not inverted.
                var isNotMatchBinding = new Binding
                    {
                        Source = LampHelper.Instance,
                        Path = new PropertyPath("ColibriAttachedLamp"),
                        Converter = ValueConverters.StringMatchToBoolean,
                        ConverterParameter = string.Empty
                    };
                bindingGroup.Bindings.Add(isNotMatchBinding);

                topDown7.SetBinding(LightPathArrow.IsInactiveProperty, bindingGroup);
            }
            // Set after SetupExternalLightPathArrow, because that method clears the arrowhead
            // flag.
            topDown7.IsArrowHeadEnabled = true;
            this.colibriLightPath.Children.Add(topDown7);
        }

        /// <summary>
        /// Binds an LED segment's colour, fluorescence flag, shaft thickness, inactive state and
        /// dashing to view-model paths, then places it. Without a view model it only gets
        /// coordinates and keeps the arrow's default brush and state.
        /// </summary>
        private void SetupLightPathArrow(
            LightPathArrow arrow,
            string wavelengthProperty,
            string intensityProperty,
            string isEnabledProperty,
            Point startPoint,
            Point endPoint)
        {
            if (this.colibriViewModel != null)
            {
                var wavelengthBinding = new Binding { Source = this.colibriViewModel };

                wavelengthBinding.Path = new PropertyPath(wavelengthProperty);
                // The same wavelength path drives two properties: the brush here, and the
                // fluorescence flag below through its own converter instance per arrow.
                wavelengthBinding.Converter = ValueConverters.WavelengthToBrush;

                arrow.SetBinding(LightPathArrow.ArrowBrushProperty, wavelengthBinding);

                var fluoroWavelengthBinding = new Binding { Source = this.colibriViewModel };
                fluoroWavelengthBinding.Path = new PropertyPath(wavelengthProperty);
                fluoroWavelengthBinding.Converter = new WavelengthCollectionToFluorescenceBoolConverter();

                arrow.SetBinding(
                    LightPathArrow.IsFluorescenceWavelengthProperty,
                    fluoroWavelengthBinding);

                var intensityBinding = new Binding { Source = this.colibriViewModel };

                intensityBinding.Path = new PropertyPath(intensityProperty);
                // Intensity controls only the shaft thickness; the colour comes from the
                // wavelength alone.
                intensityBinding.Converter = new LightPathIntensityToStrokeThicknessConverter();
                arrow.SetBinding(LightPathArrow.ArrowShaftThicknessProperty, intensityBinding);

                Binding inactiveBinding = new Binding { Source = this.colibriViewModel };

                inactiveBinding.Path = new PropertyPath(isEnabledProperty);
                // A segment is inactive whenever the LED's light-emitting property is false, not
                // whenever the LED is merely disabled.
                inactiveBinding.Converter = ValueConverters.InvertBool;

                arrow.SetBinding(LightPathArrow.IsInactiveProperty, inactiveBinding);

                var binding0 = new Binding { Source = this.colibriViewModel, Path = new PropertyPath("IsGatedChecked") };
                arrow.SetBinding(LightPathArrow.IsDashedProperty, binding0);
            }

            arrow.X1 = startPoint.X;
            arrow.Y1 = startPoint.Y;
            arrow.X2 = endPoint.X;
            arrow.Y2 = endPoint.Y;
            // Always cleared here, so callers turn the arrowhead on after this call for the final
            // segment of each route.
            arrow.IsArrowHeadEnabled = false;
            arrow.SnapsToDevicePixels = true;
        }

        /// <summary>
        /// Places a white external-lamp arrow. A visibility binding is added only when a view model
        /// exists and a property name is given; callers passing string.Empty either bind visibility
        /// themselves or leave the arrow visible.
        /// </summary>
        private void SetupExternalLightPathArrow(LightPathArrow arrow, string visibilityProperty, Point startPoint, Point endPoint)
        {
            if (this.colibriViewModel != null && !string.IsNullOrEmpty(visibilityProperty))
            {
                var visibilityBinding = new Binding { Source = this.colibriViewModel };

                visibilityBinding.Path = new PropertyPath(visibilityProperty);
                visibilityBinding.Converter = ValueConverters.BoolToVisibilityHidden;

                arrow.SetBinding(VisibilityProperty, visibilityBinding);
            }

            arrow.X1 = startPoint.X;
            arrow.Y1 = startPoint.Y;
            arrow.X2 = endPoint.X;
            arrow.Y2 = endPoint.Y;
            // The colour is fixed, not bound, so these arrows never take an LED wavelength colour.
            arrow.ArrowBrush = Brushes.White;
            arrow.IsArrowHeadEnabled = false;
            arrow.SnapsToDevicePixels = true;
        }

        /// <summary>
        /// Setup all buttons in the control.
        /// </summary>
        private void SetupAllButtons()
        {
            // LED1 button: Left upper button
            var button = new ExtendedLightPathButton { Uid = "Colibri_Led1_LightPathButtonUid" };

            // Each LED button gets its availability, enabled, wavelength and light-emitting paths.
            // The canvas position follows right after the Add.
            this.SetupLEDButton(
                button,
                "Configuration.LED1.Wavelength",
                "IsLED1Enabled",
                "Configuration.LED1.IsAvailable",
                "IsLED1LightEmitting");

            this.colibriLightPath.Children.Add(button);
            // Canvas.SetLeft and SetTop are attached properties, so setting them after Add still
            // positions the button.
            Canvas.SetLeft(button, 180);
            Canvas.SetTop(button, 93);

            // LED2 button: Left center button
            var button2 = new ExtendedLightPathButton { Uid = "Colibri_Led2_LightPathButtonUid" };

            this.SetupLEDButton(
                button2,
                "Configuration.LED2.Wavelength",
                "IsLED2Enabled",
                "Configuration.LED2.IsAvailable",
                "IsLED2LightEmitting");

            this.colibriLightPath.Children.Add(button2);
            Canvas.SetLeft(button2, 180);
            Canvas.SetTop(button2, 194);

            // LED3 button:upper right button
            var buttonUpper = new ExtendedLightPathButton { Uid = "Colibri_Led3_LightPathButtonUid" };

            this.SetupLEDButton(
                buttonUpper,
                "Configuration.LED3.Wavelength",
                "IsLED3Enabled",
                "Configuration.LED3.IsAvailable",
                "IsLED3LightEmitting");

            this.colibriLightPath.Children.Add(buttonUpper);
            Canvas.SetLeft(buttonUpper, 60);
            Canvas.SetTop(buttonUpper, 0);

            // LED4 button:upper right button
            var buttonUpper2 = new ExtendedLightPathButton { Uid = "Colibri_Led4_LightPathButtonUid" };

            this.SetupLEDButton(
                buttonUpper2,
                "Configuration.LED4.Wavelength",
                "IsLED4Enabled",
                "Configuration.LED4.IsAvailable",
                "IsLED4LightEmitting");

            this.colibriLightPath.Children.Add(buttonUpper2);
            Canvas.SetLeft(buttonUpper2, 180);
            Canvas.SetTop(buttonUpper2, 0);
            
            // beam combiner button: beam combiner 12
            var buttonCombiner12 = new ExtendedLightPathButton { Uid = "Colibri_Combiner12_LightPathButtonUid" };

            // Beam combiner 12 uses the north-south filter icon, while the other two combiners use
            // the west-east icon.
            ContentControl combiner12 = new PathOfLightFilterNS();

            this.SetupBeamCombinerButton(buttonCombiner12, combiner12, "Configuration.BeamCombiner12.Wavelength");

            this.colibriLightPath.Children.Add(buttonCombiner12);
            Canvas.SetLeft(buttonCombiner12, 120);
            Canvas.SetTop(buttonCombiner12, 153);

            // beam combiner button: beam combiner 34
            var buttonCombiner34 = new ExtendedLightPathButton { Uid = "Colibri_Combiner34_LightPathButtonUid" };

            ContentControl combiner34 = new PathofLightFilterWE();

            this.SetupBeamCombinerButton(buttonCombiner34, combiner34, "Configuration.BeamCombiner34.Wavelength");
            
            this.colibriLightPath.Children.Add(buttonCombiner34);
            Canvas.SetLeft(buttonCombiner34, 120);
            Canvas.SetTop(buttonCombiner34, 33);

            var buttonCombiner12_2 = new ExtendedLightPathButton { Uid = "Colibri_Combiner1234_LightPathButtonUid" };

            ContentControl combiner12b = new PathofLightFilterWE();

            // This third combiner shows the BeamCombiner1234 wavelength.
            this.SetupBeamCombinerButton(buttonCombiner12_2, combiner12b, "Configuration.BeamCombiner1234.Wavelength");

            this.colibriLightPath.Children.Add(buttonCombiner12_2);
            Canvas.SetLeft(buttonCombiner12_2, 60);
            Canvas.SetTop(buttonCombiner12_2, 75);

            // mirror button: left hand side mirror
            var buttonMirrorLeft = new ExtendedLightPathButton { Uid = "Colibri_Mirror_LightPathButtonUid" };

            ContentControl mirrorLeft = new PathofLightMirrorLeft();
            
            buttonMirrorLeft.SnapsToDevicePixels = true;
            buttonMirrorLeft.Content = mirrorLeft;
            // IsFixed is set directly, with no binding, on the mirror, combiner and lamp buttons.
            buttonMirrorLeft.IsFixed = true;
            this.colibriLightPath.Children.Add(buttonMirrorLeft);
            Canvas.SetLeft(buttonMirrorLeft, 0);
            Canvas.SetTop(buttonMirrorLeft, 135);

            // ext. mirror button: ext. mirror left/right
            var buttonExtMirror = new ExtendedLightPathButton { Uid = "Colibri_ExtMirror_LightPathButtonUid" };

            // Both mirror icons sit in one Grid cell as the button's content. Only their
            // visibility bindings decide which one shows; without a view model both stay visible
            // and overlap.
            PathofLightMirrorLeft mirrorExtLeft = new PathofLightMirrorLeft();
            PathofLightMirrorRight mirrorExtRight = new PathofLightMirrorRight();
            
            if (this.colibriViewModel != null)
            {
                var visibilityBindingLeft = new Binding(
                    "IsExternalChecked")
                { 
                    Source = this.colibriViewModel, 
                    Converter = ValueConverters.BoolToVisibilityHidden 
                    };

                mirrorExtLeft.SetBinding(VisibilityProperty, visibilityBindingLeft);

                // Same source and converter as the left mirror, differing only by the "negate"
                // converter parameter.
                var visibilityBinding1 = new Binding(
                    "IsExternalChecked")
                { 
                        Source = this.colibriViewModel, 
                        Converter = ValueConverters.BoolToVisibilityHidden, 
                        ConverterParameter = "negate" 
                };

                mirrorExtRight.SetBinding(VisibilityProperty, visibilityBinding1);
            }

            Grid grid = new Grid();
            grid.Children.Add(mirrorExtLeft);
            grid.Children.Add(mirrorExtRight);
            
            buttonExtMirror.SnapsToDevicePixels = true;
            buttonExtMirror.IsFixed = true;
            buttonExtMirror.Content = grid;

            this.colibriLightPath.Children.Add(buttonExtMirror);
            Canvas.SetLeft(buttonExtMirror, 60);
            Canvas.SetTop(buttonExtMirror, 178);

            // ext. shutter
            var buttonExtShutter = new ExtendedLightPathButton { Uid = "Colibri_ExtShutter_LightPathButtonUid" };

            PathOfLightShutterHorizontal shutter = new PathOfLightShutterHorizontal();
            if (this.colibriViewModel != null)
            {
                // The icon follows ActualIsClosed, while the click handler writes IsClosed. The
                // drawing therefore changes only when the view model updates ActualIsClosed.
                var binding = new Binding ("ActualIsClosed") { Source = this.colibriViewModel  };
                shutter.SetBinding(PathOfLightShutterHorizontal.IsClosedProperty, binding);

                // The shutter button is fixed when IsExternalChecked is false. LED buttons are
                // fixed when it is true, so the two groups lock in opposite modes.
                var fixedBinding = new Binding("IsExternalChecked")
                    {
                        Source = this.colibriViewModel,
                        Converter = ValueConverters.InvertBool
                    };

                buttonExtShutter.SetBinding(LightPathButton.IsFixedProperty, fixedBinding);

                var headerBinding = new Binding("ExternalShutterHeader") { Source = this.colibriViewModel };
                buttonExtShutter.SetBinding(LightPathButton.HeaderProperty, headerBinding);

                // Visibility comes from the configured shutter availability, not from
                // IsShutterAvailable, which drives the arrows.
                var visibilityBinding = new Binding("Configuration.Shutter.IsAvailable")
                {
                    Source = this.colibriViewModel,
                    Converter = ValueConverters.BoolToVisibilityHidden
                };
                buttonExtShutter.SetBinding(VisibilityProperty, visibilityBinding);
            }

            buttonExtShutter.SnapsToDevicePixels = true;
            buttonExtShutter.Content = shutter;
            // Subscribed once, because SetupAllButtons runs only while the canvas is empty.
            buttonExtShutter.Click += this.ExternalShutterButton_Click;

            this.colibriLightPath.Children.Add(buttonExtShutter);
            Canvas.SetLeft(buttonExtShutter, 0);
            Canvas.SetTop(buttonExtShutter, 238);

            // external lamp
            var buttonExtLamp = new ExtendedLightPathButton { Uid = "Colibri_ExtLamp_LightPathButtonUid" };

            PathofLightLampHalogen lamp = new PathofLightLampHalogen();

            // Bound outside any view-model check, since its source is LampHelper.Instance. The
            // lamp button therefore hides or shows even when no view model is present.
            Binding visibilityBinding0 = new Binding { Source = LampHelper.Instance, Path = new PropertyPath("ColibriAttachedLamp") };

            visibilityBinding0.Converter = ValueConverters.StringMatchToHidden;
            visibilityBinding0.ConverterParameter = string.Empty;

            buttonExtLamp.SetBinding(VisibilityProperty, visibilityBinding0);

            buttonExtLamp.IsFixed = true;
            buttonExtLamp.SnapsToDevicePixels = true;
            buttonExtLamp.Content = lamp;

            this.colibriLightPath.Children.Add(buttonExtLamp);
            Canvas.SetLeft(buttonExtLamp, 0);
            Canvas.SetTop(buttonExtLamp, 303);
        }

        /// <summary>
        /// Setup a LEDButton by create the binding, set the initial status.
        /// </summary>
        /// <param name="button">The LED button that needs to be setup.</param>
        /// <param name="wavelengthProperty">Wavelength binding path.</param>
        /// <param name="isEnabledProperty">Enable LED property.</param>
        /// <param name="isAvailableProperty">Is available.</param>
        /// <param name="isLEDLightEmitting">Is LED light emitting</param>
        private void SetupLEDButton(ExtendedLightPathButton button, string wavelengthProperty, string isEnabledProperty, string isAvailableProperty, string isLEDLightEmitting)
        {
            // Wires an LED button: IsActivated from availability (one way), IsOff as the inverted
            // enabled flag, header and icon colour from the wavelength, and icon on/off from the
            // light-emitting flag.
            var icon = new PathOfLightLED();

            if (this.colibriViewModel != null)
            {
                // OneWay, so the button never writes availability back to the view model.
                var availableBinding = new Binding(isAvailableProperty)
                {
                    Source = this.colibriViewModel,
                    Mode = BindingMode.OneWay
                };

                button.SetBinding(LightPathButton.IsActivatedProperty, availableBinding);
                
                // IsOff is the inverse of the enabled flag. Whether LEDButton_Click's toggle
                // reaches the view model depends on this binding writing back through InvertBool.
                var inactiveBinding = new Binding(isEnabledProperty)
                {
                    Source = this.colibriViewModel,
                    Converter = ValueConverters.InvertBool 
                };

                button.SetBinding(LightPathButton.IsOffProperty, inactiveBinding);

                var headerBinding = new Binding(wavelengthProperty) { Source = this.colibriViewModel };
                button.SetBinding(LightPathButton.HeaderProperty, headerBinding);

                // The LED buttons are fixed while IsExternalChecked is true.
                var fixedBinding = new Binding("IsExternalChecked") { Source = this.colibriViewModel };
                button.SetBinding(LightPathButton.IsFixedProperty, fixedBinding);

                var colorBinding = new Binding(wavelengthProperty)
                {
                    Source = this.colibriViewModel,
                    Converter = ValueConverters.WavelengthToBrush
                };

                icon.SetBinding(PathOfLightLED.ColorProperty, colorBinding);

                var onBinding = new Binding(isLEDLightEmitting) { Source = this.colibriViewModel };
                icon.SetBinding(PathOfLightLED.IsOnProperty, onBinding);
            }
            
            button.SnapsToDevicePixels = true;
            // The header is formatted from the wavelength, for example 470 becomes "470 nm".
            button.HeaderStringFormat = "{0} nm";
            button.Content = icon;

            // All four LED buttons share one handler, which works only on the sender.
            button.Click += this.LEDButton_Click;
        }

        /// <summary>
        /// Sets a combiner button's header from a view-model path, formatted "BC {0}" (a value of
        /// 12 shows "BC 12"). The button is always fixed, whether or not a view model exists.
        /// </summary>
        private void SetupBeamCombinerButton(ExtendedLightPathButton button, ContentControl icon, string property)
        {
            if (this.colibriViewModel != null)
            {
                var headerBinding = new Binding { Source = this.colibriViewModel, Path = new PropertyPath(property) };
                button.SetBinding(LightPathButton.HeaderProperty, headerBinding);
            }

            button.SnapsToDevicePixels = true;
            button.HeaderStringFormat = "BC {0}";
            button.Content = icon;
            button.IsFixed = true;
        }

        /// <summary>
        /// Ignores senders that are not ExtendedLightPathButton instances.
        /// </summary>
        private void LEDButton_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as ExtendedLightPathButton;
            if (button != null)
            {
                // Flips the button's own IsOff; the view model sees the change only through the
                // IsOff binding set in SetupLEDButton.
                button.IsOff = !button.IsOff;
            }
        }

        /// <summary>
        /// Toggles the requested shutter state, but only when a view model is present and its
        /// LampMode is Extern; in every other case the click does nothing.
        /// </summary>
        private void ExternalShutterButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.colibriViewModel != null && this.colibriViewModel.LampMode == ColibriMode.Extern)
            {
                // Writes IsClosed, not ActualIsClosed, which drives the icon and the arrow
                // inactive states.
                this.colibriViewModel.IsClosed = !this.colibriViewModel.IsClosed;
            }
        }

        #endregion Helpers
    }
}
