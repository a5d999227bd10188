#pragma warning disable 1591

using System;

namespace Zenlelio.Micro.SmartSetup
{
	public partial class GeneralProposalRules : RuleCollection<GeneralProposal>
	{
		/// <summary>
		/// Builds all fifteen rules and adds each to group.Actions, one after another, and returns
		/// nothing. The group parameter is dereferenced only at each Add, so a null group throws on
		/// the first Add, after the LED rule has been fully built. Calling this twice on the same
		/// group adds every rule twice, because nothing here checks for duplicates by name or by
		/// component.
		/// </summary>
		private void CreateRules_ReflectedLightPath_FastLightSources ( RuleActionGroup<GeneralProposal> group )
		{
			// The same local variable is reused for every top-level rule. Each block must start
			// with a new instance so that its Name, Predicate and Consequent assignments never
			// touch a rule already handed to group.Actions.
			var rule = new Rule<GeneralProposal> ();
			rule.Name = "Colibri LEDs";
			// The outer guard checks for the LED component id alone. The three nested rules below
			// add their own guards (or none) on top of it, so a nested shutter rule needs both
			// this id and its shutter id.
			rule.Predicate = Conditions.Create ( "GC-HasComponentId", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.Colibri.Id ) );
			// The array form of RuleActionGroup is used here because there are three nested rules.
			// Blocks with one nested rule assign that Rule directly as Consequent instead.
			rule.Consequent = new RuleActionGroup<GeneralProposal> ( new IRuleAction<GeneralProposal> []
			{
				new Rule<GeneralProposal>
				{ 
					// This nested rule sets no Predicate, unlike its two shutter siblings. Its
					// consequent lists eight actions: four LED ids (LED1 to LED4), each with a
					// Before and an After action. Adding a fifth LED means adding both of its
					// actions, keeping the same pairing.
					Name = "Specimen Protection With LED Intensity", 
					Consequent = new RuleActionGroup<GeneralProposal> 
					( 
						Actions.Create ( "GA-TurnOffLEDBeforeExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.LED1.Id ) ),
						Actions.Create ( "GA-TurnOffLEDAfterExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.LED1.Id ) ),
						Actions.Create ( "GA-TurnOffLEDBeforeExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.LED2.Id ) ),
						Actions.Create ( "GA-TurnOffLEDAfterExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.LED2.Id ) ),
						Actions.Create ( "GA-TurnOffLEDBeforeExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.LED3.Id ) ),
						Actions.Create ( "GA-TurnOffLEDAfterExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.LED3.Id ) ),
						Actions.Create ( "GA-TurnOffLEDBeforeExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.LED4.Id ) ),
						Actions.Create ( "GA-TurnOffLEDAfterExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.LED4.Id ) )
					) 
				},
				new Rule<GeneralProposal> 
				{ 
					Name = "No Specimen Protection With External Shutter", 
					Predicate = Conditions.Create ( "GC-HasComponentId", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.RLExternalShutter.Id ) ),
					Consequent = new RuleActionGroup<GeneralProposal> 
					( 
						Actions.Create ( "GA-OpenShutterBeforeExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.RLExternalShutter.Id ) ),
						Actions.Create ( "GA-OpenShutterAfterExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.RLExternalShutter.Id ) )
					) 
				},
				new Rule<GeneralProposal> 
				{ 
					Name = "No Specimen Protection With Shutter", 
					Predicate = Conditions.Create ( "GC-HasComponentId", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.RLShutter.Id ) ),
					Consequent = new RuleActionGroup<GeneralProposal> 
					( 
						Actions.Create ( "GA-OpenShutterBeforeExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.RLShutter.Id ) ),
						Actions.Create ( "GA-OpenShutterAfterExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.RLShutter.Id ) )
					) 
				},
			} );
			// The LED rule is complete once it is added here. The next assignment replaces only
			// the local reference, so the stored rule keeps its values.
			group.Actions.Add ( rule );
			// The AOTF1 rules start here and come in four blocks. This first one depends only on
			// the component id, and the next three also depend on the mount point.
			rule = new Rule<GeneralProposal> ();
			rule.Name = "AOTF1 Laser Lines";
			// This guard has no mount-point condition. It therefore covers AOTF1 on every mount,
			// including the FRAPSlider, TIRFSlider and YokogawaCSU cases handled separately below.
			rule.Predicate = Conditions.Create ( "GC-HasComponentId", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.AOTF1.Id ) );
			// Two nested rules: one for laser-line actions and one for blanking actions. Neither
			// sets a Predicate.
			rule.Consequent = new RuleActionGroup<GeneralProposal> ( new IRuleAction<GeneralProposal> []
			{
				new Rule<GeneralProposal>
				{ 
					// Six laser lines are each given a Before and an After action, so the group
					// holds 12 actions. The ids go from AOTF1LaserLine1 to AOTF1LaserLine6 and
					// match the AOTF1 guard above.
					Name = "Specimen Protection With Laser Line Intensity", 
					Consequent = new RuleActionGroup<GeneralProposal>
					(
						Actions.Create ( "GA-TurnOffLaserLineBeforeExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.AOTF1LaserLine1.Id ) ),
						Actions.Create ( "GA-TurnOffLaserLineAfterExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.AOTF1LaserLine1.Id ) ),
						Actions.Create ( "GA-TurnOffLaserLineBeforeExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.AOTF1LaserLine2.Id ) ),
						Actions.Create ( "GA-TurnOffLaserLineAfterExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.AOTF1LaserLine2.Id ) ),
						Actions.Create ( "GA-TurnOffLaserLineBeforeExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.AOTF1LaserLine3.Id ) ),
						Actions.Create ( "GA-TurnOffLaserLineAfterExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.AOTF1LaserLine3.Id ) ),
						Actions.Create ( "GA-TurnOffLaserLineBeforeExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.AOTF1LaserLine4.Id ) ),
						Actions.Create ( "GA-TurnOffLaserLineAfterExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.AOTF1LaserLine4.Id ) ),
						Actions.Create ( "GA-TurnOffLaserLineBeforeExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.AOTF1LaserLine5.Id ) ),
						Actions.Create ( "GA-TurnOffLaserLineAfterExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.AOTF1LaserLine5.Id ) ),
						Actions.Create ( "GA-TurnOffLaserLineBeforeExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.AOTF1LaserLine6.Id ) ),
						Actions.Create ( "GA-TurnOffLaserLineAfterExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.AOTF1LaserLine6.Id ) )
					)
				},
				new Rule<GeneralProposal>
				{ 
					Name = "Specimen Protection With AOTF Blanking", 
					Consequent = new RuleActionGroup<GeneralProposal>
					(
						Actions.Create ( "GA-AOTFBlankingBeforeExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.MDSController.Id ) ),
						Actions.Create ( "GA-AOTFBlankingAfterExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.MDSController.Id ) )
					)
				},
			} );
			// Once added, this AOTF1 rule stays in the group alongside the mount-specific AOTF1
			// rules added next, so both kinds can apply to the same AOTF1 component.
			group.Actions.Add ( rule );
			// The three mount-point blocks that follow differ only in the MountPoint string and in
			// which shutters they name.
			rule = new Rule<GeneralProposal> ();
			rule.Name = "AOTF1 (On FRAP Slider)";
			// The predicate is a RuleConjunction of two conditions: the AOTF1 component id, and
			// GC-AOTF1MountPoint with the MountPoint variable set to the plain string FRAPSlider.
			// The compiler cannot check that string, so it must be spelled exactly as the
			// mount-point condition expects it.
			rule.Predicate = new RuleConjunction<GeneralProposal>
			(
				Conditions.Create ( "GC-HasComponentId", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.AOTF1.Id ) ),
				Conditions.Create ( "GC-AOTF1MountPoint", new RuleVariable ( "MountPoint", "FRAPSlider" ) ) );
			// Both the RL external shutter and the RL shutter get their own nested rule. Each
			// nested rule is guarded by its own component id, so neither shutter, one of them, or
			// both can match.
			rule.Consequent = new RuleActionGroup<GeneralProposal> ( new IRuleAction<GeneralProposal> []
			{
				new Rule<GeneralProposal> 
				{ 
					// The Before and After actions both open the same shutter id. The rule name
					// describes these as the case with no specimen protection.
					Name = "No Specimen Protection With External Shutter", 
					Predicate = Conditions.Create ( "GC-HasComponentId", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.RLExternalShutter.Id ) ),
					Consequent = new RuleActionGroup<GeneralProposal>
					( 
						Actions.Create ( "GA-OpenShutterBeforeExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.RLExternalShutter.Id ) ),
						Actions.Create ( "GA-OpenShutterAfterExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.RLExternalShutter.Id ) )
					)
				},
				new Rule<GeneralProposal> 
				{ 
					Name = "No Specimen Protection With Shutter", 
					Predicate = Conditions.Create ( "GC-HasComponentId", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.RLShutter.Id ) ),
					Consequent = new RuleActionGroup<GeneralProposal>
					(
						Actions.Create ( "GA-OpenShutterBeforeExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.RLShutter.Id ) ),
						Actions.Create ( "GA-OpenShutterAfterExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.RLShutter.Id ) )
					)
				},
			} );
			// The FRAPSlider mount rule is added here, after the general AOTF1 rule, which keeps
			// the group order general-then-specific.
			group.Actions.Add ( rule );
			rule = new Rule<GeneralProposal> ();
			rule.Name = "AOTF1 (On TIRF Slider)";
			// The same conjunction shape as the FRAPSlider block, with the string TIRFSlider. Its
			// nested rules match the FRAPSlider block exactly: RL external shutter first, then RL
			// shutter.
			rule.Predicate = new RuleConjunction<GeneralProposal>
			(
				Conditions.Create ( "GC-HasComponentId", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.AOTF1.Id ) ),
				Conditions.Create ( "GC-AOTF1MountPoint", new RuleVariable ( "MountPoint", "TIRFSlider" ) ) );
			// Both nested shutter rules are repeated in full rather than shared, so a change to
			// one shutter proposal has to be copied into every block that repeats it.
			rule.Consequent = new RuleActionGroup<GeneralProposal> ( new IRuleAction<GeneralProposal> []
			{
				new Rule<GeneralProposal> 
				{ 
					Name = "No Specimen Protection With External Shutter", 
					Predicate = Conditions.Create ( "GC-HasComponentId", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.RLExternalShutter.Id ) ),
					Consequent = new RuleActionGroup<GeneralProposal>
					( 
						Actions.Create ( "GA-OpenShutterBeforeExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.RLExternalShutter.Id ) ),
						Actions.Create ( "GA-OpenShutterAfterExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.RLExternalShutter.Id ) )
					)
				},
				new Rule<GeneralProposal> 
				{ 
					Name = "No Specimen Protection With Shutter", 
					Predicate = Conditions.Create ( "GC-HasComponentId", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.RLShutter.Id ) ),
					Consequent = new RuleActionGroup<GeneralProposal>
					(
						Actions.Create ( "GA-OpenShutterBeforeExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.RLShutter.Id ) ),
						Actions.Create ( "GA-OpenShutterAfterExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.RLShutter.Id ) )
					)
				},
			} );
			// The TIRFSlider mount rule is now in the group.
			group.Actions.Add ( rule );
			rule = new Rule<GeneralProposal> ();
			rule.Name = "AOTF1 (On Yokogawa CSU)";
			// The YokogawaCSU mount uses the same GC-AOTF1MountPoint condition. It differs from
			// the slider cases only in which shutters it proposes.
			rule.Predicate = new RuleConjunction<GeneralProposal>
			(
				Conditions.Create ( "GC-HasComponentId", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.AOTF1.Id ) ),
				Conditions.Create ( "GC-AOTF1MountPoint", new RuleVariable ( "MountPoint", "YokogawaCSU" ) ) );
			// Here Consequent is a single Rule, not a group. This mount names only the CSUShutter
			// id, and neither RL shutter appears in this block.
			rule.Consequent = new Rule<GeneralProposal> 
			{  
				Name = "No Specimen Protection With Yokogawa CSU Shutter", 
				Predicate = Conditions.Create ( "GC-HasComponentId", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.CSUShutter.Id ) ),
				Consequent = new RuleActionGroup<GeneralProposal>
				(
					Actions.Create ( "GA-OpenShutterBeforeExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.CSUShutter.Id ) ),
					Actions.Create ( "GA-OpenShutterAfterExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.CSUShutter.Id ) )
				)
			};
			// This completes the four AOTF1 blocks. The AOTF2 blocks that follow copy them one for
			// one, swapping AOTF1 ids for AOTF2 ids.
			group.Actions.Add ( rule );
			rule = new Rule<GeneralProposal> ();
			rule.Name = "AOTF2 Laser Lines";
			// The guard is the AOTF2 id alone, so, as with AOTF1, it applies on every AOTF2 mount
			// point.
			rule.Predicate = Conditions.Create ( "GC-HasComponentId", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.AOTF2.Id ) );
			// Two nested rules without predicates, mirroring the AOTF1 block: laser-line intensity
			// actions and blanking actions.
			rule.Consequent = new RuleActionGroup<GeneralProposal> ( new IRuleAction<GeneralProposal> []
			{
				new Rule<GeneralProposal>
				{ 
					// There are 12 actions over AOTF2LaserLine1 to AOTF2LaserLine6, each line with
					// a Before and an After action. Apart from the ids, this list is
					// character-for-character the same as the AOTF1 list.
					Name = "Specimen Protection With Laser Line Intensity", Consequent = new RuleActionGroup<GeneralProposal>
					(
						Actions.Create ( "GA-TurnOffLaserLineBeforeExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.AOTF2LaserLine1.Id ) ),
						Actions.Create ( "GA-TurnOffLaserLineAfterExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.AOTF2LaserLine1.Id ) ),
						Actions.Create ( "GA-TurnOffLaserLineBeforeExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.AOTF2LaserLine2.Id ) ),
						Actions.Create ( "GA-TurnOffLaserLineAfterExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.AOTF2LaserLine2.Id ) ),
						Actions.Create ( "GA-TurnOffLaserLineBeforeExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.AOTF2LaserLine3.Id ) ),
						Actions.Create ( "GA-TurnOffLaserLineAfterExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.AOTF2LaserLine3.Id ) ),
						Actions.Create ( "GA-TurnOffLaserLineBeforeExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.AOTF2LaserLine4.Id ) ),
						Actions.Create ( "GA-TurnOffLaserLineAfterExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.AOTF2LaserLine4.Id ) ),
						Actions.Create ( "GA-TurnOffLaserLineBeforeExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.AOTF2LaserLine5.Id ) ),
						Actions.Create ( "GA-TurnOffLaserLineAfterExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.AOTF2LaserLine5.Id ) ),
						Actions.Create ( "GA-TurnOffLaserLineBeforeExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.AOTF2LaserLine6.Id ) ),
						Actions.Create ( "GA-TurnOffLaserLineAfterExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.AOTF2LaserLine6.Id ) )
					)
				},
				new Rule<GeneralProposal>
				{ 
					Name = "Specimen Protection With AOTF Blanking", 
					Consequent = new RuleActionGroup<GeneralProposal> 
					(
						Actions.Create ( "GA-AOTFBlankingBeforeExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.MDSController.Id ) ),
						Actions.Create ( "GA-AOTFBlankingAfterExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.MDSController.Id ) )
					)
				},
			} );
			// The general AOTF2 rule is added before its three mount-point variants, in the same
			// order used for AOTF1.
			group.Actions.Add ( rule );
			rule = new Rule<GeneralProposal> ();
			rule.Name = "AOTF2 (On FRAP Slider)";
			// The conjunction uses the GC-AOTF2MountPoint condition, not GC-AOTF1MountPoint. Only
			// the condition name and the component id differ from the AOTF1 FRAPSlider block.
			rule.Predicate = new RuleConjunction<GeneralProposal>
			(
				Conditions.Create ( "GC-HasComponentId", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.AOTF2.Id ) ),
				Conditions.Create ( "GC-AOTF2MountPoint", new RuleVariable ( "MountPoint", "FRAPSlider" ) ) );
			// The RL external shutter and RL shutter nested rules are the same as in every slider
			// block.
			rule.Consequent = new RuleActionGroup<GeneralProposal> ( new IRuleAction<GeneralProposal> []
			{
				new Rule<GeneralProposal> 
				{ 
					// Name and Predicate share one line here. The content is the same as in the
					// other external-shutter nested rules.
					Name = "No Specimen Protection With External Shutter", Predicate = Conditions.Create ( "GC-HasComponentId", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.RLExternalShutter.Id ) ),
					Consequent = new RuleActionGroup<GeneralProposal>
					( 
						Actions.Create ( "GA-OpenShutterBeforeExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.RLExternalShutter.Id ) ),
						Actions.Create ( "GA-OpenShutterAfterExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.RLExternalShutter.Id ) )
					)
				},
				new Rule<GeneralProposal> 
				{ 
					Name = "No Specimen Protection With Shutter", 
					Predicate = Conditions.Create ( "GC-HasComponentId", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.RLShutter.Id ) ),
					Consequent = new RuleActionGroup<GeneralProposal>
					(
						Actions.Create ( "GA-OpenShutterBeforeExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.RLShutter.Id ) ),
						Actions.Create ( "GA-OpenShutterAfterExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.RLShutter.Id ) )
					)
				},
			} );
			// The AOTF2 FRAPSlider rule is added.
			group.Actions.Add ( rule );
			rule = new Rule<GeneralProposal> ();
			rule.Name = "AOTF2 (On TIRF Slider)";
			// The TIRFSlider variant for AOTF2, checked through GC-AOTF2MountPoint.
			rule.Predicate = new RuleConjunction<GeneralProposal>
			(
				Conditions.Create ( "GC-HasComponentId", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.AOTF2.Id ) ),
				Conditions.Create ( "GC-AOTF2MountPoint", new RuleVariable ( "MountPoint", "TIRFSlider" ) ) );
			// The same pair of nested shutter rules, each guarded by its own shutter id.
			rule.Consequent = new RuleActionGroup<GeneralProposal> ( new IRuleAction<GeneralProposal> []
			{
				new Rule<GeneralProposal>
				{ 
					// The actions open the RL external shutter before and after, with one shared
					// component id.
					Name = "No Specimen Protection With External Shutter", 
					Predicate = Conditions.Create ( "GC-HasComponentId", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.RLExternalShutter.Id ) ),
					Consequent = new RuleActionGroup<GeneralProposal>
					( 
						Actions.Create ( "GA-OpenShutterBeforeExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.RLExternalShutter.Id ) ),
						Actions.Create ( "GA-OpenShutterAfterExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.RLExternalShutter.Id ) )
					)
				},
				new Rule<GeneralProposal> 
				{ 
					Name = "No Specimen Protection With Shutter", 
					Predicate = Conditions.Create ( "GC-HasComponentId", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.RLShutter.Id ) ),
					Consequent = new RuleActionGroup<GeneralProposal>
					(
						Actions.Create ( "GA-OpenShutterBeforeExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.RLShutter.Id ) ),
						Actions.Create ( "GA-OpenShutterAfterExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.RLShutter.Id ) )
					)
				},
			} );
			// The AOTF2 TIRFSlider rule is added.
			group.Actions.Add ( rule );
			rule = new Rule<GeneralProposal> ();
			rule.Name = "AOTF2 (On Yokogawa CSU)";
			// The YokogawaCSU variant for AOTF2, with the same mount string as the AOTF1 CSU
			// block.
			rule.Predicate = new RuleConjunction<GeneralProposal>
			(
				Conditions.Create ( "GC-HasComponentId", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.AOTF2.Id ) ),
				Conditions.Create ( "GC-AOTF2MountPoint", new RuleVariable ( "MountPoint", "YokogawaCSU" ) ) );
			// A single nested rule is the consequent, guarded by the CSUShutter id and opening
			// that shutter before and after.
			rule.Consequent = new Rule<GeneralProposal> 
			{  
				Name = "No Specimen Protection With Yokogawa CSU Shutter", 
				Predicate = Conditions.Create ( "GC-HasComponentId", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.CSUShutter.Id ) ),
				Consequent = new RuleActionGroup<GeneralProposal>
				(
					Actions.Create ( "GA-OpenShutterBeforeExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.CSUShutter.Id ) ),
					Actions.Create ( "GA-OpenShutterAfterExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.CSUShutter.Id ) )
				)
			};
			// This finishes the AOTF2 blocks. The remaining six rules are keyed on the CSU, FRAP
			// and TIRF laser port ids rather than on an AOTF id.
			group.Actions.Add ( rule );
			rule = new Rule<GeneralProposal> ();
			rule.Name = "CSU Laser Lines";
			// The guard is the CSULaserPort id. That same id is checked again by the CSU Laser
			// Port rule at the end, so both rules match the same setup.
			rule.Predicate = Conditions.Create ( "GC-HasComponentId", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.CSULaserPort.Id ) );
			// The single nested rule has no predicate and carries only laser-line actions. Unlike
			// the AOTF blocks, there is no blanking rule here.
			rule.Consequent = new Rule<GeneralProposal> 
			{ 
				Name = "Specimen Protection With Laser Line Intensity", 
				Consequent = new RuleActionGroup<GeneralProposal>
				(
					Actions.Create ( "GA-TurnOffLaserLineBeforeExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.CSULaserLine1.Id ) ),
					Actions.Create ( "GA-TurnOffLaserLineAfterExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.CSULaserLine1.Id ) ),
					Actions.Create ( "GA-TurnOffLaserLineBeforeExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.CSULaserLine2.Id ) ),
					Actions.Create ( "GA-TurnOffLaserLineAfterExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.CSULaserLine2.Id ) ),
					Actions.Create ( "GA-TurnOffLaserLineBeforeExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.CSULaserLine3.Id ) ),
					Actions.Create ( "GA-TurnOffLaserLineAfterExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.CSULaserLine3.Id ) ),
					Actions.Create ( "GA-TurnOffLaserLineBeforeExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.CSULaserLine4.Id ) ),
					Actions.Create ( "GA-TurnOffLaserLineAfterExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.CSULaserLine4.Id ) ),
					Actions.Create ( "GA-TurnOffLaserLineBeforeExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.CSULaserLine5.Id ) ),
					Actions.Create ( "GA-TurnOffLaserLineAfterExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.CSULaserLine5.Id ) ),
					Actions.Create ( "GA-TurnOffLaserLineBeforeExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.CSULaserLine6.Id ) ),
					Actions.Create ( "GA-TurnOffLaserLineAfterExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.CSULaserLine6.Id ) )
				)
			};
			// The CSU laser lines rule is added. Its shutter proposal is kept in a separate rule
			// further down.
			group.Actions.Add ( rule );
			rule = new Rule<GeneralProposal> ();
			rule.Name = "FRAP Laser Lines";
			// The guard is the FRAPLaserPort id, which the FRAP Laser Port rule below reuses with
			// the same condition.
			rule.Predicate = Conditions.Create ( "GC-HasComponentId", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.FRAPLaserPort.Id ) );
			// There are 12 actions for FRAPLaserLine1 to FRAPLaserLine6, in the same Before/After
			// order as every other laser-line list.
			rule.Consequent = new Rule<GeneralProposal>
			{ 
				Name = "Specimen Protection With Laser Line Intensity", 
				Consequent = new RuleActionGroup<GeneralProposal>
				(
					Actions.Create ( "GA-TurnOffLaserLineBeforeExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.FRAPLaserLine1.Id ) ),
					Actions.Create ( "GA-TurnOffLaserLineAfterExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.FRAPLaserLine1.Id ) ),
					Actions.Create ( "GA-TurnOffLaserLineBeforeExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.FRAPLaserLine2.Id ) ),
					Actions.Create ( "GA-TurnOffLaserLineAfterExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.FRAPLaserLine2.Id ) ),
					Actions.Create ( "GA-TurnOffLaserLineBeforeExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.FRAPLaserLine3.Id ) ),
					Actions.Create ( "GA-TurnOffLaserLineAfterExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.FRAPLaserLine3.Id ) ),
					Actions.Create ( "GA-TurnOffLaserLineBeforeExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.FRAPLaserLine4.Id ) ),
					Actions.Create ( "GA-TurnOffLaserLineAfterExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.FRAPLaserLine4.Id ) ),
					Actions.Create ( "GA-TurnOffLaserLineBeforeExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.FRAPLaserLine5.Id ) ),
					Actions.Create ( "GA-TurnOffLaserLineAfterExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.FRAPLaserLine5.Id ) ),
					Actions.Create ( "GA-TurnOffLaserLineBeforeExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.FRAPLaserLine6.Id ) ),
					Actions.Create ( "GA-TurnOffLaserLineAfterExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.FRAPLaserLine6.Id ) )
				)
			};
			// The FRAP laser lines rule is added.
			group.Actions.Add ( rule );
			rule = new Rule<GeneralProposal> ();
			rule.Name = "TIRF Laser Lines";
			// The guard is the TIRFLaserPort id, which the TIRF Laser Port rule below also checks.
			rule.Predicate = Conditions.Create ( "GC-HasComponentId", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.TIRFLaserPort.Id ) );
			// There are 12 actions for TIRFLaserLine1 to TIRFLaserLine6. The three laser-port
			// rules all share this one-nested-rule shape.
			rule.Consequent = new Rule<GeneralProposal> 
			{ 
				Name = "Specimen Protection With Laser Line Intensity", 
				Consequent = new RuleActionGroup<GeneralProposal>
				(
					Actions.Create ( "GA-TurnOffLaserLineBeforeExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.TIRFLaserLine1.Id ) ),
					Actions.Create ( "GA-TurnOffLaserLineAfterExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.TIRFLaserLine1.Id ) ),
					Actions.Create ( "GA-TurnOffLaserLineBeforeExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.TIRFLaserLine2.Id ) ),
					Actions.Create ( "GA-TurnOffLaserLineAfterExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.TIRFLaserLine2.Id ) ),
					Actions.Create ( "GA-TurnOffLaserLineBeforeExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.TIRFLaserLine3.Id ) ),
					Actions.Create ( "GA-TurnOffLaserLineAfterExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.TIRFLaserLine3.Id ) ),
					Actions.Create ( "GA-TurnOffLaserLineBeforeExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.TIRFLaserLine4.Id ) ),
					Actions.Create ( "GA-TurnOffLaserLineAfterExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.TIRFLaserLine4.Id ) ),
					Actions.Create ( "GA-TurnOffLaserLineBeforeExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.TIRFLaserLine5.Id ) ),
					Actions.Create ( "GA-TurnOffLaserLineAfterExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.TIRFLaserLine5.Id ) ),
					Actions.Create ( "GA-TurnOffLaserLineBeforeExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.TIRFLaserLine6.Id ) ),
					Actions.Create ( "GA-TurnOffLaserLineAfterExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.TIRFLaserLine6.Id ) )
				)
			};
			// The TIRF laser lines rule is added. The three port rules that follow hold only
			// shutter proposals.
			group.Actions.Add ( rule );
			rule = new Rule<GeneralProposal> ();
			rule.Name = "FRAP Laser Port";
			// This repeats the FRAPLaserPort guard from the FRAP laser lines rule. The two rules
			// stay separate entries in the group, so the shutter proposals live apart from the
			// laser-line proposals.
			rule.Predicate = Conditions.Create ( "GC-HasComponentId", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.FRAPLaserPort.Id ) );
			// The two shutter nested rules match those used for the slider mounts: RL external
			// shutter first, then RL shutter.
			rule.Consequent = new RuleActionGroup<GeneralProposal> ( new IRuleAction<GeneralProposal> []
			{
				new Rule<GeneralProposal>
				{ 
					// Both actions target the RL external shutter id, opening it before and after.
					Name = "No Specimen Protection With External Shutter", 
					Predicate = Conditions.Create ( "GC-HasComponentId", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.RLExternalShutter.Id ) ),
					Consequent = new RuleActionGroup<GeneralProposal>
					( 
						Actions.Create ( "GA-OpenShutterBeforeExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.RLExternalShutter.Id ) ),
						Actions.Create ( "GA-OpenShutterAfterExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.RLExternalShutter.Id ) )
					)
				},
				new Rule<GeneralProposal> 
				{ 
					Name = "No Specimen Protection With Shutter", 
					Predicate = Conditions.Create ( "GC-HasComponentId", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.RLShutter.Id ) ),
					Consequent = new RuleActionGroup<GeneralProposal>
					( 
						Actions.Create ( "GA-OpenShutterBeforeExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.RLShutter.Id ) ),
						Actions.Create ( "GA-OpenShutterAfterExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.RLShutter.Id ) )
					)
				},
			} );
			// The FRAP laser port rule is added.
			group.Actions.Add ( rule );
			rule = new Rule<GeneralProposal> ();
			rule.Name = "TIRF Laser Port";
			// This repeats the TIRFLaserPort guard, and like the FRAP port rule it holds only
			// shutter proposals.
			rule.Predicate = Conditions.Create ( "GC-HasComponentId", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.TIRFLaserPort.Id ) );
			// It uses the same two shutter nested rules, each gated on its own id.
			rule.Consequent = new RuleActionGroup<GeneralProposal> ( new IRuleAction<GeneralProposal> []
			{
				new Rule<GeneralProposal>
				{ 
					// The RL external shutter opens before and after, the same as in the other
					// port and slider blocks.
					Name = "No Specimen Protection With External Shutter", 
					Predicate = Conditions.Create ( "GC-HasComponentId", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.RLExternalShutter.Id ) ),
					Consequent = new RuleActionGroup<GeneralProposal>
					( 
						Actions.Create ( "GA-OpenShutterBeforeExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.RLExternalShutter.Id ) ),
						Actions.Create ( "GA-OpenShutterAfterExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.RLExternalShutter.Id ) )
					)
				},
				new Rule<GeneralProposal>
				{ 
					Name = "No Specimen Protection With Shutter", 
					Predicate = Conditions.Create ( "GC-HasComponentId", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.RLShutter.Id ) ),
					Consequent = new RuleActionGroup<GeneralProposal>
					( 
						Actions.Create ( "GA-OpenShutterBeforeExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.RLShutter.Id ) ),
						Actions.Create ( "GA-OpenShutterAfterExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.RLShutter.Id ) )
					)
				},
			} );
			// The TIRF laser port rule is added.
			group.Actions.Add ( rule );
			rule = new Rule<GeneralProposal> ();
			rule.Name = "CSU Laser Port";
			// This reuses the CSULaserPort guard from the CSU laser lines rule. As with the AOTF
			// CSU mounts, only the CSU shutter is considered here.
			rule.Predicate = Conditions.Create ( "GC-HasComponentId", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.CSULaserPort.Id ) );
			// A single nested rule is the consequent. It opens CSUShutter before and after, and it
			// matches only when that shutter id is also present.
			rule.Consequent = new Rule<GeneralProposal> 
			{ 
				Name = "No Specimen Protection With Yokogawa CSU Shutter", 
				Predicate = Conditions.Create ( "GC-HasComponentId", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.CSUShutter.Id ) ),
				Consequent = new RuleActionGroup<GeneralProposal>
				(
					Actions.Create ( "GA-OpenShutterBeforeExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.CSUShutter.Id ) ),
					Actions.Create ( "GA-OpenShutterAfterExperiment", new RuleVariable ( "ComponentId", Zenlelio.Micro.Devices.ComponentIds.CSUShutter.Id ) )
				)
			};
			// The last of the fifteen rules is added. The method ends here and leaves group
			// holding every rule in the order built.
			group.Actions.Add ( rule );
		}
	}
}
#pragma warning restore 1591
