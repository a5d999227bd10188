/*
 * Builds a fixed tree of proposal rules for lamps in the reflected-light path and appends it to a
 * caller's rule group. Each top-level rule tests for one lamp component. Nested rules then test
 * which shutters are fitted and attach paired actions that close or open a shutter before and
 * after an experiment. The lamps fall into two families: four lamps that share one shutter
 * decision tree, and the HXP CAN lamp, whose rules also match on where it is mounted. Nothing is
 * evaluated here; the rules only describe conditions and actions, identified by string keys such
 * as GC-HasComponentId and GA-CloseShutterBeforeExperiment, for later evaluation against a
 * GeneralProposal.
 */
using System;
using System.Linq;

namespace Zenlelio.Micro.SmartSetup
{
    using Devices;
    using Processing;

    /// <summary>
    /// Some verbalized rules used by the smart setup.
    /// </summary>
    /// <remarks>
    /// <para>Rules are used to express a desired behaviour, instead of coding
    /// the desired actions directly. In complex scenarios the expression as 
    /// rules is favorable, especially when it comes to keeping root cause
    /// relationships apart from consequences of a decision.</para>
    /// <para>Rules basically consist of two parts: A predicate, that determines
    /// whether to apply the rule or not and a consequent that defines the
    /// actions, that will be executed when the rule has been fired.</para>
    /// </remarks>
    public partial class GeneralProposalRules : RuleCollection<GeneralProposal>
    {
        /// <summary>
        /// Appends seven rules to group.Actions, in this order: the four constant-lamp rules, then
        /// the HXP CAN rules for the LampPort, Colibri and SpecialDevice.VivaTome mount points. The
        /// group is only added to and is never cleared or checked, so calling the method twice on
        /// the same group appends every rule twice. Every action is created with a single
        /// ComponentId variable that names the shutter it targets. Close and open actions always
        /// come in before/after pairs, so a shutter proposed to close before an experiment is also
        /// proposed to close after it, and the same holds for opening.
        /// </summary>
        private void CreateRules_ReflectedLightPath_ConstantLightSources(
          RuleActionGroup<GeneralProposal> group)
        {
            // Other Lamp: when the RLOtherLamp component is present, the RLExternalShutter test
            // chooses between two branches. If the external shutter is fitted, it is closed before
            // and after the experiment, so protection rests on it; if RLShutter is fitted as well,
            // RLShutter is opened before and after. If there is no external shutter, the
            // Alternative falls back to RLShutter and closes it before and after. Example: lamp
            // plus both shutters gives four actions, close/close on the external shutter and
            // open/open on RLShutter. Lamp plus RLShutter alone gives close/close on RLShutter.
            // The lamp alone gives no shutter action.
            group.Actions.Add(new Rule<GeneralProposal>
            {
                Name = "Other Lamp",
                Predicate = Conditions.Create("GC-HasComponentId", new[]{
          new RuleVariable("ComponentId",ComponentIds.RLOtherLamp.Id),}),
                Consequent = new Rule<GeneralProposal>
                {
                    Name = "External Shutter Available",
                    Predicate = Conditions.Create("GC-HasComponentId", new[]{
            new RuleVariable("ComponentId",ComponentIds.RLExternalShutter.Id),}),
                    Consequent = new RuleActionGroup<GeneralProposal>(
              new Rule<GeneralProposal>
              {
                  Name = "Specimen Protection With External Shutter",
                  Consequent = new RuleActionGroup<GeneralProposal>(
                  Actions.Create("GA-CloseShutterBeforeExperiment", new[]{
              new RuleVariable("ComponentId",ComponentIds.RLExternalShutter.Id),}),
                  Actions.Create("GA-CloseShutterAfterExperiment", new[]{
              new RuleVariable("ComponentId",ComponentIds.RLExternalShutter.Id),})),
              },
              new Rule<GeneralProposal>
              {
                  Name = "No Specimen Protection With Shutter",
                  Predicate = Conditions.Create("GC-HasComponentId", new[]{
                  new RuleVariable("ComponentId",ComponentIds.RLShutter.Id),}),
                  Consequent = new RuleActionGroup<GeneralProposal>(
                  Actions.Create("GA-OpenShutterBeforeExperiment", new[]{
              new RuleVariable("ComponentId",ComponentIds.RLShutter.Id),}),
                  Actions.Create("GA-OpenShutterAfterExperiment", new[]{
              new RuleVariable("ComponentId",ComponentIds.RLShutter.Id),})),
              }
            ),
                    Alternative = new Rule<GeneralProposal>
                    {
                        Name = "Shutter Available",
                        Predicate = Conditions.Create("GC-HasComponentId", new[]{
              new RuleVariable("ComponentId",
              ComponentIds.RLShutter.Id),}),
                        Consequent = new Rule<GeneralProposal>
                        {
                            Name = "Specimen Protection With Shutter",
                            Consequent = new RuleActionGroup<GeneralProposal>(
                Actions.Create("GA-CloseShutterBeforeExperiment", new[]{
              new RuleVariable("ComponentId",ComponentIds.RLShutter.Id),}),
                Actions.Create("GA-CloseShutterAfterExperiment", new[]{
              new RuleVariable("ComponentId",ComponentIds.RLShutter.Id),}))
                        }
                    }
                }
            });
            // Other Lamp Left uses the same decision tree as the Other Lamp rule but is keyed on
            // RLOtherLampLeft. The four constant-lamp rules are written out in full rather than
            // shared. A change to how a shutter is chosen, or to which actions are proposed, must
            // therefore be repeated in every copy, or the lamps will be treated differently. The
            // inner rule names, such as External Shutter Available, are the same in all four
            // copies, so a name alone does not tell which lamp rule produced an action.
            group.Actions.Add(new Rule<GeneralProposal>
            {
                Name = "Other Lamp Left",
                Predicate = Conditions.Create("GC-HasComponentId", new[]{
          new RuleVariable("ComponentId",ComponentIds.RLOtherLampLeft.Id),}),
                Consequent = new Rule<GeneralProposal>
                {
                    Name = "External Shutter Available",
                    Predicate = Conditions.Create("GC-HasComponentId", new[]{
            new RuleVariable("ComponentId",ComponentIds.RLExternalShutter.Id),}),
                    Consequent = new RuleActionGroup<GeneralProposal>(
              new Rule<GeneralProposal>
              {
                  Name = "Specimen Protection With External Shutter",
                  Consequent = new RuleActionGroup<GeneralProposal>(
                  Actions.Create("GA-CloseShutterBeforeExperiment", new[]{
              new RuleVariable("ComponentId",ComponentIds.RLExternalShutter.Id),}),
                  Actions.Create("GA-CloseShutterAfterExperiment", new[]{
              new RuleVariable("ComponentId",ComponentIds.RLExternalShutter.Id),})),
              },
              new Rule<GeneralProposal>
              {
                  Name = "No Specimen Protection With Shutter",
                  Predicate = Conditions.Create("GC-HasComponentId", new[]{
                  new RuleVariable("ComponentId",ComponentIds.RLShutter.Id),}),
                  Consequent = new RuleActionGroup<GeneralProposal>(
                  Actions.Create("GA-OpenShutterBeforeExperiment", new[]{
              new RuleVariable("ComponentId",ComponentIds.RLShutter.Id),}),
                  Actions.Create("GA-OpenShutterAfterExperiment", new[]{
              new RuleVariable("ComponentId",ComponentIds.RLShutter.Id),})),
              }
            ),
                    Alternative = new Rule<GeneralProposal>
                    {
                        Name = "Shutter Available",
                        Predicate = Conditions.Create("GC-HasComponentId", new[]{
              new RuleVariable("ComponentId",
              ComponentIds.RLShutter.Id),}),
                        Consequent = new Rule<GeneralProposal>
                        {
                            Name = "Specimen Protection With Shutter",
                            Consequent = new RuleActionGroup<GeneralProposal>(
                Actions.Create("GA-CloseShutterBeforeExperiment", new[]{
              new RuleVariable("ComponentId",ComponentIds.RLShutter.Id),}),
                Actions.Create("GA-CloseShutterAfterExperiment", new[]{
              new RuleVariable("ComponentId",ComponentIds.RLShutter.Id),}))
                        }
                    }
                }
            });
            // Other Lamp Right uses the same tree again, keyed on RLOtherLampRight. Each lamp rule
            // tests only its own component id, and none of them excludes the others. A setup that
            // reports two of these lamps therefore matches two rules, and both rules propose the
            // same close and open actions on the same shutters.
            group.Actions.Add(new Rule<GeneralProposal>
            {
                Name = "Other Lamp Right",
                Predicate = Conditions.Create("GC-HasComponentId", new[]{
          new RuleVariable("ComponentId",ComponentIds.RLOtherLampRight.Id),}),
                Consequent = new Rule<GeneralProposal>
                {
                    Name = "External Shutter Available",
                    Predicate = Conditions.Create("GC-HasComponentId", new[]{
            new RuleVariable("ComponentId",ComponentIds.RLExternalShutter.Id),}),
                    Consequent = new RuleActionGroup<GeneralProposal>(
              new Rule<GeneralProposal>
              {
                  Name = "Specimen Protection With External Shutter",
                  Consequent = new RuleActionGroup<GeneralProposal>(
                  Actions.Create("GA-CloseShutterBeforeExperiment", new[]{
              new RuleVariable("ComponentId",ComponentIds.RLExternalShutter.Id),}),
                  Actions.Create("GA-CloseShutterAfterExperiment", new[]{
              new RuleVariable("ComponentId",ComponentIds.RLExternalShutter.Id),})),
              },
              new Rule<GeneralProposal>
              {
                  Name = "No Specimen Protection With Shutter",
                  Predicate = Conditions.Create("GC-HasComponentId", new[]{
                  new RuleVariable("ComponentId",ComponentIds.RLShutter.Id),}),
                  Consequent = new RuleActionGroup<GeneralProposal>(
                  Actions.Create("GA-OpenShutterBeforeExperiment", new[]{
              new RuleVariable("ComponentId",ComponentIds.RLShutter.Id),}),
                  Actions.Create("GA-OpenShutterAfterExperiment", new[]{
              new RuleVariable("ComponentId",ComponentIds.RLShutter.Id),})),
              }
            ),
                    Alternative = new Rule<GeneralProposal>
                    {
                        Name = "Shutter Available",
                        Predicate = Conditions.Create("GC-HasComponentId", new[]{
              new RuleVariable("ComponentId",
              ComponentIds.RLShutter.Id),}),
                        Consequent = new Rule<GeneralProposal>
                        {
                            Name = "Specimen Protection With Shutter",
                            Consequent = new RuleActionGroup<GeneralProposal>(
                Actions.Create("GA-CloseShutterBeforeExperiment", new[]{
              new RuleVariable("ComponentId",ComponentIds.RLShutter.Id),}),
                Actions.Create("GA-CloseShutterAfterExperiment", new[]{
              new RuleVariable("ComponentId",ComponentIds.RLShutter.Id),}))
                        }
                    }
                }
            });
            // Other Lamp General is keyed on OtherLampGeneral rather than on an RL-prefixed id,
            // yet its branches still name only RLExternalShutter and RLShutter. Within the
            // external-shutter branch, the protecting rule is listed before the rule that opens
            // RLShutter, matching the other three copies. Because that protecting rule sets no
            // predicate, the external-shutter test one level up is its only guard.
            group.Actions.Add(new Rule<GeneralProposal>
            {
                Name = "Other Lamp General",
                Predicate = Conditions.Create("GC-HasComponentId", new[]{
          new RuleVariable("ComponentId",ComponentIds.OtherLampGeneral.Id),}),
                Consequent = new Rule<GeneralProposal>
                {
                    Name = "External Shutter Available",
                    Predicate = Conditions.Create("GC-HasComponentId", new[]{
            new RuleVariable("ComponentId",ComponentIds.RLExternalShutter.Id),}),
                    Consequent = new RuleActionGroup<GeneralProposal>(
              new Rule<GeneralProposal>
              {
                  Name = "Specimen Protection With External Shutter",
                  Consequent = new RuleActionGroup<GeneralProposal>(
                  Actions.Create("GA-CloseShutterBeforeExperiment", new[]{
              new RuleVariable("ComponentId",ComponentIds.RLExternalShutter.Id),}),
                  Actions.Create("GA-CloseShutterAfterExperiment", new[]{
              new RuleVariable("ComponentId",ComponentIds.RLExternalShutter.Id),})),
              },
              new Rule<GeneralProposal>
              {
                  Name = "No Specimen Protection With Shutter",
                  Predicate = Conditions.Create("GC-HasComponentId", new[]{
                  new RuleVariable("ComponentId",ComponentIds.RLShutter.Id),}),
                  Consequent = new RuleActionGroup<GeneralProposal>(
                  Actions.Create("GA-OpenShutterBeforeExperiment", new[]{
              new RuleVariable("ComponentId",ComponentIds.RLShutter.Id),}),
                  Actions.Create("GA-OpenShutterAfterExperiment", new[]{
              new RuleVariable("ComponentId",ComponentIds.RLShutter.Id),})),
              }
            ),
                    Alternative = new Rule<GeneralProposal>
                    {
                        Name = "Shutter Available",
                        Predicate = Conditions.Create("GC-HasComponentId", new[]{
              new RuleVariable("ComponentId",
              ComponentIds.RLShutter.Id),}),
                        Consequent = new Rule<GeneralProposal>
                        {
                            Name = "Specimen Protection With Shutter",
                            Consequent = new RuleActionGroup<GeneralProposal>(
                Actions.Create("GA-CloseShutterBeforeExperiment", new[]{
              new RuleVariable("ComponentId",ComponentIds.RLShutter.Id),}),
                Actions.Create("GA-CloseShutterAfterExperiment", new[]{
              new RuleVariable("ComponentId",ComponentIds.RLShutter.Id),}))
                        }
                    }
                }
            });
            // HXP CAN lamp on the lamp port: the RuleConjunction requires both the HXP120CAN
            // component and a GC-HXPCANMountPoint condition whose MountPoint variable is the
            // literal LampPort. That string must match exactly what the mount-point condition
            // compares against. Unlike the constant lamps, there is no fallback chain. The
            // HXP120Shutter rule sets no predicate, so the outer conjunction alone guards closing
            // that shutter before and after. RLExternalShutter and RLShutter are each tested on
            // their own and opened before and after when fitted. Example: HXP120CAN on LampPort
            // with only RLShutter gives close/close on HXP120Shutter and open/open on RLShutter.
            group.Actions.Add(new Rule<GeneralProposal>
            {
                Name = "HXP CAN Lamp (On Lamp Port)",
                Predicate = new RuleConjunction<GeneralProposal>(
                           Conditions.Create("GC-HasComponentId", new[]{
              new RuleVariable("ComponentId",ComponentIds.HXP120CAN.Id),}),
          Conditions.Create("GC-HXPCANMountPoint", new[]{
              new RuleVariable("MountPoint","LampPort"),}
        )),
                Consequent = new RuleActionGroup<GeneralProposal>(
              new Rule<GeneralProposal>
              {
                  Name = "Specimen Protection With HXP Shutter",
                  Consequent = new RuleActionGroup<GeneralProposal>(
                  Actions.Create("GA-CloseShutterBeforeExperiment", new[]{
              new RuleVariable("ComponentId",ComponentIds.HXP120Shutter.Id),}),
                  Actions.Create("GA-CloseShutterAfterExperiment", new[]{
              new RuleVariable("ComponentId",ComponentIds.HXP120Shutter.Id),})),
              },
              new Rule<GeneralProposal>
              {
                  Name = "No Specimen Protection With External Shutter",
                  Predicate = Conditions.Create("GC-HasComponentId", new[]{
                  new RuleVariable("ComponentId",ComponentIds.RLExternalShutter.Id),}),
                  Consequent = new RuleActionGroup<GeneralProposal>(
                  Actions.Create("GA-OpenShutterBeforeExperiment", new[]{
              new RuleVariable("ComponentId",ComponentIds.RLExternalShutter.Id),}),
                  Actions.Create("GA-OpenShutterAfterExperiment", new[]{
              new RuleVariable("ComponentId",ComponentIds.RLExternalShutter.Id),})),
              },
              new Rule<GeneralProposal>
              {
                  Name = "No Specimen Protection With Shutter",
                  Predicate = Conditions.Create("GC-HasComponentId", new[]{
                  new RuleVariable("ComponentId",ComponentIds.RLShutter.Id),}),
                  Consequent = new RuleActionGroup<GeneralProposal>(
                  Actions.Create("GA-OpenShutterBeforeExperiment", new[]{
              new RuleVariable("ComponentId",ComponentIds.RLShutter.Id),}),
                  Actions.Create("GA-OpenShutterAfterExperiment", new[]{
              new RuleVariable("ComponentId",ComponentIds.RLShutter.Id),})),
              }
            )
            });
            // This rule is identical to the LampPort rule except that its MountPoint value is
            // Colibri. The three HXP rules share the same component test and differ only in that
            // string. A mount point other than LampPort, Colibri or SpecialDevice.VivaTome
            // therefore matches none of them, and the HXP lamp then receives no shutter proposal
            // at all, not even the close actions on HXP120Shutter.
            group.Actions.Add(new Rule<GeneralProposal>
            {
                Name = "HXP CAN Lamp (On Colibri)",
                Predicate = new RuleConjunction<GeneralProposal>(
                           Conditions.Create("GC-HasComponentId", new[]{
              new RuleVariable("ComponentId",ComponentIds.HXP120CAN.Id),}),
          Conditions.Create("GC-HXPCANMountPoint", new[]{
              new RuleVariable("MountPoint","Colibri"),}
        )),
                Consequent = new RuleActionGroup<GeneralProposal>(
              new Rule<GeneralProposal>
              {
                  Name = "Specimen Protection With HXP Shutter",
                  Consequent = new RuleActionGroup<GeneralProposal>(
                  Actions.Create("GA-CloseShutterBeforeExperiment", new[]{
              new RuleVariable("ComponentId",ComponentIds.HXP120Shutter.Id),}),
                  Actions.Create("GA-CloseShutterAfterExperiment", new[]{
              new RuleVariable("ComponentId",ComponentIds.HXP120Shutter.Id),})),
              },
              new Rule<GeneralProposal>
              {
                  Name = "No Specimen Protection With External Shutter",
                  Predicate = Conditions.Create("GC-HasComponentId", new[]{
                  new RuleVariable("ComponentId",ComponentIds.RLExternalShutter.Id),}),
                  Consequent = new RuleActionGroup<GeneralProposal>(
                  Actions.Create("GA-OpenShutterBeforeExperiment", new[]{
              new RuleVariable("ComponentId",ComponentIds.RLExternalShutter.Id),}),
                  Actions.Create("GA-OpenShutterAfterExperiment", new[]{
              new RuleVariable("ComponentId",ComponentIds.RLExternalShutter.Id),})),
              },
              new Rule<GeneralProposal>
              {
                  Name = "No Specimen Protection With Shutter",
                  Predicate = Conditions.Create("GC-HasComponentId", new[]{
                  new RuleVariable("ComponentId",ComponentIds.RLShutter.Id),}),
                  Consequent = new RuleActionGroup<GeneralProposal>(
                  Actions.Create("GA-OpenShutterBeforeExperiment", new[]{
              new RuleVariable("ComponentId",ComponentIds.RLShutter.Id),}),
                  Actions.Create("GA-OpenShutterAfterExperiment", new[]{
              new RuleVariable("ComponentId",ComponentIds.RLShutter.Id),})),
              }
            )
            });
            // On the VivaTome mount point, the HXP120Shutter is again closed before and after, but
            // the shutter that is opened is VivaTomeShutter, when it is fitted. This rule has no
            // branches for RLExternalShutter or RLShutter, so it proposes nothing for those
            // shutters even when they are present. The MountPoint value is the dotted literal
            // SpecialDevice.VivaTome, which must match the mount-point condition character for
            // character.
            group.Actions.Add(new Rule<GeneralProposal>
            {
                Name = "HXP CAN Lamp (On VivaTome)",
                Predicate = new RuleConjunction<GeneralProposal>(
                           Conditions.Create("GC-HasComponentId", new[]{
              new RuleVariable("ComponentId",ComponentIds.HXP120CAN.Id),}),
          Conditions.Create("GC-HXPCANMountPoint", new[]{
              new RuleVariable("MountPoint","SpecialDevice.VivaTome"),}
        )),
                Consequent = new RuleActionGroup<GeneralProposal>(
              new Rule<GeneralProposal>
              {
                  Name = "Specimen Protection With HXP Shutter",
                  Consequent = new RuleActionGroup<GeneralProposal>(
                  Actions.Create("GA-CloseShutterBeforeExperiment", new[]{
              new RuleVariable("ComponentId",ComponentIds.HXP120Shutter.Id),}),
                  Actions.Create("GA-CloseShutterAfterExperiment", new[]{
              new RuleVariable("ComponentId",ComponentIds.HXP120Shutter.Id),})),
              },
              new Rule<GeneralProposal>
              {
                  Name = "No Specimen Protection With VivaTome Shutter",
                  Predicate = Conditions.Create("GC-HasComponentId", new[]{
                  new RuleVariable("ComponentId",ComponentIds.VivaTomeShutter.Id),}),
                  Consequent = new RuleActionGroup<GeneralProposal>(
                  Actions.Create("GA-OpenShutterBeforeExperiment", new[]{
              new RuleVariable("ComponentId",ComponentIds.VivaTomeShutter.Id),}),
                  Actions.Create("GA-OpenShutterAfterExperiment", new[]{
              new RuleVariable("ComponentId",ComponentIds.VivaTomeShutter.Id),})),
              }
            )
            });
        }
    }
}
