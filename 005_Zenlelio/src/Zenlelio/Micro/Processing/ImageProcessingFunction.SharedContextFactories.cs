/*
 * Builds the shared context that the 2d and 3d tile processors read for one run. GetContext
 * creates a new context of the factory's type and fills in inputs, outputs, executer and thread
 * count. It moves the owner's ROI relative to the first input, then lets the subclass set bounding
 * geometry, tiling reference, tile mode and tile size. When the subclass finds nothing to tile it
 * returns false and GetContext returns null. The 2d factory clips a rectangle to the ROI in X and
 * Y; the 3d factory clips a box and also the owner's processing dimension. Free memory can lower
 * the tile size in GetMaxTileSize.
 */
using CyriTix;
using CyriTix.Primitives;
using System.Windows.Interop;

namespace Zenlelio.Micro.Processing
{
    using System;
    using System.Windows;
    using Imaging;
    using Imaging.Primitives;
    using Internal;

    partial class ImageProcessingFunction
    {
        /// <summary>
        /// Creates the shared contexts used by the tile processors.
        /// </summary>
        internal interface ISharedContextFactory
        {
            /// <summary>
            /// Returns null when the region left to tile is empty in any direction.
            /// </summary>
            SharedContext GetContext(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray);
        }

        /// <summary>
        /// Base class for factories creating shared contexts of a given type.
        /// </summary>
        /// <typeparam name="T">The type of the shared context.</typeparam>
        private abstract class GenericSharedContextFactory<T> : ISharedContextFactory where T : SharedContext, new()
        {
            /// <summary>
            /// The owner supplies tile size, tiling flag, tile modes, thread limit, ROI, borders
            /// and tiling reference; the factory keeps no other settings of its own.
            /// </summary>
            private readonly ImageProcessingFunction owner;
            /// <summary>
            /// Set only while GetContext runs, so ConfigureContext and GetMaxTileSize reach the
            /// context being built without taking it as a parameter.
            /// </summary>
            private T context;

            public GenericSharedContextFactory(ImageProcessingFunction owner)
            {
                this.owner = owner;
            }

            protected T Context
            {
                get { return this.context; }
                private set { this.context = value; }
            }

            /// <summary>
            /// The owner's TileSize is the upper bound; ConfigureContext passes it through
            /// GetMaxTileSize, which can only lower it.
            /// </summary>
            protected int DefaultTileSize
            {
                get { return this.owner.TileSize; }
            }

            protected bool UseTiling
            {
                get { return this.owner.UseTiling; }
            }

            protected ImageProcessingFunction Owner
            {
                get { return this.owner; }
            }

            /// <summary>
            /// Seeds the new context's thread count; ConfigureContext may then drop it to 1 when
            /// tiling is off.
            /// </summary>
            private int DefaultThreadCount
            {
                get { return this.owner.MaxThreadCount; }
            }

