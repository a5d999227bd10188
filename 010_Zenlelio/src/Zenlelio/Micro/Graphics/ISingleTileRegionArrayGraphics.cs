using Zenlelio.Micro.Acquisition;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// A graphic that draws a single tile region array: the outline inside which its positions are
    /// laid out; the user's edits of the graphic move and size the array.
    /// </summary>
    public interface ISingleTileRegionArrayGraphics
    {
        /// <summary>The array drawn (null until <see cref="Initialize"/>).</summary>
        SingleTileRegionArray Array { get; }

        /// <summary>How the positions of a newly drawn array are laid out (set before <see cref="Initialize"/>).</summary>
        SingleTileRegionArrayCreationInfo CreationInfo { get; set; }

        /// <summary>Binds the graphic to <paramref name="array"/>.</summary>
        void Initialize(SingleTileRegionArray array);

        /// <summary>Stops following the array (the array stays readable).</summary>
        void Uninitialize();
    }
}
