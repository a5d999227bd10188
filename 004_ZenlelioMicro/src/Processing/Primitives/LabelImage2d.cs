/*
 * Labels connected regions of 8-, 16- or 32-bit gray images, either in one call on a whole image
 * (pass 0) or tile by tile across passes 1 to 3. ProcessingPass picks the pass and the images
 * used. Pass 1 labels one tile and stores that tile's attributes in Attributes. Passes 2 and 3
 * read that same Attributes value, so it must hold the tile's pass-1 result before they run. Each
 * pass rebuilds its label function from LabelBackground and LocalLabels.
 */
using CyriTix;
using CyriTix.Primitives;


namespace Zenlelio.Micro.Processing.Primitives {

  /// <summary>Pixel labeller primitive: 2d</summary>
  public class LabelImage2d : ImageProcessingPrimitive {

    /// <summary>Enable labeling of background objects</summary>
    public bool LabelBackground { get; set; }
    /// <summary>Enable local labels (needs postprocessing)</summary>
    public bool LocalLabels { get; set; }

    /// <summary>Pass (0, 1, 2 or 3)</summary>
    public int ProcessingPass { get; set; }
    /// <summary>Input images</summary>
    public Image2d[] Inputs2d { get; set; }
    /// <summary>Output images</summary>
    public Image2d[] Outputs2d { get; set; }
    /// <summary>Tile context information</summary>
    public TileContext TileContext { get; set; }
    /// <summary>Label attributes of tile</summary>
    public FillScrapMarkHelper2d.CompAttr Attributes { get; set; }


    #region Public

    /// <summary>Supports image pixel types</summary>
    public override bool SupportsInputPixelType(PixelType pixelType) {
      return pixelType == PixelType.Gray8 || pixelType == PixelType.Gray16  || pixelType == PixelType.Gray32;
    }

    /// <summary>Pixel border on input</summary>
    public override Image2dBorder GetBorder2d() {
      // Only pass 2 asks for a one-pixel border, mirrored both horizontally and vertically, so the
      // label tile it reads also has pixels beyond its own edge. All other passes, and unknown
      // pass numbers, get an empty border.
      switch (ProcessingPass) {
      case 0: { break; }
      case 1: { break; }
      case 2: { return new Image2dBorder(1, BorderMode.HorizontalSymmetric | BorderMode.VerticalSymmetric); }
      case 3: { break; }
      }
      return Image2dBorder.Empty;
    }

    /// <summary>Process single image (pass 0)</summary>
    public void Execute(Image2d input, Image2d output) {
      // This overload always runs pass 0, whatever ProcessingPass holds.
      using (var locker = new ImageDataLock(input, output)) ExecuteOnData0(input.Data, output.Data);
    }

    /// <summary>Execute this primitive</summary>
    public override void Execute() {
      // Each tiled pass locks exactly the images it touches for the duration of the call. Pass 3
      // reads the label image from Inputs2d[1]. A pass number outside 0 to 3 throws
      // ArgumentException.
      switch (ProcessingPass) {
      case 0: { Execute(Inputs2d[0], Outputs2d[0]); break; }
      case 1: { using (var locker = new ImageDataLock(Inputs2d[0], Outputs2d[0])) ExecuteOnData1(Inputs2d[0].Data, Outputs2d[0].Data); break; }
      case 2: { using (var locker = new ImageDataLock(Inputs2d[0])) ExecuteOnData2(Inputs2d[0].Data); break; }
      case 3: { using (var locker = new ImageDataLock(Inputs2d[0], Inputs2d[1], Outputs2d[0])) ExecuteOnData3(Inputs2d[0].Data, Inputs2d[1].Data, Outputs2d[0].Data); break; }
      default: { throw new System.ArgumentException("Illegal processing pass"); }
      }
    }

    /// <summary>Execute on data objects (pass 0)</summary>
    public void ExecuteOnData0(Image2dData inputData, Image2dData outputData) {
      var labelFunc = FillScrapMarkHelper2d.FuncLabelImage(LabelBackground, LocalLabels);
      var tileFill = new FillScrapMarkHelper2d.Pass1_LabelTile();
      tileFill.ProcessSingleImage(labelFunc, inputData, Image2dData.Empty, outputData);
    }

    /// <summary>Execute on data objects (pass 1)</summary>
    public void ExecuteOnData1(Image2dData inputData, Image2dData outputLabelData) {
      var labelFunc = FillScrapMarkHelper2d.FuncLabelImage(LabelBackground, LocalLabels);
      FillScrapMarkHelper2d.CompAttr compAttr;
      // Tile position and tile counts come from TileContext, so passes 1 and 2 need it set before
      // Execute.
      var indicesAndCount = new FillScrapMarkHelper2d.TileMargins(TileContext.IndexX, TileContext.IndexY, TileContext.CountX, TileContext.CountY);
      var tileFill = new FillScrapMarkHelper2d.Pass1_LabelTile();
      tileFill.MakeLabeledTileAndAttributes(labelFunc, indicesAndCount, inputData, Image2dData.Empty, outputLabelData, out compAttr);
      // The attributes live only in this property. Passes 2 and 3 read it back, so it must be kept
      // or copied across to the instance that runs them.
      Attributes = compAttr;
    }

    /// <summary>Execute on data objects (pass 2)</summary>
    public void ExecuteOnData2(Image2dData inputLabelData) {
      var labelFunc = FillScrapMarkHelper2d.FuncLabelImage(LabelBackground, LocalLabels);
      var indicesAndCount = new FillScrapMarkHelper2d.TileMargins(TileContext.IndexX, TileContext.IndexY, TileContext.CountX, TileContext.CountY);
      var pass2 = new FillScrapMarkHelper2d.Pass2_LabelConnect();
      // Pass 2 writes no image. Its only input besides the bordered label tile is the Attributes
      // object from pass 1.
      pass2.CollectGlobalLabelPairs(labelFunc, inputLabelData, Attributes);
    }

    /// <summary>Execute on data objects (pass 3)</summary>
    public void ExecuteOnData3(Image2dData inputData, Image2dData inputLabelData, Image2dData outputData) {
      var labelFunc = FillScrapMarkHelper2d.FuncLabelImage(LabelBackground, LocalLabels);
      var pass3 = new FillScrapMarkHelper2d.Pass3_ComputeOutput();
      // The output tile is computed from the pass-1 label tile and Attributes alone. The original
      // input image is not passed on.
      pass3.ComputeOutputTileNew(labelFunc, inputLabelData, outputData, Attributes);
    }

    #endregion //Public


  }

}
