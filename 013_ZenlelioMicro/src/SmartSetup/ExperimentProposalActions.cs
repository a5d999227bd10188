/*
 * Registers the named actions that rules can run against an experiment proposal, each keyed in
 * Items by one of the constant names at the end of the class. Every action is a delegate that
 * reads its settings as strings through GetValue and then changes the proposal. It can reject the
 * proposal, add before or after parameters, contrast types, tags or name tokens, or work out a
 * stop position or a changer position from a device. The constructor fills Items once, so the
 * collection is ready as soon as it is built.
 */
using System;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.SmartSetup
{
	public class ExperimentProposalActions : RuleActionCollection<ExperimentProposal>
	{
		#region Construction
		public ExperimentProposalActions()
		{
			CreateItems();
		}
		#endregion

		#region Implementation
		private void CreateItems()
		{
			// This action declares no variables, so its empty array gives a rule nothing to set.
			Items[RejectAction] = new RuleAction<ExperimentProposal>
			(
				RejectAction, "Reject the proposal.",
				(action, proposal) =>
				{
					proposal.Reject();
				},
				new RuleVariable[]
				{
				}
			);

			// All three variables default to empty strings, and the value goes into the new
			// Parameter as a string with no conversion.
			Items[AddBeforeParameterAction] = new RuleAction<ExperimentProposal>
			(
				AddBeforeParameterAction, "Add a 'before' parameter to the proposal with the specified [ComponentId], [Name] and [Value].",
				(action, proposal) =>
				{
					string componentId = action.GetValue("ComponentId");
					string name = action.GetValue("Name");
					string value = action.GetValue("Value");
					proposal.AddBeforeParameter(componentId, new Parameter(name, value));
				},
				new RuleVariable[]
				{
					new RuleVariable("ComponentId", String.Empty),
					new RuleVariable("Name", String.Empty),
					new RuleVariable("Value", String.Empty),
				}
			);

			Items[AddAfterParameterAction] = new RuleAction<ExperimentProposal>
			(
				AddAfterParameterAction, "Add an 'after' parameter to the proposal with the specified [ComponentId], [Name] and [Value].",
				(action, proposal) =>
				{
					string componentId = action.GetValue("ComponentId");
					string name = action.GetValue("Name");
					string value = action.GetValue("Value");
					proposal.AddAfterParameter(componentId, new Parameter(name, value));
				},
				new RuleVariable[]
				{
					new RuleVariable("ComponentId", String.Empty),
					new RuleVariable("Name", String.Empty),
					new RuleVariable("Value", String.Empty),
				}
			);

			Items[AddContrastTypesAction] = new RuleAction<ExperimentProposal>
			(
				AddContrastTypesAction, "Add the specified [ContrastTypes] to the proposal.",
				(action, proposal) =>
				{
					// The string is turned into the flags value with None passed to the converter,
					// which is also the declared default.
					ContrastTypes contrastTypes = PropertyConverter.GetEnumFromString(action.GetValue("ContrastTypes"), ContrastTypes.Unknown);
					proposal.AddContrastTypes(contrastTypes);
				},
				new RuleVariable[]
				{
					new RuleVariable("ContrastTypes", ContrastTypes.Unknown.ToString())
				}
			);

			Items[AddTagAction] = new RuleAction<ExperimentProposal>
			(
				AddTagAction, "Add the specified [Tag] to the proposal.",
				(action, proposal) =>
				{
					string tag = action.GetValue("Tag");
					proposal.AddTag(tag);
				},
				new RuleVariable[]
				{
					new RuleVariable("Tag", String.Empty)
				}
			);

			Items[AddNameTokenAction] = new RuleAction<ExperimentProposal>
			(
				AddNameTokenAction, "Add the specified [NameToken] to the proposal.",
				(action, proposal) =>
				{
					string nameToken = action.GetValue("NameToken");
					proposal.AddNameToken(nameToken);
				},
				new RuleVariable[]
				{
					new RuleVariable("NameToken", String.Empty)
				}
			);

			Items[OpenApertureBeforePathAction] = new RuleAction<ExperimentProposal>
			(
				OpenApertureBeforePathAction, "Set aperture opening to the [Default] value, if it is below the [Threshold]; otherwise, use the current value.",
				(action, proposal) =>
				{
					string componentId = action.GetValue("ComponentId");
					// The component is cast to a Servo because its configured limits and its
					// actual position are read directly below.
					var apertureStop = proposal.GetDevice(componentId) as Servo;
					double minValue = apertureStop.Configuration.MinPosition;
					double maxValue = apertureStop.Configuration.MaxPosition;
					double range = maxValue - minValue;

					double threshold = PropertyConverter.GetDoubleFromInvariantString(action.GetValue("Threshold"), 0.0);
					double value = PropertyConverter.GetDoubleFromInvariantString(action.GetValue("Default"), 0.0);

					// Threshold and Default are fractions of the servo range, not positions. With
					// MinPosition 0 and MaxPosition 100, a Default of 0.5 gives 50 and a Threshold
					// of 0.0 gives 0.
					double minThreshold = minValue + threshold * range;
					double minDefault = minValue + value * range;
					double aperture = apertureStop.ActualPosition;
					// The comparison is inclusive. With Threshold 0.0, a servo sitting exactly at
					// MinPosition is moved to the default, while one at 30 in the example keeps
					// 30.
					if (aperture <= minThreshold)
					{
						aperture = minDefault;
					}

					// A Position parameter is always added, carrying either the default or the
					// unchanged actual position, so the stop is set explicitly either way.
					proposal.AddBeforeParameter(componentId, new Parameter("Position", aperture));
				},
				new RuleVariable[]
				{
					new RuleVariable("ComponentId", string.Empty),
					new RuleVariable("Threshold", "0.0"),
					new RuleVariable("Default", "0.0")
				}
			);

			Items[SetChangerElementWithNameAction] = new RuleAction<ExperimentProposal>
			(
				SetChangerElementWithNameAction, "Set the position parameter of the changer with the specified [ComponentId] to the element with the specified [UniqueName].",
				(action, proposal) =>
				{
					string componentId = action.GetValue("ComponentId");
					string uniqueName = action.GetValue("UniqueName");
					var changer = proposal.HasDevice(componentId) ? proposal.GetDevice(componentId) as Changer : null;
					// A missing component, a component that is not a changer, or an unknown
					// element name makes the action do nothing instead of failing.
					if (changer == null)
					{
						return;
					}

					var changerItem = changer.GetChangerItemByName(uniqueName);
					if (changerItem == null)
					{
						return;
					}

					// The element's position, not its name, becomes the before parameter.
					proposal.AddBeforeParameter(componentId, new Parameter("Position", changerItem.Position));
				},
				new RuleVariable[]
				{
					new RuleVariable("ComponentId", String.Empty),
					new RuleVariable("UniqueName", String.Empty)
				}
			);
		}
		#endregion

		#region Public Members
		/// <summary>
		/// These strings key Items, and the rules refer to actions through these constants.
		/// </summary>
		public const string RejectAction = "EA-Reject";
		public const string AddBeforeParameterAction = "EA-AddBeforeParameter";
		public const string AddAfterParameterAction = "EA-AddAfterParameter";
		public const string AddContrastTypesAction = "EA-AddContrastType";
		public const string AddTagAction = "EA-AddTag";
		public const string AddNameTokenAction = "EA-AddNameToken";
		public const string OpenApertureBeforePathAction = "EA-OpenApertureBeforePath";
		public const string SetChangerElementWithNameAction = "EA-SetChangerElementWithName";
		#endregion
	}
}
