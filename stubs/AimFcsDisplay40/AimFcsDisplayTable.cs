// Stand-in for the coclass interface AimFcsDisplayTable of the FCS display COM type library (AimFcsDisplay40, not here): the interface of AimFcsDisplayTableClass.
namespace AimFcsDisplay40
{
    public interface AimFcsDisplayTable : IAimFcsDisplayTable, _IAimFcsDisplayTableEvents_Event
    {
    }
}
