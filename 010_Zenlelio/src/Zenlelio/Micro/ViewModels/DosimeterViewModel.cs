/*
 * Counts up from a start moment and plays a chosen alarm sound once the elapsed time reaches an
 * alert time, while holding two earlier warning times. Each of the three times is stored as
 * minutes and seconds. Every setter runs an Adjust method that keeps the first warning no later
 * than the second and the second no later than the alert, then clears the shown elapsed time. A
 * DispatcherTimer ticks every 20 ms and recomputes ElapsedTime as UTC now minus startTime, so
 * accuracy does not depend on counting ticks; after the alert it slows to 500 ms and repeats the
 * sound every 8 ticks. StartTimer resumes from the kept elapsed time, and StopTimer keeps it
 * unless the alert was reached.
 */
using System;
using System.Collections;
using System.Windows.Threading;

using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.ViewModels {
    /// <summary>
    /// View Model of the DosimeterTimerControl
    /// </summary>
    [DataContextEntryAttribute("DosimeterViewModel")]
    public class DosimeterViewModel : BindableObject {
        #region Data

        private int firstWarningMinute;

        private int secondWarningMinute;

        private int alertMinute;

        private TimeSpan elapsedTime;

        private DateTime startTime;

        private MetadataListItemCollection soundListMetadata;

        /// <summary>
        /// Tick period while counting, so the shown time refreshes up to 50 times a second.
        /// </summary>
        private readonly TimeSpan TimerInterval = new TimeSpan(0, 0, 0, 0, 20);

        /// <summary>
        /// Tick period once the alert is reached; with the 8-tick counter in Timer_Tick, the sound
        /// repeats every 4 seconds.
        /// </summary>
        private readonly TimeSpan SoundInterval = new TimeSpan(0, 0, 0, 0, 500);

        /// <summary>
        /// The defaults give first warning 0:10, second warning 0:20 and alert 0:30, since the
        /// minute fields start at zero.
        /// </summary>
        private int firstWarningSecond = 10;

        private int secondWarningSecond = 20;

        private int alertSecond = 30;

        /// <summary>
        /// Its IsEnabled is the only running flag; StartStopText and TimerDisabled are both read
        /// from it.
        /// </summary>
        private DispatcherTimer timer = new DispatcherTimer();

        /// <summary>
        /// Initially the first entry of the sound list, and passed unchanged to SoundManager.Play.
        /// </summary>
        private string sound = "ringin.wav";


        /// <summary>
        /// Localized button captions, fetched once in the constructor with English fallbacks.
        /// </summary>
        private string startString = null;

        private string stopString = null;

        /// <summary>
        /// Helper to play sounds
        /// </summary>
        private SoundManager soundHelper = new SoundManager();

        /// <summary>
        /// if the DispatcherTimer change from TimerInterval to SoundInterval,
        /// this number will give the number of iteration for SoundInterval
        /// </summary>
        private int countDispatcherTimerIntervals;
        #endregion

        #region Constructor(s) and Destructore

        public DosimeterViewModel() {
            this.elapsedTime = TimeSpan.Zero;

            this.startString = Localizer.Instance.GetString("DosimeterViewModel_Start", "Start");
            this.stopString = Localizer.Instance.GetString("DosimeterViewModel_Stop", "Stop");

            // Pairs each sound file name with a localized display label for the selection list.
            this.soundListMetadata = new MetadataListItemCollection(
                "ringin.wav", Localizer.Instance.GetString("DosimeterViewModel_Ring", "Ring"),
                "laser.wav" , Localizer.Instance.GetString("DosimeterViewModel_Laser", "Laser"),
                "gunshot.wav" , Localizer.Instance.GetString("DosimeterViewModel_GunShot", "Gun shot"));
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
                // A list that is not a MetadataListItemCollection is stored as null, so the getter
                // then returns null.
                this.soundListMetadata = value as MetadataListItemCollection;
                OnPropertyChanged("SoundListItems");
            }
        }

        /// <summary>
        /// Return or Set the First Warnung Minute
        /// </summary>
        /// <value>
        /// firstWarningMinute of this class
        /// </value>
        public int FirstWarningMinute {
            get {
                return this.firstWarningMinute;
            }

            // Order matters: the field is stored, then AdjustByFirstWarning pushes the second
            // warning and alert up to it if they lie earlier, and only then is FirstWarningTime
            // announced. Clearing ElapsedTime leaves startTime alone, so a running timer
            // recomputes the elapsed time on its next tick, while a stopped one restarts from
            // zero.
            set {
                this.firstWarningMinute = value;
                OnPropertyChanged("FirstWarningMinute");
                this.AdjustByFirstWarning();
                OnPropertyChanged("FirstWarningTime");
                ElapsedTime = TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Return or Set the First Warnung Second
        /// </summary>
        /// <value>
        /// firstWarningSecond of this class
        /// </value>
        public int FirstWarningSecond {
            get {
                return this.firstWarningSecond;
            }

            set {
                this.firstWarningSecond = value;
                OnPropertyChanged("FirstWarningSecond");
                this.AdjustByFirstWarning();
                OnPropertyChanged("FirstWarningTime");
                this.ElapsedTime = TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Return or Set the First Warnung Time
        /// </summary>
        /// <value>
        /// firstWarningTime of this class
        /// </value>
        public TimeSpan FirstWarningTime {
            get {
                // TimeSpan normalizes overflowing parts, so 1 minute and 75 seconds reads as
                // 0:02:15, and that normalized value is what the Adjust comparisons use.
                return new TimeSpan(0, this.firstWarningMinute, this.firstWarningSecond);
            }

            set {
                // Only the Minutes and Seconds parts are taken, so hours and days are dropped:
                // 1:05:30 sets 5 minutes 30 seconds. Both parts are stored first and ElapsedTime
                // is cleared, then the other times are adjusted with both parts in place.
                this.firstWarningMinute = value.Minutes;
                this.firstWarningSecond = value.Seconds;
                OnPropertyChanged("FirstWarningMinute");
                OnPropertyChanged("FirstWarningSecond");
                this.ElapsedTime = TimeSpan.Zero;
                this.AdjustByFirstWarning();
                OnPropertyChanged("FirstWarningTime");
            }
        }

        /// <summary>
        /// Return or Set the Second Warnung Minute
        /// </summary>
        /// <value>
        /// SecondWarningMinute of this class
        /// </value>
        public int SecondWarningMinute {
            get {
                return this.secondWarningMinute;
            }

            set {
                // Moving the second warning may pull the first warning down or push the alert up,
                // as done in AdjustBySecondWarning.
                this.secondWarningMinute = value;
                OnPropertyChanged("SecondWarningMinute");
                this.AdjustBySecondWarning();
                OnPropertyChanged("SecondWarningTime");
                this.ElapsedTime = TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Return or Set the Second Warnung Second
        /// </summary>
        /// <value>
        /// SecondWarningSecond of this class
        /// </value>
        public int SecondWarningSecond {
            get {
                return this.secondWarningSecond;
            }

            set {
                this.secondWarningSecond = value;
                OnPropertyChanged("SecondWarningSecond");
                this.AdjustBySecondWarning();
                OnPropertyChanged("SecondWarningTime");
                this.ElapsedTime = TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Return or Set the Second Warnung Time
        /// </summary>
        /// <value>
        /// SecondWarningTime of this class
        /// </value>
        public TimeSpan SecondWarningTime {
            get {
                return new TimeSpan(0, this.secondWarningMinute, this.secondWarningSecond);
            }

            set {
                this.secondWarningMinute = value.Minutes;
                this.secondWarningSecond = value.Seconds;
                OnPropertyChanged("SecondWarningMinute");
                OnPropertyChanged("SecondWarningSecond");
                this.ElapsedTime = TimeSpan.Zero;
                this.AdjustBySecondWarning();
                OnPropertyChanged("SecondWarningTime");
            }
        }

        /// <summary>
        /// Return or Set the Alert Minute
        /// </summary>
        /// <value>
        /// AlertMinute of this class
        /// </value>
        public int AlertMinute {
            get {
                return this.alertMinute;
            }

            set {
                // Lowering the alert below a warning pulls that warning down to the alert, as done
                // in AdjustByAlertTime.
                this.alertMinute = value;
                OnPropertyChanged("AlertMinute");
                this.AdjustByAlertTime();
                OnPropertyChanged("AlertTime");
                ElapsedTime = TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Return or Set the Alert Second
        /// </summary>
        /// <value>
        /// AlertSecond of this class
        /// </value>
        public int AlertSecond {
            get {
                return this.alertSecond;
            }

            set {
                this.alertSecond = value;
                OnPropertyChanged("AlertSecond");
                this.AdjustByAlertTime();
                OnPropertyChanged("AlertTime");
                ElapsedTime = TimeSpan.Zero;
            }
        }

        public TimeSpan AlertTime {
            get {
                // Timer_Tick and StopTimer compare ElapsedTime against this normalized value.
                return new TimeSpan(0, this.alertMinute, this.alertSecond);
            }

            set {
                this.alertMinute = value.Minutes;
                this.alertSecond = value.Seconds;
                OnPropertyChanged("AlertMinute");
                OnPropertyChanged("AlertSecond");
                ElapsedTime = TimeSpan.Zero;
                this.AdjustByAlertTime();
                OnPropertyChanged("AlertTime");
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
                // Setting this only changes the shown value; while running, Timer_Tick overwrites
                // it from startTime on every tick.
                this.elapsedTime = value;
                OnPropertyChanged("ElapsedTime");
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
                // The caption follows IsEnabled, but only ToggleStartStopTimer announces its
                // change.
                if (!this.timer.IsEnabled) {
                    return this.startString;
                }
                else {
                    return this.stopString;
                }
            }
        }

        /// <summary>
        /// Return the Status of the StartStop Button as Bool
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
        /// Start the Timer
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
            // Reset neither stops nor starts the timer. It restores the fast tick period, clears
            // the elapsed time and takes now as the new start, so a running timer counts again
            // from zero; the sound counter is cleared as well.
            this.timer.Interval = this.TimerInterval;
            this.countDispatcherTimerIntervals = 0;
            this.ElapsedTime = TimeSpan.Zero;
            this.startTime = DateTime.UtcNow;
        }

        /// <summary>
        ///  Toggles the timer between started and stopped
        /// </summary>
        public void ToggleStartStopTimer() {
            if (this.timer.IsEnabled) {
                this.StopTimer();
            }
            else {
                this.StartTimer();
            }
            // Announced after the switch, so the bound caption reads the new IsEnabled state.
            OnPropertyChanged("StartStopText");
        }

        /// <summary>
        ///  Stop Timer
        /// </summary>
        public void StopTimer() {
            this.timer.Stop();
            // The handler is detached on stop and attached again in StartTimer.
            this.timer.Tick -= this.Timer_Tick;
            // After the alert was reached a stop also resets, so the next start counts from zero;
            // a stop before it keeps the elapsed time for resuming.
            if (this.ElapsedTime >= this.AlertTime) {
                this.Reset();
            }
        }

        /// <summary>
        ///  Start Timer
        /// </summary>
        public void StartTimer() {
            // First stop the timer
            this.timer.Stop();

            // Save the current time
            this.startTime = DateTime.UtcNow - this.elapsedTime;

            // Because startTime was set back by the kept elapsed time, a run stopped at 12 s
            // continues from 12 s. The fast tick period is set again here.
            this.timer.Interval = this.TimerInterval;
            // Removing before adding keeps exactly one Tick handler, even when StartTimer is
            // called while already running.
            this.timer.Tick -= this.Timer_Tick;
            this.timer.Tick += this.Timer_Tick;
            this.timer.Start();
        }
        #endregion

        #region Event handler

        /// <summary>
        ///  handle event that Dispatchertimer occur
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event EventArgs</param>
        private void Timer_Tick(object sender, EventArgs e) {
            // Compute the elapsed time
            this.ElapsedTime = DateTime.UtcNow - this.startTime;

            // If elapsed time is huger than AlertTime
            // play the alert sound
            if (this.ElapsedTime >= this.AlertTime) {
                this.timer.Interval = this.SoundInterval;
                // Trace with the counter at 0: the first alert tick plays the sound, sets 8 and
                // decrements to 7; the next seven 500 ms ticks count down to 0, and the ninth
                // plays again, so the sound repeats every 4 s. Reset clears the counter, so a new
                // run starts with a fresh count.
                if (this.countDispatcherTimerIntervals == 0) {
                    this.PlaySound();
                    this.countDispatcherTimerIntervals = 8;
                }
                this.countDispatcherTimerIntervals--;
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

        /// <summary>
        /// Adjust the other Time by FirstWarningTime
        /// </summary>
        private void AdjustByFirstWarning() {
            // Raises any later time that now lies before the first warning up to it. Example:
            // second 0:20 and alert 0:30 with first set to 0:25 gives second 0:25, and the alert
            // stays unchanged. The fields are written directly, so no further Adjust call or
            // ElapsedTime reset follows.
            if (this.SecondWarningTime < this.FirstWarningTime) {
                this.secondWarningMinute = this.firstWarningMinute;
                this.secondWarningSecond = this.firstWarningSecond;
                OnPropertyChanged("SecondWarningMinute");
                OnPropertyChanged("SecondWarningSecond");
                OnPropertyChanged("SecondWarningTime");
            }

            if (this.AlertTime < this.FirstWarningTime) {
                this.alertMinute = this.firstWarningMinute;
                this.alertSecond = this.firstWarningSecond;
                OnPropertyChanged("AlertMinute");
                OnPropertyChanged("AlertSecond");
                OnPropertyChanged("AlertTime");
            }
        }

        /// <summary>
        /// Adjust the other Time by SecondWarningTime
        /// </summary>
        private void AdjustBySecondWarning() {
            // Lowers the first warning to the second if it is later, and raises the alert to the
            // second if the alert is earlier.
            if (this.FirstWarningTime > this.SecondWarningTime) {
                this.firstWarningMinute = this.secondWarningMinute;
                this.firstWarningSecond = this.secondWarningSecond;
                OnPropertyChanged("FirstWarningMinute");
                OnPropertyChanged("FirstWarningSecond");
                OnPropertyChanged("FirstWarningTime");
            }

            if (this.AlertTime < this.SecondWarningTime) {
                this.alertMinute = this.secondWarningMinute;
                this.alertSecond = this.secondWarningSecond;
                OnPropertyChanged("AlertMinute");
                OnPropertyChanged("AlertSecond");
                OnPropertyChanged("AlertTime");
            }
        }

        /// <summary>
        /// Adjust the other Time by AlertTime
        /// </summary>
        private void AdjustByAlertTime() {
            // Lowers both warnings to the alert when they lie later; for example, alert set to
            // 0:15 with warnings 0:10 and 0:20 makes the second warning 0:15 and leaves the first.
            if (this.FirstWarningTime > this.AlertTime) {
                this.firstWarningMinute = this.alertMinute;
                this.firstWarningSecond = this.alertSecond;
                OnPropertyChanged("FirstWarningMinute");
                OnPropertyChanged("FirstWarningSecond");
                OnPropertyChanged("FirstWarningTime");
            }

            if (this.SecondWarningTime > this.AlertTime) {
                this.secondWarningMinute = this.alertMinute;
                this.secondWarningSecond = this.alertSecond;
                OnPropertyChanged("SecondWarningMinute");
                OnPropertyChanged("SecondWarningSecond");
                OnPropertyChanged("SecondWarningTime");
            }
        }
        #endregion
    }
}
