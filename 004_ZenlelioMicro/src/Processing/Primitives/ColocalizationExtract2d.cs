/*
 * Builds output images from two input channels by thresholding and quadrant selection. Execution
 * can also narrow the result to selected scatter-plot regions and can add a coloured overlay.
 * Execute locks the inputs and outputs, zeroes every output, and then picks one of four
 * ExecuteOnData overloads.
 */
using System;
using System.Windows;
using System.Windows.Media;
using CyriTix;
using CyriTix.Primitives;
using static Zenlelio.Micro.Processing.ScatterPlot;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class ColocalizationExtract2d : ImageProcessingPrimitive2d
    {
        #region Properties

        public Int32 IndexHorizontal { get; set; }

        public Int32 IndexVertical { get; set; }

        public Int32 ThresholdHorizontal { get; set; }

        public Int32 ThresholdVertical { get; set; }

        public Quadrants Quadrant { get; set; }

        public Boolean CreateOverlay { get; set; }

        public Color[] OverlayColours { get; set; }

        public ScatterRegions ScatterRegions { get; set; }

        #endregion

        /// <summary>
        /// Only UInt8, UInt16, Float32 and Int16 inputs are accepted; every other pixel type,
        /// including colour types, returns false.
        /// </summary>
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
            using (ImageDataLock outputLock = new ImageDataLock(OutputArray))
            {
                // Every output is zeroed first, so any pixel that ExecuteOnData does not write
                // stays 0.
                for (int i = 0; i < OutputArray.Length; ++i)
                {
                    OutputArray[i].Clear(0);
                }

                Image2dData[] inputData = InputArray.ToDataArray();
                Image2dData[] outputData = OutputArray.ToDataArray();

                // The overload depends on two flags. With CreateOverlay set, the overlay colours
                // are passed on. When regions are selected, the scatter regions are passed on as
                // well.
                if (CreateOverlay)
                {
                    // A null ScatterRegions and one with no selected regions are handled the same
                    // way: only the quadrant and thresholds are used.
                    if (this.ScatterRegions != null
                        && this.ScatterRegions.HasSelectedRegions)
                    {
                        this.ExecuteOnData(inputData, outputData, Quadrant, ThresholdHorizontal, ThresholdVertical, OverlayColours, ScatterRegions);
                    }
                    else
                    {
                        this.ExecuteOnData(inputData, outputData, Quadrant, ThresholdHorizontal, ThresholdVertical, OverlayColours);
                    }
                }
                else
                {
                    if (this.ScatterRegions != null
                        && this.ScatterRegions.HasSelectedRegions)
                    {
                        this.ExecuteOnData(inputData, outputData, Quadrant, ThresholdHorizontal, ThresholdVertical, ScatterRegions);
                    }
                    else
                    {
                        this.ExecuteOnData(inputData, outputData, Quadrant, ThresholdHorizontal, ThresholdVertical);
                    }
                }
            }
        }
    }
}
