/*
 * Lists lamp modes, with Undefined as zero and default.
 */
namespace Zenlelio.Micro.Scripting.Enumerations
{
    public enum ZenLampMode
    {
        Undefined = 0,
        Manual = 1,
        Set3200K = 2,
        Standby = 3,
    }
}
