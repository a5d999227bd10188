/*
 * Separates touching regions of an 8-bit gray mask using one of two pipelines chosen by
 * SeparationMode. Execute clamps Count, opens Input and Output, creates two working images shaped
 * like the input, and passes all four to ExecuteMorphologyMode or ExecuteWatershedMode. Each stage
 * helper re-initializes its output from its input's geometry and runs one primitive. It attaches
 * this instance's ExecuteSite for the call and clears it afterwards. Morphology mode chains
 * ultimate erosion, a skeleton, an And with the mask and a binary opening; TestMode 1 to 3 stops
 * that chain early. Watershed mode chains a distance transform, inversion, lowpass, watershed
 * extraction and an Xor with the mask.
 */
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
  /// <summary>
  /// Separation of touching 2D regions
  /// </summary>
  internal class LmSeparation2d : ImageProcessingPrimitive2d1In1Out
  {
    #region definition of separation mode

    /// <summary>
    /// Defines the separation mode, i.e. the method of processing used for separation
    /// </summary>
    public enum LmSeparationMode
    {
      /// <summary>
      ///  Morphology-based separation method 
      /// </summary>
      Morphology = 0,
      /// <summary>
      /// Watershed-based separation method
      /// </summary>
      Watersheds = 1
    }

    #endregion

    /// <summary>
    /// Tile context handed to the morphology primitives (never set)
    /// </summary>
    private TileContext nullTileContext;

    /// <summary>
    /// Number of iterations derived from Count
    /// </summary>
    private int halfCount = 1;

    /// <summary>
    /// Initializes the instance
    /// </summary>
    public LmSeparation2d()
    {
      // With these defaults the morphology pipeline runs at the weakest level, and TestMode keeps
      // its default 0, so the full chain runs through to the opening.
      SeparationMode = LmSeparationMode.Morphology;
      Count = 1;
      TileContext = null;
    }

    /// <summary>
    /// Main mode of processing, i.e. either morphology or watershed
    /// </summary>
    public LmSeparationMode SeparationMode { get; set; }

    /// <summary>
    ///  (Special parameter for morphology mode) Number of separating level,
    ///  the higher the number is the stronger will be the separation.
    ///  Leads to stronger erosion, skeletonization and lowpass filtering.
    /// </summary>
    public int Count { get; set; }

    /// <summary>
    /// Test mode, affecting (primarily) morphology mode combination
    /// </summary>
    public int TestMode { get; set; }

    /// <summary>
    /// The tile setup and processing position
    /// </summary>
    public TileContext TileContext { get; set; }

    /// <summary>
    /// Checks if pixel type is supported.
    /// </summary>
    /// <param name="pixelType">Pixel type to be checked</param>
    /// <returns>true if pixel type is supported, false if not</returns>
    public override bool SupportsInputPixelType(PixelType pixelType)
    {
      // Every stage treats the data as an 8-bit mask, so any other pixel type is refused before
      // Execute runs.
      return pixelType == PixelType.Gray8;
    }

    /// <summary>
    /// Executes the separation, in a mode depending on the value of SeparationMode
    /// </summary>
    public override void Execute()
    {
      // Ensure meaningfull Count value
      Count = Count <= 1 ? 1 : Count;

      // Access to Input and Output is opened before either pipeline reads the mask or writes the
      // result.
      Input.BeginAccess();
      Output.BeginAccess();

      // A SeparationMode value outside the two enum members matches neither branch, so Output is
      // not written at all.
      if (SeparationMode == LmSeparationMode.Morphology)
      {
        // Execute morphological separation
        this.halfCount = Count <= 1 ? 1 : Count / 2;

        // Create constant overlap image of input
        Image2d inputOverlap = new Image2d();
        // Erosion level is half of Count (Count 5 gives 2 erosion iterations, while the skeleton
        // later runs Count * 2 = 10). The overlap copy becomes temp1, the erosion's source, so
        // Input itself stays unchanged for the later And.
        inputOverlap.InitializeFrom(Input, Image2dInitializeModes.CopyContent);
        inputOverlap.BeginAccess();

        // Create temporary output image
        Image2d temp = new Image2d();
        // Leaving this buffer uninitialized is enough, because every stage re-initializes its
        // target before writing it.
        temp.InitializeFrom(Input, Image2dInitializeModes.Extent);
        temp.BeginAccess();

        // Morphology mode
        ExecuteMorphologyMode(Input, Output, inputOverlap, temp);

        // Clean up
        temp.EndAccess();
        // The working images are closed in the reverse order of opening, after the pipeline no
        // longer reads them.
        inputOverlap.EndAccess();
      }
      else if (SeparationMode == LmSeparationMode.Watersheds)
      {
        // Execute watershed based separation method
        this.halfCount = Count <= 1 ? 1 : (Count / 2) + 1;

        // Create temporary working image
        Image2d input = new Image2d();
        // This image is only scratch space and arrives in ExecuteWatershedMode as temp1; the real
        // mask is still passed as Input.
        input.InitializeFrom(Input, Image2dInitializeModes.Extent);
        input.BeginAccess();

        // Create temporary output image
        Image2d temp = new Image2d();
        temp.InitializeFrom(Input, Image2dInitializeModes.Extent);
        temp.BeginAccess();

        // Watershed mode
        ExecuteWatershedMode(Input, Output, input, temp);

        // Clean up
        temp.EndAccess();
        input.EndAccess();
      }
      // otherwise invalid or unsupported seperation mode

      Output.EndAccess();
      Input.EndAccess();
    }

    #region morphology mode

    /// <summary>
    /// Executes the morphology based separation method
    /// </summary>
    /// <param name="input">Input mask</param>
    /// <param name="output">Output mask</param>
    /// <param name="temp1">Working image with the same geometry as "input"</param>
    /// <param name="temp2">Working image with the same geometry as "input"</param>
    private void ExecuteMorphologyMode(Image2d input, Image2d output, Image2d temp1, Image2d temp2)
    {
      // Ultimate erosion of input => temp1
      if (TestMode == 1)
      {
        // TestMode 1 writes the ultimate erosion straight to Output and skips every later stage.
        ExecuteMorphologyModeUltimateErode(temp1, output);
        return;
      }
      // On the normal path the two buffers alternate: each stage reads the buffer the previous
      // stage wrote and overwrites the other one.
      ExecuteMorphologyModeUltimateErode(temp1, temp2);

      // Skeletonization of Ultimate Erosion => temp2
      if (TestMode == 2)
      {
        // TestMode 2 writes the skeleton of the erosion to Output; the And and opening are
        // skipped.
        ExecuteMorphologyModeExoskeleton(temp2, output);
        return;
      }
      // The skeleton overwrites temp1, which no longer needs the overlap copy of the mask once the
      // erosion has read it.
      ExecuteMorphologyModeExoskeleton(temp2, temp1);

      // And combination with input => temp1
      if (TestMode == 3)
      {
        // TestMode 3 writes the And result to Output without the final opening.
        ExecuteMorphologyModeAnd(temp1, input, output);
        return;
      }
      // The And keeps only skeleton pixels that are also set in the original mask, so the result
      // stays inside the input regions.
      ExecuteMorphologyModeAnd(temp1, input, temp2);

      // Opening of And result => Output
      ExecuteMorphologyModeOpen(temp2, output);
    }

    /// <summary>
    /// Executes Ultimate Erosion within the morphology based separation method
    /// </summary>
    /// <param name="input">Input mask</param>
    /// <param name="output">Output mask</param>
    private void ExecuteMorphologyModeUltimateErode(Image2d input, Image2d output)
    {
      // Re-initializing from the source geometry lets any buffer serve as target, whatever it held
      // before.
      output.InitializeFrom(input, Image2dInitializeModes.Extent);
      var mob = new TmMorphologyBasics2d();
      mob.Operation = "UltimateErode";
      // The erosion strength comes from halfCount, which Execute set from Count just before this
      // call.
      mob.Count = halfCount;
      mob.StructureElement = StructureElement.Octagon;
      mob.Converge = false;
      mob.TileContext = nullTileContext;
      // ExecuteSite is handed to the primitive only for the duration of Execute and cleared right
      // after, a pattern every stage helper repeats.
      mob.ExecuteSite = base.ExecuteSite;
      mob.Execute(input, output);
      mob.ExecuteSite = null;
    }

    /// <summary>
    /// Executes exoskeleton within the morphology based separation method
    /// </summary>
    /// <param name="input">Input mask</param>
    /// <param name="output">Output mask</param>
    private void ExecuteMorphologyModeExoskeleton(Image2d input, Image2d output)
    {
      output.InitializeFrom(input, Image2dInitializeModes.Extent);
      var mob = new TmMorphologyBasics2d();
      mob.Operation = "Skiz AV4";
      // The skeleton runs twice as many iterations as the separation level, e.g. Count 3 gives 6.
      mob.Count = Count * 2;  // Increase iteration to avoid double lines
      mob.Converge = false;
      mob.TileContext = nullTileContext;
      mob.ExecuteSite = base.ExecuteSite;
      mob.Execute(input, output);
      mob.ExecuteSite = null;
    }

    /// <summary>
    /// Executes image combination with "And" within the morphology based separation method
    /// </summary>
    /// <param name="input1">Input mask1</param>
    /// <param name="input2">Input mask2</param>
    /// <param name="output">Output mask</param>
    private void ExecuteMorphologyModeAnd(Image2d input1, Image2d input2, Image2d output)
    {
      // The output takes its geometry from the first operand; both operands are images of the
      // input's size in this pipeline.
      output.InitializeFrom(input1, Image2dInitializeModes.Extent);
      DyadicBoolean2d db = new DyadicBoolean2d();
      db.Operation = BooleanOperation.And;
      db.ExecuteSite = base.ExecuteSite;
      db.Execute(input1, input2, output);
      db.ExecuteSite = null;
    }

    /// <summary>
    /// Executes the Opening within the morphology based separation method
    /// </summary>
    /// <param name="input">Input mask</param>
    /// <param name="output">Output mask</param>
    private void ExecuteMorphologyModeOpen(Image2d input, Image2d output)
    {
      output.InitializeFrom(input, Image2dInitializeModes.Extent);
      var mob = new TmMorphologyBasics2d();
      mob.Operation = "Open";
      mob.Count = 1;
      mob.StructureElement = StructureElement.Octagon;
      // A single binary opening with the octagon element is the last step and writes the final
      // mask to Output.
      mob.Binary = true;
      mob.TileContext = nullTileContext;
      mob.ExecuteSite = base.ExecuteSite;
      mob.Execute(input, output);
      mob.ExecuteSite = null;
    }

    #endregion

    #region watershed mode

    /// <summary>
    /// Executes the watershed based separation method
    /// </summary>
    /// <param name="input">Input mask</param>
    /// <param name="output">Output mask</param>
    /// <param name="temp1">Working image with the same geometry as "input"</param>
    /// <param name="temp2">Working image with the same geometry as "input"</param>
    private void ExecuteWatershedMode(Image2d input, Image2d output, Image2d temp1, Image2d temp2)
    {
      // Distance transformation => temp1
      ExecuteWatershedModeDistance(input, temp1);

      // Negation => temp2
      ExecuteWatershedModeNegation(temp1, temp2);

      // Lowpass => temp1
      ExecuteWatershedModeLowpass(temp2, temp1);

      // Apply watershed algorithm => temp2
      ExecuteWatershedModeWatersheds(temp1, temp2);

      // Apply XOR with input
      ExecuteWatershedModeXor(input, temp2, output);
    }

    /// <summary>
    /// Executes the Distance transformation within the watershed based separation method
    /// </summary>
    /// <param name="input">Input mask</param>
    /// <param name="output">Output mask</param>
    private void ExecuteWatershedModeDistance(Image2d input, Image2d output)
    {
      // The distance transform is computed on the original mask, so pixels far from a region's
      // edge get the largest values.
      output.InitializeFrom(input, Image2dInitializeModes.Extent);
      EuclideanDistance2d ed = new EuclideanDistance2d();
      ed.ExecuteSite = base.ExecuteSite;
      ed.Execute(input, output);
      ed.ExecuteSite = null;
    }


    /// <summary>
    /// Executes the Negation within the watershed based separation method
    /// </summary>
    /// <param name="input">Input mask</param>
    /// <param name="output">Output mask</param>
    private void ExecuteWatershedModeNegation(Image2d input, Image2d output)
    {
      // Inversion turns the distance maxima at region centers into minima, so the watershed step
      // grows basins from those centers.
      output.InitializeFrom(input, Image2dInitializeModes.Extent);
      Invert2d invert = new Invert2d();
      invert.ExecuteSite = base.ExecuteSite;
      invert.Execute(input, output);
      invert.ExecuteSite = null;
    }

    /// <summary>
    /// Executes the Lowpass within the watershed based separation method
    /// </summary>
    /// <param name="input">Input mask</param>
    /// <param name="output">Output mask</param>
    private void ExecuteWatershedModeLowpass(Image2d input, Image2d output)
    {
      // Calculate mask size
      int size = 7;

      // Prepare larger input image for calculation because of huge border of mask!
      Image2dBorder border = new Image2dBorder(size, BorderMode.Reflect);
      Image2d inputBorder = new Image2d(input.Width, input.Height, PixelType.Gray8, border);
      inputBorder.InitializeFrom(input, Image2dInitializeModes.BorderCopy);

      // Initialize output
      output.InitializeFrom(input, Image2dInitializeModes.Extent);

      // Execute lowpass
      int halfCountLocal = halfCount;
      // The lowpass strength comes from halfCount, derived from Count in Execute; a higher
      // level smooths the inverted distance map more before watersheds run.
      Lowpass2d lowpass = new Lowpass2d(halfCountLocal);
      lowpass.ExecuteSite = base.ExecuteSite;
      lowpass.Execute(inputBorder, output);
      lowpass.ExecuteSite = null;
    }

    /// <summary>
    /// Executes the Watersheds extraction within the watershed based separation method
    /// </summary>
    /// <param name="input">Input mask</param>
    /// <param name="output">Output mask</param>
    private void ExecuteWatershedModeWatersheds(Image2d input, Image2d output)
    {
      output.InitializeFrom(input, Image2dInitializeModes.Extent);
      var im = new LmWatersheds2d();
      im.Basins = false;
      im.ExecuteSite = base.ExecuteSite;
      // The watershed result lands in temp2, which ExecuteWatershedMode then combines with the
      // mask.
      im.Execute(input, output);
      im.ExecuteSite = null;
    }

    /// <summary>
    /// Combines image with previous processed image with "Xor" within the watershed based separation method
    /// </summary>
    /// <param name="input1">Input mask(base image)</param>
    /// <param name="input2">Input mask</param>
    /// <param name="output">Output mask</param>
    private void ExecuteWatershedModeXor(Image2d input1, Image2d input2, Image2d output)
    {
      // Xor clears pixels that are set in both images and sets pixels that are set in only one, so
      // the final mask is the input with the watershed result toggled into it.
      output.InitializeFrom(input1, Image2dInitializeModes.Extent);
      DyadicBoolean2d db = new DyadicBoolean2d();
      db.Operation = BooleanOperation.Xor;
      db.ExecuteSite = base.ExecuteSite;
      db.Execute(input1, input2, output);
      db.ExecuteSite = null;
    }

    #endregion

  } // class LmSeparation2d
} // namespace Zenlelio.Micro.Processing.Primitives
