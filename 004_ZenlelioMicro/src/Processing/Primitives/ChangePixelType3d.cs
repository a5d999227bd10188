/*
 * Converts a 3D image to another pixel type slice by slice. Execute allocates Output from Input
 * with the target type and locks both volumes. It then locks each pair of z slices in turn and
 * runs ChangePixelType2d.ExecuteOnData on their data.
 */
using System.Windows;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// Change Pixel type 3d
    /// </summary>
    public class ChangePixelType3d : ImageProcessingPrimitive3d1In1Out
    {
        /// <summary>
        /// Target PixelType
        /// </summary>
        public PixelType PixelType { get; set; }

        /// <summary>
        /// Convenience wrapper that returns a new volume for a single conversion.
        /// </summary>
        public static Image3d Execute(Image3d input, PixelType pixelType)
        {
            ChangePixelType3d primitive = new ChangePixelType3d();

            primitive.PixelType = pixelType;

            Image3d output = new Image3d();

            primitive.Execute(input, output);

            return output;
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return true;
        }

        /// <summary>
        /// Executes the changing of pixel type in the primitive
        /// </summary>
        public override void Execute()
        {
            Output.InitializeFrom(Input, Image3dInitializeModes.AllocateBuffer, PixelType);

            using (ImageDataLock imgLock = new ImageDataLock(Input, Output))
            {
                // Output.Depth sets the slice count, so Input must have at least that many slices.
                for (int z = 0; z < Output.Depth; z++)
                {
                	// Each slice pair is locked only while its own data is converted.
                	using (new ImageDataLock(Input[z], Output[z]))
                	{
                    	ChangePixelType2d.ExecuteOnData(Input[z].Data, Output[z].Data);
                	}
                }
            }
        }
    }
}
