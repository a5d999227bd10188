using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Win32;
using Interfaces = Zenlelio.Micro.Interfaces;
using Micro = Zenlelio.Micro;
using Zenlelio.Micro;

namespace CyriTix.Primitives
{
    #region Image3d

    /// <summary>
    /// A three dimensional image with any data type and border modes.
    /// </summary>
    public partial class Image3d : Interfaces.IImage3dUnsafe, Interfaces.ISupportsUnsafeAccess, IDisposable
    {
        #region Fields

        private string name;
        private Image3dData data = new Image3dData();
        private List<Image2d> slices;
        private GlobalUnmanagedMemory dataLinesBlockMemory;
        private IntPtr dataLinesBlock;
        private PixelType pixelTypeOrg;
        private int pixelPlane;
        private bool isSliceAllocationValid;
        private bool isDataLinesBlockValid;
        private bool isDisposed;
        private static readonly Micro.Diagnostics.ILog2 log = Micro.Diagnostics.Log4NetWrapper.GetLogger(typeof(Image3d));

        /// <summary>
        /// If <b>true</b> a <b>InvalidOperationException</b> is thrown, when the begin/EndDataAccess
        /// are called with inconstistency.
        /// </summary>
        public static bool ThrowOnAccessInconsistency { get; set; }

        #endregion

        #region Indexer

        /// <summary>
        /// Gets the <see cref="Image2d"/> at the specified index.
        /// </summary>
        /// <value></value>
        public Image2d this[int index]
        {
            get
            {
                // The index counts from the first non-border slice. Negative values reach the
                // front border slices, and anything out of range returns null instead of throwing.
                // With Border.Front = 2, index -2 maps to slices[0] and index 0 maps to slices[2].
                int i = data.border.Front + index;
                if (i < 0 || i >= slices.Count)
                    return null;
                return slices[i];
            }
        }

        #endregion

        #region ToString

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return GetType() + " " + Data;
        }

        #endregion // ToString

        #region Properties

        /// <summary>
        /// Gets the name of this <see cref="Image3d"/> object.
        /// </summary>
        /// <value></value>
        public string Name { get { return name; } }

        /// <summary>
        /// Gets the name of this <see cref="Image3d"/> object.
        /// </summary>
        string Interfaces.IImage3dUnsafe.Name { get { return name; } set { name = value; } }

        /// <summary>
        /// Gets the image data.
        /// </summary>
        /// <value></value>
        public Image3dData Data { get { return data; } }

        /// <summary>
        /// Gets or sets the pixel type.
        /// </summary>
        /// <value>The pixel type.</value>
        public PixelType PixelTypeOrg { get { return pixelTypeOrg; } set { pixelTypeOrg = value; } }

        /// <summary>
        /// Gets or sets the pixel plane.
        /// </summary>
        /// <value>The pixel plane.</value>
        public int PixelPlane { get { return pixelPlane; } set { pixelPlane = value; } }

        /// <summary>
        /// Gets the pixel type.
        /// </summary>
        public PixelType PixelType { get { return data.PixelType; } }

        /// <summary>
        /// Gets the width.
        /// </summary>
        /// <value></value>
        public int Width { get { return data.width; } }

        /// <summary>
        /// Gets the height.
        /// </summary>
        /// <value></value>
        public int Height { get { return data.height; } }

        /// <summary>
        /// Gets the number of Depth slices.
        /// </summary>
        public int Depth { get { return data.depth; } }

        /// <summary>
        /// Gets the totalWidth width including border.
        /// </summary>
        /// <value></value>
        public int TotalWidth { get { return data.TotalWidth; } }

        /// <summary>
        /// Gets the totalWidth height including border.
        /// </summary>
        /// <value></value>
        public int TotalHeight { get { return data.TotalHeight; } }

        /// <summary>
        /// Gets the totalWidth number of Depth slices including border.
        /// </summary>
        public int TotalDepth { get { return data.TotalDepth; } }

        /// <summary>
        /// Gets or sets the left in original coordinates
        /// </summary>
        public int LeftOrg { get { return data.leftOrg; } set { data.leftOrg = value; } }
        /// <summary>
        /// Gets or sets the top in original coordinates
        /// </summary>
        public int TopOrg { get { return data.topOrg; } set { data.topOrg = value; } }
        public int FrontOrg { get { return data.frontOrg; } set { data.frontOrg = value; } }

        public int WidthOrg { get { return data.widthOrg; } set { data.widthOrg = value; } }
        public int HeightOrg { get { return data.heightOrg; } set { data.heightOrg = value; } }
        public int DepthOrg { get { return data.depthOrg; } set { data.depthOrg = value; } }

        /// <summary>
        /// Checks the left border.
        /// </summary>
        public bool LeftValid { get { return data.LeftValid; } }
        public bool TopValid { get { return data.TopValid; } }
        public bool FrontValid { get { return data.FrontValid; } }
        public bool RightValid { get { return data.RightValid; } }
        public bool BottomValid { get { return data.BottomValid; } }
        public bool BackValid { get { return data.BackValid; } }

        /// <summary>
        /// The border sizes to each side of the image.
        /// </summary>
        public Image3dBorder Border { get { return data.border; } }

        /// <summary>
        /// Gets the number of pending data accesses.
        /// </summary>
        public int AccessCounter { get { return accessCounter; } }

        /// <summary>
        /// Gets the slices including the border slices.
        /// </summary>
        public IEnumerable<Image2d> Slices { get { return slices; } }

