/*
 * Drives a polling countrate display: a 100 ms System.Timers.Timer keeps executing the bound
 * TimerCommand while the display is on, and a Start/Stop toggle in the template switches polling
 * on and off. Changes to the three command properties go through StyleChanged to UpdateStyle.
 * UpdateStyle caches TimerCommand for the timer and runs GrabStartedCommand at once. The displayOn
 * flag is shared by the timer handler, the Loaded handler, WindowClosed and the toggle handler.
 * Once it is false, reloading the control does not restart polling.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Drawing.Drawing2D;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Interaction logic for AimCountrateControl.xaml
    /// </summary>

    public partial class AimCountrateControl : UserControl
    {
        #region Properties
        /// <summary>
        /// Changing any of the three commands calls StyleChanged. UpdateStyle acts on TimerCommand
        /// and GrabStartedCommand; a new WindowClosedCommand is read only when it is executed.
        /// </summary>
        public static readonly DependencyProperty TimerCommandProperty =
            DependencyProperty.Register("TimerCommand", typeof( System.Windows.Input.ICommand ), typeof(AimCountrateControl), 
            new UIPropertyMetadata( new PropertyChangedCallback( StyleChanged ) ) );

        public static readonly DependencyProperty WindowClosedCommandProperty =
            DependencyProperty.Register("WindowClosedCommand", typeof( ICommand ), typeof(AimCountrateControl), 
            new UIPropertyMetadata( new PropertyChangedCallback( StyleChanged ) ) );

        public static readonly DependencyProperty GrabStartedCommandProperty =
            DependencyProperty.Register("GrabStartedCommand", typeof( ICommand ), typeof(AimCountrateControl), 
            new UIPropertyMetadata( new PropertyChangedCallback( StyleChanged ) ) );

        public System.Windows.Input.ICommand TimerCommand
        {
            get { return (System.Windows.Input.ICommand)GetValue(TimerCommandProperty); }
            set { SetValue(TimerCommandProperty, value); }
        }

        public System.Windows.Input.ICommand GrabStartedCommand
        {
            get { return (System.Windows.Input.ICommand)GetValue(GrabStartedCommandProperty); }
            set { SetValue(GrabStartedCommandProperty, value); }
        }

        public System.Windows.Input.ICommand WindowClosedCommand
        {
            get { return (System.Windows.Input.ICommand)GetValue(WindowClosedCommandProperty); }
            set { SetValue(WindowClosedCommandProperty, value); }
        }

        /// <summary>
        /// Lock object used only by OnStartStopClick to serialize the toggle handling.
        /// </summary>
        private object lockThis = new object();
        #endregion

        #region Timer

        // Periodically triggers the timer command
        System.Timers.Timer timer = new System.Timers.Timer(100);

        #endregion

        public AimCountrateControl()
        {
            this.InitializeComponent();
            // Elapsed is raised on a thread-pool thread, not the UI thread, every 100 ms, so about
            // ten times a second.
            timer.Elapsed += new System.Timers.ElapsedEventHandler(t_Elapsed);
            timer.Start();
            displayOn = true;
            // The timer is paused while the control is out of the visual tree and resumes when it returns.
            Unloaded += (s, e) => timer.Stop();
            // Restarting on Loaded only while displayOn is true keeps a control stopped by
            // WindowClosed or the toggle from polling again after it is added back to the tree.
            Loaded += (s, e) => { if (displayOn) timer.Start(); };
        }

        // Stops the timer when the control is finalized
        ~AimCountrateControl()
        {
            displayOn = false;
            timer.Stop();
        }

        #region Queries
        // Called by the timer event. Executes the timer command while the display is on
        private void t_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Elapsed can still be raised after Stop, so ticks that arrive once displayOn is
            // cleared are dropped here.
            if( !displayOn )
                return;

            if( timerCommand != null )
                timerCommand.Execute( null );
        }
        #endregion

        #region External Updates
        private static void StyleChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            AimCountrateControl c = d as AimCountrateControl;
            c.UpdateStyle(e.Property.Name);
        }

        private bool displayOn;
        ICommand timerCommand;
        // If any visible resource changes this has to be updated
        private void UpdateStyle(string Name)
        {
            // Cached in a field because the timer handler runs off the UI thread, and dependency
            // property GetValue may only be called from the owning thread.
            if (Name == "TimerCommand")
                timerCommand = TimerCommand;

            // Assigning GrabStartedCommand runs it once straight away, even before the toggle is
            // clicked.
            if (Name == "GrabStartedCommand")
            {
                // Change visualization of control
                if (GrabStartedCommand != null)
                    GrabStartedCommand.Execute(null);
            }

        }

        public void WindowClosed()
        {
            // Clearing displayOn also keeps the Loaded handler from restarting the timer.
            displayOn = false;
            timer.Stop();

            // Change visualization of control
            if (WindowClosedCommand != null)
                WindowClosedCommand.Execute(null);
        }

        #endregion

        protected void OnStartStopClick(Object sender, RoutedEventArgs args)
        {
            ToggleButton StartStop;
            lock (lockThis)
            {
                // Looks the toggle up by name in the control template, so the template must
                // contain a ToggleButton named StartStopButton.
                StartStop = Template.FindName("StartStopButton", this) as ToggleButton;

                // IsChecked is a nullable bool; both false and null take the stop branch.
                if( StartStop.IsChecked == true )
                {
                    timer.Start();
                    displayOn = true;

                    // Change visualization of control
                    if (GrabStartedCommand != null)
                        GrabStartedCommand.Execute(null);
                }
                else
                {
                    displayOn = false;
                    timer.Stop();

                    // Unhook the device
                    if (WindowClosedCommand != null)
                        WindowClosedCommand.Execute(null);
                }
            }
        }
    }
}
