/*
 * Assembles a tree of rules that classifies proposed light-path nodes (NodeProposal objects) for a
 * microscope setup. CreateRules has builder methods fill four action groups in place, then wraps
 * them in top-level rules on the inherited Rules list. One of these rules has no condition and
 * applies to every node; the other three are each gated by a light-path-type condition. No
 * condition or action is coded here: each is fetched by a string key such as NC-HasComponentId or
 * NA-AddTag from the sets given to the base constructor, with parameters as named string
 * RuleVariables. The constructor only passes those sets to the base class, so the rules below
 * appear in Rules only once CreateRules runs.
 */
using System;
using System.Windows.Media;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.SmartSetup
{
    /// <summary> A node proposal rules. </summary>
    public class NodeProposalRules : RuleCollection<NodeProposal>
    {
        /// <summary> The persistence element. </summary>
        public const string PersistenceElement = "NodeRules";

        /// <summary>
        /// Constructor.
        /// </summary>
        public NodeProposalRules() : base(new NodeProposalConditions(), new NodeProposalActions())
        {
        }

///////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
// LightManager specific rules to create node proposals
///////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////

        #region LightManager rules

        /// <summary>
        /// CreateRules method.
        /// </summary>
        public void CreateRules()
        {
            // Four empty groups, one per top-level rule. The builder methods fill each group
            // through its Actions list rather than returning a new group. Each variable must
            // therefore go to its matching builder and then to the matching Rule constructor
            // below. Crossing two of them would file rules under the wrong light-path condition.
            var rootGroup1 = new RuleActionGroup<NodeProposal>();
            // Filled with transmitted-light rules only. Those rules carry no light-path test of
            // their own; the Transmitted check sits on the top-level rule that later wraps this
            // group.
            var rootGroup2 = new RuleActionGroup<NodeProposal>();
            // Filled with reflected-light rules for sources, joints, confocal devices, contrast
            // and fluorescence.
            var rootGroup3 = new RuleActionGroup<NodeProposal>();
            // Filled with observation-path rules for sinks, forks, confocal devices, contrast and
            // fluorescence. Two of its five builders are the same methods that fill rootGroup3.
            var rootGroup4 = new RuleActionGroup<NodeProposal>();

            // Fills the group that becomes the condition-free All Nodes rule. The intensity
            // rejections and the reflector element exclusion built here are therefore not tied to
            // any one light path.
            CreateRules_AnyPath(rootGroup1);
            // Transmitted path: lamp recognition and contrast changers.
            CreateRules_TransmittedLightPath(rootGroup2);
            // Reflected path builder. It makes five subgroups of its own and adds each one to
            // rootGroup3 as a named rule.
            CreateRules_ReflectedLightPath(rootGroup3);
            // Observation path builder, called last. This order only decides when the groups are
            // filled, since all four are wrapped into rules after these calls.
            CreateRules_ObservationPath(rootGroup4);

/////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////

            base.Rules.Add(new Rule<NodeProposal>("All Nodes", rootGroup1));

///////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////

            base.Rules.Add(new Rule<NodeProposal>("Transmitted Light Nodes",
                Conditions.Create("NC-HasLightPathType",
                    new RuleVariable("LightPathType", PropertyConverter.GetInvariantStringFromEnum(LightPathType.Transmitted))),
                rootGroup2));

            // The reflected rule uses the same condition key as the transmitted one and differs
            // only in the LightPathType value. Enum values reach a RuleVariable as strings. Here
            // the conversion is PropertyConverter.GetInvariantStringFromEnum, while NodeType,
            // ChangerElementType and ContrastTypes values elsewhere in this class use ToString. A
            // changed conversion must still produce the string the named condition or action
            // expects.
            base.Rules.Add(new Rule<NodeProposal>("Reflected Light Nodes",
                Conditions.Create("NC-HasLightPathType",
                    new RuleVariable("LightPathType", PropertyConverter.GetInvariantStringFromEnum(LightPathType.Reflected))),
                rootGroup3));

            // Appended fourth, so Rules ends up in the order All Nodes, transmitted, reflected,
            // observation. A node of any path therefore meets the path-independent rule before its
            // path rule when Rules is walked from the start. Each call to CreateRules appends
            // these four rules again, since nothing here clears Rules first.
            base.Rules.Add(new Rule<NodeProposal>("Observation Nodes",
                Conditions.Create("NC-HasLightPathType",
                    new RuleVariable("LightPathType", PropertyConverter.GetInvariantStringFromEnum(LightPathType.Observation))),
                rootGroup4));
        }


///////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
// All Paths
///////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        #region LightManager rules - all paths
        /// <summary>
        /// CreateRules_AnyPath method.
        /// </summary>
        ///
        /// <param name="group"> The group. </param>
        private void CreateRules_AnyPath(RuleActionGroup<NodeProposal> group)
        {
            // Two subgroups keep the threshold rejections apart from the named special cases. Each
            // is wrapped below in its own condition-free Rule, so the rule name is the only thing
            // that separates them.
            var intensityGroup = new RuleActionGroup<NodeProposal>();
            // Receives the rule that rejects certain reflector changer elements by their unique
            // name.
            var specialGroup = new RuleActionGroup<NodeProposal>();

            // Adds the two reject rules for weak signal: one checked against the predecessor, and
            // one, for leaves only, checked toward the successor.
            this.CreateRules_AnyPath_LightIntensityThreshold(intensityGroup);
            // Adds the nested reflector-changer rule whose inner disjunction lists the rejected
            // element names.
            this.CreateRules_AnyPath_SpecialCases(specialGroup);

            // The Rule(name, group) constructor used here takes no predicate, unlike the path
            // rules in CreateRules. The intensity rules therefore run for every proposal that
            // reaches the All Nodes rule.
            group.Actions.Add(new Rule<NodeProposal>("Light Intensity Thresholds", intensityGroup));
            // Added after the intensity wrapper, so in list order the special cases come second
            // within All Nodes.
            group.Actions.Add(new Rule<NodeProposal>("Special Cases", specialGroup));
        }

        /// <summary>
        /// CreateRules_AnyPath_LightIntensityThreshold method.
        /// </summary>
        /// 
        /// <param name="group"> The group. </param>
        private void CreateRules_AnyPath_LightIntensityThreshold(RuleActionGroup<NodeProposal> group)
        {
            // Rejects a proposal whose incoming signal is too weak. CreateNegated flips
            // NC-HasMinSignalFromPredecessor, so NA-Reject fires exactly when the minimum is not
            // met. The Threshold travels as the string 0.01, which the condition must parse.
            // Example: a predecessor signal of 0.005 is below 0.01, so the condition is false, its
            // negation is true, and the proposal is rejected. A signal of 0.3 meets the minimum
            // and this rule does nothing. There is no leaf test here, so leaves pass through this
            // check as well as the next rule.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "Light Intensity Rule (Intermediate)",
                Predicate = Conditions.CreateNegated("NC-HasMinSignalFromPredecessor", new RuleVariable("Threshold", "0.01")),
                Consequent = Actions.Create("NA-Reject")
            });

            // Second check, for leaves only. The conjunction needs NC-HasNoSuccessors and a
            // negated NC-HasMinSignalTowardSuccessor before NA-Reject runs, so a node with
            // successors never matches it. Example: a leaf passing 0.2 onward is kept; a leaf
            // passing 0.004 is rejected. Its threshold, again the string 0.01, is written
            // separately from the one above. Changing one leaves the other in place, so leaves and
            // inner nodes would then be cut at different levels.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "Light Intensity Rule (Leafs)",
                Predicate = new RuleConjunction<NodeProposal>
                    (
                    Conditions.Create("NC-HasNoSuccessors"),
                    Conditions.CreateNegated("NC-HasMinSignalTowardSuccessor",
                        new RuleVariable("Threshold", "0.01"),
                        new RuleVariable("SuccessorId", string.Empty))
                    ),
                Consequent = Actions.Create("NA-Reject")
            });
        }

        /// <summary>
        /// CreateRules_AnyPath_SpecialCases method.
        /// </summary>
        /// 
        /// <param name="group"> The group. </param>
        private void CreateRules_AnyPath_SpecialCases(RuleActionGroup<NodeProposal> group)
        {
            // Nested rejection. The outer predicate matches proposals of the reflector changer
            // component, and only those reach the inner rule, which tests the changer element's
            // unique name. The RuleDisjunction lists three exact names, and any one of them leads
            // to NA-Reject. To exclude another element, add one more
            // NC-HasChangerElementUniqueName condition to the disjunction. Its full unique name
            // goes in as a plain string, so it must match character for character.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "Exclude Reflector Changer Elements",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.ReflectorChanger.Id)),
                Consequent = new RuleActionGroup<NodeProposal>(
                    new Rule<NodeProposal>()
                    {
                        Name = "ApoTome Calibration Cubes",
                        Predicate = new RuleDisjunction<NodeProposal>(
                            Conditions.Create("NC-HasChangerElementUniqueName",
                                new RuleVariable("UniqueName", "Reflector.424930-0000-000")),
                            Conditions.Create("NC-HasChangerElementUniqueName",
                                new RuleVariable("UniqueName", "Reflector.424930-9901-000")),
                            Conditions.Create("NC-HasChangerElementUniqueName",
                                new RuleVariable("UniqueName", "Reflector.424930-9902-000"))),
                        Consequent = Actions.Create("NA-Reject")
                    }
                    )
            });
        }
        #endregion

