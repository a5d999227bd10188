namespace Zenlelio.Micro
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.Runtime;

    /// <summary>
    /// Stores the location of a point.
    /// </summary>
    [Serializable, DebuggerDisplay("(R:{row}/C:{Column})")]
    public struct RowCol : IComparable<RowCol>
    {
        /// <summary>
        /// Empty equals (0, 0), the default of the struct, so a real cell at row 0, column 0 also
        /// reports IsEmpty.
        /// </summary>
        public static readonly RowCol Empty = new RowCol();
        private readonly int row;
        private readonly int column;

        /// <summary>
        /// Initializes a new instance of the <see cref="RowCol"/> struct.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="column">The column.</param>
        public RowCol(int row, int column)
        {
            this.row = row;
            this.column = column;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is empty.
        /// </summary>
        public bool IsEmpty
        {
            get { return (row == 0) && (column == 0); }
        }

        /// <summary>
        /// Gets the row.
        /// </summary>
        public int Row
        {
            get { return row; }
        }

        /// <summary>
        /// Gets the column.
        /// </summary>
        public int Column
        {
            get { return column; }
        }

        /// <summary>
        /// Converts the specified <see cref="RowCol"/> to a
        /// <see cref="T:System.Drawing.Size"/>.
        /// </summary>
        /// <param name="p">The <see cref="RowCol"/> to convert.</param>
        /// <returns>
        /// The <see cref="T:System.Drawing.Size"/> this method converts to.
        /// </returns>
        public static explicit operator System.Drawing.Size(RowCol p)
        {
            // Row maps to Width and Column to Height.
            return new System.Drawing.Size(p.Row, p.Column);
        }

        /// <summary>
        /// Converts the specified <see cref="RowCol"/> to a
        /// <see cref="T:System.Drawing.Point"/>.
        /// </summary>
        /// <param name="p">The <see cref="RowCol"/> to convert.</param>
        /// <returns>
        /// The <see cref="T:System.Drawing.Point"/> this method converts to.
        /// </returns>
        public static explicit operator System.Drawing.Point(RowCol p)
        {
            // Row maps to X and Column to Y, so rows run horizontally in the Point.
            return new System.Drawing.Point(p.Row, p.Column);
        }

        /// <summary>
        /// Translates a <see cref="RowCol"/> by a given <see cref="RowCol"/>.
        /// </summary>
        /// <param name="pt">The <see cref="RowCol"/> to translate.</param>
        /// <param name="sz">
        /// A <see cref="RowCol"/> that specifies the pair of numbers to add to
        /// the coordinates of <paramref name="pt"/>.
        /// </param>
        /// <returns>
        /// The translated <see cref="RowCol"/>.
        /// </returns>
        public static RowCol operator +(RowCol pt, RowCol sz)
        {
            return Add(pt, sz);
        }

        /// <summary>
        /// Translates a <see cref="RowCol"/> by the negative of a given
        /// <see cref="RowCol"/>.
        /// </summary>
        /// <param name="pt">The <see cref="RowCol"/> to translate.</param>
        /// <param name="sz">
        /// A <see cref="RowCol"/> that specifies the pair of numbers to subtract
        /// from the coordinates of <paramref name="pt"/>.
        /// </param>
        /// <returns>
        /// The translated <see cref="RowCol"/>.
        /// </returns>
        public static RowCol operator -(RowCol pt, RowCol sz)
        {
            return Subtract(pt, sz);
        }

        /// <summary>
        /// Tests whether two specified <see cref="RowCol"/> structures have equal
        /// coordinates.
        /// </summary>
        /// <param name="left">The <see cref="RowCol"/> that is to the left of the
        /// equality operator.</param>
        /// <param name="right">The <see cref="RowCol"/> that is to the right of the
        /// equality operator.</param>
        /// <returns>
        /// This operator returns true if the two <see cref="RowCol"/> structures
        /// have equal X and Y coordinates.
        /// </returns>
        public static bool operator ==(RowCol left, RowCol right)
        {
            return ((left.row == right.row) && (left.column == right.column));
        }

        /// <summary>
        /// Tests whether two <see cref="RowCol"/> structures differ in their X and
        /// Y coordinates.
        /// </summary>
        /// <param name="left">The <see cref="RowCol"/> that is to the left of the
        /// inequality operator.</param>
        /// <param name="right">The <see cref="RowCol"/> that is to the right of the
        /// inequality operator.</param>
        /// <returns>
        /// This operator returns true if any of the X or Y coordinates of the two
        /// <see cref="T:System.Drawing.Point"/> structures are unequal; otherwise
        /// false.
        /// </returns>
        [TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
        public static bool operator !=(RowCol left, RowCol right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Translates a <see cref="RowCol"/> by a given <see cref="RowCol"/>.
        /// </summary>
        /// <param name="sum1">The first <see cref="RowCol"/> to translate.</param>
        /// <param name="sum2">The second <see cref="RowCol"/> to translate.</param>
        /// <returns>
        /// The translated <see cref="RowCol"/>.
        /// </returns>
        public static RowCol Add(RowCol sum1, RowCol sum2)
        {
            // The additions are unchecked, so large values wrap around instead of throwing.
            return new RowCol(sum1.row + sum2.row, sum1.column + sum2.column);
        }

        /// <summary>
        /// Translates a <see cref="RowCol"/> by the negative of a given
        /// <see cref="RowCol"/>.
        /// </summary>
        /// <param name="one">The <see cref="RowCol"/> to translate, or minuend.</param>
        /// <param name="oth">
        /// The subtrahend <see cref="RowCol"/> to subtract from <paramref name="one"/>.
        /// </param>
        /// <returns>
        /// The translated <see cref="RowCol"/>.
        /// </returns>
        public static RowCol Subtract(RowCol one, RowCol oth)
        {
            return new RowCol(one.row - oth.row, one.column - oth.column);
        }

        /// <summary>
        /// Specifies whether this <see cref="RowCol" /> contains the same
        /// coordinates as the specified <paramref name="obj" />.
        /// </summary>
        /// <param name="obj">The object to test.</param>
        /// <returns>
        /// This method returns true if <paramref name="obj"/> is a
        /// <see cref="RowCol"/> and has the same coordinates as this
        /// <see cref="RowCol"/>.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (!(obj is RowCol))
            {
                return false;
            }
            RowCol comp = (RowCol)obj;
            return (comp.Row == Row) && (comp.Column == Column);
        }

        /// <summary>
        /// Returns the hash code of this <see cref="RowCol" />.
        /// </summary>
        /// <returns>An integer that represents the hash value of this
        /// <see cref="RowCol" />.</returns>
        public override int GetHashCode()
        {
            // XOR makes (1, 2) and (2, 1), and every (n, n), hash alike; equality is still exact.
            return row ^ column;
        }

        /// <summary>
        /// Translates this <see cref="RowCol" />.
        /// </summary>
        /// <param name="drow">The amount to offset the row.</param>
        /// <param name="dcol">The amount to offset the column.</param>
        [TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
        public RowCol Offset(int drow, int dcol)
        {
            return this + new RowCol(drow, dcol);
        }

        /// <summary>
        /// Converts the <see cref="RowCol" /> to a human readable string.
        /// </summary>
        /// <returns>A string that represents this <see cref="RowCol" />.</returns>
        public override string ToString()
        {
            // The current culture formats the numbers, so the text can differ between machines.
            return "{Row=" + Row.ToString(CultureInfo.CurrentCulture) + ",Column=" + Column.ToString(CultureInfo.CurrentCulture) + "}";
        }

        #region IComparable<RowCol> Members

        /// <summary>
        /// Implementation of IComparable.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public int CompareTo(RowCol other)
        {
            // Ordering is by row first, then by column: (1, 9) sorts before (2, 0).
            int num = Row.CompareTo(other.Row);

            if (num != 0) return num;
            return Column.CompareTo(other.Column);
        }

        #endregion
    }
}
