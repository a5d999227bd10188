// Stand-in for WindowCanChangeData of the AIM dynamics library (Zenlelio.Micro.AIM.Dynamics, not here): the data object of a dialog whose data the user may change; the project calls none of its members.
namespace Zenlelio.Micro.AIM.Dynamics
{
    public class WindowCanChangeData
    {
    }
}
