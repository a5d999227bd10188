// Stand-in for the message-loop reason enumeration of the VBA host library (MSAPC, not here): why VBA pushes a message loop; the project names no member.
namespace MSAPC
{
    public enum AxMessageLoopReason
    {
    }
}
