/*
 * Registers the named tests that rules use to decide whether an experiment proposal matches, each
 * keyed in Items by a constant declared at the end of the class. Every condition reads its string
 * settings through GetValue and returns a bool. It checks the proposal's tags, contrast types,
 * illumination type or devices, a named element on a changer, or how its channels are spread over
 * a light source, light sink or device. The three mixed-channel tests walk every channel of every
 * track. They are true only when the named component is used by some channels and not by others.
 */
using System;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.SmartSetup
{
	public class ExperimentProposalConditions : RuleConditionCollection<ExperimentProposal>
	{
		#region Construction
		public ExperimentProposalConditions()
		{
			// Items is filled once here, so lookups by the constant names work right after
			// construction.
			CreateItems();
		}
		#endregion

		#region Implementation
		private void CreateItems()
		{
			// HasTagCondition
			// The conditional constant for this condition is "EC-HasTag".
			Items[HasTagCondition] = new RuleCondition<ExperimentProposal>
			(
				HasTagCondition, "The proposal has the specified [Tag].",
				(condition, proposal) =>
				{
					string tag = condition.GetValue("Tag");
					return proposal.HasTag(tag);
				},
				new RuleVariable[]
				{
					new RuleVariable("Tag", String.Empty)
				}
			);

			// HasContrastTypesCondition
			// The conditional constant for this condition is "EC-HasContrastTypes".
			Items[HasContrastTypesCondition] = new RuleCondition<ExperimentProposal>
			(
				HasContrastTypesCondition, "The proposal has the specified [ContrastTypes].",
				(condition, proposal) =>
				{
					// None is both the declared default and the value handed to the converter for
					// this variable.
					ContrastTypes contrastTypes = PropertyConverter.GetEnumFromString(condition.GetValue("ContrastTypes"), ContrastTypes.Unknown);
					return proposal.HasContrastTypes(contrastTypes);
				},
				new RuleVariable[]
				{
					new RuleVariable("ContrastTypes", ContrastTypes.Unknown.ToString())
				}
			);

			// HasIlluminationTypeCondition
			// The conditional constant for this condition is "EC-HasIlluminationType".
			Items[HasIlluminationTypeCondition] = new RuleCondition<ExperimentProposal>
			(
				HasIlluminationTypeCondition, "The experiment has the specified [IlluminationType]",
				(condition, proposal) =>
				{
					// The proposal's illumination type must equal the parsed value exactly, and an
					// unset variable compares against Undefined.
					IlluminationType illuminationType = PropertyConverter.GetEnumFromString(condition.GetValue("IlluminationType"), IlluminationType.None);
					return proposal.IlluminationType == illuminationType;
				},
				new RuleVariable[]
				{
					new RuleVariable("IlluminationType", IlluminationType.None.ToString())
				}
			);

			// HasComponentIdCondition
			// The conditional constant for this condition is "EC-HasComponentId".
			Items[HasComponentIdCondition] = new RuleCondition<ExperimentProposal>
			(
				HasComponentIdCondition, "The experiment has a component with the specified [ComponentId]",
				(condition, proposal) =>
				{
					string componentId = condition.GetValue("ComponentId");
					return proposal.HasDevice(componentId);
				},
				new RuleVariable[]
				{
					new RuleVariable("ComponentId", String.Empty)
				}
			);

			// HasChangerElementWithNameCondition
			// The conditional constant for this condition is "EC-HasChangerElementWithName".
			Items[HasChangerElementWithNameCondition] = new RuleCondition<ExperimentProposal>
			(
				HasChangerElementWithNameCondition, "The experiment has a changer with the specified [ComponentId] which contains an element with the specified [UniqueName]",
				(condition, proposal) =>
				{
					string componentId = condition.GetValue("ComponentId");
					// A missing device, a null or empty UniqueName, or a device that is not a
					// Changer each returns false before GetChangerItemByName is ever called.
					if (!proposal.HasDevice(componentId))
					{
						return false;
					}

					string uniqueName = condition.GetValue("UniqueName");
					if (string.IsNullOrEmpty(uniqueName))
					{
						return false;
					}

					var changer = proposal.GetDevice(componentId) as Changer;
					if (changer == null)
					{
						return false;
					}

					var changerItem = changer.GetChangerItemByName(uniqueName);
					// The result is true only when the changer holds an element with that unique
					// name.
					return (changerItem != null);
				},
				new RuleVariable[]
				{
					new RuleVariable("ComponentId", String.Empty),
					new RuleVariable("UniqueName", String.Empty)
				}
			);

			// HasMixedChannelsWithLightSourceCondition
			// The conditional constant for this condition is "EC-HasMixedChannelsWithLightSource".
			Items[HasMixedChannelsWithLightSourceCondition] = new RuleCondition<ExperimentProposal>
			(
				HasMixedChannelsWithLightSourceCondition, "The experiment has channels with mixed light sources, including the light source with the specified [ComponentId]",
				(condition, proposal) =>
				{
					string componentId = condition.GetValue("ComponentId");
					// One flag records whether any channel uses the light source and the other
					// whether any channel uses a different one. Once set, neither flag is cleared.
					bool includesLightSource = false;
					bool excludesLightSource = false;
					// With no tracks or no channels, both flags stay false and so the condition is
					// false.
					foreach (var trackProposal in proposal.TrackProposals)
					{
						foreach (var channelProposal in trackProposal.ChannelProposals)
						{
							var leafNode = channelProposal.IlluminationPath.Leaf;
							// Only the head of the illumination path's leaf is compared, using
							// ordinal string equality on the component id. For example, channels
							// whose leaves start at sources A and B, tested with A, give true,
							// while channels all at A give false.
							if (leafNode.Head.ComponentId.Id == componentId)
							{
								includesLightSource = true;
							}
							else
							{
								excludesLightSource = true;
							}
						}
					}

					return includesLightSource && excludesLightSource;
				},
				new RuleVariable[]
				{
					new RuleVariable("ComponentId", String.Empty)
				}
			);

			// HasMixedChannelsWithLightSinkCondition
			// The conditional constant for this condition is "EC-HasMixedChannelsWithLightSink".
			Items[HasMixedChannelsWithLightSinkCondition] = new RuleCondition<ExperimentProposal>
			(
				HasMixedChannelsWithLightSinkCondition, "The experiment has channels with mixed light sinks, including the light sink with the specified [ComponentId]",
				(condition, proposal) =>
				{
					string componentId = condition.GetValue("ComponentId");
					bool includesLightSink = false;
					bool excludesLightSink = false;
					foreach (var trackProposal in proposal.TrackProposals)
					{
						foreach (var channelProposal in trackProposal.ChannelProposals)
						{
							// This works like the light source test, but it reads the leaf of the
							// acquisition path instead of the illumination path.
							var leafNode = channelProposal.AcquisitionPath.Leaf;
							if (leafNode.Head.ComponentId.Id == componentId)
							{
								includesLightSink = true;
							}
							else
							{
								excludesLightSink = true;
							}
						}
					}

					return includesLightSink && excludesLightSink;
				},
				new RuleVariable[]
				{
					new RuleVariable("ComponentId", String.Empty)
				}
			);

			// HasMixedChannelsWithDeviceCondition
			// The conditional constant for this condition is "EC-HasMixedChannelsWithDevice".
			Items[HasMixedChannelsWithDeviceCondition] = new RuleCondition<ExperimentProposal>
			(
				HasMixedChannelsWithDeviceCondition, "The experiment has channels with mixed devices, including the device with the specified [ComponentId]",
				(condition, proposal) =>
				{
					string componentId = condition.GetValue("ComponentId");
					bool includesDevice = false;
					bool excludesDevice = false;
					foreach (var trackProposal in proposal.TrackProposals)
					{
						foreach (var channelProposal in trackProposal.ChannelProposals)
						{
							// Unlike the two tests above, this one looks for the device anywhere
							// in either path. A channel counts as including it if its illumination
							// path or its acquisition path holds the device.
							if (channelProposal.IlluminationPath.HasDevice(componentId) || channelProposal.AcquisitionPath.HasDevice(componentId))
							{
								includesDevice = true;
							}
							else
							{
								excludesDevice = true;
							}
						}
					}

					// The result is true only when the device appears in at least one channel and
					// is absent from at least one other.
					return includesDevice && excludesDevice;
				},
				new RuleVariable[]
				{
					new RuleVariable("ComponentId", String.Empty)
				}
			);
		}
		#endregion

		#region Public Members
		/// <summary>
		/// These strings key Items and are the names the rules pass to Conditions.Create.
		/// </summary>
		public const string HasTagCondition = "EC-HasTag";
		public const string HasContrastTypesCondition = "EC-HasContrastTypes";
		public const string HasIlluminationTypeCondition = "EC-HasIlluminationType";
		public const string HasComponentIdCondition = "EC-HasComponentId";
		public const string HasChangerElementWithNameCondition = "EC-HasChangerElementWithName";
		public const string HasMixedChannelsWithLightSourceCondition = "EC-HasMixedChannelsWithLightSource";
		public const string HasMixedChannelsWithLightSinkCondition = "EC-HasMixedChannelsWithLightSink";
		public const string HasMixedChannelsWithDeviceCondition = "EC-HasMixedChannelsWithDevice";
		#endregion
	}
}
