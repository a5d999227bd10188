using System;
using System.CodeDom;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using System.Xml.Linq;
using Zenlelio.Micro;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Graphics;
using CyriTix.View;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Win32;


namespace CyriTix
{
    /// <summary>
    /// Provides the basic functionality for dealing with an image.
    /// </summary>
    /// <remarks>
    /// <para>Such an image accessor can either be a sub set of an underlying image container or a standalone entity.</para>
    /// <para>In the first case an <see cref="ImageDocument"/> has a standard instance of this class that spans the
    /// complete space of the image and is accessible via its <see cref="ImageDocument.CoreImageAccessor"/> property.</para>
    /// <para>When processing an image the CoreImageAccessor is rendered to the view (possibly via the display settings 'DisplaySetting' object)
    /// However, at any level specific sub sets can be created by using one of the 'CreateSubAccessor' overloads.</para>
    /// <para>Such sub sets are referred to as standalone entities as their wrapped subblocks are not actually 'owned' by the container,
    /// but just referenced.</para>
    /// <para>Using standalone entities is basically useful for evaluation purposes or for image processing in which case a
    /// new standalone accessor can be created as an output for the processing and then written back to the original container's subblocks.
    /// The processing framework even has a method <see cref="Zenlelio.Micro.Processing.Processing.WriteOutputBackToContainer"/> to simplify this.</para>
    /// <para>Note that it is even possible to create a standalone entity that has no relation to any image container. This is useful to create temporary entities
    /// very easily or to create images in code that can be saved to files afterwards or put into another image container.
    /// This can be achieved via one of the 'CreateStandalongInstance' methods which then have to be manually populated with usable
    /// subblocks, see e.g. <see cref="ImageSubBlock.Initialize(PixelType,SubsetBounds)"/></para>
    /// <para>Usually it is guaranteed that the subblocks contained in a standalone accessor together always cover its whole bounds in a consistent
    /// manner. If this should not be the case because the accessor is manipulated programmatically then one has to call
    /// <see cref="PerformDefragmentation"/> in order to recreate the subblock structure.</para>
    /// <para>Image accessors can be conveniently manipulated with some overloaded + - * \ operators. Also one can use <see cref="Zenlelio.Micro.Processing.ArithmeticImage"/>.</para>
    /// </remarks>
    [DebuggerDisplay("ImageAccessor({PixelType} {localBounds} Scale: {Scale}")]
    public class ImageAccessor : IImage, IGetData, IDisposable
    {
        #region private data members

        /// <summary>
        /// For standalone data holding only.
        /// </summary>
        private ImageMetadataStore privateMetadataStore = null;

        private SubsetBounds localBounds;
        private IImageContainer container;

        private ImageSubBlock firstPixelSubBlock;
        private ImageSubBlockCollection privateSubBlocks;

        #endregion

        /// <summary>
        /// Gets the visual representation of this image accessor's area at the given display resolution.
        /// </summary>
        /// <param name="bounds">The bounds.</param>
        /// <param name="displaySetting">The display setting.</param>
        /// <param name="scale">The scale.</param>
        /// <returns>Image visual.</returns>
        public FrameworkElement GetVisual(SubsetBounds bounds, DisplaySetting displaySetting, double scale)
        {
            BitmapSource image = GetBitmapSource(bounds, displaySetting, scale);
            return new Image { Source = image };
        }

        /// <summary>
        /// Gets the thumbnail.
        /// </summary>
        /// <param name="size">The thumbnail size.</param>
        /// <param name="displaySetting">The display setting.</param>
        /// <returns>Bitmap image.</returns>
        public BitmapSource GetThumbnail(int size, DisplaySetting displaySetting)
        {
            // The settings are cloned so that selecting channels for the thumbnail does not change
            // the caller's display.
            DisplaySetting setting = displaySetting.Clone();
            ImageDimension[] preserveDimensions =
                setting.IsXTImage
                    ? new[] { ImageDimension.C, ImageDimension.M, ImageDimension.S, ImageDimension.T }
                    : new[] { ImageDimension.C, ImageDimension.M, ImageDimension.S };
            // The thumbnail is taken from the centre plane of every other dimension. Channels,
            // tiles and scenes are kept, and time is kept too for XT images.
            ImageAccessor accessor = GetCenterImageAccessor(null, preserveDimensions);

            // Ensure that the resulting accessor does contain data.
            // Might not be the case when there are no S and/or M dimensions.
            ImageSubBlockCollection subBlocks = accessor.GetSubBlocks();
            if (subBlocks.Count == 0)
            {
                subBlocks = GetSubBlocks();
                if (subBlocks != null && subBlocks.Count > 0)
                {
                    SubsetBounds bounds = subBlocks[0].Bounds.Clone();
                    if (bounds != null)
                    {
                        bounds.StartC = Bounds.StartC;
                        bounds.SizeC = Bounds.SizeC;
                    }

                    // When the centre plane is empty, the first subblock's area is used instead,
                    // widened to all channels of this accessor.
                    accessor = CreateAccessor(bounds);
                }
            }

            if (subBlocks != null && subBlocks.Count > 0)
            {
                // Now we have to adjust the channel settings according to the resulting content range.
                List<ImageSubBlock> blocks = new List<ImageSubBlock>();
                blocks.AddRange(subBlocks);

                var channels = from block in blocks group block by block.Bounds.StartC into groups select groups.Key;

                // Deselect all first and reselect the relevant ones.
                // After that assign the corresponding accessors.
                foreach (ChannelSetting channelSetting in setting.Channels)
                {
                    // Only the channels actually present in the chosen blocks are shown. Each of
                    // them is bound to the thumbnail accessor.
                    channelSetting.IsSelected = false;
                    channelSetting.IsAvailable = false;
                }

                foreach (int index in channels)
                {
                    ChannelSetting channelSetting = setting.Channels[index];
                    channelSetting.SetCurrentImageAccessor(accessor);
                    channelSetting.IsSelected = true;
                    channelSetting.IsAvailable = true;
                }
            }

            BitmapSource result = null;

            SubsetBounds sb = subBlocks.Bounds.Clone();
            if (setting.IsXTImage)
            {
                // In an XT image the time axis is drawn as the vertical axis, so T is moved into Y
                // and reduced to a single index.
                sb.StartY = sb.StartT;
                sb.SizeY = sb.SizeT;
                sb.StartT = 0;
                sb.SizeT = 1;
            }

            if (Container != null && !string.IsNullOrEmpty(Container.Metadata.Information.Document.SubType))
            {
                var plugin = ViewerPluginFactory.CreateImageViewerPlugin(accessor.Container as ImageDocument);
                if (plugin != null)
                {
                    result = plugin.GetThumbnail(accessor, size, setting);
                }
            }

            if (result == null)
            {
                if (accessor.ContainerDocument == null || !accessor.ContainerDocument.HasImagePyramid())
                {
                    // Reduce to the initial view port XY size.
                    sb.SizeX = Math.Min(100000,sb.SizeX);
                    sb.SizeY = Math.Min(100000,sb.SizeY);
                }

                // The scale fits the longer side into the thumbnail size. For example, size 256
                // and a 1024-pixel side give 0.25.
                result = accessor.GetBitmapSource(sb, setting, size / (double)Math.Max(sb.SizeX, sb.SizeY));
            }

            if (result != null)
            {
                // Freezing makes the bitmap read-only, so it can be used from other threads such
                // as the UI thread.
                result.Freeze();
            }

            return result;
        }

        /// <summary>
        /// Gets the bitmap source.
        /// </summary>
        /// <returns>Bitmap image.</returns>
        public BitmapSource GetBitmapSource()
        {
            return GetBitmapSource(null, null, 1);
        }

        /// <summary>
        /// Gets the bitmap source.
        /// </summary>
        /// <param name="bounds">The bounds.</param>
        /// <param name="displaySetting">The display settings.</param>
        /// <param name="scale">The scale.</param>
        /// <returns>Bitmap image.</returns>
        public BitmapSource GetBitmapSource(SubsetBounds bounds, DisplaySetting displaySetting, double scale)
        {
            return InternalGetBitmapSource(bounds, displaySetting, scale);
        }

        /// <summary>
        /// Gets the bitmap source.
        /// </summary>
        /// <param name="displaySetting">The display settings.</param>
        /// <param name="scale">The scale.</param>
        /// <returns>Bitmap image.</returns>
        public BitmapSource GetBitmapSource(DisplaySetting displaySetting, double scale)
        {
            return InternalGetBitmapSource(null, displaySetting, scale);
        }

        /// <summary>
        /// Actual implementation of BitmapSource store method.
        /// </summary>
        /// <param name="bounds">The bounds.</param>
        /// <param name="displaySetting">The display settings.</param>
        /// <param name="scale">The scale.</param>
        /// <returns>Bitmap image.</returns>
        private BitmapSource InternalGetBitmapSource(SubsetBounds bounds, DisplaySetting displaySetting, double scale)
        {
            if (bounds == null)
            {
                bounds = Bounds;
            }

            if (displaySetting == null)
            {
                // Without settings, the container's display settings are used, or fresh defaults
                // for a standalone accessor.
                displaySetting = Container != null ? Container.Metadata.DisplaySetting : new DisplaySetting();
            }

            return displaySetting.GetBitmapSource(this, bounds, scale);
        }


        /// <summary>
        /// Gets the graphic layers contained within the metadata.
        /// </summary>
        /// <returns>Collection of graphic layers.</returns>
        public GraphicLayerCollection GetLayers()
        {
            return GetLayers(null);
        }

        /// <summary>
        /// Gets the graphic layers contained within the metadata.
        /// </summary>
        /// <param name="match">Match to filter graphics.</param>
        /// <returns>Collection of graphic layers.</returns>
        public GraphicLayerCollection GetLayers(Predicate<GraphicLayer> match)
        {
            GraphicLayerCollection resultLayerCollection = new GraphicLayerCollection();
            IImageContainer imageContainer = Container;
            if (imageContainer != null)
            {
                ImageMetadataStore metadata = imageContainer.Metadata;
                if (metadata != null)
                {
                    // Search for the general metadata node.
                    if (container.Metadata.HasLayers)
                    {
                        foreach (GraphicLayer containerGraphicLayer in Container.Metadata.Layers)
                        {
                            if (match == null || match(containerGraphicLayer))
                            {
                                // Layers of the container itself are merged into the result, while
                                // those from nodes are only added.
                                resultLayerCollection.Merge(containerGraphicLayer);
                            }
                        }
                    }
                    
                    // Search for the additional metadata nodes which probably contain additional layers.
                    IEnumerable<ImageMetadataNode> metadataNodes = GetMetadataNodesConditionally(imageContainer.Metadata, node => node.HasLayers);
                    foreach (ImageMetadataNode metadataNode in metadataNodes)
                    {
                        foreach (GraphicLayer nodeGraphicLayer in metadataNode.Layers)
                        {
                            if (match == null || match(nodeGraphicLayer))
                            {
                                resultLayerCollection.Add(nodeGraphicLayer);
                            }
                        }
                    }
                }
            }

            return resultLayerCollection;
        }

        /// <summary>
        /// Gets the image metadata nodes.
        /// </summary>
        /// <param name="metadata">The metadata.</param>
        /// <param name="match">The match.</param>
        /// <returns>Enumerable frame metadata.</returns>
        private IEnumerable<ImageMetadataNode> GetMetadataNodesConditionally(ImageMetadataStore metadata, Predicate<ImageMetadataNode> match)
        {
            // The filter is lazy and runs again against the current bounds each time it is
            // enumerated.
            return from t in metadata.MetadataNodes where t.Bounds.IntersectsWith(Bounds) && match(t) select t;
        }

        /// <summary>
        /// Copies from another image accessor.
        /// </summary>
        /// <remarks>The number of result sub blocks and their dimensions does not have to match the original image. The implementation does best-fit matching.</remarks>
        /// <param name="sourceAccessor">The source accessor.</param>
        /// <returns>True if succeeded.</returns>
        public bool CopyPixelsFromOtherAccessor(ImageAccessor sourceAccessor)
        {
            // Step 0) Initialize the list so that it contains all bounds relevant for the transfer.
            // Also split them along all dimensions that are not XY, still skip M here for the moment.
            List<SubsetBounds> boundsList = new List<SubsetBounds>();
            SubsetBounds bounds = sourceAccessor.Bounds.Clone();
            // Tiles are not split, so each entry keeps its whole XY mosaic area.
            bounds.ValidM = false;
            foreach (ImageDimension dimension in bounds.GetContainedDimensions(false, true))
            {
                bounds.SetSize(dimension, 1);
            }

            boundsList.Add(bounds);

            foreach (ImageDimension dimension in sourceAccessor.Bounds.GetContainedDimensions(false, false))
            {
                List<SubsetBounds> newBoundsList = new List<SubsetBounds>();
                foreach (SubsetBounds boundsItem in boundsList)
                {
                    // The starting index itself is already in the list from the earlier step, so
                    // only the following indices are added. For example, Start 2 and Size 3 adds
                    // copies at 3 and 4. Each dimension multiplies the list, so 2 channels × 3
                    // time points give 6 bounds.
                    for (int i = sourceAccessor.Bounds.GetStart(dimension) + 1; 
                        i < sourceAccessor.Bounds.GetStart(dimension) + sourceAccessor.Bounds.GetSize(dimension); 
                        i++)
                    {
                        SubsetBounds newBounds = boundsItem.Clone();
                        newBounds.SetStart(dimension, i);
                        newBoundsList.Add(newBounds);
                    }
                }

                boundsList.AddRange(newBoundsList);
            }

            // Step 1) First see if the M dimensions fit together. In that case even the subblock boundaries have to match. Doesn't really matter
            // which subsub blocks are setting the pixel format though. But we need to know the proper surface...
            // Step 2) If the M dimensions don't match well then try the known subblock boundaries one by one (regardless of their scale value).
            // Step 3) If each instance delivers a value then we can copy the data. Otherwise we're fine as well, just need to
            // keep a separate bitmask to track where we already got a proper value and to exclude those from overwriting later.
            bool valid = false;
            foreach (SubsetBounds boundsItem in boundsList)
            {
                ImageSubBlockCollection effectiveSourceSubBlocks = sourceAccessor.GetSubBlocks(boundsItem);

                // The buffer uses the source's own pixel type where known, so no conversion
                // happens between the two copies.
                PixelType pixelType = PixelType;
                if (effectiveSourceSubBlocks.Count > 0)
                {
                    pixelType = effectiveSourceSubBlocks[0].PixelType;
                }

                int stride = PixelHelper.GetBytesPerPixel(pixelType) * boundsItem.SizeX;
                var rect = new Int32Rect(0, 0, boundsItem.SizeX, boundsItem.SizeY);
                // The multiplication is done in long. A plane larger than int.MaxValue bytes
                // cannot be handled by the unmanaged buffer and is rejected.
                long allocationSize = (long)rect.Height * stride;
                if (allocationSize > int.MaxValue)
                {
                    throw new ArgumentException(@"Buffer size exceeds limit");
                }

                using (GlobalUnmanagedMemory memory = new GlobalUnmanagedMemory((int)allocationSize))
                {
                    IntPtr buffer = memory.GetPtr();
                    
                    // Copy the source items into one buffer first.
                    sourceAccessor.CopyPixelsToBuffer(boundsItem, Int32Rect.Empty, buffer, (int)allocationSize, stride, pixelType, rect, Int32Rect.Empty, null, BoundsOrigin.Absolute);

                    // Copy it from the unmanaged buffer to the own holding buffer.
                    this.CopyPixelsFromBuffer(boundsItem, Int32Rect.Empty, buffer, (int)allocationSize, stride, pixelType, rect, Int32Rect.Empty, BoundsOrigin.Absolute);
                }
                
                // The result becomes true for any non-empty list, whether or not the two copies
                // found pixels.
                valid = true;
            }

            return valid;
        }

        /// <summary>
        /// Copies the pixels to an array buffer.
        /// </summary>
        /// <param name="pixels">The destination buffer.</param>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <returns>True if successful.</returns>
        public bool CopyPixelsToArray(Array pixels, PixelType pixelType)
        {
            int stride = PixelHelper.GetBytesPerPixel(pixelType) * Bounds.SizeX;
            Int32Rect clipRect = new Int32Rect(0, 0, Bounds.SizeX, Bounds.SizeY);
            bool valid = CopyPixelsToArray(Bounds, Int32Rect.Empty, pixels, stride, 0, pixelType, clipRect, Int32Rect.Empty, null, BoundsOrigin.Absolute);
            return valid;
        }

        /// <summary>
        /// Copies the pixels from an array buffer.
        /// </summary>
        /// <param name="pixels">The source buffer.</param>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <returns>True if successful.</returns>
        public bool CopyPixelsFromArray(Array pixels, PixelType pixelType)
        {
            int stride = PixelHelper.GetBytesPerPixel(pixelType) * Bounds.SizeX;
            Int32Rect clipRect = new Int32Rect(0, 0, Bounds.SizeX, Bounds.SizeY);
            bool valid = CopyPixelsFromArray(Bounds, Int32Rect.Empty, pixels, stride, 0, pixelType, clipRect, Int32Rect.Empty, BoundsOrigin.Absolute);
            return valid;
        }

