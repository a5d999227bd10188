/*
 * Draggable marker for a canvas: it keeps its centre on the Position property by setting
 * Canvas.Left and Canvas.Top, and moves Position from two input paths. Mouse and pen drags come
 * through the template's PART_Thumb DragDelta and DragCompleted events, while touch is tracked
 * directly by capturing the device and applying incremental window-space deltas. Both paths raise
 * the CLR ThumbMoved event and the bubbling ThumbMoved routed event with old and new positions.
 * Double-clicks and one-second touch holds raise ThumbDoubleClicked through a one-shot timer that
 * is marshalled back to the dispatcher. A second timer clears IsActive 1.6 seconds after the last
 * drag step.
 */
namespace CyriTix.Controls
{
    using System;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Threading;

    /// <summary>
    /// Interaction logic for ThumbControl.
    /// </summary>
    public class ThumbControl : ContentControl
    {
        /// <summary>
        /// The is active property
        /// </summary>
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(
            "IsActive",
            typeof(bool),
            typeof(ThumbControl),
            new PropertyMetadata(false));

        /// <summary>
        /// The thumb moved finished event
        /// </summary>
        public static readonly RoutedEvent ThumbMovedFinishedEvent = EventManager.RegisterRoutedEvent(
            "ThumbMovedFinished",
            RoutingStrategy.Bubble,
            typeof(ThumbMovedFinishedEventHandler),
            typeof(ThumbControl));

        /// <summary>
        /// The flag property
        /// </summary>
        public static readonly DependencyProperty FlagProperty = DependencyProperty.Register(
            "Flag",
            typeof(string),
            typeof(ThumbControl),
            new PropertyMetadata(null));

        /// <summary>
        /// The position property
        /// </summary>
        public static readonly DependencyProperty PositionProperty = DependencyProperty.Register(
            "Position",
            typeof(Point),
            typeof(ThumbControl),
            new PropertyMetadata(
                default(Point),
                PositionPropertyChangedCallback));

        /// <summary>
        /// The can be reached property
        /// </summary>
        public static readonly DependencyProperty CanBeReachedProperty = DependencyProperty.Register(
            "CanBeReached",
            typeof(bool),
            typeof(ThumbControl),
            new PropertyMetadata(
                true,
                CanBeReachedPropertyChangedCallback));

        /// <summary>
        /// The thumb moved event
        /// </summary>
        public static readonly RoutedEvent ThumbMovedEvent = EventManager.RegisterRoutedEvent(
            "ThumbMoved",
            RoutingStrategy.Bubble,
            typeof(ThumbMovedEventHandler),
            typeof(ThumbControl));

        /// <summary>
        /// The thumb double clicked event
        /// </summary>
        public static readonly RoutedEvent ThumbDoubleClickedEvent = EventManager.RegisterRoutedEvent(
            "ThumbDoubleClicked",
            RoutingStrategy.Bubble,
            typeof(ThumbDoubleClickedEventHandler),
            typeof(ThumbControl));

        /// <summary>
        /// The thumb
        /// </summary>
        private Thumb thumb;

        /// <summary>
        /// The touch start point
        /// </summary>
        private TouchPoint touchStartPoint;

        /// <summary>
        /// The last touch
        /// </summary>
        private int lastTouch;

        /// <summary>
        /// The last touch point
        /// </summary>
        private TouchPoint lastTouchPoint;

        /// <summary>
        /// The hold timer
        /// </summary>
        private System.Timers.Timer holdTimer;

        /// <summary>
        /// The active timer
        /// </summary>
        private System.Timers.Timer activeTimer;

        /// <summary>
        /// The click position
        /// </summary>
        private Point clickPosition;

