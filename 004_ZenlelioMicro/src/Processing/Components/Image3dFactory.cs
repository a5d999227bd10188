/*
 * Builds three-dimensional images as lists of per-slice 2D images, and hands slice creation, pixel
 * component extraction and memory recycling to an inner 2D factory whose manager is also this
 * factory's manager. Input images are created linked to source slices and wrapped in a lazy
 * collection. Enumerating that collection copies the pixels the first time, then runs a stored
 * border fill. Output images are built either from an input, optionally taking its border, or from
 * explicit sizes, with memory allocated at once. Release hands slices back to the 2D factory and
 * the image to the manager, and accepts only images created by this same instance.
 */
namespace Zenlelio.Micro.Processing.Components
{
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
  using Zenlelio.Micro.Utilities;

  /// <summary>
  ///   Provides factory methods for <see cref="IImageXd" /> processing images.
  /// </summary>
  public sealed class Image3dFactory : IImageXdFactory
  {
    /// <summary>
    ///   The log.
    /// </summary>
    private static readonly ILog2 Logger = Log4NetWrapper.GetLogger(typeof(Image3dFactory));

    /// <summary>
    /// Fixed at construction and never None; it decides which source dimension becomes depth, both
    /// for region boxes and for splitting the source into slices.
    /// </summary>
    private readonly ThirdProcessingDimension thirdProcessingDimension;

    /// <summary>
    ///   The 2D image factory.
    /// </summary>
    private readonly Image2dFactory factory2d = new Image2dFactory();

    /// <summary>
    ///   Initializes a new instance of the <see cref="Image3dFactory" /> class.
    /// </summary>
    public Image3dFactory(ThirdProcessingDimension thirdProcessingDimension)
      : this(new SimpleImageXdManager(), thirdProcessingDimension)
    {
    }

    /// <summary>
    ///   Initializes a new instance of the <see cref="Image3dFactory" /> class.
    /// </summary>
    /// <param name="manager">
    ///   The manager.
    /// </param>
    private Image3dFactory(IImageXdManager manager, ThirdProcessingDimension thirdProcessingDimension)
    {
      // Every region conversion and slice split below needs a real third dimension, so None is
      // rejected up front.
      if (thirdProcessingDimension == ThirdProcessingDimension.None)
      {
        throw new ArgumentOutOfRangeException("thirdProcessingDimension", "Third processing dimension may not be None.");
      }

      this.thirdProcessingDimension = thirdProcessingDimension;
      // Goes through the property setter, so a null manager throws here; the factory2d field
      // initializer has already run, so Factory2d is not null at this point.
      this.ImageXdManager = manager;
    }

    /// <summary>
    ///   Gets the image xd manager.
    /// </summary>
    [NotNull]
    public IImageXdManager ImageXdManager
    {
      get
      {
        // There is no separate field: the manager lives in the 2D factory, so 2D slices and 3D
        // images share one manager, and replacing it affects both.
        return this.Factory2d.Image2dManager;
      }

      set
      {
        if (value == null)
        {
          throw new ArgumentNullException("value");
        }

        this.Factory2d.Image2dManager = value;
      }
    }

    /// <summary>
    /// Gets or sets the pixel component extractor.
    /// </summary>
    [NotNull]
    public IPixelComponentExtractor PixelComponentExtractor
    {
      get { return this.Factory2d.PixelComponentExtractor; }
      set { this.Factory2d.PixelComponentExtractor = value; }
    }

    /// <summary>
    /// Consulted by CreateInputImages only when the support predicate rejects the source pixel
    /// type.
    /// </summary>
    [NotNull]
    public FallbackPixelTypes PixelTypeFallbacks
    {
      get { return this.Factory2d.PixelTypeFallbacks; }
      set { this.Factory2d.PixelTypeFallbacks = value; }
    }

    public ThirdProcessingDimension ThirdProcessingDimension
    {
      get { return this.thirdProcessingDimension; }
    }

