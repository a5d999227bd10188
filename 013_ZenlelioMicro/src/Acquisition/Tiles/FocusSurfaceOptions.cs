/*
 * How SampleHolder.CalculateTilePositions sets the Z of each tile position: the surface mode, and
 * whether the Z set in the tiles setup is used as it is.
 */
namespace Zenlelio.Micro.Acquisition
{
    public class FocusSurfaceOptions
    {
        public FocusSurfaceOptions()
        {
            SurfaceMode = FocusSurfaceMode.NoSurface;
        }

        public FocusSurfaceMode SurfaceMode { get; set; }

        public bool UseFixedZPosition { get; set; }

        /// <summary>
        /// When set with a global surface, a tile region with support points of its own takes the Z
        /// of its local surface instead.
        /// </summary>
        public bool PreferLocalOptions { get; set; }

        public override string ToString()
        {
            return string.Format("SurfaceMode = {0}, UseFixedZPosition = {1}", SurfaceMode, UseFixedZPosition);
        }
    }
}
