/*
 * Registers named rule conditions that each return whether a DeviceProposal matches a value read
 * from the condition's variables, keyed in Items by its DC- identifier. The constructor builds
 * them all once through CreateItems. Enum-valued conditions parse their variable text, and each
 * delegate answers through a proposal check method or a direct comparison.
 */
using System;

using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.SmartSetup
{
  /// <summary>
  /// Defines a proposal condition collection.
  /// </summary>
  public class DeviceProposalConditions : RuleConditionCollection<DeviceProposal>
  {
    /// <summary>
    /// Has tag condition identifier.
    /// </summary>
    public const string HasTagCondition = "DC-HasTag";

    /// <summary>
    /// Has contrast types condition identifier.
    /// </summary>
    public const string HasContrastTypesCondition = "DC-HasContrastTypes";

    /// <summary>
    /// Has light path type condition identifier
    /// </summary>
    public const string HasLightPathTypeCondition = "DC-HasLightPathType";

    /// <summary>
    /// Has component id condition identifier
    /// </summary>
    public const string HasComponentIdCondition = "DC-HasComponentId";

    /// <summary>
    /// Has device type condition identifier
    /// </summary>
    public const string HasDeviceTypeCondition = "DC-HasDeviceType";

    /// <summary>
    /// Initializes a new instance of the <see cref="DeviceProposalConditions"/> class.
    /// </summary>
    public DeviceProposalConditions()
    {
      this.CreateItems();
    }

    /// <summary>
    /// Creates the rule conditions.
    /// </summary>
    private void CreateItems()
    {
      this.Items[HasTagCondition] = new RuleCondition<DeviceProposal>(
        HasTagCondition,
        "The proposal has the specified [Tag].",
        (condition, proposal) =>
        {
          string tag = condition.GetValue("Tag");
          // The string is passed straight to proposal.HasTag, the check that pairs with AddTag
          // used by the DA-AddTag action.
          return proposal.HasTag(tag);
        },
        new RuleVariable[] 
        {
          new RuleVariable("Tag", string.Empty)
        });

      this.Items[HasContrastTypesCondition] = new RuleCondition<DeviceProposal>(
        HasContrastTypesCondition,
        "The proposal has the specified [ContrastTypes].",
        (condition, proposal) =>
        {
          // Parsed exactly as in DA-AddContrastType, so the same variable text names the same
          // contrast type in both places.
          ContrastTypes contrastTypes = PropertyConverter.GetEnumFromString<ContrastTypes>(condition.GetValue("ContrastTypes"), ContrastTypes.Unknown);
          return proposal.HasContrastTypes(contrastTypes);
        },
        new RuleVariable[] 
        {
          new RuleVariable("ContrastTypes", ContrastTypes.Unknown.ToString())
        });

      this.Items[HasLightPathTypeCondition] = new RuleCondition<DeviceProposal>(
        HasLightPathTypeCondition,
        "The device has the specified [LightPathType]",
        (condition, proposal) =>
        {
          LightPathType lightPathType = PropertyConverter.GetEnumFromString<LightPathType>(condition.GetValue("LightPathType"), LightPathType.None);
          // Unlike the contrast check, this compares the proposal's single LightPathType with ==
          // rather than calling a proposal method.
          return proposal.LightPathType == lightPathType;
        },
        new RuleVariable[] 
        {
          new RuleVariable("LightPathType", LightPathType.None.ToString())
        });

      this.Items[HasComponentIdCondition] = new RuleCondition<DeviceProposal>(
        HasComponentIdCondition,
        "The device has the specified [ComponentId].",
        (condition, proposal) =>
        {
          string componentId = condition.GetValue("ComponentId");
          // The id is passed to HasDevice as a string; the device-type condition below uses a Type
          // argument instead.
          return proposal.HasDevice(componentId);
        },
        new RuleVariable[] 
        {
          new RuleVariable("ComponentId", string.Empty)
        });

      this.Items[HasDeviceTypeCondition] = new RuleCondition<DeviceProposal>(
        HasDeviceTypeCondition,
        "The device has the specified [DeviceType].",
        (condition, proposal) =>
        {
          // Type.GetType returns null for a name it cannot resolve, and types outside mscorlib and
          // the calling assembly need an assembly-qualified name such as "Namespace.Class,
          // AssemblyName". An unresolved name therefore makes the condition false rather than
          // throwing.
          Type type = Type.GetType(condition.GetValue("DeviceType"));
          if (type == null)
          {
            return false;
          }

          return proposal.HasDevice(type);
        },
        new RuleVariable[] 
        {
          new RuleVariable("DeviceType", string.Empty)
        });

    }
  }
}
