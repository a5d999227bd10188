/*
 * Single or multi view observation.
 */
namespace Zenlelio.Micro.Processing
{
    public enum ObservationModes
    {
        SingleView,
        MultiView,
    }
}
