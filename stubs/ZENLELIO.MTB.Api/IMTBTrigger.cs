// Stand-in for the MTB API's trigger part of a drive: the positions it steps through on trigger pulses, and the step of its step definition it stands at.
namespace ZENLELIO.MTB.Api
{
    public interface IMTBTrigger
    {
        double[] GetTriggerPositionList(string unit);

        bool ClearTriggerPositionList();

        int GetTriggerStepNumber();
    }
}
