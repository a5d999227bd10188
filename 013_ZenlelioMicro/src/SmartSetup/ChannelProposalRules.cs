/*
 * Assembles a tree of named rules over ChannelProposal objects that tags candidate channels and
 * rejects unsuitable ones. CreateRules fills one action group per illumination case through
 * private helper methods, then adds four top-level rules to Rules. The first rule has no condition
 * argument; the other three are gated by CC-HasIlluminationType. Conditions and actions are looked
 * up by string key (CC-… and CA-…) from the factories handed to the base constructor. The
 * any-illumination rules add the Fluorescence tag from reflector, filter, dichroic-mirror and
 * light-source tags, and the later groups reject channels by that tag, by confocal device tags and
 * by laser lines.
 */
#region Using Directives

using System.Collections.Generic;

using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Utilities;

#endregion Using Directives

namespace Zenlelio.Micro.SmartSetup
{
	public class ChannelProposalRules : RuleCollection<ChannelProposal>
	{
		/// <summary>
		/// Being a const, the value is copied into any assembly that reads it at compile time, so
		/// changing it needs those callers rebuilt.
		/// </summary>
		public const string PersistenceElement = "ChannelRules";

		#region Construction

		/// <summary>
		/// Each instance gets its own condition and action factories, and every Conditions.Create,
		/// CreateNegated, Actions.Create and CreateContext call below resolves its string key
		/// through them.
		/// </summary>
		public ChannelProposalRules()
			: base ( new ChannelProposalConditions(), new ChannelProposalActions() )
		{
		}

		#endregion Construction

		#region CreateRules

		/// <summary>
		/// Rules is only appended to and never cleared here, so a second call on the same instance
		/// adds all four top-level rules again, each with a freshly built subtree.
		/// </summary>
		public void CreateRules()
		{
			// Each group is filled by its helper before it is wrapped in a Rule, so the subtrees
			// are complete when they reach Rules.
			RuleActionGroup<ChannelProposal> allRuleGroup = new RuleActionGroup<ChannelProposal>();
			RuleActionGroup<ChannelProposal> transmittedRuleGroup = new RuleActionGroup<ChannelProposal>();
			RuleActionGroup<ChannelProposal> reflectedRuleGroup = new RuleActionGroup<ChannelProposal>();
			RuleActionGroup<ChannelProposal> fluorescenceRuleGroup = new RuleActionGroup<ChannelProposal>();

			//------------------------------------------------------------------
			// Force creation of all required conditions and actions.
			//------------------------------------------------------------------
			CreateRules_AnyIllumination(allRuleGroup);
			CreateRules_TransmittedLightIllumination(transmittedRuleGroup);
			CreateRules_ReflectedLightIllumination(reflectedRuleGroup);
			CreateRules_FluorescenceIllumination(fluorescenceRuleGroup);

			// The "All Channels" rule goes into Rules ahead of the three illumination-specific
			// rules. It is the only branch in this class whose actions add the Fluorescence tag,
			// which the reflected and fluorescence groups later test.
			Rules.Add ( new Rule<ChannelProposal>("All Channels", allRuleGroup) );
			// The enum value is turned into an invariant string by PropertyConverter, so the rule
			// variable holds the same text under any current culture. The next two rules repeat
			// this shape with only the enum value changed.
			Rules.Add ( new Rule<ChannelProposal> ( "Transmitted Light Channels"
				, Conditions.Create ( "CC-HasIlluminationType"
					, new RuleVariable ( "IlluminationType"
						, PropertyConverter.GetInvariantStringFromEnum ( IlluminationType.Transmitted )
						)
					)
				, transmittedRuleGroup
				)
			);
			Rules.Add ( new Rule<ChannelProposal> ( "Reflected Light Channels"
				, Conditions.Create ( "CC-HasIlluminationType"
					, new RuleVariable ( "IlluminationType"
						, PropertyConverter.GetInvariantStringFromEnum ( IlluminationType.Reflected )
						)
					)
				, reflectedRuleGroup
				)
			);
			Rules.Add ( new Rule<ChannelProposal> ( "Fluorescence Channels"
				, Conditions.Create ( "CC-HasIlluminationType"
					, new RuleVariable ( "IlluminationType"
						, PropertyConverter.GetInvariantStringFromEnum ( IlluminationType.Fluorescence )
						)
					)
				, fluorescenceRuleGroup
				)
			);
		}

