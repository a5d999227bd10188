/*
 * Lists image correction modes, with None as zero and default.
 */
namespace Zenlelio.Micro.Scripting.Enumerations
{
    public enum ZenImageCorrectionModes
    {
        None,
        Background,
        Flicker,
        Decay,
    }
}
