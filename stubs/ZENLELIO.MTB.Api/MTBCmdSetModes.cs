// Stand-in for the MTB API's ways of sending a command: wait until it is done, or return at once.
namespace ZENLELIO.MTB.Api
{
    public enum MTBCmdSetModes
    {
        Blocking,
        Async
    }
}
