/*
 * Stores one instance's drawing values, unrounded, as a new FeatureVector assigned to
 * RegionInstance.ShapeVector.
 */
using Zenlelio.Micro.Analyzing.Regions;

namespace Zenlelio.Micro.Analyzing.Measurement
{
    public class ShapeWriterRegionInstance : FeatureWriterBase
    {
        private FeatureVector curFeatureVector;
        private int featureCount;
        private bool newLine;

        /// <summary>
        /// Columns are the draw features, then the annotations, then one extra slot; 3 draw
        /// features and 2 annotations give 6 columns, indexed 0 to 5.
        /// </summary>
        public ShapeWriterRegionInstance(int drawFeatureCount, int annoCount)
        {
            this.featureCount = drawFeatureCount + annoCount + 1; // AreSelected
            newLine = true;
        }

        public override void Close()
        {
            this.newLine = true;
        }

        /// <summary>
        /// The vector is created on the first in-range Write after construction, NextRow or Close.
        /// </summary>
        public override void Write(int icolumn, object val)
        {
            // Write nutzt den nachfolgenden Idx aus SetX/Y/Column...
            if (icolumn < 0 || featureCount <= icolumn)
                return;

            if (newLine)
            {
                this.curFeatureVector = new FeatureVector(featureCount);
                this.RegionInstance.ShapeVector = curFeatureVector;
                newLine = false;
            }

            curFeatureVector[icolumn] = val;

        }

        public override void NextRow()
        {
            this.newLine = true;
        }
    }
}
