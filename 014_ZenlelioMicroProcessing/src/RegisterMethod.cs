/*
 * The registrations of a multi view registration; Rigid is the set of rigid RigidOptions flags it
 * fits.
 */
namespace Zenlelio.Micro.Processing
{
    public enum RegisterMethod
    {
        None = 0,
        Rigid = 0x3F,
        PreRegisterOnly = 0x20000,
    }
}
