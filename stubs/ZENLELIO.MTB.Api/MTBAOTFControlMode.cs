// Stand-in for the MTB API's AOTF control modes: driven by the software (Normal) or by the modulation inputs.
namespace ZENLELIO.MTB.Api
{
    public enum MTBAOTFControlMode
    {
        Normal,
        External,
    }
}