        /// <summary>
        /// Creates both timers and hooks layout and raw input handlers; drag handling through the
        /// Thumb is only wired later, in OnApplyTemplate, once the template exists.
        /// </summary>
        public ThumbControl()
        {
            // The hold timer is the long-press threshold started on touch down, and the active
            // timer is how long IsActive stays true after the last drag step; both intervals are
            // in milliseconds.
            this.holdTimer = new System.Timers.Timer(1000);
            this.activeTimer = new System.Timers.Timer(1600);

            // Re-centres the control whenever its size changes, because the Position callback uses
            // ActualWidth and ActualHeight, which may still be zero before the first layout. For
            // example, Position (100, 50) with a new size of 20 by 10 gives Left 90 and Top 45.
            this.SizeChanged += (s, e) =>
            {
                Canvas.SetLeft(this, this.Position.X - (e.NewSize.Width * 0.5));
                Canvas.SetTop(this, this.Position.Y - (e.NewSize.Height * 0.5));
            };
            // With AutoReset off, each Start produces at most one Elapsed, so one touch down
            // yields at most one long-press event.
            this.holdTimer.AutoReset = false;
            this.holdTimer.Elapsed += this.OnHoldTimerElapsed;

            this.activeTimer.AutoReset = false;
            this.activeTimer.Elapsed += this.ActiveTimerElapsed;

            this.IsManipulationEnabled = true;
            // Touch is handled by these three handlers, which capture the touching device and move
            // Position themselves instead of going through the Thumb.
            this.TouchDown += this.OnTouchDown;
            this.TouchMove += this.OnTouchMove;
            this.TouchUp += this.OnTouchUp;
            this.StylusSystemGesture += this.OnStylusSystemGesture;
            // The mouse button handlers do not move anything; they only compare press and release
            // points. Mouse dragging comes from the template Thumb.
            this.MouseLeftButtonDown += this.OnMouseLeftButtonDown;
            this.MouseLeftButtonUp += this.OnMouseLeftButtonUp;
            this.MouseDoubleClick += this.OnMouseDoubleClick;
        }

        /// <summary>
        /// Called when [movement finished].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ThumbMovedFinishedEventArgs"/> instance containing the event data.</param>
        public delegate void ThumbMovedFinishedEventHandler(object sender, ThumbMovedFinishedEventArgs e);

        /// <summary>
        /// Called when [thumb moved].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ThumbMovedEventArgs"/> instance containing the event data.</param>
        public delegate void ThumbMovedEventHandler(object sender, ThumbMovedEventArgs e);

        /// <summary>
        /// Called when [thumb double clicked].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ThumbDoubleClickedEventArgs"/> instance containing the event data.</param>
        public delegate void ThumbDoubleClickedEventHandler(object sender, ThumbDoubleClickedEventArgs e);

