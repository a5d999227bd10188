/*
 * Corrects shading tile by tile. ExecuteImageAccessor2d first picks the reference. In automatic
 * camera mode it simulates one from an average of the input tiles. In manual camera mode it
 * averages the reference document's tiles. Otherwise it uses the reference as given. It then
 * checks the tile counts, crops each input, output and reference tile and passes each triple to
 * the base correction. inLoopProgress is written by the tile loop and read by GetProgressInfo,
 * which adds it to the outer-loop percentage.
 */
#pragma warning disable 1591

using System;
using System.Linq;
using CyriTix;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
	/// <summary>
	/// Corrects shading on each subblock using a shading reference image. 
	/// </summary>
	[FunctionAttribute("ShadingCorrection" ,"Corrects shading on each subblock using a shading reference image. ")]
  public class SubblockShadingCorrection : ShadingCorrection, IFunctionExecuteSite
	{
    private static readonly string progressMessage = Zenlelio.Micro.Localizer.Instance.GetString("ImageProcessing_SubblockShadingCorrection_ProgressMessage", "Correcting shading...");
    /// <summary>
    /// Percent of the current tile loop, from 0 up to below 100, or -1 when no tile loop is
    /// running.
    /// </summary>
    private double inLoopProgress;
    /// <summary>
    /// Holds the reference built in automatic camera mode so it can be handed to
    /// SetSimulatedShadingReference and used for every tile.
    /// </summary>
    private ImageAccessor simulatedShadingReference;


    /// <summary>
    /// Initializes a new instance of the <see cref="SubblockShadingCorrection"/> class.
    /// </summary>
    public SubblockShadingCorrection()
    {
      // Starts at -1 so GetProgressInfo reports only outer-loop progress until a tile loop begins.
      this.inLoopProgress = -1;
    }

    public override ProgressInfo GetProgressInfo()
    {
      double progress;
      ProgressInfo progressInfo;
      double innerLoopProgress;
      lock (GetSyncObject())
      {
        progressInfo = base.GetProgressInfo();
        // Example: CurrentLoopIndex 1 of TotalLoopCount 4 gives 25; an inner value of 50 adds 50/4
        // = 12.5, so 37.5 is truncated to 37.
        progress = (CurrentLoopIndex * 100.0)/TotalLoopCount;
        innerLoopProgress = inLoopProgress;
      }
      // Scaling by TotalLoopCount keeps one outer iteration's tiles from adding more than its own
      // share of the 100 percent.
      if (innerLoopProgress >= 0)
        progress += innerLoopProgress / TotalLoopCount;
      
      int newProgressPercentage = (int)progress;
      ProgressPercentage = newProgressPercentage;
      // At exactly 0 or 100 the base info is returned unchanged. Any other value gets a new info
      // with the localized message, keeping the base start time, remaining time and last error.
      switch (newProgressPercentage)
      {
        case 0:break;
        case 100: break; // empty. The progress info is calculated in the base class.
        default: 
          progressInfo = new ProgressInfo(newProgressPercentage, progressMessage, progressInfo.TimeStarted, progressInfo.ExpectedRemainingTime, progressInfo.LastError); 
          break;
      }
      return progressInfo;
    }

    // need this to avoid setting progress to function (wrong index unless total index value is equal to 1).
    void IFunctionExecuteSite.SetProgress(double current, double maximum, string message) {}

	  protected override void ExecuteCore()
	  {
      // A reference image is required unless automatic mode will simulate one.
      if (this.Input2 == null && !Auto)
        throw ProcessingExceptionHelper.AlgorithmicProblem(Name, "No shading image available. Select a shading image or use the Automatic Mode.");
      base.ExecuteCore();
	  }

    protected override void ExecuteImageAccessor2d(ImageAccessor inputImageAccessor, ImageAccessor shadingReferenceAccessor,
      ImageAccessor outputImageAccessor)
    {
      var inputBounds = inputImageAccessor.Bounds;
      var outputBounds = outputImageAccessor.Bounds;
      var inputBlocks = inputImageAccessor.GetSubBlocks(inputBounds);
      var outputBlocks = outputImageAccessor.GetSubBlocks(outputBounds);
      // In camera mode the reference is always replaced here, so the shadingReferenceAccessor
      // passed in is ignored.
      if (TilesShadingMode == TilesShadingModeType.Camera && Auto)
      {

        var inputData = Input as ImageDocument;
        var averageImage = AverageTilesImage(inputData);
        IImage internalReference = SimulateShadingReference(averageImage, ImageSubsetSplitMode.Algorithm);
        simulatedShadingReference = internalReference as ImageAccessor ?? internalReference.CreateAccessor(internalReference.Bounds);
        SetSimulatedShadingReference(simulatedShadingReference);
        shadingReferenceAccessor = simulatedShadingReference;
      }
      else if (TilesShadingMode == TilesShadingModeType.Camera && Auto == false)
      {
        // Manual camera mode collapses the tiles of the chosen reference document into one
        // averaged image.
        var shadingRef = Input2 as ImageDocument;
        var averageImage = AverageTilesImage(shadingRef);
        shadingReferenceAccessor = (IImage)averageImage as ImageAccessor ?? averageImage.CreateAccessor(averageImage.Bounds);
      }
      var shadingReferenceBounds = shadingReferenceAccessor.Bounds;
      var shadingReferenceBlocks = shadingReferenceAccessor.GetSubBlocks(shadingReferenceBounds);
      // Rule: the reference needs either one tile or as many tiles as the input. For example, 12
      // input tiles with 3 reference tiles throws.
      if (shadingReferenceBlocks.Count != inputBlocks.Count && shadingReferenceBlocks.Count != 1)
        throw new ImageProcessingInputException(1, Name, String.Format(
                "The shading reference image and the input image do not fit. Please choose a shading image with the same number of tiles as the input image, or choose a shading image with only one tile."
                , shadingReferenceAccessor),
          null, null);
      // With a single reference tile, tile 0 is reused for every input tile.
      if (shadingReferenceBlocks.Count == 1)
      {
        SetGlobalShadingReferenceHistogram(shadingReferenceAccessor);
        // Taking the minimum means surplus input or output blocks are left unprocessed.
        var count = Math.Min(inputBlocks.Count, outputBlocks.Count);
        try
        {
          for (int i = 0; i < count; i++)
          {
            // Set before tile i runs. With 10 tiles, tile 3 reports 30.
            inLoopProgress = 100.0 * i/count;
            // Blocks reaching past the image bounds are cropped to the overlap first.
            var inputImage = Intersect(new ImageAccessor(inputBlocks[i]), inputBounds);
            var outputImage = Intersect(new ImageAccessor(outputBlocks[i]), outputBounds);
            var shadingReferece = Intersect(new ImageAccessor(shadingReferenceBlocks[0]), shadingReferenceBounds);
            ImageAccessor rawShadingReference = GetShadingReference(inputBlocks[i], shadingReferece, inputBounds);
            base.ExecuteImageAccessor2d(inputImage, rawShadingReference, outputImage);
          }
        }
        finally
        {
          // Reset even when a tile throws, so progress falls back to the outer loop only.
          inLoopProgress = -1;
        }
      }
      else
      {
        SetGlobalShadingReferenceHistogram(shadingReferenceAccessor);
        var count = Math.Min(inputBlocks.Count, outputBlocks.Count);
        try
        {
          for (int i = 0; i < count; i++)
          {
            inLoopProgress = 100.0 * i/count;
            var inputImage = Intersect(new ImageAccessor(inputBlocks[i]), inputBounds);
            var outputImage = Intersect(new ImageAccessor(outputBlocks[i]), outputBounds);
            // Reference tiles are paired with input tiles by position in their block lists.
            var shadingReferece = Intersect(new ImageAccessor(shadingReferenceBlocks[i]), shadingReferenceBounds);
            ImageAccessor rawShadingReference = GetShadingReference(inputBlocks[i], shadingReferece, inputBounds);
            base.ExecuteImageAccessor2d(inputImage, rawShadingReference, outputImage);
          }
        }
        finally
        {
          inLoopProgress = -1;
        }
      }
    }

    /// <summary>
    /// The returned width/height tuple compares by value, so Equals matches equal sizes and Max
    /// orders by width, then height.
    /// </summary>
    private static Tuple<int, int> GetSize(IImage b)
    {
      return Tuple.Create(b.Bounds.SizeX, b.Bounds.SizeY);
    }

    private static ImageAccessor GetShadingReference(IImage inputBlock, ImageAccessor rawShadingReference, SubsetBounds inputBounds)
    {
      ImageAccessor result = rawShadingReference;

      // When sizes match, the reference tile is used whole. Otherwise a window the size of the
      // input tile is cut from it.
      if (!GetSize(inputBlock).Equals(GetSize(result))) // shading correction always is multichannel
      {
        var h = result.Bounds.Clone();
        var imBounds = inputBlock.Bounds;

        // A tile on the image's left edge takes the right part of the reference. For example, a
        // reference 1000 wide and a tile 800 wide move StartX by 200. Other tiles keep the
        // reference's own start.
        if (imBounds.StartX == inputBounds.StartX)
        {
          var newSizeX = result.Bounds.SizeX - imBounds.SizeX;
          if (newSizeX < 0)
            throw new InvalidOperationException("The width of the shading reference is to small. Please choose a reference of at least the size of the input image.");
          h.StartX = h.StartX + newSizeX;
        }

        if (inputBlock.Bounds.StartY == inputBounds.StartY)
        {
          // Same rule vertically, for tiles on the top edge. A reference smaller than the tile
          // throws instead.
          var newSizeY = result.Bounds.SizeY - imBounds.SizeY;
          if (newSizeY < 0)
            throw new InvalidOperationException("The height of the shading reference is to small. Please choose a reference of at least the size of the input image.");
          h.StartY = h.StartY + newSizeY;
        }
        h.SizeX = imBounds.SizeX;
        h.SizeY = imBounds.SizeY;
        result = result.CreateAccessor(h);

      }
      return result;
    }

    private static ImageAccessor Intersect(ImageAccessor accessor, SubsetBounds bounds)
    {
      // Returns the accessor as is when it lies inside the bounds; otherwise it returns a view of
      // the overlap.
      if (bounds.GetIsIncluded(accessor.Bounds))
      {
        return accessor;
      }
      else
      {
        var h = bounds.Clone();
        h.Intersect(accessor.Bounds);
        return accessor.CreateAccessor(h);
      }
    }

    private ImageDocument AverageTilesImage(ImageDocument inputImage)
    {
      // Only subblocks of PyramidType.Subblock are averaged.
      var tiles = inputImage.SubBlocks.Where(block => block.PyramidType == PyramidType.Subblock);
      // Only tiles of exactly the largest size are kept, so smaller edge tiles drop out of the
      // average.
      var shadingBlockSize = tiles.Select(GetSize).Max();

      var sizeSpecifiedBlocks = from block in tiles
                                where GetSize(block).Equals(shadingBlockSize)
                                
                                select block.ShallowClone();

      var doc = new ImageDocument();
      var newSubBlocks = doc.SubBlocks;
      // At most 20 tiles enter the average.
      const int maxNrOfTiles = 20; // Limited value for memory issues.
      foreach (var block in sizeSpecifiedBlocks.Take(maxNrOfTiles))
      {
        var b = block.Bounds;
        b.OffsetNegative(b);
        // Each tile's Z start is set to its list index, which stacks the tiles along Z.
        b.StartZ = newSubBlocks.Count;
        newSubBlocks.Add(block);
      }
      doc.RecalculateBounds();
      var f = new SubsetBounds();
      // Fuses the stacked tiles with an average projection to form the averaged image.
      var input = doc.FuseDimensions(f, ProjectionMethod.Average);
      return input;
    }
  }
}
