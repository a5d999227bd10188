/*
 * Holds one camera's sensor geometry in a single set of stored fields and exposes it through two
 * views, one seen through imageOrientation and one through cameraOrientation. The stored fields
 * are width, height, max frame, frame, sub-frame, start point, pixel size and binning. Every
 * Image* and Camera* getter maps the stored values outward with TransformSize,
 * TransformPointFromOriginal or TransformRectFromOriginal. Every setter clips the value against
 * that view's bounds and maps it back with the matching ToOriginal helper, so both views always
 * read and write the same fields. Orientations ordered at or above Rot90CW exchange the axes, and
 * Inverse swaps only the two 90-degree rotations. State and the IXPersistable methods round-trip
 * everything as XML, rebuilding max size and max frame from width and height on load.
 */
namespace Zenlelio.Micro.Devices
{
    using System;
    using System.Windows;
    using Diagnostics;
    using Imaging;
    using Micro;
    using Zenlelio.Micro.Utilities;

    /// <summary>
    /// <para>This class manages all geometry informations for image and camera transformationss.</para>
    /// 
    /// <para><b>Camera Orientation</b></para>
    /// <para>    o(0,0) (orientation none)</para>
    /// <para>     </para>
    /// <para>    +-----+</para>
    /// <para>    |     |</para>
    /// <para>    |     |</para>
    /// <para>    |     |</para>
    /// <para>    |     |</para>
    /// <para>    +-----+ w=w,h=h</para>
    /// <para>    </para>
    /// <para>        o(w,h)</para>
    /// 
    /// 
    /// <para>     o(0,0) (orientation hflip + vflip)</para>
    /// <para>     </para>
    /// <para>     +-----+</para>
    /// <para>     |     |</para>
    /// <para>     |     |</para>
    /// <para>     |     |</para>
    /// <para>     |     |</para>
    /// <para>     +-----+ w=w,h=h</para>
    /// <para>     </para>
    /// <para> o(w,h)</para>
    /// 
    /// <para>  o(0,0) (orientation hflip)</para>
    /// <para>  </para>
    /// <para>  +-----+</para>
    /// <para>  |     |</para>
    /// <para>  |     |</para>
    /// <para>  |     |</para>
    /// <para>  |     |</para>
    /// <para>  +-----+ w=w,h=h</para>
    /// <para>  </para>
    /// <para> o(w,h)</para>
    /// 
    /// <para> o(0,0) (orientation vflip)</para>
    /// <para> </para>
    /// <para> +-----+</para>
    /// <para> |     |</para>
    /// <para> |     |</para>
    /// <para> |     |</para>
    /// <para> |     |</para>
    /// <para> +-----+ w=w,h=h</para>
    /// <para> </para>
    /// <para>o(w,h)</para>
    /// 
    /// <para>+-----+</para>
    /// <para>|     |</para>
    /// <para>|     |</para>
    /// <para>|     |</para>
    /// <para>|     |</para>
    /// <para>o-----+(0,0) w=w,h=h (orientation no transpose)</para>
    /// <para>      (w,h)</para>
    /// 
    /// <para>   +-----+</para>
    /// <para>   |     |</para>
    /// <para>   |     |</para>
    /// <para>   |     |</para>
    /// <para>   |     |</para>
    /// <para>   o-----+(0,0) w=h,h=w (orientation 90 degrees right)</para>
    /// <para>   (h,w)</para>
    /// 
    /// <para> +-----+</para>
    /// <para> |     |</para>
    /// <para> |     |</para>
    /// <para> |     |</para>
    /// <para> |     |</para>
    /// <para> o-----+(0,0) w=h,h=w (orientation 90 degrees left)</para>
    /// <para> (h,w)</para>
    /// 
    /// <para>  +-----+</para>
    /// <para>  |     |</para>
    /// <para>  |     |</para>
    /// <para>  |     |</para>
    /// <para>  |     |</para>
    /// <para>  o-----+(0,0) w=w,h=h (orientation 180 degrees)</para>
    /// <para>  (w,h)</para>
    /// 
    /// <para>   o(0,0)      o(w,h)</para>
    /// <para> +-----+      +-----+</para>
    /// <para> |     |      |     |</para>
    /// <para> |     |      |     |</para>
    /// <para> |     |      |     |</para>
    /// <para> |     |      |     |</para>
    /// <para> o-----+(0,0) +-----+</para>
    /// 
    /// <para> o(w,h)        o(0,0)</para>
    /// <para> +-----+       +-----+</para>
    /// <para> |     |       |     |</para>
    /// <para> |     |       |     |</para>
    /// <para> |     |       |     |</para>
    /// <para> |     |       |     |</para>
    /// <para> +-----+       o-----+</para>
    /// </summary>
    public class CameraGeometry : IXPersistable
    {
        #region Constructor