        #endregion // Properties

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Image3d"/> class.
        /// </summary>
        public Image3d(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Image3d"/> class.
        /// </summary>
        public Image3d()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Image3d"/> class.
        /// </summary>
        public Image3d(object initPixel)
        {
            this.initPixel = initPixel;
        }

        public Image3d(int width, int height, int depth, PixelType pixelType, Image3dBorder border, object initPixel = null)
        {
            this.initPixel = initPixel;
            Initialize(width, height, depth, pixelType, border);
        }

        #endregion

        #region Finalizer

        /// <summary>
        /// Finalizes this instance.
        /// </summary>
        ~Image3d()
        {
            Dispose(false);
        }

        #endregion

        #region ShallowPartialClone

        /// <summary>
        /// Returns a new instance of <see cref="Image3d"/> which is a shallow copy of the current
        /// instance from the given range in the z-dimension.
        /// This means the headers are new and do not share anything,
        /// but the image data is shared.
        /// the image data are not copied.
        /// </summary>
        /// <param name="front">
        /// The first slice to copy. The given index can be less than 0 to copy the border slices.
        /// </param>
        /// <param name="depth">
        /// Numbers of slices to copy. The given number can be bigger to copy the border slices.
        /// </param>
        /// <returns>A shallow copy of this instance.</returns>
        /// <remarks>
        /// The function returns a new instance of <see cref="Image3d"/> which is a shallow copy of the current
        /// instance from the given range in the z-dimension.
        /// The new instance will share all resources with the passed one. Some details:
        /// <ul>
        /// <li>The headers are new and will not be shared.</li>
        /// <li>The image data will be shared</li>
        /// </ul>
        /// </remarks>
        public Image3d ShallowPartialClone(int front, int depth)
        {
            Image3d newImage = new Image3d(Width, Height, depth, PixelType, Border);

            // The range is taken straight from this image's slice list, which begins with its own
            // front border slices. Front is turned into a list index, moves back by the new
            // border's front and stops at 0.
            // Depth grows by the new border's total depth and is capped at slices.Count. For
            // example, front 5, depth 3 and a border of 2 front and 2 back give slices 5 through
            // 11.
            front = Math.Max(0, front + data.border.Front - newImage.Border.Front);
            depth = Math.Min(slices.Count, depth + newImage.Border.TotalDepth);

            List<Image2d> newSlices = new List<Image2d>();

            for (int i = front; i < front + depth; i++)
            {
                // Slices are shared, not copied. SetDataSlices begins access on each one again, so
                // every image holding a slice keeps one access on it.
                newSlices.Add(slices[i]);
            }

            // SetDataSlices reads TotalDepth entries from this list to build the new image's
            // pointer table.
            newImage.SetDataSlices(newSlices);

            return newImage;
        }

        #endregion

        #region CreateProxy

        /// <summary>
        /// Creates the proxy in case of exceptions all already locked images are unlocked
        /// </summary>
        /// <param name="imageSubBlocks">The image accessor.</param>
        /// <param name="dim3rd">The dim3rd.</param>
        /// <returns></returns>
        public static Image3d CreateProxy(ImageSubBlockCollection imageSubBlocks, ImageDimension dim3rd)
        {
            // More than three dimensions cannot be mapped onto x, y and one third dimension, so
            // the result is null and nothing is thrown.
            if (imageSubBlocks.Bounds.Dimensionality > 3)
                return null;
            try
            {
                int width = imageSubBlocks.Bounds.SizeX;
                int height = imageSubBlocks.Bounds.SizeY;
                int depth = imageSubBlocks.Bounds.GetSize(dim3rd);

                Image3d image = new Image3d(width, height, depth, imageSubBlocks.PixelType, Image3dBorder.Empty);

                List<ImageSubBlock> list = new List<ImageSubBlock>();
                foreach (var item in imageSubBlocks)
                {
                    list.Add(item);
                }
                ImageSubBlock[] sorted = list.ToArray();
                // Sorting by start along dim3rd puts the sub-block at each z position at the
                // matching slice index. The loop below takes the first depth blocks in that order,
                // so it needs at least depth sub-blocks.
                Array.Sort(sorted, (x, y) => x.Bounds.GetStart(dim3rd) - y.Bounds.GetStart(dim3rd));
                List<Image2d> slices = new List<Image2d>();
                for (int i = 0; i < depth; i++)
                {
                    slices.Add(Image2d.CreateProxy(sorted[i]));
                }
                image.SetDataSlices(slices);
                return image;
            }
            catch
            {
                // PreventSwapOut is cleared on every sub-block in the collection, including ones
                // the loop never reached. The original exception is then rethrown unchanged.
                foreach (ImageSubBlock item in imageSubBlocks)
                {
                    item.Data.PreventSwapOut = false;
                }
                throw;
            }
        }

        #endregion CreateProxy

        #region InflateSize

        /// <summary>
        /// Changes the image size by adding the specified bounds.
        /// The delta border are substracted from the current border, whereas the current
        /// image is not modified. 
        /// </summary>
        /// <param name="deltaBorder">The amount that the inflate operation will change.</param>
        public void InflateSize(Image3dBorder deltaBorder)
        {
            lock (syncObject)
            {
                // Slices must exist at the old size before the sizes change. Allocating afterwards
                // would create them at the new size, and the per-slice InflateSize would then
                // apply the delta a second time.
                AllocateSlices();
                // The interior grows and the border shrinks by the same delta. If Deflate reduces
                // each side by the delta, width 100 with 4-pixel side borders and a delta of 2 per
                // side becomes width 104 with 2-pixel borders, and TotalWidth stays 108.
                data.width += deltaBorder.TotalWidth;
                data.height += deltaBorder.TotalHeight;
                data.depth += deltaBorder.TotalDepth;
                data.border.Deflate(deltaBorder);
                Image2dBorder sliceBorder = deltaBorder.BorderSlice;
                // The bounds use the updated border and depth, so the loop still visits every
                // stored slice through the indexer.
                for (int i = -data.border.Front; i < data.depth + data.border.Back; i++)
                {
                    this[i].InflateSize(sliceBorder);
                }
                // data.dataSlices is offset by border.Front, so the pointer table must be rebuilt
                // after any border change.
                InvalidateDataSlices();
            }
        }

        #endregion

        #region DeflateSize

        /// <summary>
        /// Changes the image size by substraction the specified bounds.
        /// The added bounds from the border, whereas the current image is not modified. 
        /// </summary>
        /// <param name="deltaBorder">The amount that the deflate operation will change.</param>
        public void DeflateSize(Image3dBorder deltaBorder)
        {
            lock (syncObject)
            {
                // As in InflateSize, allocation has to happen at the old size before the fields
                // change.
                AllocateSlices();
                data.width -= deltaBorder.TotalWidth;
                data.height -= deltaBorder.TotalHeight;
                data.depth -= deltaBorder.TotalDepth;
                data.border.Inflate(deltaBorder);
                Image2dBorder sliceBorder = deltaBorder.BorderSlice;
                for (int i = -data.border.Front; i < data.depth + data.border.Back; i++)
                {
                    this[i].DeflateSize(sliceBorder);
                }
                InvalidateDataSlices();
            }
        }

        #endregion

        #region BeginAccess

        /// <summary>
        /// Must be called before the image data is accessed. Call it in pair with EndDataAccess().
        /// It benifits from locking and ensures, that the image data are allocated and cann't be reallocated as long
        /// the data are accessed. In addition, the <see cref="DataLines"/> block stays valid for
        /// accessing too. This calls can be nested.
        /// </summary>
        /// <exclude/>
        public void BeginAccess()
        {
            lock (syncObject)
            {
                // The counter is raised before the table is built, so nested calls each add one
                // and must each be matched by EndAccess.
                accessCounter++;
                EnsureDataSlices();
                // This only pins the table when it is not already pinned, so nested calls pin it
                // once.
                LockDataLinesBlock();
            }
        }

        #endregion

        #region EndAccess

        /// <summary>
        /// Must be called when data access was finished. Call it in pair with BeginDataAccess()
        /// </summary>
        public void EndAccess()
        {
            lock (syncObject)
            {
                accessCounter--;
                // A negative count is only logged; EndAccess never throws.
                if (accessCounter < 0)
                    log.DebugFormat("EndAccess: RefCounter is {0} - expected 0", accessCounter);
                UnlockDataLinesBlock();
            }
        }

        #endregion

        #region InvalidateDataBuffer

        private void InvalidateDataBuffer()
        {
            lock (syncObject)
            {
                isSliceAllocationValid = false;  //image2d will check inside allocations if the sizes match...
                // Discarding the allocation also makes the pointer table stale, because the table
                // holds pointers into the slices that will be replaced.
                InvalidateDataSlices();
            }
        }

        #endregion

        #region InvalidateDataSlices

        private void InvalidateDataSlices()
        {
            lock (syncObject)
            {
                isDataLinesBlockValid = false;
            }
        }

        #endregion

        #region EnsureDataSlices

        /// <summary>
        /// Callers hold syncObject. The table holds TotalDepth pointers, one per slice's data
        /// lines, including border slices.
        /// </summary>
        private unsafe void EnsureDataSlices()
        {
            AllocateSlices();
            if (!isDataLinesBlockValid)
            {
                /// Creates a block of pointers to the data of each <see cref="Image2d"/> slice.
                /// The pointer points allways to the border pixel.
                /// touch all slices to ensure the counters are set for ready
                isDataLinesBlockValid = true;
                int lenghOfPointer = IntPtr.Size;
                // The old block must be unpinned first, because LockDataLinesBlock pins only while
                // dataLinesBlock is zero and would otherwise keep the old pointer.
                UnlockDataLinesBlock();
                if (dataLinesBlockMemory != null)
                    dataLinesBlockMemory.Dispose();
                // Example: TotalDepth 12 with 8-byte pointers gives a 96-byte table. ByteLength
                // reports this table size, not the pixel data size.
                dataLinesBlockMemory = new GlobalUnmanagedMemory((long)TotalDepth * lenghOfPointer);
                LockDataLinesBlock();
                // Ending and then beginning access on each slice leaves every slice's access count
                // where it was.
                EndSliceAccess(slices);
                BeginSliceAccess(slices);
                byte*** dataLines = (byte***)dataLinesBlock;
                for (int i = 0; i < TotalDepth; i++)
                {
                    Image2d slice = slices[i];
                    dataLines[i] = (byte**)slice.GetDataLines();
                }
                // Index 0 of the published pointer is the first interior slice. With Front = 2 and
                // 8-byte pointers, it lies 16 bytes past the table start.
                data.dataSlices = new IntPtr(dataLinesBlock.ToInt64() + data.border.Front * lenghOfPointer);
            }
        }
        #endregion;

        #region AllocateSlices

        private void AllocateSlices()
        {
            // When the allocation is marked invalid, all existing slices and their content are
            // discarded. TotalDepth new slices are then created from the current width, height,
            // pixel type, border and init pixel.
            if (!isSliceAllocationValid)
            {
                isSliceAllocationValid = true;
                if (slices == null)
                {
                    // This is a capacity hint only; the list is filled below.
                    slices = new List<Image2d>(data.TotalDepth);
                }
                if (slices.Any())
                {
                    // Ending access before disposing balances the BeginSliceAccess call made when
                    // these slices were created.
                    EndSliceAccess(slices);
                    slices.DisposeAll();
                    slices.Clear();
                }
                for (int i = 0; i < data.TotalDepth; i++)
                {
                    Image2d slice = new Image2d(data.width, data.height, data.PixelType, Border.BorderSlice, initPixel);
                    // Only the x and y origin values carry over to the 2d slices; FrontOrg and
                    // DepthOrg have no per-slice counterpart.
                    slice.LeftOrg = LeftOrg;
                    slice.TopOrg = TopOrg;
                    slice.WidthOrg = WidthOrg;
                    slice.HeightOrg = HeightOrg;

                    slices.Add(slice);
                }
                // Each slice keeps one access held by this image until it is reallocated, replaced
                // or disposed.
                BeginSliceAccess(slices);  // ensure the slices are not deallocated/swapped out  
            }
        }
        #endregion;

        #region GetDataSlices

        /// <summary>
        /// Gets the pointer to the data slices array. Use this function if you need the pointer to pass it to memory functions.
        /// Use the <see cref="DataLines"/> property to access the image as two dimensional array.
        /// The data slices are garanteed to be read and written as long they are locked with
        /// <see cref="BeginAccess"/> and <see cref="EndAccess"/>.  
        /// The property is always slow, because the pointers are evaluated every time
        /// before the pointer is returned.
        /// </summary>
        /// <returns></returns>
        public IntPtr GetDataSlices()
        {
            lock (syncObject)
            {
                // Access outside BeginAccess/EndAccess is only logged unless
                // ThrowOnAccessInconsistency is set. The pointer is still returned, but the table
                // may be rebuilt later.
                if (accessCounter < 1)
                {
                    log.DebugFormat("GetDataSlices: AccessCounter is {0}, expected to be > 0", this.accessCounter);
                    if (ThrowOnAccessInconsistency)
                        throw new InvalidOperationException("BeginAccess was not called");
                }
                EnsureDataSlices();
                return data.dataSlices;
            }
        }
        #endregion

        #region Initialize

        public void Initialize(int width, int height, int depth, PixelType pixelType, Image3dBorder border)
        {
            Initialize(new Int32Box(0, 0, 0, width, height, depth), pixelType, border);
        }

        private void Initialize(Int32Box sourceBox, PixelType pixelType, Image3dBorder border)
        {
            // Slices are reallocated only when a total extent or the pixel type changes. The same
            // totals with a different border split keep the existing slices and only reinitialize
            // each slice's 2d border. A new image has all totals at 0, so any nonzero size
            // reallocates.
            if (TotalWidth != sourceBox.Width + border.TotalWidth
                || TotalHeight != sourceBox.Height + border.TotalHeight
                || TotalDepth != sourceBox.Depth + border.TotalDepth
                || PixelType != pixelType)
            {
                InvalidateDataBuffer();
            }
            else if (data.border != border && isSliceAllocationValid)
            {
                for (int i = 0; i < data.TotalDepth; i++)
                {
                    slices[i].Initialize(sourceBox.Width, sourceBox.Height, PixelType, border.BorderSlice);
                }
            }

            // These fields must be written after the comparison above, which reads the old totals.
            data.width = sourceBox.Width;
            data.height = sourceBox.Height;
            data.depth = sourceBox.Depth;
            data.PixelType = pixelType;
            data.pixelType = (int)pixelType;
            data.border = border;
            InvalidateDataSlices();

            LeftOrg = sourceBox.X;
            TopOrg = sourceBox.Y;
            FrontOrg = sourceBox.Z;
            pixelTypeOrg = pixelType;
            pixelPlane = -1;
        }
        #endregion

        #region InitializeFrom

        /// <summary>
        /// Initializes the layout (size and pixel type, no voxels) from the given image.
        /// </summary>
        public void InitializeFrom(Image3d image)
        {
            this.InitializeFrom(image, Image3dInitializeModes.Extent);
        }

        public void InitializeFrom(Image3d image, Image3dInitializeModes modes)
        {
            InitializeFrom(image, modes, image.PixelType);
        }

        /// <summary>
        /// Initializes the from.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="modes">The modes.</param>
        /// <param name="pixelType">Type of the pixel.</param>
        public void InitializeFrom(Image3d image, Image3dInitializeModes modes, PixelType pixelType)
        {
            // With CopyBorders, totals are compared with the source's totals. Otherwise this image
            // gets an empty border, so its totals are compared with the source's interior size.
            if ((modes & Image3dInitializeModes.CopyBorders) != 0)
            {
                if (TotalWidth != image.TotalWidth || TotalHeight != image.TotalHeight || TotalDepth != image.TotalDepth)
                {
                    InvalidateDataBuffer();
                }
                data.border = image.Border;
            }
            else
            {
                if (TotalWidth != image.Width || TotalHeight != image.Height || TotalDepth != image.Depth)
                {
                    InvalidateDataBuffer();
                }
                // Only the border widths are dropped; the current border mode is kept.
                BorderMode borderMode = data.border.Mode;
                data.border = Image3dBorder.Empty;
                data.border.Mode = borderMode;
            }

            data.width = image.Width;
            data.height = image.Height;
            data.depth = image.Depth;
            LeftOrg = image.LeftOrg;
            TopOrg = image.TopOrg;
            FrontOrg = image.FrontOrg;
            WidthOrg = image.WidthOrg;
            HeightOrg = image.HeightOrg;
            DepthOrg = image.DepthOrg;

            // This check runs after the size checks and invalidates independently of them.
            if (data.PixelType != pixelType)
            {
                InvalidateDataBuffer();
                data.PixelType = pixelType;
            }

            pixelTypeOrg = image.PixelType;
            pixelPlane = -1;

            // Allocating here, with the final geometry, ensures the copy below has slices to write
            // into.
            AllocateSlices();
            InvalidateDataSlices();

            if ((modes & Image3dInitializeModes.CopyContent) != 0)
            {
                // Both images stay in access for the whole copy. Each slice also gets its own
                // access around Copy2d.
                BeginAccess();
                image.BeginAccess();

                if ((modes & Image3dInitializeModes.CopyBorders) != 0)
                    CopyPixelsWithBordersFrom(image);
                else
                {
                    // Only interior slices are copied; in this mode the border is empty anyway.
                    for (int currentSlice = 0; currentSlice < data.depth; currentSlice++)
                    {
                        this[currentSlice].BeginAccess();
                        image[currentSlice].BeginAccess();
                        Micro.Processing.Primitives.Copy2d.Execute(image[currentSlice].Data, this[currentSlice].Data);
                        this[currentSlice].EndAccess();
                        image[currentSlice].EndAccess();
                    }
                }

                EndAccess();
                image.EndAccess();
            }
        }
        #endregion

        #region InitializeFrom

        public void InitializeFrom(ImageAccessor imageAccessor, Int32Box sourceBox, Image3dBorder border, Image3dInitializeModes modes, ImageDimension thirdDimension, PixelType pixelType)
        {
            // An empty source box means the whole accessor along x, y and thirdDimension.
            if (sourceBox.IsEmpty)
            {
                sourceBox = new Int32Box(0, 0, 0, imageAccessor.Bounds.SizeX, imageAccessor.Bounds.SizeY, imageAccessor.Bounds.GetSize(thirdDimension));
            }
            // The valid box is always the full accessor extent. The source box may reach outside
            // it, into border space.
            Int32Box validBox = new Int32Box(0, 0, 0, imageAccessor.Bounds.SizeX, imageAccessor.Bounds.SizeY, imageAccessor.Bounds.GetSize(thirdDimension));

            Initialize(sourceBox, pixelType, border);
            WidthOrg = validBox.Width;
            HeightOrg = validBox.Height;
            DepthOrg = validBox.Depth;
            PixelTypeOrg = imageAccessor.PixelType;

            // Sizes and origin values are already stored when an empty image returns here without
            // copying.
            if (Width == 0 || Height == 0 || Depth == 0)
                return;
            if ((modes & Image3dInitializeModes.CopyContent) != 0)
            {
                Image3dBorder borderOrg;
                if (!border.IsEmpty)
                {
                    // First adjust the border so as not to exceed the image
                    borderOrg = border;
                    border = Micro.Processing.Primitives.FillBorders.StripBorder(border, sourceBox, validBox);
                    data.border = Micro.Processing.Primitives.FillBorders.GetModifiedBorder(border, sourceBox, validBox, true);
                    // The buffer is reallocated only when the border that is actually stored
                    // differs from the requested one.
                    if (data.border != borderOrg)
                    {
                        InvalidateDataBuffer();
                        InvalidateDataSlices();
                    }

                    // The source range is widened in z to cover the border slices. For example, Z
                    // 10 and depth 5 with 2 front and 2 back border slices become Z 8 and depth 9.
                    sourceBox = new Int32Box(sourceBox.X,
                                                sourceBox.Y,
                                                sourceBox.Z - data.border.front,
                                                sourceBox.Width,
                                                sourceBox.Height,
                                                sourceBox.Depth + data.border.TotalDepth);
                }
                // [validFrom, validRight) is the z range that exists in both the source and the
                // accessor.
                int validFrom = Math.Max(validBox.Z, sourceBox.Z);
                int validRight = Math.Min(sourceBox.Z + sourceBox.Depth, validBox.Z + validBox.Depth);
                Int32Box destinationBox = new Int32Box(0, 0, 0, sourceBox.Width, sourceBox.Height, sourceBox.Depth);
                ImageAccessorCollection sp = imageAccessor.Split2d();
                // If Split2d returns null, nothing is copied, but the initialization above stays
                // in effect.
                if (sp == null)
                    return;
                // Initialize or the border change above may have invalidated the slices, so they
                // are allocated again here.
                AllocateSlices();
                // Clamping keeps both bounds inside the split result. With 20 split slices and a
                // source range of -2 to 7, the result is validFrom 0 and validRight 7.
                validFrom = Math.Min(validFrom, sp.Count - 1);
                validRight = Math.Min(validRight, sp.Count);
                validFrom = Math.Max(0, validFrom);
                validRight = Math.Max(0, validRight);
                for (int z = 0; z < destinationBox.Depth; z++)
                {
                    // destinationBox.Z is always 0 here, so slice equals z.
                    int slice = z + destinationBox.Z;
                    int source = z + sourceBox.Z;
                    if (source >= validFrom && source < validRight)
                    {
                        // The 3d modes are converted to Image2dInitializeModes by numeric value,
                        // so the flags in both enums must share values.
                        slices[slice].InitializeFrom(sp[source],
                                        sourceBox.BoxSlice,
                                        border.BorderSlice,
                                        (Image2dInitializeModes)modes,
                                        pixelType);
                    }
                    else
                    {
                        // A z position outside the accessor is set up from the first valid slice,
                        // with ExtentWithBorder, instead of copying source content.
                        slices[slice].InitializeFrom(sp[validFrom],
                                        sourceBox.BoxSlice,
                                        border.BorderSlice,
                                        Image2dInitializeModes.ExtentWithBorder,
                                        pixelType);
                    }
                }
                if (!border.IsEmpty)
                    InternalFillBorders(border, sourceBox, validBox);
            }
        }

        protected void InternalFillBorders(Image3dBorder borderOrg, Int32Box copiedBox, Int32Box validBox)
        {
            if (!data.border.IsEmpty)
            {
                // upper and lower count the slices that fall before and after the valid range,
                // capped at TotalDepth - 1. For example, a copied Z of -2 against a valid Z of 0
                // gives upper = 2.
                int upper = Math.Min(TotalDepth - 1, validBox.Z - copiedBox.Z);
                int lower = Math.Min(TotalDepth - 1, copiedBox.Z + copiedBox.Depth - (validBox.Z + validBox.Depth));

                if (upper > 0 || lower > 0)
                {
                    BeginAccess();
                    Micro.Processing.Primitives.FillBorders.Execute(data, copiedBox, validBox, true);
                    EndAccess();
                    if (data.border != borderOrg)
                    {
                        // When the stored border is larger than the requested one, the extra
                        // slices are removed from both ends and the requested border is restored.
                        // Each removed slice gets EndAccess first, which balances the access it
                        // got at allocation.
                        int deltaBack = data.border.front - borderOrg.front;
                        int deltaFront = data.border.back - borderOrg.back;
                        int cnt = 0;
                        for (int i = slices.Count - deltaFront; cnt < deltaFront; cnt++, i++)
                        {
                            slices[i].EndAccess();
                            slices[i].Dispose();
                        }
                        slices.RemoveRange(slices.Count - deltaFront, deltaFront);
                        for (int i = 0; i < deltaBack; i++)
                        {
                            slices[i].EndAccess();
                            slices[i].Dispose();
                        }
                        slices.RemoveRange(0, deltaBack);
                        data.border = borderOrg;
                        InvalidateDataSlices();
                    }
                }
            }
        }
        #endregion

        #region CopyPixelsTo

        /// <summary>
        /// Copies the pixels to the specified <see cref="ImageAccessor"/>.
        /// </summary>
        /// <param name="imageAccessor"></param>
        /// <param name="destinationBox">Describes the copied area. If the box is empty, the whole image is taken.</param>
        public void CopyPixelsTo(ImageAccessor imageAccessor, Int32Box destinationBox)
        {
            lock (syncObject)
            {
                // Without slices, nothing is copied and no exception is thrown.
                if (slices == null)
                    return;
                if (destinationBox.IsEmpty)
                    destinationBox = new Int32Box(0, 0, 0, Width, Height, Depth);
                var accessor = imageAccessor.Split2d();
                // Copying starts at interior slice 0, so front border slices are never copied.
                // Destination slices start at destinationBox.Z.
                for (int currentSrc = 0, currentDest = destinationBox.Z; currentSrc < Math.Min(destinationBox.Depth, slices.Count); currentSrc++, currentDest++)
                {
                    this[currentSrc].CopyPixelsTo(accessor[currentDest], destinationBox.BoxSlice);
                }
            }
        }

        #endregion

        #region Implements IDisposable

        /// <summary>
        /// Releases all resources
        /// </summary>
        public void Dispose()
        {
            // The isDisposed check makes repeated Dispose calls do nothing.
            if (!isDisposed)
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Releases all resources
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                lock (syncObject)
                {
                    // Slices are released before the access counter is checked.
                    if (slices != null)
                    {
                        EndSliceAccess(slices);
                        slices.DisposeAll();
                        slices.Clear();
                    }
                    if (accessCounter > 0)
                    {
                        log.DebugFormat("Dispose: RefCount = {0}", accessCounter);
                        if (disposing && ThrowOnAccessInconsistency)
                            throw new InvalidOperationException("Begin/EndAccess not in sync");
                        while (accessCounter > 0)
                        {
                            EndAccess();
                        }
                    }
                    // The pointer table is unpinned before its memory is freed.
                    if (dataLinesBlockMemory != null)
                    {
                        UnlockDataLinesBlock();
                        dataLinesBlockMemory.Dispose();
                    }
                }
                isDisposed = true;
            }

            if (disposing)
            {
                GC.SuppressFinalize(this);
            }
        }

