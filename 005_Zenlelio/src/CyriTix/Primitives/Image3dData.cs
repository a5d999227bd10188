using System;
using System.Windows;

namespace CyriTix.Primitives
{
    /// <summary>
    /// three dimentional image box : real image size and real border information
    /// </summary>
    public struct Image3dData
    {
        // Structure member SHOULD NOT be READ-ONLY

        /// <summary>
        /// real image width
        /// </summary>
        public int width;
        /// <summary>
        /// real image height
        /// </summary>
        public int height;
        /// <summary>
        /// real image depth
        /// </summary>
        public int depth;
        /// <summary>
        /// pixel type of image
        /// </summary>
        public int pixelType;
        /// <summary>
        /// pointer to first pixel; you should not kill this.. it's just pointer
        /// </summary>
        public IntPtr dataSlices;
        /// <summary>
        /// real border of edges
        /// </summary>
        public Image3dBorder border;

        #region ** original location [rgn] **
        /// <summary>
        /// for generic region,
        /// original location is minimum left non-background edge.
        /// </summary>
        public int leftOrg;
        /// <summary>
        /// for generic region,
        /// original location is minimum top non-background edge.
        /// </summary>
        public int topOrg;
        /// <summary>
        /// for generic region,
        /// original location is minimum front non-background slice.
        /// </summary>
        public int frontOrg;
        /// <summary>
        /// for generic region,
        /// original width is ( maximum right non-background edge  - minimum left non-background edge )
        /// </summary>
        public int widthOrg;
        /// <summary>
        /// for generic region,
        /// original height is ( maximum bottom non-background edge  - minimum top non-background edge )
        /// </summary>
        public int heightOrg;
        /// <summary>
        /// for generic region,
        /// original depth is ( maximum back non-background slice  - minimum front non-background slice )
        /// </summary>
        public int depthOrg;
        #endregion

        /// <summary>
        /// pixel type of image data
        /// </summary>
        public PixelType PixelType
        {
            // Holds sizes, pixel type and a pointer to pixel data that this struct does not own.
            // The Org fields place this piece inside a larger region.
            set { pixelType = (int)value; }
            get { return (PixelType)pixelType; }
        }
        /// <summary>
        /// real width of image data
        /// </summary>
        public int Width
        {
            set { width = value; }
            get { return width; }
        }
        /// <summary>
        /// real height of image data
        /// </summary>
        public int Height
        {
            set { height = value; }
            get { return height; }
        }
        /// <summary>
        /// real depth of image data
        /// </summary>
        public int Depth
        {
            set { depth = value; }
            get { return depth; }
        }

        #region ** check valid image edge or not **
        /// <summary>
        /// left edge is valid or not
        /// </summary>
        public bool LeftValid
        {
            // An edge counts as valid when the piece does not start at the region origin, that is,
            // when leftOrg is nonzero.
            get { return (leftOrg != 0) ? true : false; }
        }
        /// <summary>
        /// top edge is valie or not
        /// </summary>
        public bool TopValid
        {
            get { return (topOrg != 0) ? true : false; }
        }
        /// <summary>
        /// front edge is valid or not
        /// </summary>
        public bool FrontValid
        {
            get { return (frontOrg != 0) ? true : false; }
        }
        /// <summary>
        /// right edge is valid or not
        /// </summary>
        public bool RightValid
        {
            // Example: leftOrg 0, width 100 and widthOrg 100 give false, because the piece ends
            // exactly where the region ends. With width 50 the result is true.
            get { return (leftOrg + Width != widthOrg) ? true : false; }
        }
        /// <summary>
        /// bottom edge is valid or not
        /// </summary>
        public bool BottomValid
        {
            get { return (topOrg + Height != heightOrg) ? true : false; }
        }
        /// <summary>
        /// back edge is valid or not
        /// </summary>
        public bool BackValid
        {
            // Same rule on Z; depth and Depth refer to the same field.
            get { return (frontOrg + depth != depthOrg) ? true : false; }
        }
        #endregion

        /// <summary>
        /// Gets the data of one slice as 2d image data on the same buffer. Slice 0 is the first
        /// interior slice; negative indices and indices from Depth on reach into the front and
        /// back border slices.
        /// </summary>
        public unsafe Image2dData GetImage2dDataSlice(int slice)
        {
            return new Image2dData
            {
                width = this.width,
                height = this.height,
                pixelType = this.pixelType,
                dataLines = (IntPtr)((byte***)this.dataSlices)[slice],
                border = this.border.BorderSlice,
                leftOrg = this.leftOrg,
                topOrg = this.topOrg,
                widthOrg = this.widthOrg,
                heightOrg = this.heightOrg
            };
        }

        /// <summary>
        /// returns stride of image data
        /// </summary>
        /// <returns></returns>
        public int GetStride()
        {
            // Stride includes border columns. With width 100, left and right borders of 2 and 2
            // bytes per pixel, it is 104 * 2 = 208 bytes.
            return TotalWidth * GetBytesPerPixel();
        }
        /// <summary>
        /// returns to bytes-per-pixel of image data
        /// </summary>
        /// <returns></returns>
        public int GetBytesPerPixel()
        {
            return PixelHelper.GetBytesPerPixel(PixelType);
        }

        /// <summary>
        /// returns to bytes-per-line of image data
        /// </summary>
        /// <returns></returns>
        public int GetBytesPerLine()
        {
            // Unlike GetStride, border columns are excluded: the same example gives 200 bytes.
            return (PixelHelper.GetBytesPerPixel(PixelType) * width);
        }
        /// <summary>
        /// returns to bit-per-pixel of image data
        /// </summary>
        /// <returns></returns>
        public int GetBitsPerPixel()
        {
            return PixelHelper.GetBitsPerPixel(PixelType);
        }

        /// <summary>
        /// total width of image data including border
        /// </summary>
        public int TotalWidth
        {
            get
            {
                return width + border.TotalWidth;
            }
        }
        /// <summary>
        /// total height of image data including border
        /// </summary>
        public int TotalHeight
        {
            get
            {
                return height + border.TotalHeight;
            }
        }
        /// <summary>
        /// total depth of image data including border
        /// </summary>
        public int TotalDepth
        {
            get
            {
                return depth + border.TotalDepth;
            }
        }

        /// <summary>
        /// Everything is zero, including the border and the pointer. It is returned by value, so
        /// each caller gets its own copy.
        /// </summary>
        private static readonly Image3dData s_empty = new Image3dData();

        /// <summary>
        /// empty image data
        /// </summary>
        public static Image3dData Empty
        {
            get { return s_empty; }
        }
        /// <summary>
        /// check this empty or not
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                // Borders count toward the size: width 0 with left and right borders of 1 gives
                // TotalWidth 2, so the data is not empty.
                if (TotalWidth == 0 || TotalHeight == 0 || TotalDepth == 0)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// it returns string image data description
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Empty data prints "Empty" whatever its pixel type.
            if (IsEmpty)
            {
                return "Empty";
            }
            return String.Format("{0}*{1}*{2} ({3}) / border : {4}", width, height, depth, PixelType.ToString(), border.ToString());
        }
    }
}
