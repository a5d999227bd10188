/*
 * Box-shaped volume measurement on a height bitmap. Three handle points sit on the faces of the
 * box along X, Y and Z, and a centre point sits between them. Moving one handle shifts the other
 * two and the centre along that handle's axis. Changing Length, Width or Height moves only the
 * matching handle, keeping it half that size from the centre. Every such change ends in
 * CalculateVolume, which maps the box corners to bitmap pixels and adds up the clamped heights
 * inside that rectangle into Result. Two guard mechanisms, the initialize field and the updateX,
 * updateY and updateZ flags, stop these updates from running while the code is itself
 * repositioning points, which keeps them from recursing.
 */
namespace CyriTix.Controls
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Media.Media3D;

    public class VolumeMeasurementTool : TopoMeasurementTool
    {
        /// <summary>
        /// True only while the constructor assigns Length, Width and Height, so their setters raise
        /// change notifications without calling UpdateTool.
        /// </summary>
        private readonly bool initialize;

        private double length;
        private double width;
        private double height;

        private Point3D positionX;
        private Point3D positionY;
        private Point3D positionZ;

        /// <summary>
        /// Each holds the previous value of its handle until the setter has finished calling
        /// UpdateTool, which lets UpdateTool compute how far that handle moved.
        /// </summary>
        private Point3D positionXOld;
        private Point3D positionYOld;
        private Point3D positionZOld;

        private Point3D positionCenter;

        private double result;
        /// <summary>
        /// When false, setting the matching handle only stores it and records it as the previous
        /// value, without spreading the move to the other points.
        /// </summary>
        private bool updateX;
        private bool updateY;
        private bool updateZ;
        private readonly System.Windows.Media.Imaging.BitmapSource heightBitmapSource;

        /// <summary>
        /// The update flags stay false while the handles are first placed, so no UpdateTool or
        /// CalculateVolume runs before heightBitmapSource is assigned. For example, a centre of (0,
        /// 0, 0) with a length of 2 puts PositionX at (1, 0, 0).
        /// </summary>
        public VolumeMeasurementTool(double length, double width, double height, Point3D center, System.Windows.Media.Imaging.BitmapSource heightBitmapSource)
        {
            this.initialize = true;
            this.Length = length;
            this.Width = width;
            this.Height = height;
            this.positionCenter = center;
            this.initialize = false;
            this.updateX = false;
            this.updateY = false;
            this.updateZ = false;
            this.PositionX = new Point3D(center.X + (this.Length / 2), center.Y, center.Z);
            this.PositionY = new Point3D(center.X, center.Y + (this.Width / 2), center.Z);
            this.PositionZ = new Point3D(center.X, center.Y, center.Z + (this.Height / 2));
            this.updateX = true;
            this.updateY = true;
            this.updateZ = true;
            this.heightBitmapSource = heightBitmapSource;

            // This is the first point at which the bitmap exists, so this is the first volume
            // computed.
            this.CalculateVolume();
            this.PropertyChanged += OnThisPropertyChanged;
        }

        public double Length
        {
            get { return this.length; }
            set
            {
                // Equal values are ignored, so setting the same size again neither notifies
                // listeners nor recomputes.
                if (this.length != value)
                {
                    this.length = value;
                    this.OnPropertyChanged("Length");
                    if (this.initialize)
                    {
                        return;
                    }

                    // PropertyChanged has already been raised for the new size before the handle
                    // is moved and the volume recomputed.
                    this.UpdateTool("Length");
                }
            }
        }

        public double Width
        {
            get { return this.width; }
            set
            {
                if (this.width != value)
                {
                    this.width = value;
                    this.OnPropertyChanged("Width");
                    if (this.initialize)
                    {
                        return;
                    }

                    this.UpdateTool("Width");
                }
            }
        }

        public double Height
        {
            get { return this.height; }
            set
            {
                if (this.height != value)
                {
                    this.height = value;
                    this.OnPropertyChanged("Height");
                    if (this.initialize)
                    {
                        return;
                    }

                    this.UpdateTool("Height");
                }
            }
        }

        public Point3D PositionX
        {
            get { return this.positionX; }
            set
            {
                if (this.positionX != value)
                {
                    this.positionX = value;
                    this.OnPropertyChanged("PositionX");

                    // positionXOld is updated after this call, so inside UpdateTool it still holds
                    // the handle's prior location.
                    if (this.updateX)
                    {
                        this.UpdateTool("X");
                    }

                    this.positionXOld = value;
                }
            }
        }

        public Point3D PositionY
        {
            get { return this.positionY; }
            set
            {
                if (this.positionY != value)
                {
                    this.positionY = value;
                    this.OnPropertyChanged("PositionY");

                    if (this.updateY)
                    {
                        this.UpdateTool("Y");
                    }

                    this.positionYOld = value;
                }
            }
        }

        public Point3D PositionZ
        {
            get { return this.positionZ; }
            set
            {
                if (this.positionZ != value)
                {
                    this.positionZ = value;
                    this.OnPropertyChanged("PositionZ");

                    if (this.updateZ)
                    {
                        this.UpdateTool("Z");
                    }

                    this.positionZOld = value;
                }
            }
        }

        public Point3D PositionCenter
        {
            get { return this.positionCenter; }
            set
            {
                if (this.positionCenter != value)
                {
                    // The centre is only stored and announced here; it changes through UpdateTool,
                    // and nothing in this setter moves the handles.
                    this.positionCenter = value;
                    this.OnPropertyChanged("PositionCenter");
                }
            }
        }

        public double Result
        {
            get { return this.result; }
            set
            {
                if (this.result != value)
                {
                    this.result = value;
                    this.OnPropertyChanged("Result");
                }
            }
        }

        /// <summary>
        /// Reads the height at one pixel and returns 0 for coordinates outside the bitmap. The byte
        /// offset is stride times row plus column times bytes per pixel: for example, a stride of
        /// 800, x = 3, y = 2 and 4 bytes per pixel gives offset 1612. One-byte pixels return that
        /// byte, four-byte pixels return their second byte, and any other size returns the first
        /// byte.
        /// </summary>
        private static double PixelToHeight(byte[] pixels, int x, int y, int stride, int bytesPerPixel, int width, int height)
        {
            if ((x >= 0) && (x < width) && (y >= 0) && (y < height))
            {
                var pixel = stride * y + x * bytesPerPixel;
                byte[] color = new byte[bytesPerPixel];
                for (int i = 0; i < bytesPerPixel; i++)
                {
                    color[i] = pixels[pixel + i];
                }

                if (bytesPerPixel == 1)
                {
                    return color[0];
                }
                else if (bytesPerPixel == 4)
                {
                    return color[1];
                }
                else
                {
                    return color[0];
                }
            }

            return 0;
        }
        
        private void OnThisPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsEnabled":
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Maps tool coordinates to pixel coordinates. X is scaled by the pixel width, and Y is
        /// scaled so the bitmap's aspect ratio is kept, with the axis flipped. For example, with a
        /// 200 by 100 bitmap, p is 0.5, and the point (0, 0) maps to u = 100 and v = 100 - 50 = 50,
        /// the image centre.
        /// </summary>
        private System.Windows.Point CoordinateToUV(double x, double y)
        {
            int width = this.heightBitmapSource.PixelWidth;
            int height = this.heightBitmapSource.PixelHeight;
            double p = (double)height / width;
            double u = (x + 0.5) * width;
            double v = height - ((y + 0.5 * p) * height / p);
            return new Point(u, v);
        }

        private void CalculateVolume()
        {
            int width = this.heightBitmapSource.PixelWidth;
            int height = this.heightBitmapSource.PixelHeight;
            // Rounds bits per pixel up to whole bytes, so 32 bits gives 4 and 8 bits gives 1. The
            // stride assumes rows have no padding.
            int BPP = (this.heightBitmapSource.Format.BitsPerPixel + 7) / 8;
            int stride = width * BPP;
            // The corner rectangle is built from PositionX.X and PositionY.Y as outer edges,
            // extending back by Length along X and by Width along Y, and only the two lowerRight,
            // upperRight and lowerLeft values are used to size the loop.
            var upperLeft = this.CoordinateToUV(this.PositionX.X, this.PositionY.Y - this.Width);
            var upperRight = this.CoordinateToUV(this.PositionX.X, this.PositionY.Y);
            var lowerLeft = this.CoordinateToUV(this.PositionX.X - this.Length, this.PositionY.Y - this.Width);
            var lowerRight = this.CoordinateToUV(this.PositionX.X - this.Length, this.PositionY.Y);
            // The Z handle, on the box's top face, is converted to the same scale as the pixel
            // values, for example Z = 0 gives 127.5; the box's base lies Height below it, and
            // center truncates the base.
            var top = (this.PositionZ.Z + 0.5) * 255;
            var base1 = top - this.Height * 255;
            var startX = (int)lowerRight.X;
            var startY = (int)lowerRight.Y;
            var center = (int)base1;
            var width1 = (int)(upperRight.X - lowerRight.X);
            var height1 = (int)(lowerLeft.Y - lowerRight.Y);
            var thickness = (int)(top - base1);
            var potentialMax = center + thickness - 1;

            byte[] imageData = new byte[BPP * width * height];
            this.heightBitmapSource.CopyPixels(new Int32Rect(0, 0, width, height), imageData, stride, 0);
            double realResult = 0;
            // Each pixel outside the bitmap contributes 0 through PixelToHeight, so a rectangle
            // that extends past the image edge adds nothing for those pixels.
            for (int i = startY; i < startY + height1; i++)
            {
                for (int j = startX; j < startX + width1; j++)
                {
                    var z = PixelToHeight(imageData, j, i, width * BPP, BPP, width, height);
                    // Heights are clamped into a slab starting at center. With center 127 and a
                    // thickness of 10, potentialMax is 136: a height of 120 is skipped, 130 adds
                    // 4, and 200 adds the full 10.
                    if (z < potentialMax)
                    {
                        if (z < center)
                        {
                            continue;
                        }
                        else
                        {
                            z = z - center + 1;
                        }
                    }
                    else
                    {
                        z = thickness;
                    }

                    realResult += z;
                }
            }

            this.Result = realResult;
        }

        /// <summary>
        /// The three axis cases move the other handles and the centre by the same amount the given
        /// handle moved along its own axis, and disable those handles' update flags first so their
        /// setters do not spread the move back. For example, PositionX going from (1, 0, 0) to
        /// (1.5, 0.2, 0) shifts the others by 0.5 in X and ignores the 0.2.
        /// </summary>
        private void UpdateTool(string position)
        {
            switch (position)
            {
                case "X":
                    var movementVectorX = this.PositionX - this.positionXOld;
                    this.updateY = false;
                    this.updateZ = false;
                    this.PositionY = new Point3D(this.PositionY.X + movementVectorX.X, this.PositionY.Y, this.PositionY.Z);
                    this.PositionZ = new Point3D(this.PositionZ.X + movementVectorX.X, this.PositionZ.Y, this.PositionZ.Z);
                    this.PositionCenter = new Point3D(this.PositionCenter.X + movementVectorX.X, this.PositionCenter.Y, this.PositionCenter.Z);
                    this.updateY = true;
                    this.updateZ = true;

                    break;

                case "Y":
                    var movementVectorY = this.PositionY - this.positionYOld;
                    this.updateX = false;
                    this.updateZ = false;
                    this.PositionX = new Point3D(this.PositionX.X, this.PositionX.Y + movementVectorY.Y, this.PositionX.Z);
                    this.PositionZ = new Point3D(this.PositionZ.X, this.PositionZ.Y + movementVectorY.Y, this.PositionZ.Z);
                    this.PositionCenter = new Point3D(this.PositionCenter.X, this.PositionCenter.Y + movementVectorY.Y, this.PositionCenter.Z);
                    this.updateX = true;
                    this.updateZ = true;

                    break;

                case "Z":
                    var movementVectorZ = this.PositionZ - this.positionZOld;
                    this.updateX = false;
                    this.updateY = false;
                    this.PositionX = new Point3D(this.PositionX.X, this.PositionX.Y, this.PositionX.Z + movementVectorZ.Z);
                    this.PositionY = new Point3D(this.PositionY.X, this.PositionY.Y, this.PositionY.Z + movementVectorZ.Z);
                    this.PositionCenter = new Point3D(this.PositionCenter.X, this.PositionCenter.Y, this.PositionCenter.Z + movementVectorZ.Z);
                    this.updateX = true;
                    this.updateY = true;

                    break;

                // Places the X handle half the new length beyond the centre, so a length of 4 with
                // centre X of 0 puts it at X = 2. The Y and Z handles and the centre stay put.
                case "Length":
                    this.updateX = false;
                    var numberX = this.PositionCenter.X + this.Length / 2d;
                    this.PositionX = new Point3D(numberX, this.PositionX.Y, this.PositionX.Z);
                    this.updateX = true;
                    break;

                case "Width":
                    this.updateY = false;
                    var numberY = this.PositionCenter.Y + this.Width / 2d;
                    this.PositionY = new Point3D(this.PositionY.X, numberY, this.PositionY.Z);
                    this.updateY = true;
                    break;

                case "Height":
                    this.updateZ = false;
                    var numberZ = this.PositionCenter.Z + this.Height / 2d;
                    this.PositionZ = new Point3D(this.PositionZ.X, this.PositionZ.Y, numberZ);
                    this.updateZ = true;
                    break;

                default:
                    break;
            }

            // Every path, including the no-op default case, ends in a recomputed Result.
            this.CalculateVolume();
        }
    }
}