        #endregion

        /// <summary>
        /// Clears the image with the specified val..
        /// </summary>
        /// <param name="val"></param>
        public void Clear(int val)
        {
            lock (syncObject)
            {
                // Clear on an image without valid slices allocates them first. Every slice, border
                // slices included, is then filled.
                if (slices == null || !isSliceAllocationValid)
                    AllocateSlices();
                if (slices == null)
                    return;
                for (int i = 0; i < slices.Count; i++)
                    slices[i].Clear(val);
            }
        }

        /// <summary>
        /// Clears the image with the specified val..
        /// </summary>
        /// <param name="val"></param>
        public void Clear(float val)
        {
            lock (syncObject)
            {
                if (slices == null || !isSliceAllocationValid)
                    AllocateSlices();
                if (slices == null)
                    return;
                for (int i = 0; i < slices.Count; i++)
                    slices[i].Clear(val);
            }
        }

        /// <summary>
        /// Clears the image with the specified pixel value.
        /// </summary>
        /// <param name="pixel"></param>
        public void Clear(object pixel)
        {
            lock (syncObject)
            {
                if (slices == null || !isSliceAllocationValid)
                    AllocateSlices();
                if (slices == null)
                    return;
                for (int i = 0; i < slices.Count; i++)
                    slices[i].Clear(pixel);
            }
        }

