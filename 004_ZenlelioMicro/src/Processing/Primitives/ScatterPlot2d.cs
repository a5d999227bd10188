/*
 * Sets up a 2D scatter-plot primitive for grey images. Its properties hold the horizontal and
 * vertical scales, the plot size, a normalization flag and a frame. Execute passes the input data,
 * the first output's data, both scales and the frame to ExecuteOnData.
 */
using CyriTix.Primitives;
using System.Diagnostics.Contracts;
using CyriTix;
using System.Windows;
using Zenlelio.Micro.Processing.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class ScatterPlot2d : ImageProcessingPrimitive2d
    {
        #region Properties

        public int ScaleHorizontal
        {
            get;
            set;
        }

        public int ScaleVertical
        {
            get;
            set;
        }

        public int ScatterPlotSize
        {
            get;
            set;

        }

        public bool Normalization
        {
            get;
            set;
        }

        public System.Windows.Int32Rect Frame
        {
            get;
            set;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Only these four grey formats are accepted, so colour input never reaches Execute.
        /// </summary>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return pixelType == PixelType.Gray8
            || pixelType == PixelType.Gray16
            || pixelType == PixelType.Gray32Float
            || pixelType == PixelType.Gray10;
        }

        public override void Execute()
        {
            // Both image locks stay held until ExecuteOnData returns, and the using statements
            // release them even if it throws.
            using (new ImageDataLock(InputArray))
            using (new ImageDataLock(OutputArray))
                this.ExecuteOnData(InputArray.ToDataArray(),
                    OutputArray[0].Data,
                    ScaleHorizontal,
                    ScaleVertical,Frame);
        }

        #endregion
    }
}
