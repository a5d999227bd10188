/*
 * Enlarges an image by fixed margins on each side and fills the margins according to a chosen
 * border mode; GetPrimitive supplies no processing primitive. The constructor registers each
 * setting in the metadata dictionary with its range and default, then copies those defaults into
 * the matching properties. When the output document is prepared, its bounds are grown by the
 * margins. GetBorder2d and GetBorder3d pass the margins and the mode to the base class. Each
 * Execute call stores the output accessor in a field for the length of the call, and the private
 * CopyPixels helpers write into that accessor.
 */
using System;
using System.Linq;
using System.Windows;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Adds borders to an image.
    /// </summary>
    [FunctionAttribute("BorderUtility", "Imposes borders to images.")]
    public class BorderUtility : MultiDimensionalIPFunction1In1Out
    {
        public BorderUtility()
            : base()
        {
            // The single-thread limit fits with currentOutputImageAccessor, an instance field that
            // each Execute call sets at its start and clears at its end.
            MaxThreadCount = 1; //Multithreading not supported

            TileMode = Image2dTileMode.SkipBorders;
            BlockMode = Image3dTileMode.Bilinear;

            // The array alternates enum value and display label, so it must keep an even length;
            // BorderMode.Mirror is shown to users as "Reflection".
            MetadataListItemCollection itemList2d = new MetadataListItemCollection(new object[] { BorderMode.None, "None", BorderMode.Zero, "Zero", BorderMode.Reflect, "Reflection", BorderMode.GrayMax, "GrayMax", BorderMode.GrayMean, "GrayMean", BorderMode.CosineMean, "CosineMean", BorderMode.CosineZero, "CosineZero" });

            Metadata.Add(new FunctionPropertyMetadata("ShowTiles", null, true, ShowAllMode.ShowAlways));
            Metadata.Add(new FunctionPropertyMetadata("BorderMode", itemList2d, BorderMode.Reflect, ShowAllMode.ShowAlways));
            Metadata.Add(new FunctionPropertyMetadata("Left", new RangeMetadata(0, 512, 1), 30, ShowAllMode.ShowAlways));
            Metadata.Add(new FunctionPropertyMetadata("Top", new RangeMetadata(0, 512, 1), 30, ShowAllMode.ShowAlways));
            Metadata.Add(new FunctionPropertyMetadata("Right", new RangeMetadata(0, 512, 1), 30, ShowAllMode.ShowAlways));
            Metadata.Add(new FunctionPropertyMetadata("Bottom", new RangeMetadata(0, 512, 1), 30, ShowAllMode.ShowAlways));
            // The two third-dimension margins use the same 0–512 range and default of 30 as the 2D
            // margins, but they are registered through MetadataAdd3rd rather than added directly.
            MetadataAdd3rd("Front3rd", new RangeMetadata(0, 512, 1), 30, ShowAllMode.ShowAlways, false);
            MetadataAdd3rd("Back3rd", new RangeMetadata(0, 512, 1), 30, ShowAllMode.ShowAlways, false);


            //Assign Values
            this.Left = ((FunctionMetadataDictionary)Metadata)["Left"].GetDefaultValue<int>();
            this.Top = ((FunctionMetadataDictionary)Metadata)["Top"].GetDefaultValue<int>();
            this.Right = ((FunctionMetadataDictionary)Metadata)["Right"].GetDefaultValue<int>();
            this.Bottom = ((FunctionMetadataDictionary)Metadata)["Bottom"].GetDefaultValue<int>();
            this.Front3rd = ((FunctionMetadataDictionary)Metadata)["Front3rd"].GetDefaultValue<int>();
            this.Back3rd = ((FunctionMetadataDictionary)Metadata)["Back3rd"].GetDefaultValue<int>();
            this.ShowTiles = ((FunctionMetadataDictionary)Metadata)["ShowTiles"].GetDefaultValue<bool>();
            this.BorderMode = ((FunctionMetadataDictionary)Metadata)["BorderMode"].GetDefaultValue<BorderMode>();
        }

        /// <summary>
        /// Chooses between the two paths in ExecuteImageAccessor2dArray and
        /// ExecuteImageAccessor3dArray.
        /// </summary>
        [FunctionProperty]
        public bool ShowTiles
        {
            get;
            set;
        }

        /// <summary>
        /// The same mode goes into both Image2dBorder and Image3dBorder.
        /// </summary>
        [FunctionProperty]
        public BorderMode BorderMode
        {
            get;
            set;
        }

        /// <summary>
        /// Left, Top, Right and Bottom are added directly to the output image's SizeX and SizeY.
        /// </summary>
        [FunctionProperty]
        public int Left
        {
            get;
            set;
        }

        [FunctionProperty]
        public int Top
        {
            get;
            set;
        }

        [FunctionProperty]
        public int Right
        {
            get;
            set;
        }

        [FunctionProperty]
        public int Bottom
        {
            get;
            set;
        }

        /// <summary>
        /// Front3rd and Back3rd always go into Image3dBorder, but they only enlarge the output
        /// bounds when Dimension3rd is not Separate.
        /// </summary>
        [FunctionProperty]
        public int Front3rd
        {
            get;
            set;
        }

        [FunctionProperty]
        public int Back3rd
        {
            get;
            set;
        }

        /// <summary>
        /// Every pixel type is accepted, and the type is passed through unchanged to the output
        /// document.
        /// </summary>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return true;
        }


        private ImageAccessor currentOutputImageAccessor;

        /// <summary>
        /// The argument order here is left, top, right, bottom.
        /// </summary>
        protected override Image2dBorder GetBorder2d()
        {
            return new Image2dBorder(Left, Top, Right, Bottom, BorderMode);
        }

        /// <summary>
        /// The argument order interleaves the third dimension: left, top, Front3rd, right, bottom,
        /// Back3rd. Mixing this up with the 2D order silently swaps margins.
        /// </summary>
        protected override Image3dBorder GetBorder3d()
        {
            return new Image3dBorder(Left, Top, Front3rd, Right, Bottom, Back3rd, BorderMode);
        }

        protected override ImageProcessingPrimitive GetPrimitive()
        {
            return null;
        }

        /// <summary>
        /// Example: a 100×80 input with every margin at 30 gives a 160×140 output. With 20 slices
        /// along UsedImageDimension and Dimension3rd not Separate, the output also gets 20 + 30 +
        /// 30 = 80 slices.
        /// </summary>
        protected override void InitializeOutputImageDocumentOverride(ImageDocument referenceImageDocument, ImageDocument outputImageDocument)
        {
            // The bounds are cloned so that the size changes below do not alter the reference
            // document.
            SubsetBounds bounds = referenceImageDocument.Bounds.Clone();
            bounds.SizeX = bounds.SizeX + Right + Left;
            bounds.SizeY = bounds.SizeY + Top + Bottom;
            if (Dimension3rd != ThirdProcessingDimension.Separate)
            {
                bounds.SetSize(UsedImageDimension, bounds.GetSize(UsedImageDimension) + Front3rd + Back3rd);
            }
            outputImageDocument.Initialize(referenceImageDocument.PixelType, bounds);
            // The metadata is cloned so that later edits to the output's metadata leave the
            // input's metadata untouched.
            outputImageDocument.SetMetadata(referenceImageDocument.Metadata.Clone());
        }

        /// <summary>
        /// With ShowTiles on, a first base pass writes into a standalone accessor created from the
        /// input, and a second base pass then reads that accessor with a null output array. With
        /// ShowTiles off, a single base pass runs with a null output array. In both cases the real
        /// output accessor is kept in the field for the whole call.
        /// </summary>
        protected override void ExecuteImageAccessor2dArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            this.currentOutputImageAccessor = outputImageAccessorArray[0];
            if (this.ShowTiles == true)
            {
                ImageAccessor outputImageAccessor = ImageAccessor.CreateStandaloneInstance(inputImageAccessorArray[0]);
                base.ExecuteImageAccessor2dArray(inputImageAccessorArray, new ImageAccessor[] { outputImageAccessor });
                base.ExecuteImageAccessor2dArray(new ImageAccessor[] { outputImageAccessor }, null);
            }
            else
            {
                base.ExecuteImageAccessor2dArray(inputImageAccessorArray, null);
            }
            this.currentOutputImageAccessor = null;
        }

        protected override void ExecuteImageAccessor3dArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            this.currentOutputImageAccessor = outputImageAccessorArray[0];
            if (this.ShowTiles == true)
            {
                ImageAccessor outputImageAccessor = ImageAccessor.CreateStandaloneInstance(inputImageAccessorArray[0]);
                base.ExecuteImageAccessor3dArray(inputImageAccessorArray, new ImageAccessor[] { outputImageAccessor });
                base.ExecuteImageAccessor3dArray(new ImageAccessor[] { outputImageAccessor }, null);
            }
            else
            {
                base.ExecuteImageAccessor3dArray(inputImageAccessorArray, null);
            }
            this.currentOutputImageAccessor = null;
        }

        /// <summary>
        /// Copies min(srcBox.Depth, dstBox.Depth) slices one by one, each taken at srcBox.Z upward
        /// and written at dstBox.Z upward. Example: a source of depth 5 at Z = 2 and a destination
        /// of depth 3 at Z = 0 copy slices 2, 3 and 4 into slices 0, 1 and 2.
        /// </summary>
        private void CopyPixels(Image3d image, Int32Box srcBox, Int32Box dstBox)
        {
            // This depends on currentOutputImageAccessor being set, so it only works while an
            // ExecuteImageAccessor3dArray call is running.
            ImageAccessorCollection outputImageAccessorCollection = this.currentOutputImageAccessor.Split2d();

            int depth = Math.Min(srcBox.Depth, dstBox.Depth);
            int sliceIndex = srcBox.Z;
            int dstSliceIndex = dstBox.Z;
            for (int i = 0; i < depth; ++i)
            {
                outputImageAccessorCollection[dstSliceIndex].CopyPixelsFromBuffer(new SubsetBounds(dstBox.X, dstBox.Y, dstBox.Width, dstBox.Height), System.Windows.Int32Rect.Empty, image[sliceIndex].Data.GetDataBuffer(), image[sliceIndex].BufferSize, image[sliceIndex].Stride, image.PixelType, srcBox.BoxSlice, System.Windows.Int32Rect.Empty);
                ++sliceIndex;
                ++dstSliceIndex;
            }
        }

        /// <summary>
        /// Copies srcRect of the image's buffer into dstRect of the current output accessor; like
        /// the 3D overload, it needs an Execute call to be running.
        /// </summary>
        private void CopyPixels(Image2d image, Int32Rect srcRect, Int32Rect dstRect)
        {
            this.currentOutputImageAccessor.CopyPixelsFromBuffer(new SubsetBounds(dstRect.X, dstRect.Y, dstRect.Width, dstRect.Height), System.Windows.Int32Rect.Empty, image.Data.GetDataBuffer(), image.BufferSize, image.Stride, image.PixelType, srcRect, System.Windows.Int32Rect.Empty);
        }
    }
}
