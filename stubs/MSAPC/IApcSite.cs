// Stand-in for the message-loop site interface of the VBA host library (MSAPC, not here): the callbacks that a host's VBA runtime makes into its site.
namespace MSAPC
{
    public interface IApcSite
    {
        void ContinueIdle(ref int continueIdle);

        void DoIdle();

        void EnterModalState();

        void LeaveModalState();

        void LostActivation();

        void PushMessageLoop(AxMessageLoopReason vbaLoopReason, ref int aborted);

        void ShutDown();
    }
}
