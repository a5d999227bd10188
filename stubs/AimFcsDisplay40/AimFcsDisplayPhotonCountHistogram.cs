// Stand-in for the coclass interface AimFcsDisplayPhotonCountHistogram of the FCS display COM type library (AimFcsDisplay40, not here): the interface of AimFcsDisplayPhotonCountHistogramClass.
namespace AimFcsDisplay40
{
    public interface AimFcsDisplayPhotonCountHistogram : IAimFcsDisplayPhotonCountHistogram
    {
    }
}