        /// <summary>
        /// Clears the image with the specified pixel value.
        /// </summary>
        public void Clear()
        {
            // This fills with the pixel passed at construction.
            Clear(initPixel);
        }

        #region Get-/SetValue

        #region -- Implementation --

        public int GetValueInt(int x, int y, int z)
        {
            // The cast drops the fractional part toward zero: 2.7 becomes 2 and -2.7 becomes -2.
            return (int)GetValueDouble(x, y, z);
        }

        public void SetValue(int x, int y, int z, int value)
        {
            SetValue(x, y, z, (double)value);
        }

        #endregion

        #endregion

        #region GetArray

        public int[, ,] GetArrayInt()
        {
            // Arrays are indexed [z, y, x] and cover only the interior, without borders.
            int[, ,] target = new int[Depth, Height, Width];
            GetArray(target);
            return target;
        }

        public byte[, ,] GetArrayByte()
        {
            byte[, ,] target = new byte[Depth, Height, Width];
            GetArray(target);
            return target;
        }

        public ushort[, ,] GetArrayUShort()
        {
            ushort[, ,] target = new ushort[Depth, Height, Width];
            GetArray(target);
            return target;
        }

        public float[, ,] GetArrayFloat()
        {
            float[, ,] target = new float[Depth, Height, Width];
            GetArray(target);
            return target;
        }

