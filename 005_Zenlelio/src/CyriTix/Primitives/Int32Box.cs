using System;
using System.Diagnostics;
using System.Windows;

namespace CyriTix.Primitives
{
    /// <summary>
    /// Describes a 3-dimensional area of 32 bit integers with structure (X,Y,Z) and WidthxHeightxDepth.
    /// </summary>
    [Serializable]
    public struct Int32Box : IFormattable, IEquatable<Int32Box>
    {
        #region Statics

        /// <summary>
        /// All six fields are zero. This is the only value IsEmpty accepts, and Intersect and Union
        /// treat it as no box at all.
        /// </summary>
        private static readonly Int32Box s_empty = new Int32Box(0, 0, 0, 0, 0, 0);

        /// <summary>
        /// Returns an instance of empty Int32Box.
        /// </summary>
        public static Int32Box Empty
        {
            [DebuggerStepThrough]
            get { return s_empty; }
        }
        #endregion

        #region Operators

        /// <summary>
        /// structural equivalence comparison operator
        /// </summary>
        /// <param name="int32Box1">the first Int32Box to compare</param>
        /// <param name="int32Box2">the second Int32Box to compare</param>
        /// <returns>result of comparison</returns>
        [DebuggerStepThrough]
        public static bool operator ==(Int32Box int32Box1, Int32Box int32Box2)
        {
            // Compares the six fields directly. This agrees with Equals, because emptiness also
            // means all six fields are zero.
            if (int32Box1.X == int32Box2.X && 
                int32Box1.Y == int32Box2.Y &&
                int32Box1.Z == int32Box2.Z &&
                int32Box1.Width == int32Box2.Width && 
                int32Box1.Height == int32Box2.Height &&
                int32Box1.Depth == int32Box2.Depth)
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// content convert conversion from Int32Box3d to 2d box on the Z-Projected plate
        /// </summary>
        public System.Windows.Int32Rect BoxSlice
        {
            [DebuggerStepThrough]
            get
            {
                // Drops Z and Depth, projecting the box onto the XY plane.
                return new System.Windows.Int32Rect(_x, _y, _width, _height);
            }
        }

        /// <summary>
        /// structural equivalence operator
        /// </summary>
        /// <param name="int32Box1">the first Int32Box to compare</param>
        /// <param name="int32Box2">the second Int32Box to compare</param>
        /// <returns>comparison result</returns>
        [DebuggerStepThrough]
        public static bool operator !=(Int32Box int32Box1, Int32Box int32Box2)
        {
            return !(int32Box1 == int32Box2);
        }
        #endregion

        #region Intersect / Union
        /// <summary>
        /// Int32Box by intersecting one Int32Box into another.
        /// If they don't intersect, the result is empty.
        /// </summary>
        /// <param name="other">Int32Box to be intersected with this one</param>
        /// <returns>resulting Int32Box</returns>
        [DebuggerStepThrough]
        public Int32Box Intersect(Int32Box other)
        {
            // An empty argument returns this box unchanged rather than Empty.
            if (other == Int32Box.Empty)
            {
                return this;
            }
            int ix = Math.Max(_x, other._x);
            int iy = Math.Max(_y, other._y);
            int iz = Math.Max(_z, other._z);
            int fx = Math.Min(_x + _width, other._x + other._width);
            int fy = Math.Min(_y + _height, other._y + other._height);
            int fz = Math.Min(_z + _depth, other._z + other._depth);

            // Boxes that only touch count as disjoint: X spans of 0..10 and 10..20 give ix = fx =
            // 10, so the result is Empty.
            if (ix >= fx || iy >= fy || iz >= fz)
            {
                // Operation produces the empty set
                return Int32Box.Empty;
            }
            // Example: (0,0,0, 10,10,10) intersected with (5,5,5, 10,10,10) gives (5,5,5, 5,5,5).
            return new Int32Box(ix, iy, iz, fx - ix, fy - iy, fz - iz);
        }
        /// <summary>
        /// union of two Int32Box structures
        /// </summary>
        /// <param name="other">the other Int32Box</param>
        /// <returns>union Int32Box</returns>
        [DebuggerStepThrough]
        public Int32Box Union(Int32Box other)
        {
            // When either side is empty, the other box is returned unchanged.
            if (other == Int32Box.Empty)
            {
                return this;
            }

            if (this == Int32Box.Empty)
            {
                return other;
            }

            // The result is the bounding box and can include space that lies in neither input.
            // Example: (0,0,0, 2,2,2) with (5,5,5, 1,1,1) gives (0,0,0, 6,6,6).
            int ix = Math.Min(_x, other._x);
            int iy = Math.Min(_y, other._y);
            int iz = Math.Min(_z, other._z);
            int fx = Math.Max(_x + _width, other._x + other._width);
            int fy = Math.Max(_y + _height, other._y + other._height);
            int fz = Math.Max(_z + _depth, other._z + other._depth);
            return new Int32Box(ix, iy, iz, fx - ix, fy - iy, fz - iz);
        }
        #endregion

        #region Public methods / properties

        //------------------------------------------------------
        //
        //  Public Properties
        #region Equality (structural)
        /// <summary>
        /// structural equivalence comparison function for Int32Box values
        /// </summary>
        /// <param name="int32Box1">first Int32Box</param>
        /// <param name="int32Box2">second Int32Box</param>
        /// <returns>structural equivalence comparison result</returns>
        [DebuggerStepThrough]
        public static bool Equals(Int32Box int32Box1, Int32Box int32Box2)
        {
            // Only the all-zero box is empty, so this branch gives the same result as comparing
            // all six fields.
            if (int32Box1.IsEmpty)
            {
                return int32Box2.IsEmpty;
            }
            else
            {
                return int32Box1.X.Equals(int32Box2.X) &&
                   int32Box1.Y.Equals(int32Box2.Y) &&
                   int32Box1.Z.Equals(int32Box2.Z) &&
                   int32Box1.Width.Equals(int32Box2.Width) &&
                   int32Box1.Height.Equals(int32Box2.Height) &&
                   int32Box1.Depth.Equals(int32Box2.Depth);
            }
        }
        /// <summary>
        /// structural equivalence comparator.
        /// </summary>
        /// <param name="o">compared object</param>
        /// <returns>structural equivalence comparison result</returns>
        [DebuggerStepThrough]
        public override bool Equals(Object o)
        {
            // null and other types give false. A boxed Int32Box is unboxed into a copy.
            if ((null == o) || !(o is Int32Box))
            {
                return false;
            }

            Int32Box value = (Int32Box)o;

            return Int32Box.Equals(this, value);
        }
        /// <summary>
        /// structural equivalence comparison function for this Int32Box and comparison value
        /// </summary>
        /// <param name="value">comparison Int32Box</param>
        /// <returns>comparison result</returns>
        [DebuggerStepThrough]
        public bool Equals(Int32Box value)
        {
            return Int32Box.Equals(this, value);
        }

        /// <summary>
        /// Hashcode
        /// </summary>
        /// <returns>Hashcode</returns>
        [DebuggerStepThrough]
        public override int GetHashCode()
        {
            // Empty hashes to 0, which matches Equals. Other boxes XOR the six fields, so swapped
            // values such as X 1, Y 2 and X 2, Y 1 collide.
            if ( IsEmpty )
            {
                return 0;
            }

            return X.GetHashCode() ^
                    Y.GetHashCode() ^
                   Z.GetHashCode() ^
                    Width.GetHashCode() ^
                    Height.GetHashCode() ^
                   Depth.GetHashCode();
        }
        #endregion Equality

        #region Miscellaneous
        /// <summary>
        /// X-coordinate of upper left corner of Int32Box
        /// </summary>
        public int X
        {
            set { _x = value; }
            get { return _x; }
        }
        /// <summary>
        /// Y-coordinate of upper left corner of Int32Box
        /// </summary>
        public int Y
        {
            set { _y = value; }
            get { return _y; }
        }
        /// <summary>
        /// Z-coordinate of upper left corner of Int32Box
        /// </summary>
        public int Z
        {
            set { _z = value; }
            get { return _z; }
        }
        /// <summary>
        /// Width of Int32Box
        /// </summary>
        public int Width
        {
            set { _width = value; }
            get { return _width; }
        }
        /// <summary>
        /// Height of Int32Box
        /// </summary>
        public int Height
        {
            set { _height = value; }
            get { return _height; }
        }
        /// <summary>
        /// Depth of Int32Box
        /// </summary>
        public int Depth
        {
            set { _depth = value; }
            get { return _depth; }
        }
        #endregion Miscellaneous

        //
        //------------------------------------------------------
        #endregion Public Methods

        #region Private Fields
        internal int _x;
        internal int _y;
        internal int _z;
        internal int _width;
        internal int _height;
        internal int _depth;
        #endregion Private Fields

        #region Object Overrides
        /// <summary>
        /// returns string representation of Int32Box
        /// </summary>
        /// <returns>string representation of Int32Box</returns>
        public override string ToString()
        {
            return ConvertToString(null, null);
        }

        /// <summary>
        /// ToString
        /// </summary>
        /// <returns>string representation of Int32Box</returns>
        public string ToString(IFormatProvider provider)
        {
            return ConvertToString(null, provider);
        }
        #endregion Object Overrides

        #region IFormattable
        /// <summary>
        /// ToString
        /// </summary>
        /// <param name="format"></param>
        /// <param name="provider"></param>
        /// <returns></returns>
        string IFormattable.ToString(string format, IFormatProvider provider)
        {
            return ConvertToString(format, provider);
        }

        internal string ConvertToString(string format, IFormatProvider provider)
        {
            if (IsEmpty)
            {
                // An empty box prints "Empty" instead of its coordinates.
                return "Empty";
            }

            // provider controls how the numbers are formatted.
            return String.Format(provider, "({0},{1},{2}) - ({3},{4},{5})", _x, _y, _z, _width, _height, _depth);
        }


        #endregion IFormattable
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="x">x-coordinate of upper left corner</param>
        /// <param name="y">y-coordinate of upper left corner</param>
        /// <param name="z">z-coordinate of upper left corner</param>
        /// <param name="width">box width</param>
        /// <param name="height">box height</param>
        /// <param name="depth">box depth</param>
        [DebuggerStepThrough]
        public Int32Box(int x, int y, int z, int width, int height, int depth)
        {

            // No validation: negative width, height or depth are stored as given.
            _x = x;
            _y = y;
            _z = z;
            _width = width;
            _height = height;
            _depth = depth;
        }

        /// <summary>
        /// Returns true if this Int32Box is empty, otherwise returns false.
        /// validity is defined to be the _x,_y,_z is 0 and _width,_height,_depth is 0.
        /// </summary>
        /// <returns>true if this Int32Box is empty, otherwise false.</returns>
        public bool IsEmpty
        {
            [DebuggerStepThrough]
            get
            {
                // A box with zero size but a nonzero position is not empty. Neither is a box with
                // zero width but nonzero height.
                if (_x == 0 && _y == 0 && _z == 0 && _width == 0 && _height == 0 && _depth == 0)
                {
                    return true;
                }
                return false;
            }
        }
    }
}
