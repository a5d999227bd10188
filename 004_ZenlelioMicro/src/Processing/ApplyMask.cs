/*
 * Multiplies an input image by a mask image block by block and writes the result into an output
 * image whose sub-block layout is rebuilt from the input. PreExecuteOverride checks that all three
 * images are set. When the output is an ImageDocument, it also rebuilds the output's sub-blocks,
 * bounds and metadata from the input, reusing allocated blocks of equal byte size. ExecuteCore
 * then splits the input into 2D blocks, cuts the matching region out of the mask and runs
 * ApplyMask2d on each block. Each result goes to an output assembler at bounds shifted by the
 * input-to-output offset. The mask accessor is shared across all blocks and may be replaced once
 * by a Bgr24 copy for Bgr24 input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Components;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using System.Diagnostics.Contracts;

namespace Zenlelio.Micro.Processing
{
/// <summary>
/// This function applies a mask to an input image, setting pixels in the resulting output image where the mask is <c>0</c>, 
/// and copying values from the input image, where the mask is <c>1</c> or greater.
/// </summary>
/// <remarks>
/// <para>Both input and mask images must have the same bit depth and number of channels.</para>
/// </remarks>
[Function(nameof(ApplyMask))]
[ImageProcessing(2, 1, AffectedImageParts.Pixels, CanProcessMultiBlockImages = true)]
public class ApplyMask : FunctionBase
{

/// <summary>
/// Gets or sets the input image, on which the function operates.
/// </summary>
[FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
public IImage Input { get; set; }

/// <summary>
/// Gets or sets the image, that should be used as a mask.
/// Note that the <see cref="Input"/> and <see cref="Mask"/> images
/// must have the same pixel data type and the same number of channels.
/// </summary>
[FunctionProperty(FunctionPropertyCategories.Parameter)]
public IImage Mask { get; set; }

/// <summary>
/// Gets or sets output image (a mask-filtered copy of the <see cref="Input"/>).
/// </summary>
[FunctionProperty(FunctionPropertyCategories.PrimaryOutputImage)]
public IImage Output { get; set; }

/// <summary>
/// Performs the operations required before the processing. E.g. data checking.
/// </summary>
protected override void PreExecuteOverride()
{
    // All three images must be set before the output is rebuilt; the mask is reported as input
    // index 1.
    if (Input == null)
    {
        throw ProcessingExceptionHelper.MissingInput(Name);
    }
    if (Mask == null)
    {
        throw ProcessingExceptionHelper.MissingInput(Name,1);
    }
    if (Output == null)
    {
        throw ProcessingExceptionHelper.MissingOutput(Name);
    }
    
    // The cast yields null for any output that is not an ImageDocument, and InitializeOutput then
    // leaves it untouched.
    InitializeOutput(Output as ImageDocument, Input);
}

/// <summary>
/// Walks the unscaled sub-blocks of both images in step, pairing them by position rather than
/// searching, and stops at the end of the shorter sequence, so both must list their blocks in the
/// same order. Only pairs whose bounds the comparer accepts get the input block's metadata merged
/// into the output block.
/// </summary>
private static void CopySubblockMetadata(ImageAccessor input, ImageAccessor output)
{
    var comparer = new BoundsStartEqualityComparer();

    var outputBlocks = GetBlocks(output);
    var inputBlocks = GetBlocks(input);

    var inputBlocksEnumerator = inputBlocks.GetEnumerator();
    var outputBlocksEnumerator = outputBlocks.GetEnumerator();

    while (inputBlocksEnumerator.MoveNext() && outputBlocksEnumerator.MoveNext())
    {
        var inputBlock = inputBlocksEnumerator.Current;
        var outputBlock = outputBlocksEnumerator.Current;

        if (comparer.Equals(inputBlock.Bounds, outputBlock.Bounds))
        {
            // Metadata access is begun on the input block before its Metadata is read for the
            // merge.
            inputBlock.BeginImageMetadataAccess();
            outputBlock.Metadata.Merge(inputBlock.Metadata);
        }
    }    
}

/// <summary>
/// Performs the actual processing.
/// </summary>
protected override void ExecuteCore()
{
    //setup input and output
    var inputThumbAccessor = Input.CreateAccessor();
    var outputThumbAccessor = Output.CreateAccessor();
    var maskThumbAccessor = Mask.CreateAccessor();
    var maskBounds = maskThumbAccessor.Bounds;
    var outputBounds = outputThumbAccessor.Bounds;
    var inputBounds = inputThumbAccessor.Bounds;

    // If the output is an image container, copy over the sub block information   
    if (Output is IImageContainer && inputBounds.Matches(outputBounds))
    {
        // Done only when the whole bounds match, so the positional pairing walks blocks of a
        // single layout.
        CopySubblockMetadata(inputThumbAccessor, outputThumbAccessor);
    }

    // When mask and input Images have differing bounds,
    // we try to find the corresponding locations (ignoring the M-Dimension)
    var ignoreM = GetIgnoreM(inputBounds, maskBounds);
    // The same comparison against the output; when it holds, every block's transformed bounds get
    // ValidM cleared below.
    var ignoreMOutput = GetIgnoreM(inputBounds, outputBounds);

    // Prepare the splitting/assemblung of the input and mask 
    var transform = new BoundsTransform(ThirdProcessingDimension.MDimension);
    // The offset maps input coordinates onto the output, so each block's result lands at the
    // corresponding output location even when the output starts elsewhere.
    transform.SetGlobalOffset(inputBounds, outputBounds); 

    // prepare the image pixels access
    var imageFactory = new Image2dFactory
    {
        PixelComponentExtractor = NonSplittingComponentExtractor.Instance
    };
    // The second argument is true exactly when the factory does not recycle its 2D images.
    var outputAssembler = CopyPixelsOutputAssembler.GetOutputAssembler(outputThumbAccessor, !imageFactory.Image2dManager.IsRecycling);

    var primitive = GetPrimitive();

    var splittingStrategy = GetSplittingStrategy();
    // Materialized once so the block count can drive the progress value.
    var inputAccessors = splittingStrategy.Split(inputThumbAccessor).ToArray();

    var inputFullCount = inputAccessors.Length;


    for (var i = 0; i < inputFullCount; i++)
    {
        var inputAccessor = inputAccessors[i];

        var inputBlockBounds = inputAccessor.Bounds;
        // The mask region is taken from the input block's bounds, cloned with the ignoreM flag, so
        // the mask block follows the input block's extent.
        var maskBounds2 = inputBlockBounds.Clone(ignoreM);

        // Will be required later on
        var transformedBounds = transform.Transform(inputBlockBounds);
        if (ignoreMOutput)
        {
            transformedBounds.ValidM = false;
        }

        // Create the 2d images required for the processing
        var image2Ds = new Image2d[3];
        
        try
        {
            // Used below to pick the mask image whose component count equals the input's.
            var nComponents = PixelHelper.GetComponentCount(inputAccessor.PixelType);

            image2Ds[0] = imageFactory.CreateInputImage(inputAccessor);
            // Because the accessor is passed by ref, the Bgr24 copy replaces it for all later
            // blocks, so the conversion runs at most once per execution.
            if (inputAccessor.PixelType == PixelType.Bgr24 && maskThumbAccessor.PixelType != PixelType.Bgr24)
            {
                // Convert the mask to a Bgr24 image for this input
                ConvertMaskToBgr24(ref maskThumbAccessor);
            }
            // The filter keeps only 2D images with the input's component count, and Single throws
            // unless exactly one remains.
            image2Ds[1] = imageFactory.CreateInputImages(maskThumbAccessor.CreateAccessor(maskBounds2), pixelType => PixelHelper.GetComponentCount(pixelType) == nComponents, Image2dBorder.Empty).Single();
            image2Ds[2] = imageFactory.CreateOutputImage(image2Ds[0], Image2dInitializeModes.Extent);
    
            // setup sub processing images
            primitive.Input = image2Ds[0];
            primitive.Mask = image2Ds[1];
            primitive.Output = image2Ds[2];
            primitive.Execute();

            // The result is placed at the transformed bounds, not at the input block's own bounds.
            outputAssembler.Add(new[] { image2Ds[2] }, transformedBounds);
    
            // Integer percentage clamped to at least 1: with 3 blocks it reports 33, 66, 100; with
            // 200 blocks the first gives 100/200 = 0, raised to 1.
            ProgressPercentage = Math.Max(1, (100*(i + 1))/inputFullCount);
        }
        finally
        {
            // Runs even when a step throws; WhereNotNull skips slots that were never filled.
            imageFactory.Release(image2Ds.WhereNotNull());
        }
    }
}

private static ApplyMask2d GetPrimitive()
{
    return new ApplyMask2d();
}

/// <summary>
/// Scaled sub-blocks are excluded, so only unscaled blocks are paired, copied or recreated.
/// </summary>
private static IEnumerable<ImageSubBlock> GetBlocks(ImageAccessor input)
{
    return input
        .GetSubBlocks()
        .Where(b => !b.IsScaled);
}

/// <summary>
/// Splits along the input's sub-blocks into 2D pieces and wraps the strategy with auto-cropping.
/// </summary>
private static ISplittingStrategy GetSplittingStrategy()
{
    var factory = SplittingStrategyFactory.Default;

    var splittingStrategy = factory.GetSubblockSplittingStrategy2d();

    splittingStrategy = factory.WithAutoCropping(splittingStrategy);

    return splittingStrategy;
}

/// <summary>
/// True when the mask differs from the input in M size, M validity or M start; for example, input
/// SizeM 4 against mask SizeM 1 gives true.
/// </summary>
private static bool GetIgnoreM(SubsetBounds inputBounds, SubsetBounds maskBounds)
{
    return ((maskBounds.SizeM != inputBounds.SizeM) || (maskBounds.ValidM != inputBounds.ValidM) ||
            (maskBounds.StartM != inputBounds.StartM));
}

/// <summary>
/// Rebuilds the output document's sub-blocks to mirror the input's unscaled ones, then replaces the
/// output bounds and metadata with the input's. When both images have at least 20 sub-blocks,
/// already allocated output blocks are pooled by TotalMemorySize and reused for new blocks of the
/// same byte size. Below that threshold, every block is created new.
/// </summary>
private static void InitializeOutput(ImageDocument output, IImage input)
{
    if (output == null)
    {
        return;
    }

    var accessor = input.CreateAccessor();

    Dictionary<long, List<ImageSubBlock>> newMemorySizeDict = null;

    // we try to reduce allocation "overhead" on higher iterations of scanning big images
    // so we reuse already allocated subblocks if they have the same allocation size
    if (output.SubBlocks.Count >= 20 && accessor.GetAllSubBlocks().Count >= 20)
    {
        // Grouped by byte size so a new block can take any pooled block of exactly that size.
        newMemorySizeDict = output
            .SubBlocks
            .Where(block => block.IsMemoryAllocated)
            .GroupBy(sb => sb.TotalMemorySize)
            .ToDictionary(item => item.Key, item => item.ToList());
    }

    // drop any existing subblocks in the output
    output.SubBlocks.Clear();

    // create new subblocks
    foreach (var subBlock in GetBlocks(accessor))
    {
        var intersectedBounds = subBlock.Bounds;

        intersectedBounds.Intersect(input.Bounds);

        // Byte size from the sub-block's bounds clipped to the input bounds; for example, 262144
        // pixels at 2 bytes per pixel give 524288, which must equal a pooled block's
        // TotalMemorySize exactly for reuse.
        var newMemSize = intersectedBounds.GetTotalSize()*PixelHelper.GetBytesPerPixel(subBlock.PixelType);
        List<ImageSubBlock> blocksToReUse;
        ImageSubBlock block = null;

        if ((newMemorySizeDict != null) && newMemorySizeDict.TryGetValue(newMemSize, out blocksToReUse))
        {
            // Takes the last pooled block of that size; removing the key when its list empties
            // keeps later lookups from landing on an empty list.
            var idx = blocksToReUse.Count -1;
            block = blocksToReUse[idx];

            // clean reUseStore
            if (idx == 0)
            {
                newMemorySizeDict.Remove(newMemSize);
            }
            else
            {
                blocksToReUse.RemoveAt(idx);
            }

            // recycle/reinitialize the block
            block.Reinitialize(subBlock.PixelType, subBlock.Bounds, subBlock.Bounds);
            // Clears state left from the block's previous use: its attachment and its pyramid
            // type.
            block.Attachment = null;
            block.PyramidType = PyramidType.WholeImage;
        }
        else
        {
            block = new ImageSubBlock();
            block.Initialize(subBlock.PixelType, subBlock.Bounds);
        }

        output.SubBlocks.Add(block);
        // Caches are invalidated after each add so the collection reflects the new block.
        output.SubBlocks.InvalidateCaches();
    }

    output.Bounds.Clear();
    // Output bounds are replaced by the input bounds, not combined with them.
    output.Bounds.Merge(input.Bounds);

    // clone and set metadata from input image
    output.SetMetadata(accessor.Container.Metadata.Clone());
}

/// <summary>
/// Replaces the caller's mask accessor with one over a Bgr24 copy of the mask's XY plane, taken
/// from origin 0,0. The mask is first read as Gray8, with its attachment and axes information. It
/// is then converted pixel by pixel into a Bgr24 image of the same size while both images are
/// locked. The result is wrapped in a new document.
/// </summary>
private void ConvertMaskToBgr24(ref ImageAccessor mask)
{
    var maskImage2D = new Image2d();
    var bgr24Image2D = new Image2d();
    maskImage2D.InitializeFrom(mask, new System.Windows.Int32Rect(0, 0, mask.Bounds.SizeX, mask.Bounds.SizeY), new Image2dBorder(0), Image2dInitializeModes.CopyAttachment | Image2dInitializeModes.CopyAxesInformation, PixelType.Gray8);
    bgr24Image2D.InitializeFrom(maskImage2D, Image2dInitializeModes.Extent, PixelType.Bgr24);

    using (new ImageDataLock(maskImage2D, bgr24Image2D))
    {
        var maskImageData = maskImage2D.Data;
        var bgr24ImageData = bgr24Image2D.Data;
        var empty = System.Windows.Int32Rect.Empty;
        var rect = new System.Windows.Int32Rect(0, 0, maskImageData.width, maskImageData.height);

        // use BinaryTransfer() or PixelConverter.CopyPixels() to to convert
        // one channel data to 3 channel
        PixelConverter.CopyPixels(maskImageData.GetDataBuffer(), 
                                    maskImageData.GetStride(),
                                    rect, 
                                    maskImageData.PixelType, 
                                    empty, 
                                    bgr24ImageData.GetDataBuffer(),
                                    bgr24ImageData.GetStride(), rect, 
                                    bgr24ImageData.PixelType, empty);

        var mdoc = ImageDebugger.CreateDebugImageDocument(bgr24Image2D, false, false);
        mask = mdoc.CreateAccessor();
    }  
}
}
} 
