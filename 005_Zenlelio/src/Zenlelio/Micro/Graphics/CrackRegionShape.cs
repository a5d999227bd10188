using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Provides reading access to the raw from the native side.
    /// </summary>
    public interface ICrackRegion
    {
        /// <summary>
        /// Gets the first coordinate from the crack region
        /// </summary>
        Point StartPosition { get; }

        /// <summary>
        /// Gets the crack points from the crack region.
        /// </summary>
        /// <param name="p">Array of cracks</param>
        /// <param name="count">Number of cracks with respect to the array.</param>
        /// <returns>True on success.</returns>
        bool GetCracks(ref ushort[] p, ref int count);

        /// <summary>
        /// Locks the cracks.
        /// </summary>
        /// <param name="ptr">Pointer ptr on success.</param>
        /// <param name="size">Size of the unlocked number of cracks (not the lock count)</param>
        /// <param name="cracksCount"></param>
        /// <returns>True on success.</returns>
        bool LockData(ref IntPtr ptr, ref int size, ref int cracksCount);

        /// <summary>
        /// Unlocks the crack points.
        /// </summary>
        /// <param name="ptr">Pointer to the crack points.</param>
        /// <param name="size">Size of the unlocked number of points (not lock count)</param>
        /// <returns>True on success.</returns>
        bool UnlockData(IntPtr ptr, int size);
    }

    /// <summary>
    /// Access to the crackregion shape collection.
    /// </summary>
    public interface ICrackRegionShape : IShape
    {
        /// <summary>
        /// Returns true if the shape is a torus
        /// </summary>
        bool HasHoles { get; }

        /// <summary>
        /// Gets the collection of crackregions.
        /// </summary>
        IAccessElements<ICrackRegion> CrackRegions { get; }
    }

    /// <summary>
    /// A set of crackregion shapes.
    /// </summary>
    public interface ICrackRegionShapes : IFilledOutlineShapes, IShapes
    {
        /// <summary>
        /// Collection of crackregion shapes.
        /// </summary>
        IAccessElements<ICrackRegionShape> ShapeCollection { get; }
    }
}
