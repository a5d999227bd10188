// Stand-in for the coclass interface AimFcsDisplayPulseDistanceHistogram of the FCS display COM type library (AimFcsDisplay40, not here): the interface of AimFcsDisplayPulseDistanceHistogramClass.
namespace AimFcsDisplay40
{
    public interface AimFcsDisplayPulseDistanceHistogram : IAimFcsDisplayPulseDistanceHistogram
    {
    }
}
