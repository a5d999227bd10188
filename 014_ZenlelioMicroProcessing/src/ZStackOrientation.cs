/*
 * The orientation of a z stack relative to the objective.
 */
namespace Zenlelio.Micro.Processing
{
    public enum ZStackOrientation
    {
        Unknown,
        Automatic,
        StageNotMoved,
        StageOutLensIn,
        StageInLensOut,
        PrimarySightHDCS,
        TransmittedLightHDCS,
        Inverted,
        Minus,
    }
}
