// Stand-in for the MTB API's on/off switch state (two spellings of each state in use).
namespace ZENLELIO.MTB.Api
{
    public enum MTBOnOff
    {
        Off = 0,
        On = 1,
    }
}
