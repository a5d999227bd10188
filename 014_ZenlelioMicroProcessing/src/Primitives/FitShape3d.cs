/*
 * Runs a shape fit on an image stack. Execute takes the first 2D slice of two inputs and two
 * outputs and copies the first input unchanged into the first output. It then passes the second
 * input and output to ExecuteOnData, with the shape, ROI options, micron scaling and a progress
 * helper sized to three times the second input's height. The returned matrix is kept in
 * FittingParams, so the configuration properties must be set before Execute.
 */
using System;
using System.Windows;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Numerics;
using Vector = Zenlelio.Micro.Processing.Numerics.Vector;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class FitShape3d : ImageProcessingPrimitive3d
    {
        public FittingShape FittingShape { get; set; }
        public Boolean CorrectRoi { get; set; }
        public Int32Rect RoiRect { get; set; }
        public Vector ScalingMicrons { get; set; }

        /// <summary>
        /// Assigned only by Execute.
        /// </summary>
        public Matrix FittingParams { get; private set; }

        public override Boolean SupportsInputPixelType(PixelType pixelType)
        {
            return pixelType == PixelType.Gray8 || pixelType == PixelType.Gray16 || pixelType == PixelType.Gray32Float;
        }

        public override void Execute()
        {
            // The using blocks dispose both lock objects when Execute leaves, including when the
            // copy or the fit throws.
            using (var inputLock = new ImageDataLock(this.InputArray))
            using (var outputLock = new ImageDataLock(this.OutputArray))
            {
                // intialize progress data
                ExecutionSiteHelper site = new ExecutionSiteHelper(this.ExecuteSite, "Fit Shape ...", 3 * InputArray[1].Height);

                Image2dData src = InputArray[0].Data.GetImage2dDataSlice(0);
                Image2dData data = InputArray[1].Data.GetImage2dDataSlice(0);
                Image2dData output = OutputArray[0].Data.GetImage2dDataSlice(0);
                Image2dData matrix = OutputArray[1].Data.GetImage2dDataSlice(0);

                Copy2d.Execute(src, output);

                FittingParams = ExecuteOnData(data, matrix, FittingShape, CorrectRoi, RoiRect, ScalingMicrons, site);
            } // using 
        }
    }
}
