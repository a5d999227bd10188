/*
 * Simulates a focus stack from a texture image and a float height map, using StagePositions as the
 * z of each output slice. Execute checks and locks the arrays. It then passes slice 0 of the
 * texture input, slice 0 of the height-map input and the output stack to ExecuteOnData.
 * CheckParameters holds the size, type and position-count rules that the inputs and the output
 * must meet.
 */
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Ipp;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class TopoZStackSimulator3d : CyriTix.Primitives.ImageProcessingPrimitive3d
    {
        /// <summary>
        /// Holds one z position per output slice; it needs at least as many entries as the output
        /// has slices.
        /// </summary>
        public Vector StagePositions { get; set; }

        /// <summary>
        /// The texture may be gray or BGR in 8-bit, 16-bit or float form; the height map is checked
        /// separately.
        /// </summary>
        public override bool SupportsInputPixelType(CyriTix.PixelType pixelType)
        {
            return (
                pixelType == PixelType.Gray8
                || pixelType == PixelType.Gray16
                || pixelType == PixelType.Gray32Float
                || pixelType == PixelType.Bgr24
                || pixelType == PixelType.Bgr48
                || pixelType == PixelType.Bgr96Float
                );
        }

        public override void Execute()
        {
            CheckInputs(InputArray, OutputArray);

            using (var l1 = new ImageDataLock(InputArray))
            using (var l2 = new ImageDataLock(OutputArray))
            {
                // Progress is counted in input rows.
                var site = new ExecutionSiteHelper(ExecuteSite, "Topo simulator ...", InputArray[0].Height);
                Image3dData dataTex = InputArray[0].Data;
                Image2dData dataThm = dataTex.GetImage2dDataSlice(0);
                Image2dData dataHM = InputArray[1].Data.GetImage2dDataSlice(0);
                ExecuteOnData(dataThm, dataHM, OutputArray[0].Data, StagePositions, site);
            }
        }

        private static void CheckInputs(Image3d[] inputArray, Image3d[] outputArray)
        {
            const string opName = "TopoZStackSimulator3d";

            // Input 0 is the texture and input 1 is the height map.
            if (inputArray == null || inputArray.Length < 2 || inputArray[0] == null || inputArray[1] == null)
                throw ProcessingExceptionHelper.MissingInput(opName);

            // A fresh instance is enough here because the accepted types do not depend on any
            // property.
            if (new TopoZStackSimulator3d().SupportsInputPixelType(inputArray[0].PixelType) == false)
                throw new Zenlelio.Micro.Processing.ImageProcessingException("Unsupported texture pixel type");

            if (outputArray == null || outputArray.Length < 1 || outputArray[0] == null)
                throw ProcessingExceptionHelper.MissingOutput(opName);
        }

        /// <summary>
        /// The texture and height map must share width and height, the height map must be 32-bit
        /// float, and the positions must cover every output slice.
        /// </summary>
        private static void CheckParameters(Image2dData textureData, Image2dData heightmapData, Image3dData outputData, Vector stagePositions)
        {
            const string opName = "TopoZStackSimulator3d";

            if (stagePositions == null)
            {
                throw ProcessingExceptionHelper.MissingParameter(opName, "Stage positions missing");
            }

            if (stagePositions.Length < outputData.depth)
            {
                throw ProcessingExceptionHelper.WrongArrayLength(opName, "Stage positions or output depth wrong", stagePositions.Length, outputData.depth);
            }

            if (textureData.Width != heightmapData.Width)
            {
                throw ProcessingExceptionHelper.WrongInputSize(opName, ImageDimension.X, textureData.Width, heightmapData.Width, 0);
            }

            if (textureData.Height != heightmapData.Height)
            {
                throw ProcessingExceptionHelper.WrongInputSize(opName, ImageDimension.Y, textureData.Height, heightmapData.Height, 0);
            }

            if (heightmapData.PixelType != PixelType.Gray32Float)
            {
                throw ProcessingExceptionHelper.WrongInputPixelType(opName, heightmapData.PixelType, PixelType.Gray32Float, 0);
            }
        }
    }
}
