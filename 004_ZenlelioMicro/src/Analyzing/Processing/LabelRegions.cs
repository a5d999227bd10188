/*
 * Paints the regions stored by an earlier 2D analysis into the output image, plane by plane and
 * channel by channel. InitializeOutputImageDocumentOverride sets the output's pixel type and
 * either fills it by converting the input or initializes it from the input's layout.
 * PreExecuteOverride clones the input's analysis setting, which ExecuteCore and LabelImage then
 * read. ExecuteCore walks the XY planes and, for each region class, picks the output channel. It
 * then paints that channel tile by tile through LabelTile or LabelTileAsParallel. LabelImage
 * chooses what to paint and with what value from the shared LabelRegionsKind, LabelRegionsValue,
 * Value and Color settings.
 */
namespace Zenlelio.Micro.Analyzing.Processing
{
    #region using directives


    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Windows.Media;

    using Zenlelio.Micro;
    using CyriTix;
    using CyriTix.Primitives;
    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Processing;
    using Zenlelio.Micro.Document;
    using Zenlelio.Micro.Metadata;
    using CyriTix.View;
    using Zenlelio.Micro.Analyzing.Regions;

    #endregion

    /// <summary>
    /// Declared for 2D image collections only, without host tiling, async execution, ROIs or
    /// in-place output; ExecuteCore splits planes and tiles on its own.
    /// </summary>
    [ImageProcessing(AffectedImageParts.Pixels, CanProcessMultiBlockImages = false, CanExecuteAsync = false, CanUseDirtyHandling = false, CanProcessInPlace = false, CanProcessRois = false, SupportedImageTypes = SupportedImageTypes.IImage)]
    [Function("LabelRegions", "Labels the regions into an image.")]
    public sealed class LabelRegions : ImageProcessingFunction1In1Out
    {
        #region Construction

        /// <summary>
        /// Uses one thread and no host tiling, since ExecuteCore runs its own plane and tile loops.
        /// TileSize is 16 &lt;&lt; 20 = 16,777,216 and is passed to AnalysisImageTileCollection for
        /// each region class. By default whole regions are painted with the constant Value 65535,
        /// the largest 16-bit unsigned value, and Magenta serves ConstantColor.
        /// </summary>
        public LabelRegions()
        {
            this.UseTiling = false;
            this.TileSize = 16 << 20;
            this.MaxThreadCount = 1;
            this.UseDirtyHandling = false;
            this.CanProcessInplace = false;
            this.AcceptTileSize = true;
            this.ProcessingDimension = ImageDimension.None;

            this.LabelRegionsKind = LabelRegionsKind.Region;
            this.LabelRegionsValue = LabelRegionsValue.Constant;

            this.OutputPixelTypeMode = OutputPixelTypeMode.TakeInputPixelType;
            // Read only when OutputPixelTypeMode is TakeOutputPixelType; the default mode keeps
            // the input pixel type.
            this.OutputPixelType = PixelType.Gray16;
            this.Value = 65535;

            this.Color = Colors.Magenta;

            this.TestRepeatCount = 1;
        }

        #endregion

        #region Processing Parameters

        public LabelRegionsKind LabelRegionsKind { get; set; }
        /// <summary>
        /// The three colour choices of this setting also force a colour output pixel type in
        /// InitializeOutputImageDocumentOverride.
        /// </summary>
        public LabelRegionsValue LabelRegionsValue { get; set; }

        public PixelType OutputPixelType { get; set; }
        public OutputPixelTypeMode OutputPixelTypeMode { get; set; }

        /// <summary>
        /// When true the output is filled by running ChangePixelType on the input; when false it is
        /// set up through InitializeFrom with plane information.
        /// </summary>
        public bool CopyInputImage { get; set; }

        /// <summary>
        /// Label value for LabelRegionsValue.Constant, while Color serves ConstantColor.
        /// </summary>
        public double Value { get; set; }
        public double ValueG { get; set; }
        public double ValueB { get; set; }
        public Color Color { get; set; }

        /// <summary>
        /// Number of labelling passes per tile; the default of 1 paints each tile once.
        /// </summary>
        public int TestRepeatCount { get; set; }
        /// <summary>
        /// Selects LabelTileAsParallel instead of LabelTile for every tile.
        /// </summary>
        public bool TestExecuteParallel { get; set; }

