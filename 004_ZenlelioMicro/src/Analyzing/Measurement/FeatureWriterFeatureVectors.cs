/*
 * Appends measured rows to a FeatureVectors collection, one FeatureVector per row, with doubles
 * rounded to five decimals.
 */
using System;
using Zenlelio.Micro.Analyzing.Regions;

namespace Zenlelio.Micro.Analyzing.Measurement
{
    public class FeatureWriterFeatureVectors : FeatureWriterBase
    {
        private int irow = 0;
        private bool newLine = true;
        private FeatureVectors featureVectors;
        private FeatureVector curFeatureVector;
        private int featureCount;

        public FeatureWriterFeatureVectors(FeatureVectors featureVectors)
        {
            this.featureVectors = featureVectors;
            this.featureCount = this.featureVectors.FeatureCount;
            this.irow = 0;
            this.newLine = true;
        }

        /// <summary>
        /// Resets the writer so the next Write starts a fresh vector, just as after NextRow.
        /// </summary>
        public override void Close()
        {
            this.irow = 0;
            this.newLine = true;
        }

        /// <summary>
        /// A row's vector is created and appended on the first in-range Write after construction,
        /// NextRow or Close, and later writes fill the same vector, so a row with no valid writes
        /// adds nothing. Example: Write(0, 1.234567), Write(1, 2), NextRow yields one vector
        /// {1.23457, 2}.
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

            if (featureVectors != null)
            {
                if (newLine)
                {
                    this.curFeatureVector = new FeatureVector(featureCount);
                    featureVectors.Add(curFeatureVector);
                    newLine = false;
                }
                if (icolumn < this.featureVectors.FeatureCount)
                {
                    curFeatureVector[icolumn] = value;
                }
            }
        }

        public override void NextRow()
        {
            irow++;
            newLine = true;
        }

    }
}
