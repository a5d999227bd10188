/*
 * Chooses how closeness between images is measured: Euclidean distance or cross-correlation,
 * optionally limited to the region of interest.
 */
namespace Zenlelio.Micro.Acquisition.Processing
{
    public enum ProximityMeasureMode
    {
        Euclidian,
        CrossCorrelation,
        CrossCorrelationRoiOnly,
        EuclidianRoiOnly
    }
}