        /// <summary>
        /// Set in PreExecuteOverride from the input. It maps region class names to output channels
        /// and supplies the class colour map. When null, every class goes to channel 0 and
        /// ClassColor paints nothing.
        /// </summary>
        public ImageAnalysisSetting ImageAnalysisSetting { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Every input pixel type is accepted; the output type is settled in
        /// InitializeOutputImageDocumentOverride.
        /// </summary>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return true;
        }
        /// <summary>
        /// Prepares the output document: chooses its pixel type, fills or initializes it from the
        /// reference, then aligns the pixel-type metadata and display channels with that type.
        /// </summary>
        protected override void InitializeOutputImageDocumentOverride(ImageDocument referenceImageDocument, ImageDocument outputImageDocument)
        {
            if (referenceImageDocument == null)
            {
                return;
            }

            // Pyramid subblocks are removed before the check below, so an output that is the
            // reference itself also loses them.
            outputImageDocument.RemovePyramidSubblocks(true, true);
            ImageDocumentWrapper normalWrapper = referenceImageDocument as ImageDocumentWrapper;
            // An output that is the reference, or the document the reference wraps, is the same
            // document and is not initialized again.
            if (outputImageDocument == referenceImageDocument ||
                (normalWrapper != null && outputImageDocument == normalWrapper.WrappedDocument))
            {
                return;
            }

            this.SkipChannelsOutsideWrappedRegion(normalWrapper, outputImageDocument);

            ImageInitializeModes mode = ImageInitializeModes.AcquisitionInformation | ImageInitializeModes.Pixels;

            if (referenceImageDocument.PixelType == outputImageDocument.PixelType &&
                outputImageDocument.Bounds.Dimensionality >= 2 &&
                referenceImageDocument.Bounds.Dimensionality >= 2 &&
                outputImageDocument.Bounds.Matches(referenceImageDocument.Bounds, SubsetComparisonMode.DimensionType))
            {
                mode = mode | ImageInitializeModes.BoundingInformation;
            }
            else
            {
                mode = mode | ImageInitializeModes.PlaneSize;
            }

            // Example: a Gray16 input keeps Gray16 under the default TakeInputPixelType. With
            // UniqueColor it becomes the colour type that GetColorPixelType returns for Gray16.
            PixelType pixelType;
            switch (this.OutputPixelTypeMode)
            {
                case OutputPixelTypeMode.TakeInputPixelType:
                    pixelType = referenceImageDocument.PixelType;
                    break;
                case OutputPixelTypeMode.TakeOutputPixelType:
                    pixelType = this.OutputPixelType;
                    break;
                default:
                    pixelType = referenceImageDocument.PixelType;
                    break;
            }
            switch (this.LabelRegionsValue)
            {
                case LabelRegionsValue.ConstantColor:
                case LabelRegionsValue.UniqueColor:
                case LabelRegionsValue.ClassColor:
                    pixelType = pixelType.GetColorPixelType();
                    break;
            }

            if (this.CopyInputImage)
            {
                ChangePixelType changePixelType = new ChangePixelType();
                changePixelType.PixelType = pixelType;
                changePixelType.Input = referenceImageDocument;
                changePixelType.Output = outputImageDocument;
                changePixelType.Execute();
            }
            else
            {
                mode = ImageInitializeModes.AcquisitionInformation | ImageInitializeModes.Pixels | ImageInitializeModes.PlaneSize | ImageInitializeModes.Planes;
                outputImageDocument.InitializeFrom(referenceImageDocument, mode, pixelType);
            }

            // Written after either branch, so the image and every channel report the chosen pixel
            // type and bit count whatever ChangePixelType or InitializeFrom set.
            outputImageDocument.Metadata.Information.Image.PixelType = pixelType;
            outputImageDocument.Metadata.Information.Image.ComponentBitCount = pixelType.GetComponentBitCount();

            foreach (DimensionChannelMetadata cmd in outputImageDocument.Metadata.Information.Image.Dimensions.Channels)
            {
                cmd.PixelType = pixelType;
                cmd.ComponentBitCount = pixelType.GetComponentBitCount();
            }

            // All display channels are switched to colour mode for the labelled output.
            foreach (ChannelSetting ch in outputImageDocument.Metadata.DisplaySetting.Channels)
            {
                ch.ColorMode = ChannelColorModes.Color;
            }
        }

