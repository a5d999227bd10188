/*
 * Plays through a set of image dimensions by advancing their Current indexes on a DispatcherTimer
 * whose interval is 1000 / Speed milliseconds. Play, PlayBackwards, PlayAutoReverse and StopPlay
 * set the requested mode and the current direction, then ApplyPlayMode starts or stops the timer
 * and takes a reversed snapshot of Dimensions. Each tick steps that snapshot like an odometer
 * within each dimension's SelectionStart to SelectionEnd range. When every enabled dimension has
 * run out, play wraps, reverses or stops depending on the mode and AutoLoop. Dimensions must be
 * set before any play or move method is called.
 */
using Zenlelio.Micro;
using System;
using System.Windows.Threading;
using CyriTix.View;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Reflection;

namespace CyriTix.ViewModels
{
    public class ImagePlayer : BindableObject
    {
        /// <summary>
        /// Frame-rate text target looked up by name once in the constructor; it is null when
        /// nothing under that name is an IDataSource, and every use checks for that.
        /// </summary>
        [CanBeNull]
        private readonly IDataSource statusFrameRate;
        /// <summary>
        /// Created on the constructing thread, so it ticks on that thread's Dispatcher and the tick
        /// handler can change the view's dimension objects directly.
        /// </summary>
        private readonly DispatcherTimer timer = new DispatcherTimer();

        public ImagePlayer()
        {
            statusFrameRate = ObjectNamespaceDictionary.Instance["StatusBar.FrameRate"] as IDataSource;
        }

        #region enum PlayMode

        /// <summary>
        /// None means stopped and Forward and Reverse are the two directions; AutoReverse only
        /// appears in playMode, because activePlayMode is only ever set to Forward or Reverse.
        /// </summary>
        private enum PlayMode
        {
            None,
            Forward = 1,
            Reverse = 2,
            AutoReverse = 3
        }

        #endregion

        private ImageDimensionViewCollection dimensions;
        /// <summary>
        /// Reversed copy of Dimensions made when play starts, so the first dimension sits at the
        /// highest index; null while stopped, which makes a late tick return at once.
        /// </summary>
        private ImageDimensionViewCollection playerDimensions;
        /// <summary>
        /// Mode the user asked for, while activePlayMode is the direction actually being stepped;
        /// the two differ only in AutoReverse.
        /// </summary>
        private PlayMode playMode;
        /// <summary>
        /// Index into playerDimensions of the dimension being stepped; it is set to the last index
        /// (the first entry of Dimensions) at start and after each wrap, and it moves down only
        /// when neither it nor the next dimension can advance.
        /// </summary>
        private int playDimensionIndex;
        private int minSpeed = 1;
        private int maxSpeed = 25;
        private int speed = 25;
        private PlayMode activePlayMode;
        /// <summary>
        /// Time of the previous tick, used to measure the actual frame rate.
        /// </summary>
        private DateTime frameTime = DateTime.Now;

        public ImageDimensionViewCollection Dimensions
        {
            get { return dimensions; }
            set
            {
                dimensions = value;
                OnPropertyChanged("Dimensions");
            }
        }

        private bool autoLoop = true;

        /// <summary>
        /// Automatically repeat playing
        /// </summary>
        public bool AutoLoop
        {
            get { return autoLoop; }
            set
            {
                if (autoLoop != value)
                {
                    autoLoop = value;
                    OnPropertyChanged("AutoLoop");
                }
            }
        }

        /// <summary>
        /// Maximum speed
        /// </summary>
        public int MaxSpeed
        {
            get { return maxSpeed; }
            set
            {
                if (value != maxSpeed)
                {
                    maxSpeed = value;
                    OnPropertyChanged("MaxSpeed");
                }
            }
        }

        public bool IsPlaying
        {
            get { return playMode != PlayMode.None; }
        }

        public bool IsPlayingBackwards
        {
            // Follows the current direction, so during AutoReverse it changes at each turn; the
            // tick raises its change notification at that point.
            get { return activePlayMode == PlayMode.Reverse; }
        }

        public bool IsPlayModeForward
        {
            get { return playMode == PlayMode.Forward; }
        }

        public bool IsPlayModeReverse
        {
            get { return playMode == PlayMode.Reverse; }
        }

        public bool IsPlayModeAutoReverse
        {
            get { return playMode == PlayMode.AutoReverse; }
        }

        public int MinSpeed
        {
            get { return minSpeed; }
            set
            {
                if (value != minSpeed)
                {
                    minSpeed = value;
                    OnPropertyChanged("MinSpeed");
                }
            }
        }

