/*
 * Stores one row of values into a caller-owned array, one slot per column index, with doubles
 * rounded to five decimals.
 */
using System;
using Zenlelio.Micro.Analyzing.Regions;

namespace Zenlelio.Micro.Analyzing.Measurement
{
    public class FeatureWriterArray : FeatureWriterBase
    {

        private object[] features = null;
        private int featureCount;

        public FeatureWriterArray(object[] features)
        {
            this.features = features;
            featureCount = features.Length;
        }


        /// <summary>
        /// Columns outside 0 to the array's length minus one are ignored. NextRow does nothing, so
        /// every row overwrites the same slots.
        /// </summary>
        public override void Write(int icolumn, object val)
        {
            // Write nutzt den nachfolgenden Idx aus SetX/Y/Column...
            if (icolumn < 0 || featureCount <= icolumn)
                return;

            object value;
            if (val is Double)
            {
                value = Math.Round((Double)val, 5);
            }
            else
            {
                value = val;

            }

            if (features != null)
                features[icolumn] = value;
        }

        public override void NextRow()
        {

        }
    }
}
