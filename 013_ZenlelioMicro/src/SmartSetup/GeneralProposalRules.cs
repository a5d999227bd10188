/*
 * Builds a tree of rules that proposes how to shield the specimen on the transmitted-light and
 * reflected-light paths, based on which lamp and shutter component ids a setup reports.
 * CreateRules is the entry point. It fills one action group per light path, wraps each group in a
 * named top-level rule and appends both to Rules. Each lamp rule first tests for its own lamp id,
 * then works through shutter checks built as Predicate, Consequent and Alternative. Every leaf is
 * a pair of before and after experiment actions on a single component. Conditions and actions are
 * chosen by string key and take a "ComponentId" variable, so each leaf names the exact component
 * to close, open or switch off.
 */
using System;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.SmartSetup;

namespace Zenlelio.Micro.SmartSetup
{
    public partial class GeneralProposalRules : RuleCollection<GeneralProposal>
    {
        /// <summary>
        /// This is a public const, so its value is copied into every assembly that reads it at
        /// compile time; if it is renamed, those assemblies must be rebuilt to see the new name.
        /// </summary>
        public const string PersistenceElement = "GeneralRules";

        /// <summary>
        /// The base class receives a GeneralProposalConditions and a GeneralProposalActions
        /// instance. The rules below are built only through Conditions.Create and Actions.Create
        /// with string keys such as "GC-HasComponentId" or "GA-CloseShutterBeforeExperiment". A
        /// misspelled key still compiles and shows up only when the key is looked up.
        /// </summary>
        public GeneralProposalRules()
            : base(new GeneralProposalConditions(), new GeneralProposalActions())
        {
        }

        /// <summary>
        /// The constructor does not call this, so Rules stays empty until someone does. Nothing
        /// here clears Rules first. Each call appends another "Transmitted Light" and "Reflected
        /// Light" pair, so calling it twice duplicates the whole tree.
        /// </summary>
        public void CreateRules()
        {
            // Both groups start empty. The helpers below fill them in place before they are
            // wrapped in rules, so each top-level rule gets a complete group.
            var transmittedLight = new RuleActionGroup<GeneralProposal>();
            var reflectedLight = new RuleActionGroup<GeneralProposal>();

            // The helpers return nothing; they only add to group.Actions, so the group objects
            // created above must be the same ones passed to Rules.Add.
            CreateRules_TransmittedLight_LightSources(transmittedLight);
            CreateRules_ReflectedLight_LightSources(reflectedLight);

            // These two top-level rules have only a name and a group, with no Predicate, so
            // neither light path is gated on any component at this level. The transmitted path is
            // always added ahead of the reflected path.
            Rules.Add(new Rule<GeneralProposal>("Transmitted Light", transmittedLight));
            Rules.Add(new Rule<GeneralProposal>("Reflected Light", reflectedLight));
        }

        /// <summary>
        /// Splits the transmitted-light lamps by how far their fallback goes. The constant group
        /// only closes or opens shutters and has no lamp-off leaf. The controllable group ends in
        /// turning the lamp itself off when no shutter is found.
        /// </summary>
        private void CreateRules_TransmittedLight_LightSources(RuleActionGroup<GeneralProposal> group)
        {
            // The group objects are created here and filled by the two builders below. The named
            // rules wrapping them are added to the caller's group in the same order: constant
            // first, then controllable.
            var constantLightSources = new RuleActionGroup<GeneralProposal>();
            var controlableLightSources = new RuleActionGroup<GeneralProposal>();
            CreateRules_TransmittedLightPath_ConstantLightSources(constantLightSources);
            CreateRules_TransmittedLightPath_ControlableLightSources(controlableLightSources);

            // These wrapper rules also have no Predicate; the component checks live inside each
            // lamp rule in the subgroup.
            group.Actions.Add(new Rule<GeneralProposal>("Constant Light Sources", constantLightSources));
            group.Actions.Add(new Rule<GeneralProposal>("Controlable Light Sources", controlableLightSources));
        }

