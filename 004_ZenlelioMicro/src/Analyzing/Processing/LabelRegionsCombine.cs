/*
 * Runs a user expression over labeled regions to fill up to three output images from up to four
 * inputs, one 2D plane and one tile at a time. ExecuteCore picks the images the expression names,
 * splits each into 2D planes and passes matching planes to ExecuteImageAccessor1. That method
 * loads the analyzer regions of the plane, cuts them into tiles and generates the expression
 * program once into a key. For each tile it fills scratch images, runs Combine or CombineParallel
 * and copies the outputs back. Processors add their counters into VariableLong1 to VariableLong3
 * through MergeVariables.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Concurrent;
using System.Linq;
using System.Windows;
using Zenlelio.Micro.Analyzing.Expression;
using Zenlelio.Micro.Analyzing.Regions;
using CyriTix;
using CyriTix.Primitives;
using CyriTix.View;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Analyzing.Processing
{
  /// <summary>
  /// Combines regions of several images to one image.
  /// </summary>
  [ImageProcessing(AffectedImageParts.All,
   SupportedImageTypes = SupportedImageTypes.IImage,
   CanProcessMultiBlockImages = false, CanExecuteAsync = false, CanUseDirtyHandling = false,
   CanProcessInPlace = false, CanProcessRois = false)]
	[Function("LabelRegionsCombine", 
    "Combines regions of several images via an arbitrary expression.")]
  public sealed class LabelRegionsCombine : ImageProcessingFunction
	{
    /// <summary>
    /// The function does its own tiling in ExecuteImageAccessor1, where TileSize sets the size of
    /// each region tile, so the base tiling, extra threads and in-place processing are switched off
    /// here.
    /// </summary>
    public LabelRegionsCombine()
    {
      UseTiling = false;
      TileMode = Image2dTileMode.Fixed;
      TileSize = 0x1000000;
      MaxThreadCount = 1;
      UseDirtyHandling = false;
      CanProcessInplace = false;
      AcceptTileSize = true;
      PerRegionValue = false; // create images instead of values
      TestRepeatCount = 1;
    }

    /// <summary>
    /// Filled by AreImagePresent at the start of ExecuteCore with only the documents the expression
    /// names; the outputs of a full run are cleared once PostExecuteOverride has announced them.
    /// </summary>
    private List<ImageDocument> inputImages = new List<ImageDocument>();
    private List<ImageDocument> outputImages = new List<ImageDocument>();

    /// <summary>
    /// Input1
    /// </summary>
    [FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
    public IImage Input1
    {
      // Slot 0 of InputImages; an expression selects it by writing Input1, the other inputs by
      // Input2 to Input4 and the outputs by Output1 to Output3.
      get { return base.InputImages.GetItemSafe(0); }
      set { base.InputImages.SetItemSafe(0, value); }
    }

    /// <summary>
    /// Extra input 1
    /// </summary>
    [FunctionProperty(FunctionPropertyCategories.Parameter, 1)]
    public IImage Input2
    {
      get { return base.InputImages.GetItemSafe(1); }
      set { base.InputImages.SetItemSafe(1, value); }
    }

    /// <summary>
    /// Extra input 2
    /// </summary>
    [FunctionProperty(FunctionPropertyCategories.Parameter, 2)]
    public IImage Input3
    {
      get { return base.InputImages.GetItemSafe(2); }
      set { base.InputImages.SetItemSafe(2, value); }
    }

    /// <summary>
    /// Extra input 3
    /// </summary>
    [FunctionProperty(FunctionPropertyCategories.Parameter, 3)]
    public IImage Input4
    {
      get { return base.InputImages.GetItemSafe(3); }
      set { base.InputImages.SetItemSafe(3, value); }
    }

    /// <summary>
    /// Output1
    /// </summary>
    [FunctionProperty(FunctionPropertyCategories.PrimaryOutputImage)]
    public IImage Output1
    {
      get { return base.OutputImages.GetItemSafe(0); }
      set { base.OutputImages.SetItemSafe(0, value); }
    }


    /// <summary>
    /// Output option Image A
    /// </summary>
    [FunctionProperty(FunctionPropertyCategories.Parameter, 1)]
    public IImage Output2
    {
      // Slot 1 of OutputImages, selected when the expression contains Output2; Output3 below is
      // slot 2 and is selected by Output3.
      get { return base.OutputImages.GetItemSafe(1); }
      set { base.OutputImages.SetItemSafe(1, value); }
    }

    /// <summary>
    /// Output option Image B
    /// </summary>
    [FunctionProperty(FunctionPropertyCategories.Parameter, 2)]
    public IImage Output3
    {
      get { return base.OutputImages.GetItemSafe(2); }
      set { base.OutputImages.SetItemSafe(2, value); }
    }

    /// <summary>
    /// The <see cref="Regions2d"/> to combine.
    /// </summary>
    public Regions2d Regions
    { get; set; }

    /// <summary>
    /// Expression to combine.
    /// </summary>
    public string Expression
    { get; set; }

    /// <summary>
    /// Computes values which are used for plots
    /// </summary>
    public bool PerRegionValue
    { get; set; }

    /// <summary>
    /// VariableLong1
    /// </summary>
    public long VariableLong1
    { get; set; }

    /// <summary>
    /// VariableLong2
    /// </summary>
    public long VariableLong2
    { get; set; }

    /// <summary>
    /// VariableLong3
    /// </summary>
    public long VariableLong3
    { get; set; }

    /// <summary>
    /// Repeats the combining to compare duration if mutlithreading is used
    /// </summary>
    public int TestRepeatCount
    { get; set; }

    /// <summary>
    /// Executes images in parallel
    /// </summary>
    public bool TestExecuteParallel
    { get; set; }

    /// <summary>
    /// Returns whether the input pixel type is supported.
    /// This method is typically only called by CanDoImage.
    /// </summary>
    /// <param name="pixelType">A pixel type.</param>
    /// <returns>True or false</returns>
    public override bool SupportsInputPixelType(PixelType pixelType)
    {
      // Every pixel type passes here; color inputs and outputs are refused later, when ExecuteCore
      // returns without writing anything.
      return true;
    }

    protected override void InitializeOutputImageDocumentOverride(
      ImageDocument referenceImageDocument, ImageDocument outputImageDocument)
    {
      // With no reference there is nothing to copy from, so the output document is left unchanged.
      if (referenceImageDocument == null)
      {
        return;
      }

      outputImageDocument.RemovePyramidSubblocks(true, true);

      var wrapperDocument = referenceImageDocument as ImageDocumentWrapper;
      if ((outputImageDocument == referenceImageDocument) ||
          ((wrapperDocument != null) && (outputImageDocument == wrapperDocument.WrappedDocument)))
      {
        // the output is the input, so no need to initialize anything
        return;
      }

      this.SkipChannelsOutsideWrappedRegion(wrapperDocument, outputImageDocument);

      var initializeMode =
        (ImageInitializeModes.Metadata |
        ImageInitializeModes.CopyMetadataFreezeCycleIndices |
        ImageInitializeModes.SetArbitraryBounds);

      if ((referenceImageDocument.PixelType == outputImageDocument.PixelType) &&
          (outputImageDocument.Bounds.Dimensionality >= 2) &&
          (referenceImageDocument.Bounds.Dimensionality >= 2) &&
          outputImageDocument.Bounds.Matches(referenceImageDocument.Bounds,
            SubsetComparisonMode.MatchPlanesOnly))
      {
        initializeMode |= ImageInitializeModes.AvoidUnnecessaryAllocation;
      }
      else
      {
        initializeMode |= ImageInitializeModes.ResetIndices;
      }

      // The output takes the reference pixel type, and the image entry and every channel entry in
      // its metadata get the same type and bit count, so the metadata describes the allocated
      // data.
      var targetPixelType = referenceImageDocument.PixelType;
      initializeMode = ImageInitializeModes.Metadata |
        ImageInitializeModes.SetArbitraryBounds | ImageInitializeModes.ResetIndices;
      outputImageDocument.InitializeFrom(referenceImageDocument, initializeMode,
        targetPixelType);

      var imageInformation = outputImageDocument.Metadata.Information.Image;
      imageInformation.PixelType = targetPixelType;
      imageInformation.ComponentBitCount =
        CyriTix.PixelHelper.GetComponentBitCount(targetPixelType);
      foreach (var dimensionChannel in imageInformation.Dimensions.Channels)
      {
        dimensionChannel.PixelType = targetPixelType;
        dimensionChannel.ComponentBitCount =
          CyriTix.PixelHelper.GetComponentBitCount(targetPixelType);
      }

      foreach (var channelSetting in
        outputImageDocument.Metadata.DisplaySetting.Channels)
      {
        channelSetting.ColorMode = ChannelColorModes.Grayscale;
      }
    }

    protected override void PreExecuteOverride()
    {
      base.PreExecuteOverride();
    }

    protected override void PostExecuteOverride()
    {
      base.PostExecuteOverride();
      outputImages.ForEach(delegate(ImageDocument img) 
      { 
        img.RaiseDataChanged();
        img.IsModified=true;
      });
      outputImages.Clear();
    }

    protected override void ExecuteCore()
    {
      // Regions only gates the run; the regions that are actually combined are read per plane from
      // the stored analyzer result in ExecuteImageAccessor1.
      if (Regions == null)
        return;

      inputImages.Clear();
      outputImages.Clear();
      // A false result means the expression names an image slot that is empty or not an
      // ImageDocument; the run then stops without output.
      var success = AreImagePresent(inputImages, outputImages);
      if (!success)
        return;

      // When the expression names no input, the first input slot is used so that
      // ExecuteImageAccessor1 still has an image to read regions and tile data from.
      if (inputImages.Count < 1)
      {
        inputImages.Add(Input1 as ImageDocument);
      }

      // The combination will iterate over the individual planes
      // of the array. The analyzer helper will, however, read 
      // all regions at once. 
      var in0sub2d = 1000;
      List<ImageAccessorCollection> accessorInput = new List<ImageAccessorCollection>();
      for (int index = 0; index < inputImages.Count;  index++)
      {
        var inputImage = inputImages[index];
        // Collection stops at the first null entry, so any images after it are ignored.
        if (inputImage == null)
          break;

        // A single color input ends the whole run before any plane is processed; outputs are
        // checked the same way below.
        if (PixelHelper.GetIsColor(inputImage.PixelType))
          return;

        var inputAccessor = inputImage.CreateAccessor().Split2d();
        accessorInput.Add(inputAccessor);
        // in0sub2d ends as the smallest plane count of all inputs, at most 1000; for example
        // inputs with 5 and 3 planes leave it at 3.
        in0sub2d = Math.Min(in0sub2d, inputAccessor.Count);
      }

      var out0sub2d = 1000;
      List<ImageAccessorCollection> accessorOutput = new List<ImageAccessorCollection>();
      for (int index = 0; index < outputImages.Count; index++)
      {
        var outputImage = outputImages[index];
        if (outputImage == null)
          break;

        if (PixelHelper.GetIsColor(outputImage.PixelType))
          return;

        var outputAccessor = outputImage.CreateAccessor().Split2d();
        accessorOutput.Add(outputAccessor);
        out0sub2d = Math.Min(out0sub2d, outputAccessor.Count);
      }

      // Without a readable input there are no regions to look up, so the lists are cleared and
      // nothing is written.
      if (accessorInput.Count < 1)
      {
        inputImages.Clear();
        outputImages.Clear();
        return;
      }
      
      // With outputs of 4 planes and in0sub2d of 3 only the first three planes are combined; with
      // no outputs out0sub2d stays 1000, so the input count alone decides.
      int subCountEqual = Math.Min(out0sub2d, in0sub2d);
      if (subCountEqual < 1)
      {
        inputImages.Clear();
        outputImages.Clear();
        return;
      }

      // Execute the whole image.
      for (int index = 0; index < subCountEqual; index++)
      {
        // The same plane index is taken from every accessor, so inputs and outputs are paired in
        // list order and slot order.
        List<ImageAccessor> input1Sub = new List<ImageAccessor>();
        List<ImageAccessor> output1Sub = new List<ImageAccessor>();
        foreach (var accessor in accessorInput)
        {
          input1Sub.Add(accessor[index]);
        }
        foreach(var acceptor in accessorOutput)
        {
          output1Sub.Add(acceptor[index]);
        }
        this.ExecuteImageAccessor1(input1Sub, output1Sub);
      }
      // Only the inputs are released here: the outputs stay listed until PostExecuteOverride has
      // announced their new pixels.
      inputImages.Clear();
    }

    private void ExecuteImageAccessor1(List<ImageAccessor> inputSubList,
      List<ImageAccessor> outputSubList)
    {
      if (inputSubList.Count < 1)
      {
        return;
      }

      // get the Regions2d of the ANALYZER
      var analyzer2dResult = Zenlelio.Micro.Analyzing.Analyzer2dPersister.GetAnalyzer2dResult(inputSubList[0].Container as ImageDocument, inputSubList[0].Bounds);
      // Planes without a stored analyzer result, or whose result has no region collection, are
      // skipped, and their outputs stay untouched.
      if (analyzer2dResult == null)
      {
        return;
      }
        

      // get the Regions2d
      var regionsCollection2d = analyzer2dResult.RegionsCollection;
      if (regionsCollection2d.Count < 1)
      {
        return;
      }
      var regs = regionsCollection2d[0]; // use the first only

      //
      // use the regions of the accessor first
      // and NOT the bounds of these first accessor
      // to calculate the rectangle
      //
      int left, top, right, bottom;
      // left and top are the corner of the regions' bounding rectangle and become the origin for
      // the translated regions and for the per-tile offsets below.
      regs.GetBoundingRectangle(out left, out top, out right, out bottom);
      
      // create all tiles, the tile positions are shifted the location of the 
      // the bounding rectangle of the regions
      // do not use inputSubList[0] to calculate bounds since therein 
      // already a shift is applied and the calculations of tiles do not work

      var regionsRectangle = regs.GetBoundingRectangleInteger();
      var bounds =
        inputSubList[0].Bounds.Clone();
      // Tiles cover the regions' bounding rectangle rather than the whole plane, in fixed steps of
      // TileSize; their rectangles are later used directly to cut the input and output accessors.
      var tiles = new AnalysisImageTileCollection(Image2dTileMode.Fixed, regionsRectangle, base.TileSize);

      // The regions will be translated (-left, -top) to analyze a similar one;
      // but the result is summed up and added to the shift of the translated
      // regions. 
      regs.Translate(-left, -top);
      
      // Either helper distributes the translated regions to the tiles, and each tile's Regions is
      // then read in the loop below.
      if (TestExecuteParallel)
      {
        LabelRegions_Helper.SplitRegionsAsParallel(regs, tiles);
      }
      else
      {
        LabelRegions_Helper.SplitRegions(regs, tiles);
      }
      
      // generate the images; to do so a blank 2d image is used and
      // the placeholders are inserted ImyA...; 
      List<Image2d> imageInput2d = new List<Image2d>();
      List<Image2d> imageOutput2d = new List<Image2d>();

      // One empty Image2d per input and output lets GenerateProgram bind the expression's
      // operands; the same objects are refilled for every tile.
      for (int i = 0; i < inputSubList.Count; i++)
        imageInput2d.Add(new CyriTix.Primitives.Image2d());

      for (int i = 0; i < outputSubList.Count; i++)
        imageOutput2d.Add(new CyriTix.Primitives.Image2d());

      // The program is generated once per plane, and its key is handed to Combine or
      // CombineParallel, which fetch processor instances with it.
      var key = Zenlelio.Micro.Analyzing.Expression.ExpressionIpReg.GenerateProgram(Expression,
        imageInput2d.ToArray(), imageOutput2d.ToArray(), PerRegionValue, GenerateProgramIpMode.ImplizitConversion);

      // Counters restart for each plane, so after a plane VariableLong1 to VariableLong3 hold the
      // sums over its tiles.
      ResetVariables();

      // Iterate over tiles.
      for (int tileIndex = 0; tileIndex < tiles.Count; tileIndex++)
      {
        var planeTile = tiles[tileIndex];

        var tileInitializationMode =
        Image2dInitializeModes.AvoidUnnecessaryAllocation | Image2dInitializeModes.SetArbitraryBounds;

        for (int i = 0; i < inputSubList.Count; i++)
        {
          imageInput2d[i].InitializeFrom(inputSubList[i], planeTile.Rect,
          Image2dBorder.Empty,
          tileInitializationMode,
          inputSubList[i].PixelType);
        }


        for (int i = 0; i < outputSubList.Count; i++)
        {
          imageOutput2d[i].InitializeFrom(outputSubList[i], planeTile.Rect,
          Image2dBorder.Empty,
          tileInitializationMode,
          outputSubList[i].PixelType);
        }


        // these are the lef/top and the rectangle of the bounding rectangle
        var left0 = planeTile.Rect.X - left;
        // left0 and top0 give the tile's position relative to the bounding rectangle, matching the
        // translated regions; with left 100 and a tile at X 612, left0 is 512.
        var top0 = planeTile.Rect.Y - top;

        if (TestExecuteParallel)
        {
          CombineParallel(planeTile.Regions, imageInput2d.ToArray(), imageOutput2d.ToArray(), left0, top0, key);
        }
        else
        {
          Combine(planeTile.Regions, imageInput2d.ToArray(), imageOutput2d.ToArray(), left0, top0, key);
        }

        // Only outputs are copied back; each tile writes its own rectangle into the output plane.
        for (int i = 0; i < outputSubList.Count; i++)
        {
          imageOutput2d[i].CopyPixelsTo(outputSubList[i], planeTile.Rect);
        }
      }
      //
      // let the calulation occurr with translated regions
      // but restore the original regions
      //
      regs.Translate(left, top);
     
      // The regions are back at their stored position at this point, and the scratch images are
      // released.
      foreach (var i in imageInput2d)
      {
        i.Dispose();
      }

      foreach (var i in imageOutput2d)
      {
        i.Dispose();
      }
    }

    private void Combine(Regions2d regs, Image2d[] inputImage2d, Image2d[] outputImage2d, int lefttile, int toptile, string key)
    {
      // A processor is fetched by key for this tile; if none is found or it fails to initialize,
      // the scratch outputs keep their initialized content and no counters are added.
      var processor = Zenlelio.Micro.Analyzing.Expression.ExpressionIpReg.GetInstance(key);
      if (processor == null)
        return;
     

      if(!processor.Initialize(regs, inputImage2d, outputImage2d, inputImage2d[0].Width, inputImage2d[0].Height))
        return;

      var processors = new List<Zenlelio.Micro.Analyzing.Expression.IExpressionProcessorIpReg>();
      processors.Add(processor);

      // Region coordinates are moved into the tile's frame for Calculate and moved back
      // afterwards, so the regions leave as they came in.
      regs.Translate(-lefttile, -toptile);

      // TestRepeatCount repeats Calculate for timing comparisons; with 0 nothing is calculated for
      // the tile.
      for (int index = 0; index < TestRepeatCount; index++)
      {
        // the offset 0/0 is used such that windows written in the processor are computed relativ to the splitted part
        processor.Calculate(new Int32Rect(0, 0, inputImage2d[0].Width, inputImage2d[0].Height),
          lefttile, toptile);
      }

      regs.Translate(lefttile, toptile);


      // The counters of this single processor are added to the function's totals.
      MergeVariables(processors);
    }

    private void CombineParallel(Regions2d regions, Image2d[] inputImage2d, Image2d[] outputImage2d,
      int lefttile, int toptile, string key)
    {
      // Width and height are read once because every part of the tile is calculated over the whole
      // tile area.
      var width = inputImage2d[0].Width;
      var height = inputImage2d[0].Height;

      // The scratch images are opened for access before the parallel work and closed only after
      // all parts and the merge have finished.
      for (int i = 0; i < inputImage2d.Length; i++)
        inputImage2d[i].BeginAccess();

      for (int i = 0; i < outputImage2d.Length; i++)
        outputImage2d[i].BeginAccess();

      // The tile's regions are split into parts, each handled by a Parallel LINQ worker with its
      // own processor; the ConcurrentBag collects processors from the workers for the merge after
      // ForAll returns.
      var regsEnum = regions.SubDivide();
      var processors = new ConcurrentBag<IExpressionProcessorIpReg>();

      var q =
        from x in regsEnum.AsParallel()
        select x;
      q.ForAll(regs =>
      {
        // Each part is moved into the tile frame and back on its own, as in Combine.
        regs.Translate(-lefttile, -toptile);

        // this key must not be shared between threads (due the the fixed sized stacks variables)
        var processor = Zenlelio.Micro.Analyzing.Expression.ExpressionIpReg.GetInstance(key);
        if (processor == null)
          return;

        // A part whose processor cannot be fetched or initialized is skipped and adds nothing to
        // the counters.
        if (!processor.Initialize(regs, inputImage2d, outputImage2d, width, height))
          return;

        processors.Add(processor);
        for (int index = 0; index < TestRepeatCount; index++)
        {
          processor.Calculate(new Int32Rect(0, 0, width, height),
            lefttile, toptile);
        }

        regs.Translate(lefttile, toptile);
      }
        );

      MergeVariables(processors);

      for (int i = 0; i < inputImage2d.Length; i++)
        inputImage2d[i].EndAccess();

      for (int i = 0; i < outputImage2d.Length; i++)
        outputImage2d[i].EndAccess();
    }


    private void ResetVariables()
    {
      VariableLong1 = 0;
      VariableLong2 = 0;
      VariableLong3 = 0;
    }

    /// <summary>
    /// Only counters that a processor flags as used are summed; two processors with VariableLong1
    /// of 5 and 7 and the flag set add 12, while an unflagged value is ignored.
    /// </summary>
    private void MergeVariables(IEnumerable<IExpressionProcessorIpReg> processors)
    {
      ProcessorIpVariableFlags flags;
      foreach (var p in processors)
      {
        flags = p.VariableFlags;

        if ((flags & ProcessorIpVariableFlags.VariableLong1) != 0)
        {
          this.VariableLong1 += p.VariableLong1;
        }

        if ((flags & ProcessorIpVariableFlags.VariableLong2) != 0)
        {
          this.VariableLong2 += p.VariableLong2;
        }

        if ((flags & ProcessorIpVariableFlags.VariableLong3) != 0)
        {
          this.VariableLong3 += p.VariableLong3;
        }
      }
    }

    private bool IsImagePresent(List<ImageDocument> images, ObservableCollection<IImage> imagesI, string baseName, int imageIndex)
    {
      // For baseName Input and imageIndex 0 the search text is Input1; the match is a plain
      // substring test on Expression.
      string search = string.Format("{0}{1}", baseName, imageIndex+1);
      if (Expression.Contains(search))
      {
        // A named slot that lies beyond the collection or holds no ImageDocument fails the whole
        // selection.
        if (imageIndex >= imagesI.Count)
          return false;

        if (!(imagesI[imageIndex] is ImageDocument domainImage))
          return false;
        
        images.Add(domainImage);
      }
      // A slot the expression does not name is left out, so the lists hold only named images in
      // slot order; using Input1 and Input3 gives a list of slots 0 and 2.
      return true;
    }

    private bool AreImagePresent(List<ImageDocument> inputs, List<ImageDocument> outputs)
    {
      // Input slots 0 to 3 and output slots 0 to 2 are checked, and the first failure stops the
      // check.
      for (int i=0;i<4;i++)
      {
        var success = IsImagePresent(inputs, base.InputImages, "Input", i); ;
        if (!success)
          return false;
      }

      for (int i = 0; i < 3; i++)
      {
        var success = IsImagePresent(outputs, base.OutputImages, "Output", i); ;
        if (!success)
          return false;
      }

      return true;
    }
  }

}
