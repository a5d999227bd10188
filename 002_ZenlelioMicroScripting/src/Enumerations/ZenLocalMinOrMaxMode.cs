/*
 * Picks minimum or maximum; Minimum is zero and default.
 */
namespace Zenlelio.Micro.Scripting.Enumerations
{
    public enum ZenLocalMinOrMaxMode
    {
        Minimum,
        Maximum
    }
}
