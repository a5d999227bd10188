/*
 * Fills every time point of every output channel for an image whose channels were recorded at
 * different time points, and merges input channels that share a name into one output channel.
 * InitializeOutputImageDocumentOverride runs first and computes the output bounds, the channel
 * merge map and, when Z stacks are expanded, a per-frame plane map. ExecuteCore then walks each
 * merged channel through every time point. Frames that exist go through CopyCollapseOrExpand,
 * which copies, pads or collapses their Z planes; missing frames repeat the previous output frame
 * or get a generated uniform frame, depending on FillMode. The parameters cannot change while the
 * function runs, and syncLock guards the shared mapping setup and the progress counter.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Zenlelio.Micro.Document;
using CyriTix;
using CyriTix.Primitives;
using CyriTix.View;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Reflection;

#endregion

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Declares one input and one output, requires X, Y, C and T, accepts grayscale only and never
    /// works in place, so every block is written into a separate output document.
    /// </summary>
    [ImageProcessing(1, 1, AffectedImageParts.ImageBounds | AffectedImageParts.ImageMetadata,
        RequiredImageDimensions = Dimensions.X | Dimensions.Y | Dimensions.C | Dimensions.T,
        SupportedImageTypes = SupportedImageTypes.IImage,
        CanProcessRois = false, CanProcessInPlace = false, CanProcessMultiBlockImages = true)]
    [Function("TimeStitching", "Fills the voids in an image resulting from a heterogeneous experiment.")]
    public class TimeStitching : ImageProcessingFunction1In1Out
    {
        /// <summary>
        /// Value key of a time index T and a block index B, used to group blocks that share both
        /// coordinates. Equality compares both fields and the hash mixes both, so GroupBy and
        /// dictionary lookups match keys by value.
        /// </summary>
        private struct IndexPair
        {
            /// <summary>
            /// Chaining to this() zero-initialises the struct so that the auto-property setters may
            /// be called before all fields are assigned, which C# requires for structs with
            /// auto-properties.
            /// </summary>
            public IndexPair(int t, int b) : this() 
            {
                T = t;
                B = b;
            }

            public int T { get; private set; }
            public int B { get; private set; }

            public static bool operator ==(IndexPair px, IndexPair py)
            {
                return px.Equals(py);
            }

            public static bool operator !=(IndexPair px, IndexPair py)
            {
                return !px.Equals(py);
            }

            public override string ToString()
            {
                return "(T: " + T + "; B: " + B + ")";
            }

            public override bool Equals(object obj)
            {
                if (obj is IndexPair)
                {
                    IndexPair ipy = (IndexPair)obj;
                    return T == ipy.T && ipy.B == B;
                }

                return false;
            }

            public override int GetHashCode()
            {
                // Classic 17/31 combination: T=2, B=3 gives (17*31+2)*31+3 = 16402; in the default
                // unchecked context large indices wrap instead of throwing.
                int hash = 17;
                hash = hash * 31 + T;
                hash = hash * 31 + B;
                return hash;
            }
        }

        private const float TilingThreshold = 1e9f;

        /// <summary>
        /// Serialises the mapping setup in InitializeOutputImageDocumentOverride and the progress
        /// updates made by channel tasks that may run in parallel.
        /// </summary>
        private readonly object syncLock = new object();

        private ZHandling zHandling;
        private FillMode fillMode;

        /// <summary>
        /// Maps each input channel index to its output channel index; it is null when every channel
        /// name is already distinct, and ExecuteCore then groups blocks by their raw StartC.
        /// </summary>
        private int[] channelMapping;
        /// <summary>
        /// Per (T, B) pair, the input Z index to use for each output plane; every array has the
        /// same length, which becomes the output depth.
        /// </summary>
        private IDictionary<IndexPair, int[]> zstackMapping;

        /// <summary>
        /// Tiling is off and one thread is the default; the enum metadata lets a property editor
        /// offer the FillMode and ZHandling values as lists.
        /// </summary>
        public TimeStitching()
            : base()
        {
            UseTiling = false;
            TileMode = Image2dTileMode.Rectangular;
            MaxThreadCount = 1;

            var metaData = new ImageProcessingFunctionPropertyMetadata("FillMode", MetadataListItemCollection.ForEnum(typeof(FillMode)));
            Metadata.Add(metaData);
            metaData = new ImageProcessingFunctionPropertyMetadata("ZHandling", MetadataListItemCollection.ForEnum(typeof(ZHandling)));
            Metadata.Add(metaData);
        }

        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public FillMode FillMode
        {
            get { return fillMode; }
            // Throws only when the value actually changes during a run; assigning the current
            // value while running is allowed.
            set
            {
                if (fillMode != value)
                {
                    if (IsRunning)
                    {
                        throw new InvalidOperationException("You may not change the function parameters while the function is running.");
                    }

                    fillMode = value;
                }
            }
        }

        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public ZHandling ZHandling
        {
            get { return zHandling; }
            set
            {
                if (zHandling != value)
                {
                    if (IsRunning)
                    {
                        throw new InvalidOperationException("You may not change the function parameters while the function is running.");
                    }

                    zHandling = value;
                }
            }
        }

        /// <summary>
        /// Returns the input document itself or the container of an input accessor, and null if
        /// Input is neither.
        /// </summary>
        private ImageDocument InputImage
        {
            get
            {
                var inputImage = Input as ImageDocument;
                if (inputImage == null)
                {
                    var inputAccessor = Input as ImageAccessor;        
                    if (inputAccessor != null)
                    {
                        inputImage = inputAccessor.Container as ImageDocument;
                    }
                }
                return inputImage;
            }
        }


        /// <summary>
        /// False for null input; otherwise needs more than one time point, more than one channel
        /// and a valid block dimension, because without gaps across channels and time there is
        /// nothing to stitch.
        /// </summary>
        public static bool CanProcess(ImageDocument input)
        {
            return input != null
                && input.Bounds.ValidT
                && input.Bounds.SizeT > 1
                && input.Bounds.ValidC
                && input.Bounds.SizeC > 1
                && input.Bounds.ValidB;
        }

        public override string ToString()
        {
            var description = new StringBuilder();
            description.Append(Key);
            description.Append(": Z - ").Append(ZHandling);
            description.Append("; Fill - ").Append(FillMode);

            var inputImage = InputImage;
            if (inputImage != null)
            {
                description.Append("; Input - ").Append(inputImage.Name);
            }

            return description.ToString();
        }

        /// <summary>
        /// Every pixel type is accepted here; the attribute's SupportedImageTypes limits inputs to
        /// grayscale.
        /// </summary>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return true;
        }

        /// <summary>
        /// The output gets one channel per distinct name, drops the B dimension, and drops Z for
        /// both collapse modes. For example, channel names A, B, A give SizeC 2.
        /// </summary>
        protected override void InitializeOutputImageDocumentOverride(ImageDocument referenceImageDocument,
            ImageDocument outputImageDocument)
        {
            var subsetBounds = referenceImageDocument.Bounds.Clone();
            var inputChannels = referenceImageDocument.Metadata.DisplaySetting.Channels
                                .Select(c => c.Name).Distinct().ToList();
            subsetBounds.StartC = 0;
            subsetBounds.SizeC = inputChannels.Count();
            subsetBounds.ValidB = false;

            if (ZHandling == ZHandling.CollapseCenterPlane || ZHandling == ZHandling.CollapseEDF)
            {
                subsetBounds.ValidZ = false;
            }


            // A non-null channelMapping means an earlier initialisation already set the map, and
            // the method throws.
            lock (syncLock)
            {
                if (channelMapping != null)
                {
                    throw new InvalidOperationException("Function is already running.");
                }

                DisplaySetting displaySetting = referenceImageDocument.Metadata.DisplaySetting.Clone();

                // Example with names [A, B, A]: the map becomes [0, 1, 0]. The third entry is
                // removed from the cloned display channels, and inIndex-- keeps the loop on the
                // element that slid into its place, while outIndex still advances, so the map
                // keeps one slot per original input channel.
                if (subsetBounds.SizeC != referenceImageDocument.Bounds.SizeC)
                {
                    var outputChannels = new List<string>();
                    var channels = displaySetting.Channels;
                    channelMapping = new int[channels.Count];
                    for (int inIndex = 0, outIndex = 0; inIndex < channels.Count; inIndex++, outIndex++)
                    {
                        var chName = channels[inIndex].Name;
                        var position = outputChannels.IndexOf(chName);
                        if (position == -1)
                        {
                            channelMapping[outIndex] = outputChannels.Count;
                            outputChannels.Add(chName);
                        }
                        else
                        {
                            channelMapping[outIndex] = position;
                            channels.RemoveAt(inIndex--);
                        }
                    }
                }
                else
                {
                    channelMapping = null;
                }


                // Only Expand on a Z stack builds the plane map; every array in it has length
                // totalZ, so the first entry gives the common output depth, and output planes are
                // counted from 0.
                if (referenceImageDocument.Bounds.IsZStack && ZHandling == ZHandling.Expand)
                {
                    zstackMapping = BuildZMapping(referenceImageDocument);
                    if (zstackMapping.Count != 0)
                    {
                        subsetBounds.SizeZ = zstackMapping.First().Value.Length;
                    }
                    subsetBounds.StartZ = 0;
                }
            }

            // The output keeps the input pixel type and gets a clone of the input metadata.
            outputImageDocument.Initialize(referenceImageDocument.PixelType, subsetBounds);
            outputImageDocument.SetMetadata(referenceImageDocument.Metadata.Clone());
        }

        /// <summary>
        /// Only full-resolution blocks (Scale 1) are used. Grouping by the mapped channel puts all
        /// blocks of same-name channels into one group, whose key is the output channel index.
        /// </summary>
        protected override void ExecuteCore()
        {
            var inputImage = (ImageDocument)Input;
            var outputImage = (ImageDocument)Output;

            var blocks = inputImage.SubBlocks
                        .Where(b => b.Scale == 1)
                        .ToArray();

            var blocksByC = channelMapping == null ? 
                blocks.ToLookup(b => b.Bounds.StartC) :
                blocks.ToLookup(b => channelMapping[b.Bounds.StartC]);

            var minT = outputImage.Bounds.StartT;
            var tsize = outputImage.Bounds.SizeT;
            var maxT = minT + tsize;
            var total = tsize * blocksByC.Count;
            var current = 0;

            // The output is emptied so that it holds only the blocks written by this run.
            outputImage.SubBlocks.Clear();

            // Handles one channel group. The first time point is treated apart because it has no
            // earlier frame to repeat: if it is missing, a uniform frame the size of the whole
            // input's XY extent is generated, whatever the FillMode.
            Action<object> processBlocks = taskBlocks =>
            {
                var blocksForC = (IEnumerable<ImageSubBlock>)taskBlocks;
                var groupChannel = ((IGrouping<int, ImageSubBlock>)taskBlocks).Key;
                var newT = minT;
                var blocksForCT = blocksForC.Where(block => block.Bounds.StartT == newT);

                if (blocksForCT.Any())
                {
                    CopyCollapseOrExpand(blocksForCT, outputImage, groupChannel);
                }
                else
                {
                    var tmpBlocks = inputImage.SubBlocks.Where(b => b.Scale == 1).ToArray();
                    var bx = tmpBlocks.GetBounds().SizeX;
                    var by = tmpBlocks.GetBounds().SizeY;
                    var pixelType = inputImage.PixelType;

                    var tmpDoc = new ImageDocument();
                    // The gray range is set to the full range of the input pixel type, and the
                    // Uniform pattern yields a frame of one constant value.
                    var generator = new ImageGenerator
                    {
                        Width = bx,
                        Height = by,
                        PixelType = pixelType,
                        MinimumGrayValue = (int)PixelHelper.GetMinValue(pixelType),
                        MaximumGrayValue = (int)PixelHelper.GetMaxValue(pixelType),
                        Pattern = Primitives.ImageGeneratorPattern.Uniform,
                        Output = tmpDoc
                    };
                    generator.Execute();

                    blocksForCT = tmpDoc.SubBlocks;
                    foreach (var block in blocksForCT)
                    {
                        // The generated blocks are given the current time and channel so that they
                        // land in the right slot of the output.
                        block.Bounds.StartT = newT;
                        block.Bounds.StartC = groupChannel;
                    }

                    CopyCollapseOrExpand(blocksForCT, outputImage, groupChannel);
                }

                newT = minT + 1;

                // Time points are visited in ascending order, so the frame at newT-1 is always
                // already in the output when newT is filled. Cancellation is checked once per time
                // point and leaves a partly filled output.
                while (newT < maxT)
                {
                    if (CancellationPending)
                    {
                        return;
                    }

                    blocksForCT = blocksForC.Where(block => block.Bounds.StartT == newT);

                    if (blocksForCT.Any())
                    {
                        CopyCollapseOrExpand(blocksForCT, outputImage, groupChannel);
                    }
                    else if (FillMode == FillMode.PreviousState && !blocksForCT.Any())
                    {
                        // PreviousState takes this channel's output blocks from the previous time
                        // point. That frame may itself be a repeat, so a run of missing frames
                        // keeps showing the last recorded one.
                        blocksForCT = outputImage.SubBlocks.Where(block => block.Bounds.StartT == newT - 1 &&
                                                                           block.Bounds.StartC == groupChannel);

                        // The blocks are re-timed through clones held in a temporary document, not
                        // in place, and the temporary collection is cleared afterwards.
                        var outBlock = new ImageDocument();
                        foreach (var block in blocksForCT)
                        {
                            outBlock.SubBlocks.Add(block.ShallowClone());
                        }
                        blocksForCT = outBlock.SubBlocks;
                        foreach (var block in blocksForCT)
                        {
                            block.Bounds.StartT = newT;
                            outputImage.SubBlocks.Add(block.ShallowClone());
                        }
                        outBlock.SubBlocks.Clear();
                    }
                    else if (FillMode == FillMode.Black && !blocksForCT.Any())
                    {
                        blocksForCT = outputImage.SubBlocks.Where(block => block.Bounds.StartT == newT - 1 &&
                                                                           block.Bounds.StartC == groupChannel);

                        var bx = blocksForCT.GetBounds().SizeX;
                        var by = blocksForCT.GetBounds().SizeY;
                        var pixelType = inputImage.PixelType;

                        // Builds a uniform frame sized from the selected blocks' bounds and stamps
                        // it with the current time and channel, as is done for the first time
                        // point.
                        var tmpDoc = new ImageDocument();
                        var generator = new ImageGenerator
                        {
                            Width = bx,
                            Height = by,
                            PixelType = pixelType,
                            MinimumGrayValue = (int)PixelHelper.GetMinValue(pixelType),
                            MaximumGrayValue = (int)PixelHelper.GetMaxValue(pixelType),
                            Pattern = Primitives.ImageGeneratorPattern.Uniform,
                            Output = tmpDoc
                        };
                        generator.Execute();

                        blocksForCT = tmpDoc.SubBlocks;
                        foreach (var block in blocksForCT)
                        {
                            block.Bounds.StartT = newT;
                            block.Bounds.StartC = groupChannel;
                        }

                        CopyCollapseOrExpand(blocksForCT, outputImage, groupChannel);
                    }

                    // The counter is shared by all channel tasks. The percentage uses integer
                    // division: current 7 of total 20 gives 35.
                    lock (syncLock)
                    {
                        current++;
                        ProgressPercentage = current * 100 / total;
                    }
                    newT++;
                }
            };

            // The sequential path runs the groups one after another. The parallel path runs the
            // groups through PLINQ; on failure it cancels and keeps the first inner exception as
            // LastError.
            if (MaxThreadCount == 1)
            {
                foreach (var blocksForC in blocksByC)
                {
                    processBlocks(blocksForC);
                }
            }
            else
            {
                try
                {
                    blocksByC.AsParallel().ForAll(processBlocks);
                }
                catch (AggregateException ex)
                {
                    Cancel();
                    LastError = ex.InnerExceptions.First();
                }
            }
            // The output bounds are recomputed from every block added during the run.
            outputImage.RecalculateBounds();
        }

        // Dependent upon focus information.
        private IDictionary<IndexPair, int[]> BuildZMapping(ImageDocument referenceImageDocument)
        {
            // All in-spec blocks
            var inSpecBlocks = referenceImageDocument.SubBlocks.Where(b => b.Scale == 1);

            // Set up metadata access if necessary
            foreach (var block in inSpecBlocks)
            {
                block.BeginImageMetadataAccess();
            }

            // Get focus positions for all blocks with TB, T and B coordinates
            //
            // List of all blocks with T, B, Z, and focus.
            var blocks = 
                inSpecBlocks
                .GroupBy(
                    b => new IndexPair(b.Bounds.StartT, b.Bounds.StartB),
                    b => new { Z = b.Bounds.StartZ, Focus = b.Metadata.FocusPosition });

            // Get list of TBs with no zf.Focus = NA
            var allFocusesKnown = blocks.Where(g => !g.Any(zf => double.IsNaN(zf.Focus)));

            // Get average focus position per TB
            var perTB =
                allFocusesKnown.Select(g => new
                {
                    TB = g.Key,
                    ZF = g.GroupBy(zf => zf.Z)
                          .Select(g2 => new { Z = g2.Key, Focus = g2.Average(c => c.Focus) }),
                });

            // Keep only the TBs whose slices all have distinct focus positions
            var filtered = perTB.Where(item =>
                item.ZF.GroupBy(zf => zf.Focus).All(g => !g.Skip(1).Any())
                );

            // Create an enumeration of {TB, Index, Z, Focus}
            var enumerated = filtered.SelectMany((g, i) => g.ZF.Select(item => new { g.TB, Index = i, Z = item.Z, Focus = item.Focus }));

            // Order by focus position
            var focusOrdered = enumerated.GroupBy(t => t.Focus).OrderBy(t => t.Key);

            // Group focus positions
            // Build up T>=ZF mapping
            // Start a new "function" when duplicate TBs are seen in the same frame

            // Number of "functions", i.e. number of slices needed.
            int maxIndex = 0;

            // Tells whether a focus index value is taken in the current "function" 
            List<bool> hasTB = new List<bool>();

            // Gather slices per TB.
            var mapping = new Dictionary<IndexPair, IList<Tuple<int, int>>>();
            // Focus groups are visited in ascending focus, and Index is each TB's position in the
            // filtered sequence. A new output slice starts when a TB in the group already holds a
            // plane in the current one. Example: TB0 at 10 and 20, TB1 at 15 and 25 give 10→0,
            // 15→0, then 20 starts slice 1, and 25→1.
            foreach (var g in focusOrdered)
            {
                if (g.Any(x => x.Index < hasTB.Count && hasTB[x.Index]))
                {
                    maxIndex++;
                    // If there is already a TB in the current function, reset,
                    for (int i = 0; i < hasTB.Count; i++)
                    {
                        hasTB[i] = false;
                    }
                }

                foreach (var item in g)
                {
                    var tb = item.TB;
                    IList<Tuple<int, int>> zFMappings;

                    if (!mapping.TryGetValue(tb, out zFMappings))
                    {
                        zFMappings = new List<Tuple<int, int>>();
                        mapping.Add(tb, zFMappings);
                    }
                    // Each tuple pairs an input Z with its output slice number. Tuples are added
                    // in focus order, so each list is sorted by slice.
                    zFMappings.Add(Tuple.Create(item.Z, maxIndex));
                    
                    // Make sure we have enough space for the current index
                    while (hasTB.Count <= item.Index)
                    {
                        hasTB.Add(false);
                    }
                    hasTB[item.Index] = true;
                }
            }

            // Make sure we have enough space for all slices.
            var totalZ = Math.Max(maxIndex + 1, referenceImageDocument.Bounds.SizeZ);

            // Create the linear array mapping
            var mapping2 = new Dictionary<IndexPair, int[]>();

            // Spreads each TB's tuples over totalZ planes: a plane keeps the current Z until its
            // index passes the tuple's slice, and planes past the last tuple repeat the last Z.
            // Example: [(0,0),(1,2)] with totalZ 4 gives [0,1,1,1].
            foreach (var item in mapping)
            {
                var zFMappings = item.Value;
                var mappedPlanes = new int[totalZ];
                var enumerator = zFMappings.GetEnumerator();
                // Each list holds at least one tuple, because it was created when its first item
                // was added, so the first MoveNext always succeeds.
                var hasCurrent = enumerator.MoveNext();
                var currentZ = enumerator.Current.Item1;
                var currentFocus = enumerator.Current.Item2;
                for (int i = 0; i < totalZ; i++)
                {
                    if (hasCurrent && i > currentFocus)
                    {
                        hasCurrent = enumerator.MoveNext();
                        if (hasCurrent)
                        {
                            currentZ = enumerator.Current.Item1;
                            currentFocus = enumerator.Current.Item2;
                        }
                    }
                    mappedPlanes[i] = currentZ;
                }

                mapping2.Add(item.Key, mappedPlanes);
            }

            return mapping2;
        }
        
        /// <summary>
        /// Writes one frame of one output channel. Its combined bounds are made valid in every
        /// output dimension and reduced to a single time point.
        /// </summary>
        private void CopyCollapseOrExpand(IEnumerable<ImageSubBlock> blocksForCT,
            ImageDocument outputImage, int outputChannel)
        {
            var blocks = blocksForCT;
            var outBounds = blocks.GetBounds();
            
            foreach (var dim in outputImage.Bounds.GetContainedDimensions(true))
            {
                outBounds.SetValid(dim, true);
            }
            outBounds.SizeT = 1;
            // SizeC above 1 means the frame spans more than one input channel index, as when two
            // channels with the same name were recorded at the same time; this is reported as an
            // input error.
            if (outBounds.SizeC > 1)
            {
                string msg = Localizer.Instance.GetString("ImageProcessingException_TwoChannelsWithSameNameInBlock",
                                                          "The input image has at least one block with two channels with identical names.");
                throw new ImageProcessingInputException(Name, msg, null);
            }

            if (ZHandling == ZHandling.Expand)
            {
                // Expansion is used only when the output is a stack and this frame's depth differs
                // from the output depth.
                if (outputImage.Bounds.IsZStack && outBounds.SizeZ != outputImage.Bounds.SizeZ)
                {
                    Expand(blocks, outBounds, outputImage, outputChannel);
                    return;
                }

                foreach (var block in blocks)
                {
                    var clone = block.ShallowClone();
                    clone.Bounds.StartC = outputChannel;
                    outputImage.SubBlocks.Add(clone);
                }
                return;
            }
            else
            {
                if (outBounds.IsZStack && ZHandling == ZHandling.CollapseEDF)
                {
                    CollapseEDF(blocks, outBounds, outputImage, outputChannel);
                    return;
                }

                if (outBounds.IsZStack && ZHandling == ZHandling.CollapseCenterPlane)
                {
                    // Example: StartZ 2 and SizeZ 5 give center 4. If that plane is absent, the
                    // present StartZ closest to it is chosen, and ties keep the earlier candidate;
                    // for planes {0, 1, 5} and center 3 the result is 1.
                    int centerZ = outBounds.StartZ + outBounds.SizeZ / 2;

                    // If the center is not in the block set, round to the nearest one which will be.
                    if (!blocks.Any(block => block.Bounds.StartZ == centerZ))
                    {
                        centerZ = blocks.Aggregate(outBounds.StartZ,
                            (seed, b) => Math.Abs(b.Bounds.StartZ - centerZ) < Math.Abs(centerZ - seed) ? b.Bounds.StartZ : seed);
                    }

                    outBounds.SizeZ = 1;
                    outBounds.StartZ = centerZ;
                    blocks = blocksForCT.Where(b => b.Bounds.StartZ == centerZ);
                }
            }

            foreach (var block in blocks)
            {
                var clone = block.ShallowClone();
                clone.Bounds.StartZ = 0;
                clone.Bounds.StartC = outputChannel;
                outputImage.SubBlocks.Add(clone);
            }
        }

        /// <summary>
        /// Restricts the input to this frame's blocks, fuses them along Z with ContentFusion into a
        /// temporary document, gives the first fused block the frame's channel index, and copies
        /// the results to the output at Z 0. The temporary document is closed and disposed.
        /// </summary>
        private void CollapseEDF(IEnumerable<ImageSubBlock> blocks, SubsetBounds bounds, ImageDocument outputImage, int outputChannel)
        {
            // The predicate runs Contains on the block sequence, a linear search for each block
            // tested.
            ImageDocumentWrapper inputBlocks = new ImageDocumentWrapper((ImageDocument)Input, b => blocks.Contains(b));

            using (var fusedImage = new ImageDocument())
            {
                var subfunc = new ContentFusion
                {
                    Input = inputBlocks,
                    Output = fusedImage,
                    Dimension3rd = ThirdProcessingDimension.Z
                };
                Run(subfunc);
                ImageSubBlockCollection subout = fusedImage.SubBlocks;
                subout[0].Bounds.StartC = outputChannel;
                foreach (ImageSubBlock block in subout)
                {
                    block.Bounds.StartZ = 0;
                    outputImage.SubBlocks.Add(block.ShallowClone());
                }

                fusedImage.Close();
            }
        }

        /// <summary>
        /// Copies the frame's planes (a single plane goes to Z 0), then, for each index from the
        /// frame's depth up to the output depth, adds copies of the planes at the frame's last Z.
        /// Example: 3 planes starting at 0 and output depth 5 give planes 3 and 4 as copies of
        /// plane 2.
        /// </summary>
        private void Expand(IEnumerable<ImageSubBlock> blocks, SubsetBounds bounds,
            ImageDocument outputImage, int outputChannel)
        {
            int specSizeZ = bounds.SizeZ;
            int maxZ = bounds.StartZ + bounds.SizeZ - 1;
            blocks.GetBounds().Clone();

            if (blocks.GetBounds().SizeZ == 1)
            {
                foreach (var block in blocks)
                {
                    var clone = block.ShallowClone();
                    clone.Bounds.StartZ = 0;
                    clone.Bounds.StartC = outputChannel;
                    outputImage.SubBlocks.Add(clone);
                }
            }
            else
            {
                foreach (var block in blocks)
                {
                    var clone = block.ShallowClone();
                    clone.Bounds.StartC = outputChannel;
                    outputImage.SubBlocks.Add(clone);
                }
            }
            var maxPlanes = blocks.Where(block => block.Bounds.StartZ == maxZ);

            for (int i = specSizeZ; i < outputImage.Bounds.SizeZ; i++)
            {
                if (CancellationPending)
                {
                    return;
                }

                var tmpBlock = new ImageDocument();
                foreach (var block in maxPlanes)
                {
                    var clone = block.ShallowClone();
                    clone.Bounds.StartC = outputChannel;
                    tmpBlock.SubBlocks.Add(clone);
                }
                foreach (var block in tmpBlock.SubBlocks)
                {
                    block.Bounds.StartZ = i;
                    outputImage.SubBlocks.Add(block.ShallowClone());
                }
                tmpBlock.SubBlocks.Clear();
            }
        }

        /// <summary>
        /// Sub-functions always run single-threaded, whatever this function's own thread count.
        /// </summary>
        private void Run(ImageProcessingFunction subfunc)
        {
            subfunc.MaxThreadCount = 1;
            RunSubFunction(subfunc);
        }

        /// <summary>
        /// The ZHandling option is shown when there is no input or the input is a Z stack, and
        /// hidden otherwise; the base handler runs after the visibility is set.
        /// </summary>
        protected override void OnInputChanged()
        {
            var metaData = Metadata["ZHandling"];
            if (metaData != null)
            {
                var inputImage = InputImage;
                metaData.Visibility = inputImage == null || inputImage.Bounds.IsZStack ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
            base.OnInputChanged();
        }
    }
}
