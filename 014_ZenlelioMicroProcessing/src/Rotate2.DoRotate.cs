/*
 * Rotate2's outer loop (absent; written from ExecuteCore, DoScenes and the nested ProgressInfo): the
 * centre of rotation is the centre of the whole document; the planes are the positions of the
 * dimensions RotateHelper steps through (stage positions, Z, T), less the mosaic index, whose tiles
 * one plane renders together, and the scene, which DoScenes walks itself. Each plane is handed to
 * DoScenes with the background colour the document's channels call for; progress and cancellation
 * are checked before each plane. The output takes the input's metadata.
 */
using CyriTix;
using Point = System.Windows.Point;

namespace Zenlelio.Micro.Processing
{
    public partial class Rotate2
    {
        private void DoRotate(ImageDocument input, ImageDocument output)
        {
            if (input == null)
            {
                throw ProcessingExceptionHelper.MissingInput(Name);
            }

            if (output == null)
            {
                throw ProcessingExceptionHelper.MissingOutput(Name);
            }

            SubsetBounds inputBounds = input.Bounds;
            var centerGlobalBounds = new Point(inputBounds.StartX + (inputBounds.SizeX / 2.0), inputBounds.StartY + (inputBounds.SizeY / 2.0));
            bool isBackGroundBlack = !GetIsBackgroundWhite(input);

            SubsetBounds planes = inputBounds.Clone();
            planes.SetValid(ImageDimension.M, false);
            planes.SetValid(ImageDimension.S, false);
            var progressInfo = new ProgressInfo(RotateHelper.IterationCount(planes));
            int plane = 0;
            foreach (SubsetBounds bounds in RotateHelper.Iterate(planes))
            {
                progressInfo.SetOuterLoopCounterAndClearOtherCounters(plane++);
                ThrowExceptionCancelledIfFalse(ReportProgress(progressInfo));
                DoScenes(input, output, centerGlobalBounds, bounds, isBackGroundBlack, progressInfo);
            }

            output.SetMetadata(input.Metadata.Clone(true));
            output.RecalculateBounds();
        }
    }
}