        /// <summary>
        /// Uses the same pattern as the transmitted path, with four subgroups instead of two. Each
        /// subgroup is filled by its ReflectedLightPath builder and then wrapped in a named rule.
        /// </summary>
        private void CreateRules_ReflectedLight_LightSources(RuleActionGroup<GeneralProposal> group)
        {
            var constantLightSources = new RuleActionGroup<GeneralProposal>();
            var controlableLightSources = new RuleActionGroup<GeneralProposal>();
            var specialLightSources = new RuleActionGroup<GeneralProposal>();
            var fastLightSources = new RuleActionGroup<GeneralProposal>();

            // Each builder gets its own empty group, so the four categories never share rule
            // objects.
            CreateRules_ReflectedLightPath_ConstantLightSources(constantLightSources);
            CreateRules_ReflectedLightPath_ControlableLightSources(controlableLightSources);
            CreateRules_ReflectedLightPath_SpecialLightSources(specialLightSources);
            CreateRules_ReflectedLightPath_FastLightSources(fastLightSources);

            // The subgroups are added in a fixed order: constant, controllable, special, fast.
            // Keep this order if another category is added.
            group.Actions.Add(new Rule<GeneralProposal>("Constant Light Sources", constantLightSources));
            group.Actions.Add(new Rule<GeneralProposal>("Controlable Light Sources", controlableLightSources));
            group.Actions.Add(new Rule<GeneralProposal>("Special Light Sources", specialLightSources));
            group.Actions.Add(new Rule<GeneralProposal>("Fast Light Sources", fastLightSources));
        }

