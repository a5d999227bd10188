/*
 * What a service response with updated positioned regions (support points, positions) reports:
 * nothing in particular, the start of a run that determines their z positions, the progress of an
 * autofocus run over them, or focus map heights for the tiles setup.
 */
namespace Zenlelio.Micro.Acquisition
{
    public enum PositionedRegionsUpdateHint
    {
        NotSet,
        StartDetermineZPositions,
        AutoFocusProgress,
        FocusMap
    }
}
