// Stand-in for the component manager interface of the VBA host library (MSAPC, not here): asks VBA whether its message loop goes on.
namespace MSAPC
{
    public interface IApcCompManager
    {
        int ContinueMessageLoop(int reserved);
    }
}
