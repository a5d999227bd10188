/*
 * The kernel of Noise3D: every voxel of the output volume gets the next value of the Random that
 * the Noise function hands in (see NoiseLine in Noise2D.Execute.cs).
 */
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class Noise3D
    {
        /// <summary>
        /// Fills the output data with white noise.
        /// </summary>
        public unsafe void ExecuteOnData(Image3dData outputData)
        {
            if (!SupportsInputPixelType(outputData.PixelType))
            {
                throw ProcessingExceptionHelper.UnsupportedInputPixelType(GetType().Name, outputData.PixelType, 0);
            }
            byte*** slices = (byte***)outputData.dataSlices;
            for (int z = 0; z < outputData.Depth; z++)
            {
                for (int y = 0; y < outputData.Height; y++)
                {
                    NoiseLine.Fill(random, slices[z][y], outputData.Width, outputData.PixelType);
                }
            }
        }
    }
}