    /// <summary>
    ///   Gets a value indicating whether the image manager recycles image for future allocations.
    /// </summary>
    public bool IsRecycling
    {
      get { return this.ImageXdManager.IsRecycling; }
    }

    #region Properties

    /// <summary>
    /// Gets the 2D image factory.
    /// </summary>
    [NotNull]
    internal Image2dFactory Factory2d
    {
      get { return this.factory2d; }
    }

    #endregion

    /// <summary>
    /// Clears internally used resources.
    /// </summary>
    public void Clear()
    {
      // Clears the shared manager, so recycled 2D slices are cleared as well as 3D images.
      this.ImageXdManager.Clear();
    }

    /// <summary>
    ///   Creates collection of input images with the specified parameters.
    /// </summary>
    /// <param name="sourceImage"> The source image. </param>
    /// <param name="region"> The image region used for the input images. </param>
    /// <param name="memoryOverhead"> The memory overhead. </param>
    /// <param name="isPixelTypeSupported"> A function for testing processing pixel type support. </param>
    /// <param name="border">The border definition of each resulting node.</param>
    /// <returns> The collection of input images. </returns>
    [NotNull]
    public IEnumerable<IImageXd> CreateInputImages(
      [NotNull] ImageAccessor sourceImage, Int32Box region, float memoryOverhead, [NotNull] Func<PixelType, bool> isPixelTypeSupported, Image3dBorder border)
    {
      if (sourceImage == null)
      {
        throw new ArgumentNullException("sourceImage");
      }

      if (isPixelTypeSupported == null)
      {
        throw new ArgumentNullException("isPixelTypeSupported");
      }

      var pixelType = sourceImage.PixelType;
      // Keeps the source pixel type if the predicate accepts it; otherwise the fallback table
      // picks a type using the same predicate.
      var targetPixelType = isPixelTypeSupported(pixelType) ? pixelType : this.PixelTypeFallbacks.GetFallbackPixelType(pixelType, isPixelTypeSupported);

      Int32Box regionNew = region;

      // An empty region means the whole source, turned into a box with depth taken along the third
      // processing dimension.
      if (region.IsEmpty)
      {
        regionNew = sourceImage.GetBounds().ToBox(this.ThirdProcessingDimension);
      }
      
      // When the extractor converts between the two types, one image is built per component index,
      // each holding one part of every pixel.
      if (this.PixelComponentExtractor.SupportsConversion(pixelType, targetPixelType))
      {
        int numberOfImages = this.PixelComponentExtractor.GetNumberOfImages(pixelType, targetPixelType);

        FactoryImage3d[] images = new FactoryImage3d[numberOfImages];

        for (int i = 0; i < numberOfImages; i++)
        {
          // The whole overhead for all images is charged to the first one, e.g. 3 images with
          // overhead 1.5 give 4.5 for image 0 and 0 for images 1 and 2.
          float overhead = i == 0 ? numberOfImages * memoryOverhead : 0f;
          images[i] = this.CreateImage(sourceImage, regionNew, overhead, targetPixelType, i, border);
        }

        // Nothing is copied yet: each image stays linked to its source slices until the returned
        // collection is enumerated.
        return new DelayedCopyImage3ds(images, regionNew, border);
      }
      else
      {
        // Uses a single image with component index -1, the same value CreateImage(ImageAccessor)
        // passes for a whole image.
        FactoryImage3d image = this.CreateImage(sourceImage, regionNew, memoryOverhead, targetPixelType, -1, border);
        FactoryImage3d[] images = new FactoryImage3d[] { image };
        return new DelayedCopyImage3ds(images, regionNew, border);
      }
    }

