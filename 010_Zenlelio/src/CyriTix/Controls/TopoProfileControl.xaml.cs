/*
 * Draws a height profile of the selected profile tool as a path on a canvas, and overlays
 * draggable vertical and horizontal lines with handle rectangles that bound a width and a height
 * range. When SelectedMeasurementTool changes, the control detaches from the old tool, redraws the
 * path from the tool's profile collection, subscribes to the tool's property changes and
 * recomputes both result labels. Mouse down hit-tests the measurement canvas and stores the
 * element it hit, mouse move sends the pointer position to the matching Update method by element
 * name, and mouse up ends the drag. The measurement elements are built on Loaded when no tool is
 * set yet or none were built, so the Update and Calculate methods need those fields to exist first.
 * Widths are scaled from canvas pixels to the tool's length and converted to the chosen unit, and
 * the add button stores the current positions and results in the tool's result list.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;
using CyriTix.ViewModels;

namespace CyriTix.Controls
{
    /// <summary>
    /// control to take profile measurements
    /// </summary>
    public partial class TopoProfileControl
    {
        #region fields
        /// <summary>
        /// left 'handler' box for x-Axis
        /// </summary>
        private Rectangle xLeftHandler;
        /// <summary>
        /// right 'handler' box for x-Axis
        /// </summary>
        private Rectangle xRightHandler;
        /// <summary>
        /// top 'handler' box for y-Axis
        /// </summary>
        private Rectangle yTopHandler;
        /// <summary>
        /// bottom 'handler' box for y-Axis
        /// </summary>
        private Rectangle yBottomHandler;
        /// <summary>
        /// Rectangle for shading of selected height-range
        /// </summary>
        private Rectangle background;
        /// <summary>
        /// vertical line for x=0
        /// </summary>
        private Line xLeftLine;
        /// <summary>
        /// vertical line for x=max
        /// </summary>
        private Line xRightLine;
        /// <summary>
        /// horizontal line for y=max
        /// </summary>
        private Line yTopLine;
        /// <summary>
        /// horizontal line for y=0
        /// </summary>
        private Line yBottomLine;
        /// <summary>
        /// horizontal line that spans from height line to width line
        /// </summary>
        private Line widthLine;
        /// <summary>
        /// vertical line that spans from width line to height line
        /// </summary>
        private Line heightLine;
        /// <summary>
        /// TextBlock for width-result
        /// </summary>
        private TextBlock widthResultTextBlock;
        /// <summary>
        /// TextBlock for height-result
        /// </summary>
        private TextBlock heightResultTextBlock;
        /// <summary>
        /// selected line that must only be move vertically or horizontally
        /// </summary>
        private Line selectedLine;
        /// <summary>
        /// selected rectangle/handler
        /// </summary>
        private Rectangle selectedRectangle;
        #endregion

        #region DependencyPropertys
        /// <summary>
        /// The Style properties below are registered without a default, so they stay null until
        /// set; InitializeDistanceMeasurementLines and DrawBackgroundlines return early when a
        /// style they check is null, and then draw nothing.
        /// </summary>
        public static readonly DependencyProperty TopoProfileControlStyleProperty =
                DependencyProperty.Register("TopoProfileControlStyle", typeof(Style), typeof(TopoProfileControl));

        /// <summary>
        /// Used by DrawBackgroundlines for every grid line whose x position is not a multiple of
        /// 100.
        /// </summary>
        public static readonly DependencyProperty LineElementNormalStyleProperty =
                DependencyProperty.Register("LineElementNormalStyle", typeof(Style), typeof(TopoProfileControl));

        /// <summary>
        /// Used by DrawBackgroundlines for grid lines at x positions that are multiples of 100,
        /// e.g. 100, 200, 300.
        /// </summary>
        public static readonly DependencyProperty LineElementDimensionStyleProperty =
                DependencyProperty.Register("LineElementDimensionStyle", typeof(Style), typeof(TopoProfileControl));

        /// <summary>
        /// Bound in the XAML to ProfilePath through ElementName, so a new value restyles the drawn
        /// profile without any code here.
        /// </summary>
        public static readonly DependencyProperty ProfilePathStyleProperty =
                DependencyProperty.Register("ProfilePathStyle", typeof(Style), typeof(TopoProfileControl));

        /// <summary>
        /// Applied to the shaded rectangle between the top and bottom lines; its height is set by
        /// UpdateYTop and UpdateYBottom.
        /// </summary>
        public static readonly DependencyProperty MeasurementBackgroundStyleProperty =
                DependencyProperty.Register("MeasurementBackgroundStyle", typeof(Style), typeof(TopoProfileControl));

        /// <summary>
        /// Shared by both x handlers; the Width and Height it sets are read by the Update methods
        /// to centre a handler on its line.
        /// </summary>
        public static readonly DependencyProperty MeasurementHandlerStyleProperty =
                DependencyProperty.Register("MeasurementHandlerStyle", typeof(Style), typeof(TopoProfileControl));

        /// <summary>
        /// Shared by both y handlers; InitializeDistanceMeasurementLines reads their Width and
        /// Height to place them left of the canvas.
        /// </summary>
        public static readonly DependencyProperty YHandlerStyleProperty =
                DependencyProperty.Register("YHandlerStyle", typeof(Style), typeof(TopoProfileControl));

        /// <summary>
        /// Applied to the two vertical range lines. Their StrokeThickness is half-subtracted when
        /// centring the x handlers.
        /// </summary>
        public static readonly DependencyProperty MeasurementVerticalLineStyleProperty =
                DependencyProperty.Register("MeasurementVerticalLineStyle", typeof(Style), typeof(TopoProfileControl));

        /// <summary>
        /// Applied to the two horizontal range lines. Their StrokeThickness is half-subtracted when
        /// centring the y handlers.
        /// </summary>
        public static readonly DependencyProperty MeasurementHorizontalLineStyleProperty =
                DependencyProperty.Register("MeasurementHorizontalLineStyle", typeof(Style), typeof(TopoProfileControl));

        /// <summary>
        /// Applied to both widthLine and heightLine, which run between the range lines and carry
        /// the result labels.
        /// </summary>
        public static readonly DependencyProperty MeasurementDistanceLineStyleProperty =
                DependencyProperty.Register("MeasurementDistanceLineStyle", typeof(Style), typeof(TopoProfileControl));

        /// <summary>
        /// Applied to both result text blocks. UpdateWidth and UpdateHeight measure label text with
        /// the width block's font, so font settings here move the centring of both labels.
        /// </summary>
        public static readonly DependencyProperty TextBlockStyleProperty =
                DependencyProperty.Register("TextBlockStyle", typeof(Style), typeof(TopoProfileControl));

        /// <summary>
        /// Bound in the XAML to AddMeasurementButton through ElementName.
        /// </summary>
        public static readonly DependencyProperty ButtonStyleProperty =
                DependencyProperty.Register("ButtonStyle", typeof(Style), typeof(TopoProfileControl));

        /// <summary>
        /// Bound to the button's Content; any object a ContentPresenter can show is accepted, and
        /// the string default is used when nothing is set.
        /// </summary>
        public static readonly DependencyProperty ButtonContentProperty =
                DependencyProperty.Register("ButtonContent", typeof(object), typeof(TopoProfileControl), new UIPropertyMetadata("Add Measurement"));

        /// <summary>
        /// string for tool-unit
        /// </summary>
        public static readonly DependencyProperty UnitStringProperty =
                DependencyProperty.Register("UnitString", typeof(string), typeof(TopoProfileControl), new PropertyMetadata("μm"));

        /// <summary>
        /// enum for type <see cref="TopoUnit"/>
        /// </summary>
        public static readonly DependencyProperty UnitProperty =
                DependencyProperty.Register("Unit", typeof(int), typeof(TopoProfileControl), new PropertyMetadata(5));

        /// <summary>
        /// selected unit of tool as int
        /// </summary>
        public static readonly DependencyProperty ToolUnitProperty =
                DependencyProperty.Register("ToolUnit", typeof(int), typeof(TopoProfileControl), new PropertyMetadata(1));

        /// <summary>
        /// currently selected measurement tool
        /// </summary>
        public static readonly DependencyProperty SelectedMeasurementToolProperty =
                DependencyProperty.Register("SelectedMeasurementTool", typeof(TopoMeasurementTool), typeof(TopoProfileControl), new PropertyMetadata(null, OnSelectedMeasurementToolChanged));

        /// <summary>
        /// TopoViewModel can be used to change unit and acess SizeX/Y for unit-converation
        /// </summary>
        public static readonly DependencyProperty TopoViewModelProperty =
                DependencyProperty.Register("TopoViewModel", typeof(TopoViewModel), typeof(TopoProfileControl));

        /// <summary>
        /// init x left position of x-left line
        /// </summary>
        public static readonly DependencyProperty InitXLeftProperty =
                DependencyProperty.Register("InitXLeft", typeof(int), typeof(TopoProfileControl), new PropertyMetadata(70));

        /// <summary>
        /// init x right position of x-right line
        /// </summary>
        public static readonly DependencyProperty InitXRightProperty =
                DependencyProperty.Register("InitXRight", typeof(int), typeof(TopoProfileControl), new PropertyMetadata(330));

        /// <summary>
        /// init y top position of y-top line
        /// </summary>
        public static readonly DependencyProperty InitYTopProperty =
            DependencyProperty.Register("InitYTop", typeof(int), typeof(TopoProfileControl), new PropertyMetadata(35));

        /// <summary>
        /// init y bottom position of y-bottom line
        /// </summary>
        public static readonly DependencyProperty InitYBottomProperty =
            DependencyProperty.Register("InitYBottom", typeof(int), typeof(TopoProfileControl), new PropertyMetadata(270));
        #endregion

        #region getter/setter
        /// <summary>
        /// These wrappers only call GetValue and SetValue; bindings, styles and XAML set the values
        /// without passing through them, so logic belongs in property metadata callbacks, as
        /// SelectedMeasurementTool does.
        /// </summary>
        public Style TopoProfileControlStyle { get { return (Style)GetValue(TopoProfileControlStyleProperty); } set { SetValue(TopoProfileControlStyleProperty, value); } }
        public Style LineElementNormalStyle { get { return (Style)GetValue(LineElementNormalStyleProperty); } set { SetValue(LineElementNormalStyleProperty, value); } }
        public Style LineElementDimensionStyle { get { return (Style)GetValue(LineElementDimensionStyleProperty); } set { SetValue(LineElementDimensionStyleProperty, value); } }
        public Style ProfilePathStyle { get { return (Style)GetValue(ProfilePathStyleProperty); } set { SetValue(ProfilePathStyleProperty, value); } }
        public Style MeasurementBackgroundStyle { get { return (Style)GetValue(MeasurementBackgroundStyleProperty); } set { SetValue(MeasurementBackgroundStyleProperty, value); } }
        public Style MeasurementHandlerStyle { get { return (Style)GetValue(MeasurementHandlerStyleProperty); } set { SetValue(MeasurementHandlerStyleProperty, value); } }
        public Style YHandlerStyle { get { return (Style)GetValue(YHandlerStyleProperty); } set { SetValue(YHandlerStyleProperty, value); } }
        public Style MeasurementVerticalLineStyle { get { return (Style)GetValue(MeasurementVerticalLineStyleProperty); } set { SetValue(MeasurementVerticalLineStyleProperty, value); } }
        public Style MeasurementHorizontalLineStyle { get { return (Style)GetValue(MeasurementHorizontalLineStyleProperty); } set { SetValue(MeasurementHorizontalLineStyleProperty, value); } }
        public Style MeasurementDistanceLineStyle { get { return (Style)GetValue(MeasurementDistanceLineStyleProperty); } set { SetValue(MeasurementDistanceLineStyleProperty, value); } }
        public Style TextBlockStyle { get { return (Style)GetValue(TextBlockStyleProperty); } set { SetValue(TextBlockStyleProperty, value); } }
        public Style ButtonStyle { get { return (Style)GetValue(ButtonStyleProperty); } set { SetValue(ButtonStyleProperty, value); } }
        public object ButtonContent { get { return GetValue(ButtonContentProperty); } set { SetValue(ButtonContentProperty, value); } }
        /// <summary>
        /// Appended after a space to both result labels; nothing here derives it from Unit, so the
        /// caller keeps the text and the unit in step.
        /// </summary>
        public string UnitString { get { return (string)GetValue(UnitStringProperty); } set { SetValue(UnitStringProperty, value); } }
        /// <summary>
        /// Passed as the target unit to TopoUnitsConverter.ConvertResult in CalculateDistance;
        /// CalculateHeight does not use it.
        /// </summary>
        public int Unit { get { return (int)GetValue(UnitProperty); } set { SetValue(UnitProperty, value); } }
        /// <summary>
        /// Passed as the source unit to TopoUnitsConverter.ConvertResult, i.e. the unit that
        /// Position1, Position2 and SizeX yield.
        /// </summary>
        public int ToolUnit { get { return (int)GetValue(ToolUnitProperty); } set { SetValue(ToolUnitProperty, value); } }
        /// <summary>
        /// Setting this runs OnSelectedMeasurementToolChanged, which redraws the profile and moves
        /// the event subscription to the new tool.
        /// </summary>
        public TopoMeasurementTool SelectedMeasurementTool { get { return (TopoMeasurementTool)GetValue(SelectedMeasurementToolProperty); } set { SetValue(SelectedMeasurementToolProperty, value); } }
        /// <summary>
        /// CalculateDistance reads SizeX and CalculateHeight reads UnitScalingZ from this without a
        /// null check, so it has to be set before a tool is selected or a line is dragged.
        /// </summary>
        public TopoViewModel TopoViewModel { get { return (TopoViewModel)GetValue(TopoViewModelProperty); } set { SetValue(TopoViewModelProperty, value); } }
        /// <summary>
        /// Canvas pixel positions read only while InitializeDistanceMeasurementLines builds the
        /// elements; changing them afterwards moves nothing.
        /// </summary>
        public int InitXLeft { get { return (int)GetValue(InitXLeftProperty); } set { SetValue(InitXLeftProperty, value); } }
        public int InitXRight { get { return (int)GetValue(InitXRightProperty); } set { SetValue(InitXRightProperty, value); } }
        /// <summary>
        /// Top and bottom start values in canvas pixels, where y grows downward, so InitYTop has to
        /// stay below InitYBottom for UpdateYTop to accept it.
        /// </summary>
        public int InitYTop { get { return (int)GetValue(InitYTopProperty); } set { SetValue(InitYTopProperty, value); } }
        public int InitYBottom { get { return (int)GetValue(InitYBottomProperty); } set { SetValue(InitYBottomProperty, value); } }
        #endregion

        #region OnChanged/DependencyPropertyChangedCallback

        /// <summary>
        /// Event that is called whenever <see cref="SelectedMeasurementTool"/> has changed 
        /// </summary>
        /// <param name="d"> The <see cref="DependencyObject"/>. </param>
        /// <param name="e"> The <see cref="DependencyPropertyChangedEventArgs"/>. </param>
        private static void OnSelectedMeasurementToolChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is static and shared, so the instance is recovered from the sender.
            TopoProfileControl control = d as TopoProfileControl;

            // Returns when the sender is not this control.
            if (control == null)
            {
                return;
            }

            // stop listening to the previously selected tool
            ProfileMeasurementTool oldTool = e.OldValue as ProfileMeasurementTool;
            // Unsubscribing the old tool stops its later property changes from redrawing this
            // control after another tool was selected.
            if (oldTool != null)
            {
                oldTool.PropertyChanged -= control.OnSelectedMeasurementToolPropertyChanged;
            }

            // check if selected MeasurementTool is null or not a ProfileMeasurementTool and clear all
            if (control.SelectedMeasurementTool == null || control.SelectedMeasurementTool.GetType() != typeof(ProfileMeasurementTool))
            {
                // GetType() is compared exactly, so a subclass of ProfileMeasurementTool also
                // lands here and is treated like any other tool: the path is cleared, the overlay
                // hidden and adding disabled.
                control.ProfilePath.Data = null;
                control.MeasurementCanvas.Visibility = Visibility.Hidden;
                control.AddMeasurementButton.IsEnabled = false;
                return;
            }

            // The cast cannot fail here because the exact type was checked above.
            ProfileMeasurementTool tool = (ProfileMeasurementTool)control.SelectedMeasurementTool;
            // Shows the overlay that OnLoaded or an earlier change hid.
            control.MeasurementCanvas.Visibility = Visibility.Visible;

            // UpdateProfile reads element 0, so the tool's profile has to hold at least one value
            // when the tool is selected.
            ObservableCollection<double> heightMapProfile = tool.HeightmapProfil;
            control.UpdateProfile(heightMapProfile);

            // From here on, changes of HeightmapProfil, SelectedProfile, Position1 and Position2
            // on this tool reach OnSelectedMeasurementToolPropertyChanged.
            tool.PropertyChanged += control.OnSelectedMeasurementToolPropertyChanged;

            // Enabled only for a ProfileMeasurementTool, which lets OnAddMeasurementClick rely on
            // a non-null tool.
            control.AddMeasurementButton.IsEnabled = true;

            // The width depends on the new tool's Position1 and Position2, and both labels depend
            // on the overlay built in OnLoaded, so these calls need those elements to exist.
            if (control.widthResultTextBlock != null)
            {
                control.UpdateWidth();
                control.UpdateHeight();
            }
        }

        /// <summary>
        /// Event that is called whenever <see cref="PropertyChangedEventArgs.PropertyName"/> has changed
        /// </summary>
        /// <param name="sender">Sender of property changed call.</param>
        /// <param name="e"><see cref="PropertyChangedEventArgs"/>.</param>
        private void OnSelectedMeasurementToolPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Changes raised by anything other than a ProfileMeasurementTool are ignored.
            ProfileMeasurementTool tool = sender as ProfileMeasurementTool;

            if (tool == null)
            {
                return;
            }

            // Cases match property names as plain strings, so renaming a property on the tool
            // silently stops its updates here.
            switch (e.PropertyName)
            {
                // A new or replaced profile collection is redrawn at the current canvas size.
                case "HeightmapProfil":
                    {
                        ObservableCollection<double> heightMapProfile = tool.HeightmapProfil;
                        UpdateProfile(heightMapProfile);
                        break;
                    }

                // Moves the lines and handlers to the positions stored in the newly selected
                // result.
                case "SelectedProfile":
                    {
                        DrawSelectedMeasurement();
                        break;
                    }

                // A new Position1 changes the tool length that CalculateDistance scales by, so the
                // width text is refreshed; only Text is set, and the label keeps its previous
                // horizontal position.
                case "Position1":
                    {
                        widthResultTextBlock.Text = this.CalculateDistance().ToString(System.Globalization.CultureInfo.CurrentUICulture) + " " + this.UnitString;
                        break;
                    }

                // Same refresh as for Position1, because CalculateDistance uses the vector between
                // the two positions.
                case "Position2":
                    {
                        widthResultTextBlock.Text = this.CalculateDistance().ToString(System.Globalization.CultureInfo.CurrentUICulture) + " " + this.UnitString;
                        break;
                    }
            }
        }

        #endregion

        #region init
        /// <summary>
        /// The suppression attribute only affects code analysis and has no effect at run time.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Reviewed.")]
        public TopoProfileControl()
        {
            // Creates the named XAML elements (ProfileCanvas, MeasurementCanvas, ProfilePath,
            // AddMeasurementButton) that every method below uses.
            this.InitializeComponent();

            // Set EventHandlers for control
            this.Loaded += this.OnLoaded;
            // Mouse handlers sit on the whole control, while positions and hit tests are taken
            // relative to MeasurementCanvas.
            this.MouseLeftButtonDown += this.OnMouseLeftButtonDown;
            this.MouseLeftButtonUp += this.OnMouseLeftButtonUp;
            this.MouseMove += this.OnMouseMove;

            // Stays disabled until OnSelectedMeasurementToolChanged sees a ProfileMeasurementTool.
            this.AddMeasurementButton.IsEnabled = false;
        }

        /// <summary>
        /// Elements are built on Loaded because they are sized from ProfileCanvas.ActualWidth and
        /// ActualHeight, which are 0 before the first layout pass.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // load background at first start if no tool is selected or the elements were not built yet
            if (this.SelectedMeasurementTool == null || this.xLeftLine == null)
            {
                // Clearing first keeps a repeated Loaded from adding a second set of measurement
                // elements on top of the first.
                this.MeasurementCanvas.Children.Clear();
                // Grid lines go into ProfileCanvas, not MeasurementCanvas, so hiding the overlay
                // below leaves them visible.
                this.DrawBackgroundlines();
                // Creates the lines, handlers and labels and assigns the fields that the Update
                // and Calculate methods use.
                this.InitializeDistanceMeasurementLines();
                // Hidden until a ProfileMeasurementTool is selected and the change callback makes
                // it visible.
                this.MeasurementCanvas.Visibility = Visibility.Hidden;
                if (this.SelectedMeasurementTool != null)
                {
                    OnSelectedMeasurementToolChanged(this, new DependencyPropertyChangedEventArgs(SelectedMeasurementToolProperty, this.SelectedMeasurementTool, this.SelectedMeasurementTool));
                }
            }
        }
        #endregion

        #region realTimeTracking
        /// <summary>
        /// Event that is called whenever mouse-left button is down
        /// </summary>
        /// <param name="sender">Sender that calles OnMouseLeftButtonDown.</param>
        /// <param name="e"><see cref="MouseButtonEventArgs"/>.</param>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // get position of click and stored HitTestResult to check if object (line/handler) is clicked
            Point position = e.GetPosition(this.MeasurementCanvas);
            // HitTest returns only the topmost visual under the point within MeasurementCanvas, so
            // the grid lines and the profile path in ProfileCanvas are never hit.
            HitTestResult result = VisualTreeHelper.HitTest(this.MeasurementCanvas, position);

            // A click on empty canvas leaves any previous selection untouched.
            if (result == null)
            {
                return;
            }

            this.CaptureMouse();

            // If a line __AND__ its corresponding 'handler-box' are clicked, just the line will be saved
            // in case only the the 'handler-box' is clicked, the box will be saved
            Line line = result.VisualHit as Line;
            // Any Line is stored, including widthLine and heightLine, but OnMouseMove only reacts
            // to the four named range lines, so dragging the others does nothing.
            if (line != null)
            {
                this.selectedLine = line;
            }

            Rectangle rectangle = result.VisualHit as Rectangle;
            // The unnamed background rectangle can be stored too; OnMouseMove finds no matching
            // name for it and moves nothing. Text blocks are neither Line nor Rectangle and are
            // ignored.
            if (rectangle != null)
            {
                this.selectedRectangle = rectangle;
            }
        }

        /// <summary>
        /// Event that is called whenever mouse-left button is up
        /// </summary>
        /// <param name="sender">Sender that calles OnMouseLeftButtonUp.</param>
        /// <param name="eventArgs"><see cref="MouseButtonEventArgs"/>.</param>
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs eventArgs)
        {
            // empty selected line and selected rectangle
            this.selectedLine = null;
            // Clearing both ends the drag; OnMouseMove does nothing until the next press stores a
            // new element.
            this.selectedRectangle = null;
            this.ReleaseMouseCapture();
        }

        /// <summary>
        /// Event that is called whenever mouse moves
        /// </summary>
        /// <param name="sender">Sender that calles OnMouseMove.</param>
        /// <param name="eventArgs"><see cref="MouseEventArgs"/>.</param>
        private void OnMouseMove(object sender, MouseEventArgs eventArgs)
        {
            // get position of finger/mouse
            Point position = eventArgs.GetPosition(this.MeasurementCanvas);

            // Coordinates are relative to MeasurementCanvas, the same space the lines' X1 and Y1
            // use.
            double x = position.X;
            double y = position.Y;

            // if a line or a rectangle is stored, process movements calling corresponding methods
            if (this.selectedLine != null)
            {
                // The names compared here are set in InitializeDistanceMeasurementLines and have
                // to match exactly.
                if (this.selectedLine.Name == "xLeftLine")
                {
                    // UpdateXLeft ignores positions outside its range, and UpdateWidth still
                    // recalculates, so the label simply keeps its value when the drag leaves the
                    // range.
                    this.UpdateXLeft(x);
                    this.UpdateWidth();
                }
                else if (this.selectedLine.Name == "xRightLine")
                {
                    this.UpdateXRight(x);
                    this.UpdateWidth();
                }
                else if (this.selectedLine.Name == "yTopLine")
                {
                    // Only y matters for the horizontal lines, so sideways mouse movement while
                    // dragging them is ignored.
                    this.UpdateYTop(y);
                    this.UpdateHeight();
                }
                else if (this.selectedLine.Name == "yBottomLine")
                {
                    this.UpdateYBottom(y);
                    this.UpdateHeight();
                }
            }
            else if (this.selectedRectangle != null)
            {
                // Handles move their line in the same way the line itself does, so dragging either
                // gives the same result.
                if (this.selectedRectangle.Name == "xLeftHandler")
                {
                    this.UpdateXLeft(x);
                    this.UpdateWidth();
                }
                else if (this.selectedRectangle.Name == "xRightHandler")
                {
                    this.UpdateXRight(x);
                    this.UpdateWidth();
                }
                else if (this.selectedRectangle.Name == "yTopHandler")
                {
                    this.UpdateYTop(y);
                    this.UpdateHeight();
                }
                else if (this.selectedRectangle.Name == "yBottomHandler")
                {
                    this.UpdateYBottom(y);
                    this.UpdateHeight();
                }
            }
        }
        #endregion

        #region eventHandlers
        /// <summary>
        /// The button is enabled only while a ProfileMeasurementTool is selected, so the tool is
        /// not null when this runs from a click. Result and Distance both get CalculateDistance;
        /// each x handler point pairs its line's x with the top line's y, and TopHandler and
        /// BottomHandler hold raw canvas pixels, so DrawSelectedMeasurement can pass them straight
        /// back to the Update methods.
        /// </summary>
        private void OnAddMeasurementClick(object sender, RoutedEventArgs e)
        {
            // check if MeasurementTool is not a ProfileMeasurementTool
            if (this.SelectedMeasurementTool.GetType() != typeof(ProfileMeasurementTool))
            {
                // Exact type comparison, the same as in the change callback, so only
                // ProfileMeasurementTool itself proceeds.
                return;
            }

            // create new <see cref="TopoProfileResult"/>
            TopoProfileResult result = new TopoProfileResult
            {
                Type = "Width",
                Result = this.CalculateDistance(),
                Distance = this.CalculateDistance(),
                Height = this.CalculateHeight(),
                LeftHandler = new Point(this.xLeftLine.X1, this.yTopLine.Y1),
                RightHandler = new Point(this.xRightLine.X1, this.yTopLine.Y1),
                TopHandler = this.yTopLine.Y1,
                BottomHandler = this.yBottomLine.Y1
            };

            // add result and fire result collection changed
            ((ProfileMeasurementTool)this.SelectedMeasurementTool).Results.Add(result);
        }
        #endregion

        #region update-functions
        /// <summary>
        /// update xLeftLine and its <see cref="Rectangle"/>, only allow movements that are valid
        /// </summary>
        /// <param name="x"> new x value </param>
        private void UpdateXLeft(double x)
        {
            // Strict x > 0 and x <= the right line, so the left line may sit on the right line
            // (width 0); rejected positions leave the line where it was rather than clamping.
            // Handler left = x - Width/2 - StrokeThickness/2, e.g. x 70, handler width 10, stroke
            // 2 gives 64.
            if (x > 0 && x <= this.xRightLine.X1)
            {
                // move handler-box
                Canvas.SetLeft(this.xLeftHandler, x - (this.xLeftHandler.Width / 2) - (this.xLeftLine.StrokeThickness / 2));

                // set new position of line
                this.xLeftLine.X1 = x;
                this.xLeftLine.X2 = x;
                // CalculateDistance reads widthLine.X1 as the left edge, so this assignment keeps
                // the measured width in step with the left line.
                this.widthLine.X1 = x;
            }
        }

        /// <summary>
        /// update xRightLine and its <see cref="Rectangle"/>, only allow movements that are valid
        /// </summary>
        /// <param name="x"> new x value </param>
        private void UpdateXRight(double x)
        {
            // Strictly right of the left line and strictly inside the canvas width, so this line
            // can never be moved onto the left line, although the left line can be moved onto it.
            if (x > this.xLeftLine.X1 && x < this.ProfileCanvas.ActualWidth)
            {
                // move handler-box
                Canvas.SetLeft(this.xRightHandler, x - (this.xRightHandler.Width / 2) - (this.xRightLine.StrokeThickness / 2));

                // set new position of line
                this.xRightLine.X1 = x;
                this.xRightLine.X2 = x;
                // widthLine.X2 is the right end that UpdateWidth uses to centre the width label.
                this.widthLine.X2 = x;
            }
        }

        /// <summary>
        /// update yTopLine, its handler and the background rectangle, only allow movements that are valid
        /// </summary>
        /// <param name="y"> new y value </param>
        private void UpdateYTop(double y)
        {
            // Strictly above the bottom line and below the canvas top; e.g. with the bottom at
            // 270, y 269 is accepted and 270 is rejected.
            if (y < this.yBottomLine.Y1 && y > 0)
            {
                // move handler-box
                Canvas.SetTop(this.yTopHandler, y - (this.yTopHandler.Height / 2) - (this.yTopLine.StrokeThickness / 2));

                // set new position of lines
                this.yTopLine.Y1 = y;
                this.yTopLine.Y2 = y;
                // heightLine.Y1 is the upper end that UpdateHeight uses to centre the height
                // label.
                this.heightLine.Y1 = y;

                // set new height of selected range background
                double height = this.yBottomLine.Y1 - this.yTopLine.Y1;
                // The check above keeps the difference positive, and the guard keeps the rectangle
                // height from ever being negative, which WPF would reject.
                this.background.Height = height >= 0 ? height : 0;
                // The shaded band starts at the top line and grows down to the bottom line.
                Canvas.SetTop(this.background, y);
            }
        }

        /// <summary>
        /// update yBottomLine, its handler and the background rectangle, only allow movements that are valid
        /// </summary>
        /// <param name="y"> new y value </param>
        private void UpdateYBottom(double y)
        {
            // y >= top allows the bottom line to sit on the top line, giving a shaded band and a
            // height of 0.
            if (y >= this.yTopLine.Y1 && y < this.ProfileCanvas.ActualHeight)
            {
                // move handler-box
                Canvas.SetTop(this.yBottomHandler, y - (this.yBottomHandler.Height / 2) - (this.yBottomLine.StrokeThickness / 2));

                // set new position of lines
                this.yBottomLine.Y1 = y;
                this.yBottomLine.Y2 = y;
                // heightLine.Y2 is the lower end used to centre the height label.
                this.heightLine.Y2 = y;

                // set new height of selected range background
                double height = this.yBottomLine.Y1 - this.yTopLine.Y1;
                this.background.Height = height >= 0 ? height : 0;
                // Puts the band's top back on the top line: with top 35 and bottom 270 the height
                // is 235 and the top is 270 - 235 = 35.
                Canvas.SetTop(this.background, y - this.background.Height);
            }
        }

        /// <summary>
        /// update width line and textblock
        /// </summary>
        private void UpdateWidth()
        {
            // The label is measured with FormattedText in the width block's font and centred on
            // widthLine: left = X1 + (X2 - X1)/2 - textWidth/2, e.g. X1 70, X2 330, text 60 wide
            // gives 200 - 30 = 170. The number uses the current UI culture, so decimal separators
            // follow the user's settings.
            string resultText = this.CalculateDistance().ToString(System.Globalization.CultureInfo.CurrentUICulture) + " " + this.UnitString;

            // get size of resulttextblock in pixel by using formatedText with textblock's value, fonttype, fontsixe and foreground
            FormattedText nText = new FormattedText(resultText, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface(this.widthResultTextBlock.FontFamily, this.widthResultTextBlock.FontStyle, this.widthResultTextBlock.FontWeight, this.widthResultTextBlock.FontStretch), this.widthResultTextBlock.FontSize, Brushes.Blue);

            // textblock has no get-size function (needs to be loaded into visual tree), therefore this method will be used to predict the size of the result textblocks
            Size textSize = new Size(nText.Width, nText.Height);

            // set new text on width result textblock
            this.widthResultTextBlock.Text = resultText;

            // set position of width result textblock
            Canvas.SetLeft(this.widthResultTextBlock, this.widthLine.X1 + ((this.widthLine.X2 - this.widthLine.X1) / 2) - (textSize.Width / 2));
        }

        /// <summary>
        /// update height line and textblock
        /// </summary>
        private void UpdateHeight()
        {
            // Uses the width block's font to measure the text, then centres vertically with the
            // text width, because the height block is rotated 90 degrees about its top-left corner
            // so its width runs downward: with Y1 35, Y2 270 and text 60 wide the top is 152.5 -
            // 30 = 122.5.
            string resultText = this.CalculateHeight().ToString(System.Globalization.CultureInfo.CurrentUICulture) + " " + this.UnitString;

            // get size of resulttextblock in pixel by using formatedText with textblock's value, fonttype, fontsixe and foreground
            FormattedText nText = new FormattedText(resultText, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface(this.widthResultTextBlock.FontFamily, this.widthResultTextBlock.FontStyle, this.widthResultTextBlock.FontWeight, this.widthResultTextBlock.FontStretch), this.widthResultTextBlock.FontSize, Brushes.Blue);

            // textblock has no get-size function (needs to be loaded into visual tree), therefore this method will be used to predict the size of the result textblocks
            Size textSize = new Size(nText.Width, nText.Height);

            // set new text on height result textblock
            this.heightResultTextBlock.Text = resultText;

            // set position of height result textblock
            Canvas.SetTop(this.heightResultTextBlock, this.heightLine.Y1 + ((this.heightLine.Y2 - this.heightLine.Y1) / 2) - (textSize.Width / 2));
        }
        #endregion

        #region calcualte functions
        /// <summary>
        /// calculates width
        /// </summary>
        /// <returns>width of selected range</returns>
        private double CalculateDistance()
        {
            // Length = |Position2 - Position1| × SizeX gives the full profile length in the tool
            // unit; the selected part is that length × (right x - left x) / canvas width, then
            // converted from ToolUnit to Unit. E.g. |v| 100, SizeX 0.5, lines at 70 and 330 on a
            // 400 px canvas: 50 × 260/400 = 32.5 before conversion.
            if (this.SelectedMeasurementTool == null || this.SelectedMeasurementTool.GetType() != typeof(ProfileMeasurementTool))
            {
                // Returns 0 with no profile tool, which UpdateWidth then shows as "0" plus the
                // unit text.
                return 0;
            }

            // calculate length of measurement in px
            Vector3D v = ((ProfileMeasurementTool)this.SelectedMeasurementTool).Position2 - ((ProfileMeasurementTool)this.SelectedMeasurementTool).Position1;

            // convert px to tool-unit
            double length = v.Length * this.TopoViewModel.SizeX;

            // calculate length of selected range in px
            double xDiff = this.xRightLine.X1 - this.widthLine.X1;

            // calculate length of selected range in tool-unit
            double xProfile = length * (xDiff / this.ProfileCanvas.ActualWidth);

            // convert tool-unit to current unit
            double xProfileInUnit = TopoUnitsConverter.ConvertResult(xProfile, this.ToolUnit, this.Unit);

            // Not rounded; UpdateWidth and the Position change cases print the full double.
            return xProfileInUnit;
        }

        /// <summary>
        /// calculate height of selected range in tool-unit
        /// </summary>
        /// <returns>height of selected range</returns>
        private double CalculateHeight()
        {
            // calculate y-top and y-bottom percent of 255(max value of z-axis (heightmap))
            double yTopProfile = this.yTopLine.Y1 / this.ProfileCanvas.ActualHeight * 255 * this.TopoViewModel.UnitScalingZ;
            // Both y values are scaled the same way, so the result is (bottom - top) / canvas
            // height × 255 × UnitScalingZ, e.g. top 35, bottom 270, height 300, scaling 1 gives
            // 235/300 × 255 = 199.75. Canvas y grows downward and the Update methods keep the
            // bottom at or below the top, so the result is not negative.
            double yBottomProfile = this.yBottomLine.Y1 / this.ProfileCanvas.ActualHeight * 255 * this.TopoViewModel.UnitScalingZ;

            // calculate difference
            double yProfile = yBottomProfile - yTopProfile;

            // Unlike the width, this value is not passed through TopoUnitsConverter, so Unit and
            // ToolUnit do not change it.
            return yProfile;
        }

        /// <summary>
        /// move lines and handlers to the positions stored in the selected profile result
        /// </summary>
        private void DrawSelectedMeasurement()
        {
            // Runs from the SelectedProfile change case, so it uses the profile stored in the same
            // tool that raised the event.
            if (this.SelectedMeasurementTool.GetType() != typeof(ProfileMeasurementTool))
            {
                return;
            }

            // Its stored positions are canvas pixels from the time the result was added, as
            // written by OnAddMeasurementClick.
            TopoProfileResult selectedProfile = ((ProfileMeasurementTool)this.SelectedMeasurementTool).SelectedProfile;

            // set positions of lines and handlers
            this.UpdateXLeft(selectedProfile.LeftHandler.X);
            // Each Update checks against the other line's current position, so the left line is
            // set again after the right one: with lines at 70 and 330, a stored pair 350 and 380
            // rejects 350 first and accepts it once the right line is at 380.
            this.UpdateXRight(selectedProfile.RightHandler.X);
            this.UpdateXLeft(selectedProfile.LeftHandler.X);
            // The same applies vertically: a stored top below the current bottom line is
            // rejected first and accepted once the bottom line has moved.
            this.UpdateYTop(selectedProfile.TopHandler);
            this.UpdateYBottom(selectedProfile.BottomHandler);
            this.UpdateYTop(selectedProfile.TopHandler);

            // update results
            this.UpdateWidth();
            // Labels are recalculated after all four moves so they describe the final positions.
            this.UpdateHeight();
        }

        /// <summary>
        /// calculate height of <see cref="ObservableCollection<double>"/> heightmapProfile and save it in ctontrols grpahics
        /// </summary>
        /// <param name="heightMapProfile">heightMapProfile to be drawn</param>
        private void UpdateProfile(ObservableCollection<double> heightMapProfile)
        {
            // Here height holds the canvas width and width holds the canvas height; x positions
            // scale by the first and y by the second.
            double height = this.ProfileCanvas.ActualWidth;
            double width = this.ProfileCanvas.ActualHeight;

            // define path for drawing, set start and end-point and for-loop to move on canvas
            PathGeometry heightMapProfileData = new PathGeometry();

            // Sample count sets the x step of canvas width / count.
            int xResolution = heightMapProfile.Count;

            // The figure starts at the bottom-left corner of the canvas.
            Point p = new Point(0, this.ProfileCanvas.ActualHeight);
            // A value of 1 maps to the canvas top and 0 to the bottom, e.g. value 0.4 on a 300 px
            // canvas gives y = 300 - 120 = 180; values outside 0 to 1 are drawn off the canvas.
            Point prev = new Point(0, width - (heightMapProfile[0] * width));

            var pathFigure = new PathFigure();

            pathFigure.StartPoint = p;

            // Not stroked, so no vertical edge is drawn from the corner up to the first sample,
            // but a filled path style still encloses the area under the curve.
            pathFigure.Segments.Add(new LineSegment(prev, false));

            // Starts at 1 because sample 0 was placed above at x 0.
            for (int x = 1; x < xResolution; x++)
            {
                // Sample x lands at x × canvas width / count, e.g. sample 100 of 200 on a 400 px
                // canvas at x 200, and the last sample at 398, not at the right edge.
                Point now = new Point(x * height / xResolution, width - (heightMapProfile[x] * width));

                pathFigure.Segments.Add(new LineSegment(now, true));
            }

            // Drops straight down from the last sample to the bottom edge, which closes the shape
            // for a filled style.
            Point next = new Point((xResolution - 1) * height / xResolution, this.ProfileCanvas.ActualHeight);

            // Not stroked, so the closing edge is not drawn as part of the outline.
            pathFigure.Segments.Add(new LineSegment(next, false));

            heightMapProfileData.Figures.Add(pathFigure);

            // Replaces any earlier geometry; sizes are taken at call time, so the drawing matches
            // the canvas size when the profile was last set.
            this.ProfilePath.Data = heightMapProfileData;
        }
        #endregion

        #region initFunctions
        /// <summary>
        /// init grapshic elements for drawing to Canvas
        /// </summary>
        private void InitializeDistanceMeasurementLines()
        {
            // return if something is not initialized due to styles or any other
            if (this.MeasurementHandlerStyle == null || this.YHandlerStyle == null || this.MeasurementBackgroundStyle == null || this.MeasurementVerticalLineStyle == null || this.MeasurementHorizontalLineStyle == null || this.MeasurementHorizontalLineStyle == null)
            {
                // Returning here creates no measurement elements; MeasurementDistanceLineStyle and
                // TextBlockStyle are not checked, and a null Style just leaves those elements with
                // default looks.
                return;
            }

            // make first look nicer by initializing values
            this.xLeftHandler = new Rectangle { Name = "xLeftHandler", Style = this.MeasurementHandlerStyle };
            // The Name values are the strings OnMouseMove compares to find which line to move.
            this.xRightHandler = new Rectangle { Name = "xRightHandler", Style = this.MeasurementHandlerStyle };
            this.yTopHandler = new Rectangle { Name = "yTopHandler", Style = this.YHandlerStyle };
            // Both y handlers share YHandlerStyle and get their size from it.
            this.yBottomHandler = new Rectangle { Name = "yBottomHandler", Style = this.YHandlerStyle };

            // Vertical lines span the full canvas height at their start x.
            this.xLeftLine = new Line { Name = "xLeftLine", Style = this.MeasurementVerticalLineStyle, X1 = this.InitXLeft, X2 = this.InitXLeft, Y1 = 0, Y2 = this.ProfileCanvas.ActualHeight };
            this.xRightLine = new Line { Name = "xRightLine", Style = this.MeasurementVerticalLineStyle, X1 = this.InitXRight, X2 = this.InitXRight, Y1 = 0, Y2 = this.ProfileCanvas.ActualHeight };
            // Horizontal lines span the full canvas width at their start y.
            this.yBottomLine = new Line { Name = "yBottomLine", Style = this.MeasurementHorizontalLineStyle, X1 = 0, X2 = this.ProfileCanvas.ActualWidth, Y1 = this.InitYBottom, Y2 = this.InitYBottom };
            this.yTopLine = new Line { Name = "yTopLine", Style = this.MeasurementHorizontalLineStyle, X1 = 0, X2 = this.ProfileCanvas.ActualWidth, Y1 = this.InitYTop, Y2 = this.InitYTop };

            // The band spans the full width; its height and top are set by UpdateYTop and
            // UpdateYBottom.
            this.background = new Rectangle { Style = this.MeasurementBackgroundStyle, Width = this.ProfileCanvas.ActualWidth };

            // place handlers and background on their first position
            Canvas.SetLeft(this.background, 0);
            // The y handlers sit just left of the canvas at x = -Width, using the Width from the
            // handler style; an unset Width is NaN.
            Canvas.SetLeft(this.yTopHandler, 0 - this.yTopHandler.Width);
            Canvas.SetLeft(this.yBottomHandler, 0 - this.yBottomHandler.Width);

            // Provisional top positions; UpdateYTop and UpdateYBottom below recentre the handlers
            // on their lines.
            Canvas.SetTop(this.yTopHandler, this.InitYTop - this.yTopHandler.Height + (this.yTopLine.StrokeThickness / 2));
            Canvas.SetTop(this.yBottomHandler, this.InitYBottom - this.yBottomHandler.Height + (this.yBottomLine.StrokeThickness / 2));

            // The x handlers sit just above the canvas top at y = -Height and only move sideways
            // afterwards.
            Canvas.SetTop(this.xLeftHandler, 0 - this.xLeftHandler.Height);
            Canvas.SetTop(this.xRightHandler, 0 - this.xRightHandler.Height);

            // init textblocks and lines for resuts
            this.widthLine = new Line { Name = "widthLine", Style = this.MeasurementDistanceLineStyle, Y1 = this.ProfileCanvas.ActualHeight - 10, Y2 = this.ProfileCanvas.ActualHeight - 10 };
            // The width label's horizontal position is set by UpdateWidth from widthLine's ends.
            this.widthResultTextBlock = new TextBlock { Style = this.TextBlockStyle };

            // The width label sits 25 px above widthLine, which runs 10 px above the canvas
            // bottom.
            Canvas.SetTop(this.widthResultTextBlock, this.widthLine.Y1 - 25);

            // heightLine runs 10 px inside the right edge; its Y1 and Y2 are set by the y Update
            // calls.
            this.heightLine = new Line { Name = "heightLine", Style = this.MeasurementDistanceLineStyle, X1 = this.ProfileCanvas.ActualWidth - 10, X2 = this.ProfileCanvas.ActualWidth - 10 };
            // Rotated 90 degrees about its top-left corner so the height text reads downward along
            // heightLine.
            this.heightResultTextBlock = new TextBlock { Style = this.TextBlockStyle, RenderTransform = new RotateTransform(90) };

            // The height label's top is set by UpdateHeight from heightLine's ends.
            Canvas.SetLeft(this.heightResultTextBlock, this.ProfileCanvas.ActualWidth - 25);

            // add all elements
            this.MeasurementCanvas.Children.Add(this.xLeftLine);
            // Children added later draw above the earlier ones and win the hit test in
            // OnMouseLeftButtonDown.
            this.MeasurementCanvas.Children.Add(this.xRightLine);
            this.MeasurementCanvas.Children.Add(this.yBottomLine);
            this.MeasurementCanvas.Children.Add(this.yTopLine);
            // The band is added after the four range lines, so inside the shaded range it lies
            // above them for drawing and hit testing.
            this.MeasurementCanvas.Children.Add(this.background);
            // Handlers are added after the lines and the band, so they lie above both where they
            // overlap.
            this.MeasurementCanvas.Children.Add(this.xRightHandler);
            this.MeasurementCanvas.Children.Add(this.xLeftHandler);
            this.MeasurementCanvas.Children.Add(this.yTopHandler);
            this.MeasurementCanvas.Children.Add(this.yBottomHandler);
            // widthLine and the labels are added last and draw above everything else in the
            // overlay.
            this.MeasurementCanvas.Children.Add(this.widthLine);
            this.MeasurementCanvas.Children.Add(this.widthResultTextBlock);
            this.MeasurementCanvas.Children.Add(this.heightLine);
            this.MeasurementCanvas.Children.Add(this.heightResultTextBlock);

            // update all elements to get new poisitions displayed and results
            this.UpdateXLeft(this.InitXLeft);
            // The Update calls centre the handlers, size the band and set the ends of widthLine
            // and heightLine, which the initializers leave unset; with the defaults 70 < 330 and
            // 35 < 270 every call is accepted, and start values that break the ordering are
            // rejected and leave those parts in their provisional places.
            this.UpdateXRight(this.InitXRight);
            this.UpdateYTop(this.InitYTop);
            this.UpdateYBottom(this.InitYBottom);
            // Fills the width and height labels for the starting lines; with no tool selected
            // CalculateDistance returns 0.
            this.UpdateWidth();
            this.UpdateHeight();
        }

        /// <summary>
        /// draw background lines to control with a style of <see cref="Style"/>
        /// </summary>
        private void DrawBackgroundlines()
        {
            // Both grid styles are needed, since every line takes one of them.
            if (this.LineElementNormalStyle == null || this.LineElementDimensionStyle == null)
            {
                return;
            }

            // Lines every 20 px from 20 while below width - 10, e.g. a 400 px canvas gets lines at
            // 20 up to 380.
            for (int i = 20; i < this.ProfileCanvas.ActualWidth - 10; i += 20)
            {
                // set style
                Style style = this.LineElementNormalStyle;

                // Every fifth line, at multiples of 100 px, gets the dimension style.
                if (i % 100 == 0)
                {
                    style = this.LineElementDimensionStyle;
                }

                Line line = new Line();
                line.Style = style;
                line.X1 = i;
                line.Y1 = 0;
                line.X2 = i;
                // Lines end at 300 px whatever the canvas height is.
                line.Y2 = 300;

                // add Line to Canvas
                this.ProfileCanvas.Children.Add(line);
            }
        }
        #endregion
    }
}
