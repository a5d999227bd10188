// Stand-in for the AIM image viewer GUI COM server (AimViewerGuiServer40, not here): the coclass interface.
namespace AimViewerGuiServer40
{
    public interface AimViewerGuiServer : IAimViewerGuiServer
    {
    }
}
