/*
 * Runs the set-changer-element action on a proposal that has no tracks and checks that nothing is
 * recorded for the reflector among the proposal's before-parameters.
 */
using System.Collections.Generic;
using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.LM;
using Zenlelio.Micro.SmartSetup;

namespace Tests.Acquisition
{
    /// <summary>
    /// The actions that the smart setup's rules run on an experiment proposal.
    /// </summary>
    public class ExperimentProposalActionsTests
    {
        [Fact]
        public void SettingAChangerThatNoTrackUsesLeavesTheProposalUnchanged()
        {
            var proposal = new ExperimentProposal(IlluminationType.Reflected, new List<TrackProposal>(), new List<ChannelContrastObject>());
            // Component Reflector, element FS 38; the empty track list means no track uses that
            // changer.
            var action = new ExperimentProposalActions().Create(ExperimentProposalActions.SetChangerElementWithNameAction,
                new RuleVariable("ComponentId", "Reflector"), new RuleVariable("UniqueName", "FS 38"));

            action.Execute(proposal, false);

            // Find gives null: no Reflector entry was added.
            Assert.Null(proposal.BeforeParameters.Find("Reflector"));
        }
    }
}