    /// <summary>
    ///   Creates collection of image with the specified parameters.
    /// </summary>
    /// <param name="sourceImage"> The source image. </param>
    /// <param name="region"> The image region used for the images. </param>
    /// <param name="isPixelTypeSupported"> A function for testing processing pixel type support. </param>
    /// <param name="border">The border of the resulting image. </param>
    /// <returns> The collection of images. </returns>
    [NotNull]
    public IEnumerable<IImageXd> CreateImages(
      [NotNull] ImageAccessor sourceImage, Int32Box region, [NotNull] Func<PixelType, bool> isPixelTypeSupported,
      Image3dBorder border)
    {
      // Same as CreateInputImages with an overhead of 1, so the images are lazily copied in the
      // same way.
      return this.CreateInputImages(sourceImage, region, 1f, isPixelTypeSupported, border);
    }

    /// <summary>
    ///   Creates the output images.
    /// </summary>
    /// <param name="inputs">
    ///   Set of input images.
    /// </param>
    /// <param name="mode">
    ///   The mode.
    /// </param>
    /// <returns>
    ///   The collection of processable images.
    /// </returns>
    [NotNull]
    public IImageXd[] CreateOutputImages([NotNull] IEnumerable<IImageXd> inputs, Image3dInitializeModes mode)
    {
      // The cast succeeds only for collections returned by CreateInputImages.
      DelayedCopyImage3ds copier = inputs as DelayedCopyImage3ds;
      
      IImageXd[] outputs;

      // Here each input goes through the private CreateImage, which throws for images not made by
      // this factory. If inputs is a lazy collection with DoNotCopyBorder set, the Select
      // enumerates it and so copies any still-linked input pixels first.
      if (copier == null || (mode & Image3dInitializeModes.DoNotCopyBorder) == Image3dInitializeModes.DoNotCopyBorder)
      {
        outputs = inputs.Select(input => this.CreateImage(input, mode)).ToArray();
      }
      else
      {
        // Walks the wrapped array directly, so linked inputs are not copied from their source by
        // this call.
        outputs = copier.CreateOutputs(mode);
      }

      return outputs;
    }

    /// <summary>
    ///   Creates the output images.
    /// </summary>
    /// <param name="inputs">
    ///   Set of input images.
    /// </param>
    /// <param name="width"> The width of the output images.</param>
    /// <param name="height"> The height of the output images.</param>
    /// <param name="depth"> The depth of the output images.</param>
    /// <param name="border">Border of the output image.</param>
    /// <returns>
    ///   The collection of processable images.
    /// </returns>
    public IImageXd[] CreateOutputImages([NotNull] IEnumerable<IImageXd> inputs, int width, int height, int depth, Image3dBorder border)
    {
      DelayedCopyImage3ds copier = inputs as DelayedCopyImage3ds;

      IImageXd[] outputs;

      if (copier == null)
      {
        // Inputs only supply their pixel type; size and border come from the arguments.
        outputs = inputs.Select(input => this.CreateImage(width, height, depth, input.PixelType, border)).ToArray();
      }
      else
      {
        // Same sizing, but taken from the wrapped array without enumerating, so no source copy is
        // triggered.
        outputs = copier.CreateOutputs(width, height, depth, border);
      }

      return outputs;
    }

    /// <summary>
    /// Creates the image.
    /// </summary>
    /// <param name="image">The image access.</param>
    /// <returns>
    /// The image given by the specified parameters.
    /// </returns>
    [NotNull]
    public IImageXd CreateImage([NotNull] ImageAccessor image)
    {
      if (image == null)
      {
        throw new ArgumentNullException("image");
      }

      // Covers the whole source bounds, with overhead 1, the source pixel type, no component split
      // and no border.
      var imageOut = this.CreateImage(image, image.GetBounds().ToBox(this.ThirdProcessingDimension), 1f, image.PixelType, -1, Image3dBorder.Empty);

      // Copies at once, so the caller gets a filled image that is no longer linked, unlike those
      // from CreateInputImages.
      imageOut.CopyPixelsFromSource();

      return imageOut;
    }

    /// <summary>
    /// Memory is allocated immediately by CreateImageCore; the slices are new and are not filled
    /// from any source.
    /// </summary>
    public IImageXd CreateImage(int width, int height, int depth, PixelType pixelType, Image3dBorder border)
    {
      return this.CreateImageCore(width, height, depth, pixelType, border);
    }