        /// <summary>
        /// Called when [thumb moved].
        /// </summary>
        public event ThumbMovedEventHandler ThumbMoved;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is active.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is active; otherwise, <c>false</c>.
        /// </value>
        public bool IsActive
        {
            get
            {
                return (bool)this.GetValue(IsActiveProperty);
            }

            set
            {
                this.SetValue(IsActiveProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the flag.
        /// </summary>
        /// <value>
        /// The flag.
        /// </value>
        public string Flag
        {
            get
            {
                return (string)this.GetValue(FlagProperty);
            }

            set
            {
                this.SetValue(FlagProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the position.
        /// </summary>
        /// <value>
        /// The position.
        /// </value>
        public Point Position
        {
            get
            {
                return (Point)this.GetValue(PositionProperty);
            }

            set
            {
                // Setting Position runs PositionPropertyChangedCallback, which moves the control
                // on its parent Canvas so the point stays at its centre.
                this.SetValue(PositionProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance can be reached.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance can be reached; otherwise, <c>false</c>.
        /// </value>
        public bool CanBeReached
        {
            get
            {
                return (bool)this.GetValue(CanBeReachedProperty);
            }

            set
            {
                this.SetValue(CanBeReachedProperty, value);
            }
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // The template must supply a Thumb named PART_Thumb; if it is missing or not a Thumb,
            // the cast yields null and mouse or pen dragging and the finished event never happen,
            // though touch input still works.
            base.OnApplyTemplate();
            this.thumb = this.GetTemplateChild("PART_Thumb") as Thumb;
            if (this.thumb != null)
            {
                // Handlers are added on every template application; the code never removes them
                // from a previous Thumb.
                this.thumb.DragDelta += this.OnDragDelta;

                this.thumb.DragCompleted += this.OnDragCompleted;
            }
        }

        /// <summary>
        /// Positions the property changed callback.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void PositionPropertyChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Converts the centre point into a top-left Canvas position using the current rendered
            // size; SizeChanged corrects it later if the size was not yet known.
            var control = sender as ThumbControl;
            if (control != null)
            {
                if (e.NewValue != null)
                {
                    var value = (Point)e.NewValue;
                    Canvas.SetLeft(control, value.X - (control.ActualWidth * 0.5));
                    Canvas.SetTop(control, value.Y - (control.ActualHeight * 0.5));
                }
            }
        }

        /// <summary>
        /// Can the be reached property changed callback.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void CanBeReachedPropertyChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var control = sender as ThumbControl;
        }

        /// <summary>
        /// Actives the timer elapsed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Timers.ElapsedEventArgs"/> instance containing the event data.</param>
        private void ActiveTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the dependency
            // property must be written through the Dispatcher. Invoke blocks that timer thread
            // until the UI thread has run the callback.
            this.Dispatcher.Invoke(
                DispatcherPriority.Normal,
                new DispatcherOperationCallback(param =>
                {
                    this.IsActive = false;
                    return null;
                }),
                null);
        }

        /// <summary>
        /// Called when [mouse left button up].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The point is relative to this control, in the same space as clickPosition recorded
            // on button down.
            var point = e.GetPosition(this);

            // A release within 10 units of the press counts as a click rather than a drag, and is
            // marked handled so later handlers on the route that ignore handled events do not see
            // it.
            if ((this.clickPosition - point).Length < 10)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Called when [mouse left button down].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.clickPosition = e.GetPosition(this);
        }

        /// <summary>
        /// Called when [stylus system gesture].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="StylusSystemGestureEventArgs"/> instance containing the event data.</param>
        private void OnStylusSystemGesture(object sender, StylusSystemGestureEventArgs e)
        {
            // Pen taps are marked handled here; pen drags still reach the Thumb.
            if (e.SystemGesture == SystemGesture.Tap)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Called when [touch up].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="TouchEventArgs"/> instance containing the event data.</param>
        private void OnTouchUp(object sender, TouchEventArgs e)
        {
            // Stopping the hold timer first means lifting any finger before one second cancels the
            // pending long-press event.
            this.holdTimer.Stop();

            // touchStartPoint is null when no touch is being tracked, for example after an earlier
            // TouchUp, so stray releases are ignored.
            if (this.touchStartPoint != null)
            {
                // Only the device that the last TouchDown captured is handled; other fingers fall
                // through untouched.
                if (e.TouchDevice.Id == this.touchStartPoint.TouchDevice.Id)
                {
                    // Subtracts the TouchDown timestamp from this event's timestamp and converts
                    // the result to a TimeSpan; it only matters for the 2000 check below.
                    int touchTimespan = e.Timestamp - this.lastTouch;
                    var timeSpan = new TimeSpan(touchTimespan);

                    // lastTouchPoint is set only in OnTouchDown, so the device check compares it
                    // against the device currently being tracked.
                    if (timeSpan.TotalMilliseconds >= 2000 && this.lastTouchPoint.TouchDevice.Id == this.touchStartPoint.TouchDevice.Id)
                    {
                        // This path raises the same double-clicked event as a long press or mouse
                        // double-click, carrying the current Position, and then resets all touch
                        // state so the next TouchDown starts fresh.
                        var args = new ThumbDoubleClickedEventArgs(this.Position);
                        RaiseEvent(args);

                        this.ReleaseTouchCapture(this.touchStartPoint.TouchDevice);
                        this.touchStartPoint = null;
                        e.Handled = true;

                        this.lastTouchPoint = null;
                        this.lastTouch = 0;

                        return;
                    }

                    // Normal release: frees the captured device and clears tracking.
                    // lastTouchPoint and lastTouch stay as they are until the next TouchDown
                    // overwrites them.
                    this.ReleaseTouchCapture(this.touchStartPoint.TouchDevice);
                    this.touchStartPoint = null;
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Called when [touch move].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="TouchEventArgs"/> instance containing the event data.</param>
        private void OnTouchMove(object sender, TouchEventArgs e)
        {
            if (this.touchStartPoint != null)
            {
                if (e.TouchDevice.Id == this.touchStartPoint.TouchDevice.Id)
                {
                    // Points are taken relative to the window rather than this control, because
                    // the control itself moves during the drag and would make control-relative
                    // deltas drift.
                    var window = Window.GetWindow(this);
                    var movePoint = e.GetTouchPoint(window);

                    // lastTouchPoint still holds the TouchDown point, so this is the distance from
                    // where the finger first landed. Once that exceeds 10 units, the pending long
                    // press is cancelled for the rest of the touch.
                    double distance = (this.lastTouchPoint.Position - movePoint.Position).Length;
                    if (distance > 10)
                    {
                        this.holdTimer.Stop();
                    }

                    // The delta is measured from touchStartPoint, which is replaced after every
                    // move, so each event applies only the movement since the previous one. For
                    // example, a previous point (100, 100) and a new point (104, 97) shift
                    // Position by (4, -3).
                    double x = movePoint.Position.X - this.touchStartPoint.Position.X;
                    double y = movePoint.Position.Y - this.touchStartPoint.Position.Y;

                    // The old position is taken before the assignment, because setting Position
                    // immediately repositions the control through its callback.
                    var oldPosition = this.Position;

                    this.Position = new Point(this.Position.X + x, this.Position.Y + y);

                    // Both the CLR event and the routed event are raised inside this check, so
                    // with no CLR subscriber, touch moves raise no ThumbMoved routed event either.
                    // The mouse path in OnDragDelta raises the routed event regardless.
                    if (this.ThumbMoved != null)
                    {
                        var args = new ThumbMovedEventArgs();
                        args.DeltaX = x;
                        args.DeltaY = y;
                        args.OldPosition = oldPosition;
                        args.NewPosition = this.Position;

                        this.ThumbMoved(this, args);
                        this.RaiseEvent(args);
                    }

                    // This becomes the reference for the next move's delta.
                    this.touchStartPoint = movePoint;
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Called when [touch down].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="TouchEventArgs"/> instance containing the event data.</param>
        private void OnTouchDown(object sender, TouchEventArgs e)
        {
            // A new TouchDown always replaces any previously tracked touch, so the most recent
            // finger to land becomes the one that drives the marker.
            var window = Window.GetWindow(this);
            this.touchStartPoint = e.GetTouchPoint(window);
            // Capturing keeps TouchMove and TouchUp coming to this control even when the finger
            // leaves its bounds during a fast drag.
            this.CaptureTouch(this.touchStartPoint.TouchDevice);
            // lastTouchPoint and lastTouch remember where and when this touch began, for the
            // long-press distance check and the duration check in OnTouchUp.
            this.lastTouchPoint = this.touchStartPoint;
            this.lastTouch = e.Timestamp;
            // If the finger stays within 10 units and is not lifted within one second,
            // OnHoldTimerElapsed raises the double-clicked event.
            this.holdTimer.Start();

            e.Handled = true;
        }

        /// <summary>
        /// Called when [drag completed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DragCompletedEventArgs"/> instance containing the event data.</param>
        private void OnDragCompleted(object sender, DragCompletedEventArgs e)
        {
            // Raised only at the end of a Thumb drag; touch drags never raise the finished event.
            // Magnified is left at its default.
            this.RaiseEvent(new ThumbMovedFinishedEventArgs());
        }

        /// <summary>
        /// Called when [hold timer elapsed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Timers.ElapsedEventArgs"/> instance containing the event data.</param>
        private void OnHoldTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Runs on a thread-pool thread, so the event is raised through the Dispatcher. The
            // Position it reports is read on the UI thread at that moment.
            this.Dispatcher.Invoke(
                DispatcherPriority.Normal,
                new DispatcherOperationCallback(param =>
                {
                    var args = new ThumbDoubleClickedEventArgs(this.Position);
                    RaiseEvent(args);

                    return null;
                }),
                null);
        }

        /// <summary>
        /// Called when [mouse double click].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The event carries the marker's centre Position, not the mouse location, and the
            // mouse event is marked handled after it is raised.
            var args = new ThumbDoubleClickedEventArgs(this.Position);
            RaiseEvent(args);

            e.Handled = true;
        }

        /// <summary>
        /// Called when [drag delta].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DragDeltaEventArgs"/> instance containing the event data.</param>
        private void OnDragDelta(object sender, DragDeltaEventArgs e)
        {
            // OldPosition is captured before Position changes, and NewPosition after, so listeners
            // get both ends of this step.
            var args = new ThumbMovedEventArgs();
            args.DeltaX = e.HorizontalChange;
            args.DeltaY = e.VerticalChange;
            args.OldPosition = this.Position;
            // Thumb supplies changes relative to the previous DragDelta, so adding them moves the
            // centre by exactly this step.
            this.Position = new Point(this.Position.X + e.HorizontalChange, this.Position.Y + e.VerticalChange);
            this.IsActive = true;

            // Stop then Start restarts the 1.6 second countdown, so IsActive stays true while drag
            // steps keep arriving and is cleared only after a pause.
            this.activeTimer.Stop();
            this.activeTimer.Start();

            args.NewPosition = this.Position;

            if (this.ThumbMoved != null)
            {
                this.ThumbMoved(this, args);
            }

            // The routed event is raised even when no CLR handler is attached, unlike the touch
            // path.
            RaiseEvent(args);
        }

        /// <summary>
        /// Thumb moved event args.
        /// </summary>
        public class ThumbMovedEventArgs : RoutedEventArgs
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="ThumbMovedEventArgs"/> class.
            /// </summary>
            public ThumbMovedEventArgs()
            {
                // RaiseEvent uses this to decide which routed event the arguments travel on, so
                // each argument class binds itself to its own event here.
                this.RoutedEvent = ThumbMovedEvent;
            }

            /// <summary>
            /// Gets or sets the delta x.
            /// </summary>
            public double DeltaX
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or sets the delta y.
            /// </summary>
            public double DeltaY
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or sets the old position.
            /// </summary>
            public Point OldPosition
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or sets the new position.
            /// </summary>
            public Point NewPosition
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Thumb double clicked event args.
        /// </summary>
        public class ThumbDoubleClickedEventArgs : RoutedEventArgs
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="ThumbDoubleClickedEventArgs"/> class.
            /// </summary>
            /// <param name="p">The point.</param>
            public ThumbDoubleClickedEventArgs(Point p)
            {
                // The position is fixed when the arguments are created, so later moves do not
                // change what a listener receives.
                this.RoutedEvent = ThumbDoubleClickedEvent;
                this.Position = p;
            }

            /// <summary>
            /// Gets or sets the position.
            /// </summary>
            /// <value>
            /// The position.
            /// </value>
            public Point Position
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Movement finished event args.
        /// </summary>
        public class ThumbMovedFinishedEventArgs : RoutedEventArgs
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="ThumbMovedFinishedEventArgs"/> class.
            /// </summary>
            public ThumbMovedFinishedEventArgs()
            {
                // Binds these arguments to the finished routed event, which OnDragCompleted
                // raises.
                this.RoutedEvent = ThumbMovedFinishedEvent;
            }

            /// <summary>
            /// Gets or sets a value indicating whether this instance is magnified.
            /// </summary>
            /// <value>
            /// <c>true</c> if this instance is magnified; otherwise, <c>false</c>.
            /// </value>
            public bool Magnified
            {
                // The only creation of these arguments in this control, in OnDragCompleted, never
                // sets this property, so it arrives with its default of false.
                get;
                set;
            }
        }
    }
}
