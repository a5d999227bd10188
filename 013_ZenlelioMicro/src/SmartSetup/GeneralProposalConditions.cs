/*
 * Registers named rule conditions that a rule can test against a GeneralProposal, each a predicate
 * stored in Items under its constant name with a description and its single variable. One
 * condition asks the proposal whether a component exists. The three mount-point conditions ignore
 * the proposal and answer from flags on the shared LampHelper.Instance, mapping a MountPoint text
 * to one of those flags. Each mount-point condition returns false for a MountPoint it does not
 * recognise.
 */
using System;
using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.SmartSetup
{
    public class GeneralProposalConditions : RuleConditionCollection<GeneralProposal>
    {
        public const string HasComponentIdCondition = "GC-HasComponentId";
        public const string HXPCANMountPointCondition = "GC-HXPCANMountPoint";
        public const string AOTF1MountPointCondition = "GC-AOTF1MountPoint";
        public const string AOTF2MountPointCondition = "GC-AOTF2MountPoint";

        public GeneralProposalConditions()
        {
            this.CreateItems();
        }

        private void CreateItems()
        {
            this.Items[GeneralProposalConditions.HasComponentIdCondition] = new RuleCondition<GeneralProposal>(GeneralProposalConditions.HasComponentIdCondition, "The microscope has a component with the specified [ComponentId]",
                (RuleCondition<GeneralProposal> condition, GeneralProposal proposal) =>
                {
                    string componentId = condition.GetValue("ComponentId");
                    // The answer comes entirely from HasDevice; no check on the id's text is made
                    // here.
                    return proposal.HasDevice(componentId);
                },
                new RuleVariable("ComponentId", string.Empty));

            this.Items[GeneralProposalConditions.HXPCANMountPointCondition] = new RuleCondition<GeneralProposal>(GeneralProposalConditions.HXPCANMountPointCondition, "The HXP CAN is mounted on the specified [MountPoint].",
                (RuleCondition<GeneralProposal> condition, GeneralProposal proposal) =>
                {
                    string mountPoint = condition.GetValue("MountPoint");
                    // The switch compares the text exactly and case-sensitively, so 'lampport' or
                    // the empty default falls through to false.
                    switch (mountPoint)
                    {
                        case "LampPort":
                            // LampPort has no flag of its own: it is true only when the shutter is
                            // neither after the Colibri nor after the VivaTome. With both flags
                            // false, 'LampPort' yields true while 'Colibri' and 'VivaTome' yield
                            // false.
                            return LampHelper.Instance.IsHXP120ShutterAfterColibri == false && LampHelper.Instance.IsHXP120ShutterAfterVivaTome == false;
                        case "Colibri":
                            return LampHelper.Instance.IsHXP120ShutterAfterColibri == true;
                        case "VivaTome":
                            return LampHelper.Instance.IsHXP120ShutterAfterVivaTome == true;
                    }
                    return false;
                },
                new RuleVariable("MountPoint", string.Empty));

            this.Items[GeneralProposalConditions.AOTF1MountPointCondition] = new RuleCondition<GeneralProposal>(GeneralProposalConditions.AOTF1MountPointCondition, "The AOTF1 is mounted on the specified [MountPoint].",
                (RuleCondition<GeneralProposal> condition, GeneralProposal proposal) =>
                {
                    string mountPoint = condition.GetValue("MountPoint");
                    // AOTF1 and AOTF2 use the same three mount-point names but read separate
                    // flags, so one AOTF's placement never changes the other's answer; unlike
                    // LampPort, there is no 'none of these' case.
                    switch (mountPoint)
                    {
                        case "FRAPSlider":
                            return LampHelper.Instance.IsAOTF1AfterFRAPSlider == true;
                        case "TIRFSlider":
                            return LampHelper.Instance.IsAOTF1AfterTIRFSlider == true;
                        case "YokogawaCSU":
                            return LampHelper.Instance.IsAOTF1AfterYokogawaCSU == true;
                    }
                    return false;
                },
                new RuleVariable("MountPoint", string.Empty));

            this.Items[GeneralProposalConditions.AOTF2MountPointCondition] = new RuleCondition<GeneralProposal>(GeneralProposalConditions.AOTF2MountPointCondition, "The AOTF2 is mounted on the specified [MountPoint].",
                (RuleCondition<GeneralProposal> condition, GeneralProposal proposal) =>
                {
                    string mountPoint = condition.GetValue("MountPoint");
                    switch (mountPoint)
                    {
                        case "FRAPSlider":
                            return LampHelper.Instance.IsAOTF2AfterFRAPSlider == true;
                        case "TIRFSlider":
                            return LampHelper.Instance.IsAOTF2AfterTIRFSlider == true;
                        case "YokogawaCSU":
                            return LampHelper.Instance.IsAOTF2AfterYokogawaCSU == true;
                    }
                    return false;
                },
                new RuleVariable("MountPoint", string.Empty));
        }
    }
}
