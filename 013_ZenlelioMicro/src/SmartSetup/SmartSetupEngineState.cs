/*
 * States of the smart setup engine, from Uninitialized (0) through loading the rule book and each
 * proposal stage to Initialized (8); Broken is set to int.MaxValue, outside that run.
 */
namespace Zenlelio.Micro.SmartSetup
{
    public enum SmartSetupEngineState
    {
        Uninitialized,
        RulebookLoaded,
        GeneralProposalsMade,
        DeviceProposalsMade,
        NodeProposalsMade,
        PathProposalsMade,
        ChannelProposalsMade,
        TrackProposalsMade,
        Initialized,
        Broken = int.MaxValue,
    }
}
