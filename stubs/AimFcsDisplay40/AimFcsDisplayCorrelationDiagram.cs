// Stand-in for the coclass interface AimFcsDisplayCorrelationDiagram of the FCS display COM type library (AimFcsDisplay40, not here): the interface of AimFcsDisplayCorrelationDiagramClass.
namespace AimFcsDisplay40
{
    public interface AimFcsDisplayCorrelationDiagram : IAimFcsDisplayCorrelationDiagram
    {
    }
}