        /// <summary>
        /// Create geometry for specified width and height (no transformation)
        /// </summary>
        /// <param name="width">sensor width</param>
        /// <param name="height">sensor height</param>
        public CameraGeometry(int width, int height)
        {
            this.width = width;
            this.height = height;

            // The starting geometry has the full sensor as max frame, frame and sub-frame, the
            // start point at the origin, zero pixel size and 1x1 binning, meaning no binning.
            this.maxSize = new Size(width, height);
            this.maxFrame = new Rect(this.maxSize);
            this.point = new Point(0, 0);
            this.pixelSize = new Size(0, 0);
            this.binning = new Size(1, 1);
            this.frame = new Rect(this.maxSize);
            // Rect is a value type, so the sub-frame gets its own copy, and a later change to the
            // frame does not move it.
            this.subFrame = this.frame;
            this.imageOrientation = ImageOrientation.Original;
            this.cameraOrientation = ImageOrientation.Original;
        }

        public CameraGeometry(int width, int height, ImageOrientation parameterOrientation)
        {
            // The orientation argument only decides whether the given sizes are swapped before
            // storing. Values below Rot90CW keep them; rotations swap them, so 1384 by 1040 with
            // Rot90CW is stored as width 1040, height 1384. Both stored orientations still start
            // as None.
            if (parameterOrientation < ImageOrientation.Rotate)
            {
                this.width = width;
                this.height = height;
            }
            else
            {
                this.width = height;
                this.height = width;
            }

            //camera has given resolution and frame max size is defined by size
            this.maxSize = new Size(this.width, this.height);
            this.maxFrame = new Rect(this.maxSize);
            this.point = new Point(0, 0);
            this.pixelSize = new Size(0, 0);
            this.binning = new Size(1, 1);
            this.frame = new Rect(this.maxSize);
            this.subFrame = this.frame;
            this.imageOrientation = ImageOrientation.Original;
            this.cameraOrientation = ImageOrientation.Original;

        }

        public CameraGeometry(CameraGeometry other)
        {
            // Every field is an int, an enum or a WPF value struct, so the new object shares no
            // state with the one it was copied from.
            this.width = other.width;
            this.height = other.height;
            this.point = other.point;
            this.pixelSize = other.pixelSize;
            this.maxSize = other.maxSize;
            this.binning = other.binning;
            this.maxFrame = other.maxFrame;
            this.frame = other.frame;
            this.subFrame = other.subFrame;
            this.imageOrientation = other.imageOrientation;
            this.cameraOrientation = other.cameraOrientation;
        }

        private CameraGeometry()
        {
        }
        #endregion

        #region Public properties for image orientation
        /// <example>Camera geometry o 1384x1040 (hflip, vflip) and image orientation 90 degrees image size 1040x1384</example>
        public Size ImageBinning
        {
            get
            {
                // Binning is stored in sensor axes and only has its components swapped for rotated
                // views. A stored 2x1 reads as 1x2 when imageOrientation is Rot90CW, and flips
                // leave it as is.
                return TransformSize(imageOrientation, this.binning);
            }
            set
            {
                // Inverse keeps a rotation a rotation, so the setter swaps the components back
                // exactly as the getter swapped them out, and a set followed by a get returns the
                // same size.
                this.binning = TransformSize(Inverse(imageOrientation), value);
            }
        }