        /// <summary>
        /// Copies the pixels to an array buffer.
        /// </summary>
        /// <param name="bounds">Subset bounds of input.</param>
        /// <param name="sourceClipRect">Clipping rectangle of the source.</param>
        /// <param name="pixels">The destination buffer.</param>
        /// <param name="stride">The stride for the destination buffer.</param>
        /// <param name="offset">The destination buffer offset.</param>
        /// <param name="pixelType">The destination buffer image type.</param>
        /// <param name="rect">The destination rectangle defining region and scaling.</param>
        /// <param name="clipRect">The destination clipping rectangle.</param>
        /// <param name="dataMapping">The mapping of the original values to the normalized values.</param>
        /// <param name="origin">Origin of the bounds argument.</param>
        /// <returns>True if successful.</returns>
        public bool CopyPixelsToArray(SubsetBounds bounds, Int32Rect sourceClipRect, Array pixels, int stride, int offset, PixelType pixelType, Int32Rect rect, Int32Rect clipRect, DataMapping dataMapping, BoundsOrigin origin)
        {
            return this.CopyPixelsToArray(bounds, sourceClipRect, pixels, stride, offset, pixelType, rect, clipRect, dataMapping, origin, CancellationToken.None);
        }

        /// <summary>
        /// Copies the pixels to an array buffer; bounds are absolute, no data mapping.
        /// </summary>
        public bool CopyPixelsToArray(SubsetBounds bounds, Int32Rect sourceClipRect, Array pixels, int stride, int offset, PixelType pixelType, Int32Rect rect, Int32Rect clipRect)
        {
            return this.CopyPixelsToArray(bounds, sourceClipRect, pixels, stride, offset, pixelType, rect, clipRect, null, BoundsOrigin.Absolute);
        }

        /// <summary>
        /// Copies the pixels to an array buffer; bounds are absolute.
        /// </summary>
        public bool CopyPixelsToArray(SubsetBounds bounds, Int32Rect sourceClipRect, Array pixels, int stride, int offset, PixelType pixelType, Int32Rect rect, Int32Rect clipRect, DataMapping dataMapping)
        {
            return this.CopyPixelsToArray(bounds, sourceClipRect, pixels, stride, offset, pixelType, rect, clipRect, dataMapping, BoundsOrigin.Absolute);
        }

        /// <summary>
        /// Copies the pixels from an array buffer; bounds are absolute.
        /// </summary>
        public bool CopyPixelsFromArray(SubsetBounds bounds, Int32Rect sourceClipRect, Array pixels, int stride, int offset, PixelType pixelType, Int32Rect rect, Int32Rect clipRect)
        {
            return this.CopyPixelsFromArray(bounds, sourceClipRect, pixels, stride, offset, pixelType, rect, clipRect, BoundsOrigin.Absolute);
        }

        /// <summary>
        /// Copies the pixels to an array buffer.
        /// </summary>
        /// <param name="bounds">Subset bounds of input.</param>
        /// <param name="sourceClipRect">Clipping rectangle of the source.</param>
        /// <param name="pixels">The destination buffer.</param>
        /// <param name="stride">The stride for the destination buffer.</param>
        /// <param name="offset">The destination buffer offset.</param>
        /// <param name="pixelType">The destination buffer image type.</param>
        /// <param name="rect">The destination rectangle defining region and scaling.</param>
        /// <param name="clipRect">The destination clipping rectangle.</param>
        /// <param name="dataMapping">The mapping of the original values to the normalized values.</param>
        /// <param name="origin">Origin of the bounds argument.</param>
        /// <param name="cancel">Cancellation token.</param>
        /// <returns>True if successful.</returns>
        public bool CopyPixelsToArray(SubsetBounds bounds, Int32Rect sourceClipRect, Array pixels, int stride, int offset, PixelType pixelType, Int32Rect rect, Int32Rect clipRect, DataMapping dataMapping, BoundsOrigin origin, CancellationToken cancel)
        {
            bool valid = false;
            // The array is pinned for the whole copy, and the copy writes at the given byte offset
            // inside it.
            ArrayHelper.DoPinnedOperation(pixels, offset, (parameter, buffer, bufferSize) => valid = this.InternalCopyPixelsToBuffer(bounds, sourceClipRect, buffer, bufferSize, stride, pixelType, rect, clipRect, dataMapping, origin, false, cancel), null);
            return valid;
        }

        /// <summary>
        /// Copies the pixels to a buffer.
        /// </summary>
        /// <param name="bounds">Subset bounds of input.</param>
        /// <param name="sourceClipRect">Clipping rectangle of the source.</param>
        /// <param name="buffer">The destination buffer. Must be pinned externally.</param>
        /// <param name="bufferSize">Size of the buffer.</param>
        /// <param name="stride">The stride for the destination buffer.</param>
        /// <param name="pixelType">The destination buffer image type.</param>
        /// <param name="rect">The destination rectangle defining region and scaling.</param>
        /// <param name="clipRect">The destination clipping rectangle.</param>
        /// <param name="dataMapping">The mapping of the original values to the normalized values.</param>
        /// <param name="origin">Origin of the bounds argument.</param>
        /// <returns>True if successful.</returns>
        public virtual bool CopyPixelsToBuffer(SubsetBounds bounds, Int32Rect sourceClipRect, IntPtr buffer, int bufferSize, int stride, PixelType pixelType, Int32Rect rect, Int32Rect clipRect, DataMapping dataMapping, BoundsOrigin origin)
        {
            return this.InternalCopyPixelsToBuffer(bounds, sourceClipRect, buffer, bufferSize, stride, pixelType, rect, clipRect, dataMapping, origin, false, CancellationToken.None);
        }

        /// <summary>
        /// Copies the pixels from an array buffer.
        /// </summary>
        /// <param name="bounds">Subset bounds of input.</param>
        /// <param name="sourceClipRect">Clipping rectangle of the source.</param>
        /// <param name="pixels">The source buffer.</param>
        /// <param name="stride">The stride.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="pixelType">The image type.</param>
        /// <param name="rect">The rectangle defining region and scaling.</param>
        /// <param name="clipRect">The clipping rectangle.</param>
        /// <param name="origin">Origin of the bounds argument.</param>
        /// <returns>True if successful.</returns>
        public bool CopyPixelsFromArray(SubsetBounds bounds, Int32Rect sourceClipRect, Array pixels, int stride, int offset, PixelType pixelType, Int32Rect rect, Int32Rect clipRect, BoundsOrigin origin)
        {
            return this.CopyPixelsFromArray(bounds, sourceClipRect, pixels, stride, offset, pixelType, rect, clipRect, origin, CancellationToken.None);
        }

        /// <summary>
        /// Copies the pixels from an array buffer.
        /// </summary>
        /// <param name="bounds">Subset bounds of input.</param>
        /// <param name="sourceClipRect">Clipping rectangle of the source.</param>
        /// <param name="pixels">The source buffer.</param>
        /// <param name="stride">The stride.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="pixelType">The image type.</param>
        /// <param name="rect">The rectangle defining region and scaling.</param>
        /// <param name="clipRect">The clipping rectangle.</param>
        /// <param name="origin">Origin of the bounds argument.</param>
        /// <param name="cancel">Cancellation token.</param>
        /// <returns>True if successful.</returns>
        public bool CopyPixelsFromArray(SubsetBounds bounds, Int32Rect sourceClipRect, Array pixels, int stride, int offset, PixelType pixelType, Int32Rect rect, Int32Rect clipRect, BoundsOrigin origin, CancellationToken cancel)
        {
            bool valid = false;
            ArrayHelper.DoPinnedOperation(pixels, offset, (parameter, buffer, bufferSize) => valid = this.CopyPixelsFromBuffer(bounds, sourceClipRect, buffer, bufferSize, stride, pixelType, rect, clipRect, origin, cancel), null);
            return valid;
        }

        /// <summary>
        /// Copies the pixels from a buffer.
        /// </summary>
        /// <param name="bounds">Subset bounds of input.</param>
        /// <param name="sourceClipRect">Clipping rectangle of the source.</param>
        /// <param name="buffer">The source buffer. Must be pinned externally.</param>
        /// <param name="bufferSize">Size of the buffer.</param>
        /// <param name="stride">The stride for the destination buffer.</param>
        /// <param name="pixelType">The destination buffer image type.</param>
        /// <param name="rect">The destination rectangle defining region and scaling.</param>
        /// <param name="clipRect">The destination clipping rectangle.</param>
        /// <param name="origin">Origin of the bounds argument.</param>
        /// <returns>True if successful.</returns>
        public virtual bool CopyPixelsFromBuffer(SubsetBounds bounds, Int32Rect sourceClipRect, IntPtr buffer, int bufferSize, int stride, PixelType pixelType, Int32Rect rect, Int32Rect clipRect, BoundsOrigin origin)
        {
            return this.CopyPixelsFromBuffer(bounds, sourceClipRect, buffer, bufferSize, stride, pixelType, rect, clipRect, origin, CancellationToken.None);
        }

        /// <summary>
        /// Copies the pixels from a buffer.
        /// </summary>
        /// <param name="bounds">Subset bounds of input.</param>
        /// <param name="sourceClipRect">Clipping rectangle of the source.</param>
        /// <param name="buffer">The source buffer. Must be pinned externally.</param>
        /// <param name="bufferSize">Size of the buffer.</param>
        /// <param name="stride">The stride for the destination buffer.</param>
        /// <param name="pixelType">The destination buffer image type.</param>
        /// <param name="rect">The destination rectangle defining region and scaling.</param>
        /// <param name="clipRect">The destination clipping rectangle.</param>
        /// <param name="origin">Origin of the bounds argument.</param>
        /// <param name="cancel">Cancellation token.</param>
        /// <returns>True if successful.</returns>
        public virtual bool CopyPixelsFromBuffer(SubsetBounds bounds, Int32Rect sourceClipRect, IntPtr buffer, int bufferSize, int stride, PixelType pixelType, Int32Rect rect, Int32Rect clipRect, BoundsOrigin origin, CancellationToken cancel)
        {
            if (cancel.IsCancellationRequested)
            {
                return false;
            }

            int getCount = 0;

            // Step 1: Collect all affected sub blocks and sort the result by scale value.
            ImageSubBlockCollection effectiveCenterSubBlocks = GetEffectiveCenterSubBlocks(ref bounds, origin, 1);

            if (effectiveCenterSubBlocks == null)
            {
                return false;
            }

            if (rect.IsEmpty)
            {
                // An empty destination rectangle means the full local XY size at scale 1, and an
                // empty clip means no clipping beyond that rectangle.
                rect = new Int32Rect(0, 0, localBounds.SizeX, localBounds.SizeY);
            }

            if (clipRect.IsEmpty)
            {
                clipRect = rect;
            }

            int count = effectiveCenterSubBlocks.Count;
            for (int i = 0; i < count; i++)
            {
                if (cancel.IsCancellationRequested)
                {
                    break;
                }

                ImageSubBlock block = effectiveCenterSubBlocks[i];
                if (block != null)
                {
                    // The bounds were already converted to absolute coordinates by the lookup
                    // above, so each block is told they are absolute.
                    bool valid = block.CopyPixelsFromBuffer(bounds, Int32Rect.Empty, buffer, bufferSize, stride, pixelType, rect, clipRect, BoundsOrigin.Absolute, cancel);
                    if (valid && !cancel.IsCancellationRequested)
                    {
                        getCount++;
                    }
                }
            }

            return getCount > 0;
        }

        /// <summary>
        /// Copies the pixels to a buffer.
        /// </summary>
        /// <param name="bounds">Subset bounds of input.</param>
        /// <param name="sourceClipRect">Clipping rectangle of the source.</param>
        /// <param name="buffer">The destination buffer. Must be pinned externally.</param>
        /// <param name="bufferSize">Size of the buffer.</param>
        /// <param name="stride">The stride for the destination buffer.</param>
        /// <param name="pixelType">The destination buffer image type.</param>
        /// <param name="rect">The destination rectangle defining region and scaling.</param>
        /// <param name="clipRect">The destination clipping rectangle.</param>
        /// <param name="dataMapping">The mapping of the original values to the normalized values.</param>
        /// <param name="origin">Origin of the bounds argument.</param>
        /// <param name="includeLowerScales">Include all sub blocks with a lower scale than the minimum.</param>
        /// <param name="cancel">Cancellation token.</param>
        /// <returns>True if successful.</returns>
        internal bool InternalCopyPixelsToBuffer(SubsetBounds bounds, Int32Rect sourceClipRect, IntPtr buffer, int bufferSize, int stride, PixelType pixelType, Int32Rect rect, Int32Rect clipRect, DataMapping dataMapping, BoundsOrigin origin, bool includeLowerScales, CancellationToken cancel)
        {
            if (cancel.IsCancellationRequested)
            {
                return false;
            }

            int getCount = 0;

            if (rect.IsEmpty)
            {
                rect = new Int32Rect(0, 0, localBounds.SizeX, localBounds.SizeY);
            }

            if (clipRect.IsEmpty)
            {
                clipRect = rect;
            }

            if (bounds == null)
            {
                bounds = localBounds;
            }

            //split the image into supscales and fill one after the other
            //not compositing but each time overwriting
            for (int subsampling = bounds.StartS; subsampling < bounds.StartS + bounds.SizeS; subsampling++)
            {
                if (cancel.IsCancellationRequested)
                {
                    break;
                }

                // The scale factor follows the tighter axis. For example, 1000×500 source pixels
                // into a 250×250 rectangle gives min(0.25, 0.5) = 0.25.
                double widthFactor = (double)rect.Width / bounds.SizeX;
                double heightFactor = (double)rect.Height / bounds.SizeY;
                double factor = Math.Min(widthFactor, heightFactor);
                SubsetBounds boundsCopy = bounds.Clone();
                // The scene loop passes one scene at a time, so the block lookup sees SizeS = 1.
                boundsCopy.StartS = subsampling;
                boundsCopy.SizeS = 1;

                ImageSubBlockCollection effectiveCenterSubBlocks = InternalGetEffectiveCenterSubBlocks(ref boundsCopy, origin, factor, includeLowerScales);
                if (effectiveCenterSubBlocks != null)
                {
                    int count = effectiveCenterSubBlocks.Count;

                    if (count >= 1)
                    {
                        for (int i = 0; i < count; i++)
                        {
                            if (cancel.IsCancellationRequested)
                            {
                                break;
                            }

                            ImageSubBlock block = effectiveCenterSubBlocks[i];
                            if (block != null)
                            {
                                bool valid = block.CopyPixelsToBuffer(boundsCopy, sourceClipRect, buffer, bufferSize, stride, pixelType, rect, clipRect, dataMapping, BoundsOrigin.Absolute, cancel);
                                if (valid && !cancel.IsCancellationRequested)
                                {
                                    getCount++;
                                }
                            }
                        }
                    }
                }
            }
            return getCount > 0;
        }

        /// <summary>
        /// Gets the metadata nodes.
        /// </summary>
        /// <value>Metadata nodes.</value>
        public ImageMetadataNodeCollection MetadataNodes
        {
            get
            {
                return GetMetadataNodes(null);
            }
        }

        /// <summary>
        /// Gets the metadata.
        /// </summary>
        /// <value>The metadata.</value>
        public ImageMetadataStore Metadata
        {
            get
            {
                if (Container != null)
                {
                    return Container.Metadata;
                }

                // A standalone accessor creates its own metadata once and keeps it until disposal.
                return privateMetadataStore ?? (privateMetadataStore = new ImageMetadataStore());
            }
        }

        /// <summary>
        /// Gets the scale value.
        /// </summary>
        /// <value>True if valid.</value>
        public double Scale
        {
            get
            {
                var block = FirstPixelSubBlock;
                if (block != null)
                {
                    return block.Scale;
                }

                // NaN marks an accessor without any subblock.
                return double.NaN;
            }
        }

        /// <summary>
        /// Gets information on the count of bits per channel within a pixel.
        /// </summary>
        /// <value>Bit count. Zero if not available.</value>
        public int ComponentBitCount
        {
            get
            {
                if (Metadata.Information.Image.Dimensions.Channels.Count < 1)
                {
                    return 0;
                }

                return Metadata.Information.Image.Dimensions.Channels[0].ComponentBitCount;
            }
        }

        /// <summary>
        /// Gets the number of bits per pixel that are valid for measurement.
        /// Hence this specifies the number of bits that contain actual data.
        /// For example, if the count of the valid bits is 4, then the value of each pixel
        /// is in the range from 0 to (2^4)-1.
        /// </summary>
        /// <value>Positive integer value.</value>
        [Obsolete("To be removed")]
        public int ValidBitsPerPixel
        {
            get
            {
                var block = FirstPixelSubBlock;
                if (block != null)
                {
                    return PixelHelper.GetBitsPerPixel(block.PixelType);
                }

                return PixelHelper.GetBitsPerPixel(PixelType.Gray8);
            }
        }

