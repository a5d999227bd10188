/*
 * Picks, for every light path the contrast objects use, the best experiment proposal by signal and
 * by speed, and combines each set of picks into a SmartProposal. CreateProposals first checks that
 * every used light path has at least one experiment proposal and otherwise throws a SmartException
 * with a localized message. The best-speed result is dropped when it uses the same experiment
 * proposals as the best-signal one, so only distinct alternatives remain. The Has properties
 * report which results are set.
 */
namespace Zenlelio.Micro.SmartSetup
{
	using System.Collections.Generic;

	using LM;

	public class SmartProposalCollection
	{
		SmartProposal bestSignalProposal;
		SmartProposal bestSpeedProposal;
		SmartProposal bestCompromiseProposal;

		/// <summary>
		/// True as soon as any of the three best proposals is non-null.
		/// </summary>
		public bool HasProposals
		{
			get
			{
				return HasBestSignalProposal || HasBestSpeedProposal || HasBestCompromiseProposal;
			}
		}

		public bool HasBestSignalProposal
		{
			get { return BestSignalProposal != null; }
		}

		public bool HasBestSpeedProposal
		{
			get { return BestSpeedProposal != null; }
		}

		public bool HasBestCompromiseProposal
		{
			get { return BestCompromiseProposal != null; }
		}

		public SmartProposal BestSignalProposal
		{
			get { return bestSignalProposal; }
		}

		public SmartProposal BestSpeedProposal
		{
			get { return bestSpeedProposal; }
		}

		public SmartProposal BestCompromiseProposal
		{
			get { return bestCompromiseProposal; }
		}

		/// <summary>
		/// Creates smart proposals.
		/// </summary>
		/// <param name="experimentProposals"></param>
		/// <param name="contrastObjects"></param>
		/// <param name="generalProposal"></param>
		public void CreateProposals(ExperimentProposalCollection experimentProposals, ContrastObjectCollection contrastObjects,
			GeneralProposal generalProposal)
		{
			// Check if there are experiment proposals for every light path
			if (contrastObjects.TransmittedLightUsed && experimentProposals.TransmittedLightItems.Count == 0)
			{
				// Each message comes from the localizer with an English fallback and is thrown
				// through the message-only constructor, so it carries no title.
				string locErrorNoTransmittedLightProposals = Localizer.Instance.GetGroupedString("SmartSetup",
					"Results_Error_NoTransmittedLightProposals", "No proposals for transmitted light channels were found.");
				throw new SmartException(locErrorNoTransmittedLightProposals);
			}
			if (contrastObjects.ReflectedLightUsed && experimentProposals.ReflectedLightItems.Count == 0)
			{
				string locErrorNoReflectedLightProposals = Localizer.Instance.GetGroupedString("SmartSetup",
					"Results_Error_NoReflectedLightProposals", "No proposals for reflected light channels were found.");
				throw new SmartException(locErrorNoReflectedLightProposals);
			}
			// All checks run before any SmartProposal is built, so a failure leaves the earlier
			// best proposals untouched.
			if (contrastObjects.FluorescenceUsed && experimentProposals.FluorescenceItems.Count == 0)
			{
				string locErrorNoFluorescenceProposals = Localizer.Instance.GetGroupedString("SmartSetup",
					"Results_Error_NoFluorescenceProposals", "No proposals for fluorescence channels were found.");
				throw new SmartException(locErrorNoFluorescenceProposals);
			}

			// Create best signal proposal
			bestSignalProposal = CreateBestSignalProposal(experimentProposals, contrastObjects, generalProposal);

			// Create best speed proposal
			bestSpeedProposal = CreateBestSpeedProposal(experimentProposals, contrastObjects, generalProposal);

			// If the best signal and best speed proposal consists of the same subset of proposals
			// do not take the smart speed proposal.
			if (bestSpeedProposal != null && bestSignalProposal != null && EqualProposals(bestSpeedProposal, bestSignalProposal))
				bestSpeedProposal = null;
		}

		/// <summary>
		/// Compares the experiment proposals as sets: the counts must match and each proposal of
		/// the first must be in the second, with order ignored, so [A, B] and [B, A] are equal.
		/// </summary>
		static bool EqualProposals(SmartProposal proposal1, SmartProposal proposal2)
		{
			List<ExperimentProposal> experimentProposals1 = proposal1.ExperimentProposals;
			List<ExperimentProposal> experimentProposals2 = proposal2.ExperimentProposals;
			if (experimentProposals1.Count != experimentProposals2.Count)
				return false;

			foreach (var experimentProposal in experimentProposals1)
			{
				if (experimentProposals2.Contains(experimentProposal) == false)
					return false;
			}

			return true;
		}