		/// <summary>
		/// Wraps all tagging rules in a single rule named "Fluorescence" and places it in the "All
		/// Channels" group.
		/// </summary>
		private void CreateRules_AnyIllumination(RuleActionGroup<ChannelProposal> group)
		{
			RuleActionGroup<ChannelProposal> rulesActionGroup = new RuleActionGroup<ChannelProposal>();

			CreateRules_AnyIllumination_Fluorescence(rulesActionGroup);
			group.Actions.Add(new Rule<ChannelProposal>("Fluorescence", rulesActionGroup));
		}

		/// <summary>
		/// The "Confocal Devices" group is built by a method with an empty body, so that rule is
		/// added with no actions.
		/// </summary>
		private void CreateRules_TransmittedLightIllumination(RuleActionGroup<ChannelProposal> group)
		{
			RuleActionGroup<ChannelProposal> ruleActionGroup_ContrastMethods = new RuleActionGroup<ChannelProposal>();
			RuleActionGroup<ChannelProposal> ruleActionGroup_ConfocalDevices = new RuleActionGroup<ChannelProposal>();

			CreateRules_TransmittedLightIllumination_ContrastMethods(ruleActionGroup_ContrastMethods);
			CreateRules_TransmittedLightIllumination_ConfocalDevices(ruleActionGroup_ConfocalDevices);
			group.Actions.Add(new Rule<ChannelProposal>("Contrast Methods", ruleActionGroup_ContrastMethods));
			group.Actions.Add(new Rule<ChannelProposal>("Confocal Devices", ruleActionGroup_ConfocalDevices));
		}

		/// <summary>
		/// The reject-by-tag rule is added before the confocal-device rejections. Both groups are
		/// wrapped in rules that take no condition argument.
		/// </summary>
		private void CreateRules_ReflectedLightIllumination(RuleActionGroup<ChannelProposal> group)
		{
			RuleActionGroup<ChannelProposal> ruleActionGroup_Fluorescence = new RuleActionGroup<ChannelProposal>();
			RuleActionGroup<ChannelProposal> ruleActionGroup_ConfocalDevices = new RuleActionGroup<ChannelProposal>();

			CreateRules_ReflectedLightIllumination_Fluorescence(ruleActionGroup_Fluorescence);
			group.Actions.Add(new Rule<ChannelProposal>("No Fluorescence", ruleActionGroup_Fluorescence));
			CreateRules_ReflectedLightIllumination_ConfocalDevices(ruleActionGroup_ConfocalDevices);
			group.Actions.Add(new Rule<ChannelProposal>("Confocal Devices", ruleActionGroup_ConfocalDevices));
		}

		/// <summary>
		/// Three sub-groups are created, filled and wrapped in turn: fluorescence-tag rejection,
		/// confocal device pairing, and laser lines tested against emission filters.
		/// </summary>
		private void CreateRules_FluorescenceIllumination(RuleActionGroup<ChannelProposal> group)
		{
			RuleActionGroup<ChannelProposal> rulesActionGroup_Fluorescence = new RuleActionGroup<ChannelProposal>();
			RuleActionGroup<ChannelProposal> rulesActionGroup_ConfocalDevices = new RuleActionGroup<ChannelProposal>();
			RuleActionGroup<ChannelProposal> rulesActionGroup_LaserIllumination = new RuleActionGroup<ChannelProposal>();

			CreateRules_FluorescenceIllumination_Fluorescence(rulesActionGroup_Fluorescence);
			group.Actions.Add(new Rule<ChannelProposal>("Fluorescence", rulesActionGroup_Fluorescence));
			CreateRules_FluorescenceIllumination_ConfocalDevices(rulesActionGroup_ConfocalDevices);
			group.Actions.Add(new Rule<ChannelProposal>("Confocal Devices", rulesActionGroup_ConfocalDevices));
			CreateRules_FluorescenceIllumination_LaserIllumination(rulesActionGroup_LaserIllumination);
			group.Actions.Add(new Rule<ChannelProposal>("Laser IlluminationGroup", rulesActionGroup_LaserIllumination));
		}