            /// <summary>
            /// Each call builds a new context, so two calls for different accessor arrays never
            /// share one.
            /// </summary>
            public SharedContext GetContext(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
            {
                // The new() constraint on T is what lets the base class create the concrete 2d or
                // 3d context here.
                T newContext = new T();
                newContext.Inputs = inputImageAccessorArray;
                newContext.Outputs = outputImageAccessorArray;
                newContext.Executer = this.Owner;
                // This count is the starting point; GetMaxTileSize divides the pixel budget by it,
                // so it must be set before ConfigureContext runs.
                newContext.MaxThreadCount = this.DefaultThreadCount;
                this.Context = newContext;

                // RoiBounds reads as null when the owner does not allow ROI processing, and then
                // no ROI clipping happens at all.
                SubsetBounds roiBounds = this.Owner.RoiBounds;
                if (roiBounds != null)
                {
                    // Cloned so the owner's ROI object is not changed; the clone is then shifted
                    // by the first input's bounds because the context rectangles built below start
                    // at 0.
                    roiBounds = roiBounds.Clone();
                    if (inputImageAccessorArray != null && inputImageAccessorArray.Length != 0)
                    {
                        roiBounds.OffsetNegative(inputImageAccessorArray[0].Bounds);
                    }
                }

                // The bounds passed here are built from whole accessor arrays, and a false result
                // means an empty tiling reference, which callers receive as a null context.
                if (!this.ConfigureContext(GetBounds(inputImageAccessorArray), GetBounds(outputImageAccessorArray), roiBounds))
                {
                    return null;
                }

                // Read back through the property because ConfigureContext works on the same object
                // and may have changed its thread count.
                SharedContext result = this.Context;
                // These owner settings are copied after ConfigureContext, so a subclass cannot
                // override them there.
                result.WantImageAccessors = this.Owner.WantImageAccessors;
                result.TileSize = this.Owner.TileSize;
                result.AcceptTileSize = this.Owner.AcceptTileSize;
                // Taking the minimum keeps the value of 1 that ConfigureContext sets when tiling
                // is off, and never goes above the owner's limit.
                result.MaxThreadCount = Math.Min(result.MaxThreadCount, this.Owner.MaxThreadCount);
                // Clears the working reference so the factory holds no context between calls.
                this.Context = default(T);
                return result;
            }

            /// <summary>
            /// Returns false to make GetContext return null; implementations write geometry and
            /// tile settings into Context.
            /// </summary>
            protected abstract bool ConfigureContext(SubsetBounds inputBounds, SubsetBounds outputBounds, SubsetBounds roiBounds);

            /// <summary>
            /// Limits the tile size to the available memory.
            /// </summary>
            /// <param name="width">The width.</param>
            /// <param name="height">The height.</param>
            /// <param name="depth">The depth.</param>
            /// <param name="tileSize">The tile size to limit.</param>
            /// <param name="usesTiling">Whether tiling is used.</param>
            protected void GetMaxTileSize(int width, int height, int depth, ref int tileSize, bool usesTiling)
            {
                // Budget in bytes is the currently free physical or virtual memory, divided by the
                // estimated bytes each pixel costs.
                long availableMemory = MemoryInfo.CurrentAvailablePhysicalOrVirtualMemory;
                // The primitive's memory overhead scales the context's per-pixel estimate; without
                // a primitive the factor is 1.
                double bytesPerPixel = this.Context.EstimatedBytesPerPixelUsage * this.GetMemoryOverhead();
                double maxPixels = availableMemory / bytesPerPixel;
                double imageCount = maxPixels / width / height / depth;

                // Example: 4e9 free bytes at 4 bytes per pixel is 1e9 pixels; a 10000 x 10000 x 1
                // reference gives imageCount 10, which is below 16 threads, so the tile size is
                // capped.
                if (imageCount < this.Context.MaxThreadCount)
                {
                    // Without tiling the whole image must fit at once; less than one image's worth
                    // of memory throws instead of shrinking a tile that is never used.
                    if (!usesTiling && imageCount < 1d)
                    {
                        throw ProcessingExceptionHelper.NotEnoughMemory(this.Owner.Name);
                    }

                    // Continuing the example, 1e9 / 16 is 62.5e6 pixels, so a default tile size of
                    // 1e6 stays 1e6; the double result is cast back to int.
                    tileSize = (int)Math.Min(tileSize, maxPixels / this.Context.MaxThreadCount);
                }
            }

            /// <summary>
            /// Returns null for a null array, otherwise new bounds built from the non-null
            /// accessors only; an array with only nulls yields the empty starting bounds.
            /// </summary>
            private static SubsetBounds GetBounds(ImageAccessor[] imageAccessorArray)
            {
                SubsetBounds result = null;
                if (imageAccessorArray != null)
                {
                    // Starts empty; the first loop grows it over every accessor and the second
                    // loop narrows it to what every accessor covers.
                    result = new SubsetBounds();
                    for (int index = 0; index < imageAccessorArray.Length; index++)
                    {
                        if (imageAccessorArray[index] != null)
                        {
                            // Each clone is offset by its own bounds before combining, so the
                            // accessors are compared by extent rather than by where they sit.
                            SubsetBounds bounds = imageAccessorArray[index].Bounds.Clone();
                            bounds.OffsetNegative(bounds);
                            result.Union(bounds);
                        }
                    }

                    // The intersection pass runs after the union pass is finished, so the result
                    // is the region shared by all non-null accessors.
                    for (int index = 0; index < imageAccessorArray.Length; index++)
                    {
                        if (imageAccessorArray[index] != null)
                        {
                            SubsetBounds bounds = imageAccessorArray[index].Bounds.Clone();
                            bounds.OffsetNegative(bounds);
                            result.Intersect(bounds);
                        }
                    }
                }

                return result;
            }

            /// <summary>
            /// Applies only when the owner is an IPrimitiveFunction that returns a primitive; every
            /// other owner counts with a factor of 1.
            /// </summary>
            private double GetMemoryOverhead()
            {
                IPrimitiveFunction primitiveFunction = this.Owner as IPrimitiveFunction;
                // A primitive function may still return no primitive, which also falls back to 1.
                ImageProcessingPrimitive primitive = primitiveFunction == null ? null : primitiveFunction.GetPrimitive();
                if (primitive != null)
                {
                    return primitive.MemoryOverhead;
                }

                return 1d;
            }
        }

        /// <summary>
        /// Creates shared contexts for 2d processing.
        /// </summary>
        private class SharedContextFactory2D : GenericSharedContextFactory<SharedContext2d>
        {
            internal SharedContextFactory2D(ImageProcessingFunction imageProcessingFunction)
                : base(imageProcessingFunction)
            {
            }

