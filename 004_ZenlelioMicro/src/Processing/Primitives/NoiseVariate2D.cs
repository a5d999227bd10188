using System;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Numerics;

namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// <see cref="IProcessingFunction">Processing Function</see> template for processing an image 
    /// causing noise via a given distribution.
    /// </summary>
    public partial class NoiseVariate2d : ImageProcessingPrimitive2d1In1Out
    {
        /// <summary>
        /// Sets sigma is required for the algorithm.
        /// </summary>
        public double Sigma { get; set; }

        /// <summary>
        /// Sets the type of distribution.
        /// </summary>
        public DistributionType Distribution { get; set; }

        /// <summary>
        /// Gets epsilon, e.g. an internal variable.
        /// </summary>
        public double Epsilon
        {
            get { return epsilon; }
        }

        private double epsilon;

        /// <summary>
        /// Execute the primitive.
        /// </summary>
        public override void Execute()
        {
            using (new ImageDataLock(Input, Output))
            {
                ExecuteOnData(Input.Data, Output.Data, Sigma, Distribution, ref epsilon);
            }
        }

        /// <summary>
        /// Supportses the input pixel type.
        /// </summary>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <returns>
        /// 	<c>true</c> if pixelType is Gray32Float pixel type; otherwise, <c>false</c>.
        /// </returns>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return (pixelType == PixelType.Gray32Float);
        }
    }
}
