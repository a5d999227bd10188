/*
 * Turns in-memory 2D and 3D images, accessors and sub-blocks into ImageDocument instances and can
 * open them through OpenDocumentsManager. Data moves in a chain: an image is copied into a
 * standalone ImageAccessor, with its border if asked. The accessor's sub-block collection then
 * goes into the document, and UpdateMetadata aligns the pixel type, bit count and first channel
 * display setting with that data. Only adding and refreshing documents are sent to the application
 * dispatcher, through Invoke at Send priority; pixel copying and metadata updates run on the
 * calling thread. The append methods add more sub-blocks to an existing document, then recalculate
 * bounds and raise a data-changed notification. Each new block goes after the document's current
 * extent in a chosen dimension, or at starts taken from given bounds.
 */
namespace Zenlelio.Micro.Processing
{
	using System;
	using System.Threading;
	using System.Windows;
	using System.Windows.Threading;
	using global::Zenlelio.Micro;
	using global::CyriTix;
	using global::CyriTix.Primitives;
	using global::CyriTix.View;
	using global::Zenlelio.Micro.Metadata;
	using global::Zenlelio.Micro.Reflection;

	/// <summary>
	/// Offers helper methods for constructing debug documents
	/// from in-memory primitives and accessors.
	/// </summary>
	public class ImageDebugger
	{
        /// <summary>
        /// Creates an empty document on the dispatcher thread, registers it with
        /// OpenDocumentsManager and hands it back to the caller.
        /// </summary>
        public static ImageDocument AddImageDocumentToContainerArea()
        {
            // Dispatcher.Invoke blocks the caller until the delegate has run on the UI thread. Its
            // object result is cast back with as, so the value returned is the document the
            // delegate created and registered.
            ImageDocument resultImageDocument = Application.Current.Dispatcher.Invoke(DispatcherPriority.Send, new Func<object>(() =>
            {
                var imageDocument = new ImageDocument();
                OpenDocumentsManager.Instance.AddDocument(imageDocument);
                return imageDocument;
            })) as ImageDocument;

            return resultImageDocument; 
        }

