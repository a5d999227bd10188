using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.LM;
using Zenlelio.Micro.Processing.Numerics;

namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// This class classifies all ortho view functionality.
    /// </summary>
    public partial class OrthoView3d : ImageProcessingPrimitive3d1In1Out
    {
        /// <summary>
        /// Creates a new instance of the <see cref="OrthoView3d"/> type.
        /// </summary>
        public OrthoView3d()
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="OrthoView3d"/> type.
        /// </summary>
        /// <param name="input">The input image.</param>
        /// <param name="output">The output image.</param>
        public OrthoView3d(Image3d input, Image3d output)
            : base(input, output)
        {
        }

        /// <summary>
        /// Gets or sets the projection method.
        /// </summary>
        public ProjectionMethod Method { get; set; }

        /// <summary>
        /// Gets or sets the view direction.
        /// </summary>
        public ViewDirection ViewDirection { get; set; }

        /// <summary>
        /// Gets or sets the starting value of the projection.
        /// </summary>
        public int Start { get; set; }

        /// <summary>
        /// Gets or sets the number of slices to be projected.
        /// </summary>
        public int Size { get; set; }

        /// <summary>
        /// Do-method: Generates an OrthoView image by the selected method:
        /// </summary>
        /// <param name="input">The input image data</param>
        /// <param name="output">The output image data</param>
        /// <param name="method">Projection Method: Minimum, Maximum, Average, StdDev or Dft-Weighted.</param>
        /// <param name="viewDirection">The view direction e.g. frontal, transverse or sagittal view.</param>
        /// <param name="start">Starting value of the projection (x,y or z) a specific value.</param>
        /// <param name="size">Number of slices to be projected.</param>
        /// <param name="site">The execute site.</param>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]        
        public static void ExecuteOnData(Image3dData input, Image3dData output, ProjectionMethod method, ViewDirection viewDirection, int start, int size, IFunctionExecuteSite site)
        {
            switch (method)
            {
                case ProjectionMethod.Maximum:
                    switch (viewDirection)
                    {
                        case ViewDirection.Frontal:
                            FrontalViewMp(input, output, start, size, site);                            
                            break;
                        case ViewDirection.Transverse:
                            TransverseViewMp(input, output, start, size, site);                            
                            break;
                        case ViewDirection.Sagittal:
                            SagittalViewMp(input, output, start, size, site);                            
                            break;
                    }
                    break;
                case ProjectionMethod.Average:
                    switch (viewDirection)
                    {
                        case ViewDirection.Frontal:
                            FrontalViewAv(input, output, start, size, site);                            
                            break;
                        case ViewDirection.Transverse:
                            TransverseViewAv(input, output, start, size, site);                            
                            break;
                        case ViewDirection.Sagittal:
                            SagittalViewAv(input, output, start, size, site);                            
                            break;
                    }
                    break;
                default:
                    ExecuteOnDataExtended(input, output, method, viewDirection, start, size, site);            
                    break;
            }          
        }
     
        /// <summary>
        /// Executes this instance.
        /// 
        /// Do-method: Generates an OrthoView image by the selected method:        
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        public override void Execute()
        {
            using (new ImageDataLock(Input, Output))
            {
                ExecuteOnData(Input.Data, Output.Data, Method, ViewDirection, Start, Size, ExecuteSite);
            }
        }

        /// <summary>
        /// Supportses the input pixel type.
        /// </summary>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <returns>
        /// 	<c>true</c> for every pixel type.
        /// </returns>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return true;
        }

        private static void ExecuteOnDataExtended(Image3dData input, Image3dData output, ProjectionMethod method, ViewDirection viewDirection, int start, int size, IFunctionExecuteSite site)
        {
            switch (method)
            {
                case ProjectionMethod.Minimum:
                    switch (viewDirection)
                    {
                        case ViewDirection.Frontal:
                            FrontalViewMinP(input, output, start, size, site);
                            break;
                        case ViewDirection.Transverse:
                            TransverseViewMinP(input, output, start, size, site);
                            break;
                        case ViewDirection.Sagittal:
                            SagittalViewMinP(input, output, start, size, site);
                            break;
                    }
                    break;
                case ProjectionMethod.StandardDeviation:
                    switch (viewDirection)
                    {
                        case ViewDirection.Frontal:
                            FrontalViewStdDev(input, output, start, size, site);
                            break;
                        case ViewDirection.Transverse:
                            TransverseViewStdDev(input, output, start, size, site);
                            break;
                        case ViewDirection.Sagittal:
                            SagittalViewStdDev(input, output, start, size, site);
                            break;
                    }
                    break;
                case ProjectionMethod.WeightedDftAverage:
                    switch (viewDirection)
                    {
                        case ViewDirection.Frontal:
                            FrontalViewWDft(input, output, start, size, site);
                            break;
                        case ViewDirection.Transverse:
                            TransverseViewWDft(input, output, start, size, site);
                            break;
                        case ViewDirection.Sagittal:
                            SagittalViewWDft(input, output, start, size, site);
                            break;
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException("method");
            }
        }

        private static Bgr96FloatPixel ConstrainedReciprocal(Bgr96FloatPixel x)
        {
            float blue = x.Blue;
            float green = x.Green;
            float red = x.Red;
            return new Bgr96FloatPixel(blue != 0 ? 1 / blue : 0, green != 0 ? 1 / green : 0, red != 0 ? 1 / red : 0);
        }
    }
}
