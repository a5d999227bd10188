/*
 * Collects timestamps during a protocol run and writes timing statistics for them to
 * TimeStampLog.csv in the temp folder. StartLogging clears the list and Write appends one stamp.
 * StopLogging computes each stamp's offset from the first, the gap to the stamp before it, and
 * that gap's excess over the smallest gap, then writes the rows and a summary and clears the list.
 */
using System;
using System.Collections.Generic;

using System.IO;

using Zenlelio.Micro;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol
{
    public partial class LowLevelProtocolDispatcher
    {
        /// <summary>
        /// A TimeStampWriter for debugging reasons.
        /// </summary>
        public class TimeStampWriter
        {
            #region Private Fields
            private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(LowLevelProtocolDispatcher.TimeStampWriter));
            #endregion Private Fields

            #region Private Fields
            /// <summary>
            /// Stamps are kept in arrival order; the statistics take index 0 as the reference
            /// point.
            /// </summary>
            private List<System.DateTime> timeStampLogArray = new List<DateTime>();
            #endregion Private Fields

            #region Public Methods
            public void StartLogging()
            {
                // clear old data
                timeStampLogArray.Clear();
            }

            public void StopLogging()
            {
                // With fewer than two stamps there is no gap to measure, so nothing is written and
                // the list is left as it is.
                if (timeStampLogArray.Count > 1)
                {
                    List<double> a = new List<double>();
                    List<double> b = new List<double>();
                    List<double> c = new List<double>();
                    double min = Double.PositiveInfinity;
                    double max = Double.NegativeInfinity;
                    double averageTime = Double.PositiveInfinity;

                    // a holds milliseconds since the first stamp; stamps at t0, t0+10 and t0+25
                    // give 0, 10, 25.
                    a.Add(0);
                    for (int i = 1; i < timeStampLogArray.Count; i++)
                    {
                        TimeSpan span = timeStampLogArray[i].Subtract(timeStampLogArray[0]);
                        a.Add(span.TotalMilliseconds);
                    }

                    // b holds the gap to the previous stamp, giving 0, 10, 15. Index 0 is a
                    // placeholder and is left out of min and the average.
                    b.Add(0);
                    for (int i = 1; i < a.Count; i++)
                    {
                        b.Add(a[i] - a[i - 1]); // safe: a and timeStampLogArray has same size ...
                    }

                    for (int i = 1; i < b.Count; i++)
                    {
                        if (b[i] < min)
                        {
                            min = b[i];
                        }
                    }

                    // c holds each gap minus the smallest gap, giving 0, 0, 5, and max is the
                    // largest of these.
                    c.Add(0);
                    for (int i = 1; i < a.Count; i++)
                    {
                        c.Add(b[i] - min);
                    }

                    for (int i = 1; i < c.Count; i++)
                    {
                        if (c[i] > max)
                        {
                            max = c[i];
                        }
                    }

                    averageTime = 0;
                    for (int i = 1; i < b.Count; i++)
                    {
                        averageTime += b[i];
                    }
                    // Averages over the Count-1 real gaps: (10 + 15) / 2 = 12.5.
                    averageTime = averageTime / (b.Count - 1);


                    string logFile = Path.Combine(Path.GetTempPath(), "TimeStampLog.csv");
                    // false overwrites the file each time, so only the latest run is kept.
                    using (StreamWriter sw = new StreamWriter(logFile, false))
                    {
                        string logEntry = String.Empty;

                        logEntry = "CaptureTime (absolute);CaptureTime (relative);Distance to frame before;Deviation";
                        sw.WriteLine(logEntry);
                        for (int i = 0; i < a.Count; i++)
                        {
                            logEntry = PropertyConverter.GetRoundTripFormatStringFromDateTime(timeStampLogArray[i])
                                    + ";" + String.Format("{0:00.000}", a[i])
                                    + ";" + String.Format("{0:00.000}", b[i])
                                    + ";" + String.Format("{0:00.000}", c[i]);
                            sw.WriteLine(logEntry);
                        }
                        sw.WriteLine(String.Empty);
                        sw.WriteLine("shortest time:;" + String.Format("{0:00.000}", min));
                        // The longest gap is reported as min + max, for example 10 + 5 = 15.
                        sw.WriteLine("longest time:;" + String.Format("{0:00.000}", min + max));
                        sw.WriteLine("average time:;" + String.Format("{0:00.000}", averageTime));
                        sw.WriteLine("Maximal deviation:;" + String.Format("{0:00.000}", max));
                    }

                    // clear old data
                    timeStampLogArray.Clear();
                }
            }

            public void Write(string key, DateTime timeStamp)
            {
                timeStampLogArray.Add(timeStamp);
            }
            #endregion Public Methods
        }
    }

}
