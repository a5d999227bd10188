// Stand-in for the AIM image viewer GUI COM server (AimViewerGuiServer40, not here): the server object. It keeps the host's
// command distributor that it is handed; with no viewer documents of its own, nothing keeps the application from exiting.
using AIMUILib;

namespace AimViewerGuiServer40
{
    public class AimViewerGuiServerClass : AimViewerGuiServer
    {
        public IAimCommandDistributor ServiceDistributor { get; set; }

        public bool CanExitApplication()
        {
            return true;
        }
    }
}
