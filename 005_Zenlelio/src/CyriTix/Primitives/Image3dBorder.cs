using System;
using System.Windows;

namespace CyriTix.Primitives
{
    /// <summary>
    /// Describes 3d data's border in six integer numbers and border mode ( one of enum values "BorderMode" ).
    /// </summary>
    public struct Image3dBorder
    {
        // Structure member SHOULD NOT be READ-ONLY

        /// <summary>
        /// left border width
        /// </summary>
        public int left;
        /// <summary>
        /// top border width
        /// </summary>
        public int top;
        /// <summary>
        /// front border width
        /// </summary>
        public int front;
        /// <summary>
        /// right border width
        /// </summary>
        public int right;
        /// <summary>
        /// bottom border width
        /// </summary>
        public int bottom;
        /// <summary>
        /// back border width
        /// </summary>
        public int back;
        /// <summary>
        /// border mode
        /// </summary>
        public int mode;
        /// <summary>
        /// related data for custom mode
        /// </summary>
        public object relatedData;

        /// <summary>
        /// Holds six widths and a mode stored as an int. relatedData is only carried along.
        /// useAsMargin is passed on by BorderSlice but is left out of equality and the hash code.
        /// </summary>
        private bool useAsMargin;

        /// <summary>
        /// Default value: all widths are zero and the mode is zero cast to BorderMode. The struct
        /// is returned by value, so changing the result of Empty never changes this instance.
        /// </summary>
        private static readonly Image3dBorder s_empty = new Image3dBorder();

        /// <summary>
        /// An empty Image3dBorder.
        /// </summary>
        public static Image3dBorder Empty
        {
            get { return s_empty; }
        }

        /// <summary>
        /// Returns a string representation of this object
        /// </summary>
        /// <returns>String representation of this object</returns>
        public override string ToString()
        {
            return string.Format("{0},{1},{2},{3},{4},{5} - {6}", Left, Top, Front, Right, Bottom, Back, Mode);
        }

        /// <summary>
        /// Create a uniform border with each width of "left","right","top","bottom","front","back" is same
        /// </summary>
        /// <param name="uniformLength">Uniformly width</param>
        public Image3dBorder(int uniformLength)
        {
            // Mode defaults to Zero (constant black) here and in the six-width constructor that takes no
            // mode.
            left = top = front = right = bottom = back = uniformLength;
            mode = (int)BorderMode.Zero;
            // A struct constructor must assign every field before it returns, so each constructor
            // sets relatedData and useAsMargin even though they hold default values.
            relatedData = null;
            useAsMargin = false;
        }
        /// <summary>
        /// Create a uniform border with each width and tyep of border mode
        /// </summary>
        /// <param name="uniformLength">Uniformly width</param>
        /// <param name="mode">Specifies border mode at outside of images.</param>
        public Image3dBorder(int uniformLength, BorderMode mode)
        {
            left = top = front = right = bottom = back = uniformLength;
            this.mode = (int)mode;
            relatedData = null;
            useAsMargin = false;
        }
        /// <summary>
        ///  Create a non-uniform border
        /// </summary>
        /// <param name="left">Width of left border</param>
        /// <param name="top">Width of top border</param>
        /// <param name="front">Width of front border</param>
        /// <param name="right">Width of right border</param>
        /// <param name="bottom">Width of bottom border</param>
        /// <param name="back">Width of back border</param>
        public Image3dBorder(int left, int top, int front, int right, int bottom, int back)
        {
            this.left = left;
            this.top = top;
            this.front = front;
            this.right = right;
            this.bottom = bottom;
            this.back = back;
            this.mode = (int)BorderMode.Zero;
            this.relatedData = null;
            this.useAsMargin = false;
        }
        /// <summary>
        /// Create a non-uniform border
        /// </summary>
        /// <param name="left">Width of left border</param>
        /// <param name="top">Width of top border</param>
        /// <param name="front">Width of front border</param>
        /// <param name="right">Width of right border</param>
        /// <param name="bottom">Width of bottom border</param>
        /// <param name="back">Width of back border</param>
        /// <param name="mode">Specifies border mode at outside of images.</param>
        public Image3dBorder(int left, int top, int front, int right, int bottom, int back, BorderMode mode)
        {
            this.left = left;
            this.top = top;
            this.front = front;
            this.right = right;
            this.bottom = bottom;
            this.back = back;
            this.mode = (int)mode;
            this.relatedData = null;
            this.useAsMargin = false;
        }

