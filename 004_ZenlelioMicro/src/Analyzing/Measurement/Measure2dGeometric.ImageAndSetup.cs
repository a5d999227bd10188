/*
 * Computes geometric features of one segmented region, caches them, and draws overlay graphics in
 * the current Color brush. Each cached result is guarded by a SaveBits mask in saveBits.
 * IsValueUnvalid tells whether a result must be recomputed and requires Region in that case,
 * SetValueValid marks it done, and ResetFeatures, called from both SetImageSize overloads, clears
 * every mask at once. Polygon samples exist in a scaled form using ScaleX and ScaleY and an
 * unscaled form using 1.0, and GetProfilePoints builds a grid of profile points from either one.
 * Row and column chord projections feed the Martin diameters, and Copy and Clone carry over
 * settings and image size but no cached results.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Xml.Serialization;
using Zenlelio.Micro.Analyzing.Interfaces;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Reflection;
using CyriTix;
using System.ServiceModel;

namespace Zenlelio.Micro.Analyzing.Measurement
{
    public partial class Measure2dGeometric : Measure2dBase
    {
        private int feretCount = FeretCountDefault;
        private int fourierCount = 8;

        #region GeomCache members

        /// <summary>
        /// Validity flags for cached results, combined in saveBits. Some members are masks made of
        /// several bits: Moments3_1 = 0x0E covers 0x02, 0x04 and 0x08, so it counts as valid only
        /// when all three are set, and it includes Moments1_1 and Moments2_1. FeretGroup likewise
        /// covers six independent flags. The type is ulong because the highest flag, PerimConvex1,
        /// uses bit 63.
        /// </summary>
        [Flags]
        private enum SaveBits : ulong
        {
            // --- 1st part: Statistics
            Moments1_1 = 0x02,
            Moments2_1 = 0x06,
            Moments3_1 = 0x0E,

            Perim = 0x20,
            PerimF = 0x40,
            PerimCroft = 0x80,
            PerimCroftF = 0x0100,
            PerimFrame = 0x0200,
            PerimFrameF = 0x0400,
            PerimCroftFrame = 0x0800,
            PerimCroftFrameF = 0x1000,

            // --- 2nd part: Statistics
            Moments0_1 = 0x2000,
            Moments1 = 0x6000,
            Moments2 = 0xE000,
            Moments3 = 0x1E000,

            Moments2C1 = 0x20000,
            Moments3C1 = 0x60000,
            Moments2C = 0x080000,
            Moments3C = 0x180000,

            Ellipse1 = 0x200000,
            Ellipse = 0x0400000,

            MomentsHu1 = 0x0800000,
            MomentsHu = 0x1000000,

            Ferets = 0x02000000,
            Rectangles = 0x04000000,
            ConvexHull = 0x08000000,
            PerimConvex = 0x020000000,
            AreaConvex = 0x040000000,
            FeretMinMax = 0x080000000,

            FeretGroup = Ferets | Rectangles | ConvexHull | PerimConvex | AreaConvex | FeretMinMax,

            MomentsPoly0_1 = 0x0100000000,
            MomentsPoly1_1 = 0x0300000000,
            MomentsPoly2_1 = 0x0700000000,

            MomentsPoly0 = 0x1000000000,
            MomentsPoly1 = 0x3000000000,
            MomentsPoly2 = 0x7000000000,

            MomentsPoly2C1 = 0x08000000000,
            MomentsPoly2C = 0x10000000000,

            // --- Image Processing ---

            PerimPF = 0x020000000000,
            PerimP = 0x040000000000,
            AreaPF = 0x080000000000,
            AreaP = 0x0100000000000,
            Fourier = 0x0200000000000,
            FourierP = 0x0400000000000,
            CircleApprox = 0x0800000000000,
            ChordsX = 0x01000000000000,
            ChordsY = 0x02000000000000,
            PolygonSample = 0x04000000000000,
            PolygonSample1 = 0x08000000000000,
            PerimPF1 = 0x20000000000000,
            PerimP1 = 0x40000000000000,
            RectanglesP = 0x80000000000000,
            FeretsP = 0x100000000000000,
            FeretMinMaxP = 0x200000000000000,
            BoundingRectangleP = 0x400000000000000,
            Rectangles1 = 0x800000000000000,
            Ferets1 = 0x1000000000000000,
            FeretMinMax1 = 0x2000000000000000,
            AreaConvex1 = 0x4000000000000000,
            PerimConvex1 = 0x8000000000000000,
        }

        /// <summary>
        /// Packs a point into one int as (x &lt;&lt; 16) + y. For example (3, 5) gives 196608 + 5 =
        /// 196613, so Y = 196613 &amp; 0xFFFF = 5 and X = 196613 &gt;&gt; 16 = 3. The round trip
        /// holds only when y is in 0..65535 and x fits in 15 bits.
        /// </summary>
        private struct PointPacked32 : IKey32
        {
            int key;
            public PointPacked32(Point32 p) { key = (p.X << 16) + p.Y; }
            public PointPacked32(int x, int y) { key = (x << 16) + y; }

            public int Y { get { return key & 0xFFFF; } }
            public int X { get { return key >> 16; } }

            public int Key { get { return key; } }
        }

        #endregion

        #region Attributes

        private double[] moments1 = new double[10];
        private double[] moments = new double[10];
        private double[] momentsC1 = new double[10];
        private double[] momentsC = new double[10];

        private double[] momentsHu1 = new double[7];
        private double[] momentsHu = new double[7];

        // Polygon Moments
        private double[] momentsPoly1 = new double[10];
        private double[] momentsPoly = new double[10];
        private double[] momentsPolyC1 = new double[10];
        private double[] momentsPolyC = new double[10];

        #endregion

        #region Color Properties

        private System.Windows.Media.Brush color = System.Windows.Media.Brushes.Red;

        [Feature(FeatureGroup.ResultDefinition, FeatureHierarchy.Geometric, true)]
        public System.Windows.Media.Brush Color { get { return color; } set { color = value; } }

        #endregion

        /// <summary>
        /// Chooses the scaled sample when scale is true and the unscaled "1" sample otherwise. It
        /// returns one row per sample coordinate with PolygonSampleWidth points across each row.
        /// The orientation-driven fill, which uses OrientationLut and PolygonSampleWidthDelta, runs
        /// only when orientation bytes exist.
        /// </summary>
        private Point32[,] GetProfilePoints(bool scale)
        {
            Point32[,] prof;
            Point[] coords;
            byte[] orients;

            if (scale) {
                coords = GetPolygonSample();
                orients = GetPolygonSampleOrientation();
            }
            else {
                coords = GetPolygonSample1();
                orients = GetPolygonSampleOrientation1();
            }

            int ncoords = coords.Length;

            prof = new Point32[ncoords, PolygonSampleWidth];
            if (prof == null) {
                return null;
            }

            if (orients != null) {
                ProfilePointsOrient1(prof, coords, ncoords, orients, OrientationLut, PolygonSampleWidthDelta);
            }
            else {
                ProfilePoints(prof, coords, ncoords);
            }

            return prof;

        }

        #region feedback methods

        /// <summary>
        /// Lazily samples the region outline in scaled units into coords and orientations. Nothing
        /// is recomputed while the PolygonSample bit stays set, and IsValueUnvalid throws if Region
        /// is missing at a time when the sample must be rebuilt.
        /// </summary>
        private void UpdatePolygonSample()
        {
            if (IsValueUnvalid(SaveBits.PolygonSample)) {
                Point[] polygon = Region.GetPolygon();

                PolygonSample(out coords, out orientations, polygon, polygon.Length, PolygonSampleDelta,
                    PolygonSampleWidth, ScaleX, ScaleY);

                // The bit is set only after both out arrays have been written, so an exception in
                // PolygonSample leaves the sample marked invalid.
                SetValueValid(SaveBits.PolygonSample);
            }
        }

        /// <summary>
        /// Same as UpdatePolygonSample, but uses scale 1.0 on both axes and writes the separate
        /// coords1 and orientations1 fields under their own bit. Scaled and pixel samples therefore
        /// never overwrite each other.
        /// </summary>
        private void UpdatePolygonSample1()
        {
            if (IsValueUnvalid(SaveBits.PolygonSample1)) {
                Point[] polygon = Region.GetPolygon();

                PolygonSample(out coords1, out orientations1, polygon, polygon.Length, PolygonSampleDelta,
                    PolygonSampleWidth, 1.0, 1.0);

                SetValueValid(SaveBits.PolygonSample1);
            }
        }

        #endregion

        #region Gauge

        [Feature(FeatureGroup.ResultDefinition, FeatureHierarchy.Geometric1,
            MeasureUnitType.Pixel, true)]
        public double DiameterMartinX() { return DiameterMartin(0); }

        [Feature(FeatureGroup.ResultDefinition, FeatureHierarchy.Geometric1,
            MeasureUnitType.Pixel, true)]
        public double DiameterMartinY() { return DiameterMartin(90); }

        /// <summary>
        /// Row projection: entry k holds the total chord length in image row BoundTop + k. Every
        /// chord row must lie inside the bounding box, because the array has exactly BoundHeight
        /// entries.
        /// </summary>
        public double[] Projection0()
        {
            Chord[] chds = Region.GetChords();
            if (chds == null) {
                // A region with no chords yields an empty array, which makes DiameterMartin return
                // 0.
                return new double[0];
            }

            int axelStart = Region.BoundTop;

            double[] projSum = new double[Region.BoundHeight];
            for (int i = 0; i < chds.Length; i++) {
                Chord c = chds[i];
                int cy = c.Y - axelStart;
                int cl = c.Length;

                // Example: with BoundTop 10, a chord at Y 12 with length 5 adds 5 to projSum[2].
                projSum[cy] += cl;
            }

            return projSum;
        }

        /// <summary>
        /// Column projection built from GetYChords. Each chord's Y is used as a column offset from
        /// BoundLeft, so entry k holds the summed length in column BoundLeft + k, over BoundWidth
        /// entries.
        /// </summary>
        public double[] Projection90()
        {
            Chord[] chds = GetYChords();
            if (chds == null) {
                return new double[0];
            }

            int axelStart = Region.BoundLeft;
            double[] projSum = new double[Region.BoundWidth];
            for (int i = 0; i < chds.Length; i++) {
                Chord c = chds[i];
                int cy = c.Y - axelStart;
                int cl = c.Length;

                projSum[cy]+=cl;
            }

            return projSum;
        }

        /// <summary>
        /// Takes the projection value at the median line, which is the first index where the
        /// running sum exceeds half the total. Example: s = {2, 4, 4} gives a total of 10 and a
        /// half of 5; the running sums are 2 and then 6, and 6 &gt; 5 at i = 1, so the result is 4.
        /// An empty projection returns 0.
        /// </summary>
        private double DiameterMartin(int dir)
        {
            int left, right, top, bottom;

            Region.GetBoundingRectangle(out left, out top, out right, out bottom);

            double[] s = null;
            if (dir == 0) {
                s = Projection0();
            }
            else {
                s = Projection90();
            }

            double sum = 0.0;
            double target = 0.0;
            double avgsum = 0.0;
            for (int i = 0; i < s.Length; i++) {
                avgsum += s[i];
            }
            avgsum /= 2;

            for (int i = 0; i < s.Length; i++) {
                sum += s[i];

                // The strict > means a running sum exactly equal to half the total moves on to the
                // next line.
                if (sum > avgsum) {
                    target = s[i];
                    break;
                }
            }

            return target;
        }

        #endregion

        #region ImageFeatures

        [Feature(FeatureHierarchy.Image, MeasureUnitType.GeomUnit,
            "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayRectangle", true)]
        public double ImageSizeX()
        {
            return (double)ScaleX * GetImageWidth();
        }

        [Feature(FeatureHierarchy.Image, MeasureUnitType.GeomUnit,
            "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayRectangle", true)]
        public double ImageSizeY()
        {
            return (double)ScaleY * GetImageHeight();
        }

        [Feature(FeatureHierarchy.Image, MeasureUnitType.Pixel,
            "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayRectangle", true)]
        public int ImageSizeX1() { return GetImageWidth(); }

        [Feature(FeatureHierarchy.Image, MeasureUnitType.Pixel,
            "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayRectangle", true)]
        public int ImageSizeY1() { return GetImageHeight(); }

        [Feature(FeatureHierarchy.Image, MeasureUnitType.GeomUnitPerPixel,
            "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayScaleBar", true)]
        public double ImageScaleX() { return ScaleX; }

        [Feature(FeatureHierarchy.Image, MeasureUnitType.GeomUnitPerPixel,
            "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayScaleBar", true)]
        public double ImageScaleY() { return ScaleY; }

        #endregion

        #region Layer Manipulation

        /// <summary>
        /// Each Add* method builds one graphics element, strokes it with the brush held in Color at
        /// call time, and appends it to the given layer. This one draws a line with dot endings.
        /// </summary>
        [Feature(FeatureGroup.ResultDefinition, FeatureHierarchy.Geometric, true)]
        public void AddLine(Zenlelio.Micro.Graphics.GraphicElementCollection layer,
                            double x1, double y1, double x2, double y2)
        {
            LineGraphics line = new LineGraphics();
            line.Stroke = Color;

            line.X1 = x1;
            line.Y1 = y1;

            line.X2 = x2;
            line.Y2 = y2;

            line.LineBeginStyle = LineEndingsStyle.Dot;
            line.LineEndStyle = LineEndingsStyle.Dot;

            layer.Add(line);
        }

        [Feature(FeatureGroup.ResultDefinition, FeatureHierarchy.Geometric, true)]
        public void AddLineP(Zenlelio.Micro.Graphics.GraphicElementCollection layer,
                    Point p0, Point p1)
        {
            LineGraphics line = new LineGraphics();
            line.Stroke = Color;

            line.X1 = p0.X;
            line.Y1 = p0.Y;

            line.X2 = p1.X;
            line.Y2 = p1.Y;

            line.LineBeginStyle = LineEndingsStyle.Arrow;
            line.LineEndStyle = LineEndingsStyle.Arrow;

            layer.Add(line);
        }

        [Feature(FeatureGroup.ResultDefinition, FeatureHierarchy.Geometric, true)]
        public void AddNormal(Zenlelio.Micro.Graphics.GraphicElementCollection layer,
            Point p0, Point p1, Point pn)
        {
            LineGraphics line = new LineGraphics();
            line.Stroke = Color;

            Point normal;
            Common.NormalPoint(p0, p1, pn, out normal);

            line.X1 = normal.X;
            line.Y1 = normal.Y;

            line.X2 = pn.X;
            line.Y2 = pn.Y;

            layer.Add(line);
        }

        [Feature(FeatureGroup.ResultDefinition, FeatureHierarchy.Geometric, true)]
        public void AddPoint(Zenlelio.Micro.Graphics.GraphicElementCollection layer, double x, double y)
        {
            MarkerGraphics markerGraphics = new MarkerGraphics();

            markerGraphics.Stroke = Color;

            markerGraphics.MarkerSize = 15;
            markerGraphics.MarkerStyle = MarkerStyle.Cross;

            markerGraphics.X = x;
            markerGraphics.Y = y;

            layer.Add(markerGraphics);
        }

        [Feature(FeatureGroup.ResultDefinition, FeatureHierarchy.Geometric, true)]
        public void AddPointP(Zenlelio.Micro.Graphics.GraphicElementCollection layer, System.Windows.Point point)
        {
            MarkerGraphics markerGraphics = new MarkerGraphics();

            markerGraphics.Stroke = Color;

            markerGraphics.MarkerSize = 15;
            markerGraphics.MarkerStyle = MarkerStyle.Cross;

            markerGraphics.X = point.X;
            markerGraphics.Y = point.Y;

            layer.Add(markerGraphics);
        }

        [Feature(FeatureGroup.ResultDefinition, FeatureHierarchy.Geometric, true)]
        public void AddCircle(Zenlelio.Micro.Graphics.GraphicElementCollection layer,
            double xc, double yc, double radius)
        {
            CircleGraphics circle = new CircleGraphics();
            circle.Stroke = Color;

            circle.CenterX = xc;
            circle.CenterY = yc;

            circle.Radius = radius;

            layer.Add(circle);
        }

        [Feature(FeatureGroup.ResultDefinition, FeatureHierarchy.Geometric, true)]
        public void AddCircleP(Zenlelio.Micro.Graphics.GraphicElementCollection layer, Point center, double radius)
        {
            CircleGraphics circle = new CircleGraphics();
            circle.Stroke = Color;

            circle.CenterX = center.X;
            circle.CenterY = center.Y;

            circle.Radius = radius;

            layer.Add(circle);
        }

        [Feature(FeatureGroup.ResultDefinition, FeatureHierarchy.Geometric, true)]
        public void AddPolygon(Zenlelio.Micro.Graphics.GraphicElementCollection layer, Point[] polygon)
        {
            PolygonGraphics gPolygon = new PolygonGraphics();
            gPolygon.Stroke = Color;
            gPolygon.Points = new ObservablePointCollection(polygon);

            layer.Add(gPolygon);
        }

        #endregion

        #region Construction/Copy/Set

        /// <summary>
        /// Starts with saveBits at 0, so every cached feature is invalid until it is computed.
        /// </summary>
        public Measure2dGeometric() { saveBits = 0; }

        public Regions2d Regions
        {
            get { return regions; }
            set { regions = value; }
        }

        internal Measure2dImage MeasureImage
        {
            get  { return measureImage; }
            set
            {
                measureImage = value;
            }
        }

        internal int ImageWidth
        {
            get { return imageWidth; }

            set
            {
                if (imageWidth != value) {
                    imageWidth = value;
                }
            }
        }

        internal int ImageHeight
        {
            get { return imageHeight; }

            set
            {
                if (imageHeight != value) {
                    imageHeight = value;
                }
            }
        }

        /// <summary>
        /// Precomputes integer pixel offsets across a sample line for 32 discrete orientations.
        /// Rung r has the angle (r - 16) * π / 32, which covers -π/2 up to 15π/32 in steps of π/32.
        /// Each row has 51 slots, so a sample width larger than 51 cannot be stored.
        /// </summary>
        internal class OrientationLookupTable
        {
            public const int RungsOrientationMaxCount = 32;

            int sampleWidth2;
            int[,] px = new int[RungsOrientationMaxCount, PolygonSampleWidthMax];
            int[,] py = new int[RungsOrientationMaxCount, PolygonSampleWidthMax];
            double[] sin = new double[RungsOrientationMaxCount];
            double[] cos = new double[RungsOrientationMaxCount];

            public OrientationLookupTable()
            {
                SampleWidth = 0;
                sampleWidth2 = 0;
            }

            public int SampleWidth { get; set; }

            /// <summary>
            /// Initializes the lookup table. sampleWidth is rounded to an odd value.
            /// </summary>
            public void Initialize(int sampleWidth)
            {

                if (sampleWidth > PolygonSampleWidthMax) {
                    sampleWidth = PolygonSampleWidthMax;
                }

                int half = sampleWidth / 2;
                sampleWidth = half + 1 + half;

                // The table only grows. A width that is not larger than the current SampleWidth
                // leaves the offsets unchanged.
                if (sampleWidth <= SampleWidth) {
                    return;
                }

                sampleWidth2 = half;
                SampleWidth = sampleWidth;

                for (int rung = 0; rung < RungsOrientationMaxCount; rung++) {
                    double angle = (rung - RungsOrientationMaxCount / 2) * Math.PI / RungsOrientationMaxCount;

                    double s = Math.Sin(angle);
                    double c = Math.Cos(angle);

                    sin[rung] = s;
                    cos[rung] = c;

                    px[rung, sampleWidth2] = 0;
                    py[rung, sampleWidth2] = 0;
                    // Offsets step along (sin, cos) and are floored for positive i, while the
                    // negative side is the negated positive value, so each row is symmetric about
                    // the centre. Example: at rung 16 (angle 0), px is all 0 and py[16, half + i]
                    // = i. At rung 0 (angle -π/2), px[0, half + i] = -i and py is 0.
                    for (int i = 1; i <= sampleWidth2; i++) {
                        int x = Common.D2Ifloor(i * s);
                        int y = Common.D2Ifloor(i * c);

                        px[rung, sampleWidth2 + i] = x;
                        px[rung, sampleWidth2 - i] = -x;

                        py[rung, sampleWidth2 + i] = y;
                        py[rung, sampleWidth2 - i] = -y;
                    }
                }

            }

            /// <summary>
            /// index runs from -sampleWidth2 to +sampleWidth2 and is shifted to the centre column.
            /// For example, with a half of 4, index -2 reads column 2.
            /// </summary>
            public int GetX(int iangle, int index)
            {
                return px[iangle, sampleWidth2 + index];
            }

            public int GetY(int iangle, int index)
            {
                return py[iangle, sampleWidth2 + index];
            }

            public double GetSin(int iangle)
            {
                return sin[iangle];
            }

            public double GetCos(int iangle)
            {
                return cos[iangle];
            }
        }

        /// <summary>
        /// Copies the base state, the sampling and Fourier settings, and the image size. Color,
        /// Regions and the cached values are not copied, and saveBits is left as it was.
        /// </summary>
        public void Copy(Measure2dGeometric src)
        {
            base.Copy(src);

            FeretCount = src.FeretCount;

            PolygonDistance = src.PolygonDistance;
            FourierCount = src.FourierCount;
            PolygonSampleDelta = src.PolygonSampleDelta;
            PolygonSampleWidth = src.PolygonSampleWidth;
            PolygonSampleWidthDelta = src.PolygonSampleWidthDelta;

            ImageWidth = src.ImageWidth;
            ImageHeight = src.ImageHeight;
        }

        /// <summary>
        /// A clone starts with saveBits 0 from the constructor, so it recomputes every feature on
        /// first use.
        /// </summary>
        public override object Clone() {
            Measure2dGeometric res = new Measure2dGeometric();
            res.Copy(this);
            return res;
        }

        /// <summary>
        /// A new image size also changes the frame, so all cached features are cleared. The same
        /// applies to the overload taking a width and a height.
        /// </summary>
        internal void SetImageSize(ImageAccessor imageAccessor)
        {
            ImageWidth = imageAccessor.Bounds.SizeX;
            ImageHeight = imageAccessor.Bounds.SizeY;

            Frame.SetFrame(imageAccessor);
            ResetFeatures();
        }

        internal void SetImageSize(int width, int height)
        {
            ImageWidth = width;
            ImageHeight = height;

            Frame.SetFrame(width, height);
            ResetFeatures();
        }

        #endregion

        #region Change

        internal override void ResetFeatures()
        {
            saveBits = 0;
        }

        internal int GetImageWidth()
        {
            return ImageWidth;
        }

        internal int GetImageHeight()
        {
            return ImageHeight;
        }

        /// <summary>
        /// A scaling change drops only the two Feret tables; saveBits stays as it is.
        /// </summary>
        internal override void ScalingChanged()
        { 
            ResetFeretTables();
        }

        private void ResetFeretTables()
        {
            FeretTable = null;
            FeretTable1 = null;
        }

        private double[] FeretTable { get { return feretTable; } set { feretTable = value; } }

        private double[] FeretTable1 { get { return feretTable1; } set { feretTable1 = value; } }

        #endregion

        #region Validation Tables

        /// <summary>
        /// Clears every bit in the mask. For example, clearing Moments2_1 (0x06) also clears
        /// Moments1_1 (0x02).
        /// </summary>
        private void ClearValuesReady(SaveBits bit)
        {
            saveBits &= ~bit;
        }

        /// <summary>
        /// Returns true unless every bit of the mask is set. Region is checked only when something
        /// has to be recomputed, so results that are already valid can still be read without a
        /// Region.
        /// </summary>
        private bool IsValueUnvalid(SaveBits bit)
        {
            bool unvalid = !((saveBits & bit) == bit);

            if (unvalid && Region == null) {
                throw new MemberAccessException("The Region member has to be set previously.");
            }

            return unvalid;
        }

        private void SetValueValid(SaveBits bit)
        {
            saveBits |= bit;
        }

        #endregion
    }

}
