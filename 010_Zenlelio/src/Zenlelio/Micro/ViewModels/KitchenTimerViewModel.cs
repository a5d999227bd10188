/*
 * Counts up toward an alert time given as hours, minutes and seconds, then keeps playing the
 * chosen sound. A DispatcherTimer ticks every 250 ms and recomputes ElapsedTime as UTC now minus
 * startTime. Once the alert time is reached, each tick plays the sound and the period becomes 4 s,
 * so the sound repeats every 4 s until stopped. Changing any part of the alert time calls Reset,
 * which restarts the count from zero without stopping the timer. StartTimer resumes from the kept
 * elapsed time, and StopTimer keeps it unless the alert was reached.
 */
using System;
using System.Collections;
using System.Windows.Threading;

using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.ViewModels {
    /// <summary>
    /// View Model of the KitchenTimerControl
    /// </summary>
    [DataContextEntryAttribute("KitchenTimerViewModel")]
    public class KitchenTimerViewModel : BindableObject {
        #region Data

        /// <summary>
        /// hour of Timer when timer hopping
        /// </summary>
        private int hour;

        /// <summary>
        /// second of Timer when timer hopping
        /// </summary>
        private int second = 30;

        /// <summary>
        /// minute of Timer when timer hopping
        /// </summary>
        private int minute = 1;

        /// <summary>
        ///  elapsed time for timer
        /// </summary>
        private TimeSpan elapsedTime;

        /// <summary>
        /// Dispatchertimer to estimate time
        /// </summary>

        private DispatcherTimer timer = new DispatcherTimer();

        /// <summary>
        /// chosen sound to play after elapsing time
        /// </summary>
        private string sound = "ringin.wav";

        /// <summary>
        /// start time of timer
        /// </summary>
        private DateTime startTime;

        /// <summary>
        /// Sound file names paired with localized labels, filled in the constructor; the default
        /// sound is its first entry.
        /// </summary>
        private MetadataListItemCollection soundListMetadata;

        /// <summary>
        /// Tick period while counting, four refreshes a second.
        /// </summary>
        private readonly TimeSpan TimerInterval = new TimeSpan(0, 0, 0, 0, 250);

        /// <summary>
        /// Tick period after the alert; each tick then plays the sound once, so it repeats every 4
        /// s.
        /// </summary>
        private readonly TimeSpan SoundInterval = new TimeSpan(0, 0, 4);

        /// <summary>
        /// Localized captions for the start/stop button, set once in the constructor.
        /// </summary>
        private string startString = null;

        private string stopString = null;

        #endregion

        #region Member

        private SoundManager soundHelper = new SoundManager();

        #endregion

        #region Constructor(s) and Destructore
        public KitchenTimerViewModel() {
            this.elapsedTime = TimeSpan.Zero;

             this.startString = Localizer.Instance.GetString("KitchenTimerViewModel_Start", "Start");
             this.stopString = Localizer.Instance.GetString("KitchenTimerViewModel_Stop", "Stop");

            this.soundListMetadata = new MetadataListItemCollection(
                "ringin.wav", Localizer.Instance.GetString("KitchenTimerViewModel_Ring", "Ring"),
                "laser.wav", Localizer.Instance.GetString("KitchenTimerViewModel_Laser", "Laser"),
                "gunshot.wav", Localizer.Instance.GetString("KitchenTimerViewModel_GunShot", "Gun shot")
                );
        }
        #endregion

        #region Instance Properties and Indexers

        /// <summary>
        /// Return or Set the list of selectable sounds
        /// </summary>
        /// <value>
        /// soundListMetadata of this class
        /// </value>
        public IList SoundListItems {
            get {
                return this.soundListMetadata;
            }

            set {
                // Anything other than a MetadataListItemCollection is stored as null.
                this.soundListMetadata = value as MetadataListItemCollection;
                OnPropertyChanged("SoundListItems");
            }
        }

        /// <summary>
        /// Return or Set timer's hour
        /// </summary>
        /// <value>
        /// hour of this class
        /// </value>
        public int Hour {
            get {
                return this.hour;
            }

            set {
                // Any change to the alert time restarts the count from zero through Reset, even
                // while the timer runs; the timer itself is neither stopped nor started.
                this.hour = value;
                OnPropertyChanged("Hour");
                OnPropertyChanged("AlertTime");
                this.Reset();
            }
        }

        /// <summary>
        /// Return or Set timer's minute
        /// </summary>
        /// <value>
        /// minute of this class
        /// </value>
        public int Minute {
            get {
                return this.minute;
            }

            set {
                this.minute = value;
                OnPropertyChanged("Minute");
                OnPropertyChanged("AlertTime");
                this.Reset();
            }
        }

        /// <summary>
        /// Return or Set timer's second
        /// </summary>
        /// <value>
        /// second of this class
        /// </value>
        public int Second {
            get {
                return this.second;
            }

            set {
                this.second = value;
                OnPropertyChanged("Second");
                OnPropertyChanged("AlertTime");
                this.Reset();
            }
        }

        /// <summary>
        /// Return the elapsed time by the Timer
        /// </summary>
        /// <value>
        /// ElapsedTime of this class
        /// </value>
        public TimeSpan ElapsedTime {
            get {
                return this.elapsedTime;
            }

            set {
                // While running, Timer_Tick overwrites this from startTime on every tick, so
                // setting it alone only changes the shown value.
                this.elapsedTime = value;
                OnPropertyChanged("ElapsedTime");
            }
        }

        /// <summary>
        /// Return or Set timer's Alert Time
        /// </summary>
        /// <value>
        /// Alert Time of this class
        /// </value>
        public TimeSpan AlertTime {
            get {
                // The defaults give 0:01:30. TimeSpan normalizes overflowing parts, so 0 h 90 min
                // 0 s compares as 1:30:00.
                return new TimeSpan(this.hour, this.minute, this.second);
            }

            set {
                // Days are dropped, since only the Hours, Minutes and Seconds parts are copied.
                // Each of the three setters calls Reset, so the count restarts three times in a
                // row and ends at zero.
                this.Hour = value.Hours;
                this.Minute = value.Minutes;
                this.Second = value.Seconds;
            }
        }

        /// <summary>
        /// Return or Set the Sound's FileName
        /// </summary>
        /// <value>
        /// Sound of this class
        /// </value>
        public string Sound {
            get {
                return this.sound;
            }

            set {
                this.sound = value;
                OnPropertyChanged("Sound");
            }
        }

        /// <summary>
        /// Return the Status of the StartStop Button as String
        /// </summary>
        /// <value>
        /// StartStopText of this class
        /// </value>
        public string StartStopText {
            get {
                // The caption follows IsEnabled; ToggleStartStopTimer raises the change for it and
                // for TimerDisabled.
                if (!this.timer.IsEnabled) {
                    return this.startString;
                }
                else {
                    return this.stopString;
                }
            }
        }

        /// <summary>
        /// Return the Status of the Start/Stop Button as Bool
        /// </summary>
        /// <value>
        /// TimerDisabled of this class
        /// </value>
        public bool TimerDisabled {
            get {
                return !this.timer.IsEnabled;
            }
        }
        #endregion

        #region Instance Methods

        /// <summary>
        /// Start timer method
        /// </summary>
        public void Start() {
            this.ToggleStartStopTimer();
        }

        /// <summary>
        /// Start a Sound-Test
        /// </summary>
        public void SoundTest() {
            this.PlaySound();
        }

        /// <summary>
        ///  Reset some Value to Initialize State
        /// </summary>
        public void Reset() {
            // Restores the fast period that the alert had slowed to 4 s, and takes now as the new
            // start. The sound then stops repeating because the elapsed time drops below the
            // alert, unless the alert time is zero, in which case every tick still plays it.
            this.timer.Interval = this.TimerInterval;
            this.ElapsedTime = TimeSpan.Zero;
            this.startTime = DateTime.UtcNow;
        }

        /// <summary>
        /// Toggles the timer between started and stopped
        /// </summary>
        public void ToggleStartStopTimer() {
            if (this.timer.IsEnabled) {
                this.StopTimer();
            }
            else {
                this.StartTimer();
            }

            // Both are announced after the switch, so bound controls read the new IsEnabled state.
            OnPropertyChanged("StartStopText");
            OnPropertyChanged("TimerDisabled");
        }

        /// <summary>
        /// Stops the timer
        /// </summary>
        public void StopTimer() {
            this.timer.Stop();

            // The handler is detached here and attached again by StartTimer.
            this.timer.Tick -= this.Timer_Tick;

            // Once the alert was reached a stop also resets, so the next start counts from zero; a
            // stop before it keeps the elapsed time for resuming.
            if (this.elapsedTime >= this.AlertTime) {
                this.Reset();
            }
        }

        /// <summary>
        /// Starts the timer
        /// </summary>
        public void StartTimer() {
            // First stop the timer
            this.timer.Stop();

            // Save the current time
            this.startTime = DateTime.UtcNow - this.elapsedTime;

            // startTime was set back by the kept elapsed time: after a stop at 40 s, a restart
            // sets startTime to now minus 40 s, and counting continues from 40 s.
            this.timer.Interval = this.TimerInterval;
            // Removing first keeps exactly one Tick handler, even when StartTimer runs while
            // already started.
            this.timer.Tick -= this.Timer_Tick;
            this.timer.Tick += this.Timer_Tick;
            this.timer.Start();
        }
        #endregion

        #region Event handler

        /// <summary>
        /// handle event that Dispatchertimer occur
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event EventArgs</param>
        private void Timer_Tick(object sender, EventArgs e) {
            // Compute the elapsed time
            this.ElapsedTime = DateTime.UtcNow - this.startTime;

            // If elapsed time is huger than AlertTime
            // play the alert sound
            if (this.elapsedTime >= this.AlertTime) {
                // Every tick from here on plays the sound: the first plays at once, and the slower
                // period spaces the rest 4 s apart.
                this.timer.Interval = this.SoundInterval;
                this.PlaySound();
            }
        }
        #endregion

        #region Helper methods

        /// <summary>
        /// Play Sound file by sound
        /// </summary>
        private void PlaySound() {
            this.soundHelper.Play(this.sound);
        }
        #endregion
    }
}
