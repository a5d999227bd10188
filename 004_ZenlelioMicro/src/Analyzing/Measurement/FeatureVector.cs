/*
 * Holds a fixed number of measured feature values as untyped objects with direct indexed access;
 * GetValue converts them to double for numeric use and for the debugger display.
 */
using System.Linq;
using System.Text;

namespace Zenlelio.Micro.Analyzing.Measurement
{
    [System.Diagnostics.DebuggerDisplay("{GetDebugText()}")]
    public class FeatureVector
    {
        object[] features;

        public FeatureVector(int size)
        {
            features = new object[size];
        }

        public object[] Features
        {
            get { return features; }
        }

        public int Count
        {
            get { return features.Length; }
        }
        public object this[int index]
        {
            get { return features[index]; }
            set { features[index] = value; }
        }

        /// <summary>
        /// Boxed ints and doubles are converted; anything else, including null or a string, gives
        /// 0.
        /// </summary>
        public double GetValue(int index)
        {
            double value = 0;

            object obj = features[index];
            if (obj is int)
            {
                value = (int)obj;
            }
            else if (obj is double)
            {
                value = (double)obj;
            }

            return value;
        }

        private string GetDebugText()
        {
            StringBuilder sb = new StringBuilder();
            // Joins all values as doubles with commas, so 3, 7 and a string show as "3, 7, 0".
            for (int iF = 0; iF < features.Length; iF++)
            {
                sb.AppendFormat("{0}", GetValue(iF));

                if (iF < features.Length - 1) sb.Append(", ");
            }
            return sb.ToString();
        }
    }
}
