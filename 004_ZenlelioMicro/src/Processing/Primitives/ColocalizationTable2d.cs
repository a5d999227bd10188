/*
 * Computes colocalization statistics for two channels from their thresholds, optionally limited to
 * the selected scatter-plot regions. Execute locks only the input images, because it writes no
 * image output. It stores the computed ImageStats for callers to read through Stats afterwards.
 */
using System;
using System.Windows;
using CyriTix;
using CyriTix.Primitives;
using static Zenlelio.Micro.Processing.ScatterPlot;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class ColocalizationTable2d : ImageProcessingPrimitive2d
    {
        #region Members

        /// <summary>
        /// Holds the result of the most recent Execute call; it is replaced on each run.
        /// </summary>
        private ImageStats stats;

        #endregion

        #region Properties

        public Int32 IndexHorizontal { get; set; }

        public Int32 IndexVertical { get; set; }

        public Int32 ThresholdHorizontal { get; set; }

        public Int32 ThresholdVertical { get; set; }

        public Quadrants Quadrant { get; set; }

        /// <summary>
        /// Read-only to callers; only Execute sets it.
        /// </summary>
        public ImageStats Stats
        {
            get
            {
                return this.stats;
            }
        }

        public ScatterRegions ScatterRegions { get; set; }

        #endregion

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Gray8:
                case PixelType.Gray16:
                case PixelType.Gray32Float:
                case PixelType.Int16:
                    return true;

                default:
                    return false;
            }
        }

        public override void Execute()
        {
            using (ImageDataLock inputLock = new ImageDataLock(InputArray))
            {
                // Selected scatter regions narrow the statistics; without any, only the two
                // thresholds are used. Quadrant is not passed to either call.
                if (this.ScatterRegions != null
                    && this.ScatterRegions.HasSelectedRegions)
                {
                    this.stats = this.ExecuteOnData(InputArray.ToDataArray(), ThresholdHorizontal, ThresholdVertical, this.ScatterRegions);
                }
                else
                {
                    this.stats = this.ExecuteOnData(InputArray.ToDataArray(), ThresholdHorizontal, ThresholdVertical);
                }
            }
        }
    }
}
