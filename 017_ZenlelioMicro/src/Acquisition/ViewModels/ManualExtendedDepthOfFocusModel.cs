/*
 * Tracks the state of a manual extended-depth-of-focus acquisition and tells listeners when to
 * take a snap. Exactly one of three modes is active. In timer mode a DispatcherTimer fires once
 * per interval. In key mode the GetMEDFSnap application command triggers the snap, and in z-stack
 * mode the same command triggers a z-stack snap. Snap requests and the z-stack extended-focus step
 * are raised as PropertyChanged notifications with names such as TriggerManualEDFSnap, so whoever
 * listens to this model performs the acquisition. StartManualEDF, PauseManualEDF,
 * ContinueManualEDF and the Stop methods drive the running and paused flags that every trigger
 * checks.
 */
namespace Zenlelio.Micro.Acquisition.ViewModels
{
    using System;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;

    using Zenlelio.Micro.Application;

    /// <summary>
    /// View Model Class for the manual extended depth of focus.
    /// </summary>
    public class ManualExtendedDepthOfFocusModel : ViewModelBase
    {
        /// <summary>
        /// Field for the IsManualEDFZStackRunning property.
        /// </summary>
        private bool isManualEDFZStackRunning;

        /// <summary>
        /// Field for the IsManualEDFRunning property.
        /// </summary>
        private bool isManualEDFRunning;

        /// <summary>
        /// Field for the IsManualEDFPaused property.
        /// </summary>
        private bool isManualEDFPaused;

        /// <summary>
        /// Field for the IsKeyMode property.
        /// </summary>
        private bool isKeyMode;

        /// <summary>
        /// Field for the IsTimerMode property.
        /// </summary>
        private bool isTimerMode;

        /// <summary>
        /// Field for the IsZStackMode property.
        /// </summary>
        private bool isZStackMode;

        /// <summary>
        /// Field for the TimerInterval property.
        /// </summary>
        private double timerInterval;

        /// <summary>
        /// Timer used in the timer mode.
        /// </summary>
        private DispatcherTimer timer;

        /// <summary>
        /// Initializes a new instance of the ManualExtendedDepthOfFocusModel class.
        /// </summary>
        public ManualExtendedDepthOfFocusModel()
        {
            // The timer is created stopped. Its interval is set when it is started from
            // StartManualEDF, ModeChanged or the TimerInterval setter, and OnTimerTick stops it
            // again after each snap.
            this.timer = new DispatcherTimer();
            this.timer.Tick += new EventHandler(this.OnTimerTick);

            this.isManualEDFRunning = false;
            this.isManualEDFZStackRunning = false;
            this.isManualEDFPaused = false;
            this.timerInterval = 1.0;
            // Setting IsKeyMode and IsZStackMode to false changes nothing, since their setters act
            // only on true. The IsTimerMode assignment then makes timer mode the starting mode and
            // raises the three mode notifications, while the timer stays stopped because nothing
            // is running yet.
            this.IsKeyMode = false;
            this.IsZStackMode = false;
            this.IsTimerMode = true;

            // RegisterActiveCommandTargets for GetMEDFSnap command
            this.RegisterActiveCommandTarget();
        }

