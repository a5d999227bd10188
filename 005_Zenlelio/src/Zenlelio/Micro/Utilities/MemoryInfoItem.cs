/*
 * Records the average time and managed-memory growth of a repeated piece of work. Call
 * StartMeasure first: it forces a garbage collection, notes total memory and starts the timer.
 * StopMeasure then divides elapsed time and memory growth by the repetition count.
 */
using System;

namespace Zenlelio.Micro.Utilities
{
    public class MemoryInfoItem
    {
        #region members
        string text;
        double memStart = 0d;
        double bytes = 0d;
        double seconds = 0d;
        #endregion

        #region properties
        public string Text
        {
            get { return text; }
        }
        public String BytesString
        {
            get {
                // The "N" format adds group separators and uses the current culture.
                return bytes.ToString("N");
            }
        }
        public double Bytes
        {
            get
            {
                return this.bytes;
            }
        }
        public double Seconds
        {
            get
            {
                return this.seconds;
            }
        }
        public String SecondsString
        {
            get
            {
                return ms.FormatString(1,"",seconds);
            }
        }
        #endregion
        #region construction
        public MemoryInfoItem(String text)
        {
            this.text = text;
        }
        #endregion
        #region methods
        MeasTime ms = new MeasTime();
        public void StartMeasure()
        {
            memStart = GC.GetTotalMemory(true);
            ms.Start();
        }
        public void StopMeasure(int count)
        {
            // Counts below one are treated as one, so the averages are never divided by zero or by
            // a negative number.
            if (count < 1 )
            {
                count = 1;
            }
            seconds = ms.Stop()/count;
            // Passing true collects garbage before reading memory, so freed temporaries are not
            // counted. For example, 4,000,000 bytes of growth over a count of 1000 gives 4000
            // bytes.
            var currentMem = GC.GetTotalMemory(true);
            bytes = (currentMem - memStart)/count;
        }
       public void StopMeasureNoMem(int count)
        {
            if (count < 1 )
            {
                count = 1;
            }
            seconds = ms.Stop()/count;
            bytes = 0;
        }
        #endregion

    }
}