        public Size ImagePixelSize
        {
            get
            {
                return TransformSize(imageOrientation, this.pixelSize);
            }
            set
            {
                // Pixel size follows the same swap rule as binning, so a non-square pixel keeps
                // the correct aspect in each view.
                this.pixelSize = TransformSize(Inverse(imageOrientation), value);
            }
        }

        public Point ImagePoint
        {
            get
            {
                return TransformPointFromOriginal(imageOrientation, this.point);
            }
            set
            {
                // The point is clamped to the range from 0 up to the view's max size, both ends
                // included, before being mapped back. On a 1384x1040 view, (-5, 2000) becomes (0,
                // 1040).
                Point origin = ClipPoint(value, this.ImageMaxSize);
                this.point = TransformPointToOriginal(imageOrientation, origin);
            }
        }

        public Rect ImageFrame
        {
            get
            {
                return TransformRectFromOriginal(imageOrientation, this.frame);
            }
            set
            {
                // The frame is clipped to the view's max frame. If the two do not overlap,
                // Rect.Intersect yields Rect.Empty, which TransformRectToOriginal returns as is,
                // so the stored frame becomes empty.
                Rect rect = Rect.Intersect(value, ImageMaxFrame);
                this.frame = TransformRectToOriginal(imageOrientation, rect);
            }
        }

        public Rect ImageMaxFrame
        {
            get
            {
                return TransformRectFromOriginal(imageOrientation, this.maxFrame);
            }
        }

        public Size ImageMaxSize
        {
            get
            {
                return TransformSize(imageOrientation, this.maxSize);
            }
        }

        public Rect ImageSubFrame
        {
            get
            {
                return TransformRectFromOriginal(this.imageOrientation, this.subFrame);
            }
            set
            {
                // The sub-frame is clipped against the current frame, not the max frame, so it
                // lies inside the frame at the moment it is set. Changing the frame later does not
                // re-clip the sub-frame.
                Rect rect = Rect.Intersect(value, this.ImageFrame);
                this.subFrame = TransformRectToOriginal(this.imageOrientation, rect);
            }
        }

        public int ImageWidth
        {
            get
            {
                // A rotated view sees the stored axes exchanged, so its width is the stored
                // height. The setter writes the same field the getter reads, and maxSize and
                // maxFrame keep their values until LoadFromXml rebuilds them.
                bool transform = imageOrientation >= ImageOrientation.Rotate;
                return transform ? this.height : this.width;
            }
            set
            {
                bool transform = imageOrientation >= ImageOrientation.Rotate;
                if (transform == false)
                {
                    this.width = value;
                }
                else
                {
                    this.height = value;
                }
            }
        }

        public int ImageHeight
        {
            get
            {
                // This mirrors ImageWidth: under a rotation the image height is the stored width.
                bool transform = imageOrientation >= ImageOrientation.Rotate;
                return transform ? this.width : this.height;
            }
            set
            {
                bool transform = imageOrientation >= ImageOrientation.Rotate;
                if (transform == false)
                {
                    this.height = value;
                }
                else
                {
                    this.width = value;
                }
            }
        }
        #endregion

        #region Public properties for camera orientation

        /// <example>Camera geometry o 1384x1040 (hflip, vflip) and camera orientation 90 degrees camera size 1384x1040</example>
        public Size CameraBinning
        {
            get
            {
                // The mapping is the same as in the Image properties but driven by
                // cameraOrientation, so camera and image views of binning come from one stored
                // value.
                return TransformSize(this.cameraOrientation, this.binning);
            }
            set
            {
                this.binning = TransformSize(Inverse(cameraOrientation), value);
            }
        }

        public Size CameraPixelSize
        {
            get
            {
                return TransformSize(this.cameraOrientation, this.pixelSize);
            }
            set
            {
                this.pixelSize = TransformSize(Inverse(cameraOrientation), value);
            }
        }

