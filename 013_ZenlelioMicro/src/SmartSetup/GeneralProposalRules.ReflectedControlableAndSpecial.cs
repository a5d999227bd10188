/*
 * Builds the specimen-protection proposals for the reflected light path by adding rule trees to a
 * caller-supplied RuleActionGroup<GeneralProposal>. Every branch is decided by the same
 * "GC-HasComponentId" condition, so the outcome depends only on which component ids are present.
 * Every leaf is a pair of actions named for before and after the experiment, each given a
 * "ComponentId" variable. Nested rules read as if/else chains: a Predicate gates the Consequent,
 * and the Alternative is taken otherwise. Rules side by side in one RuleActionGroup are
 * independent siblings, so several can contribute proposals to the same setup, and the only effect
 * of either method is appending to group.Actions.
 */
using System;
using Zenlelio.Micro.Cameras.Primitives;
using Zenlelio.Micro.Devices;
using ColibriMode = Zenlelio.Micro.Devices.Mtb.ColibriMode;
using CyriTix;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.SmartSetup
{
    /// <summary>
    /// Smart setup basic rules
    /// </summary>
    public partial class GeneralProposalRules : RuleCollection<GeneralProposal>
    {
        /// <summary>
        /// Adds five top-level rules, one per light source id: the halogen lamp, the REO RL lamp,
        /// the two REO FL LEDs and the fluorescence lamp. They are appended one after another and
        /// none excludes another, so a setup with several of these sources gets the proposals of
        /// each. For example, with both the halogen and the fluorescence lamp present and only
        /// RLShutter installed, both rules propose closing RLShutter before and after. The three
        /// lamp rules share one decision order (external shutter, then RLShutter, then the lamp
        /// itself), while the two LED rules test no shutter at all.
        /// </summary>
        private void CreateRules_ReflectedLightPath_ControlableLightSources(RuleActionGroup<GeneralProposal> group)
        { 
            //Halogen lamp
            group.Actions.Add(new Rule<GeneralProposal>()
            {
                Name = "Halogen Lamp",
                Predicate = Conditions.Create("GC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.RLHalogenLamp.Id)),
                Consequent = new Rule<GeneralProposal>()
                {
                    Name="External Shutter Available",
                    Predicate=Conditions.Create("GC-HasComponentId",
                        new RuleVariable("ComponentId", ComponentIds.RLExternalShutter.Id)),
                    Consequent = new RuleActionGroup<GeneralProposal>(new IRuleAction<GeneralProposal>[]
                    {                       
                        new Rule<GeneralProposal>()
                        {
                            // This rule has no Predicate of its own, and it sits in one group with
                            // the RLShutter check below, so the two are siblings rather than
                            // alternatives. Trace: with RLExternalShutter and RLShutter both
                            // present, the proposal is to close RLExternalShutter and open
                            // RLShutter, each before and after. With RLExternalShutter alone, only
                            // the close pair is added. The shutter checks reuse the "ComponentId"
                            // variable name of the lamp check with a different id, so the id is
                            // all that tells them apart. The final fallback turns off
                            // RLHalogenLamp itself and is reached only when neither shutter id is
                            // present.
                            Name = "Specimen Protection With External Shutter",
                            Consequent=new RuleActionGroup<GeneralProposal>(new IRuleAction<GeneralProposal>[]
                            {
                                Actions.Create("GA-CloseShutterBeforeExperiment",
                                    new RuleVariable("ComponentId", ComponentIds.RLExternalShutter.Id)),
                                Actions.Create("GA-CloseShutterAfterExperiment",
                                    new RuleVariable("ComponentId", ComponentIds.RLExternalShutter.Id)),
                            }),
                        },
                        new Rule<GeneralProposal>()
                        {                            
                            Name="No Specimen Protection With Shutter",
                            Predicate=Conditions.Create("GC-HasComponentId",
                                new RuleVariable("ComponentId", ComponentIds.RLShutter.Id)),
                            Consequent= new RuleActionGroup<GeneralProposal>(new IRuleAction<GeneralProposal>[]
                            {
                                Actions.Create("GA-OpenShutterBeforeExperiment",
                                    new RuleVariable("ComponentId", ComponentIds.RLShutter.Id)),
                                Actions.Create("GA-OpenShutterAfterExperiment",
                                    new RuleVariable("ComponentId", ComponentIds.RLShutter.Id)),
                            }),
                        },
                    }),
                    Alternative=new Rule<GeneralProposal>()
                    {
                        Name="Shutter Available",
                        Predicate=Conditions.Create("GC-HasComponentId", new RuleVariable("ComponentId",
                            ComponentIds.RLShutter.Id)),
                        Consequent=new Rule<GeneralProposal>()
                        {
                            Name="Specimen Protection With Shutter",
                            Consequent=new RuleActionGroup<GeneralProposal>(new IRuleAction<GeneralProposal>[]
                            {
                                Actions.Create("GA-CloseShutterBeforeExperiment",
                                new RuleVariable("ComponentId", ComponentIds.RLShutter.Id)),
                                Actions.Create("GA-CloseShutterAfterExperiment",
                                new RuleVariable("ComponentId", ComponentIds.RLShutter.Id)),
                            }),
                        },
                        Alternative = new Rule<GeneralProposal>()
                        {
                            Name="Specimen Protection With Lamp Intensity",
                            Consequent = new RuleActionGroup<GeneralProposal>(new IRuleAction<GeneralProposal>[]
                            {
                                Actions.Create("GA-TurnOffLampBeforeExperiment",
                                new RuleVariable("ComponentId", ComponentIds.RLHalogenLamp.Id)),
                                Actions.Create("GA-TurnOffLampAfterExperiment",
                                new RuleVariable("ComponentId", ComponentIds.RLHalogenLamp.Id)),
                            }),
                        },
                    },
                },
            });

            //REO RL LAMP
            group.Actions.Add(new Rule<GeneralProposal>()
            {
                Name = "REO Lamp",
                Predicate = Conditions.Create("GC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.ReoRLLamp.Id)),
                Consequent = new Rule<GeneralProposal>()
                {
                    Name = "External Shutter Available",
                    Predicate = Conditions.Create("GC-HasComponentId",
                        new RuleVariable("ComponentId", ComponentIds.RLExternalShutter.Id)),
                    Consequent = new RuleActionGroup<GeneralProposal>(new IRuleAction<GeneralProposal>[]
                    {
                        new Rule<GeneralProposal>()
                        {
                            // This is the same tree as the halogen lamp rule, node for node,
                            // except that the top-level predicate and the final turn-off pair use
                            // ReoRLLamp. Trace: with RLShutter only, the External Shutter check
                            // fails, the Alternative finds RLShutter and proposes closing it
                            // before and after. With no shutter at all, the last Alternative
                            // proposes turning ReoRLLamp off before and after. Each lamp rule
                            // holds its own copy of these nodes, so a change to the shutter
                            // handling made here does not reach the halogen or fluorescence rules;
                            // they have to be edited separately to stay in step.
                            Name = "Specimen Protection With External Shutter",
                            Consequent=new RuleActionGroup<GeneralProposal>(new IRuleAction<GeneralProposal>[]
                            {
                                Actions.Create("GA-CloseShutterBeforeExperiment",
                                    new RuleVariable("ComponentId", ComponentIds.RLExternalShutter.Id)),
                                Actions.Create("GA-CloseShutterAfterExperiment",
                                    new RuleVariable("ComponentId", ComponentIds.RLExternalShutter.Id)),
                            }),
                        },
                        new Rule<GeneralProposal>()
                        {                            
                            Name="No Specimen Protection With Shutter",
                            Predicate=Conditions.Create("GC-HasComponentId",
                                new RuleVariable("ComponentId", ComponentIds.RLShutter.Id)),
                            Consequent= new RuleActionGroup<GeneralProposal>(new IRuleAction<GeneralProposal>[]
                            {
                                Actions.Create("GA-OpenShutterBeforeExperiment",
                                    new RuleVariable("ComponentId", ComponentIds.RLShutter.Id)),
                                Actions.Create("GA-OpenShutterAfterExperiment",
                                    new RuleVariable("ComponentId", ComponentIds.RLShutter.Id)),
                            }),
                        },
                    }),
                    Alternative=new Rule<GeneralProposal>()
                    {
                        Name="Shutter Available",
                        Predicate=Conditions.Create("GC-HasComponentId", new RuleVariable("ComponentId",
                            ComponentIds.RLShutter.Id)),
                        Consequent=new Rule<GeneralProposal>()
                        {
                            Name="Specimen Protection With Shutter",
                            Consequent=new RuleActionGroup<GeneralProposal>(new IRuleAction<GeneralProposal>[]
                            {
                                Actions.Create("GA-CloseShutterBeforeExperiment",
                                new RuleVariable("ComponentId", ComponentIds.RLShutter.Id)),
                                Actions.Create("GA-CloseShutterAfterExperiment",
                                new RuleVariable("ComponentId", ComponentIds.RLShutter.Id)),
                            }),
                        },
                        Alternative = new Rule<GeneralProposal>()
                        {
                            Name="Specimen Protection With Lamp Intensity",
                            Consequent = new RuleActionGroup<GeneralProposal>(new IRuleAction<GeneralProposal>[]
                            {
                                Actions.Create("GA-TurnOffLampBeforeExperiment",
                                new RuleVariable("ComponentId", ComponentIds.ReoRLLamp.Id)),
                                Actions.Create("GA-TurnOffLampAfterExperiment",
                                new RuleVariable("ComponentId", ComponentIds.ReoRLLamp.Id)),
                            }),
                        },
                    },
                },
            });

            //REO FL LED
            group.Actions.Add(new Rule<GeneralProposal>()
            {
                Name = "REO FL LED",
                Predicate = Conditions.Create("GC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.ReoFlLED.Id)),
                Consequent = new Rule<GeneralProposal>()
                {                    
                    Name="Specimen Protection With LED Intensity",
                    Consequent = new RuleActionGroup<GeneralProposal>(new IRuleAction<GeneralProposal>[]
                    {
                        Actions.Create("GA-TurnOffLEDBeforeExperiment",
                        new RuleVariable("ComponentId", ComponentIds.ReoFlLED.Id)),
                        Actions.Create("GA-TurnOffLEDAfterExperiment",
                        new RuleVariable("ComponentId", ComponentIds.ReoFlLED.Id)),
                    }),
                },
            });

            // This second LED rule matches the REO FL LED rule above, apart from using ReoFlLED2
            // in its predicate and in both actions. Neither LED rule contains a shutter test; the
            // only gate shown is the LED id, and its inner rule has no Predicate. It adds the
            // "GA-TurnOffLEDBeforeExperiment" and "GA-TurnOffLEDAfterExperiment" pair, which are
            // LED-specific action keys rather than the lamp turn-off keys used by the halogen and
            // REO RL rules. If both LEDs are installed, both rules apply independently and each
            // LED gets its own pair, addressed by its own component id.
            group.Actions.Add(new Rule<GeneralProposal>()
            {
                Name = "REO FL LED 2",
                Predicate = Conditions.Create("GC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.ReoFlLED2.Id)),
                Consequent = new Rule<GeneralProposal>()
                {
                    Name="Specimen Protection With LED Intensity",
                    Consequent = new RuleActionGroup<GeneralProposal>(new IRuleAction<GeneralProposal>[]
                    {
                        Actions.Create("GA-TurnOffLEDBeforeExperiment",
                        new RuleVariable("ComponentId", ComponentIds.ReoFlLED2.Id)),
                        Actions.Create("GA-TurnOffLEDAfterExperiment",
                        new RuleVariable("ComponentId", ComponentIds.ReoFlLED2.Id)),
                    }),
                },
            });


            //Specimen Protection With Shutter - Highest Priority
            //Fluorescence Lamp
            group.Actions.Add(new Rule<GeneralProposal>()
            {
                Name = "Fluorescence Lamp",
                Predicate = Conditions.Create("GC-HasComponentId",
                    new RuleVariable("ComponentId", ComponentIds.FluoLamp.Id)),
                Consequent = new Rule<GeneralProposal>()
                {
                    Name="External Shutter Available",
                    Predicate=Conditions.Create("GC-HasComponentId",
                        new RuleVariable("ComponentId", ComponentIds.RLExternalShutter.Id)),
                    Consequent = new RuleActionGroup<GeneralProposal>(new IRuleAction<GeneralProposal>[]
                    {
                        new Rule<GeneralProposal>()
                        {
                            // The fluorescence lamp repeats the halogen structure for both shutter
                            // cases, but its Shutter Available node has no Alternative, and there
                            // is no lamp turn-off step anywhere in the tree. Trace: with
                            // RLExternalShutter present, the external shutter is closed and
                            // RLShutter, if present, is opened, each before and after. With only
                            // RLShutter, it is closed before and after. With neither shutter, no
                            // action is added for the fluorescence lamp, since the tree has no
                            // branch for that case. Adding a fallback would mean giving this
                            // Shutter Available node an Alternative like the other lamp rules
                            // have.
                            Name = "Specimen Protection With External Shutter",
                            Consequent=new RuleActionGroup<GeneralProposal>(new IRuleAction<GeneralProposal>[]
                            {
                                Actions.Create("GA-CloseShutterBeforeExperiment",
                                new RuleVariable("ComponentId", ComponentIds.RLExternalShutter.Id)),
                                Actions.Create("GA-CloseShutterAfterExperiment",
                                new RuleVariable("ComponentId", ComponentIds.RLExternalShutter.Id)),
                            }),
                        },
                        new Rule<GeneralProposal>()
                        {
                            Name="No Specimen Protection With Shutter",
                            Predicate=Conditions.Create("GC-HasComponentId",
                                new RuleVariable("ComponentId", ComponentIds.RLShutter.Id)),
                            Consequent= new RuleActionGroup<GeneralProposal>(new IRuleAction<GeneralProposal>[]
                            {
                                Actions.Create("GA-OpenShutterBeforeExperiment",
                                new RuleVariable("ComponentId", ComponentIds.RLShutter.Id)),
                                Actions.Create("GA-OpenShutterAfterExperiment",
                                new RuleVariable("ComponentId", ComponentIds.RLShutter.Id)),
                            }),
                        },
                    }),
                    Alternative=new Rule<GeneralProposal>()
                    {
                        Name="Shutter Available",
                        Predicate=Conditions.Create("GC-HasComponentId", new RuleVariable("ComponentId",
                            ComponentIds.RLShutter.Id)),
                        Consequent=new Rule<GeneralProposal>()
                        {
                            Name="Specimen Protection With Shutter",
                            Consequent=new RuleActionGroup<GeneralProposal>(new IRuleAction<GeneralProposal>[]
                            {
                                Actions.Create("GA-CloseShutterBeforeExperiment",
                                new RuleVariable("ComponentId", ComponentIds.RLShutter.Id)),
                                Actions.Create("GA-CloseShutterAfterExperiment",
                                new RuleVariable("ComponentId", ComponentIds.RLShutter.Id)),
                            }),
                        },
                    },
                },
            });
        }

        /// <summary>
        /// Adds the rules for two light sources tied to their own shutters, the Colibri and the
        /// VivaTome, after whatever the caller already put in group. Unlike the controllable
        /// sources, the Colibri consequent is a group of three sibling rules rather than one chain.
        /// The Colibri shutter decision and the two reflected-light shutter checks are therefore
        /// each evaluated on their own and can all add actions together. The VivaTome inner rule
        /// has no Predicate, so its close pair for VivaTomeShutter depends only on
        /// OtherLampVivaTome being present. No other shutter is consulted for it.
        /// </summary>
        private void CreateRules_ReflectedLightPath_SpecialLightSources(RuleActionGroup<GeneralProposal> group)
        {
            //Colibri
            group.Actions.Add(new Rule<GeneralProposal>()
            {
                Name = "Colibri Other Lamp",
                Predicate = Conditions.Create("GC-HasComponentId",
               new RuleVariable("ComponentId", ComponentIds.RLOtherLampColibri.Id)),
                Consequent = new RuleActionGroup<GeneralProposal>(new IRuleAction<GeneralProposal>[]
                {
                    //Colibri shutter available
                    new Rule<GeneralProposal>()
                    {
                        // In the first sibling, the Colibri's own shutter, FLLEDShutter, is closed
                        // before and after if present. Otherwise the Alternative adds a "LampMode"
                        // parameter with value ColibriMode.Off, addressed to the Colibri's id,
                        // and the enum is turned into a string by
                        // PropertyConverter.GetInvariantStringFromEnum before it goes into
                        // "Value". The other two siblings open RLExternalShutter and RLShutter
                        // when present. Trace: Colibri with FLLEDShutter and RLShutter gives close
                        // FLLEDShutter and open RLShutter, each before and after. Colibri alone
                        // gives only the LampMode Off pair.
                        Name="Colibri Shutter Available",
                        Predicate=Conditions.Create("GC-HasComponentId",
                            new RuleVariable("ComponentId", ComponentIds.FLLEDShutter.Id)),
                        Consequent = new Rule<GeneralProposal>()
                        {
                            Name = "Specimen Protection With Colibri Shutter",
                            Consequent=new RuleActionGroup<GeneralProposal>(new IRuleAction<GeneralProposal>[]
                            {
                                Actions.Create("GA-CloseShutterBeforeExperiment",
                                new RuleVariable("ComponentId", ComponentIds.FLLEDShutter.Id)),
                                Actions.Create("GA-CloseShutterAfterExperiment",
                                new RuleVariable("ComponentId", ComponentIds.FLLEDShutter.Id)),
                            }),
                        },
                        Alternative=new Rule<GeneralProposal>()
                        {
                            Name="Specimen Protection With Colibri Mode",
                            Consequent=new RuleActionGroup<GeneralProposal>(new IRuleAction<GeneralProposal>[]
                            {
                                Actions.Create("GA-AddBeforeParameter",
                                new RuleVariable("ComponentId", ComponentIds.Colibri.Id),
                                new RuleVariable("Name", "LampMode"),
                                new RuleVariable("Value", PropertyConverter.GetInvariantStringFromEnum(ColibriMode.Off))),
                                Actions.Create("GA-AddAfterParameter",
                                new RuleVariable("ComponentId", ComponentIds.Colibri.Id),
                                new RuleVariable("Name", "LampMode"),
                                new RuleVariable("Value", PropertyConverter.GetInvariantStringFromEnum(ColibriMode.Off)))
                            }),
                        },
                    },
                    new Rule<GeneralProposal>()
                    {
                        Name="No Specimen Protection With External Shutter",
                        Predicate=Conditions.Create("GC-HasComponentId",
                            new RuleVariable("ComponentId", ComponentIds.RLExternalShutter.Id)),
                        Consequent= new RuleActionGroup<GeneralProposal>(new IRuleAction<GeneralProposal>[]
                        {
                            Actions.Create("GA-OpenShutterBeforeExperiment",
                                new RuleVariable("ComponentId", ComponentIds.RLExternalShutter.Id)),
                            Actions.Create("GA-OpenShutterAfterExperiment",
                                new RuleVariable("ComponentId", ComponentIds.RLExternalShutter.Id)),
                        }),
                    },
                    new Rule<GeneralProposal>()
                    {                            
                        Name="No Specimen Protection With Shutter",
                        Predicate=Conditions.Create("GC-HasComponentId",
                            new RuleVariable("ComponentId", ComponentIds.RLShutter.Id)),
                        Consequent= new RuleActionGroup<GeneralProposal>(new IRuleAction<GeneralProposal>[]
                        {
                            Actions.Create("GA-OpenShutterBeforeExperiment",
                                new RuleVariable("ComponentId", ComponentIds.RLShutter.Id)),
                            Actions.Create("GA-OpenShutterAfterExperiment",
                                new RuleVariable("ComponentId", ComponentIds.RLShutter.Id)),
                        }),
                    },
                }),
            });

            //VIVA TOME
            group.Actions.Add(
                new Rule<GeneralProposal>()
                {
                    Name = "VivaTome Other Lamp",
                    Predicate = Conditions.Create("GC-HasComponentId",
                        new RuleVariable("ComponentId", ComponentIds.OtherLampVivaTome.Id)),
                    Consequent = new Rule<GeneralProposal>()
                    {
                        Name="Specimen Protection With VivaTome Shutter",
                        Consequent= new RuleActionGroup<GeneralProposal>(new IRuleAction<GeneralProposal>[]
                        {
                            Actions.Create("GA-CloseShutterBeforeExperiment",
                                new RuleVariable("ComponentId", ComponentIds.VivaTomeShutter.Id)),
                            Actions.Create("GA-CloseShutterAfterExperiment",
                                new RuleVariable("ComponentId", ComponentIds.VivaTomeShutter.Id)),
                        }),
                    },
                });
        }
    }
}
