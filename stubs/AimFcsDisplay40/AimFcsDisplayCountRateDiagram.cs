// Stand-in for the coclass interface AimFcsDisplayCountRateDiagram of the FCS display COM type library (AimFcsDisplay40, not here): the interface of AimFcsDisplayCountRateDiagramClass.
namespace AimFcsDisplay40
{
    public interface AimFcsDisplayCountRateDiagram : IAimFcsDisplayCountRateDiagram
    {
    }
}
