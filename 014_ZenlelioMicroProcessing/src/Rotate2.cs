/*
 * Rotates an image document about a global center by the Angle property, one scene at a time, and
 * reports progress that the user can cancel. DoScenes picks the unscaled sub-blocks of each scene
 * that fall inside the requested subset and works out where that scene's center lands after
 * rotation. RotatePlane then paves the rotated area with 1024-pixel tiles and renders each tile
 * from the source blocks it overlaps, running up to a few tiles at once. Each finished tile goes
 * through a callback that stamps the subset and scene coordinates on it and adds it to the output.
 * A ProgressInfo object is shared by both levels and folds scene and tile counters into one
 * progress value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Components;
using Zenlelio.Micro.Processing.Ipp;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Processing.Reflection;
using Zenlelio.Micro.Processing.Utils;
using Zenlelio.Micro.Reflection;
using Point = System.Windows.Point;

namespace Zenlelio.Micro.Processing
{
    [Function("Rotate2", "Just another attempt at rotating a document.")]
    [PreviewProvider(typeof (ImagePyramidPreviewProvider))]
    public partial class Rotate2 : ImageProcessingFunction1In1Out
    {
        /// <summary>
        /// Rotation in degrees; AngleRadians converts it on every read, so it can be changed
        /// between runs without other state to update.
        /// </summary>
        private double angle;
        private bool edgeSmoothing;
        private Interpolation interpolation;

        /// <summary>
        /// Registers the editable properties and then sets the fields to the same defaults as the
        /// metadata: 90 degrees, nearest-neighbor interpolation and edge smoothing on.
        /// </summary>
        public Rotate2()
        {
            // The angle may range from -360 to 360 in steps of 0.001, with a default of 90.
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("Angle", new RangeMetadata(-360, 360, 0.001), 90d, ShowAllMode.ShowNever));
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("Interpolation", MetadataListItemCollection.ForEnum(typeof(Interpolation), "Interpolation"), Interpolation.NearestNeighbour, ShowAllMode.ShowAlways));
            Metadata.Add(new FunctionPropertyMetadata("EdgeSmoothing", null, true, ShowAllMode.ShowAlways));

            Angle = Metadata["Angle"].GetDefaultValue<double>();
            Metadata["Angle"].Visibility = Visibility.Visible;
            interpolation =  Interpolation.NearestNeighbour;
            edgeSmoothing = true;
        }

        [FunctionProperty]
        public double Angle
        {
            set { angle = value; }
            get { return angle; }
        }

        [FunctionProperty]
        public Interpolation Interpolation
        {
            set { interpolation = value; }
            get { return interpolation; }
        }

        [FunctionProperty]
        public bool EdgeSmoothing
        {
            set { edgeSmoothing = value; }
            get { return edgeSmoothing; }
        }

        /// <summary>
        /// Converts degrees to radians; for example, 90 gives 90 / 180 * π = π/2, about 1.5708.
        /// </summary>
        private double AngleRadians
        {
            get { return angle / 180 * Math.PI; }
        }

        protected override void PreExecuteOverride()
        {
            base.PreExecuteOverride();
        }

        protected override void Execute2d(Image2d input, Image2d output, TileContext tileContext)
        {
        }

        protected override void ExecuteCore()
        {
            // The `as` casts give null, not an exception, when Input or Output is not an
            // ImageDocument.
            DoRotate(Input as ImageDocument, Output as ImageDocument);
        }

        protected override void InitializeOutputImageDocumentOverride(ImageDocument referenceImageDocument, ImageDocument outputImageDocument)
        {
            
        }

        /// <summary>
        /// Rotates every scene, or the document as one plane when it has no valid scene dimension.
        /// Within a scene, the bounding box center of its blocks is rotated about
        /// centerGlobalBounds, and the difference between the two points becomes the pixel offset
        /// that moves each output tile to its place in the rotated document.
        /// </summary>
        private void DoScenes(ImageDocument input, ImageDocument output, Point centerGlobalBounds, SubsetBounds bounds, bool isBackGroundBlack, ProgressInfo progressInfo)
        {
            // Do it plane wise for all scenes
            if (input.Bounds.ValidS)
            {
                // The scene count is only set for more than one scene, so a single scene leaves
                // the block counter to cover the whole outer step.
                if (input.Bounds.SizeS > 1)
                    progressInfo.SetScenesCount(input.Bounds.SizeS);

                for (var s = input.Bounds.StartS; s < input.Bounds.StartS + input.Bounds.SizeS; s++)
                {
                    // Scaled (pyramid) blocks are excluded, so only full-resolution data is
                    // rotated.
                    List<ImageSubBlock> subBlocks = input.SubBlocks.Where(b => !b.IsScaled && b.Bounds.StartS == s && RotateHelper.CheckBounds(b.Bounds, bounds)).ToList();
                    Rectangle? boundingBox = RotateHelper.CalcBoundingBox(subBlocks);

                    // A null bounding box means no block of this scene passed the filter, and the
                    // scene is skipped but still counted for progress.
                    if (boundingBox != null)
                    {
                        Point centerSubsetBounds = RotateHelper.CalcCenter(boundingBox.Value);
                        Point offsetCenter = RotateHelper.RotatePoint(centerSubsetBounds, centerGlobalBounds, AngleRadians);

                        // The rotation center is the scene's own center, and the offset is the
                        // center minus its rotated position. For example, a center at (100, 0)
                        // rotated 90° about (0, 0) lands near (0, 100), which gives an offset of
                        // (100, -100).
                        RotatePlane(subBlocks, boundingBox.Value, centerSubsetBounds.X, centerSubsetBounds.Y, 
                            centerSubsetBounds.X - offsetCenter.X, centerSubsetBounds.Y - offsetCenter.Y, progressInfo, isBackGroundBlack, (subBlock) =>
                            {
                                // The callback runs once per finished tile and may run on a later
                                // tile's turn, so it must only read the tile and the captured s
                                // and bounds.
                                RotateHelper.CopyCoordinates(subBlock.Bounds, bounds);
                                subBlock.Bounds.StartS = s;
                                subBlock.Bounds.SizeS = 1;
                                output.SubBlocks.Add(subBlock);
                            });
                    }

                    // Passes the number of scenes finished so far and resets the
                    // per-plane tile counter for the next scene.
                    progressInfo.SetSceneCounterAndClearBlockCount(s - input.Bounds.StartS + 1);

                    ThrowExceptionCancelledIfFalse(ReportProgress(progressInfo));
                }
            }
            else
            {
                List<ImageSubBlock> subBlocks = input.SubBlocks.Where(b => !b.IsScaled && RotateHelper.CheckBounds(b.Bounds, bounds)).ToList();
                Rectangle? boundingBox = RotateHelper.CalcBoundingBox(subBlocks);

                if (boundingBox != null)
                {
                    Point centerSubsetBounds = RotateHelper.CalcCenter(boundingBox.Value);
                    Point offsetCenter = RotateHelper.RotatePoint(centerSubsetBounds, centerGlobalBounds, AngleRadians);

                    RotatePlane(subBlocks, boundingBox.Value, centerSubsetBounds.X, centerSubsetBounds.Y,
                        centerSubsetBounds.X - offsetCenter.X, centerSubsetBounds.Y - offsetCenter.Y, progressInfo, isBackGroundBlack, (subBlock) =>
                        {
                            RotateHelper.CopyCoordinates(subBlock.Bounds, bounds);
                            output.SubBlocks.Add(subBlock);
                        });
                }
            }
        }

        /// <summary>
        /// Produces the rotated output tiles for one plane. The plane's bounding box is rotated to
        /// find the area that needs covering. Source blocks go into an R*-tree keyed by their
        /// rotated bounding boxes, so that each 1024-pixel output tile can look up the source
        /// blocks it overlaps. Every finished tile is passed to outputSubBlock, and the order of
        /// those calls can differ from the paving order.
        /// </summary>
        private void RotatePlane(ICollection<ImageSubBlock> subBlocks, Rectangle boundingBox, double centerOfRotationX, double centerOfRotationY,
            double offsetPixelCoordinatesX, double offsetPixelCoordinatesY, ProgressInfo progressInfo, bool blackBackGround, Action<ImageSubBlock> outputSubBlock)
        {
            double rotationAngleRadBackward = AngleRadians;  // backwards rotation direction is counter clockwise in mathematical space so we keep the same

            // Calculate the surrounding tiles.
            RotatedRect boundingBoxRotatedToSquare = RotateHelper.RotateRectangle(boundingBox, centerOfRotationX, centerOfRotationY, rotationAngleRadBackward);
            // Rounding up makes sure the paved tiles cover the rotated box completely.
            Rectangle surroundingTiles = RotateHelper.ToRectangleRoundUp(boundingBoxRotatedToSquare.BoundingBox);

            // Rotate subblocks and create tuples
            IEnumerable<Tuple<RotatedRect,ImageSubBlock>> rotatedSubBlocks = RotateHelper.CreateRotateSubBlocksEnumerable(subBlocks, centerOfRotationX, centerOfRotationY, rotationAngleRadBackward).ToList();
            // The estimated tile count gives the share of progress that each tile adds.
            progressInfo.SetBlocksPerPlaneCount(RotateHelper.GetEstimatedPaveRectangleCount(surroundingTiles, 1024));

            // Create an r-star tree from the blocks
            RStarTree<Tuple<RotatedRect, ImageSubBlock>> rstarTree = new RStarTree<Tuple<RotatedRect, ImageSubBlock>>();
            rotatedSubBlocks.ForEach((x) =>
            {
                rstarTree.InsertData(x.Item1.BoundingBox, x);
            });

            var scaledCounter = 0;
            var tilesCounter = 0;

            // Keeps between 2 and 4 tiles in flight: 16 cores gives min(8, 4) = 4, and 2 cores
            // gives min(1, 4) = 1, which is raised to 2.
            var maxTaskCount = Math.Max(Math.Min(Environment.ProcessorCount / 2, 4), 2);
            var running = new List<Tuple<Task, ImageSubBlock>>(maxTaskCount);

            // Iterate all the sub areas in the surroundingTiles.
            foreach (Rectangle tile in RotateHelper.PaveRectangle(surroundingTiles, 1024, false))
            {
                // Tiles that overlap no rotated block are skipped, and no output sub-block is made
                // for them.
                List<Tuple<RotatedRect, ImageSubBlock>> blocksInTile = RotateHelper.GetAllWhereRotatedRectIntersects(rstarTree, tile).ToList();

                if (blocksInTile.Count > 0)
                {
                    // Rotate that area back -> we get an oddly rotated sub area
                    Point centerOfTile = RotateHelper.CenterOfRectangle(tile);
                    // The tile center is rotated by the negative angle to find where its content
                    // comes from in the source.
                    Point rotatedCenterOfTile = RotateHelper.RotatePoint(centerOfTile, centerOfRotationX, centerOfRotationY, -rotationAngleRadBackward);
                    
                    //  Enlarge that odd area square and calculate the offset
                    double doubleSquareArea = Math.Sqrt((tile.Width * tile.Width) + (tile.Height * tile.Height));
                    
                    // The square's side is the tile's diagonal, so the tile still fits inside it
                    // whatever the rotation. A 1024×1024 tile gives a side of about 1448.2.
                    Rect square = new Rect(rotatedCenterOfTile.X - (doubleSquareArea / 2), rotatedCenterOfTile.Y - (doubleSquareArea / 2), doubleSquareArea, doubleSquareArea);
                    
                    // The offset is negative, since the square is larger than the tile: (1024 -
                    // 1448.2) / 2 ≈ -212.1 for a 1024-wide tile.
                    double offsetX = (tile.Width - square.Width) / 2;
                    double offsetY = (tile.Height - square.Height) / 2;

                    SubsetBounds bounds = new SubsetBounds();
                    // Convert.ToInt32 rounds the double half to even, which places the tile in the
                    // output coordinates of this plane.
                    bounds.StartX = Convert.ToInt32(tile.Left - offsetPixelCoordinatesX);
                    bounds.StartY = Convert.ToInt32(tile.Top - offsetPixelCoordinatesY);
                    bounds.SizeX = tile.Width;
                    bounds.SizeY = tile.Height;
                    // Each output tile gets its own M index, so tiles that overlap in X and Y stay
                    // distinct within the plane.
                    bounds.StartM = scaledCounter;
                    bounds.SizeM = 1;

                    ImageSubBlock subBlock = new ImageSubBlock();
                    // The output tile takes the pixel type of the first overlapping source block.
                    subBlock.Initialize(blocksInTile.First().Item2.PixelType, bounds);

                    // rotate each of the tiles to the correct orientation and compose them on the result interpolated tile
                    if (DisableConcurrency)
                    {
                        // for debugging purposes
                        TileCompositor.CreateRenderTask(tile, square, rotationAngleRadBackward, offsetX, offsetY, subBlock,
                            blocksInTile, blackBackGround, Interpolation, EdgeSmoothing).Wait();

                        // In this branch the tile is passed on at once, in paving order.
                        outputSubBlock(subBlock);
                    }
                    else
                    {
                        // initialize the render task
                        running.Add(new Tuple<Task, ImageSubBlock>(TileCompositor.CreateRenderTask(tile, square, rotationAngleRadBackward, offsetX, offsetY, subBlock, 
                            blocksInTile, blackBackGround, Interpolation, EdgeSmoothing), subBlock));
                    }

                    // The counter only advances for tiles that were actually created, so the M
                    // indices run without gaps.
                    scaledCounter++;

                    // without this you pile up all the tasks and the tasks hold the memory...
                    if (running.Count > maxTaskCount)
                    {
                        // Once the list holds maxTaskCount + 1 tasks, this waits for whichever
                        // finishes first and emits it. Memory use is then bounded, but tiles come
                        // out in completion order.
                        var idx = Task.WaitAny(running.Select((x) => x.Item1).ToArray());
                        if (running[idx].Item1.Status != TaskStatus.RanToCompletion)
                            Task.WaitAll(running.Select((x) => x.Item1).ToArray());
                        outputSubBlock(running[idx].Item2);
                        running.RemoveAt(idx);
                    }
                }

                // The tile counter counts empty tiles too, so progress keeps moving over blank
                // areas.
                progressInfo.SetBlockCounter(++tilesCounter);
                if (!ReportProgress(progressInfo))
                {
                    // On cancellation, running tasks are awaited before the exception is thrown,
                    // so nothing still writes to the tiles afterwards. Tiles already finished are
                    // not emitted.
                    Task.WaitAll(running.Select((x) => x.Item1).ToArray());
                    ThrowExceptionCancelledIfFalse(false);
                }
            }

            // After the loop, the remaining tasks are awaited and their tiles emitted in the order
            // they were started.
            Task.WaitAll(running.Select((x) => x.Item1).ToArray());
            foreach (var task in running)
            {
                outputSubBlock(task.Item2);
            }
        }

        /// <summary>
        /// Returns true only for a multi-scene or tiled document whose metadata lists channels, all
        /// with the contrast method "Brightfield". If the channel list is empty, the loop never
        /// runs and the result is also true. Every other case, including null, returns false.
        /// </summary>
        private static bool GetIsBackgroundWhite(ImageDocument imageDocument)
        {
            if (imageDocument != null)
            {
                if (imageDocument.Bounds.IsMultiScene || imageDocument.Bounds.IsTiles)
                {
                    var metadata = imageDocument.Metadata;
                    if (metadata.HasInformation &&
                        metadata.Information.HasImage &&
                        metadata.Information.Image.HasDimensions &&
                        metadata.Information.Image.Dimensions.HasChannels)
                    {
                        var channelDimensions = metadata.Information.Image.Dimensions.Channels;
                        foreach (var channelDimension in channelDimensions)
                        {
                            if (channelDimension.ContrastMethod != "Brightfield")
                            {
                                return false;
                            }
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        private static void ThrowExceptionCancelledIfFalse(bool b)
        {
            if (b == false)
                throw new OperationCanceledException("Aborted by user");
        }

        /// <summary>
        /// GetProgress returns (maximum, current), so the items are swapped here to match the
        /// (current, maximum) order.
        /// </summary>
        private bool ReportProgress(ProgressInfo progressInfo)
        {
            Tuple<double, double> progress = progressInfo.GetProgress();
            return ReportProgress(progress.Item2, progress.Item1);
        }

        /// <summary>
        /// Returns false when cancellation is pending, and callers turn that into
        /// OperationCanceledException.
        /// </summary>
        private bool ReportProgress(double current, double maximum)
        {
            ExecuteSite.SetProgress(current, maximum, null);
            var stop = ExecuteSite.CancellationPending;

            return !stop;
        }

        /// <summary>
        /// Tracks nested progress (outer loop, scenes, tiles per plane) and folds it into one
        /// fractional position on the outer loop's scale.
        /// </summary>
        private class ProgressInfo
        {
            private int outerLoopCount;
            private int? scenesCount;
            /// <summary>
            /// Null until set; GetProgress then gives the tile level no weight.
            /// </summary>
            private int? blockCountPerPlane;

            private int outerLoopCounter;
            private int scenesCounter;
            private int blockCounter;

            public ProgressInfo(int outerLoopCount)
            {
                this.outerLoopCount = outerLoopCount;
            }

            public void SetScenesCount(int scenesCount)
            {
                this.scenesCount = scenesCount;
            }

            public void SetBlocksPerPlaneCount(int count)
            {
                blockCountPerPlane = count;
            }

            public void SetBlockCounter(int c)
            {
                blockCounter = c;
            }

            public void SetSceneCounter(int c)
            {
                scenesCounter = c;
            }

            public void SetSceneCounterAndClearBlockCount(int c)
            {
                blockCounter = 0;
                SetSceneCounter(c);
            }

            public void SetOuterLoopCounter(int c)
            {
                outerLoopCounter = c;
            }

            public void SetOuterLoopCounterAndClearOtherCounters(int c)
            {
                scenesCounter = 0;
                blockCounter = 0;
                outerLoopCounter = c;
            }

            /// <summary>
            /// Each scene is worth 1/scenesCount of an outer step, and each tile is worth the
            /// scene's share divided by the tile count. With one outer step, 4 scenes, 10 tiles per
            /// plane, scene counter 2 and block counter 5: 0 + 2 × 0.25 + 5 × 0.025 = 0.625.
            /// </summary>
            public Tuple<double, double> GetProgress()
            {
                double outerLoopMaximum = outerLoopCount;
                double outerLoopCurrent = outerLoopCounter;

                double scenesUnitSize = 0;
                double blockUnitSize = 0;

                if (scenesCount.HasValue && scenesCount.Value > 0)
                {
                    scenesUnitSize = 1.0 / scenesCount.Value;
                }

                if (blockCountPerPlane.HasValue && blockCountPerPlane.Value > 0)
                {
                    // Without a scene count, the tiles share a whole outer step.
                    double virtualScenesUnitSize = scenesUnitSize > 0 ? scenesUnitSize : 1;
                    blockUnitSize = virtualScenesUnitSize / blockCountPerPlane.Value;
                }

                if (scenesUnitSize > 0)
                {
                    // The counters are capped at their totals, so an estimated tile count that
                    // comes in low cannot push progress past one step.
                    outerLoopCurrent += Math.Min(scenesCounter, scenesCount.GetValueOrDefault(0)) * scenesUnitSize;
                }

                if (blockUnitSize > 0)
                {
                    outerLoopCurrent += Math.Min(blockCounter, blockCountPerPlane.GetValueOrDefault(0)) * blockUnitSize;
                }

                // The final value is clamped to the maximum as well.
                outerLoopCurrent = Math.Min(outerLoopMaximum, outerLoopCurrent);
                return new Tuple<double, double>(outerLoopMaximum, outerLoopCurrent);
            }
        }
    }
}