            /// <summary>
            /// Sets the bounding rects first, because GetTilingReferenceRect passes them to the
            /// owner's GetTilingReference2d.
            /// </summary>
            protected override bool ConfigureContext(SubsetBounds inputBounds, SubsetBounds outputBounds, SubsetBounds roiBounds)
            {
                SharedContext2d context = this.Context;
                context.InputBoundingRect = AsRect(inputBounds);
                context.OutputBoundingRect = AsRect(outputBounds);

                // A ROI lying outside the reference gives a width or height of 0; nothing is then
                // tiled and GetContext returns null.
                Int32Rect tilingReference = this.GetTilingReferenceRect(roiBounds);
                if (tilingReference.Width == 0 || tilingReference.Height == 0)
                {
                    return false;
                }

                context.TilingReferenceRect = tilingReference;
                // When UseTiling is false the owner's TileMode is ignored and the whole rectangle
                // is processed as one piece.
                context.TileMode = this.UseTiling ? this.Owner.TileMode : Image2dTileMode.None;
                bool noTiling = context.TileMode == Image2dTileMode.None;
                // Without tiles there is only one piece of work, so the context is limited to one
                // thread.
                if (noTiling)
                {
                    context.MaxThreadCount = 1;
                }

                // Depth 1 is passed because a 2d reference has only one plane; with tiling on,
                // memory pressure lowers the tile size instead of throwing.
                int tileSize = this.DefaultTileSize;
                this.GetMaxTileSize(tilingReference.Width, tilingReference.Height, 1, ref tileSize, !noTiling);
                context.MaxPixelsPerTile = tileSize;
                // The owner's 2d border is stored last; the base class returns an empty border.
                context.Border2d = this.Owner.GetBorder2d();
                return true;
            }

            /// <summary>
            /// Only sizes are kept and the origin is 0,0; a null bounds becomes an all-zero
            /// rectangle, which loses to the other side in the owner's width and height maximum.
            /// </summary>
            private static Int32Rect AsRect(SubsetBounds bounds)
            {
                if (bounds != null)
                {
                    return new Int32Rect(0, 0, bounds.SizeX, bounds.SizeY);
                }

                return Int32Rect.Empty;
            }

            /// <summary>
            /// Example: reference 1000 x 800 and ROI StartX 100, SizeX 300, with no Y range, gives
            /// left 100, right 400 and top 0, bottom 800, so the rect is 100,0,300,800.
            /// </summary>
            private Int32Rect GetTilingReferenceRect(SubsetBounds roiBounds)
            {
                // The owner decides the full reference; the base version takes the larger width
                // and height of input and output.
                Int32Rect reference = this.Owner.GetTilingReference2d(this.Context.InputBoundingRect, this.Context.OutputBoundingRect);
                int left = 0;
                int top = 0;
                int right = reference.Width;
                int bottom = reference.Height;

                // Each axis is clipped only when the ROI has that dimension, so an ROI without Y
                // keeps the full height.
                if (roiBounds != null)
                {
                    if (roiBounds.Contains(ImageDimension.X))
                    {
                        left = Math.Max(roiBounds.StartX, left);
                        // A size of 0 keeps the reference's far edge, so only the start is moved
                        // in.
                        if (roiBounds.SizeX > 0)
                        {
                            right = Math.Min(roiBounds.StartX + roiBounds.SizeX, right);
                        }
                    }

                    if (roiBounds.Contains(ImageDimension.Y))
                    {
                        top = Math.Max(roiBounds.StartY, top);
                        if (roiBounds.SizeY > 0)
                        {
                            bottom = Math.Min(roiBounds.StartY + roiBounds.SizeY, bottom);
                        }
                    }
                }

                // Negative extents from an ROI past the reference are clamped to 0, which
                // ConfigureContext reads as nothing to process.
                int width = Math.Max(right - left, 0);
                int height = Math.Max(bottom - top, 0);
                return new Int32Rect(left, top, width, height);
            }
        }

        /// <summary>
        /// Creates shared contexts for 3d processing.
        /// </summary>
        private class SharedContextFactory3D : GenericSharedContextFactory<SharedContext3d>
        {
            /// <summary>
            /// Chosen once in the constructor from the owner's ProcessingDimension; it names the
            /// axis used as depth.
            /// </summary>
            private readonly ImageDimension thirdDimension;

