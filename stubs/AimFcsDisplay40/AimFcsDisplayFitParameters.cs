// Stand-in for the coclass interface AimFcsDisplayFitParameters of the FCS display COM type library (AimFcsDisplay40, not here): the interface of AimFcsDisplayFitParametersClass.
namespace AimFcsDisplay40
{
    public interface AimFcsDisplayFitParameters : IAimFcsDisplayFitParameters, _IAimFcsDisplayFitParametersEvents_Event
    {
    }
}