        /// <summary>
        /// Convert to image2dBorder for using border of only z's slice
        /// </summary>
        public Image2dBorder BorderSlice
        {
            get
            {
                // Front and back widths are dropped. The 2d constructor receives left, top, right,
                // bottom in that order, which differs from the 3d order left, top, front.
                return new Image2dBorder(left, top, right, bottom, this.Mode, this.relatedData, useAsMargin);
            }
        }
        /// <summary>
        /// width of left border
        /// </summary>
        public int Left
        {
            get { return left; }
            set { left = value; }
        }
        /// <summary>
        /// width of top border
        /// </summary>
        public int Top
        {
            get { return top; }
            set { top = value; }
        }
        /// <summary>
        /// width of front border
        /// </summary>
        public int Front
        {
            get { return front; }
            set { front = value; }
        }
        /// <summary>
        /// width of right border
        /// </summary>
        public int Right
        {
            get { return right; }
            set { right = value; }
        }
        /// <summary>
        /// width of bottom border
        /// </summary>
        public int Bottom
        {
            get { return bottom; }
            set { bottom = value; }
        }
        /// <summary>
        /// width of back border
        /// </summary>
        public int Back
        {
            get { return back; }
            set { back = value; }
        }
        /// <summary>
        /// sum of right and left
        /// </summary>
        public int TotalWidth
        {
            // Example: left 2 and right 3 give 5 extra columns beyond the image width.
            get { return left + right; }
        }
        /// <summary>
        /// sum of top and bottom
        /// </summary>
        public int TotalHeight
        {
            get { return top + bottom; }
        }
        /// <summary>
        /// sum of front and back
        /// </summary>
        public int TotalDepth
        {
            get { return front + back; }
        }
        /// <summary>
        /// specifies border mode
        /// </summary>
        public BorderMode Mode
        {
            set { mode = (int)value; }
            // The int is cast without a range check, so a number written to the public mode field
            // comes back as that number even if BorderMode does not define it.
            get { return (BorderMode)mode; }
        }
        /// <summary>
        /// related data for custom mode
        /// </summary>
        public object RelatedData
        {
            set { relatedData = value; }
            get { return relatedData; }
        }
        /// <summary>
        /// dose this border is margin or not.
        /// </summary>
        public bool UseAsMargin
        {
            set { useAsMargin = value; }
            get { return useAsMargin; }
        }

        /// <summary>
        /// Hashcode
        /// </summary>
        /// <returns>Hashcode</returns>
        public override int GetHashCode()
        {
            // Only the six widths are mixed, so borders that are equal under == always share a
            // hash code. XOR of equal values cancels in pairs: every uniform border, for example
            // all widths 3, hashes to 0.
            return left.GetHashCode() ^
                    top.GetHashCode() ^
                    right.GetHashCode() ^
                    bottom.GetHashCode() ^
                    front.GetHashCode() ^
                    back.GetHashCode()
                    ;

        }

        /// <summary>
        /// Indicates whether this instance and a specific object are equal.
        /// </summary>
        /// <param name="obj"><see cref "Object">Object</see> to make the comparison with.</param>
        /// <returns>true if the current instance is equal to the specified object</returns>
        public override bool Equals(object obj)
        {
            // Only a boxed Image3dBorder can match; null or any other type gives false.
            if (obj is Image3dBorder)
            {
                Image3dBorder temp = (Image3dBorder)obj;
                return this == temp;
            }
            return false;
        }