///////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
// Transmitted Light Path
///////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        #region LightManager rules - transmitted light path

        /// <summary>
        /// CreateRules_TransmittedLightPath method.
        /// </summary>
        ///
        /// <param name="group"> The group. </param>
        private void CreateRules_TransmittedLightPath(RuleActionGroup<NodeProposal> group)
        {
            // Two transmitted-light subgroups: one for lamp recognition and one for contrast
            // changers.
            var lightSourceGroup = new RuleActionGroup<NodeProposal>();
            var contrastGroup = new RuleActionGroup<NodeProposal>();

            // Adds one rule per lamp component id; each match marks the proposal as a white-light
            // source.
            this.CreateRules_TransmittedLightPath_LightSourceRecognition(lightSourceGroup);
            // Adds rules for the two contrast-changer components, whose elements contribute
            // contrast types and a name token.
            this.CreateRules_TransmittedLightPath_ContrastMethodSupport(contrastGroup);

            // Source recognition is wrapped before contrast support, matching the order of the
            // builder calls above.
            group.Actions.Add(new Rule<NodeProposal>("Light Source Recognition", lightSourceGroup));
            group.Actions.Add(new Rule<NodeProposal>("Contrast Method Support", contrastGroup));
        }

        /// <summary>
        /// CreateRules_TransmittedLightPath_LightSourceRecognition method.
        /// </summary>
        /// 
        /// <param name="group"> The group. </param>
        private void CreateRules_TransmittedLightPath_LightSourceRecognition(RuleActionGroup<NodeProposal> group)
        {
            // Every light-source rule in this group has the same form: a component-id test, then
            // an action group that first sets the node type and then adds a tag. NodeType.Source
            // goes through ToString, so NA-ChangeNodeType receives the enum member name Source.
            // This first rule matches the transmitted-light halogen lamp id.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "Halogen Lamp",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.TLHalogenLamp.Id)
                    ),
                Consequent = new RuleActionGroup<NodeProposal>(
                    Actions.Create("NA-ChangeNodeType",
                        new RuleVariable("NodeType", NodeType.Source.ToString())),
                    Actions.Create("NA-AddTag",
                        new RuleVariable("Tag", "LightSource.WhiteLight"))
                    )
            });

            // Second transmitted lamp component id. Its consequent is the same pair of actions, so
            // a match turns the proposal into a white-light Source node exactly as the halogen
            // rule does.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "REO Lamp",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.ReoTLLamp.Id)
                    ),
                Consequent = new RuleActionGroup<NodeProposal>(
                    Actions.Create("NA-ChangeNodeType",
                        new RuleVariable("NodeType", NodeType.Source.ToString())),
                    Actions.Create("NA-AddTag",
                        new RuleVariable("Tag", "LightSource.WhiteLight"))
                    )
            });

            // Another lamp component with the same Source and LightSource.WhiteLight consequent.
            // Each lamp needs its own rule because NC-HasComponentId is given a single id.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "DL 450 Lamp",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.DL450Lamp.Id)
                    ),
                Consequent = new RuleActionGroup<NodeProposal>(
                    Actions.Create("NA-ChangeNodeType",
                        new RuleVariable("NodeType", NodeType.Source.ToString())),
                    Actions.Create("NA-AddTag",
                        new RuleVariable("Tag", "LightSource.WhiteLight"))
                    )
            });

            // Generic transmitted lamp id. Its left and right variants are distinct ids and get
            // their own rules below.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "Other Lamp",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.TLOtherLamp.Id)
                    ),
                Consequent = new RuleActionGroup<NodeProposal>(
                    Actions.Create("NA-ChangeNodeType",
                        new RuleVariable("NodeType", NodeType.Source.ToString())),
                    Actions.Create("NA-AddTag",
                        new RuleVariable("Tag", "LightSource.WhiteLight"))
                    )
            });

            // Left-mounted lamp variant, with the same consequent as the other lamps.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "Other Lamp Left",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.TLOtherLampLeft.Id)
                    ),
                Consequent = new RuleActionGroup<NodeProposal>(
                    Actions.Create("NA-ChangeNodeType",
                        new RuleVariable("NodeType", NodeType.Source.ToString())),
                    Actions.Create("NA-AddTag",
                        new RuleVariable("Tag", "LightSource.WhiteLight"))
                    )
            });

            // Right-mounted variant, the last source rule of the transmitted path. A lamp id
            // missing from this list is not made a Source by the transmitted group.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "Other Lamp Right",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.TLOtherLampRight.Id)
                    ),
                Consequent = new RuleActionGroup<NodeProposal>(
                    Actions.Create("NA-ChangeNodeType",
                        new RuleVariable("NodeType", NodeType.Source.ToString())),
                    Actions.Create("NA-AddTag",
                        new RuleVariable("Tag", "LightSource.WhiteLight"))
                    )
            });
        }

        /// <summary>
        /// CreateRules_TransmittedLightPath_ContrastMethodSupport method.
        /// </summary>
        /// 
        /// <param name="group"> The group. </param>
        private void CreateRules_TransmittedLightPath_ContrastMethodSupport(RuleActionGroup<NodeProposal> group)
        {
            // The condenser contrast changer's consequent group holds a nested rule and a plain
            // action. The nested rule adds contrast types taken from the changer element itself
            // (NA-AddChangerElementContrastTypes gets no variables), but only for elements typed
            // CondenserContrast. NA-AddChangerElementNameToken sits outside that nested rule, so
            // it is not limited by the element-type check.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "Condenser Contrast Changer",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.CondenserContrastChanger.Id)
                    ),
                Consequent = new RuleActionGroup<NodeProposal>(
                    new Rule<NodeProposal>()
                    {
                        Name = "Contrast Configurations",
                        Predicate = Conditions.Create("NC-HasChangerElementType",
                            new RuleVariable("ChangerElementType", ChangerElementType.CondenserContrast.ToString())
                            ),
                        Consequent = Actions.Create("NA-AddChangerElementContrastTypes")
                    },

                    //
                    // Unique MTB Device Names
                    //

                    Actions.Create("NA-AddChangerElementNameToken")
                    )
            });

            // A second contrast changer component, handled exactly like the condenser one,
            // including the CondenserContrast element-type check. Its contrast positions must be
            // typed CondenserContrast to contribute contrast types; every element still gets the
            // name token.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "DL 450 Contrast Changer",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.DL450ContrastChanger.Id)
                    ),
                Consequent = new RuleActionGroup<NodeProposal>(
                    new Rule<NodeProposal>()
                    {
                        Name = "Contrast Configurations",
                        Predicate = Conditions.Create("NC-HasChangerElementType",
                            new RuleVariable("ChangerElementType", ChangerElementType.CondenserContrast.ToString())
                            ),
                        Consequent = Actions.Create("NA-AddChangerElementContrastTypes")
                    },

                    //
                    // Unique MTB Device Names
                    //

                    Actions.Create("NA-AddChangerElementNameToken")
                    )
            });
        }
        #endregion

