/*
 * Treats two focus points as equal when they lie in the same cell of a rectangular grid laid over
 * the XY plane; Z plays no part. Equals and GetHashCode both come from the same integer cell
 * indices, so a HashSet built with this comparer keeps only the first point it is given per cell.
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Acquisition;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Zenlelio.Micro.Acquisition
{
    /// <summary>
    /// An equality comparer for focus points <see cref="Point3D"/>. The equality of <see cref="Point3D"/> instances 
    /// is determined by the grid cell they are contained in - when placing the given <see cref="GridCellSize"/>  on the 
    /// given <see cref="GridOrigin"/>.
    /// </summary>
    public class TilePositionComparer : EqualityComparer<Point3D>
    {
        #region Constructor
        /// <summary>
        /// Instanciates a new <see cref="TilePositionComparer"/> for the specified grid cell size and grid origin.
        /// </summary>
        /// <param name="gridCellSize">The grid cell size.</param>
        /// <param name="gridOrigin">The grid origin.</param>
       public TilePositionComparer(Size gridCellSize, Point3D gridOrigin)
        {
            // Only zero is rejected here. A zero size would make the division in GridX or GridY
            // infinite or NaN, and the checked cast would then throw.
            if (gridCellSize.Width == 0 || gridCellSize.Height == 0)
            {
                throw new ArgumentException("Width and Height of the grid cell must be positive.", "gridCellSize");
            }
                
            GridCellSize = gridCellSize;
            GridOrigin = gridOrigin;
        }
        #endregion

        #region Properties and public methods
        /// <summary>
        /// Gets the size of the grid cell. Focus points which are within one grid cell are considered to be equal.
        /// </summary>
        /// <value>
        /// The size of the grid cell.
        /// </value>
        public Size GridCellSize { get; private set; }
        /// <summary>
        /// Gets the grid origin. The grid origin marks the first grid cell. Focus points which are within one grid cell are considered to be equal.
        /// </summary>
        /// <value>
        /// The grid origin.
        /// </value>
        public Point3D GridOrigin { get; private set; }
        #endregion

        #region Protected methods
        /// <summary>
        /// Determines whether the specified focus points are placed in the same grid cell.
        /// </summary>
        /// <param name="x">The first focus point.</param>
        /// <param name="y">The second focus point.</param>
        /// <returns>
        /// 	<c>true</c> if both focus points are in the same grid cell; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(Point3D x, Point3D y)
        {
            // Z is not compared, so points at different heights in one cell are equal.
            return GridX(x) == GridX(y) && GridY(x) == GridY(y);
        }

        /// <summary>
        /// Gets the hash code of the focus point based on the grid cell it is in.
        /// </summary>
        /// <param name="obj">The focus point object.</param>
        /// <returns>A hash code for the grid cell of the focus point.</returns>
        public override int GetHashCode(Point3D obj)
        {
            // Points in the same cell have the same indices and therefore the same hash, as the
            // equality contract requires.
            int hash = 17;
            hash = hash * 37 + GridX(obj);
            hash = hash * 37 + GridY(obj);
            return hash;
        }
        #endregion

        #region Helper methods
        private int GridX(Point3D pt)
        {
            // The offset in cells plus 0.5, rounded up, so cell 1 is centered on the origin.
            // Example with width 10 and origin 0: X=-4.9 gives ceil(0.01)=1, X=5 gives ceil(1.0)=1
            // and X=5.1 gives ceil(1.01)=2, so cell 1 spans (-5, 5]. The checked cast throws
            // OverflowException when the index leaves the int range.
            return checked((int)Math.Ceiling((pt.X - GridOrigin.X) / GridCellSize.Width + 0.5));
        }

        private int GridY(Point3D pt)
        {
            // Same computation as GridX, using Y and the cell height.
            return checked((int)Math.Ceiling((pt.Y - GridOrigin.Y) / GridCellSize.Height + 0.5));
        }
        #endregion
    }
}