		/// <summary>
		/// Three top-level rules split channels by reflector presence and the confocal tag. The
		/// first two both require SpecialDevice.Confocal to be absent; they differ in whether
		/// Reflector is present. The third requires SpecialDevice.Confocal.
		/// </summary>
		private void CreateRules_AnyIllumination_Fluorescence(RuleActionGroup<ChannelProposal> group)
		{
			List<IRuleAction<ChannelProposal>> rules = group.Actions;

			// Worked case: a channel is tagged Reflector, Reflector.Filterset and
			// ExcitationFilter.SingleBand, is not tagged SpecialDevice.Confocal, and its
			// illumination carries LightSource.WhiteLight. The outer conjunction holds and the
			// white-light branch is entered. "Single Band Filterset" fails because
			// Reflector.SingleBand is missing, while "Single Band Excitation Filter" matches and
			// adds Fluorescence. Several sibling rules can match one channel, and each one adds
			// the same tag. With a monochromatic source, Reflector.Filterset alone is enough.
			rules.Add ( new Rule<ChannelProposal> { Name="Widefield Fluorescence",
				Predicate = new RuleConjunction<ChannelProposal>( Conditions.Create ( "CC-HasTag", new RuleVariable ( "Tag", "Reflector" )),
					Conditions.CreateNegated ( "CC-HasTag", new RuleVariable ( "Tag", "SpecialDevice.Confocal" ))
				),
				Consequent = new RuleActionGroup<ChannelProposal>(
					new Rule<ChannelProposal> { Name="White Light Sources",
						Predicate = Conditions.Create ( "CC-HasIlluminationTag", new RuleVariable ( "Tag", "LightSource.WhiteLight" )),
						Consequent = new RuleActionGroup<ChannelProposal>(
							new Rule<ChannelProposal> { Name="Single Band Filterset",
								Predicate = new RuleConjunction<ChannelProposal>( Conditions.Create ( "CC-HasTag", new RuleVariable ( "Tag", "Reflector.Filterset" )),
									Conditions.Create ( "CC-HasTag", new RuleVariable ( "Tag", "Reflector.SingleBand" )) ),
								Consequent = Actions.Create ( "CA-AddTag", new RuleVariable ("Tag", "Fluorescence" ))
							},
							new Rule<ChannelProposal> { Name="Single Band Excitation Filter",
								Predicate = new RuleConjunction<ChannelProposal> ( Conditions.Create ( "CC-HasTag", new RuleVariable ( "Tag", "Reflector.Filterset" )),
									Conditions.Create ( "CC-HasTag", new RuleVariable ( "Tag", "ExcitationFilter.SingleBand" ))),
								Consequent = Actions.Create ( "CA-AddTag", new RuleVariable ("Tag", "Fluorescence" ))
							},
							new Rule<ChannelProposal> { Name="Single Band Emission Filter",
								Predicate = new RuleConjunction<ChannelProposal> ( Conditions.Create ( "CC-HasTag", new RuleVariable ( "Tag", "Reflector.Filterset" )),
									Conditions.Create ( "CC-HasTag", new RuleVariable ( "Tag", "EmissionFilter.SingleBand" ))),
								Consequent = Actions.Create ( "CA-AddTag", new RuleVariable ("Tag", "Fluorescence" ))
							},
							new Rule<ChannelProposal> { Name="Dichroic Beam Splitter",
								Predicate = new RuleConjunction<ChannelProposal> ( Conditions.Create ( "CC-HasTag", new RuleVariable ( "Tag", "Reflector.Filterset" )),
									Conditions.Create ( "CC-HasTag", new RuleVariable ( "Tag", "DichroicMirror" ))),
								Consequent = Actions.Create ( "CA-AddTag", new RuleVariable ("Tag", "Fluorescence" ))
							})
					},
					new Rule<ChannelProposal> { Name="Monochromatic Light Sources",
						Predicate = Conditions.Create ( "CC-HasIlluminationTag", new RuleVariable ( "Tag", "LightSource.Monochromatic" )),
						Consequent = new RuleActionGroup<ChannelProposal>(
							new Rule<ChannelProposal> { Name="Reflector Filterset",
								Predicate = Conditions.Create ( "CC-HasTag", new RuleVariable ( "Tag", "Reflector.Filterset" )),
								Consequent = Actions.Create ( "CA-AddTag", new RuleVariable ("Tag", "Fluorescence" ))
							})
					})
				}
			);

			// With no Reflector tag, each leaf requires three filter tags at once. Under white
			// light, either the excitation or the emission side must be single band, and a
			// DichroicMirror must be present. Under a monochromatic source, any excitation filter,
			// dichroic mirror and emission filter will do. This predicate passes an explicit array
			// to RuleConjunction, where the others pass the conditions as separate arguments.
			rules.Add ( new Rule<ChannelProposal> { Name="Fluorescence Without Reflector (Pollux)",
				Predicate = new RuleConjunction<ChannelProposal> (new [] { 
					Conditions.CreateNegated ( "CC-HasTag", new RuleVariable ( "Tag", "Reflector" )),
					Conditions.CreateNegated ( "CC-HasTag", new RuleVariable ( "Tag", "SpecialDevice.Confocal" )) }),

				Consequent = new RuleActionGroup<ChannelProposal> (
					new Rule<ChannelProposal> { Name="White Light Sources",
						Predicate = Conditions.Create ( "CC-HasIlluminationTag", new RuleVariable ( "Tag", "LightSource.WhiteLight" )),
						Consequent = new RuleActionGroup<ChannelProposal>(
							new Rule<ChannelProposal> { Name="Single Band Excitation Filter",
								Predicate = new RuleConjunction<ChannelProposal>(
									Conditions.Create ( "CC-HasTag", new RuleVariable ( "Tag", "ExcitationFilter.SingleBand" )),
									Conditions.Create ( "CC-HasTag", new RuleVariable ( "Tag", "DichroicMirror" )),
									Conditions.Create ( "CC-HasTag", new RuleVariable ( "Tag", "EmissionFilter.Filter" ))
									),
								Consequent = Actions.Create ( "CA-AddTag", new RuleVariable ("Tag", "Fluorescence" )) },

							new Rule<ChannelProposal> { Name="Single Band Emission Filter",
								Predicate = new RuleConjunction<ChannelProposal>(
									Conditions.Create ( "CC-HasTag", new RuleVariable ( "Tag", "ExcitationFilter.Filter" )),
									Conditions.Create ( "CC-HasTag", new RuleVariable ( "Tag", "DichroicMirror" )),
									Conditions.Create ( "CC-HasTag", new RuleVariable ( "Tag", "EmissionFilter.SingleBand" ))
									),
								Consequent = Actions.Create ( "CA-AddTag", new RuleVariable ("Tag", "Fluorescence" )) })
					},

					new Rule<ChannelProposal> { Name="Monochromatic Light Sources",
						Predicate = Conditions.Create ( "CC-HasIlluminationTag", new RuleVariable ( "Tag", "LightSource.Monochromatic" )),
						Consequent = new RuleActionGroup<ChannelProposal>(
							new Rule<ChannelProposal> { Name="Reflector Filterset",
								Predicate = new RuleConjunction<ChannelProposal> ( 
									Conditions.Create ( "CC-HasTag", new RuleVariable ( "Tag", "ExcitationFilter.Filter" )),
									Conditions.Create ( "CC-HasTag", new RuleVariable ( "Tag", "DichroicMirror" )),
									Conditions.Create ( "CC-HasTag", new RuleVariable ( "Tag", "EmissionFilter.Filter" ))
								),
								Consequent = Actions.Create ( "CA-AddTag", new RuleVariable ("Tag", "Fluorescence" ))
							})
					})
				}
			);

			// Here each device rule's Consequent is a single nested Rule rather than a
			// RuleActionGroup. For the first device tag, Fluorescence requires both
			// Reflector.Empty and EmissionFilter.Filter; for the second, Reflector.Empty alone
			// suffices. A channel with SpecialDevice.Confocal and neither device tag gets no tag
			// from this branch.
			rules.Add ( new Rule<ChannelProposal> { Name="Confocal Fluorescence",
				Predicate = Conditions.Create ( "CC-HasTag", new RuleVariable ( "Tag", "SpecialDevice.Confocal" )),
				Consequent = new RuleActionGroup<ChannelProposal> (
					new Rule<ChannelProposal> { Name="Yokogawa CSU",
						Predicate = Conditions.Create ( "CC-HasTag", new RuleVariable ( "Tag", "SpecialDevice.YokogawaCSU" )),
						Consequent = new Rule<ChannelProposal> { Name="Reflector Empty, Emission Filter present",
							Predicate = new RuleConjunction<ChannelProposal>( Conditions.Create ( "CC-HasTag", new RuleVariable ( "Tag", "Reflector.Empty" )),
								Conditions.Create ( "CC-HasTag", new RuleVariable ( "Tag", "EmissionFilter.Filter" ))
								),
							Consequent = Actions.Create ( "CA-AddTag", new RuleVariable ("Tag", "Fluorescence" ))
						}
					},
					new Rule<ChannelProposal> { Name="VivaTome",
						Predicate = Conditions.Create ( "CC-HasTag", new RuleVariable ( "Tag", "SpecialDevice.VivaTome" )),
						Consequent = new Rule<ChannelProposal> { Name="Reflector Empty",
							Predicate = Conditions.Create ( "CC-HasTag", new RuleVariable ( "Tag", "Reflector.Empty" )),
							Consequent = Actions.Create ( "CA-AddTag", new RuleVariable ("Tag", "Fluorescence" ))
						}
					})
				}
			);
		}

