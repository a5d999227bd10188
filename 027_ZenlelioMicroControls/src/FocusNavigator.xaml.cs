using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Ermöglicht die Bewegung des Focus entlang der Z-Achse.
    /// </summary>
    public partial class FocusNavigator : UserControl
    {
        private Brush buttonBackground;
        private Brush innerButtonFeedbackBrush;
        private Brush outerButtonFeedbackBrush;

        #region Constructors
        /// <summary>
        /// Erstellt ein neues Element vom Typ FocusNavigator.
        /// </summary>
        public FocusNavigator()
        {
            // Hooks every Button that is a direct child of the grid; a button added to the grid in
            // XAML automatically gets press and release handling.
            InitializeComponent();

            // for buttons
            foreach (UIElement e in grid.Children)
            {
                Button bt = e as Button;
                if (bt != null)
                {
                    bt.PreviewMouseUp += new MouseButtonEventHandler(bt_PreviewMouseUp);
                    bt.PreviewMouseDown += new MouseButtonEventHandler(bt_PreviewMouseDown);
                }
            }
            // Kept as the reference brush for resetting the buttons in ShowFeedback; all four
            // buttons are assumed to share b1's background.
            buttonBackground = b1.Background;

            // for thumb
            thumb.DragStarted += new DragStartedEventHandler(thumb_DragStarted);
            thumb.DragDelta += new DragDeltaEventHandler(thumb_DragDelta);
            thumb.DragCompleted += new DragCompletedEventHandler(thumb_DragCompleted);
            thumb.PreviewMouseDown += new MouseButtonEventHandler(thumb_PreviewMouseDown);


            // Setup brushes for additional feedback of pressed buttons.
            // Refer to backgrounds and foregrounds resource to choose nearly colors.
            Button dummyButton = new Button();
            // A throwaway button resolves the brush keys "B29" and "B32" through this control's
            // resources, so the feedback colours follow the active theme.
            dummyButton.Resources = this.Resources;
            dummyButton.SetResourceReference(Control.BackgroundProperty, "B29");
            dummyButton.SetResourceReference(Control.ForegroundProperty, "B32");

            innerButtonFeedbackBrush = dummyButton.Background;
            outerButtonFeedbackBrush = dummyButton.Foreground;

            // if resources are not available use fixed colors
            if (innerButtonFeedbackBrush == null) innerButtonFeedbackBrush = Brushes.Blue;
            // Fallback colours when neither key resolves, so feedback never sets a null
            // background.
            if (outerButtonFeedbackBrush == null) outerButtonFeedbackBrush = Brushes.LightBlue;
        }

        void thumb_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.RightButton == MouseButtonState.Pressed)
            {
                // A right click on the thumb toggles IsHighSpeed; it does not start a drag or
                // change Speed.
                IsHighSpeed = !IsHighSpeed;
            }
        }

        void thumb_DragStarted(object sender, DragStartedEventArgs e)
        {

        }

        void thumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // Resetting the margin snaps the thumb back to the centre, and Direction and Speed go
            // to zero so the motor stops when the drag ends.
            thumb.Margin = new Thickness();
            this.Direction = 0.0;
            this.Speed = 0.0;
            this.IsMoving = false;
            this.ShowFeedback();
        }

        void thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Diese Funktion berechnet die aktuelle Motorbewegung anhand 
            // der neuen Position des Slider-Knopfes.
            // Ist enableSnapTo aktiv, wird die mit ausgewählten Werten zwischen
            // 0..0.5 und 0.5..1.0 eingerastet.

            double margin = thumb.Margin.Top + e.VerticalChange;
            // Half of the travel available on each side of the centre; the margin is clamped to
            // plus or minus this value.
            double trackheight = track.ActualHeight - thumb.ActualHeight;
            margin = Math.Min(margin, trackheight);
            margin = Math.Max(margin, -trackheight);

            // Die Richtung ist in diesem Modus immer eindeutig vorgegeben 
            // durch die Verschiebung während der DragDelta-Methode
            // Diese Information benötigen wir, da sich hier Absolut-Werte (0...1) 
            // und das Vorzeichen für die Richtung trennen lassen.
            double newDirection = (margin < 0) ? 1 : -1;
            // Speed ergibt sich wie gewohnt aus der gezogenen Strecke
            double tmp = margin;
            // Math.Max keeps the divisor at least 1, so a collapsed or unmeasured track cannot
            // divide by zero or flip the sign.
            double newSpeed = tmp / Math.Max(1, trackheight);

            // übersetzte Snap-To-Regeln
            if (IsSnapToTickEnabled)
            {
                // snap in mid slowspeed and mid high speed
                newSpeed = (Math.Abs(newSpeed) >= 0.5) ? 1.0 : 0.5;
            }

            // Ob eingerastet wird oder nicht, wir müssen immer den Schieber
            // mitbewegen, damit der Finger nicht die Kontrolle
            // über den visuellen Schieber verliert.
            this.thumb.Margin = new Thickness(this.thumb.Margin.Left, margin, 0, 0);

            // ohne Vorzeichen
            newSpeed = Math.Abs(newSpeed);

            // Comparing first avoids needless writes into two-way bindings; the Direction setter
            // also updates Angle.
            if (this.Direction != newDirection)
            {
                this.Direction = newDirection;
            }

            if (this.Speed != newSpeed)
            {
                this.Speed = newSpeed;
            }

            if (this.IsMoving == false)
            {
                this.IsMoving = true;
            }
            // Anpassen der Buttons an den neuen Wert
            this.ShowFeedback();
        }




        /// <summary>
        /// b2 and b3 show the direction only; b1 and b4 also light up at high speed. Index 0 means
        /// up, index 1 means down.
        /// </summary>
        private void ShowFeedback()
        {
            // for buttons in the center displaying only moving direction but not velocity
            Button[] buttonsDirection = new Button[] { b2, b3 };
            // for buttons in aligned to the top displaying moving direction and velocity
            Button[] buttonsSpeed = new Button[] { b1, b4 };


            int iD = -1;
            if (IsMoving)
            {
                iD = (Direction < 0) ? 1 : 0;

                // With snapping, speed is exactly 0.5 or 1.0, so "greater than 0.5" picks only
                // full speed; without snapping, half travel or more already counts.
                bool snapCondition = (IsSnapToTickEnabled) ? (Speed > 0.5) : (Speed >= 0.5);

                // Apply brushes
                if (iD >= 0 && iD < buttonsDirection.Length)
                {
                    buttonsDirection[iD].Background = innerButtonFeedbackBrush;
                }

                if (iD >= 0 && iD < buttonsSpeed.Length)
                {
                    if (snapCondition)
                    {
                        buttonsSpeed[iD].Background = outerButtonFeedbackBrush;
                    }
                }

            }

            // Reset other buttons to there default normal state
            for (int i = 0; i < buttonsDirection.Length; i++)
            {
                if (i != iD)
                {
                    if (buttonsDirection[i].Background != buttonBackground)
                    {
                        buttonsDirection[i].Background = buttonBackground;
                    }
                }
            }
            for (int i = 0; i < buttonsSpeed.Length; i++)
            {
                // An outer button is also reset when speed falls below 0.5, so after slowing down
                // it no longer shows high speed.
                if (i != iD || this.Speed < 0.5)
                {
                    if (buttonsSpeed[i].Background != buttonBackground)
                    {
                        buttonsSpeed[i].Background = buttonBackground;
                    }
                }
            }
        }
        #endregion

        #region DependencyProperties

        public static readonly DependencyProperty SpeedProperty =
            DependencyProperty.Register("Speed", typeof(double), typeof(FocusNavigator),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public double Speed
        {
            get { return (double)GetValue(SpeedProperty); }
            set { SetValue(SpeedProperty, value); }
        }

        /// <summary>
        /// DirectionProperty DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty DirectionProperty =
            DependencyProperty.Register("Direction", typeof(double), typeof(FocusNavigator),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        /// <summary>
        /// Das Vorzeichen bestimmt die Bewegungsrichtung
        /// </summary>

        public double Direction
        {
            get { return (double)GetValue(DirectionProperty); }
            set
            {
                SetValue(DirectionProperty, value);
                // Angle rotates the thumb 180 degrees for downward motion. Setting Direction
                // through a binding bypasses this setter, so Angle changes only when code assigns
                // Direction.
                Angle = (value < 0) ? 180 : 0;
            }
        }

        public static readonly DependencyProperty AngleProperty =
            DependencyProperty.Register("Angle", typeof(double), typeof(FocusNavigator),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        /// <summary>
        /// Angle.
        /// </summary>
        public double Angle
        {
            get { return (double)GetValue(AngleProperty); }
            set { SetValue(AngleProperty, value); }
        }

        /// <summary>
        /// IsMovingProperty DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty IsMovingProperty =
            DependencyProperty.Register("IsMoving", typeof(bool), typeof(FocusNavigator),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        /// <summary>
        /// Gibt an, ob ein Button gedrückt wird und somit die Achse bewegen
        /// soll.
        /// </summary>
        public bool IsMoving
        {
            get { return (bool)GetValue(IsMovingProperty); }
            set { SetValue(IsMovingProperty, value); }
        }

        /// <summary>
        /// IsHighSpeed DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty IsHighSpeedProperty =
            DependencyProperty.Register("IsHighSpeed", typeof(bool), typeof(FocusNavigator),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        /// <summary>
        /// Wechselt zwischen schnell und langsamer Bewegung (wenn Button gedrückt ist.
        /// </summary>
        public bool IsHighSpeed
        {
            get { return (bool)GetValue(IsHighSpeedProperty); }
            set { SetValue(IsHighSpeedProperty, value); }
        }

        /// <summary>
        /// SnapToTick DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty IsSnapToTickEnabledProperty =
            DependencyProperty.Register("IsSnapToTickEnabled", typeof(bool), typeof(FocusNavigator),
            new UIPropertyMetadata(false));
        /// <summary>
        /// Bestimmt, ob beim Draggen des Schiebers (Thumb) feste Werte eingezogen werden.
        /// 
        /// Beim Classe 1 und Mobile kann der Fokus mit Hilfe des Schiebers in 1/30- oder 1/60-Schritten bewegt werden, so daß
        /// eine genaue Positionierung erreicht wird. Es kann keine '0' eingestellt werden, da dies keine Motorbewegungen auslöst.
        /// Eine Auflösung von weniger als 1/60-Schritten wird im Moment visuell berücksichtigt, jedoch später wie ein Schritt
        /// behandelt (aus Performance-Gründen).
        /// 
        /// Beim CLSM ist die Auflösung nicht gleichmäßig.In der langsamen Geschwindigkeit(bei aktiviertem SnapToTick) wird pro Ab - und Aufwärtsrutschen
        /// jeweils 0.0166 Schritte pro 20 Millisekunden einmal wiederholt, bei der schnellen Geschwindigkeit(bei aktiviertem SnapToTick) wird pro Auf - und
        /// Abwärtsrutschen 0.5 Schritte alle 20 Millisekunden wiederholt.
        ///
        /// Die Information, ob mit SnapToTick gerechnet werden soll, liegt im Navigator vor. Die Lupeneinstellungen im Classe 1 haben eine
        /// andere Abhängigkeit als das CLSM, in dem die Einstellungen der Lupe den Step-Parameter im Navigator verändern. 
        /// </summary>

        public bool IsSnapToTickEnabled
        {
            get { return (bool)GetValue(IsSnapToTickEnabledProperty); }
            set { SetValue(IsSnapToTickEnabledProperty, value); }
        }
        #endregion

        /// <summary>
        /// Verhindert, daß die Hardware/der Motor bewegt wird, wenn das
        /// Control den Fokus verliert.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected void OnLostFocus(object sender, RoutedEventArgs args)
        {
            // Direction is left unchanged; only Speed and IsMoving are reset.
            this.Speed = 0.0;
            this.IsMoving = false;
        }


        /// <summary>
        /// Wird aufgerufen, wenn ein Button gedrückt wird.
        /// </summary>
        /// <param name="sender">Der Button</param>
        private void DoButtonAction(object sender)
        {         
                // The sender must be a Button; the cast throws for anything else. Its name selects
                // the action.
                Button b = (Button)sender;
                String buttonName = b.Name;
                
                double direction = 0.0;
                bool highSpeed = false;
                // validSelection is never cleared, so an unknown button name still applies
                // direction 0 at half speed and sets IsMoving.
                bool validSelection = true;

                switch (buttonName)
                {
                    case "b1":
                        {
                            highSpeed = true;
                            direction = 1.0;
                            break;
                        }
                    case "b2":
                        {
                            highSpeed = false;
                            direction = 1.0;
                            break;
                        }
                    case "b3":
                        {
                            highSpeed = false;
                            direction = -1.0;
                            break;
                        }
                    case "b4":
                        {
                            highSpeed = true;
                            direction = -1.0;
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
                if (validSelection)
                {
                    // Full speed is 1.0 and slow is 0.5, the same values the snapped thumb
                    // produces.
                    double s = (highSpeed == true) ? 1.0 : 0.5;

                    this.Direction = direction;
                    this.Speed = s;
                    this.IsMoving = true;
                }
        }

        void bt_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Preview events are used so the motor starts on press and stops on release, not on
            // the click that follows release.
            DoButtonAction(sender);
        }

        void bt_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Release stops movement but leaves Direction at its last value.
            this.Speed = 0.0;
            this.IsMoving = false;
        }
    }
}