        /// <summary>
        /// Gets the focus position.
        /// </summary>
        /// <value>Z position.</value>
        public double FocusPosition
        {
            get
            {
                // Case a: Based on the dimension metadata.
                DimensionsZMetadata dimensionZMetadata = this.Metadata.Information.Image.Dimensions.Z;
                if (dimensionZMetadata.HasValidData)
                {
                    // Dimension metadata takes precedence over subblock values. The position is
                    // taken at the first Z index of the bounds.
                    return dimensionZMetadata.GetRelativePosition(Bounds.StartZ);
                }

                // Case b: Based on the first pixel subblock.
                var block = FirstPixelSubBlock;
                if (block != null)
                {
                    block.BeginImageMetadataAccess();
                    return block.Metadata.FocusPosition;
                }

                return double.NaN;
            }
        }

        /// <summary>
        /// Gets the working distance.
        /// </summary>
        /// <value>Working distance.</value>
        public double WorkingDistance
        {
            get
            {
                var block = FirstPixelSubBlock;
                if (block != null)
                {
                    block.BeginImageMetadataAccess();
                    return block.Metadata.WorkingDistance;
                }

                return double.NaN;
            }
        }

        /// <summary>
        /// Gets the X position of the stage.
        /// </summary>
        /// <value>Stage x position.</value>
        public double StageXPosition
        {
            get
            {
                var block = FirstPixelSubBlock;
                if (block != null)
                {
                    block.BeginImageMetadataAccess();
                    return block.Metadata.StageXPosition;
                }

                return double.NaN;
            }
        }

        /// <summary>
        /// Gets the Y position of the stage.
        /// </summary>
        /// <value>Stage y position.</value>
        public double StageYPosition
        {
            get
            {
                var block = FirstPixelSubBlock;
                if (block != null)
                {
                    block.BeginImageMetadataAccess();
                    return block.Metadata.StageYPosition;
                }

                return double.NaN;
            }
        }

        /// <summary>
        /// Gets a formatted string for the stage position.
        /// </summary>
        /// <value>Formatted string.</value>
        public string StagePositionInfo
        {
            get
            {
                double xPos = this.StageXPosition;
                double yPos = this.StageYPosition;

                if (double.IsNaN(xPos) || double.IsNaN(yPos))
                {
                    // The position is only formatted when both axes are known.
                    return string.Empty;
                }

                var xPosUnitItem = DistanceUnitItem.FromMicrometers(xPos);
                var yPosUnitItem = DistanceUnitItem.FromMicrometers(yPos);

                var x = xPosUnitItem.FormattedValue;
                var y = yPosUnitItem.FormattedValue;

                return "X: " + x + ", Y: " + y;
            }
        }