		private void CreateRules_TransmittedLightIllumination_ConfocalDevices(RuleActionGroup<ChannelProposal> group)
		{
		}

		/// <summary>
		/// Both rules use the same stand-characteristic predicate and the same CA-CheckRACSupport
		/// action through CreateContext. They differ only in UseRingAperture, which is false for
		/// the first and true for the second, as an invariant boolean string.
		/// </summary>
		private void CreateRules_TransmittedLightIllumination_ContrastMethods(RuleActionGroup<ChannelProposal> group)
		{
			group.Actions.Add ( new Rule<ChannelProposal> { Name="Brightfield (Pollux)",
				Predicate = Conditions.Create ( "CC-HasStandCharacteristic",
					new RuleVariable ( "StandCharacteristic", StandCharacteristic.Pollux )
					),
				Consequent = Actions.CreateContext ( "CA-CheckRACSupport",
					new RuleVariable ( "UseRingAperture", PropertyConverter.GetInvariantStringFromBoolean ( false ))
					)
				}
			);
			group.Actions.Add ( new Rule<ChannelProposal> { Name="RAC (Pollux)",
				Predicate = Conditions.Create ( "CC-HasStandCharacteristic",
					new RuleVariable ( "StandCharacteristic", StandCharacteristic.Pollux )
					),
				Consequent = Actions.CreateContext ( "CA-CheckRACSupport",
					new RuleVariable ( "UseRingAperture", PropertyConverter.GetInvariantStringFromBoolean ( true ))
					)
				}
			);
		}