        /// <summary>
        /// Only the first input is read. If it is not an ImageDocument, the property keeps its
        /// previous value. If its setting is missing or of another type, the property becomes null.
        /// </summary>
        protected override void PreExecuteOverride()
        {
            base.PreExecuteOverride();

            ImageDocument inputImageDocument = this.InputImages[0] as ImageDocument;
            if (inputImageDocument == null)
            {
                return;
            }

            ImageAnalysisSetting iasIn = inputImageDocument.ImageAnalysisSetting as ImageAnalysisSetting;
            this.ImageAnalysisSetting = iasIn != null ? iasIn.Clone() as ImageAnalysisSetting : null;
        }
        /// <summary>
        /// Raises the data-changed notification and flags the output as modified, so the painted
        /// pixels are reported to its users.
        /// </summary>
        protected override void PostExecuteOverride()
        {
            base.PostExecuteOverride();

            ImageDocument outputImageDocument = (ImageDocument)this.Output;
            outputImageDocument.RaiseDataChanged();
            outputImageDocument.IsModified = true;
        }

        /// <summary>
        /// Only XY processing is handled; the constructor sets that dimension, and any other value
        /// exits without painting. Input and output are each split into one sub-accessor per XY
        /// plane and paired by index. Plane i of the input therefore supplies the regions painted
        /// into plane i of the output.
        /// </summary>
        protected override void ExecuteCore()
        {
            if (ProcessingDimension != ImageDimension.None)
            {
                return;
            }

            ImageDocument inputImageDocument = this.InputImages[0] as ImageDocument;
            if (inputImageDocument == null)
            {
                return;
            }
            ImageDocument outputImageDocument = this.OutputImages[0] as ImageDocument;
            if (outputImageDocument == null)
            {
                return;
            }

            ImageDocument outputImage = outputImageDocument;

            ImageAccessorCollection inputSubs = inputImageDocument.CreateAccessor().Split3d(ProcessingDimension);
            ImageAccessorCollection outputSubs = outputImage.CreateAccessor().Split3d(ProcessingDimension);

            if (inputSubs.Count != outputSubs.Count)
            {
                // writing output is currently only plane level
                return;
            }

            int planeCount = inputSubs.Count;
            for (int i = 0; i < planeCount; i++)
            {
                ExecuteImageAccessor1(inputSubs[i], outputSubs[i]);
            }
        }
        /// <summary>
        /// Paints every region class stored for one plane. Analyzer2dPersister looks up the
        /// analysis result saved on the input for this plane's bounds. A plane without a result is
        /// left as initialized.
        /// </summary>
        private void ExecuteImageAccessor1(ImageAccessor inputSub, ImageAccessor outputSub)
        {
            ImageDocument inputImageDocument = inputSub.Container as ImageDocument;
            Analyzer2dResult analyzer2dResult = Analyzer2dPersister.GetAnalyzer2dResult(inputImageDocument, inputSub.Bounds);
            if (analyzer2dResult == null)
            {
                return;
            }

            ImageDocument outputImage = this.OutputImages[0] as ImageDocument;

            DisplaySetting output_ds = outputImage.Metadata.DisplaySetting;
            ChannelSettingCollection output_ch = output_ds.Channels;

            Regions2dCollection regionsCol = analyzer2dResult.RegionsCollection;
            for (int i = 0; i < regionsCol.Count; i++)
            {
                Regions2d regs = regionsCol[i];

                string classDef = regs.Name;

                // Without an analysis setting every class goes to channel 0. With one, a class
                // that has no RegionClass, or whose ImageChannelName is not an output channel, is
                // skipped. Example: a channel name matching the second output channel gives c = 1.
                int c = 0;
                if (this.ImageAnalysisSetting != null)
                {
                    RegionClass rc = this.ImageAnalysisSetting.GetRegionClass(classDef);
                    if (rc == null)
                    {
                        continue;
                    }

                    string ch = rc.ImageChannelName;
                    c = output_ch.IndexOf(ch);

                    if (c < 0)
                    {
                        continue;
                    }
                }

                int left;
                int top;
                int width;
                int height;
                regs.GetBoundingRectangle(out left, out top, out width, out height);

                // The output plane is narrowed to the input plane's bounds and split per channel,
                // so imageAccessors[c] is the channel plane that receives this class.
                SubsetBounds sb = inputSub.Bounds.Clone();
                ImageAccessorCollection subs = outputSub.Split3d(ImageDimension.None, sb);

                ImageAccessorCollection imageAccessors = subs[0].Split2d();
                if (0 > c || c >= imageAccessors.Count)
                {
                    return;
                }
                ImageAccessor imageAccessor = imageAccessors[c];

                Image2dProvider imageProvider = new Image2dProvider();

                // Tiles are built from the bounding rectangle while the regions are still in image
                // coordinates, so each tile Rect is absolute in the output plane. The regions are
                // then shifted so that their bounding box starts at 0,0 before they are split
                // among the tiles.
                AnalysisImageTileCollection analysisRegionTiles = new AnalysisImageTileCollection(Image2dTileMode.DataBorder, regs.GetBoundingRectangleInteger(), this.TileSize);
                regs.Translate(-left, -top);

                if (!this.TestExecuteParallel)
                {
                    LabelRegions_Helper.SplitRegions(regs, analysisRegionTiles);
                    for (int k = 0; k < analysisRegionTiles.Count; k++)
                    {
                        AnalysisImageTile analysisRegionTile = analysisRegionTiles[k];
                        Image2d image2d = imageProvider.Image;
                        // The provider's single Image2d is sized and filled from this tile's
                        // rectangle of the output channel. After labelling it is copied back into
                        // the same rectangle.
                        image2d.InitializeFrom(imageAccessor, analysisRegionTile.Rect, Image2dBorder.Empty, Image2dInitializeModes.Extent | Image2dInitializeModes.CopyContent, imageAccessor.PixelType);

                        // Tile origin relative to the bounding box. Example: left = 100 and Rect.X
                        // = 164 give lefttile = 64. A region pixel at x = 170 becomes 70 after the
                        // first shift and 6 after LabelTile's shift, which is column 6 of the tile
                        // image.
                        int lefttile = analysisRegionTile.Rect.X - left;
                        int toptile = analysisRegionTile.Rect.Y - top;
                        this.LabelTile(image2d, analysisRegionTile.Regions, lefttile, toptile);

                        image2d.CopyPixelsTo(imageAccessor, analysisRegionTile.Rect);
                    }
                }
                else
                {
                    // Same tile loop as above, but the region split and each tile's labelling use
                    // the parallel helpers.
                    LabelRegions_Helper.SplitRegionsAsParallel(regs, analysisRegionTiles);
                    for (int k = 0; k < analysisRegionTiles.Count; k++)
                    {
                        AnalysisImageTile analysisRegionTile = analysisRegionTiles[k];
                        Image2d image2d = imageProvider.Image;
                        image2d.InitializeFrom(imageAccessor, analysisRegionTile.Rect, Image2dBorder.Empty, Image2dInitializeModes.Extent | Image2dInitializeModes.CopyContent, imageAccessor.PixelType);

                        int lefttile = analysisRegionTile.Rect.X - left;
                        int toptile = analysisRegionTile.Rect.Y - top;
                        this.LabelTileAsParallel(image2d, analysisRegionTile.Regions, lefttile, toptile);

                        image2d.CopyPixelsTo(imageAccessor, analysisRegionTile.Rect);
                    }
                }

                // Undoes the shift made before the tile loop, so regs ends in its original image
                // coordinates.
                regs.Translate(left, top);

                // Releases this class's tile image; the next class gets a new provider.
                imageProvider.Dispose();
            }
        }

