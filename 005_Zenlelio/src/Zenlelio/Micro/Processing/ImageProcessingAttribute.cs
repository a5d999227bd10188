namespace Zenlelio.Micro.Processing
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Zenlelio.Micro.Reflection;

    ///<summary>
    ///Defines I/O constraints for y image processing function.
    ///</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    [BaseTypeRequired(typeof (FunctionBase))]
    public sealed class ImageProcessingAttribute : Attribute
    {
        private readonly int minInputImageCount;
        /// <summary>
        /// With no counts given, the input count has no upper limit. The input and output minimums
        /// default to 0.
        /// </summary>
        private readonly int maxInputImageCount = int.MaxValue;
        private readonly int minOutputImageCount;
        private readonly int maxOutputImageCount = int.MaxValue;
        private readonly AffectedImageParts affectedImageParts;
        private SupportedImageTypes supportedImageTypes;
        private SupportedPixelTypes supportedPixelTypes;
        private SupportedPixelTypes nativelySupportedPixelTypes;
        private bool isPixelOperation;
        /// <summary>
        /// These flags start true. A function must clear them in its attribute declaration to opt
        /// out.
        /// </summary>
        private bool canProcessRois = true;
        private bool canExecuteAsync = true;
        private bool canProcessMultiBlockImages;
        private bool canUseDirtyHandling = true;
        private bool suppressPyramid;

        ///<summary>
        ///Initializes a new instance of the ImageProcessingAttribute class using the specified parameters.
        ///</summary>
        ///<param name="minInputImageCount">The minimum number of input images allowed.</param>
        ///<param name="maxInputImageCount">The maximum number of input images allowed.</param>
        ///<param name="minOutputImageCount">The minimum number of output images allowed.</param>
        ///<param name="maxOutputImageCount">The maximum number of output images allowed.</param>
        ///<param name="affectedImageParts">The ImageParts that are affected by image processing.</param>
        public ImageProcessingAttribute(int minInputImageCount, int maxInputImageCount, int minOutputImageCount, int maxOutputImageCount, AffectedImageParts affectedImageParts)
            : this(affectedImageParts)
        {
            this.minInputImageCount = minInputImageCount;
            this.maxInputImageCount = maxInputImageCount;
            this.minOutputImageCount = minOutputImageCount;
            this.maxOutputImageCount = maxOutputImageCount;
        }

        ///<summary>
        ///Initializes a new instance of the ImageProcessingAttribute class using the specified parameters.
        ///</summary>
        ///<param name="inputImageCount">The number of input images allowed.</param>
        ///<param name="outputImageCount">The number of output images allowed.</param>
        ///<param name="affectedImageParts">The ImageParts that are affected by image processing.</param>
        public ImageProcessingAttribute(int inputImageCount, int outputImageCount, AffectedImageParts affectedImageParts)
            : this(inputImageCount, inputImageCount, outputImageCount, outputImageCount, affectedImageParts)
        {
        }

        ///<summary>
        ///Initializes a new instance of the ImageProcessingAttribute class with the numbers of input and output
        ///images; the affected parts are unspecified.
        ///</summary>
        public ImageProcessingAttribute(int inputImageCount, int outputImageCount)
            : this(inputImageCount, outputImageCount, AffectedImageParts.Unspecified)
        {
        }

        ///<summary>
        ///Initializes a new instance of the ImageProcessingAttribute class that only sets flags: unspecified parts and
        ///unbounded image counts, as for a function without the attribute.
        ///</summary>
        public ImageProcessingAttribute()
            : this(AffectedImageParts.Unspecified)
        {
        }

        ///<summary>
        ///Initializes a new instance of the ImageProcessingAttribute class using the specified parameter.
        ///</summary>
        ///<param name="affectedImageParts">The ImageParts that are affected by image processing.</param>
        public ImageProcessingAttribute(AffectedImageParts affectedImageParts)
        {
            this.affectedImageParts = affectedImageParts;
            // Every constructor chains here, so in-place processing is enabled unless the
            // attribute sets CanProcessInPlace = false.
            CanProcessInPlace = true;
        }

        /// <summary>
        /// Cache keyed by function type. Shared by all threads and guarded by locking the
        /// dictionary itself.
        /// </summary>
        private static readonly Dictionary<Type, ImageProcessingAttribute> attributes = new Dictionary<Type, ImageProcessingAttribute>();

        ///<summary>
        ///Returns the minimum number of input images allowed.
        ///</summary>
        public int MinInputImageCount
        {
            get { return minInputImageCount; }
        }

        ///<summary>
        ///Returns the maximum number of input images allowed.
        ///</summary>
        public int MaxInputImageCount
        {
            get { return maxInputImageCount; }
        }

        ///<summary>
        ///Returns the minimum number of output images allowed.
        ///</summary>
        public int MinOutputImageCount
        {
            get { return minOutputImageCount; }
        }

        ///<summary>
        ///Returns the maximum number of output images allowed.
        ///</summary>
        public int MaxOutputImageCount
        {
            get { return maxOutputImageCount; }
        }

        ///<summary>
        ///Returns the ImageParts affected by this ImageProcessingAttribute.
        ///</summary>
        public AffectedImageParts AffectedImageParts
        {
            get { return affectedImageParts; }
        }

        ///<summary>
        /// If true, this function can handle image documents, which are divided into multiple blocks.
        ///</summary>
        public bool CanProcessMultiBlockImages
        {
            get { return canProcessMultiBlockImages; }

            set { canProcessMultiBlockImages = value; }
        }

        ///<summary>
        ///Gets or sets the image types that can be processed by a image processing function.
        ///</summary>
        public SupportedImageTypes SupportedImageTypes
        {
            get { return supportedImageTypes; }

            set { supportedImageTypes = value; }
        }

        /// <summary>
        /// Describes the native pixel type the function can process more quickly, if present; otherwise
        /// SupportedPixelType.None.  If a native format is specified, it must also be present in the
        /// SupportedPixelType.
        /// </summary>
        public SupportedPixelTypes NativelySupportedPixelTypes
        {
            get { return nativelySupportedPixelTypes; }
            set { nativelySupportedPixelTypes = value; }
        }

        /// <summary>
        /// Describes whether a ImageProcessing function can be executed when a image is used.
        /// </summary>
        public SupportedPixelTypes SupportedPixelTypes
        {
            get { return supportedPixelTypes; }

            set { supportedPixelTypes = value; }
        }


        /// <summary>
        /// Describes whether a ImageProcessing function can be executed when a image is used.
        /// </summary>
        public Dimensions RequiredImageDimensions { get; set; }


        /// <summary>
        /// Describes whether a ImageProcessing function is a pixel operation.
        /// </summary>
        public bool IsPixelOperation
        {
            get { return isPixelOperation; }

            set { isPixelOperation = value; }
        }

        /// <summary>
        /// Determines whether a ImageProcessing function is able to process rois.
        /// </summary>
        public bool CanProcessRois
        {
            get { return canProcessRois; }

            set { canProcessRois = value; }
        }


        /// <summary>
        /// Determines whether a ImageProcessing function can run asynchronously.
        /// </summary>
        public bool CanExecuteAsync
        {
            get { return canExecuteAsync; }

            set { canExecuteAsync = value; }
        }


        /// <summary>
        /// Determines whether a ImageProcessing function can run in-place, i.e. when the function method should allow image1 equals image2.
        /// </summary>
        public bool CanProcessInPlace { get; set; }
        

        /// <summary>
        /// Determines whether a ImageProcessing function can process images with the dimensions O, X, Y and Z.
        /// </summary>
        public bool CanProcessOxyz { get; set; }

        /// <summary>
        /// Determines whether a ImageProcessing function can make use of dirty handling.
        /// </summary>
        public bool CanUseDirtyHandling
        {
            get { return canUseDirtyHandling; }

            set { canUseDirtyHandling = value; }
        }

        /// <summary>
        /// Determines to suppress the pyramid of this image processing function.
        /// </summary>
        public bool SuppressPyramid
        {
            get { return suppressPyramid; }

            set { suppressPyramid = value; }
        }

        ///<summary>
        ///Returns the ImageProcessingAttribute for a specified ImageProcessing function type.
        ///</summary>
        public static ImageProcessingAttribute GetAttribute(Type t)
        {
            if (t == null)
            {
                throw new ArgumentNullException("t");
            }

            // Types without the attribute get a default descriptor: Unspecified parts, unbounded
            // counts and default flags.
            ImageProcessingAttribute attribute;

            // attribute lookup is a critical operation, which is often done during the threaded execution of all functions
            // in a dynamic network.
            lock (attributes)
            {
                // Each type is checked and reflected at most once. Later calls return the same
                // cached instance, so changing its properties affects every caller.
                if (!attributes.TryGetValue(t, out attribute))
                {
                    // Checked only on a cache miss. A non-FunctionBase type never gets cached, so
                    // it throws on every call.
                    if (!typeof (FunctionBase).IsAssignableFrom(t))
                    {
                        throw new ArgumentOutOfRangeException("t", "t must be a subtype of FunctionBase");
                    }

                    // The false argument skips inherited attributes, which matches Inherited =
                    // false: a subclass without its own attribute gets the default.
                    attribute = t.GetCustomAttributes(typeof (ImageProcessingAttribute), false).Cast<ImageProcessingAttribute>().FirstOrDefault();

                    attribute = attribute ?? new ImageProcessingAttribute(AffectedImageParts.Unspecified);

                    attributes[t] = attribute;
                }
            }
            return attribute;
        }

        /// <summary>
        ///  Returns the ImageProcessingAttribute for a specified ImageProcessing function.
        /// </summary>
        [NotNull]
        public static ImageProcessingAttribute GetAttribute(FunctionBase function)
        {
            if (function == null)
            {
                throw new ArgumentNullException("function");
            }

            return GetAttribute(function.GetType());
        }
    }
}
