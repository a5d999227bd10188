// Stand-in for the MTB API's focus mapping modes: the focus follows a position map alone or on top of its continual move.
namespace ZENLELIO.MTB.Api
{
    public enum MTBFocusMappingMode
    {
        MTBMappingOnly,
        MTBMappingPlusContinualFocus
    }
}
