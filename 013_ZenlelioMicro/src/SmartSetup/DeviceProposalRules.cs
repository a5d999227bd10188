/*
 * Assembles a fixed tree of proposal rules for automatic microscope configuration, keyed on
 * component ids and, in one case, on a device type. CreateRules builds five action groups, fills
 * each through its own private helper, and wraps every group in a named top-level rule appended to
 * the inherited Rules list. Each leaf rule pairs a condition from Conditions.Create with a
 * consequent from Actions.Create; both are chosen by string keys such as DC-HasComponentId or
 * DA-OpenShutter and are given RuleVariable name-value pairs. Enum and boolean arguments are
 * turned into invariant strings first, so every variable value passed in is text. The constructor
 * only supplies the two factories, so rules exist only after CreateRules has been called.
 */
using System;

using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.MtbRt;
using ColibriMode = Zenlelio.Micro.Devices.Mtb.ColibriMode;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.SmartSetup
{
    /// <summary>
    /// Specializes the generic rule collection for DeviceProposal, so every condition, action and
    /// group built here is typed to DeviceProposal and the five top-level rules end up in the
    /// inherited Rules list.
    /// </summary>
    public class DeviceProposalRules : RuleCollection<DeviceProposal>
    {
        #region Construction ...

        /// <summary>
        /// Being a const, this string is copied at compile time into every assembly that reads it,
        /// so a change to its value only reaches those assemblies once they are rebuilt.
        /// </summary>
        public const string PersistenceElement = "DeviceRules";

        /// <summary>
        /// Hands the base class a fresh DeviceProposalConditions and DeviceProposalActions instance
        /// and does nothing else, so a newly constructed collection holds no rules from this class
        /// until CreateRules runs.
        /// </summary>
        public DeviceProposalRules() : base(new DeviceProposalConditions(), new DeviceProposalActions()) { }

        #endregion

        #region Methods ...

        /// <summary>
        /// Not to use in connection with the constructor, because then the same rules will be created over and over again
        /// </summary>
        public void CreateRules()
        {
            // Every call builds brand-new groups and appends five more rules without clearing
            // Rules first, so calling it twice on one instance leaves ten top-level rules, two
            // with each name; call it exactly once per instance.
            RuleActionGroup<DeviceProposal> shutters         = new RuleActionGroup<DeviceProposal>();
            RuleActionGroup<DeviceProposal> changerPositions = new RuleActionGroup<DeviceProposal>();
            RuleActionGroup<DeviceProposal> contrastMethods  = new RuleActionGroup<DeviceProposal>();
            RuleActionGroup<DeviceProposal> filters          = new RuleActionGroup<DeviceProposal>();
            RuleActionGroup<DeviceProposal> lightSources     = new RuleActionGroup<DeviceProposal>();

            // Each helper fills only the group passed to it, adding leaf rules in the order they
            // appear in that helper, so the sequence of actions inside a group follows the source
            // order of its blocks.
            CreateRules_Shutters(shutters);
            CreateRules_PortChangers(changerPositions);
            CreateRules_ContrastMethods(contrastMethods);
            CreateRules_Filters(filters);            
            CreateRules_LightSources(lightSources);

            // The groups are wrapped as named top-level rules and appended in this fixed order;
            // the display names need not match the helper names, for example the contrast group is
            // registered as Condenser Contrast. Unlike the leaf rules, these wrappers are given no
            // predicate of their own.
            Rules.Add(new Rule<DeviceProposal>("Shutters",         shutters));
            Rules.Add(new Rule<DeviceProposal>("Port Changers",    changerPositions));
            Rules.Add(new Rule<DeviceProposal>("Condenser Contrast", contrastMethods));
            Rules.Add(new Rule<DeviceProposal>("Filters",          filters));
            Rules.Add(new Rule<DeviceProposal>("Light Sources",    lightSources));
        }

        /// <summary>
        /// Adds one leaf rule per shutter component, each checked through DC-HasComponentId with
        /// that shutter's id. The DA-OpenShutter action receives no variables, so unlike the laser
        /// shutter rules in the light source group, no target component is named in the action
        /// itself.
        /// </summary>
        private void CreateRules_Shutters(RuleActionGroup<DeviceProposal> group)
        {
            #region '*** Setup Shutters ***'

            // Every shutter rule repeats this shape and only the Name and the ComponentIds entry
            // vary, so supporting another shutter means adding one more block with its id.
            group.Actions.Add(new Rule<DeviceProposal> { Name       = "Transmitted Light Shutter",
                                                         Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.TLShutter.Id)),
                                                         Consequent = Actions.Create("DA-OpenShutter") });

            // Reflected light has its own shutter id, distinct from the transmitted light one, so
            // each light path's shutter is opened by a separate rule.
            group.Actions.Add(new Rule<DeviceProposal> { Name       = "Reflected Light Shutter",
                                                         Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.RLShutter.Id)),
                                                         Consequent = Actions.Create("DA-OpenShutter") });

            // The rule name here differs from the TubeShutter id it checks; the id in the
            // predicate is what the condition is given, while the name is only a label.
            group.Actions.Add(new Rule<DeviceProposal> { Name       = "Tube Shutter Shutter",
                                                         Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.TubeShutter.Id)),
                                                         Consequent = Actions.Create("DA-OpenShutter") });

            // The Colibri shutter is listed under the FLLEDShutter id, so when tracing this rule
            // search for that id rather than for the rule's display name.
            group.Actions.Add(new Rule<DeviceProposal> { Name       = "Colibri Shutter",
                                                         Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.FLLEDShutter.Id)),
                                                         Consequent = Actions.Create("DA-OpenShutter") });

            // This rule opens the laser module shutter through its own id; the light source group
            // also adds an IsClosed parameter variant for this same shutter when an AOTF or laser
            // port id is checked, so two groups address the one shutter.
            group.Actions.Add(new Rule<DeviceProposal> { Name       = "Laser Module Shutter",
                                                         Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.LaserModuleShutter.Id)),
                                                         Consequent = Actions.Create("DA-OpenShutter") });

            // The HXP CAN shutter is checked through the HXP120Shutter id; the display name and
            // the id name do not match.
            group.Actions.Add(new Rule<DeviceProposal> { Name       = "HXP CAN Shutter",
                                                         Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.HXP120Shutter.Id)),
                                                         Consequent = Actions.Create("DA-OpenShutter") });

            // This shutter id is separate from the CSU port changer, dichroic changer and emission
            // filter ids used later, so a CSU setup has rules in the shutter, port changer and
            // filter groups.
            group.Actions.Add(new Rule<DeviceProposal> { Name       = "Yokogawa CSU Shutter",
                                                         Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.CSUShutter.Id)),
                                                         Consequent = Actions.Create("DA-OpenShutter") });

            group.Actions.Add(new Rule<DeviceProposal> { Name       = "VivaTome Shutter",
                                                         Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.VivaTomeShutter.Id)),
                                                         Consequent = Actions.Create("DA-OpenShutter") });
                                                         
            // External shutters for transmitted and reflected light have ids separate from the
            // built-in shutters above, so each light path has one rule for its internal shutter
            // and another for its external one.
            group.Actions.Add(new Rule<DeviceProposal> { Name       = "Transmitted Light External Shutter",
                                                         Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.TLExternalShutter.Id)),
                                                         Consequent = Actions.Create("DA-OpenShutter") });

            group.Actions.Add(new Rule<DeviceProposal> { Name       = "Reflected Light External Shutter",
                                                         Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.RLExternalShutter.Id)),
                                                         Consequent = Actions.Create("DA-OpenShutter") });

            #endregion
        }

        /// <summary>
        /// Most changers here get DA-SelectAllChangerPositions, which takes no variables; the
        /// double camera adapter and the CSU port changer instead get a group of
        /// DA-SelectTypedChangerPositions actions, one per ChangerElementType, so only positions of
        /// those element types are named.
        /// </summary>
        private void CreateRules_PortChangers(RuleActionGroup<DeviceProposal> group)
        {
            #region '** Select All Changer Positions ***'

            // All ids in this region share the same variable-free action, so for these changers no
            // element type is passed and every position is requested.
            group.Actions.Add(new Rule<DeviceProposal> { Name       = "Baseport Changer",
                                                         Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.BaseportChanger.Id)),
                                                         Consequent = Actions.Create("DA-SelectAllChangerPositions") });

            group.Actions.Add(new Rule<DeviceProposal> { Name       = "Rearport Changer",
                                                         Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.RearportChanger.Id)),
                                                         Consequent = Actions.Create("DA-SelectAllChangerPositions") });

            group.Actions.Add(new Rule<DeviceProposal> { Name       = "Sideport Changer",
                                                         Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.SideportChanger.Id)),
                                                         Consequent = Actions.Create("DA-SelectAllChangerPositions") });

            group.Actions.Add(new Rule<DeviceProposal> { Name       = "Infinity Space Port Changer",
                                                         Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.InfinitySpacePortChanger.Id)),
                                                         Consequent = Actions.Create("DA-SelectAllChangerPositions") });

            // Lamp changers for both light paths are handled like port changers, with every
            // position selected rather than a typed subset.
            group.Actions.Add(new Rule<DeviceProposal> { Name       = "Transmitted Light Lamp Changer",
                                                         Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.TLLampChanger.Id)),
                                                         Consequent = Actions.Create("DA-SelectAllChangerPositions") });

            group.Actions.Add(new Rule<DeviceProposal> { Name       = "Reflected Light Lamp Changer",
                                                         Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.RLLampChanger.Id)),
                                                         Consequent = Actions.Create("DA-SelectAllChangerPositions") });

            // The tube and two-camera changers also select all positions; in this region only the
            // double camera adapter narrows the selection by element type.
            group.Actions.Add(new Rule<DeviceProposal> { Name       = "Tube Vis-Cam Changer",
                                                         Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.TubeVisCamChanger.Id)),
                                                         Consequent = Actions.Create("DA-SelectAllChangerPositions") });

            group.Actions.Add(new Rule<DeviceProposal> { Name       = "Two TV Cameras Changer",
                                                         Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.TwoTVCamerasChanger.Id)),
                                                         Consequent = Actions.Create("DA-SelectAllChangerPositions") });

            group.Actions.Add(new Rule<DeviceProposal> { Name       = "Two TV Vis-Cam Changer",
                                                         Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.TwoTVVisCamChanger.Id)),
                                                         Consequent = Actions.Create("DA-SelectAllChangerPositions") });

            // The consequent is a RuleActionGroup of three typed selections, CSUBackport,
            // NSOBFilter and CSUSideport, in that order. Each enum goes through
            // GetInvariantStringFromEnum so the ChangerElementType variable carries text, the same
            // way every variable in this class is passed.
            group.Actions.Add(new Rule<DeviceProposal> { Name       = "Double Camera Adapter Changer",
                                                         Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.DoubleCameraAdapterChanger.Id)),
                                                         Consequent = new RuleActionGroup<DeviceProposal>(Actions.Create("DA-SelectTypedChangerPositions", new RuleVariable("ChangerElementType", PropertyConverter.GetInvariantStringFromEnum(ChangerElementType.CSUBackport))),
                                                                                                          Actions.Create("DA-SelectTypedChangerPositions", new RuleVariable("ChangerElementType", PropertyConverter.GetInvariantStringFromEnum(ChangerElementType.NSOBFilter))),
                                                                                                          Actions.Create("DA-SelectTypedChangerPositions", new RuleVariable("ChangerElementType", PropertyConverter.GetInvariantStringFromEnum(ChangerElementType.CSUSideport)))) });

            // The camera port changer selects all positions; its external filterwheels are handled
            // separately in the filter group under their own ids.
            group.Actions.Add(new Rule<DeviceProposal> { Name       = "Camera Port Changer",
                                                         Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.CameraPortChanger.Id)),
                                                         Consequent = Actions.Create("DA-SelectAllChangerPositions") });

            #endregion

            #region '--- Yokogawa CSU Port Changer ---'

            // Same pattern as the double camera adapter but with only the two CSU element types,
            // CSUBackport then CSUSideport; NSOBFilter is not requested for this changer.
            group.Actions.Add(new Rule<DeviceProposal> { Name       = "Yokogawa CSU Port Changer",
                                                         Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.CSUPortChanger.Id)),
                                                         Consequent = new RuleActionGroup<DeviceProposal>(Actions.Create("DA-SelectTypedChangerPositions", new RuleVariable("ChangerElementType", PropertyConverter.GetInvariantStringFromEnum(ChangerElementType.CSUBackport))),
                                                                                                          Actions.Create("DA-SelectTypedChangerPositions", new RuleVariable("ChangerElementType", PropertyConverter.GetInvariantStringFromEnum(ChangerElementType.CSUSideport)))) });

            #endregion
        }

        /// <summary>
        /// Both contrast changers request only positions typed Fluochrom and, unlike most filter
        /// rules, add no DA-SelectEmptyChangerPositions action, so an empty position is not among
        /// what these rules ask for.
        /// </summary>
        private void CreateRules_ContrastMethods(RuleActionGroup<DeviceProposal> group)
        {
            // A single action is assigned straight to Consequent here rather than wrapped in a
            // RuleActionGroup, since only one element type is requested.
            group.Actions.Add(new Rule<DeviceProposal> { Name       = "Condenser Contrast Changer",
                                                         Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.CondenserContrastChanger.Id)),
                                                         Consequent = Actions.Create("DA-SelectTypedChangerPositions", new RuleVariable("ChangerElementType", PropertyConverter.GetInvariantStringFromEnum(ChangerElementType.Fluochrom)))});
            
            // The DL 450 changer gets exactly the same consequent as the condenser contrast
            // changer above, under its own id; the two blocks are independent copies.
            group.Actions.Add(new Rule<DeviceProposal> { Name       = "DL 450 Contrast Changer",
                                                         Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.DL450ContrastChanger.Id)),
                                                         Consequent = Actions.Create("DA-SelectTypedChangerPositions", new RuleVariable("ChangerElementType", PropertyConverter.GetInvariantStringFromEnum(ChangerElementType.Fluochrom)))});
        }

        /// <summary>
        /// Most filter rules put DA-SelectEmptyChangerPositions first and then one or two typed
        /// selections in one RuleActionGroup; the CSU dichroic changer, the VivaTome changer and
        /// the Sutter Lambda DG excitation filter are the exceptions and request typed positions
        /// only.
        /// </summary>
        private void CreateRules_Filters(RuleActionGroup<DeviceProposal> group)
        {
            #region '*** Select Filters ***'

            // For the first reflector changer the group asks for empty positions, then Fluochrom,
            // then Dichrome, three actions in that order.
            group.Actions.Add(new Rule<DeviceProposal>
            {
                Name       = "Reflector Changer",
                Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.ReflectorChanger.Id)),
                Consequent = new RuleActionGroup<DeviceProposal>(Actions.Create("DA-SelectEmptyChangerPositions"),
                                                                 Actions.Create("DA-SelectTypedChangerPositions", new RuleVariable("ChangerElementType", PropertyConverter.GetInvariantStringFromEnum(ChangerElementType.Fluochrom))),
                                                                 Actions.Create("DA-SelectTypedChangerPositions", new RuleVariable("ChangerElementType", PropertyConverter.GetInvariantStringFromEnum(ChangerElementType.Dichrome))))
            });
            // The second reflector changer uses an identical consequent under its own id, so a
            // change to one of these two blocks has to be copied to the other by hand.
            group.Actions.Add(new Rule<DeviceProposal>
            {
                Name       = "Reflector Changer 2",
                Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.ReflectorChanger2.Id)),
                Consequent = new RuleActionGroup<DeviceProposal>(Actions.Create("DA-SelectEmptyChangerPositions"),
                                                                 Actions.Create("DA-SelectTypedChangerPositions", new RuleVariable("ChangerElementType", PropertyConverter.GetInvariantStringFromEnum(ChangerElementType.Fluochrom))),
                                                                 Actions.Create("DA-SelectTypedChangerPositions", new RuleVariable("ChangerElementType", PropertyConverter.GetInvariantStringFromEnum(ChangerElementType.Dichrome))))
            });

            // The three Pollux changers that follow each pair the empty selection with the
            // ExcitationFilter element type, each keyed on its own component id.
            group.Actions.Add(new Rule<DeviceProposal>
            {
                Name       = "Excitation Filter Changer (Pollux)",
                Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.ExcitationFilterChanger.Id)),
                Consequent = new RuleActionGroup<DeviceProposal>(Actions.Create("DA-SelectEmptyChangerPositions"),
                                                                 Actions.Create("DA-SelectTypedChangerPositions", new RuleVariable("ChangerElementType", PropertyConverter.GetInvariantStringFromEnum(ChangerElementType.ExcitationFilter))))
            });

            group.Actions.Add(new Rule<DeviceProposal>
            {
                Name       = "Emission Filter Changer (Pollux)",
                Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.EmissionFilterChanger.Id)),
                Consequent = new RuleActionGroup<DeviceProposal>(Actions.Create("DA-SelectEmptyChangerPositions"),
                                                                 Actions.Create("DA-SelectTypedChangerPositions", new RuleVariable("ChangerElementType", PropertyConverter.GetInvariantStringFromEnum(ChangerElementType.ExcitationFilter))))
            });

            group.Actions.Add(new Rule<DeviceProposal>
            {
                Name       = "Beamsplitter Changer (Pollux)",
                Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.BeamsplitterChanger.Id)),
                Consequent = new RuleActionGroup<DeviceProposal>(Actions.Create("DA-SelectEmptyChangerPositions"),
                                                                 Actions.Create("DA-SelectTypedChangerPositions", new RuleVariable("ChangerElementType", PropertyConverter.GetInvariantStringFromEnum(ChangerElementType.ExcitationFilter))))
            });

            // Consequent takes either a lone action, as here where only Dichrome is requested, or
            // a RuleActionGroup as in the neighbouring rules.
            group.Actions.Add(new Rule<DeviceProposal>
            {
                Name       = "Yokogawa CSU Dichroic Changer",
                Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.CSUDichroicChanger.Id)),
                Consequent = Actions.Create("DA-SelectTypedChangerPositions", new RuleVariable("ChangerElementType", PropertyConverter.GetInvariantStringFromEnum(ChangerElementType.Dichrome)))
            });
            // The left and top CSU emission filter changers request empty positions and the
            // ExternalFilter type, the same pair the camera port filterwheels use further down.
            group.Actions.Add(new Rule<DeviceProposal>
            {
                Name       = "Yokogawa CSU Emission Filter (Left) Changer",
                Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.CSUFilterChangerLeft.Id)),
                Consequent = new RuleActionGroup<DeviceProposal>(Actions.Create("DA-SelectEmptyChangerPositions"),
                                                                 Actions.Create("DA-SelectTypedChangerPositions", new RuleVariable("ChangerElementType", PropertyConverter.GetInvariantStringFromEnum(ChangerElementType.ExternalFilter))))

            });
            // Identical in consequent to the left CSU filter changer; only the checked id differs.
            group.Actions.Add(new Rule<DeviceProposal>
            {
                Name       = "Yokogawa CSU Emission Filter (Top) Changer",
                Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.CSUFilterChangerTop.Id)),
                Consequent = new RuleActionGroup<DeviceProposal>(Actions.Create("DA-SelectEmptyChangerPositions"),
                                                                 Actions.Create("DA-SelectTypedChangerPositions", new RuleVariable("ChangerElementType", PropertyConverter.GetInvariantStringFromEnum(ChangerElementType.ExternalFilter))))
            });

            // No empty selection is requested here; Dichrome and then Filter are the only position
            // types asked for.
            group.Actions.Add(new Rule<DeviceProposal>
            {
                Name       = "VivaTome Filter Changer",
                Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.VivaTomeFilterChanger.Id)),
                Consequent = new RuleActionGroup<DeviceProposal>(Actions.Create("DA-SelectTypedChangerPositions", new RuleVariable("ChangerElementType", PropertyConverter.GetInvariantStringFromEnum(ChangerElementType.Dichrome))),
                                                                 Actions.Create("DA-SelectTypedChangerPositions", new RuleVariable("ChangerElementType", PropertyConverter.GetInvariantStringFromEnum(ChangerElementType.Filter))))
            });
            // The three external filterwheels for transmitted and reflected light all request
            // TLExternalFilter after the empty selection, each under its own component id.
            group.Actions.Add(new Rule<DeviceProposal>
            {
                Name       = "Transmitted Light External Filterwheel",
                Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.TLExternalFilterwheel.Id)),
                Consequent = new RuleActionGroup<DeviceProposal>(Actions.Create("DA-SelectEmptyChangerPositions"),
                                                                 Actions.Create("DA-SelectTypedChangerPositions", new RuleVariable("ChangerElementType", PropertyConverter.GetInvariantStringFromEnum(ChangerElementType.TLExternalFilter))))
            });
            group.Actions.Add(new Rule<DeviceProposal>
            {
                Name       = "Reflected Light External Filterwheel (Mic)",
                Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.RLExternalFilterwheelMic.Id)),
                Consequent = new RuleActionGroup<DeviceProposal>(Actions.Create("DA-SelectEmptyChangerPositions"),
                                                                 Actions.Create("DA-SelectTypedChangerPositions", new RuleVariable("ChangerElementType", PropertyConverter.GetInvariantStringFromEnum(ChangerElementType.TLExternalFilter))))
            });
            group.Actions.Add(new Rule<DeviceProposal>
            {
                Name       = "Reflected Light External Filterwheel (Lamp)",
                Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.RLExternalFilterwheelLamp.Id)),
                Consequent = new RuleActionGroup<DeviceProposal>(Actions.Create("DA-SelectEmptyChangerPositions"),
                                                                 Actions.Create("DA-SelectTypedChangerPositions", new RuleVariable("ChangerElementType", PropertyConverter.GetInvariantStringFromEnum(ChangerElementType.TLExternalFilter))))
            });

            // The left, right and top camera port filterwheels use ExternalFilter after the empty
            // selection; the top one is keyed on ExternalFilterwheelTubeTop rather than on a
            // sideport id.
            group.Actions.Add(new Rule<DeviceProposal>
            {
                Name       = "Camera Port External Filterwheel (Left)",
                Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.ExternalFilterwheelSideportChangerLeft.Id)),
                Consequent = new RuleActionGroup<DeviceProposal>(Actions.Create("DA-SelectEmptyChangerPositions"),
                                                                 Actions.Create("DA-SelectTypedChangerPositions", new RuleVariable("ChangerElementType", PropertyConverter.GetInvariantStringFromEnum(ChangerElementType.ExternalFilter))))
            });
            group.Actions.Add(new Rule<DeviceProposal>
            {
                Name       = "Camera Port External Filterwheel (Right)",
                Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.ExternalFilterwheelSideportChangerRight.Id)),
                Consequent = new RuleActionGroup<DeviceProposal>(Actions.Create("DA-SelectEmptyChangerPositions"),
                                                                 Actions.Create("DA-SelectTypedChangerPositions", new RuleVariable("ChangerElementType", PropertyConverter.GetInvariantStringFromEnum(ChangerElementType.ExternalFilter))))
            });

            group.Actions.Add(new Rule<DeviceProposal>
            {
                Name       = "Camera Port External Filterwheel (Top)",
                Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.ExternalFilterwheelTubeTop.Id)),
                Consequent = new RuleActionGroup<DeviceProposal>(Actions.Create("DA-SelectEmptyChangerPositions"),
                                                                 Actions.Create("DA-SelectTypedChangerPositions", new RuleVariable("ChangerElementType", PropertyConverter.GetInvariantStringFromEnum(ChangerElementType.ExternalFilter))))
            });

            // Both TLExternalFilter and ExcitationFilter positions are requested, in that order,
            // and no empty one; the Lambda DG unit itself is switched on by a separate rule in the
            // light source group.
            group.Actions.Add(new Rule<DeviceProposal>
            {
                Name       = "Sutter Lambda DG Excitation Filter",
                Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.SutterLambdaDGExcitationFilter.Id)),
                Consequent = new RuleActionGroup<DeviceProposal>(Actions.Create("DA-SelectTypedChangerPositions", new RuleVariable("ChangerElementType", PropertyConverter.GetInvariantStringFromEnum(ChangerElementType.TLExternalFilter))),
                                                                 Actions.Create("DA-SelectTypedChangerPositions", new RuleVariable("ChangerElementType", PropertyConverter.GetInvariantStringFromEnum(ChangerElementType.ExcitationFilter))))
            });

            #endregion
        }

        /// <summary>
        /// Light source rules come in three kinds: DA-AddParameterVariant actions that name a
        /// target ComponentId, a parameter name and a value; switch-on actions that take no
        /// variables; and one rule matched by device type instead of by id.
        /// </summary>
        private void CreateRules_LightSources(RuleActionGroup<DeviceProposal> group)
        {
            #region '*** Colibri ***'

            // Two DA-AddParameterVariant actions target the Colibri's LampMode, the first with Eye
            // and the second with Hand, so two values are added for the same parameter rather than
            // one. The target ComponentId is passed again as a variable even though the predicate
            // already checks that id.
            group.Actions.Add(new Rule<DeviceProposal> { Name       = "Colibri Mode",
                                                         Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.Colibri.Id)),
                                                         Consequent = new RuleActionGroup<DeviceProposal>(Actions.Create("DA-AddParameterVariant", new RuleVariable("ComponentId", ComponentIds.Colibri.Id), new RuleVariable("Name", "LampMode"), new RuleVariable("Value", PropertyConverter.GetInvariantStringFromEnum(ColibriMode.Eye))),
                                                                                                          Actions.Create("DA-AddParameterVariant", new RuleVariable("ComponentId", ComponentIds.Colibri.Id), new RuleVariable("Name", "LampMode"), new RuleVariable("Value", PropertyConverter.GetInvariantStringFromEnum(ColibriMode.Hand)))) });

            // The four Colibri LEDs each get a rule keyed on their own id with the variable-free
            // DA-SwitchOnLED action; a further LED would need its own id and block.
            group.Actions.Add(new Rule<DeviceProposal> { Name       = "Switch On Colibri LED1",
                                                         Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.LED1.Id)),
                                                         Consequent = Actions.Create("DA-SwitchOnLED") });

            group.Actions.Add(new Rule<DeviceProposal> { Name       = "Switch On Colibri LED2",
                                                         Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.LED2.Id)),
                                                         Consequent = Actions.Create("DA-SwitchOnLED") });

            group.Actions.Add(new Rule<DeviceProposal> { Name       = "Switch On Colibri LED3",
                                                         Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.LED3.Id)),
                                                         Consequent = Actions.Create("DA-SwitchOnLED") });

            group.Actions.Add(new Rule<DeviceProposal> { Name       = "Switch On Colibri LED4",
                                                         Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.LED4.Id)),
                                                         Consequent = Actions.Create("DA-SwitchOnLED") });

            #endregion

            #region '*** Laser ***'

            #region '** Open the Shutter **'

            // Here the checked id and the target id differ: the rule matches on AOTF1 but the
            // variant is added to LaserModuleShutter, with IsClosed set to the invariant string of
            // false, which proposes that shutter open.
            group.Actions.Add(new Rule<DeviceProposal> { Name       = "Open Laser Module Shutter For AOTF1 Usage",
                                                         Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.AOTF1.Id)),
                                                         Consequent = Actions.Create("DA-AddParameterVariant", new RuleVariable("ComponentId", ComponentIds.LaserModuleShutter.Id),
                                                                                                               new RuleVariable("Name",        "IsClosed"),
                                                                                                               new RuleVariable("Value",       PropertyConverter.GetInvariantStringFromBoolean(false))) });

            group.Actions.Add(new Rule<DeviceProposal> { Name       = "Open Laser Module Shutter For AOTF2 Usage",
                                                         Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.AOTF2.Id)),
                                                         Consequent = Actions.Create("DA-AddParameterVariant", new RuleVariable("ComponentId", ComponentIds.LaserModuleShutter.Id),
                                                                                                               new RuleVariable("Name",        "IsClosed"),
                                                                                                               new RuleVariable("Value",       PropertyConverter.GetInvariantStringFromBoolean(false))) });

            // The same consequent is repeated for AOTF1, AOTF2 and the CSU, FRAP and TIRF laser
            // ports, five rules in total, each adding its own IsClosed variant to the one laser
            // module shutter.
            group.Actions.Add(new Rule<DeviceProposal> { Name       = "Open Laser Module Shutter For CSU Port Usage",
                                                         Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.CSULaserPort.Id)),
                                                         Consequent = Actions.Create("DA-AddParameterVariant", new RuleVariable("ComponentId", ComponentIds.LaserModuleShutter.Id),
                                                                                                               new RuleVariable("Name",        "IsClosed"),
                                                                                                               new RuleVariable("Value",       PropertyConverter.GetInvariantStringFromBoolean(false))) });
            
            group.Actions.Add(new Rule<DeviceProposal> { Name       = "Open Laser Module Shutter For FRAP Port Usage",
                                                         Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.FRAPLaserPort.Id)),
                                                         Consequent = Actions.Create("DA-AddParameterVariant", new RuleVariable("ComponentId", ComponentIds.LaserModuleShutter.Id),
                                                                                                               new RuleVariable("Name",        "IsClosed"),
                                                                                                               new RuleVariable("Value",       PropertyConverter.GetInvariantStringFromBoolean(false))) });

            // The parameter name IsClosed is a plain string in all five copies, so a misspelling
            // in one of them would compile without complaint.
            group.Actions.Add(new Rule<DeviceProposal> { Name       = "Open Laser Module Shutter For TIRF Port Usage",
                                                         Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.TIRFLaserPort.Id)),
                                                         Consequent = Actions.Create("DA-AddParameterVariant", new RuleVariable("ComponentId", ComponentIds.LaserModuleShutter.Id),
                                                                                                               new RuleVariable("Name",        "IsClosed"),
                                                                                                               new RuleVariable("Value",       PropertyConverter.GetInvariantStringFromBoolean(false))) });

            #endregion

            #region '** Laser Lines **'

            group.Actions.Add(new Rule<DeviceProposal> { Name       = "Switch On AOTF1 LaserLine1",
                                                         Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.AOTF1LaserLine1.Id)),
                                                         Consequent = Actions.Create("DA-SwitchOnLaserLine") });

            group.Actions.Add(new Rule<DeviceProposal> { Name       = "Switch On AOTF1 LaserLine2",
                                                         Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.AOTF1LaserLine2.Id)),
                                                         Consequent = Actions.Create("DA-SwitchOnLaserLine") });

            group.Actions.Add(new Rule<DeviceProposal> { Name       = "Switch On AOTF1 LaserLine3",
                                                         Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.AOTF1LaserLine3.Id)),
                                                         Consequent = Actions.Create("DA-SwitchOnLaserLine") });

            group.Actions.Add(new Rule<DeviceProposal> { Name       = "Switch On AOTF1 LaserLine4",
                                                         Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.AOTF1LaserLine4.Id)),
                                                         Consequent = Actions.Create("DA-SwitchOnLaserLine") });

            group.Actions.Add(new Rule<DeviceProposal> { Name       = "Switch On AOTF1 LaserLine5",
                                                         Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.AOTF1LaserLine5.Id)),
                                                         Consequent = Actions.Create("DA-SwitchOnLaserLine") });

            group.Actions.Add(new Rule<DeviceProposal> { Name       = "Switch On AOTF1 LaserLine6",
                                                         Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.AOTF1LaserLine6.Id)),
                                                         Consequent = Actions.Create("DA-SwitchOnLaserLine") });

            // Each AOTF2 line has its own id and rule, independent of the AOTF1 line with the same
            // number.
            group.Actions.Add(new Rule<DeviceProposal> { Name       = "Switch On AOTF2 LaserLine1",
                                                         Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.AOTF2LaserLine1.Id)),
                                                         Consequent = Actions.Create("DA-SwitchOnLaserLine") });

            group.Actions.Add(new Rule<DeviceProposal> { Name       = "Switch On AOTF2 LaserLine2",
                                                         Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.AOTF2LaserLine2.Id)),
                                                         Consequent = Actions.Create("DA-SwitchOnLaserLine") });

            group.Actions.Add(new Rule<DeviceProposal> { Name       = "Switch On AOTF2 LaserLine3",
                                                         Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.AOTF2LaserLine3.Id)),
                                                         Consequent = Actions.Create("DA-SwitchOnLaserLine") });

            group.Actions.Add(new Rule<DeviceProposal> { Name       = "Switch On AOTF2 LaserLine4",
                                                         Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.AOTF2LaserLine4.Id)),
                                                         Consequent = Actions.Create("DA-SwitchOnLaserLine") });

            group.Actions.Add(new Rule<DeviceProposal> { Name       = "Switch On AOTF2 LaserLine5",
                                                         Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.AOTF2LaserLine5.Id)),
                                                         Consequent = Actions.Create("DA-SwitchOnLaserLine") });

            group.Actions.Add(new Rule<DeviceProposal> { Name       = "Switch On AOTF2 LaserLine6",
                                                         Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.AOTF2LaserLine6.Id)),
                                                         Consequent = Actions.Create("DA-SwitchOnLaserLine") });

            // Unlike every other rule, this one uses DC-HasDeviceType with the assembly-qualified
            // name of LaserLine, which includes the namespace, assembly name, version, culture and
            // public key token. The match is thus on a device class rather than one fixed id, and
            // renaming, moving or re-versioning that type changes the string passed to the
            // condition.
            group.Actions.Add(new Rule<DeviceProposal> { Name       = "Switch On RT Laser Line",
                                                         Predicate  = Conditions.Create("DC-HasDeviceType", new RuleVariable("DeviceType", typeof(Zenlelio.Micro.Devices.MtbRt.LaserLine).AssemblyQualifiedName)),
                                                         Consequent = Actions.Create("DA-SwitchOnRTLaserLine") });

            #endregion

            #endregion

            #region '*** Sutter Lambda DG ***'

            // The Sutter Lambda DG unit is switched on here under the SutterLambdaDG id, while its
            // excitation filter positions are chosen by the filter group under the separate
            // SutterLambdaDGExcitationFilter id.
            group.Actions.Add(new Rule<DeviceProposal> { Name       = "Switch On Sutter Lambda DG",
            Predicate  = Conditions.Create("DC-HasComponentId", new RuleVariable("ComponentId", ComponentIds.SutterLambdaDG.Id)),
            Consequent = Actions.Create("DA-SwitchOnLambdaDG") });
            #endregion
        }

        #endregion
    }
}
