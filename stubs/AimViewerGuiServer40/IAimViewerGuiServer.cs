// Stand-in for the AIM image viewer GUI COM server (AimViewerGuiServer40, not here): its interface.
using AIMUILib;

namespace AimViewerGuiServer40
{
    public interface IAimViewerGuiServer
    {
        IAimCommandDistributor ServiceDistributor { get; set; }
        bool CanExitApplication();
    }
}
