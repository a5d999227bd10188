/*
 * Projects the texture of a Z-stack onto a height map. The function creates an Executer in
 * PreExecuteOverride, which validates the images and prepares the output. ExecuteCore then runs
 * it, and PostExecuteOverride drops it, so these steps must happen in that order. The Executer
 * splits the input into Z subblocks and handles them one after another, cutting each into 3D tiles
 * that run in parallel. For each tile, BoundsTransform derives the matching height-map and output
 * regions, HeightTextureMapping2d runs once per image, and a shared assembler collects the
 * results. Progress comes from a counter of finished tiles that GetProgressInfo can read during
 * execution.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Components;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    [Function("HeightTextureMapping", "Maps texture contained in a Z-stack image with help of a height map.")]
    [ImageProcessing(2, 1, AffectedImageParts.Pixels | AffectedImageParts.ImageBounds | AffectedImageParts.Pixels, CanProcessMultiBlockImages = true)]
    public partial class HeightTextureMapping : FunctionBase
    {
        public HeightTextureMapping()
        {
        }

        [FunctionProperty(FunctionPropertyCategories.InputImage)]
        public IImage HeightMap { get; set; }

        [FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
        public IImage Input { get; set; }

        [FunctionProperty(FunctionPropertyCategories.PrimaryOutputImage)]
        public IImage Output { get; set; }

        /// <summary>
        /// Non-null only between PreExecuteOverride and PostExecuteOverride. GetProgressInfo relies
        /// on that to decide whether a progress value exists.
        /// </summary>
        Executer executer;

        public override ProgressInfo GetProgressInfo()
        {
            // Copied into a local first, so that clearing the field in PostExecuteOverride between
            // the null check and the call cannot cause a null dereference.
            var executer = this.executer;
            if (executer != null)
            {
                var progress = executer.GetProgress();
                ProgressPercentage = progress;
            }
            return base.GetProgressInfo();
        }

        protected override void PreExecuteOverride()
        {
            // The argument order is input, height map, output, matching the Executer constructor
            // rather than the property declaration order.
            executer = new Executer(Input, HeightMap, Output);
            executer.CheckArguments(this);
            executer.InitializeOutput();
        }

        protected override void ExecuteCore()
        {
            executer.Execute();
        }

        protected override void PostExecuteOverride()
        {
            // Once this is null, GetProgressInfo stops overwriting ProgressPercentage and only
            // returns the base result.
            executer = null;
        }

        sealed partial class Executer
        {
            readonly IImage heightMap;
            readonly IImage input;
            readonly IImage output;

            /// <summary>
            /// Serializes image allocation on the shared image3dFactory across parallel tiles. The
            /// per-tile processing itself runs outside this lock.
            /// </summary>
            readonly object allocationLock = new object();
            /// <summary>
            /// Used only by GetOutputBounds. ProcessTile creates its own local instance with the
            /// same name for each tile.
            /// </summary>
            readonly HeightTextureMapping2d primitive2d = new HeightTextureMapping2d();
           
            /// <summary>
            /// These three counters feed GetProgress. completedTiles is incremented from parallel
            /// tiles through Interlocked.
            /// </summary>
            int numSplits;
            int tilesPerSplit;
            int completedTiles;

            Image3dFactory image3dFactory;
            CopyPixelsOutputAssembler outputAssembler;
            BoundsTransform outputTransform;
            BoundsTransform mapTransform;

            public Executer(IImage input, IImage heightMap, IImage output)
            {
                this.input = input;
                this.heightMap = heightMap;
                this.output = output;
            }

            IImage HeightMap { get { return heightMap; } }
            IImage Input { get { return input; } }
            IImage Output { get { return output; } }

            public void CheckArguments(FunctionBase owner)
            {
                var check = ImageProcessingFunction.DataCheck.GetClassChecks(owner);
                check.CheckData(owner, new[] { Input, HeightMap }, new[] { Output });

                var hm = HeightMap.Bounds;
                // The height map must be a single plane: bounds with no valid Z, or with SizeZ of
                // 1, pass this check.
                if (hm.ValidZ && hm.SizeZ > 1)
                {
                    throw new ImageProcessingInputException(1, owner.Name,
                        Localizer.Instance.GetString("HeightTextureMapping_ErrorHeightMapIsAZStack", "The height map image must not be a z stack."));
                }

                // The expected height-map bounds are the input bounds with the Z part taken from
                // the height map. For example, an input with Z size 50 and a height map with Z
                // size 1 expects identical X and Y bounds with Z size 1, and any other difference
                // throws.
                var expHm = Input.Bounds.Clone();
                expHm.ValidZ = hm.ValidZ;
                expHm.StartZ = hm.StartZ;
                expHm.SizeZ = hm.SizeZ;

                if (!expHm.SequenceEqual(hm))
                {
                    var message = Localizer.Instance.GetStringFormat(
                        "HeightTextureMapping_ErrorHeightMapHasIncorrectBoundsExpected0Found1", "The height map image has incorrect bounds. Expected {0}. Found {1}", expHm, hm);

                    throw new ImageProcessingInputException(1, owner.Name, message);
                }
            }

            public void Execute()
            {
                // The input is split along Z into subblocks with auto-cropping, and each subblock
                // is processed fully before the next begins.
                var factory = SplittingStrategyFactory.Default;
                var subblockStrategy = factory.GetSubblockSplittingStrategy(ThirdProcessingDimension.Z);
                subblockStrategy = factory.WithAutoCropping(subblockStrategy);
                var inputSplits = subblockStrategy.Split(Input.CreateAccessor()).ToArray();

                // Both transforms map input tile bounds through GetOutputBounds and add the global
                // offset between the input and the target image. They must be set before any tile
                // runs, because ProcessTile reads them.
                outputTransform = new BoundsTransform(GetOutputBounds, ThirdProcessingDimension.Z);
                outputTransform.SetGlobalOffset(Input.Bounds, Output.Bounds);

                mapTransform = new BoundsTransform(GetOutputBounds, ThirdProcessingDimension.Z);
                mapTransform.SetGlobalOffset(Input.Bounds, HeightMap.Bounds);

                // Set before any tile completes so that GetProgress has a non-zero denominator
                // while work is running.
                numSplits = inputSplits.Length;
                image3dFactory = new Image3dFactory(ThirdProcessingDimension.Z);

                // One assembler receives the output of every tile from every split.
                outputAssembler = CopyPixelsOutputAssembler.GetOutputAssembler(Output.CreateAccessor(), false, ThirdProcessingDimension.Z);

                foreach (var split in inputSplits)
                {
                    ProcessAtomicImage(split);
                }
            }

            SubsetBounds GetOutputBounds(SubsetBounds inputBounds)
            {
                return primitive2d.GetBounds(inputBounds);
            }

            IEnumerable<SubsetBounds> GetOutputStructure(ImageAccessor inputAccessor)
            {
                var factory = SplittingStrategyFactory.Default;
                var clusterStrategy = factory.GetClusterSplittingStrategy(new[] { ImageDimension.X, ImageDimension.Y, ImageDimension.Z });
                clusterStrategy = factory.WithAutoCropping(clusterStrategy);
                var clusters = clusterStrategy.Split(inputAccessor);

                return clusters.Select(img => GetOutputBounds(img.Bounds));
            }

            void ProcessAtomicImage(ImageAccessor inputSplit)
            {
                var memoryManager = DefaultMemoryManager.Instance;
                // The memory budget is available memory minus the low-memory threshold, floored at
                // 1 so the tiling strategy never receives zero or a negative value.
                var maximumMemory = Math.Max(
                    memoryManager.GetAvailablePhysicalOrVirtualMemory() - memoryManager.LowMemorySituationThreshold,
                    1);

                // This is the extra depth relative to the split's Z size. For example, SizeZ 50
                // gives 1.04 and SizeZ 2 gives 2.
                var overlapFactor = 1 + 2f / inputSplit.Bounds.SizeZ;
                var tilingStrategy = TilingStrategyFactory.Default.GetStandardTilingStrategy3d(Image3dTileMode.GlobalPadding,
                    Input.PixelType, maximumMemory, overlapFactor, Environment.ProcessorCount);
                var tiles = tilingStrategy.CreateTiles(inputSplit.Bounds.ToBox(ThirdProcessingDimension.Z)).ToArray();

                // Keeps the largest tile count seen over all splits. GetProgress uses it as the
                // tiles-per-split denominator.
                if (tilesPerSplit < tiles.Length)
                {
                    tilesPerSplit = tiles.Length;
                }

                // Parallel.ForEach returns only after every tile of this split is done, so tiles
                // from different splits never run at the same time.
                Parallel.ForEach(tiles, tile => ProcessTile(tile, inputSplit));
            }

            void ProcessTile(Int32Box tile, ImageAccessor inputSplit)
            {
                // A local instance per tile keeps concurrent tiles from sharing one primitive. It
                // hides the primitive2d field inside this method.
                var primitive2d = new HeightTextureMapping2d();

                // The output region and the height-map region are both derived from the same input
                // tile, which keeps them aligned.
                var outTile      = outputTransform.Transform(inputSplit.Bounds, tile);
                var transformed  = mapTransform   .Transform(inputSplit.Bounds, tile);
                var map = HeightMap.CreateAccessor(transformed);

                IEnumerable<Components.IImageXd> inputImages = null, mapImages = null, outputImages = null;

                try
                {
                    lock (allocationLock)
                    {
                        inputImages = image3dFactory.CreateInputImages(inputSplit, tile, 1 + 2f / tile.Depth,
                            primitive2d.SupportsInputPixelType, Image3dBorder.Empty);
                        // The map accessor is already limited to this tile's region, so no sub-box
                        // and no overlap are passed, and only Float32 map pixels are accepted.
                        mapImages   = image3dFactory.CreateInputImages(map, Int32Box.Empty, 0,
                            pt => pt == PixelType.Gray32Float,                       Image3dBorder.Empty);
                        // Each output image has depth 1 and the tile's width and height, one for
                        // each input image.
                        outputImages = image3dFactory.CreateOutputImages(inputImages, tile.Width, tile.Height, 1, Image3dBorder.Empty);
                    }

                    var inputEnumerator = inputImages.GetEnumerator();
                    var outputEnumerator = outputImages.GetEnumerator();

                    var mapEnumerator = mapImages.GetEnumerator();
                    // The first map image is taken before the loop. If there are fewer map images
                    // than input images, the last map image is reused for the remaining inputs.
                    mapEnumerator.MoveNext();
                    var mapImage = (Image3d)mapEnumerator.Current;

                    // The loop stops at whichever of the input and output sequences ends first.
                    while (inputEnumerator.MoveNext() && outputEnumerator.MoveNext())
                    {
                        primitive2d.Execute((Image3d)inputEnumerator.Current, mapImage, (Image3d)outputEnumerator.Current);

                        if (mapEnumerator.MoveNext())
                        {
                            mapImage = (Image3d)mapEnumerator.Current;
                        }
                    }

                    // A tile counts as completed only after its output has been handed to the
                    // assembler. An exception skips the increment.
                    outputAssembler.Add(outputImages, outTile);

                    Interlocked.Increment(ref completedTiles);
                }
                finally
                {
                    // Each image set is released even when processing throws. The null checks
                    // cover a failure partway through allocation.
                    if (inputImages != null)
                    {
                        image3dFactory.Release(inputImages);
                    }
                    if (mapImages != null)
                    {
                        image3dFactory.Release(mapImages);
                    }
                    if (outputImages != null)
                    {
                        image3dFactory.Release(outputImages);
                    }
                }
            }

            public int GetProgress()
            {
                // Returns 0 until Execute and the first split have set non-zero counts, which also
                // avoids a division by zero.
                if (numSplits == 0 || tilesPerSplit == 0)
                {
                    return 0;
                }

                // For example, 12 completed tiles across 2 splits with tilesPerSplit 8 gives 100 ×
                // 12 / 2 / 8 = 75. The cast then truncates any fraction.
                var percentage = 100.0d * completedTiles / numSplits / tilesPerSplit;
                return (int)percentage;
            }
        }
    }
}