///////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
// Reflected Light Path
///////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        #region LightManager rules - reflected light path

        /// <summary>
        /// CreateRules_ReflectedLightPath method.
        /// </summary>
        ///
        /// <param name="group"> The group. </param>
        private void CreateRules_ReflectedLightPath(RuleActionGroup<NodeProposal> group)
        {
            // Five subgroups for the reflected path, each filled by its own builder and then
            // wrapped under a named rule.
            var lightSourceGroup = new RuleActionGroup<NodeProposal>();
            var lightJointGroup = new RuleActionGroup<NodeProposal>();
            var confocalDeviceGroup = new RuleActionGroup<NodeProposal>();
            var contrastGroup = new RuleActionGroup<NodeProposal>();
            var fluorescenceGroup = new RuleActionGroup<NodeProposal>();

            // Lamps, LEDs and laser lines become Source nodes; FRAP-related proposals are rejected
            // in the same subgroup.
            this.CreateRules_ReflectedLightPath_LightSourceRecognition(lightSourceGroup);
            // Only beam combiners, which become Joint nodes.
            this.CreateRules_ReflectedLightPath_LightJointRecognition(lightJointGroup);
            // Shared builder. CreateRules_ObservationPath calls the same method, so confocal tags
            // are added for both reflected and observation proposals. Each call creates its own
            // rule objects, but editing the method changes both paths.
            this.CreateRules_ReflectedLightPath_ObservationPath_ConfocalDeviceRecognition(confocalDeviceGroup);
            // Also shared with the observation path. The objective and reflector contrast rules,
            // including their Reflector tags, are built twice, once for each group.
            this.CreateRules_ReflectedLightPath_ObservationPath_ContrastMethodSupport(contrastGroup);
            // Reflected fluorescence uses its own builder, separate from
            // CreateRules_ObservationPath_FluorescenceSupport. The two overlap on the reflector
            // changers, the beamsplitter changer, one filter changer and the confocal dichroic
            // changer. Excitation-filter tags come only from this builder, and emission-filter
            // tags only from the observation one.
            this.CreateRules_ReflectedLightPath_FluorescenceSupport(fluorescenceGroup);

            // Wrapped in the order sources, joints, confocal devices, contrast, fluorescence. Each
            // wrapper uses the condition-free constructor, so the only gate is the Reflected
            // light-path condition on the enclosing top-level rule.
            group.Actions.Add(new Rule<NodeProposal>("Light Source Recognition", lightSourceGroup));
            group.Actions.Add(new Rule<NodeProposal>("Light Joint Recognition", lightJointGroup));
            group.Actions.Add(new Rule<NodeProposal>("Confocal Device Recognition", confocalDeviceGroup));
            group.Actions.Add(new Rule<NodeProposal>("Contrast Method Support", contrastGroup));
            group.Actions.Add(new Rule<NodeProposal>("Fluorescence Support", fluorescenceGroup));
        }

        /// <summary>
        /// CreateRules_ReflectedLightPath_LightSourceRecognition method.
        /// </summary>
        /// 
        /// <param name="group"> The group. </param>
        private void CreateRules_ReflectedLightPath_LightSourceRecognition(RuleActionGroup<NodeProposal> group)
        {
            // Reflected-light halogen lamp, with the same Source plus LightSource.WhiteLight
            // actions the transmitted lamps use. The reflected group repeats this pattern for
            // every white-light source below; only the component id changes.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "Halogen Lamp",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.RLHalogenLamp.Id)
                    ),
                Consequent = new RuleActionGroup<NodeProposal>(
                    Actions.Create("NA-ChangeNodeType",
                        new RuleVariable("NodeType", NodeType.Source.ToString())),
                    Actions.Create("NA-AddTag",
                        new RuleVariable("Tag", "LightSource.WhiteLight"))
                    )
            });

            // Reflected counterpart of a transmitted lamp, listed under its own reflected
            // component id.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "REO Lamp",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.ReoRLLamp.Id)
                    ),
                Consequent = new RuleActionGroup<NodeProposal>(
                    Actions.Create("NA-ChangeNodeType",
                        new RuleVariable("NodeType", NodeType.Source.ToString())),
                    Actions.Create("NA-AddTag",
                        new RuleVariable("Tag", "LightSource.WhiteLight"))
                    )
            });

            // An LED component id that receives LightSource.WhiteLight. The tag comes only from
            // this rule's own NA-AddTag action, not from anything about the device.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "REO FL LED",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.ReoFlLED.Id)
                    ),
                Consequent = new RuleActionGroup<NodeProposal>(
                    Actions.Create("NA-ChangeNodeType",
                        new RuleVariable("NodeType", NodeType.Source.ToString())),
                    Actions.Create("NA-AddTag",
                        new RuleVariable("Tag", "LightSource.WhiteLight"))
                    )
            });

            // Second id of the same LED component family, handled the same way.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "REO FL LED 2",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.ReoFlLED2.Id)
                    ),
                Consequent = new RuleActionGroup<NodeProposal>(
                    Actions.Create("NA-ChangeNodeType",
                        new RuleVariable("NodeType", NodeType.Source.ToString())),
                    Actions.Create("NA-AddTag",
                        new RuleVariable("Tag", "LightSource.WhiteLight"))
                    )
            });

            // Generic reflected lamp. Its left, right and general variants follow as separate ids.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "Other Lamp",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.RLOtherLamp.Id)
                    ),
                Consequent = new RuleActionGroup<NodeProposal>(
                    Actions.Create("NA-ChangeNodeType",
                        new RuleVariable("NodeType", NodeType.Source.ToString())),
                    Actions.Create("NA-AddTag",
                        new RuleVariable("Tag", "LightSource.WhiteLight"))
                    )
            });

            // Left-mounted reflected lamp variant.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "Other Lamp Left",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.RLOtherLampLeft.Id)
                    ),
                Consequent = new RuleActionGroup<NodeProposal>(
                    Actions.Create("NA-ChangeNodeType",
                        new RuleVariable("NodeType", NodeType.Source.ToString())),
                    Actions.Create("NA-AddTag",
                        new RuleVariable("Tag", "LightSource.WhiteLight"))
                    )
            });

            // Right-mounted reflected lamp variant.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "Other Lamp Right",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.RLOtherLampRight.Id)
                    ),
                Consequent = new RuleActionGroup<NodeProposal>(
                    Actions.Create("NA-ChangeNodeType",
                        new RuleVariable("NodeType", NodeType.Source.ToString())),
                    Actions.Create("NA-AddTag",
                        new RuleVariable("Tag", "LightSource.WhiteLight"))
                    )
            });

            // General other-lamp id. It sits only in the reflected group, so it becomes a Source
            // only for proposals on a reflected path.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "Other Lamp General",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.OtherLampGeneral.Id)
                    ),
                Consequent = new RuleActionGroup<NodeProposal>(
                    Actions.Create("NA-ChangeNodeType",
                        new RuleVariable("NodeType", NodeType.Source.ToString())),
                    Actions.Create("NA-AddTag",
                        new RuleVariable("Tag", "LightSource.WhiteLight"))
                    )
            });

            // External lamp, treated as a white-light source like the built-in lamps.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "External Lamp",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.ExtLamp.Id)
                    ),
                Consequent = new RuleActionGroup<NodeProposal>(
                    Actions.Create("NA-ChangeNodeType",
                        new RuleVariable("NodeType", NodeType.Source.ToString())),
                    Actions.Create("NA-AddTag",
                        new RuleVariable("Tag", "LightSource.WhiteLight"))
                    )
            });

            // Fluorescence lamp component, also tagged LightSource.WhiteLight rather than
            // Monochromatic.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "Fluorescence Lamp",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.FluoLamp.Id)
                    ),
                Consequent = new RuleActionGroup<NodeProposal>(
                    Actions.Create("NA-ChangeNodeType",
                        new RuleVariable("NodeType", NodeType.Source.ToString())),
                    Actions.Create("NA-AddTag",
                        new RuleVariable("Tag", "LightSource.WhiteLight"))
                    )
            });

            // First of two related lamp ids, matched separately; the next rule covers the second.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "HXP CAN Lamp",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.HXP120CAN.Id)
                    ),
                Consequent = new RuleActionGroup<NodeProposal>(
                    Actions.Create("NA-ChangeNodeType",
                        new RuleVariable("NodeType", NodeType.Source.ToString())),
                    Actions.Create("NA-AddTag",
                        new RuleVariable("Tag", "LightSource.WhiteLight"))
                    )
            });

            // Second of the two related lamp ids, with the same Source and white-light actions.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "HXP CAN V Lamp",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.HXP120V.Id)
                    ),
                Consequent = new RuleActionGroup<NodeProposal>(
                    Actions.Create("NA-ChangeNodeType",
                        new RuleVariable("NodeType", NodeType.Source.ToString())),
                    Actions.Create("NA-AddTag",
                        new RuleVariable("Tag", "LightSource.WhiteLight"))
                    )
            });

            // Another other-lamp id, recognised as white-light by component id. The LED rule two
            // below works by device type instead.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "Colibri Other Lamp",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.RLOtherLampColibri.Id)
                    ),
                Consequent = new RuleActionGroup<NodeProposal>(
                    Actions.Create("NA-ChangeNodeType",
                        new RuleVariable("NodeType", NodeType.Source.ToString())),
                    Actions.Create("NA-AddTag",
                        new RuleVariable("Tag", "LightSource.WhiteLight"))
                    )
            });

            // Last white-light component id of the reflected group. The rules after it switch to
            // the monochromatic tag or to rejection.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "VivaTome Other Lamp",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.OtherLampVivaTome.Id)
                    ),
                Consequent = new RuleActionGroup<NodeProposal>(
                    Actions.Create("NA-ChangeNodeType",
                        new RuleVariable("NodeType", NodeType.Source.ToString())),
                    Actions.Create("NA-AddTag",
                        new RuleVariable("Tag", "LightSource.WhiteLight"))
                    )
            });

            // Matches by device type rather than component id. The variable holds the
            // AssemblyQualifiedName of FluorescenceLED, which includes the assembly's name,
            // version, culture and public key token. The string therefore changes if that type
            // moves to another assembly or its assembly version changes. Matching proposals become
            // Source nodes tagged LightSource.Monochromatic instead of WhiteLight.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "Colibri LEDs",
                Predicate = Conditions.Create("NC-HasDeviceType",
                    new RuleVariable("DeviceType", typeof(FluorescenceLED).AssemblyQualifiedName)
                    ),
                Consequent = new RuleActionGroup<NodeProposal>(
                    Actions.Create("NA-ChangeNodeType",
                        new RuleVariable("NodeType", NodeType.Source.ToString())),
                    Actions.Create("NA-AddTag",
                        new RuleVariable("Tag", "LightSource.Monochromatic"))
                    )
            });

            // A light source matched by component id but tagged monochromatic, like the LED rule
            // before it. Its excitation filter is a separate component, handled in the
            // fluorescence builder.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "Sutter Lambda DG",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.SutterLambdaDG.Id)
                    ),
                Consequent = new RuleActionGroup<NodeProposal>(
                    Actions.Create("NA-ChangeNodeType",
                        new RuleVariable("NodeType", NodeType.Source.ToString())),
                    Actions.Create("NA-AddTag",
                        new RuleVariable("Tag", "LightSource.Monochromatic"))
                    )
            });

            // Rejects AOTF proposals whose function is FRAP; AOTFFunctions.FRAP reaches the
            // condition through ToString. The laser-line rule that follows matches on device type
            // alone and has no FRAP test of its own, so the FRAP exclusion for those lines lives
            // only here.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "AOTF with FRAP Function",
                Predicate = Conditions.Create("NC-HasAOTFFunction",
                    new RuleVariable("Function", AOTFFunctions.FRAP.ToString())
                    ),
                Consequent = Actions.Create("NA-Reject")
            });

            // AOTF laser lines, matched by the AssemblyQualifiedName of LaserLine as resolved
            // through the using directives. Each becomes a monochromatic Source node.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "AOTF Laser Lines",
                Predicate = Conditions.Create("NC-HasDeviceType",
                    new RuleVariable("DeviceType", typeof(LaserLine).AssemblyQualifiedName)
                    ),
                Consequent = new RuleActionGroup<NodeProposal>(
                    Actions.Create("NA-ChangeNodeType",
                        new RuleVariable("NodeType", NodeType.Source.ToString())),
                    Actions.Create("NA-AddTag",
                        new RuleVariable("Tag", "LightSource.Monochromatic"))
                    )
            });

            // Rejects the FRAP laser port by component id, the second FRAP-related rejection in
            // this group. It adds no tags.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "FRAP Laser Port",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.FRAPLaserPort.Id)
                    ),
                Consequent = Actions.Create("NA-Reject")
            });

            // Laser lines of a second kind, whose type is named through the full MtbRt namespace
            // path rather than the imports. The AssemblyQualifiedName string is therefore built
            // from that exact type. Same Source and monochromatic consequent as the AOTF lines.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "RT Laser Lines",
                Predicate = Conditions.Create("NC-HasDeviceType",
                    new RuleVariable("DeviceType", typeof(Zenlelio.Micro.Devices.MtbRt.LaserLine).AssemblyQualifiedName)
                    ),
                Consequent = new RuleActionGroup<NodeProposal>(
                    Actions.Create("NA-ChangeNodeType",
                        new RuleVariable("NodeType", NodeType.Source.ToString())),
                    Actions.Create("NA-AddTag",
                        new RuleVariable("Tag", "LightSource.Monochromatic"))
                    )
            });
        }

        /// <summary>
        /// CreateRules_ReflectedLightPath_LightJointRecognition method.
        /// </summary>
        /// 
        /// <param name="group"> The group. </param>
        private void CreateRules_ReflectedLightPath_LightJointRecognition(RuleActionGroup<NodeProposal> group)
        {
            // The only rule in the class that sets NodeType.Joint. Beam combiners are matched by
            // the AssemblyQualifiedName of their type, and only the node type changes; no tag is
            // added.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "Beam Combiners",
                Predicate = Conditions.Create("NC-HasDeviceType",
                    new RuleVariable("DeviceType", typeof(BeamCombiner).AssemblyQualifiedName)
                    ),
                Consequent = Actions.Create("NA-ChangeNodeType",
                    new RuleVariable("NodeType", NodeType.Joint.ToString()))
            });
        }

        /// <summary>
        /// CreateRules_ReflectedLightPath_ObservationPath_ConfocalDeviceRecognition method.
        /// </summary>
        /// 
        /// <param name="group"> The group. </param>
        private void CreateRules_ReflectedLightPath_ObservationPath_ConfocalDeviceRecognition(RuleActionGroup<NodeProposal> group)
        {
            // First confocal device, matched by component id. Two NA-AddTag actions run in
            // sequence: a device-specific SpecialDevice tag, then the generic
            // SpecialDevice.Confocal. Code can test for any confocal device through that one
            // shared tag. This builder runs for both the reflected and the observation groups.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "Yokogawa CSU",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.CSUSpinningDisk.Id)
                    ),
                Consequent = new RuleActionGroup<NodeProposal>(
                    Actions.Create("NA-AddTag",
                        new RuleVariable("Tag", "SpecialDevice.YokogawaCSU")),
                    Actions.Create("NA-AddTag",
                        new RuleVariable("Tag", "SpecialDevice.Confocal"))
                    )
            });

            // This special device gets only its own SpecialDevice tag. Unlike the rules before and
            // after it, it does not receive SpecialDevice.Confocal.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "ApoTome",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.ApoTome.Id)
                    ),
                Consequent = Actions.Create("NA-AddTag",
                    new RuleVariable("Tag", "SpecialDevice.ApoTome"))
            });

            // Second confocal device, with its own SpecialDevice tag plus SpecialDevice.Confocal,
            // the same two-tag shape as the first.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "VivaTome",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.VivaTome.Id)
                    ),
                Consequent = new RuleActionGroup<NodeProposal>(
                    Actions.Create("NA-AddTag",
                        new RuleVariable("Tag", "SpecialDevice.VivaTome")),
                    Actions.Create("NA-AddTag",
                        new RuleVariable("Tag", "SpecialDevice.Confocal"))
                    )
            });
        }

        /// <summary>
        /// CreateRules_ReflectedLightPath_ObservationPath_ContrastMethodSupport method.
        /// </summary>
        /// 
        /// <param name="group"> The group. </param>
        private void CreateRules_ReflectedLightPath_ObservationPath_ContrastMethodSupport(RuleActionGroup<NodeProposal> group)
        {
            // The outer predicate matches the objective changer component. The inner rule uses the
            // Context variants, NC-HasContextChangerElementType and Actions.CreateContext, which
            // no other rule here uses. It checks for Objective elements and then runs
            // NA-AddContextChangerElementContrastTypes. The Consequent is a single Rule rather
            // than a RuleActionGroup, so there is no name-token action for this changer.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "Objective Changer",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.ObjectiveChanger.Id)
                    ),
                Consequent = new Rule<NodeProposal>()
                {
                    Name = "Objective Configurations",
                    Predicate = Conditions.Create("NC-HasContextChangerElementType",
                        new RuleVariable("ChangerElementType", ChangerElementType.Objective.ToString())
                        ),
                    Consequent = Actions.CreateContext("NA-AddContextChangerElementContrastTypes")
                }
            });

            // Reflector changer contrast handling. Reflector Present has no Predicate and adds the
            // bare Reflector tag. Empty elements get TransmittedBrightField plus Reflector.Empty.
            // CondenserContrast elements get their own contrast types, and also
            // TransmittedBrightField when the changer has no empty element. Reflector elements get
            // TransmittedBrightField, Reflector.Filterset and a band tag. Example: a filter set
            // with three wavelength areas meets Minimum 2 and becomes Reflector.MultiBand; one
            // area gives Reflector.SingleBand. The name token action is not limited by element
            // type.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "Reflector Changer",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.ReflectorChanger.Id)
                    ),
                Consequent = new RuleActionGroup<NodeProposal>(
                    new Rule<NodeProposal>()
                    {
                        Name = "Reflector Present",
                        Consequent = Actions.Create("NA-AddTag",
                            new RuleVariable("Tag", "Reflector"))
                    },
                    new Rule<NodeProposal>()
                    {
                        Name = "Empty Configurations",
                        Predicate = Conditions.Create("NC-HasChangerElementType",
                            new RuleVariable("ChangerElementType", ChangerElementType.Empty.ToString())),
                        Consequent = new RuleActionGroup<NodeProposal>(
                            Actions.Create("NA-AddContrastType",
                                new RuleVariable("ContrastTypes", ContrastTypes.BrightField.ToString())),
                            Actions.Create("NA-AddTag",
                                new RuleVariable("Tag", "Reflector.Empty"))
                            )
                    },
                    new Rule<NodeProposal>()
                    {
                        Name = "Contrast Configurations",
                        Predicate = Conditions.Create("NC-HasChangerElementType",
                            new RuleVariable("ChangerElementType", ChangerElementType.CondenserContrast.ToString())),
                        Consequent = Actions.Create("NA-AddChangerElementContrastTypes")
                    },
                    new Rule<NodeProposal>()
                    {
                        Name = "Contrast Configurations for TL BrightField",
                        Predicate = new RuleConjunction<NodeProposal>(
                            Conditions.Create("NC-HasChangerElementType",
                                new RuleVariable("ChangerElementType", ChangerElementType.CondenserContrast.ToString())),
                            Conditions.CreateNegated("NC-HasAnyEmptyReflectorElement")
                            ),
                        Consequent = Actions.Create("NA-AddContrastType",
                            new RuleVariable("ContrastTypes", ContrastTypes.BrightField.ToString()))
                    },
                    new Rule<NodeProposal>()
                    {
                        Name = "Reflector Configurations",
                        Predicate = Conditions.Create("NC-HasChangerElementType",
                            new RuleVariable("ChangerElementType", ChangerElementType.Reflector.ToString())),
                        Consequent = new RuleActionGroup<NodeProposal>(
                            Actions.Create("NA-AddContrastType",
                                new RuleVariable("ContrastTypes", ContrastTypes.BrightField.ToString())),
                            Actions.Create("NA-AddTag",
                                new RuleVariable("Tag", "Reflector.Filterset")),

                            //
                            // Composed Reflector Class
                            // Reflector.Filterset -> Reflector.MultiBand | Reflector.SingleBand
                            //

                            new Rule<NodeProposal>()
                            {
                                Name = "Single And Multi Band Passes",
                                Predicate = Conditions.Create("NC-HasMinWavelengthAreas",
                                    new RuleVariable("Minimum", "2")),
                                Consequent = Actions.Create("NA-AddTag",
                                    new RuleVariable("Tag", "Reflector.MultiBand")),
                                Alternative = Actions.Create("NA-AddTag",
                                    new RuleVariable("Tag", "Reflector.SingleBand"))
                            }
                            )
                    },

                    //
                    // Unique MTB Device Names
                    //

                    Actions.Create("NA-AddChangerElementNameToken")
                    )
            });

            // Same structure as the first reflector changer rule, but without the predicate-free
            // Reflector Present rule. Proposals from this component get no bare Reflector tag from
            // this group; Empty, CondenserContrast and Reflector elements are handled as above.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "Reflector Changer 2",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.ReflectorChanger2.Id)
                    ),
                Consequent = new RuleActionGroup<NodeProposal>(
                    new Rule<NodeProposal>()
                    {
                        Name = "Empty Configurations",
                        Predicate = Conditions.Create("NC-HasChangerElementType",
                            new RuleVariable("ChangerElementType", ChangerElementType.Empty.ToString())),
                        Consequent = new RuleActionGroup<NodeProposal>(
                            Actions.Create("NA-AddContrastType",
                                new RuleVariable("ContrastTypes", ContrastTypes.BrightField.ToString())),
                            Actions.Create("NA-AddTag",
                                new RuleVariable("Tag", "Reflector.Empty"))
                            )
                    },
                    new Rule<NodeProposal>()
                    {
                        Name = "Contrast Configurations",
                        Predicate = Conditions.Create("NC-HasChangerElementType",
                            new RuleVariable("ChangerElementType", ChangerElementType.CondenserContrast.ToString())),
                        Consequent = Actions.Create("NA-AddChangerElementContrastTypes")
                    },
                    new Rule<NodeProposal>()
                    {
                        Name = "Contrast Configurations for TL BrightField",
                        Predicate = new RuleConjunction<NodeProposal>(
                            Conditions.Create("NC-HasChangerElementType",
                                new RuleVariable("ChangerElementType", ChangerElementType.CondenserContrast.ToString())),
                            Conditions.CreateNegated("NC-HasAnyEmptyReflectorElement")
                            ),
                        Consequent = Actions.Create("NA-AddContrastType",
                            new RuleVariable("ContrastTypes", ContrastTypes.BrightField.ToString()))
                    },
                    new Rule<NodeProposal>()
                    {
                        Name = "Reflector Configurations",
                        Predicate = Conditions.Create("NC-HasChangerElementType",
                            new RuleVariable("ChangerElementType", ChangerElementType.Reflector.ToString())),
                        Consequent = new RuleActionGroup<NodeProposal>(
                            Actions.Create("NA-AddContrastType",
                                new RuleVariable("ContrastTypes", ContrastTypes.BrightField.ToString())),
                            Actions.Create("NA-AddTag",
                                new RuleVariable("Tag", "Reflector.Filterset")),

                            //
                            // Composed Reflector Class
                            // Reflector.Filterset -> Reflector.MultiBand | Reflector.SingleBand
                            //

                            new Rule<NodeProposal>()
                            {
                                Name = "Single And Multi Band Passes",
                                Predicate = Conditions.Create("NC-HasMinWavelengthAreas",
                                    new RuleVariable("Minimum", "2")),
                                Consequent = Actions.Create("NA-AddTag",
                                    new RuleVariable("Tag", "Reflector.MultiBand")),
                                Alternative = Actions.Create("NA-AddTag",
                                    new RuleVariable("Tag", "Reflector.SingleBand"))
                            }
                            )
                    },

                    //
                    // Unique MTB Device Names
                    //

                    Actions.Create("NA-AddChangerElementNameToken")
                    )
            });
        }

        /// <summary>
        /// CreateRules_ReflectedLightPath_FluorescenceSupport method.
        /// </summary>
        /// 
        /// <param name="group"> The group. </param>
        private void CreateRules_ReflectedLightPath_FluorescenceSupport(RuleActionGroup<NodeProposal> group)
        {
            // Reflected-path fluorescence rule for the reflector changer. The contrast group of
            // the same path already adds Reflector.Filterset, the band tag and the name token for
            // these elements, and this rule adds them again. Whether the repeated tags collapse
            // into one is up to the NA-AddTag and NA-AddChangerElementNameToken actions. Example:
            // a one-area filter set receives Reflector.SingleBand from both groups.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "Reflector Changer",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.ReflectorChanger.Id)
                    ),
                Consequent = new RuleActionGroup<NodeProposal>(
                    new Rule<NodeProposal>()
                    {
                        Name = "Reflector Configurations",
                        Predicate = Conditions.Create("NC-HasChangerElementType",
                            new RuleVariable("ChangerElementType", ChangerElementType.Reflector.ToString())),
                        Consequent = new RuleActionGroup<NodeProposal>(
                            Actions.Create("NA-AddTag",
                                new RuleVariable("Tag", "Reflector.Filterset")),

                            //
                            // Composed Reflector Class
                            // Reflector.Filterset -> Reflector.MultiBand | Reflector.SingleBand
                            //

                            new Rule<NodeProposal>()
                            {
                                Name = "Single And Multi Band Passes",
                                Predicate = Conditions.Create("NC-HasMinWavelengthAreas",
                                    new RuleVariable("Minimum", "2")),
                                Consequent = Actions.Create("NA-AddTag",
                                    new RuleVariable("Tag", "Reflector.MultiBand")),
                                Alternative = Actions.Create("NA-AddTag",
                                    new RuleVariable("Tag", "Reflector.SingleBand"))
                            }
                            )
                    },

                    //
                    // Unique MTB Device Names
                    //

                    Actions.Create("NA-AddChangerElementNameToken")
                    )
            });

            // The same fluorescence tagging for the second reflector changer component, mirroring
            // its contrast rule in the same path.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "Reflector Changer 2",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.ReflectorChanger2.Id)
                    ),
                Consequent = new RuleActionGroup<NodeProposal>(
                    new Rule<NodeProposal>()
                    {
                        Name = "Reflector Configurations",
                        Predicate = Conditions.Create("NC-HasChangerElementType",
                            new RuleVariable("ChangerElementType", ChangerElementType.Reflector.ToString())),
                        Consequent = new RuleActionGroup<NodeProposal>(
                            Actions.Create("NA-AddTag",
                                new RuleVariable("Tag", "Reflector.Filterset")),

                            //
                            // Composed Reflector Class
                            // Reflector.Filterset -> Reflector.MultiBand | Reflector.SingleBand
                            //

                            new Rule<NodeProposal>()
                            {
                                Name = "Single And Multi Band Passes",
                                Predicate = Conditions.Create("NC-HasMinWavelengthAreas",
                                    new RuleVariable("Minimum", "2")),
                                Consequent = Actions.Create("NA-AddTag",
                                    new RuleVariable("Tag", "Reflector.MultiBand")),
                                Alternative = Actions.Create("NA-AddTag",
                                    new RuleVariable("Tag", "Reflector.SingleBand"))
                            }
                            )
                    },

                    //
                    // Unique MTB Device Names
                    //

                    Actions.Create("NA-AddChangerElementNameToken")
                    )
            });

            // Excitation filter changer. Its SpectralInfluencer elements get
            // ExcitationFilter.Filter first, then a band tag from the nested rule. Two or more
            // wavelength areas give ExcitationFilter.MultiBand; otherwise the Alternative gives
            // ExcitationFilter.SingleBand. Example: a triple-band filter with three areas becomes
            // MultiBand. Elements of other types get only the name token.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "Excitation Filter Changer (Pollux)",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.ExcitationFilterChanger.Id)
                    ),
                Consequent = new RuleActionGroup<NodeProposal>(
                    new Rule<NodeProposal>()
                    {
                        Name = "Spectral Influencer Configurations",
                        Predicate = Conditions.Create("NC-HasChangerElementType",
                            new RuleVariable("ChangerElementType", ChangerElementType.SpectralInfluencer.ToString())),
                        Consequent = new RuleActionGroup<NodeProposal>(
                            Actions.Create("NA-AddTag",
                                new RuleVariable("Tag", "ExcitationFilter.Filter")),

                            //
                            // Composed Filter Related
                            // ExcitationFilter.Filter -> ExcitationFilter.MultiBand | ExcitationFilter.SingleBand
                            //

                            new Rule<NodeProposal>()
                            {
                                Name = "Single And Multi Band Passes",
                                Predicate = Conditions.Create("NC-HasMinWavelengthAreas",
                                    new RuleVariable("Minimum", "2")),
                                Consequent = Actions.Create("NA-AddTag",
                                    new RuleVariable("Tag", "ExcitationFilter.MultiBand")),
                                Alternative = Actions.Create("NA-AddTag",
                                    new RuleVariable("Tag", "ExcitationFilter.SingleBand"))
                            }
                            )
                    },

                    //
                    // Unique MTB Device Names
                    //

                    Actions.Create("NA-AddChangerElementNameToken")
                    )
            });

            // The nested Beamsplitters rule has no Predicate and a single DichroicMirror tag
            // action. The outer SpectralInfluencer check is what limits that tag to spectral
            // elements of this changer. The name token action sits outside and is not limited by
            // element type.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "Beamsplitter Changer (Pollux)",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.BeamsplitterChanger.Id)
                    ),
                Consequent = new RuleActionGroup<NodeProposal>(
                    new Rule<NodeProposal>()
                    {
                        Name = "Spectral Influencer Configurations",
                        Predicate = Conditions.Create("NC-HasChangerElementType",
                            new RuleVariable("ChangerElementType", ChangerElementType.SpectralInfluencer.ToString())),
                        Consequent = new Rule<NodeProposal>()
                        {
                            Name = "Beamsplitters",
                            Consequent = Actions.Create("NA-AddTag",
                                new RuleVariable("Tag", "DichroicMirror"))
                        }
                    },

                    //
                    // Unique MTB Device Names
                    //

                    Actions.Create("NA-AddChangerElementNameToken")
                    )
            });

            // Filter changer of the second confocal device. Its Reflector-typed elements get
            // Reflector.Filterset and a band tag; other element types get only the name token.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "VivaTome Filter Changer",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.VivaTomeFilterChanger.Id)
                    ),
                Consequent = new RuleActionGroup<NodeProposal>(
                    new Rule<NodeProposal>()
                    {
                        Name = "Reflector Configurations",
                        Predicate = Conditions.Create("NC-HasChangerElementType",
                            new RuleVariable("ChangerElementType", ChangerElementType.Reflector.ToString())),
                        Consequent = new RuleActionGroup<NodeProposal>(
                            Actions.Create("NA-AddTag",
                                new RuleVariable("Tag", "Reflector.Filterset")),

                            //
                            // Composed Reflector Class
                            // Reflector.Filterset -> Reflector.MultiBand | Reflector.SingleBand
                            //

                            new Rule<NodeProposal>()
                            {
                                Name = "Single And Multi Band Passes",
                                Predicate = Conditions.Create("NC-HasMinWavelengthAreas",
                                    new RuleVariable("Minimum", "2")),
                                Consequent = Actions.Create("NA-AddTag",
                                    new RuleVariable("Tag", "Reflector.MultiBand")),
                                Alternative = Actions.Create("NA-AddTag",
                                    new RuleVariable("Tag", "Reflector.SingleBand"))
                            }
                            )
                    },

                    //
                    // Unique MTB Device Names
                    //

                    Actions.Create("NA-AddChangerElementNameToken")
                    )
            });

            // A transmitted-light external filterwheel, listed in the reflected fluorescence
            // group. Its elements are tested for ReflectedExcitationFilter, and matching ones get
            // ExcitationFilter.Filter plus the band tag. The whole group runs only under the
            // Reflected path rule, so this wheel is tagged only when its proposal lies on a
            // reflected path.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "Transmitted Light External Filterwheel",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.TLExternalFilterwheel.Id)
                    ),
                Consequent = new RuleActionGroup<NodeProposal>(
                    new Rule<NodeProposal>()
                    {
                        Name = "Excitation Filter Configurations",
                        Predicate = Conditions.Create("NC-HasChangerElementType",
                            new RuleVariable("ChangerElementType", ChangerElementType.ReflectedExcitationFilter.ToString())),
                        Consequent = new RuleActionGroup<NodeProposal>(
                            Actions.Create("NA-AddTag",
                                new RuleVariable("Tag", "ExcitationFilter.Filter")),

                            //
                            // Composed Filter Related
                            // ExcitationFilter.Filter -> ExcitationFilter.MultiBand | ExcitationFilter.SingleBand
                            //

                            new Rule<NodeProposal>()
                            {
                                Name = "Single And Multi Band Passes",
                                Predicate = Conditions.Create("NC-HasMinWavelengthAreas",
                                    new RuleVariable("Minimum", "2")),
                                Consequent = Actions.Create("NA-AddTag",
                                    new RuleVariable("Tag", "ExcitationFilter.MultiBand")),
                                Alternative = Actions.Create("NA-AddTag",
                                    new RuleVariable("Tag", "ExcitationFilter.SingleBand"))
                            }
                            )
                    },

                    //
                    // Unique MTB Device Names
                    //

                    Actions.Create("NA-AddChangerElementNameToken")
                    )
            });

            // First of two reflected-light external filterwheel ids. Its ReflectedExcitationFilter
            // elements are tagged like the other excitation filters.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "Reflected Light External Filterwheel (Mic)",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.RLExternalFilterwheelMic.Id)
                    ),
                Consequent = new RuleActionGroup<NodeProposal>(
                    new Rule<NodeProposal>()
                    {
                        Name = "Excitation Filter Configurations",
                        Predicate = Conditions.Create("NC-HasChangerElementType",
                            new RuleVariable("ChangerElementType", ChangerElementType.ReflectedExcitationFilter.ToString())),
                        Consequent = new RuleActionGroup<NodeProposal>(
                            Actions.Create("NA-AddTag",
                                new RuleVariable("Tag", "ExcitationFilter.Filter")),

                            //
                            // Composed Filter Related
                            // ExcitationFilter.Filter -> ExcitationFilter.MultiBand | ExcitationFilter.SingleBand
                            //

                            new Rule<NodeProposal>()
                            {
                                Name = "Single And Multi Band Passes",
                                Predicate = Conditions.Create("NC-HasMinWavelengthAreas",
                                    new RuleVariable("Minimum", "2")),
                                Consequent = Actions.Create("NA-AddTag",
                                    new RuleVariable("Tag", "ExcitationFilter.MultiBand")),
                                Alternative = Actions.Create("NA-AddTag",
                                    new RuleVariable("Tag", "ExcitationFilter.SingleBand"))
                            }
                            )
                    },

                    //
                    // Unique MTB Device Names
                    //

                    Actions.Create("NA-AddChangerElementNameToken")
                    )
            });

            // Second reflected-light external filterwheel id, with an identical consequent; only
            // the component id differs.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "Reflected Light External Filterwheel (Lamp)",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.RLExternalFilterwheelLamp.Id)
                    ),
                Consequent = new RuleActionGroup<NodeProposal>(
                    new Rule<NodeProposal>()
                    {
                        Name = "Excitation Filter Configurations",
                        Predicate = Conditions.Create("NC-HasChangerElementType",
                            new RuleVariable("ChangerElementType", ChangerElementType.ReflectedExcitationFilter.ToString())),
                        Consequent = new RuleActionGroup<NodeProposal>(
                            Actions.Create("NA-AddTag",
                                new RuleVariable("Tag", "ExcitationFilter.Filter")),

                            //
                            // Composed Filter Related
                            // ExcitationFilter.Filter -> ExcitationFilter.MultiBand | ExcitationFilter.SingleBand
                            //

                            new Rule<NodeProposal>()
                            {
                                Name = "Single And Multi Band Passes",
                                Predicate = Conditions.Create("NC-HasMinWavelengthAreas",
                                    new RuleVariable("Minimum", "2")),
                                Consequent = Actions.Create("NA-AddTag",
                                    new RuleVariable("Tag", "ExcitationFilter.MultiBand")),
                                Alternative = Actions.Create("NA-AddTag",
                                    new RuleVariable("Tag", "ExcitationFilter.SingleBand"))
                            }
                            )
                    },

                    //
                    // Unique MTB Device Names
                    //

                    Actions.Create("NA-AddChangerElementNameToken")
                    )
            });

            // Dichroic changer of the first confocal device. Elements typed ConfocalDichroicMirror
            // get the DichroicMirror tag. The observation group tags the same component the same
            // way and also makes it a Fork node.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "Yokogawa CSU Dichroic Changer",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.CSUDichroicChanger.Id)
                    ),
                Consequent = new RuleActionGroup<NodeProposal>(
                    new Rule<NodeProposal>()
                    {
                        Name = "Dichroic Beam Splitter Configurations",
                        Predicate = Conditions.Create("NC-HasChangerElementType",
                            new RuleVariable("ChangerElementType", ChangerElementType.ConfocalDichroicMirror.ToString())),
                        Consequent = Actions.Create("NA-AddTag",
                            new RuleVariable("Tag", "DichroicMirror"))
                    },

                    //
                    // Unique MTB Device Names
                    //

                    Actions.Create("NA-AddChangerElementNameToken")
                    )
            });

            // Excitation filter of the monochromatic source from the source rules. Two sibling
            // rules give the same tags, one for ReflectedExcitationFilter elements and one for
            // SpectralInfluencer elements. An element of either type gets ExcitationFilter.Filter
            // plus its band tag. Example: a single-area SpectralInfluencer element fails Minimum 2
            // and gets ExcitationFilter.SingleBand.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "Sutter Lambda DG Excitation Filter",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.SutterLambdaDGExcitationFilter.Id)
                    ),
                Consequent = new RuleActionGroup<NodeProposal>(
                    new Rule<NodeProposal>()
                    {
                        Name = "Excitation Filter Configurations",
                        Predicate = Conditions.Create("NC-HasChangerElementType",
                            new RuleVariable("ChangerElementType", ChangerElementType.ReflectedExcitationFilter.ToString())),
                        Consequent = new RuleActionGroup<NodeProposal>(
                            Actions.Create("NA-AddTag",
                                new RuleVariable("Tag", "ExcitationFilter.Filter")),

                            //
                            // Composed Filter Related
                            // ExcitationFilter.Filter -> ExcitationFilter.MultiBand | ExcitationFilter.SingleBand
                            //

                            new Rule<NodeProposal>()
                            {
                                Name = "Single And Multi Band Passes",
                                Predicate = Conditions.Create("NC-HasMinWavelengthAreas",
                                    new RuleVariable("Minimum", "2")),
                                Consequent = Actions.Create("NA-AddTag",
                                    new RuleVariable("Tag", "ExcitationFilter.MultiBand")),
                                Alternative = Actions.Create("NA-AddTag",
                                    new RuleVariable("Tag", "ExcitationFilter.SingleBand"))
                            }
                            )
                    },
                    new Rule<NodeProposal>()
                    {
                        Name = "Spectral Influencer Configurations",
                        Predicate = Conditions.Create("NC-HasChangerElementType",
                            new RuleVariable("ChangerElementType", ChangerElementType.SpectralInfluencer.ToString())),
                        Consequent = new RuleActionGroup<NodeProposal>(
                            Actions.Create("NA-AddTag",
                                new RuleVariable("Tag", "ExcitationFilter.Filter")),

                            //
                            // Composed Filter Related
                            // ExcitationFilter.Filter -> ExcitationFilter.MultiBand | ExcitationFilter.SingleBand
                            //

                            new Rule<NodeProposal>()
                            {
                                Name = "Single And Multi Band Passes",
                                Predicate = Conditions.Create("NC-HasMinWavelengthAreas",
                                    new RuleVariable("Minimum", "2")),
                                Consequent = Actions.Create("NA-AddTag",
                                    new RuleVariable("Tag", "ExcitationFilter.MultiBand")),
                                Alternative = Actions.Create("NA-AddTag",
                                    new RuleVariable("Tag", "ExcitationFilter.SingleBand"))
                            }
                            )
                    },

                    //
                    // Unique MTB Device Names
                    //

                    Actions.Create("NA-AddChangerElementNameToken")
                    )
            });
        }
        #endregion

