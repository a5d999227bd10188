/*
 * Builds two-dimensional image buffers through an IImageXdManager, which hands out new or recycled
 * images; each image is tagged with this factory and later released back to the manager. Input
 * images get memory at once, but their pixels are copied by a stored action. CreateInputImagesCore
 * picks the source pixel type or a fallback, may split the pixel into one image per component, and
 * wraps the results in DelayedCopyImage2ds, whose enumerator runs each pending copy as it yields
 * the image. Output images either copy an input's layout through InitializeFrom or, for a delayed
 * set without PullData, take the stored region and border without reading source pixels. The
 * explicit IImageXdFactory members accept only depth one and flat borders, and convert these to 2D
 * values before delegating.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Zenlelio.Micro.Diagnostics;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;

using Image2d = CyriTix.Primitives.Image2d;

namespace Zenlelio.Micro.Processing.Components
{
    /// <summary>
    /// Every image it creates carries a reference to this instance, and the ownership checks
    /// compare against that reference, so images must be released or matched through the factory
    /// that made them.
    /// </summary>
    public sealed class Image2dFactory : IImageXdFactory
    {
        /// <summary>
        /// Used only to warn about zero-sized input targets.
        /// </summary>
        private static readonly ILog2 Logger = Log4NetWrapper.GetLogger(typeof(Image2dFactory));

        /// <summary>
        /// Consulted by GetPixelType when the predicate rejects the source pixel type; the setter
        /// refuses null, so this field is never null.
        /// </summary>
        [NotNull]
        private FallbackPixelTypes pixelTypeFallbacks = new FallbackPixelTypes();
        private IImageXdManager manager;
        /// <summary>
        /// Stays null until the setter is used; the property getter then substitutes
        /// DefaultPixelComponentExtractor.Instance.
        /// </summary>
        [CanBeNull]
        private IPixelComponentExtractor pixelComponentExtractor;

        public Image2dFactory()
            : this(new SimpleImageXdManager())
        {
        }

        /// <summary>
        /// Assigns through the property, so a null manager throws ArgumentNullException here.
        /// </summary>
        public Image2dFactory(IImageXdManager manager)
        {
            Image2dManager = manager;
        }

        IImageXdManager IImageXdFactory.ImageXdManager
        {
            get
            {
                return Image2dManager;
            }
            set
            {
                Image2dManager = value;
            }
        }

        /// <summary>
        /// Always None, which is why the explicit members below reject any depth other than one and
        /// any border with front or back parts.
        /// </summary>
        ThirdProcessingDimension IImageXdFactory.ThirdProcessingDimension
        {
            get
            {
                return ThirdProcessingDimension.None;
            }
        }

        [NotNull]
        public IImageXdManager Image2dManager
        {
            get
            {
                return manager;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                manager = value;
            }
        }

        public bool IsRecycling
        {
            get
            {
                return Image2dManager.IsRecycling;
            }
        }

        [NotNull]
        public IPixelComponentExtractor PixelComponentExtractor
        {
            get
            {
                return pixelComponentExtractor ?? DefaultPixelComponentExtractor.Instance;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                pixelComponentExtractor = value;
            }
        }

        [NotNull]
        public FallbackPixelTypes PixelTypeFallbacks
        {
            get
            {
                return pixelTypeFallbacks;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                pixelTypeFallbacks = value;
            }
        }

        IImageXd[] IImageXdFactory.CreateOutputImages(IEnumerable<IImageXd> inputs, int width, int height, int depth, Image3dBorder border)
        {
            if (depth != 1)
            {
                throw new ArgumentOutOfRangeException("depth", "Depth must be one for IImageFactories with ThirdProcessingDimension None.");
            }
            // Converting to 2D and back must give the same border; if it differs, the 3D border
            // had a front or back part, which a depth-one image cannot hold.
            var border2d = border.To2dBorder();
            if (!border.Equals(border2d.To3dBorder()))
            {
                throw new ArgumentOutOfRangeException("border", "Border must be flat for IImageFactories with ThirdProcessingDimension None.");
            }
            return CreateOutputImagesCore(inputs, width, height, border2d).ToArray<IImageXd>();
        }

        IImageXd IImageXdFactory.CreateImage(int width, int height, int depth, PixelType pixelType, Image3dBorder border)
        {
            if (depth != 1)
            {
                throw new ArgumentOutOfRangeException("depth", "Depth must be one for IImageFactories with ThirdProcessingDimension None.");
            }
            var border2d = border.To2dBorder();
            if (!border.Equals(border2d.To3dBorder()))
            {
                throw new ArgumentOutOfRangeException("border", "Border must be flat for IImageFactories with ThirdProcessingDimension None.");
            }
            return GetNewOrRecycledImage2d<FactoryImage2d>(pixelType, width, height, border2d);
        }

        IEnumerable<IImageXd> IImageXdFactory.CreateInputImages(ImageAccessor sourceImage, Int32Box region, float memoryOverhead, Func<PixelType, bool> isPixelTypeSupported, Image3dBorder border)
        {
            var area = region.ToRect();
            var border2d = border.To2dBorder();
            // An empty region is allowed and later becomes the full source bounds; a non-empty
            // region whose 2D rectangle converts back to a different box extends along the third
            // dimension.
            if (!region.IsEmpty && area.ToBox() != region)
            {
                throw new ArgumentOutOfRangeException("region", "3D region is not allowed on image factories with third processing dimension None.");
            }
            if (border2d.To3dBorder() != border)
            {
                throw new ArgumentOutOfRangeException("border", "3D border is not allowed on image factories with third processing dimension None.");
            }
            return CreateInputImagesCore(sourceImage, area, memoryOverhead, isPixelTypeSupported, border2d);
        }

        IImageXd[] IImageXdFactory.CreateOutputImages(IEnumerable<IImageXd> inputs, Image3dInitializeModes mode)
        {
            if (inputs == null)
            {
                throw new ArgumentNullException("inputs");
            }
            return CreateOutputImagesCore(inputs, mode.To2dMode()).ToArray<IImageXd>();
        }

        /// <summary>
        /// Each image is checked on its own, so an image from another factory throws after the
        /// earlier images in the sequence have already been released.
        /// </summary>
        void IImageXdFactory.Release(IEnumerable<IImageXd> images)
        {
            if (images == null)
            {
                throw new ArgumentNullException("images");
            }

            foreach (var image in images)
            {
                ReleaseCore(image);
            }
        }

        public void Clear()
        {
            Image2dManager.Clear();
        }

        [NotNull]
        public IEnumerable<Image2d> CreateInputImages(
            [NotNull] ImageAccessor sourceImage,
            Int32Rect tile,
            float memoryOverhead,
            [NotNull] Func<PixelType, bool> isPixelTypeSupported,
            Image2dBorder border)
        {
            return CreateInputImagesCore(sourceImage, tile, memoryOverhead, isPixelTypeSupported, border);
        }

        [NotNull]
        public IEnumerable<Image2d> CreateInputImages([NotNull] ImageAccessor sourceImage, Int32Rect tile, [NotNull] Func<PixelType, bool> isPixelTypeSupported, Image2dBorder border)
        {
            // Uses an overhead factor of 1.0 when the caller gives none.
            return CreateInputImagesCore(sourceImage, tile, 1.0f, isPixelTypeSupported, border);
        }

        [NotNull]
        public IEnumerable<Image2d> CreateInputImages([NotNull] ImageAccessor sourceImage, [NotNull] Func<PixelType, bool> isPixelTypeSupported, Image2dBorder border)
        {
            if (sourceImage == null)
            {
                throw new ArgumentNullException("sourceImage");
            }
            return CreateInputImagesCore(sourceImage, sourceImage.GetBounds().ToRect(), 1.0f, isPixelTypeSupported, border);
        }

        [NotNull]
        public Image2d[] CreateOutputImages(
            [NotNull] IEnumerable<Image2d> inputs,
            Image2dInitializeModes image2dInitializeModes)
        {
            return CreateOutputImagesCore(inputs, image2dInitializeModes).ToArray<Image2d>();
        }

        [NotNull]
        public Image2d CreateInputImage(
            [NotNull] ImageAccessor sourceImage,
            Image2dBorder border)
        {
            // The predicate accepts every pixel type, so GetPixelType keeps the source type.
            // ToArray enumerates the DelayedCopyImage2ds, which runs each pending copy, and the
            // first image is returned.
            var images = CreateInputImages(sourceImage, sourceImage.GetBounds().ToRect(), 1.0f, pt => true, border).ToArray();
            // ReSharper disable once PossibleNullReferenceException
            return images[0];
        }

        [NotNull]
        public Image2d CreateInputImage(
            [NotNull] ImageAccessor sourceImage)
        {
            return CreateInputImage(sourceImage, Image2dBorder.Empty);
        }

        [NotNull]
        public Image2d CreateOutputImage(
            [NotNull] Image2d input,
            Image2dInitializeModes mode)
        {
            return CreateOutputImageCore(input, mode);
        }

        [NotNull]
        public Image2d CreateImage(int width, int height, PixelType pixelType, Image2dBorder border)
        {
            return GetNewOrRecycledImage2d<FactoryImage2d>(pixelType, width, height, border);
        }

        public void Release([NotNull] IEnumerable<Image2d> images)
        {
            if (images == null)
            {
                throw new ArgumentNullException("images");
            }

            foreach (var image in images)
            {
                ReleaseCore(image);
            }
        }

        public void Release([NotNull] Image2d image)
        {
            ReleaseCore(image);
        }

        /// <summary>
        /// Calls the private CreateInputImage directly, skipping pixel-type selection and the
        /// delayed wrapper; a component index below zero means a whole-pixel copy.
        /// </summary>
        internal Image2d CreateNewImage(ImageAccessor sourceImage, Int32Rect area, float memoryOverhead, PixelType targetPixelType, int pixelComponentIndex, Image2dBorder border)
        {
            return CreateInputImage(sourceImage, area, memoryOverhead, targetPixelType, pixelComponentIndex, border);
        }

        private IEnumerable<FactoryImage2d> CreateOutputImagesCore(IEnumerable<object> inputs, Image2dInitializeModes mode)
        {
            // When inputs is the wrapper and PullData is not set, outputs come from the stored
            // region and border without enumerating the wrapper. With PullData, Select enumerates
            // the wrapper, which runs each pending copy before InitializeFrom reads that input.
            var delayedInputs = inputs as DelayedCopyImage2ds;
            return (delayedInputs == null || mode.HasFlag(Image2dInitializeModes.PullData))
                ? inputs.Select(input => CreateOutputImageCore(input, mode))
                : delayedInputs.CreateOutputs(mode);
        }

        private IEnumerable<FactoryImage2d> CreateOutputImagesCore(IEnumerable<IImageXd> inputs, int width, int height, Image2dBorder border)
        {
            // A non-delayed sequence gives each output its input's pixel type at the requested
            // size; a delayed set lets the wrapper create outputs without triggering copies.
            var delayedInputs = inputs as DelayedCopyImage2ds;
            return delayedInputs == null
                ? inputs.Select(input => GetNewOrRecycledImage2d<FactoryImage2d>(input.PixelType, width, height, border))
                : delayedInputs.CreateOutputs(width, height, border);
        }

        private FactoryImage2d CreateOutputImageCore(object input, Image2dInitializeModes mode)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            var inputImage = input as FactoryImage2d;
            // The input must be a FactoryImage2d whose Factory is this exact instance, not merely
            // an equal one.
            if (inputImage == null || !ReferenceEquals(inputImage.Factory, this))
            {
                throw new ArgumentException("The input image has not been created by this factory.", "input");
            }

            // The output copies the input's pixel type, size and border, is initialized from it
            // according to mode, and then gets memory with zero overhead.
            var target = GetNewOrRecycledImage2d<FactoryImage2d>(inputImage.PixelType, inputImage.Width, inputImage.Height, inputImage.Border);
            target.InitializeFrom(inputImage, mode);
            AllocateMemory(target, 0.0f);
            return target;
        }

        [NotNull]
        private IEnumerable<FactoryImage2d> CreateInputImagesCore(
            [NotNull] ImageAccessor sourceImage,
            Int32Rect area,
            float memoryOverhead,
            [NotNull] Func<PixelType, bool> isPixelTypeSupported,
            Image2dBorder border)
        {
            if (sourceImage == null)
            {
                throw new ArgumentNullException("sourceImage");
            }
            if (isPixelTypeSupported == null)
            {
                throw new ArgumentNullException("isPixelTypeSupported");
            }

            var sourcePixelType = sourceImage.PixelType;
            // Either the source type itself or the fallback chosen when the predicate rejects it.
            var targetPixelType = GetPixelType(sourcePixelType, isPixelTypeSupported);

            var region = area;
            // An empty area means the whole source; the region stays in source coordinates, which
            // may not start at zero.
            if (region.IsEmpty)
            {
                region = sourceImage.GetBounds().ToRect();
            }

            FactoryImage2d[] targets;
            // When the extractor can convert, the source is split into several images, one per
            // component index.
            if (PixelComponentExtractor.SupportsConversion(sourcePixelType, targetPixelType))
            {
                var imageCount = PixelComponentExtractor.GetNumberOfImages(sourcePixelType, targetPixelType);
                targets = new FactoryImage2d[imageCount];

                for (int i = 0; i < imageCount; i++)
                {
                    // The whole overhead is charged to the first image only: with 3 images and
                    // memoryOverhead 1.5, image 0 gets 4.5 and images 1 and 2 get 0.
                    var curMemoryOverhead = i == 0 ? imageCount*memoryOverhead : 0.0f;
                    targets[i] = CreateInputImage(sourceImage, region, curMemoryOverhead, targetPixelType, i, border);
                }
            }
            else
            {
                // Index -1 selects the whole-pixel copy branch in CopyPixelsCore.
                var image = CreateInputImage(sourceImage, region, memoryOverhead, targetPixelType, -1, border);
                targets = new[] { image };
            }

            // The wrapper keeps the region and border so that outputs can be sized later without
            // touching source pixels.
            return new DelayedCopyImage2ds(targets, region, border);
        }

        public PixelType GetPixelType(PixelType sourcePixelType, Func<PixelType, bool> isPixelTypeSupported)
        {
            // Returns the source type when the predicate accepts it; otherwise the fallback table
            // picks a type using the same predicate.
            return isPixelTypeSupported(sourcePixelType)
                ? sourcePixelType
                : PixelTypeFallbacks.GetFallbackPixelType(sourcePixelType, isPixelTypeSupported);
        }

        [NotNull]
        private FactoryImage2d CreateInputImage(
            [NotNull] ImageAccessor sourceImage,
            Int32Rect area,
            float memoryOverhead,
            PixelType targetPixelType,
            int pixelComponentIndex,
            [NotNull] Image2dBorder border)
        {
            Int32Rect validRect;

            Int32Rect sourceRect = area;
            var srcBounds = sourceImage.GetBounds();
            var srcpixeltype = sourceImage.PixelType;

            // An empty area copies the whole source from the origin. Otherwise the area is shifted
            // into zero-based source coordinates: with bounds starting at (100,50), an area at
            // (120,60) becomes (20,10).
            if (sourceRect.IsEmpty)
            {
                sourceRect = new Int32Rect(0, 0, srcBounds.SizeX, srcBounds.SizeY);
            }
            else
            {
                sourceRect.X -= srcBounds.StartX;
                sourceRect.Y -= srcBounds.StartY;
            }

            // Taken before any border growth, so the target's inner size equals the requested
            // area.
            int targetWidth = sourceRect.Width;
            int targetHeight = sourceRect.Height;

            // The whole source in zero-based coordinates; the border code uses it to tell which
            // parts of the expanded rectangle hold real pixels.
            validRect = new Int32Rect(0, 0, srcBounds.SizeX, srcBounds.SizeY);
            var blb = border;

            // CheckBorder validates the request, and StripBorder and GetModifiedBorder derive blb,
            // the border the target is given. The source rectangle grows by the original border: a
            // 64x64 area at (20,10) with a border of 2 on every side becomes (18,8,68,68).
            if (!border.IsEmpty)
            {
                FillBorders.CheckBorder(border, sourceRect, validRect);
                blb = FillBorders.StripBorder(blb, sourceRect, validRect);
                blb = FillBorders.GetModifiedBorder(blb, sourceRect, validRect);
                sourceRect = new Int32Rect(sourceRect.X - border.left, sourceRect.Y - border.top, sourceRect.Width + border.TotalWidth, sourceRect.Height + border.TotalHeight);
            }

            var target = GetNewOrRecycledImage2d<FactoryImage2d>(targetPixelType, targetWidth, targetHeight, blb);

            // Records the full source size and the source pixel type, which may differ from the
            // target's fallback type.
            target.WidthOrg = validRect.Width;
            target.HeightOrg = validRect.Height;
            target.PixelTypeOrg = srcpixeltype;

            // A zero-sized target gets no memory and no copy action, so IsLinked is false and
            // enumeration never copies it.
            if (target.Width == 0 || target.Height == 0)
            {
                Logger.Warn("Zero-sized target area.");
                return target;
            }

            // Memory is reserved now while the pixel copy is deferred. The closure captures the
            // expanded source rectangle and the component index, then fills borders using the
            // original border.
            AllocateMemory(target, memoryOverhead);
            target.CopyPixelsFromSourceAction = () =>
            {
                CopyPixelsCore(sourceImage, sourceRect, pixelComponentIndex, target);
                if (!border.IsEmpty)
                    target.FillBorders(border, sourceRect, validRect);
            };
            return target;
        }

        private void CopyPixelsCore(ImageAccessor imageAccessor, Int32Rect sourceRect, int pixelComponentIndex, FactoryImage2d target)
        {
            // A negative index copies whole pixels from the expanded source rectangle into the
            // target's buffer at the origin, using the target's stride and pixel type; the two
            // empty rectangles are passed for the remaining rectangle parameters.
            if (pixelComponentIndex < 0)
            {
                var sourceBounds = new SubsetBounds(sourceRect);
                var targetBounds = new Int32Rect(0, 0, sourceRect.Width, sourceRect.Height);
                var muell = Int32Rect.Empty;
                var mueller = Int32Rect.Empty;
                imageAccessor.CopyPixelsToBuffer(sourceBounds, muell, target.GetDataBuffer(), target.BufferSize, target.Stride, target.PixelType, targetBounds, mueller);
            }
            else
            {
                // Extract
                // ReSharper disable once PossibleNullReferenceException
                PixelComponentExtractor.ExtractComponentPixels(imageAccessor, sourceRect, pixelComponentIndex, target);
            }
        }

        private void AllocateMemory(FactoryImage2d target, float memoryOverhead)
        {
            // The overhead factor is passed to the manager unchanged; outputs always pass 0.
            Image2dManager.AllocateMemory(target, memoryOverhead);
        }

        private TImage2d GetNewOrRecycledImage2d<TImage2d>(PixelType pixelType, int width, int height, Image2dBorder border)
            where TImage2d : FactoryImage2d, new()
        {
            // The manager works in three dimensions, so the image is requested with depth one and
            // a 3D border; setting Factory afterwards is what lets the ownership checks recognize
            // the image.
            var image = Image2dManager.GetNewOrRecycledImage3d<TImage2d>(pixelType, width, height, 1, border.To3dBorder());
            image.Factory = this;
            return image;
        }

        private void ReleaseCore([NotNull] object image)
        {
            if (image == null)
            {
                throw new ArgumentNullException("image");
            }
            var factoryImage = image as FactoryImage2d;
            if (factoryImage == null || !ReferenceEquals(factoryImage.Factory, this))
            {
                throw new ArgumentException(@"The image has not been created by this image2d factory.", "image");
            }
            // The manager may hand this image out again, and GetNewOrRecycledImage2d does not
            // reset the action. Clearing it here drops any copy that never ran, so a recycled
            // image is not linked to its old source.
            factoryImage.CopyPixelsFromSourceAction = null;
            Image2dManager.Release(factoryImage);
        }

        /// <summary>
        /// Enumerating this set copies source pixels into each linked image just before yielding
        /// it. A finished copy clears the action, so enumerating again does not copy again.
        /// </summary>
        private sealed class DelayedCopyImage2ds : IEnumerable<FactoryImage2d>
        {
            private readonly FactoryImage2d[] images;
            private readonly Int32Rect finalSize;
            private readonly Image2dBorder finalBorder;

            public DelayedCopyImage2ds([NotNull] FactoryImage2d[] images, Int32Rect finalSize, Image2dBorder finalBorder)
            {
                if (images == null)
                {
                    throw new ArgumentNullException("images");
                }

                this.images = images;
                this.finalSize = finalSize;
                this.finalBorder = finalBorder;
            }

            public IEnumerable<FactoryImage2d> CreateOutputs(Image2dInitializeModes mode)
            {
                // Outputs take the stored region's size; they inherit the stored border only when
                // CopyBorders is requested.
                var border = mode.HasFlag(Image2dInitializeModes.CopyBorders) ? finalBorder : Image2dBorder.Empty;
                return images.Select(input => CreateOutput(input, finalSize.Width, finalSize.Height, border));
            }

            public IEnumerable<FactoryImage2d> CreateOutputs(int width, int height, Image2dBorder border)
            {
                return images.Select(input => CreateOutput(input, width, height, border));
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            /// <summary>
            /// Only the input's pixel type and factory are read; its pixels are neither copied nor
            /// accessed, and the output gets memory with zero overhead.
            /// </summary>
            private FactoryImage2d CreateOutput(FactoryImage2d input, int width, int height, Image2dBorder border)
            {
                if (input == null)
                {
                    throw new ArgumentNullException("input");
                }

                var factory = input.Factory;
                if (factory == null)
                {
                    throw new ArgumentException("Image has not been created by this factory.", "input");
                }

                var output = factory.GetNewOrRecycledImage2d<FactoryImage2d>(input.PixelType, width, height, border);
                factory.AllocateMemory(output, 0.0f);
                return output;
            }

            public IEnumerator<FactoryImage2d> GetEnumerator()
            {
                foreach (FactoryImage2d input in images)
                {
                    // Skips images whose copy already ran or that were zero-sized and never
                    // linked.
                    if (input.IsLinked)
                    {
                        input.CopyPixelsFromSource();
                    }
                    yield return input;
                }
            }
        }

        [UsedImplicitly(ImplicitUseKindFlags.Assign)]
        private class FactoryImage2d : Image2d, IImageXd, ISourceLinkedImage
        {
            [CanBeNull]
            public Action CopyPixelsFromSourceAction { get; set; }
        
            public Image2dFactory Factory { get; set; }
        
            public bool IsLinked
            {
                get
                {
                    return CopyPixelsFromSourceAction != null;
                }
            }

            Image3dBorder IImageXd.Border
            {
                get
                {
                    return Border.To3dBorder();
                }
            }

            int IImageXd.Depth
            {
                get
                {
                    return 1;
                }
            }
            
            bool IImageXd.IsMemoryAllocated
            {
                get
                {
                    return IsMemoryAllocated;
                }
            }
            
            /// <summary>
            /// Only index 0 is valid, and it returns the image itself, since there is exactly one
            /// slice.
            /// </summary>
            [NotNull]
            Image2d IImageXd.this[int index]
            {
                get
                {
                    if (index != 0)
                    {
                        throw new ArgumentOutOfRangeException("index");
                    }
                    return this;
                }
            }

            /// <summary>
            /// Paired with the EndAccess call in Dispose.
            /// </summary>
            public void AllocateMemory()
            {
                BeginAccess();
            }

            public void CopyPixelsFromSource()
            {
                // The action is cleared only after it finishes; if it throws, the image stays
                // linked and a later call runs the copy again.
                var copyPixelsFromSourceAction = CopyPixelsFromSourceAction;
                if (copyPixelsFromSourceAction == null)
                {
                    throw new InvalidOperationException("The current instance is not currently linked to a source image.");
                }
                copyPixelsFromSourceAction();
                CopyPixelsFromSourceAction = null;
            }

            public void FillBorders(Image2dBorder borderOrg, Int32Rect copiedRect, Int32Rect validRect)
            {
                InternalFillBorders(borderOrg, copiedRect, validRect);
            }
            
            /// <summary>
            /// Rejects depth other than one and any border whose BorderSlice does not convert back
            /// to the same 3D border, meaning Front and Back must be zero.
            /// </summary>
            void IImageXd.Initialize(int width, int height, int depth, PixelType pixelType, Image3dBorder border)
            {
                if (depth != 1)
                {
                    throw new ArgumentOutOfRangeException("depth", "depth != 1 is not supported by this factory.");
                }

                var borderSlice = border.BorderSlice;
                if (borderSlice.To3dBorder() != border)
                {
                    throw new ArgumentOutOfRangeException("border", "The border must have Front and Back set to 0.");
                }

                Initialize(width, height, pixelType, borderSlice);
            }

            /// <summary>
            /// EndAccess runs only on explicit disposal, balancing the BeginAccess from
            /// AllocateMemory before the base class cleans up.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    EndAccess();
                }
                base.Dispose(disposing);
            }
        }
    }
}
