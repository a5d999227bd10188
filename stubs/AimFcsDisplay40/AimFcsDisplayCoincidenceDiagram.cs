// Stand-in for the coclass interface AimFcsDisplayCoincidenceDiagram of the FCS display COM type library (AimFcsDisplay40, not here): the interface of AimFcsDisplayCoincidenceDiagramClass.
namespace AimFcsDisplay40
{
    public interface AimFcsDisplayCoincidenceDiagram : IAimFcsDisplayCoincidenceDiagram
    {
    }
}
