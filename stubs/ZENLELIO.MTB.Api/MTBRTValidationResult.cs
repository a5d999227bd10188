// Stand-in for the MTB API's verdict on real-time laser-module settings: executable in real time, only without real time, ambiguous, or not at all.
namespace ZENLELIO.MTB.Api
{
    public enum MTBRTValidationResult
    {
        Ok,
        NonRealtimeExecutable,
        Ambiguous,
        NotExecutable,
    }
}
