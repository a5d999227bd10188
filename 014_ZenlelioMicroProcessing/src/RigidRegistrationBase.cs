/*
 * Registers each view of a subset to the view before it and records one transform per view. It
 * either hands the whole job to a nested affine registration or runs its own coarse-to-fine rigid
 * fit. In the rigid path ExecuteCore runs ExecuteImageAccessorCollection, which builds pyramids
 * for each neighbouring pair of views, walks their levels from coarse to fine, and at each level
 * calls ExecuteImageAccessorArray to refine the shared fit with NonlinearFit. MeritFunction and
 * GetGradient set the operation field and run the composer; the tile callbacks Execute2d and
 * Execute3d then build primitives through Get2dPrimitive or Get3dPrimitive and sum gradient,
 * Hessian, norm and MSE into shared fields under a lock. Transform uses the same route with an
 * affine primitive that resamples an image. Each view's result is appended to RegistrationItems as
 * a matrix, translation, rotation in degrees, scale and RMSE.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;

namespace Zenlelio.Micro.Processing
{
    using CyriTix;
    using CyriTix.Primitives;
    using Zenlelio.Micro.Processing.Numerics;
    using Zenlelio.Micro.Processing.Primitives;
    using static Zenlelio.Micro.Processing.Primitives.RegistrationHelper;
    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Utilities;
    using Zenlelio.Micro.Diagnostics;

    /// <summary>
    /// Base class from which <see cref="RigidRegistration2d"/> and <see cref="RigidRegistration3d"/> derive.
    /// </summary>
    public abstract partial class RigidRegistrationBase : DimensionSplitter
    {
        /// <summary>
        /// Size of the gradient vector and of the square Hessian that GetGradient allocates and
        /// that the registration primitives add into, whatever subset of parameters the options
        /// select.
        /// </summary>
        private const int NMaxParams = 13;
        /// <summary>
        /// Shared switch that tells Get2dPrimitive and Get3dPrimitive which primitive to build;
        /// Transform and GetGradient set it before every composer run, so the two must not run at
        /// the same time on one instance.
        /// </summary>
        private enum Operation
        {
            Transform,
            GradientHessianMerit
        }
        /// <summary>
        /// Nested registration used instead of the rigid pyramid fit when RigidOptions.Affine is
        /// set; it starts with rigid, grey-matching, fit-accumulating options and 20 outer
        /// iterations.
        /// </summary>
        private sealed class AffineRegistration : ElasticRegistrationBase
        {
            public AffineRegistration()
            {
                Options = ElasticOptions.Rigid | ElasticOptions.MatchGrey | ElasticOptions.AccumulateFit;
                OuterIterations = 20;
            }
            /// <summary>
            /// Maps the iteration count onto the base class's OuterIterations so the outer class
            /// can forward its own MaxIterations here.
            /// </summary>
            public int MaxIterations { get => OuterIterations; set => OuterIterations = value; }
            public double Epsilon { get => base.Epsilon; set => base.Epsilon = value; } // stepsize parameter (0.25..1)
        }

        /// <summary>
        /// Set only while ExecuteCore runs and cleared in its finally block; GetPyramid, Transform
        /// and GetGradient all run sub-steps and report progress through it, so they must not be
        /// called outside ExecuteCore.
        /// </summary>
        private ImageProcessingFunction.FunctionComposer composer;
        /// <summary>
        /// Pyramid builder created per rigid run in ExecuteCore and reused by GetPyramid for every
        /// view.
        /// </summary>
        private RegistrationHelper.AssemblePyramid pyramid;
        private AffineRegistration affineRegistration;
        private RigidOptions options;
        private Zenlelio.Micro.Processing.Numerics.Interpolation interpolation = Zenlelio.Micro.Processing.Numerics.Interpolation.Linear;
        /// <summary>
        /// Output of the registration, rebuilt by PreExecuteOverride and filled one item per view
        /// by AppendRegistrationItem, or replaced by the affine sub-registration's items.
        /// </summary>
        private TransformableItemsCollection registrationItems;
        private Zenlelio.Micro.Processing.Primitives.RegistrationQuality quality;
        private Operation operation;
        /// <summary>
        /// Per-run accumulators: GetGradient resets them, tile callbacks add each tile's
        /// contribution under a lock, and GetGradient then divides by norm so the sums become
        /// per-pixel averages.
        /// </summary>
        private Matrix hessian;
        private Matrix affine;
        private Vector origin;
        private Vector gradient;
        private double norm;
        private double MSE;
        private readonly object accumulateLock = new object();
        /// <summary>
        /// Current estimate shared by the whole view loop; the primitives read its Gamma,
        /// MeritFunction replaces it when a trial improves the merit, and the view loop resets or
        /// replaces it for each new view.
        /// </summary>
        private Fit fit;
        /// <summary>
        /// Set only around the first GetGradient call of a level, so only that call asks the
        /// primitives to also write the gradient image.
        /// </summary>
        private bool createGradientImage;
        /// <summary>
        /// Progress share of one sub-step, computed once per collection by GetProgressWeight and
        /// passed to every pyramid, transform and gradient run.
        /// </summary>
        private double progWeight;
        /// <summary>
        /// RAM-based cap on the number of levels to register, set as a side effect of
        /// GetPyramidLevels.
        /// </summary>
        private int maxProcessingLevel;

        /// <summary>
        /// Initializes a new instance of this class.
        /// </summary>
        protected RigidRegistrationBase() => Init();

        /// <summary>
        /// Initializes a new instance of this class.
        /// </summary>
        /// <param name="fixedRegisterDimension">The fixed dimension to register.</param>
        protected RigidRegistrationBase(ImageDimension fixedRegisterDimension)
            : base(fixedRegisterDimension) => Init();

        /// <summary>
        /// Input <see cref="IImage"/>.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public IImage Input
        {
            get => InputImages.GetItemSafe(0);
            set => InputImages.SetItemSafe(0, value);
        }

        /// <summary>
        /// Quality ranging from <see cref="Zenlelio.Micro.Processing.Primitives.RegistrationQuality.Low"/> to <see cref="Zenlelio.Micro.Processing.Primitives.RegistrationQuality.Highest"/>.
        /// </summary>
        [FunctionProperty]
        public Zenlelio.Micro.Processing.Primitives.RegistrationQuality Quality { get => quality; set => quality = value; }

        /// <summary>
        /// Items produced during registration in <see cref="PreExecute"/>.
        /// </summary>
        public TransformableItemsCollection RegistrationItems { get => registrationItems; protected set => registrationItems = value; }

        /// <summary>
        /// Sigma (pixel units) for Gaussian filter.
        /// </summary>
        public double PyramidSigma { get; set; }

        /// <summary>
        /// Filter used during pyramid decimation
        /// </summary>
        public DecimationFilter PyramidFilter { get; set; }

        /// <summary>
        /// When true, a finer level whose fit raises the match error so that the coarser result is
        /// below 85 % of it is discarded and the coarser fit is kept.
        /// </summary>
        public bool AllowLevelFallback { get; set; }

        /// <summary>Options specifying the registration.</summary>
        protected RigidOptions Options { get => options; set => options = value; }
        /// <summary>Maximum number of iterations.</summary>
        protected int MaxIterations { get => affineRegistration.MaxIterations; set => affineRegistration.MaxIterations = value; }
        
        /// <summary>Stepsize parameter.</summary>
        protected double Epsilon { get => affineRegistration.Epsilon; set => affineRegistration.Epsilon = value; } // stepsize parameter (0.25..1)

        /// <summary>Add detailed information into the message queue.</summary>
        protected bool DiagnosticInfo { get; set; }

        /// <inheritdoc/>
        public override ProgressInfo GetProgressInfo()
        {
            // Reads the field once so that ExecuteCore's finally block, which sets it to null,
            // cannot clear it between the null check and the call.
            var composer = this.composer;
            var result = base.GetProgressInfo();
            if (composer is not null) {
                result = composer.GetProgressInfo(result);
            }

            return result;
        }

        /// <summary>
        /// Initialize registration.
        /// </summary>
        protected override void PreExecuteOverride()
        {
            // Options are trimmed and checked first, so everything that follows sees 2D-safe,
            // consistent flags or an ArgumentException is thrown before any work.
            CheckOptions();

            // The base setup runs with in-place processing allowed, and the flag is cleared again
            // as soon as it returns.
            CanProcessInplace = true;
            base.PreExecuteOverride();
            CanProcessInplace = false;

            // A fresh collection per run, so items never carry over between executions.
            registrationItems = new TransformableItemsCollection();
            // The affine sub-registration receives the same input, quality and dimension settings
            // so its result covers the same views as the rigid path would.
            if ((Options & RigidOptions.Affine) == RigidOptions.Affine) {
                affineRegistration.Input = Input;
                affineRegistration.Quality = Quality;
                affineRegistration.Dimension3rd = Dimension3rd;
                affineRegistration.RegisterDimension = RegisterDimension;
                affineRegistration.UseDirtyHandling = UseDirtyHandling;
            }
        }

        /// <summary>
        /// No output images are produced by the registration fit.
        /// </summary>
        protected override ImageAccessorCollection[] GetOutputSubsetImageAccessors()
        {
            // Returning null means the framework allocates no output images; the only result is
            // RegistrationItems.
            return null;
        }

        /// <summary>
        /// Runs the registration.
        /// </summary>
        protected override void ExecuteCore()
        {
            // There might be multiple nested calls to this method. If this is a nested call, do not delete the Composer.
            if (composer is not null && composer.IsRunningCore) {
                base.ExecuteCore(); // may ne necessary if ExecuteCore on e.g. ImageProcessingFunctionNto1 detects a recall
                return;
            }
            // A new composer is created only for the outermost call; the finally block clears it
            // and the pyramid builder even when registration throws.
            composer = new ImageProcessingFunction.FunctionComposer(this);
            try {
                if ((Options & RigidOptions.Affine) == RigidOptions.Affine) {
                    // The affine path delegates the whole run with a progress weight of 1 and
                    // adopts the sub-registration's items as this function's result.
                    composer.ExecuteSubFunction(affineRegistration, 1);
                    registrationItems = affineRegistration.RegistrationItems;
                }
                else {
                    // Pyramid building is limited to half of the memory load, like the function's
                    // own MaxMemoryLoadPercentage set in Init.
                    pyramid = new RegistrationHelper.AssemblePyramid() { MaxMemoryLoadPercentage = 50 };

                    composer.ExecuteCoreFunction(0);
                }
            }
            finally {
                pyramid = null;
                composer = null;
            }
        }

        /// <summary>
        /// Registration algoritm.
        /// </summary>
        /// <param name="inputSubset">Input image accessors.</param>
        /// <param name="outputSubset">Not used.</param>
        protected override void ExecuteImageAccessorCollection(ImageAccessorCollection inputSubset, ImageAccessorCollection outputSubset)
        {
            var numViews = inputSubset.Count;

            // Also sets maxProcessingLevel and throws for fewer than two views, too small images
            // or too little RAM, so nothing below runs in those cases.
            int numPyramidLevels = GetPyramidLevels(inputSubset);
            var numRegisterLevels = numPyramidLevels;
            // Quality caps how many pyramid levels are registered, counted from the coarsest; e.g.
            // with 5 pyramid levels Low registers 2, Medium 3, High 4 and Highest all 5, before
            // the RAM cap below may lower it further.
            switch (quality) {
                case Zenlelio.Micro.Processing.Primitives.RegistrationQuality.Low:
                    numRegisterLevels = Math.Min(numPyramidLevels, 2);
                    break;
                case Zenlelio.Micro.Processing.Primitives.RegistrationQuality.Medium:
                    numRegisterLevels = Math.Min(numPyramidLevels, 3);
                    break;
                case Zenlelio.Micro.Processing.Primitives.RegistrationQuality.High:
                   numRegisterLevels = Math.Min(numPyramidLevels, 4);
                    break;
                case Zenlelio.Micro.Processing.Primitives.RegistrationQuality.Highest:
                    break;
            }
            numRegisterLevels = Math.Min(numRegisterLevels, maxProcessingLevel);
            // used for progress when looping
            progWeight = GetProgressWeight(numRegisterLevels, numViews, inputSubset[0].PixelType);
            // The first view's pyramid is the first reference; in the loop each view's pyramid
            // becomes the reference for the next view, so every view is fitted against its
            // predecessor.
            var referencePyramid = GetPyramid(inputSubset[0], numPyramidLevels, progWeight);

            // 1st image will not be registered
            SubsetBounds imageBounds = referencePyramid[Math.Max(0, numPyramidLevels - 2)].Bounds.Clone();
            if (numPyramidLevels > 1) {
                imageBounds.SizeX *= 2;
                imageBounds.SizeY *= 2;
                if (Dimension3rd != ThirdProcessingDimension.None) {
                    imageBounds.SetSize(UsedImageDimension, imageBounds.GetSize(UsedImageDimension) * 2);
                }
            }
            // The reference view gets a reset fit as its item, so the collection holds one item
            // for every view, including view 0.
            fit.Reset();
            AppendRegistrationItem(imageBounds, fit);
            var totalFit = new Fit();
            Fit fitLast = null;

            // If no translation, rotation, skew or scaling flag is set, the loop only records
            // items and advances progress without fitting.
            var useRegistration = (options & (RigidOptions.TranslationX | RigidOptions.TranslationY | RigidOptions.TranslationZ |
                                  RigidOptions.RotationX | RigidOptions.RotationY | RigidOptions.RotationZ |
                                  RigidOptions.SkewX | RigidOptions.SkewY | RigidOptions.SkewZ |
                                  RigidOptions.IsoScaling)) != 0;
            for (int view = 1; view < numViews; view++) {
                CurrentImageAccessor = inputSubset[view];
                if (ExecuteSite.CancellationPending) {
                    break;
                }

                if (DiagnosticInfo) {
                    var type = Dimension3rd == ThirdProcessingDimension.None ? "2D" : "3D";
                    var info = $"{type} registration of view C{inputSubset[view - 1].Bounds.StartC},T{inputSubset[view - 1].Bounds.StartT},V{inputSubset[view - 1].Bounds.StartV} and C{inputSubset[view].Bounds.StartC},T{inputSubset[view].Bounds.StartT},V{inputSubset[view].Bounds.StartV}";
                    LocalEventLog.Instance.Add(new Zenlelio.Micro.Diagnostics.UserInformation(UserInformationType.Info, info));
                }

                // Depth used for the initial estimate and the origin; it is 1 for 2D processing so
                // the third coordinate stays at the start.
                var nDim = Dimension3rd != ThirdProcessingDimension.None ? imageBounds.GetSize(ProcessingDimension) : 1;
                fit.SetInitalEstimate(imageBounds.SizeX, imageBounds.SizeY, nDim);

                // With FitLast the estimate starts from the inverse of the previous view's fit
                // instead of the default initial estimate.
                if ((options & RigidOptions.FitLast) != 0 && fitLast is not null) {
                    fit = Fit.GetInverseFit(fitLast);
                }

                // Brackets the pair of views being registered; the matching PostDeAllocation
                // follows after both the fit and the skip branch.
                this.PreDeAllocation(new ImageAccessor[] { inputSubset[view - 1], inputSubset[view] }, null);
                if (useRegistration) {
                    var inputPyramid = GetPyramid(inputSubset[view], numPyramidLevels, progWeight);

                    // Hook for derived classes to seed the estimate from the pyramids before the
                    // origin is moved and scaled.
                    ModifyEstimate(fit, referencePyramid, inputPyramid);

                    // Moves the rotation origin to the centre of the full-size bounds, e.g. (511 +
                    // 1 - 1)/2 for a width of 512, before the fit is scaled to the coarsest level.
                    fit.ConvertOrigin((imageBounds.SizeX - 1) / 2, (imageBounds.SizeY - 1) / 2, (nDim - 1) / 2);

                    // Fit is brought to the coarsest level's scale; with 5 levels it is divided by
                    // 16, and each pass below doubles it so level i is fitted at its own scale.
                    var downscaleFactor = Math.Pow(2f, numPyramidLevels - 1);
                    fit.Downscale(downscaleFactor);
                    for (int i = 0; i < numRegisterLevels; i++) {
                        // Kept so the level can be undone if the fallback rule below rejects the
                        // refined fit.
                        var oldFit = fit.Clone();

                        // Level 0 is the coarsest; each call refines the shared fit field on one
                        // reference/input level pair.
                        ExecuteImageAccessorArray(new ImageAccessor[] { referencePyramid[i], inputPyramid[i] }, null);

                        // Reverts when fallback is allowed and the coarser error is well below the
                        // new one (e.g. old 10, new 12.5: 10 < 10.625), or when the new MSE is
                        // exactly zero.
                        if ((AllowLevelFallback && i > 0 && (oldFit.MatchMSE < fit.MatchMSE * 0.85)) || fit.MatchMSE == 0) {
                            fit = oldFit.Clone();
                        }
                        
                        fit.Upscale(2);

                        if (LastError is not null || ExecuteSite.CancellationPending) {
                            break;
                        }
                    }

                    // catch errors thrown by parallelization of PreExecute?Dimension or Execute?Dimension
                    if (LastError is not null) {
                        DisposePyramid(inputPyramid);
                        this.PostDeAllocation(new ImageAccessor[] { inputSubset[view - 1], inputSubset[view] }, null);
                        break;
                    }

                    // Brings the fit from the level after the last registered one to full
                    // resolution; e.g. 5 pyramid levels, 3 registered: 16 / 8 after the loop gives
                    // 2, times 2^(5-3-1)=2 gives 1; with all 5 registered the factor is 0.5,
                    // undoing the final doubling.
                    downscaleFactor = Math.Pow(2f, numPyramidLevels - numRegisterLevels - 1);
                    fit.Upscale(downscaleFactor);

                    // dispose image pyramid
                    DisposePyramid(referencePyramid);
                    referencePyramid = inputPyramid;
                }
                else { // increase progress when skipping registration section
                    // Credits the progress that the skipped levels would have reported, so the bar
                    // still reaches its end.
                    composer.IncrementProgress(progWeight * numRegisterLevels);
                }

                this.PostDeAllocation(new ImageAccessor[] { inputSubset[view - 1], inputSubset[view] }, null);

                // A fit whose transformed data no longer overlaps is logged with the view's key
                // and reset, so a failed view still gets an item.
                if (!fit.CheckDataIntersection()) {
                    var key = TransformableItemsCollection.GetTransformableItemKey(((ImageDocument)InputImages[0]).Bounds, inputSubset[view].Bounds, UsedImageDimension, RegisterDimension) + view;
                    var info = $"The data in {key} failed to register!";
                    LocalEventLog.Instance.Add(new Zenlelio.Micro.Diagnostics.UserInformation(UserInformationType.Info, info));
                    fit.Reset();
                }
                // With AccumulateFit each view's item is its fit combined with all earlier fits,
                // while the error reported is that of the current pair only.
                if ((options & RigidOptions.AccumulateFit) != 0) {
                    if (view == 1) {
                        totalFit = fit.Clone();
                    }
                    else { // apply total fit on fit
                        totalFit = Fit.GetCombinedFit(fit, totalFit);
                        totalFit.MatchMSE = fit.MatchMSE;
                    }
                    totalFit.DebugPrint();
                    AppendRegistrationItem(inputSubset[view].Bounds, totalFit);
                }
                else {
                    AppendRegistrationItem(inputSubset[view].Bounds, fit);
                }
                // Stored after the intersection check, so the next view's FitLast estimate starts
                // from a reset fit if this one failed.
                if ((options & RigidOptions.FitLast) != 0) {
                    fitLast = fit.Clone();
                }

                CurrentImageAccessor = null;

                if (DiagnosticInfo) {
                    var info = $"Registration RMSE: {Math.Sqrt(fit.MatchMSE):f2} [gv/pixel]";
                    LocalEventLog.Instance.Add(new Zenlelio.Micro.Diagnostics.UserInformation(UserInformationType.Info, info));
                }
            }
            // Disposes whichever pyramid was the last reference, including the first one when no
            // view was fitted.
            DisposePyramid(referencePyramid);
        }

        /// <summary>
        /// Nelder-Mead simplex optimization.
        /// </summary>
        /// <remarks>
        /// Despite it being a simplex method it uses <see cref="NonlinearFit"/> to calculate the gradient and Hessian based upon the 2Dn+1
        /// perturbations by the exponential cost image merit function. The simplex is implicitly introduced through the quadratic nature of the
        /// Hessian.
        /// </remarks>
        protected override void ExecuteImageAccessorArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            // Collects only the temporary images created here so the finally block disposes them
            // and never the caller's pyramid levels.
            var imagesToDispose = new List<ImageAccessor>();
            var inputImage = inputImageAccessorArray[0];
            var tempImage = inputImageAccessorArray[1];
           
            // convert to grey if necessary
            var sb = tempImage.Bounds.Clone();

            try {
                // create 2 temporary images if pixeltype is ColorBGR so that
                // inputImage pixeltype become grey images
                ImageAccessor tempImageColor;
                // Colour input is converted to single-channel floats because the merit primitives
                // work on grey values; each conversion uses one progress step, matching the 2
                // extra steps GetProgressWeight adds for colour.
                if (PixelHelper.GetIsColor(tempImage.PixelType)) {
                    tempImageColor = ImageAccessor.CreateStandaloneInstance(sb, PixelType.Gray32Float);
                    var convertToGray = new ChangePixelType {
                        Input = tempImage,
                        Output = tempImageColor,
                        PixelType = PixelType.Gray32Float
                    };
                    composer.ExecuteSubFunction(convertToGray, progWeight);
                    tempImage = tempImageColor;
                    imagesToDispose.Add(tempImageColor);
                }
                ImageAccessor inputImageColor;
                if (PixelHelper.GetIsColor(inputImage.PixelType)) {
                    inputImageColor = ImageAccessor.CreateStandaloneInstance(sb, PixelType.Gray32Float);
                    var convertToGray = new ChangePixelType {
                        Input = inputImage,
                        Output = inputImageColor,
                        PixelType = PixelType.Gray32Float
                    };
                    composer.ExecuteSubFunction(convertToGray, progWeight);
                    inputImage = inputImageColor;
                    imagesToDispose.Add(inputImageColor);
                }

                ImageAccessor validImage;
                ImageAccessor validTempImage;
                // Four images means the caller supplied validity masks; otherwise masks filled
                // with 1 mark every pixel as valid.
                if (inputImageAccessorArray.Length == 4) // if there are 4 images then valid images have been passed in
                {
                    validTempImage = inputImageAccessorArray[2];
                    validImage = inputImageAccessorArray[3];
                    // if there are only 2 images then create images filled with 1 (all parts of image are valid)
                }
                else {
                    validTempImage = ImageAccessor.CreateStandaloneInstance(inputImage.Bounds, PixelType.Gray8);
                    validImage = ImageAccessor.CreateStandaloneInstance(tempImage.Bounds, PixelType.Gray8);
                    validImage.Fill(1);
                    validTempImage.Fill(1);
                    imagesToDispose.Add(validImage);
                    imagesToDispose.Add(validTempImage);
                }

                // Rotation or scaling fits first derive Euler angles and a skew estimate from the
                // current fit.
                if ((options & (RigidOptions.RotationX | RigidOptions.RotationY | RigidOptions.RotationZ | RigidOptions.IsoScaling)) != 0) {
                    // determine skew initial estimate
                    fit.EulerRotation();
                    fit.InitializeSkew();
                }

                // Picks which of the parameters NonlinearFit may vary, based on the option flags.
                var parameters = RegistrationHelper.GetOperationParameters(options);

                // note that first argument transformed image, second reference
                // parameters in operator are preset and already partially adjusted
                // transformation is inverse: 2b from template 1

                Vector gradientOfMerit;
                Matrix hessianOfMerit;

                // The image is resampled with linear interpolation but its mask with nearest
                // neighbour, so the mask keeps only its original 0/1 values.
                using (var transTempImage = Transform(inputImage, fit, Zenlelio.Micro.Processing.Numerics.Interpolation.Linear, true, progWeight))
                using (var transValidTempImage = Transform(validTempImage, fit, Zenlelio.Micro.Processing.Numerics.Interpolation.NearestNeighbour, true, progWeight))
                using (var gradient = GetGradient(fit, new ImageAccessor[] { tempImage, transTempImage, validImage, transValidTempImage }, out gradientOfMerit, out hessianOfMerit, progWeight)) {
                    // Using chi-square per pixel due to different sized registration containers
                    var chiSquaredPerPixel = MSE * Math.Exp(2 * fit.Gamma) / Math.Abs(fit.Skew.Determinant());
                    var nlFit = new NonlinearFit(chiSquaredPerPixel) {
                        SelectedParameters = parameters,
                        Functional = (NonlinearFit.MeritFunctionDelegate)MeritFunction
                    };
                    // The order of the trailing images is a contract with MeritFunction, which
                    // reads list[1] and list[3] as the images to resample and list[0], list[2] and
                    // list[4] as passed on unchanged.
                    nlFit.FindFit(gradientOfMerit, hessianOfMerit, tempImage, inputImage, validImage, validTempImage, gradient);

                    var nlFitString = nlFit.ToString();
                    // On early convergence the iteration count is parsed from the status text:
                    // Substring(15) skips "Converged with ", and TrimEnd drops trailing characters
                    // from the set of " iterations", leaving the digits.
                    if (nlFitString.StartsWith("Converged with ")) {
                        var iterations = int.Parse(nlFitString.Substring(15).TrimEnd(" iterations".ToCharArray()));
                        // Each unused iteration is credited with the 3 steps GetProgressWeight
                        // budgeted for it, so progress stays consistent with the precomputed
                        // weight.
                        composer.IncrementProgress((nlFit.Iterations - iterations) * 3 * progWeight);
                    }
                }
            }
            finally { 
                // cannot return output yet (!), but delete only retained image
                imagesToDispose.DisposeAll();
                imagesToDispose.Clear();
            }
        }

        /// <summary>
        /// Nothing to prepare here; the affine primitives size each output tile themselves in
        /// Execute2d and Execute3d.
        /// </summary>
        protected override void InitializeOutputImageOverride(object referenceImage, object outputImage)
        {
        }

        /// <summary>
        /// Gets the primitive for the current operation.
        /// </summary>
        protected override ImageProcessingPrimitive GetPrimitive()
        {
            // Volumes use the 3D primitive; the choice between transform and merit is made by the
            // operation field inside both builders.
            if (IsMultiDimensional) {
                return Get3dPrimitive();
            }

            return Get2dPrimitive();
        }

        /// <summary>
        /// Get number of pyramid levels
        /// </summary>
        /// <returns>Number of pyramid levels</returns>
        protected virtual int GetPyramidLevels(ImageAccessorCollection inputSubset)
        {
            int numViews = inputSubset.Count;
            // Registration needs at least the reference and one more view.
            if (numViews < 2) {
                throw new ImageProcessingInputException(
                    Name,
                    Localizer.Instance.GetString("Registration_InsufficientEntities", "Insufficient registerable entities"),
                    null);
            }

            // The helper returns two counts: the first is the most levels that fit into RAM, the
            // second is the number of pyramid levels, which is zero for images too small to
            // register.
            int[] result = RegistrationHelper.GetMaxLevelGivenRam(inputSubset[0].Bounds, ProcessingDimension);

            if (result[1] == 0) {
                throw new ImageProcessingInputException(
                    Name,
                    Localizer.Instance.GetString("Registration_ImageTooSmall", "Image must be larger than 10 in any registerable dimension!"),
                    null);
            }

            // Stored before the RAM check so ExecuteImageAccessorCollection can cap the registered
            // levels by it.
            maxProcessingLevel = result[0];

            if (result[0] == 0) {
                throw new ImageProcessingInputException(
                    Name,
                    Localizer.Instance.GetString("Registration_NotEnoughRam", "There is not enough RAM available to perform registration."),
                    null);
            }

            return result[1];
        }

        /// <summary>
        /// Can be overridden by descendant classes to modify fit estimate.
        /// </summary>
        /// <param name="fit">Estimate to be modified.</param>
        /// <param name="referencePyramid">Reference image selected for registration.</param>
        /// <param name="inputPyramid">Input image selected for registration.</param>
        protected virtual void ModifyEstimate(Fit fit, ImageAccessorCollection referencePyramid, ImageAccessorCollection inputPyramid)
        {
        }

        /// <summary>
        /// Override Execute2d for enumerable registration.
        /// </summary>
        protected override void PreExecute2d(TileContext tileContext)
        {
            base.PreExecute2d(tileContext);

            // Only the transform operation yields an Affine2d; it rewrites the tile context, with
            // full precision only at Highest quality.
            var p = Get2dPrimitive();
            if (p is Affine2d) {
                var fullPrecision = quality == RegistrationQuality.Highest;
                (p as Affine2d).TransformTileContext(tileContext, fullPrecision);
            }
        }

        /// <summary>
        /// Calls the <see cref="ImageProcessingPrimitive2d.Execute(Image2d)"/> method with corresponding input image and output image.
        /// </summary>
        /// <param name="inputs2d">The input image.</param>
        /// <param name="outputs2d">The output image.</param>
        /// <param name="tileContext">The tile context specifying the processing tile.</param>
        /// <remarks>Derived classes override this method to perform processing. This method is called by
        /// <see cref="ImageProcessingFunction{TIn,TOut}.ExecuteCore"/> and might be executed in parallel.</remarks>
        protected override void Execute2d(Image2d[] inputs2d, Image2d[] outputs2d, TileContext tileContext)
        {
            // A fresh primitive is built for each tile from the operation field, so per-tile state
            // stays separate and results are combined only through the locked fields below.
            var p = Get2dPrimitive();
            if (p is ImageProcessingPrimitive2d1In1Out) {
                if (p is Affine2d) {
                    // The output tile is sized to the tile's output rectangle, and the matrix is
                    // adjusted to that tile before resampling.
                    outputs2d[0].Initialize(tileContext.OutputRect.Width, tileContext.OutputRect.Height, inputs2d[0].PixelType);
                    (p as Affine2d).ModifyMatrix(tileContext);
                }
                var primitive2d1In1Out = p as ImageProcessingPrimitive2d1In1Out;
                // The execute site is attached only for the duration of the call and detached
                // afterwards.
                primitive2d1In1Out.ExecuteSite = ExecuteSite;
                primitive2d1In1Out.Execute(inputs2d[0], outputs2d[0]);
                primitive2d1In1Out.ExecuteSite = null;
                return;
            }

            if (p is ImageProcessingPrimitive2d) {
                if (p is Registration2d) {
                    (p as Registration2d).TileContext = tileContext;
                }
                var primitive2d = p as ImageProcessingPrimitive2d;
                primitive2d.ExecuteSite = ExecuteSite;
                primitive2d.Execute(inputs2d, outputs2d);
                primitive2d.ExecuteSite = null;
                if (p is Registration2d) {
                    var done = p as Registration2d;
                    // Tiles may run in parallel, so the sums into norm, gradient, MSE and Hessian
                    // are serialised; a tile without a Hessian adds only to the other sums.
                    lock (accumulateLock) {
                        norm += done.Norm;
                        gradient += done.Gradient;
                        MSE += done.ChiSquared;
                        if (done.Hessian is not null) {
                            this.hessian += done.Hessian;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Override Execute3d for enumerable registration.
        /// </summary>
        protected override void PreExecute3d(BlockContext blockContext)
        {
            base.PreExecute3d(blockContext);

            var p = Get3dPrimitive();
            // Same as PreExecute2d for blocks: only the transform operation builds an Affine3d
            // that rewrites the block context.
            if (p is Affine3d) {
                var fullPrecision = quality == RegistrationQuality.Highest;
                (p as Affine3d).TransformTileContext(blockContext, fullPrecision);
            }
        }

        /// <summary>
        /// Calls the <see cref="ImageProcessingPrimitive3d.Execute(Image3d)"/> method with corresponding input image and output image.
        /// </summary>
        /// <param name="inputs3d">The input image.</param>
        /// <param name="outputs3d">The output image.</param>
        /// <param name="blockContext">The block context specifying the processing block.</param>
        /// <remarks>Derived classes override this method to perform processing. This method is called by 
        /// <see cref="ImageProcessingFunction{TIn,TOut}.ExecuteCore"/> and might be executed in parallel.</remarks>
        protected override void Execute3d(Image3d[] inputs3d, Image3d[] outputs3d, BlockContext blockContext)
        {
            var p = Get3dPrimitive();
            if (p is ImageProcessingPrimitive3d1In1Out) {
                if (p is Affine3d) {
                    // The output block is sized to the block's output box with no border before
                    // the affine matrix is adjusted to it.
                    outputs3d[0].Initialize(blockContext.OutputBox.Width, blockContext.OutputBox.Height, blockContext.OutputBox.Depth, inputs3d[0].PixelType, Image3dBorder.Empty);
                    (p as Affine3d).ModifyMatrix(blockContext);
                }
                var primitive3d1In1Out = p as ImageProcessingPrimitive3d1In1Out;
                primitive3d1In1Out.ExecuteSite = ExecuteSite;
                primitive3d1In1Out.Execute(inputs3d[0], outputs3d[0]);
                primitive3d1In1Out.ExecuteSite = null;
                return;
            }

            if (p is ImageProcessingPrimitive3d) {
                if (p is Registration3d) {
                    (p as Registration3d).BlockContext = blockContext;
                }
                var primitive3d = p as ImageProcessingPrimitive3d;
                primitive3d.ExecuteSite = ExecuteSite;
                primitive3d.Execute(inputs3d, outputs3d);
                primitive3d.ExecuteSite = null;
                if (p is Registration3d) {
                    var done = p as Registration3d;
                    // Same accumulation as in Execute2d, serialised because blocks may run in
                    // parallel.
                    lock (accumulateLock) {
                        norm += done.Norm;
                        gradient += done.Gradient;
                        MSE += done.ChiSquared;
                        if (done.Hessian is not null) {
                            this.hessian += done.Hessian;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Perform affine transformation of image
        /// </summary>
        /// <param name="image">Input image</param>
        /// <param name="fit">Registration parameters</param>
        /// <param name="interpolation">Nearest neighbor or linear interpolation</param>
        /// <param name="isInverse">Typically is true, i.e. transform specified image to reference image</param>
        /// <returns>Transformed image</returns>
        protected ImageAccessor Transform(ImageAccessor image, Fit fit, Zenlelio.Micro.Processing.Numerics.Interpolation interpolation, bool isInverse, double progressWeight)
        {
            // The result has the input's bounds and pixel type, so transformed images line up with
            // their sources for the merit computation.
            var transformedImage = ImageAccessor.CreateStandaloneInstance(image.Bounds, image.PixelType);

            Transform(image, transformedImage, fit, interpolation, isInverse, progressWeight);

            transformedImage.SetContainerImageReference(image.Container); // that's required for correct disposal only
            return transformedImage;
        }

        /// <summary>
        /// Perform affine transformation of an image.
        /// </summary>
        /// <param name="image">Input image.</param>
        /// <param name="output">Transformed output image.</param>
        /// <param name="fit">Contains the affine transformation parameters.</param>
        /// <param name="interpolation">Nearest neighbor or linear interpolation.</param>
        /// <param name="isInverse">Typically false, i.e. transform image to reference image.</param>
        /// <param name="progressWeight">Overall progress weight of this affine transformation.</param>
        private void Transform(ImageAccessor image, ImageAccessor output, Fit fit, Zenlelio.Micro.Processing.Numerics.Interpolation interpolation, bool isInverse, double progressWeight)
        {
            // Interpolation and matrix are handed to the primitive builders through fields, so
            // they must be set before the composer runs.
            this.interpolation = interpolation;
            var t = fit.Clone();
            if (isInverse) {
                // Inverse mode applies the inverse of the fit, which is how callers map the moving
                // image onto the reference.
                t = Fit.GetInverseFit(fit);
            }
            affine = t.GetTransformMatrix(true);
            // Transform and gradient runs use different tiling modes, so each sets its own before
            // calling the composer.
            TileMode = Image2dTileMode.Skip;
            BlockMode = Image3dTileMode.Skip;
            operation = Operation.Transform;
            if (image.Bounds.Dimensionality == 2) {
                composer.ExecuteImageAccessor2dArray(new ImageAccessor[] { image }, new ImageAccessor[] { output }, progressWeight);
            }
            else {
                composer.ExecuteImageAccessor3dArray(new ImageAccessor[] { image }, new ImageAccessor[] { output }, progressWeight);
            }
            // Cleared afterwards so a stale matrix is not kept between runs.
            affine = null;
        }

        /// <summary>
        /// Gradient and Hessian creator
        /// </summary>
        private double MeritFunction(Vector trial, NonlinearFit fitObj, params object[] list)
        {
            // Turns the trial step into a candidate fit; a null result means no usable candidate
            // and the step is rejected.
            var fitEstimate = RegistrationHelper.GetFitEstimate(fit, trial, fitObj.Gradient, fitObj.Hessian, options, fitObj.Epsilon, fitObj.Lambda);
            if (fitEstimate is not null) {
                var fitTry = (Fit)fitEstimate;
                // computations must be done on non scaled images, i.e. on mesg and oldts, using different images could be performance issue
                var sourceImage = (ImageAccessor)list[1];
                var sourceImage1 = (ImageAccessor)list[3];
                // The trial fit is applied to the same image and mask that
                // ExecuteImageAccessorArray resampled, again linear for the image and nearest
                // neighbour for the mask.
                using (var transformedImage = Transform(sourceImage, fitTry, Zenlelio.Micro.Processing.Numerics.Interpolation.Linear, true, progWeight))
                using (var transformedImage1 = Transform(sourceImage1, fitTry, Zenlelio.Micro.Processing.Numerics.Interpolation.NearestNeighbour, true, progWeight)) {
                    var imagesToDispose = new ImageAccessor[] { (ImageAccessor)list[0], transformedImage,
                        (ImageAccessor)list[2], transformedImage1,(ImageAccessor)list[4]
                    };
                    // Gradient-only pass: it recomputes the normalised gradient and MSE for the
                    // trial without the Hessian or the gradient image.
                    var gradientTry = GetGradient(fitTry, imagesToDispose, progWeight);
                    var chiSquaredPrevious = MSE;
                    // Using chi-square per pixel due to different sized registration containers
                    var chiSquaredPerPixel = MSE * Math.Exp(2 * fitTry.Gamma) / Math.Abs(fitTry.Skew.Determinant());

                    // The trial is accepted only when its per-pixel chi-squared beats the fit
                    // object's current value; the fit object's gradient is then overwritten in
                    // place and the shared fit replaced.
                    if (chiSquaredPerPixel < fitObj.ChiSquared) {
                        for (int i = 0; i < fitObj.Gradient.Length; i++) {
                            if (double.IsNaN(gradientTry[i])) {
                                // A NaN component rejects the trial; the negative value is the
                                // same rejection signal used when no estimate is produced.
                                return -fitObj.ChiSquared;
                            }
                            fitObj.Gradient[i] = gradientTry[i];
                        }
                        fit = fitTry.Clone();
                    }
                    // MatchMSE is set in either case and later drives the level fallback and the
                    // RMSE in the items.
                    fit.MatchMSE = chiSquaredPrevious;
                    return chiSquaredPerPixel;
                }
            }

            return -fitObj.ChiSquared;
        }

        /// <summary>
        /// Computes gradient and Hessian and returns the gradient image.
        /// </summary>
        private ImageAccessor GetGradient(Fit fitTry, ImageAccessor[] images, out Vector gradient, out Matrix hessian, double progressWeight)
        {
            // A three-channel float image receives the per-pixel gradients when
            // createGradientImage is set.
            var gradientImage = ImageAccessor.CreateStandaloneInstance(images[0].Bounds, PixelType.Bgr96Float);

            // gradient operation
            operation = Operation.GradientHessianMerit;
            TileMode = Image2dTileMode.CalculateComplete;
            BlockMode = Image3dTileMode.CalculateComplete;
            // Both the out parameter and the field get a fresh 13x13 matrix; only the field is
            // summed into by the tiles, and the out value is replaced by a copy at the end.
            hessian = new Matrix(NMaxParams, NMaxParams);
            this.hessian = new Matrix(NMaxParams, NMaxParams);
            this.gradient = new Vector(NMaxParams);
            norm = MSE = 0f;
            // The primitives read the origin through a field, so a copy of the trial's origin is
            // stored before running.
            origin = fitTry.Origin.Clone();
            createGradientImage = true;
            if (images[0].Bounds.Dimensionality == 2) {
                composer.ExecuteImageAccessor2dArray(images, new ImageAccessor[] { gradientImage }, progressWeight);
            }
            else {
                composer.ExecuteImageAccessor3dArray(images, new ImageAccessor[] { gradientImage }, progressWeight);
            }
            createGradientImage = false;

            // Divides by the accumulated norm to get averages and fills the lower triangle of the
            // Hessian from the upper one, e.g. [2,5] is divided and copied to [5,2]; if norm stays
            // zero the raw sums are returned unchanged.
            if (norm != 0f) {
                for (int i = 0; i < NMaxParams; i++) {
                    for (int j = 0; j < i; j++) {
                        this.hessian[j, i] /= norm;
                        this.hessian[i, j] = this.hessian[j, i];
                    }
                    this.hessian[i, i] /= norm;
                    this.gradient[i] /= norm;
                } // for loop 2
                MSE /= norm;
            } // if norm null
            // Copies are returned so later runs, which reset the fields, cannot change the
            // caller's values.
            gradient = this.gradient.Clone();
            hessian = this.hessian.Clone();
            return gradientImage;
        }

        /// <summary>
        /// Shhhh, we're just computing gradient here
        /// </summary>
        private Vector GetGradient(Fit fitTry, ImageAccessor[] images, double progressWeight)
        {
            operation = Operation.GradientHessianMerit;
            TileMode = Image2dTileMode.CalculateComplete;
            BlockMode = Image3dTileMode.CalculateComplete;
            // Same setup as the full overload but the Hessian is left untouched and no gradient
            // image is produced, which keeps each optimiser trial cheaper.
            this.gradient = new Vector(NMaxParams);
            norm = MSE = 0f;
            origin = fitTry.Origin.Clone();

            if (images[0].Bounds.Dimensionality == 2) {
                composer.ExecuteImageAccessor2dArray(images, null, progressWeight);
            }
            else {
                composer.ExecuteImageAccessor3dArray(images, null, progressWeight);
            }
            // Normalises the gradient and MSE by the norm as in the full overload; a zero norm
            // leaves the sums as they are.
            if (norm != 0f) {
                for (int i = 0; i < NMaxParams; i++) {
                    this.gradient[i] /= norm;
                } // for loop 2
                MSE /= norm;
            } // if norm null
            gradient = this.gradient.Clone();
            return gradient;
        }

        private void AppendRegistrationItem(SubsetBounds subsetBounds, Fit fit)
        {
            // The key is derived from the full input bounds and this view's bounds, so each view
            // gets its own entry.
            var key = TransformableItemsCollection.GetTransformableItemKey(((ImageDocument)InputImages[0]).Bounds, subsetBounds, UsedImageDimension, RegisterDimension);

            // 2D keeps only the Z rotation; angles are converted from radians to degrees, e.g. π/2
            // becomes 90.
            var fitRotations = subsetBounds.Dimensionality == 2 ? new Vector(fit.RotZ) : new Vector(fit.RotX, fit.RotY, fit.RotZ);
            fitRotations *= 180.0 / Math.PI;

            // active parameters
            var fitTranslation = subsetBounds.Dimensionality == 2 ? new Vector(fit.Translation[0], fit.Translation[1]) : new Vector(fit.Translation);

            // Lambda is stored as exp(Lambda), so a value of 0 is recorded as a scale of 1.
            var fitLambda = new Vector(Math.Exp(fit.Lambda));

            // The error is stored as RMSE, the square root of the fit's MatchMSE.
            registrationItems.AppendRegistration(key, fit.GetTransformMatrix(true), fitTranslation, fitRotations, fitLambda, Math.Sqrt(fit.MatchMSE));
        }

        private void CheckOptions()
        {
            // For 2D processing every flag that needs a third axis is removed rather than
            // rejected.
            if (Dimension3rd == ThirdProcessingDimension.None) {
                options &= ~RigidOptions.RotationX;
                options &= ~RigidOptions.RotationY;
                options &= ~RigidOptions.TranslationZ;
                options &= ~RigidOptions.SkewZ;
            }
            // Skew can be combined with neither isotropic scaling nor rotation; either mix throws
            // before any work.
            if ((options & RigidOptions.Skew) != 0 && (options & RigidOptions.IsoScaling) != 0) {
                throw new ArgumentException("Inconsistent parameters: (x,y,z)Skew and isoScaling");
            }
            if ((options & RigidOptions.Skew) != 0 && (options & RigidOptions.Rotation) != 0) {
                throw new ArgumentException("Inconsistent parameters: (x,y,z)Rot and (x,y,z)Skew");
            }
        }

        private ImageProcessingPrimitive Get2dPrimitive()
        {
            switch (this.operation) {
                case Operation.GradientHessianMerit:
                    // Each merit primitive gets the current origin, exp(Gamma) of the shared fit
                    // and whether to write gradients.
                    var primitive = new Registration2d() {
                        Origin = origin,
                        ExpGamma = Math.Exp(fit.Gamma),
                        CreateGradients = createGradientImage
                    };

                    // Skew options select the skew merit, rotation or scaling options the rotation
                    // merit, and translation-only fits also fall back to the skew merit.
                    if ((options & RigidOptions.Skew) != 0) {
                        primitive.MeritKind = EvaluationKind.Skew;
                    }
                    else if ((options & (RigidOptions.RotationX | RigidOptions.RotationY | RigidOptions.RotationZ | RigidOptions.IsoScaling)) != 0) {
                        primitive.MeritKind = EvaluationKind.Rotation;
                    }
                    else {
                        primitive.MeritKind = EvaluationKind.Skew;
                    }
                    return primitive;

                case Operation.Transform:
                    return new Affine2d {
                        Interpolation = interpolation,
                        Matrix = (double[,])(affine.Clone())
                    };
                default:
                    throw new NotSupportedException();
            }
        }

        private ImageProcessingPrimitive Get3dPrimitive()
        {
            switch (this.operation) {
                case Operation.GradientHessianMerit:
                    // Same set-up as Get2dPrimitive for volumes.
                    var primitive = new Registration3d() {
                        Origin = origin,
                        ExpGamma = Math.Exp(fit.Gamma),
                        CreateGradients = createGradientImage
                    };

                    if ((options & RigidOptions.Skew) != 0) {
                        primitive.MeritKind = EvaluationKind.Skew;
                    }
                    else if ((options & (RigidOptions.RotationX | RigidOptions.RotationY | RigidOptions.RotationZ | RigidOptions.IsoScaling)) != 0) {
                        primitive.MeritKind = EvaluationKind.Rotation;
                    }
                    else {
                        primitive.MeritKind = EvaluationKind.Skew;
                    }
                    return primitive;

                case Operation.Transform:
                    // In addition to the 2D settings, the volume transform is told which dimension
                    // serves as the third axis.
                    return new Affine3d {
                        Interpolation = interpolation,
                        ThirdDimension = UsedImageDimension,
                        Matrix = (double[,])(affine.Clone())
                    };

                default:
                    throw new NotSupportedException();
            }
        }


        private void Init()
        {
            MaxMemoryLoadPercentage = 50; // because it consumes 2x more than image size(5/10/2)
            PyramidSigma = 3;
            PyramidFilter = DecimationFilter.GaussianIir;
            affineRegistration = new AffineRegistration();
            // The affine sub-registration shares this function's execute site, so it uses the same
            // execution context when it runs as a sub-function.
            affineRegistration.ConnectExecuteSiteTo(this);
            quality = Zenlelio.Micro.Processing.Primitives.RegistrationQuality.Medium;
            fit = new Fit(); // required for initial estimate
            Metadata.Add(
                new FunctionPropertyMetadata("Quality",
                    MetadataListItemCollection.ForEnum(typeof(Zenlelio.Micro.Processing.Primitives.RegistrationQuality), "RegistrationQuality"),
                    Zenlelio.Micro.Processing.Primitives.RegistrationQuality.Medium,
                    ShowAllMode.ShowAlways));
            // Dimension3rd is kept out of the listed properties, while Quality is published with
            // Medium as its default.
            Metadata["Dimension3rd"].ShowAll = ShowAllMode.ShowNever;
        }

        private ImageAccessorCollection GetPyramid(ImageAccessor image, int numLevels, double progWeight)
        {
            // The single builder is reconfigured for each call; no centring or power-of-two
            // padding is used, so levels keep the image's own size ratios.
            pyramid.Input = image;
            pyramid.Levels = numLevels;
            pyramid.Dimension3rd = Dimension3rd;
            pyramid.CenterTiles = false;
            pyramid.PadPower2 = false;
            pyramid.Sigma = PyramidSigma;
            pyramid.DecimationFilter = PyramidFilter;
            composer.ExecuteSubFunction(pyramid, progWeight);
            // The caller owns the returned levels and releases them through DisposePyramid.
            return pyramid.Output;
        }

        /// <summary>
        /// Calculate progress for a single register subset
        /// </summary>
        /// <returns>Decrement value for composer.UpdateProgress</returns>
        private double GetProgressWeight(int registerLevels, int viewCount, PixelType pixelType)
        {
            // The default iteration limit of NonlinearFit sets the budget, matching the 3 steps
            // per unused iteration credited in ExecuteImageAccessorArray.
            int maxRegisterIterations = new NonlinearFit().Iterations;
            int PixelTypeCorrection = PixelHelper.GetIsColor(pixelType) ? 2 : 0;
            // Per registered level: 2 grey conversions for colour data, the 2 transforms and the
            // gradient run before the fit, and 3 steps for every iteration.
            int stepsPerIteration = PixelTypeCorrection + 3 + (3 * maxRegisterIterations);
            int overallViewDifference = SubSetCount * (viewCount - 1);
            int overallStepsCount = overallViewDifference * registerLevels;
            int subsetCalculations = SubSetCount;
            int viewCalculations = overallViewDifference;

            // E.g. one subset, 3 grey views, 2 levels and 10 iterations: 33 steps per level, 4
            // level runs, plus 2 view pyramids and 1 reference pyramid gives 1/135.
            return 1d / (viewCalculations + subsetCalculations + (stepsPerIteration * overallStepsCount));
        }
    }
}
