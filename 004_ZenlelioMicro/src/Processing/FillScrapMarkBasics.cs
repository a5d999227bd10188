/*
 * Runs one of four region operations on a grayscale image, chosen by the FunctionSelect string
 * that each subclass sets. ExecuteImageAccessor2dArray runs up to four passes of the base tile
 * loop, and each pass calls Execute2d, which sets up a fresh TmFillScrapMarkBasics2d per tile
 * according to processingPass. An image that fits in one tile is finished in pass 0. Otherwise
 * pass 1 fills a Gray32 helper image and stores each tile's attributes in allCompAttr, and pass 2
 * reads the helper with a border. The attributes are then condensed image-wide, and pass 3 writes
 * the output.
 */
using System;
using Zenlelio.Micro;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    public class FillScrapMarkBasics : ImageProcessingFunction2In1Out
    {
        /// <summary>
        /// Current pass, 0 to 3, set before each run of the tile loop and read by Execute2d and
        /// GetBorder2d. Execute2d sets it to -1 after processing the whole image as one tile, which
        /// makes ExecuteImageAccessor2dArray stop after pass 0.
        /// </summary>
        private int processingPass;
        /// <summary>
        /// Region data for the whole image, recreated on every run, filled per tile in pass 1 and
        /// handed back per tile in passes 2 and 3.
        /// </summary>
        private TmFillScrapMarkHelper2d.AllCompAttr allCompAttr;
        /// <summary>
        /// Recorded per run so that pass 3 can give the output the input's type instead of the
        /// helper's Gray32.
        /// </summary>
        private PixelType inputPixelType;
        private int testMode;
        /// <summary>
        /// Not null only between PreExecuteOverride and PostExecuteOverride; it runs every pass and
        /// supplies progress.
        /// </summary>
        private FunctionComposer composer;

        public FillScrapMarkBasics()
        {
            // Limit kernel width to tile size, because function relies on availablity of orthogonal surrouding tiles.
            TileMode = Image2dTileMode.TwoD_KernelWidthMinusOne;

            MinArea = 10;
            Metadata.Add(new FunctionPropertyMetadata("MinArea", new RangeMetadata(1, UInt32.MaxValue, 1), MinArea));
            Metadata["MinArea"].ShowAll = ShowAllMode.ShowAll_FunctionEditor_ValueInspector;

            MaxArea = 10000;
            Metadata.Add(new FunctionPropertyMetadata("MaxArea", new RangeMetadata(1, UInt32.MaxValue, 1), MaxArea));
            Metadata["MaxArea"].ShowAll = ShowAllMode.ShowAll_FunctionEditor_ValueInspector;

            SelectInRange = true;
            Metadata.Add(new FunctionPropertyMetadata("SelectInRange", null, SelectInRange, ShowAllMode.ShowAll_FunctionEditor_ValueInspector));

            SelectMarked = true;
            Metadata.Add(new FunctionPropertyMetadata("SelectMarked", null, SelectMarked, ShowAllMode.ShowAll_FunctionEditor_ValueInspector));

            LabelBackground = false;
            Metadata.Add(new FunctionPropertyMetadata("LabelBackground", null, LabelBackground, ShowAllMode.ShowAll_FunctionEditor_ValueInspector));

            LocalLabels = false;
            Metadata.Add(new FunctionPropertyMetadata("LocalLabels", null, LocalLabels, ShowAllMode.ShowAll_FunctionEditor_ValueInspector));

            TestMode = 0x0000;
            Metadata.Add(new FunctionPropertyMetadata("TestMode", new RangeMetadata(0x0000, 0xffff, 1), 0x0000, ShowAllMode.ShowAll_FunctionEditor_ValueInspector));

            // Workaround. See TAI 176329
            FunctionPropertyMetadata tmp = null;
            // Reuses an existing Input2 entry or adds one, so Metadata["Input2"] always exists
            // afterwards; the MarkRegions constructor indexes it directly.
            if (!Metadata.TryGetValue("Input2", out tmp))
            {
                tmp = new FunctionPropertyMetadata("Input2");
                Metadata.Add(tmp);
            }
            tmp.ShowAll = ShowAllMode.ShowAll_FunctionEditor_ValueInspector;

            // testMode is still 0 here, so this returns at once; the TestMode assignment above
            // never reached ApplyTestMode either, because the setter only applies changed values.
            ApplyTestMode(testMode);
        }

        // Properties ---------------------------------------------------------------------------

        [FunctionProperty()]
        public Int64 MinArea { get; set; }

        [FunctionProperty()]
        public Int64 MaxArea { get; set; }

        [FunctionProperty()]
        public bool SelectInRange { get; set; }

        [FunctionProperty()]
        public bool SelectMarked { get; set; }

        [FunctionProperty()]
        public bool LabelBackground { get; set; }

        [FunctionProperty()]
        public bool LocalLabels { get; set; }

        [FunctionProperty()]
        public int TestMode
        {
            get
            {
                return testMode;
            }
            set
            {
                // Tile size and thread count change only when the mode differs, so setting the
                // same mode again does not reapply it.
                if (testMode != value)
                {
                    testMode = value;
                    ApplyTestMode(testMode);
                }
            }
        }

        // Properties for inheriting functions
        protected string FunctionSelect { get; set; }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Delegates to a new worker, so the accepted pixel types are exactly those of
            // TmFillScrapMarkBasics2d.
            return new TmFillScrapMarkBasics2d().SupportsInputPixelType(pixelType);
        }

        public override Zenlelio.Micro.ProgressInfo GetProgressInfo()
        {
            // Call base here in order to return the progress info of the underlying image processing function.
            ProgressInfo progressInfo = base.GetProgressInfo();

            FunctionComposer c = this.composer;
            // Outside an execution the composer is null and the base progress info is returned
            // unchanged.
            return c != null ? c.GetProgressInfo(progressInfo) : progressInfo;
        }

        protected override void PreExecuteOverride()
        {
            base.PreExecuteOverride();

            composer = new FunctionComposer(this);
        }

        protected override void PostExecuteOverride()
        {
            composer = null;

            base.PostExecuteOverride();
        }

        protected override void ExecuteImageAccessor2dArray(ImageAccessor[] argInputImageAccessorArray, ImageAccessor[] argOutputImageAccessorArray)
        {
            // Check if input image is grayscale image
            if (argInputImageAccessorArray[0] != null && PixelHelper.GetIsColor(argInputImageAccessorArray[0].PixelType))
                throw ProcessingExceptionHelper.CannotProcessColorImages(Name, 0, null);

            allCompAttr = new TmFillScrapMarkHelper2d.AllCompAttr();
            ImageAccessor inputImage = argInputImageAccessorArray[0];
            // With a single input the mark image is null; it is only passed on when FunctionSelect
            // is MarkRegions.
            ImageAccessor inputMarkImage = (argInputImageAccessorArray.Length > 1) ? argInputImageAccessorArray[1] : null;
            ImageAccessor outputImage = argOutputImageAccessorArray[0];
            inputPixelType = inputImage.PixelType;
            // Must be 0 for the first pass; a previous run leaves 3 or -1 in this field.
            processingPass = 0;

            // 1. Pass
            ImageAccessor[] inputImages;
            if (FunctionSelect == "MarkRegions")
            {
                inputImages = new ImageAccessor[] { inputImage, inputMarkImage };
            }
            else
            {
                inputImages = new ImageAccessor[] { inputImage };
            }
            var outputImages = new ImageAccessor[] { outputImage };
            // Pass 0 writes the output only when the image is one tile; with several tiles
            // Execute2d leaves everything untouched in this pass.
            composer.ExecuteDelegateFunction(base.ExecuteImageAccessor2dArray, inputImages, outputImages, 0.25);
            if (processingPass < 0)    // the tile processing framework has already processed the entire image
                return;

            // 2. Pass
            processingPass = 1;
            // Carries per-pixel results from pass 1 through passes 2 and 3 and is disposed at the
            // end of the method.
            ImageAccessor helperImage = ImageAccessor.CreateStandaloneInstance(inputImage.Bounds, PixelType.Gray32);
            outputImages = new ImageAccessor[] { helperImage };
            composer.ExecuteDelegateFunction(base.ExecuteImageAccessor2dArray, inputImages, outputImages, 0.25);
            CheckAllCompAttr();

            // 3. Pass
            processingPass = 2;
            inputImages = new ImageAccessor[] { helperImage };
            // Pass 2 writes no image; it only reads the helper, with the one-pixel border from
            // GetBorder2d.
            outputImages = new ImageAccessor[] {};
            composer.ExecuteDelegateFunction(base.ExecuteImageAccessor2dArray, inputImages, outputImages, 0.25);
            CheckAllCompAttr();
            // Runs once on the attributes of all tiles between pass 2 and pass 3, so every tile in
            // pass 3 receives the merged data.
            GlobalLabelCondensation(allCompAttr);

            // 4. Pass
            processingPass = 3;
            inputImages = new ImageAccessor[] { helperImage };
            outputImages = new ImageAccessor[] { outputImage };
            // Reads the helper and writes the final result into the caller's output image.
            composer.ExecuteDelegateFunction(base.ExecuteImageAccessor2dArray, inputImages, outputImages, 0.25);
            CheckAllCompAttr();
            helperImage.Dispose();
        }

        protected override void Execute2d(Image2d[] inputs, Image2d[] outputs, TileContext tileContext)
        {
            // A new worker is made for every tile and pass, so anything that must survive between
            // tiles or passes goes through allCompAttr or the helper image.
            TmFillScrapMarkBasics2d tmFillScrapMarkBasics2d = new TmFillScrapMarkBasics2d();

            tmFillScrapMarkBasics2d.FunctionSelect = FunctionSelect;
            tmFillScrapMarkBasics2d.ProcessingPass = processingPass;
            tmFillScrapMarkBasics2d.TileContext = tileContext;

            tmFillScrapMarkBasics2d.MinArea = MinArea;
            tmFillScrapMarkBasics2d.MaxArea = MaxArea;
            tmFillScrapMarkBasics2d.SelectInRange = SelectInRange;
            tmFillScrapMarkBasics2d.SelectMarked = SelectMarked;
            tmFillScrapMarkBasics2d.LabelBackground = LabelBackground;
            tmFillScrapMarkBasics2d.LocalLabels = LocalLabels;

            tmFillScrapMarkBasics2d.Inputs2d = inputs;
            tmFillScrapMarkBasics2d.Outputs2d = outputs;

            switch (processingPass)
            {
                case 0:
                    // Example: a 1x1 tile grid is processed here in one call and leaves -1, while
                    // a 2x1 grid returns without touching inputs or outputs.
                    if (IsSingleImage(tileContext))
                    {
                        outputs[0].InitializeFrom(inputs[0], Image2dInitializeModes.Extent);
                        tmFillScrapMarkBasics2d.Execute();
                        processingPass = -1;
                        return;
                    }
                    else
                    {
                        processingPass = 0;
                        return;
                    }
                case 1:
                    // In pass 1 the output is the helper image, so it is set up as Gray32.
                    outputs[0].InitializeFrom(inputs[0], Image2dInitializeModes.Extent, PixelType.Gray32);
                    break;
                case 2:
                    // Gives the tile the attributes entered for it during pass 1.
                    tmFillScrapMarkBasics2d.Attributes = allCompAttr.FetchTileLabelData(tileContext);
                    break;
                case 3:
                    outputs[0].InitializeFrom(inputs[0], Image2dInitializeModes.Extent, inputPixelType);
                    // By now Condense has run, so each tile gets the merged image-wide data.
                    tmFillScrapMarkBasics2d.Attributes = allCompAttr.FetchTileLabelData(tileContext);
                    break;
                default:
                    TmFillScrapMarkHelper2d.TmFillScrapMarkHelper2dError("[101] Illegal processing pass");
                    break;
            }

            // ExecuteSite is given to the worker only for this call and cleared afterwards.
            tmFillScrapMarkBasics2d.ExecuteSite = base.ExecuteSite;
            tmFillScrapMarkBasics2d.Execute();
            tmFillScrapMarkBasics2d.ExecuteSite = null;

            if (processingPass == 1)
            {
                // Only pass 1 stores the worker's attributes, keyed by the tile context; passes 2
                // and 3 get them back through FetchTileLabelData.
                allCompAttr.EnterTileLabelData(tmFillScrapMarkBasics2d.Attributes, tileContext);
            }
        }

        protected override Image2dBorder GetBorder2d()
        {
            switch (processingPass)
            {
                case 0:
                    return Image2dBorder.Empty;
                case 1:
                    return Image2dBorder.Empty;
                case 2:
                    // Only pass 2 reads one pixel beyond every tile edge, so the worker sees the
                    // adjacent rows and columns of neighbouring tiles; past the image edge it is 0 (no
                    // label), so no pair points outside the tile grid.
                    return new Image2dBorder(1, BorderMode.Zero);
                case 3:
                    return Image2dBorder.Empty;
                default:
                    return Image2dBorder.Empty;
            }
        }

        // private region: ----------------------------------------------------------------------

        private bool IsSingleImage(TileContext tileContext)
        {
            // True only when the tile grid is at most one tile wide and one tile high.
            return (tileContext.CountX <= 1 && !(tileContext.CountY > 1));
        }

        // See TAI 177465
        private void ApplyTestMode(int testMode)
        {
            if (testMode == 0)
                return;

            if (testMode == 1)
            {
                this.TileSize = 1000000;
                this.MaxThreadCount = 1;
                return;
            }

            // Other modes drop bit 0. The low four bits of the rest set TileSize to 10000 shifted
            // left by their value minus one, and the next two bits set MaxThreadCount to a power
            // of two. Example: 0x46 gives tmp 0x23, low bits 3, TileSize 10000 << 2 = 40000; (0x23
            // >> 4) & 3 = 2 gives MaxThreadCount 4.
            int tmp = testMode >> 1;
            if (((tmp >> 0) & 15) != 0)
                this.TileSize = 10000 << (((tmp >> 0) & 15) - 1);
            this.MaxThreadCount = 1 << (((tmp >> 4) & 3));
        }

        private TmFillScrapMarkHelper2d.LabelFunction GetLabelFunction(string functionSelect)
        {
            TmFillScrapMarkHelper2d.LabelFunction f = null;

            // Maps FunctionSelect to the label function used by Condense; an unrecognized name
            // leaves f null.
            switch (functionSelect)
            {
                case "FillHoles":
                    f = TmFillScrapMarkHelper2d.FuncFillHoles();
                    break;
                case "Scrap":
                    f = TmFillScrapMarkHelper2d.FuncScrap(MinArea, MaxArea, SelectInRange);
                    break;
                case "MarkRegions":
                    f = TmFillScrapMarkHelper2d.FuncMarkRegions(SelectMarked);
                    break;
                case "LabelImage":
                    f = TmFillScrapMarkHelper2d.FuncLabelImage(LabelBackground, LocalLabels);
                    break;
            }
            return f;
        }

        private void GlobalLabelCondensation(TmFillScrapMarkHelper2d.AllCompAttr allAttributes)
        {
            TmFillScrapMarkHelper2d.LabelFunction f = GetLabelFunction(FunctionSelect);
            var condensation = new TmFillScrapMarkHelper2d.Pass_Condensation();
            // Condense receives the attributes of all tiles together as one array.
            condensation.Condense(f, allAttributes.FetchArray());
        }

        private void CheckAllCompAttr()
        {
        }
    }
}