        #endregion // GetArray

        /// <summary>
        /// Copies the interior values to the array, indexed [z, y, x], converting each pixel's
        /// first value to the element type.
        /// </summary>
        public void GetArray<T>(T[, ,] target)
        {
            BeginAccess();
            try
            {
                for (int z = 0; z < Depth; z++)
                    for (int y = 0; y < Height; y++)
                        for (int x = 0; x < Width; x++)
                            target[z, y, x] = (T)Convert.ChangeType(GetValueDouble(x, y, z), typeof(T));
            }
            finally
            {
                EndAccess();
            }
        }

        /// <summary>
        /// Gets the first value of the pixel at x, y in slice z (negative and past-the-end
        /// coordinates reach into the border).
        /// </summary>
        public unsafe double GetValueDouble(int x, int y, int z)
        {
            Image2d slice = this[z];
            slice.BeginAccess();
            try
            {
                byte* pixel = GetPixelAddress(slice.Data, x, y);
                switch (PixelType.GetComponentPixelType())
                {
                    case PixelType.Gray8:
                        return *pixel;
                    case PixelType.Gray16:
                        return *(ushort*)pixel;
                    default:
                        return *(float*)pixel;
                }
            }
            finally
            {
                slice.EndAccess();
            }
        }

        /// <summary>
        /// Sets every component of the pixel at x, y in slice z to the value (the real part for
        /// complex types; the imaginary part becomes 0).
        /// </summary>
        public unsafe void SetValue(int x, int y, int z, double value)
        {
            Image2d slice = this[z];
            slice.BeginAccess();
            try
            {
                byte* pixel = GetPixelAddress(slice.Data, x, y);
                PixelType componentType = PixelType.GetComponentPixelType();
                int count = PixelHelper.GetBytesPerPixel(PixelType) / PixelHelper.GetBytesPerPixel(componentType);
                bool complex = PixelType == PixelType.Gray64ComplexFloat || PixelType == PixelType.Bgr192ComplexFloat;
                for (int i = 0; i < count; i++)
                {
                    double v = complex && (i % 2) == 1 ? 0.0 : value;
                    switch (componentType)
                    {
                        case PixelType.Gray8:
                            pixel[i] = (byte)Math.Min(byte.MaxValue, Math.Max(0, Math.Round(v)));
                            break;
                        case PixelType.Gray16:
                            ((ushort*)pixel)[i] = (ushort)Math.Min(ushort.MaxValue, Math.Max(0, Math.Round(v)));
                            break;
                        default:
                            ((float*)pixel)[i] = (float)v;
                            break;
                    }
                }
            }
            finally
            {
                slice.EndAccess();
            }
        }

