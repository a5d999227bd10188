/*
 * Shows managed and system memory figures and lets the user force a collection and see how long it
 * took. A dispatcher timer refreshes the figures every two seconds. Total managed memory and a new
 * MemoryInfo are read on every tick. The handle, heap and collection figures come from .NET CLR
 * Memory performance counters, and are read only while IsPerformanceCountersEnabled is set. The
 * counters are created on the first enable and kept afterwards.
 */
namespace Zenlelio.Micro.ViewModels
{
    using System;
    using System.Diagnostics;
    using System.Windows.Input;
    using System.Windows.Threading;
    using Zenlelio.Micro.Reflection;

    [DataContextEntry("MemoryStatusViewModel", 0)]
    public class MemoryStatusViewModel : BindableBase
    {
        private long totalMemoryGC;
        private int globalHandleCount;
        private string glocalTimingInfo;
        private long largeObjectHeapSize;
        private long gen2HeapSize;
        private int gen2Collections;
        private MemoryInfo systemMemoryInfo;
        private bool isPerformanceCountersEnabled;

        /// <summary>
        /// Created together on the first enable; any that fail to be created stay null, and every
        /// read in Timer_Tick checks for null.
        /// </summary>
        private PerformanceCounter handleCountCounter;
        private PerformanceCounter largeObjectHeapSizeCounter;
        private PerformanceCounter gen2HeapSizeCounter;
        private PerformanceCounter gen2CollectionsCounter;

        private DispatcherTimer timer = new DispatcherTimer();

        public MemoryStatusViewModel()
        {
            this.timer.Interval = TimeSpan.FromSeconds(2);
            this.timer.Tick += this.Timer_Tick;
            this.timer.Start();
        }

        public MemoryInfo SystemMemoryInfo
        {
            get { return this.systemMemoryInfo; }
        }

        public MemoryManagerSetting MemoryManagerSetting
        {
            get
            {
                return MemoryManager.Setting;
            }

            set
            {
                MemoryManager.Setting = value;
                this.OnPropertyChanged("MemoryManagerSetting");
            }
        }

        public bool IsPerformanceCountersEnabled
        {
            get
            {
                return this.isPerformanceCountersEnabled;
            }

            set
            {
                var current = this.isPerformanceCountersEnabled;
                this.isPerformanceCountersEnabled = value;
                // Only a change from false to true creates counters; disabling stops the reads in
                // Timer_Tick but keeps the counters for a later enable.
                if (value == true && current == false)
                {
                    this.EnablePerformanceCounters();
                }

                this.OnPropertyChanged("IsPerformanceCountersEnabled");
            }
        }

        public long TotalMemoryGC
        {
            get { return this.totalMemoryGC; }
        }

        public long GCHandleCount
        {
            get { return this.globalHandleCount; }
        }

        public long Gen2HeapSize
        {
            get { return this.gen2HeapSize; }
        }

        public long LargeObjectHeapSize
        {
            get { return this.largeObjectHeapSize; }
        }

        public long Gen2Collections
        {
            get { return this.gen2Collections; }
        }

        public void DoGarbageCollection()
        {
            Cursor currentCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
            var watch = Stopwatch.StartNew();
            // GC.Collect(n) collects generations 0 through n, so each of the three calls covers
            // more than the one before.
            GC.Collect(0);
            watch.Stop();
            double time1 = watch.Elapsed.TotalMilliseconds;
            // The stopwatch restarts without a reset, so each time is cumulative. If the first
            // collection takes 1 ms and the second 2 ms, time2 reads 3 ms. time3 also includes
            // waiting for finalizers.
            watch.Start();
            GC.Collect(1);
            watch.Stop();
            double time2 = watch.Elapsed.TotalMilliseconds;
            watch.Start();
            GC.Collect(2);
            GC.WaitForPendingFinalizers();
            double time3 = watch.Elapsed.TotalMilliseconds;

            // The field is set directly, so the explicit notification below is what makes the view
            // re-read GCTimingInfo.
            this.glocalTimingInfo = string.Format(
                "GC(0,1,2) = {0:N1}, {1:N1}, {2:N1} ms",
                time1,
                time2,
                time3);
            Mouse.OverrideCursor = currentCursor;
            this.OnPropertyChanged("GCTimingInfo");
        }

        public string GCTimingInfo
        {
            get { return this.glocalTimingInfo; }
        }

        private void EnablePerformanceCounters()
        {
            // Prevents the counters from being created twice; if the first attempt failed this is
            // still null, so the next enable tries again.
            if (this.handleCountCounter != null)
            {
                return;
            }

            var processName = Process.GetCurrentProcess().ProcessName;
            try
            {
                // Counter instances are looked up by process name. A failure is swallowed:
                // counters created before it are kept and the rest stay null.
                this.handleCountCounter = new PerformanceCounter(".NET CLR Memory", "# GC Handles", processName);
                this.largeObjectHeapSizeCounter = new PerformanceCounter(".NET CLR Memory", "Large Object Heap size", processName);
                this.gen2HeapSizeCounter = new PerformanceCounter(".NET CLR Memory", "Gen 2 heap size", processName);
                this.gen2CollectionsCounter = new PerformanceCounter(".NET CLR Memory", "# Gen 2 Collections", processName);
            }
            catch
            {
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // Passing false reads the value without forcing a collection first.
            this.totalMemoryGC = System.GC.GetTotalMemory(false);

            this.systemMemoryInfo = new MemoryInfo();

            this.OnPropertyChanged("TotalMemoryGC");

            if (this.isPerformanceCountersEnabled)
            {
                if (this.handleCountCounter != null)
                {
                    // NextValue returns a float, which is truncated to int here.
                    this.globalHandleCount = (int)this.handleCountCounter.NextValue();
                }

                if (this.gen2CollectionsCounter != null)
                {
                    this.gen2Collections = (int)this.gen2CollectionsCounter.NextValue();
                }

                if (this.gen2HeapSizeCounter != null)
                {
                    this.gen2HeapSize = (long)this.gen2HeapSizeCounter.NextValue();
                }

                if (this.largeObjectHeapSizeCounter != null)
                {
                    this.largeObjectHeapSize = (long)this.largeObjectHeapSizeCounter.NextValue();
                }

                this.OnPropertyChanged("GCHandleCount");
                this.OnPropertyChanged("Gen2HeapSize");
                this.OnPropertyChanged("LargeObjectHeapSize");
                this.OnPropertyChanged("Gen2Collections");
            }

            this.OnPropertyChanged("SystemMemoryInfo");
        }
    }
}
