/*
 * Keeps the settings of a measurement frame (border mode, complement, maximize) together with the
 * graphic layer of drawn shapes, and derives merged regions and processing flags from them on
 * demand. Three counters drive the caching. Touch bumps a general count used for image caching.
 * Region-affecting setters bump a region count that Graphics2Roi compares with its last seen value
 * before rebuilding Regions. Mode-affecting setters bump a flags count that UpdateProcessingFlags
 * compares before recomputing CanProcessOnTheFly and ProcessFilterMode. Split turns the shapes
 * into one MeasureFrame per region, each carrying its piece in AnalyzeRegion and the summed area
 * of all pieces, while Copy, Clone and CloneLight share the field copy in Copy1.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using Zenlelio.Micro;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Graphics;
using System.ComponentModel;
using Zenlelio.Micro.Analyzing;

namespace Zenlelio.Micro.Analyzing.Regions
{
    /// <summary>
    /// Image related properties for measure, for example frame, boundary mode etc.
    /// </summary>
    public class MeasureFrame : INotifyPropertyChanged, ICloneable, IXPersistable
    {
        // cache for the rectangular measure region, an older version can be restored too.
        Regions2d regions;
        // Used in case of complement, this is the oppsite of the region above (it is not part of the serialization), this way reording region from Cki load can be kept.
        Region2d analyzeRegion;

        /// <summary>
        /// Derived from frameMode by the FrameMode setter; only Copy1 writes them otherwise,
        /// copying them straight from another frame.
        /// </summary>
        bool isFrameCut;
        bool isFrameInsideOnly;
        bool isFrameMaximize;
        bool isFrameMultiple;
        bool isFrameTouchedOnly;
        /// <summary>
        /// Simple buildin data modification tracking. It is increased on data content modification.
        /// </summary>
        int modificationCount;
        /// <summary>
        /// Only modification that require region recontruction should have an effect.
        /// </summary>
        int modificationCountRegionsInside;
        /// <summary>
        /// Last region counter value seen by Graphics2Roi; it starts at -1 so the first read of
        /// Regions always builds them.
        /// </summary>
        int modificationCountRegionsInsideLast;
        /// <summary>
        /// Flags e.g. ProcessFilterMode that define how to process.
        /// </summary>
        int modificationCountProcessingFlags;
        /// <summary>
        /// Last flags counter value seen by UpdateProcessingFlags; it starts at -1 so the first
        /// query always computes the flags.
        /// </summary>
        int modificationCountProcessingFlagsLast;

        /// <summary>
        /// Created lazily by the GraphicLayer getter; IsProcessCircle and MaximizeFrame read this
        /// field directly and do nothing while it is still null.
        /// </summary>
        GraphicLayer graphicLayer;
        // Frame is only stored for validation. 
        double left;
        /// <summary>
        /// These are only changed through the Left, Top, Width and Height setters, which raise
        /// PropertyChanged but bump none of the counters, so moving the frame does not rebuild
        /// Regions.
        /// </summary>
        double top;
        double width;
        double height;
        /// <summary>
        /// Access to the frame of measurements.
        /// All the other properties store a redundant representation for better code readablility.
        /// </summary>
        FrameMode frameMode;
        /// <summary>
        /// Image width is set on loading cki files.
        /// </summary>
        int imageWidth;
        /// <summary>
        /// Image height is set on loading cki files.
        /// </summary>
        int imageHeight;
        /// <summary>
        /// Used as the single region for an empty layer, as the outer boundary in complement mode,
        /// and as the offset in Translate and IsInsideImage.
        /// </summary>
        Int32Rect roi;
        /// <summary>
        /// Used in case of rectangular selection with iterative run (selecting several frames).
        /// Contains an area accross all the frames, to allow relative to image area calculation, otherwise it is equal to current region area.
        /// </summary>
        double areaOfAllFrames;

        /// <summary>
        /// Every assignment bumps the region and flags counters, even when the value is the same.
        /// </summary>
        bool complement;
        /// <summary>
        /// Both are caches filled by UpdateProcessingFlags and returned by their getters after a
        /// recompute check.
        /// </summary>
        bool canProcessOnTheFly;
        ProcessFilterModes processFilterMode;
        /// <summary>
        /// The chord caches are only stored and returned here; nothing in this class reads or fills
        /// them.
        /// </summary>
        ChordListHarp contourHarp;
        ChordListHarp frameHarp;

        /// <summary>
        /// Only stored and returned; Copy1 does not copy it.
        /// </summary>
        TileNeighborCodes neighbors;

        /// <summary>
        /// The mode goes through the property so the derived flags and counters follow, which
        /// happens whenever the field does not already hold Cut; the Last counters at -1 force the
        /// first lazy rebuilds.
        /// </summary>
        public MeasureFrame()
        {
            FrameMode = FrameMode.Cut;
            this.modificationCount = 0;
            modificationCountRegionsInside = 0;
            modificationCountRegionsInsideLast = -1;
            modificationCountProcessingFlags = 0;
            modificationCountProcessingFlagsLast = -1;
        }

        /// <summary>
        /// Invokes property changed callbacks.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /////////////////////////////////////////////////////////////////////////////////////
        // MeasureFrame Mode
        /////////////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// property accessor of FrameMode.
        /// </summary>
        public FrameMode FrameMode
        {
            get
            {
                return frameMode;
            }
            set
            {
                // The same value returns early, so no counter moves and no PropertyChanged is
                // raised.
                if (frameMode == value)
                {
                    return;
                }
                frameMode = value;
                // Each case sets all three flags so at most one derived mode holds; InsideOn
                // clears them all, which IsFrameInsideOn reads as true. A value outside these four
                // cases leaves the previous flags in place.
                switch (frameMode)
                {
                    case FrameMode.Cut:
                        isFrameCut = true;
                        isFrameInsideOnly = false;
                        isFrameTouchedOnly = false;
                        break;
                    case FrameMode.Inside:
                        isFrameCut = false;
                        isFrameInsideOnly = true;
                        isFrameTouchedOnly = false;
                        break;
                    case FrameMode.TouchedOnly:
                        isFrameCut = false;
                        isFrameInsideOnly = false;
                        isFrameTouchedOnly = true;
                        break;
                    case FrameMode.InsideOn:
                        isFrameCut = false;
                        isFrameInsideOnly = false;
                        isFrameTouchedOnly = false;
                        break;
                }
                // A mode change bumps the general and flags counters but not the region counter,
                // since Graphics2Roi builds the same regions for every mode.
                Touch();
                TouchProcessingFlags();
                OnPropertyChanged("FrameMode");
            }
        }

        /// <summary>
        /// If enabled, measurement is done outside of defined frame.
        /// </summary>
        public bool Complement
        {
            get
            {
                return complement;
            }
            set
            {
                // There is no equality check and no PropertyChanged; Graphics2Roi builds a
                // different shape for complement, so the region counter must move.
                complement = value;
                TouchModificationCountRegionsInside();
                TouchProcessingFlags();
            }
        }

        /// <summary>
        /// MeasureFrame mode cut.
        /// </summary>
        public bool IsFrameCut
        {
            get { return isFrameCut; }
        }

        /// <summary>
        /// MeasureFrame mode inside.
        /// </summary>
        public bool IsFrameInsideOnly
        {
            get { return isFrameInsideOnly; }
        }

        /// <summary>
        /// MeasureFrame mode touched only.
        /// </summary>
        public bool IsFrameTouchedOnly
        {
            get { return isFrameTouchedOnly; }
        }

        /// <summary>
        /// MeasureFrame mode inside on.
        /// </summary>
        public bool IsFrameInsideOn
        {
            // Traced: InsideOn clears all three flags so the first term is true; TouchedOnly makes
            // the second term true; Cut and Inside give false.
            get { return (!isFrameCut && !isFrameInsideOnly) || isFrameTouchedOnly; }
        }

        /// <summary>
        /// True if this is an inside only or cut measure frame. This one is used to simplify frame calculation.
        /// </summary>
        public bool CanFrameBoundingBoxTrace
        {
            // Cut and Inside give true; InsideOn and TouchedOnly give false.
            get { return isFrameCut || isFrameInsideOnly; }
        }

        /// <summary>
        /// Used with image cashing.
        /// </summary>
        public int ModificationCount
        {
            get { return modificationCount; }
        }

        /// <summary>
        /// Calcualted from empty region and graphic layer.
        /// </summary>
        public bool IsWholeImage
        {
            get
            {
                // ensure graphic elements are up to date
                Graphics2Roi();
                // Returns true only when the rebuilt Regions collection holds no region.
                return Regions.Count <= 0;
            }
            set
            {
                // Assigning false clears nothing: it only bumps the flags counter and raises the
                // event. Assigning true also bumps the general counter and empties both the
                // regions and the layer elements.
                if (value)
                {
                    // clear all regions, graphics and GraphicElements
                    Touch();
                    this.Regions.Clear();
                    this.GraphicLayer.Elements.Clear();
                }
                TouchProcessingFlags();
                OnPropertyChanged("IsWholeImage");
            }
        }

        /// <summary>
        /// property accessor of IsFrameMaximize.
        /// </summary>
        public bool IsFrameMaximize
        {
            get { return isFrameMaximize; }
            set
            {
                // Only a real change bumps the general counter and raises the event; the frame
                // values below are reassigned either way.
                if (isFrameMaximize != value)
                {
                    isFrameMaximize = value;
                    Touch();
                    OnPropertyChanged("IsFrameMaximize");
                }
                if (isFrameMaximize)
                {
                    // Maximizing moves the origin to zero and keeps the stored size, so the frame
                    // starts at the image corner.
                    Left = 0;
                    Top = 0;
                    Width = width;
                    Height = height;
                    return;
                }
                Left = left;
                Top = top;
                Width = width;
                Height = height;
            }
        }

        /// <summary>
        /// property accessor of IsFrameMultiple.
        /// </summary>
        public bool IsFrameMultiple
        {
            get { return isFrameMultiple; }
            set
            {
                // Only a real change touches and notifies; Copy1 does not copy this flag.
                if (isFrameMultiple != value)
                {
                    isFrameMultiple = value;
                    Touch();
                    OnPropertyChanged("IsFrameMultiple");
                }
            }
        }

        /// <summary>
        /// If process can be done during data scan even without image buffer caching.
        /// </summary>
        public bool CanProcessOnTheFly 
        {
            get
            {
                // Recomputes only if the flags counter moved since the last computation.
                // UpdateProcessingFlags assigns through the internal setter, which writes the
                // field without calling this getter again.
                UpdateProcessingFlags();
                return canProcessOnTheFly;
            }
            internal set { canProcessOnTheFly = value;}
        }

        /// <summary>
        /// If process can be done during scan than PostWholeImageInside else PostInsideOn.
        /// </summary>
        internal ProcessFilterModes ProcessFilterMode 
        {
            get 
            {
                // This uses the same lazy recompute as CanProcessOnTheFly, and both values are
                // always refreshed together.
                UpdateProcessingFlags();
                return processFilterMode;
            } 
            set { processFilterMode = value;}
        }

        /// <summary>
        /// RectangleROI, not empty only in case of MeasureFrame mode rectangle or ellipse.
        /// </summary>
        public Int32Rect Roi
        {
            get { return roi; }
            
            set
            {
                // Comparing each component avoids bumping the region counter, and so rebuilding
                // Regions, when an equal rectangle is assigned again.
                var old = Roi;
                // A workaround to reduce declaring as modified when it is not.
                if (old.Width != value.Width || old.Height != value.Height || old.X != value.X || Roi.Y != value.Y)
                {
                    this.roi = value;
                    TouchModificationCountRegionsInside();
                }
            }
        }

        /// <summary>
        /// Helper to easy get rfame as region.
        /// </summary>
        public Region2d GetRoiRectangle()
        {
            // A new region is built on every call, so callers may change it without affecting this
            // frame.
            var reg = new Region2d();
            reg.SetRectangle(Roi);
            return reg;
        }

        /// <summary>
        /// Image width is stored for release build assertions.
        /// </summary>
        public int ImageWidth
        {
            get { return imageWidth; }
            set { imageWidth = value; }
        }

        /// <summary>
        /// Image height is stored for release build assertions.
        /// </summary>
        public int ImageHeight
        {
            get { return imageHeight; }
            set { imageHeight = value; }
        }


        /// <summary>
        /// Contour chord caching.
        /// </summary>
        internal ChordListHarp ContourHarp
        {
            get { return contourHarp; }
            set { contourHarp = value; }
        }

        /// <summary>
        /// frame chord caching.
        /// </summary>
        internal ChordListHarp FrameHarp
        {
            get { return frameHarp; }
            set { frameHarp = value; }
        }

        /// <summary>
        /// Measurement are it is calculated from graphic layer, wiper.
        /// </summary>
        public Regions2d Regions
        {
            get
            {
                // Created on first use so the getter never returns null. Graphics2Roi then
                // refreshes the contents; it calls this getter itself, and its counter guard stops
                // the nested call.
                if (regions == null)
                {
                    regions = new Regions2d(string.Empty, 0);
                }
                // ensure graphic elements are up to date
                Graphics2Roi();
                return regions;
            }
        }

        /// <summary>
        /// Used in case of complement with Cki loading.
        /// </summary>
        internal Region2d AnalyzeRegion
        {
            // Split sets this to the piece of area a split frame measures; Area reads it, and
            // Copy1 copies it by reference.
            get { return analyzeRegion; }
            set { analyzeRegion = value; }
        }

        /// <summary>
        /// Graphics are persistent with one GraphicElement, dual instance with region are cross linked, changing one change the other.
        /// </summary>
        public GraphicLayer GraphicLayer
        {
            get
            {
                if (graphicLayer == null)
                {
                    graphicLayer = new GraphicLayer();
                }
                return graphicLayer;
            }
            set
            {
                // Assigning a new layer bumps the region counter so Regions are rebuilt from it;
                // editing elements inside the existing layer does not.
                graphicLayer = value;
                TouchModificationCountRegionsInside();
            }
        }

        /// <summary>
        /// Left property should be gotten from GraphicElements, but changing left should result in changing graphic elements.
        /// </summary>
        public double Left
        {
            get { return left; }
            set
            {
                if (left != value)
                {
                    left = value;
                    OnPropertyChanged("Left");
                }
            }
        }

        /// <summary>
        /// Top property should be gotten from GraphicElements, but changing top should result in changing graphic elements.
        /// </summary>
        public double Top
        {
            get { return top; }
            set
            {
                if (top != value)
                {
                    top = value;
                    OnPropertyChanged("Top");
                }
            }
        }

        /// <summary>
        /// Width property should be gotten from GraphicElements, but changing width should result in changing graphic elements.
        /// </summary>
        public double Width
        {
            get { return width; }
            set
            {
                if (width != value)
                {
                    width = value;
                    OnPropertyChanged("Width");
                }
            }
        }

        /// <summary>
        /// Height property should be gotten from GraphicElements, but changing height should result in changing graphic elements.
        /// </summary>
        public double Height
        {
            get { return height; }
            set
            {
                if (height != value)
                {
                    height = value;
                    OnPropertyChanged("Height");
                }
            }
        }

        /// <summary>
        /// Used in case of rectangular selection with iterative run (selecting several frames).
        /// </summary>
        public double AreaOfAllFrames
        {
            get { return areaOfAllFrames; }
            set { areaOfAllFrames = value; }
        }


        /// <summary>
        /// Area of current frame.
        /// </summary>
        public double Area
        {
            get
            {
                // Without an AnalyzeRegion the area is the image size, e.g. 1000 by 800 gives
                // 800000; the product is formed in double.
                if (AnalyzeRegion == null)
                {
                    return (double)ImageWidth * ImageHeight;
                }
                return AnalyzeRegion.Area;
            }
        }

        /// <summary>
        /// If true regions have cwsw topolgy.
        /// </summary>
        public TileNeighborCodes Neighbors
        {
            get { return neighbors; }
            set { neighbors = value; }
        }

        /// <summary>
        /// True if circle on whole image measurement
        /// </summary>
        public bool IsProcessCircle
        {
            get
            {
                // Reads the field rather than the property, so no empty layer is created; the
                // result is true only for a layer with exactly one element that is a
                // CircleGraphics.
                GraphicLayer layer = graphicLayer;
                if (layer == null)
                {
                    return false;
                }
                GraphicElementCollection collection = layer.Elements;
                if (collection.Count != 1)
                {
                    return false;
                }
                GraphicElement element = collection[0];
                CircleGraphics ellipse = element as CircleGraphics;
                if( ellipse == null)
                {
                    return false;
                }
                return true;
            }
        }

        //////////////////////////////////////////////////////////////////////////////////
        // Modification handling
        //////////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Calls this function after any change in the data, tracks modification for image caching. 
        /// For instance in WiperMeasure::setWipeMode after modification of any stored some data are cleared as a barrier to handle correct behavior.
        /// </summary>
        public void Touch()
        {
            // Only the general counter moves; regions and processing flags are not marked stale by
            // this call.
            modificationCount++;
        }

        /// <summary>
        /// Clear graphics and modification flag.
        /// </summary>
        public void Clear()
        {
            // Emptying the layer and bumping the region counter makes Graphics2Roi take its
            // empty-layer path, which leaves the single Roi rectangle in Regions.
            this.GraphicLayer.Elements.Clear();
            TouchModificationCountRegionsInside();
            Graphics2Roi();
        }

        /// <summary>
        /// Translate region and and Roi by Roi.Left.
        /// </summary>
        public void Translate()
        {
            // The Regions getter may rebuild first; then the regions move by minus the Roi origin.
            // Roi itself is not changed, so each call shifts again: e.g. Roi X 100 and Left 120
            // give Left 20, and a second call gives -80.
            this.Regions.Translate(-this.Roi.X, -this.Roi.Y);
            this.Left = this.Left - this.Roi.X;
            this.Top = this.Top - this.Roi.Y;
        }

        /// <summary>
        /// Maximize the Measure frame, graphics to original Frame dimentions. 
        /// 
        /// This may be used in case of cut region processing.
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public void MaximizeFrame(double width, double height)
        {
            // Uses the field directly, so a frame whose layer was never created stays unchanged.
            GraphicLayer layer = graphicLayer;
            if (layer == null)
            {
                return;
            }
            bool done = false;
            GraphicElementCollection collection = layer.Elements;
            if (collection.Count == 1)
            {
                GraphicElement element = collection[0];
                CircleGraphics circle = element as CircleGraphics;
                if (circle != null)
                {
                    // For a single circle, e.g. 640 by 480 gives center 320,240 and a third
                    // argument of 240, half the smaller side.
                    double diameter = Math.Min(width, height) / 2.0;
                    circle.SetCircle(width / 2, height / 2, diameter);
                    done = true;
                }
            }
            if (!done)
            {
                // Any other layer, whether empty or holding several elements, is replaced by one
                // rectangle at 0,0 with width and height one less, e.g. 639 by 479 for 640 by 480.
                layer.Elements.Clear();
                RectangleGraphics rect = new RectangleGraphics();
                if (rect != null)
                {
                    layer.Elements.Add(rect);
                    rect.Left = 0;
                    rect.Top = 0;
                    rect.Width = width - 1;
                    rect.Height = height - 1;
                    done = true;
                }
            }
            // Regions are rebuilt here only if the region counter has moved since the last build.
            Graphics2Roi();
        }
        /// <summary>
        /// Takes the same steps as MaximizeFrame: a centered circle for a single circle element,
        /// otherwise one rectangle covering the given size.
        /// </summary>
        public void MaximizeFrame1(double width, double height)
        {
            GraphicLayer layer = graphicLayer;
            if (layer == null)
            {
                return;
            }
            bool done = false;
            GraphicElementCollection collection = layer.Elements;
            if (collection.Count == 1)
            {
                GraphicElement element = collection[0];
                CircleGraphics circle = element as CircleGraphics;
                if (circle != null)
                {
                    double diameter = Math.Min(width, height) / 2.0;
                    circle.SetCircle(width / 2, height / 2, diameter);
                    done = true;
                }
            }
            if (!done)
            {
                layer.Elements.Clear();
                RectangleGraphics rect = new RectangleGraphics();
                if (rect != null)
                {
                    layer.Elements.Add(rect);
                    rect.Left = 0;
                    rect.Top = 0;
                    rect.Width = width - 1;
                    rect.Height = height - 1;
                    done = true;
                }
            }
            Graphics2Roi();
        }

        /// <summary>
        /// True if the bounding box of the region, shifted by the Roi origin, lies strictly within the frame.
        /// </summary>
        /// <param name="reg"></param>
        /// <returns></returns>
        public bool IsInsideImage(Region2d reg)
        {
            int x, y, boxWidth, boxHeight;
            // The box comes in Roi-relative coordinates, so the Roi origin is added before it is
            // compared with the frame.
            reg.GetBoundingRectangle(out x, out y, out boxWidth, out boxHeight);
            x += this.Roi.X;
            y += this.Roi.Y;
            // All comparisons are inclusive, so a box touching the frame counts as outside; the
            // right and bottom edges are compared with Width and Height. Example: with Roi origin
            // 0,0 and Left 0, a box at x 0 gives x <= Left, so the result is false.
            bool outside = x <= this.Left || y <= this.Top || x + boxWidth >= this.Width || y + boxHeight >= this.Height;
            return !outside;
        }

        /// <summary>
        /// Set the frame to the size of the image.
        /// </summary>
        /// <param name="image"></param>
        public void SetFrame(ImageAccessor image)
        {
            // Goes through the setters, raising PropertyChanged for each changed value but bumping
            // no counter.
            this.Left = 0;
            this.Top = 0;
            this.Width = image.Bounds.SizeX;
            this.Height = image.Bounds.SizeY;
        }

        /// <summary>
        /// Set the frame to the given size, starting at the origin.
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public void SetFrame(int width, int height)
        {
            this.Left = 0;
            this.Top = 0;
            this.Width = width;
            this.Height = height;
        }

        /// <summary>
        /// Set the frame position and size.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="top"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public void SetFrame(int left, int top, int width, int height)
        {
            this.Left = left;
            this.Top = top;
            this.Width = width;
            this.Height = height;
        }

        /// <summary>
        /// Used in processing data from a whole image and sum subresults using a cw graph operator.
        /// Split this region into regions defined by the passed in rect and spanned regions.
        /// This one is used to limit the region to the scanned region and split it into the spanned region.
        /// Image data may be spanned, i.e. may span between image tiles, but we need to cut the overlap and procure measurement only withing image tile.
        /// This is done after scanning and since only clip rectangle is passed in some functionality duplication has to be taken.
        /// </summary>
        /// <param name="clipRect"></param>
        /// <param name="union"></param>
        /// <returns></returns>
        public List<MeasureFrame> Split(Int32Rect clipRect, bool union = false)
        {
            List<MeasureFrame> result = new List<MeasureFrame>();
            Region2d clipRectRegion = new Region2d();
            clipRectRegion.SetRectangle(clipRect);
            // Replacing the layer with a clone bumps the region counter, so this frame rebuilds
            // its Regions on the next read.
            this.GraphicLayer = this.GraphicLayer.Clone();
            // split according to graphic layer, 
            GraphicElementCollection collection = this.GraphicLayer.Elements;
            if (collection != null)
            {
                // Circle requires union, since it is per definition contained in rectangle, but due to circle shape get split into pieces by artefact of rounding. Default behavior is rectangular based Meander scanning, but one would expect it is done in x y plane. 
                if (union)
                {
                    // Common code to all, create regions, if mode is ellipse and complement area is zero do special way calcultion of region based on clip rectangle.
                    if (this.IsFrameMaximize && collection.Count == 1)
                    {
                        GraphicElement element = this.graphicLayer.Elements[0];
                        CircleGraphics ellipse = element as CircleGraphics;
                        if (ellipse != null)
                        {
                            // For a maximized single circle, the ellipse is fitted into the clip
                            // rectangle: e.g. 640 by 480 gives radius 240, center 320,240 and
                            // SetEllipse(80, 0, 480, 480). This one frame is returned with its
                            // area set here, so the summing step below is skipped.
                            int diameter = clipRect.Width;
                            int height = clipRect.Height;
                            double radiusDouble = Math.Min(diameter, height) / 2.0;

                            double xc = diameter / 2.0;
                            double yc = height / 2.0;
                            Region2d region = new Region2d();
                            region.SetEllipse((int)(xc - radiusDouble), (int)(yc - radiusDouble), 2 * radiusDouble, 2 * radiusDouble);
                            var item = new MeasureFrame();
                            item.Copy1(this);
                            item.AnalyzeRegion = region;
                            item.AreaOfAllFrames = region.Area;
                            result.Add(item);
                            AreaOfAllFrames = region.Area;
                            return result;
                        }
                    }

                    Regions2d directRegions = new Regions2d();
                    // Build individual regions.
                    foreach (GraphicElement element in collection)
                    {
                        // Every element becomes its own region before Merge combines them against
                        // the Roi, so overlapping shapes are counted once.
                        Region2d region1 = Regions2dOperations.CreateRegionFromGraphics(element);
                        directRegions.Add(region1);
                    }
                    // Here regions indivdual regions get merged into directed graph ( each on ewill be guaranteed to have unique number of left turns and one direction chain).
                    Int32Rect roi = Roi;
                    Region2d roiRegion = new Region2d();
                    roiRegion.SetRectangle(roi);

                    Regions2d merged = Regions2dOperations.Merge(directRegions, roi);
                    // With complement, the pieces of the Roi rectangle left after removing the
                    // merged shapes become the frames; without it, the merged shapes themselves
                    // do.
                    if (this.Complement)
                    {
                        // Only do differece clip rect with merge.
                        Regions2d difference = Regions2dOperations.Difference(roiRegion, merged);
                        // Split, each on into individual frame.
                        foreach (Region2d region in difference.Regions)
                        {
                            // Each frame copies this frame's settings through Copy1 and gets no
                            // graphic layer of its own.
                            var item = new MeasureFrame();
                            item.Copy1(this);
                            item.AnalyzeRegion = region;
                            result.Add(item);
                        }
                    }
                    else
                    {
                        // Split, each on into individual frame.
                        foreach (Region2d region in merged.Regions)
                        {
                            var item = new MeasureFrame();
                            item.Copy1(this);
                            item.AnalyzeRegion = region;
                            result.Add(item);
                        }
                    }
                }
                else
                {
                    // Without union, every element gives one frame, so overlapping shapes are
                    // measured in each frame that covers them, and their areas add up in the sum
                    // below.
                    foreach (GraphicElement element in collection)
                    {
                        Region2d region = Regions2dOperations.CreateRegionFromGraphics(element);
                        var item = new MeasureFrame();
                        item.Copy1(this);
                        item.AnalyzeRegion = region;
                        result.Add(item);
                    }
                }
            }
            // In case of no hole we still need region of 1.
            if (result.Count == 0 && collection.Count == 0)
            {
                // An empty layer still yields one frame, covering the whole Roi rectangle.
                Region2d reg = new Region2d();
                reg.SetRectangle(this.Roi);
                var item = new MeasureFrame();
                item.Copy1(this);
                item.AnalyzeRegion = reg;
                result.Add(item);
            }
            // Another step is sum up areas of a total frame regions, this one could be ignored for complement region (area calculation is not affected since still regions are generated as 1 big and holes).
            {
                // Every frame, and this one, gets the sum of all piece areas; e.g. pieces of 100
                // and 250 give 350 on each.
                double area = 0.0;
                foreach (MeasureFrame frame in result)
                {
                    area += frame.AnalyzeRegion.Area;
                }
                foreach (MeasureFrame frame in result)
                {
                    frame.AreaOfAllFrames = area;
                }
                // This is more of an informative value, save all frames area at each frame.
                AreaOfAllFrames = area;
                return result;
            }

        }

        /// <summary>
        /// Copy region stuff.
        /// </summary>
        /// <param name="src"></param>
        private void Copy1(MeasureFrame src)
        {
            // The mode flags are written to fields, bypassing the FrameMode setter, so no counters
            // move and no mode event is raised for them.
            this.frameMode = src.FrameMode;
            this.isFrameCut = src.IsFrameCut;
            this.isFrameInsideOnly = src.IsFrameInsideOnly;
            this.isFrameMaximize = src.IsFrameMaximize;
            this.isFrameTouchedOnly = src.IsFrameTouchedOnly;
            this.complement = src.Complement;
            // The frame geometry goes through the setters and raises PropertyChanged; Roi bumps
            // the region counter only if it differs.
            this.Left = src.Left;
            this.Top = src.Top;
            this.Width = src.Width;
            this.Height = src.Height;
            this.Roi = src.Roi;
            this.ImageWidth = src.ImageWidth;
            this.ImageHeight = src.ImageHeight;
            // Forces the copy to recompute its processing flags on the next query.
            this.TouchProcessingFlags();
            // The same region instance is shared, not duplicated. The graphic layer,
            // IsFrameMultiple, Neighbors and the chord caches are not copied and keep their
            // defaults.
            this.AnalyzeRegion = src.AnalyzeRegion;
            this.AreaOfAllFrames = src.AreaOfAllFrames;
        }

        public void Copy(MeasureFrame src)
        {
            Copy1(src);
            // The layer is cloned, and assigning it through the property bumps the region counter
            // so the copy rebuilds its own Regions.
            this.GraphicLayer = src.GraphicLayer.Clone();
        }

        /// <summary>
        /// Used in synchronized interation with image cache.
        /// </summary>
        /// <returns></returns>
        internal MeasureFrame CloneLight()
        {
            MeasureFrame clone = new MeasureFrame();
            // No graphic layer is copied, so the clone's getter later creates an empty one and its
            // Regions become just the Roi rectangle.
            clone.Copy1(this);
            return clone;
        }

        /// <summary>
        /// Clone inerface.
        /// </summary>
        /// <returns></returns>
        public virtual object Clone()
        {
            MeasureFrame frame = new MeasureFrame();
            frame.Copy(this);
            return frame;
        }

        /// <summary>
        /// Load from the storage.
        /// </summary>
        /// <param name="st"></param>
        public void LoadFromXml(IXStorage st)
        {
            // Absent elements fall back to InsideOn and false; the values go through their
            // setters, so counters and events fire as they do for user changes.
            this.FrameMode = st.GetConvertedElementValue<FrameMode>("FrameMode", FrameMode.InsideOn);
            this.IsFrameMaximize = st.GetElementValue("IsFrameMaximize", false);
            this.Complement = st.GetElementValue<bool>("Complement", false);
            // The elements are cleared before LoadElementData fills the same layer instance, so
            // loaded shapes replace the old ones instead of adding to them.
            this.GraphicLayer.Elements.Clear();
            st.LoadElementData("GraphicLayer", this.GraphicLayer);
        }

        /// <summary>
        /// Save to the storage, add element and data.
        /// </summary>
        /// <param name="st"></param>
        public void SaveToXml(IXStorage st)
        {
            st.SetConvertedElementValue("FrameMode", this.FrameMode);
            st.SetElementValue("IsFrameTouchedOnly", this.IsFrameTouchedOnly);
            st.SetElementValue("Complement", this.Complement);
            // Bumping the flags counter forces the next flags query to recompute.
            this.TouchProcessingFlags();
            st.SaveAddElementData("GraphicLayer", this.GraphicLayer);
        }

        /// <summary>
        /// Load data from CKIs
        /// </summary>
        /// <param name="st"></param>
        internal void LoadFromXmlCzias(IXStorage st)
        {
            // The data lives under a child element; if that element is missing, the method returns
            // and the current settings are kept.
            st = st.GetElement("MeasureFrame");
            if (st == null)
            {
                return;
            }
            this.FrameMode = st.GetConvertedElementValue<FrameMode>("FrameMode", FrameMode.InsideOn);
            this.IsFrameMaximize = st.GetElementValue<bool>("IsFrameMaximize", false);
            this.Complement = st.GetElementValue<bool>("Complement", false);
            this.GraphicLayer.Elements.Clear();
            st.LoadElementData("GraphicLayer", this.GraphicLayer);
        }

        /// <summary>
        /// Save CKIs type or similar to the storage.
        /// essentially the same as SaveToXml but called by a parent CKX storage, this way simplifying combining data sets.
        /// </summary>
        /// <param name="st"></param>
        internal void SaveToXmlCzias(IXStorage st)
        {
            // Writes under a new child element, the counterpart of LoadFromXmlCzias; a null child
            // skips saving.
            st = st.AddElement("MeasureFrame");
            if (st == null)
            {
                return;
            }
            st.SetConvertedElementValue<FrameMode>("FrameMode", this.FrameMode);
            st.SetElementValue("IsFrameMaximize", this.IsFrameMaximize);
            st.SetElementValue("Complement", this.Complement);
            this.TouchProcessingFlags();
            st.SaveAddElementData("GraphicLayer", this.GraphicLayer);
        }

        ///////////////////////////////////////////////////////////////////////////////
        // Implementation, these one need not be visible by outside classes.
        ///////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Helper.
        /// </summary>
        /// <param name="name"></param>
        protected void OnPropertyChanged(string name)
        {
            // The event is raised only when a handler is attached.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Helper.
        /// </summary>
        void TouchProcessingFlags()
        {
            // Moving this counter away from modificationCountProcessingFlagsLast is what makes
            // UpdateProcessingFlags recompute.
            modificationCountProcessingFlags++;
        }

        /// <summary>
        /// Helper.
        /// </summary>
        void TouchModificationCountRegionsInside()
        {
            // Moving this counter away from modificationCountRegionsInsideLast makes the next
            // Graphics2Roi rebuild Regions.
            modificationCountRegionsInside++;
        }

        /// <summary>
        /// Helper, update processing flags.
        /// </summary>
        void UpdateProcessingFlags()
        {
            // An unchanged counter means both cached values still hold.
            if (modificationCountProcessingFlagsLast == modificationCountProcessingFlags)
            {
                return;
            }
            // support for Sequential Ordered PostImage with inside only (this is pretty common case, many applications like decomminution after grayscale scanning) - for other modes this one kidns of take several times longer than precalculate all data and do standard per image operation.
            if (this.IsFrameInsideOnly)
            {
                // Only Inside mode on the whole image can run on the fly (PostWholeImageInside);
                // IsWholeImage runs Graphics2Roi first, so the region count is current.
                if (this.IsWholeImage)
                {
                    this.CanProcessOnTheFly = true;
                }
                else
                {
                    // Cf. WiperMeasure::makeProcesssCanBeStartedDuringScanning(), default, complement etc.
                    this.CanProcessOnTheFly = false;
                }
            }
            else
            {
                this.CanProcessOnTheFly = false;
            }
            // Traced: whole image with Inside gives PostWholeImageInside; whole image in any other
            // mode, or regions with Inside or Cut, give AppendAll; regions with InsideOn or
            // TouchedOnly give PostInsideOn.
            bool defaultMode = true;
            if (this.IsWholeImage)
            {
                if (this.IsFrameInsideOnly)
                {
                    defaultMode = true;
                }
                else
                {
                    defaultMode = false;
                }
            }
            else if (this.IsFrameInsideOnly)
            {
                defaultMode = false;
            }
            else if (this.IsFrameCut)
            {
                defaultMode = false;
            }
            else
            {
                defaultMode = true;
            }
            if (defaultMode)
            {
                if (this.IsWholeImage)
                {
                    if (this.IsFrameInsideOnly)
                    {
                        this.ProcessFilterMode = ProcessFilterModes.PostWholeImageInside;
                    }
                    else
                    {
                        this.ProcessFilterMode = ProcessFilterModes.PostInsideOn;
                    }
                }
                else
                {
                    this.ProcessFilterMode = ProcessFilterModes.PostInsideOn;
                }
            }
            else
            {
                this.ProcessFilterMode = ProcessFilterModes.AppendAll;
            }
            // Recording the counter marks both cached values as current until the next
            // TouchProcessingFlags.
            modificationCountProcessingFlagsLast = modificationCountProcessingFlags;
        }

        /// <summary>
        /// Implementation for graph primitives.
        /// 
        /// Transform from graphic layer to regions.
        /// </summary>
        private void Graphics2Roi()
        {
            // Nothing that feeds the regions has changed since the last build, so the current
            // Regions stand.
            if (modificationCountRegionsInsideLast == modificationCountRegionsInside)
            {
                return;
            }
            // Recorded before any work, because this.Regions below calls Graphics2Roi again, and
            // the equal counters make that nested call return at once.
            modificationCountRegionsInsideLast = modificationCountRegionsInside;
            if (this.graphicLayer == null || this.graphicLayer.Elements.Count == 0)
            {
                // With no graphics, the only region is the Roi rectangle.
                this.Regions.Clear();
                Region2d region = new Region2d();
                region.SetRectangle(this.Roi);
                this.Regions.Add(region);
                return;
            }
            // Complement needs a non-empty Roi as the outer boundary; with an empty Roi, the
            // shapes are measured as drawn in the else branch.
            if (this.Complement && !this.Roi.IsEmpty)
            {
                Regions2d directRegions = new Regions2d();
                if (this.IsFrameMaximize == true)
                {
                    if (this.graphicLayer.Elements.Count == 1)
                    {
                        GraphicElement element = this.graphicLayer.Elements[0];
                        CircleGraphics ellipse = element as CircleGraphics;
                        if (ellipse != null)
                        {
                            // Maximized single circle: e.g. Roi 640 by 480 gives radius 240,
                            // corner (80, 0) and size arguments 480 and 480. Maximized with any
                            // other layer adds no region, which leaves the whole Roi.
                            Int32Rect roi = this.Roi;
                            int diameter = roi.Width;
                            int height = this.Roi.Height;
                            double radiusDouble = Math.Min(diameter, height) / 2.0;

                            double xc = diameter / 2.0;
                            double yc = height / 2.0;
                            Region2d region = new Region2d();
                            region.SetEllipse((int)(xc - radiusDouble), (int)(yc - radiusDouble), 2 * radiusDouble, 2 * radiusDouble);
                            directRegions.Add(region);
                        }
                    }
                }
                else
                {
                    // Build individual regions.
                    foreach (GraphicElement element in this.graphicLayer.Elements)
                    {
                        Region2d region = new Region2d();
                        Regions2dOperations.InitializeRegionFromGraphics(region, element);
                        directRegions.Add(region);
                    }
                    // Overlapping shapes are merged so each covered area becomes one hole.
                    directRegions = Regions2dOperations.Merger.MergeHarpSortBased(directRegions);
                }
                Region2d roiRegion = new Region2d();
                roiRegion.SetRectangle(this.Roi);
                // Need to invert direction of each region before difference operation.
                for (int i = 0; i < directRegions.Count; i++)
                {
                    // Each shape is added as a child of the Roi region with the Roi's class and
                    // reversed cracks, so it bounds a hole and the Roi minus the shapes remains as
                    // one region.
                    Region2d reg = roiRegion.Add();
                    reg.SetCracks(directRegions[i]);
                    reg.Class = roiRegion.Class;
                    reg.ReverseCracks();
                }
                this.Regions.Clear();
                this.Regions.Add(roiRegion);
            }
            else
            {
                // Clears through the field so nothing is created while it may still be null; the
                // getter below creates it if needed.
                if (this.regions != null)
                {
                    this.regions.Clear();
                }
                // Build individual regions.
                Regions2d result = new Regions2d();
                foreach (GraphicElement element in this.graphicLayer.Elements)
                {
                    Region2d region1 = new Region2d();
                    Regions2dOperations.InitializeRegionFromGraphics(region1, element);
                    result.Add(region1);
                }
                // Merged so that overlapping shapes become one region each before they are added.
                result = Regions2dOperations.Merger.MergeHarpSortBased(result);
                this.Regions.Add(result);
            }
        }
    }
} // namespace Zenlelio.Micro.Analyzing.Regions
