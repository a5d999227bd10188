namespace CyriTix.Primitives
{
    /// <summary>
    /// Class for two dimensional imaging data
    /// </summary>
    [System.Diagnostics.DebuggerDisplay(@"Image2d Name: {Name} [{width} x {height}]: {pixelType} Bytes: {BufferSize} Disposed: {isDisposed} Border: {Border}")]
    public partial class Image2d : System.ComponentModel.INotifyPropertyChanged, IImage2d, Zenlelio.Micro.Interfaces.ISupportsUnsafeAccess, System.IDisposable, Zenlelio.Micro.Interfaces.IImage2dExtensions
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Image2d"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        public Image2d(string name)
        {
            // This constructor leaves ImageId at long.MaxValue and no initial pixel. The
            // parameterless and plain size constructors come through here; only the initPixel
            // constructor draws a numbered id.
            this.name = name;
        }
        #endregion


        #region Public Events

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        #endregion


        #region IRenderable Interface

        /// <summary>
        /// Gets the name of the image.
        /// </summary>
        public string Name
        {
            get { return this.name; }
            internal set
            {
                this.name = value;
            }
        }

        /// <summary>
        /// Through this interface callers can set the name, although the class setter is internal.
        /// </summary>
        string Zenlelio.Micro.Interfaces.IImage2dExtensions.Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }

        /// <summary>
        /// Gets the source rect.
        /// </summary>
        public System.Windows.Int32Rect SourceRect
        {
            get { return sourceRect; }
            internal set { sourceRect = value; }
        }

        /// <summary>
        /// Gets the image component.
        /// </summary>
        public ImageComponent ImageComponent
        {
            get
            {
                return this.imageComponent;
            }
            internal set
            {
                this.imageComponent = value;
            }
        }


        /// <summary>
        /// Gets the border size.
        /// </summary>
        public int BorderSize
        {
            get
            {
                // Only the left side is reported, so the value is exact only for equal-sided
                // borders like those the setter builds.
                return border.Left;
            }
            internal set
            {
                this.border = new Image2dBorder(value);
                this.OnPropertyChanged("BorderSize");
            }
        }

        /// <summary>
        /// Gets or sets the border size org.
        /// </summary>
        /// <value>The border size org.</value>
        public int BorderSizeOrg
        {
            get
            {
                return this.borderSizeOrg;
            }
            internal set
            {
                this.borderSizeOrg = value;
            }
        }

        /// <summary>
        /// The result starts from the accessor bounds. Only when the union of all sub blocks
        /// differs from those bounds are the start and size of each dimension listed by
        /// GetContainedDimensions replaced by the sub block extent. The two flags are passed
        /// straight to GetContainedDimensions.
        /// </summary>
        private static CyriTix.SubsetBounds GetCorrectBounds(CyriTix.ImageAccessor thisImageAccessor, bool includeXY, bool includeM)
        {
            CyriTix.SubsetBounds resultingActiveBounds = thisImageAccessor.Bounds.Clone();
            CyriTix.ImageSubBlockCollection allSubBlocks = thisImageAccessor.GetSubBlocks(thisImageAccessor.Bounds, 1, 1e-05);
            CyriTix.SubsetBounds resultingAllSubBlockBounds = allSubBlocks.GetBounds();
            if (!resultingAllSubBlockBounds.Matches(thisImageAccessor.Bounds))
            {
                foreach (CyriTix.ImageDimension dimension in resultingAllSubBlockBounds.GetContainedDimensions(includeXY, includeM))
                {
                    resultingActiveBounds.SetStart(dimension, resultingAllSubBlockBounds.GetStart(dimension));
                    resultingActiveBounds.SetSize(dimension, resultingAllSubBlockBounds.GetSize(dimension));
                }
            }
            return resultingActiveBounds;
        }


        /// <summary>
        /// Sets the image.
        /// </summary>
        /// <param name="imageAccessor">The image accessor.</param>
        /// <param name="sourceRect">The source rect.</param>
        /// <param name="imageComponentSrc">The image component.</param>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <param name="borderSize">Size of the border.</param>
        public void SetImage(CyriTix.ImageAccessor imageAccessor, System.Windows.Int32Rect sourceRect, ImageComponent imageComponentSrc, PixelType pixelType, int borderSize)
        {
            // A null accessor leaves the image unchanged, including its component and border
            // settings.
            if (imageAccessor == null)
            {
                return;
            }

            // Do not remove next line of code!
            // It is used to verify if the bounds specified are correctly detected as filled
            // This is necessary to avoid possible exceptions when dealing with images having a Bounds.Start<Dim> different to 0.
            GetCorrectBounds(imageAccessor, true, false);

            // These properties are set only after the bounds check above, so an exception there
            // leaves them as they were.
            this.ImageComponent = imageComponentSrc;
            this.BorderSizeOrg = borderSize;
            // BorderSize builds a border of equal width on all four sides and raises
            // PropertyChanged.
            this.BorderSize = borderSize;
            this.SourceRect = sourceRect;

            // pixeldata (image content)	
            PixelType spt = PixelHelper.GetComponentPixelType(imageAccessor.PixelType);
            PixelType requestedPixelType = PixelHelper.GetComponentPixelType(pixelType);

            // one way to initialize
            int bsize = this.BorderSize;


            // The source bounds grow by the border on every side, so border pixels are read from
            // the document itself. Example: StartX 0 and SizeX 100 with border 5 give StartX -5
            // and SizeX 110.
            CyriTix.SubsetBounds enlargedBounds = imageAccessor.Bounds.Clone();
            enlargedBounds.StartX -= bsize;
            enlargedBounds.StartY -= bsize;
            // With a zero-size accessor and a positive border, the enlarged width is exactly twice
            // the border. DeflateSize then throws ArgumentOutOfRangeException, because it must
            // leave at least one pixel.
            enlargedBounds.SizeX += (2 * bsize);
            enlargedBounds.SizeY += (2 * bsize);

            // Absolute origin keeps the enlarged start as document coordinates. The 0-based
            // rectangle below then selects the whole enlarged region.
            CyriTix.ImageAccessor enlargedAccessor = new CyriTix.ImageAccessor(imageAccessor.Container, enlargedBounds, CyriTix.BoundsOrigin.Absolute);

            System.Windows.Int32Rect enlargedSourceRect = new System.Windows.Int32Rect(0, 0, enlargedBounds.SizeX, enlargedBounds.SizeY);

            // DataInit clears the buffer with the initial pixel first, so anything the accessor
            // does not fill keeps that value.
            Image2dInitializeModes mode = Image2dInitializeModes.CopyContent | Image2dInitializeModes.DataInit;

            // Scalar sources take this branch whatever component was requested.
            if (CyriTix.PixelHelper.IsScalar(imageAccessor.PixelType))
            {
                // Copying with an empty border yields a plain image of the enlarged size.
                // DeflateSize then turns the outer band into the border without moving pixels.
                // Example: 110 x 110 with no border becomes 100 x 100 with a border of 5.
                this.InitializeFrom(enlargedAccessor,
                    enlargedSourceRect, Image2dBorder.Empty,
                    mode,
                    requestedPixelType);
                // revert back to original 
                this.DeflateSize(bsize);
                return;
            }

            // For colour sources the component picks the copy. Gray converts to the requested
            // component type, a single channel passes its enum value as the component index, and
            // RGB keeps the caller's pixel type with index -1.
            switch (this.ImageComponent)
            {
                case CyriTix.ImageComponent.Gray:
                    {
                        this.InitializeFrom(enlargedAccessor,
                            enlargedSourceRect, Image2dBorder.Empty,
                            mode,
                            requestedPixelType);
                        // revert back to original 
                        this.DeflateSize(borderSize);
                        break;
                    }

                case CyriTix.ImageComponent.Blue:
                case CyriTix.ImageComponent.Green:
                case CyriTix.ImageComponent.Red:
                    {
                        this.InitializeFrom(enlargedAccessor,
                            enlargedSourceRect, Image2dBorder.Empty,
                            mode,
                            requestedPixelType, (int)this.ImageComponent);
                        // revert back to original 
                        this.DeflateSize(borderSize);
                        break;
                    }

                case CyriTix.ImageComponent.RGB:
                    {
                        this.InitializeFrom(enlargedAccessor,
                            enlargedSourceRect, Image2dBorder.Empty,
                            mode,
                            pixelType, -1);
                        // revert back to original
                        this.DeflateSize(borderSize);
                        break;
                    }
                // Any other component copies nothing, although the properties above have already
                // been updated.
                default:
                    {
                        break;
                    }
            }


        }

        /// <summary>
        /// Sets the images.
        /// </summary>
        /// <param name="images">The images.</param>
        /// <param name="imageAccessor">The image accessor.</param>
        /// <param name="sourceRect">The source rect.</param>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <param name="borderSize">Size of the border.</param>
        public static void SetImages(Image2d[] images, CyriTix.ImageAccessor imageAccessor, System.Windows.Int32Rect sourceRect, PixelType pixelType, int borderSize)
        {
            if (imageAccessor == null)
            {
                return;
            }

            // Do not remove next line of code!
            // It is used to verify if the bounds specified are correctly detected as filled
            // This is necessary to avoid possible exceptions when dealing with images having a Bounds.Start<Dim> different to 0.
            GetCorrectBounds(imageAccessor, true, false);

            // Border and source rect are stored on each image before copying; ImageComponent is
            // left as it is.
            for (int i = 0; i < images.Length; i++)
            {
                images[i].BorderSizeOrg = borderSize;
                images[i].BorderSize = borderSize;
                images[i].SourceRect = sourceRect;
            }

            // pixeldata (image content)	
            PixelType requestedPixelType = PixelHelper.GetComponentPixelType(imageAccessor.PixelType);

            CyriTix.SubsetBounds enlargedBounds = imageAccessor.Bounds.Clone();
            enlargedBounds.StartX -= borderSize;
            enlargedBounds.StartY -= borderSize;
            enlargedBounds.SizeX += (2 * borderSize);
            enlargedBounds.SizeY += (2 * borderSize);

            
            CyriTix.ImageAccessor enlargedAccessor = new CyriTix.ImageAccessor(imageAccessor.Container, enlargedBounds,CyriTix.BoundsOrigin.Absolute);

            System.Windows.Int32Rect enlargedSourceRect = new System.Windows.Int32Rect(0, 0, enlargedBounds.SizeX, enlargedBounds.SizeY);

            Image2dInitializeModes mode = Image2dInitializeModes.CopyContent | Image2dInitializeModes.DataInit;

            // The three-image InitializeFrom copies only for exactly three images and a Bgr24,
            // Bgr48, Bgr96Float or Bgra32 accessor.
            InitializeFrom(images, enlargedAccessor,
                enlargedSourceRect, Image2dBorder.Empty,
                mode,
                requestedPixelType);
              
            // revert back to original
            for (int i = 0; i < images.Length; i++)
            {
                // Each image is shrunk back by the border, as in SetImage.
                images[i].DeflateSize(borderSize);
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Sets the image.
        /// </summary>
        /// <param name="imageAccessor">The image accessor.</param>
        /// <param name="imageComponent">Source of the image.</param>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <param name="borderSize">Size of the border.</param>
        public void SetImage(CyriTix.ImageAccessor imageAccessor, ImageComponent imageComponent, PixelType pixelType, int borderSize)
        {
            this.SetImage(
                imageAccessor,
                System.Windows.Int32Rect.Empty,
                imageComponent,
                pixelType,
                borderSize);
        }

        /// <summary>
        /// Sets the image.
        /// </summary>
        /// <param name="imageAccessor">The image accessor.</param>
        /// <param name="imageComponent">The image component.</param>
        public void SetImage(CyriTix.ImageAccessor imageAccessor, ImageComponent imageComponent)
        {
            // The Gray8 fallback only avoids dereferencing a null accessor, since SetImage returns
            // at once for null.
            this.SetImage(
                imageAccessor,
                System.Windows.Int32Rect.Empty,
                imageComponent,
                (imageAccessor == null) ? PixelType.Gray8 : imageAccessor.PixelType,
                0);
        }

        /// <summary>
        /// Sets the image.
        /// </summary>
        /// <param name="imageAccessor">The image accessor.</param>
        public void SetImage(CyriTix.ImageAccessor imageAccessor)
        {
            this.SetImage(imageAccessor,
                System.Windows.Int32Rect.Empty,
                ImageComponent.Gray,
                (imageAccessor == null) ? PixelType.Gray8 : imageAccessor.PixelType,
                0);
        }


        /// <summary>
        /// Raises the property changed event, called by the affected property itself
        /// </summary>
        /// <param name="name">The name of the changed property.</param>
        protected void OnPropertyChanged(string name)
        {
            // The handler is copied first, so a subscriber removed on another thread between the
            // check and the call cannot cause a NullReferenceException.
            System.ComponentModel.PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }

        #endregion

        #region Public Operators

        /// <summary>
        /// Add a specified image2d to another
        /// </summary>
        /// <param name="a">First image</param>
        /// <param name="b">Second image</param>
        /// <returns>Image which is the sum</returns>
        public static Image2d operator +(Image2d a, Image2d b)
        {
            // The result is cast with as, so anything other than an Image2d comes back as null.
            return Arithmetic(Operation.Addition, a, b) as Image2d;
        }

        /// <summary>
        /// Adds an amount to image (to all pixels, with clipping behavior)
        /// </summary>
        /// <param name="a">The image</param>
        /// <param name="b">Value to add</param>
        /// <returns>Image with new brightness values</returns>
        public static Image2d operator +(Image2d a, double b)
        {
            return Arithmetic(Operation.Addition, b, a) as Image2d;
        }

        /// <summary>
        /// Adds an amount to image (to all pixels, with clipping behavior)
        /// </summary>
        /// <param name="a">Value to add</param>
        /// <param name="b">The image</param>
        /// <returns>Image with new brightness values</returns>
        public static Image2d operator +(double a, Image2d b)
        {
            return Arithmetic(Operation.Addition, a, b) as Image2d;
        }

        /// <summary>
        /// Subtract a specified Image2d from another Image2d
        /// </summary>
        /// <param name="a">First image</param>
        /// <param name="b">Image to be subtracted</param>
        /// <returns>Image which is the difference</returns>
        public static Image2d operator -(Image2d a, Image2d b)
        {
            return Arithmetic(Operation.Subtraction, a, b) as Image2d;
        }

        /// <summary>
        /// Subtract an amount of gray values to image (to all pixels, with clipping behavior)
        /// </summary>
        /// <param name="a">The image</param>
        /// <param name="b">Value to subtract</param>
        /// <returns>Image with new brightness values</returns>
        public static Image2d operator -(Image2d a, double b)
        {
            // Subtracting a scalar is done as adding its negative. Example: image - 10 runs
            // Addition with operand -10.
            return Arithmetic(Operation.Addition, -b, a) as Image2d;
        }

        /// <summary>
        /// Subtract image from amount of gray values to image (to all pixels, with clipping behavior)
        /// </summary>
        /// <param name="a">The value from which the image should be subtracted</param>
        /// <param name="b">The image to subtract</param>
        /// <returns>Image with new brightness values</returns>
        public static Image2d operator -(double a, Image2d b)
        {
            // The scalar comes first in the argument list here, so it is the minuend.
            return Arithmetic(Operation.Subtraction, a, b) as Image2d;
        }

        /// <summary>
        /// Multiplies a specified image with another image
        /// </summary>
        /// <param name="a">First image</param>
        /// <param name="b">Second image</param>
        /// <returns>Image which is the product</returns>
        public static Image2d operator *(Image2d a, Image2d b)
        {
            return Arithmetic(Operation.Multiplication, a, b) as Image2d;
        }

        /// <summary>
        /// Multiplies an image with a value (to all pixels, with clipping behavior)
        /// </summary>
        /// <param name="a">The image</param>
        /// <param name="b">Value by which to multiply</param>
        /// <returns>The multiplied image</returns>
        public static Image2d operator *(Image2d a, double b)
        {
            return Arithmetic(Operation.Multiplication, b, a) as Image2d;
        }

        /// <summary>
        /// Multiplies an image with a value (to all pixels, with clipping behavior)
        /// </summary>
        /// <param name="a">Value by which to multiply</param>
        /// <param name="b">The image</param>
        /// <returns>The multiplied image</returns>
        public static Image2d operator *(double a, Image2d b)
        {
            return Arithmetic(Operation.Multiplication, a, b) as Image2d;
        }

        /// <summary>
        /// Divide a specified Image2d by another Image2d
        /// </summary>
        /// <param name="a">First image</param>
        /// <param name="b">Image which serves to divide</param>
        /// <returns>Image which is the quotient</returns>
        public static Image2d operator /(Image2d a, Image2d b)
        {
            return Arithmetic(Operation.Division, a, b) as Image2d;
        }

        /// <summary>
        /// Divides an image by a value (to all pixels, with clipping behavior)
        /// </summary>
        /// <param name="a">The image</param>
        /// <param name="b">Value by which to divide</param>
        /// <returns>Image with new brightness values</returns>
        public static Image2d operator /(Image2d a, double b)
        {
            // Dividing by a scalar multiplies by its reciprocal. Example: dividing by 4 multiplies
            // by 0.25, and dividing by 0 passes an infinite operand.
            return Arithmetic(Operation.Multiplication, 1 / b, a) as Image2d;
        }

        /// <summary>
        /// Divides a value by an image (to all pixels, with clipping behavior)
        /// </summary>
        /// <param name="a">The value which should be divided by the image</param>
        /// <param name="b">The image by which to divide</param>
        /// <returns>Image with new brightness values</returns>
        public static Image2d operator /(double a, Image2d b)
        {
            return Arithmetic(Operation.Division, a, b) as Image2d;
        }


        private enum Operation : int
        {
            /// <summary>
            /// Addition
            /// </summary>
            Addition = 0,
            /// <summary>
            /// Subtraction
            /// </summary>
            Subtraction = 1,
            /// <summary>
            /// Multiplication
            /// </summary>
            Multiplication = 2,
            /// <summary>
            /// Division
            /// </summary>
            Division = 3,
        }

        /// <summary>
        /// The scalar operand is 0 here. Image-with-image operators bind to this overload because
        /// an Image2d cannot convert to the double parameter.
        /// </summary>
        private static object Arithmetic(Operation operation, params object[] inputs)
        {
            return Arithmetic(operation, 0, inputs);
        }

        /// <summary>
        /// Image-with-scalar operators pass the number as operand and the image in inputs.
        /// ScalarArithmetic is in the one library that holds this class, and exceptions thrown
        /// inside Execute arrive wrapped in TargetInvocationException.
        /// </summary>
        private static object Arithmetic(Operation operation, double operand, params object[] inputs)
        {
            System.Reflection.Assembly assembly = typeof(Image2d).Assembly;

            System.Type scalarArithClass = assembly.GetType("Zenlelio.Micro.Processing.ScalarArithmetic");

            return scalarArithClass.InvokeMember(@"Execute",
            System.Reflection.BindingFlags.Public |
            System.Reflection.BindingFlags.InvokeMethod |
            System.Reflection.BindingFlags.Static,
            null, null, new object[] { operation, operand, inputs });
        }
        #endregion


        #region public Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="Image2d"/> class.
        /// </summary>
        public Image2d() :
            this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Image2d"/> class.
        /// </summary>
        /// <param name="initPixel">The initial pixel.</param>
        public Image2d(object initPixel)
        {
            // Interlocked keeps ids unique across threads, and the first id is 1.
            this.localId = System.Threading.Interlocked.Increment(ref Image2d.debugId);

            // The initial pixel fills every newly allocated owned buffer and is the default for
            // Clear().
            this.initPixel = initPixel;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Image2d"/> class.
        /// </summary>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="pixelType">Type of the pixel.</param>
        public Image2d(int width, int height, PixelType pixelType) :
           this(null)
        {
            this.Initialize(width, height, pixelType);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Image2d"/> class.
        /// </summary>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <param name="initPixel">The initial pixel.</param>
        public Image2d(int width, int height, PixelType pixelType, object initPixel) :
            this(initPixel)
        {
            this.Initialize(width, height, pixelType);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Image2d"/> class.
        /// </summary>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <param name="border">The border.</param>
        public Image2d(int width, int height, PixelType pixelType, Image2dBorder border) :
           this(null)
        {
            this.Initialize(width, height, pixelType, border);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Image2d"/> class.
        /// </summary>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <param name="border">The border.</param>
        /// <param name="initPixel">The initial pixel.</param>
        public Image2d(int width, int height, PixelType pixelType, Image2dBorder border, object initPixel = null) :
            this(initPixel)
        {
            this.Initialize(width, height, pixelType, border);
        }
        #endregion


        #region Public Properties

        /// <summary>
        /// Whether to throw exceptions at access inconsistency between all uses of the public property <see cref="Image2d.Data"/>.
        /// </summary>
        /// <remarks>
        /// See also <see cref="Image2dData"/> for detailed description of the access mechanism, problems and solution to the shortcomings
        /// of WPF's RenderTargetBitmap class.
        /// </remarks>
        public static bool ThrowOnAccessInconsistency { get; set; }


        /// <summary>
        /// Gets the image identifier.
        /// </summary>
        /// <value>The image identifier.</value>
        public long ImageId
        {
            get { return this.localId; }
        }
        /// <summary>
        /// Gets or sets if the buffers are managed (.NET) arrays.
        /// </summary>
        /// <remarks>
        /// The default is using unmanaged buffers which can be handed to native APIs or instantly copied to display hardware.
        /// Keep existing Image2d instances in sync when running this method to switch the memory type of all Image2d instances
        /// in your environment (i.e. if you handle the Dispatcher.ShutDownStarted event).
        /// </remarks>
        public bool UseManagedMemory { get; set; }

        /// <summary>
        /// Gets the number of <see cref="BeginAccess"/> calls not yet matched by <see cref="EndAccess"/>.
        /// </summary>
        public int AccessCounter
        {
            get
            {
                return this.accessCounter;
            }
        }

        /// <summary>
        /// This method is used to retrieve all relevant information from <see cref="Image2d"/> instances. The <see cref="Image2dData">Data</see>
        /// can then be put to use i. e. as RenderTargetBitmap, as input to Native Code or to finally release access
        /// to the image data.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">
        /// If the property <see cref="Image2d.ThrowOnAccessInconsistency"/> is set to true this exception is
        /// thrown if this property is accessed while <see cref="Image2d.AccessCounter"/> is 0.
        /// </exception>
        /// <exception cref="System.ObjectDisposedException"> The image is already disposed. </exception>
        /// <remarks>
        /// See <see cref="Image2dData"/> for more detailed information.
        /// </remarks>
        public Image2dData Data
        {
            get
            {
                if (this.accessCounter < 1)
                {
                    if (Image2d.ThrowOnAccessInconsistency)
                    {
                        throw new System.InvalidOperationException(@"BeginAccess was not called");
                    }
                }

                // Each read builds a new Image2dData and goes through GetDataLines. It therefore
                // throws ObjectDisposedException on a disposed image and opens an access itself
                // when none is open.
                return new Image2dData
                {
                    width = this.width,
                    height = this.height,
                    pixelType = (int)this.pixelType,
                    dataLines = this.GetDataLines(),
                    border = this.border,
                    leftOrg = this.leftOrg,
                    topOrg = this.topOrg,
                    widthOrg = this.widthOrg,
                    heightOrg = this.heightOrg,
                    Owner = this
                };
            }
        }

        /// <summary>
        /// Gets the type of the underlying pixel used.
        /// </summary>
        /// <value>The type of the pixel.</value>
        public PixelType PixelType
        {
            get { return this.pixelType; }
        }

        /// <summary>
        /// Total width including borders
        /// </summary>
        public int TotalWidth
        {
            get { return this.width + this.border.TotalWidth; }
        }

        /// <summary>
        /// Total height including borders
        /// </summary>
        public int TotalHeight
        {
            get { return this.height + this.border.TotalHeight; }
        }

        /// <summary>
        /// Width without borders
        /// </summary>
        public int Width
        {
            get { return this.width; }
        }

        /// <summary>
        /// Height without borders
        /// </summary>
        public int Height
        {
            get { return this.height; }
        }



        /// <summary>
        /// Holds a borders on all sides for this image
        /// </summary>
        public Image2dBorder Border
        {
            get { return this.border; }
        }

        /// <summary>
        /// Stride of bitmap taking borders into account.
        /// </summary>
        public int Stride
        {
            // Rows have no padding: the stride is the bordered width times bytes per pixel.
            // Example: 100 pixels wide with a border of 2 per side at 3 bytes per pixel gives 104
            // x 3 = 312 bytes.
            get { return this.TotalWidth * PixelHelper.GetBytesPerPixel(this.PixelType); }
        }

        /// <summary>
        /// Total buffer size, including borders
        /// </summary>
        public int BufferSize
        {
            // BufferSize is computed in int. Initialize rejects extents whose byte count exceeds
            // int.MaxValue, so it does not overflow for those. ByteLength is the same product in
            // ulong.
            get { return this.Stride * this.TotalHeight; }
        }

        /// <summary>
        /// Total buffer size, including borders
        /// </summary>
        public ulong ByteLength
        {
            get { return (ulong)this.Stride * (ulong)this.TotalHeight; }
        }

        /// <summary>
        /// Width of bitmap taking borders into account.
        /// </summary>
        public int WidthInBytes
        {
            get { return this.TotalWidth * PixelHelper.GetBytesPerPixel(this.PixelType); }
        }


        /// <summary>
        /// Offset relative to DataBuffer, taking borders into account
        /// </summary>
        public int OffsetInBytes
        {
            get
            {
                int bytesPerPixel = PixelHelper.GetBytesPerPixel(this.PixelType);
                // Example: stride 312, top and left border 2, 3 bytes per pixel gives 2 x 312 + 2
                // x 3 = 630.
                return (this.Border.Top * this.WidthInBytes) + (this.Border.Left * bytesPerPixel);
            }
        }

        /// <summary>
        /// True if image is empty, otherwise false
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                // Emptiness counts the border, so a zero-sized interior with a non-zero border is
                // not empty.
                if (this.TotalWidth == 0 ||
                    this.TotalHeight == 0)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is disposed.
        /// </summary>
        /// <value><c>true</c> if this instance is disposed; otherwise, <c>false</c>.</value>
        public bool IsDisposed
        {
            get { return this.isDisposed; }
        }

        /// <summary>
        /// True if memory has been allocated (is valid). Otherwise false.
        /// </summary>
        public bool IsMemoryAllocated
        {
            get { return this.dataBufferValid; }
        }

        /// <summary>
        /// Gets or sets the original type of the pixel.
        /// </summary>
        /// <value>The type of the pixel org.</value>
        public PixelType PixelTypeOrg
        {
            get { return this.pixelTypeOrg; }
            set
            {
                this.pixelTypeOrg = value;
            }
        }

        /// <summary>
        /// Gets or sets the pixel plane.
        /// </summary>
        /// <value>The pixel plane.</value>
        public int PixelPlane
        {
            get { return this.pixelPlane; }
            set
            {
                this.pixelPlane = value;
            }
        }

        /// <summary>
        /// Gets or sets the left org.
        /// </summary>
        /// <value>The left org.</value>
        public int LeftOrg
        {
            get { return this.leftOrg; }
            set
            {
                this.leftOrg = value;
            }
        }

        /// <summary>
        /// Gets or sets the top org.
        /// </summary>
        /// <value>The top org.</value>
        public int TopOrg
        {
            get { return this.topOrg; }
            set
            {
                this.topOrg = value;
            }
        }

        /// <summary>
        /// Gets or sets the width org.
        /// </summary>
        /// <value>The width org.</value>
        public int WidthOrg
        {
            get { return this.widthOrg; }
            set
            {
                this.widthOrg = value;
            }
        }

        /// <summary>
        /// Gets or sets the height org.
        /// </summary>
        /// <value>The height org.</value>
        public int HeightOrg
        {
            get { return this.heightOrg; }
            set
            {
                this.heightOrg = value;
            }
        }
        #endregion

        /// <summary>
        /// Initializes all images in array at same time, removing IO bottleneck.
        /// </summary>
        /// <param name="images">The images.</param>
        /// <param name="imageAccessor">The image accessor.</param>
        /// <param name="sourceRect">The source rect.</param>
        /// <param name="border">The border.</param>
        /// <param name="modes">The modes.</param>
        /// <param name="pixelType">Type of the pixel.</param>
        public static void InitializeFrom(
            Image2d[] images,
            CyriTix.ImageAccessor imageAccessor,
            System.Windows.Int32Rect sourceRect,
            Image2dBorder border,
            Image2dInitializeModes modes,
            PixelType pixelType)
        {
            InitializeFrom(images,
            imageAccessor,
            sourceRect,
            border,
            modes,
            pixelType,
            System.Windows.Int32Rect.Empty,
            System.Windows.Int32Rect.Empty,
            System.Windows.Int32Rect.Empty);

        }

        /// <summary>
        /// Initializes all images in array at same time, removing IO bottleneck.
        /// </summary>
        /// <param name="images">The images.</param>
        /// <param name="imageAccessor">The image accessor.</param>
        /// <param name="sourceRect">The source rect.</param>
        /// <param name="border">The border.</param>
        /// <param name="modes">The modes.</param>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <param name="destinationRect">The destination rect.</param>
        /// <param name="sourceClipRect">The source clip rect.</param>
        /// <param name="destinationClipRect">The destination clip rect.</param>
        public static unsafe void InitializeFrom(
            Image2d[] images,
            CyriTix.ImageAccessor imageAccessor,
            System.Windows.Int32Rect sourceRect,
            Image2dBorder border,
            Image2dInitializeModes modes,
            PixelType pixelType,
            System.Windows.Int32Rect destinationRect,
            System.Windows.Int32Rect sourceClipRect,
            System.Windows.Int32Rect destinationClipRect)
        {
            // Exactly three target images are expected; any other count returns with nothing
            // changed.
            if (images.Length != 3)
            {
                return;
            }

            // Other pixel types return before any image is touched.
            switch (imageAccessor.PixelType)
            {
                case CyriTix.PixelType.Bgr24:
                case CyriTix.PixelType.Bgr48:
                case CyriTix.PixelType.Bgr96Float:
                case CyriTix.PixelType.Bgra32:
                    {
                        // OK
                        break;
                    }

                default:
                    {
                        return;
                    }
            }
            if (sourceRect.IsEmpty)
            {
                sourceRect = new System.Windows.Int32Rect(0, 0, imageAccessor.Bounds.SizeX, imageAccessor.Bounds.SizeY);
            }

            System.Windows.Int32Rect imageAccessorRect = new System.Windows.Int32Rect(0, 0, imageAccessor.Bounds.SizeX, imageAccessor.Bounds.SizeY);

            for (int i = 0; i < images.Length; i++)
            {
                Image2d img = images[i];
                img.Initialize(sourceRect, pixelType, border);

                img.WidthOrg = imageAccessorRect.Width;
                img.HeightOrg = imageAccessorRect.Height;
                img.PixelTypeOrg = imageAccessor.PixelType;

                // An empty extent ends the whole call, so images after this one are not
                // initialized and nothing is copied.
                if (img.Width == 0 || img.Height == 0)
                {
                    return;
                }

                if ((modes & Image2dInitializeModes.CopyContent) != Image2dInitializeModes.Extent)
                {
                    if (!border.IsEmpty)
                    {
                        Image2dBorder oldBorder = border;
                        border = Zenlelio.Micro.Processing.Primitives.FillBorders.StripBorder(border, sourceRect, imageAccessorRect);
                        Zenlelio.Micro.Processing.Primitives.FillBorders.CheckBorder(border, sourceRect, imageAccessorRect);
                        img.border = Zenlelio.Micro.Processing.Primitives.FillBorders.GetModifiedBorder(border, sourceRect, imageAccessorRect);
                        if (img.border != oldBorder)
                        {
                            img.InvalidateDataBuffer();
                            img.InvalidateDataLines();
                        }
                        sourceRect = new System.Windows.Int32Rect(
                            sourceRect.X - img.border.left, sourceRect.Y - img.border.top,
                            sourceRect.Width + img.border.TotalWidth, sourceRect.Height + img.border.TotalHeight);
                    }
                    if ((modes & Image2dInitializeModes.DataInit) != Image2dInitializeModes.Extent)
                    {
                        img.Clear(img.initPixel);
                    }

                    if (destinationRect.IsEmpty)
                    {
                        destinationRect = new System.Windows.Int32Rect(0, 0, sourceRect.Width, sourceRect.Height);
                    }
                }
            }

            // Initialize and fill region
            int begunCount = 0;
            try
            {
                CyriTix.SubsetBounds sourceBounds = new CyriTix.SubsetBounds(sourceRect);
                System.IntPtr[] data = new System.IntPtr[3];

                int bufSize = 0;
                int stride = 0;
                for (int i = 0; i < images.Length; i++)
                {
                    Image2d img = images[i];

                    img.BeginAccess();
                    begunCount++;

                    data[i] = img.GetDataBuffer();
                    // The first image sets the reference size and stride. A later image that
                    // differs in either ends the copy without writing pixels.
                    if (i == 0)
                    {
                        bufSize = img.BufferSize;
                        stride = img.Stride;
                    }
                    else
                    {
                        if (bufSize != img.BufferSize)
                        {
                            return;
                        }
                        if (stride != img.Stride)
                        {
                            return;
                        }
                    }
                }

                using (ImageDataLock imageLock = new ImageDataLock(images))
                {
                    // The three buffer addresses are packed into a pinned pointer table, and the
                    // table's address is passed where a single buffer goes elsewhere. bufSize and
                    // stride describe one plane, which is why all three had to match.
                    byte[] dataArray = new byte[3 * System.IntPtr.Size];


                    fixed (byte* array = dataArray)
                    {
                        for (int i = 0; i < 3; i++)
                        {
                            ((byte**)array)[i] = (byte*)images[i].GetDataBuffer();
                        }

                        CyriTix.DataMapping dataMapping = new CyriTix.DataMapping
                        {
                            PixelComponent = int.MaxValue
                        };
                        imageAccessor.CopyPixelsToBuffer(
                            sourceBounds,
                            sourceClipRect,
                            (System.IntPtr)array,
                            bufSize,
                            stride,
                            pixelType,
                            destinationRect,
                            destinationClipRect,
                            dataMapping,
                            CyriTix.BoundsOrigin.Relative);
                    }
                }
            }
            finally
            {
                for (int i = 0; i < begunCount; i++)
                {
                    Image2d img = images[i];

                    img.EndAccess();
                }
            }

            // multiple images, but only one set of borders information

            if (!border.IsEmpty)
            {
                for (int i = 0; i < images.Length; i++)
                {
                    Image2d img = images[i];

                    img.InternalFillBorders(border, sourceRect, imageAccessorRect);
                }
            }

        }

        /// <summary>
        /// Splits image components (RGB) into R, G, B arrays as gray images, or inserts one component
        /// </summary>
        /// <param name="imageSrc">The source image.</param>
        /// <param name="pixelComponentIndex">if -1 all components are split</param>
        public static Image2d[] SplitComponents(Image2d imageSrc, int pixelComponentIndex = -1)
        {
            const int MaxCount = 4;

            // In case of allocation  - for single component, the index = 0
            Image2d[] leftChannel = null;
            // Indices above 3 throw, and any negative index, not only -1, splits all components.
            if (pixelComponentIndex > 3)
            {
                throw new System.Exception(@"component index");
            }

            // imageSrc can be color or scalar, so split operates for all 
            if (pixelComponentIndex < 0)
            {
                // check if it is scalar - no splits
                if (PixelHelper.IsScalar(imageSrc.PixelType))
                {
                    // A scalar source returns a single clone whatever the index.
                    leftChannel = new Image2d[] { imageSrc.Clone() };
                    return leftChannel;
                }
                // now it is color - split all components
                if (!PixelHelper.GetIsColor(imageSrc.PixelType))
                {
                    // A type that is neither scalar nor colour returns null.
                    return leftChannel;
                }
                // In this path the returned array always has four entries.
                leftChannel = new Image2d[MaxCount];
                for (int i = 0; i < MaxCount; i++)
                {
                    leftChannel[i] = new Image2d();
                }

                SplitComponents(ref leftChannel, imageSrc);
                return leftChannel;
            }

            // fill with one component, works for gray and for color
            if (PixelHelper.IsScalar(imageSrc.PixelType))
            {
                leftChannel = new Image2d[] { imageSrc.Clone() };
                return leftChannel;
            }
            if (!PixelHelper.GetIsColor(imageSrc.PixelType))
            {
                return leftChannel;
            }
            leftChannel = new Image2d[1];
            leftChannel[0] = new Image2d();
            // The single target takes the source's width, height and border without copying
            // pixels.
            leftChannel[0].InitializeFrom(imageSrc, Image2dInitializeModes.ExtentWithBorder);
            GetComponent(ref leftChannel, imageSrc, pixelComponentIndex);
            return leftChannel;

        }
        /// <summary>
        /// Splits all components of a color image into the gray images of the array (component i,
        /// in memory order B, G, R, A, into images[i]); entries past the component count stay as they are.
        /// </summary>
        public static void SplitComponents(ref Image2d[] images, Image2d imageSrc)
        {
            int count = System.Math.Min(images.Length, GetComponentCount(imageSrc.PixelType));
            for (int i = 0; i < count; i++)
            {
                CopyComponent(imageSrc, images[i], i);
            }
        }

        /// <summary>
        /// Copies one component of imageSrc into images[0], as a gray image of the component type.
        /// </summary>
        public static void GetComponent(ref Image2d[] images, Image2d imageSrc, int pixelComponentIndex)
        {
            CopyComponent(imageSrc, images[0], pixelComponentIndex);
        }

        private static int GetComponentCount(PixelType pixelType)
        {
            return PixelHelper.GetBytesPerPixel(pixelType) / PixelHelper.GetBytesPerPixel(PixelHelper.GetComponentPixelType(pixelType));
        }

        private static unsafe void CopyComponent(Image2d imageSrc, Image2d imageDst, int component)
        {
            PixelType componentType = PixelHelper.GetComponentPixelType(imageSrc.PixelType);
            imageDst.InitializeFrom(imageSrc, Image2dInitializeModes.ExtentWithBorder, componentType);
            imageDst.PixelPlane = component;
            imageDst.PixelTypeOrg = imageSrc.PixelType;
            int srcBytes = PixelHelper.GetBytesPerPixel(imageSrc.PixelType);
            int dstBytes = PixelHelper.GetBytesPerPixel(componentType);
            try
            {
                imageSrc.BeginAccess();
                imageDst.BeginAccess();
                Image2dData src = imageSrc.Data;
                Image2dData dst = imageDst.Data;
                byte** srcLines = (byte**)src.dataLines;
                byte** dstLines = (byte**)dst.dataLines;
                // Border lines and columns are split as well.
                for (int y = -src.border.top; y < src.height + src.border.bottom; y++)
                {
                    byte* srcLine = srcLines[y] - src.border.left * srcBytes + component * dstBytes;
                    byte* dstLine = dstLines[y] - dst.border.left * dstBytes;
                    for (int x = 0; x < src.TotalWidth; x++)
                    {
                        Zenlelio.Micro.Utilities.CopyPrimitives.Copy(srcLine + x * srcBytes, dstLine + x * dstBytes, dstBytes);
                    }
                }
            }
            finally
            {
                imageDst.EndAccess();
                imageSrc.EndAccess();
            }
        }

        /// <summary>
        /// Generates the border pixels outside the valid region after a copy (see
        /// FillBorders.Execute); copiedRect is the region the whole buffer covers.
        /// </summary>
        protected void InternalFillBorders(Image2dBorder borderOrg, System.Windows.Int32Rect copiedRect, System.Windows.Int32Rect validRect)
        {
            if (this.border.IsEmpty)
            {
                return;
            }
            try
            {
                this.BeginAccess();
                Zenlelio.Micro.Processing.Primitives.FillBorders.Execute(this.Data, copiedRect, validRect);
            }
            finally
            {
                this.EndAccess();
            }
        }

        #region IImage2d Members


        /// <summary>
        /// Creates a proxy image that uses the pixel memory of the sub block
        /// </summary>
        /// <param name="imageSubBlock">The image sub block.</param>
        /// <returns>Image with pixel data attached</returns>
        /// <exception cref="System.ArgumentException">MemoryUnit does not implement ISupportsUnsafeAccess</exception>
        public static Image2d CreateProxy(CyriTix.ImageSubBlock imageSubBlock)
        {
            // Data access on the sub block is opened before the memory type is checked. The image
            // is sized without a border, so its BufferSize counts only the sub block's pixels when
            // AttachExternalMemory compares sizes.
            imageSubBlock.BeginImageDataAccess();

            Zenlelio.Micro.Interfaces.ISupportsUnsafeAccess supportsUnsafeAccess = imageSubBlock.Data.Memory as Zenlelio.Micro.Interfaces.ISupportsUnsafeAccess;
            if (supportsUnsafeAccess == null)
            {
                throw new System.ArgumentException("MemoryUnit does not implement ISupportsUnsafeAccess");
            }

            Image2d image2d = new Image2d(imageSubBlock.PixelBounds.SizeX, imageSubBlock.PixelBounds.SizeY, imageSubBlock.PixelType, Image2dBorder.Empty);
            // Swap-out is turned off before the image takes pointers into this memory.
            imageSubBlock.Data.PreventSwapOut = true;
            image2d.AttachExternalMemory(supportsUnsafeAccess);

            return image2d;
        }

        #endregion


        #region Public Methods

        /// <summary>
        /// Gets the data buffer at offset.
        /// </summary>
        /// <returns>Pointer to the first pixel inside the borders.</returns>
        public System.IntPtr GetDataBufferAtOffset()
        {
            System.IntPtr buffer = this.GetDataBuffer();
            // This skips the top border rows and the left border pixels. Step between rows with
            // Stride, not GetBytesPerLine.
            return (buffer + this.OffsetInBytes);
        }

        /// <summary>
        /// Gets the bytes per pixel.
        /// </summary>
        /// <returns>The bytes per pixel.</returns>
        public int GetBytesPerPixel()
        {
            return CyriTix.PixelHelper.GetBytesPerPixel(this.PixelType);
        }

        /// <summary>
        /// Gets the width of the row.
        /// </summary>
        /// <returns>The width of the row in bytes, without borders.</returns>
        public int GetBytesPerLine()
        {
            // This excludes the border, unlike Stride.
            return CyriTix.PixelHelper.GetBytesPerPixel(this.PixelType) * this.Width;
        }

        /// <summary>
        /// Get the bits per pixel.
        /// </summary>
        /// <returns>The retrieved bits per pixel value.</returns>
        public int GetBitsPerPixel()
        {
            return CyriTix.PixelHelper.GetBitsPerPixel(this.PixelType);
        }

        /// <summary>
        /// Gets the bounds.
        /// </summary>
        /// <returns>The bounds of the image without borders.</returns>
        public CyriTix.SubsetBounds GetBounds()
        {
            return new CyriTix.SubsetBounds(this.Width, this.Height);
        }

        /// <summary>
        /// Attaches an external memory unit to be used as underlying pixel data.
        /// </summary>
        /// <param name="memory">The memory to use. This memory (and all memory from the owning DataContainer) lives until this Image is Disposed.</param>
        /// <exception cref="System.ArgumentException">The memory size is not large enough.</exception>
        public void AttachExternalMemory(Zenlelio.Micro.Interfaces.ISupportsUnsafeAccess memory)
        {

            // The comparison uses BufferSize, which includes borders, so the final extent, border
            // and pixel type must be set before attaching.
            if (this.BufferSize > (long)memory.ByteLength)
            {
                throw new System.ArgumentException("Memory size is too small");
            }

            this.dataBufferMemory = memory;
            // Not owning the memory means AllocateDataBuffer will not replace it and
            // DisposeDataBuffer will not free it.
            this.isDataOwner = false;
            // Attaching also brings a disposed image back into use.
            this.isDisposed = false;
            this.dataBufferValid = true;
            // Clearing the pointer makes the next BeginAccess acquire one from the newly attached
            // memory.
            this.dataBuffer = System.IntPtr.Zero;

            //// Invalidate Datalines, Image2dDatai retrieves a new valid instance via lock calls (BeginAccess).
            this.InvalidateDataLines();
        }

        /// <summary>
        /// Initializizes this image
        /// </summary>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="pixelType">Type of the pixel.</param>
        public void Initialize(int width, int height, PixelType pixelType)
        {
            this.Initialize(width, height, pixelType, Image2dBorder.Empty);
        }

        /// <summary>
        /// Initializizes this image
        /// </summary>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <param name="border">The border.</param>
        public void Initialize(int width, int height, PixelType pixelType, Image2dBorder border)
        {
            this.Initialize(new System.Windows.Int32Rect(0, 0, width, height), pixelType, border);
        }

        /// <summary>
        /// Must be called before accessing DataBuffer.
        /// </summary>
        public void BeginAccess()
        {
            //// Order is significant to keep exact paraell execution with EndAccess
            bool lockTaken = false; object localObject = default;
            try
            {
                System.Threading.Monitor.Enter(localObject = this.syncObject, ref lockTaken);
                // The count is raised before EnsureDataBuffer because a fresh allocation may run
                // Clear, which opens and closes its own access. With the outer count already above
                // zero, that inner EndAccess cannot reach zero and release the pointer acquired
                // just below. The monitor is re-entrant, so the nested lock taken by Clear does
                // not block.
                System.Threading.Interlocked.Increment(ref this.accessCounter);
                EnsureDataBuffer();
                LockDataBuffer();
            }
            finally
            {
                if (lockTaken) System.Threading.Monitor.Exit(localObject);
            }
        }

        /// <summary>
        /// Must be called after accessing DataBuffer.
        /// </summary>
        public void EndAccess()
        {
            bool lockTaken = false; object localObject = default;
            try
            {
                System.Threading.Monitor.Enter(localObject = this.syncObject, ref lockTaken);
                // Only the call that brings the count back to zero releases the buffer and
                // data-line pointers, so nested pairs leave them held. Example: Begin, Begin, End
                // leaves the count at 1 and the pointer in place.
                if (System.Threading.Interlocked.Decrement(ref this.accessCounter) == 0)
                {
                    UnlockDataBuffer();
                    UnlockDataLines();
                }
            }
            finally
            {
                if (lockTaken) System.Threading.Monitor.Exit(localObject);
            }
        }

        /// <summary>
        /// Gets the data buffer. The <see cref="M:Image2d.BeginAccess"/> method must be called first.
        /// </summary>
        /// <returns>Pointer to the pixel data.</returns>
        /// <exception cref="System.InvalidProgramException">Throws an exception if <see cref="M:Image2d.BeginAccess"/>
        /// is not called before accessing the pixel pointer</exception>
        public System.IntPtr GetDataBuffer()
        {
            // Only BeginAccess sets this pointer and the closing EndAccess clears it, so with no
            // open access it holds IntPtr.Zero even when memory is allocated. EnsureDataBuffer
            // below still allocates but does not acquire a pointer.
            if (this.accessCounter <= 0)
            {
                if (Image2d.ThrowOnAccessInconsistency)
                {
                    throw new System.InvalidProgramException(@"BeginAccess was not called!");
                }
            }

            EnsureDataBuffer();

            return this.dataBuffer;
        }

        /// <summary>
        /// Inflates the size.
        /// </summary>
        /// <param name="deltaBorder">The delta border.</param>
        public void InflateSize(Image2dBorder deltaBorder)
        {
            if (deltaBorder.IsEmpty)
            {
                return;
            }

            // Each side of the delta must fit within the current border. The pixel buffer is
            // untouched; only the split between interior and border moves. Example: 100 x 100 with
            // border 5, inflated by 5, becomes 110 x 110 with no border.
            if (deltaBorder.Left > this.border.Left ||
                deltaBorder.Right > this.border.Right ||
                deltaBorder.Top > this.border.Top ||
                deltaBorder.Bottom > this.border.Bottom)
            {
                throw new System.ArgumentOutOfRangeException(@"deltaBorder", @"deltaBorder must not be larger than the border of this image");
            }

            this.width += deltaBorder.TotalWidth;
            this.height += deltaBorder.TotalHeight;
            this.border.Deflate(deltaBorder);

            // Data lines are rebuilt because the interior start and size changed, while the buffer
            // stays.
            this.InvalidateDataLines();
        }

        /// <summary>
        /// Inflates the size.
        /// </summary>
        /// <param name="deltaBorder">The delta border.</param>
        public void InflateSize(int deltaBorder)
        {
            if (deltaBorder == 0)
            {
                return;
            }
            this.InflateSize(new Image2dBorder(deltaBorder));
        }

        /// <summary>
        /// Deflates the size.
        /// </summary>
        /// <param name="deltaBorder">The delta border.</param>
        public void DeflateSize(Image2dBorder deltaBorder)
        {
            if (deltaBorder.IsEmpty)
            {
                return;
            }

            // At least one interior pixel must remain on each axis. Example: with width 10, a
            // uniform delta of 4 is allowed (total 8), but a delta of 5 (total 10) throws.
            if (deltaBorder.TotalWidth >= this.width ||
                deltaBorder.TotalHeight >= this.height)
            {
                throw new System.ArgumentOutOfRangeException(@"deltaBorder", @"deltaBorder must not be larger than the dimensions of this image");
            }

            this.width -= deltaBorder.TotalWidth;
            this.height -= deltaBorder.TotalHeight;
            this.border.Inflate(deltaBorder);

            this.InvalidateDataLines();
        }

        /// <summary>
        /// Deflates the size.
        /// </summary>
        /// <param name="deltaBorder">The delta border.</param>
        public void DeflateSize(int deltaBorder)
        {
            if (deltaBorder == 0)
            {
                return;
            }
            this.DeflateSize(new Image2dBorder(deltaBorder));
        }

        /// <summary>
        /// Gets the data lines.
        /// </summary>
        /// <returns>Pointer to the data lines.</returns>
        /// <exception cref="System.InvalidOperationException">Throws an exception if <see cref="M:Image2d.BeginAccess"/>
        /// is not called before accessing the pixel pointer</exception>
        /// <exception cref="System.ObjectDisposedException">Image must not be disposed before accessing pixel data</exception>
        public System.IntPtr GetDataLines()
        {
            // Reading data lines, or the Data property, with no open access opens one here and
            // never closes it. AccessCounter then stays one higher until the caller runs EndAccess
            // or ReleasePointer.
            if (this.accessCounter < 1)
            {
                if (Image2d.ThrowOnAccessInconsistency)
                {
                    throw new System.InvalidOperationException(@"BeginAccess was not called");
                }
                //// Caller did not make sure to BeginAccess first, need to workaround this as retrieving this property has sideeffects anyway and its used ubiquitously.
                BeginAccess();
            }

            if (this.isDisposed)
            {
                throw new System.ObjectDisposedException(@"Image2d");
            }


            bool lockTaken = false; object localObject = default;
            try
            {
                System.Threading.Monitor.Enter(localObject = this.syncObject, ref lockTaken);
                EnsureDataLines();

                LockDataLines();
            }
            finally
            {
                if (lockTaken) System.Threading.Monitor.Exit(localObject);
            }

            return this.dataLines;
        }

        /// <summary>
        /// Gets the start of every image line inside the borders, as GetDataLines gives them.
        /// </summary>
        /// <returns>One pointer per line, Height entries, line 0 first.</returns>
        public unsafe System.IntPtr[] GetDataLinesArray()
        {
            System.IntPtr* lines = (System.IntPtr*)this.GetDataLines();
            System.IntPtr[] result = new System.IntPtr[this.Height];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = lines[i];
            }

            return result;
        }



        /// <summary>
        /// Fills all pixels with the specified value.
        /// </summary>
        public void Clear(int value)
        {
            try
            {
                // BeginAccess also allocates the buffer if none exists yet.
                BeginAccess();
                // Zero uses a byte fill over the whole buffer including borders; other values go
                // through the pixel-type-aware fill.
                if (value == 0)
                {
                    CyriTix.PixelConverter.FillByte(this.dataBuffer, (int)this.ByteLength, 0);
                }
                else
                {
                    CyriTix.PixelConverter.Fill(
                        this.dataBuffer,
                        this.BufferSize,
                        this.PixelType,
                        value);
                }
            }
            finally
            {
                EndAccess();
            }
        }

        /// <summary>
        /// Fills all pixels with the specified value.
        /// </summary>
        public void Clear(float value)
        {
            try
            {
                this.BeginAccess();
                // Values within 1e-8 of zero count as zero and use the byte fill.
                if (System.Math.Abs(value) < 1e-8)
                {
                    CyriTix.PixelConverter.FillByte(this.dataBuffer, this.BufferSize, 0);
                }
                else
                {
                    CyriTix.PixelConverter.Fill(
                        this.dataBuffer,
                        this.BufferSize,
                        this.PixelType,
                        value);
                }
            }
            finally
            {
                this.EndAccess();
            }
        }

        /// <summary>
        /// Fills all pixels with the specified pixel value.
        /// </summary>
        public void Clear(object pixel)
        {
            try
            {
                this.BeginAccess();
                if (pixel == null)
                {
                    CyriTix.PixelConverter.FillByte(this.dataBuffer, this.BufferSize, 0);
                    return;
                }
                // Pixels are recognized by the simple type name only. Unknown types, like null,
                // fill zeros.
                switch (pixel.GetType().Name)
                {
                    case @"Gray8Pixel":
                        {
                            CyriTix.PixelConverter.Fill(
                                this.dataBuffer,
                                this.BufferSize,
                                this.PixelType,
                                ((CyriTix.Gray8Pixel)pixel).Value);
                            break;
                        }
                    case @"Gray16Pixel":
                        {
                            PixelConverter.Fill(
                                this.dataBuffer,
                                this.BufferSize,
                                this.PixelType,
                                ((CyriTix.Gray16Pixel)pixel).Value);
                            break;
                        }
                    case @"Gray32FloatPixel":
                        {
                            CyriTix.PixelConverter.Fill(
                                this.dataBuffer,
                                this.BufferSize,
                                this.PixelType,
                                ((CyriTix.Gray32FloatPixel)pixel).Value);
                            break;
                        }
                    case @"Gray64ComplexFloatPixel":
                        {
                            CyriTix.PixelConverter.Fill(
                                this.dataBuffer,
                                this.BufferSize,
                                this.PixelType,
                                ((CyriTix.Gray64ComplexFloatPixel)pixel).Real,
                                ((CyriTix.Gray64ComplexFloatPixel)pixel).Imaginary);
                            break;
                        }
                    case @"Bgra32Pixel":
                        {
                            // The Bgra32 fill passes red, green and blue only.
                            CyriTix.PixelConverter.Fill(
                                this.dataBuffer,
                                this.BufferSize,
                                this.PixelType,
                                ((CyriTix.Bgra32Pixel)pixel).Red,
                                ((CyriTix.Bgra32Pixel)pixel).Green,
                                ((CyriTix.Bgra32Pixel)pixel).Blue);
                            break;
                        }
                    case @"Bgr24Pixel":
                        {
                            CyriTix.PixelConverter.Fill(
                                this.dataBuffer,
                                this.BufferSize,
                                this.PixelType,
                                ((CyriTix.Bgr24Pixel)pixel).Red,
                                ((CyriTix.Bgr24Pixel)pixel).Green,
                                ((CyriTix.Bgr24Pixel)pixel).Blue);
                            break;
                        }
                    case @"Bgr48Pixel":
                        {
                            CyriTix.PixelConverter.Fill(
                                this.dataBuffer,
                                this.BufferSize,
                                this.PixelType,
                                ((CyriTix.Bgr48Pixel)pixel).Red,
                                ((CyriTix.Bgr48Pixel)pixel).Green,
                                ((CyriTix.Bgr48Pixel)pixel).Blue);
                            break;
                        }
                    case @"Bgr96FloatPixel":
                        {
                            CyriTix.PixelConverter.Fill(
                                this.dataBuffer,
                                this.BufferSize,
                                this.PixelType,
                                ((CyriTix.Bgr96FloatPixel)pixel).Red,
                                ((CyriTix.Bgr96FloatPixel)pixel).Green,
                                ((CyriTix.Bgr96FloatPixel)pixel).Blue);
                            break;
                        }
                    case @"Bgr192ComplexFloatPixel":
                        {
                            CyriTix.PixelConverter.Fill(
                                this.dataBuffer,
                                this.BufferSize,
                                this.PixelType,
                                ((CyriTix.Bgr192ComplexFloatPixel)pixel).RealRed,
                                ((CyriTix.Bgr192ComplexFloatPixel)pixel).ImaginaryRed,
                                ((CyriTix.Bgr192ComplexFloatPixel)pixel).RealGreen,
                                ((CyriTix.Bgr192ComplexFloatPixel)pixel).ImaginaryGreen,
                                ((CyriTix.Bgr192ComplexFloatPixel)pixel).RealBlue,
                                ((CyriTix.Bgr192ComplexFloatPixel)pixel).ImaginaryBlue);
                            break;
                        }
                    default:
                        {
                            CyriTix.PixelConverter.FillByte(this.dataBuffer, this.BufferSize, 0);
                            break;
                        }
                }
            }
            finally
            {
                this.EndAccess();
            }
        }

        /// <summary>
        /// Fills all pixels with the initial pixel value.
        /// </summary>
        public void Clear()
        {
            // Without an initial pixel this fills zeros.
            this.Clear(this.initPixel);
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>Cloned Image</returns>
        public Image2d Clone()
        {
            Image2d imageClone = new Image2d();
            imageClone.InitializeFrom(this, Image2dInitializeModes.All);
            return imageClone;
        }

        /// <summary>
        /// Releases the pixel memory of this image.
        /// </summary>
        public void Dispose()
        {
            // A second call returns at once.
            if (this.isDisposed)
            {
                return;
            }
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Initializes from specified <see cref="Image2d"/>.
        /// </summary>
        /// <param name="imageAccessor">Source to clone have that is changed.</param>
        /// <param name="sourceRect">Source region to clone.</param>
        /// <param name="border">Border information for resulting Image.</param>
        /// <param name="modes">Initialization modes.</param>
        /// <param name="pixelType">Type of the pixel.</param>
        public void InitializeFrom(CyriTix.ImageAccessor imageAccessor, System.Windows.Int32Rect sourceRect, Image2dBorder border, Image2dInitializeModes modes, PixelType pixelType)
        {
            InitializeFrom(imageAccessor, sourceRect, border, modes, pixelType, -1, System.Windows.Int32Rect.Empty, System.Windows.Int32Rect.Empty, System.Windows.Int32Rect.Empty);
        }

        /// <summary>
        /// Initializes from specified <see cref="Image2d"/>.
        /// </summary>
        /// <param name="imageAccessor">Source to clone have that is changed.</param>
        /// <param name="sourceRect">Source region to clone.</param>
        /// <param name="border">Border information for resulting Image.</param>
        /// <param name="modes">Initialization modes.</param>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <param name="pixelComponentIndex">Index of the pixel component.</param>
        public void InitializeFrom(CyriTix.ImageAccessor imageAccessor, System.Windows.Int32Rect sourceRect, Image2dBorder border, Image2dInitializeModes modes, PixelType pixelType, int pixelComponentIndex)
        {
            InitializeFrom(imageAccessor, sourceRect, border, modes, pixelType, pixelComponentIndex, System.Windows.Int32Rect.Empty, System.Windows.Int32Rect.Empty, System.Windows.Int32Rect.Empty);
        }

        /// <summary>
        /// Initializes from specified <see cref="Image2d"/>.
        /// </summary>
        /// <param name="imageAccessor">Source to clone have that is changed.</param>
        /// <param name="sourceRect">Source region to clone.</param>
        /// <param name="border">Border information for resulting Image.</param>
        /// <param name="modes">Initialization modes.</param>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <param name="pixelComponentIndex">Index of the pixel component.</param>
        /// <param name="destinationRect">The destination rect.</param>
        /// <param name="sourceClipRect">The source clip rect.</param>
        /// <param name="destinationClipRect">The destination clip rect.</param>
        public void InitializeFrom(CyriTix.ImageAccessor imageAccessor, System.Windows.Int32Rect sourceRect, Image2dBorder border, Image2dInitializeModes modes, PixelType pixelType, int pixelComponentIndex, System.Windows.Int32Rect destinationRect, System.Windows.Int32Rect sourceClipRect, System.Windows.Int32Rect destinationClipRect)
        {
            // An empty source rect means the whole accessor plane.
            if (sourceRect.IsEmpty)
            {
                sourceRect = new System.Windows.Int32Rect(0, 0, imageAccessor.Bounds.SizeX, imageAccessor.Bounds.SizeY);
            }

            System.Windows.Int32Rect imageAccessorRect = new System.Windows.Int32Rect(0, 0, imageAccessor.Bounds.SizeX, imageAccessor.Bounds.SizeY);

            // Initialize sizes the buffer for the requested border. If the border is adjusted
            // below, the buffer is dropped and reallocated at the next access.
            this.Initialize(sourceRect, pixelType, border);

            // The Org size is the full accessor plane, replacing the region size set by
            // Initialize, while LeftOrg and TopOrg keep the region offset.
            WidthOrg = imageAccessorRect.Width;
            HeightOrg = imageAccessorRect.Height;
            PixelTypeOrg = imageAccessor.PixelType;


            // An empty region sets extent and Org values but copies nothing.
            if (Width == 0 || Height == 0)
            {
                return;
            }

            if ((modes & Image2dInitializeModes.CopyContent) != Image2dInitializeModes.Extent)
            {
                if (!border.IsEmpty)
                {
                    Image2dBorder oldBorder = border;
                    border = Zenlelio.Micro.Processing.Primitives.FillBorders.StripBorder(border, sourceRect, imageAccessorRect);
                    Zenlelio.Micro.Processing.Primitives.FillBorders.CheckBorder(border, sourceRect, imageAccessorRect);
                    this.border = Zenlelio.Micro.Processing.Primitives.FillBorders.GetModifiedBorder(border, sourceRect, imageAccessorRect);
                    // The stored border can differ from the requested one. The buffer was sized
                    // for the requested border, so it is released and allocated again at the
                    // adjusted size.
                    if (this.border != oldBorder)
                    {
                        this.InvalidateDataBuffer();
                        this.InvalidateDataLines();
                    }

                    // The read region grows by the stored border. Example: (10, 10, 100, 100) with
                    // a border of 5 on each side becomes (5, 5, 110, 110).
                    sourceRect = new System.Windows.Int32Rect(
                        sourceRect.X - this.border.left, sourceRect.Y - this.border.top,
                        sourceRect.Width + this.border.TotalWidth, sourceRect.Height + this.border.TotalHeight);
                }


                // Initialize and fill region
                CyriTix.SubsetBounds sourceBounds = new CyriTix.SubsetBounds(sourceRect);


                if ((modes & Image2dInitializeModes.DataInit) != Image2dInitializeModes.Extent)
                {
                    // Clearing before the copy leaves the initial pixel wherever the accessor
                    // delivers nothing.
                    this.Clear(this.initPixel);
                }

                if (destinationRect.IsEmpty)
                {
                    // The default target is the whole buffer from its top-left corner, border
                    // included.
                    destinationRect = new System.Windows.Int32Rect(0, 0, sourceRect.Width, sourceRect.Height);
                }
                try
                {
                    this.BeginAccess();
                    CyriTix.DataMapping dataMapping = new CyriTix.DataMapping();
                    dataMapping.PixelComponent = pixelComponentIndex;
                    imageAccessor.CopyPixelsToBuffer(
                        sourceBounds,
                        sourceClipRect,
                        this.dataBuffer,
                        this.BufferSize,
                        this.Stride,
                        pixelType,
                        destinationRect,
                        destinationClipRect,
                        dataMapping,
                        CyriTix.BoundsOrigin.Relative);
                }
                finally
                {
                    this.EndAccess();
                }

                // finelly fill borders
                if (!border.IsEmpty)
                {
                    // The fill uses the border returned by StripBorder, while the buffer layout
                    // follows the stored border.
                    this.InternalFillBorders(border, sourceRect, imageAccessorRect);
                }
            }

        }

        /// <summary>
        /// Copies the pixels to to specified <see cref="IImage2d"/>.
        /// </summary>
        /// <param name="imageAccessor">Target to Image for content copy.</param>
        public void CopyPixelsTo(CyriTix.ImageAccessor imageAccessor)
        {
            this.CopyPixelsTo(imageAccessor, System.Windows.Int32Rect.Empty);
        }

        /// <summary>
        /// Copies the pixels to to specified <see cref="IImage2d"/>.
        /// </summary>
        /// <param name="imageAccessor">Target to Image for content copy.</param>
        /// <param name="destinationRect">Rectangle to copy to inside target image.</param>
        public void CopyPixelsTo(CyriTix.ImageAccessor imageAccessor, System.Windows.Int32Rect destinationRect)
        {
            this.CopyPixelsTo(imageAccessor, destinationRect, false);
        }


        /// <summary>
        /// Copies the pixels to to specified <see cref="IImage2d"/>.
        /// </summary>
        /// <param name="imageAccessor">Target to Image for content copy.</param>
        /// <param name="destinationRect">Rectangle to copy to inside target image.</param>
        /// <param name="stretchPixels">if set to <c>true</c> [stretch pixels].</param>
        public void CopyPixelsTo(CyriTix.ImageAccessor imageAccessor, System.Windows.Int32Rect destinationRect, bool stretchPixels)
        {
            // An image without interior pixels copies nothing.
            if (this.Width == 0 || this.Height == 0)
            {
                return;
            }
            if (destinationRect.IsEmpty)
            {
                // An empty target means the accessor's whole plane.
                destinationRect = new System.Windows.Int32Rect(0, 0, imageAccessor.Bounds.SizeX, imageAccessor.Bounds.SizeY);
            }

            // This rectangle is in buffer coordinates, offset by the border, so only interior
            // pixels are read.
            System.Windows.Int32Rect rangeSourceRect = new System.Windows.Int32Rect(this.border.Left, this.border.Top, this.width, this.height);

            CyriTix.SubsetBounds subsetBounds = new CyriTix.SubsetBounds(destinationRect.X, destinationRect.Y, destinationRect.Width, destinationRect.Height);
            // With stretching, the full interior and the full target rectangle are passed even
            // when their sizes differ.
            if (!stretchPixels)
            {
                // Without stretching, each axis copies the smaller of target and image. Example: a
                // 200 x 200 target and a 100 x 80 image copy 100 x 80 pixels to the target's
                // top-left.
                int width = System.Math.Min(destinationRect.Width, this.width);
                int height = System.Math.Min(destinationRect.Height, this.height);
                rangeSourceRect = new System.Windows.Int32Rect(this.border.Left, this.border.Top, width, height);
                subsetBounds = new CyriTix.SubsetBounds(destinationRect.X, destinationRect.Y, width, height);
            }

            try
            {
                this.BeginAccess();
                imageAccessor.CopyPixelsFromBuffer(
                    subsetBounds,
                    System.Windows.Int32Rect.Empty,
                    this.dataBuffer,
                    this.BufferSize,
                    this.Stride,
                    this.PixelType,
                    rangeSourceRect,
                    System.Windows.Int32Rect.Empty,
                    CyriTix.BoundsOrigin.Relative);
            }
            finally
            {
                this.EndAccess();
            }
        }

        /// <summary>
        /// Initialize from bitmap source.
        /// </summary>
        /// <param name="bitmapSource">Native bitmap to retrieve data from.</param>
        /// <param name="sourceRect">Region to clone.</param>
        /// <param name="border">Border to attach to bitmap.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">Source rect has invalid values.</exception>
        /// <remarks>
        /// The border has a notion of artificial, natural and permanent. The border, that came into existance artificial or natural will depend on the position of the actual image data within the final resulting image.
        /// In 'natural' border cases like the last position of a movable image (e.g. goto absolute 123456,111 reusing a Bitmap of 733*551, the border will be 'natural'), there is no way for the Image2d to deduce what the
        /// actual information of the border is (i.e. when this Bitmap had IHLE adjacent or embossed, there is no way to find this).
        /// For some algorithms being that the most outer pixel is replicated, this 'border' would need to be marked as artificial, to avoid expensive recalculations if used in convolution/corrleation.
        /// The property Image2d.PermanentBorder allows to retrieve <em>activly intended</em> border information. This gives the caller the possibility to retrieve exactly to which part the user
        /// wants the algorithm to compensate, if the Data is the result of a previous algorithmic invocation.</remarks>
        public void InitializeFrom(System.Windows.Media.Imaging.BitmapSource bitmapSource, System.Windows.Int32Rect sourceRect, Image2dBorder border)
        {
            // Convert PixelFormat to PixelType internally
            PixelType pixelType = PixelHelper.GetPixelTypeFromPixelFormat(bitmapSource.Format);

            if (this.TotalWidth != sourceRect.Width + border.TotalWidth ||
                this.TotalHeight != sourceRect.Height + border.TotalHeight ||
                PixelHelper.GetBytesPerPixel(this.PixelType) != PixelHelper.GetBytesPerPixel(pixelType))
            {
                this.InvalidateDataBuffer();
            }


            // Source formats are converted first when PixelHelper names a different required
            // format. FormatConvertedBitmap converts while CopyPixels reads.
            System.Windows.Media.PixelFormat pixelFormat = PixelHelper.GetRequiredConversionFormat(bitmapSource.Format);
            if (bitmapSource.Format != pixelFormat)
            {
                System.Windows.Media.Imaging.FormatConvertedBitmap conv = new System.Windows.Media.Imaging.FormatConvertedBitmap(bitmapSource, pixelFormat, null, 0);
                bitmapSource = conv;
            }

            if (sourceRect.IsEmpty)
            {
                sourceRect = new System.Windows.Int32Rect(0, 0, bitmapSource.PixelWidth, bitmapSource.PixelHeight);
            }

            sourceRect = AddBorders(sourceRect, border);
            this.width = sourceRect.Width;
            this.height = sourceRect.Height;
            this.pixelType = pixelType;

            try
            {
                this.BeginAccess();
                bitmapSource.CopyPixels(sourceRect, this.dataBuffer, this.BufferSize, this.Stride);
                if (!border.IsEmpty)
                {
                    this.InternalFillBorders(border, sourceRect, new System.Windows.Int32Rect(0, 0, bitmapSource.PixelWidth, bitmapSource.PixelHeight));
                }
            }
            finally
            {
                this.EndAccess();
            }
        }


        /// <summary>
        /// Gets a <see cref="BitmapSource"/> object of this <see cref="Image2d"/> 
        /// </summary>
        /// <remarks>
        /// Borders are included if set
        /// </remarks>
        /// <returns>System.Windows.Media.Imaging.BitmapSource</returns>
        public System.Windows.Media.Imaging.BitmapSource GetBitmapSource()
        {
            try
            {
                this.BeginAccess();
                // BitmapSource.Create copies the pixel data, so the bitmap stays valid after
                // EndAccess releases the pointer. The buffer is described at 96 dpi with borders
                // included.
                System.Windows.Media.Imaging.BitmapSource bitmapSource = System.Windows.Media.Imaging.BitmapSource.Create(
                    this.TotalWidth, this.TotalHeight,
                    96, 96,
                    PixelHelper.GetPixelFormatFromPixelType(this.PixelType),
                    null,
                    this.dataBuffer,
                    this.BufferSize,
                    this.Stride);
                return bitmapSource;
            }
            finally
            {
                this.EndAccess();
            }
        }


        /// <summary>
        /// Gets a <see cref="System.Drawing.Bitmap"/> object of this <see cref="Image2d"/> 
        /// </summary>
        /// <remarks>
        /// Borders are included if set
        /// </remarks>
        /// <returns>The bitmap.</returns>
        public System.Drawing.Bitmap GetBitmap()
        {
            return Image2dToBitmapConverter.GetBitmap(this, false);
        }
        /// <summary>
        /// Initializes the layout (size and pixel type, no pixels) from the specified <see cref="Image2d"/>:
        /// the form the processing functions call before a primitive writes the output.
        /// </summary>
        /// <param name="image2dReference">Source whose layout is taken</param>
        public void InitializeFrom(Image2d image2dReference)
        {
            this.InitializeFrom(image2dReference, Image2dInitializeModes.Extent);
        }

        /// <summary>
        /// Initializes from specified <see cref="Image2d"/>.
        /// </summary>
        /// <param name="image2dReference">Source to clone</param>
        /// <param name="modes">Initialization modes</param>
        public void InitializeFrom(Image2d image2dReference, Image2dInitializeModes modes)
        {
            this.InitializeFrom(image2dReference, modes, image2dReference.PixelType);
        }


        /// <summary>
        /// Initializes from specified <see cref="Image2d"/>.
        /// </summary>
        /// <param name="image2dReference">Source to clone</param>
        /// <param name="modes">Initialization modes</param>
        /// <param name="pixelType">Type of the pixel of the resulting Image</param>
        public void InitializeFrom(Image2d image2dReference, Image2dInitializeModes modes, PixelType pixelType)
        {
            // Modes are matched exactly. A combination of flags matches no case, and then only the
            // Org values below are copied.
            switch (modes)
            {
                case Image2dInitializeModes.All:
                    {
                        Image2dBorder border = image2dReference.Border;
                        // The source is grown over its own border so the copy includes the border
                        // pixels, then both images are shrunk back. Example: 100 x 80 with border
                        // 4 is copied as 108 x 88 and ends as 100 x 80 with border 4. The source
                        // is altered for the duration, and it stays enlarged if the copy throws.
                        image2dReference.InflateSize(border);
                        this.InitializeFrom(image2dReference, Image2dBorder.Empty, pixelType);
                        image2dReference.DeflateSize(border);
                        this.DeflateSize(border);
                        // Border sizes come back through DeflateSize, so only the mode is carried
                        // over separately.
                        this.border.mode = border.mode;
                    }
                    break;

                case Image2dInitializeModes.CopyContent:
                    {
                        // Preserve Border parameters (mode), but their values will be overwritten
                        BorderMode borderMode = this.border.Mode;
                        this.InitializeFrom(image2dReference, Image2dBorder.Empty, pixelType);
                        this.border.Mode = borderMode;
                    }
                    break;

                case Image2dInitializeModes.Extent:
                    {
                        BorderMode borderMode = this.border.Mode;
                        // Extent sets size and pixel type only; no pixels are copied and the
                        // border is empty.
                        this.Initialize(image2dReference.Width, image2dReference.Height, pixelType, Image2dBorder.Empty);
                        this.border.Mode = borderMode;
                    }
                    break;
                case Image2dInitializeModes.ExtentWithBorder:
                    {
                        // ExtentWithBorder also takes the source's border, still without copying
                        // pixels.
                        this.Initialize(image2dReference.Width, image2dReference.Height, pixelType, image2dReference.Border);
                    }
                    break;

            }

            // The Org values always come from the source, overriding whatever the chosen mode set.
            this.topOrg = image2dReference.topOrg;
            this.heightOrg = image2dReference.heightOrg;
            this.leftOrg = image2dReference.leftOrg;
            this.widthOrg = image2dReference.widthOrg;
            this.pixelTypeOrg = image2dReference.pixelTypeOrg;
            this.borderSizeOrg = image2dReference.borderSizeOrg;
        }


        /// <summary>
        /// Initializes from specified <see cref="Image2d"/>.
        /// </summary>
        /// <param name="image2dReference">Source to clone</param>
        /// <param name="border">Border information for resulting Image</param>
        /// <param name="pixelType">Type of the pixel of the resulting Image</param>
        public void InitializeFrom(Image2d image2dReference, Image2dBorder border, PixelType pixelType)
        {
            // The buffer is kept when total extent and pixel type match, so its earlier contents
            // remain in the border whenever no fill runs below.
            if (this.TotalWidth != image2dReference.Width + border.TotalWidth ||
                this.TotalHeight != image2dReference.Height + border.TotalHeight ||
                this.PixelType != pixelType)
            {
                this.InvalidateDataBuffer();
            }
            this.InvalidateDataLines();

            this.LeftOrg = image2dReference.LeftOrg;
            this.TopOrg = image2dReference.TopOrg;
            this.WidthOrg = image2dReference.WidthOrg;
            this.HeightOrg = image2dReference.HeightOrg;
            this.width = image2dReference.Width;
            this.height = image2dReference.Height;
            System.Windows.Int32Rect sourceRect = new System.Windows.Int32Rect(0, 0, image2dReference.Width, image2dReference.Height);
            this.border = border;
            this.pixelType = pixelType;
            this.pixelTypeOrg = image2dReference.PixelType;
            this.pixelPlane = -1;

            try
            {
                // This image is opened before the source and closed first. Data on either image
                // needs its access open.
                this.BeginAccess();
                image2dReference.BeginAccess();

                // Equal pixel types are copied directly; otherwise ChangePixelType converts the
                // interior only.
                if (image2dReference.PixelType == this.PixelType)
                {
                    Zenlelio.Micro.Processing.Primitives.Copy2d.Execute(image2dReference.Data, this.Data);
                }
                else
                {
                    ChangePixelType(image2dReference.Data, this.Data);
                }

                if (!border.IsEmpty)
                {
                    // A border whose mode is 0 is left unfilled.
                    if (border.Mode != 0)
                    {
                        // The fill region is the copied interior plus the border. Example: 100 x
                        // 100 with a border of 2 gives (-2, -2, 104, 104).
                        System.Windows.Int32Rect dstRect = new System.Windows.Int32Rect(sourceRect.X - border.left, sourceRect.Y - border.top, sourceRect.Width + border.TotalWidth, sourceRect.Height + border.TotalHeight);

                        this.InternalFillBorders(border, dstRect, sourceRect);
                    }
                }
            }
            finally
            {
                this.EndAccess();
                image2dReference.EndAccess();
            }
        }

        public unsafe void AcquirePointer(ref byte* ptr)
        {
            BeginAccess();
            ptr = (byte*)this.dataBuffer;
        }

        /// <summary>
        /// Releases all temporily created memory - Use this methods only in special cases - It cost performance
        /// </summary>
        public void ReleasePointer()
        {
            // This closes exactly one access. It pairs with the one GetDataLines or Data opens
            // when they are called without BeginAccess.
            this.EndAccess();
        }


        /// <summary>
        /// Initializes from specified <see cref="ImageSubBlock"/> and region.
        /// </summary>
        /// <param name="subBlock">Source of type <see cref="ImageSubBlock"/> to clone.</param>
        /// <param name="sourceRect">Source region to clone.</param>
        /// <param name="border">Border information for resulting Image.</param>
        /// <param name="copyData">if set to <c>true</c> [copy data].</param>
        public void InitializeFrom(CyriTix.ImageSubBlock subBlock, System.Windows.Int32Rect sourceRect, Image2dBorder border, bool copyData)
        {
            this.InitializeFrom(subBlock, sourceRect, border, copyData, subBlock.PixelType);
        }

        /// <summary>
        /// Initializes from specified <see cref="ImageSubBlock"/> and region with an arbitrary target pixel type.
        /// </summary>
        /// <param name="subBlock">Source of type <see cref="ImageSubBlock"/> to clone.</param>
        /// <param name="sourceRect">Source region to clone.</param>
        /// <param name="border">Border information for resulting Image.</param>
        /// <param name="copyData">if set to <c>true</c> [copy data].</param>
        /// <param name="pixelType">Type of the pixel.</param>
        public void InitializeFrom(CyriTix.ImageSubBlock subBlock, System.Windows.Int32Rect sourceRect, Image2dBorder border, bool copyData, PixelType pixelType)
        {
            this.InitializeFrom(subBlock, sourceRect, border, copyData, pixelType, false);
            return;
        }

        /// <summary>
        /// Initializes from specified <see cref="ImageSubBlock"/> and region with an arbitrary target pixel type.
        /// </summary>
        /// <param name="subBlock">Source of type <see cref="ImageSubBlock"/> to clone.</param>
        /// <param name="sourceRect">Source region to clone.</param>
        /// <param name="border">Border information for resulting Image.</param>
        /// <param name="copyData">if set to <c>true</c> [copy data].</param>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <param name="onlyArtificialBorder">if set to <c>true</c> [only artificial border].</param>
        public void InitializeFrom(CyriTix.ImageSubBlock subBlock, System.Windows.Int32Rect sourceRect, Image2dBorder border, bool copyData, PixelType pixelType, bool onlyArtificialBorder)
        {
            if (this.TotalWidth != sourceRect.Width + border.TotalWidth ||
                this.TotalHeight != sourceRect.Height + border.TotalHeight ||
                this.PixelType != pixelType)
            {
                this.InvalidateDataBuffer();
            }
            this.InvalidateDataLines();

            // The caller's rect is kept before defaulting; with onlyArtificialBorder it is the
            // area passed to the border fill.
            System.Windows.Int32Rect imageRect = sourceRect;
            if (sourceRect.IsEmpty)
            {
                sourceRect = new System.Windows.Int32Rect(0, 0, subBlock.PixelBounds.SizeX, subBlock.PixelBounds.SizeY);
            }

            // Width and height are the interior, while the bordered rect is what gets read.
            this.width = sourceRect.Width;
            this.height = sourceRect.Height;
            sourceRect = AddBorders(sourceRect, border);
            CyriTix.SubsetBounds sourceBounds = new CyriTix.SubsetBounds(sourceRect);
            this.border = border;
            this.pixelType = pixelType;
            this.pixelTypeOrg = subBlock.PixelType;
            this.pixelPlane = -1;

            System.Windows.Int32Rect destinationRect = new System.Windows.Int32Rect(0, 0, sourceRect.Width, sourceRect.Height);

            // Without copyData only the extent and pixel type are set, and the buffer is allocated
            // at the next access.
            if (copyData)
            {
                try
                {
                    this.BeginAccess();
                    subBlock.CopyPixelsToBuffer(
                        sourceBounds,
                        System.Windows.Int32Rect.Empty,
                        this.dataBuffer,
                        this.BufferSize,
                        this.Stride,
                        pixelType,
                        destinationRect,
                        System.Windows.Int32Rect.Empty,
                        null,
                        CyriTix.BoundsOrigin.Absolute);

                    if (!border.IsEmpty)
                    {
                        if (onlyArtificialBorder)
                        {
                            this.InternalFillBorders(border, sourceRect, imageRect);
                        }
                        else
                        {
                            this.InternalFillBorders(border, sourceRect, new System.Windows.Int32Rect(0, 0, subBlock.PixelBounds.SizeX, subBlock.PixelBounds.SizeY));

                        }
                    }
                }
                finally
                {
                    this.EndAccess();
                }
            }
            return;
        }

        /// <summary>
        /// Copies pixels from <see cref="ImageSubBlock"/>.
        /// </summary>
        /// <param name="subBlock">Source <see cref="ImageSubBlock"/>.</param>
        /// <param name="destinationRect">The destination rect.</param>
        /// <param name="sourceRect">The source rect.</param>
        public void CopyPixelsFromSubBlock(CyriTix.ImageSubBlock subBlock, System.Windows.Int32Rect destinationRect, System.Windows.Int32Rect sourceRect)
        {
            // An empty target starts at the buffer's top-left corner, which is the border corner,
            // not the first interior pixel.
            if (destinationRect.IsEmpty)
            {
                destinationRect = new System.Windows.Int32Rect(0, 0, subBlock.Bounds.SizeX, subBlock.Bounds.SizeY);
            }

            if (sourceRect.IsEmpty)
            {
                // An empty source means the sub block's own bounds.
                sourceRect = new System.Windows.Int32Rect(subBlock.Bounds.StartX, subBlock.Bounds.StartY, subBlock.Bounds.SizeX, subBlock.Bounds.SizeY);
            }

            // Cloning keeps the sub block's other dimensions; only X and Y are replaced.
            CyriTix.SubsetBounds bounds = subBlock.Bounds.Clone();
            bounds.StartX = sourceRect.X;
            bounds.StartY = sourceRect.Y;
            bounds.SizeX = sourceRect.Width;
            bounds.SizeY = sourceRect.Height;
            try
            {
                this.BeginAccess();
                subBlock.CopyPixelsToBuffer(
                    bounds,
                    System.Windows.Int32Rect.Empty,
                    this.dataBuffer,
                    this.BufferSize,
                    this.Stride,
                    this.PixelType,
                    destinationRect,
                    System.Windows.Int32Rect.Empty,
                    null,
                    CyriTix.BoundsOrigin.Absolute);
            }
            finally
            {
                this.EndAccess();
            }



        }

        /// <summary>
        /// Copies pixels to <see cref="ImageSubBlock"/>.
        /// </summary>
        /// <param name="subBlock">Destination <see cref="ImageSubBlock"/>.</param>
        /// <param name="destinationRect">Region to copy.</param>
        /// <param name="includeBorder">if set to <c>true</c> [include border].</param>
        public void CopyPixelsToSubBlock(CyriTix.ImageSubBlock subBlock, System.Windows.Int32Rect destinationRect, bool includeBorder)
        {
            if (destinationRect.IsEmpty)
            {
                // An empty target means the sub block's own bounds.
                destinationRect = new System.Windows.Int32Rect(subBlock.Bounds.StartX, subBlock.Bounds.StartY, subBlock.Bounds.SizeX, subBlock.Bounds.SizeY);
            }


            System.Windows.Int32Rect rangeSourceRect;
            if (!includeBorder)
            {
                // The interior is addressed in buffer coordinates, skipping the border.
                rangeSourceRect = new System.Windows.Int32Rect(this.border.Left, this.border.Top, this.TotalWidth - this.border.TotalWidth, this.TotalHeight - this.border.TotalHeight);
            }
            else
            {
                rangeSourceRect = new System.Windows.Int32Rect(0, 0, this.TotalWidth, this.TotalHeight);
            }

            CyriTix.SubsetBounds subsetBounds = subBlock.Bounds.Clone();
            subsetBounds.StartX = destinationRect.X;
            subsetBounds.StartY = destinationRect.Y;
            subsetBounds.SizeX = destinationRect.Width;
            subsetBounds.SizeY = destinationRect.Height;

            try
            {
                this.BeginAccess();

                subBlock.CopyPixelsFromBuffer(
                    subsetBounds,
                    System.Windows.Int32Rect.Empty,
                    this.dataBuffer,
                    this.BufferSize,
                    this.Stride,
                    this.PixelType,
                    rangeSourceRect,
                    System.Windows.Int32Rect.Empty,
                    CyriTix.BoundsOrigin.Absolute);
            }
            finally
            {
                this.EndAccess();
            }
            return;
        }

        /// <summary>
        /// Copies pixels to <see cref="ImageSubBlock"/>.
        /// </summary>
        /// <param name="subBlock">Destination <see cref="ImageSubBlock"/>.</param>
        /// <param name="destinationRect">Region to copy.</param>
        public void CopyPixelsToSubBlock(CyriTix.ImageSubBlock subBlock, System.Windows.Int32Rect destinationRect)
        {
            this.CopyPixelsToSubBlock(subBlock, destinationRect, false);
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(this.GetType())
                .Append(@" ");
            sb.AppendFormat(@"{0}*{1} ({2}) / border : {3}", this.width, this.height, this.PixelType, this.border);
            // Prevent base call so everything must be merged here if necessary.
            return sb.ToString();
        }

        /// <summary>
        ///  Create a readonly accessor for this <see cref="T:Image2d"/>
        /// </summary>
        /// <returns>The accessor.</returns>
        public ImageAccessor2d CreateAccessor()
        {
            return new ImageAccessor2d(this, this);
        }
        #endregion

        #region Private Methods

        #region Dispose
        /// <summary>
        /// Releases unmanaged and/or managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only managed resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (this.isDisposed)
            {
                return;
            }

            if (this.accessCounter != 0)
            {
                if (Image2d.ThrowOnAccessInconsistency)
                {
                    throw new System.InvalidOperationException("BeginAccess/EndAccess not in sync");
                }

                while (this.accessCounter > 0)
                {
                    this.EndAccess();
                }
            }

            // With disposing false nothing is released; the image is only marked disposed.
            if (disposing)
            {
                this.DisposeDataLines();
                this.DisposeDataBuffer();
            }

            this.isDisposed = true;
        }
        #endregion Dispose
        /// <summary>
        /// Both rectangles start inside their borders and have interior sizes, so borders are
        /// neither read nor written.
        /// </summary>
        private static void ChangePixelType(Image2dData inputData, Image2dData outputData)
        {
            System.Windows.Int32Rect emptyRect = System.Windows.Int32Rect.Empty;
            System.Windows.Int32Rect dstRect = new System.Windows.Int32Rect(outputData.border.left, outputData.border.top, outputData.width, outputData.height);
            System.Windows.Int32Rect srcRect = new System.Windows.Int32Rect(inputData.border.left, inputData.border.top, inputData.width, inputData.height);

            PixelConverter.CopyPixels(
                inputData.GetDataBuffer(), inputData.GetStride(), srcRect,
                inputData.PixelType, emptyRect,
                outputData.GetDataBuffer(), outputData.GetStride(), dstRect,
                outputData.PixelType, emptyRect,
                null);
        }

        /// <summary>
        /// Example: (10, 10, 100, 50) with a border of 3 on all sides gives (7, 7, 106, 56).
        /// </summary>
        private static System.Windows.Int32Rect AddBorders(System.Windows.Int32Rect sourceRect, Image2dBorder border)
        {
            return new System.Windows.Int32Rect(
                sourceRect.X - border.Left,
                sourceRect.Y - border.Top,
                sourceRect.Width + border.TotalWidth,
                sourceRect.Height + border.TotalHeight);
        }

        private void Initialize(System.Windows.Int32Rect initRect, PixelType pixelType, Image2dBorder border)
        {
            // Sizes are multiplied as long so the check sees the true byte count before int
            // arithmetic could wrap. Example: at one byte per pixel, 50000 x 50000 is
            // 2,500,000,000 bytes, above int.MaxValue (2,147,483,647), and is rejected. A negative
            // product is rejected too.
            long potentialSizeInBytes = (long)(initRect.Width + border.TotalWidth) * (initRect.Height + border.TotalHeight) * CyriTix.PixelHelper.GetBytesPerPixel(pixelType);
            if (potentialSizeInBytes < 0 || potentialSizeInBytes > int.MaxValue)
            {
                throw new System.ArgumentOutOfRangeException(@"initRect", string.Format(@"Memory usage (would be {0:N0} bytes) is limited to 32 Bit integer range  ({1:N0}) ", potentialSizeInBytes, int.MaxValue));
            }
            // Memory is dropped only when the total extent or pixel type changes, so
            // re-initializing to the same bordered extent keeps the old buffer and its pixels.
            // Example: 100 x 100 with border 2 and 102 x 102 with border 1 both total 104 x 104
            // and share a buffer.
            if (this.TotalWidth != initRect.Width + border.TotalWidth ||
                this.TotalHeight != initRect.Height + border.TotalHeight ||
                this.PixelType != pixelType)
            {
                this.InvalidateDataBuffer();
            }

            this.width = initRect.Width;
            this.height = initRect.Height;
            this.pixelType = pixelType;
            this.border = border;
            this.InvalidateDataLines();
            this.pixelTypeOrg = pixelType;

            // The Org values describe the region itself: LeftOrg and TopOrg are its offset, and
            // WidthOrg and HeightOrg are its size. Callers copying from a larger source overwrite
            // the size afterwards.
            this.LeftOrg = initRect.X;
            this.TopOrg = initRect.Y;
            this.pixelPlane = -1;
            this.WidthOrg = this.Width;
            this.HeightOrg = this.Height;
        }


        private void InvalidateDataBuffer()
        {
            this.dataLinesValid = false;
            // Attached memory is never marked invalid, so a later access keeps using it instead of
            // allocating. Only the data lines are rebuilt.
            if (this.isDataOwner)
            {
                this.dataBufferValid = false;
            }
        }

        private void InvalidateDataLines()
        {
            this.dataLinesValid = false;
        }

        private void EnsureDataLines()
        {
            if (!this.dataLinesValid)
            {
                this.dataLinesValid = true;
                this.AllocateDataLines();
            }
        }

        /// <summary>
        /// Builds the line table: one pointer for each line of the bordered buffer, each to the
        /// first pixel inside the left border; dataLines points to the entry of the first line
        /// inside the top border, so that row -1 and column -1 reach into the border.
        /// </summary>
        private unsafe void AllocateDataLines()
        {
            int totalHeight = System.Math.Max(1, this.TotalHeight);
            ulong size = (ulong)totalHeight * (ulong)System.IntPtr.Size;
            if (this.dataLinesWithBorderMemory == null || this.dataLinesWithBorderMemory.ByteLength < size)
            {
                this.DisposeDataLines();
                this.dataLinesWithBorderMemory = this.AllocatePrivateMemory((int)size);
            }

            this.LockDataLines();
            byte** lines = (byte**)this.dataLinesWithBorder;
            byte* buffer = (byte*)this.dataBuffer;
            int stride = this.Stride;
            int left = this.border.left * PixelHelper.GetBytesPerPixel(this.PixelType);
            for (int i = 0; i < this.TotalHeight; i++)
            {
                lines[i] = buffer == null ? null : buffer + (long)i * stride + left;
            }

            this.dataLines = (System.IntPtr)(lines + this.border.top);
        }

        private void EnsureDataBuffer()
        {
            // For exceptions: Workaround to allow actually not disposed Image to be reactivated in lazy binding mode
            if (!this.dataBufferValid)
            {
                // The flag is set before allocating. AllocateDataBuffer can call Clear, whose
                // BeginAccess calls this method again, and the flag already being set stops that
                // inner call from allocating a second buffer.
                this.dataBufferValid = true;
                AllocateDataBuffer();
            }
            else if (this.isDisposed)
            {
                // This is reached only while the buffer is still valid. A disposed owner whose
                // buffer was invalidated is reallocated instead of throwing, and
                // AllocateDataBuffer then resets isDisposed.
                throw new System.ObjectDisposedException("Image2d");
            }
        }

        private void AllocateDataBuffer()
        {
            if (!this.isDataOwner)
            {
                log.ErrorFormat(@"Image2d #{0} - AllocateDataBuffer - can't (re)allocate if not owner, call AttachExternalMemory again", this.localId);
                return;
            }

            // The old owned buffer is freed first, and the new one is sized from the current
            // BufferSize. Width, height, border and pixel type must therefore already hold their
            // new values.
            this.DisposeDataBuffer();
            this.dataBufferMemory = this.AllocatePrivateMemory(this.BufferSize);
            this.isDataOwner = true;
            this.isDisposed = false;
            // Without an initial pixel, new memory is not cleared here.
            if (this.initPixel != null)
            {
                this.Clear(this.initPixel);
            }
        }

        private void DisposeDataBuffer()
        {
            if (this.dataBufferMemory != null)
            {
                UnlockDataBuffer();

                // Attached memory only has its pointer released and is not freed here.
                if (this.isDataOwner)
                {
                    this.DisposePrivateMemory(ref this.dataBufferMemory);
                }
            }
        }

        private void DisposeDataLines()
        {
            if (this.dataLinesWithBorderMemory != null)
            {
                this.UnlockDataLines();
                this.DisposePrivateMemory(ref this.dataLinesWithBorderMemory);
            }
        }

        private Zenlelio.Micro.Interfaces.ISupportsUnsafeAccess AllocatePrivateMemory(int size)
        {
            Zenlelio.Micro.Interfaces.ISupportsUnsafeAccess memory;
            // UseManagedMemory is read only here, at allocation time. Switching it leaves existing
            // buffers as they are until their next reallocation.
            if (this.UseManagedMemory)
            {
                memory = new Zenlelio.Micro.Utilities.ArrayAccessor(size);
            }
            else
            {
                memory = new Zenlelio.Micro.Win32.GlobalUnmanagedMemory(size);
            }

            return memory;
        }

        private void DisposePrivateMemory(ref Zenlelio.Micro.Interfaces.ISupportsUnsafeAccess memory)
        {
            bool lockTaken = false; object localObject = default;
            try
            {
                System.Threading.Monitor.Enter(localObject = this.syncObject, ref lockTaken);
                // Memory that is not IDisposable is only dropped. The reference is nulled in both
                // cases, so a later dispose call skips it.
                System.IDisposable disposable = memory as System.IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
                memory = null;
            }
            finally
            {
                if (lockTaken) System.Threading.Monitor.Exit(localObject);
            }
        }





        /// <summary>
        /// acquires the pointer to the image data
        /// </summary>
        private unsafe void LockDataBuffer()
        {
            // A pointer is acquired only when none is held, so nested BeginAccess calls do not
            // acquire twice. Data lines are marked for rebuild with each newly acquired pointer.
            if (this.dataBufferMemory != null && this.dataBuffer == System.IntPtr.Zero)
            {
                byte* ptr = null;
                this.dataBufferMemory.AcquirePointer(ref ptr);
                this.dataBuffer = (System.IntPtr)ptr;
                this.InvalidateDataLines();
            }
        }

        private void UnlockDataBuffer()
        {
            if (this.dataBufferMemory != null && this.dataBuffer != System.IntPtr.Zero)
            {
                this.dataBufferMemory.ReleasePointer();
                this.dataBuffer = System.IntPtr.Zero;
            }
        }

        private unsafe void LockDataLines()
        {
            if (this.dataLinesWithBorderMemory != null && this.dataLinesWithBorder == System.IntPtr.Zero)
            {
                byte* ptr = null;
                this.dataLinesWithBorderMemory.AcquirePointer(ref ptr);
                this.dataLinesWithBorder = (System.IntPtr)ptr;
            }
        }

        private void UnlockDataLines()
        {
            if (this.dataLinesWithBorderMemory != null && this.dataLinesWithBorder != System.IntPtr.Zero)
            {
                this.dataLinesWithBorderMemory.ReleasePointer();
                this.dataLinesWithBorder = System.IntPtr.Zero;
            }
        }

        #endregion
        #region Private fields

        static Zenlelio.Micro.Diagnostics.ILog2 log = Zenlelio.Micro.Diagnostics.Log4NetWrapper.GetLogger(typeof(Image2d));
        static long debugId = 0;
        private string name;


        private System.Windows.Int32Rect sourceRect;
        private ImageComponent imageComponent;
        private int borderSizeOrg;


        private long localId = long.MaxValue;

        // Actual data handling is encapsulated in the private members of this class
        private bool isDataOwner = true;
        private Zenlelio.Micro.Interfaces.ISupportsUnsafeAccess dataBufferMemory;
        private System.IntPtr dataBuffer;
        private bool dataBufferValid;
        /// <summary>
        /// syncObject guards pointer acquire and release, memory disposal and counter changes in
        /// BeginAccess and EndAccess.
        /// </summary>
        private object syncObject = new object();

        private Zenlelio.Micro.Interfaces.ISupportsUnsafeAccess dataLinesWithBorderMemory;
        private System.IntPtr dataLinesWithBorder;
        private System.IntPtr dataLines;
        private bool dataLinesValid;

        private bool isDisposed;
        private object initPixel;
        private int accessCounter;

        private PixelType pixelType;
        private PixelType pixelTypeOrg;
        private int pixelPlane;
        private int width;
        private int height;
        private Image2dBorder border;

        private int leftOrg;
        private int topOrg;
        private int widthOrg;
        private int heightOrg;
        #endregion
    }
}
