/*
 * Registers a fixed set of named rule actions that edit a GeneralProposal. Each one is a delegate
 * stored in Items under its constant name, together with a description and the variables it reads.
 * To run an action, its delegate is called with the RuleAction itself, from which it reads
 * variable values through GetValue, and with the proposal to change. Most actions become calls to
 * AddBeforeParameter or AddAfterParameter with a component id and a fixed parameter name and
 * value, so each before/after pair differs only in which list receives the parameter. All
 * registration happens once, in the constructor.
 */
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.SmartSetup
{
    /// <summary>
    /// Items is not declared here but inherited from RuleActionCollection&lt;GeneralProposal&gt;;
    /// this class only fills it with entries.
    /// </summary>
    public class GeneralProposalActions : RuleActionCollection<GeneralProposal>
    {
        /// <summary>
        /// Each constant serves both as the key in Items and as the name handed to the RuleAction,
        /// so the string a rule looks an action up by matches the name the action carries.
        /// </summary>
        public const string RejectAction = "GA-Reject";
        public const string AddBeforeParameterAction = "GA-AddBeforeParameter";
        public const string AddAfterParameterAction = "GA-AddAfterParameter";
        public const string AddContrastTypesAction = "GA-AddContrastType";
        public const string AddTagAction = "GA-AddTag";
        public const string AddNameTokenAction = "GA-AddNameToken";
        public const string TurnOffLampBeforeExperimentAction = "GA-TurnOffLampBeforeExperiment";
        public const string TurnOffLampAfterExperimentAction = "GA-TurnOffLampAfterExperiment";
        public const string TurnOffLEDBeforeExperimentAction = "GA-TurnOffLEDBeforeExperiment";
        public const string TurnOffLEDAfterExperimentAction = "GA-TurnOffLEDAfterExperiment";
        public const string TurnOffLaserLineBeforeExperimentAction = "GA-TurnOffLaserLineBeforeExperiment";
        public const string TurnOffLaserLineAfterExperimentAction = "GA-TurnOffLaserLineAfterExperiment";
        public const string CloseShutterBeforeExperimentAction = "GA-CloseShutterBeforeExperiment";
        public const string CloseShutterAfterExperimentAction = "GA-CloseShutterAfterExperiment";
        public const string OpenShutterBeforeExperimentAction = "GA-OpenShutterBeforeExperiment";
        public const string OpenShutterAfterExperimentAction = "GA-OpenShutterAfterExperiment";
        public const string AOTFBlankingBeforeExperimentAction = "GA-AOTFBlankingBeforeExperiment";
        public const string AOTFBlankingAfterExperimentAction = "GA-AOTFBlankingAfterExperiment";

        /// <summary>
        /// Items is filled here, so a new instance already holds every action below; this class
        /// adds nothing to it later.
        /// </summary>
        public GeneralProposalActions()
        {
            this.CreateItems();
        }

        private void CreateItems()
        {
            // Reject declares no variables, so its delegate ignores the action argument and only
            // calls Reject on the proposal.
            this.Items[GeneralProposalActions.RejectAction] = new RuleAction<GeneralProposal>(GeneralProposalActions.RejectAction, "Reject the proposal.",
                delegate(RuleAction<GeneralProposal> action, GeneralProposal proposal)
                {
                    proposal.Reject();
                });

            // The three variables are read as raw strings and passed on unconverted, so Value
            // reaches the Parameter as text; each variable is declared with an empty string as its
            // default.
            this.Items[GeneralProposalActions.AddBeforeParameterAction] = new RuleAction<GeneralProposal>(GeneralProposalActions.AddBeforeParameterAction, "Add a 'before' parameter to the proposal with the specified [ComponentId], [Name] and [Value].",
                delegate(RuleAction<GeneralProposal> action, GeneralProposal proposal)
                {
                    // The component id selects which device the parameter is attached to; it is
                    // passed straight through, with no check here that such a device exists.
                    string componentId = action.GetValue("ComponentId");
                    string name = action.GetValue("Name");
                    string value = action.GetValue("Value");
                    proposal.AddBeforeParameter(componentId, new Parameter(name, value));
                },
                new RuleVariable("ComponentId", string.Empty),
                new RuleVariable("Name", string.Empty),
                new RuleVariable("Value", string.Empty));

            // Same as the 'before' action above, except that the parameter goes through
            // AddAfterParameter and so lands on the after-experiment list.
            this.Items[GeneralProposalActions.AddAfterParameterAction] = new RuleAction<GeneralProposal>(GeneralProposalActions.AddAfterParameterAction, "Add an 'after' parameter to the proposal with the specified [ComponentId], [Name] and [Value].",
                delegate(RuleAction<GeneralProposal> action, GeneralProposal proposal)
                {
                    string componentId = action.GetValue("ComponentId");
                    string name = action.GetValue("Name");
                    string value = action.GetValue("Value");
                    proposal.AddAfterParameter(componentId, new Parameter(name, value));
                },
                new RuleVariable("ComponentId", string.Empty),
                new RuleVariable("Name", string.Empty),
                new RuleVariable("Value", string.Empty));

            this.Items[GeneralProposalActions.AddContrastTypesAction] = new RuleAction<GeneralProposal>(GeneralProposalActions.AddContrastTypesAction, "Add the specified [ContrastTypes] to the proposal.",
                delegate(RuleAction<GeneralProposal> action, GeneralProposal proposal)
                {
                    // The ContrastTypes text is converted to the enum with ContrastTypes.Unknown
                    // given to the converter as its default, and the variable is declared with
                    // None.ToString() as its default text, so the unset input and the fallback
                    // agree.
                    ContrastTypes contrastTypes = PropertyConverter.GetEnumFromString<ContrastTypes>(action.GetValue("ContrastTypes"), ContrastTypes.Unknown);
                    proposal.AddContrastTypes(contrastTypes);
                },
                new RuleVariable("ContrastTypes", ContrastTypes.Unknown.ToString()));

            this.Items[GeneralProposalActions.AddTagAction] = new RuleAction<GeneralProposal>(GeneralProposalActions.AddTagAction, "Add the specified [Tag] to the proposal.",
                delegate(RuleAction<GeneralProposal> action, GeneralProposal proposal)
                {
                    // Tag and NameToken are forwarded as plain strings; empty is their declared
                    // default and is not filtered out here.
                    string tag = action.GetValue("Tag");
                    proposal.AddTag(tag);
                },
                new RuleVariable("Tag", string.Empty));

            this.Items[GeneralProposalActions.AddNameTokenAction] = new RuleAction<GeneralProposal>(GeneralProposalActions.AddNameTokenAction, "Add the specified [NameToken] to the proposal.",
                delegate(RuleAction<GeneralProposal> action, GeneralProposal proposal)
                {
                    string nameToken = action.GetValue("NameToken");
                    proposal.AddNameToken(nameToken);
                },
                new RuleVariable("NameToken", string.Empty));

            this.Items[GeneralProposalActions.TurnOffLampBeforeExperimentAction] = new RuleAction<GeneralProposal>(GeneralProposalActions.TurnOffLampBeforeExperimentAction, "Turns off the lamp with the specified [ComponentId] before the experiment.",
                delegate(RuleAction<GeneralProposal> action, GeneralProposal proposal)
                {
                    // ComponentId is the only variable the switch-off actions read, so they always
                    // write the same fixed parameter names and values for whichever component is
                    // named.
                    string componentId = action.GetValue("ComponentId");
                    // A lamp is switched off with two 'before' parameters on the same component:
                    // LampMode set to the text of LampMode.Off, then Intensity set to the double
                    // 0.0; the mode parameter is always added first.
                    proposal.AddBeforeParameter(componentId, new Parameter("LampMode", LampMode.Off.ToString()));
                    proposal.AddBeforeParameter(componentId, new Parameter("Intensity", 0.0));
                },
                new RuleVariable("ComponentId", string.Empty));

            this.Items[GeneralProposalActions.TurnOffLampAfterExperimentAction] = new RuleAction<GeneralProposal>(GeneralProposalActions.TurnOffLampAfterExperimentAction, "Turns off the lamp with the specified [ComponentId] after the experiment.",
                delegate(RuleAction<GeneralProposal> action, GeneralProposal proposal)
                {
                    string componentId = action.GetValue("ComponentId");
                    // Same two parameters as the 'before' lamp action, added in the same order but
                    // to the after-experiment list.
                    proposal.AddAfterParameter(componentId, new Parameter("LampMode", LampMode.Off.ToString()));
                    proposal.AddAfterParameter(componentId, new Parameter("Intensity", 0.0));
                },
                new RuleVariable("ComponentId", string.Empty));

            this.Items[GeneralProposalActions.TurnOffLEDBeforeExperimentAction] = new RuleAction<GeneralProposal>(GeneralProposalActions.TurnOffLEDBeforeExperimentAction, "Turns off the LED with the specified [ComponentId] before the experiment.",
                delegate(RuleAction<GeneralProposal> action, GeneralProposal proposal)
                {
                    string componentId = action.GetValue("ComponentId");
                    // LEDs are switched off differently from lamps: IsEnabled is set to the bool
                    // false instead of a LampMode string, followed by Intensity 0.0.
                    proposal.AddBeforeParameter(componentId, new Parameter("IsEnabled", false));
                    proposal.AddBeforeParameter(componentId, new Parameter("Intensity", 0.0));
                },
                new RuleVariable("ComponentId", string.Empty));

            this.Items[GeneralProposalActions.TurnOffLEDAfterExperimentAction] = new RuleAction<GeneralProposal>(GeneralProposalActions.TurnOffLEDAfterExperimentAction, "Turns off the LED with the specified [ComponentId] after the experiment.",
                delegate(RuleAction<GeneralProposal> action, GeneralProposal proposal)
                {
                    string componentId = action.GetValue("ComponentId");
                    // Mirrors the 'before' LED action on the after-experiment list.
                    proposal.AddAfterParameter(componentId, new Parameter("IsEnabled", false));
                    proposal.AddAfterParameter(componentId, new Parameter("Intensity", 0.0));
                },
                new RuleVariable("ComponentId", string.Empty));

            this.Items[GeneralProposalActions.TurnOffLaserLineBeforeExperimentAction] = new RuleAction<GeneralProposal>(GeneralProposalActions.TurnOffLaserLineBeforeExperimentAction, "Turns off the laser line with the specified [ComponentId] before the experiment.",
                delegate(RuleAction<GeneralProposal> action, GeneralProposal proposal)
                {
                    string componentId = action.GetValue("ComponentId");
                    // Laser lines get exactly the same two parameters as LEDs, IsEnabled false
                    // then Intensity 0.0; only the action name and description tell them apart.
                    proposal.AddBeforeParameter(componentId, new Parameter("IsEnabled", false));
                    proposal.AddBeforeParameter(componentId, new Parameter("Intensity", 0.0));
                },
                new RuleVariable("ComponentId", string.Empty));

            this.Items[GeneralProposalActions.TurnOffLaserLineAfterExperimentAction] = new RuleAction<GeneralProposal>(GeneralProposalActions.TurnOffLaserLineAfterExperimentAction, "Turns off the laser line with the specified [ComponentId] after the experiment.",
                delegate(RuleAction<GeneralProposal> action, GeneralProposal proposal)
                {
                    string componentId = action.GetValue("ComponentId");
                    // Same parameters as the laser-line 'before' action, added to the
                    // after-experiment list.
                    proposal.AddAfterParameter(componentId, new Parameter("IsEnabled", false));
                    proposal.AddAfterParameter(componentId, new Parameter("Intensity", 0.0));
                },
                new RuleVariable("ComponentId", string.Empty));

            this.Items[GeneralProposalActions.CloseShutterBeforeExperimentAction] = new RuleAction<GeneralProposal>(GeneralProposalActions.CloseShutterBeforeExperimentAction, "Closes the shutter with the specified [ComponentId] before the experiment.",
                delegate(RuleAction<GeneralProposal> action, GeneralProposal proposal)
                {
                    string componentId = action.GetValue("ComponentId");
                    // Shutter actions set a single bool parameter, IsClosed; closing passes true,
                    // and the opening actions below pass false under the same name.
                    proposal.AddBeforeParameter(componentId, new Parameter("IsClosed", true));
                },
                new RuleVariable("ComponentId", string.Empty));

            this.Items[GeneralProposalActions.CloseShutterAfterExperimentAction] = new RuleAction<GeneralProposal>(GeneralProposalActions.CloseShutterAfterExperimentAction, "Closes the shutter with the specified [ComponentId] after the experiment.",
                delegate(RuleAction<GeneralProposal> action, GeneralProposal proposal)
                {
                    string componentId = action.GetValue("ComponentId");
                    // Same IsClosed true parameter, on the after-experiment list.
                    proposal.AddAfterParameter(componentId, new Parameter("IsClosed", true));
                },
                new RuleVariable("ComponentId", string.Empty));

            this.Items[GeneralProposalActions.OpenShutterBeforeExperimentAction] = new RuleAction<GeneralProposal>(GeneralProposalActions.OpenShutterBeforeExperimentAction, "Opens the shutter with the specified [ComponentId] before the experiment.",
                delegate(RuleAction<GeneralProposal> action, GeneralProposal proposal)
                {
                    string componentId = action.GetValue("ComponentId");
                    // Opening is expressed as IsClosed set to false, not through a separate
                    // parameter name.
                    proposal.AddBeforeParameter(componentId, new Parameter("IsClosed", false));
                },
                new RuleVariable("ComponentId", string.Empty));

            this.Items[GeneralProposalActions.OpenShutterAfterExperimentAction] = new RuleAction<GeneralProposal>(GeneralProposalActions.OpenShutterAfterExperimentAction, "Opens the shutter with the specified [ComponentId] after the experiment.",
                delegate(RuleAction<GeneralProposal> action, GeneralProposal proposal)
                {
                    string componentId = action.GetValue("ComponentId");
                    // Same IsClosed false parameter, on the after-experiment list.
                    proposal.AddAfterParameter(componentId, new Parameter("IsClosed", false));
                },
                new RuleVariable("ComponentId", string.Empty));

            this.Items[GeneralProposalActions.AOTFBlankingBeforeExperimentAction] = new RuleAction<GeneralProposal>(GeneralProposalActions.AOTFBlankingBeforeExperimentAction, "Activate blanking of the AOTF with the specified [ComponentId] before the experiment.",
                delegate(RuleAction<GeneralProposal> action, GeneralProposal proposal)
                {
                    string componentId = action.GetValue("ComponentId");
                    // Blanking is set with IsBlanked true; no action in this collection writes
                    // false, so these actions can only switch blanking on.
                    proposal.AddBeforeParameter(componentId, new Parameter("IsBlanked", true));
                },
                new RuleVariable("ComponentId", string.Empty));

            this.Items[GeneralProposalActions.AOTFBlankingAfterExperimentAction] = new RuleAction<GeneralProposal>(GeneralProposalActions.AOTFBlankingAfterExperimentAction, "Activate blanking of the AOTF with the specified [ComponentId] after the experiment.",
                delegate(RuleAction<GeneralProposal> action, GeneralProposal proposal)
                {
                    string componentId = action.GetValue("ComponentId");
                    // Same IsBlanked true parameter, added to the after-experiment list.
                    proposal.AddAfterParameter(componentId, new Parameter("IsBlanked", true));
                },
                new RuleVariable("ComponentId", string.Empty));
        }
    }
}