    /// <summary>
    ///   Releases the specified images and make the for futrue allocation available.
    /// </summary>
    /// <param name="images">
    ///   The collection of images to be released.
    /// </param>
    /// <remarks>
    ///   Releasing images is primarely used in inter-step processing.
    ///   The application passes a completed image from one step as input to the next step.
    ///   That means that the image is provided as return value by one processing step and subsequently
    ///   serves as input image for the next processing step. In this situation - and only in
    ///   this situation - may an output implementation safely release references to the given
    ///   image so tile managers can use the memory of this image for future allocations.
    /// </remarks>
    /// <exception cref="ArgumentNullException">
    ///   The <paramref name="images"/> parameter is <see langword="null"/>.
    /// </exception>
    public void Release([NotNull] IEnumerable<IImageXd> images)
    {
      if (images == null)
      {
        throw new ArgumentNullException("images");
      }

      foreach (var image in images)
      {
        this.Release(image);
      }
    }

    /// <summary>
    ///   Releases the specified image and make the for futrue allocation available.
    /// </summary>
    /// <param name="image">
    ///   The collection image to be released.
    /// </param>
    /// <remarks>
    ///   Releasing image is primarely used in inter-step processing.
    ///   The application passes a completed image from one step as input to the next step.
    ///   That means that the image is provided as return value by one processing step and subsequently
    ///   serves as input image for the next processing step. In this situation - and only in
    ///   this situation - may an output implementation safely release references to the given
    ///   image so tile managers can use the memory of this image for future allocations.
    /// </remarks>
    /// <exception cref="ArgumentNullException">
    ///   The <paramref name="image"/> parameter is <see langword="null"/>.
    /// </exception>
    /// <exception cref="ArgumentException">
    ///   The <paramref name="image"/> parameter is not created by this instance.
    /// </exception>
    public void Release([NotNull] IImageXd image)
    {
      if (image == null)
      {
        throw new ArgumentNullException("image");
      }

      FactoryImage3d impl = image as FactoryImage3d;

      // Ownership is checked by reference, so an image of the same type but from another factory
      // instance is rejected.
      if (impl == null || impl.Factory != this)
      {
        throw new ArgumentException("The image has not been created by this image3d factory.", "image");
      }

      // Drops the pending border fill so a recycled image cannot later run a fill captured for its
      // earlier slices.
      impl.FillBorderAction = null;

      // Slices are only handed back when memory exists, because TotalSlices reads through the
      // indexer, which throws otherwise.
      if (impl.IsMemoryAllocated)
      {
        // Null entries are skipped, so partly built slice lists can still be released.
        foreach (var slice in impl.TotalSlices.WhereNotNull())
        {
          this.Factory2d.Release(slice);
        }
      }

      // Also resets IsLinked, so a recycled image is not treated as awaiting a source copy.
      impl.ClearDataSlices();

      // The image goes to the manager only after its slices are detached and returned.
      this.ImageXdManager.Release(image);
    }

    /// <summary>
    /// Allocates the memory for the specified image.
    /// </summary>
    /// <param name="target">The target image.</param>
    private void AllocateMemory([NotNull] FactoryImage3d target)
    {
      // Does nothing for an image that already has slices; otherwise it creates TotalDepth slices,
      // e.g. depth 10 with front border 2 and back border 1 gives 13, each carrying the border's
      // in-plane part.
      if (!target.IsMemoryAllocated)
      {
        var list = new List<Image2d>(target.TotalDepth);
        var borderSlice = target.Border.BorderSlice;
        var factory2d = this.Factory2d;

        for (int i = 0; i < target.TotalDepth; i++)
        {
          var slice = factory2d.CreateImage(target.Width, target.Height, target.PixelType, borderSlice);
          list.Add(slice);
        }

        target.SetDataSlices(list);
      }
    }