        /// <summary>
        /// Paints one tile's regions between a single BeginAccess and EndAccess. The regions are
        /// shifted into tile coordinates for LabelImage and shifted back after each pass. Repeated
        /// passes and later tiles therefore see the same bounding-box coordinates.
        /// </summary>
        private void LabelTile(Image2d imageOut, Regions2d regions, int lefttile, int toptile)
        {
            imageOut.BeginAccess();

            for (int i = 0; i < this.TestRepeatCount; i++) // repeat for test purposes
            {
                regions.Translate(-lefttile, -toptile);
                this.LabelImage(imageOut, regions);
                regions.Translate(lefttile, toptile);
            }

            imageOut.EndAccess();
        }
        /// <summary>
        /// Splits the tile's regions with SubDivide and labels the parts concurrently into the same
        /// tile image through PLINQ ForAll, all between one BeginAccess and EndAccess. Each part is
        /// shifted into tile coordinates and back on its own.
        /// </summary>
        private void LabelTileAsParallel(Image2d imageOut, Regions2d regions, int lefttile, int toptile)
        {
            imageOut.BeginAccess();

            // * sub divide first

            List<Regions2d> regsSubs = regions.SubDivide();

            // * process in parallel

            var regsparallel = regsSubs.AsParallel().Select(x => x);
            regsparallel.ForAll(regs =>
                {
                    for (int i = 0; i < this.TestRepeatCount; i++) // repeat for test purposes
                    {
                        regs.Translate(-lefttile, -toptile);
                        this.LabelImage(imageOut, regs);
                        regs.Translate(lefttile, toptile);
                    }
                });

            imageOut.EndAccess();
        }

