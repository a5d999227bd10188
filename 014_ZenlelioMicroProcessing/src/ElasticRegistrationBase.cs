/*
 * Estimates rigid transforms between consecutive images of a subset and records one affine matrix
 * per image in a TransformableItemsCollection. For each subset it builds a reference pyramid from
 * the first image and a comparison pyramid from each later image. It runs the composer level by
 * level, rescaling the translation part of the running estimate between levels. Per-tile results
 * are summed into shared px and kx accumulators under a lock and solved as one linear system.
 * After each image the comparison becomes the next reference, so results are either pairwise or,
 * with AccumulateFit, chained back to the first image.
 */
using System;
using System.Linq;
using System.Text;

using Zenlelio.Micro.Diagnostics;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Processing.Ipp;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing
{
  /// <summary>
  /// Base class for elastic registration
  /// </summary>
  public abstract class ElasticRegistrationBase : DimensionSplitter
  {
    #region Fields

    /// <summary>
    /// Exists only while ExecuteCore runs; it is null before and after, and GetProgressInfo falls
    /// back to the base progress in that case.
    /// </summary>
    private ImageProcessingFunction.FunctionComposer composer;
    /// <summary>
    /// Recreated in PreExecuteOverride on every run, so entries from an earlier execution never
    /// carry over; it holds one entry per input image of each subset.
    /// </summary>
    private TransformableItemsCollection registrationItems;
    private RegistrationQuality quality;
    /// <summary>
    /// Per-level estimate read back after each composer run in RigidRegistration; it is reset to
    /// null at the start of every comparison image.
    /// </summary>
    private Matrix estMatrix;
    /// <summary>
    /// Square accumulator sized RankE × RankE in PreExecuteOverride; tile results are added into it
    /// and it is solved against kx.
    /// </summary>
    private Matrix px;
    /// <summary>
    /// Right-hand side vector of length RankE that matches px; it is summed the same way as px.
    /// </summary>
    private Vector kx;
    private ElasticParameters elasticParameters;
    /// <summary>
    /// Guards the additions into px and kx when several tiles finish at the same time.
    /// </summary>
    private object lockObj;
    /// <summary>
    /// Share of total progress given to one composer call, set in ExecuteImageAccessorCollection
    /// before registration starts.
    /// </summary>
    private double progWeight;

    #endregion

    #region Construction and Dispose

    /// <summary>
    /// Constructs a default ElasticRegistrationBase
    /// </summary>
    protected ElasticRegistrationBase()
    {
      // Both constructors share this setup, so defaults and metadata are the same whatever the
      // base dimension.
      this.Init();
    }

    /// <summary>
    /// Constructs a ElasticRegistrationBase
    /// </summary>
    /// <param name="fixedRegisterDimension">Fixed register dimension</param>
    protected ElasticRegistrationBase(ImageDimension fixedRegisterDimension)
      : base(fixedRegisterDimension)
    {
      this.Init();
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets the input image
    /// </summary>
    [FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
    public IImage Input
    {
      get
      {
        // Maps the single input onto slot 0 of InputImages, and the reference image is also taken
        // from that slot.
        return this.InputImages.GetItemSafe<IImage>(0);
      }
      set
      {
        this.InputImages.SetItemSafe<IImage>(0, value);
      }
    }

    /// <summary>
    /// Gets or sets the registration quality
    /// </summary>
    [FunctionProperty()]
    public RegistrationQuality Quality
    {
      get { return this.quality; }
      set { this.quality = value; }
    }

    /// <summary>
    /// Gets or sets the registration items
    /// </summary>
    public TransformableItemsCollection RegistrationItems
    {
      get { return this.registrationItems; }
      protected set { this.registrationItems = value; }
    }

    /// <summary>
    /// Gets or sets registration options
    /// </summary>
    protected ElasticOptions Options
    {
      // Options and the iteration settings below are stored in elasticParameters, so the flow
      // primitives built by Get2dPrimitive see any change made here.
      get { return this.elasticParameters.Model; }
      set { this.elasticParameters.SetModel(value); }
    }

    /// <summary>
    /// Gets or sets the number of outer iterations
    /// </summary>
    protected int OuterIterations
    {
      get { return this.elasticParameters.NOuter; }
      set { this.elasticParameters.NOuter = value; }
    }

    /// <summary>
    /// Gets or sets the number of inner iterations
    /// </summary>
    protected int InnerIterations
    {
      get { return this.elasticParameters.NInner; }
      set { this.elasticParameters.NInner = value; }
    }

    /// <summary>
    /// Gets or sets epslion
    /// </summary>
    protected double Epsilon
    {
      get { return this.elasticParameters.Epsilon; }
      set { this.elasticParameters.Epsilon = value; }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets the progress information
    /// </summary>
    /// <returns>Progress information</returns>
    public override ProgressInfo GetProgressInfo()
    {
      // The field is copied to a local first, so clearing it in ExecuteCore's finally block cannot
      // cause a null dereference between the check and the call.
      ImageProcessingFunction.FunctionComposer composer = this.composer;
      ProgressInfo info = base.GetProgressInfo();
      if (composer != null)
      {
        return composer.GetProgressInfo(info);
      }

      return info;
    }

    /// <summary>
    /// Function pre-execution method
    /// </summary>
    protected override void PreExecuteOverride()
    {
      // The base pre-execution runs while in-place processing is allowed, and the flag is then
      // cleared for the rest of the run; changing this order changes what the base sees.
      this.CanProcessInplace = true;
      base.PreExecuteOverride();
      this.CanProcessInplace = false;
      // The registration results and the px/kx accumulators are recreated at RankE size before any
      // subset runs, which is required because Execute2d adds into them.
      this.registrationItems = new TransformableItemsCollection();
      this.px = new Matrix(this.elasticParameters.RankE, this.elasticParameters.RankE);
      this.kx = new Vector(this.elasticParameters.RankE);
    }

    /// <summary>
    /// Returns a ImageAccessorArray if no default output image is used.
    /// </summary>
    /// <returns>ImageAccessorCollection Array for subset output</returns>
    protected override ImageAccessorCollection[] GetOutputSubsetImageAccessors()
    {
      return null; // no output images
    }

    /// <summary>
    /// Returns <see cref="ImageProcessingPrimitive"/> for the actual dimension setting.
    /// </summary>
    /// <returns><see cref="ImageProcessingPrimitive"/>.</returns>
    protected override ImageProcessingPrimitive GetPrimitive()
    {
      // Selects the 3D or 2D flow primitive to match the dimension setting of the current run.
      if (this.IsMultiDimensional)
      {
        return this.Get3dPrimitive();
      }

      return this.Get2dPrimitive();
    }

    /// <summary>
    /// Executes the core transformation.
    /// </summary>
    protected override void ExecuteCore()
    {
      // Gives the composer the lifetime of one execution; the finally block clears it even if a
      // subset throws.
      this.composer = new ImageProcessingFunction.FunctionComposer(this);

      try
      {
        base.ExecuteCore();
      }
      finally
      {
        this.composer = null;
      }
    }

    /// <summary>
    /// Executes one <see cref="SubsetBounds"/>.
    /// <remarks>
    /// For every subset (<paramref name="inputSubset"/>) of the input image an output 
    /// (<paramref name="outputSubset"/>) will be created.
    /// </remarks>
    /// </summary>
    /// <param name="inputSubset">Input subset</param>
    /// <param name="outputSubset">Output subset</param>
    protected override void ExecuteImageAccessorCollection(ImageAccessorCollection inputSubset, ImageAccessorCollection outputSubset)
    {
      int numLevels, registerLevels;
      // Also checks that there are at least two images and that they are large enough; numLevels
      // is the pyramid depth, and registerLevels is how many of those levels are actually
      // registered.
      ImageAccessorCollection pyramidReference = this.GetReferencePyramid(inputSubset, out numLevels, out registerLevels);

      bool isColor = PixelHelper.GetIsColor(inputSubset[0].PixelType);
      // Colour input counts three passes per level in the progress weight, while gray input counts
      // one.
      int passes = isColor ? 2 : 0;
      // Example: SubSetCount 1, five images (four comparisons), three register levels and gray
      // input give 1/(1·4·3·1) = 1/12 per composer call; colour input gives 1/36.
      this.progWeight = 1.0 / (this.SubSetCount * (inputSubset.Count - 1) * registerLevels * (passes + 1));

      if ((this.Options & ElasticOptions.Rigid) == ElasticOptions.Rigid)
      {
        this.RigidRegistration(inputSubset, pyramidReference, numLevels, registerLevels);
      }
      else
      {
        throw new NotImplementedException("Not yet implemented!");
      }
    }

    /// <summary>
    /// Create ouput image initialization
    /// </summary>
    /// <param name="referenceImage">Reference image</param>
    /// <param name="outputImage">Output image</param>
    protected override void InitializeOutputImageOverride(object referenceImage, object outputImage)
    {
    }

    /// <summary>
    /// 2d methods.
    /// <para>This method will process one ImageAccessor in 2dimenions using <see cref="ImageProcessingPrimitive2d1In1Out"/>.
    /// Overrides must call GetPrimitive to get a <see cref="FlowEstimation2d"/> style methods that process one tile.
    /// </para>
    /// </summary>
    /// <param name="inputs2d">Input ImageAccessor</param>
    /// <param name="outputs2d">Output ImageAccessor</param>
    /// <param name="tileContext">TileContext</param>
    protected override void Execute2d(Image2d[] inputs2d, Image2d[] outputs2d, TileContext tileContext)
    {
      // A new primitive is created for each tile and shares elasticParameters with this function.
      FlowEstimation2d primitive = this.Get2dPrimitive();
      primitive.TileContext = tileContext;
      primitive.ExecuteSite = this.ExecuteSite;
      primitive.Execute(inputs2d, outputs2d);
      primitive.ExecuteSite = null;

      // Tiles may finish concurrently, so the additions into the shared sums are serialized here;
      // RigidFlowEstimate zeroes these sums before tiling and solves them afterwards.
      lock (this.lockObj)
      {
        this.kx += primitive.Kx;
        this.px += primitive.Px;
      }
    }

    /// <summary>
    /// 3d methods.
    /// <para>This method will process one ImageAccessor in 3dimenions using
    /// <see cref="ImageProcessingPrimitive3d1In1Out"/>.
    /// Overrides must call GetPrimitive to get a Execute[...] style methods that process one block.
    /// </para>
    /// </summary>
    /// <param name="inputs3d">Input ImageAccessor</param>
    /// <param name="outputs3d">Output ImageAccessor</param>
    /// <param name="blockContext">BlockContext</param>
    protected override void Execute3d(Image3d[] inputs3d, Image3d[] outputs3d, BlockContext blockContext)
    {
      ImageProcessingPrimitive primitive = this.Get3dPrimitive();
    }
    #endregion

    #region Private Methods

    private FlowEstimation2d Get2dPrimitive()
    {
      // Parameters are shared with this function, not copied field by field, so later changes to
      // Options or the iteration counts also reach this primitive.
      FlowEstimation2d filterFlow2d = new FlowEstimation2d();
      filterFlow2d.Parameters = this.elasticParameters;

      return filterFlow2d;
    }

    private ImageProcessingPrimitive Get3dPrimitive()
    {
      throw new NotImplementedException();
    }

    private void Init()
    {
      this.lockObj = new object();
      this.elasticParameters = new ElasticParameters();

      // Medium quality limits registration to at most three pyramid levels; see
      // GetReferencePyramid.
      this.quality = RegistrationQuality.Medium;
      // Shows Quality among the major properties and demotes Dimension3rd to a minor one.
      this.Metadata.Add(new FunctionPropertyMetadata("Quality") { ShowAll = ShowAllMode.ShowAlways });
      this.Metadata["Dimension3rd"].ShowAll = ShowAllMode.ShowInAdvMode;
    }

    private ImageAccessorCollection GetReferencePyramid(ImageAccessorCollection inputSubset, out int numLevels, out int registerLevels)
    {
      int imageCount = inputSubset.Count;
      // At least one reference and one comparison image are required.
      if (imageCount < 2)
      {
        throw new ImageProcessingInputException(this.Name, Localizer.Instance.GetString("Registration_InsufficientEntities", "Insufficient registerable entities"), null);
      }

      // Pyramid depth depends on the smallest extent of the first image; in 3D the processing
      // dimension is included.
      int min = Math.Min(inputSubset[0].Bounds.SizeX, inputSubset[0].Bounds.SizeY);
      if (this.ProcessingDimension != ImageDimension.None) // 3d
      {
        min = Math.Min(min, inputSubset[0].Bounds.GetSize(this.ProcessingDimension));
      }

      numLevels = 0;
      // Halves until the size is 10 or less. Example: min 100 → 50, 25, 12, 6 gives numLevels 4;
      // min 10 or less gives 0 and raises the error below.
      while (min > 10)
      {
        min = min >> 1;
        numLevels++;
      }

      if (numLevels == 0)
      {
        throw new ImageProcessingInputException(this.Name, Localizer.Instance.GetString("Registration_ImageTooSmall",
          "Image must be larger than 10 in any registerable dimension!"), null);
      }

      registerLevels = numLevels;
      // Quality limits registerLevels. Example: with numLevels 4, Low gives 2, Medium 3, High 4,
      // and Highest keeps all 4.
      switch (this.quality)
      {
        case RegistrationQuality.Low: registerLevels = Math.Min(numLevels, 2); break;
        case RegistrationQuality.Medium: registerLevels = Math.Min(numLevels, 3); break;
        case RegistrationQuality.High: registerLevels = Math.Min(numLevels, 4); break;
        case RegistrationQuality.Highest: break;
      }

      // Only the first image's pyramid is built here; RigidRegistration builds the comparison
      // pyramids and reuses each of them as the next reference.
      return RegistrationHelper.GetPyramid(inputSubset[0], numLevels, this.Dimension3rd);
    }

    private ImageAccessor CreateProbabilityMask(ImageAccessor inp1, ImageAccessor inp2, bool isRigid)
    {
      ImageAccessor image;
      double maximum;
      // The first entry is GSigma and the second is e raised to minus LSigma; both are passed as
      // scalars to the MaximumMinimum operation.
      double[] sigColorGrad = new double[2] { this.elasticParameters.GSigma, Math.Exp(-this.elasticParameters.LSigma) };
      if (isRigid)
      {
        // In rigid mode the mask is derived from the squared difference of the two inputs,
        // smoothed with a 3×3×3 lowpass, before the scalar operation.
        ImageAccessor diff = inp1 - inp2;
        ImageAccessor diff2 = Lowpass.Execute(diff * diff, 3, 3, 3, 1, this.Dimension3rd) as ImageAccessor;
        object[] result = (object[])ScalarArithmetic.Execute(Operation.PeriaswamyProbability, sigColorGrad, diff2);
        // The operation returns a two-element array: the maximum as a double, then the result
        // image.
        maximum = (double)result[0];
        image = result[1] as ImageAccessor;
      }
      else
      {
        object[] result = (object[])ScalarArithmetic.Execute(Operation.PeriaswamyProbability, sigColorGrad, inp1, inp2);
        maximum = (double)result[0];
        image = result[1] as ImageAccessor;
      }

      // Normalizes so the largest value becomes 1. Example: a maximum of 4 scales by 0.25. A
      // maximum of 0 or 1 leaves the image unchanged, which also avoids dividing by zero.
      if (maximum != 0 && maximum != 1)
      {
        this.ScaleFactorOffset(image, 1.0 / maximum, 0);
      }

      return image;
    }

    private Matrix MakeAffineMatrix(SubsetBounds bounds, Matrix matrix)
    {
      // A 2D run passes a depth of 1, so the same helper serves 2D and 3D bounds.
      int sz3 = (this.Dimension3rd != ThirdProcessingDimension.None) ? bounds.GetSize(this.UsedImageDimension) : 1;
      return ElasticParameters.MakeAffineMatrix(bounds.SizeX, bounds.SizeY, sz3, matrix);
    }

    private void AppendRegistrationItem(SubsetBounds subsetBounds, Matrix affineMatrix)
    {
      // The key combines the first input document's bounds with this subset's bounds and
      // dimensions, so each image in a subset gets its own entry.
      string key = TransformableItemsCollection.GetTransformableItemKey((this.InputImages[0] as ImageDocument).Bounds, subsetBounds, this.UsedImageDimension, this.RegisterDimension);
      // Only the affine matrix carries data; the three vectors and the scalar are filled with NaN.
      double invalid = double.NaN;
      this.registrationItems.AppendRegistration(key, affineMatrix.GetZisAffineMatrix(3), new Vector(new double[] { invalid, invalid, invalid }), new Vector(new double[] { invalid, invalid, invalid }), new Vector(new double[] { invalid, invalid, invalid }), invalid);
    }

    private void RigidRegistration(ImageAccessorCollection inputSubset, ImageAccessorCollection pyramidReference, int numLevels, int registerLevels)
    {
      Matrix preM = null;
      // The Wind parameters are cleared once per subset, before any level is estimated.
      this.elasticParameters.WindX = this.elasticParameters.WindY = this.elasticParameters.WindZ = 0;
      // The first image is the anchor and is recorded with the same 4×4 starting matrix that each
      // comparison image begins from.
      this.AppendRegistrationItem(inputSubset[0].Bounds, new Matrix(4, 4, true));
      for (int count = 1; count < inputSubset.Count; count++)
      {
        this.CurrentImageAccessor = inputSubset[count];
        // On cancellation the method returns at once, so items appended for earlier images stay in
        // registrationItems.
        if (this.ExecuteSite.CancellationPending)
        {
          return;
        }

        this.estMatrix = null;
        // Holds the full-resolution transform accumulated over the levels that have run so far.
        Matrix curM = new Matrix(4, 4, true); // estimation for actual level
        // Scale factor between the current level and full resolution. It starts at 2^(numLevels−1)
        // and is halved after each level. Example: with numLevels 4 the factors are 8, 4, 2 and 1.
        double half = Math.Pow(2, numLevels - 1);
        // Built again for each comparison image, and after the loop it becomes the reference for
        // the next image.
        ImageAccessorCollection pyramidComparison = RegistrationHelper.GetPyramid(inputSubset[count], numLevels,this.Dimension3rd);
        for (int level = 0; level < registerLevels; level++)
        {
          // Scale estimation matrix by actual levelwise resolution
          if (level > 0)
          {
            // From the second level on, the accumulated full-resolution translation is divided by
            // the current factor to express it in the units of this level. Example: a translation
            // of 16 at factor 4 becomes 4.
            Matrix scaledEst = curM.Clone(); // estimation for actual level
            scaledEst[0, 3] = scaledEst[0, 3] / half;
            scaledEst[1, 3] = scaledEst[1, 3] / half;
            scaledEst[2, 3] = scaledEst[2, 3] / half;
            this.estMatrix = scaledEst.Clone();
          }

          ImageAccessor[] inputForComposer = new ImageAccessor[2] { pyramidReference[level], pyramidComparison[level] };
          // The composer runs the flow estimation for this level pair; afterwards estMatrix is
          // read as the estimate for this level.
          this.composer.ExecuteImageAccessorArray(inputForComposer, null, this.progWeight);
          Matrix upM = this.estMatrix.Clone(); // estimation matrix on upper level
          // Scales this level's translation back to full resolution before composing; only column
          // 3 is scaled, so the rotation part is the same at every level.
          upM[0, 3] = upM[0, 3] * half;
          upM[1, 3] = upM[1, 3] * half;
          upM[2, 3] = upM[2, 3] * half;
          // update current transform/concat with earlier levels
          curM = upM * curM;
          // The new estimate is multiplied on the left of curM, so each finer level refines the
          // result of the coarser ones; the factor is then halved for the next level.
          half *= 0.5;
          if (this.LastError != null || this.ExecuteSite.CancellationPending)
          {
            break;
          }
        }

        // An error or a cancellation ends the whole subset, and nothing is appended for this image.
        if (this.LastError != null || this.ExecuteSite.CancellationPending)
        {
          return;
        }

        // The third extent comes from ProcessingDimension, which is used in the 3D case of
        // GetReferencePyramid.
        Vector sz = new Vector(new double[] { inputSubset[count].Bounds.SizeX, inputSubset[count].Bounds.SizeY, inputSubset[count].Bounds.GetSize(this.ProcessingDimension) });
        if (!RegistrationHelper.CheckDataIntersection(sz, curM.Clone()))
        {
          // The image index is added to the key so that the warning identifies which image in the
          // series failed.
          string key = TransformableItemsCollection.GetTransformableItemKey((this.InputImages[0] as ImageDocument).Bounds, inputSubset[count].Bounds, this.UsedImageDimension, this.RegisterDimension) + count.ToString();
          string message = string.Format("The data in {0} failed to register!", key);
          LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Warning, message));
          // When the check fails, the image is still recorded, but with the identity matrix
          // instead of the estimate.
          curM.SetIdentity();
        }

        if ((this.Options & ElasticOptions.AccumulateFit) == ElasticOptions.AccumulateFit)
        {
          // With AccumulateFit, preM chains every pairwise transform, so image k is expressed
          // relative to the first image. Example: image 3 gets M3·M2·M1.
          if (count == 1)
          {
            preM = curM.Clone();
          }
          else
          {
            preM = curM * preM;
          }

          this.AppendRegistrationItem(inputSubset[count].Bounds, this.MakeAffineMatrix(inputSubset[count].Bounds, preM));
        }
        else
        {
          // Without accumulation, each matrix is relative only to the previous image, because the
          // reference pyramid moves forward below.
          this.AppendRegistrationItem(inputSubset[count].Bounds, this.MakeAffineMatrix(inputSubset[count].Bounds, curM));
        }

        // The comparison pyramid becomes the reference for the next image, so registration
        // proceeds pairwise along the series.
        pyramidReference = pyramidComparison;
        this.CurrentImageAccessor = null;
      }
    }

    private void ScaleFactorOffset(ImageAccessor image, double factor, double offset)
    {
      IImage output = image;
      // Output and input are the same image, so AddMultiply with factor and offset rewrites the
      // image in place.
      ScalarArithmetic.Execute(Operation.FactorOffset, new double[] { factor, offset }, ref output, image);
    }

    private Vector RigidFlowEstimate(ImageAccessor input, ImageAccessor mask, ImageAccessor gradient, ImageAccessor dt)
    {
      // Both accumulators are zeroed before tiling, because Execute2d only adds into them.
      this.px.SetValues(0.0);
      this.kx.Set(0.0);
      if (this.Dimension3rd == ThirdProcessingDimension.None)
      {
        this.TileMode = Image2dTileMode.OverlappingInputs;
        // Overlapping inputs give each tile neighbouring pixels; the four inputs are the image,
        // the mask, the gradient and dt, in that order.
        this.ExecuteImageAccessor2dArray(new ImageAccessor[4] { input, mask, gradient, dt }, null);
      }
      else
      {
        this.BlockMode = Image3dTileMode.OverlappingInputs;
        this.ExecuteImageAccessor3dArray(new ImageAccessor[4] { input, mask, gradient, dt }, null);
      }

      try
      {
        // Solves px·x = kx. If the solver throws for any reason, a fixed eight-element vector is
        // returned instead.
        return this.px.Solve(this.kx);
      }
      catch
      {
        return new Vector(new double[] { 1.0, 0, 0, 1.0, 0, 0, 1.0, 0 });
      }
    }

    #endregion

    #region Nested Types

    /// <summary>
    /// A hidden border utility used to pad an image into a new standalone buffer; its tiles are not
    /// shown.
    /// </summary>
    private sealed class BorderExpander : BorderUtility
    {
      public BorderExpander(Image3dBorder border)
      {
        this.ShowTiles = false;

        // Fill parameters.
        this.Right = border.Right;
        this.Left = border.Left;
        this.Top = border.Top;
        this.Bottom = border.Bottom;
        this.Front3rd = border.Front;
        this.Back3rd = border.Back;
        this.BorderMode = border.Mode;

        this.IsJobmanagerVisible = false;
      }

      public BorderExpander(Image2dBorder border)
      {
        this.ShowTiles = false;

        // Fill parameters.
        this.Right = border.Right;
        this.Left = border.Left;
        this.Top = border.Top;
        this.Bottom = border.Bottom;
        this.BorderMode = border.Mode;

        this.IsJobmanagerVisible = false;
      }

      public static ImageAccessor Expand(ImageAccessor input, Image3dBorder border, ThirdProcessingDimension dimension3rd)
      {
        // Example: a 100 × 80 input with Left 5, Right 5, Top 2 and Bottom 2 becomes 110 × 84. The
        // 3D overload also grows the used third dimension by Front plus Back.
        BorderExpander instance = new BorderExpander(border);
        instance.Dimension3rd = dimension3rd;
        SubsetBounds newBounds = input.Bounds.Clone();
        newBounds.SizeX += instance.Right + instance.Left;
        newBounds.SizeY += instance.Top + instance.Bottom;
        newBounds.SetSize(instance.UsedImageDimension, newBounds.GetSize(instance.UsedImageDimension) + instance.Front3rd + instance.Back3rd);
        ImageAccessor output = ImageAccessor.CreateStandaloneInstance(newBounds, input.PixelType);

        instance.Input = input;
        instance.Output = output;
        instance.Dimension3rd = dimension3rd;
        instance.Execute();
        if (instance.LastError != null)
        {
          // Errors are reported through ProcessingExceptionHelper, so a failed expansion surfaces
          // as an exception instead of a partly filled image.
          ProcessingExceptionHelper.ThrowIfFaulted("Expand", instance);
        }

        return output;
      }

      public static ImageAccessor Expand(ImageAccessor input, Image2dBorder border)
      {
        BorderExpander instance = new BorderExpander(border);
        SubsetBounds newBounds = input.Bounds.Clone();
        newBounds.SizeX += instance.Right + instance.Left;
        newBounds.SizeY += instance.Top + instance.Bottom;
        ImageAccessor output = ImageAccessor.CreateStandaloneInstance(newBounds, input.PixelType);

        instance.Input = input;
        instance.Output = output;
        // The 2D overload always clears the third dimension, whatever the caller is using.
        instance.Dimension3rd = ThirdProcessingDimension.None;
        instance.Execute();
        if (instance.LastError != null)
        {
          ProcessingExceptionHelper.ThrowIfFaulted("Expand", instance);
        }

        return output;
      }
    }

    /// <summary>
    /// A hidden per-tile filter whose RegistrationFilters2d primitive runs the chosen registration
    /// filter with overlapping tiles.
    /// </summary>
    private sealed class SpecialFilter : MultiDimensionalIPFunction1In1Out
    {
      private RegistrationFilter filterType;

      public SpecialFilter(RegistrationFilter filterType)
      {
        this.UseDirtyHandling = false;
        this.TileMode = Image2dTileMode.OverlappingInputs;
        this.BlockMode = Image3dTileMode.OverlappingInputs;
        this.UseTiling = true;
        this.filterType = filterType;
        this.IsJobmanagerVisible = false;
      }

      public static ImageAccessor SmoothDifference(ImageAccessor input, ThirdProcessingDimension dimension3rd)
      {
        SpecialFilter instance = new SpecialFilter(RegistrationFilter.SmoothDifference);
        // SmoothDifference always writes Gray16 output, whatever the input pixel type.
        ImageAccessor output = ImageAccessor.CreateStandaloneInstance(input.Bounds, PixelType.Gray16);
        instance.Input = input;
        instance.Output = output;
        instance.Dimension3rd = dimension3rd;
        instance.Execute();
        if (instance.LastError != null)
        {
          ProcessingExceptionHelper.ThrowIfFaulted("SmoothDifference", instance);
        }

        return output;
      }

      public static ImageAccessor EnhancedGradient(ImageAccessor input, ThirdProcessingDimension dimension3rd)
      {
        SpecialFilter instance = new SpecialFilter(RegistrationFilter.EnhancedGradient);
        // EnhancedGradient writes Float32 output; Execute2d also resets each output tile to
        // Float32 to match.
        ImageAccessor output = ImageAccessor.CreateStandaloneInstance(input.Bounds, PixelType.Gray32Float);
        instance.Input = input;
        instance.Output = output;
        instance.Dimension3rd = dimension3rd;
        instance.Execute();

        if (instance.LastError != null)
        {
          ProcessingExceptionHelper.ThrowIfFaulted("EnhancedGradient", instance);
        }

        return output;
      }

      /// <summary>
      /// 2d methods.
      /// <para>This method will process one ImageAccessor in 2dimenions using <see cref="ImageProcessingPrimitive2d1In1Out"/>.
      /// Overrides must call GetPrimitive to get a Execute[...] style methods that process one tile.
      /// </para>
      /// </summary>
      /// <param name="input2d">Input ImageAccessor</param>
      /// <param name="output2d">Output ImageAccessor</param>
      /// <param name="tileContext">TileContext</param>
      protected override void Execute2d(Image2d input2d, Image2d output2d, TileContext tileContext)
      {
        if (this.filterType == RegistrationFilter.EnhancedGradient)
        {
          // Only the gradient filter changes the tile format; the other filter keeps the tile as
          // the framework prepared it.
          output2d.Initialize(input2d.Width, input2d.Height, PixelType.Gray32Float);
        }

        RegistrationFilters2d primitive = this.Get2dPrimitive();
        primitive.ExecuteSite = this.ExecuteSite;
        primitive.Execute(input2d, output2d);
        primitive.ExecuteSite = null;
      }

      /// <summary>
      /// Returns <see cref="ImageProcessingPrimitive"/> for the actual dimension setting.
      /// </summary>
      /// <returns><see cref="ImageProcessingPrimitive"/>.</returns>
      protected override ImageProcessingPrimitive GetPrimitive()
      {
        if (this.IsMultiDimensional)
        {
          return this.Get3dPrimitive();
        }

        return this.Get2dPrimitive();
      }

      private RegistrationFilters2d Get2dPrimitive()
      {
        return new RegistrationFilters2d() { FilterType = this.filterType };
      }

      private RegistrationFilters2d Get3dPrimitive()
      {
        throw new NotImplementedException("To be implemented!");
      }
    }

    /// <summary>
    /// A hidden function that resamples an image through a stored affine matrix, one tile or block
    /// at a time, using the given interpolation.
    /// </summary>
    private sealed class Affine : MultiDimensionalIPFunction1In1Out
    {
      private Matrix affineMatrix;
      private Interpolation interpolation;
      private bool useOverlap;

      /// <summary>
      /// Affine transformation fucntion 
      /// </summary>
      public Affine(Matrix affine, Interpolation interpolation, bool useOverlap) : base()
      {
        this.UseDirtyHandling = false;
        // Border tile mode provides edge pixels around each tile, which resampling near tile edges
        // relies on.
        this.TileMode = Image2dTileMode.Border;
        this.BlockMode = Image3dTileMode.Border;
        this.UseTiling = true;
        this.affineMatrix = affine;
        this.interpolation = interpolation;
        this.useOverlap = useOverlap;
        this.IsJobmanagerVisible = false;
      }

      public static ImageAccessor Transform(ImageAccessor input, Matrix affineMatrix, Interpolation interpolation, bool useOverlap, ThirdProcessingDimension dimension3rd)
      {
        Affine transform = new Affine(affineMatrix, interpolation, useOverlap);
        // The output is created as a standalone instance from the input, so the source image is
        // not written.
        ImageAccessor output = ImageAccessor.CreateStandaloneInstance(input);
        transform.Input = input;
        transform.Output = output;
        transform.Dimension3rd = dimension3rd;
        transform.Execute();
        if (transform.LastError != null)
        {
          ProcessingExceptionHelper.ThrowIfFaulted("Transform", transform);
        }

        return output;
      }

      /// <summary>
      /// Performs a pre-execution
      /// </summary>
      /// <param name="tileContext">Tile context</param>
      protected override void PreExecute2d(TileContext tileContext)
      {
        base.PreExecute2d(tileContext);
        // Before tiling begins, the tile context is adjusted through a primitive built from the
        // stored matrix, with useOverlap controlling how the adjustment is made.
        this.Get2dPrimitive().TransformTileContext(tileContext, this.useOverlap);
      }

      /// <summary>
      /// 2d methods.
      /// <para>This method will process one ImageAccessor in 2dimenions using <see cref="ImageProcessingPrimitive2d1In1Out"/>.
      /// Overrides must call GetPrimitive to get a Execute[...] style methods that process one tile.
      /// </para>
      /// </summary>
      /// <param name="input2d">Input image</param>
      /// <param name="output2d">Output image</param>
      /// <param name="tileContext">Tile context</param>
      protected override void Execute2d(Image2d input2d, Image2d output2d, TileContext tileContext)
      {
        Affine2d primitive = this.Get2dPrimitive();
        // Each output tile is sized from the output rectangle of the context, and ModifyMatrix
        // then adapts this tile's primitive matrix to that context.
        output2d.Initialize(tileContext.OutputRect.Width, tileContext.OutputRect.Height, input2d.PixelType);
        primitive.ModifyMatrix(tileContext);
        primitive.ExecuteSite = this.ExecuteSite;
        primitive.Execute(input2d, output2d);
        primitive.ExecuteSite = null;
      }

      /// <summary>
      /// Performs a pre-execution
      /// </summary>
      /// <param name="blockContext">Tile context</param>
      protected override void PreExecute3d(BlockContext blockContext)
      {
        base.PreExecute3d(blockContext);
        this.Get3dPrimitive().TransformTileContext(blockContext, this.useOverlap);
      }

      protected override ImageProcessingPrimitive GetPrimitive()
      {
        if (this.IsMultiDimensional)
        {
          return this.Get3dPrimitive();
        }

        return this.Get2dPrimitive();
      }

      private Affine2d Get2dPrimitive()
      {
        // A new primitive is built for each call from the stored matrix and interpolation, so
        // tile-specific changes apply to that primitive only.
        Affine2d primitive = new Affine2d();
        primitive.Interpolation = this.interpolation;
        primitive.Matrix = (double[,])this.affineMatrix.Clone();
        return primitive;
      }

      private Affine3d Get3dPrimitive()
      {
        Affine3d primitive = new Affine3d();
        primitive.Interpolation = this.interpolation;
        // The 3D primitive also receives the used third dimension, so it knows which axis is the
        // depth.
        primitive.ThirdDimension = this.UsedImageDimension;
        primitive.Matrix = (double[,])this.affineMatrix.Clone();
        return primitive;
      }
    }

    #endregion
  }
}