    /// <summary>
    /// Builds an output with the input's size and pixel type, allocated at once; the mode decides
    /// the border and what InitializeFrom takes from the input.
    /// </summary>
    private IImageXd CreateImage([NotNull] IImageXd input, Image3dInitializeModes mode)
    {
      if (input == null)
      {
        throw new ArgumentNullException("input");
      }

      var impl = input as FactoryImage3d;

      if (impl == null || impl.Factory != this)
      {
        throw new ArgumentException("The image has not been created by this image3d factory.", "input");
      }

      // Only the CopyBorder flag keeps the input's border; otherwise the output has none.
      var border = mode.HasFlag(Image3dInitializeModes.CopyBorders) ? input.Border : Image3dBorder.Empty;

      var target = this.CreateImageCore(input.Width, input.Height, input.Depth, input.PixelType, border);

      target.InitializeFrom(impl, mode);

      return target;
    }

    /// <summary>
    /// Builds a linked input image: region coordinates are made relative to the source, widened by
    /// the border in depth, and mapped to one 2D slice per depth index, either linked to a source
    /// slice or newly allocated.
    /// </summary>
    [NotNull]
    private FactoryImage3d CreateImage(
      [NotNull] ImageAccessor sourceImage, Int32Box region, float memoryOverhead, PixelType targetPixelType, int pixelComponentIndex, 
      Image3dBorder border)
    {
      // convert subset to absolute image indizes.
      var sourceImageBounds = sourceImage.GetBounds();
      PixelType sourceImagePixelType = sourceImage.PixelType;
      // This source dimension is read as depth, for both the valid extent and the region start.
      ImageDimension imageDimension = this.ThirdProcessingDimension.ToImageDimension();

      // The full source extent in zero-based coordinates; every region and border is clipped
      // against it.
      Int32Box validBox = new Int32Box(0, 0, 0, sourceImageBounds.SizeX, sourceImageBounds.SizeY, sourceImageBounds.GetSize(imageDimension));
      Int32Box sourceBox;

      var sourceImageBox = region;

      if (region.IsEmpty)
      {
        sourceBox = validBox;

        // The output size then comes from the absolute source bounds, while sourceBox stays
        // zero-based.
        sourceImageBox = sourceImageBounds.ToBox(this.ThirdProcessingDimension);
      }
      else
      {
        int startX = sourceImageBounds.StartX;
        int startY = sourceImageBounds.StartY;
        int startZ = sourceImageBounds.GetStart(imageDimension);

        // Shifts the region to be relative to the source start, e.g. a source starting at X 100
        // and a region at X 120 give sourceBox X 20.
        sourceBox = new Int32Box(region.X - startX, region.Y - startY, region.Z - startZ, region.Width, region.Height, region.Depth);
      }

      var borderFinal = border;

      // The stripped border is used for slice creation and filling, while borderFinal becomes the
      // image's border and widens sourceBox in depth, e.g. Z 5 and depth 10 with borderFinal front
      // 2 and TotalDepth 3 become Z 3 and depth 13.
      if (!border.IsEmpty)
      {
        border = Zenlelio.Micro.Processing.Primitives.FillBorders.StripBorder(border, sourceBox, validBox);

        borderFinal = Zenlelio.Micro.Processing.Primitives.FillBorders.GetModifiedBorder(border, sourceBox, validBox, true);

        sourceBox = new Int32Box(sourceBox.X, sourceBox.Y, sourceBox.Z - borderFinal.front, sourceBox.Width, sourceBox.Height, sourceBox.Depth + borderFinal.TotalDepth);
      }

      // Width, height and depth come from the unwidened region, so border slices are counted by
      // borderFinal and not by Depth.
      var target = this.GetNewOrRecycledImage3d<FactoryImage3d>(targetPixelType, sourceImageBox.Width, sourceImageBox.Height, sourceImageBox.Depth, borderFinal);
      // The Org values record the full source extent, not the region.
      target.WidthOrg = validBox.Width;
      target.HeightOrg = validBox.Height;
      target.DepthOrg = validBox.Depth;
      target.PixelTypeOrg = sourceImagePixelType;

      // A zero-sized image is returned without slices, so it is not marked linked and no border
      // fill is stored.
      if (target.Width == 0 || target.Height == 0 || target.Depth == 0)
      {
        Logger.Warn("Zero-sized target region.");
        return target;
      }

      // The overlap of the widened box with the source in depth, e.g. a source depth of 20 and
      // sourceBox Z -2, depth 13 give 0 to 11.
      int validZMin = Math.Max(validBox.Z, sourceBox.Z);
      int validZMax = Math.Min(sourceBox.Z + sourceBox.Depth, validBox.Z + validBox.Depth);

      // Set valid region inside source image without border area. That means 
      // that the start coordinates of the valid region in the source image 
      // have to be orientated at the specified parameter "region".
      Int32Box sourceRegion = new Int32Box(0, 0, 0, sourceBox.Width, sourceBox.Height, sourceBox.Depth);

      var strategy = new SliceSplittingStrategy(this.ThirdProcessingDimension.ToImageDimension());
      // Yields one accessor per slice along the third dimension; validZ values index into this
      // list.
      IList<ImageAccessor> accessors = strategy.Split(sourceImage).ToArray();

      // Clamping to the accessor count and to zero keeps every indexAccessor used below inside the
      // list, even if the bounds and the split disagree.
      validZMin = Math.Min(validZMin, accessors.Count - 1);
      validZMax = Math.Min(validZMax, accessors.Count);

      validZMin = Math.Max(0, validZMin);
      validZMax = Math.Max(0, validZMax);

      Int32Rect sourceImageRect = sourceImageBox.ToRect();

      // Filled with nulls first so that both passes can assign by index.
      var images = new List<Image2d>(sourceRegion.Depth);

      for (int index = 0; index < sourceRegion.Depth; index++)
      {
        // Add these slices which will not be created.
        images.Add(null);

        int indexTarget = index + sourceRegion.Z;

        int indexAccessor = index + sourceBox.Z;

        // Slices inside the source take the absolute region rectangle from that source slice, with
        // the stripped border's in-plane part; they are copied later by CopyPixelsFromSource.
        if (indexAccessor >= validZMin && indexAccessor < validZMax)
        {
          var image = this.Factory2d.CreateNewImage(accessors[indexAccessor], sourceImageRect, memoryOverhead, targetPixelType, pixelComponentIndex, border.BorderSlice);
          images[indexTarget] = image;
        }
      }

      // A second pass gives every depth index outside the source, such as border slices before the
      // first or after the last source slice, a new image allocated with the target size.
      for (int index = 0; index < sourceRegion.Depth; index++)
      {
        int indexTarget = index + sourceRegion.Z;

        // Add init slices if we are not within the source image.
        int indexAccessor = index + sourceBox.Z;

        if (indexAccessor < validZMin || indexAccessor >= validZMax)
        {
          var image = this.Factory2d.CreateImage(target.Width, target.Height, target.PixelType, target.Border.BorderSlice);
          this.Factory2d.Image2dManager.AllocateMemory((IImageXd)image, memoryOverhead);

          images[indexTarget] = image;
        }
      }

      // Marks the image linked, so the first enumeration of the lazy collection copies its slices.
      target.SetDataSlices(images);

      if (!border.IsEmpty)
      {
        // The closure keeps the stripped border and both boxes; CopyPixelsFromSource runs it once
        // after copying and then clears it.
        target.FillBorderAction = () => target.FillBorders(border, sourceBox, validBox);
      }

      return target;
    }

