/*
 * Turns a single-channel, non-mosaic confocal z-stack into a 2D texture and a 2D height map.
 * PreExecuteOverride validates the input, fixes XYZ processing with Y-banded blocks and caches one
 * absolute z position per plane. InitializeOutputImageDocumentOverride rebuilds the output
 * document as two channels: texture at C=0 and a Gray16 height map at C=1, with Z scaling removed.
 * Execute3d then runs once per block, handing the cached positions and the chosen methods to a
 * ConfocalTopoMap3d primitive that writes both outputs. The cached position list must be filled in
 * pre-execution before any block executes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows;
using System.Linq;

using Zenlelio.Micro;
using Zenlelio.Micro.Document;
using CyriTix;
using CyriTix.AccessModel;
using CyriTix.Primitives;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using static Zenlelio.Micro.Processing.VitroTopography;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Function which transforms a confocal z-stack to a topographical image
    /// </summary>
    [Function("ConfocalTopography", "Performs the creation of a texture and a topographical map from a confocal microscope.")]
    [ImageProcessing(1, 1,
        AffectedImageParts.Pixels | AffectedImageParts.ImageStructure | AffectedImageParts.ImageBounds | AffectedImageParts.ImageMetadata,
        CanProcessInPlace = false,
        CanProcessMultiBlockImages = false,
        CanProcessRois = false,
        IsPixelOperation = false,
        SupportedImageTypes = SupportedImageTypes.Image2d,
        SupportedPixelTypes = SupportedPixelTypes.Gray8 | SupportedPixelTypes.Gray16 | SupportedPixelTypes.Bgr24 | SupportedPixelTypes.Bgr48 | SupportedPixelTypes.Bgra32,
        NativelySupportedPixelTypes = SupportedPixelTypes.Gray8 | SupportedPixelTypes.Gray16 | SupportedPixelTypes.Bgr24 | SupportedPixelTypes.Bgr48 | SupportedPixelTypes.Bgra32)]
    public partial class ConfocalTopography : ImageProcessingFunction, ITileMemoryOptimizer
    {
        #region fields

        /// <summary>
        /// One absolute z position per plane of the input subset, indexed from 0 for the first
        /// plane at StartZ; filled in PreExecuteOverride and copied to an array for every block.
        /// </summary>
        List<double> stagePositions;

        private int primitiveThreadCount;

        #endregion



        #region constructors and overrides

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfocalTopography"/> class.
        /// </summary>
        public ConfocalTopography() : base()
        {
            var topographyMethodMeta = new MetadataListItemCollection {
                { TopographyMethod.Centroid, "@TopographyMethod_Centroid|Centroid" }, 
                { TopographyMethod.Maximum, "@TopographyMethod_Maximum|Maximum" }
            };
            // Registers the selectable topography methods with Centroid as the default; the
            // constructor later reads that default back into the property.
            Metadata.Add(new FunctionPropertyMetadata("TopographyMethod", topographyMethodMeta, TopographyMethod.Centroid));

            var textureMethodMeta = new MetadataListItemCollection {
                { TextureMethod.InterpolatedMapping,  "@TextureMethod_InterpolatedMapping|InterpolatedMapping"},
                { TextureMethod.MaximumProjection,  "@TextureMethod_MaximumProjection|MaximumProjection" },
            };
            Metadata.Add(new FunctionPropertyMetadata("TextureMethod", textureMethodMeta, TextureMethod.InterpolatedMapping));


            // Reading the defaults from the metadata just registered keeps the initial property
            // values (Centroid, InterpolatedMapping) identical to what the metadata reports, so a
            // default only has to be changed in the Metadata.Add call.
            TopographyMethod = Metadata["TopographyMethod"].GetDefaultValue<TopographyMethod>();
            TextureMethod = Metadata["TextureMethod"].GetDefaultValue<TextureMethod>();
        }

        /// <summary>
        /// Input confocal z-stack image (real input)
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
        public IImage ConfocalZStack
        {
            // The z-stack lives in input slot 0, the only input this function declares.
            get { return InputImages.GetItemSafe(0); }
            set { InputImages.SetItemSafe(0, value); }
        }

        /// <summary>
        /// Output topography map image (real output)
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.PrimaryOutputImage)]
        public IImage TopoImage
        {
            // Output slot 0 holds the whole result document, in which texture and height map are
            // stored as channels 0 and 1 rather than as separate images.
            get { return OutputImages.GetItemSafe(0); }
            set { OutputImages.SetItemSafe(0, value); }
        }


        /// <summary>
        /// Gets or sets the method used to compute the topography.
        /// </summary>
        [FunctionProperty]
        public TopographyMethod TopographyMethod { get; set; }

        /// <summary>
        /// Gets or sets the method used to compute the texture.
        /// </summary>
        [FunctionProperty]
        public TextureMethod TextureMethod { get; set; }

        /// <summary>
        /// ITileMemoryOptimizer: Modifies the block context.
        /// </summary>
        public void ModifyBlockContext(BlockContext blockContext)
        {
            // Tiling reuses the regular 3D pre-execution, so the block context follows the XYZ
            // dimension and Block_Y mode set in PreExecuteOverride.
            PreExecute3d(blockContext);
        }

        /// <summary>
        /// ITileMemoryOptimizer: Gets the 3D tile collection which defines the memory tiling.
        /// </summary>
        public Image3dTileCollection Get3dTileCollection(Int32Box inpBox, Int32Box outBox, int voxelSize)
        {
            Int32Box tilingRef = GetTilingReference3d(inpBox, outBox);
            // Each tile collection starts at the origin and spans the reference box's full width,
            // height and depth, so every tile keeps the complete z range a per-pixel height
            // evaluation needs; the split is driven by BlockMode.
            return new Image3dTileCollection(BlockMode, 0, 0, 0, tilingRef.Width, tilingRef.Height, tilingRef.Depth, voxelSize);
        }

        /// <summary>
        /// ITileMemoryOptimizer: Sets the memory load.
        /// </summary>
        public void SetMemoryLoad(double memoryLoad)
        {
        }

        /// <summary>
        /// ImageProcessingFunction: Determines whether the specific pixel type is supported for input images.
        /// </summary>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Pixel-type support is answered by a fresh VitroTopoMap3d primitive instance rather
            // than by this class itself.
            return new Processing.Primitives.VitroTopoMap3d().SupportsInputPixelType(pixelType);
        }

        /// <summary>
        /// ImageProcessingFunction: Pre-executes the function.
        /// </summary>
        protected override void PreExecuteOverride()
        {
            // The checks below run in order and throw ImageProcessingException on the first
            // failure, so a multi-channel mosaic is reported as multi-channel.
            ClassDataChecks.CheckData(this);

            if (ConfocalZStack.Bounds.IsMultiChannel) {
                throw new ImageProcessingException("This function does not accept multi-channel inputs.");
            }

            if (ConfocalZStack.Bounds.IsTiles) {
                throw new ImageProcessingException("This function does not accept mosaic inputs.");
            }

            if (!ConfocalZStack.Bounds.IsZStack) {
                throw new ImageProcessingException("This function requires z-stack inputs.");
            }

            // This only requires that z metadata is present; the number of positions is not
            // compared with the plane count here.
            if (!IsZMetadataValid(ConfocalZStack)) {
                throw new ImageProcessingException("The inputs require z-position metadata.");
            }


            // XYZ processing with Block_Y bands splits the image along Y only, so each block
            // contains every z plane of its rows.
            this.ProcessingDimension = ImageDimension.Z;
            this.BlockMode = Image3dTileMode.Block_Y;

            // store an own stage position list in float format, do not use the Zenlelio.Micro.Image metadata approach.
            stagePositions = GetZPositionList(this.ConfocalZStack);
            
            // The base pre-execution runs last, after dimension, block mode and stage positions
            // are set, so it sees the final configuration.
            base.PreExecuteOverride();
        }

        /// <summary>
        /// ImageProcessingFunction: Initializes the output image document.
        /// </summary>
        protected override void InitializeOutputImageDocumentOverride(ImageDocument referenceImageDocument, ImageDocument outputImageDocument)
        {
            // The texture pixel type is taken from the first texture of the first topography item
            // found in the reference document, and the new texture channel keeps that type.
            TopographyAccessor topoAccessor = new TopographyAccessor();
            topoAccessor.Attach(referenceImageDocument);

            var textureType = topoAccessor.Items[0].Textures[0].CreateImageAccessor().PixelType;

            var origBounds = referenceImageDocument.Bounds;

            // Sub-blocks, metadata and appliances are cleared so nothing from the reference
            // survives before the two new channels are added.
            outputImageDocument.SubBlocks.Clear();
            outputImageDocument.Metadata.Clear();
            outputImageDocument.Metadata.Appliances.Clear();

            var newTopoAccessor = new TopographyAccessor();
            newTopoAccessor.Attach(outputImageDocument);


            // Texture and height map share the input's XY size and differ only in channel index,
            // which is how Execute3d's outputs 0 and 1 map onto the document.
            var textureBounds = new SubsetBounds(origBounds.SizeX, origBounds.SizeY)
            {
                StartC = 0,
            };
            var heightmapBounds = new SubsetBounds(origBounds.SizeX, origBounds.SizeY)
            {
                StartC = 1,
            };


            newTopoAccessor.AddTexture(textureType, textureBounds);
            // The height map is always Gray16, matching the second output that Execute3d
            // initializes.
            newTopoAccessor.AddHeightMap(PixelType.Gray16, heightmapBounds);

            // apply orig information
            outputImageDocument.DocumentSubType = "Topography";

            // hide Z scaling information
            var scaling = referenceImageDocument.Metadata.Scaling.Clone();
            // The result has no z extent, so Z scaling is dropped while the X and Y scaling
            // entries are kept.
            if (scaling.Items.Contains("Z")) {
                scaling.Items.Remove("Z");
            }

            outputImageDocument.Metadata.Scaling = scaling;
        }

        /// <summary>
        /// ImageProcessingFunction: Executes the specified output.
        /// </summary>
        protected override void Execute3d(Image3d[] inputs3d, Image3d[] outputs3d, BlockContext blockContext)
        {
            // A new primitive is built for every block, and StagePositions receives a fresh array
            // copy of the cached list each time.
            var primitive = new Processing.Primitives.ConfocalTopoMap3d() {
                TopographyMethod = TopographyMethod,
                TextureMethod = TextureMethod,
                StagePositions = stagePositions.ToArray(),
                ThreadCount = primitiveThreadCount,
            };

            // With a block context, both outputs become single planes of the block's XY size; for
            // example, a 512×64×40 band yields a 512×64×1 texture in the input pixel type and a
            // 512×64×1 Gray16 height map.
            if (blockContext != null) {
                outputs3d[0].Initialize(inputs3d[0].Width, inputs3d[0].Height, 1, inputs3d[0].PixelType, Image3dBorder.Empty);
                outputs3d[1].Initialize(inputs3d[0].Width, inputs3d[0].Height, 1, PixelType.Gray16, Image3dBorder.Empty);
            }

            // The execute site is attached only while the primitive runs and is detached
            // afterwards.
            primitive.ExecuteSite = this.ExecuteSite;
            primitive.Execute(inputs3d, outputs3d);
            primitive.ExecuteSite = null;
        }

        #endregion

        #region helper methods

        /// <summary>
        /// Determines whether the zposition metadata is valid for the given image.
        /// </summary>
        private static bool IsZMetadataValid(IImage image)
        {
            var zMeta = GetZMetadata(image);
            // Validity here means only that GetZMetadata returned something for the image.
            if (zMeta == null) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the z-position list of the given image in float format
        /// </summary>
        private static List<double> GetZPositionList(IImage image)
        {
            var zMeta = GetZMetadata(image);
            if (zMeta != null) {
                var ret = new List<double>();
                // i counts list slots from 0 while pos walks the absolute plane index; with StartZ
                // = 5 and SizeZ = 3, planes 5, 6 and 7 are queried and stored at indices 0, 1 and
                // 2.
                for (int i = 0, pos = image.Bounds.StartZ; i < image.Bounds.SizeZ; i++, pos++) {
                    ret.Add(zMeta.GetAbsolutePosition(pos));
                }
                return ret;
            }

            // Without z metadata the result is null; PreExecuteOverride rejects such input before
            // it calls this method.
            return null;
        }
        #endregion
    }
}
