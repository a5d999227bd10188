/*
 * Shows a small arrow in arrowPath whose geometry follows the Direction dependency property.
 * DirectionChanged maps each of the four directions to a fixed triangle path and clears the
 * geometry for any other value; the constructor calls it once directly so the default Left arrow
 * appears. ArrowColor is only stored here and has no change callback.
 */
using System.Windows;
using System.Windows.Media;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Repeat button showing a direction arrow.
    /// </summary>
    public partial class RepeatButtonControl
    {
        /// <summary>
        /// Direction.
        /// </summary>
        public static readonly DependencyProperty DirectionProperty = DependencyProperty.Register(
            nameof(Direction),
            typeof(Direction),
            typeof(RepeatButtonControl),
            new UIPropertyMetadata(Direction.Left, DirectionChanged));

        /// <summary>
        /// ArrowColor.
        /// </summary>
        public static readonly DependencyProperty ArrowColorProperty
            = DependencyProperty.Register(
                nameof(ArrowColor),
                typeof(SolidColorBrush),
                typeof(RepeatButtonControl),
                new UIPropertyMetadata(SystemColors.WindowTextBrush));

        /// <summary>
        /// Gets or sets the Shown Direction.
        /// </summary>
        public Direction Direction
        {
            get
            {
                return (Direction)this.GetValue(DirectionProperty);
            }

            set
            {
                // The callback runs only on a change; the constructor draws the default Left arrow.
                this.SetValue(DirectionProperty, value);
            }
        }

        /// <summary>
        /// Direction Changed.
        /// </summary>
        /// <param name="d">Control.</param>
        /// <param name="e">EventArgs.</param>
        private static void DirectionChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            // The callback reads ba.Direction rather than e.NewValue, so it can be called with
            // default event arguments.
            var ba = d as RepeatButtonControl;
            if (ba == null)
            {
                return;
            }

            // Each string is WPF path markup for a closed triangle in a 4-by-8 or 8-by-4 box with
            // its tip toward the named side; for Left the tip is at (0, 4).
            GeometryConverter geometryConverter = new GeometryConverter();
            if (ba.Direction == Direction.Left)
            {
                ba.arrowPath.Data =
                    geometryConverter.ConvertFromString("M 4 0 L 4 8 L 0 4 Z") as Geometry;
            }
            else if (ba.Direction == Direction.Right)
            {
                ba.arrowPath.Data =
                    geometryConverter.ConvertFromString("M 0 0 L 4 4 L 0 8 Z") as Geometry;
            }
            else if (ba.Direction == Direction.Up)
            {
                ba.arrowPath.Data =
                    geometryConverter.ConvertFromString("M 0 4 L 4 0 L 8 4 Z") as Geometry;
            }
            else if (ba.Direction == Direction.Down)
            {
                ba.arrowPath.Data =
                    geometryConverter.ConvertFromString("M 0 0 L 4 4 L 8 0 Z") as Geometry;
            }
            else
            {
                // Any value other than the four directions leaves the arrow without geometry, so
                // nothing is drawn.
                ba.arrowPath.Data = null;
            }

            return;
        }

        /// <summary>
        /// Gets or sets the ArrowColor.
        /// </summary>
        public SolidColorBrush ArrowColor
        {
            get
            {
                // The cast matches the registered type, so only a SolidColorBrush can be stored in
                // this property.
                return (SolidColorBrush)this.GetValue(ArrowColorProperty);
            }

            set
            {
                this.SetValue(ArrowColorProperty, value);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RepeatButtonControl"/> class.
        /// </summary>
        public RepeatButtonControl()
        {
            this.InitializeComponent();
            // Runs after InitializeComponent because arrowPath must exist; e is never read, so
            // default arguments are enough.
            DirectionChanged(this, default(DependencyPropertyChangedEventArgs));
        }
    }
}