///////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
// Observation Path
///////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        #region LightManager rules - observation path

        /// <summary>
        /// CreateRules_ObservationPath method.
        /// </summary>
        ///
        /// <param name="group"> The group. </param>
        private void CreateRules_ObservationPath(RuleActionGroup<NodeProposal> group)
        {
            // Five observation subgroups. Sink and fork recognition take the place of the source
            // and joint groups of the reflected path.
            var lightSinkGroup = new RuleActionGroup<NodeProposal>();
            var lightForkGroup = new RuleActionGroup<NodeProposal>();
            var confocalDeviceGroup = new RuleActionGroup<NodeProposal>();
            var contrastGroup = new RuleActionGroup<NodeProposal>();
            var fluorescenceGroup = new RuleActionGroup<NodeProposal>();

            // Cameras become Sink nodes.
            this.CreateRules_ObservationPath_LightSinkRecognition(lightSinkGroup);
            // Four component ids become Fork nodes.
            this.CreateRules_ObservationPath_LightForkRecognition(lightForkGroup);
            // The same builder as in CreateRules_ReflectedLightPath, called again, so this group
            // holds its own copies of the confocal rules.
            this.CreateRules_ReflectedLightPath_ObservationPath_ConfocalDeviceRecognition(confocalDeviceGroup);
            // Also shared with the reflected path, so objective and reflector contrast types, the
            // Reflector tags and the band tags are produced for observation proposals too.
            this.CreateRules_ReflectedLightPath_ObservationPath_ContrastMethodSupport(contrastGroup);
            // Observation-specific fluorescence builder: emission filters, reflector changers,
            // beamsplitters, camera-port filterwheels and beam-splitting changers.
            this.CreateRules_ObservationPath_FluorescenceSupport(fluorescenceGroup);

            // Wrapped in the same order as the builder calls. Like the reflected wrappers, these
            // rules have no predicate, leaving the Observation light-path condition as the only
            // gate.
            group.Actions.Add(new Rule<NodeProposal>("Light Sink Recognition", lightSinkGroup));
            group.Actions.Add(new Rule<NodeProposal>("Light Fork Recognition", lightForkGroup));
            group.Actions.Add(new Rule<NodeProposal>("Confocal Device Recognition", confocalDeviceGroup));
            group.Actions.Add(new Rule<NodeProposal>("Contrast Method Support", contrastGroup));
            group.Actions.Add(new Rule<NodeProposal>("Fluorescence Support", fluorescenceGroup));
        }

        /// <summary>
        /// CreateRules_ObservationPath_LightSinkRecognition method.
        /// </summary>
        /// 
        /// <param name="group"> The group. </param>
        private void CreateRules_ObservationPath_LightSinkRecognition(RuleActionGroup<NodeProposal> group)
        {
            // A proposal whose device type matches ImagingDevice, compared by
            // AssemblyQualifiedName string, becomes a Sink node. This is the only rule in the
            // class that sets NodeType.Sink.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "Cameras",
                Predicate = Conditions.Create("NC-HasDeviceType",
                    new RuleVariable("DeviceType", typeof(ImagingDevice).AssemblyQualifiedName)
                    ),
                Consequent = Actions.Create("NA-ChangeNodeType",
                    new RuleVariable("NodeType", NodeType.Sink.ToString()))
            });
        }

        /// <summary>
        /// CreateRules_ObservationPath_LightForkRecognition method.
        /// </summary>
        /// 
        /// <param name="group"> The group. </param>
        private void CreateRules_ObservationPath_LightForkRecognition(RuleActionGroup<NodeProposal> group)
        {
            // Fork rules only change the node type and add no tags; element tagging for these
            // components happens in the fluorescence group. The first matches the two-camera
            // changer.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "Two TV Cameras Changer",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.TwoTVCamerasChanger.Id)
                    ),
                Consequent = Actions.Create("NA-ChangeNodeType",
                    new RuleVariable("NodeType", NodeType.Fork.ToString()))
            });

            // Double camera adapter, matched by a fixed component id with no element-level test.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "Double Camera Adapter",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.DoubleCameraAdapter.Id)
                    ),
                Consequent = Actions.Create("NA-ChangeNodeType",
                    new RuleVariable("NodeType", NodeType.Fork.ToString()))
            });

            // Changer form of the double camera adapter. The fluorescence group also tags its
            // BeamSplitter elements as DichroicMirror.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "Double Camera Adapter Changer",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.DoubleCameraAdapterChanger.Id)
                    ),
                Consequent = Actions.Create("NA-ChangeNodeType",
                    new RuleVariable("NodeType", NodeType.Fork.ToString()))
            });

            // The confocal dichroic changer is a Fork here. The reflected group only tags its
            // elements, so it gets both treatments only in the observation path.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "CSU Dichroic Changer",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.CSUDichroicChanger.Id)
                    ),
                Consequent = Actions.Create("NA-ChangeNodeType",
                    new RuleVariable("NodeType", NodeType.Fork.ToString()))
            });
        }

        /// <summary>
        /// CreateRules_ObservationPath_FluorescenceSupport method.
        /// </summary>
        /// 
        /// <param name="group"> The group. </param>
        private void CreateRules_ObservationPath_FluorescenceSupport(RuleActionGroup<NodeProposal> group)
        {
            // Reflector changer in the observation fluorescence group. It adds only the Filterset
            // and band tags plus the name token, with no contrast types; contrast for this
            // component comes from the shared contrast builder.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "Reflector Changer",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.ReflectorChanger.Id)
                    ),
                Consequent = new RuleActionGroup<NodeProposal>(
                    new Rule<NodeProposal>()
                    {
                        Name = "Reflector Configurations",
                        Predicate = Conditions.Create("NC-HasChangerElementType",
                            new RuleVariable("ChangerElementType", ChangerElementType.Reflector.ToString())),
                        Consequent = new RuleActionGroup<NodeProposal>(
                            Actions.Create("NA-AddTag",
                                new RuleVariable("Tag", "Reflector.Filterset")),

                            //
                            // Composed Reflector Class
                            // Reflector.Filterset -> Reflector.MultiBand | Reflector.SingleBand
                            //

                            new Rule<NodeProposal>()
                            {
                                Name = "Single And Multi Band Passes",
                                Predicate = Conditions.Create("NC-HasMinWavelengthAreas",
                                    new RuleVariable("Minimum", "2")),
                                Consequent = Actions.Create("NA-AddTag",
                                    new RuleVariable("Tag", "Reflector.MultiBand")),
                                Alternative = Actions.Create("NA-AddTag",
                                    new RuleVariable("Tag", "Reflector.SingleBand"))
                            }
                            )
                    },

                    //
                    // Unique MTB Device Names
                    //

                    Actions.Create("NA-AddChangerElementNameToken")
                    )
            });

            // Second reflector changer, tagged exactly like the first in this group.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "Reflector Changer 2",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.ReflectorChanger2.Id)
                    ),
                Consequent = new RuleActionGroup<NodeProposal>(
                    new Rule<NodeProposal>()
                    {
                        Name = "Reflector Configurations",
                        Predicate = Conditions.Create("NC-HasChangerElementType",
                            new RuleVariable("ChangerElementType", ChangerElementType.Reflector.ToString())),
                        Consequent = new RuleActionGroup<NodeProposal>(
                            Actions.Create("NA-AddTag",
                                new RuleVariable("Tag", "Reflector.Filterset")),

                            //
                            // Composed Reflector Class
                            // Reflector.Filterset -> Reflector.MultiBand | Reflector.SingleBand
                            //

                            new Rule<NodeProposal>()
                            {
                                Name = "Single And Multi Band Passes",
                                Predicate = Conditions.Create("NC-HasMinWavelengthAreas",
                                    new RuleVariable("Minimum", "2")),
                                Consequent = Actions.Create("NA-AddTag",
                                    new RuleVariable("Tag", "Reflector.MultiBand")),
                                Alternative = Actions.Create("NA-AddTag",
                                    new RuleVariable("Tag", "Reflector.SingleBand"))
                            }
                            )
                    },

                    //
                    // Unique MTB Device Names
                    //

                    Actions.Create("NA-AddChangerElementNameToken")
                    )
            });

            // Emission counterpart of the excitation filter changer in the reflected group.
            // SpectralInfluencer elements get EmissionFilter.Filter, then EmissionFilter.MultiBand
            // when they have two or more wavelength areas, or EmissionFilter.SingleBand otherwise.
            // Example: a filter with two areas meets Minimum 2 and becomes MultiBand.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "Emission Filter Changer (Pollux)",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.EmissionFilterChanger.Id)
                    ),
                Consequent = new RuleActionGroup<NodeProposal>(
                    new Rule<NodeProposal>()
                    {
                        Name = "Spectral Influencer Configurations",
                        Predicate = Conditions.Create("NC-HasChangerElementType",
                            new RuleVariable("ChangerElementType", ChangerElementType.SpectralInfluencer.ToString())),
                        Consequent = new RuleActionGroup<NodeProposal>(
                            Actions.Create("NA-AddTag",
                                new RuleVariable("Tag", "EmissionFilter.Filter")),

                            //
                            // Composed Filter Related
                            // EmissionFilter.Filter -> EmissionFilter.MultiBand | EmissionFilter.SingleBand
                            //

                            new Rule<NodeProposal>()
                            {
                                Name = "Single And Multi Band Passes",
                                Predicate = Conditions.Create("NC-HasMinWavelengthAreas",
                                    new RuleVariable("Minimum", "2")),
                                Consequent = Actions.Create("NA-AddTag",
                                    new RuleVariable("Tag", "EmissionFilter.MultiBand")),
                                Alternative = Actions.Create("NA-AddTag",
                                    new RuleVariable("Tag", "EmissionFilter.SingleBand"))
                            }
                            )
                    },

                    //
                    // Unique MTB Device Names
                    //

                    Actions.Create("NA-AddChangerElementNameToken")
                    )
            });

            // The same beamsplitter changer rule as in the reflected fluorescence group, so
            // DichroicMirror is added in both paths for this component's spectral elements.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "Beamsplitter Changer (Pollux)",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.BeamsplitterChanger.Id)
                    ),
                Consequent = new RuleActionGroup<NodeProposal>(
                    new Rule<NodeProposal>()
                    {
                        Name = "Spectral Influencer Configurations",
                        Predicate = Conditions.Create("NC-HasChangerElementType",
                            new RuleVariable("ChangerElementType", ChangerElementType.SpectralInfluencer.ToString())),
                        Consequent = new Rule<NodeProposal>()
                        {
                            Name = "Beamsplitters",
                            Consequent = Actions.Create("NA-AddTag",
                                new RuleVariable("Tag", "DichroicMirror"))
                        }
                    },

                    //
                    // Unique MTB Device Names
                    //

                    Actions.Create("NA-AddChangerElementNameToken")
                    )
            });

            // Filter changer of the second confocal device, repeated from the reflected group with
            // the same Reflector-element tags.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "VivaTome Filter Changer",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.VivaTomeFilterChanger.Id)
                    ),
                Consequent = new RuleActionGroup<NodeProposal>(
                    new Rule<NodeProposal>()
                    {
                        Name = "Reflector Configurations",
                        Predicate = Conditions.Create("NC-HasChangerElementType",
                            new RuleVariable("ChangerElementType", ChangerElementType.Reflector.ToString())),
                        Consequent = new RuleActionGroup<NodeProposal>(
                            Actions.Create("NA-AddTag",
                                new RuleVariable("Tag", "Reflector.Filterset")),

                            //
                            // Composed Reflector Class
                            // Reflector.Filterset -> Reflector.MultiBand | Reflector.SingleBand
                            //

                            new Rule<NodeProposal>()
                            {
                                Name = "Single And Multi Band Passes",
                                Predicate = Conditions.Create("NC-HasMinWavelengthAreas",
                                    new RuleVariable("Minimum", "2")),
                                Consequent = Actions.Create("NA-AddTag",
                                    new RuleVariable("Tag", "Reflector.MultiBand")),
                                Alternative = Actions.Create("NA-AddTag",
                                    new RuleVariable("Tag", "Reflector.SingleBand"))
                            }
                            )
                    },

                    //
                    // Unique MTB Device Names
                    //

                    Actions.Create("NA-AddChangerElementNameToken")
                    )
            });

            // Left emission filter changer of the first confocal device. Elements typed
            // ReflectedEmissionFilter get EmissionFilter.Filter plus a band tag.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "Yokogawa CSU Emission Filter (Left) Changer",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.CSUFilterChangerLeft.Id)
                    ),
                Consequent = new RuleActionGroup<NodeProposal>(
                    new Rule<NodeProposal>()
                    {
                        Name = "Emission Filter Configurations",
                        Predicate = Conditions.Create("NC-HasChangerElementType",
                            new RuleVariable("ChangerElementType", ChangerElementType.ReflectedEmissionFilter.ToString())),
                        Consequent = new RuleActionGroup<NodeProposal>(
                            Actions.Create("NA-AddTag",
                                new RuleVariable("Tag", "EmissionFilter.Filter")),

                            //
                            // Composed Filter Related
                            // EmissionFilter.Filter -> EmissionFilter.MultiBand | EmissionFilter.SingleBand
                            //

                            new Rule<NodeProposal>()
                            {
                                Name = "Single And Multi Band Passes",
                                Predicate = Conditions.Create("NC-HasMinWavelengthAreas",
                                    new RuleVariable("Minimum", "2")),
                                Consequent = Actions.Create("NA-AddTag",
                                    new RuleVariable("Tag", "EmissionFilter.MultiBand")),
                                Alternative = Actions.Create("NA-AddTag",
                                    new RuleVariable("Tag", "EmissionFilter.SingleBand"))
                            }
                            )
                    },

                    //
                    // Unique MTB Device Names
                    //

                    Actions.Create("NA-AddChangerElementNameToken")
                    )
            });

            // Top-mounted counterpart of the previous rule with identical actions; only the
            // component id differs.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "Yokogawa CSU Emission Filter (Top) Changer",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.CSUFilterChangerTop.Id)
                    ),
                Consequent = new RuleActionGroup<NodeProposal>(
                    new Rule<NodeProposal>()
                    {
                        Name = "Emission Filter Configurations",
                        Predicate = Conditions.Create("NC-HasChangerElementType",
                            new RuleVariable("ChangerElementType", ChangerElementType.ReflectedEmissionFilter.ToString())),
                        Consequent = new RuleActionGroup<NodeProposal>(
                            Actions.Create("NA-AddTag",
                                new RuleVariable("Tag", "EmissionFilter.Filter")),

                            //
                            // Composed Filter Related
                            // EmissionFilter.Filter -> EmissionFilter.MultiBand | EmissionFilter.SingleBand
                            //

                            new Rule<NodeProposal>()
                            {
                                Name = "Single And Multi Band Passes",
                                Predicate = Conditions.Create("NC-HasMinWavelengthAreas",
                                    new RuleVariable("Minimum", "2")),
                                Consequent = Actions.Create("NA-AddTag",
                                    new RuleVariable("Tag", "EmissionFilter.MultiBand")),
                                Alternative = Actions.Create("NA-AddTag",
                                    new RuleVariable("Tag", "EmissionFilter.SingleBand"))
                            }
                            )
                    },

                    //
                    // Unique MTB Device Names
                    //

                    Actions.Create("NA-AddChangerElementNameToken")
                    )
            });

            // Camera-port external filterwheel, left side. The consequent of its element-type rule
            // is the band rule alone. Its ReflectedEmissionFilter elements therefore get
            // EmissionFilter.MultiBand or EmissionFilter.SingleBand without the
            // EmissionFilter.Filter tag that the changer rules above add first. Example: one
            // wavelength area gives only EmissionFilter.SingleBand.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "Camera Port External Filterwheel (Left)",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.ExternalFilterwheelSideportChangerLeft.Id)
                    ),
                Consequent = new RuleActionGroup<NodeProposal>(
                    new Rule<NodeProposal>()
                    {
                        Name = "Emission Filter Configurations",
                        Predicate = Conditions.Create("NC-HasChangerElementType",
                            new RuleVariable("ChangerElementType", ChangerElementType.ReflectedEmissionFilter.ToString())),
                        Consequent = new Rule<NodeProposal>()
                        {
                            Name = "Single And Multi Band Passes",
                            Predicate = Conditions.Create("NC-HasMinWavelengthAreas", new RuleVariable("Minimum", "2")),
                            Consequent = Actions.Create("NA-AddTag", new RuleVariable("Tag", "EmissionFilter.MultiBand")),
                            Alternative = Actions.Create("NA-AddTag", new RuleVariable("Tag", "EmissionFilter.SingleBand"))
                        }
                    },

                    //
                    // Unique MTB Device Names
                    //

                    Actions.Create("NA-AddChangerElementNameToken")
                    )
            });

            // Right-side camera-port filterwheel, with the same band-only tagging as the left one.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "Camera Port External Filterwheel (Right)",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.ExternalFilterwheelSideportChangerRight.Id)
                    ),
                Consequent = new RuleActionGroup<NodeProposal>(
                    new Rule<NodeProposal>()
                    {
                        Name = "Emission Filter Configurations",
                        Predicate = Conditions.Create("NC-HasChangerElementType",
                            new RuleVariable("ChangerElementType", ChangerElementType.ReflectedEmissionFilter.ToString())),
                        Consequent = new Rule<NodeProposal>()
                        {
                            Name = "Single And Multi Band Passes",
                            Predicate = Conditions.Create("NC-HasMinWavelengthAreas", new RuleVariable("Minimum", "2")),
                            Consequent = Actions.Create("NA-AddTag", new RuleVariable("Tag", "EmissionFilter.MultiBand")),
                            Alternative = Actions.Create("NA-AddTag", new RuleVariable("Tag", "EmissionFilter.SingleBand"))
                        }
                    },

                    //
                    // Unique MTB Device Names
                    //

                    Actions.Create("NA-AddChangerElementNameToken")
                    )
            });

            // Top tube filterwheel, again with band tags only for ReflectedEmissionFilter
            // elements.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "Camera Port External Filterwheel (Top)",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.ExternalFilterwheelTubeTop.Id)
                    ),
                Consequent = new RuleActionGroup<NodeProposal>(
                    new Rule<NodeProposal>()
                    {
                        Name = "Emission Filter Configurations",
                        Predicate = Conditions.Create("NC-HasChangerElementType",
                            new RuleVariable("ChangerElementType", ChangerElementType.ReflectedEmissionFilter.ToString())),
                        Consequent = new Rule<NodeProposal>()
                        {
                            Name = "Single And Multi Band Passes",
                            Predicate = Conditions.Create("NC-HasMinWavelengthAreas", new RuleVariable("Minimum", "2")),
                            Consequent = Actions.Create("NA-AddTag", new RuleVariable("Tag", "EmissionFilter.MultiBand")),
                            Alternative = Actions.Create("NA-AddTag", new RuleVariable("Tag", "EmissionFilter.SingleBand"))
                        }
                    },

                    //
                    // Unique MTB Device Names
                    //

                    Actions.Create("NA-AddChangerElementNameToken")
                    )
            });

            // Double camera adapter changer. Elements typed BeamSplitter are tagged
            // DichroicMirror, while the fork group, wrapped earlier in this path, makes the
            // component a Fork node.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "Double Camera Adapter Changer",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.DoubleCameraAdapterChanger.Id)
                    ),
                Consequent = new RuleActionGroup<NodeProposal>(
                    new Rule<NodeProposal>()
                    {
                        Name = "Color Beam Splitter Configurations",
                        Predicate = Conditions.Create("NC-HasChangerElementType",
                            new RuleVariable("ChangerElementType", ChangerElementType.BeamSplitter.ToString())),
                        Consequent = Actions.Create("NA-AddTag",
                            new RuleVariable("Tag", "DichroicMirror"))
                    },

                    //
                    // Unique MTB Device Names
                    //

                    Actions.Create("NA-AddChangerElementNameToken")
                    )
            });

            // Two-camera changer, with the same BeamSplitter test and DichroicMirror tag. It also
            // becomes a Fork node through the fork group.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "2TV Cameras Changer",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.TwoTVCamerasChanger.Id)
                    ),
                Consequent = new RuleActionGroup<NodeProposal>(
                    new Rule<NodeProposal>()
                    {
                        Name = "Dichroic Beam Splitter Configurations",
                        Predicate = Conditions.Create("NC-HasChangerElementType",
                            new RuleVariable("ChangerElementType", ChangerElementType.BeamSplitter.ToString())),
                        Consequent = Actions.Create("NA-AddTag",
                            new RuleVariable("Tag", "DichroicMirror"))
                    },

                    //
                    // Unique MTB Device Names
                    //

                    Actions.Create("NA-AddChangerElementNameToken")
                    )
            });

            // Confocal dichroic changer, mirroring its rule in the reflected fluorescence group.
            // Its ConfocalDichroicMirror elements are tagged DichroicMirror in both paths, and the
            // component becomes a Fork only in the observation path.
            group.Actions.Add(new Rule<NodeProposal>()
            {
                Name = "Yokogawa CSU Dichroic Changer",
                Predicate = Conditions.Create("NC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.CSUDichroicChanger.Id)
                    ),
                Consequent = new RuleActionGroup<NodeProposal>(
                    new Rule<NodeProposal>()
                    {
                        Name = "Dichroic Beam Splitter Configurations",
                        Predicate = Conditions.Create("NC-HasChangerElementType",
                            new RuleVariable("ChangerElementType", ChangerElementType.ConfocalDichroicMirror.ToString())),
                        Consequent = Actions.Create("NA-AddTag",
                            new RuleVariable("Tag", "DichroicMirror"))
                    },

                    //
                    // Unique MTB Device Names
                    //

                    Actions.Create("NA-AddChangerElementNameToken")
                    )
            });
        }
        #endregion

        #endregion
    }
}