    [NotNull]
    private TImage3d GetNewOrRecycledImage3d<TImage3d>(PixelType pixelType, int width, int height, int depth, Image3dBorder border)
      where TImage3d : FactoryImage3d, new()
    {
      // Setting Factory is what lets Release and CreateImage accept the image later; no memory is
      // allocated here.
      var image = this.ImageXdManager.GetNewOrRecycledImage3d<TImage3d>(pixelType, width, height, depth, border);
      
      image.Factory = this;

      return image;
    }

    /// <summary>
    /// Like GetNewOrRecycledImage3d, but allocates every slice, which output images need.
    /// </summary>
    private FactoryImage3d CreateImageCore(int width, int height, int depth, PixelType pixelType, Image3dBorder border)
    {
      var image3d = this.ImageXdManager.GetNewOrRecycledImage3d<FactoryImage3d>(pixelType, width, height, depth, border);

      image3d.Factory = this;

      this.AllocateMemory(image3d);

      return image3d;
    }

    /// <summary>
    /// Lazy wrapper for input images; pixels are copied from the source when enumeration first
    /// reaches each image.
    /// </summary>
    private sealed class DelayedCopyImage3ds : IEnumerable<FactoryImage3d>
    {
      [NotNull]
      private readonly FactoryImage3d[] images;

