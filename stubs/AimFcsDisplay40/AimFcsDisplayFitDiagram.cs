// Stand-in for the coclass interface AimFcsDisplayFitDiagram of the FCS display COM type library (AimFcsDisplay40, not here): the interface of AimFcsDisplayFitDiagramClass.
namespace AimFcsDisplay40
{
    public interface AimFcsDisplayFitDiagram : IAimFcsDisplayFitDiagram
    {
    }
}