        /// <summary>
        /// Gets or sets the TimerInterval.
        /// </summary>
        public double TimerInterval
        {
            get
            {
                return this.timerInterval;
            }

            // The new value is always stored and announced. A running timer is restarted only in
            // timer mode while the acquisition runs, so a change made in key or z-stack mode takes
            // effect at the next start.
            set
            {
                this.timerInterval = value;

                // when timer interval is changed and timer is running, restart it
                if (this.timer != null && this.isTimerMode && this.isManualEDFRunning)
                {
                    this.timer.Stop();
                    // The full value is used, as in StartManualEDF, so 2.7 becomes a
                    // 2.7-second interval.
                    this.timer.Interval = TimeSpan.FromSeconds(this.timerInterval);
                    this.timer.Start();
                }

                this.OnPropertyChanged("TimerInterval");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the current mode is the Timer Mode.
        /// </summary>
        public bool IsTimerMode
        {
            get
            {
                return this.isTimerMode;
            }

            // The three mode setters keep exactly one mode true. Assigning false is ignored, and
            // assigning true to the active mode does nothing, so a mode is left only by selecting
            // another one.
            set
            {
                if (!this.isTimerMode)
                {
                    if (value)
                    {
                        this.isZStackMode = false;
                        this.isKeyMode = false;
                        this.isTimerMode = true;

                        // ModeChanged runs after the fields are updated because it reads isKeyMode
                        // to decide whether to stop the timer or, if an acquisition is running,
                        // restart it with the current interval.
                        this.ModeChanged();

                        // All three notifications are raised because the other two flags were
                        // changed through their fields, not their setters.
                        this.OnPropertyChanged("IsKeyMode");
                        this.OnPropertyChanged("IsTimerMode");
                        this.OnPropertyChanged("IsZStackMode");
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the current mode is the Key Mode.
        /// </summary>
        public bool IsKeyMode
        {
            get
            {
                return this.isKeyMode;
            }

            set
            {
                if (!this.isKeyMode)
                {
                    if (value)
                    {
                        this.isZStackMode = false;
                        this.isKeyMode = true;
                        this.isTimerMode = false;

                        // ModeChanged sees the new flags and stops the timer. The acquisition
                        // keeps running, and later snaps come from the GetMEDFSnap command.
                        this.ModeChanged();

                        this.OnPropertyChanged("IsKeyMode");
                        this.OnPropertyChanged("IsTimerMode");
                        this.OnPropertyChanged("IsZStackMode");
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the current mode is the ZStack Mode.
        /// </summary>
        public bool IsZStackMode
        {
            get
            {
                return this.isZStackMode;
            }

            set
            {
                if (!this.isZStackMode)
                {
                    if (value)
                    {
                        // Entering z-stack mode first ends any running timer or key acquisition
                        // and clears the pause, because z-stack snaps are tracked by the separate
                        // IsManualEDFZStackRunning flag. ModeChanged is not called on this path.
                        this.StopManualEDF();

                        this.isZStackMode = true;
                        this.isKeyMode = false;
                        this.isTimerMode = false;

                        this.OnPropertyChanged("IsKeyMode");
                        this.OnPropertyChanged("IsTimerMode");
                        this.OnPropertyChanged("IsZStackMode");
                    }
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the manual extended depth of focus is running.
        /// </summary>
        public bool IsManualEDFRunning
        {
            get
            {
                return this.isManualEDFRunning;
            }

            // The private setters mean only this class changes the state flags. Several methods
            // write the fields directly and raise the notification themselves.
            private set
            {
                this.isManualEDFRunning = value;
                this.OnPropertyChanged("IsManualEDFRunning");
            }
        }

        /// <summary>
        /// Gets a value indicating whether the manual extended depth of focus ZStack is running.
        /// </summary>
        public bool IsManualEDFZStackRunning
        {
            get
            {
                return this.isManualEDFZStackRunning;
            }

            private set
            {
                this.isManualEDFZStackRunning = value;
                this.OnPropertyChanged("IsManualEDFZStackRunning");
            }
        }

        /// <summary>
        /// Gets a value indicating whether the manual extended depth of focus is paused.
        /// </summary>
        public bool IsManualEDFPaused
        {
            get
            {
                return this.isManualEDFPaused;
            }

            private set
            {
                this.isManualEDFPaused = value;
                this.OnPropertyChanged("IsManualEDFPaused");
            }
        }

        /// <summary>
        /// The StopManualEDF.
        /// </summary>
        public void StopManualEDF()
        {
            // The running field is written directly and announced only at the end, after the pause
            // flag is cleared and the timer is stopped, so listeners see a fully stopped state.
            this.isManualEDFRunning = false;
            this.IsManualEDFPaused = false;
            if (this.timer != null)
            {
                this.timer.Stop();
            }

            this.OnPropertyChanged("IsManualEDFRunning");
        }

        /// <summary>
        /// The StopManualEDFZStack.
        /// </summary>
        public void StopManualEDFZStack()
        {
            // Only the z-stack flag is touched; the timer and the key or timer acquisition state
            // are left as they are.
            this.IsManualEDFZStackRunning = false;
            this.OnPropertyChanged("IsManualEDFZStackRunning");
        }

        /// <summary>
        /// The ZStackExtendedFocus.
        /// </summary>
        public void ZStackExtendedFocus()
        {
            // The z-stack acquisition ends before ManualEDFZStackExtendedFocus is announced, so a
            // listener handling that notification already sees IsManualEDFZStackRunning as false.
            this.StopManualEDFZStack();

            this.OnPropertyChanged("ManualEDFZStackExtendedFocus");
        }

        /// <summary>
        /// The StartManualEDF.
        /// </summary>
        public void StartManualEDF()
        {
            // In z-stack mode only the z-stack flag is set and no timer runs. Otherwise the
            // acquisition runs and, in timer mode only, the timer starts with the full
            // TimerInterval, so 1.0 gives a first snap one second later. In key mode snaps wait
            // for the command.
            if (this.IsZStackMode)
            {
                this.isManualEDFZStackRunning = true;
                this.OnPropertyChanged("IsManualEDFZStackRunning");
            }
            else
            {
                this.isManualEDFRunning = true;

                if (this.timer != null && this.isTimerMode)
                {
                    this.timer.Interval = TimeSpan.FromSeconds(this.TimerInterval);
                    this.timer.Start();
                }

                this.OnPropertyChanged("IsManualEDFRunning");
            }
        }

        /// <summary>
        /// The PauseManualEDF.
        /// </summary>
        public void PauseManualEDF()
        {
            // Pausing does not stop the timer. Ticks while paused trigger nothing and leave the
            // timer running, so the first tick after ContinueManualEDF takes the next snap.
            this.isManualEDFPaused = true;
            this.OnPropertyChanged("IsManualEDFPaused");
        }

        /// <summary>
        /// The ContinueManualEDF.
        /// </summary>
        public void ContinueManualEDF()
        {
            this.isManualEDFPaused = false;
            this.OnPropertyChanged("IsManualEDFPaused");
        }

        /// <summary>
        /// The TriggerManualEDFSnap.
        /// </summary>
        public void TriggerManualEDFSnap()
        {
            // Both the timer tick and the key command end here, and a snap is requested only while
            // running and not paused.
            if (this.IsManualEDFRunning && !this.IsManualEDFPaused)
            {
                this.OnPropertyChanged("TriggerManualEDFSnap");
            }
        }

        /// <summary>
        /// The TriggerManualEDFZStackSnap.
        /// </summary>
        public void TriggerManualEDFZStackSnap()
        {
            // Z-stack snaps ignore the pause flag and depend only on the z-stack acquisition
            // running.
            if (this.IsManualEDFZStackRunning)
            {
                this.OnPropertyChanged("TriggerManualEDFZStackSnap");
            }
        }

        /// <summary>
        /// The StartTimer.
        /// </summary>
        public void StartTimer()
        {
            // start the timer when manual EDF is running in timer mode
            if (this.timer != null && this.IsManualEDFRunning && this.isTimerMode)
            {
                // Restarts the timer with the interval it already has. After OnTimerTick has
                // stopped it, this call schedules the next timed snap.
                this.timer.Start();
            }
        }

        /// <summary>
        /// The OnTimerTick.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void OnTimerTick(object sender, EventArgs e)
        {
            // Each tick takes at most one snap and then stops the timer. The next snap waits until
            // StartTimer, a mode change or a TimerInterval change starts the timer again. When the
            // condition fails, the timer keeps ticking.
            if (this.IsManualEDFRunning && !this.IsManualEDFPaused && this.isTimerMode)
            {
                // Takes an MEDF snap
                this.TriggerManualEDFSnap();
                this.timer.Stop();
            }
        }

        /// <summary>
        /// If the mode changes the timer is started or stopped depending on the new mode
        /// </summary>
        private void ModeChanged()
        {
            this.IsZStackMode = false;
            
            // Only the key and timer setters call this, so the else branch means timer mode. The
            // timer restarts only if an acquisition is already running; for example, switching
            // from key to timer mode mid-acquisition resumes timed snaps.
            if (this.isKeyMode)
            {
                // if switched to key mode, stop timer
                if (this.timer != null)
                {
                    this.timer.Stop();
                }
            }
            else
            {
                // if switched to timer mode and ManualEDF is running, start timer
                if (this.timer != null && this.isManualEDFRunning)
                {
                    this.timer.Interval = TimeSpan.FromSeconds(this.TimerInterval);
                    this.timer.Start();
                }
            }
        }

        /// <summary>
        /// Registers GetMEDFSnap command.
        /// </summary>
        private void RegisterActiveCommandTarget()
        {
            // Registration is skipped when Application.Current is null, and the GetMEDFSnap
            // command then never reaches this model.
            if (System.Windows.Application.Current != null)
            {
                ApplicationCommandManager commandManager = ApplicationCommandManager.Instance;
                commandManager.RegisterCommandHandlers(this, ExtendedCommands.GetMEDFSnap, new ExecutedRoutedEventHandler(this.GetMEDFSnapCommandExecuted), new CanExecuteRoutedEventHandler(this.GetMEDFSnapCanExecute));
            }
        }

        /// <summary>
        /// Unregisters GetMEDFSnap command.
        /// </summary>
        private void UnregisterCommands()
        {
            if (ApplicationContext.Current != null)
            {
                ApplicationCommandManager.Instance.UnregisterCommandHandlers(this);
            }
        }

        /// <summary>
        /// Actual execution method.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void GetMEDFSnapCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // In key mode a running, unpaused acquisition gets a normal snap. Otherwise a running
            // z-stack acquisition gets a z-stack snap, and in every other state the command does
            // nothing.
            if (this.IsManualEDFRunning && !this.IsManualEDFPaused && this.isKeyMode)
            {
                // Takes an MEDF snap
                this.TriggerManualEDFSnap();
            }
            else if (this.IsManualEDFZStackRunning)
            {
                this.TriggerManualEDFZStackSnap();
            }
        }

        /// <summary>
        /// Executability method.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args</param>
        private void GetMEDFSnapCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Commands are always executable
            e.CanExecute = true;
        }
    }
}
