/*
 * Keeps one image region, with its holes as child regions, in several interchangeable forms: a
 * packed crack-code contour, horizontal chords, a polygon and a bounding rectangle. Each form
 * lives in its own nullable field. Setters store one form and clear the others, and the Validate
 * methods rebuild a missing form on demand from whichever one is present, mostly by going through
 * cracks. Chords come from sorting the vertical cracks of the outer contour and of every hole into
 * one key-ordered list, chains and pixel coordinates come from reading cracks two at a time, and
 * polygons come from chains. Area and chords include the holes, so adding or removing a hole drops
 * both caches, while Translate, Resize and Rotate work on the polygon and recurse into the holes.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows;

namespace Zenlelio.Micro.Analyzing.Regions
{
	/// <summary>
	/// The debugger summary reads Area and the Bound properties, and those getters rebuild caches,
	/// so inspecting a region in the debugger can build its cracks, rectangle and area.
	/// </summary>
	[DebuggerDisplay ("ID({ID}) Class({Class}) Area({Area}) Bound({BoundLeft}, {BoundTop}, {BoundWidth}, {BoundHeight})")]
	public class Region2d
	{
		/// <summary>
		/// Number of crack-codes stored in a 16bit-integer.
		/// </summary>
		public const int PackedCracksPerInteger = 8;
		
		
		/// <summary>
		/// Bit width of one packed word. The chain and coordinate readers shift the next word left
		/// by this amount so that a 32-bit buffer always holds the current crack and its successor.
		/// </summary>
		internal const int PackedCracksBitsPerInteger = 16;
		
		/// <summary>
		/// Sentinel written after the last crack when an end mark is requested; 255 lies outside
		/// the 2-bit code range, so it cannot be mistaken for a crack.
		/// </summary>
		internal const CrackCode CrackEnd = (CrackCode)255;
		
		/// <summary>
		/// Sentinel that ends a chain array. PolygonApproxer scans until it meets this value and
		/// also writes it into the chain for a moment to bound a scan.
		/// </summary>
		internal const ChainCode ChainEnd = (ChainCode)255;
		
		/// <summary>
		/// The four 2-bit crack codes. Walking them, E adds 1 to x, N subtracts 1 from y, W
		/// subtracts 1 from x and S adds 1 to y, as Cracks2Coordinates shows. Adding 2 modulo 4
		/// turns a code into its opposite.
		/// </summary>
		internal const ushort CrackCodeE = 0;
		
		internal const ushort CrackCodeN = 1;
		
		internal const ushort CrackCodeW = 2;
		
		internal const ushort CrackCodeS = 3;
		
		/// <summary>
		/// Compared with the whole first packed word when a contour has exactly four cracks. Any
		/// closed four-crack contour encloses a single pixel, and a match selects the fixed short
		/// results that the conversion methods return for that case.
		/// </summary>
		internal const ushort CrackNWSE = 57;
		
		/// <summary>
		/// Counterpart of CrackNWSE for the four-crack contour that starts W; the conversions
		/// return a different fixed result for it.
		/// </summary>
		internal const ushort CrackWNES = 198;

		/// <summary>
		/// Width value that marks the rectangle cache as absent. HasRepresentation treats any width
		/// not above zero the same way.
		/// </summary>
		private const int RectUnvalid = 0;

		private const int RegionDataCollectionCount = 16;
		
		/// <summary>
		/// Sentinel in the area field meaning the cached area is stale and the Area getter must
		/// recompute it.
		/// </summary>
		private const long AreaUnvalid = -1;
		
		/// <summary>
		/// Bits 15 and 14 of the bits field hold the two frame flags, which is why SetBit only
		/// accepts positions 0 to 13.
		/// </summary>
		private const int IsFrameTouchedFlagPosition = 15;
		
		private const int IsInsideFrameFlagPosition = 14;
		
		private const int LastValidBitPosition = 13;
		
		/// <summary>
		/// Added to x when building 64-bit sort keys, so x values down to minus this offset stay
		/// non-negative in the low 32 bits and cannot borrow into the y half of the key.
		/// </summary>
		private const int CoordOffset = 0x4000000;
		
		private const Int64 KeyMin = Int64.MinValue;
		
		private const Int64 KeyMax = Int64.MaxValue;

		/// <summary>
		/// Shared zero-length arrays, created once in the static constructor. The chain builders
		/// return emptyChains for regions without cracks instead of allocating.
		/// </summary>
		private static ushort[] emptyCracksPacked;
		
		private static Chord[] emptyChords;

		private static ChainCode[] emptyChains;

		private static System.Windows.Point[] emptyPolygon;

		private int id;

		private int index;

		private byte classid;

		private byte level;

		/// <summary>
		/// The low 14 bits are free flags handled by SetBit and GetBit; bits 14 and 15 back
		/// IsInsideFrame and IsFrameTouched.
		/// </summary>
		private ushort bits;

		/// <summary>
		/// The form most recently set as the source. The caches may hold other forms derived from
		/// it, and ValidatePolygon reads this value to prefer the exact rectangle.
		/// </summary>
		private Representation2dType representation;

		/// <summary>
		/// Rectangle cache in pixels, with exclusive right and bottom edges. A width of zero or
		/// less means the cache is empty.
		/// </summary>
		private int left;

		private int top;

		private int width;

		private int height;

		/// <summary>
		/// Corner where the crack walk begins. For a stored contour whose first crack is N, the
		/// pixel at (startX - 1, startY - 1) belongs to the region.
		/// </summary>
		private int startX;

		private int startY;

		/// <summary>
		/// Number of 2-bit cracks, not of packed words; the last word may be only partly used.
		/// </summary>
		private int crackCount;

		/// <summary>
		/// Null means the crack form is absent and ValidateCracks has to rebuild it.
		/// </summary>
		private ushort[] cracksPacked;

		/// <summary>
		/// Horizontal runs covering the region with its holes removed; null means not yet built.
		/// </summary>
		private Chord[] chords;

		/// <summary>
		/// Polygon vertices. SetPolygon keeps them closed by repeating the first point, while
		/// SetLine and SetPolyline store open point lists.
		/// </summary>
		private System.Windows.Point[] polygon;

		/// <summary>
		/// Holes of this region. The field is kept null rather than empty whenever no hole exists,
		/// and Count and the indexer rely on that.
		/// </summary>
		private Collection<Region2d> innerRegions;

		/// <summary>
		/// Chain caches filled by Cracks2InnerChains and Cracks2OuterChains; they are rebuilt on
		/// each Get call.
		/// </summary>
		private ChainCode[] innerChains;

		private ChainCode[] outerChains;

		/// <summary>
		/// Cached area in pixels with the holes subtracted; AreaUnvalid means stale.
		/// </summary>
		private long area;
		
		#region Initialization

		/// <summary>
		/// Builds the shared empty arrays once for the type, before any instance exists.
		/// </summary>
		static Region2d ()
		{
			emptyChords = new Chord[0];
			emptyCracksPacked = new ushort[0];
			emptyPolygon = new System.Windows.Point[0];
			emptyChains = new ChainCode[0];
		}

		public Region2d ()
		{
			// Level is the same storage as PolygonAccuracy, the distance tolerance used when
			// cracks are turned into a polygon, so a new region starts with a tolerance of 4.
			Level = 4;
		}

		#endregion

		private enum RegionDataFlag
		{
			/// <summary>
			/// Each value is one bit of the 16-bit bits field, so the flags can be tested and
			/// cleared with a mask.
			/// </summary>
			IsFrameTouchedFlag = 1 << IsFrameTouchedFlagPosition,
			IsInsideFrameFlag = 1 << IsInsideFrameFlagPosition
		}

		#region Properties

		public int ID {
			get {
				return id;
			}
			
			internal set {
				id = value;
			}
		}

		// 分類は 0~255の値で分類する。それ以外の値なら、0とする。
		public int Class {
			get { return classid; }
			
			set {
				// A value outside a byte would wrap when cast, so it is mapped to 0 first; 300
				// becomes 0 rather than 44.
				if (value < 0 || 255 < value) {
					value = 0;
				}
				classid = (byte)value;
			}
		}

		/// <summary>
		/// Computes the area lazily. Moment0 is evaluated on the outer contour's cracks, then on
		/// each hole's cracks, and each hole's value is subtracted from the outer one. Every hole's
		/// own Area is updated along the way, and the total stays cached until a setter or a hole
		/// change marks it stale.
		/// </summary>
		public long Area {
			get {
				if (IsAreaValid () == false) {
					// One-element buffer because Moment0 returns its result through the array.
					double[] buf = new double[1];
					ushort[] buf2 = GetCracksPacked ();
					Measurement.Measure2dGeometric.Moment0 (buf, buf2, CrackCount);
					int numberOfChilds = Count;
					if (numberOfChilds > 0) {
						double[] childArea = new double[1];
						for (int i = 0; i < numberOfChilds; i++) {
							Region2d insideRegion = this [i];
							ushort[] buf3 = insideRegion.GetCracksPacked ();
							Measurement.Measure2dGeometric.Moment0 (childArea, buf3, insideRegion.CrackCount);
							// Storing the hole's value here saves a later read of that hole's Area
							// from recomputing it.
							insideRegion.Area = (long)(childArea [0]);
							buf [0] -= childArea [0];
						}
					}
					// The cast truncates toward zero after the subtraction.
					area = (long)buf [0];
				}
				return area;
			}

			// Lets SetRectangle and Set store a known area so the getter skips Moment0.
			internal set {
				area = value;
			}

		}

		#endregion

		#region Public methods
		/// <summary>
		/// Returns the live collection, or null when there are no holes. Changes made through it do
		/// not invalidate chords or area, unlike Add and the Remove methods.
		/// </summary>
		public Collection<Region2d> InnerRegions {
			get { return innerRegions; }
		}
		
		
		/// <summary>
		/// Counts holes and treats the null collection as zero.
		/// </summary>
		public int Count {
			get {
				if (innerRegions == null) {
					return 0;
				}
				return innerRegions.Count;
			}
		}

		#endregion

		#region internal methods

		/// <summary>
		/// Shares storage with Level. Setting it drops a polygon that can be rebuilt from cracks,
		/// so the next GetPolygon uses the new tolerance; without cracks the polygon is kept,
		/// because it may be the only form the region has.
		/// </summary>
		internal int PolygonAccuracy {
			get {
				return Level;
			}
			set {
				if (HasRepresentation (Representation2dType.Cracks)) {
					InvalidateRepresentation (Representation2dType.Polygon);
				}
				Level = value;
			}
		}

		internal Representation2dType Representation {
			get {
				return representation;
			}
			set {
				representation = value;
			}
		}

		internal int Index {
			get { return index; }
			set { index = value; }
		}

		/// <summary>
		/// Reads and writes bit 15 of bits; the other bits are preserved by masking.
		/// </summary>
		internal bool IsFrameTouched {
			get {
				return ((bits & (ushort)(RegionDataFlag.IsFrameTouchedFlag)) != 0);
			}
			set {
				// bitのIsFrameTouchedFlagPosition番目をspecifiedに従って、セットする。
				if (value) {
					bits |= (ushort)(RegionDataFlag.IsFrameTouchedFlag);
				} else {
					// Clears only the flag bit. The cast back to ushort is needed because the
					// complement is computed as int.
					bits = (ushort)(bits & ~(ushort)(RegionDataFlag.IsFrameTouchedFlag));
				}
			}
		}

		/// <summary>
		/// Same pattern as IsFrameTouched, on bit 14.
		/// </summary>
		internal bool IsInsideFrame {
			get {
				return ((bits & (ushort)(RegionDataFlag.IsInsideFrameFlag)) != 0);
			}
			set {
				// bitのIsInsideFrameFlagPosition番目をspecifiedに従って、セットする。
				if (value) {
					bits |= (ushort)(RegionDataFlag.IsInsideFrameFlag);
				} else {
					bits = (ushort)(bits & ~(ushort)(RegionDataFlag.IsInsideFrameFlag));
				}
			}
		}

		/// <summary>
		/// Stored in a byte, so values above 255 wrap; 260 becomes 4.
		/// </summary>
		internal int Level {
			get {
				return level;
			}
			set {
				level = (byte)value;
			}
		}

		#endregion

		// 0～Countまでのindex(番号)を指定してinnerRegion(内包領域)を得る。
		public Region2d this [int index] {
			get {
				// With no holes the getter returns null for any index instead of throwing.
				if (innerRegions == null) {
					return null;
				}
				return innerRegions [index];
			}
			
			set {
				innerRegions [index] = value;
			}
		}

		// innerRegionsが空か否かをチェックし、空ならCollectionを新規に作成する。
		public Region2d Add ()
		{
			// The collection is created on first use, so Count stays zero and innerRegions stays
			// null until a hole exists.
			if (innerRegions == null) {
				innerRegions = new Collection<Region2d> ();
			}
			// The new hole has no contour yet; the caller fills it in through the returned
			// reference.
			Region2d r = new Region2d ();
			innerRegions.Add (r);
			
			// 計算結果(レイヤー)を無効に設定する。
			InvalidateChordsAndArea ();
			
			return r;
		}
		
		// innerRegions(内包領域)を削除する。
		public void Clear ()
		{
			// Nothing is invalidated when there were no holes, since area and chords are still
			// correct.
			if (innerRegions != null) {
				innerRegions.Clear ();
				
				// Going back to null keeps the no-holes state the same as in a new region.
				innerRegions = null;
				
				// 計算結果(レイヤー)を無効に設定する。
				InvalidateChordsAndArea ();
			}
		}
		
		// 0～Count-1までのindexを指定して、その内包領域(innerRegion)を削除する。
		public void RemoveAt (int index)
		{
			if (innerRegions != null) {
				// Collection.RemoveAt throws for an index outside 0 to Count - 1.
				innerRegions.RemoveAt (index);
				
				// 内包領域が全部なくなったら、innerRegionsはnullになる。
				if (innerRegions.Count == 0) {
					innerRegions = null;
				}
				
				// 計算結果(レイヤー)を無効に設定する。
				InvalidateChordsAndArea ();
			}
		}

        /// <summary>
        /// Removes the given region from the inner regions.
        /// </summary>
        /// <param name="region">Region to remove.</param>
        public void Remove(Region2d region)
        {
            // The result of Collection.Remove is ignored, so chords and area are invalidated
            // whether or not the region was found.
            if (this.innerRegions == null) {
                return;
            }
            this.innerRegions.Remove(region);
            if (this.innerRegions.Count == 0) {
                this.innerRegions = null;
            }

            // 計算結果(レイヤー)を無効に設定する。
            this.InvalidateChordsAndArea();
        }

		// 引数によって指定されたidと、enumerator内の内包領域(innerRegion)のIDが一致しているのを削除する。
		public void RemoveAtID (int id)
		{
			if (innerRegions != null) {
				// Only the first hole with a matching ID is removed. The break also stops the loop
				// before the shortened collection could be indexed past its end.
				int sz = innerRegions.Count;
				for (int i = 0; i < sz; i++) {
					if (id == innerRegions [i].ID) {
						innerRegions.RemoveAt (i);
						if (innerRegions.Count == 0) {
							innerRegions = null;
						}
						InvalidateChordsAndArea ();
						break;
					}
				}
			}
		}
		
		// 自分の境界線情報を再度作成し、いま作成した境界線情報のクラス値に入れる。
		public Region2d Clone ()
		{
			// Copies the crack contour, start corner and class only. Holes, ID, bits and the other
			// caches are not carried over, so the clone's area and chords come from the outer
			// contour alone.
			Region2d clone = new Region2d ();
			
			// SetCracks reads the source through GetCracksPacked, so a source held only as a
			// polygon or rectangle is converted to cracks first.
			clone.SetCracks (this);
			clone.Class = Class;
			return clone;
		}
		
		// (x, y)が点、領域(innerRegion)の内部にあるかどうか確認する。
		public bool IsPointInside (int x, int y)
		{
			// Tests membership against the chords, which already have the holes removed, so a
			// point inside a hole is reported as outside.
			int left, top, width, height;
			
			// The cheap bounding-rectangle test runs first, so points far from the region never
			// cause the chords to be built or scanned.
			GetBoundingRectangle (out left, out top, out width, out height);
			if (Common.IsInsideRange (x, left, width) && Common.IsInsideRange (y, top, height)) {
				Chord[] chords = GetChords ();
				if (chords == null) {
					return false;
				}
				
				int nchords = chords.Length;
				for (int i = 0; i < nchords; i++) {
					int top2 = chords [i].Y;
					int left2 = chords [i].X;
					int right2 = left2 + chords [i].Length;
					
					// Chord ends are exclusive: a chord with X = 5 and Length = 3 covers x = 5, 6
					// and 7 on its row.
					if (top2 == y && left2 <= x && x < right2) {
						return true;
					}
				}
			}
			return false;
		}

		// その内部の点を引っ張ってきて、変数coordに入れる。
		public void GetPointInside (ref Point32 coord)
		{
			// Reading StartX first runs ValidateCracks through GetCracksPacked, which fills
			// cracksPacked before the field is read directly below.
			int x = StartX;
			int y = StartY;
			
			// The first crack tells on which side of the start corner the region lies. A pixel at
			// (5,3) traced from (6,4) with first crack N gives (5,3); a first crack W moves only
			// one step left on the same row.
			switch ((CrackCode)(cracksPacked [0] & 3)) {
			case CrackCode.N:
				x--;
				y--;
				break;
					
			case CrackCode.W:
				x--;
				break;
			}
			coord.X = x;
			coord.Y = y;
		}

		// 指定されたビットがONかOFFかを返す。
		public bool GetBit (int index)
		{
			// There is no range check here, so positions 14 and 15 read the two frame flags.
			return ((bits & (1 << index)) != 0);
		}
		
		// 指定されたビットをONかOFFにする。ON=true,OFF=false
		public void SetBit (int index, bool value)
		{
			// indexが0未満か、LastValidBitPositionより大きければ何もしない。
			if (index < 0 || LastValidBitPosition < index) {
				return;
			}
			
			if (value) {
				// The int result is cast back to ushort; no bit above 15 can be set because index
				// is at most 13 here.
				bits = (ushort)(bits | (1 << index));
			} else {
				bits = (ushort)(bits & ~(1 << index));
			}
		}

		/// <summary>
		/// Crossing-number test on integer vertices with the even-odd rule. Fewer than three
		/// vertices never count as inside.
		/// </summary>
		internal static bool IsInsidePolygon (Point32[] poly, int length, int x, int y)
		{
			int x2;
			int y2;
			int x0;
			int y0;
			int dy;
			int dx0;
			int ya;
			int yb;
			
			bool s = false;
			
			if (length < 3) {
				return false;
			}
			
			// Starts with the closing edge from the last vertex to the first, so the polygon does
			// not need to repeat its first point.
			x2 = poly [length - 1].X;
			y2 = poly [length - 1].Y;
			
			for (int i = 0; i < length; i++) {
				x0 = poly [i].X;
				y0 = poly [i].Y;
				
				// Orders the two edge ends by x, so the comparison below always uses a left end
				// (dx0, ya) and a right end (dy, yb).
				if (x0 > x2) {
					dx0 = x2;
					dy = x0;
					ya = y2;
					yb = y0;
				} else {
					dx0 = x0;
					dy = x2;
					ya = y0;
					yb = y2;
				}
				
				// The first part selects edges whose x span covers x with one end strict, so a
				// vertex shared by two edges counts once. The second compares cross products in
				// long, without division, to see whether the point lies on the smaller-y side of
				// the edge line. Example: edge (0,0)-(4,4) and point (2,1): (1 - 0) * 4 = 4 is
				// less than 4 * (2 - 0) = 8, so the parity flips.
				if ((x0 < x) == (x <= x2) && ((long)y - ya) * (dy - dx0) < ((long)yb - ya) * (x - dx0)) {
					s = !s;
				}
				
				x2 = x0;
				y2 = y0;
			}
			
			return s;
		}

		/// <summary>
		/// Used when holes change: chords and area include the holes, while the outer crack
		/// contour, polygon and rectangle do not.
		/// </summary>
		internal void InvalidateChordsAndArea ()
		{
			InvalidateRepresentation (Representation2dType.Chords);
			InvalidateArea ();
		}
		
		/// <summary>
		/// Clears every cache but leaves representation and crackCount as they are; the callers
		/// record the new form right afterwards.
		/// </summary>
		internal void InvalidateRepresentations ()
		{
			InvalidateArea ();
			InvalidateRepresentation (Representation2dType.Chords);
			InvalidateRepresentation (Representation2dType.Cracks);
			InvalidateRepresentation (Representation2dType.Polygon);
			InvalidateRepresentation (Representation2dType.Rectangle);
		}

		/// <summary>
		/// Reset keeps the polygon, so transforms that edit the polygon in place can drop the forms
		/// that no longer match it.
		/// </summary>
		internal void InvalidateRepresentationsExceptPolygon ()
		{
			Reset ();
		}

		// 計算結果(レイヤー)を無効にする。
		internal void InvalidateRepresentation (Representation2dType representation)
		{
			// Dropping cracks leaves crackCount, startX and startY behind; HasRepresentation looks
			// only at the array.
			switch (representation) {                                           
				case Representation2dType.Chords:
					chords = null;
					break;
				
				case Representation2dType.Cracks:
					cracksPacked = null;
					break;
				
				case Representation2dType.Polygon:
					polygon = null;
					break;
				
				case Representation2dType.Rectangle:
					// The rectangle has no null marker, so a width of zero stands for absent.
					Width = RectUnvalid;
					break;
				
				default:
					break;
			}
		}
		
		// 今、表現しているのが引数で受け取ったrepresentationと一致しているかチェックする。
		internal bool HasRepresentation (Representation2dType representation)
		{
			switch (representation) {
				case Representation2dType.Chords:
					if (chords != null) {
						return true;
					}
					break;
				
				case Representation2dType.Cracks:
					if (cracksPacked != null) {
						return true;
					}
					break;
				
				case Representation2dType.Polygon:
					if (polygon != null) {
						return true;
					}
					break;
				
				case Representation2dType.Rectangle:
					// A zero-width rectangle counts as absent, so a region set to a zero-width
					// rectangle has no form that the Validate methods can derive from.
					if (Width > 0) {
						return true;
					}
					break;
			}
			return false;
		}

		/// <summary>
		/// Adds an existing region as a hole without copying it, unlike Add, which creates a new
		/// one.
		/// </summary>
		internal void Append (Region2d region)
		{
			if (innerRegions == null) {
				innerRegions = new Collection<Region2d> ();
			}
			innerRegions.Add (region);
			InvalidateChordsAndArea ();
		}

		// 連続して格納されているPointを調べて, (x,y)の点が領域に属するかを調べている
		private static bool IsInsidePolygon (int x, int y, System.Drawing.Point[] points, int pointsCount)
		{
			if (points == null) {
				return false;
			}
			
			int i, j;
			bool ret = false;
			
			// 交点の数を調べて，奇数か偶数かをチェック
			for (i = 0, j = pointsCount - 1; i < pointsCount; j = i++) {
				// An edge counts when its ends lie on opposite sides of y. The strict comparison
				// on one side stops a vertex being counted twice and skips horizontal edges, so
				// the division never divides by zero.
				if ((points [i].Y > y) != (points [j].Y > y)
					&& (x < (points [j].X - points [i].X) * (y - points [i].Y) / (points [j].Y - points [i].Y) + points [i].X)) {
					ret = !ret;
				}
			}
			return ret;
		}
		
		/// <summary>
		/// Same test on double vertices; here the crossing x is computed without truncation.
		/// </summary>
		private static bool IsInsidePolygon (int x, int y, System.Windows.Point[] points, int pointsCount)
		{
			if (points == null) {
				return false;
			}
			
			int i, j;
			bool ret = false;
			
			// 交点の数を調べて，奇数か偶数かをチェック
			for (i = 0, j = pointsCount - 1; i < pointsCount; j = i++) {
				if ((points [i].Y > y) != (points [j].Y > y)
					&& (x < (points [j].X - points [i].X) * (y - points [i].Y) / (points [j].Y - points [i].Y) + points [i].X)) {
					ret = !ret;
				}
			}
			return ret;
		}

		// 引数によって与えたrepresentation値によって、表現されている図形情報のStatus(状態値)を変化させる。
		private void SetRepresentation (Representation2dType representation)
		{
			// Clears all caches and the area before recording the new form, so nothing derived
			// from the previous shape survives.
			InvalidateRepresentations ();
			Representation = representation;
		}

		// 引数によって与えたrepresentation値によって、表現されている図形情報のStatus(状態値)を変化させる。
		private void SetPolygonRepresentation ()
		{
			// Keeps the polygon field, which the caller overwrites right after.
			InvalidateRepresentationsExceptPolygon ();
			Representation = Representation2dType.Polygon;
		}
		
		/// <summary>
		/// Also zeroes crackCount, which InvalidateRepresentation leaves alone.
		/// </summary>
		private void Reset ()
		{
			chords = null;
			cracksPacked = null;
			
			crackCount = 0;
			
			Width = RectUnvalid;
			
			area = AreaUnvalid;
		}

		// 面積情報が有効かどうかをチェックする。
		private bool IsAreaValid ()
		{
			if (area == AreaUnvalid) {
				return false;
			}
			return true;
		}
		// 面積情報を無効にする。
		private void InvalidateArea ()
		{
			area = AreaUnvalid;
		}

		#region Frequently used
		#region Chains

		/// <summary>
		/// The inner chain starts one column left of the crack start; a pixel at (5,3) traced from
		/// (6,4) gives 5.
		/// </summary>
		public int StartXInnerChains {
			get {
				return StartX - 1;
			}
		}

		/// <summary>
		/// Depends on the first crack: N means the start pixel is in the row above the start
		/// corner, W means the same row. Any other first crack, or an empty array, gives 0.
		/// </summary>
		public int StartYInnerChains {
			get {
				ushort[] cracksPackedBuf = GetCracksPacked ();
				if (cracksPackedBuf == null) {
					return 0;
				}
				
				if (cracksPackedBuf.Length > 0) {
					switch ((CrackCode)(cracksPackedBuf [0] & 3)) {
					case CrackCode.N:
						return StartY - 1;

					case CrackCode.W:
						return StartY;
					}
				}
				
				return 0;
			}
		}

		/// <summary>
		/// Outer chains start on the other side of the contour: the row is StartY for a first crack
		/// N and StartY - 1 for W, the reverse of the inner case.
		/// </summary>
		public int StartXOuterChains {
			get {
				return StartX - 1;
			}
		}
		
		public int StartYOuterChains {
			get {
				ushort[] cracksPackedBuf = GetCracksPacked ();
				if (cracksPackedBuf == null || cracksPackedBuf.Length == 0) {
					return 0;
				}
				switch ((CrackCode)(cracksPackedBuf[0] & 3)) {
				case CrackCode.N:
					return StartY;

				case CrackCode.W:
					return StartY - 1;
				}
				return 0;
			}
		}

		/// <summary>
		/// Returns the opposite direction; any value outside the eight codes falls back to W.
		/// </summary>
		internal static ChainCode GetInverseChainCode(ChainCode code)
		{
			switch (code) {
			case ChainCode.E:
				return ChainCode.W;
			case ChainCode.NE:
				return ChainCode.SW;
			case ChainCode.N:
				return ChainCode.S;
			case ChainCode.NW:
				return ChainCode.SE;
			case ChainCode.W:
				return ChainCode.E;
			case ChainCode.SW:
				return ChainCode.NE;
			case ChainCode.S:
				return ChainCode.N;
			case ChainCode.SE:
				return ChainCode.NW;
			default:
				return ChainCode.W;
			}
		}

		/// <summary>
		/// ValidateInnerChains always rebuilds, because HasRepresentation has no case for the chain
		/// forms and returns false for them.
		/// </summary>
		public ChainCode[] GetInnerChains()
		{
			ValidateInnerChains();
			return innerChains;
		}
		
		/// <summary>
		/// Rebuilt on every call for the same reason as GetInnerChains.
		/// </summary>
		public ChainCode[] GetOuterChains()
		{
			ValidateOuterChains();
			return outerChains;
		}
		#endregion
		
		#region Coordinates
		/// <summary>
		/// Returns the pixel centres along the inside of the contour, starting at the start pixel,
		/// one point per chain step, so a closed contour ends where it began.
		/// </summary>
		public System.Windows.Point[] GetInnerCoordinatePoints () {
			ValidateCracks ();
			
			System.Windows.Point[] coords = null;
			
			// Uses the fields directly; ValidateCracks above has just filled them.
			Cracks2InnerCoordinates (out coords, cracksPacked, crackCount, startX, startY);
			
			return coords;
		}

		public Point32[] GetInnerCoordinates()
		{
			ValidateCracks();
			
			Point32[] coords = null;

			Cracks2InnerCoordinates(out coords, cracksPacked, crackCount, startX, startY);
			
			return coords;
		}

		/// <summary>
		/// Returns the background pixels just outside the contour. For a single pixel at (5,3)
		/// traced from (6,4), they are its four 4-neighbours (5,4), (4,3), (5,2), (6,3), closed by
		/// (5,4) again.
		/// </summary>
		public System.Windows.Point[] GetOuterCoordinatePoints () {
			ValidateCracks ();
			
			System.Windows.Point[] coords = null;
			
			Cracks2OuterCoordinates (out coords, cracksPacked, crackCount, startX, startY);
			
			return coords;
		}

		public Point32[] GetOuterCoordinates()
		{
			ValidateCracks();
			
			Point32[] coords = null;

			Cracks2OuterCoordinates(out coords, cracksPacked, crackCount, startX, startY);
			
			return coords;
		}
		#endregion

		#region Convert
		// Cracks to Chains
		private static void Cracks2InnerChains(out ChainCode[] chains, out int startXch, out int startYch, 
												ushort[] cracks, int crackCount, int startXcr, int startYcr, bool endMark)
		{
			// Converts packed cracks into an 8-connected chain of the pixels just inside the
			// contour and reports where that chain starts; with endMark the chain ends in
			// ChainEnd.
			int i = 0;
			
			// The start pixel depends on the first crack; contours stored by this class start with
			// N or W.
			switch ((CrackCode)(cracks[0] & 3)) {
			case CrackCode.N:
				startXch = startXcr - 1;
				startYch = startYcr - 1;
				
				// A one-pixel contour whose first word matches CrackNWSE has no chain steps, so an
				// empty chain is returned.
				if (crackCount == 4 && cracks[0] == CrackNWSE) {
					chains = new ChainCode[0];
					return;
				}
				break;
			case CrackCode.W:
				startXch = startXcr - 1;
				startYch = startYcr;
				
				// The matching W-first four-crack contour gets the fixed four-step chain NW, NE,
				// SE, SW instead.
				if (crackCount == 4 && cracks[0] == CrackWNES) {
					chains = new ChainCode[4];
					chains [i++] = ChainCode.NW;
					chains [i++] = ChainCode.NE;
					chains [i++] = ChainCode.SE;
					chains [i++] = ChainCode.SW;
					return;
				}
				break;
			default:
				chains = null;
				startXch = 0;
				startYch = 0;
				break;
			}

			// （クラックコードの数＊２・１掛けるのは両方向を想定）
			// （＋１は始点を入れるため）
			chains = new ChainCode[2 * crackCount + 1];
			
			#region CrackCode

			// n full words and l cracks in the last one. When the count is a multiple of 8, the
			// last full word is treated as the remainder word, so 16 cracks give n = 1 and l = 8.
			int n = crackCount / PackedCracksPerInteger;
			int l = crackCount % PackedCracksPerInteger;
			
			if (l == 0) {
				// 一個あたり８クラックコード
				n--;
				l = PackedCracksPerInteger;
			}
			
			int j = 0;
			// c0 keeps the first word so the final pair can wrap around from the last crack to the
			// first.
			uint c1 = cracks [j++];
			uint c0 = c1;
			
			// Each pass places the next word above the current one, so c1 & 15 always holds a
			// crack in bits 0-1 and its successor in bits 2-3, even across word boundaries.
			while (n-- >= 0) {
				int nc;
				if (n >= 0) {
					c1 |= (uint)cracks [j++] << PackedCracksBitsPerInteger;
					nc = PackedCracksPerInteger;
				} else {
					// On the last word the first word is placed right after the l remaining
					// cracks, which pairs the last crack with the first; with 4 cracks the shift
					// is 8.
					c1 |= c0 << (2 * l);
					nc = l;
				}

				while (nc-- != 0) {
					// The pair value names a step: 1 is N followed by E and gives NE, 6 is W
					// followed by N and gives NW, and 0, 5, 10 and 15 are straight steps. Pairs
					// not listed, such as 9 (N then W), add no step.
					switch (c1 & 15) {
					case 0:
						chains [i++] = ChainCode.E;
						break;
					
					case 1:
						chains [i++] = ChainCode.NE;
						break;
					
					case 5:
						chains [i++] = ChainCode.N;
						break;
					
					case 6:
						chains [i++] = ChainCode.NW;
						break;
					
					case 10:
						chains [i++] = ChainCode.W;
						break;
					
					case 11:
						chains [i++] = ChainCode.SW;
						break;
					
					case 15:
						chains [i++] = ChainCode.S;
						break;
					
					case 12:
						chains [i++] = ChainCode.SE;
						break;
					
					default:
						break;
					}
					// Drops the crack just used, moving its successor into the low bits.
					c1 >>= 2;
				}
			}
			#endregion
			// Trims the oversized buffer. With endMark the ChainEnd sentinel is appended;
			// Chains2Coordinates skips that last entry and PolygonApproxer scans up to it.
			if (!endMark) {
				// 配列の再定義を行う
				Array.Resize (ref chains, i);
			} else {
				chains [i] = ChainEnd;
				Array.Resize (ref chains, i + 1);
			}
		}

		// Cracks to Inner Coordinates
		private static void Cracks2InnerCoordinates(out Point32[] coords, ushort[] cracks, int crackCount, int startXcr, int startYcr)
		{
			// A null crack array yields an empty array, not null.
			if (cracks == null) {
				// 配列の0の配列をつくる
				coords = new Point32[0];
				return;
			}
			int x = startXcr;
			int y = startYcr;
			
			// パックされたクラックコードは、１つの整数に東西南北のクラックコードを2bitで格納されている。
			int ch = 0;
			// 北東から始まるのか、北西から始まるのか
			switch ((CrackCode)(cracks[0] & 3)) {
				// 北東
			case CrackCode.N:
				// N-first contour: the inner pixel is up and left of the start corner, as in
				// GetPointInside.
				x--;
				y--;
				// A single pixel yields two copies of its own position.
				if (crackCount == 4 && (cracks[0] == CrackNWSE)) {
					coords = new Point32[2];
					coords [0].X = coords [1].X = x;
					coords [0].Y = coords [1].Y = y;
					return;
				}
				break;
				
				// 北西
			case CrackCode.W:
				x--;
				// W-first four-crack contour: a fixed five-point diamond around (x, y - 1), closed
				// by repeating the first point.
				if (crackCount == 4 && (cracks[0] == CrackWNES)) {
					// 5つの世界座標を生成し、XとYをそれぞれいれる。
					coords = new Point32[5];
					coords [0].X = coords [4].X = x;
					coords [0].Y = coords [4].Y = y;
					coords [1].X = x - 1;
					coords [1].Y = y - 1;
					coords [2].X = x;
					coords [2].Y = y - 2;
					coords [3].X = x + 1;
					coords [3].Y = y - 1;
				
					return;
				}
			
				break;
			
				// それ以外(東、南)なら何も返さない。
			default:
				// Any other first crack returns null rather than an empty array.
				coords = null;
				return;
			}
			
			// At most one point per crack plus the start; trimmed at the end.
			coords = new Point32[crackCount + 1];
			coords [ch].X = x;
			coords [ch].Y = y;
			
			ch++;
			
			int nc = crackCount / PackedCracksPerInteger;
			
			int remainder = crackCount % PackedCracksPerInteger;
			if (remainder == 0) {
				// 一個あたり８クラックコードであるならば
				nc--;
				remainder = PackedCracksPerInteger;
			}
			
			int cr = 0;
			uint crackBuf = cracks [cr++];
			uint crackBuf2 = crackBuf;
			
			while (nc-- >= 0) {
				int remainder2;
				if (nc >= 0) {
					crackBuf |= (uint)cracks [cr++] << PackedCracksBitsPerInteger;
					// ８個の一つのパックなので、8にしてやる
					remainder2 = PackedCracksPerInteger;
				} else {
					crackBuf |= crackBuf2 << (2 * remainder);
					remainder2 = remainder;
				}
				
				while (remainder2-- != 0) {
					// Same pair table as Cracks2InnerChains, applied to a running position; case 1
					// moves to (x + 1, y - 1).
					switch (crackBuf & 15) {
					case 0:
						coords [ch].X = ++x;
						coords [ch++].Y = y;
						break;
					
					case 1:
						coords [ch].X = ++x;
						coords [ch++].Y = --y;
						break;
					
					case 5:
						coords [ch].X = x;
						coords [ch++].Y = --y;
						break;
					
					case 6:
						coords [ch].X = --x;
						coords [ch++].Y = --y;
						break;
					
					case 10:
						coords [ch].X = --x;
						coords [ch++].Y = y;
						break;
					
					case 11:
						coords [ch].X = --x;
						coords [ch++].Y = ++y;
						break;
					
					case 15:
						coords [ch].X = x;
						coords [ch++].Y = ++y;
						break;
					
					case 12:
						coords [ch].X = ++x;
						coords [ch++].Y = ++y;
						break;
					
					default:
						break;
					}
					crackBuf >>= 2;
				}
			}
			// Trims the buffer to the points actually produced.
			Array.Resize (ref coords, ch);
		}

		// Cracks to Window Points
		private static void Cracks2InnerCoordinates(out System.Windows.Point[] coords, ushort[] cracks, int crackCount, int startXcr, int startYcr)
		{
			// Same algorithm as the Point32 overload with double-valued output; a change to one
			// should be mirrored in the other.
			if (cracks == null) {
				// 配列の0の配列をつくる
				coords = new System.Windows.Point[0];
				return;
			}
			
			int x = startXcr;
			int y = startYcr;
			
			// パックされたクラックコードは、１つの整数に東西南北のクラックコードを2bitで格納されている。
			int ch = 0;
			// 北東から始まるのか、北西から始まるのか
			switch ((CrackCode)(cracks[0] & 3)) {
				// 北東
			case CrackCode.N:
				x--;
				y--;
				if (crackCount == 4 && (cracks[0] == CrackNWSE)) {
					coords = new System.Windows.Point[2];
					coords [0].X = coords [1].X = x;
					coords [0].Y = coords [1].Y = y;
					return;
				}
				break;
				
				// 北西
			case CrackCode.W:
				x--;
				if (crackCount == 4 && (cracks[0] == CrackWNES)) {
					coords = new System.Windows.Point[5];
					coords [0].X = coords [4].X = x;
					coords [0].Y = coords [4].Y = y;
					coords [1].X = x - 1;
					coords [1].Y = y - 1;
					coords [2].X = x;
					coords [2].Y = y - 2;
					coords [3].X = x + 1;
					coords [3].Y = y - 1;
				
					return;
				}
			
				break;
			
				// それ以外(東、南)なら何も返さない。
			default:
				coords = null;
				return;
			}
			
			
			coords = new System.Windows.Point[crackCount + 1];
			coords [ch].X = x;
			coords [ch].Y = y;
			
			ch++;
			
			int nc = crackCount / PackedCracksPerInteger;
			int remainder = crackCount % PackedCracksPerInteger;
			
			if (remainder == 0) {
				// 一個あたり８クラックコード
				nc--;
				remainder = PackedCracksPerInteger;
			}
			
			int cr = 0;
			uint crackBuf = cracks [cr++];
			uint crackBuf2 = crackBuf;
			
			while (nc-- >= 0) {
				int remainder2;
				if (nc >= 0) {
					crackBuf |= (uint)cracks [cr++] << PackedCracksBitsPerInteger;
					remainder2 = PackedCracksPerInteger;
				} else {
					crackBuf |= crackBuf2 << (2 * remainder);
					remainder2 = remainder;
				}
				
				while (remainder2-- != 0) {
					switch (crackBuf & 15) {
					case 0:
						coords [ch].X = ++x;
						coords [ch++].Y = y;
						break;
					
					case 1:
						coords [ch].X = ++x;
						coords [ch++].Y = --y;
						break;
					
					case 5:
						coords [ch].X = x;
						coords [ch++].Y = --y;
						break;
					
					case 6:
						coords [ch].X = --x;
						coords [ch++].Y = --y;
						break;
					
					case 10:
						coords [ch].X = --x;
						coords [ch++].Y = y;
						break;
					
					case 11:
						coords [ch].X = --x;
						coords [ch++].Y = ++y;
						break;
					
					case 15:
						coords [ch].X = x;
						coords [ch++].Y = ++y;
						break;
					
					case 12:
						coords [ch].X = ++x;
						coords [ch++].Y = ++y;
						break;
					
					default:
						break;
					}
					crackBuf >>= 2;
				}
			}
			Array.Resize (ref coords, ch);
		}

		// Cracks to Outer Coordinates
		private static void Cracks2OuterCoordinates(out Point32[] coords, ushort[] cracks, int crackCount, int startXcr, int startYcr)
		{
			// Walks the same contour backwards: words are read from last to first and every code
			// is reversed, so the pairs describe the pixel chain just outside the region.
			if (cracks == null) {
				coords = new Point32[0];
				return;
			}
			
			int x = startXcr;
			int y = startYcr;
			
			int ch = 0;
			
			switch ((CrackCode)(cracks [0] & 3)) {
			// For an N-first contour the outer start is one left of the start corner on the same
			// row; for W-first it is up and left, the mirror of the inner case.
			case CrackCode.N:
				x--;
				
				// One-pixel contour: its four 4-neighbours. For the pixel at (5,3) with start
				// (6,4) the points are (5,4), (4,3), (5,2), (6,3) and again (5,4).
				if (crackCount == 4 && (cracks[0] == CrackNWSE)) {
					coords = new Point32[5];
					coords [0].X = coords [4].X = x;
					coords [0].Y = coords [4].Y = y;
					coords [1].X = x - 1;
					coords [1].Y = y - 1;
					coords [2].X = x;
					coords [2].Y = y - 2;
					coords [3].X = x + 1;
					coords [3].Y = y - 1;
					
					return;
				}
				break;
			
			case CrackCode.W:
				x--;
				y--;
				
				// The W-first four-crack contour gives a single repeated point.
				if (crackCount == 4 && (cracks[0] == CrackWNES)) {
					coords = new Point32[2];
					coords [0].X = coords [1].X = x;
					coords [0].Y = coords [1].Y = y;
					return;
				}
				break;
			
			default:
				coords = null;
				return;
			}
			
			coords = new Point32[crackCount + 1];
			coords [ch].X = x;
			coords [ch].Y = y;
			
			ch++;
			
			int nc = crackCount / PackedCracksPerInteger;
			int remainder = crackCount % PackedCracksPerInteger;
			
			if (remainder == 0) {
				// 一個あたり８クラックコード
				nc--;
				remainder = PackedCracksPerInteger;
			}
			
			// Starts at the last word; cr walks backwards through the array.
			int cr = nc;
			// XOR with 0xAAAA flips the upper bit of every 2-bit field, which maps each code c to
			// (c + 2) & 3, its opposite; N (1) becomes S (3).
			uint crackBuf = (uint)(cracks [cr--] ^ 0xAAAA);
			
			// Reversed code of the last crack, the top occupied field of the last word; it is
			// appended after the first word so the reversed walk wraps around.
			uint crackBuf3 = (crackBuf >> 2 * (remainder - 1)) & 3;
			uint crackBuf2 = 0;
			int remainder2;
			uint crx;
			for (int nx = 0; nx <= nc; nx++) {
				if (cr >= 0) {
					// The top field of the next earlier word, bits 14-15, is shifted in below the
					// current word, so the last pair of this word is complete.
					crackBuf2 = (uint)(cracks [cr--] ^ 0xAAAA);
					
					crx = (crackBuf2 >> IsInsideFrameFlagPosition) & 3;
					crackBuf = (crackBuf << 2) | crx;
				} else {
					crackBuf = (crackBuf << 2) | crackBuf3;
				}
				
				// Only the first word read, the last in the array, is partly used and contributes
				// 2 * remainder bits; all later words are full.
				if (nx == 0) {
					remainder2 = 2 * remainder;
				} else {
					remainder2 = PackedCracksBitsPerInteger;
				}
				
				while (remainder2 > 0) {
					remainder2 -= 2;
					// Reads pairs from the high end, with the upper two bits being the crack taken
					// first. Value 4 has code 1 above and 0 below, N then E after reversal, and
					// steps to (x + 1, y - 1).
					switch ((crackBuf >> remainder2) & 0xF) {
					// EW
					case 0:
						coords [ch].X = ++x;
						coords [ch++].Y = y;
						break;
					
					// SE
					case 4:
						coords [ch].X = ++x;
						coords [ch++].Y = --y;
						break;
					
					// SN
					case 5:
						coords [ch].X = x;
						coords [ch++].Y = --y;
						break;
					
					// SW
					case 9:
						coords [ch].X = --x;
						coords [ch++].Y = --y;
						break;
					
					// WE
					case 10:
						coords [ch].X = --x;
						coords [ch++].Y = y;
						break;
					
					// NW
					case 14:
						coords [ch].X = --x;
						coords [ch++].Y = ++y;
						break;
					
					// NS
					case 15:
						coords [ch].X = x;
						coords [ch++].Y = ++y;
						break;
					
					// WN
					case 3:
						coords [ch].X = ++x;
						coords [ch++].Y = ++y;
						break;
					
					default:
						break;
					}
				}
				// The word read ahead becomes the current word for the next pass.
				crackBuf = crackBuf2;
			}
			
			Array.Resize (ref coords, ch);
		}
		
		/// <summary>
		/// Double-valued copy of the Point32 overload above.
		/// </summary>
		private static void Cracks2OuterCoordinates(out System.Windows.Point[] coords, ushort[] cracks, int crackCount, int startXcr, int startYcr)
		{
			if (cracks == null) {
				coords = new System.Windows.Point[0];
				return;
			}
			
			int x = startXcr;
			int y = startYcr;
			
			int ch = 0;
			
			switch ((CrackCode)(cracks [0] & 3)) {
			case CrackCode.N:
				x--;
				
				if (crackCount == 4 && (cracks[0] == CrackNWSE)) {
					coords = new System.Windows.Point[5];
					coords [0].X = coords [4].X = x;
					coords [0].Y = coords [4].Y = y;
					coords [1].X = x - 1;
					coords [1].Y = y - 1;
					coords [2].X = x;
					coords [2].Y = y - 2;
					coords [3].X = x + 1;
					coords [3].Y = y - 1;
					
					return;
				}
				break;
			
			case CrackCode.W:
				x--;
				y--;
				
				if (crackCount == 4 && (cracks[0] == CrackWNES)) {
					coords = new System.Windows.Point[2];
					coords [0].X = coords [1].X = x;
					coords [0].Y = coords [1].Y = y;
					return;
				}
				break;
			
			default:
				coords = null;
				return;
			}
			
			coords = new System.Windows.Point[crackCount + 1];
			coords [ch].X = x;
			coords [ch].Y = y;
			
			ch++;
			
			int nc = crackCount / PackedCracksPerInteger;
			int remainder = crackCount % PackedCracksPerInteger;
			
			if (remainder == 0) {
				// 一個あたり8個のクラックコード
				nc--;
				remainder = PackedCracksPerInteger;
			}
			
			int cr = nc;
			uint crackBuf = (uint)(cracks [cr--] ^ 0xAAAA);
			uint crackBuf3 = (crackBuf >> 2 * (remainder - 1)) & 3;
			uint crackBuf2 = 0;
			int remainder2;
			uint crx;
			for (int nx = 0; nx <= nc; nx++) {
				if (cr >= 0) {
					crackBuf2 = (uint)(cracks [cr--] ^ 0xAAAA);
					
					crx = (crackBuf2 >> IsInsideFrameFlagPosition) & 3;
					crackBuf = (crackBuf << 2) | crx;
				} else {
					crackBuf = (crackBuf << 2) | crackBuf3;
				}
				
				if (nx == 0) {
					remainder2 = 2 * remainder;
				} else {
					remainder2 = PackedCracksBitsPerInteger;
				}
				
				while (remainder2 > 0) {
					remainder2 -= 2;
					switch ((crackBuf >> remainder2) & 0xF) {
					// EW
					case 0:
						coords [ch].X = ++x;
						coords [ch++].Y = y;
						break;
					
					// SE
					case 4:
						coords [ch].X = ++x;
						coords [ch++].Y = --y;
						break;
					
					// SN
					case 5:
						coords [ch].X = x;
						coords [ch++].Y = --y;
						break;
					
					// SW
					case 9:
						coords [ch].X = --x;
						coords [ch++].Y = --y;
						break;
					
					// WE
					case 10:
						coords [ch].X = --x;
						coords [ch++].Y = y;
						break;
					
					// NW
					case 14:
						coords [ch].X = --x;
						coords [ch++].Y = ++y;
						break;
					
					// NS
					case 15:
						coords [ch].X = x;
						coords [ch++].Y = ++y;
						break;
					
					// WN
					case 3:
						coords [ch].X = ++x;
						coords [ch++].Y = ++y;
						break;
					
					default:
						break;
					}
				}
				crackBuf = crackBuf2;
			}
			Array.Resize (ref coords, ch);
		}

		// Chains to Coordinates
		private static void Chains2Coordinates(out Point32[] coords, ChainCode[] chains, int startXch, int startYch)
		{
			// Walks the chain from the start pixel and writes one point per step after the start.
			// The last chain entry is not walked, since it is the end mark written by
			// Cracks2InnerChains.
			int x = startXch;
			int y = startYch;
			
			// An empty chain is the single-pixel case and gives one point.
			if (chains.Length == 0) {
				coords = new Point32[1];
				coords[0].X = x;
				coords[0].Y = y;
				return;
			}
			
			// chainsの点は終点と始点が同じ
			int n2 = chains.Length - 1;
			int n4 = n2 + 1;
			
			coords = new Point32[n4];
			
			int nBuf = 0;
			
			coords[0].X = x;
			coords[0].Y = y;
			
			while (nBuf < n2) {
				
				ChainCode eue = chains [nBuf++];
				
				switch (eue) {
				case ChainCode.E:    
					coords [nBuf].X = ++x;
					coords [nBuf].Y = y;
					break;
				
				case ChainCode.NE: 
					coords [nBuf].X = ++x;
					coords [nBuf].Y = --y;
					break;
				
				case ChainCode.N:
					coords [nBuf].X = x;
					coords [nBuf].Y = --y;
					break;
				
				case ChainCode.NW:
					coords [nBuf].X = --x;
					coords [nBuf].Y = --y;
					break;
				
				case ChainCode.W:
					coords [nBuf].X = --x;
					coords [nBuf].Y = y;
					break;
				
				case ChainCode.SW:
					coords [nBuf].X = --x;
					coords [nBuf].Y = ++y;
					break;
				
				case ChainCode.S:
					coords [nBuf].X = x;
					coords [nBuf].Y = ++y;
					break;
				
				case ChainCode.SE:
					coords [nBuf].X = ++x;
					coords [nBuf].Y = ++y;
					break;
				}
			}
			Array.Resize (ref coords, n4);
		}

		// Coordinate to Chain code Value
		private static ChainCode Coordinate2Chain (int dx, int dy)
		{
			// Maps a unit step to its chain code; a zero step or a step longer than one falls back
			// to E.
			ChainCode c = ChainCode.E;
			
			switch (dx) {
			case -1:
				switch (dy) {
				case -1:
					c = ChainCode.NW;
					break;
				
				case 0:
					c = ChainCode.W;
					break;
				
				case 1:
					c = ChainCode.SW;
					break;
				
				default:
					break;
				}
				break;
			
			case 0:
				switch (dy) {
				case -1:
					c = ChainCode.N;
					break;
				
				case 1:
					c = ChainCode.S;
					break;
				
				default:
					break;
				}
				break;
			
			case 1:
				switch (dy) {
				case -1:
					c = ChainCode.NE;
					break;
				
				case 0:
					c = ChainCode.E;
					break;
				
				case 1:
					c = ChainCode.SE;
					break;
				
				default:
					break;
				}
				break;
			
			default:
				break;
			}
			return c;
		}
		
		// Chains to Cracks
		private static void Chains2Cracks(out CrackCode[] cracks, out int startXcr, out int startYcr, ChainCode[] chains, int startXch, int startYch)
		{
			// Converts an 8-connected chain around pixels into 4-connected cracks along pixel
			// edges. For each step it first emits corner cracks chosen by the turn from the
			// previous chain value, then the cracks of the step itself; sharp turns take back
			// cracks already emitted.
			int ne = chains.Length;
			
			// An empty chain is one pixel: four cracks N, W, S, E, starting at the lower-right
			// corner of that pixel.
			if (ne == 0) {
				// 北西南東
				cracks = new CrackCode[4]{CrackCode.N, CrackCode.W, CrackCode.S, CrackCode.E};

				startXcr = startXch + 1;
				startYcr = startYch + 1;

				return;
			}
			
			// Each step emits at most four cracks, plus four for the wrap; the array is trimmed to
			// cr at the end.
			cracks = new CrackCode[4 * ne + 4];
			
			int cr = 0;
			int ch = 0;
			// The previous value starts as the last step, so the first turn is measured across the
			// closing point.
			int pch = (byte)chains [ne - 1];
			
			while (ne-- != 0) {
				int cch = (byte)chains [ch++];
				
				// DELTA is N/8cyclic-adjustment of cch ccw from pch
				int delta = (cch - pch + 8) % 8;
				
				// Example: previous value 0 and current 2 give delta 2; previous 7 and current 1
				// give (1 - 7 + 8) % 8 = 2.
				int i = delta;
				switch (i) {
				// A small turn after a diagonal step adds one corner crack, chosen by the previous
				// value.
				case 1: 
					int index = pch;
					switch (index) {
					case 1:
						cracks [cr++] = CrackCode.N;
						break;
					
					case 3:
						cracks [cr++] = CrackCode.W;
						break;
					
					case 5:
						cracks [cr++] = CrackCode.S;
						break;
					
					case 7:
						cracks [cr++] = CrackCode.E;
						break;
					}
					break;
				
				case 2:
					int i3 = pch;
					switch (i3) {
					case 0:
					case 1:
						cracks [cr++] = CrackCode.N;
						break;
					
					case 2:
					case 3:
						cracks [cr++] = CrackCode.W;
						break;
					
					case 4:
					case 5:
						cracks [cr++] = CrackCode.S;
						break;
					
					case 6:
					case 7:
						cracks [cr++] = CrackCode.E;
						break;
					}
					break;
				
				case 3:
					int i4 = pch;
					switch (i4) {
					case 0:
						cracks [cr++] = CrackCode.N;
						break;
					
					case 1:
						cracks [cr++] = CrackCode.N;
						cracks [cr++] = CrackCode.W;
						break;
					
					case 2:
						cracks [cr++] = CrackCode.W;
						break;
					
					case 3:
						cracks [cr++] = CrackCode.W;
						cracks [cr++] = CrackCode.S;
						break;
					
					case 4:
						cracks [cr++] = CrackCode.S;
						break;
					
					case 5:
						cracks [cr++] = CrackCode.S;
						cracks [cr++] = CrackCode.E;
						break;
					
					case 6:
						cracks [cr++] = CrackCode.E;
						break;
					
					case 7:
						cracks [cr++] = CrackCode.E;
						cracks [cr++] = CrackCode.N;
						break;
					}
					break;
				
				case 4:
					int i7 = pch;
					switch (i7) {
					case 0:
					case 1:
						cracks [cr++] = CrackCode.N;
						cracks [cr++] = CrackCode.W;
						break;
					
					case 2:
					case 3:
						cracks [cr++] = CrackCode.W;
						cracks [cr++] = CrackCode.S;
						break;
					
					case 4:
					case 5:
						cracks [cr++] = CrackCode.S;
						cracks [cr++] = CrackCode.E;
						break;
					
					case 6:
					case 7:
						cracks [cr++] = CrackCode.E;
						cracks [cr++] = CrackCode.N;
						break;
					}
					break;
				
				case 5:
					// Delta 5 is a reversal: two cracks are taken back and this step emits
					// nothing.
					cr -= 2;
					pch = cch;
					continue;
				
				case 6:
					// Delta 6 takes back one crack.
					cr--;
					break;
				
				case 7:
					// Delta 7 takes back one crack only when the previous step was axis-aligned.
					if (pch % 2 == 0) {
						cr--;
					}
					break;
				
				default:
					break;
				}
				
				// Even values emit one crack in their direction; diagonal values emit two, for
				// example value 1 emits N then E.
				switch (cch) {
				case 0:
					cracks [cr++] = CrackCode.E;
					break;
				
				case 1:
					cracks [cr++] = CrackCode.N;
					cracks [cr++] = CrackCode.E;
					break;
				
				case 2:
					cracks [cr++] = CrackCode.N;
					break;
				
				case 3:
					cracks [cr++] = CrackCode.W;
					cracks [cr++] = CrackCode.N;
					break;
				
				case 4:
					cracks [cr++] = CrackCode.W;
					break;
				
				case 5:
					cracks [cr++] = CrackCode.S;
					cracks [cr++] = CrackCode.W;
					break;
				
				case 6:
					cracks [cr++] = CrackCode.S;
					break;
				
				case 7:
					cracks [cr++] = CrackCode.E;
					cracks [cr++] = CrackCode.S;
					break;
				
				default:
					break;
				}
				pch = cch;
			}

			// Moves the chain start pixel to the crack start corner, according to the side the
			// first crack runs along.
			switch (cracks[0]) {
			case CrackCode.E:
				startYch ++;
				break;

			case CrackCode.N:
				startXch ++;
				startYch ++;
				break;

			case CrackCode.W:
				startXch ++;
				break;
			}

			startXcr = startXch;
			startYcr = startYch;
			
			Array.Resize (ref cracks, cr);
		}

		/// <summary>
		/// Fills innerChains from this region's cracks without an end mark; a region with no cracks
		/// gets the shared empty array.
		/// </summary>
		private void Cracks2InnerChains () {
			int crackCount = CrackCount;
			if (crackCount < 1) {
				innerChains = emptyChains;
				return;
			}
			
			ushort[] cracksBuf = CracksPacked;
			if (cracksBuf == null) {
				innerChains = emptyChains;
				return;
			}
			
			// Two entries per crack is a safe upper bound; the array is trimmed at the end.
			innerChains = new ChainCode[2 * crackCount + 1];
			
			ChainCode[] chains = innerChains;
			
			// PackedCracksPerIntegerは８ 
			int icr = crackCount / PackedCracksPerInteger;
			int m = crackCount % PackedCracksPerInteger;
			
			if (m == 0) {
				icr--;
				m = PackedCracksPerInteger;
			}
			
			int ch = 0;
			
			int n = 0;
			uint c1 = cracksBuf[n++];
			uint c0 = c1;
			
			while (icr-- >= 0) {
				int i;
				if (icr >= 0) {
					c1 |= (uint)cracksBuf[n++] << PackedCracksBitsPerInteger;
					i = PackedCracksPerInteger;
				} else {
					c1 |= c0 << (2 * m);
					i = m;
				}
				
				while (i-- != 0) {
					switch (c1 & 15) {
					case 0:
						chains[ch++] = ChainCode.E;
						break;

					case 1:
						chains[ch++] = ChainCode.NE;
						break;

					case 5:
						chains[ch++] = ChainCode.N;
						break;

					case 6:
						chains[ch++] = ChainCode.NW;
						break;

					case 10:
						chains[ch++] = ChainCode.W;
						break;

					case 11:
						chains[ch++] = ChainCode.SW;
						break;

					case 15:
						chains[ch++] = ChainCode.S;
						break;

					case 12:
						chains[ch++] = ChainCode.SE;
						break;
					}
					
					c1 >>= 2;
				}
			}
			Array.Resize(ref innerChains, ch);
		}

		/// <summary>
		/// Same backward, reversed reading as Cracks2OuterCoordinates, writing chain codes instead
		/// of points; value 3 is E then S and gives SE.
		/// </summary>
		private void Cracks2OuterChains ()
		{
			int ch = 0;
			
			ushort[] cracksBuf = CracksPacked;
			int crackCount = CrackCount;
			if (crackCount < 1 || cracksBuf == null) {
				outerChains = emptyChains;
				return;
			}
			
			outerChains = new ChainCode[2 * crackCount + 1];
			
			ChainCode[] chains = outerChains;
			
			// PackedCracksPerIntegerは８ 
			int nc = crackCount / PackedCracksPerInteger;
			int l = crackCount % PackedCracksPerInteger;
			
			if (l == 0) {
				nc--;
				l = PackedCracksPerInteger;
			}
			
			int cr = nc;
			uint crackBuf = (uint)(cracksBuf [cr--] ^ 0xAAAA);
			
			uint crackBuf3 = (crackBuf >> 2 * (l - 1)) & 3;
			uint crackBuf2 = 0;
			
			for (int nx = 0; nx <= nc; nx++) {
				if (cr >= 0) {
					crackBuf2 = (uint)(cracksBuf [cr--] ^ 0xAAAA);
					
					uint crx = (crackBuf2 >> IsInsideFrameFlagPosition) & 3;
					crackBuf = (crackBuf << 2) | crx;
				} else {
					crackBuf = (crackBuf << 2) | crackBuf3;
				}
				
				int l2;
				if (nx == 0) {
					l2 = 2 * l;
				} else {
					l2 = PackedCracksBitsPerInteger;
				}
				
				while (l2 > 0) {
					l2 -= 2;
					int c = (int)((crackBuf >> l2) & 0xF);
					int i = c;
					switch (i) {
					case 0:
						chains [ch++] = ChainCode.E;
						break;
						
					case 4:
						chains [ch++] = ChainCode.NE;
						break;
						
					case 5:
						chains [ch++] = ChainCode.N;
						break;
						
					case 9:
						chains [ch++] = ChainCode.NW;
						break;
						
					case 10:
						chains [ch++] = ChainCode.W;
						break;
						
					case 14:
						chains [ch++] = ChainCode.SW;
						break;
						
					case 15:
						chains [ch++] = ChainCode.S;
						break;
						
					case 3:
						chains [ch++] = ChainCode.SE;
						break;
					}
				}
				crackBuf = crackBuf2;
			}
			Array.Resize (ref outerChains, ch);
		}
		#endregion
		
		#endregion

		#region Frequently used private methodes

		#region ConvertCracksToChordsMethods

		#region Get_Chords

		/// <summary>
		/// Builds the chords if needed; a region with no form at all reports 0.
		/// </summary>
		public int ChordCount {
			get {
				Chord[] chordTabel = GetChords ();
				if (chordTabel != null) {
					return chordTabel.Length;
				} else {
					return 0;
				}
			}
		}
		
		/// <summary>
		/// Returns the cached array itself, so edits by the caller change the region; Translate
		/// relies on this to shift chords in place.
		/// </summary>
		public Chord[] GetChords ()
		{
			ValidateChords ();
			
			return chords;
		}
		
		/// <summary>
		/// Makes chords the only form: all caches are cleared first, then the source is copied so
		/// later edits to it do not reach the region.
		/// </summary>
		internal void SetChords (Chord[] chordsSrc)
		{
			SetRepresentation (Representation2dType.Chords);
			int count = chordsSrc.Length;
			chords = new Chord[count];
			for (int i = 0; i < count; i++) {
				chords [i] = chordsSrc [i];
			}
		}

		internal void SetChords (List<Chord> chordsSrc)
		{
			SetRepresentation (Representation2dType.Chords);
			int count = chordsSrc.Count;
			chords = new Chord[count];
			for (int i = 0; i < count; i++) {
				chords [i] = chordsSrc [i];
			}
		}

		/// <summary>
		/// Returns vertical runs; Contours2VChords describes how their fields are used.
		/// </summary>
		internal Chord[] GetYChords ()
		{
			Chord[] chords;
			
			int i;
			
			Contours2VChords (out chords, out i);
			
			return chords;
		}

		/// <summary>
		/// Returns a copy, never null, together with its length; an empty region gives an empty
		/// array and 0.
		/// </summary>
		internal int GetChords (out Chord[] chordsDst)
		{
			Chord[] chord = GetChords ();
			if (chord == null) {
				chordsDst = new Chord[0];
				return 0;
			}
			int count = chord.Length;

			chordsDst = new Chord[count];
			for (int i = 0; i < count; i++) {
				chordsDst [i].Y = chord [i].Y;
				chordsDst [i].X = chord [i].X;
				chordsDst [i].Length = chord [i].Length;
			}
			
			return count;
		}
		#endregion

		#region Cracks to Chords
		/// <summary>
		/// Builds the chords of one contour. Every N or S crack puts a boundary point into a
		/// key-sorted doubly linked list, and consecutive pairs of points on a row become a chord.
		/// Example: the pixel at (5,3) traced from (6,4) as N, W, S, E adds points (6,3) and (5,3),
		/// which sorted give a chord with Y = 3, X = 5 and Length 1.
		/// </summary>
		internal static void Cracks2Chords (out Chord[] chords, ushort[] cracksPacked, int ncracks, int startX, int startY)
		{
			ChordDoubleListItem curitem;
			ChordDoubleListItem itemmin = new ChordDoubleListItem ();
			ChordDoubleListItem itemmax = new ChordDoubleListItem ();
			
			// この三つの連結リストのKeyは下の順番である
			itemmin.Key = Int64.MinValue;
			// Two sentinels with the smallest and largest keys bound every walk, so the cursor
			// never runs off either end of the list.
			itemmin.Next = itemmax;
			itemmin.Prev = null;
			itemmax.Key = Int64.MaxValue;
			itemmax.Next = null;
			itemmax.Prev = itemmin;
			
			// The cursor keeps the last insertion point; successive cracks are close together on
			// the contour, so most walks are short.
			curitem = itemmin;
			
			CrackCode[] cracks;
			UnpackCracks (out cracks, cracksPacked, ncracks, false);
			
			int nChordDouble = 0;
			Cracks2Chords1 (ref cracks, ncracks, startX, startY, ref curitem, ref nChordDouble);
			
			// 始端と終端で一度ずつ検査するから、/2を行う。
			nChordDouble /= 2;
			chords = new Chord[nChordDouble];
			
			int ch = 0;
			itemmin = itemmin.Next;
			// Consecutive items pair up as the start and exclusive end of one run.
			while (nChordDouble-- != 0) {
				chords [ch].Y = itemmin.Y;
				int xmin = itemmin.X;
				chords [ch].X = xmin;
				itemmin = itemmin.Next;
				chords [ch].Length = itemmin.X - xmin;
				itemmin = itemmin.Next;
				ch++;
			}
		}

		/// <summary>
		/// Walks one contour from (x, y), moving on E and W cracks and inserting a key for each N
		/// or S crack. Because the count is accumulated in nchordsAccu, several contours, the outer
		/// one and the holes, can share one list.
		/// </summary>
		private static void Cracks2Chords1 (ref CrackCode[] cracks, int ncracks, int x, int y, ref ChordDoubleListItem curitem, ref int nchordsAccu)
		{
			int i = 0;
			int nchords = nchordsAccu;
			
			while (true) {
				if (ncracks-- == 0) {
					nchordsAccu = nchords;
					return;
				}
				
				CrackCode cr = cracks [i++];
				if (cr == CrackCode.E) {
					x++;
				} else if (cr == CrackCode.W) {
					x--;
				} else {
					nchords ++;
					ChordDoubleListItem tmpitem = new ChordDoubleListItem ();
					Int64 tmpkey;
					
					// クラックコードが北なら
					if (cr == CrackCode.N) {
						// An N crack records the row above its lower end and an S crack the row of
						// its upper end, so both record the row of the pixels beside them.
						tmpkey = MakeKey (x, --y);
					} else {
						tmpkey = MakeKey (x, y++);
					}
					tmpitem.Key = tmpkey;
					
					// If the new key is smaller, the cursor walks back and the item is linked
					// after the stopping item; otherwise it walks forward and the item is linked
					// before it.
					if (tmpkey < curitem.Key) {
						// keyの大小を比較して、小さければcurItemを前の要素へ移していく。
						while (tmpkey < curitem.Key) {
							curitem = curitem.Prev;
						}
						
						// いまスキャンしたcurItemの次の要素の前に入れる。
						tmpitem.Next = curitem.Next;
						// The chained assignment sets both the old successor's Prev and
						// curitem.Next to the new item in one statement.
						curitem.Next = tmpitem.Next.Prev = tmpitem;
						tmpitem.Prev = curitem;
						continue;
					}

					// 現在のkey以上のキーが見つかった時に、ループを終了する。
					while (curitem.Key < tmpkey) {
						curitem = curitem.Next;
					}
				
					// curItemの前に要素を追加して、リンクリストで結合する。
					tmpitem.Prev = curitem.Prev;
					curitem.Prev = tmpitem.Prev.Next = tmpitem;
					tmpitem.Next = curitem;
				}
			}
		}
		
		/// <summary>
		/// Column version: E and W cracks create keys with x and y swapped, so the list sorts by
		/// column then row, while N and S cracks only move y.
		/// </summary>
		private static void Cracks2VChords1 (ref CrackCode[] cracks, int ncracks, int x, int y, ref ChordDoubleListItem curitem, ref int nchordsAccu)
		{
			int i = 0;
			int nchords = nchordsAccu;
			
			while (true) {
				if (ncracks-- == 0) {
					nchordsAccu = nchords;
					return;
				}
				
				CrackCode cr = cracks [i++];
				if (cr == CrackCode.S) {
					y++;
				} else if (cr == CrackCode.N) {
					y--;
				} else {
					nchords ++;
					ChordDoubleListItem tmpitem = new ChordDoubleListItem ();
					Int64 tmpkey;
					
					if (cr == CrackCode.W) {
						tmpkey = MakeKey (y, --x);
					} else {
						tmpkey = MakeKey (y, x++);
					}
					
					tmpitem.Key = tmpkey;
					if (tmpkey < curitem.Key) {
						while (tmpkey < curitem.Key) {
							curitem = curitem.Prev;
						}
						
						tmpitem.Next = curitem.Next;
						curitem.Next = tmpitem.Next.Prev = tmpitem;
						tmpitem.Prev = curitem;
						continue;
					}

					while (curitem.Key < tmpkey) {
						curitem = curitem.Next;
					}
					
					tmpitem.Prev = curitem.Prev;
					curitem.Prev = tmpitem.Prev.Next = tmpitem;
					tmpitem.Next = curitem;
				}
			}
		}

		// 縦軸座標、横軸座標から、KEYを作成する
		private static Int64 MakeKey (int x, int y)
		{
			// Row in the high 32 bits and offset column in the low 32 bits, so keys order by row
			// and then by column. Example: x = 5, y = 3 gives 3 * 2^32 + 5 + 0x4000000; a negative
			// row gives a negative key, which still sorts before larger rows.
			return (((Int64)y) << 32) | (x + (Int64)CoordOffset);
		}
		#endregion

		#region Contours to Chords
		/// <summary>
		/// Same as the Chord version but packs each run as three ints: row, start and exclusive
		/// end. nchords receives the number of ints written, three per run.
		/// </summary>
		internal void Contours2Chords (out int[] chords, out int nchords)
		{
			ChordDoubleListItem curitem;
			ChordDoubleListItem itemmin = new ChordDoubleListItem ();
			ChordDoubleListItem itemmax = new ChordDoubleListItem ();

			// この三つの連結リストのKeyは下の順番である
			itemmin.Key = Int64.MinValue;
			itemmin.Next = itemmax;
			itemmin.Prev = null;
			itemmax.Key = Int64.MaxValue;
			itemmax.Next = null;
			itemmax.Prev = itemmin;

			curitem = itemmin;

			int n = 0;
			
			int startX;
			
			int startY;
			
			CrackCode[] cracks;
			
			GetCracks (out cracks, out startX, out startY);
			
			// Holes go into the same list, so their points split the outer runs: a row with outer
			// points 0 and 10 and hole points 3 and 6 yields the runs [0,3) and [6,10).
			Cracks2Chords1 (ref cracks, cracks.Length, startX, startY, ref curitem, ref n);
			for (int i = 0; i < Count; i++) {
				this [i].GetCracks (out cracks, out startX, out startY);
				Cracks2Chords1 (ref cracks, cracks.Length, startX, startY, ref curitem, ref n);
			}
			
			n /= 2;
			
			chords = new int[3 * n];
			
			int l = 0;
			itemmin = itemmin.Next;
			while (n-- != 0) {
				chords [l++] = itemmin.Y;
				chords [l++] = itemmin.X;
				itemmin = itemmin.Next;
				chords [l++] = itemmin.X;
				itemmin = itemmin.Next;
			}
			
			nchords = l;
		}

		/// <summary>
		/// Chords of the region with its holes removed, in row and then column order.
		/// </summary>
		private void Contours2Chords (out Chord[] chords, out int nchords)
		{
			ChordDoubleListItem curitem;
			ChordDoubleListItem itemmin = new ChordDoubleListItem ();
			ChordDoubleListItem itemmax = new ChordDoubleListItem ();

			// この三つの連結リストのKeyは下の順番である
			itemmin.Key = Int64.MinValue;
			itemmin.Next = itemmax;
			itemmin.Prev = null;
			itemmax.Key = Int64.MaxValue;
			itemmax.Next = null;
			itemmax.Prev = itemmin;

			curitem = itemmin;

			int n = 0;
			
			int startX;

			int startY;

			int startX2;

			int startY2;

			CrackCode[] cracks;

			GetCracks (out cracks, out startX, out startY);

			Cracks2Chords1 (ref cracks, cracks.Length, startX, startY, ref curitem, ref n);
			for (int i = 0; i < Count; i++) {
				this [i].GetCracks (out cracks, out startX2, out startY2);
				Cracks2Chords1 (ref cracks, cracks.Length, startX2, startY2, ref curitem, ref n);
			}
			
			n /= 2;
		
			chords = new Chord[n];
			
			int l = 0;
			itemmin = itemmin.Next;
			while (n-- != 0) {
				chords [l].Y = itemmin.Y;
				int xmin = itemmin.X;
				chords [l].X = xmin;
				itemmin = itemmin.Next;
				chords [l].Length = itemmin.X - xmin;
				itemmin = itemmin.Next;
				l++;
			}
			
			nchords = l;
		}


		/// <summary>
		/// Vertical runs. Because the keys hold columns in their upper half, each returned Chord
		/// has the column in Y, the first row in X and the run height in Length.
		/// </summary>
		private void Contours2VChords (out Chord[] chords, out int nchords)
		{
			ChordDoubleListItem curitem;
			ChordDoubleListItem itemmin = new ChordDoubleListItem ();
			ChordDoubleListItem itemmax = new ChordDoubleListItem ();

			// この三つの連結リストのKeyは下の順番である
			itemmin.Key = Int64.MinValue;
			itemmin.Next = itemmax;
			itemmin.Prev = null;
			itemmax.Key = Int64.MaxValue;
			itemmax.Next = null;
			itemmax.Prev = itemmin;

			curitem = itemmin;

			int n = 0;
			
			int startX;
			
			int startY;
			
			CrackCode[] cracks;
			
			GetCracks (out cracks, out startX, out startY);

			Cracks2VChords1 (ref cracks, cracks.Length, startX, startY, ref curitem, ref n);
			for (int i = 0; i < Count; i++) {
				this [i].GetCracks (out cracks, out startX, out startY);
				Cracks2VChords1 (ref cracks, cracks.Length, startX, startY, ref curitem, ref n);
			}
			
			n /= 2;
			
			chords = new Chord[n];
			
			int l = 0;
			itemmin = itemmin.Next;
			while (n-- != 0) {
				chords [l].Y = itemmin.Y;
				int xmin = itemmin.X;
				chords [l].X = xmin;
				itemmin = itemmin.Next;
				chords [l].Length = itemmin.X - xmin;
				itemmin = itemmin.Next;
				l++;
			}
			
			nchords = l;
		}
		#endregion

		/// <summary>
		/// Fills the chords cache from the outer contour and all holes.
		/// </summary>
		private void Cracks2Chords ()
		{
			int ngaps;
			
			Contours2Chords (out chords, out ngaps);
		}

		/// <summary>
		/// Turns chords back into a crack contour by tracing them with TracerBin; the callback
		/// copies the traced contour into this region.
		/// </summary>
		private void Chords2Cracks (Chord[] chords, int nchords)
		{
			if (nchords < 1) {
				return;
			}
			
			List<Region2d> plac = new List<Region2d> ();

			// CrackCodeにするためのTracerを生成する。
			OutRegionCallback outRegion = delegate(TracerBase tracer1) {
				// Only the object (outer) contour is stored; hole contours are ignored.
				if (tracer1.ContourType != ContourType.Object) {
					return 0;
				}
				// Set overwrites the cracks, area, ID, start corner and frame flags with the
				// tracer's values.
				Set (ref tracer1);
                Common.SetAtGrow<Region2d>(plac, this.ID, this);
				return 0;
			};
			
			TracerBin tracer = new TracerBin ();
			tracer.SetOutRegionCallback (outRegion);
			tracer.MinArea = 0;
			tracer.Connectivity8 = true;
			tracer.TraceBackground = false;
			// The ID is saved and restored because Set replaces it with the tracer's ID.
			int id = ID;
			tracer.Trace (chords);
			ID = id;
		}
		#endregion
		
		#region Basic Get/Set Methods

		#region Cracks
		/// <summary>
		/// Reading it converts to cracks first, so the value always matches the crack contour.
		/// </summary>
		public int StartX {
			get {
				GetCracksPacked ();
				
				return startX;
			}
			
			internal set {
				startX = value;
			}
		}
		
		public int StartY {
			get {
				GetCracksPacked ();
				
				return startY;
			}
			
			internal set {
				startY = value;
			}
		}
		
		/// <summary>
		/// Builds the cracks if needed before reporting their number.
		/// </summary>
		public int CrackCount {
			get {
				ValidateCracks ();
				
				return crackCount;
			}
		}
		
		/// <summary>
		/// Number of 16-bit words, eight cracks per word.
		/// </summary>
		internal int CrackCountPacked {
			get {
				if (cracksPacked == null) {
					GetCracksPacked ();
				}
				return cracksPacked.Length;
			}
		}
		
		/// <summary>
		/// True when the first crack is N; SetCracksNoPolygonClear makes the crack arrays it stores
		/// start with N. An empty contour counts as counter-clockwise.
		/// </summary>
		internal bool IsContourCCW {
			get {
				GetCracksPacked ();
				
				int c = crackCount;
				
				if (c < 1) {   
					return true;
				} else {
					bool ccw = false;
					// cracksPackedを資料を新規に生成しているので、アクセスポインタが変わる。だからGetCracksPackedを挟んでいる。
					CrackCode first = (CrackCode)(cracksPacked [0] & 3);
					if (first == CrackCode.N) {
						ccw = true;
					}
					return ccw;
				}
			}
		}
		
		/// <summary>
		/// For contours of up to 16 cracks, the packed words form a 32-bit key with word 1 in the
		/// upper half; longer contours give 0.
		/// </summary>
		internal UInt32 CrackKey {
			get {
				switch (CrackCountPacked) {
				case 1:
					return GetCrackPacked (0);
				
				case 2:
					return (((UInt32)GetCrackPacked (1)) << 16) | GetCrackPacked (0);
				
				default:
					return 0;
				}
			}
		}
		
		/// <summary>
		/// Raw field without validation; Cracks2InnerChains reads it only after reading CrackCount,
		/// which validates.
		/// </summary>
		internal ushort[] CracksPacked {
			get { return cracksPacked; }
		}
		
		/// <summary>
		/// Unpacks into one CrackCode per crack, without an end mark.
		/// </summary>
		public void GetCracks (out CrackCode[] cracks, out int startX, out int startY)
		{
			ValidateCracks ();
			
			UnpackCracks (out cracks, cracksPacked, crackCount, false);
			
			startX = this.startX;
			startY = this.startY;
		}
		
		/// <summary>
		/// Reverses the direction of the contour. The start corner stays as it is, which is valid
		/// because a closed contour returns to it, and the packed array is replaced by a new one.
		/// </summary>
		public void ReverseCracks ()
		{
			ValidateCracks ();
			
			// Validateにより、アクセスポインタが変わるので、改めて引っ張ってる
			ReverseCracks (ref cracksPacked, crackCount);
		}
		
		/// <summary>
		/// Returns the cached array itself, not a copy.
		/// </summary>
		public ushort[] GetCracksPacked ()
		{
			ValidateCracks ();
			
			return cracksPacked;
		}
		
		/// <summary>
		/// Words needed for a crack count, rounded up: 10 cracks need 2 words, 16 need 2 and 17
		/// need 3.
		/// </summary>
		internal static int CrackCount2CrackCountPacked (int crackCount)
		{
			// １６ビット（2bit4方向DIVIDED８）
			int n = crackCount / PackedCracksPerInteger;
			int l = crackCount % PackedCracksPerInteger;
			return l != 0 ? n + 1 : n;
		}
		
		/// <summary>
		/// Copies the packed words, count and start corner of another region and marks cracks as
		/// the source form; the other caches of this region are not cleared.
		/// </summary>
		internal void SetCracks (Region2d regSrc)
		{
			bool useCC = false;
			
			if (!useCC) {
				ushort[] cracks = regSrc.GetCracksPacked ();
				int ncracks = regSrc.CrackCountPacked;
				// A fresh array, so later changes to the source do not reach this region.
				ushort[] cracksPackedDst = cracksPacked = new ushort[ncracks];
				
				int n;
				
				for (n = 0; n < ncracks; n++) {
					cracksPackedDst [n] = cracks [n];
				}
				crackCount = regSrc.CrackCount;
			}
			
			Representation = Representation2dType.Cracks;
			StartX = regSrc.StartX;
			StartY = regSrc.StartY;
		}
		
		/// <summary>
		/// Stores the cracks without touching the polygon. A contour that does not begin with N is
		/// reversed first, so stored contours start with N; the start corner is kept because a
		/// closed contour returns to it.
		/// </summary>
		internal void SetCracksNoPolygonClear (CrackCode[] cracks, int crackCount, int startX, int startY)
		{
			if (crackCount > 0) {
				if (cracks [0] != CrackCode.N) {
					ReverseCracks (cracks, crackCount);
				}
			}
			PackCracks (out cracksPacked, cracks, crackCount);
			this.crackCount = crackCount;
			this.startX = startX;
			this.startY = startY;
		}
		
		/// <summary>
		/// Clears every cache, the polygon included, then stores the cracks.
		/// </summary>
		internal void SetCracks (CrackCode[] cracks, int crackCount, int startX, int startY)
		{
			SetRepresentation (Representation2dType.Cracks);
			SetCracksNoPolygonClear (cracks, crackCount, startX, startY);

		}
		
		/// <summary>
		/// Stores the caller's array itself, so the caller must not change it afterwards; unlike
		/// SetCracks, no N-first reversal is applied.
		/// </summary>
		internal void SetCracksPacked (ushort[] cracksPacked, int crackCount, int startX, int startY)
		{
			SetRepresentation (Representation2dType.Cracks);
			this.cracksPacked = cracksPacked;
			this.crackCount = crackCount;
			this.startX = startX;
			this.startY = startY;
		}
		
		/// <summary>
		/// Unpacks with a trailing CrackEnd, so the array is one longer than CrackCount.
		/// </summary>
		internal void GetCracksWithEndMark (out CrackCode[] cracks, out int startX, out int startY)
		{
			ValidateCracks ();
			
			UnpackCracks (out cracks, cracksPacked, crackCount, true);
			
			startX = this.startX;
			startY = this.startY;
		}
		
		/// <summary>
		/// Copies exactly the words in use.
		/// </summary>
		internal void GetCracksPacked (out ushort[] cracksPackedDst, out int crackCount, out int startX, out int startY)
		{
			ushort[] cracks = GetCracksPacked ();
			
			int n = this.crackCount / PackedCracksPerInteger;
			int m = this.crackCount % PackedCracksPerInteger;
			int l = m != 0 ? n + 1 : n;
			
			cracksPackedDst = new ushort[l];
			
			for (int i = 0; i < l; i++) {
				cracksPackedDst [i] = cracks [i];
			}
			
			startX = this.startX;
			startY = this.startY;
			crackCount = this.crackCount;
		}
		
		// 逐次４連結のクラックコードを32bit変数に東西南北の方向を格納しています。
		internal static UInt32 PackCracks16 (CrackCode[] cracks, int crackCount)
		{
			// Outside 4 to 16 cracks the result is 0. Crack i goes to bits 2i, so 8 cracks fill
			// the low 16 bits.
			if (16 < crackCount || crackCount < 4) {
				// クラックコードの配列は１６個以下、そして４個以上なければならない。
				return 0;
			}

            uint crackULInt = (byte) cracks[0]
				| ((uint)((byte)cracks [1]) << 2)
				| ((uint)((byte)cracks [2]) << 4)
				| ((uint)((byte)cracks [3]) << 6);
			
			int i = crackCount;
			switch (i) {
			case 6:
				crackULInt |= (uint)((byte)cracks [4]) << 8;
				crackULInt |= (uint)((byte)cracks [5]) << 10;
				break;
			
			case 8:
				crackULInt |= (uint)((byte)cracks [4]) << 8;
				crackULInt |= (uint)((byte)cracks [5]) << 10;
				crackULInt |= (uint)((byte)cracks [6]) << 12;
				// IsInsideFrameFlagPosition is used here only as the value 14, the bit offset of
				// crack 7.
				crackULInt |= (uint)((byte)cracks [7]) << IsInsideFrameFlagPosition;
				break;
			
			case 10:
				crackULInt |= (uint)((byte)cracks [4]) << 8;
				crackULInt |= (uint)((byte)cracks [5]) << 10;
				crackULInt |= (uint)((byte)cracks [6]) << 12;
				crackULInt |= (uint)((byte)cracks [7]) << IsInsideFrameFlagPosition;
				crackULInt |= (uint)((byte)cracks [8]) << 16;
				crackULInt |= (uint)((byte)cracks [9]) << 18;
				break;
			
			case 12:
				crackULInt |= (uint)((byte)cracks [4]) << 8;
				crackULInt |= (uint)((byte)cracks [5]) << 10;
				crackULInt |= (uint)((byte)cracks [6]) << 12;
				crackULInt |= (uint)((byte)cracks [7]) << IsInsideFrameFlagPosition;
				crackULInt |= (uint)((byte)cracks [8]) << 16;
				crackULInt |= (uint)((byte)cracks [9]) << 18;
				crackULInt |= (uint)((byte)cracks [10]) << 20;
				crackULInt |= (uint)((byte)cracks [11]) << 22;
				break;
			
			case 14:
				crackULInt |= (uint)((byte)cracks [4]) << 8;
				crackULInt |= (uint)((byte)cracks [5]) << 10;
				crackULInt |= (uint)((byte)cracks [6]) << 12;
				crackULInt |= (uint)((byte)cracks [7]) << IsInsideFrameFlagPosition;
				crackULInt |= (uint)((byte)cracks [8]) << 16;
				crackULInt |= (uint)((byte)cracks [9]) << 18;
				crackULInt |= (uint)((byte)cracks [10]) << 20;
				crackULInt |= (uint)((byte)cracks [11]) << 22;
				crackULInt |= (uint)((byte)cracks [12]) << 24;
				crackULInt |= (uint)((byte)cracks [13]) << 26;
				break;
			
			case 16:
				crackULInt |= (uint)(byte)(cracks [4]) << 8;
				crackULInt |= (uint)(byte)(cracks [5]) << 10;
				crackULInt |= (uint)(byte)cracks [6] << 12;
				crackULInt |= (uint)(byte)cracks [7] << IsInsideFrameFlagPosition;
				crackULInt |= (uint)(byte)cracks [8] << 16;
				crackULInt |= (uint)(byte)cracks [9] << 18;
				crackULInt |= (uint)(byte)cracks [10] << 20;
				crackULInt |= (uint)(byte)cracks [11] << 22;
				crackULInt |= (uint)(byte)cracks [12] << 24;
				crackULInt |= (uint)(byte)cracks [13] << 26;
				crackULInt |= (uint)(byte)cracks [14] << 28;
				crackULInt |= (uint)(byte)cracks [15] << 30;
				break;
			}
			
			return crackULInt;
		}

		/// <summary>
		/// Packs eight 2-bit codes per word, crack j at bits 2 * (j % 8) of word j / 8, with the
		/// remainder in the low bits of the last word. Example: cracks E, N become the single word
		/// 0 | 1 &lt;&lt; 2 = 4.
		/// </summary>
		private static void PackCracks (out ushort[] cracksDst, CrackCode[] cracksSrc, int crackCount)
		{
			int n = crackCount / PackedCracksPerInteger;
			int l = crackCount % PackedCracksPerInteger;
			int m = l != 0 ? n + 1 : n;
			
			cracksDst = new ushort[m];
			
			int a = 0;
			int i = 0;
			int j = 0;

			// 16bit整数にクラックコードを格納していますわ。
			while (n-- != 0) {
				a = (byte)cracksSrc [j++];
				a |= (byte)cracksSrc [j++] << 2;
				a |= (byte)cracksSrc [j++] << 4;
				a |= (byte)cracksSrc [j++] << 6;
				a |= (byte)cracksSrc [j++] << 8;
				a |= (byte)cracksSrc [j++] << 10;
				a |= (byte)cracksSrc [j++] << 12;
				a |= (byte)cracksSrc [j++] << IsInsideFrameFlagPosition;
				cracksDst [i++] = (ushort)a;
			}
			
			if (l != 0) {
				a = 0;
				int sh = 0;
				while (l-- != 0) {
					a |= (byte)cracksSrc [j++] << sh;
					sh += 2;
				}
				cracksDst [i++] = (ushort)a;
			}
		}

		/// <summary>
		/// Inverse of PackCracks: reads n full words, then l codes of word n. With endMark the
		/// array gets one extra slot holding CrackEnd.
		/// </summary>
		private static void UnpackCracks (out CrackCode[] cracksDst, ushort[] cracksSrc, int crackCount, bool endMark)
		{
			int n = crackCount / PackedCracksPerInteger;
			int l = crackCount % PackedCracksPerInteger;
			
			int max = crackCount;
			
			if (endMark) {
				max++;
			}
            cracksDst = new CrackCode[max];
			
			int b;
			int j = 0;
			for (int i = 0; i < n; i++) {
				b = cracksSrc [i];
				cracksDst [j++] = (CrackCode)(b & 3);
				cracksDst [j++] = (CrackCode)((b >> 2) & 3);
				cracksDst [j++] = (CrackCode)((b >> 4) & 3);
				cracksDst [j++] = (CrackCode)((b >> 6) & 3);
				cracksDst [j++] = (CrackCode)((b >> 8) & 3);
				cracksDst [j++] = (CrackCode)((b >> 10) & 3);
				cracksDst [j++] = (CrackCode)((b >> 12) & 3);
				cracksDst [j++] = (CrackCode)((b >> IsInsideFrameFlagPosition) & 3);
			}
			
			if (l != 0) {
				b = cracksSrc [n];
				
				while (l-- != 0) {
					cracksDst [j++] = (CrackCode)(b & 3);
					b >>= 2;
				}
			}
			
			if (endMark) {
				cracksDst [j] = CrackEnd;
			}
		}

		// 逃げた先が始点だということを除けば、クラックは始点の符号を１８０度反転するだけで逆流する。
		private static void ReverseCracks (ref ushort[] cracksPacked, int ncracks)
		{
			// Contours shorter than four cracks are left as they are.
			if (ncracks < 4) {
				// トレーサーコードは４連結始まりだから４未満なら何もしない
				return;
			}
			CrackCode[] cracks = new CrackCode[ncracks];

			UnpackCracks (out cracks, cracksPacked, ncracks, false);
			// クラックの逆流
			ReverseCracks (cracks, ncracks);
			PackCracks (out cracksPacked, cracks, ncracks);
		}
		
		/// <summary>
		/// Adding 2 modulo 4 gives the opposite direction: N (1) becomes S (3) and W (2) becomes E
		/// (0).
		/// </summary>
		internal static CrackCode ReverseCrack (CrackCode code)
		{
			return (CrackCode)((byte)(((byte)code + 2) & 3));
		}

		// 逃げた先が始点だということを除けば、クラックは始点の符号を１８０度反転するだけで逆流する。
		private static void ReverseCracks (CrackCode[] cracks, int ncracks)
		{
			if (ncracks < 4) {
				return;
			}

			// 折り返し地点の半分のlengthを取り出す
			// ４なら２、５なら３
			int n = ncracks / 2 + ncracks % 2;
			int i = 0;
			int j = ncracks - 1;
			
			// 入れ替えて、１８０度回転する
			while (n-- != 0) {
				// Each step swaps one pair and turns both by 180 degrees; with an odd count the
				// middle crack is swapped with itself and turned once. Example: N, W, S, E becomes
				// W, N, E, S.
				CrackCode bb = (CrackCode)(((byte)cracks [i] + 2) & 3);
				cracks [i] = (CrackCode)(((byte)cracks [j] + 2) & 3);
				cracks [j] = bb;
				i++;
				j--;
			}
		}

		/// <summary>
		/// Lists the corner points visited by the crack walk, one per crack plus the start. With no
		/// cracks or fewer than four, two copies of the start point are returned.
		/// </summary>
		private static void Cracks2Coordinates (out System.Windows.Point[] coords, ushort[] cracks, int crackCount, int startXcr, int startYcr)
		{
			if (cracks == null || crackCount < 4) {
				coords = new System.Windows.Point[2];
				coords [0].X = startXcr;
				coords [0].Y = startYcr;
				coords [1].X = startXcr;
				coords [1].Y = startYcr;
				return;
			}
			
			int n7 = crackCount / PackedCracksPerInteger;
			int m = crackCount % PackedCracksPerInteger;
			
			if (m == 0) {
				// 一個あたり８クラックコード
				n7--;
				m = PackedCracksPerInteger;
			}
			
			int x = startXcr;
			int y = startYcr;
			coords = new System.Windows.Point[crackCount + 1];
			
			int n = 0;
			coords [n].X = x;
			coords [n++].Y = y;
			
			for (int i = 0; i <= n7; i++) {
				int cr = cracks [i];
				int n2;
				
				// Full words hold 8 cracks and the last holds m, which is 8 when the count is a
				// multiple of 8.
				if (i < n7) {
					n2 = 8;
				} else {
					n2 = m;
				}
				
				while (n2-- != 0) {
					switch (cr & 3) {
					case 0:
						coords [n].X = ++x;
						coords [n++].Y = y;
						break;
					
					case 1:
						coords [n].X = x;
						coords [n++].Y = --y;
						break;
					
					case 2:
						coords [n].X = --x;
						coords [n++].Y = y;
						break;
					
					case 3:
						coords [n].X = x;
						coords [n++].Y = ++y;
						break;
					
					default:
						break;
					}
					cr >>= 2;
				}
			}
		}
		#endregion
		
		#region Polygon
		/// <summary>
		/// Builds cracks from the polygon. One point becomes a one-pixel chord through SetChords,
		/// which also clears the polygon; a closed polygon is rasterised to chords and traced; an
		/// open polyline becomes a thin contour that runs out along it and back.
		/// </summary>
		private void Polygon2Cracks ()
		{
			System.Windows.Point[] poly = GetPolygon ();
			int npoly = poly.Length;
			
			if (npoly < 1) {
				return;
			}
			
			Chord[] chords;
			if (npoly == 1) {
				chords = new Chord[1];
				chords [0] = new Chord ((int)poly [0].Y, (int)poly [0].X, 1);
				SetChords (chords);
				return;
			}
			
			// A first point equal to the last marks a closed outline, as SetPolygon produces.
			if (poly [0] == poly [npoly-1]) {
				Polygon2Chorder pc = new Polygon2Chorder ();
				pc.Generate (poly);
				Chords2Cracks (pc.Chords, pc.ChordCount);
				return;
			}
			
			CrackCode[] cracks;
			int startX;
			int startY;
			
			Polygon2Cracks (out cracks, out startX, out startY, poly);
			
			// The NoPolygonClear variant keeps the polygon, since it is still the source form.
			SetCracksNoPolygonClear (cracks, cracks.Length, startX, startY);
		}
		#region Polygon to Chords
		/// <summary>
		/// Rasterises polygon edges into row segments kept in a key-sorted list, then merges
		/// overlapping segments on each row into chords.
		/// </summary>
		internal sealed class Polygon2Chorder
		{
			private const Int64 KeyMin = Int64.MinValue;
			
			private const Int64 KeyMax = Int64.MaxValue;
			
			private const int CoordOffset = 0x4000000;

			private CrackChordItem curitem;

			private int chordCount;
			
			private Chord[] chords;

			public Polygon2Chorder ()
			{
				chordCount = 0;
			}
			
			public int ChordCount {
				get { return chordCount; }
			}
			
			public Chord[] Chords {
				get { return chords; }
			}
			
			/// <summary>
			/// Sentinels bound the list as in Cracks2Chords. After rasterising, the sorted segments
			/// are merged and the result is trimmed to the merged count.
			/// </summary>
			public void Generate (System.Windows.Point[] poly)
			{
				int npoly = poly.Length;
				
				if (npoly < 1) {
					return;
				}
				
				CrackChordItem itemmin = new CrackChordItem (KeyMin);
				CrackChordItem itemmax = new CrackChordItem (KeyMax);

				itemmin.Next = itemmax;
				itemmax.Prev = itemmin;

				curitem = itemmin;
				
				GenerateChords (this, poly, npoly);
				
				chords = new Chord[ChordCount + 1];
				
				if (chords == null) {
					return;
				}
				
				int n = SqueezeChords (chords, ChordCount, itemmin);
				
				Array.Resize (ref chords, n);
				
				chordCount = n;
			}

			/// <summary>
			/// Walks each edge from the floor of its first point to the floor of the next with
			/// integer Bresenham steps, adding a segment [xs, xe) for each row touched. A segment
			/// closes when y steps, so a shallow edge from (0,0) to (4,1) adds [0,2) on row 0 and
			/// [2,4) on row 1.
			/// </summary>
			private static void GenerateChords (Polygon2Chorder gc, System.Windows.Point[] poly, int npoly)
			{
				// その要素目のpoly(Point)
				int n = 0;
				int x2 = Common.D2Ifloor (poly [n].X);
				int y2 = Common.D2Ifloor (poly [n].Y);
				n++;
				
				while (--npoly != 0) {
					int x3 = Common.D2Ifloor (poly [n].X);
					int y3 = Common.D2Ifloor (poly [n].Y);
					n++;

					int dx2 = x3 - x2;
					int dy2 = y3 - y2;
					// Vertical edges add one pixel per row, leaving out the end row, which the
					// next edge or the final AddChord covers.
					if (dx2 == 0) {
						//北
						if (dy2 < 0) {
							for (; y2 > y3; y2--) {
								gc.AddChord (y2, x2, x2 + 1);
							}
						} else {
							//南
							if (dy2 > 0) {
								for (; y2 < y3; y2 ++) {
									gc.AddChord (y2, x2, x2 + 1);
								}
							}
						}
					} else {
						int d, nerr, mplus;
						int dx3;
						// Rightward edges: shallow ones step in x and close a segment at each y
						// step; steep ones add one pixel per row and move x when the error term
						// allows.
						if (dx2 > 0) {
							dx3 = x2;
							if (dy2 == 0) {
								gc.AddChord (y2, x2, x3);
							} else {
								if (dy2 < 0) {
									if (-dy2 < dx2) {
										d = -2 * dy2;
										mplus = d - dx2;
										nerr = mplus - dx2;
										for (;;) {
											if (++x2 >= x3) {
												break;
											}
											if (mplus < 0) {
												mplus += d;
											} else {
												gc.AddChord (y2, dx3, x2);
												dx3 = x2;
												y2 --;
												mplus += nerr;
											}
										}
										gc.AddChord (y2, dx3, x2);
									} else {
										d = 2 * dx2;
										mplus = d + dy2;
										nerr = mplus + dy2;
										for (;;) {
											gc.AddChord (y2, dx3, x2 + 1);
											if (--y2 <= y3) {
												break;
											}
											if (mplus < 0) {
												mplus += d;
											} else {
												dx3 = ++x2;
												mplus += nerr;
											}
										}
									}
								} else {
									if (dy2 < dx2) {
										d = 2 * dy2;
										mplus = d - dx2;
										nerr = mplus - dx2;
										for (;;) {
											if (++x2 >= x3) {
												break;
											}
											if (mplus < 0) {
												mplus += d;
											} else {
												gc.AddChord (y2, dx3, x2);
												dx3 = x2;
												y2 ++;
												mplus += nerr;
											}
										}
										gc.AddChord (y2, dx3, x2);
									} else {
										d = 2 * dx2;
										mplus = d - dy2;
										nerr = mplus - dy2;
										for (;;) {
											gc.AddChord (y2, dx3, x2 + 1);
											if (++y2 >= y3) {
												break;
											}
											if (mplus < 0) {
												mplus += d;
											} else {
												dx3 = ++x2;
												mplus += nerr;
											}
										}
									}
								}
							}
						} else {
							// Leftward edges mirror the rightward cases; dx3 holds the exclusive
							// right end, x2 + 1.
							dx3 = x2 + 1;
							
							if (dy2 == 0) {
								gc.AddChord (y2, x3 + 1, dx3);
							} else {
								if (dy2 < 0) {
									if (dx2 < dy2) {
										d = -2 * dy2;
										mplus = d + dx2;
										nerr = mplus + dx2;
										for (;;) {
											if (x3 >= --x2) {
												break;
											}
											if (mplus < 0) {
												mplus += d;
											} else {
												gc.AddChord (y2, x2 + 1, dx3);
												dx3 = x2 + 1;
												y2 --;
												mplus += nerr;
											}
										}
										gc.AddChord (y2, x2 + 1, dx3);
									} else {
										d = 2 * -dx2;
										mplus = d + dy2;
										nerr = mplus + dy2;
										for (;;) {
											gc.AddChord (y2, x2, dx3);
											if (--y2 <= y3) {
												break;
											}
											if (mplus < 0) {
												mplus += d;
											} else {
												dx3 = x2--;
												mplus += nerr;
											}
										}
									}
								} else {
									if (-dx2 > dy2) {
										d = 2 * dy2;
										mplus = d + dx2;
										nerr = mplus + dx2;
										for (;;) {
											if (x3 >= --x2) {
												break;
											}
											if (mplus <= 0) {
												mplus += d;
											} else {
												gc.AddChord (y2, x2 + 1, dx3);
												dx3 = x2 + 1;
												y2 ++;
												mplus += nerr;
											}
										}
										gc.AddChord (y2, x2 + 1, dx3);
									} else {
										d = 2 * -dx2;
										mplus = d - dy2;
										nerr = mplus - dy2;
										for (;;) {
											gc.AddChord (y2, x2, dx3);
											if (++y2 >= y3) {
												break;
											}
											if (mplus < 0) {
												mplus += d;
											} else {
												dx3 = x2--;
												mplus += nerr;
											}
										}
									}
								}
							}
						}
					}
					x2 = x3;
					y2 = y3;
				}
				
				// Adds the final vertex pixel, which the edge loops leave out.
				gc.AddChord (y2, x2, x2+1);
			}

			/// <summary>
			/// Walks the sorted segments and merges those on the same row that overlap or touch.
			/// Example: [2,5) and [5,8) on row 3 become X = 2, Length 6, while a segment starting
			/// at 9 would start a new chord.
			/// </summary>
			private static int SqueezeChords (Chord[] chords, int count, CrackChordItem itemmin)
			{
				int accucount = 0;
				CrackChordItem curitem = itemmin.Next;
				
				while (count-- > 0) {
					chords [accucount].Y = curitem.Y;
					
					int maxx = curitem.XEnd;
					int minx = curitem.XStart;
					chords [accucount].X = minx;
					curitem = curitem.Next;
					while (count > 0 && chords [accucount].Y == curitem.Y && curitem.XStart <= maxx) {
						if (maxx < curitem.XEnd) {
							maxx = curitem.XEnd;
						}
						curitem = curitem.Next;
						count--;
					}
					chords [accucount].Length = maxx - minx;
					accucount++;
				}
				return accucount;
			}

			/// <summary>
			/// Counts raw segments and inserts each one in key order with a moving cursor, as
			/// Cracks2Chords1 does.
			/// </summary>
			private void AddChord (int y, int xs, int xe)
			{
				chordCount ++;
				CrackChordItem tmpitem = new CrackChordItem (y, xs, xe);
				if (tmpitem.Key < curitem.Key) {
					while (tmpitem.Key < curitem.Key) {
						curitem = curitem.Prev;
					}
					
					tmpitem.Next = curitem.Next;
					curitem.Next = tmpitem.Next.Prev = tmpitem;
					tmpitem.Prev = curitem;
					return;
				}

				while (curitem.Key < tmpitem.Key) {
					curitem = curitem.Next;
				}
				
				tmpitem.Prev = curitem.Prev;
				curitem.Prev = tmpitem.Prev.Next = tmpitem;
				tmpitem.Next = curitem;
			}

			/// <summary>
			/// List node whose key packs the row and segment start the same way MakeKey does, with
			/// the exclusive end kept beside it.
			/// </summary>
			private sealed class CrackChordItem
			{
				public CrackChordItem (int y, int xs, int xe)
				{
					Key = (((Int64)y) << 32) | (xs + (Int64)CoordOffset);
					XEnd = xe;
				}
				
				public CrackChordItem (Int64 key)
				{
					Key = key;
				}
				
				public Int64 Key { get; set; }
				
				public int XEnd { get; set; }
				
				public int Y {
					get { return (int)(Key >> 32); }
				}
				
				public int XStart {
					get { return (int)((Key & 0xFFFFFFFF) - CoordOffset); }
				}
				
				public CrackChordItem Next { get; set; }
				
				public CrackChordItem Prev { get; set; }
			}
		}
		#endregion
		
		/// <summary>
		/// Returns 0 for an index past the end; CrackKey relies on this for one-word contours.
		/// </summary>
		private ushort GetCrackPacked (int index)
		{
			if (index < cracksPacked.Length) {
				return cracksPacked [index];
			}
			return 0;
		}
		
		#region Common methods
		/// <summary>
		/// Stores an open two-point polyline; the other forms are cleared and later rebuilt from it
		/// as a thin out-and-back contour.
		/// </summary>
		public void SetLine (System.Windows.Point start, System.Windows.Point end)
		{
			SetPolygonRepresentation ();
			polygon = new System.Windows.Point[2];
			polygon [0] = start;
			polygon [1] = end;
		}
		
		public void SetLine (double startX, double startY, double endX, double endY)
		{
			SetLine (new System.Windows.Point (startX, startY), new System.Windows.Point (endX, endY));
		}
		
		/// <summary>
		/// Copies the points as an open polyline without closing it, unlike SetPolygon.
		/// </summary>
		public void SetPolyline (System.Windows.Point[] array)
		{
			SetPolygonRepresentation ();
			int nPoints = array.Length;
			polygon = new System.Windows.Point[nPoints];
			for (int n = 0; n < nPoints; n++) {
				polygon [n] = array [n];
			}
		}
		
		public void SetPolygon (System.Windows.Point[] points)
		{
			SetPolygon (points, points.Length);
		}

		// クローズド形式にする
		public void SetPolygon (System.Windows.Point[] points, int count)
		{
			// Clears every cache before the new polygon is stored.
			SetRepresentation (Representation2dType.Polygon);

			// count can shorten the input but never reads past its end.
			int npoints = Math.Min (points.Length, count);
			
			if (npoints == 0) {
				polygon = new System.Windows.Point[0];
				return;
			}
			
			// A single point is stored twice, so it counts as closed and is later rasterised as
			// one pixel.
			if (npoints == 1) {
				polygon = new System.Windows.Point[2];
				polygon [0] = points [0];
				polygon [1] = points [0];
				return;
			}
			
			int npolypoints = npoints;
			bool addPoint = false;
			// Exact comparison: the closing point is added unless the last point equals the first
			// exactly.
			if (points [0].X != points [npoints-1].X || points [0].Y != points [npoints-1].Y) {
				addPoint = true;
				npolypoints ++;
			}

			polygon = new System.Windows.Point[npolypoints];
			
			for (int n = 0; n < npoints; n++) {
				polygon [n] = points [n];
			}

			if (addPoint) {
				polygon [npoints] = points [0];
			}
		}

		/// <summary>
		/// A null list is ignored without clearing the current shape; otherwise the same closing
		/// rules as the array overload apply.
		/// </summary>
		public void SetPolygon (IList<System.Windows.Point> points)
		{
			if (points == null) {
				return;
			}

			SetRepresentation (Representation2dType.Polygon);

			int pointsCount = points.Count ;
			
			if (pointsCount == 0) {
				polygon = new System.Windows.Point[0];
				return;
			}
			
			if (pointsCount == 1) {
				polygon = new System.Windows.Point[2];
				polygon [0] = points [0];
				polygon [1] = points [0];
				
				return;
			}
			
			int polyPointsCount = pointsCount;

			// まったく同じなら、点を追加しない。
			bool addPoint = false;
			if (points [0].X != points [pointsCount - 1].X || points [0].Y != points [pointsCount - 1].Y) {
				addPoint = true;
				polyPointsCount ++;
			}

			polygon = new System.Windows.Point[polyPointsCount];
			int n;
			for (n = 0; n < pointsCount; n++) {
				polygon [n] = points [n];
			}

			if (addPoint) {
				polygon [pointsCount] = points [0];
			}
		}

		// 頂点をpolygon(Point)列の格納場所から持ってくる
		public System.Windows.Point[] GetPolygon ()
		{
			// Builds the polygon when it is missing and returns the cached array itself;
			// Translate, Resize and Rotate edit that array in place.
			ValidatePolygon ();
			return polygon;
		}
		

		// Coordinate配列から,点の数を取得
		internal static int GetPolygonPixelCount (Point32[] poly)
		{
			// Counts the Bresenham pixels along the polyline: 1 for the start plus the larger of
			// |dx| and |dy| for each edge. Example: (0,0), (3,1), (3,5) gives 1 + 3 + 4 = 8.
			int npoly = poly.Length ;
			int pxlscount = 0;

			int n = 0;
			int x0 = poly [n].X;
			int y0 = poly [n].Y;
			n++;

			if (npoly == 1) {
				return 1;
			} else {
				pxlscount = 1;
			}

			while (--npoly != 0) {
				int x1 = poly [n].X;
				int y1 = poly [n].Y;
				n ++;
				
				int dx0 = x1 - x0;
				if (dx0 < 0) {
					dx0 = -dx0;
				}
				
				int dy0 = y1 - y0;
				if (dy0 < 0) {
					dy0 = -dy0;
				}
				
				pxlscount += Math.Max (dx0, dy0);
				x0 = x1;
				y0 = y1;
			}
			return pxlscount;
		}

		internal static int GetPolygonPixelCount (System.Windows.Point[] poly)
		{
			int npoly = poly.Length;
			int pxlscount = 0;

			int n = 0;
			// Double coordinates are truncated toward zero.
			int x0 = (int)poly [n].X;
			int y0 = (int)poly [n].Y;
			n++;

			if (npoly == 1) {
				return 1;
			} else {
				pxlscount = 1;
			}

			while (--npoly != 0) {
				int x1 = (int)poly [n].X;
				int y1 = (int)poly [n].Y;
				n ++;
				
				int dx0 = x1 - x0;
				if (dx0 < 0) {
					dx0 = -dx0;
				}
				
				int dy0 = y1 - y0;
				if (dy0 < 0) {
					dy0 = -dy0;
				}
				
				pxlscount += Math.Max (dx0, dy0);
				x0 = x1;
				y0 = y1;
			}
			return pxlscount;
		}

		/// <summary>
		/// Lists every pixel on the polyline with Bresenham steps. Each edge writes its pixels
		/// except its end, and the final vertex is written once at the end, so shared vertices are
		/// not doubled.
		/// </summary>
		internal static void Polygon2Coordinates (out Point32[] coords, Point32[] poly)
		{
			// Sized by GetPolygonPixelCount and trimmed afterwards.
			coords = new Point32[GetPolygonPixelCount (poly)];

			int npoly = poly.Length ;
			int n = 0;
			
			int ncoords = 0;
			
			int x0 = poly [n].X;
			int y0 = poly [n++].Y;
			
			while ((npoly = npoly - 1) > 0) {
				int x1 = poly [n].X;
				int y1 = poly [n++].Y;
				
				int dx = x1 - x0;
				int dy = y1 - y0;
				
				if (dx == 0) {
					if (dy < 0) {
						for (; y0 > y1; y0 --) {
							coords [ncoords++].Set (x0, y0);
						}
					} else if (dy > 0) {
						for (; y0 < y1; y0 ++) {
							coords [ncoords++].Set (x0, y0);
						}
					}
					
				} else {
					int d, nerr, mplus;
					
					if (dx > 0) {
						if (dy == 0) {
							for (; x0 < x1; x0 ++) {
								coords [ncoords++].Set (x0, y0);
							}
						} else {
							if (dy < 0) {
								// Shallow edge: x steps every time and y steps when the error term
								// is not negative.
								if (-dy < dx) {
									d = -2 * dy;
									mplus = d - dx;
									nerr = mplus - dx;
									while (x0 < x1) {
										coords [ncoords++].Set (x0, y0);
										x0 ++;
										if (mplus >= 0) {
											y0 --;
											mplus += nerr;
										} else {
											mplus += d;
										}
									}
								} else {
									d = 2 * dx;
									mplus = d + dy;
									nerr = mplus + dy;
									while (y0 > y1) {
										coords [ncoords++].Set (x0, y0);
										y0 --;
										if (mplus >= 0) {
											x0 ++;
											mplus += nerr;
										} else {
											mplus += d;
										}
									}
								}
							} else {
								if (dy < dx) {
									d = 2 * dy;
									mplus = d - dx;
									nerr = mplus - dx;
									while (x0 < x1) {
										coords [ncoords++].Set (x0, y0);
										x0 ++;
										if (mplus >= 0) {
											y0 ++;
											mplus += nerr;
										} else {
											mplus += d;
										}
									}
								} else {
									d = 2 * dx;
									mplus = d - dy;
									nerr = mplus - dy;
									while (y0 < y1) {
										coords [ncoords++].Set (x0, y0);
										y0 ++;
										if (mplus >= 0) {
											x0 ++;
											mplus += nerr;
										} else {
											mplus += d;
										}
									}
								}
							}
						}
						
					} else {
						if (dy == 0) {
							for (; x0 > x1; x0 --) {
								coords [ncoords++].Set (x0, y0);
							}
						} else {
							if (dy < 0) {
								if (dx < dy) {
									d = -2 * dy;
									mplus = d + dx;
									nerr = mplus + dx;
									while (x1 < x0) {
										coords [ncoords++].Set (x0, y0);
										x0 --;
										if (mplus >= 0) {
											y0 --;
											mplus += nerr;
										} else {
											mplus += d;
										}
									}
								} else {
									d = 2 * -dx;
									mplus = d + dy;
									nerr = mplus + dy;
									while (y0 > y1) {
										coords [ncoords++].Set (x0, y0);
										y0 --;
										if (mplus >= 0) {
											x0 --;
											mplus += nerr;
										} else {
											mplus += d;
										}
									}
								}
							} else {
								if (-dx > dy) {
									d = 2 * dy;
									mplus = d + dx;
									nerr = mplus + dx;
									while (x1 < x0) {
										coords [ncoords++].Set (x0, y0);
										x0 --;
										if (mplus >= 0) {
											y0 ++;
											mplus += nerr;
										} else {
											mplus += d;
										}
									}
								} else {
									d = 2 * -dx;
									mplus = d - dy;
									nerr = mplus - dy;
									while (y0 < y1) {
										coords [ncoords++].Set (x0, y0);
										y0 ++;
										if (mplus >= 0) {
											x0 --;
											mplus += nerr;
										} else {
											mplus += d;
										}
									}
								}
							}
						}
					}
				}
				x0 = x1;
				y0 = y1;
			}
			coords [ncoords++].Set (x0, y0);
			Array.Resize (ref coords, ncoords);
		}

		/// <summary>
		/// Rounds by adding 0.5 and truncating.
		/// </summary>
		internal Point32[] GetPolygonPoint32 ()
		{
			ValidatePolygon ();
			int count = polygon.Length;
			Point32[] points32 = new Point32 [count];
			for (int i = 0; i < count; i++) {
				points32 [i].X = (int)(polygon[i].X + 0.5);
				points32 [i].Y = (int)(polygon[i].Y + 0.5);
			}
			return points32;
		}
		
		/// <summary>
		/// Truncates the polygon vertices to integers and lists every pixel on the resulting
		/// outline.
		/// </summary>
		internal Point32[] GetCoordinatesApprox ()
		{
			ValidateCracks ();
			
			System.Windows.Point[] poly = GetPolygon ();
			int npoly = poly.Length;
			Point32[] poly32 = new Point32[npoly];
			
			int i;
			for (i = 0; i < npoly; i++) {
				poly32 [i].X = (int)poly [i].X;
				poly32 [i].Y = (int)poly [i].Y;
			}
			
			Point32[] coords;
			Polygon2Coordinates (out coords, poly32);
			
			return coords;
		}

		/// <summary>
		/// With a positive tolerance, PolygonApproxer keeps only the vertices needed to stay within
		/// polydist of the chain; otherwise every chain pixel becomes a vertex. The last chain
		/// entry is the end mark, so nchains counts only real steps.
		/// </summary>
		private static void Chains2Polygon (out System.Windows.Point[] poly, ChainCode[] chains, Point32[] coords,
		                                    double polydist)
		{
			if (chains == null || coords == null) {
				poly = new System.Windows.Point[0];
				return;
			}
			
			int nchains = Math.Max (chains.Length - 1, 0);
			
			if (polydist > 0) {
				PolygonApproxer apx = new PolygonApproxer ();
				// Capacity for the worst case of one vertex per pixel.
				apx.Vertices.Capacity = nchains + 1;
				apx.Approx (chains, nchains, coords, polydist);
				
				int n = apx.VerticeCount;
				List<Point32> vertices = apx.Vertices;
				poly = new System.Windows.Point[n];
				
				int i;
				for (i = 0; i < n; i++) {
					poly [i].X = vertices [i].X;
					poly [i].Y = vertices [i].Y;
				}
				return;
			}
			
			int npoly = nchains + 1;
			poly = new System.Windows.Point[npoly];
			for (int n2 = 0; n2 < npoly; n2++) {
				poly [n2].X = coords [n2].X;
				poly [n2].Y = coords [n2].Y;
			}
		}

		/// <summary>
		/// Rasterises the polyline into chain steps, then appends the inverse steps in reverse
		/// order, so the chain runs out along the line and back to the start; its length is twice
		/// the step count.
		/// </summary>
		private static void Polygon2Chains (out ChainCode[] chains, out int startXch, out int startYch,
		                                    System.Windows.Point[] poly)
		{
			// Twice the pixel count leaves room for both directions.
			chains = new ChainCode[2 * GetPolygonPixelCount (poly)];
			
			int n = poly.Length;
			int ne = 0;
			
			int x0 = (int)poly [ne].X;
			int y0 = (int)poly [ne++].Y;
			
			int xs = x0;
			int ys = y0;
			
			// ChainAdder turns successive pixel positions into unit steps and skips repeated
			// positions.
			ChainAdder adder = new ChainAdder (chains, xs, ys);
			startXch = x0;
			startYch = y0;
			
			while ((n = n - 1) > 0) {
				int x2 = (int)poly [ne].X;
				int y2 = (int)poly [ne++].Y;
				int dx2 = x2 - x0;
				int dy2 = y2 - y0;
				
				if (dx2 == 0) {
					if (dy2 < 0) {
						for (; y0 > y2; y0 --) {
							adder.Add (x0, y0);
						}
					} else if (dy2 > 0) {
						for (; y0 < y2; y0 ++) {
							adder.Add (x0, y0);
						}
					}
				} else {
					if (dx2 > 0) {
						if (dy2 == 0) {
							for (; x0 < x2; x0 ++) {
								adder.Add (x0, y0);
							}
						} else {
							int d, mplus, nerr;
							if (dy2 < 0) {
								if (-dy2 < dx2) {
									d = -2 * dy2;
									mplus = d - dx2;
									nerr = mplus - dx2;
									while (x0 < x2) {
										adder.Add (x0, y0);
										x0 ++;
										if (mplus < 0) {
											mplus += d;
										} else {
											y0 --;
											mplus += nerr;
										}
									}
								} else {
									d = 2 * dx2;
									mplus = d + dy2;
									nerr = mplus + dy2;
									while (y0 > y2) {
										adder.Add (x0, y0);
										y0 --;
										if (mplus < 0) {
											mplus += d;
										} else {
											x0 ++;
											mplus += nerr;
										}
									}
								}
							} else {
								if (dy2 < dx2) {
									d = 2 * dy2;
									mplus = d - dx2;
									nerr = mplus - dx2;
									while (x0 < x2) {
										adder.Add (x0, y0);
										x0 ++;
										if (mplus < 0) {
											mplus += d;
										} else {
											y0 ++;
											mplus += nerr;
										}
									}
								} else {
									d = 2 * dx2;
									mplus = d - dy2;
									nerr = mplus - dy2;
									while (y0 < y2) {
										adder.Add (x0, y0);
										y0 ++;
										if (mplus < 0) {
											mplus += d;
										} else {
											x0 ++;
											mplus += nerr;
										}
									}
								}
							}
						}
					} else {
						if (dy2 == 0) {
							for (; x0 > x2; x0 --) {
								adder.Add (x0, y0);
							}
						} else {
							int d, mplus, nerr;
							if (dy2 < 0) {
								if (dx2 < dy2) {
									d = -2 * dy2;
									mplus = d + dx2;
									nerr = mplus + dx2;
									while (x2 < x0) {
										adder.Add (x0, y0);
										x0 --;
										if (mplus < 0) {
											mplus += d;
										} else {
											y0 --;
											mplus += nerr;
										}
									}
								} else {
									d = 2 * -dx2;
									mplus = d + dy2;
									nerr = mplus + dy2;
									while (y0 > y2) {
										adder.Add (x0, y0);
										y0 --;
										if (mplus < 0) {
											mplus += d;
										} else {
											x0 --;
											mplus += nerr;
										}
									}
								}
							} else {
								if (-dx2 > dy2) {
									d = 2 * dy2;
									mplus = d + dx2;
									nerr = mplus + dx2;
									while (x2 < x0) {
										adder.Add (x0, y0);
										x0 --;
										if (mplus < 0) {
											mplus += d;
										} else {
											y0 ++;
											mplus += nerr;
										}
									}
								} else {
									d = 2 * -dx2;
									mplus = d - dy2;
									nerr = mplus - dy2;
									while (y0 < y2) {
										adder.Add (x0, y0);
										y0 ++;
										if (mplus < 0) {
											mplus += d;
										} else {
											x0 --;
											mplus += nerr;
										}
									}
								}
							}
						}
					}
				}
				x0 = x2;
				y0 = y2;
			}
			
			// Adds the final vertex, since the edge loops stop before each end.
			adder.Add (x0, y0);
			
			int i2 = adder.Count;
			
			// Example: steps E, E, N are followed by S, W, W.
			for (int i = adder.Count - 1; i >= 0; i--) {
				chains [i2++] = GetInverseChainCode (chains [i]);
			}
			
			int len2 = 2 * adder.Count;
			
			Array.Resize (ref chains, len2);
		}

		/// <summary>
		/// Chains the polyline out and back, then turns that chain into cracks around its pixels.
		/// </summary>
		private static void Polygon2Cracks (out CrackCode[] cracks, out int startXcr, out int startYcr,
		                                    System.Windows.Point[] poly)
		{
			ChainCode[] chains;
			int startXch;
			int startYch;
			
			Polygon2Chains (out chains, out startXch, out startYch, poly);
			
			Chains2Cracks (out cracks, out startXcr, out startYcr, chains, startXch, startYch);
		}

		/// <summary>
		/// Appends p unless it repeats the last point; the first two points are always added.
		/// </summary>
		private static void AddPoint (System.Windows.Point[] poly, ref int npoly, System.Windows.Point p)
		{
			if (npoly < 2 || poly [npoly - 1].X != p.X || poly [npoly - 1].Y != p.Y) {
				poly [npoly].X = p.X;
				poly [npoly].Y = p.Y;
				npoly++;
			}
		}

		/// <summary>
		/// Returns the point where segment p1-p2 crosses y = 0, with Y set to 0; a vertical segment
		/// keeps its x.
		/// </summary>
		private static void IntersectU (System.Windows.Point p1, System.Windows.Point p2, ref System.Windows.Point i)
		{
			double x0 = p1.X;
			double y0 = p1.Y;
			double x1 = p2.X;
			double y1 = p2.Y;
			
			if (x0 == x1) {
				i.X = x0;
			} else {
				// 補完の演算
				i.X = x0 - (y0 * (x1 - x0) / (y1 - y0));
			}
			i.Y = 0.0;
		}

		/// <summary>
		/// Returns the crossing with y = ymax, found by linear interpolation.
		/// </summary>
		private static void IntersectD (System.Windows.Point p1, System.Windows.Point p2, ref System.Windows.Point i, double ymax)
		{
			double x0 = p1.X;
			double y0 = p1.Y;
			double x1 = p2.X;
			double y1 = p2.Y;
			
			if (x0 == x1) {
				i.X = x0;
			} else {
				i.X = x0 + (ymax - y0) * (x1 - x0) / (y1 - y0);
			}
			
			i.Y = ymax;
		}

		/// <summary>
		/// Returns the crossing with x = xmax. It is only called for segments with one end on each
		/// side of the right bound, so x0 and x1 differ.
		/// </summary>
		private static void IntersectR (System.Windows.Point p1, System.Windows.Point p2, ref System.Windows.Point i, double xmax)
		{
			double x0 = p1.X;
			double y0 = p1.Y;
			double x1 = p2.X;
			double y1 = p2.Y;
			
			i.X = xmax;
			i.Y = (xmax - x0) * (y1 - y0) / (x1 - x0) + y0;
		}

		/// <summary>
		/// Returns the crossing with x = 0.
		/// </summary>
		private static void IntersectL (System.Windows.Point p1, System.Windows.Point p2, ref System.Windows.Point i)
		{
			double x0 = p1.X;
			double y0 = p1.Y;
			double x1 = p2.X;
			double y1 = p2.Y;

			i.X = 0.0;
			i.Y = x0 * (y0 - y1) / (x1 - x0) + y0;
		}

		/// <summary>
		/// Sutherland-Hodgman clipping of a polygon against the image rectangle, one side per pass:
		/// top, right, bottom, left. A point is kept when it lies inside the half-pixel border, and
		/// crossing points are placed on column or row 0, xsize - 1 or ysize - 1.
		/// </summary>
		internal void ClipPoly (System.Windows.Point[] clippoly, ref int nclippoly, System.Windows.Point[] poly, int npoly,
		                        int xsize, int ysize)
		{
			// A single point is copied without clipping.
			if (npoly < 2) {
				clippoly [0] = poly [0];
				nclippoly = 1;
				return;
			}
			
			double xmin = -0.5;
			double ymin = -0.5;
			// Zero or negative sizes collapse the bounds to 0.
			double xmax = xsize > 0 ? (xsize - 0.5) : 0;
			double ymax = ysize > 0 ? (ysize - 0.5) : 0;
		
			double xmax2 = xsize > 0 ? (xsize - 1) : 0;
			double ymax2 = ysize > 0 ? (ysize - 1) : 0;

			System.Windows.Point i = new System.Windows.Point ();
			System.Windows.Point p2 = new System.Windows.Point (poly [npoly - 1].X, poly [npoly - 1].Y);
			
			int j = 0;
			int nclippoly2 = 0;
			
			while (j < npoly) {
				System.Windows.Point p1 = new System.Windows.Point (poly [j].X, poly [j].Y);
				if (p1.Y >= ymin) {
					if (p2.Y < ymin) {
						IntersectU (p2, p1, ref i);
						AddPoint (clippoly, ref nclippoly2, i);
					}
					AddPoint (clippoly, ref nclippoly2, p1);
				} else if (p2.Y >= ymin) {
					IntersectU (p2, p1, ref i);
					AddPoint (clippoly, ref nclippoly2, i);
				}
				p2 = p1;
				j++;
			}
			
			// Nothing survives the top pass, so the result is empty.
			if (nclippoly2 == 0) {
				nclippoly = 0;
				return;
			}
			
			Common.Swap (ref poly, ref clippoly);
			npoly = nclippoly2;
			p2 = new System.Windows.Point (poly [npoly - 1].X, poly [npoly - 1].Y);
			nclippoly2 = 0;
			for (j = 0; j < npoly; j ++) {
				System.Windows.Point p3 = new System.Windows.Point (poly [j].X, poly [j].Y);
				if (p3.X < xmax ) {
					if (p2.X >= xmax ) {
						IntersectR (p2, p3, ref i, xmax2);
						AddPoint (clippoly, ref nclippoly2, i);
					}
					AddPoint (clippoly, ref nclippoly2, p3);
				} else if (p2.X < xmax ) {
					IntersectR (p2, p3, ref i, xmax2);
					AddPoint (clippoly, ref nclippoly2, i);
				}
				p2 = p3;
			}
			if (nclippoly2 == 0) {
				nclippoly = 0;
				return;
			}
			
			Common.Swap (ref poly, ref clippoly);
			npoly = nclippoly2;
			p2 = new System.Windows.Point (poly [npoly - 1].X, poly [npoly - 1].Y);
			nclippoly2 = 0;
			for (j = 0; j < npoly; j++) {
				System.Windows.Point p3 = new System.Windows.Point (poly [j].X, poly [j].Y);
				if (p3.Y < ymax ) {
					if (p2.Y >= ymax ) {
						IntersectD (p2, p3, ref i, ymax2);
						AddPoint (clippoly, ref nclippoly2, i);
					}
					AddPoint (clippoly, ref nclippoly2, p3);
				} else if (p2.Y < ymax ) {
					IntersectD (p2, p3, ref i, ymax2);
					AddPoint (clippoly, ref nclippoly2, i);
				}
				p2 = p3;
			}
			if (nclippoly2 == 0) {
				nclippoly = 0;
				return;
			}
			
			Common.Swap (ref poly, ref clippoly);
			npoly = nclippoly2;
			p2 = new System.Windows.Point (poly [npoly - 1].X, poly [npoly - 1].Y);
			nclippoly2 = 0;
			for (j = 0; j < npoly; j++) {
				System.Windows.Point p3 = new System.Windows.Point (poly [j].X, poly [j].Y);
				if (p3.X >= xmin - 0.0) {
					if (p2.X < xmin - 0.0f) {
						IntersectL (p2, p3, ref i);
						AddPoint (clippoly, ref nclippoly2, i);
					}
					AddPoint (clippoly, ref nclippoly2, p3);
				} else if (p2.X >= xmin - 0.0f) {
					IntersectL (p2, p3, ref i);
					AddPoint (clippoly, ref nclippoly2, i);
				}
				p2 = p3;
			}
			if (nclippoly2 == 0) {
				nclippoly = 0;
				return;
			}
			
			if (clippoly [0].X != clippoly [nclippoly2 - 1].X || clippoly [0].Y != clippoly [nclippoly2 - 1].Y) {
				if (0 <= clippoly [0].X && clippoly [0].X <= xmax2 && 0 <= clippoly [0].Y && clippoly [0].Y <= ymax2) {
					clippoly [nclippoly2++] = clippoly [0];
				}
			}
			
			nclippoly = nclippoly2;
		}

		/// <summary>
		/// Goes from cracks to the inner chain with an end mark, then to pixel coordinates, then to
		/// a polygon simplified with PolygonAccuracy as the tolerance.
		/// </summary>
		private void Cracks2Polygon ()
		{
			ChainCode[] chains;
			int startXch;
			int startYch;
			
			Cracks2InnerChains (out chains, out startXch, out startYch, cracksPacked, crackCount, startX, startY, true);
			
			Point32[] coords;
			Chains2Coordinates (out coords, chains, startXch, startYch);
			
			Chains2Polygon (out polygon, chains, coords, PolygonAccuracy);
		}

		/// <summary>
		/// Returns crack corner points rather than pixel centres.
		/// </summary>
		internal System.Windows.Point[] GetCrackPoints ()
		{
			ValidateCracks ();
			
			System.Windows.Point[] coords = null;
			
			Cracks2Coordinates (out coords, cracksPacked, crackCount, startX, startY);
			
			return coords;
		}
		#endregion
		
		#region Rectangle
		internal void InverseHull ()
		{
			int left, top, width, height;
			
			Chords2Rectangle (null, 2, out left, out top, out width, out height);
			
			CrackCode[] cracks = null;
			
			double angle = 0;
			double major = 0;
			double minor = 1;
			
			int crackCount;
			int startX;
			int startY;
			Ellipse2Cracks (out cracks, out crackCount, out startX, out startY,
			                angle, major, minor, 1);
			
			Polygon2Rectangle ();
			
			IsInsidePolygon (0, 0, new System.Drawing.Point[]{}, 0);
			IsInsidePolygon (0, 0, new System.Windows.Point[]{}, 0);
			
			Rectangle2Chords ();
		
			return;
		}
		
		/// <summary>
		/// Builds the rectangle from cracks, chords or polygon when it is missing.
		/// </summary>
		public int BoundLeft {
			get {
				ValidateRectangle ();
				return Left;
			}
		}
		
		public int BoundTop {
			get {
				ValidateRectangle ();
				return Top;
			}
		}
		
		/// <summary>
		/// Exclusive: Left + Width is one past the last column.
		/// </summary>
		public int BoundRight {
			get {
				ValidateRectangle ();
				return Left + Width;
			}
		}
		
		public int BoundBottom {
			get {
				ValidateRectangle ();
				return Top + Height;
			}
		}
		
		public int BoundWidth {
			get {
				ValidateRectangle ();
				return Width;
			}
		}
		
		public int BoundHeight {
			get {
				ValidateRectangle ();
				return Height;
			}
		}

		internal int Left {
			get {
				return left;
			}
			
			set {
				left = value;
			}
		}
		
		internal int Top {
			get {
				return top;
			}
			
			set {
				top = value;
			}
			
		}

		internal int Width {
			get {
				return width;
			}
			
			set {
				width = value;
			}
		}

		internal int Height {
			get {
				return height;
			}
			
			set {
				height = value;
			}
		}
		
		/// <summary>
		/// True when the right and bottom edges both stay below 0x7FFF.
		/// </summary>
		internal bool IsSmall {
			get {
				ValidateRectangle ();
				
				return (BoundRight < 0x7FFF) && (BoundBottom < 0x7FFF);
			}
		}
		
		/// <summary>
		/// Makes the rectangle the only form and stores width * height as the area, multiplied in
		/// long so that 50000 by 50000 does not overflow int.
		/// </summary>
		public void SetRectangle (int left, int top, int width, int height)
		{
			SetRepresentation (Representation2dType.Rectangle);

			// 代入
			Left = left;
			Top = top;
			Width = width;
			Height = height;

			// オーバーフロー防止
			Area = (long)width * (long)height ;
		}

		/// <summary>
		/// The casts truncate toward zero: 2.9 becomes 2 and -2.9 becomes -2.
		/// </summary>
		public void SetRectangle (double left, double top, double width, double height)
		{
			// 小数点以下切り捨て
			SetRectangle ((int)left, (int)top, (int)width, (int)height);
		}

		public void SetRectangle (System.Windows.Rect rect)
		{
			//小数点以下切り捨て
			SetRectangle ((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height);
		}
		
		public void SetRectangle (System.Windows.Int32Rect rect)
		{
			SetRectangle (rect.X, rect.Y, rect.Width, rect.Height);
		}
		
		/// <summary>
		/// Centre, size and an angle in degrees; stored as a five-point polygon.
		/// </summary>
		public void SetOrientedRectangle (double xc, double yc, double width, double height, double angle)
		{
			Rectangle2Polygon (xc, yc, width, height, angle);
		}

		/// <summary>
		/// Builds the crack contour of the ellipse inscribed in the rounded pixel box and stores it
		/// as the only form.
		/// </summary>
		public void SetEllipse (double left, double top, double width, double height)
		{
			CrackCode[] codes;
			int len;
			int startxcr;
			int startycr;
			
			// 資料のcodes, len, startcr,startycrが更新される。
			Ellipse2CracksRect (out codes, out len, out startxcr, out startycr, left, top, width, height);
			
			SetCracks (codes, len, startxcr, startycr);
		}
		
		public void SetEllipse (System.Windows.Rect rect)
		{
			SetEllipse (rect.X, rect.Y, rect.Width, rect.Height);
		}
		
		public void SetEllipse (System.Windows.Int32Rect rect)
		{
			SetEllipse (rect.X, rect.Y, rect.Width, rect.Height);
		}

		/// <summary>
		/// Stores a polygon approximation with the default tolerance; negative axis lengths are
		/// made positive first.
		/// </summary>
		public void SetOrientedEllipse (double xc, double yc, double major, double minor, double angle)
		{
			Ellipse2Polygon (xc, yc, System.Math.Abs (major), System.Math.Abs (minor), angle, 0);
		}
		
		/// <summary>
		/// Two equal points form a closed polygon, which is later rasterised as the single pixel at
		/// the floor of (x, y).
		/// </summary>
		public void SetPoint (double x, double y)
		{
			System.Windows.Point[] poly = new System.Windows.Point[2];
			
			poly [0] = new System.Windows.Point (x, y);
			poly [1] = new System.Windows.Point (x, y);

			SetPolygon (poly);
		}

		/// <summary>
		/// Width and height are in pixels; the right and bottom edges are exclusive.
		/// </summary>
		public void GetBoundingRectangle (out int left, out int top, out int width, out int height)
		{
			ValidateRectangle ();

			left = Left;
			top = Top;
			width = Width;
			height = Height;
		}

		public System.Windows.Rect GetBoundingRectangle ()
		{
			ValidateRectangle ();
			return new System.Windows.Rect (Left, Top, Width, Height);
		}
		
		public System.Windows.Int32Rect GetBoundingRectangleInteger ()
		{
			ValidateRectangle ();
			return new System.Windows.Int32Rect (Left, Top, Width, Height);
		}
		
		/// <summary>
		/// Five closed corner points of the bounding box.
		/// </summary>
		public System.Windows.Point[] GetBoundingPolygon ()
		{
			ValidateRectangle ();
			System.Windows.Point[] poly = new System.Windows.Point[5];
			Rectangle2Polygon (poly);
			return poly;
		}

		/// <summary>
		/// One pixel larger on every side: Left 5 and Width 1 become Left 4 and Width 3.
		/// </summary>
		public void GetOuterBoundingRectangle (out int left, out int top, out int width, out int height)
		{
			GetBoundingRectangle (out left, out top, out width, out height);
			left --;
			top --;
			width += 2;
			height += 2;
		}
		
		public System.Windows.Rect GetOuterBoundingRectangle ()
		{
			ValidateRectangle ();
			return new System.Windows.Rect (Left - 1, Top - 1, Width + 2, Height + 2);
		}
		
		/// <summary>
		/// Corners one unit outside the box, matching GetOuterBoundingRectangle.
		/// </summary>
		public System.Windows.Point[] GetOuterBoundingPolygon ()
		{
			ValidateRectangle ();
			System.Windows.Point[] array = new System.Windows.Point[5];
			Rectangle2OuterPolygon (array);
			return array;
		}

		/// <summary>
		/// Bounding box of the cached chords. Height counts rows inclusively, so chords on rows 3
		/// and 5 give Height 3, while the right edge is the largest exclusive chord end.
		/// </summary>
		internal void Chords2Rectangle ()
		{
			Chord[] chord = chords;
			int nchords = chord.Length;
			if (chord == null || nchords < 1) {
				Left = 0;
				Top = 0;
				Width = 0;
				Height = 0;
				return;
			}
			
			int maxy = chord [0].Y;
			int miny = maxy;
			int minx = chord [0].X;
			int maxx = minx + chord [0].Length;
			
			int i = 1;
			
			for (; i < nchords; i++) {
				int temp;
				if ((temp = chord [i].Y) < miny) {
					miny = temp;
				}
				if (temp > maxy) {
					maxy = temp;
				}
				if ((temp = chord [i].X) < minx) {
					minx = temp;
				}
				if ((temp = temp + chord [i].Length) > maxx) {
					maxx = temp;
				}
			}
			Left = minx;
			Top = miny;
			Width = maxx - minx;
			Height = maxy - miny + 1;
		}

		/// <summary>
		/// Same bounding computation for a given chord array; null or empty input gives an all-zero
		/// box.
		/// </summary>
		private static void Chords2Rectangle (Chord[] chords, int nchords, out int left, out int top, out int width, out int height)
		{
			if (chords == null || nchords < 1) {
				left = 0;
				top = 0;
				width = 0;
				height = 0;
				return;
			}
			
			int maxy = chords [0].Y;
			int miny = maxy;
			int minx = chords [0].X;
			int maxx = minx + chords [0].Length;
			
			int i = 1;
			
			for (; i < nchords; i ++) {
				int temp;
				if ((temp = chords [i].Y) < miny) {
					miny = temp;
				}
				if (temp > maxy) {
					maxy = temp;
				}
				if ((temp = chords [i].X) < minx) {
					minx = temp;
				}
				if ((temp = temp + chords [i].Length) > maxx) {
					maxx = temp;
				}
			}
			left = minx;
			top = miny;
			width = maxx - minx;
			height = maxy - miny + 1;
		}

		private static void Ellipse2Cracks (out CrackCode[] cracks, out int crackCount, out int startX, out int startY, double xc, double yc, double a, double b)
		{
			double width = (2.0 * a);
			double height = (2.0 * b);
			double left = xc + width;
			double top = yc + height;
			
			Ellipse2CracksRect (out cracks, out crackCount, out startX, out startY, left, top, width, height);
		}

		// 幅や高さが負なら正にして、楕円のクラックコードを生成する。
		private static void Ellipse2CracksRect (out CrackCode[] cracks, out int crackCount, out int startX, out int startY,
		                                        double left, double top, double width, double height)
		{
			if (width < 0) {
				width = -width;
			}
			
			if (height < 0) {
				height = -height;
			}
			
			
			// The box is rounded to whole pixels: left 0.4 with width 5 gives columns 0 through 4.
			int nonNegativeLeft = (int)Math.Round (left);
			int nonNegativeRight = (int)Math.Round (left + width - 1);

			
			
			int nonNegativeTop = (int)Math.Round (top);
			int nonNegativeBottom = (int)Math.Round (top + height - 1);
			
			// 縦横の長さを半分に分けたもの。
			int nonNegativeWidthDividedByTwo = (nonNegativeRight - nonNegativeLeft + 1) / 2;
			int nonNegativeHeightDividedByTwo = (nonNegativeBottom - nonNegativeTop + 1) / 2;

			int remainderX;
			// Odd extents get one extra centre column or row; remainderX and remainderY record
			// that.
			if ((nonNegativeRight - nonNegativeLeft + 1) % 2 == 0) {
				remainderX = 0;
			} else {
				remainderX = 1;
			}
			
			int remainderY;
			if ((nonNegativeBottom - nonNegativeTop + 1) % 2 == 0) {
				remainderY = 0;
			} else {
				remainderY = 1;
			}
			
			// x0 reserves room at the front of the array for the extra cracks of odd sizes while
			// the quarters are built.
			int x0 = 2 * (remainderX + remainderY);
			int startXRight = nonNegativeLeft + nonNegativeWidthDividedByTwo;
			int startYRight = nonNegativeTop + nonNegativeHeightDividedByTwo;
			int startXRightPlusTop = nonNegativeWidthDividedByTwo + nonNegativeHeightDividedByTwo;

			// Four cracks per half-width and half-height plus two per odd extent, the same as the
			// box perimeter, since each quarter of the outline is monotone. Example: a 5 by 4 box
			// has halves 2 and 2 and remainders 1 and 0, giving 16 + 2 = 18 cracks.
			int crackCountIncrementedBy = 4 * (nonNegativeWidthDividedByTwo + nonNegativeHeightDividedByTwo);
			
			crackCount = crackCountIncrementedBy + x0;
			int x1 = 2 * nonNegativeWidthDividedByTwo + remainderX;
			int x2 = 2 * nonNegativeHeightDividedByTwo + remainderY;
            
			// When the box is at most one pixel wide or tall, the ellipse is its box, traced N, W,
			// S, E; an empty box gives no cracks.
			if (x1 <= 1 || x2 <= 1) {
				if (x1 <= 0 || x2 <= 0) {
					cracks = new CrackCode[0];
					startX = startXRight;
					startY = startYRight;
					return;
				}
				crackCount = 2 * (x1 + x2);
				// 配列の再定義
				cracks = new CrackCode[crackCount];
				
				int x3 = 0;
				for (int i2 = 0; i2 < x2; i2++) {
					cracks [x3++] = CrackCode.N;
				}
				
				for (int i3 = 0; i3 < x1; i3++) {
					cracks [x3++] = CrackCode.W;
				}
				
				for (int i4 = 0; i4 < x2; i4 ++) {
					cracks [x3++] = CrackCode.S;
				}
				
				for (int i5 = 0; i5 < x1; i5++) {
					cracks [x3++] = CrackCode.E;
				}
				
				startX = nonNegativeLeft + x1 + 1;
				startY = nonNegativeTop + x2 + 1;
				return;
			} else {
				cracks = new CrackCode[crackCount];
				int i6 = x0;
				
				int x4 = 0;
				
				int x5 = nonNegativeHeightDividedByTwo;
				
				// halfWidthSquared and halfHeightSquared are the squared half-axes and error is the error
				// term of an integer ellipse walk.
				long halfWidthSquared = nonNegativeWidthDividedByTwo * nonNegativeWidthDividedByTwo;
				long halfHeightSquared = nonNegativeHeightDividedByTwo * nonNegativeHeightDividedByTwo;
				long error = halfHeightSquared - (2 * nonNegativeHeightDividedByTwo - 1) * halfWidthSquared;
				
				int x6 = 0;
				
				long doubledError1;
				// The first walk only counts E steps, x6, without writing anything.
				do {
					doubledError1 = 2L * error;
					if (doubledError1 < (2 * x4 + 1) * halfHeightSquared) {
						x4++;
						error += (2 * x4 + 1) * halfHeightSquared;
						x6++;
					}
					if (doubledError1 > -(2 * x5 - 1) * halfWidthSquared) {
						x5--;
						error -= (2 * x5 - 1) * halfWidthSquared;
						break;
					}
				} while (x5 >= 0);
				
				long doubledError2;
				do {
					doubledError2 = 2L * error;
					if (doubledError2 < (2 * x4 + 1) * halfHeightSquared) {
						x4++;
						error += (2 * x4 + 1) * halfHeightSquared;
					}
					if (doubledError2 > -(2 * x5 - 1) * halfWidthSquared) {
						x5--;
						error -= (2 * x5 - 1) * halfWidthSquared;
					}
				} while (x5 >= 0);
				
				// x6 also counts the E steps left when the walk ends.
				while (x4++ < nonNegativeWidthDividedByTwo) {
					x6++;
				}
				
				// The second walk repeats the same steps and writes the first quarter as E and N
				// cracks starting at index x0.
				x4 = 0;
				
				x5 = nonNegativeHeightDividedByTwo;
				
				error = halfHeightSquared - (2 * nonNegativeHeightDividedByTwo - 1) * halfWidthSquared;
				
				int x7 = 0;
				
				long doubledError3;
				do {
					doubledError3 = 2L * error;
					if (doubledError3 < (2 * x4 + 1) * halfHeightSquared) {
						x4 ++;
						error += (2 * x4 + 1) * halfHeightSquared;
						x7 ++;
						cracks[i6++] = CrackCode.E;
					}
					if (doubledError3 > -(2 * x5 - 1) * halfWidthSquared) {
						x5 --;
						error -= (2 * x5 - 1) * halfWidthSquared;
						for (int i7 = x7; i7 < x6; i7++) {
							cracks [i6++] = CrackCode.E;
						}
						
						cracks[i6++] = CrackCode.N;
						break;
					}
				} while (x5 >= 0);
				
				long doubledError4;
				do {
					doubledError4 = 2L * error;
					if (doubledError4 < (2 * x4 + 1) * halfHeightSquared) {
						x4++;
						error += (2 * x4 + 1) * halfHeightSquared;
						cracks[i6++] = CrackCode.E;
					}
					if (doubledError4 > -(2 * x5 - 1) * halfWidthSquared) {
						x5--;
						error -= (2 * x5 - 1) * halfWidthSquared;
						if (x5 >= 0) {
							cracks[i6++] = CrackCode.N;
						}
					}
				} while (x5 >= 0);
				
				x7 = x6;
				
				// The remaining three quarters are copies of earlier quarters read backwards, with
				// one direction swapped in each, so the outline closes on itself.
				for (int i8 = startXRightPlusTop - 1 + x0; i8 >= x0; i8--) {
					CrackCode cr = cracks[i8];
					if (cr == CrackCode.E) {
						cracks[i6++] = CrackCode.W;
					} else {
						cracks[i6++] = cr;
					}
				}
                
				for (int i9 = 2 * startXRightPlusTop - 1 + x0; i9 >= startXRightPlusTop + x0; i9--) {
					CrackCode cr = cracks[i9];
					if (cr == CrackCode.N) {
						cracks[i6++] = CrackCode.S;
					} else {
						cracks[i6++] = cr;
					}
				}
                
				for (int i10 = startXRightPlusTop - 1 + x0; i10 >= x0; i10--) {
					CrackCode cr = cracks[i10];
					if (cr == CrackCode.N) {
						cracks[i6++] = CrackCode.S;
					} else {
						cracks[i6++] = cr;
					}
				}
				
				// Rotates the sequence so it starts after the leading E run of length x7, inserts
				// the extra N, W, S and E cracks of odd sizes between the quarters, and moves the
				// skipped E run to the end.
				x4 = 0;
				
				int sourceIndex = x7 + x0;
				
				for (int i = x7; i < startXRightPlusTop; i++) {
					cracks[x4++] = cracks[sourceIndex++];
				}
				
				if (remainderY != 0) {
					cracks[x4++] = CrackCode.N;
				}
        
				for (int i = 0; i < startXRightPlusTop; i++) {
					cracks[x4++] = cracks[sourceIndex++];
				}
				
				if (remainderX != 0) {
					cracks[x4++] = CrackCode.W;
				}
				
				for (int i = 0; i < startXRightPlusTop; i++) {
					cracks[x4++] = cracks[sourceIndex++];
				}
				
				if (remainderY != 0) {
					cracks[x4++] = CrackCode.S;
				}
				
				for (int i = 0; i < startXRightPlusTop; i++) {
					cracks[x4++] = cracks[sourceIndex++];
				}
				
				if (remainderX != 0) {
					cracks[x4++] = CrackCode.E;
				}
                
				
				
				for (int i = 0; i < x7; i ++) {
					cracks[x4++] = CrackCode.E;
				}
				
				// The start corner matches the rotated sequence and shifts by one for each odd
				// size.
				startX = startXRight + x7 + 1;
				if (remainderX != 0) {
					startX++;
				}
				
				startY = startYRight + nonNegativeHeightDividedByTwo + 1;
				if (remainderY != 0) {
					startY++;
				}
				
				return;
			}
		}

		/// <summary>
		/// Traces the box from its lower-right corner (Left + Width, Top + Height): Height N
		/// cracks, Width W, Height S, Width E. A 1 by 1 box at (5,3) starts at (6,4).
		/// </summary>
		private void Rectangle2Cracks ()
		{
			// Sets crackCount directly; the recorded representation stays the rectangle.
			crackCount = 2 * (Width + Height);
			CrackCode[] cracksBuf = new CrackCode[crackCount];
			
			int n = 0;
			Common.SetRange (cracksBuf, n, Height, CrackCode.N);
			
			n += Height;
			Common.SetRange (cracksBuf, n, Width, CrackCode.W);
			
			n += Width;
			Common.SetRange (cracksBuf, n, Height, CrackCode.S);
			
			n += Height;
			Common.SetRange (cracksBuf, n, Width, CrackCode.E);
			
			PackCracks (out cracksPacked, cracksBuf, crackCount);
		
			StartX = Left + Width;
			StartY = Top + Height;
		}

		/// <summary>
		/// One full-width chord per row.
		/// </summary>
		private void Rectangle2Chords ()
		{
			int left = Left;
			int top = Top;
			int width = Width;
			int height = Height;

			Chord tmp = new Chord();
			tmp.Length = width;
			tmp.X = left;
			chords = new Chord[height];
			
			for (int i = 0; i < height; i++) {
				tmp.Y = top + i;
				chords [i] = tmp;
			}
		}

		/// <summary>
		/// Five closed corner points, with the right and bottom at the exclusive edges.
		/// </summary>
		private void Rectangle2Polygon ()
		{
			polygon = new System.Windows.Point[5];
			Rectangle2Polygon (polygon);
		}

		private void Rectangle2Polygon (System.Windows.Point[] poly)
		{
			// 長方形のベクトル変換
			poly [0].X = poly [3].X = poly [4].X = Left;
			poly [0].Y = poly [1].Y = poly [4].Y = Top;

			poly [1].X = poly [2].X = Left + Width;
			poly [2].Y = poly [3].Y = Top + Height;
		}

		private void Rectangle2OuterPolygon (System.Windows.Point[] poly)
		{
			poly [0].X = poly [3].X = poly [4].X = Left-1 ;
			poly [0].Y = poly [1].Y = poly [4].Y = Top-1 ;
			
			poly [1].X = poly [2].X = Left+Width+1 ;
			poly [2].Y = poly [3].Y = Top+Height+1 ;
		}
			
		/// <summary>
		/// Walks the crack corners while tracking min and max. Full words are read as four pairs at
		/// a time, so a pair E, E moves x by 2, while the last word is read crack by crack.
		/// Example: start (6,4) with N, W, S, E visits (6,3), (5,3), (5,4), (6,4), giving Left 5,
		/// Top 3, Width 1, Height 1.
		/// </summary>
		private void Cracks2Rectangle ()
		{
			ushort[] cracks = GetCracksPacked ();
			if (cracks == null) {
				return;
			}
			
			int i = CrackCount;
			
			int x = StartX;
			int y = StartY;
			
			int maxx;
			int miny;
			int minx;
			int maxy;
			minx = maxx = x;
			miny = maxy = y;
			
			int bip = 0;
			// i/8
			int n3 = i / 8;
			// i/8の余り
			int x2 = i % 8;
			while (n3-- != 0) {
				
				uint x3 = cracks [bip++];
				
				int x4 = 4;
				while ((x4--) != 0) {
					// Pair codes hold the first crack in the low bits and the second above it; 9
					// and 6 are the two orders of N and W and both move to (x - 1, y - 1).
					uint x5 = x3 & 15;
					switch (x5) {
					case 0:
						if ((x = x + 2) > maxx) {
							maxx = x;
						}
						break;
					
					case 5:
						if ((y = y - 2) < miny) {
							miny = y;
						}
						break;
					
					case 10:
						if ((x = x - 2) < minx) {
							minx = x;
						}
						break;
					
					case 15:
						if ((y = y + 2) > maxy) {
							maxy = y;
						}
						break;
					
					case 9:
					case 6:
						if ((x = x - 1) < minx) {
							minx = x;
						}
						if ((y = y - 1) < miny) {
							miny = y;
						}
						break;
					
					case 1:
					case 4:
						if ((x = x + 1) > maxx) {
							maxx = x;
						}
						if ((y = y - 1) < miny) {
							miny = y;
						}
						break;
					
					case 12:
					case 3:
						if ((x = x + 1) > maxx) {
							maxx = x;
						}
						if ((y = y + 1) > maxy) {
							maxy = y;
						}
						break;
					
					case 14:
					case 11:
						if ((x = x - 1) < minx) {
							minx = x;
						}
						if ((y = y + 1) > maxy) {
							maxy = y;
						}
						break;
					
					default:
						break;
					}
					x3 >>= 4;
				}
			}
			
			if (x2 != 0) {
				uint x3 = cracks [bip];
				int n5 = x2;
				while (n5-- != 0) {
					uint x5 = x3 & 3;
					switch (x5) {
					case 0:
						if ((x = x + 1) > maxx) {
							maxx = x;
						}
						break;
					
					case 1:
						if ((y = y - 1) < miny) {
							miny = y;
						}
						break;
					
					case 2:
						if ((x = x - 1) < minx) {
							minx = x;
						}
						break;
					
					case 3:
						if ((y = y + 1) > maxy) {
							maxy = y;
						}
						break;
					
					default:
						break;
					}
					x3 >>= 2;
				}
			}
			Left = minx;
			Top = miny;
			Width = maxx - minx;
			Height = maxy - miny;
		}

		/// <summary>
		/// Floors the vertices and takes their extent.
		/// </summary>
		private void Polygon2Rectangle ()
		{
			System.Windows.Point[] poly = GetPolygon ();
			int npoly = poly.Length;
			if (npoly < 1) {
				return;
			}
			
			int minx;
			int miny;
			int x = minx = Common.D2Ifloor (poly [0].X);
			int y = miny = Common.D2Ifloor (poly [0].Y);
			int i = 1;
			while (i < npoly) {
				int x2 = Common.D2Ifloor (poly [i].X);
				int y2 = Common.D2Ifloor (poly [i].Y);
				
				if (miny > y2) {
					miny = y2;
				}
				if (y < y2) {
					y = y2;
				}

				if (minx > x2) {
					minx = x2;
				}
				if (x2 > x) {
					x = x2;
				}
				i++;
			}
			Left = minx;
			Top = miny;
			Width = x - minx;
			Height = y - miny;
		}
		#endregion
		
		#region Rectangle to Polygon
		/// <summary>
		/// The angle is in degrees. Without rotation the corners are placed directly; otherwise the
		/// box is built around the origin, rotated, then moved to the centre by Translate.
		/// </summary>
		private void Rectangle2Polygon (double xc, double yc, double width, double height, double angle)
		{
			SetRepresentation (Representation2dType.Polygon);
			
			// ４隅と終点で、５つの頂点
			polygon = new System.Windows.Point[5];
			if (angle == 0) {
				polygon [0].X = polygon [3].X = polygon [4].X = xc - width / 2;
				polygon [0].Y = polygon [1].Y = polygon [4].Y = yc - height / 2;
				polygon [1].X = polygon [2].X = xc + width / 2;
				polygon [2].Y = polygon [3].Y = yc + height / 2;
				return;
			}
			
			polygon [0].X = polygon [3].X = polygon [4].X = -width / 2;
			polygon [0].Y = polygon [1].Y = polygon [4].Y = -height / 2;
			polygon [1].X = polygon [2].X = width / 2;
			polygon [2].Y = polygon [3].Y = height / 2;
			angle *= Math.PI / 180.0;
			Rotate (Math.Cos (angle), Math.Sin (angle));
			Translate (xc, yc);
		}

		/// <summary>
		/// dx and dy are full axis lengths. Zero lengths give a point or a segment; otherwise a
		/// circle with radius a, the larger half-axis, is sampled, scaled to the ellipse, moved to
		/// the centre and rotated about it.
		/// </summary>
		private void Ellipse2Polygon (double xc, double yc, double dx, double dy, double angle, double polydist)
		{
			SetRepresentation (Representation2dType.Polygon);
			
			if (dx == 0 || dy == 0) {
				int npolys;
				
				if (dx == 0 && dy == 0)	{
					npolys = 2;
					polygon = new System.Windows.Point[npolys];
					polygon [0].X = polygon [1].X = xc;
					polygon [0].Y = polygon [1].Y = yc;
				} else {
					npolys = 3;
					polygon = new System.Windows.Point[npolys];
					polygon [0].X = polygon [2].X = xc - dx / 2;
					polygon [0].Y = polygon [2].Y = yc - dy / 2;
					polygon [1].X = xc + dx / 2;
					polygon [1].Y = yc + dy / 2;
				}
			} else {
				double a = dx / 2;
				if (dx == dy) {
					a = dx / 2;
				} else {
					a = Math.Max (dx / 2, dy / 2);
				}
				
				// A tolerance below 0.01 falls back to half a pixel.
				if (polydist < 0.01) {
					polydist = 0.5;
				}

				// 下の式を分かりやすくみるために、変数を割り付けてみる
				double cosArg = (1 - polydist / a);
				// Angle step that keeps the chord sagitta a(1 - cos(edge / 2)) within polydist.
				// Example: a = 10 and polydist 0.5 give cos 0.95, edge about 0.635 rad, and 2π /
				// edge about 9.9.
				double edge = 2 * System.Math.Acos (cosArg);
				int deltas;
				if (edge != 0) {
					deltas = Common.D2I (2 * Math.PI / edge);
				} else {
					deltas = 1;
				}
				
				if (deltas <= 0) {
					deltas = 1;
				}

				// deltas points per quarter, so the full ring has 4 * deltas points plus the
				// repeated first one.
				double delta = Math.PI / (2 * deltas);
				polygon = new System.Windows.Point[4 * deltas + 1];
				
				double edge2 = Math.Sin (delta);
				double edge3 = Math.Cos (delta);
				double imdd2 = 0;
				double imdd = 1;
				double imdd3 = 0;
				
				// 円の最初の四分の一の点を求める。
				int yukan = 0;
				while (yukan < deltas) {
					polygon [yukan].X = a * imdd;
					polygon [yukan].Y = -a * imdd2;
					
					// Turns (imdd, imdd2), the current cosine and sine, by delta with the
					// angle-sum formulas instead of calling Cos and Sin for every point.
					double num1 = imdd2 * edge3 + imdd * edge2;
					imdd = imdd * edge3 - imdd2 * edge2;
					imdd2 = num1;
					
				
					imdd3 += delta;
					yukan++;
				}
				
				
				
				// 次の四分の一の点を求める。
				int num2 = 0;
				while (num2 < deltas) {
					// Second quarter: each first-quarter point turned by 90 degrees, (x, y) to (y,
					// -x).
					polygon [yukan].X = polygon [num2].Y;
					polygon [yukan].Y = -polygon [num2].X;
					num2++;
					yukan++;
				}
				
				// 残りの半分の点を求める。
				num2 = 0;
				// Second half: the first half mirrored through the origin.
				while (num2 < 2 * deltas) {
					polygon [yukan].X = -polygon [num2].X;
					polygon [yukan].Y = -polygon [num2].Y;
					num2++;
					yukan++;
				}
				
				// 0番目の点を再び格納する
				polygon [yukan].X = polygon [0].X;
				polygon [yukan].Y = polygon [0].Y;
				
				// 楕円にする。
				if (dx != dy) {
					// Scales the circle to the ellipse, with the longer axis keeping factor 1.
					// Resize also acts on holes and drops the other forms.
					Resize (dx / (2 * a), dy / (2 * a));
				}
  				
				Translate (xc, yc);
			}

			// Rotation is about the centre, so the polygon is moved to the origin, turned and
			// moved back; each Translate truncates its offset to whole units.
			if (angle != 0) {
				angle *= Math.PI / 180.0;
				Translate (-xc, -yc);
				Rotate (Math.Cos (angle), Math.Sin (angle));
				Translate (xc, yc);
			}
		}

		/// <summary>
		/// Moves every form that is present, and all holes. Offsets are truncated toward zero, so
		/// 2.7 moves by 2 and -0.5 by 0; when both truncate to zero nothing changes, holes
		/// included.
		/// </summary>
		public void Translate (double deltax, double deltay)
		{
			int deltax2 = (int)deltax;
			int deltay2 = (int)deltay;
			
			if (deltax2 == 0 && deltay2 == 0) {
				return;
			}
			
			// Only forms that are present are moved, so no form is built just to be shifted.
			// GetPolygon and GetChords return the cached arrays, so the loops edit them in place.
			if (HasRepresentation (Representation2dType.Polygon)) {
				System.Windows.Point[] allPolygons = GetPolygon ();
				long npoly = allPolygons.Length;
				for (int i = 0; i < npoly; i++) {
					allPolygons [i].X += deltax2;
					allPolygons [i].Y += deltay2;
				}
			}
			
			// Moving the start corner moves the whole crack contour.
			if (HasRepresentation (Representation2dType.Cracks)) {
				startX += deltax2;
				startY += deltay2;
			}
			
			if (HasRepresentation (Representation2dType.Rectangle)) {
				Left += deltax2;
				Top += deltay2;
			}

			if (HasRepresentation (Representation2dType.Chords)) {
				Chord[] allChords = GetChords ();
				int nchords = allChords.Length;
				for (int i = 0; i < nchords; i++) {
					allChords [i].Y += deltay2;
					allChords [i].X += deltax2;
				}
			}

			// Holes get the original double offsets and truncate them the same way.
			if (innerRegions != null) {
				// このLoopの間はinnerRegionsをいじれない
				foreach (Region2d region in innerRegions) {
					// 各領域にて下を実行。
					region.Translate (deltax, deltay);
				}
			}
		}

		/// <summary>
		/// Scales the polygon about the origin, building it first if needed, then drops all other
		/// forms so they are rebuilt from the scaled polygon; holes are scaled the same way.
		/// </summary>
		public void Resize (double scalex, double scaley) {
			System.Windows.Point[] poly = GetPolygon ();
			long npoly = poly.Length;
			
			for (int n = 0; n < npoly; n++) {
				poly [n].X *= scalex;
				poly [n].Y *= scaley;
			}
			
			// 計算結果(レイヤー)を無効にする。
			InvalidateRepresentationsExceptPolygon ();
			
			if (innerRegions != null) {
				foreach (Region2d region in innerRegions) {
					// 各領域にて下を実行。
					region.Resize (scalex, scaley);
				}
			}
		}

		/// <summary>
		/// The angle is in degrees and the rotation is about the origin.
		/// </summary>
		public void Rotate (double angle) {
			double angleRadian = angle * Math.PI / 180.0;
			
			double cos = Math.Cos (angleRadian);
			double sin = Math.Sin (angleRadian);
			
			Rotate (cos, sin);
		}

		public void Rotate (double xc, double yc, double angle) {
			double angleRadian = angle * Math.PI / 180.0;
			
			double cos = Math.Cos (angleRadian);
			double sin = Math.Sin (angleRadian);
			
			Rotate (xc, yc, cos, sin);
		}

		/// <summary>
		/// Applies x' = cos * x + sin * y and y' = -sin * x + cos * y; for 90 degrees, (1, 0)
		/// becomes (0, -1). The other forms are then dropped and holes rotated alike.
		/// </summary>
		internal void Rotate (double cos, double sin) {
			System.Windows.Point[] poly = GetPolygon ();
			long npoly = poly.Length;
			
			for (int n = 0; n < npoly; n++) {
				double px, py;
				px = poly [n].X;
				py = poly [n].Y;
				
				poly [n].X = cos * px + sin * py;
				poly [n].Y = -sin * px + cos * py;
			}
			
			// 計算結果(レイヤー)を無効にする。
			InvalidateRepresentationsExceptPolygon ();
			
			if (innerRegions != null) {
				foreach (Region2d region in innerRegions) {
					// 各領域にて下を実行。
					region.Rotate (cos, sin);
				}
			}
		}

		/// <summary>
		/// Rotates about (xc, yc) by shifting each point to the origin, turning it and shifting it
		/// back.
		/// </summary>
		internal void Rotate (double xc, double yc, double cos, double sin) {
			System.Windows.Point[] poly = GetPolygon ();
			long npoly = poly.Length;
			
			for (int n = 0; n < npoly; n++) {
				double px, py;
				poly [n].X -= xc;
				poly [n].Y -= yc;
				px = poly [n].X;
				py = poly [n].Y;
				
				double pxr = cos * px + sin * py;
				double pyr = -sin * px + cos * py;
				
				poly [n].X = pxr + xc;
				poly [n].Y = pyr + yc;
			}
			
			// 計算結果(レイヤー)を無効にする。
			InvalidateRepresentationsExceptPolygon ();
			
			if (innerRegions != null) {
				foreach (Region2d region in innerRegions) {
					// 各領域にて下を実行。
					region.Rotate (xc, yc, cos, sin);
				}
			}
		}
		#endregion

		#region Validate
		/// <summary>
		/// Builds cracks from the polygon first, then from the rectangle; chords are not used as a
		/// source here.
		/// </summary>
		private void ValidateCracks ()
		{
			if (!HasRepresentation (Representation2dType.Cracks)) {
				if (HasRepresentation (Representation2dType.Polygon)) {
					this.Polygon2Cracks ();
				} else if (HasRepresentation (Representation2dType.Rectangle)) {
					Rectangle2Cracks ();
				}
			}
		}
		
		/// <summary>
		/// Chords always come from cracks; a polygon or rectangle is turned into cracks first.
		/// </summary>
		private void ValidateChords ()
		{
			if (!HasRepresentation (Representation2dType.Chords)) {
				if (HasRepresentation (Representation2dType.Cracks)) {
					this.Cracks2Chords ();
				} else if (HasRepresentation (Representation2dType.Polygon)) {
					this.Polygon2Cracks ();
					this.Cracks2Chords ();
				} else if (HasRepresentation (Representation2dType.Rectangle)) {
					Rectangle2Cracks ();
					this.Cracks2Chords ();
				}
			}
		}
		
		/// <summary>
		/// A region set as a rectangle keeps its exact box as the polygon even when cracks are
		/// cached too, rather than the pixel-centre outline the crack path would give.
		/// </summary>
		private void ValidatePolygon ()
		{
			if (!HasRepresentation (Representation2dType.Polygon)) {
				if (Representation == Representation2dType.Rectangle) {
					Rectangle2Polygon ();
				} else if (HasRepresentation (Representation2dType.Cracks)) {
					Cracks2Polygon ();
				} else if (HasRepresentation (Representation2dType.Rectangle)) {
					Rectangle2Polygon ();
				}
			}
		}
		
		/// <summary>
		/// Prefers cracks, then chords, then the polygon through cracks.
		/// </summary>
		private void ValidateRectangle ()
		{
			if (!HasRepresentation (Representation2dType.Rectangle)) {
				if (HasRepresentation (Representation2dType.Cracks)) {
					Cracks2Rectangle ();
				} else if (HasRepresentation (Representation2dType.Chords)) {
					this.Chords2Rectangle ();
				} else if (HasRepresentation (Representation2dType.Polygon)) {
					this.Polygon2Cracks ();
					Cracks2Rectangle ();
				}
			}
		}
		
		private void ValidateInnerChains ()
		{
			if (!HasRepresentation (Representation2dType.InnerChains)) {
				ValidateCracks ();
				this.Cracks2InnerChains ();
			}
		}
		
		private void ValidateOuterChains ()
		{
			if (!HasRepresentation (Representation2dType.OuterChains))
			{
				ValidateCracks ();
				Cracks2OuterChains();
			}
		}
		#endregion
		
		#endregion
		#endregion
		#endregion
		#region Set Methods
		/// <summary>
		/// Copies the tracer's current contour and its metadata. The cracks are taken as they come,
		/// without the N-first reversal, the area is stored so the getter does not recompute, and
		/// the other caches are not cleared here.
		/// </summary>
		internal void Set (ref TracerBase tracer)
		{
			tracer.GetCurrentCracks (out cracksPacked, out crackCount);
			Area = tracer.CurrentArea;
			ID = tracer.CurrentID;
			Representation = Representation2dType.Cracks;
			StartX = tracer.CurrentStartX;
			StartY = tracer.CurrentStartY;
			IsFrameTouched = tracer.TouchingFrameBorder;
			IsInsideFrame = tracer.IsInsideFrame;
		}
		#endregion

		#region ChordDoubleListItem class
		// キーで昇順に並ぶ双方向連結リストの要素
		private sealed class ChordDoubleListItem
		{
			/// <summary>
			/// Node of the sorted list built by Cracks2Chords1; Y and X unpack the key made by
			/// MakeKey.
			/// </summary>
			public Int64 Key { get; set; }
			
			public ChordDoubleListItem Next { get; set; }
			
			public ChordDoubleListItem Prev { get; set; }
			
			public int Y {
				get { return (int)(Key >> 32); }
			}
			
			public int X {
				// Masking keeps the low 32 bits, which still carry the CoordOffset that MakeKey
				// added.
				get { return (int)((Key & 0xFFFFFFFF) - CoordOffset); }
			}
		}
		#endregion

		#region ChainAdder class
		// どの座標から、変更が加わるか記録するクラス
		private class ChainAdder
		{
			/// <summary>
			/// Writes a chain step each time the position changes; positions must move by at most
			/// one in x and y, as Bresenham steps do.
			/// </summary>
			private int xprev;
			private int yprev;
			
			private ChainCode[] chains;
			
			private int icoord;
			
			public ChainAdder (ChainCode[] chains, int xprev, int yprev)
			{
				this.chains = chains;
				this.xprev = xprev;
				this.yprev = yprev;
				
				icoord = 0;
			}
			
			public int Count {
				get { return icoord; }
			}
			
			/// <summary>
			/// Repeated positions are skipped, so an edge end shared by two edges adds no step.
			/// </summary>
			public void Add (int x, int y)
			{
				int dx = x - xprev;
				int dy = y - yprev;
				
				if (dx == 0 && dy == 0) {
					return;
				}
				
				chains [icoord++] = Coordinate2Chain (dx, dy);
				xprev = x;
				yprev = y;
			}
		}
		#endregion
		#region PolygonApproxer class
		// PolygonをApproxするクラス
		private sealed class PolygonApproxer
		{
			/// <summary>
			/// Simplifies a chain by recursive splitting: the stretch from anchor to fp is accepted
			/// when every point lies within the tolerance of the straight line between them,
			/// otherwise it is split at the farthest point. Pending split points wait on this
			/// stack, with -1 marking the end.
			/// </summary>
			private Stack<int> stack = new Stack<int> (256);
			
			private List<Point32> vertices = new List<Point32> (256);
			
			public List<Point32> Vertices {
				get { return vertices; }
			}
			
			public int VerticeCount {
				get { return vertices.Count; }
			}
			
			public void Reset ()
			{
				stack.Clear ();
				vertices.Clear ();
			}
			
			public void Approx (ChainCode[] chains, int nchains, Point32[] abscoords, double distTolerance)
			{
				if (nchains == 0) {
					vertices.Add (new Point32 (abscoords [0]));
					vertices.Add (new Point32 (abscoords [0]));
					return;
				}
				// The tolerance is squared so the comparisons need no square roots.
				double distTolerance2 = distTolerance * distTolerance;
				Reset ();
				stack.Push (-1);
				
				int anchor = 0;
				int fpL;
				int fp = nchains;

				// A closed chain has no line to measure against, so the first split uses the point
				// farthest from the start.
				if (abscoords [nchains].X == abscoords [0].X
				    && abscoords [nchains].Y == abscoords [0].Y) {
					// If even the farthest point is within tolerance, the whole loop collapses to
					// its start point.
					if (Pacceptable (distTolerance2, Pfarthest (ref chains, 0, out fpL))) {
						vertices.Add (new Point32 (abscoords [0]));
						anchor = fp;
						fp = stack.Pop ();
						if (fp <= 0) {
							vertices.Add (new Point32 (abscoords [anchor]));
							return;
						}
					} else {
						// anchorをサブの置き場とする。
						stack.Push (fp);
						fp = fpL;
					}
				}

				while (fp > 0) {
					// Writing ChainEnd at fp makes Lfarthest stop there; the original step is
					// restored right after.
					ChainCode bak = chains [fp];
					// 次から無効にする。
					chains [fp] = ChainEnd;
					
					Point32 endptc;
					// Endpoint relative to the anchor, the direction of the candidate line.
					endptc.X = abscoords [fp].X - abscoords [anchor].X;
					endptc.Y = abscoords [fp].Y - abscoords [anchor].Y;
					long fcfp = Lfarthest (ref endptc, ref chains, anchor, out fpL);
					bool acceptable = Lacceptable (distTolerance2, ref endptc, fcfp);
					chains [fp] = bak;
					
					// Accepted: the anchor becomes a vertex and the walk moves on to the next
					// pending split point.
					if (acceptable) {
						vertices.Add (new Point32 (abscoords [anchor]));
						anchor = fp;
						fp = stack.Pop ();
					} else {
						stack.Push (fp);
						// fLのほうが点数が多いので、こちらを再度ループ処理をやる
						fp = fpL;
					}
				}
				vertices.Add (new Point32 (abscoords [anchor]));
			}
			
			/// <summary>
			/// Compares a squared distance with the squared tolerance.
			/// </summary>
			private static bool Pacceptable (double distTolerance2, Int64 sqdistance)
			{
				if (sqdistance <= distTolerance2) {
					return true;
				}
				return false;
			}
			
			/// <summary>
			/// area is a cross product, the distance from the line times the line length, so area²
			/// ≤ len² * tol² means distance ≤ tol. Example: endpoint (4,0) and a point 1 off the
			/// line give area 4, and 16 ≤ 16 * tol² holds for tol of at least 1.
			/// </summary>
			private static bool Lacceptable (double distTolerance2, ref Point32 endpoint, Int64 area)
			{
				// 終点までの距離の二乗
				Int64 len2 = ((Int64)endpoint.X * endpoint.X)
							+ ((Int64)endpoint.Y * (Int64)endpoint.Y);
				
				if (((double)area * (double)area) <= len2 * distTolerance2) {
					return true;
				}
				return false;
			}
			
			// 配下の要素を合算
			private static Int64 Pfarthest (ref ChainCode[] chains, int ichain, out int ifarthestChain)
			{
				// Tracks the squared distance from the start incrementally: an E step from x adds
				// (x + 1)² - x² = 2x + 1. Returns the largest value and the index just after the
				// step that reached it.
				Int64 area = 0;
				Int64 area2 = 0;
				
				int x = 0;
				int y = 0;
				
				ChainCode cc;
				int ifarthest = 0;
				while ((cc = chains [ichain++]) != ChainEnd) {
					ChainCode cc2 = cc;
					switch (cc2) {
					case ChainCode.E:
						area2 = (area2 + 2 * (x++) + 1);
						break;
					
					case ChainCode.NE:
						area2 = (area2 + 2 * ((x++) - (y--) + 1));
						break;
					
					case ChainCode.N:
						area2 = (area2 - (2 * (y--) - 1));
						break;
					
					case ChainCode.NW:
						area2 = (area2 - 2 * ((x--) + (y--) - 1));
						break;
					
					case ChainCode.W:
						area2 = (area2 - (2 * (x--) - 1));
						break;
					
					case ChainCode.SW:
						area2 = (area2 - 2 * ((x--) - (y++) - 1));
						break;
					
					case ChainCode.S:
						area2 = (area2 + 2 * (y++) + 1);
						break;
					
					case ChainCode.SE:
						area2 = (area2 + 2 * ((x++) + (y++) + 1));
						break;
					}
					
					if (area2 > area) {
						area = area2;
						// 選択したchainを保管する
						ifarthest = ichain;
					}
				}
				
				// 選択したchainを格納する。
				ifarthestChain = ifarthest;
				return area;
			}

			/// <summary>
			/// Accumulates the cross product of each visited point with the endpoint vector (x0,
			/// y0): a step (dx, dy) adds dx * y0 - dy * x0, so E adds y0 and N adds x0. Returns the
			/// largest absolute value and the index after the step that reached it; on ties the
			/// later index wins.
			/// </summary>
			private static Int64 Lfarthest (ref Point32 lastPoint, ref ChainCode[] chains, int ichain, out int ifarthestChain)
			{
				ChainCode chain;
				Int64 s = 0;
				Int64 s2 = 0;

				Int64 area;
				int fcfp = ichain;
				int x0 = lastPoint.X;
				int y0 = lastPoint.Y;
				int dixpy0 = x0 - y0;
				int sxpy0 = x0 + y0;
				
				while ((chain = chains [ichain++]) != ChainEnd) {
					ChainCode chain2 = chain;
					switch (chain2) {
					case ChainCode.E:
						s2 = (s2 + y0);
						break;
					
					case ChainCode.NE:
						s2 = (s2 + sxpy0);
						break;
					
					case ChainCode.N:
						s2 = (s2 + x0);
						break;
					
					case ChainCode.NW:
						s2 = (s2 + dixpy0);
						break;
					
					case ChainCode.W:
						s2 = (s2 - y0);
						break;
					
					case ChainCode.SW:
						s2 = (s2 - sxpy0);
						break;
					
					case ChainCode.S:
						s2 = (s2 - x0);
						break;
					
					case ChainCode.SE:
						s2 = (s2 - dixpy0);
						break;
					}
					if ((area = Math.Abs (s2)) >= s) {
						s = area;
						fcfp = ichain;
					}
				}
				ifarthestChain = fcfp;
				return s;
			}
		}
		#endregion
	}
}
