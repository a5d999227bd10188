/*
 * Builds the default rule tree that adjusts an experiment proposal by illumination type, using the
 * conditions and actions registered in the two collections given to the base class. CreateRules
 * first fills one action group per illumination type through the private builders. It then adds a
 * rule for all experiments and one rule per type whose predicate tests IlluminationType. Each
 * group holds sub-rules that open the aperture and field stops for every type, and for
 * fluorescence also pick the tube lens and reject mixed TIRF channels. Rules name their conditions
 * and actions by the constant keys of those collections and pass all settings as strings.
 */
using System;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.SmartSetup
{
	public class ExperimentProposalRules : RuleCollection<ExperimentProposal>
	{
		#region Conventions
		public const string PersistenceElement = "ExperimentRules";
		#endregion

		#region Construction
		/// <summary>
		/// The constructor only wires up the condition and action collections, and no rules exist
		/// until CreateRules is called.
		/// </summary>
		public ExperimentProposalRules()
		: base(new ExperimentProposalConditions(), new ExperimentProposalActions())
		{
		}
		#endregion

		#region Methods
		public void CreateRules()
		{
			// IlluminationType specific action groups.
			var transmittedLightActions = new RuleActionGroup<ExperimentProposal>();
			// Each illumination type gets its own group instance, filled before the top-level
			// rules that hold them are added.
			var reflectedLightActions = new RuleActionGroup<ExperimentProposal>();
			var fluorescenceActions = new RuleActionGroup<ExperimentProposal>();
			CreateRules_TransmittedLightIllumination(transmittedLightActions);
			CreateRules_ReflectedLightIllumination(reflectedLightActions);
			CreateRules_FluorescenceIllumination(fluorescenceActions);

			// Top level actions for all experiments.
			Rules.Add(new Rule<ExperimentProposal>("All Experiments", new RuleActionGroup<ExperimentProposal>()));

			// Top level actions groups for transmitted, reflected and fluorescence experiments.
			Rules.Add(new Rule<ExperimentProposal>
			(
				"Transmitted Light Experiments",
				Conditions.Create(ExperimentProposalConditions.HasIlluminationTypeCondition,
					new RuleVariable("IlluminationType", PropertyConverter.GetInvariantStringFromEnum(IlluminationType.Transmitted))
				),
				transmittedLightActions
			));

			Rules.Add(new Rule<ExperimentProposal>
			(
				"Reflected Light Experiments",
				Conditions.Create(ExperimentProposalConditions.HasIlluminationTypeCondition,
					new RuleVariable("IlluminationType", PropertyConverter.GetInvariantStringFromEnum(IlluminationType.Reflected))
				),
				reflectedLightActions
			));

			Rules.Add(new Rule<ExperimentProposal>
			(
				"Fluorescence Experiments",
				Conditions.Create(ExperimentProposalConditions.HasIlluminationTypeCondition,
					new RuleVariable("IlluminationType", PropertyConverter.GetInvariantStringFromEnum(IlluminationType.Fluorescence))
				),
				fluorescenceActions
			));
		}

		void CreateRules_TransmittedLightIllumination(RuleActionGroup<ExperimentProposal> group)
		{
			var apertureOpeningActions = new RuleActionGroup<ExperimentProposal>();
			CreateRules_TransmittedLightIllumination_ApertureOpening(apertureOpeningActions);

			group.Actions.Add(new Rule<ExperimentProposal>("Aperture Opening", apertureOpeningActions));
		}

		/// <summary>
		/// Reflected light uses the same stop builder as fluorescence and so gets a fully open
		/// default, but in its own group instance.
		/// </summary>
		void CreateRules_ReflectedLightIllumination(RuleActionGroup<ExperimentProposal> group)
		{
			// Specialized group needed for the Fluorescence sub-group.
			var apertureOpeningActions = new RuleActionGroup<ExperimentProposal>();
			CreateRules_ReflectedLightIllumination_FluorescenceIllumination_ApertureOpening(apertureOpeningActions);

			group.Actions.Add(new Rule<ExperimentProposal>("Aperture Opening", apertureOpeningActions));
		}

		/// <summary>
		/// Fluorescence gets three named sub-rules, added in this order: stop openings, then tube
		/// lens, then mixed-channel rejection.
		/// </summary>
		void CreateRules_FluorescenceIllumination(RuleActionGroup<ExperimentProposal> group)
		{
			var apertureOpeningActions = new RuleActionGroup<ExperimentProposal>();
			var tubeLensActions = new RuleActionGroup<ExperimentProposal>();
			var mixedChannelActions = new RuleActionGroup<ExperimentProposal>();

			CreateRules_ReflectedLightIllumination_FluorescenceIllumination_ApertureOpening(apertureOpeningActions);
			CreateRules_FluorescenceIllumination_TubeLens(tubeLensActions);
			CreateRules_FluorescenceIllumination_MixedChannels(mixedChannelActions);

			group.Actions.Add(new Rule<ExperimentProposal>("Aperture Opening", apertureOpeningActions));
			group.Actions.Add(new Rule<ExperimentProposal>("Tube Lenses", tubeLensActions));
			group.Actions.Add(new Rule<ExperimentProposal>("Mixed Channels", mixedChannelActions));
		}

		/// <summary>
		/// Each stop rule fires only if the proposal contains that stop. With Threshold 0.0 and
		/// Default 0.5 on a range of 0 to 200, a stop at 0 is moved to 100, the middle.
		/// </summary>
		void CreateRules_TransmittedLightIllumination_ApertureOpening(RuleActionGroup<ExperimentProposal> group)
		{
			// It is really not a matter of interest, whether the aperture stop is currently "in the way" of the beam,
			// but rather which value the user wants it to have. From a purist point of view, you could reason that
			// all is good, as long as the aperture stop does not shade the beam, but in any case, the consequence is still
			// that when the experiment is run, the aperture stop will be opened.

			group.Actions.Add(new Rule<ExperimentProposal>
			{
				Name = "Default Aperture Stop Opening",
				Predicate = Conditions.Create(ExperimentProposalConditions.HasComponentIdCondition,
					new RuleVariable("ComponentId", ComponentIds.TLApertureStop.Id)
				),
				Consequent = Actions.Create(ExperimentProposalActions.OpenApertureBeforePathAction,
					new RuleVariable("ComponentId", ComponentIds.TLApertureStop.Id),
					new RuleVariable("Threshold", "0.0"),
					new RuleVariable("Default", "0.5")
				)
			});

			// The field stop uses the same settings as the aperture stop above.
			group.Actions.Add(new Rule<ExperimentProposal>
			{
				Name = "Default Field Stop Opening",
				Predicate = Conditions.Create(ExperimentProposalConditions.HasComponentIdCondition,
					new RuleVariable("ComponentId", ComponentIds.TLFieldStop.Id)
				),
				Consequent = Actions.Create(ExperimentProposalActions.OpenApertureBeforePathAction,
					new RuleVariable("ComponentId", ComponentIds.TLFieldStop.Id),
					new RuleVariable("Threshold", "0.0"),
					new RuleVariable("Default", "0.5")
				)
			});
		}

		/// <summary>
		/// A Default of 1.0 puts the stop at MaxPosition, fully open, if its actual position is at
		/// or below MinPosition. Any other position is kept.
		/// </summary>
		void CreateRules_ReflectedLightIllumination_FluorescenceIllumination_ApertureOpening(RuleActionGroup<ExperimentProposal> group)
		{
			group.Actions.Add(new Rule<ExperimentProposal>
			{
				Name = "Default Aperture Stop Opening",
				Predicate = Conditions.Create(ExperimentProposalConditions.HasComponentIdCondition,
					new RuleVariable("ComponentId", ComponentIds.RLApertureStop.Id)
				),
				Consequent = Actions.Create(ExperimentProposalActions.OpenApertureBeforePathAction,
					new RuleVariable("ComponentId", ComponentIds.RLApertureStop.Id),
					new RuleVariable("Threshold", "0.0"),
					new RuleVariable("Default", "1.0")
				)
			});

			// This rule applies only when the proposal contains the reflected-light field stop.
			group.Actions.Add(new Rule<ExperimentProposal>
			{
				Name = "Default Field Stop Opening",
				Predicate = Conditions.Create(ExperimentProposalConditions.HasComponentIdCondition,
					new RuleVariable("ComponentId", ComponentIds.RLFieldStop.Id)
				),
				Consequent = Actions.Create(ExperimentProposalActions.OpenApertureBeforePathAction,
					new RuleVariable("ComponentId", ComponentIds.RLFieldStop.Id),
					new RuleVariable("Threshold", "0.0"),
					new RuleVariable("Default", "1.0")
				)
			});
		}

		/// <summary>
		/// All three conditions in the conjunction must hold: the special device tag, the optovar
		/// changer, and an element with the given unique name on that changer. Only then is that
		/// element's position set before the run.
		/// </summary>
		void CreateRules_FluorescenceIllumination_TubeLens(RuleActionGroup<ExperimentProposal> group)
		{
			group.Actions.Add(new Rule<ExperimentProposal>
			{
				Name = "Extended Tube Lens for Yokogawa CSU",
				Predicate = new RuleConjunction<ExperimentProposal>
				(
					new IRuleCondition<ExperimentProposal>[]
					{
						Conditions.Create(
							ExperimentProposalConditions.HasTagCondition,
							new RuleVariable("Tag", "SpecialDevice.YokogawaCSU")
						),
						Conditions.Create(
							ExperimentProposalConditions.HasComponentIdCondition,
							new RuleVariable("ComponentId", ComponentIds.OptovarChanger.Id)
						),
						Conditions.Create(
							ExperimentProposalConditions.HasChangerElementWithNameCondition,
							new RuleVariable("ComponentId", ComponentIds.OptovarChanger.Id),
							new RuleVariable("UniqueName", "Aquila.Tubelens 1.0x ext.")
						)
					}
				),
				Consequent = Actions.Create(
					ExperimentProposalActions.SetChangerElementWithNameAction,
					new RuleVariable("ComponentId", ComponentIds.OptovarChanger.Id),
					new RuleVariable("UniqueName", "Aquila.Tubelens 1.0x ext.")
				)
			});
		}

		/// <summary>
		/// If some fluorescence channels use the TIRF laser port and others do not, the whole
		/// proposal is rejected. Proposals that use it in every channel or in none pass.
		/// </summary>
		void CreateRules_FluorescenceIllumination_MixedChannels(RuleActionGroup<ExperimentProposal> group)
		{
			group.Actions.Add(new Rule<ExperimentProposal>
			{
				Name = "Prevent mixed channels for TIRF light source",
				Predicate = Conditions.Create(
					ExperimentProposalConditions.HasMixedChannelsWithDeviceCondition,
					new RuleVariable("ComponentId", ComponentIds.TIRFLaserPort.Id)
				),
				Consequent = Actions.Create(ExperimentProposalActions.RejectAction)
			});
		}
		#endregion
	}
}
