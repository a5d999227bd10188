/*
 * Builds a displacement map for one image. It cuts the input into a grid of overlapping tiles (X
 * by Y, and optionally along a third dimension) and runs three sub-functions on each tile: a
 * subset cutter, the nested Registration and the nested DisparityMap. With a single tile, the
 * disparity map writes straight into Output. Otherwise each tile's map is stacked into a mosaic
 * document as its own R index, and a FusionTransform then blends the mosaic into Output. The
 * rigidRegistration and disparityMap instances are reused for every tile. The composer field is
 * set only while ExecuteCore runs, and GetProgressInfo reads it from outside.
 */
using System;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Generates a local region based disparity map.
    /// </summary>
    [Zenlelio.Micro.Reflection.Function("RegionDisparityMap", "Generates a local region based disparity map")]
    public class RegionDisparityMap : DimensionSplitter
    {
        /// <summary>
        /// Created once in Init and reused for every tile; its Options follow RegistrationMethod
        /// and its Quality backs the Quality property.
        /// </summary>
        private Registration rigidRegistration;
        /// <summary>
        /// Reused for every tile; its input, output and registration items are reassigned before
        /// each run.
        /// </summary>
        private DisparityMap disparityMap;
        /// <summary>
        /// Backing value for RegistrationMethod; the setter compares against it so Options are
        /// rewritten only on a real change.
        /// </summary>
        private Zenlelio.Micro.Processing.Primitives.RegistrationMethod method;
        /// <summary>
        /// Non-null only from the start of ExecuteCore until its finally block, so progress queries
        /// see sub-function progress only during a run.
        /// </summary>
        private ImageProcessingFunction.FunctionComposer composer;

        /// <summary>
        /// Initializes a new instance of the RegionDisparityMap class.
        /// </summary>
        public RegionDisparityMap()
        {
            Init();
        }

        /// <summary>
        /// Initializes a new instance of the RegionDisparityMap class.
        /// </summary>
        public RegionDisparityMap(CyriTix.ImageDimension fixedRegisterDimension)
            : base(fixedRegisterDimension)
        {
            // Init must run after the base constructor because it writes metadata entries and
            // output images that the base class provides.
            Init();
        }

        /// <summary>
        /// Input image.
        /// </summary>
        [Zenlelio.Micro.Reflection.FunctionProperty(Zenlelio.Micro.Reflection.FunctionPropertyCategories.PrimaryInputImage)]
        public CyriTix.IImage Input
        {
            get { return this.InputImages.GetItemSafe(0); }
            set
            {
                // OnInputChanged fires only when SetItemSafe reports that slot 0 was actually
                // updated.
                if (this.InputImages.SetItemSafe(0, value))
                    this.OnInputChanged();
            }
        }

        /// <summary>
        /// Output image.
        /// </summary>
        [Zenlelio.Micro.Reflection.FunctionProperty(Zenlelio.Micro.Reflection.FunctionPropertyCategories.PrimaryOutputImage)]
        public CyriTix.IImage Output
        {
            get { return this.OutputImages.GetItemSafe(0); }
            set { this.OutputImages.SetItemSafe(0, value); }
        }

        /// <summary>
        /// Gets or sets the registration method.
        /// </summary>
        [Zenlelio.Micro.Reflection.FunctionProperty]
        public Zenlelio.Micro.Processing.Primitives.RegistrationMethod RegistrationMethod
        {
            get { return this.method; }
            set
            {
                if (this.method != value)
                {
                    this.method = value;
                    // The registration options are the method's integer value OR-ed with 8 and
                    // cast to RigidOptions, so the registration always receives the method bits
                    // together with that flag.
                    this.rigidRegistration.Options = (Zenlelio.Micro.Processing.Primitives.RigidOptions)((int)value | 8);
                }
            }
        }

        /// <summary>
        /// Gets or sets the register dimension.
        /// </summary>
        [Zenlelio.Micro.Reflection.FunctionProperty]
        public new CyriTix.ImageDimension RegisterDimension
        {
            get { return base.RegisterDimension; }
            set { base.RegisterDimension = value; }
        }

        /// <summary>
        /// Gets or sets the number of regions along the x-dimension.
        /// </summary>
        [Zenlelio.Micro.Reflection.FunctionProperty]
        public int RegionsX { get; set; }

        /// <summary>
        /// Gets or sets the number of regions along the y-dimension.
        /// </summary>
        [Zenlelio.Micro.Reflection.FunctionProperty]
        public int RegionsY { get; set; }

        /// <summary>
        /// Gets or sets the number of regions along the 3rd dimension.
        /// </summary>
        [Zenlelio.Micro.Reflection.FunctionProperty]
        public int Regions3rd { get; set; }

        /// <summary>
        /// Gets or sets the quality of the automatic registration.
        /// </summary>
        [Zenlelio.Micro.Reflection.FunctionProperty]
        public new Zenlelio.Micro.Processing.Primitives.RegistrationQuality Quality
        {
            // Quality has no field of its own; it reads and writes the nested registration
            // directly.
            get { return this.rigidRegistration.Quality; }
            set { this.rigidRegistration.Quality = value; }
        }

        /// <summary>
        /// Gets or sets the overlap between image tiles in percent of the tile size.
        /// </summary>
        [Zenlelio.Micro.Reflection.FunctionProperty]
        public double TileOverlapPercentage { get; set; }

        public override Zenlelio.Micro.ProgressInfo GetProgressInfo()
        {
            // The field is copied to a local because ExecuteCore sets it to null in its finally
            // block, and this may be called while that happens.
            ImageProcessingFunction.FunctionComposer c = this.composer;
            Zenlelio.Micro.ProgressInfo pi = base.GetProgressInfo();
            if (c != null) return c.GetProgressInfo(pi);
            return pi;
        }

        /// <summary>
        /// Updates function metadata based on parameters and input image.
        /// </summary>
        public override void UpdateMetadata()
        {
            base.UpdateMetadata();

            // With the third dimension off, Regions3rd is ignored and counts as one tile layer.
            int r3 = this.Regions3rd;
            if (this.Dimension3rd == Zenlelio.Micro.Processing.ThirdProcessingDimension.None)
                r3 = 1;

            // The overlap setting is shown only when more than one tile will be produced, e.g. 3 x
            // 3 x 1 = 9 shows it and 1 x 1 x 1 hides it.
            this.Metadata["TileOverlapPercentage"].Visibility =
                (this.RegionsX * this.RegionsY * r3 == 1)
                ? System.Windows.Visibility.Collapsed
                : System.Windows.Visibility.Visible;
        }


        protected override void InitializeOutputImageDocumentOverride(CyriTix.ImageDocument referenceImageDocument, CyriTix.ImageDocument outputImageDocument)
        {
            // The output holds float displacement values: F32Y for 2D processing, GrayFloat when a
            // third dimension is processed.
            CyriTix.PixelType pt = (this.Dimension3rd == Zenlelio.Micro.Processing.ThirdProcessingDimension.None) ? CyriTix.PixelType.Gray32Float : CyriTix.PixelType.Gray32Float;

            outputImageDocument.Initialize(pt, referenceImageDocument.Bounds);
            outputImageDocument.SetMetadata(referenceImageDocument.Metadata.Clone());
            outputImageDocument.Metadata.Scaling = referenceImageDocument.Metadata.Scaling.Clone();
        }

        protected override void ExecuteCore()
        {
            // Every sub-function runs through this composer, so its progress is combined into this
            // function's progress.
            this.composer = new ImageProcessingFunction.FunctionComposer(this);
            try
            {
                // Fusion only needed if number of regions is greater than one!
                FusionTransform fusion = null;

                // Input is cast to ImageDocument here and again before fusion, so a different
                // IImage implementation would fail with an InvalidCastException.
                CyriTix.SubsetBounds allBounds = ((CyriTix.ImageDocument)this.Input).Bounds;

                // The percentage is clipped to 0..50 and turned into a fraction, e.g. 10 becomes
                // 0.1 and 80 becomes 0.5.
                double overlap = Zenlelio.Micro.Processing.Numerics.IpMath.Clip(this.TileOverlapPercentage, 50, 0) / 100;

                int r3 = (this.Dimension3rd == ThirdProcessingDimension.None) ? 1 : this.Regions3rd;
                int imageSizeY = allBounds.SizeY;
                int imageSizeX = allBounds.SizeX;
                // The Z extent is the size along UsedImageDimension, or 1 when no third dimension
                // is processed.
                int imageSizeZ = (this.Dimension3rd != ThirdProcessingDimension.None) ? allBounds.GetSize(this.UsedImageDimension) : 1;

                // Math.Max keeps the layer thickness at least 1 when Regions3rd exceeds the depth,
                // e.g. a depth of 5 with 20 layers still gives 1.
                int tileSizeZ = Math.Max(1, imageSizeZ / r3);
                int tileSizeY = imageSizeY / this.RegionsY;
                int tileSizeX = imageSizeX / this.RegionsX;

                // just for progress information and image size after overlab for fusion this may differ with odd image size
                int tileSize = (this.Dimension3rd != ThirdProcessingDimension.None) ? Math.Min(tileSizeZ, Math.Min(tileSizeX, tileSizeY)) : Math.Min(tileSizeX, tileSizeY);
                // The overlap is based on the smallest tile edge and rounded. Example: a 1000 x
                // 1000 image with 3 x 3 regions gives tiles of 333, and 333 * 0.1 * 0.5 + 0.5 =
                // 17.15, so halfOverlap is 17 and fullOverlap is 34.
                int halfOverlap = (int)(tileSize * overlap * 0.5 + 0.5);
                int fullOverlap = halfOverlap * 2;

                // RegionsX and RegionsY of zero would already have caused a division by zero in
                // the tile size lines above.
                int tileCount = RegionsX * RegionsY * r3;

                // fusion only needed if number of tiles is greater than one
                bool needFusion = tileCount != 1;

                // Each tile runs three sub-functions (subset, registration, disparity), plus one
                // fusion step when needed, e.g. 9 tiles give 1 / 28 per step.
                double executeFraction = 1.0 / (tileCount * 3 + (needFusion ? 1 : 0));

                // The blending width equals the full overlap, so fusion blends exactly the band
                // where neighbouring tiles share pixels.
                if (needFusion)
                {
                    fusion = new FusionTransform();
                    fusion.IsJobmanagerVisible = false;
                    fusion.BlendingOverlap = fullOverlap;
                    // Fusion treats each tile as one item along R, matching the StartR index
                    // assigned to every tile's sub-blocks below.
                    fusion.RegisterDimension = CyriTix.ImageDimension.R;
                    fusion.Dimension3rd = this.Dimension3rd;
                    fusion.RoiThreshold = 0.1f;
                }

                // A single subset cutter is reused; only its SubsetString changes per tile, and
                // its output document is replaced by each run.
                CreateSubsetFlat subset = new CreateSubsetFlat();
                subset.Input = this.Input;
                subset.Output = new CyriTix.ImageDocument();

                // Collects the sub-blocks of every tile's disparity map; it is used only when
                // fusion is needed.
                CyriTix.ImageDocument resultMosaicDocument = new CyriTix.ImageDocument();

                TransformableItemsCollection transformableItemsCollection = new TransformableItemsCollection();
                // All tiles add their parameters to this one entry at index 0, in the same order
                // as their R index.
                transformableItemsCollection.Add(new TransformableItems(null));

                // Settings are copied to the registration once, before the loop, since they do not
                // change between tiles.
                this.rigidRegistration.RegisterDimension = this.RegisterDimension;
                this.rigidRegistration.Dimension3rd = this.Dimension3rd;

                int idx = 0;

                for (int k = 0; k < r3; ++k)
                {
                    // Z layers follow the same start, size and overlap rules as the X tiles
                    // explained below.
                    int start = k * tileSizeZ;

                    int sizeZ = (k == r3 - 1) ? Math.Max(tileSizeZ, imageSizeZ - start + fullOverlap) : tileSizeZ + fullOverlap;

                    // handling of overlap
                    start -= halfOverlap;
                    sizeZ = (start < 0) ? sizeZ - halfOverlap : sizeZ;

                    start = Zenlelio.Micro.Processing.Numerics.IpMath.Clip(start, imageSizeZ - 1, 0);

                    // Rows follow the same start, size and overlap rules as the X tiles explained
                    // below.
                    for (int j = 0; j < this.RegionsY; ++j)
                    {
                        int startY = j * tileSizeY;

                        int sizeY = (j == RegionsY - 1) ? Math.Max(tileSizeY, imageSizeY - startY + fullOverlap) : tileSizeY + fullOverlap;

                        // handling of overlap
                        startY -= halfOverlap;
                        sizeY = (startY < 0) ? sizeY - halfOverlap : sizeY;

                        startY = Zenlelio.Micro.Processing.Numerics.IpMath.Clip(startY, imageSizeY - 1, 0);

                        for (int i = 0; i < this.RegionsX; ++i)
                        {
                            // Cancellation is checked once per tile; returning here skips fusion,
                            // and the finally block still clears the composer.
                            if (this.ExecuteSite.CancellationPending)
                                return;

                            int startX = i * tileSizeX;

                            // Inner tiles are widened by the full overlap; the last tile also
                            // takes the division remainder and is at least one tile wide.
                            int sizeX = (i == RegionsX - 1) ? Math.Max(tileSizeX, imageSizeX - startX + fullOverlap) : tileSizeX + fullOverlap;

                            // handling of overlap

                            startX -= halfOverlap;
                            // The start is moved back by half the overlap; the first tile cannot
                            // extend left, so it loses that half instead. Example with 333-pixel
                            // tiles and halfOverlap 17: tile 0 starts at 0 with width 350, and
                            // tile 1 starts at 316 with width 367.
                            sizeX = (startX < 0) ? sizeX - halfOverlap : sizeX;

                            // Clipping keeps the start inside the image before it is written into
                            // the one-based subset string.
                            startX = Zenlelio.Micro.Processing.Numerics.IpMath.Clip(startX, imageSizeX - 1, 0);

                            // Cut out subset.
                            subset.SubsetString = String.Format("X({0}-{1})|Y({2}-{3})", startX + 1, sizeX + startX + 1, startY + 1, sizeY + startY + 1);

                            // The ranges are one-based, so every zero-based start is shifted by 1.
                            // The used third dimension gets its own range, for example appending a
                            // range for Z.
                            if (this.Dimension3rd != ThirdProcessingDimension.None)
                            {
                                CyriTix.ImageDimension[] dims = allBounds.GetContainedDimensions(false);

                                foreach (CyriTix.ImageDimension id in dims)
                                {
                                    if (this.UsedImageDimension == id)
                                        subset.SubsetString += String.Format("|{0}({1}-{2})", (id).ToString(), (start + 1), ((start + sizeZ) + 1));
                                }
                            }

                            // This produces subset.Output, the tile image that registration and
                            // the disparity map both read.
                            this.composer.ExecuteSubFunction(subset, executeFraction);

                            // Ignore transform here as output gets rejected by disparity map anyway.
                            this.rigidRegistration.Input = subset.Output;
                            this.rigidRegistration.UseDirtyHandling = false;
                            // The same registration instance runs once per tile on the new subset,
                            // with dirty handling turned off just above.
                            this.composer.ExecuteSubFunction(this.rigidRegistration, executeFraction);

                            // The disparity map reads the same tile and the transforms just found
                            // for it, so each map describes only that tile.
                            this.disparityMap.Input = this.rigidRegistration.Input;
                            // With several tiles each map gets a fresh document that is later
                            // added to the mosaic; with one tile it writes Output directly.
                            this.disparityMap.Output = (needFusion) ? new CyriTix.ImageDocument() : this.Output;
                            this.disparityMap.RegistrationItems = this.rigidRegistration.RegistrationItems;
                            this.disparityMap.RegisterDimension = RegisterDimension;                            
                            this.disparityMap.Dimension3rd = Dimension3rd;
                            this.disparityMap.UseDirtyHandling = false;
                            this.composer.ExecuteSubFunction(this.disparityMap, executeFraction);

                            // With one tile, all loops run only once, so this ends the work
                            // without building a mosaic or running fusion.
                            if (!needFusion) break;

                            CyriTix.ImageDocument id0 = this.disparityMap.Output as CyriTix.ImageDocument;

                            // fix subblock offsets

                            foreach (CyriTix.ImageSubBlock isb in id0.SubBlocks)
                            {
                                // Each sub-block's position is reset from tile-local to the
                                // clipped tile start in the full image, and its R index becomes
                                // the tile number.
                                isb.Bounds.StartX = startX;
                                isb.Bounds.StartY = startY;
                                isb.Bounds.StartR = idx;

                                // The third-dimension start is shifted by the layer start instead
                                // of replaced, keeping any offset inside the tile.
                                if (this.Dimension3rd != ThirdProcessingDimension.None)
                                    isb.Bounds.SetStart(this.UsedImageDimension, isb.Bounds.GetStart(this.UsedImageDimension) + start);

                                resultMosaicDocument.SubBlocks.Add(isb);
                            }

                            // recalculate bounds
                            resultMosaicDocument.RecalculateBounds();
                            // Bounds are recalculated after every tile so the mosaic always covers
                            // all sub-blocks added so far.
                            resultMosaicDocument.RaiseDataChanged();

                            if (this.Dimension3rd == ThirdProcessingDimension.None)
                            {
                                // Each tile adds an identity transform (zero translation and
                                // rotation, unit scale), so fusion places the tiles only by their
                                // sub-block offsets; the 3D branch uses three components each.
                                TransformableItems items = transformableItemsCollection[0];
                                items.AppendParameters(new Zenlelio.Micro.Processing.Numerics.Vector(new double[] { 0.0, 0.0 }), new Zenlelio.Micro.Processing.Numerics.Vector(new double[] { 0.0 }), new Zenlelio.Micro.Processing.Numerics.Vector(new double[] { 1.0, 1.0 }), false);
                            }
                            else
                            {
                                TransformableItems items = transformableItemsCollection[0];
                                items.AppendParameters(new Zenlelio.Micro.Processing.Numerics.Vector(new double[] { 0.0, 0.0, 0.0 }), new Zenlelio.Micro.Processing.Numerics.Vector(new double[] { 0.0, 0.0, 0.0 }), new Zenlelio.Micro.Processing.Numerics.Vector(new double[] { 1.0, 1.0, 1.0 }), false);
                            }

                            // idx counts the tiles in X, then Y, then Z order and must stay in
                            // step with the parameter entries appended above.
                            ++idx;
                        }
                    }
                }

                if (needFusion)
                {
                    // The mosaic takes its metadata from the input so that fusion sees the input's
                    // metadata on the mosaic.
                    CyriTix.ImageDocument indoc = (CyriTix.ImageDocument)(this.Input);
                    resultMosaicDocument.SetMetadata(indoc.Metadata.Clone());

                    fusion.Input = resultMosaicDocument;
                    fusion.Output = this.Output;
                    fusion.TransformableItemsCollection = transformableItemsCollection;
                    this.composer.ExecuteSubFunction(fusion, executeFraction);
                }
            }
            finally
            {
                // Cleared even on cancellation or exceptions, so GetProgressInfo falls back to the
                // base progress.
                this.composer = null;
            }
        }

        protected override void PostExecuteOverride()
        {
            base.PostExecuteOverride();
            // After base post-processing, the processed third dimension is recorded in the
            // output's DFT metadata, but only when Output is an ImageDocument.
            CyriTix.ImageDocument dd = this.Output as CyriTix.ImageDocument;

            if (dd != null)
                dd.Metadata.Information.Processing.DFT.ThirdDimension = this.Dimension3rd;
        }

        /// <summary>
        /// Gets the primitive by overriding the base class.
        /// </summary>
        /// <returns>
        /// Returns the processing primitive that can be called recursively.
        /// </returns>
        protected override CyriTix.Primitives.ImageProcessingPrimitive GetPrimitive()
        {
            // Returns no primitive because all work is done in ExecuteCore by the composed
            // sub-functions.
            return null;
        }

        /// <summary>
        /// Gets called after the Input image has changed.
        /// </summary>
        protected virtual void OnInputChanged()
        {
        }

        /// <summary>
        /// Initializes new instance.
        /// </summary>
        private void Init()
        {
            // Both helpers must exist before RegistrationMethod is set on the next lines, since
            // its setter writes rigidRegistration.Options.
            this.rigidRegistration = new Registration();
            this.disparityMap = new DisparityMap();

            // Defaults: translation with isotropic scaling, a 3 x 3 grid, one third-dimension
            // layer and 10 percent overlap.
            this.RegistrationMethod = Zenlelio.Micro.Processing.Primitives.RegistrationMethod.TranslationIsoScaling;
            this.RegionsX = this.RegionsY = 3;
            this.Regions3rd = 1;
            this.TileOverlapPercentage = 10.0;

            // Output slot 0 is filled here so the Output getter and setter have an item to work
            // on.
            this.OutputImages.Add(new CyriTix.ImageDocument());

            this.Metadata.Add(new Zenlelio.Micro.FunctionPropertyMetadata("RegistrationMethod"));
            this.Metadata.Add(new Zenlelio.Micro.FunctionPropertyMetadata("Quality", null, Zenlelio.Micro.Processing.Primitives.RegistrationQuality.Medium, Zenlelio.Micro.ShowAllMode.ShowInAdvMode));
            // The UI range for the overlap is 1..50 percent, while ExecuteCore clips values to
            // 0..50.
            this.Metadata.Add(new Zenlelio.Micro.FunctionPropertyMetadata("TileOverlapPercentage", new Zenlelio.Micro.RangeMetadata(1, 50, 1), this.TileOverlapPercentage));
            this.Metadata.Add(new Zenlelio.Micro.FunctionPropertyMetadata("RegionsX", new Zenlelio.Micro.RangeMetadata(1, 20, 1), this.RegionsX));
            this.Metadata.Add(new Zenlelio.Micro.FunctionPropertyMetadata("RegionsY", new Zenlelio.Micro.RangeMetadata(1, 20, 1), this.RegionsY));

            // Dimension3rd's metadata must already exist in the base class; Regions3rd is then
            // registered as a third-dimension property.
            this.Metadata["Dimension3rd"].ShowAll = Zenlelio.Micro.ShowAllMode.ShowAlways;
            this.MetadataAdd3rd("Regions3rd", new Zenlelio.Micro.RangeMetadata(1, 20, 1), this.Regions3rd, false);

            this.UseTiling = true;
            this.CanRoiProcessing = false;
        }

        /// <summary>
        /// Internal helper class that executes the disparity map calculation.
        /// </summary>
        private class DisparityMap : DimensionSplitter
        {
            /// <summary>
            /// The bounds are stored per accessor call so that the primitive getters can build a
            /// centred transform without extra parameters.
            /// </summary>
            private CyriTix.SubsetBounds inputBounds;
            private CyriTix.SubsetBounds outputBounds;
            /// <summary>
            /// Set only while the base execution runs for a view with a valid transform, and
            /// cleared right after; when null, GetOriginTransform returns the starting matrix.
            /// </summary>
            private View currentView;

            public DisparityMap()
            {
                this.UseTiling = true;
                this.IsJobmanagerVisible = false;
            }

            /// <summary>
            /// Transforms produced by the registration for this tile, keyed by item key and by
            /// index along RegisterDimension.
            /// </summary>
            public TransformableItemsCollection RegistrationItems { get; set; }

            public CyriTix.IImage Input
            {
                [Zenlelio.Micro.Reflection.PublicAPI]
                get { return this.InputImages.GetItemSafe(0); }
                set { this.InputImages.SetItemSafe(0, value); }
            }

            public CyriTix.IImage Output
            {
                get { return this.OutputImages.GetItemSafe(0); }
                set { this.OutputImages.SetItemSafe(0, value); }
            }

            /// <summary>
            /// Replaces the base metadata update and only refreshes the register-dimension
            /// metadata.
            /// </summary>
            public override void UpdateMetadata()
            {
                this.UpdateRegisterDimensionMetadata();
            }

            protected override void InitializeOutputImageDocumentOverride(CyriTix.ImageDocument referenceImageDocument, CyriTix.ImageDocument outputImageDocument)
            {
                // This chooses the same pixel types as the enclosing class, so tile maps and the
                // fused output share one format.
                CyriTix.PixelType pt = (this.Dimension3rd == Zenlelio.Micro.Processing.ThirdProcessingDimension.None) ? CyriTix.PixelType.Gray32Float : CyriTix.PixelType.Gray32Float;

                outputImageDocument.Initialize(pt, referenceImageDocument.Bounds);
                outputImageDocument.SetMetadata(referenceImageDocument.Metadata.Clone());
            }

            protected override void ExecuteImageAccessorArray(CyriTix.ImageAccessor[] inputImageAccessorArray, CyriTix.ImageAccessor[] outputImageAccessorArray)
            {
                // The tile and block modes are set on every call, before the base class splits the
                // work into tiles or blocks.
                this.TileMode = CyriTix.Primitives.Image2dTileMode.MagnifyFactor1_Minification;
                this.BlockMode = CyriTix.Primitives.Image3dTileMode.MagnifyFactor1_Minification1;

                this.inputBounds = inputImageAccessorArray[0].Bounds.Clone();
                this.outputBounds = outputImageAccessorArray[0].Bounds.Clone();

                // Key "0" is tried first; only if the collection lacks it is a key computed from
                // the current input bounds.
                string itemKey = "0";

                TransformableItemsCollection tic = this.RegistrationItems;

                if (!tic.Contains(itemKey))
                    itemKey = this.GetTransformableItemKey(this.inputBounds);

                // RegistrationItems only defined for the (overlapping part of) dimension(sof) the input images.
                // else we would need to calculate the current view everytime somewhere
                // and also do things for 'simple' translation
                if (tic.Contains(itemKey))
                {
                    // The view is looked up by this accessor's start along RegisterDimension,
                    // written with the invariant culture.
                    int currentIndex = this.inputBounds.GetStart(this.RegisterDimension);

                    if (tic[itemKey].Contains(currentIndex.ToString(System.Globalization.CultureInfo.InvariantCulture)))
                    {
                        View cur = tic[itemKey, currentIndex];

                        if (cur.TransformValid)
                        {
                            this.currentView = cur;
                            // The input is passed as null because the map is generated from the
                            // transform matrix alone; currentView is cleared right after.
                            base.ExecuteImageAccessorArray(null, outputImageAccessorArray);
                            this.currentView = null;
                            return;
                        }
                    }
                }

                // fill with zeroes outside from overlaping area
                outputImageAccessorArray[0].Fill(0.0f);
            }

            protected override void Execute3d(CyriTix.Primitives.Image3d[] inputs3d, CyriTix.Primitives.Image3d[] outputs3d, BlockContext blockContext)
            {
                // The 3D output is re-initialized as GrayFloat with an empty border before the
                // affine map writes into it.
                outputs3d[0].Initialize(outputs3d[0].Width, outputs3d[0].Height, outputs3d[0].Depth, CyriTix.PixelType.Gray32Float, CyriTix.Primitives.Image3dBorder.Empty);

                // A new primitive with a centred matrix is built for each block from currentView
                // and the stored bounds.
                Zenlelio.Micro.Processing.Primitives.AffineMap3d affineMap3d = this.Get3dPrimitive();

                // The matrix is adjusted for this block's position before running, and the execute
                // site is attached only for the call.
                affineMap3d.ModifyMatrix(blockContext);
                affineMap3d.ExecuteSite = this.ExecuteSite;
                affineMap3d.Execute(null, outputs3d[0]);
                affineMap3d.ExecuteSite = null;
            }

            protected override void Execute2d(CyriTix.Primitives.Image2d[] inputs2d, CyriTix.Primitives.Image2d[] outputs2d, TileContext tileContext)
            {
                // The 2D output is re-initialized in place as F32Y, replacing its earlier data.
                outputs2d[0].InitializeFrom(outputs2d[0], CyriTix.Primitives.Image2dInitializeModes.Dispose, CyriTix.PixelType.Gray32Float);

                Zenlelio.Micro.Processing.Primitives.AffineMap2d affineMap2d = this.Get2dPrimitive();

                affineMap2d.ModifyMatrix(tileContext);
                affineMap2d.ExecuteSite = this.ExecuteSite;
                affineMap2d.Execute(null, outputs2d[0]);
                affineMap2d.ExecuteSite = null;
            }

            protected override CyriTix.Primitives.ImageProcessingPrimitive GetPrimitive()
            {
                // The 2D or 3D primitive is chosen by whether the data is multi-dimensional.
                if (!this.IsMultiDimensional) return this.Get2dPrimitive();
                return this.Get3dPrimitive();
            }

            protected virtual string GetTransformableItemKey(CyriTix.SubsetBounds subsetBounds)
            {
                // The key is derived from the full input bounds, the given subset, the used
                // dimension and the register dimension.
                return TransformableItemsCollection.GetTransformableItemKey(((CyriTix.ImageDocument)(this.InputImages[0])).Bounds, subsetBounds, this.UsedImageDimension, this.RegisterDimension);
            }

            protected virtual Zenlelio.Micro.Processing.Numerics.Matrix GetOriginTransform(View currentView, CyriTix.SubsetBounds inputBounds, CyriTix.SubsetBounds outputBounds)
            {
                // Without a current view, this matrix is returned as created.
                Zenlelio.Micro.Processing.Numerics.Matrix affine = new Zenlelio.Micro.Processing.Numerics.Matrix(3, 4, true);

                if (currentView != null)
                {
                    CyriTix.ImageDimension dim = this.UsedImageDimension;

                    Zenlelio.Micro.Processing.Numerics.Vector origIn = null;
                    Zenlelio.Micro.Processing.Numerics.Vector origOut = null;

                    if (inputBounds != null && outputBounds != null)
                    {
                        // Origins are the integer centres of the bounds; for example, start 316
                        // and size 367 give 367 / 2 + 316 = 499.
                        origIn = new Zenlelio.Micro.Processing.Numerics.Vector(new double[] { inputBounds.SizeX / 2 + inputBounds.StartX, inputBounds.SizeY / 2 + inputBounds.StartY, 0.0f });
                        origOut = new Zenlelio.Micro.Processing.Numerics.Vector(new double[] { outputBounds.SizeX / 2 + outputBounds.StartX, outputBounds.SizeY / 2 + outputBounds.StartY, 0.0f });

                        // The third origin component is filled only when the used dimension is
                        // neither X nor Y, and otherwise stays 0.
                        if (dim != CyriTix.ImageDimension.X && dim != CyriTix.ImageDimension.Y)
                        {
                            origIn[2] = (inputBounds.GetSize(dim) / 2 + inputBounds.GetStart(dim));
                            origOut[2] = (outputBounds.GetSize(dim) / 2 + outputBounds.GetStart(dim));
                        }
                    }

                    Zenlelio.Micro.Processing.Numerics.Matrix m = currentView.Matrix;

                    // For landmark, registration and point views, both origins are negated. If the
                    // two vectors compare unequal, the matrix is re-centred from the input origin
                    // to the output origin;
                    // otherwise the view matrix is used as it is.
                    if (currentView.Modality == Modality.Landmarks || currentView.Modality == Modality.Registrations || currentView.Modality == Modality.Points)
                    {
                        affine = m;

                        if (origIn != null && origOut != null)
                        {
                            origIn *= -1;
                            origOut *= -1;

                            if (origIn != origOut)
                                affine = new Zenlelio.Micro.Processing.Numerics.Matrix(((double[,])m.GetOriginTransform(origIn, origOut)));
                        }

                        return affine;
                    }

                    // For all other modalities, the matrix is re-centred from the input centre to
                    // the output centre when both bounds were given.
                    if (origIn != null && origOut != null)
                        affine = new Zenlelio.Micro.Processing.Numerics.Matrix(((double[, ])m.GetOriginTransform(origIn, origOut)));
                    else
                        affine = m;
                }

                return affine;
            }

            private Zenlelio.Micro.Processing.Primitives.AffineMap2d Get2dPrimitive()
            {
                // A new primitive is created each time, so matrix changes made by ModifyMatrix
                // never carry over to the next tile.
                return new Zenlelio.Micro.Processing.Primitives.AffineMap2d() { Matrix = (double[, ])this.GetOriginTransform(this.currentView, this.inputBounds, this.outputBounds) };
            }

            private Zenlelio.Micro.Processing.Primitives.AffineMap3d Get3dPrimitive()
            {
                return new Zenlelio.Micro.Processing.Primitives.AffineMap3d() { Matrix = (double[, ])this.GetOriginTransform(this.currentView, this.inputBounds, this.outputBounds) };
            }
        }

        /// <summary>
        /// Helper class, internal.
        /// </summary>
        private sealed class Registration : Zenlelio.Micro.Processing.RigidRegistrationBase
        {
            public Registration()
            {
                // Fixed stopping rules for the per-tile registration: at most 40 iterations or a
                // step below 1e-5.
                this.MaxIterations = 40;
                this.Epsilon = 0.00001;

                this.IsJobmanagerVisible = false;
            }

            /// <summary>
            /// These `new` members make protected base settings reachable from the enclosing class.
            /// </summary>
            public new CyriTix.ImageDimension RegisterDimension
            {
                get { return base.RegisterDimension; }
                set { base.RegisterDimension = value; }
            }

            public new Zenlelio.Micro.Processing.Primitives.RegistrationQuality Quality
            {
                get { return base.Quality; }
                set { base.Quality = value; }
            }

            public new TransformableItemsCollection RegistrationItems
            {
                get { return base.RegistrationItems; }
                set { base.RegistrationItems = value; }
            }

            public new Zenlelio.Micro.Processing.Primitives.RigidOptions Options
            {
                get { return base.Options; }
                set { base.Options = value; }
            }

            public override void UpdateMetadata()
            {
                // Only the register-dimension metadata is refreshed; the base implementation is
                // not called.
                this.UpdateRegisterDimensionMetadata();
            }
        }
    }
}