      private readonly Image3dBorder finalBorder;
      private readonly Int32Box finalSize;

      public DelayedCopyImage3ds([NotNull] FactoryImage3d[] images, Int32Box finalSize, Image3dBorder finalBorder)
      {
        if (images == null)
        {
          throw new ArgumentNullException("images");
        }

        this.images = images;
        this.finalSize = finalSize;
        this.finalBorder = finalBorder;
      }

      IEnumerator IEnumerable.GetEnumerator()
      {
        return GetEnumerator();
      }

      public IImageXd[] CreateOutputs(Image3dInitializeModes mode)
      {
        // Works on the raw array, so creating outputs never triggers the source copy of the
        // inputs.
        return this.images.Select(input => input.Factory.CreateImage(input, mode)).ToArray();
      }

      internal IImageXd[] CreateOutputs(int width, int height, int depth, Image3dBorder border)
      {
        return this.images.Select(input => input.Factory.CreateImage(width, height, depth, input.PixelType, border)).ToArray();
      }

      /// <summary>
      /// Only images still linked are copied; since CopyPixelsFromSource clears IsLinked, later
      /// enumerations yield them without copying again.
      /// </summary>
      public IEnumerator<FactoryImage3d> GetEnumerator()
      {
        foreach (var image in this.images)
        {
          if (image.IsLinked)
          {
            image.CopyPixelsFromSource();
          }

          yield return image;
        }
      }
    }

    /// <summary>
    /// A 3D image that knows its creating factory and whether its slices still wait for a source
    /// copy.
    /// </summary>
    [UsedImplicitly(ImplicitUseKindFlags.InstantiatedNoFixedConstructorSignature)]
    private class FactoryImage3d : Image3d, ISourceLinkedImage, IImageXd
    {
      /// <summary>
      /// Gets or sets the action to fill borders.
      /// </summary>
      [CanBeNull]
      public Action FillBorderAction { get; set; }

      /// <summary>
      /// Gets the factory that created this instance.
      /// </summary>
      /// <remarks>
      /// This property is necessary because AllocateMemory requires a member of the factory instance.
      /// </remarks>
      public Image3dFactory Factory { get; set; }

      /// <summary>
      /// Returns a value indicating whether the image has been linked with a source, so it is sensible to perform a copy operation.
      /// </summary>
      public bool IsLinked { get; private set; }

      /// <summary>
      /// Negative indexes address front border slices, e.g. front 2, depth 10 and back 1 allow -2
      /// to 10.
      /// </summary>
      [NotNull]
      public new Image2d this[int index]
      {
        get
        {
          if (!base.IsMemoryAllocated)
          {
            throw new InvalidOperationException("Memory has not been allocated for the current instance.");
          }

          if (index < -this.Border.Front || index >= this.Depth + this.Border.Back)
          {
            throw new ArgumentOutOfRangeException("index", index, "Index must be greater than or equal to -Border.Front and less than Depth + Border.Back.");
          }

          var image = base[index];

          return image;
        }
      }

