using System;
using System.Windows;
using System.Diagnostics.CodeAnalysis;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Primitive for raw polygon points.
    /// </summary>
    public interface IPolygonPoints
    {
        /// <summary>
        /// Gets the points (raw).
        /// </summary>
        /// <param name="p">Points pointer.</param>
        /// <param name="count">Count the number of points.</param>
        /// <returns>True on success, false if failed.</returns>
        bool GetPoints(ref Point[] p, ref int count);

        /// <summary>
        /// Locks the data.
        /// </summary>
        /// <param name="ptr">Return a pointer to the locked data.</param>
        /// <param name="size">Size of the locked data.</param>
        /// <returns>True on success, false if failed.</returns>
        bool LockData(ref IntPtr ptr, ref int size);

        /// <summary>
        /// Unlocks the primitve.
        /// </summary>
        /// <param name="ptr">Pointer to the data.</param>
        /// <param name="size">Size of the data.</param>
        /// <returns>True on success, false if failed.</returns>
        bool UnlockData(IntPtr ptr, int size);
    }
}
