/*
 * Registers the named actions that rules can run against a PathProposal, and implements each one
 * as a static handler. The constructor fills the inherited Items table. It keys each RuleAction by
 * its constant name and gives it a description, the handler, and the RuleVariables the handler
 * reads, with their defaults. When a rule fires, the handler reads those variables through
 * action.GetValue and changes the proposal: it marks it rejected, adds tags, name tokens or
 * contrast types, or queues component parameters for before or after the path is used. The light
 * source handlers take the device from the proposal's leaf and derive intensities from its
 * configured maximum.
 */
using System;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.SmartSetup
{
    /// <summary>
    /// Represents a collection of actions that manipulate a <see cref="PathProposal"/>.
    /// </summary>
    public class PathProposalActions : RuleActionCollection<PathProposal>
    {

        // Names that the path rules (PathProposalRules) use: the keys below and the variables the actions read
        public const string Reject = RejectAction;
        public const string AddBeforeParameter = AddBeforeParameterAction;
        public const string AddAfterParameter = AddAfterParameterAction;
        public const string AddContrastTypes = AddContrastTypesAction;
        public const string AddTag = AddTagAction;
        public const string AddNameToken = AddNameTokenAction;
        public const string TurnOnLampBeforePath = TurnOnLampBeforePathAction;
        public const string TurnOnLEDBeforePath = TurnOnLEDBeforePathAction;
        public const string TurnOnLaserLineBeforePath = TurnOnLaserLineBeforePathAction;
        public const string TurnOnRTLaserLineBeforePath = TurnOnRTLaserLineBeforePathAction;
        public const string TurnOffLampAfterPath = TurnOffLampAfterPathAction;
        public const string TurnOffLEDAfterPath = TurnOffLEDAfterPathAction;
        public const string TurnOffLaserLineAfterPath = TurnOffLaserLineAfterPathAction;
        public const string TurnOffRTLaserLineAfterPath = TurnOffRTLaserLineAfterPathAction;
        public const string CloseShutterAfterPath = CloseShutterAfterPathAction;
        public const string AddNodeContrastMethods = AddNodeContrastMethodsAction;
        public const string AddContrastType = AddContrastTypesAction;
        public const string ParameterComponentId = "ComponentId";
        public const string ParameterContrastTypes = "ContrastTypes";
        public const string ParameterDefault = "Default";
        public const string ParameterName = "Name";
        public const string ParameterNameToken = "NameToken";
        public const string ParameterTag = "Tag";
        public const string ParameterThreshold = "Threshold";
        public const string ParameterValue = "Value";
        #region Action constants

        /// <summary>
        /// Reject the proposal.
        /// </summary>
        public const string RejectAction = "PA-Reject";

        /// <summary>
        /// Add a 'before' parameter to the proposal.
        /// </summary>
        public const string AddBeforeParameterAction = "PA-AddBeforeParameter";

        /// <summary>
        /// Add an 'after' parameter to the proposal.
        /// </summary>
        public const string AddAfterParameterAction = "PA-AddAfterParameter";

        /// <summary>
        /// Add a contrast type to the proposal.
        /// </summary>
        public const string AddContrastTypesAction = "PA-AddContrastType";

        /// <summary>
        /// Add a tag to the proposal.
        /// </summary>
        public const string AddTagAction = "PA-AddTag";

        /// <summary>
        /// Add a name token to the proposal.
        /// </summary>
        public const string AddNameTokenAction = "PA-AddNameToken";

        /// <summary>
        /// Turn on lamp before path.
        /// </summary>
        public const string TurnOnLampBeforePathAction = "PA-TurnOnLampBeforePath";

        /// <summary>
        /// Turn on LED before path.
        /// </summary>
        public const string TurnOnLEDBeforePathAction = "PA-TurnOnLEDBeforePath";

        /// <summary>
        /// Turn on laser line before path.
        /// </summary>
        public const string TurnOnLaserLineBeforePathAction = "PA-TurnOnLaserLineBeforePath";

        /// <summary>
        /// Turn on RT laser line before path.
        /// </summary>
        public const string TurnOnRTLaserLineBeforePathAction = "PA-TurnOnRTLaserLineBeforePath";

        /// <summary>
        /// Turn off lamp after path.
        /// </summary>
        public const string TurnOffLampAfterPathAction = "PA-TurnOffLampAfterPath";

        /// <summary>
        /// Turn off LED after path.
        /// </summary>
        public const string TurnOffLEDAfterPathAction = "PA-TurnOffLEDAfterPath";

        /// <summary>
        /// Turn off laser line after path.
        /// </summary>
        public const string TurnOffLaserLineAfterPathAction = "PA-TurnOffLaserLineAfterPath";

        /// <summary>
        /// Turn off RT laser line after path.
        /// </summary>
        public const string TurnOffRTLaserLineAfterPathAction = "PA-TurnOffRTLaserLineAfterPath";

        /// <summary>
        /// Close shutter after path.
        /// </summary>
        public const string CloseShutterAfterPathAction = "PA-CloseShutterAfterPath";

        /// <summary>
        /// Add node contrast type.
        /// </summary>
        public const string AddNodeContrastMethodsAction = "PA-AddNodeContrastMethods";

        #endregion

        #region Methods

        /// <summary>
        /// Reject the <paramref name="proposal"/>.
        /// </summary>
        /// <param name="action">The rule action (context agnostic).</param>
        /// <param name="proposal">The proposal.</param>
        private static void RejectHandler(RuleAction<PathProposal> action, PathProposal proposal)
        {
            // Reject takes no rule variables and does not read the action argument; the proposal
            // records the rejection itself.
            proposal.Reject();
        }

        /// <summary>
        /// Add a 'before' <see cref="Parameter"/> to the <paramref name="proposal"/>.
        /// </summary>
        /// <param name="action">The rule action.</param>
        /// <param name="proposal">The proposal.</param>
        private static void AddBeforeParameterHandler (RuleAction<PathProposal> action, PathProposal proposal)
        {
            // All three values arrive as strings, under the variable names registered in
            // CreateItems. The registered default for each is string.Empty, so a rule must supply
            // them to target a real component and property.
            var componentId = action.GetValue("ComponentId");
            var name = action.GetValue("Name");
            var value = action.GetValue("Value");

            // The parameter is queued under componentId among the proposal's 'before' parameters,
            // the same list the TurnOn handlers add to. The value stays text here.
            proposal.AddBeforeParameter(componentId, new Parameter(name, value));
        }

        /// <summary>
        /// Add an 'after' <see cref="Parameter"/> to the <paramref name="proposal"/>.
        /// </summary>
        /// <param name="action">The rule action.</param>
        /// <param name="proposal">The proposal.</param>
        private static void AddAfterParameterHandler(RuleAction<PathProposal> action, PathProposal proposal)
        {
            var componentId = action.GetValue("ComponentId");
            var name = action.GetValue("Name");
            var value = action.GetValue("Value");

            // Works like AddBeforeParameter but queues into the 'after' list, which the TurnOff
            // handlers and CloseShutterAfterPath also fill.
            proposal.AddAfterParameter(componentId, new Parameter(name, value));
        }

        /// <summary>
        /// Add a contrast type to the <paramref name="proposal"/>.
        /// </summary>
        /// <param name="action">The rule action.</param>
        /// <param name="proposal">The proposal.</param>
        private static void AddContrastTypesHandler(RuleAction<PathProposal> action, PathProposal proposal)
        {
            // The variable holds the enum name as text. ContrastTypes.Unknown is passed as the
            // fallback and is also the registered default, so a rule that leaves the variable
            // unset asks to add None.
            var contrastType = PropertyConverter.GetEnumFromString(action.GetValue("ContrastTypes"), ContrastTypes.Unknown);
            
            proposal.AddContrastTypes(contrastType);
        }

        /// <summary>
        /// Add a tag to the <paramref name="proposal"/>.
        /// </summary>
        /// <param name="action">The rule action.</param>
        /// <param name="proposal">The proposal.</param>
        private static void AddTagHandler(RuleAction<PathProposal> action, PathProposal proposal)
        {
            // Tags added here are what the HasTag condition tests through proposal.HasTag, so one
            // rule can mark a proposal for another rule to match.
            var tag = action.GetValue("Tag");

            proposal.AddTag(tag);
        }

        /// <summary>
        /// Add a name token to the <paramref name="proposal"/>.
        /// </summary>
        /// <param name="action">The rule action.</param>
        /// <param name="proposal">The proposal.</param>
        private static void AddNameTokenHandler(RuleAction<PathProposal> action, PathProposal proposal)
        {
            // The token is taken exactly as GetValue returns it and handed to the proposal
            // unchanged.
            var nameToken = action.GetValue("NameToken");

            proposal.AddNameToken(nameToken);
        }

        /// <summary>
        /// Turn on lamp before path.
        /// </summary>
        /// <param name="action">The rule action (context agnostic).</param>
        /// <param name="proposal">The proposal.</param>
        private static void TurnOnLampBeforePathHandler(RuleAction<PathProposal> action, PathProposal proposal)
        {
            // Precondition: the leaf's ReferenceDevice must be a Devices.Mtb.Lamp. For any other
            // type the as cast gives null, and reading Configuration on the next line then throws
            // a NullReferenceException.
            var lamp = proposal.Leaf.ReferenceDevice as Devices.Mtb.Lamp;

            var maxIntensity = lamp.Configuration.MaxPosition;

            var acutalIntensity = lamp.ActualIntensity;

            // Threshold and Default are fractions of the configured maximum, parsed with the
            // invariant culture, so a dot is the decimal separator whatever the machine's locale.
            // 0.0 is passed as the fallback. Example: MaxPosition 100, Threshold "0.1" and Default
            // "0.5" give targets of 10 and 50.
            var targetThreshold = maxIntensity * PropertyConverter.GetDoubleFromInvariantString(action.GetValue("Threshold"), 0.0);

            var targetDefault = maxIntensity * PropertyConverter.GetDoubleFromInvariantString(action.GetValue("Default"), 0.0);

            // The comparison is inclusive. With targets 10 and 50, a current intensity of 8 or 10
            // becomes 50, while 30 is kept. With both variables left at 0.0, only an intensity of
            // 0 or less is replaced, and it is replaced by 0.
            if (acutalIntensity <= targetThreshold) acutalIntensity = targetDefault;
            
            // Both parameters are keyed by the lamp's own ComponentId.Id, so this action needs no
            // ComponentId variable. LampMode is passed as the enum name string.
            proposal.AddBeforeParameter(lamp.ComponentId.Id, new Parameter("LampMode", LampMode.Manual.ToString()));

            proposal.AddBeforeParameter(lamp.ComponentId.Id, new Parameter("Intensity", acutalIntensity));
        }

        /// <summary>
        /// Turn on LED before path.
        /// </summary>
        /// <param name="action">The rule action (context agnostic).</param>
        /// <param name="proposal">The proposal.</param>
        private static void TurnOnLEDBeforePathHandler(RuleAction<PathProposal> action, PathProposal proposal)
        {
            // Uses the same intensity derivation as TurnOnLampBeforePath, but requires a
            // Devices.Mtb.FluorescenceLED and enables it with an IsEnabled flag instead of setting
            // a lamp mode.
            var led = proposal.Leaf.ReferenceDevice as Devices.Mtb.FluorescenceLED;

            var maxIntensity = led.Configuration.MaxPosition;

            var acutalIntensity = led.ActualIntensity;

            var targetThreshold = maxIntensity * PropertyConverter.GetDoubleFromInvariantString(action.GetValue("Threshold"), 0.0);

            var targetDefault = maxIntensity * PropertyConverter.GetDoubleFromInvariantString(action.GetValue("Default"), 0.0);

            if (acutalIntensity <= targetThreshold) acutalIntensity = targetDefault;

            // IsEnabled is passed as a bool and Intensity as the computed number, both under the
            // LED's component id, in the 'before' list.
            proposal.AddBeforeParameter(led.ComponentId.Id, new Parameter("IsEnabled", true));

            proposal.AddBeforeParameter(led.ComponentId.Id, new Parameter("Intensity", acutalIntensity));
        }

        /// <summary>
        /// Turn on laser line before path.
        /// </summary>
        /// <param name="action">The rule action (context agnostic).</param>
        /// <param name="proposal">The proposal.</param>
        private static void TurnOnLaserLineBeforePathHandler(RuleAction<PathProposal> action, PathProposal proposal)
        {
            // Requires the leaf's ReferenceDevice to be a Devices.LaserLine; otherwise it
            // follows the LED handler step for step, including the inclusive threshold test.
            var laserLine = proposal.Leaf.ReferenceDevice as Devices.LaserLine;

            var maxIntensity = laserLine.Configuration.MaxPosition;

            var acutalIntensity = laserLine.ActualIntensity;

            var targetThreshold = maxIntensity * PropertyConverter.GetDoubleFromInvariantString(action.GetValue("Threshold"), 0.0);

            var targetDefault = maxIntensity * PropertyConverter.GetDoubleFromInvariantString(action.GetValue("Default"), 0.0);

            if (acutalIntensity <= targetThreshold) acutalIntensity = targetDefault;

            proposal.AddBeforeParameter(laserLine.ComponentId.Id, new Parameter("IsEnabled", true));

            proposal.AddBeforeParameter(laserLine.ComponentId.Id, new Parameter("Intensity", acutalIntensity));
        }

        /// <summary>
        /// Turn on RT laser line before path.
        /// </summary>
        /// <param name="action">The rule action (context agnostic).</param>
        /// <param name="proposal">The proposal.</param>
        private static void TurnOnRTLaserLineBeforePathHandler(RuleAction<PathProposal> action, PathProposal proposal)
        {
            // Differs from TurnOnLaserLineBeforePath only in casting to Devices.MtbRt.LaserLine.
            // Each laser family therefore has its own rule action, and choosing the wrong one
            // leaves the cast null.
            var laserLine = proposal.Leaf.ReferenceDevice as Devices.MtbRt.LaserLine;

            var maxIntensity = laserLine.Configuration.MaxPosition;

            var acutalIntensity = laserLine.ActualIntensity;

            var targetThreshold = maxIntensity * PropertyConverter.GetDoubleFromInvariantString(action.GetValue("Threshold"), 0.0);

            var targetDefault = maxIntensity * PropertyConverter.GetDoubleFromInvariantString(action.GetValue("Default"), 0.0);

            if (acutalIntensity <= targetThreshold) acutalIntensity = targetDefault;

            proposal.AddBeforeParameter(laserLine.ComponentId.Id, new Parameter("IsEnabled", true));

            proposal.AddBeforeParameter(laserLine.ComponentId.Id, new Parameter("Intensity", acutalIntensity));
        }

        /// <summary>
        /// Turn off lamp after path.
        /// </summary>
        /// <param name="action">The rule action (context agnostic).</param>
        /// <param name="proposal">The proposal.</param>
        private static void TurnOffLampAfterPathHandler(RuleAction<PathProposal> action, PathProposal proposal)
        {
            // Reads the device from Leaf.Head, where the TurnOn handlers use Leaf.ReferenceDevice.
            // Leaf.Head must be a Devices.Mtb.Lamp, or the as cast yields null and the next line
            // throws.
            var lamp = proposal.Leaf.Head as Devices.Mtb.Lamp;

            // No rule variables are used. The lamp is set to LampMode.Off and intensity 0.0, both
            // queued as 'after' parameters under its component id.
            proposal.AddAfterParameter(lamp.ComponentId.Id, new Parameter("LampMode", LampMode.Off.ToString()));

            proposal.AddAfterParameter(lamp.ComponentId.Id, new Parameter("Intensity", 0.0));
        }

        /// <summary>
        /// Turn off LED after path.
        /// </summary>
        /// <param name="action">The rule action (context agnostic).</param>
        /// <param name="proposal">The proposal.</param>
        private static void TurnOffLEDAfterPathHandler(RuleAction<PathProposal> action, PathProposal proposal)
        {
            // Requires Leaf.Head to be a Devices.Mtb.FluorescenceLED. After use the LED is
            // disabled and its intensity set to 0.0.
            var led = proposal.Leaf.Head as Devices.Mtb.FluorescenceLED;

            proposal.AddAfterParameter(led.ComponentId.Id, new Parameter("IsEnabled", false));

            proposal.AddAfterParameter(led.ComponentId.Id, new Parameter("Intensity", 0.0));
        }

        /// <summary>
        /// Turn off laser line after path.
        /// </summary>
        /// <param name="action">The rule action (context agnostic).</param>
        /// <param name="proposal">The proposal.</param>
        private static void TurnOffLaserLineAfterPathHandler(RuleAction<PathProposal> action, PathProposal proposal)
        {
            // Requires a Devices.LaserLine at Leaf.Head; the off parameters match the LED
            // handler's.
            var laserLine = proposal.Leaf.Head as Devices.LaserLine;

            proposal.AddAfterParameter(laserLine.ComponentId.Id, new Parameter("IsEnabled", false));

            proposal.AddAfterParameter(laserLine.ComponentId.Id, new Parameter("Intensity", 0.0));
        }

        /// <summary>
        /// Turn off RT laser line after path.
        /// </summary>
        /// <param name="action">The rule action (context agnostic).</param>
        /// <param name="proposal">The proposal.</param>
        private static void TurnOffRTLaserLineAfterPathHandler(RuleAction<PathProposal> action, PathProposal proposal)
        {
            // Requires a Devices.MtbRt.LaserLine at Leaf.Head; the parameters are the same as for
            // the Mtb laser line.
            var laserLine = proposal.Leaf.Head as Devices.MtbRt.LaserLine;

            proposal.AddAfterParameter(laserLine.ComponentId.Id, new Parameter("IsEnabled", false));

            proposal.AddAfterParameter(laserLine.ComponentId.Id, new Parameter("Intensity", 0.0));
        }

        /// <summary>
        /// Close the <see cref="Microscope"/> component shutter with the specified component identifier after the <paramref name="proposal"/> was used.
        /// </summary>
        /// <param name="action">The rule action.</param>
        /// <param name="proposal">The proposal.</param>
        private static void CloseShutterAfterPathHandler(RuleAction<PathProposal> action, PathProposal proposal)
        {
            // Unlike the light source handlers, the target comes from the ComponentId variable
            // rather than from the path. Any component id can be named, and nothing checks that it
            // lies on this path.
            var componentId = action.GetValue("ComponentId");

            // Only an 'after' parameter is queued; this handler adds no matching 'before'
            // parameter.
            proposal.AddAfterParameter(componentId, new Parameter("IsClosed", true));
        }
        
        /// <summary>
        /// Add the node contrast methods with the specified [ComponentId] that match the specified [ContrastTypes].
        /// </summary>
        /// <param name="action">The rule action.</param>
        /// <param name="proposal">The proposal.</param>
        private static void AddNodeContrastMethodsHandler(RuleAction<PathProposal> action, PathProposal proposal)
        {
            var componentId = action.GetValue("ComponentId");

            var contrastType = PropertyConverter.GetEnumFromString(action.GetValue("ContrastTypes"), ContrastTypes.Unknown);

            // The ComponentId must name a node that FindNode returns, because the result is
            // dereferenced directly on the next line.
            var node = proposal.FindNode(componentId);

            var components = node.CloneContrastTypes();

            // The bitwise AND keeps only the flags present in both values. Example: if the node
            // offers flags X and Y and the rule asks for Y and Z, only Y is added. No overlap, or
            // the default None, leaves None, which is still passed to AddContrastTypes.
            var matches = components & contrastType;

            proposal.AddContrastTypes(matches);
        }
        
        #endregion

        #region Construction

        /// <summary>
        /// Initialises a new instance of the <see cref="PathProposalActions"/> class.
        /// </summary>
        public PathProposalActions()
        {
            // Every instance registers the full set of actions at construction, so no further
            // setup is needed before rules look them up.
            CreateItems();
        }

        /// <summary>
        /// Create the items.
        /// </summary>
        private void CreateItems()
        {
            // Each entry is stored in Items under its constant, and the same constant is passed as
            // the action's own name, so rules refer to it by that string. Assigning through the
            // indexer means a later entry with the same key replaces the earlier one.
            Items[RejectAction] = new RuleAction<PathProposal>(
                RejectAction,
                "Reject the proposal.",
                RejectHandler);

            // The RuleVariables list the names the handler reads with GetValue, with their
            // defaults. Each name here must match the string in the handler exactly, or the
            // handler reads a value the rule never set.
            Items[AddBeforeParameterAction] = new RuleAction<PathProposal>(
                AddBeforeParameterAction,
                "Add a 'before' parameter to the proposal with the specified [ComponentId], [Name] and [Value].",
                AddBeforeParameterHandler,
                new RuleVariable("ComponentId", string.Empty),
                new RuleVariable("Name", string.Empty),
                new RuleVariable("Value", string.Empty));

            Items[AddAfterParameterAction] = new RuleAction<PathProposal>(
                AddAfterParameterAction,
                "Add an 'after' parameter to the proposal with the specified [ComponentId], [Name] and [Value].",
                AddAfterParameterHandler,
                new RuleVariable("ComponentId", string.Empty),
                new RuleVariable("Name", string.Empty),
                new RuleVariable("Value", string.Empty));

            // The default is ContrastTypes.Unknown as text, the same value the handler uses as its
            // parse fallback.
            Items[AddContrastTypesAction] = new RuleAction<PathProposal>(
                AddContrastTypesAction,
                "Add the specified [ContrastTypes] to the proposal.",
                AddContrastTypesHandler,
                new RuleVariable("ContrastTypes", ContrastTypes.Unknown.ToString()));

            Items[AddTagAction] = new RuleAction<PathProposal>(
                AddTagAction,
                "Add the specified [Tag] to the proposal.",
                AddTagHandler,
                new RuleVariable("Tag", string.Empty));

            Items[AddNameTokenAction] = new RuleAction<PathProposal>(
                AddNameTokenAction,
                "Add the specified [NameToken] to the proposal.",
                AddNameTokenHandler,
                new RuleVariable("NameToken", string.Empty));

            // Threshold and Default default to "0.0". Given the handler's inclusive comparison,
            // that leaves any positive current intensity unchanged.
            Items[TurnOnLampBeforePathAction] = new RuleAction<PathProposal>(
                TurnOnLampBeforePathAction,
                "Set lamp intensity to the [Default] value, if it is below the [Threshold]; otherwise, use the current value.",
                TurnOnLampBeforePathHandler,
                new RuleVariable("Threshold", "0.0"),
                new RuleVariable("Default", "0.0"));

            Items[TurnOnLEDBeforePathAction] = new RuleAction<PathProposal>(
                TurnOnLEDBeforePathAction,
                "Set LED intensity to the [Default] value, if it is below the [Threshold]; otherwise, use the current value.",
                TurnOnLEDBeforePathHandler,
                new RuleVariable("Threshold", "0.0"),
                new RuleVariable("Default", "0.0"));

            Items[TurnOnLaserLineBeforePathAction] = new RuleAction<PathProposal>(
                TurnOnLaserLineBeforePathAction,
                "Set laser line intensity to the [Default] value, if it is below the [Threshold]; otherwise, use the current value.",
                TurnOnLaserLineBeforePathHandler,
                new RuleVariable("Threshold", "0.0"),
                new RuleVariable("Default", "0.0"));

            Items[TurnOnRTLaserLineBeforePathAction] = new RuleAction<PathProposal>(
                TurnOnRTLaserLineBeforePathAction,
                "Set RT laser line intensity to the [Default] value, if it is below the [Threshold]; otherwise, use the current value.",
                TurnOnRTLaserLineBeforePathHandler,
                new RuleVariable("Threshold", "0.0"),
                new RuleVariable("Default", "0.0"));

            // The TurnOff actions declare no variables, because their handlers use fixed off
            // values and the device at the leaf's head.
            Items[TurnOffLampAfterPathAction] = new RuleAction<PathProposal>(
                TurnOffLampAfterPathAction,
                "Turns off the lamp after the path was used.",
                TurnOffLampAfterPathHandler);

            Items[TurnOffLEDAfterPathAction] = new RuleAction<PathProposal>(
                TurnOffLEDAfterPathAction,
                "Turns off the LED after the path was used.",
                TurnOffLEDAfterPathHandler);

            Items[TurnOffLaserLineAfterPathAction] = new RuleAction<PathProposal>(
                TurnOffLaserLineAfterPathAction,
                "Turns off the laser line after the path was used.",
                TurnOffLaserLineAfterPathHandler);

            Items[TurnOffRTLaserLineAfterPathAction] = new RuleAction<PathProposal>(
                TurnOffRTLaserLineAfterPathAction,
                "Turns off the RT laser line after the path was used.",
                TurnOffRTLaserLineAfterPathHandler);

            Items[CloseShutterAfterPathAction] = new RuleAction<PathProposal>(
                CloseShutterAfterPathAction,
                "Closes the shutter with the specified [ComponentId] after the path was used.",
                CloseShutterAfterPathHandler,
                new RuleVariable("ComponentId", string.Empty));

            // Declares both variables its handler reads: ComponentId for the node lookup and
            // ContrastTypes for the mask.
            Items[AddNodeContrastMethodsAction] = new RuleAction<PathProposal>(
                AddNodeContrastMethodsAction,
                "Adds the contrast methods of the node with the specified [ComponentId] which match the specified [ContrastTypes].",
                AddNodeContrastMethodsHandler,
                new RuleVariable("ComponentId", string.Empty),
                new RuleVariable("ContrastTypes", ContrastTypes.Unknown.ToString()));
        }

        #endregion
    }
}
