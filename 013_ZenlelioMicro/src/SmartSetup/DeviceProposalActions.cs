/*
 * Registers a fixed set of named rule actions that change a DeviceProposal, each stored in the
 * inherited Items under its public DA- identifier constant. The constructor builds all of them
 * once through CreateItems. Each entry is a RuleAction that pairs an identifier, a description and
 * a delegate receiving the rule action and the proposal. Actions that read settings also declare
 * RuleVariable entries whose names match the keys later passed to GetValue. Device actions cast
 * proposal.Device to one specific device class and append ParameterCollections addressed by a
 * component id.
 */
using System;
using System.Collections.Generic;

using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Utilities;

using Changer = Zenlelio.Micro.Devices.Mtb.Changer;
using FilterConfiguration = Zenlelio.Micro.Devices.Mtb.FilterConfiguration;
using ReflectorChanger = Zenlelio.Micro.Devices.Mtb.ReflectorChanger;
using ChangerElementConfiguration = Zenlelio.Micro.Devices.Mtb.ChangerElementConfiguration;

namespace Zenlelio.Micro.SmartSetup
{
  /// <summary>
  /// Defines a proposal action collection.
  /// </summary>
  public class DeviceProposalActions : RuleActionCollection<DeviceProposal>
  {
    /// <summary>
    /// Reject action identifier.
    /// </summary>
    public const string RejectAction = "DA-Reject";

    /// <summary>
    /// Add before parameters action identifier.
    /// </summary>
    public const string AddBeforeParameterAction = "DA-AddBeforeParameter";

    /// <summary>
    /// Add after parameter action identifier.
    /// </summary>
    public const string AddAfterParameterAction = "DA-AddAfterParameter";

    /// <summary>
    /// Add contrast type action identifier.
    /// </summary>
    public const string AddContrastTypesAction = "DA-AddContrastType";

    /// <summary>
    /// Add tag action identifier.
    /// </summary>
    public const string AddTagAction = "DA-AddTag";

    /// <summary>
    /// Add name token action identifier.
    /// </summary>
    public const string AddNameTokenAction = "DA-AddNameToken";

    /// <summary>
    /// Add parameter variant action identifier.
    /// </summary>
    public const string AddParameterVariantAction = "DA-AddParameterVariant";

    /// <summary>
    /// Open shutter action identifier.
    /// </summary>
    public const string OpenShutterAction = "DA-OpenShutter";

    /// <summary>
    /// Select all changer positions action identifier.
    /// </summary>
    public const string SelectAllChangerPositionsAction = "DA-SelectAllChangerPositions";

    /// <summary>
    /// Select all empty changer positions action identifier.
    /// </summary>
    public const string SelectEmptyChangerPositionsAction = "DA-SelectEmptyChangerPositions";

    /// <summary>
    /// Select typed changer positions action identifier.
    /// </summary>
    public const string SelectTypedChangerPositionsAction = "DA-SelectTypedChangerPositions";

    /// <summary>
    /// Switch on LED action identifier.
    /// </summary>
    public const string SwitchOnLEDAction = "DA-SwitchOnLED";

    /// <summary>
    /// Switch on laser line action identifier.
    /// </summary>
    public const string SwitchOnLaserLineAction = "DA-SwitchOnLaserLine";

    /// <summary>
    /// Switch on RT laser line action identifier.
    /// </summary>
    public const string SwitchOnRTLaserLineAction = "DA-SwitchOnRTLaserLine";

    /// <summary>
    /// Switch on Lambda DG action identifier.
    /// </summary>
    public const string SwitchOnLambdaDGAction = "DA-SwitchOnLambdaDG";
    
    /// <summary>
    /// Initializes a new instance of the <see cref="DeviceProposalActions"/> class.
    /// </summary>
    public DeviceProposalActions()
    {
      // Fills Items with every action defined below, so each DA- identifier is registered once the
      // constructor returns.
      this.CreateItems();
    }

