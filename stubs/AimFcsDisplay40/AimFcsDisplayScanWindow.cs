// Stand-in for the coclass interface AimFcsDisplayScanWindow of the FCS display COM type library (AimFcsDisplay40, not here): the interface of AimFcsDisplayScanWindowClass.
namespace AimFcsDisplay40
{
    public interface AimFcsDisplayScanWindow : IAimFcsDisplayScanWindow
    {
    }
}