		/// <summary>
		/// Under reflected light, any channel carrying the Fluorescence tag is rejected. That tag
		/// comes only from the any-illumination rules in this class.
		/// </summary>
		private void CreateRules_ReflectedLightIllumination_Fluorescence(RuleActionGroup<ChannelProposal> group)
		{
			group.Actions.Add ( new Rule<ChannelProposal> { Name="Reject Fluorescence Channels",
				Predicate = Conditions.Create ( "CC-HasTag", new RuleVariable ( "Tag", "Fluorescence" )),
				Consequent = Actions.Create ( "CA-Reject" )
				}
			);
		}

		/// <summary>
		/// These rules test the illumination's tags, not the channel's own tags. A reflected-light
		/// channel whose illumination carries either confocal device tag is rejected.
		/// </summary>
		private void CreateRules_ReflectedLightIllumination_ConfocalDevices(RuleActionGroup<ChannelProposal> group)
		{
			group.Actions.Add ( new Rule<ChannelProposal> { Name="Reject Yokogawa CSU Confocal Illumination",
				Predicate = Conditions.Create ( "CC-HasIlluminationTag", new RuleVariable ( "Tag", "SpecialDevice.YokogawaCSU" )),
				Consequent = Actions.Create ( "CA-Reject" )
				}
			);
			group.Actions.Add ( new Rule<ChannelProposal> { Name="Reject VivaTome Confocal Illumination",
				Predicate = Conditions.Create ( "CC-HasIlluminationTag", new RuleVariable ( "Tag", "SpecialDevice.VivaTome" )),
				Consequent = Actions.Create ( "CA-Reject" )
				}
			);
		}

