/*
 * Keeps a list of Region2d objects for one image and answers geometric queries on it: lookup by
 * ID, by point, by hole, and by overlap with another region. Lazily built caches are tied to a
 * modification counter that Reset bumps, so every change to the list must pass through Reset
 * before the caches are read again. These caches are an ID-to-region array, a per-pixel label
 * image or, when the larger image side exceeds 8000, per-row chord labels, a class image and the
 * overall bounding rectangle. IDs come from a running counter starting at 1, so 0 can stand for no
 * region. The collection can be dealt out round-robin into sub-collections and transformed as a
 * whole. It is written to and read from a binary file: a 64-byte header, a 28-byte bound record
 * per region, then a body of packed crack chains per region.
 */
namespace Zenlelio.Micro.Analyzing.Regions
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;
    using Zenlelio.Micro.Analyzing.Measurement;
    using CyriTix;
    using CyriTix.Primitives;

    /// <summary>
    ///     Represents a collection of regions.
    /// </summary>
    [DebuggerDisplay("{GetDebugText()}")]
    public class Regions2d : BindableObject, IDisposable
    {
        #region Fields
        /// <summary>
        /// Threshold on the larger image side above which overlap queries use the per-row chord
        /// labels instead of an ImageInt32 of width by height; a 9000 by 4000 image takes the chord
        /// path, an 8000 by 8000 image the pixel path.
        /// </summary>
        private const int OverlapIdMaxImageSize = 8000;
        /// <summary>
        /// Used as the initial list capacity, the capacity given to OverlapIds, the exclusive upper
        /// bound of class IDs accepted by GetDrawColor and the limit tested in ItemsAtRegion1.
        /// </summary>
        private const int InitSize = 256;

        /// <summary>
        /// Per-pixel label image built on demand by GetLabelImage and dropped by Reset;
        /// ItemsAtRegion1 and OverlapId read its buffer as region IDs, with 0 meaning no region.
        /// </summary>
        private ImageInt32 labelImage;
        /// <summary>
        /// Per-row label lists used in place of labelImage for large images; built by
        /// GetChordHarpLabel and dropped by Reset.
        /// </summary>
        private ChordHarpLabel chordHarpLabel;
        /// <summary>
        /// Int16 image of the image size, created on demand by GetClassImage and disposed by Reset
        /// and Dispose.
        /// </summary>
        private Image2d classImage;
        /// <summary>
        /// Lookup array indexed by region ID, rebuilt by ItemAtID whenever modificationCount has
        /// moved on since the last build.
        /// </summary>
        private Region2d[] mapID;
        /// <summary>
        /// Bumped by Reset on every change; it starts at 1 so that the two cache counters below,
        /// which start at 0, force the first build.
        /// </summary>
        private int modificationCount;
        /// <summary>
        /// Value of modificationCount when mapID was last built.
        /// </summary>
        private int modificationCountMapID;
        /// <summary>
        /// Value of modificationCount when the bound fields below were last computed.
        /// </summary>
        private int modificationCountBoundingRectangle;
        /// <summary>
        /// Cached union rectangle of all regions, valid while modificationCountBoundingRectangle
        /// equals modificationCount.
        /// </summary>
        private int boundLeft;
        private int boundTop;
        private int boundWidth;
        private int boundHeight;
        private string name;
        private int id;
        /// <summary>
        /// Next ID that Add hands out; Clear sets it back to 1 and ReassignIDs to Count + 1.
        /// </summary>
        private int currentID;
        private List<Region2d> regions;
        private int imageWidth;
        private int imageHeight;
        /// <summary>
        /// Colors indexed by class ID, taken from the analysis setting's color mapper.
        /// </summary>
        private Color[] classMap;
        private ImageAnalysisSetting imageAnalysisSetting;
        private bool disposed;
        /// <summary>
        /// File name and flag stored by SaveBegin; SaveAddRegion and SaveEnd do nothing unless the
        /// flag is set.
        /// </summary>
        private string fileName;
        private bool saveBegin;
        /// <summary>
        /// Serialized bodies collected by SaveAddRegion in region order and cleared once SaveEnd
        /// has written them.
        /// </summary>
        private List<RegionCell> regionCells = new List<RegionCell>();
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Parameterless form used by SubDivide and Clone for new sub-collections; the name is
        /// empty and the ID 0.
        /// </summary>
        internal Regions2d()
            : this(string.Empty, 0)
        {
        }   // Regions2d()

        /// <summary>
        ///     Initializes a new instance with the given name and ID.
        /// </summary>
        /// <param name="name">Name.</param>
        /// <param name="id">ID.</param>
        public Regions2d(string name, int id)
        {
            Name = name;
            ID = id;
            // The modification counter starts above the cache counters' default of 0, so the first
            // ItemAtID and GetBoundingRectangle calls build their caches; IDs start at 1.
            modificationCount = 1;
            currentID = 1;
            regions = new List<Region2d>(InitSize);
        }   // Regions2d(name, id)

        /// <summary>
        /// The finalizer path calls Dispose(false), which only marks the object disposed and
        /// touches no other object.
        /// </summary>
        ~Regions2d()
        {
            Dispose(false);
        }   // ~Regions2d()
        #endregion Constructors

        #region Properties
        /// <summary>
        ///     Gets or sets the Regions.
        /// </summary>
        public List<Region2d> Regions { get { return regions; } internal set { regions = value; } }

        /// <summary>
        ///     Gets or sets the ImageAnalysisSetting.
        /// </summary>
        public ImageAnalysisSetting ImageAnalysisSetting
        {
            get { return imageAnalysisSetting; }

            set
            {
                // The class map is refreshed only for a non-null setting; assigning null keeps the
                // previous map, which is why Dispose clears classMap separately.
                imageAnalysisSetting = value;
                if (value != null)
                {
                    classMap = imageAnalysisSetting.GetColorMapper().ClassMap;
                }
            }   // imageAnalysisSetting
        }

        /// <summary>
        ///     Gets or sets the ID.
        /// </summary>
        public int ID
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        ///     Gets or sets the name.
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        ///     Gets the number of regions.
        /// </summary>
        public int Count
        {
            get { return regions.Count; }
        }

        /// <summary>
        ///     Gets the item for the specified index.
        /// </summary>
        /// <param name="index">Index that specifies the region to get.</param>
        /// <returns></returns>
        public Region2d this[int index]
        {
            get { return regions[index]; }
        }

        /// <summary>
        ///     Gets the width of the image.
        /// </summary>
        public int ImageWidth { get { return imageWidth; } }

        /// <summary>
        ///     Gets the height of the image.
        /// </summary>
        public int ImageHeight { get { return imageHeight; } }

        internal int TileIndexX { get; set; }
        internal int TileIndexY { get; set; }
        internal int TileCountX { get; set; }
        internal int TileCountY { get; set; }
        internal int TileLeftOrg { get; set; }
        internal int TileTopOrg { get; set; }

        internal int CurrentID
        {
            get { return currentID; }
            set { currentID = value; }
        }

        internal int Capacity
        {
            get { return regions.Capacity; }
            set { regions.Capacity = value; }
        }

        internal Color DrawColor
        {
            get
            {
                // The color comes from the class of the first region; an empty collection or one
                // without a class map gives Goldenrod. With region 0 of class 2, classMap[2] is
                // returned.
                Color colorReturn;
                if (classMap != null && Count > 0)
                {
                    Region2d reg = this[0];
                    int classID = reg.Class;
                    colorReturn = classMap[classID];
                }   // GetColorMapper() and Count
                else
                {
                    colorReturn = Colors.Goldenrod;
                }
                return colorReturn;
            }   // get
        }  // DrawColor
        #endregion Properties

        #region Public methods
        /// <summary>
        /// SubDivide() の既定の分割数。
        /// 4スレッドでおおよそ1秒で負荷の高い計算を行う領域数がベースに、算出した。
        /// </summary>
        private int SubDivideRegionsCount = 24;

        /// <summary>
        /// Sets image size.
        /// </summary>
        /// <param name="width">Width in pixels.</param>
        /// <param name="height">Height in pixels.</param>
        public void SetImageSize(int width, int height)
        {
            // The caches are sized to the image, so a new size clears them through Reset, while
            // the same size keeps them. A width or height of 0 makes GetLabelImage,
            // GetChordHarpLabel and GetClassImage return null, and overlap queries then find
            // nothing.
            if (imageWidth != width || imageHeight != height)
            {
                Reset();
            }
            imageWidth = width;
            imageHeight = height;
        }   // SetImageSize()

        /// <summary>
        /// Gets the debug text.
        /// </summary>
        private string GetDebugText()
        {
            return string.Format(
                "Regions2d: Name={0} ID={1} Count={2}",
                this.Name,
                this.ID,
                this.Regions.Count);
        }

        /// <summary>
        /// Raises the count change event.
        /// </summary>
        public void RaiseCountChanged()
        {
            // Reset drops every cache before the Count change is announced, so listeners that
            // query the collection in response see data built from the current list.
            Reset();
            OnPropertyChanged("Count");
        }   // RaiseCountChanged()

        /// <summary>
        /// Sets the polygon accuracy.
        /// </summary>
        /// <param name="value">Polygon accuracy (1,2 or 4).</param>
        public void SetPolygonAccuracy(int value)
        {
            // Count is read once before the loop and null entries are skipped.
            for (int i = 0, ni = Count; i < ni; i++)
            {
                Region2d reg = this[i];
                if (reg != null)
                {
                    reg.PolygonAccuracy = value;
                }     // reg != null
            } // i
        }   // SetPolygonAccuracy()

        /// <summary>
        /// Adds a region.
        /// </summary>
        /// <param name="reg">The region.</param>
        public void Add(Region2d reg)
        {
            // A null region is ignored and the ID counter is left unchanged.
            if (reg == null)
            {
                return;
            }
            regions.Add(reg);
            // The region takes the counter's value and the counter moves on: with currentID 5,
            // reg.ID becomes 5 and currentID 6. Any ID the region had before is overwritten.
            reg.ID = currentID++;
            Reset();
        }   // Add()

        /// <summary>
        /// Adds the region as it is, keeping its ID and without a null test; SubDivide and Clone
        /// use it to fill collections that share regions with this one.
        /// </summary>
        public void Append(Region2d reg)
        {
            regions.Add(reg);
            Reset();
        }   // Append()

        /// <summary>
        /// Adds regions.
        /// </summary>
        /// <param name="regsSrc">Source regions.</param>
        public void Add(Regions2d regsSrc)
        {
            // Copies references to the source's non-null regions in order; their IDs are kept and
            // currentID does not advance, so they may repeat IDs already here, and ItemAtID then
            // maps a repeated ID to the last region holding it.
            for (int i = regsSrc.Count, ni = 0; ni < i; ++ni)
            {
                Region2d region = regsSrc[ni];
                if (region != null)
                {
                    regions.Add(region);
                }
            }   // i
            Reset();
        }   // Add()

        /// <summary>
        /// Renumbers regions by list position from 1: three regions get 1, 2 and 3, and currentID
        /// becomes 4. A null entry still uses up its number.
        /// </summary>
        internal void ReassignIDs()
        {
            int count = Count;
            for (int i = 0; i < count; i++)
            {
                Region2d reg = this[i];
                if (reg != null)
                {
                    reg.ID = i + 1;
                }
            }   // i
            currentID = count + 1;
            Reset();
        }   // ReassignIDs()

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void Clear()
        {
            // Empties the list and restarts IDs at 1, then clears the caches and raises the Count
            // notification.
            regions.Clear();
            currentID = 1;
            RaiseCountChanged();
        }   // Clear()

        /// <summary>
        /// Removes the given region.
        /// </summary>
        /// <param name="reg">Region to remove.</param>
        public void Remove(Region2d reg)
        {
            // List.Remove removes the first matching entry and does nothing if the region is
            // absent; Reset runs in either case.
            regions.Remove(reg);
            Reset();
        }   // Remove()

        /// <summary>
        /// Returns item at given ID.
        /// </summary>
        /// <param name="id">Index ID.</param>
        /// <returns>Region2d at index.</returns>
        public Region2d ItemAtID(int id)
        {
            // The map is rebuilt only when the list changed since the last build, so repeated
            // lookups are plain array reads. With region IDs 3 and 7 the array has length 8, with
            // entries 3 and 7 set and the rest null, so ItemAtID(5) and ItemAtID(8) both return
            // null.
            if (modificationCountMapID != modificationCount)
            {
                // Update map.
                modificationCountMapID = modificationCount;
                // maxId starts at 0, so an empty list gives a one-entry array and every lookup
                // returns null.
                int maxId = 0;

                foreach (Region2d r in regions)
                {
                    if (maxId < r.ID)
                    {
                        maxId = r.ID;
                    }
                }     // foreach

                mapID = new Region2d[maxId + 1];

                foreach (Region2d r in regions)
                {
                    // When two regions share an ID, the later one in the list overwrites the
                    // earlier.
                    mapID[r.ID] = r;
                }     // foreach

            }   // render information changed
            // Out-of-range IDs, including the -1 that RegionIDAtXY returns on a miss, give null.
            if (0 <= id && id < mapID.Length)
            {
                return mapID[id];
            }   // 0 <= id && id < mapID.Length
            return null;
        }   // ItemAtID()

        /// <summary>
        /// Returns item at given (x,y) position.
        /// </summary>
        /// <param name="x">Position x.</param>
        /// <param name="y">Position y.</param>
        /// <returns>Region2d at position.</returns>
        public Region2d ItemAtXY(int x, int y)
        {
            // With no regions the lookup is skipped; otherwise the first region in list order that
            // contains the point decides, and a miss passes -1 to ItemAtID, which returns null.
            if (Count < 1)
            {
                return null;
            }

            int id = RegionIDAtXY(x, y);

            return ItemAtID(id);
        }   // ItemAtXY()

        /// <summary>
        ///     Returns the region ID at the given position,
        ///     or -1 if no region exists.
        /// </summary>
        /// <param name="x">Position x.</param>
        /// <param name="y">Position y.</param>
        /// <returns>Region2d at position.</returns>
        public int RegionIDAtXY(int x, int y)
        {
            // Linear scan in list order, so where regions overlap the first one containing the
            // point wins; it uses each region's own IsPointInside, not the label caches.
            for (int i = Count, ni = 0; ni < i; ni++)
            {
                Region2d reg = this[ni];
                if (reg != null && reg.IsPointInside(x, y))
                {
                    return reg.ID;
                }
            }   // ni
            return -1;
        }   // RegionIDAtXY()

        /// <summary>
        ///     Determines whether the region at (x,y).
        /// </summary>
        /// <param name="reg">The region..</param>
        /// <param name="x1">The X coordinate.</param>
        /// <param name="y1">The Y coordinate.</param>
        /// <returns>
        ///     <see cref="true"/> if the region is at (x,y); 
        ///     otherwise, <see cref="false"/>.
        /// </returns>
        public bool IsRegionAtXY(Region2d reg, int x1, int y1)
        {
            // Only chords on row y1 are considered, and x1 is checked against each chord's X and
            // Length through Common.IsInsideRange. A region without chords never matches.
            Chord[] chords = reg.GetChords();
            if (chords == null)
            {
                return false;
            }   // chords == null
            for (int i = chords.Length, ni = 0; ni < i; ++ni)
            {
                int y = chords[ni].Y;
                if (y == y1 && Common.IsInsideRange(x1, chords[ni].X, chords[ni].Length))
                {
                    return true;
                }
            }
            return false;
        }   // IsRegionAtXY()

        /// <summary>
        ///     Removes the minimum hole item at the specified position.
        /// </summary>
        /// <param name="x">The X coordinate.</param>
        /// <param name="y">The Y coordinate.</param>
        /// <returns>
        ///     <see cref="true"/> the hole is removed; 
        ///     otherwise, <see cref="false"/>.
        /// </returns>
        public bool RemoveHoleItemAtXY(int x, int y)
        {
            // Searches the inner regions (holes) of every region and picks the smallest-area one
            // containing the point; for nested holes of area 40 and 15 under the point, the one of
            // 15 is removed. On a tie the first one found is kept. reg.Count is the number of
            // inner regions.
            bool ret = false;

            int iHit = -1;
            int jHit = -1;

            // Starts above any hole area, so the first hit always replaces it.
            long areaMin = int.MaxValue;

            for (int i = 0; i < Count; ++i)
            {
                Region2d reg = this[i];

                if (reg != null)
                {
                    for (int j = 0; j < reg.Count; ++j)
                    {
                        Region2d regInner = reg.InnerRegions[j];
                        if (IsRegionAtXY(regInner, x, y))
                        {
                            if (areaMin > regInner.Area)
                            {
                                areaMin = regInner.Area;
                                iHit = i;
                                jHit = j;
                            }
                        }
                    }   // j
                }   // reg != null
            }   // i

            if (iHit >= 0)
            {
                Region2d reg = this[iHit];
                Region2d regInner = reg.InnerRegions[jHit];
                reg.Remove(regInner);
                // The outer region's chords were built with the removed hole, so they are
                // invalidated, and Reset drops the collection caches for the same reason.
                reg.InvalidateRepresentation(Representation2dType.Chords);
                Reset();
                ret = true;
            }   // iHit >= 0

            return ret;
        }   // RemoveHoleItemAtXY()

        /// <summary>
        ///     Gets the enclosing item at the specified position.
        /// </summary>
        /// <param name="x">The X coordinate.</param>
        /// <param name="y">The Y coordinate.</param>
        /// <returns>
        ///     The Region2d instance is returned if the hole found; 
        ///     otherwise <see cref="null"/>is returned.
        /// </returns>
        public Region2d GetEnclosingItemAtXY(int x, int y)
        {
            // Returns the first inner region, in list order, whose chords contain the point;
            // unlike RemoveHoleItemAtXY it does not look for the smallest.
            for (int i = 0; i < Count; i++)
            {
                Region2d reg = this[i];

                if (reg != null)
                {
                    for (int j = 0; j < reg.Count; j++)
                    {
                        Region2d regInner = reg.InnerRegions[j];
                        if (IsRegionAtXY(regInner, x, y))
                        {
                            return regInner;
                        }
                    }   // j
                }   // reg != null
            }   // i
            return null;
        }   // GetEnclosingItemAtXY()

        /// <summary>
        ///     Adds the reverse region of the specified region instance.
        /// </summary>
        /// <param name="reg1">The region instance..</param>
        /// <returns></returns>
        public Region2d AddHole(Region2d reg1)
        {
            // Clones the given region, reverses the direction of the clone's crack chain and adds
            // the clone as a new top-level region with the next ID; the given region is left
            // unchanged.
            Region2d region = reg1.Clone();
            region.ReverseCracks();
            Add(region);
            return region;
        }   // AddHole()

        /// <summary>
        ///     Adds a hole for the enclosing item at the specified position.
        /// </summary>
        /// <param name="x">The X coordinate.</param>
        /// <param name="y">The Y coordinate.</param>
        /// <returns></returns>
        public Region2d AddHoleAtXY(int x, int y)
        {
            // Finds the hole under the point with GetEnclosingItemAtXY and passes it to AddHole;
            // returns null when no hole contains the point.
            Region2d reg = GetEnclosingItemAtXY(x, y);
            if (reg == null)
            {
                return null;
            }   // null
            return AddHole(reg);
        }   // AddHoleAtXY()

        /// <summary>
        /// Subdivide regions2d.
        /// </summary>
        /// <returns>Subdivided regions2d.</returns>
        public List<Regions2d> SubDivide()
        {
            // Uses the default divisor held in SubDivideRegionsCount.
            return SubDivide(SubDivideRegionsCount);
        }   // SubDivide()

        /// <summary>
        /// Subdivides the specified Regions2d.
        /// </summary>
        /// <param name="procCount">Proc count.</param>
        /// <returns>Subdivided regions2d.</returns>
        public List<Regions2d> SubDivide(int procCount)
        {
            // A divisor of 0 falls back to the default.
            if (procCount == 0)
            {
                procCount = SubDivideRegionsCount;
            }
            List<Regions2d> list = new List<Regions2d>();
            int countRegion = Count;
            int count = countRegion / procCount;
            int mod = countRegion % procCount;
            int nproc = procCount;

            if (mod != 0)
                --nproc;

            bool isInterlace = true;

            if (isInterlace)
            {
                // Region j goes to sub-collection j modulo procCount: 10 regions with procCount 4
                // give sub-collections holding indexes 0,4,8 / 1,5,9 / 2,6 / 3,7. All procCount
                // sub-collections are created, so with fewer regions than procCount some stay
                // empty.
                int i = 0;
                for (i = 0; i < procCount; i++)
                {
                    Regions2d regs = new Regions2d();
                    list.Add(regs);
                }

                i = 0;
                for (int j = 0; j < countRegion; j++)
                {
                    Region2d reg = Regions[j];
                    // Append keeps IDs and shares the Region2d instances, so the sub-collections
                    // refer to the same objects as this one.
                    list[i++].Append(reg);
                    if (i >= procCount)
                        i = 0;
                }   // j
            }
            else
            {
                int j = 0;
                int iRgn = 0;
                for (iRgn = 0; iRgn < nproc; ++iRgn)
                {
                    Regions2d regs = new Regions2d();
                    list.Add(regs);
                    for (int i = 0; i < count; ++i)
                    {
                        Region2d reg = Regions[j++];
                        regs.Append(reg);
                    }   // i
                }   // ni

                if (mod != 0)
                {
                    Regions2d regs = new Regions2d();
                    list.Add(regs);
                    for (; j < countRegion; ++j)
                    {
                        Region2d reg = Regions[j];
                        regs.Append(reg);
                    }   // j
                }   // mod != 0
            }

            return list;
        }   // SubDivide()

        /// <summary>
        /// Passes the invalidation to every region; the collection's own caches are not touched.
        /// </summary>
        internal void InvalidateRepresentation(Representation2dType type)
        {
            foreach (Region2d reg in Regions)
            {
                reg.InvalidateRepresentation(type);
            }
        }   // InvalidateRepresentation()

        #endregion Public methods

        #region IDisposable Members

        /// <summary>
        /// Performs application-defined tasks associated with freeing, 
        /// releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // SuppressFinalize stops the finalizer from running Dispose(false) afterwards.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }// IDisposable Members

        protected virtual void Dispose(bool disposing)
        {
            // The disposed flag makes repeated calls do nothing.
            if (!disposed)
            {
                if (disposing)
                {
                    if (regions != null)
                    {
                        regions.Clear();
                    }   // regions != null

                    if (imageAnalysisSetting != null)
                    {
                        // Going through the property leaves classMap in place because the setter
                        // ignores null, so classMap is nulled further down.
                        ImageAnalysisSetting = null;
                    }   // imageAnalysisSetting != null

                    if (classImage != null)
                    {
                        classImage.Dispose();
                        classImage = null;
                    }

                    if (mapID != null)
                    {
                        mapID = null;
                    }

                    if (classMap != null)
                    {
                        classMap = null;
                    }

                    if (labelImage != null)
                    {
                        labelImage.Reset();
                    }
                }   // disposing
                disposed = true;
            }   // !disposed
        }   // Dispose()
        #endregion IDisposable Members

        #region Region methods

        /// <summary>
        /// Gets the class image.
        /// </summary>
        /// <returns>
        ///     Image2d instance is retrieved if succeeded; 
        ///     otherwise returns <see cref="null"/>.
        /// </returns>
        internal Image2d GetClassImage()
        {
            // Created on first use with the current image size and kept until Reset or Dispose;
            // returns null while the size is 0.
            if (classImage == null)
            {
                if (ImageWidth == 0 || ImageHeight == 0)
                {
                    return null;
                }

                classImage = new Image2d(
                    ImageWidth,
                    ImageHeight,
                    PixelType.Gray16,
                    Image2dBorder.Empty,
                    true);
            }
            return classImage;
        }   // GetClassImage()

        internal int AddItemsAtRegion(Region2d reg1, Regions2d regsDst)
        {
            // Appends to regsDst without clearing it and with overlap 0, so every region touching
            // reg1 is added.
            return ItemsAtRegion1(reg1, 0.0, regsDst);
        }   // AddItemsAtRegion()

        /// <summary>
        /// Items at region.
        /// </summary>
        /// <param name="reg1">Region to relate.</param>
        /// <param name="overlap">Overlap.</param>
        /// <param name="regsDst">Regions()</param>
        /// <returns>Regions2d</returns>
        internal int ItemsAtRegion(Region2d reg1, double overlap, Regions2d regsDst)
        {
            // Clears the destination first, so regsDst holds only this query's result.
            regsDst.Clear();
            return ItemsAtRegion1(reg1, overlap, regsDst);
        }   // ItemsAtRegion()

        /// <summary>
        /// Items at region.
        /// </summary>
        /// <param name="reg1">Region to relate.</param>
        /// <param name="regsDst">Regions</param>
        /// <returns>Regions2d</returns>
        internal int ItemsAtRegion(Region2d reg1, Regions2d regsDst)
        {
            regsDst.Clear();
            return ItemsAtRegion1(reg1, 0.0, regsDst);
        }   // ItemsAtRegion()

        /// <summary>
        /// Retrieves the ID of region which most overlaps the given region.
        /// </summary>
        /// <param name="reg">Region</param>
        /// <param name="overlap">Overwrapping amount</param>
        /// <returns>ID</returns>
        internal Region2d Overlap(Region2d reg, double overlap)
        {
            // OverlapId returns 0 for no match; Add and ReassignIDs never hand out 0, so that
            // value cannot be a real region.
            int ID = OverlapId(reg, overlap);
            if (ID == 0)
            {
                return null;
            }   // ID == 0

            Region2d reg1 = ItemAtID(ID);
            if (reg1 == null)
            {
                return null;
            }   // reg1 == null

            return reg1;
        }   // Overlap()

        /// <summary>
        /// Clone this instance. The new collection refers to the same region instances.
        /// </summary>
        /// <returns>Regions2d</returns>
        internal Regions2d Clone()
        {
            // Shallow copy: the new collection holds the same Region2d instances with their IDs,
            // skipping nulls, and its own ID counter starts at 1.
            Regions2d regsDst = new Regions2d();
            for (int i = 0; i < Count; i++)
            {
                Region2d reg = this[i];
                if (reg != null)
                {
                    regsDst.Append(reg);
                }
            }   // i
            RaiseCountChanged();
            return regsDst;
        }   // Clone()

        internal Color GetDrawColor(int classID)
        {
            Color colorReturn;
            // Class IDs from 0 to 255 are looked up in the class map; any other value, or a
            // missing map, gives Goldenrod, so class 300 is drawn in Goldenrod.
            if (classMap != null && classID >= 0 && classID < InitSize)
            {
                colorReturn = classMap[classID];
            }   // classMap != null
            else
            {
                colorReturn = Colors.Goldenrod;
            }
            return colorReturn;
        }   // GetDrawColor()

        internal Color GetFillColor(int classID)
        {
            return GetDrawColor(classID);
        }   // GetFillColor()

        /// <summary>
        /// Reset overlap acceling infomation.
        /// This method should be called when enumerated regions are changed.
        /// </summary>
        private void Reset()
        {
            // Discards every cache derived from the region list; incrementing modificationCount
            // marks mapID and the bounding rectangle as stale, so both are rebuilt on their next
            // read.
            if (classImage != null)
            {
                classImage.Dispose();
                classImage = null;
            }
            if (labelImage != null)
            {
                labelImage.Reset();
                labelImage = null;
            }
            if (chordHarpLabel != null)
            {
                chordHarpLabel = null;
            }
            modificationCount++;
        }   // Reset()

        /// <summary>
        /// Gets a new instance for identifying region by pixel.
        /// </summary>
        /// <returns>ImageInt32</returns>
        private ImageInt32 GetLabelImage()
        {
            // Needs the image size to have been set; the new image is filled by LabelImage from
            // this collection.
            if (ImageWidth == 0 || ImageHeight == 0)
            {
                return null;
            }   // Width == 0 || ImageHeight == 0

            // Create label image once and once only.
            // Label image data will be updated only at the operation time It't cost.
            // Reset() makes image size empty. This value leads to updating image data.
            if (labelImage == null)
            {
                labelImage = new ImageInt32(ImageWidth, ImageHeight);
                labelImage.LabelImage(this);
            }   // labelImage == null

            return labelImage;
        }   // GetLabelImage()

        /// <summary>
        /// Gets a new instance for identifying region by pixel.
        /// </summary>
        /// <returns>ChordHarpLabel</returns>
        private ChordHarpLabel GetChordHarpLabel()
        {
            if (ImageWidth == 0 || ImageHeight == 0)
            {
                return null;
            }   // ImageWidth == 0 || ImageHeight == 0

            // Builds one label list per image row, ImageHeight rows in all, and registers the
            // chords of every non-null region; Reset drops it so the next call rebuilds from the
            // current list.
            if (chordHarpLabel == null)
            {
                chordHarpLabel = new ChordHarpLabel(ImageHeight);

                for (int i = 0; i < Count; i++)
                {
                    Region2d reg = this[i];
                    if (reg != null)
                    {
                        chordHarpLabel.SetChords(reg);
                    }   // reg != null
                }   // i
            }   // chordHarpLabel == null

            return chordHarpLabel;
        }   // GetChordHarpLabel()

        /// <summary>
        /// Items at region1.
        /// </summary>
        /// <param name="reg1">Region1.</param>
        /// <param name="overlap">Value of overlap.</param>
        /// <param name="regsDst">Regions2d.</param>
        /// <returns>Regions2d.</returns>
        private int ItemsAtRegion1(Region2d reg1, double overlap, Regions2d regsDst)
        {
            // Collects the IDs of regions hit by reg1's chords into OverlapIds, then filters them
            // by overlap fraction. Each hit reports an ID; when it differs from the previous one,
            // IdChanged is called, and prevIndex then selects the entry whose count grows.
            OverlapIds overlaps = new OverlapIds(InitSize);
            bool calcOverlap = true;
            // With overlap 0 the pixel counts are not needed, only the set of IDs touched.
            if (overlap == 0.0)
            {
                calcOverlap = false;    // Don't need accurate count.
            }   // overlap == 0.0

            Chord[] chords = reg1.GetChords();
            if (chords == null)
            {
                return 0;
            }   // chords == null

            int chordLength = chords.Length;
            int size = Math.Max(ImageWidth, ImageHeight);
            // Chooses between the per-row chord labels and the pixel label image by the larger
            // image side.
            if (size > OverlapIdMaxImageSize)
            {
                // Use Chord harp for huge image.
                ChordHarpLabel harpLabel = GetChordHarpLabel();
                if (harpLabel == null)
                {
                    return 0;
                }   // labelImage == null

                for (int iChord = 0; iChord < chordLength; iChord++)
                {
                    int y = chords[iChord].Y;
                    // Chords on rows outside the label rows are skipped.
                    if (y < 0 || harpLabel.Height <= y)
                    {
                        continue;
                    }   // y < 0 || ImageHeight <= y

                    int start = chords[iChord].X;
                    int end = start + chords[iChord].Length;

                    List<Chord1dLabel> chord1Dlabels = harpLabel[y];
                    if (chord1Dlabels != null)
                    {
                        for (int jChord = 0; jChord < chord1Dlabels.Count; jChord++)
                        {
                            Chord1dLabel label = chord1Dlabels[jChord];
                            // Intersects the chord's span from start to end with the label's span;
                            // a nonzero length counts as a hit and, when counting, adds that many
                            // pixels.
                            int x = Common.IntersectLength(start, end, label.Start, label.End);
                            if (x != 0)
                            {
                                int id = label.ID;
                                if (overlaps.prevId != id)
                                {
                                    overlaps.IdChanged(id);
                                }   // prevId != id

                                if (calcOverlap)
                                {
                                    overlaps.ids[overlaps.prevIndex].count += x;
                                }   // calcOverlap
                            }   // length != 0
                        }   // j
                    }   // chord1Dlabels != null
                }   // i
            }   // ImageWidth >= size
            else
            {
                // Use pixel label image for small image.
                ImageInt32 labelImage = GetLabelImage();
                if (labelImage == null)
                {
                    return 0;
                }   // labelImage == null

                int[] buffer = labelImage.Buffer;
                if (buffer == null)
                {
                    return 0;
                }   // labelImage.Buffer == null

                int w = labelImage.Width;
                int h = labelImage.Height;

                for (int iChord = 0; iChord < chordLength; iChord++)
                {
                    int y = chords[iChord].Y;
                    if (y < 0 || h <= y)
                    {
                        continue;
                    }   // y < 0 || ImageHeight <= y

                    int start = chords[iChord].X;
                    int end = start + chords[iChord].Length;

                    // Chord ends are clipped to the row, so only pixels inside the image are read:
                    // a chord with X -3 and Length 10 on a 5-wide image reads x 0 to 4.
                    if (start < 0)
                    {
                        start = 0;
                    }   // start < 0

                    if (w < end)
                    {
                        end = w;
                    }   // ImageWidth < end

                    // Row-major layout: pixel (x, y) is buffer[y * w + x].
                    int index = y * w;
                    while (start < end)
                    {
                        int id = buffer[index + start];
                        ++start;
                        if (id != 0)
                        {
                            if (overlaps.prevId != id)
                            {
                                overlaps.IdChanged(id);
                            }   // prevId != id

                            if (calcOverlap)
                            {
                                ++overlaps.ids[overlaps.prevIndex].count;
                            }   // calcOverlap
                        }   // id > 0
                    }   // start
                }   // i
            }   // ImageWidth < size

            // The second pass turns the collected IDs into regions through ItemAtID.
            int iReg = 0;
            for (int i = 0; i < overlaps.count; i++)
            {
                int id = overlaps.ids[i].id;
                Region2d reg2 = this.ItemAtID(id);
                if (reg2 != null)
                {
                    // Regions can intersect just in bounding rectangle.
                    double area = Measure2dIntensity.IntensitySum0(reg2, ImageWidth, ImageHeight, 0, 0);
                    if (area <= 0)
                    {
                        continue;
                    }   // area <= 0

                    // The fraction is the shared pixel count divided by the found region's
                    // IntensitySum0 value: 30 shared pixels over 120 give 0.25, which is dropped
                    // when overlap is 0.3. The measure is relative to each found region, not to
                    // reg1.
                    if (calcOverlap)
                    {
                        double ovlap = overlaps.ids[i].count / area;
                        if (ovlap < overlap)
                        {
                            continue;
                        }   // ovlap < overlap
                    }   // calc

                    regsDst.Append(reg2);
                    if (iReg >= InitSize)
                    {
                        break;
                    }   // iReg >= InitSize
                }   // reg2 != null
            }   // i
            // Returns the destination's Count, which includes anything regsDst already held before
            // the call.
            return regsDst.Count;
        }   // ItemsAtRegion1()

        /// <summary>
        /// Gets a Region2d instance which overwraps.
        /// </summary>
        /// <param name="reg1">Region1.</param>
        /// <param name="overlap">Value of overlap.</param>
        /// <returns>Region2d instance or 0.</returns>
        private int OverlapId(Region2d reg1, double overlap)
        {
            // Uses the same two scanning paths as ItemsAtRegion1, but always accumulates counts so
            // that MaxIndex can pick the region sharing the most pixels.
            OverlapIds overlaps = new OverlapIds(InitSize);

            Chord[] chords = reg1.GetChords();
            if (chords == null)
            {
                return 0;
            }   // chords == null

            int chordLength = chords.Length;
            int size = Math.Max(ImageWidth, ImageHeight);

            if (size > OverlapIdMaxImageSize)
            {
                // Use Chord harp for huge image.
                ChordHarpLabel harpLabel = GetChordHarpLabel();
                if (harpLabel == null)
                {
                    return 0;
                }   // harpLabel == null

                for (int iChord = 0; iChord < chordLength; iChord++)
                {
                    int y = chords[iChord].Y;
                    if (y < 0 || harpLabel.Height <= y)
                    {
                        continue;
                    }   // y < 0 || labelImage.Height <= y

                    int start = chords[iChord].X;
                    int end = start + chords[iChord].Length;

                    List<Chord1dLabel> chord1Dlabels = harpLabel[y];
                    if (chord1Dlabels != null)
                    {
                        for (int jChord = 0; jChord < chord1Dlabels.Count; jChord++)
                        {
                            Chord1dLabel label = chord1Dlabels[jChord];
                            int length = Common.IntersectLength(start, end, label.Start, label.End);
                            if (length != 0)
                            {
                                int id = label.ID;
                                if (overlaps.prevId != id)
                                {
                                    overlaps.IdChanged(id);
                                }   // prevId != id

                                overlaps.ids[overlaps.prevIndex].count += length;
                            }   // length != 0
                        }   // j
                    }   // chord1Dlabels != null
                }   // i
            }   // ImageWidth >= size
            else
            {
                // Use pixel label image for small image.
                ImageInt32 labelImage = GetLabelImage();
                if (labelImage == null)
                {
                    return 0;
                }   // labelImage == null

                int[] buffer = labelImage.Buffer;
                if (buffer == null)
                {
                    return 0;
                }   // labelImage.Buffer == null

                int w = labelImage.Width;
                int h = labelImage.Height;

                for (int iChord = 0; iChord < chordLength; iChord++)
                {
                    int y = chords[iChord].Y;
                    if (y < 0 || h <= y)
                    {
                        continue;
                    }   // y < 0 || labelImage.Height <= y

                    int start = chords[iChord].X;
                    int end = start + chords[iChord].Length;

                    if (start < 0)
                    {
                        start = 0;
                    }   // start < 0

                    if (w < end)
                    {
                        end = w;
                    }   // labelImage.Width < end

                    int index = y * w;
                    while (start < end)
                    {
                        int id = buffer[index + start];
                        ++start;
                        if (id != 0)
                        {
                            if (overlaps.prevId != id)
                            {
                                overlaps.IdChanged(id);
                            }   // prevId != id

                            ++overlaps.ids[overlaps.prevIndex].count;
                        }   // id > 0
                    }   // start
                }   // i
            }   // ImageWidth < size

            // The entry with the largest count is the only candidate tested against the threshold.
            int maxIndex = overlaps.MaxIndex();

            // The denominator here is reg1's own measure, unlike ItemsAtRegion1: if reg1 measures
            // 200 and the best region shares 150 pixels, v is 0.75, and the best ID is returned
            // for any overlap up to 0.75.
            double area = Measure2dIntensity.IntensitySum0(reg1, ImageWidth, ImageHeight, 0, 0);

            // A non-positive measure returns 0, the no-match value.
            if (area <= 0)
            {
                return 0;
            }   // area <= 0

            double v = overlaps.ids[maxIndex].count / area;
            if (v < overlap)
            {
                return 0;
            }   // v < overlap

            return overlaps.ids[maxIndex].id;
        }   // OverlapId()

        /// <summary>
        /// Save the specified fileName.
        /// </summary>
        /// <param name="fileName">File name.</param>
        public void Save(string fileName)
        {
            // SaveBegin records the name and arms the save, SaveAddRegion serializes each region
            // in list order, and SaveEnd writes the file. regionCells must line up with the
            // regions by index, so the list must not change between these steps.
            this.SaveBegin(fileName);

            int count = Count;
            for (int i = 0; i < count; ++i)
            {
                Region2d reg = this[i];
                this.SaveAddRegion(reg);
            }   // i

            SaveEnd();
        }   // Save()

        /// <summary>
        ///     Loads the specified fileName.
        /// </summary>
        /// <param name="fileName">File name.</param>
        public void Load(string fileName)
        {
            // Reads regions from a file in the layout SaveEnd writes and adds them to the current
            // list without clearing it; each region gets a fresh ID from Add.
            using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                stream.Seek(0, SeekOrigin.Begin);
                HeaderCell header = new HeaderCell();
                header.Read(stream);
                int regionCount = header.RegionCount;
                // Bytes left after the 64-byte header; each region needs a 28-byte bound record,
                // so a count is rejected when the records alone could not fit. A 148-byte file
                // allows at most 3 regions.
                long boundsAvailable = Math.Max(0L, stream.Length - HeaderCell.FixedSize);
                if (regionCount < 0 || (long)regionCount * (7 * sizeof(int)) > boundsAvailable)
                {
                    throw new InvalidDataException("The region count in the file is out of range.");
                }   // regionCount out of range
                List<int> offsetList = new List<int>();
                List<int> sizeList = new List<int>();
                List<int> classIdList = new List<int>();
                for (int i = 0; i < regionCount; i++)
                {
                    // Bound records are read one after another from where the header read stopped.
                    // Only offset, size and class are used; the stored rectangle is not read back.
                    BoundCell bound = new BoundCell();
                    bound.Read(stream);
                    offsetList.Add(bound.Offset);
                    sizeList.Add(bound.Size);
                    classIdList.Add(bound.ClassID);
                }   // i
                // Body offsets in the bound records count from the end of the bound table, which
                // lies 64 + 28 × regionCount bytes into the file.
                long offsetBody = stream.Position;
                for (int i = 0; i < regionCount; i++)
                {
                    // Each body must lie inside the file before it is read.
                    if (offsetList[i] < 0 || sizeList[i] < 0 ||
                        offsetBody + offsetList[i] + sizeList[i] > stream.Length)
                    {
                        throw new InvalidDataException("A region entry in the file is out of range.");
                    }   // offset or size out of range
                    Region2d reg = new Region2d();
                    // Add assigns the ID and runs Reset before the body is filled in; the crack
                    // data is then set on the same instance.
                    this.Add(reg);
                    RegionCell region = new RegionCell();
                    region.Read(
                        stream,
                        (int)(offsetBody + offsetList[i]),
                        sizeList[i],
                        reg);
                    // The file holds one class per region, so the inner regions take the outer
                    // region's class.
                    reg.Class = classIdList[i];
                    for (int j = 0; j < reg.Count; j++)
                    {
                        reg.InnerRegions[j].Class = classIdList[i];
                    }   // j
                }   // i
            }   // stream
        }   // void Load(fileName)

        private void SaveBegin(string fileName)
        {
            this.fileName = fileName;
            this.saveBegin = true;
        }   // SaveBegin()

        private void SaveAddRegion(Region2d reg)
        {
            if (!saveBegin)
            {
                return;
            }   // saveBegin

            // Serializes into a byte buffer now; nothing reaches the file until SaveEnd.
            RegionCell regionSaved = new RegionCell();
            regionSaved.ToByteArray(reg);
            this.regionCells.Add(regionSaved);
        }   // SaveAddRegion()

        private void SaveEnd()
        {
            if (!saveBegin)
            {
                return;
            }   // saveBegin

            // FileMode.Create replaces an existing file.
            using (FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                int count = Count;
                HeaderCell header = new HeaderCell();
                // Only RegionCount is set, so the version fields are written as 0.
                header.RegionCount = count;
                header.Write(stream);

                // Offsets accumulate body sizes: bodies of 40 and 62 bytes get offsets 0 and 40,
                // counted from the end of the bound table.
                int offset = 0;
                for (int i = 0; i < count; i++)
                {
                    Region2d reg = this[i];
                    RegionCell regionCell = regionCells[i];

                    int left, top, width, height;
                    reg.GetBoundingRectangle(out left, out top, out width, out height);

                    BoundCell bound = new BoundCell();
                    bound.Left = left;
                    bound.Top = top;
                    bound.Width = width;
                    bound.Height = height;
                    bound.ClassID = reg.Class;
                    bound.Offset = offset;
                    bound.Size = regionCell.BufferSize;
                    bound.Write(stream);

                    offset += regionCell.BufferSize;
                }   // i
                // Bodies are written after the whole bound table and in the same order, which is
                // what makes the cumulative offsets line up with Load.
                for (int i = 0; i < count; i++)
                {
                    RegionCell regionCell = regionCells[i];
                    regionCell.Write(stream);
                }   // i
            }   // stream
            // Clearing the cells and the flag ends the save; later SaveAddRegion calls are ignored
            // until SaveBegin runs again.
            regionCells.Clear();
            saveBegin = false;
        }   // SaveEnd();

        /// <summary>
        ///     Gets the bounding rectangle of all regions.
        /// </summary>
        /// <param name="left">Left.</param>
        /// <param name="top">Top.</param>
        /// <param name="width">Width.</param>
        /// <param name="height">Height.</param>
        public void GetBoundingRectangle(out int left, out int top, out int width, out int height)
        {
            // The union is recomputed only after a change; otherwise the cached values are
            // returned.
            if (modificationCount != modificationCountBoundingRectangle)
            {
                modificationCountBoundingRectangle = modificationCount;
                // An empty collection caches and returns an all-zero rectangle.
                if (Count == 0)
                {
                    boundLeft = boundTop = 0;
                    boundWidth = boundHeight = 0;
                    left = top = 0;
                    width = height = 0;
                    return;
                }   // Count == 0

                int minX = int.MaxValue;
                int minY = int.MaxValue;
                int maxX = int.MinValue;
                int maxY = int.MinValue;
                for (int i = 0; i < Count; i++)
                {
                    Region2d reg = this[i];
                    if (reg != null)
                    {
                        int l, t, w, h;
                        reg.GetBoundingRectangle(out l, out t, out w, out h);
                        if (l < minX)
                        {
                            minX = l;
                        }
                        if (t < minY)
                        {
                            minY = t;
                        }
                        // Right and bottom edges are left + width and top + height, and the
                        // union's size is their difference from the minima: rectangles (10,20,5,5)
                        // and (30,0,10,10) give left 10, top 0, width 30, height 25.
                        if (maxX < l + w)
                        {
                            maxX = l + w;
                        }
                        if (maxY < t + h)
                        {
                            maxY = t + h;
                        }
                    }   // reg != null
                }   // i
                boundLeft = minX;
                boundTop = minY;
                boundWidth = maxX - minX;
                boundHeight = maxY - minY;
            }   // modificationCount changed
            left = boundLeft;
            top = boundTop;
            width = boundWidth;
            height = boundHeight;
        }   // GetBoundingRectangle()

        /// <summary>
        ///     Gets the bounding rectangle of all regions.
        /// </summary>
        /// <returns>Bounding rectangle.</returns>
        public Rect GetBoundingRectangle()
        {
            // Wraps the cached integer rectangle in a WPF Rect.
            int left, top, width, height;
            GetBoundingRectangle(out left, out top, out width, out height);
            return new Rect(left, top, width, height);
        }   // GetBoundingRectangle()

        /// <summary>
        ///     Gets the bounding rectangle of all regions in integer.
        /// </summary>
        /// <returns>Bounding rectangle.</returns>
        public Int32Rect GetBoundingRectangleInteger()
        {
            int left, top, width, height;
            GetBoundingRectangle(out left, out top, out width, out height);
            return new Int32Rect(left, top, width, height);
        }   // GetBoundingRectangleInteger()

        /// <summary>
        ///     Translates all regions.
        /// </summary>
        /// <param name="deltax">Shift in x.</param>
        /// <param name="deltay">Shift in y.</param>
        public void Translate(double deltax, double deltay)
        {
            Regions.ForEach(reg => reg.Translate(deltax, deltay));
        }   // Translate()

        /// <summary>
        ///     Resizes all regions.
        /// </summary>
        /// <param name="scalex">Scale in x.</param>
        /// <param name="scaley">Scale in y.</param>
        public void Resize(double scalex, double scaley)
        {
            Regions.ForEach(reg => reg.Resize(scalex, scaley));
        }   // Resize()

        /// <summary>
        ///     Rotates all regions.
        /// </summary>
        /// <param name="angle">Angle in degrees.</param>
        public void Rotate(double angle)
        {
            // Degrees are converted to radians, and the cosine and sine are computed once for all
            // regions; for 90 degrees co is close to 0 and si is 1.
            double rad = angle * Math.PI / 180.0;
            double co = Math.Cos(rad);
            double si = Math.Sin(rad);
            Regions.ForEach(reg => reg.Rotate(co, si));
        }   // Rotate()

        /// <summary>
        ///     Rotates all regions around the given center.
        /// </summary>
        /// <param name="xc">Center x.</param>
        /// <param name="yc">Center y.</param>
        /// <param name="angle">Angle in degrees.</param>
        public void Rotate(double xc, double yc, double angle)
        {
            // Same conversion as the other overload; each region rotates about (xc, yc).
            double rad = angle * Math.PI / 180.0;
            double co = Math.Cos(rad);
            double si = Math.Sin(rad);
            Regions.ForEach(reg => reg.Rotate(xc, yc, co, si));
        }   // Rotate()

        /// <summary>
        /// Fixed 64-byte file header. Only the first 12 bytes hold data: major version, minor
        /// version and region count as Int32 at offsets 0, 4 and 8. The rest stays zero.
        /// </summary>
        private class HeaderCell
        {
            public const int FixedSize = 64;
            private const int IndexMajorVersion = 0;
            private const int IndexMinorVersion = 4;
            private const int IndexRegionCount = 8;

            public HeaderCell()
            {
            }   // HeaderCell()

            public int MajorVersion { get; set; }
            public int MinorVersion { get; set; }
            public int RegionCount { get; set; }

            public void Write(Stream stream)
            {
                byte[] bytes = ToByteArray();
                // The header always goes to the start of the stream, whatever the current
                // position.
                stream.Seek(0, SeekOrigin.Begin);
                stream.Write(bytes, 0, bytes.Length);
            }   // Write()

            public void Read(Stream stream)
            {
                // Reads from the start of the stream, leaving the position at the end of the
                // header bytes for the bound table that follows.
                stream.Seek(0, SeekOrigin.Begin);
                byte[] bytes = new byte[FixedSize];
                stream.Read(bytes, 0, bytes.Length);
                FromByteArray(bytes);
            }   // Read()

            public byte[] ToByteArray()
            {
                byte[] bytes = new byte[FixedSize];
                // A BinaryWriter over a MemoryStream on the fixed array fills the array in place,
                // so the returned bytes hold the written values followed by zeros.
                BinaryWriter writer = new BinaryWriter(new MemoryStream(bytes));
                writer.Seek(0, SeekOrigin.Begin);
                writer.Write(MajorVersion);
                writer.Write(MinorVersion);
                writer.Write(RegionCount);
                return bytes;
            }   // ToByteArray()

            public void FromByteArray(byte[] bytes)
            {
                // Reads back at the same offsets that ToByteArray writes.
                MajorVersion = BitConverter.ToInt32(bytes, IndexMajorVersion);
                MinorVersion = BitConverter.ToInt32(bytes, IndexMinorVersion);
                RegionCount = BitConverter.ToInt32(bytes, IndexRegionCount);
            }   // FromByteArray()
        }   // HeaderCell

        /// <summary>
        /// One 28-byte record per region: seven Int32 values in the order Left, Top, Width, Height,
        /// ClassID, Offset, Size. Write and Read work at the stream's current position, so the
        /// records follow one another.
        /// </summary>
        private class BoundCell
        {
            public int Left { get; set; }
            public int Top { get; set; }
            public int Width { get; set; }
            public int Height { get; set; }
            public int ClassID { get; set; }
            public int Offset { get; set; }
            public int Size { get; set; }

            public void Write(Stream stream)
            {
                byte[] bytes = ToByteArray();
                stream.Write(bytes, 0, bytes.Length);
            }   // Write()

            public void Read(Stream stream)
            {
                int headerSize = 7 * sizeof(int);
                byte[] bytes = new byte[headerSize];
                stream.Read(bytes, 0, bytes.Length);
                FromByteArray(bytes);
            }   // Read()

            public byte[] ToByteArray()
            {
                byte[] bytes = new byte[7 * sizeof(int)];
                BinaryWriter writer = new BinaryWriter(new MemoryStream(bytes));
                writer.Write(Left);
                writer.Write(Top);
                writer.Write(Width);
                writer.Write(Height);
                writer.Write(ClassID);
                writer.Write(Offset);
                writer.Write(Size);
                return bytes;
            }   // ToByteArray()

            public void FromByteArray(byte[] bytes)
            {
                // Offsets 0 to 24 in steps of 4, the order in which ToByteArray writes.
                Left = BitConverter.ToInt32(bytes, 0 * sizeof(int));
                Top = BitConverter.ToInt32(bytes, 1 * sizeof(int));
                Width = BitConverter.ToInt32(bytes, 2 * sizeof(int));
                Height = BitConverter.ToInt32(bytes, 3 * sizeof(int));
                ClassID = BitConverter.ToInt32(bytes, 4 * sizeof(int));
                Offset = BitConverter.ToInt32(bytes, 5 * sizeof(int));
                Size = BitConverter.ToInt32(bytes, 6 * sizeof(int));
            }   // FromByteArray()
        }   // BoundCell

        /// <summary>
        /// Body of one region: its inner-region count, then, for the outer contour and each inner
        /// contour, the crack count, start point and packed crack array.
        /// </summary>
        private class RegionCell
        {
            public byte[] Buffer { get; set; }
            public int BufferSize { get; set; }

            public void Write(Stream stream)
            {
                stream.Write(Buffer, 0, BufferSize);
            }   // Write()

            /// <summary>
            /// Seeks to an absolute file offset, so bodies can be read in any order.
            /// </summary>
            public void Read(Stream stream, int offset, int size, Region2d reg)
            {
                byte[] bytes = new byte[size];
                stream.Seek(offset, SeekOrigin.Begin);
                stream.Read(bytes, 0, size);
                FromByteArray(bytes, reg);
            }   // Read()

            public byte[] ToByteArray(Region2d reg)
            {
                int count1 = reg.Count;
                // Int32 count: one for count1 plus three (crack count, StartX, StartY) for each of
                // the count1 + 1 contours, which gives 4 + 3 × count1.
                int size1 = 4 + 3 * count1;   // Int32 * 3
                int crackCount = 0;
                for (int i = 0; i <= count1; i++)
                {
                    Region2d regSrc = (i == 0) ? reg : reg[i - 1];
                    crackCount += regSrc.CrackCountPacked; // UInt16 * CrackCount
                }   // i
                // Two holes give size1 10, that is 40 bytes, and packed arrays of 5, 3 and 3
                // entries add 22 bytes, for 62 in all.
                BufferSize = size1 * 4 + crackCount * 2;
                Buffer = new byte[BufferSize];
                BinaryWriter writer = new BinaryWriter(new MemoryStream(Buffer));
                writer.Write(count1);
                for (int i = 0; i <= count1; i++)
                {
                    Region2d regSrc = (i == 0) ? reg : reg[i - 1];
                    // The unpacked crack count is stored, and the reader derives the packed length
                    // from it with CrackCount2CrackCountPacked, so that conversion must agree with
                    // CrackCountPacked.
                    writer.Write(regSrc.CrackCount);
                    writer.Write(regSrc.StartX);
                    writer.Write(regSrc.StartY);
                    int count2 = regSrc.CrackCountPacked;
                    ushort[] cracksPacked = regSrc.CracksPacked;
                    for (int j = 0; j < count2; j++)
                    {
                        writer.Write(cracksPacked[j]);
                    }   // j
                }   // i

                return Buffer;
            }   // ToByteArray()

            public void FromByteArray(byte[] bytes, Region2d reg)
            {
                int index = 0;
                int count1 = BitConverter.ToInt32(bytes, index);
                index += sizeof(Int32);
                // Each of the count1 + 1 contours needs at least 12 bytes for its three Int32
                // values; in a 44-byte body, 40 bytes follow the count, so count1 may be at most
                // 2.
                if (count1 < 0 || ((long)count1 + 1) * 3 * sizeof(Int32) > bytes.Length - index)
                {
                    throw new InvalidDataException("The inner region count in the file is out of range.");
                }   // count1 out of range
                for (int i = 0; i <= count1; i++)
                {
                    int crackCount = BitConverter.ToInt32(bytes, index);
                    index += sizeof(Int32);
                    int startX = BitConverter.ToInt32(bytes, index);
                    index += sizeof(Int32);
                    int startY = BitConverter.ToInt32(bytes, index);
                    index += sizeof(Int32);
                    int countPacked = Region2d.CrackCount2CrackCountPacked(crackCount);
                    // The packed array must fit in the bytes that remain.
                    if (countPacked < 0 || (long)countPacked * sizeof(UInt16) > bytes.Length - index)
                    {
                        throw new InvalidDataException("The crack count in the file is out of range.");
                    }   // countPacked out of range
                    ushort[] cracksPacked = new ushort[countPacked];
                    for (int j = 0; j < countPacked; j++)
                    {
                        ushort crack = BitConverter.ToUInt16(bytes, index);
                        index += sizeof(UInt16);
                        cracksPacked[j] = crack;
                    }   // j
                    // A contour with no cracks is skipped; contour 0 fills reg, and later ones are
                    // created as inner regions through reg.Add().
                    if (crackCount >= 1)
                    {
                        Region2d regNew;
                        if (i == 0)
                        {
                            regNew = reg;
                        }   // i == 0
                        else
                        {
                            regNew = reg.Add();
                        }   // i != 0
                        regNew.SetCracksPacked(
                            cracksPacked,
                            crackCount,
                            startX,
                            startY
                            );
                    }   // crackCount >= 1
                }   // i
            }   // FromByteArray()
        }   // RegionCell
        #endregion Region methods
    }   // Regions2d
}   // Zenlelio.Micro.Analyzing.Regions