        /// <summary>
        /// Registers an existing document on the dispatcher thread and waits until that is done, so
        /// a worker thread can call it. The CreateDebugImageDocument overloads use it as their last
        /// step.
        /// </summary>
        public static void AddToContainerArea(ImageDocument image)
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(() =>
            {
                OpenDocumentsManager.Instance.AddDocument(image);                
            }));
        }

        /// <summary>
        /// Makes a document recompute its bounds and notify listeners on the dispatcher thread,
        /// even while its events are frozen.
        /// </summary>
        public static void RefreshImageDocument(ImageDocument image)
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(() =>
            {
               // The freeze is lifted around the recalculation and notification and put back only
               // if it was set before. A document that was not frozen therefore stays unfrozen
               // afterwards.
               var oldValue = image.AreEventsFrozen;
               image.FreezeEvents(false);
               image.RecalculateBounds();
               image.SetModified();
               image.RaiseDataChanged();
               if (oldValue == true)
               {
                   image.FreezeEvents(true);
               }
            }));
        }

		/// <summary>
		/// Creates a <see cref="ImageDocument"/> from the given parameters
		/// and shows it in the dispatcher thread.
		/// </summary>
		/// <param name="image">The image.</param>
		/// <param name="showBorder"><c>true</c> to show border.</param>
		public static void AddToContainerArea(Image3d image, bool showBorder)
		{
            // The new document is filled and added to the container area in one call. This
            // overload returns nothing, so the caller keeps no reference to the document; the
            // CreateDebugImageDocument overloads that return one are the alternative.
            var outputDocument = new ImageDocument();
            CreateDebugImageDocument(image, outputDocument, showBorder, true);
		}

		/// <summary>
		/// Creates a <see cref="ImageDocument"/> from the given parameters
		/// and shows it in the dispatcher thread.
		/// </summary>
		/// <param name="image">The image.</param>
		/// <param name="showBorder"><c>true</c> to show border.</param>
		public static void AddToContainerArea(Image2d image, bool showBorder)
		{
            var outputDocument = new ImageDocument();
			CreateDebugImageDocument(image, outputDocument, showBorder, true);
		}

		/// <summary>
		/// Creates a <see cref="ImageDocument"/> from the given parameters
		/// and shows it in the dispatcher thread.
		/// </summary>
		/// <param name="subBlocks">The image sub-blocks.</param>
		public static void AddToContainerArea(ImageSubBlockCollection subBlocks)
		{
            // The sub-blocks go straight into the new document without an accessor copy, through
            // the collection overload.
            var outputDocument = new ImageDocument();
			CreateDebugImageDocument(subBlocks, outputDocument, true);
		}

		/// <summary>
		/// Creates a <see cref="ImageDocument"/> from the given parameters
		/// and shows it in the dispatcher thread.
		/// </summary>
		/// <param name="subBlock">The image sub-block.</param>
		public static void AddToContainerArea(ImageSubBlock subBlock)
		{
            var outputDocument = new ImageDocument();
			CreateDebugImageDocument(subBlock, outputDocument, true);
		}

		/// <summary>
		/// Creates a <see cref="ImageDocument"/> from the given parameters
		/// and shows it in the dispatcher thread.
		/// </summary>
		/// <param name="imageAccessor">The image accessor.</param>
		public static void AddToContainerArea(ImageAccessor imageAccessor)
		{
            var outputDocument = new ImageDocument();
			CreateDebugImageDocument(imageAccessor, outputDocument, true);
		}

		/// <summary>
		/// Creates an accessor for debugging.
		/// </summary>
		/// <param name="image">The image to copy to the accessor.</param>
		/// <param name="showBorder"><c>true</c> to show border.</param>
		public static ImageAccessor CreateDebugImageAccessor(Image3d image, bool showBorder)
		{
			// show border by inflating the size with the border size
			Image3dBorder oldBorder = image.Border;
			// Inflating by the border makes the Width, Height and Depth read below cover the
			// border too, so the copy includes it. The image itself stays changed until the
			// matching DeflateSize call.
			if (showBorder) image.InflateSize(oldBorder);

			// The accessor gets the image's X and Y size, and SizeZ takes its depth, so every Z
			// plane of the image has a place in the accessor.
			SubsetBounds bounds = new SubsetBounds(image.Width, image.Height);
			bounds.SizeZ = image.Depth;

			ImageAccessor accessor = ImageAccessor.CreateStandaloneInstance(bounds, image.PixelType);
			// The box starts at the origin and spans the full, possibly inflated, width, height
			// and depth, so the whole image is copied.
			image.CopyPixelsTo(accessor, new Int32Box(0, 0, 0, image.Width, image.Height, image.Depth));

			// revert back the inflation due to showBorder
			if (showBorder) image.DeflateSize(oldBorder);

			return accessor;
		}
        

		/// <summary>
		/// Creates an accessor for debugging.
		/// </summary>
		/// <param name="image">The image to copy to the accessor.</param>
		/// <param name="showBorder"><c>true</c> to show border.</param>
		public static ImageAccessor CreateDebugImageAccessor(Image2d image, bool showBorder)
		{
			// show border by inflating the size with the border size
			Image2dBorder oldBorder = image.Border;
			// Same border handling as the 3D version, but only width and height go into the
			// bounds.
			if (showBorder) image.InflateSize(oldBorder);

			SubsetBounds bounds = new SubsetBounds(image.Width, image.Height);
			
			ImageAccessor accessor = ImageAccessor.CreateStandaloneInstance(bounds, image.PixelType);
			// The rectangle covers the full, possibly inflated, width and height from the origin.
			image.CopyPixelsTo(accessor, new System.Windows.Int32Rect(0, 0, image.Width, image.Height));

			// revert back the inflation due to showBorder
			if (showBorder) image.DeflateSize(oldBorder);

			return accessor;
		}

		/// <summary>
		/// Creates an image document for debugging.
		/// </summary>
		/// <param name="image">The image to copy to the accessor.</param>
		/// <param name="debugDocument">The debug <see cref="ImageDocument"/>.</param>
		/// <param name="showBorder"><c>true</c> to show border.</param>
		/// <param name="addToContainerArea"><c>true</c> adds it to the container area and shows it.</param>
		public static void CreateDebugImageDocument(Image3d image, ImageDocument debugDocument, bool showBorder, bool addToContainerArea)
		{
			// The border decision is made here, while the image is copied into an accessor. The
			// later steps see only the accessor.
			CreateDebugImageDocument(CreateDebugImageAccessor(image, showBorder), debugDocument, addToContainerArea);
		}

		/// <summary>
		/// Creates an image document for debugging.
		/// </summary>
		/// <param name="image">The image to copy to the accessor.</param>
		/// <param name="debugDocument">The debug <see cref="ImageDocument"/>.</param>
		/// <param name="showBorder"><c>true</c> to show border.</param>
		/// <param name="addToContainerArea"><c>true</c> adds it to the container area and shows it.</param>
		public static void CreateDebugImageDocument(Image2d image, ImageDocument debugDocument, bool showBorder, bool addToContainerArea)
		{
			CreateDebugImageDocument(CreateDebugImageAccessor(image, showBorder), debugDocument, addToContainerArea);
		}

		/// <summary>
		/// Creates an image document for debugging.
		/// </summary>
		/// <param name="imageAccessor">The image accessor to copy to the debug document.</param>
		/// <param name="debugDocument">The debug <see cref="ImageDocument"/>.</param>
		/// <param name="addToContainerArea"><c>true</c> adds it to the container area and shows it.</param>
		public static void CreateDebugImageDocument(ImageAccessor imageAccessor, ImageDocument debugDocument, bool addToContainerArea)
		{
			// The accessor itself is not stored. Its sub-block collection is passed on to the
			// collection overload, which fills the document.
			CreateDebugImageDocument(imageAccessor.GetSubBlocks(null), debugDocument, addToContainerArea);
		}

		/// <summary>
		/// Creates an image document for debugging.
		/// </summary>
		/// <param name="subBlock">The image sub-block to copy to the debug document.</param>
		/// <param name="debugDocument">The debug <see cref="ImageDocument"/>.</param>
		/// <param name="addToContainerArea"><c>true</c> adds it to the container area and shows it.</param>
		public static void CreateDebugImageDocument(ImageSubBlock subBlock, ImageDocument debugDocument, bool addToContainerArea)
		{
			// Clearing first leaves the document holding only this sub-block. A document passed in
			// again is replaced, not extended.
			debugDocument.SubBlocks.Clear();
			debugDocument.SubBlocks.Add(subBlock);
			debugDocument.SetModified();
			// SubBlocks and bounds are set before UpdateMetadata, because that method creates an
			// accessor from the document for the first channel setting.
			debugDocument.RecalculateBounds();

			// The document's pixel type is taken from this single sub-block.
			UpdateMetadata(subBlock.PixelType, debugDocument);

			// Only the registration goes to the dispatcher thread; everything above has already
			// run on the calling thread.
			if (addToContainerArea) AddToContainerArea(debugDocument);
		}

        /// <summary>
        /// Makes the document's metadata and first display channel match the pixel type of its new
        /// data. Callers fill SubBlocks and recalculate bounds before calling it.
        /// </summary>
        private static void UpdateMetadata(PixelType newPixelType, [NotNull] ImageDocument outputImageDocument)
        {
            // Although named componentCount, this value comes from GetComponentBitCount. It is
            // written to every ComponentBitCount field below and passed to InitializeRange.
            int componentCount = PixelHelper.GetComponentBitCount(newPixelType);

            // set new pixel type and component count
            outputImageDocument.Metadata.Information.Image.ComponentBitCount = componentCount;
            outputImageDocument.Metadata.Information.Image.PixelType = newPixelType;

            // set the "copied" attributes
            foreach (DimensionChannelMetadata metadata in outputImageDocument.Metadata.Information.Image.Dimensions.Channels)
            {
                // Each channel's dimension metadata gets the same pixel type and bit count, so all
                // channels describe the new data whatever they held before.
                metadata.ComponentBitCount = componentCount;
                metadata.PixelType = newPixelType;
            }

            // Only the first channel setting is configured. Indexing it needs the display setting
            // to hold at least one channel.
            ChannelSetting setting = outputImageDocument.Metadata.DisplaySetting.Channels[0];

            // The accessor is created fresh from the document, which is why callers set up
            // SubBlocks before this point.
            setting.SetCurrentImageAccessor(outputImageDocument.CreateAccessor());
            // Make sure the correct channel setting accessor is used
            setting.InitializeRange(componentCount, newPixelType);

            // correct color if grayscale
            if (PixelHelper.GetComponentCount(newPixelType) < 2)
            {
                // Fewer than two components per pixel is treated as grayscale. Such a channel is
                // shown as a white tint instead of keeping its earlier color mode and color.
                setting.ColorMode = ChannelColorModes.Tints;
                // change color to white
                setting.Color = System.Windows.Media.Colors.White;
            }
            // calculate histogram (note that it is updated automatically on MinimumValue and MaximumValue changes)
            var h = setting.Histogram;

            // These run last, after the range has been set up for the new pixel type and bit
            // count.
            setting.UpdateFactorAndOffset();
            setting.SetMinMax();
        }

		/// <summary>
		/// Creates an image document for debugging.
		/// </summary>
		/// <param name="subBlocks">The image sub-blocks to copy to the debug document.</param>
		/// <param name="debugDocument">The debug <see cref="ImageDocument"/>.</param>
		/// <param name="addToContainerArea"><c>true</c> adds it to the container area and shows it.</param>
		public static void CreateDebugImageDocument(ImageSubBlockCollection subBlocks, ImageDocument debugDocument, bool addToContainerArea)
		{
			// Same order as the single sub-block version. The whole collection replaces any
			// earlier content, and bounds are recalculated before UpdateMetadata.
			debugDocument.SubBlocks.Clear();
			debugDocument.SubBlocks.Add(subBlocks);
			debugDocument.SetModified();
			debugDocument.RecalculateBounds();

            // The pixel type is read from the first sub-block only, so the collection must not be
            // empty and all its blocks are treated as having that type.
            UpdateMetadata(subBlocks[0].PixelType, debugDocument);

			if (addToContainerArea) AddToContainerArea(debugDocument);
		}

		/// <summary>
		/// Creates an image document for debugging.
		/// </summary>
		/// <param name="image">The image to copy to the accessor.</param>
		/// <param name="showBorder"><c>true</c> to show border.</param>
		/// <param name="addToContainerArea"><c>true</c> adds it to the container area and shows it.</param>
		public static ImageDocument CreateDebugImageDocument(Image3d image, bool showBorder, bool addToContainerArea)
		{
			// The document is always new. When addToContainerArea is false, it is not shown and
			// exists only for the caller.
			var imageDocument = new ImageDocument();
			CreateDebugImageDocument(image, imageDocument, showBorder, addToContainerArea);
			return imageDocument;
		}

		/// <summary>
		/// Creates an image document for debugging.
		/// </summary>
		/// <param name="image">The image to copy to the accessor.</param>
		/// <param name="showBorder"><c>true</c> to show border.</param>
		/// <param name="addToContainerArea"><c>true</c> adds it to the container area and shows it.</param>
		public static ImageDocument CreateDebugImageDocument(Image2d image, bool showBorder, bool addToContainerArea)
		{
			var imageDocument = new ImageDocument();
			CreateDebugImageDocument(image, imageDocument, showBorder, addToContainerArea);
			return imageDocument;
		}

		/// <summary>
		/// Creates an image document for debugging.
		/// </summary>
		/// <param name="subBlocks">The image sub-block collection to copy to the accessor.</param>
		/// <param name="addToContainerArea"><c>true</c> adds it to the container area and shows it.</param>
		public static ImageDocument CreateDebugImageDocument(
				ImageSubBlockCollection subBlocks,
				bool addToContainerArea)
		{
			var imageDocument = new ImageDocument();
			CreateDebugImageDocument(subBlocks, imageDocument, addToContainerArea);
			return imageDocument;
		}

		/// <summary>
		/// Creates an image document for debugging.
		/// </summary>
		/// <param name="subBlock">The image sub-block to copy to the accessor.</param>
		/// <param name="addToContainerArea"><c>true</c> adds it to the container area and shows it.</param>
		public static ImageDocument CreateDebugImageDocument(
				ImageSubBlock subBlock,
				bool addToContainerArea)
		{
			var imageDocument = new ImageDocument();
			CreateDebugImageDocument(subBlock, imageDocument, addToContainerArea);
			return imageDocument;
		}

		/// <summary>
		/// Creates an image document for debugging.
		/// </summary>
		/// <param name="imageAccessor">The image accessor to copy to the accessor.</param>
		/// <param name="addToContainerArea"><c>true</c> adds it to the container area and shows it.</param>
		public static ImageDocument CreateDebugImageDocument(
				ImageAccessor imageAccessor,
				bool addToContainerArea)
		{
			var imageDocument = new ImageDocument();
			CreateDebugImageDocument(imageAccessor, imageDocument, addToContainerArea);
			return imageDocument;
		}

		/// <summary>
		/// Appends the specified image to the debug <see cref="ImageDocument"/>.
		/// </summary>
		/// <param name="imageDocument">The image document.</param>
		/// <param name="image">The image.</param>
		/// <param name="includeBorder"><c>true</c> to include the border.</param>
		/// <param name="bounds">The <see cref="SubsetBounds"/> computed directly before. Needed for XY extraction.</param>
		/// <param name="ignoreXY">Ignore the XY dimensions. That means don't deconstruct the images from XYFocus to XYZ.</param>
		public static void AppendToDebugImageDocument(ImageDocument imageDocument, Image2d image, bool includeBorder, SubsetBounds bounds, bool ignoreXY)
		{
			// The sub-block's X and Y size comes from the image: Width and Height leave out the
			// border, TotalWidth and TotalHeight include it.
			ImageSubBlock subBlock = new ImageSubBlock();

			if (!includeBorder)
			{
				subBlock.Initialize(image.PixelType, image.Width, image.Height);
			}
			else
			{
				subBlock.Initialize(image.PixelType, image.TotalWidth, image.TotalHeight);
			}

			// create the "coordinates" in XYZ
			if (!ignoreXY)
			{
				// When ignoreXY is false, the sub-block is initialized a second time with the X
				// and Y sizes from bounds. Those sizes then replace the ones taken from the image.
				subBlock.Initialize(image.PixelType, bounds.SizeX, bounds.SizeY);
			}

			// Copying comes after both Initialize calls, so it fills the sub-block at its final
			// size. The empty rectangle is passed together with includeBorder.
			image.CopyPixelsToSubBlock(subBlock, System.Windows.Int32Rect.Empty, includeBorder);

			// Only the starts of the dimensions contained in bounds are copied onto the sub-block,
			// which sets where it sits in the document. Sizes are not copied.
			foreach (ImageDimension dimension in bounds.GetContainedDimensions(false))
			{
				subBlock.Bounds.SetStart(dimension, bounds.GetStart(dimension));
			}


			// add and show the debug document
			imageDocument.SubBlocks.Add(subBlock);
			// Bounds are recalculated after the add, so the next append sees the larger extent.
			// Unlike RefreshImageDocument, this runs on the calling thread and leaves the freeze
			// state alone.
			imageDocument.RecalculateBounds();
			imageDocument.SetModified();
			imageDocument.RaiseDataChanged();
		}

		/// <summary>
		/// Appends the specified image to the debug <see cref="ImageDocument"/>.
		/// </summary>
		/// <param name="imageDocument">The image document.</param>
		/// <param name="image">The image.</param>
		/// <param name="includeBorder"><c>true</c> to include the border.</param>
		/// <param name="bounds">The <see cref="SubsetBounds"/> computed directly before. Needed for XY extraction.</param>
		/// <param name="ignoreXY">Ignore the XY dimensions. That means don't deconstruct the images from XYFocus to XYZ.</param>
		public static void AppendToDebugImageDocument(ImageDocument imageDocument, Image2d image, bool includeBorder, SubsetBounds bounds, bool ignoreXY, ImageDimension appendingDimension)
		{
			// Same as the overload above, except that the start in appendingDimension is then
			// placed after the document's current extent.
			ImageSubBlock subBlock = new ImageSubBlock();

			if (!includeBorder)
			{
				subBlock.Initialize(image.PixelType, image.Width, image.Height);
			}
			else
			{
				subBlock.Initialize(image.PixelType, image.TotalWidth, image.TotalHeight);
			}

			// create the "coordinates" in XYZ
			if (!ignoreXY)
			{
				subBlock.Initialize(image.PixelType, bounds.SizeX, bounds.SizeY);
			}

			image.CopyPixelsToSubBlock(subBlock, System.Windows.Int32Rect.Empty, includeBorder);

			foreach (ImageDimension dimension in bounds.GetContainedDimensions(false))
			{
				subBlock.Bounds.SetStart(dimension, bounds.GetStart(dimension));
			}

			// This runs after the loop, so it overrides any start that bounds gave for
			// appendingDimension. For example, start 0 and size 3 in that dimension give the new
			// block a start of 3, right after the last existing slice.
			subBlock.Bounds.SetStart(appendingDimension, imageDocument.Bounds.GetStart(appendingDimension) + imageDocument.Bounds.GetSize(appendingDimension));


			// add and show the debug document
			imageDocument.SubBlocks.Add(subBlock);
			// Recalculating here extends the document in appendingDimension, so repeated calls
			// stack images one after another.
			imageDocument.RecalculateBounds();
			imageDocument.SetModified();
			imageDocument.RaiseDataChanged();
		}

		/// <summary>
		/// Appends the specified image to the debug <see cref="ImageDocument"/>.
		/// The new image is placed after the current extent in the given dimension.
		/// </summary>
		/// <param name="imageDocument">The image document.</param>
		/// <param name="image">The image.</param>
		/// <param name="includeBorder"><c>true</c> to include the border.</param>
		public static void AppendToDebugImageDocument(ImageDocument imageDocument, Image2d image, bool includeBorder, ImageDimension dimension)
		{
			// This overload takes no bounds and has no ignoreXY step. Only the start in the given
			// dimension is set; other starts keep the values the new sub-block was initialized
			// with.
			ImageSubBlock subBlock = new ImageSubBlock();

			if (!includeBorder)
			{
				subBlock.Initialize(image.PixelType, image.Width, image.Height);
			}
			else
			{
				subBlock.Initialize(image.PixelType, image.TotalWidth, image.TotalHeight);
			}

			image.CopyPixelsToSubBlock(subBlock, System.Windows.Int32Rect.Empty, includeBorder);

			// The start is the document's current start plus its size in that dimension. For
			// example, start 2 and size 5 place the image at 7.
			subBlock.Bounds.SetStart(dimension, imageDocument.Bounds.GetStart(dimension) + imageDocument.Bounds.GetSize(dimension));

			// add and show the debug document
			imageDocument.SubBlocks.Add(subBlock);
			// After this recalculation the next call uses the enlarged size, so successive images
			// follow each other.
			imageDocument.RecalculateBounds();
			imageDocument.SetModified();
			imageDocument.RaiseDataChanged();
		}
	}
}
