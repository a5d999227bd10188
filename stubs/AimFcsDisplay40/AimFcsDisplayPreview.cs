// Stand-in for the coclass interface AimFcsDisplayPreview of the FCS display COM type library (AimFcsDisplay40, not here): the interface of AimFcsDisplayPreviewClass.
namespace AimFcsDisplay40
{
    public interface AimFcsDisplayPreview : IAimFcsDisplayPreview
    {
    }
}
