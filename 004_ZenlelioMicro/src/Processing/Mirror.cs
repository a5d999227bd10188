/*
 * Mirrors an image along X, Y or the selected third axis by building a matrix with -1 on the
 * flipped axis and passing it to a nearest-neighbour 2D or 3D affine primitive. Primitives are
 * rebuilt from the current Mode and bounds on every use, so metadata setup and every tile or block
 * get a matrix built the same way. Output initialization takes size, scaling and display settings
 * from the primitive. Execution then runs tile- or block-wise, and the primitive adjusts the tile
 * context and its matrix for each piece.
 */
using System;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    [Function("Mirror", "Mirrors an image.")]
    public class Mirror : MultiDimensionalIPFunction1In1Out
    {
        public Mirror()
        {
            TileMode = Image2dTileMode.Tilewise;
            BlockMode = Image3dTileMode.Tilewise;

            // we need at least one parameter else OnCurrentChannelParameterChanged is not called
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata(
                "Mode", MetadataListItemCollection.ForEnum(typeof(MirrorMode)), MirrorMode.FlipHorizontal));

            Dimension3rd = default(ThirdProcessingDimension);

            // Mode is read back from the metadata default only after "Mode" is registered, because
            // the getter looks the value up as a current-channel parameter.
            Mode = (MirrorMode)Metadata["Mode"].DefaultValue;
            // Adds, relabels or removes the third-axis option to match Dimension3rd.
            UpdateMirrorUI();
        }

        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public MirrorMode Mode
        {
            // The value lives in the current-channel parameters rather than in a field.
            get { return (MirrorMode)GetCurrentChannelParameterValue("Mode"); }
            set { SetCurrentChannelParameterValue("Mode", value); }
        }

        public override bool HasMultiChannelPropertiesOverride()
        {
            return true;
        }

        protected override void InitializeOutputImageDocumentOverride(
            ImageDocument referenceImageDocument, ImageDocument outputImageDocument)
        {
            // if the input is a multi bock file we need an initial background pixel see #121232
            SubsetBounds referenceBounds = referenceImageDocument.Bounds;
            // Multi-scene, multi-block and tiled inputs get the input's background pixel as
            // initial data; all others get none.
            ApplyDataInit = referenceBounds.IsMultiScene || referenceBounds.IsMultiBlock || referenceBounds.IsTiles ?
                            referenceImageDocument.GetBackgroundPixel() : null;

            ImageProcessingPrimitive primitive = GetPrimitive();
            SkipChannelsOutsideWrappedRegion(referenceImageDocument as ImageDocumentWrapper, outputImageDocument);
            SubsetBounds subsetBounds = primitive.GetBounds(referenceImageDocument.Bounds);

            outputImageDocument.InitializeFrom(referenceImageDocument, subsetBounds);
            primitive = GetPrimitive();
            outputImageDocument.SetMetadata(primitive.GetMetadata(referenceImageDocument));
            // Scaling and display settings are recomputed from the mirror matrix. For a channel
            // flip the display settings come out in reverse channel order, for example 2, 1, 0 for
            // three channels.
            outputImageDocument.Metadata.Scaling = primitive.GetScaling(referenceImageDocument.Metadata.Scaling);
            outputImageDocument.Metadata.DisplaySetting = GetPrimitive().GetDisplaySetting(referenceImageDocument);

            outputImageDocument.DocumentSubType = referenceImageDocument.DocumentSubType;
        }

        protected override void ExecuteImageAccessorArray(
            ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            SubsetBounds subsetBounds = Input.Bounds;
            if (subsetBounds.IsMultiScene || subsetBounds.IsMultiBlock)
            {
                inputImageAccessorArray.CorrectBounds(true, true);
                outputImageAccessorArray.CorrectBounds(true, true);
            }

            base.ExecuteImageAccessorArray(inputImageAccessorArray, outputImageAccessorArray);
        }

        protected override void PreExecute2d(TileContext tileContext)
        {
            base.PreExecute2d(tileContext);
            // After the base setup, the primitive adjusts the tile context for the mirror matrix.
            Get2dPrimitive().TransformTileContext(tileContext);
        }

        protected override void PreExecute3d(BlockContext blockContext)
        {
            base.PreExecute3d(blockContext);
            Get3dPrimitive().TransformTileContext(blockContext);
        }

        protected override void Execute2d(Image2d input, Image2d output, TileContext tileContext)
        {
            output.InitializeFrom(input);
            output.Initialize(
                tileContext.OutputRect.Width, tileContext.OutputRect.Height, input.PixelType);
            Affine2d affine2d = Get2dPrimitive();
            // ModifyMatrix adapts the whole-image matrix to this tile's context. The execute site
            // is cleared afterwards so the short-lived primitive keeps no reference to it.
            affine2d.ModifyMatrix(tileContext);
            affine2d.ExecuteSite = ExecuteSite;
            affine2d.Execute(input, output);
            affine2d.ExecuteSite = null;
        }

        protected override void Execute3d(Image3d input, Image3d output, BlockContext blockContext)
        {
            output.InitializeFrom(input);
            output.Initialize(
                blockContext.OutputBox.Width, blockContext.OutputBox.Height, blockContext.OutputBox.Depth,
                input.PixelType, new Image3dBorder());
            Affine3d affine3d = Get3dPrimitive();
            affine3d.ModifyMatrix(blockContext);
            affine3d.ExecuteSite = ExecuteSite;
            affine3d.Execute(input, output);
            affine3d.ExecuteSite = null;
        }

        protected override ImageProcessingPrimitive GetPrimitive()
        {
            return IsMultiDimensional ? Get3dPrimitive() : Get2dPrimitive();
        }

        private Matrix MakeMirrorMat()
        {
            // 2D case
            Matrix matrix = new Matrix(3, 4, true);
            // Mode decides which single diagonal entry becomes -1; the other two stay 1.
            matrix[0, 0] = Mode == MirrorMode.FlipHorizontal ? -1.0 : 1.0;
            matrix[1, 1] = Mode == MirrorMode.FlipVertical ? -1.0 : 1.0;

            // 3D case
            matrix[2, 2] = Mode == MirrorMode.Flip3rd ? -1.0 : 1.0;

            // we have to make an origin transform because of the different handling of the image center coordinate
            // in our Matrix and in Image2d
            SubsetBounds bounds = CurrentImageAccessor != null ? CurrentImageAccessor.Bounds : Input.Bounds.Clone();
            // The centre is (size - 1) / 2 on each axis, using the current accessor's bounds when
            // one is set and the whole input otherwise. With 10 columns and a horizontal flip, x
            // maps to 9 - x, so column 0 goes to column 9.
            Matrix origin = new Matrix(new double[,] {
                { (bounds.SizeX - 1) / 2.0 },
                { (bounds.SizeY - 1) / 2.0 },
                { (bounds.GetSize(UsedImageDimension) - 1) / 2.0 }
            });
            return matrix.GetOriginTransform(origin, origin);
        }

        private Affine2d Get2dPrimitive()
        {
            Affine2d affine2d = new Affine2d();
            // Nearest neighbour keeps pixel values unchanged, since mirrored positions land on
            // whole pixels.
            affine2d.Matrix = (double[,])MakeMirrorMat();
            affine2d.Interpolation = Interpolation.NearestNeighbour;
            affine2d.SetReference(Input);
            return affine2d;
        }

        private Affine3d Get3dPrimitive()
        {
            Affine3d affine3d = new Affine3d();
            affine3d.Matrix = (double[,])MakeMirrorMat();
            affine3d.Interpolation = Interpolation.NearestNeighbour;
            // The primitive's third axis follows the processing dimension, so Flip3rd flips C, Z
            // or T as configured.
            affine3d.ThirdDimension = UsedImageDimension;
            affine3d.SetReference(Input);
            return affine3d;
        }

        private void UpdateMirrorUI()
        {
            MetadataListItemCollection mode = Metadata.GetValueMetadata<MetadataListItemCollection>("Mode");
            switch (Dimension3rd)
            {
                case ThirdProcessingDimension.C:
                case ThirdProcessingDimension.T:
                case ThirdProcessingDimension.Z:
                    // The third mode entry is added only once and relabelled on later calls, so
                    // repeated updates do not duplicate it.
                    string text = Localizer.Instance.GetString("MirrorMode_Flip" + Dimension3rd, "Flip " + Dimension3rd);
                    if (mode.Count < 3)
                        mode.Add(new MetadataListItem(MirrorMode.Flip3rd, text));
                    else
                        mode[2].Text = text;
                    break;

                default:
                    // Without a C, T or Z dimension the extra entries are removed and a Flip3rd
                    // selection falls back to horizontal, so Mode never refers to an option that
                    // is no longer listed.
                    while (mode.Count > 2)
                        mode.RemoveAt(mode.Count - 1);
                    if (Mode == MirrorMode.Flip3rd)
                        Mode = MirrorMode.FlipHorizontal;
                    break;
            }
        }
    }
}
