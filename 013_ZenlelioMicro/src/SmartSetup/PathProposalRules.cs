/*
 * Builds the rule tree that the base RuleCollection applies to PathProposal objects. Proposals
 * whose leaf node has the wrong role are rejected, and the rest receive lamp, LED, laser, shutter
 * and contrast-method actions. The constructor only hands the condition and action sets to the
 * base class, and Rules stays unpopulated until CreateRules runs. CreateRules calls one builder
 * per light path type; each builder fills a RuleActionGroup through smaller helpers, and the
 * result is wrapped in a top-level Rule whose predicate checks the proposal's light path type.
 * Components are matched by ComponentIds entries or by assembly-qualified device type names, and
 * every parameter value is passed as a string.
 */
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Compounds;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.SmartSetup
{
  /// <summary>
  /// Rule collection over PathProposal whose rules are built in code rather than loaded. Its
  /// conditions and actions are the static members of PathProposalConditions and
  /// PathProposalActions, turned into rule parts through the inherited Conditions and Actions
  /// factories.
  /// </summary>
  public class PathProposalRules : RuleCollection<PathProposal>
  {
    /// <summary>
    /// Public string constant holding the element name PathRules. Because it is const, other
    /// assemblies compile its value into their own code and must be rebuilt if it changes.
    /// </summary>
    public const string PersistenceElement = "PathRules";

    /// <summary>
    /// Creating the collection builds no rules. Callers must invoke CreateRules afterwards,
    /// otherwise Rules holds only what the base class starts with.
    /// </summary>
    public PathProposalRules()
      : base(new PathProposalConditions(), new PathProposalActions())
    {
    }

    /// <summary>
    /// Fills Rules with four top-level rules in a fixed order: All Paths, then transmitted,
    /// reflected and observation. Each path group is populated before its wrapper rule is added.
    /// Nothing clears Rules first, so a second call appends another full set of four rules next to
    /// the first one.
    /// </summary>
    public void CreateRules()
    {
      // One group per top-level rule. The All Paths group is handed straight to its rule without
      // any builder call.
      RuleActionGroup<PathProposal> actionGroupAllPaths = new RuleActionGroup<PathProposal>();
      RuleActionGroup<PathProposal> actionGroupTransmittedLightPath = new RuleActionGroup<PathProposal>();
      RuleActionGroup<PathProposal> actionGroupReflectedLightPath = new RuleActionGroup<PathProposal>();
      RuleActionGroup<PathProposal> actionGroupObservationPath = new RuleActionGroup<PathProposal>();

      // The transmitted and reflected builders both begin their groups with the same Require Light
      // Source rule, while the observation builder begins with Require Light Sink. Everything
      // after that first rule is specific to the path type.
      CreateRules_TransmittedLightPath(actionGroupTransmittedLightPath);
      CreateRules_ReflectedLightPath(actionGroupReflectedLightPath);
      CreateRules_ObservationPath(actionGroupObservationPath);

      // Wrapper with no predicate around the All Paths group. It is the first entry added to
      // Rules, ahead of the three per-path wrappers.
      Rules.Add(new Rule<PathProposal>("All Paths", actionGroupAllPaths));
      // The light path type is compared as the invariant string of the enum value, so the
      // condition sees the same text whatever the current culture. Transmitted-light proposals
      // reach the group built by CreateRules_TransmittedLightPath.
      Rules.Add(new Rule<PathProposal>("Transmitted Light Paths",
        Conditions.Create(PathProposalConditions.HasLightPathType,
        new RuleVariable(
          PathProposalConditions.ParameterLightPathType,
          PropertyConverter.GetInvariantStringFromEnum(LightPathType.Transmitted)
        )),
        actionGroupTransmittedLightPath));
      // The reflected-light group is keyed to LightPathType.Reflected. Proposals of that type are
      // the ones that reach the reflected source, shutter and contrast rules.
      Rules.Add(new Rule<PathProposal>("Reflected Light Paths",
        Conditions.Create(PathProposalConditions.HasLightPathType,
        new RuleVariable(
          PathProposalConditions.ParameterLightPathType,
          PropertyConverter.GetInvariantStringFromEnum(LightPathType.Reflected)
        )),
        actionGroupReflectedLightPath));
      // Observation proposals are keyed to LightPathType.Observation and reach the group whose
      // first rule demands a sink rather than a source.
      Rules.Add(new Rule<PathProposal>("Observation Paths",
        Conditions.Create(PathProposalConditions.HasLightPathType,
        new RuleVariable(
          PathProposalConditions.ParameterLightPathType,
          PropertyConverter.GetInvariantStringFromEnum(LightPathType.Observation)
        )),
        actionGroupObservationPath));
    }

    /// <summary>
    /// Builds the transmitted-light group. A source requirement comes first, followed by three
    /// named sub-rules for constant sources, controllable sources and contrast methods, added in
    /// that order.
    /// </summary>
    private void CreateRules_TransmittedLightPath(RuleActionGroup<PathProposal> group)
    {
      // Placed first in the group, so the reject rule comes before every source and contrast rule
      // added after it.
      CreateRules_TransmittedLightPath_ReflectedLightPath_RequireLightSource(group);

      // Each sub-group is filled by its own helper and then wrapped in a Rule with no predicate.
      // The per-source predicates inside the sub-group decide which of its entries apply.
      RuleActionGroup<PathProposal> actionGroupConstantLightSources = new RuleActionGroup<PathProposal>();
      RuleActionGroup<PathProposal> actionGroupControlableLightSources = new RuleActionGroup<PathProposal>();
      RuleActionGroup<PathProposal> actionGroupTransmittedLightContrastMethods = new RuleActionGroup<PathProposal>();

      CreateRules_TransmittedLightPath_ConstantLightSources(actionGroupConstantLightSources);
      CreateRules_TransmittedLightPath_ControlableLightSources(actionGroupControlableLightSources);
      CreateRules_TransmittedLightPath_TransmittedLightContrastMethods(actionGroupTransmittedLightContrastMethods);

      // Wrapper names are the only labels these sub-rules carry. The names Constant Light Sources
      // and Controlable Light Sources are reused in the reflected group, so a name alone does not
      // tell which path a rule belongs to.
      group.Actions.Add(new Rule<PathProposal>("Constant Light Sources", actionGroupConstantLightSources));
      group.Actions.Add(new Rule<PathProposal>("Controlable Light Sources", actionGroupControlableLightSources));
      group.Actions.Add(new Rule<PathProposal>("Transmitted Light Contrast Methods", actionGroupTransmittedLightContrastMethods));
    }

    /// <summary>
    /// Builds the reflected-light group from the same source requirement plus six sub-groups:
    /// constant, controllable, special and fast sources, then contrast methods and fluorescence.
    /// </summary>
    private void CreateRules_ReflectedLightPath(RuleActionGroup<PathProposal> group)
    {
      // Same helper as in the transmitted group. Each call constructs a new Require Light Source
      // rule, so the two groups hold separate rule instances.
      CreateRules_TransmittedLightPath_ReflectedLightPath_RequireLightSource(group);

      RuleActionGroup<PathProposal> actionGroupConstantLightSources = new RuleActionGroup<PathProposal>();
      RuleActionGroup<PathProposal> actionGroupControlableLightSources = new RuleActionGroup<PathProposal>();
      // The special group holds the Colibri lamp rule. The fast group holds the Colibri LED,
      // Sutter Lambda DG, AOTF, laser port and laser line rules; see their helpers.
      RuleActionGroup<PathProposal> actionGroupSpecialLightSources = new RuleActionGroup<PathProposal>();
      RuleActionGroup<PathProposal> actionGroupFastLightSources = new RuleActionGroup<PathProposal>();
      RuleActionGroup<PathProposal> actionGroupReflectedLightContrastMethods = new RuleActionGroup<PathProposal>();
      RuleActionGroup<PathProposal> actionGroupReflectedLightFluorescence = new RuleActionGroup<PathProposal>();

      CreateRules_ReflectedLightPath_ConstantLightSources(actionGroupConstantLightSources);
      CreateRules_ReflectedLightPath_ControlableLightSources(actionGroupControlableLightSources);
      CreateRules_ReflectedLightPath_SpecialLightSources(actionGroupSpecialLightSources);
      CreateRules_ReflectedLightPath_FastLightSources(actionGroupFastLightSources);
      CreateRules_ReflectedLightPath_ReflectedLightContrastMethods(actionGroupReflectedLightContrastMethods);
      CreateRules_ReflectedLightPath_ReflectedLightFluorescence(actionGroupReflectedLightFluorescence);

      // Sub-rules are added in the order of the helper calls above, so moving one changes its
      // position among the group's actions.
      group.Actions.Add(new Rule<PathProposal>("Constant Light Sources", actionGroupConstantLightSources));
      group.Actions.Add(new Rule<PathProposal>("Controlable Light Sources", actionGroupControlableLightSources));
      group.Actions.Add(new Rule<PathProposal>("Special Light Sources", actionGroupSpecialLightSources));
      group.Actions.Add(new Rule<PathProposal>("Fast Light Sources", actionGroupFastLightSources));
      group.Actions.Add(new Rule<PathProposal>("Reflected Light Contrast Methods", actionGroupReflectedLightContrastMethods));
      group.Actions.Add(new Rule<PathProposal>("Reflected Light Fluorescence", actionGroupReflectedLightFluorescence));
    }

    /// <summary>
    /// Builds the observation group: a sink requirement followed by transmitted contrast, reflected
    /// contrast and fluorescence sub-groups. No light source rules are added here, so lamp, LED and
    /// shutter actions come from the transmitted and reflected groups.
    /// </summary>
    private void CreateRules_ObservationPath(RuleActionGroup<PathProposal> group)
    {
      // Observation paths must end in a sink, so this takes the place of the source requirement
      // used by the other two groups.
      CreateRules_ObservationPath_RequireLightSink(group);

      RuleActionGroup<PathProposal> actionGroupTransmittedLightContrastMethods = new RuleActionGroup<PathProposal>();
      RuleActionGroup<PathProposal> actionGroupReflectedLightContrastMethods = new RuleActionGroup<PathProposal>();
      RuleActionGroup<PathProposal> actionGroupReflectedLightFluorescence = new RuleActionGroup<PathProposal>();

      CreateRules_ObservationPath_TransmittedLightContrastMethods(actionGroupTransmittedLightContrastMethods);
      CreateRules_ObservationPath_ReflectedLightContrastMethods(actionGroupReflectedLightContrastMethods);
      CreateRules_ObservationPath_ReflectedLightFluorescence(actionGroupReflectedLightFluorescence);

      // The first two sub-rules reuse names from the transmitted and reflected groups but hold
      // different rules, built by the ObservationPath helpers.
      group.Actions.Add(new Rule<PathProposal>("Transmitted Light Contrast Methods", actionGroupTransmittedLightContrastMethods));
      group.Actions.Add(new Rule<PathProposal>("Reflected Light Contrast Methods", actionGroupReflectedLightContrastMethods));
      group.Actions.Add(new Rule<PathProposal>("Reflected Light Fluorescence", actionGroupReflectedLightFluorescence));
    }

    /// <summary>
    /// Adds a rule that rejects a proposal whose leaf node is not of type Source. The predicate
    /// negates HasLeafNodeType, so a leaf of type Sink, or of any other node type, triggers the
    /// Reject action. A leaf of type Source fails the negated predicate, and the rule adds nothing.
    /// </summary>
    private void CreateRules_TransmittedLightPath_ReflectedLightPath_RequireLightSource(RuleActionGroup<PathProposal> group)
    {
      // The node type is passed as the enum member name produced by ToString, not through
      // PropertyConverter as the light path type is.
      group.Actions.Add(new Rule<PathProposal>()
      {
        Name = "Require Light Source",
        Predicate = Conditions.CreateNegated(PathProposalConditions.HasLeafNodeType,
          new RuleVariable(
            PathProposalConditions.ParameterNodeType,
            NodeType.Source.ToString()
          )),
        Consequent = Actions.Create(PathProposalActions.Reject)
      });
    }

    /// <summary>
    /// Counterpart of the source requirement for observation paths. A proposal whose leaf node is
    /// not a Sink is rejected through the negated HasLeafNodeType condition.
    /// </summary>
    private void CreateRules_ObservationPath_RequireLightSink(RuleActionGroup<PathProposal> group)
    {
      // Added before the observation contrast sub-rules, in the same position the source
      // requirement holds in the other two groups.
      group.Actions.Add(new Rule<PathProposal>()
      {
        Name = "Require Light Sink",
        Predicate = Conditions.CreateNegated(PathProposalConditions.HasLeafNodeType,
          new RuleVariable(
            PathProposalConditions.ParameterNodeType,
            NodeType.Sink.ToString()
          )),
        Consequent = Actions.Create(PathProposalActions.Reject)
      });
    }

    /// <summary>
    /// Rules for transmitted sources that these rules do not switch on or off: a matching leaf only
    /// receives a shutter to close after the path. Each entry checks for the external shutter
    /// first, then the internal one. If neither shutter is part of the proposal, the chain ends
    /// without an action, because these sources have no lamp-off fallback.
    /// </summary>
    private void CreateRules_TransmittedLightPath_ConstantLightSources(RuleActionGroup<PathProposal> group)
    {
      // Matches when the proposal's leaf component is TLOtherLamp. Example: a path that ends at
      // this lamp and contains both TLExternalShutter and TLShutter gets CloseShutterAfterPath for
      // the external shutter. The internal shutter is not used, because it sits in the Alternative
      // branch that follows a failed external check.
      group.Actions.Add(new Rule<PathProposal>()
      {
        Name = "Other Lamp",
        Predicate = Conditions.Create(PathProposalConditions.HasLeafComponentId,
          new RuleVariable(
            PathProposalConditions.ParameterComponentId,
            ComponentIds.TLOtherLamp.Id
          )),
        Consequent = new Rule<PathProposal>()
        {
          Name = "Specimen Protection With External Shutter",
          Predicate = Conditions.Create(PathProposalConditions.HasComponentId,
            new RuleVariable(
              PathProposalConditions.ParameterComponentId,
              ComponentIds.TLExternalShutter.Id
            )),
          Consequent = Actions.Create(PathProposalActions.CloseShutterAfterPath,
            new RuleVariable(
              PathProposalActions.ParameterComponentId,
              ComponentIds.TLExternalShutter.Id
            )),
          Alternative = new Rule<PathProposal>()
          {
            Name = "Specimen Protection With Shutter",
            Predicate = Conditions.Create(PathProposalConditions.HasComponentId,
              new RuleVariable(
                PathProposalConditions.ParameterComponentId,
                ComponentIds.TLShutter.Id
              )),
            Consequent = Actions.Create(PathProposalActions.CloseShutterAfterPath,
              new RuleVariable(
                PathProposalActions.ParameterComponentId,
                ComponentIds.TLShutter.Id
              ))
          }
        }
      }); 
      // Same shutter chain as the rule above, keyed to the TLOtherLampLeft leaf. A change to the
      // shutter order has to be repeated in all three Other Lamp rules.
      group.Actions.Add(new Rule<PathProposal>()
      {
        Name = "Other Lamp Left",
        Predicate = Conditions.Create(PathProposalConditions.HasLeafComponentId,
          new RuleVariable(
            PathProposalConditions.ParameterComponentId,
            ComponentIds.TLOtherLampLeft.Id
          )),
        Consequent = new Rule<PathProposal>()
        {
          Name = "Specimen Protection With External Shutter",
          Predicate = Conditions.Create(PathProposalConditions.HasComponentId,
            new RuleVariable(
              PathProposalConditions.ParameterComponentId,
              ComponentIds.TLExternalShutter.Id
            )),
          Consequent = Actions.Create(PathProposalActions.CloseShutterAfterPath,
            new RuleVariable(
              PathProposalActions.ParameterComponentId,
              ComponentIds.TLExternalShutter.Id
            )),
          Alternative = new Rule<PathProposal>()
          {
            Name = "Specimen Protection With Shutter",
            Predicate = Conditions.Create(PathProposalConditions.HasComponentId,
              new RuleVariable(
                PathProposalConditions.ParameterComponentId,
                ComponentIds.TLShutter.Id
              )),
            Consequent = Actions.Create(PathProposalActions.CloseShutterAfterPath,
              new RuleVariable(
                PathProposalActions.ParameterComponentId,
                ComponentIds.TLShutter.Id
              ))
          }
        }
      });
      // Right-hand counterpart keyed to TLOtherLampRight, with the same external-then-internal
      // shutter chain.
      group.Actions.Add(new Rule<PathProposal>()
      {
        Name = "Other Lamp Right",
        Predicate = Conditions.Create(PathProposalConditions.HasLeafComponentId,
          new RuleVariable(
            PathProposalConditions.ParameterComponentId,
            ComponentIds.TLOtherLampRight.Id
          )),
        Consequent = new Rule<PathProposal>()
        {
          Name = "Specimen Protection With External Shutter",
          Predicate = Conditions.Create(PathProposalConditions.HasComponentId,
            new RuleVariable(
              PathProposalConditions.ParameterComponentId,
              ComponentIds.TLExternalShutter.Id
            )),
          Consequent = Actions.Create(PathProposalActions.CloseShutterAfterPath,
            new RuleVariable(
              PathProposalActions.ParameterComponentId,
              ComponentIds.TLExternalShutter.Id
            )),
          Alternative = new Rule<PathProposal>()
          {
            Name = "Specimen Protection With Shutter",
            Predicate = Conditions.Create(PathProposalConditions.HasComponentId,
              new RuleVariable(
                PathProposalConditions.ParameterComponentId,
                ComponentIds.TLShutter.Id
              )),
            Consequent = Actions.Create(PathProposalActions.CloseShutterAfterPath,
              new RuleVariable(
                PathProposalActions.ParameterComponentId,
                ComponentIds.TLShutter.Id
              ))
          }
        }
      });
    }

    /// <summary>
    /// Rules for transmitted sources whose intensity the actions control. Each matching lamp gets
    /// two rules. The first turns the lamp on before the path with threshold 0.0 and default 0.5.
    /// The second is a protection chain that closes a shutter after the path or, when no shutter is
    /// found, turns the lamp off after the path.
    /// </summary>
    private void CreateRules_TransmittedLightPath_ControlableLightSources(RuleActionGroup<PathProposal> group)
    {
      // Example: a path that ends at TLHalogenLamp and has TLShutter but no TLExternalShutter
      // first gets TurnOnLampBeforePath with threshold 0.0 and default 0.5. The external shutter
      // check then fails, and CloseShutterAfterPath on TLShutter is added. TurnOffLampAfterPath is
      // reached only when neither shutter is in the proposal.
      group.Actions.Add(new Rule<PathProposal>()
        {
          Name = "Halogen Lamp",
          Predicate = Conditions.Create(PathProposalConditions.HasLeafComponentId,
            new RuleVariable(
              PathProposalConditions.ParameterComponentId,
              ComponentIds.TLHalogenLamp.Id
            )),
          Consequent = new RuleActionGroup<PathProposal>(
              new Rule<PathProposal>()
              {
                Name = "Default Lamp Intensity",
                Consequent = Actions.CreateContext(PathProposalActions.TurnOnLampBeforePath,
                  new RuleVariable(
                    PathProposalActions.ParameterThreshold,
                    PropertyConverter.GetInvariantStringFromDouble(0.0)
                  ),
                  new RuleVariable(
                    PathProposalActions.ParameterDefault,
                    PropertyConverter.GetInvariantStringFromDouble(0.5)
                  ))
              },
              new Rule<PathProposal>()
              {
                Name = "Specimen Protection With External Shutter",
                Predicate = Conditions.Create(PathProposalConditions.HasComponentId,
                  new RuleVariable(
                    PathProposalConditions.ParameterComponentId,
                    ComponentIds.TLExternalShutter.Id
                  )),
                Consequent = Actions.Create(PathProposalActions.CloseShutterAfterPath,
                  new RuleVariable(
                    PathProposalActions.ParameterComponentId,
                    ComponentIds.TLExternalShutter.Id
                  )),
                Alternative = new Rule<PathProposal>()
                {
                  Name = "Specimen Protection With Shutter",
                  Predicate = Conditions.Create(PathProposalConditions.HasComponentId,
                    new RuleVariable(
                      PathProposalConditions.ParameterComponentId,
                      ComponentIds.TLShutter.Id
                    )),
                  Consequent = Actions.Create(PathProposalActions.CloseShutterAfterPath,
                    new RuleVariable(
                      PathProposalActions.ParameterComponentId,
                      ComponentIds.TLShutter.Id
                    )),
                  Alternative = new Rule<PathProposal>()
                  {
                    Name = "Specimen Protection With Lamp Intensity",
                    Consequent = Actions.Create(PathProposalActions.TurnOffLampAfterPath)
                  }
                }
              }
            )
        });
      // Same pattern for the ReoTLLamp leaf. The lamp is turned on before the path with threshold
      // 0.0 and default 0.5. After the path, the external shutter is closed, or else the internal
      // shutter, or else the lamp is turned off.
      group.Actions.Add(new Rule<PathProposal>()
      {
        Name = "REO Lamp",
        Predicate = Conditions.Create(PathProposalConditions.HasLeafComponentId,
          new RuleVariable(
            PathProposalConditions.ParameterComponentId,
            ComponentIds.ReoTLLamp.Id
          )),
        Consequent = new RuleActionGroup<PathProposal>(
            new Rule<PathProposal>()
            {
              Name = "Default Lamp Intensity",
              Consequent = Actions.CreateContext(PathProposalActions.TurnOnLampBeforePath,
                new RuleVariable(
                  PathProposalActions.ParameterThreshold,
                  PropertyConverter.GetInvariantStringFromDouble(0.0)
                ),
                new RuleVariable(
                  PathProposalActions.ParameterDefault,
                  PropertyConverter.GetInvariantStringFromDouble(0.5)
                ))
            },
            new Rule<PathProposal>()
            {
              Name = "Specimen Protection With External Shutter",
              Predicate = Conditions.Create(PathProposalConditions.HasComponentId,
                new RuleVariable(
                  PathProposalConditions.ParameterComponentId,
                  ComponentIds.TLExternalShutter.Id
                )),
              Consequent = Actions.Create(PathProposalActions.CloseShutterAfterPath,
                new RuleVariable(
                  PathProposalActions.ParameterComponentId,
                  ComponentIds.TLExternalShutter.Id
                )),
              Alternative = new Rule<PathProposal>()
              {
                Name = "Specimen Protection With Shutter",
                Predicate = Conditions.Create(PathProposalConditions.HasComponentId,
                  new RuleVariable(
                    PathProposalConditions.ParameterComponentId,
                    ComponentIds.TLShutter.Id
                  )),
                Consequent = Actions.Create(PathProposalActions.CloseShutterAfterPath,
                  new RuleVariable(
                    PathProposalActions.ParameterComponentId,
                    ComponentIds.TLShutter.Id
                  )),
                Alternative = new Rule<PathProposal>()
                {
                  Name = "Specimen Protection With Lamp Intensity",
                  Consequent = Actions.Create(PathProposalActions.TurnOffLampAfterPath)
                }
              }
            }
          )
      });
      // The DL450 lamp rule skips the external shutter check. Protection is TLShutter when it is
      // present, otherwise turning the lamp off after the path.
      group.Actions.Add(new Rule<PathProposal>()
      {
        Name = "DL 450 Lamp",
        Predicate = Conditions.Create(PathProposalConditions.HasLeafComponentId,
          new RuleVariable(
            PathProposalConditions.ParameterComponentId,
            ComponentIds.DL450Lamp.Id
          )),
        Consequent = new RuleActionGroup<PathProposal>(
            new Rule<PathProposal>()
            {
              Name = "Default Lamp Intensity",
              Consequent = Actions.CreateContext(PathProposalActions.TurnOnLampBeforePath,
                new RuleVariable(
                  PathProposalActions.ParameterThreshold,
                  PropertyConverter.GetInvariantStringFromDouble(0.0)
                ),
                new RuleVariable(
                  PathProposalActions.ParameterDefault,
                  PropertyConverter.GetInvariantStringFromDouble(0.5)
                ))
            },
            new Rule<PathProposal>()
            {
              Name = "Specimen Protection With Shutter",
              Predicate = Conditions.Create(PathProposalConditions.HasComponentId,
                new RuleVariable(
                  PathProposalConditions.ParameterComponentId,
                  ComponentIds.TLShutter.Id
                )),
              Consequent = Actions.Create(PathProposalActions.CloseShutterAfterPath,
                new RuleVariable(
                  PathProposalActions.ParameterComponentId,
                  ComponentIds.TLShutter.Id
                )),
              Alternative = new Rule<PathProposal>()
              {
                Name = "Specimen Protection With Lamp Intensity",
                Consequent = Actions.Create(PathProposalActions.TurnOffLampAfterPath)
              }
            }
          )
      });
    }

    /// <summary>
    /// Reflected-light counterparts of the constant sources, using RLExternalShutter and RLShutter.
    /// A matched leaf gets at most one CloseShutterAfterPath action and no lamp control. The
    /// HXP120CAN entry is the exception: it names a fixed shutter and also adds a tag.
    /// </summary>
    private void CreateRules_ReflectedLightPath_ConstantLightSources(RuleActionGroup<PathProposal> group)
    {
      // Leaf RLOtherLamp: closes RLExternalShutter after the path when that shutter is present,
      // else RLShutter when present, and otherwise adds nothing.
      group.Actions.Add(new Rule<PathProposal>()
      {
        Name = "Other Lamp",
        Predicate = Conditions.Create(PathProposalConditions.HasLeafComponentId,
          new RuleVariable(
            PathProposalConditions.ParameterComponentId,
            ComponentIds.RLOtherLamp.Id
          )),
        Consequent = new Rule<PathProposal>()
        {
          Name = "Specimen Protection With External Shutter",
          Predicate = Conditions.Create(PathProposalConditions.HasComponentId,
              new RuleVariable(
                PathProposalConditions.ParameterComponentId,
                ComponentIds.RLExternalShutter.Id
              )),
          Consequent = Actions.Create(PathProposalActions.CloseShutterAfterPath,
            new RuleVariable(
              PathProposalActions.ParameterComponentId,
              ComponentIds.RLExternalShutter.Id
            )),
          Alternative = new Rule<PathProposal>()
          {
            Name = "Specimen Protection With Shutter",
            Predicate = Conditions.Create(PathProposalConditions.HasComponentId,
              new RuleVariable(
                PathProposalConditions.ParameterComponentId,
                ComponentIds.RLShutter.Id
              )),
            Consequent = Actions.Create(PathProposalActions.CloseShutterAfterPath,
              new RuleVariable(
                PathProposalActions.ParameterComponentId,
                ComponentIds.RLShutter.Id
              ))
          }
        }
      });
      // Left-lamp variant keyed to RLOtherLampLeft, with the same reflected-light shutter chain.
      group.Actions.Add(new Rule<PathProposal>()
      {
        Name = "Other Lamp Left",
        Predicate = Conditions.Create(PathProposalConditions.HasLeafComponentId,
          new RuleVariable(
            PathProposalConditions.ParameterComponentId,
            ComponentIds.RLOtherLampLeft.Id
          )),
        Consequent = new Rule<PathProposal>()
        {
          Name = "Specimen Protection With External Shutter",
          Predicate = Conditions.Create(PathProposalConditions.HasComponentId,
            new RuleVariable(
              PathProposalConditions.ParameterComponentId,
              ComponentIds.RLExternalShutter.Id
            )),
          Consequent = Actions.Create(PathProposalActions.CloseShutterAfterPath,
            new RuleVariable(
              PathProposalActions.ParameterComponentId,
              ComponentIds.RLExternalShutter.Id
            )),
          Alternative = new Rule<PathProposal>()
          {
            Name = "Specimen Protection With Shutter",
            Predicate = Conditions.Create(PathProposalConditions.HasComponentId,
              new RuleVariable(
                PathProposalConditions.ParameterComponentId,
                ComponentIds.RLShutter.Id
              )),
            Consequent = Actions.Create(PathProposalActions.CloseShutterAfterPath,
              new RuleVariable(
                PathProposalActions.ParameterComponentId,
                ComponentIds.RLShutter.Id
              ))
          }
        }
      });
      // Right-lamp variant keyed to RLOtherLampRight, with the same reflected-light shutter chain.
      group.Actions.Add(new Rule<PathProposal>()
      {
        Name = "Other Lamp Right",
        Predicate = Conditions.Create(PathProposalConditions.HasLeafComponentId,
          new RuleVariable(
            PathProposalConditions.ParameterComponentId,
            ComponentIds.RLOtherLampRight.Id
          )),
        Consequent = new Rule<PathProposal>()
        {
          Name = "Specimen Protection With External Shutter",
          Predicate = Conditions.Create(PathProposalConditions.HasComponentId,
            new RuleVariable(
              PathProposalConditions.ParameterComponentId,
              ComponentIds.RLExternalShutter.Id
            )),
          Consequent = Actions.Create(PathProposalActions.CloseShutterAfterPath,
            new RuleVariable(
              PathProposalActions.ParameterComponentId,
              ComponentIds.RLExternalShutter.Id
            )),
          Alternative = new Rule<PathProposal>()
          {
            Name = "Specimen Protection With Shutter",
            Predicate = Conditions.Create(PathProposalConditions.HasComponentId,
              new RuleVariable(
                PathProposalConditions.ParameterComponentId,
                ComponentIds.RLShutter.Id
              )),
            Consequent = Actions.Create(PathProposalActions.CloseShutterAfterPath,
              new RuleVariable(
                PathProposalActions.ParameterComponentId,
                ComponentIds.RLShutter.Id
              ))
          }
        }
      });
      // Matches the OtherLampGeneral leaf. Its id has no RL prefix, but the rule still uses the
      // reflected-light shutters.
      group.Actions.Add(new Rule<PathProposal>()
      {
        Name = "Other Lamp General",
        Predicate = Conditions.Create(PathProposalConditions.HasLeafComponentId,
          new RuleVariable(
            PathProposalConditions.ParameterComponentId,
            ComponentIds.OtherLampGeneral.Id
          )),
        Consequent = new Rule<PathProposal>()
        {
          Name = "Specimen Protection With External Shutter",
          Predicate = Conditions.Create(PathProposalConditions.HasComponentId,
              new RuleVariable(
                PathProposalConditions.ParameterComponentId,
                ComponentIds.RLExternalShutter.Id
              )),
          Consequent = Actions.Create(PathProposalActions.CloseShutterAfterPath,
            new RuleVariable(
              PathProposalActions.ParameterComponentId,
              ComponentIds.RLExternalShutter.Id
            )),
          Alternative = new Rule<PathProposal>()
          {
            Name = "Specimen Protection With Shutter",
            Predicate = Conditions.Create(PathProposalConditions.HasComponentId,
              new RuleVariable(
                PathProposalConditions.ParameterComponentId,
                ComponentIds.RLShutter.Id
              )),
            Consequent = Actions.Create(PathProposalActions.CloseShutterAfterPath,
              new RuleVariable(
                PathProposalActions.ParameterComponentId,
                ComponentIds.RLShutter.Id
              ))
          }
        }
      });
      // HXP120CAN leaf: the shutter rule has no predicate, so HXP120Shutter is named for closing
      // after the path without checking that the proposal contains it. A second rule adds a tag
      // made of Direct. followed by the text of ComponentIds.HXP120CAN, which string concatenation
      // obtains through ToString.
      group.Actions.Add(new Rule<PathProposal>()
      {
        Name = "HXP CAN Lamp",
        Predicate = Conditions.Create(PathProposalConditions.HasLeafComponentId,
          new RuleVariable(
            PathProposalConditions.ParameterComponentId,
            ComponentIds.HXP120CAN.Id)),
        Consequent = new RuleActionGroup<PathProposal>
        (
          new Rule<PathProposal>()
          {
            Name = "Specimen Protection With HXP Shutter",
            Consequent = Actions.Create(PathProposalActions.CloseShutterAfterPath,
              new RuleVariable(
                PathProposalActions.ParameterComponentId,
                ComponentIds.HXP120Shutter.Id
              ))
          },
          new Rule<PathProposal>()
          {
            Name = "Selected Light Source",
            Consequent = Actions.Create(PathProposalActions.AddTag,
              new RuleVariable(
                PathProposalActions.ParameterTag,
                "Direct." + ComponentIds.HXP120CAN
                )
              )
          }
        )
      });
    }

    /// <summary>
    /// Reflected sources whose output the actions control. Lamps get a turn-on before the path and
    /// a shutter-or-off protection chain. LEDs get a turn-on before the path and a turn-off after
    /// it, with no shutter lookup. The HXP120V rule uses its fixed shutter and adds a tag.
    /// </summary>
    private void CreateRules_ReflectedLightPath_ControlableLightSources(RuleActionGroup<PathProposal> group)
    {
      // RLHalogenLamp leaf: turned on with threshold 0.0 and default 0.5. After the path,
      // RLExternalShutter is closed, else RLShutter, else TurnOffLampAfterPath is applied.
      group.Actions.Add(new Rule<PathProposal>()
      {
        Name = "Halogen Lamp",
        Predicate = Conditions.Create(PathProposalConditions.HasLeafComponentId,
          new RuleVariable(
            PathProposalConditions.ParameterComponentId,
            ComponentIds.RLHalogenLamp.Id
          )),
        Consequent = new RuleActionGroup<PathProposal>(
            new Rule<PathProposal>()
            {
              Name = "Default Lamp Intensity",
              Consequent = Actions.CreateContext(PathProposalActions.TurnOnLampBeforePath,
                new RuleVariable(
                  PathProposalActions.ParameterThreshold,
                  PropertyConverter.GetInvariantStringFromDouble(0.0)
                ),
                new RuleVariable(
                  PathProposalActions.ParameterDefault,
                  PropertyConverter.GetInvariantStringFromDouble(0.5)
                ))
            },
            new Rule<PathProposal>()
            {
              Name = "Specimen Protection With External Shutter",
              Predicate = Conditions.Create(PathProposalConditions.HasComponentId,
                new RuleVariable(
                  PathProposalConditions.ParameterComponentId,
                  ComponentIds.RLExternalShutter.Id
                )),
              Consequent = Actions.Create(PathProposalActions.CloseShutterAfterPath,
                new RuleVariable(
                  PathProposalActions.ParameterComponentId,
                  ComponentIds.RLExternalShutter.Id
                )),
              Alternative = new Rule<PathProposal>()
              {
                Name = "Specimen Protection With Shutter",
                Predicate = Conditions.Create(PathProposalConditions.HasComponentId,
                  new RuleVariable(
                    PathProposalConditions.ParameterComponentId,
                    ComponentIds.RLShutter.Id
                  )),
                Consequent = Actions.Create(PathProposalActions.CloseShutterAfterPath,
                  new RuleVariable(
                    PathProposalActions.ParameterComponentId,
                    ComponentIds.RLShutter.Id
                  )),
                Alternative = new Rule<PathProposal>()
                {
                  Name = "Specimen Protection With Lamp Intensity",
                  Consequent = Actions.Create(PathProposalActions.TurnOffLampAfterPath)
                }
              }
            }
          )
      });
      // Same lamp pattern as the halogen rule above, keyed to ReoRLLamp and using the
      // reflected-light shutters.
      group.Actions.Add(new Rule<PathProposal>()
      {
        Name = "REO Lamp",
        Predicate = Conditions.Create(PathProposalConditions.HasLeafComponentId,
          new RuleVariable(
            PathProposalConditions.ParameterComponentId,
            ComponentIds.ReoRLLamp.Id
          )),
        Consequent = new RuleActionGroup<PathProposal>(
            new Rule<PathProposal>()
            {
              Name = "Default Lamp Intensity",
              Consequent = Actions.CreateContext(PathProposalActions.TurnOnLampBeforePath,
                new RuleVariable(
                  PathProposalActions.ParameterThreshold,
                  PropertyConverter.GetInvariantStringFromDouble(0.0)
                ),
                new RuleVariable(
                  PathProposalActions.ParameterDefault,
                  PropertyConverter.GetInvariantStringFromDouble(0.5)
                ))
            },
            new Rule<PathProposal>()
            {
              Name = "Specimen Protection With External Shutter",
              Predicate = Conditions.Create(PathProposalConditions.HasComponentId,
                new RuleVariable(
                  PathProposalConditions.ParameterComponentId,
                  ComponentIds.RLExternalShutter.Id
                )),
              Consequent = Actions.Create(PathProposalActions.CloseShutterAfterPath,
                new RuleVariable(
                  PathProposalActions.ParameterComponentId,
                  ComponentIds.RLExternalShutter.Id
                )),
              Alternative = new Rule<PathProposal>()
              {
                Name = "Specimen Protection With Shutter",
                Predicate = Conditions.Create(PathProposalConditions.HasComponentId,
                  new RuleVariable(
                    PathProposalConditions.ParameterComponentId,
                    ComponentIds.RLShutter.Id
                  )),
                Consequent = Actions.Create(PathProposalActions.CloseShutterAfterPath,
                  new RuleVariable(
                    PathProposalActions.ParameterComponentId,
                    ComponentIds.RLShutter.Id
                  )),
                Alternative = new Rule<PathProposal>()
                {
                  Name = "Specimen Protection With Lamp Intensity",
                  Consequent = Actions.Create(PathProposalActions.TurnOffLampAfterPath)
                }
              }
            }
          )
      });
      // The ReoFlLED leaf uses the LED variants of the actions: TurnOnLEDBeforePath with threshold
      // 0.0 and default 0.5, then TurnOffLEDAfterPath. The turn-off rule has no predicate, so the
      // LED is switched off after the path whether or not a shutter is present.
      group.Actions.Add(new Rule<PathProposal>()
      {
        Name = "REO FL LED",
        Predicate = Conditions.Create(PathProposalConditions.HasLeafComponentId,
          new RuleVariable(
            PathProposalConditions.ParameterComponentId,
            ComponentIds.ReoFlLED.Id
          )),
        Consequent = new RuleActionGroup<PathProposal>(
            new Rule<PathProposal>()
            {
              Name = "Default LED Intensity",
              Consequent = Actions.CreateContext(PathProposalActions.TurnOnLEDBeforePath,
                new RuleVariable(
                  PathProposalActions.ParameterThreshold,
                  PropertyConverter.GetInvariantStringFromDouble(0.0)
                ),
                new RuleVariable(
                  PathProposalActions.ParameterDefault,
                  PropertyConverter.GetInvariantStringFromDouble(0.5)
                ))
            },
            new Rule<PathProposal>()
            {
              Name = "Specimen Protection With LED Intensity",
              Consequent = Actions.Create(PathProposalActions.TurnOffLEDAfterPath)
            }
          )
      });
      // Second REO LED, keyed to ReoFlLED2, with the same on-before and off-after pair.
      group.Actions.Add(new Rule<PathProposal>()
      {
        Name = "REO FL LED 2",
        Predicate = Conditions.Create(PathProposalConditions.HasLeafComponentId,
          new RuleVariable(
            PathProposalConditions.ParameterComponentId,
            ComponentIds.ReoFlLED2.Id
          )),
        Consequent = new RuleActionGroup<PathProposal>(
            new Rule<PathProposal>()
            {
              Name = "Default LED Intensity",
              Consequent = Actions.CreateContext(PathProposalActions.TurnOnLEDBeforePath,
                new RuleVariable(
                  PathProposalActions.ParameterThreshold,
                  PropertyConverter.GetInvariantStringFromDouble(0.0)
                ),
                new RuleVariable(
                  PathProposalActions.ParameterDefault,
                  PropertyConverter.GetInvariantStringFromDouble(0.5)
                ))
            },
            new Rule<PathProposal>()
            {
              Name = "Specimen Protection With LED Intensity",
              Consequent = Actions.Create(PathProposalActions.TurnOffLEDAfterPath)
            }
          )
      });
      // HXP120V leaf: unlike the HXP120CAN rule above, the lamp is also turned on before the path.
      // None of the three sub-rules has a predicate, so a match receives lamp-on, the
      // HXP120Shutter close and the Direct. tag.
      group.Actions.Add(new Rule<PathProposal>()
      {
        Name = "HXP CAN Lamp",
        Predicate = Conditions.Create(PathProposalConditions.HasLeafComponentId,
          new RuleVariable(
            PathProposalConditions.ParameterComponentId,
            ComponentIds.HXP120V.Id)),
        Consequent = new RuleActionGroup<PathProposal>
        (
          new Rule<PathProposal>()
          {
            Name = "Default Lamp Intensity",
            Consequent = Actions.CreateContext(PathProposalActions.TurnOnLampBeforePath,
              new RuleVariable(
                PathProposalActions.ParameterThreshold,
                PropertyConverter.GetInvariantStringFromDouble(0.0)
              ),
              new RuleVariable(
                PathProposalActions.ParameterDefault,
                PropertyConverter.GetInvariantStringFromDouble(0.5)
              ))
          },
          new Rule<PathProposal>()
          {
            Name = "Specimen Protection With HXP Shutter",
            Consequent = Actions.Create(PathProposalActions.CloseShutterAfterPath,
              new RuleVariable(
                PathProposalActions.ParameterComponentId,
                ComponentIds.HXP120Shutter.Id
              ))
          },
          new Rule<PathProposal>()
          {
            Name = "Selected Light Source",
            Consequent = Actions.Create(PathProposalActions.AddTag,
              new RuleVariable(
                PathProposalActions.ParameterTag,
                "Direct." + ComponentIds.HXP120V
                )
              )
          }
        )
      });
      // FluoLamp leaf: only shutters protect the specimen, with the external shutter checked
      // before the internal one. No turn-on or turn-off action is attached.
      group.Actions.Add(new Rule<PathProposal>()
      {
        Name = "Fluorescence Lamp",
        Predicate = Conditions.Create(PathProposalConditions.HasLeafComponentId,
          new RuleVariable(
            PathProposalConditions.ParameterComponentId,
            ComponentIds.FluoLamp.Id
          )),
        Consequent = new Rule<PathProposal>()
        {
          Name = "Specimen Protection With External Shutter",
          Predicate = Conditions.Create(PathProposalConditions.HasComponentId,
              new RuleVariable(
                PathProposalConditions.ParameterComponentId,
                ComponentIds.RLExternalShutter.Id
              )),
          Consequent = Actions.Create(PathProposalActions.CloseShutterAfterPath,
            new RuleVariable(
              PathProposalActions.ParameterComponentId,
              ComponentIds.RLExternalShutter.Id
            )),
          Alternative = new Rule<PathProposal>()
          {
            Name = "Specimen Protection With Shutter",
            Predicate = Conditions.Create(PathProposalConditions.HasComponentId,
              new RuleVariable(
                PathProposalConditions.ParameterComponentId,
                ComponentIds.RLShutter.Id
              )),
            Consequent = Actions.Create(PathProposalActions.CloseShutterAfterPath,
              new RuleVariable(
                PathProposalActions.ParameterComponentId,
                ComponentIds.RLShutter.Id
              ))
          }
        }
      });
    }

    /// <summary>
    /// Holds the single rule for the RLOtherLampColibri leaf.
    /// </summary>
    private void CreateRules_ReflectedLightPath_SpecialLightSources(RuleActionGroup<PathProposal> group)
    {
      // Protection order is FLLEDShutter, then RLShutter. When neither is present, an after-path
      // parameter sets the lamp mode of the Colibri component to ColibriMode.Shutter
      // instead of closing a shutter. The Selected Light Source rule beside it adds the Direct.
      // tag regardless of which protection branch ran.
      group.Actions.Add(new Rule<PathProposal>()
      {
        Name = "Colibri Other Lamp",
        Predicate = Conditions.Create(PathProposalConditions.HasLeafComponentId,
          new RuleVariable(
            PathProposalConditions.ParameterComponentId,
            ComponentIds.RLOtherLampColibri.Id
          )),
        Consequent = new RuleActionGroup<PathProposal>(
          new Rule<PathProposal>()
          {
            Name = "Specimen Protection With Colibri Shutter",
            Predicate = Conditions.Create(PathProposalConditions.HasComponentId,
              new RuleVariable(
                PathProposalConditions.ParameterComponentId,
                ComponentIds.FLLEDShutter.Id
              )),
            Consequent = Actions.Create(PathProposalActions.CloseShutterAfterPath,
              new RuleVariable(
                PathProposalActions.ParameterComponentId,
                ComponentIds.FLLEDShutter.Id
              )),
            Alternative = new Rule<PathProposal>()
            {
              Name = "Specimen Protection With Shutter",
              Predicate = Conditions.Create(PathProposalConditions.HasComponentId,
                new RuleVariable(
                  PathProposalConditions.ParameterComponentId,
                  ComponentIds.RLShutter.Id
                )),
              Consequent = Actions.Create(PathProposalActions.CloseShutterAfterPath,
                new RuleVariable(
                  PathProposalActions.ParameterComponentId,
                  ComponentIds.RLShutter.Id
                )),
              Alternative = new Rule<PathProposal>()
              {
                Name = "Specimen Protection With Colibri Mode",
                Consequent = Actions.Create(PathProposalActions.AddAfterParameter,
                  new RuleVariable(
                    PathProposalActions.ParameterComponentId,
                    ComponentIds.Colibri.Id
                  ),
                  new RuleVariable(
                    PathProposalActions.ParameterName,
                    Colibri.ParameterLampMode
                  ),
                  new RuleVariable(
                    PathProposalActions.ParameterValue,
                    PropertyConverter.GetInvariantStringFromEnum(ColibriMode.Shutter)
                  ))
              }
            }
          },
          new Rule<PathProposal>()
          {
            Name = "Selected Light Source",
            Consequent = Actions.Create(PathProposalActions.AddTag,
              new RuleVariable(
                PathProposalActions.ParameterTag,
                "Direct." + ComponentIds.RLOtherLampColibri
                )
              )
          }
        )
      });
    }

    /// <summary>
    /// Rules matched either by leaf device type or by a component anywhere in the path. The AOTF
    /// and laser-port entries use HasComponentId instead of a leaf check, so a path that passes
    /// through them matches even when its leaf is another source.
    /// </summary>
    private void CreateRules_ReflectedLightPath_FastLightSources(RuleActionGroup<PathProposal> group)
    {
      // Matches any leaf whose device type is FluorescenceLED, compared by assembly-qualified
      // name. That string includes the assembly name and version, so moving the type to another
      // assembly changes the value the condition receives. Matched LEDs are switched on before the
      // path, switched off after it, and tagged with the Colibri entry.
      group.Actions.Add(new Rule<PathProposal>()
      {
        Name = "Colibri LEDs",
        Predicate = Conditions.Create(PathProposalConditions.HasLeafDeviceType,
          new RuleVariable(
            PathProposalConditions.ParameterDeviceType,
            typeof(FluorescenceLED).AssemblyQualifiedName
          )),
        Consequent = new RuleActionGroup<PathProposal>(
            new Rule<PathProposal>()
            {
              Name = "Default Lamp Intensity",
              Consequent = Actions.CreateContext(PathProposalActions.TurnOnLEDBeforePath,
                new RuleVariable(
                  PathProposalActions.ParameterThreshold,
                  PropertyConverter.GetInvariantStringFromDouble(0.0)
                ),
                new RuleVariable(
                  PathProposalActions.ParameterDefault,
                  PropertyConverter.GetInvariantStringFromDouble(0.5)
                ))
            },
            new Rule<PathProposal>()
            {
              Name = "Specimen Protection With LED Intensity",
              Consequent = Actions.Create(PathProposalActions.TurnOffLEDAfterPath)
            },
            new Rule<PathProposal>()
            {
              Name = "Selected Light Source",
              Consequent = Actions.Create(PathProposalActions.AddTag,
                new RuleVariable(
                  PathProposalActions.ParameterTag,
                  "Direct." + ComponentIds.Colibri
                  )
                )
            }
          )
      });
      // SutterLambdaDG leaf: its shutter is closed after the path only when SutterLambdaDGShutter
      // is in the proposal. There is no Alternative branch, so a missing shutter leaves no
      // protection action. The tag is added in either case.
      group.Actions.Add(new Rule<PathProposal>()
      {
        Name = "Sutter Lambda DG",
        Predicate = Conditions.Create(PathProposalConditions.HasLeafComponentId,
          new RuleVariable(
            PathProposalConditions.ParameterComponentId,
            ComponentIds.SutterLambdaDG.Id
          )),
        Consequent = new RuleActionGroup<PathProposal>(
          new Rule<PathProposal>()
          {
            Name = "Specimen Protection With Lambda DG Shutter",
            Predicate = Conditions.Create(PathProposalConditions.HasComponentId,
              new RuleVariable(
                PathProposalConditions.ParameterComponentId,
                ComponentIds.SutterLambdaDGShutter.Id
              )),
            Consequent = Actions.Create(PathProposalActions.CloseShutterAfterPath,
              new RuleVariable(
                PathProposalActions.ParameterComponentId,
                ComponentIds.SutterLambdaDGShutter.Id
              ))
          },
          new Rule<PathProposal>()
          {
            Name = "Selected Light Source",
            Consequent = Actions.Create(PathProposalActions.AddTag,
              new RuleVariable(
                PathProposalActions.ParameterTag,
                "Direct." + ComponentIds.SutterLambdaDG
                )
              )
          }
        )
      });
      // LaserLine here is the type resolved through the using directives, while the RT rule below
      // names the MtbRt type in full, so the two rules match different device types. Matching
      // lines are turned on before the path with threshold 0.0 and default 0.5 and turned off
      // after it.
      group.Actions.Add(new Rule<PathProposal>()
      {
        Name = "AOTF Laser Lines",
        Predicate = Conditions.Create(PathProposalConditions.HasLeafDeviceType,
          new RuleVariable(
            PathProposalConditions.ParameterDeviceType,
            typeof(LaserLine).AssemblyQualifiedName
          )),
        Consequent = new RuleActionGroup<PathProposal>(
            new Rule<PathProposal>()
            {
              Name = "Default Lamp Intensity",
              Consequent = Actions.CreateContext(PathProposalActions.TurnOnLaserLineBeforePath,
                new RuleVariable(
                  PathProposalActions.ParameterThreshold,
                  PropertyConverter.GetInvariantStringFromDouble(0.0)
                ),
                new RuleVariable(
                  PathProposalActions.ParameterDefault,
                  PropertyConverter.GetInvariantStringFromDouble(0.5)
                ))
            },
            new Rule<PathProposal>()
            {
              Name = "Specimen Protection With Laser Line Intensity",
              Consequent = Actions.Create(PathProposalActions.TurnOffLaserLineAfterPath)
            }
          )
      });
      // Applies when AOTF1 is anywhere in the path. Before the path, the AOTF IsBlanked parameter
      // of the MDSController component is set to false; after the path it is set to true, so
      // blanking takes the place of a shutter. The tag is built from AOTF1's Id.
      group.Actions.Add(new Rule<PathProposal>()
      {
        Name = "AOTF1",
        Predicate = Conditions.Create(PathProposalConditions.HasComponentId,
          new RuleVariable(
            PathProposalConditions.ParameterComponentId,
            ComponentIds.AOTF1.Id
          )),
        Consequent = new RuleActionGroup<PathProposal>(
          new Rule<PathProposal>()
          {
            Name = "Illumination Without AOTF Blanking",
            Consequent = Actions.Create(PathProposalActions.AddBeforeParameter,
              new RuleVariable(
                PathProposalActions.ParameterComponentId,
                ComponentIds.MDSController.Id
              ),
              new RuleVariable(
                PathProposalActions.ParameterName,
                AOTF.ParameterIsBlanked
              ),
              new RuleVariable(
                PathProposalActions.ParameterValue,
                PropertyConverter.GetInvariantStringFromBoolean(false)
              ))
          },
          new Rule<PathProposal>()
          {
            Name = "Specimen Protection With AOTF Blanking",
            Consequent = Actions.Create(PathProposalActions.AddAfterParameter,
              new RuleVariable(
                PathProposalActions.ParameterComponentId,
                ComponentIds.MDSController.Id
              ),
              new RuleVariable(
                PathProposalActions.ParameterName,
                AOTF.ParameterIsBlanked
              ),
              new RuleVariable(
                PathProposalActions.ParameterValue,
                PropertyConverter.GetInvariantStringFromBoolean(true)
                ))
          },
          new Rule<PathProposal>()
          {
            Name = "Selected Light Source",
            Consequent = Actions.Create(PathProposalActions.AddTag,
              new RuleVariable(
                PathProposalActions.ParameterTag,
                "Direct." + ComponentIds.AOTF1.Id
                )
              )
          })
        });
      // Same blanking as for AOTF1 (false before the path, true after), keyed to AOTF2. Both rules
      // address the same MDSController component rather than one controller per AOTF.
      group.Actions.Add(new Rule<PathProposal>()
      {
        Name = "AOTF2",
        Predicate = Conditions.Create(PathProposalConditions.HasComponentId,
          new RuleVariable(
            PathProposalConditions.ParameterComponentId,
            ComponentIds.AOTF2.Id
          )),
        Consequent = new RuleActionGroup<PathProposal>(
          new Rule<PathProposal>()
          {
            Name = "Illumination Without AOTF Blanking",
            Consequent = Actions.Create(PathProposalActions.AddBeforeParameter,
              new RuleVariable(
                PathProposalActions.ParameterComponentId,
                ComponentIds.MDSController.Id
              ),
              new RuleVariable(
                PathProposalActions.ParameterName,
                AOTF.ParameterIsBlanked
              ),
              new RuleVariable(
                PathProposalActions.ParameterValue,
                PropertyConverter.GetInvariantStringFromBoolean(false)
              ))
          },
          new Rule<PathProposal>()
          {
            Name = "Specimen Protection With AOTF Blanking",
            Consequent = Actions.Create(PathProposalActions.AddAfterParameter,
              new RuleVariable(
                PathProposalActions.ParameterComponentId,
                ComponentIds.MDSController.Id
              ),
              new RuleVariable(
                PathProposalActions.ParameterName,
                AOTF.ParameterIsBlanked
              ),
              new RuleVariable(
                PathProposalActions.ParameterValue,
                PropertyConverter.GetInvariantStringFromBoolean(true)
                ))
          },
          new Rule<PathProposal>()
          {
            Name = "Selected Light Source",
            Consequent = Actions.Create(PathProposalActions.AddTag,
              new RuleVariable(
                PathProposalActions.ParameterTag,
                "Direct." + ComponentIds.AOTF2.Id
                )
              )
          })
      });
      // The CSU laser port only adds a Direct. tag built from its Id. No switching or shutter
      // action is attached.
      group.Actions.Add(new Rule<PathProposal>()
      {
        Name = "CSU Laser Port",
        Predicate = Conditions.Create(PathProposalConditions.HasComponentId,
          new RuleVariable(
            PathProposalConditions.ParameterComponentId,
            ComponentIds.CSULaserPort.Id
          )),
        Consequent = new RuleActionGroup<PathProposal>(
            new Rule<PathProposal>()
            {
              Name = "Selected Light Source",
              Consequent = Actions.Create(PathProposalActions.AddTag,
                new RuleVariable(
                  PathProposalActions.ParameterTag,
                  "Direct." + ComponentIds.CSULaserPort.Id
                  )
                )
            }
          )
      });
      // TIRF laser port: the same tag-only rule as the CSU port, keyed to TIRFLaserPort anywhere
      // in the path.
      group.Actions.Add(new Rule<PathProposal>()
      {
        Name = "TIRF Laser Port",
        Predicate = Conditions.Create(PathProposalConditions.HasComponentId,
          new RuleVariable(
            PathProposalConditions.ParameterComponentId,
            ComponentIds.TIRFLaserPort.Id
          )),
        Consequent = new RuleActionGroup<PathProposal>(
            new Rule<PathProposal>()
            {
              Name = "Selected Light Source",
              Consequent = Actions.Create(PathProposalActions.AddTag,
                new RuleVariable(
                  PathProposalActions.ParameterTag,
                  "Direct." + ComponentIds.TIRFLaserPort.Id
                  )
                )
            }
          )
      });
      // Matches leaves of the MtbRt LaserLine type and uses the RT-specific actions
      // TurnOnRTLaserLineBeforePath and TurnOffRTLaserLineAfterPath, with the same 0.0 threshold
      // and 0.5 default as the other sources.
      group.Actions.Add(new Rule<PathProposal>()
      {
        Name = "RT Laser Lines",
        Predicate = Conditions.Create(PathProposalConditions.HasLeafDeviceType,
          new RuleVariable(
            PathProposalConditions.ParameterDeviceType,
            typeof(Zenlelio.Micro.Devices.MtbRt.LaserLine).AssemblyQualifiedName
          )),
        Consequent = new RuleActionGroup<PathProposal>(
            new Rule<PathProposal>()
            {
              Name = "Default Lamp Intensity",
              Consequent = Actions.CreateContext(PathProposalActions.TurnOnRTLaserLineBeforePath,
                new RuleVariable(
                  PathProposalActions.ParameterThreshold,
                  PropertyConverter.GetInvariantStringFromDouble(0.0)
                ),
                new RuleVariable(
                  PathProposalActions.ParameterDefault,
                  PropertyConverter.GetInvariantStringFromDouble(0.5)
                ))
            },
            new Rule<PathProposal>()
            {
              Name = "Specimen Protection With Laser Line Intensity",
              Consequent = Actions.Create(PathProposalActions.TurnOffRTLaserLineAfterPath)
            }
          )
      });
    }

    /// <summary>
    /// Contrast methods offered on transmitted-light paths. Most come from a changer node:
    /// CondenserContrastChanger, with DL450ContrastChanger as the second choice for brightfield and
    /// darkfield. RAC needs both the condenser changer and a Pollux stand, and polarization has no
    /// predicate.
    /// </summary>
    private void CreateRules_TransmittedLightPath_TransmittedLightContrastMethods(RuleActionGroup<PathProposal> group)
    {
      // Brightfield uses a three-way chain. If the condenser changer is present, its BrightField
      // node contrast methods are registered; else, if the DL450 changer is present, that node's
      // BrightField methods are registered; else BrightField is added as a plain contrast type
      // through AddContrastType. A path with no changer at all therefore still offers brightfield.
      group.Actions.Add(new Rule<PathProposal>()
      {
        Name = "Brightfield",
        Predicate = Conditions.Create(PathProposalConditions.HasComponentId,
          new RuleVariable(
            PathProposalConditions.ParameterComponentId,
            ComponentIds.CondenserContrastChanger.Id
          )),
        Consequent = new Rule<PathProposal>()
        {
          //Standard Route...
          Name = "Condenser With Contrast Changer",
          Consequent = Actions.CreateContext(PathProposalActions.AddNodeContrastMethods,
            new RuleVariable(
              PathProposalActions.ParameterComponentId,
              ComponentIds.CondenserContrastChanger.Id
            ),
            new RuleVariable(
              PathProposalActions.ParameterContrastTypes,
              PropertyConverter.GetInvariantStringFromEnum(ContrastTypes.BrightField)
              ))
        },
        Alternative = new Rule<PathProposal>()
        {
          //HSI Route...
          Name = "DL 450 With Contrast Changer",
          Predicate = Conditions.Create(PathProposalConditions.HasComponentId,
          new RuleVariable(
            PathProposalConditions.ParameterComponentId,
            ComponentIds.DL450ContrastChanger.Id
          )),
          Consequent = Actions.CreateContext(PathProposalActions.AddNodeContrastMethods,
            new RuleVariable(
              PathProposalActions.ParameterComponentId,
              ComponentIds.DL450ContrastChanger.Id
            ),
            new RuleVariable(
              PathProposalActions.ParameterContrastTypes,
              PropertyConverter.GetInvariantStringFromEnum(ContrastTypes.BrightField)
              )),
          Alternative = new Rule<PathProposal>()
          {
            //No Changer Route...
            Name = "Default Contrast",
            Consequent = Actions.CreateContext(PathProposalActions.AddContrastType,
              new RuleVariable(
                PathProposalActions.ParameterContrastTypes,
                PropertyConverter.GetInvariantStringFromEnum(ContrastTypes.BrightField)
                ))
          }
        }
      });
      // The conjunction requires both conditions, so a Pollux stand without
      // CondenserContrastChanger offers no RelativeShearEffect here. StandCharacteristic.Pollux is
      // passed as it is, without PropertyConverter.
      group.Actions.Add(new Rule<PathProposal>()
      {
        Name = "RAC (Pollux)",
        Predicate = new RuleConjunction<PathProposal>(new[] { 
          Conditions.Create(PathProposalConditions.HasComponentId,
              new RuleVariable(
                PathProposalConditions.ParameterComponentId,
                ComponentIds.CondenserContrastChanger.Id
              )),
          Conditions.Create(PathProposalConditions.HasStandCharacteristic,
            new RuleVariable(
              PathProposalConditions.StandCharacteristic,
              StandCharacteristic.Pollux
            ))
        }),
        Consequent = Actions.CreateContext(PathProposalActions.AddContrastType,
            new RuleVariable(
              PathProposalActions.ParameterContrastTypes,
              PropertyConverter.GetInvariantStringFromEnum(ContrastTypes.RelativeShearEffect)
              ))
      });
      // Darkfield mirrors the brightfield chain but ends after the DL450 branch, so without either
      // changer no DarkField method is offered. Unlike the brightfield branches, these use
      // Actions.Create rather than CreateContext.
      group.Actions.Add(new Rule<PathProposal>()
      {
        Name = "Darkfield",
        Predicate = Conditions.Create(PathProposalConditions.HasComponentId,
          new RuleVariable(
            PathProposalConditions.ParameterComponentId,
            ComponentIds.CondenserContrastChanger.Id
          )),
        Consequent = new Rule<PathProposal>()
        {
          //Standard Route...
          Name = "Condenser With Contrast Changer",
          Consequent = Actions.Create(PathProposalActions.AddNodeContrastMethods,
            new RuleVariable(
              PathProposalActions.ParameterComponentId,
              ComponentIds.CondenserContrastChanger.Id
            ),
            new RuleVariable(
              PathProposalActions.ParameterContrastTypes,
              PropertyConverter.GetInvariantStringFromEnum(ContrastTypes.DarkField)
              ))
        },
        Alternative = new Rule<PathProposal>()
        {
          //HSI Route...
          Name = "DL 450 With Contrast Changer",
          Predicate = Conditions.Create(PathProposalConditions.HasComponentId,
          new RuleVariable(
            PathProposalConditions.ParameterComponentId,
            ComponentIds.DL450ContrastChanger.Id
          )),
          Consequent = Actions.Create(PathProposalActions.AddNodeContrastMethods,
            new RuleVariable(
              PathProposalActions.ParameterComponentId,
              ComponentIds.DL450ContrastChanger.Id
            ),
            new RuleVariable(
              PathProposalActions.ParameterContrastTypes,
              PropertyConverter.GetInvariantStringFromEnum(ContrastTypes.DarkField)
              ))
        }
      });
      // Phase depends on the condenser changer alone, so a path with only the DL450 changer offers
      // no Phase method.
      group.Actions.Add(new Rule<PathProposal>()
      {
        Name = "Phase",
        Predicate = Conditions.Create(PathProposalConditions.HasComponentId,
          new RuleVariable(
            PathProposalConditions.ParameterComponentId,
            ComponentIds.CondenserContrastChanger.Id
          )),
        Consequent = Actions.Create(PathProposalActions.AddNodeContrastMethods,
          new RuleVariable(
            PathProposalActions.ParameterComponentId,
            ComponentIds.CondenserContrastChanger.Id
          ),
          new RuleVariable(
            PathProposalActions.ParameterContrastTypes,
            PropertyConverter.GetInvariantStringFromEnum(ContrastTypes.AllTLPhase)
            ))
      });
      // DIC also requires CondenserContrastChanger and registers that node's
      // DifferentialInterferenceContrast methods.
      group.Actions.Add(new Rule<PathProposal>()
      {
        Name = "DIC",
        Predicate = Conditions.Create(PathProposalConditions.HasComponentId,
          new RuleVariable(
            PathProposalConditions.ParameterComponentId,
            ComponentIds.CondenserContrastChanger.Id
          )),
        Consequent = Actions.Create(PathProposalActions.AddNodeContrastMethods,
          new RuleVariable(
            PathProposalActions.ParameterComponentId,
            ComponentIds.CondenserContrastChanger.Id
          ),
          new RuleVariable(
            PathProposalActions.ParameterContrastTypes,
            PropertyConverter.GetInvariantStringFromEnum(ContrastTypes.AllTLDIC)
            ))
      });
      // No predicate: TransmittedLightPolarization is added as a plain contrast type for every
      // transmitted proposal that reaches this group.
      group.Actions.Add(new Rule<PathProposal>()
      {
        Name = "Pol",
        Consequent = Actions.Create(PathProposalActions.AddContrastType,
          new RuleVariable(
            PathProposalActions.ParameterContrastTypes,
            PropertyConverter.GetInvariantStringFromEnum(ContrastTypes.TLPol)
            ))
      });
    }
    /// <summary>
    /// Reflected-light contrast methods, keyed to ReflectorChanger and ObjectiveChanger. The
    /// Darkfield and DIC rules require both changers and check that each already lists the contrast
    /// type before offering it.
    /// </summary>
    private void CreateRules_ReflectedLightPath_ReflectedLightContrastMethods(RuleActionGroup<PathProposal> group)
    {
      // Registers the ReflectorChanger's Fluorescence node contrast methods whenever that changer
      // is part of the path.
      group.Actions.Add(new Rule<PathProposal>()
      {
        Name = "Brightfield",
        Predicate = Conditions.Create(PathProposalConditions.HasComponentId,
          new RuleVariable(
            PathProposalConditions.ParameterComponentId,
            ComponentIds.ReflectorChanger.Id
          )),
        Consequent = Actions.Create(PathProposalActions.AddNodeContrastMethods,
          new RuleVariable(
            PathProposalActions.ParameterComponentId,
            ComponentIds.ReflectorChanger.Id
          ),
          new RuleVariable(
            PathProposalActions.ParameterContrastTypes,
            PropertyConverter.GetInvariantStringFromEnum(ContrastTypes.Fluorescence)
            ))
      });
      // Four-part conjunction: ObjectiveChanger and ReflectorChanger must both be present, and
      // HasNodeContrastMethods must hold for RecticularOrRaster on each. Example: if the reflector
      // offers it but the objective changer does not, the conjunction fails and nothing is added.
      // When all four hold, RecticularOrRaster is added as a plain contrast type, not as node
      // methods.
      group.Actions.Add(new Rule<PathProposal>()
      {
        Name = "Darkfield",
        Predicate = new RuleConjunction<PathProposal>(new[] { 
          Conditions.Create(PathProposalConditions.HasComponentId,
              new RuleVariable(
                PathProposalConditions.ParameterComponentId,
                ComponentIds.ObjectiveChanger.Id
              )),
          Conditions.Create(PathProposalConditions.HasComponentId,
            new RuleVariable(
              PathProposalConditions.ParameterComponentId,
              ComponentIds.ReflectorChanger.Id
            )),
          Conditions.Create(PathProposalConditions.HasNodeContrastMethods,
            new RuleVariable(
              PathProposalConditions.ParameterComponentId,
              ComponentIds.ObjectiveChanger.Id
            ),
            new RuleVariable(
              PathProposalConditions.ParameterContrastTypes,
              PropertyConverter.GetInvariantStringFromEnum(ContrastTypes.RecticularOrRaster)
            )),
          Conditions.Create(PathProposalConditions.HasNodeContrastMethods,
            new RuleVariable(
              PathProposalConditions.ParameterComponentId,
              ComponentIds.ReflectorChanger.Id
            ),
            new RuleVariable(
              PathProposalConditions.ParameterContrastTypes,
              PropertyConverter.GetInvariantStringFromEnum(ContrastTypes.RecticularOrRaster)
            ))
        }),
        Consequent = Actions.CreateContext(PathProposalActions.AddContrastType,
            new RuleVariable(
              PathProposalActions.ParameterContrastTypes,
              PropertyConverter.GetInvariantStringFromEnum(ContrastTypes.RecticularOrRaster)
              ))
      });
      // Same four-part check for FlatPolarizedInterferenceContrast. On success, only the
      // ObjectiveChanger's node methods are registered, even though both changers were checked.
      group.Actions.Add(new Rule<PathProposal>()
      {
        Name = "DIC",
        Predicate = new RuleConjunction<PathProposal>(new[] { 
          Conditions.Create(PathProposalConditions.HasComponentId,
              new RuleVariable(
                PathProposalConditions.ParameterComponentId,
                ComponentIds.ObjectiveChanger.Id
              )),
          Conditions.Create(PathProposalConditions.HasComponentId,
            new RuleVariable(
              PathProposalConditions.ParameterComponentId,
              ComponentIds.ReflectorChanger.Id
            )),
          Conditions.Create(PathProposalConditions.HasNodeContrastMethods,
            new RuleVariable(
              PathProposalConditions.ParameterComponentId,
              ComponentIds.ObjectiveChanger.Id
            ),
            new RuleVariable(
              PathProposalConditions.ParameterContrastTypes,
              PropertyConverter.GetInvariantStringFromEnum(ContrastTypes.FlatPolarizedInterferenceContrast)
            )),
          Conditions.Create(PathProposalConditions.HasNodeContrastMethods,
            new RuleVariable(
              PathProposalConditions.ParameterComponentId,
              ComponentIds.ReflectorChanger.Id
            ),
            new RuleVariable(
              PathProposalConditions.ParameterContrastTypes,
              PropertyConverter.GetInvariantStringFromEnum(ContrastTypes.FlatPolarizedInterferenceContrast)
            ))
        }),
        Consequent = Actions.CreateContext(PathProposalActions.AddNodeContrastMethods,
          new RuleVariable(
            PathProposalActions.ParameterComponentId,
            ComponentIds.ObjectiveChanger.Id
          ),
          new RuleVariable(
            PathProposalActions.ParameterContrastTypes,
            PropertyConverter.GetInvariantStringFromEnum(ContrastTypes.FlatPolarizedInterferenceContrast)
            ))
      });
      // Reflected polarization is registered as ReflectorChanger node methods whenever that
      // changer is present.
      group.Actions.Add(new Rule<PathProposal>()
      {
        Name = "Pol",
        Predicate = Conditions.Create(PathProposalConditions.HasComponentId,
          new RuleVariable(
            PathProposalConditions.ParameterComponentId,
            ComponentIds.ReflectorChanger.Id
          )),
        Consequent = Actions.Create(PathProposalActions.AddNodeContrastMethods,
          new RuleVariable(
            PathProposalActions.ParameterComponentId,
            ComponentIds.ReflectorChanger.Id
          ),
          new RuleVariable(
            PathProposalActions.ParameterContrastTypes,
            PropertyConverter.GetInvariantStringFromEnum(ContrastTypes.RLPol)
            ))
      });
    }

    /// <summary>
    /// Transmitted-light contrast methods on observation paths. Here ReflectorChanger,
    /// ObjectiveChanger and BeamsplitterChanger take the role the condenser changers play in the
    /// transmitted group.
    /// </summary>
    private void CreateRules_ObservationPath_TransmittedLightContrastMethods(RuleActionGroup<PathProposal> group)
    {
      // When ReflectorChanger is in the path, registers its BrightField node contrast methods.
      group.Actions.Add(new Rule<PathProposal>()
      {
        Name = "Brightfield",
        Predicate = Conditions.Create(PathProposalConditions.HasComponentId,
          new RuleVariable(
            PathProposalConditions.ParameterComponentId,
            ComponentIds.ReflectorChanger.Id
          )),
        Consequent = Actions.CreateContext(PathProposalActions.AddNodeContrastMethods,
          new RuleVariable(
            PathProposalActions.ParameterComponentId,
            ComponentIds.ReflectorChanger.Id
          ),
          new RuleVariable(
            PathProposalActions.ParameterContrastTypes,
            PropertyConverter.GetInvariantStringFromEnum(ContrastTypes.BrightField)
            ))
      });
      // BeamsplitterChanger presence adds BrightField as a plain contrast type. A path with both
      // this changer and a ReflectorChanger can therefore receive brightfield through both rules.
      group.Actions.Add(new Rule<PathProposal>()
      {
        Name = "Brightfield (Pollux)",
        Predicate = Conditions.Create(PathProposalConditions.HasComponentId,
          new RuleVariable(
            PathProposalConditions.ParameterComponentId,
            ComponentIds.BeamsplitterChanger.Id
          )),
        Consequent = Actions.CreateContext(PathProposalActions.AddContrastType,
          new RuleVariable(
            PathProposalActions.ParameterContrastTypes,
            PropertyConverter.GetInvariantStringFromEnum(ContrastTypes.BrightField)
            ))
      });
      // Requires ObjectiveChanger and a Pollux stand. When both hold, RelativeShearEffect is added
      // as a plain contrast type.
      group.Actions.Add(new Rule<PathProposal>()
      {
        Name = "RAC (Pollux)",
        Predicate = new RuleConjunction<PathProposal>(new[] { 
          Conditions.Create(PathProposalConditions.HasComponentId,
              new RuleVariable(
                PathProposalConditions.ParameterComponentId,
                ComponentIds.ObjectiveChanger.Id
              )),
          Conditions.Create(PathProposalConditions.HasStandCharacteristic,
            new RuleVariable(
              PathProposalConditions.StandCharacteristic,
              StandCharacteristic.Pollux
            ))
        }),
        Consequent = Actions.CreateContext(PathProposalActions.AddContrastType,
            new RuleVariable(
              PathProposalConditions.ParameterContrastTypes,
              PropertyConverter.GetInvariantStringFromEnum(ContrastTypes.RelativeShearEffect)
              ))
      });
      // No predicate: DarkField is added as a plain contrast type to every observation proposal
      // that reaches this group.
      group.Actions.Add(new Rule<PathProposal>()
      {
        Name = "Darkfield",
        Consequent = Actions.Create(PathProposalActions.AddContrastType,
            new RuleVariable(
              PathProposalConditions.ParameterContrastTypes,
              PropertyConverter.GetInvariantStringFromEnum(ContrastTypes.DarkField)
              ))
      });
      // Phase is read from the ObjectiveChanger node here, whereas the transmitted group reads it
      // from the condenser changer.
      group.Actions.Add(new Rule<PathProposal>()
      {
        Name = "Phase",
        Predicate = Conditions.Create(PathProposalConditions.HasComponentId,
          new RuleVariable(
            PathProposalConditions.ParameterComponentId,
            ComponentIds.ObjectiveChanger.Id
          )),
        Consequent = Actions.CreateContext(PathProposalActions.AddNodeContrastMethods,
          new RuleVariable(
            PathProposalActions.ParameterComponentId,
            ComponentIds.ObjectiveChanger.Id
          ),
          new RuleVariable(
            PathProposalActions.ParameterContrastTypes,
            PropertyConverter.GetInvariantStringFromEnum(ContrastTypes.AllTLPhase)
            ))
      });
      // Requires both changers, each already listing DifferentialInterferenceContrast. Only then
      // are the ObjectiveChanger's DIC node methods registered.
      group.Actions.Add(new Rule<PathProposal>()
      {
        Name = "DIC",
        Predicate = new RuleConjunction<PathProposal>(new[] { 
          Conditions.Create(PathProposalConditions.HasComponentId,
              new RuleVariable(
                PathProposalConditions.ParameterComponentId,
                ComponentIds.ObjectiveChanger.Id
              )),
          Conditions.Create(PathProposalConditions.HasComponentId,
            new RuleVariable(
              PathProposalConditions.ParameterComponentId,
              ComponentIds.ReflectorChanger.Id
            )),
          Conditions.Create(PathProposalConditions.HasNodeContrastMethods,
            new RuleVariable(
              PathProposalConditions.ParameterComponentId,
              ComponentIds.ObjectiveChanger.Id
            ),
            new RuleVariable(
              PathProposalConditions.ParameterContrastTypes,
              PropertyConverter.GetInvariantStringFromEnum(ContrastTypes.AllTLDIC)
            )),
          Conditions.Create(PathProposalConditions.HasNodeContrastMethods,
            new RuleVariable(
              PathProposalConditions.ParameterComponentId,
              ComponentIds.ReflectorChanger.Id
            ),
            new RuleVariable(
              PathProposalConditions.ParameterContrastTypes,
              PropertyConverter.GetInvariantStringFromEnum(ContrastTypes.AllTLDIC)
            ))
        }),
        Consequent = Actions.CreateContext(PathProposalActions.AddNodeContrastMethods,
          new RuleVariable(
            PathProposalActions.ParameterComponentId,
            ComponentIds.ObjectiveChanger.Id
          ),
          new RuleVariable(
            PathProposalActions.ParameterContrastTypes,
            PropertyConverter.GetInvariantStringFromEnum(ContrastTypes.AllTLDIC)
            ))
      });
      // When ReflectorChanger is present, registers its TransmittedLightPolarization node methods.
      group.Actions.Add(new Rule<PathProposal>()
      {
        Name = "Pol",
        Predicate = Conditions.Create(PathProposalConditions.HasComponentId,
          new RuleVariable(
            PathProposalConditions.ParameterComponentId,
            ComponentIds.ReflectorChanger.Id
          )),
        Consequent = Actions.Create(PathProposalActions.AddNodeContrastMethods,
          new RuleVariable(
            PathProposalActions.ParameterComponentId,
            ComponentIds.ReflectorChanger.Id
          ),
          new RuleVariable(
            PathProposalActions.ParameterContrastTypes,
            PropertyConverter.GetInvariantStringFromEnum(ContrastTypes.TLPol)
            ))
      });
    }
    /// <summary>
    /// Reflected-light contrast methods for observation paths. The rules follow the reflected-light
    /// group, except that the Darkfield entry has no predicate.
    /// </summary>
    private void CreateRules_ObservationPath_ReflectedLightContrastMethods(RuleActionGroup<PathProposal> group)
    {
      // Registers the ReflectorChanger's Fluorescence node methods when that changer is in the
      // path.
      group.Actions.Add(new Rule<PathProposal>()
      {
        Name = "Brightfield",
        Predicate = Conditions.Create(PathProposalConditions.HasComponentId,
          new RuleVariable(
            PathProposalConditions.ParameterComponentId,
            ComponentIds.ReflectorChanger.Id
          )),
        Consequent = Actions.Create(PathProposalActions.AddNodeContrastMethods,
          new RuleVariable(
            PathProposalActions.ParameterComponentId,
            ComponentIds.ReflectorChanger.Id
          ),
          new RuleVariable(
            PathProposalActions.ParameterContrastTypes,
            PropertyConverter.GetInvariantStringFromEnum(ContrastTypes.Fluorescence)
            ))
      });
	  // No predicate: RecticularOrRaster is added as a plain contrast type for every observation
	  // proposal that reaches this group, without the changer checks used in the reflected-light
	  // group.
	  group.Actions.Add(new Rule<PathProposal>()
      {
        Name = "Darkfield",
        Consequent = Actions.Create(PathProposalActions.AddContrastType,
            new RuleVariable(
              PathProposalConditions.ParameterContrastTypes,
              PropertyConverter.GetInvariantStringFromEnum(ContrastTypes.RecticularOrRaster)
            ))
      });
      // Same four-part check as in the reflected group: both changers present and both listing
      // FlatPolarizedInterferenceContrast. After that, the ObjectiveChanger's node methods for it
      // are registered.
      group.Actions.Add(new Rule<PathProposal>()
      {
        Name = "DIC",
        Predicate = new RuleConjunction<PathProposal>(new[] { 
          Conditions.Create(PathProposalConditions.HasComponentId,
              new RuleVariable(
                PathProposalConditions.ParameterComponentId,
                ComponentIds.ObjectiveChanger.Id
              )),
          Conditions.Create(PathProposalConditions.HasComponentId,
            new RuleVariable(
              PathProposalConditions.ParameterComponentId,
              ComponentIds.ReflectorChanger.Id
            )),
          Conditions.Create(PathProposalConditions.HasNodeContrastMethods,
            new RuleVariable(
              PathProposalConditions.ParameterComponentId,
              ComponentIds.ObjectiveChanger.Id
            ),
            new RuleVariable(
              PathProposalConditions.ParameterContrastTypes,
              PropertyConverter.GetInvariantStringFromEnum(ContrastTypes.FlatPolarizedInterferenceContrast)
            )),
          Conditions.Create(PathProposalConditions.HasNodeContrastMethods,
            new RuleVariable(
              PathProposalConditions.ParameterComponentId,
              ComponentIds.ReflectorChanger.Id
            ),
            new RuleVariable(
              PathProposalConditions.ParameterContrastTypes,
              PropertyConverter.GetInvariantStringFromEnum(ContrastTypes.FlatPolarizedInterferenceContrast)
            ))
        }),
        Consequent = Actions.CreateContext(PathProposalActions.AddNodeContrastMethods,
          new RuleVariable(
            PathProposalActions.ParameterComponentId,
            ComponentIds.ObjectiveChanger.Id
          ),
          new RuleVariable(
            PathProposalActions.ParameterContrastTypes,
            PropertyConverter.GetInvariantStringFromEnum(ContrastTypes.FlatPolarizedInterferenceContrast)
            ))
      });
      // When ReflectorChanger is present, registers its ReflectedLightPolarization node methods.
      group.Actions.Add(new Rule<PathProposal>()
      {
        Name = "Pol",
        Predicate = Conditions.Create(PathProposalConditions.HasComponentId,
          new RuleVariable(
            PathProposalConditions.ParameterComponentId,
            ComponentIds.ReflectorChanger.Id
          )),
        Consequent = Actions.Create(PathProposalActions.AddNodeContrastMethods,
          new RuleVariable(
            PathProposalActions.ParameterComponentId,
            ComponentIds.ReflectorChanger.Id
          ),
          new RuleVariable(
            PathProposalActions.ParameterContrastTypes,
            PropertyConverter.GetInvariantStringFromEnum(ContrastTypes.RLPol)
            ))
      });
    }

    private void CreateRules_ReflectedLightPath_ReflectedLightFluorescence(RuleActionGroup<PathProposal> group)
    {
      //See also "CreateRules_ReflectedLightPath_ControlableLightSources"
    }
    private void CreateRules_ObservationPath_ReflectedLightFluorescence(RuleActionGroup<PathProposal> group)
    {
      //See also "CreateRules_ReflectedLightPath_ControlableLightSources"
    }
  }
}
