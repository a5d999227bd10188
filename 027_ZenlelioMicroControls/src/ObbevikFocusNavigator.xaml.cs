/*
 * Turns clicks on a set of named buttons into a movement request exposed as three dependency
 * properties, Angle, Speed and IsMoving, for bindings to read. Click chooses the direction and
 * magnitude from the button's name. Losing focus or the Up handler resets Speed to zero and
 * IsMoving to false.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Interaction logic for ObbevikFocusNavigator.xaml
    /// </summary>
    public partial class ObbevikFocusNavigator : UserControl
    {
        public static readonly DependencyProperty SpeedProperty = DependencyProperty.Register("Speed", typeof(double), typeof(ObbevikFocusNavigator), new UIPropertyMetadata(0.0d));
        public static readonly DependencyProperty AngleProperty = DependencyProperty.Register("Angle", typeof(double), typeof(ObbevikFocusNavigator), new UIPropertyMetadata(0.0d));
        public static readonly DependencyProperty IsMovingProperty = DependencyProperty.Register("IsMoving", typeof(bool), typeof(ObbevikFocusNavigator), new UIPropertyMetadata(false));

        public ObbevikFocusNavigator()
        {
            InitializeComponent();
        }
        public double Speed
        {
            get { return (double)GetValue(SpeedProperty); }
            set { SetValue(SpeedProperty, value); }
        }
        public double Angle
        {
            get { return (double)GetValue(AngleProperty); }
            set { SetValue(AngleProperty, value); }
        }
        public bool IsMoving
        {
            get { return (bool)GetValue(IsMovingProperty); }
            set { SetValue(IsMovingProperty, value); }
        }

        protected void OnLostFocus(object sender, RoutedEventArgs args)
        {
            Speed = 0.0d;
            IsMoving = false;
        }

        /// <summary>
        /// The sender must be a Button, since its Name is the only input. Names ending in "o" give
        /// speed 1.0 and those ending in "i" give 0.5; for example "b180o" yields Angle 180, Speed
        /// 1.0 and IsMoving true.
        /// </summary>
        protected void Click(object sender, RoutedEventArgs args)
        {
            Button b = (Button)sender;
            string name = b.Name;

            double angle = 0.0;
            bool elbow = false;
            bool handled = true;
            switch (name)
            {
                case "b0o":
                    elbow = true;
                    angle = 0.0;
                    break;

                case "b0i":
                    angle = 0.0;
                    break;

                case "b180o":
                    elbow = true;
                    angle = 180.0;
                    break;

                case "b180i":
                    angle = 180.0;
                    break;

                // Any other button name leaves all three properties untouched.
                default:
                    handled = false;
                    break;
            }

            if (handled)
            {
                double magnitude = (elbow) ? 1.0 : 0.5;

                // Angle and Speed are set before IsMoving, so anything reacting to IsMoving
                // turning true already sees the new direction and speed.
                Angle = angle;
                Speed = magnitude;
                IsMoving = true;
            }
        }

        protected void Up(object sender, RoutedEventArgs args)
        {
            Speed = 0.0d;
            IsMoving = false;
        }
    }
}
