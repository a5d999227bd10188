/*
 * Stores one instance's measured row as a new FeatureVector assigned to
 * RegionInstance.FeatureVector, with doubles rounded to five decimals.
 */
using System;
using Zenlelio.Micro.Analyzing.Regions;

namespace Zenlelio.Micro.Analyzing.Measurement
{
    public class FeatureWriterRegionInstance : FeatureWriterBase
    {
        private FeatureVector curFeatureVector;
        private int featureCount;
        private bool newLine;

        public FeatureWriterRegionInstance(int featureCount)
        {
            this.featureCount = featureCount;
            newLine = true;
        }


        public override void Close()
        {
            this.newLine = true;
        }

        /// <summary>
        /// Out-of-range columns return before anything else, so a row whose writes are all out of
        /// range leaves the instance's vector unchanged. The first valid Write after NextRow or
        /// Close creates the vector, so by then RegionInstance must point at the instance being
        /// written.
        /// </summary>
        public override void Write(int icolumn, object val)
        {
            // Write nutzt den nachfolgenden Idx aus SetX/Y/Column...
            if (icolumn < 0 || featureCount <= icolumn)
                return;

            if (newLine)
            {
                this.curFeatureVector = new FeatureVector(featureCount);
                this.RegionInstance.FeatureVector = curFeatureVector;
                newLine = false;
            }
            // var-Wert: Kopie anlegen
            object value;
            if (val is Double)
            {
                value = Math.Round((Double)val, 5);
            }
            else
            {
                value = val;

            }

            curFeatureVector[icolumn] = value;

        }

        public override void NextRow()
        {
            newLine = true;
        }
    }
}