        /// <summary>
        /// Gets the acquisition date/time stamp.
        /// </summary>
        /// <value>The acquisition time.</value>
        public DateTime AcquisitionTime
        {
            get
            {
                // Case a: Based on the dimension metadata.
                DimensionsTMetadata dimensionTMetadata = this.Metadata.Information.Image.Dimensions.T;
                if (dimensionTMetadata.HasValidData)
                {
                    // The acquisition time is taken at the first time index of the bounds.
                    return dimensionTMetadata.GetDateTime(Bounds.StartT);
                }

                // Case b: Based on the first pixel subblock.
                var block = FirstPixelSubBlock;
                if (block != null)
                {
                    block.BeginImageMetadataAccess();
                    return block.Metadata.AcquisitionTime;
                }

                // DateTime.MinValue stands for an unknown acquisition time throughout this class.
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Gets the formatted string.
        /// </summary>
        /// <param name="obj">The formatting object.</param>
        /// <param name="formatType">Type of the format.</param>
        /// <param name="format">The format.</param>
        /// <returns>Formatted string.</returns>
        public static string GetFormatedString(object obj, string formatType, string format)
        {
            if (obj == null)
            {
                return string.Empty;
            }

            if (string.IsNullOrEmpty(format) || string.IsNullOrEmpty(formatType))
            {
                // Without both a type and a format, the value is simply printed as-is.
                format = "{0}";
            }

            if (obj is object[])
            {
                return ImageAccessor.GetStringFromObjectArray((object[])obj, formatType, format);
            }

            string result;
            try
            {
                result = ImageAccessor.GetStringFormatObject(obj, formatType, format);
            }
            catch (FormatException)
            {
                // If the requested format does not fit the value, the value is printed with its
                // default text rather than failing.
                result = string.Format(CultureInfo.CurrentCulture, "{0}", obj);
            }

            return result;
        }

        /// <summary>
        /// Gets the string from object array.
        /// </summary>
        /// <param name="objectArray">The object array.</param>
        /// <param name="formatType">The format type.</param>
        /// <param name="format">The format.</param>
        /// <returns>Formatted string.</returns>
        public static string GetStringFromObjectArray(object[] objectArray, string formatType, string format)
        {
            string result = string.Empty;
            string formattedString = string.Empty;
            bool firstItem = true;
            int count = 0;
            foreach (object item in objectArray)
            {
                if (firstItem)
                {
                    // The first element must be the format string. Any other type makes this cast
                    // throw.
                    result = (string)item;
                    firstItem = false;
                    count++;
                    continue;
                }

                if (item is object[])
                {
                    formattedString = ImageAccessor.GetStringFromObjectArray((object[])item, formatType, format);
                }
                else
                {
                    try
                    {
                        formattedString = ImageAccessor.GetStringFormatObject(item, formatType, format);
                    }
                    catch (FormatException)
                    {
                        formattedString = string.Format(CultureInfo.CurrentCulture, "{0}", item);
                    }
                }

                // Each later item replaces the placeholder with its own index. For example, with
                // the array {"{1} - {2}", a, b}, a replaces "{1}" and b replaces "{2}".
                result = result.Replace("{" + count + "}", formattedString);
                count++;
            }

            return result;
        }

        /// <summary>
        /// Gets the string format object.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="valueType">Type of the value.</param>
        /// <param name="format">The format.</param>
        /// <returns>Formatted string.</returns>
        public static string GetStringFormatObject(object value, string valueType, string format)
        {
            switch (valueType)
            {
                case "TimeSpan":
                    if (value is TimeSpan)
                    {
                        if (format == "msec")
                        {
                            // "msec" bypasses formatting and returns the total milliseconds as a
                            // plain number.
                            return ((TimeSpan)value).TotalMilliseconds.ToString();
                        }

                        format = AdjustTimeSpanFormat((TimeSpan)value, format);
                        format = "{0:" + format + "}";
                        return string.Format(CultureInfo.CurrentCulture, format, value);
                    }

                    format = "{0}";
                    break;

                case "Distance":
                    if (value is double)
                    {
                        if (double.IsNaN((double)value))
                        {
                            return string.Empty;
                        }
                        else
                        {
                            if (format == null || format == "{0}")
                            {
                                // A missing or default format means the value is shown in
                                // micrometers. The input is expected to be in micrometers already.
                                format = "um";
                            }

                            return DistanceUnitItem.FromMicrometers((double)value).GetFormattedValue(format, null, CultureInfo.CurrentCulture).Text;
                        }
                    }

                    format = "{0}";
                    break;

                case "Temperature":
                    if (value is double)
                    {
                        if (double.IsNaN((double)value))
                        {
                            return string.Empty;
                        }
                        else
                        {
                            if (format == "Farenheit")
                            {
                                // The stored value is Celsius. For example, 20 °C gives 1.8 × 20 +
                                // 32 = 68 °F.
                                double result = (1.8 * (double)value) + 32;
                                return result.ToString() + " °F";
                            }
                            else
                            {
                                return value.ToString() + " °C";
                            }
                        }
                    }

                    format = "{0}";
                    break;

                case "Color":
                    if (value is System.Drawing.Color || value is System.Windows.Media.Color)
                    {
                        string colorName = value.ToString();
                        // A colour that matches a known HTML name is shown by that name. Otherwise
                        // its ToString text is kept.
                        var colorFromHtml = System.Drawing.ColorTranslator.FromHtml(colorName);
                        if (!string.IsNullOrEmpty(colorFromHtml.Name))
                        {
                            colorName = colorFromHtml.Name;
                        }

                        return colorName;
                    }

                    format = "{0}";
                    break;

                default:
                    if (value is DateTime)
                    {
                        var dateTime = (DateTime)value;
                        // A date of DateTime.MinValue carries only a time of day, so only that
                        // part is formatted.
                        if (dateTime.Date == DateTime.MinValue)
                        {
                            return string.Format(CultureInfo.CurrentCulture, format, ((DateTime)value).TimeOfDay);
                        }
                        else
                        {
                            return string.Format(CultureInfo.CurrentCulture, format, value);
                        }
                    }

                    if (value is TimeSpan)
                    {
                        format = AdjustTimeSpanFormat((TimeSpan)value, format);
                        format = "{0:" + format + "}";
                        return string.Format(CultureInfo.CurrentCulture, format, value);
                    }

                    if (value is double && double.IsNaN((double)value))
                    {
                        // NaN doubles are shown as empty text instead of "NaN".
                        value = string.Empty;
                    }

                    break;
            }

            // All unmatched cases, including the value types that reset the format to "{0}", end
            // here with plain composite formatting.
            return string.Format(format, value);
        }

        /// <summary>
        /// Adjusts the time span format to the given time span by omitting leading zero parts.
        /// </summary>
        /// <param name="timeSpan">The time span.</param>
        /// <param name="format">The format.</param>
        /// <returns>Adjusted format.</returns>
        public static string AdjustTimeSpanFormat(TimeSpan timeSpan, string format)
        {
            if (format == "{0}")
            {
                // "{0}" means no explicit format. The full days-to-milliseconds layout is used,
                // and leading zero parts are then removed below.
                format = "d\\:hh\\:mm\\:ss\\.fff";
            }

            // Leading parts that are zero are dropped together with their separator. For example,
            // 0 days, 0 hours, 5 minutes and 3 seconds becomes "mm\:ss\.fff".
            if (format.Contains("d") && timeSpan.Days == 0)
            {
                format = format.Replace("d\\:", string.Empty);
            }

            if (format.Contains("hh") && timeSpan.Hours == 0)
            {
                format = format.Replace("hh\\:", string.Empty);
            }

            if (format.Contains("mm") && timeSpan.Minutes == 0)
            {
                format = format.Replace("mm\\:", string.Empty);
            }

            // When there are no whole seconds, extra fraction digits are added so that small spans
            // stay visible. Below 10 ms one more "f" is added, and below 1 ms two more.
            if (timeSpan.Seconds == 0)
            {
                if (timeSpan.Milliseconds < 1)
                {
                    format = format + "f";
                }

                if (timeSpan.Milliseconds < 10)
                {
                    format = format + "f";
                }
            }

            // Add an explicit sign for negative time spans.
            if (timeSpan.Ticks < 0)
            {
                // The custom TimeSpan format never prints a sign, so a literal minus is prepended
                // for negative spans.
                format = "\\-" + format;
            }

            return format;
        }

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <param name="path">Path to the data to retrieve.</param>
        /// <returns>Retrieved item.</returns>
        public object GetData(string path)
        {
            var sw = Stopwatch.StartNew();

            object result = null;

            switch (path)
            {
                case "ValidBitsPerPixel":
                case "CameraImageValidBitsPerPixel":
                    // The obsolete bit-count paths always return a fixed placeholder, without
                    // touching the image.
                    return "----";

                case "LastWriteTime":
                    {
                        // For a document without a file, the newest write time among its subblocks
                        // is used. If there is neither a file nor any subblock, the current time
                        // is used.
                        var time = DateTime.Now;
                        var doc = Container as ImageDocument;
                        if (doc != null)
                        {
                            if (doc.FileInfo != null)
                            {
                                time = doc.FileInfo.LastWriteTime;
                            }
                            else
                            {
                                if (doc.SubBlocks.Count > 0)
                                {
                                    var max = DateTime.MinValue;
                                    foreach (var subBlock in doc.SubBlocks)
                                    {
                                        if (max < subBlock.LastWriteAccessTime)
                                        {
                                            max = subBlock.LastWriteAccessTime;
                                        }
                                    }

                                    time = max;
                                }
                            }
                        }

                        return time.ToString(CultureInfo.CurrentCulture);
                    }

                case "MultiChannelName":
                case "MultiChannelIndex":
                case "Image.Channels.Name":
                    {
                        // Special handling for a few entries.
                        var stringBuilder = new StringBuilder();
                        var settings = Metadata.DisplaySetting;
                        int startChannels, endChannels;

                        if (Bounds.ValidC)
                        {
                            startChannels = Bounds.StartC;
                            // The channel range is clamped to the display settings, so a bounds
                            // size larger than the settings list cannot index past it.
                            startChannels = Math.Min(startChannels, settings.Channels.Count);
                            endChannels = startChannels + Bounds.SizeC;
                            endChannels = Math.Min(endChannels, settings.Channels.Count);
                        }
                        else
                        {
                            startChannels = 0;
                            endChannels = settings.Channels.Count;
                        }

                        for (int i = startChannels; i < endChannels; i++)
                        {
                            var setting = settings.Channels[i];
                            if (setting.IsSelected)
                            {
                                if (stringBuilder.Length > 0)
                                {
                                    stringBuilder.Append(", ");
                                }

                                if (path == "MultiChannelName" || path == "Image.Channels.Name")
                                {
                                    stringBuilder.AppendFormat("{0}", setting.Name);
                                }
                                else if (path == "MultiChannelIndex")
                                {
                                    stringBuilder.AppendFormat("{0}", i + 1);
                                }
                            }
                        }

                        result = stringBuilder.ToString();
                        break;
                    }

                case "MultiChannelExposureTime":
                    {
                        // "Channels[]" asks for all channels. The raw strings are then converted
                        // into TimeSpans or ranges of them.
                        path = "Metadata/Information/Image/Dimensions/Channels[]/ExposureTimeString";
                        var data = DataSourceAccessor.GetDataRecursively(this, path);
                        result = ImageAccessor.GetExposureTimeAsTimeSpanArray(data);
                        break;
                    }

                case "ExposureTime":
                case "CameraExposureTimeValue":
                    {
                        path = "Metadata/Information/Image/Dimensions/Channels[current]/ExposureTimeString";
                        // "[current]" is replaced by the indices of the selected channels before
                        // the lookup.
                        path = this.ResolveDimensionPath(path);
                        var data = DataSourceAccessor.GetDataRecursively(this, path);
                        result = ImageAccessor.GetExposureTimeAsTimeSpanArray(data);
                        break;
                    }

                case "FocusPosition":
                case "AcquisitionTime":
                case "CameraImageAcquisitionTime":
                    {
                        // These names are redirected to the per-subblock lookup, which reports one
                        // value per selected channel.
                        path = "ImageSubBlockMetadata/" + path;
                        break;
                    }
            }

            // Ignore all checks when we have a valid result already.
            if (result == null)
            {
                // A path with a cursor is resolved against the current bounds before any of the
                // lookups below.
                if (path.Contains("[current]") || path.Contains("(current)"))
                {
                    path = this.ResolveDimensionPath(path);
                }
            }

            // We expect some paths without cursor specifier. Correct them to include cursors.
            if (result == null && path.StartsWith("ImageRelativeTime"))
            {
                path = "ImageSubBlockMetadata/" + path;
            }
            else if (result == null && path.StartsWith("ImageRelFocusPosition"))
            {
                path = "ImageSubBlockMetadata/" + path;
            }

            // The lookups are tried in this order: subblock metadata, event information, this
            // object, the intersecting metadata nodes, and finally the whole metadata store. The
            // first non-null result wins.
            if (result == null && path.StartsWith("ImageSubBlockMetadata/"))
            {
                result = GetImageSubBlockMetadata(path);
            }

            if (result == null && path.StartsWith("EventInformation/"))
            {
                result = GetEventInformationDetail(path);
            }

            if (result == null)
            {
                result = DataSourceAccessor.GetDataRecursively(this, path);
            }

            // Case 3: Look into the metadata nodes.
            if (result == null)
            {
                foreach (var item in MetadataNodes)
                {
                    result = DataSourceAccessor.GetDataRecursively(item, path);
                    if (result != null)
                    {
                        break;
                    }
                }
            }

            // Case 4: Look into the metadata.
            if (result == null)
            {
                result = DataSourceAccessor.GetDataRecursively(this.Metadata, path);
            }

            sw.Stop();

            return result;
        }

        /// <summary>
        /// Gets the image metadata nodes.
        /// </summary>
        /// <returns>Enumerable of frame metadata.</returns>
        public ImageMetadataNodeCollection GetMetadataNodes()
        {
            return InternalGetMetadataNodes(Bounds);
        }

        /// <summary>
        /// Gets the image metadata nodes.
        /// </summary>
        /// <param name="bounds">Bounds to filter with.</param>
        /// <returns>Enumerable of frame metadata.</returns>
        public ImageMetadataNodeCollection GetMetadataNodes(SubsetBounds bounds)
        {
            return InternalGetMetadataNodes(bounds);
        }

        /// <summary>
        /// Gets the image subblock metadata.
        /// </summary>
        /// <param name="path">Node representing the data needed.</param>
        /// <returns>Image subblock metadata value.</returns>
        public object GetImageSubBlockMetadata(string path)
        {
            if (!path.StartsWith("ImageSubBlockMetadata"))
            {
                return null;
            }

            bool differentValues = false;
            
            path = path.Substring("ImageSubBlockMetadata/".Length);

            var settings = this.Metadata.DisplaySetting;
            int startChannel, endChannel;

            if (Bounds.ValidC)
            {
                startChannel = Bounds.StartC;
                startChannel = Math.Min(startChannel, settings.Channels.Count);
                endChannel = startChannel + Bounds.SizeC;
                endChannel = Math.Min(endChannel, settings.Channels.Count);
            }
            else
            {
                startChannel = 0;
                endChannel = settings.Channels.Count;
            }

            int itemCount = 0;
            StringBuilder formatString = new StringBuilder();
            // Slot 0 is reserved for the format string. itemCount is incremented before it is used
            // as an index, so values land at 1, 2 and onward. That is why the array needs one more
            // slot than there are channels.
            object[] imageArray = new object[endChannel - startChannel + 1];

            for (int i = startChannel; i < endChannel; i++)
            {
                var channel = settings.Channels[i];
                if (channel.IsSelected)
                {
                    SubsetBounds bounds = new SubsetBounds();
                    bounds.StartC = i;
                    bounds.StartM = Bounds.StartM;
                    bounds.StartS = Bounds.StartS;
                    bounds.StartZ = Bounds.StartZ;
                    bounds.StartT = Bounds.StartT;
                    ImageSubBlockCollection subBlocks = GetSubBlocks(bounds);
                    foreach (ImageSubBlock subBlock in subBlocks)
                    {
                        // Only real image data counts. Pyramid levels are skipped so that each
                        // channel reports its own acquisition value.
                        if (subBlock.PyramidType == PyramidType.None && subBlock != null)
                        {
                            itemCount++;
                            if (formatString.Length > 0)
                            {
                                formatString.Append(", ");
                            }

                            // The channel name is only prefixed when there is more than one
                            // channel to tell apart.
                            if (settings.Channels.Count > 1)
                            {
                                formatString.AppendFormat("{0}", channel.Name);
                            }

                            if (!string.IsNullOrEmpty(channel.Name))
                            {
                                formatString.Append(": ");
                            }

                            // Metadata must be opened on the subblock before any of its Metadata
                            // values are read.
                            subBlock.BeginImageMetadataAccess();
                            switch (path)
                            {
                                case "AcquisitionTime":
                                case "CameraImageAcquisitionTime":
                                    // If the actual AcquisitionTime is missing and the subblock
                                    // has nothing else then calculate the
                                    // time from the StartTime and the Timestamp.
                                    if (subBlock.Metadata.AcquisitionTime == DateTime.MinValue)
                                    {
                                        // Calculate the timestamp.
                                        var metadata = this.Metadata.Information.Image.Dimensions;
                                        if (metadata.HasT && metadata.T.HasValidData)
                                        {
                                            var metadataStartTime = metadata.T.StartTime;
                                            var timestamp = metadata.T.GetTimestamp(subBlock.Bounds.StartT);
                                            if (!double.IsNaN(timestamp))
                                            {
                                                var dateTime = metadataStartTime.AddSeconds(timestamp);
                                                imageArray[itemCount] = dateTime.ToLocalTime();
                                            }
                                        }
                                    }
                                    else
                                    {
                                        imageArray[itemCount] = subBlock.Metadata.AcquisitionTime.ToLocalTime();
                                    }

                                    formatString.Append("{" + itemCount + "}");
                                    break;

                                case "FocusPosition":
                                    // If the actual FocusPosition is missing and the subblock
                                    // has nothing else, we can acquire a meaningful 
                                    // position from the z range metadata.
                                    double focusPosition = subBlock.Metadata.FocusPosition;
                                    // NaN means the subblock has no focus value. The absolute Z
                                    // position of its plane is then used where the Z metadata
                                    // allows it.
                                    if (double.IsNaN(focusPosition))
                                    {
                                        var metadata = this.Metadata.Information.Image.Dimensions;
                                        if (metadata.HasZ && metadata.Z.HasValidData)
                                        {
                                            focusPosition = metadata.Z.GetAbsolutePosition(subBlock.Bounds.StartZ);
                                        }
                                    }

                                    imageArray[itemCount] = focusPosition;
                                    formatString.Append("{" + itemCount + "}");
                                    break;

                                default:
                                    if (path.StartsWith("ImageRelativeTime"))
                                    {
                                        var assignedTimeIndexString = path.Substring("ImageRelativeTime".Length);
                                        if (string.IsNullOrEmpty(assignedTimeIndexString))
                                        {
                                            assignedTimeIndexString = "0";
                                        }

                                        // The digits after the prefix select which stored base
                                        // time to use. No suffix means 0. A suffix that is not an
                                        // integer makes int.Parse throw.
                                        var assignedTimeIndex = int.Parse(assignedTimeIndexString);
                                        var imageRelativeTime = subBlock.Metadata.AcquisitionTime;
                                        var imageRealTime = imageRelativeTime.ToLocalTime();
                                        if (imageRelativeTime == DateTime.MinValue)
                                        {
                                            // Calculate the timestamp.
                                            var metadata = this.Metadata.Information.Image.Dimensions;
                                            if (metadata.HasT && metadata.T.HasValidData)
                                            {
                                                var metadataStartTime = metadata.T.StartTime;
                                                var timestamp = metadata.T.GetTimestamp(subBlock.Bounds.StartT);
                                                if (!double.IsNaN(timestamp))
                                                {
                                                    imageRealTime = metadataStartTime.AddSeconds(timestamp);
                                                    imageRealTime = imageRealTime.ToLocalTime();
                                                }
                                            }
                                        }

                                        var imageBaseTime = this.InternalGetImageBaseTime(assignedTimeIndex);

                                        // If the base time does not exist yet, add it only in case the given image contains a valid item for the specified ID.
                                        if (imageBaseTime == DateTime.MinValue)
                                        {
                                            var toSerialize = this.Metadata.Information.Storage.OpenPath(@"Measurement/BaseValues");
                                            toSerialize.SetElementValue("ImageBaseTime" + assignedTimeIndex, imageRealTime);
                                            imageBaseTime = imageRealTime;
                                        }

                                        var relativeTimeSpan = imageRealTime - imageBaseTime;

                                        // Only consider reasonable values.
                                        if (imageBaseTime == DateTime.MinValue || imageRealTime == DateTime.MinValue)
                                        {
                                            relativeTimeSpan = TimeSpan.Zero;
                                        }

                                        imageArray[itemCount] = relativeTimeSpan;
                                        formatString.Append("{" + itemCount + "}");
                                    }
                                    else if (path.StartsWith("ImageRelFocusPosition"))
                                    {
                                        var assignedFocusIndexString = path.Substring("ImageRelFocusPosition".Length);
                                        if (string.IsNullOrEmpty(assignedFocusIndexString))
                                        {
                                            assignedFocusIndexString = "0";
                                        }

                                        var assignedFocusIndex = int.Parse(assignedFocusIndexString);

                                        var currentFocusPosition = subBlock.Metadata.FocusPosition;
                                        if (double.IsNaN(currentFocusPosition))
                                        {
                                            var metadata = this.Metadata.Information.Image.Dimensions;
                                            if (metadata.HasZ && metadata.Z.HasValidData)
                                            {
                                                currentFocusPosition = metadata.Z.GetAbsolutePosition(subBlock.Bounds.StartZ);
                                            }
                                        }

                                        var imageBaseFocus = this.InternalGetImageBaseFocus(assignedFocusIndex);

                                        // If the base focus does not exist yet, add it only in case the given image contains a valid item for the specified ID.
                                        if (double.IsNaN(imageBaseFocus))
                                        {
                                            var toSerialize = this.Metadata.Information.Storage.OpenPath(@"Measurement/BaseValues");
                                            toSerialize.SetElementValue("ImageBaseFocusPosition" + assignedFocusIndex, currentFocusPosition);
                                            imageBaseFocus = currentFocusPosition;
                                        }

                                        double relativeFocus = currentFocusPosition - imageBaseFocus;
                                        // Differences below double.Epsilon are treated as exactly
                                        // zero, which avoids showing "-0" or denormal values.
                                        if (Math.Abs(relativeFocus) < double.Epsilon)
                                        {
                                            relativeFocus = 0;
                                        }

                                        imageArray[itemCount] = relativeFocus;
                                        formatString.Append("{" + itemCount + "}");
                                    }
                                    else
                                    {
                                        // Any other sub-path is not handled here. Returning null
                                        // lets GetData fall back to the generic lookups.
                                        return null;
                                    }

                                    break;
                            }

                            // Detect if there are differences among the subblocks.
                            if (!differentValues && itemCount > 1)
                            {
                                if (imageArray[itemCount] != null && imageArray[itemCount - 1] != null)
                                {
                                    if (imageArray[itemCount] is double)
                                    {
                                        if (Math.Abs((double)imageArray[itemCount] - (double)imageArray[itemCount - 1]) > double.Epsilon)
                                        {
                                            differentValues = true;
                                            // This break leaves the switch-free comparison and
                                            // skips straight to the next channel, exactly like the
                                            // break at the end of the loop.
                                            break;
                                        }
                                    }
                                    else if (!imageArray[itemCount].Equals(imageArray[itemCount - 1]))
                                    {
                                        differentValues = true;
                                        break;
                                    }
                                }
                            }

                            // Only the first matching subblock of each channel is considered.
                            break;
                        }
                    }
                }
            }

            // In case we have values that differ then display linearly all values.
            // Otherwise display them overlapping.
            if (!differentValues)
            {
                // When all channels agree, the result collapses to a single value formatted as
                // "{1}". Slot 0 is overwritten with the format string just below.
                formatString.Clear();
                formatString.Append("{1}");
                imageArray = new object[] { 0, imageArray[1] };
            }

            // Consumers treat slot 0 as a composite format whose "{n}" placeholders refer to the
            // following slots, as in GetStringFromObjectArray.
            imageArray[0] = formatString.ToString();

            return imageArray;
        }

        /// <summary>
        /// Gets the event information.
        /// </summary>
        /// <param name="path">Node representing the data needed.</param>
        /// <returns>Event Information value.</returns>
        public object GetEventInformationDetail(string path)
        {
            if (Metadata.Information.HasTimelineTracks)
            {
                TimelineTracksMetadataCollection eventInformation = Metadata.Information.TimelineTracks;
                if (path.Contains("IncubationRecording") || path.Contains("LinkamRecording") || path.Contains("DigitalInput"))
                {
                    object acquisitionTime = GetData("ImageSubBlockMetadata/AcquisitionTime");
                    // The per-channel acquisition time comes back as an object array whose slot 1
                    // holds the first value, so that slot is used as the timestamp.
                    if (acquisitionTime is object[] && ((object[])acquisitionTime).Length > 1)
                    {
                        acquisitionTime = ((object[])acquisitionTime)[1];
                    }

                    DateTime timestamp = Convert.ToDateTime(acquisitionTime);
                    return eventInformation.GetValidEventInformation(timestamp, path);
                }
                else
                {
                    return eventInformation.GetValidEventInformation(Bounds, path);
                }
            }

            // Without timeline tracks, the result is an empty string rather than null, so GetData
            // does not continue searching other sources.
            return string.Empty;
        }

        /// <summary>
        /// Resolves tags in the literal search string relative to the provided search path.
        /// </summary>
        /// <param name="path">Path to resolve.</param>
        /// <returns>Resolved path.</returns>
        public string ResolveDimensionPath(string path)
        {
            int start = 0;
            int size = 1;
            var stringBuilder = new StringBuilder();
            if (path.StartsWith("Metadata/Information/Image/Dimensions/Channels"))
            {
                var settings = this.Metadata.DisplaySetting;
                // For channels, "current" means the selected channels in display order, not the
                // bounds. For example, channels 0 and 2 selected gives "[0,2]".
                for (int i = 0; i < settings.Channels.Count; i++)
                {
                    var setting = settings.Channels[i];
                    if (setting.IsSelected)
                    {
                        if (stringBuilder.Length > 0)
                        {
                            stringBuilder.Append(",");
                        }

                        stringBuilder.AppendFormat("{0}", i);
                    }
                }
            }
            else
            {
                if (path.StartsWith("Metadata/Information/Image/Dimensions/T"))
                {
                    start = this.Bounds.StartT;
                    size = this.Bounds.SizeT;
                }
                else if (path.StartsWith("Metadata/Information/Image/Dimensions/S"))
                {
                    start = this.Bounds.StartS;
                    size = this.Bounds.SizeS;
                }
                else if (path.StartsWith("Metadata/Information/Image/Dimensions/Z"))
                {
                    start = this.Bounds.StartZ;
                    size = this.Bounds.SizeZ;
                }
                else if (path.StartsWith("Metadata/Information/Image/Dimensions/R"))
                {
                    start = this.Bounds.StartR;
                    size = this.Bounds.SizeR;
                }
                else if (path.StartsWith("Metadata/Information/Image/Dimensions/H"))
                {
                    start = this.Bounds.StartH;
                    size = this.Bounds.SizeH;
                }
                else if (path.StartsWith("Metadata/Information/Image/Dimensions/I"))
                {
                    start = this.Bounds.StartI;
                    size = this.Bounds.SizeI;
                }

                // For the other dimensions the range in the bounds is listed. For example, StartZ
                // 3 and SizeZ 2 gives "[3,4]". A size of 0 gives an empty list "[]".
                if (size > 0)
                {
                    for (int i = start; i < start + size; i++)
                    {
                        if (stringBuilder.Length > 0)
                        {
                            stringBuilder.Append(",");
                        }

                        stringBuilder.AppendFormat("{0}", i.ToString());
                    }
                }
            }

            path = path.Replace("[current]", "[" + stringBuilder.ToString() + "]");
            path = path.Replace("(current)", "(" + stringBuilder.ToString() + ")");
            return path;
        }

        /// <summary>
        /// Gets the stage position.
        /// </summary>
        /// <param name="stagePosition">The stage position.</param>
        /// <param name="x">The x position.</param>
        /// <param name="y">The y position.</param>
        /// <returns>True if valid.</returns>
        public bool GetStagePosition(out Point3D stagePosition, double x, double y)
        {
            return GetStagePosition(out stagePosition, x, y, 1, 1);
        }

        /// <summary>
        /// Gets the stage position.
        /// </summary>
        /// <param name="stagePosition">The stage position.</param>
        /// <param name="x">The x position.</param>
        /// <param name="y">The y position.</param>
        /// <param name="invertXFactor">Factor applied to the x offset.</param>
        /// <param name="invertYFactor">Factor applied to the y offset.</param>
        /// <returns>True if valid.</returns>
        public bool GetStagePosition(out Point3D stagePosition, double x, double y, int invertXFactor, int invertYFactor)
        {
            bool valid = false;
            stagePosition = new Point3D();
            stagePosition.Z = double.NaN;
            double stageX = double.NaN;
            double stageY = double.NaN;
            SubsetBounds referenceBounds = null;

            // Case a: The subblock covering the requested pixel.
            SubsetBounds pixelBounds = Bounds.Clone();
            // Pixel coordinates are rounded half up to the nearest index. For example, 3.6 becomes
            // 4. Values just below zero truncate to 0.
            pixelBounds.StartX = (int)(x + 0.5);
            pixelBounds.StartY = (int)(y + 0.5);
            pixelBounds.SizeX = 1;
            pixelBounds.SizeY = 1;
            ImageSubBlockCollection subBlocks = InternalGetSubBlocksCoveringBounds(pixelBounds, 1, null, false);
            foreach (ImageSubBlock subBlock in subBlocks)
            {
                subBlock.BeginImageMetadataAccess();
                stageX = subBlock.Metadata.StageXPosition;
                stageY = subBlock.Metadata.StageYPosition;
                stagePosition.Z = subBlock.Metadata.FocusPosition;
                // Only a subblock with both stage coordinates ends the search. Its ROI centre
                // offset, when present, is added to give the position of the imaged area.
                if (!double.IsNaN(stageX) && !double.IsNaN(stageY))
                {
                    if (!double.IsNaN(subBlock.Metadata.RoiCenterOffsetX) && !double.IsNaN(subBlock.Metadata.RoiCenterOffsetY))
                    {
                        stageX += subBlock.Metadata.RoiCenterOffsetX;
                        stageY += subBlock.Metadata.RoiCenterOffsetY;
                    }

                    referenceBounds = subBlock.Bounds;
                    break;
                }
            }

            // Case b: The scene metadata.
            if (double.IsNaN(stageX) || double.IsNaN(stageY))
            {
                if (this.Metadata.Information.Image.HasDimensions && this.Metadata.Information.Image.Dimensions.HasS && this.Metadata.Information.Image.Dimensions.S.HasScenes)
                {
                    var scene = this.Metadata.Information.Image.Dimensions.S.Scenes.Find(Bounds.StartS);
                    if (scene != null)
                    {
                        if (scene.HasPositions)
                        {
                            var centerPosition = scene.Positions.FindCenterPositionOfScene();
                            if (centerPosition != null)
                            {
                                stageX = centerPosition.X;
                                stageY = centerPosition.Y;
                                stagePosition.Z = centerPosition.Z;
                                // With several scenes, the reference area is narrowed to the
                                // subblocks of one scene, so that the pixel offset is measured
                                // from that scene's centre.
                                referenceBounds = Bounds.SizeS > 1 ? GetBoundsForSingleScene() : Bounds;
                            }
                            else if (scene.Positions.Count > 0)
                            {
                                var firstPosition = scene.Positions[0];
                                stageX = firstPosition.X;
                                stageY = firstPosition.Y;
                                stagePosition.Z = firstPosition.Z;
                                // A tile position refers to its own tile. With several tiles, the
                                // offset is therefore measured from that tile's bounds.
                                referenceBounds = Bounds.SizeM > 1 ? GetBoundsForSingleMosaicTile(firstPosition.TheM.Value) : Bounds;
                            }
                        }
                        else if (scene.CenterPosition.HasValue)
                        {
                            var center = scene.CenterPosition.Value;
                            stageX = center.X;
                            stageY = center.Y;
                            referenceBounds = Bounds.SizeS > 1 ? GetBoundsForSingleScene() : Bounds;
                        }
                    }
                }
            }

            // Case c: The first pixel subblock.
            if (double.IsNaN(stageX) || double.IsNaN(stageY))
            {
                var block = FirstPixelSubBlock;
                if (block != null)
                {
                    block.BeginImageMetadataAccess();
                    if (!double.IsNaN(block.Metadata.StageXPosition))
                    {
                        stageX = block.Metadata.StageXPosition;
                        stageY = block.Metadata.StageYPosition;
                        stagePosition.Z = block.Metadata.FocusPosition;
                        if (!double.IsNaN(block.Metadata.RoiCenterOffsetX) && !double.IsNaN(block.Metadata.RoiCenterOffsetY))
                        {
                            stageX += block.Metadata.RoiCenterOffsetX;
                            stageY += block.Metadata.RoiCenterOffsetY;
                        }

                        referenceBounds = block.Bounds;
                    }
                }
            }

            if (!double.IsNaN(stageX) && !double.IsNaN(stageY) && referenceBounds != null)
            {
                // The stage position refers to the centre of the reference area. For example, with
                // StartX 0 and SizeX 100 the centre is 50. Pixel x = 70 then gives an offset of
                // 20, and with 0.5 µm per pixel the stage X becomes stageX + 10.
                double centerX = referenceBounds.StartX + (0.5 * referenceBounds.SizeX);
                double centerY = referenceBounds.StartY + (0.5 * referenceBounds.SizeY);
                double offsetX = x - centerX;
                double offsetY = y - centerY;
                // Without scaling metadata the factors stay 0. The offset then has no effect, and
                // the result is the reference position itself.
                double scalingX = 0;
                double scalingY = 0;
                var document = ContainerDocument;
                var scaling = document != null ? document.Metadata.Scaling : null;
                if (scaling != null)
                {
                    var distanceX = scaling["X"] as DistanceUnitItem;
                    if (distanceX != null)
                    {
                        scalingX = distanceX.TotalMicrometers;
                    }

                    var distanceY = scaling["Y"] as DistanceUnitItem;
                    if (distanceY != null)
                    {
                        scalingY = distanceY.TotalMicrometers;
                    }
                }

                // The invert factors are expected to be +1 or -1, to match stage axes that run
                // opposite to the image axes.
                stagePosition.X = stageX + (invertXFactor * offsetX * scalingX);
                stagePosition.Y = stageY + (invertYFactor * offsetY * scalingY);
                if (!double.IsNaN(stagePosition.X) && !double.IsNaN(stagePosition.Y))
                {
                    valid = true;
                }
            }

            // Z is filled in from the Z dimension when no subblock or scene gave a focus value.
            // This can happen even when X and Y are invalid.
            if (double.IsNaN(stagePosition.Z) && this.Metadata.Information.Image.HasDimensions && this.Metadata.Information.Image.Dimensions.HasZ)
            {
                stagePosition.Z = this.Metadata.Information.Image.Dimensions.Z.GetAbsolutePosition(Bounds.StartZ);
            }

            return valid;
        }

        /// <summary>
        /// Gets the ROI offset.
        /// </summary>
        /// <param name="roiOffsetX">The x offset.</param>
        /// <param name="roiOffsetY">The y offset.</param>
        /// <returns>True if valid.</returns>
        public bool GetRoiOffset(out double roiOffsetX, out double roiOffsetY)
        {
            roiOffsetX = 0;
            roiOffsetY = 0;
            var block = FirstPixelSubBlock;
            if (block != null)
            {
                block.BeginImageMetadataAccess();
                // Both offsets must be present. A single one is not used.
                if (!double.IsNaN(block.Metadata.RoiCenterOffsetX) && !double.IsNaN(block.Metadata.RoiCenterOffsetY))
                {
                    roiOffsetX = block.Metadata.RoiCenterOffsetX;
                    roiOffsetY = block.Metadata.RoiCenterOffsetY;
                    return true;
                }
            }

            // The laser scan offsets of the first channel that has them are the fallback when the
            // subblock does not carry ROI offsets.
            ChannelLaserScanInfoMetadata laserScanInfo = GetLaserScanInfo(ContainerDocument);
            if (laserScanInfo != null)
            {
                roiOffsetX = laserScanInfo.SampleOffsetX;
                roiOffsetY = laserScanInfo.SampleOffsetY;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the laser scan information of the first channel that has some.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <returns>Laser scan information or null.</returns>
        private static ChannelLaserScanInfoMetadata GetLaserScanInfo(ImageDocument document)
        {
            if (document != null && document.Metadata.Information.Image.HasDimensions && document.Metadata.Information.Image.Dimensions.HasChannels)
            {
                foreach (DimensionChannelMetadata channel in document.Metadata.Information.Image.Dimensions.Channels)
                {
                    if (channel.HasLaserScanInfo)
                    {
                        return channel.LaserScanInfo;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the ROI rotation.
        /// </summary>
        /// <param name="roiRotation">The rotation.</param>
        /// <returns>True if valid.</returns>
        public bool GetRoiRotation(out double roiRotation)
        {
            roiRotation = 0;
            var block = FirstPixelSubBlock;
            if (block != null)
            {
                block.BeginImageMetadataAccess();
                if (!double.IsNaN(block.Metadata.RoiRotation))
                {
                    roiRotation = block.Metadata.RoiRotation;
                    return true;
                }
            }

            ChannelLaserScanInfoMetadata laserScanInfo = GetLaserScanInfo(ContainerDocument);
            if (laserScanInfo != null)
            {
                roiRotation = laserScanInfo.SampleRotation;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Converts exposure time strings into time spans.
        /// </summary>
        /// <param name="exposureTimeString">Exposure time string or array of them.</param>
        /// <returns>Converted value.</returns>
        private static object GetExposureTimeAsTimeSpanArray(object exposureTimeString)
        {
            if (exposureTimeString is object[])
            {
                object[] items = exposureTimeString as object[];
                // Slot 0 of an object array is its format string and is left untouched. Only the
                // value slots are converted.
                for (int i = 1; i < items.Length; i++)
                {
                    items[i] = GetExposureTimeAsTimeSpanArray(items[i]);
                }

                return items;
            }

            if (exposureTimeString is string)
            {
                return GetExposureTimeAsTimeSpanArray((string)exposureTimeString);
            }

            return exposureTimeString;
        }

        /// <summary>
        /// Converts an exposure time string into a time span or a range of time spans.
        /// </summary>
        /// <param name="exposureTimeString">Exposure time string.</param>
        /// <returns>Converted value.</returns>
        private static object GetExposureTimeAsTimeSpanArray(string exposureTimeString)
        {
            string result = string.Empty;
            if (!string.IsNullOrEmpty(exposureTimeString))
            {
                string[] parts = exposureTimeString.Split('-');
                // A dash separates a range. Only the first two parts are used, so "a-b-c" is read
                // as "a-b".
                int count = Math.Min(parts.Length, 2);
                if (count == 1)
                {
                    long value = PropertyConverter.GetInt64FromString(parts[0], 0);
                    // A value of 0, which is also the parse fallback, falls through and returns an
                    // empty string instead of a zero TimeSpan.
                    if (value != 0)
                    {
                        // The parsed integer is scaled by 0.01 and rounded half up before it
                        // becomes ticks. For example, 250 becomes 3 ticks (2.5 + 0.5), and 149
                        // becomes 1 tick (1.49 + 0.5 truncates to 1).
                        return TimeSpan.FromTicks((long)((value * 0.01) + 0.5));
                    }
                }
                else
                {
                    // The range follows the same shape as the other object arrays in this class.
                    // Slot 0 holds the format string, and slots 1 and 2 hold the values. A side
                    // that parses to 0 stays null.
                    object[] range = new object[3];
                    range[0] = "{1} - {2}";
                    for (int i = 0; i < count; i++)
                    {
                        long value = PropertyConverter.GetInt64FromString(parts[i], 0);
                        if (value != 0)
                        {
                            range[i + 1] = TimeSpan.FromTicks((long)((value * 0.01) + 0.5));
                        }
                    }

                    return range;
                }
            }

            return result;
        }

        /// <summary>
        /// Gets all metadata nodes.
        /// </summary>
        /// <returns>Metadata nodes or null.</returns>
        private ImageMetadataNodeCollection GetAllMetadataNodes()
        {
            ImageMetadataNodeCollection result = null;
            if (this.Metadata != null)
            {
                result = this.Metadata.MetadataNodes;
            }

            return result;
        }

        /// <summary>
        /// Gets the metadata nodes intersecting the bounds.
        /// </summary>
        /// <param name="bounds">Bounds to filter with.</param>
        /// <returns>Metadata nodes.</returns>
        private ImageMetadataNodeCollection InternalGetMetadataNodes(SubsetBounds bounds)
        {
            ImageMetadataNodeCollection nodes = GetAllMetadataNodes();
            if (nodes == null || nodes.Count == 0)
            {
                return new ImageMetadataNodeCollection();
            }

            var effectiveBounds = new SubsetBounds();
            // An empty bounds united with the local bounds gives a copy. Intersecting that copy
            // keeps the caller's bounds and localBounds unchanged.
            effectiveBounds.Union(localBounds);
            if (bounds != null)
            {
                effectiveBounds.Intersect(bounds);
            }

            return nodes.GetSubset(effectiveBounds);
        }

        /// <summary>
        /// Gets the stored base time for the given id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>Base time or <see cref="DateTime.MinValue"/>.</returns>
        private DateTime InternalGetImageBaseTime(int id)
        {
            ImageDocument document = ContainerDocument;
            if (document == null)
            {
                return DateTime.MinValue;
            }

            IXStorage storage = document.Metadata.Information.Storage.FindPath("Measurement/BaseValues");
            if (storage == null)
            {
                return DateTime.MinValue;
            }

            object value = storage.GetElementValue("ImageBaseTime" + id, null);
            if (value is DateTime)
            {
                return (DateTime)value;
            }

            if (value is string)
            {
                // A stored string that cannot be parsed falls back to the current time, not to
                // MinValue.
                return PropertyConverter.GetDateTimeFromRoundTripFormatString(value.ToString(), DateTime.Now);
            }

            return DateTime.MinValue;
        }

        /// <summary>
        /// Gets the stored base focus for the given id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>Base focus.</returns>
        private double InternalGetImageBaseFocus(int id)
        {
            IImageContainer imageContainer = Container;
            if (imageContainer == null)
            {
                return double.NaN;
            }

            IXStorage storage = imageContainer.Metadata.Information.Storage.FindPath("Measurement/BaseValues");
            if (storage == null)
            {
                return double.NaN;
            }

            object value = storage.GetElementValue("ImageBaseFocusPosition" + id, null);
            if (value is double)
            {
                return (double)value;
            }

            // A missing value and an unparsable string both give NaN.
            if (!(value is string))
            {
                return double.NaN;
            }

            try
            {
                return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                return double.NaN;
            }
        }

        /// <summary>
        /// Calculates the time relative to the stored base time.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>Relative time.</returns>
        private TimeSpan InternalCalculateImageRelativeTime(int id)
        {
            DateTime baseTime = InternalGetImageBaseTime(id);
            DateTime acquisitionTime = AcquisitionTime;
            if (baseTime == DateTime.MinValue || acquisitionTime == DateTime.MinValue)
            {
                return TimeSpan.Zero;
            }

            return acquisitionTime - baseTime;
        }

        /// <summary>
        /// Calculates the focus relative to the stored base focus.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>Formatted relative focus.</returns>
        private string InternalCalculateImageRelativeFocus(int id)
        {
            double baseFocus = InternalGetImageBaseFocus(id);
            double focus = FocusPosition;
            if (!double.IsNaN(focus) && !double.IsNaN(baseFocus))
            {
                double delta = focus - baseFocus;
                if (Math.Abs(delta) > double.Epsilon)
                {
                    return DistanceUnitItem.FromMicrometers(focus - baseFocus).Text;
                }

                return "0";
            }

            return string.Empty;
        }

        /// <summary>
        /// Releases the private metadata.
        /// </summary>
        private void DisposeMetadata()
        {
            privateMetadataStore = null;
        }

        /// <summary>
        /// Gets the bounds of the subblocks of the first scene.
        /// </summary>
        /// <returns>Bounds or null.</returns>
        private SubsetBounds GetBoundsForSingleScene()
        {
            SubsetBounds bounds = Bounds.Clone();
            bounds.SizeS = 1;
            ImageSubBlockCollection subBlocks = GetSubBlocks(bounds);
            if (subBlocks != null)
            {
                // This returns the union of the bounds of the first scene's subblocks. It is null
                // only when the lookup gives null.
                return subBlocks.GetBounds();
            }

            return null;
        }

        /// <summary>
        /// Gets the bounds of the subblocks of a single mosaic tile.
        /// </summary>
        /// <param name="startM">The mosaic tile index.</param>
        /// <returns>Bounds or null.</returns>
        private SubsetBounds GetBoundsForSingleMosaicTile(int startM)
        {
            SubsetBounds bounds = Bounds.Clone();
            bounds.StartM = startM;
            bounds.SizeM = 1;
            ImageSubBlockCollection subBlocks = GetSubBlocks(bounds);
            if (subBlocks != null)
            {
                return subBlocks.GetBounds();
            }

            return null;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageAccessor"/> class.
        /// </summary>
        public ImageAccessor()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageAccessor"/> class.
        /// </summary>
        /// <param name="bounds">The bounds.</param>
        public ImageAccessor(SubsetBounds bounds)
        {
            if (bounds == null)
            {
                throw new ArgumentNullException("bounds");
            }

            localBounds = bounds.Clone();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageAccessor"/> class.
        /// </summary>
        /// <param name="subBlock">The subblock.</param>
        public ImageAccessor(ImageSubBlock subBlock)
        {
            if (subBlock == null)
            {
                throw new ArgumentNullException("subBlock");
            }

            // One wrapped subblock becomes the only private data. The bounds are cloned so later
            // changes to the subblock's bounds do not move this accessor.
            privateSubBlocks = new ImageSubBlockCollection { subBlock };
            localBounds = subBlock.Bounds.Clone();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageAccessor"/> class.
        /// </summary>
        /// <param name="subBlock">The subblock.</param>
        /// <param name="bounds">The bounds.</param>
        public ImageAccessor(ImageSubBlock subBlock, SubsetBounds bounds)
        {
            if (subBlock == null)
            {
                throw new ArgumentNullException("subBlock");
            }

            if (bounds == null)
            {
                bounds = subBlock.Bounds;
            }

            privateSubBlocks = new ImageSubBlockCollection { subBlock };
            // Unlike the other constructors, the bounds object passed in is kept, not cloned, so
            // it is shared with the caller.
            localBounds = bounds;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageAccessor"/> class.
        /// </summary>
        /// <param name="subBlocks">The subblocks.</param>
        /// <param name="bounds">The bounds.</param>
        public ImageAccessor(ImageSubBlockCollection subBlocks, SubsetBounds bounds)
        {
            if (subBlocks == null)
            {
                throw new ArgumentNullException("subBlocks");
            }

            if (bounds == null)
            {
                throw new ArgumentNullException("bounds");
            }

            privateSubBlocks = subBlocks;
            localBounds = bounds.Clone();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageAccessor"/> class.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="bounds">The bounds.</param>
        /// <param name="origin">Origin of the bounds.</param>
        public ImageAccessor(IImageContainer container, SubsetBounds bounds, BoundsOrigin origin)
        {
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }

            if (bounds == null)
            {
                throw new ArgumentNullException("bounds");
            }

            this.container = container;
            localBounds = bounds.Clone();
            if (origin == BoundsOrigin.Relative)
            {
                // Relative bounds are shifted by the container origin, so they are stored in
                // absolute coordinates from here on.
                localBounds.Offset(container.Bounds);
            }
        }

        /// <summary>
        /// Gets or sets a flag indicating whether the private subblocks may automatically be disposed.
        /// </summary>
        private bool AllowPrivateSubblockDisposal { get; set; }

        /// <summary>
        /// Creates the standalone instance.
        /// </summary>
        /// <param name="bounds">The bounds.</param>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <returns>Standalone image accessor.</returns>
        public static ImageAccessor CreateStandaloneInstance(SubsetBounds bounds, PixelType pixelType)
        {
            ImageAccessor standaloneAccessor = new ImageAccessor(bounds);
            standaloneAccessor.privateSubBlocks = new ImageSubBlockCollection();

            ImageAccessorCollection imageAccessors = new ImageAccessorCollection();
            // One new subblock is created for every single-index combination of all contained
            // non-XY dimensions. For example, 3 channels × 2 time points gives 6 blank planes.
            ImageDimension[] io = bounds.GetContainedDimensions(false);
            standaloneAccessor.AddImageAccessors(imageAccessors, bounds, io, 0, null);

            foreach (var item in imageAccessors)
            {
                ImageSubBlock subBlock = new ImageSubBlock();
                subBlock.Initialize(pixelType, item.Bounds);
                standaloneAccessor.privateSubBlocks.Add(subBlock);
            }

            // The subblocks were created here, so this accessor owns them and may dispose of them.
            // Accessors that only reference subblocks leave this false.
            standaloneAccessor.AllowPrivateSubblockDisposal = true;
            return standaloneAccessor;
        }

        /// <summary>
        /// Creates the standalone instance.
        ///
        /// Note that the bounds in the returned instances will always refer to the target image rather than the original input site.
        /// </summary>
        /// <param name="reference">The reference image from where the bounds are taken.</param>
        /// <returns>Standalone image accessor.</returns>
        public static ImageAccessor CreateStandaloneInstance(ImageAccessor reference)
        {
            return ImageAccessor.CreateStandaloneInstance(reference, reference.PixelType);
        }

        /// <summary>
        /// Creates the standalone instance.
        ///
        /// Note that the bounds in the returned instances will always refer to the target image rather than the original input site.
        /// </summary>
        /// <param name="reference">The reference image from where the bounds are taken.</param>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <returns>Standalone image accessor.</returns>
        public static ImageAccessor CreateStandaloneInstance(ImageAccessor reference, PixelType pixelType)
        {
            // With tiles, the reference's own subblock layout is copied so that tile boundaries
            // match one to one.
            if (reference.Bounds.Contains(ImageDimension.M))
            {
                ImageSubBlockCollection subBlocks = new ImageSubBlockCollection();
                foreach (var subBlock in reference.GetSubBlocks())
                {
                    var newSubBlock = new ImageSubBlock();
                    newSubBlock.Initialize(pixelType, subBlock.Bounds);
                    subBlocks.Add(newSubBlock);
                }

                return new ImageAccessor(subBlocks, reference.Bounds) { AllowPrivateSubblockDisposal = true };
            }

            return ImageAccessor.CreateStandaloneInstance(reference.Bounds, pixelType);
        }

        /// <summary>
        /// Clones the as standalone instance.
        /// </summary>
        /// <returns>New standalone accessor.</returns>
        public ImageAccessor CloneAsStandaloneInstance()
        {
            var standaloneInstance = ImageAccessor.CreateStandaloneInstance(this);
            var copy = new CopyImage { Input = this, Output = standaloneInstance, IsJobmanagerVisible = false };
            copy.Execute();
            if (copy.LastError != null)
            {
                // The copy reports failures through LastError instead of throwing. They are turned
                // into an exception here so that no half-filled image is returned.
                throw new ImageProcessingException(copy.Name, copy.LastError.Message, copy.LastError);
            }

            return standaloneInstance;
        }

        /// <summary>
        /// Releases the resources of this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Invalidates the decoded data of all subblocks.
        /// </summary>
        /// <param name="newDecoderData">The new decoder data.</param>
        public void InvalidateDecodedData(object newDecoderData)
        {
            ImageSubBlockCollection subBlocks = GetSubBlocks();
            if (subBlocks != null)
            {
                foreach (ImageSubBlock subBlock in subBlocks)
                {
                    subBlock.InvalidateDecodedData(newDecoderData);
                }
            }
        }

        /// <summary>
        /// Reads a single pixel.
        /// </summary>
        /// <param name="bounds">The bounds of the pixel.</param>
        /// <returns>Pixel value or "-" if not available.</returns>
        public object ReadPixel(SubsetBounds bounds)
        {
            bounds = bounds.Clone();
            bounds.SizeX = 1;
            bounds.SizeY = 1;
            // The scale tolerance 0.1 around 1 keeps only full-resolution blocks. The last one
            // found supplies the pixel, and "-" is returned when none covers it.
            ImageSubBlockCollection subBlocks = GetSubBlocks(bounds, 1, 0.1);
            if (subBlocks != null && subBlocks.Count > 0)
            {
                return subBlocks[subBlocks.Count - 1].ReadPixel(bounds);
            }

            return "-";
        }

        private enum Operation
        {
            Addition,
            Subtraction,
            Multiplication,
            Division,
        }

        /// <summary>
        /// Gets the bounds.
        /// </summary>
        /// <value>The bounds.</value>
        [NotNull]
        public SubsetBounds Bounds
        {
            get
            {
                if (localBounds == null)
                {
                    // The bounds are created on first access, so Bounds is never null even for an
                    // accessor built with the default constructor.
                    localBounds = new SubsetBounds();
                }

                return localBounds;
            }

            internal set
            {
                localBounds = value;
            }
        }

        /// <summary>
        /// Gets the container.
        /// </summary>
        /// <value>Image container.</value>
        public IImageContainer Container
        {
            get
            {
                return container;
            }
        }

        /// <summary>
        /// Gets the container document.
        /// </summary>
        /// <value>Container document.</value>
        public ImageDocument ContainerDocument
        {
            get
            {
                return Container as ImageDocument;
            }
        }

        /// <summary>
        /// Gets the type of the pixel.
        /// </summary>
        /// <value>Type of the pixel.</value>
        public PixelType PixelType
        {
            get
            {
                var block = FirstPixelSubBlock;
                if (block != null)
                {
                    return block.PixelType;
                }

                // In cases where there is no image data but there are subblocks
                // we can fetch the first subblock's pixel type.
                if (privateSubBlocks != null && privateSubBlocks.Count > 0)
                {
                    block = privateSubBlocks[0];
                    if (block != null)
                    {
                        return block.PixelType;
                    }
                }

                // Fall back to standard type.
                return PixelType.Gray8;
            }
        }

        /// <summary>
        /// An image accessor first needs to sort out what data to use.
        /// This depends majorly on the based subblock on which it is constructed
        /// and whether that contains pixel data.
        ///
        /// In the first scenario search for a subblock with pixels (should be the simple case).
        /// In case the original subblock has no pixels, it tries again including mosaic blocks.
        /// Probably not the intended one, but at least a similar mosaic block.
        /// As a next best fit we check for subblocks with subsampling.
        ///
        /// The best fit for finding this information is the most local (last) one.
        /// </summary>
        public ImageSubBlock FirstPixelSubBlock
        {
            get
            {
                // The result is cached on first use and never reset here. Later changes to the
                // subblocks or bounds do not change the block that was chosen.
                if (firstPixelSubBlock == null)
                {
                    ImageSubBlockCollection allBlocks = GetSubBlocks();
                    if (allBlocks != null)
                    {
                        // First choice is a block with pixels at full resolution, allowing a scale
                        // between 0.95 and 1.05. Next is any block with pixels, and last is any
                        // block at all. Within each step the sort by S, scale and M decides.
                        ImageSubBlockCollection localBlocks = allBlocks.GetSubset(localBounds, (ImageSubBlock t) => t.HasPixels && t.Scale < 1.05 && t.Scale > 0.95);
                        if (localBlocks != null && localBlocks.Count > 0)
                        {
                            firstPixelSubBlock = ImageAccessor.GetSortedCollection(localBlocks)[0];
                        }

                        if (firstPixelSubBlock == null)
                        {
                            localBlocks = allBlocks.GetSubset(localBounds, (ImageSubBlock t) => t.HasPixels);
                            if (localBlocks != null && localBlocks.Count > 0)
                            {
                                firstPixelSubBlock = ImageAccessor.GetSortedCollection(localBlocks)[0];
                            }
                        }

                        if (firstPixelSubBlock == null)
                        {
                            localBlocks = allBlocks.GetSubset(localBounds);
                            if (localBlocks != null && localBlocks.Count > 0)
                            {
                                firstPixelSubBlock = ImageAccessor.GetSortedCollection(localBlocks)[0];
                            }
                        }
                    }
                }

                return firstPixelSubBlock;
            }
        }

        /// <summary>
        /// Checks the validity of the supplied index within the given dimension.
        /// </summary>
        /// <param name="dimension">The dimension to check.</param>
        /// <param name="index">The index in that dimension.</param>
        /// <returns>True if valid.</returns>
        public delegate bool CheckIfIndexValid(ImageDimension dimension, int index);

        /// <summary>
        /// Constructs a standard image accessor for given bounds.
        /// </summary>
        /// <param name="bounds">The bounds.</param>
        /// <returns>Instance of <see cref="ImageAccessor"/>.</returns>
        public ImageAccessor CreateAccessor(SubsetBounds bounds)
        {
            // The requested bounds are combined with this accessor's bounds. The sub-accessor
            // shares the container and the private subblock collection itself, not a copy.
            bounds = SubsetBounds.GetEffectiveBounds(localBounds, bounds, BoundsOrigin.Absolute);
            var subAccessor = new ImageAccessor(bounds);
            subAccessor.SetContainerImageReference(container);
            if (privateSubBlocks != null)
            {
                subAccessor.privateSubBlocks = privateSubBlocks;
            }

            return subAccessor;
        }


        /// <summary>
        /// Returns a string that represents the current <see cref="ImageAccessor" />.
        /// </summary>
        /// <returns>
        /// A string that represents the current <see cref="ImageAccessor" />.
        /// </returns>
        public override string ToString()
        {
            return this.GetHashCode().ToString() + ": " + localBounds.ToString();
        }

        /// <summary>
        /// Splits the image accessor into a collection of two dimensional accessors.
        /// </summary>
        /// <remarks>Note, the optional specified subblocks need not necessarily completely cover all bounds.</remarks>
        /// <param name="dimensions">The dimensions that should be contained within the resulting accessor.</param>
        /// <returns>Collection of accessors.</returns>
        public ImageAccessorCollection Split(params ImageDimension[] dimensions)
        {
            SubsetBounds bounds = SubsetBounds.GetEffectiveBounds(localBounds, localBounds, BoundsOrigin.Absolute);
            ImageDimension[] imageDimensions = Bounds.GetContainedDimensions(false);
            List<ImageDimension> result = new List<ImageDimension>();
            foreach (var dimension in imageDimensions)
            {
                if (!dimensions.Contains(dimension))
                {
                    result.Add(dimension);
                }
            }

            ImageAccessorCollection imageAccessors = new ImageAccessorCollection();
            // Every dimension not listed is split to single indices, so the listed dimensions stay
            // whole in each result.
            this.AddImageAccessors(imageAccessors, bounds, result.ToArray(), 0, null, null, true);
            return imageAccessors;
        }

        /// <summary>
        /// Splits the image accessor into a collection of two dimensional accessors.
        /// </summary>
        /// <returns>Split image accessor collection.</returns>
        public ImageAccessorCollection Split2d()
        {
            return Split2d(localBounds);
        }

        /// <summary>
        /// Splits the image accessor into a collection of two dimensional accessors.
        /// </summary>
        /// <param name="bounds">The bounds within the image to split.</param>
        /// <returns>Split image accessor collection.</returns>
        public ImageAccessorCollection Split2d(SubsetBounds bounds)
        {
            return Split2d(bounds, null);
        }

        /// <summary>
        /// Splits the image accessor into a collection of two dimensional accessors.
        /// </summary>
        /// <remarks>Note, the optional specified subblocks need not necessarily completely cover all bounds.</remarks>
        /// <param name="bounds">The bounds within the image to split.</param>
        /// <param name="dimensions">Dimensions to split.</param>
        /// <returns>Split image accessor collection.</returns>
        public ImageAccessorCollection Split2d(SubsetBounds bounds, ImageDimension[] dimensions)
        {
            bounds = SubsetBounds.GetEffectiveBounds(localBounds, bounds, BoundsOrigin.Absolute);
            ImageAccessorCollection imageAccessors = new ImageAccessorCollection();
            if (dimensions == null)
            {
                dimensions = bounds.GetContainedDimensions(false);
            }

            this.AddImageAccessors(imageAccessors, bounds, dimensions, 0, null);
            return imageAccessors;
        }

        /// <summary>
        /// Splits the image accessor into a collection of two dimensional accessors only considering 
        /// those dimensions where subblocks are available.
        /// Find all subblocks with valid pixel data.
        /// 
        /// Continue from here on two different ways:
        /// Option 1: As long as there is an overlap ignore the subblocks and deduce the imageaccessors 
        ///           solely via the 2D splitting of the container accessor.
        /// 
        /// Option 2: Ignore remaining dimensions that do not have any subblock.
        ///
        /// Note that the image accessors in the resulting collection will usually cover only a part of the input image.
        /// The accessors will only contain one subblock though each.
        ///
        /// Beware, in case of different scales or pyramids the parent accessor has to be finer than its children.
        /// Then the parents might dominate the children due to the splitting over the different subblocks rather than dimensions.
        /// </summary>
        /// <remarks>Note, the optional specified subblocks need not necessarily completely cover all bounds.</remarks>
        /// <returns>Split image accessor collection.</returns>
        public ImageAccessorCollection Split2dBySubBlocks()
        {
            return Split2dBySubBlocks(localBounds, 1, 0.1);
        }

        /// <summary>
        /// Splits the image accessor into a collection of two dimensional accessors only considering 
        /// those dimensions where subblocks are available.
        /// Find all subblocks with valid pixel data.
        /// 
        /// Continue from here on two different ways:
        /// Option 1: As long as there is an overlap ignore the subblocks and deduce the imageaccessors 
        ///           solely via the 2D splitting of the container accessor.
        /// 
        /// Option 2: Ignore remaining dimensions that do not have any subblock.
        ///
        /// Note that the image accessors in the resulting collection will usually cover only a part of the input image.
        /// The accessors will only contain one subblock though each.
        ///
        /// Beware, in case of different scales or pyramids the parent accessor has to be finer than its children.
        /// Then the parents might dominate the children due to the splitting over the different subblocks rather than dimensions.
        /// </summary>
        /// <param name="bounds">The bounds where splitting is applied.</param>
        /// <returns>Split image accessor collection.</returns>
        public ImageAccessorCollection Split2dBySubBlocks(SubsetBounds bounds)
        {
            return Split2dBySubBlocks(bounds, 1, 0.01);
        }

        /// <summary>
        /// Splits the image accessor into a collection of two dimensional accessors only considering 
        /// those dimensions where subblocks are available within the specified bounds, scale and epsilon.
        /// Find all subblocks with valid pixel data.
        /// 
        /// Continue from here on two different ways:
        /// Option 1: As long as there is an overlap ignore the subblocks and deduce the imageaccessors 
        ///           solely via the 2D splitting of the container accessor.
        /// 
        /// Option 2: Ignore remaining dimensions that do not have any subblock.
        /// 
        /// Note that the image accessors in the resulting collection will usually cover only a part of the input image.
        /// The accessors will only contain one subblock though each.
        ///
        /// Beware, in case of different scales or pyramids the parent accessor has to be finer than its children.
        /// Then the parents might dominate the children due to the splitting over the different subblocks rather than dimensions.
        /// </summary>
        /// <param name="bounds">The bounds where splitting is applied.</param>
        /// <param name="scale">The scale.</param>
        /// <param name="eps">The epsilon value.</param>
        /// <returns>Split image accessor collection.</returns>
        public ImageAccessorCollection Split2dBySubBlocks(SubsetBounds bounds, double scale, double eps)
        {
            if (bounds == null)
            {
                bounds = localBounds;
            }

            ImageAccessorCollection imageAccessors = Split2d(bounds);
            // The same subblock can be reached from several split parts, so Distinct keeps each
            // one once.
            ImageSubBlockCollection subBlockCollection = new ImageSubBlockCollection { imageAccessors.SelectMany(item => item.GetSubBlocks(bounds, scale, eps)).Distinct() };

            ImageAccessorCollection resultCollection = new ImageAccessorCollection();

            foreach (var subBlock in subBlockCollection)
            {
                ImageSubBlockCollection setCollection = new ImageSubBlockCollection { subBlock };
                SubsetBounds subBlockBounds = subBlock.Bounds.Clone();
                if (bounds != null)
                {
                    subBlockBounds.Intersect(bounds);
                }
                else if (localBounds != null)
                {
                    subBlockBounds.Intersect(localBounds);
                }

                // A subblock that touches the requested bounds only at an empty range would
                // produce a zero-sized accessor, so it is skipped.
                if (!subBlockBounds.Any(range => range.Size == 0))
                {
                    var subAccessor = new ImageAccessor(setCollection, subBlockBounds);

                    // That's the important issue! The resulting system makes no use of the subblocks, just their bounds.
                    if (subBlock.Bounds.Dimensionality > 2)
                    {
                        // Now split that subaccessor further according to all its dimensions.
                        // That's necessary since 3D subblocks (STC) or 4D (T-STC) subblocks result
                        // in a similar accessor with those dimensions.
                        var subAccessors = subAccessor.Split2d(subBlock.Bounds);
                        foreach (var accessorItem in subAccessors)
                        {
                            // But need to stick to the original container for the next splitting later.
                            accessorItem.container = this.container;
                            resultCollection.Add(accessorItem);
                        }
                    }
                    else
                    {
                        // But need to stick to the original container for the next splitting later.
                        subAccessor.container = this.container;
                        resultCollection.Add(subAccessor);
                    }
                }
            }

            return resultCollection;
        }

        /// <summary>
        /// Adds the image accessors.
        /// </summary>
        /// <param name="imageAccessors">The image accessors.</param>
        /// <param name="bounds">The bounds.</param>
        /// <param name="dimensions">The dimensions to consider.</param>
        /// <param name="startDimensionIndex">Start index.</param>
        /// <param name="clusterDimensions">Clustering dimensions.</param>
        public void AddImageAccessors(ImageAccessorCollection imageAccessors, SubsetBounds bounds, ImageDimension[] dimensions, int startDimensionIndex, ImageDimension[] clusterDimensions)
        {
            this.AddImageAccessors(imageAccessors, bounds, dimensions, startDimensionIndex, clusterDimensions, null, true);
        }

        /// <summary>
        /// Adds the image accessors.
        /// </summary>
        /// <param name="imageAccessors">The image accessors.</param>
        /// <param name="bounds">The bounds.</param>
        /// <param name="dimensions">The dimensions to consider.</param>
        /// <param name="startDimensionIndex">Start index.</param>
        /// <param name="clusterDimensions">Clustering dimensions.</param>
        /// <param name="validate">Delegate used to check if accessor shall be added.</param>
        /// <param name="assignPrivateSubblocks">Controls whether the subblocks are forwarded to the created instances. Setting them to false is useful when splitting an accessor.</param>
        public void AddImageAccessors(ImageAccessorCollection imageAccessors, SubsetBounds bounds, ImageDimension[] dimensions, int startDimensionIndex, ImageDimension[] clusterDimensions, CheckIfIndexValid validate, bool assignPrivateSubblocks)
        {
            if (dimensions == null)
            {
                dimensions = bounds.GetContainedDimensions(false);
            }

            // Every listed dimension has now been fixed to one index, so the bounds describe one
            // result accessor.
            if (startDimensionIndex >= dimensions.Length)
            {
                var imageAccessor = new ImageAccessor(bounds);
                imageAccessor.container = this.container;
                if (assignPrivateSubblocks)
                {
                    imageAccessor.privateSubBlocks = this.privateSubBlocks;
                }

                imageAccessors.Add(imageAccessor);
                return;
            }

            var dimension = dimensions[startDimensionIndex];

            var range = bounds.GetRange(dimensions[startDimensionIndex]);
            // A dimension missing from the bounds, or one kept as a cluster, is not split.
            // Recursion just moves on to the next dimension.
            bool skipDim = range == null;
            
            if (!skipDim && clusterDimensions != null)
            {
                for (int i = 0; i < clusterDimensions.Length; i++)
                {
                    if (clusterDimensions[i] == dimension)
                    {
                        skipDim = true;
                        break;
                    }
                }
            }

            if (skipDim)
            {
                // The validate delegate and the subblock forwarding choice carry on to the
                // remaining dimensions.
                this.AddImageAccessors(imageAccessors, bounds, dimensions, startDimensionIndex + 1, clusterDimensions, validate, assignPrivateSubblocks);
                return;
            }

            for (int i = range.Start; i < range.Start + range.Size; i++)
            {
                if (validate == null || validate.Invoke(range.Dimension, i))
                {
                    var bounds2 = bounds.Clone();
                    bounds2.SetStart(range.Dimension, i);
                    bounds2.SetSize(range.Dimension, 1);
                    this.AddImageAccessors(imageAccessors, bounds2, dimensions, startDimensionIndex + 1, clusterDimensions, validate, assignPrivateSubblocks);
                }
            }
        }

        /// <summary>
        /// Splits the image accessor into a collection of three dimensional accessors.
        /// </summary>
        /// <param name="imageDimension">The image dimension to consider as the base dimension.</param>
        /// <returns>Split image accessor collection.</returns>
        public ImageAccessorCollection Split3d(ImageDimension imageDimension)
        {
            return Split3d(imageDimension, localBounds);
        }

        /// <summary>
        /// Splits the image accessor into a collection of three dimensional accessors.
        /// </summary>
        /// <param name="imageDimension">The image dimension to consider as the base dimension.</param>
        /// <param name="bounds">The bounds.</param>
        /// <returns>Split image accessor collection.</returns>
        public ImageAccessorCollection Split3d(ImageDimension imageDimension, SubsetBounds bounds)
        {
            return Split3d(imageDimension, bounds, null, false);
        }

        /// <summary>
        /// Splits the image accessor into a collection of three dimensional accessors.
        /// </summary>
        /// <param name="imageDimension">The image dimension to consider as the base dimension.</param>
        /// <param name="bounds">The bounds.</param>
        /// <param name="referenceDimensions">The reference dimensions.</param>
        /// <param name="includeM">Flag indicating whether M dimension should be included.</param>
        /// <returns>Split image accessor collection.</returns>
        public ImageAccessorCollection Split3d(ImageDimension imageDimension, SubsetBounds bounds, ImageDimension[] referenceDimensions, bool includeM)
        {
            bounds = SubsetBounds.GetEffectiveBounds(localBounds, bounds, BoundsOrigin.Absolute);
            ImageAccessorCollection imageAccessors = new ImageAccessorCollection();
            ImageDimension[] imageDimensions = referenceDimensions ?? bounds.GetContainedDimensions(false, includeM);

            ImageDimension[] clusterDimensions = null;

            switch (imageDimension)
            {
                case ImageDimension.C:
                case ImageDimension.H:
                case ImageDimension.I:
                case ImageDimension.R:
                case ImageDimension.T:
                case ImageDimension.V:
                case ImageDimension.Z:
                    // The base dimension is kept whole in each result, so each result holds the
                    // full stack along it. M and S are not in this list and are split.
                    clusterDimensions = new ImageDimension[] { imageDimension };
                    break;
            }

            this.AddImageAccessors(imageAccessors, bounds, imageDimensions, 0, clusterDimensions, null, true);
            return imageAccessors;
        }

        /// <summary>
        /// Splits the image accessor into a collection of three dimensional accessors only considering 
        /// those dimensions where subblocks are available.
        /// The dimension to consider in any case is given by the specified dimension.
        /// </summary>
        /// <param name="imageDimension">The image dimension to consider for splitting.</param>
        /// <returns>Split image accessor collection.</returns>
        public ImageAccessorCollection Split3dBySubBlocks(ImageDimension imageDimension)
        {
            return Split3dBySubBlocks(imageDimension, Bounds, 1, 0.01);
        }

        /// <summary>
        /// Splits the image accessor into a collection of three dimensional accessors only considering 
        /// those dimensions where subblocks are available.
        /// The dimension to consider in any case is given by the specified dimension.
        /// </summary>
        /// <param name="imageDimension">The image dimension to consider for splitting.</param>
        /// <param name="bounds">The bounds.</param>
        /// <returns>Split image accessor collection.</returns>
        public ImageAccessorCollection Split3dBySubBlocks(ImageDimension imageDimension, SubsetBounds bounds)
        {
            return Split3dBySubBlocks(imageDimension, bounds, 1, 0.01);
        }

        /// <summary>
        /// Splits the image accessor into a collection of three dimensional accessors only considering 
        /// those dimensions where subblocks are available.
        /// The dimension to consider in any case is given by the specified dimension.
        /// </summary>
        /// <param name="imageDimension">The image dimension to consider for splitting.</param>
        /// <param name="bounds">The bounds.</param>
        /// <param name="scale">The scale.</param>
        /// <param name="eps">The epsilon value.</param>
        /// <returns>Split image accessor collection.</returns>
        public ImageAccessorCollection Split3dBySubBlocks(ImageDimension imageDimension, SubsetBounds bounds, double scale, double eps)
        {
            ImageAccessorCollection collection = Split3d(imageDimension, bounds, null, true);
            GetSubBlocks(bounds, scale, eps);
            // Looping backwards keeps the indices of the items not yet visited valid while empty
            // items are removed.
            for (int i = collection.Count - 1; i >= 0; i--)
            {
                var subAccessor = collection[i];
                var setCollection = new ImageSubBlockCollection { subAccessor.GetSubBlocks(null, scale, eps).Where(s => s.PyramidType == PyramidType.None) };
                bool anyResult = setCollection.Any();

                if (!anyResult)
                {
                    collection.RemoveAt(i);
                    continue;
                }

                SubsetBounds setBounds = setCollection.GetBounds();
                // Each remaining accessor is shrunk to exactly the area its non-pyramid subblocks
                // cover.
                subAccessor.localBounds = setBounds;
            }

            return collection;
        }

        /// <summary>
        /// Gets the histogram of the image data or null in case of an error.
        /// </summary>
        /// <param name="evaluationMode">Histogram creation semantics determines how to deal with a multichannel image.</param>
        /// <returns>Collection of histograms.</returns>
        [CanBeNull]
        public HistogramCollection GetHistogram(StatisticsEvaluationMode evaluationMode = StatisticsEvaluationMode.ComponentWise)
        {
            // 65536 is the histogram length used by default. The -1 is passed through to the
            // subblocks as the maximum 2D data size.
            return GetHistogram(65536, -1, evaluationMode, true);
        }

        /// <summary>
        /// Gets the histogram of the image data or null in case of an error.
        /// </summary>
        /// <param name="histogramLength">Count of validity of 1D element ranges this corresponds to the maximum length of the histogram vector.</param>
        /// <param name="maximum2dDataSize">How big the count of pixels to process may become at most.</param>
        /// <param name="evaluationMode">Histogram creation semantics determines how to deal with a multichannel image.</param>
        /// <param name="scaleHistogram">Supply either an increment coefficient for the 'bucket' of the histogram.</param>
        /// <returns>Collection of histograms.</returns>
        [CanBeNull]
        public HistogramCollection GetHistogram(int histogramLength, int maximum2dDataSize, StatisticsEvaluationMode evaluationMode, bool scaleHistogram)
        {
            object lockObj = new object();
            // The tolerance of 0.00001 around scale 1 keeps only full-resolution blocks, so
            // pyramid levels are not counted twice.
            var subBlocks = this.GetSubBlocks(Bounds, 1, 0.00001);
            if (subBlocks != null)
            {
                HistogramCollection mergedHistograms = null;
                // Twice the processor count is only the number of partitions. Parallel.For still
                // decides how many of them run at once.
                int threadCount = 2 * Environment.ProcessorCount;
                // The blocks are dealt out in equal strides, one per work item, and the last work
                // item also takes the remainder. With 100 blocks and 8 work items the stride is
                // 12, so items 0 to 6 take 12 blocks each and item 7 takes 16. If there are fewer
                // blocks than work items the stride is 0, and the last item then processes every
                // block alone.
                int stratumSize = subBlocks.Count / threadCount;

                Parallel.For(
                     0,
                     threadCount,
                     j =>
                     {
                         int start = j * stratumSize;
                         int localEnd = j == threadCount - 1 ? subBlocks.Count : start + stratumSize;
                         for (int i = start; i < localEnd; i++)
                         {
                             var block = subBlocks[i];

                             if (block != null)
                             {
                                 var histogram = block.GetHistogram(
                                     histogramLength, maximum2dDataSize, evaluationMode, scaleHistogram);
                                 
                                 if (histogram != null)
                                 {
                                     // Each block is read in parallel, but the shared merged
                                     // collection is created and merged under one lock. Two
                                     // threads must never both see null and each create their own
                                     // collection.
                                     lock (lockObj)
                                     {
                                         if (mergedHistograms == null)
                                         {
                                             // The first histogram to arrive becomes the base of
                                             // the merge, so the channel count of the result is
                                             // taken from that block.
                                             mergedHistograms = new HistogramCollection(histogram);
                                         }
                                         else
                                         {
                                             // Only channels present in both collections are
                                             // merged. Extra channels from later blocks are
                                             // dropped, so blocks with differing channel counts
                                             // give a result as wide as the first one.
                                             int count = Math.Min(mergedHistograms.Count, histogram.Count);
                                             for (int k = 0; k < count; k++)
                                             {
                                                 mergedHistograms[k].Merge(histogram[k]);
                                             }
                                         }
                                     }
                                 }
                             }
                         }
                     });

                // This is null when no block returned a histogram, including when there are no
                // subblocks at all.
                return mergedHistograms;
            }

            return null;
        }

        /// <summary>
        /// In an image accessor that is being split into multiple accessors this function 
        /// gets the specified item for further processing.
        /// </summary>
        /// <returns>The image accessor.</returns>
        public ImageAccessor GetCenterImageAccessor()
        {
            return GetCenterImageAccessor(null, new[] { ImageDimension.M, ImageDimension.S });
        }

        /// <summary>
        /// In an image accessor that is being split into multiple accessors this function 
        /// gets the specified item for further processing.
        /// </summary>
        /// <param name="bounds">The underlying bounds for the decision process.</param>
        /// <param name="clusterDimensions">The dimensions that may be selected as a cluster rather than choosing a single value.</param>
        /// <returns>The image accessor.</returns>
        public ImageAccessor GetCenterImageAccessor(SubsetBounds bounds, ImageDimension[] clusterDimensions)
        {
            if (bounds == null)
            {
                bounds = localBounds;
            }

            // In case we already have an XY image then nothing to do
            // otherwise pick the center item of each range.
            ImageAccessor result;
            // An accessor that is already plain XY is returned itself, not a copy, so callers can
            // get this very instance back.
            if (bounds.Dimensionality == 2 && bounds.Contains(ImageDimension.X) && bounds.Contains(ImageDimension.Y))
            {
                if (localBounds.Dimensionality == 2)
                {
                    return this;
                }

                result = CreateAccessor(bounds);
            }
            else
            {
                var temporarySubset = bounds.Clone();
                foreach (var range in bounds)
                {
                    bool preserve = false;

                    if (range != null)
                    {
                        if (range.Dimension != ImageDimension.X && range.Dimension != ImageDimension.Y)
                        {
                            if (range.Size > 1)
                            {
                                preserve = false;
                                if (clusterDimensions != null)
                                {
                                    for (int i = 0; i < clusterDimensions.Length; i++)
                                    {
                                        if (clusterDimensions[i] == range.Dimension)
                                        {
                                            preserve = true;
                                            break;
                                        }
                                    }
                                }

                                if (!preserve)
                                {
                                    // Each dimension that is not a cluster is reduced to its
                                    // middle index. For example, Start 4 and Size 5 gives 6, and
                                    // Start 0 and Size 4 gives 2.
                                    temporarySubset.SetStart(range.Dimension, range.Start + (range.Size / 2));
                                    temporarySubset.SetSize(range.Dimension, 1);
                                }

                                // Always pick the first item,
                                // that will be the one with the saved settings
                                // hence display the same as the normal image on which b-scanning
                                // might have been applied.
                                if (range.Dimension == ImageDimension.B)
                                {
                                    // B and T override the middle index with the first one. When
                                    // they are clustered, only the start is reset while the size
                                    // stays.
                                    temporarySubset.SetStart(range.Dimension, range.Start);
                                }

                                // Pick the first time point to ensure that displayed metadata are consistent with actual temporal displays.
                                if (range.Dimension == ImageDimension.T)
                                {
                                    temporarySubset.SetStart(range.Dimension, range.Start);
                                }
                            }
                        }
                    }
                }

                result = CreateAccessor(temporarySubset);
            }

            return result;
        }

        /// <summary>
        /// Computes the number of accessed pixel on basis of an image subset.
        /// </summary>
        /// <returns>Estimated amount of accessed pixels.</returns>
        public long GetDataSizeInPixels()
        {
            return GetDataSizeInPixels(null);
        }

        /// <summary>
        /// Computes the number of accessed pixel within an image subset.
        /// </summary>
        /// <remarks>
        /// Note, the bounds always refers to the local dimensions of the original coordinate system of the entity.
        /// Please refer to <see cref="ImageSubBlock.CopyPixelsToBuffer(SubsetBounds,int,Int32Rect,IntPtr,int,int,PixelType,Int32Rect,Int32Rect,DataMapping,BoundsOrigin,System.Threading.CancellationToken)"/>
        /// for more information about bounds.
        /// </remarks>
        /// <param name="bounds">Subset bounds of input.</param>
        /// <returns>Estimated amount of accessed pixels.</returns>
        public long GetDataSizeInPixels(SubsetBounds bounds)
        {
            // The size counts the centre plane only, with tiles and scenes kept whole. It is not
            // the full multidimensional volume.
            ImageAccessor actualCopiedInputImageAccessor = this.GetCenterImageAccessor(bounds, new[] { ImageDimension.M, ImageDimension.S });

            return actualCopiedInputImageAccessor.Bounds.GetTotalSize();
        }

        /// <summary>
        /// Computes the minimum amount of memory to be accessed when processing this accessor.
        /// </summary>
        /// <returns>Estimated amount in bytes.</returns>
        public long GetDataSizeInBytes()
        {
            return GetDataSizeInBytes(null);
        }

        /// <summary>
        /// Computes the minimum amount of memory to be accessed when providing a buffer for the given image subset.
        /// </summary>
        /// <remarks>
        /// Note, the bounds always refers to the local dimensions of the original coordinate system of the entity.
        /// Please refer to <see cref="ImageSubBlock.CopyPixelsToBuffer(SubsetBounds,int,Int32Rect,IntPtr,int,int,PixelType,Int32Rect,Int32Rect,DataMapping,BoundsOrigin,System.Threading.CancellationToken)"/>
        /// for more information about bounds.
        /// </remarks>
        /// <param name="bounds">Subset bounds of input.</param>
        /// <returns>Estimated amount in bytes.</returns>
        public long GetDataSizeInBytes(SubsetBounds bounds)
        {
            // The byte count uses the pixel type of the first subblock for all pixels.
            return this.GetDataSizeInPixels(bounds) * PixelHelper.GetBytesPerPixel(this.PixelType);
        }

        /// <summary>
        /// Fills with the specified normalized -FLT_MAX..FLT_MAX value.
        /// </summary>
        /// <remarks><para>The support is not complete!</para><para>It is fully supported (also normalization corrected) only:</para><para>- for 3-channel images,</para><para>- for 4-channel images</para></remarks>
        /// <param name="value">The value.</param>
        public void Fill(float value)
        {
            foreach (var subBlock in GetSubBlocks())
            {
                subBlock.Fill(value);
            }
        }

        /// <summary>
        /// Fills the specified normalized -FLT_MAX..FLT_MAX values array.
        /// </summary>
        /// <param name="red">The normalized red value.</param>
        /// <param name="green">The normalized green value.</param>
        /// <param name="blue">The normalized blue value.</param>
        public void Fill(float red, float green, float blue)
        {
            foreach (var subBlock in GetSubBlocks())
            {
                subBlock.Fill(red, green, blue);
            }
        }

        /// <summary>
        /// Gets the accessors bounds.
        /// </summary>
        /// <returns>Subset bounds.</returns>
        public SubsetBounds GetBounds()
        {
            return Bounds.Clone();
        }

        /// <summary>
        /// Collects the subblocks that are supposed to cover the complete area within the supplied bounds.
        /// </summary>
        /// <param name="bounds">Bounds to look for.</param>
        /// <param name="scale">Scale to look for.</param>
        /// <param name="match">Item to look for.</param>
        /// <returns>Collection of subblocks.</returns>
        public ImageSubBlockCollection GetSubBlocksCoveringBounds(SubsetBounds bounds, double scale, Predicate<ImageSubBlock> match)
        {
            return this.InternalGetSubBlocksCoveringBounds(bounds, scale, match, false);
        }

        /// <summary>
        /// Collects the subblocks that are intersected by and located inside the bounds of the accessor.
        /// </summary>
        /// <returns>Collection of subblocks.</returns>
        public ImageSubBlockCollection GetSubBlocks()
        {
            return this.InternalGetSubBlocks(localBounds, double.NaN, double.NaN);
        }

        /// <summary>
        /// Collects the subblocks that are intersected by the bounds.
        /// </summary>
        /// <param name="bounds">Bounds to look for.</param>
        /// <returns>Collection of subblocks.</returns>
        public ImageSubBlockCollection GetSubBlocks(SubsetBounds bounds)
        {
            return this.InternalGetSubBlocks(bounds, double.NaN, double.NaN);
        }

        /// <summary>
        /// Collects the subblocks that are intersected by the bounds within the scale and eps limit.
        /// </summary>
        /// <param name="bounds">Bounds to look for.</param>
        /// <param name="scale">Scale to look for.</param>
        /// <param name="eps">Epsilon value to use.</param>
        /// <returns>Collection of subblocks.</returns>
        public ImageSubBlockCollection GetSubBlocks(SubsetBounds bounds, double scale, double eps)
        {
            return this.InternalGetSubBlocks(bounds, scale, eps);
        }

        /// <summary>
        /// Collects the subblocks for the accessor.
        /// </summary>
        /// <param name="bounds">Bounds to use.</param>
        /// <param name="origin">Origin of the bounds.</param>
        /// <param name="scale">The scale.</param>
        /// <returns>Collection of subblocks.</returns>
        public ImageSubBlockCollection GetEffectiveCenterSubBlocks(ref SubsetBounds bounds, BoundsOrigin origin, double scale)
        {
            return this.InternalGetEffectiveCenterSubBlocks(ref bounds, origin, scale, false);
        }

        /// <summary>
        /// Makes space in order to compensate memory consumption for image data caching (delegation).
        /// </summary>
        /// <param name="level">The force level 0..100.</param>
        /// <returns>The difference of the available physical memory before and after the call.</returns>
        public long MakeSpace(int level)
        {
            long before = MemoryInfo.CurrentAvailablePhysicalMemory;

            // Remove demand-loaded image pixels that are in excess.
            foreach (ImageSubBlock subBlock in GetSubBlocks())
            {
                subBlock.MakeSpace(level);
            }

            long after = MemoryInfo.CurrentAvailablePhysicalMemory;
            long delta = before - after;
            return delta;
        }

        /// <summary>
        /// Begins the data access semaphore.
        /// Note this call may not check the upper bound for the semaphore count to achieve some speed while accessing the pixels.
        /// After the accessor is not needed any longer, <see cref="ImageSubBlock.EndImageDataAccess"/> <b>must</b>
        /// be called for all corresponding subblocks.
        /// </summary>
        public void BeginImageDataAccess()
        {
            foreach (ImageSubBlock subBlock in GetSubBlocks())
            {
                subBlock.BeginImageDataAccess();
            }
        }

        /// <summary>
        /// Sets the container reference of this instance.
        /// </summary>
        /// <param name="container">The referring container.</param>
        public void SetContainerImageReference(IImageContainer container)
        {
            this.container = container;
        }

        /// <summary>
        /// Returns a subblock collection instance that may be modified.
        /// </summary>
        /// <returns>The subblocks that are referenced by this instance.</returns>
        public ImageSubBlockCollection GetAllSubBlocks()
        {
            if (privateSubBlocks != null)
            {
                return privateSubBlocks;
            }

            var container = Container;
            if (container != null)
            {
                return container.SubBlocks;
            }

            // Remark: Do not return a null object to avoid null checks elsewhere.
            return new ImageSubBlockCollection();
        }

        /// <summary>
        /// This method returns the most appropriate subblocks for a certain scale value
        /// </summary>
        /// <param name="bounds">Bounds location, therefore local coordinate system. May not be null. May be modified (center local interception only).</param>
        /// <param name="origin">Origin of the bounds.</param>
        /// <param name="scale">The requested scale value.</param>
        /// <param name="includeLowerScales">Include all sub blocks with a lower scale than the minimum.</param>
        /// <returns>The best fitting subblocks.</returns>
        internal ImageSubBlockCollection InternalGetEffectiveCenterSubBlocks(ref SubsetBounds bounds, BoundsOrigin origin, double scale, bool includeLowerScales)
        {
            // Be careful: the call modifies the passed arguments!
            bounds = SubsetBounds.GetEffectiveBounds(localBounds, bounds, origin);

            // Tiles and scenes stay whole, so that all tiles of the centre plane can be combined
            // into one output.
            var imageAccessor = GetCenterImageAccessor(bounds, new[] { ImageDimension.M, ImageDimension.S });
            var effectiveSubsetBounds = localBounds.Clone();
            effectiveSubsetBounds.Intersect(bounds);
            effectiveSubsetBounds.Intersect(imageAccessor.Bounds);

            // Collect appropriate subblocks (lessening criterion: scale are closest and spatially overlapping each other).
            var resultingSubBlocks = imageAccessor.InternalGetSubBlocksCoveringBounds(effectiveSubsetBounds, scale, t => t.HasPixels, includeLowerScales);
            return GetSortedCollection(resultingSubBlocks);
        }

        /// <summary>
        /// This method returns the subblocks that may be used to represent the considered bounds.
        /// </summary>
        /// <param name="bounds">Bounds.</param>
        /// <param name="scale">Scale.</param>
        /// <param name="match">Filter item used to match the candidates against.</param>
        /// <param name="includeLowerScales">Include all sub blocks with a lower scale than the minimum.</param>
        /// <returns>The collection of candidates.</returns>
        internal ImageSubBlockCollection InternalGetSubBlocksCoveringBounds(SubsetBounds bounds, double scale, Predicate<ImageSubBlock> match, bool includeLowerScales)
        {
            var subBlocks = GetAllSubBlocks();
            if (subBlocks != null)
            {
                return subBlocks.InternalGetSubsetCoveringBounds(bounds, scale, match, includeLowerScales);
            }

            return new ImageSubBlockCollection();
        }

        /// <summary>
        /// Disposes the private subblocks if allowed and releases the private metadata.
        /// </summary>
        /// <param name="disposing">If set to <c>true</c> this method is called from <see cref="IDisposable.Dispose"/>.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (privateSubBlocks != null)
            {
                // Subblocks are only disposed when this accessor created them. Shared or container
                // subblocks are only dropped from this accessor.
                if (this.AllowPrivateSubblockDisposal)
                {
                    privateSubBlocks.DisposeAll();
                }
            }

            privateSubBlocks = null;

            this.DisposeMetadata();
        }

        /// <summary>
        /// Collects the subblocks that are intersected by the bounds and match scale and eps parameter.
        /// </summary>
        /// <param name="bounds">The bounds.</param>
        /// <param name="scale">The scale.</param>
        /// <param name="eps">The eps.</param>
        /// <returns>Collection of subblocks.</returns>
        private ImageSubBlockCollection InternalGetSubBlocks(SubsetBounds bounds, double scale, double eps)
        {
            var subBlocks = GetAllSubBlocks();
            // An accessor with no subblocks of its own and no container yields an empty
            // collection, never null.
            if (subBlocks == null || subBlocks.Count == 0)
            {
                return new ImageSubBlockCollection();
            }

            // First fetch all subblocks that intersect this accessor.
            var resultSubBlocks = subBlocks;

            // Selection against scale is optional.
            var effectiveBounds = new SubsetBounds();
            // Collection filtering uses an intersection with the local bounds, so requests outside
            // the accessor return nothing from there.
            effectiveBounds.Union(localBounds);
            if (bounds != null)
            {
                effectiveBounds.Intersect(bounds);
            }

            if (!double.IsNaN(scale))
            {
                resultSubBlocks = resultSubBlocks.GetSubset(effectiveBounds, scale, eps);
            }
            else
            {
                resultSubBlocks = resultSubBlocks.GetSubset(effectiveBounds);
            }

            return resultSubBlocks;
        }

        /// <summary>
        /// Gets a subblock collection that is sorted by s, scale, m in that order. It's non-destructive.
        /// </summary>
        /// <param name="subBlocks">Collection to sort as defined above.</param>
        /// <returns>Sorted collection as defined above.</returns>
        private static ImageSubBlockCollection GetSortedCollection(ImageSubBlockCollection subBlocks)
        {
            // With fewer than two items the same collection instance is returned. Otherwise the
            // result is a new collection.
            if (subBlocks.Count < 2)
            {
                return subBlocks;
            }

            // Sorting by scene, then scale, then tile makes index 0 the lowest scene at the lowest
            // scale.
            var sorted = subBlocks.OrderBy(b => b.Bounds.StartS).ThenBy(b => b.Scale).ThenBy(b => b.Bounds.StartM);
            return new ImageSubBlockCollection { sorted };
        }

        #region Overloaded arithmetic operators

        /// <summary>
        /// Overloading of the addition operator.
        /// </summary>
        /// <param name="a">Left side of addition.</param>
        /// <param name="b">Right side of addition.</param>
        /// <returns>Instance of <see cref="ImageAccessor"/>.</returns>
        public static ImageAccessor operator +(ImageAccessor a, ImageAccessor b)
        {
            return Arithmetic(Operation.Addition, a, b) as ImageAccessor;
        }

        /// <summary>
        /// Overloading of the addition operator.
        /// </summary>
        /// <param name="a">Left side of addition.</param>
        /// <param name="b">Right side of addition.</param>
        /// <returns>Instance of <see cref="ImageAccessor"/>.</returns>
        public static ImageAccessor operator +(ImageAccessor a, double b)
        {
            // For image-with-scalar forms, the scalar is passed first, in the same order as the
            // scalar-first overloads.
            return Arithmetic(Operation.Addition, b, a) as ImageAccessor;
        }

        /// <summary>
        /// Overloading of the addition operator.
        /// </summary>
        /// <param name="a">Left side of addition.</param>
        /// <param name="b">Right side of addition.</param>
        /// <returns>Instance of <see cref="ImageAccessor"/>.</returns>
        public static ImageAccessor operator +(double a, ImageAccessor b)
        {
            return Arithmetic(Operation.Addition, a, b) as ImageAccessor;
        }

        /// <summary>
        /// Overloading of the subtraction operator.
        /// </summary>
        /// <param name="a">Left side of subtraction.</param>
        /// <param name="b">Right side of subtraction.</param>
        /// <returns>Instance of <see cref="ImageAccessor"/>.</returns>
        public static ImageAccessor operator -(ImageAccessor a, ImageAccessor b)
        {
            return Arithmetic(Operation.Subtraction, a, b) as ImageAccessor;
        }

        /// <summary>
        /// Overloading of the subtraction operator.
        /// </summary>
        /// <param name="a">Left side of subtraction.</param>
        /// <param name="b">Right side of subtraction.</param>
        /// <returns>Instance of <see cref="ImageAccessor"/>.</returns>
        public static ImageAccessor operator -(ImageAccessor a, double b)
        {
            // Subtracting a scalar is sent as adding its negation. For example, image - 3 becomes
            // Addition with -3.
            return Arithmetic(Operation.Addition, -b, a) as ImageAccessor;
        }

        /// <summary>
        /// Overloading of the subtraction operator.
        /// </summary>
        /// <param name="a">Left side of subtraction.</param>
        /// <param name="b">Right side of subtraction.</param>
        /// <returns>Instance of <see cref="ImageAccessor"/>.</returns>
        public static ImageAccessor operator -(double a, ImageAccessor b)
        {
            return Arithmetic(Operation.Subtraction, a, b) as ImageAccessor;
        }

        /// <summary>
        /// Overloading of the multiplication operator.
        /// </summary>
        /// <param name="a">Left side of multiplication.</param>
        /// <param name="b">Right side of multiplication.</param>
        /// <returns>Instance of <see cref="ImageAccessor"/>.</returns>
        public static ImageAccessor operator *(ImageAccessor a, ImageAccessor b)
        {
            return Arithmetic(Operation.Multiplication, a, b) as ImageAccessor;
        }

        /// <summary>
        /// Overloading of the multiplication operator.
        /// </summary>
        /// <param name="a">Left side of multiplication.</param>
        /// <param name="b">Right side of multiplication.</param>
        /// <returns>Instance of <see cref="ImageAccessor"/>.</returns>
        public static ImageAccessor operator *(ImageAccessor a, double b)
        {
            return Arithmetic(Operation.Multiplication, b, a) as ImageAccessor;
        }

        /// <summary>
        /// Overloading of the multiplication operator.
        /// </summary>
        /// <param name="a">Left side of multiplication.</param>
        /// <param name="b">Right side of multiplication.</param>
        /// <returns>Instance of <see cref="ImageAccessor"/>.</returns>
        public static ImageAccessor operator *(double a, ImageAccessor b)
        {
            return Arithmetic(Operation.Multiplication, a, b) as ImageAccessor;
        }

        /// <summary>
        /// Overloading of the division operator.
        /// </summary>
        /// <param name="a">Left side of division.</param>
        /// <param name="b">Right side of division.</param>
        /// <returns>Instance of <see cref="ImageAccessor"/>.</returns>
        public static ImageAccessor operator /(ImageAccessor a, ImageAccessor b)
        {
            return Arithmetic(Operation.Division, a, b) as ImageAccessor;
        }

        /// <summary>
        /// Overloading of the division operator.
        /// </summary>
        /// <param name="a">Left side of division.</param>
        /// <param name="b">Right side of division.</param>
        /// <returns>Instance of <see cref="ImageAccessor"/>.</returns>
        public static ImageAccessor operator /(ImageAccessor a, double b)
        {
            // Dividing by a scalar is sent as multiplying by its reciprocal. For example, image /
            // 4 becomes Multiplication by 0.25.
            return Arithmetic(Operation.Multiplication, 1 / b, a) as ImageAccessor;
        }

        /// <summary>
        /// Overloading of the division operator.
        /// </summary>
        /// <param name="a">Left side of division.</param>
        /// <param name="b">Right side of division.</param>
        /// <returns>Instance of <see cref="ImageAccessor"/>.</returns>
        public static ImageAccessor operator /(double a, ImageAccessor b)
        {
            return Arithmetic(Operation.Division, a, b) as ImageAccessor;
        }

        private static object Arithmetic(Operation operation, params object[] inputs)
        {
            // The scalar operand is 0 here. Scalar values travel inside the inputs array instead.
            return Arithmetic(operation, 0, inputs);
        }

        /// <summary>
        /// Calls the static arithmetic operations.
        /// </summary>
        /// <param name="operation">The operation.</param>
        /// <param name="operand">The operand.</param>
        /// <param name="inputs">The inputs.</param>
        /// <returns>Input image.</returns>
        private static object Arithmetic(Operation operation, double operand, params object[] inputs)
        {
            // The arithmetic is called by reflection; ScalarArithmetic is in the one library that
            // holds this class. A missing method only fails when an operator is used.
            return typeof(ImageAccessor).Assembly.GetType("Zenlelio.Micro.Processing.ScalarArithmetic")
                .InvokeMember("Execute", BindingFlags.InvokeMethod | BindingFlags.Static | BindingFlags.Public, null, null, new object[] { operation, operand, inputs }, CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