        /// <summary>
        /// Animation playback speed: frames / second
        /// </summary>
        public int Speed
        {
            get { return speed; }
            set
            {
                // Values below 1 become 1, so SetSpeed never divides by zero; for example 0 turns
                // into 1 and gives a 1000 ms interval.
                value = Math.Max(1, value);
                if (value != speed)
                {
                    speed = value;
                    // Applies the new interval to the timer at once, also while playing.
                    SetSpeed();
                    OnPropertyChanged("Speed");
                }
            }
        }

        /// <summary>
        /// Set all selection indexes to the start
        /// </summary>
        public void MoveToHomeIndex()
        {
            // Only play-enabled dimensions move; the others keep their index.
            foreach (var ds in Dimensions)
            {
                if (ds.IsPlayEnabled)
                {
                    ds.Current = ds.SelectionStart;
                }
            }
        }

        /// <summary>
        /// Set all selection indexes to the end value
        /// </summary>
        public void MoveToEndIndex()
        {
            foreach (var ds in Dimensions)
            {
                if (ds.IsPlayEnabled)
                {
                    ds.Current = ds.SelectionEnd;
                }
            }
        }

        public void Play()
        {
            playMode = PlayMode.Forward;
            activePlayMode = PlayMode.Forward;
            ApplyPlayMode();
        }

        public void PlayBackwards()
        {
            playMode = PlayMode.Reverse;
            activePlayMode = PlayMode.Reverse;
            ApplyPlayMode();
        }

        /// <summary>
        /// Play back and forth between start and end, reversing the direction at each end
        /// </summary>
        public void PlayAutoReverse()
        {
            playMode = PlayMode.AutoReverse;
            // Starts in the reverse direction, so the first pass runs from the current position
            // toward SelectionStart.
            activePlayMode = PlayMode.Reverse;
            ApplyPlayMode();
        }

        public void StopPlay()
        {
            playMode = PlayMode.None;
            ApplyPlayMode();
        }

        private void SetSpeed()
        {
            if (speed > 0)
            {
                // For example Speed 25 gives 40 ms and Speed 4 gives 250 ms.
                timer.Interval = TimeSpan.FromMilliseconds(1000.0 / speed);
            }
        }

