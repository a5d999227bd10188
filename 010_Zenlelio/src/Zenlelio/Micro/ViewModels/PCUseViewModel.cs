/*
 * Samples machine load on a half-second dispatcher timer and rates it Normal, Busy or Critical for
 * the UI. Every tick reads total processor time from a performance counter and available physical
 * memory. Every tenth tick it also reads free disk space for the save folder. The values are
 * published through properties that notify only on change, and SetPCState then derives the state
 * from processor use and memory. Sampling runs only while IsEnabled is true; disabling drops the
 * timer, so enabling again builds a new one.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Controls;
using System.Windows.Threading;
using Zenlelio.Micro.Win32;

namespace Zenlelio.Micro.ViewModels
{
    public class PCUseViewModel : BindableBase
    {
        /// <summary>
        /// These threshold fields are static, so a value set through the properties applies to
        /// every instance.
        /// </summary>
        private static int highCPUUsageSituationThreshold = 60;
        private static int criticalCPUUsageSituationThreshold = 80;

        private static int lowFreeDiskSpaceSituationThreshold;
        private static int criticalFreeDiskSpaceSituationThreshold;

        private DispatcherTimer timer;

        private long freeMemory;
        private long freeDiskSpace;
        private double cpuUsage;
        /// <summary>
        /// Counts ticks so that disk space is read only on every tenth sample.
        /// </summary>
        private uint sampleCounter;
        
        PerformanceCounter cpuCounter;

        private PCState state;

        public enum PCState
        {
            Normal = 0,
            Busy,
            Critical
        }

        public PCUseViewModel()
        {
            // The "_Total" instance of "% Processor Time" gives the percentage for all processors
            // combined.
            cpuCounter = new PerformanceCounter();
            cpuCounter.CategoryName = "Processor";
            cpuCounter.CounterName = "% Processor Time";
            cpuCounter.InstanceName = "_Total";
        }

        public static int HighCPUUsageSituationThreshold
        {
            get { return highCPUUsageSituationThreshold; }
            set { highCPUUsageSituationThreshold = value; }
        }

        public static int CriticalCPUUsageSituationThreshold
        {
            get { return criticalCPUUsageSituationThreshold; }
            set { criticalCPUUsageSituationThreshold = value; }
        }

        public static int LowFreeDiskSpaceSituationThreshold
        {
            get { return lowFreeDiskSpaceSituationThreshold; }
            set { lowFreeDiskSpaceSituationThreshold = value; }
        }

        public static int CriticalFreeDiskSpaceSituationThreshold
        {
            get { return criticalFreeDiskSpaceSituationThreshold; }
            set { criticalFreeDiskSpaceSituationThreshold = value; }
        }

        public PCState State
        {
            get { return this.state; }
            private set
            {
                // Equality check, so a tick that keeps the same state raises no event.
                if (this.state != value)
                {
                    this.state = value;
                    OnPropertyChanged("State");
                }
            }
        }

        /// <summary>
        /// The free memory in bytes.
        /// </summary>
        public long FreeMemory
        {
            get { return this.freeMemory; }
            private set
            {
                if (this.freeMemory != value)
                {
                    this.freeMemory = value;
                    OnPropertyChanged("FreeMemory");
                }
            }
        }

        /// <summary>
        /// The free disk space in bytes.
        /// </summary>
        public long FreeDiskSpace
        {
            get { return this.freeDiskSpace; }
            private set
            {
                if (this.freeDiskSpace != value)
                {
                    this.freeDiskSpace = value;
                    OnPropertyChanged("FreeDiskSpace");
                }
            }
        }

        /// <summary>
        /// The cpu usage in percent.
        /// </summary>
        public double CpuUsage
        {
            get { return this.cpuUsage; }
            private set
            {
                if (this.cpuUsage != value)
                {
                    this.cpuUsage = value;
                    OnPropertyChanged("CpuUsage");
                }
            }
        }

        public bool IsEnabled
        {
            get
            {
                // Returns false both when no timer exists and when one exists but is stopped.
                return this.timer != null && this.timer.IsEnabled;
            }

            set
            {
                this.EnableTimer(value);
            }
        }

        private void EnableTimer(bool enable)
        {
            if (enable == true)
            {
                // A timer that exists but is stopped is restarted instead of replaced, so
                // OnTimerTick is never attached twice.
                if (this.timer != null)
                {
                    this.timer.IsEnabled = true;
                    return;
                }//if
                // A DispatcherTimer ticks on the dispatcher of the thread that creates it.
                // TakeSnapshot and its change events therefore run on the thread that enabled
                // sampling.
                this.timer = new DispatcherTimer();
                this.timer.Tick += OnTimerTick;
                this.timer.Interval = TimeSpan.FromSeconds(0.5);
                this.timer.Start();
            }
            else
            {
                if (this.timer != null)
                {
                    this.timer.Stop();
                    // Detaches the handler before dropping the reference, so the old timer can no
                    // longer call OnTimerTick.
                    this.timer.Tick -= OnTimerTick;
                    this.timer = null;
                }//if
            }//else
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            this.TakeSnapshot();
        }

        private void TakeSnapshot()
        {
            this.sampleCounter++;
            Process process = Process.GetCurrentProcess();
            long memoryAvailablePhysical = MemoryInfo.CurrentAvailablePhysicalMemory;

            // A processor-time counter reports a rate between two calls, so the first NextValue
            // returns 0. Later values cover roughly the half-second since the previous tick.
            double cpuUsage = this.cpuCounter.NextValue();
            // True on ticks 10, 20, 30 and so on, which is every five seconds at the 0.5 s
            // interval.
            bool getDiskSpace = (this.sampleCounter % 10 == 0);

            ulong freeBytesAvailable = 0, diskBytes = 0, freeDiskBytes = 0;
            if (getDiskSpace)
            {
                // A saved path is read only when the standard-folder option is off. Any path that
                // does not exist, including an empty one, falls back to the user folder below.
                var path = string.Empty;
                if (!Options.Instance.GetValue("IsSavePathStandardWindowsFolder", true))
                {
                    path = Options.Instance.GetValue("SavingPath", string.Empty);
                }

                if (!Directory.Exists(path))
                {
                    path = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.AxioVisionUserPath);
                }

                // GetDiskFreeSpaceEx writes the bytes available to the calling user into the first
                // argument. If the call fails, FreeDiskSpace keeps its previous value.
                if (NativeMethods.GetDiskFreeSpaceEx(path, out freeBytesAvailable, out diskBytes, out freeDiskBytes))
                {
                    this.FreeDiskSpace = (long)freeBytesAvailable;
                }
            }

            // Memory and processor use are updated on every tick, and the state is rated after
            // both are set.
            this.FreeMemory = memoryAvailablePhysical;
            this.CpuUsage = cpuUsage;
            this.SetPCState();
        }

        private void SetPCState()
        {

            // Critical is tested first, so it wins. At 85% processor the state is Critical
            // whatever the memory; at 70% with ample memory it is Busy; at 50% with memory under
            // the low limit but above the critical one it is also Busy. The comparisons are
            // strict, so exactly 80% gives Busy and exactly 60% gives Normal.
            // These figures use the default thresholds, 80 and 60.
            if (this.CpuUsage > CriticalCPUUsageSituationThreshold || this.FreeMemory < MemoryManager.CriticalLowMemorySituationThreshold)
            {
                this.State = PCState.Critical;
            }
            else if (this.CpuUsage > HighCPUUsageSituationThreshold || this.FreeMemory < MemoryManager.LowMemorySituationThreshold)
            {
                this.State = PCState.Busy;
            }
            else
            {
                this.State = PCState.Normal;
            }
        }
    }
}
