/*
 * Registers the named conditions that rules test against a PathProposal, each implemented as a
 * static predicate returning bool. The constructor fills the inherited Items table with one
 * RuleCondition per constant, giving a description, the predicate, and the RuleVariables it reads,
 * with their defaults. Each predicate reads its variables as strings through condition.GetValue.
 * It converts them to an enum, a System.Type or a component id, then asks the proposal, one of its
 * nodes, or the global microscope configuration. Several pairs differ only in whether they test
 * the whole path or just its leaf.
 */
using System;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.SmartSetup
{
    /// <summary>
    /// Represents a collection of conditions on a <see cref="PathProposal"/>.
    /// </summary>
    public class PathProposalConditions : RuleConditionCollection<PathProposal>
    {

        // Names that the path rules (PathProposalRules) use: the keys below and the variables the predicates read
        public const string HasTag = HasTagCondition;
        public const string HasContrastTypes = HasContrastTypesCondition;
        public const string HasLightPathType = HasLightPathTypeCondition;
        public const string HasComponentId = HasComponentIdCondition;
        public const string HasLeafComponentId = HasLeafComponentIdCondition;
        public const string HasDeviceType = HasDeviceTypeCondition;
        public const string HasLeafDeviceType = HasLeafDeviceTypeCondition;
        public const string HasNodeType = HasNodeTypeCondition;
        public const string HasLeafNodeType = HasLeafNodeTypeCondition;
        public const string HasNodeContrastMethods = HasNodeContrastMethodsCondition;
        public const string HasStandCharacteristic = HasStandCharacteristicCondition;
        public const string StandCharacteristic = "StandCharacteristic";
        public const string ParameterComponentId = "ComponentId";
        public const string ParameterContrastTypes = "ContrastTypes";
        public const string ParameterDeviceType = "DeviceType";
        public const string ParameterLightPathType = "LightPathType";
        public const string ParameterNodeType = "NodeType";
        public const string ParameterTag = "Tag";
        #region Constants

        /// <summary>
        /// The proposal has the specified tag.
        /// </summary>
        public const string HasTagCondition = "PC-HasTag";

        /// <summary>
        /// The proposal has the specified contrast types.
        /// </summary>
        public const string HasContrastTypesCondition = "PC-HasContrastTypes";

        /// <summary>
        /// The path has the specified light path type.
        /// </summary>
        public const string HasLightPathTypeCondition = "PC-HasLightPathType";

        /// <summary>
        /// The path has a component with the specified ComponentId.
        /// </summary>
        public const string HasComponentIdCondition = "PC-HasComponentId";

        /// <summary>
        /// The path has a leaf component with the specified ComponentId.
        /// </summary>
        public const string HasLeafComponentIdCondition = "PC-HasLeafComponentId";

        /// <summary>
        /// The path has a device with the specified device type.
        /// </summary>
        public const string HasDeviceTypeCondition = "PC-HasDeviceType";

        /// <summary>
        /// The path has a leaf device with the specified device type.
        /// </summary>
        public const string HasLeafDeviceTypeCondition = "PC-HasLeafDeviceType";

        /// <summary>
        /// The path has a node with the specified node type.
        /// </summary>
        public const string HasNodeTypeCondition = "PC-HasNodeType";

        /// <summary>
        /// The path has a leaf node with the specified node type.
        /// </summary>
        public const string HasLeafNodeTypeCondition = "PC-HasLeafNodeType";

        /// <summary>
        /// The node with the specified component id has the specifed contrast types.
        /// </summary>
        public const string HasNodeContrastMethodsCondition = "PC-HasNodeContrastMethods";

        /// <summary>
        /// The path (microscope) has the spefied stand characteristic.
        /// </summary>
        public const string HasStandCharacteristicCondition = "PC-HasStandCharacteristic";

        #endregion

        #region Methods

        /// <summary>
        /// Determine the condition that the <see cref="PathProposal"/> has the specified tag.
        /// </summary>
        /// <param name="condition">The rule condition (context agnostic).</param>
        /// <param name="proposal">The proposal.</param>
        /// <returns><see langword="true"/> if the <paramref name="proposal"/> has the specified tag; otherwise, <see langword="false"/>.</returns>
        private static bool HasTagPredicate(RuleCondition<PathProposal> condition, PathProposal proposal)
        {
            // Matches tags that the AddTag action puts on the proposal, so a condition can react
            // to what an earlier action did.
            var tag = condition.GetValue("Tag");

            return proposal.HasTag(tag);
        }
        
        /// <summary>
        /// Determine the condition that the <see cref="PathProposal"/> has the specified contrast types.
        /// </summary>
        /// <param name="condition">The rule condition.</param>
        /// <param name="proposal">The proposal.</param>
        /// <returns><see langword="true"/> if the <paramref name="proposal"/> has the specified contrast types; otherwise, <see langword="false"/>.</returns>
        private static bool HasContrastTypesPredicate(RuleCondition<PathProposal> condition, PathProposal proposal)
        {
            // ContrastTypes.Unknown is the parse fallback and also the registered default. How a flag
            // combination counts as present is decided by proposal.HasContrastTypes.
            var contrastTypes = PropertyConverter.GetEnumFromString(condition.GetValue("ContrastTypes"), ContrastTypes.Unknown);

            return proposal.HasContrastTypes(contrastTypes);
        }

        /// <summary>
        /// Determine the condition that the *possible* path has the specified light path type.
        /// </summary>
        /// <param name="condition">The rule condition (context agnostic).</param>
        /// <param name="proposal">The proposal.</param>
        /// <returns><see langword="true"/> if the *possible* path has the specified light path type; otherwise, <see langword="false"/>.</returns>
        private static bool HasLightPathTypePredicate(RuleCondition<PathProposal> condition, PathProposal proposal)
        {
            // The fallback here is LightPathType.Reflected rather than a None value, and it
            // is also the registered default. A rule that leaves the variable unset therefore
            // tests for reflected light.
            var lightPathType = PropertyConverter.GetEnumFromString(condition.GetValue("LightPathType"), LightPathType.Reflected);

            // This is exact equality, not a flag test: the proposal's LightPathType must be this
            // one value.
            return proposal.LightPathType == lightPathType;
        }

        /// <summary>
        /// Determines whether the path has a component with the specified component identifier on the <see cref="PathProposal"/>.
        /// </summary>
        /// <param name="condition">The rule condition (context agnostic).</param>
        /// <param name="proposal">The proposal.</param>
        /// <returns><see langword="true"/> if the path has a component with the specified component identifier on the <paramref name="proposal"/>; otherwise, <see langword="false"/>.</returns>
        private static bool HasComponentIdPredicate(RuleCondition<PathProposal> condition, PathProposal proposal)
        {
            var componentId = condition.GetValue("ComponentId");

            // Checks any device on the path through the string overload of HasDevice;
            // HasLeafComponentId below asks the same question of the leaf only.
            return proposal.HasDevice(componentId);
        }

        /// <summary>
        /// Determines whether the path has a leaf component with the specified component identifier on the <see cref="PathProposal"/>.
        /// </summary>
        /// <param name="condition">The rule condition (context agnostic).</param>
        /// <param name="proposal">The proposal.</param>
        /// <returns><see langword="true"/> if the path has a leaf component with the specified component identifier on the <paramref name="proposal"/>; otherwise, <see langword="false"/>.</returns>
        private static bool HasLeafComponentIdPredicate(RuleCondition<PathProposal> condition, PathProposal proposal)
        {
            var componentId = condition.GetValue("ComponentId");

            // Uses the leaf-only counterpart, HasLeafDevice, with the same string component id.
            return proposal.HasLeafDevice(componentId);
        }
		/// <summary>
        /// Determines whether the path has a device with the specified device type on the <paramref name="proposal"/>.
        /// </summary>
        /// <param name="condition">The rule condition (context agnostic).</param>
        /// <param name="proposal">The proposal.</param>
        /// <returns><see langword="true"/> if the  path has a device with the specified device type on the <paramref name="proposal"/>; otherwise, <see langword="false"/>.</returns>
        private static bool HasDeviceTypePredicate(RuleCondition<PathProposal> condition, PathProposal proposal)
        {
            // The DeviceType variable must be a name that System.Type.GetType can resolve. For
            // types outside the calling assembly and mscorlib, that means an assembly-qualified
            // name; a name that cannot be resolved gives null.
            var deviceType = System.Type.GetType(condition.GetValue("DeviceType"));

            // Calls the HasDevice overload taking a Type, not the string overload that
            // HasComponentId uses for component ids.
            return proposal.HasDevice(deviceType);
        }

        /// <summary>
        /// Determines whether the path has a leaf device with the specified device type on the <paramref name="proposal"/>.
        /// </summary>
        /// <param name="condition">The rule condition (context agnostic).</param>
        /// <param name="proposal">The proposal.</param>
        /// <returns><see langword="true"/> if the  path has a leaf device with the specified device type on the <paramref name="proposal"/>; otherwise, <see langword="false"/>.</returns>
        private static bool HasLeafDeviceTypePredicate(RuleCondition<PathProposal> condition, PathProposal proposal)
        {
            // Resolves the type the same way as HasDeviceType, but checks it against the leaf
            // device only.
            var deviceType = System.Type.GetType(condition.GetValue("DeviceType"));

            return proposal.HasLeafDevice(deviceType);
        }

        /// <summary>
        /// Determine the condition that the *possible* path has a node with the specified node type.
        /// </summary>
        /// <param name="condition">The rule condition (context agnostic).</param>
        /// <param name="proposal">The proposal.</param>
        /// <returns><see langword="true"/> if the *possible* path has a node with the specified node type; otherwise, <see langword="false"/>.</returns>
        private static bool HasNodeTypePredicate(RuleCondition<PathProposal> condition, PathProposal proposal)
        {
            // NodeType.None is both the fallback and the default, so an unset variable asks
            // whether the path has a node of type None.
            var nodeType = PropertyConverter.GetEnumFromString(condition.GetValue("NodeType"), NodeType.None);

            return proposal.HasNodeType(nodeType);
        }

        /// <summary>
        /// Determines whether the path has a leaf node with the specified node type on the <paramref name="proposal"/>.
        /// </summary>
        /// <param name="condition">The rule condition (context agnostic).</param>
        /// <param name="proposal">The proposal.</param>
        /// <returns><see langword="true"/> if the  path has a leaf node with the specified node type on the <paramref name="proposal"/>; otherwise, <see langword="false"/>.</returns>
        private static bool HasLeafNodeTypePredicate(RuleCondition<PathProposal> condition, PathProposal proposal)
        {
            var nodeType = PropertyConverter.GetEnumFromString(condition.GetValue("NodeType"), NodeType.None);

            // The leaf-only counterpart of HasNodeType, with the same parsing and default.
            return proposal.HasLeafNodeType(nodeType);
        }
        
        /// <summary>
        /// Determine the condition that the node with the specified [ComponentId] has the specified [ContrastTypes].
        /// </summary>
        /// <param name="condition">The rule condition.</param>
        /// <param name="proposal">The proposal.</param>
        /// <returns><see langword="true"/> if the node with the specified [ComponentId] has the specified [ContrastTypes]; otherwise, <see langword="false"/>.</returns>
        private static bool HasNodeContrastMethodsPredicate(RuleCondition<PathProposal> condition, PathProposal proposal)
        {
            var componentId = condition.GetValue("ComponentId");

            var contrastType = PropertyConverter.GetEnumFromString(condition.GetValue("ContrastTypes"), ContrastTypes.Unknown);

            // The ComponentId must name a node that FindNode returns, because the result is
            // dereferenced directly. This is the same lookup that the AddNodeContrastMethods
            // action uses.
            var node = proposal.FindNode(componentId);

            // Tests the node's own contrast types. The AddNodeContrastMethods action, by contrast,
            // masks those types and adds the overlap to the proposal.
            return node.HasContrastTypes(contrastType);
        }

        /// <summary>
        /// Determine the condition that the <see cref="PathProposal"/> has the specified [StandCharacteristic].
        /// </summary>
        /// <param name="condition">The rule condition.</param>
        /// <param name="path">The path proposal.</param>
        /// <returns><see langword="true"/> if the *possible* path has the specified [StandCharacteristic]; otherwise, <see langword="false"/>.</returns>
        private static bool HasStandCharacteristicPredicate(RuleCondition<PathProposal> condition, PathProposal path)
        {
            // The characteristic stays a string, and StandCharacteristic.Standard is assigned to
            // it directly, so an unset or empty variable falls back to that constant.
            var characteristic = condition.GetValue("StandCharacteristic");

            if (string.IsNullOrEmpty(characteristic))
            {
                characteristic = Zenlelio.Micro.Devices.StandCharacteristic.Standard.ToString();
            }

            // Uses the global Microscope.Instance rather than anything on the proposal, so at a
            // given moment the result is the same for every proposal.
            var microscope = Microscope.Instance;

            // A missing microscope or configuration makes the condition false instead of throwing.
            if (microscope == null)
            {
                return false;
            }

            var configuration = microscope.Configuration;

            if (configuration == null)
            {
                return false;
            }

            // The answer comes entirely from configuration.Stand.HasFlag, given the characteristic
            // string.
            return configuration.Stand.HasFlag(characteristic);
        }

        #endregion

        #region Construction

        /// <summary>
        /// Initialises a new instance of the <see cref="PathProposalConditions"/> class.
        /// </summary>
        public PathProposalConditions()
        {
            // Every instance registers the full set of conditions at construction.
            CreateItems();
        }

        /// <summary>
        /// Create items.
        /// </summary>
        private void CreateItems()
        {
            // Each condition is stored in Items under its constant and named by the same constant.
            // Its RuleVariables give the names the predicate reads, with their defaults, and these
            // must match the GetValue strings exactly.
            Items[HasTagCondition] = new RuleCondition<PathProposal>(
                HasTagCondition,
                "The proposal has the specified [Tag].",
                HasTagPredicate,
                new RuleVariable("Tag", string.Empty));

            Items[HasContrastTypesCondition] = new RuleCondition<PathProposal>(
                HasContrastTypesCondition,
                "The proposal has the specified [ContrastTypes].",
                HasContrastTypesPredicate,
                new RuleVariable("ContrastTypes", ContrastTypes.Unknown.ToString()));

            Items[HasLightPathTypeCondition] = new RuleCondition<PathProposal>(
                HasLightPathTypeCondition,
                "The path has the specified [LightPathType]",
                HasLightPathTypePredicate,
                new RuleVariable("LightPathType", LightPathType.Reflected.ToString()));

            Items[HasComponentIdCondition] = new RuleCondition<PathProposal>(
                HasComponentIdCondition,
                "The path has a leaf component with the specified [ComponentId]",
                HasComponentIdPredicate,
                new RuleVariable("ComponentId", string.Empty));

            Items[HasLeafComponentIdCondition] = new RuleCondition<PathProposal>(
                HasLeafComponentIdCondition,
                "The path has a component with the specified [ComponentId]",
                HasLeafComponentIdPredicate,
                new RuleVariable("ComponentId", string.Empty));
			
			 Items[HasDeviceTypeCondition] = new RuleCondition<PathProposal>(
                HasDeviceTypeCondition,
                "The path has a leaf device with the specified [DeviceType]",
                HasDeviceTypePredicate,
                new RuleVariable("DeviceType", string.Empty));
				
			Items[HasLeafDeviceTypeCondition] = new RuleCondition<PathProposal>(
                HasLeafDeviceTypeCondition,
                "The path has a device with the specified [DeviceType]",
                HasLeafDeviceTypePredicate,
                new RuleVariable("DeviceType", string.Empty));

            // NodeType defaults to NodeType.None as text, the same value the predicate uses as its
            // parse fallback.
            Items[HasNodeTypeCondition] = new RuleCondition<PathProposal>(
                HasNodeTypeCondition,
                "The path has a node with the specified [NodeType].",
                HasNodeTypePredicate,
                new RuleVariable("NodeType", NodeType.None.ToString()));

            Items[HasLeafNodeTypeCondition] = new RuleCondition<PathProposal>(
                HasLeafNodeTypeCondition,
                "The path has a leaf node with the specified [NodeType].",
                HasLeafNodeTypePredicate,
                new RuleVariable("NodeType", NodeType.None.ToString()));

            // Uses the same variable pair as the AddNodeContrastMethods action, so a rule can test
            // and copy a node's contrast types with identical settings.
            Items[HasNodeContrastMethodsCondition] = new RuleCondition<PathProposal>(
                HasNodeContrastMethodsCondition,
                "The node with the specified [ComponentId] has the specified [ContrastTypes].",
                HasNodeContrastMethodsPredicate,
                new RuleVariable("ComponentId", string.Empty),
                new RuleVariable("ContrastTypes", ContrastTypes.Unknown.ToString()));

            // The default is the StandCharacteristic.Standard value itself rather than an enum
            // ToString, matching the fallback in HasStandCharacteristic.
            Items[HasStandCharacteristicCondition] = new RuleCondition<PathProposal>(
                HasStandCharacteristicCondition,
                "The path (microscope) has the specified [StandCharacteristic].",
                HasStandCharacteristicPredicate,
                new RuleVariable("StandCharacteristic", Zenlelio.Micro.Devices.StandCharacteristic.Standard));
        }

        #endregion
    }
}
