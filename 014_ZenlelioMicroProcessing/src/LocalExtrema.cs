/*
 * Finds local grey-level minima or maxima in 2D tiles or 3D blocks by running a freshly built
 * primitive on each piece, and when position lists are requested it collects the points of every
 * view into a shared buffer under a lock. ExecuteImageAccessor2dArray handles one view at a time
 * in a fixed order: ResetCurrentLocations clears the buffer and seeds dml, the base class runs the
 * tiles, and SetCurrentLocations may add the mediated discrete point before storing the view's
 * array and bounds. Those arrays and bounds go into extremaLocations and locationBounds at
 * matching indices. Static helpers run the whole function on one image and then threshold each
 * view's array, either by a fixed fraction of its maximum intensity or by a fraction chosen with a
 * Hooke optimizer to approach a target count.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Processing.DataStructures;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// This function enables to find local grey level minima or maxima with
    /// subpixel resolution using an analytic expression of a second degree
    /// polynomial of order two inside a 3x3 or 3x3x3 area.
    /// </summary>
    [Function("LocalExtrema", "This function enables to find local grey level minima or maxima with" +
            "subpixel resolution using an analytic expression of a second degree" +
            "polynomial of order two inside a 3x3 or 3x3x3 area.")]
    public partial class LocalExtrema : MultiDimensionalIPFunction, ITileMemoryOptimizer
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the LocalExtrema class.
        /// </summary>
        public LocalExtrema() :
            base()
        {
            // Create primitive before any properties are filled
            var prim = new LocalExtrema2d();

            // Each property is registered with metadata before its default is read back further
            // down, so the UI and a new instance start from the same values.
            Metadata.Add(new FunctionPropertyMetadata("DetectMinima"));
            Metadata.Add(new FunctionPropertyMetadata("SmoothingPrior",
                MetadataListItemCollection.ForEnum(typeof(SmoothingPrior)), SmoothingPrior.DifferenceOfGaussians));
            // The range is on the log10 scale, so the default 0 becomes a curvature of 1 once the
            // LogCurvature setter runs.
            Metadata.Add(new FunctionPropertyMetadata("LogCurvature", new RangeMetadata(-5.0, 3.0, 0.1), 0));
            // The defaults for Sigma and DeltaSigma come from the primitive created above, which
            // is why it must exist before these entries are added.
            Metadata.Add(new FunctionPropertyMetadata("Sigma", new RangeMetadata(0.45, 10.0, 0.01, 0.1), prim.Sigma));
            Metadata.Add(new FunctionPropertyMetadata("DeltaSigma", new RangeMetadata(-2.0, 2.0, 0.01, 0.1), prim.DeltaSigma));

            // These collections are created only here; later runs clear them in place, so a list
            // obtained from ExtremaLocations is emptied by the next execution of the same
            // instance.
            this.viewExtremaLocations = new ArrayContainer<Vector>();
            this.extremaLocations = new List<Vector[]>();
            this.locationBounds = new List<SubsetBounds>();

            // Assigning through the properties keeps curvature in step with LogCurvature, because
            // that setter stores 10 to the power of the value.
            this.Sigma = Metadata["Sigma"].GetDefaultValue<double>();
            this.DeltaSigma = Metadata["DeltaSigma"].GetDefaultValue<double>();
            this.LogCurvature = Metadata["LogCurvature"].GetDefaultValue<double>();
            this.SmoothingPrior = Metadata["SmoothingPrior"].GetDefaultValue<SmoothingPrior>();
            // UpdateMetadata reads SmoothingPrior to set visibilities, so it has to run after the
            // prior is assigned.
            this.UpdateMetadata();

            this.MaxThreadCount = Environment.ProcessorCount;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the input image.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
        public IImage Input
        {
            // The single input is slot 0 of InputImages; the Output property below uses slot 0 of
            // OutputImages in the same way.
            get { return this.InputImages.GetItemSafe(0); }
            set { this.InputImages.SetItemSafe(0, value); }
        }

        /// <summary>
        /// Gets the output image.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.PrimaryOutputImage)]
        public IImage Output
        {
            get { return this.OutputImages.GetItemSafe(0); }
            set { this.OutputImages.SetItemSafe(0, value); }
        }

        /// <summary>
        /// Gets or sets if the extrema should be minima. If true, the
        /// function searches for minima otherwise maxima.
        /// </summary>
        [FunctionProperty]
        public bool DetectMinima { get; set; }

        /// <summary>
        /// Gets or sets the type of smoothing applied to the input image.
        /// </summary>
        [FunctionProperty]
        public SmoothingPrior SmoothingPrior { get; set; }

        /// <summary>
        /// Minimal curvature of the fitted function, i.e. local grey level
        /// variation to accept an extremum or a minimum.
        /// </summary>
        [FunctionProperty]
        public double LogCurvature { get { return Math.Log10(this.curvature); } set { this.curvature = Math.Pow(10, value); } }

        /// <summary>
        /// Sigma of the smoothing kernel [ (DeltaSigma + 1)*Sigma, Sigma] used in the difference of Gaussian smoothing.
        /// </summary>
        [FunctionProperty]
        public double Sigma { get; set; }

        /// <summary>
        /// Difference in the sigma values of the smoothing kernels used in the DOG smoothing.
        /// </summary>
        [FunctionProperty]
        public double DeltaSigma { get; set; }

        /// <summary>
        /// Curvature of the fitted function, i.e. local grey level
        /// variation to accept an extremum or a minimum.
        /// </summary>
        public double Curvature
        {
            // Curvature and LogCurvature share this field, so setting Curvature to 100 makes
            // LogCurvature read 2; a value of 0 makes LogCurvature return negative infinity and a
            // negative value makes it return NaN.
            get { return this.curvature; }
            set { this.curvature = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets extrema locations
        /// </summary>
        /// <param name="image"></param>
        /// <param name="prior"></param>
        /// <param name="sigma"></param>
        /// <param name="deltaSigma"></param>
        /// <param name="logCurvature"></param>
        /// <param name="dim3rd"></param>
        /// <param name="detectMinima"></param>
        /// <returns></returns>
        public static TransformableItems GetExtremaLocations(IImage image, SmoothingPrior prior, double sigma, double deltaSigma, double logCurvature, ThirdProcessingDimension dim3rd, bool detectMinima)
        {
            // Runs a complete detection and then joins the arrays of all views into one
            // TransformableItems object.
            var extrema = GetExtremaLocationsArray(image, prior, sigma, deltaSigma, logCurvature, dim3rd, detectMinima);
            if (extrema != null)
            {
                TransformableItems item = new TransformableItems(null);

                // Arrays are appended in view order into a single item, so the result no longer
                // shows which point came from which view.
                foreach (var e in extrema)
                    item.AppendPoints(e);

                return item;
            }

            // Null means the detection did not complete successfully.
            return null;
        }

        /// <summary>
        /// Gets extrema locations in an array.
        /// </summary>
        /// <param name="image"></param>
        /// <param name="prior"></param>
        /// <param name="sigma"></param>
        /// <param name="deltaSigma"></param>
        /// <param name="logCurvature"></param>
        /// <param name="dim3rd"></param>
        /// <param name="detectMinima"></param>
        /// <returns></returns>
        public static List<Vector[]> GetExtremaLocationsArray(IImage image, SmoothingPrior prior, double sigma, double deltaSigma, double logCurvature, ThirdProcessingDimension dim3rd, bool detectMinima)
        {
            // createPositionList is set so that the tile and block methods collect points; without
            // it extremaLocations would stay empty.
            var localExtremaFunc = new LocalExtrema()
            {
                Input = image,
                Sigma = sigma,
                DeltaSigma = deltaSigma,
                SmoothingPrior = prior,
                LogCurvature = logCurvature,
                DetectMinima = detectMinima,
                createPositionList = true,
                Dimension3rd = dim3rd,
            };

            localExtremaFunc.Execute();

            // The instance's own list is returned, with one array per processed view in processing
            // order.
            if (localExtremaFunc.CompletionStatus == CompletionStatus.Normal)
                return localExtremaFunc.extremaLocations;

            return null;
        }

        /// <summary>
        /// Filter extrema locations in an array.
        /// </summary>
        /// <param name="locations"></param>
        /// <param name="threshold"></param>
        /// <param name="removeIntensities"></param>
        /// <param name="intensityComponentIndex"></param>
        /// <returns></returns>
        public static List<Vector[]> FilterExtremaLocationsArray(List<Vector[]> locations, double threshold, bool removeIntensities = false, int intensityComponentIndex = 3)
        {
            // Each view uses its own maximum, so the same threshold keeps the same relative share
            // of brightness in every view; for example, threshold 0.2 with a view maximum of 500
            // gives a cut at 100.
            List<Vector[]> filteredLocations = new List<Vector[]>();
            foreach (var item in locations)
            {
                var thrsVal = threshold * item.GetMaximumOfComponent(intensityComponentIndex);
                // Thresholding compares component intensityComponentIndex (3 by default), and
                // removeIntensities is passed through unchanged.
                var fItems = item.Threshold(thrsVal, removeIntensities, intensityComponentIndex);
                filteredLocations.Add(fItems.ToArray());
            }

            return filteredLocations;
        }

        /// <summary>
        /// Filters locations in automatically, detecting a proper threshold.
        /// </summary>
        /// <param name="locations"></param>
        /// <param name="maxCount"></param>
        /// <param name="maxThrs">The maximum value of the threshold (0..1).</param>
        /// <param name="removeIntensities"></param>
        /// <param name="intensityComponentIndex"></param>
        /// <returns></returns>
        public static List<Vector[]> AutoFilterExtremaLocationsArray(List<Vector[]> locations, int maxCount, double maxThrs, bool removeIntensities = false, int intensityComponentIndex = 3)
        {
            List<Vector[]> filteredLocations = new List<Vector[]>();

            foreach (var item in locations)
            {
                // The view maximum serves twice: Functional uses it to scale its trial fraction,
                // and the chosen fraction is scaled by it at the end.
                var maxVal = item.GetMaximumOfComponent(intensityComponentIndex);

                // A new optimizer is built for every view, so no state carries over from one view
                // to the next.
                Optimizer opt = new Optimizer(Functional, Optimization.Hooke);
                // The last four arguments become Functional's params list in the order it unpacks
                // them (points, maximum, target count, component index); 0 and 1 are
                // FindLocalMinimum's own arguments.
                var x = opt.FindLocalMinimum(0, 1, item, maxVal, maxCount, intensityComponentIndex);
                // The fraction found is capped by maxThrs before scaling: with x = 0.3, maxThrs =
                // 0.25 and a maximum of 400, the cut is 100.
                var thrsVal = Math.Min(maxThrs, x[0]) * maxVal;

                var fItems = item.Threshold(thrsVal, removeIntensities, intensityComponentIndex);
                filteredLocations.Add(fItems.ToArray());
            }

            return filteredLocations;
        }

        /// <summary>
        /// Modify block context for block memory optimization.
        /// </summary>
        /// <param name="blockContext">Block context to modify.</param>
        public void ModifyBlockContext(BlockContext blockContext)
        {
            // Picks the base class preparation that matches the processing dimension; in 2D only
            // the tile context of the block is passed on.
            if (this.ProcessingDimension == ImageDimension.None)
                this.PreExecute2d(blockContext.GetTileContext());
            else
                this.PreExecute3d(blockContext);
        }

        /// <summary>
        /// Gets tile collection.
        /// </summary>
        /// <param name="inpBox">Input box.</param>
        /// <param name="outBox">Output box.</param>
        /// <param name="voxelSize">Voxel size.</param>
        /// <returns>Tile collection.</returns>
        public Image3dTileCollection Get3dTileCollection(Int32Box inpBox, Int32Box outBox, int voxelSize)
        {
            if (this.ProcessingDimension == ImageDimension.None)
            {
                // In 2D only the x-y slice of the boxes is used and the collection is one voxel
                // deep in Box2d mode; in 3D the block mode and the full depth of the tiling
                // reference are used instead.
                var tileInpBox = this.GetTilingReference2d(inpBox.BoxSlice, outBox.BoxSlice);
                return new Image3dTileCollection(Image3dTileMode.Box2d, 0, 0, 0, tileInpBox.Width, tileInpBox.Height, 1, voxelSize);
            }
            else
            {
                var tileInpBox = this.GetTilingReference3d(inpBox, outBox);
                return new Image3dTileCollection(this.BlockMode, 0, 0, 0, tileInpBox.Width, tileInpBox.Height, tileInpBox.Depth, voxelSize);
            }
        }

        /// <summary>
        /// Sets the memory load for block memory optimization.
        /// </summary>
        /// <param name="memoryLoad">The memory load.</param>
        public void SetMemoryLoad(double memoryLoad)
        {
            this.memoryLoad = memoryLoad;
        }

        /// <summary>
        /// Stored by SetMemoryLoad.
        /// </summary>
        private double memoryLoad = 1.0d;

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Support is always taken from a freshly built 2D primitive, even when 3D processing
            // is selected.
            return Get2dPrimitive().SupportsInputPixelType(pixelType);
        }

        #endregion

        #region Overrides of FunctionBase

        /// <summary>
        /// Updates metadata.
        /// </summary>
        public override void UpdateMetadata()
        {
            base.UpdateMetadata();

            // Sigma is shown for both smoothing kinds, while DeltaSigma appears only for the
            // difference of Gaussians; None hides both, and any other value leaves visibility
            // unchanged.
            switch (this.SmoothingPrior)
            {
                case SmoothingPrior.Gaussian:
                    this.Metadata["Sigma"].Visibility = System.Windows.Visibility.Visible;
                    this.Metadata["DeltaSigma"].Visibility = System.Windows.Visibility.Collapsed;
                    break;
                case SmoothingPrior.DifferenceOfGaussians:
                    this.Metadata["Sigma"].Visibility = System.Windows.Visibility.Visible;
                    this.Metadata["DeltaSigma"].Visibility = System.Windows.Visibility.Visible;
                    break;
                case SmoothingPrior.None:
                    this.Metadata["Sigma"].Visibility = System.Windows.Visibility.Collapsed;
                    this.Metadata["DeltaSigma"].Visibility = System.Windows.Visibility.Collapsed;
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region Private Properties

        /// <summary>
        /// dml holds the best discrete point of the current view, whose last component is the value
        /// being compared; it is null when minima are searched or MediateDMC is off.
        /// </summary>
        private Vector dml;
        /// <summary>
        /// viewExtremaLocations is the buffer for one view; tiles fill it under a lock on the
        /// buffer itself, and it is cleared at the start of every view.
        /// </summary>
        private ArrayContainer<Vector> viewExtremaLocations;
        /// <summary>
        /// extremaLocations and locationBounds are always appended together, so index i in each
        /// refers to the same view; GetTransformableItems rejects them when their counts differ.
        /// </summary>
        private List<Vector[]> extremaLocations;
        private List<SubsetBounds> locationBounds;
        private bool createPositionList;
        private double curvature;
        private int orgThreadCount;
        private int orgTilesize;

        public List<Vector[]> ExtremaLocations
        {
            get { return this.extremaLocations; }
        }

        public List<SubsetBounds> LocationBounds
        {
            get { return this.locationBounds; }
        }

        public bool CreatePositionList
        {
            get { return this.createPositionList; }
            set { this.createPositionList = value; }
        }

        /// <summary>
        /// ExtremaInPositionList is passed to the primitives as ExtremaInLocationArray; during
        /// mediation it also sets the last component of each residual to zero.
        /// </summary>
        public bool ExtremaInPositionList{ get; set; }

        public bool DiagnosticInfo { get; set; }

        /// <summary>
        /// MediateDMC is passed to the primitives as ProvideDMC and switches on the merging of
        /// discrete points in MediateDiscreteMaximum, which applies only to maxima.
        /// </summary>
        public bool MediateDMC { get; set; }

        #endregion

        #region Protected methods

        protected override void PreExecuteOverride()
        {
            // When points are collected, output images are dropped; Execute2d and Execute3d accept
            // a missing output and then run the primitive only for its points.
            if (this.createPositionList)
                this.OutputImages.Clear();

            // The results of an earlier run are cleared here so that new views do not add onto old
            // ones.
            this.extremaLocations.Clear();
            this.locationBounds.Clear();
            base.PreExecuteOverride();
        }

        protected override void ExecuteImageAccessor2dArray(CyriTix.ImageAccessor[] inputImageAccessorArray, CyriTix.ImageAccessor[] outputImageAccessorArray)
        {
            // The bounds are read before the color conversion replaces accessor 0, so each view is
            // recorded with the input's bounds.
            var bounds = inputImageAccessorArray[0].Bounds;
            this.TileMode = Image2dTileMode.PresenceRequested;

            // Color input is converted to its component pixel type only when positions are
            // collected, so the primitive works on a single grey channel.
            if (this.createPositionList && inputImageAccessorArray[0].PixelType.GetIsColor())
            {
                // Convert color image to grayscale image
                var compPixelType = inputImageAccessorArray[0].PixelType.GetComponentPixelType();
                var f1 = new Zenlelio.Micro.Processing.ChangePixelType()
                {
                    Input = inputImageAccessorArray[0],
                    Output = CyriTix.ImageAccessor.CreateStandaloneInstance(inputImageAccessorArray[0].Bounds, compPixelType),
                    PixelType = compPixelType
                };

                this.RunSubFunction(f1);
                // Replacing the array entry makes the base execution below process the grey image
                // instead of the color one.
                inputImageAccessorArray[0] = f1.Output as ImageAccessor;
            }

            // The order matters: the buffer must be reset before the tiles append to it, and it
            // may only be stored after all tiles of the view have finished.
            ResetCurrentLocations(bounds);

            GetOptimalBlockSize(inputImageAccessorArray, outputImageAccessorArray);

            base.ExecuteImageAccessor2dArray(inputImageAccessorArray, outputImageAccessorArray);

            SetCurrentLocations(bounds);
        }

        /// <summary>
        /// Executes 2d calculation.
        /// </summary>
        /// <param name="inputs2d">Input images.</param>
        /// <param name="outputs2d">Output images.</param>
        /// <param name="tileContext"></param>
        protected override void Execute2d(Image2d[] inputs2d, Image2d[] outputs2d, TileContext tileContext)
        {
            Image2d output = null;
            // The output, when present, is an 8-bit image the same size as the input tile.
            if (outputs2d != null && outputs2d.Length > 0)
            {
                outputs2d[0].Initialize(inputs2d[0].Width, inputs2d[0].Height, PixelType.Gray8);
                output = outputs2d[0];
            }

            // Every call builds its own primitive from the current settings, so tiles running in
            // parallel share no primitive state; only the view buffer and dml are shared, and both
            // are changed under the lock.
            var f = this.Get2dPrimitive();
            f.TileContext = tileContext;
            f.ExecuteSite = this.ExecuteSite;
            f.Execute(inputs2d[0], output);
            // ExecuteSite is detached after the run so the primitive keeps no reference to it.
            f.ExecuteSite = null;

            if (createPositionList)
            {
                var points = f.ExtremaLocations;
                lock (this.viewExtremaLocations)
                {
                    for (int i = 0; i < points.Length; i++)
                        this.viewExtremaLocations.Add(points[i]);

                    // In 2D, component 2 of DMC is compared; since dml starts with double.MinValue
                    // there, the first tile that reports a DMC replaces it, and later tiles
                    // replace it only with a larger value.
                    if (MediateDMC && dml != null && dml[2] < f.DMC[2])
                        dml = f.DMC.Clone();
                }
            }
        }

        /// <summary>
        /// Executes 3d calculation.
        /// </summary>
        /// <param name="inputs3d">Input images.</param>
        /// <param name="outputs3d">Output images.</param>
        /// <param name="blockContext">Block context.</param>
        protected override void Execute3d(Image3d[] inputs3d, Image3d[] outputs3d, BlockContext blockContext)
        {
            Image3d output = null;
            if (outputs3d != null && outputs3d.Length > 0)
            {
                outputs3d[0].Initialize(inputs3d[0].Width, inputs3d[0].Height, inputs3d[0].Depth, PixelType.Gray8, Image3dBorder.Empty);
                output = outputs3d[0];
            }

            var f = this.Get3dPrimitive();
            f.BlockContext = blockContext;
            f.ExecuteSite = this.ExecuteSite;
            f.Execute(inputs3d[0], output);
            f.ExecuteSite = null;

            if (createPositionList)
            {
                var points = f.ExtremaLocations;
                lock (this.viewExtremaLocations)
                {
                    for (int i = 0; i < points.Length; i++)
                        this.viewExtremaLocations.Add(points[i]);

                    // The 3D form of the same rule compares component 3, because 3D points carry
                    // one more coordinate.
                    if (MediateDMC && dml != null && dml[3] < f.DMC[3])
                        dml = f.DMC.Clone();
                }
            }
        }

        /// <summary>
        /// Returns the border for 2D calculation.
        /// </summary>
        protected override Image2dBorder GetBorder2d()
        {
            // Each border is clamped to one less than the image size on its axis; for example, a
            // width of 3 with a primitive border of 5 gives left and right borders of 2.
            var bounds = this.Input.Bounds;
            var maxSX = bounds.SizeX - 1;
            var maxSY = bounds.SizeY - 1;

            var border = this.Get2dPrimitive().GetBorder2d();
            border.left = Math.Min(border.left, maxSX);
            border.right = Math.Min(border.right, maxSX);
            border.top = Math.Min(border.top, maxSY);
            border.bottom = Math.Min(border.bottom, maxSY);
            return border;
        }

        /// <summary>
        /// Returns the border for 3D calculation.
        /// </summary>
        protected override Image3dBorder GetBorder3d()
        {
            var bounds = this.Input.Bounds;
            var maxSX = bounds.SizeX - 1;
            var maxSY = bounds.SizeY - 1;
            // Front and back are clamped to one less than the size along the processing dimension.
            var maxSZ = bounds.GetSize(ProcessingDimension) - 1;

            var border = this.Get3dPrimitive().GetBorder3d();
            border.left = Math.Min(border.left, maxSX);
            border.right = Math.Min(border.right, maxSX);
            border.top = Math.Min(border.top, maxSY);
            border.bottom = Math.Min(border.bottom, maxSY);
            border.front = Math.Min(border.front, maxSZ);
            border.back = Math.Min(border.back, maxSZ);
            return border;
        }

        protected override ImageProcessingPrimitive GetPrimitive()
        {
            ImageProcessingPrimitive func;
            // The multi-dimensional flag decides whether the 3D or the 2D primitive is used.
            if (this.IsMultiDimensional)
                func = Get3dPrimitive();
            else
                func = Get2dPrimitive();

            return func;
        }

        protected virtual TransformableItemsCollection GetTransformableItems(ImageDimension viewDimension, Vector inputScale)
        {
            int nLocations = extremaLocations.Count;
            var doc = this.Input as ImageDocument;
            // Null is returned when the input is not an ImageDocument, when no view was stored, or
            // when the location and bounds lists differ in length.
            if (doc == null || nLocations < 1 || nLocations != locationBounds.Count)
                return null;

            TransformableItemsCollection retCol = new TransformableItemsCollection(this.ExecuteSite);
            for (int nKeys = 0; nKeys < nLocations; nKeys++)
            {
                // Each view is keyed from the document bounds and its own stored bounds, which is
                // why the two lists have to stay aligned.
                string key = TransformableItemsCollection.GetTransformableItemKey(doc.Bounds, locationBounds[nKeys], this.ProcessingDimension, viewDimension);
                if (DiagnosticInfo && nKeys > 0)
                {
                    string message = string.Format("Finding corresponding landmarks of view C{0},T{1},V{2}...", locationBounds[nKeys].StartC, locationBounds[nKeys].StartT, locationBounds[nKeys].StartV);
                    LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Info, message));
                }

                // The resolution uses the input scale, with its smallest component as the last
                // argument.
                retCol.SetResolution(key, null, inputScale, inputScale.Min());
                retCol.AppendPoints(key, extremaLocations[nKeys]);

                if (DiagnosticInfo && nKeys > 0)
                {
                    // After a view's points are appended, a pair with the previous view is
                    // reported only if the collection under the key already has an entry at this
                    // index.
                    var pairMatched = (nKeys < retCol[key].Count);
                    var nPairs = (pairMatched) ? retCol[key, nKeys].Points.NPairs : 0;
                    string message = string.Format("Found {0} corresponding landmarks for view pair {1} and {2}.", nPairs, nKeys-1, nKeys);
                    LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Info, message));
                }

                // On cancellation the loop stops and the views collected so far are still
                // returned.
                if (this.ExecuteSite.CancellationPending)
                    break;
            }
            return retCol;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Counts the points whose intensity component is above x times the maximum, subtracts the
        /// target count and squares the result; for example, with 12 points above the cut and a
        /// target of 10 the value is 4. It is 0 only when the count matches exactly, and since it
        /// changes in steps the optimizer sees flat regions between point intensities.
        /// </summary>
        static double Functional(double x, params object[] list)
        {
            var items = (Vector[])list[0];
            var maxVal = (double)list[1];
            var maxCount = (int)list[2];
            var intensityCompIdx = (int)list[3];

            double retVal = 0;
            foreach (var item in items)
            {
                if (item[intensityCompIdx] > maxVal * x)
                    retVal += 1;
            }

            retVal -= maxCount;
            return retVal * retVal;
        }

        /// <summary>
        /// A new primitive is configured on every call, so a change to a setting takes effect for
        /// the next tile or view it builds.
        /// </summary>
        private LocalExtrema2d Get2dPrimitive()
        {
            var prim = new LocalExtrema2d()
            {
                Sigma = this.Sigma,
                Curvature = this.curvature,
                DetectMinima = this.DetectMinima,
                CreateLocationArray = this.createPositionList,
                ExtremaInLocationArray = this.ExtremaInPositionList,
                SmoothingPrior = this.SmoothingPrior,
                DeltaSigma = this.DeltaSigma,
                ProvideDMC = this.MediateDMC,
            };

            return prim;
        }

        private LocalExtrema3d Get3dPrimitive()
        {
            var prim = new LocalExtrema3d()
            {
                Sigma = this.Sigma,
                Curvature = this.curvature,
                DetectMinima = this.DetectMinima,
                CreateLocationArray = this.createPositionList,
                ExtremaInLocationArray = this.ExtremaInPositionList,
                SmoothingPrior = this.SmoothingPrior,
                DeltaSigma = this.DeltaSigma,
                ProvideDMC = this.MediateDMC,
            };

            return prim;
        }

        private void ResetCurrentLocations(SubsetBounds bounds)
        {
            if (DiagnosticInfo)
            {
                string message = string.Format("Finding local extrema of View C({0}), T({1}), V({2})", bounds.StartC, bounds.StartT, bounds.StartV);
                LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Info, message));
            }

            this.viewExtremaLocations.Clear();
            // Mediation applies only to maxima with MediateDMC on; otherwise dml stays null and
            // the tile code skips its comparison.
            if (this.DetectMinima || !this.MediateDMC)
                this.dml = null;
            else if (this.IsMultiDimensional)
                this.dml = new Vector(new[] { double.NaN, double.NaN, double.NaN, double.MinValue });
            else
                this.dml = new Vector(new[] { double.NaN, double.NaN, double.MinValue });
        }

        private void SetCurrentLocations(SubsetBounds bounds, double mediationDistanceThreshold = 2.0)
        {
            // Mediation has to run first so that an added point is part of the array stored next.
            MediateDiscreteMaximum(mediationDistanceThreshold);
            this.extremaLocations.Add(viewExtremaLocations.Items);
            // The stored bounds belong to the view processed in this call.
            this.locationBounds.Add(bounds.Clone());

            if (DiagnosticInfo)
            {
                string message = string.Format("Found {0} extrema", this.ExtremaLocations[this.ExtremaLocations.Count - 1].Length);
                LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Info, message));
            }
        }

        /// <summary>
        /// Adds the view's best discrete point to the buffer unless some detected point lies within
        /// tolerance of it, using the Euclidean norm of the difference; for example, a point at
        /// (10,10) against a nearest extremum at (11,11) is about 1.41 away, so with the default of
        /// 2.0 it is not added.
        /// </summary>
        private void MediateDiscreteMaximum(double tolerance)
        {
            // The same guard as in ResetCurrentLocations: nothing is merged for minima or when
            // MediateDMC is off.
            if (this.DetectMinima || !this.MediateDMC)
                return;

            object lockObj = new object();
            var hasExtremum = this.ExtremaInPositionList;
            var points = this.viewExtremaLocations.Items;
            var dmpoint = this.dml;
            double lsqErr = double.MaxValue;
            // The points are split into one contiguous range per processor, and the last range
            // also takes the remainder; with 10 points and 4 processors the ranges are 0-2, 2-4,
            // 4-6 and 6-10, and with fewer points than processors the last range covers all of
            // them.
            int stratumSize = points.Length / Environment.ProcessorCount;
            System.Threading.Tasks.Parallel.For(0, Environment.ProcessorCount,
                (i, loopState) =>
                {
                    int start = i * stratumSize;
                    int end = start + stratumSize;
                    if (i == Environment.ProcessorCount - 1)
                        end = points.Length;

                    double tmpLstSqErr = double.MaxValue;
                    for (int j = start; j < end; j++)
                    {
                        // On cancellation a range stops early, so the merged minimum covers only
                        // the points checked before that.
                        if (this.ExecuteSite != null && this.ExecuteSite.CancellationPending)
                        {
                            loopState.Break();
                            break;
                        }

                        var residual = points[j] - dmpoint;
                        // With ExtremaInPositionList set, the last component is zeroed in the
                        // residual so that it does not count toward the distance.
                        if (hasExtremum)
                            residual[residual.Length - 1] = 0;

                        var errDist = residual.Norm();
                        if (tmpLstSqErr > errDist)
                            tmpLstSqErr = errDist;
                    }

                    // Each range finds its smallest distance on its own, and only the merge into
                    // the shared minimum is done under the lock.
                    lock (lockObj)
                    {
                        if (lsqErr > tmpLstSqErr)
                            lsqErr = tmpLstSqErr;
                    }
                }
            );

            // With no points, lsqErr keeps double.MaxValue, so the discrete point is always added.
            if (lsqErr > tolerance)
                viewExtremaLocations.Add(dmpoint);
        }
        #endregion
    }
}
