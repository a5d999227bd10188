/*
 * Starts motion-field estimation on 2D data, taking source, gradient, destination and mask from
 * the input array and exposing Kx and Px as results.
 */
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class FlowEstimation2d : ImageProcessingPrimitive2d
    {
        [FunctionProperty]
        public TileContext TileContext { get; set; }

        [FunctionProperty]
        public ElasticParameters Parameters { get; set; }
   
        [DataOutput("Kx")]
        public Vector Kx { get; private set; }

        [DataOutput("Px")]
        public Matrix Px { get; private set; }


        public void ExecuteOnData(Image2dData[] inputDataArray, Image2dData[] outputDataArray)
        {
            // Input order here is source, gradient, destination, mask, unlike Merit2d, which takes
            // the destination second.
            Image2dData sourceData = inputDataArray[0];
            Image2dData gradientData = inputDataArray[1];
            Image2dData destinationData = inputDataArray[2];
            Image2dData maskData = inputDataArray[3];

            // The masked test passes whenever all Rigid bits are set, even when combined with
            // other options.
            if ((Parameters.Model & ElasticOptions.Rigid) == ElasticOptions.Rigid)
            {
                EstimateAll(sourceData, gradientData, destinationData, maskData);
                return;
            }
        }


        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Only Gray32 inputs are accepted.
            return (pixelType == PixelType.Gray32Float);
        }
    }
}