        private static unsafe byte* GetPixelAddress(Image2dData sliceData, int x, int y)
        {
            return ((byte**)sliceData.dataLines)[y] + x * sliceData.GetBytesPerPixel();
        }

        /// <summary>
        /// Copies every slice of the image, border slices and border pixels included, into this
        /// image of the same geometry; other pixel types get the interior converted.
        /// </summary>
        private void CopyPixelsWithBordersFrom(Image3d image)
        {
            for (int z = -data.border.Front; z < data.depth + data.border.Back; z++)
            {
                Image2d source = image[z];
                Image2d target = this[z];
                if (source == null || target == null)
                    continue;
                source.BeginAccess();
                target.BeginAccess();
                try
                {
                    if (source.PixelType == target.PixelType && source.BufferSize == target.BufferSize)
                        CopyPrimitives.Copy(source.GetDataBuffer(), target.GetDataBuffer(), target.BufferSize);
                    else
                        Micro.Processing.Primitives.Copy2d.Execute(source.Data, target.Data);
                }
                finally
                {
                    target.EndAccess();
                    source.EndAccess();
                }
            }
        }


        #region Helper

        #region BeginSliceAccess

        /// <summary>
        /// Begins the slice access for all slices.
        /// </summary>
        /// <param name="slices"></param>
        private void BeginSliceAccess(IEnumerable<Image2d> slices)
        {
            if (slices != null)
            {
                foreach (Image2d slice in slices)
                {
                    slice.BeginAccess();
                }
            }
        }
        #endregion;