		/// <summary>
		/// Picks one proposal per used light path in the order transmitted, reflected,
		/// fluorescence, and returns null as soon as a used path yields none.
		/// </summary>
		static SmartProposal CreateBestSignalProposal(ExperimentProposalCollection experimentProposals, ContrastObjectCollection contrastObjects,
			GeneralProposal generalProposal)
		{
			List<ExperimentProposal> ctxExperimentPropoals = new List<ExperimentProposal>();

			// Select the best proposal for each light path
			if (contrastObjects.TransmittedLightUsed)
			{
				var ctxExperimentPropoal = FindBestSignalProposal(experimentProposals.TransmittedLightItems);
				if (ctxExperimentPropoal == null) return null;
				ctxExperimentPropoals.Add(ctxExperimentPropoal);
			}

			if (contrastObjects.ReflectedLightUsed)
			{
				var ctxExperimentPropoal = FindBestSignalProposal(experimentProposals.ReflectedLightItems);
				if (ctxExperimentPropoal == null) return null;
				ctxExperimentPropoals.Add(ctxExperimentPropoal);
			}

			if (contrastObjects.FluorescenceUsed)
			{
				var ctxExperimentPropoal = FindBestSignalProposal(experimentProposals.FluorescenceItems);
				if (ctxExperimentPropoal == null) return null;
				ctxExperimentPropoals.Add(ctxExperimentPropoal);
			}

			// Type is set by the initializer after the constructor has finished, so the
			// constructor's work does not depend on it.
			return new SmartProposal(ctxExperimentPropoals, contrastObjects, generalProposal)
			{
				Type = SmartProposalType.BestSignal,
			};
		}

		/// <summary>
		/// Works like the best signal version but chooses each path's proposal with
		/// FindBestSpeedProposal.
		/// </summary>
		static SmartProposal CreateBestSpeedProposal(ExperimentProposalCollection experimentProposals, ContrastObjectCollection contrastObjects,
			GeneralProposal generalProposal)
		{
			List<ExperimentProposal> ctxExperimentPropoals = new List<ExperimentProposal>();

			// Select the best proposal for each light path
			if (contrastObjects.TransmittedLightUsed)
			{
				var ctxExperimentPropoal = FindBestSpeedProposal(experimentProposals.TransmittedLightItems);
				if (ctxExperimentPropoal == null) return null;
				ctxExperimentPropoals.Add(ctxExperimentPropoal);
			}

			if (contrastObjects.ReflectedLightUsed)
			{
				var ctxExperimentPropoal = FindBestSpeedProposal(experimentProposals.ReflectedLightItems);
				if (ctxExperimentPropoal == null) return null;
				ctxExperimentPropoals.Add(ctxExperimentPropoal);
			}

			if (contrastObjects.FluorescenceUsed)
			{
				var ctxExperimentPropoal = FindBestSpeedProposal(experimentProposals.FluorescenceItems);
				if (ctxExperimentPropoal == null) return null;
				ctxExperimentPropoals.Add(ctxExperimentPropoal);
			}

			return new SmartProposal(ctxExperimentPropoals, contrastObjects, generalProposal)
			{
				Type = SmartProposalType.BestSpeed,
			};
		}

		/// <summary>
		/// The highest signal rating wins, ties are broken by the higher speed rating, and full
		/// ties keep the earlier proposal. Starting at -1 lets a first proposal with signal 0 be
		/// taken. Example: A (signal 0.8, speed 0.3) followed by B (0.8, 0.5) gives B; an empty
		/// list gives null.
		/// </summary>
		static ExperimentProposal FindBestSignalProposal(List<ExperimentProposal> experimentProposals)
		{
			double bestSignalRating = -1;
			double bestSpeedRating = -1;
			ExperimentProposal ctxBestExperimentProposal = null;

			foreach (var proposal in experimentProposals)
			{
				if (proposal.SignalRating > bestSignalRating)
				{
					bestSignalRating = proposal.SignalRating;
					bestSpeedRating = proposal.SpeedRating;
					ctxBestExperimentProposal = proposal;
				}
				else if (proposal.SignalRating == bestSignalRating && proposal.SpeedRating > bestSpeedRating)
				{
					bestSpeedRating = proposal.SpeedRating;
					ctxBestExperimentProposal = proposal;
				}
			}
			return ctxBestExperimentProposal;
		}

		/// <summary>
		/// Mirrors FindBestSignalProposal with speed first and signal as the tiebreak, but starts
		/// at 0. A proposal only wins with a speed above 0, so if every speed rating is 0 or less
		/// the result is null.
		/// </summary>
		static ExperimentProposal FindBestSpeedProposal(List<ExperimentProposal> experimentProposals)
		{
			double bestSpeedRating = 0;
			double bestSignalRating = 0;
			ExperimentProposal ctxBestExperimentProposal = null;

			foreach (var proposal in experimentProposals)
			{
				if (proposal.SpeedRating > bestSpeedRating)
				{
					bestSpeedRating = proposal.SpeedRating;
					bestSignalRating = proposal.SignalRating;
					ctxBestExperimentProposal = proposal;
				}
				else if (proposal.SpeedRating == bestSpeedRating && proposal.SignalRating > bestSignalRating)
				{
					bestSignalRating = proposal.SignalRating;
					ctxBestExperimentProposal = proposal;
				}
			}
			return ctxBestExperimentProposal;
		}
	}
}
