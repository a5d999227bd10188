/*
 * The corrections applied to structured illumination raw data: none, global or local intensity,
 * phase, or both.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    public enum SimCorrectionMode
    {
        None,
        Applied,
        Fast,
        GlobalIntensity,
        LocalIntensity,
        GlobalPhase,
        GlobalPhaseAndIntensity,
        GlobalPhaseAndLocalIntensity,
    }
}
