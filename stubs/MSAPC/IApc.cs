// Stand-in for the VBA host object interface of the VBA host library (MSAPC, not here): the site that runs the VBA message loop.
namespace MSAPC
{
    public interface IApc
    {
        IApcSite MessageLoopSite { get; set; }
    }
}