        private void ApplyPlayMode()
        {
            if (playMode == PlayMode.None)
            {
                // Stopping unhooks the handler as well as stopping the timer, and clearing
                // playerDimensions makes any tick already queued return at once.
                timer.Stop();
                timer.Tick -= OnTimerTick;

                var frameRate = statusFrameRate;
                if (frameRate != null)
                {
                    frameRate.StringValue = string.Empty;
                }

                foreach (var ds in Dimensions)
                {
                    ds.IsPlaying = false;
                    // Tooltip updates are switched off while playing and back on here.
                    ds.IsUpdateTooltipTextEnabled = true;
                }
                playerDimensions = null;
            }
            else
            {
                foreach (var ds in Dimensions)
                {
                    ds.IsUpdateTooltipTextEnabled = false;
                }

                SetSpeed();
                // Restarting the clock keeps the first measured rate from including the idle time
                // before play began.
                frameTime = DateTime.Now;
                // Removing before adding keeps a single handler when a play method is called while
                // already playing.
                timer.Tick -= OnTimerTick;
                timer.Tick += OnTimerTick;
                timer.Start();

                // Index Count - 1 of the reversed copy is Dimensions[0], so the first dimension
                // steps fastest and later ones act as carries; with an empty Dimensions the index
                // starts at -1 and every tick goes straight to the end-of-range handling.
                playDimensionIndex = Dimensions.Count - 1;
                playerDimensions = new ImageDimensionViewCollection();
                for (int i = Dimensions.Count - 1; i >= 0; i--)
                {
                    playerDimensions.Add(Dimensions[i]);
                }
            }

            // All five flags are announced together because any mode change can alter each of
            // them.
            OnPropertyChanged("IsPlaying");
            OnPropertyChanged("IsPlayingBackwards");
            OnPropertyChanged("IsPlayModeForward");
            OnPropertyChanged("IsPlayModeReverse");
            OnPropertyChanged("IsPlayModeAutoReverse");
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            var playerDims = playerDimensions;
            if (playerDims == null)
            {
                return;
            }

            var now = DateTime.Now;
            var span = TimeSpan.FromTicks(now.Ticks - frameTime.Ticks);
            frameTime = now;

            // Actual frames per second from the time since the previous tick, for example 50 ms
            // gives 20; it can differ from Speed when the dispatcher is busy.
            var rate = 1000.0 / span.TotalMilliseconds;

            if (activePlayMode == PlayMode.Forward)
            {
                // move current index of active dimension
                while (playDimensionIndex >= 0)
                {
                    if (playDimensionIndex >= playerDims.Count)
                    {
                        break;
                    }

                    // try to increment current dimension
                    if (playerDims[playDimensionIndex].IsPlayEnabled && playerDims[playDimensionIndex].Current < playerDims[playDimensionIndex].SelectionEnd)
                    {
                        // After a successful step the index stays where it is, so the next tick
                        // starts again from this same dimension.
                        playerDims[playDimensionIndex].Current++;
                        break;
                    }

                    // An exhausted dimension goes back to SelectionStart before the carry, like an
                    // odometer digit. Example with Dimensions A (0 to 2) and B (0 to 1) and the
                    // index on A: ticks move A to 1 and 2, then A resets to 0 and B goes to 1,
                    // then A runs to 2 again. On the next tick neither can advance, so the index
                    // drops to B, B resets to 0 and the index falls to -1, which triggers the wrap
                    // below.
                    if (playerDims[playDimensionIndex].IsPlayEnabled)
                    {
                        playerDims[playDimensionIndex].Current = playerDims[playDimensionIndex].SelectionStart;
                    }

                    // try to increment next lower dimension
                    if (playDimensionIndex > 0 && playerDims[playDimensionIndex - 1].IsPlayEnabled && playerDims[playDimensionIndex - 1].Current < playerDims[playDimensionIndex - 1].SelectionEnd)
                    {
                        // The carry only reaches the neighbour; if that cannot advance either, the
                        // index drops and the loop repeats one level down, and a dimension that is
                        // not play-enabled is neither stepped nor reset.
                        playerDims[playDimensionIndex - 1].Current++;
                        break;
                    }

                    // no dimension can be incremented
                    // try lower dimension
                    playDimensionIndex--;
                }
            }
            else
            {
                // move current index of active dimension
                while (playDimensionIndex >= 0)
                {
                    if (playDimensionIndex >= playerDims.Count)
                    {
                        break;
                    }

                    // try to decrement current dimension
                    if (playerDims[playDimensionIndex].IsPlayEnabled && playerDims[playDimensionIndex].Current > playerDims[playDimensionIndex].SelectionStart)
                    {
                        playerDims[playDimensionIndex].Current--;
                        break;
                    }

                    // Mirror of the forward branch: an exhausted dimension goes back to
                    // SelectionEnd and the carry decrements the neighbour.
                    if (playerDims[playDimensionIndex].IsPlayEnabled)
                    {
                        playerDims[playDimensionIndex].Current = playerDims[playDimensionIndex].SelectionEnd;
                    }

                    // try to decrement next lower dimension
                    if (playDimensionIndex > 0 && playerDims[playDimensionIndex - 1].IsPlayEnabled && playerDims[playDimensionIndex - 1].Current > playerDims[playDimensionIndex - 1].SelectionStart)
                    {
                        playerDims[playDimensionIndex - 1].Current--;
                        break;
                    }

                    // no dimension can be decremented
                    // try lower dimension
                    playDimensionIndex--;
                }
            }

            // A negative index means every enabled dimension ran out of its selection during this
            // tick.
            if (playDimensionIndex < 0)
            {
                // The loop has already reset enabled dimensions to the start (forward) or end
                // (reverse); AutoReverse instead moves them to the opposite end and flips
                // activePlayMode, while the other modes put them where the next pass in the same
                // direction begins.
                if (activePlayMode == PlayMode.Forward)
                {
                    // at end of selected frames
                    if (playMode == PlayMode.AutoReverse)
                    {
                        // automatically reverse direction
                        MoveToEndIndex();
                        activePlayMode = PlayMode.Reverse;
                        OnPropertyChanged("IsPlayingBackwards");
                    }
                    else
                    {
                        // restart loop at beginning
                        MoveToHomeIndex();
                    }
                }
                else
                {
                    // at beginning of selected frames
                    if (playMode == PlayMode.AutoReverse)
                    {
                        // automatically reverse direction
                        MoveToHomeIndex();
                        activePlayMode = PlayMode.Forward;
                        OnPropertyChanged("IsPlayingBackwards");
                    }
                    else
                    {
                        // restart loop at end
                        MoveToEndIndex();
                    }
                }

                // restart loop for next frame
                if (AutoLoop)
                {
                    // The next pass starts again from the first entry of Dimensions; without
                    // AutoLoop, StopPlay ends play after this single pass, also in AutoReverse
                    // mode.
                    playDimensionIndex = playerDims.Count - 1;
                }

                else
                {
                    StopPlay();
                    return;
                }
            }

            if (statusFrameRate != null)
            {
                // N0 shows the rate with no decimals, for example 24.6 is shown as 25.
                statusFrameRate.StringValue = rate.ToString("N0");
            }
        }
    }
}