		/// <summary>
		/// This is the mirror of the reflected-light rule: under fluorescence illumination, a
		/// channel is rejected unless it has the Fluorescence tag. For example, a white-light
		/// channel tagged only Reflector and Reflector.Filterset matches no tagging leaf, so it is
		/// rejected here.
		/// </summary>
		private void CreateRules_FluorescenceIllumination_Fluorescence(RuleActionGroup<ChannelProposal> group)
		{
			group.Actions.Add ( new Rule<ChannelProposal> { Name="Reject Non-Fluorescence Channels",
				Predicate = Conditions.CreateNegated ( "CC-HasTag", new RuleVariable ( "Tag", "Fluorescence" )),
				Consequent = Actions.Create ( "CA-Reject" )
				}
			);
		}

		/// <summary>
		/// The four rules require illumination and acquisition to agree on each confocal device
		/// tag. A channel is rejected when exactly one side carries the tag, and it passes when
		/// both sides or neither side carry it. For example, illumination tagged and acquisition
		/// untagged triggers the first rule, while both tagged triggers none of the four.
		/// </summary>
		private void CreateRules_FluorescenceIllumination_ConfocalDevices(RuleActionGroup<ChannelProposal> group)
		{
			// The first conjunct checks the illumination tags and the negated second conjunct
			// checks the acquisition tags. The next rule swaps these two sides.
			group.Actions.Add ( new Rule<ChannelProposal> { Name="Reject Yokogawa CSU Confocal Illumination Without Acquisition",
				Predicate = new RuleConjunction<ChannelProposal> 
					(
						Conditions.Create ( "CC-HasIlluminationTag", new RuleVariable ( "Tag", "SpecialDevice.YokogawaCSU" )),
						Conditions.CreateNegated ( "CC-HasAcquisitionTag", new RuleVariable ( "Tag", "SpecialDevice.YokogawaCSU" ))
					),
				Consequent = Actions.Create ( "CA-Reject" )
				}
			);
			group.Actions.Add ( new Rule<ChannelProposal> { Name="Reject Yokogawa CSU Confocal Acquisition Without Illumination",
				Predicate = new RuleConjunction<ChannelProposal> 
					(
						Conditions.Create ( "CC-HasAcquisitionTag", new RuleVariable ( "Tag", "SpecialDevice.YokogawaCSU" )),
						Conditions.CreateNegated ( "CC-HasIlluminationTag", new RuleVariable ( "Tag", "SpecialDevice.YokogawaCSU" ))
					),
				Consequent = Actions.Create ( "CA-Reject" )
				}
			);
			group.Actions.Add ( new Rule<ChannelProposal> { Name="Reject VivaTome Confocal Illumination Without Acquisition",
				Predicate = new RuleConjunction<ChannelProposal>
					(
						Conditions.Create ( "CC-HasIlluminationTag", new RuleVariable ( "Tag", "SpecialDevice.VivaTome" )),
						Conditions.CreateNegated ( "CC-HasAcquisitionTag", new RuleVariable ( "Tag", "SpecialDevice.VivaTome" ))
					),
				Consequent = Actions.Create ( "CA-Reject" )
				}
			);
			group.Actions.Add ( new Rule<ChannelProposal> { Name="Reject VivaTome Confocal Acquisition Without Illumination",
				Predicate = new RuleConjunction<ChannelProposal>
					(
						Conditions.Create ( "CC-HasAcquisitionTag", new RuleVariable ( "Tag", "SpecialDevice.VivaTome" )),
						Conditions.CreateNegated ( "CC-HasIlluminationTag", new RuleVariable ( "Tag", "SpecialDevice.VivaTome" ))
					),
				Consequent = Actions.Create ( "CA-Reject" )
				}
			);
		}