        public Point CameraPoint
        {
            get
            {
                return TransformPointFromOriginal(this.cameraOrientation, this.point);
            }
            set
            {
                // The point is clamped to the camera view's max size, with both ends included, and
                // then mapped back through cameraOrientation.
                Point origin = ClipPoint(value, this.CameraMaxSize);
                this.point = TransformPointToOriginal(this.cameraOrientation, origin);
            }
        }

        public Rect CameraFrame
        {
            get
            {
                return TransformRectFromOriginal(this.cameraOrientation, this.frame);
            }
            set
            {
                // The frame is clipped to the camera view's max frame. No overlap stores
                // Rect.Empty, just as the image-side setter does.
                Rect rect = Rect.Intersect(value, this.CameraMaxFrame);
                this.frame = TransformRectToOriginal(this.cameraOrientation, rect);
            }
        }

        public Rect CameraMaxFrame
        {
            get
            {
                return TransformRectFromOriginal(this.cameraOrientation, maxFrame);
            }
        }

        public Size CameraMaxSize
        {
            get
            {
                return TransformSize(this.cameraOrientation, maxSize);
            }
        }

        public Rect CameraSubFrame
        {
            get
            {
                return this.TransformRectFromOriginal(this.cameraOrientation, this.subFrame);
            }
            set
            {
                // The camera sub-frame is also clipped against the current frame rather than the
                // max frame.
                Rect rect = Rect.Intersect(value, this.CameraFrame);
                this.subFrame = TransformRectToOriginal(this.cameraOrientation, rect);
            }
        }

        public int CameraWidth
        {
            get
            {
                // A rotated camera orientation reports the stored height as its width, matching
                // the swap in TransformSize.
                bool transform = cameraOrientation >= ImageOrientation.Rotate;
                return transform ? this.height : this.width;
            }
            set
            {
                bool transform = cameraOrientation >= ImageOrientation.Rotate;
                if (transform == false)
                {
                    this.width = value;
                }
                else
                {
                    this.height = value;
                }
            }
        }

        public int CameraHeight
        {
            get
            {
                bool transform = cameraOrientation >= ImageOrientation.Rotate;
                return transform ? this.width : this.height;
            }
            set
            {
                bool transform = cameraOrientation >= ImageOrientation.Rotate;
                if (transform == false)
                {
                    this.height = value;
                }
                else
                {
                    this.width = value;
                }
            }
        }
        #endregion

        #region Public properties

        /// <example>camera: orientation hflip + vflip, image: 90 degrees right</example>
        public ImageOrientation ImageOrientation
        {
            get
            {
                return imageOrientation;
            }
            set
            {
                // Invalid values throw a plain Exception before assignment, so the previous
                // orientation stays in place.
                if (!ImageOrientationHelper.IsImageOrientationValid(value))
                {
                    throw new Exception("image orientation");
                }

                imageOrientation = value;
            }
        }

        /// <example>camera: orientation hflip + vflip, image: 90 degrees right</example>
        public ImageOrientation CameraOrientation
        {
            get
            {
                return cameraOrientation;
            }
            set
            {
                if (!ImageOrientationHelper.IsImageOrientationValid(value))
                {
                    throw new Exception("camera orientation");
                }
 
                cameraOrientation = value;
            }
        }

        public string State
        {
            get
            {
                // generate XML, all transformations are included        
                // get this structure into an IXStorage
                IXStorage store = new XStorage("CameraGeometry");

                // Every stored field except maxSize and maxFrame is serialized, since those two
                // are derived again on load.
                this.SaveToXml(store);

                return store.ToString();
            }
            set
            {
                // An empty string leaves the geometry as it is, while a null string throws when
                // Length is read. Any non-empty value must parse as XStorage, and its elements
                // overwrite every stored field.
                if (value.Length > 0)
                {
                    IXStorage store = XStorage.Parse(value);
                    this.LoadFromXml(store);
                }
            }
        }
        #endregion

        #region Public methods
        