    /// <summary>
    /// Creates the rule items.
    /// </summary>
    private void CreateItems()
    {
      // Every entry is keyed by the same constant that is passed as the action's own identifier,
      // so the Items key and the action id stay identical; Reject reads no values and so declares
      // no RuleVariable array.
      this.Items[RejectAction] = new RuleAction<DeviceProposal>(
        RejectAction,
        "Reject the proposal.",
        (action, proposal) =>
        {
          proposal.Reject();
        });

      // Reads ComponentId, Name and Value from the rule action and wraps Name and Value in one
      // Parameter for that component; the RuleVariable names declared below must stay spelled
      // exactly like these GetValue keys.
      this.Items[AddBeforeParameterAction] = new RuleAction<DeviceProposal>(
        AddBeforeParameterAction,
        "Add a 'before' parameter to the proposal with the specified [ComponentId], [Name] and [Value].",
        (action, proposal) =>
        {
          string componentId = action.GetValue("ComponentId");
          string name = action.GetValue("Name");
          string value = action.GetValue("Value");

          // Whether the parameter applies before or after is decided by
          // DeviceProposal.AddBeforeParameter, not by this delegate.
          proposal.AddBeforeParameter(componentId, new Parameter(name, value));
        },
        new RuleVariable[] 
        {
          new RuleVariable("ComponentId", string.Empty),
          new RuleVariable("Name", string.Empty),
          new RuleVariable("Value", string.Empty)          
        });

      // Same shape as the before action; only the proposal method that receives the Parameter
      // differs.
      this.Items[AddAfterParameterAction] = new RuleAction<DeviceProposal>(
        AddAfterParameterAction,
        "Add an 'after' parameter to the proposal with the specified [ComponentId], [Name] and [Value].",
        (action, proposal) =>
        {
          string componentId = action.GetValue("ComponentId");
          string name = action.GetValue("Name");
          string value = action.GetValue("Value");

          proposal.AddAfterParameter(componentId, new Parameter(name, value));
        },
        new RuleVariable[] 
        {
          new RuleVariable("ComponentId", string.Empty),
          new RuleVariable("Name", string.Empty),
          new RuleVariable("Value", string.Empty)          
        });

      this.Items[AddContrastTypesAction] = new RuleAction<DeviceProposal>(
        AddContrastTypesAction,
        "Add the specified [ContrastTypes] to the proposal.",
        (action, proposal) =>
        {
          // The ContrastTypes variable text is turned into the enum with ContrastTypes.Unknown as the
          // second argument, and None.ToString() is also the variable's declared default.
          ContrastTypes contrastTypes = PropertyConverter.GetEnumFromString<ContrastTypes>(action.GetValue("ContrastTypes"), ContrastTypes.Unknown);

          proposal.AddContrastTypes(contrastTypes);

        },
        new RuleVariable[] 
        {
          new RuleVariable("ContrastTypes", ContrastTypes.Unknown.ToString())
        });

      this.Items[AddTagAction] = new RuleAction<DeviceProposal>(
        AddTagAction,
        "Add the specified [Tag] to the proposal.",
        (action, proposal) =>
        {
          string tag = action.GetValue("Tag");
          
          // The tag string is passed on unchanged; the DC-HasTag condition later tests proposals
          // with proposal.HasTag.
          proposal.AddTag(tag);
        },
        new RuleVariable[] 
        {
          new RuleVariable("Tag", string.Empty)
        });

      this.Items[AddNameTokenAction] = new RuleAction<DeviceProposal>(
        AddNameTokenAction,
        "Add the specified [NameToken] to the proposal.",
        (action, proposal) =>
        {
          string nameToken = action.GetValue("NameToken");
          
          proposal.AddNameToken(nameToken);
        },
        new RuleVariable[] 
        {
          new RuleVariable("NameToken", string.Empty)
        });

      this.Items[AddParameterVariantAction] = new RuleAction<DeviceProposal>(
        AddParameterVariantAction,
        "Add a parameter variant for the specified [ComponentId] using the parameter [Name] and [Value].",
        (action, proposal) =>
        {
          string componentId = action.GetValue("ComponentId");
          string name = action.GetValue("Name");
          string value = action.GetValue("Value");

          // Unlike the before and after actions, name and value go to the proposal as separate
          // strings rather than wrapped in a Parameter.
          proposal.AddParameterVariant(componentId, name, value);

        },
        new RuleVariable[] 
        {
          new RuleVariable("ComponentId", string.Empty),
          new RuleVariable("Name", string.Empty),
          new RuleVariable("Value", string.Empty)
        });

      this.Items[OpenShutterAction] = new RuleAction<DeviceProposal>(
        OpenShutterAction,
        "Opens the shutter.",
        (action, proposal) =>
        {
          // Requires the proposal's Device to be an Mtb Shutter: the as cast yields null for any
          // other type, and reading ComponentId then throws NullReferenceException. Opening is
          // expressed as IsClosed set to the boolean false in a new collection for the shutter's
          // component.
          Zenlelio.Micro.Devices.Mtb.Shutter device = proposal.Device as Zenlelio.Micro.Devices.Mtb.Shutter;
          ParameterCollection parameters = new ParameterCollection(device.ComponentId);
          parameters.Add(new Parameter("IsClosed", false));
          proposal.ParameterCollections.Add(parameters);
        });
      
      this.Items[SelectAllChangerPositionsAction] = new RuleAction<DeviceProposal>(
        SelectAllChangerPositionsAction,
        "Set the 'Position' parameter to all available changer positions.",
        (action, proposal) =>
        {
          // Adds one collection per configured changer element, each holding Position and
          // PositionName, so a changer with six elements adds six collections; Device must be an
          // Mtb Changer for the cast to succeed.
          Zenlelio.Micro.Devices.Mtb.Changer device = proposal.Device as Zenlelio.Micro.Devices.Mtb.Changer;
          foreach (ChangerElementConfiguration element in device.Configuration.ChangerElements)
          {
            ParameterCollection parameters = new ParameterCollection(device.ComponentId);
            parameters.Add(new Parameter("Position", element.Position));
            parameters.Add(new Parameter("PositionName", element.UniqueName));
            proposal.ParameterCollections.Add(parameters);
          }
        });

      this.Items[SelectEmptyChangerPositionsAction] = new RuleAction<DeviceProposal>(
        SelectEmptyChangerPositionsAction,
        "Set the 'Position' parameter to positions which are empty.",
        (action, proposal) =>
        {
          // Produces the same per-position collections as the previous action, but only for
          // positions that count as empty under the two tests below.
          Zenlelio.Micro.Devices.Mtb.Changer device = proposal.Device as Zenlelio.Micro.Devices.Mtb.Changer;
          foreach (ChangerElementConfiguration element in device.Configuration.ChangerElements)
          {
            // An element typed Empty qualifies directly, subject to the reflector check that
            // follows.
            if (element.Type == ChangerElementType.Empty)
            {
              // On a ReflectorChanger an Empty element qualifies only if its UniqueName is in
              // emptyReflectorIds, compared case-sensitively by List.Contains; every other changer
              // type accepts all Empty elements. The list is static, so it is shared by all
              // instances.
              if (device is ReflectorChanger && !emptyReflectorIds.Contains(element.UniqueName))
              {
                continue;
              }

              ParameterCollection parameters = new ParameterCollection(device.ComponentId);
              parameters.Add(new Parameter("Position", element.Position));
              parameters.Add(new Parameter("PositionName", element.UniqueName));
              proposal.ParameterCollections.Add(parameters);
            }
            else if (element is FilterConfiguration)
            {
              FilterConfiguration filterConfiguration = element as FilterConfiguration;
              // A filter whose type is not Empty still counts as empty when its Transmission
              // equals exactly 1.0; a value such as 0.999 does not qualify.
              if (filterConfiguration.Transmission == 1.0)
              {
                ParameterCollection parameters = new ParameterCollection(device.ComponentId);
                parameters.Add(new Parameter("Position", element.Position));
                parameters.Add(new Parameter("PositionName", element.UniqueName));
                proposal.ParameterCollections.Add(parameters);
              }
            }
          }
        });

      this.Items[SelectTypedChangerPositionsAction] = new RuleAction<DeviceProposal>(
        SelectTypedChangerPositionsAction,
        "Set the 'Position' parameter to all changer positions which have the specified [ChangerElementType].",
        (action, proposal) =>
        {
          // Parses the ChangerElementType variable with ChangerElementType.Empty as the second
          // argument, then adds a collection for each element whose Type equals it. No reflector
          // list or transmission test applies here, unlike the empty-positions action.
          ChangerElementType changerElementType = PropertyConverter.GetEnumFromString<ChangerElementType>(action.GetValue("ChangerElementType"), ChangerElementType.Empty);
          Zenlelio.Micro.Devices.Mtb.Changer device = proposal.Device as Zenlelio.Micro.Devices.Mtb.Changer;
          foreach (ChangerElementConfiguration element in device.Configuration.ChangerElements)
          {
            if (element.Type == changerElementType)
            {
              ParameterCollection parameters = new ParameterCollection(device.ComponentId);
              parameters.Add(new Parameter("Position", element.Position));
              parameters.Add(new Parameter("PositionName", element.UniqueName));
              proposal.ParameterCollections.Add(parameters);
            }
          }
        },
        new RuleVariable[] 
        { 
          new RuleVariable("ChangerElementType", string.Empty)
        });

      this.Items[SwitchOnLEDAction] = new RuleAction<DeviceProposal>(
        SwitchOnLEDAction,
        "Switches the LED on.",
        (action, proposal) =>
        {
          // Requires an Mtb FluorescenceLED device; switching it on means IsEnabled set to true
          // for its component.
          Zenlelio.Micro.Devices.Mtb.FluorescenceLED device = proposal.Device as Zenlelio.Micro.Devices.Mtb.FluorescenceLED;
          ParameterCollection parameters = new ParameterCollection(device.ComponentId);
          parameters.Add(new Parameter("IsEnabled", true));
          proposal.ParameterCollections.Add(parameters);
        });

      this.Items[SwitchOnLaserLineAction] = new RuleAction<DeviceProposal>(
        SwitchOnLaserLineAction,
        "Switches the laser line on.",
        (action, proposal) =>
        {
          // Same parameters as the LED action, but Device is cast to
          // Zenlelio.Micro.Devices.LaserLine; the RT action below casts to the MtbRt class
          // instead.
          Zenlelio.Micro.Devices.LaserLine device = proposal.Device as Zenlelio.Micro.Devices.LaserLine;
          ParameterCollection parameters = new ParameterCollection(device.ComponentId);
          parameters.Add(new Parameter("IsEnabled", true));
          proposal.ParameterCollections.Add(parameters);
        });

      this.Items[SwitchOnRTLaserLineAction] = new RuleAction<DeviceProposal>(
        SwitchOnRTLaserLineAction,
        "Switches the RT laser line on.",
        (action, proposal) =>
        {
          // Identical output to the laser line action; only the device class that Device is cast
          // to differs.
          Zenlelio.Micro.Devices.MtbRt.LaserLine device = proposal.Device as Zenlelio.Micro.Devices.MtbRt.LaserLine;
          ParameterCollection parameters = new ParameterCollection(device.ComponentId);
          parameters.Add(new Parameter("IsEnabled", true));
          proposal.ParameterCollections.Add(parameters);
        });

      this.Items[SwitchOnLambdaDGAction] = new RuleAction<DeviceProposal>(
        SwitchOnLambdaDGAction,
        "Switches the Lambda DG on.",
        (action, proposal) =>
        {
          // Targets the shutter named in the Lambda DG configuration rather than the device's own
          // component: its Id string is parsed with ComponentId.FromString, and switching on means
          // that shutter's IsClosed set to false.
          Zenlelio.Micro.Devices.Mtb.SutterLambdaDG device = proposal.Device as Zenlelio.Micro.Devices.Mtb.SutterLambdaDG;
          ComponentId id = ComponentId.FromString(device.Configuration.Shutter.Id);
          ParameterCollection parameters = new ParameterCollection(id);
          parameters.Add(new Parameter("IsClosed", false));
          proposal.ParameterCollections.Add(parameters);
        });
    }

    /// <summary>
    /// Ids of known empty reflector positions.
    /// </summary>
    private static List<string> emptyReflectorIds = new List<string> { "Reflector.none", "Reflector.424931-0000-000", "Reflector.424920-0000-000", "Reflector.424933-0000-000" };
  }
}