		/// <summary>
		/// Both rules require the illumination to carry the confocal device tag and the acquisition
		/// to carry EmissionFilter.Filter before CC-LaserLinePassesEmissionFilter is tested. They
		/// differ only in the FilterChangerId string, so each emission filter changer is checked
		/// separately and a match on either one rejects the channel.
		/// </summary>
		private void CreateRules_FluorescenceIllumination_LaserIllumination(RuleActionGroup<ChannelProposal> group)
		{
			group.Actions.Add ( new Rule<ChannelProposal> { Name="Reject Laser Lines Passing The Yokogawa CSU Left Emission Filter",
				Predicate = new RuleConjunction<ChannelProposal>
					(
						Conditions.Create ( "CC-HasIlluminationTag", new RuleVariable ( "Tag", "SpecialDevice.YokogawaCSU" )),
						Conditions.Create ( "CC-HasAcquisitionTag", new RuleVariable ( "Tag", "EmissionFilter.Filter" )),
						Conditions.Create ( "CC-LaserLinePassesEmissionFilter", new RuleVariable ( "FilterChangerId", "MTBCSULeftEmissionFilterChanger")
					)),
				Consequent = Actions.Create ( "CA-Reject" )
				}
			);
			// This rule is the same as the previous one except that it names the top emission
			// filter changer instead of the left.
			group.Actions.Add ( new Rule<ChannelProposal> { Name="Reject Laser Lines Passing The Yokogawa CSU Top Emission Filter",
				Predicate = new RuleConjunction<ChannelProposal>
					(
						Conditions.Create ( "CC-HasIlluminationTag", new RuleVariable ( "Tag", "SpecialDevice.YokogawaCSU" )),
						Conditions.Create ( "CC-HasAcquisitionTag", new RuleVariable ( "Tag", "EmissionFilter.Filter" )),
						Conditions.Create ( "CC-LaserLinePassesEmissionFilter", new RuleVariable ( "FilterChangerId", "MTBCSUTopEmissionFilterChanger")
					)),
				Consequent = Actions.Create ( "CA-Reject" )
				}
			);
		}

		#endregion CreateRules
	}
}