        /// <summary>
        /// Holds three lamp rules with identical bodies; only the lamp id in the outer Predicate
        /// differs. None of them has a lamp-off fallback, so if neither shutter is found, no action
        /// is proposed for that lamp. The rules are siblings in one group, not an if/else chain.
        /// Nothing here stops two of them from matching if a setup reports more than one of these
        /// lamp ids, and each match proposes its own shutter actions.
        /// </summary>
        private void CreateRules_TransmittedLightPath_ConstantLightSources(RuleActionGroup<GeneralProposal> group)
        {
            // Example traces. With TLOtherLamp, TLExternalShutter and TLShutter all present, the
            // external branch applies. Its first leaf has no Predicate and closes the external
            // shutter before and after. Its second leaf matches TLShutter and opens that shutter
            // before and after, so only the external shutter blocks the light. With TLOtherLamp
            // and TLShutter only, the Alternative closes TLShutter before and after. With
            // TLOtherLamp alone, the "Shutter Available" rule has no Alternative, so nothing is
            // proposed.
            group.Actions.Add(new Rule<GeneralProposal>()
            {
                Name = "Other Lamp",
                Predicate = Conditions.Create("GC-HasComponentId", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.TLOtherLamp.Id) }),
                Consequent = new Rule<GeneralProposal>()
                {
                    Name = "External Shutter Available",
                    Predicate = Conditions.Create("GC-HasComponentId", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.TLExternalShutter.Id) }),
                    Consequent = new RuleActionGroup<GeneralProposal>(
                        new Rule<GeneralProposal>()
                        {
                            Name = "Specimen Protection With External Shutter",
                            Consequent = new RuleActionGroup<GeneralProposal>(
                                Actions.Create("GA-CloseShutterBeforeExperiment", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.TLExternalShutter.Id) }),
                                Actions.Create("GA-CloseShutterAfterExperiment", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.TLExternalShutter.Id) }))
                        },
                        new Rule<GeneralProposal>()
                        {
                            Name = "No Specimen Protection With Shutter",
                            Predicate = Conditions.Create("GC-HasComponentId", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.TLShutter.Id) }),
                            Consequent = new RuleActionGroup<GeneralProposal>(
                                Actions.Create("GA-OpenShutterBeforeExperiment", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.TLShutter.Id) }),
                                Actions.Create("GA-OpenShutterAfterExperiment", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.TLShutter.Id) }))
                        }),
                    Alternative = new Rule<GeneralProposal>()
                    {
                        Name = "Shutter Available",
                        Predicate = Conditions.Create("GC-HasComponentId", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.TLShutter.Id) }),
                        Consequent = new Rule<GeneralProposal>()
                        {
                            Name = "Specimen Protection With Shutter",
                            Consequent = new RuleActionGroup<GeneralProposal>(
                                Actions.Create("GA-CloseShutterBeforeExperiment", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.TLShutter.Id) }),
                                Actions.Create("GA-CloseShutterAfterExperiment", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.TLShutter.Id) }))
                        },
                    }
                }
            });
            // Has the same body as "Other Lamp" but is gated on TLOtherLampLeft. Any change to the
            // shutter logic in one of the three constant-lamp rules has to be repeated in the
            // other two, or the lamps will be treated differently.
            group.Actions.Add(new Rule<GeneralProposal>()
            {
                Name = "Other Lamp Left",
                Predicate = Conditions.Create("GC-HasComponentId", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.TLOtherLampLeft.Id) }),
                Consequent = new Rule<GeneralProposal>()
                {
                    Name = "External Shutter Available",
                    Predicate = Conditions.Create("GC-HasComponentId", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.TLExternalShutter.Id) }),
                    Consequent = new RuleActionGroup<GeneralProposal>(
                        new Rule<GeneralProposal>()
                        {
                            Name = "Specimen Protection With External Shutter",
                            Consequent = new RuleActionGroup<GeneralProposal>(
                                Actions.Create("GA-CloseShutterBeforeExperiment", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.TLExternalShutter.Id) }),
                                Actions.Create("GA-CloseShutterAfterExperiment", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.TLExternalShutter.Id) }))
                        },
                        new Rule<GeneralProposal>()
                        {
                            Name = "No Specimen Protection With Shutter",
                            Predicate = Conditions.Create("GC-HasComponentId", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.TLShutter.Id) }),
                            Consequent = new RuleActionGroup<GeneralProposal>(
                                Actions.Create("GA-OpenShutterBeforeExperiment", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.TLShutter.Id) }),
                                Actions.Create("GA-OpenShutterAfterExperiment", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.TLShutter.Id) }))
                        }),
                    Alternative = new Rule<GeneralProposal>()
                    {
                        Name = "Shutter Available",
                        Predicate = Conditions.Create("GC-HasComponentId", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.TLShutter.Id) }),
                        Consequent = new Rule<GeneralProposal>()
                        {
                            Name = "Specimen Protection With Shutter",
                            Consequent = new RuleActionGroup<GeneralProposal>(
                                Actions.Create("GA-CloseShutterBeforeExperiment", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.TLShutter.Id) }),
                                Actions.Create("GA-CloseShutterAfterExperiment", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.TLShutter.Id) }))
                        },
                    }
                }
            });
            // A third copy of the same body, gated on TLOtherLampRight. Its shutter leaves name
            // the same TLExternalShutter and TLShutter ids as the other two, not a side-specific
            // shutter.
            group.Actions.Add(new Rule<GeneralProposal>()
            {
                Name = "Other Lamp Right",
                Predicate = Conditions.Create("GC-HasComponentId", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.TLOtherLampRight.Id) }),
                Consequent = new Rule<GeneralProposal>()
                {
                    Name = "External Shutter Available",
                    Predicate = Conditions.Create("GC-HasComponentId", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.TLExternalShutter.Id) }),
                    Consequent = new RuleActionGroup<GeneralProposal>(
                        new Rule<GeneralProposal>()
                        {
                            Name = "Specimen Protection With External Shutter",
                            Consequent = new RuleActionGroup<GeneralProposal>(
                                Actions.Create("GA-CloseShutterBeforeExperiment", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.TLExternalShutter.Id) }),
                                Actions.Create("GA-CloseShutterAfterExperiment", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.TLExternalShutter.Id) }))
                        },
                        new Rule<GeneralProposal>()
                        {
                            Name = "No Specimen Protection With Shutter",
                            Predicate = Conditions.Create("GC-HasComponentId", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.TLShutter.Id) }),
                            Consequent = new RuleActionGroup<GeneralProposal>(
                                Actions.Create("GA-OpenShutterBeforeExperiment", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.TLShutter.Id) }),
                                Actions.Create("GA-OpenShutterAfterExperiment", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.TLShutter.Id) }))
                        }),
                    Alternative = new Rule<GeneralProposal>()
                    {
                        Name = "Shutter Available",
                        Predicate = Conditions.Create("GC-HasComponentId", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.TLShutter.Id) }),
                        Consequent = new Rule<GeneralProposal>()
                        {
                            Name = "Specimen Protection With Shutter",
                            Consequent = new RuleActionGroup<GeneralProposal>(
                                Actions.Create("GA-CloseShutterBeforeExperiment", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.TLShutter.Id) }),
                                Actions.Create("GA-CloseShutterAfterExperiment", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.TLShutter.Id) }))
                        },
                    }
                }
            });
        }

        /// <summary>
        /// These lamps follow the constant-lamp chain, with one extra step at the bottom. When
        /// neither TLExternalShutter nor TLShutter is present, the innermost Alternative proposes
        /// switching the lamp off before and after the experiment. The lamp-off leaf names the same
        /// lamp id as the rule's own gate, so the two ids must change together.
        /// </summary>
        private void CreateRules_TransmittedLightPath_ControlableLightSources(RuleActionGroup<GeneralProposal> group)
        {
            // Example traces. With TLHalogenLamp and TLShutter, no external shutter: the external
            // check fails, "Shutter Available" matches, and TLShutter is closed before and after.
            // With TLHalogenLamp alone, both shutter checks fail and the last Alternative turns
            // TLHalogenLamp off before and after. With an external shutter present, the lamp-off
            // leaf is never reached; the external branch has no Alternative of its own.
            group.Actions.Add(new Rule<GeneralProposal>()
            {
                Name = "Halogen Lamp",
                Predicate = Conditions.Create("GC-HasComponentId", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.TLHalogenLamp.Id) }),
                Consequent = new Rule<GeneralProposal>()
                {
                    Name = "External Shutter Available",
                    Predicate = Conditions.Create("GC-HasComponentId", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.TLExternalShutter.Id) }),
                    Consequent = new RuleActionGroup<GeneralProposal>(
                        new Rule<GeneralProposal>()
                        {
                            Name = "Specimen Protection With External Shutter",
                            Consequent = new RuleActionGroup<GeneralProposal>(
                                Actions.Create("GA-CloseShutterBeforeExperiment", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.TLExternalShutter.Id) }),
                                Actions.Create("GA-CloseShutterAfterExperiment", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.TLExternalShutter.Id) }))
                        },
                        new Rule<GeneralProposal>()
                        {
                            Name = "No Specimen Protection With Shutter",
                            Predicate = Conditions.Create("GC-HasComponentId", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.TLShutter.Id) }),
                            Consequent = new RuleActionGroup<GeneralProposal>(
                                Actions.Create("GA-OpenShutterBeforeExperiment", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.TLShutter.Id) }),
                                Actions.Create("GA-OpenShutterAfterExperiment", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.TLShutter.Id) }))
                        }),
                    Alternative = new Rule<GeneralProposal>()
                    {
                        Name = "Shutter Available",
                        Predicate = Conditions.Create("GC-HasComponentId", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.TLShutter.Id) }),
                        Consequent = new Rule<GeneralProposal>()
                        {
                            Name = "Specimen Protection With Shutter",
                            Consequent = new RuleActionGroup<GeneralProposal>(
                                Actions.Create("GA-CloseShutterBeforeExperiment", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.TLShutter.Id) }),
                                Actions.Create("GA-CloseShutterAfterExperiment", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.TLShutter.Id) }))
                        },
                        Alternative = new Rule<GeneralProposal>()
                        {
                            Name = "Specimen Protection With Lamp Intensity",
                            Consequent = new RuleActionGroup<GeneralProposal>(
                                Actions.Create("GA-TurnOffLampBeforeExperiment", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.TLHalogenLamp.Id) }),
                                Actions.Create("GA-TurnOffLampAfterExperiment", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.TLHalogenLamp.Id) }))
                        }
                    }
                }
            });
            // Has the same three-level chain as the halogen rule, keyed on ReoTLLamp. Both the
            // outer Predicate and the lamp-off leaf use ReoTLLamp. If the halogen leaf is copied
            // here and its id is not updated, the proposal would switch off a different lamp than
            // the one that matched.
            group.Actions.Add(new Rule<GeneralProposal>()
            {
                Name = "REO Lamp",
                Predicate = Conditions.Create("GC-HasComponentId", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.ReoTLLamp.Id) }),
                Consequent = new Rule<GeneralProposal>()
                {
                    Name = "External Shutter Available",
                    Predicate = Conditions.Create("GC-HasComponentId", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.TLExternalShutter.Id) }),
                    Consequent = new RuleActionGroup<GeneralProposal>(
                        new Rule<GeneralProposal>()
                        {
                            Name = "Specimen Protection With External Shutter",
                            Consequent = new RuleActionGroup<GeneralProposal>(
                                Actions.Create("GA-CloseShutterBeforeExperiment", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.TLExternalShutter.Id) }),
                                Actions.Create("GA-CloseShutterAfterExperiment", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.TLExternalShutter.Id) }))
                        },
                        new Rule<GeneralProposal>()
                        {
                            Name = "No Specimen Protection With Shutter",
                            Predicate = Conditions.Create("GC-HasComponentId", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.TLShutter.Id) }),
                            Consequent = new RuleActionGroup<GeneralProposal>(
                                Actions.Create("GA-OpenShutterBeforeExperiment", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.TLShutter.Id) }),
                                Actions.Create("GA-OpenShutterAfterExperiment", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.TLShutter.Id) }))
                        }),
                    Alternative = new Rule<GeneralProposal>()
                    {
                        Name = "Shutter Available",
                        Predicate = Conditions.Create("GC-HasComponentId", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.TLShutter.Id) }),
                        Consequent = new Rule<GeneralProposal>()
                        {
                            Name = "Specimen Protection With Shutter",
                            Consequent = new RuleActionGroup<GeneralProposal>(
                                Actions.Create("GA-CloseShutterBeforeExperiment", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.TLShutter.Id) }),
                                Actions.Create("GA-CloseShutterAfterExperiment", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.TLShutter.Id) }))
                        },
                        Alternative = new Rule<GeneralProposal>()
                        {
                            Name = "Specimen Protection With Lamp Intensity",
                            Consequent = new RuleActionGroup<GeneralProposal>(
                                Actions.Create("GA-TurnOffLampBeforeExperiment", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.ReoTLLamp.Id) }),
                                Actions.Create("GA-TurnOffLampAfterExperiment", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.ReoTLLamp.Id) }))
                        }
                    }
                }
            });
            // This rule skips the external-shutter check entirely: only TLShutter is considered,
            // and otherwise the lamp is switched off. Example: a setup with DL450Lamp and
            // TLExternalShutter but no TLShutter gets the DL450Lamp turned off before and after,
            // with no action on the external shutter. If both shutters are present, only TLShutter
            // is closed.
            group.Actions.Add(new Rule<GeneralProposal>()
            {
                Name = "DL 450 Lamp",
                Predicate = Conditions.Create("GC-HasComponentId", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.DL450Lamp.Id) }),
                Consequent = new Rule<GeneralProposal>()
                {
                    Name = "Shutter Available",
                    Predicate = Conditions.Create("GC-HasComponentId", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.TLShutter.Id) }),
                    Consequent = new Rule<GeneralProposal>()
                    {
                        Name = "Specimen Protection With Shutter",
                        Consequent = new RuleActionGroup<GeneralProposal>(
                            Actions.Create("GA-CloseShutterBeforeExperiment", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.TLShutter.Id) }),
                            Actions.Create("GA-CloseShutterAfterExperiment", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.TLShutter.Id) }))
                    },
                    Alternative = new Rule<GeneralProposal>()
                    {
                        Name = "Specimen Protection With Lamp Intensity",
                        Consequent = new RuleActionGroup<GeneralProposal>(
                            Actions.Create("GA-TurnOffLampBeforeExperiment", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.DL450Lamp.Id) }),
                            Actions.Create("GA-TurnOffLampAfterExperiment", new[] { new RuleVariable("ComponentId", Zenlelio.Micro.Devices.ComponentIds.DL450Lamp.Id) }))
                    }
                }
            });
        }
    }
}