        #region EndSliceAccess

        private void EndSliceAccess(IEnumerable<Image2d> slices)
        {
            if (slices != null)
            {
                foreach (Image2d slice in slices)
                {
                    slice.EndAccess();
                }
            }
        }
        #endregion;

        #region IsMemoryAllocated

        public bool IsMemoryAllocated
        {
            // This reports only the allocation flag, which SetDataSlices also sets.
            get { return isSliceAllocationValid; }
        }

        #endregion

        /// <summary>
        /// The image takes over externalSlices; its previous slices are ended and disposed. The
        /// list must hold at least TotalDepth entries. Unlike EnsureDataSlices, the new slices get
        /// one added access each without a prior EndAccess.
        /// </summary>
        protected unsafe void SetDataSlices(List<Image2d> externalSlices)
        {
            if (externalSlices == null)
            {
                // A null argument leaves an empty list and forces a fresh allocation on next use.
                slices = new List<Image2d>();
                InvalidateDataBuffer();
                return;
            }
            if (slices != null)
            {
                EndSliceAccess(slices);
                slices.DisposeAll();
            }

            this.slices = externalSlices;
            this.isSliceAllocationValid = true;
            // The pointer table is built immediately below, so it is marked valid up front.
            this.isDataLinesBlockValid = true;

            int lenghOfPointer = IntPtr.Size;
            UnlockDataLinesBlock();
            if (dataLinesBlockMemory != null)
                dataLinesBlockMemory.Dispose();
            dataLinesBlockMemory = new GlobalUnmanagedMemory((long)TotalDepth * lenghOfPointer);
            LockDataLinesBlock();
            BeginSliceAccess(this.slices);  // ensure the slices are not deallocated/swapped out  

            byte*** dataLines = (byte***)dataLinesBlock;
            for (int i = 0; i < TotalDepth; i++)
            {
                Image2d slice = this.slices[i];
                dataLines[i] = (byte**)slice.GetDataLines();
            }
            data.dataSlices = new IntPtr(dataLinesBlock.ToInt64() + data.border.Front * lenghOfPointer);
        }