        /// <summary>
        /// Dispatches first on LabelRegionsKind (whole region, inner contour or outer contour),
        /// then on LabelRegionsValue, to the matching LabelRegions2d overload. Constant passes
        /// Value and ConstantColor passes Color. Unique, UniqueColor and Class pass a mode, and
        /// ClassColor passes the class colour map.
        /// </summary>
        private void LabelImage(Image2d image, Regions2d regs)
        {
            Color[] colorMap = null;
            // ClassColor needs the colour map from the analysis setting; without a setting this
            // call paints nothing.
            if (this.LabelRegionsValue == LabelRegionsValue.ClassColor)
            {
                if (this.ImageAnalysisSetting == null)
                {
                    return;
                }

                RegionClassColorMapper colorMapper = this.ImageAnalysisSetting.GetColorMapper();
                colorMap = colorMapper.ClassMap;
            }

            switch (this.LabelRegionsKind)
            {
                case LabelRegionsKind.Region:
                    switch (this.LabelRegionsValue)
                    {
                        case LabelRegionsValue.Constant:
                            LabelRegions2d.LabelRegions(image, regs, this.Value);
                            break;
                        case LabelRegionsValue.ConstantColor:
                            LabelRegions2d.LabelRegions(image, regs, this.Color);
                            break;
                        case LabelRegionsValue.Unique:
                            LabelRegions2d.LabelRegions(image, regs, LabelRegionsMode.Unique);
                            break;
                        case LabelRegionsValue.UniqueColor:
                            LabelRegions2d.LabelRegions(image, regs, LabelRegionsMode.UniqueColor);
                            break;
                        case LabelRegionsValue.Class:
                            LabelRegions2d.LabelRegions(image, regs, LabelRegionsMode.Class);
                            break;
                        case LabelRegionsValue.ClassColor:
                            LabelRegions2d.LabelRegions(image, regs, colorMap);
                            break;
                    }
                    break;
                // The contour kinds pass LabelContoursMode where the Region kind passes
                // LabelRegionsMode; the value choices are otherwise the same.
                case LabelRegionsKind.InnerContour:
                    switch (this.LabelRegionsValue)
                    {
                        case LabelRegionsValue.Constant:
                            LabelRegions2d.LabelInnerContours(image, regs, this.Value);
                            break;
                        case LabelRegionsValue.ConstantColor:
                            LabelRegions2d.LabelInnerContours(image, regs, this.Color);
                            break;
                        case LabelRegionsValue.Unique:
                            LabelRegions2d.LabelInnerContours(image, regs, LabelContoursMode.Unique);
                            break;
                        case LabelRegionsValue.UniqueColor:
                            LabelRegions2d.LabelInnerContours(image, regs, LabelContoursMode.UniqueColor);
                            break;
                        case LabelRegionsValue.Class:
                            LabelRegions2d.LabelInnerContours(image, regs, LabelContoursMode.Class);
                            break;
                        case LabelRegionsValue.ClassColor:
                            LabelRegions2d.LabelInnerContours(image, regs, colorMap);
                            break;
                    }
                    break;
                case LabelRegionsKind.OuterContour:
                    switch (this.LabelRegionsValue)
                    {
                        case LabelRegionsValue.Constant:
                            LabelRegions2d.LabelOuterContours(image, regs, this.Value);
                            break;
                        case LabelRegionsValue.ConstantColor:
                            LabelRegions2d.LabelOuterContours(image, regs, this.Color);
                            break;
                        case LabelRegionsValue.Unique:
                            LabelRegions2d.LabelOuterContours(image, regs, LabelContoursMode.Unique);
                            break;
                        case LabelRegionsValue.UniqueColor:
                            LabelRegions2d.LabelOuterContours(image, regs, LabelContoursMode.UniqueColor);
                            break;
                        case LabelRegionsValue.Class:
                            LabelRegions2d.LabelOuterContours(image, regs, LabelContoursMode.Class);
                            break;
                        case LabelRegionsValue.ClassColor:
                            LabelRegions2d.LabelOuterContours(image, regs, colorMap);
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Holds one Image2d that is reused for every tile of a region class; Dispose releases it
        /// once that class is painted.
        /// </summary>
        private class Image2dProvider
        {
            public Image2d Image
            {
                get
                {
                    return this.image;
                }
            }
            private Image2d image = new Image2d();

            public void Dispose()
            {
                this.image.Dispose();
            }
        }

        #endregion
    }
}
