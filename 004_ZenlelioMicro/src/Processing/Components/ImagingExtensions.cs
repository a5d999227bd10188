/*
 * Provides extension helpers that move image geometry and pixel data between related
 * representations. Subset bounds are converted to and from WPF rectangles and boxes, ordered and
 * split into single-index slices, and tested for containment and emptiness. Sub-blocks are wrapped
 * into image accessors, accessors are cropped to their blocks, and pixel structs are mapped to
 * pixel types or split into channel parts. Metadata list collections are rebuilt from values only
 * when their values differ. The ordering and splitting methods return deferred LINQ sequences, so
 * their sort keys and slices are computed only when the result is enumerated, and the caller's
 * bounds are read at that time.
 */
namespace Zenlelio.Micro.Processing.Components
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Windows;
    using System.Xml.Serialization;

    using CyriTix;
    using CyriTix.Primitives;
    using CyriTix.View;
    using Zenlelio.Micro.Metadata;
    using Zenlelio.Micro.Reflection;

    /// <summary>
    /// Extension methods that provide functionality for interacting with IImage instances.
    /// </summary>
    public static class ImagingExtensions
    {
        #region Public members
        /// <summary>
        /// Modifies the given collection so that it contains metadata list items created from the given values.
        /// </summary>
        /// <typeparam name="T">The type of value.</typeparam>
        /// <param name="collection">Collection of metadata list items. The contents of this collection are updated to match those
        /// obtained from the list item factory applied to the given values, thus, not all items are replaced, or added or removed,
        /// if there is no need to do so.</param>
        /// <param name="values">The values for which list items are to be created with the given list item factory function.</param>
        /// <param name="getListItem">The function that returns a new list item for a given value.</param>
        [NotNull]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Interactive")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "Interactive")]
        public static void EnsureContent<T>([NotNull] this MetadataListItemCollection collection, [NotNull] IEnumerable<T> values, [NotNull] Func<T, MetadataListItem> getListItem)
        {
            // The collection is left untouched when its items' Value properties already equal the
            // given values in the same order, compared with object equality after boxing.
            // Otherwise it is cleared and refilled. For example, items valued A,B against values
            // A,B cause no change, while values A,C clear both items and add two new ones. There
            // is no per-item update.
            if (collection == null)
                throw new ArgumentNullException("collection");

            if (values == null)
                throw new ArgumentNullException("values");

            if (getListItem == null)
                throw new ArgumentNullException("getListItem");

            // Contents not already identical?
            if (!collection.Select(m => m.Value).SequenceEqual(values.Cast<object>()))
            {
                // Yes: Replace contents
                collection.Clear();
                // The values sequence is enumerated a second time here, after the comparison
                // above, so a sequence that yields different results each time could rebuild the
                // collection from items the comparison never saw. New items are added in the order
                // the values are produced.
                foreach (var value in values)
                    collection.Add(getListItem(value));
            }
        }

        /// <summary>
        /// Extracts RGB pixel data from the given pixel position info.
        /// </summary>
        /// <param name="value">Source pixel position info.</param>
        /// <returns>The RGB pixel data or <c>default(Bgr48Pixel)</c> if no pixel data could be found in the supplied data (i.e. not present or 'empty').</returns>
        /// <remarks>
        /// For simplicity, the first RGB pixel found as return value is used in cases where the pixel position info supplied
        /// contained *multiple* RGB pixel data. (This could for example be the case if you request pixel information
        /// for the whole RGB channel (&lt;c&gt;RelatedData&lt;/c&gt; != null) and your zoom factor is below 100%, causing a single
        /// pixel to represent multiple pixels from the underlying image.
        /// </remarks>
        public static Bgr48Pixel ExtractRgbPixelInfo([NotNull] this PixelPositionInfo value)
        {
            // A null argument falls through to the default pixel instead of throwing, even though
            // the parameter is marked NotNull.
            if (value != null)
            {
                // Only a PixelInfoGroup is inspected. A Pixel of any other kind, including a
                // single RGB pixel that is not wrapped in a group, yields the default value.
                var subBlocks = value.Pixel as PixelInfoGroup;
                // An empty group also yields the default value, so callers cannot tell a black
                // pixel from missing data.
                if (subBlocks != null && subBlocks.Count > 0)
                {
                    // Only the first entry in the group is used. Any later entries, such as
                    // further pixels covered at low zoom, are ignored.
                    var data = subBlocks[0].Pixel;

                    // The three supported RGB layouts are widened to or returned as Bgr48Pixel,
                    // with alpha dropped for Bgra32Pixel. Gray or float pixels fall through to the
                    // default value.
                    if (data is Bgr24Pixel)
                        return ((Bgr24Pixel)data).ToBgr48Pixel();
                    else if (data is Bgr48Pixel)
                        return (Bgr48Pixel)data;
                    else if (data is Bgra32Pixel)
                        return ((Bgra32Pixel)data).ToBgr48Pixel();
                }
            }

            // This is reached for a null argument, a non-group pixel, an empty group and
            // unsupported pixel structs.
            return default(Bgr48Pixel);
        }

        /// <summary>
        /// Modifies the given collection so that it contains metadata list items created from the given enumeration values.
        /// </summary>
        /// <param name="collection">Collection of metadata list items. The contents of this collection are updated to match those
        /// obtained from the list item factory applied to the given values, thus, not all items are replaced, or added or removed,
        /// if there is no need to do so.</param>
        /// <param name="values">The values for which list items are to be created with the given list item factory function.</param>
        [NotNull]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Interactive")]
        public static void EnsureContent([NotNull] this MetadataListItemCollection collection, [NotNull] IEnumerable<Enum> values)
        {
            // The enum overload only supplies MetadataListItem.ForEnum as the factory. The generic
            // overload does the comparison, so its null checks on collection and values apply here
            // too.
            EnsureContent(collection, values, o => MetadataListItem.ForEnum(o));
        }

        /// <summary>
        /// Sets the global and dimension channel pixel types of an image metadata store.
        /// </summary>
        /// <param name="result">The image metadata store</param>
        /// <param name="pixelType">The new pixel type.</param>
        /// <remarks>
        /// Pixel type propagation (and similiar constraints and restrictions) also have to be respected
        /// by client code. This method serves as convenience for such code when propagation up an existing image
        /// metadata tree is necessary.
        /// </remarks>
        public static void SetPixelType(this ImageMetadataStore result, PixelType pixelType)
        {
            // The store is not checked for null, so a null store or missing Information fails with
            // a NullReferenceException.
            var imageInfo = result.Information.Image;

            // When the pixel type is already equal, nothing is written, and channels that disagree
            // with the global type are left as they are.
            if (pixelType != imageInfo.PixelType)
            {
                // The bit count is derived once from the pixel type and written both to the image
                // level and to every dimension channel, so the two levels stay consistent.
                var componentBitCount = PixelHelper.GetComponentBitCount(pixelType);
                imageInfo.PixelType = pixelType;
                imageInfo.ComponentBitCount = componentBitCount;

                // Every channel receives the same pixel type. Per-channel types that differed
                // before are overwritten.
                foreach (var dimensionChannel in imageInfo.Dimensions.Channels)
                {
                    dimensionChannel.PixelType = pixelType;
                    dimensionChannel.ComponentBitCount = componentBitCount;
                }
            }
        }

        /// <summary>
        /// Creates an <see cref="ImageAccessor"/> for a subset of an <see cref="IImage"/>.
        /// The accessor is enlarged to include all underlying <see cref="ImageSubBlock"/> instances entirely.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="bounds">The subset.</param>
        /// <returns>The created accessor.</returns>
        public static ImageAccessor CreateAccessor(this IImage image, SubsetBounds bounds)
        {
            if (image == null)
                throw new ArgumentNullException("image");

            if (bounds == null)
                throw new ArgumentNullException("bounds");

            // Instance methods take precedence over extension methods in C#, so this binds to
            // IImage's own CreateAccessor and does not recurse into this extension.
            return image.CreateAccessor(bounds);
        }

        /// <summary>
        /// Specifies whether an image has a white background, determined based on its metadata.
        /// </summary>
        /// <param name="image">The image container to check.</param>
        /// <returns>
        /// <c>true</c> if the image has a white background, <c>false</c> otherwise.
        /// </returns>
        public static bool HasWhiteBackground(IImageContainer image)
        {
            // Enumerable.All returns true for an empty sequence, so a display setting with no
            // channels counts as a white background. An image without a display setting never
            // does. Only the two transmitted illumination types qualify, and every channel must
            // have one of them.
            return image.Metadata.HasDisplaySetting &&
                image.Metadata.DisplaySetting.Channels.All(c => c.IlluminationType == IlluminationType.Transmitted || c.IlluminationType == IlluminationType.TransmittedLightDifferentialInterferenceContrast);
        }

        /// <summary>
        /// Creates an <see cref="ImageAccessor"/> for the whole <see cref="IImage"/>.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <returns>The created accessor.</returns>
        public static ImageAccessor CreateAccessor(this IImage image)
        {
            if (image == null)
                throw new ArgumentNullException("image");

            // The instance method is called with no bounds at all.
            return image.CreateAccessor(null);
        }

        /// <summary>
        /// Orders ImageSubsetBounds by values in the specified dimensions.
        /// </summary>
        /// <param name="bounds">The bounds.</param>
        /// <param name="dimensions">The dimensions.</param>
        /// <returns>An IOrderedEnumerable instance containing the bounds sorted by the specified dimensions.</returns>
        [NotNull]
        [SuppressMessage(
            "Microsoft.Design",
            "CA1062:Validate arguments of public methods",
            MessageId = "1",
            Justification = "<Pending>")]
        public static IOrderedEnumerable<SubsetBounds> OrderBy([NotNull] this IEnumerable<SubsetBounds> bounds, params ImageDimension[] dimensions)
        {
            if (bounds == null)
                throw new ArgumentNullException("bounds");

            if (dimensions == null)
                throw new ArgumentNullException("dimensions");

            // With no dimensions this overload still returns an ordering, unlike the accessor
            // overload, which throws. Null entries get key -1 and sort first, and LINQ ordering is
            // stable, so the others keep their input order.
            if (!dimensions.Any())
            {
                return bounds.OrderBy(b => b == null ? -1 : 0);
            }

            // The first dimension is the primary key and each later one only breaks ties. For
            // example, dimensions (C, Z) sort by channel start first and then by Z start within
            // equal channels.
            ImageDimension firstDim = dimensions.First();
            // Passing a lambda makes this bind to Enumerable.OrderBy, because a lambda cannot
            // convert to ImageDimension, so the call does not recurse into this method.
            var collection = bounds.OrderBy(b => GetSortKey(firstDim, b));
            foreach (ImageDimension imageDimension in dimensions.Skip(1))
            {
                // The dimension is copied into a local because ThenBy stores the lambda and
                // evaluates it only when the result is enumerated. Each key selector must keep its
                // own dimension.
                ImageDimension dim = imageDimension;
                collection = collection.ThenBy(b => GetSortKey(dim, b));
            }

            // The ordering is deferred, so the bounds are read when the caller enumerates it.
            // Changes made to the bounds before that affect the order.
            return collection;
        }

        /// <summary>
        /// Orders images by values in the specified dimensions.
        /// </summary>
        /// <typeparam name="T">The type of elements of <paramref name="images"/>.</typeparam>
        /// <param name="images">The images to order.</param>
        /// <param name="dimensions">The dimensions.</param>
        /// <exception cref="ArgumentNullException">If images or dimensions are null.</exception>
        /// <exception cref="ArgumentOutOfRangeException">If <paramref name="dimensions"/> is empty or contains ImageDimension.None.</exception>
        [NotNull]
        public static IOrderedEnumerable<T> OrderBy<T>([NotNull] this IEnumerable<T> images, params ImageDimension[] dimensions)
            where T : ImageAccessor
        {
            if (images == null)
                throw new ArgumentNullException("images");

            if (dimensions == null)
                throw new ArgumentNullException("dimensions");

            // ImageDimension.None is rejected here. For a present accessor, such a key would
            // depend only on whether the bounds report None as valid.
            if (!dimensions.Any() || dimensions.Any(d => d == ImageDimension.None))
                throw new ArgumentOutOfRangeException("dimensions", "dimensions must be non-empty and must not contain None.");

            ImageDimension firstDim = dimensions.First();
            // As in the bounds overload, the lambda argument makes this bind to
            // Enumerable.OrderBy. The keys are computed from each accessor's GetBounds through the
            // accessor overload of GetSortKey.
            var collection = images.OrderBy(b => GetSortKey(firstDim, b));
            foreach (ImageDimension imageDimension in dimensions.Skip(1))
            {
                // The loop dimension is copied into a local for the same reason as in the bounds
                // overload: each deferred ThenBy selector needs its own dimension.
                ImageDimension dim = imageDimension;
                collection = collection.ThenBy(b => GetSortKey(dim, b));
            }

            return collection;
        }

        /// <summary>
        /// Converts a sequence of image sub blocks to an <see cref="ImageAccessor" />.
        /// </summary>
        /// <param name="blocks">The block.</param>
        /// <param name="bounds">An externally specified bounds for the accessor to create. Must be within the block bounds.</param>
        /// <returns>The new <see cref="ImageAccessor" />.</returns>
        [NotNull]
        public static ImageAccessor ToImageAccessor([NotNull] this IEnumerable<ImageSubBlock> blocks, [NotNull] SubsetBounds bounds)
        {
            if (blocks == null)
                throw new ArgumentNullException("blocks");

            if (bounds == null)
                throw new ArgumentNullException("bounds");

            // The collection initializer calls the collection's Add with the whole sequence as a
            // single argument. The sequence is consumed here, not lazily.
            var subBlockCollection = new ImageSubBlockCollection { blocks };
            // The caller's bounds are used as given, so the accessor can describe a region that
            // differs from the extent the blocks cover.
            return new ImageAccessor(subBlockCollection, bounds);
        }

        /// <summary>
        /// Converts a sequence of image sub blocks to an <see cref="ImageAccessor" />.
        /// </summary>
        /// <param name="blocks">The block sequence.</param>
        /// <returns>The new <see cref="ImageAccessor" />.</returns>
        [NotNull]
        public static ImageAccessor ToImageAccessor([NotNull] this IEnumerable<ImageSubBlock> blocks)
        {
            if (blocks == null)
                throw new ArgumentNullException("blocks");

            // The blocks are added through the collection initializer, as in the overload above,
            // before the bounds are derived from them.
            var subBlockCollection = new ImageSubBlockCollection { blocks };
            // The bounds come from the filled collection's GetBounds, so the accessor's extent is
            // whatever the collection reports for these blocks.
            var result = new ImageAccessor(subBlockCollection, subBlockCollection.GetBounds());
            return result;
        }

        /// <summary>
        /// Converts a image sub block to an <see cref="ImageAccessor" />.
        /// </summary>
        /// <param name="block">The block.</param>
        /// <returns>The new <see cref="ImageAccessor" />.</returns>
        [NotNull]
        public static ImageAccessor ToImageAccessor([NotNull] this ImageSubBlock block)
        {
            if (block == null)
                throw new ArgumentNullException("block");

            // A single block is wrapped in a one-item collection, and the accessor's bounds are
            // taken from that collection as for a sequence.
            ImageSubBlockCollection subBlockCollection = new ImageSubBlockCollection { block };
            return new ImageAccessor(subBlockCollection, subBlockCollection.GetBounds());
        }

        /// <summary>
        /// Converts a bounds object to a WPF rectangle.
        /// </summary>
        /// <param name="bounds">The bounds.</param>
        /// <returns>The new WPF rectangle.</returns>
        public static Int32Rect ToRect([NotNull] this SubsetBounds bounds)
        {
            if (bounds == null)
                throw new ArgumentNullException("bounds");

            // Only the X and Y start and size are carried over. Every other dimension of the
            // bounds is dropped.
            return new Int32Rect(bounds.StartX, bounds.StartY, bounds.SizeX, bounds.SizeY);
        }

        /// <summary>
        /// Converts a 2D image border to a 3D image border.
        /// </summary>
        /// <param name="border">The 2D image border.</param>
        /// <returns>The 3D image border.</returns>
        public static Image3dBorder To3dBorder(this Image2dBorder border)
        {
            // The left, top, right and bottom values are copied, and both third-dimension values
            // are set to zero, so the 3D border adds nothing along the third axis. RelatedData,
            // Mode and UseAsMargin are copied over unchanged.
            var result = new Image3dBorder(border.Left, border.Top, 0, border.Right, border.Bottom, 0)
            {
                RelatedData = border.RelatedData,
                Mode = border.Mode,
                UseAsMargin = border.UseAsMargin
            };

            return result;
        }

        /// <summary>
        /// Converts a 3D image border to a 2D image border.
        /// </summary>
        /// <param name="border">The 3D image border.</param>
        /// <returns>The 2D image border.</returns>
        public static Image2dBorder To2dBorder(this Image3dBorder border)
        {
            // The 2D form is whatever the border exposes as BorderSlice. Its third-dimension
            // values are not checked or merged in.
            return border.BorderSlice;
        }

        /// <summary>
        /// Converts the mode of an image initializing operation from 3D to 2D form.
        /// </summary>
        /// <param name="mode">The 3D initialize mode.</param>
        /// <returns>The 2D initialize mode.</returns>
        public static Image2dInitializeModes To2dMode(this Image3dInitializeModes mode)
        {
            // The valid range is None through the combined BorderDefault and FillDefault value.
            // Numbers outside that range, for example from casting an arbitrary integer, throw
            // ArgumentOutOfRangeException.
            if (mode < Image3dInitializeModes.Extent || mode > (Image3dInitializeModes.BorderDefault | Image3dInitializeModes.FillDefault))
                throw new ArgumentOutOfRangeException("mode");

            // Each flag is translated by name rather than by numeric value, so the two enums do
            // not need matching bit layouts.
            Image2dInitializeModes result = Image2dInitializeModes.Extent;
            // For example, BorderDefault combined with FillDefault sets both 2D flags, while None
            // leaves the result at None.
            if ((mode & Image3dInitializeModes.BorderDefault) != 0)
                result |= Image2dInitializeModes.BorderDefault;

            if ((mode & Image3dInitializeModes.FillDefault) != 0)
                result |= Image2dInitializeModes.FillDefault;

            return result;
        }

        /// <summary>
        /// Convert a bounds rectangle and additional 3rd dimension value to a 3D bounds rectangle value.
        /// </summary>
        /// <param name="bounds">The bounds information</param>
        /// <param name="thirdProcessingDimension">The third dimension to use in the new structure.</param>
        /// <returns>A 3D bounds rectangle</returns>
        public static Int32Box ToBox([NotNull] this SubsetBounds bounds, ThirdProcessingDimension thirdProcessingDimension)
        {
            if (bounds == null)
                throw new ArgumentNullException("bounds");

            Int32Box box;
            // With no third dimension, the result goes through the WPF rectangle, so Z is 0 and
            // the depth is 1, a single plane.
            if (thirdProcessingDimension == ThirdProcessingDimension.None)
            {
                // Only X and Y of the bounds are used on this path.
                box = bounds.ToRect().ToBox();
            }
            else
            {
                // The third axis takes its start and size from the bounds' range in the mapped
                // image dimension. For example, Z starting at 4 with size 10 on 512 by 256 bounds
                // at the origin gives a box of (0, 0, 4, 512, 256, 10).
                var thirdDimensionRange = bounds.GetRange(ToImageDimension(thirdProcessingDimension));
                box = new Int32Box(
                    bounds.StartX, bounds.StartY, thirdDimensionRange.Start,
                    bounds.SizeX, bounds.SizeY, thirdDimensionRange.Size);
            }

            return box;
        }

        /// <summary>
        /// Convert a 3D bounds rectangle and additional 3rd dimension value to a bounds instance.
        /// </summary>
        /// <param name="box">The 3D bounds rectangle</param>
        /// <param name="thirdProcessingDimension">The third dimension to use in the new structure.</param>
        /// <returns>The bounds instance</returns>
        public static SubsetBounds ToBounds(this Int32Box box, ThirdProcessingDimension thirdProcessingDimension)
        {
            // The bounds start from the box's X and Y rectangle. With None, the box's Z and Depth
            // are discarded, so a box converted to bounds and back ends up with Z 0 and depth 1.
            SubsetBounds bounds = new SubsetBounds(box.ToRect());
            // Otherwise Z and Depth become the start and size of the mapped dimension. This is the
            // inverse of ToBox for the same third dimension.
            if (thirdProcessingDimension != ThirdProcessingDimension.None)
            {
                var dimension = ToImageDimension(thirdProcessingDimension);
                bounds.SetStart(dimension, box.Z);
                bounds.SetSize(dimension, box.Depth);
            }

            return bounds;
        }

        /// <summary>
        /// Converts a WPF Rect instance to an <see cref="Int32Box"/>.
        /// </summary>
        /// <param name="rect">The rect to convert.</param>
        /// <returns>The converted rect.</returns>
        public static Int32Box ToBox(this Int32Rect rect)
        {
            // The Z start is 0 and the depth is 1, so the box covers exactly one plane of the
            // rectangle.
            return new Int32Box(rect.X, rect.Y, 0, rect.Width, rect.Height, 1);
        }

        /// <summary>
        /// Converts a <see cref="Int32Box"/> into a 2D rectangle by ignoring the Z-dimension content.
        /// </summary>
        /// <param name="box">The 3D box information to convert.</param>
        /// <returns>The converted information</returns>
        public static Int32Rect ToRect(this Int32Box box)
        {
            // Z and Depth are dropped without any check, so a deep box loses its extent along the
            // third axis.
            return new Int32Rect(box.X, box.Y, box.Width, box.Height);
        }

        /// <summary>
        /// Determines whether a bounds instance contains other bounds.
        /// </summary>
        /// <param name="bounds">The image subset bounding box.</param>
        /// <param name="otherBounds">The bounds to check.</param>
        /// <param name="ignoreM">Determines how the M dimension is taken into account.</param>
        /// <returns><c>true</c> if <paramref name="otherBounds"/> lies within <paramref name="bounds"/>; otherwise, <c>false</c>.</returns>
        public static bool Contains([NotNull] this SubsetBounds bounds, [NotNull] SubsetBounds otherBounds, bool ignoreM)
        {
            if (bounds == null)
                throw new ArgumentNullException("bounds");

            if (otherBounds == null)
                throw new ArgumentNullException("otherBounds");

            // X and Y are excluded, so only the other dimensions are compared, and they are not
            // checked for containment here. The same excludeM value, taken from ignoreM, is
            // used for both lists so they are built alike.
            var containedDimensions = bounds.GetContainedDimensions(excludeXY: true, excludeM: ignoreM);
            var otherDimensions = otherBounds.GetContainedDimensions(excludeXY: true, excludeM: ignoreM);

            // Check if the other bounds contain a dimension that we don't have.
            if (otherDimensions.Except(containedDimensions).Any())
                return false;

            // Dimensions that appear only in this bounds and not in the other are not checked. The
            // other bounds are treated as spanning them freely.
            bool contains = true;
            // Ends are exclusive, computed as start plus size. For example, mine Z starts at 2
            // with size 5, giving end 7. Other Z starting at 3 with size 4 ends at 7 and is
            // contained. Size 5 would end at 8 and fail.
            foreach (var dimension in otherDimensions)
            {
                // The check stops at the first dimension that falls outside, so later dimensions
                // are not read.
                int myStart = bounds.GetStart(dimension);
                int otherStart = otherBounds.GetStart(dimension);
                if (otherStart < myStart)
                {
                    contains = false;
                    break;
                }

                // With checked arithmetic, a start plus size beyond int.MaxValue throws
                // OverflowException instead of wrapping to a negative end.
                int myEnd = checked(bounds.GetSize(dimension) + myStart);
                int otherEnd = checked(otherBounds.GetSize(dimension) + otherStart);
                if (otherEnd > myEnd)
                {
                    contains = false;
                    break;
                }
            }

            return contains;
        }

        /// <summary>
        /// Converts a <see cref="ThirdProcessingDimension"/> to an <see cref="ImageDimension"/>.
        /// </summary>
        /// <param name="processingDimension">The processing dimension.</param>
        /// <returns>The image dimension.</returns>
        /// <exception cref="ArgumentOutOfRangeException">
        /// processingDimension does not have a valid value.
        /// </exception>
        public static ImageDimension ToImageDimension(this ThirdProcessingDimension processingDimension)
        {
            // Each member maps to the ImageDimension of the same name. None maps to None without
            // throwing.
            switch (processingDimension)
            {
                case ThirdProcessingDimension.None:
                    return ImageDimension.None;

                case ThirdProcessingDimension.C:
                    return ImageDimension.C;

                case ThirdProcessingDimension.Z:
                    return ImageDimension.Z;

                case ThirdProcessingDimension.T:
                    return ImageDimension.T;

                case ThirdProcessingDimension.H:
                    return ImageDimension.H;

                case ThirdProcessingDimension.R:
                    return ImageDimension.R;

                case ThirdProcessingDimension.I:
                    return ImageDimension.I;

                // Values outside the named members, such as an integer cast to the enum, throw
                // instead of mapping silently.
                default:
                    throw new ArgumentOutOfRangeException("processingDimension", "Unknown processing dimension " + processingDimension);
            }
        }

        /// <summary>
        /// Converts an <see cref="ImageDimension"/> to a <see cref="ThirdProcessingDimension"/>.
        /// </summary>
        /// <param name="processingDimension">The processing dimension.</param>
        /// <returns>The third processing dimension.</returns>
        /// <exception cref="ArgumentOutOfRangeException">
        /// If there is no related ThirdProcessingDimension.
        /// </exception>
        public static ThirdProcessingDimension ToThirdProcessingDimension(this ImageDimension processingDimension)
        {
            ThirdProcessingDimension result;
            // The throwing wrapper over the try-form below. ImageDimension.None succeeds and
            // returns ThirdProcessingDimension.None, so only dimensions missing from the switch
            // throw.
            if (!ToThirdProcessingDimension(processingDimension, out result))
                throw new ArgumentOutOfRangeException("processingDimension", "There is no corresponding ThirdProcessingDimension for: " + processingDimension);

            return result;
        }

        /// <summary>
        /// Determines whether the specified image dimension has a corresponding ThirdProcessingDimension (but also not None).
        /// </summary>
        /// <param name="dimension">The dimension.</param>
        /// <returns><c>true</c> if dimension has a corresponding ThirdProcessingDimension (but also not None); otherwise, <c>false</c>.</returns>
        public static bool IsValidThirdProcessingDimension(this ImageDimension dimension)
        {
            ThirdProcessingDimension thirdProcessingDimension;
            // The try-form reports success for None, so a success result alone does not make a
            // dimension usable.
            var hasThirdProcessingDimension = ToThirdProcessingDimension(dimension, out thirdProcessingDimension);
            // Both conditions must hold: None and any dimension without a counterpart both give
            // false.
            return hasThirdProcessingDimension && thirdProcessingDimension != ThirdProcessingDimension.None;
        }

        /// <summary>
        /// Converts an <see cref="ImageDimension"/> to a <see cref="ThirdProcessingDimension"/>.
        /// </summary>
        /// <param name="processingDimension">The processing dimension.</param>
        /// <param name="result">The equivalent ThirdProcessingDimension, if any exists, otherwise None if a return value of false is returned.</param>
        /// <returns><c>true</c> if <paramref name="processingDimension"/> has a corresponding ThirdProcessingDimension; otherwise, <c>false</c>.</returns>
        public static bool ToThirdProcessingDimension(this ImageDimension processingDimension, out ThirdProcessingDimension result)
        {
            // Only the dimensions listed here have a counterpart. None is a successful mapping,
            // with result None and a return value of true.
            switch (processingDimension)
            {
                case ImageDimension.None:
                    result = ThirdProcessingDimension.None;
                    break;

                case ImageDimension.C:
                    result = ThirdProcessingDimension.C;
                    break;

                case ImageDimension.Z:
                    result = ThirdProcessingDimension.Z;
                    break;

                case ImageDimension.T:
                    result = ThirdProcessingDimension.T;
                    break;

                case ImageDimension.H:
                    result = ThirdProcessingDimension.H;
                    break;

                case ImageDimension.R:
                    result = ThirdProcessingDimension.R;
                    break;

                case ImageDimension.I:
                    result = ThirdProcessingDimension.I;
                    break;

                // The out value is set to None on failure as well, so it always holds a defined
                // value. Callers must check the return value to tell this apart from a successful
                // None.
                default:
                    result = ThirdProcessingDimension.None;
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Crops an image accessor by <see cref="ImageAccessor.Bounds"/>
        /// to guarantee that all sub blocks are visible.
        /// </summary>
        /// <param name="image">The image to crop.</param>
        /// <returns>A cropped image.</returns>
        public static ImageAccessor AutoCrop(this ImageAccessor image)
        {
            if (image == null)
                throw new ArgumentNullException("image");

            // The cropping extent comes from the sub-blocks the accessor holds, not from its own
            // bounds.
            ImageSubBlockCollection subBlocks = image.GetSubBlocks();
            // Bounds.Intersect is called for its effect on this local bounds object, narrowing it
            // to the accessor's bounds. For example, blocks spanning X 100 to 900 inside accessor
            // bounds of 0 to 1000 give a result spanning 100 to 900.
            var bounds = subBlocks.GetBounds();
            bounds.Intersect(image.Bounds);

            ImageAccessor result = new ImageAccessor(subBlocks, bounds);
            // The container reference is copied to the new accessor only when one is present, so
            // an accessor without a container yields one without a container.
            IImageContainer container = image.Container;
            if (container != null)
                result.SetContainerImageReference(container);

            return result;
        }

        /// <summary>
        /// Determines whether the specified bounds is empty.
        /// </summary>
        /// <param name="bounds">The bounds.</param>
        /// <returns><c>true</c> if the specified bounds is empty; otherwise, <c>false</c>.</returns>
        public static bool IsEmpty(this SubsetBounds bounds)
        {
            if (bounds == null)
                throw new ArgumentNullException("bounds");

            // When X or Y is not valid, the bounds count as empty before any range is looked at.
            if (!bounds.ValidX || !bounds.ValidY)
                return true;

            // The bounds are enumerated as their contained dimension ranges. A size of zero or
            // less in any of them makes the whole subset empty. For example, a Z range of size 0
            // returns true even when X and Y are large.
            var containedRanges = (IEnumerable<ImageDimensionRange>)bounds;
            return containedRanges.Any(range => range.Size <= 0);
        }

        /// <summary>
        /// Converts a Bgr192ComplexFloatPixel instance to a Bgr96FloatPixel instance
        /// by removing the complex part and only returning the real part.
        /// </summary>
        /// <param name="complexBgr">The Bgr192ComplexFloatPixel instance to convert.</param>
        /// <returns>The converted Bgr96FloatPixel instance.</returns>
        public static Bgr96FloatPixel RealPart(this Bgr192ComplexFloatPixel complexBgr)
        {
            // The Bgr96FloatPixel constructor takes blue, green, red, so the real parts are passed
            // in that order.
            return new Bgr96FloatPixel(complexBgr.RealBlue, complexBgr.RealGreen, complexBgr.RealRed);
        }

        /// <summary>
        /// Converts a Bgr192ComplexFloatPixel instance to a Bgr96FloatPixel instance
        /// by removing the real part and only returning the complex part.
        /// </summary>
        /// <param name="complexBgr">The Bgr192ComplexFloatPixel instance to convert.</param>
        /// <returns>The converted Bgr96FloatPixel instance.</returns>
        public static Bgr96FloatPixel ImaginaryPart(this Bgr192ComplexFloatPixel complexBgr)
        {
            // The imaginary parts go in the same blue, green, red order as in RealPart.
            return new Bgr96FloatPixel(complexBgr.ImaginaryBlue, complexBgr.ImaginaryGreen, complexBgr.ImaginaryRed);
        }

        /// <summary>
        /// Returns the red component of a Bgr192ComplexFloatPixel instance.
        /// </summary>
        /// <param name="complexBgr">The Bgr192ComplexFloatPixel instance to use.</param>
        /// <returns>The red component value of the Bgr192ComplexFloatPixel.</returns>        
        public static Gray64ComplexFloatPixel Red(this Bgr192ComplexFloatPixel complexBgr)
        {
            // Each single-channel result pairs the real and imaginary parts of one colour channel,
            // with the real part first.
            return new Gray64ComplexFloatPixel(complexBgr.RealRed, complexBgr.ImaginaryRed);   
        }

        /// <summary>
        /// Returns the green component of a Bgr192ComplexFloatPixel instance.
        /// </summary>
        /// <param name="complexBgr">The Bgr192ComplexFloatPixel instance to use.</param>
        /// <returns>The green component value of the Bgr192ComplexFloatPixel.</returns>   
        public static Gray64ComplexFloatPixel Green(this Bgr192ComplexFloatPixel complexBgr)
        {
            return new Gray64ComplexFloatPixel(complexBgr.RealGreen, complexBgr.ImaginaryGreen);
        }

        /// <summary>
        /// Returns the blue component of a Bgr192ComplexFloatPixel instance.
        /// </summary>
        /// <param name="complexBgr">The Bgr192ComplexFloatPixel instance to use.</param>
        /// <returns>The blue component value of the Bgr192ComplexFloatPixel.</returns>   
        public static Gray64ComplexFloatPixel Blue(this Bgr192ComplexFloatPixel complexBgr)
        {
            return new Gray64ComplexFloatPixel(complexBgr.RealBlue, complexBgr.ImaginaryBlue);   
        }

        /// <summary>
        /// Converts the type of a pixel structure to a corresponding pixel type value.
        /// </summary>
        /// <param name="pixelStructType">The type of the pixel structure.</param>
        /// <returns>The corresponding pixel type value</returns>
        public static PixelType ToPixelType(Type pixelStructType)
        {
            PixelType pixelType;
            // Raw primitive types are accepted alongside the pixel structs: byte maps to Gray8,
            // UInt16 to Gray16 and Single to Gray32Float. Any other type, including null, matches
            // no branch and throws ArgumentOutOfRangeException rather than ArgumentNullException.
            if (pixelStructType == typeof(Gray8Pixel) || pixelStructType == typeof(byte))
                pixelType = PixelType.Gray8;
            else if (pixelStructType == typeof(Gray16Pixel) || pixelStructType == typeof(UInt16))
                pixelType = PixelType.Gray16;
            else if (pixelStructType == typeof(Gray32FloatPixel) || pixelStructType == typeof(Single))
                pixelType = PixelType.Gray32Float;
            else if (pixelStructType == typeof(Bgr24Pixel))
                pixelType = PixelType.Bgr24;
            else if (pixelStructType == typeof(Bgr48Pixel))
                pixelType = PixelType.Bgr48;
            else if (pixelStructType == typeof(Bgr96FloatPixel))
                pixelType = PixelType.Bgr96Float;
            else if (pixelStructType == typeof(Bgra32Pixel))
                pixelType = PixelType.Bgra32;
            else if (pixelStructType == typeof(Gray64ComplexFloatPixel))
                pixelType = PixelType.Gray64ComplexFloat;
            else if (pixelStructType == typeof(Bgr192ComplexFloatPixel))
                pixelType = PixelType.Bgr192ComplexFloat;
            else
                throw new ArgumentOutOfRangeException("pixelStructType");
            return pixelType;
        }
        #endregion

        #region Internal members
        /// <summary>
        /// Configures a processing strategy to enable auto-cropping of split bounds. All other strategies are applied afterwards.
        /// </summary>
        /// <param name="coreStrategy">The core splitting strategy from which to create the extended strategy.</param>
        /// <returns>The created extended power strategy.</returns>
        [NotNull]
        public static ISplittingStrategy WithAutoCropping([NotNull] this ISplittingStrategy coreStrategy)
        {
            // The wrapper is built by the default SplittingStrategyFactory, so its behaviour and
            // any null handling come from that factory.
            return SplittingStrategyFactory.Default.WithAutoCropping(coreStrategy);
        }

        /// <summary>
        /// Configures a processing strategy ignore sub blocks with scale factors other than 1.0. All other strategies are applied afterwards.
        /// </summary>
        /// <param name="coreStrategy">The core splitting strategy from which to create the extended strategy.</param>
        /// <returns>The created extended power strategy.</returns>
        [NotNull]
        public static ISplittingStrategy WithIgnoreScaledBlocks([NotNull] this ISplittingStrategy coreStrategy)
        {
            // The wrapper is built by the same default factory as WithAutoCropping.
            return SplittingStrategyFactory.Default.WithIgnoreScaledBlocks(coreStrategy);
        }

        /// <summary>
        /// Splits an image subset along a given dimension into several slice bounds objects.
        /// </summary>
        /// <param name="bounds">The subset bounds to split.</param>
        /// <param name="splitDimension">The dimension along which to split the subset.</param>
        /// <returns>A collection of split subset bounds objects.</returns>
        [NotNull]
        public static IEnumerable<SubsetBounds> Split([NotNull] this SubsetBounds bounds, ImageDimension splitDimension)
        {
            if (bounds == null)
                throw new ArgumentNullException("bounds");

            // When the bounds do not cover the dimension, the result is a single clone of the
            // bounds, never the caller's instance.
            if (!bounds.GetValid(splitDimension))
                return Enumerable.Repeat(bounds.Clone(), 1);

            // One slice is produced per index in the range, so the number of slices equals the
            // range size. A size of zero gives an empty sequence, and Enumerable.Range throws
            // immediately if the size is negative.
            ImageDimensionRange range = bounds.GetRange(splitDimension);
            var indices = Enumerable.Range(range.Start, range.Size);
            // The slices are built lazily through GetSlice, so the bounds are read again on each
            // enumeration. For example, Z starting at 2 with size 3 yields three clones with Z set
            // to 2, 3 and 4, each of size 1.
            return indices.Select(i => GetSlice(bounds, splitDimension, i));
        }

        /// <summary>
        /// Splits an image subset linearly along a given sequence of dimensions into a sequence of slice bound objects.
        /// </summary>
        /// <param name="bounds">The subset bounds to split.</param>
        /// <param name="splittingDimensions">The dimensions along to split the subset.</param>
        /// <returns>A collection of split subset bounds objects.</returns>
        [NotNull]
        private static IEnumerable<SubsetBounds> Split([NotNull] this SubsetBounds bounds, IEnumerable<ImageDimension> splittingDimensions)
        {
            // With no dimensions the sequence holds the caller's own instance rather than a clone,
            // unlike the single-dimension split.
            IEnumerable<SubsetBounds> result = new[] { bounds };
            foreach (ImageDimension splittingDimension in splittingDimensions)
            {
                // The loop dimension is copied into a local because each SelectMany selector runs
                // only when the result is enumerated, after the loop has ended.
                var dimension = splittingDimension;
                // A single ImageDimension argument binds to the one-dimension overload, because C#
                // prefers the normal form over the params expansion. Each step expands every
                // bounds from the previous step, so the first dimension varies slowest. For
                // example, C of size 2 then Z of size 3 gives six bounds: C0 with Z 0 to 2, then
                // C1 with Z 0 to 2.
                result = result.SelectMany(b => Split(b, dimension));
            }

            // The result is a chain of deferred SelectMany calls, so no bounds are cloned until
            // the caller enumerates it.
            return result;
        }

        /// <summary>
        /// Splits an image subset linearly along a given sequence of dimensions into a sequence of slice bound objects.
        /// </summary>
        /// <param name="bounds">The subset bounds to split.</param>
        /// <param name="splittingDimensions">The dimensions along to split the subset.</param>
        /// <returns>A collection of split subset bounds objects.</returns>
        [NotNull]
        public static IEnumerable<SubsetBounds> Split([NotNull] this SubsetBounds bounds, params ImageDimension[] splittingDimensions)
        {
            // The cast is required: without it the call would bind to this params overload again
            // and recurse without end.
            return Split(bounds, (IEnumerable<ImageDimension>)splittingDimensions);
        }
        #endregion

        #region Private members
        /// <summary>
        /// Returns an bounds instance for a given dimension and index.
        /// </summary>
        /// <param name="bounds">The original bounds.</param>
        /// <param name="imageDimension">The dimension to split along.</param>
        /// <param name="index">The index at which to put the fixed slice.</param>
        /// <returns>The new bounds instance.</returns>
        internal static SubsetBounds GetSlice(this SubsetBounds bounds, ImageDimension imageDimension, int index)
        {
            if (bounds == null)
                throw new ArgumentNullException("bounds");

            // The dimension must be valid in the bounds and the index must lie inside its range,
            // otherwise no slice is made.
            if (!bounds.GetValid(imageDimension))
                throw new ArgumentException("The bounds do no contain the specified imageDimension.", "imageDimension");

            // Range containment is checked before the clone, so an invalid index never reaches the
            // mutating setters.
            if (!bounds.GetRange(imageDimension).Contains(index))
                throw new ArgumentOutOfRangeException("index", "The bounds do not contain the specified index in the specified imageDimension.");

            // Create temporary bounds structure
            SubsetBounds result = bounds.Clone();

            // Init temporary to slice
            result.SetStart(imageDimension, index);
            // Working on a clone leaves the caller's bounds unchanged. The slice keeps every other
            // dimension and narrows this one to the single index. For example, Z starting at 2
            // with size 3 and index 3 gives Z starting at 3 with size 1.
            result.SetSize(imageDimension, 1);

            // Return slice struct
            return result;
        }

        /// <summary>
        /// Calculates the sort key for a SubsetBounds in a specific dimension.
        /// </summary>
        /// <param name="dimension">The dimension.</param>
        /// <param name="bounds">The bounds.</param>
        /// <returns>
        /// The sort key. If a null reference is supplied, the result is <see langword="long".MinValue" />.
        /// If the dimension is not valid the result is <see langword="long".MinValue + 1" />. Otherwise the result is a positive value.
        /// </returns>
        private static long GetSortKey(ImageDimension dimension, SubsetBounds bounds)
        {
            // Null bounds get the smallest possible key, so they sort before everything else.
            if (bounds == null)
                return long.MinValue;

            // Bounds that do not cover the dimension get the next smallest key. They sort after
            // nulls and before any real start, because starts fit in an int and are always greater
            // than long.MinValue + 1.
            if (!bounds.GetValid(dimension))
                return long.MinValue + 1;

            // The key is the start index in the dimension, widened to long. For example, bounds
            // starting at Z 3, Z 1, null and no Z sort as null, no Z, Z 1, Z 3.
            return bounds.GetStart(dimension);
        }

        /// <summary>
        /// Calculates the sort key for an ImageAccessor in a specific dimension.
        /// </summary>
        /// <param name="dimension">The dimension.</param>
        /// <param name="image">The image accessor.</param>
        /// <returns>
        /// The sort key. If a null reference is supplied, the result is <see langword="long".MinValue" />.
        /// If the dimension is not valid the result is <see langword="long".MinValue + 1" />. Otherwise the result is a positive value.
        /// </returns>
        private static long GetSortKey(ImageDimension dimension, ImageAccessor image)
        {
            if (image == null)
                return long.MinValue;

            // Unlike the null check on the accessor, the bounds GetBounds returns are not checked
            // for null before they are used.
            SubsetBounds bounds = image.GetBounds();
            if (!bounds.GetValid(dimension))
                return long.MinValue + 1;

            return bounds.GetStart(dimension);
        }
        #endregion
    }
}
