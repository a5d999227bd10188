/*
 * Produces an orthogonal projection of an image stack. The output is first sized by collapsing the
 * FrontalDimension to a single plane and, for transverse or sagittal views, moving its extent into
 * Y or X. Each block is then projected by OrthoView3d. For WeightedDftAverage the work instead
 * runs in three stages: a forward transform, the projection, and an inverse transform. ExecuteCore
 * creates the composer that GetProgressInfo and ExecuteImageAccessor3d use, and clears it
 * afterwards. When Isotropic is set, PostExecuteOverride resamples the finished output so X and Y
 * spacing match. UpdateMetadata keeps the editor ranges in line with the current input.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Windows;

using Zenlelio.Micro;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Components;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Document;

namespace Zenlelio.Micro.Processing
{
  public class OrthoView : ImageProcessingFunction1In1Out, Components.IDynamicMetadata
  {
    /// <summary>
    /// Defaults to a maximum projection of one slice from index 0 along Z. The Start and Size
    /// ranges of 0..4096 and 1..4096 are only initial limits, which UpdateStartAndSizeMetadata
    /// narrows once an input document exists. Because the view is Frontal here, the Isotropic
    /// option starts hidden.
    /// </summary>
    public OrthoView()
    {
      ViewDirection = ViewDirection.Frontal;
      Method = ProjectionMethod.Maximum;
      Start = 0;
      Size = 1;
      
      // This split mode decides how InitializeOutputImageOverride builds the output document. Any
      // mode other than SubsetPerImage copies the output's structure from the input through
      // InitializeFrom.
      ImageAccessorSplitMode = ImageSubsetSplitMode.SubsetPerImagePart;

      CanRoiProcessing = false;

      FrontalDimension = ImageDimension.Z;

      FunctionPropertyMetadata item = new ImageProcessingFunctionPropertyMetadata("ViewDirection",
        "OrthoViewProjection_ViewDirection",
        MetadataListItemCollection.ForEnum(typeof(ViewDirection)),
        ViewDirection);

      Metadata.Add(item);

      item = new ImageProcessingFunctionPropertyMetadata("Method",
        MetadataListItemCollection.ForEnum(typeof(ProjectionMethod)),
        Method);

      Metadata.Add(item);

      item = new FunctionPropertyMetadata("Start",
        "OrthoViewProjection_Start",
        new RangeMetadata(0, 4096, 1),
        Start);

      Metadata.Add(item);

      item = new FunctionPropertyMetadata("Size",
        "OrthoViewProjection_Size",
        new RangeMetadata(1, 4096, 1),
        Size);

      Metadata.Add(item);

      Metadata.Add(new FunctionPropertyMetadata("Isotropic"));
      UpdateIsotropicMetadata();
    }

    #region Function properties

    [FunctionProperty]
    public ViewDirection ViewDirection { get; set; }

    [FunctionProperty]
    public int Start { get; set; }

    [FunctionProperty]
    public int Size { get; set; }

    [FunctionProperty]
    public ProjectionMethod Method { get; set; }

    [FunctionProperty]
    public bool Isotropic { get; set; }
    
    #endregion

    /// <summary>
    /// Aliases the base ProcessingDimension. It picks the dimension that collapses to size 1, and
    /// whose extent becomes the new Y or X in transverse or sagittal views.
    /// </summary>
    public ImageDimension FrontalDimension
    {
      get { return ProcessingDimension; }
      set { ProcessingDimension = value; }
    }

    /// <summary>
    /// When set, any accessor whose bounds this subset does not fully cover is skipped and only its
    /// progress share is counted. The subset is also handed on to the isotropic resampling.
    /// </summary>
    public SubsetInfo ProcessingSubset { get; set; }

    /// <summary>
    /// Call after the input, ViewDirection or Method changes, so the Start, Size and Isotropic
    /// choices match them.
    /// </summary>
    public virtual void UpdateMetadata()
    {
      UpdateStartAndSizeMetadata();
      UpdateIsotropicMetadata();
    }

    /// <summary>
    /// Delegates to a fresh OrthoView3d, so this step accepts exactly the pixel types that its
    /// per-block worker accepts.
    /// </summary>
    public override bool SupportsInputPixelType(PixelType pixelType)
    {
      return new OrthoView3d().SupportsInputPixelType(pixelType);
    }

    /// <summary>
    /// Non-null only while ExecuteCore runs.
    /// </summary>
    FunctionComposer composer;

    public override ProgressInfo GetProgressInfo()
    {
      // The field is read once, so the null check and the call use the same instance even if
      // ExecuteCore clears the field in between.
      var processor = composer;
      var progress = base.GetProgressInfo();

      return processor != null ? processor.GetProgressInfo(progress) : progress;
    }

    protected override void ExecuteCore()
    {
      composer = new FunctionComposer(this);

      try
      {
        base.ExecuteCore();
      }
      finally
      {
        // Cleared even when execution throws, so later progress queries fall back to the base
        // progress.
        composer = null;
      }
    }

    protected override void InitializeOutputImageOverride(object referenceImage, object outputImage)
    {
      // Reset on every call. It becomes a non-null marker only for multi-scene or multi-block
      // document inputs.
      ApplyDataInit = null;

      if (referenceImage is ImageDocument)
      {
        base.SkipChannelsOutsideWrappedRegion(referenceImage as ImageDocumentWrapper, outputImage);

        var input = referenceImage as ImageDocument;
        var output = outputImage as ImageDocument;
        var bounds = input.Bounds.Clone();

        ApplyDataInit = (bounds.IsMultiScene || bounds.IsMultiBlock) ? new object() : null;

        var scaling = input.Metadata.Scaling.Clone();
        // Scaling is moved or dropped only when Z is the collapsed dimension. For any other
        // FrontalDimension the scaling items are left unchanged.
        var distZ = FrontalDimension == ImageDimension.Z ? scaling["Z"] as DistanceUnitItem : null;
        var psfDim = PsfDimension.Undefined;
        // size of projected dimension is always 1
        switch (ViewDirection)
        {
          // For example, a 512x512x40 Z stack becomes 512x512x1, and its Z scaling is removed
          // because no Z extent remains.
          case ViewDirection.Frontal:
            psfDim = PsfDimension.X;

            bounds.SetSize(FrontalDimension, 1);

            if (distZ != null)
              scaling.Items.Remove("Z");

            break;
          // For example, a 512x512x40 stack becomes 512x40x1, and the Z spacing takes over Y.
          case ViewDirection.Transverse:
            psfDim = PsfDimension.Y;

            bounds.SizeY = bounds.GetSize(FrontalDimension);
            bounds.SetSize(FrontalDimension, 1);

            var distY = scaling["Y"] as DistanceUnitItem;

            // The swap happens only when both the Y and Z spacing exist. Otherwise the Z scaling
            // stays in place.
            if (distZ != null && distY != null)
            {
              scaling["Y"] = distZ.Clone();
              scaling.Items.Remove("Z");
            }

            break;
          // For example, a 512x512x40 stack becomes 40x512x1, and the Z spacing takes over X.
          case ViewDirection.Sagittal:
            psfDim = PsfDimension.Z;

            bounds.SizeX = bounds.GetSize(FrontalDimension);
            bounds.SetSize(FrontalDimension, 1);

            var distX = scaling["X"] as DistanceUnitItem;

            if (distZ != null && distX != null)
            {
              scaling["X"] = distZ.Clone();
              scaling.Items.Remove("Z");
            }

            break;
        }

        if (ImageAccessorSplitMode == ImageSubsetSplitMode.SubsetPerImage)
          output.Initialize(input.PixelType, bounds);
        else
          output.InitializeFrom(input, bounds);

        // The input metadata is copied first and the scaling is assigned afterwards, so the
        // adjusted spacing above overrides the copied values.
        output.SetMetadata(input.Metadata.Clone());
        output.Metadata.Scaling = scaling.Clone();

        // The output holds one Z plane, so the Z positions are cleared. The chosen PSF dimension
        // name is recorded as a custom attribute.
        if (FrontalDimension == ImageDimension.Z)
        {
          output.Metadata.Information.Processing.CustomAttributes["OrthogonalProjectionDirection"] = psfDim.ToString();
          output.Metadata.Information.Image.Dimensions.Z.Positions.Clear();
          output.Metadata.Information.Image.Dimensions.Z.Clear();
        }

        if (output.Metadata.Information.Processing.HasPSF
          && output.Metadata.Information.Processing.PSF.HasDimension
          && FrontalDimension == ImageDimension.Z)
        {
          output.Metadata.Information.Processing.PSF.Dimension = psfDim;
          return;
        }
      }
      else if (referenceImage is ImageAccessor)
      {
        var inputImageAccessor = referenceImage as ImageAccessor;
        var bounds = inputImageAccessor.Bounds.Clone();

        switch (ViewDirection)
        {
          case ViewDirection.Frontal:
            bounds.SetSize(FrontalDimension, 1);
            break;
          case ViewDirection.Transverse:
            bounds.SizeY = bounds.GetSize(FrontalDimension);
            bounds.SetSize(FrontalDimension, 1);
            break;
          case ViewDirection.Sagittal:
            bounds.SizeX = bounds.GetSize(FrontalDimension);
            bounds.SetSize(FrontalDimension, 1);
            break;
        }

        // Accessor inputs get a new standalone output with the computed bounds and the input pixel
        // type. This output is assigned to Output directly, and the passed outputImage is not
        // used.
        var outputImageAccessor = Imaging.ImageAccessor.CreateStandaloneInstance(bounds, inputImageAccessor.PixelType);

        outputImageAccessor.Metadata.Merge(inputImageAccessor.Metadata.Clone(true));

        Output = outputImageAccessor;
        return;
      }
    }

    protected override void PostExecuteOverride()
    {
      base.PostExecuteOverride();

      var outputDoc = Output as ImageDocument;

      // Resampling runs only for document outputs whose X and Y scaling are both distance items.
      if (Isotropic && outputDoc != null)
      {
        var scalingX = outputDoc.Metadata.Scaling["X"] as DistanceUnitItem;
        var scalingY = outputDoc.Metadata.Scaling["Y"] as DistanceUnitItem;

        if (scalingX != null && scalingY != null)
          Resample(scalingX.Value, scalingY.Value);
      }
    }

    protected override void ExecuteImageAccessor2d(ImageAccessor inputImageAccessor, ImageAccessor outputImageAccessor)
    {
      // A 2D accessor takes the 3D path and is treated as a single-plane stack.
      ExecuteImageAccessor3d(inputImageAccessor, outputImageAccessor);
    }

    protected override void ExecuteImageAccessor3d(ImageAccessor inputImageAccessor, ImageAccessor outputImageAccessor)
    {
      // Each loop's share of the total progress. The DFT path splits it into thirds: with
      // TotalLoopCount 4, each loop gets 0.25 and each of its three stages gets about 0.083.
      var loopProgressRatio = 1d / TotalLoopCount;

      if (ProcessingSubset == null || ProcessingSubset.CoversFully(inputImageAccessor.Bounds))
      {
        inputImageAccessor.CorrectBounds(true, true);
        outputImageAccessor.CorrectBounds(true, true);

        // The tiling mode is set before any block runs here, so the composer cuts blocks according
        // to the chosen view.
        switch (ViewDirection)
        {
          case ViewDirection.Frontal:
            BlockMode = Image3dTileMode.FuseAlongZ;
            break;
          case ViewDirection.Transverse:
            BlockMode = Image3dTileMode.FuseAlongY;
            break;
          case ViewDirection.Sagittal:
            BlockMode = Image3dTileMode.FuseAlongX;
            break;
        }

        // The frequency-domain path runs forward transform, projection and inverse transform in
        // sequence. Each stage passes its result to the next through documents.
        if (Method == ProjectionMethod.WeightedDftAverage)
        {
          loopProgressRatio /= 3;

          var fftForward = new FFTForward
          {
            IsJobmanagerVisible = false,
            ImageAccessorSplitMode = ImageAccessorSplitMode,
            Input = inputImageAccessor.CreateDocument(),
            Output = new ImageDocument(),
            
            Dimension3rd = GetThirdDimension(FrontalDimension),
            Dimension = GetDftProcessingDimension(ViewDirection)
          };

          composer.ExecuteSubFunction(fftForward, loopProgressRatio);

          var inputAccessor = fftForward.Output.CreateAccessor();
          var outputBounds = outputImageAccessor.Bounds.Clone();

          // Sagittal output takes its X size from the depth extent set during initialisation. The
          // other views take the transformed width.
          outputBounds.SizeX = ViewDirection != ViewDirection.Sagittal ? inputAccessor.Bounds.SizeX : outputBounds.SizeX;

          var outputDoc = new ImageDocument(inputAccessor.PixelType, outputBounds);

          // Projects the frequency data through the normal block path (PreExecute3d, then
          // Execute3d), with Method still set to WeightedDftAverage.
          composer.ExecuteImageAccessor3dArray(new[] { inputAccessor }, new[] { outputDoc.CreateAccessor() }, loopProgressRatio);

          outputDoc.SetMetadata(fftForward.Output.GetMetadata().Clone());
          // RefWidth is set to the final spatial width, and the data is marked as a plain XY
          // transform with no third dimension. The projected data has a single plane.
          outputDoc.Metadata.Information.Processing.DFT.RefWidth = outputImageAccessor.Bounds.SizeX;
          outputDoc.Metadata.Information.Processing.DFT.ProcessingDimension = ProcessingDimensions.XY;
          outputDoc.Metadata.Information.Processing.DFT.ThirdDimension = ThirdProcessingDimension.None;

          // The inverse transform writes straight into a document that wraps the output accessor,
          // using exact normalisation.
          var fftInverse = new FFTInverse
          {
            IsJobmanagerVisible = false,
            ImageAccessorSplitMode = ImageAccessorSplitMode,
            Input = outputDoc,
            Output = outputImageAccessor.CreateDocument(),

            Dimension3rd = ThirdProcessingDimension.None,
            Normalization = FTNormalization.Exact
          };

          composer.ExecuteSubFunction(fftInverse, loopProgressRatio);

          // Skips the spatial projection below, because the inverse transform has already filled
          // the output.
          return;
        }

        composer.ExecuteImageAccessor3dArray(new[] { inputImageAccessor }, new[] { outputImageAccessor }, loopProgressRatio);
      }
      else
        composer.IncrementProgress(loopProgressRatio);
    }

    /// <summary>
    /// Every block writes a single output plane at Z 0. For a transverse view, an input block with
    /// Z 10 and Depth 20 fills output rows 10..29. A sagittal view fills output columns the same
    /// way. A frontal view keeps the box as it is in X and Y.
    /// </summary>
    protected override void PreExecute3d(BlockContext blockContext)
    {
      var outputBox = blockContext.OutputBox;
      outputBox.Z = 0;
      outputBox.Depth = 1;

      switch (ViewDirection)
      {
        case ViewDirection.Transverse:
          outputBox.Y = blockContext.InputBox.Z;
          outputBox.Height = blockContext.InputBox.Depth;
          break;
        case ViewDirection.Sagittal:
          outputBox.X = blockContext.InputBox.Z;
          outputBox.Width = blockContext.InputBox.Depth;
          break;
      }

      // The edited box is written back before the base step uses it.
      blockContext.OutputBox = outputBox;

      base.PreExecute3d(blockContext);
    }

    protected override void Execute3d(Image3d input3d, Image3d output3d, BlockContext blockContext)
    {
      // The output buffer is sized to the adjusted output box, with no border.
      output3d.Initialize(blockContext.OutputBox.Width, blockContext.OutputBox.Height, blockContext.OutputBox.Depth, output3d.PixelType, Image3dBorder.Empty);

      // A new worker is created for each block, carrying the current view, slice range and method.
      var orthoProj = new OrthoView3d();
      orthoProj.ViewDirection = ViewDirection;
      orthoProj.Start = Start;
      orthoProj.Size = Size;
      orthoProj.Method = Method;

      orthoProj.ExecuteSite = ExecuteSite;
      orthoProj.Execute(input3d, output3d);
      // Cleared after the run so the per-block worker keeps no reference to the execution site.
      orthoProj.ExecuteSite = null;
    }

    private static ProcessingDimensions GetDftProcessingDimension(ViewDirection viewDirection)
    {
      switch (viewDirection)
      {
        case ViewDirection.Frontal:
          return ProcessingDimensions.XY;
        case ViewDirection.Transverse:
          return ProcessingDimensions.XZ;
        case ViewDirection.Sagittal:
          return ProcessingDimensions.YZ;
      }

      // View values not listed above map to Unknown.
      return ProcessingDimensions.Unknown;
    }

    private static ThirdProcessingDimension GetThirdDimension(ImageDimension dimension)
    {
      switch (dimension)
      {
        case ImageDimension.C:
          return ThirdProcessingDimension.C;
        case ImageDimension.H:
          return ThirdProcessingDimension.H;
        case ImageDimension.I:
          return ThirdProcessingDimension.I;
        case ImageDimension.T:
          return ThirdProcessingDimension.T;
        case ImageDimension.V:
          return ThirdProcessingDimension.V;
        case ImageDimension.R:
          return ThirdProcessingDimension.R;
        case ImageDimension.Z:
          return ThirdProcessingDimension.Z;
      }

      // X, Y and any other dimension not listed map to Unknown.
      return ThirdProcessingDimension.None;
    }

    private void Resample(double scaleX, double scaleY)
    {
      // Nothing is resampled when the spacings match within 1e-15, or for a frontal view, where
      // spacing is not swapped.
      if (IpMath.Compare(scaleX, scaleY, 1e-15) || ViewDirection == ViewDirection.Frontal)
        return;

      // Resamples the output in place, because Input and Output are the same image.
      var resampleFunction = new Resample
      {
        IsJobmanagerVisible = false,
        Input = Output,
        Output = Output,
        ProcessingSubset = ProcessingSubset,

        Interpolation = Interpolation.Linear,
        Dimension3rd = ThirdProcessingDimension.None
      };

      resampleFunction.ScaleX = 1;
      resampleFunction.ScaleY = 1;

      switch (ViewDirection)
      {
        // For example, with X spacing 0.1 and Y spacing 0.5 (taken from Z), ScaleY is 5, so 40
        // rows become about 200.
        case ViewDirection.Transverse:
          resampleFunction.ScaleY = scaleY / scaleX;
          break;
        // Sagittal views stretch columns instead, with ScaleX = scaleX / scaleY.
        case ViewDirection.Sagittal:
          resampleFunction.ScaleX = scaleX / scaleY;
          break;
      }

      RunSubFunction(resampleFunction);
    }

    private void UpdateStartAndSizeMetadata()
    {
      // Ranges are updated only for document inputs. Otherwise the previous limits stay.
      var bounds = (Input is ImageDocument) ? (Input as ImageDocument).Bounds : null;

      if (bounds != null)
      {
        int dimSize = 4096;

        switch (ViewDirection)
        {
          case ViewDirection.Frontal:
            // For example, 40 Z planes give a Start range of 0..39 and a Size range of 1..40.
            dimSize = bounds.SizeZ;
            break;
          case ViewDirection.Transverse:
            dimSize = bounds.SizeY;
            break;
          case ViewDirection.Sagittal:
            dimSize = bounds.SizeX;
            break;
        }

        Metadata.GetValueMetadata<RangeMetadata>("Start").Maximum = dimSize - 1;
        Metadata.GetValueMetadata<RangeMetadata>("Size").Maximum = dimSize;
        // Standard deviation needs at least two slices.
        Metadata.GetValueMetadata<RangeMetadata>("Size").Minimum = Method == ProjectionMethod.StandardDeviation ? 2 : 1;
      }
    }

    private void UpdateIsotropicMetadata()
    {
      var metaData = Metadata["Isotropic"];

      // Frontal views keep X and Y spacing, so the option is hidden.
      if (ViewDirection == ViewDirection.Frontal)
      {
        metaData.Visibility = Visibility.Collapsed;
        return;
      }

      // When there is no input yet, both values are offered.
      var showIsotropic = true;
      var firstImage = InputImages.GetItemSafe(0);

      if (firstImage != null)
      {
        var bounds = firstImage.Bounds;
        var scalingX = firstImage.GetMetadata().Scaling["X"] as DistanceUnitItem;
        var scalingY = firstImage.GetMetadata().Scaling["Y"] as DistanceUnitItem;
        var scalingZ = firstImage.GetMetadata().Scaling["Z"] as DistanceUnitItem;

        switch (ViewDirection)
        {
          case ViewDirection.Transverse:
            // The option is offered only when the projected axes have more than one pixel and both
            // of their spacings are distance values.
            showIsotropic = (bounds.SizeZ > 1 && bounds.SizeX > 1) && scalingX != null && scalingZ != null;
            break;
          case ViewDirection.Sagittal:
            showIsotropic = (bounds.SizeZ > 1 && bounds.SizeY > 1) && scalingY != null && scalingZ != null;
            break;
          // Frontal views have already returned above, so only view values not listed here reach
          // this throw.
          default:
            throw new ArgumentOutOfRangeException("viewDirection");
        }
      }

      // If the input does not qualify, only false is offered.
      var content = showIsotropic ? new[] { true, false } : new[] { false };
      var itemCollection = metaData.GetValueMetadata<MetadataListItemCollection>();
      itemCollection.EnsureContent(content, b => new MetadataListItem(b));
      
      metaData.Visibility = Visibility.Visible;
    }
  }
}
