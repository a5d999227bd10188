/*
 * Draws a profile cut line with two draggable handles over the top-view image and keeps them in
 * two-way sync with the selected ProfileMeasurementTool's Position1 and Position2. When
 * SelectedMeasurementTool changes, the canvas is rebuilt and the control subscribes to the tool's
 * PropertyChanged. From then on, model changes move handles through UpdatePosition, while mouse
 * drags move handles and write new positions back to the tool. CoordinateToUV and the inverse math
 * in OnMouseMove convert between canvas pixels and model X/Y. In model space the image is centred
 * on the origin, its width spans one unit and Y points up. The _lookUpdateFromPosition flag stops
 * a drag's own writes from echoing back into UpdatePosition.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;

using CyriTix.ViewModels;

namespace CyriTix.Controls
{
    /// <summary>
    /// Interaction logic for TopoTopViewControl.xaml
    /// </summary>
    public partial class TopoTopViewControl
    {
        #region public fields
        /// <summary>
        /// Styles applied to the default ellipse handlers and to the cut line when
        /// AddCutplaneHandlers builds them; changing these later does not restyle shapes already on
        /// the canvas.
        /// </summary>
        public static readonly DependencyProperty HandlerStyleProperty = DependencyProperty.Register(nameof(HandlerStyle), typeof(Style), typeof(TopoTopViewControl));
        public static readonly DependencyProperty LineStyleProperty = DependencyProperty.Register(nameof(LineStyle), typeof(Style), typeof(TopoTopViewControl));

        /// <summary>
        /// Optional handler shapes supplied by the caller. They replace the ellipses only when both
        /// are set, and they are renamed and placed directly on TopViewCanvas.
        /// </summary>
        public static readonly DependencyProperty Handler1ShapeProperty = DependencyProperty.Register(nameof(Handler1Shape), typeof(Shape), typeof(TopoTopViewControl));
        public static readonly DependencyProperty Handler2ShapeProperty = DependencyProperty.Register(nameof(Handler2Shape), typeof(Shape), typeof(TopoTopViewControl));

        /// <summary>
        /// Changing this rebuilds the canvas through OnSelectedMeasurementToolChanged.
        /// </summary>
        public static readonly DependencyProperty SelectedMeasurementToolProperty = DependencyProperty.Register(nameof(SelectedMeasurementTool), typeof(TopoMeasurementTool), typeof(TopoTopViewControl), new PropertyMetadata(null, OnSelectedMeasurementToolChanged));
        public static readonly DependencyProperty TopoViewModelProperty = DependencyProperty.Register(nameof(TopoViewModel), typeof(TopoViewModel), typeof(TopoTopViewControl));
        #endregion

        #region private fields
        /// <summary>
        /// Shape under the cursor at left-button down, cleared on release; OnMouseMove drags only
        /// while this is non-null.
        /// </summary>
        private Shape _selectedShape = null;
        /// <summary>
        /// Line from handler 1 to handler 2, created in AddCutplaneHandlers and afterwards only
        /// moved one endpoint at a time.
        /// </summary>
        private Line _cutplaneLine;
        /// <summary>
        /// True while OnMouseMove writes positions to the tool, so the resulting PropertyChanged
        /// does not reposition the handler being dragged.
        /// </summary>
        private bool _lookUpdateFromPosition;
        #endregion

        #region constructors
        public TopoTopViewControl()
        {
            InitializeComponent();

            // The mouse handlers are attached to the whole control, but hit-testing and
            // coordinates are taken relative to TopViewCanvas.
            MouseLeftButtonDown += OnMouseLeftButtonDown;
            MouseLeftButtonUp += OnMouseLeftButtonUp;
            MouseMove += OnMouseMove;

            _lookUpdateFromPosition = false;
        }
        #endregion

        #region public properties
        public Style HandlerStyle
        {
            get { return (Style)GetValue(HandlerStyleProperty); }
            set { SetValue(HandlerStyleProperty, value); }
        }

        public Style LineStyle
        {
            get { return (Style)GetValue(LineStyleProperty); }
            set { SetValue(LineStyleProperty, value); }
        }

        public Shape Handler1Shape
        {
            get { return (Shape)GetValue(Handler1ShapeProperty); }
            set { SetValue(Handler1ShapeProperty, value); }
        }

        public Shape Handler2Shape
        {
            get { return (Shape)GetValue(Handler2ShapeProperty); }
            set { SetValue(Handler2ShapeProperty, value); }
        }

        public TopoMeasurementTool SelectedMeasurementTool
        {
            get { return (TopoMeasurementTool)GetValue(SelectedMeasurementToolProperty); }
            set { SetValue(SelectedMeasurementToolProperty, value); }
        }

        public TopoViewModel TopoViewModel
        {
            get { return (TopoViewModel)GetValue(TopoViewModelProperty); }
            set { SetValue(TopoViewModelProperty, value); }
        }
        #endregion

        #region events
        /// <summary>
        /// Unsubscribes from the old profile tool first, so a replaced tool no longer moves
        /// handlers on this control.
        /// </summary>
        private static void OnSelectedMeasurementToolChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as TopoTopViewControl;
            if (control == null) return;

            var oldProfileMeasurementTool = e.OldValue as ProfileMeasurementTool;
            if (oldProfileMeasurementTool != null)
            {
                oldProfileMeasurementTool.PropertyChanged -= control.OnSelectedMeasurementToolPropertyChanged;
            }

            var newTool = control.SelectedMeasurementTool;
            // Uses an exact type comparison, so null or any subclass of ProfileMeasurementTool
            // hides the canvas; its old children are kept, only hidden.
            if (newTool == null || newTool.GetType() != typeof(ProfileMeasurementTool))
            {
                control.TopViewCanvas.Visibility = Visibility.Hidden;
                return;
            }

            var profileMeasurementTool = (ProfileMeasurementTool)newTool;

            control.TopViewCanvas.Visibility = Visibility.Visible;
            // Clearing first avoids duplicate lines and handlers. It also detaches a reused
            // Handler1Shape or Handler2Shape, since a WPF element can have only one parent.
            control.TopViewCanvas.Children.Clear();

            var position1 = profileMeasurementTool.Position1;
            var position2 = profileMeasurementTool.Position2;

            control.AddCutplaneHandlers(position1, position2);

            // Subscribing after the handlers exist means every later Position1 or Position2 change
            // finds them in UpdatePosition.
            profileMeasurementTool.PropertyChanged += control.OnSelectedMeasurementToolPropertyChanged;
        }

        /// <summary>
        /// Routes Position1 and Position2 changes to the matching handler; all other property names
        /// are ignored.
        /// </summary>
        private void OnSelectedMeasurementToolPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (sender is ProfileMeasurementTool == false)
            {
                return;
            }

            var profileMeasurementTool = sender as ProfileMeasurementTool;
            switch (e.PropertyName)
            {
                case nameof(profileMeasurementTool.Position1):
                    UpdatePosition(profileMeasurementTool.Position1, "1");
                    break;

                case nameof(profileMeasurementTool.Position2):
                    UpdatePosition(profileMeasurementTool.Position2, "2");
                    break;
            }
        }

        /// <summary>
        /// Hit-tests the canvas at the click point. The topmost Shape there, whether handler or cut
        /// line, becomes the drag target, and a hit on anything that is not a Shape gives null.
        /// </summary>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs eventArgs)
        {
            var mousePosition = eventArgs.GetPosition(TopViewCanvas);
            var tempHitTest = System.Windows.Media.VisualTreeHelper.HitTest(TopViewCanvas, mousePosition);
            if (tempHitTest == null) return;

            _selectedShape = tempHitTest.VisualHit as Shape;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs eventArgs)
        {
            _selectedShape = null;
        }

        /// <summary>
        /// Drags the selected shape so its centre follows the cursor, then converts the cursor to
        /// model coordinates and writes them to the matching tool position, keeping the old Z.
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs eventArgs)
        {
            if (eventArgs.LeftButton != MouseButtonState.Pressed)
            {
                _selectedShape = null;
            }

            if (_selectedShape == null || SelectedMeasurementTool == null || SelectedMeasurementTool.GetType() != typeof(ProfileMeasurementTool))
            {
                return;
            }

            _lookUpdateFromPosition = true;

            var mousePosition = eventArgs.GetPosition(TopViewCanvas);
            var x = mousePosition.X;
            var y = mousePosition.Y;

            var left = x - _selectedShape.Width / 2;
            var top = y - _selectedShape.Height / 2;

            Canvas.SetLeft(_selectedShape, left);
            Canvas.SetTop(_selectedShape, top);

            // Inverse of CoordinateToUV. With a 200x100 image, cursor (150, 30) gives u = 150/200
            // - 0.5 = 0.25 and v = (0.5 - 30/100) * 0.5 = 0.1. Here height holds the
            // height-to-width ratio, not a pixel height.
            var height = TopViewImage.ActualHeight / TopViewImage.ActualWidth;
            var width = TopViewImage.ActualWidth;
            var actualHeight = TopViewImage.ActualHeight;

            var u = (x / width - 0.5) * 1.0;
            var v = (0.5 - y / actualHeight) * height;


            // Only shapes named Position1 or Position2 update the tool; any other dragged shape is
            // just moved on the canvas.
            if (_selectedShape.Name == "Position1")
            {
                UpdateCutplaneLine(x, y, "Position1");
                var oldPosition = ((ProfileMeasurementTool)SelectedMeasurementTool).Position1;
                var z = oldPosition.Z;
                ((ProfileMeasurementTool)SelectedMeasurementTool).Position1 = new Point3D(u, v, z);
            }
            else if (_selectedShape.Name == "Position2")
            {
                UpdateCutplaneLine(x, y, "Position2");
                var z = ((ProfileMeasurementTool)SelectedMeasurementTool).Position2.Z;
                ((ProfileMeasurementTool)SelectedMeasurementTool).Position2 = new Point3D(u, v, z);
            }

            // Reset only after both the line and the tool are updated, so later model-driven
            // changes move the handlers again.
            _lookUpdateFromPosition = false;
        }
        #endregion

        #region logic
        /// <summary>
        /// Builds the cut line and both handlers from the tool's X and Y; if the image has no size
        /// yet, CoordinateToUV maps both points to (0, 0).
        /// </summary>
        private void AddCutplaneHandlers(Point3D position1, Point3D position2)
        {
            var p1 = CoordinateToUV(position1.X, position1.Y);
            var p2 = CoordinateToUV(position2.X, position2.Y);

            _cutplaneLine = new Line
            {
                Name = "CutplaneLine",
                X1 = p1.X,
                Y1 = p1.Y,
                X2 = p2.X,
                Y2 = p2.Y,
                Style = LineStyle,
                Visibility = Visibility.Visible
            };


            TopViewCanvas.Children.Add(_cutplaneLine);

            // Both custom shapes are needed; if either one is missing, default ellipses are used
            // for both handlers.
            if(Handler1Shape == null || Handler2Shape == null)
            {
                AddHandler(p1, "Position1");
                AddHandler(p2, "Position2");
            }
            else
            {
                AddHandler(Handler1Shape, p1, "Position1");
                AddHandler(Handler2Shape, p2, "Position2");
            }
            
        }

        /// <summary>
        /// Moves the named handler and the matching line end to a model position. Skipped during a
        /// drag, and when no handler with that name is on the canvas.
        /// </summary>
        private void UpdatePosition(Point3D position, string positionNumber)
        {
            if (_lookUpdateFromPosition) return;

            var positionName = $"Position{positionNumber}";
            var handlerShape = TopViewCanvas.Children.OfType<Shape>().FirstOrDefault(r => r.Name == positionName);
            if (handlerShape == null) return;

            var pUV = CoordinateToUV(position.X, position.Y);
            var left = pUV.X - handlerShape.Width / 2;
            var top = pUV.Y - handlerShape.Height / 2;
            Canvas.SetLeft(handlerShape, left);
            Canvas.SetTop(handlerShape, top);

            UpdateCutplaneLine(pUV.X, pUV.Y, positionName);
        }

        /// <summary>
        /// Relies on _cutplaneLine existing; it always does whenever a handler does, since
        /// AddCutplaneHandlers adds them together. Any name other than Position1 or Position2
        /// changes nothing.
        /// </summary>
        private void UpdateCutplaneLine(double x, double y, string positionName)
        {
            if (positionName == "Position1")
            {
                _cutplaneLine.X1 = x;
                _cutplaneLine.Y1 = y;
            }
            else if (positionName == "Position2")
            {
                _cutplaneLine.X2 = x;
                _cutplaneLine.Y2 = y;
            }
        }

        private void AddHandler(Point position, string positionName)
        {
            var handler = new Ellipse
            {
                Name = positionName,
                Style = HandlerStyle
            };
            
            // Centres the ellipse on the point by offsetting it by half its Width and Height.
            Canvas.SetLeft(handler, position.X - handler.Width / 2);
            Canvas.SetTop(handler, position.Y - handler.Height / 2);
            TopViewCanvas.Children.Add(handler);
        }

        private void AddHandler(Shape shape, Point position, string positionName)
        {
            shape.Name = positionName;
            // Offsets by half the shape's Width and Height, as UpdatePosition does, so the shape
            // is centred on the point.
            Canvas.SetLeft(shape, position.X - shape.Width / 2);
            Canvas.SetTop(shape, position.Y - shape.Height / 2);
            TopViewCanvas.Children.Add(shape);
        }

        /// <summary>
        /// Maps model X/Y to canvas pixels, with the image width spanning one unit centred on 0 and
        /// Y pointing up. With a 200x100 image, (0, 0) maps to (100, 50) and (0.25, 0.1) maps to
        /// (150, 50 - 0.1 * 200 = 30).
        /// </summary>
        private Point CoordinateToUV(double x, double y)
        {
            // Before layout the image has zero size, so (0, 0) is returned instead of the NaN or
            // infinite values the divisions below would give.
            if (TopViewImage == null || TopViewImage.ActualHeight == 0 || TopViewImage.ActualWidth == 0)
                return new Point(0, 0);

            var heightFactor = TopViewImage.ActualHeight / TopViewImage.ActualWidth;
            var width = TopViewImage.ActualWidth;
            var height = TopViewImage.ActualHeight;

            var u = (x + 0.5) * width;
            var v = height - (y + 0.5 * heightFactor) * height / heightFactor;

            return new Point(u, v);
        }
        #endregion
    }
}