        public UInt64 ByteLength
        {
            get
            {
                // This returns 0 until a pointer table exists. Otherwise it is TotalDepth times
                // the pointer size.
                if (dataLinesBlockMemory != null)
                    return dataLinesBlockMemory.ByteLength;
                else
                    return 0;
            }
        }

        public unsafe void AcquirePointer(ref byte* ptr)
        {
            BeginAccess();
            // The pointer is the table start, including the front border entries, not
            // data.dataSlices. Every call must be paired with ReleasePointer.
            ptr = (byte*)dataLinesBlock;
        }

        public void ReleasePointer()
        {
            EndAccess();
        }

        #region LockDataLinesBlock

        private unsafe void LockDataLinesBlock()
        {
            // Pinning happens only when table memory exists and is not yet pinned, so repeated
            // calls do not stack.
            if (dataLinesBlockMemory != null && this.dataLinesBlock == IntPtr.Zero)
            {
                byte* ptr = null;
                dataLinesBlockMemory.AcquirePointer(ref ptr);
                Interlocked.Increment(ref testRefCount);
                this.dataLinesBlock = new IntPtr(ptr);
            }
        }

        #endregion

        #region UnlockDataLinesBlock

        private void UnlockDataLinesBlock()
        {
            if (this.dataLinesBlockMemory != null && this.dataLinesBlock != IntPtr.Zero)
            {
                // A negative count is only logged.
                if (Interlocked.Decrement(ref testRefCount) < 0)
                    log.DebugFormat("UnlockDataLinesBlock:RefCount = {0}", testRefCount);
                dataLinesBlockMemory.ReleasePointer();
                this.dataLinesBlock = IntPtr.Zero;
            }
        }
        #endregion

        object syncObject = new object();

        /// <summary>
        /// Calls to this method are removed at compile time unless CHECKACCESS is defined.
        /// </summary>
        [Conditional("CHECKACCESS")]
        private void CheckAccess()
        {

        }
        int accessCounter = 0;
        private object initPixel = null;
        /// <summary>
        ///Count total locks in order to detecth wrong use  
        /// </summary>
        int testRefCount = 0;

        #endregion
    }

    #endregion // Image3d
}
