// Added (absent from the first commit): counts the frames that arrive between Start and Stop and gives their rate; used by the cameras (live and continuous) and the experiment view models.
using System.ComponentModel;
using System.Diagnostics;

namespace Zenlelio.Micro.Diagnostics
{
    /// <summary>
    /// Measures the frame rate of live or continuous acquisition: each <see cref="NextFrameArrived"/>
    /// counts one frame; <see cref="FramesPerSecond"/> is the rate since <see cref="Start"/>.
    /// </summary>
    public class FramesPerSecondCalculator : INotifyPropertyChanged
    {
        private readonly Stopwatch stopwatch = new Stopwatch();
        private readonly object syncRoot = new object();
        private long frameCount;
        private double framesPerSecond;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Frames per second counted since <see cref="Start"/> (0 before the first frame).
        /// </summary>
        public double FramesPerSecond
        {
            get { return this.framesPerSecond; }
        }

        /// <summary>
        /// Starts a new measurement: the frame count and the rate go back to zero.
        /// </summary>
        public void Start()
        {
            lock (this.syncRoot)
            {
                this.frameCount = 0;
                this.stopwatch.Restart();
            }

            this.SetFramesPerSecond(0.0);
        }

        /// <summary>
        /// Ends the measurement; the last rate stays.
        /// </summary>
        public void Stop()
        {
            lock (this.syncRoot)
            {
                this.stopwatch.Stop();
            }
        }

        /// <summary>
        /// Counts one frame and updates the rate.
        /// </summary>
        public void NextFrameArrived()
        {
            double rate;
            lock (this.syncRoot)
            {
                if (!this.stopwatch.IsRunning)
                {
                    this.frameCount = 0;
                    this.stopwatch.Restart();
                }

                this.frameCount++;
                double seconds = this.stopwatch.Elapsed.TotalSeconds;
                rate = seconds > 0.0 ? this.frameCount / seconds : 0.0;
            }

            this.SetFramesPerSecond(rate);
        }

        private void SetFramesPerSecond(double value)
        {
            if (this.framesPerSecond != value)
            {
                this.framesPerSecond = value;
                PropertyChangedEventHandler handler = this.PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs("FramesPerSecond"));
                }
            }
        }
    }
}