        /// <summary>
        /// Indicates whether the current Image3dBorder is equal to another Image3dBorder.
        /// </summary>
        /// <param name="border">Image3dBorder to compare for equality.</param>
        /// <returns>true if the current Image3dBorder is equal to the parameter Image3dBorder; false otherwise.</returns>
        public bool Equals(Image3dBorder border)
        {
            return this == border;
        }

        /// <summary>
        /// Compares two Image3dBorder instances for exact equality.
        /// Unlike object doesn't equal function,
        /// this will not cause garbage generation ( boxing / unboxing ).
        /// </summary>
        /// <param name="t1">The first Image3dBorder to compare.</param>
        /// <param name="t2">The second Image3dBorder to compare.</param>
        /// <returns>true if the Image3dBorders are exactly equal ( each element ); false otherwise.</returns>
        public static bool operator ==(Image3dBorder t1, Image3dBorder t2)
        {
            // Compares the six widths and the mode. relatedData and useAsMargin are ignored, so
            // two borders that differ only in those compare equal.
            if (
                  t1.left == t2.left &&
                  t1.top == t2.top &&
                  t1.front == t2.front &&
                  t1.bottom == t2.bottom &&
                  t1.right == t2.right &&
                  t1.back == t2.back &&
                  t1.mode == t2.mode
                )
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// check this once is entirely in the other one
        /// </summary>
        /// <param name="border"></param>
        /// <returns></returns>
        public bool IsInside(Image3dBorder border)
        {
            // True when this border is at least as wide as the argument on every side, for example
            // all widths 2 against all widths 1. Equal borders count as inside, and mode is not
            // compared.
            if (left >= border.left &&
                top >= border.top &&
                front >= border.front &&
                bottom >= border.bottom &&
                right >= border.right &&
                back >= border.back
                )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Compares two Image3dBorders for inexact equality.  Unlike object doesn't equal function, this will not cause garbage generation ( boxing / unboxing ).
        /// </summary>
        /// <param name="t1">The first Image3dBorder to compare.</param>
        /// <param name="t2">The second Image3dBorder to compare.</param>
        /// <returns>true if the Image3dBorders are inexactly equal</returns>
        public static bool operator !=(Image3dBorder t1, Image3dBorder t2)
        {
            return !(t1 == t2);
        }

        /// <summary>
        /// check this is uniform or not.
        /// </summary>
        public bool IsUniform
        {
            get
            {
                // The chain of equalities ties all six widths to left.
                return (left == right && bottom == top && top == left && front == back && front == left);
            }
        }
        /// <summary>
        /// check this empty or not.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                // Mode is ignored, so a border with zero widths is empty whatever its mode.
                return (left == 0 && top == 0 && front == 0 && right == 0 && bottom == 0 && back == 0);
            }
        }
        /// <summary>
        /// it's border is inflated.
        /// </summary>
        /// <param name="deltaBorder"></param>
        public void Inflate(Image3dBorder deltaBorder)
        {
            // Mutates this value in place. Calling it on a copy, such as a struct returned from a
            // property, leaves the source unchanged. Mode and related data are kept.
            left += deltaBorder.Left;
            top += deltaBorder.Top;
            front += deltaBorder.Front;
            right += deltaBorder.Right;
            bottom += deltaBorder.Bottom;
            back += deltaBorder.Back;
        }
        /// <summary>
        /// it's border is deflated.
        /// </summary>
        /// <param name="deltaBorder"></param>
        public void Deflate(Image3dBorder deltaBorder)
        {
            // Nothing is clamped: deflating by more than the current width leaves a negative
            // width, for example 2 minus 3 gives -1.
            left -= deltaBorder.Left;
            top -= deltaBorder.Top;
            front -= deltaBorder.Front;
            right -= deltaBorder.Right;
            bottom -= deltaBorder.Bottom;
            back -= deltaBorder.Back;
        }
    }
}