        /// <summary>
        /// Inverts the image orientation
        /// </summary>
        /// <param name="orientation">Image orientation</param>
        /// <returns>Inverted image orientation</returns>
        public static ImageOrientation Inverse(ImageOrientation orientation)
        {
            // Only the two 90-degree rotations swap. Every other value, flip combinations
            // included, is returned unchanged and treated as its own inverse.
            ImageOrientation rv = orientation;

            switch (rv)
            {
                case ImageOrientation.Rotate:
                    rv = ImageOrientation.FlipReverseRotate;
                    break;
                case ImageOrientation.FlipReverseRotate:
                    rv = ImageOrientation.Rotate;
                    break;
            }

            return rv;
        }

        #endregion

        #region Public methods for overries

        /// <summary>
        /// returns a printable string representation of this object.
        /// </summary>
        public override string ToString()
        {
            return string.Format("w={0};h={1};mf={2};f={3};sf={4};ms={5};ps={6};b={7};p={8};io={9};co={10}",
                this.width,
                this.height,
                this.maxFrame,
                this.frame,
                this.subFrame,
                this.maxSize,
                this.pixelSize,
                this.binning,
                this.point,
                this.imageOrientation,
                this.cameraOrientation);
        }
        

        #endregion

        #region IXPersistable Members
        /// <summary>
        /// Load properties from an XML Storage
        /// </summary>
        public void LoadFromXml(IXStorage st)
        {
            // Missing elements fall back to zero width and height, the origin point, zero sizes,
            // zero rects and orientation 0. Binning therefore defaults to 0x0 here, unlike the 1x1
            // the constructors set.
            this.width = st.GetElementValue("Width", 0);
            this.height = st.GetElementValue("Height", 0);
            string value = st.GetElementValue("Point", string.Empty);
            this.point = PropertyConverter.GetPointFromString(value, new Point(0d, 0d));
            value = st.GetElementValue("Size", string.Empty);
            this.pixelSize = PropertyConverter.GetSizeFromString(value, new Size(0d, 0d));
            value = st.GetElementValue("Binning", string.Empty);
            this.binning = PropertyConverter.GetSizeFromString(value, new Size(0d, 0d));
            value = st.GetElementValue("Frame", string.Empty);
            this.frame = PropertyConverter.GetRectFromString(value, new Rect(0d, 0d, 0d, 0d));
            value = st.GetElementValue("SubFrame", string.Empty);
            this.subFrame = PropertyConverter.GetRectFromString(value, new Rect(0d, 0d, 0d, 0d));
            // The orientations are cast straight from the stored integers and do not go through
            // the validation in the ImageOrientation and CameraOrientation setters.
            this.imageOrientation = (ImageOrientation)st.GetElementValue("ImageOrientation", 0);
            this.cameraOrientation = (ImageOrientation)st.GetElementValue("CameraOrientation", 0);
            // maxSize and maxFrame are rebuilt from the loaded width and height, so after a load
            // they always cover exactly the stored sensor size.
            this.maxSize = new Size(this.width, this.height);
            this.maxFrame = new Rect(this.maxSize);
        }

        /// <summary>
        /// Add all properties to an XML Storage
        /// </summary>
        public void SaveToXml(IXStorage st)
        {
            st.AddElementValue("Width", this.width);
            st.AddElementValue("Height", this.height);
            // Point, sizes and rects go through PropertyConverter as strings, and LoadFromXml
            // reads them back with the matching GetXFromString calls.
            st.AddElementValue("Point", PropertyConverter.GetInvariantStringFromPoint(this.point));
            st.AddElementValue("Size", PropertyConverter.GetInvariantStringFromSize(this.pixelSize));
            st.AddElementValue("Binning", PropertyConverter.GetInvariantStringFromSize(this.binning));
            st.AddElementValue("Frame", PropertyConverter.GetInvariantStringFromRect(this.frame));
            st.AddElementValue("SubFrame", PropertyConverter.GetInvariantStringFromRect(this.subFrame));
            st.AddElementValue("ImageOrientation", (int)this.imageOrientation);
            st.AddElementValue("CameraOrientation", (int)this.cameraOrientation);
        }
        #endregion

