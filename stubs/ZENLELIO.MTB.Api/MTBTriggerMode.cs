// Stand-in for the MTB API's trigger modes of a drive: what a hardware trigger pulse makes the drive do (or send).
namespace ZENLELIO.MTB.Api
{
    public enum MTBTriggerMode
    {
        Off,
        MTBNoneTrigger,
        MTBAdditionalContinualTrigger,
        MTBTriggerAndMoveToListPositions,
        MTBFocusStageOnly,
        StepDefinitionMode,
        MoveToListPosition
    }
}