      /// <summary>
      /// Allocates the memory.
      /// </summary>
      public void AllocateMemory()
      {
        // Only images set up by this factory's creation methods have Factory set; others cannot
        // allocate.
        if (this.Factory == null)
        {
          throw new InvalidOperationException("Factory has not been set.");
        }

        this.Factory.AllocateMemory(this);
      }

      /// <summary>
      /// Clears the data slices.
      /// </summary>
      public void ClearDataSlices()
      {
        // The linked flag is reset before the slices are dropped, so an image without slices is
        // never copied.
        this.IsLinked = false;
        base.SetDataSlices(null);
      }

      /// <summary>
      /// Copies the pixels from source.
      /// </summary>
      public void CopyPixelsFromSource()
      {
        ISourceLinkedImage slice;
        var border = this.Border;
        // Covers all TotalDepth slices from the first front border slice, copying only those still
        // linked to a source.
        foreach (var i in Enumerable.Range(-border.Front, this.TotalDepth))
        {
          slice = this[i] as ISourceLinkedImage;
          if (slice != null && slice.IsLinked)
          {
            slice.CopyPixelsFromSource();
          }
        }

        // The border fill runs only after every slice has been copied, and is cleared so a second
        // call does not fill again.
        if (FillBorderAction != null)
        {
          this.FillBorderAction();
          FillBorderAction = null;
        }

        this.IsLinked = false;
      }

      /// <summary>
      /// Fills the borders.
      /// </summary>
      /// <param name="borderOrg">The original border.</param>
      /// <param name="copiedBox">The copied box.</param>
      /// <param name="validBox">The valid box.</param>
      public void FillBorders(Image3dBorder borderOrg, Int32Box copiedBox, Int32Box validBox)
      {
        this.InternalFillBorders(borderOrg, copiedBox, validBox);
      }

      /// <summary>
      /// Every slice list set here marks the image linked, including the fully allocated lists from
      /// AllocateMemory; only ClearDataSlices and CopyPixelsFromSource reset the flag.
      /// </summary>
      public void SetDataSlices([NotNull] List<Image2d> slices)
      {
        this.IsLinked = true;
        base.SetDataSlices(slices);
      }

      protected override void Dispose(bool disposing)
      {
        if (disposing)
        {
          // Drops the fill closure, which holds a reference to this image, before ending access
          // and disposing the base.
          this.FillBorderAction = null;

          this.EndAccess();
        }

        base.Dispose(disposing);
      }

      [NotNull]
      internal IEnumerable<Image2d> TotalSlices
      {
        get
        {
          // Read lazily through the checked indexer, so iterating throws if memory is not
          // allocated.
          for (int index = -this.Border.Front; index < this.Depth + this.Border.Back; index++)
          {
            yield return this[index];
          }
        }
      }

      /// <summary>
      /// The explicit IImageXd members forward to the Image3d base values, so callers using the
      /// interface see the same size, type and border.
      /// </summary>
      PixelType IImageXd.PixelType
      {
        get
        {
          return base.PixelType;
        }
      }

      int IImageXd.Width
      {
        get
        {
          return base.Width;
        }
      }

      int IImageXd.Height
      {
        get
        {
          return base.Height;
        }
      }

      int IImageXd.Depth
      {
        get
        {
          return base.Depth;
        }
      }

      Image3dBorder IImageXd.Border
      {
        get
        {
          return base.Border;
        }
      }

      bool IImageXd.IsMemoryAllocated
      {
        get
        {
          return base.IsMemoryAllocated;
        }
      }

      /// <summary>
      /// Forwards to base initialization, so the interface can reset size, pixel type and border of
      /// a new or recycled image.
      /// </summary>
      void IImageXd.Initialize(int width, int height, int depth, PixelType pixelType, Image3dBorder border)
      {
        base.Initialize(width, height, depth, pixelType, border);
      }
    }
  }
}