        #region Private Methods
        private Point ClipPoint(Point point, Size maxSize)
        {
            Point rv = point;

            // Both ends are included: a coordinate equal to the max size is kept, and negatives
            // become 0.
            rv.X = Math.Min(maxSize.Width, Math.Max(0, point.X));
            rv.Y = Math.Min(maxSize.Height, Math.Max(0, point.Y));

            return rv;
        }

        private Size ClipSize(Size size, Size maxSize)
        {
            Size rv = size;

            rv.Width = Math.Min(maxSize.Width, Math.Max(0, size.Width));
            rv.Height = Math.Min(maxSize.Height, Math.Max(0, size.Height));

            return rv;
        }

        private Size TransformSize(ImageOrientation orientation, Size size)
        {
            // Only whether the axes are exchanged matters for a size, because a flip never changes
            // a size. Every orientation ordered at or above Rot90CW swaps, everything below keeps
            // the size.
            if (orientation < ImageOrientation.Rotate)
            {
                return size;
            }
            else
            {
                return new Size(size.Height, size.Width);
            }
        }

        private Point TransformPointFromOriginal(ImageOrientation orientation, Point point)
        {
            if (orientation == ImageOrientation.Original)
            {
                return point;
            }

            // The orientation is tested as bit flags, so one value can combine a flip with a
            // transpose.
            bool vflip = (orientation & ImageOrientation.Flip) != 0;
            bool hflip = (orientation & ImageOrientation.Reverse) != 0;
            bool transpose = (orientation & ImageOrientation.Rotate) != 0;

            int width = this.width;
            int height = this.height;

            // The vertical flip, the horizontal flip and the transpose run in this order in stored
            // axes, and the transpose reads the already flipped coordinates. On a 1384x1040 sensor
            // with HFlip only, (100, 50) becomes (1284, 50); with Transpose only, it becomes (1040
            // - 50, 100) = (990, 100).
            if (vflip)
            {
                point.Y = height - point.Y;
            }

            if (hflip)
            {
                point.X = width - point.X;
            }

            if (transpose)
            {
                Point p = point;
                point.X = height - p.Y;
                point.Y = p.X;
            }

            return point;
        }

        private Point TransformPointToOriginal(ImageOrientation orientation, Point point)
        {
            if (orientation == ImageOrientation.Original)
            {
                return point;
            }

            // The mapping is undone by running the same steps with the inverse orientation. For
            // rotations, width and height are exchanged first, because the incoming point is
            // expressed in the rotated view, whose axes are swapped.
            ImageOrientation inverse = Inverse(orientation);

            bool vflip = (inverse & ImageOrientation.Flip) != 0;
            bool hflip = (inverse & ImageOrientation.Reverse) != 0;
            bool transpose = (inverse & ImageOrientation.Rotate) != 0;

            int width = this.width;
            int height = this.height;

            if (inverse >= ImageOrientation.Rotate)
            {
                width = this.height;
                height = this.width;
            }

            if (vflip)
            {
                point.Y = height - point.Y;
            }

            if (hflip)
            {
                point.X = width - point.X;
            }

            if (transpose)
            {
                Point p = point;
                point.X = height - p.Y;
                point.Y = p.X;
            }

            return point;
        }

        private Rect TransformRectToOriginal(ImageOrientation orientation, Rect rect)
        {
            // Empty must be handled first. Rect.Empty has infinite position and negative infinite
            // size, so the flips would produce meaningless values, and assigning its negative size
            // to Width in the transpose step would throw.
            if (rect == Rect.Empty)
            {
                return Rect.Empty;
            }

            if (orientation == ImageOrientation.Original)
            {
                return rect;
            }

            // As with points, the inverse orientation is applied on axes swapped for rotations,
            // turning a view rect back into stored axes.
            ImageOrientation inverse = Inverse(orientation);

            bool vflip = (inverse & ImageOrientation.Flip) != 0;
            bool hflip = (inverse & ImageOrientation.Reverse) != 0;
            bool transpose = (inverse & ImageOrientation.Rotate) != 0;

            int width = this.width;
            int height = this.height;

            if (inverse >= ImageOrientation.Rotate)
            {
                width = this.height;
                height = this.width;
            }

            if (vflip)
            {
                // A flipped rect is measured from the far edge so that it stays the same size.
                // With height 1040 and a rect at Y=100 with Height=200, the new Y is 1040 - 200 -
                // 100 = 740.
                rect.Y = height - rect.Height - rect.Y;
            }

            if (hflip)
            {
                rect.X = width - rect.Width - rect.X;
            }

            if (transpose)
            {
                Rect r = rect;
                // The transpose turns the rect's lower edge into its new left edge and exchanges
                // width and height. On a 1040-high sensor, X=10, Y=100, 300x200 becomes X=740,
                // Y=10, 200x300.
                rect.X = height - r.Height - r.Y;
                rect.Y = r.X;
                rect.Width = r.Height;
                rect.Height = r.Width;
            }

            return rect;
        }

