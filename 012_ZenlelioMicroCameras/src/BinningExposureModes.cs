// Added (absent from the first commit): how a camera's exposure depends on its binning, as GetBinningExposureDependency reports it.
namespace Zenlelio.Micro.Cameras
{
    /// <summary>
    /// Dependency between binning and exposure time.
    /// </summary>
    public enum BinningExposureModes
    {
        /// <summary>
        /// The exposure does not depend on the binning.
        /// </summary>
        None = 0,
    }
}
