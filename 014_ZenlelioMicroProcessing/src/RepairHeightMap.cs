/*
 * Repairs a topography image by building an output document with a texture channel and a Gray16
 * height-map channel, then running RepairHeightMap3d on each block. The thresholds are registered
 * as function metadata with a 0 to 65535 range, and UpdateMetadata keeps HighThreshold no lower
 * than LowThreshold. The output's scaling drops the Z axis because the result has a single plane.
 */
using System;
using System.Collections.Generic;
using CyriTix;
using CyriTix.AccessModel;
using CyriTix.Primitives;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Processing.Components;

namespace Zenlelio.Micro.Processing {
  using Primitives;

  [Function("RepairHeightMap", "Repairs the heightmap of a topo image.")]
  public class RepairHeightMap : ImageProcessingFunction, IDynamicMetadata {

    public RepairHeightMap() {
      // Each threshold is registered with range 0 to 65535, step 1 and default 1, and the property
      // is then set from that registered default.
      Metadata.Add(new FunctionPropertyMetadata(
        "LowThreshold", new RangeMetadata(0, 65535, 1), 1d
      ));
      LowThreshold = Metadata["LowThreshold"].GetDefaultValue<double>();
      Metadata.Add(new FunctionPropertyMetadata(
        "HighThreshold", new RangeMetadata(0, 65535, 1), 1d
      ));
      HighThreshold = Metadata["HighThreshold"].GetDefaultValue<double>();
      LowThreshold  = Metadata["LowThreshold"].GetDefaultValue<double>();
      HighThreshold = Metadata["HighThreshold"].GetDefaultValue<double>();
    }

    [FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
    public IImage Input
    {
      get { return InputImages.GetItemSafe(0); }
      set { InputImages.SetItemSafe(0, value); }
    }

    [FunctionProperty(FunctionPropertyCategories.PrimaryOutputImage)]
    public IImage Output
    {
      get { return OutputImages.GetItemSafe(0); }
      set { OutputImages.SetItemSafe(0, value); }
    }

    [FunctionProperty]
    public double LowThreshold { get; set; }

    [FunctionProperty]
    public double HighThreshold { get; set; }

    public void UpdateMetadata() {
      // Example: LowThreshold 100 and HighThreshold 50 leave both at 100.
      if (HighThreshold < LowThreshold)
        HighThreshold = LowThreshold;
    }

    public override bool SupportsInputPixelType(PixelType pixelType) {
      // Delegates to the primitive, so the accepted pixel types (Gray16, Gray8, Bgr24) are defined
      // in one place.
      return new RepairHeightMap3d().SupportsInputPixelType(pixelType);
    }

    protected override void InitializeOutputImageDocumentOverride(
      ImageDocument referenceImageDocument,
      ImageDocument outputImageDocument
    ) {
      // The output texture takes its pixel type from the first texture of the reference's first
      // topography item.
      var referenceImageTopo = new TopographyAccessor();
      referenceImageTopo.Attach(referenceImageDocument);
      // the texture type of the reference determines that of the result
      var outputTextureType = referenceImageTopo.Items[0].Textures[0].CreateImageAccessor().PixelType;
      // new image document with heightmap AND the input texture
      var outputSubBounds = referenceImageDocument.Bounds;
      // Sub-blocks, metadata and appliances are cleared before the channels are added, so nothing
      // from an earlier initialization remains.
      outputImageDocument.SubBlocks.Clear();
      outputImageDocument.Metadata.Clear();
      outputImageDocument.Metadata.Appliances.Clear();
      var outputImageTopo = new TopographyAccessor();
      outputImageTopo.Attach(outputImageDocument);
      // The texture goes to channel 0 and the height map to channel 1, matching outputs3d[0] and
      // outputs3d[1] in Execute3d; both take the reference's X and Y size.
      outputImageTopo.AddTexture(outputTextureType, new SubsetBounds(outputSubBounds.SizeX, outputSubBounds.SizeY) { StartC = 0 });
      outputImageTopo.AddHeightMap(PixelType.Gray16, new SubsetBounds(outputSubBounds.SizeX, outputSubBounds.SizeY) { StartC = 1 });
      outputImageDocument.DocumentSubType = "Topography";
      // The scaling is cloned before Z is removed, so the reference keeps its Z scaling.
      var scaling = referenceImageDocument.Metadata.Scaling.Clone();
      if (scaling.Items.Contains("Z"))
        scaling.Items.Remove("Z");
      outputImageDocument.Metadata.Scaling = scaling;
    }

    protected override void Execute3d(Image3d[] inputs3d, Image3d[] outputs3d, BlockContext blockContext) {
      var function = new RepairHeightMap3d {
        LowThreshold = LowThreshold,
        HighThreshold = HighThreshold,
      };
      // With a block context, both outputs are initialized here to the input's width and height
      // with a single plane: texture in the input's pixel type, height map as Gray16.
      if (blockContext != null) {
        outputs3d[0].Initialize(inputs3d[0].Width, inputs3d[0].Height, 1, inputs3d[0].PixelType, Image3dBorder.Empty);
        outputs3d[1].Initialize(inputs3d[0].Width, inputs3d[0].Height, 1, PixelType.Gray16, Image3dBorder.Empty);
      }
      // The primitive reports progress through this function's execute site, and the site is
      // cleared after the run so the primitive keeps no reference to it.
      function.ExecuteSite = ExecuteSite;
      function.Execute(inputs3d, outputs3d);
      function.ExecuteSite = null;
    }
  }
}