            internal SharedContextFactory3D(ImageProcessingFunction imageProcessingFunction)
                : base(imageProcessingFunction)
            {
                // Only the listed dimensions can serve as depth; any other value, including X and
                // Y, throws when the factory is built.
                switch (this.Owner.ProcessingDimension)
                {
                    case ImageDimension.C:
                    case ImageDimension.H:
                    case ImageDimension.I:
                    case ImageDimension.R:
                    case ImageDimension.T:
                    case ImageDimension.V:
                    case ImageDimension.Z:
                        this.thirdDimension = this.Owner.ProcessingDimension;
                        break;
                    // The owner's SharedContextFactory property creates this factory only when
                    // ProcessingDimension is not None.
                    default:
                        throw new NotImplementedException("Wrong image dimension");
                }
            }

            /// <summary>
            /// ThirdDimension is set before the boxes, because GetTilingReferenceBox reads it from
            /// the context.
            /// </summary>
            protected override bool ConfigureContext(SubsetBounds inputBounds, SubsetBounds outputBounds, SubsetBounds roiBounds)
            {
                SharedContext3d context = this.Context;
                context.ThirdDimension = this.thirdDimension;
                context.InputBoundingBox = this.AsBox(inputBounds);
                context.OutputBoundingBox = this.AsBox(outputBounds);

                Int32Box tilingReference = this.GetTilingReferenceBox(roiBounds);
                // An empty width, height or depth means nothing to tile, so GetContext returns
                // null.
                if (tilingReference.Width == 0 || tilingReference.Height == 0 || tilingReference.Depth == 0)
                {
                    return false;
                }

                context.TilingReferenceBox = tilingReference;
                // When UseTiling is false BlockMode becomes None regardless of the owner's
                // setting, and the count of 1 follows from that.
                context.BlockMode = this.UseTiling ? this.Owner.BlockMode : Image3dTileMode.None;
                int tileSize = this.DefaultTileSize;
                if (context.BlockMode == Image3dTileMode.None)
                {
                    context.MaxThreadCount = 1;
                }

                // The memory limit uses the full depth, so the whole volume sets the voxel budget.
                this.GetMaxTileSize(tilingReference.Width, tilingReference.Height, tilingReference.Depth, ref tileSize, context.BlockMode != Image3dTileMode.None);
                context.MaxVoxelsPerBlock = tileSize;
                context.Border3d = this.Owner.GetBorder3d();
                return true;
            }

            /// <summary>
            /// Width and height come from X and Y, and depth comes from the size in the chosen
            /// third dimension.
            /// </summary>
            private Int32Box AsBox(SubsetBounds bounds)
            {
                if (bounds != null)
                {
                    return new Int32Box(0, 0, 0, bounds.SizeX, bounds.SizeY, bounds.GetSize(this.thirdDimension));
                }

                return Int32Box.Empty;
            }

            /// <summary>
            /// Clips in three axes the same way the 2d version clips X and Y; the third axis is
            /// whatever ThirdDimension names.
            /// </summary>
            private Int32Box GetTilingReferenceBox(SubsetBounds roiBounds)
            {
                SharedContext3d context = this.Context;
                // The owner may override GetTilingReference3d; by default it takes the larger
                // extent of input and output per axis.
                Int32Box reference = this.Owner.GetTilingReference3d(context.InputBoundingBox, context.OutputBoundingBox);
                int left = 0;
                int top = 0;
                int front = 0;
                int right = reference.Width;
                int bottom = reference.Height;
                int back = reference.Depth;

                if (roiBounds != null)
                {
                    if (roiBounds.Contains(ImageDimension.X))
                    {
                        left = Math.Max(roiBounds.StartX, left);
                        if (roiBounds.SizeX > 0)
                        {
                            right = Math.Min(roiBounds.StartX + roiBounds.SizeX, right);
                        }
                    }

                    if (roiBounds.Contains(ImageDimension.Y))
                    {
                        top = Math.Max(roiBounds.StartY, top);
                        if (roiBounds.SizeY > 0)
                        {
                            bottom = Math.Min(roiBounds.StartY + roiBounds.SizeY, bottom);
                        }
                    }

                    // Example: third dimension Z, ROI Z start 2 size 3, reference depth 10, gives
                    // front 2, back 5 and depth 3.
                    if (roiBounds.Contains(context.ThirdDimension))
                    {
                        int start = roiBounds.GetStart(context.ThirdDimension);
                        int size = roiBounds.GetSize(context.ThirdDimension);
                        front = Math.Max(start, front);
                        // As for X and Y, a size of 0 runs to the end of the third dimension.
                        if (size > 0)
                        {
                            back = Math.Min(start + size, back);
                        }
                    }
                }

                // Clamping to 0 lets a ROI outside the reference produce an empty box, which
                // ConfigureContext rejects.
                int width = Math.Max(right - left, 0);
                int height = Math.Max(bottom - top, 0);
                int depth = Math.Max(back - front, 0);
                return new Int32Box(left, top, front, width, height, depth);
            }
        }
    }
}
