// Stand-in for the coclass interface AimFcsDisplayCountrateDisplay of the FCS display COM type library (AimFcsDisplay40, not here): the interface of AimFcsDisplayCountrateDisplayClass.
namespace AimFcsDisplay40
{
    public interface AimFcsDisplayCountrateDisplay : IAimFcsDisplayCountrateDisplay
    {
    }
}