        private Rect TransformRectFromOriginal(ImageOrientation orientation, Rect rect)
        {
            if (rect == Rect.Empty)
            {
                return Rect.Empty;
            }

            if (orientation == ImageOrientation.Original)
            {
                return rect;
            }

            bool vflip = (orientation & ImageOrientation.Flip) != 0;
            bool hflip = (orientation & ImageOrientation.Reverse) != 0;
            bool transpose = (orientation & ImageOrientation.Rotate) != 0;

            // The forward mapping always uses the stored width and height, because the incoming
            // rect is already in stored axes.
            int width = this.width;
            int height = this.height;

            if (vflip)
            {
                rect.Y = height - rect.Height - rect.Y;
            }

            if (hflip)
            {
                rect.X = width - rect.Width - rect.X;
            }

            if (transpose)
            {
                Rect r = rect;
                rect.X = height - r.Height - r.Y;
                rect.Y = r.X;
                rect.Width = r.Height;
                rect.Height = r.Width;
            }

            return rect;
        }

        private void TestTransforms()
        {
            // Save
            ImageOrientation saveImage = this.imageOrientation;
            ImageOrientation saveCamera = this.cameraOrientation;
            
            log.InfoFormat("{0}.TestTransforms - rect {1}"
                , this.ToString()
                , this.maxFrame);

            for (int io = 0; io < 8; io++)
            {
                ImageOrientation = (ImageOrientation)io;
                for (int co = 0; co < 8; co++)
                {
                    CameraOrientation = (ImageOrientation)co;

                    log.InfoFormat("TestTransforms - {0} image {1} - {2} camera {3}",
                        (ImageOrientation)io,
                        ImageFrame,
                        (ImageOrientation)co,
                        CameraFrame);
                }
            }
            // Restore
            this.imageOrientation = saveImage;
            this.cameraOrientation = saveCamera;
        }
        #endregion

        #region Fields
        /// <summary>
        /// The sensor size is kept in stored, unrotated axes. Every Image* and Camera* value is
        /// derived from these fields.
        /// </summary>
        private int width;
        
        private int height;
        
        /// <summary>
        /// The start point, in stored axes.
        /// </summary>
        private Point point;
        
        private Size pixelSize;
        
        private Size binning;
        
        /// <summary>
        /// This equals width by height at construction and after a load. The width and height
        /// setters do not update it.
        /// </summary>
        private Size maxSize;

        private Rect maxFrame;

        /// <summary>
        /// The frame, in stored axes, limited to maxFrame by the frame setters.
        /// </summary>
        private Rect frame;

        /// <summary>
        /// The sub-frame, in stored axes, limited to the frame as it was when the sub-frame was
        /// set.
        /// </summary>
        private Rect subFrame;

        /// <summary>
        /// Chooses how the Image* properties view the stored geometry. It never changes the stored
        /// fields themselves.
        /// </summary>
        private ImageOrientation imageOrientation;

        /// <summary>
        /// Chooses how the Camera* properties view the same stored fields, independently of
        /// imageOrientation.
        /// </summary>
        private ImageOrientation cameraOrientation;

        #endregion

        #region static fields
        static private ILog2 log = Log4NetWrapper.GetLogger(typeof(CameraGeometry));
        #endregion
    }
}
