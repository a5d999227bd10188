/*
 * Keeps a count, a running mean and a running sum of squared deviations that are updated with each
 * pushed value (Welford's method). Mean, sample variance and standard deviation are therefore
 * available at any time without storing the values.
 */
using System;

namespace Zenlelio.Micro.Acquisition.Processing
{
    /// <summary>
    /// This class allows to accumulate data values (can be pushed one at a time) and
    /// to compute the mean (average), variance and standard deviation. 
    /// The algorithm used here is a online algorithm, i.e. in real-time. 
    /// It does not calculate the result from the accumulated data
    /// but does compute intermediate values as data is pushed in.
    /// 
    /// To clear the statistics call Clear(), also use this function before fistr use.
    /// </summary>
    internal class RunningStat
    {
        int n;
        /// <summary>
        /// oldM and newM are the mean before and after the latest push; oldS and newS are the sum
        /// of squared deviations before and after it.
        /// </summary>
        double oldM;
        double newM;
        double oldS;
        double newS;

        public RunningStat()
        {
            Clear();
        }

        public int NumberOfDataValues
        {
            get { return n; }
        }

        public void Clear()
        {
            n = 0;
            // need not clear any other members here since the push logic will handle it at n == 0
        }

        public void Push(double x)
        {
            n++;

            if (n == 1)
            {
                // Initial values
                oldM = newM = x;
                // newS is not set here. This is harmless because GetVariance returns 0 until n
                // reaches 2.
                oldS = 0.0;
            }
            else
            {
                // Worked example, pushing 2 then 4: at n=2, newM = 2 + 2/2 = 3 and newS = 0 + 2*1
                // = 2, giving a variance of 2/(2-1) = 2.
                newM = oldM + (x - oldM) / n;
                newS = oldS + (x - oldM) * (x - newM);

                // Prepare next iteration
                oldM = newM;
                oldS = newS;
            }
        }

        public double GetMean()
        {
            if (n > 0)
            {
                return newM;
            }
            else
            {
                return 0.0;
            }
        }

        public double GetVariance()
        {
            if (n > 1)
            {
                // Divides by n-1, which gives the sample variance.
                return newS / (n - 1);
            }
            else
            {
                return 0.0;
            }
        }

        public double GetStandardDeviation()
        {
            return Math.Sqrt(GetVariance());
        }

        public RunningStat Clone()
        {
            // Copies every field, so the clone then evolves independently of the original.
            return new RunningStat
            {
                n = n,
                oldM = oldM,
                newM = newM,
                oldS = oldS,
                newS = newS
            };
        }
    }
}
