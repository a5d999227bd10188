/*
 * Finds bead positions in a 3D stack and keeps only beads that are well apart. The constructor
 * sets up one LocalExtrema (difference-of-Gaussians smoothing, position lists on) and one
 * OrthoView (maximum projection), which every detection path shares. Positions come either from
 * LocalExtrema run over the whole stack along Z, or from three orthogonal maximum projections (XY,
 * XZ, YZ). In the second case, 2D peaks are found in each projection and matched into 3D points by
 * GetLocationsFromProjections. GetProximityLocations then keeps points whose nearest neighbour is
 * far enough away. The fields composer and scale must be set before any detection method runs, and
 * each detection call resets the shared sub-functions' Input and Dimension3rd first, so calls must
 * not overlap.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Zenlelio.Micro;
using CyriTix;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.DataStructures;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Processing.Components;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Declared to change only metadata, to take the input image, and to need a three-dimensional
    /// image.
    /// </summary>
    [ImageProcessingAttribute(AffectedImageParts.ImageMetadata,
        SupportedImageTypes = SupportedImageTypes.IImage,
        RequiredImageDimensions = Dimensions.X | Dimensions.Y | Dimensions.Z)]
    [FunctionAttribute("PSFBeadAverage", "Averages the beads in a multiple sphere image to a single bead.")]
    public class PSFBeadAverage : ImageProcessingFunction1In1Out, IDynamicMetadata
    {
        /// <summary>
        /// Runs the sub-functions below, each with a share of the progress weight. GetProgressInfo
        /// folds its progress into the base progress whenever it is non-null.
        /// </summary>
        private ImageProcessingFunction.FunctionComposer composer;

        /// <summary>
        /// One LocalExtrema instance serves the 3D search, the preview and all three projections.
        /// Each path reassigns its Input and Dimension3rd before executing it.
        /// </summary>
        private LocalExtrema localExtremaFrontal;
        private OrthoView orthoView;
        private FusionTransform fusion;
        /// <summary>
        /// Per-axis scale. Its smallest component turns BeadProximity into a distance in pixels
        /// inside GetProximityLocations.
        /// </summary>
        private Vector scale;

        private const ImageDimension InternalFusionDimension = ImageDimension.R;

        TransformableItemsCollection transformItems;

        #region Construction

        public PSFBeadAverage()
            : base()
        {

            // ExtremaInPositionList and CreatePositionList make LocalExtrema fill
            // ExtremaLocations, which the detection methods read after each run.
            this.localExtremaFrontal = new LocalExtrema();
            this.localExtremaFrontal.SmoothingPrior = SmoothingPrior.DifferenceOfGaussians;
            this.localExtremaFrontal.ExtremaInPositionList = true;
            this.localExtremaFrontal.CreatePositionList = true;

            // create a orthogonal preview generator
            this.orthoView = new OrthoView();
            // Frontal dimension Z with start 0. Size is set per view direction just before each
            // projection, so it is left unset here.
            this.orthoView.Method = ProjectionMethod.Maximum;
            this.orthoView.FrontalDimension = ImageDimension.Z;
            this.orthoView.Isotropic = false;
            this.orthoView.Start = 0;

            // create fusion transformation to project 2D subsections to 3D output position
            this.fusion = new FusionTransform();
            this.fusion.Dimension3rd = ThirdProcessingDimension.Z;

            // add beads proximity magnitude adjusting meta data
            this.Metadata.Add(
                 new FunctionPropertyMetadata("BeadProximity",
                    new RangeMetadata(0.1, 10.0, 0.1, 1.0),
                    5.0)
                 );
            // Reads the default (5.0, within the 0.1 to 10.0 range) back into the property, so the
            // property and its metadata start out equal.
            this.BeadProximity = this.Metadata["BeadProximity"].GetDefaultValue<double>();

            this.Metadata.Add(
                new FunctionPropertyMetadata("LocationsFromProjections",
                    null,
                    false)
                );
            this.LocationsFromProjections = this.Metadata["LocationsFromProjections"].GetDefaultValue<bool>();
            this.Metadata["LocationsFromProjections"].ShowAll = ShowAllMode.ShowEditor;
            // add averaging option
            this.Metadata.Add(
            new FunctionPropertyMetadata("AverageBeads",
                null,
                true)
            );
            this.AverageBeads = this.Metadata["AverageBeads"].GetDefaultValue<bool>();

            // Exposes LocalExtrema's settings on this function. Keys already defined here keep
            // this function's entries, and the copied entries are the same instances as in
            // LocalExtrema's own metadata.
            foreach (KeyValuePair<string, FunctionPropertyMetadata> entry in localExtremaFrontal.Metadata)
            {
                if (!this.Metadata.ContainsKey(entry.Key))
                {
                    // do not deepclone! we wont to propagate req. imageformat
                    this.Metadata.Add(entry.Value);
                }
            }
            // Hidden from the editor, so the DetectMinima entry copied from LocalExtrema keeps its
            // own setting.
            this.Metadata["DetectMinima"].Visibility = System.Windows.Visibility.Collapsed;

            /// define items to create transforms for, e.g. create a transform for each bead
            this.transformItems = new TransformableItemsCollection();

        }

        #endregion Construction

        #region Public Properties

        // increase of bead proximity value restrict the bead acceptance between other beads (distance <=10x)
        [FunctionProperty]
        public double BeadProximity { get; set; }

        // smoothing option for a smoother detected maximas
        [FunctionProperty]
        public SmoothingPrior SmoothingPrior
        {
            get { return this.localExtremaFrontal.SmoothingPrior; }
            // Unlike the other forwarding properties, this one also refreshes LocalExtrema's
            // metadata, because other settings may depend on the smoothing choice.
            set { this.localExtremaFrontal.SmoothingPrior = value; this.localExtremaFrontal.UpdateMetadata(); }
        }

        /// <summary>
        /// This property and the next two forward straight to the shared LocalExtrema, so they
        /// affect every detection path.
        /// </summary>
        [FunctionProperty]
        public double LogCurvature
        {
            get { return this.localExtremaFrontal.LogCurvature; }
            set { this.localExtremaFrontal.LogCurvature = value; }
        }

        [FunctionProperty]
        public double Sigma
        {
            get { return this.localExtremaFrontal.Sigma; }
            set { this.localExtremaFrontal.Sigma = value; }
        }

        [FunctionProperty]
        public double DeltaSigma
        {
            get { return this.localExtremaFrontal.DeltaSigma; }
            set { this.localExtremaFrontal.DeltaSigma = value; }
        }

        [FunctionProperty]
        public bool LocationsFromProjections { get; set; }
        
        [FunctionProperty]
        public bool AverageBeads { get; set; }

        public List<Vector[]> BeadLocations { get; set; }
        #endregion Public Properties

        #region Public Methods
        /// <summary>
        /// The three lists are indexed in parallel, so locTransverse and locSagittal need at least
        /// locFrontal.Count entries. Each frontal point (x, y) gathers XZ points whose first
        /// coordinate matches x and YZ points whose second coordinate matches y, using
        /// IpMath.Compare with 0.5. Every XZ/YZ pair whose z values match the same way gives one 3D
        /// point, and each axis is the mean of its two estimates. For example, frontal (10, 20), XZ
        /// (10.3, 5) and YZ (5.2, 19.8) give (10.15, 19.9, 5.1). One frontal point can yield
        /// several 3D points or none.
        /// </summary>
        public List<Vector[]> GetLocationsFromProjections(List<Vector[]> locFrontal, List<Vector[]> locTransverse, List<Vector[]> locSagittal)
        {
            List<Vector[]> locationArray = new List<Vector[]>();
            for (int i = 0; i < locFrontal.Count; i++)
            {
                List<Vector> xyLocations = new List<Vector>();
                foreach (Vector facePoint in locFrontal[i])
                {
                    var x = facePoint[0];
                    var y = facePoint[1];
                    List<Vector> sideXList = new List<Vector>();
                    foreach (Vector point in locTransverse[i])
                    {
                        var zPointTop = point[0];
                        if (Zenlelio.Micro.Processing.Numerics.IpMath.Compare(zPointTop, x, 0.5))
                        {
                            sideXList.Add(point);
                        }
                    }
                    List<Vector> sideYList = new List<Vector>();
                    foreach (Vector point in locSagittal[i])
                    {
                        var zPointSide = point[1];
                        if (Zenlelio.Micro.Processing.Numerics.IpMath.Compare(zPointSide, y, 0.5))
                        {
                            sideYList.Add(point);
                        }
                    }

                    foreach (Vector facePointX in sideXList)
                    {
                        var xPointSideX = facePointX[1];
                        foreach (Vector facePointY in sideYList)
                        {
                            var yPointSideY = facePointY[0];
                            if (Zenlelio.Micro.Processing.Numerics.IpMath.Compare(yPointSideY, xPointSideX, 0.5))
                            {
                                xyLocations.Add(new Vector(new double[] { (facePoint[0] + facePointX[0]) * 0.5, (facePoint[1] + facePointY[1]) * 0.5, (facePointX[1] + facePointY[0]) * 0.5 }));
                            }
                        }
                    }
                    // Checked once per frontal point. Only fully finished groups are returned, and
                    // the group in progress is dropped.
                    if (this.ExecuteSite.CancellationPending)
                    {
                        return locationArray;
                    }
                }
                locationArray.Add(xyLocations.ToArray());
            }
            return locationArray;
        }

        /// <summary>
        /// Filters each group on its own with the private overload, keeping group order.
        /// </summary>
        public List<Vector[]> GetProximityLocations(List<Vector[]> locations)
        {
            List<Vector[]> proxPointsArray = new List<Vector[]>();
            foreach (Vector[] locationsArray in locations)
            {
                proxPointsArray.Add(GetProximityLocations(locationsArray).ToArray());
            }
            return proxPointsArray;
        }

        public override ProgressInfo GetProgressInfo()
        {
            // Read once into a local, so the null check and the call use the same instance.
            var composer = this.composer;
            var progress = base.GetProgressInfo();
            if (composer != null)
            {
                return composer.GetProgressInfo(progress);
            }
            else
            {
                return progress;
            }
        }

        /// <summary>
        /// Works only when Input is set. It raises the lower bound of BeadProximity to the larger
        /// of 3 × transverse FWHM and 4 × axial FWHM of the first channel's theoretical PSF. For
        /// example, 0.25 and 0.8 give max(0.75, 3.2) = 3.2. When the PSF text reports
        /// "Indeterminate", the bound falls back to 0.1. The current BeadProximity value is not
        /// changed here.
        /// </summary>
        public void UpdateMetadata()
        {
            if (this.Input != null)
            {
                RangeMetadata range = this.Metadata.GetValueMetadata<RangeMetadata>("BeadProximity");
                // determine metadata minimum
                TheoreticalPSF thpsf = new TheoreticalPSF(this.Input as ImageDocument);
                if(!thpsf.ToString().Contains("Indeterminate"))
                {
                    var throff = 3.0 * thpsf.ChannelParameters[0].Info.TransverseFWHM;
                    var axioff = 4.0 * thpsf.ChannelParameters[0].Info.AxialFWHM;
                    range.Minimum = System.Math.Max(throff, axioff);
                }
                else
                {
                    range.Minimum = 0.1;
                }
            }
        }
        #endregion Public Methods

        #region Protected Members

        protected override void InitializeOutputImageDocumentOverride(ImageDocument referenceImageDocument, ImageDocument outputImageDocument)
        {
            // A clone, so setting SizeZ does not touch the reference document's bounds.
            var bound = referenceImageDocument.Bounds.Clone();
            if (this.RoiBounds != null)
            {
                // In projection mode the output holds one plane, so Z is collapsed to 1.
                if(this.LocationsFromProjections)
                {
                    bound.SizeZ = 1;
                }
                // Colour input gives 8-bit RGB output, and everything else gives Int16.
                PixelType rgbFormat = PixelHelper.GetIsColor(referenceImageDocument.PixelType) ? PixelType.Bgr24 : PixelType.Gray16;
                outputImageDocument.Initialize(rgbFormat, bound);
                outputImageDocument.SetMetadata(referenceImageDocument.Metadata.Clone());
            }
            else
            {
                base.InitializeOutputImageDocumentOverride(referenceImageDocument, outputImageDocument);
            }
        }

        protected override void PreExecuteOverride()
        {
            // Set before the base call, so the base pre-execution already sees Z as the processing
            // dimension.
            this.ProcessingDimension = ImageDimension.Z;
            base.PreExecuteOverride();
        }

        protected override void PostExecuteOverride()
        {
            // After the base post-execution, sub-blocks are shifted so their bounds start at zero,
            // and the document bounds are then recomputed from them.
            base.PostExecuteOverride();

            (this.Output as ImageDocument).SubBlocks.AlignBoundsToZero(true);
            (this.Output as ImageDocument).RecalculateBounds();
        }

        #endregion Protected Members
        #region Private Members

        /// <summary>
        /// A single location is returned as it is, since it has no neighbour. Points are copied to
        /// their first three coordinates and put in a 3D KD-tree, and any location whose copy
        /// throws is skipped. An empty array gives an empty result after the threshold loop has run
        /// out.
        /// </summary>
        private List<Vector> GetProximityLocations(Vector[] locations)
        {
            var thrPoints = new List<Vector>();

            if (locations.Length == 1)
            {
                thrPoints.Add(locations[0]);
                return thrPoints;
            }

            KDTree kd = new KDTree(3);
            var points = new List<Vector>();
            foreach (Vector locs in locations)
            {
                if (this.ExecuteSite.CancellationPending)
                {
                    return thrPoints;
                }
                try
                {
                    var p = new Vector(new double[3] { locs[0], locs[1], locs[2] });
                    points.Add(p);
                    kd.Insert(p, p);
                }
                catch
                {

                }
            }

            // pick points in spaced distance around minima
            double thr = this.BeadProximity / this.scale.Min();
            int count = 50;
            double thr1 = thr * 2;
            int n = points.Count;

                // multithreading
            int nThreads = Environment.ProcessorCount;
            // Splits the points evenly among the threads, and the last thread also takes the
            // remainder. With n = 10 and 4 threads the ranges are 0–2, 2–4, 4–6 and 6–10. When n
            // is smaller than the thread count, the last thread takes all the points.
            int stratumSize = n / nThreads;

            // Each pass accepts points whose nearest neighbour lies beyond thr1, then lowers thr1
            // by 1% of thr. Passes stop once 50 points have been collected or thr1 reaches thr,
            // which is at most about 100 passes. The final pass completes, so more than 50 points
            // can be returned. Accepted points stay in the list, so later passes only add points.
            while (thrPoints.Count < count && thr1 > thr)
            {
                System.Threading.Tasks.Parallel.For(0, nThreads, (i, loopState) =>
                {
                    {
                        int startIndex = i * stratumSize;
                        int endIndex = startIndex + stratumSize;
                        if (i == nThreads - 1) endIndex = n;
                        if (startIndex < endIndex)
                        {
                            for (int j = startIndex; j < endIndex; j++)
                            {
                                // check for cancellation
                                if (this.ExecuteSite != null && this.ExecuteSite.CancellationPending)
                                    {
                                        loopState.Break();
                                        return;
                                    }

                                Vector curPoint = points[j];
                                // Asks for the two nearest entries and takes index 1 as the
                                // closest other point. A duplicate point therefore has distance 0
                                // and is never accepted.
                                Vector nearestPoint = (Vector)kd.Nearest(curPoint, 2)[1];
                                var dist = (curPoint - nearestPoint).Norm();
                                if (dist > thr1)
                                {
                                    // The check and the addition from parallel iterations are
                                    // serialised, with the list itself as the lock object.
                                    System.Threading.Monitor.Enter(thrPoints);
                                    try
                                    {
                                        if (!thrPoints.Contains(curPoint))
                                        {
                                            thrPoints.Add(curPoint);
                                        }
                                    }
                                    finally
                                    {
                                        System.Threading.Monitor.Exit(thrPoints);
                                    }
                                }
                            }
                        }
                    }
                });
                thr1 -= thr * 0.01;
            }

            return thrPoints;
        }

        /// <summary>
        /// Runs LocalExtrema over the whole stack along Z, filters the found positions with
        /// FilterExtremaLocationsArray(0.05, true, 3), and returns a clone of the filtered array.
        /// </summary>
        private List<Vector[]> GetBeadLocations3d(IImage image, double progWeigth)
        {
            this.localExtremaFrontal.Input = image;
            this.localExtremaFrontal.Dimension3rd = ThirdProcessingDimension.Z;

            this.composer.ExecuteSubFunction(this.localExtremaFrontal, progWeigth);

            var extremaImage = this.localExtremaFrontal.ExtremaLocations;
            var array = LocalExtrema.FilterExtremaLocationsArray(extremaImage, 0.05, true, 3);
            var beadPosArray = array.Clone();

            return beadPosArray;
        }

        /// <summary>
        /// In projection mode it first writes the maximum projection for the given direction into a
        /// new document, then searches 2D extrema in it. Otherwise it searches the input along Z,
        /// limited to the ROI. The extrema image goes to preview. The weight is halved in
        /// projection mode because two sub-functions run.
        /// </summary>
        private void GetPreview(IImage image, IImage preview, ViewDirection viewDirection, double progWeigth)
        {
            IImage normalImage = image;
            if (this.LocationsFromProjections)
            {
                // Basic frontal positions
                progWeigth /= 2;
                normalImage = new ImageDocument();

                var bounds = image.Bounds.Clone();
                //set Normal bounds for all directions:
                this.orthoView.Input = image;
                
                this.orthoView.Output = normalImage;

                this.orthoView.ViewDirection = viewDirection;

                switch (viewDirection)
                {
                    case ViewDirection.Frontal:
                        {
                            // The projection depth is the extent of the collapsed axis: XY
                            // collapses Z, XZ collapses Y and YZ collapses X. Unknown directions
                            // get 0.
                            this.orthoView.Size = bounds.SizeZ;
                            break;
                        }
                    case ViewDirection.Transverse:
                        {
                            this.orthoView.Size = bounds.SizeY;
                            break;
                        }
                    case ViewDirection.Sagittal:
                        {
                            this.orthoView.Size = bounds.SizeX;
                            break;
                        }
                    default:
                        {
                            this.orthoView.Size = 0;
                            break;
                        }
               }
                this.composer.ExecuteSubFunction(this.orthoView, progWeigth);

                // then extract local extrema from frontal image
                this.localExtremaFrontal.Dimension3rd = ThirdProcessingDimension.None;
            }
            else
            { 
                //ignore orthoproj-input and find extrema in system input image
                //set processing dimension accordingly
                this.localExtremaFrontal.Dimension3rd = ThirdProcessingDimension.Z;
                this.localExtremaFrontal.RoiBounds = this.RoiBounds;
            }
            this.localExtremaFrontal.Input = normalImage;
            this.localExtremaFrontal.Output = preview;
            this.composer.ExecuteSubFunction(this.localExtremaFrontal, progWeigth);
            // Cleared after the run, so later detections on the shared instance are not limited to
            // this ROI.
            this.localExtremaFrontal.RoiBounds = null;
        }

        /// <summary>
        /// Projects along one axis, then searches 2D extrema in the projection and filters them
        /// with (0.02, true, 2). GetLocationsFromProjections reads the results as (x, y) for XY,
        /// (x, z) for XZ and (z, y) for YZ. The weight is halved for the two sub-functions.
        /// </summary>
        private List<Vector[]> GetProjectedBeadLocations(IImage image, ViewDirection viewDirection, double progWeigth)
        {
            progWeigth /= 2;
            var bounds = image.Bounds.Clone();
            //set Normal bounds for all directions:
            this.orthoView.Input = image;
            this.orthoView.Output = new ImageDocument();

            this.orthoView.ViewDirection = viewDirection;

            switch (viewDirection)
            {
                case ViewDirection.Frontal:
                    {
                        this.orthoView.Size = bounds.SizeZ;
                        break;
                    }
                case ViewDirection.Transverse:
                    {
                        this.orthoView.Size = bounds.SizeY;
                        break;
                    }
                case ViewDirection.Sagittal:
                    {
                        this.orthoView.Size = bounds.SizeX;
                        break;
                    }
                default:
                    {
                        this.orthoView.Size = 0;
                        break;
                    }
            }
            this.composer.ExecuteSubFunction(this.orthoView, progWeigth);

            // then extract local extrema from frontal image
            this.localExtremaFrontal.Input = this.orthoView.Output;
            this.localExtremaFrontal.Dimension3rd = ThirdProcessingDimension.None;

            this.composer.ExecuteSubFunction(this.localExtremaFrontal, progWeigth);

            // Cloned before returning, because the next projection reruns the same LocalExtrema
            // instance.
            return ItemsCoreExtensions.Clone(LocalExtrema.FilterExtremaLocationsArray(this.localExtremaFrontal.ExtremaLocations, 0.02, true, 2));
        }

        private List<Vector[]> GetBeadLocationsFromProjections(IImage image, double progWeigth)
        {
                // Each projection gets a third of the weight, and GetProjectedBeadLocations halves
                // it again, so each sub-function run counts for a sixth.
                progWeigth /= 3;
                List<Vector[]> locFrontal = GetProjectedBeadLocations(image, ViewDirection.Frontal, progWeigth);
                List<Vector[]> locTransverse = GetProjectedBeadLocations(image, ViewDirection.Transverse, progWeigth);
                List<Vector[]> locSagittal = GetProjectedBeadLocations(image, ViewDirection.Sagittal, progWeigth);

                return GetLocationsFromProjections(locFrontal, locTransverse, locSagittal);
        }
        #endregion Private Members

    }
}
